/*
 * Puts message boxes, the Win32 file and folder pickers and the program's own input windows behind
 * IDialogService, so callers get plain values back. Each one is parented to the application's main
 * window when there is one. Every picker and input window returns null when the user leaves
 * without confirming. Default is settable, so code that calls Default reaches whichever
 * IDialogService was assigned last.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Metatogger.Data;
using Microsoft.Win32;

namespace Metatogger.Windows;

/// <summary>
/// The dialogs of the program: message boxes, file and folder pickers and the input windows, owned by the main window.
/// </summary>
public sealed class DialogService : IDialogService
{
	public static IDialogService Default { get; set; } = new DialogService();

	/// <summary>
	/// Dialog filters are "label|patterns" pairs, so joining two filters with "|" (as the session
	/// dialogs do) gives one longer list of choices.
	/// </summary>
	private const string SessionFilter = "Metatogger session (*.xms)|*.xms";
	private const string PlaylistFilter = "Playlist (*.m3u)|*.m3u|Playlist UTF-8 (*.m3u8)|*.m3u8";
	private const string ImageFilter = "Pictures (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png";

	/// <summary>
	/// Null when there is no application or no main window yet; Show then uses the overload without
	/// an owner.
	/// </summary>
	private static Window Owner => Application.Current?.MainWindow;

	/// <summary>
	/// Every message box is captioned with the software name, whatever the call.
	/// </summary>
	private static MessageBoxResult Show(string message, MessageBoxButton buttons, MessageBoxImage image)
	{
		return Owner is Window owner
			? MessageBox.Show(owner, message, AppConstant.SoftwareName, buttons, image)
			: MessageBox.Show(message, AppConstant.SoftwareName, buttons, image);
	}

	private static bool Ask(string question) => Show(question, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

	public bool DownloadNewVersion() => Ask("A new version is available. Download it now?");

	public bool DeleteScript(string scriptName) => Ask($"Delete the script {scriptName}?");

	public bool ResetSettings() => Ask("Reset all settings to their defaults?");

	/// <summary>
	/// Yes: overwrite; No: only fill the files without a value; Cancel: null.
	/// </summary>
	public bool? OverwriteExistingTags(string tagToOverwrite)
	{
		// Any result other than Yes or No maps to null, and closing the box counts as Cancel.
		return Show($"Some files already have a value for {tagToOverwrite}. Overwrite it?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) switch
		{
			MessageBoxResult.Yes => true,
			MessageBoxResult.No => false,
			_ => null
		};
	}

	public bool ProcessAllWithoutSavingChanges(string question, string verb)
	{
		// The verb goes in brackets in its own paragraph under the question. Only OK gives true;
		// Cancel or closing the box gives false.
		return Show($"{question}\n\n({verb})", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
	}

	public string ShowSaveFileDialogForCover(string defaultFilename, string initialDirectory)
	{
		// The cover tool passes the folder of the first checked file as initialDirectory, which is
		// null when no file is checked.
		var dialog = new SaveFileDialog { FileName = defaultFilename, InitialDirectory = initialDirectory, Filter = ImageFilter };
		return dialog.ShowDialog(Owner) == true ? dialog.FileName : null;
	}

	public string ShowSaveDialogForApplicationState()
	{
		var dialog = new SaveFileDialog { Filter = SessionFilter + "|" + PlaylistFilter, DefaultExt = ".xms" };
		return dialog.ShowDialog(Owner) == true ? dialog.FileName : null;
	}

	public string ShowSaveDialogForExportData()
	{
		var dialog = new SaveFileDialog { Filter = "Excel workbook (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv", DefaultExt = ".xlsx" };
		return dialog.ShowDialog(Owner) == true ? dialog.FileName : null;
	}

	public string[] ShowOpenFileDialogForCovers(bool multiSelect)
	{
		var dialog = new OpenFileDialog { Filter = ImageFilter, Multiselect = multiSelect };
		// FileNames holds every chosen path, which is a single element when multiSelect is false.
		return dialog.ShowDialog(Owner) == true ? dialog.FileNames : null;
	}

	public string[] ShowOpenFileDialogForApplicationState()
	{
		var dialog = new OpenFileDialog { Filter = SessionFilter + "|" + PlaylistFilter, Multiselect = true };
		return dialog.ShowDialog(Owner) == true ? dialog.FileNames : null;
	}

	public string[] ShowOpenFileDialogForItems(FilterBuilder filters)
	{
		// The audio-format filter comes from the caller's FilterBuilder under the label "Audio
		// files", and several files may be picked.
		var dialog = new OpenFileDialog { Filter = filters.ToDialogFilter("Audio files"), Multiselect = true };
		return dialog.ShowDialog(Owner) == true ? dialog.FileNames : null;
	}

	/// <summary>
	/// Asks whether subfolders are included after a folder is chosen.
	/// </summary>
	public string[] ShowOpenFolderDialogForItems(ref SearchOption so)
	{
		var dialog = new OpenFolderDialog();
		// Cancelling here returns before the subfolder question, so the caller's SearchOption
		// stays as it was.
		if (dialog.ShowDialog(Owner) != true)
			return null;

		so = Ask("Include the subfolders?") ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
		// A one-element array lets callers treat the folder like any other list of paths; the
		// opening code enumerates a path that is a directory.
		return [dialog.FolderName];
	}

	public void ShowErrorMessage(string message) => Show(message, MessageBoxButton.OK, MessageBoxImage.Error);

	public void ShowWarningMessage(string message) => Show(message, MessageBoxButton.OK, MessageBoxImage.Warning);

	public void ShowInformationMessage(string message) => Show(message, MessageBoxButton.OK, MessageBoxImage.Information);

	/// <summary>
	/// True when the user goes on (OK), false when the operation is canceled.
	/// </summary>
	public bool ShowCancelableErrorMessage(string message) => Show(message, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel;

	public string ShowInputTextBoxWindow(string title, string label, string defaultValue, Func<string, string> normalizer, Func<string, bool> validator)
	{
		// The normalizer and validator are handed to the window. Its text comes back only when it
		// closes with DialogResult true.
		var window = new InputTextBoxWindow(title, label, defaultValue, normalizer, validator) { Owner = Owner };
		return window.ShowDialog() == true ? window.InputText : null;
	}

	public string ShowComboBoxWindow(string title, string label, IEnumerable source, bool isEditable, Func<string, string> normalizer)
	{
		var window = new InputComboBoxWindow(title, label, source, isEditable, normalizer) { Owner = Owner };
		return window.ShowDialog() == true ? window.SelectedText : null;
	}

	/// <summary>
	/// Asks the name of a workspace and the parts of the layout it keeps (all when the caller gives none).
	/// </summary>
	public string ShowSaveWorkspaceSettingsWindow(ref UserSettings settings)
	{
		// UserSettings.None means the caller gave no layout parts, so the window opens with the
		// Default flags checked instead.
		var window = new SaveWorkspaceWindow(settings == UserSettings.None ? UserSettings.Default : settings) { Owner = Owner };
		if (window.ShowDialog() != true)
			return null;

		// The ref value is replaced only on OK; after a cancel the caller keeps its original
		// flags.
		settings = window.Settings;
		return window.WorkspaceName;
	}

	/// <summary>
	/// The tags the user agrees to overwrite; null when canceled.
	/// </summary>
	public List<string> GetTagsToOverwrite(params ReadOnlySpan<string> tags)
	{
		// ToArray copies the span, because a span cannot be passed as an IEnumerable or kept by
		// the window.
		var window = new TagsToOverwriteWindow(tags.ToArray()) { Owner = Owner };
		return window.ShowDialog() == true ? window.SelectedTags : null;
	}

	/// <summary>
	/// True only when the window is confirmed.
	/// </summary>
	public bool ShowReduceCoverSizeWindow() => new InputReduceCoverSizeWindow { Owner = Owner }.ShowDialog() == true;
}
