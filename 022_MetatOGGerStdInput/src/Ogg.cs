using System;
using System.Collections.Generic;
using System.Collections;
using MetatOGGer.Plugins;
using Zenlavan.Ogg;

namespace MetatOGGer.StdInput
{
    /// <summary>
    /// Read and write Ogg files.
    /// </summary>
    [InputFile("Ogg (*.ogg)", ".ogg")]
    public class Ogg : IMetatoggerPlugin
    {
        /// <summary>
        /// All tag and stream state lives in this tagger. The wrapper keeps no fields of its own,
        /// so every member reads or writes through it.
        /// </summary>
        OggTagger ogg;
        /// <summary>
        /// Read a Ogg file.
        /// </summary>
        /// <param name="path">The path of the file to read.</param>
        public Ogg(string path)
        {
            // There is no try/catch here, so any exception OggTagger throws while opening the path
            // propagates to whoever creates the plug-in.
            ogg = new OggTagger(path);
        }

        /// <summary>
        /// Gets or sets the path of the Ogg.
        /// </summary>
        public string OutputFileName
        {
            get { return ogg.FileName; }
            // Assigning a path does not rename, move or save anything here. It passes the path to
            // Read, so the getter then reports whatever FileName the tagger holds after that call.
            set { ogg.Read(value); }
        }

        /// <summary>
        /// Gets or sets the artist.
        /// </summary>
        public string Artist
        {
            get
            {
                return ogg.Artist;
            }
            set
            {
                ogg.Artist = value;
            }
        }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return ogg.Title;
            }
            set
            {
                ogg.Title = value;
            }
        }
        /// <summary>
        /// Gets or sets the album.
        /// </summary>
        public string Album
        {
            get
            {
                return ogg.Album;
            }
            set
            {
                ogg.Album = value;
            }
        }
        /// <summary>
        /// Gets or sets the track number.
        /// </summary>
        public string TrackNumber
        {
            get
            {
                return ogg.TrackNumber;
            }
            set
            {
                ogg.TrackNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public string Date
        {
            get
            {
                return ogg.Date;
            }
            set
            {
                ogg.Date = value;
            }
        }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public string Version
        {
            get
            {
                return ogg.Version;
            }
            set
            {
                ogg.Version = value;
            }
        }
        /// <summary>
        /// Gets or sets the performer.
        /// </summary>
        public string Performer
        {
            get
            {
                return ogg.Performer;
            }
            set
            {
                ogg.Performer = value;
            }
        }
        /// <summary>
        /// Gets or sets the copyright.
        /// </summary>
        public string Copyright
        {
            get
            {
                return ogg.Copyright;
            }
            set
            {
                ogg.Copyright = value;
            }
        }
        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        public string License
        {
            get
            {
                return ogg.License;
            }
            set
            {
                ogg.License = value;
            }
        }
        /// <summary>
        /// Gets or sets the organization.
        /// </summary>
        public string Organization
        {
            get
            {
                return ogg.Organization;
            }
            set
            {
                ogg.Organization = value;
            }
        }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return ogg.Description;
            }
            set
            {
                ogg.Description = value;
            }
        }
        /// <summary>
        /// Gets or sets the genre.
        /// </summary>
        public string Genre
        {
            get
            {
                return ogg.Genre;
            }
            set
            {
                ogg.Genre = value;
            }
        }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public string Location
        {
            get
            {
                return ogg.Location;
            }
            set
            {
                ogg.Location = value;
            }
        }
        /// <summary>
        /// Gets or sets the contact.
        /// </summary>
        public string Contact
        {
            get
            {
                return ogg.Contact;
            }
            set
            {
                ogg.Contact = value;
            }
        }
        /// <summary>
        /// Gets or sets the ISRC.
        /// </summary>
        public string ISRC
        {
            get
            {
                return ogg.ISRC;
            }
            set
            {
                ogg.ISRC = value;
            }
        }
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return ogg.Comment;
            }
            set
            {
                ogg.Comment = value;
            }
        }

        /// <summary>
        /// Gets a dictionary of other tags.
        /// </summary>
        public SortedList<string, List<string>> OtherTags
        {
            get
            {
                // A copy, as MP3 gives: the caller keeps it, and ClearAllOtherTag empties only the tagger's.
                return new SortedList<string, List<string>>(ogg.OtherTags);
            }
        }

        /// <summary>
        /// Gets the audio codec.
        /// </summary>
        public string Codec
        {
            // The plug-in interface wants a string, so this returns ogg.Codec converted with
            // ToString.
            get { return ogg.Codec.ToString(); }
        }
        /// <summary>
        /// Gets the extension.
        /// </summary>
        public string Extension
        {
            // This is fixed, not taken from the file name, and it matches the extension declared
            // in the InputFile attribute on this class.
            get { return ".ogg"; }
        }
        /// <summary>
        /// Gets the version of the audio codec.
        /// </summary>
        public string CodecVersion
        {
            get { return ogg.CodecVersion; }
        }
        /// <summary>
        /// Gets the channels mode.
        /// </summary>
        public string ChannelsMode
        {
            get { return ogg.ChannelsMode; }
        }
        /// <summary>
        /// Gets the duration.
        /// </summary>
        public double Duration
        {
            get { return ogg.Duration; }
        }
        /// <summary>
        /// Gets the bitrate nominal.
        /// </summary>
        public int BitrateNominal
        {
            // This is the Vorbis-specific nominal bitrate from the tagger, returned whatever Codec
            // reports.
            get { return ogg.VorbisBitrateNominal; }
        }
        /// <summary>
        /// Gets the sample rate.
        /// </summary>
        public int SampleRate
        {
            get { return ogg.SampleRate; }
        }
        /// <summary>
        /// Gets the bits per sample.
        /// </summary>
        public byte BitsPerSample
        {
            // This is the FLAC-specific bits-per-sample value from the tagger, returned whatever
            // Codec reports.
            get { return ogg.FLACBitsPerSample; }
        }

        /// <summary>
        /// Clear all other tags
        /// </summary>
        public void ClearAllOtherTag()
        {
            // This forwards to the tagger and only affects the extra tags, not the named
            // properties above.
            ogg.ClearAllOtherTag();
        }
        /// <summary>
        /// Save tag to the file.
        /// </summary>
        public void SaveTag()
        {
            // This forwards to the tagger, which performs the write. Any I/O exception from it is
            // not caught here.
            ogg.SaveTag();
        }

        /// <summary>
        /// Add a other tag to the file.
        /// </summary>
        /// <param name="name">The name of the tag.</param>
        /// <param name="content">The content of the tag.</param>
        public void AddOtherTag(string name, string content)
        {
            // This forwards name and content unchanged. Handling of duplicate names or empty
            // content is left to the tagger.
            ogg.AddOtherTag(name, content);
        }
    }
}
