/*
 * Backs the options page: exposes the bundle's folder-change and feature-selection switches and a
 * browse command that writes the chosen folder to the main view model.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;

namespace Pridefen.Installer.BootstrapperApp.ViewModels;

public sealed partial class OptionsPageViewModel : PageViewModelBase
{
    public OptionsPageViewModel(MainViewModel main) : base(main) { }

    public bool AllowFolderChange => Main.Config.AllowFolderChange;
    public bool AllowFeatureSelection => Main.Config.AllowFeatureSelection;

    [RelayCommand]
    private void BrowseFolder()
    {
        var dlg = new SaveFileDialog
        {
            Title = "Wybierz folder docelowy",
            Filter = "Folder|*.this.directory",
            FileName = "Wybierz",
            CheckFileExists = false,
            CheckPathExists = true,
            OverwritePrompt = false,
            ValidateNames = false,
            InitialDirectory = Main.InstallFolder,
        };

        if (dlg.ShowDialog() == true)
        {
            // The file name from the dialog is dropped and only its directory is kept, so picking
            // C:\Apps\Wybierz sets InstallFolder to C:\Apps.
            var path = System.IO.Path.GetDirectoryName(dlg.FileName);
            if (!string.IsNullOrEmpty(path))
            {
                Main.InstallFolder = path;
            }
        }
    }
}
