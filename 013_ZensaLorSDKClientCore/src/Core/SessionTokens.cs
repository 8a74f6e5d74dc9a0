/*
 * Immutable record of one customer's sign-in session: id, email, access and refresh tokens, and
 * when each token expires.
 */
namespace ZensaLor.SDK.Client.Core.Core;

public sealed class SessionTokens
{
    public SessionTokens(
        int customerId,
        string email,
        string accessToken,
        string refreshToken,
        DateTime accessTokenExpiresAt,
        DateTime refreshTokenExpiresAt)
    {
        // No argument is checked, so null strings or already past expiry times are stored exactly
        // as given.
        CustomerId = customerId;
        Email = email;
        AccessToken = accessToken;
        RefreshToken = refreshToken;
        AccessTokenExpiresAt = accessTokenExpiresAt;
        RefreshTokenExpiresAt = refreshTokenExpiresAt;
    }

    public int CustomerId { get; }

    public string Email { get; }

    public string AccessToken { get; }

    public string RefreshToken { get; }

    public DateTime AccessTokenExpiresAt { get; }

    public DateTime RefreshTokenExpiresAt { get; }
}
