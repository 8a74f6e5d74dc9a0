using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Warstwa HTTP logowania, odświeżania i wylogowania sesji konta.
    /// </summary>
    public interface ISessionAuthApi
    {
        /// <summary>Loguje podane konto i zwraca parę tokenów z serwera.</summary>
        Task<SessionTokens> LoginAsync(string email, string password, CancellationToken cancellationToken = default);

        /// <summary>Wymienia refresh token na nową parę tokenów.</summary>
        Task<SessionTokens> RefreshAsync(string refreshToken, CancellationToken cancellationToken = default);

        /// <summary>Wylogowuje sesję powiązaną z refresh tokenem.</summary>
        Task LogoutAsync(string refreshToken, CancellationToken cancellationToken = default);
    }
}
