/*
 * Declares cancellable login, refresh and logout calls; login and refresh both return
 * SessionTokens.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>Endpointy logowania do licencji: email+hasło → token sesji + refresh.</summary>
public interface ISessionAuthApi
{
    Task<SessionTokens> LoginAsync(string email, string password, CancellationToken cancellationToken = default);
    Task<SessionTokens> RefreshAsync(string refreshToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Logout is keyed by a refresh token, not the email and password.
    /// </summary>
    Task LogoutAsync(string refreshToken, CancellationToken cancellationToken = default);
}
