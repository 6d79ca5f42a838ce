using System;

namespace GarreTor.Interfaces
{
    /// <summary>
    /// Where a program's console text goes: normal lines, error lines and exceptions.
    /// </summary>
    public interface IOutputWriter
    {
        void Write(string text);
        void WriteLine();
        void WriteLine(string text);
        void WriteLine(string format, params object[] args);
        void WriteError(string text);
        void WriteErrorLine();
        void WriteErrorLine(string format, params object[] args);
        void WriteException(Exception ex, bool showDetails);
    }
}
