using GarreTor.Explorer.Framework.Configuration;

namespace GarreTor.Explorer.Windows
{
    using System.Windows;
    using System.Windows.Navigation;
    using Framework.Configuration;

    /// <remarks>
    /// Used as a host for the 
    /// <seealso cref="ProjectOptionsPage"/> xaml page in which the 
    /// actual project-related settings are displayed.
    /// </remarks>
    /// <seealso cref="ProjectOptionsPage"/>
    public partial class ProjectOptionsWindow : NCEWindow
    {
        #region Properties

        GarreTor3Project _setting;

        GarreTor3Project ProjectSetting
        {
            get { return _setting; }
        }

        #endregion

        #region Methods (Event and Command Handlers)

        void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as FrameworkElement;
            if (page != null)
            {
                // Every hosted page gets the project as its context, not the application settings
                // the window itself is bound to.
                page.DataContext = ProjectSetting;
            }
        }

        #endregion

        #region Construction

        private ProjectOptionsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of <see cref="ProjectOptionsWindow"/>.
        /// </summary>
        public ProjectOptionsWindow(ApplicationSettings sett, GarreTor3Project setting, Window owner)
            : this()
        {
            // The window binds to application settings while its pages bind to the project. The
            // two contexts differ on purpose.
            DataContext = sett;

            Owner = owner;
            _setting = setting;

            ListView.Focus();
        }

        #endregion
    }
}
