/*
 * Keeps the failure page's numeric error code and message, set together by SetError, plus a hex
 * rendering of the code.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pridefen.Installer.BootstrapperApp.ViewModels;

/// <summary>VM do stronki Failed — kod i opis błędu.</summary>
public sealed partial class FailurePageViewModel : PageViewModelBase
{
    [ObservableProperty] private int errorCode;
    [ObservableProperty] private string errorMessage = string.Empty;

    public FailurePageViewModel(MainViewModel main) : base(main)
    {
    }

    public void SetError(int code, string message)
    {
        ErrorCode = code;
        ErrorMessage = message;
    }

    /// <summary>
    /// Pads to eight uppercase hex digits, so 1603 becomes 0x00000643 and -1 becomes 0xFFFFFFFF.
    /// </summary>
    public string FormattedHexCode => $"0x{ErrorCode:X8}";
}
