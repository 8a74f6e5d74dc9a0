using Metatogger.Business;
using Xunit;

namespace Metatogger.Tests;

public class TagProcessorTests
{
	private static readonly Dictionary<string, string> tags = new()
	{
		["ARTIST"] = "Ann/Artist",
		["TITLE"] = "A Song",
		["TWO_DIGITS_TRACKNUMBER"] = "03"
	};

	[Fact]
	public void FormatTagsFillsTokensAndDropsUnknownOnes()
	{
		Assert.Equal("Ann/Artist - A Song", TagProcessor.FormatTags("|ARTIST| - |title|", tags));
		Assert.Equal("A Song ", TagProcessor.FormatTags("|title| |album|", tags));
		// Nothing left but blanks, or no template: no value.
		Assert.Null(TagProcessor.FormatTags("|album| ", tags));
		Assert.Null(TagProcessor.FormatTags(null, tags));
	}

	[Fact]
	public void TagsAreTakenFromTheFileName()
	{
		Dictionary<string, List<string>> read = TagProcessor.TagFromFilename("|tracknumber| - |fake| - |artist| - |title|", "07 - skip me - Ann - A Song.mp3");

		Assert.Equal(["07"], read["TRACKNUMBER"]);
		Assert.Equal(["Ann"], read["ARTIST"]);
		Assert.Equal(["A Song"], read["TITLE"]);
		Assert.False(read.ContainsKey("FAKE"));
	}

	[Fact]
	public void FileNameNotMatchingTheTemplateStopsAtTheMismatch()
	{
		Dictionary<string, List<string>> read = TagProcessor.TagFromFilename("|artist| - |title|", "Ann_A Song.ogg");

		Assert.Empty(read);
		Assert.Throws<ArgumentNullException>(() => TagProcessor.TagFromFilename(null!, "x.mp3"));
	}

	[Fact]
	public void RenameFromTagsDropsIncompleteGroupsAndInvalidCharacters()
	{
		Assert.Equal("03 - AnnArtist - A Song.mp3", TagProcessor.RenameFromTags("|two_digits_tracknumber| - |artist|< - |title|>< [|album|]>", tags, ".MP3"));
		// A template giving only blanks gives no name.
		Assert.Null(TagProcessor.RenameFromTags("< |album|>", tags, ".mp3"));
		// An opening bracket with no closing one is dropped.
		Assert.Equal("A Song.mp3", TagProcessor.RenameFromTags("<|title|", tags, ".mp3"));
	}

	[Fact]
	public void PathFromTagsKeepsTheTemplateFoldersButNoSeparatorFromValues()
	{
		string template = string.Join(Path.DirectorySeparatorChar, "", "music", "|artist|", "|title|");

		Assert.Equal(string.Join(Path.DirectorySeparatorChar, "", "music", "AnnArtist", "A Song"), TagProcessor.PathFromTags(template, tags));
		// A folder ending in a space is trimmed without touching the same text in the file name.
		template = string.Join(Path.DirectorySeparatorChar, "", "music", "|artist| ", "|artist| - |title|");
		Assert.Equal(string.Join(Path.DirectorySeparatorChar, "", "music", "AnnArtist", "AnnArtist - A Song"), TagProcessor.PathFromTags(template, tags));
	}

	// Without a network the AcoustID lookup is never reached for a missing or too short file.
	[Fact]
	public async Task FingerprintTaggingRefusesMissingFilesAndShortDurations()
	{
		await Assert.ThrowsAsync<FileNotFoundException>(() => TagProcessor.TagFromAcousticFingerprintAsync("/no/such/file.mp3", 200));

		string existing = Path.GetTempFileName();
		try
		{
			Assert.Empty(await TagProcessor.TagFromAcousticFingerprintAsync(existing, 2.5));
		}
		finally
		{
			File.Delete(existing);
		}
	}
}

public class TagNormalizerTests
{
	[Fact]
	public void NormalizeUppercasesAndRemovesCharactersNotAllowedInTagNames()
	{
		Assert.Equal("ARTISTNAME", TagNormalizer.Normalize("Artist.Name"));
		Assert.Equal("MOOD", TagNormalizer.Normalize("mood"));
		Assert.True(TagNormalizer.IsCorrect("MY_TAG"));
		Assert.False(TagNormalizer.IsCorrect("A[B]"));
		Assert.False(TagNormalizer.IsCorrect("  "));
	}

	// Tag names go into the XAML of the grid's cell templates.
	[Fact]
	public void ToXamlEscapesMarkupAndRefusesRejectedCharacters()
	{
		Assert.Equal(@"A\,B\{C\}&amp;D", TagNormalizer.ToXaml("A,B{C}&D", false));
		Assert.Equal("MY__TAG", TagNormalizer.ToXaml("MY_TAG", true));
		Assert.Throws<ArgumentException>(() => TagNormalizer.ToXaml("A.B", false));
	}
}
