// Stand-in for DevExpress.Xpf.Core (ThemedWindow, DXSplashScreen, LayoutHelper), plus the XAML namespace
// mappings of the five DevExpress schemas. Plain WPF underneath; only the members the projects call.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]

namespace DevExpress.Xpf.Core
{
    /// <summary>A plain WPF window.</summary>
    public class ThemedWindow : Window
    {
    }

    /// <summary>No splash screen is ever shown by the stand-in, so closing it does nothing.</summary>
    public static class DXSplashScreen
    {
        public static void Close()
        {
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>First element of type T below root in the visual (or logical) tree, root included.</summary>
        public static T FindElementByType<T>(FrameworkElement root) where T : FrameworkElement
        {
            if (root == null)
                return null;
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count != 0)
            {
                var current = queue.Dequeue();
                if (current is T found)
                    return found;
                var children = new List<DependencyObject>();
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                        children.Add(VisualTreeHelper.GetChild(current, i));
                if (children.Count == 0)
                    children.AddRange(LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>());
                foreach (var child in children)
                    queue.Enqueue(child);
            }
            return null;
        }

        /// <summary>Nearest ancestor of type T (the element itself when includeStartObject), stopping at stopSearchNode.</summary>
        public static T FindLayoutOrVisualParentObject<T>(DependencyObject child, bool includeStartObject, DependencyObject stopSearchNode) where T : DependencyObject
        {
            var current = includeStartObject ? child : GetParent(child);
            while (current != null && current != stopSearchNode)
            {
                if (current is T found)
                    return found;
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
                return null;
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
