/*
 * Reads product data from the server over a caller-supplied HttpClient: single products, the full
 * catalogue, tiers, features, versions, and a lookup from Program.Symbol to ProductId. Every
 * request runs through ApiClientFactory.GetPolicy().ExecuteAsync wrapped in
 * ApiTransport.WrapAsync. Any non-success status becomes an ApiException with a fixed code;
 * otherwise the body is read as a string and deserialized with Newtonsoft.Json. Single-object
 * results throw INVALID_RESPONSE when the body deserializes to null, while list results fall back
 * to an empty list. The three tier overloads chain into the one taking includeDemo, which
 * CzyProduktMaDemoAsync uses, and GetProductIdBySymbolAsync yields the integer id the other calls
 * take.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Product API service implementation.
    /// Reads products, tiers, features and versions from the server.
    /// </summary>
    public class ProductApiService : IProductCatalogApi
    {
        /// <summary>
        /// Request paths in this class start with "/", so they resolve from the root of the
        /// BaseAddress host rather than beneath any path segment of BaseAddress.
        /// </summary>
        private readonly HttpClient _httpClient;

        public ProductApiService(HttpClient httpClient)
        {
            // A null client is rejected here, so no later call can reach a null _httpClient.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Get product by the server-assigned ProductId. 
        /// </summary>
        public async Task<ProductInfo> GetProductAsync(int productId)
        {
            // This call takes no cancellation token; the GET runs inside the policy's
            // ExecuteAsync, which itself runs inside ApiTransport.WrapAsync.
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync($"/api/v1/products/{productId}"))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Every non-success status, server errors included, maps to PRODUCT_NOT_FOUND; the
                // numeric status is kept but no response body is attached.
                throw new ApiException((int)response.StatusCode, "PRODUCT_NOT_FOUND",
                    $"Product {productId} not found", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A body of literal JSON null deserializes to null and becomes INVALID_RESPONSE, while
            // malformed JSON surfaces as the Newtonsoft exception itself.
            return JsonConvert.DeserializeObject<ProductInfo>(content)
                ?? throw new ApiException("INVALID_RESPONSE", "Invalid product response");
        }

        /// <summary>
        /// Get the catalogue of all products.
        /// </summary>
        public async Task<List<ProductCatalogItem>> GetCatalogAsync(CancellationToken cancellationToken = default)
        {
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync("/api/v1/products", cancellationToken))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "CATALOG_NOT_AVAILABLE",
                    "Product catalog is not available", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Unlike GetProductAsync, a null result gives an empty list, so a body of "null" and a
            // body of "[]" look the same to callers.
            return JsonConvert.DeserializeObject<List<ProductCatalogItem>>(content)
                ?? new List<ProductCatalogItem>();
        }

        /// <summary>
        /// Get the tiers for a server-resolved ProductId.
        /// </summary>
        public async Task<List<TierInfo>> GetProductTiersAsync(int productId)
            => await GetProductTiersAsync(productId, CancellationToken.None).ConfigureAwait(false);

        /// <summary>
        /// The token-less overload above passes CancellationToken.None to this one, which passes
        /// includeDemo false, so neither plain overload asks for demo tiers.
        /// </summary>
        public async Task<List<TierInfo>> GetProductTiersAsync(int productId, CancellationToken cancellationToken)
            => await GetProductTiersAsync(productId, false, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// Get the tiers. Demo tiers are included only when includeDemo is set.
        /// </summary>
        public async Task<List<TierInfo>> GetProductTiersAsync(int productId, bool includeDemo, CancellationToken cancellationToken)
        {
            // For example, productId 7 with includeDemo true requests
            // /api/v1/products/7/tiers?includeDemo=true; with false the query string is left off.
            var query = includeDemo ? "?includeDemo=true" : string.Empty;
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync($"/api/v1/products/{productId}/tiers{query}", cancellationToken))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "TIERS_NOT_FOUND",
                    $"Tiers for product {productId} not found", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TierInfo>>(content) ?? new List<TierInfo>();
        }

        /// <summary>
        /// Returns true when the product has at least one demo tier.
        /// </summary>
        public async Task<bool> CzyProduktMaDemoAsync(int productId, CancellationToken cancellationToken = default)
        {
            try
            {
                // includeDemo must be true here, because the tiers overload asks for demo tiers
                // only when it is set.
                var tiery = await GetProductTiersAsync(productId, true, cancellationToken).ConfigureAwait(false);
                // Returns true as soon as one tier has IsDemoTier set; an empty list gives false.
                return System.Linq.Enumerable.Any(tiery, p => p.IsDemoTier);
            }
            catch (Exception ex) when (ex is ApiException || ex is HttpRequestException || ex is TaskCanceledException)
            {
                // HTTP failures, transport errors and cancellations all return false rather than
                // throwing, so cancelling the token also yields false; other exceptions, such as
                // JSON errors, still propagate.
                return false;
            }
        }

        /// <summary>
        /// Get the features offered for a server-resolved ProductId.
        /// </summary>
        public async Task<List<FeatureCatalogItem>> GetProductFeaturesAsync(int productId, CancellationToken cancellationToken)
        {
            // Features are read from a separate route under /api/v1/features/product/ rather than
            // under /api/v1/products.
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync($"/api/v1/features/product/{productId}", cancellationToken))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "FEATURES_NOT_FOUND",
                    $"Features for product {productId} not found", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<FeatureCatalogItem>>(content) ?? new List<FeatureCatalogItem>();
        }

        /// <summary>
        /// Get versions for a server-resolved ProductId.
        /// </summary>
        public async Task<List<VersionInfo>> GetProductVersionsAsync(int productId)
        {
            // Like GetProductAsync, this call takes no cancellation token.
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync($"/api/v1/products/{productId}/versions"))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "VERSIONS_NOT_FOUND",
                    $"Versions for product {productId} not found", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<VersionInfo>>(content) ?? new List<VersionInfo>();
        }

        /// <summary>
        /// Resolve a Program.Symbol to the server's ProductId.
        /// </summary>
        public async Task<int> GetProductIdBySymbolAsync(string programSymbol)
        {
            // A null symbol becomes an empty segment, and escaping keeps spaces or slashes from
            // changing the route, e.g. "A B/C" becomes "A%20B%2FC".
            var response = await ApiTransport.WrapAsync(() =>
                ApiClientFactory.GetPolicy().ExecuteAsync(
                    async () => await _httpClient.GetAsync($"/api/v1/products/by-symbol/{Uri.EscapeDataString(programSymbol ?? string.Empty)}"))).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "PRODUCT_NOT_FOUND",
                    $"Product not found for symbol: {programSymbol}", null);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var result = JsonConvert.DeserializeObject<ProductLookupResponse>(content)
                ?? throw new ApiException("INVALID_RESPONSE", "Invalid product lookup response");

            // Only ProductId is returned; a payload without productId leaves it at the int default
            // of 0.
            return result.ProductId;
        }
    }

    /// <summary>
    /// Shape of the by-symbol reply; Symbol and Name are filled in by deserialization but
    /// GetProductIdBySymbolAsync does not use them.
    /// </summary>
    public class ProductLookupResponse
    {
        public int ProductId { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
    }
}
