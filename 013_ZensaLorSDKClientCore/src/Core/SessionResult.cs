/*
 * Holds the immutable outcome of a session operation and the data carried by a session-change
 * event. The constructor is private, so results come only from Ok, which sets Success to true and
 * leaves ErrorCode and ResponseBody null, or from Fail, which carries an error code, a message and
 * an optional response body.
 */
using System;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.SDK.Client.Core.Core
{
    public sealed class SessionResult
    {
        private SessionResult(bool success, string errorCode, string message, string responseBody = null)
        {
            Success = success;
            ErrorCode = errorCode;
            Message = message;
            ResponseBody = responseBody;
        }

        public bool Success { get; }
        public string ErrorCode { get; }
        public string Message { get; }
        public string ResponseBody { get; }

        public static SessionResult Ok(string message = "") => new SessionResult(true, null, message);
        public static SessionResult Fail(string errorCode, string message, string responseBody = null) =>
            new SessionResult(false, errorCode, message, responseBody);
    }

    /// <summary>
    /// Reason, sign-in state and email are set once in the constructor and only read afterwards.
    /// </summary>
    public sealed class SessionChangedEventArgs : EventArgs
    {
        public SessionChangedEventArgs(SessionChangeReason reason, bool isSignedIn, string email)
        {
            Reason = reason;
            IsSignedIn = isSignedIn;
            Email = email;
        }

        public SessionChangeReason Reason { get; }
        public bool IsSignedIn { get; }
        public string Email { get; }
    }
}
