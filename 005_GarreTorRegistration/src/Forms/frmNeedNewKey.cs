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
            text.Height = 50;
            var keys = Place(this, new LinkLabel(), 12, 70, 376, "View your keys");
            keys.Tag = "http://www.vendor.example/user/keys";
            keys.LinkClicked += vm.Execute_LinkClicked;
            var buy = Place(this, new LinkLabel(), 12, 92, 376, "Buy GarreTor or extend your trial");
            buy.Tag = "http://www.vendor.example";
            buy.LinkClicked += vm.Execute_LinkClicked;
            var close = AddButton(this, "&Close", 298, 116);
            close.Click += vm.Execute_RequestClose;
            AcceptButton = CancelButton = close;

            vm.WireupFormEvents(this);
        }
    }
}
