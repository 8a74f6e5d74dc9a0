using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DevExpress.Mvvm;
using Metatogger.Plugins;

namespace Metatogger.Data
{
	/// <summary>
	/// The files in the list (the grid's rows), with the checked, selected and current ones.
	/// </summary>
	public sealed class AudioFileCollection : ObservableCollection<AudioFile>
	{
		public static AudioFileCollection Instance { get; } = new();

		private IEnumerable<AudioFile> selectedFiles = [];
		private AudioFile currentAudioFile;

		private AudioFileCollection()
		{
		}

		/// <summary>
		/// The file formats the program can open, by extension.
		/// </summary>
		public FilterBuilder Filters { get; } = new(typeof(AudioFileCollection).Assembly);

		public int CheckedCount => this.Count(af => af.X);

		public IEnumerable<AudioFile> CheckedFiles => this.Where(af => af.X);

		public IEnumerable<AudioFile> SelectedFiles
		{
			get => selectedFiles;
			set => selectedFiles = value?.ToList() ?? [];
		}

		public AudioFile CurrentAudioFile
		{
			get => currentAudioFile;
			set
			{
				if (ReferenceEquals(currentAudioFile, value))
					return;
				currentAudioFile = value;
				Messenger.Default.Send(new CurrentAudioFileChanged(value));
			}
		}

		/// <summary>
		/// Set by the view: the first n checked files in the order the grid shows them.
		/// </summary>
		public Func<int, IEnumerable<AudioFile>> AudioFileInViewFunc { get; set; }

		public IEnumerable<AudioFile> GetCheckedFilesInView() => AudioFileInViewFunc?.Invoke(Count) ?? CheckedFiles;

		/// <summary>
		/// Adds the files whose path is not already in the list.
		/// </summary>
		public void AddAudioFiles(IEnumerable<AudioFile> files)
		{
			var paths = new HashSet<string>(this.Select(af => af.FullPath), StringComparer.OrdinalIgnoreCase);
			foreach (AudioFile file in files)
				if (paths.Add(file.FullPath))
					Add(file);
		}

		public void RemoveAudioFiles(IEnumerable<AudioFile> files)
		{
			foreach (AudioFile file in files.ToList())
			{
				Remove(file);
				if (ReferenceEquals(file, currentAudioFile))
					CurrentAudioFile = null;
			}
			SelectedFiles = SelectedFiles.Where(Contains);
		}

		/// <summary>
		/// Opens a file with the format of its extension and reads it; null when no format takes the extension.
		/// </summary>
		public async Task<AudioFile> GetNewAudioFileAsync(string path)
		{
			Type formatType = Filters.GetFormat(Path.GetExtension(path));

			if (formatType == null)
				return null;

			var format = (IMetatoggerFileFormat)Activator.CreateInstance(formatType);
			await Task.Run(() => format.ReadTags(path));

			// Back on the caller's thread: the file is a DependencyObject of the view.
			var file = new AudioFile(path, format);
			file.Load();
			return file;
		}
	}

	/// <summary>
	/// Sent when the grid's current file changes.
	/// </summary>
	public sealed class CurrentAudioFileChanged(AudioFile audioFile)
	{
		public AudioFile AudioFile { get; } = audioFile;
	}
}
