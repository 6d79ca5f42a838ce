/*
 * Gives window view models a close command that raises a cancelable Closing event, and links that
 * event to a WPF window in both directions. The shared _isWindowClosing flag lets whichever side
 * starts closing trigger the other side once, so neither handler re-enters the other.
 */
using System.Windows;
using System.Windows.Input;

namespace GarreTor.Explorer.ViewModels
{
    abstract class WindowViewModelBase : ViewModelBase
    {
        ICommand _closeCommand;
        bool _isWindowClosing;
        bool _windowCloseEventsWiredUp;

        public event System.ComponentModel.CancelEventHandler Closing;

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => OnClosing());

                return _closeCommand;
            }
        }


        protected virtual void OnClosing()
        {
            if (Closing != null)
                Closing(this, new System.ComponentModel.CancelEventArgs());
        }

        public void WireupWindowClosingEvents(Window w)
        {
            // Guards against attaching the two handlers twice when this is called again.
            if (!_windowCloseEventsWiredUp)
            {
                _windowCloseEventsWiredUp = true;
                Closing += delegate { if (!_isWindowClosing) { _isWindowClosing = true; w.Close(); } };
                w.Closing += delegate { if (!_isWindowClosing) { _isWindowClosing = true; CloseCommand.Execute(null); } };
            }
        }
    }
}
