/*
 * Generates a report on a BackgroundWorker from a ReportGenerationSettings object that it also
 * modifies. DoWork copies FileName to OutputPath, replaces the output list with a single entry for
 * the chosen format and type, and takes the filter and sort styles from the view. It then calls
 * ReportBuilder.CreateReports and, if asked, opens the first returned path. Errors are stored in
 * ThrownException rather than rethrown, and Finished runs when the work ends, so the handler
 * should check ThrownException.
 */
using System;
using System.ComponentModel;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Framework.Reports;
using GarreTor.Framework;
using GarreTor.Interfaces.View;
using GarreTor.Interfaces;

namespace GarreTor.Explorer.Utilities
{
    public class BackgroundReportGenerator
    {
        public Exception ThrownException { get; private set; }

        public ReportGenerationSettings GenerateOptions { get; private set; }

        public Action<BackgroundReportGenerator> Finished {get;set;}

        private BackgroundWorker bgWorker = new BackgroundWorker();

        public BackgroundReportGenerator(ReportGenerationSettings sett)
        {
            GenerateOptions = sett;
            
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                GenerateOptions.OutputPath = GenerateOptions.FileName;
                var currentOutput = new ReportOutputData
                {
                    Format = GenerateOptions.ReportFormat,
                    ReportType = GenerateOptions.ReportType,
                    OutputPath = null
                };
                // Replaces any earlier outputs, so exactly one report is produced per run.
                GenerateOptions.ClearReports();
                GenerateOptions.AddReportOutput(currentOutput);
                // The filter and sort styles come from the view's current settings, overwriting
                // whatever the caller set.
                var settings = GenerateOptions.View.ViewSetting;
                GenerateOptions.FilterStyle = settings.FilterStyle;
                GenerateOptions.SortStyle = settings.SortStyle;

                var genResult = ReportBuilder.CreateReports(GenerateOptions.View, 
                    GenerateOptions, null);


                if (GenerateOptions.DisplayAfterGeneration)
                {
                    // Value2 holds the output paths; Process.Start opens the first one with the
                    // shell's associated application.
                    if (genResult.Value2.Count > 0)
                        System.Diagnostics.Process.Start(genResult.Value2[0]);
                    else
                        ThrownException = new Exception("Unable to display the report since no output path was returned.");
                }
            }
            catch (Exception ex)
            {
                // Stored rather than thrown; it stays set on this instance after the run ends.
                ThrownException = ex;
            }
        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Finished != null) Finished(this);
        }


        /// <summary>
        /// Start once per instance while no run is active; a second call during a run makes
        /// BackgroundWorker throw.
        /// </summary>
        public void Start()
        {
            bgWorker.RunWorkerAsync();
        }
    }
}
