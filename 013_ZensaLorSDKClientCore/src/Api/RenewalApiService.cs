/*
 * Handles subscription renewal. CreateSessionAsync posts a license key and a mode to
 * create-session and returns an EmbeddedRenewalSession, and GetStatusAsync reads one session's
 * status into a RenewalStatus by session id. Both methods check their arguments up front, build a
 * fresh request with a per-request Bearer header, and send it inside ApiTransport.WrapAsync
 * together with the caller's cancellation token. Non-success replies pass through Odmowa, which
 * prefers the server's own errorCode and message from the JSON body over local fallbacks.
 * RenewalStatus reduces the status strings to IsPaid and IsExpired for callers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Subscription renewal session returned by
    /// api/v1/stripe/renewal/create-session.
    /// </summary>
    public sealed class EmbeddedRenewalSession
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// CreateSessionAsync requires this value to be non-empty when the mode is "embedded".
        /// </summary>
        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Required to be non-empty for every mode other than "embedded", including the default
        /// "hosted".
        /// </summary>
        [JsonProperty("checkoutUrl")]
        public string CheckoutUrl { get; set; }

        [JsonProperty("publishableKey")]
        public string PublishableKey { get; set; }

        /// <summary>
        /// Declared as decimal so that fractional currency amounts keep their exact value.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        /// <summary>
        /// Renewal periods offered for the requested key.
        /// </summary>
        [JsonProperty("availablePeriods")]
        public List<RenewalPeriod> AvailablePeriods { get; set; } = new List<RenewalPeriod>();
    }

    /// <summary>
    /// One entry of EmbeddedRenewalSession.AvailablePeriods, each with its own price type, amount
    /// and currency.
    /// </summary>
    public sealed class RenewalPeriod
    {
        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    /// <summary>
    /// Payment status of a renewal session. Mirrors the
    /// api/v1/stripe/renewal/session/{id}/status payload. 
    /// </summary>
    public sealed class RenewalStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; }

        /// <summary>
        /// Reported separately from PaymentStatus, so a paid session can still show false here.
        /// </summary>
        [JsonProperty("licenseUpdated")]
        public bool LicenseUpdated { get; set; }

        /// <summary>
        /// Null when the payload omits validTo or sends it as null.
        /// </summary>
        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// True when the session is paid or needed no payment.
        /// </summary>
        public bool IsPaid => PaymentStatus == "paid" || PaymentStatus == "no_payment_required";

        /// <summary>
        /// True once the server has expired the session. 
        /// </summary>
        public bool IsExpired => Status == "expired";
    }

    /// <summary>
    /// Transport for the renewal calls against
    /// api/v1/stripe/renewal/create-session and
    /// api/v1/stripe/renewal/session/{id}/status.
    /// </summary>
    public class RenewalApiService : IRenewalApi
    {
        /// <summary>
        /// This path has no leading slash, so it is appended to the path of the HttpClient
        /// BaseAddress rather than replacing it.
        /// </summary>
        private const string Sciezka = "api/v1/stripe/renewal";
        private readonly HttpClient _httpClient;

        public RenewalApiService(HttpClient httpClient)
        {
            // A null client is rejected at construction time.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Starts a renewal session for an existing license key. In "embedded"
        /// mode the session must carry a client secret, otherwise a checkout URL.
        /// priceType, when supplied, pins a specific renewal period.
        /// </summary>
        public Task<EmbeddedRenewalSession> CreateSessionAsync(string accessToken, string licenseKey, string tryb = "hosted",
            CancellationToken cancellationToken = default, string priceType = null)
        {
            // The method is not async, so these ArgumentExceptions are thrown by the call itself
            // before any Task exists.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token is required", nameof(accessToken));
            }

            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("License key is required", nameof(licenseKey));
            }

            return ApiTransport.WrapAsync(async () =>
            {
                // The message is built inside the lambda, so every run of the lambda gets a new
                // one; an HttpRequestMessage cannot be sent twice.
                var zadanie = new HttpRequestMessage(HttpMethod.Post, $"{Sciezka}/create-session");
                object cialo;
                // priceType is added only when it is non-blank, e.g.
                // {"licenseKey":"K1","mode":"hosted"} versus
                // {"licenseKey":"K1","mode":"embedded","priceType":"yearly"}.
                if (!string.IsNullOrWhiteSpace(priceType))
                {
                    cialo = new { licenseKey = licenseKey, mode = tryb, priceType = priceType };
                }
                else
                {
                    cialo = new { licenseKey = licenseKey, mode = tryb };
                }

                zadanie.Content = new StringContent(JsonConvert.SerializeObject(cialo), Encoding.UTF8, "application/json");
                // The token is set on this message, not on DefaultRequestHeaders, so the shared
                // HttpClient is not tied to one caller's token.
                zadanie.Headers.Add("Authorization", "Bearer " + accessToken);

                using (var odpowiedz = await _httpClient.SendAsync(zadanie, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so that Odmowa can parse it and
                    // attach it to the error.
                    var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!odpowiedz.IsSuccessStatusCode)
                    {
                        // Odmowa only builds the exception; it is thrown here.
                        throw Odmowa(odpowiedz, tresc, "RENEWAL_SESSION_FAILED");
                    }

                    var sesja = JsonConvert.DeserializeObject<EmbeddedRenewalSession>(tresc);
                    // "embedded" is matched case-insensitively and needs ClientSecret; any other
                    // mode needs CheckoutUrl, and an empty string counts as missing.
                    var brakDanych = string.Equals(tryb, "embedded", StringComparison.OrdinalIgnoreCase)
                        ? string.IsNullOrEmpty(sesja?.ClientSecret)
                        : string.IsNullOrEmpty(sesja?.CheckoutUrl);
                    // A body of literal null also ends up here, carrying the success status code
                    // and the raw body.
                    if (sesja == null || brakDanych)
                    {
                        throw new ApiException((int)odpowiedz.StatusCode, "RENEWAL_SESSION_INCOMPLETE",
                            "Payment session came back without the data needed for mode " + tryb, tresc);
                    }

                    return sesja;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Reads the payment status of a renewal session. 
        /// </summary>
        public Task<RenewalStatus> GetStatusAsync(string accessToken, string sessionId,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token is required", nameof(accessToken));
            }

            if (string.IsNullOrWhiteSpace(sessionId))
            {
                throw new ArgumentException("Session id is required", nameof(sessionId));
            }

            return ApiTransport.WrapAsync(async () =>
            {
                var zadanie = new HttpRequestMessage(HttpMethod.Get,
                    $"{Sciezka}/session/{Uri.EscapeDataString(sessionId)}/status");
                zadanie.Headers.Add("Authorization", "Bearer " + accessToken);

                using (var odpowiedz = await _httpClient.SendAsync(zadanie,
                    cancellationToken).ConfigureAwait(false))
                {
                    var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!odpowiedz.IsSuccessStatusCode)
                    {
                        throw Odmowa(odpowiedz, tresc, "RENEWAL_STATUS_FAILED");
                    }

                    // A null result becomes Status "unknown", for which IsPaid and IsExpired are
                    // both false.
                    return JsonConvert.DeserializeObject<RenewalStatus>(tresc)
                        ?? new RenewalStatus { Status = "unknown" };
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Preserves the server's own errorCode/message from the JSON body
        /// when present, falling back to the given code and ReasonPhrase. 
        /// </summary>
        private static ApiException Odmowa(HttpResponseMessage odpowiedz, string tresc, string kodZastepczy)
        {
            // Fallbacks used when the body has no error details, e.g. a 404 gives the message
            // "Request failed: Not Found".
            var kod = kodZastepczy;
            var komunikat = "Request failed: " + odpowiedz.ReasonPhrase;
            try
            {
                // Only non-empty fields override the fallbacks, so {"errorCode":"KEY_EXPIRED"}
                // replaces the code but keeps the ReasonPhrase message.
                var dane = JsonConvert.DeserializeObject<OdpowiedzBledu>(tresc);
                if (dane != null)
                {
                    if (!string.IsNullOrEmpty(dane.ErrorCode))
                    {
                        kod = dane.ErrorCode;
                    }

                    if (!string.IsNullOrEmpty(dane.Message))
                    {
                        komunikat = dane.Message;
                    }
                }
            }
            catch (JsonException)
            {
            }

            // A non-JSON body such as HTML raises a JsonException, which is swallowed so the
            // fallbacks stay; the raw body is attached in every case.
            return new ApiException((int)odpowiedz.StatusCode, kod, komunikat, tresc);
        }

        /// <summary>
        /// The JSON error shape read by Odmowa; any other fields in the body are ignored.
        /// </summary>
        private sealed class OdpowiedzBledu
        {
            [JsonProperty("errorCode")]
            public string ErrorCode { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
