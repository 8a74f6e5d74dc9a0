using System;
using System.Windows;
using System.Windows.Media;
using Pridefen.Installer.BootstrapperApp.Models;

namespace Pridefen.Installer.BootstrapperApp.Themes;

/// <summary>
/// Loads the Pridefen design-system resource dictionaries into the WPF
/// application's MergedDictionaries in priority order:
///   1. Theme palette (Light or Dark)
///   2. Controls catalog
///   3. Per-product color overrides from bundle variables
///   4. Optional ThemeCustomResourceUri from bundle variables
/// Later entries win when keys collide.
/// </summary>
public static class ThemeManager
{
    /// <summary>Pack URIs are relative to the assembly that declares the
    /// resource dictionary file (Pridefen.Installer.BootstrapperApp), so
    /// the leading "Themes/" path matches the on-disk folder.</summary>
    private const string LightThemeUri = "/Pridefen.Installer.BootstrapperApp;component/Themes/Pridefen.Light.xaml";
    private const string DarkThemeUri  = "/Pridefen.Installer.BootstrapperApp;component/Themes/Pridefen.Dark.xaml";
    private const string ControlsUri   = "/Pridefen.Installer.BootstrapperApp;component/Themes/Pridefen.Controls.xaml";

    /// <summary>Applies the cascade of dictionaries in order.</summary>
    public static void ApplyTheme(Application app, BundleConfiguration config)
    {
        if (app is null)
        {
            throw new ArgumentNullException(nameof(app));
        }
        if (config is null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        // Any ThemeName other than "Dark" in any letter case, including null, selects the Light
        // palette.
        var palette = LoadPaletteDictionary(config.ThemeName);
        // Setting Source loads the dictionary at once. A failure here or in the palette is not
        // caught and propagates out of ApplyTheme.
        var controls = new ResourceDictionary { Source = new Uri(ControlsUri, UriKind.Relative) };

        // Order: palette, controls, then runtime overrides — TryFindResource
        // walks merged dictionaries from last to first, so later takes priority.
        app.Resources.MergedDictionaries.Clear();
        // Clear empties only the merged list. Brushes written directly into app.Resources by an
        // earlier call stay in place.
        app.Resources.MergedDictionaries.Add(palette);
        app.Resources.MergedDictionaries.Add(controls);

        // One primary colour drives both the accent background and the primary button background.
        ApplyOverride(app, "PridefenBrush.Background.Accent", config.ThemePrimaryColor);
        ApplyOverride(app, "PridefenBrush.Button.Primary.Background", config.ThemePrimaryColor);
        ApplyOverride(app, "PridefenBrush.Accent.Secondary", config.ThemeAccentColor);

        // A custom dictionary that fails to load is traced and skipped, and the palette, controls
        // and overrides already applied remain.
        if (!string.IsNullOrWhiteSpace(config.ThemeCustomResourceUri))
        {
            try
            {
                // RelativeOrAbsolute accepts both pack URIs and absolute file URIs.
                var uri = new Uri(config.ThemeCustomResourceUri!, UriKind.RelativeOrAbsolute);
                var dict = new ResourceDictionary { Source = uri };
                app.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[Pridefen.ThemeManager] Failed to load custom theme '{config.ThemeCustomResourceUri}': {ex.Message}");
            }
        }
    }

    private static ResourceDictionary LoadPaletteDictionary(string? themeName)
    {
        // Ordinal ignore-case comparison treats null as not equal, so null falls to Light.
        var uri = string.Equals(themeName, "Dark", StringComparison.OrdinalIgnoreCase)
            ? DarkThemeUri
            : LightThemeUri;
        return new ResourceDictionary { Source = new Uri(uri, UriKind.Relative) };
    }

    private static void ApplyOverride(Application app, string brushKey, string? hexValue)
    {
        // A missing or blank colour leaves the palette's brush untouched.
        if (string.IsNullOrWhiteSpace(hexValue))
        {
            return;
        }

        if (!TryParseColor(hexValue!, out var color))
        {
            return;
        }

        // The brush is stored in app.Resources itself, not in a merged dictionary.
        app.Resources[brushKey] = new SolidColorBrush(color);
    }

    private static bool TryParseColor(string raw, out Color color)
    {
        color = default;
        var trimmed = raw.Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }
        if (!trimmed.StartsWith("#", StringComparison.Ordinal))
        {
            // A bare hex value gets a leading "#", e.g. "1A73E8" becomes "#1A73E8".
            trimmed = "#" + trimmed;
        }

        try
        {
            // Any parse exception is swallowed, so an unparsable value simply skips the override.
            var converter = ColorConverter.ConvertFromString(trimmed);
            if (converter is Color parsed)
            {
                color = parsed;
                return true;
            }
        }
        catch
        {
            /* fall through */
        }
        return false;
    }
}
