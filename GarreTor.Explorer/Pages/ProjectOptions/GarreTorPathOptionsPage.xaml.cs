/*
 * Code-behind for a project options page that edits the console executable path and version number
 * of the project bound as DataContext. Both handlers write into that project's run settings. The
 * button picks a file through a dialog, and the text handler re-parses the typed version on each
 * change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Pages.ProjectOptions
{
    /// <summary>
    ///   Interaction logic for GarreTorPathOptionsPage.xaml
    /// </summary>
    public partial class GarreTorPathOptionsPage : Page
    {
        public GarreTorPathOptionsPage()
        {
            InitializeComponent();
        }
        
        private void btnChooseGarreTor_Click(object sender, RoutedEventArgs e)
        {
            var garretorExeChooser = Dialogs.CreateOpenFileDialog(garretorExePath.Text, "Select the GarreTor.Console Executable", Dialogs.FileFilter.Exe);

            if (Dialogs.WasOkClicked(garretorExeChooser.ShowDialog()))
            {
                (DataContext as GarreTor3Project).GarreTorRunSettings.GarreTorExe = garretorExeChooser.FileName;
            }
        }
        /// <summary>
        /// handles the TextChanged event of the txtGarreTorVersion control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void txtGarreTorVersion_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The type and null checks come before any cast, so the handler does nothing when no
            // project with run settings is bound.
            if (sender is TextBox && DataContext is GarreTor3Project && ((GarreTor3Project)DataContext).GarreTorRunSettings != null)
            {
                int iversion;
                var versionTextBox = (TextBox)sender;
                // Dots are removed before parsing, so "3.1.2" becomes 312. Text that still is not
                // an integer, such as "3.1a", leaves VersionNumber unchanged.
                if (int.TryParse(versionTextBox.Text.Replace(".", ""), out iversion))
                {
                    ((GarreTor3Project)DataContext).GarreTorRunSettings.VersionNumber = iversion;
                }
            }
        }
    }
}
