using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// A filter rule of a view setting; the filter editor also uses it as its editable copy.
    /// </summary>
    public class CoverageViewFilterBase : ICoverageViewFilter
    {
        public CoverageViewFilterBase()
        {
            Version = 1;
        }

        public CoverageFilterType FilterType { get; set; }
        public string FilterRuleData { get; set; }
        public bool RegexRule { get; set; }
        public bool Include { get; set; }
        public int Version { get; set; }
    }
}
