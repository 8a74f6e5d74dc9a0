using System.Numerics;

namespace Metatogger.Business;

/// <summary>
/// How alike two fingerprints are, in percent: the share of equal bits where they overlap best (one may start a few
/// steps after the other). Unrelated audio gives about 50, two encodings of one recording close to 100.
/// </summary>
public static class FingerprintComparer
{
	/// <summary>
	/// About two seconds of shift either way.
	/// </summary>
	private const int MaxOffset = 16;

	/// <summary>
	/// Overlaps shorter than this (about 2 s) are not compared.
	/// </summary>
	private const int MinOverlap = 16;

	public static int Similarity(int[] a, int[] b)
	{
		double best = 0;
		for (int offset = -MaxOffset; offset <= MaxOffset; offset++)
		{
			int start = Math.Max(0, -offset), end = Math.Min(a.Length, b.Length - offset);
			int overlap = end - start;
			if (overlap < MinOverlap)
				continue;

			long errors = 0;
			for (int i = start; i < end; i++)
				errors += BitOperations.PopCount((uint)(a[i] ^ b[i + offset]));

			best = Math.Max(best, 1 - errors / (32.0 * overlap));
		}
		return (int)Math.Round(best * 100);
	}
}
