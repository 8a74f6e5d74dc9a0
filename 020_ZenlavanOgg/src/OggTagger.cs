using System;
using System.Collections.Generic;

namespace Zenlavan.Ogg
{
	/// <summary>
	/// Reads and writes the Vorbis comments and the stream facts of an Ogg file. The file-format
	/// work is handed on to TagLibSharp.
	/// </summary>
	public class OggTagger
	{
		/// <summary>
		/// Vorbis comment field of each named property, in the order the properties are declared.
		/// Every other field is kept in OtherTags.
		/// </summary>
		static readonly string[] fields = {
			"ARTIST", "TITLE", "ALBUM", "TRACKNUMBER", "DATE", "VERSION", "PERFORMER", "COPYRIGHT",
			"LICENSE", "ORGANIZATION", "DESCRIPTION", "GENRE", "LOCATION", "CONTACT", "ISRC", "COMMENT"
		};

		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		SortedList<string, List<string>> otherTags = new SortedList<string, List<string>>();

		public OggTagger(string path)
		{
			Read(path);
		}

		/// <summary>
		/// Loads the comments and stream facts of the file at path; a file that is not Ogg throws.
		/// </summary>
		public void Read(string path)
		{
			TagLib.File file = TagLib.File.Create(path, "application/ogg", TagLib.ReadStyle.Average);
			try {
				TagLib.Ogg.XiphComment xiph = (TagLib.Ogg.XiphComment)file.GetTag(TagLib.TagTypes.Xiph, true);
				values.Clear();
				otherTags = new SortedList<string, List<string>>();
				foreach (string name in xiph) {
					string key = name.ToUpperInvariant();
					string[] content = xiph.GetField(name);
					int first = 0;
					if (Array.IndexOf(fields, key) >= 0 && !values.ContainsKey(key) && content.Length > 0) {
						values[key] = content[0];
						first = 1;
					}
					for (int i = first; i < content.Length; i++)
						AddOtherTag(key, content[i]);
				}
				VendorID = xiph.VendorId;
				ReadProperties(file.Properties);
				FileName = path;
			}
			finally {
				file.Dispose();
			}
		}

		void ReadProperties(TagLib.Properties properties)
		{
			Codec = OggCodec.Vorbis;
			VorbisBitrateNominal = 0;
			FLACBitsPerSample = 0;
			foreach (TagLib.ICodec c in properties.Codecs) {
				if (c is TagLib.Ogg.Codecs.Vorbis)
					VorbisBitrateNominal = ((TagLib.IAudioCodec)c).AudioBitrate * 1000;
				else if (c.Description.IndexOf("FLAC", StringComparison.OrdinalIgnoreCase) >= 0) {
					Codec = OggCodec.FLAC;
					FLACBitsPerSample = (byte)properties.BitsPerSample;
				}
				else if (c.Description.IndexOf("Speex", StringComparison.OrdinalIgnoreCase) >= 0)
					Codec = OggCodec.Speex;
			}
			Channels = (byte)properties.AudioChannels;
			SampleRate = properties.AudioSampleRate;
			Duration = properties.Duration.TotalSeconds;
		}

		/// <summary>
		/// Writes the named properties and OtherTags as the file's Vorbis comments; a null or empty
		/// property removes its field.
		/// </summary>
		public void SaveTag()
		{
			TagLib.File file = TagLib.File.Create(FileName, "application/ogg", TagLib.ReadStyle.Average);
			try {
				TagLib.Ogg.XiphComment xiph = (TagLib.Ogg.XiphComment)file.GetTag(TagLib.TagTypes.Xiph, true);
				foreach (string name in new List<string>(xiph))
					xiph.RemoveField(name);
				foreach (string key in fields) {
					string value;
					if (values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
						xiph.SetField(key, value);
				}
				foreach (KeyValuePair<string, List<string>> kp in otherTags) {
					List<string> content = new List<string>(xiph.GetField(kp.Key));
					content.AddRange(kp.Value);
					xiph.SetField(kp.Key, content.ToArray());
				}
				file.Save();
			}
			finally {
				file.Dispose();
			}
		}

		public void ClearAllOtherTag()
		{
			otherTags.Clear();
		}

		/// <summary>
		/// Adds a value under the upper-cased name; a value already held under that name is skipped.
		/// </summary>
		public void AddOtherTag(string name, string content)
		{
			string key = name.ToUpperInvariant();
			List<string> list;
			if (!otherTags.TryGetValue(key, out list))
				otherTags.Add(key, list = new List<string>());
			if (!list.Contains(content))
				list.Add(content);
		}

		string Get(string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		void Set(string key, string value)
		{
			values[key] = value;
		}

		public string FileName { get; private set; }
		public string VendorID { get; private set; }
		public OggCodec Codec { get; private set; }
		/// <summary>
		/// The encoder named by the file's vendor string.
		/// </summary>
		public string CodecVersion { get { return VendorID; } }
		public byte Channels { get; private set; }
		public string ChannelsMode { get { return Channels == 1 ? "Mono" : Channels == 2 ? "Stereo" : Channels + " channels"; } }
		public double Duration { get; private set; }
		public int VorbisBitrateNominal { get; private set; }
		public int SampleRate { get; private set; }
		public byte FLACBitsPerSample { get; private set; }
		public SortedList<string, List<string>> OtherTags { get { return otherTags; } }

		public string Artist { get { return Get("ARTIST"); } set { Set("ARTIST", value); } }
		public string Title { get { return Get("TITLE"); } set { Set("TITLE", value); } }
		public string Album { get { return Get("ALBUM"); } set { Set("ALBUM", value); } }
		public string TrackNumber { get { return Get("TRACKNUMBER"); } set { Set("TRACKNUMBER", value); } }
		public string Date { get { return Get("DATE"); } set { Set("DATE", value); } }
		public string Version { get { return Get("VERSION"); } set { Set("VERSION", value); } }
		public string Performer { get { return Get("PERFORMER"); } set { Set("PERFORMER", value); } }
		public string Copyright { get { return Get("COPYRIGHT"); } set { Set("COPYRIGHT", value); } }
		public string License { get { return Get("LICENSE"); } set { Set("LICENSE", value); } }
		public string Organization { get { return Get("ORGANIZATION"); } set { Set("ORGANIZATION", value); } }
		public string Description { get { return Get("DESCRIPTION"); } set { Set("DESCRIPTION", value); } }
		public string Genre { get { return Get("GENRE"); } set { Set("GENRE", value); } }
		public string Location { get { return Get("LOCATION"); } set { Set("LOCATION", value); } }
		public string Contact { get { return Get("CONTACT"); } set { Set("CONTACT", value); } }
		public string ISRC { get { return Get("ISRC"); } set { Set("ISRC", value); } }
		public string Comment { get { return Get("COMMENT"); } set { Set("COMMENT", value); } }
	}
}
