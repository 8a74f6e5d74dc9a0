using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MetatOGGer
{
	/// <summary>
	/// The parts of the main window that the other halves call and no source held: the pattern
	/// previews, the search button of the database tab and the tick boxes of the manual tab.
	/// </summary>
	public partial class MainForm
	{
		/// <summary>
		/// The file the previews are made from: the current row of the file list.
		/// </summary>
		FileProcess previewFile;

		public MainForm()
		{
			InitializeComponent();
			bf.PreviewNeeded += bf_PreviewNeeded;
		}

		void bf_PreviewNeeded(object sender, PreviewNeededEventArgs e)
		{
			previewFile = e.File;
			if (tabControl1.SelectedTab == tabAuto) {
				PreviewTagFromFilename();
				PreviewTagFromPath();
			}
			else if (tabControl1.SelectedTab == tabRename) {
				PreviewRenameFilesFromTags();
				PreviewOrganizeFilesFromTags();
			}
		}

		/// <summary>
		/// A manual field is typed in only while its box is ticked.
		/// </summary>
		void chkEdit_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox chk = (CheckBox)sender;
			Control box = tblManual.GetControlFromPosition(tblManual.GetColumn(chk) + 1, tblManual.GetRow(chk));
			box.Enabled = chk.Checked;
		}

		/// <summary>
		/// Searches the album database in the background for what the three boxes hold (empty box:
		/// not searched on); opens the last database, or asks for one, when none is open yet.
		/// </summary>
		void btnSearch_Click(object sender, EventArgs e)
		{
			string[] tags = { txtSearchArtist.Text.Trim(), txtSearchTitle.Text.Trim(), txtSearchAlbum.Text.Trim() };
			if (tags[0].Length == 0 && tags[1].Length == 0 && tags[2].Length == 0) return;
			for (int i = 0; i < tags.Length; i++)
				if (tags[i].Length == 0) tags[i] = null;

			try {
				if (Singleton.DataAccess.ServerVersion.Length == 0) {
					if (Properties.Settings.Default.DatabasePath.Length != 0 && File.Exists(Properties.Settings.Default.DatabasePath))
						Singleton.DataAccess.OpenDatabase(Properties.Settings.Default.DatabasePath);
					else if (openDatabase.ShowDialog() == DialogResult.OK)
						Singleton.DataAccess.OpenDatabase(openDatabase.FileName);
					else
						return;
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, ResourceStrings.sErrorDatabase, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			btnSearch.Enabled = menuOpenDatabase.Enabled = false;
			staReady.Text = ResourceStrings.sSearching;
			wkrDB.RunWorkerAsync(tags);
		}

		/// <summary>
		/// Preview column of each valid pattern row: what the pattern gives for the preview file.
		/// </summary>
		void Preview(DataGridView grid, int patternColumn, int previewColumn, Func<string, DataGridViewRow, string> result)
		{
			FileProcess fp = previewFile ?? bf.CurrentFile;
			foreach (DataGridViewRow row in grid.Rows) {
				if (row.IsNewRow) continue;
				DataGridViewCell cell = row.Cells[patternColumn];
				if (fp == null || cell.Value == null || cell.ErrorText.Length != 0 || cell.Value.ToString().Trim().Length == 0)
					row.Cells[previewColumn].Value = null;
				else
					row.Cells[previewColumn].Value = result(cell.Value.ToString(), row);
			}
		}

		static string Describe(SortedList<string, List<string>> tags)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, List<string>> kvp in tags)
				sb.AppendFormat("{0}{1} = {2}", sb.Length == 0 ? string.Empty : "; ", kvp.Key, string.Join(", ", kvp.Value.ToArray()));
			return sb.ToString();
		}

		void PreviewTagFromFilename()
		{
			Preview(dataGridTagFromFilename, 0, 1, (pattern, row) => Describe(Helper.TagFromFilename(pattern, previewFile ?? bf.CurrentFile)));
		}

		void PreviewTagFromPath()
		{
			Preview(dataGridTagFromPath, 0, 1, (pattern, row) => Describe(Helper.TagFromPath(pattern, previewFile ?? bf.CurrentFile)));
		}

		void PreviewRenameFilesFromTags()
		{
			Preview(dataGridRename, 0, 1, (pattern, row) => Helper.RenameFromTags(pattern, previewFile ?? bf.CurrentFile));
		}

		void PreviewOrganizeFilesFromTags()
		{
			FileProcess fp = previewFile ?? bf.CurrentFile;
			// PathFromTags also sets the file's copy flag; the preview leaves it as it was.
			bool copy = fp != null && fp.Copy;
			Preview(dataGridOrganize, 1, 3, (pattern, row) => row.Cells[0].Value == null ? null
				: Helper.PathFromTags(row.Cells[0].Value.ToString(), pattern, row.Cells[2].Value is bool && (bool)row.Cells[2].Value, fp));
			if (fp != null) fp.Copy = copy;
		}
	}
}
