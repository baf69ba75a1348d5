// TEMPORARY compile skeleton: each type here is replaced by its real file and removed from this one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class TTTreeElement
    {
        public TTTreeElement(XmlNode node, bool autoCreate, List<TTContainRestriction> restrictions) { throw new NotImplementedException(); }
        public string ID, PRODUCTNAME, BasePath, ReadXml = "", WriteXml = "", LogXml = "", TimeXml = "", searchId = "",
                      XMLVersion = "", TitlePlus = "", ExtendedTitle = "";
        public bool CANDEL, CANCOMMUNICATE, AUTOCREATE; public int AUTOCREATECOUNT;
        public TreeNode treeNode; public TTPropertyPage page; public ExportType ExportType;
        public List<TTContainRestriction> Restrictions; public List<string> CanChangeTo;
        public List<TTElementProperties> Properties; public List<UniqueGroup> UniqueGroups;
        public bool AllowOperation() { throw new NotImplementedException(); }
        public bool ValidatePageAgainstUniqueGroups() { throw new NotImplementedException(); }
        public void GetValues(TTPropertyPage page) { throw new NotImplementedException(); }
        public void SetValues(TTPropertyPage page, List<TTProperty> selected) { throw new NotImplementedException(); }
        public void DownLoad() { throw new NotImplementedException(); }
        public void Upload() { throw new NotImplementedException(); }
        public void Verify() { throw new NotImplementedException(); }
        public void GetLog() { throw new NotImplementedException(); }
        public void SetClock() { throw new NotImplementedException(); }
        public void NatronReportA(Dictionary<string, TTPropertyPage> tabs) { throw new NotImplementedException(); }
        public void DustReportA(Dictionary<string, TTPropertyPage> tabs) { throw new NotImplementedException(); }
        public void ShowHelp() { throw new NotImplementedException(); }
        public string GetHelpFile() { throw new NotImplementedException(); }
        public void NumerateName() { throw new NotImplementedException(); }
        public void updateElTitle() { throw new NotImplementedException(); }
        public TTElementProperties GetElementByID(string id) { throw new NotImplementedException(); }
        public static TreeNode FillTreeNodeWithDefaultTDFOrXML(TreeNode parent, string childId) { throw new NotImplementedException(); }
    }

    public static class TTMsgBox
    {
        public static void Show(string caption, string text, string helpFile, string helpTopic, string basePath) { throw new NotImplementedException(); }
    }
}
