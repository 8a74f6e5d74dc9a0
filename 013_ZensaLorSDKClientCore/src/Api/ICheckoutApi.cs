using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt HTTP zakupu licencji przez sesję płatności.
    /// </summary>
    public interface ICheckoutApi
    {
        /// <summary>
        /// Unlike the top-up and feature contracts, the buyer is named by customerId in addition to
        /// the token.
        /// </summary>
        Task<CheckoutSession> CreateSessionAsync(
            string jwtToken,
            int customerId,
            int productId,
            int productTierId,
            string priceType,
            CancellationToken cancellationToken = default);
    }
}
