using System.Reflection;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Wpf.Motyw;
using Microsoft.Data.SqlClient;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Wszystko, czego panel potrzebuje od hosta, przekazane raz przy tworzeniu. Pola
/// opcjonalne mają wartości domyślne; <c>Klient</c>/<c>Sesja</c> są po to, żeby host
/// (albo test) mógł wstrzyknąć własne - panel nie tworzy wtedy swoich.
/// </summary>
public sealed class KonfiguracjaPanelu
{
    /// <summary>Środowisko licencji.</summary>
    public SrodowiskoLicencji Srodowisko { get; set; }

    /// <summary>
    /// Adres API jawnie. Domyślnie wynika ze <c>Srodowisko</c>.
    /// </summary>
    public string? AdresApi { get; set; }

    /// <summary>
    /// Baza hosta; mieszka w niej lokalny cache licencji, bez którego program nie
    /// zadziała bez internetu.
    /// </summary>
    public SqlConnection? Baza { get; set; }

    /// <summary>
    /// NIP podmiotu, z parametrów hosta. Bez niego panel bierze go z fasady, a gdy i tam
    /// go nie ma - z bazy.
    /// </summary>
    public string? Nip { get; set; }

    /// <summary>
    /// Nazwa bazy. Domyślnie baza z <c>Baza</c>.
    /// </summary>
    public string? NazwaBazy { get; set; }

    public string? ProgramInsert { get; set; }

    /// <summary>
    /// Nazwa bazy skuteczna: <see cref="NazwaBazy"/>, a gdy pusta -
    /// <c>Baza.Database</c>.
    /// </summary>
    public string? NazwaBazySkuteczna =>
        !string.IsNullOrWhiteSpace(NazwaBazy)
            ? NazwaBazy
            : (Baza?.Database);

    /// <summary>
    /// Wersja programu. Bez niej - wersja aplikacji wejściowej, a gdy jej brak - 1.0.0.
    /// </summary>
    public string? WersjaProgramu { get; set; }

    /// <summary>
    /// Wersja programu skuteczna: <see cref="WersjaProgramu"/> bez spacji na brzegach,
    /// wersja aplikacji wejściowej albo 1.0.0.
    /// </summary>
    public string WersjaProgramuSkuteczna
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(WersjaProgramu))
            {
                return WersjaProgramu.Trim();
            }
            var wersja = Assembly.GetEntryAssembly()?.GetName().Version;
            return wersja is not null ? wersja.ToString(3) : "1.0.0";
        }
    }

    /// <summary>
    /// Symbol programu licencjonowanego. Bez ustawienia go nie ma.
    /// </summary>
    public string NazwaProgramu { get; set; } = string.Empty;

    /// <summary>
    /// Sekret programu, wysyłany w nagłówku X-Pridefen-Secret.
    /// </summary>
    public string SekretProgramu { get; set; } = string.Empty;

    /// <summary>
    /// Wariant motywu. Bez niego panel bierze motyw systemowy.
    /// </summary>
    public WariantMotywu? Motyw { get; set; }

    /// <summary>
    /// Żądanie HTTPS do API. Domyślnie włączone.
    /// </summary>
    public bool WymagajHttps { get; set; } = true;

    /// <summary>
    /// Klient licencyjny. Domyślnie panel buduje własny.
    /// </summary>
    public ILicenseClient? Klient { get; set; }

    /// <summary>Sesja kliencka; analogicznie do <c>Klient</c>.</summary>
    public ILicenseSession? Sesja { get; set; }

    public IRozliczenieFunkcji? Funkcje { get; set; }

    /// <summary>
    /// Fasada licencjonowania. Gdy podana, panel podpina pod nią powiadomienia.
    /// </summary>
    public LicencjonowaniePridefen? Fasada { get; set; }

    /// <summary>
    /// Oferta sprzedaży. Domyślnie włączona.
    /// </summary>
    public bool OfertaWlaczona { get; set; } = true;

    /// <summary>
    /// Przyciski płatności. Domyślnie włączone.
    /// </summary>
    public bool PlatnosciWlaczone { get; set; } = true;

    /// <summary>
    /// An explicit address loses every trailing slash, so one ending in "//" ends up with none.
    /// Without it, the address comes from Srodowisko.
    /// </summary>
    public string AdresSkuteczny
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(AdresApi))
            {
                return AdresApi.TrimEnd('/');
            }
            return AdresyApi.Dla(Srodowisko);
        }
    }

    /// <summary>
    /// Sprawdza, że konfiguracja nadaje się do użycia. Rzuca wyjątek z opisem, zamiast
    /// dopiero wtedy, gdy panel zacznie ściągać listę.
    /// </summary>
    public void Sprawdz()
    {
        // Checks run in this order and the first failure throws. Baza is required even when Klient
        // and Sesja are injected.
        if (string.IsNullOrWhiteSpace(NazwaProgramu))
        {
            throw new InvalidOperationException("KonfiguracjaPanelu.NazwaProgramu jest wymagana - to symbol programu, na przykład PROGRAMIMPORTU.");
        }
        if (string.IsNullOrWhiteSpace(SekretProgramu))
        {
            throw new InvalidOperationException("KonfiguracjaPanelu.SekretProgramu jest wymagany - to wartość nagłówka X-Pridefen-Secret dla tego programu.");
        }
        if (Baza is null)
        {
            throw new InvalidOperationException("KonfiguracjaPanelu.Baza jest wymagana - lokalny cache licencji mieszka w bazie aplikacji hosta i bez niego program nie zadziała bez internetu.");
        }
        // Resolves the address now, so anything resolving it throws is raised during validation
        // rather than while the panel is being built.
        _ = AdresSkuteczny;
    }
}
