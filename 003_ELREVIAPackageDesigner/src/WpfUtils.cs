/*
 * Walks up the WPF visual tree from an element, the element itself included, and returns the first
 * object of type T, or null once past the root.
 */
using System.Windows;
using System.Windows.Media;

namespace ELREVIA.PackageDesigner
{
    public static class WpfUtils
    {
        public static T FindAncestor<T>(this DependencyObject from)
            where T : class
        {
            if (from == null)
            {
                return null;
            }

            T possibleAncestor = from as T;
            if (possibleAncestor != null)
            {
                return possibleAncestor;
            }

            return FindAncestor<T>(VisualTreeHelper.GetParent(from));
        }
    }
}
