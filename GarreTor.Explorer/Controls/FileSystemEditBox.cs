using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// A path box with a "..." button beside it. The box edits Text (two-way by default); the
    /// button raises Click, whose handler on the page opens the file or folder dialog and writes
    /// the chosen path back to Text.
    /// </summary>
    public class FileSystemEditBox : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FileSystemEditBox),
                                        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FileSystemEditBox));

        public FileSystemEditBox()
        {
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var button = new Button { Content = "...", MinWidth = 24, Margin = new Thickness(2, 0, 0, 0) };
            button.Click += (sender, e) =>
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            };
            DockPanel.SetDock(button, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(button);
            panel.Children.Add(box);
            Content = panel;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
    }
}
