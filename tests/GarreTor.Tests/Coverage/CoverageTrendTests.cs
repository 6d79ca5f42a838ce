/*
 * Writes one hand-built build into a new trend database and reads it back. It checks that two
 * method items sharing the name A.M stay separate, each with its own value, and that a class item
 * with no values still comes back, with an empty Values dictionary. The first Load is cast to
 * TrendCoverageDataSqLite so that Append can be called, and it is disposed before the second Load
 * reads the file.
 */
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using Xunit;

namespace GarreTor.Tests.Coverage
{
    public class CoverageTrendTests
    {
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
                // An item with no stored values maps to null, so the expected order is the two
                // overload values, then null for the class item.
                Assert.Equal(new double?[] { 10, 20, null }, items.Select(i => i.Values.Count == 0 ? (double?)null : i.Values[TrendCoverageMetric.SymbolCoverage]));
                Assert.Equal("A", items[2].Name);
            }
        }
    }
}
