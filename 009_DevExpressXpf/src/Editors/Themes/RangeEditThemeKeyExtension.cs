/*
 * Binds the theme key extension base to the RangeEditThemeKeys key set and adds no members.
 */
namespace DevExpress.Xpf.Editors.Themes
{
    public class RangeEditThemeKeyExtension : DevExpress.Xpf.Utils.Themes.ThemeKeyExtensionBase<RangeEditThemeKeys>
    {
    }
}
