using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RallaTro.Desktop.classes;
using WelteRex.Communication;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>The stand-in panel on its own pty (ttyUSB4), answering the IRIS frame.</summary>
    public class IrisFixture : PanelFixture
    {
        public IrisFixture() : base("ttyUSB4") { }
    }

    /// <summary>Answers the dialogs of every open form, so it runs alone, after the tests that run side by side.</summary>
    [CollectionDefinition("IRIS dialogs", DisableParallelization = true)]
    public class IrisDialogs { }

    /// <summary>IRIS panels through the tree element's jobs, as fMain's buttons start them, against the stand-in.</summary>
    [Collection("IRIS dialogs")]
    public class IrisTests : IClassFixture<IrisFixture>
    {
        readonly IrisFixture panel;
        public IrisTests(IrisFixture p) { panel = p; }

        /// <summary>
        /// Runs job with a user at its dialogs: fCommunicate gets the stand-in's port and OK, a save dialog the file
        /// name; every other dialog is read and closed. Returns the texts read.
        /// </summary>
        internal static string User(Action job, string file = null, string port = "COM/dev/ttyUSB4")
        {
            string seen = "";
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));   // Mono's save dialog opens it first and warns where a new machine has none
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && f.Tag == null).ToList())
                {
                    f.Tag = f;
                    var controls = All(f).ToList();
                    Button ok = (Button)controls.FirstOrDefault(c => c.Name == "bDownload" || c.Text == "Save" && file != null);
                    if (f is fCommunicate)
                        ((fCommunicate)f).SetConnectionProperties($"<MEDIACONFIGURATION TYPE=\"RS232\" COM=\"{port}\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\"/>");
                    else if (ok != null)
                        controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    if (ok != null)
                    {
                        f.BeginInvoke((Action)ok.PerformClick);
                        continue;
                    }
                    seen += f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)
                        + string.Concat(controls.OfType<TextBox>().Select(c => c.Text)) + "\n";
                    f.Close();
                }
            };
            timer.Start();
            job();
            timer.Dispose();
            return seen;
        }

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>A panel under the system root (a new one, or the given tree's) as New and Add build it, downloaded from the stand-in.</summary>
        static TTTreeElement Downloaded(string id, TreeNode root = null)
        {
            if (root == null)
                new TreeView().Nodes.Add(root = TTObjectFactory.GetElementById("SYSTEM", false).treeNode);
            var el = (TTTreeElement)TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root, id).Tag;
            Assert.Contains("Download finished.", User(el.DownLoad));
            return (TTTreeElement)root.Nodes[0].Tag;
        }

        static IEnumerable<string> Ids(TreeNode n) => n.Nodes.Cast<TreeNode>().Select(c => ((TTTreeElement)c.Tag).ID);

        /// <summary>The pages fMain keeps, one per specification element of the panel's system.</summary>
        static Dictionary<string, TTPropertyPage> Tabs(string prefix)
        {
            var tabs = new Dictionary<string, TTPropertyPage>();
            foreach (XmlNode n in TTObjectFactory.GetSpecification().LastChild.SelectNodes($"ELEMENT[starts-with(@ID,'{prefix}_')]"))
            {
                var page = new TTPropertyPage(n.OuterXml);
                page.CreateInterface();
                tabs[page.ID] = page;
            }
            return tabs;
        }

        [Theory]
        [InlineData("IRIS")]    // the device's lookups (GETTTEDEVICETYPE, GETLOOPSENSORTYPE, GETLOOPMODULETYPE) name the slots
        [InlineData("IRIS8")]   // the spec's CANCHANGETO values do (DEVPROPERTY)
        public void DownloadGivesTheSlotsTheTypesThePanelReports(string sys)
        {
            TreeNode loops = Downloaded(sys + "_PANEL").treeNode.Nodes[1];
            Assert.Equal(new[] { "M140", "S130", "MCP150", "TTENONE" }.Select(t => sys + "_" + t), Ids(loops.Nodes[0]));
            Assert.Equal(sys + "_S1251E", Ids(loops.Nodes[2].Nodes[0]).First());
            Assert.Equal(sys + "_MM220E", Ids(loops.Nodes[2].Nodes[1]).First());
            Assert.Equal(new byte[] { 45 }, ((TTTreeElement)loops.Nodes[0].Nodes[1].Tag).GetElementByID("DUST_LEVEL").data);
        }

        [Fact]
        public void UploadedValuesComeBackAndVerifyFindsAChangeInThePanel()
        {
            var el = Downloaded("IRIS4_PANEL");
            var exit = (TTTreeElement)el.treeNode.Nodes[1].Nodes[0].Nodes[2].Tag;
            exit.GetElementByID("NAME").data = Encoding.Unicode.GetBytes("Door");
            Assert.Contains("Upload finished.", User(el.Upload));
            Assert.Contains("No differences found.", User(el.Verify));
            panel.Control("poke iris 4161 4C");   // the name's first letter in the panel only
            Assert.Contains("Name", User(el.Verify).Replace("No differences found.", ""));
            panel.Control("poke iris 4161 44");
            Assert.Equal("Door", Encoding.Unicode.GetString(((TTTreeElement)Downloaded("IRIS4_PANEL").treeNode.Nodes[1].Nodes[0].Nodes[2].Tag).GetElementByID("NAME").data));
        }

        [Fact]
        public void LogListsThePanelEntries()
        {
            panel.Control("clock iris 2001-02-03T04:05");
            panel.Control("event iris 7");
            var root = TTObjectFactory.GetElementById("SYSTEM", false);
            var el = (TTTreeElement)TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root.treeNode, "IRIS_PANEL").Tag;
            Assert.Contains("03.02.2001\t04:05\t7\t0\t0", User(el.GetLog));
        }

        [Fact]
        public void ClockSetsThePanelClock()
        {
            panel.Control("clock iris 2001-02-03T04:05");
            var root = TTObjectFactory.GetElementById("SYSTEM", false);
            var el = (TTTreeElement)TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root.treeNode, "IRIS8_PANEL").Tag;
            Assert.Contains("The clock has been set.", User(el.SetClock));
            Assert.Contains(" clock " + DateTime.Now.ToString("yyyy-MM-dd"), panel.Control("show iris"));   // it was 2001
        }

        [Fact]
        public void SavedFileWithSlotsLoadsBackWithTypesAndValues()
        {
            TreeNode root = Downloaded("IRIS8_PANEL").treeNode.Parent;
            string saved = TTObjectFactory.GetTreeXml(root).OuterXml;
            TreeNode loaded = TTObjectFactory.LoadTreeXmlR(saved);
            Assert.Equal(saved, TTObjectFactory.GetTreeXml(loaded).OuterXml);
            Assert.Equal("S130 1 - Hall", loaded.Nodes[0].Nodes[1].Nodes[0].Nodes[1].Text);
        }

        [Fact]
        public void DustReportListsTheDetectorsByDustLevelOrSaysThereAreNone()
        {
            var el = Downloaded("IRIS8_PANEL");
            var tabs = Tabs("IRIS8");
            string file = Path.GetTempFileName();
            File.Delete(file);
            User(() => el.DustReportA(tabs), file);
            Assert.Matches("Hall.*45.*Kitchen.*12.*Store.*7", File.ReadAllText(file).Replace("\n", " "));
            Assert.Contains("No detectors found.", User(() => ((TTTreeElement)el.treeNode.Nodes[0].Tag).DustReportA(tabs)));
        }

        /// <summary>The Natron report, from the tree's menu on the panel, writes the node as the Excel export does (loop sheet included).</summary>
        [Fact]
        public void NatronReportFromThePanelsMenuWritesTheLoopSheet()
        {
            string file = Path.GetTempFileName();
            File.Delete(file);
            DesktopJobsTests.WithMain(main =>
            {
                var tree = DesktopJobsTests.Member<TreeView>(main, "tvNetwork");
                Downloaded("IRIS8_PANEL", tree.Nodes[0]);   // selects the panel
                var menu = tree.ContextMenuStrip;
                menu.Show(tree, 0, 0);
                ToolStripItem report = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == WelteRex.Language.Translations.Translate("NATRONREPORT"));
                menu.Close();
                User(report.PerformClick, file);
            });
            string xls = File.ReadAllText(file).Replace("\n", " ");
            Assert.Contains("Dust Level", xls);
            Assert.Matches("1</Data>\\s*</Cell>\\s*<Cell[^>]*>\\s*<Data[^>]*>2</Data>.*S130.*SN100002.*Hall.*East.*45", xls);
        }
    }
}
