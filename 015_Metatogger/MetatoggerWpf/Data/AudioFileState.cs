using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Metatogger.Data
{
	/// <summary>
	/// A file of a saved session: its path, whether it was checked, and its unsaved tag edits.
	/// Equal by path, so a file named twice is opened once.
	/// </summary>
	public sealed class AudioFileState
	{
		public AudioFileState()
		{
		}

		public AudioFileState(string path)
		{
			Path = path;
		}

		public string Path { get; set; }

		/// <summary>
		/// Null for a path that comes from a folder or a playlist rather than from a session.
		/// </summary>
		public bool? Activated { get; set; }

		/// <summary>
		/// Tags whose value differs from the file; a tag removed from the file has no values.
		/// </summary>
		[XmlArrayItem("Tag")]
		public List<TagState> ChangedTags { get; set; } = [];

		public override bool Equals(object obj) => obj is AudioFileState other && string.Equals(Path, other.Path, System.StringComparison.OrdinalIgnoreCase);

		public override int GetHashCode() => Path?.ToUpperInvariant().GetHashCode() ?? 0;
	}

	public sealed class TagState
	{
		public TagState()
		{
		}

		public TagState(string name, IEnumerable<string> values)
		{
			Name = name;
			Values = values?.ToList() ?? [];
		}

		[XmlAttribute]
		public string Name { get; set; }

		[XmlElement("Value")]
		public List<string> Values { get; set; } = [];
	}
}
