/*
 * Builds and loads a configuration tree of elements and properties from XML specifications. The
 * static constructor merges the top-level ELEMENT nodes from one language-resolved base XML per
 * configuration subfolder into the shared Doc and tags each with its BASEPATH; the element lookups
 * all read that Doc. CreateProperty, GetProperties, GetRules and GetAnnouncements turn PROPERTY,
 * RULE and ANNOUNCEMENT nodes into typed objects. GetTreeXml serialises a TreeNode hierarchy to
 * XML with property data as hex, LoadTreeXml and LoadTreeXmlR rebuild a tree from such XML, and
 * ModifyData copies stored values into an existing tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using log4net;
using WelteRex.Language;

namespace RallaTro.Desktop.classes
{
    public class TTObjectFactory
    {
        /// <summary>
        /// Parent element IDs whose children ModifyData locates with a three-level XPath through
        /// the grandparent's ID and a child position.
        /// </summary>
        static readonly string[] level3dev = {"IRIS_SENSORS", "IRIS_MODULES", "IRIS8_SENSORS", "IRIS8_MODULES", "IRIS4_SENSORS", "IRIS4_MODULES"};
        /// <summary>
        /// Parent element IDs for which ModifyData addresses the grandparent by its 1-based
        /// position in the tree rather than by its ID.
        /// </summary>
        static readonly string[] level3devEclipse =
        {
            "ECLIPSE8P_PAX_WL_DEVICES", "ECLIPSE8P_PAX_WL_REMOTES",
            "ECLIPSE16_PAX_WL_DEVICES", "ECLIPSE16_PAX_WL_REMOTES",
            "ECLIPSE_PAX_WL_DEVICES", "ECLIPSE_PAX_WL_REMOTES",
            "ECLIPSE99_PAX_WL_DEVICES", "ECLIPSE99_PAX_WL_REMOTES",
        };
        /// <summary>
        /// Merged specification read by every static lookup; its root is an ELEMENTS node holding
        /// all loaded ELEMENT nodes, and it holds only that root when the configuration directory
        /// cannot be listed.
        /// </summary>
        static XmlDocument Doc;
        static readonly ILog logger;

        /// <summary>
        /// The static constructor runs once per process before the class is first used, so the
        /// specification loads a single time; a failure to list the base directory is only logged.
        /// </summary>
        static TTObjectFactory()
        {
            logger = LogManager.GetLogger(typeof(TTObjectFactory));
            LoadFromNetworkSpecification();
        }
        /// <summary>
        /// Returns the shortest path in files, with the earliest one winning ties; e.g. of "a.xml"
        /// and "a_de.xml" it picks "a.xml". An empty array throws, and the caller avoids this by
        /// skipping folders that have no files.
        /// </summary>
        public static string GetBaseXmlFile(string[] files)
        {
            string baseFile = files[0];
            foreach (string file in files)
            {
                if (file.Length < baseFile.Length) baseFile = file;
            }
            return baseFile;
        }

        /// <summary>
        /// Treats each immediate subdirectory of the configuration folder as one system; the base
        /// XML in its config folder, switched to the current language by LangFile, contributes its
        /// ELEMENTS/ELEMENT nodes.
        /// </summary>
        private static void LoadFromNetworkSpecification()
        {
            Doc = new XmlDocument();
            XmlNode eleRoot = Doc.CreateElement("ELEMENTS");
            Doc.AppendChild(eleRoot);

            XmlDocument x = new XmlDocument();
            // The folder is resolved next to the running executable, not against the working
            // directory.
            string basePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\configuration";
            string[] dirs = new string[0];
            try
            {
                dirs = Directory.GetDirectories(basePath);
            }
            catch (Exception ex)
            {
                logger.Error("Could not load configuration directory " + basePath + ": " + ex.Message);
                return;
            }
            foreach (string sysdir in dirs)
            {
                string[] files = new string[0];
                string configDirPath = sysdir + "\\config";
                try
                {
                    // A missing or unreadable config folder leaves files empty, and that folder is
                    // skipped.
                    files = Directory.GetFiles(configDirPath, "*.xml");
                }
                catch (Exception)
                {

                }
                if (files.Length == 0)
                    continue;
                var baseFile = GetBaseXmlFile(files);
                string xmlPath = TTLanguages.LangFile(baseFile);
                // One XmlDocument is reused for every folder; each Load replaces its previous
                // content, which is safe because the elements are imported into Doc first.
                x.Load(xmlPath);

                foreach (XmlNode node in x.SelectNodes("ELEMENTS/ELEMENT"))
                {
                    // ImportNode makes a deep copy owned by Doc, because nodes cannot be appended
                    // across documents.
                    XmlNode nn = Doc.ImportNode(node, true);
                    eleRoot.AppendChild(nn);
                    var xAttr = Doc.CreateAttribute("BASEPATH");
                    // BASEPATH always ends in a backslash, so a relative path such as "help\\file"
                    // can be appended directly.
                    xAttr.Value = sysdir.EndsWith("\\") ? sysdir : sysdir + "\\";
                    nn.Attributes.Append(xAttr);
                }
            }
        }

        /// <summary>
        /// Returns the shared Doc itself, so any change the caller makes is seen by every later
        /// lookup.
        /// </summary>
        public static XmlDocument GetSpecification()
        {
            return Doc;
        }

        /// <summary>
        /// Opens a topic from the help folder next to the executable, using helpFile as given
        /// without language resolution.
        /// </summary>
        public static void ShowHelp(string theme, string helpFile)
        {
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            path = path + "\\help\\" + helpFile;
            System.Windows.Forms.Help.ShowHelp(null, path, HelpNavigator.Topic, theme);
        }

        /// <summary>
        /// Opens the topic in basePath\help\helpFile (its language version when there is one).
        /// </summary>
        public static void ShowHelp(string theme, string helpFile, string basePath)
        {
            // basePath has to end with a backslash, as BASEPATH values do, because "help\\" is
            // appended without a separator.
            System.Windows.Forms.Help.ShowHelp(null, TTLanguages.LangFile(basePath + "help\\" + helpFile), HelpNavigator.Topic, theme);
        }

        public static string GetElementAttribute(string elementId, string attrId, string dflt)
        {
            try
            {
                // A missing element or attribute makes this expression throw, and the catch turns
                // either case into dflt.
                return Doc.SelectSingleNode(string.Format("/ELEMENTS/ELEMENT[@ID='{0}']", elementId)).Attributes[attrId].Value;
            }
            catch
            {
                return dflt;
            }

        }

        /// <summary>
        /// Depth-first search that returns the first property with this ID that is also Selected. A
        /// non-matching or unselected property is searched further only if it is a tab, AND or
        /// GROUP container, and the result is null when nothing matches.
        /// </summary>
        public static TTProperty GetPropertyById(List<TTProperty> properties, string id)
        {
            foreach (TTProperty p in properties)
            {
                if (p.ID == id && p.Selected)
                {
                    return p;
                }
                else
                {
                    TTProperty FoundProperty = null;
                    // The dispatch uses the lowercase runtime type name, so a class derived from
                    // one of these containers is not searched into.
                    switch (p.GetType().Name.ToLower())
                    {
                        case "tttabproperty":
                            FoundProperty = GetPropertyById(((TTTabProperty)p).GetSubProperties(), id);
                            break;
                        case "ttandproperty":
                            FoundProperty = GetPropertyById(((TTANDProperty)p).GetSubProperties(), id);
                            break;
                        case "ttgroupproperty":
                            FoundProperty = GetPropertyById(((TTGROUPProperty)p).GetSubProperties(), id);
                            break;
                    }
                    if (FoundProperty != null)
                    {
                        return FoundProperty;
                    }
                }
            }
            return null;
        }

        public static TTProperty CreateProperty(XmlNode Node)
        {
            TTProperty ret = null;
            // Maps the TYPE attribute to the matching property class; the new object then
            // configures itself from the node through InitFromXml.
            switch (Node.Attributes["TYPE"].Value)
            {
                case "LIST":
                    ret = new TTListProperty();
                    break;
                case "TEXT":
                    ret = new TTTextProperty();
                    break;
                case "BYTEARRAY":
                    ret = new TTByteArrayProperty();
                    break;
                case "INT":
                    ret = new TTIntProperty();
                    break;
                case "INTBASE":
                    ret = new TTIntBaseProperty();
                    break;
                case "DECIMAL":
                    ret = new TTDecimalProperty();
                    break;
                case "IP":
                    ret = new TTIPProperty();
                    break;
                case "CHECK":
                    ret = new TTCheckProperty();
                    break;
                case "PAD":
                    ret = new TTPadProperty();
                    break;
                case "TAB":
                    ret = new TTTabProperty();
                    break;
                case "TIME":
                    ret = new TTTimeProperty();
                    break;
                case "WEEK":
                    ret = new TTWeekProperty();
                    break;
                case "HIDDEN":
                    ret = new TTHiddenProperty();
                    break;
                case "INTLIST":
                    ret = new TTIntListProperty();
                    break;
                case "AND":
                    ret = new TTANDProperty();
                    break;
                case "GROUP":
                    ret = new TTGROUPProperty();
                    break;
                case "PASSWORD":
                    ret = new TTPasswordProperty();
                    break;
            }
            ret.InitFromXml(Node);
            return ret;
        }


        /// <summary>
        /// Creates one property object per direct PROPERTY child, in document order.
        /// </summary>
        public static List<TTProperty> GetProperties(XmlNode Node)
        {
            List<TTProperty> ret = new List<TTProperty>();
            foreach (XmlNode node in Node.SelectNodes("PROPERTY"))
            {
                TTProperty add = CreateProperty(node);
                if (add != null)
                {
                    ret.Add(add);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds only UNIQUE, DATE and INTEGRATED rules and skips RULE nodes of any other type;
        /// each rule is bound to page before it reads its settings.
        /// </summary>
        public static List<TTRule> GetRules(XmlNode Node, TTPropertyPage page)
        {
            List<TTRule> ret = new List<TTRule>();
            foreach (XmlNode node in Node.SelectNodes("RULE"))
            {
                TTRule r = null;
                switch (node.Attributes["TYPE"].Value)
                {
                    case "UNIQUE":
                        r = new TTUniqueRule(page);
                        break;
                    case "DATE":
                        r = new TTDateRule(page);
                        break;
                    case "INTEGRATED":
                        r = new TTIntegratedRule(page);
                        break;
                }
                if (r != null)
                {
                    r.ReadFromXml(node);
                    ret.Add(r);
                }
            }
            return ret;
        }

        /// <summary>
        /// Every direct ANNOUNCEMENT child becomes an announcement bound to page, in document
        /// order.
        /// </summary>
        public static List<TTAnnouncement> GetAnnouncements(XmlNode Node, TTPropertyPage page)
        {
            List<TTAnnouncement> ret = new List<TTAnnouncement>();
            foreach (XmlNode node in Node.SelectNodes("ANNOUNCEMENT"))
            {
                TTAnnouncement add = new TTAnnouncement(page);
                add.ReadFromXml(node);
                ret.Add(add);
            }
            return ret;
        }

        /// <summary>
        /// Returns the first spec element marked ROOTELEMENT="1", built with auto-create on and the
        /// given restrictions, or null when no element is marked.
        /// </summary>
        public static TTTreeElement GetRootElement(List<TTContainRestriction> restrictions)
        {
            foreach (XmlNode node in Doc.LastChild.SelectNodes("ELEMENT"))
            {
                if (node.Attributes["ROOTELEMENT"] != null && node.Attributes["ROOTELEMENT"].Value == "1")
                {
                    return new TTTreeElement(node, true, restrictions);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a top-level spec element by exact, case-sensitive ID and returns null for an
        /// unknown ID.
        /// </summary>
        public static TTTreeElement GetElementById(string ID, bool autoCreate)
        {
            XmlNode nd = Doc.LastChild.SelectSingleNode(string.Format("ELEMENT[@ID='{0}']", ID));
            if (nd == null) return null;
            if (nd.Attributes["ROOTELEMENT"] != null && nd.Attributes["ROOTELEMENT"].Value == "1")
            {
                // Root elements always receive the shared root restrictions here, whatever the
                // caller passes for other elements.
                return new TTTreeElement(nd, autoCreate, TTContainRestriction.RootElementRestrictions);
            }
            else
            {
                return new TTTreeElement(nd, autoCreate, null);
            }
        }

        /// <summary>
        /// Works like GetElementById, but matches only elements flagged AUTOCREATE="1" and always
        /// builds them with auto-create on.
        /// </summary>
        public static TTTreeElement GetAutoElementById(string ID)
        {
            foreach (XmlNode nd in Doc.LastChild.SelectNodes("ELEMENT"))
            {
                if (nd.Attributes["ID"].Value == ID && nd.Attributes["AUTOCREATE"] != null && nd.Attributes["AUTOCREATE"].Value == "1")
                {
                    return new TTTreeElement(nd, true, null);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, padding values below 0x10 with a zero;
        /// e.g. {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArray2Hex(Byte[] value)
        {
            StringBuilder sb = new StringBuilder(value.Length * 2);
            foreach (byte b in value)
            {
                if (b < 0x10)
                {
                    sb.Append("0");
                    sb.Append(Convert.ToString(b, 16));
                }
                else
                    sb.Append(Convert.ToString(b, 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes the string as UTF-16 little-endian and then hex-encodes it like ByteArray2Hex;
        /// e.g. "A" gives bytes {0x41, 0x00} and so "4100".
        /// </summary>
        public static string String2Hex(string value)
        {
            UnicodeEncoding encoder = new UnicodeEncoding();
            byte[] buf = encoder.GetBytes(value);
            StringBuilder sb = new StringBuilder(buf.Length * 2);
            foreach (byte b in buf)
            {
                if (b < 0x10)
                {
                    sb.Append("0");
                    sb.Append(Convert.ToString(b, 16));
                }
                else
                    sb.Append(Convert.ToString(b, 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads two hex digits per byte; e.g. "0aff" gives {0x0A, 0xFF}. With an odd length the
        /// last Substring throws, and non-hex digits make Convert.ToByte throw.
        /// </summary>
        public static Byte[] Hex2ByteArray(string value)
        {
            Byte[] vtemp = new Byte[value.Length / 2];
            for (int vcount = 0; vcount < value.Length; vcount += 2)
            {
                string t = value.Substring(vcount, 2);
                vtemp[vcount / 2] = Convert.ToByte(t, 16);
            }
            return vtemp;
        }

        /// <summary>
        /// Serialises the tree node and all of its descendants into a standalone document whose
        /// root is an ELEMENT with its ID, a PROPERTIES list with hex values and an ELEMENTS list
        /// of children. Each child is built as its own document and imported. When addPropTxt is
        /// set, text properties get TYPE="TEXT", which TTCompareXml uses to compare decoded text.
        /// </summary>
        public static XmlDocument GetTreeXml(System.Windows.Forms.TreeNode Root, bool addPropTxt = false )
        {
            TTTreeElement root = (TTTreeElement)Root.Tag;
            XmlDocument retVal = new XmlDocument();
            XmlNode eleRoot = retVal.CreateNode(XmlNodeType.Element, "ELEMENT", null);
            retVal.AppendChild(eleRoot);

            XmlAttribute idAttr = retVal.CreateAttribute("ID");
            idAttr.Value = root.ID;
            eleRoot.Attributes.Append(idAttr);

            // Only the top node of the tree records the current language.
            if (Root.Parent == null)
            {
                XmlAttribute langAttr = retVal.CreateAttribute("LANG");
                langAttr.Value = TTLanguages.CurrentLanguage.ShortName;
                eleRoot.Attributes.Append(langAttr);
            }

            // Only nodes exactly one level below the top record XMLVERSION.
            if (Root.Parent != null && Root.Parent.Parent == null)
            {
                XmlAttribute versionAttr = retVal.CreateAttribute("XMLVERSION");
                versionAttr.Value = root.XMLVersion;
                eleRoot.Attributes.Append(versionAttr);
            }

            XmlNode eleProperties = retVal.CreateNode(XmlNodeType.Element, "PROPERTIES", null);
            eleRoot.AppendChild(eleProperties);
            // In the first pass, propCache keeps the first property for each ID compared without
            // case. For an ID seen again, dupeProps starts with that first occurrence and is
            // overwritten by each later occurrence that is Selected; e.g. ID "A" three times with
            // only the second Selected ends with the second.
            Dictionary<string, TTElementProperties> propCache = new Dictionary<string, TTElementProperties>();
            Dictionary<string, TTElementProperties> dupeProps = new Dictionary<string, TTElementProperties>();
            List<string> output = new List<string>();
            foreach (TTElementProperties p in root.Properties)
            {
                string id = p.ID.ToUpper();
                // This is a duplicate ID
                if (propCache.ContainsKey(id))
                {
                    if (!dupeProps.ContainsKey(id)) dupeProps.Add(id, propCache[id]);
                    if (p.Selected) dupeProps[id] = p;
                } // if (propCache.ContainsKey(id
                else // if (propCache.ContainsKey(id
                {
                    propCache.Add(p.ID.ToUpper(), p);
                } // if (propCache.ContainsKey(id
            } // foreach (TTElementProperties p in roo
            // The second pass keeps the original order: a duplicated ID is written once, at its
            // first occurrence, with the chosen property's ID and data, and all other properties
            // are written as they are.
            foreach (TTElementProperties p in root.Properties)
            {
                string id = p.ID.ToUpper();
                if (dupeProps.ContainsKey(id)) // A duplicate!
                {
                    if (!output.Contains(id)) // Havent added this property yet
                    {
                        TTElementProperties selectedProperty = dupeProps[id];

                        XmlNode nodeProperty = retVal.CreateNode(XmlNodeType.Element, "PROPERTY", null);
                        XmlAttribute propIDAttr = retVal.CreateAttribute("ID");
                        propIDAttr.Value = selectedProperty.ID;
                        XmlAttribute propValueAttr = retVal.CreateAttribute("VALUE");
                        propValueAttr.Value = ByteArray2Hex(selectedProperty.data);
                        nodeProperty.Attributes.Append(propIDAttr);
                        nodeProperty.Attributes.Append(propValueAttr);
                        // The TYPE flag follows the occurrence being visited, p, and not the
                        // chosen property.
                        if (addPropTxt && p.Type == "TEXT")
                        {
                            XmlAttribute propTypeAttr = retVal.CreateAttribute("TYPE");
                            propTypeAttr.Value = "TEXT";
                            nodeProperty.Attributes.Append(propTypeAttr);
                        }
                        eleProperties.AppendChild(nodeProperty);
                        // Recording the ID makes later occurrences of the same duplicate write
                        // nothing.
                        output.Add(p.ID.ToUpper());
                    } // if (!output.Contains(id)
                } else { // if(dupeProps.ContainsKey(id)
                    XmlNode nodeProperty = retVal.CreateNode(XmlNodeType.Element, "PROPERTY", null);
                    XmlAttribute propIDAttr = retVal.CreateAttribute("ID");
                    propIDAttr.Value = p.ID;
                    XmlAttribute propValueAttr = retVal.CreateAttribute("VALUE");
                    propValueAttr.Value = ByteArray2Hex(p.data);
                    nodeProperty.Attributes.Append(propIDAttr);
                    nodeProperty.Attributes.Append(propValueAttr);
                    if (addPropTxt && p.Type == "TEXT")
                    {
                        XmlAttribute propTypeAttr = retVal.CreateAttribute("TYPE");
                        propTypeAttr.Value = "TEXT";
                        nodeProperty.Attributes.Append(propTypeAttr);
                    }
                    eleProperties.AppendChild(nodeProperty);
                } // if(dupeProps.ContainsKey(id)
            }

            XmlNode eleChildren = retVal.CreateNode(XmlNodeType.Element, "ELEMENTS", null);
            eleRoot.AppendChild(eleChildren);
            // Children are serialised recursively and appended in tree order.
            foreach (TreeNode node in Root.Nodes)
            {
                XmlDocument tmpxml = GetTreeXml(node, addPropTxt);
                XmlNode xn = retVal.ImportNode(tmpxml.LastChild, true);
                eleChildren.AppendChild(xn);
            }
            return retVal;
        }

        /// <summary>
        /// Builds the element named by the top ID from the spec, copies the stored hex values onto
        /// its properties by ID without regard to case, and recurses for each stored child. Throws
        /// when the ID is not in the spec.
        /// </summary>
        public static TreeNode LoadTreeXml(string xml, bool hideOldProperties)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string productId = doc.LastChild.Attributes["ID"].Value;
            if (doc.LastChild.Attributes["LANG"] != null)
            {
                // A stored LANG attribute, which GetTreeXml writes only on the top node, is passed
                // on to fMain.TDFLanguage.
                fMain.TDFLanguage = doc.LastChild.Attributes["LANG"].Value;
            }
            TTTreeElement retVal = GetElementById(productId, false);
            if (retVal == null)
            {
                throw new Exception(string.Format("Could not find element '{0}'", productId));
            }
            Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();
            foreach (XmlNode node in doc.LastChild.SelectNodes("PROPERTIES/PROPERTY"))
            {
                Byte[] value = Hex2ByteArray(node.Attributes["VALUE"].Value);
                string key = node.Attributes["ID"].Value.ToLower();
                // When an ID repeats, the last stored value wins.
                if (values.ContainsKey(key))
                {
                    values[key] = value;
                }
                else
                {
                    values.Add(key, value);
                }
            }
            foreach (TTElementProperties p in retVal.Properties)
            {
                if (values.ContainsKey(p.ID.ToLower()))
                {
                    p.data = values[p.ID.ToLower()];
                }
                else if( hideOldProperties )
                {
                    p.hidden = true;
                }
                // When TitlePlus names this property, its data decoded as UTF-16 becomes the
                // extended title.
                if (!string.IsNullOrEmpty(retVal.TitlePlus) && retVal.TitlePlus == p.ID)
                {
                    retVal.ExtendedTitle = Encoding.Unicode.GetString(p.data);
                }
            }
            foreach (XmlNode node in doc.LastChild.SelectNodes("ELEMENTS/ELEMENT"))
            {
                TreeNode childNode = LoadTreeXml(node.OuterXml, hideOldProperties);
                retVal.treeNode.Nodes.Add(childNode);
                ((TTTreeElement)childNode.Tag).NumerateName();
            }
            // XMLVERSION is applied only after all children have been loaded.
            if (doc.LastChild.Attributes["XMLVERSION"] != null)
            {
                retVal.XMLVersion = doc.LastChild.Attributes["XMLVERSION"].Value;
            }

            return retVal.treeNode;
        }

        /// <summary>
        /// Fills the top element's properties by checking every spec property for each stored
        /// property, without regard to case, so later duplicates overwrite earlier ones. Each
        /// stored child is added through FillTreeNodeWithDefaultTDFOrXML and then filled by
        /// ModifyData from that child's XML instead of by recursing.
        /// </summary>
        public static TreeNode LoadTreeXmlR(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string productId = doc.LastChild.Attributes["ID"].Value;
            if (doc.LastChild.Attributes["LANG"] != null)
            {
                fMain.TDFLanguage = doc.LastChild.Attributes["LANG"].Value;
            }
            TTTreeElement retVal = GetElementById(productId, false);
            if (retVal == null)
            {
                throw new Exception(string.Format("Could not find element '{0}'", productId));
            }
            foreach (XmlNode node in doc.LastChild.SelectNodes("PROPERTIES/PROPERTY"))
            {
                Byte[] value = Hex2ByteArray(node.Attributes["VALUE"].Value);
                string key = node.Attributes["ID"].Value;
                foreach (TTElementProperties p in retVal.Properties)
                {
                    if (p.ID.ToLower() == key.ToLower())
                    {
                        p.data = value;
                    }
                }
            }
            foreach (XmlNode node in doc.LastChild.SelectNodes("ELEMENTS/ELEMENT"))
            {
                string ChildID = node.Attributes["ID"].Value;
                // The child tree node is created from the spec by ID under the parent; its values
                // are set afterwards by ModifyData.
                TreeNode newTmpNode = TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(retVal.treeNode, ChildID);
                ((TTTreeElement)newTmpNode.Tag).NumerateName();

                XmlDocument tmpdoc = new XmlDocument();
                tmpdoc.LoadXml(node.OuterXml);

                // The counter restarts at 1 for each stored child; ModifyData takes it by
                // reference and advances it only for auto-created elements.
                int nextChildElementNumberForAdd = 1;
                ModifyData(tmpdoc.FirstChild, null, newTmpNode, ref nextChildElementNumberForAdd);
            }

            return retVal.treeNode;
        }

        /// <summary>
        /// Copies stored property values from xmlNode onto the element of currentNode and then onto
        /// its descendant tree nodes. Without a parent, the properties come straight from xmlNode's
        /// PROPERTIES. Otherwise an XPath finds the stored child by the parent's ID and a 1-based
        /// position or by the child's own ID, and siblings share elementNumber through the caller's
        /// loop.
        /// </summary>
        private static void ModifyData(XmlNode xmlNode, TreeNode parentNode, TreeNode currentNode, ref int elementNumber)
        {
            TTTreeElement parentElement = null;
            if (parentNode != null)
            {
                parentElement = parentNode.Tag as TTTreeElement;
            }
            TTTreeElement currentElement = null;
            if (currentNode != null)
            {
                currentElement = currentNode.Tag as TTTreeElement;
            }

            if (currentElement != null)
            {
                string xPath;

                if (parentElement != null)
                {
                    // By default the stored child is selected by position under the parent ID,
                    // whatever its own ID; e.g. parent "P" and number 2 give
                    // //ELEMENT[@ID='P']/ELEMENTS/ELEMENT[2]/PROPERTIES/PROPERTY. The // prefix
                    // matches an element with that ID at any depth.
                    xPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[{1}]/PROPERTIES/PROPERTY"
                        , parentElement.ID, elementNumber);
                    // An element that cannot change type is matched by its own ID. With
                    // AUTOCREATECOUNT above 1, the position among siblings of the same ID is
                    // added; otherwise the properties of every stored child with that ID are
                    // selected, and the later ones overwrite earlier values below.
                    if (currentElement.CanChangeTo.Count == 0)
                    {
                        if (currentElement.AUTOCREATE && currentElement.AUTOCREATECOUNT > 1)
                        {
                            xPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[@ID='{1}'][{2}]/PROPERTIES/PROPERTY"
                            , parentElement.ID, currentElement.ID, elementNumber);
                        }
                        else
                        {
                            xPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[@ID='{1}']/PROPERTIES/PROPERTY"
                                , parentElement.ID, currentElement.ID, elementNumber);
                        }
                    }

                    // For parents listed in level3dev with a known grandparent, the path is
                    // anchored one level higher on the grandparent's ID and picks the child by
                    // position, replacing the choice above.
                    if (Array.IndexOf(level3dev, parentElement.ID) >= 0 && parentNode != null)
                    {
                        TTTreeElement parentparentElement = null;
                        if (parentNode.Parent != null)
                        {
                            parentparentElement = parentNode.Parent.Tag as TTTreeElement;
                        }
                        if (parentparentElement != null)
                        {
                            xPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[@ID='{1}']/ELEMENTS/ELEMENT[{2}]/PROPERTIES/PROPERTY"
                            , parentparentElement.ID, parentElement.ID, elementNumber);
                        }
                    }
                    // For level3devEclipse parents, the grandparent is given by its tree index
                    // plus one, e.g. index 0 becomes ELEMENT[1]; under //, that predicate counts
                    // ELEMENT siblings at any depth.
                    if (Array.IndexOf(level3devEclipse, parentElement.ID) >= 0 && parentNode != null)
                    {
                        TTTreeElement parentparentElement = null;
                        if (parentNode.Parent != null)
                        {
                            parentparentElement = parentNode.Parent.Tag as TTTreeElement;
                        }
                        if (parentparentElement != null)
                        {
                            xPath = string.Format("//ELEMENT[{0}]/ELEMENTS/ELEMENT[@ID='{1}']/ELEMENTS/ELEMENT[{2}]/PROPERTIES/PROPERTY"
                            , parentparentElement.treeNode.Index + 1, parentElement.ID, elementNumber);
                        }
                    }
                }
                else
                {
                    xPath = "PROPERTIES/PROPERTY";
                }
                // This is read before any swap below, so it reflects the element originally in the
                // tree.
                bool loop = currentElement.AUTOCREATE && currentElement.AUTOCREATECOUNT > 0;
                // When the stored child at this position has a different allowed ID, the tree node
                // is replaced by a fresh element of that ID at the same index. A stored child
                // without a parent was already built with its stored ID.
                if (currentElement.CanChangeTo.Count > 0 && parentElement != null)
                {
                    TTTreeElement childElement = null;
                    // This is the same addressing as the property path above, but it selects the
                    // stored ELEMENT itself so its ID can be compared.
                    string childXPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[{1}]", parentElement.ID,
                        elementNumber);
                    if (Array.IndexOf(level3dev, parentElement.ID) >= 0 && parentNode != null)
                    {
                        TTTreeElement parentparentElement = null;
                        if (parentNode.Parent != null)
                        {
                            parentparentElement = parentNode.Parent.Tag as TTTreeElement;
                        }
                        if (parentparentElement != null)
                        {
                            childXPath = string.Format("//ELEMENT[@ID='{0}']/ELEMENTS/ELEMENT[@ID='{1}']/ELEMENTS/ELEMENT[{2}]"
                                , parentparentElement.ID, parentElement.ID, elementNumber);
                        }
                    }
                    if (Array.IndexOf(level3devEclipse, parentElement.ID) >= 0 && parentNode != null)
                    {
                        TTTreeElement parentparentElement = null;
                        if (parentNode.Parent != null)
                        {
                            parentparentElement = parentNode.Parent.Tag as TTTreeElement;
                        }
                        if (parentparentElement != null)
                        {
                            childXPath = string.Format("//ELEMENT[{0}]/ELEMENTS/ELEMENT[@ID='{1}']/ELEMENTS/ELEMENT[{2}]"
                                , parentparentElement.treeNode.Index + 1, parentElement.ID, elementNumber);
                        }
                    }
                    XmlNode xmlChildElement = xmlNode.SelectSingleNode(childXPath);
                    if (xmlChildElement != null)
                    {
                        string xmlChildElementID = xmlChildElement.Attributes["ID"].Value;
                        if (xmlChildElementID == currentElement.ID)
                        {
                            // Update From XML
                            childElement = GetElementById(xmlChildElementID, true);
                            // Even when the ID matches, the node is replaced by an element freshly
                            // built from the spec at the same sibling index, so the replacement
                            // starts from spec defaults before the values are applied.
                            int currNodeIndex = currentElement.treeNode.Index;
                            TreeNode aParentTreeNode = currentElement.treeNode.Parent;
                            currentElement.treeNode.Remove();
                            aParentTreeNode.Nodes.Insert(currNodeIndex, childElement.treeNode);
                            currentNode = childElement.treeNode;
                            currentElement = childElement;
                        }
                        else
                        {
                            // A different stored ID is accepted when CanChangeTo lists that ID or
                            // lists the current element's own ID; otherwise the existing node
                            // stays.
                            if (currentElement.CanChangeTo.Contains(xmlChildElementID) || currentElement.CanChangeTo.Contains(currentElement.ID))
                            {
                                // Change to specified from CanChangeTo
                                childElement = GetElementById(xmlChildElementID, true);
                                int currNodeIndex = currentElement.treeNode.Index;
                                TreeNode aParentTreeNode = currentElement.treeNode.Parent;
                                currentElement.treeNode.Remove();
                                aParentTreeNode.Nodes.Insert(currNodeIndex, childElement.treeNode);
                                currentNode = childElement.treeNode;
                                currentElement = childElement;
                            }
                        }
                    }
                    // The element name is renumbered after a swap, because the replacement is a
                    // new element.
                    if (childElement != null)
                    {
                        currentElement = childElement;
                        currentElement.NumerateName();
                    }
                }

                // The property path was built from the element that was there before any swap, so
                // after a type change the values are still read from the same stored position.
                XmlNodeList dataMap = xmlNode.SelectNodes(xPath);

                // Advancing the shared counter here makes the next sibling look at the following
                // position.
                if (loop)
                {
                    elementNumber++;
                }

                // currentNodeElement is read from the tree node, so after a swap it is the
                // replacement element.
                TTTreeElement currentNodeElement = currentNode.Tag as TTTreeElement;
                // For each property, every stored node with the same case-sensitive ID is applied
                // in order, so the last match wins.
                foreach (TTElementProperties pp in currentElement.Properties)
                {
                    foreach (XmlNode node in dataMap)
                    {
                        string propName = node.Attributes["ID"].Value;
                        if (pp.ID == propName)
                        {
                            Byte[] value = Hex2ByteArray(node.Attributes["VALUE"].Value);
                            pp.data = value;
                        }
                    }
                    if (!string.IsNullOrEmpty(currentElement.TitlePlus) && currentElement.TitlePlus == pp.ID && currentNodeElement != null)
                    {
                        currentNodeElement.ExtendedTitle = Encoding.Unicode.GetString(pp.data);
                    }
                }
                // Refreshes the displayed title once all the properties are set.
                if (!string.IsNullOrEmpty(currentElement.TitlePlus) && currentNodeElement != null)
                {
                    currentNodeElement.updateElTitle();
                }
            }
            // Children get their own counter starting at 1 and are searched in the same xmlNode,
            // relying on the parent-ID paths rather than on a narrowed subtree.
            int nextChildElementNumber = 1;
            // After a swap, currentNode is the replacement's tree node, so its children are the
            // ones that get filled.
            foreach (TreeNode node in currentNode.Nodes)
            {
                ModifyData(xmlNode, currentNode, node, ref nextChildElementNumber);
            }
        }

        /// <summary>
        /// Reads from the start of val: size 1 gives the byte itself, size 2 an unsigned 16-bit
        /// value and size 4 a signed 32-bit value, in machine byte order; any other size gives 0.
        /// e.g. {0x34, 0x12} with size 2 gives 0x1234 on little-endian machines.
        /// </summary>
        public static int BytesToInt(Byte[] val, int size)
        {
            int retVal = 0;
            switch (size)
            {
                case 1:
                    retVal = val[0];
                    break;
                case 2:
                    retVal = BitConverter.ToUInt16(val, 0);
                    break;
                case 4:
                    retVal = BitConverter.ToInt32(val, 0);
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Parses val into bytes: size 1 fills one byte, and sizes 2 and 4 replace the zeroed
        /// buffer with the BitConverter bytes of an unsigned 16- or 32-bit value; any other size
        /// returns size zero bytes. e.g. "4660" with size 2 gives {0x34, 0x12} on little-endian
        /// machines, and "70000" with size 2 throws because it is out of range.
        /// </summary>
        public static Byte[] StringToBytes(string val, int size)
        {
            Byte[] retVal = new Byte[size];
            switch (size)
            {
                case 1:
                    retVal[0] = Byte.Parse(val);
                    break;
                case 2:
                    retVal = BitConverter.GetBytes(UInt16.Parse(val));
                    break;
                case 4:
                    retVal = BitConverter.GetBytes(UInt32.Parse(val));
                    break;
                default:
                    break;
            }
            return retVal;

        }
    }
}
