using System;
using System.IO;
using System.IO.Pipes;

namespace GarreTor.Framework.Messaging
{
    /// <summary>
    /// The viewer's end of a proxy's shutdown pipe: asks the proxy to stop its tool.
    /// </summary>
    public class GarreTorProxyLogPipeClient
    {
        private readonly int _proxyProcessId;

        /// <param name="proxyProcessId">The proxy's process id, as elevate_garretor returns it.</param>
        public GarreTorProxyLogPipeClient(int proxyProcessId)
        {
            _proxyProcessId = proxyProcessId;
        }

        public void SendShutdown()
        {
            using (var pipe = new NamedPipeClientStream(".", GarreTorProxyLogPipeServer.PipeName(_proxyProcessId), PipeDirection.Out))
            {
                pipe.Connect(GarreTorProxyLogPipeServer.ConnectTimeout);
                using (var writer = new StreamWriter(pipe))
                {
                    writer.WriteLine(GarreTorProxyLogPipeServer.ShutdownCommand);
                }
            }
        }
    }
}
