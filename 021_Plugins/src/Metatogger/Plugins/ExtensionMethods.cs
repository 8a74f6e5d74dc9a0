/*
 * Extension methods fill and copy tag maps keyed by upper-cased names, each holding distinct
 * trimmed values; the sequence overload feeds each item through the single-value one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Metatogger.Plugins
{
	public static class ExtensionMethods
	{
		public static void AddTag(this IDictionary<string, List<string>> tags, string name, string content)
		{
			// Null values are skipped, not stored.
			if (content == null) return;

			string key = name.ToUpperInvariant();
			string val = content.Trim();

			// merge if the tag is known.
			if (tags.ContainsKey(key)) {
				if (!tags[key].Contains(val)) tags[key].Add(val);
			}
			else {
				tags.Add(key, new List<string>(new[] { val }));
			}
		}

		public static void AddTag(this IDictionary<string, List<string>> tags, string name, IEnumerable<string> contents)
		{
			foreach(var content in contents)
				AddTag(tags, name, content);
		}

		public static Dictionary<string, List<string>> CloneTags(this IEnumerable<KeyValuePair<string, List<string>>> tags)
		{
			// Copies each list so editing the clone leaves the source lists unchanged.
			return tags.ToDictionary(kvp => kvp.Key, kvp => new List<string>(kvp.Value));
		}
	}
}
