using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarreTor.Interfaces.View;
using GarreTor.Framework.Views;
using System.Linq;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// Interaction logic for RebasedPathGrid.xaml
    /// </summary>
    public partial class RebasedPathGrid : UserControl
    {
        /// <summary>
        /// Dependency property for allowing insert.
        /// </summary>
        public static readonly DependencyProperty AllowInsertProperty =
            DependencyProperty.Register("AllowInsert", typeof(bool), typeof(RebasedPathGrid), new UIPropertyMetadata(false));

        /// <summary>
        /// Get / Set the AllowInsert.
        /// </summary>
        public bool AllowInsert
        {
            get { return (bool)GetValue(AllowInsertProperty); }
            set { SetValue(AllowInsertProperty, value); }
        }

        /// <summary>
        /// SelectedIndex takes this value when the list box has no selection, so deletion is
        /// skipped then.
        /// </summary>
        private const Int32 NoListBoxItemSelected = -1;

        /// <summary>
        /// The constructor.
        /// </summary>
        public RebasedPathGrid()
        {
            this.InitializeComponent();
            // AllowInsert is refreshed whenever a new view model is attached, so the Insert button
            // matches the rows it already holds.
            this.DataContextChanged += RebasedPathGrid_DataContextChanged;
        }

        /// <summary>
        /// When the data context is changed, update the allow insert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RebasedPathGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateAllowInsert();
        }

        /// <summary>
        /// Update the allow insert.
        /// You cannot insert if there are blank source paths.
        /// </summary>
        private void UpdateAllowInsert()
        {
            // With a data context that does not implement ISupportsRebasedPaths, AllowInsert keeps
            // its last value, which starts as false.
            if (DataContext is ISupportsRebasedPaths == true)
            {
                ISupportsRebasedPaths source = DataContext as ISupportsRebasedPaths;
                // A distinct count below the total count means two rows compare equal under
                // RebasedPathEqualForInsertion, and that also blocks insertion.
                int distinctCount = source.RebasedPaths.Distinct(new RebasedPathEqualForInsertion()).Count();
                int totalCount = source.RebasedPaths.Count();
                // Rows with a null or empty source path are counted as blank; one blank row is
                // enough to disable Insert, so only one new empty row can exist at a time.
                int emptyCount = source.RebasedPaths.Where(i => String.IsNullOrEmpty(i.SourcePath)).Count();
                this.AllowInsert = ((distinctCount == totalCount) && (emptyCount == 0));
            }
        }

        /// <summary>
        /// For commands that require a selected item, null test and set command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandsRequiringSelectedItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is requeried often by WPF, so this call is what keeps AllowInsert current
            // while the user edits the text boxes.
            this.UpdateAllowInsert();
            e.CanExecute = (this.lboxPaths != null) && (this.lboxPaths.SelectedItems != null) && (this.lboxPaths.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Delete the item.
        /// 
        /// The remove command handles this but since we have delete on all keydown events,
        /// we have to capture it ourselves.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DeleteSelectedRebasedPath();
        }

        /// <summary>
        /// Insert a new rebased path.
        /// </summary>
        private void InsertRebasedPath()
        {
            if (this.DataContext is ISupportsRebasedPaths == true)
            {
                ISupportsRebasedPaths source = this.DataContext as ISupportsRebasedPaths;
                source.AddRebasedPath(String.Empty, String.Empty);
                // The new row is taken to be the last item of the list, so it is scrolled into
                // view for editing; an empty Items collection here would give a negative index.
                this.lboxPaths.ScrollIntoView(this.lboxPaths.Items[this.lboxPaths.Items.Count - 1]);
            }
            // The new row has an empty source path, so this call turns Insert off until that row
            // is filled in.
            this.UpdateAllowInsert();
        }

        /// <summary>
        /// Delete the current selected item.
        /// </summary>
        private void DeleteSelectedRebasedPath()
        {
            if (this.lboxPaths.SelectedIndex != RebasedPathGrid.NoListBoxItemSelected)
            {
                // The index is kept before removal so that the selection can stay at the same
                // position afterwards.
                int originalIndex = this.lboxPaths.SelectedIndex;
                if (DataContext is ISupportsRebasedPaths == true)
                {
                    ISupportsRebasedPaths source = DataContext as ISupportsRebasedPaths;
                    CoverageViewRebasedPath path = lboxPaths.SelectedItem as CoverageViewRebasedPath;

                    if (path != null)
                    {
                        // Removal is by the pair of source and rebased path values, not by the
                        // object reference of the row.
                        source.RemoveRebasedPath(path.SourcePath, path.RebasedPath);
                    }
                    // The row that moved into the removed slot is selected; when the last row was
                    // removed, the one before it is selected instead, and nothing is selected when
                    // the list is empty.
                    if (source.RebasedPaths.Count() > originalIndex)
                    {
                        this.lboxPaths.SelectedIndex = originalIndex;
                    }
                    else if (originalIndex > 0 && source.RebasedPaths.Count() > (originalIndex - 1))
                    {
                        this.lboxPaths.SelectedIndex = originalIndex - 1;
                    }
                }
                this.UpdateAllowInsert();
            }
        }

        /// <summary>
        /// Click For insert rebased path.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInsertRebasedPath_Click(object sender, RoutedEventArgs e)
        {
            this.InsertRebasedPath();
        }

        /// <summary>
        /// Handle focus event for textboxes to select items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = SelectParentListItem(sender);
        }

        /// <summary>
        /// When a child textbox within a list box gains focus, 
        /// select the list box.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        private Boolean SelectParentListItem(Object child)
        {
            if (child is Control)
            {
                Control childControl = child as Control;
                DependencyObject parent = childControl.Parent;

                // The walk goes up through templated parents, because a text box made from the
                // item template has no logical parent on the way to its ListBoxItem.
                while (!(parent is ListBoxItem) && (parent is FrameworkElement))
                {
                    parent = (parent as FrameworkElement).TemplatedParent;
                }

                if (parent is ListBoxItem)
                {
                    ListBoxItem item = parent as ListBoxItem;
                    item.IsSelected = true;

                    // Focus is given back to the text box, since selecting the item can move focus
                    // to the ListBoxItem.
                    childControl.Focus();

                    // Returning true marks the focus event as handled.
                    return true;
                }
            }
            return false;
        }
    }
}
