/*
 * Loads the English interface texts and the selected language's texts into two XML documents. It
 * then appends to each the entries from every configuration subfolder that has a Translation
 * folder. Translate looks up an ELEMENT by ID in the localized document, then in the English one,
 * and returns the ID itself when neither has it or the lookup throws. The selection in TTLanguages
 * at first use of this class decides the localized file, and later changes do not reload it.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace WelteRex.Language {
    public static class Translations {
        static XmlDocument InterfaceXml;
        static XmlDocument InterfaceXmlEnglish;

        static Translations() {
            InterfaceXml = new XmlDocument();
            InterfaceXmlEnglish = new XmlDocument();

            string fileEnglish = Path.GetDirectoryName(Application.ExecutablePath) + "\\translation\\InterfaceTexts.xml";

            InterfaceXmlEnglish.LoadXml(File.ReadAllText(fileEnglish));

            // When no localized file exists, LangFile returns the English path, so both documents
            // then hold the same texts.
            string localizedFile = TTLanguages.LangFile(fileEnglish);

            InterfaceXml.LoadXml(File.ReadAllText(localizedFile));

            string extentionPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\configuration";
            foreach (string extention in Directory.GetDirectories(extentionPath)) {
                if (Directory.Exists(extention + "\\Translation")) {
                    string file = extention + "\\Translation\\InterfaceTexts.xml";
                    if (File.Exists(file)) {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);

                        // ImportNode is needed because a node from another document cannot be
                        // appended directly; LastChild is used as the element that holds the
                        // ELEMENT entries.
                        foreach (XmlNode node in doc.LastChild.ChildNodes) {
                            XmlNode imported = InterfaceXmlEnglish.ImportNode(node, true);
                            InterfaceXmlEnglish.LastChild.AppendChild(imported);
                        }
                    }
                    // The localized add-on file is checked even when the English one is absent.
                    file = TTLanguages.LangFile(file);
                    if (File.Exists(file)) {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);

                        foreach (XmlNode node in doc.LastChild.ChildNodes) {
                            XmlNode imported = InterfaceXml.ImportNode(node, true);
                            InterfaceXml.LastChild.AppendChild(imported);
                        }
                    }
                }
            }
        }

        public static string Translate(string ID) {
            String query = String.Format("ELEMENT[@ID='{0}']", ID);

            try {
                XmlNode node = InterfaceXml.LastChild.SelectSingleNode(query);
                if (node != null) {
                    return node.Attributes["TEXT"].Value;
                } else {
                    XmlNode englishNode = InterfaceXmlEnglish.LastChild.SelectSingleNode(query);
                    if (englishNode != null) {
                        return englishNode.Attributes["TEXT"].Value;
                    }
                }
            } catch {;}

            return ID;
        }
    }
}
