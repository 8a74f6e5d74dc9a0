/*
 * Keeps acoustic fingerprints in an SQLite table so a file is decoded only when needed, and wraps
 * each int array in a disposable ChromaFingerprint. GetFingerprintAsync builds a key from the
 * path, the capped length and a stamp of the file's size and date. On a match it returns the
 * stored row; otherwise it decodes and fingerprints the file on the thread pool and stores the
 * result. One semaphore per database object runs these calls one at a time.
 */
using System.Data.SQLite;
using System.IO;
using Chromaprint;

namespace Metatogger.Business;

/// <summary>
/// An acoustic fingerprint as sent to AcoustID.
/// </summary>
public sealed class ChromaFingerprint(int[] data) : IDisposable
{
	public int[] Data { get; private set; } = data;

	public int Length => Data?.Length ?? 0;

	public string GetBase64CompressedFingerprint() => Data == null ? null : ChromaprintContext.Encode(Data);

	/// <summary>
	/// Drops the array; afterwards Length is 0 and GetBase64CompressedFingerprint returns null.
	/// </summary>
	public void Dispose() => Data = null;
}

/// <summary>
/// The fingerprints computed for AcoustID lookups, kept in an SQLite file (AppInfo.ChromaprintDatabaseFilePath) by path
/// and length; a file changed since (size or date) is computed again.
/// </summary>
public sealed class SQLiteChromaprintDatabase
{
	public static SQLiteChromaprintDatabase Instance { get; } = new(AppInfo.ChromaprintDatabaseFilePath);

	private readonly string connectionString;
	private readonly SemaphoreSlim gate = new(1, 1);

	public SQLiteChromaprintDatabase(string path)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		connectionString = new SQLiteConnectionStringBuilder { DataSource = path }.ToString();

		using var connection = Open();
		// The key is path and length only, so a file fingerprinted again after a change replaces
		// its old row through INSERT OR REPLACE rather than adding one.
		using var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS t_fingerprint (c_path TEXT NOT NULL, c_seconds INTEGER NOT NULL, c_stamp TEXT NOT NULL, c_data BLOB NOT NULL, PRIMARY KEY (c_path, c_seconds))", connection);
		command.ExecuteNonQuery();
	}

	private SQLiteConnection Open()
	{
		var connection = new SQLiteConnection(connectionString);
		connection.Open();
		return connection;
	}

	/// <summary>
	/// The fingerprint of the first min(duration, maxLengthInSeconds) seconds of the file.
	/// </summary>
	public async Task<ChromaFingerprint> GetFingerprintAsync(string path, double duration, int maxLengthInSeconds)
	{
		// Whole seconds, rounded up and capped: 187.3 s with a cap of 120 gives 120, and 45.2 s
		// gives 46.
		int seconds = (int)Math.Min(Math.Ceiling(duration), maxLengthInSeconds);
		var info = new FileInfo(path);
		// Size and last write time; if either differs, the SELECT below misses and the fingerprint
		// is computed again.
		string stamp = $"{info.Length}:{info.LastWriteTimeUtc.Ticks}";

		// Held across lookup, computation and insert, so two calls for one file cannot both
		// compute it.
		await gate.WaitAsync().ConfigureAwait(false);
		try
		{
			using var connection = Open();
			using (var select = new SQLiteCommand("SELECT c_data FROM t_fingerprint WHERE c_path = @path AND c_seconds = @seconds AND c_stamp = @stamp", connection))
			{
				select.Parameters.AddWithValue("@path", path);
				select.Parameters.AddWithValue("@seconds", seconds);
				select.Parameters.AddWithValue("@stamp", stamp);
				if (select.ExecuteScalar() is byte[] stored)
				{
					// The blob holds four bytes per value in the machine's byte order, as written
					// by the BlockCopy below.
					var cached = new int[stored.Length / 4];
					Buffer.BlockCopy(stored, 0, cached, 0, stored.Length);
					return new ChromaFingerprint(cached);
				}
			}

			int[] fingerprint = await Task.Run(() => ChromaprintContext.Compute(ChromaprintContext.Decode(path, seconds))).ConfigureAwait(false);
			var data = new byte[fingerprint.Length * 4];
			Buffer.BlockCopy(fingerprint, 0, data, 0, data.Length);

			using (var insert = new SQLiteCommand("INSERT OR REPLACE INTO t_fingerprint (c_path, c_seconds, c_stamp, c_data) VALUES (@path, @seconds, @stamp, @data)", connection))
			{
				insert.Parameters.AddWithValue("@path", path);
				insert.Parameters.AddWithValue("@seconds", seconds);
				insert.Parameters.AddWithValue("@stamp", stamp);
				insert.Parameters.AddWithValue("@data", data);
				insert.ExecuteNonQuery();
			}

			return new ChromaFingerprint(fingerprint);
		}
		finally
		{
			gate.Release();
		}
	}
}
