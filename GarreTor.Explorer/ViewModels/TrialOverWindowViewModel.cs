using System;
using System.Windows.Input;
using GarreTor.Utilities;

namespace GarreTor.Explorer.ViewModels
{
    /// <summary>
    /// Provides  a view model for the TrialOverWindow class
    /// </summary>
    internal class TrialOverWindowViewModel : WindowViewModelBase
    {
        ICommand _requestExtensionCommand;
        ICommand _sendFeedbackCommand;
        ICommand _askQuestionCommand;

        /// <summary>
        /// Gets the command to ask for help on forums
        /// </summary>
        public ICommand AskQuestionCommand
        {
            get
            {
                if (_askQuestionCommand == null)
                    _askQuestionCommand = new RelayCommand(OnAskQuestionCommand);

                return _askQuestionCommand;
            }
        }

        /// <summary>
        /// Gets the license key 
        /// </summary>
        public string LicenseKey
        {
            get
            {
                if (GarreTorKey.IsValid)
                    return GarreTorKey.LicenseKey;

                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the command to request feedback from the user
        /// </summary>
        public ICommand SendFeedbackCommand
        {
            get
            {
                if (_sendFeedbackCommand == null)
                    _sendFeedbackCommand = new RelayCommand(OnSendFeedbackCommand);

                return _sendFeedbackCommand;
            }
        }

        /// <summary>
        /// Gets the command to request an extension from the user
        /// </summary>
        public ICommand RequestExtensionCommand
        {
            get
            {
                if (_requestExtensionCommand == null)
                    _requestExtensionCommand = new RelayCommand(OnRequestExtensionCommand);

                return _requestExtensionCommand;
            }
        }

        /// <summary>
        /// With a valid key, the key is added as the key_code query value so the support page
        /// receives it; with no valid key the plain support address is used.
        /// </summary>
        private void OnAskQuestionCommand(object param)
        {
            string urlToNavigateTo = "http://www.vendor.example/support";
            if (GarreTorKey.IsValid)
                urlToNavigateTo += "?key_code=" + GarreTorKey.LicenseKey;

            NavigateToWebPage(urlToNavigateTo);
        }

        private void OnRequestExtensionCommand(object param)
        {
            string urlToNavigateTo = @"http://www.vendor.example/lt/trial_extension";
            NavigateToWebPage(urlToNavigateTo);
        }

        private void OnSendFeedbackCommand(object param)
        {
            string urlToNavigateTo = @"http://www.vendor.example/lt/trial_expired_feedback";
            NavigateToWebPage(urlToNavigateTo);
        }
    }
}
