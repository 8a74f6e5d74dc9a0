/*
 * Calls the top-up endpoints over an injected HttpClient. Each public method checks its string
 * arguments synchronously, then runs the request inside ApiTransport.WrapAsync with the caller's
 * bearer token. Request bodies are JSON serialized from anonymous objects. Responses are read as
 * text before the status check so the raw body can travel with errors. A non-success status goes
 * through Odmowa, and successful bodies are deserialized and patched so that none of the three
 * lambdas returns null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Implementacja <see cref="ITopupApi"/>:
    /// <list type="bullet">
    /// <item><c>POST /api/v1/stripe/topup/offer</c> body <c>{ licenseKey, featureCode }</c></item>
    /// <item><c>POST /api/v1/stripe/topup/create-session</c> body
    /// <c>{ licenseKey, featureCode, priceId, tryb }</c>; tryb embedded wymaga <c>clientSecret</c>,
    /// pozostałe tryby <c>checkoutUrl</c></item>
    /// <item><c>GET /api/v1/stripe/topup/session/{id}/status</c></item>
    /// </list>
    /// </summary>
    public class TopupApiService : ITopupApi
    {
        /// <summary>
        /// Relative path with no leading slash, so it resolves against the HttpClient's
        /// BaseAddress; a base path segment is kept only when the base ends with '/'.
        /// </summary>
        private const string Sciezka = "api/v1/stripe/topup";

        private readonly HttpClient _httpClient;

        public TopupApiService(HttpClient httpClient)
        {
            // The client is shared by all calls, and this class has no Dispose, so disposing it
            // stays with the caller.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public Task<TopupOffer> GetOfferAsync(
            string accessToken,
            string licenseKey,
            string featureCode,
            CancellationToken cancellationToken = default)
        {
            // Validation runs before WrapAsync and the method is not async, so a blank argument
            // throws ArgumentException at the call itself, not through the returned task.
            Wymagane(accessToken, licenseKey, featureCode);
            return ApiTransport.WrapAsync(async () =>
            {
                // Anonymous properties serialize under the variable names, giving a body like
                // {"licenseKey":"...","featureCode":"..."}.
                var cialo = new { licenseKey, featureCode };
                using var request = new HttpRequestMessage(HttpMethod.Post, Sciezka + "/offer")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(cialo), Encoding.UTF8, "application/json")
                };
                // The token goes on this request only, never on the shared client's default
                // headers, so concurrent calls with different tokens do not interfere.
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // The body is read before the status check because Odmowa needs it to parse the
                // error envelope and keep the raw text.
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "TOPUP_OFFER_FAILED");
                }

                // An empty body or a JSON null deserializes to null; the fallback keeps the
                // requested feature code so the result still names its feature.
                var wynik = JsonConvert.DeserializeObject<TopupOffer>(tresc) ?? new TopupOffer { FeatureCode = featureCode };
                // Offers is never null on return, so callers can enumerate it without a check.
                wynik.Offers ??= new List<TopupOfferItem>();
                return wynik;
            }, cancellationToken);
        }

        public Task<TopupSession> CreateSessionAsync(
            string accessToken,
            string licenseKey,
            string featureCode,
            int priceId,
            string tryb = "hosted",
            CancellationToken cancellationToken = default)
        {
            Wymagane(accessToken, licenseKey, featureCode);
            return ApiTransport.WrapAsync(async () =>
            {
                // tryb is sent unchanged; below, the reply check only distinguishes embedded from
                // every other value.
                var cialo = new { licenseKey, featureCode, priceId, tryb };
                using var request = new HttpRequestMessage(HttpMethod.Post, Sciezka + "/create-session")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(cialo), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "TOPUP_SESSION_FAILED");
                }

                var wynik = JsonConvert.DeserializeObject<TopupSession>(tresc);
                // Comparison ignores case, so "Embedded" requires ClientSecret, while "hosted",
                // "portal" or a null tryb require CheckoutUrl; an empty string counts as missing.
                var brakDanych = string.Equals(tryb, "embedded", StringComparison.OrdinalIgnoreCase)
                    ? string.IsNullOrEmpty(wynik?.ClientSecret)
                    : string.IsNullOrEmpty(wynik?.CheckoutUrl);

                if (wynik == null || brakDanych)
                {
                    // A 2xx reply lacking the field the mode needs is still a failure; the
                    // exception carries that success status, a fixed code and the raw body.
                    throw new ApiException(
                        (int)odpowiedz.StatusCode,
                        "TOPUP_SESSION_INCOMPLETE",
                        "Payment session came back without the data needed for mode " + tryb,
                        tresc);
                }

                return wynik;
            }, cancellationToken);
        }

        public Task<TopupStatus> GetStatusAsync(
            string accessToken,
            string sessionId,
            CancellationToken cancellationToken = default)
        {
            // Checked inline rather than through Wymagane because this call has no license key or
            // feature code.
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
                // EscapeDataString percent-encodes the id, so a '/' or '?' in it stays inside the
                // one path segment instead of changing the route.
                using var request = new HttpRequestMessage(HttpMethod.Get, Sciezka + "/session/" + Uri.EscapeDataString(sessionId) + "/status");
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "TOPUP_STATUS_FAILED");
                }

                var wynik = JsonConvert.DeserializeObject<TopupStatus>(tresc);
                // An empty body or a JSON null yields Status "unknown" instead of a null result.
                if (wynik == null)
                {
                    wynik = new TopupStatus { Status = "unknown" };
                }
                return wynik;
            }, cancellationToken);
        }

        /// <summary>
        /// Checks run in parameter order, so with several blank arguments the exception names the
        /// first; whitespace-only counts as blank.
        /// </summary>
        private static void Wymagane(string accessToken, string licenseKey, string featureCode)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token is required", nameof(accessToken));
            }
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("License key is required", nameof(licenseKey));
            }
            if (string.IsNullOrWhiteSpace(featureCode))
            {
                throw new ArgumentException("Feature code is required", nameof(featureCode));
            }
        }

        /// <summary>
        /// Serwer odpowiada kopertą <c>{ errorCode, message }</c>. Kod i komunikat z niej wygrywają
        /// nad kodem zastępczym trasy i ogólnym komunikatem.
        /// </summary>
        private static ApiException Odmowa(HttpResponseMessage odpowiedz, string tresc, string kodZastepczy)
        {
            // These defaults stand when the body is not an error envelope, e.g. a 502 with an HTML
            // page keeps the route code and a message built from the reason phrase.
            var kod = kodZastepczy;
            var komunikat = "Request failed: " + odpowiedz.ReasonPhrase;

            try
            {
                // Unparseable text throws JsonException, which is caught so the defaults remain.
                var blad = JsonConvert.DeserializeObject<OdpowiedzBledu>(tresc);
                if (blad != null)
                {
                    // Each field overrides on its own: {"errorCode":"X"} with no message yields
                    // code X with the reason-phrase message.
                    if (!string.IsNullOrEmpty(blad.ErrorCode)) kod = blad.ErrorCode;
                    if (!string.IsNullOrEmpty(blad.Message)) komunikat = blad.Message;
                }
            }
            catch (JsonException)
            {
            }

            // The status code and raw body go on the exception whatever was parsed.
            return new ApiException((int)odpowiedz.StatusCode, kod, komunikat, tresc);
        }

        private sealed class OdpowiedzBledu
        {
            [JsonProperty("errorCode")]
            public string ErrorCode { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
