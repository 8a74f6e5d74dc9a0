/*
 * Dialog that edits two cover-resize settings, which side to constrain and the maximum pixel size,
 * loaded from SystemSettings.Instance on open and written back on OK.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using Metatogger.Properties;

namespace Metatogger.Windows;

public partial class InputReduceCoverSizeWindow : ThemedWindow
{
	public InputReduceCoverSizeWindow()
	{
		InitializeComponent();

		cboSide.ItemsSource = new[] { new Descriptor<Side>(Side.Width, ResourceStrings.Width), new Descriptor<Side>(Side.Height, ResourceStrings.Height) };
		cboSide.EditValue = Data.SystemSettings.Instance.CoverSideToConstrain;
		txtPixel.EditValue = Data.SystemSettings.Instance.MaxCoverSize;
	}

	private void btnOk_Click(object sender, RoutedEventArgs e)
	{
		Data.SystemSettings.Instance.CoverSideToConstrain = (Side)cboSide.EditValue;
		// The editor may report an int or a decimal; a decimal is truncated toward zero, so 512.9
		// becomes 512.
		Data.SystemSettings.Instance.MaxCoverSize = txtPixel.EditValue is int pixel ? pixel : decimal.ToInt32((decimal)txtPixel.EditValue);

		DialogResult = true;
	}
}
