namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// Which elements a view or report hides.
    /// </summary>
    public enum ViewFilterStyle
    {
        None,
        HideUnvisited,
        HideFullyCovered,
        HideThresholdCovered
    }
}
