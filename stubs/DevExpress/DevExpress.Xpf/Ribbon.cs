// Stand-in for DevExpress.Xpf.Ribbon: ribbon window, ribbon, backstage and status bar as plain WPF elements
// (Window, Control, Button, ContentControl) holding their items; no ribbon rendering. Only the members the projects call.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Core.ThemedWindow
    {
    }

    [ContentProperty(nameof(Categories))]
    public class RibbonControl : Control
    {
        public static readonly DependencyProperty ApplicationMenuProperty =
            DependencyProperty.Register(nameof(ApplicationMenu), typeof(object), typeof(RibbonControl));

        public object ApplicationMenu
        {
            get => GetValue(ApplicationMenuProperty);
            set => SetValue(ApplicationMenuProperty, value);
        }

        public bool IsApplicationMenuOpen { get; private set; }

        public Collection<RibbonDefaultPageCategory> Categories { get; } = new();

        public void CloseApplicationMenu()
        {
            IsApplicationMenuOpen = false;
            if (ApplicationMenu is BackstageViewControl backstage)
                backstage.Visibility = Visibility.Collapsed;
        }
    }

    [ContentProperty(nameof(Items))]
    public class BackstageViewControl : Control
    {
        public Collection<object> Items { get; } = new();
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
    }

    public class RibbonStatusBarControl : Control
    {
        public Collection<BarItem> RightItems { get; } = new();
    }
}
