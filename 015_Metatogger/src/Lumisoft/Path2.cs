using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Lumisoft;

public static class Path2
{
	/// <summary>
	/// Trims dots and spaces from the end and spaces from the beginning of path parts.
	/// </summary>
	/// <param name="filename">Path to be corrected.</param>
	/// <returns>Corrected path.</returns>
	public static string NormalizeFilename(string filename)
	{
		return NormalizePath(filename, false);
	}

	/// <summary>
	/// Removes invalid path and file characters from path.
	/// Trims dots and spaces from the end and spaces from the beginning of path parts.
	/// </summary>
	/// <param name="path">Path to be corrected.</param>
	/// <returns>Corrected path.</returns>
	public static string NormalizePath(string path)
	{
		return NormalizePath(path, true);
	}

	/// <summary>
	/// Removes invalid filename characters and normalizes filename.
	/// Removes invalid path and file characters from path depending on isPath value.
	/// Trims dots and spaces from the end and spaces from the beginning of path parts if isPath is true.
	/// </summary>
	/// <param name="path">Filename or path to be corrected.</param>
	/// <param name="isPath">Determines if normalize filename or path</param>
	/// <returns>Corrected filename or path.</returns>
	private static string NormalizePath(string path, bool isPath)
	{
		var sb = new StringBuilder(path);
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			if (c == Path.DirectorySeparatorChar && isPath)
			{
				// Collapses doubled separators only from index 2 on, so a leading "\\" of a
				// network share path is kept while "a\\b" becomes "a\b".
				while (sb.Length > 2 && sb.ToString().IndexOf("\\\\", 2, StringComparison.Ordinal) != -1)
				{
					// Avoids paths which start with \\
					sb.Replace("\\\\", "\\", 2, sb.Length - 2);
				}
			}
			else if (c == Path.VolumeSeparatorChar && sb.Length > 2 && isPath)
			{
				// It's OK for volume chars to be the second char.
				sb.Replace(c.ToString(), null, 2, (sb.Length - 2));
			}
			else
			{
				// In path mode the separator is skipped above; in filename mode it falls here and
				// is removed like any other invalid char.
				sb.Replace(c.ToString(), null);
			}
		}

		if (isPath)
		{
			// Each part is located in order and trimmed in place, so other equal substrings are
			// left as they are.
			int pos = 0;
			foreach (string pathPart in sb.ToString().Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
			{
				pos = sb.ToString().IndexOf(pathPart, pos, StringComparison.Ordinal);
				string trimmed = pathPart;
				// Parts are never empty here, since empty entries are removed by the split, so
				// indexing the first and last char is in range.
				if (pathPart[pathPart.Length - 1] == '.' ||
				    pathPart[pathPart.Length - 1] == ' ' ||
				    pathPart[0] == ' ')
				{
					trimmed = pathPart.TrimStart(' ').TrimEnd('.', ' ');
					sb.Replace(pathPart, trimmed, pos, pathPart.Length);
				}
				pos += trimmed.Length;
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// Determines if filename contains any invalid characters.
	/// </summary>
	/// <param name="filename">Filename to check.</param>
	/// <param name="invalidChars">Invalid characters if any.</param>
	/// <returns>True if filename contains any invalid characters.</returns>
	public static bool ContainsInvalidCharInFilename(string filename, out char[] invalidChars)
	{
		return ContainsInvalidChar(filename, false, out invalidChars);
	}

	/// <summary>
	/// Determines if path contains any invalid characters.
	/// </summary>
	/// <param name="path">Path to check.</param>
	/// <param name="invalidChars">Invalid characters if any.</param>
	/// <returns>True if path contains any invalid characters.</returns>
	public static bool ContainsInvalidCharInPath(string path, out char[] invalidChars)
	{
		return ContainsInvalidChar(path, true, out invalidChars);
	}

	/// <summary>
	/// Determines if filename or path contains any invalid characters.
	/// </summary>
	/// <param name="path">Filename or path to check.</param>
	/// <param name="isPath">Determines if check filename or path.</param>
	/// <param name="invalidChars">Invalid characters if any.</param>
	/// <returns>True if filename or path contains any invalid characters.</returns>
	private static bool ContainsInvalidChar(string path, bool isPath, out char[] invalidChars)
	{
		var invalidCharList = new System.Collections.Generic.List<char>();

		var sb = new StringBuilder(path);
		if (isPath)
		{
			// A doubled separator past index 2 is reported as invalid, matching what NormalizePath
			// collapses.
			if (path.Length > 2 && path.IndexOf("\\\\", 2, StringComparison.Ordinal) != -1)
			{
				invalidCharList.Add(Path.DirectorySeparatorChar);
			}

			sb.Replace(Path.DirectorySeparatorChar.ToString(), null);
			if (sb.Length > 1)
			{
				// Ignores only a volume separator at index 1 of the stripped text, e.g. "C:\a"
				// with separators removed gives "C:a", so its colon is allowed.
				sb.Replace(Path.VolumeSeparatorChar.ToString(), null, 1, 1);
			}
		}

		// Intersect yields each invalid char once, in order of first appearance.
		invalidCharList.AddRange(sb.ToString().Intersect(Path.GetInvalidFileNameChars()));
		invalidChars = invalidCharList.ToArray();

		return invalidChars.Length > 0;
	}
		
	/// <summary>
	/// Gets the parent directory of the specified path.
	/// </summary>
	/// <param name="path">The path to get the parent of.</param>
	/// <returns>The path of the parent directory.</returns>
	/// <exception cref="ArgumentNullException">Thrown if the path is null.</exception>
	/// <exception cref="ArgumentException">Thrown if the path does not contain any root directory information.</exception>
	public static string GetParentDirectory(string path)
	{
		ArgumentNullException.ThrowIfNull(path);
		// A root such as "C:\" has no directory name, so the root itself is taken as the parent.
		var parent = Path.GetDirectoryName(path) ?? Path.GetPathRoot(path);
        
		// Relative names like "file.txt" give an empty parent and end up here.
		if (string.IsNullOrEmpty(parent))
		{
			throw new ArgumentException(message: "The path does not contain any root directory information.", paramName: nameof(path))
			{
				Data = { { "path", path } }
			};
		}

		return parent;
	}
}
