/*
 * Reports exceptions by filtering them, capturing a PNG of the main window and posting a JSON bug
 * report to the configured URI. IsPostable decides whether LogException sends anything, and the
 * two batch methods collapse many exceptions into one report per group. TakeScreenshot moves
 * itself onto the UI dispatcher when called from another thread. Calls to LogDebug are compiled
 * only when DEBUG is defined.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

#endregion

namespace Lumisoft;

sealed class ExceptionLogger : IExceptionLogger
{
    #region Properties

    /// <summary>
    /// The default instance; its query string carries the lower-cased name of the executing
    /// assembly.
    /// </summary>
    public static ExceptionLogger Instance { get; set; } = new(new Uri($"https://www.vendor-software.example/webservices/post_events.php?software={Assembly.GetExecutingAssembly().GetName().Name!.ToLowerInvariant()}"));

    /// <summary>
    /// Gets or sets the application-wide reporting switch.
    /// </summary>
    public bool DisableCrashReporting { get; set; }

    /// <summary>
    /// Gets the destination to post crash reports to. To enable crash reporting, set to a valid URL.
    /// </summary>
    public Uri BugReportUriDestination { get; set; }

    #endregion

    #region Constructors

    public ExceptionLogger(Uri bugReportUriDestination)
    {
        BugReportUriDestination = bugReportUriDestination;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Exceptions whose base is a MessageException return before tracing, so they are neither
    /// traced nor posted; every other exception is traced even when it is not posted.
    /// </summary>
    bool IsPostable(Exception ex, bool isCritical)
    {
        if (ex.GetBaseException() is MessageException)
            return false;

        Trace.TraceError(ex.ToString());

        /* Reports are posted only on Windows 10 or later. */
        if (!OperatingSystem.IsWindowsVersionAtLeast(10))
            return false;

        if (DisableCrashReporting)
            return false;

        // Only non-critical disk-full and device I/O errors are dropped; a critical one with the
        // same cause is still posted.
        if (!isCritical)
        {
            /* Post only IOExceptions that are related to runtime environment. */
            if (ex is IOException ioex)
            {
                /* These may happen on LAN with accessing data on remote computers. No need to report them. */
                if (ioex.IsDiskFullException() || ioex.IsDeviceIOError())
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For a critical report the post blocks instead of awaiting, so the whole method runs
    /// synchronously and the report has been sent when the call returns; failures are traced and
    /// never reach the caller.
    /// </summary>
    public async void LogException(Exception exception, bool isCritical = false)
    {
        if (!IsPostable(exception, isCritical))
            return;

        try
        {
            var bugreport = new BugReport(exception, isCritical, TakeScreenshot());
            HttpResponseMessage response = isCritical
                ? HttpClientService.Instance.PostJsonAsync(BugReportUriDestination, bugreport.AsJson(), writeIndented: true).GetAwaiter().GetResult()
                : await HttpClientService.Instance.PostJsonAsync(BugReportUriDestination, bugreport.AsJson(), writeIndented: true).ConfigureAwait(false);

            // A non-success status throws here and ends up in the trace below.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception x)
        {
            Trace.TraceError($"{nameof(LogException)}: " + x.Message);
        }
    }

    public void LogExceptionsByType(IEnumerable<Exception> exceptions)
    {
        // Only the first exception per group is posted: three FileNotFoundExceptions and one
        // TimeoutException give two reports.
        foreach (var g in exceptions
            .GroupBy(e => e.GetBaseException().GetType()))
            LogException(g.First(), isCritical: false);
    }

    public void LogExceptionsByMessage(IEnumerable<Exception> exceptions)
    {
        foreach (var g in exceptions
            .GroupBy(e => e.GetBaseException().Message))
            LogException(g.First(), isCritical: false);
    }

    static byte[]? TakeScreenshot()
    {
        // Without a WPF application there is nothing to capture, so the report carries no
        // screenshot.
        if (Application.Current is null)
            return null;

        if (!Application.Current.Dispatcher.CheckAccess())
            return Application.Current.Dispatcher.Invoke<byte[]?>(TakeScreenshot, DispatcherPriority.Normal);

        var control = Application.Current.MainWindow;
        if (control is null || control.RenderSize.Width == 0 || control.RenderSize.Height == 0)
            return null;

        // Uses 96 DPI; the casts truncate, so a width of 800.6 renders 800 pixels.
        var bitmap = new RenderTargetBitmap((int)control.RenderSize.Width, (int)control.RenderSize.Height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(control);
        using var stream = new MemoryStream();

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        encoder.Save(stream);
        return stream.ToArray();
    }

    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    public static void LogDebug(Exception ex)
    {
        string errormessage = ex.ToString();
        // With a debugger attached it only beeps; otherwise it shows the text and copies it to the
        // clipboard.
        if (Debugger.IsAttached)
        {
            Console.Beep();
            return;
        }

        MessageBox.Show(errormessage);
        Clipboard.SetText(errormessage);
    }

    #endregion
}
