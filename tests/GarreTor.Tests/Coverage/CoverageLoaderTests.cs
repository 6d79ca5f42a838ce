/*
 * Saves, reloads and merges coverage files through CoverageLoader and checks the results against
 * the sample view that TestFiles builds. Each test writes into its own folder from
 * TestFiles.NewFolder, so saved, merged and broken files never meet between tests. The save test
 * compares signature lists in order, so Load must give back classes and methods in the order they
 * were saved. Documents are sorted before comparing, so their order may differ. The merge tests
 * combine the repository's sample file with a freshly saved copy of the sample view, so the
 * expected visit counts are sums over both files.
 */
using System.IO;
using System.Linq;
using GarreTor.Framework.Utilities;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;
using Xunit;

namespace GarreTor.Tests.Coverage
{
    public class CoverageLoaderTests
    {
        /// <summary>
        /// Single throws when the name is absent or appears twice, so a method lost or duplicated
        /// by a save or merge fails the test here.
        /// </summary>
        private static ICoverageViewMethod Method(ICoverageView view, string fullName)
        {
            return view.Methods.Single(m => m.FullName == fullName);
        }

        [Theory]
        [InlineData(GarreTorCoverageFileFormat.Xml)]
        [InlineData(GarreTorCoverageFileFormat.Compressed)]
        public void SavedViewLoadsBackWithTheSameElementsCountsAndDocuments(GarreTorCoverageFileFormat format)
        {
            var view = TestFiles.SampleView();
            // A plain exclude filter on classes ending in Tests, so the file must also carry the
            // filter and each method's excluded flag.
            view.ViewSetting.AddFilter(CoverageFilterType.Class, "*Tests", false, false);
            string path = Path.Combine(TestFiles.NewFolder(), "saved.coverage.xml");

            CoverageLoader.Save(view, path, format, false);
            // Load returns a list of views, and a single coverage file is expected to give its
            // view at index 0.
            var loaded = CoverageLoader.Load(path)[0];

            Assert.Equal(view.BuildId, loaded.BuildId);
            Assert.Equal(view.Date, loaded.Date);
            Assert.Equal(view.Classes.Select(c => c.Signature), loaded.Classes.Select(c => c.Signature));
            // Signature and IsExcluded are joined so that one comparison checks both the method
            // order and which methods the filter excluded.
            Assert.Equal(view.Methods.Select(m => m.Signature + m.IsExcluded), loaded.Methods.Select(m => m.Signature + m.IsExcluded));
            Assert.Equal(view.Documents.Select(d => d.Url).OrderBy(u => u), loaded.Documents.Select(d => d.Url).OrderBy(u => u));
            // Cache is a nested class, so the loaded view must rebuild its ParentClass link to
            // Calculator, not just its name.
            Assert.Equal("Sample.Core.Calculator", loaded.Classes.Single(c => c.DisplayName == "Cache").ParentClass.FullName);
            Assert.Single(loaded.ViewSetting.Filters);
            // The same expected numbers are checked on the in-memory view and on the loaded one.
            // They are, in order: total and visited sequence points, branch points, methods and
            // lines.
            foreach (var pair in new[] { view, loaded }.Select(v => v.StatisticsNested))
            {
                Assert.Equal(new[] { 7, 5, 2, 1, 4, 3, 7, 5 }, new[] { pair.TotalSequencePoints, pair.VisitedSequencePoints, pair.TotalBranchPoints, pair.VisitedBranchPoints, pair.TotalMethods, pair.VisitedMethods, pair.TotalLines, pair.VisitedLines });
            }
            Assert.Equal(Method(view, "Sample.Core.Calculator.Divide").SequencePoints.Select(p => p.VisitCount),
                Method(loaded, "Sample.Core.Calculator.Divide").SequencePoints.Select(p => p.VisitCount));
        }

        /// <summary>
        /// Each row gives the expected visits of the test method's one sequence point, the filter
        /// count of the merged view, and whether the method Generated is still there. Default and
        /// Destructive keep no filter and count 1 visit; AppendFilters and UnionAll keep the second
        /// file's filter and count 2. Only Destructive drops Generated.
        /// </summary>
        [Theory]
        [InlineData(MergeFilterMode.Default, 1, 0, true)]
        [InlineData(MergeFilterMode.Destructive, 1, 0, false)]
        [InlineData(MergeFilterMode.AppendFilters, 2, 1, true)]
        [InlineData(MergeFilterMode.UnionAll, 2, 1, true)]
        public void FilesOfOneBuildMergeWithTheirVisitCountsAddedUp(MergeFilterMode mode, long testVisits, int filters, bool keepsFileExcludedMethod)
        {
            string folder = TestFiles.NewFolder();
            var second = TestFiles.SampleView();
            second.ViewSetting.AddFilter(CoverageFilterType.Class, "*Tests", false, false);
            string secondPath = Path.Combine(folder, "second.coverage.xml");
            CoverageLoader.Save(second, secondPath, GarreTorCoverageFileFormat.Xml, false);

            // The merged view must end up with one module and two documents, so matching modules
            // and documents from the two files are joined rather than appended.
            var merged = CoverageLoader.Merge(new[] { TestFiles.Data("sample.coverage.xml"), secondPath }.ToList(), mode);

            Assert.Equal(new long[] { 8, 8 }, Method(merged, "Sample.Core.Calculator.Add").SequencePoints.Select(p => p.VisitCount));
            Assert.Equal(new long[] { 0, 4 }, Method(merged, "Sample.Core.Calculator.Divide").BranchPoints.Select(p => p.VisitCount));
            Assert.Equal(testVisits, Method(merged, "Sample.Tests.CalculatorTests.AddsNumbers").SequencePoints.Single().VisitCount);
            Assert.Equal(filters, merged.ViewSetting.Filters.Count());
            Assert.Equal(keepsFileExcludedMethod, merged.Methods.Any(m => m.FullName == "Sample.Tests.CalculatorTests.Generated"));
            Assert.Single(merged.Modules);
            Assert.Equal(2, merged.Documents.Count());
        }

        [Fact]
        public void MergeIntoAnOpenViewKeepsItsSettingsAndMatchesEachPointOnce()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "hidden.coverage.xml");
            // A hand-written file with two sequence points at the same position in one method. It
            // checks that merging matches each point to exactly one point of the file, not both to
            // the first.
            File.WriteAllText(path, "<coverage><documents><document id='1' url='C:\\src\\A.cs' /></documents><module name='M' assembly='M'><class name='C'><method name='m'>"
                + "<seqpnt visits='1' line='1' column='1' endline='1' endcolumn='2' document='1' /><seqpnt visits='2' line='1' column='1' endline='1' endcolumn='2' document='1' />"
                + "</method></class></module></coverage>");
            var view = (CoverageView)CoverageLoader.Load(path)[0];
            view.ViewSetting.SatisfactoryCoverageThreshold = 80;
            view.AddRebasedPath("C:\\src", "/home/src");

            // The file is merged into a view loaded from itself, so each point's visits are added
            // to its own match (1,2 becomes 2,4). The open view stays at 1,2, and the merged view
            // keeps its threshold and rebased path.
            var merged = CoverageLoader.Merge(view, new[] { path }.ToList(), MergeFilterMode.Default);

            Assert.Equal(new long[] { 2, 4 }, Method(merged, "C.m").SequencePoints.Select(p => p.VisitCount));
            Assert.Equal(new long[] { 1, 2 }, Method(view, "C.m").SequencePoints.Select(p => p.VisitCount));
            Assert.Equal(80, merged.ViewSetting.SatisfactoryCoverageThreshold);
            // The C:\src to /home/src rebase applies to the merged document, and the expected URL
            // uses the platform's separator.
            Assert.Equal("/home/src/A.cs".Replace('/', Path.DirectorySeparatorChar), merged.Documents.Single().Url);
            Assert.Equal("A.cs", merged.Documents.Single().DisplayName);
        }

        [Fact]
        public void ARebaseOntoTheSamePathIsNotKeptAndTheLongestMatchingRuleWins()
        {
            var view = (CoverageView)TestFiles.SampleView();
            // Two equal paths give a from/to pair that rebases a path onto itself;
            // ReplaceRebasedPath must not keep such a rule.
            var same = FileUtilities.FindUncommonRootPath(@"C:\src\Sample\Calculator.cs", @"C:\src\Sample\Calculator.cs");
            view.ReplaceRebasedPath(same.Value1, same.Value2);
            Assert.Empty(view.RebasedPaths);

            // The two rules overlap. The rule for the whole Calculator.cs path is longer, so it
            // wins for that file, while CalculatorTests.cs only matches C:\src and becomes
            // /old/Sample/CalculatorTests.cs.
            view.ReplaceRebasedPath(@"C:\src", "/old");
            view.ReplaceRebasedPath(@"C:\src\Sample\Calculator.cs", "/home/me/Calculator.cs");

            Assert.Equal(new[] { "/home/me/Calculator.cs", "/old/Sample/CalculatorTests.cs" }.Select(u => u.Replace('/', Path.DirectorySeparatorChar)),
                view.Documents.Select(d => d.Url).OrderBy(u => u));
        }

        /// <summary>
        /// Three kinds of bad input: text that is not XML, XML of another document type, and a
        /// coverage file whose visit count is not a number. Each must raise InvalidDataException
        /// with the file's path in its message.
        /// </summary>
        [Theory]
        [InlineData("this is not xml")]
        [InlineData("<Trends><Build id=\"1\" /></Trends>")]
        [InlineData("<coverage><module name=\"M\" assembly=\"M\"><class name=\"C\"><method name=\"m\"><seqpnt visits=\"many\" /></method></class></module></coverage>")]
        public void AFileThatIsNotACoverageFileIsRefusedWithItsName(string content)
        {
            string path = Path.Combine(TestFiles.NewFolder(), "broken.coverage.xml");
            File.WriteAllText(path, content);

            var error = Assert.Throws<InvalidDataException>(() => CoverageLoader.Load(path));

            Assert.Contains(path, error.Message);
        }
    }
}
