/*
 * Code-behind for the failure page, which only initializes its XAML components.
 */
using System.Windows.Controls;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages;

public partial class FailurePage : UserControl
{
    public FailurePage()
    {
        InitializeComponent();
    }
}
