// Stand-in for DevExpress.Xpf.Ribbon: the ribbon shows as a plain tool bar (a menu button opening the backstage in a
// popup, then one ToolBar per page group), the status bar as a DockPanel of its items. Bar items get the ribbon's
// DataContext, so their bindings work. Only the members the projects call.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Core.ThemedWindow
    {
    }

    [ContentProperty(nameof(Categories))]
    public class RibbonControl : ContentControl
    {
        public static readonly DependencyProperty ApplicationMenuProperty =
            DependencyProperty.Register(nameof(ApplicationMenu), typeof(object), typeof(RibbonControl));

        private readonly Popup menu = new() { StaysOpen = false, Placement = PlacementMode.Bottom };
        private readonly ToggleButton menuButton = new() { Content = "\u2261", MinWidth = 30 };

        public RibbonControl()
        {
            menu.PlacementTarget = menuButton;
            menuButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Popup.IsOpen)) { Source = menu, Mode = BindingMode.TwoWay });
            Loaded += (_, _) => Build();
        }

        public object ApplicationMenu
        {
            get => GetValue(ApplicationMenuProperty);
            set => SetValue(ApplicationMenuProperty, value);
        }

        public Collection<RibbonDefaultPageCategory> Categories { get; } = new();

        public void CloseApplicationMenu() => menu.IsOpen = false;

        /// <summary>
        /// Built once, on the first Loaded event, and skipped when Content is already set, so
        /// pages, groups or items added later never appear, unlike the DevExpress ribbon, which
        /// follows changes to its collections.
        /// </summary>
        private void Build()
        {
            if (Content != null)
                return;
            var tray = new ToolBarTray();
            var head = new ToolBar();
            head.Items.Add(menuButton);
            tray.ToolBars.Add(head);
            menu.Child = new Border { Child = ApplicationMenu as UIElement, Background = SystemColors.ControlBrush };
            // The groups of every page sit side by side at once, with no page headers, unlike the
            // DevExpress ribbon, which shows only the selected page's groups under its tab.
            foreach (var group in Categories.SelectMany(c => c.Pages).SelectMany(p => p.Groups))
            {
                var bar = new ToolBar();
                foreach (var item in group.Items)
                    bar.Items.Add(item.CreateView(this));
                tray.ToolBars.Add(bar);
            }
            Content = new System.Windows.Controls.Grid { Children = { tray, menu } };
        }
    }

    [ContentProperty(nameof(Items))]
    public class BackstageViewControl : ItemsControl
    {
    }

    public class BackstageButtonItem : Button
    {
    }

    public class BackstageTabItem : ContentControl
    {
    }

    [ContentProperty(nameof(Pages))]
    public class RibbonDefaultPageCategory : FrameworkContentElement
    {
        public Collection<RibbonPage> Pages { get; } = new();
    }

    [ContentProperty(nameof(Groups))]
    public class RibbonPage : FrameworkContentElement
    {
        public Collection<RibbonPageGroup> Groups { get; } = new();
    }

    [ContentProperty(nameof(Items))]
    public class RibbonPageGroup : FrameworkContentElement
    {
        public Collection<BarItem> Items { get; } = new();
    }

    public class RibbonGalleryBarItem : BarItem
    {
        public Gallery Gallery { get; set; }

        protected override FrameworkElement CreateView() => Gallery?.CreateView() ?? new ContentControl();
    }

    public class RibbonStatusBarControl : ContentControl
    {
        public RibbonStatusBarControl() => Loaded += (_, _) => Build();

        public Collection<BarItem> LeftItems { get; } = new();

        public Collection<BarItem> RightItems { get; } = new();

        private void Build()
        {
            if (Content != null)
                return;
            var panel = new DockPanel { LastChildFill = false, Margin = new Thickness(4, 2, 4, 2) };
            foreach (var item in RightItems)
            {
                var view = item.CreateView(this);
                DockPanel.SetDock(view, Dock.Right);
                panel.Children.Add(view);
            }
            foreach (var item in LeftItems)
                panel.Children.Add(item.CreateView(this));
            Content = panel;
        }
    }
}
