/*
 * Modal dialog that lets the user pick or type a value in a combo box and exposes it through
 * SelectedText once confirmed. The constructor fills the label and items and preselects the first
 * item. When the box is editable it forces upper case and, if a normalizer is given, rewrites the
 * text on every change. ValidateCommand is enabled only for non-blank text; executing it stores
 * the text and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace Metatogger.Windows;

public partial class InputComboBoxWindow : ThemedWindow
{
	public static readonly RoutedCommand ValidateCommand = new();

	private readonly Func<string, string>? Normalizer = null;

	public string? SelectedText { get; private set; } = null;

	public InputComboBoxWindow(string title, string label, System.Collections.IEnumerable source, bool isEditable, Func<string, string>? normalizer)
	{
		InitializeComponent();

		Title = title;
		tbInput.Text = label;
		cboBox.ItemsSource = source;
		cboBox.SelectedIndex = 0;
		cboBox.IsTextEditable = isEditable;
		// Upper casing applies only to typed text; a read-only list shows its items as they are.
		cboBox.CharacterCasing = isEditable ? CharacterCasing.Upper : CharacterCasing.Normal;
		if (isEditable && normalizer != null)
		{
			Normalizer = normalizer;
			cboBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));
		}
	}

	private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
	{
		var src = (TextBox)e.OriginalSource;
		var before = src.Text;
		// Assigning src.Text below raises this handler again; the repeat stops once the normalizer
		// returns its input unchanged.
		var after = Normalizer!(before);
		if (after != before)
		{
			src.Text = after;
			var firstChanged = e.Changes.First();
			// The caret goes to the end of the edit, shifted left by the characters the normalizer
			// removed: an edit at offset 2 adding 1 character, with text shrinking from 5 to 4,
			// gives 2 + 1 - 1 = 2.
			src.CaretIndex = Math.Max(0, firstChanged.Offset + firstChanged.AddedLength - (before.Length - after.Length));
		}
	}

	private void CanValidate(object sender, CanExecuteRoutedEventArgs e)
	{
		e.CanExecute = !string.IsNullOrWhiteSpace(cboBox.Text);
	}

	private void ValidateExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		SelectedText = cboBox.Text;
		DialogResult = true;
	}
}
