/*
 * Fetches product, catalog, tier, feature and version data over HTTP and maps each reply with
 * Newtonsoft.Json. Every request method builds a GET path under /api/v1 and runs the call through
 * ApiClientFactory.GetPolicy().ExecuteAsync inside ApiTransport.WrapAsync. A non-success status
 * becomes an ApiException that carries the status code and a per-endpoint error code. The three
 * GetProductTiersAsync overloads all funnel into the includeDemo form, and CzyProduktMaDemoAsync
 * builds on that form. List endpoints turn a null body into an empty list, while the single-object
 * lookups throw instead.
 */
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Serwis API do pobierania informacji o produktach
    /// </summary>
    public class ProductApiService : IProductCatalogApi
    {
        /// <summary>
        /// Injected client shared by all calls; every request path here is relative, so the client
        /// needs a BaseAddress.
        /// </summary>
        private readonly HttpClient _httpClient;

        public ProductApiService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Pobiera szczegółowe informacje o produkcie
        /// </summary>
        public async Task<ProductInfo> GetProductAsync(int productId)
        {
            // The request is built inside a lambda, so the policy starts the call itself rather
            // than receiving an already-running task.
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync($"/api/v1/products/{productId}")));

            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status, not just 404, is reported with the PRODUCT_NOT_FOUND
                // code; the real status code is kept in the exception.
                throw new ApiException((int)response.StatusCode, "PRODUCT_NOT_FOUND", $"Product {productId} not found");
            }

            var content = await response.Content.ReadAsStringAsync();
            // DeserializeObject returns null for a body of JSON null, which becomes
            // INVALID_RESPONSE here; malformed JSON makes Newtonsoft throw its own exception
            // instead.
            return JsonConvert.DeserializeObject<ProductInfo>(content)
                ?? throw new ApiException("INVALID_RESPONSE", "Invalid product response");
        }

        /// <summary>
        /// Pobiera katalog produktow bez id/secret.
        /// </summary>
        public async Task<List<ProductCatalogItem>> GetCatalogAsync(CancellationToken cancellationToken = default)
        {
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync("/api/v1/products", cancellationToken)));

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "CATALOG_NOT_AVAILABLE", "Product catalog is not available");
            }

            var content = await response.Content.ReadAsStringAsync();
            // A null body yields an empty list, so callers of the catalog never receive null.
            return JsonConvert.DeserializeObject<List<ProductCatalogItem>>(content)
                ?? new List<ProductCatalogItem>();
        }

        /// <summary>
        /// Passes CancellationToken.None; the next overload then fixes includeDemo to false.
        /// </summary>
        public Task<List<TierInfo>> GetProductTiersAsync(int productId)
        {
            return GetProductTiersAsync(productId, CancellationToken.None);
        }

        public Task<List<TierInfo>> GetProductTiersAsync(int productId, CancellationToken cancellationToken)
        {
            return GetProductTiersAsync(productId, includeDemo: false, cancellationToken);
        }

        /// <summary>
        /// Pobiera katalog tierow dla produktu bez product id/secret.
        /// </summary>
        public async Task<List<TierInfo>> GetProductTiersAsync(int productId, bool includeDemo, CancellationToken cancellationToken)
        {
            // Example: productId 7 with includeDemo true requests
            // /api/v1/products/7/tiers?includeDemo=true; with false the query is empty, giving
            // /api/v1/products/7/tiers.
            var query = includeDemo ? "?includeDemo=true" : string.Empty;
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync($"/api/v1/products/{productId}/tiers{query}", cancellationToken)));

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "TIERS_NOT_FOUND", $"Tiers for product {productId} not found");
            }

            var content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<List<TierInfo>>(content)
                ?? new List<TierInfo>();
        }

        /// <summary>
        /// Lekka wersja: zwraca tylko informację czy produkt ma tier demo.
        /// </summary>
        public async Task<bool> CzyProduktMaDemoAsync(int productId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Requests the tiers with includeDemo set to true, then reports whether any
                // returned tier has IsDemoTier set; an empty list gives false.
                var tiers = await GetProductTiersAsync(productId, includeDemo: true, cancellationToken);
                return tiers.Any(p => p.IsDemoTier);
            }
            catch (Exception ex) when (ex is ApiException || ex is HttpRequestException || ex is TaskCanceledException)
            {
                // API errors, transport failures and TaskCanceledException all collapse into
                // false, so a caller cannot tell "no demo tier" from "could not check"; other
                // exceptions, such as a JSON parse failure, still propagate.
                return false;
            }
        }

        /// <summary>
        /// Pobiera liste funkcji dla produktu
        /// </summary>
        public async Task<List<FeatureCatalogItem>> GetProductFeaturesAsync(int productId, CancellationToken cancellationToken)
        {
            // Features come from a separate route keyed by product,
            // /api/v1/features/product/{productId}, not from under /products.
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync($"/api/v1/features/product/{productId}", cancellationToken)));

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "FEATURES_NOT_FOUND", $"Features for product {productId} not found");
            }

            var content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<List<FeatureCatalogItem>>(content)
                ?? new List<FeatureCatalogItem>();
        }

        /// <summary>
        /// Pobiera katalog wersji produktu bez product id/secret.
        /// </summary>
        public async Task<List<VersionInfo>> GetProductVersionsAsync(int productId)
        {
            // Unlike the catalog, tier and feature calls, this request takes no cancellation
            // token.
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync($"/api/v1/products/{productId}/versions")));

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "VERSIONS_NOT_FOUND", $"Versions for product {productId} not found");
            }

            var content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<List<VersionInfo>>(content)
                ?? new List<VersionInfo>();
        }

        /// <summary>
        /// Endpoint zwraca ProductId dla programu po symbolu z CRM/WWW
        /// </summary>
        public async Task<int> GetProductIdBySymbolAsync(string programSymbol)
        {
            // The symbol becomes the last path segment, for example symbol ABC requests
            // /api/v1/products/by-symbol/ABC.
            var response = await ApiTransport.WrapAsync(() => ApiClientFactory.GetPolicy().ExecuteAsync(async () =>
                await _httpClient.GetAsync($"/api/v1/products/by-symbol/{programSymbol}")));

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException((int)response.StatusCode, "PRODUCT_NOT_FOUND",
                    $"Product not found for symbol: {programSymbol}");
            }
            var content = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<ProductLookupResponse>(content);
            // Only a null result throws INVALID_RESPONSE; a JSON object without productId still
            // deserializes and returns 0.
            return result?.ProductId ?? throw new ApiException("INVALID_RESPONSE", "Invalid product lookup response");
        }

    }

    /// <summary>
    /// Response z API dla lookup produktu po symbolu
    /// </summary>
    public class ProductLookupResponse
    {
        /// <summary>
        /// Non-nullable int, so it defaults to 0 when the response omits it.
        /// </summary>
        public int ProductId { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
    }
}
