using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Explorer.Utilities;
using GarreTor.Framework;
using GarreTor.Interfaces.Enumerations;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.Forms.MessageBox;

namespace GarreTor.Explorer.Pages.ProjectOptions
{
    /// <summary>
    /// Interaction logic for OutputOptionsPage.xaml
    /// </summary>
    public partial class OutputOptionsPage : NCEPage
    {
        private GarreTor3RunSettings Settings
        {
            get
            {
                // Assumes the data context is a GarreTor3Project; any other context makes this
                // throw a NullReferenceException.
                return (DataContext as GarreTor3Project).GarreTorRunSettings;
            }
        }

        public OutputOptionsPage()
        {
            InitializeComponent();

            // Both events funnel into VerifyLogPath so a default log file appears whether logging
            // is switched on or the path box is left empty.
            LogLevel.SelectionChanged += LogLevel_SelectionChanged;
            coverageLogTextBox.LostFocus += coverageLogTextBox_LostFocus;
        }

        /// <summary>
        /// Commons select output dir logic.
        /// </summary>
        /// <param name="box">The box.</param>
        /// <param name="title">The title.</param>
        /// <param name="filter">The <see cref="GarreTor.Explorer.Framework.Utilities.Dialogs.FileFilter"/> instance containing the event data.</param>
        private void CommonSelectOutputDirLogic(Controls.FileSystemEditBox box, string title, Dialogs.FileFilter filter)
        {
            CommonSelectOutputDirLogic(box, title, filter, false);
        }

        /// <summary>
        /// Commons select output dir logic.
        /// </summary>
        /// <param name="box">The box.</param>
        /// <param name="title">The title.</param>
        /// <param name="filter">The <see cref="GarreTor.Explorer.Framework.Utilities.Dialogs.FileFilter"/> instance containing the event data.</param>
        /// <param name="stripFileName">if set to <c>true</c> [strip file name].</param>
        private void CommonSelectOutputDirLogic(Controls.FileSystemEditBox box, string title, Dialogs.FileFilter filter, bool stripFileName)
        {
            // Set default path to working directory (absolute path)
            string initialPath = box.Text;
            // An empty box falls back to the working directory so the dialog opens somewhere
            // useful.
            if (Dialogs.IsEmpty(initialPath))
            {
                initialPath = Settings.WorkingDirectory;
            }
            // If path is relative, complete it with working directory
            if (!Dialogs.IsEmpty(initialPath) && !Path.IsPathRooted(initialPath) && !string.IsNullOrEmpty(Settings.WorkingDirectory))
            {
                // Relative paths are resolved against the working directory for the dialog only;
                // the box keeps its relative text until a file is chosen.
                initialPath = Path.Combine(Settings.WorkingDirectory, initialPath);
            }

            // Create Dialog
            var selectFile = Dialogs.CreateSaveFileDialog(initialPath, title, filter, true, false);
            // The filter index is stored per filter kind under a key such as "Xml.index", so each
            // file type remembers its own last choice.
            if (PersistenceHelper.IsPropertySet(PersistableName, filter.ToString() + ".index"))
            {
                selectFile.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, filter.ToString() + ".index");
            }
            if (Dialogs.WasOkClicked(selectFile.ShowDialog(Owner)))
            {
                // PersistFilterIndex -> persist current Filter Index so it can be restored next open
                PersistenceHelper.SetPropertyValue(PersistableName, filter.ToString() + ".index", selectFile.FilterIndex.ToString());
                // With stripFileName the box receives only the folder of the chosen file;
                // otherwise the name is given the filter's extension if it lacks it.
                box.Text = stripFileName ? Path.GetDirectoryName(selectFile.FileName) : Dialogs.MakeSurePathEndsWithFilterExtension(selectFile.FileName, filter);
            }
        }

        /// <summary>
        /// Coverages the XML button_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void coverageXmlButton_Click(object sender, RoutedEventArgs e)
        {
            CommonSelectOutputDirLogic(coverageXmlTextBox, "Select a coverage file", Dialogs.FileFilter.Xml);
        }

        /// <summary>
        /// Coverages the log button_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void coverageLogButton_Click(object sender, RoutedEventArgs e)
        {
            CommonSelectOutputDirLogic(coverageLogTextBox, "Select a coverage log file", Dialogs.FileFilter.Log);
        }

        /// <summary>
        /// Htmls the coverage report path button_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void htmlCoverageReportPathButton_Click(object sender, RoutedEventArgs e)
        {
            // Idem as CommonSelectOutputDirLogic except we specifically want to select a folder here

            // Set default path to working directory (absolute path)
            string initialPath = htmlCoveragePathTextBox.Text;
            if (Dialogs.IsEmpty(initialPath))
            {
                initialPath = Settings.WorkingDirectory;
            }
            // If path is relative, complete it with working directory
            if (!Dialogs.IsEmpty(initialPath) && !Path.IsPathRooted(initialPath) && !string.IsNullOrEmpty(Settings.WorkingDirectory))
            {
                initialPath = Path.Combine(Settings.WorkingDirectory, initialPath);
            }

            // A folder picker replaces the save dialog here, so no filter index is persisted and
            // the chosen folder is stored as an absolute path.
            FolderBrowserDialog folderDialog = Dialogs.CreateOpenFolderDialog(initialPath, "Select a folder for the report");
            if (Dialogs.WasOkClicked(folderDialog.ShowDialog()))
            {
                htmlCoveragePathTextBox.Text = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Coverages the trend button_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void coverageTrendButton_Click(object sender, RoutedEventArgs e)
        {
            CommonSelectOutputDirLogic(coverageTrendTextBox, "Select a trend file", Dialogs.FileFilter.GarreTorTrend);
        }

        /// <summary>
        /// Handles the LostFocus event of the coverageLogTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void coverageLogTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            VerifyLogPath();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the LogLevel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void LogLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VerifyLogPath();
        }

        /// <summary>
        /// Verifies the log path.
        /// </summary>
        private void VerifyLogPath()
        {
            // SelectedItem is cast directly, so a null selection or an item of another type throws
            // here.
            var logLevel = (Interfaces.Enumerations.LogLevel)LogLevel.SelectedItem;

            // Only an empty box is filled; a path the user typed is never overwritten, and when
            // logging is Off the box is left as it is.
            if (logLevel != Interfaces.Enumerations.LogLevel.Off &&
                string.IsNullOrEmpty(coverageLogTextBox.Text))
            {
                // The default is relative, so it resolves against the working directory like other
                // relative outputs.
                coverageLogTextBox.Text = @"Coverage.log";
            }
        }
    }
}
