using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Extensions
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// The container of an item at any depth of the tree (TreeView's own generator only knows the
        /// top level); null when the item or a branch above it has no container yet.
        /// </summary>
        public static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        private static TreeViewItem ContainerFromItem(ItemContainerGenerator generator, ItemCollection items, object item)
        {
            var container = generator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                return container;
            }
            foreach (object child in items)
            {
                var parent = generator.ContainerFromItem(child) as TreeViewItem;
                if (parent == null)
                {
                    continue;
                }
                container = ContainerFromItem(parent.ItemContainerGenerator, parent.Items, item);
                if (container != null)
                {
                    return container;
                }
            }
            return null;
        }
    }
}
