using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace GarreTor.Framework.Messaging
{
    /// <summary>
    /// The proxy's shutdown pipe, named from the proxy's own process id: when the viewer's
    /// <see cref="GarreTorProxyLogPipeClient"/> sends <see cref="ShutdownCommand"/>, the tool
    /// process is stopped.
    /// </summary>
    public class GarreTorProxyLogPipeServer
    {
        internal const string ShutdownCommand = "shutdown";

        private readonly int _toolProcessId;
        private readonly NamedPipeServerStream _pipe;
        private volatile bool _stopped;

        internal static string PipeName(int proxyProcessId)
        {
            return "GarreTorProxyLog_" + proxyProcessId;
        }

        public GarreTorProxyLogPipeServer(int ownProcessId, int toolProcessId)
        {
            _toolProcessId = toolProcessId;
            _pipe = new NamedPipeServerStream(PipeName(ownProcessId), PipeDirection.In);
        }

        /// <summary>
        /// Listens for commands, on a background thread when <paramref name="inBackground"/> is
        /// true, until <see cref="StopListening"/> is called.
        /// </summary>
        public void Listen(bool inBackground)
        {
            if (inBackground)
            {
                new Thread(ReceiveCommands) { IsBackground = true }.Start();
            }
            else
            {
                ReceiveCommands();
            }
        }

        public void StopListening()
        {
            _stopped = true;
            _pipe.Dispose();
        }

        private void ReceiveCommands()
        {
            try
            {
                while (!_stopped)
                {
                    _pipe.WaitForConnection();
                    string command = new StreamReader(_pipe).ReadLine();
                    if (command == ShutdownCommand)
                    {
                        Process.GetProcessById(_toolProcessId).Kill();
                    }
                    _pipe.Disconnect();
                }
            }
            catch (Exception)
            {
                // StopListening closed the pipe while it waited, or the tool had already exited.
            }
        }
    }
}
