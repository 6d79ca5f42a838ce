/*
 * Numbers the licence features from zero in order, except that three names share one value, so a
 * check made by any of those names matches the same feature.
 */
namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The features a licence edition may include.
    /// </summary>
    public enum GarreTorFeature
    {
        FullCoverageReport,
        UncoveredCodeSections,
        SummaryCoverage,
        MergeMultipleCoverageFiles,
        /// <summary>
        /// Merging and MergeFeatureResults reuse the value 3 of MergeMultipleCoverageFiles, so
        /// Trends takes 4, and Enum.ToString on 3 may give any of the three names.
        /// </summary>
        Merging = MergeMultipleCoverageFiles,
        MergeFeatureResults = MergeMultipleCoverageFiles,
        Trends,
        EnableFailureThreashold,
        SourceCodeFileReports,
        CoverBranches,
        CoverStructured,
        SymbolCoverageFailedCoverageTOP,
        FunctionCoverage,
        SatisfactoryCoverageThreshold,
        AdvancedFilters,
        Branches,
        Complexity,
        ExcludeAssemblies,
        ExcludeAttributes,
        ExcludeFilePath,
        ExcludeMethod,
        ExcludeTypes,
        IncludeAssemblies,
        IncludeAttributes,
        IncludeFilePath,
        IncludeMethod,
        IncludeTypes,
        Methods,
        OpenCoverageDataFromCommandLine,
        Symbols
    }
}
