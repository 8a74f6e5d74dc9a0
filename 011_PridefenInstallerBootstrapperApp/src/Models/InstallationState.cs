namespace Pridefen.Installer.BootstrapperApp.Models;

/// <summary>
/// Lifecycle states the bootstrapper passes through. Kept distinct from
/// <c>WixToolset.BootstrapperApplicationApi.LaunchAction</c> so the UI
/// layer is never tied to the engine API surface.
/// </summary>
public enum InstallationState
{
    /// <summary>Process started.</summary>
    Initial,

    /// <summary>Detecting prerequisites and already-installed packages.</summary>
    Detecting,

    /// <summary>Detection failed.</summary>
    DetectFailed,

    /// <summary>Detect succeeded; ready for user input.</summary>
    Ready,

    /// <summary>Planning in progress.</summary>
    Planning,

    /// <summary>Apply in progress.</summary>
    Applying,

    /// <summary>Apply succeeded.</summary>
    Applied,

    /// <summary>Apply failed.</summary>
    Failed,

    /// <summary>User cancelled during plan or apply.</summary>
    Cancelled,
}
