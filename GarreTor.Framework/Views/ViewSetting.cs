using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// The filters and styles of a coverage view. A change of the filters raises PropertyChanged
    /// for "Filters" (once, when DelayFilters is set back to false), and the view then counts again.
    /// </summary>
    public class ViewSetting : IViewSetting
    {
        private readonly List<CoverageViewFilterBase> _filters = new List<CoverageViewFilterBase>();
        private ViewReportStyle _reportStyle;
        private ViewFilterStyle _filterStyle;
        private ViewSortStyle _sortStyle;
        private double _satisfactoryCoverageThreshold = 95;
        private bool _delayFilters;
        private bool _filtersPending;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewReportStyle ReportStyle
        {
            get { return _reportStyle; }
            set { if (_reportStyle != value) { _reportStyle = value; OnPropertyChanged("ReportStyle"); } }
        }

        public ViewFilterStyle FilterStyle
        {
            get { return _filterStyle; }
            set { if (_filterStyle != value) { _filterStyle = value; OnPropertyChanged("FilterStyle"); } }
        }

        public ViewSortStyle SortStyle
        {
            get { return _sortStyle; }
            set { if (_sortStyle != value) { _sortStyle = value; OnPropertyChanged("SortStyle"); } }
        }

        public double SatisfactoryCoverageThreshold
        {
            get { return _satisfactoryCoverageThreshold; }
            set { _satisfactoryCoverageThreshold = value; OnPropertyChanged("SatisfactoryCoverageThreshold"); }
        }

        /// <summary>
        /// A copy of the filters, so callers may add and remove while they walk it.
        /// </summary>
        public IEnumerable<ICoverageViewFilter> Filters
        {
            get { return _filters.Cast<ICoverageViewFilter>().ToList(); }
        }

        public bool DelayFilters
        {
            get { return _delayFilters; }
            set
            {
                _delayFilters = value;
                if (!value && _filtersPending)
                {
                    FiltersChanged();
                }
            }
        }

        internal bool FiltersPending
        {
            get { return _filtersPending; }
        }

        /// <summary>
        /// Adds a filter; one equal to a filter already there is left out.
        /// </summary>
        public void AddFilter(CoverageFilterType type, string rule, bool regex, bool include)
        {
            if (_filters.Any(f => f.FilterType == type && f.FilterRuleData == rule && f.RegexRule == regex && f.Include == include))
            {
                return;
            }
            _filters.Add(new CoverageViewFilterBase { FilterType = type, FilterRuleData = rule, RegexRule = regex, Include = include });
            FiltersChanged();
        }

        /// <summary>
        /// Adds a wildcard exclude filter.
        /// </summary>
        public void AddFilter(CoverageFilterType type, string rule)
        {
            AddFilter(type, rule, false, false);
        }

        public void RemoveFilter(CoverageFilterType type, string rule, bool regex)
        {
            if (_filters.RemoveAll(f => f.FilterType == type && f.FilterRuleData == rule && f.RegexRule == regex) > 0)
            {
                FiltersChanged();
            }
        }

        /// <summary>
        /// True when the filters of the given types exclude the name: an exclude filter matches it,
        /// or include filters exist and none matches it.
        /// </summary>
        internal bool Excludes(string name, params CoverageFilterType[] types)
        {
            bool hasInclude = false;
            bool included = false;
            foreach (var filter in _filters.Where(f => types.Contains(f.FilterType)))
            {
                bool match = StringUtilities.IsMatchingString(name, filter.FilterRuleData, !filter.RegexRule);
                if (filter.Include)
                {
                    hasInclude = true;
                    included |= match;
                }
                else if (match)
                {
                    return true;
                }
            }
            return hasInclude && !included;
        }

        private void FiltersChanged()
        {
            _filtersPending = _delayFilters;
            if (!_delayFilters)
            {
                OnPropertyChanged("Filters");
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
