using System;
using System.IO;
using System.IO.Pipes;

namespace GarreTor.Framework.Messaging
{
    /// <summary>
    /// The viewer's end of the output pipe: receives what a proxy's
    /// <see cref="GarreTorOutputClientPipe"/> sends for a coverage run.
    /// </summary>
    public class GarreTorOutputServerPipe : IDisposable
    {
        private readonly NamedPipeServerStream _pipe;

        public event Action<string> WriteStandardOut;
        public event Action<string> WriteStandardError;

        /// <summary>
        /// Opens the pipe named from this viewer's process id, before the proxy is started.
        /// </summary>
        public GarreTorOutputServerPipe(int viewerProcessId)
        {
            _pipe = new NamedPipeServerStream(GarreTorOutputClientPipe.PipeName(viewerProcessId), PipeDirection.In);
        }

        /// <summary>
        /// Waits for the proxy, raises an event for each output line and returns the tool's exit
        /// code. Throws <see cref="EndOfStreamException"/> when the proxy goes without sending it.
        /// </summary>
        public int ReceiveOutput()
        {
            _pipe.WaitForConnection();
            using (var reader = new StreamReader(_pipe))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string text = line.Substring(2);
                    switch (line[0])
                    {
                        case GarreTorOutputClientPipe.StandardOut:
                            WriteStandardOut?.Invoke(text);
                            break;
                        case GarreTorOutputClientPipe.StandardError:
                            WriteStandardError?.Invoke(text);
                            break;
                        case GarreTorOutputClientPipe.ExitCode:
                            return int.Parse(text);
                    }
                }
            }
            throw new EndOfStreamException("The GarreTor proxy closed the output pipe without an exit code.");
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
