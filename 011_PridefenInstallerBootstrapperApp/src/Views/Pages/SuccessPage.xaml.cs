using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for SuccessPage.xaml
    /// </summary>
    public partial class SuccessPage : UserControl
    {
        public SuccessPage()
        {
            // Loads the compiled markup; code touching named elements must come after this.
            InitializeComponent();
        }
    }
}
