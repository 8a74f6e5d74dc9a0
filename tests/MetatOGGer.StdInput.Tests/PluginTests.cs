/*
 * Tests the MP3 and Ogg input plug-ins against files that ffmpeg generates, so ffmpeg must be on
 * the path. Each file is made in a directory unique to the test instance: the constructor creates
 * it and Dispose deletes it with its contents. Because xUnit builds a new instance per test, tests
 * share no files. A plug-in is opened by type name through reflection. Tags are then read, changed
 * and saved, and a second instance reads them back.
 */
using System;
using System.Diagnostics;
using System.IO;
using MetatOGGer.Plugins;
using MetatOGGer.StdInput;
using Xunit;

namespace MetatOGGer.StdInput.Tests
{
	public class PluginTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "stdinput-" + Guid.NewGuid().ToString("N"));

		public PluginTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>Two seconds of tone in the given format, tagged by ffmpeg.</summary>
		internal static string MakeAudio(string dir, string name, string codecArgs)
		{
			// ffmpeg generates a 440 Hz sine in stereo at 44100 Hz, encodes it with codecArgs and
			// writes seven tags; a non-zero exit code fails the test.
			string path = Path.Combine(dir, name);
			var psi = new ProcessStartInfo("ffmpeg", "-y -loglevel error -f lavfi -i sine=frequency=440:duration=2 -ac 2 -ar 44100 " + codecArgs +
				" -metadata artist=\"Some Artist\" -metadata title=\"Some Title\" -metadata album=\"Some Album\" -metadata track=3" +
				" -metadata date=2004 -metadata genre=Rock -metadata mood=Calm \"" + path + "\"") { UseShellExecute = false };
			using (Process p = Process.Start(psi)) {
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
			return path;
		}

		// The host opens a plug-in as FileProcess does: by the type the [InputFile] table names.
		static IMetatoggerPlugin Open(string typeName, string path)
		{
			// With true, GetType throws if the type is missing; the plug-in is then built by its
			// constructor that takes the file path.
			Type type = typeof(Ogg).Assembly.GetType("MetatOGGer.StdInput." + typeName, true);
			return (IMetatoggerPlugin)Activator.CreateInstance(type, path);
		}

		public static TheoryData<string, string, string> Formats = new TheoryData<string, string, string> {
			{ "MP3", "a.mp3", "-c:a libmp3lame -b:a 128k" },
			{ "Ogg", "a.ogg", "-c:a libvorbis -b:a 128k" },
		};

		[Theory, MemberData(nameof(Formats))]
		public void OpenReportsTagsAndStreamFacts(string type, string name, string codec)
		{
			IMetatoggerPlugin file = Open(type, MakeAudio(dir, name, codec));

			Assert.Equal("Some Artist", file.Artist);
			Assert.Equal("Some Title", file.Title);
			Assert.Equal("Some Album", file.Album);
			Assert.Equal("3", file.TrackNumber);
			Assert.Equal("2004", file.Date);
			Assert.Equal("Rock", file.Genre);
			Assert.Equal("Calm", Assert.Single(file.OtherTags["MOOD"]));
			Assert.Equal(44100, file.SampleRate);
			// The ranges around the generated 2 seconds and the requested 128k accept what each
			// encoder reports.
			Assert.InRange(file.Duration, 1.9, 2.2);
			Assert.InRange(file.BitrateNominal, 100000, 160000);
			Assert.Contains("Stereo", file.ChannelsMode);
			// Extension keeps the dot: "a.mp3" gives ".mp3".
			Assert.Equal(name.Substring(1), file.Extension);
		}

		[Theory, MemberData(nameof(Formats))]
		public void ChangedTagsAreSavedAndReadBack(string type, string name, string codec)
		{
			string path = MakeAudio(dir, name, codec);
			IMetatoggerPlugin file = Open(type, path);
			// Setting Title to null removes it, and ClearAllOtherTag drops MOOD. Other-tag names
			// come back uppercased, so "extra" and "EXTRA" end as one key holding "one" then
			// "two".
			file.Artist = "New Artist";
			file.Title = null;
			file.TrackNumber = "7";
			file.Comment = "Nice";
			file.ClearAllOtherTag();
			file.AddOtherTag("Conductor", "Someone");
			file.AddOtherTag("extra", "one");
			file.AddOtherTag("EXTRA", "two");
			file.SaveTag();

			IMetatoggerPlugin again = Open(type, path);
			Assert.Equal("New Artist", again.Artist);
			Assert.Null(again.Title);
			Assert.Equal("Some Album", again.Album);
			Assert.Equal("7", again.TrackNumber);
			Assert.Equal("Nice", again.Comment);
			Assert.False(again.OtherTags.ContainsKey("MOOD"));
			Assert.Equal(new[] { "Someone" }, again.OtherTags["CONDUCTOR"]);
			Assert.Equal(new[] { "one", "two" }, again.OtherTags["EXTRA"]);
			Assert.InRange(again.Duration, 1.9, 2.2);
		}

		[Theory, MemberData(nameof(Formats))]
		public void FileOfAnotherFormatFails(string type, string name, string codec)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, new string('x', 5000));
			// Activator wraps the constructor's exception in a TargetInvocationException, so the
			// TagLib error is the inner one.
			Exception e = Assert.ThrowsAny<Exception>(() => Open(type, path));
			Assert.IsType<TagLib.CorruptFileException>(e.InnerException);
		}

		[Fact]
		public void Mp3TrackThatIsNotANumberStopsTheSaveAndLeavesTheFile()
		{
			string path = MakeAudio(dir, "b.mp3", "-c:a libmp3lame");
			byte[] before = File.ReadAllBytes(path);
			IMetatoggerPlugin file = Open("MP3", path);
			// The failed save must leave the file byte for byte as it was.
			file.TrackNumber = "three";
			Assert.Throws<FormatException>(() => file.SaveTag());
			Assert.Equal(before, File.ReadAllBytes(path));
		}

		[Fact]
		public void Mp3TrackWithTotalAndFullDateAreSavedAsNumbers()
		{
			string path = MakeAudio(dir, "d.mp3", "-c:a libmp3lame");
			IMetatoggerPlugin file = Open("MP3", path);
			// "3/12" is read back as track 3 and "2005-05-01" as year 2005.
			file.TrackNumber = "3/12";
			file.Date = "2005-05-01";
			file.SaveTag();
			IMetatoggerPlugin again = Open("MP3", path);
			Assert.Equal("3", again.TrackNumber);
			Assert.Equal("2005", again.Date);
		}

		[Fact]
		public void Mp3ExtraValuesOfAStandardFieldGoToUserText()
		{
			string path = MakeAudio(dir, "c.mp3", "-c:a libmp3lame");
			IMetatoggerPlugin file = Open("MP3", path);
			// Genre already holds Rock, so the added GENRE value is kept under OtherTags instead
			// of replacing it.
			file.AddOtherTag("GENRE", "Pop");
			file.SaveTag();
			IMetatoggerPlugin again = Open("MP3", path);
			Assert.Equal("Rock", again.Genre);
			Assert.Equal(new[] { "Pop" }, again.OtherTags["GENRE"]);
		}
	}
}
