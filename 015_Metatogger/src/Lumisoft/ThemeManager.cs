/*
 * Keeps the set of DevExpress lightweight themes the application may use, applies one by name, and
 * steps through them cyclically. Four fixed groups and their concatenation are exposed read-only,
 * while SetSupportedThemes replaces the private array used by IsSupported and Shift together with
 * its public read-only view. ApplyTheme accepts only names in that supported set and hands them to
 * ApplicationThemeHelper. The static constructor forwards LightweightThemeManager's change
 * notifications through this class's own CurrentThemeChanged event.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Lumisoft {
    internal static class ThemeManager {
        private static readonly LightweightTheme[] office2019Themes = [
            LightweightTheme.Office2019Colorful,
            LightweightTheme.Office2019ColorfulBrickwork,
            LightweightTheme.Office2019ColorfulCobaltBlue,
            LightweightTheme.Office2019ColorfulDarkLilac,
            LightweightTheme.Office2019ColorfulRedWine,
            LightweightTheme.Office2019ColorfulSpruceLeaves,
            LightweightTheme.Office2019ColorfulTurquoise,
            LightweightTheme.Office2019Black,
            LightweightTheme.Office2019BlackBrickwork,
            LightweightTheme.Office2019BlackCobaltBlue,
            LightweightTheme.Office2019BlackDarkLilac,
            LightweightTheme.Office2019BlackRedWine,
            LightweightTheme.Office2019BlackSpruceLeaves,
            LightweightTheme.Office2019BlackTurquoise
        ];

        private static readonly LightweightTheme[] vs2019Themes = [
            LightweightTheme.VS2019Light,
            LightweightTheme.VS2019LightBerberis,
            LightweightTheme.VS2019LightCornflower,
            LightweightTheme.VS2019LightEmeraldSea,
            LightweightTheme.VS2019LightLightLilac,
            LightweightTheme.VS2019LightLoft,
            LightweightTheme.VS2019Blue,
            LightweightTheme.VS2019BlueLatte,
            LightweightTheme.VS2019BlueNavy,
            LightweightTheme.VS2019Dark,
            LightweightTheme.VS2019DarkBlueberryCake,
            LightweightTheme.VS2019DarkDeepSea,
            LightweightTheme.VS2019DarkDimmed,
            LightweightTheme.VS2019DarkSand,
            LightweightTheme.VS2019DarkStorm
        ];

        private static readonly LightweightTheme[] win10Themes = [
            LightweightTheme.Win10Light,
            LightweightTheme.Win10Dark
        ];

        private static readonly LightweightTheme[] win11Themes = [
            LightweightTheme.Win11Light,
            LightweightTheme.Win11Dark
        ];

        /// <summary>
        /// The order of the groups here sets the order in which Next and Previous cycle while all
        /// themes are supported.
        /// </summary>
        private static readonly LightweightTheme[] allThemes = [..office2019Themes, ..vs2019Themes, ..win10Themes, ..win11Themes];

        public static readonly ReadOnlyCollection<LightweightTheme> Office2019Themes = Array.AsReadOnly(office2019Themes);
        public static readonly ReadOnlyCollection<LightweightTheme> VS2019Themes = Array.AsReadOnly(vs2019Themes);
        public static readonly ReadOnlyCollection<LightweightTheme> Win10Themes = Array.AsReadOnly(win10Themes);
        public static readonly ReadOnlyCollection<LightweightTheme> Win11Themes = Array.AsReadOnly(win11Themes);
        public static readonly ReadOnlyCollection<LightweightTheme> AllThemes = Array.AsReadOnly(allThemes);

        /// <summary>
        /// Backing array for IsSupported and Shift; it starts as the full list and is replaced as a
        /// whole, not modified in place, by SetSupportedThemes.
        /// </summary>
        private static LightweightTheme[] supportedThemes = allThemes;

        /// <summary>
        /// Read-only view over supportedThemes, refreshed whenever SetSupportedThemes replaces the
        /// array.
        /// </summary>
        public static ReadOnlyCollection<LightweightTheme> SupportedThemes = AllThemes;

        static ThemeManager() {
            // Forwards the original sender and arguments, so subscribers receive the DevExpress
            // event data unchanged.
            LightweightThemeManager.CurrentThemeChanged += (s, e) => CurrentThemeChanged?.Invoke(s, e);
        }

        public static event ValueChangedEventHandler<LightweightTheme> CurrentThemeChanged;

        /// <summary>
        /// Compares by theme Name using ordinary string equality, which is case-sensitive, so a
        /// differently cased name is rejected.
        /// </summary>
        public static bool IsSupported(string name) => supportedThemes.Any(t => t.Name == name);

        public static void ApplyTheme(string name) {
            if (!IsSupported(name))
                throw new ArgumentException($"The {name} theme is not supported.", nameof(name));

            ApplicationThemeHelper.ApplicationThemeName = name;
        }

        public static void PreloadThemes(params PreloadCategories[] preloadCategories) {
            ApplicationThemeHelper.Preload(preloadCategories);
        }

        public static Task PreloadThemesAsync(params PreloadCategories[] preloadCategories) {
            return ApplicationThemeHelper.PreloadAsync(preloadCategories);
        }

        public static void SetSupportedThemes(IEnumerable<LightweightTheme> themes) {
            // Rejects an empty sequence so that Shift can always fall back to index 0; the
            // sequence is enumerated here and again by ToArray.
            if (!themes.Any())
                throw new ArgumentException("At least one theme must be supported.", nameof(themes));

            supportedThemes = themes.ToArray();
            SupportedThemes = Array.AsReadOnly(supportedThemes);
        }

        public static LightweightTheme Current => LightweightThemeManager.CurrentTheme;

        public static LightweightTheme Next() => Shift(true);
        public static LightweightTheme Previous() => Shift(false);

        private static LightweightTheme Shift(bool moveForward) {
            // IndexOf finds the first match; if the current theme is outside the supported list,
            // for example after it was narrowed, cycling restarts at the first entry in either
            // direction.
            int i = Array.IndexOf(supportedThemes, Current);
            if (i == -1)
                return supportedThemes[0];
            if (moveForward)
                i++;
            else
                i--;

            // Wraps around: with three supported themes, Previous from index 0 gives -1 and
            // returns the last theme, and Next from index 2 gives 3 and returns the first.
            if (i < 0)
                return supportedThemes[^1];
            if (i >= supportedThemes.Length)
                return supportedThemes[0];

            return supportedThemes[i];
        }
    }
}
