/*
 * Drives the editor's main form the way a user would and checks the segment list, the player and
 * the files written. It simulates drops, key-ups, toolbar clicks and menu clicks, and calls
 * private members through reflection. Most tests start with Open, which drops a clip and pauses
 * the player at 0 so marks are taken at known positions. Rows and SetRows turn list rows into
 * "start-end" strings and back, so a whole list can be set or compared as one array. The form is
 * shared across tests, so each test sets the rows it needs itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WMPLib;
using Xunit;

namespace Editor.Tests
{
	public class ClipEditingTests
	{
		/// <summary>
		/// Runs the message loop in 10 ms steps so player events and timers can fire on the test
		/// thread. It returns silently on timeout, so the caller's asserts decide the result.
		/// </summary>
		private static void Pump(Func<bool> Done, int Ms = 5000)
		{
			Stopwatch w = Stopwatch.StartNew();
			while (!Done() && w.ElapsedMilliseconds < Ms)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		private static T Field<T>(frmMain Form, string Name)
		{
			// A wrong name makes GetField return null, and the call then throws
			// NullReferenceException.
			return (T)typeof(frmMain).GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}

		/// <summary>Drops the clip on the form, waits for the player to open it and pauses at the start.</summary>
		private static frmMain Open(string Clip)
		{
			frmMain form = Shared.Form;
			IDataObject data = new DataObject(DataFormats.FileDrop, new[] { Clip });
			// Calls the private drop handler directly, with a FileDrop data object that holds one
			// path.
			Shared.Call(form, "frmMain_DragDrop", form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			// Waits up to 5 s for the clip to start, then pauses and seeks to 0.
			Pump(() => form.mPlayer.playState == WMPPlayState.wmppsPlaying);
			form.mPlayer.Ctlcontrols.pause();
			form.mPlayer.Ctlcontrols.currentPosition = 0;
			return form;
		}

		private static void Key(frmMain Form, Keys Key)
		{
			// Raises KeyUp on the form itself; modifiers such as Control travel in the same Keys
			// value.
			typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { new KeyEventArgs(Key) });
		}

		private static void Mark(frmMain Form, double Seconds, Keys Key)
		{
			Form.mPlayer.Ctlcontrols.currentPosition = Seconds;
			ClipEditingTests.Key(Form, Key);
		}

		/// <summary>
		/// Joins each item's subitem texts with "-": a closed row gives "00:01.850-00:02.850", and
		/// an open row gives only its start, such as "0".
		/// </summary>
		private static string[] Rows(frmMain Form)
		{
			return Form.lvPositions.Items.Cast<ListViewItem>()
				.Select(i => string.Join("-", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		/// <summary>
		/// Each string must contain '-', because t[1] is read; a string without it throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static void SetRows(frmMain Form, params string[] Rows)
		{
			Form.lvPositions.Items.Clear();
			foreach (string r in Rows)
			{
				string[] t = r.Split('-');
				Form.lvPositions.Items.Add(t[0]).SubItems.Add(t[1]);
			}
		}

		private static void Clean(string Prefix)
		{
			// Removes files from earlier runs whose names start with Prefix, so the count later
			// sees only this run's pieces.
			foreach (string f in Directory.GetFiles(Shared.Dir, Prefix + "*"))
			{
				File.Delete(f);
			}
		}

		[Fact]
		public void OpenByDragDrop_LoadsClipWithAnOpenFirstRow()
		{
			string clip = Shared.Clip("a.mpg");
			frmMain form = Open(clip);

			Assert.Equal("Movica - [a.mpg]", form.Text);
			Assert.Equal("Media file opened", form.statMain.Text);
			// StartsWith because the duration text can carry more digits after the tenth.
			Assert.StartsWith("00:04.0", form.statDur.Text);
			// A fresh clip has one open row that starts at 0.
			Assert.Equal(new[] { "0" }, Rows(form));
			Assert.IsType<MPGhandler>(Field<AbstractMediaHandler>(form, "mHandler"));
			Assert.Equal("a_part.mpg", form.tSplitName.Text);
		}

		[Fact]
		public void MarkSegments_WithKeysAndTransportButtons()
		{
			frmMain form = Open(Shared.Clip("a.mpg"));

			Mark(form, 1.0, Keys.End);
			Mark(form, 2.0, Keys.Home);
			Mark(form, 1.0, Keys.End);                // before the row's start: ignored
			// Marks land 0.15 s before the player position: End at 1.0 closes row 0 at 0.850, and
			// Home at 2.0 opens a row at 1.850.
			Assert.Equal(new[] { "0-00:00.850", "00:01.850" }, Rows(form));

			form.mPlayer.Ctlcontrols.currentPosition = 3.0;
			Shared.Click(form.MPcontrols.tbControls, form.MPcontrols.cSelEnd);
			form.mPlayer.Ctlcontrols.currentPosition = 3.5;
			Shared.Click(form.MPcontrols.tbControls, form.MPcontrols.cSelStrt);
			// cSelEnd at 3.0 closes the open row at 2.850; cSelStrt at 3.5 opens a third row at
			// 3.350.
			Assert.Equal(new[] { "0-00:00.850", "00:01.850-00:02.850", "00:03.350" }, Rows(form));

			// Ctrl+Delete removes the last row, which here is the open one.
			Key(form, Keys.Control | Keys.Delete);
			Assert.Equal(new[] { "0-00:00.850", "00:01.850-00:02.850" }, Rows(form));

			// Stopping the player closes an open last row at the clip's end.
			Shared.Click(form.MPcontrols.tbControls, form.MPcontrols.cSelStrt);
			Shared.Click(form.MPcontrols.tbControls, form.MPcontrols.cPlay);
			Assert.Equal(WMPPlayState.wmppsPlaying, form.mPlayer.playState);
			Shared.Click(form.MPcontrols.tbControls, form.MPcontrols.cStop);
			// The position is still 3.5, so the row reopens at 3.350, and Stop closes it at about
			// the 4 s end.
			Assert.StartsWith("00:03.350-00:04.0", Rows(form)[2]);
		}

		[Fact]
		public void SegmentList_CopyPasteDeleteAndFineTuning()
		{
			frmMain form = Open(Shared.Clip("a.mpg"));
			SetRows(form, "00:01.000-00:02.000", "00:03.000-00:03.500");

			form.lvPositions.Items[0].Selected = true;
			Application.DoEvents();
			// Selecting a row seeks the player to its start and opens the fine-tuning panel to 32
			// pixels.
			Assert.Equal(1.0, form.mPlayer.Ctlcontrols.currentPosition, 3);
			Assert.Equal(32, form.PanelFine.Height);

			form.MenuItem9.PerformClick();             // copy
			form.MenuItem11.PerformClick();            // paste after the selected row
			Assert.Equal(new[] { "00:01.000-00:02.000", "00:01.000-00:02.000", "00:03.000-00:03.500" }, Rows(form));

			// Shift+Right moves the end mark of the fine tuner one step (of 60 over the row) further.
			Shared.Call(form, "lvPositions_KeyUp", form.lvPositions, new KeyEventArgs(Keys.Right | Keys.Shift));
			// The row spans 1 s, and 1/60 s is about 0.0167 s, so the end goes from 2.000 to
			// 2.017.
			Assert.Equal("00:01.000-00:02.017", Rows(form)[0]);

			// The frame buttons step an edge of the one selected row by the resolution slider's value.
			form.lvPositions.SelectedItems.Cast<ListViewItem>().ToList().ForEach(i => i.Selected = false);
			form.lvPositions.Items[0].Selected = true;
			form.FineResolution.Value = 0.25f;
			// With a 0.25 step, the start goes from 1.000 to 1.250 and the end from 2.017 to
			// 1.767.
			form.cStrtFrFwd.PerformClick();
			form.cEndFrRev.PerformClick();
			Assert.Equal("00:01.250-00:01.767", Rows(form)[0]);

			form.MenuItem10.PerformClick();            // delete
			// Removes the tuned copy, leaving the original row and the 3.000 row.
			Assert.Equal(new[] { "00:01.000-00:02.000", "00:03.000-00:03.500" }, Rows(form));

			// An unfinished row, with only its start, has nothing for the arrow keys to tune.
			form.lvPositions.Items.Add("00:03.800");
			form.lvPositions.SelectedItems.Cast<ListViewItem>().ToList().ForEach(i => i.Selected = false);
			form.lvPositions.Items[2].Selected = true;
			Shared.Call(form, "lvPositions_KeyUp", form.lvPositions, new KeyEventArgs(Keys.Left));
			// The row is unchanged: Left on a start-only row leaves its text as it was.
			Assert.Equal("00:03.800", Rows(form)[2]);
		}

		[Fact]
		public void OpenOfAnUnsupportedType_AfterAClip_StopsAfterTheBoxAndSaveAndBrowseDoNothing()
		{
			frmMain form = Shared.Form;
			form.mainTabs.SelectedTab = form.tabPlayer;
			string clip = Shared.Clip("a.mpg"), notes = Path.Combine(Shared.Dir, "notes.txt");
			File.WriteAllText(notes, "not a clip");
			// Types the clip's path into the open dialog, which the test needs so it can accept.
			Shared.ClosingBoxes(() => form.mnuOpen.PerformClick(), clip);
			Pump(() => form.mPlayer.playState == WMPPlayState.wmppsPlaying);
			Mark(form, 1.0, Keys.End);

			// DoEvents runs inside the counted work, so the player's error box is caught and
			// closed there too.
			int boxes = Shared.ClosingBoxes(() => { form.mnuOpen.PerformClick(); Application.DoEvents(); }, notes);

			Assert.Equal(2, boxes);                    // the player's error, then "Filetype not supported"
			// A failed open leaves no media handler.
			Assert.Null(Field<AbstractMediaHandler>(form, "mHandler"));
			// Save Selected (F7), Delete Selected (Shift+F7) and the Split tab's Browse show no save dialog.
			Assert.Equal(0, Shared.ClosingBoxes(() => { form.mnuSave.PerformClick(); form.mnuSaveX.PerformClick(); }));
			form.mainTabs.SelectedTab = form.tabSplit;
			Application.DoEvents();
			// Browse on the Split tab also opens no dialog while there is no handler.
			Assert.Equal(0, Shared.ClosingBoxes(() => form.cSplitBrw.PerformClick()));

			Shared.ClosingBoxes(() => form.mnuOpen.PerformClick(), clip);
			Pump(() => form.mPlayer.playState == WMPPlayState.wmppsPlaying);
			Assert.Equal("Movica - [a.mpg]", form.Text);
			Assert.IsType<MPGhandler>(Field<AbstractMediaHandler>(form, "mHandler"));
			// Reopening the clip restores the handler, and the mark made before the failed open is
			// gone.
			Assert.Equal(new[] { "0" }, Rows(form));
		}

		[Fact]
		public void SegmentMenu_BeforeAnyFileIsOpen_ShowsWithPasteGreyedOut()
		{
			// A second form, disposed at the end so it doesn't linger among the open forms.
			using (frmMain form = Shared.FormBeforeAnyOpen())
			{
				// Raises the menu's Popup through OnPopup without showing the menu on screen.
				typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form.SegMenu, new object[] { EventArgs.Empty });

				Assert.False(form.MenuItem11.Enabled);
			}
		}

		[Theory]
		[InlineData("a.mpg")]
		[InlineData("w.wmv")]
		public void SaveSelectedAndDeleteSelected_WriteTheKeptParts(string Name)
		{
			frmMain form = Open(Shared.Clip(Name));
			AbstractMediaHandler handler = Field<AbstractMediaHandler>(form, "mHandler");
			SetRows(form, "00:00.500-00:01.500", "00:02.000-00:03.000");
			// The indexer's result is used as the extension of both output files.
			string ext = handler[false];
			string kept = Path.Combine(Shared.Dir, "kept" + ext), rest = Path.Combine(Shared.Dir, "rest" + ext);

			// Closes any open last row; it returns true here, since both rows are complete.
			Assert.True((bool)Shared.Call(form, "FinishTheList"));
			Segment[] save = (Segment[])Shared.Call(form, "GetSegmentArray", AbstractMediaHandler.Mode.SaveSelected);
			Segment[] delete = (Segment[])Shared.Call(form, "GetSegmentArray", AbstractMediaHandler.Mode.DeleteSelected);

			Assert.True(handler.Save(kept, save));
			Assert.True(handler.Save(rest, delete));
			// Delete mode gives the complement of the rows: kept 0.5-1.5 and 2.0-3.0 leave 0-0.5,
			// 1.5-2.0 and 3.0 to the end.
			Assert.Equal(new[] { 0, 1.5, 3.0 }, delete.Select(s => s.Start));
			Assert.Equal(new[] { 0.5, 2.0, Math.Round(form.mPlayer.currentMedia.duration, 3) }, delete.Select(s => s.Finish));
			// Each output keeps about 2 s at 25 fps, about 50 frames; the range allows for cuts
			// that don't fall exactly on the asked times.
			Assert.InRange(Shared.Frames(kept), 40, 62);   // about 2 s of the 4 s (100 frames) each
			Assert.InRange(Shared.Frames(rest), 40, 62);
		}

		[Theory]
		[InlineData("a.mpg", "time", 3)]
		[InlineData("a.mpg", "pieces", 2)]
		[InlineData("a.mpg", "size", 2)]
		[InlineData("w.wmv", "time", 3)]
		[InlineData("w.wmv", "pieces", 2)]
		public void Split_WritesThePieces(string Name, string By, int Pieces)
		{
			frmMain form = Open(Shared.Clip(Name));
			Directory.SetCurrentDirectory(Shared.Dir);   // as the open dialog leaves it on Windows: mpgtx writes there
			Clean(Path.GetFileNameWithoutExtension(Name) + "_part");
			// Setting 0 first means the next assignment always changes the value, so ValueChanged
			// fires.
			form.numSec.Value = 0;
			form.numSec.Value = Pieces == 3 ? 2 : 1;     // 2 s of a 4 s clip ends in 2 whole pieces and a short one
			form.numPcs.Value = Pieces;
			form.radTime.Checked = By == "time";
			form.radPieces.Checked = By == "pieces";
			form.radSize.Checked = By == "size";
			// The size limit in KB is the file's share per piece plus 1; for example, a 300 KB
			// file in 2 pieces gives 151.
			form.cbSize.Text = ((new FileInfo(Shared.Clip(Name)).Length / 1024 / Pieces) + 1).ToString();

			Shared.Call(form, "cSplit_Click", form.cSplit, EventArgs.Empty);

			// Turns bare \n into \r\n and collapses \r\r, so every line ends in one \r\n whatever
			// the box stored.
			Assert.EndsWith("Success !\r\n", form.rtfTrace.Text.Replace("\n", "\r\n").Replace("\r\r", "\r"));
			// With three pieces by time, only two files are required.
			Assert.True(Directory.GetFiles(Shared.Dir, Path.GetFileNameWithoutExtension(Name) + "_part*").Length >= Math.Min(Pieces, 2));
		}

		[Theory]
		[InlineData("a.mpg")]
		[InlineData("w.wmv")]
		public void Split_ToANameChosenWithBrowse_WritesThePiecesThere(string Name)
		{
			frmMain form = Open(Shared.Clip(Name));
			// One folder per extension, such as browsed_mpg, emptied first so the final count sees
			// only this split's files.
			string dir = Directory.CreateDirectory(Path.Combine(Shared.Dir, "browsed_" + Path.GetExtension(Name).Substring(1))).FullName;
			foreach (string f in Directory.GetFiles(dir))
			{
				File.Delete(f);
			}
			form.mainTabs.SelectedTab = form.tabSplit;
			Application.DoEvents();
			form.numPcs.Value = 2;
			form.radPieces.Checked = true;

			// The save dialog gets the chosen path typed in, and the test checks that it lands in
			// the name box.
			Shared.ClosingBoxes(() => form.cSplitBrw.PerformClick(), Path.Combine(dir, "piece" + Path.GetExtension(Name)));
			Assert.Equal(Path.Combine(dir, "piece" + Path.GetExtension(Name)), form.tSplitName.Text);
			// The split itself must show no box.
			Assert.Equal(0, Shared.ClosingBoxes(() => Shared.Call(form, "cSplit_Click", form.cSplit, EventArgs.Empty)));

			Assert.EndsWith("Success !\r\n", form.rtfTrace.Text.Replace("\n", "\r\n").Replace("\r\r", "\r"));
			Assert.Equal(2, Directory.GetFiles(dir, "piece*").Length);
		}

		[Fact]
		public void PlaySelected_StepsThroughTheSegmentsThenStops()
		{
			frmMain form = Open(Shared.Clip("a.mpg"));
			SetRows(form, "00:00.500-00:01.000", "00:02.500-00:03.000");
			// lowest starts at 10, above any position in the 4 s clip, and highest starts at 0, so
			// the first sample while playing sets both.
			double lowest = 10, highest = 0;
			bool skipped = true;

			form.mnuPlaySel.PerformClick();
			Pump(() =>
			{
				double p = form.mPlayer.Ctlcontrols.currentPosition;
				if (form.mPlayer.playState == WMPPlayState.wmppsPlaying)
				{
					lowest = Math.Min(lowest, p);
					highest = Math.Max(highest, p);
					// Stays true only if every position sampled while playing lies outside 1.5 to
					// 2.5, inside the gap between the rows.
					skipped &= p < 1.5 || p >= 2.5;
				}
				// The loop ends when the private play-selected flag drops.
				return !Field<bool>(form, "mPlaySelected");
			}, 4000);

			Assert.False(Field<bool>(form, "mPlaySelected"));
			Assert.True(skipped);
			Assert.InRange(lowest, 0.5, 0.8);
			// Up to 3.6 allows the player to run a little past the last end, 3.0, before it stops.
			Assert.InRange(highest, 2.9, 3.6);
			Assert.NotEqual(WMPPlayState.wmppsPlaying, form.mPlayer.playState);

			// A row over the whole clip leaves no deleted part to play.
			SetRows(form, "0-" + Shared.Call(form, "SecToMin", Math.Round(form.mPlayer.currentMedia.duration, 3)));
			form.mnuPlayUns.PerformClick();
			Assert.False(Field<bool>(form, "mPlaySelected"));
		}

		[Fact]
		public void TestSegment_PlaysOnlyTheSelectedRow()
		{
			frmMain form = Open(Shared.Clip("a.mpg"));
			SetRows(form, "00:00.500-00:01.000", "00:02.500-00:03.000");
			form.lvPositions.Items[1].Selected = true;
			Application.DoEvents();
			double lowest = 10;

			form.mnuTestSeg.PerformClick();
			Pump(() =>
			{
				if (form.mPlayer.playState == WMPPlayState.wmppsPlaying)
				{
					lowest = Math.Min(lowest, form.mPlayer.Ctlcontrols.currentPosition);
				}
				return !Field<bool>(form, "mPlaySelected");
			}, 3000);

			Assert.False(Field<bool>(form, "mPlaySelected"));
			// Playback starts at row 1's start, 2.5, not at row 0.
			Assert.InRange(lowest, 2.5, 2.8);
		}

		[Fact]
		public void ReloadTrace_BringsBackTheLastClipsSegments()
		{
			string clip = Shared.Clip("a.mpg");
			frmMain form = Open(clip);
			Mark(form, 1.0, Keys.End);
			Mark(form, 2.0, Keys.Home);
			Mark(form, 3.0, Keys.End);
			// Closes the last row, so the saved trace holds rows 0-00:00.850, 00:01.850-00:02.850
			// and 00:02.850 onward.
			Shared.Call(form, "FinishTheList");
			string[] marked = Rows(form);

			Open(clip);                                  // a new opening starts a new trace, keeping the last one
			Assert.Equal(new[] { "0" }, Rows(form));
			// Loading the trace replaces the fresh "0" row with the rows marked before.
			form.mnuLoadTrace.PerformClick();

			Assert.Equal(marked, Rows(form));
		}
	}
}
