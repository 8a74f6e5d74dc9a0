using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Mvvm;
using Metatogger.Data;

namespace Metatogger.Tools
{
	/// <summary>
	/// Side pane of the main window: edits one tag of the current file in a multi-line box (lyrics, or any value
	/// holding line breaks, which the grid does not edit).
	/// </summary>
	public sealed class DetailsTool : UserControl
	{
		private readonly TextBlock header = new() { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) };
		private readonly TextBox editor = new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MinWidth = 250 };
		private string tag;

		public DetailsTool()
		{
			var panel = new DockPanel { Margin = new Thickness(4) };
			DockPanel.SetDock(header, Dock.Top);
			panel.Children.Add(header);
			panel.Children.Add(editor);
			Content = panel;
			Visibility = Visibility.Collapsed;

			Messenger.Default.Register<CurrentAudioFileChanged>(this, _ => Rebind());
		}

		/// <summary>
		/// Shows the pane on a tag of the current file and puts the focus in its editor.
		/// </summary>
		public void GoToDetails(string tag)
		{
			this.tag = tag;
			header.Text = TagCatalog.GetFriendlyName(tag);
			Visibility = Visibility.Visible;
			Rebind();
			editor.Focus();
		}

		private void Rebind()
		{
			AudioFile file = AudioFileCollection.Instance.CurrentAudioFile;

			if (tag == null || file == null || !AudioFile.DependencyPropertiesTags.TryGetValue(tag, out DependencyPropertiesRepository repository))
			{
				BindingOperations.ClearBinding(editor, TextBox.TextProperty);
				editor.IsEnabled = false;
				return;
			}

			editor.IsEnabled = true;
			editor.SetBinding(TextBox.TextProperty, new Binding { Source = file, Path = new PropertyPath(repository.Property), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
		}
	}
}
