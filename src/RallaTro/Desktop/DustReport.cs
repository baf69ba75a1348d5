/*
 * Builds a flat list of dust-level report rows from a tree of configuration nodes. GetNodeExport
 * walks the tree depth-first, parent before children, and turns each node whose element ID is in
 * one of five sensor families into a DustSensor. It fills the row's zone, serial and dust level
 * through getPropertyValue, which reads them from the property page keyed by the element's ID.
 * Rows are numbered from the static counter numbCount, which all calls share and which carries on
 * between separate exports.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using RallaTro.Desktop.classes;

namespace RallaTro.Desktop
{
    public class DustReport
    {
        /// <summary>
        /// Running row number shared by every call; each accepted sensor takes the current value
        /// and then increments it. Nothing in this class resets it, so a second export continues
        /// from where the first stopped.
        /// </summary>
        public static int numbCount = 1;
        /// <summary>
        /// One report row. Every field is text for display except DustSortValue, which holds the
        /// dust level as a number for ordering. Fields whose property the element lacks stay null.
        /// </summary>
        public class DustSensor
        {
            public string Numb { get; set; }
            public string Name { get; set; }
            public string DustValue { get; set; }
            public string Loop { get; set; }
            public string Zone { get; set; }
            public string Serial { get; set; }
            public int DustSortValue { get; set; }
        }
        /// <summary>
        /// Returns the rows for node and its whole subtree, in pre-order. Each child's list is
        /// appended after the node's own row, so numbering follows the order in which the tree is
        /// walked.
        /// </summary>
        public static List<DustSensor> GetNodeExport(Dictionary<string, TTPropertyPage> Tabs, TreeNode node)
        {
            List<DustSensor> dustList = new List<DustSensor>();

            // A Tag that is not a TTTreeElement makes this cast throw. A null Tag returns an empty
            // list before the children loop, so nothing under that node is reported.
            TTTreeElement element = (TTTreeElement)node.Tag;
            if (element == null) return dustList;

            // Stays empty when the parent is missing, has no element, or has an ID that matches
            // none of the loop IDs of the sensor's family.
            string loopNumber = "";
            bool isCorrectSensor = false;

            if (element.ID == "IRIS8_M140" ||
                element.ID == "IRIS8_S130" ||
                element.ID == "IRIS8_M140_I" ||
                element.ID == "IRIS8_S130_I" ||
                element.ID == "IRIS8_WL_S130" ||
                element.ID == "IRIS8_WL_M140")
            {
                isCorrectSensor = true;
                // The loop is taken from the parent of element.treeNode, not of node. Each family
                // only recognises its own prefixed loop IDs: IRIS8 loops 1 to 8, IRIS and IRIS4
                // loops 1 to 4, SIMPO and SIMPOX loops 1 to 2.
                TreeNode Parent = element.treeNode.Parent;
                if (Parent != null)
                {
                    TTTreeElement parentElement = (TTTreeElement)Parent.Tag;
                    if (parentElement != null)
                    {
                        if (parentElement.ID == "IRIS8_TTELOOP1") loopNumber = "1";
                        if (parentElement.ID == "IRIS8_TTELOOP2") loopNumber = "2";
                        if (parentElement.ID == "IRIS8_TTELOOP3") loopNumber = "3";
                        if (parentElement.ID == "IRIS8_TTELOOP4") loopNumber = "4";
                        if (parentElement.ID == "IRIS8_TTELOOP5") loopNumber = "5";
                        if (parentElement.ID == "IRIS8_TTELOOP6") loopNumber = "6";
                        if (parentElement.ID == "IRIS8_TTELOOP7") loopNumber = "7";
                        if (parentElement.ID == "IRIS8_TTELOOP8") loopNumber = "8";
                    }
                }
            }


            if (element.ID == "IRIS_M140" ||
                element.ID == "IRIS_S130" ||
                element.ID == "IRIS_M140_I" ||
                element.ID == "IRIS_S130_I")
            {
                isCorrectSensor = true;
                TreeNode Parent = element.treeNode.Parent;
                if (Parent != null)
                {
                    TTTreeElement parentElement = (TTTreeElement)Parent.Tag;
                    if (parentElement != null)
                    {
                        if (parentElement.ID == "IRIS_TTELOOP1") loopNumber = "1";
                        if (parentElement.ID == "IRIS_TTELOOP2") loopNumber = "2";
                        if (parentElement.ID == "IRIS_TTELOOP3") loopNumber = "3";
                        if (parentElement.ID == "IRIS_TTELOOP4") loopNumber = "4";
                    }
                }
            }


            if (element.ID == "IRIS4_M140" ||
                element.ID == "IRIS4_S130" ||
                element.ID == "IRIS4_M140_I" ||
                element.ID == "IRIS4_S130_I" ||
                element.ID == "IRIS4_WL_S130" ||
                element.ID == "IRIS4_WL_M140")
            {
                isCorrectSensor = true;
                TreeNode Parent = element.treeNode.Parent;
                if (Parent != null)
                {
                    TTTreeElement parentElement = (TTTreeElement)Parent.Tag;
                    if (parentElement != null)
                    {
                        if (parentElement.ID == "IRIS4_TTELOOP1") loopNumber = "1";
                        if (parentElement.ID == "IRIS4_TTELOOP2") loopNumber = "2";
                        if (parentElement.ID == "IRIS4_TTELOOP3") loopNumber = "3";
                        if (parentElement.ID == "IRIS4_TTELOOP4") loopNumber = "4";
                    }
                }
            }


            if (element.ID == "SIMPO_M140" ||
                element.ID == "SIMPO_S130" ||
                element.ID == "SIMPO_M140_I" ||
                element.ID == "SIMPO_S130_I" ||
                element.ID == "SIMPO_VS130" ||
                element.ID == "SIMPO_VS130_I" ||
                element.ID == "SIMPO_VM140" ||
                element.ID == "SIMPO_VM140_I")
            {
                isCorrectSensor = true;
                TreeNode Parent = element.treeNode.Parent;
                if (Parent != null)
                {
                    TTTreeElement parentElement = (TTTreeElement)Parent.Tag;
                    if (parentElement != null)
                    {
                        if (parentElement.ID == "SIMPO_TTELOOP1") loopNumber = "1";
                        if (parentElement.ID == "SIMPO_TTELOOP2") loopNumber = "2";
                    }
                }
            }


            if (element.ID == "SIMPOX_M140" ||
                element.ID == "SIMPOX_S130" ||
                element.ID == "SIMPOX_M140_I" ||
                element.ID == "SIMPOX_S130_I" ||
                element.ID == "SIMPOX_WL_S130" ||
                element.ID == "SIMPOX_WL_M140" || 
                element.ID == "SIMPOX_VS130" ||
                element.ID == "SIMPOX_VS130_I" ||
                element.ID == "SIMPOX_VM140"||
                element.ID == "SIMPOX_VM140_I")
            {
                isCorrectSensor = true;
                TreeNode Parent = element.treeNode.Parent;
                if (Parent != null)
                {
                    TTTreeElement parentElement = (TTTreeElement)Parent.Tag;
                    if (parentElement != null)
                    {
                        if (parentElement.ID == "SIMPOX_TTELOOP1") loopNumber = "1";
                        if (parentElement.ID == "SIMPOX_TTELOOP2") loopNumber = "2";
                    }
                }
            }

            // Only matched sensor IDs produce a row. Non-matching nodes still pass their
            // descendants' rows up through the recursion below.
            if (isCorrectSensor)
            {
                DustSensor sensor = new DustSensor();
                sensor.Numb = numbCount.ToString();

                sensor.DustSortValue = 0;
                sensor.Loop = loopNumber;

                string dustVal = "";
                // Only properties the element actually declares are filled in. Name comes from the
                // tree node's visible text rather than the property page, and NUL characters in it
                // and in the serial are replaced with spaces.
                foreach (TTElementProperties p in element.Properties)
                {
                    if (p.ID == "NAME") sensor.Name = element.treeNode.Text.Replace("\0"," ");
                    if (p.ID == "ZONE") sensor.Zone = getPropertyValue(Tabs,element, p.ID);
                    if (p.ID == "SERIAL_ID") sensor.Serial = getPropertyValue(Tabs, element, p.ID).Replace("\0", " ");
                    if (p.ID == "DUST_LEVEL") dustVal = getPropertyValue(Tabs, element, p.ID);
                }
                sensor.DustValue = dustVal;
                // The numeric sort value allows at most two characters. For example, "42" gives
                // 42, while "100", "??", "" and any other non-number give -1, which orders them
                // below every valid level from 0 to 99.
                if (dustVal == "??")
                {
                    sensor.DustSortValue = -1;
                }
                int dustLevel = -1;
                if ((dustVal.Length < 3) && (int.TryParse(dustVal, out dustLevel)))
                {
                    sensor.DustSortValue = dustLevel;
                }
                else
                {
                    sensor.DustSortValue = -1;
                }

                dustList.Add(sensor);
                numbCount++;
            }

            // The recursion has no depth limit, so a very deep tree uses a matching depth of call
            // stack.
            foreach (TreeNode child in node.Nodes)
            {
                dustList.AddRange(GetNodeExport(Tabs, child));
            }

            return dustList;
        }

        /// <summary>
        /// Returns the pretty text of the first property with ID propId on the page registered
        /// under element.ID. It returns "" when no page exists for that ID or the page has no such
        /// property.
        /// </summary>
        private static string getPropertyValue(Dictionary<string, TTPropertyPage> Tabs, TTTreeElement element, string propId)
        {
            TTPropertyPage tab = null;
            string prop = "";

            if (Tabs.TryGetValue(element.ID, out tab))
            {
                // Called before the page's properties are read, so the text reflects whatever
                // GetValues puts into the page for this element. The same page object is shared by
                // all elements with the same ID.
                element.GetValues(tab);
                var tProp = tab.Properties.Where(x => x.ID == propId);
                if (tProp.Count() > 0)
                {
                    prop = tProp.First().GetPrettyText();
                }
            }

            return prop;
        }
    }
}
