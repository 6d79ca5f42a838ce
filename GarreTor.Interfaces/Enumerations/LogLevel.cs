namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// How much a coverage run writes to its log file.
    /// </summary>
    public enum LogLevel
    {
        Off,
        Normal,
        Verbose
    }
}
