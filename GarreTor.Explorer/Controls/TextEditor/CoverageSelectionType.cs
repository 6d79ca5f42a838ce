namespace GarreTor.Explorer.Controls.TextEditor
{
    /// <summary>
    /// The kinds of coverage span a source view marks; Unvisited is the default.
    /// </summary>
    public enum CoverageSelectionType
    {
        Unvisited,
        Visited,
        Custom,
        Selected
    }
}
