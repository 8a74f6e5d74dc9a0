/*
 * Adapts AuthApiService to ISessionAuthApi. Login and refresh await the service's LoginResponse
 * and convert it into SessionTokens with absolute UTC expiry times. Logout passes straight
 * through. The conversion stamps both expiries from one clock reading, so they share the same base
 * instant.
 */
using System;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// <see cref="ISessionAuthApi"/> poprzez <see cref="AuthApiService"/>: logowanie, odświeżenie i wylogowanie,
    /// z odpowiedzią serwera przełożoną na <see cref="SessionTokens"/>.
    /// </summary>
    public sealed class AuthApiSessionAdapter : ISessionAuthApi
    {
        private readonly AuthApiService _auth;

        public AuthApiSessionAdapter(AuthApiService auth)
        {
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        }

        public async Task<SessionTokens> LoginAsync(string email, string password, System.Threading.CancellationToken cancellationToken = default)
        {
            var odpowiedz = await _auth.LoginAsync(email, password, cancellationToken).ConfigureAwait(false);
            return Przetlumacz(odpowiedz);
        }

        public async Task<SessionTokens> RefreshAsync(string refreshToken, System.Threading.CancellationToken cancellationToken = default)
        {
            var odpowiedz = await _auth.RefreshTokenAsync(refreshToken, cancellationToken).ConfigureAwait(false);
            return Przetlumacz(odpowiedz);
        }

        /// <summary>
        /// Returns the service task directly without awaiting it, so its exceptions and
        /// cancellation reach the caller unchanged.
        /// </summary>
        public Task LogoutAsync(string refreshToken, System.Threading.CancellationToken cancellationToken = default)
            => _auth.LogoutAsync(refreshToken, cancellationToken);

        /// <summary>
        /// Turns relative lifetimes in seconds into absolute times. For example, ExpiresIn 3600
        /// read at 12:00 UTC gives an access expiry of 13:00. A RefreshExpiresIn of zero or less is
        /// treated as absent and falls back to 90 days from now.
        /// </summary>
        private static SessionTokens Przetlumacz(AuthApiService.LoginResponse odpowiedz)
        {
            var teraz = DateTime.UtcNow;
            return new SessionTokens(
                odpowiedz.CustomerId,
                odpowiedz.Email,
                odpowiedz.AccessToken,
                odpowiedz.RefreshToken,
                teraz.AddSeconds(odpowiedz.ExpiresIn),
                odpowiedz.RefreshExpiresIn > 0 ? teraz.AddSeconds(odpowiedz.RefreshExpiresIn) : teraz.Add(ZycieTokenuOdswiezajacego));
        }

        // Czas życia tokenu odświeżającego, gdy odpowiedź serwera go nie podaje.
        private static readonly TimeSpan ZycieTokenuOdswiezajacego = TimeSpan.FromDays(90);
    }
}
