/*
 * Connects an AudioFile to the format object that read it. Load copies the format's tags and
 * embedded cover into both the original and the current state, and the Cover setter records edits
 * for undo. SaveChanges pushes the current tags and any new cover into the format, then writes and
 * renames or moves the file on the thread pool. It then makes the saved state the new original and
 * announces a path change through the messenger. The format must be set through the two-argument
 * constructor before Load or SaveChanges; the read-only facts treat a null format as empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.Mvvm;
using Metatogger.Business;
using Metatogger.Plugins;
using Metatogger.Properties;

namespace Metatogger.Data
{
	/// <summary>
	/// The file side of AudioFile: stream facts, covers and saving, through the IMetatoggerFileFormat of its extension.
	/// </summary>
	public partial class AudioFile
	{
		private readonly IMetatoggerFileFormat format;
		/// <summary>
		/// Compared by reference with originalCover: any other object, even one with equal bytes,
		/// is a cover change, and the same object assigned back is none.
		/// </summary>
		private Cover cover;
		private Cover originalCover;

		public AudioFile(string fullPath, IMetatoggerFileFormat format) : this(fullPath)
		{
			this.format = format;
		}

		/// <summary>
		/// Takes the tags, the stream facts and the cover from the format, which has read the file.
		/// </summary>
		public void Load()
		{
			LoadTags(format.GetAllTags());

			// Read only when the format supports covers and holds at least one; an empty array
			// gives no cover.
			byte[] art = format.HasCoverSupport && format.ArtsCount != 0 ? format.CoverArt : null;
			// Both fields get the same object, and the field is set directly rather than through
			// Cover, so a load is neither a change nor an undo step.
			originalCover = cover = art is { Length: > 0 } ? new Cover(art) : null;
			OnPropertyChanged(nameof(Cover));
			CheckExternalCoverArt();
			RefreshChanges();
		}

		public string Codec => format?.Codec;

		public string CodecVersion => format?.CodecVersion;

		/// <summary>
		/// Seconds.
		/// </summary>
		public double Duration => format?.Duration ?? 0;

		public bool HasCoverSupport => format?.HasCoverSupport ?? false;

		public Cover Cover
		{
			get => cover;
			set
			{
				// Undo and redo assign through here too; HistoryManager drops records made while
				// it replays.
				if (!ReferenceEquals(cover, value))
					HistoryManager.Instance.RecordCoverChange(this, cover, value);
				cover = value;
				OnPropertyChanged(nameof(Cover));
				RefreshChanges();
			}
		}

		/// <summary>
		/// The cover file of the folder (Settings.DefaultCoverArtFilename), if there is one.
		/// </summary>
		public Cover ExternalCover { get; private set; }

		public bool HasCoverError => cover is { IsValid: false };

		public bool HasExternalCoverError => ExternalCover is { IsValid: false };

		private bool HasCoverChange => !ReferenceEquals(cover, originalCover);

		/// <summary>
		/// Goes through the setter, so rejecting the cover is recorded for undo like an edit.
		/// </summary>
		private void RejectCoverChange() => Cover = originalCover;

		public void CheckExternalCoverArt()
		{
			string path = Path.Combine(InputPath, Settings.Default.DefaultCoverArtFilename);
			ExternalCover = File.Exists(path) ? ImageMetadataCache.GetImage(path) : null;
			OnPropertyChanged(nameof(ExternalCover));
		}

		private IEnumerable<KeyValuePair<string, string>> GetExtendedMetadata()
		{
			if (format == null)
				yield break;

			var culture = CultureInfo.InvariantCulture;
			yield return new(ExtendedMetadataName.CodecName, format.Codec);
			yield return new(ExtendedMetadataName.CodecVersion, format.CodecVersion);
			yield return new(ExtendedMetadataName.SampleRate, format.SampleRate.ToString(culture));
			yield return new(ExtendedMetadataName.Bitrate, format.Bitrate.ToString(culture));
			yield return new(ExtendedMetadataName.BitsPerSample, format.BitsPerSample.ToString(culture));
			yield return new(ExtendedMetadataName.ChannelsNumber, format.Channels.ToString(culture));
			yield return new(ExtendedMetadataName.ChannelMode, format.Channels switch { 1 => "Mono", 2 => "Stereo", _ => format.Channels.ToString(culture) });
			// Seconds are truncated here and shown as m:ss below: 187.9 s gives "187" and "3:07".
			yield return new(ExtendedMetadataName.Seconds, ((int)format.Duration).ToString(culture));
			yield return new(ExtendedMetadataName.Duration, TimeSpan.FromSeconds(format.Duration).ToString(@"m\:ss", culture));
			yield return new(ExtendedMetadataName.Filename, Path.GetFileNameWithoutExtension(InputFilename));

			// "7/12" gives "07"; a missing or non-numeric track number adds no entry.
			if (int.TryParse(GetFirstValue(TagName.TrackNumber)?.Split('/')[0], NumberStyles.Integer, culture, out int track))
				yield return new(ExtendedMetadataName.TwoDigitsTrackNumber, track.ToString("00", culture));
		}

		/// <summary>
		/// Writes the tags and the cover into the file, then renames or moves it to OutputPath/OutputFilename.
		/// </summary>
		public async Task SaveChanges()
		{
			string oldPath = FullPath;
			string newPath = Path.Combine(OutputPath, OutputFilename);
			// A rename or move alone leaves the file's contents untouched.
			bool writeTags = ChangedTags.Any() || HasCoverChange;
			FileProcess process = FileProcess.Default;

			// Ordinal, so a change of letter case alone renames the file.
			if (!string.Equals(oldPath, newPath, StringComparison.Ordinal))
				process = string.Equals(OutputPath, InputPath, StringComparison.Ordinal) ? FileProcess.Rename : FileProcess.Move;

			if (writeTags)
			{
				// Every current tag and value is written, not only the changed ones, so a tag
				// emptied in editing is gone from the file.
				format.ClearTags();
				foreach (KeyValuePair<string, List<string>> tag in tags)
					foreach (string value in tag.Value)
						format.AddTag(tag.Key, value);

				if (HasCoverChange && format.HasCoverSupport)
				{
					format.ClearArts();
					if (cover?.Data != null)
						format.CoverArt = cover.Data;
				}
			}

			await Task.Run(() =>
			{
				if (writeTags)
					format.SaveTags();

				if (process != FileProcess.Default)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(newPath));
					File.Move(oldPath, newPath);
					// The format reads the moved file so later saves go to its new path.
					format.ReadTags(newPath);
				}
			});

			// What is on disk is now the original state.
			InputPath = Path.GetDirectoryName(newPath);
			InputFilename = Path.GetFileName(newPath);
			// Copies, so later edits of the current lists do not alter the originals; with inputs
			// now equal to outputs, HasChanges turns false.
			originalTags.Clear();
			foreach (KeyValuePair<string, List<string>> tag in tags)
				originalTags[tag.Key] = [.. tag.Value];
			originalCover = cover;
			RefreshChanges();

			// Sent after the state is updated, carrying both paths so listeners keyed on the old
			// one can follow the file.
			if (process != FileProcess.Default)
				Messenger.Default.Send(new AudioFileFullPathChanged(oldPath, newPath, process));
		}
	}
}
