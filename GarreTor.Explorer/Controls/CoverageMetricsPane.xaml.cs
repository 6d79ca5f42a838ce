/*
 * Shows coverage statistics for whichever node is assigned to TrendElement. Each assignment runs
 * OnTrendElementChanged, which unwraps the node's Item and hands it in turn to the percentage
 * updater, the cyclomatic complexity display and the per-level counts. Each metric block is
 * written only when the licensed edition supports that feature, so unsupported blocks keep
 * whatever the XAML gives them. The count rows of StatsGrid are shown or collapsed according to
 * the element's level in the coverage hierarchy, using the row constants to find the grid children
 * to toggle. A null or non-node value clears the labels and collapses every count row.
 */
#region Imports

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using GarreTor.Explorer.Controls;
using GarreTor.Explorer.Framework;
using GarreTor.Framework;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;
using System.Linq;
using GarreTor.Interfaces;

#endregion

namespace GarreTor.Explorer.Controls
{
    public partial class CoverageMetricsPane : NCEUserControl
    {
        /// <summary>
        /// Row indices within StatsGrid. ChangeGridChildVisibility compares them with each child's
        /// Grid.Row value, so they must stay in step with the row layout declared in the XAML.
        /// </summary>
        private const int SymbolRow = 0;
        private const int BranchRow = 1;
        private const int MethodCovRow = 2;
        private const int CyclomaticRow = 3;
        private const int ModulesRow = 4;
        private const int NamespacesRow = 5;
        private const int ClassesRow = 6;
        private const int MethodsRow = 7;
        private const int DocumentsRow = 8;

        #region Dependency Properties

        /// <summary>
        /// Registered with a null default and OnTrendElementChanged as its change callback, so the
        /// display refreshes through that callback whenever the bound or assigned node changes. WPF
        /// does not raise the callback when the effective value stays the same.
        /// </summary>
        public static readonly DependencyProperty TrendElementProperty
            = DependencyProperty.Register("TrendElement", typeof(ICoverageViewNode), typeof(CoverageMetricsPane), new UIPropertyMetadata(null, OnTrendElementChanged));

        #endregion

        #region Dependency Objects

        public ICoverageViewNode TrendElement
        {
            get { return (ICoverageViewNode)GetValue(TrendElementProperty); }
            set { SetValue(TrendElementProperty, value); }
        }

        #endregion

        public CoverageMetricsPane()
        {
            InitializeComponent();
        }

        public static void OnTrendElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoverageMetricsPane pane = d as CoverageMetricsPane;
            if (pane == null)
            {
                return;
            }

            // Anything that is not an ICoverageViewNode, including null, becomes a null element,
            // which each of the three update methods treats as a request to clear its part of the
            // display.
            ICoverageViewElement newViewElement = e.NewValue is ICoverageViewNode
                                                      ? ((ICoverageViewNode) e.NewValue).Item
                                                      : null;

            // The three updates are independent of each other; each reads the element directly and
            // writes only its own set of labels.
            pane.UpdateCoverageMetrics(newViewElement);
            pane.ShowCyclomaticComplexity(newViewElement);

            pane.UpdateCountsDisplay(newViewElement);
        }

        private void ShowCyclomaticComplexity(ICoverageViewElement view)
        {
            // When the edition lacks the complexity feature, the label is left untouched rather
            // than cleared, so it keeps whatever the XAML gave it.
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Complexity))
            {
                // Missing nested statistics or a maximum of zero shows "N/A" for a real element.
                // For example, a node whose nested maximum is 0 displays "N/A", while one whose
                // maximum is 12 displays 12. Only a null element blanks the label.
                if (view != null && view.StatisticsNested != null && view.StatisticsNested.CyclomaticComplexity.Maximum > 0)
                {
                    CyclomaticValue.Content = view.StatisticsNested.CyclomaticComplexity.Maximum;
                }
                else if(view != null)
                {
                    CyclomaticValue.Content = "N/A";
                }
                else
                {
                    CyclomaticValue.Content = string.Empty; 
                }
            }
        }

        private void UpdateCoverageMetrics(ICoverageViewElement elem)
        {
            // An element without nested statistics is handled like a null element and clears every
            // supported block.
            if (elem != null && elem.StatisticsNested != null)
            {
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Symbols))
                {
                    // A total of zero or less shows "N/A" instead of a percentage; otherwise the
                    // value is formatted with two decimals, so 87.5 becomes "87.50" in the current
                    // culture. The "%" symbol and the "(visited of total)" text are written either
                    // way, for example "(7 of 8)" or "(0 of 0)".
                    VisitedSequencePointPercentage.Content = elem.StatisticsNested.TotalSequencePoints <= 0
                                                                 ? "N/A"
                                                                 : elem.StatisticsNested.VisitedSequencePointPercentage.
                                                                       ToString("N2");
                    VisitedSequencePointPercentageSymbol.Content = "%";
                    SymbolCount.Content = "(" + elem.StatisticsNested.VisitedSequencePoints + " of " + elem.StatisticsNested.TotalSequencePoints + ")";
                }

                // Same pattern as the sequence point block, using the branch point totals.
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Branches))
                {
                    VisitedBranchPointPercentage.Content = elem.StatisticsNested.TotalBranchPoints <= 0
                                                               ? "N/A"
                                                               : elem.StatisticsNested.VisitedBranchPointPercentage.
                                                                     ToString("N2");
                    VisitedBranchPointPercentageSymbol.Content = "%";
                    BranchCount.Content = "(" + elem.StatisticsNested.VisitedBranchPoints + " of " + elem.StatisticsNested.TotalBranchPoints + ")";
                }

                // Same pattern again, for method coverage.
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Methods))
                {
                    VisitedMethodPercentage.Content = elem.StatisticsNested.TotalMethods <= 0
                                                          ? "N/A"
                                                          : elem.StatisticsNested.VisitedMethodPercentage.ToString(
                                                                "N2");
                    VisitedMethodPercentageSymbol.Content = "%";
                    MethodCovCount.Content = "(" + elem.StatisticsNested.VisitedMethods + " of " + elem.StatisticsNested.TotalMethods + ")";
                }
            }
            else
            {
                // Only the blocks the edition supports are blanked, matching the gating used when
                // filling them.
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Symbols))
                {
                    VisitedSequencePointPercentageSymbol.Content = string.Empty;
                    VisitedSequencePointPercentage.Content = string.Empty;
                    SymbolCount.Content = string.Empty;
                }
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Branches))
                {
                    VisitedBranchPointPercentageSymbol.Content = string.Empty;
                    VisitedBranchPointPercentage.Content = string.Empty;
                    BranchCount.Content = string.Empty;
                }
                if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.Methods))
                {
                    VisitedMethodPercentageSymbol.Content = string.Empty;
                    VisitedMethodPercentage.Content = string.Empty;
                    MethodCovCount.Content = string.Empty;
                }
            }
        }

        /// <summary>
        /// Shows the child counts that apply below the element's level. A view shows modules,
        /// namespaces, classes, methods and documents; a module shows namespaces, classes and
        /// methods; a namespace shows classes and methods; a class shows methods only. Any other
        /// type, and null, collapses every count row.
        /// </summary>
        private void UpdateCountsDisplay(ICoverageViewElement element)
        {
            if (element == null)
            {
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Collapsed);
                return;
            }

            // Each cast relies on ElementType agreeing with the element's actual interface; a
            // mismatch throws InvalidCastException.
            if (element.ElementType == CoverageViewElementType.View)
            {
                var v = (ICoverageView) element;
                // Counts skip excluded items, so a view with five modules of which two are
                // excluded shows 3.
                ModulesCount.Content = v.Modules.Count(m => !m.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Visible);
                NamespacesCount.Content = v.Namespaces.Count(n => !n.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Visible);
                ClassesCount.Content = v.Classes.Count(c => !c.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Visible);
                MethodsCount.Content = v.Methods.Count(m => !m.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Visible);
                DocumentsCount.Content = v.Documents.Count(d => !d.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Visible);
            }
            else if (element.ElementType == CoverageViewElementType.Module)
            {
                // Labels in collapsed rows keep their previous text; they are hidden rather than
                // cleared.
                var m = (ICoverageViewModule) element;
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Collapsed);
                NamespacesCount.Content = m.Namespaces.Count(n => !n.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Visible);
                ClassesCount.Content = m.Classes.Count(c => !c.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Visible);
                MethodsCount.Content = m.Methods.Count(me => !me.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Visible);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Collapsed);
            }
            else if (element.ElementType == CoverageViewElementType.Namespace)
            {
                var n = (ICoverageViewNamespace) element;
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Collapsed);
                ClassesCount.Content = n.Classes.Count(c => !c.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Visible);
                MethodsCount.Content = n.Methods.Count(m => !m.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Visible);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Collapsed);
            }
            else if (element.ElementType == CoverageViewElementType.Class)
            {
                var c = (ICoverageViewClass) element;
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Collapsed);
                MethodsCount.Content = c.Methods.Count(m => !m.IsExcluded);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Visible);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Collapsed);
            }
            else
            {
                ChangeGridChildVisibility(StatsGrid, ModulesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, NamespacesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, ClassesRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, MethodsRow, Visibility.Collapsed);
                ChangeGridChildVisibility(StatsGrid, DocumentsRow, Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Walks every child of the grid rather than indexing by row, so both the label and the
        /// value in a row are toggled. Disabled children are skipped and keep their current
        /// visibility.
        /// </summary>
        private static void ChangeGridChildVisibility(Grid grid, int row, Visibility vis)
        {
            foreach (UIElement e in grid.Children)
            {
                if (Grid.GetRow(e) == row && e.IsEnabled)
                {
                    e.Visibility = vis;
                }
            }
        }
    }
}
