using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// The trend history of one element.
    /// </summary>
    public class CoverageTrend : ICoverageTrend
    {
        public static readonly CoverageTrend Empty = new CoverageTrend(new List<ICoverageTrendStatistic>());

        public CoverageTrend(IList<ICoverageTrendStatistic> statistics)
        {
            FilteredStatistics = statistics;
        }

        public IEnumerable<ICoverageTrendStatistic> FilteredStatistics { get; private set; }
    }

    public class CoverageTrendStatistic : ICoverageTrendStatistic
    {
        public CoverageTrendStatistic(TrendBuild build, IDictionary<string, double> values)
        {
            BuildId = build.BuildId;
            Date = build.Date;
            TestsFailed = build.TestsFailed;
            Values = values;
            Build = build;
        }

        /// <summary>The trend file's record this statistic was read from.</summary>
        internal TrendBuild Build { get; private set; }

        public string BuildId { get; private set; }
        public DateTime Date { get; private set; }
        public bool TestsFailed { get; private set; }
        public IDictionary<string, double> Values { get; private set; }
    }

    /// <summary>
    /// Links a view with trend files: a build record made from the view's figures, and the
    /// history of a trend file laid onto the view's elements. Modules are trend items at Assembly
    /// level by assembly name, namespaces at Namespace level, classes and methods by full name.
    /// </summary>
    public static class CoverageViewTrends
    {
        /// <summary>
        /// The record of this view's build for a trend file, from the figures of every element that
        /// is not excluded.
        /// </summary>
        public static TrendBuild CreateBuild(ICoverageView view, bool testsFailed)
        {
            var build = new TrendBuild { BuildId = view.BuildId, Date = view.Date, TestsFailed = testsFailed };
            foreach (var item in Items(view).Where(i => !i.Item1.IsExcluded))
            {
                var statistics = item.Item1.StatisticsNested;
                var trendItem = new TrendItem { Level = item.Item2, Name = item.Item1.ElementName };
                foreach (TrendCoverageMetric metric in Enum.GetValues(typeof(TrendCoverageMetric)))
                {
                    trendItem.Values[metric] = MetricValue(statistics, metric);
                }
                build.Items.Add(trendItem);
            }
            return build;
        }

        /// <summary>
        /// An element's figure for a trend metric, as trend files record it.
        /// </summary>
        public static double MetricValue(ICoverageStatistics statistics, TrendCoverageMetric metric)
        {
            switch (metric)
            {
                case TrendCoverageMetric.BranchCoverage:
                    return statistics.VisitedBranchPointPercentage;
                case TrendCoverageMetric.MethodCoverage:
                    return statistics.VisitedMethodPercentage;
                case TrendCoverageMetric.LineCoverage:
                    return statistics.VisitedLinePercentage;
                case TrendCoverageMetric.CyclomaticComplexity:
                    return statistics.CyclomaticComplexity.Maximum;
                default:
                    return statistics.VisitedSequencePointPercentage;
            }
        }

        /// <summary>
        /// Gives each element the builds of the trend file that hold it, leaving out builds whose
        /// tests failed when asked. The view itself gets every build, with the mean of its
        /// assemblies' figures.
        /// </summary>
        internal static void Attach(CoverageView view, string trendFile, bool ignoreFailedBuilds)
        {
            if (!File.Exists(trendFile))
            {
                throw new FileNotFoundException("The trend file '" + trendFile + "' does not exist.", trendFile);
            }
            List<TrendBuild> builds;
            using (var data = TrendCoverageData.Load(trendFile))
            {
                builds = data.Builds.Where(b => !(ignoreFailedBuilds && b.TestsFailed)).ToList();
            }
            var lookups = builds.Select(b => b.Items
                .GroupBy(i => i.Level + "|" + i.Name)
                .ToDictionary(g => g.Key, g => g.First())).ToList();
            foreach (var item in Items(view))
            {
                var statistics = new List<ICoverageTrendStatistic>();
                for (int i = 0; i < builds.Count; i++)
                {
                    TrendItem trendItem;
                    if (lookups[i].TryGetValue(item.Item2 + "|" + item.Item1.ElementName, out trendItem))
                    {
                        statistics.Add(new CoverageTrendStatistic(builds[i], trendItem.Values.ToDictionary(v => v.Key.ToString(), v => v.Value)));
                    }
                }
                item.Item1.Trends = new CoverageTrend(statistics);
            }
            view.Trends = new CoverageTrend(builds.Select(b => (ICoverageTrendStatistic)new CoverageTrendStatistic(b,
                b.Items.Where(i => i.Level == TrendLevel.Assembly)
                    .SelectMany(i => i.Values)
                    .GroupBy(v => v.Key.ToString())
                    .ToDictionary(g => g.Key, g => g.Average(v => v.Value)))).ToList());
        }

        private static IEnumerable<Tuple<CoverageViewElement, TrendLevel>> Items(ICoverageView view)
        {
            foreach (CoverageViewModule module in view.Modules)
            {
                yield return Tuple.Create((CoverageViewElement)module, TrendLevel.Assembly);
                foreach (var ns in module.NamespaceList)
                {
                    yield return Tuple.Create((CoverageViewElement)ns, TrendLevel.Namespace);
                }
                foreach (var cls in module.ClassList)
                {
                    yield return Tuple.Create((CoverageViewElement)cls, TrendLevel.Class);
                    foreach (var method in cls.MethodList)
                    {
                        yield return Tuple.Create((CoverageViewElement)method, TrendLevel.Method);
                    }
                }
            }
        }
    }
}
