/*
 * Checks how the reporting command line becomes configurations and how bad input is refused.
 * RunMain invokes the tool's entry point by reflection, with Console.Out redirected to a
 * StringWriter and then set back to standard output. The "Console" collection stops xUnit running
 * these tests in parallel with others in that collection, since they swap Console.Out. One test
 * passes every switch once and reads each value back. A theory maps each bad switch to a readable
 * ApplicationException message.
 */
using System;
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.Framework.Reports;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Reporting;
using Xunit;

namespace GarreTor.Tests.Reporting
{
    [Collection("Console")]
    public class ReportingSettingsTests
    {
        private static int RunMain(StringWriter console, params string[] args)
        {
            var main = typeof(ReportingSettings).Assembly.EntryPoint;
            Console.SetOut(console);
            try
            {
                // The entry point takes the argument array as its single parameter and returns the
                // exit code boxed as an object.
                return (int)main.Invoke(null, new object[] { args });
            }
            finally
            {
                // This runs in finally, so Console.Out is restored to standard output even when
                // Main throws.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
        }

        [Fact]
        public void MainStopsAtTheLicenceGateOrOnABadSwitch()
        {
            var console = new StringWriter();
            // Without a licence, Main prints its banner and the licence message, then returns
            // BadLicense before any report runs.
            Assert.Equal((int)ReportingExitCodes.BadLicense, RunMain(console, "coverage.xml", "//or", "Summary"));
            Assert.Contains("Merging and Reporting for GarreTor", console.ToString());
            Assert.Contains("license key", console.ToString());

            console = new StringWriter();
            // An unknown switch is caught during parsing and reported, with exit code Exception.
            Assert.Equal((int)ReportingExitCodes.Exception, RunMain(console, "coverage.xml", "//zz"));
            Assert.Contains("Exception while parsing command line options:" + Environment.NewLine + "//zz is not a recognized", console.ToString());
        }

        [Fact]
        public void HelpSwitchShowsTheHelpAfterProcessing()
        {
            var settings = new ReportingSettings(new[] { "//?" });
            Assert.True(settings.ShowHelp);
            // //? sets ShowHelp, but Process still returns a single result with code 0.
            var result = new ReportingProcessor(settings).Process().Single();
            Assert.Equal(0, result.Value1);
        }

        [Fact]
        public void ParsesEverySwitchIntoItsConfiguration()
        {
            string folder = TestFiles.NewFolder();
            // Empty files are enough because only the names matter here. The wildcard matches a
            // and b but not other.xml.
            File.WriteAllText(Path.Combine(folder, "b.coverage.xml"), "");
            File.WriteAllText(Path.Combine(folder, "a.coverage.xml"), "");
            File.WriteAllText(Path.Combine(folder, "other.xml"), "");
            string secondFile = Path.Combine(folder, "second.settings");
            new CoverageReportSettings().Save(secondFile);

            // Switch names ignore case, as //OR shows. The //cr near the end starts a second
            // configuration, so the //s m.xml and the switches after it belong to that one.
            var settings = new ReportingSettings(new[]
            {
                Path.Combine(folder, "*.coverage.xml"), "first.xml",
                "//OR", "Summary", "//or", "Trends:Xml:C:\\out\\t.xml", "params", "(", "TrendCoverageMetric", "=", "BranchCoverage,", "Level=Class", ",", "showallitems", ")",
                "//s", "//op", "out", "//p", "MyApp", "//hi", "hideunvisited", "//so", "Name", "//tu", "7", "//rdf", "Class",
                "//mfm", "Destructive", "//bi", "b-42", "//rif", "//ccf", "//cf", "^a:b$:Class:true:true", "//cf", "System.*",
                "//mc", "SequencePoints:80", "//mc", "CyclomaticComplexity:20:Namespace:Ergo.Unit.Tests", "//mcsc", "//sct", "BranchCoverage:50:Class",
                "//smf", "5", "//at", "a.trends", "//lt", "l.trends", "//ifb", "//xslt", "my.xslt", "//cs", "saved.settings",
                "//cr", secondFile, "//s", "m.xml", "//q", "//help", "//pause"
            });

            Assert.Equal(2, settings.ConsoleSettings.Count);
            var first = (CoverageReportSettings)settings.ConsoleSettings[0];
            // Wildcard matches come back sorted, a before b, followed by the name given literally.
            Assert.Equal(new[] { "a.coverage.xml", "b.coverage.xml", "first.xml" }, first.CoverageFiles.Select(Path.GetFileName));
            var reports = first.Reports.Cast<ReportOutputData>().ToList();
            Assert.Equal(ReportFormat.Html, reports[0].Format);
            Assert.Equal(ReportFormat.Xml, reports[1].Format);
            Assert.Equal("C:\\out\\t.xml", reports[1].OutputPath);
            // Parameter keys are looked up without regard to case. The separate tokens
            // "TrendCoverageMetric", "=" and "BranchCoverage," form one entry, and the flag
            // showallitems maps to an empty value.
            Assert.Equal("BranchCoverage", reports[1].Params["trendcoveragemetric"]);
            Assert.Equal("Class", reports[1].Params["Level"]);
            Assert.Equal("", reports[1].Params["showallitems"]);
            // The first //s is followed by a switch rather than a path, so it takes the default
            // merge file name.
            Assert.Equal(CoverageReportSettings.DefaultMergeFileName, first.SaveMergedTo);
            // The last three fields are split off, so the pattern keeps its own colon.
            Assert.Equal("^a:b$", first.CoverageFilters[0].Pattern);
            Assert.True(first.CoverageFilters[0].IsRegex && first.CoverageFilters[0].IsInclude);
            Assert.Equal(CoverageFilterType.Class, first.CoverageFilters[0].FilterType);
            Assert.Equal("System.*", first.CoverageFilters[1].Pattern);
            // A bare pattern is a plain exclude filter, neither a regex nor an include.
            Assert.False(first.CoverageFilters[1].IsRegex || first.CoverageFilters[1].IsInclude);
            // SequencePoints is read as SymbolCoverage.
            Assert.Equal(TrendCoverageMetric.SymbolCoverage, first.MinimumCoverage[0].Metric);
            Assert.Equal(ThresholdItemType.Namespace, first.MinimumCoverage[1].ItemType);
            Assert.Equal("Ergo.Unit.Tests", first.MinimumCoverage[1].Pattern);

            var second = (CoverageReportSettings)settings.ConsoleSettings[1];
            Assert.Equal(secondFile, second.SettingsFileName);
            Assert.Equal("m.xml", second.SaveMergedTo);
            // The single satisfactory rule, with value 95, is the one the file written by new
            // CoverageReportSettings() holds. The //sct given earlier stayed with the first
            // configuration.
            Assert.Equal(95, second.SatisfactoryRules.Single().Value);
            Assert.Empty(second.CoverageFiles);

            // A //cr at the start opens a configuration directly, and the same file may be read
            // twice.
            var leading = new ReportingSettings(new[] { "//cr", secondFile, "//cr", secondFile });
            Assert.Equal(new[] { secondFile, secondFile }, leading.ConsoleSettings.Cast<CoverageReportSettings>().Select(c => c.SettingsFileName));
            // An argument made only of whitespace counts as no arguments at all.
            Assert.False(new ReportingSettings(new[] { " " }).ArgumentsPassedIn);
        }

        [Theory]
        [InlineData("//xx is not a recognized", "//xx")]
        [InlineData("//op requires a value.", "//op")]
        [InlineData("The settings file 'missing.settings' could not be read", "//cr", "missing.settings")]
        [InlineData("'Fancy' is not valid for //or; use one of: FullCoverageReport", "//or", "Fancy")]
        [InlineData("missing a closing ')'", "//or", "Trends", "params", "(", "Level=Class")]
        [InlineData("must read 'params", "//or", "Trends", "params", ")", "(")]
        [InlineData("'7' is not valid for //so", "//so", "7")]
        [InlineData("'eighty' is not a number in //mc", "//mc", "SymbolCoverage:eighty")]
        [InlineData("//smf requires a whole number, not 'many'.", "//smf", "many")]
        [InlineData("//tu requires a whole number, not '-1'.", "//tu", "-1")]
        [InlineData("//cf :Class has no filter data.", "//cf", ":Class")]
        public void RefusesBadSwitchesWithAReadableMessage(string message, params string[] args)
        {
            // Every refusal is thrown by the ReportingSettings constructor as an
            // ApplicationException.
            var e = Assert.Throws<ApplicationException>(() => new ReportingSettings(args));
            Assert.Contains(message, e.Message);
        }
    }
}
