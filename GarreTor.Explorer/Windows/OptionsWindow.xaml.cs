/*
 * Tabbed options dialog with frames for application, project and coverage-view settings. The
 * constructor stores the project and active view, raises change notices for their availability
 * flags, and opens the requested tab. Each frame's Navigated handler then binds the loaded page to
 * its source: the shared MainWindowController.ApplicationSettings, the project, or the view. On
 * closing, it falls back to the first theme if none is current.
 */
namespace GarreTor.Explorer.Windows
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Navigation;

    using Controllers;
    using Framework.Configuration;
    using Interfaces.View;

    /// <summary>
    /// Allows for setting the application options.
    /// </summary>
    /// <seealso cref="Controllers.MainWindowController.ApplicationSettings" />
    /// <seealso cref="Framework.Configuration.ApplicationSettings" />
    /// <seealso cref="CoverageDataOptionsPage" />
    /// <seealso cref="ProjectOptionsPage" />
    /// <seealso cref="ApplicationOptionsPage" />
    public partial class OptionsWindow : NCEWindow
    {
        #region Nested Types

        public enum Configpage
        {
            Application,
            Project,
            CoverageData
        }

        #endregion

        #region Properties

        ICoverageView ActiveView { get; set; }

        /// <summary>
        /// Computed from ActiveView, which raises no notification of its own, so the constructor
        /// raises the change for this name by hand.
        /// </summary>
        public bool ActiveViewAvailable
        {
            get { return ActiveView != null; }
        }

        GarreTor3Project Project { get; set; }

        public bool ProjectAvailable
        {
            get { return Project != null; }
        }

        #endregion

        #region Methods (Event and Command Handlers)

        void frmApplicationOptions_Navigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as FrameworkElement;

            // Pages that already bind to a Theme keep that context; content that is not a
            // FrameworkElement is left alone.
            if (page == null || page.DataContext is Theme) return;

            page.DataContext = MainWindowController.ApplicationSettings;
        }

        void frmCoverageViewOptions_Navigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as FrameworkElement;
            if (page != null)
            {
                // ActiveView is null when no coverage view was passed in, and the page then
                // receives null.
                page.DataContext = ActiveView;
            }
        }

        void frmProjectOptions_Navigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as FrameworkElement;
            if (page != null)
            {
                page.DataContext = Project;
            }
        }

        void winConfigurationOptions_Closing(object sender, CancelEventArgs e)
        {
            if (MainWindowController.ApplicationSettings.CurrentTheme == null)
            {
                // Changes the shared settings object, so the fallback theme is visible outside
                // this window; it stays null when no themes exist.
                MainWindowController.ApplicationSettings.CurrentTheme = MainWindowController.ApplicationSettings.Themes.FirstOrDefault();
            }
        }

        #endregion

        #region Methods (Constructor and other similar methods)

        public OptionsWindow()
        {
            InitializeComponent();
        }

        public OptionsWindow(Window owner, Configpage initialPage, GarreTor3Project proj, ICoverageView view)
            : this()
        {

            Owner = owner;

            ActiveView = view;
            NotifyPropertyChanged("ActiveViewAvailable");

            Project = proj;
            NotifyPropertyChanged("ProjectAvailable");

            switch (initialPage)
            {
                case Configpage.Application:
                    tbcOptionsControl.SelectedItem = tbApp;
                    break;
                case Configpage.Project:
                    tbcOptionsControl.SelectedItem = tbProject;
                    break;
                case Configpage.CoverageData:
                    tbcOptionsControl.SelectedItem = tbCoverage;
                    break;
                default:
                    // Only the three declared pages are valid; an integer cast to Configpage
                    // outside them throws here.
                    throw new ArgumentOutOfRangeException("initialPage", "Encountered an unexpected value: " + initialPage);
            }
        }

        #endregion
    }
}
