/*
 * Modal dialog asking for one line of text and exposing it through InputText once confirmed. The
 * default value starts fully selected, so typing replaces it. An optional normalizer rewrites the
 * text on every change. An optional validator, together with a non-blank check, decides whether
 * ValidateCommand is enabled, so OK can only confirm text that passes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace Metatogger.Windows;

public partial class InputTextBoxWindow : ThemedWindow
{
	public static readonly RoutedCommand ValidateCommand = new();

	private readonly Func<string, string>? Normalize = null;
	private readonly Func<string, bool>? Validate = null;

	public string? InputText { get; private set; } = null;

	public InputTextBoxWindow(string title, string label, string defaultValue, Func<string, string>? normalizer, Func<string, bool>? validator)
	{
		InitializeComponent();

		txtInput.Text = defaultValue;
		txtInput.SelectAll();
		Title = title;
		tbInput.Text = label;
		if (normalizer != null)
		{
			Normalize = normalizer;
			txtInput.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(TextBox_TextChanged));
		}
		// A null validator means any non-blank text is accepted.
		Validate = validator;
	}

	private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
	{
		var src = (TextBox)e.OriginalSource;
		var before = src.Text;
		// Assigning src.Text below raises this handler again; it settles once the normalizer
		// returns its input unchanged.
		var after = Normalize!(before);
		if (after != before)
		{
			src.Text = after;
			var firstChanged = e.Changes.First();
			// Places the caret after the edit, moved back by however many characters normalizing
			// removed, and never below 0.
			src.CaretIndex = Math.Max(0, firstChanged.Offset + firstChanged.AddedLength - (before.Length - after.Length));
		}
	}

	private void CanValidate(object sender, CanExecuteRoutedEventArgs e)
	{
		e.CanExecute = !string.IsNullOrWhiteSpace(txtInput.Text) && (Validate == null || Validate(txtInput.Text));
	}

	private void ValidateExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		InputText = txtInput.Text;
		DialogResult = true;
	}
}
