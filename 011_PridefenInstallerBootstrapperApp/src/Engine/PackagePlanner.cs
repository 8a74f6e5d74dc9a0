/*
 * Translates between the WiX engine's launch actions and the UI's install modes in both
 * directions; any value without a counterpart maps to Unknown on either side.
 */
using WixToolset.BootstrapperApplicationApi;
using Pridefen.Installer.BootstrapperApp.Models;

namespace Pridefen.Installer.BootstrapperApp.Engine;

/// <summary>
/// Maps between the engine's <see cref="LaunchAction"/> and the UI's
/// <see cref="InstallMode"/>.
/// </summary>
public static class PackagePlanner
{
    public static InstallMode MapAction(LaunchAction action)
    {
        // Both uninstall actions collapse to Uninstall, so UnsafeUninstall mapped to a mode and
        // back returns Uninstall, not UnsafeUninstall.
        return action switch
        {
            LaunchAction.Install => InstallMode.Install,
            LaunchAction.Modify => InstallMode.Modify,
            LaunchAction.Repair => InstallMode.Repair,
            LaunchAction.UnsafeUninstall or LaunchAction.Uninstall => InstallMode.Uninstall,
            LaunchAction.Layout => InstallMode.Layout,
            _ => InstallMode.Unknown,
        };
    }

    public static LaunchAction MapToLaunchAction(InstallMode mode)
    {
        // InstallMode.Unknown and any undefined value become LaunchAction.Unknown.
        return mode switch
        {
            InstallMode.Install => LaunchAction.Install,
            InstallMode.Modify => LaunchAction.Modify,
            InstallMode.Repair => LaunchAction.Repair,
            InstallMode.Uninstall => LaunchAction.Uninstall,
            InstallMode.Layout => LaunchAction.Layout,
            _ => LaunchAction.Unknown,
        };
    }
}
