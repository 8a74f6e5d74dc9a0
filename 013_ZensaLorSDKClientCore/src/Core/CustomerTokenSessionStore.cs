/*
 * Bridges SessionTokens and CustomerTokenCache. Saving converts the absolute expiry times into
 * whole seconds remaining. Loading rebuilds SessionTokens from the cached record's absolute times,
 * and clearing delegates to the cache. A missing cache entry loads as null rather than throwing.
 */
using System;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Storage;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// <see cref="ISessionTokenStore"/> poprzez <see cref="CustomerTokenCache"/>.
    /// </summary>
    public sealed class CustomerTokenSessionStore : ISessionTokenStore
    {
        private readonly CustomerTokenCache _cache;

        public CustomerTokenSessionStore(CustomerTokenCache cache)
        {
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public Task SaveAsync(SessionTokens tokens, System.Threading.CancellationToken cancellationToken = default)
        {
            // Null tokens throw at once, before any clock read or cache write.
            if (tokens is null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            // Pamięć podręczna przyjmuje okresy ważności jako sekundy od chwili zapisu.
            var teraz = DateTime.UtcNow;
            // Clamped at zero, so an already expired token is saved with zero seconds rather than
            // a negative lifetime. The int cast drops fractions, so 59.9 seconds left is stored as
            // 59.
            var doWygasniecia = (int)Math.Max(0, (tokens.AccessTokenExpiresAt - teraz).TotalSeconds);
            var doWygasnieciaOdswiezania = (int)Math.Max(0, (tokens.RefreshTokenExpiresAt - teraz).TotalSeconds);

            return _cache.SaveTokensAsync(
                tokens.Email,
                tokens.CustomerId,
                tokens.AccessToken,
                tokens.RefreshToken,
                doWygasniecia,
                doWygasnieciaOdswiezania);
        }

        public async Task<SessionTokens?> LoadAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var surowe = await _cache.GetTokensAsync().ConfigureAwait(false);
            // Null means nothing is cached, and the caller gets null rather than an empty token
            // set.
            if (surowe is null)
            {
                return null;
            }

            return new SessionTokens(
                surowe.CustomerId,
                surowe.Email,
                surowe.AccessToken,
                surowe.RefreshToken,
                surowe.AccessTokenExpiresAt,
                surowe.RefreshTokenExpiresAt);
        }

        public Task ClearAsync(System.Threading.CancellationToken cancellationToken = default)
            => _cache.ClearTokensAsync();
    }
}
