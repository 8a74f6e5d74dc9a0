using System.IO;
using Lumisoft.IO;

namespace Metatogger.Business;

internal static class FileOperation
{
	/// <summary>
	/// Sends a file to the recycle bin; a file that cannot be moved there (locked, recycle-bin dialog cancelled, no
	/// recycle bin on this system) is added to exceptions instead, so the caller goes on with its other files.
	/// </summary>
	public static void MoveToRecycleBin(string path, List<Exception> exceptions)
	{
		try
		{
			if (!File2.TryMoveToRecycleBin(path))
				exceptions.Add(new IOException($"Cannot move {path} to the recycle bin."));
		}
		catch (Exception ex)
		{
			exceptions.Add(new IOException($"Cannot move {path} to the recycle bin: {ex.Message}", ex));
		}
	}
}
