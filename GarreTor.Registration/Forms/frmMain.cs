/*
 * Builds the registration window in code. Radio buttons write the chosen RegistrationActionState
 * to vm.Registration, text boxes and check boxes bind two-way to vm.Registration and vm.Proxy, and
 * each control's Enabled follows a flag on the main view model. An ErrorProvider shows validation
 * text, read through the view model's IDataErrorInfo indexer, beside the control mapped to each
 * property name. Buttons and links hand their clicks to the view model's Execute handlers.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.Forms;
using GarreTor.Utilities;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration
{
    /// <summary>
    /// The main window: choose a licence action, enter the key or licence file, and set the proxy
    /// the registration server is reached through.
    /// </summary>
    internal class frmMain : Form
    {
        private readonly MainWindowViewModel _vm;
        private readonly ErrorProvider _errors = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        /// <summary>
        /// Maps each property name passed to the view model's IDataErrorInfo indexer to the control
        /// whose error icon shows it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, Control> _errorControls = new System.Collections.Generic.Dictionary<string, Control>();

        public frmMain(MainWindowViewModel vm)
        {
            _vm = vm;
            Text = UtilityFunctions.GetStandardApplicationTitle("GarreTor Registration");
            ClientSize = new Size(480, 456);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var existing = Place(this, new Label(), 12, 10, 456);
            Bind(existing, "Text", vm, "ExistingLicenseKey");

            var license = Place(this, new GroupBox(), 12, 34, 456, "License");
            license.Height = 160;
            // The existing-licence and unregister choices are enabled only while
            // IsLicenseAvailable is true.
            AddState(license, "&Use the existing license", RegistrationActionState.UseExisting, 20, "IsLicenseAvailable");
            AddState(license, "Register with a license &key:", RegistrationActionState.UseLicenseKey, 46, null);
            AddState(license, "Register with a license &file:", RegistrationActionState.UseLicenseFile, 76, null);
            AddState(license, "U&nregister the license", RegistrationActionState.Unregister, 128, "IsLicenseAvailable");
            // The key box starts at x 200, where the 188-wide radio button placed at x 12 ends.
            var key = Place(license, new TextBox(), 200, 44, 220);
            Bind(key, "Text", vm.Registration, "LicenseKey", true);
            Bind(key, "Enabled", vm, "EnableLicenseKeyEntry");
            var file = Place(license, new TextBox(), 30, 100, 320);
            Bind(file, "Text", vm.Registration, "LicenseFileName", true);
            Bind(file, "Enabled", vm, "EnableLicenseFileNameEntry");
            var browse = Place(license, new Button(), 356, 98, 84, "&Browse...");
            Bind(browse, "Enabled", vm, "EnableLicenseFileNameEntry");
            // Writing the chosen name into the text box lets its two-way binding pass it on to
            // LicenseFileName. A cancelled dialog leaves the box as it was.
            browse.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        file.Text = dialog.FileName;
                    }
                }
            };

            var proxy = Place(this, new GroupBox(), 12, 202, 456, "Proxy server");
            proxy.Height = 186;
            var useProxy = Place(proxy, new CheckBox(), 12, 20, 430, "Connect through a &proxy server");
            Bind(useProxy, "Checked", vm.Proxy, "UseProxyInfo", true);
            var useIE = Place(proxy, new CheckBox(), 30, 46, 410, "Use the &Internet Explorer proxy settings");
            Bind(useIE, "Checked", vm.Proxy, "UseIEProxy", true);
            Bind(useIE, "Enabled", vm, "EnableProxyLoginInfoEntry");
            AddField(proxy, "Server:", 76, "ServerName", "EnableProxyConnectInfoEntry");
            AddField(proxy, "Port:", 102, "ServerPort", "EnableProxyConnectInfoEntry");
            AddField(proxy, "Login:", 128, "LoginName", "EnableProxyLoginInfoEntry");
            var password = AddField(proxy, "Password:", 154, "LoginPassword", "EnableProxyLoginInfoEntry");
            password.PasswordChar = '*';

            AddLink(this, "Buy GarreTor", 12, 398, 120, "http://www.vendor.example", vm.Execute_LinkClicked);
            AddLink(this, "View your keys", 12, 422, 120, "http://www.vendor.example/user/keys", vm.Execute_LinkClicked);

            var register = AddButton(this, "&Register", 282, 416);
            Bind(register, "Enabled", vm, "IsValid");
            register.Click += vm.Execute_RequestRegistrationAction;
            var cancel = AddButton(this, "Cancel", 378, 416);
            cancel.Click += vm.Execute_RequestClose;
            AcceptButton = register;
            CancelButton = cancel;

            // The "State" error is shown on the whole License group box, since no single radio
            // button holds the state.
            _errorControls["State"] = license;
            _errorControls["LicenseKey"] = key;
            _errorControls["LicenseFileName"] = file;
            // Only changes raised by the main view model refresh the error icons. The call in the
            // constructor shows any errors present from the start.
            vm.PropertyChanged += (s, e) => ShowErrors();
            ShowErrors();

            vm.WireupFormEvents(this);
        }

        private void AddState(Control parent, string text, RegistrationActionState state, int y, string enabledBy)
        {
            var button = Place(parent, new RadioButton(), 12, y, 188, text);
            // Checked is set before the handler is attached, so the starting selection writes
            // nothing back.
            button.Checked = _vm.Registration.State == state;
            if (enabledBy != null)
            {
                // Choices with a bound Enabled flag take the full row width, as no text box sits
                // beside them.
                button.Width = 430;
                Bind(button, "Enabled", _vm, enabledBy);
            }
            button.CheckedChanged += (s, e) =>
            {
                // CheckedChanged fires both on the button losing its check and on the one gaining
                // it. Only the button gaining it sets State, so the state never flips back to the
                // old choice.
                if (button.Checked)
                {
                    _vm.Registration.State = state;
                }
            };
        }

        private TextBox AddField(Control parent, string label, int y, string member, string enabledBy)
        {
            // The label sits 3 pixels lower to line up with the text box's text, and its 70-pixel
            // width ends at x 100, where the box begins.
            Place(parent, new Label(), 30, y + 3, 70, label);
            var box = Place(parent, new TextBox(), 100, y, 200);
            Bind(box, "Text", _vm.Proxy, member, true);
            Bind(box, "Enabled", _vm, enabledBy);
            // The proxy property name doubles as the error key, so ShowErrors asks the main view
            // model for that name.
            _errorControls[member] = box;
            return box;
        }

        private void ShowErrors()
        {
            foreach (var pair in _errorControls)
            {
                // A null error becomes an empty string, which clears the control's icon.
                _errors.SetError(pair.Value, ((IDataErrorInfo)_vm)[pair.Key] ?? string.Empty);
            }
        }
    }
}
