using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using Lumisoft.OS;
using Metatogger.Business;
using Metatogger.Data;
using Metatogger.Properties;
using Metatogger.Windows;

namespace Metatogger;

/// <summary>
/// Start of the program: sets the UI language, opens the main window; on exit tells the parts that shut down and keeps the settings.
/// </summary>
public partial class App : Application
{
	protected override void OnStartup(StartupEventArgs e)
	{
		base.OnStartup(e);

		DispatcherUnhandledException += OnDispatcherUnhandledException;
		CultureManager.SetupLanguages();

		MainWindow = new OutputWindow();
		MainWindow.Show();
	}

	protected override void OnExit(ExitEventArgs e)
	{
		Messenger.Default.Send(new NotifyShuttingDown());
		Settings.Default.Save();
		base.OnExit(e);
	}

	private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
	{
		Logger.Instance.LogException(e.Exception, true);
	}

	/// <summary>
	/// Asks to quit; true when the shutdown was canceled (unsaved changes kept, or a save still running).
	/// </summary>
	public static bool CancelableShutdown() => ShutdownManager.CancelableShutdown();

	/// <summary>
	/// Opens a URL or a file with the program the system associates with it.
	/// </summary>
	public static void ShellExecute(string path)
	{
		Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
	}

	/// <summary>
	/// Held while files are being written: the system stays awake and quitting is refused until the matching decrement.
	/// </summary>
	public static void IncrementPreventShutdownReferenceCount() => SleepInhibitor.Instance.KeepAwake();

	public static void DecrementPreventShutdownReferenceCount() => SleepInhibitor.Instance.AllowSleep();
}
