/*
 * Supplies the help window with what it displays and the action it offers: whether the internet is
 * available, whether the open button appears, and trial status read once from the licence key when
 * the view model is built. Each bound property raises a change notification through the base class
 * only when its value really changes. The help command takes a page fragment as its parameter,
 * appends it to a fixed base address and asks MainWindowController to show the page, tracing any
 * failure.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using GarreTor.Explorer.Controllers;
using GarreTor.Utilities;

namespace GarreTor.Explorer.ViewModels
{
    internal class HelpWindowViewModel : WindowViewModelBase
    {
        int _daysLeftInTrial;

        bool _isInternetAvailable;
        bool _isInTrial;

        /// <summary>
        /// Built lazily on the first read of OpenHelpWebPageCommand; anything assigned through the
        /// setter is returned from then on instead.
        /// </summary>
        ICommand _openWebPageCommand;

        bool _showOpen;

        public bool IsInternetAvailable
        {
            get { return _isInternetAvailable; }
            private set
            {
                if (_isInternetAvailable != value)
                {
                    _isInternetAvailable = value;
                    OnPropertyChanged("IsInternetAvailable");
                }
            }
        }

        public ICommand OpenHelpWebPageCommand
        {
            get
            {
                if (_openWebPageCommand == null)
                {
                    _openWebPageCommand = new RelayCommand(OpenHelpWebPage);
                }
                return _openWebPageCommand;
            }
            set
            {
                _openWebPageCommand = value;
            }
        }

        public bool ShowOpenButton
        {
            get { return _showOpen; }
            private set
            {
                if (_showOpen != value)
                {
                    _showOpen = value;
                    OnPropertyChanged("ShowOpenButton");
                }
            }
        }

        public bool ShowTrialMessage
        {
            get
            {
                // Backed by _isInTrial, but the constructor stores the trial flag combined with
                // the open-button flag, so a trial key still reads false here when the button is
                // hidden.
                return _isInTrial;
            }
            private set
            {
                if (_isInTrial != value)
                {
                    _isInTrial = value;
                    OnPropertyChanged("ShowTrialMessage");
                }
            }
        }

        public int DaysLeftInTrial
        {
            get
            {
                return _daysLeftInTrial;
            }
            private set
            {
                if (_daysLeftInTrial != value)
                {
                    _daysLeftInTrial = value;
                    // The window shows the days left through DaysLeftInTrialText.
                    OnPropertyChanged("DaysLeftInTrialText");
                }
            }
        }

        public string DaysLeftInTrialText
        {
            // For 1 this gives "1 day is left in your trial.", for 5 it gives "5 days are left in
            // your trial.", and the default 0 reads "0 days are left in your trial."
            get { return DaysLeftInTrial == 1 ? "1 day is left in your trial." : DaysLeftInTrial + " days are left in your trial."; }
        }

        /// <summary>
        /// The trial message is shown only when the licence key is valid, is a trial, and the open
        /// button is shown; otherwise the days left stay at zero.
        /// </summary>
        public HelpWindowViewModel(bool internetsAvailable, bool showGotoExplorer)
        {
            Trace.WriteLine("HelpWindowViewModel constructor");

            IsInternetAvailable = internetsAvailable;
            ShowOpenButton = showGotoExplorer;
            // Any failure while reading the licence key is swallowed, leaving the trial message
            // hidden and the days left at zero.
            try
            {
                if (GarreTorKey.IsValid)
                {
                    ShowTrialMessage = GarreTorKey.IsTrial && showGotoExplorer;
                    // Reads the ShowTrialMessage value set just above, so the key is only asked
                    // for days left when the message will show.
                    DaysLeftInTrial = ShowTrialMessage ? GarreTorKey.DaysLeftInTrial : 0;
                }
            }
            catch
            { 
            }
        }

        private void OpenHelpWebPage(object param)
        {
            try
            {
                // A null or non-string parameter makes the command do nothing.
                string urlFragment = param as string;
                if (urlFragment != null)
                {
                    string url = "http://www.vendor.example/" + urlFragment;
                    MainWindowController.ShowHttpPage(url);
                }
            }
            catch (Exception e)
            {
                // Failures are traced, not passed back to whatever invoked the command.
                Trace.WriteLine(e.Message);
                Trace.Write(e.StackTrace);
            }
        }
    }
}
