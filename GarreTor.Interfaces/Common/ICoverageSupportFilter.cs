using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.Common
{
    /// <summary>
    /// An element that the view's filters can exclude.
    /// </summary>
    public interface ICoverageSupportFilter
    {
        CoverageViewElementType ElementType { get; }

        /// <summary>
        /// True when a filter names the element or one of its parents.
        /// </summary>
        bool IsExcluded { get; }
    }
}
