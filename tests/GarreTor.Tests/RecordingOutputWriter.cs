/*
 * Implements IOutputWriter by appending to two StringBuilders. Write and WriteLine calls go to
 * Out, while error calls and exceptions go to Error, so a test can check each stream on its own.
 * The format overloads use string.Format, and WriteException writes the exception's ToString
 * whatever showDetails says.
 */
using System;
using System.Text;
using GarreTor.Interfaces;

namespace GarreTor.Tests
{
    /// <summary>
    /// Keeps what a program writes, normal lines and error lines apart.
    /// </summary>
    public class RecordingOutputWriter : IOutputWriter
    {
        public readonly StringBuilder Out = new StringBuilder();
        public readonly StringBuilder Error = new StringBuilder();

        public void Write(string text) { Out.Append(text); }
        public void WriteLine() { Out.AppendLine(); }
        public void WriteLine(string text) { Out.AppendLine(text); }
        public void WriteLine(string format, params object[] args) { Out.AppendLine(string.Format(format, args)); }
        public void WriteError(string text) { Error.Append(text); }
        public void WriteErrorLine() { Error.AppendLine(); }
        public void WriteErrorLine(string format, params object[] args) { Error.AppendLine(string.Format(format, args)); }
        public void WriteException(Exception ex, bool showDetails) { Error.AppendLine(ex.ToString()); }
    }
}
