/*
 * Tests the trend conversion tool, which reads the XML trend files named by //it and writes them
 * into an SQLite trend database named by //ot. Process sets Program's static _output and _settings
 * before each run, so these tests share static state; the "Console" collection stops xUnit running
 * them in parallel with others in that collection. A first conversion creates the database and its
 * folder; converting again appends and keeps the previous file as a .bak copy. Bad or missing
 * inputs return code 2 and leave the destination unchanged.
 */
using System;
using System.IO;
using System.Linq;
using GarreTor.Framework.Models.Trends;
using GarreTor.UpConvert;
using Xunit;

namespace GarreTor.Tests.UpConvert
{
    [Collection("Console")]
    public class UpConvertTests
    {
        private static int Process(RecordingOutputWriter output, params string[] args)
        {
            Program._output = output;
            Program._settings = new ConvertSettings(args);
            return new Program().Process();
        }

        [Fact]
        public void MainStopsAtTheLicenceGate()
        {
            var main = typeof(ConvertSettings).Assembly.EntryPoint;
            string output = Path.Combine(TestFiles.NewFolder(), "out.trends");
            var console = new StringWriter();
            Console.SetOut(console);
            try
            {
                // Without a licence, the entry point returns 1 after its banner and the licence
                // message, and writes no output file.
                int code = (int)main.Invoke(null, new object[] { new[] { "//it", TestFiles.Data("build1.trends"), "//ot", output } });
                Assert.Equal(1, code);
            }
            finally
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
            Assert.Contains("Data Conversion for GarreTor", console.ToString());
            Assert.Contains("license key", console.ToString());
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ConvertsXmlTrendsIntoANewDatabaseAndAppendsToIt()
        {
            string folder = TestFiles.NewFolder();
            string output = Path.Combine(folder, "sub", "out.trends");

            // The output folder "sub" does not exist yet, and no .bak is made because there was no
            // earlier file.
            Assert.Equal(0, Process(new RecordingOutputWriter(), "//it", TestFiles.Data("build1.trends"), "//it", TestFiles.Data("build2.trends"), "//ot", output));
            Assert.True(TrendCoverageDataSqLite.IsValidFile(output));
            Assert.False(File.Exists(output + ".bak"));

            // Appending to an existing database first copies it to .bak. That copy still holds the
            // two earlier builds, as checked below.
            Assert.Equal(0, Process(new RecordingOutputWriter(), "//it", TestFiles.Data("build1.trends"), "//ot", output));
            Assert.True(File.Exists(output + ".bak"));

            using (var data = TrendCoverageData.Load(output))
            {
                Assert.IsType<TrendCoverageDataSqLite>(data);
                // Builds are stored in input order, and later conversions are added after them, so
                // build-1 appears twice.
                Assert.Equal(new[] { "build-1", "build-2", "build-1" }, data.Builds.Select(b => b.BuildId));
                Assert.True(data.Builds[1].TestsFailed);
                var parser = data.Builds[0].Items.Single(i => i.Name == "Sample.Core.Parser");
                Assert.Equal(TrendLevel.Class, parser.Level);
                // Parser keeps exactly the two metric values its input held, including 75.5 for
                // symbol coverage.
                Assert.Equal(75.5, parser.Values[TrendCoverageMetric.SymbolCoverage]);
                Assert.Equal(2, parser.Values.Count);
            }
            using (var backup = TrendCoverageData.Load(output + ".bak"))
            {
                Assert.Equal(2, backup.Builds.Count);
            }
        }

        [Fact]
        public void RefusesAnXmlDestinationAndMissingInputs()
        {
            string folder = TestFiles.NewFolder();
            string xmlDestination = Path.Combine(folder, "old.trends");
            File.Copy(TestFiles.Data("build2.trends"), xmlDestination);
            // An XML trend file is refused as a destination with code 2, and its content stays the
            // same.
            Assert.Equal(2, Process(new RecordingOutputWriter(), "//it", TestFiles.Data("build1.trends"), "//ot", xmlDestination));
            Assert.Equal(File.ReadAllText(TestFiles.Data("build2.trends")), File.ReadAllText(xmlDestination));

            var output = new RecordingOutputWriter();
            string missing = Path.Combine(folder, "missing.trends");
            Assert.Equal(2, Process(output, "//it", missing, "//ot", Path.Combine(folder, "out.trends")));
            Assert.Contains("The Input trends file '" + missing + "' does not exist.", output.Error.ToString());
            Assert.False(File.Exists(Path.Combine(folder, "out.trends")));

            output = new RecordingOutputWriter();
            // With no arguments, both missing-input messages are reported together in one run.
            Assert.Equal(2, Process(output));
            Assert.Contains("No Input files were provided.", output.Error.ToString());
            Assert.Contains("No output file were provided.", output.Error.ToString());
        }

        [Theory]
        [InlineData("//xx")]
        [InlineData("bare.trends")]
        [InlineData("//it", "//ot", "out.trends")]
        [InlineData("//ot", "a.trends", "//ot", "b.trends")]
        [InlineData("//ot", "out.trends", "//it")]
        public void RefusesBadArguments(params string[] args)
        {
            Assert.ThrowsAny<Exception>(() => new ConvertSettings(args));
        }
    }
}
