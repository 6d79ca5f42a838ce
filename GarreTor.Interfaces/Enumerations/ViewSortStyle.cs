namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// How a view or report orders its elements.
    /// </summary>
    public enum ViewSortStyle
    {
        None,
        Name,
        ClassLine,
        CoveragePercentageAscending,
        CoveragePercentageDescending,
        UnvisitedSequencePointsAscending,
        UnvisitedSequencePointsDescending,
        VisitCountAscending,
        VisitCountDescending,
        FunctionCoverageAscending,
        FunctionCoverageDescending
    }
}
