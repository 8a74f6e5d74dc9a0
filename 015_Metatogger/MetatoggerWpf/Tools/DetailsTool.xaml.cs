using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm;
using Metatogger.Business;
using Metatogger.Data;

namespace Metatogger.Tools
{
	/// <summary>
	/// Side pane of the main window: manual tagging. Each tag field takes a value, which may hold |tag| tokens; the checked
	/// fields are applied to the selected files (tokens filled from each file's own tags). Below, the cover tool.
	/// </summary>
	public partial class DetailsTool : UserControl, IDetailsToolView
	{
		private readonly TagFields fields = new();

		public DetailsTool()
		{
			InitializeComponent();
			lstCommon.ItemsSource = fields.Common;
			lstUncommon.ItemsSource = fields.Uncommon;
			lstUser.ItemsSource = fields.User;
			fields.Attach();

			Messenger.Default.Register<CurrentAudioFileChanged>(this, _ => RefreshView());
		}

		/// <summary>
		/// Puts the current file's value of a tag in its field, checks it and focuses its editor.
		/// </summary>
		public void GoToDetails(string tag)
		{
			TagField field = fields.All.FirstOrDefault(f => f.Descriptor.Name == tag);
			if (field == null)
				return;

			field.Value = AudioFileCollection.Instance.CurrentAudioFile?.GetFirstValue(tag) ?? "";
			field.IsSelected = true;
			FindEditor(field)?.FocusEditor(selectAll: true);
		}

		public void RefreshCoverDetails(bool isEmbedded)
		{
		}

		public void RefreshView()
		{
			btnApply.IsEnabled = btnFill.IsEnabled = AudioFileCollection.Instance.CurrentAudioFile != null;
		}

		public void RefreshTagVisibility() => fields.RefreshUserTags();

		private void btnFill_Click(object sender, RoutedEventArgs e)
		{
			AudioFile file = AudioFileCollection.Instance.CurrentAudioFile;
			foreach (TagField field in fields.All)
				field.Value = file?.GetFirstValue(field.Descriptor.Name) ?? "";
		}

		/// <summary>
		/// Sets the checked fields on the selected files (the current file when none is selected), as one undo step.
		/// An empty value removes the tag.
		/// </summary>
		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			List<AudioFile> files = [.. AudioFileCollection.Instance.SelectedFiles];
			if (files.Count == 0 && AudioFileCollection.Instance.CurrentAudioFile is AudioFile current)
				files.Add(current);

			List<TagField> selected = [.. fields.All.Where(f => f.IsSelected)];
			HistoryManager.Instance.StartAudioFileEdition(nameof(DetailsTool), true);
			try
			{
				foreach (AudioFile file in files)
				{
					Dictionary<string, string> values = file.GetAllFirstTagsWithExtendedMetadata();
					foreach (TagField field in selected)
						file.SetTag(field.Descriptor.Name, TagProcessor.FormatTags(field.Value, values));
				}
			}
			finally
			{
				HistoryManager.Instance.StopAudioFileEdition(nameof(DetailsTool));
			}

			Messenger.Default.Send(new AudioFileTagsChanged(selected.Select(f => f.Descriptor.Name)));
		}

		private TagEditor FindEditor(TagField field)
		{
			foreach (ItemsControl list in new[] { lstCommon, lstUncommon, lstUser })
				if (list.ItemContainerGenerator.ContainerFromItem(field) is DependencyObject container)
					return FindChild<TagEditor>(container);
			return null;
		}

		private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is T found || (found = FindChild<T>(child)) != null)
					return found;
			}
			return null;
		}
	}
}
