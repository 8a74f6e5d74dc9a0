using System.Diagnostics;
using System.Xml.Linq;
using Metatogger.Business;
using Metatogger.Data;
using Xunit;
using Zenlavan.Audio;

namespace Metatogger.Tests;

// Jobs of the main window that rest on WPF-free classes: trash, the suggestion lists of the tag editors, the player.
public class WindowJobsTests
{
	// Trash (OutputWindowPresenter.TrashItemsExecute) moves file after file; one that cannot be moved is reported with
	// the other per-file failures instead of ending the loop (and the program). Here no file can go to a recycle bin.
	[Fact]
	public void TrashReportsALockedFileAndGoesOn()
	{
		string folder = Directory.CreateTempSubdirectory("metatogger-trash").FullName;
		string path = Path.Combine(folder, "locked.ogg");
		File.WriteAllText(path, "audio");
		var exceptions = new List<Exception>();

		using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			FileOperation.MoveToRecycleBin(path, exceptions);

		Assert.Contains(path, Assert.Single(exceptions).Message);
		Assert.True(File.Exists(path));
		Directory.Delete(folder, true);
	}

	// TagEditor takes the list of a genre, language or (typed) track number editor from these App.xaml resources.
	[Theory]
	[InlineData("languagesData", "eng")]
	[InlineData("tracknumberData", "12")]
	public void TagEditorListsAreAppResources(string key, string item)
	{
		string appXaml = Path.Combine(AppContext.BaseDirectory, "../../../../../015_Metatogger/MetatoggerWpf/App.xaml");
		XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
		XElement resource = XDocument.Load(appXaml).Descendants().Single(e => (string)e.Attribute(x + "Key") == key);

		Assert.Equal("clr-namespace:Metatogger.Data", resource.Name.NamespaceName);
		var list = (List<string>)Activator.CreateInstance(typeof(GenreCollection).Assembly.GetType("Metatogger.Data." + resource.Name.LocalName, true)!)!;
		Assert.Contains(item, list);
	}

	// Play: the row shows the file as playing until PlayerStopped, which comes at the end of the file; a file ffprobe
	// cannot read is refused and nothing plays.
	[Fact]
	public void PlayerStopsAtTheEndOfTheFileAndRefusesAnUnreadableOne()
	{
		using var audio = new AudioFiles();
		string path = audio.MakeFrom("short.ogg", "sine=frequency=440:duration=1:sample_rate=44100");
		string text = Path.Combine(audio.Folder, "notes.txt");
		File.WriteAllText(text, "not audio");
		using var player = new FFmpegAudioPlayer();
		using var stopped = new ManualResetEventSlim();
		player.PlayerStopped += (s, e) => stopped.Set();

		var clock = Stopwatch.StartNew();
		player.Play(path);
		Assert.Equal(path, player.PlayingFile);
		Assert.True(stopped.Wait(TimeSpan.FromSeconds(30)));
		Assert.InRange(clock.Elapsed.TotalSeconds, 0.9, 30);
		Assert.Null(player.PlayingFile);

		Assert.Throws<InvalidDataException>(() => player.Play(text));
		Assert.Null(player.PlayingFile);
	}
}
