using System;
using System.Globalization;
using System.Reflection;
using WixToolset.BootstrapperApplicationApi;

namespace Pridefen.Installer.BootstrapperApp.Models;

/// <summary>
/// Strongly-typed view over the WiX Bundle Variables, loaded once so the UI
/// can bind to clean properties rather than reaching back into IEngine
/// every time a value is needed.
/// </summary>
public sealed class BundleConfiguration
{
    /// <summary>Display name of the product. Defaults to a placeholder so a
    /// missing variable still produces a coherent UI instead of a blank.</summary>
    [BundleVariable("ProductDisplayName", Required = true)]
    public string ProductDisplayName { get; set; } = "Pridefen Product";

    /// <summary>Display version (e.g. "2.4.1").</summary>
    [BundleVariable("ProductVersion")]
    public string ProductVersion { get; set; } = "1.0.0";

    /// <summary>Publisher name displayed to the user.</summary>
    [BundleVariable("ProductPublisher", DefaultValue = "Pridefen Sp. z o.o.")]
    public string ProductPublisher { get; set; } = "Pridefen Sp. z o.o.";

    [BundleVariable("ProductSupportUrl", DefaultValue = "https://vendor.example/kontakt/")]
    public string ProductSupportUrl { get; set; } = "https://vendor.example/kontakt/";

    [BundleVariable("ProductSupportEmail", DefaultValue = "pomoc@vendor.example")]
    public string ProductSupportEmail { get; set; } = "pomoc@vendor.example";

    [BundleVariable("ProductPrivacyUrl", DefaultValue = "https://vendor.example/polityka-prywatnosci/")]
    public string ProductPrivacyUrl { get; set; } = "https://vendor.example/polityka-prywatnosci/";

    /// <summary>Absolute path to the product icon. Optional.</summary>
    [BundleVariable("ProductLogoPath")]
    public string? ProductLogoPath { get; set; }

    /// <summary>Theme name, 'Light' or 'Dark'.</summary>
    [BundleVariable("ThemeName", DefaultValue = "Light")]
    public string? ThemeName { get; set; } = "Light";

    [BundleVariable("ThemePrimaryColor")]
    public string? ThemePrimaryColor { get; set; }

    [BundleVariable("ThemeAccentColor")]
    public string? ThemeAccentColor { get; set; }

    [BundleVariable("ThemeCustomResourceUri")]
    public string? ThemeCustomResourceUri { get; set; }

    [BundleVariable("AllowFolderChange", DefaultValue = "yes")]
    public bool AllowFolderChange { get; set; } = true;

    [BundleVariable("DefaultInstallFolder")]
    public string? DefaultInstallFolder { get; set; }

    [BundleVariable("LicenseRtfPath")]
    public string? LicenseRtfPath { get; set; }

    [BundleVariable("LicenseTextOverride")]
    public string? LicenseTextOverride { get; set; }

    [BundleVariable("InstallRegistryKey")]
    public string? InstallRegistryKey { get; set; }

    [BundleVariable("AllowFeatureSelection", DefaultValue = "no")]
    public bool AllowFeatureSelection { get; set; }

    [BundleVariable("LaunchAfterInstallCommand")]
    public string? LaunchAfterInstallCommand { get; set; }

    [BundleVariable("LaunchAfterInstallLabel")]
    public string? LaunchAfterInstallLabel { get; set; }

    [BundleVariable("Culture")]
    public string? Culture { get; set; }

    /// <summary>Reads every property marked with <see cref="BundleVariableAttribute"/>
    /// from the engine's variables.</summary>
    public static BundleConfiguration Load(IEngine engine)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        var config = new BundleConfiguration();
        // Only public instance properties carrying BundleVariableAttribute are read; others keep
        // their initialisers.
        foreach (var prop in typeof(BundleConfiguration).GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            var attr = prop.GetCustomAttribute<BundleVariableAttribute>();
            if (attr is null)
            {
                continue;
            }

            var raw = TryReadVariable(engine, attr.Name);
            // An empty string counts as missing, the same as an absent variable.
            if (string.IsNullOrEmpty(raw))
            {
                // This throws only when the variable is missing, Required is set and no
                // DefaultValue exists. For ProductDisplayName that means a missing variable always
                // throws, so its initialiser is never the value used in that case.
                if (attr.Required && string.IsNullOrEmpty(attr.DefaultValue))
                {
                    throw new InvalidOperationException(
                        $"Required Bundle Variable '{attr.Name}' was not provided by Bundle.wxs.");
                }
                raw = attr.DefaultValue;
                // With no DefaultValue, the property keeps its initialiser, or null for nullable
                // properties without one.
                if (string.IsNullOrEmpty(raw))
                {
                    continue;
                }
            }

            // A conversion failure, such as an unrecognised bool, is not caught and aborts Load.
            AssignValue(config, prop, raw!);
        }
        return config;
    }

    private static string? TryReadVariable(IEngine engine, string name)
    {
        try
        {
            // Any engine exception is treated as a missing variable, so the default rules apply.
            if (engine.ContainsVariable(name))
            {
                return engine.GetVariableString(name);
            }
        }
        catch
        {
            /* fall through and return null */
        }
        return null;
    }

    private static void AssignValue(BundleConfiguration target, PropertyInfo prop, string raw)
    {
        object converted;
        if (prop.PropertyType == typeof(string))
        {
            converted = raw;
        }
        else if (prop.PropertyType == typeof(bool))
        {
            converted = ParseBool(raw);
        }
        else if (prop.PropertyType.IsEnum)
        {
            // Enum names match case-insensitively, and an unknown name throws ArgumentException.
            converted = Enum.Parse(prop.PropertyType, raw, ignoreCase: true);
        }
        else
        {
            // Invariant culture keeps number parsing independent of the machine locale.
            converted = Convert.ChangeType(raw, prop.PropertyType, CultureInfo.InvariantCulture);
        }

        prop.SetValue(target, converted);
    }

    private static bool ParseBool(string raw)
    {
        // Matching is done on the trimmed lowercase text, so " YES " is true. Any value outside
        // both lists reaches bool.Parse and throws FormatException.
        return raw.Trim().ToLowerInvariant() switch
        {
            "true" or "yes" or "on" or "1" or "y" => true,
            "false" or "no" or "off" or "0" or "n" => false,
            _ => bool.Parse(raw),
        };
    }
}

/// <summary>
/// Maps a Bundle Variable name to a C# property. Optional
/// <see cref="DefaultValue"/> is used when the variable is missing entirely.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class BundleVariableAttribute : Attribute
{
    public BundleVariableAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
    /// <summary>
    /// Also consulted when the variable is present but empty.
    /// </summary>
    public string? DefaultValue { get; set; }
    public bool Required { get; set; }
}
