/*
 * Lists the languages from TTLanguages with their icons, preselects the current one and, on OK or
 * a double-click, stores the chosen item's short name as the selected language.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Choice of the interface language. It runs before the language files are checked, so it uses
    /// no Translations.
    /// </summary>
    public class fLanguage : Form
    {
        private ListView lvLanguages;
        private ImageList ilIcons;
        private Button bOK;
        private Button bCancel;

        public fLanguage()
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
            foreach (TTLanguageInfo li in TTLanguages.Languages)
            {
                // Languages without an icon still get an item, whose image key then matches no
                // image and shows none.
                if (li.Icon != null)
                    ilIcons.Images.Add(li.ShortName, li.Icon);
                // The first argument becomes the item's Name, which bOK_Click passes to
                // SetSelectedLanguage.
                lvLanguages.Items.Add(li.ShortName, li.LongName, li.ShortName);
            }
            if (TTLanguages.SelectedIndex < lvLanguages.Items.Count)
                lvLanguages.Items[TTLanguages.SelectedIndex].Selected = true;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            // With nothing selected, OK or a double-click does nothing and the dialog stays open.
            if (lvLanguages.SelectedItems.Count == 0)
                return;
            TTLanguages.SetSelectedLanguage(lvLanguages.SelectedItems[0].Name);
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            lvLanguages = new ListView();
            ilIcons = new ImageList();
            bOK = new Button();
            bCancel = new Button();
            this.SuspendLayout();
            // 
            // lvLanguages
            // 
            lvLanguages.HideSelection = false;
            lvLanguages.Location = new Point(12, 12);
            lvLanguages.MultiSelect = false;
            lvLanguages.Name = "lvLanguages";
            lvLanguages.Size = new Size(260, 150);
            lvLanguages.SmallImageList = ilIcons;
            lvLanguages.View = View.List;
            lvLanguages.DoubleClick += new EventHandler(bOK_Click);
            // 
            // bOK
            // 
            bOK.Location = new Point(116, 172);
            bOK.Name = "bOK";
            bOK.Size = new Size(75, 26);
            bOK.Text = "OK";
            bOK.Click += new EventHandler(bOK_Click);
            // 
            // bCancel
            // 
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(197, 172);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 26);
            bCancel.Text = "Cancel";
            // 
            // fLanguage
            // 
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(284, 210);
            this.Controls.Add(lvLanguages);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fLanguage";
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Language";
            this.ResumeLayout(false);
        }
    }
}
