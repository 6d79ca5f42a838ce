namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The kind of an element of a coverage view.
    /// </summary>
    public enum CoverageViewElementType
    {
        None,
        All,
        View,
        Assembly,
        Module,
        Namespace,
        Class,
        Property,
        Event,
        Method,
        InstrumentedPoint,
        Path,
        File
    }
}
