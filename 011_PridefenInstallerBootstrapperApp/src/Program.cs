/*
 * FatalLog appends a timestamped exception record to a file in the temp folder and swallows any
 * error while writing. Main runs the bootstrapper application through the WiX managed host; if
 * that throws, it logs the exception, tries to show an error message box and returns a failure
 * code.
 */
using System;
using System.IO;
using Pridefen.Installer.BootstrapperApp;

namespace Pridefen.Installer.BootstrapperApp
{
    internal static class FatalLog
    {
        public static void Write(string where, Exception ex)
        {
            try
            {
                // The same file is appended to on every failure, so records from earlier runs stay
                // in it.
                var path = Path.Combine(Path.GetTempPath(), "PridefenInstaller.BA.fatal.log");
                File.AppendAllText(path, string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}: {2}\r\n\r\n",
                    DateTime.Now, where, ex));
            }
            catch { }
        }
    }

    internal static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                WixToolset.BootstrapperApplicationApi.ManagedBootstrapperApplication.Run(
                    new PridefenBootstrapperApplication());
                // Zero is returned whenever Run comes back normally; the application's own exit
                // code reaches the engine through Quit, not through this value.
                return 0;
            }
            catch (Exception ex)
            {
                FatalLog.Write("Program.Main", ex);
                // The log is written before the dialog, and the dialog is guarded too, so a
                // failure to show it still ends in the return below.
                try
                {
                    System.Windows.MessageBox.Show(
                        "Wystąpił błąd krytyczny instalatora:\n\n" + ex.Message,
                        "Pridefen Installer",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                }
                catch { }
                return unchecked((int)0x80004005);
            }
        }
    }
}
