namespace Pridefen.Installer.BootstrapperApp.Models;

/// <summary>
/// Action chosen by the user; mapped to WiX LaunchAction by PackagePlanner.
/// </summary>
public enum InstallMode
{
    Install = 0,
    Modify = 1,
    Repair = 2,
    Uninstall = 3,
    Layout = 4,
    /// <summary>
    /// Returned by MapAction for any unrecognised engine action.
    /// </summary>
    Unknown = 5,
}
