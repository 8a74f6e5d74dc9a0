/*
 * Dispatches the toolbar Apply button to the action of the selected tab, imports and exports
 * patterns as text files, and inserts tag placeholders from link labels into the pattern grids of
 * the Auto and Rename tabs, by click or by right-button drag. Each of those tabs has a pair of
 * grids, and the invert button swaps which one of the pair is enabled. Link click, drag start and
 * drag-over all work on the enabled grid. The Organize grid takes its pattern in column 1, after a
 * root folder column; the other grids take it in column 0.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Media;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Data.SQLite;

using DirectShowLib;
using DirectShowLib.Dvd;
using AudioTag;
using VideoTag;
using ImageTag;

using MetatOGGer.Plugins;

namespace MetatOGGer {
	public partial class MainForm : System.Windows.Forms.Form {
		/// <summary>
		/// Runs the apply action of the selected tab; a tab not listed here does nothing.
		/// </summary>
		private void tsbApply_Click(object sender, System.EventArgs e) {
			if (tabControl1.SelectedTab == tabManual) ApplyManualTagging();
			else if (tabControl1.SelectedTab == tabAuto) ApplyTagFromFilename();
			else if (tabControl1.SelectedTab == tabClear) ApplyClearTags();
			else if (tabControl1.SelectedTab == tabData) ApplyTagFromDatabase();
			else if (tabControl1.SelectedTab == tabRename) ApplyRenameFilesFromTags();
		}
		#region TAG FROM EXPRESSSION

		/// <summary>
		/// Reads the whole chosen file as one string for DeserializePatterns; read or parse errors
		/// are shown in a message box and not rethrown.
		/// </summary>
		private void menuImportExpressions_Click(object sender, System.EventArgs e) {
			if (openImport.ShowDialog() == DialogResult.OK) {
				try {
					using (StreamReader sr = new StreamReader(openImport.FileName)) {
						this.DeserializePatterns(sr.ReadToEnd());
					}
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Writes the SerializePatterns text to the chosen file, reporting any write error in a
		/// message box.
		/// </summary>
		private void menuExportExpressions_Click(object sender, System.EventArgs e) {
			if (saveExport.ShowDialog() == DialogResult.OK) {
				try {
					using (StreamWriter sr = new StreamWriter(saveExport.FileName)) {
						sr.Write(this.SerializePatterns());
					}
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}			
		}

		#endregion
		
		#region GUI

		/// <summary>
		/// Left click inserts the label's text into the pattern cell of the enabled grid;
		/// right-button drags are started in lnkTag_MouseMove.
		/// </summary>
		private void lnkTag_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				// get values
				LinkLabel caller = ((LinkLabel)sender);
				// Chooses the enabled grid of the pair that belongs to the selected tab.
				DataGridView currentGrid = null;
				if (tabControl1.SelectedTab == tabAuto) currentGrid = dataGridTagFromFilename.Enabled ? dataGridTagFromFilename : dataGridTagFromPath;
				else if (tabControl1.SelectedTab == tabRename) currentGrid = dataGridRename.Enabled ? dataGridRename : dataGridOrganize;
				// dispatch event
				if (!((currentGrid.CurrentCell.ColumnIndex == 1 && currentGrid == dataGridOrganize) ||
					(currentGrid.CurrentCell.ColumnIndex == 0 && currentGrid != dataGridOrganize))) return;
				// last row check
				if (currentGrid.CurrentCell.RowIndex == (currentGrid.Rows.Count - 1)) {
					if (currentGrid == dataGridOrganize) {
						// Organize rows get the same defaults as
						// dataGridOrganize_DefaultValuesNeeded gives.
						currentGrid.Rows.Add(Path.GetPathRoot(Application.StartupPath), string.Empty, false);
						currentGrid.CurrentCell = currentGrid[1, currentGrid.Rows.Count - 2];
					} else {
						currentGrid.Rows.Add();
						currentGrid.CurrentCell = currentGrid[0, currentGrid.Rows.Count - 2];
					}
				}
				// BeginEdit(false) leaves the text unselected, so Paste inserts at the caret
				// instead of replacing the cell's text.
				currentGrid.BeginEdit(false);
				DataGridViewTextBoxEditingControl textBox = (DataGridViewTextBoxEditingControl)currentGrid.EditingControl;
				textBox.Paste(caller.Text);
			}
			
		}

		#region CLEAR TAG

		/// <summary>
		/// Shared by all four radio buttons: only the text box for the chosen clear mode is
		/// enabled.
		/// </summary>
		private void rbClear_CheckedChanged(object sender, EventArgs e) {
			if (rbClearNone.Checked || rbClearAll.Checked) {
				txtClearThis.Enabled = txtClearExcept.Enabled = false;
			} else if (rbClearThis.Checked) {
				txtClearThis.Enabled = true;
				txtClearExcept.Enabled = false;
			} else if (rbClearExcept.Checked) {
				txtClearThis.Enabled = false;
				txtClearExcept.Enabled = true;
			}
		}
		#endregion

		#region GUI DRAG DROP GRID

		/// <summary>
		/// Pastes the dropped text at the caret that dataGrid_DragOver placed in the open editor.
		/// </summary>
		private void dataGrid_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			DataGridView caller = (DataGridView)sender;
			DataGridViewTextBoxEditingControl textBox = (DataGridViewTextBoxEditingControl)caller.EditingControl;
			textBox.Paste((string)e.Data.GetData(DataFormats.Text));
		}

		private void dataGrid_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			DataGridView caller = (DataGridView)sender;
			// Drag events give screen coordinates; they are turned into grid client coordinates
			// for the hit test and later into text box coordinates for the caret.
			Point s = new Point(e.X, e.Y);	// Screen coordinates
			Point c = caller.PointToClient(s);	// Client coordinates
			DataGridView.HitTestInfo info = caller.HitTest(c.X, c.Y);
			if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text)) {
				// Only the pattern column accepts drops, and RowIndex -1 (the header) is rejected.
				if ((info.ColumnIndex == 0 && caller != dataGridOrganize) || (info.ColumnIndex == 1 && caller == dataGridOrganize)) {
					if (info.RowIndex != -1) {
						caller.CurrentCell = caller[info.ColumnIndex, info.RowIndex];
						// The cell is put in edit mode on each move, so the caret follows the
						// pointer to the character under it.
						caller.BeginEdit(false);
						DataGridViewTextBoxEditingControl tb = (DataGridViewTextBoxEditingControl)caller.EditingControl;
						Point p = tb.PointToClient(s);
						tb.SelectionStart = tb.GetCharIndexFromPosition(p);
						e.Effect = DragDropEffects.Copy;
						return;
					}
				}
			}
			// Any other position or data refuses the drop, so dataGrid_DragDrop is not raised
			// there.
			e.Effect = DragDropEffects.None;
		}
		#endregion

		/// <summary>
		/// A right-button move starts a copy drag from the enabled grid of the current tab,
		/// carrying the label text.
		/// </summary>
		private void lnkTag_MouseMove(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				LinkLabel objDragObject = (LinkLabel)sender;
				String strItemName = objDragObject.Text;
				if (this.tabControl1.SelectedTab == tabAuto) {
					(this.dataGridTagFromFilename.Enabled ? this.dataGridTagFromFilename : this.dataGridTagFromPath).DoDragDrop(strItemName, DragDropEffects.Copy);
				}
				else if (this.tabControl1.SelectedTab == tabRename) {
					(this.dataGridRename.Enabled ? this.dataGridRename : this.dataGridOrganize).DoDragDrop(strItemName, DragDropEffects.Copy);
				}
			}
		}

		/// <summary>
		/// Swaps the enabled grid of the current tab's pair; the disabled one loses its selection
		/// and is grayed, the enabled one turns white.
		/// </summary>
		private void btnInvertGridTag_Click(object sender, EventArgs e) {
			if (this.tabControl1.SelectedTab == tabAuto) {
				if (!dataGridTagFromFilename.Enabled) {
					dataGridTagFromPath.ClearSelection();
					dataGridTagFromPath.BackgroundColor = SystemColors.Control;
					dataGridTagFromPath.Enabled = false;
					dataGridTagFromFilename.Enabled = true;
					dataGridTagFromFilename.BackgroundColor = Color.White;
				} else {
					dataGridTagFromFilename.ClearSelection();
					dataGridTagFromFilename.BackgroundColor = SystemColors.Control;
					dataGridTagFromFilename.Enabled = false;
					dataGridTagFromPath.Enabled = true;
					dataGridTagFromPath.BackgroundColor = Color.White;
				}
			} else if (this.tabControl1.SelectedTab == tabRename) {
				if (!dataGridRename.Enabled) {
					dataGridOrganize.ClearSelection();
					dataGridOrganize.BackgroundColor = SystemColors.Control;
					dataGridOrganize.Enabled = false;
					dataGridRename.Enabled = true;
					dataGridRename.BackgroundColor = Color.White;
				} else {
					dataGridRename.ClearSelection();
					dataGridRename.BackgroundColor = SystemColors.Control;
					dataGridRename.Enabled = false;
					dataGridOrganize.Enabled = true;
					dataGridOrganize.BackgroundColor = Color.White;
				}
			}
		}

		#region ORGANIZE FOLDERS

		/// <summary>
		/// New rows start with the root of the drive holding the startup path, an empty pattern and
		/// an unchecked box.
		/// </summary>
		private void dataGridOrganize_DefaultValuesNeeded(object sender, System.Windows.Forms.DataGridViewRowEventArgs e) {
			e.Row.Cells[0].Value = Path.GetPathRoot(Application.StartupPath);
			e.Row.Cells[1].Value = string.Empty;
			e.Row.Cells[2].Value = false;
		}

		/// <summary>
		/// Clicking the root column opens a folder dialog; the chosen folder becomes the row's root
		/// and the preview is refreshed.
		/// </summary>
		private void dataGridOrganize_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e) {
			if (e.ColumnIndex == 0) {
				if (folderRoot.ShowDialog() == DialogResult.OK) {
					// A root picked in the row for new records first makes it a row of its own, with the
					// defaults, so that the defaults given when its pattern cell is entered don't replace that root.
					if (e.RowIndex == this.dataGridOrganize.NewRowIndex)
						this.dataGridOrganize_DefaultValuesNeeded(sender, new DataGridViewRowEventArgs(this.dataGridOrganize.Rows[this.dataGridOrganize.Rows.Add()]));
					this.dataGridOrganize[e.ColumnIndex, e.RowIndex].Value = folderRoot.SelectedPath;
					this.PreviewOrganizeFilesFromTags();
				}
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Releases the designer's components only when called with disposing true; the base form
		/// is disposed in both cases.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if ( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
