/*
 * Holds one editor page loaded from XML: its properties, validation rules and announcements, plus
 * the tab page it builds and the tree node it edits. CreateInterface lets each property add its
 * own controls to a table on a new tab page. ApplyPropertyChanges runs the checks in a set order
 * and writes values into the tree element only when all of them pass. The uniqueness check
 * compares the page's hex-encoded values with the values stored in other tree nodes, and also with
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using WelteRex.Language;

namespace RallaTro.Desktop.classes
{

    public class TTPropertyPage
    {
        /// <summary>
        /// The node the uniqueness check works from. It must be set before ApplyPropertyChanges is
        /// called, even though that method takes its own node argument.
        /// </summary>
        public TreeNode node;
        /// <summary>
        /// Stays null until CreateInterface runs.
        /// </summary>
        public TabPage page;
        public List<TTProperty> Properties;
        public List<TTRule> Rules;
        public List<TTAnnouncement> Announcements;

        private string _id;
        private string _productname;

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string PRODUCTNAME
        {
            get { return _productname; }
            set { _productname = value; }
        }

        /// <summary>
        /// Uses the document's last child as the page element. A missing PROPERTIES, RULES or
        /// ANNOUNCEMENTS section gives an empty list rather than null. The ID and PRODUCTNAME
        /// attributes must be present, or reading Value throws.
        /// </summary>
        public TTPropertyPage(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNode section = doc.LastChild.SelectSingleNode("PROPERTIES");
            if (section != null)
            {
                Properties = TTObjectFactory.GetProperties(section);
            }
            else
            {
                Properties = new List<TTProperty>();
            }

            section = doc.LastChild.SelectSingleNode("RULES");
            if (section != null)
            {
                Rules = TTObjectFactory.GetRules(section, this);
            }
            else
            {
                Rules = new List<TTRule>();
            }

            section = doc.LastChild.SelectSingleNode("ANNOUNCEMENTS");
            if (section != null)
            {
                Announcements = TTObjectFactory.GetAnnouncements(section, this);
            }
            else
            {
                Announcements = new List<TTAnnouncement>();
            }
            ID = doc.LastChild.Attributes["ID"].Value;
            PRODUCTNAME = doc.LastChild.Attributes["PRODUCTNAME"].Value;
        }

        /// <summary>
        /// Builds a tab page with a filling, auto-scrolling panel that holds a top-docked,
        /// auto-sized two-column table. Because the table is docked to the top and auto-sized, it
        /// grows with its rows and the panel scrolls.
        /// </summary>
        public void CreateInterface()
        {
            page = new TabPage(PRODUCTNAME);
            page.BackColor = Color.White;
            var mainContainer = new TableLayoutPanel();
            var scrollPanel = new Panel();
            scrollPanel.AutoScroll = true;

            // Layout is suspended on all three containers while the properties add their rows,
            // then resumed from the inside out.
            page.SuspendLayout();
            scrollPanel.SuspendLayout();
            mainContainer.SuspendLayout();

            mainContainer.RowCount = 1;
            mainContainer.ColumnCount = 2;
            page.Controls.Add(scrollPanel);
            scrollPanel.Dock = DockStyle.Fill;

            scrollPanel.Controls.Add(mainContainer);
            mainContainer.Dock = DockStyle.Top;
            mainContainer.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            mainContainer.AutoSize = true;
            foreach (TTProperty p in Properties)
            {
                p.CreateInterface(mainContainer);
            }
            mainContainer.ResumeLayout();
            scrollPanel.ResumeLayout();
            page.ResumeLayout();

            // The tab page keeps a reference to this page, so code holding only the tab can find
            // its page.
            page.Tag = this;
        }

        /// <summary>
        /// Returns true as soon as one property reports a change, and false for an empty list.
        /// </summary>
        public bool IsChanged()
        {
            foreach (TTProperty p in Properties)
            {
                if (p.IsChanged())
                {
                    return true;
                }
            }
            return false;
        }

        public void NotChanged()
        {
            foreach (TTProperty p in Properties)
            {
                p.NotChanged();
            }
        }

        public TTProperty GetPropertyById(string id)
        {
            return TTObjectFactory.GetPropertyById(Properties, id); 
        }

        /// <summary>
        /// Stops at the first rule that returns a message, shows it and returns false.
        /// Announcements are shown only when every rule passes, and they never make the result
        /// false.
        /// </summary>
        public bool Validate()
        {
            foreach(var rule in Rules)
            {
                var error = rule.IsValid();
                if (error != null)
                {
                    //Something wrong with the rule
                    MessageBox.Show(error);
                    return false;
                }
            }

            //Show announcements
            foreach (var a in Announcements)
            {
                if (a.ShouldShow())
                {
                    MessageBox.Show(a.Message);
                }
            }

            return true;
        }

        public void ApplyPropertyChanges(TreeNode node)
        {
            ApplyPropertyChanges(node, null);

        }

        /// <summary>
        /// The order matters: the unique-group check first, then each property's own Validate, then
        /// rules and announcements. Values reach the tree element only if all of these pass.
        /// NotChanged runs last, so the changed flags are cleared only after a save that succeeded.
        /// </summary>
        public void ApplyPropertyChanges(TreeNode node, List<TTProperty> selectedProperties)
        {
            try
            {
                if (!ValidatePageAgainstUniqueGroups())
                {
                    return;
                }

                foreach (var p in Properties)
                {
                    if (!p.Validate())
                    {
                        return;
                    }
                }

                if (!Validate())
                {
                    return;
                }

                // The uniqueness check above used the node field, but the values are written into
                // the element of the node argument.
                TTTreeElement treeElement = (TTTreeElement)node.Tag;
                treeElement.SetValues(this, selectedProperties);
                treeElement.updateElTitle();
                NotChanged();
            }
            catch (Exception e)
            {
                // Shows the inner exception's message when there is one, otherwise the outer
                // message.
                if (e.InnerException != null)
                {
                    MessageBox.Show(e.InnerException.Message);
                }
                else
                {
                    MessageBox.Show(e.Message);
                }
            }

        }

        /// <summary>
        /// Walks rootNode and all of its descendants depth-first. It adds the FullPath of every
        /// node, other than exceptMyself, whose element is listed in the group and whose listed
        /// property's hex value equals myValue. A node without that property counts as "", which
        /// matches only an empty myValue.
        /// </summary>
        void GetAllElementsFromUniqueGroup(TreeNode rootNode, UniqueGroup uniqueGroup, List<string> resultList, TreeNode exceptMyself, string propId, string myValue)
        {
            // An ignored value can never clash, so the walk stops at once, before any children are
            // visited.
            if (uniqueGroup.IgnoreValues.IndexOf(myValue) != -1)
            {
                return;
            }

            foreach(var uniqueGroupItem in uniqueGroup.UniqueGroupItems)
            {
                if (uniqueGroupItem.ElementName == (rootNode.Tag as TTTreeElement).ID && rootNode != exceptMyself)
                {
                    string values = "";
                    foreach (TTElementProperties p in (rootNode.Tag as TTTreeElement).Properties)
                    {
                        if (p.ID == uniqueGroupItem.PropertyName)
                        {
                            values = p.GetStringData();
                        }
                    }
                    if (myValue == values)
                    {
                        resultList.Add(rootNode.FullPath);
                    }
                }
            }

            foreach(TreeNode node in rootNode.Nodes)
            {
                GetAllElementsFromUniqueGroup(node, uniqueGroup, resultList, exceptMyself, propId, myValue);
            }
        }

        /// <summary>
        /// Returns true if any other property named in ue, meaning not prop itself, has the same
        /// uppercased hex value on this page. For ue = {A, B} with both set to "01", checking A
        /// finds B and returns true.
        /// </summary>
        public bool CheckPageForUniqs(List<string> ue, string prop, string value)
        {

            foreach (var item in ue)
            {
                if (item != prop)
                {
                    TTProperty other = Properties.FirstOrDefault(p => p.ID == item);
                    if (other != null)
                    {
                        if (TTObjectFactory.ByteArray2Hex(other.GetValue()).ToUpper() == value)
                        {
                            return true;
                        }
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Returns true when no clash is found. Otherwise it shows one message box that lists the
        /// first failing group's error message followed by the clashing node paths.
        /// </summary>
        public bool ValidatePageAgainstUniqueGroups()
        {
            TreeNode root = node;
            // Climbs to the node just below the tree's top node, so the groups come from that
            // element and not from the top node itself; the top node keeps its own groups.
            while (root.Parent != null && root.Parent.Parent != null)
            {
                root = root.Parent;
            }
            TTTreeElement rootElement = root.Tag as TTTreeElement;
            TTTreeElement treeCurrentElement = node.Tag as TTTreeElement;
            string PrpId = "";
            string values = "";
            List<string> resultElements = new List<string>();

            // Groups come from the element found by the climb above, not from the element being
            // edited.
            foreach (var el in rootElement.UniqueGroups)
            {
                // Find the element that has attribute extists, there is only eighter Extists or scopeElementId
                TreeNode scopeElement = root;
                // With a scope ID, the search starts at the nearest ancestor, or the node itself,
                // whose element ID matches. If none matches, scopeElement ends as null and the
                // group is skipped.
                if (el.ScopeElementId != null)
                {
                    scopeElement = node;
                    while (((scopeElement.Tag as TTTreeElement).ID != el.ScopeElementId))
                    {
                        scopeElement = scopeElement.Parent;
                        if (scopeElement == null)
                        {
                            break;
                        }
                    }
                }

                if (scopeElement != null)
                {
                    // This part checks only within the page, and only when the group lists more
                    // than one property of the current element. A value can be added once per
                    // matching property, so two equal properties add this node's path twice.
                    if (el.UniqueGroupItems.Where(p => p.ElementName == treeCurrentElement.ID).Count() > 1)
                    {
                        var PropertiesToCheck = el.UniqueGroupItems.Where(p => p.ElementName == treeCurrentElement.ID).Select(q => q.PropertyName).ToList();
                        foreach (var prop in PropertiesToCheck)
                        {
                            TTProperty first = Properties.FirstOrDefault(p => p.ID == prop);
                            if (first != null)
                            {
                                values = TTObjectFactory.ByteArray2Hex(first.GetValue()).ToUpper();
                                if (el.IgnoreValues.IndexOf(values) == -1)
                                {
                                    if (CheckPageForUniqs(PropertiesToCheck, prop, values))
                                    {
                                        resultElements.Add(node.FullPath);
                                    }
                                }

                            }
                        }
                    }

                    // Get all values from TreeNode and all children for current element (if any)
                    foreach (var p in el.UniqueGroupItems)
                    {
                        if (p.ElementName == treeCurrentElement.ID)
                        {
                            // A property not on this page has no value to search for.
                            PrpId = null;
                            // If the group lists a property more than once, the last match on the
                            // page sets the value.
                            foreach (var prop in Properties)
                            {
                                if (prop.ID == p.PropertyName)
                                {
                                    values = TTObjectFactory.ByteArray2Hex(prop.GetValue()).ToUpper();
                                    PrpId = prop.ID;
                                }
                            }

                            if (PrpId != null)
                            {
                                GetAllElementsFromUniqueGroup(scopeElement, el, resultElements, node, PrpId, values);
                            }
                        }
                    }
                    // resultElements is shared across groups, but it is still empty when each
                    // earlier group finishes cleanly. So a non-empty list belongs to this group
                    // alone, and later groups are not checked.
                    if (resultElements.Count > 0)
                    {
                        resultElements.Insert(0, el.ErrorMessage);
                        break;
                    }

                }
            }

            if (resultElements.Count > 0)
            {
                StringBuilder list = new StringBuilder();
                foreach (var f in resultElements)
                {
                    list.AppendLine(f);
                }

                TTTreeElement element = (TTTreeElement)node.Tag;
                // Shows the clash list with a translated title and the element's help file and
                // base path.
                TTMsgBox.Show(Translations.Translate("DUPLICATEERROR"), list.ToString(), element.GetHelpFile(), "DupplicateError.html", element.BasePath);

            }
            return resultElements.Count == 0;
        }
    }
}
