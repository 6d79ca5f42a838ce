namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// Whether the source file of a coverage document can be shown as it was covered.
    /// </summary>
    public enum SourceFileState
    {
        Available,
        NotFound,
        Outofdate,
        FormatUnknown
    }
}
