namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// How the filters of coverage files are handled when they are merged.
    /// </summary>
    public enum MergeFilterMode
    {
        /// <summary>Keep the first file's filters and purge excluded nodes from the other files.</summary>
        Default,
        KeepSourceFilters = Default,
        /// <summary>Remove all excluded items from all files and remove all filters.</summary>
        Destructive,
        /// <summary>Keep all of the nodes and append all of the filters to the first file.</summary>
        AppendFilters,
        /// <summary>Keep all of the nodes and the union of all the files' filters.</summary>
        UnionAll
    }
}
