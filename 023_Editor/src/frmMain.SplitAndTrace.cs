/*
 * Handles the Split tab and the trace pane of the main form. The Split button checks the inputs of
 * the selected mode (time span, piece count or KB size), switches to the trace tab and calls the
 * matching mHandler.Split overload, then reports the result in the trace and the status label.
 * Changes to the split controls recompute an estimated part size. Converter output arrives from
 * other threads through MessageRecd and is buffered per stream. Each buffer is written to the
 * trace in one coloured block when a null Text ends that stream.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Editor
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		private struct SHFILEOPSTRUCT
		{
			public int hwnd;
			public int wFunc;
			public string pFrom;
			public string pTo;
			public short fFlags;
			public bool fAnyOperationsAborted;
			public int hNameMappings;
			public string lpszProgressTitle;
		}

		#region Splitter
		// Splitter....
		private void cSplit_Click(object sender, EventArgs e)
		{
			if (!mFileLoaded)
			{
				return;
			}

			if (Strings.Len(Strings.Trim(tSplitName.Text)) == 0)
			{
				Interaction.MsgBox("Please specify name for split parts");
				return;
			}

			bool A = false;
			string Name = Strings.Trim(tSplitName.Text);

			// check values
			if (radTime.Checked)
			{ // time based
				// Hours, minutes and seconds become seconds, e.g. 0 h 2 min 30 s gives 150.
				double dblSpan = (double)(numHr.Value * 3600 + numMin.Value * 60 + numSec.Value);

				if (dblSpan > mPlayer.currentMedia.duration)
				{
					Interaction.MsgBox("Duration cannot be greater than media play time");
					return;
				}

				if (dblSpan <= 0)
				{
					Interaction.MsgBox("Duration should be at least 1 second !!");
					return;
				}
			}

			if (radPieces.Checked)
			{ // pieces
				if (numPcs.Value <= 1)
				{
					Interaction.MsgBox("Number of parts required should be more than 1");
					return;
				}
			}

			if (radSize.Checked)
			{ // size
				int iVal = (int)Math.Round(Conversion.Val(cbSize.Text));

				if (iVal <= 0)
				{
					Interaction.MsgBox("Please use non-zero numeric values");
					return;
				}

				AddToList(iVal);
			}

			// Every validation failure returns before this point, so the trace tab opens only for
			// an accepted request.
			mainTabs.SelectedTab = tabTrace;
			rtfTrace.SelectedText = "\r\n";
			statMain.Text = "Saving output...";

			// Run handler with appropriate parameters
			if (radTime.Checked)
			{ // time based
				// The span is computed again because the first copy is scoped to the validation
				// block.
				double dblSpan = (double)(numHr.Value * 3600 + numMin.Value * 60 + numSec.Value);
				A = mHandler.Split(Name, dblSpan, mPlayer.currentMedia.duration);
			}

			if (radPieces.Checked)
			{ // pieces
				A = mHandler.Split(Name, Convert.ToInt16(numPcs.Value), mPlayer.currentMedia.duration);
			}

			if (radSize.Checked)
			{ // size
				A = mHandler.Split(Name, (int)Math.Round(Conversion.Val(cbSize.Text)));
			}

			// A stays false if no mode radio is checked, and that is reported as failure.
			if (A)
			{
				UpdateRTF("\r\nSuccess !\r\n", modMain.MessageType.Success);
				ShowProcessStat(modMain.MessageType.Success);
			}
			else
			{
				UpdateRTF("\r\nFailure !\r\n", modMain.MessageType.Failure);
				ShowProcessStat(modMain.MessageType.Failure);
			}
			statMain.Text = "Done !";
		}

		private void AddToList(int Value)
		{
			// A size that is already listed is skipped; only a new size is added and refreshes the
			// estimate.
			foreach (object v in cbSize.Items)
			{
				if ((int)v == Value)
				{
					return;
				}
			}

			cbSize.Items.Add(Value);
			UpdateEstSize();
		}

		private void cSplitBrw_Click(object sender, EventArgs e)
		{
			if (mHandler == null)
			{
				return;
			}
			dlgSaveFile.InitialDirectory = dlgOpenFile.InitialDirectory;
			dlgSaveFile.DefaultExt = mHandler[false];
			dlgSaveFile.FileName = mHandler.GetSplitName(tFile2Split.Text, 0);
			dlgSaveFile.Filter = mHandler[true] + " |*" + mHandler[false];

			if (dlgSaveFile.ShowDialog() == DialogResult.OK)
			{
				tSplitName.Text = dlgSaveFile.FileName;
			}
		}

		private void numPick_Enter(object sender, EventArgs e)
		{
			Control Sender = (Control)sender;
			// Any sender other than numPcs selects time mode.
			if (Sender == numPcs)
			{
				radPieces.Checked = true;
			}
			else
			{
				radTime.Checked = true;
			}
		}

		private void cbSize_Enter(object sender, EventArgs e)
		{
			radSize.Checked = true;
		}

		private void radTime_CheckedChanged(object sender, EventArgs e)
		{
			UpdateEstSize();
		}

		private void UpdateEstSize()
		{

			if (mHandler == null)
			{
				return;
			}

			// The estimate needs the opened media's duration, so nothing is computed until the
			// player reports the media open.
			if (mPlayer.openState != WMPLib.WMPOpenState.wmposMediaOpen)
			{
				return;
			}

			double Est = 0.0;
			System.IO.FileInfo FI = new System.IO.FileInfo(mHandler.InputFile);
			long Actual = FI.Length;

			// Calculate....
			if (radTime.Checked)
			{ // time based
				double dblSpan = (double)(numHr.Value * 3600 + numMin.Value * 60 + numSec.Value);

				if (dblSpan > mPlayer.currentMedia.duration)
				{
					Est = Actual / 1024.0;
				}
				else
				{
					// The span's share of the play time is applied to the file size in KB: 60 s of
					// a 600 s, 52,428,800-byte file gives 0.1 × 51200 = 5120.
					Est = (dblSpan / mPlayer.currentMedia.duration) * (Actual / 1024.0);
				}
			}

			if (radPieces.Checked)
			{ // pieces
				// Zero pieces leaves the label unchanged instead of dividing by zero.
				if (numPcs.Value == 0)
				{
					return;
				}
				Est = Convert.ToDouble((new decimal(Actual) / numPcs.Value) / 1024);
			}

			if (radSize.Checked)
			{ // size
				if (Strings.Len(cbSize.Text) == 0)
				{
					Est = 0.0;
				}
				else
				{
					// A typed size larger than the whole file is capped at the file size.
					Est = Conversion.Val(cbSize.Text);
					if (Est > (Actual / 1024.0))
					{
						Est = Actual / 1024.0;
					}
				}
			}

			// Rounded to whole KB; with no mode checked this shows "0 kb".
			lSize.Text = Math.Round(Est).ToString() + " kb";
		}

		private void numHr_ValueChanged(object sender, EventArgs e)
		{
			UpdateEstSize();
		}

		private void cbSize_TextChanged(object sender, EventArgs e)
		{
			UpdateEstSize();
		}
		#endregion

		public void MessageRecd(object sender, AsyncOps.DataReceivedEventArgs e)
		{
			// Type "S" is standard output and anything else the error stream. A null Text flushes
			// that stream's buffer to the trace in one call, then empties the buffer.
			if (Operators.CompareString(e.Type, "S", false) == 0)
			{
				if (e.Text == null)
				{
					UpdateRTF(StrStd.ToString(), modMain.MessageType.AsUsual);
					StrStd.Length = 0;
				}
				else
				{
					BufferOutput(e.Text, false);
				}
			}
			else
			{
				if (e.Text == null)
				{
					UpdateRTF(StrErr.ToString(), modMain.MessageType.Failure);
					StrErr.Length = 0;
				}
				else
				{
					BufferOutput(e.Text, true);
				}
			}
		}

		// This is essential as adding to rtfTrace in each DataReceived event is too slow. GUI freezes !
		private void BufferOutput(string Text, bool Err) // Always called by events generated in other threads
		{
			if (Err)
			{
				// Each chunk is stored with a trailing CRLF, so the flushed block keeps one line
				// per message.
				StrErr.Append(Text + "\r\n");
			}
			else
			{
				StrStd.Append(Text + "\r\n");
			}
		}


		internal void UpdateRTF(string Text, modMain.MessageType Err)
		{
			// The lock serializes concurrent calls on this form.
			lock (this)
			{
				RichTextBox RT = rtfTrace;
				// Moving the caret to the end turns the insert into an append, and the colour set
				// next applies to the inserted text.
				RT.SelectionStart = RT.TextLength;

				switch (Err)
				{
					case modMain.MessageType.AsUsual:
						RT.SelectionColor = System.Drawing.Color.Black;
						break;
					case modMain.MessageType.Failure:
						RT.SelectionColor = System.Drawing.Color.Red;
						break;
					case modMain.MessageType.Success:
						RT.SelectionColor = System.Drawing.Color.Blue;
						break;
				}

				RT.SelectedText = Text;
				RT.SelectionLength = 0;

				RT.Refresh();
				RT = null;
			}
		}

		private void ShowProcessStat(modMain.MessageType Stat)
		{
			// Only Failure and Success change the label and picture; any other value leaves them
			// as they are.
			switch (Stat)
			{
				case modMain.MessageType.Failure:
					lMsgStat.Text = "Failed !!";
					lMsgStat.ForeColor = System.Drawing.Color.Red;
					picStat.Image = ImageList1.Images[13];
					break;
				case modMain.MessageType.Success:
					lMsgStat.Text = "Success !";
					lMsgStat.ForeColor = System.Drawing.Color.Blue;
					picStat.Image = ImageList1.Images[12];
					break;
			}
		}

		private void tbTrace_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Buttons are told apart by their Tag string; other tags do nothing.
			string S = (string)e.Button.Tag;

			switch (S)
			{
				case "Clear":
					// Clearing also removes any earlier "Estimated Duration:" text that
					// GetDuration searches for.
					rtfTrace.Clear();
					rtfTrace.SelectionColor = System.Drawing.Color.Black;
					break;
				case "Save":
					dlgSaveFile.InitialDirectory = dlgOpenFile.InitialDirectory;
					dlgSaveFile.DefaultExt = ".rtf";
					dlgSaveFile.FileName = "TraceOut.rtf";
					dlgSaveFile.Filter = "Trace Output |*.rtf";

					if (dlgSaveFile.ShowDialog() == DialogResult.OK)
					{
						try
						{
							// SaveFile writes RTF, so the trace colours are kept; a failure is
							// shown in a message box.
							rtfTrace.SaveFile(dlgSaveFile.FileName);
						}
						catch (Exception E)
						{
							Interaction.MsgBox(E.Message, MsgBoxStyle.OkOnly, "Error in saving");
						}
					}
					break;
			}
		}
	}

}
