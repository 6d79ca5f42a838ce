/*
 * Dialog code-behind whose internal constructor binds a view model, centres the window over its
 * owner and lets the model hook the window's closing.
 */
using System.Windows;
using GarreTor.Explorer.ViewModels;

namespace GarreTor.Explorer.Windows
{
    public partial class AskToSubmitFogbugzWindow
    {
        public AskToSubmitFogbugzWindow()
        {
            InitializeComponent();
        }

        internal AskToSubmitFogbugzWindow(AskToSubmitFogbugzViewModel model, Window ownerWindow)
        {
            DataContext = model;
            Owner = ownerWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The model's hooks are attached before the XAML loads.
            model.WireupWindowClosingEvents(this);
            InitializeComponent();
        }
    }
}
