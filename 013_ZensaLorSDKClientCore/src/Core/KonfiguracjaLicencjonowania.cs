using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// <para>Ustawienia licencjonowania programu.</para>
/// </summary>
public sealed class KonfiguracjaLicencjonowania
{
    /// <summary>Symbol programu po stronie serwera licencji.</summary>
    public string NazwaProgramu { get; set; } = string.Empty;

    /// <summary>
    /// Wspólny sekret programu. Siedzi w binarce programu, nie w jego pliku konfiguracyjnym
    /// u klienta.
    /// </summary>
    public string SekretProgramu { get; set; } = string.Empty;

    public SrodowiskoLicencji Srodowisko { get; set; }

    public string? AdresApi { get; set; }

    public string Nip { get; set; } = string.Empty;
    public string NazwaBazy { get; set; } = string.Empty;

    public string? ProgramInsert { get; set; }

    public string? WersjaProgramu { get; set; }

    /// <summary>
    /// Programista dostaje możliwość ustawienia, działa program z licencjonowaniem czy bez.
    /// </summary>
    public bool Wylaczone { get; set; }

    /// <summary>
    /// <para>
    /// Pamięć podręczna licencji i bufor zużycia mieszkają w bazie podmiotu.
    /// </para>
    /// </summary>
    public string PolaczenieBazy { get; set; } = string.Empty;

    public bool WymagajHttps { get; set; } = true;

    public TimeSpan OdstepRozliczania { get; set; } = TimeSpan.FromMinutes(5);

    public bool RozliczZaleglosciPrzyStarcie { get; set; } = true;

    /// <summary>
    /// <para>
    /// Zero znaczy „tylko online”.
    /// </para>
    /// </summary>
    public int DniPracyBezPolaczenia { get; set; } = 14;

    public bool WymagajCzynnejSesjiKonta { get; set; } = true;

    public bool PilnujZegara { get; set; } = true;
    public TimeSpan MarginesZegara { get; set; } = LicensePolicy.MarginesZegaraDomyslny;
    public bool BlokujPrzyCofnieciuZegara { get; set; } = true;

    public bool PokazujPowiadomienia { get; set; } = true;

    public ILogger? Dziennik { get; set; }

    public HttpMessageHandler? ObslugaHttp { get; set; }

    public void Sprawdz()
    {
        // When licensing is turned off nothing else is checked, so an empty name, secret or
        // connection is accepted.
        if (Wylaczone)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(NazwaProgramu))
        {
            throw new InvalidOperationException("Licencjonowanie wymaga nazwy programu (symbolu po stronie serwera licencji).");
        }

        if (string.IsNullOrWhiteSpace(SekretProgramu))
        {
            throw new InvalidOperationException("Licencjonowanie wymaga sekretu programu. Sekret trzymamy w binarce programu, nie w pliku konfiguracyjnym u klienta.");
        }
        
        if (string.IsNullOrWhiteSpace(PolaczenieBazy))
        {
            throw new InvalidOperationException(
                "Licencjonowanie wymaga połączenia z bazą. Pamięć podręczna licencji i bufor zużycia mieszkają w bazie podmiotu i bez " +
                "nich program nie zadziała bez internetu.");
        }

        // Both ends are allowed: 0 means online only, 30 is the most. A value of 31 or -1 throws.
        if (DniPracyBezPolaczenia < 0 || DniPracyBezPolaczenia > 30)
        {
            throw new InvalidOperationException(
                "DniPracyBezPolaczenia musi być z zakresu 0-" + 30 +
                ". Zero znaczy „tylko online”; górną granicę wymusza też serwer, bo limit offline to okno, w którym serwer nie ma na licencję żadnego wpływu.");
        }
    }

    /// <summary>
    /// <para>
    /// Połączenie z bazą programu dla licencjonowania, z własną nazwą aplikacji, gdy program jej nie nadał.
    /// </para>
    /// </summary>
    internal string PolaczenieDlaLicencjonowania()
    {
        // SqlConnectionStringBuilder throws on a malformed PolaczenieBazy. MARS is always forced
        // on, whatever the program's own string says.
        var budowniczy = new SqlConnectionStringBuilder(PolaczenieBazy)
        {
            MultipleActiveResultSets = true,
        };

        // This provider name counts the same as no name at all, so it gets replaced too. A name
        // the program set itself is kept.
        if (string.IsNullOrWhiteSpace(budowniczy.ApplicationName) ||
            budowniczy.ApplicationName == "Core Microsoft SqlClient Data Provider")
        {
            // For example, NazwaProgramu "ABC" gives "ABC (licencja)", and an empty name gives
            // "Pridefen (licencja)".
            budowniczy.ApplicationName = (string.IsNullOrWhiteSpace(NazwaProgramu) ? "Pridefen" : NazwaProgramu) + " (licencja)";
        }

        return budowniczy.ConnectionString;
    }
}
