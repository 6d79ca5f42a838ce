/*
 * Runs the main explorer window. It owns the current project, the coverage data loaded into it and
 * a background runner, and it turns menu and tree-view actions into loads, saves, filters and
 * dialogs. The constructor only stores settings and subscribes to the window's Loaded event. When
 * that event fires, the tree-view handlers, the runner and the source tab controller are wired up,
 * and the startup project and coverage data are opened. Coverage, trend and search work runs
 * through background helpers, whose callbacks update the tree and close the shared busy window.
 * Property-changed handlers set two dirty flags, and the save prompts check those flags before a
 * project or coverage data is replaced or the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using GarreTor.Explorer.Controls;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Explorer.Windows;
using GarreTor.Framework.Utilities;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Model;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;
using OptionsWindow = GarreTor.Explorer.Windows.OptionsWindow;
using GarreTor.Explorer.ViewModels;

namespace GarreTor.Explorer.Controllers {
    /// <summary>
    /// Acts as the controller for the GarreTor main window.
    /// </summary>
    public class MainWindowController : INotifyPropertyChanged {
        #region Private Constants
        private const string GallavelSupportEmail = "support@vendor.example";
        public const string GarreTorSite = "http://www.product.example/";        
        public const string GarreTorSiteDocs = "http://docs.product.example/";
        private const string FAQHtml = "http://docs.product.example/ref/3-0/frequently-asked-questions/";
        private const string ReleaseNotesHtml = "http://docs.product.example/kb/release-notes-3-2/";
        private const string GarreTorForumHtml = "http://www.product.example/forum";
        private const string NAntRefHtml = "http://docs.product.example/ref/3-0/console/nant";
        private const string MSBuildRefHtml = "http://docs.product.example/ref/3-0/console/msbuild";
        /// <summary>
        /// Executable name that ShowHttpPage falls back to, passing the URL as its argument, when
        /// starting the URL directly through the shell throws.
        /// </summary>
        private const string IEProcess = "IExplore.exe";
        #endregion
        #region Private Memeber Variables

        /// <summary>
        /// Single slot for whichever busy window is showing: coverage load, trend load or search.
        /// Each Setup method overwrites it, and ShutdownBusyWindow closes whatever it currently
        /// holds.
        /// </summary>
        private BusyWindow busy;
        /// <summary>
        /// Created in OutputView_Loaded, so it is null until the window has loaded.
        /// IsGarreTorRunning treats null as not running, but RunGarreTor and StopGarreTor use it
        /// directly.
        /// </summary>
        private BackgroundGarreTorRunner _runner;
        /// <summary>
        /// Static, so each constructed controller overwrites it. Both the instance AppSetting
        /// property and the static ApplicationSettings property read this same field.
        /// </summary>
        private static ApplicationSettings _appSetting;
        private static DisplaySettingsAdaptor _display;
        /// <summary>
        /// Re-entrancy guard for ProcessOnFocus. It is set while the reload check runs, so a nested
        /// call returns without doing anything. Such a call can come from focus returning after the
        /// reload message box.
        /// </summary>
        private bool _processingOnFocus;
        private GarreTor3Project _currentProject;
        /// <summary>
        /// Base window title, computed once in the constructor. ApplicationTitle puts the project
        /// name in front of it and may add a suffix after it.
        /// </summary>
        private string _unchangingTitle;
        private string _cachedPersistableName;
        /// <summary>
        /// Created in OutputView_Loaded from the window's source code tab. It highlights and
        /// flashes nodes in open source files, and it calls back into ShowRebaseSourceWindow and
        /// OpenSourceCodeInVisualStudio.
        /// </summary>
        private SourceCodeViewerController _tabController;        
        #endregion
        #region Events

        /// <summary>
        /// Raised only through NotifyPropertyChanged. The title binding set up in
        /// _BindApplicationTitle listens to it, as can any other bindings to this controller.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Properties
        
        /// <summary>
        /// Gets the application settings.
        /// </summary>
        /// <value>The application settings.</value>
        public ApplicationSettings AppSetting {
            get { return _appSetting; }
        }

        /// <summary>
        /// Gets the application settings.
        /// </summary>
        /// <value>The application settings.</value>
        public static ApplicationSettings ApplicationSettings {
            get { return _appSetting; }
        }
        public string ApplicationTitle {
            // A project name that is empty or only whitespace falls back to the plain title. For
            // example, project "Core" gives "Core - " followed by the base title, and the TD.NET
            // suffix is added after that when AppSetting.TDNETMode is set.
            get {
                if(IsProjectOpen && !String.IsNullOrEmpty(CurrentProject.ProjectName.Trim())) {
                    return CurrentProject.ProjectName + " - " + _unchangingTitle + (AppSetting.TDNETMode ? " - Opened with TD.NET" : "");
                } else {
                    return _unchangingTitle + (AppSetting.TDNETMode ? " - Opened with TD.NET" : "");
                }
            }
        }
        /// <summary>
        /// Last write time of the coverage file as last seen by this controller. It stays
        /// DateTime.MinValue until it is first set. ProcessOnFocus compares the file's current date
        /// against it to decide whether to offer a reload.
        /// </summary>
        private DateTime CoverageFileDate { get; set; }
        public GarreTor3Project CurrentProject {
            get {
                return _currentProject;
            }
            // Also updates StaticCurrentProject. The properties notified below are all computed
            // from CurrentProject, and bound UI reading them would not refresh without these
            // notifications.
            private set {
                System.Diagnostics.Trace.WriteLine("Current Project changed");
                _currentProject = value;
                StaticCurrentProject = value;
                this.NotifyPropertyChanged("CurrentProject");  
                this.NotifyPropertyChanged("IsProjectOpen");               
                this.NotifyPropertyChanged("IsCoverageDataOpen");
                this.NotifyPropertyChanged("ApplicationTitle");
            }
        }
        /// <summary>
        /// Provides a way to access to the 'CurrentProject' in a strongly
        /// typed fashion
        /// </summary>
        public static GarreTor3Project StaticCurrentProject { get; private set; }
        /// <summary>
        /// Snapshot of the expanded tree nodes and the selected node. OpenCoverageData takes it
        /// before a load, CoverageFileLoaded reapplies it to the new tree, and it is cleared
        /// afterwards whether or not the load succeeded.
        /// </summary>
        private TreeViewState ExpandedState { get; set; }
        /// <summary>
        /// Set by OnProjectChanged and CreateProject. Cleared by ReplaceCurrentProject and by a
        /// successful SaveProject. PromptCheckCurrentProject reads it.
        /// </summary>
        private bool IsProjectDirty { get; set; }

        /// <summary>
        /// Gets a value indicating whether a Project is open.
        /// </summary>
        /// <value><c>true</c> if a Project is open; otherwise, <c>false</c>.</value>
        public bool IsProjectOpen {
            get { return CurrentProject != null; }
        }

        /// <summary>
        /// Set by OnCoverageDataChanged. Cleared by SaveCoverageDataCommon and by
        /// ClearCoverageDataDependants when it unloads the data. PromptCheckCurrentCoverageData
        /// reads it.
        /// </summary>
        private bool IsCoverageDataDirty { get; set; }

        /// <summary>
        /// Gets a value indicating whether is coverage data open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is coverage data open; otherwise, <c>false</c>.
        /// </value>
        public bool IsCoverageDataOpen {
            get {
                // Coverage data counts as open only when a project exists and that project reports
                // its main view as loaded.
                return IsProjectOpen && CurrentProject.IsMainViewLoaded;
            }
        }

        /// <summary>
        /// Gets a value indicating whether GarreTor is running.
        /// </summary>
        /// <value><c>true</c> if GarreTor is running; otherwise, <c>false</c>.</value>
        public bool IsGarreTorRunning {
            get {
                return _runner != null && _runner.IsRunning;
            }
        }
        private string MainViewCoverageUri {
            // Reads through CurrentProject, so every caller depends on a project being set.
            get { return CurrentProject.CoverageDataURL; }
        }

        public MainWindow OutputView { get; set; }

        public string PersistableName {
            get {
                // A null or empty cached value falls back to the controller's full type name.
                // PersistenceHelper uses this name as the key for remembered dialog paths and
                // filter indexes.
                if (String.IsNullOrEmpty(_cachedPersistableName)) {
                    _cachedPersistableName = this.GetType().ToString();
                }
                return _cachedPersistableName;
            }
            protected set {
                _cachedPersistableName = value;
            }
        }
        /// <summary>
        /// Histories of the messages passed to SendErrorMessage and SendStatusMessage. This class
        /// only adds to them.
        /// </summary>
        private FixedSizeLinkedList<string> RecentErrorMessages { get; set; }
        private FixedSizeLinkedList<string> RecentStatusMessages { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// This constructor is for unit testing purposes only
        /// </summary>
        private MainWindowController() {}
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowController"/> class.
        /// </summary>
        /// <param name="win">The win.</param>
        /// <param name="settings">The settings.</param>
        public MainWindowController(MainWindow win, ApplicationSettings settings) {
            // Both arguments are required. The settings go into the static field, so they replace
            // the settings of any earlier controller.
            if (win == null) {
                throw new ArgumentNullException("win");
            }
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }
            _unchangingTitle = UtilityFunctions.GetStandardApplicationTitle("GarreTor Explorer");
            _appSetting = settings;
            _display = new DisplaySettingsAdaptor(this);
            ExpandedState = new TreeViewState();
            RecentErrorMessages = new FixedSizeLinkedList<string>();
            RecentStatusMessages = new FixedSizeLinkedList<string>();
            OutputView = win;
            // Anything that needs the window's child controls waits until OutputView_Loaded runs.
            OutputView.Loaded += OutputView_Loaded;            
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Called when a runner execution ends. The runner reports failure with the RunnerFailed
        /// sentinel, and in that case no reload is tried. Any other exit code, including a nonzero
        /// code from the covered process, reloads the run's coverage file. That reload replaces the
        /// open data without prompting, forces the project settings into the view and attaches
        /// trends.
        /// </summary>
        private void _runner_GarreTorFinished(ICoverageModelRunSettings settUsed, int exitCode) {
            // Reset the window to the normal cursor shape
            SetRunGarreTorWindowState(false);

            if (exitCode == BackgroundGarreTorRunner.RunnerFailed) {
                _runner_WriteMessageFromRunner("GarreTor encountered an error while executing");
                _runner_WriteMessageFromRunner("Trend and coverage files will not be reloaded");
            } else {
                // Attempt to open an updated coverage file
                try {
                    if (exitCode != 0) {
                        _runner_WriteMessageFromRunner("The covered process exited with code " + exitCode.ToString());
                    }
                    OpenCoverageData(new string[] { settUsed.CoverageXml }, true, false,true, true);
                } catch (Exception ex) {
                    // Changing exitCode to 1 here keeps the output panel state below from being
                    // restored after a failed reload.
                    exitCode = 1;
                    _runner_WriteMessageFromRunner( String.Concat("Unable to load coverage results: ", ex.Message) );
                }
            }

            // When exitCode is zero then GarreTor has probably ended successfully
            if (exitCode == 0 && PersistenceHelper.IsPropertySet(OutputView.PersistableName, "prevoutputexpanded")) {
                // Runs only on success. OpenCoverageData loads in the background, so a zero exit
                // code here means only that the load was started without throwing. The panel state
                // that RunGarreTor saved under "prevoutputexpanded" is copied back to
                // "outputexpanded", the saved copy is removed, and the state is applied to the
                // panel.
                string expanded = PersistenceHelper.GetPropertyValue(OutputView.PersistableName, "prevoutputexpanded");
                PersistenceHelper.SetPropertyValue(OutputView.PersistableName, "outputexpanded", expanded);
                PersistenceHelper.RemoveProperty(OutputView.PersistableName, "prevoutputexpanded");

                bool IsExpanded = PersistenceHelper.GetPropertyAsBool(OutputView.PersistableName, "outputexpanded");
                OutputView.OutputPanelOpen = IsExpanded;
            }
        }

        /// <summary>
        /// Runner output can arrive on a worker thread. Off the UI thread, the method re-posts
        /// itself through the panel's dispatcher, so it runs again on that thread and takes the
        /// first branch. The text is appended as given, with no newline added.
        /// </summary>
        private void _runner_WriteMessageFromGarreTor(string message) {
            if (OutputView.OutputPanel.Dispatcher.CheckAccess()) {
                OutputView.OutputPanel.AppendText(message);
                OutputView.OutputPanel.ScrollToEnd();
            } else {
                OutputView.OutputPanel.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(_runner_WriteMessageFromGarreTor), message);
            }
        }
        
        /// <summary>
        /// Same thread handling as _runner_WriteMessageFromGarreTor. Messages from the runner
        /// itself are put on their own line with a "[GarreTor Explorer]" prefix, so they stand
        /// apart from process output.
        /// </summary>
        private void _runner_WriteMessageFromRunner(string message) {            
            if (OutputView.OutputPanel.Dispatcher.CheckAccess()) {
                OutputView.OutputPanel.AppendText(Environment.NewLine + "[GarreTor Explorer]: " + message + Environment.NewLine);
                OutputView.OutputPanel.ScrollToEnd();
            } else {
                OutputView.OutputPanel.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(_runner_WriteMessageFromRunner), message);
            }
        }

        /// <summary>
        /// Required as the event handler for Rebase Source Document Windows AskToRebaseSourceFile()
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="originalUrl">The original path.</param>
        private bool ShowRebaseSourceWindow(SourceFileState state, string originalUrl) {
            // Used as the tab controller's AskToRebaseSourceFile callback. The handler is attached
            // before the modal dialog opens, so rebase requests made inside the dialog are applied
            // right away. For an out-of-date file the result is always true; for a missing file it
            // is the dialog's ReplaceSourceFileURL.
            string title = SourceFileState.Outofdate == state ? "Rebase out of date source files" : "Rebase missing source files";
            RebaseSourceWindow rebaseSourceWindow = new RebaseSourceWindow(originalUrl, title, state, OutputView);

            rebaseSourceWindow.ReplacePath += rebaseSourceWindow_HandleUserRebasePath;
            rebaseSourceWindow.ShowDialog();

            return rebaseSourceWindow.ReplaceSourceFileURL || state == SourceFileState.Outofdate;
        }

        /// <summary>
        /// Event handler for the RebaseSource Window AttemptRebaseFiles event.
        /// </summary>
        /// <param name="onlyReplaceInView">if set to <c>true</c> [only replace in view].</param>
        /// <param name="original">The original path.</param>
        /// <param name="replacement">The replacement.</param>
        private void rebaseSourceWindow_HandleUserRebasePath(bool onlyReplaceInView, string original, string replacement) {
            // Does nothing without a project. Both paths are replaced by the pair that
            // FileUtilities.FindUncommonRootPath returns. The project's paths change only when
            // onlyReplaceInView is false, while an open coverage view is updated either way.
            if (IsProjectOpen) {
                GarreTor.Interfaces.Tuple<string, string> theRest = FileUtilities.FindUncommonRootPath(original, replacement);
                original = theRest.Value1;
                replacement = theRest.Value2;

                if (!onlyReplaceInView) {
                    CurrentProject.ReplaceRebasedPath(original, replacement);
                }
                if (IsCoverageDataOpen) {
                    CurrentProject.MainView.ReplaceRebasedPath(original, replacement);
                }
            }
        }

        /// <summary>
        /// The runner and _tabController must exist before LoadProjectAndCoverageDataOnStartup
        /// runs. Replacing the project calls ClearCoverageDataDependants, which uses
        /// _tabController. The title binding is made once a project is in place, and the final
        /// notification refreshes bindings that read AppSetting.
        /// </summary>
        private void OutputView_Loaded(object sender, RoutedEventArgs e) {
            OutputView.TreeViewControl.OnNodeSelected += TreeViewControl_OnNodeSelected;
            OutputView.TreeViewControl.EditInVisualStudio += TreeViewControl_EditInVisualStudio;            
            OutputView.TreeViewControl.Search += TreeViewControl_Search;
            OutputView.TreeViewControl.ShowExcludedNodesChanged += TreeViewControl_ShowExcludedNodesChanged;
            OutputView.Closing += OnClosing;
            _runner = new BackgroundGarreTorRunner();
            _runner.GarreTorFinished += _runner_GarreTorFinished;
            _runner.WriteStandardError += _runner_WriteMessageFromGarreTor;
            _runner.WriteStandardOut += _runner_WriteMessageFromGarreTor;
            _runner.MessageFromRunner += _runner_WriteMessageFromRunner;
            _runner.ErrorHappenedInRunner += _runner_WriteMessageFromRunner;
            _tabController = new SourceCodeViewerController(OutputView.sourceCodeTab);
            _tabController.AskToRebaseSourceFile = ShowRebaseSourceWindow;
            _tabController.RequestOpenSourceInVisualStudio = OpenSourceCodeInVisualStudio;

            LoadProjectAndCoverageDataOnStartup();
            _BindApplicationTitle();
            NotifyPropertyChanged("AppSetting");
        }

        /// <summary>
        /// Handles the Search event on the tree control
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        private void TreeViewControl_Search(string searchTerm) {
            // Does nothing unless a view is loaded. A busy window is shown first. BackgroundSearch
            // reports back through SearchCompleted on success or through ShowErrorMessageWindow on
            // error.
            if (CurrentProject != null && CurrentProject.MainView != null) {
                SetupSearchBusyWindow();
                BackgroundSearch.Search(CurrentProject.MainView, searchTerm, CurrentProject.ShowExcludedNodes,SearchCompleted, ShowErrorMessageWindow);
            }
        }
        /// <summary>
        /// Callback from the DisplaySearch class when searching is complete
        /// </summary>
        /// <param name="search">The search.</param>
        private void SearchCompleted(BackgroundSearch search) {
            // A null search leaves the previous results in place, but the busy window is still
            // closed.
            if (search != null) {
                OutputView.TreeViewControl.SearchResults = search.Results;
            }
            ShutdownBusyWindow();            
        }

        /// <summary>
        /// A null selection is ignored. Otherwise the node's signature goes to the status bar and
        /// the source tab highlights the node.
        /// </summary>
        private void TreeViewControl_OnNodeSelected(ICoverageViewNode obj) {
            if (obj != null) {
                SendStatusMessage(obj.Signature);
                _tabController.HighlightNode(obj);
            }
        }

        private void TreeViewControl_ShowExcludedNodesChanged(TreeCoverageView obj) {
            // Copies the tree's toggle into the project, so the choice is stored with the project.
            if (CurrentProject != null) {
                CurrentProject.ShowExcludedNodes = obj.ShowExcludedNodes;
            }
        }

        private void TreeViewControl_EditInVisualStudio(ICoverageViewNode obj) {
            // The node argument is ignored. The current tab and tree selection decide what opens.
            OpenSourceSelectionInVisualStudio();
        }

        /// <summary>
        /// Sets up binding 
        /// </summary>
        private void _BindApplicationTitle() {
            // Binds the window title to ApplicationTitle on this controller. The title then
            // updates whenever NotifyPropertyChanged("ApplicationTitle") is raised.
            Binding titleBinding = new Binding();
            titleBinding.Source = this;
            titleBinding.Path = new PropertyPath("ApplicationTitle");
            titleBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            OutputView.SetBinding(Window.TitleProperty, titleBinding);            
        }

        /// <summary>
        /// The signature matches the SendMessage and SendError events of ReportWindow, which
        /// ShowReportWindow subscribes to. The sender is ignored.
        /// </summary>
        public void AcceptStatusMessage(object sender, string message) {
            SendStatusMessage(message);
        }

        public void AcceptErrorMessage(object sender, string message) {
            SendErrorMessage(message);
        }

        /// <summary>
        /// Public interface used by ViewModels to have controller add or subtract filter
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="type">The type.</param>
        /// <param name="addFilter">if set to <c>true</c> [add filter].</param>
        public void AddFilterForElement(string elementName, CoverageViewElementType type, bool addFilter) {
            // Does nothing unless coverage data is open, or when the element type maps to
            // CoverageFilterType.None. The values are added to or removed from the open view's
            // settings. Unless AppSetting.ForgetFiltersOriginatingFromTreeview is set, the same
            // change is also made to the project's DefaultViewSetting.
            if (IsCoverageDataOpen) {
                CoverageFilterType filterType = Conversions.ToFilterType(type);
                if (filterType == CoverageFilterType.None) {
                    return;
                }
                // A property element gives two values, one for its getter and one for its setter.
                // Unsupported types give an empty list, so neither loop below does anything.
                List<string> filterValues = GetFilterValuesFromElementName(elementName, type);
                if (addFilter) {
                    filterValues.ForEach(n =>
                                             {
                                                 CurrentProject.MainView.ViewSetting.AddFilter(filterType, n, false, false);                                                 
                                             });
                } else {
                    filterValues.ForEach(n =>
                                            {
                                                CurrentProject.MainView.ViewSetting.RemoveFilter(filterType, n, false);                                                
                                            });
                }
                if (!AppSetting.ForgetFiltersOriginatingFromTreeview) {
                    if(addFilter)
                        filterValues.ForEach(n =>
                                                 {
                                                     CurrentProject.DefaultViewSetting.AddFilter(filterType, n, false, false);
                                                 });
                    else
                        filterValues.ForEach(n =>
                                                {
                                                    CurrentProject.DefaultViewSetting.RemoveFilter(filterType, n, false);
                                                });                    
                }
            }
        }

        /// <summary>
        /// A null or empty name gives an empty list. A property is split at its last dot into
        /// accessor names. For example, "Ns.Widget.Size" becomes "Ns.Widget.get_Size" and
        /// "Ns.Widget.set_Size". A property name with no dot is passed through unchanged. Events,
        /// instrumented points, All and None give no values.
        /// </summary>
        private List<string> GetFilterValuesFromElementName(string elementName,CoverageViewElementType type) {
            if (String.IsNullOrEmpty(elementName)) {
                return new List<string>();
            }
            List<string> values = new List<string>();
            switch (type) {
                case CoverageViewElementType.Class:
                case CoverageViewElementType.Method:
                case CoverageViewElementType.Module:
                    values.Add(elementName);
                    break;
                case CoverageViewElementType.Property: {
                    int lastDot = elementName.LastIndexOf('.');
                    if (lastDot < 0) {
                        values.Add(elementName);
                        break;
                    }
                    string typeName = elementName.Substring(0, lastDot);
                    string propertyName = elementName.Substring(lastDot + 1);
                    values.Add(typeName + ".get_" + propertyName);
                    values.Add(typeName + ".set_" + propertyName);
                    break;
                }
                case CoverageViewElementType.Namespace:
                    values.Add(elementName);
                    break;
                case CoverageViewElementType.Assembly:
                    values.Add(elementName);
                    break;
                case CoverageViewElementType.Path:
                    values.Add(elementName);
                    break;
                case CoverageViewElementType.File:
                    values.Add(elementName);
                    break;
                case CoverageViewElementType.Event:
                case CoverageViewElementType.InstrumentedPoint:
                case CoverageViewElementType.All:
                case CoverageViewElementType.None:
                default:
                    return new List<string>();
            }
            return values;
        }

        #endregion
        #region Handlers

        /// <summary>
        /// Requests that a coverage file is attached to the current project
        /// </summary>
        public void AttachTrendFileToCoverageData() {
            // Does nothing without open coverage data. The dialog starts from the project's
            // configured trend path, or from the last trend file chosen here if that is empty.
            // After OK, the chosen file and filter index are remembered before the trends are
            // loaded.
            if (IsCoverageDataOpen) {
                const string trendFileNamePropertyName = "trendFilePath";
                String projectTrendPath = CurrentProject.GarreTorRunSettings.CoverageTrend;

                if(GarreTor.Explorer.Framework.Utilities.Dialogs.IsEmpty(projectTrendPath)) {
                    projectTrendPath = PersistenceHelper.GetPropertyValue(this.PersistableName, trendFileNamePropertyName);
                }

                OpenFileDialog dialog = Dialogs.CreateOpenFileDialog(projectTrendPath,
                                                                 "Attach trend data to the open coverage data",
                                                                 Dialogs.FileFilter.TrendData);

                if (PersistenceHelper.IsPropertySet(PersistableName, trendFileNamePropertyName + ".filterIndex")) {
                    dialog.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, trendFileNamePropertyName + ".filterIndex");
                }
                if (GarreTor.Explorer.Framework.Utilities.Dialogs.WasOkClicked(dialog.ShowDialog(OutputView))) {
                    PersistenceHelper.SetPropertyValue(PersistableName, trendFileNamePropertyName, dialog.FileName);
                    PersistenceHelper.SetPropertyValue(PersistableName, trendFileNamePropertyName + ".filterIndex", dialog.FilterIndex.ToString());
                    PopulateTrendsAndUpdateTrendPane(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Changes the color theme in the application
        /// </summary>
        /// <param name="theme"></param>
        public void ChangeTheme(Theme theme) {
            if(theme != null) {
                // A null theme is ignored and the current theme stays.
                AppSetting.CurrentTheme = theme;
            }
        }

        /// <summary>
        /// Switches the report style.
        /// </summary>
        /// <param name="style">The new ReportStyle</param>
        public void ChangeReportStyle(ViewReportStyle style) {
            // This overload and the matching filter and sort overloads do nothing unless coverage
            // data is open.
            if (IsCoverageDataOpen) {
                ChangeReportStyle(CurrentProject.MainView,style);
            }
        }

        /// <summary>
        /// Switches the report style.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="style">The new ReportStyle</param>
        private void ChangeReportStyle(ICoverageView view, ViewReportStyle style) {
            // ViewSetting's PropertyChanged is subscribed by OnCoverageDataChanged. If ViewSetting
            // raises that event for this change, the coverage data can be marked dirty. The trend
            // graph is redrawn after each style change.
            view.ViewSetting.ReportStyle = style;
            ResetTrendGraph();
        }

        /// <summary>
        /// Switches the filter style.
        /// </summary>
        /// <param name="style">The new FilterStyle</param>
        public void ChangeFilterStyle(ViewFilterStyle style) {
            if (IsCoverageDataOpen) {
                ChangeFilterStyle(CurrentProject.MainView,style);
            }
        }

        /// <summary>
        /// Switches the filter style.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="style">The new FilterStyle</param>
        private void ChangeFilterStyle(ICoverageView view, ViewFilterStyle style) {
            view.ViewSetting.FilterStyle = style;
            ResetTrendGraph();
        }

        /// <summary>
        /// This method handles changes to the currently selected sorting
        /// format for the open coverage file.
        /// </summary>
        ///<param name="style">The sort style.</param>
        public void ChangeSortStyle(ViewSortStyle style) {
            if (IsCoverageDataOpen) {
                ChangeSortStyle(CurrentProject.MainView, style);
            }
        }

        /// <summary>
        /// This method handles changes to the currently selected sorting
        /// format for the open coverage file.
        /// </summary>
        /// <param name="view"></param>
        ///<param name="style">The sort style.</param>
        private void ChangeSortStyle(ICoverageView view, ViewSortStyle style) {
            view.ViewSetting.SortStyle = style;
            ResetTrendGraph();
        }

        /// <summary>
        /// This method clears the coverage file from the current session.
        /// It is assumed that prior to invoking this method that the current data has been saved if necessary.
        /// </summary>
        /// <param name="unloadCoverageData">if set to <c>true</c> [unload coverage data].</param>
        internal void ClearCoverageDataDependants(bool unloadCoverageData) {
            //deselect any selected node
            OutputView.TreeViewControl.SelectedNode = null;
            //removes any viewdocuments currently open
            OutputView.TabControl.Clear();
            // The selection, open documents, status text and ignored-document list are cleared
            // even when no coverage data is open. The data itself is unloaded only when data is
            // open and unloadCoverageData is true.
            ClearStatusMessages();
            //Reset the ignore list
            _tabController.ClearIgnoredDocuments();
            if (IsCoverageDataOpen) {
                if (unloadCoverageData) {
                    if (CurrentProject != null) {
                        // The handlers are removed before CloseCoverageData, so changes raised
                        // during the unload do not reach OnCoverageDataChanged, and the old view
                        // stops calling into this controller.
                        CurrentProject.MainView.ViewSetting.PropertyChanged -= OnCoverageDataChanged;
                        CurrentProject.MainView.PropertyChanged -= OnCoverageDataChanged;
                        CloseCoverageData();
                    }
                    IsCoverageDataDirty = false;
                }
            }
        }

        /// <summary>
        /// Clears the notifications to any status bar listeners
        /// </summary>
        public void ClearStatusMessages() {
            OutputView.txtStatus.Text = string.Empty;
        }

        /// <summary>
        /// Handles the closing of the current coverage data.
        /// </summary>
        public void CloseCoverageData() {
            // Has no checks of its own and expects a project with loaded data. It also clears the
            // saved tree state and tells the window that the head node changed.
            CurrentProject.UnloadCoverageData();
            TreeViewHelper.ClearState();
            OutputView.OnHeadNodeProxyChanged();
            SendStatusMessage("Coverage file closed");
        }

        /// <summary>
        /// Closes the application.
        /// </summary>
        public void CloseApplication() {
            // Closing raises the window's Closing event, so OnClosing can still cancel the close.
            if (OutputView != null) {
                OutputView.Close();
            }
        }

        /// <summary>
        /// Closes the project.
        /// </summary>
        public void CloseProject() {
            // The project is not left empty: after the save prompts pass, it is replaced by a
            // clone of the default project. Does nothing in TDNETMode.
            if(!AppSetting.TDNETMode && IsProjectOpen && PromptCheckCurrentCoverageDataAndProject()) {
                ReplaceCurrentProject(AppSetting.DefaultProject.Clone() as GarreTor3Project);
            }
        }

        /// <summary>
        /// Handler for the callback from
        /// CoverageView.DoLoadNewViewInBackground Function
        /// </summary>
        /// <param name="loader">The loader.</param>
        private void CoverageFileLoaded(BackgroundCoverageFileLoader loader) {
            // Callback from BackgroundCoverageFileLoader. The old data is unloaded and
            // unsubscribed before the new view is subscribed and attached to the project. The file
            // date is then recorded, so ProcessOnFocus does not offer to reload the file just
            // loaded. The tree snapshot taken in OpenCoverageData is reapplied after the head node
            // is refreshed.
            try {
                if (loader.NewView != null) {
                    ClearCoverageDataDependants(true);
                    SendStatusMessage(string.Empty);
                    loader.NewView.PropertyChanged += OnCoverageDataChanged;
                    loader.NewView.ViewSetting.PropertyChanged += OnCoverageDataChanged;
                    // The loader's ForceProjectSettingsIntoView flag is passed on to
                    // AttachCoverageData, and the loader's CoverageUrl becomes the project's
                    // coverage file.
                    CurrentProject.AttachCoverageData(loader.NewView, loader.CoverageUrl, loader.ForceProjectSettingsIntoView);
                    SetCoverageFileDate();
                    this.AppSetting.AddRecentCoverageFiles(loader.Paths.ToArray());
                    OutputView.OnHeadNodeProxyChanged();
                    OutputView.TreeViewControl.ExpandCertainNodes(OutputView.TreeViewControl.TopLevelParentNode, ExpandedState.ExpandedNodes, true);
                    
                    OutputView.HeadNodeProxy.ShowExcludedNodes = CurrentProject.ShowExcludedNodes;                    
                    if (ExpandedState.SelectedNode != null) {
                        // The selection is queued at Background priority, below layout and
                        // rendering, so it runs after the tree has handled the expansion above.
                        OutputView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExpandSelectedNode(DispatcherExpandSelectedTreeViewNode), ExpandedState.SelectedNode.Signature);
                    }
                    ShutdownBusyWindow();

                    string trendFile;
                    // Set only by callers that pass attachTrends, such as the reload after a
                    // runner execution. The trend file is whichever one the project's run settings
                    // name.
                    if (loader.AttachTrends) {
                        //If there is a trend file in this loaded persistence file, grab it
                        trendFile = CurrentProject.GarreTorRunSettings.CoverageTrend;
                        PopulateTrendsAndUpdateTrendPane(trendFile);
                    }

                    //make sure this is enabled in case we just unloaded a trend file
                    RoutedUICommand reloadTrendCommand = Application.Current.Resources["LoadTrendFile"] as RoutedUICommand;
                    if(reloadTrendCommand != null) {
                        // CanExecute only asks the command, and its result is not used. The main
                        // window asks all its commands again when IsCoverageDataOpen changes.
                        reloadTrendCommand.CanExecute(null, null);
                    }
                }
            } catch (Exception ex) {
                SendErrorMessage("There was an error opening the coverage data files. Error: '" + ex.Message + "'");
            } finally {
                // Runs whether the load succeeded, found no view or threw. The loader is reset,
                // the tree snapshot is dropped so a later load cannot reuse it, and the busy
                // window is closed.
                loader.ResetState();
                ExpandedState.ClearTreeState();
                ShutdownBusyWindow();
            }
        }

        /// <summary>
        /// Creates a new project using fresh default values.
        /// </summary>
        public void CreateProject() {
            // TDNETMode skips the save prompts. The new project is marked dirty right after
            // ReplaceCurrentProject clears the flag, so closing it unsaved brings up a prompt. The
            // project page of the options window opens next.
            if (AppSetting.TDNETMode || PromptCheckCurrentCoverageDataAndProject()) {
                GarreTor3Project newProject = AppSetting.DefaultProject.Clone() as GarreTor3Project;
                ReplaceCurrentProject(newProject);
                IsProjectDirty = true;
                ShowProjectEditWindow();
            }
        }

        /// <summary>
        /// Delegate type used to queue DispatcherExpandSelectedTreeViewNode through the dispatcher
        /// in CoverageFileLoaded.
        /// </summary>
        private delegate void ExpandSelectedNode(string signature);

        private void DispatcherExpandSelectedTreeViewNode(string signature) {
            OutputView.TreeViewControl.SelectNode(signature);
        }

        /// <summary>
        /// Processes a request to explore the containing directory
        /// </summary>
        public void ExploreMainViewDirectory() {
            if (IsCoverageDataOpen) {
                // Opens the folder that holds the coverage file with the shell's default handler.
                Process.Start(Path.GetDirectoryName(MainViewCoverageUri));
            }
        }

        /// <summary>
        /// Returns the last modified time of a given file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private DateTime? FileDate(string path) {
            // Returns null for an empty path or a missing file, and the local last write time
            // otherwise. FileInfo can throw on a malformed path, and both callers catch that.
            if(String.IsNullOrEmpty(path)) {
                return null;
            }
            FileInfo fi = new FileInfo(path);
            if(fi.Exists) {
                return fi.LastWriteTime;
            }
            return null;
        }

        public void GotoNextClass(bool forward) {
            // Moves the tree selection to the next or previous uncovered class, then flashes the
            // new selection in the source tab. GotoNextLine does the same for uncovered lines.
            if (forward) {
                OutputView.TreeViewControl.MoveNextUncoveredClass();
            } else {
                OutputView.TreeViewControl.MovePrevUncoveredClass();
            }
            ScrollActiveDocumentToSelectedNode();
        }

        /// <summary>
        /// Go to the next/previous line in the current coverage set
        /// </summary>
        /// <param name="forward">if set to <c>true</c> [forward].</param>
        public void GotoNextLine(bool forward) {
            if (forward) {
                OutputView.TreeViewControl.MoveNextUncoveredLine();
            } else {
                OutputView.TreeViewControl.MovePrevUncoveredLine();
            }
            ScrollActiveDocumentToSelectedNode();
        }

        /// <summary>
        /// Determines on app launch what's the best project to load
        /// </summary>
        private void LoadProjectAndCoverageDataOnStartup() {
            // The first argument is the executable and is skipped. Every existing file is
            // classified, and only project and coverage files are kept, as full paths. A file that
            // cannot be classified is traced and skipped. The "//tdnet" switch is not a file, so
            // it is read from args further down.
            IEnumerable<string> args = Environment.GetCommandLineArgs().Skip(1);
            var files = new List<KeyValuePair<GarreTorDocumentType, string>>();

            foreach (var arg in args) {
                if(System.IO.File.Exists(arg)) {
                    try {
                        GarreTorDocumentType type = GarreTor.Framework.Utilities.GarreTorXmlUtilities.FindFileType(arg);
                        if(type == GarreTorDocumentType.GarreTorPersistenceFile || 
                            type == GarreTorDocumentType.GarreTorCoverageFile) {
                                files.Add(new KeyValuePair<GarreTorDocumentType, string>(type, System.IO.Path.GetFullPath(arg)));
                        }
                    }
                    catch(Exception ocurred) {
                        Trace.WriteLine("Encountered exception while trying to FindFileType() on startup." + Environment.NewLine + ocurred.Message + Environment.NewLine + ocurred.StackTrace);
                    }
                }
            }

            bool openLastCoverageDataUponNoInput = true;

            // A project argument wins. For example, the arguments "app.proj run.cov" open
            // app.proj, ignore run.cov, and may still open the project's own coverage file below,
            // because the flag stays true.
            var project = files.Where(k => k.Key == GarreTorDocumentType.GarreTorPersistenceFile).Select(k => k.Value).FirstOrDefault();

            if(project != null) {
                Trace.WriteLine("opening project file");
                OpenProject(project, false);

            } else {
                var coverageData = files.Where(k => k.Key == GarreTorDocumentType.GarreTorCoverageFile).Select(k => k.Value).ToArray();

                // Coverage files on the command line turn off the automatic reload of the last
                // coverage data. TDNETMode is set only here, from the "//tdnet" switch. Without
                // coverage files, TDNETMode is left as it was.
                if (coverageData.Length > 0) {
                    openLastCoverageDataUponNoInput = false;
                    Trace.WriteLine("setting TDNETMode");
                    AppSetting.TDNETMode = args.Where(ss => ss.Equals(@"//tdnet", StringComparison.InvariantCultureIgnoreCase)).Count() > 0;
                }

                Trace.WriteLine("opening the last opened project");
                this.LoadProjectOnStartup();

                Trace.WriteLine("loading coverage data files from the command line");
                if (coverageData != null && coverageData.Length > 0) {
                    // The last project is loaded first, so these files open into it, replacing any
                    // data without a save prompt.
                    OpenCoverageData(coverageData, true, false);
                }
            }

            if (openLastCoverageDataUponNoInput && AppSetting.LoadLastCoverageData) {
                 Trace.WriteLine("opening coverage file because app settings says to");
                this.OpenCoverageDataFromCurrentProject();
            }
        }

        /// <summary>
        /// Loads project on startup.
        /// </summary>
        private void LoadProjectOnStartup() {
            // Recent projects are tried in order until one opens. Each one that fails is removed
            // from the list. ToList takes a copy first, so the removal does not change the
            // collection being looped over. If none opens, or the setting is off, a clone of the
            // default project is used.
            if (AppSetting.LoadLastOpenProjectOnStart) {
                var recent = AppSetting.RecentProjects.ToList();
                foreach (string recentProjectPath in recent) {
                    if (OpenProject(recentProjectPath, false)) {
                        SendStatusMessage("Opened project '" + CurrentProject.ProjectName + "'");
                        break;
                    }

                    AppSetting.RemoveRecentProject(recentProjectPath);
                }
            }
            if (CurrentProject == null) {
                ReplaceCurrentProject(AppSetting.DefaultProject.Clone() as GarreTor3Project);
                SendStatusMessage("Opened the default project.");
            }

        }        

        /// <summary>
        /// Raises PropertyChanged for the given name. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// GetsCalled when the main window closes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void OnClosing(object sender, CancelEventArgs e) {
            // save the recent projects
            AppSetting.Save();
            // Settings are saved before anything can cancel the close. The save prompts are
            // skipped in TDNETMode. The running check comes after the prompts, so a user can be
            // asked to save and still have the close refused while coverage is being gathered.
            if ( !AppSetting.TDNETMode && !PromptCheckCurrentCoverageDataAndProject()) {
                e.Cancel = true;
            }
            if (IsGarreTorRunning) {
                MessageBox.Show(OutputView, "Unable to close GarreTor Explorer while gathering coverage. Stop gathering coverage first, then close GarreTor Explorer.", "First stop gathering coverage", MessageBoxButton.OK);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Post Project/Coverage Data loaded callback
        /// This allows us to track changes and mark the data dirty when needed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnCoverageDataChanged(object sender, PropertyChangedEventArgs e) {
            // Only changes from a view or its settings count. NodeCoverageState and
            // ViewDisplayName never mark the data dirty. Any other property counts unless the
            // property carries XmlIgnoreAttribute, meaning it is not written when the data is
            // serialised.
            if (sender is ICoverageView || sender is IViewSetting) {
                if (e.PropertyName != "NodeCoverageState" && e.PropertyName != "ViewDisplayName") {
                    PropertyInfo propInfo = sender.GetType().GetProperty(e.PropertyName);
                    Object[] attrObj = propInfo.GetCustomAttributes(typeof(XmlIgnoreAttribute), false);
                    if (attrObj == null || attrObj.Length == 0) {
                        IsCoverageDataDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Drags the drop coverage data.
        /// </summary>
        /// <param name="files">The files.</param>
        public void OnDragDropCoverageData(string[] files) {
            // A null or empty drop is ignored. With data open, the user chooses what to do, and
            // Nothing cancels the drop.
            if(files == null || files.Length == 0) {
                return;
            }

            if(IsCoverageDataOpen) {
                DragDropQuestion wind = new DragDropQuestion(files, OutputView);
                wind.ShowDialog();
                DragDropQuestion.DragDropAction result = wind.Result;
                if (result == DragDropQuestion.DragDropAction.Nothing) {
                    return;
                }
                // Merging is the default. Any answer other than Replace or Cancel merges into the
                // open data; Replace first offers to save the open data.
                bool overrideExisting = DragDropQuestion.DragDropAction.Replace == result;
                OpenCoverageData(files, overrideExisting, overrideExisting);
            } else {
                // With no data open, editions that have the feature open every dropped file.
                // Otherwise only the first file is opened, after the user confirms. In both cases
                // the open replaces without prompting and does not force project settings.
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.OpenCoverageDataFromCommandLine)) {
                    OpenCoverageData(files, true, false,false);
                } else {
                    //GarreTor Classic, better only load the first
                    if(files.Length > 1) {
                        MessageBoxResult result = MessageBox.Show(OutputView, "GarreTor Classic does not support merging multiple coverage data files." +
                                                                          "Only the first file will be opened.", "Cannot open more than one file",
                                                                  MessageBoxButton.OKCancel);
                        if(result == MessageBoxResult.OK) {
                            OpenCoverageData(new string[] {files[0]}, true, false, false);                            
                        }
                    } else {
                        OpenCoverageData(files, true, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Post Project/Coverage Data loaded callback
        /// This allows us to track changes and mark the data dirty when needed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnProjectChanged(object sender, PropertyChangedEventArgs e) {
            //special-case stuff
            if (sender is GarreTor3Project) {
                // Project-specific properties are handled first. ShowExcludedNodes is pushed to
                // the tree only once the tree has a head node. ProjectName refreshes the window
                // title, and MainView refreshes IsCoverageDataOpen.
                if (e.PropertyName == "ShowExcludedNodes") {
                    TreeCoverageView view = OutputView.TreeViewControl;
                    if (view != null) {
                        if (view.HeadNode != null) {
                            view.ShowExcludedNodes = CurrentProject.ShowExcludedNodes;
                        }
                    }
                }
                if(e.PropertyName == "ProjectName") {
                    NotifyPropertyChanged("ApplicationTitle");
                }
                if (e.PropertyName == "MainView") {
                    NotifyPropertyChanged("IsCoverageDataOpen");
                }
            }
            // A change marks the project dirty unless its property has XmlIgnoreAttribute. Names
            // listed in GarreTor3Project.XmlNotIgnoreProperties count even with that attribute.
            // For names in ObjectProperties, the property's new value is also subscribed, so
            // changes inside that nested object mark the project dirty too.
            PropertyInfo propInfo = sender.GetType().GetProperty(e.PropertyName);
            Object[] attrObj = propInfo.GetCustomAttributes(typeof(XmlIgnoreAttribute), false);
            if (attrObj == null || attrObj.Length == 0 || GarreTor3Project.XmlNotIgnoreProperties.Contains(e.PropertyName)) {
                IsProjectDirty = true;
                if (GarreTor3Project.ObjectProperties.Contains(e.PropertyName)&& propInfo.CanRead) {
                    INotifyPropertyChanged obj = propInfo.GetValue(sender, null) as INotifyPropertyChanged;
                    if (obj != null) {
                        obj.PropertyChanged += OnProjectChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Same dialog as OpenCoverageData, but the chosen files are merged into the open data when
        /// there is any.
        /// </summary>
        public void OpenAndMergeCoverageData() {
            OpenAndPromptCoverageData(false);
        }

        /// <summary>
        /// The dialog starts at the open coverage file, or at the last file chosen here when there
        /// is none. Only the first selected file's path is remembered. The open always prompts to
        /// save unsaved coverage changes first.
        /// </summary>
        private void OpenAndPromptCoverageData(bool overwriteExisting) {
            const string coverageFilePathPropertyName = "coverageFilePath";
            String existingCoverageDataPath = MainViewCoverageUri;

            if(String.IsNullOrEmpty(existingCoverageDataPath)) {
                existingCoverageDataPath = PersistenceHelper.GetPropertyValue(this.PersistableName,coverageFilePathPropertyName);
            }

            OpenFileDialog dialog = Dialogs.CreateOpenFileDialog(existingCoverageDataPath,
                                                                 "Open coverage data file(s)...",
                                                                 Dialogs.FileFilter.CoverageData, true);
            if (Dialogs.WasOkClicked(dialog.ShowDialog(OutputView))) {
                PersistenceHelper.SetPropertyValue(this.PersistableName,coverageFilePathPropertyName, dialog.FileNames[0]);
                OpenCoverageData(dialog.FileNames,overwriteExisting,true);
            }
        }

        /// <summary>
        /// Opens the coverage data.
        /// </summary>
        public void OpenCoverageData() {
            OpenAndPromptCoverageData(true);
        }

        /// <summary>
        /// Neither forces project settings into the view nor attaches trends.
        /// </summary>
        public void OpenCoverageData(string[] files, bool overwrite, bool promptToSave) {
            this.OpenCoverageData(files, overwrite, promptToSave,false);
        }

        public void OpenCoverageData(string[] files, bool overwrite, bool promptToSave, bool forceProjectSettingsIntoView)
        {
            this.OpenCoverageData(files, overwrite, promptToSave, forceProjectSettingsIntoView, false);
        }

        /// <summary>
        /// Opens the coverage data.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="promptToSave">if set to <c>true</c> [prompt to save].</param>
        /// <param name="forceProjectSettingsIntoView">if set to <c>true</c> [force project settings into view].</param>
        /// <param name="attachTrends">if set to <c>true</c> [attach trends].</param>
        private void OpenCoverageData(string[] files, bool overwrite, bool promptToSave, bool forceProjectSettingsIntoView, bool attachTrends) {
            // An empty array does nothing, and a cancelled save prompt stops the open. Replacing,
            // or loading with no data open, builds a new view whose coverage file is the first
            // path. Otherwise the files are merged into MainView, and the existing coverage file
            // path is kept. Results arrive in CoverageFileLoaded, and errors close the busy window
            // and show a message.
            if (files.Length <= 0) {
                return;
            }

            if (promptToSave) {
                if (!this.PromptCheckCurrentCoverageData()) {
                    return;
                }
            }
            // The tree is captured before the load, so CoverageFileLoaded can restore the
            // expansion and selection afterwards.
            this.ExpandedState.StoreTreeState(OutputView.TreeViewControl.TopLevelParentNode, OutputView.TreeViewControl.SelectedNode);

            try {
                // ProjectFileUtilities.CreateRootedPath turns the file names into the path list
                // used from here on, using the project's run settings. The busy window shows only
                // when those files are large.
                List<string> paths = ProjectFileUtilities.CreateRootedPath(files, CurrentProject.GarreTorRunSettings);
                SetupBusyWindow(paths);
                if (overwrite || !IsCoverageDataOpen) {
                    var coverageUri = paths[0];                    
                    BackgroundCoverageFileLoader.Load(null, paths, coverageUri, forceProjectSettingsIntoView, attachTrends, AppSetting.MergeFilterMode, CoverageFileLoaded, (message,thrown) =>
                                                                                                                                                                                          {
                                                                                                                                                                                              ShutdownBusyWindow();
                                                                                                                                                                                              ShowErrorMessageWindow(message);
                                                                                                                                                                                          });
                    
                } else {
                    var coverageUri = MainViewCoverageUri;                    
                    BackgroundCoverageFileLoader.Load(CurrentProject.MainView,paths,coverageUri,forceProjectSettingsIntoView,attachTrends, AppSetting.MergeFilterMode, CoverageFileLoaded, (message, ex) =>
                                                                                                                                                                                                      {
                                                                                                                                                                                                          ShutdownBusyWindow();
                                                                                                                                                                                                          ShowErrorMessageWindow(message);
                                                                                                                                                                                                      });
                    
                }
            }
            catch (Exception ex) {
                SendErrorMessage("There was an error opening the coverage data files. Error: '" + ex.Message + "'");
            }
        }

        /// <summary>
        /// Opens the coverage data from current project.
        /// </summary>
        private void OpenCoverageDataFromCurrentProject() {
            // If the stored file is missing, it is removed from the recent list and the file name
            // is looked for in the project's folder. For example, "out/run.cov" with a project at
            // "work/app.proj" tries "work/run.cov". If the project has no file path, nothing is
            // reported.
            if (IsProjectOpen && !String.IsNullOrEmpty(CurrentProject.CoverageDataURL)) {
                if(System.IO.File.Exists(CurrentProject.CoverageDataURL)) {
                    OpenCoverageData(new string[]{CurrentProject.CoverageDataURL}, true, false);
                } else {
                    AppSetting.RemoveRecentCoverageFile(CurrentProject.CoverageDataURL);
                    //try getting the path of the project and assuming the file might be located there
                    if(!string.IsNullOrEmpty(CurrentProject.ProjectURL)) {
                        string dir = System.IO.Path.GetDirectoryName(CurrentProject.ProjectURL);
                        string file = System.IO.Path.GetFileName(CurrentProject.CoverageDataURL);
                        string rebasedCoverageDataURL = System.IO.Path.Combine(dir,file);
                        if(System.IO.File.Exists(rebasedCoverageDataURL)) {
                            OpenCoverageData(new string[] {rebasedCoverageDataURL},true,false);
                        }
                        else {
                            SendStatusMessage(string.Format("Unable to open coverage data file at '{0}'",CurrentProject.CoverageDataURL));
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// The dialog starts at the open project's file, or at the last project path chosen here.
        /// After OK, the project opens, and its coverage data opens too when
        /// AppSetting.LoadLastCoverageData is set.
        /// </summary>
        public void OpenProject() {
            const string projPathPropertyName = "projectFilePath";
            const string filterIndexPropertyName = projPathPropertyName + ".filterIndex";
            string existingProjectPath = CurrentProject.ProjectURL;
            if(string.IsNullOrEmpty(existingProjectPath)) {
                existingProjectPath = PersistenceHelper.GetPropertyValue(PersistableName, projPathPropertyName);
            }                        
            OpenFileDialog dialog = Dialogs.CreateOpenFileDialog(existingProjectPath,
                                                                 "Open a saved project...",
                                                                 Dialogs.FileFilter.Project);

            if(PersistenceHelper.IsPropertySet(PersistableName, filterIndexPropertyName)) {
                dialog.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, filterIndexPropertyName);
            }  
            if (Dialogs.WasOkClicked(dialog.ShowDialog(OutputView))) {              
                PersistenceHelper.SetPropertyValue(this.PersistableName, projPathPropertyName, dialog.FileName);
                PersistenceHelper.SetPropertyValue(this.PersistableName, filterIndexPropertyName, dialog.FilterIndex.ToString());
                OpenProject(dialog.FileName,AppSetting.LoadLastCoverageData);
            }
        }

        /// <summary>
        /// Opens the Project.
        /// </summary>
        /// <param name="fileURL">The file URL.</param>
        /// <param name="openCoverageDataToo"> </param>
        /// <returns></returns>
        public bool OpenProject(string fileURL, bool openCoverageDataToo) {
            // Returns true only when the project was loaded and made current, which
            // LoadProjectOnStartup relies on. A missing file, a cancelled save prompt, a null load
            // or an exception all return false. Only the null load shows a message box; the other
            // failures report through the status bar, and a cancelled prompt reports nothing. In
            // TDNETMode the save prompts are skipped.
            if(String.IsNullOrEmpty(fileURL) || !System.IO.File.Exists(fileURL)) {
                SendErrorMessage("Unable to locate project file '" + fileURL + "'");
                return false;
            }

            if (AppSetting.TDNETMode || PromptCheckCurrentCoverageDataAndProject()) {
                try {
                    GarreTor3Project project = GarreTor3Project.Load(fileURL);
                    if (project == null) {
                        ShowErrorMessageWindow(
                            "There was an error opening the project. Make sure the project file exists and is a valid GarreTor project file.");
                        return false;
                    }
                    ReplaceCurrentProject(project);
                    AppSetting.AddRecentProject(fileURL);

                    SendStatusMessage("Opened Project '" + project.ProjectName + "'");
                    if (openCoverageDataToo) {
                        OpenCoverageDataFromCurrentProject();
                    }
                    return true;
                } catch (Exception ex) {
                    SendErrorMessage("There was an error opening the project. Error: " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the refresh coverage data.
        /// </summary>
        public void OpenRefreshCoverageData() {
            // Reloads the same file, replacing the view without a save prompt, so any unsaved
            // coverage changes are dropped.
            if (!String.IsNullOrEmpty(MainViewCoverageUri)) {
                OpenCoverageData(new string[] {MainViewCoverageUri}, true, false);
            }
        }

        /// <summary>
        /// Opens the source selection in visual studio.
        /// </summary>
        public void OpenSourceSelectionInVisualStudio() {
            if (!IsCoverageDataOpen) {
                SendStatusMessage("No coverage file loaded.");
                return;
            }

            if (OutputView.TabControl.SelectedTab == null || OutputView.TabControl.SelectedTab.IsSourceCodeTab == false) {
                SendStatusMessage("No source code file to open");
                return;
            }

            string filename = OutputView.TabControl.SelectedTab.AsSourceCodeTab.SourceFile.Url;
            ICoverageViewNode selected = OutputView.TreeViewControl.SelectedInstrumentedPoint;
            if(selected != null) {
                OpenSourceCodeInVisualStudio(filename,((ICoverageViewInstrumentedPoint)selected.Item).StartLine);
                return;
            }
            OpenSourceCodeInVisualStudio(filename);
        }

        /// <summary>
        /// Tries to open the specified
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void OpenSourceCodeInVisualStudio(string filename) {
            OpenSourceCodeInVisualStudio(filename, 1);
        }

        /// <summary>
        /// Opens the source code in visual studio.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="line"> </param>
        private void OpenSourceCodeInVisualStudio(string filename,int line) {
            // An empty file name is ignored. Any exception from VisualStudioUtilities ends up only
            // as a status message.
            if (String.IsNullOrEmpty(filename)) {
                return;
            }            
            try {               
                VisualStudioUtilities.MoveToLineAndOffset(filename,line,1);                    
            } catch (Exception e) {
                SendErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// Does trendy stuff
        /// </summary>
        /// <param name="trendFile">The trend file.</param>
        private void PopulateTrendsAndUpdateTrendPane(string trendFile) {
            // A missing file, or no open coverage data, makes this do nothing without any message.
            // A busy window is shown before the background load, and TrendFileLoaded closes it.
            // Load errors go to ShowErrorMessageWindow.
            if (!String.IsNullOrEmpty(trendFile)) {
                string normalized = ProjectFileUtilities.CreateRootedPath(trendFile, CurrentProject.GarreTorRunSettings);
                if (System.IO.File.Exists(normalized) && IsProjectOpen && IsCoverageDataOpen) {
                    SetupTrendBusyWindow();
                    try {
                        BackgroundTrendFileLoader.Load(CurrentProject.MainView, normalized, AppSetting.HideFailedBuildsInTrends, TrendFileLoaded, ShowErrorMessageWindow);
                    } catch (Exception ex) {
                        SendErrorMessage("Error loading trends file: " + ex.Message);
                    }
                }
            }
        }

        private void TrendFileLoaded(BackgroundTrendFileLoader loader) {
            // The busy window closes before the tree is touched. After the reselect below, a
            // message box is shown when no run statistics remain after filtering.
            ShutdownBusyWindow();
            try {
                // To force the updating of graph and image elements, select the topmost node or toggle
                // the selection. Failure to do this will not perform the update.
                if (OutputView.TreeViewControl != null) {
                    if (OutputView.TreeViewControl.SelectedNode == null) {
                        OutputView.TreeViewControl.SelectedNode = OutputView.HeadNodeProxy;
                    } else {
                        ICoverageViewNode selectedNode = OutputView.TreeViewControl.SelectedNode;
                        OutputView.TreeViewControl.SelectedNode = null;
                        OutputView.TreeViewControl.SelectedNode = selectedNode;
                    }
                }
                //let the people know we don't have valid trend data
                if(loader.View.Trends.FilteredStatistics.Count() == 0) {
                    MessageBox.Show(
                        "The Trend file either contains no valid data or no successful coverage runs. Please uncheck the 'Hide Failed Builds' checkbox in the application settings.");
                }
            } catch (Exception ex) {
                SendErrorMessage("Error setting treeview node after loading trends file: " + ex.Message);
            }
        }

        /// <summary>
        /// Required when app looses/gains focus
        /// </summary>
        public void ProcessOnFocus() {
            // Does nothing when AppSetting.IgnoreReloadCoverage is set, while a run is in
            // progress, or during a nested call. The first date seen becomes the baseline. For
            // example, with a baseline of 10:00 and the file rewritten at 10:05, the user is asked
            // once. Because the date is reset before the answer is acted on, declining does not
            // bring the question back until the file changes again.
            if(AppSetting.IgnoreReloadCoverage) {
                return;
            }
            if(!IsGarreTorRunning && ! _processingOnFocus) {                
                try {
                    _processingOnFocus = true;
                    DateTime? fileDate = FileDate(MainViewCoverageUri);
                    if(fileDate.HasValue) {
                        if(CoverageFileDate == DateTime.MinValue) {//first time called
                            CoverageFileDate = fileDate.Value;
                        }                        
                        if(fileDate > CoverageFileDate) {
                            MessageBoxResult result = MessageBox.Show(OutputView, "Would you like to reload the coverage file?",
                                                                            "Reload coverage file?", MessageBoxButton.YesNo);
                            SetCoverageFileDate();//reset this before opening
                            if (result == MessageBoxResult.Yes) {                                
                                OpenCoverageData(new string[] { MainViewCoverageUri }, true,true);
                            }
                        }
                    }
                } catch {
                    // Any exception is swallowed, including the one raised when no project is
                    // open. The guard flag is then cleared on the next line.
                    ;//ignore exception from process out side our control
                }
                _processingOnFocus = false;
            }
        }

        /// <summary>
        /// Prompts the check current coverage data.
        /// </summary>
        /// <returns></returns>
        internal bool PromptCheckCurrentCoverageData() {
            // Returns true when it is fine to go on: there are no unsaved changes, or the user
            // chose No and discards them. After Yes, it returns true only if the save cleared the
            // dirty flag. A failed save or a cancelled Save As dialog therefore returns false.
            if(IsCoverageDataOpen && IsCoverageDataDirty) {
                MessageBoxResult result = MessageBox.Show("The coverage data has unsaved changes. Would you like to save them?",
                                                                "Save changes to the current coverage data?",
                                                                MessageBoxButton.YesNoCancel);
                if(result == MessageBoxResult.Cancel) {
                    return false;
                }
                if(result == MessageBoxResult.Yes) {
                    SaveCoverageData();
                    return !IsCoverageDataDirty;
                }
            }
            return true;
        }

        /// <summary>
        /// Prompts the check current coverage data and project.
        /// </summary>
        /// <returns></returns>
        private bool PromptCheckCurrentCoverageDataAndProject() {
            // The coverage prompt runs first. Cancelling it, or a save that fails or is cancelled,
            // skips the project prompt. Choosing Yes saves and then goes on.
            return PromptCheckCurrentCoverageData() && PromptCheckCurrentProject();
        }

        /// <summary>
        /// Prompts the check current project.
        /// </summary>
        /// <returns></returns>
        private bool PromptCheckCurrentProject() {
            // Same rules as PromptCheckCurrentCoverageData, applied to the project's dirty flag
            // and SaveProject.
            if(IsProjectOpen && IsProjectDirty) {
                MessageBoxResult result = MessageBox.Show(OutputView, "Project '" + CurrentProject.ProjectName +
                                                               "' has unsaved changes. Would you like to save them?",
                                                                "Save changes to the current project?",
                                                                MessageBoxButton.YesNoCancel);
                if(result == MessageBoxResult.Cancel) {
                    return false;
                }
                if(result == MessageBoxResult.Yes) {
                    SaveProject();
                    return !IsProjectDirty;
                }
            }
            return true;
        }

        private void ResetTrendGraph() {
            // Redraws the window's trend graph from the current settings.
            this.OutputView.trendsGraph.UpdateGraph();
        }

        /// <summary>
        /// Replaces the current project.
        /// </summary>
        /// <param name="replaceWith">The replace with.</param>
        private void ReplaceCurrentProject(GarreTor3Project replaceWith) {
            //close the current file with out prompting since we already know to should be saved by now
            ClearCoverageDataDependants(true);
            //deal with prop changed
            if (CurrentProject != null) {
                // ClearCoverageDataDependants has already unloaded the data through the old
                // project, while it was still current. Handlers are moved from the old project's
                // three event sources to the new project's.
                CurrentProject.DefaultViewSetting.PropertyChanged -= OnProjectChanged;
                CurrentProject.GarreTorRunSettings.PropertyChanged -= OnProjectChanged;
                CurrentProject.PropertyChanged -= OnProjectChanged;
            }
            CurrentProject = replaceWith;

            //deal with prop changed
            if (CurrentProject != null) {
                CurrentProject.DefaultViewSetting.PropertyChanged += OnProjectChanged;
                CurrentProject.GarreTorRunSettings.PropertyChanged += OnProjectChanged;
                CurrentProject.PropertyChanged += OnProjectChanged;
            }
            // The swap itself never leaves the project dirty. Callers such as CreateProject set
            // the flag afterwards when needed.
            IsProjectDirty = false;
        }        

        /// <summary>
        /// Save the open coverage data.
        /// </summary>
        public void SaveCoverageData() {
            // Coverage data that was never saved to a file goes through the Save As dialog.
            if (IsCoverageDataOpen) {
                if (String.IsNullOrEmpty(MainViewCoverageUri)) {
                    SaveCoverageDataAs();
                    return;                    
                }

                SaveCoverageDataCommon(MainViewCoverageUri);
            }
        }

        /// <summary>
        /// Requests the users get prompted for
        /// a new location for the open coverage data
        /// </summary>
        public void SaveCoverageDataAs() {
            if (IsCoverageDataOpen) {
                // The remembered path uses its own key, "coverageDataPath", which is separate from
                // the "coverageFilePath" key used by the open dialog.
                string existingCoverageDataPath = PersistenceHelper.GetPropertyValue(PersistableName, "coverageDataPath");
                SaveFileDialog dialog = Dialogs.CreateSaveFileDialog(existingCoverageDataPath,
                                                                     "Save coverage data as...",
                                                                     Dialogs.FileFilter.CoverageData);

                //let the user know, they are about to lose the data
                dialog.OverwritePrompt = true;
                if (Dialogs.WasOkClicked(dialog.ShowDialog(OutputView))) {
                    PersistenceHelper.SetPropertyValue(PersistableName, "coverageDataPath", dialog.FileName);

                    SaveCoverageDataCommon(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Saves in compressed format. On success, the project points at the new file, the dirty
        /// flag is cleared and the file date is refreshed, so ProcessOnFocus does not offer to
        /// reload this save. On failure, the flag stays set, and the save prompts return false.
        /// </summary>
        private void SaveCoverageDataCommon(string fileURL) {
            if(String.IsNullOrEmpty(fileURL)) {
                throw new ArgumentNullException("fileURL");
            }


            try {
                CoverageLoader.Save(CurrentProject.MainView, fileURL, GarreTorCoverageFileFormat.Compressed, false);
                CurrentProject.CoverageDataURL = fileURL;
                IsCoverageDataDirty = false;
                SetCoverageFileDate();
            } catch (Exception ex) {
                SendErrorMessage("There was an error saving the coverage data. Error: '" + ex.Message + "'");
            }
        }

        /// <summary>
        /// Save the open project.
        /// </summary>
        public void SaveProject() {
            // A project without a file path goes through SaveProjectAs, which sets the path and
            // calls back here. A save that returns false or throws is reported in the status bar.
            // A thrown exception also opens the error report dialog. The dirty flag clears only on
            // success.
            if (IsProjectOpen) {
                if (String.IsNullOrEmpty(CurrentProject.ProjectURL)) {
                    SaveProjectAs();
                    return;
                }

                bool saveWasSuccessful = false;
                try {
                    saveWasSuccessful = CurrentProject.Save();
                } catch (Exception ex) {
                    const string message = "Unable to save project";
                    string body = "There was an error saving your project: " + ex.Message;
                    var viewModel = new AskToSubmitFogbugzViewModel(body,message,ex);                    
                    var window = new GarreTor.Explorer.Windows.AskToSubmitFogbugzWindow(viewModel, OutputView);
                    window.ShowDialog();
                } finally {
                    if (saveWasSuccessful) {
                        SendStatusMessage(String.Format("Saved project to '{0}'", CurrentProject.ProjectURL));                        
                        AppSetting.AddRecentProject(CurrentProject.ProjectURL);
                        IsProjectDirty = false;
                    } else {
                        SendErrorMessage("Unable to save the project to location '" + CurrentProject.ProjectURL + "'");
                    }
                }
            }
        }
        /// <summary>
        ///  Requests the users give us a new location for Saving the project
        /// </summary>
        public void SaveProjectAs() {
            if (IsProjectOpen) {
                const string projPathPropertyName = "projectFilePath";
                // Shares the "projectFilePath" keys with OpenProject, so both dialogs start from
                // the same folder and filter.
                string existingProjectPath = PersistenceHelper.GetPropertyValue(PersistableName, projPathPropertyName);
                SaveFileDialog dialog = Dialogs.CreateSaveFileDialog(existingProjectPath,
                                                                     "Save Project As...",
                                                                     Dialogs.FileFilter.Project);

                //let the user know, they are about to lose the data
                dialog.OverwritePrompt = true;
                if(PersistenceHelper.IsPropertySet(PersistableName,projPathPropertyName + ".filterIndex")){
                    dialog.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, projPathPropertyName + ".filterIndex");
                }

                if (Dialogs.WasOkClicked(dialog.ShowDialog(OutputView))) {
                    PersistenceHelper.SetPropertyValue(PersistableName, projPathPropertyName, dialog.FileName);
                    PersistenceHelper.SetPropertyValue(PersistableName, projPathPropertyName + ".filterIndex", dialog.FilterIndex.ToString());
                    CurrentProject.ProjectURL = dialog.FileName;
                    SaveProject();
                }
            }
        }

        private void ScrollActiveDocumentToSelectedNode() {
            // Flashes the selected instrumented point in the source tab. Nothing happens when no
            // point is selected.
            var node = OutputView.TreeViewControl.SelectedInstrumentedPoint;
            {
                if (node != null) {
                    _tabController.FlashPoint(node.Item as ICoverageViewInstrumentedPoint);
                }
            }
        }

        /// <summary>
        /// Writes to the window's status control directly, with no dispatcher hop, unlike
        /// ShowErrorMessageWindow. Each message replaces the one before it.
        /// </summary>
        public void SendStatusMessage(string message) {
            RecentStatusMessages.Add(message);
            OutputView.txtStatus.Text = message;
        }

        /// <summary>
        /// Shows the message the same way as SendStatusMessage, but records it in the error
        /// history.
        /// </summary>
        public void SendErrorMessage(string message) {
            RecentErrorMessages.Add(message);
            //Scream aboot the error
            OutputView.txtStatus.Text = message;
        }

        /// <summary>
        /// Displays the message in a message box and in the status bar
        /// </summary>
        /// <param name="message">The message.</param>
        public void ShowErrorMessageWindow(string message) {
            // Used as the error callback of the background loaders. Off the UI thread, it re-posts
            // itself through the window's dispatcher, so the status bar and message box are always
            // updated on that thread.
            if (OutputView.Dispatcher.CheckAccess()) {
                SendErrorMessage(message);
                MessageBox.Show(OutputView,message);
            } else {
                OutputView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(ShowErrorMessageWindow),message);
            }
        }

        /// <summary>
        /// A missing file leaves the stored date unchanged. Any exception from reading the date is
        /// ignored.
        /// </summary>
        private void SetCoverageFileDate() {
            try {
                DateTime? fileDate = FileDate(MainViewCoverageUri);
                if(fileDate.HasValue) {
                    CoverageFileDate = fileDate.Value;
                }
            }
            catch (Exception) {
                ;//no catching if we can't access
            }
        }

        /// <summary>
        /// Sets the cursor and status text and notifies IsGarreTorRunning, so bindings and commands
        /// that depend on it re-check.
        /// </summary>
        private void SetRunGarreTorWindowState(bool run) {
            if(run) {
                OutputView.Cursor = Cursors.Wait;
                SendStatusMessage("Starting GarreTor...");
                System.Diagnostics.Trace.WriteLine("Running GarreTor Start...");
                NotifyPropertyChanged("IsGarreTorRunning");
            } else {
                OutputView.Cursor = Cursors.Arrow;
                System.Diagnostics.Trace.WriteLine("Running GarreTor End...");
                ClearStatusMessages();
                NotifyPropertyChanged("IsGarreTorRunning");
            }
        }

        public void SetupBusyWindow(List<string> paths) {
            // The busy window shows only when the files total more than 500,000 bytes. For
            // example, two files of 300,000 bytes each (600,000) show it. When it is not shown,
            // the field keeps its previous reference.
            bool mustDisplayBusyWindow = AreFilesVeryLarge(paths.ToArray());
            if (mustDisplayBusyWindow) {
                busy = new BusyWindow("Loading coverage data...", OutputView);
                busy.Show();
            }
        }

        /// <summary>
        /// Setups the trend busy window.
        /// </summary>
        public void SetupTrendBusyWindow() {
            // Unlike coverage loads, trend loads and searches always show a busy window.
            busy = new BusyWindow("Loading Trend data...", OutputView);
            busy.Show();
        }

        /// <summary>
        /// Setups the search busy window.
        /// </summary>
        public void SetupSearchBusyWindow() {
            busy = new BusyWindow("Searching...", OutputView); 
            busy.Show();
        }

        /// <summary>
        /// Shutdowns the busy window. The loaders' error callbacks call this from their worker
        /// thread, so the close goes through the window's dispatcher.
        /// </summary>
        public void ShutdownBusyWindow() {
            if (busy != null) {
                busy.Dispatcher.Invoke(new Action(busy.Close));
            }
        }

        /// <summary>
        /// Shows the about.
        /// </summary>
        public void ShowAbout() {
            // Shown modally, owned by the main window.
            AboutWindow about = new AboutWindow();
            about.Owner = OutputView;
            about.ShowDialog();
        }

        public void ShowApplicationSettingsWindow() {
            ShowConfigurationWindow(OptionsWindow.Configpage.Application);
        }

        /// <summary>
        /// Modal. Settings are saved and the trend graph redrawn after the window closes, whatever
        /// the user did. Passing CurrentProject.MainView requires a project to be open.
        /// </summary>
        public void ShowConfigurationWindow(OptionsWindow.Configpage initialPage) {
            OptionsWindow options = new OptionsWindow(OutputView, initialPage, CurrentProject, CurrentProject.MainView);
            options.ShowDialog();
            AppSetting.Save();
            ResetTrendGraph();
        }

        public void ShowCoverageViewOptionsWindow() {
            ShowConfigurationWindow(OptionsWindow.Configpage.CoverageData);
        }

        public void ShowFAQ() {
            ShowHttpPage(FAQHtml);
        }

        public void ShowGenerateWindow() {
            // Edits the project's run settings in a modal window, then saves the application
            // settings.
            GenerateWindow gen = new GenerateWindow(CurrentProject.GarreTorRunSettings, OutputView);
            gen.ShowDialog();
            AppSetting.Save();
        }

        /// <summary>
        /// Opens the URL with the shell's default handler. If that throws, the URL is handed to
        /// IEProcess. An exception from that second attempt propagates to the caller.
        /// </summary>
        public static void ShowHttpPage(string url) {
            try 
            {
                Process.Start(url);
            } 
            catch
            {
                Process.Start(IEProcess, url);
            }
        }

        public void ShowNAntReference()
        {
            ShowHttpPage(NAntRefHtml);
        }

        public void ShowGarreTorForum() {
            ShowHttpPage(GarreTorForumHtml);
        }

        public void ShowMSBuildReference()
        {
            ShowHttpPage(MSBuildRefHtml);
        }


        public void ShowRunGarreTorWindow() {
            // The run dialog can open the project options page through LoadProjectOptions. A run
            // starts only when the dialog returns true, and settings are saved either way.
            RunGarreTorWindow rnw = new RunGarreTorWindow(AppSetting, CurrentProject, OutputView);
            rnw.LoadProjectOptions += ShowProjectEditWindow;
            bool? result = rnw.ShowDialog();
            AppSetting.Save();
            if (result.HasValue && result.Value) {
                RunGarreTor();
            }
        }

        public void ShowProjectEditWindow() {
            ShowConfigurationWindow(OptionsWindow.Configpage.Project);
        }

        public void ShowReleaseNotes() {
            ShowHttpPage(ReleaseNotesHtml);
        }

        public void ShowReportWindow() {
            // The report window's messages and errors go to the status bar. Settings are saved
            // only when the dialog returns true.
            ReportWindow report = new ReportWindow(AppSetting,OutputView);
            report.Owner = OutputView;
            report.Project = CurrentProject;
            report.SendMessage += AcceptStatusMessage;
            report.SendError += AcceptErrorMessage;
            
            var result = report.ShowDialog();
            if (result.HasValue && result.Value) {
                AppSetting.Save();
            }
        }

        public void ShowSendFeedback() {            
            // Opens the default mail client with a mailto link. If that fails, the support address
            // is shown in a message box instead.
            string contactPath = string.Empty;
            try {
                contactPath = GallavelSupportEmail;
                Process.Start("mailto:" + GallavelSupportEmail);
            } catch(Exception ex) {
                MessageBox.Show("Error sending email: " + ex.Message + Environment.NewLine +
                                "Please email us at:" + contactPath);
            }
        }

        public void RunGarreTor() {
            // The lock together with the IsGarreTorRunning check prevents two overlapping runs.
            // _runner is only created in OutputView_Loaded, so this method must not run before the
            // window has loaded.
            lock (_runner) {
                if (!IsGarreTorRunning) {
                    SetRunGarreTorWindowState(true);

                    string expanded;
                    // Keeps the user's panel state before the panel is forced open.
                    // _runner_GarreTorFinished can then restore it.
                    if (PersistenceHelper.IsPropertySet(OutputView.PersistableName, "outputexpanded")) {
                        expanded = PersistenceHelper.GetPropertyValue(OutputView.PersistableName, "outputexpanded");
                        PersistenceHelper.SetPropertyValue(OutputView.PersistableName, "prevoutputexpanded", expanded);
                    }                                   

                    // The panel is forced open and cleared, so each run's output starts empty.
                    OutputView.OutputPanelOpen = true;                    
                    OutputView.OutputPanel.Clear();
                    // ExecuteAsync returning false means no run was started, so GarreTorFinished
                    // never comes and the cursor and status are reset here.
                    if (!_runner.ExecuteAsync(CurrentProject.GarreTorRunSettings)) {
                        SetRunGarreTorWindowState(false);
                        _runner_WriteMessageFromRunner("Unable to start GarreTor.");
                    }
                }
            }
        }

        /// <summary>
        /// A true result from CancelExecution only adds the second message. Like RunGarreTor, this
        /// uses _runner directly, so it depends on the window having loaded.
        /// </summary>
        public void StopGarreTor() {
            _runner_WriteMessageFromRunner("Attempting to stop GarreTor...");
            if (_runner.CancelExecution()) {
                _runner_WriteMessageFromRunner("GarreTor stopped. Gathering coverage data...");
            }
        }

        private bool AreFilesVeryLarge(string[] paths) {
            // find out the file sizes of each path
            long fileSize = paths.Aggregate<string, long>(0,
                    (totalSize, path) => (path.Length < 260 && File.Exists(path)) ? totalSize + new FileInfo(path).Length : totalSize);
            // Only paths shorter than 260 characters that exist are measured; others add nothing
            // to the total. The threshold is 500,000 bytes.
            return fileSize > 500000;
        }
        #endregion
    }
}
