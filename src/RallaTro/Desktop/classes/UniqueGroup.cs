/*
 * Builds a UniqueGroup from an XML node. Each ignore value is stored as the uppercase hex of its
 * UTF-16 bytes, and the scope and message attributes are copied as text. Each UNIQUEGROUPITEM
 * child becomes a UniqueGroupItem holding an element name and a property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class UniqueGroup
    {
        public List<UniqueGroupItem> UniqueGroupItems;
        /// <summary>
        /// Holds hex strings, not the raw attribute text.
        /// </summary>
        public List<string> IgnoreValues;
        public string ScopeElementId;
        public string ErrorMessage;
        public string WriteErrorMessage;
        
        public static UniqueGroup CreateFromXml(XmlNode node)
        {
            var ug = new UniqueGroup();
            ug.UniqueGroupItems = new List<UniqueGroupItem>();
            ug.IgnoreValues = new List<string>();
            foreach (XmlNode valueNode in node.SelectNodes("IGNOREVALUES/IGNOREVALUE"))
            {
                var enc = System.Text.Encoding.Unicode;
                var val = valueNode.Attributes["IGNOREVALUE"].Value;
                // Encoding.Unicode is UTF-16 little-endian, so "A" gives bytes 0x41,0x00 and the
                // stored hex is "4100", which is four hex digits per character.
                byte[] valueBytes = enc.GetBytes(val);
                System.Text.StringBuilder hex = new System.Text.StringBuilder();
                foreach (byte currByte in valueBytes)
                {
                    hex.Append(currByte.ToString("x2").ToUpper());
                }
                ug.IgnoreValues.Add(hex.ToString());
            }


            // A missing attribute makes the indexer return null, so reading Value throws
            // NullReferenceException, as with every attribute read here.
            ug.ScopeElementId = node.Attributes["SCOPEELEMENTID"].Value;
            ug.ErrorMessage = node.Attributes["ERRORMESSAGE"].Value;
            ug.WriteErrorMessage = node.Attributes["WRITEERRORMESSAGE"].Value;
            foreach (XmlNode itemNode in node.SelectNodes("UNIQUEGROUPITEM"))
            {
                var ugItem = UniqueGroupItem.CreateFromXml(itemNode);
                ug.UniqueGroupItems.Add(ugItem);
            }

            return ug;
        }
    }

    public class UniqueGroupItem
    {
        public string ElementName;
        public string PropertyName;


        public static UniqueGroupItem CreateFromXml(XmlNode node)
        {
            return new UniqueGroupItem()
            {
                ElementName = node.Attributes["ELEMENTNAME"].Value,
                PropertyName = node.Attributes["PROPERTYNAME"].Value
            };

        }
    }
}
