/*
 * Shows a status label and a marquee bar while the view model works, and lets the user stop it.
 */
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.ViewModels;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// Shows what the registration is doing while it runs; closing it cancels the registration.
    /// </summary>
    internal class frmBusyRegistering : Form
    {
        public frmBusyRegistering(BusyRegisteringViewModel vm)
        {
            Text = "Registering GarreTor";
            ClientSize = new Size(360, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;

            var status = Place(this, new Label(), 12, 12, 336, "Registering...");
            // Each UpdateMessage carries its text in a ParameterizedEventArgs<string>, which
            // replaces the "Registering..." placeholder.
            vm.UpdateMessage += (s, e) => status.Text = ((ParameterizedEventArgs<string>)e).Value;
            Place(this, new ProgressBar { Style = ProgressBarStyle.Marquee }, 12, 38, 336);
            var cancel = AddButton(this, "Cancel", 258, 68);
            cancel.Click += vm.Execute_RequestClose;
            // Setting CancelButton makes Esc click Cancel too, so both reach Execute_RequestClose.
            CancelButton = cancel;

            // The view model is handed the form only after every control and handler exists.
            vm.WireupFormEvents(this);
        }
    }
}
