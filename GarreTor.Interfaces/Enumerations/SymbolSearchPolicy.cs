using System;

namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// Where a coverage run looks for the symbol files of the profiled assemblies.
    /// </summary>
    [Flags]
    public enum SymbolSearchPolicy
    {
        None = 0,
        Registry = 1,
        SymbolServer = 2,
        BuildPath = 4,
        All = Registry | SymbolServer | BuildPath
    }
}
