namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Parametry "nie ma czego podać" — dla zadań, w których nie ma co dostrajać.
    /// </summary>
    public sealed class BezParametrow : ITaskParameters
    {
        /// <summary>
        /// Always valid, since there is nothing to check.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }
}
