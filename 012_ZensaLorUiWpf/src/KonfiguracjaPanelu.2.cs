using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Ustawienia, z którymi program buduje panel licencji, zebrane w jednym miejscu.
///
/// Obiekt sam nie nawiązuje żadnego połączenia. Klienta i sesję da się wstrzyknąć
/// osobno, co pomaga w testach.
/// </summary>
public sealed class KonfiguracjaPanelu
{
    /// <summary>
    /// Środowisko serwera licencji, z którego wynika adres API, gdy nie podano go wprost.
    /// </summary>
    public ZensaLor.SDK.Client.Core.Core.SrodowiskoLicencji Srodowisko { get; set; }

    /// <summary>
    /// Adres API. Pusty — adres wynika ze <see cref="Srodowisko"/>.
    /// </summary>
    public string AdresApi { get; set; }

    /// <summary>
    /// Połączenie z bazą, w której mieszka lokalny cache licencji. Wymagane.
    /// </summary>
    public SqlConnection Baza { get; set; }

    /// <summary>
    /// NIP podmiotu. Pusty — panel weźmie go z <see cref="Fasada"/> albo odczyta z
    /// <see cref="Baza"/>.
    /// </summary>
    public string Nip { get; set; }

    /// <summary>
    /// Logiczna nazwa bazy przekazywana panelowi. Pusta — użyta zostanie nazwa bazy
    /// połączenia <see cref="Baza"/>.
    /// </summary>
    public string NazwaBazy { get; set; }

    /// <summary>
    /// Wartość kolumny <c>Program</c> w funkcjach spisu programów, tam gdzie jest
    /// inna niż nazwa programu przy licencji.
    /// </summary>
    public string ProgramInsert { get; set; }

    /// <summary>
    /// Nazwa bazy przekazywana panelowi: <see cref="NazwaBazy"/> albo nazwa bazy
    /// połączenia <see cref="Baza"/>.
    /// </summary>
    public string NazwaBazySkuteczna
    {
        get
        {
            // A whitespace-only name counts as empty, and the connection's database name is used
            // in its place.
            if (!string.IsNullOrWhiteSpace(NazwaBazy))
            {
                return NazwaBazy;
            }
            var polaczenie = Baza;
            // Returns null when neither NazwaBazy nor Baza is set; Sprawdz rejects a null Baza
            // before the panel is built.
            return polaczenie?.Database;
        }
    }

    /// <summary>
    /// Wersja programu raportowana przy rejestracji stanowiska. Pominięta — odczytuje
    /// się z zestawu startowego hosta.
    /// </summary>
    public string WersjaProgramu { get; set; }

    /// <summary>
    /// Wersja programu używana przez klienta: <see cref="WersjaProgramu"/> bez białych
    /// znaków na brzegach, trzy pierwsze człony wersji zestawu startowego albo 1.0.0.
    /// </summary>
    public string WersjaProgramuSkuteczna
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(WersjaProgramu))
            {
                // Surrounding spaces are trimmed so a value such as " 2.0 " is reported to the
                // server as "2.0".
                return WersjaProgramu.Trim();
            }
            // GetEntryAssembly can return null when the host is started from unmanaged code or a
            // test runner, which is why the fallback to 1.0.0 exists.
            var wersja = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            if (wersja is not null)
            {
                return wersja.ToString(3);
            }
            return "1.0.0";
        }
    }

    /// <summary>
    /// Wariant motywu kolorystycznego panelu. Pominięty — okno panelu przyjmie wariant
    /// z ustawień systemu.
    /// </summary>
    public ZensaLor.Ui.Wpf.Motyw.WariantMotywu? Motyw { get; set; }

    /// <summary>
    /// Gotowy klient; nie podany, panel zbuduje go z adresu, nazwy, sekretu i
    /// <see cref="Baza"/>.
    ///
    /// Wstrzyknięty klient nie jest zwalniany przez panel.
    /// </summary>
    public ILicenseClient Klient { get; set; }

    /// <summary>
    /// Gotowa sesja konta klienta; nie podana, panel zbuduje ją na API i tym samym
    /// <see cref="Baza"/>.
    ///
    /// Wstrzyknięta sesja nie jest zwalniana przez panel.
    /// </summary>
    public ILicenseSession Sesja { get; set; }

    /// <summary>
    /// Rozliczenie funkcji przekazywane panelowi.
    /// </summary>
    public IRozliczenieFunkcji Funkcje { get; set; }

    /// <summary>
    /// Fasada licencjonowania hosta. Podana — panel podpina pod nią banery powiadomień
    /// i odświeża ją po zmianach w panelu.
    /// </summary>
    public LicencjonowaniePridefen Fasada { get; set; }

    /// <summary>
    /// Adres, z którym panel się łączy: <see cref="AdresApi"/> bez końcowego ukośnika
    /// albo adres wynikający ze środowiska.
    /// </summary>
    public string AdresSkuteczny
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(AdresApi))
            {
                return AdresApi.TrimEnd('/');
            }
            // The API address comes from the environment only when AdresApi is null, empty or
            // whitespace.
            return ZensaLor.SDK.Client.Core.Core.AdresyApi.Dla(Srodowisko);
        }
    }

    /// <summary>
    /// Czy klient licencji ma wymagać połączenia HTTPS. Domyślnie włączone.
    /// </summary>
    public bool WymagajHttps { get; set; } = true;

    /// <summary>
    /// Symbol programu, wysyłany do API i używany przy rejestracji demo. Wymagany.
    /// </summary>
    public string NazwaProgramu { get; set; } = string.Empty;

    /// <summary>
    /// Sekret programu, wartość nagłówka <c>X-Pridefen-Secret</c>. Wymagany.
    /// </summary>
    public string SekretProgramu { get; set; } = string.Empty;

    /// <summary>
    /// Włącza katalog oferty i zakup licencji w panelu. Domyślnie włączone.
    /// </summary>
    public bool OfertaWlaczona { get; set; } = true;

    /// <summary>
    /// Włącza płatności w przeglądarce — odnowienie, zakup i dokup pakietów.
    /// Domyślnie włączone.
    /// </summary>
    public bool PlatnosciWlaczone { get; set; } = true;

    /// <summary>
    /// Sprawdza wymagane ustawienia i rzuca wyjątek, gdy któregoś brakuje.
    /// </summary>
    public void Sprawdz()
    {
        // Whitespace-only values are rejected the same way as empty ones.
        if (string.IsNullOrWhiteSpace(NazwaProgramu))
        {
            throw new System.InvalidOperationException(
                "KonfiguracjaPanelu.NazwaProgramu jest wymagana — to symbol programu, na przykład ATIIMPORTAINEXO.");
        }
        if (string.IsNullOrWhiteSpace(SekretProgramu))
        {
            throw new System.InvalidOperationException(
                "KonfiguracjaPanelu.SekretProgramu jest wymagany — to wartość nagłówka X-Pridefen-Secret dla tego programu.");
        }
        // Only null is checked here; the connection is neither opened nor tested.
        if (Baza is null)
        {
            throw new System.InvalidOperationException(
                "KonfiguracjaPanelu.Baza jest wymagana — lokalny cache licencji mieszka w bazie aplikacji hosta i bez niego program nie zadziała bez internetu.");
        }

        // Reading the address here makes a failing environment lookup throw during validation
        // instead of later, in the panel constructor.
        _ = AdresSkuteczny;
    }
}
