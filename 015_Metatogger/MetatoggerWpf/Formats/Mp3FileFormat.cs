/*
 * Converts between the shared tag dictionary and the ID3v2 frames of an MP3 file, working through
 * TagLibSharp on the file the base class has read. Reading walks the ID3v2 frames and yields a
 * name with its values for four kinds of frame: user text frames, mapped text frames, comments
 * with no description, and lyrics. Any other frame is skipped. Writing first removes every frame
 * of those kinds and then builds one frame per dictionary entry, so a tag dropped from the
 * dictionary disappears from the file. Pictures and unmapped text frames are neither read nor
 * touched.
 */
using System.Collections.Generic;
using System.Linq;
using Metatogger.Plugins;
using TagLib.Id3v2;

namespace Metatogger.Formats
{
	/// <summary>
	/// MP3 with an ID3v2 tag: the standard tags map to their frames (ARTIST to TPE1, COMMENT to COMM, LYRICS to USLT,
	/// ...); any other tag is a TXXX frame named after it.
	/// </summary>
	[FileFormat("MP3", ".mp3")]
	public sealed class Mp3FileFormat : TagLibFileFormat
	{
		private static readonly Dictionary<string, string> frames = new()
		{
			["ARTIST"] = "TPE1", ["TITLE"] = "TIT2", ["ALBUM"] = "TALB", ["TRACKNUMBER"] = "TRCK", ["DATE"] = "TDRC",
			["GENRE"] = "TCON", ["ALBUMARTIST"] = "TPE2", ["DISCNUMBER"] = "TPOS", ["LYRICIST"] = "TEXT", ["COMPOSER"] = "TCOM",
			["LANGUAGE"] = "TLAN", ["ORIGINALALBUM"] = "TOAL", ["ORIGINALARTIST"] = "TOPE", ["ORIGINALDATE"] = "TDOR",
			["ALBUMSORT"] = "TSOA", ["ARTISTSORT"] = "TSOP", ["ALBUMARTISTSORT"] = "TSO2", ["TITLESORT"] = "TSOT", ["LABEL"] = "TPUB"
		};

		/// <summary>
		/// Reverse map from frame ID to tag name. ToDictionary throws on a duplicate key, so each
		/// frame ID may appear only once in frames.
		/// </summary>
		private static readonly Dictionary<string, string> names = frames.ToDictionary(f => f.Value, f => f.Key);

		/// <summary>
		/// Passing true creates an empty ID3v2 tag when the file has none, so reading and writing
		/// always have a tag to work on.
		/// </summary>
		private Tag Id3 => (Tag)File.GetTag(TagLib.TagTypes.Id3v2, true);

		protected override void CheckFile(TagLib.File file)
		{
			// TagLib must have opened the file as MPEG audio, and its codecs must include an MPEG
			// audio header.
			if (file is not TagLib.Mpeg.AudioFile || !file.Properties.Codecs.OfType<TagLib.Mpeg.AudioHeader>().Any())
				throw new TagLib.CorruptFileException("The file is not an MP3 file.");
		}

		protected override IEnumerable<KeyValuePair<string, List<string>>> ReadFileTags()
		{
			foreach (Frame frame in Id3.GetFrames())
			{
				switch (frame)
				{
					// This case must stay before the TextInformationFrame case, because in TagLib
					// a user text frame is also a text information frame.
					case UserTextInformationFrame user:
						yield return new(user.Description, [.. user.Text]);
						break;
					case TextInformationFrame text when names.TryGetValue(text.FrameId.ToString(), out string name):
						yield return new(name, [.. text.Text]);
						break;
					// Comments that have a description are not COMMENT; writing leaves them in
					// place as well.
					case CommentsFrame comment when string.IsNullOrEmpty(comment.Description):
						yield return new("COMMENT", [comment.Text]);
						break;
					case UnsynchronisedLyricsFrame lyrics:
						yield return new("LYRICS", [lyrics.Text]);
						break;
				}
			}
		}

		protected override void WriteFileTags(IReadOnlyDictionary<string, List<string>> tags)
		{
			Tag id3 = Id3;
			// Copied to a list because frames are removed while the loop walks them.
			foreach (Frame frame in id3.GetFrames().ToList())
			{
				if (frame is UserTextInformationFrame or UnsynchronisedLyricsFrame
					|| (frame is CommentsFrame comment && string.IsNullOrEmpty(comment.Description))
					|| (frame is TextInformationFrame && names.ContainsKey(frame.FrameId.ToString())))
				{
					id3.RemoveFrame(frame);
				}
			}

			foreach (KeyValuePair<string, List<string>> tag in tags)
			{
				// COMMENT and LYRICS keep only one frame each, in "eng": values ["a", "b"] are
				// written as "a\nb" and read back as the single value "a\nb".
				if (frames.TryGetValue(tag.Key, out string id))
					TextInformationFrame.Get(id3, TagLib.ByteVector.FromString(id, TagLib.StringType.Latin1), true).Text = [.. tag.Value];
				else if (tag.Key == "COMMENT")
					CommentsFrame.Get(id3, "", "eng", true).Text = string.Join("\n", tag.Value);
				else if (tag.Key == "LYRICS")
					UnsynchronisedLyricsFrame.Get(id3, "", "eng", true).Text = string.Join("\n", tag.Value);
				else
					UserTextInformationFrame.Get(id3, tag.Key, true).Text = [.. tag.Value];
			}
		}

		public override string Codec => "MP3";

		/// <summary>
		/// MPEG version and layer of the first frame, as "MPEG-1 Layer 3".
		/// </summary>
		public override string CodecVersion
		{
			get
			{
				TagLib.Mpeg.AudioHeader header = File.Properties.Codecs.OfType<TagLib.Mpeg.AudioHeader>().FirstOrDefault();
				// Any version other than 1 or 2 is shown as 2.5; for example Version2 with layer 2
				// gives "MPEG-2 Layer 2".
				string version = header.Version switch { TagLib.Mpeg.Version.Version1 => "1", TagLib.Mpeg.Version.Version2 => "2", _ => "2.5" };
				return $"MPEG-{version} Layer {header.AudioLayer}";
			}
		}
	}
}
