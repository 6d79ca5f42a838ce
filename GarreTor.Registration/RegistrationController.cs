/*
 * Drives the registration window by listening to the main view model's RequestRegistrationAction
 * and WindowShown events. The chosen RegistrationActionState becomes either closing the view or a
 * registration run. A run builds a RegistrationProcess from the view's proxy and registration data
 * and executes it on a BackgroundWorker, while a modeless busy window shows progress messages;
 * closing that window requests cancellation. When the worker completes, the busy window is closed
 * and the outcome picks a success dialog, a failed-to-register dialog or a message box, with
 * ConstructErrorMessage turning each result code into user text. busyViewModel, the state these
 * handlers share, is non-null only while a run is in progress.
 */
using System;
using System.ComponentModel;
using GarreTor.Framework.Registration;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Registration.Forms;
using GarreTor.Registration.ViewModels;
using GarreTor.Utilities;
using GarreTor.Utilities.OutputWriters;

namespace GarreTor.Registration
{
    using GarreTor.Interfaces;

    internal class RegistrationController
    {
        public const string SupportEmail = "support@vendor.example";

        private readonly MainWindowViewModel _view;
        private readonly System.Windows.Forms.Form _mainForm;
        /// <summary>
        /// Set when a run starts and cleared on completion; both the cancel-on-close handler and
        /// worker_ProgressChanged check it for null before use.
        /// </summary>
        private BusyRegisteringViewModel busyViewModel;

        public System.Windows.Forms.Form MainForm
        {
            get { return _mainForm; }
        }


        /// <summary>
        /// Errors such as an unhandled action state are written to the trace output, not shown to
        /// the user.
        /// </summary>
        private readonly IOutputWriter log = new TraceOutputWriter();

        /// <summary>
        /// Subscribes to both view events here, so the controller must exist before the view raises
        /// WindowShown for the version check to run.
        /// </summary>
        public RegistrationController(MainWindowViewModel view, System.Windows.Forms.Form mainForm)
        {
            this._view = view;
            this._view.RequestRegistrationAction += this.view_RequestRegistrationAction;
            this._view.WindowShown += this._view_WindowShown;
            this._mainForm = mainForm;
        }

        void _view_WindowShown(object sender, EventArgs e)
        {
            // Only a key that is valid but not for the current version triggers the dialog; a key
            // that is not valid, or one for this version, shows nothing here.
            if(GarreTorKey.IsValid && !GarreTorKey.ForCurrentGarreTorVersion)
            {
                // Gets the user a chance to bump their trial or enter a new key if they didn't realize their
                // registration code was not valid for this version.
                var needNewKeyViewModel = new NeedNewKeyViewModel();
                var needWin = new frmNeedNewKey(needNewKeyViewModel);
                // Modal and owned by the main form, so the main window waits until the user
                // dismisses it.
                needWin.ShowDialog(MainForm);
            }
        }

        private void view_RequestRegistrationAction(object sender, EventArgs e)
        {
            // UseLicenseKey, UseLicenseFile and Unregister all go through the same background
            // RegistrationProcess, and only UseExisting skips it. NoneSelected falls to the
            // default branch and is only logged.
            switch (this._view.Registration.State)
            {
                case RegistrationActionState.UseExisting:
                    this.UseExistingLicense();
                    break;

                case RegistrationActionState.UseLicenseKey:
                case RegistrationActionState.UseLicenseFile:
                case RegistrationActionState.Unregister:
                    this.RegisterGarreTor();
                    break;

                default:
                    this.log.WriteError("Unhandled registration state in main controller: " + this._view.Registration.State);
                    break;
            }

            // Runs right after dispatch on every path; on the background path RunWorkerAsync has
            // already returned, so this happens before the registration itself finishes.
            this._view.Execute_LicenseAvailableUpdated();
        }

        private void RegisterGarreTor()
        {
            // We have to spin a background worker to while doing registration because it can take a few seconds
            // and we have to keep the UI alive (repaint the busy window, keep the "cancel button" clickable, etc.

            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // Required for CancelAsync in the close handler, because BackgroundWorker throws
            // InvalidOperationException from CancelAsync when cancellation support is off.
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // The registrar is given the view's proxy settings and the process is given the chosen
            // registration data; the process is what DoWork runs.
            var webRegistrar = new WebServerRegistrar(_view.Proxy);
            var activeProcess = new RegistrationProcess(webRegistrar, _view.Registration);

            this.busyViewModel = new BusyRegisteringViewModel();

            // cancelWorkerOnClose is declared before it is assigned so the lambda can unsubscribe itself. Closing
            // the busy window cancels a running worker once.
            EventHandler cancelWorkerOnClose = null;
            cancelWorkerOnClose = (sender, e) =>
                                  {
                                      if (this.busyViewModel != null)
                                      {
                                          this.busyViewModel.RequestClose -= cancelWorkerOnClose;

                                          if (worker != null && worker.IsBusy)
                                          {
                                              worker.CancelAsync();
                                          }
                                      }
                                  };
            this.busyViewModel.RequestClose += cancelWorkerOnClose;

            worker.ProgressChanged += this.worker_ProgressChanged;
            // Progress reported by the process is forwarded through the worker, which raises
            // ProgressChanged through the synchronization context of the thread that called
            // RunWorkerAsync. A start from the UI thread therefore lets worker_ProgressChanged
            // touch the busy view model directly.
            activeProcess.ProgressChanged += worker.ReportProgress;

            var busyForm = new frmBusyRegistering(this.busyViewModel);
            this.busyViewModel.CenterOnForm(_mainForm);

            // Shown modeless with the main form as owner, so the UI thread keeps processing
            // messages while the worker runs.
            busyForm.Show(this._mainForm);
            // Started last, after the busy window and all handlers are in place, so no progress or
            // completion event can arrive before its receiver exists.
            worker.RunWorkerAsync(activeProcess);
        }

        /// <summary>
        /// Ends the flow by asking the view to close, leaving the existing license as it is.
        /// </summary>
        private void UseExistingLicense()
        {
            // Since we're not going to write anything to disk, we don't have to spin off a background worker thread, or
            // worry about using a process object to abstract all the registration details away.
            this._view.Execute_RequestClose(this, EventArgs.Empty);
        }

        #region registration/licensing logic

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the RegistrationProcess passed to RunWorkerAsync; any other argument
            // leaves e.Result null, which the completion handler reports as the generic
            // null-result error.
            var process = e.Argument as RegistrationProcess;

            if (process != null)
            {
                // We sleep here intentionally because we don't want the progress window to be dismissed too
                // quickly.
                System.Threading.Thread.Sleep(1000);

                // Register runs to completion whatever the cancellation state; a cancel request
                // only decides whether its result is used.
                Tuple<RegistrationResult, string> results = process.Register();
                // The process travels with its result so ConstructErrorMessage can name the
                // license file in file errors.
                e.Result = new Tuple<Tuple<RegistrationResult, string>, RegistrationProcess>(results, process);

                var worker = sender as BackgroundWorker;
                // Setting Cancel from CancellationPending after the work means a close during
                // registration discards the result; the completion handler then sees Cancelled and
                // shows nothing.
                if (worker != null)
                    e.Cancel = worker.CancellationPending;
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.busyViewModel != null)
            {
                // Only string user states are shown; progress reported without a string message
                // changes nothing.
                var progress = e.UserState as string;
                if (progress != null)
                {
                    this.busyViewModel.Execute_UpdateMessage(progress);
                }
            }
        }

        /// <summary>
        /// Called when the supporting background worker is finished with registration/licensing logic
        /// and reports the results back to us via the <see cref="RunWorkerCompletedEventArgs"/> parameter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The busy window is closed before any dialog appears. busyViewModel is cleared so late
            // progress reports are ignored.
            BusyRegisteringViewModel bmodel = this.busyViewModel;

            if (bmodel != null)
            {
                bmodel.Execute_RequestClose(this, EventArgs.Empty);
                this.busyViewModel = null;
            }

            // Reading e.Result on a cancelled run throws InvalidOperationException, so this check
            // must stay ahead of it; a cancelled run also leaves the main view open.
            if (e.Cancelled)
                return;

            var tupleResult = e.Result as Tuple<Tuple<RegistrationResult, string>, RegistrationProcess>;

            if (tupleResult != null)
            {
                // On success the key is refreshed before its values are read for the dialog, and
                // the whole registration view is closed afterwards.
                if (tupleResult.Value1.Value1 == RegistrationResult.Success)
                {
                    GarreTorKey.Refresh();

                    // Key details are included only when the refreshed key reports it is on the
                    // machine; otherwise the success dialog gets an empty extra message.
                    string extraInfo = GarreTorKey.IsOnMachine
                                           ? String.Format("License Key: {0} for GarreTor {1}{2}{3}",
                                                           GarreTorKey.LicenseKey, GarreTorKey.GetEditionStr(),
                                                           Environment.NewLine, GarreTorKey.ConsoleLicenseInformation)
                                           : String.Empty;
                    var successViewModel = new RegistrationSuccessViewModel(extraInfo);
                    var success = new frmSuccess(successViewModel);
                    success.ShowDialog();
                    this._view.Execute_RequestClose(this, EventArgs.Empty);
                    return;
                }

                string errorMessage = this.ConstructErrorMessage(tupleResult.Value1, tupleResult.Value2);

                // Unknown errors and lost connectivity get the dedicated failure window, and every
                // other failure code uses the generic message box. Either way the registration
                // view stays open for another attempt.
                if (tupleResult.Value1.Value1 == RegistrationResult.UnknownError ||
                    tupleResult.Value1.Value1 == RegistrationResult.NoInternetAccess)
                {
                    var failedViewModel = new FailedToRegisterViewModel(errorMessage);
                    var failedWin = new frmFailedToRegister(failedViewModel);
                    failedWin.ShowDialog();
                    return;
                }

                var messageViewModel = new CustomMessageBoxViewModel("Registration Error", errorMessage, "&Continue");
                var messageWin = new frmCustomMessage(messageViewModel);
                messageWin.ShowDialog();
                return;
            }

            // Reached when the worker produced no result tuple, for example when the DoWork
            // argument was not a RegistrationProcess.
            const string genericErrorMessage = "While attempting to figure out what happened, we discovered that the" +
                                               " result was null. Please contact support for further assistance.";
            var genericViewModel = new CustomMessageBoxViewModel("Registration Error", genericErrorMessage, "&Continue");
            var genericWin = new frmCustomMessage(genericViewModel);
            genericWin.ShowDialog();
        }

        /// <summary>
        /// Maps a result code to user text: Success yields null, several codes share one message,
        /// and a code not listed throws ArgumentOutOfRangeException. context may be null, in which
        /// case the file messages omit the file name.
        /// </summary>
        private string ConstructErrorMessage(Tuple<RegistrationResult, string> result, RegistrationProcess context)
        {
            string errorDescription = null;

            switch (result.Value1)
            {
                case RegistrationResult.UnknownError:
                case RegistrationResult.GeneralFailure:
                    const string unknownError = "An unknown error happened.";
                    // Example: GeneralFailure with detail "timeout" gives "An unknown error
                    // happened. Message: timeout"; with no detail, only the first sentence is
                    // shown.
                    errorDescription = unknownError + (String.IsNullOrEmpty(result.Value2)
                                                           ? String.Empty
                                                           : " Message: " + result.Value2);
                    break;

                case RegistrationResult.Success:
                    return null;

                case RegistrationResult.InvalidURI:
                    errorDescription = "The server name and server port entered do not form a valid URI." +
                                       " Contact " + RegistrationController.SupportEmail + " for further assistance.";
                    break;

                case RegistrationResult.NoInternetAccess:
                    errorDescription =
                        "The registration program was unable to register. " +
                        "Make sure the machine is connected to the Internet, and try again. " +
                        "If the machine cannot be connected to the Internet (or is behind a proxy server), " +
                        "try downloading a license file (on a different machine) and registering with a license file. " +
                        "Finally, if everything else fails, please contact " + RegistrationController.SupportEmail +
                        " with a description of the problem.";
                    break;

                case RegistrationResult.LicenseFileMissing:
                    if(null != context)
                        errorDescription = "The license file '" + context.LicenseFile + "' either doesn't exist or is inaccessible.";
                    else
                        errorDescription = "The license file either doesn't exist or is inaccessible.";
                    break;
                case RegistrationResult.LicenseFileUnreadable:
                    if(null != context)
                        errorDescription = "The license file '" + context.LicenseFile + "' cannot be read.";
                    else
                        errorDescription = "The license file cannot be read.";
                    break;
                case RegistrationResult.LicenseKeyMissing:
                case RegistrationResult.ServerErrorLicenseNotFound:
                    errorDescription = 
                        String.Format(
                        "The license key you entered does not exist. Please make sure that it matches the key you received in your email, and try again.{0}" +
                        "You can view all of your keys at http://www.vendor.example/user/keys{0}{0}" +
                        "Any problems? Please send us a support request at {0}http://www.vendor.example/support/ticket", Environment.NewLine);
                    break;
                case RegistrationResult.LicenseKeyUnauthorized:
                    errorDescription = "Your account does not have access to that key. " + 
                        "Please log in as the owner of the key and try again. If you think this is an error, please contact our support team at support@vendor.example";
                    break;
                case RegistrationResult.CannotDetermineEdition:
                    errorDescription = "We could not determine whether the key was for GarreTor Complete or GarreTor Classic. Please contact support@vendor.example for assistance.";
                    break;
                case RegistrationResult.CannotDetermineConfirmationCode:
                    errorDescription = "We were unable to determine the confirmation code for this key." +
                                       " Please contact " + SupportEmail + " with your keycode to complete the registration process.";
                    break;
                case RegistrationResult.LicenseKeyNotActive:
                    errorDescription = "The key you entered is not active. Please contact support@vendor.example for further assistance.";
                    break;
                case RegistrationResult.TrialExpired:
                case RegistrationResult.KeyExpired:
                    errorDescription = "Failed to register GarreTor because this trial key has expired. "+
                                        "Please purchase the full edition of GarreTor at http://www.vendor.example to continue using GarreTor.";
                    break;
                case RegistrationResult.NoLicenseKeyProvided:
                    errorDescription = "No key was provided to register with. " +
                                       "Please enter your key before you press the 'Register' button.";
                    break;
                case RegistrationResult.UnavailableLicenseFileFormat:
                case RegistrationResult.DataPacketTooShort:
                case RegistrationResult.DataPacketTooLong:
                case RegistrationResult.KeyChecksumFail:
                case RegistrationResult.LicenseFileInvalidData:
                    errorDescription = "The license file has invalid data. Please redownload it and try again.";
                    break;
                case RegistrationResult.RegistrationError:
                    errorDescription = "Failed to register GarreTor. Try running the registration program again. " +
                                       "If you still encounter this problem, please contact "+ SupportEmail;
                    break;
                case RegistrationResult.RegistrationKeyDoesNotMatchCode:
                    errorDescription = "Failed to register GarreTor because the confirmation code did not validate the license key."+
                                       " Please contact support@vendor.example for further assistance.";
                    break;
                case RegistrationResult.InvalidKey:
                case RegistrationResult.ServerErrorLicenseNotEligible:
                    errorDescription = "Failed to register GarreTor because the entered license key is not for the installed version of GarreTor.";
                    break;
                case RegistrationResult.UnexpectedStatusCode:
                    // The result's second value is inserted as is after "Code:".
                    errorDescription = "There was an error while attempting to register your license. Code: "+result.Value2+". " +
                                        "Please contact GarreTor support for further assistance.";
                    break;
                case RegistrationResult.CouldNotFindBootstrapper:
                    const string bootstrapperFile = "adminbootstrapper.exe";
                    // Hardcoding this in case it changes. We want to know what file is going to be installed,
                    // not what the path to the reg exe might be later in life.
                    string bootstrapperPath = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        bootstrapperFile);
                    // The path is the executing assembly's folder plus the fixed file name, so an
                    // assembly in folder X shows X\adminbootstrapper.exe in the message.
                    errorDescription = "The registration program was unable to locate the bootstrapper program that installs the license key. " +
                        "Make sure that '"+bootstrapperPath+"' exists, and email the GarreTor support team if it does not.";
                    break;
                case RegistrationResult.KeyIsSample:
                    errorDescription = "The license is a sample license and cannot be registered. Please register a purchased license.";
                    break;
                case RegistrationResult.ServerErrorGivenLicenseInvalid:
                case RegistrationResult.ServerErrorLicenseExpired:
                case RegistrationResult.ServerErrorReplacementCodeMissing:
                case RegistrationResult.ServerErrorReplacementLicenseInvalid:
                case RegistrationResult.ServerErrorMaximumReplacementsUsed:
                    // Concatenating the enum writes its member name, so the user sees which server
                    // refusal occurred, for example ServerErrorLicenseExpired.
                    errorDescription = "The registration server refused the license key you entered (" + result.Value1 + "). " +
                                       "Please contact " + SupportEmail + " for further assistance.";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("result.Value1",
                                                          "Unexpected RegistrationResult: " + result.Value1.ToString());
            }

            return errorDescription;
        }

        #endregion
    }
}
