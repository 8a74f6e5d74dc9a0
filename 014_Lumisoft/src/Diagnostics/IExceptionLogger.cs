namespace Lumisoft.Diagnostics;

/// <summary>
/// Contract for reporting exceptions and tracing them.
/// </summary>
public interface IExceptionLogger
{
    /// <summary>Reports an exception.</summary>
    /// <param name="exception">The exception to report.</param>
    /// <param name="isCritical">True if this exception should be treated as critical.</param>
    public void LogException(Exception exception, bool isCritical = false);

    /// <summary>Records an exception for diagnostic tracing.</summary>
    /// <param name="exception">The exception to trace.</param>
    /// <param name="isCritical">True if this exception should be treated as critical.</param>
    public void TraceException(Exception exception, bool isCritical = false);
}
