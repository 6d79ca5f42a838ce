/*
 * Turns the tool panel's combo box selections and recent-item menu clicks into typed events for
 * subscribers, and ties two context menus from MainTab's resources to the buttons that open them.
 * Each handler raises its event only when someone has subscribed. Combo box handlers skip the
 * event while the selection is null.
 */
namespace GarreTor.Explorer.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Framework;
    using Interfaces.Enumerations;

    /// <summary>
    /// Interaction logic for ToolPanel.xaml
    /// </summary>
    public partial class ToolPanel : NCEUserControl
    {
        public event RecentFileEvent ClickedRecentFile;
        public event RecentFileEvent ClickedRecentProject;
        public event ReportStyleChanged ReportStyleChangedEvent;
        public event FilterChanged FilterChangedEvent;
        public event SortChanged SortChangedEvent;

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        #region Delegates
        public delegate void RecentFileEvent(string fileURL);
        public delegate void ReportStyleChanged(ViewReportStyle style);
        public delegate void FilterChanged(ViewFilterStyle style);
        public delegate void SortChanged(ViewSortStyle style);
        #endregion

        /// <summary>
        /// Looked up in MainTab's resources on every access, so it yields null if the key is absent
        /// or the resource is not a ContextMenu.
        /// </summary>
        internal ContextMenu CoverageMenu
        {
            get { return MainTab.Resources["CoverageMenu"] as ContextMenu; }
        }
        internal ContextMenu ProjectMenu
        {
            get { return MainTab.Resources["ProjectMenu"] as ContextMenu; }
        }

        public ToolPanel()
        {
            InitializeComponent();

            // Setting PlacementTarget makes the menu pop up positioned against its button rather
            // than the mouse pointer.
            if (null != ProjectMenu)
            {
                ProjectMenu.PlacementTarget = ProjectMenuButton;
            }

            if (null != CoverageMenu)
            {
                CoverageMenu.PlacementTarget = CoverageMenuButton;
            }
        }

        /// <summary>
        /// SelectedValue must hold a ViewReportStyle value, since it is cast directly to that enum.
        /// </summary>
        private void ReportStyleChangedAction(object obj, RoutedEventArgs e)
        {
            if (null != ReportStyleChangedEvent)
            {
                ComboBox combo = obj as ComboBox;
                // A null selection, such as while the combo box is being cleared, raises nothing.
                if (null != combo.SelectedValue)
                {
                    ReportStyleChangedEvent((ViewReportStyle) combo.SelectedValue);
                }
            }
        }

        private void FilterChangedAction(object obj, RoutedEventArgs e)
        {
            if (null != FilterChangedEvent)
            {
                ComboBox combo = obj as ComboBox;
                if (null != combo.SelectedValue)
                {
                    FilterChangedEvent((ViewFilterStyle) combo.SelectedValue);
                }
            }
        }

        private void SortByChangedAction(object obj, RoutedEventArgs e)
        {
            if (null != SortChangedEvent)
            {
                ComboBox combo = obj as ComboBox;
                if (null != combo.SelectedValue)
                {
                    SortChangedEvent((ViewSortStyle) combo.SelectedValue);
                }
            }
        }

        /// <summary>
        /// The header is expected to be the file path itself, because its ToString() text is what
        /// subscribers receive.
        /// </summary>
        private void OpenRecentFile(object obj, RoutedEventArgs e)
        {
            MenuItem item = obj as MenuItem;
            if (ClickedRecentFile != null)
            {
                ClickedRecentFile(item.Header.ToString());
            }
        }

        private void OpenRecentProject(object obj, RoutedEventArgs e)
        {
            MenuItem item = obj as MenuItem;
            if (ClickedRecentProject != null)
            {
                ClickedRecentProject(item.Header.ToString());
            }
        }


        /// <summary>
        /// Toggles the menu, so a second click on the button closes a menu that is already open.
        /// </summary>
        private void CoverageMenuButton_Click(object sender, RoutedEventArgs e)
        {
            CoverageMenu.IsOpen = !CoverageMenu.IsOpen;
        }

        private void ProjectMenuButton_Click(object sender, RoutedEventArgs e)
        {
            ProjectMenu.IsOpen = !ProjectMenu.IsOpen;
        }
    }
}
