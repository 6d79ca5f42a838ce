namespace GarreTor.Interfaces
{
    /// <summary>
    /// Prints an exit code and what it means for the program that returned it.
    /// </summary>
    public interface IExitCodeInterpreter
    {
        void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer);
    }
}
