/*
 * Wires a cover-art list to a presenter that is also its data context. Files dropped on the list
 * go to the presenter, the list jumps back to its top after each binding update, and a combo box
 * offers three cover storage modes.
 */
using System.Windows;
using System.Windows.Controls;

using Metatogger.Data;
using Metatogger.Properties;

namespace Metatogger.Tools
{
    public partial class CoverTool : UserControl, ICoverToolView
    {
        public CoverTool()
        {
            InitializeComponent();

            // The presenter gets this control as its view, so that both share one instance.
            CoverToolPresenter presenter = new CoverToolPresenter(this);

            DataContext = presenter;

            lstCovers.Drop += (sender, e) =>
            {
                presenter.GetCovers((string[])e.Data.GetData(DataFormats.FileDrop));
            };

            lstCovers.TargetUpdated += (sender, e) =>
            {
                // The guard is needed because Items[0] throws on an empty list.
                if (lstCovers.Items.Count > 0)
                {
                    lstCovers.ScrollIntoView(lstCovers.Items[0]);
                }
            };

            // Each entry pairs a storage mode with its display text, and the external-file text
            // includes the configured default filename.
            cbxCoverSaveMode.ItemsSource = new[]
            {
                new Descriptor<CoverArtStorage>(CoverArtStorage.EmbeddedTag, ResourceStrings.SaveCoverInTag),
                new Descriptor<CoverArtStorage>(CoverArtStorage.ExternalFile, string.Format(ResourceStrings.SaveCoverInFolderWithDefaultFilename, SystemSettings.Instance.DefaultCoverArtFilename)),
                new Descriptor<CoverArtStorage>(CoverArtStorage.CustomExternalFile, ResourceStrings.SaveCoverInFolder)
            };
        }

        public Cover SelectedCover
        {
            get
            {
                return (Cover)lstCovers.SelectedItem;
            }
        }
    }
}
