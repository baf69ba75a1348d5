/*
 * Holds the languages listed in translation\languages.xml and the index of the selected one, which
 * the registry, lookup and file-name members all read. The static constructor fills the list and
 * points the index at the last entry marked default, or 0 if none is. LoadFromRegistry or
 * SetSelectedLanguage set CurrentLanguage, SaveToRegistry stores its short name, and LangFile
 * derives a localized file name.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace WelteRex.Language {
    public class TTLanguages {

        public static List<TTLanguageInfo> Languages;

        public static int SelectedIndex = 0;

        public static TTLanguageInfo CurrentLanguage {
            get;
            set;
        }

        static TTLanguages() {
            Languages = new List<TTLanguageInfo>();

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.GetDirectoryName(
                Application.ExecutablePath) + "\\translation\\languages.xml");
            foreach (XmlNode node in doc.SelectNodes("LANGUAGES/LANGUAGE")) {
                TTLanguageInfo language = new TTLanguageInfo(node);

                if( language.Default ) {
                    // The count before Add is the index this entry will get.
                    SelectedIndex = Languages.Count;
                }

                Languages.Add(language);
            }
        }

        public static void SaveToRegistry() {
            try {
                using (Microsoft.Win32.RegistryKey softwareKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software"))
                using (Microsoft.Win32.RegistryKey welteRexKey = softwareKey.CreateSubKey("WELTEREX")) {
                    // With an empty list this indexing throws, and the catch swallows it like any
                    // registry error.
                    welteRexKey.SetValue("Language", Languages[SelectedIndex].ShortName);
                }
            } catch {; }
        }

        public static void SetSelectedLanguage(string shortName) {
            // A name not in the list changes nothing, leaving CurrentLanguage as it was.
            for (int i = 0; i < Languages.Count; i++) {
                if (Languages[i].ShortName == shortName) {
                    SelectedIndex = i;
                    SaveToRegistry();
                    CurrentLanguage = Languages[i];
                    return;
                }
            }
        }

        public static bool LoadFromRegistry() {
            try {
                using (Microsoft.Win32.RegistryKey softwareKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software"))
                using (Microsoft.Win32.RegistryKey welteRexKey = softwareKey.CreateSubKey("WELTEREX")) {
                    // A missing value makes ToString throw, which lands in the catch and selects the
                    // default language; a value not in the list also asks for one.
                    string language = welteRexKey.GetValue("Language").ToString();
                    TTLanguages.SetSelectedLanguage(language);
                }
            } catch {
                if (Languages.Count > 0) {
                    CurrentLanguage = Languages[SelectedIndex];
                }
                return false;
            }

            // This is true only when a language has been set; an unknown stored name leaves
            // CurrentLanguage null unless something set it earlier.
            return CurrentLanguage != null;
        }

        public static string LangFile(string fileName) {
            string shortName = Languages[SelectedIndex].ShortName;
            string ext = Path.GetExtension(fileName);

            // For C:\app\texts.xml and short name de, ChangeExtension with an empty extension
            // gives C:\app\texts., dropping the last character removes the dot, and the result is
            // C:\app\texts_de.xml; if that file is absent, the base name is returned.
            string locFile = Path.ChangeExtension(fileName, "");
            locFile = locFile.Substring(0, locFile.Length - 1);
            locFile = locFile + "_" + shortName + ext;
            if (File.Exists(locFile)) {
                return locFile;
            }

            return fileName;
        }
    }
}
