using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for ModifyPage.xaml
    /// </summary>
    public partial class ModifyPage : UserControl
    {
        public ModifyPage()
        {
            // Builds the page from its compiled markup; any later setup must follow.
            InitializeComponent();
        }
    }
}
