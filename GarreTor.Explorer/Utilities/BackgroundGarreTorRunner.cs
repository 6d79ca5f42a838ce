using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using GarreTor.Explorer.Framework.Scripting;
using GarreTor.Framework.Messaging;
using GarreTor.Interfaces.Model;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Runs the project's coverage tool on a BackgroundWorker through AdminBootstrapper, which
    /// sends the tool's output lines and exit code back over this process's output pipe.
    /// GarreTorFinished is raised on the thread that started the run; the output events come from
    /// the worker thread.
    /// </summary>
    public class BackgroundGarreTorRunner
    {
        /// <summary>
        /// The exit code GarreTorFinished gets when the runner itself failed.
        /// </summary>
        public const int RunnerFailed = 20000;

        private const string BootstrapperFile = "AdminBootstrapper.exe";

        private readonly int _viewerId = Process.GetCurrentProcess().Id;
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private int _proxyId;
        private ICoverageModelRunSettings _settings;

        public event Action<ICoverageModelRunSettings, int> GarreTorFinished;
        public event Action<string> WriteStandardOut;
        public event Action<string> WriteStandardError;
        public event Action<string> MessageFromRunner;
        public event Action<string> ErrorHappenedInRunner;

        public BackgroundGarreTorRunner()
        {
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Starts a run; false when one is already going.
        /// </summary>
        public bool ExecuteAsync(ICoverageModelRunSettings settings)
        {
            if (IsRunning)
                return false;

            IsRunning = true;
            _settings = settings;
            _proxyId = 0;
            bgWorker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Asks the proxy to stop the tool; the run then ends with the tool's exit code.
        /// </summary>
        public bool CancelExecution()
        {
            if (!IsRunning || _proxyId <= 0)
                return false;
            try
            {
                new GarreTorProxyLogPipeClient(_proxyId).SendShutdown();
                return true;
            }
            catch (Exception ex)
            {
                Raise(ErrorHappenedInRunner, "Unable to stop GarreTor: " + ex.Message);
                return false;
            }
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The pipe is opened before the proxy starts, since the proxy connects at once.
                using (var output = new GarreTorOutputServerPipe(_viewerId))
                {
                    output.WriteStandardOut += line => Raise(WriteStandardOut, line + Environment.NewLine);
                    output.WriteStandardError += line => Raise(WriteStandardError, line + Environment.NewLine);
                    _proxyId = StartProxy();
                    e.Result = output.ReceiveOutput();
                }
            }
            catch (Exception ex)
            {
                Raise(ErrorHappenedInRunner, "Error while running GarreTor: " + ex.Message);
                e.Result = RunnerFailed;
            }
        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsRunning = false;
            if (GarreTorFinished != null) GarreTorFinished(_settings, (int)e.Result);
        }

        /// <summary>
        /// Starts AdminBootstrapper beside the program and returns the proxy's process id. Windows
        /// asks for administrator rights: elevate_garretor starts the proxy and exits with its id.
        /// Elsewhere mimic_garretor is the proxy itself.
        /// </summary>
        private int StartProxy()
        {
            // Rooted paths: the tool writes the coverage file where the Explorer then loads it from.
            string arguments = GarreTorScriptWriter.CreateCommandLineArguments(_settings, true);
            bool elevate = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BootstrapperFile),
                string.Format("{0} {1} 0 \"{2}\" {3}", elevate ? "elevate_garretor" : "mimic_garretor", _viewerId, _settings.GarreTorExe, arguments));
            Raise(MessageFromRunner, "Running \"" + _settings.GarreTorExe + "\" " + arguments);

            if (!elevate)
            {
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using (var proxy = Process.Start(startInfo))
                    return proxy.Id;
            }

            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            using (var bootstrapper = Process.Start(startInfo))
            {
                bootstrapper.WaitForExit();
                // AdminBootstrapper's own errors are negative.
                if (bootstrapper.ExitCode <= 0)
                    throw new InvalidOperationException("AdminBootstrapper failed with code " + bootstrapper.ExitCode);
                return bootstrapper.ExitCode;
            }
        }

        private static void Raise(Action<string> handler, string message)
        {
            if (handler != null) handler(message);
        }
    }
}
