using System;
using System.Collections.Generic;

namespace MetatOGGer
{
	/// <summary>
	/// Stores the patterns used for tagging, renaming and organizing files.
	/// </summary>
	[Serializable]
	public class Patterns
	{
		/// <summary>
		/// These public fields and lists are kept as they are so that the class stays serializable.
		/// </summary>
		public List<string> TagFromFilename = new List<string>();
		public List<string> RenameFromTags = new List<string>();
		public List<string> TagFromPath = new List<string>();
		public List<OrganizePattern> OrganizeFromTags = new List<OrganizePattern>();
	}
	/// <summary>
	/// Stores root path, rename pattern and copy/move.
	/// </summary>
	[Serializable]
	public struct OrganizePattern : IEquatable<OrganizePattern>
	{
		public string Root;
		public string Pattern;
		public bool Copy;
		
		public OrganizePattern(string root, string pattern, bool copy) {
			Root = root;
			Pattern = pattern;
			Copy = copy;
		}
		
		public bool Equals(OrganizePattern other) {
			// The pattern is compared ignoring case, but the root is compared exactly. Equals is
			// not overridden and neither is GetHashCode, so only this typed overload uses this
			// rule.
			return Root == other.Root && string.Compare(Pattern, other.Pattern, true) == 0 && Copy == other.Copy;
		}
	}
}
