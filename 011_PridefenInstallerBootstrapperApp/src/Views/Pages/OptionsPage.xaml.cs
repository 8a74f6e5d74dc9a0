using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml
    /// </summary>
    public partial class OptionsPage : UserControl
    {
        public OptionsPage()
        {
            // Loads the compiled layout first, so named elements exist for later code.
            InitializeComponent();
        }
    }
}
