using System.Collections.Generic;
using Metatogger.Data;

namespace Metatogger.Business;

/// <summary>
/// Acoustic fingerprints of files, kept in the FingerprintCache. Computing them and comparing them come with the
/// fingerprint work (issue: play, fingerprints, duplicates); until then a file without a cached fingerprint fails.
/// </summary>
internal static class Fingerprinter
{
	public static bool HasFingerprint(string path) => FingerprintCache.Instance.HasFingerprint(path);

	/// <summary>
	/// The fingerprint of the first lengthInSeconds of the file (0: all of it).
	/// </summary>
	public static async Task<int[]> GetFingerprintAsync(string path, int lengthInSeconds)
	{
		return await FingerprintCache.Instance.GetFingerprint(path, lengthInSeconds)
			?? throw new NotSupportedException("Computing fingerprints is not available yet.");
	}

	public static Task<List<AudioFile>> GetDuplicates(List<AudioFile> files, AudioFile file, int similarityLevel)
	{
		throw new NotSupportedException("Comparing fingerprints is not available yet.");
	}
}
