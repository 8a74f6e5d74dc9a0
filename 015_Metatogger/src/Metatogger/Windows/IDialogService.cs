/*
 * Abstraction over the application's dialogs, so other code can ask questions, show messages, and
 * pick files, folders or input text without using window classes directly. String and array
 * results carry the chosen paths or the text the user entered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Metatogger.Business;
using Metatogger.Data;

namespace Metatogger.Windows;

public interface IDialogService
{
    bool DownloadNewVersion();
    bool DeleteScript(string scriptName);
    bool ResetSettings();
    /// <summary>
    /// The nullable result allows a third answer besides yes and no.
    /// </summary>
    bool? OverwriteExistingTags(string tagToOverwrite);
    bool ProcessAllWithoutSavingChanges(string question, string verb);
    string ShowSaveFileDialogForCover(string defaultFilename, string initialDirectory);
    string ShowSaveDialogForApplicationState();
    string ShowSaveDialogForExportData();
    string[] ShowOpenFileDialogForCovers(bool multiSelect);
    string[] ShowOpenFileDialogForApplicationState();
    string[] ShowOpenFileDialogForItems(FilterBuilder filters);
    /// <summary>
    /// The search option is passed by reference, so the dialog can change the caller's choice of
    /// whether subfolders are searched.
    /// </summary>
    string[] ShowOpenFolderDialogForItems(ref SearchOption so);
    void ShowErrorMessage(string message);
    void ShowWarningMessage(string message);
    void ShowInformationMessage(string message);
    bool ShowCancelableErrorMessage(string message);
    string ShowInputTextBoxWindow(string title, string label, string defaultValue, Func<string, string> normalizer, Func<string, bool> validator);
    string ShowComboBoxWindow(string title, string label, IEnumerable source, bool isEditable, Func<string, string> normalizer);
    /// <summary>
    /// The settings are also passed by reference, so the caller receives the flag set as it stands
    /// after the dialog.
    /// </summary>
    string ShowSaveWorkspaceSettingsWindow (ref UserSettings settings);
    List<string> GetTagsToOverwrite(params ReadOnlySpan<string> tags);
    bool ShowReduceCoverSizeWindow();
}
