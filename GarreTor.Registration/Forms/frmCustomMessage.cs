/*
 * Builds a dialog whose title, message, button texts and button visibility all come from the view
 * model through one-way bindings. The button the user clicks becomes the dialog's result.
 */
using System.Drawing;
using System.Windows.Forms;
using GarreTor.Registration.ViewModels;
using static GarreTor.Registration.Forms.FormLayout;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// A message box with a title, a message whose links can be clicked, and one or two buttons.
    /// </summary>
    internal class frmCustomMessage : Form
    {
        public frmCustomMessage(CustomMessageBoxViewModel vm)
        {
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            Bind(this, "Text", vm, "WindowTitle");

            var message = Place(this, new RichTextBox { ReadOnly = true, DetectUrls = true, BorderStyle = BorderStyle.None }, 12, 12, 396);
            message.Height = 130;
            // Matching the form's colour makes the borderless read-only box look like a plain
            // label.
            message.BackColor = BackColor;
            Bind(message, "Text", vm, "MessageText");
            message.LinkClicked += vm.Execute_LinkClicked;

            // No text is passed, so the button stays blank until the binding reads YesButtonText.
            var yes = AddButton(this, null, 318, 156);
            // A button with a DialogResult closes a modal form with that result when clicked.
            yes.DialogResult = DialogResult.Yes;
            Bind(yes, "Text", vm, "YesButtonText");
            Bind(yes, "Visible", vm, "ShowYesButton");
            var no = AddButton(this, null, 222, 156);
            no.DialogResult = DialogResult.No;
            Bind(no, "Text", vm, "NoButtonText");
            Bind(no, "Visible", vm, "ShowNoButton");
            AcceptButton = yes;

            vm.WireupFormEvents(this);
        }
    }
}
