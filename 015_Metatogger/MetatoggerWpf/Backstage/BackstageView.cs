using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Metatogger.Properties;

namespace Metatogger.Backstage
{
	/// <summary>
	/// Options page of the application menu: the workspace loaded at start (Settings.DefaultWorkspace).
	/// </summary>
	public sealed class BackstageView : UserControl
	{
		private readonly ComboBox defaultWorkspace = new() { MinWidth = 250, HorizontalAlignment = HorizontalAlignment.Left };

		public BackstageView()
		{
			var panel = new StackPanel { Margin = new Thickness(10) };
			panel.Children.Add(new TextBlock { Text = "Default workspace", Margin = new Thickness(0, 0, 0, 4) });
			panel.Children.Add(defaultWorkspace);
			Content = panel;

			defaultWorkspace.SelectionChanged += (s, e) =>
			{
				if (defaultWorkspace.SelectedItem is string name)
					Settings.Default.DefaultWorkspace = name;
			};
		}

		/// <summary>
		/// Fills the list with the workspace names (gallery captions) and selects the default one.
		/// </summary>
		public void LoadWorkspacesName(List<object> names)
		{
			defaultWorkspace.ItemsSource = names;
			defaultWorkspace.SelectedItem = names.Find(n => (string)n == Settings.Default.DefaultWorkspace);
		}
	}
}
