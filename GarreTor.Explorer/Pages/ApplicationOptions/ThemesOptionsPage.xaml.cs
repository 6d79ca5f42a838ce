/*
 * Manages the theme list held by the ApplicationSettings DataContext. Handlers add a uniquely
 * named default theme, reset the selected theme, remove it, or replace all themes with those from
 * ThemeFactory. After each change, AllowThemeRemoval is recomputed, so removal stays available
 * only while more than one theme exists.
 */
namespace GarreTor.Explorer.Pages.ApplicationOptions
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GarreTor.Explorer.Framework.Configuration;
    using System.Diagnostics.CodeAnalysis;

    

    public partial class ThemesOptionsPage : Page
    {
        /// <summary>
        /// Starts as true until a DataContext change or a handler recomputes it as Themes.Count
        /// &gt; 1.
        /// </summary>
        public static readonly DependencyProperty AllowThemeRemovalProperty =
           DependencyProperty.Register("AllowThemeRemoval", typeof(bool), typeof(ThemesOptionsPage), new UIPropertyMetadata(true));

        public bool AllowThemeRemoval
        {
            get { return (bool)GetValue(AllowThemeRemovalProperty); }
            set { SetValue(AllowThemeRemovalProperty, value); }
        }

        private ApplicationSettings Config
        {
            get
            {
                return DataContext as ApplicationSettings;
            }
        }

        public ThemesOptionsPage()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ThemesOptionsPage_DataContextChanged);
        }

        void ThemesOptionsPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.AllowThemeRemoval = Config.Themes.Count > 1;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void New_btn_Click(object sender, RoutedEventArgs e)
        {
            Theme newTheme = new Theme("Untitled Theme");
            newTheme.RestoreDefaults();

            // Appends "1" until no existing theme has the name, so Untitled Theme becomes Untitled
            // Theme1 and then Untitled Theme11, and the added theme does not collide with an
            // existing name.
            while (Config.ThemeFromName(newTheme.Name) != null)
            {
                newTheme.Name += "1";
            }
            Config.Themes.Add(newTheme);
            this.AllowThemeRemoval = Config.Themes.Count > 1;
            
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void Reset_btn_Click(object sender, RoutedEventArgs e)
        {
            Theme currentTheme = ThemeList.SelectedItem as Theme;
            if (currentTheme != null)
            {
                // Restores the selected theme's values in place; with nothing selected, nothing
                // changes.
                currentTheme.RestoreDefaults();
            }
            this.AllowThemeRemoval = Config.Themes.Count > 1;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This count guard keeps at least one theme, even if the command runs while removal is
            // disallowed.
            if (Config.Themes.Count > 1)
            {
                Theme currentTheme = this.ThemeList.SelectedItem as Theme;
                this.Config.Themes.Remove(currentTheme);
            }
            this.AllowThemeRemoval = this.Config.Themes.Count > 1;
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            var defaults = ThemeFactory.LoadDefaultThemes();
            // An empty result from ThemeFactory leaves the current themes untouched instead of
            // clearing the list.
            if (defaults.Count > 0)
            {
                // Clears and refills the existing collection, adding themes in the order
                // LoadDefaultThemes returns them.
                this.Config.Themes.Clear();
                foreach (var theme in defaults)
                    this.Config.Themes.Add(theme);
            }
            this.AllowThemeRemoval = this.Config.Themes.Count > 1;
        }
    }
}
