/*
 * Decides whether an exception becomes a bug report and posts it as JSON to
 * BugReportUriDestination. LogException first runs IsPostableCore, which traces the exception and
 * applies fixed filters before the overridable IsPostable hook. Subclasses can add screenshot
 * bytes through TakeScreenshot. The batch methods group exceptions and report one per group.
 */
using Lumisoft.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Lumisoft.Diagnostics;

public abstract class ExceptionLoggerBase : IExceptionLogger
{
    public bool DisableCrashReporting { get; set; } = false;

    public Uri BugReportUriDestination { get; set; }

    public string SoftwareName { get; }

    protected ExceptionLoggerBase(Uri bugReportUriDestination, string softwareName)
    {
        BugReportUriDestination = bugReportUriDestination;
        SoftwareName = softwareName;
    }

    private bool IsPostableCore(Exception ex, bool isCritical)
    {
        // When the base cause is a MessageException, this returns before tracing, so the exception
        // is neither traced nor posted.
        if (ex.GetBaseException() is MessageException)
        {
            return false;
        }

        TraceException(ex, isCritical);

        // Posting needs Windows 10 or later; on other systems the exception is only traced.
        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 0, 0))
        {
            return false;
        }
        if (DisableCrashReporting)
        {
            return false;
        }

        return IsPostable(ex, isCritical);
    }

    /// <summary>
    /// Decides whether this exception should be posted as bug report to <see cref="BugReportUriDestination"/> Uri.
    /// </summary>
    protected virtual bool IsPostable(Exception ex, bool isCritical) => true;

    public void TraceException(Exception exception, bool isCritical = false)
    {
        TraceExceptionLogger.Trace(exception, isCritical);
    }

    public async void LogException(Exception exception, bool isCritical = false)
    {
        if (!IsPostableCore(exception, isCritical))
        {
            return;
        }

        try
        {
            var report = new BugReport(SoftwareName, exception, isCritical, TakeScreenshot());
            var task = HttpClientService.Instance.PostJsonAsync(BugReportUriDestination, report.AsJson(), true);
            // A critical report blocks the calling thread until the response arrives; a
            // non-critical one returns to the caller at the await.
            var response = isCritical
                ? task.GetAwaiter().GetResult()
                : await task.ConfigureAwait(false);
            _ = response.EnsureSuccessStatusCode();
        }
        catch (Exception x)
        {
            // Any failure while building or sending the report, including a non-success status, is
            // only traced and never rethrown.
            TraceException(x);
        }
    }

    public void LogExceptionsByType(IEnumerable<Exception> exceptions)
    {
        // For example, two exceptions wrapping IOException and one wrapping ArgumentException give
        // two non-critical reports.
        var types = exceptions.GroupBy(e => e.GetBaseException().GetType());
        foreach (var type in types)
        {
            LogException(type.First());
        }
    }

    public void LogExceptionsByMessage(IEnumerable<Exception> exceptions)
    {
        var messages = exceptions.GroupBy(e => e.GetBaseException().Message);
        foreach (var message in messages)
        {
            LogException(message.First());
        }
    }

    protected virtual byte[]? TakeScreenshot() => null;
}
