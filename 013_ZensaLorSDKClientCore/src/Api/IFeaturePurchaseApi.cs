/*
 * Declares the add-on purchase contract in three calls. The first reads an offer for a license.
 * The second opens a payment session for one feature code and price type in a chosen mode. The
 * third reads a session's status by id. Every call takes the access token as an argument.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt HTTP zakupu dodatku do licencji.
    /// </summary>
    public interface IFeaturePurchaseApi
    {
        System.Threading.Tasks.Task<FeatureOffer> GetOfferAsync(
            string accessToken,
            string licenseKey,
            System.Threading.CancellationToken cancellationToken = default);

        /// <param name="tryb">
        /// Tryb sesji płatności, np. hosted lub embedded.
        /// </param>
        System.Threading.Tasks.Task<FeatureSession> CreateSessionAsync(
            string accessToken,
            string licenseKey,
            string featureCode,
            string priceType,
            string tryb = "hosted",
            System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Keyed by session id alone, without the license key or feature code.
        /// </summary>
        System.Threading.Tasks.Task<FeatureStatus> GetStatusAsync(
            string accessToken,
            string sessionId,
            System.Threading.CancellationToken cancellationToken = default);
    }
}
