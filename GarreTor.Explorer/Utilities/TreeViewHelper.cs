using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// The read-only attached IsMouseDirectlyOverItem: true only on the innermost TreeViewItem
    /// under the mouse (IsMouseOver is also true on all its parents), for hot tracking.
    /// </summary>
    public static class TreeViewHelper
    {
        private static TreeViewItem _currentItem;

        private static readonly DependencyPropertyKey IsMouseDirectlyOverItemKey =
            DependencyProperty.RegisterAttachedReadOnly("IsMouseDirectlyOverItem", typeof(bool), typeof(TreeViewHelper),
                                                        new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsMouseDirectlyOverItemProperty = IsMouseDirectlyOverItemKey.DependencyProperty;

        static TreeViewHelper()
        {
            // Every enter and leave of any item re-decides which item is innermost under the mouse.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseEnterEvent, new MouseEventHandler(OnMouseTransition), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent, new MouseEventHandler(OnMouseTransition), true);
        }

        public static bool GetIsMouseDirectlyOverItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseDirectlyOverItemProperty);
        }

        /// <summary>
        /// Forgets the item under the mouse, as when the tree's content is thrown away.
        /// </summary>
        public static void ClearState()
        {
            SetCurrentItem(null);
        }

        private static void OnMouseTransition(object sender, MouseEventArgs e)
        {
            DependencyObject over = Mouse.DirectlyOver as DependencyObject;
            while (over != null && !(over is TreeViewItem))
            {
                over = over is Visual ? VisualTreeHelper.GetParent(over) : LogicalTreeHelper.GetParent(over);
            }
            SetCurrentItem(over as TreeViewItem);
        }

        private static void SetCurrentItem(TreeViewItem item)
        {
            if (item == _currentItem)
            {
                return;
            }
            if (_currentItem != null)
            {
                _currentItem.SetValue(IsMouseDirectlyOverItemKey, false);
            }
            _currentItem = item;
            if (item != null)
            {
                item.SetValue(IsMouseDirectlyOverItemKey, true);
            }
        }
    }
}
