/*
 * Supplies one shared exception logger that posts reports to a fixed endpoint. It holds back only
 * non-critical IO errors that are flagged as device issues, and posts every other exception.
 */
using System;
using System.IO;
using Lumisoft.Diagnostics;
using Lumisoft.IO;

namespace Metatogger.Business;

internal sealed class ExceptionLogger : WpfExceptionLogger
{
    private ExceptionLogger(Uri bugReportUriDestination, string softwareName) : base(bugReportUriDestination, softwareName) { }

    protected override bool IsPostable(Exception ex, bool isCritical)
    {
        // A critical device-level IO failure is still posted.
        if (!isCritical && ex is IOException ioException && ioException.IsDeviceIssue())
            return false;

        return true;
    }

    public static ExceptionLogger Instance { get; } = new ExceptionLogger(new("https://api.softwareservices.example/post_events.php?software=metatogger"), AppConstant.SoftwareName);
}
