using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using Microsoft.Extensions.Logging;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Storage;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Panel licencji programu w jednym obiekcie.
///
/// Z <see cref="KonfiguracjaPanelu"/> buduje klienta licencji, sesję konta i usługi
/// API, składa okno panelu i podpina banery powiadomień pod
/// <see cref="LicencjonowaniePridefen"/>. Wstrzykniętych klienta i sesji nie zwalnia.
///
/// Wariant motywu okna panelu jest wyznaczany przy konstrukcji; banery pytają o
/// <see cref="KonfiguracjaPanelu.Motyw"/> przy każdym otwarciu.
/// </summary>
public sealed class Licencjonowanie : System.IDisposable
{
    private readonly KonfiguracjaPanelu _konfiguracja;
    private readonly HttpClient _http;
    private readonly ApiClientFactory _fabryka;
    private readonly ILicenseClient _klient;
    private readonly ILicenseSession _sesja;
    private readonly WariantMotywu _wariant;
    private readonly List<System.IDisposable> _doZwolnienia = new();

    // Ostatnio zbudowane okno panelu — właściciel okien płatności.
    private OknoPanelu _okno;

    private bool _zwolniony;
    private System.IDisposable _powiadomienia;

    private Licencjonowanie(KonfiguracjaPanelu konfiguracja)
    {
        _konfiguracja = konfiguracja;
        // The window theme is fixed once, here, so changing Motyw afterwards affects only banners,
        // which read it through a delegate.
        _wariant = konfiguracja.Motyw ?? MenedzerMotywu.WariantZSystemu();

        var adres = konfiguracja.AdresSkuteczny;
        _fabryka = new ApiClientFactory(adres, konfiguracja.SekretProgramu);

        // Jeden HttpClient z fabryki dla sesji i wszystkich usług API.
        _http = _fabryka.GetClient();

        // An injected client is never added to _doZwolnienia, so it stays alive after the panel is
        // disposed.
        if (konfiguracja.Klient is not null)
        {
            _klient = konfiguracja.Klient;
        }
        else
        {
            var klient = new LicenseClient(new LicenseClientOptions
            {
                ApiUrl = adres,
                ProgramName = konfiguracja.NazwaProgramu,
                ProgramSecret = konfiguracja.SekretProgramu,
                RequireHttps = konfiguracja.WymagajHttps,
                ProgramVersion = konfiguracja.WersjaProgramuSkuteczna
            }, konfiguracja.Baza);
            _klient = klient;
            // Only a client built here is disposed by the panel.
            _doZwolnienia.Add(klient);
        }

        // An injected session is not disposed, for the same reason as the client.
        if (konfiguracja.Sesja is not null)
        {
            _sesja = konfiguracja.Sesja;
        }
        else
        {
            // Token konta klienta trzymany w lokalnej bazie.
            var sesja = new LicenseSession(
                new AuthApiSessionAdapter(new AuthApiService(_http)),
                new CustomerTokenSessionStore(
                    new CustomerTokenCache(new LocalDbProvider(konfiguracja.Baza), konfiguracja.NazwaProgramu)));
            _sesja = sesja;
            // The session is built on the shared HttpClient, so it must not outlive the factory
            // that is disposed after it.
            _doZwolnienia.Add(sesja);
        }

        // Built after _sesja is assigned, because it needs the session; the host may replace it
        // before any window is built.
        Stanowisko = new ObslugaStanowiskaZKonta(
            new CustomerApiService(_http), _sesja, wersjaSystemu: null);

        // The factory is added after the client and session, so Dispose releases it after them,
        // because they may still use its HttpClient while they shut down.
        _doZwolnienia.Add(_fabryka);

        if (konfiguracja.Fasada is not null)
        {
            // This subscription opens no owner window; banners open the panel centred on the
            // screen.
            WlaczPowiadomienia(konfiguracja.Fasada);
        }
    }

    /// <summary>Udostępnia potrzebne rzeczy panelu licencji — klient.</summary>
    public ILicenseClient Klient => _klient;

    /// <summary>Udostępnia potrzebne rzeczy panelu licencji — sesja.</summary>
    public ILicenseSession Sesja => _sesja;

    /// <summary>Udostępnia potrzebne rzeczy panelu licencji — środowisko.</summary>
    public SrodowiskoLicencji Srodowisko => _konfiguracja.Srodowisko;

    /// <summary>Udostępnia potrzebne rzeczy panelu licencji — adres.</summary>
    public string AdresApi => _konfiguracja.AdresSkuteczny;

    /// <summary>
    /// Operacje stanowiska panelu. Domyślnie obsługa stanowisk na koncie klienta,
    /// zbudowana z sesji. Host może podstawić własną, zanim otworzy okno.
    /// </summary>
    public IOperacjeStanowiska Stanowisko { get; set; }

    /// <summary>
    /// Buduje panel. Nie otwiera okna — host robi to przez <see cref="ZbudujOkno()"/>,
    /// gdy chce samo okno, albo przez <see cref="Pokaz(Window)"/>, gdy chce otwarcie
    /// modalne od razu.
    /// </summary>
    public static Licencjonowanie Utworz(KonfiguracjaPanelu konfiguracja)
    {
        if (konfiguracja is null)
        {
            throw new System.ArgumentNullException(nameof(konfiguracja));
        }

        // Wyjątek tutaj zamiast dopiero w oknie, gdy ktoś je otworzy.
        konfiguracja.Sprawdz();

        return new Licencjonowanie(konfiguracja);
    }

    /// <summary>
    /// Otwiera panel jako okno modalne. Blokuje do zamknięcia.
    /// </summary>
    public void Pokaz(Window wlasciciel = null)
    {
        var okno = Zloz(wlasciciel);
        okno.ShowDialog();
    }

    /// <summary>
    /// Otwiera panel modalnie, od razu na pozycji funkcji <paramref name="kodFunkcji"/>.
    /// </summary>
    public void Pokaz(Window wlasciciel, string kodFunkcji)
    {
        var okno = Zloz(wlasciciel, kodFunkcji);
        okno.ShowDialog();
    }

    /// <summary>
    /// Otwiera panel jako okno niemodalne.
    /// </summary>
    public void PokazObok(Window wlasciciel = null)
    {
        var okno = Zloz(wlasciciel);
        okno.Show();
    }

    /// <summary>
    /// Jak <see cref="PokazObok(Window)"/>, tylko od razu na pozycji funkcji
    /// <paramref name="kodFunkcji"/>.
    /// </summary>
    public void PokazObok(Window wlasciciel, string kodFunkcji)
    {
        var okno = Zloz(wlasciciel, kodFunkcji);
        okno.Show();
    }

    /// <summary>
    /// Podłącza banery pod powiadomienia fasady licencjonowania. Zwraca odpięcie —
    /// program odpina je na zamknięciu. Wołana ponownie zwraca istniejące podpięcie.
    /// Kliknięcie w baner otwiera panel obok okna <paramref name="wlasciciel"/>.
    /// </summary>
    public System.IDisposable WlaczPowiadomienia(LicencjonowaniePridefen licencjonowanie, Window wlasciciel = null)
    {
        if (licencjonowanie is null)
        {
            throw new System.ArgumentNullException(nameof(licencjonowanie));
        }

        // A second call keeps the first subscription and ignores both the new facade and the new
        // owner.
        if (_powiadomienia is not null)
        {
            return _powiadomienia;
        }

        // The theme is read at each banner opening, so later changes to Motyw show up on the next
        // banner.
        var menedzer = new MenedzerPowiadomien(wariant: () => _konfiguracja.Motyw);
        menedzer.PoproszonoOPanel += (_, _) =>
        {
            try
            {
                // A failure while opening the panel is swallowed so that it does not leave the
                // banner's click event without an answer.
                PokazObok(wlasciciel);
            }
            catch (System.Exception)
            {
                // Błąd otwarcia panelu nie przerywa obsługi banerów.
            }
        };
        System.EventHandler<PowiadomienieLicencji> rozlicz = (_, powiadomienie) => menedzer.Pokaz(powiadomienie);
        licencjonowanie.Powiadomienie += rozlicz;

        // The last notification already raised is replayed, so a host that subscribes late still
        // sees the current state.
        var ostatnie = licencjonowanie.OstatniePowiadomienie;
        if (ostatnie is not null)
        {
            menedzer.Pokaz(ostatnie);
        }

        // Detaching clears _powiadomienia, so a later WlaczPowiadomienia call builds a fresh
        // subscription.
        var odpiecie = new Podpiecie(() =>
        {
            licencjonowanie.Powiadomienie -= rozlicz;
            menedzer.Dispose();
            _powiadomienia = null;
        });
        _powiadomienia = odpiecie;
        // Registered for release as well, so disposing the panel detaches banners even when the
        // host never does.
        _doZwolnienia.Add(odpiecie);
        return odpiecie;
    }

    /// <summary>
    /// Buduje okno panelu bez pokazywania go.
    /// </summary>
    public OknoPanelu ZbudujOkno()
    {
        return Zloz(null);
    }

    /// <summary>
    /// Buduje okno panelu otwierane od razu na pozycji funkcji <c>kodFunkcji</c>.
    /// </summary>
    public OknoPanelu ZbudujOkno(string kodFunkcji)
    {
        return Zloz(null, kodFunkcji);
    }

    /// <summary>
    /// Zwalnia zasoby utworzone wewnątrz panelu. Wstrzyknięty klient i sesja nie są
    /// zwalniane — nadal służą właścicielowi instancji.
    /// </summary>
    public void Dispose()
    {
        if (_zwolniony)
        {
            return;
        }

        _zwolniony = true;
        // Resources are released in the order they were added: the built client, then the session,
        // then the factory, then the subscription.
        foreach (var element in _doZwolnienia)
        {
            try
            {
                element.Dispose();
            }
            catch (System.Exception)
            {
                // Błąd jednego zasobu nie zatrzymuje zwalniania pozostałych.
            }
        }

        _doZwolnienia.Clear();
    }

    private string NipPodmiotu()
    {
        // NIP order: explicit setting, then the facade, then a read from the database.
        if (!string.IsNullOrWhiteSpace(_konfiguracja.Nip))
        {
            return _konfiguracja.Nip;
        }

        // Potem NIP znany fasadzie, na końcu odczyt z bazy.
        var zFasady = _konfiguracja.Fasada?.NipPodmiotu;
        if (!string.IsNullOrWhiteSpace(zFasady))
        {
            return zFasady;
        }

        return NipPodmiotuZBazy.Odczytaj(_konfiguracja.Baza);
    }

    private OknoPanelu Zloz(Window wlasciciel, string kodFunkcji = null)
    {
        // The NIP is resolved on every build, so a NIP that reaches the facade later is used by
        // the next window.
        var nip = NipPodmiotu();

        // Gdy host podał fasadę, panel odświeża przez nią rozliczenie.
        var fasada = _konfiguracja.Fasada;
        // With no facade the refresh delegate is null, and the panel is given nothing to refresh.
        var wstrzyknijPanelu = fasada is null
            ? (System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task>)null
            : anulowanie => fasada.OdswiezAsync(anulowanie);

        var okno = PanelLicencji.Zbuduj(
            klient: _klient,
            program: _konfiguracja.NazwaProgramu,
            nip: nip,
            bazaZapisu: _konfiguracja.NazwaBazySkuteczna,
            programInsert: _konfiguracja.ProgramInsert,
            wariant: _wariant,
            stanowisko: Stanowisko,
            zakup: _konfiguracja.PlatnosciWlaczone ? new ObslugaPlatnosciPrzegladarka(
                new RenewalApiService(_http),
                _sesja,
                () => _okno,
                _wariant) : null,
            sesja: _sesja,
            katalogu: _konfiguracja.OfertaWlaczona ? new KatalogZApi(new ProductApiService(_http)) : null,
            obslugaZakupu: _konfiguracja.OfertaWlaczona && _konfiguracja.PlatnosciWlaczone ? new ObslugaZakupuPrzegladarka(
                new StripeCheckoutService(_http),
                new CustomerApiService(_http),
                _sesja,
                () => _okno,
                _wariant,
                _klient,
                nipPodmiotu: nip) : null,
            apiKonta: new AuthApiService(_http),
            rejestracjaDemo: new RejestracjaDemoZApi(
                new ProductApiService(_http),
                _konfiguracja.NazwaProgramu,
                () => _klient.OdciskStanowiska(),
                new CustomerApiService(_http),
                _sesja),
            funkcje: _konfiguracja.Funkcje,
            licencje: new LicencjeKontaZApi(new CustomerApiService(_http), _sesja, _klient, nip),
            wstrzyknijPanelu: wstrzyknijPanelu,
            zakladka: kodFunkcji,
            obsluga: _konfiguracja.PlatnosciWlaczone ? new ObslugaZakupuPakietuPrzegladarka(
                new TopupApiService(_http),
                _sesja,
                () => _okno,
                _wariant) : null);

        // The payment services get the window through () => _okno, so after a rebuild they use the
        // newest window, even from handlers of an older one.
        _okno = okno;
        // A null owner gives a free window centred on the screen.
        okno.Owner = wlasciciel;
        okno.WindowStartupLocation = wlasciciel is null
            ? WindowStartupLocation.CenterScreen
            : WindowStartupLocation.CenterOwner;
        return okno;
    }

    // Jednorazowe odpięcie — drugie wywołanie Dispose nic już nie robi, niezależnie
    // od tego, czy odpina host, czy zwolnienie panelu.
    private sealed class Podpiecie : System.IDisposable
    {
        private System.Action _odpiecie;

        internal Podpiecie(System.Action odpiecie)
        {
            _odpiecie = odpiecie;
        }

        public void Dispose()
        {
            // The action is taken out before it is invoked, so a second Dispose does nothing even
            // if the first one threw.
            var raz = _odpiecie;
            _odpiecie = null;
            raz?.Invoke();
        }
    }
}
