using System.Collections.Generic;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// What every element of a coverage view shares: its parent, its excluded state, its figures
    /// (counting only children that are not excluded) and its trend history.
    /// </summary>
    public abstract class CoverageViewElement : ICoverageViewElement
    {
        private CoverageStatistics _statistics;
        private CoverageStatistics _statisticsNested;

        protected CoverageViewElement(CoverageView view, CoverageViewElement parent)
        {
            View = view ?? (CoverageView)this;
            Parent = parent;
            Trends = CoverageTrend.Empty;
        }

        internal CoverageView View { get; private set; }
        internal CoverageViewElement Parent { get; set; }

        /// <summary>
        /// Set when the view's filters name this element itself.
        /// </summary>
        internal bool FilterExcluded { get; set; }

        public abstract CoverageViewElementType ElementType { get; }
        public abstract string DisplayName { get; }
        public abstract string ElementName { get; }
        public abstract string Signature { get; }

        public ICoverageViewElement ParentElement
        {
            get { return Parent; }
        }

        public virtual bool IsExcluded
        {
            get { return FilterExcluded || IsParentExcluded; }
        }

        public bool IsParentExcluded
        {
            get { return Parent != null && Parent.IsExcluded; }
        }

        public ICoverageTrend Trends { get; internal set; }

        public ICoverageStatistics Statistics
        {
            get { return _statistics ?? (_statistics = Calculate(false)); }
        }

        public ICoverageStatistics StatisticsNested
        {
            get { return _statisticsNested ?? (_statisticsNested = Calculate(true)); }
        }

        /// <summary>
        /// Graded by the report style's figure against the satisfactory threshold.
        /// </summary>
        public NodeCoverageState NodeCoverageState
        {
            get { return Grade(GradeStyle); }
        }

        /// <summary>
        /// The report style and satisfactory threshold of the //sct rule that names this element;
        /// null grades it by the view's.
        /// </summary>
        public GarreTor.Interfaces.Tuple<ViewReportStyle, double> SatisfactoryRule { get; set; }

        internal ViewReportStyle GradeStyle
        {
            get { return SatisfactoryRule != null ? SatisfactoryRule.Value1 : View.ViewSetting.ReportStyle; }
        }

        internal double GradeThreshold
        {
            get { return SatisfactoryRule != null ? SatisfactoryRule.Value2 : View.ViewSetting.SatisfactoryCoverageThreshold; }
        }

        /// <summary>
        /// Graded by the figure of the given style (a Method report grades by method coverage)
        /// against the satisfactory threshold.
        /// </summary>
        internal NodeCoverageState Grade(ViewReportStyle style)
        {
            if (IsExcluded)
            {
                return NodeCoverageState.Excluded;
            }
            int total, visited;
            ViewStyles.Figures(StatisticsNested, style, out total, out visited);
            if (total == 0 || visited == 0)
            {
                return NodeCoverageState.NotApplicable;
            }
            if (visited == total)
            {
                return NodeCoverageState.Complete;
            }
            return visited * 100.0 / total >= GradeThreshold
                ? NodeCoverageState.Partial
                : NodeCoverageState.Unacceptable;
        }

        /// <summary>
        /// Every method beneath the element.
        /// </summary>
        internal abstract IEnumerable<CoverageViewMethod> AllMethods();

        /// <summary>
        /// The methods of the element itself; a class overrides it to leave out nested classes.
        /// </summary>
        internal virtual IEnumerable<CoverageViewMethod> OwnMethods()
        {
            return AllMethods();
        }

        /// <summary>
        /// An excluded element still shows its own figures; otherwise excluded methods are left out.
        /// </summary>
        protected virtual CoverageStatistics Calculate(bool nested)
        {
            var methods = nested ? AllMethods() : OwnMethods();
            return CoverageStatistics.For(IsExcluded ? methods : methods.Where(m => !m.IsExcluded));
        }

        internal virtual void ResetStatistics()
        {
            _statistics = null;
            _statisticsNested = null;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
