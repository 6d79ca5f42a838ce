namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The kind of element a coverage view filter matches.
    /// </summary>
    public enum CoverageFilterType
    {
        None,
        Assembly,
        Namespace,
        Class,
        Method,
        Document,
        IncludeFile,
        IncludeTS
    }
}
