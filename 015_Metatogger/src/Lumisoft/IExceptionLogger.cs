/*
 * Contract for recording exceptions, with each call optionally flagging the exception as critical.
 */
using System;

namespace Lumisoft {
    public interface IExceptionLogger {
        void LogException(Exception exception, bool isCritical = false);
        void TraceException(Exception exception, bool isCritical = false);
    }
}
