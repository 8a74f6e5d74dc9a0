/*
 * Parameters for removing unused price lists, with one switch for active lists.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    public sealed class UsunNieuzywaneCennikiParams : ITaskParameters
    {
        [Param("Pomiń cenniki aktywne", Podpowiedz = "aktywny cennik bez pozycji zwykle jest dopiero zakładany",
            Kolejnosc = 10)]
        public bool PomijajAktywne { get; set; } = true;

        /// <summary>
        /// There is only a bool, so no combination can be invalid and validation always succeeds.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }
}
