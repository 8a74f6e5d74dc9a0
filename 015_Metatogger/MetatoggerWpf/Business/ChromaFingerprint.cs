namespace Metatogger.Business;

/// <summary>
/// A Chromaprint fingerprint. Computing and caching it (SQLiteChromaprintDatabase) come with the fingerprint work.
/// </summary>
public sealed class ChromaFingerprint : IDisposable
{
	public int Length => 0;

	public string GetBase64CompressedFingerprint() => null;

	public void Dispose()
	{
	}
}

public sealed class SQLiteChromaprintDatabase
{
	public static SQLiteChromaprintDatabase Instance { get; } = new();

	public Task<ChromaFingerprint> GetFingerprintAsync(string path, double duration, int maxLengthInSeconds)
	{
		throw new NotSupportedException("Computing fingerprints is not available yet.");
	}
}
