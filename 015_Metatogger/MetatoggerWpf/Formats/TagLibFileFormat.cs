using System.Collections.Generic;
using System.Linq;
using Metatogger.Plugins;

namespace Metatogger.Formats
{
	/// <summary>
	/// A file format read and written through TagLibSharp. Tags are kept by Vorbis name (ARTIST, TITLE, ...) with all
	/// their values; each format maps them onto its own tag in ReadFileTags and WriteFileTags.
	/// </summary>
	public abstract class TagLibFileFormat : IMetatoggerFileFormat
	{
		private TagLib.File file;
		private Dictionary<string, List<string>> tags = new(StringComparer.OrdinalIgnoreCase);

		protected TagLib.File File => file ?? throw new InvalidOperationException("No file has been read.");

		public void ReadTags(string path)
		{
			file = TagLib.File.Create(path);
			CheckFile(file);
			tags = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, List<string>> tag in ReadFileTags())
				tags.AddTag(tag.Key, tag.Value.Where(v => !string.IsNullOrEmpty(v)));
		}

		/// <summary>
		/// Throws when TagLib opened the file as another format than this one (the extension lies).
		/// </summary>
		protected abstract void CheckFile(TagLib.File file);

		protected abstract IEnumerable<KeyValuePair<string, List<string>>> ReadFileTags();

		protected abstract void WriteFileTags(IReadOnlyDictionary<string, List<string>> tags);

		public Dictionary<string, List<string>> GetAllTags() => tags.CloneTags();

		public void ClearTags() => tags.Clear();

		public void AddTag(string name, string content)
		{
			if (!string.IsNullOrEmpty(content))
				tags.AddTag(name, content);
		}

		public void SaveTags()
		{
			WriteFileTags(tags);
			File.Save();
		}

		public abstract string Codec { get; }

		public abstract string CodecVersion { get; }

		public byte Channels => (byte)File.Properties.AudioChannels;

		public float Duration => (float)File.Properties.Duration.TotalSeconds;

		public int Bitrate => File.Properties.AudioBitrate;

		public int SampleRate => File.Properties.AudioSampleRate;

		public byte BitsPerSample => (byte)File.Properties.BitsPerSample;

		public virtual bool HasCoverSupport => true;

		public int ArtsCount => File.Tag.Pictures.Length;

		/// <summary>
		/// The front cover (else the first picture); setting it replaces the front cover.
		/// </summary>
		public byte[] CoverArt
		{
			get
			{
				TagLib.IPicture[] pictures = File.Tag.Pictures;
				TagLib.IPicture picture = pictures.FirstOrDefault(p => p.Type == TagLib.PictureType.FrontCover) ?? pictures.FirstOrDefault();
				return picture?.Data.Data;
			}
			set
			{
				List<TagLib.IPicture> pictures = File.Tag.Pictures.Where(p => p.Type != TagLib.PictureType.FrontCover).ToList();
				if (value != null)
					pictures.Insert(0, new TagLib.Picture(new TagLib.ByteVector(value)) { Type = TagLib.PictureType.FrontCover });
				File.Tag.Pictures = [.. pictures];
			}
		}

		public void ClearArts() => File.Tag.Pictures = [];
	}
}
