using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MIMICShared.Model;
using MIMICWPFLib.Model;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Helpers shared by the tree and list view models and their views.
    /// </summary>
    public static class TreeViewModelBase
    {
        /// <summary>
        /// True when both nodes stand for the same relation (see the relInfo overload). A null on
        /// either side never matches.
        /// </summary>
        public static bool SameRelation(TreeModelBase first, TreeModelBase second)
        {
            if (first == null || second == null)
                return false;

            return SameRelation(first.Relation, second.Relation);
        }

        /// <summary>
        /// Same name and same path, both ignoring case; a null path counts as empty.
        /// </summary>
        public static bool SameRelation(relInfo first, relInfo second)
        {
            if (first == null || second == null)
                return false;

            return SameNameAndPath(first.name, first.path, second.name, second.path);
        }

        public static bool SameRelation(RelationItem first, RelationItem second)
        {
            if (first == null || second == null)
                return false;

            return SameNameAndPath(first.Relation, first.Path, second.Relation, second.Path);
        }

        private static bool SameNameAndPath(string name1, string path1, string name2, string path2)
        {
            if (string.IsNullOrEmpty(name1) || string.IsNullOrEmpty(name2))
                return false;

            return string.Equals(name1, name2, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(path1 ?? string.Empty, path2 ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A double-click counts only with the left button and only when it lands on an item,
        /// not on a scroll bar or on an expander arrow (which double-click would toggle twice).
        /// </summary>
        public static bool ValidDoubleClick(MouseButtonEventArgs e)
        {
            if (e == null || e.ChangedButton != MouseButton.Left)
                return false;

            var element = e.OriginalSource as DependencyObject;
            while (element != null)
            {
                if (element is ScrollBar || element is ToggleButton)
                    return false;

                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return true;
        }
    }
}
