using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Reports;
using GarreTor.Framework.Utilities;
using GarreTor.Framework.Views;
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
            // //cs is ignored when more than one //cr is given.
            if (!StringUtilities.IsStringMissing(settings.SaveSettingsTo)
                && _settings.ConsoleSettings.Count(c => ((CoverageReportSettings)c).SettingsFileName.Length > 0) < 2)
            {
                settings.Save(settings.SaveSettingsTo);
                Say(settings, "Settings saved to '" + settings.SaveSettingsTo + "'.");
            }

            // With no coverage file and nothing to write it is a run for the help only.
            var loaded = new List<string>();
            List<ICoverageView> views = LoadFiles(settings, loaded);
            if (views.Count == 0)
            {
                if (settings.Reports.Any() || settings.SaveMergedTo != null)
                {
                    throw new ApplicationException("No coverage files to report on.");
                }
                return (int)ReportingExitCodes.OK;
            }

            Say(settings, "Loading " + string.Join(", ", loaded.ToArray()));
            ICoverageView view = views.Count == 1 ? views[0] : CoverageLoader.Merge(views[0], views.Skip(1), settings.MergeFilterMode);
            ApplyFilters(view, settings);
            if (!StringUtilities.IsStringMissing(settings.BuildId))
            {
                view.BuildId = settings.BuildId;
            }
            view.ViewSetting.FilterStyle = settings.FilterStyle;
            view.ViewSetting.SortStyle = settings.SortStyle;
            ApplySatisfactoryCoverage(view, settings);

            if (settings.SaveMergedTo != null)
            {
                FileUtilities.EnsureDirectoryExists(settings.SaveMergedTo);
                CoverageLoader.Save(view, settings.SaveMergedTo, GarreTorCoverageFileFormat.Xml, false);
                Say(settings, "Merged coverage saved to '" + settings.SaveMergedTo + "'.");
            }

            // //lt loads the builds before //at appends this one, so the reports set this build against
            // them; a trend file that //at is about to make has no builds yet.
            if (!StringUtilities.IsStringMissing(settings.LoadTrendFrom)
                && (File.Exists(settings.LoadTrendFrom) || settings.LoadTrendFrom != settings.AppendTrendTo))
            {
                view.AddTrends(settings.LoadTrendFrom, settings.IgnoreFailedBuilds);
            }
            if (!StringUtilities.IsStringMissing(settings.AppendTrendTo))
            {
                AppendTrend(view, settings.AppendTrendTo);
                Say(settings, "Build '" + view.BuildId + "' appended to the trend file '" + settings.AppendTrendTo + "'.");
            }

            ReportBuilder.CreateReports(view, settings, settings.Quiet ? null : Output);
            return CheckMinimumCoverage(view, settings);
        }

        /// <summary>
        /// //at: the view becomes one more build of the trend database, which is made when missing.
        /// </summary>
        private static void AppendTrend(ICoverageView view, string path)
        {
            FileUtilities.EnsureDirectoryExists(path);
            using (TrendCoverageData trend = TrendCoverageData.Load(path))
            {
                var database = trend as TrendCoverageDataSqLite;
                if (database == null)
                {
                    throw new ApplicationException("The trend file '" + path + "' must be a database and not Xml; GarreTor.UpConvert converts it.");
                }
                database.Append(new ViewTrend(CoverageViewTrends.CreateBuild(view, false)));
            }
        }

        /// <summary>
        /// One build to append to a trend file.
        /// </summary>
        private class ViewTrend : TrendCoverageData
        {
            public ViewTrend(TrendBuild build)
            {
                Builds.Add(build);
            }
        }

        /// <summary>
        /// //sct (with //mcsc, the //mc rules too; without either, the default rule) grades the view:
        /// each coverage rule sets the figure and the threshold the reports and hide styles judge the
        /// items of its type whose name matches its pattern by; the first rule that names an item
        /// wins, and a View rule grades the view and every item no other rule names.
        /// </summary>
        private static void ApplySatisfactoryCoverage(ICoverageView view, CoverageReportSettings settings)
        {
            var rules = settings.SatisfactoryCoverage.ToList();
            if (settings.MinimumCoverageIsSatisfactory)
            {
                rules.AddRange(settings.MinimumCoverage);
            }
            foreach (CoverageThreshold rule in rules.Concat(settings.SatisfactoryRules).Where(r => r.Metric != TrendCoverageMetric.CyclomaticComplexity).Reverse())
            {
                var style = rule.Metric == TrendCoverageMetric.BranchCoverage ? ViewReportStyle.BranchPointCoverage
                    : rule.Metric == TrendCoverageMetric.MethodCoverage ? ViewReportStyle.MethodCoverage
                    : ViewReportStyle.SequencePointCoverage;
                if (rule.ItemType == ThresholdItemType.View)
                {
                    view.ViewSetting.SatisfactoryCoverageThreshold = rule.Value;
                    view.ViewSetting.ReportStyle = style;
                    continue;
                }
                foreach (CoverageViewElement item in Items(view, rule.ItemType).Where(i => Names(rule, i)))
                {
                    item.SatisfactoryRule = new GarreTor.Interfaces.Tuple<ViewReportStyle, double>(style, rule.Value);
                }
            }
        }

        private static bool Names(CoverageThreshold rule, ICoverageViewElement item)
        {
            return StringUtilities.IsStringMissing(rule.Pattern) || StringUtilities.IsMatchingString(item.ElementName ?? string.Empty, rule.Pattern, true);
        }

        /// <summary>
        /// //mc: the items under a rule's minimum (above its maximum, for CyclomaticComplexity) fail
        /// the configuration; up to //smf of them are printed.
        /// </summary>
        private int CheckMinimumCoverage(ICoverageView view, CoverageReportSettings settings)
        {
            var failures = settings.MinimumCoverage.SelectMany(rule => Failures(view, rule)).ToList();
            if (failures.Count == 0)
            {
                return (int)ReportingExitCodes.OK;
            }
            Output.WriteLine("{0} item(s) failed the minimum coverage rules:", failures.Count);
            failures.Take(settings.ShowMaxFailed).ToList().ForEach(f => Output.WriteLine("  " + f));
            return (int)ReportingExitCodes.FailedMinimumCoverage;
        }

        private static IEnumerable<string> Failures(ICoverageView view, CoverageThreshold rule)
        {
            bool maximum = rule.Metric == TrendCoverageMetric.CyclomaticComplexity;
            foreach (ICoverageViewElement item in Items(view, rule.ItemType))
            {
                // Items with nothing of the rule's metric have nothing to fail.
                ICoverageStatistics s = item.StatisticsNested;
                int total = rule.Metric == TrendCoverageMetric.BranchCoverage ? s.TotalBranchPoints
                    : rule.Metric == TrendCoverageMetric.MethodCoverage ? s.TotalMethods
                    : rule.Metric == TrendCoverageMetric.LineCoverage ? s.TotalLines : s.TotalSequencePoints;
                if (item.IsExcluded || total == 0 || !Names(rule, item))
                {
                    continue;
                }
                double value = CoverageViewTrends.MetricValue(s, rule.Metric);
                if (maximum ? value > rule.Value : value < rule.Value)
                {
                    yield return string.Format(CultureInfo.InvariantCulture, "{0} '{1}': {2} {3:0.##} is {4} the {5} {6:0.##}.",
                        rule.ItemType, item.ElementName, rule.Metric, value, maximum ? "above" : "below", maximum ? "maximum" : "minimum", rule.Value);
                }
            }
        }

        private static IEnumerable<ICoverageViewElement> Items(ICoverageView view, ThresholdItemType type)
        {
            switch (type)
            {
                case ThresholdItemType.Assembly:
                    return view.Modules;
                case ThresholdItemType.Namespace:
                    return view.Namespaces;
                case ThresholdItemType.Class:
                    return view.Classes;
                case ThresholdItemType.Method:
                    return view.Methods;
                case ThresholdItemType.Document:
                    return view.Documents;
                default:
                    return new ICoverageViewElement[] { view };
            }
        }

        /// <summary>
        /// The coverage files, each loaded once. With //rif, files that do not load are reported and
        /// left out; without it, a bad file stops the configuration. Those that load are added to loaded.
        /// </summary>
        private List<ICoverageView> LoadFiles(CoverageReportSettings settings, List<string> loaded)
        {
            var views = new List<ICoverageView>();
            foreach (string file in settings.CoverageFiles)
            {
                try
                {
                    views.AddRange(CoverageLoader.Load(file));
                    loaded.Add(file);
                }
                catch (Exception e) when (settings.ReportInvalidFiles)
                {
                    Output.WriteLine("Invalid coverage file '{0}': {1}", file, e.Message);
                }
            }
            return views;
        }

        /// <summary>
        /// //ccf, or any //cf, drops the filters the coverage files brought; each //cf is added to the view.
        /// </summary>
        private static void ApplyFilters(ICoverageView view, CoverageReportSettings settings)
        {
            IViewSetting viewSetting = view.ViewSetting;
            viewSetting.DelayFilters = true;
            if (settings.ClearCoverageFilters || settings.CoverageFilters.Count > 0)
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
