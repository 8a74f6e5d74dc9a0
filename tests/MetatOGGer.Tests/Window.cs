/*
 * Provides the helpers for the MetatOGGer window tests. Window opens MainForm, reaches its private
 * fields and methods by reflection and answers every modal dialog from a timer. TempFolder makes
 * audio files with ffmpeg and a small SQLite album database, and Ui runs each test on one STA
 * thread. The assembly-wide CollectionBehavior turns off parallel runs, because the tests share
 * Settings.Default, Singleton and that thread. Tests create and dispose Window inside Ui.Run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetatOGGer.Tests
{
	/// <summary>
	/// Drives the main window as a user would: its handlers are called by name, and the message
	/// boxes it opens are answered and recorded.
	/// </summary>
	public sealed class Window : IDisposable
	{
		public readonly MainForm Form;
		/// <summary>
		/// Each modal dialog seen, as "type: title: text".
		/// </summary>
		public readonly List<string> Dialogs = new List<string>();
		/// <summary>
		/// The answer given to message boxes; other modal forms get OK.
		/// </summary>
		public DialogResult Answer = DialogResult.No;
		readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();

		public Window()
		{
			// Clears file processes left by an earlier window, since Singleton outlives it.
			Singleton.FileProcessList.Clear();
			Form = new MainForm();
			Form.Show();
			Pump();
			// The timer ticks through the message loop that a modal dialog runs, so it reaches the
			// dialog while the handler that opened it is still waiting; setting DialogResult ends
			// ShowDialog.
			closer.Interval = 50;
			closer.Tick += delegate {
				// OpenForms is copied first, so that forms closing during the loop do not change
				// the collection being walked.
				foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
					if (f != Form && f.Modal) {
						Dialogs.Add(f.GetType().Name + ": " + f.Text + ": " + Describe(f));
						f.DialogResult = f.GetType().Name.Contains("MessageBox") ? Answer : DialogResult.OK;
					}
			};
			closer.Start();
		}

		static string Describe(Form f)
		{
			// A message box keeps its text in a field of its own; a form in its controls.
			foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (fi.FieldType == typeof(string) && fi.GetValue(f) is string s && s.Length > 0 && s != f.Text)
					return s;
			// With no such field, the text is built from the controls, and each ListView item adds
			// its text, '=' and its second column.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (Control c in f.Controls) {
				sb.Append(c.Text).Append('|');
				if (c is ListView lv)
					foreach (ListViewItem i in lv.Items) sb.Append(i.Text).Append('=').Append(i.SubItems[1].Text).Append('|');
			}
			return sb.ToString();
		}

		public T Get<T>(string name)
		{
			// Reads a private field of MainForm by name.
			return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}

		public object Call(string method, params object[] args)
		{
			MethodInfo m = typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
			// A handler called with no arguments gets the form as sender and EventArgs.Empty.
			if (args.Length == 0 && m.GetParameters().Length == 2)
				args = new object[] { Form, EventArgs.Empty };
			try {
				return m.Invoke(Form, args);
			}
			catch (TargetInvocationException e) {
				// Rethrows the handler's own exception instead of the reflection wrapper, so tests
				// can assert on its type.
				throw e.InnerException;
			}
		}

		/// <summary>Clicks a tool button of the main bar.</summary>
		public void Click(string button)
		{
			// tsbApply has its own handler; every other tool button goes through
			// tsbChangeTab_Click with the button as sender.
			Call(button == "tsbApply" ? "tsbApply_Click" : "tsbChangeTab_Click", Get<ToolStripButton>(button), EventArgs.Empty);
			Pump();
		}

		public static void Pump()
		{
			// Five rounds of DoEvents 10 ms apart, about 50 ms in all.
			for (int i = 0; i < 5; i++) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void PumpUntil(Func<bool> done)
		{
			Stopwatch w = Stopwatch.StartNew();
			while (!done()) {
				// Fails the test after 20 seconds.
				Assert.True(w.Elapsed < TimeSpan.FromSeconds(20), "timed out");
				Pump();
			}
		}

		/// <summary>Types a pattern in a new row of a pattern grid and selects it.</summary>
		public void UsePattern(string grid, params object[] cells)
		{
			DataGridView g = Get<DataGridView>(grid);
			int row = g.Rows.Add(cells);
			// In the organize grid the pattern is the second cell, after the folder.
			g.CurrentCell = g[grid == "dataGridOrganize" ? 1 : 0, row];
		}

		public void Dispose()
		{
			closer.Stop();
			// Pending file changes are dropped before the form is disposed.
			foreach (FileProcess fp in Singleton.FileProcessList) fp.RejectChanges();
			Form.Dispose();
			Singleton.FileProcessList.Clear();
			Pump();
		}
	}

	static class Extensions
	{
		public static IEnumerable<Form> Cast(this FormCollection forms)
		{
			// FormCollection enumerates only as object, so this gives it a typed sequence.
			foreach (Form f in forms) yield return f;
		}
	}

	/// <summary>
	/// Files the tests make: audio by ffmpeg, an album database in SQLite.
	/// </summary>
	public sealed class TempFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "metatogger-" + Guid.NewGuid().ToString("N"));

		public TempFolder() { Directory.CreateDirectory(Path); }

		public void Dispose() { Directory.Delete(Path, true); }

		public string Audio(string relative, int seconds, string artist = null, string metadata = "")
		{
			string path = System.IO.Path.Combine(Path, relative);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			// .mp3 gets LAME and any other extension Vorbis; metadata is appended as given, so it
			// must begin with a space.
			string codec = path.EndsWith(".mp3") ? "-c:a libmp3lame" : "-c:a libvorbis";
			var psi = new ProcessStartInfo("ffmpeg", "-y -loglevel error -f lavfi -i sine=frequency=440:duration=" + seconds + " " + codec +
				(artist != null ? " -metadata artist=\"" + artist + "\"" : "") + metadata + " \"" + path + "\"") { UseShellExecute = false };
			using (Process p = Process.Start(psi)) {
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
			return path;
		}

		/// <summary>An album database as Database.cs reads it: two albums, one artist.</summary>
		public string AlbumDatabase()
		{
			string path = System.IO.Path.Combine(Path, "albums.db");
			using (var c = new SQLiteConnection("Data Source=" + path)) {
				c.Open();
				using (var cmd = c.CreateCommand()) {
					// The t_stat counts (2 albums, 3 tracks, 1 artist) match the rows inserted and
					// are what the statistics dialog shows.
					cmd.CommandText = @"
CREATE TABLE t_stat (c_name TEXT, c_stat INTEGER, c_date TEXT);
CREATE TABLE t_artist (c_id INTEGER PRIMARY KEY, c_name TEXT);
CREATE TABLE t_album (c_id INTEGER PRIMARY KEY, c_name TEXT, c_releasedate SMALLINT, c_artist INTEGER);
CREATE TABLE t_track (c_name TEXT, c_length INTEGER, c_tracknb TINYINT, c_album INTEGER);
INSERT INTO t_stat VALUES ('t_album', 2, '2008-05-01'), ('t_track', 3, '2008-05-01'), ('t_artist', 1, '2008-05-01');
INSERT INTO t_artist VALUES (1, 'The Testers');
INSERT INTO t_album VALUES (10, 'First Light', 1999, 1), (11, 'Second Wind', NULL, 1);
INSERT INTO t_track VALUES ('Opening', 2000, 1, 10), ('Closing', 4000, 2, 10), ('Alone', 3000, 1, 11);";
					cmd.ExecuteNonQuery();
				}
			}
			// Releases pooled connections so the file is not held open.
			SQLiteConnection.ClearAllPools();
			return path;
		}
	}
}

namespace MetatOGGer.Tests
{
	/// <summary>
	/// Every window of every test lives on this one thread, as WinForms under Mono wants.
	/// </summary>
	public static class Ui
	{
		/// <summary>
		/// Work queue drained by the single UI thread.
		/// </summary>
		static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

		static Ui()
		{
			// Background so it does not keep the process alive; STA as WinForms requires.
			Thread t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
		}

		public static void Run(Action test)
		{
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim()) {
				work.Add(() => {
					try { test(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				// Blocks the calling test until the action has ended on the UI thread.
				done.Wait();
			}
			// Rethrown with its original stack trace.
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}
	}
}
