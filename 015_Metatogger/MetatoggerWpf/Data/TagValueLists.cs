using System.Collections.Generic;
using System.Globalization;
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
	/// Languages offered in the language editors: the ISO 639-2 codes (the form of the ID3v2 language frame, TLAN) of the
	/// languages the system knows.
	/// </summary>
	public sealed class LanguageCollection : List<string>
	{
		public LanguageCollection() : base(CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(c => c.Name.Length != 0).Select(c => c.ThreeLetterISOLanguageName).Distinct().Order(StringComparer.Ordinal))
		{
		}
	}

	/// <summary>
	/// Track numbers offered in the track number editor of manual tagging: 1 to 99, the most tracks an audio CD holds.
	/// </summary>
	public sealed class TrackNumberCollection : List<string>
	{
		public TrackNumberCollection() : base(Enumerable.Range(1, 99).Select(n => n.ToString(CultureInfo.InvariantCulture)))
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
