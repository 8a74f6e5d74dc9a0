/*
 * Runs the tagger's main Window inside Ui.Run, on audio files made in a TempFolder. Each test
 * checks the shared Singleton.FileProcessList, the dialogs collected in w.Dialogs, and what the
 * format plugins read back from disk. The constructor and Dispose both reset Settings, so values a
 * test sets, such as DatabasePath, do not carry into the next one. The helpers find a list entry
 * by file name, reopen a file through the plugin registered for its extension, tick and fill a
 * manual-edit box, and drive grid cells through edit mode as a user would.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MetatOGGer.Plugins;
using MetatOGGer.Properties;
using Xunit;

namespace MetatOGGer.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so every test gets its
	/// own temp folder and fresh settings.
	/// </summary>
	public class FileListTests : IDisposable
	{
		readonly TempFolder temp = new TempFolder();

		public FileListTests()
		{
			Settings.Default.Reset();
			// After the reset, the upgrade step and the new-version check are turned off before
			// any Window is created.
			Settings.Default.SettingsUpgradeNeeded = false;
			Settings.Default.CheckNewVersion = false;
		}

		public void Dispose()
		{
			Settings.Default.Reset();
			temp.Dispose();
		}

		static FileProcess File(string name)
		{
			// Lookup is by current input name, so after a save renames a file its entry is found
			// under the new name (for example "Outro.ogg"). Single throws if no entry or several
			// entries match.
			return Singleton.FileProcessList.Single(f => f.InputFilename == name);
		}

		static IMetatoggerPlugin OnDisk(Window w, string path)
		{
			FileBrowser bf = w.Get<FileBrowser>("bf");
			// Plugins maps an extension (".mp3", ".ogg") to a plugin type built from a path. The
			// object reads the file as saved, not the list entry.
			return (IMetatoggerPlugin)Activator.CreateInstance(bf.Plugins[Path.GetExtension(path)], path);
		}

		void Check(Window w, string box, string text)
		{
			w.Get<CheckBox>("chk" + box).Checked = true;
			// Genre is edited in a combo box (cbxEditGenre) and every other field in a text box,
			// for example chkEditArtist with txtEditArtist.
			w.Get<Control>((box == "EditGenre" ? "cbx" : "txt") + box).Text = text;
		}

		[Fact]
		public void AddAFolderTakesTheFilesThePluginsRead()
		{
			Ui.Run(() => {
				temp.Audio("a.mp3", 1);
				temp.Audio("b.ogg", 1);
				temp.Audio("sub/c.mp3", 1);
				System.IO.File.WriteAllText(Path.Combine(temp.Path, "notes.txt"), "x");
				// Junk content with a plugin extension, so that reading it fails.
				System.IO.File.WriteAllText(Path.Combine(temp.Path, "broken.ogg"), new string('x', 5000));
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					Assert.Equal(new[] { ".mp3", ".ogg" }, bf.Plugins.Keys);
					// A non-recursive add skips the sub folder and the .txt file, takes a.mp3 and
					// b.ogg, and reports broken.ogg in one dialog.
					bf.AddFolder(temp.Path, false);
					Assert.Equal(new[] { "a.mp3", "b.ogg" }, Singleton.FileProcessList.Select(f => f.InputFilename).OrderBy(n => n));
					Assert.Contains("broken.ogg", Assert.Single(w.Dialogs));
					bf.AddFolder(temp.Path, true);
					// The recursive add contributes only c.mp3: the two files already listed are
					// not added again, giving 3.
					Assert.Equal(3, Singleton.FileProcessList.Count);
					Assert.Equal("MP3", File("a.mp3").Codec);
					Assert.StartsWith("Vorbis", File("b.ogg").Codec);
					Assert.Equal(3, bf.CheckedItems);
					Assert.Equal(3, bf.Controls.OfType<DataGridView>().Single().Rows.Count);
				}
			});
		}

		[Fact]
		public void ManualTaggingChangesOnlyTheCheckedFiles()
		{
			Ui.Run(() => {
				temp.Audio("a.mp3", 1, "Old");
				temp.Audio("b.ogg", 1, "Old");
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					// Unticking b.ogg leaves it out of Apply.
					File("b.ogg").X = false;
					File("a.mp3").Title = "song";
					// The pattern " New |TITLE| " with title "song" gives "New song", which
					// capitalizing each word turns into "New Song"; the surrounding spaces are
					// dropped.
					Check(w, "EditArtist", " New |TITLE| ");
					Check(w, "EditTrack", "7");
					w.Get<CheckBox>("chkUseTwoDigits").Checked = true;
					w.Get<CheckBox>("chkCapitalizeLetter").Checked = true;
					ListView tags = w.Get<MyListView>("listTag");
					tags.Items.Add(new ListViewItem(new[] { "MOOD", "|ARTIST|" }));
					w.Get<CheckBox>("chkEditOtherTag").Checked = true;
					w.Click("tsbApply");

					Assert.Equal("New Song", File("a.mp3").Artist);
					Assert.Equal("07", File("a.mp3").Track);
					// The test expects the other tag to get the artist text without the
					// capitalization.
					Assert.Equal(new[] { "New song" }, File("a.mp3").OtherTags["MOOD"]);
					// The box keeps the trimmed pattern, not the result.
					Assert.Equal("New |TITLE|", w.Get<TextBox>("txtEditArtist").Text);
					Assert.Equal("Old", File("b.ogg").Artist);
					Assert.False(File("b.ogg").HasChanges);
				}
			});
		}

		[Fact]
		public void TagFromFileNameAndFromPath()
		{
			Ui.Run(() => {
				temp.Audio("The Band/Live Album/03 - Intro.ogg", 1);
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, true);
					w.Click("tsbTagFromFilename");
					w.UsePattern("dataGridTagFromFilename", "|TRACK| - |TITLE|");
					DataGridView g = w.Get<DataGridView>("dataGridTagFromFilename");
					// The validating and end-edit handlers are called directly, as a typed cell
					// would trigger them. The validating args are built through their non-public
					// constructor.
					w.Call("dataGrid_CellValidating", g, Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { 0, g.CurrentCell.RowIndex, "|TRACK| - |TITLE|" }, null));
					w.Call("dataGrid_CellEndEdit", g, new DataGridViewCellEventArgs(0, g.CurrentCell.RowIndex));
					w.Click("tsbApply");
					Assert.Equal("03", File("03 - Intro.ogg").Track);
					Assert.Equal("Intro", File("03 - Intro.ogg").Title);
					// Leading text longer than the name finds nothing in it.
					w.UsePattern("dataGridTagFromFilename", "Bonus track |TITLE|");
					w.Click("tsbApply");
					Assert.Equal("Intro", File("03 - Intro.ogg").Title);

					// Switches from the file-name grid to the path grid.
					w.Call("btnInvertGridTag_Click");
					// The backslash separates folder levels, so ".../The Band/Live Album/" gives
					// artist "The Band" and album "Live Album".
					w.UsePattern("dataGridTagFromPath", "|ARTIST|\\|ALBUM|");
					w.Click("tsbApply");
					Assert.Equal("The Band", File("03 - Intro.ogg").Artist);
					Assert.Equal("Live Album", File("03 - Intro.ogg").Album);
					// The row's second cell lists the fields it parsed, separated by ';'. Both
					// sides are sorted, since the order is not checked.
					Assert.Equal("ARTIST = The Band; ALBUM = Live Album".Split(';').Select(s => s.Trim()).OrderBy(s => s),
						w.Get<DataGridView>("dataGridTagFromPath").Rows.Cast<DataGridViewRow>().First(r => "|ARTIST|\\|ALBUM|".Equals(r.Cells[0].Value)).Cells[1].Value.ToString().Split(';').Select(s => s.Trim()).OrderBy(s => s));
				}
			});
		}

		[Fact]
		public void TagFromTheDatabaseMatchesTracksByDuration()
		{
			Ui.Run(() => {
				// Points the tagger at an album database made for the tests; the clips are 4 s and
				// 2 s long.
				Settings.Default.DatabasePath = temp.AlbumDatabase();
				temp.Audio("x.mp3", 4);
				temp.Audio("y.ogg", 2);
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					w.Click("tsbTagFromDatabase");
					w.Get<TextBox>("txtSearchAlbum").Text = "First Light";
					w.Get<CheckBox>("chkExactWord").Checked = true;
					w.Call("btnSearch_Click");
					// The search runs without blocking the UI; the button is enabled again once
					// results are in.
					w.PumpUntil(() => w.Get<Button>("btnSearch").Enabled);
					w.Get<ListView>("listAlbum").Items[0].Checked = true;
					w.Get<ComboBox>("cbxTagMethod").SelectedIndex = 0;
					w.Click("tsbApply");

					// Tracks are matched by duration and not by file name: the 4 s x.mp3 gets
					// track 2, "Closing", and the 2 s y.ogg gets "Opening".
					Assert.Equal("Closing", File("x.mp3").Title);
					Assert.Equal("2", File("x.mp3").Track);
					Assert.Equal("Opening", File("y.ogg").Title);
					Assert.Equal("First Light", File("y.ogg").Album);
					Assert.Equal("1999", File("y.ogg").Date);
					Assert.Equal("The Testers", File("y.ogg").Artist);
				}
			});
		}

		[Fact]
		public void TrackCountThatDiffersFromTheCheckedFilesIsRefused()
		{
			Ui.Run(() => {
				Settings.Default.DatabasePath = temp.AlbumDatabase();
				temp.Audio("x.mp3", 4);
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					w.Click("tsbTagFromDatabase");
					// A wildcard search without exact-word matching finds the same album, whose
					// tracks outnumber the single checked file.
					w.Get<TextBox>("txtSearchAlbum").Text = "First%";
					w.Call("btnSearch_Click");
					w.PumpUntil(() => w.Get<Button>("btnSearch").Enabled);
					w.Get<ListView>("listAlbum").Items[0].Checked = true;
					w.Click("tsbApply");
					Assert.Contains(ResourceStrings.sDiffTracks, Assert.Single(w.Dialogs));
					Assert.False(File("x.mp3").HasChanges);
				}
			});
		}

		[Fact]
		public void ClearTagsAllThisAndExcept()
		{
			Ui.Run(() => {
				temp.Audio("a.ogg", 1, "Someone");
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					FileProcess fp = File("a.ogg");
					fp.OtherTags = new System.Collections.Generic.SortedList<string, System.Collections.Generic.List<string>> {
						{ "MOOD", new System.Collections.Generic.List<string> { "calm" } },
						{ "TEMPO", new System.Collections.Generic.List<string> { "slow" } },
						{ "KEY", new System.Collections.Generic.List<string> { "A" } } };
					w.Click("tsbClearTags");
					w.Get<CheckBox>("chkClearArtist").Checked = true;
					w.Get<RadioButton>("rbClearThis").Checked = true;
					// Lower-case "mood" still removes MOOD, and the ticked artist is cleared in
					// the same apply.
					w.Get<TextBox>("txtClearThis").Text = "mood";
					w.Click("tsbApply");
					Assert.Null(fp.Artist);
					Assert.Equal(new[] { "KEY", "TEMPO" }, fp.OtherTags.Keys);

					w.Get<RadioButton>("rbClearExcept").Checked = true;
					// Everything but TEMPO goes, whatever the case of the name typed.
					w.Get<TextBox>("txtClearExcept").Text = "tempo";
					w.Click("tsbApply");
					Assert.Equal(new[] { "TEMPO" }, fp.OtherTags.Keys);

					w.Get<CheckBox>("chkClearAll").Checked = true;
					// Ticking "clear all" selects the matching radio button, and the clear then
					// also empties the standard fields such as Title.
					Assert.True(w.Get<RadioButton>("rbClearAll").Checked);
					w.Click("tsbApply");
					Assert.Empty(fp.OtherTags);
					Assert.Null(fp.Title);
				}
			});
		}

		[Fact]
		public void RenameAndOrganizeFromTagsThenSave()
		{
			Ui.Run(() => {
				string a = temp.Audio("in/a.mp3", 1);
				string b = temp.Audio("in/b.ogg", 1);
				string root = Path.Combine(temp.Path, "out");
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(Path.GetDirectoryName(a), false);
					foreach (FileProcess fp in Singleton.FileProcessList) {
						fp.Artist = "The Band";
						fp.Album = "Live";
						fp.Title = fp.InputFilename.StartsWith("a") ? "Intro" : "Outro";
					}
					File("a.mp3").Track = "1";
					w.Click("tsbRenameFileFromTags");
					// Text inside < > is kept only when its tag has a value: a.mp3 with track 1
					// becomes "1 - Intro.mp3", while b.ogg, with no track, becomes "Outro.ogg".
					w.UsePattern("dataGridRename", "<|TRACK| - >|TITLE|");
					w.Click("tsbApply");
					Assert.Equal("1 - Intro.mp3", File("a.mp3").OutputFilename);
					Assert.Equal("Outro.ogg", File("b.ogg").OutputFilename);

					w.Call("btnInvertGridTag_Click");
					// With the last argument true, the files are written to the new folder and the
					// originals stay; the move test passes false and its original is gone.
					w.UsePattern("dataGridOrganize", root, "|ARTIST|\\|ALBUM|", true);
					w.Click("tsbApply");
					string folder = Path.Combine(root, "The Band", "Live");
					Assert.Equal(folder, File("b.ogg").OutputPath);

					// An empty string means every file was saved; failures come back as "name :
					// message".
					Assert.Equal(string.Empty, bf.SaveChanges());
					Assert.True(System.IO.File.Exists(a));
					Assert.True(System.IO.File.Exists(b));
					IMetatoggerPlugin saved = OnDisk(w, Path.Combine(folder, "1 - Intro.mp3"));
					Assert.Equal("Intro", saved.Title);
					Assert.Equal("The Band", saved.Artist);
					Assert.Equal("Outro", OnDisk(w, Path.Combine(folder, "Outro.ogg")).Title);
					// The original b.ogg is left untouched, still without a title.
					Assert.Null(OnDisk(w, b).Title);
					Assert.False(File("Outro.ogg").HasChanges);
				}
			});
		}

		[Fact]
		public void MovedFileLeavesItsFolder()
		{
			Ui.Run(() => {
				string a = temp.Audio("in/a.ogg", 1, "X");
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(Path.GetDirectoryName(a), false);
					w.Click("tsbRenameFileFromTags");
					w.Call("btnInvertGridTag_Click");
					w.UsePattern("dataGridOrganize", Path.Combine(temp.Path, "out"), "|ARTIST|", false);
					w.Click("tsbApply");
					Assert.Equal(string.Empty, w.Get<FileBrowser>("bf").SaveChanges());
					Assert.False(System.IO.File.Exists(a));
					Assert.Equal("X", OnDisk(w, Path.Combine(temp.Path, "out", "X", "a.ogg")).Artist);
				}
			});
		}

		[Fact]
		public void OrganizeFromARowAddedInTheGrid()
		{
			Ui.Run(() => {
				string a = temp.Audio("in/a.ogg", 1, "X");
				string root = Path.Combine(temp.Path, "out");
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(Path.GetDirectoryName(a), false);
					w.Click("tsbRenameFileFromTags");
					w.Call("btnInvertGridTag_Click");
					DataGridView g = w.Get<DataGridView>("dataGridOrganize");
					// The grid's blank new-row index; filling it adds a row.
					int row = g.NewRowIndex;
					// the root chosen first, then the pattern: the row keeps that root
					w.Get<FolderBrowserDialog>("folderRoot").SelectedPath = root;
					w.Call("dataGridOrganize_CellContentClick", g, new DataGridViewCellEventArgs(0, row));
					TypeIn(g, row, "|ARTIST|");
					Assert.Equal(root, g[0, row].Value);
					// the pattern alone: the row takes the default root
					TypeIn(g, g.NewRowIndex, "|ALBUM|");
					// A row given only a pattern takes the root of the drive the program starts
					// from.
					Assert.Equal(Path.GetPathRoot(Application.StartupPath), g[0, row + 1].Value);
					// The first row is made current before Apply, and the file is expected under
					// that row's root.
					g.CurrentCell = g[1, row];
					w.Click("tsbApply");
					Assert.Equal(string.Empty, w.Get<FileBrowser>("bf").SaveChanges());
					Assert.True(System.IO.File.Exists(Path.Combine(root, "X", "a.ogg")));
				}
			});
		}

		[Fact]
		public void SortByTitleDescending()
		{
			Ui.Run(() => {
				temp.Audio("a.mp3", 1);
				temp.Audio("b.ogg", 1);
				temp.Audio("c.ogg", 1);
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					File("a.mp3").Title = "Beta";
					File("b.ogg").Title = "Gamma";
					File("c.ogg").Title = "Alpha";
					using (SortForm f = new SortForm()) {
						f.Show();
						DataGridView g = (DataGridView)f.Controls["dgvSort"];
						// Column 1 picks the field, by its index in the ';'-separated column list;
						// column 2 picks the direction, with item 1 being descending.
						Choose(g, 1, Array.IndexOf(ResourceStrings.sItemsColumns.Split(';'), "Title"));
						Choose(g, 2, 1);
						Assert.Equal(ResourceStrings.sStringDesc, g[2, 0].Value);
						((Button)f.Controls["btnOK"]).PerformClick();
					}
					Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Singleton.FileProcessList.Select(fp => fp.Title));

					// "Checked first" on the tick column puts the ticked file first
					File("b.ogg").X = false;
					File("c.ogg").X = false;
					using (SortForm f = new SortForm()) {
						f.Show();
						DataGridView g = (DataGridView)f.Controls["dgvSort"];
						Choose(g, 1, 0);
						Choose(g, 2, ((DataGridViewComboBoxCell)g[2, 0]).Items.IndexOf(ResourceStrings.sCheckedDesc));
						((Button)f.Controls["btnOK"]).PerformClick();
					}
					Assert.Equal("Beta", Singleton.FileProcessList[0].Title);
				}
			});
		}

		static void TypeIn(DataGridView g, int row, string pattern)
		{
			g.CurrentCell = g[1, row];
			g.BeginEdit(true);
			// The text goes into the editing control, as typing would put it there.
			g.EditingControl.Text = pattern;
			// Marking the cell dirty lets EndEdit commit the typed text to the cell value.
			g.NotifyCurrentCellDirty(true);
			g.EndEdit();
		}

		/// <summary>Opens a combo cell of the first level and picks an item, as a click and a choice do.</summary>
		static void Choose(DataGridView g, int column, int item)
		{
			// Only row 0, the first sort level, is ever chosen.
			g.CurrentCell = g[column, 0];
			g.BeginEdit(true);
			((ComboBox)g.EditingControl).SelectedIndex = item;
			g.EndEdit();
		}

		[Fact]
		public void SavedTagsAreOnDiskAndRejectedOnesAreGone()
		{
			Ui.Run(() => {
				string a = temp.Audio("a.mp3", 1, "Old");
				string b = temp.Audio("b.ogg", 1, "Old");
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(temp.Path, false);
					File("a.mp3").Artist = "New";
					File("b.ogg").Genre = "Jazz";
					Assert.Equal(string.Empty, bf.SaveChanges());
					Assert.Equal("New", OnDisk(w, a).Artist);
					Assert.Equal("Jazz", OnDisk(w, b).Genre);

					File("a.mp3").Artist = "Newer";
					File("a.mp3").OutputFilename = "z.mp3";
					// Rejecting restores both the tag and the output name to their values at the
					// last save.
					bf.RejectChanges();
					Assert.Equal("New", File("a.mp3").Artist);
					Assert.Equal("a.mp3", File("a.mp3").OutputFilename);
					Assert.False(File("a.mp3").HasChanges);
					// With nothing changed, the next save writes nothing new and the file keeps
					// "New".
					Assert.Equal(string.Empty, bf.SaveChanges());
					Assert.Equal("New", OnDisk(w, a).Artist);
				}
			});
		}

		[Fact]
		public void SavingAnOggFileKeepsItsOtherTags()
		{
			Ui.Run(() => {
				string b = temp.Audio("b.ogg", 1);
				using (Window w = new Window()) {
					IMetatoggerPlugin before = OnDisk(w, b);
					// The MOOD tag is written straight to disk, so the list entry reads it when
					// the folder is added.
					before.AddOtherTag("MOOD", "calm");
					before.SaveTag();
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(temp.Path, false);
					Check(w, "EditTitle", "New");
					w.Click("tsbApply");
					Assert.Equal(string.Empty, bf.SaveChanges());
					IMetatoggerPlugin saved = OnDisk(w, b);
					Assert.Equal("New", saved.Title);
					Assert.Equal(new[] { "calm" }, saved.OtherTags["MOOD"]);
					// ENCODER comes from the file ffmpeg made and must also survive the save.
					Assert.Contains("ENCODER", saved.OtherTags.Keys);
				}
			});
		}

		[Fact]
		public void TrackOfATotalAndAFullDateAreReadAndReplaced()
		{
			Ui.Run(() => {
				// Extra ffmpeg metadata writes a track of "3/12" and a full date.
				string a = temp.Audio("a.mp3", 1, null, " -metadata track=3/12 -metadata date=2004-05-01");
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(temp.Path, false);
					// The list shows only the track number (3) and the year (2004).
					Assert.Equal("3", File("a.mp3").Track);
					Assert.Equal("2004", File("a.mp3").Date);
					Check(w, "EditTrack", "4");
					w.Click("tsbApply");
					Assert.Equal(string.Empty, bf.SaveChanges());
				}
				using (TagLib.File f = TagLib.File.Create(a)) {
					TagLib.Id3v2.Tag tag = (TagLib.Id3v2.Tag)f.GetTag(TagLib.TagTypes.Id3v2);
					// Exactly one TRCK frame, holding "4", must remain: the new track replaces the
					// old frame instead of being added beside it.
					Assert.Equal("4", ((TagLib.Id3v2.TextInformationFrame)Assert.Single(tag.GetFrames("TRCK"))).Text.Single());
					Assert.Equal(2004u, f.Tag.Year);
				}
			});
		}

		[Fact]
		public void SaveErrorIsReportedForThatFile()
		{
			Ui.Run(() => {
				string a = temp.Audio("a.mp3", 1);
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(temp.Path, false);
					// A date that is not a year makes this file's save fail.
					File("a.mp3").Date = "May 2004";
					string errors = bf.SaveChanges();
					Assert.StartsWith("a.mp3 : ", errors);
					// The failed file keeps its pending changes.
					Assert.True(File("a.mp3").HasChanges);
				}
			});
		}

		[Fact]
		public void RemoveAndMoveRows()
		{
			Ui.Run(() => {
				temp.Audio("a.mp3", 1);
				temp.Audio("b.ogg", 1);
				temp.Audio("c.ogg", 1);
				using (Window w = new Window()) {
					FileBrowser bf = w.Get<FileBrowser>("bf");
					bf.AddFolder(temp.Path, false);
					string[] before = Singleton.FileProcessList.Select(f => f.InputFilename).ToArray();
					// The current file moves one row down, swapping the first two, and stays
					// current.
					bf.MoveCurrent(1);
					Assert.Equal(new[] { before[1], before[0], before[2] }, Singleton.FileProcessList.Select(f => f.InputFilename));
					Assert.Same(Singleton.FileProcessList[1], bf.CurrentFile);
					bf.CurrentFile.Artist = "Changed";
					// Removing a changed file asks first; the answer in effect does not remove it,
					// so the list keeps 3.
					bf.RemoveSelected();
					Assert.Contains(before[0], Assert.Single(w.Dialogs));
					Assert.Equal(3, Singleton.FileProcessList.Count);
					// With Yes as the answer, the same remove goes through.
					w.Answer = DialogResult.Yes;
					bf.RemoveSelected();
					Assert.Equal(new[] { before[1], before[2] }, Singleton.FileProcessList.Select(f => f.InputFilename));
				}
			});
		}

		[Fact]
		public void ClosingWithUnsavedChangesAsksFirst()
		{
			Ui.Run(() => {
				temp.Audio("a.ogg", 1);
				using (Window w = new Window()) {
					w.Get<FileBrowser>("bf").AddFolder(temp.Path, false);
					File("a.ogg").Title = "Unsaved";
					// Closing with an unsaved title shows the quit warning, and the form must stay
					// open.
					w.Form.Close();
					Assert.Contains(ResourceStrings.sQuitWithoutSaving, Assert.Single(w.Dialogs));
					Assert.True(w.Form.Visible);
				}
			});
		}
	}
}
