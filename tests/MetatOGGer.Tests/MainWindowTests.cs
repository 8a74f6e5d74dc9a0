/*
 * Tests MetatOGGer's main window. Each test runs inside Ui.Run on the one shared UI thread and
 * drives MainForm through the Window helper: controls and handlers are reached by name, and modal
 * dialogs are answered and recorded in Window.Dialogs. The constructor resets Settings.Default and
 * turns off settings upgrade and the new-version check. Dispose resets the settings again and
 * deletes the temporary folder, because Settings and Singleton are static and outlive a test.
 * Several tests close the form and call Settings.Default.Reload to see what the next start of the
 * program would read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MetatOGGer.Properties;
using Xunit;

namespace MetatOGGer.Tests
{
	public class MainWindowTests : IDisposable
	{
		readonly TempFolder temp = new TempFolder();

		public MainWindowTests()
		{
			Settings.Default.Reset();
			Settings.Default.SettingsUpgradeNeeded = false;
			Settings.Default.CheckNewVersion = false;
		}

		public void Dispose()
		{
			Settings.Default.Reset();
			temp.Dispose();
		}

		[Fact]
		public void WindowOpensWithItsTabsAndToolButtonsSwitchThem()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					TabControl tabs = w.Get<MyTabControl>("tabControl1");
					// Tab page names are found by matching each page against MainForm's private
					// fields, which gives them in tab order.
					Assert.Equal(new[] { "tabManual", "tabAuto", "tabData", "tabClear", "tabRename" },
						tabs.TabPages.Cast<TabPage>().Select(t => typeof(MainForm).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).First(f => f.GetValue(w.Form) == t).Name));
					// A tool button selects its tab and leaves only itself checked; no dialog may
					// open.
					w.Click("tsbClearTags");
					Assert.Same(w.Get<TabPage>("tabClear"), tabs.SelectedTab);
					Assert.True(w.Get<ToolStripButton>("tsbClearTags").Checked);
					Assert.False(w.Get<ToolStripButton>("tsbManualTagging").Checked);
					w.Click("tsbRenameFileFromTags");
					Assert.Same(w.Get<TabPage>("tabRename"), tabs.SelectedTab);
					Assert.Empty(w.Dialogs);
				}
			});
		}

		[Fact]
		public void SearchTheDatabasePickAnAlbumAndSeeItsTracks()
		{
			Ui.Run(() => {
				Settings.Default.DatabasePath = temp.AlbumDatabase();
				using (Window w = new Window()) {
					// A non-exact search for "%Testers" finds both albums of "The Testers" in the
					// test database.
					w.Get<TextBox>("txtSearchArtist").Text = "%Testers";
					w.Call("btnSearch_Click");
					Button search = w.Get<Button>("btnSearch");
					// The search button is the end signal: messages are pumped until it is enabled
					// again.
					w.PumpUntil(() => search.Enabled);

					ListView albums = w.Get<ListView>("listAlbum");
					Assert.Equal(new[] { "First Light", "Second Wind" }, albums.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s));
					Assert.Equal("2 albums found", w.Get<ToolStripStatusLabel>("staPerf").Text);
					// Checking an album lists its tracks; lengths stored as 2000 and 4000 show as
					// 00:02 and 00:04.
					albums.Items.Cast<ListViewItem>().First(i => i.Text == "First Light").Checked = true;
					ListView tracks = w.Get<ListView>("listTrack");
					Assert.Equal(new[] { "Opening|The Testers|1|00:02", "Closing|The Testers|2|00:04" },
						tracks.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
					Assert.Empty(w.Dialogs);
				}
			});
		}

		[Fact]
		public void ExactSearchFindsOnlyTheWholeName()
		{
			Ui.Run(() => {
				Singleton.DataAccess.OpenDatabase(temp.AlbumDatabase());
				// An exact search on "Testers" does not match "The Testers", so it returns null
				// and FoundedAlbums is 0. Adding "Alone", a track of Second Wind, finds only that
				// album, whose release date is NULL in the database.
				Assert.Null(Singleton.DataAccess.Search("Testers", null, null, true));
				Assert.Equal(0, Singleton.DataAccess.FoundedAlbums);
				AlbumCollection found = Singleton.DataAccess.Search("The Testers", "Alone", null, true);
				Assert.Equal("Second Wind", found.Albums.Single().Name);
				Assert.Null(found.Albums.Single().Year);
			});
		}

		[Fact]
		public void SearchWithNoDatabaseAsksForOneAndRunsNothingWhenRefused()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					// Clearing Singleton's private static field data leaves no database open, so
					// the search asks for one; Answer stays No, which refuses it.
					typeof(Singleton).GetField("data", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
					w.Get<TextBox>("txtSearchTitle").Text = "Opening";
					w.Call("btnSearch_Click");
					Assert.Contains(w.Dialogs, d => d.Contains("Open"));
					Assert.True(w.Get<Button>("btnSearch").Enabled);
					Assert.Empty(w.Get<ListView>("listAlbum").Items);
				}
			});
		}

		[Fact]
		public void DatabaseStatisticsShowTheCounts()
		{
			Ui.Run(() => {
				Settings.Default.DatabasePath = temp.AlbumDatabase();
				using (Window w = new Window()) {
					w.Call("btnStat_Click");
					// The statistics dialog is described by its ListView items as name=value, with
					// the counts taken from t_stat.
					string stat = Assert.Single(w.Dialogs);
					Assert.StartsWith("StatForm", stat);
					Assert.Contains("Artists=1|Albums=2|Tracks=3|", stat);
				}
			});
		}

		[Fact]
		public void DatabaseWithoutStatisticsIsReportedAndForgotten()
		{
			Ui.Run(() => {
				string bad = Path.Combine(temp.Path, "empty.db");
				// An empty file has no statistics table, so an error message appears instead of
				// the statistics dialog.
				File.WriteAllBytes(bad, new byte[0]);
				Settings.Default.DatabasePath = bad;
				using (Window w = new Window()) {
					w.Call("btnStat_Click");
					Assert.Contains(w.Dialogs, d => d.Contains(ResourceStrings.sErrorDatabase));
					Assert.DoesNotContain(w.Dialogs, d => d.StartsWith("StatForm"));
				}
			});
		}

		[Fact]
		public void PatternsExportedThenImportedAndKeptAcrossRestarts()
		{
			Ui.Run(() => {
				string file = Path.Combine(temp.Path, "patterns.xml");
				using (Window w = new Window()) {
					// A rename pattern and an organize row (folder, pattern, flag) are added;
					// SerializePatterns returns the XML written to the export file.
					w.UsePattern("dataGridRename", "|ARTIST| - |TITLE|");
					w.UsePattern("dataGridOrganize", temp.Path, "|ARTIST|\\|ALBUM|", true);
					w.Get<SaveFileDialog>("saveExport").FileName = file;
					w.Answer = DialogResult.OK;
					File.WriteAllText(file, (string)w.Call("SerializePatterns"));
				}
				// After the reset the rename pattern is gone, so finding it later proves the
				// import worked.
				Settings.Default.Reset();
				Settings.Default.SettingsUpgradeNeeded = false;
				using (Window w = new Window()) {
					Assert.DoesNotContain(Rows(w, "dataGridRename"), r => r == "|ARTIST| - |TITLE|");
					w.Call("DeserializePatterns", File.ReadAllText(file));
					Assert.Contains("|ARTIST| - |TITLE|", Rows(w, "dataGridRename"));
					// Rows joins cells with '/', so the organize row reads folder/pattern/True.
					Assert.Contains(temp.Path + "/|ARTIST|\\|ALBUM|/True", Rows(w, "dataGridOrganize"));
					w.Form.Close();
				}
				// Closing saved the imported patterns; after Reload the organize row appears
				// exactly once.
				Settings.Default.Reload();
				using (Window w = new Window()) {
					Assert.Contains("|ARTIST| - |TITLE|", Rows(w, "dataGridRename"));
					Assert.Single(Rows(w, "dataGridOrganize"), r => r.StartsWith(temp.Path));
				}
			});
		}

		static string[] Rows(Window w, string grid)
		{
			// Skips the grid's new-row placeholder and the Preview column.
			return w.Get<DataGridView>(grid).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
				.Select(r => string.Join("/", r.Cells.Cast<DataGridViewCell>().Where(c => c.OwningColumn.HeaderText != "Preview").Select(c => Convert.ToString(c.Value)))).ToArray();
		}

		[Fact]
		public void UnreadablePatternFileIsReportedAndChangesNothing()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					int before = Rows(w, "dataGridTagFromFilename").Length;
					// The XML is cut off, so reading it fails with one dialog and no row added.
					w.Call("DeserializePatterns", "<Patterns><TagFromFilename>");
					Assert.Single(w.Dialogs);
					Assert.Equal(before, Rows(w, "dataGridTagFromFilename").Length);
				}
			});
		}

		[Fact]
		public void PatternWithUnpairedBarsIsMarkedAndNotExported()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					DataGridView g = w.Get<DataGridView>("dataGridRename");
					int row = g.Rows.Add("|ARTIST - |TITLE|");
					// DataGridViewCellValidatingEventArgs has no public constructor, so it is
					// built by reflection with column 0, the new row and the cell text. The
					// pattern with an unpaired bar gets the syntax error text and is left out of
					// the export.
					w.Call("dataGrid_CellValidating", g, (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { 0, row, "|ARTIST - |TITLE|" }, null));
					Assert.Equal(ResourceStrings.sSyntaxError, g[0, row].ErrorText);
					Assert.DoesNotContain("|ARTIST - |TITLE|", (string)w.Call("SerializePatterns"));
				}
			});
		}

		[Fact]
		public void LanguageChosenInTheMenuIsUsedAtTheNextStart()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					// OK answers the dialog that the language change opens.
					w.Answer = DialogResult.OK;
					w.Call("menuLanguages_Click", w.Get<ToolStripMenuItem>("menuFR"), EventArgs.Empty);
					Assert.Equal("fr", Settings.Default.Language);
					Assert.True(w.Get<ToolStripMenuItem>("menuFR").Checked);
					w.Form.Close();
				}
				Settings.Default.Reload();
				Assert.Equal("fr", Settings.Default.Language);
				// The next start is imitated by setting the UI culture to the saved language. The
				// former culture is restored in finally because every test runs on this thread.
				CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
				try {
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.Language);
					using (Window w = new Window()) {
						Assert.True(w.Get<ToolStripMenuItem>("menuFR").Checked);
						Assert.Equal("Prêt...", w.Get<ToolStripStatusLabel>("staReady").Text);
					}
				}
				finally {
					Thread.CurrentThread.CurrentUICulture = ui;
				}
			});
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					w.Call("menuAbout_Click");
					Assert.Contains("AboutForm: About MetatOGGer: MetatOGGer 1.0.0.0", Assert.Single(w.Dialogs));
				}
			});
		}

		[Fact]
		public void VersionCheckWithNoServerAnsweringSaysNothingAndRetriesLater()
		{
			Ui.Run(() => {
				// Port 0 lets the system pick a free port; once the listener stops, nothing
				// answers on it.
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				int port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				Settings.Default.UrlUpdate = "http://127.0.0.1:" + port + "/update?version={0}";
				using (Window w = new Window()) {
					w.Call("CheckUpdate", true);
					// After a second of waiting and pumping, no dialog has opened and LastUpdate
					// was not set to today, so the check is due again.
					Thread.Sleep(1000);
					Window.Pump();
					Assert.Empty(w.Dialogs);
					Assert.NotEqual(DateTime.Today, Settings.Default.LastUpdate);
				}
			});
		}

		[Fact]
		public void VersionCheckAddressIsKeptThroughCloseAndRestart()
		{
			Ui.Run(() => {
				// The address must stay at its default through two starts and closes.
				string address = (string)Settings.Default.Properties["UrlUpdate"].DefaultValue;
				for (int start = 0; start < 2; start++) {
					using (Window w = new Window())
						w.Form.Close();
					Settings.Default.Reload();
					Assert.Equal(address, Settings.Default.UrlUpdate);
				}
			});
		}

		[Fact]
		public void ClosingKeepsTheSettings()
		{
			Ui.Run(() => {
				using (Window w = new Window()) {
					// Closing the form saves both the menu flag and the pattern into
					// Settings.Expressions.
					w.Get<ToolStripMenuItem>("menuCheckNewVersion").Checked = true;
					w.UsePattern("dataGridTagFromFilename", "|TRACK|. |TITLE|");
					w.Form.Close();
				}
				Settings.Default.Reload();
				Assert.True(Settings.Default.CheckNewVersion);
				Assert.Contains("|TRACK|. |TITLE|", Settings.Default.Expressions);
			});
		}
	}
}
