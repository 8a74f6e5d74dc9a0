using System.Xml.Linq;
using Metatogger.Business;
using Metatogger.Data;
using Xunit;

namespace Metatogger.Tests;

// Jobs of the main window that rest on WPF-free classes: trash and the suggestion lists of the tag editors.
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
}
