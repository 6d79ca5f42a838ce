using System.Collections.Generic;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.View
{
    /// <summary>
    /// A node of the coverage tree: an element, its parent node and the children the view shows.
    /// </summary>
    public interface ICoverageViewNode : ICoverageSupportStatistics
    {
        ICoverageViewElement Item { get; }
        ICoverageViewNode Parent { get; }

        /// <summary>
        /// The child nodes, after the view's filter and sort styles; excluded children only while
        /// the head node shows them.
        /// </summary>
        IList<ICoverageViewNode> Children { get; }

        bool IsExcluded { get; }
        NodeCoverageState NodeCoverageState { get; }
        string DisplayName { get; }

        /// <summary>
        /// Whether the tree shows excluded nodes; held by the head node for the whole tree.
        /// </summary>
        bool ShowExcludedNodes { get; set; }
    }

    public interface ICoverageViewHeadNode : ICoverageViewNode
    {
    }

    public interface ICoverageViewNamespaceNode : ICoverageViewNode
    {
    }

    public interface ICoverageViewClassNode : ICoverageViewNode
    {
    }

    public interface ICoverageViewPropertyNode : ICoverageViewNode
    {
    }

    public interface ICoverageViewMethodNode : ICoverageViewNode
    {
    }

    public interface ICoverageViewInstrumentedPointNode : ICoverageViewNode
    {
    }
}
