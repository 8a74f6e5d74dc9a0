using System.Windows.Controls;
using System.Windows.Input;

namespace Metatogger.Tools
{
	public static class MetatoggerCommands
	{
		/// <summary>
		/// Inserts its parameter (a "|tag|" token) at the caret of the text box it is sent to (the token menu's box).
		/// </summary>
		public static readonly RoutedUICommand InsertToken = new("Insert token", nameof(InsertToken), typeof(MetatoggerCommands));

		static MetatoggerCommands()
		{
			CommandManager.RegisterClassCommandBinding(typeof(TextBox), new CommandBinding(InsertToken, (s, e) =>
			{
				var box = (TextBox)s;
				box.SelectedText = (string)e.Parameter;
				box.CaretIndex = box.SelectionStart + box.SelectionLength;
				box.SelectionLength = 0;
			}, (s, e) => e.CanExecute = e.Parameter is string && !((TextBox)s).IsReadOnly));
		}
	}
}
