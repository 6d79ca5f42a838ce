using System;
using System.Collections.Generic;
using System.IO;
using GarreTor.Framework.Reports;
using GarreTor.Interfaces.Reporting;

namespace GarreTor.Reporting
{
    /// <summary>
    /// Runs each configuration of the settings: loads and merges its coverage files, filters them,
    /// saves the merge and writes its reports.
    /// </summary>
    public class ReportingProcessor
    {
        private readonly ReportingSettings _settings;

        public ReportingProcessor(ReportingSettings settings)
        {
            _settings = settings;
            Output = TextWriter.Null;
        }

        public TextWriter Output { get; set; }

        /// <summary>
        /// One (code, settings file name or "") per configuration, in order. An exception in a
        /// configuration is printed and gives it the code Exception; the others still run.
        /// </summary>
        public List<GarreTor.Interfaces.Tuple<int, string>> Process()
        {
            var results = new List<GarreTor.Interfaces.Tuple<int, string>>();
            foreach (ICoverageReportSettings item in _settings.ConsoleSettings)
            {
                var settings = (CoverageReportSettings)item;
                int code;
                try
                {
                    code = ProcessConfiguration(settings);
                }
                catch (Exception e)
                {
                    Output.WriteLine("Error: " + e.Message);
                    code = (int)ReportingExitCodes.Exception;
                }
                results.Add(new GarreTor.Interfaces.Tuple<int, string>(code, settings.SettingsFileName));
            }
            return results;
        }

        private int ProcessConfiguration(CoverageReportSettings settings)
        {
            // With no coverage file there is nothing to do: a run for the help only.
            if (settings.CoverageFiles.Count == 0)
            {
                return (int)ReportingExitCodes.OK;
            }
            throw new NotImplementedException();
        }
    }
}
