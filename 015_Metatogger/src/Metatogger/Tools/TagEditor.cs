/*
 * Hosts one editing control for a tag field. It picks a ComboBox with suggestion items for genre,
 * for language and, in manual input, for track number, and a TextBox otherwise. Changes to
 * IsManualInput, Field or TokenMenu rebuild the control through RefreshEditor, while changes to
 * File or HideEmpty only rebind its text through RefreshBinding. In manual input the text binds
 * two-way to the field's Value. Otherwise it shows the file's registered tag property one-way and
 * can collapse itself when that value is empty. The token menu goes on the inner text box, which
 * for a ComboBox is taken from its template.
 */
using DevExpress.Xpf.Bars;
using Metatogger.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Metatogger.Tools
{
	internal sealed class TagEditor : ContentControl
	{
		public bool IsManualInput
		{
			get => (bool)GetValue(IsManualInputProperty);
			set => SetValue(IsManualInputProperty, value);
		}

		public TagField? Field
		{
			get => (TagField?)GetValue(FieldProperty);
			set => SetValue(FieldProperty, value);
		}

		public AudioFile? File
		{
			get => (AudioFile?)GetValue(FileProperty);
			set => SetValue(FileProperty, value);
		}

		public bool HideEmpty
		{
			get => (bool)GetValue(HideEmptyProperty);
			set => SetValue(HideEmptyProperty, value);
		}

		public PopupMenu? TokenMenu
		{
			get => (PopupMenu?)GetValue(TokenMenuProperty);
			set => SetValue(TokenMenuProperty, value);
		}

		/// <summary>
		/// The control currently placed in Content; it stays null until a RefreshEditor call finds
		/// a Field.
		/// </summary>
		private Control? editor;

		public TagEditor()
		{
			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			VerticalContentAlignment = VerticalAlignment.Center;
			IsTabStop = false;
			Focusable = false;

			// Loading also rebuilds, so the editor is recreated each time the control is loaded
			// and not only when a property changes.
			Loaded += (_, _) => RefreshEditor();
		}

		private static void EditorChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) => ((TagEditor)source).RefreshEditor();

		private static void BindingChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) => ((TagEditor)source).RefreshBinding();

		/// <summary>
		/// Does nothing without a Field. Otherwise the old editor's bindings are cleared so it
		/// stops tracking its source, then a new control is created, put into Content and given its
		/// binding and token menu.
		/// </summary>
		private void RefreshEditor()
		{
			if (Field is null)
				return;

			if (editor is not null)
			{
				DependencyProperty property = editor is TextBox ? TextBox.TextProperty : ComboBox.TextProperty;

				BindingOperations.ClearBinding(editor, property);
				BindingOperations.ClearAllBindings(editor);
			}

			// Track number suggestions exist only in manual input; in display mode a track number
			// falls through to a plain TextBox.
			string? resourceKey = Field.Descriptor.EditorHint switch
			{
				TagEditorHint.Genre => "genresData",
				TagEditorHint.Language => "languagesData",
				TagEditorHint.TrackNumber when IsManualInput => "tracknumberData",
				_ => null
			};

			if (resourceKey is not null)
			{
				// Margins differ by mode: manual input pads 3 above and below, display mode pads 3
				// left and 4 right.
				ComboBox newEditor = new()
				{
					VerticalAlignment = VerticalAlignment.Center,
					Margin = IsManualInput ? new(0, 3, 0, 3) : new(3, 0, 4, 0)
				};

				newEditor.SetResourceReference(StyleProperty, "cbxBaseStyle");

				// If the resource is missing, the ComboBox is still used, just without items.
				if (TryFindResource(resourceKey) is object source)
					newEditor.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = source });

				this.editor = newEditor;
			}
			else
			{
				this.editor = new TextBox();
			}

			Content = editor;
			RefreshBinding();
			SetTokenMenu();
		}

		/// <summary>
		/// Clears the old text and Visibility bindings and resets Visibility to Visible before
		/// binding again, so an editor collapsed for an earlier file reappears.
		/// </summary>
		private void RefreshBinding()
		{
			if (editor is null || Field is null)
				return;

			DependencyProperty editorTextProperty = editor is TextBox ? TextBox.TextProperty : ComboBox.TextProperty;
			BindingOperations.ClearBinding(editor, editorTextProperty);
			BindingOperations.ClearBinding(this, VisibilityProperty);
			Visibility = Visibility.Visible;

			if (IsManualInput)
			{
				editor.SetBinding(editorTextProperty, new Binding(nameof(TagField.Value))
				{
					Source = Field,
					Mode = BindingMode.TwoWay,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

				return;
			}

			// Without a file, or when the tag name has no registered dependency property on
			// AudioFile, the text is emptied and, with HideEmpty, the editor is collapsed.
			if (File is null || !AudioFile.DependencyPropertiesTags.TryGetValue(Field.Descriptor.Name, out DependencyPropertiesRepository? registration))
			{
				editor.SetValue(editorTextProperty, "");

				if (HideEmpty)
					Visibility = Visibility.Collapsed;

				return;
			}

			PropertyPath path = new(registration.Property);
			// One-way, so in display mode typing in the control is never written back to the file.
			editor.SetBinding(editorTextProperty, new Binding() { Source = File, Path = path, Mode = BindingMode.OneWay });

			// Visibility follows the same property path through the null-or-zero converter, so it
			// changes as the file's value changes.
			if (HideEmpty)
				SetBinding(VisibilityProperty, new Binding() { Source = File, Path = path, Converter = emptyValueConverter });
		}

		public void RefreshFileBinding() => RefreshBinding();

		/// <summary>
		/// Applies the HideEmpty converter check to one file without needing a control; a name with
		/// no registered property counts as not visible.
		/// </summary>
		public static bool HasVisibleValue(AudioFile file, string name)
		{
			if (!AudioFile.DependencyPropertiesTags.TryGetValue(name, out DependencyPropertiesRepository? registration))
				return false;

			return ((Visibility)emptyValueConverter.Convert(file.GetValue(registration.Property), typeof(Visibility), null!, CultureInfo.InvariantCulture)) == Visibility.Visible;
		}

		private void SetTokenMenu()
		{
			// The token menu is attached only in manual input mode.
			if (!IsManualInput || TokenMenu is null || editor is null)
				return;

			TextBox? textBox = GetTextBox();

			if (textBox is not null)
				BarManager.SetDXContextMenu(textBox, TokenMenu);
		}

		/// <summary>
		/// ApplyTemplate builds the ComboBox template on demand, so PART_EditableTextBox can be
		/// found before the control is shown; the result is null when the template has no such
		/// TextBox.
		/// </summary>
		private TextBox? GetTextBox()
		{
			TextBox? textBox = editor as TextBox;
			ComboBox? comboBox = editor as ComboBox;

			if (comboBox is not null)
			{
				comboBox.ApplyTemplate();
				textBox = comboBox.Template?.FindName("PART_EditableTextBox", comboBox) as TextBox;
			}

			return textBox;
		}

		/// <summary>
		/// Focus and selection go to the inner text box; if none is found, nothing happens.
		/// </summary>
		public void FocusEditor(bool selectAll = false)
		{
			TextBox? textBox = GetTextBox();

			textBox?.Focus();

			if (selectAll)
				textBox?.SelectAll();
		}

		public static readonly DependencyProperty IsManualInputProperty = DependencyProperty.Register(nameof(IsManualInput), typeof(bool), typeof(TagEditor), new(false, EditorChanged));
		public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(nameof(Field), typeof(TagField), typeof(TagEditor), new(null, EditorChanged));
		public static readonly DependencyProperty FileProperty = DependencyProperty.Register(nameof(File), typeof(AudioFile), typeof(TagEditor), new(null, BindingChanged));
		public static readonly DependencyProperty HideEmptyProperty = DependencyProperty.Register(nameof(HideEmpty), typeof(bool), typeof(TagEditor), new(false, BindingChanged));
		public static readonly DependencyProperty TokenMenuProperty = DependencyProperty.Register(nameof(TokenMenu), typeof(PopupMenu), typeof(TagEditor), new(null, EditorChanged));

		/// <summary>
		/// Shared by the HideEmpty binding and HasVisibleValue so both judge emptiness the same
		/// way.
		/// </summary>
		private static readonly NullOrZeroToVisibilityConverter emptyValueConverter = new();
	}
}
