/*
 * Loads interface texts from XML files next to the executable and looks them up by ID. A lookup
 * tries the selected language, then English, then returns the ID itself. TTLanguages reads the
 * language list and the default from languages.xml. Translations calls LangFile in its static
 * constructor, so the language selected when Translations is first used decides which translation
 * loads, and later changes do not reload it. Each configuration subfolder with a Translation
 * folder appends extra ELEMENT nodes to both documents. The chosen short name is kept in the
 * current user's registry.
 */
using System.Drawing;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelteRex.Language
{
    public static class Translations
    {
        static XmlDocument InterfaceXml = new XmlDocument();
        static XmlDocument InterfaceXmlEnglish = new XmlDocument();

        /// <summary>
        /// Both base files must exist and load before merging, because imported nodes are appended
        /// to each document's LastChild; if a load throws, the type fails to initialise.
        /// </summary>
        static Translations()
        {
            string fileName;

            // translation file
            string filein = Path.GetDirectoryName(Application.ExecutablePath) + "\\translation\\InterfaceTexts.xml";

            // load english file
            InterfaceXmlEnglish.LoadXml(File.ReadAllText(filein));

            // transaltion file
            filein = TTLanguages.LangFile(filein);
            InterfaceXml.LoadXml(File.ReadAllText(filein));

            // config directory
            string config_path = Path.GetDirectoryName(Application.ExecutablePath) + "\\configuration";

            // projects directory
            foreach (string dirConfig in Directory.GetDirectories(config_path))
            {
                // add translation
                if (Directory.Exists(dirConfig + "\\Translation"))
                {
                    // default file
                    fileName = dirConfig + "\\Translation\\InterfaceTexts.xml";
                    if (File.Exists(fileName))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileName);

                        // LastChild is taken as the root element; a comment after the root would
                        // become LastChild instead.
                        foreach (XmlNode node in doc.LastChild.ChildNodes)
                        {
                            XmlNode newnode = InterfaceXmlEnglish.ImportNode(node, true);
                            InterfaceXmlEnglish.LastChild.AppendChild(newnode);
                        }
                    }

                    // translation file
                    fileName = TTLanguages.LangFile(fileName);
                    if (File.Exists(fileName))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileName);

                        foreach (XmlNode node in doc.LastChild.ChildNodes)
                        {
                            XmlNode newnode = InterfaceXml.ImportNode(node, true);
                            InterfaceXml.LastChild.AppendChild(newnode);
                        }
                    }
                }
            }
        }

        public static string Translate(string ID)
        {
            // The ID goes into the XPath unescaped, so an ID containing a single quote fails to
            // parse and the catch returns the ID. With duplicate IDs, SelectSingleNode returns the
            // first in document order, so base-file entries win over appended ones.
            string query = string.Format("ELEMENT[@ID='{0}']", ID);
            try
            {
                XmlNode node = InterfaceXml.LastChild.SelectSingleNode(query);
                if (node != null)
                    return node.Attributes["TEXT"].Value;

                XmlNode nodeEng = InterfaceXmlEnglish.LastChild.SelectSingleNode(query);
                if (nodeEng != null)
                    return nodeEng.Attributes["TEXT"].Value;
            }
            catch
            {
            }

            // Reached when neither document has the ID, or when the lookup throws, for example on
            // an element without a TEXT attribute.
            return ID;
        }
    }


	public class TTLanguageInfo
	{
		public string ShortName;
		public string LongName;
		public Image Icon;
		public bool Default;

		public TTLanguageInfo(XmlNode node)
		{
			ShortName = node.Attributes["SHORTNAME"].Value;
			LongName = node.Attributes["LONGNAME"].Value;

			string fileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\images\\languages\\" + node.Attributes["ICON"].Value;
			Icon = new Bitmap(fileName);

			// DEFAULT is optional, and only the exact value "1" marks the default.
			Default = node.Attributes["DEFAULT"] != null && node.Attributes["DEFAULT"].Value == "1";
		}
	}

	public class TTLanguages
	{
		public static List<TTLanguageInfo>	Languages;
		public static int					SelectedIndex = 0;

		static TTLanguages()
		{
			Languages = new List<TTLanguageInfo>();

			XmlDocument doc = new XmlDocument();
			doc.Load(Path.GetDirectoryName(Application.ExecutablePath) + "\\translation\\languages.xml");

			foreach(XmlNode node in doc.SelectNodes("LANGUAGES/LANGUAGE"))
			{
				TTLanguageInfo	langinfo = new TTLanguageInfo(node);
				// If several entries are marked default, the last one wins; if none is, index 0
				// stays selected.
				if (langinfo.Default)
					SelectedIndex = Languages.Count;
				Languages.Add(langinfo);
			}
		}

		public static void SaveToRegistry()
		{
			try
			{
				using (RegistryKey software = Registry.CurrentUser.CreateSubKey("Software"))
				using (RegistryKey makersoft = software.CreateSubKey("WELTEREX"))
				{
					// Any failure, including an empty language list, is swallowed and nothing is
					// saved.
					makersoft.SetValue("Language", Languages[SelectedIndex].ShortName);
				}
			}
			catch { }
		}

		/// <summary>
		/// An unknown short name leaves SelectedIndex unchanged and writes nothing to the registry.
		/// </summary>
		public static void SetSelectedLanguage(string shortName)
		{
            int index = 0;

            // look at languages
            foreach (TTLanguageInfo langinfo in Languages)
            {
                if (langinfo.ShortName == shortName)
                {
                    SelectedIndex = index;
                    SaveToRegistry();
                    return;
                }

                index++;
            }
        }

		/// <summary>
		/// Returns false when the value is missing, because GetValue gives null and ToString then
		/// throws. Returns true even if the stored name matched no language.
		/// </summary>
		public static bool LoadFromRegistry()
		{
			try
			{
				using (RegistryKey	software = Registry.CurrentUser.CreateSubKey("Software"))
				using (RegistryKey	makersoft = software.CreateSubKey("WELTEREX"))
				{
					// get language
					string value = makersoft.GetValue("Language").ToString();

					// set selected language
					SetSelectedLanguage(value);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		public static string LangFile(string fileName)
		{
			string shortName = Languages[SelectedIndex].ShortName;
			string ext = Path.GetExtension(fileName);
			// ChangeExtension with an empty extension keeps the dot, which the next line strips.
			// For example, "translation\InterfaceTexts.xml" with "de" becomes
			// "translation\InterfaceTexts.", then "translation\InterfaceTexts", then
			// "translation\InterfaceTexts_de.xml".
			string newfile = Path.ChangeExtension(fileName, "");
			newfile = newfile.Substring(0, newfile.Length - 1);
			newfile += "_" + shortName + ext;

			if( File.Exists(newfile) )
				return newfile;
			else
				return fileName;
		}
	}
}
