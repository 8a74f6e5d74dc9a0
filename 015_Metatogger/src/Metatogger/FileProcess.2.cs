using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using MetatOGGer.Plugins;

namespace MetatOGGer
{
	/// <summary>
	/// An audio file whose tags, name and location are being edited.
	/// </summary>
	public class FileProcess : IEditableObject, INotifyPropertyChanged, IDataErrorInfo
	{
		private bool process = true;
		/// <summary>
		/// Gets or sets a value indicating whether [process].
		/// </summary>
		/// <value><c>true</c> if [process]; otherwise, <c>false</c>.</value>
		public bool X {
			get { return process; }
			set {
				process = value;
				if (h != null)
					h(this, new PropertyChangedEventArgs("X"));
			}
		}
		private string inputPath;
		/// <summary>
		/// Gets the input path.
		/// </summary>
		/// <value>The input path.</value>
		public string InputPath { get { return inputPath; } }
		private string inputFilename;
		/// <summary>
		/// Gets the input filename.
		/// </summary>
		/// <value>The input filename.</value>
		public string InputFilename { get { return inputFilename; } }
		private string outputPath;
		string error = string.Empty;
		/// <summary>
		/// Gets or sets the output path.
		/// </summary>
		/// <value>The output path.</value>
		public string OutputPath {
			get { return outputPath; }
			set {
				// Only rooted values are accepted: a UNC path starting with two backslashes, a
				// drive letter followed by a colon, or a path from this system's root folder. Any
				// other value is ignored, so the path, the error and the changed flag stay as they were.
				if (value.Length >= 2 && (value.StartsWith(@"\\") || value[1] == ':' || value[0] == Path.DirectorySeparatorChar)) {
					StringBuilder str = new StringBuilder(value);
					// Backslashes are kept so that directory separators survive. A colon is
					// removed only from index 2 onward, which keeps the drive colon of "C:" and
					// strips any later one.
					foreach (char c in Path.GetInvalidFileNameChars())
						// \\ and :1 are valid
						if (c != '\\' && c != Path.DirectorySeparatorChar)
							if (c == ':')
								str.Replace(c.ToString(), string.Empty, 2, str.Length - 2);
							else
								str.Replace(c.ToString(), string.Empty);
					// The length check adds only the path and name, leaving out the separator that
					// Path.Combine inserts, so a full path one character over 260 still clears the
					// error here.
					int length = str.Length + outputFilename.Length;
					if (length > 260)
						error = string.Format(ResourceStrings.sPathTooLong, length - 260);
					else
						error = string.Empty;
					outputPath = str.ToString();
					// The changed flag is worked out against the path loaded from disk, not
					// against the previous value, so setting the path back to its original clears
					// the flag.
					outputPathChanged = outputPath != inputPath;
					if (h != null)
						h(this, new PropertyChangedEventArgs("OutputPath"));
				}
			}
		}
		private bool outputPathChanged;
		/// <summary>
		/// Gets a value indicating whether [output path changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [output path changed]; otherwise, <c>false</c>.
		/// </value>
		public bool OutputPathChanged { get { return outputPathChanged; } }
		string outputFilename;
		/// <summary>
		/// Gets or sets the output filename.
		/// </summary>
		/// <value>The output filename.</value>
		public string OutputFilename {
			get { return outputFilename; }
			set {
				StringBuilder str = new StringBuilder(value);
				// Every invalid file name character is stripped, separators included, so a name
				// can never point into a subdirectory.
				foreach (char c in Path.GetInvalidFileNameChars())
					str.Replace(c.ToString(), string.Empty);
				// The separator is again not counted. Example: a 250-character path and a
				// 12-character name give 262, so the error reports an excess of 2.
				int length = str.Length + outputPath.Length;
				if (length > 260)
					error = string.Format(ResourceStrings.sPathTooLong, length - 260);
				else
					error = string.Empty;
				outputFilename = str.ToString();
				outputFilenameChanged = outputFilename != inputFilename;
				if (h != null)
					h(this, new PropertyChangedEventArgs("OutputFilename"));
			}
		}
		private bool outputFilenameChanged;
		/// <summary>
		/// Gets a value indicating whether [output file name changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [output file name changed]; otherwise, <c>false</c>.
		/// </value>
		public bool OutputFilenameChanged { get { return outputFilenameChanged; } }
		private string codec;
		/// <summary>
		/// Gets the codec.
		/// </summary>
		/// <value>The codec.</value>
		public string Codec { get { return codec; } }
		/// <summary>
		/// Gets the duration.
		/// </summary>
		/// <value>The duration.</value>
		public string Duration { get { return time.ToString("mm:ss"); } }
		private string channel_mode;
		/// <summary>
		/// Gets the channel mode.
		/// </summary>
		/// <value>The channel mode.</value>
		public string ChannelMode { get { return channel_mode; } }
		private string sample_rate;
		/// <summary>
		/// Gets the sample rate.
		/// </summary>
		/// <value>The sample rate.</value>
		public string SampleRate { get { return sample_rate; } }
		private string nominal_bitrate;
		/// <summary>
		/// Gets the nominal bitrate.
		/// </summary>
		/// <value>The nominal bitrate.</value>
		public string NominalBitrate { get { return nominal_bitrate; } }
		private string bits_per_sample;
		/// <summary>
		/// Gets the bits per sample.
		/// </summary>
		/// <value>The bits per sample.</value>
		public string BitsPerSample { get { return bits_per_sample; } }
		private string artist;
		/// <summary>
		/// Gets or sets the artist.
		/// </summary>
		/// <value>The artist.</value>
		public string Artist {
			get { return artist; }
			set {
				artist = value;
				// Every tag setter compares against the value the plugin holds on disk. The flag
				// is therefore true only when the edited value differs from what is saved, not
				// when it differs from the previous edit.
				artistChanged = artist != file.Artist;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Artist"));
			}
		}
		private bool artistChanged;
		/// <summary>
		/// Gets a value indicating whether [artist changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [artist changed]; otherwise, <c>false</c>.
		/// </value>
		public bool ArtistChanged { get { return artistChanged; } }
		private string title;
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title {
			get { return title; }
			set {
				title = value;
				titleChanged = title != file.Title;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Title"));
			}
		}
		private bool titleChanged;
		/// <summary>
		/// Gets a value indicating whether [title changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [title changed]; otherwise, <c>false</c>.
		/// </value>
		public bool TitleChanged { get { return titleChanged; } }
		private string album;
		/// <summary>
		/// Gets or sets the album.
		/// </summary>
		/// <value>The album.</value>
		public string Album {
			get { return album; }
			set {
				album = value;
				albumChanged = album != file.Album;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Album"));
			}
		}
		private bool albumChanged;
		/// <summary>
		/// Gets a value indicating whether [album changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [album changed]; otherwise, <c>false</c>.
		/// </value>
		public bool AlbumChanged { get { return albumChanged; } }
		private string track;
		/// <summary>
		/// Gets or sets the track.
		/// </summary>
		/// <value>The track.</value>
		public string Track {
			get { return track; }
			set {
				track = value;
				trackChanged = track != file.TrackNumber;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Track"));
			}
		}
		private bool trackChanged;
		/// <summary>
		/// Gets a value indicating whether [track changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [track changed]; otherwise, <c>false</c>.
		/// </value>
		public bool TrackChanged { get { return trackChanged; } }
		private string date;
		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>The date.</value>
		public string Date {
			get { return date; }
			set {
				date = value;
				dateChanged = date != file.Date;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Date"));
			}
		}
		private bool dateChanged;
		/// <summary>
		/// Gets a value indicating whether [date changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [date changed]; otherwise, <c>false</c>.
		/// </value>
		public bool DateChanged { get { return dateChanged; } }
		private string version;
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
		public string Version {
			get { return version; }
			set {
				version = value;
				versionChanged = version != file.Version;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Version"));
			}
		}
		private bool versionChanged;
		/// <summary>
		/// Gets a value indicating whether [version changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [version changed]; otherwise, <c>false</c>.
		/// </value>
		public bool VersionChanged { get { return versionChanged; } }
		private string performer;
		/// <summary>
		/// Gets or sets the performer.
		/// </summary>
		/// <value>The performer.</value>
		public string Performer {
			get { return performer; }
			set {
				performer = value;
				performerChanged = performer != file.Performer;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Performer"));
			}
		}
		private bool performerChanged;
		/// <summary>
		/// Gets a value indicating whether [performer changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [performer changed]; otherwise, <c>false</c>.
		/// </value>
		public bool PerformerChanged { get { return performerChanged; } }
		string copyright;
		/// <summary>
		/// Gets or sets the copyright.
		/// </summary>
		/// <value>The copyright.</value>
		public string Copyright {
			get { return copyright; }
			set {
				copyright = value;
				copyrightChanged = copyright != file.Copyright;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Copyright"));
			}
		}
		private bool copyrightChanged;
		/// <summary>
		/// Gets a value indicating whether [copyright changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [copyright changed]; otherwise, <c>false</c>.
		/// </value>
		public bool CopyrightChanged { get { return copyrightChanged; } }
		private string license;
		/// <summary>
		/// Gets or sets the license.
		/// </summary>
		/// <value>The license.</value>
		public string License {
			get { return license; }
			set {
				license = value;
				licenseChanged = license != file.License;
				if (h != null)
					h(this, new PropertyChangedEventArgs("License"));
			}
		}
		private bool licenseChanged;
		/// <summary>
		/// Gets a value indicating whether [license changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [license changed]; otherwise, <c>false</c>.
		/// </value>
		public bool LicenseChanged { get { return licenseChanged; } }
		private string organization;
		/// <summary>
		/// Gets or sets the organization.
		/// </summary>
		/// <value>The organization.</value>
		public string Organization {
			get { return organization; }
			set {
				organization = value;
				organizationChanged = organization != file.Organization;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Organization"));
			}
		}
		private bool organizationChanged;
		/// <summary>
		/// Gets a value indicating whether [organization changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [organization changed]; otherwise, <c>false</c>.
		/// </value>
		public bool OrganizationChanged {get { return organizationChanged; } }
		private string description;
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description {
			get { return description; }
			set {
				description = value;
				descriptionChanged = description != file.Description;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Description"));
			}
		}
		private bool descriptionChanged;
		/// <summary>
		/// Gets a value indicating whether [description changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [description changed]; otherwise, <c>false</c>.
		/// </value>
		public bool DescriptionChanged { get { return descriptionChanged; } }
		private string genre;
		/// <summary>
		/// Gets or sets the genre.
		/// </summary>
		/// <value>The genre.</value>
		public string Genre {
			get { return genre; }
			set {
				genre = value;
				genreChanged = genre != file.Genre;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Genre"));
			}
		}
		private bool genreChanged;
		/// <summary>
		/// Gets a value indicating whether [genre changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [genre changed]; otherwise, <c>false</c>.
		/// </value>
		public bool GenreChanged { get { return genreChanged; } }
		private string location;
		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location {
			get { return location; }
			set {
				location = value;
				locationChanged = location != file.Location;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Location"));
			}
		}
		private bool locationChanged;
		/// <summary>
		/// Gets a value indicating whether [location changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [location changed]; otherwise, <c>false</c>.
		/// </value>
		public bool LocationChanged { get { return locationChanged; } }
		private string contact;
		/// <summary>
		/// Gets or sets the contact.
		/// </summary>
		/// <value>The contact.</value>
		public string Contact {
			get { return contact; }
			set {
				contact = value;
				contactChanged = contact != file.Contact;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Contact"));
			}
		}
		private bool contactChanged;
		/// <summary>
		/// Gets a value indicating whether [contact changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [contact changed]; otherwise, <c>false</c>.
		/// </value>
		public bool ContactChanged { get { return contactChanged; } }
		private string isrc;
		/// <summary>
		/// Gets or sets the ISRC.
		/// </summary>
		/// <value>The ISRC.</value>
		public string ISRC {
			get { return isrc; }
			set {
				isrc = value;
				isrcChanged = isrc != file.ISRC;
				if (h != null)
					h(this, new PropertyChangedEventArgs("ISRC"));
			}
		}
		private bool isrcChanged;
		/// <summary>
		/// Gets a value indicating whether [ISRC changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [ISRC changed]; otherwise, <c>false</c>.
		/// </value>
		public bool ISRCChanged { get { return isrcChanged; } }
		private string comment;
		/// <summary>
		/// Gets or sets the comment.
		/// </summary>
		/// <value>The comment.</value>
		public string Comment {
			get { return comment; }
			set {
				comment = value;
				commentChanged = comment != file.Comment;
				if (h != null)
					h(this, new PropertyChangedEventArgs("Comment"));
			}
		}
		private bool commentChanged;
		/// <summary>
		/// Gets a value indicating whether [comment changed].
		/// </summary>
		/// <value>
		/// <c>true</c> if [comment changed]; otherwise, <c>false</c>.
		/// </value>
		public bool CommentChanged { get { return commentChanged; } }
		string otherTagsLink;
		/// <summary>
		/// Gets the other tags link.
		/// </summary>
		/// <value>The other tags link.</value>
		public string OtherTagsLink { get { return otherTagsLink; } }
		private bool otherTagsChanged;
		/// <summary>
		/// Gets a value indicating whether [other tags changed].
		/// </summary>
		/// <value><c>true</c> if [other tags changed]; otherwise, <c>false</c>.</value>
		public bool OtherTagsChanged { get { return otherTagsChanged; } }
		private SortedList<string, List<string>> other_tag;
		/// <summary>
		/// Gets or sets the other tags.
		/// </summary>
		/// <value>The other tags.</value>
		public SortedList<string, List<string>> OtherTags {
			// The getter returns a new list, so adding to it does nothing to this object; the
			// changed flag is updated only when a whole list is assigned. The inner value lists
			// are shared with the stored list.
			get { return new SortedList<string,List<string>>(other_tag); }
			set {
				other_tag = value;
				otherTagsChanged = false;
				// The value lists are compared by count and membership only, so the same values in
				// a different order count as unchanged.
				if (file.OtherTags.Count != other_tag.Count)
					otherTagsChanged = true;
				else
					foreach (KeyValuePair<string, List<string>> p in other_tag) {
						if (!file.OtherTags.ContainsKey(p.Key)) {
							otherTagsChanged = true;
							break;
						} else
							foreach (string s in p.Value)
								if (p.Value.Count != file.OtherTags[p.Key].Count || !file.OtherTags[p.Key].Contains(s)) {
									otherTagsChanged = true;
									break;
								}
					}
				int i = 0;
				foreach (KeyValuePair<string, List<string>> p in other_tag)
					i += p.Value.Count;
				// Example: two keys holding 1 and 2 values give 3, which is formatted with the
				// plural suffix "s".
				otherTagsLink = string.Format(ResourceStrings.sOtherTag, i, (i > 1 ? "s" : string.Empty));
				if (h != null)
					h(this, new PropertyChangedEventArgs("OtherTagsLink"));
			}
		}
		private bool copy;
		/// <summary>
		/// Gets or sets a value indicating whether [copy].
		/// </summary>
		/// <value><c>true</c> if [copy]; otherwise, <c>false</c>.</value>
		public bool Copy { get { return copy; } set { copy = value; } }
		private DateTime time;
		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <value>The time.</value>
		public DateTime Time { get { return time; } }
		IMetatoggerPlugin file;
		/// <summary>
		/// Initializes a new instance of the <see cref="FileProcess"/> class.
		/// </summary>
		/// <param name="plugin">The plugin type that reads the file.</param>
		/// <param name="path">The path.</param>
		public FileProcess(Type plugin, string path)
		{
			// The plugin type needs a public constructor that takes the path as its only argument;
			// otherwise Activator throws.
			this.file = (IMetatoggerPlugin)Activator.CreateInstance(plugin, path);
			// Starting from tick 0 and adding the duration in seconds lets Duration show the
			// length as minutes and seconds. The format shows only minutes and seconds, so
			// anything of an hour or more wraps.
			time = new DateTime(0);
			time = time.AddSeconds(file.Duration);
			// The sample rate and bitrate use the current culture's group separator; for example
			// 44100 becomes "44,100 Hertz" in an English culture.
			NumberFormatInfo f = Thread.CurrentThread.CurrentCulture.NumberFormat;
			inputFilename = outputFilename = Path.GetFileName(path);
			inputPath = outputPath = Path.GetDirectoryName(path);
			if(file.CodecVersion != null)
				codec = string.Format("{0} {1}", file.Codec, file.CodecVersion);
			else
				codec = file.Codec;
			channel_mode = file.ChannelsMode;
			sample_rate = string.Format(f, "{0:N0} Hertz", file.SampleRate);
			nominal_bitrate = string.Format(f, "{0:N0} bps", file.BitrateNominal);
			bits_per_sample = string.Format("{0} bits", file.BitsPerSample);
			artist = file.Artist;
			title = file.Title;
			album = file.Album;
			track = file.TrackNumber;
			date = file.Date;
			genre = file.Genre;
			comment = file.Comment;
			contact = file.Contact;
			copyright = file.Copyright;
			description = file.Description;
			isrc = file.ISRC;
			license = file.License;
			location = file.Location;
			organization = file.Organization;
			performer = file.Performer;
			version = file.Version;
			// This goes through the setter rather than the field so that the changed flag and the
			// link text are also set up.
			OtherTags = file.OtherTags;
		}
		/// <summary>
		/// Gets the extension of the file, as known by its plugin.
		/// </summary>
		/// <value>The extension.</value>
		public string Extension { get { return file.Extension; } }
		/// <summary>
		/// Gets a value indicating whether this <see cref="FileProcess"/> has any changes.
		/// </summary>
		/// <value><c>true</c> if this has changes; otherwise, <c>false</c>.</value>
		public bool HasChanges {
			get {
				if (HasTagChanges || outputFilenameChanged || outputPathChanged)
					return true;
				return false;
			}
		}
		bool HasTagChanges {
			get {
				if (artistChanged || titleChanged || albumChanged || trackChanged || dateChanged || genreChanged
					|| commentChanged || contactChanged || copyrightChanged || descriptionChanged || isrcChanged
					|| licenseChanged || locationChanged || organizationChanged || performerChanged || versionChanged
					|| otherTagsChanged)
					return true;
				return false;
			}
		}
		/// <summary>
		/// Rejects the changes.
		/// </summary>
		public void RejectChanges() {
			artist = file.Artist;
			title = file.Title;
			album = file.Album;
			track = file.TrackNumber;
			date = file.Date;
			genre = file.Genre;
			comment = file.Comment;
			contact = file.Contact;
			copyright = file.Copyright;
			description = file.Description;
			isrc = file.ISRC;
			license = file.License;
			location = file.Location;
			organization = file.Organization;
			performer = file.Performer;
			version = file.Version;
			OtherTags = file.OtherTags;
			// The fields are assigned directly, so no PropertyChanged events are raised and the
			// error text from an earlier over-long path stays in place.
			outputFilename = inputFilename;
			outputPath = inputPath;
			artistChanged = titleChanged = albumChanged = trackChanged = dateChanged = genreChanged = commentChanged
			= contactChanged = copyrightChanged = descriptionChanged = isrcChanged = licenseChanged = locationChanged
			= organizationChanged = performerChanged = versionChanged = outputFilenameChanged = outputPathChanged = otherTagsChanged = false;
		}
		/// <summary>
		/// Saves the changes.
		/// </summary>
		public void SaveChanges() {
			// Maybe there are changes in filenames?
			if (inputPath != outputPath || inputFilename != outputFilename) {
				// OutputPath and OutputFilename can't be too long, so let's see what's the full length of outputted filename...
				string output = Path.Combine(outputPath, outputFilename);
				// A path over 260 characters is skipped silently, and the tags below are still
				// saved to the file at its old location.
				if (output.Length <= 260) {
					// ... a moves comes, but it can be moved ONLY IF path is ok (and if the path is ok the check already done with filename length > filename in a directory)
					string input = Path.Combine(inputPath, inputFilename);
					// Create path if not existing
					if (!Directory.Exists(outputPath))
						Directory.CreateDirectory(outputPath);
					// Copy or move?
					if (!copy)
						File.Move(input, output);
					else
						File.Copy(input, output, false);
					// And changes are done
					outputFilenameChanged = outputPathChanged = false;
					// Once the move succeeds, the new location becomes the input, so later saves
					// and RejectChanges work from it.
					inputFilename = outputFilename;
					inputPath = outputPath;
					// Warn plugin of changes
					file.OutputFileName = output;
				}
			}
			// Rename or move exceptions such as an existing target are not caught here, so the
			// tags are not saved when the file operation fails.
			if (HasTagChanges) {
				file.Artist = artist;
				file.Title = title;
				file.Album = album;
				file.TrackNumber = track;
				file.Date = date;
				file.Genre = genre;
				file.Comment = comment;
				file.Contact = contact;
				file.Copyright = copyright;
				file.Description = description;
				file.ISRC = isrc;
				file.License = license;
				file.Location = location;
				file.Organization = organization;
				file.Performer = performer;
				file.Version = version;
				// Other tags are cleared and then written again in full, so removing a key from
				// other_tag removes it from the file.
				file.ClearAllOtherTag();
				foreach (KeyValuePair<string, List<string>> p in other_tag)
					foreach (string s in p.Value)
						file.AddOtherTag(p.Key, s);
				file.SaveTag();
				artistChanged = titleChanged = albumChanged = trackChanged = dateChanged = genreChanged = commentChanged
				= contactChanged = copyrightChanged = descriptionChanged = isrcChanged = licenseChanged = locationChanged
				= organizationChanged = performerChanged = versionChanged = otherTagsChanged = false;
			}
		}
		private bool editing;
		string old_artist;
		string old_title;
		string old_album;
		string old_track;
		string old_date;
		string old_version;
		string old_performer;
		string old_copyright;
		string old_license;
		string old_organization;
		string old_description;
		string old_genre;
		string old_location;
		string old_contact;
		string old_isrc;
		string old_comment;
		#region Implementation of IEditableObject
		/// <summary>
		/// Starts an edit session.
		/// </summary>
		public void BeginEdit()
		{
			// A second BeginEdit during a session is ignored, so the snapshot from the first call
			// is kept.
			if (editing)
				return;
			editing = true;
			// Only the tag text is captured. The output name, the output path and the other tags
			// are not restored by CancelEdit.
			old_artist = this.artist;
			old_title = this.title;
			old_album = this.album;
			old_track = this.track;
			old_date = this.date;
			old_version = this.version;
			old_performer = this.performer;
			old_copyright = this.copyright;
			old_license = this.license;
			old_organization = this.organization;
			old_description = this.description;
			old_genre = this.genre;
			old_location = this.location;
			old_contact = this.contact;
			old_isrc = this.isrc;
			old_comment = this.comment;
		}
		/// <summary>
		/// Cancels the edit session.
		/// </summary>
		public void CancelEdit()
		{
			if (!editing)
				return;
			editing = false;
			// The restore writes the fields and not the properties, so the changed flags and
			// listeners still reflect the cancelled edit.
			this.artist = old_artist;
			this.title = old_title;
			this.album = old_album;
			this.track = old_track;
			this.date = old_date;
			this.version = old_version;
			this.performer = old_performer;
			this.copyright = old_copyright;
			this.license = old_license;
			this.organization = old_organization;
			this.description = old_description;
			this.genre = old_genre;
			this.location = old_location;
			this.contact = old_contact;
			this.isrc = old_isrc;
			this.comment = old_comment;
		}
		/// <summary>
		/// Submits the edit session.
		/// </summary>
		public void EndEdit() {
			this.editing = false;
		}
		#endregion
		PropertyChangedEventHandler h;
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged {
			// Synchronized locks on this instance while handlers are added and removed. The field
			// is read without a lock when events are raised.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { h += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { h -= value; }
		}
		#region Implementation of IDataErrorInfo
		/// <summary>
		/// Gets an error message indicating what is wrong with this object.
		/// </summary>
		public string Error { get { return string.Empty; } }
		/// <summary>
		/// Gets the error message for the property with the given name.
		/// </summary>
		public string this[string columnName] {
			get {
				// One shared error string serves both path columns, so the grid shows the message
				// from whichever of them was set last on both.
				if (columnName == "OutputPath" || columnName == "OutputFilename")
					return error;
				return string.Empty;
			}
		}
		#endregion
	}
}
