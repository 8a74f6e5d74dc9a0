using System.IO;
using Lumisoft.IO;

namespace Metatogger.Business;

internal static class FileOperation
{
	/// <summary>
	/// Sends a file to the recycle bin, throwing when that fails.
	/// </summary>
	public static void MoveToRecycleBin(string path)
	{
		if (!File2.TryMoveToRecycleBin(path))
			throw new IOException($"Cannot move {path} to the recycle bin.");
	}
}
