/*
 * Exception logger for WPF applications that supplies the base class with a PNG screenshot of the
 * main window. The capture is marshalled to the application's dispatcher thread. It returns null
 * when there is no application, no main window, or the window has zero width or height.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Lumisoft.Diagnostics {
    public class WpfExceptionLogger(Uri bugReportUriDestination, string softwareName) : ExceptionLoggerBase(bugReportUriDestination, softwareName) {
        protected override byte[] TakeScreenshot() {
            if (Application.Current is null)
                return null;
            if (!Application.Current.Dispatcher.CheckAccess())
                return Application.Current.Dispatcher.Invoke<byte[]>(TakeScreenshot, DispatcherPriority.Normal);

            if (Application.Current.MainWindow is not UIElement v || v.RenderSize.Width == 0 || v.RenderSize.Height == 0)
                return null;

            // Renders at 96 DPI, so the bitmap's pixel size equals the window's RenderSize in
            // device-independent units, truncated to int.
            var rtb = new RenderTargetBitmap((int)v.RenderSize.Width, (int)v.RenderSize.Height, 96.0d, 96.0d, PixelFormats.Pbgra32);
            rtb.Render(v);

            using var ms = new MemoryStream();
            PngBitmapEncoder encoder = new();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            encoder.Save(ms);
            return ms.ToArray();
        }
    }
}
