namespace Metatogger.Business
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using DevExpress.Xpf.Core;

    public static class DxThemeManager
    {
        public static event ValueChangedEventHandler<LightweightTheme>? CurrentThemeChanged;

        private static DevExpress.Xpf.Core.LightweightTheme[] supportedThemes;

        private static readonly DevExpress.Xpf.Core.LightweightTheme[] office2019Themes;
        private static readonly DevExpress.Xpf.Core.LightweightTheme[] vs2019Themes;
        private static readonly DevExpress.Xpf.Core.LightweightTheme[] win10Themes;
        private static readonly DevExpress.Xpf.Core.LightweightTheme[] win11Themes;

        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<LightweightTheme> Office2019Themes;

        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<LightweightTheme> VS2019Themes;

        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<LightweightTheme> Win10Themes;

        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<LightweightTheme> Win11Themes;

        private static readonly DevExpress.Xpf.Core.LightweightTheme[] allThemes;

        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<LightweightTheme> AllThemes;

        public static System.Collections.ObjectModel.ReadOnlyCollection<DevExpress.Xpf.Core.LightweightTheme> SupportedThemes { get; private set; }

        /// <summary>
        /// Names are compared case-sensitively.
        /// </summary>
        public static bool IsSupported(string name) => supportedThemes.Any(t => t.Name == name);
        public static void ApplyTheme(string name)
        {
            // Guards against names outside the supported set, so Next and Previous always start
            // from a known position.
            if (!IsSupported(name)) throw new System.ArgumentException("The " + name + " theme is not supported.", nameof(name));

            ApplicationThemeHelper.ApplicationThemeName = name;
        }

        /// <summary> Preload the specified theme categories. </summary>
        /// <param name="preloadCategories">The theme categories for preload.</param>
        public static void PreloadThemes(params PreloadCategories[] preloadCategories) => ApplicationThemeHelper.Preload(preloadCategories);
        /// <summary> Preload the specified theme categories asynchronously, without blocking the UI thread. </summary>
        /// <param name="preloadCategories">The theme categories for preload.</param>
        public static Task PreloadThemesAsync(params PreloadCategories[] preloadCategories) => ApplicationThemeHelper.PreloadAsync(preloadCategories);

        /// <summary> Replace the <see cref="SupportedThemes"/> collection. </summary>
        /// <param name="themes">A list specifying the themes that can be applied. At least one theme must be supported.</param>
        public static void SetSupportedThemes(IEnumerable<LightweightTheme> themes)
        {
            // Empty sets are rejected because Shift indexes the first element unconditionally.
            if (!themes.Any())
                throw new System.ArgumentException("At least one theme must be supported.", nameof(themes));

            // Copied into an array, so later changes to the caller's sequence do not affect the
            // supported set.
            supportedThemes = themes.ToArray();
            SupportedThemes = Array.AsReadOnly(supportedThemes);
        }

        public static LightweightTheme Current => LightweightThemeManager.CurrentTheme;

        /// <summary> Cycle to the next theme in the SupportedThemes collection. If the current theme is the last one, the first theme is returned. </summary>
        public static LightweightTheme Next() => Shift(true);
        /// <summary> Cycle to the previous theme in the SupportedThemes collection. If the current theme is the first one, the last theme is returned. </summary>
        public static LightweightTheme Previous() => Shift(false);

        /// <summary>
        /// Wraps around the ends. Example with three themes: index 2 forward gives 0, index 0
        /// backward gives 2. A current theme outside the set yields the first theme in either
        /// direction.
        /// </summary>
        private static LightweightTheme Shift(bool moveForward)
        {
            // find index of current theme
            int index = Array.IndexOf(supportedThemes, Current);
            // return the first theme if current theme is unsupported
            if (index == -1)
            {
                return supportedThemes[0];
            }

            if (moveForward)
            {
                index++;
            }
            else
            {
                index--;
            }

            // cycle
            if (index < 0)
            {
                return supportedThemes[^1];
            }
            if (index >= supportedThemes.Length)
            {
                return supportedThemes[0];
            }

            return supportedThemes[index];
        }
    }
}
