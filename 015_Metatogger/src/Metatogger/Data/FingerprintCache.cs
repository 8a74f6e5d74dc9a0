/*
 * Stores audio fingerprints as raw int arrays, one cache file per audio path, named by a
 * case-insensitive hash of that path. The singleton creates the cache folder when it is first
 * used. AutoUpdateDatabase must be called before cache files follow audio files that are moved,
 * renamed, copied or linked. InsertFingerprint writes the whole array, and GetFingerprint can read
 * back just its leading part.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Metatogger.Properties;

namespace Metatogger.Data
{
	internal sealed class FingerprintCache
	{
		#region Singleton Pattern

		public static FingerprintCache Instance { get; } = new FingerprintCache();

		/// <summary>
		/// Memoizes each path's cache file path. Its case-insensitive keys agree with GetPathId,
		/// which also ignores case.
		/// </summary>
		private ConcurrentDictionary<string, string> fingerprintCachePath = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private FingerprintCache()
		{
			if (!Directory.Exists(AppInfo.FingerprintCacheFolder))
			{
				Directory.CreateDirectory(AppInfo.FingerprintCacheFolder);
			}
		}

		#endregion

		public void AutoUpdateDatabase()
		{
			Messenger.Default.Register<AudioFileFullPathChanged>(this, FullPathChanged);
		}

		private string GetCachePath(string path)
		{
			return fingerprintCachePath.GetOrAdd(path, p => Path.Combine(AppInfo.FingerprintCacheFolder, GetPathId(p)));
		}

		public bool HasFingerprint(string path)
		{
			return File.Exists(GetCachePath(path));
		}

		private void FullPathChanged(AudioFileFullPathChanged e)
		{
			string oldTempPath = GetCachePath(e.OldPath);

			// There is nothing to carry over when the old path has no cached fingerprint.
			if (!File.Exists(oldTempPath))
			{
				return;
			}

			string newTempPath = GetCachePath(e.NewPath);
			// Equal cache paths occur when the old and new paths differ only in case, so there is
			// nothing to move or copy.
			if (String.Equals(oldTempPath, newTempPath, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// A stale fingerprint at the destination is removed first, because File.Move and
			// File.Copy with these arguments do not overwrite.
			if (File.Exists(newTempPath))
			{
				File.Delete(newTempPath);
			}

			// Any other process kind stops here, with only the stale destination removed.
			if (e.FileProcess == FileProcess.Move || e.FileProcess == FileProcess.Rename)
			{
				File.Move(oldTempPath, newTempPath);
			}
			else if (e.FileProcess == FileProcess.Copy || e.FileProcess == FileProcess.SoftLink)
			{
				File.Copy(oldTempPath, newTempPath);
			}
		}

		private static byte[] EncodeFingerprint(int[] fingerprint)
		{
			// Each int takes four bytes in machine byte order through BitConverter; for example, 3
			// values give 12 bytes.
			byte[] data = new byte[fingerprint.Length * sizeof(int)];
			for (int i = 0; i < fingerprint.Length; i++)
			{
				Array.Copy(BitConverter.GetBytes(fingerprint[i]), 0, data, i * sizeof(int), sizeof(int));
			}
			return data;
		}

		private static int[] DecodeFingerprint(byte[] data)
		{
			// Integer division drops trailing bytes that do not fill a whole int, so 10 bytes
			// decode to 2 values.
			int[] fingerprint = new int[data.Length / sizeof(int)];
			for (int i = 0; i < fingerprint.Length; i++)
			{
				fingerprint[i] = BitConverter.ToInt32(data, i * sizeof(int));
			}
			return fingerprint;
		}

		public async Task InsertFingerprint(string path, int[] fingerprint)
		{
			string tempCachePath = GetCachePath(path);
			var data = EncodeFingerprint(fingerprint);
			// FileMode.Create truncates an existing cache file, so the new fingerprint fully
			// replaces the old one.
			using (FileStream fs = new FileStream(tempCachePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
			{
				await fs.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
			}
		}

		public async Task<int[]> GetFingerprint(string path, int lengthInSeconds)
		{
			var tempPath = GetCachePath(path);
			if (!File.Exists(tempPath))
			{
				return null;
			}

			byte[] data;
			using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
			{
				if (fs.Length == 0)
				{
					return null;
				}
				// A non-positive length reads the whole file. Otherwise 32 bytes (8 ints) are read
				// per second, capped at the file size. For example, 120 seconds asks for 3840
				// bytes, so a 2000-byte file yields 2000 bytes, or 500 values.
				int count = lengthInSeconds <= 0 ? (int)fs.Length : Math.Min(lengthInSeconds * sizeof(int) * 8, (int)fs.Length);
				data = new byte[count];
				await fs.ReadAsync(data, 0, count).ConfigureAwait(false);
			}
			return DecodeFingerprint(data);
		}

		private static string GetPathId(string path)
		{
			// The invariant-culture sort key with IgnoreCase makes paths that differ only in
			// letter case hash to the same id.
			byte[] sortKey = CultureInfo.InvariantCulture.CompareInfo.GetSortKey(path, CompareOptions.IgnoreCase).KeyData;

			// Use input string to calculate MD5 hash
			byte[] hashBytes;
			using (MD5 md5 = MD5.Create())
			{
				hashBytes = md5.ComputeHash(sortKey);
			}

			// Convert the byte array to hexadecimal string
			StringBuilder sb = new StringBuilder();
			// The sixteen MD5 bytes become a 32-character uppercase hex file name.
			foreach (byte t in hashBytes)
			{
				sb.Append(t.ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
