/*
 * Shows one checkbox choice per layout flag, pre-checked from the caller's flags. On OK it gives
 * back the trimmed name and the checked flags merged into one UserSettings value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Metatogger.Windows;

/// <summary>
/// Asks the name of a new workspace and which parts of the grid layout it keeps.
/// </summary>
public partial class SaveWorkspaceWindow : ThemedWindow
{
	/// <summary>
	/// IsChecked is settable so the list's checkboxes can write to it; Setting is the single flag
	/// that the row stands for.
	/// </summary>
	public sealed class SettingChoice(UserSettings setting, string label, bool isChecked)
	{
		public UserSettings Setting { get; } = setting;
		public string Label { get; } = label;
		public bool IsChecked { get; set; } = isChecked;
	}

	private readonly List<SettingChoice> choices;

	public SaveWorkspaceWindow(UserSettings settings)
	{
		InitializeComponent();
		choices =
		[
			new(UserSettings.ColumnWidths, "Column widths", settings.HasFlag(UserSettings.ColumnWidths)),
			new(UserSettings.ColumnPositions, "Column positions", settings.HasFlag(UserSettings.ColumnPositions)),
			new(UserSettings.ColumnVisibilities, "Visible columns", settings.HasFlag(UserSettings.ColumnVisibilities)),
			new(UserSettings.FixedColumns, "Fixed columns", settings.HasFlag(UserSettings.FixedColumns)),
			new(UserSettings.Sorting, "Sorting", settings.HasFlag(UserSettings.Sorting)),
			new(UserSettings.Grouping, "Grouping", settings.HasFlag(UserSettings.Grouping))
		];
		lstSettings.ItemsSource = choices;
		// OK starts disabled and turns on only once the name holds a non-blank character.
		txtName.TextChanged += (_, _) => btnOk.IsEnabled = !string.IsNullOrWhiteSpace(txtName.Text);
		btnOk.IsEnabled = false;
	}

	public string WorkspaceName => txtName.Text.Trim();

	/// <summary>
	/// Checking "Column widths" and "Sorting" yields None | ColumnWidths | Sorting. With nothing
	/// checked the result is None.
	/// </summary>
	public UserSettings Settings => choices.Where(c => c.IsChecked).Aggregate(UserSettings.None, (all, c) => all | c.Setting);

	private void btnOk_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
