/*
 * Builds one language entry from a LANGUAGE XML element: its short and long names, its flag image
 * from images\languages beside the executable, and whether it is the default.
 */
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace WelteRex.Language {
    public class TTLanguageInfo {
        public string ShortName;
        public string LongName;
        public System.Drawing.Image Icon;
        public bool Default;

        public TTLanguageInfo(XmlNode node) {
            ShortName = node.Attributes["SHORTNAME"].Value;
            LongName = node.Attributes["LONGNAME"].Value;
            string icon = Path.GetDirectoryName(Application.ExecutablePath) + "\\images\\languages\\" + node.Attributes["ICON"].Value;

            // A missing or unreadable image file leaves Icon null.
            try {
                Icon = new System.Drawing.Bitmap(icon);
            } catch {
            }

            Default = node.Attributes["DEFAULT"] != null &&
                node.Attributes["DEFAULT"].Value == "1";
        }
    }
}
