/*
 * Builds and keeps the coverage tree shown for a view, one node per element, made on demand from
 * the element hierarchy. Each node makes its child list the first time it is read, from the
 * element's child elements, filtered by the head node's show-excluded flag and put in order by the
 * view setting's styles. Nodes are cached per element in their parent, so a later Refresh reuses
 * the same objects and only inserts, removes or moves entries in the observable list. The
 * show-excluded flag lives only on the head node; changing it refreshes the whole tree from the
 * top.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// A node of the coverage tree: view, module, namespace, class (nested classes beneath),
    /// property, method, sequence point. Its children follow the view's filters and styles; a
    /// child keeps its node while the tree is shown again, so expanded nodes stay expanded.
    /// </summary>
    public class CoverageViewNode : ICoverageViewNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Cache of the nodes made for each child element. Entries are never removed, so an element
        /// hidden by a filter gets its old node back when it is shown again.
        /// </summary>
        private readonly Dictionary<CoverageViewElement, CoverageViewNode> _nodes = new Dictionary<CoverageViewElement, CoverageViewNode>();
        private readonly CoverageViewElement _item;
        /// <summary>
        /// Stays null until Children is first read; Refresh reorders only lists that already exist.
        /// </summary>
        private ObservableCollection<ICoverageViewNode> _children;

        private CoverageViewNode(CoverageViewElement item, CoverageViewNode parent)
        {
            _item = item;
            ParentNode = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal CoverageViewNode ParentNode { get; private set; }

        public ICoverageViewElement Item { get { return _item; } }
        public ICoverageViewNode Parent { get { return ParentNode; } }
        public string Signature { get { return _item.Signature; } }
        public ICoverageTrend Trends { get { return _item.Trends; } }
        public bool IsExcluded { get { return _item.IsExcluded; } }
        public NodeCoverageState NodeCoverageState { get { return _item.NodeCoverageState; } }
        public string DisplayName { get { return _item.DisplayName; } }

        /// <summary>
        /// Every node reads and writes this flag on the head node, so one setting governs the whole
        /// tree.
        /// </summary>
        public virtual bool ShowExcludedNodes
        {
            get { return Head.ShowExcludedNodes; }
            set { Head.ShowExcludedNodes = value; }
        }

        private CoverageViewNode Head
        {
            // Follows ParentNode up to the node that has no parent.
            get { return ParentNode == null ? this : ParentNode.Head; }
        }

        public IList<ICoverageViewNode> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<ICoverageViewNode>(ArrangedChildren());
                }
                return _children;
            }
        }

        private List<ICoverageViewNode> ArrangedChildren()
        {
            // Read once, so the filter lambda does not walk up to the head for each element.
            bool showExcluded = ShowExcludedNodes;
            var elements = ChildElements(_item).Where(e => showExcluded || !e.IsExcluded);
            // NodeFor turns each arranged element into its cached node, so the same element always
            // gives back the same object.
            return ViewStyles.Arrange(elements, _item.View.ViewSetting).Select(NodeFor).ToList();
        }

        /// <summary>
        /// Chooses the node subclass by element type; a View becomes the head and its parent is
        /// ignored. Module elements and any other type fall to a plain node.
        /// </summary>
        internal static CoverageViewNode Create(CoverageViewElement item, CoverageViewNode parent)
        {
            switch (item.ElementType)
            {
                case CoverageViewElementType.View: return new HeadNode(item);
                case CoverageViewElementType.Namespace: return new NamespaceNode(item, parent);
                case CoverageViewElementType.Class: return new ClassNode(item, parent);
                case CoverageViewElementType.Property: return new PropertyNode(item, parent);
                case CoverageViewElementType.Method: return new MethodNode(item, parent);
                case CoverageViewElementType.InstrumentedPoint: return new PointNode(item, parent);
                default: return new CoverageViewNode(item, parent);
            }
        }

        /// <summary>
        /// Brings the shown children in line with the filters and styles in place: the nodes that
        /// stay keep their objects, so the tree keeps their items, expansion and selection.
        /// </summary>
        internal void Refresh()
        {
            // With no list made yet, only the events and the recursion below take place.
            if (_children != null)
            {
                var wanted = ArrangedChildren();
                var kept = new HashSet<ICoverageViewNode>(wanted);
                // Removes from the end, so entries not yet checked keep their indices.
                for (int i = _children.Count - 1; i >= 0; i--)
                {
                    if (!kept.Contains(_children[i])) _children.RemoveAt(i);
                }
                // After removal every remaining child is also in wanted, so placing wanted[i] at i
                // yields the wanted order. Example: children [A,B,C], wanted [C,A]: B is removed,
                // giving [A,C]; C is found at 1 and moved to 0, giving [C,A]; A is already at 1.
                for (int i = 0; i < wanted.Count; i++)
                {
                    int at = _children.IndexOf(wanted[i]);
                    if (at < 0) _children.Insert(i, wanted[i]);
                    else if (at != i) _children.Move(at, i);
                }
            }
            // Tells bindings to read these values from the element again, since filters can change
            // them.
            OnPropertyChanged("IsExcluded");
            OnPropertyChanged("NodeCoverageState");
            // Recurses into every cached node, including hidden ones, so they are current when
            // shown again.
            foreach (var node in _nodes.Values)
            {
                node.Refresh();
            }
        }

        private ICoverageViewNode NodeFor(CoverageViewElement element)
        {
            CoverageViewNode node;
            if (!_nodes.TryGetValue(element, out node))
            {
                node = Create(element, this);
                _nodes.Add(element, node);
            }
            return node;
        }

        private static IEnumerable<CoverageViewElement> ChildElements(CoverageViewElement item)
        {
            if (item is CoverageView view) return view.ModuleList;
            if (item is CoverageViewModule module) return module.NamespaceList;
            // Only top-level classes; nested classes appear beneath their enclosing class.
            if (item is CoverageViewNamespace ns) return ns.ClassList.Where(c => c.ParentClassElement == null);
            if (item is CoverageViewClass cls)
            {
                // Nested classes, then properties, then methods that belong to no property;
                // property methods appear under their property.
                return cls.NestedList.Cast<CoverageViewElement>()
                    .Concat(cls.PropertyList)
                    .Concat(cls.MethodList.Where(m => m.Property == null));
            }
            if (item is CoverageViewProperty property) return property.MethodList;
            if (item is CoverageViewMethod method) return method.SequencePointList;
            return Enumerable.Empty<CoverageViewElement>();
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return DisplayName;
        }

        private class HeadNode : CoverageViewNode, ICoverageViewHeadNode
        {
            private bool _showExcludedNodes;

            public HeadNode(CoverageViewElement item) : base(item, null) { }

            public override bool ShowExcludedNodes
            {
                get { return _showExcludedNodes; }
                set
                {
                    // Setting the same value does nothing; a change rebuilds the shown children of
                    // the whole tree before announcing it.
                    if (_showExcludedNodes != value)
                    {
                        _showExcludedNodes = value;
                        Refresh();
                        OnPropertyChanged("ShowExcludedNodes");
                    }
                }
            }
        }

        private class NamespaceNode : CoverageViewNode, ICoverageViewNamespaceNode
        {
            public NamespaceNode(CoverageViewElement item, CoverageViewNode parent) : base(item, parent) { }
        }

        private class ClassNode : CoverageViewNode, ICoverageViewClassNode
        {
            public ClassNode(CoverageViewElement item, CoverageViewNode parent) : base(item, parent) { }
        }

        private class PropertyNode : CoverageViewNode, ICoverageViewPropertyNode
        {
            public PropertyNode(CoverageViewElement item, CoverageViewNode parent) : base(item, parent) { }
        }

        private class MethodNode : CoverageViewNode, ICoverageViewMethodNode
        {
            public MethodNode(CoverageViewElement item, CoverageViewNode parent) : base(item, parent) { }
        }

        private class PointNode : CoverageViewNode, ICoverageViewInstrumentedPointNode
        {
            public PointNode(CoverageViewElement item, CoverageViewNode parent) : base(item, parent) { }
        }
    }
}
