/*
 * A WPF control that shows a tree of coverage nodes, a search box that swaps the tree for a flat
 * list of results, context-menu commands that filter nodes, and navigation between unvisited
 * classes and lines. Selection changes end in SelectedNode, whose change callback rebuilds or
 * repositions the unvisited-node iterator and then raises OnNodeSelected. Searching and filtering
 * are handed to subscribers of the Search and FilterElementCallback events, and results come back
 * through the SearchResults property. Tree item containers are generated lazily, so each expand or
 * find-by-signature walk waits at every level through WhenContainersGenerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GarreTor.Explorer.Controllers;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Explorer.Utilities;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Controls
{
    public partial class TreeCoverageView
    {
        /// <summary>
        /// Delegate list behind FilterElementCallback. ToggleExcludeNode_Executed invokes it with
        /// the filter text, the element type and the new exclusion state.
        /// </summary>
        private FilterNode _filterElementCallback;
        public event FilterNode FilterElementCallback
        {
            add { _filterElementCallback += value; }
            remove { _filterElementCallback -= value; }
        }

        #region +DependencyProperties

        /// <summary>
        /// Assigning a new head node clears any search state; see OnHeadNodeResultsChanged.
        /// </summary>
        public static readonly DependencyProperty HeadNodeProperty = DependencyProperty.Register("HeadNode", typeof(ICoverageViewNode), typeof(TreeCoverageView), new UIPropertyMetadata(null, OnHeadNodeResultsChanged));

        /// <summary>
        /// Its change callback chooses between the tree and the result list and sets the search box
        /// colour and tooltip.
        /// </summary>
        public static readonly DependencyProperty SearchResultsProperty = DependencyProperty.Register("SearchResults", typeof(IEnumerable<ICoverageViewElement>), typeof(TreeCoverageView), new UIPropertyMetadata(null, OnSearchResultsChanged));

        /// <summary>
        /// Has no change callback; the Move methods set it together with SelectedNode.
        /// </summary>
        public static readonly DependencyProperty SelectedInstrumentedPointProperty = DependencyProperty.Register("SelectedInstrumentedPoint", typeof(ICoverageViewNode), typeof(TreeCoverageView), new UIPropertyMetadata(null));

        /// <summary>
        /// Its change callback keeps the unvisited-node iterator in step with the selection and
        /// raises OnNodeSelected.
        /// </summary>
        public static readonly DependencyProperty SelectedNodeProperty = DependencyProperty.Register("SelectedNode", typeof(ICoverageViewNode), typeof(TreeCoverageView), new UIPropertyMetadata(null, OnSelectedNodeChanged));

        public static readonly DependencyProperty ViewThemeProperty = DependencyProperty.Register("ViewTheme", typeof(ITheme), typeof(TreeCoverageView), new UIPropertyMetadata(null));
        
        #endregion 

        static TreeCoverageView()
        {
            // make sure the attached property used by the item style is registered
            var isMouseDirectlyOverItem = TreeViewHelper.IsMouseDirectlyOverItemProperty;
        }

        public ICoverageViewNode HeadNode
        {
            get { return (ICoverageViewNode)GetValue(HeadNodeProperty); }
            set { SetValue(HeadNodeProperty, value); }
        }

        public string LastSearchTerm { get; set; }

        /// <summary>
        /// Reads and writes the flag on the head node, cast to ICoverageViewHeadNode. With no head
        /// node it reads false and ignores writes. ShowExcludedNodesChanged fires only when the
        /// stored value actually changes.
        /// </summary>
        public bool ShowExcludedNodes
        {
            get { return HeadNode == null ? false : (HeadNode as ICoverageViewHeadNode).ShowExcludedNodes; }
            set
            {
                if (HeadNode == null)
                    return;
                if ((HeadNode as ICoverageViewHeadNode).ShowExcludedNodes != value)
                {
                    (HeadNode as ICoverageViewHeadNode).ShowExcludedNodes = value;
                    if (_showExcludedNodesChanged != null)
                        _showExcludedNodesChanged(this);
                }
            }
        }

        public IEnumerable<ICoverageViewElement> SearchResults
        {
            get { return (IEnumerable<ICoverageViewElement>)GetValue(SearchResultsProperty); }
            set { SetValue(SearchResultsProperty, value); }
        }

        public ICoverageViewNode SelectedInstrumentedPoint
        {
            get { return (ICoverageViewNode)GetValue(SelectedInstrumentedPointProperty); }
            set { SetValue(SelectedInstrumentedPointProperty, value); }
        }

        public ICoverageViewNode SelectedNode
        {
            get { return (ICoverageViewNode)GetValue(SelectedNodeProperty); }
            set { SetValue(SelectedNodeProperty, value); }
        }

        public ITheme ViewTheme
        {
            get { return (ITheme)GetValue(ViewThemeProperty); }
            set { SetValue(ViewThemeProperty, value); }
        }

        /// <summary>
        /// A double click reuses the left-button-up handler, so both gestures end with keyboard
        /// focus on the selected tree item.
        /// </summary>
        public TreeCoverageView()
        {
            InitializeComponent();
            MainTreeView.MouseLeftButtonUp += MainTreeView_MouseLeftButtonUp;
            MainTreeView.MouseDoubleClick += MainTreeView_MouseLeftButtonUp;
            selfContextMenu.Opened += selfContextMenu_Opened;
            searchBox.PreviewKeyDown += searchBox_PreviewKeyDown;
            searchResultsControl.MouseDoubleClick += searchResultsControl_MouseDoubleClick;
        }

        /// <summary>
        /// Null when nothing is selected or when the selection has no namespace ancestor; the Move
        /// methods then do nothing. RevalidateIterator rebuilds or reuses it.
        /// </summary>
        private UnvisitedNodeIterator _unvisitedNodeIter;
        /// <summary>
        /// Search box background captured on the first SearchResults change, used to undo the
        /// no-results highlight.
        /// </summary>
        private Brush _originalSearchBoxBackground;

        /// <summary>
        /// These events keep their handlers in private delegate fields so the control can invoke
        /// them directly, each time after a null check.
        /// </summary>
        Action<string> _search;
        public event Action<string> Search
        {
            add { _search += value; }
            remove { _search -= value; }
        }

        Action<ICoverageViewNode> _onNodeSelected;
        public event Action<ICoverageViewNode> OnNodeSelected
        {
            add { _onNodeSelected += value; }
            remove { _onNodeSelected -= value; }
        }

        Action<ICoverageViewNode> _editInVS;
        public event Action<ICoverageViewNode> EditInVisualStudio
        {
            add { _editInVS += value; }
            remove { _editInVS -= value; }
        }

        Action<TreeCoverageView> _showExcludedNodesChanged;
        public event Action<TreeCoverageView> ShowExcludedNodesChanged
        {
            add { _showExcludedNodesChanged += value; }
            remove { _showExcludedNodesChanged -= value; }
        }

        #region About Expanding TreeView

        /// <summary>
        /// Expands the start item when its node's signature is in the list. Once containers exist,
        /// it sets each child whose signature is in the list and descends only into those. Null
        /// list entries never match. The start item is always set to expanded; the flag governs
        /// only the descendants.
        /// </summary>
        public void ExpandCertainNodes(TreeViewItem startTreeNode, List<ICoverageViewNode> list, bool expanded)
        {
            var node = (startTreeNode.DataContext as ICoverageViewNode);
            if (node != null)
            {
                if (list.Exists(n => n != null && n.Signature == node.Signature))
                {
                    startTreeNode.IsExpanded = true;
                }
                ExpandAllChildrenEnsuringContainersGenerated(startTreeNode, expanded, true, n => list.Exists(nodeInList => nodeInList != null && nodeInList.Signature == n.Signature));
            }
        }

        #endregion 

        /// <summary>
        /// Advances the iterator and copies its class and sequence point into the selection.
        /// Setting SelectedNode triggers RevalidateIterator, which keeps this iterator because the
        /// namespace is unchanged and seeks it to the node just chosen. If no class comes back, the
        /// selection stays as it was.
        /// </summary>
        public void MoveNextUncoveredClass()
        {
            if (_unvisitedNodeIter != null)
            {
                _unvisitedNodeIter.MoveNextClass();
                if(_unvisitedNodeIter.CurrentClass != null)
                {
                    SelectedNode = _unvisitedNodeIter.CurrentClass;
                    SelectedInstrumentedPoint = _unvisitedNodeIter.CurrentSeqPt;
                }
            }
        }

        public void MovePrevUncoveredClass()
        {
            if (_unvisitedNodeIter != null)
            {
                _unvisitedNodeIter.MovePrevClass();
                if(_unvisitedNodeIter.CurrentClass != null)
                {
                    SelectedNode = _unvisitedNodeIter.CurrentClass;
                    SelectedInstrumentedPoint = _unvisitedNodeIter.CurrentSeqPt;
                }
            }
        }

        /// <summary>
        /// Same as the class variant, but selects the method that holds the current line.
        /// </summary>
        public void MoveNextUncoveredLine()
        {
            if (_unvisitedNodeIter != null)
            {
                _unvisitedNodeIter.MoveNextLine();
                if(_unvisitedNodeIter.CurrentMethod != null)
                {
                    SelectedNode = _unvisitedNodeIter.CurrentMethod;
                    SelectedInstrumentedPoint = _unvisitedNodeIter.CurrentSeqPt;
                }
            }
        }

        public void MovePrevUncoveredLine()
        {
            if (_unvisitedNodeIter != null)
            {
                _unvisitedNodeIter.MovePrevLine();
                if(_unvisitedNodeIter.CurrentMethod != null)
                {
                    SelectedNode = _unvisitedNodeIter.CurrentMethod;
                    SelectedInstrumentedPoint = _unvisitedNodeIter.CurrentSeqPt;
                }
            }
        }

        /// <summary>
        /// Searches from TopLevelParentNode by signature; the search can finish later, once
        /// containers are generated.
        /// </summary>
        public void SelectNode(string signature)
        {
            FindAndSelectItem(TopLevelParentNode, signature);
        }

        #region +Events

        /// <summary>
        /// Hides the result list and assigns an empty list, which runs OnSearchResultsChanged; with
        /// text in the search box that call paints the box MistyRose. The saved background is
        /// therefore restored after the assignment, and reversing the order would leave the
        /// highlight.
        /// </summary>
        public static void OnHeadNodeResultsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tcv = d as TreeCoverageView;
            if (tcv == null)
                return;
            tcv.ToggleSearchResults(false);
            tcv.SearchResults = new List<ICoverageViewElement>();
            if (tcv._originalSearchBoxBackground != null)
            {
                tcv.searchBox.Background = tcv._originalSearchBoxBackground;
            }
        }
        
        /// <summary>
        /// Shows the list only when there is at least one result. Example: zero results with the
        /// text "Foo" gives a MistyRose box, a not-found tooltip and the tree left visible; three
        /// results show the list sorted by DisplayName with the normal background. A null new value
        /// is ignored.
        /// </summary>
        public static void OnSearchResultsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tcv = d as TreeCoverageView;
            var results = e.NewValue as IEnumerable<ICoverageViewElement>;
            if (tcv == null || results == null)
                return;
            tcv.ToggleSearchResults(results.Count() > 0);
            if (tcv._originalSearchBoxBackground == null)
            {
                tcv._originalSearchBoxBackground = tcv.searchBox.Background;
            }
            // highlight the search box when nothing is found
            if (results.Count() == 0 && !string.IsNullOrEmpty(tcv.searchBox.Text))
            {
                tcv.searchBox.ToolTip = "No Search Results Found";
                tcv.searchResultsControl.ItemsSource = results;
                tcv.searchBox.Background = Brushes.MistyRose;
            }
            else
            {
                tcv.searchBox.ToolTip = "Enter a search term";
                tcv.searchResultsControl.ItemsSource = results.OrderBy(i => i.DisplayName);
                tcv.searchBox.Background = tcv._originalSearchBoxBackground;
            }
            tcv.OnPropertyChanged(new DependencyPropertyChangedEventArgs(SearchResultsProperty, null, e.NewValue));
        }
        /// <summary>
        /// Called when selected node changes
        /// </summary>
        public static void OnSelectedNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tcv = d as TreeCoverageView;
            if (tcv == null)
                return;

            // The iterator is updated before subscribers hear of the new node.
            tcv.RevalidateIterator();
            if (tcv._onNodeSelected != null)
                tcv._onNodeSelected(e.NewValue as ICoverageViewNode);
        }
        
        #endregion

        /// <summary>
        /// Expands only the path needed to show a search hit. For a method whose parent element is
        /// a nested class, elements holds the method, each ParentElement up to the root and,
        /// through ParentClass, the declaring classes. The walk then opens each node, level by
        /// level from TopLevelParentNode, whose signature is in that list or which is a property
        /// node that holds the method.
        /// </summary>
        private void BuildTreeAsNeededForSearchClick(ICoverageViewElement element)
        {
            // collect the element and all of its ancestors
            var ele = element;
            var elements = new List<ICoverageViewElement>();
            while (true)
            {
                elements.Add(ele);
                if (ele.ParentElement == null)
                    break;
                ele = ele.ParentElement;
            }
            // nested classes are not ancestors, so add their declaring classes too
            foreach(ICoverageViewClass c in elements.Where(x => x is ICoverageViewClass).Cast<ICoverageViewClass>().ToList())
            {
                var subClass = c;
                while (subClass != null)
                {
                    // Skips classes already collected, so a class reached twice is listed once.
                    if (!elements.Contains(subClass))
                        elements.Add(subClass);
                    subClass= subClass.ParentClass;
                }
            }

            // The condition is checked at each level, and a node that fails it stops the walk
            // below it.
            ExpandAllChildrenEnsuringContainersGenerated(TopLevelParentNode, true, true, 
                n => elements.Exists(a => a.Signature == n.Signature) || ChildHasElement(elements, n)
            );
        }

        /// <summary>
        /// Lets the expansion open a property node that sits between a method and the method's
        /// parent element. It matches a child by signature and requires the property node's parent
        /// item to be the same object as the method's parent element. Any node that is not a
        /// property node returns false.
        /// </summary>
        private bool ChildHasElement(List<ICoverageViewElement> elements, ICoverageViewNode node)
        {
            if (!(node is ICoverageViewPropertyNode))
                return false;
            foreach (ICoverageViewMethod item in elements.Where(ele => ele is ICoverageViewMethod))
            {
                var children = node.Children;
                if ((children.FirstOrDefault(ce => (node.Parent.Item == item.ParentElement && ce.Signature == item.Signature))) != null)
                {
                    return true;
                }
            }
            return false;
        }

        #region +CommandEvents

        /// <summary>
        /// Collapses the selected item and its descendants, not the whole tree. TreeView does not
        /// expose the selected container publicly, so it is read by reflection.
        /// </summary>
        private void CollapseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sc = GetNonPublicInstancePropertyValue(MainTreeView, "SelectedContainer") as TreeViewItem;
            if (sc != null)
            {
                ExpandAllRecursively(sc, false);
            }
            e.Handled = true;
        }


        /// <summary>
        /// Enabled only for a selected method or instrumented point.
        /// </summary>
        private void CommandsRequiringCodeViewOpen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelectedNode != null)
            {
                e.CanExecute = SelectedNode.Item.ElementType == CoverageViewElementType.InstrumentedPoint || SelectedNode.Item.ElementType == CoverageViewElementType.Method;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reads a non-public instance property by reflection. A null owner or an empty name
        /// returns null.
        /// </summary>
        private object GetNonPublicInstancePropertyValue(object owner, string name)
        {
            if (owner == null || string.IsNullOrEmpty(name))
                return null;

            var pinfo = owner.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty);
            return pinfo.GetGetMethod(true).Invoke(owner, null);
        }


        /// <summary>
        /// Hands the current SelectedNode to the _editInVS subscribers; with none attached, nothing
        /// happens.
        /// </summary>
        private void EditInVS_Executed(object obj, ExecutedRoutedEventArgs e)
        {
            if (_editInVS != null)
                _editInVS(SelectedNode);
        }

        #endregion 

        #region ExpandingNodes

        /// <summary>
        /// Sets the expansion of each child that passes the condition. When recurse is true, it
        /// repeats for that child's children through the waiting overload, since a freshly expanded
        /// item may not have generated its own containers yet. Items without a container are
        /// skipped.
        /// </summary>
        private void ExpandAllChildren(TreeViewItem parent, bool expanded, bool recurse, Func<ICoverageViewNode, bool> condition)
        {
            foreach (ICoverageViewNode item in parent.Items)
            {
                if(condition(item))
                {
                    var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (container != null)
                    {
                        container.IsExpanded = expanded;
                        if (recurse && container.Items.Count > 0)
                        {
                            ExpandAllChildrenEnsuringContainersGenerated(container, expanded, recurse, condition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unconditional form, used by collapse and expand-all.
        /// </summary>
        private void ExpandAllChildren(TreeViewItem parent, bool expanded, bool recurse)
        {
            foreach (ICoverageViewNode item in parent.Items)
            {
                var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    container.IsExpanded = expanded;
                    if (recurse && container.Items.Count > 0)
                    {
                        ExpandAllChildrenEnsuringContainersGenerated(container, expanded, recurse);
                    }
                }
            }
        }

        private void ExpandAllChildrenEnsuringContainersGenerated(TreeViewItem parent, bool expanded, bool recurse, Func<ICoverageViewNode, bool> condition)
        {
            // While containers are not yet generated, the expansion is deferred until they are and
            // this call returns without expanding anything; the expansion then runs once.
            WhenContainersGenerated(parent, () => ExpandAllChildren(parent, expanded, recurse, condition));
        }
        
        private void ExpandAllChildrenEnsuringContainersGenerated(TreeViewItem parent, bool expanded, bool recurse)
        {
            WhenContainersGenerated(parent, () => ExpandAllChildren(parent, expanded, recurse));
        }

        /// <summary>
        /// Runs the action at once when the item's containers are generated, else from a
        /// StatusChanged handler that unsubscribes itself once they are, so the action runs once.
        /// </summary>
        private static void WhenContainersGenerated(ItemsControl item, Action action)
        {
            if (item.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                action();
                return;
            }
            EventHandler handler = null;
            handler = (o, args) =>
            {
                if (item.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    item.ItemContainerGenerator.StatusChanged -= handler;
                    action();
                }
            };
            item.ItemContainerGenerator.StatusChanged += handler;
        }

        /// <summary>
        /// Sets the item itself, then each of its descendants.
        /// </summary>
        private void ExpandAllRecursively(TreeViewItem item, bool expanded)
        {
            item.IsExpanded = expanded;
            ExpandAllChildrenEnsuringContainersGenerated(item, expanded, true);
        }

        /// <summary>
        /// Expands the item only if its own statistics say it was visited, and descends only
        /// through visited children.
        /// </summary>
        private void ExpandCoveredRecursively(TreeViewItem item, bool expanded)
        {
            var currentNode = item.DataContext as ICoverageViewNode;
            if (currentNode != null && currentNode.Item != null && currentNode.Item.Statistics != null && currentNode.Item.Statistics.Visited)
            {
                item.IsExpanded = expanded;
            }
            ExpandAllChildrenEnsuringContainersGenerated(item, expanded, true, n => n.Item.Statistics.Visited);
        }

        /// <summary>
        /// Collects the start node and the chain of parents from the point's parent up to, but not
        /// including, the start node, then lets ExpandCertainNodes open them. The point itself is
        /// not in the list, so it becomes visible but is not expanded.
        /// </summary>
        private void ExpandUpToSequencePoint(TreeViewItem item, ICoverageViewInstrumentedPointNode ip, bool expanded)
        {
            // make a list of parents
            var nodeList = new List<ICoverageViewNode>();
            var curNode = item.DataContext as ICoverageViewNode;
            if (curNode != null)
            {
                nodeList.Add(curNode);
                var node = ip.Parent;
                while (node != null && node != curNode)
                {
                    nodeList.Add(node);
                    node = node.Parent;
                }
            }
            ExpandCertainNodes(item, nodeList, expanded);
        }

        #endregion 

        #region ManageSelection

        /// <summary>
        /// Depth-first search by signature. On a match it selects and focuses that item and does
        /// not descend further. A non-node item or an empty signature does nothing.
        /// </summary>
        private void FindAndSelectItem(TreeViewItem startingItem, string nodeToSelectSig)
        {
            var element = startingItem.DataContext as ICoverageViewNode;
            if(element != null && !string.IsNullOrEmpty(nodeToSelectSig))
            {
                if (element.Signature == nodeToSelectSig)
                {
                    startingItem.IsSelected = true;
                    startingItem.Focus();
                    return;
                }

                // Containers for lazily expanded items may not exist yet, so the search into
                // children waits until they are generated, and then runs only once.
                WhenContainersGenerated(startingItem, () => FindAndSelectItemInChildren(startingItem, nodeToSelectSig));
            }
        }

        /// <summary>
        /// Every child branch is searched, including those after a branch that held the match.
        /// Children without a container are skipped.
        /// </summary>
        private void FindAndSelectItemInChildren(TreeViewItem startingItem, string nodeToSelectSig)
        {
            foreach (ICoverageViewNode item in startingItem.Items)
            {
                var container = startingItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    FindAndSelectItem(container, nodeToSelectSig);
                }
            }
        }

        #endregion


        #region +TreeView Events

        /// <summary>
        /// Moves keyboard focus to the selected container, so focus follows the selection after
        /// mouse clicks.
        /// </summary>
        private void MainTreeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var sc = GetNonPublicInstancePropertyValue(MainTreeView, "SelectedContainer") as TreeViewItem;
            if (sc != null)
            { 
                sc.Focus();
            }
        }

        /// <summary>
        /// NewValue is a TreeViewItem when containers are added directly, and otherwise the bound
        /// data item; both yield the node. Setting SelectedNode runs OnSelectedNodeChanged.
        /// </summary>
        private void MainTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var treeView = sender as System.Windows.Controls.TreeView;
            ICoverageViewNode node = null;
            if (e.NewValue is TreeViewItem)
            {
                node = (e.NewValue as TreeViewItem).DataContext as ICoverageViewNode;
            }
            else
            {
                node = e.NewValue as ICoverageViewNode;
            }
            if (treeView != null)
            {
                treeView.BringIntoView();
            }
            SelectedNode = node;
            e.Handled = true;
        }

        /// <summary>
        /// Finds the selection's namespace ancestor. A new iterator is built when none exists or
        /// the namespace ElementName differs; otherwise the current one is kept so its position
        /// survives. Unless the namespace itself is selected, the iterator then seeks to the
        /// selected node. Example: selecting a method in namespace A while iterating in A keeps the
        /// iterator and seeks, and selecting in B rebuilds it for B.
        /// </summary>
        private void RevalidateIterator()
        {
            if (SelectedNode == null)
                _unvisitedNodeIter = null;
            else
            {
                var curParent = SelectedNode;
                while (curParent != null && !(curParent is ICoverageViewNamespaceNode))
                    curParent = curParent.Parent;
                if (curParent == null)
                    _unvisitedNodeIter = null;
                else if (_unvisitedNodeIter == null || curParent.Item.ElementName != _unvisitedNodeIter.CurrentNamespace.Item.ElementName)
                    _unvisitedNodeIter = new UnvisitedNodeIterator(curParent);
                if (curParent != null && !(SelectedNode is ICoverageViewNamespaceNode))
                    _unvisitedNodeIter.SeekToNode(SelectedNode);
            }
        }

        #endregion

        #region +SecondaryControlEvents

        /// <summary>
        /// Opens the path to the hit, selects it by signature and switches back to the tree.
        /// Expansion and selection each wait for container generation.
        /// </summary>
        private void searchResultsControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var ele = (sender as ListBox).SelectedItem as ICoverageViewElement;

            if (ele != null)
            {
                BuildTreeAsNeededForSearchClick(ele);
                SelectNode(ele.Signature);
                ShowTreeView();
            }
        }

        /// <summary>
        /// Return runs the search and is marked handled so the key is not processed further.
        /// </summary>
        private void searchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                PerformSearch();
            }
        }

        #endregion

        #region menus

        /// <summary>
        /// Menu headers are set from the current state each time the menu opens. With no selection
        /// the method returns before ExcludedMenuItem, which then keeps its last header.
        /// </summary>
        private void selfContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            //Generic
            var m = ShowOrHideExcludedNodes;
            if (ShowExcludedNodes)
            {
                m.Header =   "Hide Filtered Nodes";
            }
            else
            {
                m.Header =  "Show Filtered Nodes";
            }
            m = ShowOrHideToolTip;
            if (!MainWindowController.ApplicationSettings.HideTreeviewToolTip)
            {
                m.Header = "Hide ToolTip";
            }
            else
            {
                m.Header = "Show ToolTip";
            }

            if (SelectedNode ==null)
                return;
            //Selected item
            m = ExcludedMenuItem;
            if (SelectedNode.IsExcluded )
            {
                m.Header = "Unfilter";
            }
            else
            {
                m.Header = "Filter";
            }
        }

    
        /// <summary>
        /// The tooltip toggle is always available.
        /// </summary>
        private void ToggleToolTip_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// A node's tooltip, its signature, shows unless the user hid it from the menu.
        /// </summary>
        private void TreeViewItem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = MainWindowController.ApplicationSettings.HideTreeviewToolTip;
        }

        /// <summary>
        /// Flips the stored setting. TreeViewItem_ToolTipOpening reads it on each opening, so the
        /// change takes effect at once.
        /// </summary>
        private void ToggleToolTip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindowController.ApplicationSettings.HideTreeviewToolTip = !MainWindowController.ApplicationSettings.HideTreeviewToolTip;
            e.Handled = true;
        }

        /// <summary>
        /// Enabled only for a selected node that has a parent element whose own parent is not
        /// excluded. Otherwise the event is left unhandled with CanExecute false, so it keeps
        /// routing.
        /// </summary>
        private void ToggleExcludeNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = SelectedNode;
            if (node != null && node.Item != null && node.Item.ParentElement != null && !node.Item.IsParentExcluded)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Receives the filter text, the element type, and true to exclude or false to include.
        /// </summary>
        public delegate void FilterNode(string signature, CoverageViewElementType type, bool exclude);

        /// <summary>
        /// Picks the next selection before filtering: the next sibling, else the previous one, else
        /// the parent. Example: with children [a, b, c], selecting c or a gives b, and an only
        /// child gives its parent. A node without a parent gets no next selection. Any exception is
        /// shown in a message box.
        /// </summary>
        private void ToggleExcludeNode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ICoverageViewNode nextSel = null;
                var cur = SelectedNode;
                if (cur.Parent != null)
                {
                    var parent = cur.Parent;
                    var i = parent.Children.IndexOf(cur);
                    if (parent.Children.Count > (i + 1))
                        nextSel = parent.Children[i + 1];
                    else if (parent.Children.Count > 1)
                        nextSel = parent.Children[i - 1];
                    else
                        nextSel = parent;
                }
                var wasExcluded = cur.IsExcluded;
                if (_filterElementCallback != null)
                {
                    // Methods are filtered by full name, modules by assembly name, and everything
                    // else by element name.
                    var filter = cur.Item.ElementType == CoverageViewElementType.Method
                                    ? (cur.Item as ICoverageViewMethod).FullName
                                    : cur.Item.ElementType == CoverageViewElementType.Module ? (cur.Item as ICoverageViewModule).AssemblyName
                                        : cur.Item.ElementName;
                    _filterElementCallback(filter, cur.Item.ElementType, !wasExcluded);
                }

                e.Handled = true;
                // The neighbour is selected only while excluded nodes are hidden, and this happens
                // whether the node was being filtered or unfiltered.
                if (!(ShowExcludedNodes) && nextSel != null)
                    SelectNode(nextSel.Signature);
            }
            catch (Exception x)
            {
                MessageBox.Show("Unable to disable node:" + x.Message);
            }
        }

        /// <summary>
        /// Goes through ShowExcludedNodes, which raises ShowExcludedNodesChanged only on a real
        /// change.
        /// </summary>
        private void ToggleShowExcludeNode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowExcludedNodes = !ShowExcludedNodes;
        }

        #endregion 

        /// <summary>
        /// Selects the item under the right button so the context menu acts on it. Marking the
        /// event handled stops it bubbling on to the enclosing items.
        /// </summary>
        private void TreeViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                (sender as TreeViewItem).IsSelected = true;
            }
            e.Handled = true;
        }

        #region Search

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            PerformSearch();
            e.Handled = true;
        }

        /// <summary>
        /// Works as a toggle: from the tree it searches, and from the result list it returns to the
        /// tree.
        /// </summary>
        private void searchToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainTreeView.Visibility == System.Windows.Visibility.Visible)
            {
                PerformSearch();
            }
            else
            {
                ToggleSearchResults(false); 
            }
            e.Handled = true;
        }

        /// <summary>
        /// Empty text shows the tree. The same term as last time, compared without case, re-shows
        /// the existing results when there are any and does not raise Search again. Otherwise the
        /// term is stored and passed to Search subscribers. Example: searching "foo" and then "FOO"
        /// reuses the list.
        /// </summary>
        private void PerformSearch()
        {
            if (HeadNode == null)
                return;

            if (string.IsNullOrEmpty(searchBox.Text))
            {
                ToggleSearchResults(false);    
                return;  
            }

            if (searchBox.Text.Equals(LastSearchTerm,StringComparison.CurrentCultureIgnoreCase) && searchResultsControl.Items.Count > 0)
            {
                ToggleSearchResults(true);
                return;
            }
            LastSearchTerm = searchBox.Text;

            if (_search!=null)
            {
                _search(LastSearchTerm);
            }
            else
            {
                MessageBox.Show("Unable to search.");
            }
        }
        #endregion

        #region utiliteez

        public void ShowTreeView()
        {
            ToggleSearchResults(false);
        }

        /// <summary>
        /// Hidden, not Collapsed, so each control keeps its layout slot while it is not shown.
        /// </summary>
        private void ToggleSearchResults(bool results)
        {
            if (results)
            {
                MainTreeView.Visibility = Visibility.Hidden;
                searchResultsControl.Visibility = Visibility.Visible;
            }
            else
            {
                MainTreeView.Visibility = Visibility.Visible;
                searchResultsControl.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}
