/*
 * Drives ReportingProcessor the way the command line does. Each test saves the two sample coverage
 * files into a new folder, passes switch strings through ReportingSettings, captures the messages
 * in a StringWriter and then reads back the files written. Process returns one pair per
 * configuration: an exit code and a name. The tests read code 0 as success, 2 as a configuration
 * that could not run, and 3 as failed coverage rules. The cases cover merging, each report layout,
 * filters and XSLT, minimum and satisfactory coverage rules, trend files and saved settings files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Utilities;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Reporting;
using Xunit;

namespace GarreTor.Tests.Reporting
{
    public class ReportingProcessorTests
    {
        private static List<GarreTor.Interfaces.Tuple<int, string>> Process(StringWriter output, params string[] args)
        {
            // Output is set in the initializer, before Process runs, so every message the run
            // prints goes to the caller's writer.
            return new ReportingProcessor(new ReportingSettings(args)) { Output = output }.Process();
        }

        /// <summary>
        /// The two sample coverage files, written by CoverageLoader.Save into a new folder.
        /// </summary>
        private static string SavedCoverageFiles()
        {
            string folder = TestFiles.NewFolder();
            foreach (string name in new[] { "report-a.coverage.xml", "report-b.coverage.xml" })
            {
                // Each sample is loaded, and its first view is saved again as XML under the same
                // name in the new folder, so every test works on its own copies.
                CoverageLoader.Save(CoverageLoader.Load(TestFiles.Data(name))[0], Path.Combine(folder, name), GarreTorCoverageFileFormat.Xml, false);
            }
            return folder;
        }

        private static XElement Item(XElement root, string type, string name)
        {
            // Single throws when no element, or more than one, has the name, so each lookup also
            // asserts that the name is unique at that level.
            return root.Descendants(type).Single(e => (string)e.Attribute("name") == name);
        }

        [Fact]
        public void MergesTheInputsAndSavesAMergeThatLoadsBack()
        {
            string folder = SavedCoverageFiles();
            string merged = Path.Combine(folder, "out", "merged.xml");

            // The wildcard picks up both saved files. //s takes the path after it as the merge
            // target, and //bi stamps the merge with the build id.
            var result = Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//s", merged, "//bi", "b-7").Single();

            Assert.Equal(0, result.Value1);
            // A configuration built from switches returns an empty name; one read from a settings
            // file returns that file's path instead.
            Assert.Equal("", result.Value2);
            var view = CoverageLoader.Load(merged)[0];
            Assert.Equal("b-7", view.BuildId);
            // The merged view has visited 4 of 7 sequence points, which is the 57.14 percent that
            // the minimum coverage theory below reports.
            Assert.Equal(4, view.StatisticsNested.VisitedSequencePoints);
            Assert.Equal(7, view.StatisticsNested.TotalSequencePoints);
            Assert.Equal(3, view.StatisticsNested.VisitedMethods);
        }

        [Fact]
        public void WritesTheRequestedReportsAsXmlAndHtml()
        {
            string folder = SavedCoverageFiles();
            string reports = Path.Combine(folder, "reports");
            var output = new StringWriter();

            // Each //or takes a report name, then an optional format, then an optional output
            // path. A report without a format is written as HTML, as
            // SymbolModuleNamespaceClass.html and Summary.html show. A report with a path writes
            // there instead of the //op folder.
            var result = Process(output, Path.Combine(folder, "report-a.coverage.xml"), Path.Combine(folder, "report-b.coverage.xml"), "//op", reports, "//p", "MyApp",
                "//or", "SymbolModuleNamespaceClassMethod:Xml", "//or", "SymbolModuleNamespaceClass", "//or", "MethodModule:Xml",
                "//or", "SymbolSourceCodeClass:Xml", "//or", "SymbolCCModuleClassFailedCoverageTop:Xml", "//or", "UncoveredCodeSections:Xml",
                "//or", "Summary", "//or", "FullCoverageReport:Html:" + Path.Combine(folder, "full"), "//so", "CoveragePercentageAscending").Single();

            Assert.Equal(0, result.Value1);
            Assert.Contains("Summary report written to", output.ToString());

            // Reports without their own path go into the //op folder, named after the report with
            // the format's extension.
            var tree = XElement.Load(Path.Combine(reports, "SymbolModuleNamespaceClassMethod.xml"));
            Assert.Equal("MyApp", (string)tree.Attribute("project"));
            Assert.Equal("4", (string)tree.Attribute("visitedSequencePoints"));
            // The module order follows the CoveragePercentageAscending sort given by //so.
            Assert.Equal(new[] { "Sample.Ui.dll", "Sample.Core.dll" }, tree.Elements("Module").Select(m => (string)m.Attribute("name")));
            Assert.Equal("75", (string)Item(tree, "Class", "Sample.Core.Parser").Attribute("symbolCoverage"));
            Assert.Equal("50", (string)Item(tree, "Method", "Parse").Attribute("branchCoverage"));

            string html = File.ReadAllText(Path.Combine(reports, "SymbolModuleNamespaceClass.html"));
            Assert.Contains("<table>", html);
            Assert.Contains("Class: Sample.Core.Util.Text", html);
            // The class-level layout stops at classes, so no method entry appears in it.
            Assert.DoesNotContain("Method: Parse", html);

            var methods = XElement.Load(Path.Combine(reports, "MethodModule.xml"));
            Assert.Equal("Method", (string)methods.Attribute("kind"));
            // The MethodModule layout has no namespace level.
            Assert.Empty(methods.Descendants("Namespace"));
            Assert.Equal("75", (string)methods.Attribute("methodCoverage"));

            var sources = XElement.Load(Path.Combine(reports, "SymbolSourceCodeClass.xml"));
            // Both sides are sorted because the order of classes inside a document is not fixed.
            // One source document holds two classes.
            Assert.Equal(new[] { "Sample.Core.Parser", "Sample.Core.Util.Text" }.OrderBy(n => n),
                Item(sources, "Document", "src/Parser.cs").Elements("Class").Select(c => (string)c.Attribute("name")).OrderBy(n => n));

            var failing = XElement.Load(Path.Combine(reports, "SymbolCCModuleClassFailedCoverageTop.xml"));
            Assert.Equal(new[] { "Sample.Core.Parser", "Sample.Ui.Form" }, failing.Descendants("Class").Select(c => (string)c.Attribute("name")).OrderBy(n => n));

            var uncovered = XElement.Load(Path.Combine(reports, "UncoveredCodeSections.xml"));
            // Start lines are compared as text, so "12" sorts before "5" and "6".
            Assert.Equal(new[] { "12", "5", "6" }, uncovered.Descendants("Section").Select(s => (string)s.Attribute("startLine")).OrderBy(n => n));

            Assert.Contains("Line coverage", File.ReadAllText(Path.Combine(reports, "Summary.html")));
            Assert.Contains("src/Form.cs", File.ReadAllText(Path.Combine(folder, "full", "index.html")));
        }

        [Fact]
        public void AppliesFiltersHideStyleDataFilterAndXsltOverride()
        {
            string folder = SavedCoverageFiles();
            string xslt = Path.Combine(folder, "names.xslt");
            // The stylesheet writes plain text: each Class name followed by a semicolon, with
            // nothing else.
            File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='text'/>"
                + "<xsl:template match='/'><xsl:for-each select='//Class'><xsl:value-of select='@name'/>;</xsl:for-each></xsl:template></xsl:stylesheet>");
            // A class filter is saved into the file's own view settings before the run. Parser
            // still appears in names.txt, while no Sample.Ui class does after the //cf assembly
            // filter.
            var filtered = CoverageLoader.Load(Path.Combine(folder, "report-a.coverage.xml"))[0];
            filtered.ViewSetting.AddFilter(CoverageFilterType.Class, "*.Parser", false, false);
            CoverageLoader.Save(filtered, Path.Combine(folder, "report-a.coverage.xml"), GarreTorCoverageFileFormat.Xml, false);

            // //xslt follows the first //or, and only that report's file, names.txt, contains the
            // transform's text. //rdf Method makes the methods the top-level elements of the XML
            // report.
            var result = Process(new StringWriter(), Path.Combine(folder, "report-a.coverage.xml"), "//op", folder, "//cf", "Sample.Ui:Assembly", "//hi", "HideUnvisited",
                "//or", "SymbolModuleNamespaceClass:Html:" + Path.Combine(folder, "names.txt"), "//xslt", xslt,
                "//or", "SymbolModuleNamespaceClassMethod:Xml", "//rdf", "Method").Single();

            Assert.Equal(0, result.Value1);
            Assert.Equal("Sample.Core.Parser;Sample.Core.Util.Text;", File.ReadAllText(Path.Combine(folder, "names.txt")));
            var methods = XElement.Load(Path.Combine(folder, "SymbolModuleNamespaceClassMethod.xml"));
            Assert.Equal(new[] { "Parse", "Trim" }, methods.Elements().Select(m => (string)m.Attribute("name")).OrderBy(n => n));
        }

        [Fact]
        public void ABadConfigurationGivesCodeTwoAndInvalidFilesCanBeReported()
        {
            string folder = SavedCoverageFiles();
            string bad = Path.Combine(folder, "bad.xml");
            File.WriteAllText(bad, "<not-coverage/>");

            var output = new StringWriter();
            // Without //rif, a file that is not coverage stops the configuration with code 2.
            Assert.Equal(2, Process(output, bad, "//or", "Summary").Single().Value1);
            Assert.Contains("is not a GarreTor coverage file", output.ToString());

            output = new StringWriter();
            // With //rif the bad file is reported and skipped, the other file loads, and
            // Summary.xml is still written with code 0.
            var result = Process(output, bad, Path.Combine(folder, "report-a.coverage.xml"), "//rif", "//op", folder, "//or", "Summary:Xml").Single();
            Assert.Equal(0, result.Value1);
            Assert.Contains("Invalid coverage file '" + bad + "'", output.ToString());
            // The valid file's "Loading" message is followed directly by a newline, so it stands
            // alone on its own line.
            Assert.Contains("Loading " + Path.Combine(folder, "report-a.coverage.xml") + output.NewLine, output.ToString());
            Assert.True(File.Exists(Path.Combine(folder, "Summary.xml")));
        }
    
        /// <summary>
        /// A //mc rule reads Metric:value, optionally followed by :ItemType and :pattern.
        /// SequencePoints counts as SymbolCoverage, so the 4 of 7 visited points give 57.14, which
        /// fails 60 but passes 50. CyclomaticComplexity is a maximum: Sample.Ui at 7 fails 5. The
        /// lowercase pattern "sample.ui" still matches Sample.Ui.
        /// </summary>
        [Theory]
        [InlineData(0, "SymbolCoverage:50")]
        [InlineData(3, "SequencePoints:60", "View 'build-a': SymbolCoverage 57.14 is below the minimum 60.")]
        [InlineData(3, "SymbolCoverage:90:Class", "Class 'Sample.Core.Parser': SymbolCoverage 75 is below", "Class 'Sample.Ui.Form'")]
        [InlineData(3, "CyclomaticComplexity:5:Assembly:sample.ui", "Assembly 'Sample.Ui': CyclomaticComplexity 7 is above the maximum 5.")]
        [InlineData(0, "CyclomaticComplexity:5:Assembly:Sample.Core")]
        [InlineData(0, "BranchCoverage:50:Class")]
        public void MinimumCoverageRulesFailTheItemsUnderThem(int code, string rule, params string[] failures)
        {
            string folder = SavedCoverageFiles();
            var output = new StringWriter();

            var result = Process(output, Path.Combine(folder, "*.coverage.xml"), "//mc", rule).Single();

            Assert.Equal(code, result.Value1);
            Assert.All(failures, f => Assert.Contains(f, output.ToString()));
            // The "failed the minimum coverage rules" line appears exactly when the exit code is
            // not 0.
            Assert.Equal(code == 0, !output.ToString().Contains("failed the minimum coverage rules"));
        }

        [Fact]
        public void ShowsAtMostTheMaximumFailedItemsAndGradesBySatisfactoryRules()
        {
            string folder = SavedCoverageFiles();
            var output = new StringWriter();

            // //smf 1 limits how many failed items are listed, not how many are counted. With
            // //mcsc, the report threshold attribute is 70, the first rule's value.
            // HideThresholdCovered keeps only classes under that threshold, which drops Parser at
            // 75.
            var result = Process(output, Path.Combine(folder, "*.coverage.xml"), "//mc", "SymbolCoverage:70", "//mc", "SymbolCoverage:90:Method", "//smf", "1",
                "//mcsc", "//op", folder, "//or", "SymbolModuleNamespaceClass:Xml", "//hi", "HideThresholdCovered").Single();

            Assert.Equal(3, result.Value1);
            // Three items fail across the two rules. The full count is printed, but
            // Sample.Ui.Form.Show is not listed because of the //smf 1 limit.
            Assert.Contains("3 item(s) failed", output.ToString());
            Assert.DoesNotContain("Sample.Ui.Form.Show", output.ToString());
            var report = XElement.Load(Path.Combine(folder, "SymbolModuleNamespaceClass.xml"));
            Assert.Equal("70", (string)report.Attribute("threshold"));
            Assert.Equal(new[] { "Sample.Ui.Form" }, report.Descendants("Class").Select(c => (string)c.Attribute("name")));
        }

        [Fact]
        public void GradesEachItemByTheRuleThatNamesItAndMethodReportsByMethodCoverage()
        {
            string folder = SavedCoverageFiles();

            // The //sct rule applies only to classes matching *Parser*. Parser is graded Partial,
            // while Sample.Core.dll gets Unacceptable in the symbol report and Complete in the
            // method report, which grades by method coverage.
            Assert.Equal(0, Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//op", folder, "//sct", "SymbolCoverage:30:Class:*Parser*",
                "//or", "SymbolModuleNamespaceClass:Xml", "//or", "MethodModule:Xml", "//or", "MethodCCModuleClassCoverageTop").Single().Value1);
            // This second run uses report-b alone, and with HideUnvisited only Parser remains in
            // its top-coverage report. Its exit code is not checked.
            Process(new StringWriter(), Path.Combine(folder, "report-b.coverage.xml"), "//op", folder, "//hi", "HideUnvisited", "//or", "SymbolCCModuleClassCoverageTop:Xml");

            var symbols = XElement.Load(Path.Combine(folder, "SymbolModuleNamespaceClass.xml"));
            Assert.Equal("Unacceptable", (string)Item(symbols, "Module", "Sample.Core.dll").Attribute("state"));
            Assert.Equal("Partial", (string)Item(symbols, "Class", "Sample.Core.Parser").Attribute("state"));
            Assert.Equal("Complete", (string)Item(XElement.Load(Path.Combine(folder, "MethodModule.xml")), "Module", "Sample.Core.dll").Attribute("state"));
            Assert.Contains("Method coverage", File.ReadAllText(Path.Combine(folder, "MethodCCModuleClassCoverageTop.html")));
            Assert.Equal(new[] { "Sample.Core.Parser" }, XElement.Load(Path.Combine(folder, "SymbolCCModuleClassCoverageTop.xml")).Descendants("Class").Select(c => (string)c.Attribute("name")));
        }

        [Fact]
        public void BuildsThatShareIdAndDateStayApartInTrendsAndDiff()
        {
            string folder = SavedCoverageFiles();
            string trends = Path.Combine(folder, "t.trends");
            // The first append stores a build from report-a alone. The second stores the merge of
            // both files.
            Process(new StringWriter(), Path.Combine(folder, "report-a.coverage.xml"), "//at", trends);
            Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//at", trends);

            // "params" takes a parenthesised list of key=value entries for the report named just
            // before it. A bare word such as showallitems is a flag.
            Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//lt", trends, "//op", folder,
                "//or", "Trends:Xml", "params", "(TrendCoverageMetric=SymbolCoverage,Level=Class)",
                "//or", "Diff:Xml", "params", "(TrendCoverageMetric=SymbolCoverage,Level=Class,showallitems)");

            // The two stored builds are followed by the current merge, giving 50 from report-a,
            // then 75 and 75. Each build keeps its own value.
            Assert.Equal(new[] { "50", "75", "75" }, Item(XElement.Load(Path.Combine(folder, "Trends.xml")), "TrendItem", "Sample.Core.Parser")
                .Elements("Value").Select(v => (string)v.Attribute("value")));
            Assert.Equal("75", (string)Item(XElement.Load(Path.Combine(folder, "Diff.xml")), "DiffItem", "Sample.Core.Parser").Attribute("previous"));
        }

        [Fact]
        public void AppendsEachBuildToTheTrendFileAndReportsTheTrends()
        {
            string folder = SavedCoverageFiles();
            string trends = Path.Combine(folder, "trends", "coverage.trends");

            // The //cf filter drops the Sample.Ui assembly from the first stored build. This is
            // why Sample.Ui.Form has an empty value there and 0 in the merged build.
            Assert.Equal(0, Process(new StringWriter(), Path.Combine(folder, "report-a.coverage.xml"), "//cf", "Sample.Ui:Assembly", "//at", trends, "//lt", trends).Single().Value1);
            // A params list split over several arguments, "(",
            // "TrendCoverageMetric=SymbolCoverage,", "Level=Class", ")", is read the same as one
            // argument.
            Assert.Equal(0, Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//bi", "merged", "//at", trends, "//lt", trends, "//op", folder,
                "//or", "Trends:Xml", "params", "(", "TrendCoverageMetric=SymbolCoverage,", "Level=Class", ")",
                "//or", "Diff:Html", "params", "(TrendCoverageMetric=SymbolCoverage,Level=Assembly,showallitems)",
                "//or", "Diff:Xml", "params", "(TrendCoverageMetric=SymbolCoverage,Level=Assembly)").Single().Value1);

            using (var data = TrendCoverageData.Load(trends))
            {
                Assert.Equal(new[] { "build-a", "merged" }, data.Builds.Select(b => b.BuildId));
            }
            var report = XElement.Load(Path.Combine(folder, "Trends.xml"));
            Assert.Equal(new[] { "build-a", "merged" }, report.Elements("Build").Select(b => (string)b.Attribute("id")));
            Assert.Equal(new[] { "50", "75" }, report.Elements("TrendItem").Single(i => (string)i.Attribute("name") == "Sample.Core.Parser")
                .Elements("Value").Select(v => (string)v.Attribute("value")));
            Assert.Equal(new[] { "", "0" }, report.Elements("TrendItem").Single(i => (string)i.Attribute("name") == "Sample.Ui.Form")
                .Elements("Value").Select(v => (string)v.Attribute("value")));
            Assert.Contains("Sample.Ui", File.ReadAllText(Path.Combine(folder, "Diff.html")));
            // Without showallitems the assembly-level diff holds a single item.
            Assert.Equal("60", (string)XElement.Load(Path.Combine(folder, "Diff.xml")).Elements("DiffItem").Single().Attribute("previous"));

            // //ifb leaves out the builds whose tests failed.
            using (var data = (TrendCoverageDataSqLite)TrendCoverageData.Load(trends))
            {
                var failed = new TrendCoverageDataXmlByModule();
                failed.Builds.Add(CoverageViewTrends.CreateBuild(CoverageLoader.Load(Path.Combine(folder, "report-b.coverage.xml"))[0], true));
                data.Append(failed);
            }
            foreach (bool ignore in new[] { true, false })
            {
                // With //ifb the failed build is left out, giving 3 builds instead of 4. In the
                // other pass, //q takes its place in the argument list.
                Process(new StringWriter(), Path.Combine(folder, "report-b.coverage.xml"), "//lt", trends, ignore ? "//ifb" : "//q", "//op", folder,
                    "//or", "Trends:Xml", "params", "(TrendCoverageMetric=SymbolCoverage,Level=Class)");
                Assert.Equal(ignore ? 3 : 4, XElement.Load(Path.Combine(folder, "Trends.xml")).Elements("Build").Count());
            }

            // A Trends report with no //lt trend file to read gives code 2.
            Assert.Equal(2, Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//or", "Trends", "params", "(Level=Class)").Single().Value1);
        }

        [Fact]
        public void SettingsFilesReproduceTheirConfigurations()
        {
            string folder = SavedCoverageFiles();
            string first = Path.Combine(folder, "first.settings");
            string second = Path.Combine(folder, "second.settings");
            // //cs saves this configuration, including the //mc rule at 90 that the file fails,
            // into the first settings file.
            Process(new StringWriter(), Path.Combine(folder, "report-a.coverage.xml"), "//op", Path.Combine(folder, "one"), "//so", "Name",
                "//or", "SymbolModuleNamespaceClass:Xml", "//mc", "SymbolCoverage:90", "//cs", first);
            Process(new StringWriter(), Path.Combine(folder, "*.coverage.xml"), "//op", Path.Combine(folder, "two"), "//or", "MethodModule:Xml", "//cs", second);
            string expected = File.ReadAllText(Path.Combine(folder, "one", "SymbolModuleNamespaceClass.xml"));
            File.Delete(Path.Combine(folder, "one", "SymbolModuleNamespaceClass.xml"));

            // Switches after a //cr apply to the configuration it opens. //op three therefore
            // changes only the second configuration, while the first keeps its saved output path
            // "one".
            var settings = new ReportingSettings(new[] { "//cr", first, "//cr", second, "//op", Path.Combine(folder, "three") });
            var results = new ReportingProcessor(settings) { Output = new StringWriter() }.Process();

            // The codes come back in settings-file order, 3 for the failing rule and 0 for the
            // other, each paired with its settings file name.
            Assert.Equal(new[] { 3, 0 }, results.Select(r => r.Value1));
            Assert.Equal(new[] { first, second }, results.Select(r => r.Value2));
            Assert.Equal(expected, File.ReadAllText(Path.Combine(folder, "one", "SymbolModuleNamespaceClass.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "three", "MethodModule.xml")));

            // An unknown element in a settings file gives one warning message instead of an
            // exception.
            File.WriteAllText(second, File.ReadAllText(second).Replace("<OutputPath>", "<Colour>red</Colour><OutputPath>"));
            var warned = new ReportingSettings(new[] { "//cr", second });
            Assert.Contains("the setting 'Colour' is unknown", warned.Messages.Single());
        }
    }
}
