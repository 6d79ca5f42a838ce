namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The kinds of XML file the Explorer opens: a project file or a coverage file.
    /// </summary>
    public enum GarreTorDocumentType
    {
        Unknown,
        GarreTorPersistenceFile,
        GarreTorCoverageFile
    }
}
