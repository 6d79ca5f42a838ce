/*
 * Lets a busy-registering view push status text to whoever subscribes to UpdateMessage.
 */
using System;

namespace GarreTor.Registration.ViewModels
{
    internal class BusyRegisteringViewModel : ViewModelBase
    {
        public event EventHandler UpdateMessage;

        public bool CanUpdateMessage()
        {
            return UpdateMessage != null;
        }

        public void Execute_UpdateMessage(string message)
        {
            if (CanUpdateMessage())
            {
                var handler = UpdateMessage;
                if (handler != null)
                {
                    // The text travels wrapped in ParameterizedEventArgs<string>; with no
                    // subscriber, nothing is raised.
                    var args = new ParameterizedEventArgs<string>(message);
                    handler(this, args);
                }
            }
        }
    }
}
