using Metatogger.Business;
using Xunit;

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
}
