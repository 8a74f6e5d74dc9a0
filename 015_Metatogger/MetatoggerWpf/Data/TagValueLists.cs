using System.Collections.Generic;
using System.Linq;

namespace Metatogger.Data
{
	/// <summary>
	/// Genre names offered in the genre editors: the ID3v1 genre list, as TagLibSharp holds it (020's Zenlavan.Ogg.Genre
	/// holds the same names but is built for the older tagger only).
	/// </summary>
	public sealed class GenreCollection : List<string>
	{
		public GenreCollection() : base(TagLib.Genres.Audio.Order(StringComparer.CurrentCultureIgnoreCase))
		{
		}
	}

	/// <summary>
	/// Tag names offered when adding a column: the supported tags and the other standard Vorbis comment fields.
	/// </summary>
	public sealed class ID3TagCollection : List<string>
	{
		private static readonly string[] standardFields = ["VERSION", "PERFORMER", "COPYRIGHT", "LICENSE", "ORGANIZATION", "DESCRIPTION", "LOCATION", "CONTACT", "ISRC"];

		public ID3TagCollection() : base(TagCatalog.AllSupportedTags.Union(standardFields))
		{
		}
	}
}
