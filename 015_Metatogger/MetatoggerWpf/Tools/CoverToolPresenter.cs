using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DevExpress.Mvvm;
using Lumisoft.IO;
using Metatogger.Business;
using Metatogger.Data;
using Metatogger.Properties;
using Metatogger.Windows;

namespace Metatogger.Tools
{
	/// <summary>
	/// Covers offered by the cover tool: those of the cover database for the current file's artist and album, or picture
	/// files dropped on the tool. The selected cover goes to the checked files, in their tag or as a file of their folder.
	/// </summary>
	public sealed class CoverToolPresenter : INotifyPropertyChanged
	{
		private readonly ICoverToolView view;
		private CoverArtStorage storage = CoverArtStorage.EmbeddedTag;

		public CoverToolPresenter(ICoverToolView view)
		{
			this.view = view;
			ApplyCoverCommand = new DelegateCommand(async () => await ApplyCoverAsync(), () => view.SelectedCover != null && AudioFileCollection.Instance.CheckedCount != 0);
			Messenger.Default.Register<CurrentAudioFileChanged>(this, m => SearchCovers(m.AudioFile));
		}

		public ObservableCollection<Cover> Covers { get; } = [];

		public CoverArtStorage Storage
		{
			get => storage;
			set
			{
				storage = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Storage)));
			}
		}

		public DelegateCommand ApplyCoverCommand { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Replaces the covers with the pictures among the given files.
		/// </summary>
		public void GetCovers(string[] paths)
		{
			Covers.Clear();
			foreach (string path in paths ?? [])
			{
				if (!File.Exists(path))
					continue;
				Cover cover = Cover.FromFile(path);
				if (cover.IsValid)
					Covers.Add(cover);
			}
		}

		/// <summary>
		/// The covers the database has for the file's album artist (else artist) and album; none without a database.
		/// </summary>
		private void SearchCovers(AudioFile file)
		{
			Covers.Clear();
			string artist = file?.GetFirstValue(TagName.AlbumArtist) ?? file?.GetFirstValue(TagName.Artist);
			string album = file?.GetFirstValue(TagName.Album);
			if (artist == null && album == null)
				return;

			foreach (Cover cover in DiscogsDatabase.Instance.Search(artist, album, false) ?? [])
				Covers.Add(cover);
		}

		private async Task ApplyCoverAsync()
		{
			Cover cover = view.SelectedCover;
			try
			{
				if (cover.Data == null)
				{
					string temp = Path.GetTempFileName();
					await HttpClientService.Instance.DownloadFileAsync(new Uri(cover.Url), temp);
					cover = Cover.FromFile(temp);
					File.Delete(temp);
				}

				List<AudioFile> files = [.. AudioFileCollection.Instance.CheckedFiles];
				switch (Storage)
				{
					case CoverArtStorage.EmbeddedTag:
						HistoryManager.Instance.StartAudioFileEdition(OperationProcess.CopyCovers.ToString(), true);
						try
						{
							foreach (AudioFile file in files.Where(f => f.HasCoverSupport))
								file.Cover = cover;
						}
						finally
						{
							HistoryManager.Instance.StopAudioFileEdition(OperationProcess.CopyCovers.ToString());
						}
						break;

					case CoverArtStorage.ExternalFile:
						foreach (string folder in files.Select(f => f.InputPath).Distinct())
							Cover.SaveCoverTo(cover, Path.Combine(folder, SystemSettings.Instance.DefaultCoverArtFilename));
						break;

					case CoverArtStorage.CustomExternalFile:
						string path = DialogService.Default.ShowSaveFileDialogForCover(SystemSettings.Instance.DefaultCoverArtFilename, files.FirstOrDefault()?.InputPath);
						if (path != null)
							Cover.SaveCoverTo(cover, path);
						break;
				}
			}
			catch (Exception ex)
			{
				DialogService.Default.ShowErrorMessage(ex.Message);
				Logger.Instance.LogException(ex);
			}
		}
	}
}
