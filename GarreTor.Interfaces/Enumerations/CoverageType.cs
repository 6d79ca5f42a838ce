using System;

namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// What a coverage run records.
    /// </summary>
    [Flags]
    public enum CoverageType
    {
        None = 0,
        Symbol = 1,
        Branch = 2,
        All = Symbol | Branch
    }
}
