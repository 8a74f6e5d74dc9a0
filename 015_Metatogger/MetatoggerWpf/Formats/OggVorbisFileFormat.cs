using System.Collections.Generic;
using System.Linq;
using Metatogger.Plugins;

namespace Metatogger.Formats
{
	/// <summary>
	/// Ogg Vorbis: the tags are the Vorbis comment fields themselves.
	/// </summary>
	[FileFormat("Ogg Vorbis", ".ogg")]
	public sealed class OggVorbisFileFormat : TagLibFileFormat
	{
		private TagLib.Ogg.XiphComment Comment => (TagLib.Ogg.XiphComment)File.GetTag(TagLib.TagTypes.Xiph, true);

		protected override void CheckFile(TagLib.File file)
		{
			if (file is not TagLib.Ogg.File || !file.Properties.Codecs.OfType<TagLib.Ogg.Codecs.Vorbis>().Any())
				throw new TagLib.CorruptFileException("The file is not an Ogg Vorbis file.");
		}

		protected override IEnumerable<KeyValuePair<string, List<string>>> ReadFileTags()
		{
			TagLib.Ogg.XiphComment comment = Comment;
			return comment.Where(IsTag).Select(name => new KeyValuePair<string, List<string>>(name, [.. comment.GetField(name)]));
		}

		protected override void WriteFileTags(IReadOnlyDictionary<string, List<string>> tags)
		{
			TagLib.Ogg.XiphComment comment = Comment;
			foreach (string name in comment.Where(IsTag).ToList())
				comment.RemoveField(name);
			foreach (KeyValuePair<string, List<string>> tag in tags)
				comment.SetField(tag.Key, [.. tag.Value]);
		}

		// Pictures are stored as fields too; they are covers, not tags.
		private static bool IsTag(string field) => field is not ("METADATA_BLOCK_PICTURE" or "COVERART" or "COVERARTMIME");

		public override string Codec => "Vorbis";

		/// <summary>
		/// The encoder that wrote the stream (the Vorbis vendor string).
		/// </summary>
		public override string CodecVersion => Comment.VendorId;
	}
}
