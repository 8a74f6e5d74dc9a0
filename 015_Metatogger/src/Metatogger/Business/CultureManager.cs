/*
 * Chooses the UI language at startup. It collects the neutral cultures that have their own
 * resource set, plus English, and derives a preferred language from the current UI culture. The
 * saved language setting is kept only if it is one of those supported names. The chosen culture is
 * then applied to the current and default thread UI culture. SupportedCultures stays null until
 * SetupLanguages has run, so callers must invoke it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Core;
using Metatogger.Data;
using Metatogger.Properties;

namespace Metatogger.Business
{

  static class CultureManager
  {
    [MemberNotNull(nameof(SupportedCultures))]
    public static void SetupLanguages()
    {
      var resourceManager = new ResourceManager(typeof(ResourceStrings));
      // "en" is admitted by name without a lookup. Other cultures count only if they have their
      // own resource set, because parent fallback is disabled (tryParents false). The invariant
      // culture is excluded.
      var supportedCultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
        .Where(c => c.Name == "en" || (!c.Equals(CultureInfo.InvariantCulture) && resourceManager.GetResourceSet(c, true, false) is not null))
        .ToList();

      var defaultCulture = "en";

      CultureInfo uiCulture = CultureInfo.CurrentUICulture;
      // An invariant UI culture skips this block and leaves the preferred language as "en".
      if (uiCulture.ThreeLetterISOLanguageName != CultureInfo.InvariantCulture.ThreeLetterISOLanguageName)
      {
        // Walks up to the neutral parent, e.g. fr-CA becomes fr.
        while (!uiCulture.IsNeutralCulture)
          uiCulture = uiCulture.Parent;

        // Maps Chinese names onto the script-based names, e.g. zh becomes zh-Hans.
        defaultCulture = uiCulture.Name switch
        {
          "zh-CHS" or "zh" => "zh-Hans",
          "zh-CHT" => "zh-Hant",
          _ => uiCulture.Name
        };
      }

      var supported = supportedCultures.Select(ci => ci.Name).ToList();
      // A missing or unsupported saved language is replaced by the preferred language if
      // supported, otherwise by "en".
      if (SystemSettings.Instance.Language is null || !supported.Contains(SystemSettings.Instance.Language))
        SystemSettings.Instance.Language = supported.Contains(defaultCulture) ? defaultCulture : "en";

      var culture = new CultureInfo(SystemSettings.Instance.Language);
      // Setting the default as well makes threads started later use the same UI culture.
      CultureInfo.CurrentUICulture = culture;
      CultureInfo.DefaultThreadCurrentUICulture = culture;
      SupportedCultures = supportedCultures;
    }

    public static IEnumerable<CultureInfo> SupportedCultures { get; private set; } = null!;

  }
}
