/*
 * Immutable outcome of a session operation, built only through Ok, which carries no error code or
 * body, or Fail, which needs an error code and may carry the server body. It comes with event data
 * saying why a session changed, whether someone is signed in and their email.
 */
namespace ZensaLor.SDK.Client.Core.Core;

public sealed class SessionResult
{
    private SessionResult(bool success, string? errorCode, string message, string? responseBody = null)
    {
        Success = success;
        ErrorCode = errorCode;
        Message = message;
        ResponseBody = responseBody;
    }

    public bool Success { get; }
    public string? ErrorCode { get; }
    public string? ResponseBody { get; }
    public string Message { get; }

    /// <summary>
    /// The message defaults to empty, so Ok never yields a null Message.
    /// </summary>
    public static SessionResult Ok(string message = "") => new(true, null, message, null);
    public static SessionResult Fail(string errorCode, string message, string? responseBody = null) => new(false, errorCode, message, responseBody);
}

public sealed class SessionChangedEventArgs : System.EventArgs
{
    public SessionChangedEventArgs(SessionChangeReason reason, bool isSignedIn, string? email)
    {
        Reason = reason;
        IsSignedIn = isSignedIn;
        Email = email;
    }

    public SessionChangeReason Reason { get; }
    public bool IsSignedIn { get; }
    public string? Email { get; }
}
