/*
 * Dialog with two checked lists, one of tree nodes and one of TTProperty items. The caller fills
 * them with AddNode and AddProperty before showing it, then reads checkedNodes and
 * checkedProperties after OK. One click toggles an item's check. OK and Cancel have no handlers
 * and close the dialog only through their DialogResult.
 */
using RallaTro.Desktop.classes;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Choice of the sibling nodes and the page properties that the page's values are applied to.
    /// </summary>
    public class fSelectNodesProperties : Form
    {
        private Label lNodes;
        private Label lProperties;
        private CheckedListBox clbNodes;
        private CheckedListBox clbProperties;
        private Button bOK;
        private Button bCancel;

        public fSelectNodesProperties()
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
            this.Text = Translations.Translate("SELECTNODES");
            lNodes.Text = Translations.Translate("NODES");
            lProperties.Text = Translations.Translate("PROPERTIES");
            bOK.Text = Translations.Translate("OK");
            bCancel.Text = Translations.Translate("CANCEL");
        }

        public void AddNode(TreeNode n)
        {
            // The TreeNode object itself is stored and DisplayMember "Text" only sets what is
            // shown, so checkedNodes gives back the same node instances.
            clbNodes.Items.Add(n);
        }

        public void AddProperty(TTProperty p)
        {
            clbProperties.Items.Add(p);
        }

        public IEnumerable<TreeNode> checkedNodes
        {
            // Unlike checkedProperties, this is not copied into a list, so the checks are read
            // each time it is enumerated.
            get { return clbNodes.CheckedItems.Cast<TreeNode>(); }
        }

        public List<TTProperty> checkedProperties
        {
            get { return clbProperties.CheckedItems.Cast<TTProperty>().ToList(); }
        }

        private void InitializeComponent()
        {
            lNodes = new Label();
            lProperties = new Label();
            clbNodes = new CheckedListBox();
            clbProperties = new CheckedListBox();
            bOK = new Button();
            bCancel = new Button();
            this.SuspendLayout();
            // 
            // lNodes
            // 
            lNodes.Location = new Point(12, 9);
            lNodes.Name = "lNodes";
            lNodes.Size = new Size(240, 18);
            // 
            // lProperties
            // 
            lProperties.Location = new Point(264, 9);
            lProperties.Name = "lProperties";
            lProperties.Size = new Size(240, 18);
            // 
            // clbNodes
            // 
            clbNodes.CheckOnClick = true;
            clbNodes.DisplayMember = "Text";
            clbNodes.Location = new Point(12, 30);
            clbNodes.Name = "clbNodes";
            clbNodes.Size = new Size(240, 300);
            // 
            // clbProperties
            // 
            clbProperties.CheckOnClick = true;
            clbProperties.DisplayMember = "Text";
            clbProperties.Location = new Point(264, 30);
            clbProperties.Name = "clbProperties";
            clbProperties.Size = new Size(240, 300);
            // 
            // bOK
            // 
            bOK.DialogResult = DialogResult.OK;
            bOK.Location = new Point(348, 340);
            bOK.Name = "bOK";
            bOK.Size = new Size(75, 26);
            // 
            // bCancel
            // 
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(429, 340);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 26);
            // 
            // fSelectNodesProperties
            // 
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(516, 378);
            this.Controls.Add(lNodes);
            this.Controls.Add(lProperties);
            this.Controls.Add(clbNodes);
            this.Controls.Add(clbProperties);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "fSelectNodesProperties";
            StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
