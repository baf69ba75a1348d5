/*
 * Keeps a setting as a raw byte array that the user loads from a file chosen in an open-file
 * dialog, and shows its size in a label beside Add and Clear buttons. A one-element array holding
 * 0 is the empty marker and shows as "---". A file is accepted only if its length is no more than
 * Size. CreateInterface must run before SetValue or SetVisibility, because those use the label and
 * panel it builds. Add, Clear and SetValue replace the whole array, and only the buttons mark the
 * setting as changed.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace RallaTro.Desktop.classes
{
    public class TTByteArrayProperty : TTProperty
    {
        /// <summary>
        /// The stored bytes, replaced whole on each load, clear or SetValue.
        /// </summary>
        private byte[] value;
        private TableLayoutPanel panel = null;
        private Label labelSize = null;
        private Button buttonAdd = null;
        private Button buttonClear = null;

        /// <summary>
        /// File-name pattern for the open dialog, taken from the FILTER attribute.
        /// </summary>
        private string filter;

        public TTByteArrayProperty() : base()
        {
            // With Size left at 0, buttonAdd_Click accepts only files of length 0.
            Size = 0;
            // Starts as the empty marker, a single zero byte.
            value = new byte[1];
            filter = "*.*";

        }


        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["FILTER"] != null)
            {
                filter = doc.Attributes["FILTER"].Value;
            }
        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            // One row of three columns: size label, Add button, Clear button.
            panel = new TableLayoutPanel();
            panel.RowCount = 1;
            panel.ColumnCount = 3;
            panel.AutoSize = true;
            labelSize = new Label();
            labelSize.Dock = DockStyle.Fill;
            labelSize.AutoSize = true;
            buttonAdd = new Button();
            buttonAdd.Text = WelteRex.Language.Translations.Translate("ADD");
            buttonAdd.Dock = DockStyle.Fill;
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            buttonClear = new Button();
            buttonClear.Text = WelteRex.Language.Translations.Translate("CLEAR");
            buttonClear.Dock = DockStyle.Fill;
            buttonClear.Click += new EventHandler(buttonClear_Click);

            panel.Controls.Add(labelSize, 0, 0);
            panel.Controls.Add(buttonAdd, 1, 0);
            panel.Controls.Add(buttonClear, 2, 0);

            NotChanged();
            // Goes into column 1 of the container's last row.
            Container.Controls.Add(panel, 1, Container.RowCount - 1);
        }

        void buttonClear_Click(object sender, EventArgs e)
        {
            // Clearing writes the empty marker rather than a zero-length array, so ChangeLabel
            // shows "---".
            value = new byte[1];
            ChangeLabel();
            Changed();
        }

        void buttonAdd_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                // The dialog filter is "description|pattern", and the pattern serves as both, e.g.
                // "*.bin|*.bin".
                f.Filter = filter + "|" + filter;
                if (f.ShowDialog() != DialogResult.OK)
                {
                    // A cancelled dialog leaves the setting unchanged.
                    return;
                }

                FileInfo info = new FileInfo(f.FileName);
                // File length in bytes is checked against Size; with Size 1024 a 2048-byte file is
                // refused and the old value kept.
                if (info.Length > Size)
                {
                    MessageBox.Show(WelteRex.Language.Translations.Translate("FILETOOBIG"));
                    return;
                }
                value = File.ReadAllBytes(f.FileName);
            }
            ChangeLabel();
            Changed();
        }


        public override byte[] GetValue()
        {
            return value;
        }



        public override void SetValue(byte[] value)
        {
            this.value = value;
            ChangeLabel();
            NotChanged();
        }


        public override bool Validate()
        {
            return true;
        }


        public override string GetText()
        {
            return "";
        }

        public override string GetPrettyText()
        {
            // The same text as the size label.
            return value.Length == 1 && value[0] == 0 ? "---" : value.Length.ToString() + " bytes";
        }


        /// <summary>
        /// Returns the current bytes, not a separately kept default.
        /// </summary>
        public override byte[] GetDefaultValue()
        {
            return value;
        }

        /// <summary>
        /// Fills the size label from the value: {0} gives "---", {0,0} gives "2 bytes", {5} gives
        /// "1 bytes". It needs the label built by CreateInterface.
        /// </summary>
        private void ChangeLabel()
        {
            if (value.Length == 1 && value[0] == 0)
            {
                labelSize.Text = "---";
                return;
            }
            labelSize.Text = value.Length.ToString() + " bytes";
        }


        /// <summary>
        /// Needs the panel from CreateInterface; while it is null this throws
        /// NullReferenceException.
        /// </summary>
        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            panel.Visible = p;
        }

    }
}
