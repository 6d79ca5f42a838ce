/*
 * Shows an unhandled exception to the user as a formatted report and lets them send it, with a
 * description and e-mail address, to a bug tracker. The two-argument constructor builds the report
 * text once from the exception chain, environment and license key, and stores it with the
 * exception. The submit handler reuses both to fill a BugReport and reports success or failure in
 * the window's labels. Closing writes the e-mail box back to user settings, so the address typed
 * here is prefilled next time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GarreTor.Utilities;
using GarreTor.Explorer.Controllers;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Explorer.Utilities;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow
    {
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Set only by the two-argument constructor; the submit handler reads both fields.
        /// </summary>
        private Exception _exception;
        private string _exceptionText;
        /// <summary>
        /// Captured when the window object is created, so the report's Date/Time is when the window
        /// was made, not when the report is sent.
        /// </summary>
        private readonly DateTime _errorDateTime = DateTime.Now;
        private readonly Version _version = new Version(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

        public ErrorWindow()
        {
            InitializeComponent();

            // Registered in the base constructor so that both constructors persist the e-mail
            // address on close.
            Closing += ErrorWindow_Closing;
        }

        public ErrorWindow(Exception ex, bool mustTerminate)
            : this()
        {
            _exception = ex;

            if (mustTerminate)
                btnContinue.IsEnabled = false;

            string innerExceptionText = string.Empty;

            // Walks the InnerException chain from the outermost inner exception inward, adding one
            // block (type, message, stack trace) per level; with two nested inner exceptions you
            // get two blocks in that order, and none when InnerException is null.
            for (Exception innerException = _exception.InnerException;
                 innerException != null;
                 innerException = innerException.InnerException)
            {
                innerExceptionText += "---- Inner Exception ----" + Environment.NewLine +
                                      innerException.GetType() + Environment.NewLine +
                                      innerException.Message + Environment.NewLine + Environment.NewLine +
                                      innerException.StackTrace + Environment.NewLine + Environment.NewLine;
            }

            var licenseInfo = string.Empty;
            // Any exception while reading the license key values is swallowed and replaced by a
            // fixed message, so the report text is still built.
            try
            {
                licenseInfo = "Customer number:\thttp://licensing.example/admin/user/" + GarreTorKey.CustomerNumber + Environment.NewLine +
                              "Key Version:\t\t" + GarreTorKey.GetEditionStr() + " " + GarreTorKey.ForMajorVersion + "." + GarreTorKey.ForMinorVersion + Environment.NewLine +
                              "Product Key:\t\t" + GarreTorKey.LicenseKey + Environment.NewLine;
            }
            catch (Exception)
            {
                licenseInfo = "License Key information was not available.";
            }

            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, which selects the x86 or
            // x64 suffix; the date uses day, abbreviated month name, year and 24-hour time.
            _exceptionText = "NCE Version:\t\t" + _version + Environment.NewLine +
                             "Date/Time:\t\t" + _errorDateTime.ToString("dd-MMM-yyyy HH:mm:ss") + Environment.NewLine +
                             "Framework loaded:\t" + Environment.Version + (4 == IntPtr.Size ? " x86" : " x64") + Environment.NewLine + 
                             "Operating system:\t" + Environment.OSVersion + Environment.NewLine +
                             "Customer Email:\t" + (String.IsNullOrEmpty(CustomerEmail) ? "Not provided" : CustomerEmail) + Environment.NewLine +
                             licenseInfo + Environment.NewLine +
                             "Exception Type:\t" + _exception.GetType() + Environment.NewLine +
                             "Exception Message:" + Environment.NewLine + _exception.Message + Environment.NewLine +
                             "Stack Trace:" + Environment.NewLine + Environment.NewLine + _exception.StackTrace + Environment.NewLine +
                             innerExceptionText +
                             "---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ----";

            // The same text is shown here and later appended to the report's ExtraInformation.
            exceptionInfo.Text = _exceptionText;
            // Prefilled from the stored user property that ErrorWindow_Closing writes back.
            txtUserEmail.Text = PersistenceHelper.GetUserPropertyValue("userEmail");
            txtUserEmail.Focus();
        }

        private void btnSubmitBug_Click(object sender, RoutedEventArgs e)
        {
            lblMsgTitle.Text = "Sending Error Report...";
            lblMsgContent.Text = "";
            // Disabled before sending so further clicks cannot start another submission.
            btnSubmitBug.IsEnabled = false;

            // The saved cursor is restored in the finally block whether Submit succeeds or throws.
            var currentCursor = Cursor;
            Cursor = Cursors.Wait;
            InvalidateVisual();

            try
            {                     
                // The tracker's scoutSubmit.asp address is the BugTracker setting of the program's .config.
                var url = System.Configuration.ConfigurationManager.AppSettings["BugTracker"];
                var bugReport = new BugReport(url, "Inbox Watchers");
                bugReport.Project = "Inbox";
                bugReport.Area = "Undecided";
                bugReport.SetException(_exception, _version.ToString());
                // The user's description comes first, followed by the full text built in the
                // constructor.
                bugReport.ExtraInformation = "Details given by user:" + Environment.NewLine +
                                             txtUserDescription.Text + Environment.NewLine + Environment.NewLine +
                                             _exceptionText;

                bugReport.AppendAssemblyList();
                bugReport.ForceNewBug = true;
                bugReport.DefaultMsg = "Thank you for alerting us about this issue. We will review the report and get back with you as soon as possible.";

                // The report's e-mail is the one typed into the e-mail box, left unset when empty.
                CustomerEmail = txtUserEmail.Text;
                if(!string.IsNullOrEmpty(CustomerEmail)) bugReport.Email = CustomerEmail;

                bugReport.AppendConfigInformation(MainWindowController.ApplicationSettings, MainWindowController.StaticCurrentProject);
                // Submit runs synchronously; its returned string is shown as the message content,
                // and anything it throws is handled by the catch below.
                var result = bugReport.Submit();

                lblMsgContent.Text = result;
                lblMsgTitle.Foreground = System.Windows.Media.Brushes.Green;
                lblMsgTitle.Text = "Error report sent successfully.";

                //Error was successfully submitted, hide the unnecessary controls
                txtUserEmail.IsEnabled = false;
                txtUserEmail.Visibility = Visibility.Hidden;
                lblUserEmail.Visibility = Visibility.Hidden;
                txtUserDescription.IsEnabled = false;
                txtUserDescription.Visibility = Visibility.Hidden;
                userDescriptionTitle.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                lblMsgTitle.Foreground = System.Windows.Media.Brushes.Red;
                lblMsgTitle.Text = "Failed to submit error report.";

                // A name-resolution failure is recognised by its message prefix, ignoring case,
                // and shown as a no-connection message; any other failure shows its raw message.
                if(ex.Message.StartsWith("the remote name could not be resolved",System.StringComparison.InvariantCultureIgnoreCase))
                {
                    lblMsgContent.Text = "GarreTor.Explorer was unable to connect to the internet.";
                }
                else
                {
                    lblMsgContent.Text = ex.Message;    
                }
            }
            finally
            {
                Cursor = currentCursor;
            }
        }

        private void btnQuitProgram_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true hands that value back to the ShowDialog caller; Close
            // then raises Closing, which saves the e-mail.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Stores the e-mail box text and saves application settings only when SetUserPropertyValue
        /// returns true; any exception is ignored and e.Cancel is never set, so closing always
        /// proceeds.
        /// </summary>
        private void ErrorWindow_Closing(object sender, CancelEventArgs e)
        {      
            try
            {
                if (PersistenceHelper.SetUserPropertyValue("userEmail", txtUserEmail.Text))
                    MainWindowController.ApplicationSettings.Save();
            }
            catch { }
        }
    }
}
