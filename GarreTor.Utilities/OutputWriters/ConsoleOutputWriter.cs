using System;
using GarreTor.Interfaces;

namespace GarreTor.Utilities.OutputWriters
{
    /// <summary>
    /// Writes normal lines to the console's output and errors to its error stream.
    /// </summary>
    public class ConsoleOutputWriter : IOutputWriter
    {
        public void Write(string text)
        {
            Console.Out.Write(text);
        }

        public void WriteLine()
        {
            Console.Out.WriteLine();
        }

        public void WriteLine(string text)
        {
            Console.Out.WriteLine(text);
        }

        public void WriteLine(string format, params object[] args)
        {
            Console.Out.WriteLine(format, args);
        }

        public void WriteError(string text)
        {
            Console.Error.Write(text);
        }

        public void WriteErrorLine()
        {
            Console.Error.WriteLine();
        }

        public void WriteErrorLine(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        public void WriteException(Exception ex, bool showDetails)
        {
            Console.Error.WriteLine(ExceptionText(ex, showDetails));
        }

        /// <summary>
        /// The message of an exception and, with details, its type, stack and inner exceptions.
        /// </summary>
        public static string ExceptionText(Exception ex, bool showDetails)
        {
            return showDetails ? ex.ToString() : ex.Message;
        }
    }
}
