/*
 * Shows a fixed explanation, two links whose clicks the view model handles, and a Close button
 * that asks the view model to close the form.
 */
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.ViewModels;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// Tells the user that the installed key is not for this version of GarreTor.
    /// </summary>
    internal class frmNeedNewKey : Form
    {
        public frmNeedNewKey(NeedNewKeyViewModel vm)
        {
            Text = "New License Key Needed";
            ClientSize = new Size(400, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;

            var text = Place(this, new Label(), 12, 12, 376,
                             "Your license key is not valid for this version of GarreTor. Please get a new key for this version, or extend your trial.");
            // The explanation wraps within the 376-pixel width, so the label is made 50 pixels
            // tall to show every line.
            text.Height = 50;
            // AddLink stores each address in its link's Tag, and both links share the one click
            // handler.
            AddLink(this, "View your keys", 12, 70, 376, "http://www.vendor.example/user/keys", vm.Execute_LinkClicked);
            AddLink(this, "Buy GarreTor or extend your trial", 12, 92, 376, "http://www.vendor.example", vm.Execute_LinkClicked);
            var close = AddButton(this, "&Close", 298, 116);
            close.Click += vm.Execute_RequestClose;
            // Enter and Esc both click Close, so each also reaches Execute_RequestClose.
            AcceptButton = CancelButton = close;

            vm.WireupFormEvents(this);
        }
    }
}
