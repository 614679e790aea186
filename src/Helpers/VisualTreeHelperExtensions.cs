using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Searches of the visual tree.
    /// </summary>
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// All descendants of the given type, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                    yield return match;

                foreach (var descendant in child.FindVisualChildren<T>())
                    yield return descendant;
            }
        }
    }
}
