using System.Windows;

namespace Pridefen.Installer.BootstrapperApp
{
    /// <summary>
    /// WPF application object of the wizard; created and run by PridefenBootstrapperApplication.RunUi.
    /// </summary>
    public partial class App : Application
    {
    }
}
