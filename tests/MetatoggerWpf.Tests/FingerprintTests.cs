using Chromaprint;
using DevExpress.Mvvm;
using Metatogger.Business;
using Metatogger.Data;
using Xunit;

namespace Metatogger.Tests;

public class FingerprintTests : IDisposable
{
	private readonly AudioFiles files = new();

	public void Dispose() => files.Dispose();

	// Two tunes of 12 s: a note every quarter second, picked by different rules.
	private const string TuneA = "aevalsrc=0.5*sin(2*PI*t*(220+40*mod(floor(t*4)*7\\,13))):s=44100:d=12";
	private const string TuneB = "aevalsrc=0.5*sin(2*PI*t*(260+35*mod(floor(t*4)*5\\,11))):s=44100:d=12";

	private static int[] Fingerprint(string path) => ChromaprintContext.Compute(ChromaprintContext.Decode(path, 0));

	// The duplicate search groups a file with those at least Settings.SimilarityLevel (80 by default) percent alike.
	[Fact]
	public void TwoEncodingsOfOneRecordingAreAlikeAndAnotherRecordingIsNot()
	{
		int[] mp3 = Fingerprint(files.MakeFrom("a.mp3", TuneA));
		int[] ogg = Fingerprint(files.MakeFrom("a.ogg", TuneA));
		int[] other = Fingerprint(files.MakeFrom("b.mp3", TuneB));

		Assert.InRange(mp3.Length, 90, 100);
		Assert.True(FingerprintComparer.Similarity(mp3, ogg) >= 90, $"same recording: {FingerprintComparer.Similarity(mp3, ogg)}");
		Assert.True(FingerprintComparer.Similarity(mp3, other) < 80, $"other recording: {FingerprintComparer.Similarity(mp3, other)}");
		// A copy that starts a little later is still found.
		Assert.True(FingerprintComparer.Similarity(mp3, mp3[5..]) >= 95);
	}

	// Fingerprints are kept per file and follow the file when saving renames, moves or copies it.
	[Fact]
	public async Task CachedFingerprintFollowsTheFile()
	{
		FingerprintCache cache = FingerprintCache.Instance;
		cache.AutoUpdateDatabase();
		string first = Path.Combine(files.Folder, "first.ogg"), moved = Path.Combine(files.Folder, "moved.ogg"), copy = Path.Combine(files.Folder, "copy.ogg");
		int[] words = [.. Enumerable.Range(1, 40)];

		await cache.InsertFingerprint(first, words);
		Assert.True(cache.HasFingerprint(first));
		Assert.Equal(words, await cache.GetFingerprint(first, 0));
		// Eight words a second.
		Assert.Equal(words[..16], await cache.GetFingerprint(first, 2));

		Messenger.Default.Send(new AudioFileFullPathChanged(first, moved, FileProcess.Move));
		Assert.False(cache.HasFingerprint(first));
		Assert.Equal(words, await cache.GetFingerprint(moved, 0));

		Messenger.Default.Send(new AudioFileFullPathChanged(moved, copy, FileProcess.Copy));
		Assert.True(cache.HasFingerprint(moved));
		Assert.True(cache.HasFingerprint(copy));
		Assert.Null(await cache.GetFingerprint(Path.Combine(files.Folder, "none.ogg"), 0));
	}

	// Tagging from a fingerprint computes the fingerprint of the file once; a file changed since is computed again.
	[Fact]
	public async Task AcoustIdFingerprintIsComputedOnceUntilTheFileChanges()
	{
		var database = new SQLiteChromaprintDatabase(Path.Combine(files.Folder, "Chromaprint.db"));
		string path = files.MakeFrom("tune.ogg", TuneA);

		using ChromaFingerprint first = await database.GetFingerprintAsync(path, 12, 120);
		Assert.InRange(first.Length, 90, 100);
		int[] words = first.Data;
		File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-1));
		using ChromaFingerprint again = await database.GetFingerprintAsync(path, 12, 120);
		Assert.Equal(words, again.Data);

		files.MakeFrom("tune.ogg", TuneB);
		using ChromaFingerprint changed = await database.GetFingerprintAsync(path, 12, 120);
		Assert.NotEqual(words, changed.Data);
		// Only the first seconds asked for are taken.
		using ChromaFingerprint part = await database.GetFingerprintAsync(path, 12, 5);
		Assert.InRange(part.Length, 30, 40);
		Assert.False(string.IsNullOrEmpty(part.GetBase64CompressedFingerprint()));
	}
}
