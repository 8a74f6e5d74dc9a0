/*
 * Lists one choice per given tag, labelled with its friendly name, and gives back the tags still
 * checked when OK is pressed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using Metatogger.Data;

namespace Metatogger.Windows;

/// <summary>
/// Asks which of the given tags may be overwritten; all are checked at first.
/// </summary>
public partial class TagsToOverwriteWindow : ThemedWindow
{
	public sealed class TagChoice(string tag)
	{
		public string Tag { get; } = tag;
		public string Label { get; } = TagCatalog.GetFriendlyName(tag);
		public bool IsChecked { get; set; } = true;
	}

	private readonly List<TagChoice> choices;

	public TagsToOverwriteWindow(IEnumerable<string> tags)
	{
		InitializeComponent();
		// A tag given twice shows up as two rows.
		choices = [.. tags.Select(t => new TagChoice(t))];
		lstTags.ItemsSource = choices;
	}

	/// <summary>
	/// Rebuilt on each read. It is empty when every box is cleared, unlike the null that a cancel
	/// gives.
	/// </summary>
	public List<string> SelectedTags => [.. choices.Where(c => c.IsChecked).Select(c => c.Tag)];

	private void btnOk_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
