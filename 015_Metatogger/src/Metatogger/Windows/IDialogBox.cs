/*
 * Declares a contract through which callers ask the user for decisions, file and folder paths,
 * text input and tag choices without depending on a concrete window, plus an enum naming operation
 * kinds. Callers read answers from return values, and two methods also hand state back through ref
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Metatogger.Business;
using Xceed.Wpf.DataGrid.Settings;

namespace Metatogger.Windows {
    public interface IDialogBox {
        bool DownloadNewVersion();

        bool SendBugReport(string log);

        bool IncludeSubfolders();

        bool ResetSettings();
        bool DownloadNewDatabase();
        /// <summary>
        /// The nullable return adds a third outcome besides yes and no, so callers must handle null
        /// on its own.
        /// </summary>
        bool? OverwriteLyricsTags();

        bool ProcessAllWithoutSavingChanges(string question, string txtYes, string txtNo);
        string ShowSaveFileDialogForCover(string defaultFilename, string initialDirectory);
        string ShowSaveDialogForApplicationState();
        string[] ShowOpenFileDialogForPlaylist();
        string[] ShowOpenFileDialogForCovers(bool multiSelect);
        string[] ShowOpenFileDialogForApplicationState();
        string[] ShowOpenFileDialogForItems(FilterBuilder filters);
        /// <summary>
        /// The ref parameter lets the caller pass in a starting search option and read back
        /// whatever option the implementation leaves in it.
        /// </summary>
        string[] ShowOpenFolderDialogForItems(ref System.IO.SearchOption so);

        void ShowErrorMessage(string message);
        void ShowWarningMessage(string message);
        void ShowInformationMessage(string message);
        bool ShowYesNoQuestion(string question);
        bool ShowCancelableErrorMessage(string message);
        string ShowInputTextBoxWindow(string title, string label, string defaultValue, Func<string, string> normalizer);
        string ShowComboBoxWindow(string title, string label, IEnumerable source, bool isEditable, Func<string, string> normalizer);
        /// <summary>
        /// Settings is passed by ref, so the implementation may replace the caller's reference
        /// itself.
        /// </summary>
        string ShowSaveWorkspaceSettingsWindow(ref UserSettings settings);

        List<string> GetTagsToOverwrite(params string[] tags);
    }

    public enum OperationProcess {
        TagFromFingerprint, 
        GetLyrics, 
        OpenItemsFile, 
        OpenItemsFolder, 
        OpenItemsPlaylist, 
        OpenItemsApplicationState, 
        SaveItems, 
        SearchDuplicates
    }
}
