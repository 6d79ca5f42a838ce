using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

using GarreTor.Framework;
using GarreTor.Framework.Messaging;

namespace AdminBootstrapper
{
    /// <summary>
    /// Runs the coverage tool as a child process, forwards its output to the viewer process and
    /// stops listening for shutdown once the tool has exited.
    /// </summary>
    class GarreTorProxyApp
    {
        int _nceProcID;
        int _charsToOutput;
        string _garretorPath;

        // args array is just a pass-through and contains all the other command line args
        // given to the garretor interface. It is passed to the garretor executable.
        string _garretorArgs;
        Process _garretorProc;
        GarreTorOutputClientPipe _forwardOutput;
        GarreTorProxyLogPipeServer _forwardShutdownCmd;

        public void SetupGarreTorExecution(string[] args)
        {
            // Three leading values are required: viewer process id, output character count, tool
            // path.
            if (args == null || args.Length < 3)
                throw new ArgumentOutOfRangeException("args", "expected at least three members in the array");

            _nceProcID = int.Parse(args[0]);
            _charsToOutput = int.Parse(args[1]);
            _garretorPath = args[2];
            // Each extra argument is wrapped in quotes so values with spaces stay one argument;
            // with exactly three args _garretorArgs stays null.
            if (args.Length > 3)
            {
                var sb = new StringBuilder();
                for (var i = 3; i < args.Length; i++)
                    sb.Append(" \"" + args[i] + "\"");

                _garretorArgs = sb.ToString();
            }

            Trace.WriteLine(_garretorPath);
            Trace.WriteLine(_garretorArgs);
        }

        public void ExecuteGarreTor()
        {
            // launch the garretor executable
            var garretorStartInfo = new ProcessStartInfo(_garretorPath, _garretorArgs);
            // Output can only be redirected when the shell is not used.
            garretorStartInfo.UseShellExecute = false;
            garretorStartInfo.CreateNoWindow = true;
            garretorStartInfo.RedirectStandardError = true;
            garretorStartInfo.RedirectStandardOutput = true;

            // The output pipe is created before the tool starts so no early output is missed.
            _forwardOutput = new GarreTorOutputClientPipe(_nceProcID, _charsToOutput);

            _garretorProc = Process.Start(garretorStartInfo);

            Trace.WriteLine("garretor process started");
                        
            // start capturing for the output
            _forwardOutput.CaptureOutput(_garretorProc);

            // start to listen for a shutdown command
            _forwardShutdownCmd = new GarreTorProxyLogPipeServer(Process.GetCurrentProcess().Id, _garretorProc.Id);
            // Listening starts only after the child exists, because the server needs the child's
            // process id.
            _forwardShutdownCmd.Listen(true);
        }

        public int WaitForExit()
        {
            // Returns 0 when ExecuteGarreTor never started a process.
            if (_garretorProc == null)
                return 0;

            // wait for the garretor process to exit
            _garretorProc.WaitForExit();

            Trace.WriteLine("garretor finished");
            
            // stop listening for a shutdown command
            if (_forwardShutdownCmd != null)
                _forwardShutdownCmd.StopListening();

            // tell GarreTorExplorer that garretor is done and what the
            // returned exit code is.
            _forwardOutput.SendExitCode(_garretorProc.ExitCode);

            // The same exit code is sent to the viewer and returned as this process's exit code.
            return _garretorProc.ExitCode;    
        }
    }
}
