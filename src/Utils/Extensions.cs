/*
 * Searches the visual tree below an element for descendants whose type is T, walking it
 * depth-first through VisualTreeHelper.
 */
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;

namespace Torrent.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Yields every matching descendant in pre-order: each child comes before its own subtree,
        /// and a child's whole subtree comes before its next sibling. Matches nested inside other
        /// matches are yielded too.
        /// </summary>
        public static IEnumerable<DependencyObject> FindChildren<T>(this DependencyObject o)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(o);
            for (int childIndex = 0; childIndex < childCount; childIndex++)
            {
                var child = VisualTreeHelper.GetChild(o, childIndex);
                if (child is T) yield return child;
                foreach (var childOfT in child.FindChildren<T>())
                {
                    if (childOfT is T)
                        yield return childOfT;
                }

            }
            yield break;
        }

        /// <summary>
        /// Returns the first match in the same depth-first order as FindChildren, or null when the
        /// element has no descendant of type T.
        /// </summary>
        public static DependencyObject FindSingleChild<T>(this DependencyObject o)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(o);
            for (int childIndex = 0; childIndex < childCount; childIndex++)
            {
                var child = VisualTreeHelper.GetChild(o, childIndex);
                if (child is T) return child;
                foreach (var childOfT in child.FindChildren<T>())
                {
                    if (childOfT is T)
                        return childOfT;
                }

            }
            return null;
        }
    }
}
