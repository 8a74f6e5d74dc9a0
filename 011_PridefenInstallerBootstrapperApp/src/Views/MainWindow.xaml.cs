using System.Windows;

namespace Pridefen.Installer.BootstrapperApp.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Loads the compiled markup; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
