using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt doładowania licencji (top-up). Token dostępu niesie wywołujący.
    /// </summary>
    public interface ITopupApi
    {
        /// <summary>Oferta doładowania funkcji dla podanej licencji.</summary>
        Task<TopupOffer> GetOfferAsync(
            string accessToken,
            string licenseKey,
            string featureCode,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Tworzy sesję płatności dla wybranej oferty. Zwrócona sesja niesie albo sekret klienta
        /// (embedded), albo adres płatności (pozostałe tryby).
        /// </summary>
        /// <param name="tryb">embedded, hosted lub portal.</param>
        Task<TopupSession> CreateSessionAsync(
            string accessToken,
            string licenseKey,
            string featureCode,
            int priceId,
            string tryb = "hosted",
            CancellationToken cancellationToken = default);

        /// <summary>Stan płatności doładowania.</summary>
        Task<TopupStatus> GetStatusAsync(
            string accessToken,
            string sessionId,
            CancellationToken cancellationToken = default);
    }
}
