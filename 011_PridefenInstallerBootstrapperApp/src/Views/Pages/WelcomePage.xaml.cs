using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : UserControl
    {
        public WelcomePage()
        {
            // Builds the page from compiled markup; named controls are null until then.
            InitializeComponent();
        }
    }
}
