/*
 * Builds an input dialog from parameter XML and returns the typed values as XML. DisplayParams
 * reads each PARAM element and adds a row with its TEXT as a label and a masked text box holding
 * its ID. GetParams walks those rows back into an ADDITIONALPARAMS document of ID and VALUE pairs,
 * so it should be called after DisplayParams. When the form is shown, focus moves to the first
 * text box, and the two buttons close it with OK or Cancel.
 */
using WelteRex.Interface;
using WelteRex.Language;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace WelteRex.Communication
{
    /// <summary>
    /// Form for additional parameters serializations
    /// </summary>
    public class fAdditionalParams : Form
    {
        private IContainer components;
        private Panel pBtns;
        private Panel pFields;
        private TableLayoutPanel tpFields;
        private Button bDownload;
        private Button bClose;

        public fAdditionalParams()
        {
            InitializeComponent();
            Images.SetProperIcon(this);
            Translate();
        }

        /// <summary>
        /// prms must be well-formed XML or LoadXml throws. Each shown PARAM needs TEXT and ID
        /// attributes, or reading Value throws. Calling this again appends rows after the existing
        /// ones.
        /// </summary>
        public void DisplayParams(Operation op, string prms)
        {
            // Load XmlDocument
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(prms);
            foreach(XmlNode xn in xmlDoc.LastChild.SelectNodes("PARAM"))
            {
                // On Read only, a PARAM whose SHOWONREAD is "0" or "false" in any case gets no
                // row. Without the attribute the field is always shown.
                if (op==Operation.Download && xn.Attributes["SHOWONREAD"]!=null)
                {
                    string showOnReadValue = xn.Attributes["SHOWONREAD"].Value.ToUpper();
                    if (showOnReadValue == "0" || showOnReadValue == "FALSE")
                    {
                        continue;
                    }
                }
                // Update rows count
                tpFields.RowCount++;
                int numOfRow = tpFields.RowCount;

                // Set label
                var lLabel = new Label();
                lLabel.AutoSize = true;
                lLabel.Text = xn.Attributes["TEXT"].Value;
                tpFields.Controls.Add(lLabel, 0, numOfRow - 1);

                // Set password field
                var tbPasswordField = new TextBox();
                tbPasswordField.PasswordChar = '*';
                // The ID is kept in Tag so GetParams can pair each typed value with its parameter.
                tbPasswordField.Tag = xn.Attributes["ID"].Value;
                tpFields.Controls.Add(tbPasswordField, 1, numOfRow - 1);
            }
            // Set form height
            this.Height = tpFields.Height + pBtns.Height + 50;
        }

        /// <summary>
        /// Method returning additional params of user defined
        /// </summary>
        public XmlDocument GetParams()
        {
            // Declare xml document
            var xmlDoc = new XmlDocument();
            var xPrms = xmlDoc.CreateNode(XmlNodeType.Element, "ADDITIONALPARAMS", null);
            xmlDoc.AppendChild(xPrms);
            // Fields sit in rows 1 to RowCount-1. For example, two shown params give RowCount 3
            // and two PARAM elements. Params hidden on read are left out.
            for (int i = 1; i < tpFields.RowCount; i++)
            {
                var xPrm = xmlDoc.CreateNode(XmlNodeType.Element, "PARAM", null);
                xPrms.AppendChild(xPrm);
                // Each row from 1 on holds a text box in column 1, since DisplayParams adds one
                // per row.
                var tbParam = (TextBox)tpFields.GetControlFromPosition(1, i);
                var xAttID = xmlDoc.CreateAttribute("ID");
                xAttID.Value = tbParam.Tag.ToString();
                var xAttValue = xmlDoc.CreateAttribute("VALUE");
                xAttValue.Value = tbParam.Text;
                xPrm.Attributes.Append(xAttID);
                xPrm.Attributes.Append(xAttValue);
            }
            return xmlDoc;
        }

        private void ActivateFirstControl()
        {
            // Row 1, column 1 holds the first parameter's text box.
            tpFields.GetControlFromPosition(1, 1).Focus();
        }

        /// <summary>
        /// Replaces the designer captions with texts looked up by key.
        /// </summary>
        private void Translate()
        {
            bDownload.Text = Translations.Translate("OK");
            bClose.Text = Translations.Translate("CANCEL");
            Text = Translations.Translate("ADDITIONALPARAMS");
        }

        private void bDownload_Click(object sender, EventArgs e)
        {

        }

        private void fAdditionalParams_Shown(object sender, EventArgs e)
        {
            try
            {
                // With no rows shown, position (1,1) holds no control, and the exception from
                // Focus is swallowed here.
                this.ActivateFirstControl();
            }
            catch (Exception) { }
        }

        protected override void Dispose(bool disposing)
        {
            // Frees designer-held components only on explicit disposal, before the base form
            // cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the button panel at the bottom and the field panel over the rest. AcceptButton
        /// lets Enter close the form with OK.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(fAdditionalParams));
            pBtns = new Panel();
            bDownload = new Button();
            pFields = new Panel();
            tpFields = new TableLayoutPanel();
            bClose = new Button();
            pBtns.SuspendLayout();
            pFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // pBtns
            // 
            pBtns.Controls.Add(bClose);
            pBtns.Controls.Add(bDownload);
            pBtns.Dock = DockStyle.Bottom;
            pBtns.Location = new Point(0, 480);
            pBtns.Name = "pBtns";
            pBtns.Size = new Size(410, 44);
            pBtns.TabIndex = 0;
            // 
            // bDownload
            // 
            bDownload.DialogResult = DialogResult.OK;
            bDownload.Image = (Image)resources.GetObject("bDownload.Image");
            bDownload.ImageAlign = ContentAlignment.MiddleLeft;
            bDownload.Location = new Point(80, 7);
            bDownload.Margin = new Padding(4);
            bDownload.Name = "bDownload";
            bDownload.Size = new Size(88, 26);
            bDownload.TabIndex = 6;
            bDownload.Text = "Start";
            bDownload.UseVisualStyleBackColor = true;
            bDownload.Click += new EventHandler(bDownload_Click);
            // 
            // pFields
            // 
            pFields.Controls.Add(tpFields);
            pFields.Dock = DockStyle.Fill;
            pFields.Location = new Point(0, 0);
            pFields.Name = "pFields";
            pFields.Size = new Size(410, 480);
            pFields.TabIndex = 1;
            // 
            // tpFields
            // 
            tpFields.AutoSize = true;
            tpFields.ColumnCount = 2;
            tpFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tpFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tpFields.Dock = DockStyle.Top;
            tpFields.Location = new Point(0, 0);
            tpFields.Name = "tpFields";
            tpFields.RowCount = 1;
            tpFields.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tpFields.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tpFields.Size = new Size(410, 0);
            tpFields.TabIndex = 0;
            // 
            // bClose
            // 
            bClose.DialogResult = DialogResult.Cancel;
            bClose.Image = (Image)resources.GetObject("bClose.Image");
            bClose.ImageAlign = ContentAlignment.MiddleLeft;
            bClose.Location = new Point(238, 7);
            bClose.Margin = new Padding(4);
            bClose.Name = "bClose";
            bClose.Size = new Size(88, 26);
            bClose.TabIndex = 7;
            bClose.Text = "Close";
            bClose.UseVisualStyleBackColor = true;
            // 
            // fAdditionalParams
            // 
            AcceptButton = bDownload;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            ClientSize = new Size(410, 524);
            this.Controls.Add(pFields);
            this.Controls.Add(pBtns);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fAdditionalParams";
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = "fAdditionalParams";
            Shown += new EventHandler(fAdditionalParams_Shown);
            pBtns.ResumeLayout(false);
            pFields.ResumeLayout(false);
            pFields.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
