// TEMPORARY compile skeleton: each type here is replaced by its real file and removed from this one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace RallaTro.Desktop
{
    public class fWelcome : Form { public void Progress() { } }
    public class fLanguage : Form { }
    public class fSelectNodesProperties : Form
    {
        public void AddNode(TreeNode n) { }
        public void AddProperty(RallaTro.Desktop.classes.TTProperty p) { }
        public IEnumerable<TreeNode> checkedNodes;
        public List<RallaTro.Desktop.classes.TTProperty> checkedProperties;
    }
    public class fSettings : Form { }
    public class fUpdateInfo : Form { public fUpdateInfo(Version site, Version current) { } }
    public class fSearch : Form { public string searchTxt; }
    public static class DrawingControl
    {
        public static void SuspendDrawing(Control c) { }
        public static void ResumeDrawing(Control c) { }
    }
}

namespace IPAddressControlLib
{
    public class IPAddressControl : UserControl { public bool ReadOnly, AllowInternalTab, AutoHeight; public BorderStyle BorderStyle; }
}

