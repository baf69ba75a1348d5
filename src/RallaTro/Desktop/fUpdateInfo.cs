/*
 * Dialog showing the current and the newer version; it only returns OK or Cancel through its
 * buttons and acts on neither.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Tells of a newer version on the update page; OK goes to its download.
    /// </summary>
    public class fUpdateInfo : Form
    {
        private Label lInfo;
        private Button bOK;
        private Button bCancel;

        public fUpdateInfo(Version site, Version current)
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
            this.Text = Translations.Translate("CHECKUPDATE");
            lInfo.Text = string.Format("{0}\n{1} -> {2}", Translations.Translate("NEWVERSION"), current, site);
            bOK.Text = Translations.Translate("OK");
            bCancel.Text = Translations.Translate("CANCEL");
        }

        private void InitializeComponent()
        {
            lInfo = new Label();
            bOK = new Button();
            bCancel = new Button();
            this.SuspendLayout();
            // 
            // lInfo
            // 
            lInfo.Location = new Point(12, 12);
            lInfo.Name = "lInfo";
            lInfo.Size = new Size(300, 48);
            // 
            // bOK
            // 
            bOK.DialogResult = DialogResult.OK;
            bOK.Location = new Point(156, 68);
            bOK.Name = "bOK";
            bOK.Size = new Size(75, 26);
            // 
            // bCancel
            // 
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(237, 68);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 26);
            // 
            // fUpdateInfo
            // 
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(324, 106);
            this.Controls.Add(lInfo);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fUpdateInfo";
            StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
