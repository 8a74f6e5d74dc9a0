using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt przedłużenia licencji. Token dostępu niesie wywołujący.
    /// </summary>
    public interface IRenewalApi
    {
        /// <summary>Tworzy sesję płatności przedłużenia dla podanej licencji.</summary>
        /// <param name="tryb">embedded, hosted lub portal.</param>
        /// <param name="priceType">
        /// Opcjonalny cennik przedłużenia; gdy nie podany, wybiera go serwer.
        /// </param>
        Task<EmbeddedRenewalSession> CreateSessionAsync(
            string accessToken,
            string licenseKey,
            string tryb = "hosted",
            CancellationToken cancellationToken = default,
            string priceType = null);

        /// <summary>Stan płatności przedłużenia.</summary>
        Task<RenewalStatus> GetStatusAsync(
            string accessToken,
            string sessionId,
            CancellationToken cancellationToken = default);
    }
}
