/*
 * Keeps external cover image files in step with audio files. The singleton's constructor
 * subscribes to path-change messages. For each message it starts a drive-wide watcher for the new
 * location, then copies or links the cover file into the new folder. Watcher events are passed
 * through the dispatcher at idle priority to a refresh. The refresh clears cached image metadata
 * and makes the audio files in that folder recheck their cover.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using Metatogger.Business;
using Metatogger.Properties;

namespace Metatogger.Data
{
	internal class ExternalCoverManager
	{
		#region Singleton Pattern

		public static ExternalCoverManager Instance { get; } = new ExternalCoverManager();
		/// <summary>
		/// Holds the drive root strings already watched, so each root gets at most one watcher.
		/// </summary>
		private readonly List<string> watchers = new List<string>();

		private ExternalCoverManager()
		{
			Messenger.Default.Register<AudioFileFullPathChanged>(this, FullPathChanged);
		}
		#endregion

		private void FullPathChanged(AudioFileFullPathChanged e)
		{
			this.WatchFolderForCoverChanges(e.NewPath);

			// The cover is looked up by the file name from settings in the old file's folder; if
			// no cover is there, nothing is copied.
			string oldFile = Path.Combine(Path.GetDirectoryName(e.OldPath), Settings.Default.DefaultCoverArtFilename);

			if (!File.Exists(oldFile))
			{
				return;
			}

			string newFile = Path.Combine(Path.GetDirectoryName(e.NewPath), Settings.Default.DefaultCoverArtFilename);

			// An existing cover in the destination folder is never overwritten.
			if (File.Exists(newFile))
			{
				return;
			}

			try
			{
				switch (e.FileProcess)
				{
					case FileProcess.Copy:
					// Move also copies, so the old folder keeps its cover. Other process kinds,
					// such as Rename, match no case and do nothing.
					case FileProcess.Move:
						File.Copy(oldFile, newFile);
						break;

					case FileProcess.SoftLink:
						NativeMethods.CreateSymbolicLink(newFile, oldFile, 0);
						break;
				}
			}
			catch (Exception ex)
			{
				// Copy or link failures are logged and swallowed, so a path change never fails
				// because of its cover.
				Logger.Instance.LogException(ex);
			}
		}

		internal void WatchFolderForCoverChanges(string path)
		{
			// Watching is per drive root. For example, a file under D:\Music\Album gets root D:\,
			// and every later path on D: returns here.
			string root = Path.GetPathRoot(path);

			if (watchers.Contains(root))
			{
				return;
			}

			// The filter is the cover file name, and subdirectories are included. Any cover that
			// is created, deleted, changed or renamed anywhere on the drive triggers a refresh of
			// its folder.
			FileSystemWatcher watcher = new FileSystemWatcher(root, Settings.Default.DefaultCoverArtFilename);

			watcher.IncludeSubdirectories = true;
			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
			watcher.Created += (s, e) => this.RefreshExternalCoverArtDescriptionAsync(new[] { Path.GetDirectoryName(e.FullPath) });
			watcher.Deleted += (s, e) => this.RefreshExternalCoverArtDescriptionAsync(new[] { Path.GetDirectoryName(e.FullPath) });
			watcher.Changed += (s, e) => this.RefreshExternalCoverArtDescriptionAsync(new[] { Path.GetDirectoryName(e.FullPath) });
			watcher.Renamed += (s, e) => this.RefreshExternalCoverArtDescriptionAsync(new[] { Path.GetDirectoryName(e.OldFullPath) });
			watcher.EnableRaisingEvents = true;
			watchers.Add(root);
		}

		private void RefreshExternalCoverArtDescription(IEnumerable<string> paths)
		{
			// Groups the refresh as one edition under this operation name; finally makes sure Stop
			// runs even if a recheck throws.
			HistoryManager.Instance.StartAudioFileEdition(OperationProcess.RefreshExternalCoverDescription.ToString(), true);
			try
			{
				foreach (string path in paths)
				{
					//mettre à jour la cache des métadonnées de l'image
					ImageMetadataCache.RemoveImageMetadata(Path.Combine(path, Settings.Default.DefaultCoverArtFilename));

					// Matches audio files whose InputPath equals the folder string exactly, using
					// case-sensitive equality.
					foreach (AudioFile audioFile in AudioFileCollection.Instance.Where(af => af.InputPath == path))
					{
						audioFile.CheckExternalCoverArt();
					}
				}
			}
			finally
			{
				HistoryManager.Instance.StopAudioFileEdition(OperationProcess.RefreshExternalCoverDescription.ToString());
			}
		}

		internal void RefreshExternalCoverArtDescriptionAsync(IEnumerable<string> paths)
		{
			// Watcher events arrive off the UI thread. BeginInvoke queues the refresh on the
			// application dispatcher at ApplicationIdle priority and returns without waiting.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<IEnumerable<string>>(RefreshExternalCoverArtDescription), paths);
		}
	}
}
