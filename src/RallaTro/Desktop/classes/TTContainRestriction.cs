/*
 * Reads one restriction from an XML fragment: an ID and two required integer bounds, MIN and MAX,
 * taken from the document's last child. A missing MIN or MAX throws an exception that names the
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class TTContainRestriction
    {
        /// <summary>
        /// A static list shared by all instances; nothing in this file adds to it.
        /// </summary>
        internal static List<TTContainRestriction> RootElementRestrictions = new List<TTContainRestriction>();

        public string ID;
        public int MIN;
        public int MAX;

        public TTContainRestriction(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            ID = doc.LastChild.Attributes["ID"].Value;
            if (doc.LastChild.Attributes["MIN"] == null)
            {
                throw new Exception(String.Format("Element {0} has no MIN attribute", ID));
            }
            if (doc.LastChild.Attributes["MAX"] == null)
            {
                throw new Exception(String.Format("Element {0} has no MAX attribute", ID));
            }

            // Int32.Parse throws a FormatException if the text is not an integer, for example
            // "5a".
            MIN = Int32.Parse(doc.LastChild.Attributes["MIN"].Value);
            MAX = Int32.Parse(doc.LastChild.Attributes["MAX"].Value);
        }

    }
}
