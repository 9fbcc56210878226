using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace NORSANEX.Helpers
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T, depth first, or null.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = element is Visual || element is Visual3D ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.GetVisualChild<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// All descendants of type T, depth first.
        /// </summary>
        public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = element is Visual || element is Visual3D ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var descendant in child.GetVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The nearest ancestor of type T, or null. Content elements such as a Run are followed
        /// up through their logical parent until the visual tree is reached.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = _Parent(element);
            while (parent != null && !(parent is T))
            {
                parent = _Parent(parent);
            }
            return parent as T;
        }

        private static DependencyObject _Parent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element);
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
