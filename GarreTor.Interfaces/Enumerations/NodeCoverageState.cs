namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// How well an element is covered, judged against the view's satisfactory-coverage threshold.
    /// </summary>
    public enum NodeCoverageState
    {
        /// <summary>Nothing of it was visited, or it has nothing to visit.</summary>
        NotApplicable,
        /// <summary>Filtered out of the view.</summary>
        Excluded,
        /// <summary>Visited, but below the satisfactory threshold.</summary>
        Unacceptable,
        /// <summary>At or above the satisfactory threshold, but not complete.</summary>
        Partial,
        /// <summary>Fully covered.</summary>
        Complete
    }
}
