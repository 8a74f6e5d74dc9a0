/*
 * Tests round trips of saved state. Workspace lists go through XmlDataSerializer as a string, a
 * session goes through XmlSerializer to a file, and system settings go through a JSON file. Each
 * test instance gets a temporary folder, deleted on Dispose, for the files. Columns gives two
 * column settings used by both the workspace and the session tests: one with every value set, and
 * one with unset values (-1, None, zero width).
 */
using System.Xml.Serialization;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using Metatogger;
using Metatogger.Data;
using Xunit;

namespace Metatogger.Tests;

public class StateSerializationTests : IDisposable
{
	private readonly string folder = Directory.CreateTempSubdirectory("metatogger-tests").FullName;

	public void Dispose() => Directory.Delete(folder, true);

	/// <summary>
	/// Arguments are field name, sort index, sort order, visible, visible index, group index, width
	/// and fixed style, in the order the workspace test checks them.
	/// </summary>
	private static ColumnSettings[] Columns() =>
	[
		new("ARTIST", 0, ColumnSortOrder.Ascending, true, 1, 0, 120.5, FixedStyle.Left),
		new("SimilarityGroupId", -1, ColumnSortOrder.None, false, -1, -1, 0, FixedStyle.None)
	];

	// The main window keeps the user's workspaces as XML in Settings.GridWorkspaces and reads them back at start.
	[Fact]
	public void UserWorkspacesSurviveTheSettingsString()
	{
		// The second workspace is built from an action instead of columns. It reads back with its
		// name and user settings, but with no columns and no action.
		var workspaces = new List<WorkspaceSettings>
		{
			new("Mine", Columns(), UserSettings.ColumnWidths | UserSettings.Grouping),
			new("Fixed", () => { }, UserSettings.Grouping)
		};

		var read = XmlDataSerializer.Deserialize<List<WorkspaceSettings>>(XmlDataSerializer.Serialize(workspaces));

		Assert.Equal(["Mine", "Fixed"], read.Select(ws => ws.Name));
		Assert.Equal(UserSettings.ColumnWidths | UserSettings.Grouping, read[0].UserSettings);
		ColumnSettings artist = read[0].Columns[0];
		Assert.Equal(("ARTIST", 0, ColumnSortOrder.Ascending, true, 1, 0, 120.5, FixedStyle.Left),
			(artist.FieldName, artist.SortIndex, artist.SortOrder, artist.Visible, artist.VisibleIndex, artist.GroupIndex, artist.Width, artist.Fixed));
		// The action of a fixed workspace is code, not data.
		Assert.Null(read[1].ChangeWorkspace);
		Assert.Empty(read[1].Columns);
	}

	// Saving a session (.xms, and the recovery file) and opening it again, as the presenter does with XmlSerializer.
	[Fact]
	public void SessionKeepsFilesUnsavedEditsAndColumns()
	{
		var state = new ApplicationState
		{
			AudioFilesState =
			[
				new AudioFileState("/music/a.ogg")
				{
					// A false value is set so the round trip shows that false and true are both
					// kept.
					Activated = false,
					ChangedTags = [new TagState("ARTIST", ["One", "Two"]), new TagState("COMMENT", [])]
				},
				new AudioFileState("/music/b.mp3") { Activated = true }
			],
			Columns = Columns()
		};
		string path = Path.Combine(folder, "session.xms");
		var serializer = new XmlSerializer(typeof(ApplicationState));
		// Writing and reading use separate streams, so the file is complete and closed before it
		// is read.
		using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			serializer.Serialize(fs, state);

		ApplicationState read;
		using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			read = (ApplicationState)serializer.Deserialize(fs)!;

		Assert.Equal(["/music/a.ogg", "/music/b.mp3"], read.AudioFilesState.Select(s => s.Path));
		Assert.Equal([false, true], read.AudioFilesState.Select(s => s.Activated));
		TagState artist = read.AudioFilesState[0].ChangedTags[0];
		Assert.Equal("ARTIST", artist.Name);
		Assert.Equal(["One", "Two"], artist.Values);
		// A tag removed by the edit comes back with no value.
		Assert.Empty(read.AudioFilesState[0].ChangedTags[1].Values);
		Assert.Equal(["ARTIST", "SimilarityGroupId"], read.Columns.Select(c => c.FieldName));
	}

	// A file named by a session and again by a playlist or a folder is opened once.
	[Fact]
	public void SamePathGivesOneFileToOpen()
	{
		// The set counts two entries because states with equal paths are equal. HashSet.Add
		// ignores a later equal item, so the first one added, which is the activated one, is kept.
		var states = new HashSet<AudioFileState> { new("/music/a.ogg") { Activated = true }, new("/music/a.ogg"), new("/music/b.ogg") };

		Assert.Equal(2, states.Count);
		Assert.True(states.Single(s => s.Path == "/music/a.ogg").Activated);
	}

	[Fact]
	public void SystemSettingsAreWrittenAndReadBack()
	{
		string path = Path.Combine(folder, "sub", "SystemSettings.json");
		// The sub folder does not exist yet, so Save must create it.
		new SystemSettings { Language = "fr", DefaultCoverArtFilename = "cover.png", CoverSideToConstrain = Side.Height, MaxCoverSize = 800 }.Save(path);

		SystemSettings read = SystemSettings.Load(path);

		Assert.Equal(("fr", "cover.png", Side.Height, 800), (read.Language, read.DefaultCoverArtFilename, read.CoverSideToConstrain, read.MaxCoverSize));
		// The enum value is written by name, not as a number.
		Assert.Contains("\"Height\"", File.ReadAllText(path));
	}

	[Fact]
	public void MissingOrDamagedSystemSettingsGiveTheDefaults()
	{
		string damaged = Path.Combine(folder, "damaged.json");
		// A cut-off JSON document must give the defaults, just as a missing file does, instead of
		// throwing.
		File.WriteAllText(damaged, "{ \"MaxCoverSize\": ");

		foreach (SystemSettings read in new[] { SystemSettings.Load(Path.Combine(folder, "none.json")), SystemSettings.Load(damaged) })
		{
			Assert.Null(read.Language);
			Assert.Equal(new SystemSettings().MaxCoverSize, read.MaxCoverSize);
		}
	}
}
