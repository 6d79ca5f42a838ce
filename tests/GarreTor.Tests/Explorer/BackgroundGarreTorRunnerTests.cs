/*
 * Runs BackgroundGarreTorRunner with a generated shell script in place of the coverage tool and
 * watches its events. The constructor wires the three events into fields. Output lines go into one
 * list under a lock, because the runner raises them off the test thread. The first standard-output
 * line completes _started, and the finish event completes _finished with the exit code. The tests
 * await these tasks through Waits.Within30s, and the scripts need sh and chmod on the machine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.Utilities;
using Xunit;

namespace GarreTor.Tests.Explorer
{
    /// <summary>
    /// The runner opens the output pipe named after this process, as the AdminBootstrapper tests
    /// do, so they share a collection.
    /// </summary>
    [Collection("Licence store")]
    public class BackgroundGarreTorRunnerTests
    {
        private readonly List<string> _output = new List<string>();
        private readonly TaskCompletionSource<bool> _started = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<int> _finished = new TaskCompletionSource<int>();
        private readonly BackgroundGarreTorRunner _runner = new BackgroundGarreTorRunner();
        private readonly GarreTor3RunSettings _settings = new GarreTor3RunSettings();

        public BackgroundGarreTorRunnerTests()
        {
            // TrySetResult is used because every output line calls this handler, and only the
            // first may complete the task.
            _runner.WriteStandardOut += line => { lock (_output) _output.Add("out " + line); _started.TrySetResult(true); };
            _runner.WriteStandardError += line => { lock (_output) _output.Add("err " + line); };
            _runner.GarreTorFinished += (settings, exitCode) => _finished.SetResult(exitCode);
        }

        /// <summary>
        /// The project's tool is a shell script; a missing tool fails the runner.
        /// </summary>
        private void UseTool(string script)
        {
            // Each call gets a new folder with the coverage XML beside the script. When script is
            // null no file is written, so the runner points at a tool that does not exist.
            _settings.GarreTorExe = Path.Combine(TestFiles.NewFolder(), "garretor.sh");
            _settings.CoverageXml = Path.Combine(Path.GetDirectoryName(_settings.GarreTorExe), "run coverage.xml");
            if (script != null)
            {
                File.WriteAllText(_settings.GarreTorExe, "#!/bin/sh\n" + script + "\n");
                // The script must be executable before the runner starts it, and WaitForExit makes
                // sure chmod has finished first.
                Process.Start("chmod", "+x \"" + _settings.GarreTorExe + "\"").WaitForExit();
            }
        }

        /// <summary>
        /// The first row's script prints its arguments to stderr, prints done to stdout and exits
        /// with 3. The null row has no tool, so the runner must report RunnerFailed.
        /// </summary>
        [Theory]
        [InlineData("echo \"$@\" >&2; echo done; exit 3", 3)]
        [InlineData(null, BackgroundGarreTorRunner.RunnerFailed)]
        public async Task TheToolRunsThroughAdminBootstrapperWithTheScriptWritersArguments(string script, int exitCode)
        {
            UseTool(script);
            Assert.True(_runner.ExecuteAsync(_settings));
            Assert.True(_runner.IsRunning);
            // A second ExecuteAsync while a run is still going must be refused.
            Assert.False(_runner.ExecuteAsync(_settings));

            Assert.Equal(exitCode, await Waits.Within30s(_finished.Task));
            Assert.False(_runner.IsRunning);
            if (script != null)
            {
                // The arguments printed to stderr must include the coverage XML path, and stdout
                // lines arrive with their newline still attached.
                Assert.Contains(_output, line => line.StartsWith("err ") && line.Contains(_settings.CoverageXml));
                Assert.Contains("out done" + Environment.NewLine, _output);
            }
        }

        [Fact]
        public async Task CancelStopsALongRun()
        {
            // exec replaces the shell with sleep, so cancelling stops the process that is actually
            // sleeping. Waiting for the started line makes sure the cancel comes only after the
            // tool is running.
            UseTool("echo started; exec sleep 40");
            Assert.True(_runner.ExecuteAsync(_settings));
            await Waits.Within30s(_started.Task);
            Assert.True(_runner.CancelExecution());
            // A sleep that ran to its end would exit with 0.
            int exitCode = await Waits.Within30s(_finished.Task);
            Assert.NotEqual(0, exitCode);
            Assert.NotEqual(BackgroundGarreTorRunner.RunnerFailed, exitCode);
            // Once the run has ended, there is nothing left to cancel.
            Assert.False(_runner.CancelExecution());
        }
    }
}
