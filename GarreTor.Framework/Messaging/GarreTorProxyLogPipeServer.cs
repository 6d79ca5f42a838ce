using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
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
        internal const int ConnectTimeout = 5000;

        private readonly int _toolProcessId;
        private readonly string _name;
        private readonly NamedPipeServerStream _pipe;
        private readonly object _lock = new object();
        private volatile bool _stopped;
        private bool _listening;
        private bool _closed;

        internal static string PipeName(int proxyProcessId)
        {
            return "GarreTorProxyLog_" + proxyProcessId;
        }

        public GarreTorProxyLogPipeServer(int ownProcessId, int toolProcessId)
        {
            _toolProcessId = toolProcessId;
            _name = PipeName(ownProcessId);
            _pipe = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new NamedPipeServerStream(_name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CurrentUserMayWrite())
                : new NamedPipeServerStream(_name, PipeDirection.In);
        }

        /// <summary>
        /// On Windows the proxy runs elevated, and a pipe with default security lets the viewer,
        /// run by the same user but not elevated, only read it.
        /// </summary>
        private static PipeSecurity CurrentUserMayWrite()
        {
            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            return security;
        }

        /// <summary>
        /// Listens for commands, on a background thread when <paramref name="inBackground"/> is
        /// true, until <see cref="StopListening"/> is called.
        /// </summary>
        public void Listen(bool inBackground)
        {
            lock (_lock)
            {
                _listening = true;
            }
            if (inBackground)
            {
                new Thread(ReceiveCommands) { IsBackground = true }.Start();
            }
            else
            {
                ReceiveCommands();
            }
        }

        /// <summary>
        /// Only the listening thread closes the pipe, once it no longer waits on it (closing it under
        /// the wait can abort Mono): a connection of our own ends the wait, and this returns when the
        /// pipe is closed.
        /// </summary>
        public void StopListening()
        {
            lock (_lock)
            {
                _stopped = true;
                if (!_listening)
                {
                    _pipe.Dispose();
                }
                else if (!_closed)
                {
                    using (var wake = new NamedPipeClientStream(".", _name, PipeDirection.Out))
                    {
                        wake.Connect(ConnectTimeout);
                    }
                    while (!_closed)
                    {
                        Monitor.Wait(_lock);
                    }
                }
            }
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
                // The tool had already exited.
            }
            finally
            {
                lock (_lock)
                {
                    _closed = true;
                    _pipe.Dispose();
                    Monitor.PulseAll(_lock);
                }
            }
        }
    }
}
