/*
 * Holds the editable state of one tag: its descriptor, a selection flag and a text value.
 * PropertyChanged is raised only on real changes, which keeps bindings such as TagEditor's two-way
 * text binding in sync.
 */
using Metatogger.Data;
using System.ComponentModel;
using System.Windows.Input;

namespace Metatogger.Tools
{
	public sealed class TagField(TagDescriptor descriptor) : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;

		public TagDescriptor Descriptor { get; } = descriptor;

		/// <summary>
		/// True for the hints that TagEditor can turn into a suggestion ComboBox, although it does
		/// so for track numbers only in manual input.
		/// </summary>
		public bool UsesSuggestions => Descriptor.EditorHint is TagEditorHint.Genre or TagEditorHint.Language or TagEditorHint.TrackNumber;

		public bool HasStackedDetailsLabel => Descriptor.EditorHint == TagEditorHint.Lyrics || Descriptor.Category == TagCategory.User;

		private bool checkedState;
		public bool IsSelected
		{
			get => checkedState;
			set
			{
				if (checkedState == value)
					return;

				checkedState = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
				// Asks WPF to re-evaluate command CanExecute states after the selection changes.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		private string value = "";
		public string Value
		{
			get => value;
			set
			{
				// Assigning an equal string raises no notification.
				if (this.value == value)
					return;

				this.value = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
			}
		}
	}
}
