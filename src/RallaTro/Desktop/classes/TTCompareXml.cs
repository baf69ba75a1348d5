/*
 * Compares two XML trees of ELEMENT nodes and returns readable difference messages; each ELEMENT
 * holds PROPERTIES/PROPERTY entries and nested ELEMENTS/ELEMENT children. CompareXml parses both
 * strings, stamps each ELEMENT with a __NUMBER__ sibling position, and then CompareNodes walks
 * both trees side by side. Matched properties whose values differ are reported with a path built
 * from those numbers and from names looked up in the spec document. Matched child elements are
 * compared recursively and then removed from both trees, so the children that remain are reported
 * as missing on one side. The IDs of differing properties are also appended to the caller's diffs
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class TTCompareXml
    {
        /// <summary>
        /// Looks under the spec's last child for the ELEMENT with elId and returns the TEXT of its
        /// PROPERTY with propId; when the element, the property or the TEXT attribute is absent,
        /// the raw propId is returned instead.
        /// </summary>
        public static string GetPropertyName(string propId, string elId, XmlDocument spec)
        {
            XmlNode nd = spec.LastChild;
            nd = nd.SelectSingleNode(string.Format("ELEMENT[@ID='{0}']", elId));
            if (nd == null) return propId;
            nd = nd.SelectSingleNode(string.Format("PROPERTIES/PROPERTY[@ID='{0}']", propId));
            if (nd == null) return propId;
            if (nd.Attributes["TEXT"] == null) return propId;
            return nd.Attributes["TEXT"].Value;
        }
        /// <summary>
        /// Returns the PRODUCTNAME of the spec element with that ID, or elId itself when no such
        /// ELEMENT exists.
        /// </summary>
        public static string GetElementName(string elId, XmlDocument spec)
        {
            XmlNode nd = spec.LastChild;
            nd = nd.SelectSingleNode(string.Format("ELEMENT[@ID='{0}']", elId));
            if (nd == null) return elId;
            return nd.Attributes["PRODUCTNAME"].Value;
        }
        /// <summary>
        /// Climbs from node up to the node whose ParentNode is null and, for each ELEMENT on the
        /// way (node included), prefixes "number.name / ", so the outermost element comes first;
        /// e.g. a root numbered 1 with a child numbered 3 gives "1.RootName / 3.ChildName / ".
        /// Every ELEMENT passed must carry __NUMBER__, which _EnumerateXml adds.
        /// </summary>
        public static string GetBackwardsPath(XmlNode node, XmlDocument spec)
        {
            XmlNode n = node;
            string str = "";
            while (n.ParentNode != null)
            {
                if (n.Name == "ELEMENT")
                {
                    str = n.Attributes["__NUMBER__"].Value + "." + GetElementName(n.Attributes["ID"].Value, spec) + " / " + str;
                }
                n = n.ParentNode;
            }
            return str;
        }
        public List<string> CompareNodes(XmlNode Node1, XmlNode Node2, XmlDocument spec, List<string>diffs)
        {
            List<string> ret = new List<string>();
            // Properties are paired by ID without regard to case, and the first matching property
            // in Node2 is used.
            foreach (XmlNode node1 in Node1.SelectNodes("PROPERTIES/PROPERTY"))
            {
                XmlNode node2Prop = null;
                foreach (XmlNode node2 in Node2.SelectNodes("PROPERTIES/PROPERTY"))
                {
                    string node2id = node2.Attributes["ID"].Value;
                    if (node1.Attributes["ID"].Value.ToUpper() == node2id.ToUpper())
                    {
                        node2Prop = node2;
                        break;
                    }
                }
                if (node2Prop != null)
                {
                    // Values are compared without regard to case, so hex strings that differ only
                    // in letter case count as equal.
                    if (node1.Attributes["VALUE"].Value.ToUpper() != node2Prop.Attributes["VALUE"].Value.ToUpper())
                    {
                        // When Node2's property is marked TEXT, both hex values are decoded to
                        // text and compared with NUL characters trimmed from both ends, so values
                        // that differ only in zero padding are not reported.
                        if (node2Prop.Attributes["TYPE"] != null && node2Prop.Attributes["TYPE"].Value == "TEXT")
                        {
                            string node1Value = BinaryToStr(node1.Attributes["VALUE"].Value.ToUpper());
                            string node2Value = BinaryToStr(node2Prop.Attributes["VALUE"].Value.ToUpper());
                            if (node1Value.Trim('\x0') == node2Value.Trim('\x0')) continue;
                        }
                        string path = "";
                        diffs.Add(node1.Attributes["ID"].Value);
                        
                        // The property's display name is looked up under Node1's element ID, and
                        // it is appended after the element chain leading to the property.
                        path = GetBackwardsPath(node1, spec) + GetPropertyName(node2Prop.Attributes["ID"].Value, Node1.Attributes["ID"].Value, spec);
                        ret.Add(string.Format(WelteRex.Language.Translations.Translate("DIFFINDATA"), path));
                    }
                }

            }
            // The child list is copied before iterating because the loop removes nodes from both
            // documents.
            foreach (XmlNode node1 in Node1.SelectNodes("ELEMENTS/ELEMENT").Cast<XmlNode>().ToList())
            {
                // Children are paired by exact ID; when an ID repeats in Node2, only the first
                // match is taken.
                XmlNode node2Elem = Node2.SelectSingleNode(string.Format("ELEMENTS/ELEMENT[@ID='{0}']", node1.Attributes["ID"].Value));
                if (node2Elem != null)
                {
                    ret.AddRange(CompareNodes(node1, node2Elem, spec, diffs));
                    // Removing both matched children leaves only unmatched ones for the two loops
                    // below; this changes the documents that CompareXml parsed.
                    node1.ParentNode.RemoveChild(node1);
                    node2Elem.ParentNode.RemoveChild(node2Elem);
                }
            }
            // Children left only in the first tree are reported with SOFTMISS, and those left only
            // in the second tree with HARDMISS.
            foreach (XmlNode node1 in Node1.SelectNodes("ELEMENTS/ELEMENT"))
            {
                string printStr = GetElementName(node1.Attributes["ID"].Value, spec);
                ret.Add(string.Format(WelteRex.Language.Translations.Translate("SOFTMISS"), printStr));
            }
            foreach (XmlNode node2 in Node2.SelectNodes("ELEMENTS/ELEMENT"))
            {
                string printStr = GetElementName(node2.Attributes["ID"].Value, spec);
                ret.Add(string.Format(WelteRex.Language.Translations.Translate("HARDMISS"), printStr));
            }
            return ret;
        }

        /// <summary>
        /// Pads an odd-length hex string with a leading zero so that the digits pair up, then
        /// decodes the bytes from String2ByteArray as UTF-16 little-endian text.
        /// </summary>
        private string BinaryToStr(string bin)
        {
            if (bin.Length % 2 == 1)
            {
                bin = "0" + bin;
            }
            byte[] retVal = WelteRex.ReadWriteIO.TTMemoryOperations.String2ByteArray(bin);
            return System.Text.Encoding.Unicode.GetString(retVal);
        }

        public List<string> CompareXml(string xml1, string xml2, XmlDocument spec, List<string> diffs)
        {
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(xml1);

            XmlDocument doc2 = new XmlDocument();
            doc2.LoadXml(xml2);

            // Numbering has to come before the comparison, because GetBackwardsPath reads the
            // __NUMBER__ attributes.
            _EnumerateXml(doc1.LastChild);
            _EnumerateXml(doc2.LastChild);

            return CompareNodes(doc1.LastChild, doc2.LastChild, spec, diffs);
        }

        /// <summary>
        /// Gives the node number 1 when it has no __NUMBER__ yet, numbers its ELEMENTS/ELEMENT
        /// children 1, 2, 3 in document order, and then recurses into each child; e.g. a third
        /// child gets "3", so every number is a position among siblings.
        /// </summary>
        private void _EnumerateXml(XmlNode node)
        {
            int TagNumber = 1;
            if (node.Attributes["__NUMBER__"] == null)
            {
                XmlAttribute att = node.OwnerDocument.CreateAttribute("__NUMBER__");
                att.Value = TagNumber.ToString();
                node.Attributes.Append(att);
            }
            XmlNodeList children = node.SelectNodes("ELEMENTS/ELEMENT");
            foreach (XmlNode child in children)
            {
                XmlAttribute att = child.OwnerDocument.CreateAttribute("__NUMBER__");
                att.Value = TagNumber.ToString();
                child.Attributes.Append(att);
                TagNumber++;
            }
            foreach (XmlNode child in children)
            {
                _EnumerateXml(child);
            }
        }
    }
}
