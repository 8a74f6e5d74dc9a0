using System.IO;
using System.Text;
using Lumisoft.IO;
using Metatogger.Data;
using System.Text.RegularExpressions;

namespace Metatogger.Business
{
    /// <summary>
    /// Provides methods for formatting a set of tag metadata with a template and extracting tags from files.
    /// </summary>
    public static partial class TagProcessor
    {
        /// <summary>
        /// Gets an internal <see cref="Regex"/> object initialized with a custom template pattern.
        /// </summary>
        /// <returns>A <see cref="Regex"/> object initialized to match a custom Metatogger formatting token.</returns>
        /// <remarks>
        /// This regular expression matches Metatogger tags, for example: "|artist|".
        /// </remarks>
        [GeneratedRegex(@"(\|.*?\|)")]
        public static partial Regex GetTemplateRegex();

        /// <summary>
        /// Fingerprint an audio file and looks up the metadata fields using the AcoustID web service.
        /// </summary>
        /// <param name="fullPath">Absolute path to the file (must exist).</param>
        /// <param name="seconds">Seconds of audio to fingerprint.</param>
        /// <returns>
        /// A dictionary with any available METADATA fields populated, or an empty dictionary if nothing was returned.
        /// </returns>
        /// <exception cref="FileNotFoundException">Thrown when <paramref name="fullPath"/> does not exist.</exception>
        public static async Task<Dictionary<string, string>> TagFromAcousticFingerprintAsync(string fullPath, double seconds)
        {
            // The file is checked before anything else, so a missing file throws even when seconds
            // is under 3.
            if (!File.Exists(fullPath)) throw new FileNotFoundException(null, fullPath);

            Dictionary<string, string> tags = [];

            // At least 3 seconds is required for fingerprinting. 
            if (seconds < 3) return tags;

            string? base64Compressed;
            // The fingerprint is disposed before the network call, so only the encoded string
            // outlives this block.
            using (ChromaFingerprint fp = await SQLiteChromaprintDatabase.Instance
                .GetFingerprintAsync(fullPath, seconds, 120).ConfigureAwait(false))
            {
                // An empty fingerprint cannot be looked up, so an empty dictionary is returned.
                if (fp.Length == 0)
                    return tags;

                // AcoustID expects the compressed version.
                base64Compressed = fp.GetBase64CompressedFingerprint();
            }

            if (base64Compressed is null) return tags;

            // Send to server
            var searchResults =
                await AcoustidServices.SearchFromFingerprintAsync(seconds, base64Compressed).ConfigureAwait(false);

            // No result, skip tagging and return an empty dict.
            if (searchResults is null) return tags;

            // Finding the recording closest to our given value
            var recording =
                (from rec in searchResults.Descendants("recording")
                 where rec.Descendants("duration").Any()
                 select (rec, duration: double.Parse(rec.Descendants("duration").First().Value,
                             System.Globalization.CultureInfo.InvariantCulture)) into b
                 where b.duration <= seconds
                 select (b, distance: Math.Abs(b.duration - seconds)) into b
                 orderby b.distance
                 select b.Item1.rec).FirstOrDefault();

            // No recording met the duration rule.
            if (recording == null) return tags;

            // Returning the title and artist.
            tags.Add("TITLE", recording.Descendants("title").First().Value);
            tags.Add("ARTIST", recording.Descendants("name").First().Value);

            return tags;
        }

        /// <summary>
        /// Accepts a tag template from the user interface and returns a corresponding string built from the tag values.
        /// </summary>
        /// <returns>
        /// The formatted output string or <see langword="null"/> if <paramref name="template" /> is <see langword="null"/> or
        /// the final output string is blank or contains only whitespace characters.
        /// </returns>
        public static string? FormatTags(string? template, Dictionary<string, string> tags)
        {
            if (template is null) return null;

            // The pipes are stripped and the name is uppercased before lookup, so keys in tags
            // must be uppercase. Unknown tags become empty.
            var outputString = GetTemplateRegex().Replace(template,
                    match => tags
                        .GetValueOrDefault(match.Value[1..^1].ToUpperInvariant()) ?? "");

            // A template that only held unknown or empty tags yields null rather than blank text.
            return string.IsNullOrWhiteSpace(outputString) ? null : outputString;
        }

        /// <summary>
        /// Iterates through parts of a template and file name pattern, depending on how many tags are present, 
        /// to extract as many tags as possible from the filename.
        /// If the filename does not match the template, i.e. there is a file naming convention mismatch,  
        /// the function exits early, returning all the tags it has found so far.
        /// </summary>
        public static Dictionary<string, List<string>> TagFromFilename(string template, string filename)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(filename);

            Dictionary<string, List<string>> tags = [];

            // We split the template by |TOKENS|
            var templateSplit = GetTemplateRegex().Split(template);
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            TagFromPattern(templateSplit, filenameWithoutExtension, tags);

            return tags;
        }

        /// <summary>
        /// Iterates through parts of a template and file path pattern, depending on how many tags are present, 
        /// to extract as many tags as possible from the folder structure.
        /// If the filename does not match the template, i.e. there is a file naming convention mismatch,  
        /// the function exits early, returning all the tags it has found so far.
        /// </summary>
        public static Dictionary<string, List<string>> TagFromPath(string template, string path)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(path);

            Dictionary<string, List<string>> tags = [];

            // Resulting templates are split by path separators, and reversed
            var templateParts = template.Split(Path.DirectorySeparatorChar);

            // Resulting path is split by path separators, and reversed
            string[] pathParts;
            // A path without a leading separator loses its first three characters, so
            // "C:\Music\Abba" becomes "Music\Abba".
            if (path.StartsWith(Path.DirectorySeparatorChar))
                pathParts = path[(path.IndexOf(Path.DirectorySeparatorChar, 3) + 2)..]
                    .Split(Path.DirectorySeparatorChar);
            else
                pathParts = path[3..].Split(Path.DirectorySeparatorChar);

            // We reverse to be able to comb through the last folder structure first. 
            Array.Reverse(templateParts);
            // Reversing both arrays lines up the last template part with the innermost folder, so
            // a template with fewer levels than the path matches the deepest folders.
            Array.Reverse(pathParts);

            for (var x = 0; x < templateParts.Length; x++)
            {
                // If pathParts runs out before templateParts finish, we're done
                // Assume that there were no tags in the rest of the path, or simply stop because the path was shorter.
                if (x >= pathParts.Length) break;

                // Each folder segment is matched on its own, and tags found at different levels
                // collect in the same dictionary.
                TagFromPattern(GetTemplateRegex().Split(templateParts[x]), pathParts[x], tags);
            }

            return tags;
        }

        /// <summary>
        /// Internal method, designed to iterate through parts of a template and file name or path, to extract tags efficiently.
        /// </summary>
        ///<remarks>
        /// Premature conversion to <see langword="string[]"/> is in order to allow peeking forward in the loop.
        /// </remarks>
        private static void TagFromPattern(string[] tokens, string pathItem, Dictionary<string, List<string>> tags)
        {
            for (var i = 0; i < tokens.Length; i++)
            {
                if (GetTemplateRegex().IsMatch(tokens[i])) // If token is a |TAG|
                {
                    // Regex.Split with a capturing group keeps each |TAG| in the array and always
                    // places a text piece, possibly empty, after it. With template "|artist| -
                    // |title|" the tokens are "", "|artist|", " - ", "|title|", "".
                    var seekValue = tokens[i + 1];

                    // If this token is a tag nested directly within another tag or if this is the last tag in a string
                    int seekValueIndex;
                    // An empty following piece means another tag comes next or the template ends,
                    // so this tag takes the rest of pathItem. With "Abba - Waterloo", TITLE gets
                    // "Waterloo".
                    if (seekValue.Length == 0)
                        seekValueIndex = pathItem.Length;
                    else
                    {
                        // Only the first ordinal occurrence is used, so a value that itself
                        // contains the separator text is cut at that point.
                        seekValueIndex = pathItem.IndexOf(seekValue, StringComparison.Ordinal);

                        // The seek value isn't present in the pathItem, file name pattern mismatch
                        if (seekValueIndex == -1) break;
                    }

                    var output = pathItem[..seekValueIndex]; // Grab the value for this tag.
                    var key = tokens[i][1..^1].ToUpperInvariant();
                    // |FAKE| consumes its text without storing it, so unwanted parts of a name can
                    // be skipped.
                    if (key != "FAKE")
                    {
                        // Empty captures and keys rejected by TagNormalizer are dropped. A key
                        // that repeats gets an extra entry in its list instead of replacing the
                        // first value.
                        if (TagNormalizer.IsCorrect(key) && output.Length != 0)
                        {
                            if (!tags.TryGetValue(key, out List<string>? tagList))
                                tags.Add(key, [output]);
                            else
                                tagList.Add(output);
                        }
                    }

                    // Chop off the beginning of the unprocessed part of the pathItem.
                    pathItem = pathItem[(output.Length)..];
                }
                else // Token is normal text, not a tag
                {
                    // If our pathItem runs out of string during the loop, stop peeking at the rest of the tokens.
                    // This occurs if there are random tokens at the end of the pattern, but not as many tags in the pathItem
                    if (tokens[i].Length > pathItem.Length) break;

                    // Literal text is skipped by its length only and is not compared with
                    // pathItem.
                    pathItem = pathItem[tokens[i].Length..];
                }
            }
        }

        /// <summary>
        /// Checks if all tags have a value within <paramref name="sub"/>.
        /// </summary>
        /// <param name="sub">The format pattern part to check.</param>
        /// <returns>
        /// True if all tags within <paramref name="sub"/> are present in <paramref name="tags"/>, otherwise false.
        /// </returns>
        private static bool IsTemplateComplete(string sub, Dictionary<string, string> tags)
        {
            var matches = GetTemplateRegex().Matches(sub);
            foreach (Match match in matches)
            {
                // One missing tag makes the group incomplete. A group with no tags counts as
                // complete and only loses its brackets.
                if (!tags.ContainsKey(match.Value[1..^1].ToUpperInvariant()))
                    return false;
            }

            return true;
        }


        public static string? RenameFromTags(string template, Dictionary<string, string> tags, string extension)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(tags);
            ArgumentNullException.ThrowIfNull(extension);

            var pathnameWithoutExtension = Path2.NormalizeFilename(PatternFromTags(template, tags, s => s));
            if (string.IsNullOrWhiteSpace(pathnameWithoutExtension)) return null;

            // The extension is appended after normalization and lowercased, e.g. ".MP3" becomes
            // ".mp3".
            return pathnameWithoutExtension + extension.ToLowerInvariant();
        }

        public static string? PathFromTags(string template, Dictionary<string, string> tags)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(tags);

            var path = Path2.NormalizePath(
                PatternFromTags(Environment.ExpandEnvironmentVariables(template), tags,
                    s => s.Replace(Path.DirectorySeparatorChar.ToString(), null)));

            return string.IsNullOrWhiteSpace(path) ? null : path;
        }

        /// <summary>
        /// Internal method, optimized to assemble a new filename or folder pattern from metadata.
        /// </summary>
        private static string PatternFromTags(string template, Dictionary<string, string> tags, Func<string, string> tagValueNormalizer)
        {
            var sb = new StringBuilder(template);

            // Loop through extracting pattern pieces that are butted against "<" and ">".
            while (true)
            {
                string subject = sb.ToString();
                // The last '<' is always an innermost group, so nested groups are resolved from
                // the inside out. With "|artist|< - |album|>" and no ALBUM, the whole group is
                // removed, leaving "|artist|".
                int openCaret = subject.LastIndexOf('<');
                if (openCaret == -1) break;
                int closeCaret = subject.IndexOf('>', openCaret);
                // An opening bracket with no closing bracket after it is dropped on its own.
                if (closeCaret == -1)
                {
                    sb.Remove(openCaret, 1);
                    continue;
                }
                int len = closeCaret - openCaret + 1;

                if (IsTemplateComplete(subject.Substring(openCaret, len), tags))
                {
                    // The closing bracket is removed first so openCaret still points at the
                    // opening bracket.
                    sb.Remove(closeCaret, 1);
                    sb.Remove(openCaret, 1);
                }
                else
                    sb.Remove(openCaret, len);
            }

            // Do a replacement over all tags that are left.
            return GetTemplateRegex().Replace(sb.ToString(), match =>
                    tags.TryGetValue(match.Value[1..^1].ToUpperInvariant(), out string? tag)
                        ? tagValueNormalizer(tag)
                        : "");
        }
    }
}
