/*
 * A split button whose Command, MainContent and MenuToolTip are dependency properties, each
 * defaulting to null. Its drop-down part opens and closes the control's own ContextMenu on a left
 * click or a right-button release. When no ContextMenu is set, neither handler does anything and
 * the event keeps routing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GarreTor.Explorer.Controls
{
    public partial class GelSplitButton : UserControl
    {
        public static readonly DependencyProperty CommandProperty =
                        DependencyProperty.Register("Command", typeof(ICommand), typeof(GelSplitButton), new UIPropertyMetadata(null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty MainContentProperty =
                        DependencyProperty.Register("MainContent", typeof(object), typeof(GelSplitButton), new UIPropertyMetadata(null));
        public object MainContent
        {
            get { return GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public static readonly DependencyProperty MenuToolTipProperty =
                DependencyProperty.Register("MenuToolTip", typeof(object), typeof(GelSplitButton), new UIPropertyMetadata(null));

        public object MenuToolTip
        {
            get { return GetValue(MenuToolTipProperty); }
            set { SetValue(MenuToolTipProperty, value); }
        }

        public GelSplitButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flips IsOpen rather than only opening it, so a second click closes the menu. Handled
        /// stops the click from bubbling further.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = !ContextMenu.IsOpen;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Right-button release gets the same toggle. Marking it handled keeps WPF's own
        /// right-click context-menu opening from acting on it as well.
        /// </summary>
        private void ToggleButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = !ContextMenu.IsOpen;
                e.Handled = true;
            }
        }
    }
}
