using System.Net.Http;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Storage;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Motyw;
using Microsoft.Data.SqlClient;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Launcher panelu - punkt styku z hostem. Istnieje po to, żeby host wskazał tylko
/// symbol programu, sekret i adres i dostał całe licencjonowanie.
///
/// <para>Konstrukcja nie dotyka Internetu.</para>
///
/// <para>Klasa rozstrzyga też skuteczny wariant motywu: pierwszeństwo ma jawnie podany,
/// bez niego - motyw systemowy.</para>
/// </summary>
public sealed partial class Licencjonowanie : IDisposable
{
    private readonly KonfiguracjaPanelu _konfiguracja;
    private readonly HttpClient _http;
    private readonly ApiClientFactory _fabryka;
    private readonly ILicenseClient _klient;
    private readonly ILicenseSession _sesja;
    private readonly WariantMotywu _wariant;
    private readonly List<IDisposable> _doZwolnienia = [];
    private OknoPanelu? _okno;
    private bool _zwolniony;
    private IDisposable? _powiadomienia;

    /// <summary>
    /// Reached through Utworz, which runs Sprawdz first, so Baza and the program symbol are set
    /// here.
    /// </summary>
    private Licencjonowanie(KonfiguracjaPanelu konfiguracja)
    {
        _konfiguracja = konfiguracja;
        // The theme is resolved once. A later change to Motyw does not alter _wariant.
        _wariant = konfiguracja.Motyw ?? MenedzerMotywu.WariantZSystemu();
        var adres = konfiguracja.AdresSkuteczny;
        _fabryka = new ApiClientFactory(adres, konfiguracja.SekretProgramu);
        // One HttpClient, owned by the factory, serves both the auth and customer services.
        _http = _fabryka.GetClient();
        // An injected client belongs to the host and is never added to _doZwolnienia. Only
        // instances built here are disposed.
        if (konfiguracja.Klient is not null)
        {
            _klient = konfiguracja.Klient;
        }
        else
        {
            var klient = new LicenseClient(
                new LicenseClientOptions
                {
                    ApiUrl = adres,
                    ProgramName = konfiguracja.NazwaProgramu,
                    ProgramSecret = konfiguracja.SekretProgramu,
                    RequireHttps = konfiguracja.WymagajHttps,
                    ProgramVersion = konfiguracja.WersjaProgramuSkuteczna,
                },
                konfiguracja.Baza);
            _klient = klient;
            _doZwolnienia.Add(klient);
        }

        // Same ownership rule as the client: an injected session is left to the host.
        if (konfiguracja.Sesja is not null)
        {
            _sesja = konfiguracja.Sesja;
        }
        else
        {
            var zapis = new CustomerTokenSessionStore(
                new CustomerTokenCache(
                    new LocalDbProvider(konfiguracja.Baza),
                    konfiguracja.NazwaProgramu));
            var sesja = new LicenseSession(new AuthApiSessionAdapter(new AuthApiService(_http)), zapis);
            _sesja = sesja;
            _doZwolnienia.Add(sesja);
        }
        Stanowisko = new ObslugaStanowiskaZKonta(new CustomerApiService(_http), _sesja);
        // The factory is added after the client and session. Dispose runs in insertion order, so
        // the HttpClient outlives the services that use it.
        _doZwolnienia.Add(_fabryka);

        if (konfiguracja.Fasada is not null)
        {
            // The returned handle is already in _doZwolnienia, so Dispose releases it. With no
            // owner window, panels requested from notifications open unowned.
            _ = WlaczPowiadomienia(konfiguracja.Fasada);
        }
    }

    public ILicenseClient Klient => _klient;
    public ILicenseSession Sesja => _sesja;

    public SrodowiskoLicencji Srodowisko => _konfiguracja.Srodowisko;
    public string AdresApi => _konfiguracja.AdresSkuteczny;

    /// <summary>
    /// Zarządzanie stanowiskiem.
    /// </summary>
    public IOperacjeStanowiska Stanowisko { get; set; }

    /// <summary>
    /// Tworzy launcher. Rzuca, gdy konfiguracja nie nadaje się do użycia
    /// (<see cref="KonfiguracjaPanelu.Sprawdz"/>).
    /// </summary>
    public static Licencjonowanie Utworz(KonfiguracjaPanelu konfiguracja)
    {
        if (konfiguracja is null)
        {
            throw new ArgumentNullException(nameof(konfiguracja));
        }
        konfiguracja.Sprawdz();
        return new Licencjonowanie(konfiguracja);
    }

    /// <summary>Buduje okno panelu. Host dostaje je nie pokazane, żeby sam wybrał Show/ShowDialog.</summary>
    public OknoPanelu ZbudujOkno() => Zloz(null, null);

    /// <summary>
    /// Jak <see cref="ZbudujOkno()"/>, ale otwarte od razu na programie o podanym kodzie.
    /// </summary>
    public OknoPanelu ZbudujOkno(string kodFunkcji) => Zloz(null, kodFunkcji);

    /// <summary>Pokazuje okno jako dialog - aplikacja czeka, aż użytkownik je zamknie.</summary>
    /// <param name="wlasciciel">Okno-właściciel albo null (dialog startowy).</param>
    public void Pokaz(System.Windows.Window? wlasciciel = null) => Zloz(wlasciciel, null).ShowDialog();

    /// <summary>
    /// Jak <see cref="Pokaz(System.Windows.Window?)"/>, ale otwarte na programie o
    /// podanym kodzie.
    /// </summary>
    public void Pokaz(System.Windows.Window? wlasciciel, string? kodFunkcji) =>
        Zloz(wlasciciel, kodFunkcji).ShowDialog();

    /// <summary>Pokazuje okno panelu obok bieżącego okna (host nadal żyje).</summary>
    /// <param name="wlasciciel">Okno-właściciel albo null (non-modal).</param>
    public void PokazObok(System.Windows.Window? wlasciciel = null) => Zloz(wlasciciel, null).Show();

    /// <summary>
    /// Jak <see cref="PokazObok(System.Windows.Window?)"/>, ale otwarte na programie o
    /// podanym kodzie.
    /// </summary>
    public void PokazObok(System.Windows.Window? wlasciciel, string? kodFunkcji) =>
        Zloz(wlasciciel, kodFunkcji).Show();

    /// <summary>
    /// Podpina powiadomienia o wydarzeniach licencji: każde pokazuje okno powiadomienia
    /// w motywie z konfiguracji, a prośba o panel otwiera go obok właściciela. Drugie
    /// wywołanie zwraca istniejące podpięcie.
    ///
    /// <para>Zwraca odpięcie; zamknięcie go zdejmuje zdarzenie i zwalnia menedżera.</para>
    /// </summary>
    /// <param name="licencjonowanie">Fasada, której zdarzenie ma być słuchane.</param>
    /// <param name="wlasciciel">Okno-właściciel albo null (okno nienależne do żadnego).</param>
    public IDisposable WlaczPowiadomienia(LicencjonowaniePridefen licencjonowanie, System.Windows.Window? wlasciciel = null)
    {
        if (licencjonowanie is null)
        {
            throw new ArgumentNullException(nameof(licencjonowanie));
        }
        // A second call ignores its arguments and returns the first subscription, even for another
        // facade or owner.
        if (_powiadomienia is not null)
        {
            return _powiadomienia;
        }

        // Motyw is read from the configuration each time a window is built, so it may be null
        // there.
        var menedzer = new MenedzerPowiadomien(wariant: () => _konfiguracja.Motyw);
        menedzer.PoproszonoOPanel += (_, _) =>
        {
            // A failure opening the panel is swallowed so it cannot escape into the notification
            // window's event.
            try { PokazObok(wlasciciel); } catch { }
        };
        void Obsluga(object? nadawca, PowiadomienieLicencji powiadomienie) =>
            menedzer.Pokaz(powiadomienie);
        // Subscribing before reading the latest leaves no gap. One raised in between may be shown
        // by both the handler and the call below.
        licencjonowanie.Powiadomienie += Obsluga;
        // Powiadomienie wystawione przed podpięciem nie wyemituje już zdarzenia.
        var ostatnie = licencjonowanie.OstatniePowiadomienie;
        if (ostatnie is not null)
        {
            menedzer.Pokaz(ostatnie);
        }
        var odpiecie = new Podpiecie(() =>
        {
            licencjonowanie.Powiadomienie -= Obsluga;
            menedzer.Dispose();
            // Clearing the field lets a later call subscribe again. The handle stays in
            // _doZwolnienia, and disposing it again does nothing.
            _powiadomienia = null;
        });
        _powiadomienia = odpiecie;
        _doZwolnienia.Add(odpiecie);
        return odpiecie;
    }

    /// <summary>Zwalnia to, co zbudował panel, i odpina powiadomienia. Idempotentne.</summary>
    public void Dispose()
    {
        if (_zwolniony)
        {
            return;
        }
        _zwolniony = true;
        // Each Dispose is guarded so that one failing resource does not stop the rest from being
        // released.
        foreach (var z in _doZwolnienia)
        {
            try { z.Dispose(); } catch { }
        }
        _doZwolnienia.Clear();
    }

    /// <summary>
    /// Składa okno panelu z nawigatorem i usługami nad jednym klientem HTTP i sesją: źródło licencji
    /// (stanowisko i konto), płatności w przeglądarce, katalog, konto, demo, konta firmy i dokup modułów.
    /// </summary>
    private OknoPanelu Zloz(System.Windows.Window? wlasciciel, string? kodFunkcji)
    {
        // The NIP is resolved on every build, so a NIP that reaches the facade later is used by
        // the next window.
        var nip = NipPodmiotu();
        var fasada = _konfiguracja.Fasada;
        Func<CancellationToken, Task>? poZmianieLicencji = fasada is null ? null : anulowanie => fasada.OdswiezAsync(anulowanie);

        var licencjeKonta = new LicencjeKontaZApi(new CustomerApiService(_http), _sesja, _klient, nip);
        var zrodlo = new ZrodloZKontem(
            new ZrodloZKlienta(_klient, nip, _konfiguracja.NazwaProgramu, () => _sesja.CustomerId),
            licencjeKonta,
            () => _sesja.IsSignedIn,
            _konfiguracja.NazwaProgramu);

        var okno = new OknoPanelu(_wariant);
        var nawigator = new Nawigator(
            okno,
            _klient,
            zrodlo,
            _konfiguracja.NazwaProgramu,
            nip,
            _konfiguracja.NazwaBazySkuteczna,
            _konfiguracja.ProgramInsert,
            Stanowisko,
            _konfiguracja.PlatnosciWlaczone ? new ObslugaPlatnosciPrzegladarka(new RenewalApiService(_http), _sesja, () => _okno, _wariant) : null,
            _sesja,
            _konfiguracja.OfertaWlaczona ? new KatalogZApi(new ProductApiService(_http)) : null,
            _konfiguracja.OfertaWlaczona && _konfiguracja.PlatnosciWlaczone
                ? new ObslugaZakupuPrzegladarka(new StripeCheckoutService(_http), new CustomerApiService(_http), _sesja,
                    () => _okno!, _wariant, _klient, nip)
                : null,
            new AuthApiService(_http),
            new RejestracjaDemoZApi(new ProductApiService(_http), _konfiguracja.NazwaProgramu,
                () => _klient.OdciskStanowiska(), new CustomerApiService(_http), _sesja),
            _konfiguracja.Funkcje,
            _wariant,
            licencjeKonta,
            poZmianieLicencji)
        {
            ZakupPakietu = _konfiguracja.PlatnosciWlaczone
                ? new ObslugaZakupuPakietuPrzegladarka(new TopupApiService(_http), _sesja, () => _okno, _wariant) : null,
            ZakupFunkcji = _konfiguracja.PlatnosciWlaczone
                ? new ObslugaZakupuFunkcjiPrzegladarka(new FeaturePurchaseApiService(_http), _sesja, () => _okno, _wariant) : null,
            // Konta firmy z fasady mają też aktywację z konta; bez fasady - nad klientem HTTP panelu.
            KontoFirmy = (fasada is null ? null : UslugiKontaFirmy.ZFasady(fasada))
                ?? UslugiKontaFirmy.ZKlientaHttp(_http, _sesja, _klient, nip),
            KodFunkcjiNaStart = kodFunkcji,
        };
        okno.Loaded += (_, _) => Nawigator.BezPrzewracaniaHosta(nawigator.OtworzAsync);
        okno.Closed += (_, _) => nawigator.Dispose();

        // The payment services get the window through () => _okno, so after a rebuild they use the
        // newest window, even from handlers of an older one.
        _okno = okno;
        // A null owner gives a free window centred on the screen.
        okno.Owner = wlasciciel;
        okno.WindowStartupLocation = wlasciciel is null
            ? System.Windows.WindowStartupLocation.CenterScreen
            : System.Windows.WindowStartupLocation.CenterOwner;
        return okno;
    }

    /// <summary>
    /// Precedence: configured NIP, then the facade's, then a read from the database.
    /// </summary>
    private string? NipPodmiotu()
    {
        if (!string.IsNullOrWhiteSpace(_konfiguracja.Nip))
        {
            return _konfiguracja.Nip;
        }
        var zFasady = _konfiguracja.Fasada?.NipPodmiotu;
        if (!string.IsNullOrWhiteSpace(zFasady))
        {
            return zFasady;
        }
        return NipPodmiotuZBazy.Odczytaj(_konfiguracja.Baza, null);
    }

    /// <summary>
    /// Odpięcie, które wykonuje swoją akcję najwyżej raz.
    /// </summary>
    private sealed class Podpiecie(Action odpiecie) : IDisposable
    {
        private Action? _odpiecie = odpiecie;

        public void Dispose()
        {
            // The action is taken and cleared before it runs, so repeated Dispose calls do not
            // invoke it again.
            var akcja = _odpiecie;
            _odpiecie = null;
            akcja?.Invoke();
        }
    }
}
