using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace GarreTor.Framework.Messaging
{
    /// <summary>
    /// The proxy's end of the output pipe: sends the tool's standard output and error lines, and
    /// at the end its exit code, to the viewer's <see cref="GarreTorOutputServerPipe"/>. Each
    /// message is one line: a tag (<see cref="StandardOut"/>, <see cref="StandardError"/> or
    /// <see cref="ExitCode"/>), a space and the text.
    /// </summary>
    public class GarreTorOutputClientPipe
    {
        internal const char StandardOut = 'O';
        internal const char StandardError = 'E';
        internal const char ExitCode = 'X';
        private const int ConnectTimeout = 10000;

        private readonly int _charsToOutput;
        private readonly StreamWriter _writer;

        /// <summary>
        /// The pipe's name, made from the viewer's process id.
        /// </summary>
        internal static string PipeName(int viewerProcessId)
        {
            return "GarreTorOutput_" + viewerProcessId;
        }

        /// <summary>
        /// Connects to the viewer. Lines longer than <paramref name="charsToOutput"/> characters
        /// are sent in pieces of that length (0 or less sends whole lines).
        /// </summary>
        public GarreTorOutputClientPipe(int viewerProcessId, int charsToOutput)
        {
            _charsToOutput = charsToOutput;
            var pipe = new NamedPipeClientStream(".", PipeName(viewerProcessId), PipeDirection.Out);
            pipe.Connect(ConnectTimeout);
            _writer = new StreamWriter(pipe) { AutoFlush = true };
        }

        /// <summary>
        /// Forwards the redirected standard output and error of <paramref name="process"/>.
        /// </summary>
        public void CaptureOutput(Process process)
        {
            process.OutputDataReceived += (sender, e) => SendLine(StandardOut, e.Data);
            process.ErrorDataReceived += (sender, e) => SendLine(StandardError, e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Sends the tool's exit code, the last message, and closes the pipe.
        /// </summary>
        public void SendExitCode(int exitCode)
        {
            Send(ExitCode, exitCode.ToString());
            _writer.Dispose();
        }

        private void SendLine(char tag, string line)
        {
            // A null line marks the end of the stream.
            if (line == null)
            {
                return;
            }
            if (_charsToOutput <= 0 || line.Length <= _charsToOutput)
            {
                Send(tag, line);
                return;
            }
            for (var i = 0; i < line.Length; i += _charsToOutput)
            {
                Send(tag, line.Substring(i, Math.Min(_charsToOutput, line.Length - i)));
            }
        }

        private void Send(char tag, string text)
        {
            lock (_writer)
            {
                _writer.WriteLine(tag + " " + text);
            }
        }
    }
}
