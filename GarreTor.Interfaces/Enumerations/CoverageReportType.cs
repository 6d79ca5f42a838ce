namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The reports that can be written from a coverage view. The name tells what a report holds:
    /// Symbol (sequence and branch points) or Method (function) coverage, and its levels.
    /// </summary>
    public enum CoverageReportType
    {
        FullCoverageReport,
        Summary,
        UncoveredCodeSections,
        Trends,
        Diff,
        SymbolSourceCode,
        SymbolSourceCodeClass,
        SymbolSourceCodeClassMethod,
        MethodSourceCode,
        MethodSourceCodeClass,
        MethodSourceCodeClassMethod,
        SymbolModule,
        SymbolModuleNamespace,
        SymbolModuleNamespaceClass,
        SymbolModuleNamespaceClassMethod,
        SymbolCCModuleClassFailedCoverageTop,
        SymbolCCModuleClassCoverageTop,
        MethodModule,
        MethodModuleNamespace,
        MethodModuleNamespaceClass,
        MethodModuleNamespaceClassMethod,
        MethodCCModuleClassFailedCoverageTop,
        MethodCCModuleClassCoverageTop
    }
}
