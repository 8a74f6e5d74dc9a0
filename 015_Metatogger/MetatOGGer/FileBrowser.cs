using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MetatOGGer.Plugins;

namespace MetatOGGer
{
	/// <summary>
	/// The main window's file list (the form's <c>bf</c>): a grid over Singleton.FileProcessList with
	/// its own tool bar to add files and folders, check, remove, move, sort, save and reject changes.
	/// Files are opened through the plug-ins found beside the program.
	/// </summary>
	public class FileBrowser : UserControl
	{
		readonly ToolStrip toolBar = new ToolStrip();
		readonly DataGridView grid = new DataGridView();
		readonly BindingSource source = new BindingSource();
		readonly OpenFileDialog openFiles = new OpenFileDialog();
		readonly FolderBrowserDialog openFolder = new FolderBrowserDialog();
		readonly SortedSet<string> genres = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
		readonly Dictionary<TagColumn, DataGridViewColumn> columns = new Dictionary<TagColumn, DataGridViewColumn>();

		/// <summary>
		/// Raised when another file becomes the current one, so the pattern previews can show it.
		/// </summary>
		public event EventHandler<PreviewNeededEventArgs> PreviewNeeded;

		/// <summary>
		/// Plug-in type of each extension (lower case, with its dot), from the [InputFile] classes of
		/// the assemblies beside the program.
		/// </summary>
		public SortedList<string, Type> Plugins { get; private set; }

		public FileBrowser()
		{
			Plugins = LoadPlugins(Path.GetDirectoryName(typeof(FileBrowser).Assembly.Location));

			AddButton("Add files...", Properties.Resources.DocumentHS, AddFiles_Click);
			AddButton("Add a folder...", Properties.Resources.OpenfolderHS, AddFolder_Click);
			toolBar.Items.Add(new ToolStripSeparator());
			AddButton("Save", Properties.Resources.SaveAllHS, Save_Click);
			AddButton("Reject changes", Properties.Resources.Edit_UndoHS, Reject_Click);
			AddButton("Remove", Properties.Resources.DeleteHS, Remove_Click);
			toolBar.Items.Add(new ToolStripSeparator());
			AddButton("Up", Properties.Resources.GoToUpHS, Up_Click);
			AddButton("Down", Properties.Resources.GoToDownHS, Down_Click);
			AddButton("Sort...", Properties.Resources.SortHS, Sort_Click);
			toolBar.Items.Add(new ToolStripSeparator());
			AddButton("Check all", Properties.Resources.CheckBoxHS, (s, e) => SetChecked(fp => true));
			AddButton("Uncheck all", Properties.Resources.CheckBoxHS, (s, e) => SetChecked(fp => false));
			AddButton("Invert", Properties.Resources.Invert, (s, e) => SetChecked(fp => !fp.X));

			grid.Dock = DockStyle.Fill;
			grid.AutoGenerateColumns = false;
			grid.AllowUserToAddRows = false;
			grid.AllowUserToDeleteRows = false;
			grid.RowHeadersVisible = false;
			grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			grid.BackgroundColor = SystemColors.Window;
			AddColumn(TagColumn.X, "X", "X", true);
			AddColumn(TagColumn.InputFilename, "InputFilename", "File", true);
			AddColumn(TagColumn.InputPath, "InputPath", "Folder", false);
			AddColumn(TagColumn.Artist, "Artist", "Artist", true);
			AddColumn(TagColumn.Title, "Title", "Title", true);
			AddColumn(TagColumn.Album, "Album", "Album", true);
			AddColumn(TagColumn.Track, "Track", "Track", true);
			AddColumn(TagColumn.Date, "Date", "Date", false);
			AddColumn(TagColumn.Genre, "Genre", "Genre", false);
			AddColumn(TagColumn.Comment, "Comment", "Comment", false);
			AddColumn(TagColumn.Contact, "Contact", "Contact", false);
			AddColumn(TagColumn.Copyright, "Copyright", "Copyright", false);
			AddColumn(TagColumn.Description, "Description", "Description", false);
			AddColumn(TagColumn.ISRC, "ISRC", "ISRC", false);
			AddColumn(TagColumn.License, "License", "License", false);
			AddColumn(TagColumn.Location, "Location", "Location", false);
			AddColumn(TagColumn.Organization, "Organization", "Organization", false);
			AddColumn(TagColumn.Performer, "Performer", "Performer", false);
			AddColumn(TagColumn.Version, "Version", "Version", false);
			AddColumn(TagColumn.OtherTags, "OtherTagsLink", "Other tags", false);
			AddColumn(TagColumn.OutputFilename, "OutputFilename", "New file name", false);
			AddColumn(TagColumn.OutputPath, "OutputPath", "New folder", false);
			AddColumn(TagColumn.Duration, "Duration", "Duration", true);
			AddColumn(TagColumn.Codec, "Codec", "Codec", true);
			AddColumn(TagColumn.Bitrate, "NominalBitrate", "Bitrate", false);
			AddColumn(TagColumn.SampleRate, "SampleRate", "Sample rate", false);
			AddColumn(TagColumn.BitsSample, "BitsPerSample", "Bits", false);
			AddColumn(TagColumn.Channels, "ChannelMode", "Channels", false);
			grid.CellFormatting += grid_CellFormatting;
			grid.CurrentCellChanged += grid_CurrentCellChanged;
			grid.EditingControlShowing += grid_EditingControlShowing;
			grid.CurrentCellDirtyStateChanged += (s, e) => { if (grid.CurrentCell is DataGridViewCheckBoxCell) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };

			source.DataSource = Singleton.FileProcessList;
			grid.DataSource = source;

			StringBuilder filter = new StringBuilder();
			List<string> all = new List<string>();
			foreach (string ext in Plugins.Keys)
				all.Add("*" + ext + ";*" + ext.ToUpperInvariant());
			if (all.Count > 1)
				filter.AppendFormat("Audio ({0})|{0}|", string.Join(";", all.ToArray()));
			foreach (KeyValuePair<string, Type> p in Plugins) {
				InputFileAttribute a = (InputFileAttribute)Attribute.GetCustomAttribute(p.Value, typeof(InputFileAttribute));
				filter.AppendFormat("{0}|*{1};*{2}|", a.File, p.Key, p.Key.ToUpperInvariant());
			}
			openFiles.Filter = filter.Append("All files|*").ToString();
			openFiles.Multiselect = true;

			Controls.Add(grid);
			Controls.Add(toolBar);
		}

		/// <summary>
		/// Finds the [InputFile] plug-in classes in the assemblies of a folder; an assembly that
		/// does not load is skipped.
		/// </summary>
		public static SortedList<string, Type> LoadPlugins(string folder)
		{
			SortedList<string, Type> plugins = new SortedList<string, Type>();
			foreach (string dll in Directory.GetFiles(folder, "*.dll")) {
				Type[] types;
				try {
					types = Assembly.LoadFrom(dll).GetTypes();
				}
				catch (Exception) {
					continue;
				}
				foreach (Type t in types) {
					InputFileAttribute a = (InputFileAttribute)Attribute.GetCustomAttribute(t, typeof(InputFileAttribute));
					if (a != null && typeof(IMetatoggerPlugin).IsAssignableFrom(t))
						plugins[a.Extension.ToLowerInvariant()] = t;
				}
			}
			return plugins;
		}

		void AddButton(string text, Image image, EventHandler click)
		{
			ToolStripButton b = new ToolStripButton(text, image, click);
			b.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			toolBar.Items.Add(b);
		}

		void AddColumn(TagColumn tag, string property, string header, bool visible)
		{
			DataGridViewColumn c = tag == TagColumn.X ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
			c.DataPropertyName = property;
			c.Name = property;
			c.HeaderText = header;
			c.Visible = visible;
			c.SortMode = DataGridViewColumnSortMode.Automatic;
			c.AutoSizeMode = tag == TagColumn.X ? DataGridViewAutoSizeColumnMode.AllCells : DataGridViewAutoSizeColumnMode.NotSet;
			// Stream facts, names and the other-tags summary are not typed in.
			c.ReadOnly = tag >= TagColumn.OtherTags && tag != TagColumn.X && tag != TagColumn.OutputFilename;
			columns[tag] = c;
			grid.Columns.Add(c);
		}

		/// <summary>
		/// Shows the column of that tag.
		/// </summary>
		public void ShowTagColumn(TagColumn column)
		{
			columns[column].Visible = true;
		}

		/// <summary>
		/// Offers the genre when a genre cell is typed in.
		/// </summary>
		public void AddGenre(string genre)
		{
			if (!string.IsNullOrEmpty(genre))
				genres.Add(genre);
		}

		/// <summary>
		/// Stops the grid from following each change, for a batch; ResumeBinding shows the result.
		/// </summary>
		public void SuspendBinding()
		{
			Singleton.FileProcessList.RaiseListChangedEvents = false;
		}

		public void ResumeBinding()
		{
			Singleton.FileProcessList.RaiseListChangedEvents = true;
			Singleton.FileProcessList.ResetBindings();
		}

		/// <summary>
		/// Number of files whose X box is ticked.
		/// </summary>
		public int CheckedItems {
			get {
				int count = 0;
				foreach (FileProcess fp in Singleton.FileProcessList)
					if (fp.X) count++;
				return count;
			}
		}

		/// <summary>
		/// The file of the current row, or the first file; null when the list is empty.
		/// </summary>
		public FileProcess CurrentFile {
			get {
				if (source.Current != null) return (FileProcess)source.Current;
				return Singleton.FileProcessList.Count > 0 ? Singleton.FileProcessList[0] : null;
			}
		}

		/// <summary>
		/// Adds each file a plug-in reads; a file that fails to open is reported and left out.
		/// </summary>
		public void AddFiles(IEnumerable<string> paths)
		{
			StringBuilder errors = new StringBuilder();
			SuspendBinding();
			Cursor = Cursors.WaitCursor;
			foreach (string path in paths) {
				try {
					Singleton.FileProcessList.AddNewFile(Plugins, path);
				}
				catch (Exception ex) {
					errors.AppendLine(Path.GetFileName(path) + " : " + (ex.InnerException ?? ex).Message);
				}
			}
			foreach (FileProcess fp in Singleton.FileProcessList)
				AddGenre(fp.Genre);
			Cursor = Cursors.Default;
			ResumeBinding();
			if (errors.Length != 0)
				MessageBox.Show(errors.ToString(), ParentForm != null ? ParentForm.Text : Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			OnPreviewNeeded();
		}

		/// <summary>
		/// Adds the files of a folder, and of its subfolders when asked.
		/// </summary>
		public void AddFolder(string folder, bool subFolders)
		{
			AddFiles(Directory.GetFiles(folder, "*", subFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
		}

		/// <summary>
		/// Writes each changed file (tags, then its new name or folder); returns the errors, one a line.
		/// </summary>
		public string SaveChanges()
		{
			StringBuilder errors = new StringBuilder();
			SuspendBinding();
			foreach (FileProcess fp in Singleton.FileProcessList) {
				if (!fp.HasChanges) continue;
				try {
					fp.SaveChanges();
				}
				catch (Exception ex) {
					errors.AppendLine(fp.InputFilename + " : " + ex.Message);
				}
			}
			ResumeBinding();
			return errors.ToString();
		}

		/// <summary>
		/// Brings back the tags and names of the files on disk.
		/// </summary>
		public void RejectChanges()
		{
			SuspendBinding();
			foreach (FileProcess fp in Singleton.FileProcessList)
				fp.RejectChanges();
			ResumeBinding();
		}

		/// <summary>
		/// Takes the selected files off the list, asking first for a file with unsaved changes.
		/// </summary>
		public void RemoveSelected()
		{
			List<FileProcess> doomed = new List<FileProcess>();
			foreach (DataGridViewRow row in grid.SelectedRows)
				doomed.Add((FileProcess)row.DataBoundItem);
			foreach (FileProcess fp in doomed) {
				if (fp.HasChanges && MessageBox.Show(string.Format(ResourceStrings.sRemoveWithoutSaving, fp.InputFilename), ParentForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					continue;
				SuspendBinding();
				Singleton.FileProcessList.Remove(fp);
				ResumeBinding();
			}
		}

		/// <summary>
		/// Moves the current file one row up (-1) or down (+1).
		/// </summary>
		public void MoveCurrent(int step)
		{
			int from = source.Position;
			if (from < 0) return;
			SuspendBinding();
			bool moved = Singleton.FileProcessList.MoveRowFromTo(from, from + step);
			ResumeBinding();
			if (moved) source.Position = from + step;
		}

		void SetChecked(Func<FileProcess, bool> value)
		{
			SuspendBinding();
			foreach (FileProcess fp in Singleton.FileProcessList)
				fp.X = value(fp);
			ResumeBinding();
		}

		void OnPreviewNeeded()
		{
			if (PreviewNeeded != null && CurrentFile != null)
				PreviewNeeded(this, new PreviewNeededEventArgs(CurrentFile));
		}

		void AddFiles_Click(object sender, EventArgs e)
		{
			if (openFiles.ShowDialog(this) == DialogResult.OK)
				AddFiles(openFiles.FileNames);
		}

		void AddFolder_Click(object sender, EventArgs e)
		{
			if (openFolder.ShowDialog(this) == DialogResult.OK)
				AddFolder(openFolder.SelectedPath, MessageBox.Show(ResourceStrings.sIncludeSubFolder, ParentForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
		}

		void Save_Click(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			string errors = SaveChanges();
			Cursor = Cursors.Default;
			if (errors.Length != 0)
				MessageBox.Show(errors, ParentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		void Reject_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(ResourceStrings.sDiscardAllChanges, ParentForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				RejectChanges();
		}

		void Remove_Click(object sender, EventArgs e) { RemoveSelected(); }

		void Up_Click(object sender, EventArgs e) { MoveCurrent(-1); }

		void Down_Click(object sender, EventArgs e) { MoveCurrent(1); }

		void Sort_Click(object sender, EventArgs e)
		{
			using (SortForm f = new SortForm())
				f.ShowDialog(this);
		}

		void grid_CurrentCellChanged(object sender, EventArgs e)
		{
			OnPreviewNeeded();
		}

		/// <summary>
		/// A value that differs from the file on disk is shown in bold; a name or folder in error in red.
		/// </summary>
		void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.RowIndex < 0 || e.RowIndex >= Singleton.FileProcessList.Count) return;
			FileProcess fp = Singleton.FileProcessList[e.RowIndex];
			string name = grid.Columns[e.ColumnIndex].DataPropertyName;
			if (name == "OtherTagsLink") name = "OtherTags";
			PropertyInfo changed = typeof(FileProcess).GetProperty(name + "Changed");
			if (changed != null && (bool)changed.GetValue(fp, null))
				e.CellStyle.Font = new Font(grid.Font, FontStyle.Bold);
			if (fp[name].Length != 0)
				e.CellStyle.ForeColor = Color.Red;
		}

		void grid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			TextBox box = e.Control as TextBox;
			if (box == null) return;
			bool genre = grid.CurrentCell.OwningColumn == columns[TagColumn.Genre];
			box.AutoCompleteMode = genre ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
			box.AutoCompleteSource = genre ? AutoCompleteSource.CustomSource : AutoCompleteSource.None;
			if (genre) {
				box.AutoCompleteCustomSource.Clear();
				box.AutoCompleteCustomSource.AddRange(new List<string>(genres).ToArray());
			}
		}
	}
}
