/*
 * Holds the license client's settings: program identity and secret, the database connection, HTTPS
 * and offline limits, clock checks and notification switches. Sprawdz validates them and throws
 * InvalidOperationException at the first missing or out-of-range value. If Wylaczone is set,
 * Sprawdz checks nothing at all. PolaczenieDlaLicencjonowania builds the connection string the
 * licensing code uses from PolaczenieBazy. It turns on MARS and tags the application name.
 */
using System;
using System.Data.Common;
using System.Net.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// Konfiguracja klienta licencji.
/// </summary>
public sealed class KonfiguracjaLicencjonowania
{
    public SrodowiskoLicencji Srodowisko { get; set; }

    public string? AdresApi { get; set; }

    public string NazwaProgramu { get; set; } = string.Empty;
    public string SekretProgramu { get; set; } = string.Empty;
    public string? Nip { get; set; }
    public string? NazwaBazy { get; set; }
    public string PolaczenieBazy { get; set; } = string.Empty;
    public string? ProgramInsert { get; set; }
    public string? WersjaProgramu { get; set; }

    /// <summary>
    /// Licencjonowanie wyłączone - <see cref="Sprawdz"/> niczego nie wymaga.
    /// </summary>
    public bool Wylaczone { get; set; }

    public bool WymagajHttps { get; set; } = true;

    public ILogger? Dziennik { get; set; }

    public HttpMessageHandler? ObslugaHttp { get; set; }

    public TimeSpan OdstepRozliczania { get; set; } = TimeSpan.FromMinutes(5);

    public bool RozliczZaleglosciPrzyStarcie { get; set; } = true;

    /// <summary>
    /// Ile dni pracy bez połączenia z serwerem licencji dopuszczam; <c>0</c> znaczy „tylko online”.
    /// </summary>
    public int DniPracyBezPolaczenia { get; set; } = 14;

    public bool WymagajCzynnejSesjiKonta { get; set; } = true;

    public bool PilnujZegara { get; set; } = true;
    /// <summary>
    /// The default comes from LicensePolicy, so changing that constant shifts every configuration
    /// that does not set a margin itself.
    /// </summary>
    public TimeSpan MarginesZegara { get; set; } = LicensePolicy.MarginesZegaraDomyslny;
    public bool BlokujPrzyCofnieciuZegara { get; set; } = true;

    public bool PokazujPowiadomienia { get; set; } = true;

    public void Sprawdz()
    {
        // Returning here means a configuration with an empty name, secret and connection still
        // passes when licensing is disabled.
        if (Wylaczone)
        {
            return;
        }

        // Whitespace-only values count as missing, here and in the secret and connection checks
        // below.
        if (string.IsNullOrWhiteSpace(NazwaProgramu))
        {
            throw new InvalidOperationException(
                "Licencjonowanie wymaga nazwy programu (symbolu po stronie serwera licencji).");
        }

        if (string.IsNullOrWhiteSpace(SekretProgramu))
        {
            throw new InvalidOperationException(
                "Licencjonowanie wymaga sekretu programu. Sekret trzymamy w binarce programu, nie w pliku konfiguracyjnym u klienta.");
        }

        if (string.IsNullOrWhiteSpace(PolaczenieBazy))
        {
            throw new InvalidOperationException(
                "Licencjonowanie wymaga połączenia z bazą. Pamięć podręczna licencji i bufor zużycia mieszkają w bazie podmiotu i bez nich program nie zadziała bez internetu.");
        }

        // Accepts 0 through 30 inclusive. The default 14 passes, while -1 or 31 throw.
        if (DniPracyBezPolaczenia is < 0 or > 30)
        {
            throw new InvalidOperationException(
                $"DniPracyBezPolaczenia musi być z zakresu 0-{30}. Zero znaczy „tylko online”; górną granicę wymusza też serwer, bo limit offline to okno, w którym serwer nie ma na licencję żadnego wpływu.");
        }
    }

    /// <summary>
    /// Połączenie z bazą używane przez licencjonowanie, z nazwą aplikacji wskazującą program.
    /// </summary>
    internal string PolaczenieDlaLicencjonowania()
    {
        // The builder parses PolaczenieBazy, so a malformed string fails here. MARS is forced on
        // whatever the original string said.
        var builder = new SqlConnectionStringBuilder(PolaczenieBazy)
        {
            MultipleActiveResultSets = true
        };

        // The name is replaced only when unset or still the SqlClient default, so a name the
        // caller chose is kept. For example, NazwaProgramu "Kasa" yields "Kasa (licencja)", and a
        // blank name falls back to the fixed default plus the same suffix.
        if (string.IsNullOrWhiteSpace(builder.ApplicationName)
            || builder.ApplicationName == "Core Microsoft SqlClient Data Provider")
        {
            builder.ApplicationName = (string.IsNullOrWhiteSpace(NazwaProgramu) ? "Pridefen" : NazwaProgramu) + " (licencja)";
        }

        return builder.ConnectionString;
    }
}
