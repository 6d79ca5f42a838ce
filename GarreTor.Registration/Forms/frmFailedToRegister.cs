/*
 * Shows a fixed heading, the view model's Message, and an OK button that asks the view model to
 * close the form.
 */
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.ViewModels;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// Reports a registration that could not reach the server or failed for an unknown reason.
    /// </summary>
    internal class frmFailedToRegister : Form
    {
        public frmFailedToRegister(FailedToRegisterViewModel vm)
        {
            Text = "Registration Failed";
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;

            Place(this, new Label(), 12, 12, 396, "GarreTor could not be registered.");
            var message = Place(this, new Label(), 12, 38, 396);
            // Place keeps the control's default height, so the message label is made taller to
            // hold several wrapped lines.
            message.Height = 110;
            Bind(message, "Text", vm, "Message");
            var ok = AddButton(this, "OK", 318, 156);
            ok.Click += vm.Execute_RequestClose;
            // Enter and Esc both click OK, so each also reaches Execute_RequestClose.
            AcceptButton = CancelButton = ok;

            vm.WireupFormEvents(this);
        }
    }
}
