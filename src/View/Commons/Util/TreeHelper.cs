using System.Windows;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class TreeHelper
    {
        /// <summary>The nearest visual ancestor of type T, or null.</summary>
        public static T FindVisualAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = element == null ? null : VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }

        /// <summary>The first visual descendant of type T (depth first), or null.</summary>
        public static T GetVisualChild<T>(this DependencyObject element) where T : DependencyObject => FindVisualChild<T>(element);

        /// <summary>The first visual descendant of type T (depth first) whose Name is <paramref name="name"/> when given; or null.</summary>
        internal static T FindVisualChild<T>(DependencyObject element, string name = null) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found && (name == null || (child as FrameworkElement)?.Name == name)) return found;
                var deeper = FindVisualChild<T>(child, name);
                if (deeper != null) return deeper;
            }
            return null;
        }
    }
}
