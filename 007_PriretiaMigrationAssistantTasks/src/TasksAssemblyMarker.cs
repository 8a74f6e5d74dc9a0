namespace Priretia.MigrationAssistant.Tasks;

/// <summary>Znacznik zestawu zadań — host szuka zadań w assembly tego typu.</summary>
public sealed class TasksAssemblyMarker
{
}
