/*
 * A modal dialog whose buttons close it through their DialogResult; the caller then reads
 * searchTxt.
 */
using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Asks for the text searched for in the selected subtree.
    /// </summary>
    public class fSearch : Form
    {
        private TextBox tbSearch;
        private Button bOK;
        private Button bCancel;

        public fSearch()
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
            // The designer sets no texts, so the caption and both buttons get their translated
            // texts here.
            this.Text = Translations.Translate("SEARCH");
            bOK.Text = Translations.Translate("OK");
            bCancel.Text = Translations.Translate("CANCEL");
        }

        public string searchTxt
        {
            get { return tbSearch.Text; }
        }

        private void InitializeComponent()
        {
            tbSearch = new TextBox();
            bOK = new Button();
            bCancel = new Button();
            this.SuspendLayout();
            // 
            // tbSearch
            // 
            tbSearch.Location = new Point(12, 12);
            tbSearch.Name = "tbSearch";
            tbSearch.Size = new Size(260, 20);
            // 
            // bOK
            // 
            bOK.DialogResult = DialogResult.OK;
            bOK.Location = new Point(116, 44);
            bOK.Name = "bOK";
            bOK.Size = new Size(75, 26);
            // 
            // bCancel
            // 
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(197, 44);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 26);
            // 
            // fSearch
            // 
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(284, 82);
            this.Controls.Add(tbSearch);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fSearch";
            StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
