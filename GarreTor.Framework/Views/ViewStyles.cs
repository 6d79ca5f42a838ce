using System;
using System.Collections.Generic;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// The filter, sort and report styles of a view setting, as the tree and the reports apply them.
    /// </summary>
    public static class ViewStyles
    {
        /// <summary>
        /// Gives a view setting the report, filter and sort styles and the threshold of another.
        /// </summary>
        public static void Copy(IViewSetting from, IViewSetting to)
        {
            to.ReportStyle = from.ReportStyle;
            to.FilterStyle = from.FilterStyle;
            to.SortStyle = from.SortStyle;
            to.SatisfactoryCoverageThreshold = from.SatisfactoryCoverageThreshold;
        }

        /// <summary>
        /// The total and visited count of the figure a report style grades by.
        /// </summary>
        public static void Figures(ICoverageStatistics statistics, ViewReportStyle style, out int total, out int visited)
        {
            switch (style)
            {
                case ViewReportStyle.BranchPointCoverage:
                    total = statistics.TotalBranchPoints;
                    visited = statistics.VisitedBranchPoints;
                    break;
                case ViewReportStyle.MethodCoverage:
                    total = statistics.TotalMethods;
                    visited = statistics.VisitedMethods;
                    break;
                default:
                    total = statistics.TotalSequencePoints;
                    visited = statistics.VisitedSequencePoints;
                    break;
            }
        }

        /// <summary>
        /// The coverage percentage of the figure a report style grades by.
        /// </summary>
        public static double Percentage(ICoverageStatistics statistics, ViewReportStyle style)
        {
            int total, visited;
            Figures(statistics, style, out total, out visited);
            return total == 0 ? 0 : visited * 100.0 / total;
        }

        /// <summary>
        /// Leaves out what the filter style hides and orders the rest by the sort style.
        /// </summary>
        public static IEnumerable<T> Arrange<T>(IEnumerable<T> elements, IViewSetting setting) where T : ICoverageViewElement
        {
            switch (setting.FilterStyle)
            {
                case ViewFilterStyle.HideUnvisited:
                    elements = elements.Where(e => e.StatisticsNested.Visited);
                    break;
                case ViewFilterStyle.HideFullyCovered:
                    elements = elements.Where(e => e.NodeCoverageState != NodeCoverageState.Complete);
                    break;
                case ViewFilterStyle.HideThresholdCovered:
                    elements = elements.Where(e => e.NodeCoverageState != NodeCoverageState.Complete && e.NodeCoverageState != NodeCoverageState.Partial);
                    break;
            }
            Func<T, string> name = e => e.DisplayName;
            Func<T, double> percentage = e => Percentage(e.StatisticsNested, setting.ReportStyle);
            Func<T, int> unvisited = e => e.StatisticsNested.TotalSequencePoints - e.StatisticsNested.VisitedSequencePoints;
            Func<T, long> visits = e => e.StatisticsNested.VisitedCount;
            Func<T, double> functions = e => e.StatisticsNested.VisitedMethodPercentage;
            switch (setting.SortStyle)
            {
                case ViewSortStyle.Name: return elements.OrderBy(name, StringComparer.OrdinalIgnoreCase);
                case ViewSortStyle.ClassLine: return elements.OrderBy(StartLine).ThenBy(name, StringComparer.OrdinalIgnoreCase);
                case ViewSortStyle.CoveragePercentageAscending: return elements.OrderBy(percentage);
                case ViewSortStyle.CoveragePercentageDescending: return elements.OrderByDescending(percentage);
                case ViewSortStyle.UnvisitedSequencePointsAscending: return elements.OrderBy(unvisited);
                case ViewSortStyle.UnvisitedSequencePointsDescending: return elements.OrderByDescending(unvisited);
                case ViewSortStyle.VisitCountAscending: return elements.OrderBy(visits);
                case ViewSortStyle.VisitCountDescending: return elements.OrderByDescending(visits);
                case ViewSortStyle.FunctionCoverageAscending: return elements.OrderBy(functions);
                case ViewSortStyle.FunctionCoverageDescending: return elements.OrderByDescending(functions);
                default: return elements;
            }
        }

        /// <summary>
        /// Where an element starts in its source: a point's line, a method's first line, a class's
        /// first method; 0 for the others.
        /// </summary>
        private static int StartLine<T>(T element) where T : ICoverageViewElement
        {
            var point = element as ICoverageViewInstrumentedPoint;
            if (point != null)
            {
                return point.StartLine;
            }
            var method = element as ICoverageViewMethod;
            if (method != null)
            {
                return method.CoverageStartLine;
            }
            var cls = element as ICoverageViewClass;
            if (cls != null)
            {
                var lines = cls.Methods.Select(m => m.CoverageStartLine).Where(l => l > 0).ToList();
                return lines.Count == 0 ? 0 : lines.Min();
            }
            return 0;
        }
    }
}
