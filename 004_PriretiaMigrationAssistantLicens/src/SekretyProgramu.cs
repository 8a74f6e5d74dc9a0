/*
 * Selects the program secret for a licensing mode and tells whether it is a test secret. Wylaczone
 * yields an empty string, and any undefined enum value throws ArgumentOutOfRangeException.
 */
using System;
using Priretia.MigrationAssistant.Core.Licencje;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Sekrety licencji — zwyczajne stałe w kodzie, osobne dla Staging i Produkcja.
/// Sekret testowy kończy się na <c>_XXXX</c>.
/// </summary>
internal static class SekretyProgramu
{
    internal const string Staging = "<STAGING_PROGRAM_SECRET>";
    internal const string Produkcja = "<PRODUCTION_PROGRAM_SECRET>";

    internal static string Dla(TrybLicencjonowania tryb)
    {
        switch (tryb)
        {
            case TrybLicencjonowania.Staging:
                return Staging;
            case TrybLicencjonowania.Produkcja:
                return Produkcja;
            case TrybLicencjonowania.Wylaczone:
                return string.Empty;
            default:
                throw new ArgumentOutOfRangeException(nameof(tryb));
        }
    }

    internal static bool Probny(TrybLicencjonowania tryb)
    {
        string sekret = Dla(tryb);
        // The comparison is ordinal, so the suffix must match exactly, including case.
        return sekret.Length > 0 && sekret.EndsWith("_XXXX", StringComparison.Ordinal);
    }
}
