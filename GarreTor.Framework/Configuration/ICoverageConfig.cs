namespace GarreTor.Framework.Configuration
{
    /// <summary>
    /// What a coverage run covers: a command line's executable, a service by its name, or IIS.
    /// </summary>
    public interface ICoverageConfig
    {
        bool HasCommandLineExe { get; }
        string CommandLineExe { get; }
        bool HasCoverServiceName { get; }
        string CoverServiceName { get; }
        bool IsServiceIIS { get; }
    }
}
