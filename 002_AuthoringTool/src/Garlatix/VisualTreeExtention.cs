using System.Windows;
using System.Windows.Media;

namespace Garlatix
{
    /// <summary>
    /// Walks the visual tree up to an ancestor or down to a descendant.
    /// </summary>
    public static class VisualTreeExtention
    {
        /// <summary>
        /// The nearest ancestor of type T, or null. Elements outside the visual tree (text
        /// elements) are walked through their logical parent.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The first descendant of type T, depth first, or null.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            int count = element is Visual ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (int i = 0; i < count; i++)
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
        /// The element below root (root included) whose Uid is uid, or null.
        /// </summary>
        public static DependencyObject FindUid(this DependencyObject root, string uid)
        {
            if (root is UIElement element && element.Uid == uid)
            {
                return element;
            }

            int count = root is Visual ? VisualTreeHelper.GetChildrenCount(root) : 0;
            for (int i = 0; i < count; i++)
            {
                var found = VisualTreeHelper.GetChild(root, i).FindUid(uid);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(element);
            }
            return element == null ? null : LogicalTreeHelper.GetParent(element);
        }
    }
}
