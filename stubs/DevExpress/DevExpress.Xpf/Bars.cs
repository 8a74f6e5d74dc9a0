// Stand-in for DevExpress.Xpf.Bars: bar items as FrameworkContentElements with the bound properties as dependency
// properties, a PopupMenu that is a WPF ContextMenu showing them, and the gallery. Only the members the projects call.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Bars
{
    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(BarItem));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(BarItem));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(BarItem));
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(BarItem), new PropertyMetadata(true));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public new bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarSplitButtonItem : BarButtonItem
    {
    }

    public class BarStaticItem : BarItem
    {
    }

    public class BarItemSeparator : BarItem
    {
    }

    /// <summary>A context menu whose items are bar items; each shows as a MenuItem (a separator as a Separator).</summary>
    public class PopupMenu : ContextMenu
    {
        public new ObservableCollection<BarItem> Items { get; } = new();

        public PopupMenu()
        {
            Items.CollectionChanged += (_, _) =>
            {
                base.Items.Clear();
                foreach (var item in Items)
                {
                    if (item is BarItemSeparator)
                    {
                        base.Items.Add(new Separator());
                        continue;
                    }
                    base.Items.Add(new MenuItem
                    {
                        Header = item.Content,
                        Command = item.Command,
                        CommandParameter = item.CommandParameter,
                        ToolTip = item.ToolTip
                    });
                }
            };
        }
    }

    public static class BarManager
    {
        public static void SetDXContextMenu(UIElement element, PopupMenu menu)
        {
            if (element is FrameworkElement fe)
                fe.ContextMenu = menu;
        }
    }

    public class GalleryItem : FrameworkContentElement
    {
        public object Caption { get; set; }
        public object Hint { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class GalleryItemGroup : FrameworkContentElement
    {
        public ObservableCollection<GalleryItem> Items { get; } = new();
    }

    public class GalleryItemEventArgs : RoutedEventArgs
    {
        public GalleryItemEventArgs(GalleryItem item) => Item = item;

        public GalleryItem Item { get; }
    }

    public delegate void GalleryItemEventHandler(object sender, GalleryItemEventArgs e);

    [ContentProperty(nameof(Groups))]
    public class Gallery : FrameworkContentElement
    {
        public ObservableCollection<GalleryItemGroup> Groups { get; } = new();

        public event GalleryItemEventHandler ItemClick;

        /// <summary>Raised by the view when an item is clicked.</summary>
        public void RaiseItemClick(GalleryItem item) => ItemClick?.Invoke(this, new GalleryItemEventArgs(item));
    }
}
