/*
 * Tests both audio formats through the path the program takes. FilterBuilder scans the format
 * assembly and maps an extension to a format type; an instance of that type is created and
 * ReadTags loads the file. ffmpeg makes the files in a per-instance AudioFiles folder, and
 * MemberData runs each theory once for .mp3 and once for .ogg. A save goes ClearTags, then AddTag
 * for every value, then SaveTags. Each check reopens the file with a fresh format, so it sees what
 * was written to disk and not what is held in memory.
 */
using Metatogger.Data;
using Metatogger.Formats;
using Metatogger.Plugins;
using Xunit;

namespace Metatogger.Tests;

public class FileFormatTests : IDisposable
{
	private readonly AudioFiles files = new();

	public void Dispose() => files.Dispose();

	/// <summary>
	/// Each extension runs as a separate test case with a fresh instance, and so with its own
	/// folder.
	/// </summary>
	public static TheoryData<string> Extensions => new() { ".mp3", ".ogg" };

	// Opening: the list asks the format of the extension, which reads the file's tags and stream facts.
	private static IMetatoggerFileFormat Open(string path)
	{
		// GetFormat gives null for an unknown extension; that null would then make CreateInstance
		// throw here.
		Type type = new FilterBuilder(typeof(Mp3FileFormat).Assembly).GetFormat(Path.GetExtension(path))!;
		var format = (IMetatoggerFileFormat)Activator.CreateInstance(type)!;
		format.ReadTags(path);
		return format;
	}

	[Theory]
	[MemberData(nameof(Extensions))]
	public void ReadsTagsAndStreamFacts(string extension)
	{
		string path = files.Make("song" + extension, "artist=Ann Artist", "title=A Song", "album=The Album", "track=3", "date=2001", "genre=Rock", "comment=Nice");

		IMetatoggerFileFormat format = Open(path);
		Dictionary<string, List<string>> tags = format.GetAllTags();

		Assert.Equal(["Ann Artist"], tags["ARTIST"]);
		Assert.Equal(["A Song"], tags["TITLE"]);
		Assert.Equal(["The Album"], tags["ALBUM"]);
		Assert.Equal(["3"], tags["TRACKNUMBER"]);
		Assert.StartsWith("2001", tags["DATE"][0]);
		Assert.Equal(["Rock"], tags["GENRE"]);
		// ffmpeg writes a comment as ID3 COMM, but as the Vorbis DESCRIPTION field.
		Assert.Equal(["Nice"], tags[extension == ".mp3" ? "COMMENT" : "DESCRIPTION"]);
		Assert.Equal(extension == ".mp3" ? "MP3" : "Vorbis", format.Codec);
		Assert.False(string.IsNullOrEmpty(format.CodecVersion));
		Assert.Equal(2, format.Channels);
		Assert.Equal(44100, format.SampleRate);
		Assert.InRange(format.Duration, 2.5f, 3.5f);
		Assert.True(format.Bitrate > 0);
	}

	// Saving: AudioFile clears the format's tags, adds every value it holds, then saves.
	[Theory]
	[MemberData(nameof(Extensions))]
	public void ChangedAddedAndClearedTagsAreWrittenToTheFile(string extension)
	{
		string path = files.Make("edit" + extension, "artist=Old", "title=Title", "comment=Gone");
		IMetatoggerFileFormat format = Open(path);
		Dictionary<string, List<string>> tags = format.GetAllTags();
		// One tag gets two values, COMMENT is removed, and two tags are added, one of them holding
		// a newline. This checks multiple values, removal and multi-line text in one save.
		tags["ARTIST"] = ["New", "Second"];
		tags.Remove("COMMENT");
		tags["MOOD"] = ["Calm"];
		tags["LYRICS"] = ["line one\nline two"];

		// Clearing first is what drops a tag missing from the dictionary; adding alone would leave
		// the file's COMMENT in place.
		format.ClearTags();
		foreach (var tag in tags)
			foreach (string value in tag.Value)
				format.AddTag(tag.Key, value);
		format.SaveTags();

		Dictionary<string, List<string>> read = Open(path).GetAllTags();
		Assert.Equal(["New", "Second"], read["ARTIST"]);
		Assert.Equal(["Title"], read["TITLE"]);
		Assert.Equal(["Calm"], read["MOOD"]);
		Assert.Equal(["line one\nline two"], read["LYRICS"]);
		Assert.False(read.ContainsKey("COMMENT"));
	}

	[Theory]
	[MemberData(nameof(Extensions))]
	public void CoverIsStoredAndCleared(string extension)
	{
		string path = files.Make("cover" + extension, "title=Covered");
		string picture = Path.Combine(files.Folder, "cover.png");
		// An 8 by 8 PNG made by ffmpeg is the cover; the exact same bytes must be read back after
		// saving.
		var make = System.Diagnostics.Process.Start("ffmpeg", $"-nostdin -v error -y -f lavfi -i color=c=red:s=8x8 -frames:v 1 \"{picture}\"")!;
		make.WaitForExit();
		byte[] png = File.ReadAllBytes(picture);

		IMetatoggerFileFormat format = Open(path);
		Assert.True(format.HasCoverSupport);
		Assert.Equal(0, format.ArtsCount);
		format.CoverArt = png;
		format.SaveTags();

		IMetatoggerFileFormat read = Open(path);
		Assert.Equal(1, read.ArtsCount);
		Assert.Equal(png, read.CoverArt);
		Assert.Equal(["Covered"], read.GetAllTags()["TITLE"]);

		// The removal is checked only after SaveTags, by reopening the file.
		read.ClearArts();
		read.SaveTags();
		Assert.Equal(0, Open(path).ArtsCount);
	}

	// A file whose content is not of its extension's format fails to open (the open job reports it).
	[Fact]
	public void FileOfAnotherFormatIsRefused()
	{
		string mp3 = files.Make("real.mp3", "title=T");
		string fakeOgg = Path.Combine(files.Folder, "fake.ogg");
		// The copy keeps MP3 content under an .ogg name, so the Ogg format must reject it. Text
		// under an .mp3 name is rejected by TagLib as a corrupt file.
		File.Copy(mp3, fakeOgg);
		string text = Path.Combine(files.Folder, "text.mp3");
		File.WriteAllText(text, "not audio at all");

		Assert.ThrowsAny<Exception>(() => Open(fakeOgg));
		Assert.Throws<TagLib.CorruptFileException>(() => Open(text));
	}

	[Fact]
	public void FormatsAreFoundByExtensionForTheOpenDialog()
	{
		var filters = new FilterBuilder(typeof(Mp3FileFormat).Assembly);

		// The lookup accepts any case and an extension without its dot. The dialog filter starts
		// with one entry covering every extension, then has one entry per format.
		Assert.Equal(2, filters.Count);
		Assert.Equal(typeof(Mp3FileFormat), filters.GetFormat(".MP3"));
		Assert.Equal(typeof(OggVorbisFileFormat), filters.GetFormat("ogg"));
		Assert.Null(filters.GetFormat(".flac"));
		Assert.Equal("Audio|*.mp3;*.ogg|MP3 (*.mp3)|*.mp3|Ogg Vorbis (*.ogg)|*.ogg", filters.ToDialogFilter("Audio"));
	}
}
