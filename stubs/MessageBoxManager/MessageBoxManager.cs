// Stand-in for MessageBoxManager, a helper that renames the buttons of MessageBox through a
// Win32 hook. There is no hook here: the captions are kept and MessageBox keeps its own.
namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        public static string Yes = "&Yes";
        public static string No = "&No";

        public static void Unregister() { }
    }
}
