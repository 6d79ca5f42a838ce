/*
 * Carries the text for the registration success dialog. The constructor sets the field directly,
 * so no change notice is raised; the private setter notifies only on later changes.
 */
using System;
using GarreTor.Utilities;

namespace GarreTor.Registration.ViewModels
{
    internal class RegistrationSuccessViewModel : ViewModelBase
    {
        private string _message;

        public String Message
        {
            get { return _message; }
            private set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public RegistrationSuccessViewModel(string messageText)
        {
            _message = messageText;
        }
    }
}
