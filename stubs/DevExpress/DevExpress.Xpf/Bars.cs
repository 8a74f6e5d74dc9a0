// Stand-in for DevExpress.Xpf.Bars: bar items as FrameworkContentElements with the bound properties as dependency
// properties, each shown by a plain WPF view (button, text, separator) that its bar builds; a PopupMenu that is a WPF
// ContextMenu showing them; the gallery as a list of buttons. Only the members the projects call.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        /// <summary>The view of the item in a bar; the item takes the bar's DataContext for its own bindings.</summary>
        internal FrameworkElement CreateView(FrameworkElement bar)
        {
            if (BindingOperations.GetBinding(this, DataContextProperty) == null)
                SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = bar });
            var view = CreateView();
            view.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(IsVisible)) { Source = this, Converter = new BooleanToVisibilityConverter() });
            view.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(ToolTip)) { Source = this });
            return view;
        }

        protected virtual FrameworkElement CreateView()
        {
            var text = new ContentControl { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            text.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { Source = this });
            return text;
        }
    }

    public class BarButtonItem : BarItem
    {
        protected override FrameworkElement CreateView()
        {
            var button = new Button { Margin = new Thickness(2, 0, 2, 0) };
            button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { Source = this });
            button.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(Command)) { Source = this });
            button.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(CommandParameter)) { Source = this });
            return button;
        }
    }

    public class BarSplitButtonItem : BarButtonItem
    {
    }

    public class BarStaticItem : BarItem
    {
    }

    public class BarItemSeparator : BarItem
    {
        protected override FrameworkElement CreateView() => new Separator();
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

        internal FrameworkElement CreateView()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var group in Groups)
                group.Items.CollectionChanged += (_, _) => Refresh(panel);
            Refresh(panel);
            return panel;
        }

        private void Refresh(StackPanel panel)
        {
            panel.Children.Clear();
            foreach (var item in Groups.SelectMany(g => g.Items))
            {
                var button = new Button { Content = item.Caption, ToolTip = item.Hint, Margin = new Thickness(2, 0, 2, 0) };
                button.Click += (_, _) => ItemClick?.Invoke(this, new GalleryItemEventArgs(item));
                panel.Children.Add(button);
            }
        }
    }
}
