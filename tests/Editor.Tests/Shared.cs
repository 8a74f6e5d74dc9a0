using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Editor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Editor.Tests
{
	/// <summary>
	/// One main form for the whole run (it keeps Edit.Trace open, as the program does), media made with
	/// ffmpeg in a temp folder, and a closer for the modal boxes the code shows.
	/// </summary>
	internal static class Shared
	{
		private static frmMain mForm;

		static Shared()
		{
			// The program finds its tools and Edit.Trace in BaseDirectory, which ends with a separator when the
			// program runs; the test host's domain gives the folder without one.
			string appBase = AppDomain.CurrentDomain.BaseDirectory;
			PropertyInfo setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic);
			if (!appBase.EndsWith("/") && setup != null)
			{
				((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase = appBase + "/";
			}
		}
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "EditorTests_" + Process.GetCurrentProcess().Id);

		public static frmMain Form
		{
			get
			{
				if (mForm == null)
				{
					Directory.CreateDirectory(Dir);
					mForm = new frmMain();
					// Shown as the program shows it; Load's update check finds no network and reports it in a box.
					ClosingBoxes(() => { mForm.Show(); Application.DoEvents(); });
				}
				mForm.rtfTrace.Clear();
				return mForm;
			}
		}

		/// <summary>A main form as the program starts, before any file is open. It keeps its Edit.Trace in a folder of
		/// its own, since the shared form holds the one in the application folder open.</summary>
		public static frmMain FormBeforeAnyOpen()
		{
			AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(AppDomain.CurrentDomain);
			string appBase = setup.ApplicationBase;
			setup.ApplicationBase = Directory.CreateDirectory(Path.Combine(Dir, "second")).FullName + "/";
			try
			{
				return new frmMain();
			}
			finally
			{
				setup.ApplicationBase = appBase;
			}
		}

		/// <summary>A 4 s, 25 fps MPEG-1 clip (or WMV2 when the name ends .wmv), made once per name. The MPEG clip
		/// has only key frames, so mpgtx can cut it near the asked times.</summary>
		public static string Clip(string Name, int Seconds = 4)
		{
			Directory.CreateDirectory(Dir);
			string path = Path.Combine(Dir, Name);
			if (!File.Exists(path))
			{
				string codecs = Name.EndsWith(".wmv") ? "-c:v wmv2 -c:a wmav2 -f asf" : "-c:v mpeg1video -g 1 -c:a mp2 -f mpeg";
				Run("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=" + Seconds + ":size=160x120:rate=25 -f lavfi -i sine=duration=" + Seconds +
					" " + codecs + " \"" + path + "\"");
			}
			return path;
		}

		public static double Duration(string Path)
		{
			string s = Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + Path + "\"");
			return double.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture);
		}

		public static int Frames(string Path)
		{
			string s = Run("ffprobe", "-v error -count_frames -select_streams v -show_entries stream=nb_read_frames -of csv=p=0 \"" + Path + "\"");
			return int.Parse(s.Trim());
		}

		public static string Run(string File, string Args)
		{
			ProcessStartInfo info = new ProcessStartInfo(File, Args) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process p = Process.Start(info))
			{
				string o = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return o;
			}
		}

		public static object Call(object Target, string Method, params object[] Args)
		{
			return Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(Target, Args);
		}

		/// <summary>Clicks a toolbar button the way the toolbar does (its ButtonClick event).</summary>
		public static void Click(ToolBar Bar, ToolBarButton Button)
		{
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(Bar, new object[] { new ToolBarButtonClickEventArgs(Button) });
		}

		/// <summary>Runs Work while closing every modal box that opens; returns how many were closed. Given a
		/// FileName, the first file dialog gets it typed in its name box and its Open or Save button pressed.</summary>
		public static int ClosingBoxes(Action Work, string FileName = null)
		{
			int closed = 0;
			using (Timer t = new Timer())
			{
				t.Interval = 200;
				t.Tick += (s, e) =>
				{
					// The last open box is the top one: a box opened from another's message loop must close first.
					System.Windows.Forms.Form f = Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault(o => o.Modal && o.Visible);
					ComboBox name = f == null ? null : f.Controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
					if (FileName != null && name != null)
					{
						name.Text = FileName;
						FileName = null;
						((Button)f.AcceptButton).PerformClick();
					}
					else if (f != null)
					{
						f.Close();
						closed++;
					}
				};
				t.Start();
				Work();
			}
			return closed;
		}
	}
}
