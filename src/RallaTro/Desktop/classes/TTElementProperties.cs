/*
 * Holds one stored property of a tree element: its ID, type, path and raw byte value. The value
 * starts as the default of the property built from the XML node, and it can be read back as a hex
 * string.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class TTElementProperties
    {
        public String ID;
        public byte[] data;
        public String IDPath;
        public Boolean Selected;
        public String Type;
        public String Text;
        public bool hidden=false;
        public TTElementProperties(String id, Int32 size, String type, XmlNode node)
        {
            ID = id;
            Type = type;
            data = TTObjectFactory.CreateProperty(node).GetDefaultValue();
            IDPath = TTProperty.FindIdPath(node);
            Selected = false;

        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". Null data
        /// gives "". The uniqueness checks compare this string with the page's uppercased hex
        /// values.
        /// </summary>
        public String GetStringData()
        {
            var sb = new StringBuilder();
            if (data != null ){
                foreach (var b in data)
                {
                    sb.Append(b.ToString("x2").ToUpper());
                }
            }
            return sb.ToString();
        }
       
    }

}
