/*
 * Walks up the WPF visual tree from a given element by recursing through
 * VisualTreeHelper.GetParent, returning the nearest ancestor of type T, or null at the root.
 */
using System.Windows;
using System.Windows.Media;

namespace MIMICWPFLib.Infrastructure
{
    public static class UIHelper
    {
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            var parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            
            return FindVisualParent<T>(parentObject);
        }
    }
}
