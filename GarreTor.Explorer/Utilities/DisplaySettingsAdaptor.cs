using GarreTor.Explorer.Controllers;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Holds the main window controller whose display settings it stands for; the controller
    /// makes one when it starts.
    /// </summary>
    public class DisplaySettingsAdaptor
    {
        public DisplaySettingsAdaptor(MainWindowController controller)
        {
            Controller = controller;
        }

        public MainWindowController Controller { get; private set; }
    }
}
