using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Explorer.Framework.Utilities
{
    public static class Conversions
    {
        /// <summary>
        /// The kind of filter that matches an element of the tree; None for elements no filter
        /// matches (events, points, the view).
        /// </summary>
        public static CoverageFilterType ToFilterType(CoverageViewElementType type)
        {
            switch (type)
            {
                case CoverageViewElementType.Assembly:
                case CoverageViewElementType.Module:
                    return CoverageFilterType.Assembly;
                case CoverageViewElementType.Namespace:
                    return CoverageFilterType.Namespace;
                case CoverageViewElementType.Class:
                    return CoverageFilterType.Class;
                case CoverageViewElementType.Method:
                case CoverageViewElementType.Property:
                    return CoverageFilterType.Method;
                case CoverageViewElementType.Path:
                case CoverageViewElementType.File:
                    return CoverageFilterType.Document;
                default:
                    return CoverageFilterType.None;
            }
        }
    }
}
