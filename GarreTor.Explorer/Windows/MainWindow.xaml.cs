using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarreTor.Explorer.Controllers;
using GarreTor.Explorer.Controls.SourceCodeViewer;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// The Explorer's main window: the coverage tree with the metrics of the selected node, the
    /// source tabs, the trend and output panes, a menu and toolbars. Its MainWindowController is
    /// its DataContext and does every job; the window only hands the user's requests on.
    /// </summary>
    public partial class MainWindow : NCEWindow
    {
        private const string OutputExpandedKey = "outputexpanded";

        public MainWindow(ApplicationSettings settings)
        {
            InitializeComponent();
            Controller = new MainWindowController(this, settings);
            DataContext = Controller;

            // A main window, not one of the dialogs NCEWindow is set up for. The stored size and
            // place are bound again now that the controller holds the application settings.
            ShowInTaskbar = true;
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResize;
            CalculateWindowLocation();
            SetupDefaultBindings();
            OutputPanelOpen = PersistenceHelper.GetPropertyAsBool(PersistableName, OutputExpandedKey);

            WireJobs();
            WireToolPanel();
            TreeViewControl.FilterElementCallback += Controller.AddFilterForElement;
        }

        public MainWindowController Controller { get; private set; }

        /// <summary>
        /// The source tabs; the controller knows them under both names.
        /// </summary>
        public SourceCodeTabControl TabControl
        {
            get { return sourceCodeTab; }
        }

        /// <summary>
        /// The head node of the open coverage data, or null.
        /// </summary>
        public ICoverageViewHeadNode HeadNodeProxy
        {
            get { return Controller.IsCoverageDataOpen ? Controller.CurrentProject.MainView.HeadNode : null; }
        }

        /// <summary>
        /// Whether the output pane shows; the choice is stored for the next start.
        /// </summary>
        public bool OutputPanelOpen
        {
            get { return OutputPanel.Visibility == Visibility.Visible; }
            set
            {
                OutputPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                toolPanel.tbtnOutputPanel.IsChecked = value;
                PersistenceHelper.SetPropertyValue(PersistableName, OutputExpandedKey, value.ToString());
            }
        }

        /// <summary>
        /// Shows the coverage data the project now holds (none after closing).
        /// </summary>
        public void OnHeadNodeProxyChanged()
        {
            TreeViewControl.HeadNode = HeadNodeProxy;
            if (HeadNodeProxy != null)
            {
                var setting = Controller.CurrentProject.MainView.ViewSetting;
                toolPanel.ReportStyleCombo.SelectedItem = setting.ReportStyle;
                toolPanel.FilterCombo.SelectedItem = setting.FilterStyle;
                toolPanel.SortByCombo.SelectedItem = setting.SortStyle;
            }
            trendsGraph.UpdateGraph();
        }

        #region wiring

        private bool IfProject()
        {
            return Controller.IsProjectOpen;
        }

        private bool IfCoverage()
        {
            return Controller.IsCoverageDataOpen;
        }

        private static bool Always()
        {
            return true;
        }

        /// <summary>
        /// Each job is a command the menu item and toolbar button share, so both are enabled only
        /// while the controller can do the job.
        /// </summary>
        private void WireJobs()
        {
            Job(Controller.OpenCoverageData, IfProject, miOpenCoverage, tbOpenCoverage);
            Job(Controller.OpenAndMergeCoverageData, IfCoverage, miMergeCoverage);
            Job(Controller.OpenRefreshCoverageData, IfCoverage, miReloadCoverage);
            Job(Controller.SaveCoverageData, IfCoverage, miSaveCoverage);
            Job(Controller.SaveCoverageDataAs, IfCoverage, miSaveCoverageAs);
            // As before a replacing load: ask to save, then clear the tabs, the selection and the
            // dirty flag along with the data.
            Job(() => { if (Controller.PromptCheckCurrentCoverageData()) Controller.ClearCoverageDataDependants(true); }, IfCoverage, miCloseCoverage);
            Job(Controller.ExploreMainViewDirectory, IfCoverage, miExploreFolder);
            Job(Controller.CloseApplication, Always, miExit);

            Job(Controller.CreateProject, Always, miNewProject);
            Job(Controller.OpenProject, IfProject, miOpenProject, tbOpenProject);
            Job(Controller.SaveProject, IfProject, miSaveProject, tbSaveProject);
            Job(Controller.SaveProjectAs, IfProject, miSaveProjectAs);
            Job(Controller.CloseProject, IfProject, miCloseProject);

            Job(Controller.ShowRunGarreTorWindow, () => Controller.IsProjectOpen && !Controller.IsGarreTorRunning, miRun, tbRun);
            Job(Controller.StopGarreTor, () => Controller.IsGarreTorRunning, miStop, tbStop);
            Job(Controller.ShowGenerateWindow, IfProject, miGenerate);
            Job(Controller.ShowReportWindow, IfCoverage, miReport, tbReport);

            Job(() => Controller.GotoNextClass(true), IfCoverage, miNextClass, tbNextClass);
            Job(() => Controller.GotoNextClass(false), IfCoverage, miPrevClass, tbPrevClass);
            Job(() => Controller.GotoNextLine(true), IfCoverage, miNextLine, tbNextLine);
            Job(() => Controller.GotoNextLine(false), IfCoverage, miPrevLine, tbPrevLine);

            Job(Controller.ShowApplicationSettingsWindow, IfProject, miApplicationOptions);
            Job(Controller.ShowProjectEditWindow, IfProject, miProjectOptions);
            Job(Controller.ShowCoverageViewOptionsWindow, IfCoverage, miCoverageViewOptions);

            Job(Controller.ShowFAQ, Always, miFAQ);
            Job(Controller.ShowReleaseNotes, Always, miReleaseNotes);
            Job(Controller.ShowGarreTorForum, Always, miForum);
            Job(Controller.ShowNAntReference, Always, miNAnt);
            Job(Controller.ShowMSBuildReference, Always, miMSBuild);
            Job(Controller.ShowSendFeedback, Always, miFeedback);
            Job(Controller.ShowAbout, Always, miAbout);

            // A run that ends or data loaded in the background changes the controller's state
            // without any input, after which WPF would not ask the commands again.
            Controller.PropertyChanged += (sender, e) => CommandManager.InvalidateRequerySuggested();
        }

        private void Job(Action run, Func<bool> canRun, params ICommandSource[] sources)
        {
            var command = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(command, (sender, e) => run(), (sender, e) => e.CanExecute = canRun()));
            foreach (var source in sources)
            {
                if (source is MenuItem item)
                {
                    item.Command = command;
                }
                else
                {
                    ((Button)source).Command = command;
                }
            }
        }

        /// <summary>
        /// The tool panel's recent lists, pane toggles and theme and style choices.
        /// </summary>
        private void WireToolPanel()
        {
            toolPanel.ClickedRecentFile += path => Controller.OpenCoverageData(new[] { path }, true, true);
            toolPanel.ClickedRecentProject += path => Controller.OpenProject(path, Controller.AppSetting.LoadLastCoverageData);
            toolPanel.ReportStyleChangedEvent += Controller.ChangeReportStyle;
            toolPanel.FilterChangedEvent += Controller.ChangeFilterStyle;
            toolPanel.SortChangedEvent += Controller.ChangeSortStyle;

            toolPanel.CoverageMenu.Opened += (sender, e) => toolPanel.CoverageMenu.ItemsSource = Controller.AppSetting.RecentCoverageFiles.ToList();
            toolPanel.ProjectMenu.Opened += (sender, e) => toolPanel.ProjectMenu.ItemsSource = Controller.AppSetting.RecentProjects.ToList();

            toolPanel.tbtnOutputPanel.Checked += (sender, e) => OutputPanelOpen = true;
            toolPanel.tbtnOutputPanel.Unchecked += (sender, e) => OutputPanelOpen = false;
            toolPanel.tbtnTrendPanel.IsChecked = true;
            toolPanel.tbtnTrendPanel.Checked += (sender, e) => trendsGraph.Visibility = Visibility.Visible;
            toolPanel.tbtnTrendPanel.Unchecked += (sender, e) => trendsGraph.Visibility = Visibility.Collapsed;

            toolPanel.FilterCombo.ItemsSource = Enum.GetValues(typeof(ViewFilterStyle));
            toolPanel.ReportStyleCombo.ItemsSource = Enum.GetValues(typeof(ViewReportStyle));
            toolPanel.SortByCombo.ItemsSource = Enum.GetValues(typeof(ViewSortStyle));
            toolPanel.ThemeCombo.DisplayMemberPath = "Name";
            toolPanel.ThemeCombo.ItemsSource = Controller.AppSetting.Themes;
            toolPanel.ThemeCombo.SelectedItem = Controller.AppSetting.CurrentTheme;
            toolPanel.ThemeCombo.SelectionChanged += (sender, e) => Controller.ChangeTheme(toolPanel.ThemeCombo.SelectedItem as Theme);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Text boxes refuse files by themselves; over this window files are always taken.
        /// </summary>
        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Files dropped anywhere on the window, the text boxes included, go to the controller.
        /// </summary>
        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                Controller.OnDragDropCoverageData((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            Controller.ProcessOnFocus();
        }

        private void LoadTrendFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Controller.AttachTrendFileToCoverageData();
        }

        private void IfCoverageDataOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller != null && IfCoverage();
        }

        #endregion
    }
}
