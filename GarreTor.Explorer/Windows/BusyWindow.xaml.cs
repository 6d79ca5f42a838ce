/*
 * Window showing a busy message, optionally owned by a parent window.
 */
using System.Windows;

namespace GarreTor.Explorer.Windows
{
    public partial class BusyWindow : NCEWindow
    {
        public string Message { get; set; }

        public BusyWindow()
        {
            InitializeComponent();
        }

        public BusyWindow(string message, Window parent)
        {
            // Assigned before InitializeComponent, so the value is present when the XAML content
            // is built.
            Message = message;
            Owner = parent;
            InitializeComponent();
        }
    }
}
