using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : UserControl
    {
        public ProgressPage()
        {
            // Creates this page's controls from compiled markup; they are unset before this.
            InitializeComponent();
        }
    }
}
