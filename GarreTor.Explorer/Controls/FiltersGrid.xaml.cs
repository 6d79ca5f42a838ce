/*
 * Lets the user edit a copy of a view setting's coverage filters in a list box, test the selected
 * filter against a sample string, and write the edited list back when the control unloads. A new
 * IViewSetting data context refills ObservableFilters with copies of every filter except
 * IncludeTS. Insert, delete and test act on ObservableFilters through the list box selection. A
 * text box getting focus selects its row. A five-second timer hides the pass or fail icon after a
 * test. On unload the setting's non-IncludeTS filters are replaced by the edited list in one
 * delayed batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using GarreTor.Framework.Views;
using GarreTor.Interfaces.Common;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;
using GarreTor.Utilities;
using Path=System.IO.Path;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// Interaction logic for FiltersGrid.xaml
    /// </summary>
    public partial class FiltersGrid : UserControl
    {
        /// <summary>
        /// Value of ListBox.SelectedIndex when nothing is selected.
        /// </summary>
        private const int NoListBoxItemSelected = -1;

        private IViewSetting _coverageViewSetting;
        public ObservableCollection<CoverageViewFilterBase> ObservableFilters { get; set; }
        private System.Timers.Timer _resetMatchImage;

        public FiltersGrid()
        {
            ObservableFilters = new ObservableCollection<CoverageViewFilterBase>();
            // Interval is 5000 ms. Elapsed is raised off the UI thread, so its handler has to
            // marshal the icon update back to the dispatcher.
            _resetMatchImage = new System.Timers.Timer(5000);
            _resetMatchImage.Elapsed += new ElapsedEventHandler(_resetMatchImage_Elapsed);
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(FiltersGrid_DataContextChanged);
            this.Unloaded += new RoutedEventHandler(filtersGrid_Unloaded);
        }


        /// <summary>
        /// Any data context that is not an IViewSetting is ignored, so the previous setting and
        /// list stay in place. IncludeTS filters are left out of the editable list and handled
        /// separately on unload.
        /// </summary>
        void FiltersGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as IViewSetting;
            if (newValue != null)
            {
                _coverageViewSetting = newValue;
                ObservableFilters.Clear();
                foreach (var filter in _coverageViewSetting.Filters.Where(f => f.FilterType != CoverageFilterType.IncludeTS))
                {
                    // we don't want to share references between the view setting and observable
                    var coverageViewFilterBase = new CoverageViewFilterBase
                                                     {
                                                         FilterRuleData = filter.FilterRuleData,
                                                         FilterType = filter.FilterType,
                                                         Include = filter.Include,
                                                         RegexRule = filter.RegexRule,
                                                         Version = filter.Version
                                                     };
                    ObservableFilters.Add(coverageViewFilterBase);
                }
            }
        }

        /// <summary>
        /// Hides the test result icon and stops the timer. It also runs directly on the UI thread,
        /// with null arguments, to clear an earlier result.
        /// </summary>
        private void _resetMatchImage_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (imgTestFilterResult.Dispatcher.Thread ==Thread.CurrentThread)
            {
                imgTestFilterResult.Visibility = Visibility.Hidden;
            }
            else
            {
                // On a timer thread the handler queues itself onto the icon's dispatcher with the
                // same arguments. The queued call then takes the first branch.
                imgTestFilterResult.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ElapsedEventHandler(_resetMatchImage_Elapsed), sender, new object[] { e });
            }
            _resetMatchImage.Stop();
        }

        /// <summary>
        /// A new row is an IncludeFile filter whose rule is the current test expression. It is
        /// appended, and the list scrolls to that last item.
        /// </summary>
        private void btnInsertNewFilter_Click(object sender, RoutedEventArgs e)
        {
            CoverageViewFilterBase filterBase = new CoverageViewFilterBase()
                                                    {
                                                        FilterType = CoverageFilterType.IncludeFile,
                                                        FilterRuleData = txtTestExpression.Text
                                                    };
            ObservableFilters.Add(filterBase);
            lboxFilters.ScrollIntoView(lboxFilters.Items[lboxFilters.Items.Count-1]);
            e.Handled = true;
        }


        /// <summary>
        /// Delete and Test are enabled only while a row is selected. The null checks allow this to
        /// run before the list box is available.
        /// </summary>
        private void CommandsRequiringSelectedFilter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lboxFilters != null && lboxFilters.SelectedItems != null && lboxFilters.SelectedItems.Count > 0;
        }

        private void DeleteFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DeleteSelectedFilter();
            e.Handled = true;
        }


        /// <summary>
        /// Removes the selected row, then keeps a selection near where it was.
        /// </summary>
        private void DeleteSelectedFilter()
        {
            if (lboxFilters.SelectedIndex != NoListBoxItemSelected)
            {
                var selectedIndex = lboxFilters.SelectedIndex;
                ObservableFilters.RemoveAt(selectedIndex);
                // Example: with three rows and index 1 removed, the count becomes 2, so index 1,
                // the next row, is selected. If index 2 was removed, index 1 is selected instead.
                // Removing the only row leaves nothing selected.
                if (ObservableFilters.Count > selectedIndex)
                {
                    // Select the next item
                    this.lboxFilters.SelectedIndex = selectedIndex;
                }
                else if (selectedIndex > 0 && ObservableFilters.Count > selectedIndex-1)
                {
                    // Try to select the previous item
                    this.lboxFilters.SelectedIndex = selectedIndex - 1;
                }
            }
        }


        /// <summary>
        /// Regex filters use .NET regex syntax, and an invalid pattern counts as no match, so the
        /// test shows the fail icon. Other filters go through StringUtilities.IsMatchingString with its
        /// third argument set to true.
        /// </summary>
        private bool FilterCapturesString(CoverageViewFilterBase filter, string expression)
        {
            if (filter.RegexRule)
            {
                try
                {
                    return Regex.IsMatch(expression, filter.FilterRuleData);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            else
            {
                return StringUtilities.IsMatchingString(expression, filter.FilterRuleData, true);
            }
        }

        /// <summary>
        /// Walks up from the control's logical parent through TemplatedParent links until it finds
        /// a ListBoxItem or reaches something that is not a FrameworkElement. When it finds one, it
        /// selects that item, gives focus back to the control and returns true.
        /// </summary>
        private bool SelectParentListItem(object child)
        {
            
            if (child is Control)
            {
                
                var control = child as Control;
                DependencyObject parentObject = control.Parent;

                while (!(parentObject is ListBoxItem) && parentObject is FrameworkElement)
                {
                    parentObject = (parentObject as FrameworkElement).TemplatedParent;
                }

                if (parentObject is ListBoxItem)
                {
                    // Select the ListBoxItem
                    var listBoxItem = parentObject as ListBoxItem;
                    listBoxItem.IsSelected = true;
                    control.Focus();
                    return true;
                }
            }
            return false;
        }

        private void TestFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TestSelectedFilter();
            e.Handled = true;
        }

        /// <summary>
        /// Uses the list box index to index ObservableFilters, so the list box items must be
        /// ObservableFilters in the same order.
        /// </summary>
        private void TestSelectedFilter()
        {
            // Hides any earlier icon and stops a pending timer before showing the new result.
            _resetMatchImage_Elapsed(null, null); // reset 
            if (lboxFilters.SelectedIndex != NoListBoxItemSelected)
            {
                CoverageViewFilterBase filterBase = this.ObservableFilters[lboxFilters.SelectedIndex];
                if (FilterCapturesString(filterBase, txtTestExpression.Text))
                {
                    imgTestFilterResult.Style = this.Resources["imageSuccess"] as Style;
                    imgTestFilterResult.Visibility = Visibility.Visible;
                    // Restarts the five-second countdown after which the icon is hidden again.
                    _resetMatchImage.Start();
                }
                else
                {
                    imgTestFilterResult.Style = this.Resources["imageFail"] as Style;
                    imgTestFilterResult.Visibility = Visibility.Visible;
                    _resetMatchImage.Start();
                }
                
            }
        }

        /// <summary>
        /// Focusing a text box inside a row selects that row, so Delete and Test act on the filter
        /// being edited.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectParentListItem(sender);
        }

        /// <summary>
        /// Writes the edited list back only if an IViewSetting was ever received.
        /// </summary>
        private void filtersGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._coverageViewSetting != null)
            {
                try
                {
                    var tsIncludeFilter = this._coverageViewSetting.Filters.Where(f => f.FilterType == CoverageFilterType.IncludeTS).FirstOrDefault();
                    List<ICoverageViewFilter> filtersToRemove = this._coverageViewSetting.Filters.Where(f => f.FilterType != CoverageFilterType.IncludeTS).ToList();

                    // DelayFilters stays true while all the removes and adds run, and is set back
                    // to false after them.
                    _coverageViewSetting.DelayFilters = true;

                    // Filters are matched for removal by type, rule data and regex flag, taken
                    // from the snapshot made before any change.
                    filtersToRemove.ForEach(of => this._coverageViewSetting.RemoveFilter(of.FilterType, of.FilterRuleData, of.RegexRule));

                    foreach (CoverageViewFilterBase vf in ObservableFilters)
                    {
                        this._coverageViewSetting.AddFilter(vf.FilterType, vf.FilterRuleData, vf.RegexRule, vf.Include);
                    }

                    // Only the existence of an IncludeTS filter is kept; it is removed and re-added
                    // with empty rule data after the others, so its original rule data and position
                    // are not preserved.
                    if (tsIncludeFilter != null)
                    {
                        this._coverageViewSetting.RemoveFilter(tsIncludeFilter.FilterType, tsIncludeFilter.FilterRuleData, tsIncludeFilter.RegexRule);
                        this._coverageViewSetting.AddFilter(CoverageFilterType.IncludeTS, String.Empty);
                    }

                    this._coverageViewSetting.DelayFilters = false;
                }
                catch (Exception)
                {
                    // A failure in the batch still resets DelayFilters before the exception is
                    // rethrown.
                    _coverageViewSetting.DelayFilters = false;
                    throw;
                }
            }
        }

    }
}
