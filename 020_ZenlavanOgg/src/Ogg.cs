/*
 * Defines shared names for Ogg handling: which codec a stream carries, which Speex band it uses,
 * and a fixed set of genre names. No code runs here. The two enums give callers typed choices, and
 * the genre class gives ready-made text for a genre field. Each SpeexBand member stores its sample
 * rate in hertz as its underlying value, so casting it to int gives a usable rate with no lookup.
 * The genre values are compile-time string constants, so their text is copied into every assembly
 * that reads them.
 */
namespace Zenlavan.Ogg
{
	/// <summary>
	/// No member sets an explicit value, so Vorbis is 0, FLAC is 1 and Speex is 2. Inserting or
	/// reordering a member shifts these numbers and changes the meaning of any integer that was
	/// stored or compared in place of the enum.
	/// </summary>
	public enum OggCodec
	{
		Vorbis,
		FLAC,
		Speex
	}
	
	/// <summary>
	/// Each member's underlying value is the sampling rate in hertz for that Speex mode; for
	/// example, (int)SpeexBand.WideBand gives 16000. No member is 0, so default(SpeexBand) or an
	/// unassigned field holds a value that matches none of the names.
	/// </summary>
	public enum SpeexBand
	{
		/// <summary>
		/// Speex narrowband mode samples at 8 kHz, the rate of telephone-quality speech.
		/// </summary>
		NarrowBand = 8000,
		/// <summary>
		/// Wideband doubles the narrowband rate, giving 16000 samples per second.
		/// </summary>
		WideBand = 16000,
		/// <summary>
		/// Ultra-wideband runs at 32 kHz, four times the narrowband rate, so it is the largest
		/// value in this enum.
		/// </summary>
		UltraWideband = 32000
	}

	/// <summary>
	/// Holds display text rather than numeric codes. Each constant's value is the exact string a
	/// tag would carry, and the member name is only the C# identifier for it. Because these are
	/// const fields, changing a value has no effect in another assembly until that assembly is
	/// rebuilt.
	/// </summary>
	public static class Genre
	{
		public const string Blues              = "Blues";
		public const string ClassicRock        = "Classic Rock";
		public const string Country            = "Country";
		public const string Dance              = "Dance";
		public const string Disco              = "Disco";
		public const string Funk               = "Funk";
		public const string Grunge             = "Grunge";
		public const string HipHop             = "Hip-Hop";
		public const string Jazz               = "Jazz";
		public const string Metal              = "Metal";
		public const string NewAge             = "New Age";
		public const string Oldies             = "Oldies";
		public const string Other              = "Other";
		public const string Pop                = "Pop";
		/// <summary>
		/// Some values contain punctuation such as '&amp;', '+' and '/', which is kept exactly as
		/// written, so an exact string comparison against tag text must match these characters too.
		/// </summary>
		public const string RnB                = "R&B";
		public const string Rap                = "Rap";
		public const string Reggae             = "Reggae";
		public const string Rock               = "Rock";
		public const string Techno             = "Techno";
		public const string Industrial         = "Industrial";
		public const string Alternative        = "Alternative";
		public const string Ska                = "Ska";
		public const string DeathMetal         = "Death Metal";
		public const string Pranks             = "Pranks";
		public const string Soundtrack         = "Soundtrack";
		public const string EuroTechno         = "Euro-Techno";
		public const string Ambient            = "Ambient";
		public const string TripHop            = "Trip-Hop";
		public const string Vocal              = "Vocal";
		public const string JazzFunk           = "Jazz+Funk";
		public const string Fusion             = "Fusion";
		public const string Trance             = "Trance";
		public const string Classical          = "Classical";
		public const string Instrumental       = "Instrumental";
		public const string Acid               = "Acid";
		public const string House              = "House";
		public const string Game               = "Game";
		public const string SoundClip          = "Sound Clip";
		public const string Gospel             = "Gospel";
		public const string Noise              = "Noise";
		/// <summary>
		/// The text here is one word with no space or hyphen, unlike the spaced forms used by most
		/// other rock entries.
		/// </summary>
		public const string AlternRock         = "AlternRock";
		public const string Bass               = "Bass";
		public const string Soul               = "Soul";
		public const string Punk               = "Punk";
		public const string Space              = "Space";
		public const string Meditative         = "Meditative";
		public const string InstrumentalPop    = "Instrumental Pop";
		public const string InstrumentalRock   = "Instrumental Rock";
		public const string Ethnic             = "Ethnic";
		public const string Gothic             = "Gothic";
		public const string Darkwave           = "Darkwave";
		public const string TechnoIndustrial   = "Techno-Industrial";
		public const string Electronic         = "Electronic";
		public const string PopFolk            = "Pop-Folk";
		public const string Eurodance          = "Eurodance";
		public const string Dream              = "Dream";
		public const string SouthernRock       = "Southern Rock";
		public const string Comedy             = "Comedy";
		public const string Cult               = "Cult";
		public const string Gangsta            = "Gangsta";
		public const string Top40              = "Top 40";
		public const string ChristianRap       = "Christian Rap";
		public const string PopFunk            = "Pop/Funk";
		public const string Jungle             = "Jungle";
		public const string NativeAmerican     = "Native American";
		public const string Cabaret            = "Cabaret";
		public const string NewWave            = "New Wave";
		public const string Psychadelic        = "Psychadelic";
		public const string Rave               = "Rave";
		public const string Showtunes          = "Showtunes";
		public const string Trailer            = "Trailer";
		public const string LoFi               = "Lo-Fi";
		public const string Tribal             = "Tribal";
		public const string AcidPunk           = "Acid Punk";
		public const string AcidJazz           = "AcidJazz";
		public const string Polka              = "Polka";
		public const string Retro              = "Retro";
		public const string Musical            = "Musical";
		public const string RockRoll           = "Rock & Roll";
		public const string HardRock           = "Hard Rock";
		public const string Folk               = "Folk";
		public const string FolkRock           = "Folk-Rock";
		public const string NationalFolk       = "National Folk";
		public const string Swing              = "Swing";
		public const string FastFusion         = "Fast Fusion";
		public const string Bebob              = "Bebob";
		public const string Latin              = "Latin";
		public const string Revival            = "Revival";
		public const string Celtic             = "Celtic";
		public const string Bluegrass          = "Bluegrass";
		public const string Avantgarde         = "Avantgarde";
		public const string GothicRock         = "Gothic Rock";
		public const string ProgressiveRock    = "Progressive Rock";
		public const string PsychedelicRock    = "Psychedelic Rock";
		public const string SymphonicRock      = "Symphonic Rock";
		public const string SlowRock           = "Slow Rock";
		public const string BigBand            = "Big Band";
		public const string Chorus             = "Chorus";
		public const string EasyListening      = "Easy Listening";
		public const string Acoustic           = "Acoustic";
		public const string Humour             = "Humour";
		public const string Speech             = "Speech";
		public const string Chanson            = "Chanson";
		public const string Opera              = "Opera";
		public const string ChamberMusic       = "Chamber Music";
		public const string Sonata             = "Sonata";
		public const string Symphony           = "Symphony";
		public const string BootyBass          = "Booty Bass";
		public const string Primus             = "Primus";
		public const string PornGroove         = "Porn Groove";
		public const string Satire             = "Satire";
		public const string SlowJam            = "Slow Jam";
		public const string Club               = "Club";
		public const string Tango              = "Tango";
		public const string Samba              = "Samba";
		public const string Folklore           = "Folklore";
		public const string Ballad             = "Ballad";
		public const string PowerBallad        = "Power Ballad";
		/// <summary>
		/// The stored text is "Rhythmic Soul" whatever the identifier spells, so callers that write
		/// or compare tags get that exact value.
		/// </summary>
		public const string RhytmicSoul        = "Rhythmic Soul";
		public const string Freestyle          = "Freestyle";
		public const string Duet               = "Duet";
		public const string PunkRock           = "Punk Rock";
		public const string DrumSolo           = "Drum Solo";
		/// <summary>
		/// The identifier and its text differ: code that writes this constant into a tag gets "A
		/// capella", with a space and a lowercase c, not the identifier's spelling.
		/// </summary>
		public const string Acapella           = "A capella";
		public const string EuroHouse          = "Euro-House";
		public const string DanceHall          = "Dance Hall";
	}
}
