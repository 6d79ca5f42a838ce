using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTor.Framework.Reports;
using GarreTor.Framework.Utilities;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Reporting;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;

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
            // With no coverage file and nothing to write it is a run for the help only.
            List<string> files = ValidFiles(settings);
            if (files.Count == 0)
            {
                if (settings.Reports.Any() || settings.SaveMergedTo != null)
                {
                    throw new ApplicationException("No coverage files to report on.");
                }
                return (int)ReportingExitCodes.OK;
            }

            Say(settings, "Loading " + string.Join(", ", files.ToArray()));
            ICoverageView view = files.Count == 1
                ? CoverageLoader.Load(files[0])[0]
                : CoverageLoader.Merge(files, settings.MergeFilterMode);
            ApplyFilters(view, settings);
            if (!StringUtilities.IsStringMissing(settings.BuildId))
            {
                view.BuildId = settings.BuildId;
            }
            view.ViewSetting.FilterStyle = settings.FilterStyle;
            view.ViewSetting.SortStyle = settings.SortStyle;

            if (settings.SaveMergedTo != null)
            {
                FileUtilities.EnsureDirectoryExists(settings.SaveMergedTo);
                CoverageLoader.Save(view, settings.SaveMergedTo, GarreTorCoverageFileFormat.Xml, false);
                Say(settings, "Merged coverage saved to '" + settings.SaveMergedTo + "'.");
            }

            // Trends (//at, //lt), the //mc and //sct thresholds and //cs come with their own support.

            ReportBuilder.CreateReports(view, settings, settings.Quiet ? null : Output);
            return (int)ReportingExitCodes.OK;
        }

        /// <summary>
        /// The coverage files to use. With //rif, files that do not load are reported and left out;
        /// without it, a bad file stops the configuration.
        /// </summary>
        private List<string> ValidFiles(CoverageReportSettings settings)
        {
            if (!settings.ReportInvalidFiles)
            {
                return settings.CoverageFiles;
            }
            var files = new List<string>();
            foreach (string file in settings.CoverageFiles)
            {
                try
                {
                    CoverageLoader.Load(file);
                    files.Add(file);
                }
                catch (Exception e)
                {
                    Output.WriteLine("Invalid coverage file '{0}': {1}", file, e.Message);
                }
            }
            return files;
        }

        /// <summary>
        /// //ccf drops the filters the coverage files brought; each //cf is added to the view.
        /// </summary>
        private static void ApplyFilters(ICoverageView view, CoverageReportSettings settings)
        {
            IViewSetting viewSetting = view.ViewSetting;
            viewSetting.DelayFilters = true;
            if (settings.ClearCoverageFilters)
            {
                foreach (ICoverageViewFilter filter in viewSetting.Filters.ToList())
                {
                    viewSetting.RemoveFilter(filter.FilterType, filter.FilterRuleData, filter.RegexRule);
                }
            }
            foreach (CoverageFilterData filter in settings.CoverageFilters)
            {
                viewSetting.AddFilter(filter.FilterType, filter.Pattern, filter.IsRegex, filter.IsInclude);
            }
            viewSetting.DelayFilters = false;
        }

        private void Say(CoverageReportSettings settings, string text)
        {
            if (!settings.Quiet)
            {
                Output.WriteLine(text);
            }
        }
    }
}
