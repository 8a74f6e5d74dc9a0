// Stand-in for the DevExpress WPF members that the migration assistant (001) calls and the tagger does not:
// DXMessageBox (shown as the plain WPF MessageBox), GridColumnWidth (a width in pixels) and the column chooser
// of TableView (a small window with one check box per grid column). Only these members.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, button, icon);
    }
}

namespace DevExpress.Xpf.Grid
{
    /// <summary>Width of a grid column in pixels; converts to the stand-in column's double width.</summary>
    public readonly struct GridColumnWidth
    {
        public GridColumnWidth(double value) => Value = value;

        public double Value { get; }

        public static implicit operator double(GridColumnWidth width) => width.Value;

        public static implicit operator GridColumnWidth(double value) => new(value);
    }

    public static class TableViewColumnChooser
    {
        /// <summary>Shows a window listing the grid's columns; unticking one hides it.</summary>
        public static void ShowColumnChooser(this TableView view)
        {
            var grid = view?.Grid;
            if (grid == null)
                return;
            var list = new StackPanel { Margin = new Thickness(12) };
            foreach (var column in grid.Columns.ToList())
            {
                var box = new CheckBox { Content = column.Header ?? column.FieldName, IsChecked = column.Visible, Margin = new Thickness(0, 2, 0, 2) };
                box.Checked += (_, _) => column.Visible = true;
                box.Unchecked += (_, _) => column.Visible = false;
                list.Children.Add(box);
            }
            new Window
            {
                Title = "Kolumny",
                Content = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxHeight = 600,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(grid),
                ShowInTaskbar = false,
            }.Show();
        }
    }
}
