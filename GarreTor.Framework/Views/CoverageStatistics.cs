/*
 * Counts the sequence points, branch points, methods and distinct source lines of a set of
 * methods, or of a single point, and turns each visited/total pair into a percentage. Both For
 * methods create a new instance, pass its points through Add, and then build the nested Cyclomatic
 * summary. The counters are only set inside this class, so an instance does not change once it is
 * returned. The line dictionary lives for one For call, so a line shared by several methods of the
 * set is counted once.
 */
using System.Collections.Generic;
using System.Linq;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// The figures of a set of methods (or of one point), counted once when an element is asked.
    /// </summary>
    public class CoverageStatistics : ICoverageStatistics
    {
        public int TotalSequencePoints { get; private set; }
        public int VisitedSequencePoints { get; private set; }
        /// <summary>
        /// Percent returns 0 when the total is 0, so an empty set reads 0 rather than NaN; 3
        /// visited of 4 gives 75.
        /// </summary>
        public double VisitedSequencePointPercentage { get { return Percent(VisitedSequencePoints, TotalSequencePoints); } }

        public int TotalBranchPoints { get; private set; }
        public int VisitedBranchPoints { get; private set; }
        public double VisitedBranchPointPercentage { get { return Percent(VisitedBranchPoints, TotalBranchPoints); } }

        public int TotalMethods { get; private set; }
        public int VisitedMethods { get; private set; }
        public double VisitedMethodPercentage { get { return Percent(VisitedMethods, TotalMethods); } }

        public int TotalLines { get; private set; }
        public int VisitedLines { get; private set; }
        public double VisitedLinePercentage { get { return Percent(VisitedLines, TotalLines); } }

        public long VisitedCount { get; private set; }

        public bool Visited
        {
            // Only point counts decide this, so a set of methods that has no points at all reads
            // as not visited.
            get { return VisitedSequencePoints > 0 || VisitedBranchPoints > 0; }
        }

        public ICyclomaticComplexity CyclomaticComplexity { get; private set; }

        internal static CoverageStatistics For(IEnumerable<CoverageViewMethod> methods)
        {
            var statistics = new CoverageStatistics();
            var lines = new Dictionary<string, bool>();
            var complexities = new List<int>();
            foreach (var method in methods)
            {
                statistics.TotalMethods++;
                if (method.IsVisited)
                {
                    statistics.VisitedMethods++;
                }
                // Sums the visits of each method's first sequence point; a method without sequence
                // points adds 0.
                statistics.VisitedCount += method.EntryCount;
                complexities.Add(method.CyclomaticComplexity);
                // Sequence and branch points go through one Add call, which tells them apart by
                // IsSequencePoint. Sharing the lines dictionary across all methods counts a line
                // once for the whole set.
                statistics.Add(method.SequencePointList.Concat(method.BranchPointList), lines);
            }
            statistics.CyclomaticComplexity = new Cyclomatic(complexities);
            return statistics;
        }

        internal static CoverageStatistics For(CoverageViewPoint point)
        {
            // For a single point, VisitedCount is the point's own visit count rather than an entry
            // count.
            var statistics = new CoverageStatistics { VisitedCount = point.VisitCount };
            statistics.Add(new[] { point }, new Dictionary<string, bool>());
            // A point carries no complexity, so the empty list gives a Maximum and an Average of
            // 0.
            statistics.CyclomaticComplexity = new Cyclomatic(new int[0]);
            return statistics;
        }

        private void Add(IEnumerable<CoverageViewPoint> points, Dictionary<string, bool> lines)
        {
            foreach (var point in points)
            {
                bool visited = point.VisitCount > 0;
                // Branch points add only to the branch totals and never to the line totals.
                if (!point.IsSequencePoint)
                {
                    TotalBranchPoints++;
                    VisitedBranchPoints += visited ? 1 : 0;
                    continue;
                }
                TotalSequencePoints++;
                VisitedSequencePoints += visited ? 1 : 0;
                // A line is keyed by document url and start line. Only the start line of a
                // multi-line point counts, and equal line numbers in different files stay
                // separate.
                string line = point.Doc.OriginalUrl + "|" + point.StartLine;
                bool lineVisited;
                // The first time a line is seen, it adds to TotalLines and is marked unvisited.
                if (!lines.TryGetValue(line, out lineVisited))
                {
                    TotalLines++;
                    lines[line] = false;
                }
                if (visited && !lineVisited)
                {
                    VisitedLines++;
                    lines[line] = true;
                }
            }
        }

        private static double Percent(int visited, int total)
        {
            return total == 0 ? 0 : visited * 100.0 / total;
        }

        private class Cyclomatic : ICyclomaticComplexity
        {
            public Cyclomatic(ICollection<int> values)
            {
                // Max and Average throw on an empty sequence, hence the explicit zero for an empty
                // list.
                Maximum = values.Count == 0 ? 0 : values.Max();
                Average = values.Count == 0 ? 0 : values.Average();
            }

            public int Maximum { get; private set; }
            public double Average { get; private set; }
        }
    }
}
