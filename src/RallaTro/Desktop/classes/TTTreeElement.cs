using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using WelteRex.Communication;
using WelteRex.Interface;
using WelteRex.Language;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// One node of the configuration tree: the element built from its specification ELEMENT, with
    /// the stored bytes of its properties. It sits in treeNode.Tag.
    /// </summary>
    public class TTTreeElement
    {
        public string ID, PRODUCTNAME, BasePath, ReadXml, WriteXml, LogXml, TimeXml, searchId,
                      XMLVersion, TitlePlus, ExtendedTitle = "";
        public bool CANDEL, CANCOMMUNICATE, AUTOCREATE;
        public int AUTOCREATECOUNT;
        public TreeNode treeNode;
        public TTPropertyPage page;
        public ExportType ExportType;
        public List<TTContainRestriction> Restrictions;
        public List<string> CanChangeTo;
        public List<TTElementProperties> Properties = new List<TTElementProperties>();
        public List<UniqueGroup> UniqueGroups;

        XmlNode spec;
        // PRODUCTNAME with the number among the siblings of the same ID.
        string title;

        /// <summary>
        /// Builds the element from its merged specification ELEMENT. restrictions, when given (the
        /// root's), replace the element's own CONTAINS. autoCreate adds the AUTOCREATE children.
        /// </summary>
        public TTTreeElement(XmlNode node, bool autoCreate, List<TTContainRestriction> restrictions)
        {
            spec = node;
            ID = Attr("ID", "");
            title = PRODUCTNAME = Attr("PRODUCTNAME", "");
            BasePath = Attr("BASEPATH", "");
            CANDEL = Attr("CANDEL", "") == "1";
            CANCOMMUNICATE = Attr("CANCOMMUNICATE", "") == "1";
            AUTOCREATE = Attr("AUTOCREATE", "") == "1";
            AUTOCREATECOUNT = int.Parse(Attr("AUTOCREATECOUNT", AUTOCREATE ? "1" : "0"));
            ReadXml = Attr("READXML", "");
            WriteXml = Attr("WRITEXML", "");
            LogXml = Attr("LOGXML", "");
            TimeXml = Attr("TIMEXML", "");
            searchId = Attr("SEARCHID", "");
            TitlePlus = Attr("TITLEPLUS", "");
            XMLVersion = Attr("XMLVERSION", "");
            ExportType = node.Attributes["EXPORT"] == null ? ExportType.NotSpecified : Attr("EXPORT", "") == "1" ? ExportType.On : ExportType.Off;
            Restrictions = restrictions ?? node.SelectNodes("CONTAINS/CONTAIN").Cast<XmlNode>().Select(n => new TTContainRestriction(n.OuterXml)).ToList();
            CanChangeTo = node.SelectNodes("CANCHANGETO/ITEM").Cast<XmlNode>().Select(n => n.Attributes["ID"].Value).ToList();
            UniqueGroups = node.SelectNodes("UNIQUEGROUPS/UNIQUEGROUP").Cast<XmlNode>().Select(UniqueGroup.CreateFromXml).ToList();

            // The page builds its properties from the element re-parsed on its own, so the stored
            // ones are built the same way to get the same IDPath.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(node.OuterXml);
            AddProperties(doc.LastChild.SelectSingleNode("PROPERTIES"));

            treeNode = new TreeNode(PRODUCTNAME);
            treeNode.Tag = this;
            int image;
            if (node.Attributes["IMAGE"] != null && Images.dImageIndexes.TryGetValue(int.Parse(Attr("IMAGE", "")), out image))
                treeNode.ImageIndex = treeNode.SelectedImageIndex = image;

            if (!autoCreate)
                return;
            foreach (TTContainRestriction r in Restrictions)
            {
                TTTreeElement child = TTObjectFactory.GetAutoElementById(r.ID);
                for (int i = 0; child != null && i < child.AUTOCREATECOUNT; i++)
                {
                    if (i > 0)
                        child = TTObjectFactory.GetAutoElementById(r.ID);
                    treeNode.Nodes.Add(child.treeNode);
                    child.NumerateName();
                }
            }
        }

        string Attr(string name, string dflt)
        {
            return spec.Attributes[name] != null ? spec.Attributes[name].Value : dflt;
        }

        /// <summary>
        /// Stores every PROPERTY that keeps its own value: top-level ones, the children of GROUP
        /// and those of every TAB page (each TAB re-parsed, as TTTabInfo does). AND and WEEK
        /// children live inside their parent's value.
        /// </summary>
        void AddProperties(XmlNode properties)
        {
            if (properties == null)
                return;
            foreach (XmlNode n in properties.SelectNodes("PROPERTY"))
            {
                TTElementProperties ep = new TTElementProperties(n.Attributes["ID"].Value, 0, n.Attributes["TYPE"].Value, n);
                ep.Text = n.Attributes["TEXT"] != null ? n.Attributes["TEXT"].Value : "";
                Properties.Add(ep);
                if (ep.Type == "GROUP")
                    AddProperties(n.SelectSingleNode("PROPERTIES"));
                if (ep.Type == "TAB")
                    foreach (XmlNode tab in n.SelectNodes("TABS/TAB"))
                    {
                        XmlDocument tabDoc = new XmlDocument();
                        tabDoc.LoadXml(tab.OuterXml);
                        AddProperties(tabDoc.LastChild.SelectSingleNode("PROPERTIES"));
                    }
            }
        }

        TTElementProperties Find(TTProperty p)
        {
            return Properties.FirstOrDefault(ep => ep.IDPath == p.IDPath);
        }

        public TTElementProperties GetElementByID(string propertyId)
        {
            return Properties.FirstOrDefault(p => p.ID == propertyId);
        }

        /// <summary>
        /// Shows this element's values on the (shared) page and marks the page unchanged.
        /// </summary>
        public void GetValues(TTPropertyPage page)
        {
            foreach (TTProperty p in page.Properties)
                GetValue(p);
            page.NotChanged();
        }

        void GetValue(TTProperty p)
        {
            TTElementProperties ep = Find(p);
            if (ep != null)
            {
                try
                {
                    p.SetValue(ep.data);
                    p.SetVisibility(!(ep.hidden && p._applyType == ApplyType.Hide));
                }
                catch (Exception)
                {
                    // Bytes too short for the property (e.g. from an older file) leave it as it was.
                }
            }
            List<TTProperty> sub = p.GetSubProperties();
            if (sub != null)
                foreach (TTProperty s in sub)
                    GetValue(s);
        }

        /// <summary>
        /// Stores the page's values (only selectedProperties when given) after ApplyPropertyChanges
        /// has validated them.
        /// </summary>
        public void SetValues(TTPropertyPage page, List<TTProperty> selectedProperties)
        {
            if (selectedProperties == null)
                foreach (TTElementProperties ep in Properties)
                    ep.Selected = false;
            foreach (TTProperty p in page.Properties)
            {
                if (selectedProperties != null && !selectedProperties.Contains(p))
                    continue;
                p.ApplyValue();
                SetValue(p);
            }
        }

        void SetValue(TTProperty p)
        {
            TTElementProperties ep = Find(p);
            if (ep != null)
            {
                ep.data = p.GetValue();
                ep.Selected = p.Selected;
                if (ep.ID == TitlePlus)
                    ExtendedTitle = Encoding.Unicode.GetString(ep.data);
            }
            List<TTProperty> sub = p.GetSubProperties();
            if (sub != null)
                foreach (TTProperty s in sub)
                    SetValue(s);
        }

        /// <summary>
        /// Asks to apply the unapplied changes of this element's page. False when the user cancels
        /// or the changes do not validate.
        /// </summary>
        public bool AllowOperation()
        {
            if (page == null || page.node != treeNode || !page.IsChanged())
                return true;
            DialogResult res = MessageBox.Show(Translations.Translate("APPLYCHANGES"), Translations.Translate("CONFIRMATION"), MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                page.ApplyPropertyChanges(treeNode);
                return !page.IsChanged();
            }
            if (res == DialogResult.No)
                GetValues(page);
            return res == DialogResult.No;
        }

        /// <summary>
        /// Checks the stored values of the whole subtree against this (device) element's unique
        /// groups before they are written to the device.
        /// </summary>
        public bool ValidatePageAgainstUniqueGroups()
        {
            foreach (UniqueGroup group in UniqueGroups)
                foreach (TreeNode scope in Subtree(treeNode).Where(n => ((TTTreeElement)n.Tag).ID == group.ScopeElementId))
                {
                    Dictionary<string, List<string>> seen = new Dictionary<string, List<string>>();
                    foreach (TreeNode n in Subtree(scope))
                        foreach (UniqueGroupItem item in group.UniqueGroupItems.Where(i => i.ElementName == ((TTTreeElement)n.Tag).ID))
                        {
                            TTElementProperties ep = ((TTTreeElement)n.Tag).GetElementByID(item.PropertyName);
                            if (ep == null || group.IgnoreValues.Contains(ep.GetStringData()))
                                continue;
                            if (!seen.ContainsKey(ep.GetStringData()))
                                seen[ep.GetStringData()] = new List<string>();
                            seen[ep.GetStringData()].Add(n.FullPath);
                        }
                    List<string> dupes = seen.Values.Where(l => l.Count > 1).SelectMany(l => l).ToList();
                    if (dupes.Count > 0)
                    {
                        TTMsgBox.Show(Translations.Translate("DUPLICATEERROR"), group.WriteErrorMessage + Environment.NewLine + string.Join(Environment.NewLine, dupes),
                            GetHelpFile(), "DupplicateError.html", BasePath);
                        return false;
                    }
                }
            return true;
        }

        static IEnumerable<TreeNode> Subtree(TreeNode node)
        {
            yield return node;
            foreach (TreeNode child in node.Nodes)
                foreach (TreeNode n in Subtree(child))
                    yield return n;
        }

        /// <summary>
        /// Numbers the element among its siblings of the same ID, from 1, and refreshes the title.
        /// </summary>
        public void NumerateName()
        {
            if (treeNode.Parent != null)
            {
                int number = 0;
                foreach (TreeNode n in treeNode.Parent.Nodes)
                {
                    if (((TTTreeElement)n.Tag).ID == ID)
                        number++;
                    if (n == treeNode)
                        break;
                }
                title = PRODUCTNAME + " " + number;
            }
            updateElTitle();
        }

        public void updateElTitle()
        {
            string extended = (ExtendedTitle ?? "").TrimEnd('\0');
            treeNode.Text = extended != "" ? title + " - " + extended : title;
        }

        public string GetHelpFile()
        {
            return Attr("HELPFILE", "help.chm");
        }

        public void ShowHelp()
        {
            TTObjectFactory.ShowHelp(Attr("HELPTOPIC", ID + ".html"), GetHelpFile(), BasePath);
        }

        /// <summary>
        /// Adds a new childElementId element, with its auto-created children, under parent.
        /// </summary>
        public static TreeNode FillTreeNodeWithDefaultTDFOrXML(TreeNode parent, string childElementId)
        {
            TTTreeElement child = TTObjectFactory.GetElementById(childElementId, true);
            parent.Nodes.Add(child.treeNode);
            return child.treeNode;
        }

        #region device operations (fCommunicate)

        XmlDocument LoadConfig(string file)
        {
            if (string.IsNullOrEmpty(file))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(BasePath + "readwrite\\" + file);
            return doc;
        }

        /// <summary>
        /// The communication form for one run, with a new memory operator on this element's
        /// configs and device class.
        /// </summary>
        fCommunicate NewCommunicate(Operation operation)
        {
            fCommunicate f = new fCommunicate();
            f.memOp = new WelteRex.ReadWriteIO.TTMemoryOperations(BasePath, LoadConfig(ReadXml), LoadConfig(WriteXml), LoadConfig(LogXml),
                LoadConfig(TimeXml), LoadConfig(Attr("CUSTOMXML", "")), Attr("DEVICECLASS", ""));
            f.Operation = operation;
            f.BasePath = BasePath;
            f.ReadXml = ReadXml;
            f.WriteXml = WriteXml;
            f.LogXml = LogXml;
            f.TimeXml = TimeXml;
            f.DeviceClass = Attr("DEVICECLASS", "");
            f.DeviceName = ID;
            XmlNode n = spec.SelectSingleNode("MEDIA");
            f.Media = n != null ? n.OuterXml : null;
            n = spec.SelectSingleNode("ADDITIONALPARAMS");
            f.AdditionalParams = n != null ? n.OuterXml : null;
            List<string> usb = spec.SelectNodes("USBDEVICES/ITEM").Cast<XmlNode>().Select(i => i.Attributes["VALUE"].Value).ToList();
            f.USBDEVICES = usb.Count > 0 ? usb : null;
            // A read config's DEVPROPERTY turns an element into the CANCHANGETO item of that value.
            f.swapDics = new List<ChangeDic>();
            foreach (XmlNode e in TTObjectFactory.GetSpecification().LastChild.SelectNodes("ELEMENT[CANCHANGETO/ITEM/@VALUE]"))
                f.swapDics.Add(new ChangeDic
                {
                    ElementName = e.Attributes["ID"].Value,
                    Change = e.SelectNodes("CANCHANGETO/ITEM[@VALUE]").Cast<XmlNode>().ToDictionary(i => i.Attributes["ID"].Value, i => i.Attributes["VALUE"].Value)
                });
            return f;
        }

        /// <summary>
        /// Reads the device and puts the tree it returns in this node's place.
        /// </summary>
        public void DownLoad()
        {
            fCommunicate f = NewCommunicate(Operation.Download);
            if (f.ShowDialog() != DialogResult.OK)
                return;
            ReplaceBy(TTObjectFactory.LoadTreeXml(f.xml, true));
        }

        /// <summary>
        /// Puts n in this node's place, numbers it among its siblings and selects it, which shows
        /// its page with its values.
        /// </summary>
        public void ReplaceBy(TreeNode n)
        {
            TreeNode parent = treeNode.Parent;
            TreeView tree = treeNode.TreeView;
            int index = treeNode.Index;
            treeNode.Remove();
            parent.Nodes.Insert(index, n);
            ((TTTreeElement)n.Tag).NumerateName();
            tree.SelectedNode = n;
        }

        public void Upload()
        {
            fCommunicate f = NewCommunicate(Operation.Upload);
            f.xml = TTObjectFactory.GetTreeXml(treeNode).OuterXml;
            f.ShowDialog();
        }

        /// <summary>
        /// Reads the device and lists where it differs from this node's values.
        /// </summary>
        public void Verify()
        {
            fCommunicate f = NewCommunicate(Operation.Download);
            if (f.ShowDialog() != DialogResult.OK)
                return;
            List<string> differences = new TTCompareXml().CompareXml(f.xml, TTObjectFactory.GetTreeXml(treeNode, true).OuterXml,
                TTObjectFactory.GetSpecification(), new List<string>());
            MessageBox.Show(differences.Count == 0 ? Translations.Translate("VERIFYOK") : string.Join(Environment.NewLine, differences),
                Translations.Translate("VERIFY"));
        }

        /// <summary>
        /// Reads the device's log (an HTML table), shows it as text and offers to keep it as a file.
        /// </summary>
        public void GetLog()
        {
            fCommunicate f = NewCommunicate(Operation.Log);
            if (f.ShowDialog() != DialogResult.OK)
                return;
            string html = f.xml ?? "";
            // One line per row: the devices' tables break lines inside rows (Ajax) or leave rows
            // unclosed (TP2000, VEGA6), so rows are split where they open.
            string text = Regex.Replace(html.Replace("\r", "").Replace("\n", ""), "</t[dh]>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<tr>", Environment.NewLine, RegexOptions.IgnoreCase).TrimStart();
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));

            Form log = new Form { Text = Translations.Translate("LOG"), Width = 700, Height = 500, StartPosition = FormStartPosition.CenterParent };
            TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text };
            Button save = new Button { Text = Translations.Translate("SAVE"), Dock = DockStyle.Bottom };
            save.Click += (s, e) =>
            {
                SaveFileDialog sfd = new SaveFileDialog { Filter = "HTML|*.html", Title = Translations.Translate("LOG") };
                if (sfd.ShowDialog() == DialogResult.OK)
                    File.WriteAllText(sfd.FileName, html);
            };
            log.Controls.Add(box);
            log.Controls.Add(save);
            log.ShowDialog();
        }

        public void SetClock()
        {
            NewCommunicate(Operation.Clock).ShowDialog();
        }

        /// <summary>
        /// The OPERATIONs (ID, TEXT) of the element's custom-command config; none without CUSTOMXML.
        /// </summary>
        public List<XmlNode> GetCustomCommands()
        {
            XmlDocument doc = LoadConfig(Attr("CUSTOMXML", ""));
            return doc == null ? new List<XmlNode>() : doc.LastChild.SelectNodes("SETOPERATIONS/OPERATION").Cast<XmlNode>().ToList();
        }

        public void RunCustomCommand(string id, string text)
        {
            fCommunicate f = NewCommunicate(Operation.CustomCommand);
            f.CustomCommandProperties = new CustomCommandProperties { Id = id, Text = text };
            f.ShowDialog();
        }

        /// <summary>
        /// The device screens (SCREEN CLASS, TEXT) the element's specification names.
        /// </summary>
        public List<XmlNode> GetScreens()
        {
            return spec.SelectNodes("SCREENS/SCREEN").Cast<XmlNode>().ToList();
        }

        /// <summary>
        /// Creates the screen (a TTCustomForm) by its class as device classes are loaded, fills the
        /// fields the host fills, and shows it.
        /// </summary>
        public void ShowScreen(string screenClass)
        {
            WelteRex.Device.DynamicLoaderBits ldr = new WelteRex.Device.DynamicLoaderBits(screenClass);
            WelteRex.Device.UI.TTCustomForm f = (WelteRex.Device.UI.TTCustomForm)Activator.CreateInstance(
                System.Reflection.Assembly.Load(ldr.ClassName).GetType(ldr.ClassName));
            XmlNode media = spec.SelectSingleNode("MEDIA");
            f.BasePath = BasePath;
            f.HelpFile = GetHelpFile();
            f.DeviceClass = Attr("DEVICECLASS", "");
            f.WorkingDir = Application.StartupPath;
            f.Media = media != null ? media.OuterXml : null;
            f.ProjectKey = treeNode.FullPath;
            f.DeviceID = ID;
            f.DeviceName = ID;
            f.Show();
        }

        #endregion

        #region reports

        /// <summary>
        /// Lists the subtree's detectors, highest dust level first, and saves them as the Excel
        /// export does.
        /// </summary>
        public void DustReportA(Dictionary<string, TTPropertyPage> tabs)
        {
            DustReport.numbCount = 1;
            List<DustReport.DustSensor> list = DustReport.GetNodeExport(tabs, treeNode).OrderByDescending(s => s.DustSortValue).ToList();
            RedisplayPages(tabs);
            if (list.Count == 0)
            {
                MessageBox.Show(Translations.Translate("NODETECTORS"), Translations.Translate("DUSTREPORT"));
                return;
            }
            XLSExport.ExportEntry report = new XLSExport.ExportEntry { Key = treeNode.Text, Value = "", Id = ID, NodeType = XLSExport.ExportNodeType.Element, ExportType = ExportType.On };
            foreach (DustReport.DustSensor s in list)
            {
                XLSExport.ExportEntry sensor = ReportRow(s.Numb + ". " + s.Name, s.DustValue, 1);
                report.Add(sensor);
                sensor.Add(ReportRow("Loop", s.Loop, 2));
                sensor.Add(ReportRow("Zone", s.Zone, 2));
                sensor.Add(ReportRow("Serial Id", s.Serial, 2));
            }
            SaveReport(report, Translations.Translate("DUSTREPORT"));
        }

        /// <summary>
        /// The node's subtree as the Excel export writes it.
        /// </summary>
        public void NatronReportA(Dictionary<string, TTPropertyPage> tabs)
        {
            XLSExport.ExportEntry report = XLSExport.GetNodeExport(tabs, treeNode);
            RedisplayPages(tabs);
            if (!report.HasExportedProperties)
            {
                MessageBox.Show(Translations.Translate("EXPORT_NOT_SUPPORTED"), Translations.Translate("NATRONREPORT"));
                return;
            }
            SaveReport(report, Translations.Translate("NATRONREPORT"));
        }

        static XLSExport.ExportEntry ReportRow(string key, string value, int level)
        {
            return new XLSExport.ExportEntry { Key = key, Value = value, Level = level, NodeType = XLSExport.ExportNodeType.Property, ExportType = ExportType.On };
        }

        static void SaveReport(XLSExport.ExportEntry report, string title)
        {
            SaveFileDialog sfd = new SaveFileDialog { Filter = "Excel files|*.xls", Title = title };
            if (sfd.ShowDialog() == DialogResult.OK)
                XLSExport.SaveExport(sfd.FileName, report);
        }

        /// <summary>
        /// The reports load other nodes' values into the shared pages; each page gets back the
        /// values of the node it shows.
        /// </summary>
        static void RedisplayPages(Dictionary<string, TTPropertyPage> tabs)
        {
            foreach (TTPropertyPage p in tabs.Values)
                if (p.node != null)
                    ((TTTreeElement)p.node.Tag).GetValues(p);
        }

        #endregion
    }
}
