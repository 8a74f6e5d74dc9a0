using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using Lumisoft.OS;
using Metatogger.Data;
using Metatogger.Properties;
using Metatogger.Windows;

namespace Metatogger.Business;

internal static class ShutdownManager
{
    public static bool RestartRequested { get; private set; }
    public static bool IsShuttingDown { get; private set; }

    /// <summary>
    /// A restart cannot be canceled by unsaved changes and always saves the workspace state.
    /// </summary>
    public static void Restart() => Shutdown(canCancel: false, isRestart: true, saveState: true);
    public static bool CancelableShutdown() => Shutdown(canCancel: true, isRestart: false, saveState: false);

    /// <summary>
    /// Shutdowns the application.
    /// </summary>
    /// <param name="canCancel">Whether the user can cancel the shutdown (e.g., when some files haven't been saved.)</param>
    /// <param name="isRestart">Whether the application shutdown is a restart.</param>
    /// <param name="saveState">Whether the application should save its current state on shutdown.</param>
    /// <returns><c>true</c> if the shutdown has been canceled; otherwise, <c>false</c>.</returns>
    public static bool Shutdown(bool canCancel, bool isRestart, bool saveState)
    {
        // A second call during shutdown returns false (not canceled) without repeating the save
        // messages.
        if (IsShuttingDown)
            return false;

        // While sleep is inhibited, shutdown is refused even when canCancel is false, so a restart
        // can also be blocked.
        if (SleepInhibitor.Instance.IsInhibited)
        {
            DialogService.Default.ShowWarningMessage(ResourceStrings.PreventShutdownNotice);
            return true;
        }

        if (canCancel)
        {
            // The user is asked only if at least one file has unsaved changes.
            if (AudioFileCollection.Instance.Any(af => af.HasChanges) && !DialogService.Default.ProcessAllWithoutSavingChanges(ResourceStrings.QuitWithoutSaving, ResourceStrings.Quit))
                return true;
        }

        if (saveState)
        {
            // Send a message to notify the Workspace to save its current state.
            Messenger.Default.Send(new NotifySaveApplicationState());
        }

        if (SaveSettingsOnShutdown)
        {
            // Send a message to notify the settings classes to save their settings.
            Messenger.Default.Send(new NotifySaveSettings());
        }

        // Flags are set before Application.Shutdown so handlers running during shutdown already
        // see them.
        RestartRequested = isRestart;
        IsShuttingDown   = true;
        Application.Current.Shutdown();
        return false;
    }

    /// <summary>
    /// Setting this to false lets a shutdown proceed without persisting settings.
    /// </summary>
    public static bool SaveSettingsOnShutdown { get; set; } = true;
}
