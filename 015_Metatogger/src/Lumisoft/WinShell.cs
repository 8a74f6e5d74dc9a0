/*
 * Drag-and-drop and clipboard helpers that turn selected failures into return values instead of
 * exceptions.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Lumisoft {
    public static class WinShell {
        public static string[] GetFilesDropped(IDataObject data) {
            try {
                // Returns null on COM or path-length failures while reading the dropped data; the
                // cast also yields null when the data holds no file list.
                return (string[])data.GetData(DataFormats.FileDrop);
            }
            catch (COMException) { }
            catch (PathTooLongException) { }
            return null;
        }

        public static bool TrySetClipboardText(string data) {
            try {
                Clipboard.SetData(DataFormats.Text, data);
                return true;
            }
            catch (COMException c) when (c.ErrorCode == -2147221040) {
                return false;
            }
        }
    }
}
