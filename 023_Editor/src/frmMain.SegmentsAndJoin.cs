/*
 * Manages a video editor form's join list, its list of cut segments, and the fine tuning of
 * segment boundaries against the media player. Toolbar buttons dispatch by tag string. The join
 * and info actions build a format handler from the first listed file's extension and pass it the
 * listed file names. Segment rows hold a start time and, once finished, a stop time as text;
 * StartSelection and EndSelection fill them from the player position. lvSelectionInit loads the
 * selected row into mSelStrt and mSelStop, which DoFineTunerChanges and DoFrameAdjustment then
 * scale and step. The mAllowListIndexChange flag gates the selection handler, and copied rows wait
 * in mItems until pasted.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Windows.Forms;

namespace Editor {
    public partial class frmMain : Form {

        // Methods
        private void ToolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
            // The button's Tag string picks the action; CompareString with false is a
            // case-sensitive binary match, and an unmatched tag does nothing.
            string Tag = (string) e.Button.Tag;
            if (Operators.CompareString(Tag, "Open", false) == 0) {
                this.OpenFilesForJoining();
            } else if (Operators.CompareString(Tag, "Join", false) == 0) {
                if (this.lvFiles.Items.Count == 0) {
                    return;
                }
                // The handler is chosen from the first listed file's extension only, and every
                // listed file is then passed to that same handler.
                FileInfo info = new FileInfo(this.lvFiles.Items[0].Text);
                if (!this.CreateHandler(info.Extension)) {
                    return;
                }
                this.dlgSaveFile.InitialDirectory = this.dlgOpenFile.InitialDirectory;
                // The false-indexed handler value is used as the extension, since it follows "*"
                // in the filter, and the true-indexed value is the filter's label.
                this.dlgSaveFile.DefaultExt = this.mHandler[false];
                this.dlgSaveFile.FileName = "";
                this.dlgSaveFile.Filter = this.mHandler[true] + " |*" + this.mHandler[false];
                if (this.dlgSaveFile.ShowDialog() == DialogResult.OK) {
                    string outFile;
                    string[] inFiles;
                    int i;
                    int lastFile;
                    int lastItem;
                    int mask;
                    outFile = this.dlgSaveFile.FileName;
                    ListView items = this.lvFiles;
                    // The list order, which Sort, Up and Dn change, is the order in which the
                    // files are joined.
                    inFiles = new string[(items.Items.Count - 1) + 1];
                    mask = 0;
                    lastItem = items.Items.Count - 1;
                    for (i = mask; i <= lastItem; i = checked(i + 1)) {
                        inFiles[i] = items.Items[i].Text;
                    }
                    this.statMain.Text = "Joining " + Conversions.ToString(items.Items.Count) + " files. Please wait...";
                    this.mainTabs.SelectedTab = this.tabTrace;
                    // Starts the handler's trace output on a fresh line of the trace box.
                    this.rtfTrace.SelectedText = "\r\n";
                    if (this.mHandler.Join(inFiles, outFile)) {
                        this.UpdateRTF("\r\nSuccess!!\r\n", modMain.MessageType.Success);
                        this.ShowProcessStat(modMain.MessageType.Success);
                        // Input files are recycled only after a successful join and only when the
                        // delete box is checked; TrashFile's result is not looked at.
                        if (this.chkDel.Checked) {
                            mask = 0;
                            lastFile = this.lvFiles.Items.Count - 1;
                            for (i = mask; i <= lastFile; i = checked(i + 1)) {
                                this.TrashFile(ref inFiles[i]);
                            }
                        }
                    } else {
                        this.UpdateRTF("\r\nJoining Failed !!\r\n", modMain.MessageType.Failure);
                        this.ShowProcessStat(modMain.MessageType.Failure);
                    }
                    this.statMain.Text = "Done!!";
                }
            } else if (Operators.CompareString(Tag, "Remove", false) == 0) {
                if (this.lvFiles.Items.Count == 0) {
                    return;
                }
                // Rows that are not selected stay; with no selection the list is unchanged.
                foreach (ListViewItem item in this.lvFiles.SelectedItems) {
                    this.lvFiles.Items.Remove(item);
                }
            } else if (Operators.CompareString(Tag, "Sort", false) == 0) {
                string[] names;
                int index;
                int lastItem;
                int firstItem;
                int firstName;
                int lastName;
                ListView sortItems = this.lvFiles;
                // With an empty list this array has length 0, UBound below returns -1 and nothing
                // is re-added.
                names = new string[(sortItems.Items.Count - 1) + 1];
                firstItem = 0;
                lastItem = sortItems.Items.Count - 1;
                for (index = firstItem; index <= lastItem; index = checked(index + 1)) {
                    names[index] = sortItems.Items[index].Text;
                }
                // Sorts full path strings as plain text, so "clip10" comes before "clip2". The
                // rows are rebuilt from the sorted names, which drops any selection.
                Array.Sort(names);
                sortItems.Items.Clear();
                firstName = 0;
                lastName = Information.UBound(names, 1);
                for (index = firstName; index <= lastName; index = checked(index + 1)) {
                    sortItems.Items.Add(names[index]);
                }
            } else if (Operators.CompareString(Tag, "Clear", false) == 0) {
                this.lvFiles.Items.Clear();
            } else if (Operators.CompareString(Tag, "Up", false) == 0) {
                if (this.lvFiles.Items.Count == 0) {
                    return;
                }
                if (this.lvFiles.SelectedItems.Count == 0) {
                    return;
                }
                // MoveItemsUp needs a selection, and it does nothing when the first row is among
                // the selected rows.
                this.MoveItemsUp(this.lvFiles);
            } else if (Operators.CompareString(Tag, "Dn", false) == 0) {
                if (this.lvFiles.Items.Count == 0) {
                    return;
                }
                if (this.lvFiles.SelectedItems.Count == 0) {
                    return;
                }
                this.MoveItemsDn(this.lvFiles);
            } else if (Operators.CompareString(Tag, "Info", false) == 0) {
                ListView lView = this.lvFiles;
                if (lView.Items.Count == 0) {
                    return;
                }
                // As with Join, the first file's extension picks the handler. ShowInfo gets the
                // selected names, or all names when nothing is selected.
                FileInfo info = new FileInfo(this.lvFiles.Items[0].Text);
                if (!this.CreateHandler(info.Extension)) {
                    return;
                }
                this.mainTabs.SelectedTab = this.tabTrace;
                this.mHandler.ShowInfo(this.GetSelectedFilenames());
            }
        }

        /// <summary>
        /// Switches the seven list-acting buttons on or off together.
        /// </summary>
        private void UpdateToolbar(bool Enable) {
            if (Enable) {
                this.cSort.Enabled = true;
                this.cRemove.Enabled = true;
                this.cClear.Enabled = true;
                this.cJoin.Enabled = true;
                this.cUp.Enabled = true;
                this.cDn.Enabled = true;
                this.cInfo.Enabled = true;
            } else {
                this.cSort.Enabled = false;
                this.cRemove.Enabled = false;
                this.cClear.Enabled = false;
                this.cJoin.Enabled = false;
                this.cUp.Enabled = false;
                this.cDn.Enabled = false;
                this.cInfo.Enabled = false;
            }
        }

        /// <summary>
        /// The dialog extender is enabled only while the open dialog is shown. Names are added with
        /// no check against rows already in the list.
        /// </summary>
        private void OpenFilesForJoining() {
            int i;
            string[] likeFiles;
            int lastName;
            int lastLike;
            int first;
            OpenFileDialog dlg = this.dlgOpenFile;
            dlg.Filter = "Video Files|*.wmv;*.asf;*.mpg;*.mpeg";
            dlg.Multiselect = true;
            this.mOpenFileExtender.Enabled = true;
            // Strings.Len treats a null name as length 0, so a cancelled or empty pick adds
            // nothing.
            if ((dlg.ShowDialog() == DialogResult.OK) && (Strings.Len(dlg.FileName) > 0)) {
                // When several files are picked, each one that exists is added in the dialog's
                // order and no look-alike search is done.
                if ((dlg.FileNames.Length) > 1) {
                    first = 0;
                    lastName = dlg.FileNames.GetUpperBound(0);
                    for (i = first; i <= lastName; i = checked(i + 1)) {
                        if (File.Exists(dlg.FileNames[i])) {
                            this.lvFiles.Items.Add(dlg.FileNames[i]);
                        }
                    }
                } else if (File.Exists(dlg.FileName)) {
                    this.lvFiles.Items.Add(dlg.FileName);
                    if (this.chkAuto.Checked) {
                        // Only a single picked file triggers the look-alike search, and only when
                        // the auto box is checked; found names go after the picked file.
                        likeFiles = this.FindLikeFiles(dlg.FileName);
                        if (likeFiles != null) {
                            first = 0;
                            lastLike = Information.UBound(likeFiles, 1);
                            for (i = first; i <= lastLike; i = checked(i + 1)) {
                                this.lvFiles.Items.Add(likeFiles[i]);
                            }
                        }
                    }
                }
            }
            this.mOpenFileExtender.Enabled = false;
        }

        /// <summary>
        /// Returns the selected rows' texts in selection order, or every row's text when nothing is
        /// selected; an empty list gives an empty array.
        /// </summary>
        private string[] GetSelectedFilenames() {
            string[] names;
            int i;
            int lastAll;
            int lastSelected;
            int firstAll;
            int firstSelected;
            ListView lView = this.lvFiles;
            if (lView.SelectedItems.Count == 0) {
                names = new string[(lView.Items.Count - 1) + 1];
                firstAll = 0;
                lastAll = Information.UBound(names, 1);
                for (i = firstAll; i <= lastAll; i = checked(i + 1)) {
                    names[i] = lView.Items[i].Text;
                }
            } else {
                names = new string[(lView.SelectedItems.Count - 1) + 1];
                firstSelected = 0;
                lastSelected = Information.UBound(names, 1);
                for (i = firstSelected; i <= lastSelected; i = checked(i + 1)) {
                    names[i] = lView.SelectedItems[i].Text;
                }
            }
            return names;
        }

        /// <summary>
        /// Returns other files in the same folder whose names start with the picked file's name
        /// minus its trailing digits and whose extension the picked file's format supports, or null
        /// when there are none.
        /// </summary>
        private string[] FindLikeFiles(string Filename) {
            int charCode;
            FileInfo info = new FileInfo(Filename);
            DirectoryInfo diL = info.Directory;
            int count = 0;
            bool digitFound = false;
            string[] likeFiles = null;
            string baseName = info.Name;
            // Cuts the extension off the file name, e.g. "clip12.mpg" becomes "clip12".
            baseName = baseName.Remove(checked(baseName.Length - info.Extension.Length), info.Extension.Length);
            // Walks backwards from the end: once a digit has been seen, the first non-digit marks
            // where the numeric suffix begins, and everything after it is cut off. Example:
            // "clip12" becomes "clip", so "clip*" matches "clip01", "clip13" and so on. If the
            // name has no trailing digits, or is all digits, the base name is left whole.
            for (int index = checked(baseName.Length - 1); index >= 0; index = checked(index - 1)) {
                charCode = Strings.Asc(baseName[index]);
                if ((charCode < 58) && (charCode > 47)) {
                    digitFound = true;
                }
                if (digitFound && ((charCode > 57) | (charCode < 48))) {
                    baseName = baseName.Remove(checked(index + 1), checked(baseName.Length - index - 1));
                    break;
                }
            }
            // The pattern also matches the picked file itself and files of other types; both are
            // filtered out below.
            FileInfo[] files = diL.GetFiles(baseName + "*");
            MediaTypes.Format format = this.mTypes.FindFormat(info.Extension);
            if (files.Length > 1) {
                // Sized one less than the matches, since the picked file is expected among them
                // and is skipped.
                likeFiles = new string[checked((files.Length - 2) + 1)];
                foreach (FileInfo file in files) {
                    // Skips the picked file by case-sensitive full-path match and keeps only
                    // extensions the picked file's format supports.
                    if ((StringType.StrCmp(file.FullName, Filename, false) != 0) && this.mTypes.ExtSupported(format, file.Extension)) {
                        likeFiles[count] = file.FullName;
                        count = checked(count + 1);
                    }
                }
            }
            if (count > 0) {
                // Trims the array to the number actually kept. Results come in the order GetFiles
                // returns them, without sorting.
                likeFiles = (string[])Utils.CopyArray(likeFiles, new string[checked((count - 1) + 1)]);
            } else {
                likeFiles = null;
            }
            return likeFiles;
        }

        /// <summary>
        /// The sender may be any list view; Delete, F11 and F12 act on that list, while the copy,
        /// paste and slider keys act only on lvPositions.
        /// </summary>
        private void lvPositions_KeyUp(object sender, KeyEventArgs e) {
            DoubleSliderEventArgs rightKeyArgs;
            DoubleSliderEventArgs leftKeyArgs;
            ListView view = (ListView)sender;
            if (view.Items.Count == 0) {
                return;
            }
            if (view.SelectedItems.Count == 0) {
                return;
            }
            // Re-enables the selection handler so key navigation reloads the selected segment; the
            // Left and Right branches turn it off again.
            this.mAllowListIndexChange = true;
            switch (e.KeyCode) {
                case Keys.Delete:
                    this.DeleteSelected(view);
                    break;

                case Keys.F11:
                    this.MoveItemsUp(view);
                    break;

                case Keys.F12:
                    this.MoveItemsDn(view);
                    break;

                case Keys.C:
                    if (e.Control && view == this.lvPositions) {
                        this.CopySelected();
                    }
                    break;

                case Keys.V:
                    if (e.Control && view == this.lvPositions) {
                        this.PasteSelected();
                    }
                    break;

                case Keys.Left:
                    if (e.Control || view != this.lvPositions) {
                        return;
                    }
                    // Keeps lvPositions_SelectedIndexChanged from calling lvSelectionInit and
                    // resetting the slider values that are set next.
                    this.mAllowListIndexChange = false;
                    leftKeyArgs = new DoubleSliderEventArgs();
                    // With Alt held, no slider moves and nothing is updated.
                    if (!e.Alt) {
                        if (e.Shift) {
                            leftKeyArgs.Slider = SelectedSlider.Right;
                            // Shift+Left pulls the right slider down by one but keeps it at least
                            // 2 above the left one; e.g. left 20, right 22 stays at 22.
                            this.FineTuner.RightValue = Math.Max(checked(this.FineTuner.RightValue - 1), checked(this.FineTuner.LeftValue + 2));
                        } else {
                            leftKeyArgs.Slider = SelectedSlider.Left;
                            // Plain Left moves the left slider down by one, stopping at 0.
                            this.FineTuner.LeftValue = Math.Max(checked(this.FineTuner.LeftValue - 1), 0);
                        }
                        leftKeyArgs.Left = this.FineTuner.LeftValue;
                        leftKeyArgs.Right = this.FineTuner.RightValue;
                        this.DoFineTunerChanges(leftKeyArgs);
                        this.FineTuner.Refresh();
                    }
                    break;

                case Keys.Right:
                    if (e.Control || view != this.lvPositions) {
                        return;
                    }
                    this.mAllowListIndexChange = false;
                    rightKeyArgs = new DoubleSliderEventArgs();
                    if (!e.Alt) {
                        if (e.Shift) {
                            rightKeyArgs.Slider = SelectedSlider.Right;
                            // Shift+Right moves the right slider up by one, stopping at 100.
                            this.FineTuner.RightValue = Math.Min(checked(this.FineTuner.RightValue + 1), 100);
                        } else {
                            rightKeyArgs.Slider = SelectedSlider.Left;
                            // Plain Right moves the left slider up by one while keeping it at
                            // least 2 below the right one.
                            this.FineTuner.LeftValue = Math.Min(checked(this.FineTuner.LeftValue + 1), checked(this.FineTuner.RightValue - 2));
                        }
                        rightKeyArgs.Left = this.FineTuner.LeftValue;
                        rightKeyArgs.Right = this.FineTuner.RightValue;
                        this.DoFineTunerChanges(rightKeyArgs);
                        this.FineTuner.Refresh();
                    }
                    break;
            }
        }

        /// <summary>
        /// Steps a segment's start or stop by FineResolution seconds and writes back the position
        /// the player actually lands on. Example: start 10.0 s, resolution 0.5, backward, gives
        /// about 9.5 s in the start column.
        /// </summary>
        private void DoFrameAdjustment(bool ChangeStart, bool Forward) {
            int direction;
            if (this.lvPositions.SelectedItems.Count != 1) {
                return;
            }
            if (Forward) {
                direction = 1;
            } else {
                direction = -1;
            }
            // Reloads mSelStrt and mSelStop from the row and resets the slider. For a row without
            // a stop it returns early and the previous values stay.
            this.lvSelectionInit();
            double currentPosition = ChangeStart ? this.mSelStrt : this.mSelStop;
            this.mPlayer.Ctlcontrols.currentPosition = currentPosition;
            this.mPlayer.Ctlcontrols.currentPosition += direction * this.FineResolution.Value;
            // Play then pause makes the player show the frame at the new position, which is read
            // back on the next line.
            this.mPlayer.Ctlcontrols.play();
            this.mPlayer.Ctlcontrols.pause();
            currentPosition = this.mPlayer.Ctlcontrols.currentPosition;
            ListViewItem item = this.lvPositions.SelectedItems[0];
            if (ChangeStart) {
                item.SubItems[0].Text = this.SecToMin(Math.Round(currentPosition, 3));
            } else {
                item.SubItems[1].Text = this.SecToMin(Math.Round(currentPosition, 3));
            }
        }

        /// <summary>
        /// Moves each block of adjacent selected rows up by one. It does not move the selected rows
        /// themselves: the unselected row just above each block is moved to just below it, so the
        /// selected rows keep their selection. Example: rows 2 and 3 selected gives Pos 4, and row
        /// 1 jumps to index 3, leaving the selection at 1 and 2. Blocks are handled from last to
        /// first because each jump only changes indices at or after the row above the block, so
        /// earlier indices stay valid.
        /// </summary>
        private void MoveItemsUp(ListView lvControl) {
            int selectedCount = lvControl.SelectedIndices.Count;
            // If the top row is selected, no block moves at all.
            if (lvControl.SelectedIndices.Contains(0)) {
                return;
            }
            int Pos = checked(lvControl.SelectedIndices[selectedCount - 1] + 1);
            for (int i = checked(lvControl.SelectedIndices.Count - 1); i >= 0; i = checked(i - 1)) {
                if (i > 0) {
                    // A gap before index i means a block starts there; after moving the row above
                    // it, Pos becomes one past the end of the previous block.
                    if (lvControl.SelectedIndices[i - 1] != checked(lvControl.SelectedIndices[i] - 1)) {
                        this.JumpItem(lvControl, lvControl.Items[checked(lvControl.SelectedIndices[i] - 1)], Pos);
                        Pos = checked(lvControl.SelectedIndices[i - 1] + 1);
                    }
                } else {
                    this.JumpItem(lvControl, lvControl.Items[checked(lvControl.SelectedIndices[i] - 1)], Pos);
                }
            }
        }

        /// <summary>
        /// Mirrors MoveItemsUp. For each block of adjacent selected rows, the unselected row just
        /// below is moved to the block's first index. Example: rows 1 and 2 selected and row 3
        /// jumps to index 1, leaving the selection at 2 and 3. Callers make sure something is
        /// selected, since SelectedIndices[0] is read.
        /// </summary>
        private void MoveItemsDn(ListView lvControl) {
            int lastIndex;
            int Pos;
            // If the bottom row is selected, no block moves.
            if (lvControl.SelectedIndices.Contains(checked(lvControl.Items.Count - 1))) {
                return;
            }

            Pos = lvControl.SelectedIndices[0];
            lastIndex = checked(lvControl.SelectedIndices.Count - 1);
            for (int i = 0; i <= lastIndex; i = checked(i + 1)) {
                if (i < lvControl.SelectedIndices.Count - 1) {
                    if (lvControl.SelectedIndices[i + 1] != lvControl.SelectedIndices[i] + 1) {
                        this.JumpItem(lvControl, lvControl.Items[checked(lvControl.SelectedIndices[i] + 1)], Pos);
                        Pos = lvControl.SelectedIndices[checked(i + 1)];
                    }
                } else {
                    this.JumpItem(lvControl, lvControl.Items[checked(lvControl.SelectedIndices[i] + 1)], Pos);
                }
            }

        }


        /// <summary>
        /// A single selected row loads its times and shows its start frame; any other selection
        /// hides the fine-tune panel by setting its height to 0.
        /// </summary>
        private void lvPositions_SelectedIndexChanged(object sender, EventArgs e) {
            if (!this.mAllowListIndexChange) {
                return;
            }
            if (this.lvPositions.SelectedItems.Count == 1) {
                this.lvSelectionInit();
                this.mPlayer.Ctlcontrols.currentPosition = this.mSelStrt;
                this.mPlayer.Ctlcontrols.play();
                this.mPlayer.Ctlcontrols.pause();
            } else {
                this.PanelFine.Height = 0;
            }
        }

        /// <summary>
        /// Needs at least one selected row. Only a row with a stop time is loaded, and the panel is
        /// then shown at height 0x20.
        /// </summary>
        private void lvSelectionInit() {
            ListViewItem item = this.lvPositions.SelectedItems[0];
            if ((item.SubItems.Count) == 1) {
                return;
            }
            this.mSelStrt = this.MinToSec(item.Text);
            this.mSelStop = this.MinToSec(item.SubItems[1].Text);
            this.PanelFine.Height = 0x20;
            // Slider values 20 and 80 mark the segment's own start and stop. If Maximum is 100,
            // the range in DoFineTunerChanges is 60, so these map to 0 % and 100 %, matching the
            // labels set here.
            this.FineTuner.LeftValue = 20;
            this.FineTuner.RightValue = 80;
            this.FineTuner.Refresh();
            this.statStrt.Text = "0 %";
            this.statEnd.Text = "100 %";
        }

        private void lvPositions_GotFocus(object sender, EventArgs e) {
            ListView lView = (ListView)sender;
            if ((lView.Items.Count) == 0) {
                return;
            }
            if ((lView.SelectedIndices.Count) == 0) {
                // Selecting the first row when the list gains focus with no selection lets keys
                // and menu items act right away.
                lView.Items[0].Selected = true;
            }
        }

        private void SegMenu_Popup(object sender, EventArgs e) {
            // Paste is offered only after a copy has stored a first row in mItems; copy and delete
            // need a selected row.
            if ((this.mItems[0]) == null) {
                this.MenuItem11.Enabled = false;
            } else {
                this.MenuItem11.Enabled = true;
            }
            if ((this.lvPositions.SelectedItems.Count) == 0) {
                this.MenuItem9.Enabled = false;
                this.MenuItem10.Enabled = false;
            } else {
                this.MenuItem9.Enabled = true;
                this.MenuItem10.Enabled = true;
            }
        }

        private void MenuItem9_Click(object sender, EventArgs e) {
            if ((this.lvPositions.SelectedItems.Count) == 0) {
                return;
            }
            this.CopySelected();
        }

        private void MenuItem10_Click(object sender, EventArgs e) {
            if ((this.lvPositions.SelectedItems.Count) == 0) {
                return;
            }
            this.DeleteSelected(this.lvPositions);
        }

        private void MenuItem11_Click(object sender, EventArgs e) {
            this.PasteSelected();
        }

        private void DeleteSelected(ListView lView) {
            foreach (ListViewItem item in lView.SelectedItems) {
                lView.Items.Remove(item);
            }
        }

        /// <summary>
        /// Stores references to the selected rows, not copies. Clones are made at paste time, so
        /// edits to a copied row before pasting show up in the pasted rows.
        /// </summary>
        private void CopySelected() {
            int i;
            int last;
            int mask;
            ListView lView = this.lvPositions;
            this.mItems = new ListViewItem[(lView.SelectedItems.Count - 1) + 1];
            mask = 0;
            last = lView.SelectedItems.Count - 1;
            for (i = mask; i <= last; i = checked(i + 1)) {
                this.mItems[i] = lView.SelectedItems[i];
            }
        }

        /// <summary>
        /// Inserts clones of the copied rows, in copied order, right after the first selected row,
        /// or after the last row when nothing is selected. Example: insertAfter 2 with two copied
        /// rows inserts at 3 and 4; on an empty list insertAfter is -1 and the rows go in from
        /// index 0.
        /// </summary>
        private void PasteSelected() {
            if ((this.mItems[0]) == null) {
                return;
            }
            ListView lView = this.lvPositions;
            int insertAfter;
            if ((lView.SelectedItems.Count) == 0) {
                insertAfter = lView.Items.Count - 1;
            } else {
                insertAfter = lView.SelectedItems[0].Index;
            }
            int first = 1;
            int length = this.mItems.Length;
            for (int i = first; i <= length; i = checked(i + 1)) {
                ListViewItem clone = (ListViewItem)this.mItems[checked(i - 1)].Clone();
                lView.Items.Insert(checked(insertAfter + i), clone);
            }
        }

        /// <summary>
        /// Play then pause refreshes the shown frame at the position the slider drag last set.
        /// </summary>
        private void FineTuner_MouseUp(object sender, MouseEventArgs e) {
            this.mPlayer.Ctlcontrols.play();
            this.mPlayer.Ctlcontrols.pause();
        }

        private void FineTuner_SliderChanged(object sender, DoubleSliderEventArgs e) {
            this.DoFineTunerChanges(e);
        }

        /// <summary>
        /// Maps the two slider values onto times, using a 20-unit margin at each end so the segment
        /// can be moved past its loaded bounds. Example with mSelStrt 10, mSelStop 16 and a range
        /// of 60: Left 10 gives left -10, start = 10 + (-10*6)/60 = 9.0 and -17 %; Right 90 gives
        /// right 70, stop 17.0 and 117 %. Start is kept at or above 0 and stop at or below the
        /// media duration, then the player seeks to the end being moved.
        /// </summary>
        private void DoFineTunerChanges(DoubleSliderEventArgs e) {
            double startPos;
            double stopPos;
            // An unfinished row has no stop time to tune.
            if (this.lvPositions.SelectedItems[0].SubItems.Count == 1) {
                return;
            }
            this.mPlayer.Ctlcontrols.pause();
            int left = checked(e.Left - 20);
            int right = checked(e.Right - 20);
            int range = checked(this.FineTuner.Maximum - 40);
            this.statPos.Text = Conversions.ToString(e.Left) + "/" + Conversions.ToString(e.Right);
            startPos = this.mSelStrt + ((left * (this.mSelStop - this.mSelStrt)) / range);
            startPos = Math.Max(startPos, 0.0);
            stopPos = this.mSelStrt + ((right * (this.mSelStop - this.mSelStrt)) / range);
            stopPos = Math.Min(this.mPlayer.currentMedia.duration, stopPos);
            this.statStrt.Text = Conversions.ToString(checked((int)Math.Round((100.0 * left) / range))) + " %";
            this.statEnd.Text = Conversions.ToString(checked((int)Math.Round((100.0 * right) / range))) + " %";
            // Both columns are rewritten, so the row takes the tuned times while mSelStrt and
            // mSelStop keep the loaded ones as the base for further moves.
            ListViewItem item = this.lvPositions.SelectedItems[0];
            item.SubItems[0].Text = this.SecToMin(Math.Round(startPos, 3));
            item.SubItems[1].Text = this.SecToMin(Math.Round(stopPos, 3));
            switch (e.Slider) {
                case SelectedSlider.Left:
                    this.mPlayer.Ctlcontrols.currentPosition = startPos;
                    return;

                case SelectedSlider.Right:
                    this.mPlayer.Ctlcontrols.currentPosition = stopPos;
                    return;
            }
        }

        /// <summary>
        /// The four frame buttons pick which end moves (start or stop) and the direction of a
        /// DoFrameAdjustment step.
        /// </summary>
        private void cStrtFrRev_Click(object sender, EventArgs e) {
            this.DoFrameAdjustment(true, false);
        }

        private void cStrtFrFwd_Click(object sender, EventArgs e) {
            this.DoFrameAdjustment(true, true);
        }

        private void cEndFrRev_Click(object sender, EventArgs e) {
            this.DoFrameAdjustment(false, false);
        }

        private void cEndFrFwd_Click(object sender, EventArgs e) {
            this.DoFrameAdjustment(false, true);
        }

        /// <summary>
        /// The clone is inserted before the original is removed, so Jump2Pos counts the original.
        /// When the original sits above Jump2Pos, the clone ends up at Jump2Pos - 1.
        /// </summary>
        private void JumpItem(ListView lvControl, ListViewItem Item, int Jump2Pos) {
            ListViewItem item = (ListViewItem)Item.Clone();
            lvControl.Items.Insert(Jump2Pos, item);
            lvControl.Items.Remove(Item);
        }

        /// <summary>
        /// Matches the lower-cased extension, so ".MPG" also selects the MPEG handler. Each success
        /// replaces mHandler with a new handler given this form and mInFile.
        /// </summary>
        private bool CreateHandler(string Extension) {
            string extLow = Strings.LCase(Extension);
            if ((0 == StringType.StrCmp(extLow, ".mpg", false)) || (0 == StringType.StrCmp(extLow, ".mpeg", false))) {
                frmMain owner = this;
                this.mHandler = new MPGhandler(ref owner, this.mInFile);
                return true;
            }
            if ((0 == StringType.StrCmp(extLow, ".wmv", false)) || (0 == StringType.StrCmp(extLow, ".asf", false))) {
                frmMain owner = this;
                this.mHandler = new ASFhandler(ref owner, this.mInFile);
                return true;
            }
            // An unsupported type clears the player's URL and mHandler, and the false result makes
            // callers stop.
            Interaction.MsgBox("Filetype not supported: " + Extension, MsgBoxStyle.OkOnly, null);
            this.mPlayer.URL = "";
            this.mHandler = null;
            return false;
        }

        private void mnuLoadTrace_Click(object sender, EventArgs e) {
            string line;
            // Reads the trace file from mPath and replaces all segment rows with its contents.
            StreamReader reader = new StreamReader(this.mPath + "EditLast.Trace");
            this.lvPositions.Items.Clear();
            do {
                line = reader.ReadLine();
                if (Strings.Len(line) > 0) {
                    // Each line is "start, stop", the form StartSelection writes; a line without
                    // ", " gives a row with only a start time.
                    string[] textArray = Strings.Split(line, ", ", -1, CompareMethod.Binary);
                    ListViewItem item = this.lvPositions.Items.Add(textArray[0]);
                    if ((textArray.Length) > 1) {
                        item.SubItems.Add(textArray[1]);
                    }
                }
            } while (line != null);
            reader.Close();
        }

        /// <summary>
        /// Turns seconds into a fraction of a day for an OLE date, then formats it. Example: 75.5
        /// gives "01:15.500", and 3725 gives "01:02:05.000".
        /// </summary>
        private string SecToMin(double Sec) {
            DateTime time = DateTime.FromOADate(Sec / 86400.0);
            if (Sec < 3600.0) {
                return time.ToString("mm:ss.fff");
            }
            return time.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// Reads "s", "m:s" or "h:m:s" by the number of colon-separated parts; Val reads the
        /// leading number of each part, e.g. "01:15.500" gives 75.5. Four or more parts return 0.
        /// </summary>
        private double MinToSec(string Min) {
            double result = new double();
            string[] parts = Strings.Split(Min, ":", -1, CompareMethod.Binary);
            switch (Information.UBound(parts, 1)) {
                case 0:
                    return Conversion.Val(parts[0]);

                case 1:
                    return (Conversion.Val(parts[0]) * 60.0) + Conversion.Val(parts[1]);

                case 2:
                    return (Conversion.Val(parts[0]) * 3600.0) + (Conversion.Val(parts[1]) * 60.0) + Conversion.Val(parts[2]);
            }
            return result;
        }

        private bool TrashFile(ref string sPath) {
            // A missing file is reported and skipped, returning true so the caller's loop goes on
            // to the next file.
            if (!File.Exists(sPath)) {
                Interaction.MsgBox("Could not find " + sPath + ".\r\nPlease verify the path.", MsgBoxStyle.OkOnly, null);
                return true;
            }
            SHFILEOPSTRUCT lpFileOp = new SHFILEOPSTRUCT();
            lpFileOp.wFunc = 3;
            // Ends the path with an extra null character, because the shell takes a list of names
            // closed by an empty entry.
            lpFileOp.pFrom = sPath + "\0";
            lpFileOp.pTo = "\0";
            lpFileOp.fFlags = 80;
            lpFileOp.lpszProgressTitle = "Sending " + sPath + " to the Recycle Bin";
            bool flag = default(bool);
            try {
                // Any exception from the shell call is shown in a message box instead of being
                // thrown.
                SHFileOperation(ref lpFileOp);
            } catch (Exception ex) {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
            return flag;
        }

        /// <summary>
        /// Cancels fast reverse, then toggles between double speed and normal speed and keeps
        /// playing; the button's pushed state follows mFFwd.
        /// </summary>
        private void ToggleFastForward() {
            this.mPlayer.Ctlcontrols.pause();
            this.mFRev = false;
            this.MPcontrols.cFRev.Pushed = false;
            if (this.mFFwd) {
                this.mFFwd = false;
                this.mPlayer.settings.rate = 1.0;
            } else {
                this.mFFwd = true;
                this.mPlayer.settings.rate = 2.0;
            }
            this.mPlayer.Ctlcontrols.play();
            this.MPcontrols.cFFwd.Pushed = this.mFFwd;
        }

        /// <summary>
        /// Cancels fast forward, then toggles between reverse playback at rate -2 and normal speed
        /// and keeps playing; the button's pushed state follows mFRev.
        /// </summary>
        private void ToggleFastReverse() {
            this.mPlayer.Ctlcontrols.pause();
            this.mFFwd = false;
            this.MPcontrols.cFFwd.Pushed = false;
            this.mPlayer.Ctlcontrols.pause();
            if (this.mFRev) {
                this.mFRev = false;
                this.mPlayer.settings.rate = 1.0;
            } else {
                this.mFRev = true;
                this.mPlayer.settings.rate = -2.0;
            }
            this.mPlayer.Ctlcontrols.play();
            this.MPcontrols.cFRev.Pushed = this.mFRev;
        }

        /// <summary>
        /// Marks a segment start 0.15 s before the player position, or "0" when the position is
        /// under 0.15. Example: position 12.3 gives "00:12.150".
        /// </summary>
        private void StartSelection() {
            ListViewItem item;
            double position = Math.Round(this.mPlayer.Ctlcontrols.currentPosition, 3);
            int index = this.lvPositions.Items.Count - 1;
            ListView lView = this.lvPositions;
            if (index < 0) {
                item = new ListViewItem();
                if (position < 0.15) {
                    item.Text = "0";
                } else {
                    item.Text = this.SecToMin(position - 0.15);
                }
                this.lvPositions.Items.Add(item);
            } else if (lView.Items[index].SubItems.Count > 1) {
                ListViewItem item2 = new ListViewItem();
                if (position < 0.15) {
                    item2.Text = "0";
                } else {
                    item2.Text = this.SecToMin(position - 0.15);
                }
                this.lvPositions.Items.Add(item2);
                this.mTrace.WriteLine(this.lvPositions.Items[index].Text + ", " + this.lvPositions.Items[index].SubItems[1].Text);
            } else if (position < 0.15) {
                lView.Items[index].Text = "0";
            } else {
                lView.Items[index].Text = this.SecToMin(position - 0.15);
            }
        }

        /// <summary>
        /// Sets the last row's stop to 0.15 s before the player position, adding the column or
        /// overwriting an existing stop. Example: start 00:12.150 at position 20.0 gives
        /// "00:19.850".
        /// </summary>
        private void EndSelection() {
            double position = Math.Round(this.mPlayer.Ctlcontrols.currentPosition, 3);
            int index = this.lvPositions.Items.Count - 1;
            if (index < 0) {
                return;
            }
            ListViewItem item = this.lvPositions.Items[index];
            // A stop at or before the row's start is ignored.
            if ((position - 0.15) <= this.MinToSec(item.Text)) {
                return;
            }
            if (item.SubItems.Count == 1) {
                item.SubItems.Add(this.SecToMin(position - 0.15));
                return;
            }
            item.SubItems[1].Text = this.SecToMin(position - 0.15);
        }

        /// <summary>
        /// Needs mHandler set by CreateHandler. Size splitting is offered only when the handler
        /// reports "SizeSplit" support, and the suggested split name comes from the handler with
        /// index 0.
        /// </summary>
        private void UpdateSplitOptions() {
            this.radSize.Enabled = this.mHandler.get_IsSupported("SizeSplit");
            this.cbSize.Enabled = this.radSize.Enabled;
            this.tSplitName.Text = this.mHandler.GetSplitName(this.tFile2Split.Text, 0);
            this.cSplitBrw.Enabled = true;
            this.cSplit.Enabled = true;
        }
    }


}
