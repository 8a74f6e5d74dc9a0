using System.Collections.Generic;

namespace Metatogger.Data
{
	/// <summary>
	/// Genre names offered in the genre editors. Filled with the data-model work (from 020's genre list).
	/// </summary>
	public sealed class GenreCollection : List<string>
	{
	}

	/// <summary>
	/// Tag names offered when adding a column. Filled with the data-model work.
	/// </summary>
	public sealed class ID3TagCollection : List<string>
	{
		public ID3TagCollection() : base(TagCatalog.AllSupportedTags)
		{
		}
	}
}
