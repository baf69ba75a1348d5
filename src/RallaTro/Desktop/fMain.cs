/*
 * Runs the main window of an editor that holds a tree of configuration elements and reads and
 * writes it as .TDF data files. The constructor performs the startup checks in order (language,
 * file diagnostics, supported versions, specification, icons) and sets CanStart, which fMain_Load
 * and fMain_FormClosing test first. fMain_Load builds one shared TTPropertyPage per element ID
 * into Tabs and shows an empty root tree, or the file given on the command line. Selecting a node
 * passes through tvNetwork_BeforeSelect, which guards unapplied edits, then tvNetwork_AfterSelect,
 * which rebinds the page and toolbar. Device actions, reports and custom commands go to the
 * selected node's TTTreeElement.
 */
using RallaTro.Desktop.classes;
using WelteRex.Communication;
using WelteRex.Language;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using WelteRex.Interface;
using Language = WelteRex.Language;
using Interface = WelteRex.Interface;
using Communication = WelteRex.Communication;

namespace RallaTro.Desktop
{
    public partial class fMain : Form
    {
        /// <summary>
        /// One property page per element ID, built once by pInitPanels. Every tree node with that
        /// ID shares the same page, which DisplayProperPage rebinds to whichever node is selected.
        /// </summary>
        Dictionary<string, TTPropertyPage> Tabs;
        /// <summary>
        /// Maps each communicating element ID to the XMLVERSION of its brand's base configuration
        /// file; AreVersionsSupported compares a data file's elements against it.
        /// </summary>
        Dictionary<string, string> SupportedVersions;
        /// <summary>
        /// The combined element specification; pInitPanels turns the ELEMENT children of its last
        /// child into pages.
        /// </summary>
        XmlDocument ConfigXml;

        /// <summary>
        /// Set by XmlDiagnostics: true only when every required file exists and every configuration
        /// and translation XML parses. While false, fMain_Load does nothing and fMain_FormClosing
        /// lets the window close without a save prompt.
        /// </summary>
        public bool CanStart = false;
        public bool SilentMsg = false;
        fWelcome welcome;
        /// <summary>
        /// Path of the current data file. An empty string means the tree has no file yet, so
        /// SaveFile asks for one.
        /// </summary>
        string FileName = "";
        /// <summary>
        /// First command-line argument; fMain_Load loads it after the initial tree is shown.
        /// </summary>
        string InitialFilename = "";
        /// <summary>
        /// Brand word placed in the file dialogs' title and filter; "Tortabex" when no translation
        /// supplies it.
        /// </summary>
        string DataFilesBrand = "";
        ILog logger;
        /// <summary>
        /// Language short name tied to the open data file: bNew_Click sets it to the current
        /// language and _LoadTDFFile clears it before parsing a file.
        /// </summary>
        public static string TDFLanguage { get; set; }
        /// <summary>
        /// True when the application's .config file is missing. That file names the update page, so
        /// the update and settings buttons are hidden and AutoUpdate returns false.
        /// </summary>
        bool noUpdate;

        public fMain(string[] args)
        {
            // The handler only writes the exception text to the log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            InitializeComponent();

            _InitializeIcons();

            WelteRex.Interface.Images.SetProperIcon(this);
            // log4net is configured only when log4net.config exists in the working directory;
            // ConfigureAndWatch rereads it whenever the file changes.
            if (File.Exists("log4net.config"))
            {
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("log4net.config"));
            }
            logger = log4net.LogManager.GetLogger(this.GetType());
            logger.Info("Warming up");
            Visible = false;
            Application.DoEvents(); //let's see the window

            // A language stored in the registry skips the language dialog; otherwise the user must
            // pick one, and closing the dialog without OK ends startup below.
            bool result = TTLanguages.LoadFromRegistry();

            if (!result)
            {
                fLanguage fl = new fLanguage();
                result = fl.ShowDialog() == DialogResult.OK;
            }

            welcome = new fWelcome();
            welcome.Show();
            Application.DoEvents();
            welcome.Progress(); //Increase the value to 20

            // Startup stops before XmlDiagnostics runs, so CanStart stays false and fMain_Load and
            // fMain_FormClosing return at once.
            if (!result)
            {
                Application.Exit();
                return;
            }

            Application.DoEvents();
            // Returns an empty string when all files exist and parse; otherwise a message listing
            // every bad path.
            string err = XmlDiagnostics();

            Application.DoEvents();
            welcome.Progress(); //Increase the value to 40
            if (err != "")
            {
                MessageBox.Show(err);
                Application.Exit();
                return;
            }

            // Must run before the tree is built: it fills SupportedVersions and adds the root
            // restrictions that LoadInitialTree passes to GetRootElement.
            LoadSupportedVersions();
            welcome.Progress(); //Increase the value to 60

            // Translate leaves DataFilesBrand empty when no translation exists, which triggers the
            // default below.
            Translate();
            if (String.IsNullOrEmpty(DataFilesBrand))
                DataFilesBrand = "Tortabex";
            // The brand goes into FileDialog.Filter, where "|" separates description from pattern.
            // Example: a brand "A|B" becomes "AB", giving the filter "AB Data File|*.TDF" instead
            // of a broken one.
            DataFilesBrand = DataFilesBrand.Replace("|", "");

            DisplayVersion();
            welcome.Progress(); //Increase the value to 80

            try
            {
                // A copy of the specification is kept in ConfigXml; any failure here ends the
                // process with exit code 1.
                this.ConfigXml = new XmlDocument();
                this.ConfigXml.LoadXml(TTObjectFactory.GetSpecification().OuterXml);
            }
            catch (Exception e)
            {
                string errorMsg = e.Message;

                // When an inner exception exists its message replaces the outer one, and for an
                // XmlException the source URI is appended so the message names the broken file.
                if (e.InnerException != null)
                {
                    errorMsg = e.InnerException.Message;


                    if (e.InnerException is System.Xml.XmlException)
                    {
                        errorMsg += "file: " + (e.InnerException as System.Xml.XmlException).SourceUri;
                    }
                }

                MessageBox.Show(errorMsg, Language.Translations.Translate("INCORRECTFILE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                Environment.Exit(1);
            }
            // Fills ilElements and the element-ID-to-image-index map that tree nodes use for their
            // icons.
            LoadIcons();

            // Only the first argument is used; further ones are ignored.
            if (args.Length != 0)
                InitialFilename = args[0];
            welcome.Progress(); //Increase the value to 100
            //the update page is named in the .config file. We disable the check
            //for updates if we don't have a .config file

            noUpdate = !File.Exists(Application.ExecutablePath + ".config");
            if (noUpdate)
            {
                bUpdate.Visible = false;
                bSettings.Visible = false;
            }
        }

        /// <summary>
        /// Applies the "main" icon set to every toolbar button except bSearch, whose image the
        /// designer takes from the project resources.
        /// </summary>
        private void _InitializeIcons()
        {
            Interface.Images.SetButtonIcon(bNew, "main");
            Interface.Images.SetButtonIcon(bLoad, "main");
            Interface.Images.SetButtonIcon(bSave, "main");
            Interface.Images.SetButtonIcon(bSaveAs, "main");
            Interface.Images.SetButtonIcon(bExport, "main");

            Interface.Images.SetButtonIcon(bAdd, "main");
            Interface.Images.SetButtonIcon(bDelete, "main");
            Interface.Images.SetButtonIcon(bSwap, "main");

            Interface.Images.SetButtonIcon(bLog, "main");
            Interface.Images.SetButtonIcon(bClock, "main");
            Interface.Images.SetButtonIcon(bUpload, "main");
            Interface.Images.SetButtonIcon(bDownLoad, "main");
            Interface.Images.SetButtonIcon(bVerify, "main");

            Interface.Images.SetButtonIcon(bHelp, "main");
            Interface.Images.SetButtonIcon(bSettings, "main");
            Interface.Images.SetButtonIcon(bUpdate, "main");
            Interface.Images.SetButtonIcon(bLanguages, "main");
            Interface.Images.SetButtonIcon(bExit, "main");
        }

        /// <summary>
        /// ExceptionObject may be any object, not only an Exception, so its ToString is logged; the
        /// event args' own text is used when it is null.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            string msg = string.Format("Unhandled exception: {0}", e.ExceptionObject != null ? e.ExceptionObject.ToString() : e.ToString());
            logger.Error(msg);
        }

        /// <summary>
        /// Check if all xml's versions in this tdf file are supported by program.
        /// </summary>
        /// <param name="fnm"></param>
        /// <returns></returns>
        bool AreVersionsSupported(string fnm)
        {
            // The whole file is loaded only to read the ELEMENT children of the ELEMENTS child of
            // the root ELEMENT.
            XmlDocument doc = new XmlDocument();
            doc.Load(fnm);

            foreach (XmlNode node in doc.SelectNodes("ELEMENT/ELEMENTS/ELEMENT"))
            {
                // A missing XMLVERSION attribute is compared as an empty string.
                string v = (node.Attributes["XMLVERSION"] != null ? node.Attributes["XMLVERSION"].Value : "");
                string id = node.Attributes["ID"].Value;
                string supported;
                // Each element needs its ID registered with exactly the same version string.
                // Example: an element with ID "A" and XMLVERSION "3" passes only when
                // SupportedVersions["A"] is "3"; "3.0" or an unknown ID makes the whole file
                // unsupported. A node without an ID attribute throws, which _LoadTDFFile reports
                // as an incorrect file.
                if (!this.SupportedVersions.TryGetValue(id, out supported) || supported != v)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fill dictionary with all xml's that are implemented
        /// </summary>
        void LoadSupportedVersions()
        {
            // Rebuilt from scratch each call; the constructor calls it once.
            SupportedVersions = new Dictionary<string, string>();
            //we need to load all directories. Every extra directory is a new Brand.
            string initialDir = Path.GetDirectoryName(Application.ExecutablePath) + "\\configuration\\";
            XmlDocument doc = new XmlDocument();
            // Each subfolder of configuration is one brand. XmlDiagnostics has already required
            // configuration\system\config\system.xml, so the folder exists by now.
            foreach (string dirs in Directory.GetDirectories(initialDir))
            {
                string[] filenames;

                try
                {
                    // A brand without a config folder gets no files and is logged as skipped
                    // below.
                    filenames = System.IO.Directory.GetFiles(dirs + "\\config\\", "*.xml");
                }
                catch
                {
                    filenames = new string[0];
                }
                try
                {
                    if (filenames.Length > 0)
                    {
                        //always load english from root xml (tdf cannot be corrupted due to language changes)
                        string baseLangFile = Language.TTLanguages.LangFile(TTObjectFactory.GetBaseXmlFile(filenames));
                        XmlDocument xmlN = new XmlDocument();
                        xmlN.Load(baseLangFile);
                        // Only a base file whose root element carries XMLVERSION adds a root
                        // restriction, built from that root's first child; these static
                        // restrictions are later passed to GetRootElement by LoadInitialTree.
                        if (xmlN.LastChild.Attributes["XMLVERSION"] != null)
                        {
                            TTContainRestriction restriction = new TTContainRestriction(xmlN.LastChild.FirstChild.OuterXml);
                            TTContainRestriction.RootElementRestrictions.Add(restriction);
                        }

                        // doc is shared across brands; each Load replaces its previous content.
                        doc.Load(baseLangFile);
                        if (doc.LastChild.Attributes["XMLVERSION"] != null)
                            foreach (XmlNode n in doc.LastChild.SelectNodes("ELEMENT[@CANCOMMUNICATE='1']"))
                            {
                                // Only elements with CANCOMMUNICATE='1' are registered, and the
                                // first brand folder to register an ID keeps its version; later
                                // folders with the same ID are ignored.
                                if (!SupportedVersions.ContainsKey(n.Attributes["ID"].Value))
                                    SupportedVersions.Add(n.Attributes["ID"].Value, doc.LastChild.Attributes["XMLVERSION"].Value);
                            }
                    }
                    else
                        logger.Warn(string.Format("Not adding {0}: no xml files found", dirs));
                }
                catch (Exception e)
                {
                    // An error in one brand is logged and the loop continues with the next folder.
                    logger.Error(string.Format("Not adding {0}: {1}", dirs, e.Message));
                }
            }
        }

        void DisplayVersion()
        {
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string v = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            this.Text = string.Format("{0} - {1}", Language.Translations.Translate("CAPTION_WELTEREX"), v);
        }

        /// <summary>
        /// Loads all icons in the program configuration folder. 
        /// Info about icon and label is stored in the xml.
        /// </summary>
        void LoadIcons()
        {
            // The image list and the shared ID-to-index map are cleared together so indexes
            // restart at 0 and stay aligned with ilElements.
            ilElements.Images.Clear();

            Interface.Images.dImageIndexes.Clear();
            // Index the next icon receives in ilElements, counted across all brand folders.
            int counter = 0;
            string initialDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\configuration";
            foreach (string dirs in System.IO.Directory.GetDirectories(initialDir))
            {
                if (Directory.Exists(dirs + "\\images"))
                {
                    foreach (string filename in Directory.GetFiles(dirs + "\\images", "*.ico"))
                    {
                        ilElements.Images.Add(new System.Drawing.Icon(filename));

                        string efilename = Path.GetFileName(filename);
                        // The element ID is the integer before the first dot of the file name,
                        // e.g. "08. Sensor.ico" gives 8; a name without a leading integer and dot
                        // throws here.
                        int elementid = Int32.Parse(efilename.Substring(0, efilename.IndexOf(".")));
                        // When two icons share an ID the first one's index is kept, but counter
                        // still advances because both icons were added to the list.
                        if (!Interface.Images.dImageIndexes.ContainsKey(elementid))
                            Interface.Images.dImageIndexes.Add(elementid, counter);

                        counter++;

                    }

                    //buttons and pictures

                    List<string> lfiles = new List<string>();
                    lfiles.AddRange(Directory.GetFiles(dirs + "\\images", "*.jpg"));
                    lfiles.AddRange(Directory.GetFiles(dirs + "\\images", "*.png"));

                    foreach (string filename in lfiles)
                    {
                        string efilename = Path.GetFileName(filename);
                        // Keyed by upper-case file name; a later brand folder's picture with the
                        // same name replaces an earlier one.
                        Interface.Images.Files[efilename.ToUpper()] = filename;
                    }
                }
            }
        }

        void Translate()
        {
            // When the lookup returns the key itself it is treated as missing, so the brand
            // becomes empty and the constructor falls back to "Tortabex".
            DataFilesBrand = Language.Translations.Translate("DataFileBrand");
            if (DataFilesBrand == "DataFileBrand")
                DataFilesBrand = "";
            bNew.Text = Language.Translations.Translate("NEW");
            bLoad.Text = Language.Translations.Translate("LOAD");
            bSave.Text = Language.Translations.Translate("SAVE");
            bSaveAs.Text = Language.Translations.Translate("SAVEAS");

            bExport.Text = Language.Translations.Translate("EXPORT");

            bAdd.Text = Language.Translations.Translate("ADD");
            bDelete.Text = Language.Translations.Translate("DELETE");
            bSwap.Text = Language.Translations.Translate("SWAP");

            bUpload.Text = Language.Translations.Translate("UPLOAD");
            bDownLoad.Text = Language.Translations.Translate("DOWNLOAD");
            bVerify.Text = Language.Translations.Translate("VERIFY");

            bExit.Text = Language.Translations.Translate("EXIT");
            bPropCancel.Text = Language.Translations.Translate("CANCEL");
            bPropSave.Text = Language.Translations.Translate("APPLY");

            bClock.Text = Language.Translations.Translate("CLOCK");
            bSelect.Text = Language.Translations.Translate("SELECTNODES");

            bHelp.Text = Language.Translations.Translate("HELP");
            bSettings.Text = Language.Translations.Translate("SETTINGS");
            this.bLanguages.Text = Language.Translations.Translate("LANGUAGE");
            this.bLog.Text = Language.Translations.Translate("LOG");
            bUpdate.Text = Language.Translations.Translate("CHECKUPDATE");

        }

        void pInitPanels()
        {
            Tabs = new Dictionary<string, TTPropertyPage>();
            List<string> dups = new List<string>();
            // Each ELEMENT child of the specification root becomes a page whose controls are
            // created now, once, instead of on each selection.
            foreach (XmlNode node in ConfigXml.LastChild.SelectNodes("ELEMENT"))
            {
                TTPropertyPage tab = new TTPropertyPage(node.OuterXml);
                tab.CreateInterface();
                try
                {
                    // Dictionary.Add throws on a repeated ID; the first page is kept and the ID is
                    // collected for one warning.
                    this.Tabs.Add(tab.ID, tab);
                }
                catch
                {
                    dups.Add(tab.ID);
                }
            }
            if (dups.Count > 0)
            {
                logger.WarnFormat("Duplicated ELEMENT's detected: {0}", String.Join(", ", dups.ToArray()));
            }



        }

        void LoadInitialTree()
        {
            this.tvNetwork.Nodes.Clear();
            // The root is built from the restrictions gathered by LoadSupportedVersions.
            this.tvNetwork.Nodes.Add(TTObjectFactory.GetRootElement(TTContainRestriction.RootElementRestrictions).treeNode);
            // Selecting the new root shows its page and buttons instead of the old tree's.
            this.tcProperties.TabPages.Clear();
            // With the tab pages already cleared, tvNetwork_BeforeSelect returns at once, so no
            // apply-changes prompt appears for the old tree's page.
            this.tvNetwork.SelectedNode = this.tvNetwork.Nodes[0];
            // An empty name makes the next save ask for a file.
            FileName = "";
        }

        void DisplayProperPage()
        {
            TreeNode selTreeNode = this.tvNetwork.SelectedNode;
            if (selTreeNode == null)
                return;
            TTTreeElement tel = (TTTreeElement)selTreeNode.Tag;
            // Clearing the tab pages can take focus away from the tree; focus is given back only
            // when the tree had it before.
            bool treeviewFocused = tvNetwork.Focused;
            tcProperties.TabPages.Clear();
            if (!tvNetwork.Focused && treeviewFocused)
                tvNetwork.Focus();

            TTPropertyPage tab;
            // An element ID without a page leaves the property area empty.
            if (Tabs.TryGetValue(tel.ID, out tab))
            {
                // The page's first control is a Panel; its scroll is reset to the top so the
                // shared page does not keep the previous node's position, with drawing suspended
                // meanwhile.
                DrawingControl.SuspendDrawing(tab.page.Controls[0]);
                this.tcProperties.TabPages.Add(tab.page);
                ((Panel)tab.page.Controls[0]).VerticalScroll.Value = 0;
                DrawingControl.ResumeDrawing(tab.page.Controls[0]);
                // The shared page is bound to this node and the element is given this page, so
                // later apply and read calls pair the right node and page.
                tab.node = selTreeNode;
                tel.page = tab;

                DrawingControl.SuspendDrawing(tab.page.Controls[0].Controls[0]);
                // Nested tabs are relaid out and the element's values loaded while drawing is
                // suspended, then shown in one repaint.
                FixTabs(tab.page.Controls[0].Controls[0]);
                ReadPropertiesFromElement();
                DrawingControl.ResumeDrawing(tab.page.Controls[0].Controls[0]);
            }
        }

        void FixTabs(Control control)
        {
            // Walks all descendant controls depth first. Changing Dock and Width and then setting
            // Dock back to Fill makes each nested TabControl recompute its bounds from its parent;
            // the halved width lasts only until Fill is restored.
            foreach (Control c in control.Controls)
            {
                if (c.GetType() == typeof(TabControl))
                {
                    c.SuspendLayout();
                    c.Dock = DockStyle.None;
                    c.Width = c.Width / 2;
                    c.Dock = DockStyle.Fill;
                    c.ResumeLayout();
                }
                FixTabs(c);
            }
        }

        void DisplayProperButtons()
        {
            TreeNode selTreeNode = this.tvNetwork.SelectedNode;
            // With nothing selected, the node-specific buttons are turned off and search is
            // hidden.
            if (selTreeNode == null)
            {
                bAdd.Enabled = false;
                bDelete.Enabled = false;
                bSwap.Enabled = false;
                bUpload.Enabled = false;
                bDownLoad.Enabled = false;
                bVerify.Enabled = false;
                bClock.Enabled = false;
                bLog.Enabled = false;
                bSearch.Visible = false;
                return;
            }

            TTTreeElement el = (TTTreeElement)selTreeNode.Tag;
            // True only for direct children of the root: the root itself and any deeper node leave
            // Export disabled.
            bExport.Enabled = (selTreeNode.Parent != null && selTreeNode.Parent.Parent == null); //only first level command nodes
            bDelete.Enabled = el.CANDEL;
            // Reading needs ReadXml and writing needs WriteXml, so Download and Verify depend on
            // one and Upload on the other, all on top of CANCOMMUNICATE.
            bDownLoad.Enabled = el.CANCOMMUNICATE && !string.IsNullOrEmpty(el.ReadXml);
            bUpload.Enabled = el.CANCOMMUNICATE && !string.IsNullOrEmpty(el.WriteXml);
            bVerify.Enabled = el.CANCOMMUNICATE && !string.IsNullOrEmpty(el.ReadXml);
            bClock.Enabled = el.TimeXml != "";
            bLog.Enabled = el.LogXml != "";
            bAdd.Enabled = el.Restrictions.Count > 0;
            bSearch.Visible = !string.IsNullOrEmpty(el.searchId);

            // Rebuilt on every selection; each item's Tag holds the restriction ID that
            // AddItemClick creates.
            bAdd.DropDownItems.Clear();

            foreach (TTContainRestriction restr in el.Restrictions)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(restr.ID);
                bAdd.DropDownItems.Add(item);
                item.Click += AddItemClick;
                item.Tag = restr.ID;
            }

            bSwap.Enabled = el.CanChangeTo.Count > 0;
            // Rebuilt the same way; each Tag holds the ID that ChangeItemClick replaces the
            // element with.
            bSwap.DropDownItems.Clear();
            foreach (string id in el.CanChangeTo)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(id);
                bSwap.DropDownItems.Add(item);
                item.Click += ChangeItemClick;
                item.Tag = id;
            }
        }

        void ChangeItemClick(object sender, EventArgs e)
        {
            // Builds a fresh element of the chosen ID and lets the selected element swap its tree
            // node for the new one.
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            el.ReplaceBy(TTObjectFactory.GetElementById((string)((ToolStripMenuItem)sender).Tag, true).treeNode);
        }

        void AddItemClick(object sender, EventArgs e)
        {
            // The new element is attached under the selected node before NumerateName runs, and
            // the parent is expanded so the child shows.
            TTTreeElement el = TTObjectFactory.GetElementById(((ToolStripMenuItem)sender).Tag.ToString(), true);
            this.tvNetwork.SelectedNode.Nodes.Add(el.treeNode);
            el.NumerateName();
            this.tvNetwork.SelectedNode.Expand();
        }

        DialogResult ConfirmSave()
        {
            // Callers abort on Cancel and save first on Yes, aborting as well if that save's file
            // dialog is cancelled.
            return MessageBox.Show(Language.Translations.Translate("SAVECHANGES"), Language.Translations.Translate("CONFIRMATION"), MessageBoxButtons.YesNoCancel);
        }

        /// <summary>
        /// Check if we can apply changes, before moving to another node.
        /// </summary>
        /// <returns></returns>
        public bool AllowOperation()
        {
            // With nothing selected there is nothing to check.
            if (tvNetwork.SelectedNode == null)
                return true;
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            // Otherwise the selected element decides whether its pending state allows the action.
            return el.AllowOperation();
        }

        List<string> GetAllXmlFilesInDir(string dir)
        {
            List<string> resultList = new List<string>();
            string[] filenames;
            try
            {
                // For the folder's own XML files one file is kept: the base file picked by
                // GetBaseXmlFile, mapped through LangFile.
                filenames = System.IO.Directory.GetFiles(dir, "*.xml");
                if (filenames.Length > 0)
                {
                    //always load english from root xml (tdf cannot be corrupted due to language changes)
                    string langFile = Language.TTLanguages.LangFile(TTObjectFactory.GetBaseXmlFile(filenames));
                    resultList.Add(langFile);
                }

                foreach (string subDir in System.IO.Directory.GetDirectories(dir))
                {
                    // Each subfolder's recursive result is reduced to one file the same way, so a
                    // subfolder adds at most one entry however deep it goes.
                    filenames = GetAllXmlFilesInDir(subDir).ToArray();

                    if (filenames.Length > 0)
                    {
                        //always load english from root xml (tdf cannot be corrupted due to language changes)
                        string langFile = Language.TTLanguages.LangFile(TTObjectFactory.GetBaseXmlFile(filenames));
                        resultList.Add(langFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Any I/O error, such as a missing folder, is logged and the files found so far
                // are returned.
                logger.Error(string.Format("Error while loading xml files from {0}: {1}", dir, e.ToString()));
            }
            return resultList;
        }

        private string XmlDiagnostics()
        {
            StringBuilder sb = new StringBuilder();
            // Only these two folders under the executable's folder are scanned for XML that must
            // parse.
            string[] baseDir = { "configuration", "translation" };
            string[] skipFiles =
                { "configuration\\system\\config\\system.xml", "config\\modem_config.xml", "translation\\InterfaceTexts.xml", "translation\\languages.xml" };

            string path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\";

            #region each file in skip has to exist
            foreach (string skipf in skipFiles)
            {
                if (!File.Exists(path + skipf))
                    sb.AppendLine(path + skipf);
            }
            #endregion

            foreach (string initialDir in baseDir)
            {
                // A file that throws on Load is listed; its content is not checked any further.
                foreach (string fnm in GetAllXmlFilesInDir(path + initialDir).ToArray())
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(fnm);
                    }
                    catch
                    {
                        sb.AppendLine(fnm);
                    }
                }
            }

            // Example: one missing file and one unparsable file give two listed lines, CanStart
            // becomes false, and the constructor shows the message and exits.
            if (sb.Length > 0)
            {
                CanStart = false;
                return "ERROR:\nThese files are corrupted or missing:\n" + sb.ToString() + "\n\n Application will be closed";
            }
            else
                CanStart = true;
            return "";
        }

        private bool AutoUpdate()
        {
            if (noUpdate)
                return false;
            try
            {
                // CreateSubKey opens the key, creating it if absent. A value of "1" turns the
                // check on and any other value off; a missing value makes ToString throw, and the
                // catch turns that, like any error, into true.
                return Registry.CurrentUser.CreateSubKey(string.Join("\\", new[] { "SOFTWARE", "WELTEREX" })).GetValue("AutoUpdate").ToString() == "1";
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Initialize the panels, trees etc... :)
        /// </summary>
        private void fMain_Load(object sender, EventArgs e)
        {
            // Startup failed in the constructor, so the form is left empty.
            if (!CanStart)
                return;
            Application.DoEvents();
            pInitPanels();
            welcome.Progress();       // 20

            // CheckForUpdate(false) stays silent unless a newer version exists, and may end the
            // application if the user accepts the download.
            if (AutoUpdate())
                CheckForUpdate(false);

            welcome.Progress();       // 40

            Visible = true;

            LoadInitialTree();

            welcome.Progress();       // 60

            tvNetwork.ExpandAll();

            DisplayProperPage();

            DisplayProperButtons();

            welcome.Progress();       // 80

            // A command-line file replaces the empty tree only after that tree is displayed and
            // expanded.
            if (InitialFilename != "")
                _LoadTDFFile(InitialFilename);

            welcome.Progress(); // 100= the end
            welcome.Hide();
            Visible = true;
        }

        /// <summary>
        /// On selecting a new node, we need to display the property screen.
        /// </summary>
        private void tvNetwork_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Errors while building the page or buttons are logged and shown instead of escaping
            // the event.
            try
            {
                DisplayProperPage();
                DisplayProperButtons();
            }
            catch (Exception c)
            {
                logger.Error("", c);
                MessageBox.Show(c.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Save file.
        /// </summary>
        /// <returns></returns>
        bool SaveFile()
        {
            // A name is asked for only when the tree has none; the dialog's brand text is set each
            // time. Returns false only when that dialog is cancelled.
            if (FileName == "")
            {
                this.sdMain.Title = DataFilesBrand + " Data File";
                this.sdMain.Filter = DataFilesBrand + " Data File|*.TDF";
                if (sdMain.ShowDialog() == DialogResult.OK)
                    FileName = sdMain.FileName;
                else
                    return false;
            }

            // The whole tree from the root node is serialized and the file overwritten.
            XmlDocument doc = TTObjectFactory.GetTreeXml(tvNetwork.Nodes[0], false);
            File.WriteAllText(FileName, doc.OuterXml);

            DisplayVersion();

            // DisplayVersion has just reset the caption, so the file name is appended once.
            this.Text = this.Text + @" " + FileName;
            return true;
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // The selected element's pending checks must pass before anything is written.
            if (!AllowOperation())
                return;
            SaveFile();
        }

        private void bLoad_Click(object sender, EventArgs e)
        {
            // A root without children counts as empty, so no save prompt is shown.
            if (tvNetwork.Nodes[0].Nodes.Count > 0)
            {
                DialogResult res = ConfirmSave();
                if (res == DialogResult.Cancel)
                    return;

                if (res == DialogResult.Yes)
                    if (!SaveFile())
                        return;
            }
            odMain.Title = DataFilesBrand + " Data File";
            odMain.Filter = DataFilesBrand + " Data File|*.TDF";
            if (odMain.ShowDialog() == DialogResult.Cancel)
                return;

            _LoadTDFFile(odMain.FileName);
            GC.Collect(); //we've got to run the program to let array clean up the things
        }

        private void _LoadTDFFile(string filename)
        {
            try
            {
                // The user may still open a file with unknown or mismatched element versions by
                // answering Yes.
                if (!AreVersionsSupported(filename))
                    if (MessageBox.Show(Language.Translations.Translate("UNSUPPORTEDVERSIONS"), "", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        return;

                FileName = filename;

                string content = File.ReadAllText(FileName);

                // Cleared before parsing; bNew_Click is the other place that sets it.
                TDFLanguage = null;

                TreeNode root = TTObjectFactory.LoadTreeXmlR(content);

                tvNetwork.Nodes.Clear();
                tvNetwork.Nodes.Add(root);
                // Setting null first and then the root guarantees a selection change, so
                // AfterSelect shows the new root's page and buttons.
                tvNetwork.SelectedNode = null;
                tvNetwork.SelectedNode = tvNetwork.Nodes[0];
                DisplayVersion();
                this.Text = this.Text + @" " + FileName;
            }
            catch (Exception e)
            {
                // Any failure, including a throw from AreVersionsSupported or the parser, is
                // logged and reported as an incorrect file; the tree is replaced only after
                // parsing succeeded.
                logger.Error(string.Format("Error loading {0}: {1}", FileName, e.Message));
                MessageBox.Show(Language.Translations.Translate("INCORRECTFILE"));
            }
        }

        private void bExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void fMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Startup never completed, so there is nothing to save.
            if (!CanStart)
            {
                e.Cancel = false;
                return;
            }
            // A missing or childless root closes without a prompt.
            if (tvNetwork.Nodes.Count == 0 || tvNetwork.Nodes[0].Nodes.Count == 0)
            {
                e.Cancel = false;
                return;
            }

            string FileNameBackup = FileName;
            // Clearing the name makes SaveFile always show the save dialog, so answering Yes works
            // like Save As; the old name is restored if closing is cancelled.
            FileName = "";
            DialogResult res = ConfirmSave();
            // Cancel keeps the window open, and Yes keeps it open too when the save dialog is
            // dismissed.
            e.Cancel = res == DialogResult.Cancel;

            if (res == DialogResult.Yes)
                e.Cancel = !SaveFile();

            if (e.Cancel)
                FileName = FileNameBackup;
        }


        private void bDownload_Click(object sender, EventArgs e)
        {
            // DisplayProperButtons disables Download when nothing is selected, so a selection
            // exists here.
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            try
            {
                // Communication errors are logged and shown instead of escaping the handler.
                if (el.AllowOperation())
                    el.DownLoad();
            }
            catch (Exception c)
            {
                logger.Error(c.ToString());
                MessageBox.Show(c.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void bUpload_Click(object sender, EventArgs e)
        {
            // The upload runs only if the element allows the operation and its page passes
            // ValidatePageAgainstUniqueGroups; each failed check returns quietly.
            if (!AllowOperation())
                return;

            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (!el.AllowOperation())
                return;

            if (!el.ValidatePageAgainstUniqueGroups())
                return;

            el.Upload();
        }
        private void bVerify_Click(object sender, EventArgs e)
        {
            // Verification runs only when the selected element allows the operation.
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (el.AllowOperation())
                el.Verify();
        }

        public void NatronRepClick(object sender, EventArgs e)
        {
            // Reached from the tree's context menu, which offers it only on the listed panel IDs
            // and nodes below them; the report receives all pages in Tabs.
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (el.AllowOperation())
                el.NatronReportA(Tabs);
        }

        /// <summary>
        /// The tree's menu for the selected element: the reports that apply to it, its custom commands
        /// and its device screens.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // The menu is rebuilt on every opening, so items for the previous node never remain.
            contextMenuStrip1.Items.Clear();
            if (tvNetwork.SelectedNode == null)
            {
                // No selection cancels opening.
                e.Cancel = true;
                return;
            }
            TTTreeElement el = (TTTreeElement)tvNetwork.SelectedNode.Tag;
            // The dust and Natron reports are offered on the IRIS panels and the nodes below them.
            for (TreeNode n = tvNetwork.SelectedNode; n != null; n = n.Parent)
                if (Array.IndexOf(new[] { "IRIS_PANEL", "IRIS8_PANEL", "IRIS4_PANEL" }, ((TTTreeElement)n.Tag).ID) >= 0)
                {
                    dustReportToolStripMenuItem.Text = Language.Translations.Translate("DUSTREPORT");
                    contextMenuStrip1.Items.Add(dustReportToolStripMenuItem);
                    natronReportToolStripMenuItem.Text = Language.Translations.Translate("NATRONREPORT");
                    contextMenuStrip1.Items.Add(natronReportToolStripMenuItem);
                    break;
                }
            // Each loop pass declares its own id and text, so every lambda captures its own
            // command; a command runs only if the element allows the operation, and TEXT falls
            // back to the ID.
            foreach (XmlNode op in el.GetCustomCommands())
            {
                string id = op.Attributes["ID"].Value, text = op.Attributes["TEXT"] != null ? op.Attributes["TEXT"].Value : id;
                contextMenuStrip1.Items.Add(text, null, (s, a) => { if (el.AllowOperation()) el.RunCustomCommand(id, text); });
            }
            foreach (XmlNode screen in el.GetScreens())
            {
                // Screens need both CLASS and TEXT attributes; opening a screen is not gated by
                // AllowOperation.
                string cls = screen.Attributes["CLASS"].Value;
                contextMenuStrip1.Items.Add(screen.Attributes["TEXT"].Value, null, (s, a) => el.ShowScreen(cls));
            }
            // A menu with no items is not shown.
            e.Cancel = contextMenuStrip1.Items.Count == 0;
        }

        public void DUSTClick(object sender, EventArgs e)
        {
            // Same gating as NatronRepClick: the dust report runs only if the element allows the
            // operation.
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (el.AllowOperation())
                el.DustReportA(Tabs);
        }

        private void bNew_Click(object sender, EventArgs e)
        {
            // Same save prompt as loading: a childless root skips it, Cancel aborts, and Yes must
            // save successfully.
            if (tvNetwork.Nodes[0].Nodes.Count > 0)
            {
                DialogResult res = ConfirmSave();
                if (res == DialogResult.Cancel)
                    return;
                if (res == DialogResult.Yes)
                    if (!SaveFile())
                        return;
            }

            // Cached interface data is invalidated before the fresh tree is built.
            Communication.fCommunicate.InvalidateInterfaceData();
            LoadInitialTree();
            DisplayVersion();
            // A new tree takes the current interface language.
            TDFLanguage = TTLanguages.CurrentLanguage.ShortName;
        }

        public void ApplyPropertyChanges()
        {
            // The shown page's Tag is its TTPropertyPage; a page must be displayed, as TabPages[0]
            // is read without a check.
            TTPropertyPage tab = (TTPropertyPage)tcProperties.TabPages[0].Tag;
            tab.ApplyPropertyChanges(tvNetwork.SelectedNode);
        }

        public void ReadPropertiesFromElement()
        {
            // Loads the selected element's values into the shared page; DisplayProperPage calls
            // this right after binding the page.
            TTPropertyPage tab = (TTPropertyPage)tcProperties.TabPages[0].Tag;
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            el.GetValues(tab);
        }

        /// <summary>
        /// Getting full path for a node.
        /// </summary>
        /// <param name="Node"></param>
        /// <returns></returns>
        public string GetFullPath(XmlNode Node)
        {
            XmlNode n = Node;
            string s = "";
            // Walks up to the document, skipping names that start with '#', such as #document and
            // #text. Example: element B inside A gives "A/B/" with a trailing slash, and a text
            // node inside B also gives "A/B/".
            while (n != null)
            {
                if (n.Name[0] != '#')
                    s = n.Name + "/" + s;
                n = n.ParentNode;
            }
            return s;
        }

        /// <summary>
        /// Getting full path for an attribute.
        /// </summary>
        /// <param name="Attr"></param>
        /// <returns></returns>
        public string GetFullPath(XmlAttribute Attr)
        {
            XmlNode n = Attr.OwnerElement;
            // Starts from the owner element. Example: attribute x on B inside A gives "A/B/@x".
            string s = "@" + Attr.Name;
            while (n != null)
            {
                if (n.Name[0] != '#')
                    s = n.Name + "/" + s;
                n = n.ParentNode;
            }
            return s;
        }

        /// <summary>
        /// Get dictionary with all full paths for xml node and it's childs.
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="NewTags"></param>
        public void GetNewXmlElements(XmlNode Node, ref StringDictionary NewTags)
        {
            // Each path is stored once with an empty value. Example: starting at <A x="1"><B/></A>
            // adds "A/@x" and "A/B/" but not A's own path; text children add their parent's path,
            // which dedupes.
            if (Node.Attributes != null)
                foreach (XmlAttribute attr in Node.Attributes)
                {
                    string t = GetFullPath(attr);
                    if (!NewTags.ContainsKey(t))
                        NewTags.Add(t, "");
                }
            if (Node.ChildNodes != null)
                foreach (XmlNode child in Node.ChildNodes)
                {
                    string t = GetFullPath(child);
                    if (!NewTags.ContainsKey(t))
                        NewTags.Add(t, "");
                    // Recurses so attributes and children at every depth are collected.
                    GetNewXmlElements(child, ref NewTags);
                }
        }

        private void bPropSave_Click(object sender, EventArgs e)
        {
            // Writes the page's edits into the selected element.
            ApplyPropertyChanges();
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            TreeNode selTreeNode = this.tvNetwork.SelectedNode;
            // Removes the node with its whole subtree; the button is enabled only when the
            // element's CANDEL is true.
            selTreeNode.Remove();
        }

        private void bSaveAs_Click(object sender, System.EventArgs e)
        {
            if (!AllowOperation())
                return;

            // Unlike SaveFile it always asks; cancelling leaves FileName unchanged.
            this.sdMain.Title = DataFilesBrand + " Data File";
            this.sdMain.Filter = DataFilesBrand + " Data File|*.TDF";
            if (sdMain.ShowDialog() == DialogResult.OK)
            {
                FileName = sdMain.FileName;
            }
            else
                return;

            XmlDocument doc = TTObjectFactory.GetTreeXml(tvNetwork.Nodes[0], false);
            File.WriteAllText(FileName, doc.OuterXml);

            DisplayVersion();

            this.Text = this.Text + @" " + FileName;
        }

        private void bExport_Click(object sender, System.EventArgs e)
        {
            if (!AllowOperation())
                return;

            string caption = Language.Translations.Translate("EXPORT_TO_EXCEL");
            Cursor.Current = Cursors.WaitCursor;

            XLSExport.ExportEntry export = null;

            // The finally block also runs on each return below, so the selected node's page is
            // reloaded even when export is unsupported or fails.
            try
            {
                // Gathering the export loads other nodes' values into the shared pages.
                export = XLSExport.GetNodeExport(Tabs, tvNetwork.SelectedNode);
                Cursor.Current = Cursors.Default;

                // A null entry or one without exported properties means this node type has nothing
                // to export.
                if (export == null || !export.HasExportedProperties)
                {
                    MessageBox.Show(Language.Translations.Translate("EXPORT_NOT_SUPPORTED"), caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                // The export loaded other nodes' values into the shared pages.
                DisplayProperPage();
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Excel files|*.xls";
            sfd.Title = caption;

            string file = string.Empty;

            // Cancelling the file dialog leaves nothing written.
            if (sfd.ShowDialog() == DialogResult.OK)
                file = sfd.FileName;
            else
                return;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Save errors are shown under the export caption.
                XLSExport.SaveExport(file, export);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }

        private void tvNetwork_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = false;
            // With no shown page, or a page without its TTPropertyPage, there is nothing to
            // protect.
            if (tcProperties.TabPages.Count == 0)
                return;
            TTPropertyPage tab = (TTPropertyPage)tcProperties.TabPages[0].Tag;
            if (tab == null)
                return;
            // Yes applies the edits and blocks the move if the page still reports changes
            // afterwards; No marks the page unchanged and lets the move proceed, dropping the
            // edits; Cancel blocks the move.
            if (tab.IsChanged())
            {
                DialogResult res = MessageBox.Show(Language.Translations.Translate("APPLYCHANGES"), Language.Translations.Translate("CONFIRMATION"), MessageBoxButtons.YesNoCancel);
                if (res != DialogResult.Cancel)
                {
                    if (res == DialogResult.Yes)
                    {
                        ApplyPropertyChanges();
                        e.Cancel = tab.IsChanged();
                        return;
                    }
                    tab.NotChanged();
                }
                else
                {
                    e.Cancel = true;
                }
            }

        }

        /// <summary>
        /// Cancel button. Resets the page
        /// </summary>
        private void bPropCancel_Click(object sender, EventArgs e)
        {
            // Redisplaying reads the element's stored values again, dropping unapplied edits.
            DisplayProperPage();
        }

        /// <summary>
        /// Apply changes made on page for all selected properties.
        /// </summary>
        private void ApplyOnSelectedNodes()
        {
            TTTreeElement treeEl = (TTTreeElement)tvNetwork.SelectedNode.Tag;
            TTPropertyPage tab = (TTPropertyPage)tcProperties.TabPages[0].Tag;

            string id = treeEl.ID;

            fSelectNodesProperties fs = new fSelectNodesProperties();
            // Candidates are the selected node's siblings with the same element ID, the node
            // itself included; at the top level the tree's root nodes are used.
            foreach (TreeNode n in tvNetwork.SelectedNode.Parent != null ? tvNetwork.SelectedNode.Parent.Nodes : tvNetwork.Nodes)
            {
                if (((TTTreeElement)n.Tag).ID == id)
                    fs.AddNode(n);
            }
            // Every page property is offered; the dialog returns the nodes and properties the user
            // checked.
            foreach (TTProperty p in tab.Properties)
            {
                fs.AddProperty(p);
            }
            if (fs.ShowDialog() == DialogResult.OK)
            {
                foreach (TreeNode n in fs.checkedNodes)
                {
                    // The shown page applies only the checked properties to each checked node.
                    tab.ApplyPropertyChanges(n, fs.checkedProperties);
                }
            }


        }

        private void bLog_Click(object sender, EventArgs e)
        {
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (el.AllowOperation())
                el.GetLog();
        }

        private void bClock_Click(object sender, EventArgs e)
        {
            TTTreeElement el = (TTTreeElement)this.tvNetwork.SelectedNode.Tag;
            if (el.AllowOperation())
                el.SetClock();
        }

        private void bSelect_Click(object sender, EventArgs e)
        {
            // Unapplied edits must be applied first before they can be copied to other nodes.
            if (((TTPropertyPage)tcProperties.TabPages[0].Tag).IsChanged())
            {
                MessageBox.Show(Language.Translations.Translate("APPLYFIRST"));
                return;
            }
            ApplyOnSelectedNodes();
        }

        private void bHelp_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        public void ShowHelp()
        {
            // The selected element shows its own help; with no element the general help.chm opens.
            if (this.tvNetwork.SelectedNode != null && this.tvNetwork.SelectedNode.Tag != null)
                ((TTTreeElement)this.tvNetwork.SelectedNode.Tag).ShowHelp();
            else
                TTObjectFactory.ShowHelp(null, "help.chm");
        }

        private void bLanguages_Click(object sender, EventArgs e)
        {
            fLanguage fl = new fLanguage();
            if (fl.ShowDialog() == DialogResult.OK)
            {
                // Application.Exit with CancelEventArgs lets open forms refuse closing, for
                // example through fMain_FormClosing's save prompt; the program restarts only when
                // no form cancelled.
                CancelEventArgs c = new CancelEventArgs();
                Application.Exit(c);
                if (!c.Cancel)
                    Application.Restart();
            }
        }

        bool HasNewVer(Version myVer, Version siteVer)
        {
            // Version compares component by component as numbers, e.g. site 1.10.0 is newer than
            // local 1.9.5.
            return siteVer > myVer;
        }

        internal void CheckForUpdate(bool ShowInfo)
        {
            Version myVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string siteVer = "";
            WebClient c = new WebClient();


            // An app setting named as the general key plus "_" and the language short name
            // overrides the general update page address.
            string lg = TTLanguages.Languages[TTLanguages.SelectedIndex].ShortName;
            string siteInfoUrl = ConfigurationManager.AppSettings["TORTABEX_WEBSERVER_UPDATE_INFO_PAGE"];
            if (ConfigurationManager.AppSettings["TORTABEX_WEBSERVER_UPDATE_INFO_PAGE_" + lg] != null)
                siteInfoUrl = ConfigurationManager.AppSettings["TORTABEX_WEBSERVER_UPDATE_INFO_PAGE_" + lg];
            string downUrl = "";

            XmlDocument xml = new XmlDocument();

            try
            {
                // The page must be XML with a PROSTEUPDATEINFO root holding VERSION and
                // DOWNLOADURL; a download address whose scheme is not http or https is handled
                // like any failure.
                xml.LoadXml(c.DownloadString(siteInfoUrl));
                XmlNode node = xml.SelectSingleNode("PROSTEUPDATEINFO");
                siteVer = node.Attributes["VERSION"].Value;
                downUrl = node.Attributes["DOWNLOADURL"].Value;
                var uri = new Uri(downUrl);
                if (uri.Scheme != "http" && uri.Scheme != "https")
                    throw new Exception();
            }
            catch
            {
                // Every failure ends quietly unless the user asked through the Update button.
                if (ShowInfo)
                    MessageBox.Show(Language.Translations.Translate("CANNOTOPENDOWNLOADPAGE"));
                return;
            }

            Version siteVersion = new Version(siteVer);
            if (!HasNewVer(myVer, siteVersion))
            {
                if (ShowInfo)
                    MessageBox.Show(Language.Translations.Translate("NONEWVERSION"));
                return;
            }

            // The dialog shows both versions; only OK continues to the download.
            fUpdateInfo fUpdate = new fUpdateInfo(siteVersion, myVer);

            if (fUpdate.ShowDialog() != DialogResult.OK)
                return;

            //download file
            Process.Start(downUrl);
            // Process.Start above hands the address to the shell; the application then exits,
            // which still passes through fMain_FormClosing's save prompt.
            Application.Exit();
        }

        private void bUpdate_Click(object sender, EventArgs e)
        {
            CheckForUpdate(true);
        }

        private void bSettings_Click(object sender, EventArgs e)
        {
            fSettings set = new fSettings();
            set.ShowDialog();
        }

        public TreeNode GetSelectedTreeNode()
        {
            return tvNetwork.SelectedNode;
        }

        private void fMain_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in the designer, lets F1 reach the form whichever control has focus.
            if (e.KeyCode == Keys.F1)
            {
                this.ShowHelp();
                e.Handled = true;
            }
        }

        private void fMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void bSearch_Click(object sender, EventArgs e)
        {
            fSearch fSearch = new fSearch();
            if (DialogResult.OK == fSearch.ShowDialog())
            {
                var searchTxt = fSearch.searchTxt;
                TreeNode selTreeNode = this.tvNetwork.SelectedNode;
                if (selTreeNode == null)
                    return;
                TTTreeElement el = (TTTreeElement)selTreeNode.Tag;
                // Searching loads many nodes' values into the shared pages; DisplayProperPage then
                // reloads the selected node's values before the selection moves to the match.
                var node = GetNodeSearch(Tabs, tvNetwork.SelectedNode, el.searchId, searchTxt);
                DisplayProperPage();
                if (node != null)
                    tvNetwork.SelectedNode = node;
                else
                    MessageBox.Show(Language.Translations.Translate("CANNOTFIND"));
            }
        }

        internal static TreeNode GetNodeSearch(Dictionary<string, TTPropertyPage> Tabs, TreeNode node, string searchId, string searchTxt)
        {
            // Starts the search at level 0 from the given node.
            return GetNodeSearch(Tabs, node, 0, searchId, searchTxt);
        }

        internal static TreeNode GetNodeSearch(Dictionary<string, TTPropertyPage> Tabs, TreeNode node, int level, string searchId, string searchTxt)
        {
            TTTreeElement el = (TTTreeElement)node.Tag;
            bool found = false;
            TTPropertyPage tab;
            // A node whose ID has no page is not matched, and its children are not searched.
            if (Tabs.TryGetValue(el.ID, out tab))
            {
                // Fills the shared page with this node's values so the text compared belongs to
                // this node.
                el.GetValues(tab);
                level += 1;

                foreach (var p in el.Properties)
                {
                    if (p.Type != "HIDDEN")
                    {
                        var props = from x in tab.Properties where x.ID == p.ID select x;
                        // A match needs a non-HIDDEN property with ID searchId whose page text
                        // contains searchTxt; Contains compares case-sensitively.
                        if (p.ID == searchId && props.First().GetPrettyText().Contains(searchTxt))
                        {
                            found = true;
                        }
                    }
                }
                if (found)
                    return node;

                // Depth first in tree order: the node itself, then each child subtree in turn; the
                // first match found is returned.
                foreach (TreeNode n in node.Nodes)
                {
                    TreeNode snode = GetNodeSearch(Tabs, n, level, searchId, searchTxt);
                    if (snode != null)
                        return snode;
                }
            }
            return null;
        }

    }// public partial class fMain : Form


}
