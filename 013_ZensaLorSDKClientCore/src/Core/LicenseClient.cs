/*
 * Validates and activates a program license against a remote license API, keeps the license in a
 * SQL-backed cache, and answers per-feature access questions from that cache combined with fresh
 * server counters. Most public methods first call EnsureInitializedAsync, which prepares the local
 * schema once under a semaphore, and then read or write the cache through _cache. Every cache
 * write goes through SaveLicenseAndForgetResultAsync, which drops the remembered validation result
 * and bumps a generation counter. ValidateLicenseAsync returns a remembered result when it is
 * fresh and was made for the same NIP digits; otherwise it runs ValidateCoreAsync, which checks a
 * stored workstation clock lock, gets the license verdict, and compares the local clock with a
 * reference clock. Activation paths run the same clock checks first, but they throw instead of
 * returning a blocked result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Linq;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;
using ZensaLor.SDK.Client.Core.Storage;
using System.Net.Http;

namespace ZensaLor.SDK.Client.Core.Core
{
    public partial class LicenseClient : ILicenseClient, IDisposable
    {
        /// <summary>
        /// Both constructors run Validate on these options before any other member reads them. The
        /// options then supply the logger, URLs, timeouts, clock tolerances and cache lifetimes
        /// used throughout the class.
        /// </summary>
        private readonly LicenseClientOptions _options;
        private readonly ILogger _logger;
        /// <summary>
        /// Serializes the one-time schema setup in EnsureInitializedAsync. It is released in that
        /// method's finally block and disposed in Dispose(bool).
        /// </summary>
        private readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards the remembered result, its NIP and time, the generation counter and the last
        /// reported status. The same object is handed to _trwajacaWalidacja, so the shared
        /// validation work and the remembered-result fields use one lock.
        /// </summary>
        private readonly object _validationLock = new object();
        /// <summary>
        /// Created only by the SqlConnection constructor and only when EnableAntiDebug is set, so
        /// it may stay null for the life of the client.
        /// </summary>
        private System.Threading.Timer? _antiDebugTimer;
        /// <summary>
        /// Last non-blank NIP seen by ValidateCoreAsync. SyncOfflineDataAsync falls back to it when
        /// the cached license carries no NIP of its own.
        /// </summary>
        private string? _ostatniNip;
        /// <summary>
        /// Read once without the lock as a fast path and again under _initLock. It is set only
        /// after InitializeAsync succeeds, so a failed setup leaves it false and the next call
        /// retries.
        /// </summary>
        private bool _schemaReady;
        private bool _disposed;

        /// <summary>
        /// Moment the remembered result was stored. It is reset to default on invalidation and
        /// checked against ValidationCacheDuration in TryGetRememberedResult.
        /// </summary>
        private ChwilaPomiaru _lastValidationTime;
        /// <summary>
        /// Last validation result, returned again by TryGetRememberedResult while it is fresh and
        /// for the same NIP digits. It is set to null by every invalidation.
        /// </summary>
        private ValidationResult? _lastValidationResult;
        /// <summary>
        /// Status last published through LicenseStateChanged. It is null until the first event, and
        /// an event is raised only when a new result's status differs from this value.
        /// </summary>
        private LicenseStatus? _lastReportedStatus;

        /// <summary>
        /// Incremented by each invalidation under _validationLock. ValidateLicenseAsync puts it
        /// into the operation key, so validation work started before a cache write is keyed
        /// differently from work started after it.
        /// </summary>
        private long _pokolenieWiedzy;

        /// <summary>
        /// Runs ValidateAndRememberAsync under a key built from the NIP digits and the generation
        /// counter, and is constructed over _validationLock.
        /// </summary>
        private readonly DzielonaOperacja<ValidationResult> _trwajacaWalidacja;

        /// <summary>
        /// Digits-only form of the NIP the remembered result was made for. A null or blank NIP is
        /// stored as an empty string, so null and blank requests match each other.
        /// </summary>
        private string _lastValidationNip = string.Empty;

        /// <summary>
        /// Guards only the two fresh-counter fields below. The network fetch in
        /// SwiezyLicznikFunkcjiAsync happens outside this lock.
        /// </summary>
        private readonly object _zamekLicznikow = new object();
        /// <summary>
        /// Last list of server feature counters. SwiezyLicznikFunkcjiAsync reuses it while it is
        /// younger than SwiezoscLicznikowFunkcji, and ZapomnijSwiezeLiczniki clears it after every
        /// consume call.
        /// </summary>
        private List<FeatureUsageInfo>? _swiezeLiczniki;
        /// <summary>
        /// UTC time when _swiezeLiczniki was fetched. DateTime.MinValue means no list is held, so
        /// any age check against it fails.
        /// </summary>
        private DateTime _swiezeLicznikiZ = DateTime.MinValue;

        /// <summary>
        /// Maximum age of a stored license-server time reading when no start moment is given, which
        /// is the activation path. An older reading is skipped, and the SQL server or NTP is tried
        /// instead.
        /// </summary>
        private static readonly TimeSpan WaznoscCzasuSerweraDlaAktywacji = TimeSpan.FromHours(1);

        public string ProgramName => _programName;

        public event EventHandler<LicenseStateChangedEventArgs>? LicenseStateChanged;

        public event EventHandler? DebuggerDetected;

        /// <summary>
        /// Builds options from the three strings and throws ArgumentNullException for any null one,
        /// then delegates to the SqlConnection constructor. The caller keeps ownership of
        /// dbConnection, because _wlasnePolaczenie stays false.
        /// </summary>
        public LicenseClient(string apiUrl, string programName, string xPridefenSecret, SqlConnection dbConnection)
            : this(new LicenseClientOptions
            {
                ApiUrl = apiUrl ?? throw new ArgumentNullException(nameof(apiUrl)),
                ProgramName = programName ?? throw new ArgumentNullException(nameof(programName)),
                ProgramSecret = xPridefenSecret ?? throw new ArgumentNullException(nameof(xPridefenSecret))
            }, dbConnection)
        {
        }

        /// <summary>
        /// Optional callback that returns, for a feature code, a count added on top of the cached
        /// or server usage in SprawdzDostepDoFunkcjiAsync.
        /// </summary>
        Func<string, CancellationToken, Task<int>>? _zrodloZaleglosciBufora;

        public Func<string, CancellationToken, Task<int>>? ZrodloZaleglosciBufora
        {
            get => _zrodloZaleglosciBufora;
            set => _zrodloZaleglosciBufora = value;
        }

        /// <summary>
        /// Returns null when no callback is set or when the callback throws anything other than
        /// cancellation. On null the access check keeps the usage it already has and leaves
        /// ZaleglosciBuforaUwzglednione unset.
        /// </summary>
        private async Task<int?> ZaleglosciBuforaAsync(string kodFunkcji, CancellationToken cancellationToken)
        {
            Func<string, CancellationToken, Task<int>>? zrodlo = _zrodloZaleglosciBufora;
            if (zrodlo == null)
            {
                return null;
            }

            try
            {
                return await zrodlo(kodFunkcji, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so a cancelled access check stops instead of continuing
                // without the backlog.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Nie udalo sie odczytac zaleglosci bufora dla {KodFunkcji}", kodFunkcji);
                return null;
            }
        }

        /// <summary>
        /// Opens its own SqlConnection from the connection string and marks it as owned, so
        /// Dispose(bool) disposes it. The local DB provider is built from the string rather than
        /// from this connection. Unlike the SqlConnection constructor, this one never starts the
        /// anti-debug timer.
        /// </summary>
        public LicenseClient(LicenseClientOptions options, string ciagPolaczenia)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _trwajacaWalidacja = new DzielonaOperacja<ValidationResult>(_validationLock);

            // Validation runs before the connection string check, so invalid options are reported
            // first even when the string is also blank.
            _options.Validate();

            if (string.IsNullOrWhiteSpace(ciagPolaczenia))
            {
                throw new ArgumentException("Ciag polaczenia jest wymagany.", nameof(ciagPolaczenia));
            }

            _dbConnection = new SqlConnection(ciagPolaczenia);
            // Marks the connection as created here; only then does Dispose(bool) dispose
            // _dbConnection.
            _wlasnePolaczenie = true;

            _logger = _options.Logger;
            _apiUrl = _options.ApiUrl;
            _programName = _options.ProgramName;
            _xPridefenSecret = _options.ProgramSecret;
            _db = new LocalDbProvider(ciagPolaczenia);
            _cache = new LicenseCache(_db, _programName);
            _apiFactory = new ApiClientFactory(_options.ApiUrl, _options.ProgramSecret, _options.HttpTimeout, _options.HttpMessageHandler);
            HttpClient http = _apiFactory.GetClient();
            // The API service shares the factory's HttpClient and resilience policy with the other
            // API services in this class.
            _licenseApi = new LicenseApiService(http, _programName, _options.ProgramVersion, _apiFactory.ResiliencePolicy, _logger);
            // The API service asks for the hardware id through this delegate, so the fingerprint
            // is generated when a request needs it, not once at construction.
            _licenseApi.OdciskStanowiska = () => BuildFingerprint().HardwareId;
        }

        /// <summary>
        /// Uses the caller's connection without taking ownership. Dispose therefore leaves it to
        /// the caller, and the local DB provider and cache work on that same connection.
        /// </summary>
        public LicenseClient(LicenseClientOptions options, SqlConnection dbConnection)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _trwajacaWalidacja = new DzielonaOperacja<ValidationResult>(_validationLock);

            _options.Validate();

            _dbConnection = dbConnection ?? throw new ArgumentNullException(nameof(dbConnection));
            _logger = _options.Logger;
            _apiUrl = _options.ApiUrl;
            _programName = _options.ProgramName;
            _xPridefenSecret = _options.ProgramSecret;
            _db = new LocalDbProvider(_dbConnection);
            _cache = new LicenseCache(_db, _programName);
            _apiFactory = new ApiClientFactory(_options.ApiUrl, _options.ProgramSecret, _options.HttpTimeout, _options.HttpMessageHandler);
            HttpClient http = _apiFactory.GetClient();
            _licenseApi = new LicenseApiService(http, _programName, _options.ProgramVersion, _apiFactory.ResiliencePolicy, _logger);
            _licenseApi.OdciskStanowiska = () => BuildFingerprint().HardwareId;
            // The product API service shares the same HttpClient as the license API service.
            _productApi = new ProductApiService(http);

            // The 30-second debugger poll starts only when the options enable it.
            if (_options.EnableAntiDebug)
            {
                StartAntiDebugTimer();
            }
        }

        /// <summary>
        /// Saves a placeholder entry that is active, STANDARD and empty of features, has LastSyncAt
        /// of DateTime.MinValue, and carries only the given key. It then runs a full validation,
        /// which is the step that can replace the placeholder with server data. A blank key throws
        /// before the try, cancellation propagates, and other failures come back as a FETCH_FAILED
        /// result instead of an exception.
        /// </summary>
        public virtual async Task<ValidationResult> FetchAndCacheLicenseAsync(string licenseKey, string? nip = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("Klucz licencji jest wymagany.", nameof(licenseKey));
            }

            try
            {
                await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);

                LicenseInfo placeholder = new LicenseInfo
                {
                    LicenseKey = licenseKey,
                    Status = "active",
                    LicenseType = "subscription",
                    Tier = "STANDARD",
                    MaxActivations = 0,
                    CurrentActivations = 0,
                    LastSyncAt = DateTime.MinValue,
                    Features = new List<FeatureInfo>()
                };

                // Saving also invalidates the remembered result, so the validation that follows
                // cannot hand back a result made for an earlier key.
                await SaveLicenseAndForgetResultAsync(placeholder).ConfigureAwait(false);

                _logger.LogDebug("Zapisano wpis zastepczy licencji, przechodze do pelnej walidacji");

                return await ValidateLicenseAsync(nip, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Nie udalo sie przygotowac cache licencji");
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Invalid,
                    ErrorCode = "FETCH_FAILED",
                    ErrorMessage = "Nie udało się załadować licencji: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Returns the remembered result when one exists for the same NIP digits and is still
        /// fresh. Otherwise it passes ValidateAndRememberAsync to _trwajacaWalidacja under a key
        /// such as "5261234567#3", made from NIP "526-123-45-67" at generation 3.
        /// </summary>
        public virtual async Task<ValidationResult> ValidateLicenseAsync(string? nip = null, CancellationToken cancellationToken = default)
        {
            ValidationResult? rememberedResult = TryGetRememberedResult(nip);
            if (rememberedResult != null)
            {
                return rememberedResult;
            }

            string klucz;
            lock (_validationLock)
            {
                // Read under the lock because the long counter is incremented under the same lock
                // by InvalidateRememberedResult.
                klucz = CyfryNipu(nip) + "#" + _pokolenieWiedzy.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return await _trwajacaWalidacja.WykonajAsync(
                klucz,
                wspolne => ValidateAndRememberAsync(nip, wspolne),
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns any non-cancellation exception into a VALIDATION_ERROR result, then remembers and
        /// reports whatever result it has. Cancellation propagates, and nothing is remembered or
        /// raised in that case.
        /// </summary>
        private async Task<ValidationResult> ValidateAndRememberAsync(string? nip, CancellationToken cancellationToken)
        {
            ValidationResult result;
            try
            {
                result = await ValidateCoreAsync(nip, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Nieoczekiwany blad walidacji licencji");
                result = new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Invalid,
                    ErrorCode = "VALIDATION_ERROR",
                    ErrorMessage = "Błąd walidacji: " + ex.Message
                };
            }

            // The result is remembered before the event is raised. A handler that validates again
            // with the same NIP therefore gets this result back instead of starting new work.
            Remember(result, nip);
            RaiseStateChanged(result);
            return result;
        }

        /// <summary>
        /// The order of steps matters. A stored clock lock is checked first and returns Blocked
        /// before any license verdict is computed. The start moment is taken before the verdict, so
        /// a license-server time reading made during the verdict counts as fresh in
        /// UstalZegarOdniesieniaAsync.
        /// </summary>
        private async Task<ValidationResult> ValidateCoreAsync(string? nip, CancellationToken cancellationToken)
        {
            // Only a non-blank NIP replaces the last one, so validating without a NIP keeps the
            // previously seen value for SyncOfflineDataAsync.
            if (!string.IsNullOrWhiteSpace(nip))
            {
                _ostatniNip = nip!;
            }

            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);

            string? powodBlokady = await BlokadaZegaraStanowiskaAsync(cancellationToken).ConfigureAwait(false);
            if (powodBlokady != null)
            {
                // The blocked result still carries the cached license for display.
                // RequiresSynchronization is false, so callers are not asked to sync while the
                // workstation is locked.
                ValidationResult zablokowana = new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    ErrorCode = KodBlokadyZegara,
                    ErrorMessage = powodBlokady,
                    License = await _cache.GetLicenseAsync().ConfigureAwait(false),
                    RequiresSynchronization = false
                };
                return zablokowana;
            }

            ChwilaPomiaru poczatek = ChwilaPomiaru.Teraz();

            ValidationResult wynik = await WerdyktLicencjiAsync(nip, cancellationToken).ConfigureAwait(false);

            ZegarOdniesienia? zegar = await UstalZegarOdniesieniaAsync(poczatek, cancellationToken).ConfigureAwait(false);
            // The clock comparison is attached to every verdict, including valid ones and ones
            // where the clock is ahead.
            wynik.ZegarOdniesienia = zegar;

            // A clock that is behind replaces any verdict, even a valid one, with Blocked. A clock
            // that is ahead only produces a warning log.
            if (zegar != null && zegar.Cofniety)
            {
                return WerdyktCofnietegoZegara(zegar, wynik);
            }

            if (zegar != null && zegar.DoPrzodu)
            {
                _logger.LogWarning("Zegar stanowiska jest do przodu wobec {Zrodlo} o {Minuty:F0} min - bez blokady, do zgloszenia",
                    zegar.NazwaZrodla, zegar.Roznica.TotalMinutes);
            }

            return wynik;
        }

        /// <summary>
        /// Builds a Blocked result with the clock-rollback code and message, but copies the
        /// license, offline and expiry figures from the original verdict so callers can still show
        /// them.
        /// </summary>
        private ValidationResult WerdyktCofnietegoZegara(ZegarOdniesienia zegar, ValidationResult wynik)
        {
            _logger.LogWarning("Zegar stanowiska jest cofniety wobec {Zrodlo} o {Minuty:F0} min - blokada ({Porownanie})",
                zegar.NazwaZrodla, -zegar.Roznica.TotalMinutes, zegar);

            return new ValidationResult
            {
                IsValid = false,
                Status = LicenseStatus.Blocked,
                ErrorCode = KodCofnietegoZegara,
                ErrorMessage = OpisCofnietegoZegara(zegar),
                License = wynik.License,
                IsOffline = wynik.IsOffline,
                DaysSinceLastSync = wynik.DaysSinceLastSync,
                DaysUntilExpiration = wynik.DaysUntilExpiration,
                OfflineMaxDays = wynik.OfflineMaxDays,
                OfflineDaysRemaining = wynik.OfflineDaysRemaining,
                RequiresSynchronization = false,
                ZegarOdniesienia = zegar
            };
        }

        /// <summary>
        /// Shows the rollback in the largest unit that reaches at least 1, with the value truncated
        /// toward zero. For example, 2.5 days gives "2 dni", 3 hours 20 minutes gives "3 godz.",
        /// and 45 minutes gives "45 min".
        /// </summary>
        internal static string OpisCofnietegoZegara(ZegarOdniesienia zegar)
        {
            TimeSpan cofniecie = zegar.Roznica.Negate();
            string ile = cofniecie.TotalDays >= 1
                ? ((int)cofniecie.TotalDays) + " dni"
                : cofniecie.TotalHours >= 1
                    ? ((int)cofniecie.TotalHours) + " godz."
                    : ((int)cofniecie.TotalMinutes) + " min";
            return "Data lub godzina na tym komputerze jest cofnięta o " + ile + " wobec " + zegar.NazwaZrodla + ". Ustaw poprawną datę i godzinę.";
        }

        /// <summary>
        /// Tries three reference sources in order and returns the first usable one: the
        /// license-server time recorded by the API service, the SQL server clock, and then NTP if
        /// it is enabled. A null return means there is no reference, and callers treat that as no
        /// clock problem.
        /// </summary>
        private async Task<ZegarOdniesienia?> UstalZegarOdniesieniaAsync(ChwilaPomiaru? odKiedy, CancellationToken anulowanie)
        {
            TimeSpan tolerancja = _options.NtpTolerance;

            (DateTime Serwer, DateTime Lokalnie, ChwilaPomiaru Zmierzono)? serwerLicencji = _licenseApi.OstatniCzasSerwera;
            // The license-server reading counts only if the wall clock was not changed since the
            // reading was taken. With odKiedy, the reading must also be no earlier than that
            // moment, which means it was taken during this validation. Without odKiedy, the
            // reading must be younger than WaznoscCzasuSerweraDlaAktywacji.
            if (serwerLicencji != null &&
                serwerLicencji.Value.Zmierzono.ZegarSciennyNieprzestawiony &&
                (odKiedy != null ? serwerLicencji.Value.Zmierzono.NieWczesniejNiz(odKiedy.Value) : serwerLicencji.Value.Zmierzono.Wiek < WaznoscCzasuSerweraDlaAktywacji))
            {
                return new ZegarOdniesienia(ZrodloCzasuOdniesienia.SerwerLicencji, serwerLicencji.Value.Serwer, serwerLicencji.Value.Lokalnie, tolerancja);
            }

            // The SQL server clock is consulted even when NTP validation is disabled.
            ZegarOdniesienia? sqlowy = await CzasSerweraSqlAsync(tolerancja).ConfigureAwait(false);
            if (sqlowy != null)
            {
                return sqlowy;
            }

            // With NTP disabled and no server reference, no comparison is made and the clock is
            // never reported as behind or ahead.
            if (!_options.EnableNtpValidation)
            {
                return null;
            }

            (bool jestPoprawny, DateTime? czasSerwera, TimeSpan? roznica) = await NtpTimeValidator
                .ValidateSystemTimeAsync(tolerancja, _options.NtpTimeout, anulowanie)
                .ConfigureAwait(false);

            // Both the server time and the difference must be present. The local side of the
            // comparison is taken as server time plus the reported difference.
            return czasSerwera.HasValue && roznica.HasValue
                ? new ZegarOdniesienia(ZrodloCzasuOdniesienia.Ntp, czasSerwera.Value, czasSerwera.Value + roznica.Value, tolerancja)
                : null;
        }

        /// <summary>
        /// Reads the UTC time and the machine name from SQL Server in one row. It returns null when
        /// the row or name is missing, or when the name equals this machine's name, because that
        /// clock would be the local clock. Any non-cancellation error is logged at debug level and
        /// also yields null.
        /// </summary>
        private async Task<ZegarOdniesienia?> CzasSerweraSqlAsync(TimeSpan tolerancja)
        {
            try
            {
                var wiersz = await _db.ReadFirstRowAsync(
                    "SELECT SYSUTCDATETIME() AS teraz, CAST(SERVERPROPERTY('MachineName') AS nvarchar(128)) AS maszyna",
                    r => new { Teraz = r.GetDateTime(0), Maszyna = r.IsDBNull(1) ? null : r.GetString(1) }).ConfigureAwait(false);

                // The local time is taken after the query returns, so query latency is counted on
                // the local side of the comparison.
                DateTime odebrano = DateTime.UtcNow;
                if (wiersz == null || string.IsNullOrWhiteSpace(wiersz.Maszyna) ||
                    string.Equals(wiersz.Maszyna, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                // The value read from SYSUTCDATETIME comes back without a kind, so it is marked as
                // UTC before being compared with DateTime.UtcNow.
                return new ZegarOdniesienia(ZrodloCzasuOdniesienia.SerwerSql, DateTime.SpecifyKind(wiersz.Teraz, DateTimeKind.Utc), odebrano, tolerancja);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Nie udalo sie odczytac zegara serwera SQL: {Blad}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a message when this workstation has a stored clock-lock marker that
        /// ObowiazujeAsync confirms still applies, and null otherwise. Any non-cancellation read
        /// error is logged at debug level and yields null, so the lock check alone never fails a
        /// validation.
        /// </summary>
        private async Task<string?> BlokadaZegaraStanowiskaAsync(CancellationToken anulowanie)
        {
            try
            {
                var znaczniki = new ZnacznikiPracySql(_db, _programName, OdciskStanowiska());
                ZnacznikPracy? znacznik = await znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                if (znacznik == null || !znacznik.Zablokowane)
                {
                    return null;
                }

                // Receives the marker store, the marker, whether no pending report is stored, and
                // StanBlokadyZegaraAsync so it can ask the server about the lock.
                bool obowiazuje = await BlokadaZegaraStanowiska.ObowiazujeAsync(
                    znaczniki,
                    znacznik,
                    string.IsNullOrWhiteSpace(znacznik.ZalegleZgloszenie),
                    StanBlokadyZegaraAsync,
                    _logger,
                    anulowanie).ConfigureAwait(false);

                return obowiazuje ? BlokadaZegaraStanowiska.Opis(znacznik) : null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Nie udalo sie odczytac blokady zegara stanowiska: {Blad}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The clock checks throw ActivationException before any network call. After a successful
        /// activation the same key is validated with the same fingerprint and cached. A
        /// LicenseException at that stage is only logged, so the activation still reports success.
        /// </summary>
        public virtual async Task<ActivationResult> ActivateLicenseAsync(string licenseKey, string? nip = null, string? databaseName = null, string? insertProgram = null, CancellationToken cancellationToken = default)
        {
            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);

            await SprawdzCzasPrzedAktywacjaAsync(cancellationToken).ConfigureAwait(false);

            // One fingerprint is reused for both the activation and the follow-up validation, so
            // both requests present the same hardware id.
            DeviceFingerprint fingerprint = BuildFingerprint();

            ActivationResult result = await _licenseApi.ActivateLicenseAsync(licenseKey, nip, fingerprint, databaseName, insertProgram, cancellationToken).ConfigureAwait(false);

            // A failed activation is returned as it is, and the cache is left untouched.
            if (!result.Success)
            {
                return result;
            }

            try
            {
                LicenseInfo? license = await _licenseApi.ValidateLicenseAsync(licenseKey, nip, fingerprint, cancellationToken).ConfigureAwait(false);
                await SaveLicenseAndForgetResultAsync(license).ConfigureAwait(false);
            }
            catch (LicenseException ex)
            {
                _logger.LogWarning(ex, "Aktywacja udana, ale nie udalo sie zapisac cache licencji");
            }

            return result;
        }

        /// <summary>
        /// A stored lock throws with KodBlokadyZegara. A clock that is behind throws with
        /// KodZlegoCzasuAktywacji and the same wording as the validation message. A clock that is
        /// ahead, or no reference at all, lets activation proceed.
        /// </summary>
        private async Task SprawdzCzasPrzedAktywacjaAsync(CancellationToken cancellationToken)
        {
            string? powodBlokady = await BlokadaZegaraStanowiskaAsync(cancellationToken).ConfigureAwait(false);
            if (powodBlokady != null)
            {
                _logger.LogWarning("Aktywacja odrzucona - stanowisko zablokowane po zmianie czasu");
                throw new ActivationException(KodBlokadyZegara, powodBlokady);
            }

            // odKiedy is null here, so a license-server reading up to
            // WaznoscCzasuSerweraDlaAktywacji old is accepted as the reference.
            ZegarOdniesienia? zegar = await UstalZegarOdniesieniaAsync(null, cancellationToken).ConfigureAwait(false);
            if (zegar != null && zegar.Cofniety)
            {
                _logger.LogWarning("Aktywacja odrzucona - zegar stanowiska cofniety ({Porownanie})", zegar);
                throw new ActivationException(KodZlegoCzasuAktywacji, OpisCofnietegoZegara(zegar));
            }
        }

        public Func<CancellationToken, Task<string?>>? ZrodloTokenuKonta { get; set; }

        /// <summary>
        /// Clears the refused account-activation attempt stored by ZapamietajOdmowe, under its own
        /// lock.
        /// </summary>
        public void ZapomnijProbeAktywacjiZKonta()
        {
            lock (_zamekProbyAktywacji)
            {
                _probaAktywacjiZKonta = null;
            }
        }

        /// <summary>
        /// A blank token throws LOGIN_REQUIRED before initialization. The clock checks then run
        /// before the account activation. Once that call returns, any stored refused attempt is
        /// cleared whatever the Success value, but an exception skips the clearing.
        /// </summary>
        public virtual async Task<ActivationResult> AktywujZKontaAsync(string tokenKonta, int idLicencji, string? nip = null, string? databaseName = null, string? insertProgram = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(tokenKonta))
            {
                throw new ActivationException("LOGIN_REQUIRED", ZdaniaKontaPracownika.Opis("LOGIN_REQUIRED"));
            }

            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);
            await SprawdzCzasPrzedAktywacjaAsync(cancellationToken).ConfigureAwait(false);

            ActivationResult wynik = await AktywujZKontaBezKontroliCzasuAsync(
                tokenKonta,
                new AktywacjaZKonta
                {
                    IdLicencji = idLicencji,
                    Nip = nip,
                    NazwaBazy = databaseName,
                    ProgramInsert = insertProgram
                },
                cancellationToken).ConfigureAwait(false);

            ZapomnijProbeAktywacjiZKonta();
            return wynik;
        }

        /// <summary>
        /// Performs no clock checks, so callers must run SprawdzCzasPrzedAktywacjaAsync first. A
        /// workstation key returned by the server is cached as KluczStanowiska together with the
        /// activation parameters. Without such a key, the license key is looked up in the account's
        /// license list and cached as KluczLicencji without parameters.
        /// </summary>
        private async Task<ActivationResult> AktywujZKontaBezKontroliCzasuAsync(
            string tokenKonta,
            AktywacjaZKonta parametry,
            CancellationToken cancellationToken)
        {
            DeviceFingerprint fingerprint = BuildFingerprint();
            var (wynik, klucz) = await _licenseApi.AktywujZKontaAsync(tokenKonta, parametry.IdLicencji, parametry.Nip, fingerprint, parametry.NazwaBazy, parametry.ProgramInsert, cancellationToken).ConfigureAwait(false);
            if (!wynik.Success)
            {
                return wynik;
            }

            RodzajKluczaLicencji rodzaj = RodzajKluczaLicencji.KluczStanowiska;
            if (klucz == null)
            {
                klucz = await KluczLicencjiZKontaAsync(tokenKonta, parametry.IdLicencji).ConfigureAwait(false);
                rodzaj = RodzajKluczaLicencji.KluczLicencji;
                wynik.LicenseKey = klucz;

                // Success is still returned to the caller even though nothing was cached in this
                // case.
                if (klucz == null)
                {
                    _logger.LogWarning("Aktywacja z konta udana, ale konto nie ma klucza licencji {Licencja}", parametry.IdLicencji);
                    return wynik;
                }
            }

            try
            {
                LicenseInfo license = await _licenseApi.ValidateLicenseAsync(klucz, parametry.Nip, fingerprint, cancellationToken).ConfigureAwait(false);
                // Keeps the key used for validation when the response does not repeat it, so the
                // cached entry always has a key.
                if (string.IsNullOrEmpty(license.LicenseKey))
                {
                    license.LicenseKey = klucz;
                }

                license.RodzajKlucza = rodzaj;
                // Activation parameters are stored only with workstation keys. A plain license key
                // entry carries null here.
                license.AktywacjaZKonta = rodzaj == RodzajKluczaLicencji.KluczStanowiska ? parametry : null;

                await SaveLicenseAndForgetResultAsync(license).ConfigureAwait(false);
                wynik.License = license;
            }
            catch (LicenseException ex)
            {
                // Validation failed after a successful activation, so a placeholder is cached with
                // the license id, key and key kind. Its LastSyncAt is DateTime.MinValue and it has
                // no features.
                _logger.LogWarning("Aktywacja z konta udana, walidacja nie ({ErrorCode}) - zapisuje wpis zastepczy", ex.ErrorCode);

                await SaveLicenseAndForgetResultAsync(new LicenseInfo
                {
                    LicenseId = parametry.IdLicencji,
                    LicenseKey = klucz,
                    RodzajKlucza = rodzaj,
                    AktywacjaZKonta = rodzaj == RodzajKluczaLicencji.KluczStanowiska ? parametry : null,
                    Status = "active",
                    LicenseType = "subscription",
                    Tier = "STANDARD",
                    LastSyncAt = DateTime.MinValue,
                    Features = new List<FeatureInfo>()
                }).ConfigureAwait(false);
            }

            return wynik;
        }

        /// <summary>
        /// Returns the key only when the account lists a license with this id whose key is not
        /// masked and not blank. A LicenseException gives null, and other exceptions propagate.
        /// </summary>
        private async Task<string?> KluczLicencjiZKontaAsync(string tokenKonta, int idLicencji)
        {
            try
            {
                var konta = new CustomerApiService(_apiFactory.GetClient());
                List<CustomerApiService.CustomerLicenseDto> licencje = await konta.GetMyLicensesAsync(tokenKonta).ConfigureAwait(false);
                CustomerApiService.CustomerLicenseDto? licencja = licencje.Find(l => l.LicenseId == idLicencji);

                return licencja != null && !licencja.KeyMasked && !string.IsNullOrWhiteSpace(licencja.LicenseKey)
                    ? licencja.LicenseKey
                    : null;
            }
            catch (LicenseException ex)
            {
                _logger.LogWarning("Nie udalo sie pobrac klucza licencji z konta ({ErrorCode})", ex.ErrorCode);
                return null;
            }
        }

        /// <summary>
        /// True only for licenses holding a workstation key, and then only for INVALID_LICENSE_KEY,
        /// LICENSE_NOT_FOUND, or VALIDATION_FAILED with HTTP status 401. Because &amp;&amp; binds
        /// tighter than ||, the 401 condition applies to VALIDATION_FAILED alone.
        /// </summary>
        private static bool CzyKluczStanowiskaNieczynny(LicenseInfo licencja, string? kod, int? status)
        {
            return licencja.KluczStanowiska
                && (kod == "INVALID_LICENSE_KEY"
                    || kod == "LICENSE_NOT_FOUND"
                    || status == 401 && kod == "VALIDATION_FAILED");
        }

        /// <summary>
        /// Stores the key digest, code and message of the refused attempt under
        /// _zamekProbyAktywacji, logs a warning, and returns the refusal as a validation result.
        /// </summary>
        private ValidationResult ZapamietajOdmowe(LicenseInfo licencja, string skrot, string kod, string? opis)
        {
            lock (_zamekProbyAktywacji)
            {
                _probaAktywacjiZKonta = (skrot, kod, opis);
            }

            _logger.LogWarning("Ponowna aktywacja z konta odrzucona: {ErrorCode}", kod);
            return OdmowaKontaPracownika(licencja, kod, opis);
        }

        /// <summary>
        /// Clears the stored attempt only when its digest matches, so a refusal recorded for a
        /// different key survives.
        /// </summary>
        private void ZapomnijProbe(string skrot)
        {
            lock (_zamekProbyAktywacji)
            {
                if (_probaAktywacjiZKonta != null && _probaAktywacjiZKonta.Value.Item1 == skrot)
                {
                    _probaAktywacjiZKonta = null;
                }
            }
        }

        /// <summary>
        /// Server text is used for SUBACCOUNT_SUSPENDED, for EMPLOYEE_SEAT_LIMIT only when it
        /// equals one exact sentence, and for the two clock codes when the text is non-blank. Clock
        /// codes without text get a generic retry message, and every other case goes through
        /// ZdaniaKontaPracownika.Dla. The two clock codes map to Blocked and all others to Invalid.
        /// </summary>
        private static ValidationResult OdmowaKontaPracownika(LicenseInfo licencja, string? kod, string? opisSerwera)
        {
            string opis;
            if (kod == "SUBACCOUNT_SUSPENDED" && !string.IsNullOrWhiteSpace(opisSerwera))
            {
                opis = opisSerwera!;
            }
            else if (kod == "EMPLOYEE_SEAT_LIMIT" && opisSerwera == "Masz jeszcze stanowisko na tej licencji, które czeka na zwolnienie przez Pridefen. Spróbuj ponownie po jego zwolnieniu.")
            {
                opis = opisSerwera!;
            }
            else if ((kod == KodCofnietegoZegara || kod == KodBlokadyZegara) && !string.IsNullOrWhiteSpace(opisSerwera))
            {
                opis = opisSerwera!;
            }
            else if (kod == KodCofnietegoZegara || kod == KodBlokadyZegara)
            {
                opis = "Nie udało się wykonać operacji na koncie. Spróbuj ponownie za chwilę.";
            }
            else
            {
                opis = ZdaniaKontaPracownika.Dla(kod, opisSerwera);
            }

            return new ValidationResult
            {
                IsValid = false,
                Status = kod == KodCofnietegoZegara || kod == KodBlokadyZegara
                    ? LicenseStatus.Blocked
                    : LicenseStatus.Invalid,
                License = licencja,
                ErrorCode = kod,
                ErrorMessage = opis,
                RequiresSynchronization = false
            };
        }

        /// <summary>
        /// Base64 of the SHA-256 of the UTF-8 key, which is always 44 characters. A null key is
        /// hashed as an empty string.
        /// </summary>
        private static string SkrotKlucza(string klucz)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(klucz ?? string.Empty)));
            }
        }

        /// <summary>
        /// Copies the key kind and the account activation parameters from the previous entry only
        /// when the keys match ordinally, so a refreshed license keeps them. A changed key keeps
        /// whatever the new entry already has.
        /// </summary>
        private static void ZachowajDaneKlucza(LicenseInfo nowa, LicenseInfo poprzednia)
        {
            if (!string.Equals(nowa.LicenseKey, poprzednia.LicenseKey, StringComparison.Ordinal))
            {
                return;
            }

            nowa.RodzajKlucza = poprzednia.RodzajKlucza;
            nowa.AktywacjaZKonta = poprzednia.AktywacjaZKonta;
        }

        public virtual async Task<LicenseInfo?> GetCachedLicenseAsync(CancellationToken cancellationToken = default)
        {
            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);
            return await _cache.GetLicenseAsync().ConfigureAwait(false);
        }

        public virtual async Task<int> GetDaysSinceLastSyncAsync(CancellationToken cancellationToken = default)
        {
            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);
            return await _cache.GetDaysSinceLastSyncAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the async version on the thread pool and blocks for its result, so its awaits do
        /// not resume on the caller's synchronization context.
        /// </summary>
        public virtual int GetDaysSinceLastSync()
        {
            return Task.Run(() => GetDaysSinceLastSyncAsync()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The cache is cleared first and the remembered result is dropped afterwards. If clearing
        /// throws, the remembered result stays in place.
        /// </summary>
        public virtual async Task ClearCacheAsync(CancellationToken cancellationToken = default)
        {
            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);
            await _cache.ClearAsync().ConfigureAwait(false);
            InvalidateRememberedResult();
        }

        /// <summary>
        /// Throws NO_LICENSE when nothing is cached. The NIP comes from the cached license, or else
        /// from the last validated NIP. On success the key data is carried over to the fresh entry,
        /// which then replaces the cached one.
        /// </summary>
        public virtual async Task SyncOfflineDataAsync(CancellationToken cancellationToken = default)
        {
            await EnsureInitializedAsync(cancellationToken).ConfigureAwait(false);

            LicenseInfo? license = await _cache.GetLicenseAsync().ConfigureAwait(false);
            if (license == null)
            {
                throw new LicenseException("NO_LICENSE", "Brak licencji do synchronizacji");
            }

            string? nip = string.IsNullOrWhiteSpace(license.Nip) ? _ostatniNip : license.Nip;
            DeviceFingerprint fingerprint = BuildFingerprint();

            LicenseInfo swieza;
            try
            {
                swieza = await _licenseApi.ValidateLicenseAsync(license.LicenseKey, nip, fingerprint, cancellationToken).ConfigureAwait(false);
            }
            catch (ValidationException ex) when (LicenseStatusMapper.DotyczyLicencji(ex.ErrorCode))
            {
                InvalidateRememberedResult();
                throw;
            }

            ZachowajDaneKlucza(swieza, license);
            await SaveLicenseAndForgetResultAsync(swieza).ConfigureAwait(false);
        }

        public virtual async Task<bool> CanUseFeatureAsync(string featureCode, CancellationToken cancellationToken = default)
        {
            DostepDoFunkcji odpowiedz = await SprawdzDostepDoFunkcjiAsync(featureCode, cancellationToken).ConfigureAwait(false);
            return odpowiedz.Wolno;
        }

        /// <summary>
        /// Runs its checks in a fixed order, and the first failing one decides the state. The order
        /// is: blank code, no license data, expired or suspended license, feature not covered,
        /// module period over, feature disabled, missing fresh counters for a limited feature, and
        /// limit exhausted without packages. Figures from the cached feature are filled in early,
        /// so every later outcome carries them.
        /// </summary>
        public virtual async Task<DostepDoFunkcji> SprawdzDostepDoFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default)
        {
            var odpowiedz = new DostepDoFunkcji
            {
                KodFunkcji = kodFunkcji ?? string.Empty,
                NazwaFunkcji = kodFunkcji ?? string.Empty
            };

            // A blank code is reported as NieUstalono rather than as a license problem.
            if (string.IsNullOrWhiteSpace(kodFunkcji))
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.NieUstalono;
                odpowiedz.Komunikat = "Nie podano kodu funkcji.";
                odpowiedz.Rada = "To blad w programie, nie w licencji - zglos go dostawcy.";
                return odpowiedz;
            }

            LicenseInfo? licencja;
            try
            {
                licencja = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Nie udalo sie odczytac licencji z pamieci podrecznej");
                licencja = null;
            }

            if (licencja == null)
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.NieUstalono;
                odpowiedz.Komunikat = "Nie udalo sie ustalic uprawnien do tej funkcji, bo program nie ma jeszcze danych licencji.";
                odpowiedz.Rada = "Sprawdz polaczenie z internetem i otworz okno licencji, zeby pobrac dane.";
                return odpowiedz;
            }

            // A null Features list leaves funkcja null, and the check then ends as not covered
            // unless the license status ends it earlier.
            FeatureInfo? funkcja = licencja.Features?.Find(f => string.Equals(f.FeatureCode, kodFunkcji, StringComparison.OrdinalIgnoreCase));
            if (funkcja != null)
            {
                odpowiedz.NazwaFunkcji = string.IsNullOrWhiteSpace(funkcja.FeatureName) ? kodFunkcji : funkcja.FeatureName;
                // IncludedLimit takes precedence over MonthlyLimit, and null from both means the
                // feature has no limit.
                odpowiedz.Limit = funkcja.IncludedLimit ?? funkcja.MonthlyLimit;
                odpowiedz.Zuzyto = funkcja.CurrentUsage;
                odpowiedz.KoniecOkresu = funkcja.NextResetDate;
                odpowiedz.RozliczanieMiesieczne = funkcja.ResetsMonthly;
                if (!string.IsNullOrWhiteSpace(funkcja.UsageUnit))
                {
                    odpowiedz.Jednostka = funkcja.UsageUnit;
                }

                odpowiedz.RodzajZuzycia = funkcja.UsageKind;
                odpowiedz.PakietyPozostalo = funkcja.PackagesRemaining;
                odpowiedz.PakietyNajblizszeWygasniecie = funkcja.PackagesNearestExpiry;
                PrzepiszWartoscPakietow(odpowiedz, funkcja.PackagesTotal, funkcja.PackagesValueGrosze, funkcja.PackagesRemainingValueGrosze, funkcja.PackagesCurrency);

                // With cached usage 40 and a backlog of 5, Zuzyto becomes 45 and ZaleglosciBufora
                // stays 5 for the later fresh-counter sum.
                int? zaleglosci = await ZaleglosciBuforaAsync(kodFunkcji, cancellationToken).ConfigureAwait(false);
                if (zaleglosci != null)
                {
                    odpowiedz.ZaleglosciBufora = zaleglosci.Value;
                    odpowiedz.ZaleglosciBuforaUwzglednione = true;
                    odpowiedz.Zuzyto = funkcja.CurrentUsage + zaleglosci.Value;
                }
            }

            // Trimmed and lower-cased, so " Expired " matches "expired".
            string status = (licencja.Status ?? string.Empty).Trim().ToLowerInvariant();
            // Expiry and suspension are checked before feature presence, so they win over the
            // not-covered answer.
            if (status == "expired")
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.LicencjaNiewazna;
                odpowiedz.Komunikat = "Licencja wygasla" + OpisDaty(licencja.ExpirationDate) + ".";
                odpowiedz.Rada = "Odnow licencje - limit funkcji nie ma z tym zwiazku.";
                return odpowiedz;
            }

            if (status == "suspended")
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.LicencjaNiewazna;
                odpowiedz.Komunikat = "Licencja jest zawieszona.";
                odpowiedz.Rada = "Skontaktuj sie z dostawca programu.";
                return odpowiedz;
            }

            if (funkcja == null)
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.FunkcjaNieobjetaLicencja;
                odpowiedz.Komunikat = "Funkcja " + kodFunkcji + " nie jest objeta ta licencja.";
                odpowiedz.Rada = "Rozszerz licencje o te funkcje - czekanie na nowy okres niczego nie zmieni.";
                return odpowiedz;
            }

            bool oparteNaOkresie = false;
            // Only features with a ValidTo date go through the module-period check. When the
            // cached end date has already passed, fresh counters are asked for a later ValidTo,
            // which is used only if it is valid now.
            if (funkcja.ValidTo != null)
            {
                DateTime teraz = OkresModulu.Teraz(licencja);
                DateTime koniec = funkcja.ValidTo.Value;

                if (!OkresModulu.CzyWazny(teraz, koniec))
                {
                    DateTime? swiezyKoniec = (await SwiezyLicznikFunkcjiAsync(licencja.LicenseKey!, kodFunkcji, cancellationToken).ConfigureAwait(false))?.ValidTo;
                    if (swiezyKoniec != null && OkresModulu.CzyWazny(teraz, swiezyKoniec.Value))
                    {
                        koniec = swiezyKoniec.Value;
                    }
                }

                odpowiedz.WaznaDo = koniec;
                odpowiedz.OstatniDzien = OkresModulu.OstatniDzien(koniec);
                odpowiedz.PozostaloDni = OkresModulu.PozostaloDni(teraz, koniec);

                if (!OkresModulu.CzyWazny(teraz, koniec))
                {
                    odpowiedz.Stan = StanDostepuDoFunkcji.FunkcjaWygasla;
                    // A base feature on a license with a base expiration date gets its own
                    // message.
                    if (funkcja.JestPodstawa && licencja.BaseExpirationDate != null)
                    {
                        odpowiedz.PodstawaLicencji = true;
                        odpowiedz.Komunikat = "Podstawa wygasła " + odpowiedz.OstatniDzien!.Value.ToString("yyyy-MM-dd") + " - funkcja " + odpowiedz.NazwaFunkcji + " nie działa.";
                        odpowiedz.Rada = "Przedłuż licencję. Dokupione moduły działają dalej do swoich terminów.";
                        return odpowiedz;
                    }

                    odpowiedz.Komunikat = "Modul " + odpowiedz.NazwaFunkcji + " wygasl " + odpowiedz.OstatniDzien!.Value.ToString("yyyy-MM-dd") + ".";
                    odpowiedz.Rada = "Przedluz modul - licencja jest wazna, a limit nie ma z tym zwiazku.";
                    return odpowiedz;
                }

                // Falls back to 7 days when the license value is zero or negative. For example,
                // with 5 days left and the default, KonczySieWkrotce becomes true.
                int ostrzegajDniach = licencja.ExpirationWarningDays > 0 ? licencja.ExpirationWarningDays : 7;
                odpowiedz.KonczySieWkrotce = odpowiedz.PozostaloDni.GetValueOrDefault() <= ostrzegajDniach;
                // A valid period overrides IsAvailable being false in the next check.
                oparteNaOkresie = true;
            }

            if (!funkcja.IsAvailable && !oparteNaOkresie)
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.FunkcjaWylaczona;
                odpowiedz.Komunikat = "Funkcja " + odpowiedz.NazwaFunkcji + " jest wylaczona dla tej licencji.";
                odpowiedz.Rada = "Skontaktuj sie z dostawca programu, zeby ja wlaczyc.";
                return odpowiedz;
            }

            // When LicensePolicy requires connectivity for the limit flag, fresh server counters
            // are mandatory, and their absence yields BrakLacznosci instead of falling back to
            // cached usage.
            if (LicensePolicy.CzyFunkcjaWymagaLacznosci(odpowiedz.MaLimit))
            {
                FeatureUsageInfo? swieza = await SwiezyLicznikFunkcjiAsync(licencja.LicenseKey!, kodFunkcji, cancellationToken).ConfigureAwait(false);
                if (swieza == null)
                {
                    odpowiedz.Stan = StanDostepuDoFunkcji.BrakLacznosci;
                    odpowiedz.Komunikat = "Funkcja " + odpowiedz.NazwaFunkcji + " ma limit zuzycia i wymaga polaczenia z internetem.";
                    odpowiedz.Rada = "Sprawdz polaczenie i powtorz operacje. Limit jest wspolny dla wszystkich stanowisk tej licencji, wiec bez kontaktu z serwerem nie da sie ustalic, ile zostalo.";
                    return odpowiedz;
                }

                // A fresh limit replaces the cached one only when the server sends one.
                int? limitSwiezy = swieza.IncludedLimit ?? swieza.MonthlyLimit;
                if (limitSwiezy != null)
                {
                    odpowiedz.Limit = limitSwiezy;
                }

                // Server usage replaces the cached usage here, and the backlog recorded earlier is
                // added on top of it.
                odpowiedz.Zuzyto = swieza.UsageCount + odpowiedz.ZaleglosciBufora;
                odpowiedz.RozliczanieMiesieczne = swieza.ResetsMonthly;
                if (swieza.PeriodEnd != null)
                {
                    odpowiedz.KoniecOkresu = swieza.PeriodEnd;
                }

                if (swieza.PeriodStart != null)
                {
                    odpowiedz.PoczatekOkresu = swieza.PeriodStart;
                }

                if (!string.IsNullOrWhiteSpace(swieza.UsageKind))
                {
                    odpowiedz.RodzajZuzycia = swieza.UsageKind;
                }

                if (!string.IsNullOrWhiteSpace(swieza.UsageUnit))
                {
                    odpowiedz.Jednostka = swieza.UsageUnit;
                }

                // Package figures are copied from fresh counters only when the server reports a
                // usage kind. Otherwise the cached package values remain.
                if (!string.IsNullOrWhiteSpace(swieza.UsageKind))
                {
                    odpowiedz.PakietyPozostalo = swieza.PackagesRemaining;
                    odpowiedz.PakietyNajblizszeWygasniecie = swieza.PackagesNearestExpiry;
                    PrzepiszWartoscPakietow(odpowiedz, swieza.PackagesTotal, swieza.PackagesValueGrosze, swieza.PackagesRemainingValueGrosze, swieza.PackagesCurrency);
                }

                // A feature disabled on the server is refused even when its module period is
                // valid.
                if (!swieza.IsEnabled)
                {
                    odpowiedz.Stan = StanDostepuDoFunkcji.FunkcjaWylaczona;
                    odpowiedz.Komunikat = "Funkcja " + odpowiedz.NazwaFunkcji + " jest wylaczona dla tej licencji.";
                    odpowiedz.Rada = "Skontaktuj sie z dostawca programu, zeby ja wlaczyc.";
                    return odpowiedz;
                }
            }

            // When the limit is used up but packages remain, the feature still runs. For example,
            // limit 100, usage 100 and 30 left in packages give DzialaZPakietu true.
            if (odpowiedz.MaLimit && odpowiedz.Zuzyto >= odpowiedz.Limit!.Value &&
                odpowiedz.PakietyPozostalo is { } pakiety && pakiety > 0)
            {
                odpowiedz.DzialaZPakietu = true;
            }

            // The advice depends on the cached feature's ResetsMonthly and NextResetDate, not on
            // the fresh counters.
            if (!odpowiedz.DzialaZPakietu && odpowiedz.MaLimit && odpowiedz.Zuzyto >= odpowiedz.Limit!.Value)
            {
                odpowiedz.Stan = StanDostepuDoFunkcji.LimitWyczerpany;
                odpowiedz.Komunikat = "Wykorzystano caly limit funkcji " + odpowiedz.NazwaFunkcji + ": " + odpowiedz.Zuzyto + " z " + odpowiedz.Limit.Value + " " + odpowiedz.Jednostka + ".";
                if (!funkcja.ResetsMonthly)
                {
                    odpowiedz.Rada = "To pula na caly okres licencji i nie odnowi sie - zwiekszenie wymaga zmiany licencji.";
                }
                else if (funkcja.NextResetDate != null)
                {
                    odpowiedz.Rada = "Limit odnowi sie " + funkcja.NextResetDate.Value.ToString("yyyy-MM-dd") + ". Wczesniejsze zwiekszenie wymaga zmiany licencji.";
                }
                else
                {
                    odpowiedz.Rada = "Limit odnowi sie z poczatkiem nastepnego miesiaca. Wczesniejsze zwiekszenie wymaga zmiany licencji.";
                }

                // The extra sentence is added only when the package count is exactly zero. A null
                // count adds nothing.
                if (odpowiedz.PakietyPozostalo is { } pakietyWyczerpane && pakietyWyczerpane == 0)
                {
                    odpowiedz.Rada += " Pakiety zuzycia tej funkcji tez sa wyczerpane - mozna dokupic kolejny.";
                }

                return odpowiedz;
            }

            odpowiedz.Stan = StanDostepuDoFunkcji.Dozwolony;
            // Three message forms: running from a package (with the nearest package's last day
            // when known), limited with usage shown, or unlimited.
            odpowiedz.Komunikat = odpowiedz.DzialaZPakietu
                ? "Funkcja " + odpowiedz.NazwaFunkcji + " dziala z pakietu: limit okresu wykorzystany (" + odpowiedz.Zuzyto + " z " + odpowiedz.Limit!.Value + " " + odpowiedz.Jednostka + "), w pakietach zostalo " + odpowiedz.PakietyPozostalo!.Value + " " + odpowiedz.Jednostka + "." + (odpowiedz.PakietyNajblizszeWygasniecie == null ? string.Empty : " Najblizszy pakiet wazny do " + OkresModulu.OstatniDzien(odpowiedz.PakietyNajblizszeWygasniecie.Value).ToString("yyyy-MM-dd") + ".")
                : odpowiedz.MaLimit
                    ? "Funkcja " + odpowiedz.NazwaFunkcji + " jest dostepna. Wykorzystano " + odpowiedz.Zuzyto + " z " + odpowiedz.Limit!.Value + " " + odpowiedz.Jednostka + "."
                    : "Funkcja " + odpowiedz.NazwaFunkcji + " jest dostepna bez limitu.";

            // The ending-soon note is appended to the allowed message and replaces the advice.
            if (odpowiedz.KonczySieWkrotce)
            {
                odpowiedz.Komunikat = odpowiedz.Komunikat + " Modul bedzie dzialal jeszcze " + OpisDni(odpowiedz.PozostaloDni!.Value) + " (do " + odpowiedz.OstatniDzien!.Value.ToString("yyyy-MM-dd") + ").";
                odpowiedz.Rada = "Przedluz modul przed tym dniem, zeby praca sie nie zatrzymala.";
            }

            return odpowiedz;
        }

        /// <summary>
        /// Reuses the stored counter list while the freshness window is positive and not yet
        /// elapsed. Otherwise it fetches with NipPodmiotu and stores the result. A fetch error
        /// other than cancellation, or a null list, returns null. A feature missing from the list
        /// is returned as an enabled, limited entry with usage 0 and no limit values.
        /// </summary>
        private async Task<FeatureUsageInfo?> SwiezyLicznikFunkcjiAsync(string kluczLicencji, string kodFunkcji, CancellationToken cancellationToken)
        {
            List<FeatureUsageInfo>? lista = null;

            // A zero or negative freshness window turns reuse off, so every call goes to the
            // server.
            if (_options.SwiezoscLicznikowFunkcji > TimeSpan.Zero)
            {
                lock (_zamekLicznikow)
                {
                    if (_swiezeLiczniki != null && DateTime.UtcNow - _swiezeLicznikiZ < _options.SwiezoscLicznikowFunkcji)
                    {
                        lista = _swiezeLiczniki;
                    }
                }
            }

            if (lista == null)
            {
                try
                {
                    lista = await GetLicenseFeaturesAsync(kluczLicencji, _options.NipPodmiotu, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Nie udalo sie pobrac swiezych licznikow funkcji - funkcja z limitem zostanie odmowiona (C1-14)");
                    return null;
                }

                if (lista == null)
                {
                    return null;
                }

                lock (_zamekLicznikow)
                {
                    _swiezeLiczniki = lista;
                    _swiezeLicznikiZ = DateTime.UtcNow;
                }
            }

            FeatureUsageInfo? funkcja = lista.Find(f => string.Equals(f.FeatureCode, kodFunkcji, StringComparison.OrdinalIgnoreCase));
            if (funkcja == null)
            {
                // With no limit values in this entry, the caller keeps the cached limit and takes
                // usage 0 from the server side.
                funkcja = new FeatureUsageInfo
                {
                    FeatureCode = kodFunkcji,
                    IsEnabled = true,
                    HasUsageLimit = true,
                    UsageCount = 0
                };
            }

            return funkcja;
        }

        /// <summary>
        /// Called after each consume request, so the next access check fetches counters that
        /// include that consumption.
        /// </summary>
        public void ZapomnijSwiezeLiczniki()
        {
            lock (_zamekLicznikow)
            {
                _swiezeLiczniki = null;
                _swiezeLicznikiZ = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns a leading space plus a yyyy-MM-dd date, or an empty string for null, so the
        /// result can be appended directly after a word.
        /// </summary>
        private static string OpisDaty(DateTime? data)
        {
            return data == null ? string.Empty : " " + data.Value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// A blank currency is stored as null, so callers can test for its presence with a single
        /// null check.
        /// </summary>
        private static void PrzepiszWartoscPakietow(DostepDoFunkcji odpowiedz, int? razem, long? wartoscGrosze, long? pozostaloWartoscGrosze, string? waluta)
        {
            odpowiedz.PakietyRazem = razem;
            odpowiedz.PakietyWartoscGrosze = wartoscGrosze;
            odpowiedz.PakietyPozostaloWartoscGrosze = pozostaloWartoscGrosze;
            odpowiedz.PakietyWaluta = string.IsNullOrWhiteSpace(waluta) ? null : waluta;
        }

        /// <summary>
        /// Returns "1 dzien" for exactly 1 and "&lt;n&gt; dni" for every other number, including 0.
        /// </summary>
        private static string OpisDni(int dni)
        {
            return dni == 1 ? "1 dzien" : dni + " dni";
        }

        /// <summary>
        /// Returns null for a blank code, when nothing is cached, or when the feature is not
        /// listed. The match on the feature code ignores case.
        /// </summary>
        public virtual async Task<FeatureInfo?> GetFeatureUsageAsync(string featureCode, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(featureCode))
            {
                return null;
            }

            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            return license?.Features.Find(f => f.FeatureCode.Equals(featureCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts usage in the local cache only. It returns false when there is no license, when
        /// the feature is missing or unavailable, or when the new total would pass MonthlyLimit.
        /// For example, usage 9, limit 10 and quantity 2 give 11, which is over 10, so it returns
        /// false. A successful change is saved and the remembered result is dropped.
        /// </summary>
        public virtual async Task<bool> PodbijZuzycieWPamieciAsync(string featureCode, int quantity = 1, CancellationToken cancellationToken = default)
        {
            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (license == null)
            {
                return false;
            }

            FeatureInfo? feature = license.Features.Find(f => f.FeatureCode.Equals(featureCode, StringComparison.OrdinalIgnoreCase));
            if (feature == null || !feature.IsAvailable)
            {
                return false;
            }

            if (feature.MonthlyLimit.HasValue && feature.CurrentUsage + quantity > feature.MonthlyLimit.Value)
            {
                return false;
            }

            feature.CurrentUsage += quantity;
            await SaveLicenseAndForgetResultAsync(license).ConfigureAwait(false);

            _logger.LogDebug("Licznik funkcji {FeatureCode} podbity w pamieci podrecznej o {Quantity}", featureCode, quantity);
            return true;
        }

        public virtual async Task<List<FeatureUsageInfo>?> GetLicenseFeaturesAsync(string licenseKey, string? nip = null, CancellationToken cancellationToken = default)
        {
            return await _licenseApi.GetLicenseFeaturesAsync(licenseKey, nip, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Without a cached license it returns a failed result and makes no server call. The
        /// finally block clears the fresh counters even when the call throws, so the next access
        /// check asks the server again.
        /// </summary>
        public virtual async Task<ConsumeFeatureResult> ConsumeFeatureApiAsync(string featureCode, int quantity = 1, string? nip = null, CancellationToken cancellationToken = default, string? idempotencyKey = null)
        {
            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (license == null)
            {
                return new ConsumeFeatureResult { Success = false, Message = "No license found in cache", IsLimitExceeded = false };
            }

            try
            {
                return await _licenseApi.ConsumeFeatureAsync(license.LicenseKey!, featureCode, quantity, nip, cancellationToken, idempotencyKey).ConfigureAwait(false);
            }
            finally
            {
                ZapomnijSwiezeLiczniki();
            }
        }

        public virtual async Task<ConsumeFeatureResult> ConsumeFeatureTokensApiAsync(string featureCode, ZuzycieTokenow tokens, string? nip = null, CancellationToken cancellationToken = default, string? idempotencyKey = null)
        {
            // Null tokens throw before the cache is read.
            if (tokens == null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (license == null)
            {
                return new ConsumeFeatureResult { Success = false, Message = "No license found in cache", IsLimitExceeded = false };
            }

            try
            {
                return await _licenseApi.ConsumeFeatureTokensAsync(license.LicenseKey!, featureCode, tokens, nip, cancellationToken, idempotencyKey).ConfigureAwait(false);
            }
            finally
            {
                ZapomnijSwiezeLiczniki();
            }
        }

        private ValidationResult BuildOnlineResult(LicenseInfo license)
        {
            return LicensePolicy.BuildOnlineResult(license, _options.FallbackOfflineMaxDays);
        }

        private ValidationResult BuildOfflineResult(LicenseInfo license, DateTime? ntpTime)
        {
            // Without an NTP time, the offline figures are computed against the current UTC time.
            return LicensePolicy.BuildOfflineResult(license, ntpTime ?? DateTime.UtcNow, _options.FallbackOfflineMaxDays, _options.OfflineWarningLeadDays);
        }

        /// <summary>
        /// Generated anew on each call and stamped with the configured program version.
        /// </summary>
        private DeviceFingerprint BuildFingerprint()
        {
            DeviceFingerprint fingerprint = HardwareFingerprint.Generate();
            fingerprint.ProgramVersion = _options.ProgramVersion;
            return fingerprint;
        }

        public string OdciskStanowiska()
        {
            return BuildFingerprint().HardwareId;
        }

        public virtual Task<StanBlokadyZegaraResult> StanBlokadyZegaraAsync(string licenseKey, CancellationToken cancellationToken = default)
        {
            return _licenseApi.StanBlokadyZegaraAsync(licenseKey, cancellationToken);
        }

        public virtual async Task<ZgloszenieNaruszeniaResult> ZglosCofniecieZegaraAsync(string licenseKey, string trescZgloszeniaJson, CancellationToken cancellationToken = default)
        {
            return await _licenseApi.ZglosCofniecieZegaraAsync(licenseKey, trescZgloszeniaJson, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This is the single write path for the cache. Invalidation follows the save, so a save
        /// that throws leaves the remembered result in place.
        /// </summary>
        private async Task SaveLicenseAndForgetResultAsync(LicenseInfo? license)
        {
            await _cache.SaveLicenseAsync(license).ConfigureAwait(false);
            InvalidateRememberedResult();
        }

        /// <summary>
        /// Returns null when nothing is remembered, when the NIP digits differ, or when the result
        /// has outlived ValidationCacheDuration.
        /// </summary>
        private ValidationResult? TryGetRememberedResult(string? nip)
        {
            lock (_validationLock)
            {
                if (_lastValidationResult == null)
                {
                    return null;
                }

                if (!string.Equals(_lastValidationNip, CyfryNipu(nip), StringComparison.Ordinal))
                {
                    return null;
                }

                if (!_lastValidationTime.Swieza(_options.ValidationCacheDuration))
                {
                    return null;
                }

                return _lastValidationResult;
            }
        }

        private void Remember(ValidationResult result, string? nip)
        {
            lock (_validationLock)
            {
                _lastValidationTime = ChwilaPomiaru.Teraz();
                _lastValidationResult = result;
                _lastValidationNip = CyfryNipu(nip);
            }
        }

        /// <summary>
        /// Keeps only ASCII digits, so "PL 526-123-45-67" becomes "5261234567". Null or blank input
        /// gives an empty string.
        /// </summary>
        private static string CyfryNipu(string? nip)
        {
            if (string.IsNullOrWhiteSpace(nip))
            {
                return string.Empty;
            }

            var sb = new StringBuilder(nip!.Length);
            foreach (char c in nip!)
            {
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Clears the remembered result and its time, and advances the generation so later
        /// validations run under a new key.
        /// </summary>
        private void InvalidateRememberedResult()
        {
            lock (_validationLock)
            {
                _lastValidationResult = null;
                _lastValidationTime = default;
                _pokolenieWiedzy++;
            }
        }

        /// <summary>
        /// Compares and updates the status under the lock but invokes handlers outside it, so
        /// handlers never run while _validationLock is held. The same status twice in a row raises
        /// no event, and exceptions from handlers are logged rather than propagated.
        /// </summary>
        private void RaiseStateChanged(ValidationResult result)
        {
            LicenseStatus? poprzedni;
            lock (_validationLock)
            {
                poprzedni = _lastReportedStatus;
                if (poprzedni == result.Status)
                {
                    return;
                }

                _lastReportedStatus = result.Status;
            }

            try
            {
                LicenseStateChanged?.Invoke(this, new LicenseStateChangedEventArgs(poprzedni, result));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Odbiorca zdarzenia LicenseStateChanged zglosil wyjatek");
            }
        }

        /// <summary>
        /// The token only affects waiting for the lock. Initialization itself is not cancellable
        /// once it has started.
        /// </summary>
        protected async Task EnsureInitializedAsync(CancellationToken cancellationToken = default)
        {
            if (_schemaReady)
            {
                return;
            }

            await _initLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (_schemaReady)
                {
                    return;
                }

                await _db.InitializeAsync().ConfigureAwait(false);
                _schemaReady = true;
                _logger.LogDebug("Schemat lokalny SDK gotowy");

                // This warning is logged only on the first successful initialization of this
                // client.
                if (_db.TrybZgodnosci)
                {
                    _logger.LogWarning(
                        "Licencjonowanie pracuje w trybie zgodnosci: login SQL programu nie moze zalozyc tabel " +
                        "pridefen_licencje_stanowisk i pridefen_sesje_stanowisk w bazie podmiotu. Pamiec licencji i " +
                        "zapamietane logowanie sa w starym ukladzie (jeden wiersz na program), wiec stanowiska tej " +
                        "bazy moga sie nawzajem wylogowywac. Nadaj loginowi prawo CREATE TABLE i uruchom program ponownie.");
                }
            }
            finally
            {
                _initLock.Release();
            }
        }

        /// <summary>
        /// Requires a cached license with the feature available and throws otherwise. It then sends
        /// a heartbeat and keeps only prompts whose feature code matches, ignoring case. Missing
        /// fields get defaults: 2048 tokens, temperature 0.7, version 1, active, and the current
        /// UTC time.
        /// </summary>
        public virtual async Task<List<BedrockPrompt>> GetBedrockPromptsAsync(string featureCode, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(featureCode))
            {
                throw new ArgumentNullException(nameof(featureCode));
            }

            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (license == null)
            {
                throw new InvalidOperationException("License not cached. Call FetchAndCacheLicenseAsync first.");
            }

            FeatureInfo? feature = license.Features.Find(f => f.FeatureCode.Equals(featureCode, StringComparison.OrdinalIgnoreCase));
            if (feature == null || !feature.IsAvailable)
            {
                throw new InvalidOperationException("Feature '" + featureCode + "' is not available in license.");
            }

            HeartbeatResponse heartbeat = await SendHeartbeatAsync(license, cancellationToken).ConfigureAwait(false);
            var result = new List<BedrockPrompt>();
            // A heartbeat without prompts gives an empty list rather than an exception.
            if (heartbeat.Prompts == null)
            {
                return result;
            }

            foreach (HeartbeatPrompt p in heartbeat.Prompts)
            {
                string code = p.FeatureCode ?? string.Empty;
                if (code.Equals(featureCode, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(new BedrockPrompt
                    {
                        PromptId = p.PromptId,
                        FeatureCode = code,
                        DocumentType = p.DocumentType,
                        PromptName = p.PromptName ?? string.Empty,
                        SystemPrompt = p.SystemPrompt ?? string.Empty,
                        UserPrompt = p.UserPrompt ?? string.Empty,
                        MaxTokens = p.MaxTokens ?? 2048,
                        Temperature = p.Temperature ?? 0.7m,
                        Version = p.Version ?? 1,
                        IsActive = p.IsActive ?? true,
                        UpdatedAt = p.UpdatedAt ?? DateTime.UtcNow
                    });
                }
            }

            _logger.LogDebug("Pobrano {Count} promptow dla funkcji {FeatureCode}", result.Count, featureCode);
            return result;
        }

        /// <summary>
        /// Prefers the single key field of the heartbeat and otherwise takes the first listed key
        /// marked active, treating a null flag as inactive. It throws when there is no license or
        /// no key. A missing region gets a fixed default, and missing secrets become empty strings.
        /// </summary>
        public virtual async Task<BedrockCredentials?> GetActiveBedrockKeyAsync(CancellationToken cancellationToken = default)
        {
            LicenseInfo? license = await GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (license == null)
            {
                throw new InvalidOperationException("License not cached.");
            }

            HeartbeatResponse heartbeat = await SendHeartbeatAsync(license, cancellationToken).ConfigureAwait(false);
            HeartbeatBedrockKey? key = heartbeat.BedrockKey;
            if (key == null && heartbeat.Keys != null)
            {
                key = heartbeat.Keys.Find(k => k.IsActive.GetValueOrDefault());
            }

            if (key == null)
            {
                throw new InvalidOperationException("No active Bedrock key found.");
            }

            return new BedrockCredentials
            {
                KeyId = key.KeyId,
                Region = key.Region ?? "eu-central-1",
                AccessKeyId = key.AccessKeyId ?? string.Empty,
                SecretKey = key.SecretKey ?? string.Empty,
                ExpiresAt = key.ExpiresAt
            };
        }

        /// <summary>
        /// The body is serialized once, outside the delegate, so the same text is hashed and sent.
        /// The request is built inside the delegate, so each invocation gets a new
        /// HttpRequestMessage, because HttpClient cannot send the same message twice. A non-success
        /// status throws ApiException with the status and response body, and a null deserialization
        /// throws HEARTBEAT_EMPTY.
        /// </summary>
        private async Task<HeartbeatResponse> SendHeartbeatAsync(LicenseInfo license, CancellationToken cancellationToken)
        {
            DeviceFingerprint fingerprint = BuildFingerprint();
            HttpClient httpClient = _apiFactory.GetClient();

            string body = JsonConvert.SerializeObject(new
            {
                customerId = license.CustomerId,
                hardwareId = fingerprint.HardwareId,
                productId = _options.ProductId,
                programVersion = _options.ProgramVersion,
                licenseKey = license.LicenseKey
            });

            HttpResponseMessage response = await ApiTransport.WrapAsync(async () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/bedrock/heartbeat")
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };

                // Copies the client's default Authorization header onto the request when one is
                // set.
                if (httpClient.DefaultRequestHeaders.Authorization != null)
                {
                    request.Headers.Authorization = httpClient.DefaultRequestHeaders.Authorization;
                }

                request.Headers.TryAddWithoutValidation("X-Pridefen-Odcisk", fingerprint.HardwareId);
                // Signing comes last because the signature covers the final body and the request
                // path.
                AddHmacSignatureHeaders(request, body);

                return await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }, _logger, cancellationToken).ConfigureAwait(false);

            string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Heartbeat Bedrock zwrocil {StatusCode}", (int)response.StatusCode);
                throw new ApiException((int)response.StatusCode, "HEARTBEAT_FAILED", "Bedrock heartbeat failed: " + response.ReasonPhrase, responseBody);
            }

            HeartbeatResponse? heartbeat = JsonConvert.DeserializeObject<HeartbeatResponse>(responseBody);
            if (heartbeat == null)
            {
                throw new ApiException("HEARTBEAT_EMPTY", "Bedrock heartbeat zwrocil pusta odpowiedz.");
            }

            return heartbeat;
        }

        /// <summary>
        /// Signs "&lt;METHOD&gt;|&lt;path&gt;|&lt;unix seconds&gt;|&lt;new GUID&gt;|&lt;lowercase
        /// hex SHA-256 of body&gt;" with HMAC-SHA256 keyed by the UTF-8 program secret, and adds
        /// the timestamp, nonce, signature and secret as headers. A null body is hashed as an empty
        /// string.
        /// </summary>
        protected void AddHmacSignatureHeaders(HttpRequestMessage request, string requestBody)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            string nonce = Guid.NewGuid().ToString();

            string bodyHash;
            using (SHA256 sha = SHA256.Create())
            {
                bodyHash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(requestBody ?? string.Empty)))
                    .Replace("-", string.Empty).ToLowerInvariant();
            }

            string path = string.Empty;
            if (request.RequestUri != null)
            {
                // An absolute URI contributes only its path. A relative one is used as written, so
                // the heartbeat request signs "/api/v1/bedrock/heartbeat".
                path = request.RequestUri.IsAbsoluteUri
                    ? request.RequestUri.AbsolutePath
                    : request.RequestUri.OriginalString;
            }

            // The method is upper-cased so that the signed text matches the method name in its
            // upper-case form.
            string method = request.Method.Method.ToUpperInvariant();
            string stringToSign = method + "|" + path + "|" + timestamp + "|" + nonce + "|" + bodyHash;

            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_xPridefenSecret)))
            {
                signature = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)))
                    .Replace("-", string.Empty).ToLowerInvariant();
            }

            request.Headers.Add("X-Pridefen-Timestamp", timestamp);
            request.Headers.Add("X-Pridefen-Nonce", nonce);
            request.Headers.Add("X-Pridefen-Signature", signature);
            request.Headers.Add("X-Pridefen-Secret", _xPridefenSecret);
        }

        /// <summary>
        /// Polls every 30 seconds, with the first check after 30 seconds. While a debugger is
        /// attached, each tick logs a warning and raises DebuggerDetected, and handler exceptions
        /// are logged so they do not escape the timer callback.
        /// </summary>
        private void StartAntiDebugTimer()
        {
            _antiDebugTimer = new System.Threading.Timer(_ =>
            {
                if (!Debugger.IsAttached)
                {
                    return;
                }

                _logger.LogWarning("Wykryto podlaczony debugger");
                try
                {
                    DebuggerDetected?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Odbiorca zdarzenia DebuggerDetected zglosil wyjatek");
                }
            }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once. It disposes the timer, the API factory and the init lock, and it
        /// disposes the connection only when this client created it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _antiDebugTimer?.Dispose();
                _antiDebugTimer = null;
                _apiFactory.Dispose();
                _initLock.Dispose();

                if (_wlasnePolaczenie)
                {
                    _dbConnection.Dispose();
                }
            }

            _disposed = true;
        }

        protected readonly string _apiUrl;
        protected readonly string _programName;
        protected readonly string _xPridefenSecret;
        /// <summary>
        /// Either created by the connection-string constructor or supplied by the caller.
        /// _wlasnePolaczenie decides which case applies.
        /// </summary>
        protected readonly SqlConnection _dbConnection;
        /// <summary>
        /// True only in the connection-string constructor.
        /// </summary>
        private readonly bool _wlasnePolaczenie;
        protected readonly LocalDbProvider _db;
        protected readonly LicenseCache _cache;
        protected readonly ApiClientFactory _apiFactory;
        protected readonly LicenseApiService _licenseApi;
        protected readonly ProductApiService _productApi;
        /// <summary>
        /// Error code for a workstation with a stored clock lock. It maps to Blocked in validation
        /// and account-refusal results.
        /// </summary>
        public const string KodBlokadyZegara = "CLOCK_CHANGE_LOCKED";
        /// <summary>
        /// Error code for a local clock found behind its reference. Like KodBlokadyZegara, it maps
        /// to Blocked.
        /// </summary>
        public const string KodCofnietegoZegara = "TIME_MANIPULATION_DETECTED";
        /// <summary>
        /// Error code thrown by activation when the local clock is behind its reference.
        /// </summary>
        public const string KodZlegoCzasuAktywacji = "SYSTEM_TIME_INVALID";
        /// <summary>
        /// Guards _probaAktywacjiZKonta for ZapamietajOdmowe, ZapomnijProbe and
        /// ZapomnijProbeAktywacjiZKonta.
        /// </summary>
        private readonly object _zamekProbyAktywacji = new object();
        /// <summary>
        /// Holds the key digest passed to ZapamietajOdmowe together with the refusal code and
        /// message. It is null when no refused attempt is stored.
        /// </summary>
        private (string SkrotKlucza, string Kod, string? Opis)? _probaAktywacjiZKonta;
    }
}
