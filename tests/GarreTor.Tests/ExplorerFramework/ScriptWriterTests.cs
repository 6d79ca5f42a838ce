/*
 * Checks the text GarreTorScriptWriter produces from one fixed set of run settings: the command
 * line, three script kinds and the settings file. The expected strings show how relative paths are
 * handled. CreateCommandLineArguments with true roots the coverage XML and log file under the
 * working directory. The console batch file instead changes into that directory and keeps the
 * paths relative.
 */
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Framework.Scripting;
using GarreTor.Interfaces.Enumerations;
using Xunit;

namespace GarreTor.Tests.ExplorerFramework
{
    public class ScriptWriterTests
    {
        private static GarreTor3RunSettings Settings()
        {
            return new GarreTor3RunSettings
            {
                GarreTorExe = "/tools/garretor.exe",
                CommandLineExe = "/work/app/run tests.exe",
                CommandLineArgs = "--fast",
                WorkingDirectory = "/work/app",
                CoverageXml = "out/cov.xml",
                ExcludedAssemblies = new[] { "A", "B" },
                CoverageType = CoverageType.Symbol,
                LogLevel = LogLevel.Verbose,
                LogFile = "cov.log"
            };
        }

        [Fact]
        public void CommandLineHasASwitchPerSettingThenTheProgramAndItsArguments()
        {
            // Switch order: coverage XML, working directory, coverage type, //ssp All, log level,
            // log file, and excluded assemblies joined by semicolons. Then comes the program,
            // quoted because its path has a space, and its arguments last.
            Assert.Equal(
                "//x /work/app/out/cov.xml //w /work/app //ct Symbol //ssp All //ll Verbose //l /work/app/cov.log //ea A;B \"/work/app/run tests.exe\" --fast",
                GarreTorScriptWriter.CreateCommandLineArguments(Settings(), true));
        }

        /// <summary>
        /// Each row gives a fragment that must appear and one that must not. The TestDriven forms
        /// never name the program under test, and the batch files use \r\n line breaks. The console
        /// batch file has no %*, and the settings file holds XML elements rather than //x switches.
        /// </summary>
        [Theory]
        [InlineData(ScriptOutputType.TestDriven, "//x /work/app/out/cov.xml //w", "run tests")]
        [InlineData(ScriptOutputType.TestDrivenBatchFile, "@echo off\r\n/tools/garretor.exe //x /work/app/out/cov.xml", "run tests")]
        [InlineData(ScriptOutputType.Version3ConsoleBatchFile, "cd /d /work/app\r\n/tools/garretor.exe //x out/cov.xml //w /work/app //ct Symbol", "%*")]
        [InlineData(ScriptOutputType.NCExplorerSettingsFile, "<CoverageXml>out/cov.xml</CoverageXml>", "//x")]
        public void EachScriptKindIsWrittenFromTheSettings(ScriptOutputType type, string expected, string absent)
        {
            string script = type == ScriptOutputType.NCExplorerSettingsFile
                ? GarreTorScriptWriter.GetSettingsFileContent(Settings())
                : GarreTorScriptWriter.CreateScriptContent(Settings(), type);

            Assert.Contains(expected, script);
            Assert.DoesNotContain(absent, script);
        }
    }
}
