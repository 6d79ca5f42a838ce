using System;
using System.Collections.Generic;

namespace GarreTor.Interfaces.View
{
    /// <summary>
    /// Anything the tree, the status bar and the trend pane show figures for: view elements and
    /// their nodes.
    /// </summary>
    public interface ICoverageSupportStatistics
    {
        /// <summary>
        /// The name that identifies the element within its view.
        /// </summary>
        string Signature { get; }

        ICoverageTrend Trends { get; }
    }

    /// <summary>
    /// The trend history of one element, after the builds the view leaves out.
    /// </summary>
    public interface ICoverageTrend
    {
        IEnumerable<ICoverageTrendStatistic> FilteredStatistics { get; }
    }

    /// <summary>
    /// The figures of one element in one build of a trend file, keyed by the TrendCoverageMetric
    /// name (SymbolCoverage, BranchCoverage, MethodCoverage, LineCoverage, CyclomaticComplexity).
    /// </summary>
    public interface ICoverageTrendStatistic
    {
        string BuildId { get; }
        DateTime Date { get; }
        bool TestsFailed { get; }
        IDictionary<string, double> Values { get; }
    }
}
