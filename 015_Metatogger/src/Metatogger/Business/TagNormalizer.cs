using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Metatogger.Business;

public static class TagNormalizer
{
    /// <summary>
    /// Characters that XML allows but that are rejected in tag names shown in XAML.
    /// </summary>
    private static bool IsXamlChar(char c)
    {
        return System.Xml.XmlConvert.IsXmlChar(c) &&
            c is not '.' and not '"' and not '\'' and not '[' and not ']' and not '/' and not ')' and not '(' and not '^';
    }

    private static bool IsVorbisChar(char c)
    {
        // Accepts 0x1E through 0x7D except '=', so every character outside that range is invalid.
        return c is >= (char) 0x1E and <= (char) 0x7D and not '=';
    }

    /// <summary>
    /// A character is invalid if it fails either rule.
    /// </summary>
    private static IEnumerable<char> InvalidChars(string tag) => tag.Where(c => !IsVorbisChar(c) || !IsXamlChar(c));

    /// <summary>
    /// Returns a value indicating whether the specified tag contains any invalid characters.
    /// </summary>
    /// <param name="tag">The tag to validate.</param>
    /// <returns><c>true</c> if the tag does not contains invalid characters and is not <c>null</c> or blank; otherwise, <c>false</c>.</returns>
    public static bool IsCorrect(string tag)
    {
        return !string.IsNullOrWhiteSpace(tag) && !InvalidChars(tag).Any();
    }

    /// <summary>
    /// The out array lists each invalid character once.
    /// </summary>
    public static bool ContainsInvalidChar(string tag, out char[] invalidChars)
    {
        invalidChars = InvalidChars(tag).Distinct().ToArray();
        return invalidChars.Length != 0;
    }

    /// <summary>
    /// Uppercases first, then removes invalid characters; e.g. "Artist.Name" becomes "ARTISTNAME".
    /// The result can be empty.
    /// </summary>
    public static string Normalize(string tag)
    {
        tag = tag.ToUpperInvariant();
        if (!ContainsInvalidChar(tag, out var chars))
            return tag;

        var builder = new StringBuilder(tag.Length);
        foreach (char c in tag)
        {
            if (!chars.Contains(c))
                builder.Append(c);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Escapes the specified tag for XAML.
    /// </summary>
    /// <param name="tag">The string to escape.</param>
    /// <param name="useMnemonics">Replaces the underscore character with a double underscore to preserve a single underscore when displayed.</param>
    /// <returns>The escaped string as it should appear in XAML.</returns>
    public static string ToXaml(string tag, bool useMnemonics)
    {
        // Throws for blank input or any character rejected by IsXamlChar, so '\'' can never reach
        // its case below.
        if (string.IsNullOrWhiteSpace(tag) || tag.Any(c => !IsXamlChar(c)))
            throw new ArgumentException($"The tag \"{tag}\" cannot be used in XAML.", nameof(tag));

        // The ten extra characters leave room for escapes before the builder must grow.
        var builder = new StringBuilder(tag.Length + 10);
        foreach (var c in tag)
        {
            switch (c)
            {
                case '\\':
                    builder.Append(@"\\");
                    break;
                case '{':
                    builder.Append(@"\{");
                    break;
                case '}':
                    builder.Append(@"\}");
                    break;
                case ',':
                    builder.Append(@"\,");
                    break;
                case '\'':
                    builder.Append(@"\'");
                    break;
                case '=':
                    builder.Append(@"\=");
                    break;
                case '_':
                    builder.Append(useMnemonics ? "__" : "_");
                    break;
                case '&':
                    builder.Append("&amp;");
                    break;
                case '<':
                    builder.Append("&lt;");
                    break;
                case '>':
                    builder.Append("&gt;");
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }

        return builder.ToString();
    }
}
