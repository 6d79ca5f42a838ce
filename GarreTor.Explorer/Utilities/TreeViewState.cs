using System.Collections.Generic;
using System.Windows.Controls;

using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Keeps the expanded nodes and the selected node of the coverage tree across a reload. The
    /// tree restores them by Signature, since a reload builds new nodes.
    /// </summary>
    public class TreeViewState
    {
        public TreeViewState()
        {
            ClearTreeState();
        }

        public List<ICoverageViewNode> ExpandedNodes { get; private set; }

        public ICoverageViewNode SelectedNode { get; private set; }

        public void StoreTreeState(TreeViewItem top, ICoverageViewNode selected)
        {
            ClearTreeState();
            SelectedNode = selected;
            if (top != null) StoreExpandedNodes(top);
        }

        /// <summary>
        /// A new list is made, so a list handed out earlier keeps its nodes.
        /// </summary>
        public void ClearTreeState()
        {
            ExpandedNodes = new List<ICoverageViewNode>();
            SelectedNode = null;
        }

        private void StoreExpandedNodes(TreeViewItem item)
        {
            if (!item.IsExpanded)
                return;

            var node = item.DataContext as ICoverageViewNode;
            if (node != null) ExpandedNodes.Add(node);

            // Only children whose containers exist can be expanded.
            foreach (var child in item.Items)
            {
                var container = item.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (container != null) StoreExpandedNodes(container);
            }
        }
    }
}
