/*
 * Sends IOutputWriter output to the System.Diagnostics trace listeners instead of the console.
 * Plain text goes through Trace.Write and Trace.WriteLine and errors through Trace.TraceError.
 * Exceptions are worded by ConsoleOutputWriter.ExceptionText, so both writers render them alike.
 */
using System;
using System.Diagnostics;
using GarreTor.Interfaces;

namespace GarreTor.Utilities.OutputWriters
{
    /// <summary>
    /// Writes lines and errors to the trace listeners.
    /// </summary>
    public class TraceOutputWriter : IOutputWriter
    {
        public void Write(string text)
        {
            Trace.Write(text);
        }

        public void WriteLine()
        {
            Trace.WriteLine(string.Empty);
        }

        public void WriteLine(string text)
        {
            Trace.WriteLine(text);
        }

        public void WriteLine(string format, params object[] args)
        {
            // Trace.WriteLine has no format-and-arguments overload, so the text is formatted
            // before it is written.
            Trace.WriteLine(string.Format(format, args));
        }

        public void WriteError(string text)
        {
            Trace.TraceError(text);
        }

        public void WriteErrorLine()
        {
            // Writes a plain empty line, not a TraceError entry.
            Trace.WriteLine(string.Empty);
        }

        public void WriteErrorLine(string format, params object[] args)
        {
            Trace.TraceError(format, args);
        }

        public void WriteException(Exception ex, bool showDetails)
        {
            Trace.TraceError(ConsoleOutputWriter.ExceptionText(ex, showDetails));
        }
    }
}
