/*
 * Progress page view model holding only the shared main view model.
 */
namespace Pridefen.Installer.BootstrapperApp.ViewModels;

public sealed class ProgressPageViewModel : PageViewModelBase
{
    public ProgressPageViewModel(MainViewModel main) : base(main) { }
}
