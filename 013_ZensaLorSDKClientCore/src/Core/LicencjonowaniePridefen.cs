/*
 * Builds and runs one licensing facade for a host program. Uruchom opens a SQL connection and
 * wires a license client, a usage buffer, an optional account session and optional work markers.
 * If any step fails, it returns an instance in an unavailable state with metering switched off
 * instead of throwing. Licence refresh, clock checks, sign-out and the session gate are serialized
 * by one single-slot semaphore. Every state change goes through Zapamietaj, and notifications are
 * deduplicated per run and, when markers exist, per workstation. A timer drives the background
 * pass, and Dispose stops it, writes a closing marker and releases the owned resources.
 */
namespace ZensaLor.SDK.Client.Core.Core;

using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;
using ZensaLor.SDK.Client.Core.Storage;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Punkt wejścia licencjonowania Pridefen dla programu, który używa .NET. Program woła jedną metodę,
/// <see cref="Uruchom"/>, i dostaje gotowy obiekt: sprawdza licencję, okresowo rozlicza zużycie,
/// pilnuje zegara stanowiska i wie, w jakim stanie stoi program. Wewnątrz zostaje połączenie z bazą
/// i klient licencji - nikt inny nie musi o nich wiedzieć.
/// </summary>
public sealed class LicencjonowaniePridefen : IDisposable
{
    private readonly KonfiguracjaLicencjonowania _konfiguracja;
    private readonly string? _nipPodmiotu;
    private readonly ILogger _dziennik;
    /// <summary>
    /// Opened in Uruchom and held for the whole lifetime of the instance. It is null in disabled
    /// mode, after a failed start and in tests, and Dispose closes it last.
    /// </summary>
    private readonly SqlConnection? _polaczenie;
    /// <summary>
    /// Null means licensing is not running (disabled, failed start). Most public methods check this
    /// first and return the stored state or an error result without touching the gate.
    /// </summary>
    private readonly ILicenseClient? _klient;
    private readonly IBuforZuzycia? _bufor;
    private readonly ILicenseSession? _sesja;
    private readonly IDisposable? _fabrykaHttp;
    /// <summary>
    /// Exists only when a client exists and the configured settlement interval is positive.
    /// </summary>
    private readonly Timer? _zegar;
    /// <summary>
    /// Null when clock protection is off. That also disables marker writes, clock locks and the
    /// per-workstation memory of shown notifications.
    /// </summary>
    private readonly IZnacznikiPracy? _znaczniki;
    /// <summary>
    /// Not reentrant, so code already holding it calls the ungated helpers (SprawdzZegarCoreAsync,
    /// PowodBrakuSesjiAsync) instead of the public gated methods.
    /// </summary>
    private readonly SemaphoreSlim _brama = new(initialCount: 1, maxCount: 1);
    /// <summary>
    /// Captured once at construction. It is written as the opening time of every marker unless the
    /// reference clock rejected local time.
    /// </summary>
    private readonly DateTime _otwarte = DateTime.UtcNow;
    /// <summary>
    /// Assigned only in the constructor and in Zapamietaj, so every later change can raise
    /// StanZmieniony.
    /// </summary>
    private StanLicencji _stan;
    /// <summary>
    /// Set once by Dispose. The background pass checks it so it does no work after shutdown.
    /// </summary>
    private bool _zamkniete;
    /// <summary>
    /// Session restore is tried at most once per instance, even if that attempt throws.
    /// </summary>
    private bool _sesjaPrzywrocona;
    /// <summary>
    /// Updated only when a reference clock is supplied. While true, marker writes copy the previous
    /// open, last-work and closed times instead of trusting the local clock.
    /// </summary>
    private bool _czasOdrzucony;
    /// <summary>
    /// Set when the clock returns from the future. The next successful marker write records now as
    /// last work instead of the later of old and new, and then clears it.
    /// </summary>
    private bool _podstawaNiewiarygodna;
    /// <summary>
    /// In-run memory of a forward-jump report. It works alongside the same key stored in the
    /// marker, which survives restarts.
    /// </summary>
    private bool _zgloszonoDoPrzodu;
    /// <summary>
    /// Key under which the forward-jump report is remembered in the marker's shown-notifications
    /// map.
    /// </summary>
    internal const string KluczZgloszeniaDoPrzodu = "zegar-do-przodu";
    /// <summary>
    /// Non-null means the workstation is locked for a clock change. OdswiezAsync then returns the
    /// locked state without validating on the server.
    /// </summary>
    private string? _blokadaZegaraOpis;

    /// <inheritdoc cref="Stan"/>
    public StanLicencji Stan => _stan;

    /// <inheritdoc cref="Funkcje"/>
    public IRozliczenieFunkcji Funkcje { get; }

    /// <summary>NIP podmiotu, z którym program korzysta z licencji.</summary>
    public string? NipPodmiotu => _nipPodmiotu;

    /// <summary>Klient licencji gotowy do samodzielnego wołania gdy SDK nie ma odpowiedniej metody wygodnej.</summary>
    public ILicenseClient? Klient => _klient;

    /// <summary>
    /// Sesja konta Pridefen na tym komputerze - ta sama, z którą SDK korzysta przy aktywacji z konta.
    /// Null, gdy konfiguracja nie wymaga czynnej sesji konta.
    /// </summary>
    public ILicenseSession? Sesja => _sesja;

    /// <summary>
    /// Klient HTTP wysyłający też token sesji konta Pridefen - gotowy do wołań API konta.
    /// Null, gdy go nie utworzono albo został już zamknięty.
    /// </summary>
    public HttpClient? KlientHttpKonta
    {
        get
        {
            // Only an ApiClientFactory can hand out a client. After Dispose the factory throws
            // ObjectDisposedException, which is reported here as null.
            try { return (_fabrykaHttp as ApiClientFactory)?.GetClient(); }
            catch (ObjectDisposedException) { return null; }
        }
    }

    /// <summary>
    /// Wynik ostatniego sprawdzenia zegara stanowiska (<see cref="SprawdzZegarAsync"/> albo przebieg w
    /// tle). Null, gdy ochrona zegara jest wyłączona albo sprawdzenie się nie powiodło.
    /// </summary>
    public NaruszenieZegara? OstatnieSprawdzenieZegara => _ostatnieNaruszenie;
    /// <summary>
    /// Overwritten only when a verdict is actually computed. Early returns, such as a failed marker
    /// read, leave the previous value in place.
    /// </summary>
    private NaruszenieZegara? _ostatnieNaruszenie;

    /// <summary>Wołane, gdy zmienia się opis albo ważność stanu licencji.</summary>
    public event EventHandler<StanLicencji>? StanZmieniony;

    /// <summary>
    /// Wołane, gdy jest komunikat licencji do pokazania klientowi. Każdy komunikat pada najwyżej raz
    /// na uruchomienie, a przy włączonych znacznikach pracy - raz na stanowisko.
    /// </summary>
    public event EventHandler<PowiadomienieLicencji>? Powiadomienie;

    /// <summary>
    /// Ostatnie powiadomienie przekazane na tym uruchomieniu (patrz
    /// <see cref="KonfiguracjaLicencjonowania.PokazujPowiadomienia"/>). Można zapytać kiedykolwiek,
    /// nie tylko wewnątrz obsługi zdarzenia.
    /// </summary>
    public PowiadomienieLicencji? OstatniePowiadomienie => _ostatniePowiadomienie;
    /// <summary>
    /// Set only after a notification passes both deduplication checks, just before the event is
    /// raised.
    /// </summary>
    private PowiadomienieLicencji? _ostatniePowiadomienie;

    /// <summary>
    /// Ostatni ważny stan licencji razem z wynikiem walidacji, z którego powstał. Z niego liczone są
    /// powiadomienia, gdy brakuje sesji konta. Null, gdy program jeszcze nie miał ważnej licencji.
    /// </summary>
    private (StanLicencji Etap, ValidationResult Wynik)? _ostatniWaznyWerdykt;

    /// <summary>
    /// Makes the "nothing to notify" diagnostic log appear once per stretch of silence. It is reset
    /// as soon as a notification is produced.
    /// </summary>
    private bool _ciszaOdnotowana;
    /// <summary>
    /// Keys of notifications already handled in this run, compared ordinally. A key is added both
    /// when shown and when suppressed by the marker.
    /// </summary>
    private readonly HashSet<string> _powiadomieniaTegoUruchomienia =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Stores the collaborators, then wraps metering in the session gate, starts the timer and
    /// subscribes to session changes. Every start path and DlaTestow end here.
    /// </summary>
    private LicencjonowaniePridefen(KonfiguracjaLicencjonowania konfiguracja,
        SqlConnection? polaczenie, ILicenseClient? klient, IBuforZuzycia? bufor,
        IRozliczenieFunkcji rozliczenie, StanLicencji stanPoczatkowy, ILicenseSession? sesja = null,
        IDisposable? fabrykaHttp = null, IZnacznikiPracy? znaczniki = null, string? nipPodmiotu = null)
    {
        _konfiguracja = konfiguracja;
        _nipPodmiotu = nipPodmiotu;
        // Falls back to a no-op logger so later logging calls need no null checks.
        _dziennik = konfiguracja.Dziennik ?? NullLogger.Instance;
        _polaczenie = polaczenie;
        _klient = klient;
        _bufor = bufor;
        _sesja = sesja;
        _fabrykaHttp = fabrykaHttp;
        _znaczniki = znaczniki;
        _stan = stanPoczatkowy;

        // Gdy konto Pridefen jest wymagane, każda funkcja licznikowa najpierw sprawdza tu sesję.
        Funkcje = konfiguracja.WymagajCzynnejSesjiKonta && sesja != null
            ? new RozliczenieZaCzynnaSesja(rozliczenie, BramkaSesjiAsync, _dziennik)
            : rozliczenie;

        // No client (disabled or failed start) or a zero interval means no background pass at all.
        if (klient != null && konfiguracja.OdstepRozliczania > TimeSpan.Zero)
        {
            // For example, with a 15-minute interval and settling at start enabled, the first pass
            // runs after 5 seconds and then every 15 minutes. With it disabled, the first pass
            // waits the full 15 minutes.
            var pierwszeRozliczenie = konfiguracja.RozliczZaleglosciPrzyStarcie
                ? TimeSpan.FromSeconds(5)
                : konfiguracja.OdstepRozliczania;
            // The returned task is discarded, because PrzebiegWTleAsync catches and logs its own
            // errors.
            _zegar = new Timer(_ => _ = PrzebiegWTleAsync(), state: null, dueTime: pierwszeRozliczenie, period: konfiguracja.OdstepRozliczania);
        }

        // Po zalogowaniu stan licencji jest sprawdzany od nowa.
        if (sesja != null)
        {
            // Reacts only to changes that leave the user signed in. Sign-outs return immediately.
            sesja.SessionChanged += (_, zmiana) =>
            {
                if (!zmiana.IsSignedIn) return;
                // The client's remembered account-activation attempt is cleared only when the
                // token was replaced by a sign-in. Sign-outs are ignored.
                if (zmiana.Reason == SessionChangeReason.SignedIn)
                    ((klient as LicenseClient))?.ZapomnijProbeAktywacjiZKonta();
                // Fire-and-forget refresh, so the session event handler is not blocked by the gate
                // or the server call.
                _ = OdswiezPoZalogowaniuAsync();
            };
        }
    }

    /// <summary>Świeża kontrola licencji po zalogowaniu na konto; błąd trafia tylko do dziennika.</summary>
    private async Task OdswiezPoZalogowaniuAsync()
    {
        // OdswiezAsync already turns most failures into an unavailable state. This catch covers
        // cancellation and anything thrown outside its own handler.
        try { await OdswiezAsync().ConfigureAwait(false); }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Odswiezenie po zalogowaniu nie powiodlo sie: {Blad}", blad.Message);
        }
    }

    /// <summary>Start bez połączenia z bazą - dla testów klasy, która ma stan, bramę i zdarzenie.</summary>
    internal static LicencjonowaniePridefen DlaTestow(KonfiguracjaLicencjonowania konfiguracja, ILicenseClient klient,
        IZnacznikiPracy? znaczniki, ILicenseSession? sesja = null)
    {
        // Builds an instance with no connection and no buffer, and metering disabled. Because the
        // client is non-null, the timer still starts when the test configuration has a positive
        // interval.
        return new LicencjonowaniePridefen(konfiguracja, polaczenie: null, klient, bufor: null,
            rozliczenie: new RozliczenieWylaczone("rozliczanie nieuzywane w tym tescie"),
            stanPoczatkowy: StanLicencji.NieSprawdzona(), sesja: sesja, znaczniki: znaczniki);
    }

    /// <summary>
    /// Uruchamia licencjonowanie. Błąd przy starcie nie przerywa programu - wynikiem jest wtedy stan
    /// <see cref="StanLicencji.Niedostepne"/>, a rozliczenie jest zamknięte.
    /// </summary>
    public static LicencjonowaniePridefen Uruchom(KonfiguracjaLicencjonowania konfiguracja)
    {
        // Only a null argument or a failed configuration check escapes Uruchom as an exception.
        // Every failure inside the try below becomes an unavailable instance instead.
        if (konfiguracja == null) throw new ArgumentNullException(nameof(konfiguracja));
        konfiguracja.Sprawdz();

        var dziennik = konfiguracja.Dziennik ?? NullLogger.Instance;

        // Disabled mode creates no client, so refresh, activation and the start decision all
        // short-circuit on the stored Wylaczone state.
        if (konfiguracja.Wylaczone)
        {
            dziennik.LogWarning("Licencjonowanie WYLACZONE w konfiguracji - program pracuje bez limitow. Wersji w tym trybie nie wolno wydac klientowi");
            return new LicencjonowaniePridefen(konfiguracja, polaczenie: null, klient: null, bufor: null,
                rozliczenie: new RozliczenieWylaczone("licencjonowanie wyłączone w konfiguracji"),
                stanPoczatkowy: StanLicencji.Wylaczone());
        }

        // Declared outside the try so the catch can dispose whatever was already created.
        SqlConnection? polaczenie = null;
        ApiClientFactory? fabrykaKonta = null;
        try
        {
            // The same connection string feeds the open connection, the license client, the token
            // cache and the work markers.
            var cs = konfiguracja.PolaczenieDlaLicencjonowania();
            polaczenie = new SqlConnection(cs);
            // A synchronous open. Any failure to reach the database lands in the catch and yields
            // the unavailable state.
            polaczenie.Open();

            // Resolves the NIP actually used, from configuration and the database. It is then
            // passed to validation, metering and activation.
            var nip = NipPodmiotuZBazy.Skuteczny(konfiguracja.Nip, cs, dziennik);

            // An explicit API address in configuration overrides the per-environment default.
            var api = string.IsNullOrWhiteSpace(konfiguracja.AdresApi)
                ? AdresyApi.Dla(konfiguracja.Srodowisko)
                : konfiguracja.AdresApi!;
            var klient = new LicenseClient(new LicenseClientOptions
            {
                ApiUrl = api,
                ProgramName = konfiguracja.NazwaProgramu,
                ProgramSecret = konfiguracja.SekretProgramu,
                ProgramVersion = konfiguracja.WersjaProgramu ?? "1.0.0",
                RequireHttps = konfiguracja.WymagajHttps,
                FallbackOfflineMaxDays = konfiguracja.DniPracyBezPolaczenia,
                NipPodmiotu = nip,
                HttpMessageHandler = konfiguracja.ObslugaHttp,
                Logger = dziennik
            }, cs);
            // The configured offline-day limit applies only when the licence itself does not
            // supply one, as the log text states.
            dziennik.LogDebug("Dni pracy bez polaczenia z konfiguracji programu: {Dni} (obowiazuje tylko, gdy licencja nie poda wlasnego limitu)", konfiguracja.DniPracyBezPolaczenia);

            // Klient dolicza niewysłane zużycie z bufora.
            var bufor = new BuforZuzyciaSql(konfiguracja.PolaczenieDlaLicencjonowania());
            // Lets the client add unsent buffered usage, per feature code, when it computes what
            // remains.
            klient.ZrodloZaleglosciBufora = (kod, anulowanie) => bufor.SumaNiewyslanychAsync(kod, anulowanie);

            IRozliczenieFunkcji rozliczenie = new RozliczenieFunkcji(klient, bufor, dziennik);

            // Gdy konto jest wymagane, biblioteka tworzy tu jeden klient HTTP z sesją konta.
            ILicenseSession? sesjaKonta = null;
            // The account session and its HTTP factory are built only when the configuration
            // requires an active account session.
            if (konfiguracja.WymagajCzynnejSesjiKonta)
            {
                // A custom HTTP handler uses the constructor that also takes a 30-second timeout.
                // Without one, the factory's own defaults apply.
                fabrykaKonta = konfiguracja.ObslugaHttp == null
                    ? new ApiClientFactory(api, konfiguracja.SekretProgramu)
                    : new ApiClientFactory(api, konfiguracja.SekretProgramu,
                        TimeSpan.FromSeconds(30), konfiguracja.ObslugaHttp);
                // The session refreshes through the auth API and keeps its tokens in a cache
                // stored through the local DB provider, keyed by program name.
                sesjaKonta = new LicenseSession(
                    new AuthApiSessionAdapter(new AuthApiService(fabrykaKonta.GetClient())),
                    new CustomerTokenSessionStore(new CustomerTokenCache(new LocalDbProvider(cs), konfiguracja.NazwaProgramu)),
                    dziennik);
            }
            // Klient bierze token konta z sesji; bez sesji zostaje bez źródła.
            if (sesjaKonta != null)
            {
                // Without a session the client has no token source, so account activation cannot
                // get a token from it.
                klient.ZrodloTokenuKonta = sesjaKonta.GetAccessTokenAsync;
            }

            // Znaczniki pracy z odciskiem stanowiska - potrzebne do ochrony zegara.
            IZnacznikiPracy? znaczniki = null;
            if (konfiguracja.PilnujZegara)
            {
                // Markers are stored per program name and workstation fingerprint, so another
                // workstation's markers do not affect this one.
                znaczniki = new ZnacznikiPracySql(
                    new LocalDbProvider(cs),
                    konfiguracja.NazwaProgramu,
                    klient.OdciskStanowiska());
            }

            return new LicencjonowaniePridefen(konfiguracja, polaczenie, klient, bufor, rozliczenie,
                stanPoczatkowy: StanLicencji.NieSprawdzona(), sesja: sesjaKonta, fabrykaHttp: fabrykaKonta,
                znaczniki: znaczniki, nipPodmiotu: nip);
        }
        catch (Exception ex)
        {
            // Only the factory and connection are released here, because the returned fallback
            // instance will not own them.
            fabrykaKonta?.Dispose();
            polaczenie?.Dispose();
            // OpisBledu adds the SQL error number for database refusals, which makes permission
            // problems visible in the state reason.
            var powod = OpisBledu(ex);
            dziennik.LogError(ex, "Licencjonowanie nie wystartowalo: {Powod}", powod);
            return new LicencjonowaniePridefen(konfiguracja, polaczenie: null, klient: null, bufor: null,
                rozliczenie: new RozliczenieWylaczone("licencjonowanie nie wystartowało: " + powod),
                stanPoczatkowy: StanLicencji.Niedostepne(powod));
        }
    }

    /// <summary>
    /// Sprawdza licencję na serwerze razem z blokadą zegara i sesją konta, zapamiętuje nowy stan i w
    /// razie potrzeby zgłasza powiadomienie. Błąd sprawdzenia daje stan niedostępny, nie wyjątek.
    /// </summary>
    public async Task<StanLicencji> OdswiezAsync(CancellationToken anulowanie = default)
    {
        // Returns the disabled, unavailable or not-checked state as is, without taking the gate.
        if (_klient == null) return _stan;

        await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
        try
        {
            // Reconciles a remembered clock lock first, so a lock lifted elsewhere stops blocking
            // before the next step.
            await OdswiezPamiecBlokadyAsync(anulowanie).ConfigureAwait(false);
            // A lock still in force ends the refresh early. The notification rule then runs on the
            // locked state with no validation result.
            if (_blokadaZegaraOpis != null)
            {
                var zablokowany = Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(_blokadaZegaraOpis));
                await SprawdzPowiadomienieAsync(null, anulowanie).ConfigureAwait(false);
                return zablokowany;
            }

            // Computed before validation. When a session is required but missing, the server is
            // not asked at all.
            var brakSesji = await PowodBrakuSesjiAsync(anulowanie).ConfigureAwait(false);
            ValidationResult? wynik = null;
            ExceptionDispatchInfo? bladWalidacji = null;
            if (brakSesji == null)
            {
                // Validation errors are captured rather than thrown, so the clock check below
                // still runs even when the server is unreachable.
                try { wynik = await _klient.ValidateLicenseAsync(_nipPodmiotu, anulowanie).ConfigureAwait(false); }
                catch (OperationCanceledException) { throw; }
                catch (Exception blad) { bladWalidacji = ExceptionDispatchInfo.Capture(blad); }
            }

            // Passes the reference clock from the validation result when one exists. A null
            // reference leaves _czasOdrzucony unchanged.
            await SprawdzZegarCoreAsync(wynik?.ZegarOdniesienia, anulowanie).ConfigureAwait(false);
            // A lock set by this clock check takes priority over both the session outcome and the
            // validation outcome.
            if (_blokadaZegaraOpis != null)
            {
                var zablokowany = Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(_blokadaZegaraOpis));
                await SprawdzPowiadomienieAsync(null, anulowanie).ConfigureAwait(false);
                return zablokowany;
            }

            if (brakSesji != null)
            {
                // Without a session the state becomes login-required. Notifications are still
                // computed from the last valid verdict, so expiry messages keep appearing.
                var bezSesji = Zapamietaj(StanLicencji.WymagaZalogowania(brakSesji));
                if (_ostatniWaznyWerdykt is { } werdykt)
                    await SprawdzPowiadomienieAsync(werdykt.Wynik, anulowanie, werdykt.Etap).ConfigureAwait(false);
                return bezSesji;
            }

            // Rethrows the captured validation error with its original stack. The outer catch
            // turns it into an unavailable state.
            bladWalidacji?.Throw();
            var nowyStan = Zapamietaj(StanLicencji.ZWyniku(wynik!));
            // Only valid states are remembered as the basis for later notifications made without a
            // session.
            if (nowyStan.Wazna)
                _ostatniWaznyWerdykt = (nowyStan, wynik!);
            await SprawdzPowiadomienieAsync(wynik, anulowanie).ConfigureAwait(false);
            return nowyStan;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception blad)
        {
            // Except for cancellation, which is rethrown, every failure becomes a stored
            // Niedostepne state instead of an exception.
            _dziennik.LogDebug("Sprawdzenie licencji nie powiodlo sie: {Blad}", blad.Message);
            return Zapamietaj(StanLicencji.Niedostepne(OpisBledu(blad)));
        }
        finally
        {
            // Released in finally, so no path out of the try can leave the gate taken.
            _brama.Release();
        }
    }

    /// <summary>
    /// Aktywuje licencję z konta Pridefen na tym stanowisku tokenem bieżącej sesji, a potem odświeża stan.
    /// Błędy wracają jako wynik z kodem i komunikatem dla użytkownika.
    /// </summary>
    public async Task<WynikOperacjiKonta<ActivationResult>> AktywujZKontaAsync(int idLicencji, CancellationToken anulowanie = default)
    {
        // Status 0 with LICENSING_UNAVAILABLE, and the state's reason (or its description when
        // there is no reason) as the message.
        if (_klient == null)
            return new WynikOperacjiKonta<ActivationResult>(false, 0, "LICENSING_UNAVAILABLE",
                "Licencjonowanie nie działa: " + (_stan.Powod ?? _stan.Opis), null, null, null);

        var token = _sesja == null ? null : await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
        // A missing session and an empty token both give 401 LOGIN_REQUIRED, before any server
        // call.
        if (string.IsNullOrWhiteSpace(token))
            return new WynikOperacjiKonta<ActivationResult>(false, 401, "LOGIN_REQUIRED",
                ZdaniaKontaPracownika.Opis("LOGIN_REQUIRED"), null, null, null);

        try
        {
            var wynik = await _klient.AktywujZKontaAsync(token!, idLicencji, _nipPodmiotu,
                _konfiguracja.NazwaBazy, _konfiguracja.ProgramInsert, anulowanie).ConfigureAwait(false);
            // Refresh runs after activation so the stored state reflects the new licence. Refresh
            // errors become state, not exceptions.
            await OdswiezAsync(anulowanie).ConfigureAwait(false);
            // Status 200 means the server answered, even when wynik.Success is false. A failure
            // without an error code is reported as ACTIVATION_FAILED.
            return new WynikOperacjiKonta<ActivationResult>(wynik.Success, 200,
                wynik.Success ? null : wynik.ErrorCode ?? "ACTIVATION_FAILED",
                wynik.Success ? string.Empty : ZdaniaKontaPracownika.Dla(wynik.ErrorCode, wynik.Message),
                wynik, null, null);
        }
        catch (OperationCanceledException) { throw; }
        catch (TransportException)
        {
            // Network failures get status 0 and a connectivity message. Cancellation is still
            // rethrown above.
            return new WynikOperacjiKonta<ActivationResult>(false, 0, "TRANSPORT_ERROR",
                "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie.",
                null, null, null);
        }
        catch (LicenseException blad)
        {
            var kod = blad.ErrorCode ?? "ACTIVATION_FAILED";
            string komunikat;
            // The server message is kept verbatim for a suspended subaccount with a non-empty
            // message, or when the workstation is waiting to be released. Otherwise a mapped
            // sentence is used, then the server message, then a generic text.
            if ((kod == "SUBACCOUNT_SUSPENDED" && !string.IsNullOrWhiteSpace(blad.Message))
                || (blad is ActivationException aktywacja && aktywacja.StanowiskoCzekaNaZwolnienie))
            {
                komunikat = blad.Message;
            }
            else
            {
                komunikat = ZdaniaKontaPracownika.Opis(kod)
                    ?? (string.IsNullOrWhiteSpace(blad.Message)
                        ? "Nie udało się wykonać operacji na koncie. Spróbuj ponownie za chwilę."
                        : blad.Message);
            }
            // The HTTP status comes from ApiException, otherwise 400. The raw exception message is
            // also passed in a separate field.
            return new WynikOperacjiKonta<ActivationResult>(false, (blad as ApiException)?.StatusCode ?? 400,
                kod, komunikat, null, blad.Message, null);
        }
    }

    /// <summary>Mówi, czy program może ruszyć, czy najpierw trzeba się zalogować albo załatwić licencję.</summary>
    public async Task<WymogStartu> WymagajZalogowaniaAsync(CancellationToken anulowanie = default)
    {
        // Without a client the answer is NieWiadomo and the stored state is returned, with no
        // refresh.
        if (_klient == null)
            return new WymogStartu(DecyzjaStartu.NieWiadomo, _stan);

        // The checks run in this order: lock, login, non-enforced licence, validity. For example,
        // a state that is both locked and invalid yields LicencjaZablokowana.
        var stan = await OdswiezAsync(anulowanie).ConfigureAwait(false);
        if (stan.ZablokowanaPoZmianieCzasu)
            return new WymogStartu(DecyzjaStartu.LicencjaZablokowana, stan);
        if (stan.WymagaZalogowaniaNaKonto)
            return new WymogStartu(DecyzjaStartu.TrzebaSieZalogowac, stan);
        if (!stan.Egzekwowana)
            return new WymogStartu(DecyzjaStartu.WolnoPracowac, stan);
        return stan.Wazna
            ? new WymogStartu(DecyzjaStartu.WolnoPracowac, stan)
            : new WymogStartu(DecyzjaStartu.TrzebaZalatwicLicencje, stan);
    }

    /// <summary>Wylogowuje z konta Pridefen na tym stanowisku.</summary>
    public async Task<WynikWylogowania> WylogujAsync(CancellationToken anulowanie = default)
    {
        // Sign-out holds the gate, so no refresh or clock check can interleave and overwrite the
        // resulting state.
        await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
        try
        {
            var wynik = await WylogowanieZeStanowiska.WykonajAsync(_sesja, _klient, Funkcje, _dziennik, anulowanie)
                .ConfigureAwait(false);
            // The state changes only when the workstation key was removed. If the key stayed, the
            // state remains as is until the next refresh.
            if (!wynik.KluczStanowiskaZostal)
                Zapamietaj(StanLicencji.WymagaZalogowania("wylogowano z konta Pridefen - licencja została zdjęta z tego stanowiska"));
            return wynik;
        }
        finally
        {
            _brama.Release();
        }
    }

    /// <summary>
    /// Every metering call below goes through Funkcje. When a session is required, each one
    /// therefore passes the session gate before it reaches the client.
    /// </summary>
    public Task<BudzetFunkcji> BudzetAsync(string kodFunkcji, CancellationToken anulowanie = default)
        => Funkcje.BudzetFunkcjiAsync(kodFunkcji, anulowanie);

    /// <summary>
    /// The facade's NIP is added, so callers never pass it themselves.
    /// </summary>
    public Task<WynikZuzycia> ZuzyjAsync(string kodFunkcji, int ilosc, CancellationToken anulowanie = default)
        => Funkcje.ZglosZuzycieAsync(kodFunkcji, ilosc, _nipPodmiotu, anulowanie);

    public Task<WynikZuzycia> ZuzyjAsync(string kodFunkcji, ZuzycieTokenow zuzycie, string? kluczIdempotencji = null,
        CancellationToken anulowanie = default)
        => Funkcje.ZglosZuzycieTokenowAsync(kodFunkcji, zuzycie, _nipPodmiotu, kluczIdempotencji, anulowanie);

    public Task<int> RozliczZaleglosciAsync(CancellationToken anulowanie = default)
        => Funkcje.RozliczZaleglosciAsync(anulowanie);

    public Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(CancellationToken anulowanie = default)
        => Funkcje.RozliczZaleglosciSzczegolowoAsync(anulowanie);

    /// <summary>
    /// Okresowy przebieg w tle: rozlicza zaległe zużycie, odświeża licencję, zapisuje znacznik pracy i
    /// dosyła zaległe zgłoszenie zegara. Błędy trafiają tylko do dziennika.
    /// </summary>
    private async Task PrzebiegWTleAsync()
    {
        // After Dispose the pass does nothing, even if one more timer callback fires.
        if (_zamkniete) return;
        try
        {
            // Settlement errors are thrown, not logged here, and they skip the refresh and marker
            // steps of this pass.
            var rozliczenie = await Funkcje.RozliczZaleglosciSzczegolowoAsync().ConfigureAwait(false);
            if (rozliczenie.Przyjete > 0)
                _dziennik.LogInformation("Rozliczono {Ilosc} oper. zaleglego zuzycia z bufora", rozliczenie.Przyjete);
            if (rozliczenie.BylyOdrzucone)
                _dziennik.LogWarning(
                    "Serwer odrzucil {Ilosc} oper. zaleglego zuzycia - praca wykonana ponad limit nie zostanie rozliczona",
                    rozliczenie.Odrzucone);

            // The order is: refresh (which includes the clock check), then the work-marker
            // heartbeat, then a retry of any pending clock report read fresh from the store.
            await OdswiezAsync().ConfigureAwait(false);
            await ZapiszZnacznikAsync(zamkniecie: null).ConfigureAwait(false);
            await WyslijZalegleZgloszenieAsync(null, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Przebieg licencjonowania w tle nie powiodl sie: {Blad}", blad.Message);
        }
    }

    /// <summary>
    /// Sprawdza zegar stanowiska przeciw ostatniemu znacznikowi pracy. Wykrycie cofnięcia stawia blokadę
    /// stanowiska, gdy włączono to w konfiguracji (<see cref="KonfiguracjaLicencjonowania.BlokujPrzyCofnieciuZegara"/>),
    /// i wysyła do serwera zgłoszenie naruszenia. Zwraca, co dało sprawdzenie, albo null, gdy ochrona
    /// zegara jest wyłączona lub sprawdzenie się nie powiodło.
    /// </summary>
    public async Task<NaruszenieZegara?> SprawdzZegarAsync(CancellationToken anulowanie = default)
    {
        await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
        try
        {
            // Public checks pass no reference clock. The verdict then rests on the stored marker
            // and the local time alone.
            return await SprawdzZegarCoreAsync(null, anulowanie).ConfigureAwait(false);
        }
        finally
        {
            _brama.Release();
        }
    }

    private async Task<NaruszenieZegara?> SprawdzZegarCoreAsync(ZegarOdniesienia? odniesienie, CancellationToken anulowanie)
    {
        // Without markers or a client, clock protection is off and the result is null.
        if (_znaczniki == null || _klient == null) return null;

        // Captured once, so the verdict and any lock start time refer to the same instant.
        var teraz = DateTime.UtcNow;
        Storage.ZnacznikPracy? poprzedni;
        // A failed marker read returns null and leaves the last verdict and any lock untouched.
        try { poprzedni = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false); }
        catch (Exception blad) when (blad is not OperationCanceledException)
        {
            _dziennik.LogDebug("Nie udalo sie odczytac znacznika pracy: {Blad}", blad.Message);
            return null;
        }

        // A pending report is retried first. Whether it was delivered feeds the decision about
        // whether an old lock still applies.
        var zaleglosciDoreczone = await WyslijZalegleZgloszenieAsync(poprzedni, anulowanie)
            .ConfigureAwait(false);
        // If an earlier lock is still in force, the check ends with the previous verdict and no
        // new report is made.
        if (await EgzekwujBlokadeAsync(poprzedni, zaleglosciDoreczone, anulowanie).ConfigureAwait(false)) return _ostatnieNaruszenie;

        if (odniesienie != null) _czasOdrzucony = !odniesienie.Poprawny;
        var maszynaWirtualna = CzyMaszynaWirtualna();
        // On a virtual machine the larger of the two margins applies. For example, with a
        // configured 2 minutes and a VM margin of 10 minutes, a VM gets 10 and a physical machine
        // 2.
        var margines = maszynaWirtualna && LicensePolicy.MarginesZegaraMaszynaWirtualna > _konfiguracja.MarginesZegara
            ? LicensePolicy.MarginesZegaraMaszynaWirtualna
            : _konfiguracja.MarginesZegara;
        // The verdict uses the last work time, whether it was saved on the server, the current
        // time, the margin, the reference clock and the workstation clock at the last save.
        var werdykt = LicensePolicy.SprawdzZegar(poprzedni?.OstatniaPraca, poprzedni?.ZapisanoNaSerwerze,
            teraz, margines, odniesienie, poprzedni?.ZegarStanowiskaPrzyZapisie);
        _ostatnieNaruszenie = werdykt;

        // A forward jump is reported but never locks the workstation.
        if (werdykt.PrzestawionyDoPrzodu)
        {
            await ZglosPrzestawienieDoPrzoduAsync(werdykt, poprzedni, maszynaWirtualna, anulowanie).ConfigureAwait(false);
            return werdykt;
        }

        if (!werdykt.Cofnieto)
        {
            // Zegar zgodny z poprawnym odniesieniem - pamięć zgłoszenia do przodu przestaje obowiązywać.
            if (odniesienie != null && odniesienie.Poprawny
                && (_zgloszonoDoPrzodu || (poprzedni?.JuzPokazano(KluczZgloszeniaDoPrzodu) ?? false)))
            {
                _zgloszonoDoPrzodu = false;
                await ZapiszZnacznikAsync(zamkniecie: null, zapomnijPowiadomienie: KluczZgloszeniaDoPrzodu,
                    anulowanie: anulowanie).ConfigureAwait(false);
            }
            return werdykt;
        }

        // Used only in the log line. Sending and storing below do not depend on it.
        var zaleglosciWPamieci = poprzedni?.ZalegleZgloszenie != null;
        _dziennik.LogWarning("Wykryto cofniecie zegara: {Opis}. Zrodlo: {Zrodlo}. Maszyna wirtualna: {Wirtualna}. Zalegle zgloszenie w skladzie: {Powtorzenie}",
            werdykt.Opis, werdykt.Odniesienie?.NazwaZrodla ?? "znacznik pracy", maszynaWirtualna, zaleglosciWPamieci);

        var license = await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false);
        var blokujemy = _konfiguracja.BlokujPrzyCofnieciuZegara;
        // The report content records whether this rollback locks the workstation, as set in
        // configuration.
        var tresc = TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: blokujemy, zalegle: false);

        var wyslane = false;
        string? opisBlokady = null;
        ZgloszenieNaruszeniaResult? odpowiedzSerwera = null;
        // Without a cached licence key nothing is sent, and the report is stored as pending below.
        if (license?.LicenseKey != null)
        {
            try
            {
                odpowiedzSerwera = await _klient.ZglosCofniecieZegaraAsync(license.LicenseKey, tresc, anulowanie)
                    .ConfigureAwait(false);
                // Counts as sent only when the server confirms acceptance. A null reply or an
                // exception leaves it pending.
                wyslane = odpowiedzSerwera?.Przyjete == true;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception blad)
            {
                _dziennik.LogWarning("Zgloszenie cofniecia zegara nie doszlo do serwera ({Blad}) - zostaje w skladzie do nastepnego polaczenia",
                    blad.Message);
            }
        }

        if (blokujemy)
        {
            _dziennik.LogWarning("Stanowisko zablokowane po wykryciu cofniecia zegara. Zgloszenie wyslane: {Wyslane}. Wymaga decyzji obslugi.",
                wyslane);
            // The repeat count from the server is appended only when above 1. For example, a count
            // of 3 adds a sentence naming it the third report, while 1 or no reply adds nothing.
            var powtorzenie = odpowiedzSerwera?.KtoryRaz ?? 0;
            var opis = werdykt.Opis + " " + werdykt.Rada +
                (powtorzenie > 1 ? $" To {powtorzenie}. takie zgloszenie z tej licencji." : string.Empty);
            // The lock goes into memory and into the stored state at once, so a refresh in the
            // same call returns the locked state.
            _blokadaZegaraOpis = opis;
            Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(opis));
            opisBlokady = opis;
        }

        // Stores the report as pending only when it was not confirmed, and records the lock start
        // as now only when locking.
        await ZapiszZnacznikAsync(zamkniecie: null,
            zalegleZgloszenie: wyslane ? null : TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: blokujemy, zalegle: true),
            blokadaOd: blokujemy ? teraz : null,
            blokadaOpis: opisBlokady, anulowanie: anulowanie).ConfigureAwait(false);
        return werdykt;
    }

    /// <summary>
    /// Dosyla zalegle zgloszenie cofniecia zegara i zdejmuje je ze skladu dopiero po potwierdzeniu
    /// serwera. Zwraca true, gdy nic nie czeka albo zgloszenie doszlo.
    /// </summary>
    private async Task<bool> WyslijZalegleZgloszenieAsync(Storage.ZnacznikPracy? znany, CancellationToken anulowanie)
    {
        // Returns false, not true, when markers or the client are missing, so callers do not treat
        // an unchecked backlog as delivered.
        if (_znaczniki == null || _klient == null) return false;
        try
        {
            // Uses the marker the caller already read when one is given. Otherwise it reads the
            // store.
            var znacznik = znany ?? await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
            var zalegle = znacznik?.ZalegleZgloszenie;
            if (string.IsNullOrWhiteSpace(zalegle)) return true;

            // The key saved with the marker comes first, because the report concerns the licence
            // active when it was made. The cached licence is the fallback.
            var klucz = znacznik?.KluczLicencji;
            if (string.IsNullOrWhiteSpace(klucz))
            {
                klucz = (await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false))?.LicenseKey;
            }
            if (string.IsNullOrWhiteSpace(klucz))
            {
                _dziennik.LogDebug("Zalegle zgloszenie cofniecia zegara czeka - nie znamy klucza licencji, ktorej dotyczy");
                return false;
            }

            var odpowiedz = await _klient.ZglosCofniecieZegaraAsync(klucz!, zalegle!, anulowanie).ConfigureAwait(false);
            if (odpowiedz == null || !odpowiedz.Przyjete)
            {
                _dziennik.LogWarning("Serwer nie potwierdzil przyjecia zaleglego zgloszenia cofniecia zegara - zostaje w skladzie do nastepnej proby");
                return false;
            }

            // The pending report is removed only after server confirmation. kasujZalegle makes the
            // write clear it rather than keep the stored one.
            await ZapiszZnacznikAsync(zamkniecie: null, zalegleZgloszenie: null, kasujZalegle: true, anulowanie: anulowanie).ConfigureAwait(false);
            _dziennik.LogWarning("Zalegle zgloszenie cofniecia zegara doszlo do serwera. To {Ktory}. zgloszenie tej licencji. Blokada zostaje - zdejmuje ja czlowiek.", odpowiedz.KtoryRaz);
            return true;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception blad)
        {
            // Any non-cancellation failure returns false and leaves the report in the store for
            // the next pass.
            _dziennik.LogDebug("Nie udalo sie wyslac zaleglego zgloszenia cofniecia zegara: {Blad}", blad.Message);
            return false;
        }
    }

    /// <summary>
    /// Gdy znacznik niesie blokadę zegara, która wciąż obowiązuje, stawia ją na stanie licencji.
    /// Zwraca true, gdy stanowisko zostaje zablokowane.
    /// </summary>
    private async Task<bool> EgzekwujBlokadeAsync(Storage.ZnacznikPracy? znacznik, bool zaleglosciDoreczone,
        CancellationToken anulowanie)
    {
        // Nothing to enforce when there is no marker, the marker is unlocked or markers are off.
        if (znacznik == null || !znacznik.Zablokowane || _znaczniki == null) return false;
        // The helper decides whether the lock still applies, using the marker, whether the backlog
        // was delivered and a server query for the lock state.
        if (await BlokadaZegaraStanowiska.ObowiazujeAsync(_znaczniki, znacznik, zaleglosciDoreczone, _klient!.StanBlokadyZegaraAsync, _dziennik, anulowanie).ConfigureAwait(false))
        {
            await ZastosujBlokadeAsync(BlokadaZegaraStanowiska.Opis(znacznik), anulowanie).ConfigureAwait(false);
            return true;
        }
        // A lock that no longer applies is dropped from memory. The stored state then changes only
        // on the next refresh.
        _blokadaZegaraOpis = null;
        return false;
    }

    /// <summary>
    /// Odświeża zapamiętaną blokadę zegara: sprawdza, czy nadal obowiązuje albo czy zdjęto ją poza fasadą.
    /// </summary>
    private async Task OdswiezPamiecBlokadyAsync(CancellationToken anulowanie)
    {
        // Runs only while memory holds a lock, so an unlocked workstation pays no marker read
        // here.
        if (_blokadaZegaraOpis == null || _znaczniki == null || _klient == null) return;
        Storage.ZnacznikPracy? znacznik;
        try { znacznik = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false); }
        catch (Exception blad) when (blad is not OperationCanceledException)
        {
            _dziennik.LogDebug("Nie udalo sie odczytac znacznika pracy: {Blad}", blad.Message);
            return;
        }
        // A missing marker leaves the in-memory lock unchanged.
        if (znacznik == null) return;

        // Delivered means no pending report remains in the marker.
        var zaleglosciDoreczone = string.IsNullOrWhiteSpace(znacznik.ZalegleZgloszenie);
        if (znacznik.Zablokowane)
        {
            // A locked marker is re-enforced, and EgzekwujBlokadeAsync may still clear memory if
            // the lock has expired.
            await EgzekwujBlokadeAsync(znacznik, zaleglosciDoreczone, anulowanie).ConfigureAwait(false);
            return;
        }
        // The marker is no longer locked but memory still is. The in-memory lock is dropped only
        // when ZdjetaPoStroniePridefenAsync returns true; otherwise it stays.
        if (await BlokadaZegaraStanowiska.ZdjetaPoStroniePridefenAsync(znacznik, zaleglosciDoreczone,
                _klient.StanBlokadyZegaraAsync, _dziennik, anulowanie).ConfigureAwait(false))
        {
            _dziennik.LogInformation("Blokada zegara zdjeta na tym stanowisku poza fasada, serwer to potwierdza - stanowisko wraca do pracy");
            _blokadaZegaraOpis = null;
        }
    }

    /// <summary>
    /// Completes synchronously. The cancellation token is accepted but not used.
    /// </summary>
    private Task ZastosujBlokadeAsync(string opis, CancellationToken anulowanie)
    {
        _blokadaZegaraOpis = opis;
        Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(opis));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Zgłasza przestawienie zegara do przodu bez blokady stanowiska. Powrót zegara z przyszłości po
    /// wcześniejszym zgłoszeniu tylko kasuje jego pamięć.
    /// </summary>
    private async Task ZglosPrzestawienieDoPrzoduAsync(NaruszenieZegara werdykt, Storage.ZnacznikPracy? poprzedni,
        bool maszynaWirtualna, CancellationToken anulowanie)
    {
        // A return from the future makes the next marker write use the current time as last work,
        // instead of keeping the later future time.
        var powrot = werdykt.Werdykt == WerdyktZegara.PowrotZPrzyszlosci;
        if (powrot) _podstawaNiewiarygodna = true;

        // Already reported this run or remembered in the marker: another forward jump is ignored,
        // and a return only clears the memory and the marker key.
        if (_zgloszonoDoPrzodu || (poprzedni?.JuzPokazano(KluczZgloszeniaDoPrzodu) ?? false))
        {
            if (!powrot) return;
            _dziennik.LogInformation("Zegar wrocil z przyszlosci ({Opis}) - przestawienie bylo juz zgloszone", werdykt.Opis);
            _zgloszonoDoPrzodu = false;
            await ZapiszZnacznikAsync(zamkniecie: null, zapomnijPowiadomienie: KluczZgloszeniaDoPrzodu,
                anulowanie: anulowanie).ConfigureAwait(false);
            return;
        }

        _dziennik.LogWarning("Wykryto przestawienie zegara do przodu: {Opis}. Zrodlo: {Zrodlo}. Bez blokady (D3), zgloszenie na web.",
            werdykt.Opis, werdykt.Odniesienie?.NazwaZrodla ?? "znacznik pracy");

        // The cached licence key comes first, then the key saved in the previous marker.
        var klucz = (await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false))?.LicenseKey
            ?? poprzedni?.KluczLicencji;
        var wyslane = false;
        if (!string.IsNullOrWhiteSpace(klucz))
        {
            try
            {
                var odpowiedz = await _klient!.ZglosCofniecieZegaraAsync(klucz!,
                    TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: false, zalegle: false), anulowanie).ConfigureAwait(false);
                wyslane = odpowiedz != null && odpowiedz.Przyjete;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception blad)
            {
                _dziennik.LogWarning("Zgloszenie przestawienia zegara do przodu nie doszlo do serwera ({Blad}) - zostaje w skladzie do nastepnego polaczenia",
                    blad.Message);
            }
        }

        // Remembered only for a forward jump. A return leaves nothing remembered.
        _zgloszonoDoPrzodu = !powrot;
        // A new pending report is stored only when sending failed and none was pending, so an
        // older pending report is not replaced.
        var zalegle = !wyslane && string.IsNullOrWhiteSpace(poprzedni?.ZalegleZgloszenie)
            ? TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: false, zalegle: true)
            : null;
        // A forward jump records the key in the marker, and a return removes it, so the report is
        // not repeated after a restart.
        await ZapiszZnacznikAsync(zamkniecie: null, zalegleZgloszenie: zalegle,
            pokazanePowiadomienie: powrot ? null : KluczZgloszeniaDoPrzodu,
            zapomnijPowiadomienie: powrot ? KluczZgloszeniaDoPrzodu : null,
            anulowanie: anulowanie).ConfigureAwait(false);
    }

    /// <summary>Zapisuje znacznik pracy z chwilą zamknięcia programu.</summary>
    public Task ZapiszZamkniecieAsync(CancellationToken anulowanie = default)
        => ZapiszZnacznikAsync(DateTime.UtcNow, anulowanie: anulowanie);

    /// <summary>
    /// Read-modify-write of the single marker. Parameters left null keep the values from the
    /// previous marker.
    /// </summary>
    private async Task ZapiszZnacznikAsync(DateTime? zamkniecie, string? zalegleZgloszenie = null,
        bool kasujZalegle = false, DateTime? blokadaOd = null, string? blokadaOpis = null,
        string? pokazanePowiadomienie = null, string? zapomnijPowiadomienie = null,
        CancellationToken anulowanie = default)
    {
        if (_znaczniki == null) return;
        try
        {
            var licencja = await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false);
            var doPrzepisania = zalegleZgloszenie;
            var blokadaDoZapisu = blokadaOd;
            var opisDoZapisu = blokadaOpis;
            var poprzedni = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);

            // Precedence for the pending report: kasujZalegle clears it, a given report replaces
            // it, otherwise the stored one is kept.
            if (kasujZalegle)
                doPrzepisania = null;
            else if (doPrzepisania == null)
                doPrzepisania = poprzedni?.ZalegleZgloszenie;

            // When no new lock is given, the stored lock time is carried over. A given description
            // still overrides the stored one.
            if (blokadaDoZapisu == null)
            {
                blokadaDoZapisu = poprzedni?.BlokadaOd;
                opisDoZapisu ??= poprzedni?.BlokadaOpis;
            }

            // The cached licence key wins. Without one, the previous marker's key is kept so
            // pending reports can still be sent.
            var kluczLicencji = licencja?.LicenseKey ?? poprzedni?.KluczLicencji;

            // The shown-notifications map is always copied before a change. For example, adding
            // key B to {A} writes {A, B}, and then forgetting A writes {B}.
            IReadOnlyDictionary<string, DateTime>? pokazane = poprzedni?.PokazanePowiadomienia;
            if (!string.IsNullOrEmpty(pokazanePowiadomienie))
            {
                var nowe = pokazane == null
                    ? new Dictionary<string, DateTime>()
                    : new Dictionary<string, DateTime>((IDictionary<string, DateTime>)pokazane);
                nowe[pokazanePowiadomienie!] = DateTime.UtcNow;
                pokazane = nowe;
            }
            if (!string.IsNullOrEmpty(zapomnijPowiadomienie) && pokazane != null && pokazane.ContainsKey(zapomnijPowiadomienie!))
            {
                var bezZapomnianego = new Dictionary<string, DateTime>((IDictionary<string, DateTime>)pokazane);
                bezZapomnianego.Remove(zapomnijPowiadomienie!);
                pokazane = bezZapomnianego;
            }

            var teraz = DateTime.UtcNow;
            var otwarte = _otwarte;
            DateTime ostatniaPraca;
            var zamkniete = zamkniecie;
            // When time was rejected, the previous open, last-work and closed times are kept, so a
            // wrong local clock cannot move them.
            if (_czasOdrzucony && poprzedni != null)
            {
                otwarte = poprzedni.Otwarte;
                ostatniaPraca = poprzedni.OstatnieBicie;
                zamkniete = poprzedni.Zamkniete;
            }
            else if (_podstawaNiewiarygodna || poprzedni == null)
            {
                ostatniaPraca = teraz;
            }
            else
            {
                // Last work never moves backward. For example, a previous 12:10 against a current
                // 12:05 stays 12:10, while a current 12:20 becomes 12:20.
                ostatniaPraca = poprzedni.OstatniaPraca > teraz ? poprzedni.OstatniaPraca : teraz;
            }

            // The current time fills two positions of the record, and the customer id comes from
            // the session when there is one.
            await _znaczniki.ZapiszAsync(new Storage.ZnacznikPracy(otwarte, ostatniaPraca, zamkniete, teraz,
                _sesja?.CustomerId, kluczLicencji, doPrzepisania, blokadaDoZapisu, opisDoZapisu, pokazane, teraz),
                anulowanie).ConfigureAwait(false);
            // Cleared only after the write succeeds. A failed write keeps the flag for the next
            // attempt.
            _podstawaNiewiarygodna = false;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception blad)
        {
            // Write failures are logged only. Callers continue as if the marker had been saved.
            _dziennik.LogDebug("Nie udalo sie zapisac znacznika pracy: {Blad}", blad.Message);
        }
    }

    /// <summary>
    /// Any failure gives null, including cancellation, because this catch does not single it out.
    /// </summary>
    private async Task<LicenseInfo?> BezpiecznieLicencjaAsync(CancellationToken anulowanie)
    {
        if (_klient == null) return null;
        try
        {
            return await _klient.GetCachedLicenseAsync(anulowanie).ConfigureAwait(false);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private string TrescZgloszenia(NaruszenieZegara werdykt, bool maszynaWirtualna, bool zablokowano, bool zalegle)
    {
        var odniesienie = werdykt.Odniesienie;
        DateTime? czasOdniesienia = null;
        // The reference time is included only when it did not come from the SQL server. SQL server
        // time is already carried in its own field.
        if (odniesienie != null && odniesienie.Zrodlo != ZrodloCzasuOdniesienia.SerwerSql)
            czasOdniesienia = odniesienie.CzasOdniesienia;

        return JsonConvert.SerializeObject(new
        {
            ostatniaPraca = werdykt.OstatniaPraca,
            teraz = werdykt.Teraz,
            zegarSerweraSql = werdykt.ZegarSerweraSql,
            czasOdniesienia,
            roznicaSekund = (long)werdykt.Roznica.TotalSeconds,
            kierunek = werdykt.PrzestawionyDoPrzodu ? "do_przodu" : "cofniecie",
            zrodlo = odniesienie?.Zrodlo.ToString() ?? "znacznik",
            odciskStanowiska = _klient?.OdciskStanowiska(),
            program = _konfiguracja.NazwaProgramu,
            wersjaSdk = typeof(LicencjonowaniePridefen).Assembly.GetName().Version?.ToString(),
            maszynaWirtualna,
            zablokowano,
            zalegle
        });
    }

    /// <summary>
    /// Any detector failure counts as not being a virtual machine, which keeps the smaller
    /// configured margin.
    /// </summary>
    private bool CzyMaszynaWirtualna()
    {
        try
        {
            return VirtualMachineDetector.IsRunningInVirtualMachine();
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task SprawdzPowiadomienieAsync(ValidationResult? wynik, CancellationToken anulowanie,
        StanLicencji? stanDoReguly = null)
    {
        // With notifications off, the rule is never evaluated and no marker is written for
        // notifications.
        if (!_konfiguracja.PokazujPowiadomienia) return;

        PowiadomienieLicencji? powiadomienie;
        try
        {
            // The rule runs on the explicit state when one is given (the last valid state without
            // a session), otherwise on the current state.
            powiadomienie = LicensePolicy.UstalPowiadomienie(stanDoReguly ?? _stan, wynik, DateTime.UtcNow);
        }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Nie udalo sie ustalic powiadomienia: {Blad}", blad.Message);
            return;
        }

        if (powiadomienie == null)
        {
            // The silence diagnostic runs once until a notification appears again. It logs the
            // fields the rule could have acted on.
            if (!_ciszaOdnotowana)
            {
                _ciszaOdnotowana = true;
                var stan = stanDoReguly ?? _stan;
                var licencja = wynik?.License;
                _dziennik.LogInformation(
                    "Nie ma o czym powiadamiac: stan {Stan}, wazna {Wazna}, wygasa {Wygasa}, abonament {Abonament}, odnawia sie {AutoRenew}, subskrypcja {Subskrypcja} ({StatusSubskrypcji}), egzekwowana {Egzekwowana}, demo {Demo}",
                    stan.Opis, stan.Wazna, stan.Wygasa, licencja?.IsSubscription, licencja?.AutoRenew,
                    string.IsNullOrWhiteSpace(licencja?.StripeSubscriptionId) ? "brak" : "jest",
                    licencja?.StripeSubscriptionStatus ?? "brak", stan.Egzekwowana, stan.Demo);
            }
            return;
        }

        _ciszaOdnotowana = false;
        var klucz = powiadomienie.KluczPamieci;
        // A notification already handled this run is skipped before the marker is read.
        if (_powiadomieniaTegoUruchomienia.Contains(klucz)) return;

        if (_znaczniki != null)
        {
            var dlawione = false;
            try
            {
                // A marker read failure is only logged. The notification is then shown rather than
                // suppressed.
                var znacznik = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                if (znacznik != null && znacznik.JuzPokazano(klucz))
                {
                    _powiadomieniaTegoUruchomienia.Add(klucz);
                    dlawione = true;
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception blad)
            {
                _dziennik.LogDebug("Nie udalo sie odczytac pamieci powiadomien: {Blad}", blad.Message);
            }

            // A key already shown on this workstation is skipped and also added to the run set, so
            // the marker is not read for it again.
            if (dlawione)
            {
                _dziennik.LogInformation("Powiadomienie {Klucz} juz pokazano na tym stanowisku - pomijam.", klucz);
                return;
            }

            // The key is recorded in the marker before the event is raised, so even a failing
            // handler counts it as shown.
            await ZapiszZnacznikAsync(zamkniecie: null, pokazanePowiadomienie: klucz, anulowanie: anulowanie)
                .ConfigureAwait(false);
        }

        _powiadomieniaTegoUruchomienia.Add(klucz);
        _ostatniePowiadomienie = powiadomienie;
        _dziennik.LogInformation("Powiadomienie dla klienta: {Rodzaj} ({Tytul})", powiadomienie.Rodzaj, powiadomienie.Tytul);
        try
        {
            // Handler exceptions are logged and swallowed, so licensing keeps going.
            Powiadomienie?.Invoke(this, powiadomienie);
        }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Obsluga zdarzenia Powiadomienie rzucila: {Blad}", blad.Message);
        }
    }

    private async Task<bool> KluczStanowiskaWPamieciAsync(CancellationToken anulowanie)
    {
        try
        {
            // A workstation key held in the cached licence lets the program work without a
            // signed-in account.
            return (await _klient!.GetCachedLicenseAsync(anulowanie).ConfigureAwait(false))?.KluczStanowiska ?? false;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Odczyt pamieci licencji przed brama sesji: {Blad}", blad.GetType().Name);
            return false;
        }
    }

    /// <summary>
    /// Powód, dla którego brak sesji konta nie pozwala pracować, albo null, gdy sesja nie jest potrzebna
    /// lub pozwala pracować.
    /// </summary>
    private async Task<string?> PowodBrakuSesjiAsync(CancellationToken anulowanie)
    {
        // With no session object, no sign-in is required.
        if (_sesja == null) return null;

        var kluczStanowiska = _klient != null && await KluczStanowiskaWPamieciAsync(anulowanie).ConfigureAwait(false);
        if (kluczStanowiska) return null;

        // Restoring the stored session is attempted once per instance. A failure is logged, and
        // the checks below then decide.
        if (!_sesjaPrzywrocona)
        {
            _sesjaPrzywrocona = true;
            try
            {
                await _sesja.RestoreAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception blad)
            {
                _dziennik.LogDebug("Przywrocenie sesji konta nie powiodlo sie: {Blad}", blad.Message);
            }
        }

        // No refresh-token expiry means there is no stored sign-in at all.
        if (_sesja.RefreshTokenExpiresAt == null)
            return "Zaloguj się na konto Pridefen, żeby program mógł korzystać z licencji.";

        var wymianaPadlaNaLacznosci = false;
        var wymianaPadlaNaDacieCertyfikatu = false;
        try
        {
            // Getting a token may refresh it. Failures are only classified here, and the expiry
            // check below has the final word.
            await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { throw; }
        catch (TransportException blad)
        {
            wymianaPadlaNaLacznosci = true;
            wymianaPadlaNaDacieCertyfikatu = blad.IsCertificateTimeError;
            _dziennik.LogDebug("Odswiezenie tokenu konta nie powiodlo sie - brak lacznosci: {Blad}", blad.Message);
        }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Odswiezenie tokenu konta nie powiodlo sie: {Blad}", blad.Message);
        }

        // Work may continue whenever the refresh token's expiry still allows it, even if the token
        // fetch just failed.
        if (LicensePolicy.CzySesjaPozwalaPracowac(_sesja.RefreshTokenExpiresAt, DateTime.UtcNow))
            return null;

        // A certificate time error during the token fetch points the user to the system clock
        // before any other explanation.
        if (wymianaPadlaNaDacieCertyfikatu)
            return "Nie udało się potwierdzić sesji konta Pridefen. Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";

        // Other transport failures ask the user to check the network. Any other failure reads as
        // an expired session.
        return wymianaPadlaNaLacznosci
            ? "Nie udało się potwierdzić sesji konta Pridefen. Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz datę i godzinę na tym komputerze, a potem spróbuj ponownie."
            : "Sesja konta Pridefen wygasła. Zaloguj się ponownie, żeby pracować dalej.";
    }

    /// <summary>
    /// The gate used by session-wrapped metering. It shares the semaphore with refresh and
    /// sign-out, so it must not be called from inside them.
    /// </summary>
    private async Task<string?> BramkaSesjiAsync(CancellationToken anulowanie)
    {
        await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
        try
        {
            return await PowodBrakuSesjiAsync(anulowanie).ConfigureAwait(false);
        }
        finally
        {
            _brama.Release();
        }
    }

    private StanLicencji Zapamietaj(StanLicencji stan)
    {
        var poprzedni = _stan;
        _stan = stan;
        // The event fires only when the description or the validity changes. A state with the same
        // text and validity is stored silently.
        if (poprzedni.Opis != stan.Opis || poprzedni.Wazna != stan.Wazna)
        {
            try
            {
                // Handler exceptions are logged and swallowed, so the new state stays stored.
                StanZmieniony?.Invoke(this, stan);
            }
            catch (Exception blad)
            {
                _dziennik.LogDebug("Obsluga zdarzenia StanZmieniony rzucila: {Blad}", blad.Message);
            }
        }
        return stan;
    }

    /// <summary>
    /// SQL errors carry their error number. Any other exception is described by its type name and
    /// message.
    /// </summary>
    private static string OpisBledu(Exception ex)
    {
        if (ex is SqlException sql)
            return "Baza odmówiła obsługi licencji (błąd " + sql.Number + "): " + sql.Message;
        return ex.GetType().Name + ": " + ex.Message;
    }

    public void Dispose()
    {
        // A second Dispose call returns immediately.
        if (_zamkniete) return;
        _zamkniete = true;
        try
        {
            // The timer stops first, so no new background pass starts while resources are being
            // released.
            _zegar?.Dispose();
            if (_znaczniki != null)
            {
                try
                {
                    // The closing marker is written synchronously, before the client that supplies
                    // the cached licence key is disposed.
                    ZapiszZnacznikAsync(DateTime.UtcNow).GetAwaiter().GetResult();
                }
                catch (Exception blad)
                {
                    _dziennik.LogDebug("Nie udalo sie zapisac znacznika zamkniecia: {Blad}", blad.Message);
                }
            }
            // The client, session, HTTP factory and connection are released in that order. One
            // failure skips the ones after it, and it is only logged.
            _klient?.Dispose();
            _sesja?.Dispose();
            _fabrykaHttp?.Dispose();
            _polaczenie?.Dispose();
        }
        catch (Exception blad)
        {
            _dziennik.LogDebug("Zamkniecie licencjonowania: {Blad}", blad.Message);
        }
        // The gate is disposed outside the try, after all other resources.
        _brama.Dispose();
    }
}
