/*
 * Event handlers for the main window of a video cutter and joiner. They restore and save two
 * options through the VB settings store, open videos from a dialog or by drag and drop, and drive
 * the Windows Media Player control. Cut ranges are kept as rows in lvPositions, with the start in
 * column 0 and the end in column 1, and GetSegmentArray turns them into Segment arrays for saving
 * or preview. OpenFile clears mFileLoaded, and the key handlers ignore input until
 * mPlayer_OpenStateChange reports the media open. Preview playback shares mPlaySegments,
 * mPlaySelIndex and mPlaySelected with Timer_Tick, which moves through the segments.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WMPLib;
using AxWMPLib;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Editor
{
	public partial class frmMain : System.Windows.Forms.Form
	{

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			string rs;

			// Only the exact strings "True" and "False" change a checkbox, and these are what
			// bool.ToString writes in frmMain_Closing. The empty default for a missing key leaves
			// the designer state.
			rs = Interaction.GetSetting("Movica", "Joining", "AutoDetect", "");
			if (rs == "True") {
				chkAuto.Checked = true;
			} else if (rs == "False") {
				chkAuto.Checked = false;
			}
			rs = Interaction.GetSetting("Movica", "Joining", "AutoDelete", "");
			if (rs == "True") {
				chkDel.Checked = true;
			} else if (rs == "False") {
				chkDel.Checked = false;
			}
			PanelFine.Height = 0;

			MPcontrols.Player = mPlayer;
			MPcontrols.Volume = mPlayer.settings.volume;
			// The startup check passes AutoCheck as true, so it stays quiet when nothing newer
			// exists or the version was ignored. A failure still shows the "Cannot check" box.
			CheckUpdate(true);
			mOpenFileExtender.DialogViewType = Editor.cOpenFileDialogExt.DialogViewTypes.Thumbnails;
		}

		private void frmMain_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
			Interaction.SaveSetting("Movica", "Joining", "AutoDetect", chkAuto.Checked.ToString());
			Interaction.SaveSetting("Movica", "Joining", "AutoDelete", chkDel.Checked.ToString());
		}

		/// <summary>
		/// The base handler runs first, and then the open-dialog extender sees every window
		/// message, so it can react while the dialog is showing.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			//let the base control process the message and handle
			//the highlighting of the menu item being browsed
			base.WndProc(ref m);
			mOpenFileExtender.WndProc(ref m);
		}

		/// <summary>
		/// On the Join tab this hands off to the multi-file path. Otherwise it opens one video, and
		/// the extender is switched on only while this dialog is open.
		/// </summary>
		private void mnuOpen_Click(System.Object sender, System.EventArgs e)
		{
			if (mainTabs.SelectedTab == tabJoin) {
				OpenFilesForJoining();
			} else {
				dlgOpenFile.Filter = "Video Files|*.wmv;*.asf;*.mpg;*.mpeg";
				dlgOpenFile.Multiselect = false;
				mOpenFileExtender.Enabled = true;
				if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK && Strings.Len(dlgOpenFile.FileName) > 0) {
					OpenFile(dlgOpenFile.FileName);
				}
				mOpenFileExtender.Enabled = false;
			}
		}

		/// <summary>
		/// mFileLoaded goes false so keyboard input is ignored until the player raises MediaOpen.
		/// The URL is set before CreateHandler, so the player loads the file even if no handler is
		/// created. In that case the trace and split options are left untouched.
		/// </summary>
		private void OpenFile(string Filename)
		{
			mFileLoaded = false;
			mInFile = Filename;
			mPlayer.URL = mInFile;
			System.IO.FileInfo FIn = new System.IO.FileInfo(mInFile);
			this.Text = "Movica - [" + FIn.Name + "]";
			tFile2Split.Text = Strings.Trim(FIn.Name);
			mainTabs.SelectedTab = tabPlayer;

			if (!CreateHandler(FIn.Extension)) {
				return;
			}
			ResetTrace();
			UpdateSplitOptions();
		}

		private void mnuInfo_Click(System.Object sender, System.EventArgs e)
		{
			if ((mHandler != null)) {
				mHandler.ShowInfo();
				mainTabs.SelectedTab = tabTrace;
			}
		}

		/// <summary>
		/// Rotates the trace log: any old EditLast.Trace is deleted, Edit.Trace is renamed to it,
		/// and a fresh Edit.Trace is opened with AutoFlush. The delete comes first because
		/// File.Move throws when the target exists. The writer is closed first so its file can be
		/// renamed. Any exception shows a message and returns false.
		/// </summary>
		private bool ResetTrace()
		{
			bool Result;
			try {
				mTrace.Close();
				mTrace = null;
				if (File.Exists(mPath + "EditLast.Trace")) {
					File.Delete(mPath + "EditLast.Trace");
				}
				if (File.Exists(mPath + "Edit.Trace")) {
					File.Move(mPath + "Edit.Trace", mPath + "EditLast.Trace");
				}
				mTrace = new System.IO.StreamWriter(mPath + "Edit.Trace");
				mTrace.AutoFlush = true;
				Result = true;
			} catch (Exception ex) {
				Interaction.MsgBox("Error with Trace file creation. Exiting" + "\r\n" + ex.Message);
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Shared by two menu items, and the sender picks the mode. mnuPlaySel previews the listed
		/// ranges, while the other item previews the gaps that would remain after deleting them.
		/// </summary>
		private void mnuPlaySel_Click(System.Object sender, System.EventArgs e)
		{
			if (lvPositions.Items.Count == 0) {
				return;
			}
			MenuItem Item = (MenuItem)sender;
			// This placeholder is replaced by the next assignment. Playback needs at least one
			// element, which the checks here provide.
			mPlaySegments = new Segment[1];
			if (Item == this.mnuPlaySel) {
				mPlaySegments = GetSegmentArray(AbstractMediaHandler.Mode.SaveSelected);
			} else {
				mPlaySegments = GetSegmentArray(AbstractMediaHandler.Mode.DeleteSelected);
			}
			// A guard that ends without playing when the segment array comes back with no
			// elements.
			if (mPlaySegments.Length == 0) {
				return;
			}
			PlaySelectedSegments();
		}

		/// <summary>
		/// Expects mPlaySegments to hold at least one segment. It seeks to the first start and
		/// plays, then Timer_Tick moves through the rest and stops after the last.
		/// </summary>
		private void PlaySelectedSegments()
		{
			mPlaySelected = true;
			mPlaySelIndex = 0;
			Timer.Enabled = true;
			mPlayer.Ctlcontrols.currentPosition = mPlaySegments[0].Start;
			mPlayer.Ctlcontrols.play();
		}

		private void mnuTestSeg_Click(System.Object sender, System.EventArgs e)
		{
			TestSegment();
		}

		/// <summary>
		/// Previews only the selected rows. Every selected row needs its end cell, because
		/// SubItems[1] is read unconditionally.
		/// </summary>
		private void TestSegment()
		{
			if (lvPositions.Items.Count == 0) {
				return;
			}
			int i;
			ListView.SelectedListViewItemCollection ListItems = lvPositions.SelectedItems;
			if (ListItems.Count == 0) {
				return;
			}
			mPlaySegments = new Segment[ListItems.Count];
			for (i = 0; i <= ListItems.Count - 1; i++) {
				mPlaySegments[i] = new Segment();
				mPlaySegments[i].Start = MinToSec(ListItems[i].Text);
				mPlaySegments[i].Finish = MinToSec(ListItems[i].SubItems[1].Text);
			}
			PlaySelectedSegments();
		}

		/// <summary>
		/// Polls the player position. Once it reaches the current segment's Finish, playback jumps
		/// to the next Start, or stops after the last one. UBound gives the last index, so with 3
		/// segments the index runs 0, 1, 2 and the stop happens at 2. Debugs shows whether the
		/// finish has been passed.
		/// </summary>
		private void Timer_Tick(System.Object sender, System.EventArgs e)
		{
			if (mPlaySelected) {
				Debugs.Text = Conversions.ToString((mPlayer.Ctlcontrols.currentPosition > mPlaySegments[mPlaySelIndex].Finish));
				if (mPlayer.Ctlcontrols.currentPosition >= mPlaySegments[mPlaySelIndex].Finish) {
					if (Information.UBound(mPlaySegments, 1) > mPlaySelIndex) {
						mPlaySelIndex += 1;
						mPlayer.Ctlcontrols.currentPosition = mPlaySegments[mPlaySelIndex].Start;
					} else {
						mPlayer.Ctlcontrols.stop();
						mPlaySelected = false;
						Timer.Enabled = false;
					}
				}
			}
		}

		private void mnuExit_Click(System.Object sender, System.EventArgs e)
		{
			if (Interaction.MsgBox("Are you sure you want to close the application?", MsgBoxStyle.Question | MsgBoxStyle.YesNo, "Exit ?") == MsgBoxResult.Yes) {
				this.Close();
			}
		}

		private void mnuSave_Click(System.Object sender, System.EventArgs e)
		{
			SaveOutput(AbstractMediaHandler.Mode.SaveSelected);
		}

		private void mnuSaveX_Click(System.Object sender, System.EventArgs e)
		{
			SaveOutput(AbstractMediaHandler.Mode.DeleteSelected);
		}

		/// <summary>
		/// Needs a handler and at least one row, and FinishTheList gives an open last row its end
		/// time. The indexer supplies the file type, with false giving the extension and true
		/// giving the description used in the filter.
		/// </summary>
		private void SaveOutput(AbstractMediaHandler.Mode Mode = AbstractMediaHandler.Mode.SaveSelected)
		{
			string OutFile;
			string Path;
			if (mHandler == null || !FinishTheList()) {
				return;
			}

			dlgSaveFile.InitialDirectory = dlgOpenFile.InitialDirectory;
			dlgSaveFile.DefaultExt = mHandler[false];
			dlgSaveFile.FileName = "";
			dlgSaveFile.Filter = mHandler[true] + " |*" + mHandler[false];
			if ((dlgSaveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)) {
				OutFile = dlgSaveFile.FileName;
				// The comparison is an exact, case-sensitive string match, so a path that differs
				// only in letter case is accepted.
				if (Operators.CompareString(OutFile, mHandler.InputFile, false) == 0) {
					Interaction.MsgBox("Output cannot be the same as the input file");
					return;
				}

				Path = AppDomain.CurrentDomain.BaseDirectory;

				if (Strings.Len(OutFile) > 0) {
					mainTabs.SelectedTab = tabTrace;
					statMain.Text = "Saving output...";
					try {

						// Mode shapes only this array. Save is always called with SaveSelected,
						// and in DeleteSelected mode the array holds the gaps between the listed
						// ranges.
						Segment[] SArray = GetSegmentArray(Mode);

						if (mHandler.Save(OutFile, SArray, AbstractMediaHandler.Mode.SaveSelected)) {
							UpdateRTF("Success !!\r\n\r\n", modMain.MessageType.Success);
							ShowProcessStat(modMain.MessageType.Success);
						} else {
							UpdateRTF("\r\nConversion Failed !!\r\n\r\n", modMain.MessageType.Failure);
							ShowProcessStat(modMain.MessageType.Failure);
						}
					} catch (Exception ex) {
						Interaction.MsgBox(ex.Message);
					}
					statMain.Text = "Done !";
				}
			}

			mTrace.Flush();
		}

		/// <summary>
		/// An empty list returns null. SaveSelected copies each row as it is, while DeleteSelected
		/// builds the complement over the whole media. Example with 60 s of media and rows 10–20
		/// and 30–40: the first start is above 0, so the array gets Count+1 = 3 slots and j = 0.
		/// The loop yields 0–10 and 20–30, and because the last end is not the duration, 40–60 is
		/// added.
		/// </summary>
		private Segment[] GetSegmentArray(AbstractMediaHandler.Mode Mode)
		{
			if (lvPositions.Items.Count == 0) {
				return default(Segment[]);
			}

			Segment[] SArray = new Segment[lvPositions.Items.Count];

			int i;
			switch (Mode) {
				case AbstractMediaHandler.Mode.DeleteSelected:
				// j is 1 when no leading gap exists, which shifts every gap down one slot so index
				// 0 is not left empty.
				int j = 1;
					if (MinToSec(lvPositions.Items[0].Text) > 0) {
						SArray = new Segment[lvPositions.Items.Count + 1];
						SArray[0] = new Segment();
						SArray[0].Start = 0;
						SArray[0].Finish = MinToSec(lvPositions.Items[0].Text);
					j = 0;
					}
					for (i = 1; i <= lvPositions.Items.Count - 1; i++) {
						SArray[i - j] = new Segment();
					SArray[i - j].Start = MinToSec(lvPositions.Items[i - 1].SubItems[1].Text);
						SArray[i - j].Finish = MinToSec(lvPositions.Items[i].Text);
					}
				// The last end is compared as text with the formatted, rounded duration, which is
				// how FinishTheList writes an end. Example with rows 0–10 and 30–60 on 60 s of
				// media: j = 1 and the loop gives 10–30. The end matches, so the array is trimmed
				// to Count−j = 1 element.
				if (Operators.CompareString(lvPositions.Items[i - 1].SubItems[1].Text, SecToMin(Math.Round(mPlayer.currentMedia.duration, 3)), false) == 0) {
						SArray = (Segment[])Utils.CopyArray(SArray, new Segment[lvPositions.Items.Count - j]);
					} else {
						SArray[i - j] = new Segment();
					SArray[i - j].Start = MinToSec(lvPositions.Items[i - 1].SubItems[1].Text);
						SArray[i - j].Finish = (Math.Round(mPlayer.currentMedia.duration, 3));
					}
					break;
				case AbstractMediaHandler.Mode.SaveSelected:
					for (i = 0; i <= lvPositions.Items.Count - 1; i++) {
						SArray[i] = new Segment();
						SArray[i].Start = MinToSec(lvPositions.Items[i].Text);
						SArray[i].Finish = MinToSec(lvPositions.Items[i].SubItems[1].Text);
					}
					break;
			}

			return SArray;
		}

		/// <summary>
		/// Closes the last row. If it has only a start, the rounded media duration is appended as
		/// its end, in the same SecToMin format as the other cells. The player is paused and the
		/// row is logged. A failed trace write triggers ResetTrace instead of an exception. It
		/// returns false only when the list is empty.
		/// </summary>
		private bool FinishTheList()
		{
			int Row = lvPositions.Items.Count - 1;
			if ((Row >= 0)) {
				if (lvPositions.Items[Row].SubItems.Count == 1) {
					string s = SecToMin(Math.Round(mPlayer.currentMedia.duration, 3));
					lvPositions.Items[Row].SubItems.Add(s);
				}

				mPlayer.Ctlcontrols.pause();
				try {
					mTrace.WriteLine(lvPositions.Items[Row].Text + ", " + lvPositions.Items[Row].SubItems[1].Text);
				} catch (Exception ex) {
					ResetTrace();
				}
				return true;
			}
			return false;
		}

		private void mnuHelp_Click(System.Object sender, System.EventArgs e)
		{
			ShowHelp();
		}

		public void ShowHelp()
		{
			Help.ShowHelp(this, "Movica.chm");
		}

		private void MenuItem6_Click(System.Object sender, System.EventArgs e)
		{
			frmAbout f = new frmAbout();
			f.ShowDialog();
			f = null;
		}

		private void mnuCheckUpdate_Click(System.Object sender, System.EventArgs e)
		{
			CheckUpdate(false);
		}

		private void CheckUpdate(bool AutoCheck = false)
		{
			XmlDocument myXmlDoc = new System.Xml.XmlDocument();
			try {
				XmlReaderSettings Settings = new XmlReaderSettings();
				Settings.DtdProcessing = DtdProcessing.Ignore;
				using (XmlReader Reader = XmlReader.Create(mPADLoc, Settings)) {
					myXmlDoc.Load(Reader);
				}
				string latest = myXmlDoc.SelectSingleNode("XML_DIZ_INFO/Program_Info/Program_Version").InnerText;
				if (Strings.Len(latest) > 0) {
					Version v = new System.Version(latest);
					Version currentver = new System.Version(System.Windows.Forms.Application.ProductVersion);
					// A silent check returns early if the user stored this exact version as
					// ignored, or if it is not newer. A manual check always shows the result
					// through frmAbout.
					if (AutoCheck) {
						string chk = Interaction.GetSetting("Movica", "Preferences", "VersionIgnored", "");
						if (Operators.CompareString(chk, latest, false) == 0) {
							return;
						}
						if (v.CompareTo(currentver) <= 0) {
							return;
						}
					}
					frmAbout f = new frmAbout();
					if (v.CompareTo(currentver) > 0) {
						f.UpdateAvailable("A newer version (" + latest + ") is available", latest);
					} else {
						f.UpdateAvailable("You have the latest version", "");
					}
					f = null;
				}
			} catch (Exception ex) {
				Interaction.MsgBox("Cannot check right now." + "\r\n" + 
					"Please try again later.");

			}
		}

		/// <summary>
		/// Dispatches on the toolbar button's name string, and names not listed here are ignored.
		/// cPlay toggles between play and pause, and cEnd pauses before seeking to the duration.
		/// </summary>
		private void Mpcontrols_ButtonPress(string Name)
		{
			string Button = Name;

			if (Button == "cStop") {
				mPlayer.Ctlcontrols.stop();
			} else if (Button == "cPlay") {
				if (mPlayer.playState == WMPPlayState.wmppsPlaying) {
					mPlayer.Ctlcontrols.pause();
				} else {
					mPlayer.Ctlcontrols.play();
				}

			} else if (Button == "cBegin") {
				mPlayer.Ctlcontrols.currentPosition = 0;
			} else if (Button == "cFRev") {
				ToggleFastReverse();
			} else if (Button == "cFFwd") {
				ToggleFastForward();
			} else if (Button == "cEnd") {
				mPlayer.Ctlcontrols.pause();
				mPlayer.Ctlcontrols.currentPosition = mPlayer.currentMedia.duration;
			} else if (Button == "cSelStrt") {
				StartSelection();
			} else if (Button == "cSelEnd") {
				EndSelection();
			} else if (Button == "cMute") {
				// Mute follows the button's pushed state, not a flip of the player's current
				// setting.
				if (MPcontrols.cMute.Pushed) {
					mPlayer.settings.mute = true;
				} else {
					mPlayer.settings.mute = false;
				}

			}
		}

		private void Mpcontrols_VolumeChanged(int Value)
		{
			mPlayer.settings.volume = Value;
		}

		private void Mpcontrols_SliderMoved(double Start)
		{
			mPlayer.Ctlcontrols.currentPosition = Start;
		}

		private void frmMain_DragEnter(System.Object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				e.Effect = DragDropEffects.Copy;
			} else {
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// A single dropped file is opened directly. isValidExtension throws for other types, so
		/// the catch is what reports them. With several files, the valid ones fill lvFiles: two or
		/// more switch to the Join tab, exactly one is opened, and none clears the list and sets
		/// the status text.
		/// </summary>
		private void frmMain_DragDrop(System.Object sender, System.Windows.Forms.DragEventArgs e)
		{
			Array a = (Array)e.Data.GetData(DataFormats.FileDrop);
			string sFile;
			if (a.GetLength(0) == 1) {
				sFile = Convert.ToString(a.GetValue(0));
				try {
					if (isValidExtension(sFile)) {
						OpenFile(sFile);
					}
				} catch (Exception ex) {
					Interaction.MsgBox(ex.Message, MsgBoxStyle.Exclamation, "Invalid file format");
				}
			} else {
				lvFiles.Items.Clear();
				int Count = 0;
				string ValidFile = null;
				int i;
				for (i = 0; i <= Information.UBound(a, 1); i++) {
					sFile = Convert.ToString(a.GetValue(i));
					try {
						if (isValidExtension(sFile) == true) {
							lvFiles.Items.Add(sFile);
							Count += 1;
							ValidFile = sFile;
						}
					} catch (Exception ex) {
						Interaction.MsgBox(ex.Message, MsgBoxStyle.Exclamation, "Invalid file format");
					}
				}
				if (Count > 1) {
					mainTabs.SelectedTab = tabJoin;
				} else if (Count == 1) {
					OpenFile(ValidFile);
				} else {
					lvFiles.Items.Clear();
					statMain.Text = "No files could be opened !";
				}
			}
		}

		/// <summary>
		/// The extension is lowercased first, so ".WMV" matches. The method returns true or throws
		/// ArgumentException with a message naming the allowed types, and never returns false.
		/// </summary>
		private bool isValidExtension(string Filename, string TestExt = ".mpg")
		{
			string ext;
			string[] ArrExt;
			int i;
			System.IO.FileInfo info = new System.IO.FileInfo(Filename);
			ext = Strings.LCase(info.Extension);
			ArrExt = Strings.Split(".mpg|.wmv|.asf|.mpeg", "|", -1, CompareMethod.Binary);
			for (i = 0; i <= Information.UBound(ArrExt, 1); i++) {
				if (Operators.CompareString(ext, ArrExt[i], false) == 0) {
					return true;
				}
			}
			throw new System.ArgumentException("Error in reading file " + 
				Filename + "\r\n" +
				"\r\n" + 
				"Files with extension '" + ext + "' are not supported" + 
				"\r\n" + 
				"Only .wmv, .asf, .mpg and .mpeg files are allowed");

		}

		/// <summary>
		/// Form-level key map, used when the form gets the key. Ctrl+Delete removes the last row,
		/// Ctrl+Left and Ctrl+Right seek 2 seconds, and Ctrl+Up and Ctrl+Down toggle fast forward
		/// and reverse. Plain Up and Down change volume by 5 only while playing, and the toolbar
		/// slider is updated to match.
		/// </summary>
		private void frmMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (!mFileLoaded) {
				return;
			}
			switch (e.KeyCode) {
				case Keys.Home:
				StartSelection();
					break;
				case Keys.End:
				EndSelection();
					break;
				case Keys.Delete:
				if (e.Control) {
					if (lvPositions.Items.Count == 0) {
						return;
					}
					lvPositions.Items.RemoveAt(lvPositions.Items.Count - 1);
					}
					break;
				case Keys.Space:
					if (mPlayer.playState != WMPPlayState.wmppsPaused) {
						mPlayer.Ctlcontrols.pause();
						mPlayer.Focus();
					} else {
						mPlayer.Ctlcontrols.play();
						mPlayer.Focus();
					}
					break;
				case Keys.Left:
					if (e.Control) {
						mPlayer.Ctlcontrols.currentPosition -= 2;
					}
					break;
				case Keys.Right:
					if (e.Control) {
						mPlayer.Ctlcontrols.currentPosition += 2;
					}
					break;
				case Keys.Up:
					if (e.Control) {
						ToggleFastForward();
					} else if (mPlayer.playState == WMPPlayState.wmppsPlaying) {
					mPlayer.settings.volume = mPlayer.settings.volume + 5;
						MPcontrols.Volume = mPlayer.settings.volume;
					}
					break;
				case Keys.Down:
					if (e.Control) {
						ToggleFastReverse();
					} else if (mPlayer.playState == WMPPlayState.wmppsPlaying) {
					mPlayer.settings.volume = mPlayer.settings.volume - 5;
						MPcontrols.Volume = mPlayer.settings.volume;
					}
					break;
			}
		}

		/// <summary>
		/// On MediaOpen, mFileLoaded is set before the synthetic Home key is sent to
		/// mPlayer_KeyUpEvent. That handler returns early while mFileLoaded is false, so in the
		/// other order no selection would start. The positions list is cleared and mItems reset to
		/// one slot. Frame adjustment is allowed only when the media reports a non-empty FrameRate.
		/// </summary>
		private void mPlayer_OpenStateChange(object sender, AxWMPLib._WMPOCXEvents_OpenStateChangeEvent e)
		{

			switch (mPlayer.openState) {
				case WMPOpenState.wmposMediaOpen:
					statMain.Text = "Media file opened";
					statDur.Text = SecToMin(mPlayer.currentMedia.duration);
					mPlayer.Focus();
					mFileLoaded = true;
					lvPositions.Items.Clear();
					mItems = new ListViewItem[1];
					AxWMPLib._WMPOCXEvents_KeyUpEvent Ev = new AxWMPLib._WMPOCXEvents_KeyUpEvent((short)Keys.Home, 0);
					mPlayer_KeyUpEvent(mPlayer, Ev);
					MPcontrols.SetToolbarMode(true);
					mFrameAdjPossible = Strings.Len(mPlayer.currentMedia.getItemInfo("FrameRate")) > 0;
					// Playback stops if the file was opened while another tab is showing.
					if (mainTabs.SelectedTab != tabPlayer) {
						mPlayer.Ctlcontrols.stop();
					}
					break;
				case WMPOpenState.wmposMediaChanging:
					statMain.Text = "Changing media file";
					MPcontrols.SetToolbarMode(false);
					break;
				// Any open state other than MediaOpen and MediaChanging also disables the toolbar.
				default:
					MPcontrols.SetToolbarMode(false);
					break;
			}
		}

		/// <summary>
		/// Mirrors frmMain_KeyUp for keys that reach the player control. Here nShiftState == 2
		/// stands for Ctrl held alone, the role e.Control plays in the form handler.
		/// </summary>
		private void mPlayer_KeyUpEvent(object sender, AxWMPLib._WMPOCXEvents_KeyUpEvent e)
		{
			if (!mFileLoaded) {
				return;
			}
			switch (e.nKeyCode) {
				case (int)System.Windows.Forms.Keys.Home:
				StartSelection();
					break;
				case (int)System.Windows.Forms.Keys.End:
				EndSelection();
					break;
				case (int)System.Windows.Forms.Keys.Delete:
				if (e.nShiftState == 2) {
					if (lvPositions.Items.Count == 0) {
						return;
					}
					lvPositions.Items.RemoveAt(lvPositions.Items.Count - 1);
					}
					break;
				case (int)System.Windows.Forms.Keys.Space:
					if (mPlayer.playState != WMPPlayState.wmppsPaused) {
						mPlayer.Ctlcontrols.pause();
					} else {
						mPlayer.Ctlcontrols.play();
					}
					break;
				case (int)System.Windows.Forms.Keys.Left:
					if (e.nShiftState == 2) {
						mPlayer.Ctlcontrols.currentPosition -= 2;
					}
					break;
				case (int)System.Windows.Forms.Keys.Right:
					if (e.nShiftState == 2) {
						mPlayer.Ctlcontrols.currentPosition += 2;
					}
					break;
				case (int)System.Windows.Forms.Keys.Up:
					if (e.nShiftState == 2) {
						ToggleFastForward();
					} else if (mPlayer.playState == WMPPlayState.wmppsPlaying) {
					mPlayer.settings.volume = mPlayer.settings.volume + 5;
						MPcontrols.Volume = mPlayer.settings.volume;
					}
					break;
				case (int)System.Windows.Forms.Keys.Down:
					if (e.nShiftState == 2) {
						ToggleFastReverse();
					} else if (mPlayer.playState == WMPPlayState.wmppsPlaying) {
					mPlayer.settings.volume = mPlayer.settings.volume - 5;
						MPcontrols.Volume = mPlayer.settings.volume;
					}
					break;
			}
		}

		/// <summary>
		/// When playback stops, fast-wind flags are cleared and the rate is reset to 1.
		/// FinishTheList then closes any open row, and focus moves to the list. Debugs shows the
		/// current rate on every state change.
		/// </summary>
		private void mPlayer_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
		{
			AxWindowsMediaPlayer p = mPlayer;
			if (p.playState == WMPPlayState.wmppsStopped) {
				mFFwd = false;
				mFRev = false;
				mPlayer.settings.rate = 1;
				FinishTheList();
				lvPositions.Select();
			}
			Debugs.Text = Conversions.ToString(p.settings.rate);
		}

		/// <summary>
		/// Reports the media error code in hexadecimal, with the source URL and the player's
		/// description.
		/// </summary>
		private void Player_MediaError(object sender, AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
		{
			string Message;
			WMPLib.IWMPMedia2 CM = (WMPLib.IWMPMedia2)e.pMediaObject;
			IWMPErrorItem Err = CM.Error;
			Message = Err.errorDescription;
			string Msg = "Error " + Err.errorCode.ToString("X") + " in " + CM.sourceURL + Microsoft.VisualBasic.Constants.vbCrLf + Message;
			MessageBox.Show(Msg, "Player Error");
		}



		/// <summary>
		/// Tab 0 shows the 140-pixel segment panel, and tabs 1–3 hide it. Tab 2 widens the file
		/// list's only column to the full list width, and tab 3 also pauses the player. Any other
		/// index changes nothing.
		/// </summary>
		private void mainTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (mainTabs.SelectedIndex) {
				case 0:
				panSegments.Width = 140;
					break;
				case 1:
				panSegments.Width = 0;
					break;
				case 2:
				panSegments.Width = 0;
				lvFiles.Columns[0].Width = lvFiles.Width;
					break;
				case 3:
					mPlayer.Ctlcontrols.pause();
				panSegments.Width = 0;
					break;
			}
		}
	}

}
