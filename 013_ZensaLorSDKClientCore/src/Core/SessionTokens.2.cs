namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>Tokeny sesji klienta wraz z terminami ich ważności.</summary>
    public sealed class SessionTokens
    {
        /// <summary>
        /// No argument is checked here, so null strings and any expiry dates pass through
        /// unchanged; callers that rely on non-empty tokens must check them themselves.
        /// </summary>
        public SessionTokens(int customerId, string email, string accessToken, string refreshToken, System.DateTime accessTokenExpiresAt, System.DateTime refreshTokenExpiresAt)
        {
            CustomerId = customerId;
            Email = email;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiresAt = accessTokenExpiresAt;
            // All values are set only here, so a changed token means building a new instance
            // rather than updating this one.
            RefreshTokenExpiresAt = refreshTokenExpiresAt;
        }

        /// <summary>Identyfikator klienta.</summary>
        public int CustomerId { get; }
        /// <summary>Email klienta.</summary>
        public string Email { get; }
        /// <summary>Token dostępu.</summary>
        public string AccessToken { get; }
        /// <summary>Token odświeżający.</summary>
        public string RefreshToken { get; }
        /// <summary>Termin wygaśnięcia tokenu dostępu.</summary>
        public System.DateTime AccessTokenExpiresAt { get; }
        /// <summary>Termin wygaśnięcia tokenu odświeżającego.</summary>
        public System.DateTime RefreshTokenExpiresAt { get; }
    }
}
