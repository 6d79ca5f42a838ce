namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// How a coverage file is written: plain XML, or the same XML gzip-compressed.
    /// </summary>
    public enum GarreTorCoverageFileFormat
    {
        Xml,
        Compressed
    }
}
