namespace DevExpress.Xpf.Utils.Themes
{
    /// <summary>
    /// Adds nothing to its base and only fixes the key type to WizardThemeKeys.
    /// </summary>
    public class WizardThemeKeyExtension : ThemeKeyExtensionBase<WizardThemeKeys>
    {
    }
}
