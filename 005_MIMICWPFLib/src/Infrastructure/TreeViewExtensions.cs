using System.Windows.Controls;

namespace MIMICWPFLib.Infrastructure
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// The TreeViewItem that shows the item at any depth of the tree, or null when no container
        /// has been generated for it (for example inside a collapsed branch).
        /// </summary>
        public static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            if (treeView == null || item == null)
                return null;

            return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        private static TreeViewItem ContainerFromItem(ItemContainerGenerator generator, ItemCollection items, object item)
        {
            var container = generator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
                return container;

            foreach (var child in items)
            {
                var parent = generator.ContainerFromItem(child) as TreeViewItem;
                if (parent == null)
                    continue;

                container = ContainerFromItem(parent.ItemContainerGenerator, parent.Items, item);
                if (container != null)
                    return container;
            }

            return null;
        }
    }
}
