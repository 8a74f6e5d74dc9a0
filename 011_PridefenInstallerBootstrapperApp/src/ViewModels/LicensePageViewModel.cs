/*
 * Chooses the license text once, at construction. A non-empty override text wins. Otherwise a
 * resolved path either marks an RTF file for the view to load or has its contents read here as
 * plain text. Failing both, a placeholder is shown. Any exception during loading falls back to an
 * error message in plain-text mode, and RtfFilePath is set only on the RTF branch.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pridefen.Installer.BootstrapperApp.ViewModels;

/// <summary>
/// VM do stronki LicensePage. Wspiera ścieżkę RTF (z Config.LicenseRtfPath) lub plain-text z Config.LicenseTextOverride.
/// </summary>
public sealed partial class LicensePageViewModel : PageViewModelBase
{
    [ObservableProperty] private string licenseContent = string.Empty;
    /// <summary>
    /// Changing IsRtf also raises PropertyChanged for IsPlainText, so bindings on that computed
    /// property refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlainText))]
    private bool isRtf;
    [ObservableProperty] private string? rtfFilePath;

    public bool IsPlainText => !IsRtf;

    public LicensePageViewModel(MainViewModel main) : base(main)
    {
        LoadLicense();
    }

    private void LoadLicense()
    {
        try
        {
            var overrideText = Main.Config.LicenseTextOverride;
            if (!string.IsNullOrEmpty(overrideText))
            {
                LicenseContent = overrideText;
                IsRtf = false;
                return;
            }

            var rtfPath = ResolveLicensePath(Main.Config.LicenseRtfPath);
            if (rtfPath != null)
            {
                // Only the extension decides the format. A file named terms.rtf is left for the
                // view to parse, while terms.txt is read here.
                if (rtfPath.EndsWith(".rtf", System.StringComparison.OrdinalIgnoreCase))
                {
                    RtfFilePath = rtfPath;
                    IsRtf = true;
                }
                else
                {
                    LicenseContent = System.IO.File.ReadAllText(rtfPath);
                    IsRtf = false;
                }
                return;
            }

            // brak: placeholder
            LicenseContent = "Brak treści regulaminu — skonfiguruj Bundle Variable 'LicenseRtfPath' lub 'LicenseTextOverride'.";
            IsRtf = false;
        }
        catch (System.Exception ex)
        {
            LicenseContent = "Nie udało się załadować regulaminu: " + ex.Message;
            IsRtf = false;
            RtfFilePath = null;
        }
    }

    private static string? ResolveLicensePath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        // A rooted path that does not exist still falls through. Path.Combine returns a rooted
        // second argument unchanged, so such a path is simply rechecked as is.
        if (System.IO.Path.IsPathRooted(path) && System.IO.File.Exists(path))
        {
            return path;
        }
        // relatywna do katalogu bootstrappera
        var exeDir = System.AppDomain.CurrentDomain.BaseDirectory ?? string.Empty;
        var combined = System.IO.Path.Combine(exeDir, path);
        // The bootstrapper's base directory is tried before the working directory, so a file
        // beside the executable wins over one with the same relative name in the current
        // directory.
        if (System.IO.File.Exists(combined))
        {
            return System.IO.Path.GetFullPath(combined);
        }
        // Alternatywa: relatywna do bieżącego working dir
        if (System.IO.File.Exists(path))
        {
            return System.IO.Path.GetFullPath(path);
        }
        return null;
    }
}
