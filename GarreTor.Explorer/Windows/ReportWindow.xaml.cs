/*
 * The constructor fills the type and format lists from their enums and restores the last choices
 * stored under this window's name. Generate copies the controls and the project's main view into
 * ReportGenerationSettings, stores the choices, disables itself and starts the worker. Generated
 * enables the button again, then reports either the error or the written file through the two
 * events and, on success, closes the dialog as accepted.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using GarreTor.Interfaces.Enumerations;
using Microsoft.Win32;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Writes one report of the project's open coverage data through BackgroundReportGenerator.
    /// The choices are kept with the window's other stored values (the caller saves the
    /// application settings when the dialog returns true, which it does once a report is written).
    /// </summary>
    public partial class ReportWindow : NCEWindow
    {
        /// <summary>
        /// Both events get this window and a finished message text; they are raised only from
        /// Generated.
        /// </summary>
        public event Action<object, string> SendMessage;
        public event Action<object, string> SendError;

        /// <summary>
        /// Must be set before Generate is clicked, since its MainView and ProjectName go into the
        /// settings.
        /// </summary>
        public GarreTor3Project Project { get; set; }

        public ReportWindow(ApplicationSettings settings, Window owner)
        {
            InitializeComponent();
            Owner = owner;
            // Trends and Diff need params and a trend file that BackgroundReportGenerator never passes.
            cmbReportType.ItemsSource = Enum.GetValues(typeof(CoverageReportType)).Cast<CoverageReportType>()
                .Where(t => t != CoverageReportType.Trends && t != CoverageReportType.Diff).ToList();
            cmbFormat.ItemsSource = Enum.GetValues(typeof(ReportFormat));
            // Stored names are turned back into enum values with Enum.Parse; with nothing stored
            // the defaults are Summary and Html.
            cmbReportType.SelectedItem = PersistenceHelper.IsPropertySet(PersistableName, "reportType")
                ? Enum.Parse(typeof(CoverageReportType), PersistenceHelper.GetPropertyValue(PersistableName, "reportType"))
                : CoverageReportType.Summary;
            cmbFormat.SelectedItem = PersistenceHelper.IsPropertySet(PersistableName, "reportFormat")
                ? Enum.Parse(typeof(ReportFormat), PersistenceHelper.GetPropertyValue(PersistableName, "reportFormat"))
                : ReportFormat.Html;
            // With no stored name the box starts empty.
            txtFileName.Text = PersistenceHelper.GetPropertyValue(PersistableName, "fileName") ?? string.Empty;
            chkDisplay.IsChecked = PersistenceHelper.GetPropertyAsBool(PersistableName, "display");
        }

        private void txtFileName_Click(object sender, RoutedEventArgs e)
        {
            // The filter follows the chosen format: Xml offers *.xml, any other format *.html.
            var format = (ReportFormat)cmbFormat.SelectedItem;
            var dialog = new SaveFileDialog
            {
                Title = "Write the report to",
                FileName = txtFileName.Text,
                Filter = format == ReportFormat.Xml ? "XML files (*.xml)|*.xml" : "HTML files (*.html)|*.html"
            };
            if (dialog.ShowDialog(this) == true)
            {
                // A full coverage report keeps only the folder of the chosen file, e.g.
                // C:\out\r.html becomes C:\out; every other type keeps the whole path.
                txtFileName.Text = (CoverageReportType)cmbReportType.SelectedItem == CoverageReportType.FullCoverageReport
                    ? Path.GetDirectoryName(dialog.FileName)
                    : dialog.FileName;
            }
        }

        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed once here, so the same trimmed text is both used and stored.
            var settings = new ReportGenerationSettings
            {
                FileName = txtFileName.Text.Trim(),
                ReportType = (CoverageReportType)cmbReportType.SelectedItem,
                ReportFormat = (ReportFormat)cmbFormat.SelectedItem,
                DisplayAfterGeneration = chkDisplay.IsChecked == true,
                View = Project.MainView,
                ProjectName = Project.ProjectName
            };
            // The choices are stored before the worker starts, so they are kept even when writing
            // fails.
            PersistenceHelper.SetPropertyValue(PersistableName, "reportType", settings.ReportType.ToString());
            PersistenceHelper.SetPropertyValue(PersistableName, "reportFormat", settings.ReportFormat.ToString());
            PersistenceHelper.SetPropertyValue(PersistableName, "fileName", settings.FileName);
            PersistenceHelper.SetPropertyValue(PersistableName, "display", settings.DisplayAfterGeneration.ToString());

            // The button stays disabled until Generated runs, so this window never starts a second
            // worker while one is writing.
            btnGenerate.IsEnabled = false;
            txtState.Text = "Writing the report...";
            new BackgroundReportGenerator(settings) { Finished = Generated }.Start();
        }

        /// <summary>
        /// Runs on this window's thread once the worker has ended.
        /// </summary>
        private void Generated(BackgroundReportGenerator generator)
        {
            btnGenerate.IsEnabled = true;
            // On failure the error shows in the window and goes to SendError, and the dialog stays
            // open so the user can change the choices and try again.
            if (generator.ThrownException != null)
            {
                string message = "The report could not be written: " + generator.ThrownException.Message;
                txtState.Text = message;
                if (SendError != null)
                {
                    SendError(this, message);
                }
                return;
            }
            if (SendMessage != null)
            {
                // The reported path is the one the worker was given, which for a full coverage
                // report is a folder.
                SendMessage(this, "Report written to '" + generator.GenerateOptions.FileName + "'");
            }
            // A window closed while the report was written can no longer take a result.
            if (IsVisible)
            {
                DialogResult = true;
            }
        }
    }
}
