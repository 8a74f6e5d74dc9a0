using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for FailurePage.xaml
    /// </summary>
    public partial class FailurePage : UserControl
    {
        public FailurePage()
        {
            // Loads the compiled layout; named controls are null before this call runs.
            InitializeComponent();
        }
    }
}
