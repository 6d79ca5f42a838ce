using System;

namespace GarreTor.Interfaces.IEventArgs
{
    /// <summary>
    /// The source view's Tab key (false) or right Ctrl key (true) was pressed.
    /// </summary>
    public class TabKeyPressedEventArgs : EventArgs
    {
        public TabKeyPressedEventArgs(bool rightControl)
        {
        }
    }
}
