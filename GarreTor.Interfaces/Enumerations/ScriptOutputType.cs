namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The texts the Generate window writes from a project's run settings; the names are the
    /// Tags of its list.
    /// </summary>
    public enum ScriptOutputType
    {
        NCCommandLine,
        NCExplorerSettingsFile,
        TestDriven,
        TestDrivenBatchFile,
        Version2ConsoleBatchFile,
        Version3ConsoleBatchFile
    }
}
