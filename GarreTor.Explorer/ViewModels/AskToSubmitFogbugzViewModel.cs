using System;
using System.Windows.Input;
using GarreTor.Explorer.Windows;

namespace GarreTor.Explorer.ViewModels
{
    /// <summary>
    /// This class contains properties that the Ask To Submit Fogbugs View can display and manipulate.
    /// </summary>
    internal class AskToSubmitFogbugzViewModel : WindowViewModelBase
    {
        RelayCommand _noBug;
        RelayCommand _yesBug;

        string _message;

        string _title;

        readonly Exception _exception;

        /// <summary>
        /// Gets the command used to record that the 'No' button was clicked for an unhandled exception
        /// </summary>
        public ICommand DoNotSubmitBugCommand
        {
            get
            {
                if (_noBug == null)
                    _noBug = new RelayCommand(param => RecordNoClickedAndClose());

                return _noBug;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Gets the command used to record that the 'Yes' button was clicked for an unhandled exception
        /// </summary>
        public ICommand SubmitBugCommand
        {
            get
            {
                if (_yesBug == null)
                    _yesBug = new RelayCommand(param => RecordYesClickedAndClose());

                return _yesBug;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The exception is kept only to be shown in the error window if the user answers Yes; a
        /// null exception makes Yes behave like No.
        /// </summary>
        public AskToSubmitFogbugzViewModel(string message, string windowTitle, Exception thrownException)
        {
            Message = message;
            Title = windowTitle;
            _exception = thrownException;
        }

        /// <summary>
        /// The error window is shown modally before closing, so this dialog stays open until the
        /// error window is dismissed.
        /// </summary>
        private void RecordYesClickedAndClose()
        {
            if (_exception != null)
            {
                var errWindow = new ErrorWindow(_exception, false);
                errWindow.ShowDialog();
            }
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Answering No only closes the dialog; nothing about the exception is shown or kept.
        /// </summary>
        private void RecordNoClickedAndClose()
        {
            CloseCommand.Execute(null);
        }
    }
}
