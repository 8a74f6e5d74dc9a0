/*
 * Starts licensing for a program, keeps its current licence state and decides whether work may go
 * on. Uruchom builds the SQL connection, licence client, usage buffer, the optional account
 * session and the optional work-marker store. If configuration turns licensing off or any startup
 * step throws, it returns an instance with no client instead. OdswiezAsync validates under a
 * single-entry semaphore, runs the clock check against the stored work marker, and publishes
 * results through Zapamietaj and SprawdzPowiadomienieAsync. A timer pass settles buffered usage,
 * refreshes, rewrites the marker and retries a pending clock report. A detected clock rollback can
 * lock the station through a lock description kept both in memory and in the marker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Storage;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Each instance owns the connection, client, session and HTTP factory it was built with and
    /// releases them in Dispose.
    /// </summary>
    public sealed class LicencjonowaniePridefen : IDisposable
    {

        /// <summary>
        /// Configuration read on every path: the switches, the clock margin, the settle interval
        /// and whether notifications are shown.
        /// </summary>
        private readonly KonfiguracjaLicencjonowania _konfiguracja;

        /// <summary>
        /// Identifier passed to validation and to every usage report. It is null for disabled,
        /// failed and test instances.
        /// </summary>
        private readonly string _nipPodmiotu;

        /// <summary>
        /// Never null: the constructor substitutes NullLogger when the configuration gives no
        /// logger.
        /// </summary>
        private readonly ILogger _dziennik;

        /// <summary>
        /// Single-entry gate that serializes OdswiezAsync, WylogujAsync, SprawdzZegarAsync and
        /// BramkaSesjiAsync. SemaphoreSlim is not reentrant, so the private helpers those methods
        /// call must not take it again.
        /// </summary>
        private readonly SemaphoreSlim _brama = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Opened in Uruchom and held until Dispose. It is null whenever there is no client.
        /// </summary>
        private readonly SqlConnection _polaczenie;

        /// <summary>
        /// A null client marks a disabled, failed or client-less test instance. Most methods check
        /// for it and return early.
        /// </summary>
        private readonly ILicenseClient _klient;

        private readonly IBuforZuzycia _bufor;

        private readonly ILicenseSession _sesja;

        /// <summary>
        /// Holds the API client factory that Uruchom creates only for account sessions, so Dispose
        /// can release it.
        /// </summary>
        private readonly IDisposable _fabrykaHttp;

        /// <summary>
        /// Exists only when there is a client and a positive settle interval.
        /// </summary>
        private readonly System.Threading.Timer _zegar;

        /// <summary>
        /// UTC start of this instance. It is written as the opening time of every marker unless the
        /// reference clock rejected local time.
        /// </summary>
        private readonly DateTime _otwarte = DateTime.UtcNow;

        /// <summary>
        /// Marker store, created only when the configuration asks to watch the clock. When it is
        /// null, clock checks, marker writes and the cross-run notification memory are all skipped.
        /// </summary>
        private readonly IZnacznikiPracy _znaczniki;

        /// <summary>
        /// Replaced only through Zapamietaj, so that subscribers hear about changes.
        /// </summary>
        private StanLicencji _stan;

        /// <summary>
        /// Set once by Dispose. The background pass checks it before starting.
        /// </summary>
        private bool _zamkniete;

        /// <summary>
        /// Makes RestoreAsync run at most once per instance, even when that attempt failed.
        /// </summary>
        private bool _sesjaPrzywrocona;

        /// <summary>
        /// Last verdict of SprawdzZegarCoreAsync, exposed as OstatnieSprawdzenieZegara.
        /// </summary>
        private NaruszenieZegara _ostatnieNaruszenie;

        /// <summary>
        /// Mirrors the reference clock's Poprawny flag and is updated only when a reference is
        /// supplied. While it is true, ZapiszZnacznikAsync carries the previous opening, heartbeat
        /// and closing times forward instead of writing local time.
        /// </summary>
        private bool _czasOdrzucony;

        /// <summary>
        /// Set when the clock comes back from the future. The next successful marker write then
        /// uses the current time as heartbeat rather than a later stored one, and clears the flag.
        /// </summary>
        private bool _podstawaNiewiarygodna;

        /// <summary>
        /// True once a forward jump has been reported in this run. Together with the marker entry
        /// under KluczZgloszeniaDoPrzodu, it keeps the same jump from being reported twice.
        /// </summary>
        private bool _zgloszonoDoPrzodu;

        /// <summary>
        /// Key stored in the marker's shown-notifications dictionary to remember a forward-jump
        /// report across runs.
        /// </summary>
        internal const string KluczZgloszeniaDoPrzodu = "zegar-do-przodu";

        /// <summary>
        /// A non-null value means the station is locked after a rollback. OdswiezAsync then returns
        /// the locked state and skips validation.
        /// </summary>
        private string _blokadaZegaraOpis;

        private PowiadomienieLicencji _ostatniePowiadomienie;

        /// <summary>
        /// Notification keys already shown or suppressed in this run, compared ordinally. It stops
        /// repeats within a run even without a marker store.
        /// </summary>
        private readonly HashSet<string> _powiadomieniaTegoUruchomienia = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Last valid state paired with its validation result. When the session is missing,
        /// notifications are still evaluated against this licence instead of the login-required
        /// state.
        /// </summary>
        private (StanLicencji Stan, ValidationResult Wynik)? _ostatniWaznyWerdykt;

        /// <summary>
        /// Makes the 'nothing to notify' summary log once, until a notification is produced again.
        /// </summary>
        private bool _ciszaOdnotowana;

        /// <summary>
        /// Only Uruchom and DlaTestow create instances. The constructor wires dependencies, may
        /// wrap billing, and starts the timer and the session subscription.
        /// </summary>
        private LicencjonowaniePridefen(
            KonfiguracjaLicencjonowania konfiguracja,
            SqlConnection polaczenie,
            ILicenseClient klient,
            IBuforZuzycia bufor,
            IRozliczenieFunkcji rozliczenie,
            StanLicencji stanPoczatkowy,
            ILicenseSession sesja = null,
            IDisposable fabrykaHttp = null,
            IZnacznikiPracy znaczniki = null,
            string nipPodmiotu = null)
        {
            _konfiguracja = konfiguracja;
            _nipPodmiotu = nipPodmiotu;
            _dziennik = konfiguracja.Dziennik ?? NullLogger.Instance;
            _polaczenie = polaczenie;
            _klient = klient;
            _bufor = bufor;
            _sesja = sesja;
            _fabrykaHttp = fabrykaHttp;
            _znaczniki = znaczniki;
            _stan = stanPoczatkowy;
            // Only when an account session is required and present, each billing call first goes
            // through BramkaSesjiAsync. Otherwise the given billing is used as is, for example the
            // disabled one on disabled or failed instances.
            Funkcje = konfiguracja.WymagajCzynnejSesjiKonta && sesja != null
                ? new RozliczenieZaCzynnaSesja(rozliczenie, BramkaSesjiAsync, _dziennik)
                : rozliczenie;

            // A zero or negative interval disables the background pass, and so does a missing
            // client.
            if (klient != null && konfiguracja.OdstepRozliczania > TimeSpan.Zero)
            {
                // With catch-up at start, the first pass runs after 5 seconds; otherwise it waits
                // one interval. For example, a 10-minute interval without catch-up gives passes at
                // 10, 20, 30 minutes and so on.
                TimeSpan pierwszy = konfiguracja.RozliczZaleglosciPrzyStarcie
                    ? TimeSpan.FromSeconds(5)
                    : konfiguracja.OdstepRozliczania;
                // PrzebiegWTleAsync catches its own exceptions. Its refresh step waits on the
                // semaphore, so a pass that meets a manual refresh queues behind it.
                _zegar = new System.Threading.Timer(
                    async _ => await PrzebiegWTleAsync().ConfigureAwait(false),
                    null, pierwszy, konfiguracja.OdstepRozliczania);
            }
            if (sesja != null)
            {
                // Sign-in triggers a fresh validation. Sign-out is ignored here because
                // WylogujAsync sets the login-required state itself.
                sesja.SessionChanged += async (_, zmiana) =>
                {
                    if (!zmiana.IsSignedIn)
                    {
                        return;
                    }
                    await OdswiezPoZalogowaniuAsync().ConfigureAwait(false);
                };
            }
        }

        /// <summary>
        /// Lets the session event handler refresh without letting any failure, cancellation
        /// included, escape the handler; failures are only logged.
        /// </summary>
        private async Task OdswiezPoZalogowaniuAsync()
        {
            try
            {
                await OdswiezAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Odswiezenie po zalogowaniu nie powiodlo sie: {Blad}", ex.Message);
            }
        }

        /// <summary>
        /// Test instance with no connection, buffer, factory or identifier and with billing
        /// disabled. Clock and session behaviour depend only on the stubs passed in.
        /// </summary>
        internal static LicencjonowaniePridefen DlaTestow(
            KonfiguracjaLicencjonowania konfiguracja, ILicenseClient klient,
            IZnacznikiPracy znaczniki, ILicenseSession sesja = null)
            => new LicencjonowaniePridefen(
                konfiguracja, null, klient, null,
                new RozliczenieWylaczone("rozliczanie nieuzywane w tym tescie"),
                StanLicencji.NieSprawdzona(), sesja, null, znaczniki);

        /// <summary>
        /// Snapshot of the last state stored through Zapamietaj.
        /// </summary>
        public StanLicencji Stan => _stan;

        public IRozliczenieFunkcji Funkcje { get; }

        public string NipPodmiotu => _nipPodmiotu;

        public event EventHandler<StanLicencji> StanZmieniony;

        public ILicenseClient Klient => _klient;

        public ILicenseSession Sesja => _sesja;

        public NaruszenieZegara OstatnieSprawdzenieZegara => _ostatnieNaruszenie;

        public event EventHandler<PowiadomienieLicencji> Powiadomienie;

        public PowiadomienieLicencji OstatniePowiadomienie => _ostatniePowiadomienie;

        /// <summary>
        /// Throws only for a null configuration or whatever Sprawdz throws. Every later failure
        /// becomes an instance in the Niedostepne state, so callers always get an object to
        /// dispose.
        /// </summary>
        public static LicencjonowaniePridefen Uruchom(KonfiguracjaLicencjonowania konfiguracja)
        {
            if (konfiguracja == null)
            {
                throw new ArgumentNullException(nameof(konfiguracja));
            }
            // Runs outside the try block, so configuration errors reach the caller instead of
            // turning into an unavailable instance.
            konfiguracja.Sprawdz();
            ILogger dziennik = konfiguracja.Dziennik ?? NullLogger.Instance;

            // With licensing turned off there is no client. OdswiezAsync then returns the
            // Wylaczone state unchanged, and no timer or marker store exists.
            if (konfiguracja.Wylaczone)
            {
                dziennik.LogWarning("Licencjonowanie WYLACZONE w konfiguracji - program pracuje bez limitow. " +
                                    "Wersji w tym trybie nie wolno wydac klientowi");
                return new LicencjonowaniePridefen(konfiguracja, null, null, null,
                    new RozliczenieWylaczone("licencjonowanie wyłączone w konfiguracji"),
                    StanLicencji.Wylaczone());
            }

            // Declared before the try block so the catch can dispose whatever was already created.
            SqlConnection polaczenie = null;
            ApiClientFactory fabrykaApi = null;
            try
            {
                string cs = konfiguracja.PolaczenieDlaLicencjonowania();
                polaczenie = new SqlConnection(cs);
                // An open failure goes to the catch, where OpisBledu adds the SQL error number to
                // the reason.
                polaczenie.Open();

                // The effective identifier comes from the configured value and the database. It is
                // used by the client, by every report and by NipPodmiotu.
                string nip = NipPodmiotuZBazy.Skuteczny(konfiguracja.Nip, cs, dziennik);

                // An explicit API address wins; otherwise the address is chosen by environment.
                string adres = string.IsNullOrWhiteSpace(konfiguracja.AdresApi)
                    ? AdresyApi.Dla(konfiguracja.Srodowisko)
                    : konfiguracja.AdresApi;
                // The client receives the connection string as well as the options; ProgramVersion
                // falls back to "1.0.0" when none is configured.
                var klient = new LicenseClient(new LicenseClientOptions
                {
                    ApiUrl = adres,
                    ProgramName = konfiguracja.NazwaProgramu,
                    ProgramSecret = konfiguracja.SekretProgramu,
                    ProgramVersion = konfiguracja.WersjaProgramu ?? "1.0.0",
                    RequireHttps = konfiguracja.WymagajHttps,
                    FallbackOfflineMaxDays = konfiguracja.DniPracyBezPolaczenia,
                    NipPodmiotu = nip,
                    HttpMessageHandler = konfiguracja.ObslugaHttp,
                    Logger = dziennik
                }, cs);
                dziennik.LogDebug("Dni pracy bez polaczenia z konfiguracji programu: {Dni} (obowiazuje tylko, gdy licencja nie poda wlasnego limitu)", konfiguracja.DniPracyBezPolaczenia);
                // The buffer gets its own connection string from the configuration rather than
                // sharing the open connection.
                var bufor = new BuforZuzyciaSql(konfiguracja.PolaczenieDlaLicencjonowania());
                // Lets the client ask the buffer how much usage of a feature is still unsent.
                klient.ZrodloZaleglosciBufora = (kodFunkcji, anulowanie) => bufor.SumaNiewyslanychAsync(kodFunkcji, anulowanie);
                IRozliczenieFunkcji rozliczenie = new RozliczenieFunkcji(klient, bufor, dziennik);
                ILicenseSession sesja = null;
                if (konfiguracja.WymagajCzynnejSesjiKonta)
                {
                    // Without a custom handler the two-argument factory is used. With one, the
                    // overload taking a 30-second timeout and the handler is used.
                    fabrykaApi = konfiguracja.ObslugaHttp == null
                        ? new ApiClientFactory(adres, konfiguracja.SekretProgramu)
                        : new ApiClientFactory(adres, konfiguracja.SekretProgramu,
                            TimeSpan.FromSeconds(30), konfiguracja.ObslugaHttp);
                    sesja = new LicenseSession(
                        new AuthApiSessionAdapter(new AuthApiService(fabrykaApi.GetClient())),
                        new CustomerTokenSessionStore(
                            new CustomerTokenCache(new LocalDbProvider(cs), konfiguracja.NazwaProgramu)),
                        dziennik);
                }
                IZnacznikiPracy znaczniki = null;
                // The marker store is keyed by program name and station fingerprint, so each
                // program on each station keeps its own marker.
                if (konfiguracja.PilnujZegara)
                {
                    znaczniki = new ZnacznikiPracySql(
                        new LocalDbProvider(cs),
                        konfiguracja.NazwaProgramu, klient.OdciskStanowiska());
                }
                return new LicencjonowaniePridefen(konfiguracja, polaczenie, klient, bufor, rozliczenie, StanLicencji.NieSprawdzona(), sesja, fabrykaApi, znaczniki, nip);
            }
            catch (Exception ex)
            {
                // Only the factory and the connection are released here before the fallback
                // instance is returned.
                fabrykaApi?.Dispose();
                polaczenie?.Dispose();
                // The same description goes to the log and becomes the reason in the unavailable
                // state.
                string opis = OpisBledu(ex);
                dziennik.LogError(ex, "Licencjonowanie nie wystartowalo: {Powod}", opis);
                return new LicencjonowaniePridefen(konfiguracja, null, null, null,
                    new RozliczenieWylaczone("licencjonowanie nie wystartowało: " + opis),
                    StanLicencji.Niedostepne(opis));
            }
        }

        /// <summary>
        /// Steps run in a fixed order: reconcile the remembered lock, validate unless the session
        /// is missing, run the clock check with the validation's reference clock, then decide. A
        /// validation error is held back so the clock check still runs when the server is
        /// unreachable. The held error is rethrown afterwards, and the outer catch turns it into
        /// Niedostepne.
        /// </summary>
        public async Task<StanLicencji> OdswiezAsync(CancellationToken anulowanie = default)
        {
            // Without a client, the stored state is returned unchanged, for example Wylaczone or
            // Niedostepne.
            if (_klient == null)
            {
                return _stan;
            }
            await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
            try
            {
                // May clear the in-memory lock when it was lifted elsewhere, so the check below
                // sees the current answer.
                await OdswiezPamiecBlokadyAsync(anulowanie).ConfigureAwait(false);
                if (_blokadaZegaraOpis != null)
                {
                    // While locked, notifications are evaluated with no validation result.
                    var zablokowany = Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(_blokadaZegaraOpis));
                    await SprawdzPowiadomienieAsync(null, anulowanie).ConfigureAwait(false);
                    return zablokowany;
                }
                // Null means no session is required or the session allows work. Otherwise it holds
                // the message for the user.
                string brakSesji = await PowodBrakuSesjiAsync(anulowanie).ConfigureAwait(false);
                ValidationResult wynik = null;
                ExceptionDispatchInfo bladWalidacji = null;
                // When the session is missing, validation is skipped. The clock check then runs
                // without a reference and compares against the marker only.
                if (brakSesji == null)
                {
                    try
                    {
                        wynik = await _klient.ValidateLicenseAsync(_nipPodmiotu, anulowanie).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        bladWalidacji = ExceptionDispatchInfo.Capture(ex);
                    }
                }
                // The clock check can set the lock, so the lock is checked again right after it.
                await SprawdzZegarCoreAsync(wynik?.ZegarOdniesienia, anulowanie).ConfigureAwait(false);
                if (_blokadaZegaraOpis != null)
                {
                    var zablokowany = Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(_blokadaZegaraOpis));
                    await SprawdzPowiadomienieAsync(null, anulowanie).ConfigureAwait(false);
                    return zablokowany;
                }
                if (brakSesji != null)
                {
                    var zablokowany = Zapamietaj(StanLicencji.WymagaZalogowania(brakSesji));
                    // Notifications for a missing session use the last valid verdict. When there
                    // is none, no notification is evaluated.
                    if (_ostatniWaznyWerdykt is var ostatni && ostatni.HasValue)
                    {
                        await SprawdzPowiadomienieAsync(ostatni.Value.Wynik, anulowanie, ostatni.Value.Stan).ConfigureAwait(false);
                    }
                    return zablokowany;
                }
                // Rethrows with the original stack trace. The outer catch turns it into the
                // Niedostepne state.
                bladWalidacji?.Throw();
                StanLicencji nowyStan = Zapamietaj(StanLicencji.ZWyniku(wynik));
                // Only valid results are remembered for the missing-session notifications above.
                if (nowyStan.Wazna)
                {
                    _ostatniWaznyWerdykt = (nowyStan, wynik);
                }
                await SprawdzPowiadomienieAsync(wynik, anulowanie).ConfigureAwait(false);
                return nowyStan;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Sprawdzenie licencji nie powiodlo sie: {Blad}", ex.Message);
                return Zapamietaj(StanLicencji.Niedostepne(OpisBledu(ex)));
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Precedence is lock, then login, then not enforced, then validity. For example, a state
        /// that is not enforced but invalid still gives WolnoPracowac.
        /// </summary>
        public async Task<WymogStartu> WymagajZalogowaniaAsync(CancellationToken anulowanie = default)
        {
            if (_klient == null)
            {
                // Without a client no decision can be made, so NieWiadomo is returned with the
                // stored state.
                return new WymogStartu(DecyzjaStartu.NieWiadomo, _stan);
            }
            StanLicencji stan = await OdswiezAsync(anulowanie).ConfigureAwait(false);
            if (stan.ZablokowanaPoZmianieCzasu)
            {
                return new WymogStartu(DecyzjaStartu.LicencjaZablokowana, stan);
            }
            if (stan.WymagaZalogowaniaNaKonto)
            {
                return new WymogStartu(DecyzjaStartu.TrzebaSieZalogowac, stan);
            }
            if (!stan.Egzekwowana)
            {
                return new WymogStartu(DecyzjaStartu.WolnoPracowac, stan);
            }
            return stan.Wazna
                ? new WymogStartu(DecyzjaStartu.WolnoPracowac, stan)
                : new WymogStartu(DecyzjaStartu.TrzebaZalatwicLicencje, stan);
        }

        /// <summary>
        /// Runs under the gate. The login-required state is stored only after WykonajAsync returns;
        /// if it throws, the state is unchanged and the exception propagates.
        /// </summary>
        public async Task<WynikWylogowania> WylogujAsync(CancellationToken anulowanie = default)
        {
            await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
            try
            {
                WynikWylogowania wynik = await WylogowanieZeStanowiska.WykonajAsync(
                    _sesja, _klient, Funkcje, _dziennik, anulowanie).ConfigureAwait(false);
                Zapamietaj(StanLicencji.WymagaZalogowania(
                    "wylogowano z konta Pridefen - licencja została zdjęta z tego stanowiska"));
                return wynik;
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// The usage members delegate to Funkcje. With a required session, that is the wrapper
        /// built in the constructor, which passes each call through BramkaSesjiAsync.
        /// </summary>
        public Task<BudzetFunkcji> BudzetAsync(string kodFunkcji, CancellationToken anulowanie = default)
            => Funkcje.BudzetFunkcjiAsync(kodFunkcji, anulowanie);

        /// <summary>
        /// Every usage report carries the identifier resolved at startup.
        /// </summary>
        public Task<WynikZuzycia> ZuzyjAsync(string kodFunkcji, int ilosc, CancellationToken anulowanie = default)
            => Funkcje.ZglosZuzycieAsync(kodFunkcji, ilosc, _nipPodmiotu, anulowanie);

        public Task<WynikZuzycia> ZuzyjAsync(string kodFunkcji, ZuzycieTokenow zuzycie,
            string kluczIdempotencji = null, CancellationToken anulowanie = default)
            => Funkcje.ZglosZuzycieTokenowAsync(kodFunkcji, zuzycie, _nipPodmiotu, kluczIdempotencji, anulowanie);

        public Task<int> RozliczZaleglosciAsync(CancellationToken anulowanie = default)
            => Funkcje.RozliczZaleglosciAsync(anulowanie);

        public Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(CancellationToken anulowanie = default)
            => Funkcje.RozliczZaleglosciSzczegolowoAsync(anulowanie);

        /// <summary>
        /// Each pass settles buffered usage, refreshes the licence, writes a heartbeat marker and
        /// retries a pending clock report, in that order. Any exception ends the pass with a debug
        /// log, so nothing reaches the timer.
        /// </summary>
        private async Task PrzebiegWTleAsync()
        {
            // Passes after Dispose are skipped; a pass already running is not interrupted.
            if (_zamkniete)
            {
                return;
            }
            try
            {
                WynikRozliczeniaZaleglosci p = await Funkcje.RozliczZaleglosciSzczegolowoAsync().ConfigureAwait(false);
                if (p.Przyjete > 0)
                {
                    _dziennik.LogInformation("Rozliczono {Ilosc} oper. zaleglego zuzycia z bufora", p.Przyjete);
                }
                // Rejected backlog is only logged; per the message, work done over the limit stays
                // unbilled.
                if (p.BylyOdrzucone)
                {
                    _dziennik.LogWarning("Serwer odrzucil {Ilosc} oper. zaleglego zuzycia - praca wykonana ponad limit nie zostanie rozliczona", p.Odrzucone);
                }
                await OdswiezAsync().ConfigureAwait(false);

                // The heartbeat is written after the refresh so the marker reflects the latest
                // clock decision and flags.
                await ZapiszZnacznikAsync().ConfigureAwait(false);
                await WyslijZalegleZgloszenieAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Przebieg licencjonowania w tle nie powiodl sie: {Blad}", ex.Message);
            }
        }

        /// <summary>
        /// Public, gated check with no reference clock, so only the stored marker is compared with
        /// local time.
        /// </summary>
        public async Task<NaruszenieZegara> SprawdzZegarAsync(CancellationToken anulowanie = default)
        {
            await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
            try
            {
                return await SprawdzZegarCoreAsync(null, anulowanie).ConfigureAwait(false);
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Callers must already hold the gate. Returns null when there is no store or client, or
        /// when the marker can't be read. In those cases _ostatnieNaruszenie is left unchanged.
        /// </summary>
        private async Task<NaruszenieZegara> SprawdzZegarCoreAsync(
            ZegarOdniesienia odniesienie = null, CancellationToken anulowanie = default)
        {
            if (_znaczniki == null || _klient == null)
            {
                return null;
            }
            DateTime teraz = DateTime.UtcNow;
            ZnacznikPracy poprzedni;
            try
            {
                poprzedni = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Nie udalo sie odczytac znacznika pracy: {Blad}", ex.Message);
                return null;
            }
            // The pending report is sent first, so that EgzekwujBlokadeAsync knows whether the
            // backlog has been delivered.
            bool zaleglosciDoreczone = await WyslijZalegleZgloszenieAsync(poprzedni, anulowanie).ConfigureAwait(false);
            // A lock already in the marker that is still in force ends the check with the previous
            // verdict. That verdict can be null on the first check of a run.
            if (await EgzekwujBlokadeAsync(poprzedni, zaleglosciDoreczone, anulowanie).ConfigureAwait(false))
            {

                return _ostatnieNaruszenie;
            }
            // Without a reference the previous rejection flag is kept.
            if (odniesienie != null)
            {
                _czasOdrzucony = !odniesienie.Poprawny;
            }
            bool maszynaWirtualna = CzyMaszynaWirtualna();

            // The virtual-machine margin applies only when it is larger. For example, with a
            // configured margin of 2 minutes and a larger VM margin on a VM, the VM margin is
            // used; with a configured margin above the VM margin, the configured one is kept.
            TimeSpan margines = maszynaWirtualna && LicensePolicy.MarginesZegaraMaszynaWirtualna > _konfiguracja.MarginesZegara
                ? LicensePolicy.MarginesZegaraMaszynaWirtualna
                : _konfiguracja.MarginesZegara;
            // With no previous marker, all stored inputs are null and the policy judges from the
            // current time and reference alone.
            NaruszenieZegara werdykt = LicensePolicy.SprawdzZegar(
                poprzedni?.OstatniaPraca, poprzedni?.ZapisanoNaSerwerze, teraz,
                margines, odniesienie, poprzedni?.ZegarStanowiskaPrzyZapisie);
            _ostatnieNaruszenie = werdykt;

            // A forward jump is reported without locking and returns immediately.
            if (werdykt.PrzestawionyDoPrzodu)
            {
                await ZglosPrzestawienieDoPrzoduAsync(werdykt, poprzedni, maszynaWirtualna, anulowanie)
                    .ConfigureAwait(false);
                return werdykt;
            }
            if (!werdykt.Cofnieto)
            {
                // A correct reference after a remembered forward report clears that memory, so a
                // later forward jump is reported again.
                if (odniesienie != null && odniesienie.Poprawny &&
                    (_zgloszonoDoPrzodu || (poprzedni?.JuzPokazano(KluczZgloszeniaDoPrzodu) ?? false)))
                {
                    _zgloszonoDoPrzodu = false;
                    await ZapiszZnacznikAsync(zapomnijPowiadomienie: KluczZgloszeniaDoPrzodu, anulowanie: anulowanie)
                        .ConfigureAwait(false);
                }
                return werdykt;
            }
            // Only feeds the log line, showing whether an older report was still pending.
            bool powtorzenie = poprzedni?.ZalegleZgloszenie != null;
            _dziennik.LogWarning("Wykryto cofniecie zegara: {Opis}. Zrodlo: {Zrodlo}. " +
                                     "Maszyna wirtualna: {Wirtualna}. Zalegle zgloszenie w skladzie: {Powtorzenie}",
                werdykt.Opis, werdykt.Odniesienie?.NazwaZrodla ?? "znacznik pracy", maszynaWirtualna, powtorzenie);

            // The report needs the cached licence key. Without one, nothing is sent and the report
            // is stored as pending.
            LicenseInfo licencja = await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false);
            bool blokujemy = _konfiguracja.BlokujPrzyCofnieciuZegara;
            string tresc = TrescZgloszenia(werdykt, maszynaWirtualna, blokujemy, zalegle: false);
            bool wyslane = false;
            string opisBlokady = null;
            ZgloszenieNaruszeniaResult odpowiedzSerwera = null;
            if (licencja?.LicenseKey != null)
            {
                try
                {
                    odpowiedzSerwera = await _klient.ZglosCofniecieZegaraAsync(
                        licencja.LicenseKey, tresc, anulowanie).ConfigureAwait(false);
                    // Counts as sent only when the server confirms acceptance. Both a rejection
                    // and an exception leave the report pending.
                    wyslane = odpowiedzSerwera != null && odpowiedzSerwera.Przyjete;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _dziennik.LogWarning("Zgloszenie cofniecia zegara nie doszlo do serwera ({Blad}) - " +
                                         "zostaje w skladzie do nastepnego polaczenia", ex.Message);
                }
            }
            // The lock description combines the verdict's text and advice. When the server counts
            // more than one report, the count is appended; for example, KtoryRaz 3 appends the
            // third-report sentence, while 0 or 1 adds nothing.
            if (blokujemy)
            {

                _dziennik.LogWarning("Stanowisko zablokowane po wykryciu cofniecia zegara. Zgloszenie wyslane: {Wyslane}. Wymaga decyzji obslugi.", wyslane);
                int ktoryRaz = odpowiedzSerwera?.KtoryRaz ?? 0;
                string opis = werdykt.Opis + " " + werdykt.Rada +
                              (ktoryRaz > 1 ? " To " + ktoryRaz + ". takie zgloszenie z tej licencji." : string.Empty);
                // The in-memory lock makes later refreshes return the locked state until it is
                // lifted.
                _blokadaZegaraOpis = opis;
                Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(opis));
                opisBlokady = opis;
            }
            // A pending report is written only when sending failed. kasujZalegle false keeps any
            // older pending text when the new one is null. The lock time is written only when
            // locking; otherwise ZapiszZnacznikAsync keeps the previous one.
            await ZapiszZnacznikAsync(
                zalegleZgloszenie: wyslane ? null : TrescZgloszenia(werdykt, maszynaWirtualna, blokujemy, true),
                kasujZalegle: false,
                blokadaOd: blokujemy ? teraz : (DateTime?)null,
                blokadaOpis: opisBlokady,
                anulowanie: anulowanie).ConfigureAwait(false);

            return werdykt;
        }

        /// <summary>
        /// Returns true when nothing is pending or the pending report was accepted. It returns
        /// false without a store or client, without a licence key, on rejection, or on error. The
        /// key is taken from the marker first and from the cached licence second.
        /// </summary>
        private async Task<bool> WyslijZalegleZgloszenieAsync(
            ZnacznikPracy znany = null, CancellationToken anulowanie = default)
        {
            if (_znaczniki == null || _klient == null)
            {
                return false;
            }
            try
            {
                // Uses the marker the caller already read, if any, to avoid a second read.
                ZnacznikPracy znacznik = znany ?? await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                string zalegle = znacznik?.ZalegleZgloszenie;
                if (string.IsNullOrWhiteSpace(zalegle))
                {
                    // An empty pending slot counts as delivered, which lets the lock check treat
                    // the backlog as settled.
                    return true;
                }

                string klucz = znacznik?.KluczLicencji;
                if (string.IsNullOrWhiteSpace(klucz))
                {
                    klucz = (await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false))?.LicenseKey;
                }
                if (string.IsNullOrWhiteSpace(klucz))
                {
                    _dziennik.LogDebug("Zalegle zgloszenie cofniecia zegara czeka - nie znamy klucza licencji, ktorej dotyczy");
                    return false;
                }
                ZgloszenieNaruszeniaResult odpowiedz = await _klient.ZglosCofniecieZegaraAsync(
                    klucz, zalegle, anulowanie).ConfigureAwait(false);
                if (odpowiedz == null || !odpowiedz.Przyjete)
                {
                    _dziennik.LogWarning("Serwer nie potwierdzil przyjecia zaleglego zgloszenia cofniecia zegara - zostaje w skladzie do nastepnej proby");
                    return false;
                }
                // Only the pending text is cleared; the lock fields are carried over unchanged.
                await ZapiszZnacznikAsync(
                    kasujZalegle: true, anulowanie: anulowanie).ConfigureAwait(false);
                _dziennik.LogWarning("Zalegle zgloszenie cofniecia zegara doszlo do serwera. To {Ktory}. zgloszenie tej licencji. Blokada zostaje - zdejmuje ja czlowiek.", odpowiedz.KtoryRaz);
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Nie udalo sie wyslac zaleglego zgloszenia cofniecia zegara: {Blad}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true and applies the lock when BlokadaZegaraStanowiska.ObowiazujeAsync says the
        /// marker's lock still holds. That decision can query the server through the client's
        /// lock-status call. Otherwise the in-memory lock is cleared.
        /// </summary>
        private async Task<bool> EgzekwujBlokadeAsync(
            ZnacznikPracy znacznik, bool zaleglosciDoreczone, CancellationToken anulowanie)
        {
            // With no marker, an unlocked marker or no store, it returns false and leaves
            // _blokadaZegaraOpis untouched.
            if (znacznik == null || !znacznik.Zablokowane || _znaczniki == null)
            {
                return false;
            }

            if (await BlokadaZegaraStanowiska.ObowiazujeAsync(
                    _znaczniki, znacznik, zaleglosciDoreczone,
                    _klient.StanBlokadyZegaraAsync, _dziennik, anulowanie).ConfigureAwait(false))
            {
                await ZastosujBlokadeAsync(BlokadaZegaraStanowiska.Opis(znacznik), anulowanie)
                    .ConfigureAwait(false);
                return true;
            }
            _blokadaZegaraOpis = null;
            return false;
        }

        /// <summary>
        /// Runs only while a lock is remembered in memory, and reconciles it with the marker. If
        /// the marker is still locked, the lock is evaluated again. If it is no longer locked,
        /// BlokadaZegaraStanowiska decides whether the lift is confirmed. A read failure or a
        /// missing marker keeps the lock.
        /// </summary>
        private async Task OdswiezPamiecBlokadyAsync(CancellationToken anulowanie)
        {
            if (_blokadaZegaraOpis == null || _znaczniki == null || _klient == null)
            {
                return;
            }
            ZnacznikPracy znacznik;
            try
            {
                znacznik = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Nie udalo sie odczytac znacznika pracy: {Blad}", ex.Message);
                return;
            }
            if (znacznik == null)
            {
                return;
            }
            // No pending text means the backlog counts as delivered.
            bool zaleglosciDoreczone = string.IsNullOrWhiteSpace(znacznik.ZalegleZgloszenie);
            if (znacznik.Zablokowane)
            {
                await EgzekwujBlokadeAsync(znacznik, zaleglosciDoreczone, anulowanie).ConfigureAwait(false);
                return;
            }
            if (await BlokadaZegaraStanowiska.ZdjetaPoStroniePridefenAsync(
                    znacznik, zaleglosciDoreczone, _klient.StanBlokadyZegaraAsync, _dziennik, anulowanie)
                    .ConfigureAwait(false))
            {
                _dziennik.LogInformation("Blokada zegara zdjeta na tym stanowisku poza fasada, serwer to potwierdza - stanowisko wraca do pracy");
                // The in-memory lock is cleared only when that check confirms the lift.
                _blokadaZegaraOpis = null;
            }
        }

        /// <summary>
        /// Stores the lock in memory and in the state synchronously, then returns a completed task.
        /// </summary>
        private Task ZastosujBlokadeAsync(string opis, CancellationToken anulowanie)
        {
            _blokadaZegaraOpis = opis;
            Zapamietaj(StanLicencji.ZablokowanaZmianaCzasu(opis));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports a forward jump once and never locks. A return from the future marks the time
        /// basis as unreliable and clears the forward-report memory, so the next jump is reported
        /// again.
        /// </summary>
        private async Task ZglosPrzestawienieDoPrzoduAsync(
            NaruszenieZegara werdykt, ZnacznikPracy poprzedni, bool maszynaWirtualna, CancellationToken anulowanie)
        {
            bool powrotZPrzyszlosci = werdykt.Werdykt == WerdyktZegara.PowrotZPrzyszlosci;
            if (powrotZPrzyszlosci)
            {
                _podstawaNiewiarygodna = true;
            }
            // Already reported means flagged in this run or remembered in the marker.
            bool juz = _zgloszonoDoPrzodu;
            if (!juz && poprzedni != null)
            {
                juz = poprzedni.JuzPokazano(KluczZgloszeniaDoPrzodu);
            }
            // An already-reported forward jump is skipped. A return from the future only clears
            // the memory.
            if (juz)
            {
                if (powrotZPrzyszlosci)
                {
                    _dziennik.LogInformation("Zegar wrocil z przyszlosci ({Opis}) - przestawienie bylo juz zgloszone", werdykt.Opis);
                    _zgloszonoDoPrzodu = false;
                    await ZapiszZnacznikAsync(zapomnijPowiadomienie: KluczZgloszeniaDoPrzodu, anulowanie: anulowanie)
                        .ConfigureAwait(false);
                }
                return;
            }
            _dziennik.LogWarning("Wykryto przestawienie zegara do przodu: {Opis}. Zrodlo: {Zrodlo}. Bez blokady (D3), zgloszenie na web.", werdykt.Opis, werdykt.Odniesienie?.NazwaZrodla ?? "znacznik pracy");

            LicenseInfo licencja = await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false);
            // The cached licence key is preferred; the key stored in the marker is the fallback.
            string klucz = licencja?.LicenseKey ?? poprzedni?.KluczLicencji;
            bool wyslane = false;
            if (!string.IsNullOrWhiteSpace(klucz))
            {
                try
                {
                    ZgloszenieNaruszeniaResult odpowiedz = await _klient.ZglosCofniecieZegaraAsync(
                        klucz, TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: false, zalegle: false), anulowanie)
                        .ConfigureAwait(false);
                    wyslane = odpowiedz != null && odpowiedz.Przyjete;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _dziennik.LogWarning("Zgloszenie przestawienia zegara do przodu nie doszlo do serwera ({Blad}) - zostaje w skladzie do nastepnego polaczenia", ex.Message);
                }
            }

            // Set after every first forward report, whether or not it was delivered, so it is not
            // sent again in this run.
            _zgloszonoDoPrzodu = !powrotZPrzyszlosci;
            // A new pending report is written only when sending failed and no report is pending
            // yet. An existing pending rollback report is therefore never overwritten by a forward
            // one.
            string zalegle = wyslane || !string.IsNullOrWhiteSpace(poprzedni?.ZalegleZgloszenie)
                ? null
                : TrescZgloszenia(werdykt, maszynaWirtualna, zablokowano: false, zalegle: true);
            await ZapiszZnacznikAsync(
                zalegleZgloszenie: zalegle,
                pokazanePowiadomienie: powrotZPrzyszlosci ? null : KluczZgloszeniaDoPrzodu,
                zapomnijPowiadomienie: powrotZPrzyszlosci ? KluczZgloszeniaDoPrzodu : null,
                anulowanie: anulowanie).ConfigureAwait(false);
        }

        /// <summary>
        /// Not gated; it writes a marker with the current time as closing time.
        /// </summary>
        public Task ZapiszZamkniecieAsync(CancellationToken anulowanie = default)
            => ZapiszZnacznikAsync(zamkniecie: DateTime.UtcNow, anulowanie: anulowanie);

        /// <summary>
        /// Reads the marker, merges and writes it back. Each argument overrides one part, and
        /// anything not given is carried over from the previous marker. Errors other than
        /// cancellation are only logged, so a failed write leaves the old marker in place.
        /// </summary>
        private async Task ZapiszZnacznikAsync(
            DateTime? zamkniecie = null, string zalegleZgloszenie = null, bool kasujZalegle = false,
            DateTime? blokadaOd = null, string blokadaOpis = null,
            string pokazanePowiadomienie = null, string zapomnijPowiadomienie = null,
            CancellationToken anulowanie = default)
        {
            if (_znaczniki == null)
            {
                return;
            }
            try
            {
                LicenseInfo licencja = await BezpiecznieLicencjaAsync(anulowanie).ConfigureAwait(false);
                string doPrzepisania = zalegleZgloszenie;
                DateTime? blokadaDoZapisu = blokadaOd;
                string opisDoZapisu = blokadaOpis;
                ZnacznikPracy poprzedni = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                // kasujZalegle wins over a supplied text. A null text keeps the previous pending
                // report.
                if (kasujZalegle)
                {
                    doPrzepisania = null;
                }
                else if (doPrzepisania == null)
                {
                    doPrzepisania = poprzedni?.ZalegleZgloszenie;
                }

                // The previous lock is kept unless a new lock time is given. A new description
                // given without a time still replaces the old one.
                if (!blokadaDoZapisu.HasValue)
                {
                    blokadaDoZapisu = poprzedni?.BlokadaOd;
                    opisDoZapisu = opisDoZapisu ?? poprzedni?.BlokadaOpis;
                }
                // The cached licence key is preferred so that later pending reports know which
                // licence they concern.
                string klucz = licencja?.LicenseKey ?? poprzedni?.KluczLicencji;

                IReadOnlyDictionary<string, DateTime> powiadomienia = poprzedni?.PokazanePowiadomienia;

                if (!string.IsNullOrEmpty(pokazanePowiadomienie))
                {
                    // Copies before changing, so the dictionary from the previous marker is never
                    // mutated.
                    var pamiec = powiadomienia == null
                        ? new Dictionary<string, DateTime>()
                        : new Dictionary<string, DateTime>((IDictionary<string, DateTime>)powiadomienia);
                    pamiec[pokazanePowiadomienie] = DateTime.UtcNow;
                    powiadomienia = pamiec;
                }
                // Removes only when the key is present, so a missing key causes no copy.
                if (!string.IsNullOrEmpty(zapomnijPowiadomienie) &&
                    powiadomienia != null && powiadomienia.ContainsKey(zapomnijPowiadomienie))
                {
                    var pamiec = new Dictionary<string, DateTime>((IDictionary<string, DateTime>)powiadomienia);
                    pamiec.Remove(zapomnijPowiadomienie);
                    powiadomienia = pamiec;
                }
                DateTime teraz = DateTime.UtcNow;

                DateTime zachowaneOtwarte = _otwarte;
                DateTime ostatnieBicie;
                DateTime? zamkniecieDoZapisu = zamkniecie;
                // While the reference clock rejects local time, the previous opening, heartbeat
                // and closing times are kept. This includes dropping a closing time passed in, for
                // example by Dispose.
                if (_czasOdrzucony && poprzedni != null)
                {
                    zachowaneOtwarte = poprzedni.Otwarte;
                    ostatnieBicie = poprzedni.OstatnieBicie;
                    zamkniecieDoZapisu = poprzedni.Zamkniete;
                }
                else if (_podstawaNiewiarygodna || poprzedni == null)
                {
                    ostatnieBicie = teraz;
                }
                else
                {
                    // The heartbeat never moves backward. For example, a stored work time of 12:00
                    // and a current time of 11:50 keep 12:00.
                    ostatnieBicie = poprzedni.OstatniaPraca > teraz ? poprzedni.OstatniaPraca : teraz;
                }

                await _znaczniki.ZapiszAsync(new ZnacznikPracy(zachowaneOtwarte, ostatnieBicie, zamkniecieDoZapisu,
                    teraz, _sesja?.CustomerId, klucz, doPrzepisania, blokadaDoZapisu,
                    opisDoZapisu, powiadomienia, teraz), anulowanie).ConfigureAwait(false);
                // Cleared only after a successful write, so a failed write retries the reset next
                // time.
                _podstawaNiewiarygodna = false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Nie udalo sie zapisac znacznika pracy: {Blad}", ex.Message);
            }
        }

        /// <summary>
        /// Any failure, cancellation included, yields null. Callers then fall back to the key
        /// stored in the marker.
        /// </summary>
        private async Task<LicenseInfo> BezpiecznieLicencjaAsync(CancellationToken anulowanie)
        {
            if (_klient == null)
            {
                return null;
            }
            try
            {
                return await _klient.GetCachedLicenseAsync(anulowanie).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the JSON body of a clock report. The reference time is included only when its
        /// source is not the SQL server, whose clock has its own field. The difference is truncated
        /// to whole seconds, so 90.7 s becomes 90. Without a reference, the source is "znacznik".
        /// </summary>
        private string TrescZgloszenia(NaruszenieZegara werdykt, bool maszynaWirtualna, bool zablokowano, bool zalegle)
        {
            ZegarOdniesienia odniesienie = werdykt.Odniesienie;
            DateTime zegarStanowiska = werdykt.OstatniaPraca;
            DateTime serverCheck = werdykt.Teraz;
            DateTime? zegarSerweraSql = werdykt.ZegarSerweraSql;
            DateTime? zegarOdniesienia = odniesienie != null && odniesienie.Zrodlo != ZrodloCzasuOdniesienia.SerwerSql
                ? (DateTime?)odniesienie.CzasOdniesienia
                : null;
            long roznicaSekundy = (long)werdykt.Roznica.TotalSeconds;
            string werdyktKod = werdykt.PrzestawionyDoPrzodu ? "do_przodu" : "cofniecie";
            string zrodlo = odniesienie?.Zrodlo.ToString() ?? "znacznik";

            var dane = new
            {
                zegar_stanowiska = zegarStanowiska,
                serwer_sprawdzil = serverCheck,
                zegar_serwera_sql = zegarSerweraSql,
                zegar_odniesienia = zegarOdniesienia,
                roznica_w_sekundach = roznicaSekundy,
                werdykt = werdyktKod,
                zrodlo_odniesienia = zrodlo,
                odcisk_stanowiska = _klient?.OdciskStanowiska(),
                program = _konfiguracja.NazwaProgramu,
                wersja_programu = typeof(LicencjonowaniePridefen).Assembly.GetName().Version?.ToString(),
                maszyna_wirtualna = maszynaWirtualna,
                stanowisko_zablokowane = zablokowano,
                z_zaleglych = zalegle
            };
            return JsonConvert.SerializeObject(dane);
        }

        /// <summary>
        /// A detection failure counts as not a virtual machine, so the configured margin applies.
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

        /// <summary>
        /// Shows each notification key at most once per run, and with a marker store at most once
        /// per station across runs. The key is recorded in the marker before the event is raised.
        /// </summary>
        private async Task SprawdzPowiadomienieAsync(ValidationResult wynik, CancellationToken anulowanie,
                                                     StanLicencji stanDoReguly = null)
        {
            if (!_konfiguracja.PokazujPowiadomienia)
            {
                return;
            }
            PowiadomienieLicencji powiadomienie;
            try
            {
                // The rule is evaluated against stanDoReguly when it is given, otherwise against
                // the current state. A throwing rule only skips this evaluation.
                powiadomienie = LicensePolicy.UstalPowiadomienie(stanDoReguly ?? _stan, wynik, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Nie udalo sie ustalic powiadomienia: {Blad}", ex.Message);
                return;
            }
            if (powiadomienie == null)
            {
                // Logs the summary once until a notification is produced again.
                if (!_ciszaOdnotowana)
                {
                    _ciszaOdnotowana = true;
                    StanLicencji st = stanDoReguly ?? _stan;
                    LicenseInfo lic = wynik?.License;
                    _dziennik.LogInformation(
                        "Nie ma o czym powiadamiac: stan {Stan}, wazna {Wazna}, wygasa {Wygasa}, abonament {Abonament}, odnawia sie {AutoRenew}, subskrypcja {Subskrypcja} ({StatusSubskrypcji}), egzekwowana {Egzekwowana}, demo {Demo}",
                        st.Opis, st.Wazna, st.Wygasa, lic?.IsSubscription, lic?.AutoRenew,
                        string.IsNullOrWhiteSpace(lic?.StripeSubscriptionId) ? "brak" : "jest",
                        lic?.StripeSubscriptionStatus ?? "brak", st.Egzekwowana, st.Demo);
                }
                return;
            }
            _ciszaOdnotowana = false;
            string klucz = powiadomienie.KluczPamieci;

            if (_powiadomieniaTegoUruchomienia.Contains(klucz))
            {
                return;
            }
            // When the marker can't be read, the notification is shown anyway rather than
            // suppressed.
            bool dlawione = false;
            if (_znaczniki != null)
            {
                try
                {
                    ZnacznikPracy poprzedni = await _znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                    if (poprzedni != null && poprzedni.JuzPokazano(klucz))
                    {
                        // Remembered in memory too, so later evaluations in this run skip the
                        // marker read.
                        _powiadomieniaTegoUruchomienia.Add(klucz);
                        dlawione = true;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _dziennik.LogDebug("Nie udalo sie odczytac pamieci powiadomien: {Blad}", ex.Message);
                }
                if (dlawione)
                {
                    _dziennik.LogInformation("Powiadomienie {Klucz} juz pokazano na tym stanowisku - pomijam.", klucz);
                    return;
                }

                // A failed write is logged inside ZapiszZnacznikAsync, and the notification is
                // still raised.
                await ZapiszZnacznikAsync(pokazanePowiadomienie: klucz, anulowanie: anulowanie).ConfigureAwait(false);
            }
            _powiadomieniaTegoUruchomienia.Add(klucz);
            _ostatniePowiadomienie = powiadomienie;
            _dziennik.LogInformation("Powiadomienie dla klienta: {Rodzaj} ({Tytul})", powiadomienie.Rodzaj, powiadomienie.Tytul);
            try
            {
                // Exceptions from subscribers are logged and do not affect the refresh that raised
                // the event.
                Powiadomienie?.Invoke(this, powiadomienie);
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Obsluga zdarzenia Powiadomienie rzucila: {Blad}", ex.Message);
            }
        }

        /// <summary>
        /// Returns null when no session exists or the session allows work; otherwise it returns a
        /// message for the user. Callers must hold the gate. A certificate-time failure takes
        /// precedence over a connectivity failure, which takes precedence over expiry.
        /// </summary>
        private async Task<string> PowodBrakuSesjiAsync(CancellationToken anulowanie)
        {
            if (_sesja == null)
            {
                return null;
            }
            // Restoration is attempted only on the first call, whether it succeeds or not.
            if (!_sesjaPrzywrocona)
            {
                _sesjaPrzywrocona = true;
                try
                {
                    await _sesja.RestoreAsync(anulowanie).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _dziennik.LogDebug("Przywrocenie sesji konta nie powiodlo sie: {Blad}", ex.Message);
                }
            }

            // A missing refresh-token expiry means no one has signed in.
            if (!_sesja.RefreshTokenExpiresAt.HasValue)
            {
                return "Zaloguj się na konto Pridefen, żeby program mógł korzystać z licencji.";
            }
            bool wymianaPadlaNaLacznosci = false;
            bool wymianaPadlaNaDacieCertyfikatu = false;
            try
            {

                // Called for its refresh effect; the token is discarded. Afterwards the
                // refresh-token expiry alone decides through CzySesjaPozwalaPracowac.
                await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException tex)
            {
                wymianaPadlaNaLacznosci = true;
                // Certificate-time errors are told apart so the message can point to the local
                // date and time.
                wymianaPadlaNaDacieCertyfikatu = tex.IsCertificateTimeError;
                _dziennik.LogDebug("Odswiezenie tokenu konta nie powiodlo sie - brak lacznosci: {Blad}", tex.Message);
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Odswiezenie tokenu konta nie powiodlo sie: {Blad}", ex.Message);
            }

            if (LicensePolicy.CzySesjaPozwalaPracowac(_sesja.RefreshTokenExpiresAt, DateTime.UtcNow))
            {
                return null;
            }
            if (wymianaPadlaNaDacieCertyfikatu)
            {
                return "Nie udało się potwierdzić sesji konta Pridefen. Data lub godzina na tym komputerze " +
                       "jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. " +
                       "Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → " +
                       "Synchronizuj teraz) i spróbuj ponownie.";
            }
            return wymianaPadlaNaLacznosci
                ? "Nie udało się potwierdzić sesji konta Pridefen. Nie udało się połączyć z serwerem licencji. " +
                  "Sprawdź połączenie z internetem oraz datę i godzinę na tym komputerze, a potem spróbuj ponownie."
                : "Sesja konta Pridefen wygasła. Zaloguj się ponownie, żeby pracować dalej.";
        }

        /// <summary>
        /// Gate used by the session-wrapped billing. It takes the semaphore so the session check
        /// never overlaps a refresh or a logout.
        /// </summary>
        private async Task<string> BramkaSesjiAsync(CancellationToken anulowanie)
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

        /// <summary>
        /// Always stores the new state, but notifies only when Opis or Wazna changed. For example,
        /// the same description with a different validity still fires.
        /// </summary>
        private StanLicencji Zapamietaj(StanLicencji stan)
        {
            StanLicencji dotychczas = _stan;
            _stan = stan;

            if ((dotychczas.Opis != stan.Opis) || (dotychczas.Wazna != stan.Wazna))
            {
                try
                {
                    // Subscriber exceptions are logged, so storing the state cannot fail.
                    StanZmieniony?.Invoke(this, stan);
                }
                catch (Exception ex)
                {
                    _dziennik.LogDebug("Obsluga zdarzenia StanZmieniony rzucila: {Blad}", ex.Message);
                }
            }
            return stan;
        }

        /// <summary>
        /// SQL errors carry their error number; any other exception is described by its type name
        /// and message.
        /// </summary>
        private static string OpisBledu(Exception ex)
        {
            if (ex is SqlException s)
            {
                return "Baza odmówiła obsługi licencji (błąd " + s.Number + "): " + s.Message;
            }
            return ex.GetType().Name + ": " + ex.Message;
        }

        /// <summary>
        /// Idempotent. It stops the timer, writes the closing marker synchronously, then releases
        /// the client, session, factory and connection. Failures are logged, and the semaphore is
        /// disposed last even if an earlier step threw.
        /// </summary>
        public void Dispose()
        {
            if (_zamkniete)
            {
                return;
            }
            _zamkniete = true;
            try
            {
                _zegar?.Dispose();
                if (_znaczniki != null)
                {
                    try
                    {
                        ZapiszZnacznikAsync(zamkniecie: DateTime.UtcNow).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        _dziennik.LogDebug("Nie udalo sie zapisac znacznika zamkniecia: {Blad}", ex.Message);
                    }
                }
                _klient?.Dispose();
                _sesja?.Dispose();
                _fabrykaHttp?.Dispose();
                _polaczenie?.Dispose();
            }
            catch (Exception ex)
            {
                _dziennik.LogDebug("Zamkniecie licencjonowania: {Blad}", ex.Message);
            }
            _brama.Dispose();
        }
    }
}
