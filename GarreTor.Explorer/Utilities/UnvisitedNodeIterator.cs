using System.Collections.Generic;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Steps through the unvisited sequence points of one namespace node in tree order, by line or
    /// by class. The current class, method and point are nodes of the tree; all three are null
    /// before the first step and past either end.
    /// </summary>
    public class UnvisitedNodeIterator
    {
        // Each entry is { class node, method node, point node } of one unvisited sequence point.
        private readonly List<ICoverageViewNode[]> _points = new List<ICoverageViewNode[]>();
        private int _index = -1;

        public UnvisitedNodeIterator(ICoverageViewNode namespaceNode)
        {
            CurrentNamespace = namespaceNode;
            Collect(namespaceNode, null, null);
        }

        public ICoverageViewNode CurrentNamespace { get; private set; }
        public ICoverageViewNode CurrentClass { get; private set; }
        public ICoverageViewNode CurrentMethod { get; private set; }
        public ICoverageViewNode CurrentSeqPt { get; private set; }

        public void MoveNextLine()
        {
            if (_index < _points.Count)
            {
                _index++;
            }
            Update();
        }

        public void MovePrevLine()
        {
            if (_index >= 0)
            {
                _index--;
            }
            Update();
        }

        /// <summary>
        /// Goes to the first unvisited point of the next class.
        /// </summary>
        public void MoveNextClass()
        {
            ICoverageViewNode current = CurrentClass;
            do
            {
                _index++;
            } while (_index < _points.Count && _points[_index][0] == current);
            if (_index > _points.Count)
            {
                _index = _points.Count;
            }
            Update();
        }

        /// <summary>
        /// Goes to the first unvisited point of the class before the current one.
        /// </summary>
        public void MovePrevClass()
        {
            ICoverageViewNode current = CurrentClass;
            int i = _index < _points.Count ? _index : _points.Count - 1;
            while (i >= 0 && _points[i][0] == current)
            {
                i--;
            }
            while (i > 0 && _points[i - 1][0] == _points[i][0])
            {
                i--;
            }
            _index = i;
            Update();
        }

        /// <summary>
        /// Makes the first unvisited point at or beneath the node (a class, method or point) the
        /// current one; a node without any, or the current point's own class or method (the tree
        /// selects it after each step), leaves the position as it was.
        /// </summary>
        public void SeekToNode(ICoverageViewNode node)
        {
            if (node == CurrentClass || node == CurrentMethod)
            {
                return;
            }
            int found = _points.FindIndex(p => p[0] == node || p[1] == node || p[2] == node);
            if (found >= 0)
            {
                _index = found;
                Update();
            }
        }

        private void Update()
        {
            bool inRange = _index >= 0 && _index < _points.Count;
            CurrentClass = inRange ? _points[_index][0] : null;
            CurrentMethod = inRange ? _points[_index][1] : null;
            CurrentSeqPt = inRange ? _points[_index][2] : null;
        }

        private void Collect(ICoverageViewNode node, ICoverageViewNode classNode, ICoverageViewNode methodNode)
        {
            foreach (ICoverageViewNode child in node.Children)
            {
                if (child.IsExcluded)
                {
                    continue;
                }
                if (child is ICoverageViewClassNode)
                {
                    Collect(child, child, null);
                }
                else if (child is ICoverageViewMethodNode)
                {
                    Collect(child, classNode, child);
                }
                else if (child is ICoverageViewInstrumentedPointNode)
                {
                    var point = child.Item as ICoverageViewInstrumentedPoint;
                    if (classNode != null && methodNode != null && point != null && point.IsSequencePoint && point.VisitCount == 0)
                    {
                        _points.Add(new[] { classNode, methodNode, child });
                    }
                }
                else
                {
                    // Properties hold their getter and setter methods.
                    Collect(child, classNode, methodNode);
                }
            }
        }
    }
}
