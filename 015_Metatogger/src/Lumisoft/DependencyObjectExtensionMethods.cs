/*
 * Extension methods that search the WPF visual tree by type: one walks up through parents, one
 * searches depth-first downward for the first match, and one lazily yields every match below a
 * node. Each relies on VisualTreeHelper and recursion, so stack depth grows with the depth of the
 * tree.
 */
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;

namespace Lumisoft {
    public static class DependencyObjectExtensionMethods {
        public static T FindVisualAncestorByType<T>(this DependencyObject child) where T : DependencyObject {
            if (child is null)
                return null;
            if (child is T)
                return (T)child;
            // Recurses on the parent; at the root GetParent returns null, which the null check
            // above turns into a null result.
            return VisualTreeHelper.GetParent(child).FindVisualAncestorByType<T>();
        }

        public static T FindVisualChildByType<T>(this DependencyObject parent) where T : DependencyObject {
            if (parent is null)
                return null;
            if (parent is T t)
                return t;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
                var result = VisualTreeHelper.GetChild(parent, i).FindVisualChildByType<T>();
                if (result is not null)
                    return result;
            }

            return null;
        }

        public static IEnumerable<T> FindVisualChildrenByType<T>(this DependencyObject parent) where T : DependencyObject {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A matching child is yielded but its own descendants are not searched, so matches
                // nested under another match are skipped.
                if (child is T t)
                    yield return t;
                else {
                    foreach (T c in child.FindVisualChildrenByType<T>())
                        yield return c;
                }
            }
        }
    }
}
