using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Lumisoft.IO;

public static class Path2
{
	/// <summary>
	/// Falls back to the root for a root path such as "C:\", whose GetDirectoryName is null; throws
	/// when neither gives a value.
	/// </summary>
	public static string GetParentDirectory(string path)
	{
		ArgumentNullException.ThrowIfNull(path);

		string? parent = Path.GetDirectoryName(path) ?? Path.GetPathRoot(path);
		if (string.IsNullOrEmpty(parent))
		{
			ArgumentException e = new("The path does not contain any root directory information.", nameof(path));
			e.Data.Add(nameof(path), path);
			throw e;
		}

		return parent;
	}

	/// <summary>
	/// Removes invalid filename characters from the argument.
	/// </summary>
	/// <exception cref="ArgumentNullException"></exception>
	public static string NormalizeFilename(string filename)
	{
		return NormalizePath(filename, isPath: false);
	}

	/// <summary>
	/// Removes invalid characters from the argument, trims directory names and collapses repeated separators.
	/// </summary>
	/// <exception cref="ArgumentNullException"></exception>
	public static string NormalizePath(string path)
	{
		return NormalizePath(path, isPath: true);
	}

	/// <summary>
	/// isPath keeps directory separators and a drive colon and also trims each segment; a filename
	/// just loses every invalid character.
	/// </summary>
	private static string NormalizePath(string path, bool isPath)
	{
		ArgumentNullException.ThrowIfNull(path);

		bool isWindows = OperatingSystem.IsWindows();

		StringBuilder bob = new(path);

		char[] invalidChars = Path.GetInvalidFileNameChars();
		foreach (char c in invalidChars)
		{
			if (isPath)
			{
				// Keep DirectorySeparatorChar
				if (c == Path.DirectorySeparatorChar)
				{
					continue;
				}

				// Keep (only) VolumeSeparatorChar
				if (isWindows && c == Path.VolumeSeparatorChar && bob.Length > 2)
				{
					bob.Replace(c.ToString(), null, 2, bob.Length - 2);
					continue;
				}
			}

			// Remove invalid char
			bob.Replace(c.ToString(), null);
		}

		if (isPath)
		{
			// Trim whitespaces and dots
			string[] split = bob.ToString().Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
			int pos = 0;
			foreach (string dir in split)
			{
				int index = bob.ToString().IndexOf(dir, pos, StringComparison.Ordinal);
				int length = bob.Length;
				if (isWindows)
				{
					/* https://learn.microsoft.com/en-us/windows/win32/fileio/naming-a-file#naming-conventions
					 * "Do not end a file or directory name with a space or a period. Although the underlying file system
					 *  may support such names, the Windows shell and user interface does not." */
					/* Explorer also trims whitespace from start like Path.Trim does. I see no reason not to let this
					 * change be permanent. */
					if (dir[^1] == ' ' || dir[0] == ' ' || dir[^1] == '.')
					{
						// Leading spaces and trailing dots or spaces are dropped, e.g. " docs. "
						// becomes "docs".
						bob.Replace(dir, dir.TrimStart(' ').TrimEnd('.', ' '), index, dir.Length);
					}
				}
				else
				{
					// Trim whitespaces
					if (dir[^1] == ' ' || dir[0] == ' ')
					{
						bob.Replace(dir, dir.Trim(' '), index, dir.Length);
					}
				}
				pos = index + dir.Length + bob.Length - length;
			}

			// Collapsing runs after trimming, since removed characters can leave separators next
			// to each other.
			bob = CollapseDirectorySeparators(bob.ToString());
		}

		return bob.ToString();
	}

	private static StringBuilder CollapseDirectorySeparators(string current)
	{
		char separator = Path.DirectorySeparatorChar;

		// A leading double separator on Windows marks a UNC or device path and is kept; only later
		// runs are collapsed, e.g. "\\srv\\a" becomes "\\srv\a".
		int startIndex = OperatingSystem.IsWindows()
			&& current.Length >= 2
			&& current[0] == separator
			&& current[1] == separator
				? 2
				: 0;

		StringBuilder result = new(current.Length);

		if (startIndex > 0)
		{
			result.Append(current, 0, startIndex);
		}

		for (int i = startIndex; i < current.Length; i++)
		{
			char c = current[i];

			if (c == separator)
			{
				result.Append(separator);

				// Skip over consecutive separators
				while (i + 1 < current.Length && current[i + 1] == separator)
				{
					i++;
				}
			}
			else
			{
				result.Append(c);
			}
		}

		return result;
	}

	/// <summary>
	/// Indicates if the argument contains invalid filename characters.
	/// </summary>
	/// <exception cref="ArgumentNullException"></exception>
	public static bool ContainsInvalidCharInFilename(string filename, out char[] invalidChars)
	{
		return ContainsInvalidChar(filename, isPath: false, out invalidChars);
	}

	/// <summary>
	/// Indicates if the argument contains invalid characters.
	/// </summary>
	/// <exception cref="ArgumentNullException"></exception>
	public static bool ContainsInvalidCharInPath(string path, out char[] invalidChars)
	{
		return ContainsInvalidChar(path, isPath: true, out invalidChars);
	}

	/// <summary>
	/// Repeated separators are reported as an invalid separator, while a single separator and a
	/// drive colon at index 1 are allowed in paths.
	/// </summary>
	private static bool ContainsInvalidChar(string path, bool isPath, out char[] invalidChars)
	{
		ArgumentNullException.ThrowIfNull(path);

		char[] chars = Path.GetInvalidFileNameChars();
		HashSet<char> result = new(chars.Length);

		// Support UNC paths: \\?\C:\path or \\Server\Share\path
		bool isWindows = OperatingSystem.IsWindows();
		char separator = Path.DirectorySeparatorChar;
		int startIndex = isWindows
						&& isPath
						&& path.Length >= 2
						&& path[0] == separator
						&& path[1] == separator
							 ? 2
							 : 0;

		for (int i = startIndex; i < path.Length; i++)
		{
			char c = path[i];
			if (isPath)
			{
				/* Support drive letter */
				// We are at ':', before it was 'C'
				if (isWindows
					&& i == 1 && c == Path.VolumeSeparatorChar && char.IsLetter(path[0]))
				{
					continue;
				}

				// We are at '\'
				if (c == separator)
				{
					// A lone separator is fine; only one directly followed by another separator is
					// counted.
					if (i + 1 >= path.Length || path[i + 1] != separator)
					{
						continue;
					}

					result.Add(separator);
					continue;
				}
			}

			if (Array.IndexOf(chars, c) != -1)
			{
				result.Add(c);
			}
		}

		// The HashSet ensures each offending character is listed once, however often it appears.
		invalidChars = [.. result];
		return invalidChars.Length > 0;
	}
}
