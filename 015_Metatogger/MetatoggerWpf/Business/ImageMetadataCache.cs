using System.Collections.Concurrent;
using Metatogger.Data;

namespace Metatogger.Business;

/// <summary>
/// Cover pictures read from files, by path, so a folder's cover file is decoded once for all its tracks.
/// A path is forgotten when its file changes.
/// </summary>
internal static class ImageMetadataCache
{
	private static readonly ConcurrentDictionary<string, Cover> covers = new(StringComparer.OrdinalIgnoreCase);

	public static Cover GetImage(string path) => covers.GetOrAdd(path, Cover.FromFile);

	public static void RemoveImageMetadata(string path) => covers.TryRemove(path, out _);
}
