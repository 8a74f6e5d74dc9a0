/*
 * Success page view model offering an optional launch button whose label falls back to "Uruchom"
 * plus the product name when none is configured.
 */
namespace Pridefen.Installer.BootstrapperApp.ViewModels;

public sealed class SuccessPageViewModel : PageViewModelBase
{
    public SuccessPageViewModel(MainViewModel main) : base(main) { }

    public bool HasLaunchCommand => Main.CanLaunchAfterFinish;

    public string LaunchLabel =>
        string.IsNullOrEmpty(Main.Config.LaunchAfterInstallLabel)
            ? $"Uruchom {Main.Config.ProductDisplayName}"
            : Main.Config.LaunchAfterInstallLabel!;
}
