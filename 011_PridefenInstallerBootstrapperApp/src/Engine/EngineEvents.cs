/*
 * Holds installer engine state as bindable properties generated by the MVVM toolkit, so the UI
 * observes changes through PropertyChanged; the two progress percentages also raise plain events
 * for listeners that do not bind.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pridefen.Installer.BootstrapperApp.Engine;

/// <summary>
/// Observable engine state for the UI.
/// </summary>
public sealed partial class EngineEvents : ObservableObject
{
    [ObservableProperty]
    private int overallProgressPercent;

    [ObservableProperty]
    private int currentPackageProgressPercent;

    /// <summary>The package ID currently being processed.</summary>
    [ObservableProperty]
    private string? currentPackageId;

    /// <summary>One-line human description of the current action.</summary>
    [ObservableProperty]
    private string? currentActionDescription;

    [ObservableProperty]
    private string? lastErrorMessage;

    [ObservableProperty]
    private int lastErrorCode;

    [ObservableProperty]
    private string? logFilePath;

    [ObservableProperty]
    private string? detectedRelatedBundleVersion;

    [ObservableProperty]
    private bool relatedBundleDetected;

    public event EventHandler? OverallProgressChanged;
    public event EventHandler? PackageProgressChanged;

    /// <summary>
    /// The generated setter calls this only when the new value differs, so assigning 40 twice
    /// raises OverallProgressChanged once.
    /// </summary>
    partial void OnOverallProgressPercentChanged(int value)
    {
        OverallProgressChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same rule as the overall hook, applied to the per-package percentage.
    /// </summary>
    partial void OnCurrentPackageProgressPercentChanged(int value)
    {
        PackageProgressChanged?.Invoke(this, EventArgs.Empty);
    }
}
