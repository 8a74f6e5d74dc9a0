namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>Powód zmiany sesji logowania.</summary>
public enum SessionChangeReason
{
    /// <summary>
    /// Members are named by what changed the session, so listeners can tell a sign-in from a silent
    /// refresh.
    /// </summary>
    SignedIn,
    Restored,
    Refreshed,
    SignedOut,
    Expired
}
