// Stand-in for HundredMilesSoftware.UltraID3Lib (a closed freeware ID3 library that no registry serves).
// Holds only the types and members that 022_MetatOGGerStdInput/src/MP3.cs calls; the reading and
// writing of the ID3v2.3 tag and the MPEG stream facts are handed on to TagLibSharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TagLib;
using TagLib.Id3v2;

namespace HundredMilesSoftware.UltraID3Lib
{
	/// <summary>The one encoding MP3 asks for; frames are written in UTF-16 with a BOM.</summary>
	public enum TextEncodingTypes { UTF16WithBOM }

	public enum MPEGModeTypes { Stereo, JointStereo, DualChannel, SingleChannel }

	public enum FrameTypes
	{
		ArtistFrame,
		TitleFrame,
		AlbumFrame,
		CopyrightMessageFrame,
		GenreFrame,
		ISRCFrame,
		PublisherFrame,
		BandFrame,
		ComposersFrame,
		ConductorFrame,
		ContentGroupDescriptionFrame,
		EncodedByFrame,
		EncoderSettingsFrame,
		FileOwnerFrame,
		FileTypeFrame,
		InitialKeyFrame,
		InternetRadioStationNameFrame,
		InternetRadioStationOwnerFrame,
		InterpretedBy,
		LanguagesFrame,
		LyricistFrame,
		MediaTypeFrame,
		OriginalAlbumFrame,
		OriginalArtistFrame,
		OriginalFileNameFrame,
		OriginalLyricistFrame,
		OriginalYearFrame,
		RecordingDatesFrame,
		SubtitleFrame,
		TrackNumFrame,
		Recordingyear,
		BeatsPerMinuteFrame,
		DurationMillisecondsFrame,
		PartOfSetFrame,
		PlaylistDelayMillisecondsFrame,
		SizeBytesFrame,
		CommercialInformationWebAddressFrame,
		CopyrightInformationWebAddressFrame,
		OfficialAudioFileWebAddressFrame,
		OfficialArtistWebAddressFrame,
		OfficialInternetRadioStationWebAddressFrame,
		PaymentWebAddressFrame,
		PublisherWebAddressFrame,
		TermsOfUseFrame,
		CommentsFrame,
		UnsynchedLyricsFrame,
		UserDefinedWebAddressFrame,
		UserDefinedTextFrame,
		InvolvedPeopleListFrame,
		DurationHoursMinutesFrame
	}

	/// <summary>Frame types that a tag holds at most once; same names as in FrameTypes.</summary>
	public enum SingleInstanceFrameTypes
	{
		ArtistFrame,
		TitleFrame,
		AlbumFrame,
		CopyrightMessageFrame,
		GenreFrame,
		ISRCFrame,
		PublisherFrame,
		BandFrame,
		ComposersFrame,
		ConductorFrame,
		ContentGroupDescriptionFrame,
		EncodedByFrame,
		EncoderSettingsFrame,
		FileOwnerFrame,
		FileTypeFrame,
		InitialKeyFrame,
		InternetRadioStationNameFrame,
		InternetRadioStationOwnerFrame,
		InterpretedBy,
		LanguagesFrame,
		LyricistFrame,
		MediaTypeFrame,
		OriginalAlbumFrame,
		OriginalArtistFrame,
		OriginalFileNameFrame,
		OriginalLyricistFrame,
		OriginalYearFrame,
		RecordingDatesFrame,
		SubtitleFrame,
		TrackNumFrame,
		Recordingyear,
		BeatsPerMinuteFrame,
		DurationMillisecondsFrame,
		PartOfSetFrame,
		PlaylistDelayMillisecondsFrame,
		SizeBytesFrame,
		CopyrightInformationWebAddressFrame,
		OfficialAudioFileWebAddressFrame,
		OfficialInternetRadioStationWebAddressFrame,
		PaymentWebAddressFrame,
		PublisherWebAddressFrame,
		TermsOfUseFrame,
		InvolvedPeopleListFrame,
		DurationHoursMinutesFrame
	}

	/// <summary>
	/// An ID3 file: Read loads the tag and the first MPEG frame's facts, Write saves the tag as ID3v2.3.
	/// </summary>
	public class UltraID3
	{
		public string FileName { get; private set; }
		public ID3v23Tag ID3v23Tag { get; private set; }
		public MPEGFrameInfo FirstMPEGFrameInfo { get; private set; }

		/// <summary>A file that holds no MPEG audio throws TagLib.CorruptFileException.</summary>
		public void Read(string path)
		{
			using (TagLib.File file = TagLib.File.Create(path, "audio/mpeg", ReadStyle.Average)) {
				// A file with no ID3v2 tag gives null here. ID3v23Tag turns that into an empty
				// frame list, and Write then creates a new tag.
				ID3v23Tag = new ID3v23Tag((TagLib.Id3v2.Tag)file.GetTag(TagTypes.Id3v2, false));
				FirstMPEGFrameInfo = new MPEGFrameInfo(file.Properties);
				FileName = path;
			}
		}

		public void Write()
		{
			using (TagLib.File file = TagLib.File.Create(FileName, "audio/mpeg", ReadStyle.Average)) {
				TagLib.Id3v2.Tag tag = (TagLib.Id3v2.Tag)file.GetTag(TagTypes.Id3v2, true);
				// Write rebuilds the tag from Frames alone. Every frame TagLib read is dropped
				// first, so a frame taken out of Frames is gone from the file. A frame kept as
				// ID3RawFrame goes back as it was read.
				foreach (Frame frame in new List<Frame>(tag))
					tag.RemoveFrame(frame);
				foreach (ID3Frame frame in ID3v23Tag.Frames)
					tag.AddFrame(frame.Render());
				tag.Version = 3;
				file.Save();
			}
		}
	}

	public class MPEGFrameInfo
	{
		internal MPEGFrameInfo(Properties properties)
		{
			Duration = properties.Duration;
			Bitrate = properties.AudioBitrate;
			Frequency = properties.AudioSampleRate;
			foreach (ICodec codec in properties.Codecs) {
				TagLib.Mpeg.AudioHeader? header = codec as TagLib.Mpeg.AudioHeader?;
				if (header.HasValue) {
					// The cast relies on TagLib's ChannelMode listing Stereo, JointStereo,
					// DualChannel and SingleChannel in the same order as MPEGModeTypes. With no
					// MPEG header among the codecs, Mode stays Stereo, the first value.
					Mode = (MPEGModeTypes)header.Value.ChannelMode;
					break;
				}
			}
		}

		public MPEGModeTypes Mode { get; private set; }
		public TimeSpan Duration { get; private set; }
		/// <summary>In kbit/s.</summary>
		public int Bitrate { get; private set; }
		public int Frequency { get; private set; }
	}

	public class ID3v23Tag
	{
		internal ID3v23Tag(TagLib.Id3v2.Tag tag)
		{
			Frames = new ID3FrameCollection();
			if (tag == null) return;
			foreach (Frame frame in tag)
				Frames.Add(ID3Frame.From(frame));
		}

		public ID3FrameCollection Frames { get; private set; }
	}

	public class ID3FrameCollection : IEnumerable<ID3Frame>
	{
		readonly List<ID3Frame> frames = new List<ID3Frame>();

		public void Add(ID3Frame frame) { frames.Add(frame); }

		/// <summary>Removes every frame of that type.</summary>
		public void Remove(FrameTypes type) { frames.RemoveAll(f => f.FrameType == type); }

		/// <summary>The frame of that type, or null.</summary>
		public ID3Frame GetFrame(SingleInstanceFrameTypes type)
		{
			// The lookup goes through the member name, so it works only while both enums spell
			// each shared name the same. A frame kept as ID3RawFrame has no type and is never
			// found.
			FrameTypes t = (FrameTypes)Enum.Parse(typeof(FrameTypes), type.ToString());
			return frames.Find(f => f.FrameType == t);
		}

		public IEnumerator<ID3Frame> GetEnumerator() { return frames.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return frames.GetEnumerator(); }
	}

	public abstract class ID3Frame
	{
		internal static readonly Dictionary<FrameTypes, string> Ids = new Dictionary<FrameTypes, string> {
			{ FrameTypes.ArtistFrame, "TPE1" },
			{ FrameTypes.TitleFrame, "TIT2" },
			{ FrameTypes.AlbumFrame, "TALB" },
			{ FrameTypes.CopyrightMessageFrame, "TCOP" },
			{ FrameTypes.GenreFrame, "TCON" },
			{ FrameTypes.ISRCFrame, "TSRC" },
			{ FrameTypes.PublisherFrame, "TPUB" },
			{ FrameTypes.BandFrame, "TPE2" },
			{ FrameTypes.ComposersFrame, "TCOM" },
			{ FrameTypes.ConductorFrame, "TPE3" },
			{ FrameTypes.ContentGroupDescriptionFrame, "TIT1" },
			{ FrameTypes.EncodedByFrame, "TENC" },
			{ FrameTypes.EncoderSettingsFrame, "TSSE" },
			{ FrameTypes.FileOwnerFrame, "TOWN" },
			{ FrameTypes.FileTypeFrame, "TFLT" },
			{ FrameTypes.InitialKeyFrame, "TKEY" },
			{ FrameTypes.InternetRadioStationNameFrame, "TRSN" },
			{ FrameTypes.InternetRadioStationOwnerFrame, "TRSO" },
			{ FrameTypes.InterpretedBy, "TPE4" },
			{ FrameTypes.LanguagesFrame, "TLAN" },
			{ FrameTypes.LyricistFrame, "TEXT" },
			{ FrameTypes.MediaTypeFrame, "TMED" },
			{ FrameTypes.OriginalAlbumFrame, "TOAL" },
			{ FrameTypes.OriginalArtistFrame, "TOPE" },
			{ FrameTypes.OriginalFileNameFrame, "TOFN" },
			{ FrameTypes.OriginalLyricistFrame, "TOLY" },
			{ FrameTypes.OriginalYearFrame, "TDOR" },
			{ FrameTypes.RecordingDatesFrame, "TRDA" },
			{ FrameTypes.SubtitleFrame, "TIT3" },
			{ FrameTypes.TrackNumFrame, "TRCK" },
			{ FrameTypes.Recordingyear, "TDRC" },
			{ FrameTypes.BeatsPerMinuteFrame, "TBPM" },
			{ FrameTypes.DurationMillisecondsFrame, "TLEN" },
			{ FrameTypes.PartOfSetFrame, "TPOS" },
			{ FrameTypes.PlaylistDelayMillisecondsFrame, "TDLY" },
			{ FrameTypes.SizeBytesFrame, "TSIZ" },
			{ FrameTypes.CommercialInformationWebAddressFrame, "WCOM" },
			{ FrameTypes.CopyrightInformationWebAddressFrame, "WCOP" },
			{ FrameTypes.OfficialAudioFileWebAddressFrame, "WOAF" },
			{ FrameTypes.OfficialArtistWebAddressFrame, "WOAR" },
			{ FrameTypes.OfficialInternetRadioStationWebAddressFrame, "WORS" },
			{ FrameTypes.PaymentWebAddressFrame, "WPAY" },
			{ FrameTypes.PublisherWebAddressFrame, "WPUB" },
			{ FrameTypes.TermsOfUseFrame, "USER" },
			{ FrameTypes.CommentsFrame, "COMM" },
			{ FrameTypes.UnsynchedLyricsFrame, "USLT" },
			{ FrameTypes.UserDefinedWebAddressFrame, "WXXX" },
			{ FrameTypes.UserDefinedTextFrame, "TXXX" },
			{ FrameTypes.InvolvedPeopleListFrame, "TIPL" },
			{ FrameTypes.DurationHoursMinutesFrame, "TIME" }
		};

		/// <summary>
		/// Values that must parse are cut first: TRCK 3/12 keeps 3, and TDRC 1999-05-01 keeps 1999.
		/// TIME needs exactly four digits, so 0105 gives v = 105, which is 1 hour 5 minutes. A
		/// failed parse, or a track above 255, returns null, and From then keeps the frame raw.
		/// </summary>
		static readonly Dictionary<string, Func<string, ID3Frame>> textFrames = new Dictionary<string, Func<string, ID3Frame>> {
			{ "TIME", s => s.Length == 4 && int.TryParse(s, out int v) ? new ID3DurationHoursMinutesFrame(new TimeSpan(v / 100, v % 100, 0)) : null },
			{ "TPE1", s => new ID3ArtistFrame(s) },
			{ "TIT2", s => new ID3TitleFrame(s) },
			{ "TALB", s => new ID3AlbumFrame(s) },
			{ "TCOP", s => new ID3CopyrightMessageFrame(s) },
			{ "TCON", s => new ID3GenreFrame(s) },
			{ "TSRC", s => new ID3InternationalStandardRecordingCodeFrame(s) },
			{ "TPUB", s => new ID3PublisherFrame(s) },
			{ "TPE2", s => new ID3BandFrame(s) },
			{ "TCOM", s => new ID3ComposersFrame(s.Split('/')) },
			{ "TPE3", s => new ID3ConductorFrame(s) },
			{ "TIT1", s => new ID3ContentGroupDescriptionFrame(s) },
			{ "TENC", s => new ID3EncodedByFrame(s) },
			{ "TSSE", s => new ID3EncoderSettingsFrame(s) },
			{ "TOWN", s => new ID3FileOwnerFrame(s) },
			{ "TFLT", s => new ID3FileTypeFrame(s) },
			{ "TKEY", s => new ID3InitialKeyFrame(s) },
			{ "TRSN", s => new ID3InternetRadioStationNameFrame(s) },
			{ "TRSO", s => new ID3InternetRadioStationOwnerFrame(s) },
			{ "TPE4", s => new ID3InterpretedByFrame(s) },
			{ "TLAN", s => new ID3LanguagesFrame(s) },
			{ "TEXT", s => new ID3LyricistFrame(s) },
			{ "TMED", s => new ID3MediaTypeFrame(s) },
			{ "TOAL", s => new ID3OriginalAlbumFrame(s) },
			{ "TOPE", s => new ID3OriginalArtistFrame(s) },
			{ "TOFN", s => new ID3OriginalFileNameFrame(s) },
			{ "TOLY", s => new ID3OriginalLyricistFrame(s) },
			{ "TDOR", s => new ID3OriginalYearFrame(s) },
			{ "TRDA", s => new ID3RecordingDatesFrame(s) },
			{ "TIT3", s => new ID3SubtitleFrame(s) },
			{ "TRCK", s => byte.TryParse(s.Split('/')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte v) ? new ID3TrackNumFrame(v) : null },
			{ "TDRC", s => short.TryParse(s.Split('-')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out short v) ? new ID3YearFrame(v) : null },
			{ "TBPM", s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? new ID3BeatsPerMinuteFrame(v) : null },
			{ "TLEN", s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? new ID3DurationMillisecondsFrame(v) : null },
			{ "TPOS", s => byte.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte v) ? new ID3PartOfSetFrame(v) : null },
			{ "TDLY", s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? new ID3PlaylistDelayMillisecondsFrame(v) : null },
			{ "TSIZ", s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? new ID3SizeBytesFrame(v) : null },
			{ "WCOM", s => new ID3CommercialInformationWebAddressFrame(s) },
			{ "WCOP", s => new ID3CopyrightInformationWebAddressFrame(s) },
			{ "WOAF", s => new ID3OfficialAudioFileWebAddressFrame(s) },
			{ "WOAR", s => new ID3OfficialArtistWebAddressFrame(s) },
			{ "WORS", s => new ID3OfficialInternetRadioStationWebAddressFrame(s) },
			{ "WPAY", s => new ID3PaymentWebAddressFrame(s) },
			{ "WPUB", s => new ID3PublisherWebAddressFrame(s) }
		};

		protected ID3Frame(FrameTypes? type) { FrameType = type; }

		/// <summary>Null for a frame kept as read (pictures, private data and the like).</summary>
		public FrameTypes? FrameType { get; private set; }

		internal abstract Frame Render();

		/// <summary>Turns a frame read by TagLib into the frame class of its type.</summary>
		internal static ID3Frame From(Frame frame)
		{
			ID3Frame result = null;
			string id = frame.FrameId.ToString();
			Func<string, ID3Frame> create;
			// Frames with several values come out joined by slashes, so user text A and B reads as
			// A/B and is written back as one value.
			if (frame is UserTextInformationFrame u)
				result = new ID3UserDefinedTextFrame(TextEncodingTypes.UTF16WithBOM) { Description = u.Description, UserDefinedText = string.Join("/", u.Text) };
			else if (frame is UserUrlLinkFrame w)
				result = new ID3UserDefinedWebAddressFrame(string.Join("/", w.Text), w.Description);
			else if (frame is CommentsFrame c)
				result = new ID3CommentsFrame(c.Text, c.Description, TextEncodingTypes.UTF16WithBOM);
			else if (frame is UnsynchronisedLyricsFrame l)
				result = new ID3UnsynchedLyricsFrame(l.Text);
			else if (frame is TermsOfUseFrame t)
				result = new ID3TermsOfUseFrame(t.Text);
			else if (id == "TIPL" && frame is TextInformationFrame p && p.Text.Length >= 2) {
				// TIPL text alternates involvement and name, so four values give two people. A
				// trailing odd value is dropped, and fewer than two values leave the frame raw.
				ID3InvolvedPeopleListFrame people = new ID3InvolvedPeopleListFrame(new InvolvedPerson(p.Text[1], p.Text[0]));
				for (int i = 2; i + 1 < p.Text.Length; i += 2)
					people.InvolvedPersonList.Add(new InvolvedPerson(p.Text[i + 1], p.Text[i]));
				result = people;
			}
			else if (frame is UrlLinkFrame url && id[0] == 'W' && textFrames.TryGetValue(id, out create))
				result = create(string.Join("/", url.Text));
			else if (frame is TextInformationFrame text && textFrames.TryGetValue(id, out create))
				result = create(string.Join("/", text.Text));
			// Any frame no branch takes, such as a picture, or whose text failed to parse, ends
			// here as ID3RawFrame with no FrameType.
			return result ?? new ID3RawFrame(frame);
		}
	}

	/// <summary>A frame of a type this stand-in does not name; written back as it was read.</summary>
	sealed class ID3RawFrame : ID3Frame
	{
		readonly Frame frame;
		internal ID3RawFrame(Frame frame) : base(null) { this.frame = frame; }
		internal override Frame Render() { return frame; }
		public override string ToString() { return frame.ToString(); }
	}

	public abstract class ID3TextFrame : ID3Frame
	{
		protected ID3TextFrame(FrameTypes type, string text) : base(type) { Text = text; }
		public string Text { get; set; }
		internal override Frame Render()
		{
			// The id comes from Ids by FrameType, so every text frame type must be listed there or
			// Render throws KeyNotFoundException.
			TextInformationFrame frame = new TextInformationFrame(ByteVector.FromString(Ids[FrameType.Value], StringType.Latin1));
			frame.Text = new[] { Text };
			return frame;
		}
		public override string ToString() { return Text; }
	}

	public abstract class ID3URLFrame : ID3Frame
	{
		protected ID3URLFrame(FrameTypes type, string url) : base(type) { URL = url; }
		public string URL { get; set; }
		internal override Frame Render()
		{
			UrlLinkFrame frame = new UrlLinkFrame(ByteVector.FromString(Ids[FrameType.Value], StringType.Latin1));
			frame.Text = new[] { URL };
			return frame;
		}
		public override string ToString() { return URL; }
	}

	public class ID3ArtistFrame : ID3TextFrame { public ID3ArtistFrame(string text) : base(FrameTypes.ArtistFrame, text) { } }
	public class ID3TitleFrame : ID3TextFrame { public ID3TitleFrame(string text) : base(FrameTypes.TitleFrame, text) { } }
	public class ID3AlbumFrame : ID3TextFrame { public ID3AlbumFrame(string text) : base(FrameTypes.AlbumFrame, text) { } }
	public class ID3CopyrightMessageFrame : ID3TextFrame { public ID3CopyrightMessageFrame(string text) : base(FrameTypes.CopyrightMessageFrame, text) { } }
	public class ID3GenreFrame : ID3TextFrame { public ID3GenreFrame(string text) : base(FrameTypes.GenreFrame, text) { } }
	public class ID3InternationalStandardRecordingCodeFrame : ID3TextFrame { public ID3InternationalStandardRecordingCodeFrame(string text) : base(FrameTypes.ISRCFrame, text) { } }
	public class ID3PublisherFrame : ID3TextFrame { public ID3PublisherFrame(string text) : base(FrameTypes.PublisherFrame, text) { } }
	public class ID3BandFrame : ID3TextFrame { public ID3BandFrame(string text) : base(FrameTypes.BandFrame, text) { } }
	public class ID3ConductorFrame : ID3TextFrame { public ID3ConductorFrame(string text) : base(FrameTypes.ConductorFrame, text) { } }
	public class ID3ContentGroupDescriptionFrame : ID3TextFrame { public ID3ContentGroupDescriptionFrame(string text) : base(FrameTypes.ContentGroupDescriptionFrame, text) { } }
	public class ID3EncodedByFrame : ID3TextFrame { public ID3EncodedByFrame(string text) : base(FrameTypes.EncodedByFrame, text) { } }
	public class ID3EncoderSettingsFrame : ID3TextFrame { public ID3EncoderSettingsFrame(string text) : base(FrameTypes.EncoderSettingsFrame, text) { } }
	public class ID3FileOwnerFrame : ID3TextFrame { public ID3FileOwnerFrame(string text) : base(FrameTypes.FileOwnerFrame, text) { } }
	public class ID3FileTypeFrame : ID3TextFrame { public ID3FileTypeFrame(string text) : base(FrameTypes.FileTypeFrame, text) { } }
	public class ID3InitialKeyFrame : ID3TextFrame { public ID3InitialKeyFrame(string text) : base(FrameTypes.InitialKeyFrame, text) { } }
	public class ID3InternetRadioStationNameFrame : ID3TextFrame { public ID3InternetRadioStationNameFrame(string text) : base(FrameTypes.InternetRadioStationNameFrame, text) { } }
	public class ID3InternetRadioStationOwnerFrame : ID3TextFrame { public ID3InternetRadioStationOwnerFrame(string text) : base(FrameTypes.InternetRadioStationOwnerFrame, text) { } }
	public class ID3InterpretedByFrame : ID3TextFrame { public ID3InterpretedByFrame(string text) : base(FrameTypes.InterpretedBy, text) { } }
	public class ID3LanguagesFrame : ID3TextFrame { public ID3LanguagesFrame(string text) : base(FrameTypes.LanguagesFrame, text) { } }
	public class ID3LyricistFrame : ID3TextFrame { public ID3LyricistFrame(string text) : base(FrameTypes.LyricistFrame, text) { } }
	public class ID3MediaTypeFrame : ID3TextFrame { public ID3MediaTypeFrame(string text) : base(FrameTypes.MediaTypeFrame, text) { } }
	public class ID3OriginalAlbumFrame : ID3TextFrame { public ID3OriginalAlbumFrame(string text) : base(FrameTypes.OriginalAlbumFrame, text) { } }
	public class ID3OriginalArtistFrame : ID3TextFrame { public ID3OriginalArtistFrame(string text) : base(FrameTypes.OriginalArtistFrame, text) { } }
	public class ID3OriginalFileNameFrame : ID3TextFrame { public ID3OriginalFileNameFrame(string text) : base(FrameTypes.OriginalFileNameFrame, text) { } }
	public class ID3OriginalLyricistFrame : ID3TextFrame { public ID3OriginalLyricistFrame(string text) : base(FrameTypes.OriginalLyricistFrame, text) { } }
	public class ID3OriginalYearFrame : ID3TextFrame { public ID3OriginalYearFrame(string text) : base(FrameTypes.OriginalYearFrame, text) { } }
	public class ID3RecordingDatesFrame : ID3TextFrame { public ID3RecordingDatesFrame(string text) : base(FrameTypes.RecordingDatesFrame, text) { } }
	public class ID3SubtitleFrame : ID3TextFrame { public ID3SubtitleFrame(string text) : base(FrameTypes.SubtitleFrame, text) { } }
	public class ID3TrackNumFrame : ID3TextFrame { public ID3TrackNumFrame(byte value) : base(FrameTypes.TrackNumFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3YearFrame : ID3TextFrame { public ID3YearFrame(short value) : base(FrameTypes.Recordingyear, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3BeatsPerMinuteFrame : ID3TextFrame { public ID3BeatsPerMinuteFrame(long value) : base(FrameTypes.BeatsPerMinuteFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3DurationMillisecondsFrame : ID3TextFrame { public ID3DurationMillisecondsFrame(long value) : base(FrameTypes.DurationMillisecondsFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3PartOfSetFrame : ID3TextFrame { public ID3PartOfSetFrame(byte value) : base(FrameTypes.PartOfSetFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3PlaylistDelayMillisecondsFrame : ID3TextFrame { public ID3PlaylistDelayMillisecondsFrame(long value) : base(FrameTypes.PlaylistDelayMillisecondsFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3SizeBytesFrame : ID3TextFrame { public ID3SizeBytesFrame(long value) : base(FrameTypes.SizeBytesFrame, value.ToString(CultureInfo.InvariantCulture)) { } }
	public class ID3CommercialInformationWebAddressFrame : ID3URLFrame { public ID3CommercialInformationWebAddressFrame(string url) : base(FrameTypes.CommercialInformationWebAddressFrame, url) { } }
	public class ID3CopyrightInformationWebAddressFrame : ID3URLFrame { public ID3CopyrightInformationWebAddressFrame(string url) : base(FrameTypes.CopyrightInformationWebAddressFrame, url) { } }
	public class ID3OfficialAudioFileWebAddressFrame : ID3URLFrame { public ID3OfficialAudioFileWebAddressFrame(string url) : base(FrameTypes.OfficialAudioFileWebAddressFrame, url) { } }
	public class ID3OfficialArtistWebAddressFrame : ID3URLFrame { public ID3OfficialArtistWebAddressFrame(string url) : base(FrameTypes.OfficialArtistWebAddressFrame, url) { } }
	public class ID3OfficialInternetRadioStationWebAddressFrame : ID3URLFrame { public ID3OfficialInternetRadioStationWebAddressFrame(string url) : base(FrameTypes.OfficialInternetRadioStationWebAddressFrame, url) { } }
	public class ID3PaymentWebAddressFrame : ID3URLFrame { public ID3PaymentWebAddressFrame(string url) : base(FrameTypes.PaymentWebAddressFrame, url) { } }
	public class ID3PublisherWebAddressFrame : ID3URLFrame { public ID3PublisherWebAddressFrame(string url) : base(FrameTypes.PublisherWebAddressFrame, url) { } }

	/// <summary>Stored as the ID3v2.3 TIME frame (HHMM).</summary>
	public class ID3DurationHoursMinutesFrame : ID3TextFrame
	{
		/// <summary>
		/// Only the Hours and Minutes components are used: 1 day 2 hours 5 minutes gives 0205, and
		/// seconds are lost.
		/// </summary>
		public ID3DurationHoursMinutesFrame(TimeSpan value) : base(FrameTypes.DurationHoursMinutesFrame, value.Hours.ToString("00") + value.Minutes.ToString("00")) { }
	}

	/// <summary>Several composers in one TCOM frame.</summary>
	public class ID3ComposersFrame : ID3TextFrame
	{
		/// <summary>
		/// Text stays null until Render joins Composers again. A TCOM frame read as a/b gives two
		/// entries.
		/// </summary>
		public ID3ComposersFrame(params string[] composers) : base(FrameTypes.ComposersFrame, null) { Composers = new List<string>(composers); }
		public List<string> Composers { get; private set; }
		internal override Frame Render()
		{
			Text = string.Join("/", Composers);
			return base.Render();
		}
		public override string ToString() { return string.Join("/", Composers); }
	}

	public class ID3UserDefinedWebAddressFrame : ID3URLFrame
	{
		public ID3UserDefinedWebAddressFrame(string url, string description) : base(FrameTypes.UserDefinedWebAddressFrame, url) { Description = description; }
		public string Description { get; set; }
		internal override Frame Render()
		{
			UserUrlLinkFrame frame = new UserUrlLinkFrame(Description);
			frame.Text = new[] { URL };
			return frame;
		}
	}

	public class ID3CommentsFrame : ID3Frame
	{
		public ID3CommentsFrame(string comments, string description, TextEncodingTypes encoding) : base(FrameTypes.CommentsFrame)
		{
			Comments = comments;
			Description = description;
		}
		public string Comments { get; set; }
		public string Description { get; set; }
		internal override Frame Render()
		{
			// Comments are always written with language eng in UTF-16, whatever encoding was
			// passed in. The language read from the file is not kept.
			CommentsFrame frame = new CommentsFrame(Description, "eng", StringType.UTF16);
			frame.Text = Comments;
			return frame;
		}
		public override string ToString() { return Comments; }
	}

	public class ID3UnsynchedLyricsFrame : ID3Frame
	{
		public ID3UnsynchedLyricsFrame(string lyrics) : base(FrameTypes.UnsynchedLyricsFrame) { Lyrics = lyrics; }
		public string Lyrics { get; set; }
		internal override Frame Render()
		{
			UnsynchronisedLyricsFrame frame = new UnsynchronisedLyricsFrame(string.Empty, "eng", StringType.UTF16);
			frame.Text = Lyrics;
			return frame;
		}
		public override string ToString() { return Lyrics; }
	}

	public class ID3TermsOfUseFrame : ID3Frame
	{
		public ID3TermsOfUseFrame(string terms) : base(FrameTypes.TermsOfUseFrame) { Terms = terms; }
		public string Terms { get; set; }
		internal override Frame Render()
		{
			TermsOfUseFrame frame = new TermsOfUseFrame("eng", StringType.UTF16);
			frame.Text = Terms;
			return frame;
		}
		public override string ToString() { return Terms; }
	}

	public class ID3UserDefinedTextFrame : ID3Frame
	{
		public ID3UserDefinedTextFrame(TextEncodingTypes encoding) : base(FrameTypes.UserDefinedTextFrame) { }
		public string Description { get; set; }
		public string UserDefinedText { get; set; }
		internal override Frame Render()
		{
			UserTextInformationFrame frame = new UserTextInformationFrame(Description, StringType.UTF16);
			frame.Text = new[] { UserDefinedText };
			return frame;
		}
		public override string ToString() { return UserDefinedText; }
	}

	public class InvolvedPerson
	{
		public InvolvedPerson(string name, string involvement) { Name = name; Involvement = involvement; }
		public string Name { get; set; }
		public string Involvement { get; set; }
	}

	/// <summary>Stored as the involvement/name pair that TagLib keeps as TIPL (IPLS in ID3v2.3).</summary>
	public class ID3InvolvedPeopleListFrame : ID3Frame
	{
		public ID3InvolvedPeopleListFrame(InvolvedPerson person) : base(FrameTypes.InvolvedPeopleListFrame)
		{
			InvolvedPersonList = new List<InvolvedPerson> { person };
		}
		public List<InvolvedPerson> InvolvedPersonList { get; private set; }
		internal override Frame Render()
		{
			TextInformationFrame frame = new TextInformationFrame(ByteVector.FromString("TIPL", StringType.Latin1));
			List<string> text = new List<string>();
			foreach (InvolvedPerson person in InvolvedPersonList) {
				text.Add(person.Involvement);
				text.Add(person.Name);
			}
			frame.Text = text.ToArray();
			return frame;
		}
		public override string ToString() { return string.Join("/", InvolvedPersonList.ConvertAll(p => p.Name)); }
	}
}
