/*
 * Applies one view filter at a time to the sample view. It checks which element becomes excluded,
 * how the nested statistics shrink, and that removing the filter restores them. The second test
 * covers DelayFilters, which holds back recalculation. It also shows that the HeadNode tree hides
 * excluded nodes until ShowExcludedNodes is set, and that the refresh reuses the tree's
 * collections and node objects.
 */
using System.Collections.Generic;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using Xunit;

namespace GarreTor.Tests.Coverage
{
    public class CoverageViewFilterTests
    {
        /// <summary>
        /// Columns: filter type, rule, regex flag, include flag, an element that must become
        /// excluded, then the expected total sequence points, visited sequence points and total
        /// methods. The namespace row is an include rule, so everything outside Sample.Core is
        /// excluded. The document row matches despite different case, and the assembly row excludes
        /// everything.
        /// </summary>
        [Theory]
        [InlineData(CoverageFilterType.Class, "*Tests", false, false, "CalculatorTests", 7, 5, 4)]
        [InlineData(CoverageFilterType.Namespace, "Sample.Core", false, true, "Sample.Tests", 7, 5, 4)]
        [InlineData(CoverageFilterType.Method, @"Calculator\.Div", true, false, "Divide", 5, 4, 4)]
        [InlineData(CoverageFilterType.Document, "*TESTS.cs", false, false, "AddsNumbers", 7, 5, 4)]
        [InlineData(CoverageFilterType.Class, "Sample.Core.Calculator", false, false, "Cache", 1, 1, 1)]
        [InlineData(CoverageFilterType.Assembly, "Sample", false, false, "Sample.dll", 0, 0, 0)]
        public void AFilterExcludesWhatItNamesAndTheStatisticsFollow(CoverageFilterType type, string rule, bool regex, bool include,
            string excludedElement, int sequencePoints, int visitedSequencePoints, int methods)
        {
            var view = TestFiles.SampleView();
            view.ViewSetting.AddFilter(type, rule, regex, include);

            // Modules, namespaces, classes and methods are flattened into one list so the excluded
            // element can be found at any level; Single requires its display name to be unique
            // across all levels.
            var elements = view.Modules.Cast<ICoverageViewElement>().Concat(view.Namespaces).Concat(view.Classes).Concat(view.Methods);
            Assert.True(elements.Single(e => e.DisplayName == excludedElement).IsExcluded);
            Assert.Equal(new[] { sequencePoints, visitedSequencePoints, methods },
                new[] { view.StatisticsNested.TotalSequencePoints, view.StatisticsNested.VisitedSequencePoints, view.StatisticsNested.TotalMethods });
            // With ShowExcludedNodes at its default, no excluded node may appear anywhere in the
            // tree.
            Assert.DoesNotContain(Descendants(view.HeadNode), n => n.IsExcluded);

            // After removal the statistics must return to the unfiltered 8, 6 and 5, and the
            // element must no longer be excluded.
            view.ViewSetting.RemoveFilter(type, rule, regex);

            Assert.Equal(new[] { 8, 6, 5 },
                new[] { view.StatisticsNested.TotalSequencePoints, view.StatisticsNested.VisitedSequencePoints, view.StatisticsNested.TotalMethods });
            Assert.False(elements.Single(e => e.DisplayName == excludedElement).IsExcluded);
        }

        [Fact]
        public void DelayedFiltersApplyWhenReleasedAndTheTreeShowsExcludedNodesOnRequest()
        {
            var view = TestFiles.SampleView();
            // While DelayFilters is true, adding a filter leaves the total at the unfiltered 8.
            // Setting it back to false applies the pending filter, and the total drops to 7.
            view.ViewSetting.DelayFilters = true;
            view.ViewSetting.AddFilter(CoverageFilterType.Class, "*Tests");

            Assert.Equal(8, view.StatisticsNested.TotalSequencePoints);
            view.ViewSetting.DelayFilters = false;
            Assert.Equal(7, view.StatisticsNested.TotalSequencePoints);

            Assert.DoesNotContain(Descendants(view.HeadNode), n => n.DisplayName == "CalculatorTests");
            // A snapshot of the visible nodes and of the namespace collection, taken before the
            // refresh that ShowExcludedNodes triggers and compared by reference afterwards.
            var shown = Descendants(view.HeadNode).ToList();
            var namespaces = view.HeadNode.Children.Single().Children;
            view.HeadNode.ShowExcludedNodes = true;
            Assert.Contains(Descendants(view.HeadNode), n => n.DisplayName == "CalculatorTests" && n.NodeCoverageState == NodeCoverageState.Excluded);

            // the tree keeps its items: a refresh changes the same collections and keeps the nodes that stay
            Assert.Same(namespaces, view.HeadNode.Children.Single().Children);
            Assert.Empty(shown.Except(Descendants(view.HeadNode)));
        }

        /// <summary>
        /// Lists every node below the given one in depth-first pre-order, without the node itself.
        /// </summary>
        private static IEnumerable<ICoverageViewNode> Descendants(ICoverageViewNode node)
        {
            return node.Children.SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }
    }
}
