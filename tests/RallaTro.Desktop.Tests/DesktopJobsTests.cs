using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using RallaTro.Desktop.classes;
using WelteRex.Language;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>
    /// These tests show forms, change the user's Language and AutoUpdate registry values and swap
    /// ConfigurationManager's config system, all shared state, so the collection runs them one at a
    /// time.
    /// </summary>
    [CollectionDefinition("DesktopJobs", DisableParallelization = true)]
    public class DesktopJobsCollection { }

    /// <summary>The jobs of fMain's toolbar beyond editing, each through the classes its handler uses.</summary>
    [Collection("DesktopJobs")]
    public class DesktopJobsTests
    {
        /// <summary>
        /// Searches nested controls as well; indexing with 0 throws when no control has that name.
        /// </summary>
        static T Find<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        /// <summary>Two VEGA6 panels under the system root, with a page per element type (fMain's Tabs).</summary>
        static TreeNode[] Panels(out Dictionary<string, TTPropertyPage> tabs)
        {
            var root = TTObjectFactory.GetElementById("SYSTEM", false);
            new TreeView().Nodes.Add(root.treeNode);
            // Two panels under one root, so values edited on one can be applied to the other.
            var panels = new[] { TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root.treeNode, "VEGA6_PANEL"), TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root.treeNode, "VEGA6_PANEL") };
            tabs = new Dictionary<string, TTPropertyPage>();
            foreach (string id in new[] { "VEGA6_PANEL", "VEGA6_ZONE" })
            {
                // One page per element type, built from the specification's ELEMENT and keyed by
                // element ID, as Edit looks it up by the node's ID.
                tabs[id] = new TTPropertyPage(TTObjectFactory.GetSpecification().LastChild.SelectSingleNode($"ELEMENT[@ID='{id}']").OuterXml);
                tabs[id].CreateInterface();
            }
            return panels;
        }

        /// <summary>Shows node's values on its page, sets a property as the user would, and applies.</summary>
        static TTPropertyPage Edit(Dictionary<string, TTPropertyPage> tabs, TreeNode node, string id, byte[] value, bool apply = true)
        {
            var el = (TTTreeElement)node.Tag;
            var page = tabs[el.ID];
            page.node = node;
            el.page = page;
            // The node's current values are loaded before the edit, so the page holds the node's
            // own values plus the one changed property.
            el.GetValues(page);
            page.GetPropertyById(id).SetValue(value);
            // Raised as the control's change event would be, so the page treats the value as
            // edited by the user.
            page.GetPropertyById(id).Changed();
            if (apply)
                page.ApplyPropertyChanges(node);
            return page;
        }

        /// <summary>
        /// Names are held as UTF-16 bytes; a padded field reads back with trailing NULs, hence the
        /// TrimEnd when comparing.
        /// </summary>
        static byte[] Text(string s) => Encoding.Unicode.GetBytes(s);

        /// <summary>Runs job on the program's window as Program.Main starts it, shown, with the language chosen before.</summary>
        internal static void WithMain(Action<fMain> job)
        {
            var key = Registry.CurrentUser.CreateSubKey(@"Software\WELTEREX");
            object old = key.GetValue("Language");
            // fMain reads the language from this value as it starts, so the window comes up in the
            // language the tests translate with; finally puts the earlier value back or deletes
            // it.
            key.SetValue("Language", TTLanguages.CurrentLanguage.ShortName);
            var main = new fMain(new string[0]);
            try
            {
                main.Show();
                job(main);
            }
            finally
            {
                main.Dispose();
                key = Registry.CurrentUser.CreateSubKey(@"Software\WELTEREX"); // Mono: the program closing its own key spoils this one
                if (old == null) key.DeleteValue("Language"); else key.SetValue("Language", old);
            }
        }

        /// <summary>
        /// Reads a private instance field of fMain; throws if no such field exists.
        /// </summary>
        internal static T Member<T>(fMain main, string name) => (T)typeof(fMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);

        /// <summary>Clicks the item of the toolbar's Add or Change-to menu that stands for the element id.</summary>
        static void Choose(fMain main, string button, string id) =>
            Member<ToolStripDropDownButton>(main, button).DropDownItems.Cast<ToolStripItem>().First(i => (string)i.Tag == id).PerformClick();

        [Fact]
        public void SelectNodesAppliesCheckedPropertiesToCheckedNodes()
        {
            var panels = Panels(out var tabs);
            var page = Edit(tabs, panels[0], "NAME", Text("Alpha"));
            Edit(tabs, panels[0], "PASSWORD2", new byte[] { 7, 0 });

            var fs = new fSelectNodesProperties();   // as fMain.ApplyOnSelectedNodes fills and reads it
            foreach (TreeNode n in panels[0].Parent.Nodes)
                fs.AddNode(n);
            foreach (TTProperty p in page.Properties)
                fs.AddProperty(p);
            // Item 1 is the second panel, added after the first from the root's children.
            Find<CheckedListBox>(fs, "clbNodes").SetItemChecked(1, true);
            var props = Find<CheckedListBox>(fs, "clbProperties");
            // Only NAME is checked, so only NAME should reach the checked nodes.
            props.SetItemChecked(props.Items.IndexOf(page.GetPropertyById("NAME")), true);
            foreach (TreeNode n in fs.checkedNodes)
                page.ApplyPropertyChanges(n, fs.checkedProperties);

            var second = (TTTreeElement)panels[1].Tag;
            Assert.Equal("Alpha", Encoding.Unicode.GetString(second.GetElementByID("NAME").data).TrimEnd('\0'));
            // The unchecked PASSWORD2 keeps the second panel's own value, not the 7, 0 set on the
            // first.
            Assert.Equal(new byte[] { 1, 0 }, second.GetElementByID("PASSWORD2").data);
        }

        [Fact]
        public void SavedFileOpensWithTheAjaxDevicesAndTheNatron()
        {
            WithMain(main =>
            {
                var tree = Member<TreeView>(main, "tvNetwork");
                Choose(main, "bAdd", "AJAX_PANEL");
                Choose(main, "bAdd", "NATRON");
                // Root, then the AJAX panel, its third child and the first node under it.
                TreeNode device = tree.Nodes[0].Nodes[0].Nodes[2].Nodes[0];
                tree.SelectedNode = device;
                var tabs = Member<Dictionary<string, TTPropertyPage>>(main, "Tabs");
                Edit(tabs, device, "NAME", Text("Hall"));
                Edit(tabs, device, "DEVICETYPE", new byte[] { 2 });
                string file = Path.GetTempFileName();
                // SaveFile writes to the private FileName; setting it points the save at a
                // temporary file.
                typeof(fMain).GetField("FileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, file);
                typeof(fMain).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);

                tree.SelectedNode = tree.Nodes[0];
                Choose(main, "bAdd", "AJAX_PANEL");   // changed after the save: Open brings the file back
                // ClosingDialogs returns the text of any dialog it had to close; empty means the
                // load showed none.
                Assert.Equal("", TreeTests.ClosingDialogs(() => typeof(fMain).GetMethod("_LoadTDFFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { file })));
                File.Delete(file);
                // The AJAX panel added after the save is gone, so opening replaces the tree and
                // does not add to it.
                Assert.Equal(new[] { "AJAX_PANEL", "NATRON" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => ((TTTreeElement)n.Tag).ID));
                device = tree.Nodes[0].Nodes[0].Nodes[2].Nodes[0];
                Assert.Equal("Device 1 - Hall", device.Text);
                Assert.Equal(new byte[] { 2 }, ((TTTreeElement)device.Tag).GetElementByID("DEVICETYPE").data);
                tree.SelectedNode = tree.Nodes[0].Nodes[1];
                Assert.False(Member<ToolStripButton>(main, "bVerify").Enabled);   // the Natron has no read config to verify against
            });
        }

        [Fact]
        public void ChangeToPutsTheChosenElementInTheSlotsPlace()
        {
            WithMain(main =>
            {
                var tree = Member<TreeView>(main, "tvNetwork");
                Choose(main, "bAdd", "ECLIPSE32_ECLIPSE32");
                tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[1];
                Choose(main, "bSwap", "ECLIPSE_Wireless Expander");
                // Same node object at the same index: the swap keeps the slot's position and the
                // selection stays on it.
                Assert.Same(tree.SelectedNode, tree.Nodes[0].Nodes[0].Nodes[1]);
                Assert.Equal("ECLIPSE_Wireless Expander", ((TTTreeElement)tree.SelectedNode.Tag).ID);
                Assert.Equal(2, tree.SelectedNode.Nodes.Count);   // its auto-created wireless devices and remote controls
            });
        }

        [Fact]
        public void SearchFindsTheFirstNodeWithTheTextOrNone()
        {
            var panels = Panels(out var tabs);
            Edit(tabs, panels[1].Nodes[2], "NAME", Text("Garage"));
            // "Gar" finds the zone named "Garage" in the second panel, but not from the first
            // panel, whose subtree has no such name.
            Assert.Same(panels[1].Nodes[2], fMain.GetNodeSearch(tabs, panels[1], "NAME", "Gar"));
            Assert.Null(fMain.GetNodeSearch(tabs, panels[0], "NAME", "Gar"));
        }

        [Fact]
        public void ExportWritesTheSubtreeToAnExcelXmlFile()
        {
            var panels = Panels(out var tabs);
            Edit(tabs, panels[0].Nodes[2], "NAME", Text("Garage"));
            Edit(tabs, panels[0].Nodes[1], "NAME", Text("R&D \"<1>\""));   // a sheet name needing XML escapes
            var export = XLSExport.GetNodeExport(tabs, panels[0]);
            Assert.True(export.HasExportedProperties);
            string file = Path.GetTempFileName();
            XLSExport.SaveExport(file, export);

            var doc = new XmlDocument();
            doc.Load(file);
            File.Delete(file);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            // Sheets are named from the node's position and name: Nodes[2] with name Garage gives
            // "Zone 3 - Garage".
            var garage = doc.SelectSingleNode("//ss:Worksheet[@ss:Name='Zone 3 - Garage']//ss:Row[ss:Cell/ss:Data='Garage']", ns);
            Assert.Contains("Name", garage.InnerText);
            // The name is compared after XML parsing, so the escapes written for &, " and < must
            // decode back to the typed text.
            Assert.Contains("Zone 2 - R&D \"<1>\"", doc.SelectNodes("//ss:Worksheet/@ss:Name", ns).Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void LoadKeepsTopLevelSlotsOfAPanelTree()
        {
            var panel = TTObjectFactory.GetElementById("ECLIPSE32_ECLIPSE32", true);
            var xml = TTObjectFactory.GetTreeXml(panel.treeNode);
            ((XmlElement)xml.LastChild.SelectSingleNode("ELEMENTS/ELEMENT[2]")).SetAttribute("ID", "ECLIPSE_LCD 832T");
            TreeNode loaded = TTObjectFactory.LoadTreeXmlR(xml.OuterXml);
            Assert.Equal(new[] { "ECLIPSE_NONE", "ECLIPSE_LCD 832T" }, loaded.Nodes.Cast<TreeNode>().Select(n => ((TTTreeElement)n.Tag).ID));
        }

        [Fact]
        public void SettingsKeepTheAutoUpdateFlagWhereFMainReadsIt()
        {
            var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\WELTEREX");
            object old = key.GetValue("AutoUpdate");
            try
            {
                // Both states are set, so the check holds whatever value was stored before.
                foreach (bool on in new[] { false, true })
                {
                    var f = new fSettings();
                    f.Show();
                    Find<CheckBox>(f, "cbAutoUpdate").Checked = on;
                    Find<Button>(f, "bOK").PerformClick();
                    f.Dispose();
                    // The flag is stored as the string "1" or "0".
                    Assert.Equal(on ? "1" : "0", key.GetValue("AutoUpdate"));
                    // A new fSettings must read the flag back when constructed.
                    Assert.Equal(on, Find<CheckBox>(new fSettings(), "cbAutoUpdate").Checked);
                }
            }
            finally
            {
                if (old == null) key.DeleteValue("AutoUpdate"); else key.SetValue("AutoUpdate", old);
            }
        }

        [Fact]
        public void LanguageChoiceIsKeptForTheNextStart()
        {
            var key = Registry.CurrentUser.CreateSubKey(@"Software\WELTEREX");
            object old = key.GetValue("Language");
            int selected = TTLanguages.SelectedIndex;
            var current = TTLanguages.CurrentLanguage;
            try
            {
                var f = new fLanguage();
                f.Show();
                var list = Find<ListView>(f, "lvLanguages");
                list.Items["de"].Selected = true;
                Find<Button>(f, "bOK").PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
                // Resets the choice in memory, so "de" can only come from what fLanguage wrote to
                // the registry.
                TTLanguages.SelectedIndex = 0;
                Assert.True(TTLanguages.LoadFromRegistry());
                Assert.Equal("de", TTLanguages.CurrentLanguage.ShortName);
                // LangFile adds the language code before the extension: InterfaceTexts.xml gives
                // InterfaceTexts_de.xml.
                Assert.EndsWith("InterfaceTexts_de.xml", TTLanguages.LangFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "translation", "InterfaceTexts.xml")));
            }
            finally
            {
                key = Registry.CurrentUser.CreateSubKey(@"Software\WELTEREX"); // Mono: the program closing its own key spoils this one
                if (old == null) key.DeleteValue("Language"); else key.SetValue("Language", old);
                // Language state is static, so it is restored for the tests that follow.
                TTLanguages.SelectedIndex = selected;
                TTLanguages.CurrentLanguage = current;
            }
        }

        /// <summary>The program's configuration with other appSettings (the exe's .config names a fixed port).</summary>
        class AppSettingsOver : IInternalConfigSystem
        {
            readonly IInternalConfigSystem inner;
            readonly NameValueCollection settings;
            public AppSettingsOver(IInternalConfigSystem inner, NameValueCollection settings) { this.inner = inner; this.settings = settings; }
            /// <summary>
            /// Only appSettings is replaced; every other section still comes from the program's own
            /// configuration.
            /// </summary>
            public object GetSection(string name) => name == "appSettings" ? settings : inner.GetSection(name);
            public void RefreshConfig(string name) => inner.RefreshConfig(name);
            public bool SupportsUserConfig => inner.SupportsUserConfig;
        }

        /// <summary>Runs fMain.CheckForUpdate(true) against the update stand-in serving version; returns what it showed.</summary>
        static string CheckForUpdate(string version)
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Process server = null;
            if (version != null)
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the output folder until the folder holding the script is found.
                while (!File.Exists(Path.Combine(dir, "stubs", "update-server", "update_server.py")))
                    dir = Path.GetDirectoryName(dir);
                // Arguments: the version to serve, the download URL and the port to listen on.
                server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "update-server", "update_server.py")}\" {version} http://127.0.0.1:{port}/download {port}") { UseShellExecute = false, RedirectStandardOutput = true });
                server.StandardOutput.ReadLine();   // it prints once it listens
            }
            // A copy of the real appSettings in which only the update info page points at the
            // local port. With no server started, nothing answers there.
            var settings = new NameValueCollection(ConfigurationManager.AppSettings) { ["TORTABEX_WEBSERVER_UPDATE_INFO_PAGE"] = $"http://127.0.0.1:{port}/updateinfo.xml" };
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var inner = (IInternalConfigSystem)system.GetValue(null);
            // ConfigurationManager keeps its config system in a private static field; swapping it
            // makes the program read the settings above until finally puts the original back.
            system.SetValue(null, new AppSettingsOver(inner, settings));

            string shown = "";
            // CheckForUpdate(true) waits in modal dialogs. The timer runs on this thread's message
            // loop, records each modal form and closes it, so the call can return.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // The update form is recorded by name, any other modal form by its message
                    // text.
                    shown += f is fUpdateInfo ? "fUpdateInfo" : f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                    f.Close();
                }
            };
            var main = (fMain)FormatterServices.GetUninitializedObject(typeof(fMain));   // CheckForUpdate uses no member of the window
            // No constructor ran on this object, so its finalizer is suppressed and never runs on
            // unset fields.
            GC.SuppressFinalize(main);
            try
            {
                timer.Start();
                main.CheckForUpdate(true);
            }
            finally
            {
                timer.Dispose();
                system.SetValue(null, inner);
                // Waiting for exit keeps the port and the process from outliving this call.
                if (server != null) { server.Kill(); server.WaitForExit(); }
            }
            return shown;
        }

        [Fact]
        public void UpdateCheckComparesTheServedVersionWithTheProgramsOwn()
        {
            Assert.Equal(new Version(1, 0, 0, 0), typeof(fMain).Assembly.GetName().Version);
            Assert.Equal("fUpdateInfo", CheckForUpdate("1.0.0.1"));
            Assert.Equal(Translations.Translate("NONEWVERSION"), CheckForUpdate("1.0.0.0"));
            // null starts no server, so the request to the info page fails.
            Assert.Equal(Translations.Translate("CANNOTOPENDOWNLOADPAGE"), CheckForUpdate(null));
        }
    }
}
