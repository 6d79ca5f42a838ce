using GarreTor.ConsoleMain;
using GarreTor.Framework.Configuration;
using Xunit;

namespace GarreTor.Tests.ConsoleMain
{
    public class ExitCodeInterpreterTests
    {
        /// <summary>
        /// The Has flags derive from the strings, so null and empty both count as absent.
        /// </summary>
        private class Config : ICoverageConfig
        {
            public string CommandLineExe { get; set; }
            public string CoverServiceName { get; set; }
            public bool IsServiceIIS { get; set; }
            public bool HasCommandLineExe => !string.IsNullOrEmpty(CommandLineExe);
            public bool HasCoverServiceName => !string.IsNullOrEmpty(CoverServiceName);
        }

        private static string Print(Config config, int exitCode)
        {
            var output = new RecordingOutputWriter();
            ExitCodeInterpreterFactory.GetInterpreter(config).InterpretAndPrintExitCode(exitCode, output);
            // Dropping \r and trailing newlines lets the expected texts use \n on every platform.
            return output.Out.ToString().Replace("\r", "").TrimEnd('\n');
        }

        [Fact]
        public void MSTestExplainsCodeOne()
        {
            var config = new Config { CommandLineExe = "/opt/vs/MSTest.exe" };
            // The explanation, misspelling included, must match exactly.
            Assert.Equal("MSTest.exe is returning exit code #1\nEither there was an invalid command line, or some tests failed, or MSTest encountered an unexprected exception.", Print(config, 1));
            Assert.Equal("MSTest.exe is returning exit code #0", Print(config, 0));
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(3, "\n3 tests failed. Check the NUnit test log for more details.")]
        [InlineData(-1, "\nNUnit encountered an invalid argument.")]
        [InlineData(-2, "\nNUnit wasn't able to find one of the test assemblies.")]
        [InlineData(-3, "\nNUnit wasn't able to find the specified fixture.")]
        [InlineData(-100, "\nNUnit encountered an unexpected error. Check the console output and the error log for more details.")]
        [InlineData(-7, "")]
        public void NUnitExplainsItsCodes(int exitCode, string explanation)
        {
            var config = new Config { CommandLineExe = "/opt/nunit/nunit-console-x86.exe" };
            Assert.Equal("nunit-console-x86.exe is returning exit code #" + exitCode + explanation, Print(config, exitCode));
        }

        [Theory]
        [InlineData("/opt/app/server.exe", "Web", false, "server.exe")]
        [InlineData(null, "Web", false, "Service 'Web'")]
        [InlineData(null, "Web", true, "The IIS Worker Process")]
        [InlineData(null, null, false, "Unable to determine what")]
        public void OtherProgramsGetOnlyTheCode(string exe, string service, bool iis, string subject)
        {
            var config = new Config { CommandLineExe = exe, CoverServiceName = service, IsServiceIIS = iis };
            Assert.Equal(subject + " is returning exit code #2", Print(config, 2));
        }

        [Fact]
        public void GarreTorPrintsItsOwnLine()
        {
            var output = new RecordingOutputWriter();
            ExitCodeInterpreterFactory.GetGarreTorInterpreter().InterpretAndPrintExitCode(5, output);
            Assert.Equal("GarreTor.Console is returning exit code #5", output.Out.ToString().TrimEnd());
        }
    }
}
