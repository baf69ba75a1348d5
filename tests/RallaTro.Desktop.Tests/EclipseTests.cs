/*
 * Tests the Eclipse and Bravo device code against the panel behind PanelFixture over its serial
 * port, covering download, load, upload, log, clock, the keypad form and the GPRS viewer. Run
 * builds a TTMemoryOperations from a system's readwrite XML files, passes a CommunicationData
 * through Communication, checks that it succeeded and returns the resulting XML. Each test sets up
 * or reads the panel's state with panel.Control commands. The keypad tests either call
 * fEclipseArmDisarm's private members by reflection or run its UI while a WinForms Timer answers
 * its modal dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using WelteRex.Communication;
using WelteRex.Device;
using WelteRex.Interface;
using WelteRex.ReadWriteIO;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, since they share one panel's port and state.
    /// </summary>
    [CollectionDefinition("Eclipse", DisableParallelization = true)]
    public class EclipseCollection { }

    /// <summary>Eclipse and Bravo panels (EclipseCore) against the stand-in's eclipse family (alone: its stand-in takes the same pty name).</summary>
    [Collection("Eclipse")]
    public class EclipseTests : IClassFixture<PanelFixture>
    {
        /// <summary>
        /// The shared fixture; its Control method sends text commands to the panel and returns its
        /// reply.
        /// </summary>
        readonly PanelFixture panel;
        public EclipseTests(PanelFixture p) { panel = p; }

        static XmlDocument Props()
        {
            var cp = new XmlDocument();
            // 9600 baud, 8 data bits, no parity and 1 stop bit on the fixture's port; the same XML
            // is reused by Run, Device and the dialog answerer.
            cp.LoadXml($"<MEDIACONFIGURATION TYPE=\"RS232\" COM=\"{PanelFixture.Port}\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\"/>");
            return cp;
        }

        /// <summary>An element's BASEPATH as the program sets it (absolute, Windows separators).</summary>
        static string Base(string sys) { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration") + "\\" + sys + "\\"; }

        /// <summary>
        /// Resolves the path against the working directory, unlike Base, which uses the
        /// application's base directory.
        /// </summary>
        static XmlDocument Config(string sys, string file)
        {
            var d = new XmlDocument(); d.Load(System.IO.Path.Combine("configuration", sys, "readwrite", file)); return d;
        }

        static string Run(string sys, string cls, Operation op, string xml = null)
        {
            // The last argument embeds the fully qualified device class name built from cls, so
            // Communication works with Eclipse or Bravo.
            var memOp = new TTMemoryOperations(Base(sys), Config(sys, "read.xml"), Config(sys, "write.xml"),
                Config(sys, "log.xml"), Config(sys, "time.xml"), null, "x|1.0.0.0|WelteRex.Device." + cls + "|");
            // xml is null for Download, Log and Clock, and carries the edited tree for Upload.
            var data = new CommunicationData { Operation = op, xml = xml, ConnectionProperties = Props(), CommType = 0, swapDics = new List<ChangeDic>() };
            new Communication { memOp = memOp }.Communicate(data);
            // Any result other than 1 fails the test, with the captured exception text as the
            // message.
            Assert.True(data.result == 1, data.exception?.ToString());
            return data.xml;
        }

        static EclipseCore Device()
        {
            // The device is built directly and connected, and is returned as its EclipseCore base;
            // the caller must Disconnect it.
            var d = new Eclipse(Base("eclipse"));
            d.Connect(Props());
            return d;
        }

        static string Value(string xml, string id)
        {
            var d = new XmlDocument(); d.LoadXml(xml);
            // Reads the VALUE attribute from the document's last child; a missing property makes
            // SelectSingleNode return null, so reading Value throws.
            return d.LastChild.SelectSingleNode($"PROPERTIES/PROPERTY[@ID='{id}']/@VALUE").Value;
        }

        [Theory]
        [InlineData("eclipse", "Eclipse", "ECLIPSE_WL_PAX_PIR")]
        [InlineData("bravo", "Bravo", "BRAVO_RC_42")]
        public void DownloadShowsPanelValuesAndSlotTypes(string sys, string cls, string slot)
        {
            // Pokes 07 at address 0 in the panel, which the download must then report as ENTRY.
            panel.Control("poke eclipse 0 07");
            string xml = Run(sys, cls, Operation.Download);
            Assert.Equal("07", Value(xml, "ENTRY"));
            // The slot type for each system must appear as an element ID in the downloaded XML.
            Assert.Contains($"ID=\"{slot}\"", xml);
        }

        [Fact]
        public void LoadTurnsSlotsIntoTheSavedTypes()
        {
            string panelXml = Run("eclipse", "Eclipse", Operation.Download);
            var root = RallaTro.Desktop.classes.TTObjectFactory.LoadTreeXmlR("<ELEMENT ID=\"SYSTEM\"><ELEMENTS>" + panelXml + "</ELEMENTS></ELEMENT>");
            // Nodes[0] is the panel under the SYSTEM wrapper, and its second child is the
            // expander. The first child of each expander entry carries the slot type being
            // checked.
            var expander = root.Nodes[0].Nodes[1];
            Assert.Equal("ECLIPSE_Wireless Expander", ((RallaTro.Desktop.classes.TTTreeElement)expander.Tag).ID);
            Assert.Equal("ECLIPSE_WL_PAX_PIR", ((RallaTro.Desktop.classes.TTTreeElement)expander.Nodes[0].Nodes[0].Tag).ID);
            Assert.Equal("ECLIPSE_WL_PAX_RC", ((RallaTro.Desktop.classes.TTTreeElement)expander.Nodes[1].Nodes[0].Tag).ID);
        }

        [Theory]
        [InlineData("eclipse", "Eclipse")]
        public void UploadComesBackInDownload(string sys, string cls)
        {
            var tree = new XmlDocument();
            tree.LoadXml(Run(sys, cls, Operation.Download));
            // NAME is replaced in the downloaded tree so that the upload writes a known value.
            tree.LastChild.SelectSingleNode("PROPERTIES/PROPERTY[@ID='NAME']/@VALUE").Value = "16042304410041004100"; // "ЖУAAA"
            Run(sys, cls, Operation.Upload, tree.OuterXml);
            // The panel's dump must contain these bytes, and a fresh download must return the same
            // NAME.
            Assert.Contains("a3a9414141000000", panel.Control("show eclipse"));
            Assert.Equal("16042304410041004100", Value(Run(sys, cls, Operation.Download), "NAME"));
        }

        [Theory]
        [InlineData("eclipse", "Eclipse", "Battery low")]
        public void LogListsPanelEntries(string sys, string cls, string text)
        {
            // Adds log event 41, which the Log operation must list under the given text.
            panel.Control("event eclipse 41");
            Assert.Contains(text, Run(sys, cls, Operation.Log));
        }

        [Fact]
        public void ClockSetsPanelClock()
        {
            // The clock is first set to 2030 so that today's date can only appear if
            // Operation.Clock actually wrote it.
            Assert.Contains("clock 2030-01-02 03:04", panel.Control("clock eclipse 2030-01-02T03:04"));
            Run("eclipse", "Eclipse", Operation.Clock);
            Assert.Contains("clock " + DateTime.Now.ToString("yyyy-MM-dd"), panel.Control("show eclipse"));
        }

        [Fact]
        public void KeypadLogsInAndControlsThePanel()
        {
            // The form is never shown; the test sets its device and calls its private members by
            // reflection.
            var f = new WelteRex.Device.UI.fEclipseArmDisarm();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            Func<string, object[], object> call = (m, a) => f.GetType().GetMethod(m, flags).Invoke(f, a);
            Func<string, object> field = n => f.GetType().GetField(n, flags).GetValue(f);
            f.GetType().GetField("device", flags).SetValue(f, Device());
            // A non-null reply means the panel answered this raw frame.
            Assert.NotNull(call("SendCommand", new object[] { new byte[] { 0x72, 4, 3, 2, 1 }, 3 }));
            // The wrong code must be refused. The private error flag is then cleared so that the
            // next call is not blocked by it.
            Assert.False((bool)call("SetRights", new object[] { "9999" }));
            f.GetType().GetField("error", flags).SetValue(f, false);
            Assert.True((bool)call("SetRights", new object[] { "1234" }));
            byte[] counts = (byte[])call("SendCommand", new object[] { new byte[] { 0x71 }, 3 });
            foreach (var c in new[] { "areaCount", "zoneCount", "pgmCount" })
                f.GetType().GetField(c, flags).SetValue(f, (int)counts[6 + Array.IndexOf(new[] { "areaCount", "zoneCount", "pgmCount" }, c)]);
            // Called in this order so that _Areas, _Zones and _PGMs are built and filled before
            // the asserts read them.
            call("_CreateAll", null); call("_RefreshAll", null); call("_CreateInterfaceAll", null);
            var areas = (List<WelteRex.Device.EclipseEntities.AreaInfo>)field("_Areas");
            Assert.Equal("Door", ((List<WelteRex.Device.EclipseEntities.ZoneInfo>)field("_Zones"))[0].Name);
            // Tag 0 makes each click handler below act on the first area, zone or PGM.
            var first = new object[] { new System.Windows.Forms.Button { Tag = 0 }, EventArgs.Empty };
            call("bAreaFull_Click", first);
            Assert.Equal(WelteRex.Device.EclipseEntities.AreaStates.FULL_ARMED, areas[0].State);
            // Bypassing a zone while its area is armed must be refused with ErrorTypes.Armed.
            // error is cleared before the disarm.
            call("bZoneBypass_Click", first);
            Assert.Equal(WelteRex.Device.EclipseEntities.ErrorTypes.Armed, field("errorType"));
            f.GetType().GetField("error", flags).SetValue(f, false);
            call("bAreaDisarm_Click", first);
            Assert.Equal(WelteRex.Device.EclipseEntities.AreaStates.DISARMED, areas[0].State);
            // Once the area is disarmed, the same bypass succeeds.
            call("bZoneBypass_Click", first);
            Assert.True(((List<WelteRex.Device.EclipseEntities.ZoneInfo>)field("_Zones"))[0].Bypassed);
            call("bPGMEnable_Click", first);
            Assert.True(((List<WelteRex.Device.EclipseEntities.PGMInfo>)field("_PGMs"))[0].Enabled);
            ((System.Windows.Forms.DateTimePicker)field("dtpDate")).Value = new DateTime(2031, 5, 6);
            // Sends the date from dtpDate, which the panel's dump must then show.
            call("SetClock", null);
            Assert.Contains("clock 2031-05-06", panel.Control("show eclipse"));
            ((EclipseCore)field("device")).Disconnect();
        }

        [Fact]
        public void KeypadStaysOpenAndPollingAfterARefusedCommand()
        {
            string seen = "";
            var timer = new Timer { Interval = 100 };   // the user: port and OK, then the codes and OK; reads a message 3 s, then OK
            timer.Tick += (s, e) =>
            {
                // Only visible modal dialogs are handled. A Tag holding a Form marks a dialog as
                // done, and a DateTime Tag marks a message still being read.
                foreach (Form d in Application.OpenForms.Cast<Form>().Where(d => d.Modal && d.Visible && !(d.Tag is Form)).ToList())
                {
                    // bDownload is the OK button of the connection and access-code dialogs.
                    var ok = d.Controls.Find("bDownload", true).FirstOrDefault() as Button;
                    if (d is fCommunicate)
                        ((fCommunicate)d).SetConnectionProperties(Props().OuterXml);
                    foreach (var t in d.Controls.Find("tpFields", true).SelectMany(c => c.Controls.OfType<TextBox>()))
                        t.Text = "1234";   // the stand-in's PC ID and access code
                    // BeginInvoke queues the click so that it runs after this Tick handler
                    // returns.
                    if (ok != null)
                        d.BeginInvoke((Action)ok.PerformClick);
                    else if (d.Tag == null)
                    {
                        // A dialog without OK gets a deadline 3 s ahead. continue skips the Tag =
                        // d below, so the DateTime stays until the message is read and closed.
                        d.Tag = DateTime.Now.AddSeconds(3);
                        continue;
                    }
                    else if (DateTime.Now < (DateTime)d.Tag)
                        continue;
                    else
                    {
                        // The message box's private text is collected into seen.
                        seen += d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d) + "\n";
                        d.Close();
                    }
                    d.Tag = d;
                }
            };
            timer.Start();
            var el = TreeTests.Panel("ECLIPSE32_ECLIPSE32");
            // The screen is chosen by its TEXT attribute, and its CLASS is passed to ShowScreen.
            el.ShowScreen(el.GetScreens().Single(n => n.Attributes["TEXT"].Value == "Arm / disarm").Attributes["CLASS"].Value);
            var f = Application.OpenForms.OfType<WelteRex.Device.UI.fEclipseArmDisarm>().Single();
            var date = (DateTimePicker)f.Controls.Find("dtpDate", true)[0];
            // Makes the panel refuse a command, so the Full click that follows gets a refusal.
            panel.Control("refuse eclipse 31");
            ((Button)((TableLayoutPanel)f.Controls.Find("tlpAreas", true)[0]).GetControlFromPosition(7, 0)).PerformClick();   // Full on the first area
            // Pumps messages for up to 6 s (60 × 100 ms) until a message has been read.
            for (int i = 0; i < 60 && seen == ""; i++) { System.Threading.Thread.Sleep(100); Application.DoEvents(); }
            // Changes the panel clock; only a form that is still polling will show this date in
            // dtpDate.
            panel.Control("clock eclipse 2032-07-08T09:10");
            for (int i = 0; i < 60 && !f.IsDisposed && date.Value.Date != new DateTime(2032, 7, 8); i++) { System.Threading.Thread.Sleep(100); Application.DoEvents(); }
            // Both values are taken before Close disposes the form.
            bool open = !f.IsDisposed;
            DateTime shown = date.Value.Date;
            if (open)
                f.Close();
            // The timer is disposed before the asserts, so a failure does not leave it answering
            // the dialogs of later tests.
            timer.Dispose();
            Assert.NotEqual("", seen);
            Assert.True(open, "the keypad closed after the refusal: " + seen);
            Assert.Equal(new DateTime(2032, 7, 8), shown);
        }

        [Fact]
        public void GprsViewerShowsThePanelsText()
        {
            var el = TreeTests.Panel("ECLIPSE32_ECLIPSE32");
            string screen = el.GetScreens().Single(n => n.Attributes["TEXT"].Value == "GPRS log").Attributes["CLASS"].Value;
            // User answers fCommunicate with the fixture's port while ShowScreen runs.
            IrisTests.User(() => el.ShowScreen(screen), port: PanelFixture.Port);   // as the tree's menu opens it
            var viewer = Application.OpenForms.OfType<WelteRex.Device.UI.fTTEGprs>().Single();
            var log = (TextBox)viewer.Controls.Find("textBoxLog", true)[0];
            // Waits up to 5 s for the panel's text to reach the log box.
            for (int i = 0; i < 50 && !log.Text.Contains("GPRS:"); i++) { System.Threading.Thread.Sleep(100); Application.DoEvents(); }
            // The viewer is closed before the assert, so a failure does not leave it open.
            viewer.Close();
            Assert.Contains("GPRS:", log.Text);
        }
    }
}
