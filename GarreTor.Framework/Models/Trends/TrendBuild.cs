using System;
using System.Collections.Generic;

namespace GarreTor.Framework.Models.Trends
{
    public enum TrendCoverageMetric
    {
        SymbolCoverage,
        BranchCoverage,
        MethodCoverage,
        LineCoverage,
        CyclomaticComplexity
    }

    public enum TrendLevel
    {
        Assembly,
        Namespace,
        Class,
        Method
    }

    /// <summary>
    /// One build's record in a trend file: its id, date, whether its tests failed, and the
    /// coverage figures of each item.
    /// </summary>
    public class TrendBuild
    {
        public TrendBuild()
        {
            Items = new List<TrendItem>();
        }

        public string BuildId { get; set; }
        public DateTime Date { get; set; }
        public bool TestsFailed { get; set; }
        public List<TrendItem> Items { get; private set; }
    }

    /// <summary>
    /// The figures of one assembly, namespace, class or method in a build.
    /// </summary>
    public class TrendItem
    {
        public TrendItem()
        {
            Values = new Dictionary<TrendCoverageMetric, double>();
        }

        public TrendLevel Level { get; set; }
        public string Name { get; set; }
        public Dictionary<TrendCoverageMetric, double> Values { get; private set; }
    }
}
