/*
 * Shows a fixed success line, the view model's Message, and an OK button wired to
 * Execute_RequestClose.
 */
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.ViewModels;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// Reports a finished registration or unregistration, with the installed key's details.
    /// </summary>
    internal class frmSuccess : Form
    {
        public frmSuccess(RegistrationSuccessViewModel vm)
        {
            Text = "GarreTor Registration";
            ClientSize = new Size(400, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;

            Place(this, new Label(), 12, 12, 376, "The license action completed successfully.");
            var message = Place(this, new Label(), 12, 38, 376);
            // Place keeps the control's default height, so the message label is set to 50 pixels
            // to fit wrapped text.
            message.Height = 50;
            Bind(message, "Text", vm, "Message");
            var ok = AddButton(this, "OK", 298, 96);
            ok.Click += vm.Execute_RequestClose;
            // Enter and Esc both click OK, so each also reaches Execute_RequestClose.
            AcceptButton = CancelButton = ok;

            vm.WireupFormEvents(this);
        }
    }
}
