using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Explorer.Controllers;
using GarreTor.Framework.Models.Trends;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// The main window's trend pane: a StatsLineChart of the selected node's trend, for the figure
    /// the view grades by (its report style), green at or above the view's satisfactory threshold
    /// and red below.
    /// </summary>
    public class TrendGraphPane : ContentControl
    {
        public static readonly DependencyProperty TrendElementProperty =
            DependencyProperty.Register("TrendElement", typeof(ICoverageViewNode), typeof(TrendGraphPane),
                                        new PropertyMetadata(null, (d, e) => ((TrendGraphPane)d).UpdateGraph()));

        private readonly StatsLineChart _chart = new StatsLineChart();

        public TrendGraphPane()
        {
            Content = _chart;
        }

        /// <summary>
        /// The tree node whose trend is shown.
        /// </summary>
        public ICoverageViewNode TrendElement
        {
            get { return (ICoverageViewNode)GetValue(TrendElementProperty); }
            set { SetValue(TrendElementProperty, value); }
        }

        /// <summary>
        /// Draws the chart again from the node's trend and the open view's settings.
        /// </summary>
        public void UpdateGraph()
        {
            _chart.ClearData();
            var project = MainWindowController.StaticCurrentProject;
            ICoverageViewNode node = TrendElement;
            if (node == null || node.Trends == null || project == null || project.MainView == null)
            {
                return;
            }
            IViewSetting setting = project.MainView.ViewSetting;
            string metric = Metric(setting.ReportStyle).ToString();
            var values = node.Trends.FilteredStatistics
                .Where(s => s.Values.ContainsKey(metric))
                .Select(s => (float)s.Values[metric])
                .ToList();
            _chart.SetData(metric, values, setting.SatisfactoryCoverageThreshold, 2);
        }

        /// <summary>
        /// The trend file's figure for a report style.
        /// </summary>
        private static TrendCoverageMetric Metric(ViewReportStyle style)
        {
            switch (style)
            {
                case ViewReportStyle.BranchPointCoverage:
                    return TrendCoverageMetric.BranchCoverage;
                case ViewReportStyle.MethodCoverage:
                    return TrendCoverageMetric.MethodCoverage;
                default:
                    return TrendCoverageMetric.SymbolCoverage;
            }
        }
    }
}
