using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Utilities;
using GarreTor.Framework.Views;
using Xunit;

namespace GarreTor.Tests.Coverage
{
    public class CoverageTrendTests
    {
        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void BuildsAppendedToATrendFileGiveEachElementItsHistory(bool ignoreFailedBuilds, int builds)
        {
            var view = CoverageLoader.Load(TestFiles.Data("sample.coverage.xml"))[0];
            string trendFile = Path.Combine(TestFiles.NewFolder(), "coverage.trends");
            using (var trends = (TrendCoverageDataSqLite)TrendCoverageData.Load(trendFile))
            {
                var passed = new TrendCoverageDataXmlByModule();
                passed.Builds.Add(CoverageViewTrends.CreateBuild(view, false));
                passed.Builds.Add(CoverageViewTrends.CreateBuild(view, true));
                trends.Append(passed);
            }

            view.AddTrends(trendFile, ignoreFailedBuilds);

            var divide = view.Methods.Single(m => m.FullName == "Sample.Core.Calculator.Divide");
            Assert.Equal(builds, divide.Trends.FilteredStatistics.Count());
            Assert.Equal(200.0 / 3, divide.Trends.FilteredStatistics.First().Values["SymbolCoverage"], 6);
            Assert.Equal(builds, view.Trends.FilteredStatistics.Count());
            Assert.Equal(builds, view.Namespaces.First().Trends.FilteredStatistics.Count());
        }

        [Fact]
        public void ATrendDatabaseKeepsOverloadsApartAndItemsWithoutValues()
        {
            var build = new TrendBuild { BuildId = "1" };
            build.Items.Add(new TrendItem { Level = TrendLevel.Method, Name = "A.M" });
            build.Items.Add(new TrendItem { Level = TrendLevel.Method, Name = "A.M" });
            build.Items.Add(new TrendItem { Level = TrendLevel.Class, Name = "A" });
            build.Items[0].Values[TrendCoverageMetric.SymbolCoverage] = 10;
            build.Items[1].Values[TrendCoverageMetric.SymbolCoverage] = 20;
            var source = new TrendCoverageDataXmlByModule();
            source.Builds.Add(build);
            string trendFile = Path.Combine(TestFiles.NewFolder(), "coverage.trends");
            using (var trends = (TrendCoverageDataSqLite)TrendCoverageData.Load(trendFile))
            {
                trends.Append(source);
            }
            using (var trends = TrendCoverageData.Load(trendFile))
            {
                var items = trends.Builds.Single().Items;
                Assert.Equal(new double?[] { 10, 20, null }, items.Select(i => i.Values.Count == 0 ? (double?)null : i.Values[TrendCoverageMetric.SymbolCoverage]));
                Assert.Equal("A", items[2].Name);
            }
        }
    }
}
