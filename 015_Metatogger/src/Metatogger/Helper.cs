/*
 * Converts between an audio file's tags and text by way of templates in which |NAME| marks a tag.
 * TagFromPath and TagFromFilename read tag values out of folder or file names by matching them
 * against a template. RenameFromTags, PathFromTags and FormatTags fill a template with the values
 * held by a FileProcess. In RenameFromTags and PathFromTags, text wrapped in <...> is an optional
 * group that drops out when any of its tags is empty. Every method is static, keeps no state
 * between calls, and builds its regexes anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace MetatOGGer {
	public static class Helper {
		/// <summary>
		/// Capitalizes the first letter of a string, or optionally every word's first letter.
		/// </summary>
		/// <param name="s">The input string.</param>
		/// <param name="all">If true, every word's first letter is capitalized.
		/// If this is true, then hyphens are also counted as a separator.</param>
		public static string CapitalizeFirstLetter(string s, bool all) {
			// Only the letters that follow a separator are raised and nothing is lowered, so
			// "mIXED case" with all set becomes "MIXED Case".
			StringBuilder result = new StringBuilder(s);

			if (result.Length > 0) {
				result[0] = char.ToUpperInvariant(result[0]);
			}

			if (all) {
				for (Int32 i = 1; i < result.Length; i++) {
					if (char.IsWhiteSpace(result[i]) || result[i] == '-') {
						// This steps onto the character after the separator, and the loop's own
						// increment then moves past it, so a separator directly after another
						// separator is not itself checked. A trailing separator just ends the
						// loop.
						if (++i >= result.Length) break;
						result[i] = char.ToUpperInvariant(result[i]);
					}
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Reads tag values from the trailing folder names of file.InputPath. It returns uppercase
		/// tag names, each mapped to every value found for it, in the order they were found.
		/// </summary>
		public static SortedList<String, List<String>> TagFromPath(String template,
			                                                       FileProcess file)
		{
			// The capturing group makes Regex.Split keep each |NAME| placeholder as its own
			// element between the literal pieces. The lazy match stops at the nearest closing bar.
			Regex tagSearch = new Regex(@"(\|[\s\S]*?\|)", RegexOptions.Compiled);
			SortedList<String, List<String>> tags = new SortedList<String,List<String>>();

			// The template and the path are both split on backslash and on the system separator,
			// so a template written with backslashes still lines up on a system whose separator is
			// not a backslash.
			Char[] splitChar = { '\\', Path.DirectorySeparatorChar };
			template = template.ToUpperInvariant(); // Not safe to assume client codes in uppercase
			// The whole template was uppercased, so the returned tag keys are uppercase and so are
			// the template's literal pieces.
			String[] templateFolders = template.Split(splitChar);
			String[] audioFolders;
			// A local path loses its root, the drive part; for example, "C:\Music\Artist"
			// becomes "Music\Artist", and "/music/Artist" becomes "music/Artist".
			if (!file.InputPath.StartsWith(@"\\")) {
				audioFolders = file.InputPath.Remove(0, Path.GetPathRoot(file.InputPath).Length).Split(splitChar);
			}
			else {
				audioFolders = file.InputPath.Remove(0, file.InputPath.IndexOf(splitChar.ToString(),3) + 2).Split(splitChar);
			}
			// Reversing both lists pairs the segments from the end. With template
			// "|ARTIST|\|ALBUM|" and path "C:\Music\Foo\Bar", index 0 pairs "|ALBUM|" with "Bar"
			// and index 1 pairs "|ARTIST|" with "Foo"; "Music" is never reached.
			Array.Reverse(templateFolders);
			Array.Reverse(audioFolders);

			for (Int32 i = 0; i < templateFolders.Length; i++) {
				// A template with more folders than the path stops early, and the tags found so
				// far are kept.
				if (i >= audioFolders.Length) break;
				// "|ARTIST| - |TITLE|" splits into "", "|ARTIST|", " - ", "|TITLE|", "". A
				// placeholder is therefore always followed by an element, possibly empty, which is
				// why j + 1 is read without a bounds check.
				String[] templateParts = tagSearch.Split(templateFolders[i]);
				String part = audioFolders[i];
				for (Int32 j = 0; j < templateParts.Length; j++) {
					if (tagSearch.IsMatch(templateParts[j])) {
						// The literal after a placeholder marks where its value ends. Tracing "Foo
						// - Bar": ARTIST takes "Foo" because IndexOf(" - ") is 3. The literal then
						// skips three characters, and TITLE, followed by an empty literal, takes
						// the rest, "Bar".
						String next = templateParts[j + 1];
						Int32 end;
						if (next.Length == 0) {
							end = part.Length;
						}
						else {
							// Only the first occurrence counts, so a value that itself contains
							// the following literal is cut at that point.
							end = part.IndexOf(next);
							// When the literal is absent, the rest of this folder is skipped, but
							// the tags already taken from it stay.
							if (end == -1) break;
						}
						String subpart = part.Substring(0, end);
						String tag = templateParts[j].Substring(1, templateParts[j].Length - 2);
						// A FAKE placeholder consumes its span of the name without recording a
						// tag, so that text is passed over.
						if (tag != "FAKE") {
							// A tag that is named more than once collects every value, in order.
							if (!tags.ContainsKey(tag)) {
								tags.Add(tag, new List<String>(new String[] { subpart }));
							}
							else {
								tags[tag].Add(subpart);
							}
						}
						part = part.Remove(0, subpart.Length);
					}
					else {
						// Literal text is skipped by its length only, and its characters are not
						// compared. If it is longer than what remains, this folder stops.
						if (templateParts[j].Length > part.Length) break;
						part = part.Remove(0, templateParts[j].Length);
					}
				}
			}

			return tags;
		}

		/// <summary>
		/// Applies the same placeholder matching as one folder in TagFromPath, once, to the file
		/// name without its extension.
		/// </summary>
		public static SortedList<String, List<String>> TagFromFilename(String template,
															   FileProcess file)
		{
			Regex tagSearch = new Regex(@"(\|[\s\S]*?\|)", RegexOptions.Compiled);
			SortedList<String, List<String>> tags = new SortedList<String, List<String>>();

			template = template.ToUpperInvariant(); // Not safe to assume client codes in uppercase

			String[] templateParts = tagSearch.Split(template);
			
			// GetFileNameWithoutExtension removes only the last extension, so "a.b.ogg" is matched
			// as "a.b".
			String part = Path.GetFileNameWithoutExtension(file.InputFilename);

			for (Int32 j = 0; j < templateParts.Length; j++) {
				if (tagSearch.IsMatch(templateParts[j])) {
					String next = templateParts[j + 1];
					Int32 end;
					if (next.Length == 0) {
						end = part.Length;
					}
					else {
						end = part.IndexOf(next);
						if (end == -1) break;
					}
					String subpart = part.Substring(0, end);
					String tag = templateParts[j].Substring(1, templateParts[j].Length - 2);
					if (tag != "FAKE") {
						if (!tags.ContainsKey(tag)) {
							tags.Add(tag, new List<String>(new String[] { subpart }));
						}
						else {
							tags[tag].Add(subpart);
						}
					}
					part = part.Remove(0, subpart.Length);
				}
				else {
					if (templateParts[j].Length > part.Length) break;
					part = part.Remove(0, templateParts[j].Length);
				}
			}


			return tags;
		}

		/// <summary>
		/// Builds a new file name by filling the template with the file's tag values and then
		/// appending file.Extension. A tag outside any &lt;...&gt; group counts as its own group,
		/// so when it is empty only the tag itself disappears. The method returns null when nothing
		/// but whitespace is left.
		/// </summary>
		public static String RenameFromTags(String template, FileProcess file) {
			StringBuilder result = new StringBuilder(template);
			Regex bracketSearch = new Regex(@"<[\s\S]*?>", RegexOptions.Compiled);
			Regex tagSearch = new Regex(@"\|[\s\S]*?\|", RegexOptions.Compiled);
			List<String> groups = new List<String>();

			// Gather up grouping elements <>
			MatchCollection matches = bracketSearch.Matches(template);
			foreach (Match m in matches) {
				groups.Add(m.Value);
				// Groups are cut from this scratch copy so that the next scan finds only the tags
				// outside groups, and no tag is counted twice.
				result.Replace(m.Value, String.Empty);
			}

			// Gather up tags outside grouping elements
			matches = tagSearch.Matches(result.ToString());
			foreach (Match m in matches) {
				groups.Add(m.Value);
			}

			// The scratch copy is discarded, and the replacements are made on a fresh copy of the
			// template.
			result = new StringBuilder(template);

			foreach (String group in groups) {
				StringBuilder groupResult = new StringBuilder(group);
				matches = tagSearch.Matches(group);
				Boolean emptyTag = false;

				foreach (Match m in matches) {
					// Names are matched without regard to case because they are uppercased here,
					// but the replacement targets the placeholder exactly as written.
					String tag = m.Value.Substring(1, m.Value.Length - 2).ToUpperInvariant();
					switch (tag) {
						case "ARTIST":
							if (file.Artist == null) {
								emptyTag = true;
								// This continue moves on to the next placeholder of the group
								// without substituting anything. emptyTag then drops the whole
								// group.
								continue;
							} groupResult.Replace(m.Value, file.Artist);
							break;
						case "TITLE":
							if (file.Title == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Title);
							break;
						case "ALBUM":
							if (file.Album == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Album);
							break;
						case "GENRE":
							if (file.Genre == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Genre);
							break;
						case "DATE":
							if (file.Date == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Date);
							break;
						case "TRACK":
							if (file.Track == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Track);
							break;
						case "COMMENT":
							if (file.Comment == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Comment);
							break;
                        case "CONTACT":
                            if (file.Contact == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Contact); // Bah! It's VorbisComment tags.
                            break;
                        case "COPYRIGHT":
                            if (file.Copyright == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Copyright);
                            break;
                        case "DESCRIPTION":
                            if (file.Description == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Description);
                            break;
                        case "ISRC":
                            if (file.ISRC == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.ISRC);
                            break;
                        case "LICENSE":
                            if (file.License == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.License);
                            break;
                        case "LOCATION":
                            if (file.Location == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Location);
                            break;
                        case "ORGANIZATION":
                            if (file.Organization == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Organization);
                            break;
                        case "PERFORMER":
                            if (file.Performer == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Performer);
                            break;
                        case "VERSION":
                            if (file.Version == null) {
                                emptyTag = true;
                                continue;
                            } groupResult.Replace(m.Value, file.Version);
                            break;
						case "CODEC":
							// CODEC never sets emptyTag, so a group is never dropped on its
							// account.
							groupResult.Replace(m.Value, file.Codec);
							break;
						default:
							// Any other name is looked up in OtherTags by its uppercased form and
							// takes the first stored value. A name that is not found empties the
							// group.
							if (file.OtherTags.ContainsKey(tag)) {
								groupResult.Replace(m.Value, file.OtherTags[tag][0]);
							}
							else {
								emptyTag = true;
							}
							break;
					}
				}
				// With "|ARTIST|< (|DATE|)> - |TITLE|", a file without a date gives "Artist -
				// Title", and one dated 2001 gives "Artist (2001) - Title", before the extension
				// is added. Replace changes every copy of the group text, so identical groups get
				// the same result.
				if (emptyTag) {
					result.Replace(group, String.Empty);
				}
				else {
					result.Replace(group, groupResult.ToString());
				}
			}

			// Invalid characters are removed after substitution, so they vanish from the tag
			// values as well as from the template.
			foreach (Char invalid in Path.GetInvalidFileNameChars()) {
				result.Replace(invalid.ToString(), String.Empty);
			}
			// Group marks are not invalid in names everywhere.
			result.Replace("<", String.Empty).Replace(">", String.Empty);

			// This check runs before the extension is appended, so a template that yields only
			// spaces returns null rather than a bare extension.
			if (result.ToString().Trim().Length == 0) return null;

			result.Append(file.Extension);

			return result.ToString();
		}

		/// <summary>
		/// Builds a destination path under root, using the same grouping rules as RenameFromTags,
		/// where backslashes in the template separate folders. Unlike RenameFromTags, it adds no
		/// extension and makes no whitespace check.
		/// </summary>
		public static String PathFromTags(String root, String template, Boolean copy, FileProcess file) {
			StringBuilder result = new StringBuilder(template);
			Regex bracketSearch = new Regex(@"<[\s\S]*?>", RegexOptions.Compiled);
			Regex tagSearch = new Regex(@"\|[\s\S]*?\|", RegexOptions.Compiled);
			List<String> groups = new List<String>();

			// Gather up grouping elements <>
			MatchCollection matches = bracketSearch.Matches(template);
			foreach (Match m in matches) {
				groups.Add(m.Value);
				result.Replace(m.Value, String.Empty);
			}

			// Gather up tags outside grouping elements
			matches = tagSearch.Matches(result.ToString());
			foreach (Match m in matches) {
				groups.Add(m.Value);
			}

			result = new StringBuilder(template);

			foreach (String group in groups) {
				StringBuilder groupResult = new StringBuilder(group);
				matches = tagSearch.Matches(group);
				Boolean emptyTag = false;

				foreach (Match m in matches) {
					String tag = m.Value.Substring(1, m.Value.Length - 2).ToUpperInvariant();
					switch (tag) {
						case "ARTIST":
							if (file.Artist == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Artist.Replace("\\", String.Empty));
							break;
						case "TITLE":
							if (file.Title == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Title.Replace("\\", String.Empty));
							break;
						case "ALBUM":
							if (file.Album == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Album.Replace("\\", String.Empty));
							break;
						case "GENRE":
							if (file.Genre == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Genre.Replace("\\", String.Empty));
							break;
						case "DATE":
							if (file.Date == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Date.Replace("\\", String.Empty));
							break;
						case "TRACK":
							if (file.Track == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Track.Replace("\\", String.Empty));
							break;
						case "COMMENT":
							if (file.Comment == null) {
								emptyTag = true;
								continue;
							} groupResult.Replace(m.Value, file.Comment.Replace("\\", String.Empty));
							break;
                        case "CONTACT":
                            if (file.Contact == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Contact.Replace("\\", String.Empty)); // Bah! It's VorbisComment tags.
							break;
                        case "COPYRIGHT":
                            if (file.Copyright == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Copyright.Replace("\\", String.Empty));
                            break;
                        case "DESCRIPTION":
                            if (file.Description == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Description.Replace("\\", String.Empty));
                            break;
                        case "ISRC":
                            if (file.ISRC == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.ISRC.Replace("\\", String.Empty));
                            break;
                        case "LICENSE":
                            if (file.License == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.License.Replace("\\", String.Empty));
                            break;
                        case "LOCATION":
                            if (file.Location == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Location.Replace("\\", String.Empty));
                            break;
                        case "ORGANIZATION":
                            if (file.Organization == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Organization.Replace("\\", String.Empty));
                            break;
                        case "PERFORMER":
                            if (file.Performer == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Performer.Replace("\\", String.Empty));
                            break;
                        case "VERSION":
                            if (file.Version == null) {
                                emptyTag = true;
                                continue;
                            }
							groupResult.Replace(m.Value, file.Version.Replace("\\", String.Empty));
                            break;
						case "CODEC":
							groupResult.Replace(m.Value, file.Codec.Replace("\\", String.Empty));
							break;
						default:
							if (file.OtherTags.ContainsKey(tag)) {
								groupResult.Replace(m.Value, file.OtherTags[tag][0].Replace("\\", String.Empty));
							}
							else {
								emptyTag = true;
							}
							break;
					}
				}
				if (emptyTag) {
					result.Replace(group, String.Empty);
				}
				else {
					result.Replace(group, groupResult.ToString());
				}
			}

			foreach (Char invalid in Path.GetInvalidFileNameChars()) {
				// The backslash is exempt so that the template's folder breaks survive until they
				// are converted below.
				if (invalid != '\\') {
					result.Replace(invalid.ToString(), String.Empty);
				}
			}
			// Group marks are not invalid in names everywhere: they go too, and the template's
			// backslashes become this system's folder separator.
			result.Replace("<", String.Empty).Replace(">", String.Empty).Replace('\\', Path.DirectorySeparatorChar);

			// Stores the caller's copy flag on the file as a side effect, and the returned path
			// carries no trace of it.
			file.Copy = copy;

			// With root "D:\Out" and template "|ARTIST|\|ALBUM|", this gives "D:\Out\Artist\Album"
			// on Windows.
			return Path.Combine(root, result.ToString());
		}

		/// <summary>
		/// Fills every |NAME| placeholder in the template with the file's value, with no grouping
		/// and no removal of file-name characters. A tag whose value is null becomes empty text.
		/// The method returns null when the result is blank.
		/// </summary>
		public static String FormatTags(String template, FileProcess file) {
			Regex tagSearch = new Regex(@"\|[\s\S]*?\|", RegexOptions.Compiled);
			List<String> tags = new List<String>();
			MatchCollection matches = tagSearch.Matches(template);
			foreach (Match m in matches) {
				tags.Add(m.Value);
			}

			StringBuilder result = new StringBuilder(template);

			// Each occurrence of a placeholder is listed. A repeated one is handled on its first
			// turn, when Replace changes every copy, and the later turns find nothing.
			foreach (String tag in tags) {
				String tagValue = tag.Substring(1, tag.Length - 2).ToUpperInvariant();
				switch (tagValue) {
					case "ARTIST":
						if (file.Artist == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Artist);
						break;
					case "TITLE":
						if (file.Title == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Title);
						break;
					case "ALBUM":
						if (file.Album == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Album);
						break;
					case "GENRE":
						if (file.Genre == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Genre);
						break;
					case "DATE":
						if (file.Date == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Date);
						break;
					case "TRACK":
						if (file.Track == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Track);
						break;
					case "COMMENT":
						if (file.Comment == null) {
							result.Replace(tag, String.Empty);
							continue;
						} result.Replace(tag, file.Comment);
						break;
                    case "CONTACT":
                        if (file.Contact == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Contact); // Bah! It's VorbisComment tags.
                        break;
                    case "COPYRIGHT":
                        if (file.Copyright == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Copyright);
                        break;
                    case "DESCRIPTION":
                        if (file.Description == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Description);
                        break;
                    case "ISRC":
                        if (file.ISRC == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.ISRC);
                        break;
                    case "LICENSE":
                        if (file.License == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.License);
                        break;
                    case "LOCATION":
                        if (file.Location == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Location);
                        break;
                    case "ORGANIZATION":
                        if (file.Organization == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Organization);
                        break;
                    case "PERFORMER":
                        if (file.Performer == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Performer);
                        break;
                    case "VERSION":
                        if (file.Version == null) {
							result.Replace(tag, String.Empty);
                            continue;
                        } result.Replace(tag, file.Version);
                        break;
					case "CODEC":
						result.Replace(tag, file.Codec);
						break;
					default:
						if (file.OtherTags.ContainsKey(tagValue)) {
							result.Replace(tag, file.OtherTags[tagValue][0]);
						}
						// A name that is neither known nor in OtherTags is left untouched, so
						// "|MOOD|" without such a tag appears literally in the output.
						break;
				}
			}

			// A result of only whitespace, such as from a template made only of empty tags, gives
			// null.
			if (result.ToString().Trim().Length == 0) {
				return null;
			}

			return result.ToString();
		}
	}
}
