/*
 * Declares read-only access to the product catalog, a product's tiers and a product's features;
 * none of the methods takes a token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt odczytu katalogu produktów, cenników i funkcji w SDK.
    /// </summary>
    public interface IProductCatalogApi
    {
        Task<List<ProductCatalogItem>> GetCatalogAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike GetCatalogAsync, the tier and feature methods require an explicit cancellation
        /// token.
        /// </summary>
        Task<List<Models.TierInfo>> GetProductTiersAsync(
            int productId,
            CancellationToken cancellationToken);

        Task<List<Models.TierInfo>> GetProductTiersAsync(
            int productId,
            bool includeDemo,
            CancellationToken cancellationToken);

        Task<List<FeatureCatalogItem>> GetProductFeaturesAsync(
            int productId,
            CancellationToken cancellationToken);
    }
}
