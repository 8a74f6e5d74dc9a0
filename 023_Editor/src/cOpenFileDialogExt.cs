using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Editor
{
	/// <summary>
	/// Puts the common file dialog into the chosen view (Thumbnails for video files). The owner form hands
	/// every message to WndProc; while Enabled, the first idle message from a dialog sends the view command to
	/// the dialog's shell view. Windows only: elsewhere the dialogs have no shell view and nothing is done.
	/// </summary>
	public class cOpenFileDialogExt
	{
		public enum DialogViewTypes
		{
			Thumbnails = 0x702D
		}

		private const int WM_ENTERIDLE = 0x121;
		private const int WM_COMMAND = 0x111;
		private bool mEnabled;
		private bool mDone;
		public DialogViewTypes DialogViewType = DialogViewTypes.Thumbnails;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		public bool Enabled
		{
			get { return mEnabled; }
			set
			{
				mEnabled = value;
				mDone = false;
			}
		}

		public void WndProc(ref Message m)
		{
			if (!mEnabled || mDone || m.Msg != WM_ENTERIDLE || Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}
			IntPtr view = FindWindowEx(m.LParam, IntPtr.Zero, "SHELLDLL_DefView", null);
			if (view != IntPtr.Zero)
			{
				SendMessage(view, WM_COMMAND, (IntPtr)(int)DialogViewType, IntPtr.Zero);
				mDone = true;
			}
		}
	}
}
