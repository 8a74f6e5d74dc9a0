/*
 * Renders the view model's RTF license file into the LicenseRtf control. It tries both when the
 * data context changes and when the page loads, since either may come first. The file is parsed
 * into a fresh FlowDocument, and any failure switches the view model to plain-text mode with an
 * error message.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pridefen.Installer.BootstrapperApp.ViewModels;

namespace Pridefen.Installer.BootstrapperApp.Views.Pages;

public partial class LicensePage : UserControl
{
    public LicensePage()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        Loaded += (_, _) => LoadRtfIfNeeded();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => LoadRtfIfNeeded();

    private void LoadRtfIfNeeded()
    {
        if (DataContext is not LicensePageViewModel vm)
        {
            return;
        }
        if (!vm.IsRtf || string.IsNullOrEmpty(vm.RtfFilePath))
        {
            return;
        }
        // Quietly skipped if the file disappeared after the view model resolved it.
        if (!File.Exists(vm.RtfFilePath))
        {
            return;
        }

        try
        {
            var doc = new FlowDocument();
            var range = new TextRange(doc.ContentStart, doc.ContentEnd);
            using (var fs = File.OpenRead(vm.RtfFilePath))
            {
                range.Load(fs, DataFormats.Rtf);
            }
            LicenseRtf.Document = doc;
        }
        catch (System.Exception ex)
        {
            vm.IsRtf = false;
            vm.LicenseContent = "Nie udało się wyświetlić regulaminu RTF: " + ex.Message;
        }
    }
}
