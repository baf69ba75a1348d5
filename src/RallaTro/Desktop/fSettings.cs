/*
 * Dialog for the auto-update setting: it loads the setting from the registry when built and writes
 * it back only when OK is clicked, while Cancel closes without writing.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Program settings: the automatic update check at start, kept in HKCU\SOFTWARE\WELTEREX\AutoUpdate
    /// ("1" on, "0" off; a missing value counts as on, as fMain.AutoUpdate reads it).
    /// </summary>
    public class fSettings : Form
    {
        private CheckBox cbAutoUpdate;
        private Button bOK;
        private Button bCancel;

        public fSettings()
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
            this.Text = Translations.Translate("SETTINGS");
            cbAutoUpdate.Text = Translations.Translate("AUTOUPDATE");
            bOK.Text = Translations.Translate("OK");
            bCancel.Text = Translations.Translate("CANCEL");
            // A missing value defaults to "1", so the box starts checked, and any stored text
            // other than "1" counts as off.
            cbAutoUpdate.Checked = Key().GetValue("AutoUpdate", "1").ToString() == "1";
        }

        private static RegistryKey Key()
        {
            // CreateSubKey opens the key or creates it if it is absent.
            return Registry.CurrentUser.CreateSubKey(string.Join("\\", new[] { "SOFTWARE", "WELTEREX" }));
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            Key().SetValue("AutoUpdate", cbAutoUpdate.Checked ? "1" : "0");
            // bOK has no DialogResult of its own, so this line, after the write, is what closes
            // the dialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            cbAutoUpdate = new CheckBox();
            bOK = new Button();
            bCancel = new Button();
            this.SuspendLayout();
            // 
            // cbAutoUpdate
            // 
            cbAutoUpdate.Location = new Point(12, 12);
            cbAutoUpdate.Name = "cbAutoUpdate";
            cbAutoUpdate.Size = new Size(300, 24);
            // 
            // bOK
            // 
            bOK.Location = new Point(156, 48);
            bOK.Name = "bOK";
            bOK.Size = new Size(75, 26);
            bOK.Click += new EventHandler(bOK_Click);
            // 
            // bCancel
            // 
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(237, 48);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 26);
            // 
            // fSettings
            // 
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(324, 86);
            this.Controls.Add(cbAutoUpdate);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fSettings";
            StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
