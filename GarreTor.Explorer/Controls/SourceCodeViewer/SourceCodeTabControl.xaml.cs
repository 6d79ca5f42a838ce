/*
 * Hosts one tab per opened coverage document and handles opening, selecting, highlighting and
 * closing them. LoadSourceCodeFile adds a SourceCodeTabItem only when no tab already matches the
 * document's URL, and it resolves a theme first. HighlightPointInDocument uses the same URL match
 * to select a tab and scroll it to a point. Both context menus are built on Loaded, and every
 * source tab shares one of them, so source tabs can only be created after that event. Right-click
 * selects the tab under the mouse, which the header enter and leave handlers track, and opens its
 * menu. Changing Theme closes every open source tab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GarreTor.CoverageViewer.Controls.SourceCodeTabControl;
using GarreTor.Explorer.Controllers;
using GarreTor.Interfaces.Explorer;
using GarreTor.Interfaces.View;
using GarreTor.Utilities.Extensions;
using GarreTor.Interfaces;

namespace GarreTor.Explorer.Controls.SourceCodeViewer
{
    public partial class SourceCodeTabControl : TabControl
    {
        /// <summary>
        /// Registered with OnThemeChangedStatic as its change callback. Any change of value
        /// therefore closes the open source tabs, including the fallback assignment made in
        /// CreateAndAddSourceCodeTab.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(ITheme), typeof(SourceCodeTabControl),
                                        new UIPropertyMetadata(null, OnThemeChangedStatic ));

        /// <summary>
        /// Menu set as the control's own ContextMenu in the Loaded handler. Unlike the source-tab
        /// menu, it has no Edit entry.
        /// </summary>
        private ContextMenu _tabContextMenu;
        /// <summary>
        /// A single menu instance shared by every source tab and its header text. It is built on
        /// Loaded and is null before then, and the SourceCodeTabItem constructor throws on a null
        /// menu.
        /// </summary>
        private ContextMenu _sourceTabContextMenu;
        /// <summary>
        /// Receives the selected document's URL when "Edit In VS.NET" is chosen. If nothing is
        /// assigned, that menu click does nothing.
        /// </summary>
        public Action<string> RequestEditSourceInVisualStudio;

        /// <summary>
        /// Maps the control's index-based selection to an ITabItem.
        /// </summary>
        public ITabItem SelectedTab
        {
            get
            {
                // -1 means nothing is selected, so the getter returns null.
                if (SelectedIndex == -1)
                    return (null);
                return (Items[SelectedIndex] as ITabItem);
            }
            set
            {
                // Selects by setting IsSelected on the tab itself, so the value must be a TabItem.
                // A null value, or the tab that is already selected, is ignored.
                if (value != null && SelectedItem != value)
                {
                    ((TabItem)value).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The tab whose header the mouse is currently over. The MouseEnter and MouseLeave handlers
        /// wired in CommonTabItemSetup set and clear it. OnMouseDown uses it to choose which tab a
        /// right-click selects.
        /// </summary>
        private ITabItem TabAtMousePosition { get; set; }

        /// <summary>
        /// A lazy view over Items, and Cast throws if any item does not implement ITabItem. Callers
        /// that close tabs copy it to a list first, because removing from Items during enumeration
        /// would break the enumeration.
        /// </summary>
        private IEnumerable<ITabItem> TabPages { get { return Items.Cast<ITabItem>(); } }

        public ITheme Theme
        {
            get { return (ITheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public SourceCodeTabControl()
        {
            Loaded += OnSourceCodeTabControl_Loaded;
            InitializeComponent();
        }

        public void Clear()
        {
            // Takes a snapshot first, because CloseTab removes entries from the Items that
            // TabPages enumerates.
            List<ITabItem> tps = TabPages.ToList();
            foreach (ITabItem tab in tps)
            {
                CloseTab(tab);
            }
        }

        /// <summary>
        /// Close the given tab
        /// </summary>
        public void CloseTab(ITabItem tabPage)
        {
            // A null tab is ignored. Callers can therefore pass SelectedTab, or the result of a
            // failed visual-tree walk, directly.
            if (tabPage != null)
            {
                Items.Remove(tabPage);
            }
        }

        private void CommonTabItemSetup(TabItem tab)
        {
            tab.MouseEnter += OnTabHeader_MouseEnter;
            tab.MouseLeave += OnTabHeader_MouseLeave;
            tab.HorizontalAlignment = HorizontalAlignment.Stretch;
            tab.VerticalAlignment = VerticalAlignment.Stretch;

            // The style comes from this control's resources. If the key is missing, the cast gives
            // null and the tab keeps its default styling.
            tab.Style = Resources["commonStyleForTabItems"] as Style;
        }

        private SourceCodeTabItem CreateAndAddSourceCodeTab(ICoverageViewDocument document, bool ignoreSourceCodeSyntaxHighlighting)
        {
            // Resolves the theme in this order: the Theme property, then the application's
            // CurrentTheme, then the first entry of its Themes list.
            ITheme theme = Theme;
            if (Theme == null)
            {
                Trace.WriteLine("Theme was null.");
                if (MainWindowController.ApplicationSettings != null)
                {
                    theme = MainWindowController.ApplicationSettings.CurrentTheme;
                }
                Trace.WriteLine("App setting has current theme?:" + (theme != null));
                if (theme == null)
                {
                    if (MainWindowController.ApplicationSettings != null && MainWindowController.ApplicationSettings.Themes.Count > 0)
                    {
                        theme = MainWindowController.ApplicationSettings.Themes[0];
                    }
                    Trace.WriteLine("App setting has themes?:" + (theme != null));
                }
                if (theme != null)
                {
                    // A fallback that is found is written back to Theme. This runs the change
                    // callback, which closes existing source tabs, before the new tab is added.
                    Theme = theme;
                }
            }
            // The Theme property is passed, not the local variable. If no fallback was found, it
            // is still null and the SourceCodeTabItem constructor throws ArgumentNullException.
            var newSourceCodeTab = new SourceCodeTabItem(Theme, document, _sourceTabContextMenu, ignoreSourceCodeSyntaxHighlighting);
            CommonTabItemSetup(newSourceCodeTab);
            // A Tab key press inside the editor moves focus back to this tab control, so keyboard
            // focus can leave the editor.
            newSourceCodeTab.TabKeyPressedInContent = (() =>
                                                       {
                                                           Focus(); // refocus on this, which is the containing control.
                                                       });
            Items.Add(newSourceCodeTab);
            return (newSourceCodeTab);
        }

        private void CreateSourceContextMenu()
        {
            // create context menu for the source code tabs
            _sourceTabContextMenu = new ContextMenu();
            // Tag holds the tab count that must be exceeded for the item to be enabled; see
            // OnTabContextMenuOpening. 0 needs at least one tab, and 1 needs at least two.
            var menuCloseTab = new MenuItem { Header = "_Close This Document", Tag = 0 };
            menuCloseTab.Click += OnMenuItemCloseTab_Click;
            var menuCloseAllTabsButThis = new MenuItem { Header = "Close All _But This Document", Tag = 1 };
            menuCloseAllTabsButThis.Click += OnMenuItemCloseAllTabsButThis_Click;
            var menuCloseAllTabs = new MenuItem { Header = "Close _All Documents" , Tag = 0};
            menuCloseAllTabs.Click += OnMenuItemCloseAllTabs_Click;
            var menuEditInVsNet = new MenuItem { Header = "_Edit In VS.NET", Tag = 0};
            menuEditInVsNet.Click += OnEditInVsNet_Click;
            // Re-evaluates each item's enabled state from the current tab count every time the
            // menu opens.
            _sourceTabContextMenu.Opened += OnTabContextMenuOpening;
            _sourceTabContextMenu.Items.Add(menuCloseTab);
            _sourceTabContextMenu.Items.Add(menuCloseAllTabsButThis);
            _sourceTabContextMenu.Items.Add(menuCloseAllTabs);
            _sourceTabContextMenu.Items.Add(new Separator());
            _sourceTabContextMenu.Items.Add(menuEditInVsNet);
        }

        private void CreateContextMenus()
        {
            CreateSourceContextMenu();
            CreateTabControlContextMenu();
        }

        private void CreateTabControlContextMenu()
        {
            // create context menu for the tab control
            _tabContextMenu = new ContextMenu();
            var menuCloseTab = new MenuItem { Header = "_Close This Document" , Tag = 0};
            menuCloseTab.Click += OnMenuItemCloseTab_Click;
            var menuCloseAllTabsButThis = new MenuItem { Header = "Close All _But This Document", Tag = 1 };
            menuCloseAllTabsButThis.Click += OnMenuItemCloseAllTabsButThis_Click;
            var menuCloseAllTabs = new MenuItem { Header = "Close _All Documents", Tag = 0 };
            menuCloseAllTabs.Click += OnMenuItemCloseAllTabs_Click;
            _tabContextMenu.Opened += OnTabContextMenuOpening;
            _tabContextMenu.Items.Add(menuCloseTab);
            _tabContextMenu.Items.Add(menuCloseAllTabsButThis);
            _tabContextMenu.Items.Add(menuCloseAllTabs);
        }

        /// <summary>
        /// Returns true when the document ends up shown. An existing tab for the same URL counts as
        /// success and the selection is left unchanged; otherwise a new tab is added and selected.
        /// </summary>
        public bool LoadSourceCodeFile(ICoverageViewDocument doc, bool ignoreSourceCodeSyntaxHighlighting)
        {
            if (IsDocumentOpen(doc))
            {
                return true;
            }
            SourceCodeTabItem newSourceCodeTab = CreateAndAddSourceCodeTab(doc, ignoreSourceCodeSyntaxHighlighting);
            if (newSourceCodeTab == null)
            {
                return false;
            }
            SelectedTab = newSourceCodeTab;
            return true;
        }

        public bool IsDocumentOpen(ICoverageViewDocument doc)
        {
            // Matches by URL through IsForSourceFile, which ignores case. Non-source tabs are
            // skipped.
            return (TabPages.Where(tp => tp.IsSourceCodeTab
                                   && tp.AsSourceCodeTab.IsForSourceFile(doc.Url))).NotEmpty();
        }

        public bool HighlightPointInDocument(ICoverageViewDocument doc, ICoverageViewInstrumentedPoint point)
        {
            // Only works on documents that are already open; it returns false rather than opening
            // one.
            if (!IsDocumentOpen(doc))
            {
                return false;
            }
            // First cannot fail here, because IsDocumentOpen has just checked the same predicate.
            ITabItem foundTab = TabPages.Where(tp => tp.IsSourceCodeTab
                                               && tp.AsSourceCodeTab.IsForSourceFile(doc.Url)).First();
           
            if (!ReferenceEquals(foundTab,SelectedTab))
            {
                SelectedTab = foundTab; 
            }
            if (SelectedTab == null)
                return (false);
            foundTab.AsSourceCodeTab.HighlightPoint(point);
            return true;
        }

        /// <summary>
        /// event handler for close tab(s) buttons
        /// </summary>
        private void OnClickTabClose(object o, RoutedEventArgs a)
        {
            var obj = a.Source as DependencyObject;
            var type = typeof(TabItem);

            // Walks up the visual tree from the clicked element, such as a button inside a header,
            // to the nearest ancestor whose type derives from TabItem. IsSubclassOf excludes
            // TabItem itself, so only subclasses such as SourceCodeTabItem match. Reaching the
            // root gives null, which CloseTab ignores.
            while (obj != null && !obj.GetType().IsSubclassOf(type))
            {
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }
            CloseTab(obj as ITabItem);
        }

        private void OnEditInVsNet_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                if (SelectedTab.IsSourceCodeTab)
                {
                    // Copies the delegate to a local before the null check and the call.
                    Action<string> handler = RequestEditSourceInVisualStudio;
                    if (handler != null)
                        handler(SelectedTab.AsSourceCodeTab.SourceFile.Url);
                    return;
                }
        }

        private void OnMenuItemCloseAllTabs_Click(object sender, EventArgs e)
        {
            Clear();
        }

        private void OnMenuItemCloseAllTabsButThis_Click(object sender, EventArgs e)
        {
            // Does nothing when no tab is selected, so the tab that is kept is always the selected
            // one.
            if (TabPages.NotEmpty() && SelectedTab != null)
            {
                // Loops over a snapshot so that closing tabs does not disturb the iteration.
                // Comparison is by reference, so only the selected tab survives.
                List<ITabItem> tabs = TabPages.ToList();
                for (int i = 0; i < tabs.Count; i++)
                {
                    if (tabs[i] != SelectedTab)
                    {
                        CloseTab(tabs[i]);
                    }
                }
            }
        }

        private void OnMenuItemCloseTab_Click(object sender, EventArgs e)
        {
            CloseTab(SelectedTab);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A right-click selects the tab whose header is under the mouse, if any. It then opens
            // the selected tab's context menu directly; with no tab selected, no menu is opened
            // here.
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (TabAtMousePosition != null)
                {
                    SelectedTab = TabAtMousePosition;
                }
                if (SelectedTab != null)
                {
                    SelectedTab.ContextMenu.IsOpen = true;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse-up while a tab is selected moves focus into that tab's content. It also
            // marks the event handled, so the base handler is skipped.
            if (SelectedTab != null)
            {
                SelectedTab.FocusOnContent();
                e.Handled = true;
                return;
            }
            base.OnMouseUp(e);
        }

        private void OnSourceCodeTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            CreateContextMenus();
            // The control-level menu is attached only now that it exists.
            ContextMenu = _tabContextMenu;
        }

        private void OnTabContextMenuOpening(object sender, EventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                int tabCount = TabPages.Count();
                foreach (Control item in contextMenu.Items)
                {
                    // Separators are Controls but not MenuItems, so they are skipped.
                    var menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        int limit;
                        // Parses Tag as the threshold, and a Tag that is not an integer leaves
                        // limit at 0. For example, with one tab open, Close This (Tag 0) is
                        // enabled since 1 > 0, while Close All But This (Tag 1) is disabled since
                        // 1 > 1 is false.
                        int.TryParse(menuItem.Tag.ToString(), out limit);
                        menuItem.IsEnabled = tabCount > limit;
                    }
                }
            }
        }

        private void OnTabHeader_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // sender is the tab whose MouseEnter fired. A sender that is not an ITabItem gives
            // null.
            TabAtMousePosition = (sender as ITabItem);
        }

        private void OnTabHeader_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TabAtMousePosition = null;
        }

        public void OnTabListButtonClick(object sender, RoutedEventArgs a)
        {
            // Builds a new menu on each click, listing the tabs in order by title. Each item's Tag
            // holds its tab, and clicking the item selects that tab. The menu is placed at the
            // element that raised the event.
            var contextMenu = new ContextMenu();
            foreach (ITabItem item in TabPages)
            {
                var menuItem = new MenuItem { Header = item.TabTitle, Tag = item };
                menuItem.Click += (s, sa) =>
                {
                    var tabItem = (TabItem)((MenuItem)s).Tag;
                    tabItem.IsSelected = true;
                };
                contextMenu.Items.Add(menuItem);
            }
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
        }

        public void OnThemeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (TabPages.NotEmpty())
            {
                // Only source tabs are closed; they are not reopened with the new theme.
                List<ITabItem> sourceTabs =TabPages.Where(tp => tp.IsSourceCodeTab).ToList();
                for (int i = 0; i < sourceTabs.Count; i++)
                {
                    CloseTab(sourceTabs[i]);
                }
            }
        }

        public static void OnThemeChangedStatic(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback required by the dependency property metadata; it forwards to the
            // instance method.
            if (d is SourceCodeTabControl)
                (d as SourceCodeTabControl).OnThemeChanged(e);
        }
    }
}
