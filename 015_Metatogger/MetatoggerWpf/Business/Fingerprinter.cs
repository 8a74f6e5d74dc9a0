using System.Collections.Generic;
using System.Linq;
using Chromaprint;
using Metatogger.Data;

namespace Metatogger.Business;

/// <summary>
/// Acoustic fingerprints of files, computed once and kept in the FingerprintCache, and the duplicate search on them.
/// </summary>
internal static class Fingerprinter
{
	public static bool HasFingerprint(string path) => FingerprintCache.Instance.HasFingerprint(path);

	/// <summary>
	/// The fingerprint of the first lengthInSeconds of the file (0: all of it); computed and cached when missing.
	/// </summary>
	public static async Task<int[]> GetFingerprintAsync(string path, int lengthInSeconds)
	{
		int[] fingerprint = await FingerprintCache.Instance.GetFingerprint(path, lengthInSeconds);
		if (fingerprint != null)
			return fingerprint;

		fingerprint = await Task.Run(() => ChromaprintContext.Compute(ChromaprintContext.Decode(path, 0)));
		await FingerprintCache.Instance.InsertFingerprint(path, fingerprint);
		return lengthInSeconds <= 0 ? fingerprint : fingerprint.Take(lengthInSeconds * 8).ToArray();
	}

	/// <summary>
	/// The files not yet in a group (SimilarityGroupId 0) whose fingerprint is at least similarityLevel percent like the file's.
	/// </summary>
	public static async Task<List<AudioFile>> GetDuplicates(List<AudioFile> files, AudioFile file, int similarityLevel)
	{
		int[] reference = await GetFingerprintAsync(file.FullPath, 0);
		var duplicates = new List<AudioFile>();

		foreach (AudioFile other in files.Where(f => f != file && f.SimilarityGroupId == 0))
		{
			int[] fingerprint = await FingerprintCache.Instance.GetFingerprint(other.FullPath, 0);
			if (fingerprint != null && FingerprintComparer.Similarity(reference, fingerprint) >= similarityLevel)
				duplicates.Add(other);
		}

		return duplicates;
	}
}
