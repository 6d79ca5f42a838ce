/*
 * Hosts the application options pages in a frame. The page to show comes from the selected list
 * item's Tag, and each page the frame navigates to is bound to the ApplicationSettings passed to
 * the constructor. When the window closes, it makes sure a theme is selected by falling back to
 * the first available one.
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

    /// <summary>
    /// Root window element for all of GarreTor.Explorer's configuration options windows.
    /// </summary>
    /// <seealso cref="ProjectOptionsWindow"/>
    /// <seealso cref="OptionsWindow"/>
    public partial class ApplicationOptionsWindow : NCEWindow
    {
        /// <summary>
        /// The ApplicationSettings instance supplied by the caller; the window and its pages bind
        /// to this same instance rather than to a copy.
        /// </summary>
        readonly ApplicationSettings _originalConfig;

        #region Methods (Event and Command Handlers)

        void AppSettingsOptionsWin_Closing(object sender, CancelEventArgs e)
        {
            // When Themes is empty, FirstOrDefault yields null, so CurrentTheme stays null.
            if (_originalConfig.CurrentTheme == null)
            {
                _originalConfig.CurrentTheme = _originalConfig.Themes.FirstOrDefault();
            }
        }

        void ContentFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs a selected list item whose Tag holds a relative page URI string.
            ContentFrame.Source = new Uri((ListView.SelectedItem as FrameworkElement).Tag as string, UriKind.Relative);
        }

        void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as FrameworkElement;
            var frame = sender as FrameworkElement;

            // Pages that set their own Theme context keep it; any other page not already sharing
            // the frame's context is rebound to the settings.
            if (page.DataContext != frame.DataContext &&
                !(page.DataContext is Theme))
            {
                page.DataContext = _originalConfig;
            }
        }

        #endregion

        #region Methods (Constructors and other similar methods)

        private ApplicationOptionsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationOptionsWindow"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public ApplicationOptionsWindow(ApplicationSettings config, Window owner)
            : this()
        {
            _originalConfig = config;
            Owner = owner;
            this.DataContext = _originalConfig;
            ListView.Focus();
        }

        #endregion
    }
}
