/*
 * Calls the backend's feature-purchase endpoints to fetch an offer for a license, create a payment
 * session and query a session's status. Each public method checks its arguments before any request
 * is built. Inside ApiTransport.WrapAsync it sends a request under the shared relative path
 * through the injected HttpClient, with a bearer token added to that request, and reads the body
 * as a string. Failed responses are turned into an ApiException by Odmowa. Successful bodies are
 * deserialized into the model classes, then offers are normalized and sessions are checked for the
 * fields their mode needs.
 */
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>Komunikacja z endpointami POST offer, POST create-session i GET session status.</summary>
    public class FeaturePurchaseApiService : IFeaturePurchaseApi
    {
        /// <summary>
        /// Relative path, so every request URI is resolved against the HttpClient's base address.
        /// </summary>
        private const string Sciezka = "api/v1/stripe/feature";

        /// <summary>
        /// Injected and shared by all three calls; this class never disposes it.
        /// </summary>
        private readonly HttpClient _httpClient;

        public FeaturePurchaseApiService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// The Authorization header goes on each request rather than on the client, so one
        /// HttpClient can serve callers with different tokens.
        /// </summary>
        public Task<FeatureOffer> GetOfferAsync(string accessToken, string licenseKey, CancellationToken cancellationToken = default)
        {
            // Runs before WrapAsync, so a blank token or key throws ArgumentException straight
            // from this call instead of from the returned task.
            Wymagane(accessToken, licenseKey);

            return ApiTransport.WrapAsync(async () =>
            {
                var prosba = new HttpRequestMessage(HttpMethod.Post, Sciezka + "/offer")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new { licenseKey }), Encoding.UTF8, "application/json")
                };
                prosba.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(prosba, cancellationToken).ConfigureAwait(false);
                // The body is read before the status check so that Odmowa can parse the server's
                // error payload.
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "FEATURE_OFFER_FAILED");
                }

                // A body that deserializes to null still yields an empty offer rather than null.
                var wynik = JsonConvert.DeserializeObject<FeatureOffer>(tresc) ?? new FeatureOffer();

                // Null w tablicach opcji gubi dostęp później wyświetlaniem oferty i
                // wybieraniem pierwszej płatnej w kliencie, więc filtrujemy je od razu.
                if (wynik.Features == null)
                {
                    // An explicit "features": null in the JSON replaces the model's default list,
                    // so it is restored here.
                    wynik.Features = new System.Collections.Generic.List<FeatureOfferItem>();
                }
                // For example, features [A, null, B] becomes [A, B]; periods are cleaned the same
                // way below.
                wynik.Features.RemoveAll(f => f == null);
                foreach (var cecha in wynik.Features)
                {
                    if (cecha.Periods == null)
                    {
                        cecha.Periods = new System.Collections.Generic.List<FeatureOfferPeriod>();
                    }
                    cecha.Periods.RemoveAll(p => p == null);
                }

                return wynik;
            }, cancellationToken);
        }

        /// <summary>
        /// tryb is sent as the JSON field "mode" and also decides which field the response must
        /// contain.
        /// </summary>
        public Task<FeatureSession> CreateSessionAsync(string accessToken, string licenseKey, string featureCode, string priceType,
            string tryb = "hosted", CancellationToken cancellationToken = default)
        {
            Wymagane(accessToken, licenseKey);
            if (string.IsNullOrWhiteSpace(featureCode))
            {
                throw new ArgumentException("Feature code is required", nameof(featureCode));
            }
            if (string.IsNullOrWhiteSpace(priceType))
            {
                throw new ArgumentException("Price type is required", nameof(priceType));
            }

            return ApiTransport.WrapAsync(async () =>
            {
                var prosba = new HttpRequestMessage(HttpMethod.Post, Sciezka + "/create-session")
                {
                    Content = new StringContent(
                        JsonConvert.SerializeObject(new { licenseKey, featureCode, priceType, mode = tryb }),
                        Encoding.UTF8, "application/json")
                };
                prosba.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(prosba, cancellationToken).ConfigureAwait(false);
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "FEATURE_SESSION_FAILED");
                }

                // For example, with tryb "Embedded" the comparison ignores case, so ClientSecret
                // must be present, while "hosted" or any other value requires CheckoutUrl;
                // SessionId is required in every mode.
                var wynik = JsonConvert.DeserializeObject<FeatureSession>(tresc);

                // Brak danych warunkowych zależnych od trybu zostawiłby klienta z pustym
                // formularzem lub pustym linkiem, bez żadnego sygnału o co chodzi.
                var brakDanych = string.Equals(tryb, "embedded", StringComparison.OrdinalIgnoreCase)
                    ? string.IsNullOrEmpty(wynik?.ClientSecret)
                    : string.IsNullOrEmpty(wynik?.CheckoutUrl);
                if (wynik == null || brakDanych || string.IsNullOrEmpty(wynik.SessionId))
                {
                    // This is thrown after a success status, so the ApiException carries a 2xx
                    // code together with the raw body.
                    throw new ApiException((int)odpowiedz.StatusCode, "FEATURE_SESSION_INCOMPLETE",
                        "Payment session came back without the data needed for mode " + tryb, tresc);
                }

                return wynik;
            }, cancellationToken);
        }

        public Task<FeatureStatus> GetStatusAsync(string accessToken, string sessionId, CancellationToken cancellationToken = default)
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
                // The id is escaped so that it stays a single path segment; for example, "a/b" is
                // sent as "a%2Fb".
                var prosba = new HttpRequestMessage(HttpMethod.Get, Sciezka + "/session/" + Uri.EscapeDataString(sessionId) + "/status");
                prosba.Headers.Add("Authorization", "Bearer " + accessToken);

                using var odpowiedz = await _httpClient.SendAsync(prosba, cancellationToken).ConfigureAwait(false);
                var tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    throw Odmowa(odpowiedz, tresc, "FEATURE_STATUS_FAILED");
                }

                // The fallback status "unknown" leaves both IsPaid and IsExpired false.
                return JsonConvert.DeserializeObject<FeatureStatus>(tresc) ?? new FeatureStatus { Status = "unknown" };
            }, cancellationToken);
        }

        private static void Wymagane(string accessToken, string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token is required", nameof(accessToken));
            }
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("License key is required", nameof(licenseKey));
            }
        }

        /// <summary>
        /// Starts with the per-method fallback code and the HTTP reason phrase, and replaces each
        /// only with a non-empty value from the JSON body.
        /// </summary>
        private static ApiException Odmowa(HttpResponseMessage odpowiedz, string tresc, string kodZastepczy)
        {
            var kod = kodZastepczy;
            var wiadomosc = "Request failed: " + odpowiedz.ReasonPhrase;
            try
            {
                var blad = JsonConvert.DeserializeObject<OdpowiedzBledu>(tresc);
                if (blad != null)
                {
                    if (!string.IsNullOrEmpty(blad.ErrorCode)) kod = blad.ErrorCode;
                    if (!string.IsNullOrEmpty(blad.Message)) wiadomosc = blad.Message;
                }
            }
            catch (JsonException) { }

            return new ApiException((int)odpowiedz.StatusCode, kod, wiadomosc, tresc);
        }

        /// <summary>
        /// Only errorCode and message are read from an error response; any other fields are
        /// ignored.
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
