/*
 * Creates Stripe Checkout sessions by posting to the backend's
 * /api/v1/stripe/checkout/create-session route, with a Bearer JWT set on each request.
 * CreateCheckoutSessionAsync can send an optional quantity and returns only the checkout URL.
 * CreateSessionAsync takes a cancellation token, rejects a blank token, and returns both the URL
 * and the session id as a CheckoutSession. Both methods build their success and cancel URLs from
 * the HttpClient BaseAddress, decode the reply into the private CheckoutSessionResponse, and call
 * SendAsync directly, without ApiTransport.WrapAsync.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Stripe checkout helper client (JWT-authenticated).
    /// CreateSessionAsync returns the Stripe session id as well as the URL.
    /// </summary>
    public class StripeCheckoutService : ICheckoutApi
    {
        private readonly HttpClient _httpClient;

        public StripeCheckoutService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Create a checkout session and return only its URL.
        /// </summary>
        public async Task<string> CreateCheckoutSessionAsync(string jwtToken, int customerId, int productId, int productTierId, string priceType, int? quantity = null)
        {
            // The doubled braces leave the literal text {CHECKOUT_SESSION_ID} in successUrl, after
            // BaseAddress; a null BaseAddress becomes empty text. A null quantity is still sent as
            // "quantity":null, because default serializer settings include nulls.
            var request = new
            {
                customerId = customerId,
                productId = productId,
                productTierId = productTierId,
                priceType = priceType,
                quantity = quantity,
                successUrl = $"{_httpClient.BaseAddress}success?session_id={{CHECKOUT_SESSION_ID}}",
                cancelUrl = $"{_httpClient.BaseAddress}cancel"
            };

            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, "/api/v1/stripe/checkout/create-session")
            {
                Content = content
            };
            // This method does not check the token, so a null jwtToken still sends the header
            // "Bearer ".
            httpRequest.Headers.Add("Authorization", $"Bearer {jwtToken}");

            // No cancellation token is passed here.
            var response = await _httpClient.SendAsync(httpRequest);

            if (!response.IsSuccessStatusCode)
            {
                // The body is read on failure only, so it can be attached as the error detail.
                var errorContent = await response.Content.ReadAsStringAsync();
                throw new ApiException((int)response.StatusCode, "CHECKOUT_FAILED",
                    $"Failed to create checkout session: {response.ReasonPhrase}", errorContent);
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<CheckoutSessionResponse>(responseContent);

            // A missing or empty URL throws INVALID_RESPONSE without a status code; a session id
            // is not required by this method.
            if (string.IsNullOrEmpty(result?.CheckoutUrl))
            {
                throw new ApiException("INVALID_RESPONSE", "No checkout URL returned");
            }

            return result.CheckoutUrl;
        }

        /// <summary>
        /// Creates a Stripe Checkout session on the backend and returns both
        /// the URL and the Stripe session id.
        /// </summary>
        public async Task<CheckoutSession> CreateSessionAsync(
            string jwtToken,
            int customerId,
            int productId,
            int productTierId,
            string priceType,
            CancellationToken cancellationToken = default)
        {
            // Because the method is async, this exception surfaces when the returned task is
            // awaited, not at the call itself.
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                throw new ArgumentException("Token dostepowy jest wymagany.", nameof(jwtToken));
            }

            // Same body as CreateCheckoutSessionAsync but without a quantity field.
            var request = new
            {
                customerId = customerId,
                productId = productId,
                productTierId = productTierId,
                priceType = priceType,
                successUrl = $"{_httpClient.BaseAddress}success?session_id={{CHECKOUT_SESSION_ID}}",
                cancelUrl = $"{_httpClient.BaseAddress}cancel"
            };

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, "/api/v1/stripe/checkout/create-session")
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
            };
            httpRequest.Headers.Add("Authorization", $"Bearer {jwtToken}");

            var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
            // The body is read before the status check because it serves either as the error
            // detail or as the result.
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "CHECKOUT_FAILED",
                    $"Failed to create checkout session: {response.ReasonPhrase}", content);
            }

            var result = JsonConvert.DeserializeObject<CheckoutSessionResponse>(content);
            // Both values must be non-empty, since CheckoutSession returns the two together.
            if (string.IsNullOrEmpty(result?.CheckoutUrl) || string.IsNullOrEmpty(result?.SessionId))
            {
                throw new ApiException("INVALID_RESPONSE", "No checkout URL or session id returned");
            }

            return new CheckoutSession
            {
                SessionId = result.SessionId,
                CheckoutUrl = result.CheckoutUrl
            };
        }

        /// <summary>
        /// Private reply shape shared by both methods; only checkoutUrl and sessionId are read.
        /// </summary>
        private class CheckoutSessionResponse
        {
            [JsonProperty("checkoutUrl")]
            public string CheckoutUrl { get; set; }

            [JsonProperty("sessionId")]
            public string SessionId { get; set; }
        }
    }
}
