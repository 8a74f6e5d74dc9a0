/*
 * Tests the cover database and cover pictures. The database test writes a small SQLite file with
 * full-text tables at the path the program reads. It then clears the connection pools, so the
 * database singleton opens that file, and checks the counts, pattern search and word search.
 * Finally it checks that deleting the file makes searches and the date null. The picture tests
 * make images with ffmpeg in an AudioFiles folder that each test instance deletes on Dispose, then
 * check size reading, the refusal of data that is no picture, and saving to a folder file.
 */
using System.Data.SQLite;
using Metatogger.Data;
using Xunit;

namespace Metatogger.Tests;

public class CoverDatabaseTests
{
	// The cover tool searches the cover database (a downloaded SQLite file with full-text tables) by artist and album.
	[Fact]
	public void CoversAreFoundByArtistAndAlbumUntilTheDatabaseIsDeleted()
	{
		// The cover database folder may not exist yet under the tests' own application data
		// folder, and SQLite cannot create a file in a missing folder.
		Directory.CreateDirectory(Path.GetDirectoryName(AppInfo.DatabaseCoverFilePath)!);
		using (var connection = new SQLiteConnection($"Data Source={AppInfo.DatabaseCoverFilePath}"))
		{
			connection.Open();
			using var command = connection.CreateCommand();
			// t_release ties a title rowid of t_release_name and an artist rowid of t_artist_name
			// to a cover URL, width and height. Rows 1 and 2 give Ann Artist two releases, and row
			// 3 gives Bob Band one.
			command.CommandText = """
				CREATE VIRTUAL TABLE t_artist_name USING fts4(c_name);
				CREATE VIRTUAL TABLE t_release_name USING fts4(c_name);
				CREATE TABLE t_release (c_title INTEGER, c_artist INTEGER, c_coverarturl TEXT, c_coverartwidth INTEGER, c_coverartheight INTEGER);
				CREATE TABLE t_stat (c_name TEXT, c_stat INTEGER, c_date TEXT);
				INSERT INTO t_artist_name (rowid, c_name) VALUES (1, 'Ann Artist'), (2, 'Bob Band');
				INSERT INTO t_release_name (rowid, c_name) VALUES (1, 'First Light'), (2, 'Second Wind'), (3, 'First Steps');
				INSERT INTO t_release VALUES (1, 1, 'http://127.0.0.1/1.jpg', 600, 600), (2, 1, 'http://127.0.0.1/2.jpg', 500, 400), (3, 2, 'http://127.0.0.1/3.jpg', 300, 300);
				INSERT INTO t_stat VALUES ('releases', 3, '2024-05-01');
				""";
			command.ExecuteNonQuery();
		}
		// Pooled connections are closed so that none keeps the file open when the singleton reads
		// it and later deletes it.
		SQLiteConnection.ClearAllPools();
		DiscogsDatabase database = DiscogsDatabase.Instance;

		Assert.True(database.CheckDatabase());
		Assert.Equal(3, database.TotalCovers);
		Assert.Equal(new DateTime(2024, 5, 1), database.Date);

		// The trailing % matches any end of the artist name, so both of Ann Artist's releases
		// return in no set order, hence the Order call.
		List<Cover> byArtist = database.Search("Ann%", null, false)!;
		Assert.Equal(["First Light", "Second Wind"], byArtist.Select(c => c.Release).Order());
		// An exact artist and album pair picks the one release with the 500 by 400 cover.
		Cover cover = database.Search("Ann Artist", "Second Wind", false)!.Single();
		Assert.Equal(("http://127.0.0.1/2.jpg", 500, 400), (cover.Url, cover.Width, cover.Height));
		// Full-text search matches words.
		Assert.Equal(["Ann Artist", "Bob Band"], database.Search(null, "first", true)!.Select(c => c.Artist));

		// Once the file is deleted, searches and Date give null instead of failing.
		database.DeleteDatabase();
		Assert.False(File.Exists(AppInfo.DatabaseCoverFilePath));
		Assert.Null(database.Search("Ann%", null, false));
		Assert.Null(database.Date);
	}
}

/// <summary>
/// xUnit makes a new instance for each test, so each test gets its own AudioFiles folder.
/// </summary>
public class CoverPictureTests : IDisposable
{
	private readonly AudioFiles files = new();

	public void Dispose() => files.Dispose();

	/// <summary>
	/// Writes one solid-colour frame with ffmpeg; size is width by height, such as "64x48", and the
	/// extension of name chooses the image format.
	/// </summary>
	private string Picture(string name, string size)
	{
		string path = Path.Combine(files.Folder, name);
		using var process = System.Diagnostics.Process.Start("ffmpeg", $"-nostdin -v error -y -f lavfi -i color=c=blue:s={size} -frames:v 1 \"{path}\"")!;
		process.WaitForExit();
		return path;
	}

	// A cover from a tag or a folder file knows its size; data that is no picture counts as a cover error.
	[Theory]
	[InlineData("cover.jpg")]
	[InlineData("cover.png")]
	[InlineData("cover.bmp")]
	[InlineData("cover.gif")]
	public void PictureSizeIsRead(string name)
	{
		Cover cover = Cover.FromFile(Picture(name, "64x48"));

		Assert.True(cover.IsValid);
		Assert.Equal((64, 48), (cover.Width, cover.Height));
	}

	[Fact]
	public void DataThatIsNoPictureIsAnInvalidCover()
	{
		// Neither plain text nor a three-byte array that is no complete picture counts as a valid
		// cover.
		Assert.False(new Cover("not a picture"u8.ToArray()).IsValid);
		Assert.False(new Cover([0xFF, 0xD8, 0xFF]).IsValid);
	}

	// Copying tag covers into folders writes the picture data; a cover of the database must be downloaded first.
	[Fact]
	public void CoverIsSavedToAFolderFile()
	{
		byte[] data = File.ReadAllBytes(Picture("source.png", "8x8"));
		string target = Path.Combine(files.Folder, "folder.jpg");

		Cover.SaveCoverTo(new Cover(data), target);

		Assert.Equal(data, File.ReadAllBytes(target));
		// A cover built from artist, album, URL and size holds no picture data yet, so saving it
		// throws.
		Assert.Throws<InvalidOperationException>(() => Cover.SaveCoverTo(new Cover("A", "B", "http://127.0.0.1/x.jpg", 1, 1), target));
	}
}
