using System.Collections.Generic;
using System.ComponentModel;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.View
{
    /// <summary>
    /// How a coverage view is filtered, sorted and graded. Changing the filters changes what the
    /// view counts.
    /// </summary>
    public interface IViewSetting : INotifyPropertyChanged
    {
        ViewReportStyle ReportStyle { get; set; }
        ViewFilterStyle FilterStyle { get; set; }
        ViewSortStyle SortStyle { get; set; }

        /// <summary>
        /// The coverage percentage (of the report style's figure) from which an element counts as
        /// satisfactorily covered.
        /// </summary>
        double SatisfactoryCoverageThreshold { get; set; }

        IEnumerable<ICoverageViewFilter> Filters { get; }

        /// <summary>
        /// While true, filter changes are collected and applied when it is set back to false.
        /// </summary>
        bool DelayFilters { get; set; }

        void AddFilter(CoverageFilterType type, string rule, bool regex, bool include);
        void AddFilter(CoverageFilterType type, string rule);
        void RemoveFilter(CoverageFilterType type, string rule, bool regex);
    }

    /// <summary>
    /// One filter rule: the kind of element it matches, the wildcard or regex text, and whether
    /// matching elements are kept (include) or excluded.
    /// </summary>
    public interface ICoverageViewFilter
    {
        CoverageFilterType FilterType { get; }
        string FilterRuleData { get; }
        bool RegexRule { get; }
        bool Include { get; }
        int Version { get; }
    }
}
