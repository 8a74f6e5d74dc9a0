using System.IO;
using System.Runtime.InteropServices;

namespace Metatogger.Business;

/// <summary>
/// Windows calls, each with the .NET equivalent where the Windows call is absent.
/// </summary>
internal static class NativeMethods
{
	[DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrCmpLogicalW")]
	private static extern int StrCmpLogicalWNative(string psz1, string psz2);

	/// <summary>
	/// Compares like the Explorer does: digit runs by their number ("2" before "10"), the rest without case.
	/// </summary>
	public static int StrCmpLogicalW(string psz1, string psz2)
	{
		if (OperatingSystem.IsWindows())
			return StrCmpLogicalWNative(psz1, psz2);

		int i = 0, j = 0;
		while (i < psz1.Length && j < psz2.Length)
		{
			if (char.IsDigit(psz1[i]) && char.IsDigit(psz2[j]))
			{
				int si = i, sj = j;
				while (i < psz1.Length && char.IsDigit(psz1[i])) i++;
				while (j < psz2.Length && char.IsDigit(psz2[j])) j++;
				string n1 = psz1[si..i].TrimStart('0'), n2 = psz2[sj..j].TrimStart('0');
				int c = n1.Length != n2.Length ? n1.Length.CompareTo(n2.Length) : string.CompareOrdinal(n1, n2);
				if (c != 0)
					return Math.Sign(c);
			}
			else
			{
				int c = string.Compare(psz1[i].ToString(), psz2[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
				if (c != 0)
					return Math.Sign(c);
				i++;
				j++;
			}
		}
		return Math.Sign((psz1.Length - i).CompareTo(psz2.Length - j));
	}

	/// <summary>
	/// Makes lpSymlinkFileName a symbolic link to lpTargetFileName (dwFlags 1: a folder); false when it fails.
	/// </summary>
	public static bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags)
	{
		try
		{
			if (dwFlags == 1)
				Directory.CreateSymbolicLink(lpSymlinkFileName, lpTargetFileName);
			else
				File.CreateSymbolicLink(lpSymlinkFileName, lpTargetFileName);
			return true;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return false;
		}
	}
}
