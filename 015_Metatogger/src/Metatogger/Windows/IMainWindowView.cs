using Metatogger.Data;

namespace Metatogger.Windows;

/// <summary>
/// Defines services (methods & properties) provided by the main window.
/// </summary>
public interface IMainWindowView
{
    // Property
    string CurrentTag { get; }
    /// <summary>
    /// Read-only flag that tells callers whether the grid is grouped by similarity.
    /// </summary>
    bool IsGroupedBySimilarity { get; }

    // Method
    void ReportsBackgroundProgress(double progress);
    /// <summary>
    /// Start and stop take the same process value, so each stop can be paired with its start.
    /// </summary>
    void StartBackgroundProcess(OperationProcess process);
    void StopBackgroundProcess(OperationProcess process);
    void LoadWorkspaceSettings(WorkspaceSettings ws);
    WorkspaceSettings GetWorkspaceSettings(string name, UserSettings settings);
}
