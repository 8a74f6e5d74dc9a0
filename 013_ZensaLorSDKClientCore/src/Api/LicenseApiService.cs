/*
 * Sends one program's licence requests to the server and maps the answers: activation by key or
 * from an account, validation, feature counters and consumption, and clock-lock status and
 * reports. Each public method builds an anonymous JSON body with the program name and passes it to
 * WyslijAsync. That method runs the request through the retry policy and ApiTransport.WrapAsync
 * and returns the status and body text. The caller then unwraps the optional data envelope, or
 * turns a refusal into an exception or a failed result through BladOdpowiedzi. Every response that
 * carries a Date header also updates the server time exposed by OstatniCzasSerwera.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Klient HTTP ścieżki licencyjnej: walidacja, aktywacja (kluczem i z konta), liczniki i
    /// zużycie funkcji, blokada zegara. Każde zapytanie idzie przez politykę odporności fabryki
    /// i <see cref="ApiTransport"/>; nagłówki programu (sekret, User-Agent) ustawia
    /// <see cref="ApiClientFactory"/>, a tutaj dochodzi odcisk stanowiska.
    /// </summary>
    /// <remarks>
    /// Ścieżki (względne, pod ścieżką adresu API): <c>api/v1/licenses/validate</c>,
    /// <c>api/v1/licenses/activate</c>, <c>api/v1/licenses/activate-from-account</c>,
    /// <c>api/v1/licenses/features</c>, <c>api/v1/licenses/features/consume</c>,
    /// <c>api/v1/licenses/features/consume-tokens</c>, <c>api/v1/licenses/clock-lock/status</c>,
    /// <c>api/v1/licenses/clock-lock/report</c>. Odpowiedź to obiekt albo koperta
    /// <c>{ "data": ..., "error": { "errorCode", "message" } }</c>.
    /// </remarks>
    public class LicenseApiService
    {
        /// <summary>
        /// A relative path without a leading slash, so HttpClient resolves it under the path of
        /// BaseAddress when that address ends with '/'.
        /// </summary>
        private const string Sciezka = "api/v1/licenses";

        private readonly HttpClient _http;
        private readonly string _programName;
        private readonly string _programVersion;
        private readonly IAsyncPolicy<HttpResponseMessage> _policy;
        private readonly ILogger _logger;
        /// <summary>
        /// Guards _ostatniCzasSerwera, so the server time, the local time and the measurement are
        /// always written and read as one triple.
        /// </summary>
        private readonly object _zamekCzasu = new object();
        /// <summary>
        /// Stays null until a response carrying a Date header arrives.
        /// </summary>
        private (DateTime Serwer, DateTime Lokalnie, ChwilaPomiaru Zmierzono)? _ostatniCzasSerwera;

        public LicenseApiService(HttpClient http, string programName, string programVersion, IAsyncPolicy<HttpResponseMessage> policy, ILogger? logger)
        {
            _http = http ?? throw new ArgumentNullException(nameof(http));
            _programName = programName ?? throw new ArgumentNullException(nameof(programName));
            _programVersion = programVersion ?? string.Empty;
            // Without a policy, each request is sent once through a no-op policy. A null version
            // becomes an empty string, and a null logger discards messages.
            _policy = policy ?? Policy.NoOpAsync<HttpResponseMessage>();
            _logger = logger ?? NullLogger.Instance;
        }

        /// <summary>Źródło odcisku stanowiska wysyłanego w nagłówku <c>X-Pridefen-Odcisk</c>.</summary>
        public Func<string>? OdciskStanowiska { get; set; }

        /// <summary>Czas serwera z nagłówka Date ostatniej odpowiedzi, z chwilą odbioru.</summary>
        public (DateTime Serwer, DateTime Lokalnie, ChwilaPomiaru Zmierzono)? OstatniCzasSerwera
        {
            get { lock (_zamekCzasu) { return _ostatniCzasSerwera; } }
        }

        public async Task<ActivationResult> ActivateLicenseAsync(string licenseKey, string? nip, DeviceFingerprint fingerprint, string? databaseName, string? insertProgram, CancellationToken cancellationToken = default)
        {
            // A blank key is refused locally with INVALID_LICENSE_KEY, and no request is sent.
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ActivationException("INVALID_LICENSE_KEY", "Podaj klucz licencji.");
            }

            var cialo = new
            {
                licenseKey,
                nip,
                programName = _programName,
                programVersion = _programVersion,
                databaseName,
                insertProgram,
                fingerprint
            };

            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/activate", cialo, null, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                throw OdmowaAktywacji(status, tresc);
            }

            // The answer may be wrapped in data or sent bare. If the server omits the key, the
            // non-blank key the caller sent is put back.
            ActivationResult wynik = Dane<ActivationResult>(tresc) ?? new ActivationResult();
            if (string.IsNullOrEmpty(wynik.LicenseKey))
            {
                wynik.LicenseKey = licenseKey;
            }

            return wynik;
        }

        /// <summary>
        /// Activates a licence owned by the account, authenticated by tokenKonta as a Bearer header
        /// instead of a licence key. It returns the activation together with the workstation key
        /// when the server gives one.
        /// </summary>
        public async Task<(ActivationResult Wynik, string? Klucz)> AktywujZKontaAsync(string tokenKonta, int idLicencji, string? nip, DeviceFingerprint fingerprint, string? databaseName, string? insertProgram, CancellationToken cancellationToken = default)
        {
            var cialo = new
            {
                licenseId = idLicencji,
                nip,
                programName = _programName,
                programVersion = _programVersion,
                databaseName,
                insertProgram,
                fingerprint
            };

            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/activate-from-account", cialo, tokenKonta, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                throw OdmowaAktywacji(status, tresc);
            }

            JToken? dane = DaneJson(tresc);
            ActivationResult wynik = dane?.ToObject<ActivationResult>() ?? new ActivationResult();
            // workstationKey is read from the data object directly rather than from
            // ActivationResult. A blank value, or data that is not an object, yields null.
            string? kluczStanowiska = dane is JObject obiekt ? (string?)obiekt.GetValue("workstationKey", StringComparison.OrdinalIgnoreCase) : null;
            return (wynik, string.IsNullOrWhiteSpace(kluczStanowiska) ? null : kluczStanowiska);
        }

        public async Task<LicenseInfo> ValidateLicenseAsync(string licenseKey, string? nip, DeviceFingerprint fingerprint, CancellationToken cancellationToken = default)
        {
            // Only the fingerprint's HardwareId is sent here; a null fingerprint sends null.
            var cialo = new
            {
                licenseKey,
                nip,
                programName = _programName,
                programVersion = _programVersion,
                hardwareId = fingerprint?.HardwareId
            };

            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/validate", cialo, null, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "VALIDATION_FAILED", "Serwer licencji odrzucił walidację.");
                // Codes that LicenseStatusMapper classes as licence refusals become
                // ValidationException. Any other refusal becomes ApiException, keeping the HTTP
                // status and the raw body.
                if (LicenseStatusMapper.DotyczyLicencji(blad.Kod))
                {
                    throw new ValidationException(blad.Kod, blad.Opis);
                }

                throw new ApiException(status, blad.Kod, blad.Opis, tresc);
            }

            // Unlike the feature and clock-lock calls, which fall back to empty results, a
            // successful but empty or null body is treated as an error here.
            LicenseInfo licencja = Dane<LicenseInfo>(tresc)
                ?? throw new ApiException(status, "INVALID_RESPONSE", "Serwer licencji zwrócił pustą odpowiedź walidacji.", tresc);
            if (string.IsNullOrEmpty(licencja.LicenseKey))
            {
                licencja.LicenseKey = licenseKey;
            }

            // A default LastSyncAt means the server sent none, so the current UTC time is used.
            if (licencja.LastSyncAt == default)
            {
                licencja.LastSyncAt = DateTime.UtcNow;
            }

            return licencja;
        }

        public async Task<List<FeatureUsageInfo>> GetLicenseFeaturesAsync(string licenseKey, string? nip, CancellationToken cancellationToken = default)
        {
            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/features", new { licenseKey, nip, programName = _programName }, null, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "FEATURES_FAILED", "Serwer licencji nie podał liczników funkcji.");
                throw new ApiException(status, blad.Kod, blad.Opis, tresc);
            }

            // An empty or null success body gives an empty list.
            return Dane<List<FeatureUsageInfo>>(tresc) ?? new List<FeatureUsageInfo>();
        }

        /// <summary>
        /// Both consume methods share ZuzyjAsync, so a 4xx refusal comes back as a failed result
        /// rather than an exception.
        /// </summary>
        public Task<ConsumeFeatureResult> ConsumeFeatureAsync(string licenseKey, string featureCode, int quantity, string? nip, CancellationToken cancellationToken = default, string? idempotencyKey = null)
        {
            var cialo = new { licenseKey, featureCode, quantity, nip, idempotencyKey, programName = _programName };
            return ZuzyjAsync(Sciezka + "/features/consume", cialo, cancellationToken);
        }

        public Task<ConsumeFeatureResult> ConsumeFeatureTokensAsync(string licenseKey, string featureCode, ZuzycieTokenow tokens, string? nip, CancellationToken cancellationToken = default, string? idempotencyKey = null)
        {
            // This method is not async, so a null tokens argument throws at call time instead of
            // inside the returned task.
            if (tokens == null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            var pozycje = new List<object>();
            foreach (PozycjaZuzyciaTokenow p in tokens.Pozycje)
            {
                // Each entry is renamed to the server's field names: model, input, output,
                // cacheRead and cacheWrite.
                pozycje.Add(new { model = p.Model, input = p.Wejscie, output = p.Wyjscie, cacheRead = p.OdczytCache, cacheWrite = p.ZapisCache });
            }

            var cialo = new { licenseKey, featureCode, tokens = pozycje, nip, idempotencyKey, programName = _programName };
            return ZuzyjAsync(Sciezka + "/features/consume-tokens", cialo, cancellationToken);
        }

        public async Task<StanBlokadyZegaraResult> StanBlokadyZegaraAsync(string licenseKey, CancellationToken cancellationToken = default)
        {
            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/clock-lock/status", new { licenseKey, programName = _programName }, null, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "CLOCK_LOCK_STATUS_FAILED", "Serwer licencji nie podał stanu blokady.");
                throw new ApiException(status, blad.Kod, blad.Opis, tresc);
            }

            return Dane<StanBlokadyZegaraResult>(tresc) ?? new StanBlokadyZegaraResult();
        }

        public async Task<ZgloszenieNaruszeniaResult> ZglosCofniecieZegaraAsync(string licenseKey, string trescZgloszeniaJson, CancellationToken cancellationToken = default)
        {
            // The report text is parsed so that it is embedded as a JSON object rather than an
            // escaped string. Text that is not valid JSON throws before any request is made, and a
            // blank report is sent as null.
            JToken? zgloszenie = string.IsNullOrWhiteSpace(trescZgloszeniaJson) ? null : JToken.Parse(trescZgloszeniaJson);
            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, Sciezka + "/clock-lock/report", new { licenseKey, programName = _programName, report = zgloszenie }, null, cancellationToken).ConfigureAwait(false);
            if (!Udane(status))
            {
                var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "CLOCK_REPORT_FAILED", "Serwer licencji nie przyjął zgłoszenia.");
                throw new ApiException(status, blad.Kod, blad.Opis, tresc);
            }

            return Dane<ZgloszenieNaruszeniaResult>(tresc) ?? new ZgloszenieNaruszeniaResult();
        }

        /// <summary>
        /// Odmowa serwera (4xx z kodem) wraca jako nieudany wynik z kodem; błąd serwera (5xx) i
        /// brak odpowiedzi jako wyjątek.
        /// </summary>
        private async Task<ConsumeFeatureResult> ZuzyjAsync(string adres, object cialo, CancellationToken cancellationToken)
        {
            (int status, string tresc) = await WyslijAsync(HttpMethod.Post, adres, cialo, null, cancellationToken).ConfigureAwait(false);
            if (Udane(status))
            {
                // A success with an empty body counts as a failure, because the default result has
                // Success set to false.
                return Dane<ConsumeFeatureResult>(tresc) ?? new ConsumeFeatureResult { Success = false };
            }

            // The fallback code carries the status; for example, a 409 whose body has no errorCode
            // gives HTTP_409.
            var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "HTTP_" + status, "Serwer licencji odrzucił zużycie.");
            // Statuses of 500 and above throw, and every other non-2xx status returns a result.
            // Example: 402 with {"errorCode":"LIMIT","message":"m"} returns Success false,
            // ErrorCode LIMIT and Message m.
            if (status >= 500)
            {
                throw new ApiException(status, blad.Kod, blad.Opis, tresc);
            }

            ConsumeFeatureResult wynik;
            // The refusal body may still carry counters, so it is read into the result. A body
            // that is not JSON is ignored and an empty result is used instead.
            try
            {
                wynik = Dane<ConsumeFeatureResult>(tresc) ?? new ConsumeFeatureResult();
            }
            catch (JsonException)
            {
                wynik = new ConsumeFeatureResult();
            }

            // The code and message from BladOdpowiedzi overwrite whatever the body put into these
            // fields.
            wynik.Success = false;
            wynik.ErrorCode = blad.Kod;
            wynik.Message = blad.Opis;
            return wynik;
        }

        private ActivationException OdmowaAktywacji(int status, string tresc)
        {
            var blad = BladOdpowiedzi.Rozpoznaj(new HttpResponseMessage((System.Net.HttpStatusCode)status), tresc, "ACTIVATION_FAILED", "Serwer licencji odrzucił aktywację.");
            var wyjatek = new ActivationException(blad.Kod, blad.Opis);
            try
            {
                // seatReleasePending is read only at the top level and only as a JSON boolean. A
                // missing or non-boolean value sets the flag to false, and a body that is not JSON
                // leaves it unset.
                JObject? obiekt = string.IsNullOrWhiteSpace(tresc) ? null : JsonConvert.DeserializeObject<JObject>(tresc);
                JToken? czeka = obiekt?.GetValue("seatReleasePending", StringComparison.OrdinalIgnoreCase);
                wyjatek.StanowiskoCzekaNaZwolnienie = czeka != null && czeka.Type == JTokenType.Boolean && (bool)czeka;
            }
            catch (JsonException)
            {
            }

            _logger.LogWarning("Aktywacja odrzucona przez serwer: {Kod} ({Status})", blad.Kod, status);
            return wyjatek;
        }

        private async Task<(int Status, string Tresc)> WyslijAsync(HttpMethod metoda, string adres, object? cialo, string? tokenKonta, CancellationToken cancellationToken)
        {
            // The body is serialized and the fingerprint computed once, before the policy runs, so
            // every retry sends the same JSON and the same header value.
            string? json = cialo == null ? null : JsonConvert.SerializeObject(cialo);
            string? odcisk = null;
            try
            {
                odcisk = OdciskStanowiska?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Nie udalo sie wyliczyc odcisku stanowiska");
            }

            return await ApiTransport.WrapAsync(async () =>
            {
                // The response is disposed once its body has been read; only the status and the
                // text leave this method.
                using (HttpResponseMessage odpowiedz = await _policy.ExecuteAsync(ct =>
                {
                    // Nowa wiadomość na każdą próbę - HttpRequestMessage wysyła się tylko raz.
                    var zadanie = new HttpRequestMessage(metoda, adres);
                    if (json != null)
                    {
                        zadanie.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }

                    if (!string.IsNullOrEmpty(odcisk))
                    {
                        zadanie.Headers.TryAddWithoutValidation("X-Pridefen-Odcisk", odcisk);
                    }

                    if (!string.IsNullOrWhiteSpace(tokenKonta))
                    {
                        zadanie.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenKonta);
                    }

                    return _http.SendAsync(zadanie, ct);
                }, cancellationToken).ConfigureAwait(false))
                {
                    // Runs for every response, refusals included, whenever a Date header is
                    // present.
                    ZapamietajCzasSerwera(odpowiedz);
                    string tresc = odpowiedz.Content == null ? string.Empty : await odpowiedz.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    return ((int)odpowiedz.StatusCode, tresc);
                }
            }, _logger, cancellationToken).ConfigureAwait(false);
        }

        private void ZapamietajCzasSerwera(HttpResponseMessage odpowiedz)
        {
            DateTimeOffset? data = odpowiedz.Headers.Date;
            if (data == null)
            {
                return;
            }

            lock (_zamekCzasu)
            {
                // The HTTP Date header has one-second resolution, so the stored server time is
                // accurate to a second at best.
                _ostatniCzasSerwera = (data.Value.UtcDateTime, DateTime.UtcNow, ChwilaPomiaru.Teraz());
            }
        }

        /// <summary>
        /// Counts only 2xx: 204 is a success, 304 is not.
        /// </summary>
        private static bool Udane(int status) => status >= 200 && status < 300;

        private static JToken? DaneJson(string tresc)
        {
            if (string.IsNullOrWhiteSpace(tresc))
            {
                return null;
            }

            // Text that is not valid JSON throws here, and every caller except ZuzyjAsync's
            // refusal path lets that exception propagate.
            JToken token = JToken.Parse(tresc);
            // Example: {"data":{"a":1}} yields {"a":1}, while {"data":null,"a":1} and a top-level
            // array yield the whole token.
            if (token is JObject obiekt && obiekt.GetValue("data", StringComparison.OrdinalIgnoreCase) is JToken dane && dane.Type != JTokenType.Null)
            {
                return dane;
            }

            return token;
        }

        private static T? Dane<T>(string tresc) where T : class
        {
            JToken? dane = DaneJson(tresc);
            // A JSON null token converts to null, which callers replace with their own defaults.
            return dane?.ToObject<T>();
        }
    }
}
