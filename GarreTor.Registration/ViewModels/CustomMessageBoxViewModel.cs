/*
 * Supplies the title, message and button captions for a custom message box, plus a handler that
 * opens clicked links. A constructor sets each value once through private setters, which raise
 * change notifications only when the value differs.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace GarreTor.Registration.ViewModels
{
    internal class CustomMessageBoxViewModel : ViewModelBase
    {
        private string _title;
        public string WindowTitle
        {
            get { return _title; }
            private set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("WindowTitle");
                }
            }
        }

        private string _message;
        public string MessageText
        {
            get { return _message; }
            private set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("MessageText");
                }
            }
        }

        private string _noButtonText;
        public string NoButtonText
        {
            get { return _noButtonText; }
            private set
            {
                if (_noButtonText != value)
                {
                    _noButtonText = value;
                    OnPropertyChanged("NoButtonText");
                    // ShowNoButton is derived from this text, so it is notified too; a null or
                    // empty caption hides the no button.
                    OnPropertyChanged("ShowNoButton");
                }
            }
        }

        private string _yesButtonText;
        public string YesButtonText
        {
            get { return _yesButtonText; }
            private set
            {
                if (_yesButtonText != value)
                {
                    _yesButtonText = value;
                    OnPropertyChanged("YesButtonText");
                    OnPropertyChanged("ShowYesButton");
                }
            }
        }

        public bool ShowNoButton
        {
            get
            {
                return !string.IsNullOrEmpty(NoButtonText);
            }
        }

        /// <summary>
        /// The yes button is shown whatever its text, even null.
        /// </summary>
        public bool ShowYesButton
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passes null as the no-button text, which gives a box with only the yes button.
        /// </summary>
        public CustomMessageBoxViewModel(string title, string message, string textOnYesButton)
            : this(title, message, textOnYesButton, null)
        {
        }

        public CustomMessageBoxViewModel(string title, string message, string textOnYesButton, string textOnNoButton)
        {
            WindowTitle = title;
            MessageText = message;
            NoButtonText = textOnNoButton;
            YesButtonText = textOnYesButton;
        }

        public void Execute_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                // Hands the link text to the shell, which opens it with its default handler; any
                // failure to start is ignored.
                Process.Start(e.LinkText);
            }
            catch (Exception)
            {
            }
        }
    }
}
