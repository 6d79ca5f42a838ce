using GarreTor.Explorer.Controllers;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Stands for the main window controller's display settings; the controller makes one when it
    /// starts.
    /// </summary>
    public class DisplaySettingsAdaptor
    {
        public DisplaySettingsAdaptor(MainWindowController controller)
        {
        }
    }
}
