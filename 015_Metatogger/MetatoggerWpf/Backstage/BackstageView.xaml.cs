using System.Collections.Generic;
using System.Windows.Controls;
using Metatogger.Properties;

namespace Metatogger.Backstage
{
	/// <summary>
	/// Options page of the application menu: the workspace loaded at start (Settings.DefaultWorkspace).
	/// </summary>
	public partial class BackstageView : UserControl
	{
		public BackstageView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the list with the workspace names (gallery captions) and selects the default one.
		/// </summary>
		public void LoadWorkspacesName(List<object> names)
		{
			cboDefaultWorkspace.ItemsSource = names;
			cboDefaultWorkspace.SelectedItem = names.Find(n => (string)n == Settings.Default.DefaultWorkspace);
		}

		private void cboDefaultWorkspace_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cboDefaultWorkspace.SelectedItem is string name)
				Settings.Default.DefaultWorkspace = name;
		}
	}
}
