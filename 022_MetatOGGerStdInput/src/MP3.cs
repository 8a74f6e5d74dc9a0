/*
 * Reads the tag of an MP3 file through UltraID3Lib into trimmed string fields and a sorted list of
 * other tags, and writes them back to the file. The constructor walks the tag's frames once. The
 * first frame of each standard type fills its field through ReadField. TXXX frames, later frames
 * of a filled type, and other types named in frameKeys go to OtherTags through AddOtherTag.
 * Callers edit the fields and the tags list, which are the shared state between construction and
 * SaveTag. SaveTag removes the frame types it manages from the same id3 object, rebuilds them from
 * the fields and then from OtherTags, and only then calls id3.Write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HundredMilesSoftware.UltraID3Lib;
using MetatOGGer.Plugins;

namespace MetatOGGer.StdInput
{
    /// <summary>
    /// The attribute pairs the label "MP3 (*.mp3)" with the .mp3 extension, the same extension the
    /// Extension property returns.
    /// </summary>
    [InputFile("MP3 (*.mp3)", ".mp3")]
    class MP3 : IMetatoggerPlugin
    {
        /// <summary>
        /// The one UltraID3 object behind this instance. The constructor reads into it,
        /// OutputFileName's setter reads a new path into it, and the stream properties query its
        /// first MPEG frame. SaveTag edits its frame list and writes it, so every member here
        /// assumes the constructor's Read call succeeded.
        /// </summary>
        UltraID3 id3;

        /// <summary>
        /// Other-tag name of each frame type SaveTag writes from OtherTags.
        /// </summary>
        static readonly Dictionary<FrameTypes, string> frameKeys = new Dictionary<FrameTypes, string> {
            { FrameTypes.ArtistFrame, "ARTIST" }, { FrameTypes.TitleFrame, "TITLE" }, { FrameTypes.AlbumFrame, "ALBUM" },
            { FrameTypes.TrackNumFrame, "TRACK" }, { FrameTypes.Recordingyear, "DATE" }, { FrameTypes.CopyrightMessageFrame, "COPYRIGHT" },
            { FrameTypes.TermsOfUseFrame, "LICENSE" }, { FrameTypes.GenreFrame, "GENRE" }, { FrameTypes.ISRCFrame, "ISRC" },
            { FrameTypes.CommentsFrame, "COMMENT" }, { FrameTypes.PublisherFrame, "ORGANIZATION" }, { FrameTypes.BandFrame, "BAND" },
            { FrameTypes.BeatsPerMinuteFrame, "BEATS_PER_MINUTE" }, { FrameTypes.ComposersFrame, "COMPOSERS" },
            { FrameTypes.ConductorFrame, "CONDUCTOR" }, { FrameTypes.ContentGroupDescriptionFrame, "CONTENT_GROUP_DESCRIPTION" },
            { FrameTypes.CopyrightInformationWebAddressFrame, "COPYRIGHT_INFORMATION_WEB_ADDRESS" },
            { FrameTypes.DurationHoursMinutesFrame, "DURATION_HOURS_MINUTES" }, { FrameTypes.DurationMillisecondsFrame, "DURATION_MILLISECONDS" },
            { FrameTypes.EncodedByFrame, "ENCODED_BY" }, { FrameTypes.EncoderSettingsFrame, "ENCODER_SETTINGS" },
            { FrameTypes.FileOwnerFrame, "FILE_OWNER" }, { FrameTypes.FileTypeFrame, "FILE_TYPE" }, { FrameTypes.InitialKeyFrame, "INITIAL_KEY" },
            { FrameTypes.InternetRadioStationNameFrame, "INTERNET_RADIO_STATION_NAME" },
            { FrameTypes.InternetRadioStationOwnerFrame, "INTERNET_RADIO_STATION_OWNER" }, { FrameTypes.InterpretedBy, "INTERPRETED_BY" },
            { FrameTypes.InvolvedPeopleListFrame, "INVOLVED_PEOPLE_LIST" }, { FrameTypes.LanguagesFrame, "LANGUAGES" },
            { FrameTypes.LyricistFrame, "LYRICIST" }, { FrameTypes.MediaTypeFrame, "MEDIA_TYPE" },
            { FrameTypes.OfficialAudioFileWebAddressFrame, "OFFICIAL_AUDIO_FILE_WEB_ADDRESS" },
            { FrameTypes.OfficialInternetRadioStationWebAddressFrame, "OFFICIAL_INTERNET_RADIO_STATION_WEB_ADDRESS" },
            { FrameTypes.OriginalAlbumFrame, "ORIGINAL_ALBUM" }, { FrameTypes.OriginalArtistFrame, "ORIGINAL_ARTIST" },
            { FrameTypes.OriginalFileNameFrame, "ORIGINAL_FILENAME" }, { FrameTypes.OriginalLyricistFrame, "ORIGINAL_LYRICIST" },
            { FrameTypes.OriginalYearFrame, "ORIGINAL_YEAR" }, { FrameTypes.PartOfSetFrame, "PART_OF_SET" },
            { FrameTypes.PaymentWebAddressFrame, "PAYMENT_WEB_ADDRESS" }, { FrameTypes.PlaylistDelayMillisecondsFrame, "PLAYLIST_DELAY_MILLISECONDS" },
            { FrameTypes.PublisherWebAddressFrame, "PUBLISHER_WEB_ADDRESS" }, { FrameTypes.RecordingDatesFrame, "RECORDING_DATES" },
            { FrameTypes.SizeBytesFrame, "SIZE_BYTES" }, { FrameTypes.SubtitleFrame, "SUBTITLE" },
            { FrameTypes.CommercialInformationWebAddressFrame, "COMMERCIAL_INFORMATION_WEB_ADDRESS" },
            { FrameTypes.OfficialArtistWebAddressFrame, "OFFICIAL_ARTIST_WEB_ADDRESS" }, { FrameTypes.UnsynchedLyricsFrame, "UNSYNCED_LYRICS" },
            { FrameTypes.UserDefinedWebAddressFrame, "USER_DEFINED_WEB_ADDRESS" }
        };

        /// <summary>
        /// Read a MP3 file: the first frame of each standard field fills that field, every other
        /// frame SaveTag knows goes to OtherTags (TXXX under its description).
        /// </summary>
        /// <param name="path">The path of the file to read.</param>
        public MP3(string path)
        {
            // Read must run before the loop below, because the loop enumerates the frames Read
            // loaded from path. If Read throws, the exception leaves the constructor and no
            // instance is made.
            id3 = new UltraID3();
            id3.Read(path);
            // tags must exist before the loop, since AddOtherTag adds to it. Being a SortedList,
            // it hands keys to OtherTags and SaveTag in sorted order.
            tags = new SortedList<string, List<string>>();
            // Frames are taken in the library's list order, so when two frames share a type the
            // first fills the field and the rest land in OtherTags. For example, frames "A" and
            // "B" of the artist type give Artist "A" and OtherTags ARTIST ["B"]. Frames whose type
            // is unset or missing from frameKeys go to neither place. SaveTag removes only the
            // types it lists, so such frames stay in id3's list.
            foreach (ID3Frame frame in id3.ID3v23Tag.Frames) {
                // TXXX frames are recognised by cast before any frameKeys lookup and keep their
                // own description as the key. AddOtherTag upper-cases it, so a TXXX described
                // "Mood" is listed as MOOD. This is how a value SaveTag wrote as a TXXX described
                // ARTIST comes back under ARTIST.
                ID3UserDefinedTextFrame user = frame as ID3UserDefinedTextFrame;
                string key;
                // Because of && short-circuiting, ReadField runs only for a mapped type. The frame
                // then goes to OtherTags only when ReadField returns false. That happens for a key
                // with no field, such as BAND, or for a field an earlier frame already filled. The
                // same frame.ToString() text is used in both places.
                if (user != null)
                    AddOtherTag(user.Description, user.UserDefinedText);
                else if (frame.FrameType.HasValue && frameKeys.TryGetValue(frame.FrameType.Value, out key) && !ReadField(key, frame.ToString()))
                    AddOtherTag(key, frame.ToString());
            }
        }

        /// <summary>
        /// Fills the field of that key if it is still empty; false if there is no such field or it is filled.
        /// </summary>
        bool ReadField(string key, string text)
        {
            // Each case tests the backing field rather than the property. A null backing field is
            // the mark for "not read yet", and the assignment goes through the property so the
            // stored text is trimmed. Only the keys listed here count as fields.
            switch (key) {
                case "ARTIST": if (artist != null) return false; Artist = text; return true;
                case "TITLE": if (title != null) return false; Title = text; return true;
                case "ALBUM": if (album != null) return false; Album = text; return true;
                // The frame's text is stored as given, with no parsing. SaveTag is where TRACK
                // text must reduce to a byte.
                case "TRACK": if (tracknumber != null) return false; TrackNumber = text; return true;
                case "DATE": if (date != null) return false; Date = text; return true;
                case "COPYRIGHT": if (copyright != null) return false; Copyright = text; return true;
                case "LICENSE": if (license != null) return false; License = text; return true;
                case "GENRE": if (genre != null) return false; Genre = text; return true;
                case "ISRC": if (isrc != null) return false; ISRC = text; return true;
                case "COMMENT": if (comment != null) return false; Comment = text; return true;
                case "ORGANIZATION": if (organization != null) return false; Organization = text; return true;
                // Any other mapped key, such as BAND or SUBTITLE, returns false, which makes the
                // constructor store the value in OtherTags.
                default: return false;
            }
        }

        /// <summary>
        /// The getter reports id3's file name. The setter reads the file at the new path into id3
        /// but leaves this object's fields and tags list as they are. The next SaveTag applies
        /// those fields and tags to id3's frames and writes through the same id3 object.
        /// </summary>
        public string OutputFileName
        {
            get { return id3.FileName; }
            set { id3.Read(value); }
        }

        /// <summary>
        /// Backing field of Artist. null means no value, so SaveTag writes no artist frame. An
        /// empty string still makes SaveTag write an artist frame with empty text.
        /// </summary>
        string artist;
        /// <summary>
        /// Like every string property here, the setter trims surrounding white space and passes
        /// null through unchanged, so "  Song " is stored as "Song". ReadField relies on null
        /// surviving as the "not read yet" mark.
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value != null ? value.Trim() : value; }
        }

        string title;
        public string Version
        {
            get { return version; }
            set { version = value != null ? value.Trim() : value; }
        }

        string version;
        public string Album
        {
            get { return album; }
            set { album = value != null ? value.Trim() : value; }
        }

        string album;
        /// <summary>
        /// Any text is accepted and stored here. When read from a file it holds the frame's text,
        /// and it is parsed only when SaveTag builds the track frame.
        /// </summary>
        public string TrackNumber
        {
            get { return tracknumber; }
            set { tracknumber = value != null ? value.Trim() : value; }
        }

        string tracknumber;
        public string Artist
        {
            get { return artist; }
            set { artist = value != null ? value.Trim() : value; }
        }

        public string Performer
        {
            get { return performer; }
            set { performer = value != null ? value.Trim() : value; }
        }

        string performer;
        public string Copyright
        {
            get { return copyright; }
            set { copyright = value != null ? value.Trim() : value; }
        }

        string copyright;
        public string License
        {
            get { return license; }
            set { license = value != null ? value.Trim() : value; }
        }

        string license;
        public string Organization
        {
            get { return organization; }
            set { organization = value != null ? value.Trim() : value; }
        }

        string organization;
        public string Description
        {
            get { return description; }
            set { description = value != null ? value.Trim() : value; }
        }

        string description;
        public string Genre
        {
            get { return genre; }
            set { genre = value != null ? value.Trim() : value; }
        }

        string genre;
        public string Date
        {
            get { return date; }
            set { date = value != null ? value.Trim() : value; }
        }

        string date;
        public string Location
        {
            get { return location; }
            set { location = value != null ? value.Trim() : value; }
        }

        string location;
        public string Contact
        {
            get { return contact; }
            set { contact = value != null ? value.Trim() : value; }
        }

        string contact;
        public string ISRC
        {
            get { return isrc; }
            set { isrc = value != null ? value.Trim() : value; }
        }

        string isrc;
        public string Comment
        {
            get { return comment; }
            set { comment = value != null ? value.Trim() : value; }
        }

        string comment;

        /// <summary>
        /// Maps an upper-cased tag name to the distinct trimmed texts for it, in the order they
        /// were first added. Only AddOtherTag and ClearAllOtherTag change it, and SaveTag replays
        /// it into frames.
        /// </summary>
        SortedList<string, List<string>> tags;
        public SortedList<string, List<string>> OtherTags
        {
            get
            {
                // The copy is shallow. A caller can add or remove keys on it without touching
                // tags. Each List<string> in it, though, is the same object held in tags, so
                // editing one of those lists changes what SaveTag writes.
                return new SortedList<string,List<string>>(tags);
            }
        }

        public string Codec
        {
            get { return "MP3"; }
        }

        public string Extension
        {
            // Matches the extension given in the InputFile attribute on the class.
            get { return ".mp3"; }
        }

        public string CodecVersion
        {
            get { return null; }
        }

        public string ChannelsMode
        {
            get {
                // Describes only the first MPEG frame the library found, returned as the name of
                // its Mode value.
                return id3.FirstMPEGFrameInfo.Mode.ToString();
            }
        }

        public double Duration
        {
            get {
                // Converts the TimeSpan to seconds with the fraction kept, so 3 minutes 25.5
                // seconds gives 205.5.
                return id3.FirstMPEGFrameInfo.Duration.TotalSeconds;
            }
        }

        public int BitrateNominal
        {
            get {
                // Scaled by 1000, so a reported 128 becomes 128000. Like the other stream
                // properties, it looks only at the first MPEG frame.
                return id3.FirstMPEGFrameInfo.Bitrate * 1000;
            }
        }

        public int SampleRate
        {
            get {
                // The first MPEG frame's Frequency, passed through unscaled.
                return id3.FirstMPEGFrameInfo.Frequency;
            }
        }

        public byte BitsPerSample
        {
            get
            {
                // Always 0 for this format; no bits-per-sample value is taken from the stream.
                return 0;
            }
        }

        public void ClearAllOtherTag()
        {
            // Only the in-memory list is cleared; the standard fields are untouched. The file
            // changes at the next SaveTag, which removes the frame types in frameKeys and TXXX
            // frames and then has nothing in OtherTags to write back.
            tags.Clear();
        }

        /// <summary>
        /// Frames are rebuilt in two passes over the same frame list: first from each standard
        /// field, then from OtherTags. A field's frame is therefore already present when OtherTags
        /// values of that type are replayed, and those values fall back to TXXX. Nothing reaches
        /// the disk until id3.Write at the end. An exception part way leaves the file as it was,
        /// but id3's in-memory list is then partly rebuilt.
        /// </summary>
        public void SaveTag()
        {
            //TPE1
            id3.ID3v23Tag.Frames.Remove(FrameTypes.ArtistFrame);
            // Removing before adding means this field contributes at most the one frame built
            // here. When Artist is null the type stays absent, so the first ARTIST value in
            // OtherTags can take its place in the second pass.
            if(artist != null) {
                ID3ArtistFrame id3artist = new ID3ArtistFrame(artist);
                id3.ID3v23Tag.Frames.Add(id3artist);
            }

            //TIT2
            id3.ID3v23Tag.Frames.Remove(FrameTypes.TitleFrame);
            // Same rule as Artist: null leaves room for a TITLE value from OtherTags, and an empty
            // string still writes a frame.
            if(title != null) {
                ID3TitleFrame id3title = new ID3TitleFrame(title);
                id3.ID3v23Tag.Frames.Add(id3title);
            }

            //TALB
            id3.ID3v23Tag.Frames.Remove(FrameTypes.AlbumFrame);
            // Same rule as Artist: null leaves the album frame to OtherTags, and an empty string
            // still writes a frame.
            if(album != null) {
                ID3AlbumFrame id3album = new ID3AlbumFrame(album);
                id3.ID3v23Tag.Frames.Add(id3album);
            }

            //TRCK
            id3.ID3v23Tag.Frames.Remove(FrameTypes.TrackNumFrame);
            // By this point the artist, title, album and track frames are already removed from
            // id3's list. If the conversion below throws, they stay removed in memory even though
            // nothing is written.
            if(!string.IsNullOrEmpty(tracknumber)) {
                // A cleared field ("") writes no frame, and only the part before any "/" is used,
                // so "3/12" gives 3. Convert.ToByte throws on anything else that isn't a whole
                // number from 0 to 255, such as "256". The throw comes before id3.Write, so the
                // file is left as it was.
                ID3TrackNumFrame id3tracknumber = new ID3TrackNumFrame(Convert.ToByte(tracknumber.Split('/')[0]));
                id3.ID3v23Tag.Frames.Add(id3tracknumber);
            }

            //TYER
            id3.ID3v23Tag.Frames.Remove(FrameTypes.Recordingyear);
            if(!string.IsNullOrEmpty(date)) {
                // A cleared field ("") writes no frame, and a full date such as "2004-05-01" gives
                // its year. Otherwise short.Parse accepts only a plain integer within the short
                // range, so "2004" works but "May 2004" throws and nothing is written.
                ID3YearFrame id3year = new ID3YearFrame(DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fullDate) ? (short)fullDate.Year : short.Parse(date));
                id3.ID3v23Tag.Frames.Add(id3year);
            }

            //TCOP
            id3.ID3v23Tag.Frames.Remove(FrameTypes.CopyrightMessageFrame);
            if(copyright != null) {
                ID3CopyrightMessageFrame id3copyright = new ID3CopyrightMessageFrame(copyright);
                id3.ID3v23Tag.Frames.Add(id3copyright);
            }

            //USER
            id3.ID3v23Tag.Frames.Remove(FrameTypes.TermsOfUseFrame);
            if (license != null) {
                ID3TermsOfUseFrame id3license = new ID3TermsOfUseFrame(license);
                id3.ID3v23Tag.Frames.Add(id3license);
            }

            //TCON
            id3.ID3v23Tag.Frames.Remove(FrameTypes.GenreFrame);
            // The Genre text is passed to the frame unchanged. Only null skips writing it.
            if (genre != null) {
                ID3GenreFrame id3genre = new ID3GenreFrame(genre);
                id3.ID3v23Tag.Frames.Add(id3genre);
            }

            //TSRC
            id3.ID3v23Tag.Frames.Remove(FrameTypes.ISRCFrame);
            // The ISRC text is written as stored, trimmed but not validated, whenever it is not
            // null.
            if (isrc != null) {
                ID3InternationalStandardRecordingCodeFrame id3isrc = new ID3InternationalStandardRecordingCodeFrame(isrc);
                id3.ID3v23Tag.Frames.Add(id3isrc);
            }

            //COMM
            id3.ID3v23Tag.Frames.Remove(FrameTypes.CommentsFrame);
            if (comment != null) {
                // Built with UTF16WithBOM and an empty second argument, the same way the COMMENT
                // case below builds extra comments. On reading, ReadField fills Comment from the
                // first comment frame and the rest go to OtherTags COMMENT.
                ID3CommentsFrame id3comment = new ID3CommentsFrame(comment, string.Empty, TextEncodingTypes.UTF16WithBOM);
                id3.ID3v23Tag.Frames.Add(id3comment);
            }

            //TPUB
            id3.ID3v23Tag.Frames.Remove(FrameTypes.PublisherFrame);
            // Organization maps to the publisher frame, the same pairing frameKeys gives
            // ORGANIZATION, so the value round-trips through ReadField.
            if (organization != null) {
                ID3PublisherFrame id3organization = new ID3PublisherFrame(organization);
                id3.ID3v23Tag.Frames.Add(id3organization);
            }

            // Together with the standard types removed above, this removes every frame type named
            // in frameKeys, plus TXXX, before OtherTags is replayed. The constructor placed every
            // TXXX it read into OtherTags, so those come back from there. A value deleted from
            // OtherTags is therefore not rewritten.
            id3.ID3v23Tag.Frames.Remove(FrameTypes.UserDefinedTextFrame);//TXXX
            id3.ID3v23Tag.Frames.Remove(FrameTypes.CommercialInformationWebAddressFrame);//WCOM
            id3.ID3v23Tag.Frames.Remove(FrameTypes.UnsynchedLyricsFrame);//USLT
            id3.ID3v23Tag.Frames.Remove(FrameTypes.UserDefinedWebAddressFrame);//WXXX
            id3.ID3v23Tag.Frames.Remove(FrameTypes.BandFrame);//TPE
            id3.ID3v23Tag.Frames.Remove(FrameTypes.BeatsPerMinuteFrame);//TBPM
            id3.ID3v23Tag.Frames.Remove(FrameTypes.ComposersFrame);//TCOM
            id3.ID3v23Tag.Frames.Remove(FrameTypes.ConductorFrame);//TPE
            id3.ID3v23Tag.Frames.Remove(FrameTypes.ContentGroupDescriptionFrame);//TIT1
            id3.ID3v23Tag.Frames.Remove(FrameTypes.CopyrightInformationWebAddressFrame);//WCOP
            id3.ID3v23Tag.Frames.Remove(FrameTypes.DurationHoursMinutesFrame);//TIME
            id3.ID3v23Tag.Frames.Remove(FrameTypes.DurationMillisecondsFrame);//TLEN
            id3.ID3v23Tag.Frames.Remove(FrameTypes.EncodedByFrame);//TENC
            id3.ID3v23Tag.Frames.Remove(FrameTypes.EncoderSettingsFrame);//TSSE
            id3.ID3v23Tag.Frames.Remove(FrameTypes.FileOwnerFrame);//TOWN
            id3.ID3v23Tag.Frames.Remove(FrameTypes.FileTypeFrame);//TFLT
            id3.ID3v23Tag.Frames.Remove(FrameTypes.InitialKeyFrame);//TKEY
            id3.ID3v23Tag.Frames.Remove(FrameTypes.InternetRadioStationNameFrame);//TRSN
            id3.ID3v23Tag.Frames.Remove(FrameTypes.InternetRadioStationOwnerFrame);//TRSO
            id3.ID3v23Tag.Frames.Remove(FrameTypes.InterpretedBy);//TPE
            id3.ID3v23Tag.Frames.Remove(FrameTypes.InvolvedPeopleListFrame);//IPLS
            id3.ID3v23Tag.Frames.Remove(FrameTypes.LanguagesFrame);//TLAN
            id3.ID3v23Tag.Frames.Remove(FrameTypes.LyricistFrame);//TEXT
            id3.ID3v23Tag.Frames.Remove(FrameTypes.MediaTypeFrame);//TMED
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OfficialAudioFileWebAddressFrame);//WOAF
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OfficialArtistWebAddressFrame);//WOAR
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OfficialInternetRadioStationWebAddressFrame);//WORS
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OriginalAlbumFrame);//TOAL
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OriginalArtistFrame);//TOPE
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OriginalFileNameFrame);//TOFN
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OriginalLyricistFrame);//TOLY
            id3.ID3v23Tag.Frames.Remove(FrameTypes.OriginalYearFrame);//TORY
            id3.ID3v23Tag.Frames.Remove(FrameTypes.PartOfSetFrame);//TPOS
            id3.ID3v23Tag.Frames.Remove(FrameTypes.PaymentWebAddressFrame);//WPAY
            id3.ID3v23Tag.Frames.Remove(FrameTypes.PlaylistDelayMillisecondsFrame);//TDLY
            id3.ID3v23Tag.Frames.Remove(FrameTypes.PublisherWebAddressFrame);//WPUB
            id3.ID3v23Tag.Frames.Remove(FrameTypes.RecordingDatesFrame);//TRDA
            id3.ID3v23Tag.Frames.Remove(FrameTypes.SizeBytesFrame);//TSIZ
            id3.ID3v23Tag.Frames.Remove(FrameTypes.SubtitleFrame);//TIT3


            // Keys come in sorted order, and each key's values in the order AddOtherTag first saw
            // them. For a single-frame type, the first value of a key becomes the frame and later
            // values go to TXXX.
            foreach (KeyValuePair<string, List<string>> kp in tags) {
                foreach (string str in kp.Value) {
                    switch (kp.Key) {
                        // GetFrame finds an artist frame if the Artist field wrote one above or an
                        // earlier ARTIST value did. In that case the value goes to a TXXX
                        // described ARTIST. For example, Artist "A" plus OtherTags ARTIST ["B"]
                        // saves an artist frame "A" and a TXXX ARTIST "B", and reading back gives
                        // the same split.
                        case "ARTIST": {
                                ID3ArtistFrame frame = (ID3ArtistFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.ArtistFrame);
                                if (frame == null) {
                                    ID3ArtistFrame artist = new ID3ArtistFrame(str);
                                    id3.ID3v23Tag.Frames.Add(artist);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // Same pattern as ARTIST: the first free slot takes the value and later
                        // ones become TXXX frames described TITLE.
                        case "TITLE": {
                                ID3TitleFrame frame = (ID3TitleFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.TitleFrame);
                                if (frame == null) {
                                    ID3TitleFrame title = new ID3TitleFrame(str);
                                    id3.ID3v23Tag.Frames.Add(title);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ALBUM": {
                                ID3AlbumFrame frame = (ID3AlbumFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.AlbumFrame);
                                if (frame == null) {
                                    ID3AlbumFrame album = new ID3AlbumFrame(str);
                                    id3.ID3v23Tag.Frames.Add(album);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // The existing-frame test comes first, so a second value goes to TXXX even
                        // if it is not a number. With no frame yet, the value must parse as a
                        // whole byte: "7" becomes a frame, but "3/12" or "300" fails TryParse and
                        // is written nowhere.
                        case "TRACK": {
                                ID3TrackNumFrame frame = (ID3TrackNumFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.TrackNumFrame);
                                byte result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (byte.TryParse(str, out result)) {
                                    ID3TrackNumFrame track = new ID3TrackNumFrame(result);
                                    id3.ID3v23Tag.Frames.Add(track);
                                }
                                break;
                            }
                        // Here short.TryParse takes only a plain integer. "1999" writes a year
                        // frame, while "1999-05-01" is dropped, unlike the Date field, which also
                        // accepts a yyyy-MM-dd date.
                        case "DATE": {
                                ID3YearFrame frame = (ID3YearFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.Recordingyear);
                                short result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (short.TryParse(str, out result)) {
                                    ID3YearFrame date = new ID3YearFrame(result);
                                    id3.ID3v23Tag.Frames.Add(date);
                                }
                                break;
                            }
                        case "COPYRIGHT": {
                                ID3CopyrightMessageFrame frame = (ID3CopyrightMessageFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.CopyrightMessageFrame);
                                if (frame == null) {
                                    ID3CopyrightMessageFrame copy = new ID3CopyrightMessageFrame(str);
                                    id3.ID3v23Tag.Frames.Add(copy);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "LICENSE": {
                                ID3TermsOfUseFrame frame = (ID3TermsOfUseFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.TermsOfUseFrame);
                                if (frame == null) {
                                    ID3TermsOfUseFrame license = new ID3TermsOfUseFrame(str);
                                    id3.ID3v23Tag.Frames.Add(license);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // Same pattern as ARTIST. The genre text goes to the frame unchanged when
                        // the Genre field left the slot free.
                        case "GENRE": {
                                ID3GenreFrame frame = (ID3GenreFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.GenreFrame);
                                if (frame == null) {
                                    ID3GenreFrame genre = new ID3GenreFrame(str);
                                    id3.ID3v23Tag.Frames.Add(genre);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ISRC": {
                                ID3InternationalStandardRecordingCodeFrame frame = (ID3InternationalStandardRecordingCodeFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.ISRCFrame);
                                if (frame == null) {
                                    ID3InternationalStandardRecordingCodeFrame isrc = new ID3InternationalStandardRecordingCodeFrame(str);
                                    id3.ID3v23Tag.Frames.Add(isrc);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORGANIZATION": {
                                ID3PublisherFrame frame = (ID3PublisherFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.PublisherFrame);
                                if (frame == null) {
                                    ID3PublisherFrame organization = new ID3PublisherFrame(str);
                                    id3.ID3v23Tag.Frames.Add(organization);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // BAND has no standard field, so nothing written above competes with it.
                        // Its first value becomes the frame and any further values become TXXX
                        // described BAND.
                        case "BAND": {
                                ID3BandFrame frame = (ID3BandFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.BandFrame);
                                if (frame == null) {
                                    ID3BandFrame band = new ID3BandFrame(str);
                                    id3.ID3v23Tag.Frames.Add(band);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // Any text long.TryParse accepts is written: "120" gives a frame, while
                        // "120.5" or "fast" is dropped without a TXXX.
                        case "BEATS_PER_MINUTE": {
                                ID3BeatsPerMinuteFrame frame = (ID3BeatsPerMinuteFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.BeatsPerMinuteFrame);
                                long result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (long.TryParse(str, out result)) {
                                    ID3BeatsPerMinuteFrame bpm = new ID3BeatsPerMinuteFrame(result);
                                    id3.ID3v23Tag.Frames.Add(bpm);
                                }
                                break;
                            }
                        // COMPOSERS never falls back to TXXX. Each further value is appended to
                        // the Composers list of the one frame, so ["X", "Y"] saves as a single
                        // frame holding both.
                        case "COMPOSERS": {
                                ID3ComposersFrame frame = (ID3ComposersFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.ComposersFrame);
                                if (frame != null) {
                                    frame.Composers.Add(str);
                                }
                                else {
                                    ID3ComposersFrame composers = new ID3ComposersFrame(str);
                                    id3.ID3v23Tag.Frames.Add(composers);
                                }
                                break;
                            }
                        case "CONDUCTOR": {
                                ID3ConductorFrame frame = (ID3ConductorFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.ConductorFrame);
                                if (frame == null) {
                                    ID3ConductorFrame conducttor = new ID3ConductorFrame(str);
                                    id3.ID3v23Tag.Frames.Add(conducttor);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "CONTENT_GROUP_DESCRIPTION": {
                                ID3ContentGroupDescriptionFrame frame = (ID3ContentGroupDescriptionFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.ContentGroupDescriptionFrame);
                                if (frame == null) {
                                    ID3ContentGroupDescriptionFrame contentgroup = new ID3ContentGroupDescriptionFrame(str);
                                    id3.ID3v23Tag.Frames.Add(contentgroup);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "COPYRIGHT_INFORMATION_WEB_ADDRESS": {
                                ID3CopyrightInformationWebAddressFrame frame = (ID3CopyrightInformationWebAddressFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.CopyrightInformationWebAddressFrame);
                                if (frame == null) {
                                    ID3CopyrightInformationWebAddressFrame copyweb = new ID3CopyrightInformationWebAddressFrame(str);
                                    id3.ID3v23Tag.Frames.Add(copyweb);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "DURATION_HOURS_MINUTES": {
                                // TimeSpan.TryParse follows the current culture. "1:30" parses as
                                // one hour thirty minutes and writes a frame, while text it cannot
                                // parse is dropped.
                                ID3DurationHoursMinutesFrame frame = (ID3DurationHoursMinutesFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.DurationHoursMinutesFrame);
                                TimeSpan result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (TimeSpan.TryParse(str, out result)) {
                                    ID3DurationHoursMinutesFrame duration = new ID3DurationHoursMinutesFrame(result);
                                    id3.ID3v23Tag.Frames.Add(duration);
                                }
                                break;
                            }
                        case "DURATION_MILLISECONDS": {
                                // Only whole numbers in the long range are written, such as
                                // "215000"; anything else is dropped.
                                ID3DurationMillisecondsFrame frame = (ID3DurationMillisecondsFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.DurationMillisecondsFrame);
                                long result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (long.TryParse(str, out result)) {
                                    ID3DurationMillisecondsFrame duration = new ID3DurationMillisecondsFrame(result);
                                    id3.ID3v23Tag.Frames.Add(duration);
                                }
                                break;
                            }
                        case "ENCODED_BY": {
                                ID3EncodedByFrame frame = (ID3EncodedByFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.EncodedByFrame);
                                if (frame == null) {
                                    ID3EncodedByFrame encoded = new ID3EncodedByFrame(str);
                                    id3.ID3v23Tag.Frames.Add(encoded);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ENCODER_SETTINGS": {
                                ID3EncoderSettingsFrame frame = (ID3EncoderSettingsFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.EncoderSettingsFrame);
                                if (frame == null) {
                                    ID3EncoderSettingsFrame settings = new ID3EncoderSettingsFrame(str);
                                    id3.ID3v23Tag.Frames.Add(settings);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "FILE_OWNER": {
                                ID3FileOwnerFrame frame = (ID3FileOwnerFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.FileOwnerFrame);
                                if (frame == null) {
                                    ID3FileOwnerFrame owner = new ID3FileOwnerFrame(str);
                                    id3.ID3v23Tag.Frames.Add(owner);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "FILE_TYPE": {
                                ID3FileTypeFrame frame = (ID3FileTypeFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.FileTypeFrame);
                                if (frame == null) {
                                    ID3FileTypeFrame filetype = new ID3FileTypeFrame(str);
                                    id3.ID3v23Tag.Frames.Add(filetype);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "INITIAL_KEY": {
                                ID3InitialKeyFrame frame = (ID3InitialKeyFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.InitialKeyFrame);
                                if (frame == null) {
                                    ID3InitialKeyFrame initialkey = new ID3InitialKeyFrame(str);
                                    id3.ID3v23Tag.Frames.Add(initialkey);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "INTERNET_RADIO_STATION_NAME": {
                                ID3InternetRadioStationNameFrame frame = (ID3InternetRadioStationNameFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.InternetRadioStationNameFrame);
                                if (frame == null) {
                                    ID3InternetRadioStationNameFrame station = new ID3InternetRadioStationNameFrame(str);
                                    id3.ID3v23Tag.Frames.Add(station);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "INTERNET_RADIO_STATION_OWNER": {
                                ID3InternetRadioStationOwnerFrame frame = (ID3InternetRadioStationOwnerFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.InternetRadioStationOwnerFrame);
                                if (frame == null) {
                                    ID3InternetRadioStationOwnerFrame owner = new ID3InternetRadioStationOwnerFrame(str);
                                    id3.ID3v23Tag.Frames.Add(owner);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "INTERPRETED_BY": {
                                ID3InterpretedByFrame frame = (ID3InterpretedByFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.InterpretedBy);
                                if (frame == null) {
                                    ID3InterpretedByFrame interpreted = new ID3InterpretedByFrame(str);
                                    id3.ID3v23Tag.Frames.Add(interpreted);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "INVOLVED_PEOPLE_LIST": {
                                // Like COMPOSERS, all values gather in one frame, each added as an
                                // InvolvedPerson built from the text and "Unknown".
                                ID3InvolvedPeopleListFrame frame = (ID3InvolvedPeopleListFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.InvolvedPeopleListFrame);
                                if (frame != null) {
                                    frame.InvolvedPersonList.Add(new InvolvedPerson(str, "Unknown"));
                                }
                                else {
                                    ID3InvolvedPeopleListFrame people = new ID3InvolvedPeopleListFrame(new InvolvedPerson(str, "Unknown"));
                                    id3.ID3v23Tag.Frames.Add(people);
                                }
                                break;
                            }
                        case "LANGUAGES": {
                                ID3LanguagesFrame frame = (ID3LanguagesFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.LanguagesFrame);
                                if (frame == null) {
                                    ID3LanguagesFrame language = new ID3LanguagesFrame(str);
                                    id3.ID3v23Tag.Frames.Add(language);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "LYRICIST": {
                                ID3LyricistFrame frame = (ID3LyricistFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.LyricistFrame);
                                if (frame == null) {
                                    ID3LyricistFrame lyricist = new ID3LyricistFrame(str);
                                    id3.ID3v23Tag.Frames.Add(lyricist);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "MEDIA_TYPE": {
                                ID3MediaTypeFrame frame = (ID3MediaTypeFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.MediaTypeFrame);
                                if (frame == null) {
                                    ID3MediaTypeFrame media = new ID3MediaTypeFrame(str);
                                    id3.ID3v23Tag.Frames.Add(media);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "OFFICIAL_AUDIO_FILE_WEB_ADDRESS": {
                                ID3OfficialAudioFileWebAddressFrame frame = (ID3OfficialAudioFileWebAddressFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OfficialAudioFileWebAddressFrame);
                                if (frame == null) {
                                    ID3OfficialAudioFileWebAddressFrame fileaddress = new ID3OfficialAudioFileWebAddressFrame(str);
                                    id3.ID3v23Tag.Frames.Add(fileaddress);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "OFFICIAL_INTERNET_RADIO_STATION_WEB_ADDRESS": {
                                ID3OfficialInternetRadioStationWebAddressFrame frame = (ID3OfficialInternetRadioStationWebAddressFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OfficialInternetRadioStationWebAddressFrame);
                                if (frame == null) {
                                    ID3OfficialInternetRadioStationWebAddressFrame radio = new ID3OfficialInternetRadioStationWebAddressFrame(str);
                                    id3.ID3v23Tag.Frames.Add(radio);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORIGINAL_ALBUM": {
                                ID3OriginalAlbumFrame frame = (ID3OriginalAlbumFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OriginalAlbumFrame);
                                if (frame == null) {
                                    ID3OriginalAlbumFrame album = new ID3OriginalAlbumFrame(str);
                                    id3.ID3v23Tag.Frames.Add(album);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORIGINAL_ARTIST": {
                                ID3OriginalArtistFrame frame = (ID3OriginalArtistFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OriginalArtistFrame);
                                if (frame == null) {
                                    ID3OriginalArtistFrame originalartist = new ID3OriginalArtistFrame(str);
                                    id3.ID3v23Tag.Frames.Add(originalartist);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORIGINAL_FILENAME": {
                                ID3OriginalFileNameFrame frame = (ID3OriginalFileNameFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OriginalFileNameFrame);
                                if (frame == null) {
                                    ID3OriginalFileNameFrame file = new ID3OriginalFileNameFrame(str);
                                    id3.ID3v23Tag.Frames.Add(file);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORIGINAL_LYRICIST": {
                                ID3OriginalLyricistFrame frame = (ID3OriginalLyricistFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OriginalLyricistFrame);
                                if (frame == null) {
                                    ID3OriginalLyricistFrame lyricist = new ID3OriginalLyricistFrame(str);
                                    id3.ID3v23Tag.Frames.Add(lyricist);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "ORIGINAL_YEAR": {
                                ID3OriginalYearFrame frame = (ID3OriginalYearFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.OriginalYearFrame);
                                // Unlike DATE, the original year is passed as text, so any value
                                // is accepted without parsing.
                                if (frame == null) {
                                    ID3OriginalYearFrame year = new ID3OriginalYearFrame(str);
                                    id3.ID3v23Tag.Frames.Add(year);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "PART_OF_SET": {
                                // The value must parse as a byte: "2" gives a frame, while "1/2"
                                // fails TryParse and is dropped.
                                ID3PartOfSetFrame frame = (ID3PartOfSetFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.PartOfSetFrame);
                                byte result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (byte.TryParse(str, out result)) {
                                    ID3PartOfSetFrame part = new ID3PartOfSetFrame(byte.Parse(str));
                                    id3.ID3v23Tag.Frames.Add(part);
                                }
                                break;
                            }
                        case "PAYMENT_WEB_ADDRESS": {
                                ID3PaymentWebAddressFrame frame = (ID3PaymentWebAddressFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.PaymentWebAddressFrame);
                                if (frame == null) {
                                    ID3PaymentWebAddressFrame web = new ID3PaymentWebAddressFrame(str);
                                    id3.ID3v23Tag.Frames.Add(web);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "PLAYLIST_DELAY_MILLISECONDS": {
                                // Only long integers are written; other text is dropped.
                                ID3PlaylistDelayMillisecondsFrame frame = (ID3PlaylistDelayMillisecondsFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.PlaylistDelayMillisecondsFrame);
                                long result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (long.TryParse(str, out result)) {
                                    ID3PlaylistDelayMillisecondsFrame delay = new ID3PlaylistDelayMillisecondsFrame(result);
                                    id3.ID3v23Tag.Frames.Add(delay);
                                }
                                break;
                            }
                        case "PUBLISHER_WEB_ADDRESS": {
                                ID3PublisherWebAddressFrame frame = (ID3PublisherWebAddressFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.PublisherWebAddressFrame);
                                if (frame == null) {
                                    ID3PublisherWebAddressFrame web = new ID3PublisherWebAddressFrame(str);
                                    id3.ID3v23Tag.Frames.Add(web);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "RECORDING_DATES": {
                                ID3RecordingDatesFrame frame = (ID3RecordingDatesFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.RecordingDatesFrame);
                                if (frame == null) {
                                    ID3RecordingDatesFrame recording = new ID3RecordingDatesFrame(str);
                                    id3.ID3v23Tag.Frames.Add(recording);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        case "SIZE_BYTES": {
                                // Same rule as the other numeric keys: a long such as "4096000"
                                // gives a frame, and other text is dropped.
                                ID3SizeBytesFrame frame = (ID3SizeBytesFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.SizeBytesFrame);
                                long result;
                                if (frame != null)
                                    AddUserDefinedText(kp.Key, str);
                                else if (long.TryParse(str, out result)) {
                                    ID3SizeBytesFrame bytes = new ID3SizeBytesFrame(result);
                                    id3.ID3v23Tag.Frames.Add(bytes);
                                }
                                break;
                            }
                        case "SUBTITLE": {
                                ID3SubtitleFrame frame = (ID3SubtitleFrame)id3.ID3v23Tag.Frames.GetFrame(SingleInstanceFrameTypes.SubtitleFrame);
                                if (frame == null) {
                                    ID3SubtitleFrame subtitle = new ID3SubtitleFrame(str);
                                    id3.ID3v23Tag.Frames.Add(subtitle);
                                }
                                else
                                    AddUserDefinedText(kp.Key, str);
                                break;
                            }
                        // There is no existing-frame check here. Each value adds its own comment
                        // frame next to the one from the Comment field, so extra comments stay
                        // comment frames rather than TXXX.
                        case "COMMENT": {
                                ID3CommentsFrame comments = new ID3CommentsFrame(str, string.Empty, TextEncodingTypes.UTF16WithBOM);
                                id3.ID3v23Tag.Frames.Add(comments);
                                break;
                            }
                        // This case and the next three also add one new frame per value with no
                        // existing-frame check. Their types were removed above, so repeated saves
                        // rebuild them only from OtherTags.
                        case "COMMERCIAL_INFORMATION_WEB_ADDRESS": {
                                ID3CommercialInformationWebAddressFrame commercial = new ID3CommercialInformationWebAddressFrame(str);
                                id3.ID3v23Tag.Frames.Add(commercial);
                                break;
                            }
                        case "OFFICIAL_ARTIST_WEB_ADDRESS": {
                                ID3OfficialArtistWebAddressFrame address = new ID3OfficialArtistWebAddressFrame(str);
                                id3.ID3v23Tag.Frames.Add(address);
                                break;
                            }
                        case "UNSYNCED_LYRICS": {
                                ID3UnsynchedLyricsFrame lyrics = new ID3UnsynchedLyricsFrame(str);
                                id3.ID3v23Tag.Frames.Add(lyrics);
                                break;
                            }
                        case "USER_DEFINED_WEB_ADDRESS": {
                                // Each value gets its own frame, built from the text and an empty
                                // string.
                                ID3UserDefinedWebAddressFrame address = new ID3UserDefinedWebAddressFrame(str, string.Empty);
                                id3.ID3v23Tag.Frames.Add(address);
                                break;
                            }
                        // Keys with no case, such as a name read from a TXXX description, are
                        // written as one TXXX per value with the key as the description.
                        default: {
                                AddUserDefinedText(kp.Key, str);
                                break;
                            }
                    }
                }
            }

            // The only write to disk. Every Remove and Add above changed only id3's in-memory
            // frame list.
            id3.Write();
        }

        /// <summary>
        /// Adds one TXXX frame per call, with UTF16WithBOM encoding and no duplicate check. SaveTag
        /// uses it for overflow values of single-frame keys and for unknown keys, and the
        /// constructor reads such frames back into OtherTags by their description.
        /// </summary>
        void AddUserDefinedText(string description, string text)
        {
            ID3UserDefinedTextFrame user = new ID3UserDefinedTextFrame(TextEncodingTypes.UTF16WithBOM);
            user.Description = description;
            user.UserDefinedText = text;
            id3.ID3v23Tag.Frames.Add(user);
        }

        /// <summary>
        /// The name is upper-cased with the invariant culture and the content trimmed, so ("Mood",
        /// " calm ") and ("MOOD", "calm") end up as the single entry MOOD: [calm]. A null name or
        /// content throws at these calls. Values read by the constructor come first in each list,
        /// ahead of any a caller adds later.
        /// </summary>
        public void AddOtherTag(string name, string content)
        {
            string key = name.ToUpperInvariant();
            string cont = content.Trim();

            // Duplicates are compared after trimming and case-sensitively, so "Calm" and "calm"
            // are both kept, while an exact repeat is ignored rather than stored twice.
            if (tags.ContainsKey(key)) {
                if (!tags[key].Contains(cont))
                    tags[key].Add(cont);
            }
            else
                tags.Add(key, new List<string> { cont });
        }
    }
}
