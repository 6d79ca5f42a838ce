namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// Which coverage figure a view or report grades its elements by.
    /// </summary>
    public enum ViewReportStyle
    {
        SequencePointCoverage,
        BranchPointCoverage,
        MethodCoverage
    }
}
