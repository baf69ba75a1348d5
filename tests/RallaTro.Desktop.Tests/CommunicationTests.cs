using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using WelteRex.Communication;
using WelteRex.Interface;
using WelteRex.ReadWriteIO;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>Starts the stand-in panel (stubs/panel) on its own pty; the test run needs LD_PRELOAD of stubs/ptyshim.</summary>
    public class PanelFixture : IDisposable
    {
        public const string Port = "COM/dev/ttyUSB8";
        Process panel;

        public PanelFixture() : this("ttyUSB8") { }

        /// <summary>A stand-in of its own on /dev/name (a test class running beside this one's), with panel.py's options.</summary>
        protected PanelFixture(string name, string options = "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += RallaTro.Desktop.Program.ResolveOwnAssembly;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/panel/panel.py"))) root = Path.GetDirectoryName(root);
            var psi = new ProcessStartInfo("python3", $"stubs/panel/panel.py \"{Environment.CurrentDirectory}\" --name {name} {options}")
            { WorkingDirectory = root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            panel = Process.Start(psi);
            while (!panel.StandardOutput.ReadLine().StartsWith("ready")) { }
        }

        /// <summary>A control line for the stand-in (poke/event/show); returns its state line.</summary>
        public string Control(string line)
        {
            panel.StandardInput.WriteLine(line);
            string s;
            while (!(s = panel.StandardOutput.ReadLine()).Contains(" mem ")) { }
            return s;
        }

        public void Dispose() { panel.StandardInput.Close(); Process.Start("kill", panel.Id.ToString()).WaitForExit(); panel.WaitForExit(); }
    }

    public class CommunicationTests : IClassFixture<PanelFixture>
    {
        readonly PanelFixture panel;
        public CommunicationTests(PanelFixture p) { panel = p; }

        /// <summary>Runs one job as fCommunicate's worker does, with the configs the family's spec names.</summary>
        static CommunicationData Run(string sys, Operation op, string xml = null, string port = PanelFixture.Port, string custom = null)
        {
            var spec = new XmlDocument();
            spec.Load(Path.Combine("configuration", sys, "config", sys + ".xml"));
            var el = (XmlElement)spec.LastChild.SelectSingleNode("ELEMENT[@DEVICECLASS]");
            Func<string, XmlDocument> config = a =>
            {
                if (el.GetAttribute(a) == "") return null;
                var d = new XmlDocument(); d.Load(Path.Combine("configuration", sys, "readwrite", el.GetAttribute(a))); return d;
            };
            var memOp = new TTMemoryOperations("configuration\\" + sys + "\\", config("READXML"), config("WRITEXML"), config("LOGXML"),
                config("TIMEXML"), config("CUSTOMXML"), el.GetAttribute("DEVICECLASS"));
            var cp = new XmlDocument();
            cp.LoadXml($"<MEDIACONFIGURATION TYPE=\"RS232\" COM=\"{port}\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\"/>");
            var data = new CommunicationData { Operation = op, xml = xml, ConnectionProperties = cp, CommType = 0,
                swapDics = new List<ChangeDic>(), CustomCommandProperties = new CustomCommandProperties { Id = custom, Text = custom } };
            new Communication { memOp = memOp }.Communicate(data);
            return data;
        }

        static string Ok(CommunicationData d) { Assert.True(d.result == 1, d.exception?.ToString()); return d.xml; }

        static string Value(string xml, string path)
        {
            var d = new XmlDocument(); d.LoadXml(xml);
            return d.LastChild.SelectSingleNode(path + "/@VALUE").Value;
        }

        const string Codes = "PROPERTIES/PROPERTY[@ID='CODES']", Name = "PROPERTIES/PROPERTY[@ID='NAME']";

        [Theory]
        [InlineData("tp2000", 65, Codes, "21")]
        [InlineData("vega6", 65, Codes, "21")]
        [InlineData("ajax", 0, Name, "2100")]
        public void DownloadShowsPanelMemory(string sys, int addr, string path, string value)
        {
            panel.Control($"family {sys}");
            panel.Control($"poke {sys} {addr} 21");
            Assert.StartsWith(value, Value(Ok(Run(sys, Operation.Download)), path));
        }

        [Theory]
        [InlineData("tp2000", "ELEMENTS/ELEMENT[2]/PROPERTIES/PROPERTY[@ID='PULSE']", "07")]
        [InlineData("vega6", Codes, "0A0B0C0D0E0F1011")]
        [InlineData("ajax", "ELEMENTS/ELEMENT[3]/ELEMENTS/ELEMENT[2]/" + Name, "4E0045005700")]
        [InlineData("ajax", "PROPERTIES/PROPERTY[@ID='VOICE']", "5249464624000000")]
        public void UploadComesBackInDownload(string sys, string path, string value)
        {
            panel.Control($"family {sys}");
            var tree = new XmlDocument();
            tree.LoadXml(Ok(Run(sys, Operation.Download)));
            tree.LastChild.SelectSingleNode(path + "/@VALUE").Value = value;
            Ok(Run(sys, Operation.Upload, tree.OuterXml));
            Assert.StartsWith(value, Value(Ok(Run(sys, Operation.Download)), path));
        }

        [Fact]
        public void VerifyListsValueChangedInPanelOnly()
        {
            panel.Control("family vega6");
            string tree = Ok(Run("vega6", Operation.Download));
            var spec = new XmlDocument(); spec.LoadXml("<ELEMENTS/>");
            Assert.Empty(new RallaTro.Desktop.classes.TTCompareXml().CompareXml(Ok(Run("vega6", Operation.Download)), tree, spec, new List<string>()));
            panel.Control("poke vega6 68 3F");
            var diffs = new List<string>();
            new RallaTro.Desktop.classes.TTCompareXml().CompareXml(Ok(Run("vega6", Operation.Download)), tree, spec, diffs);
            Assert.Equal(new[] { "CODES" }, diffs);
        }

        [Theory]
        [InlineData("tp2000", "EV_BAT_LOW")]
        [InlineData("vega6", "Низкий уровень заряда аккумулятора")]
        [InlineData("ajax", "BATT_LOW_EVENT")]
        public void LogListsPanelEntries(string sys, string text)
        {
            panel.Control($"family {sys}");
            panel.Control($"event {sys} 41");
            Assert.Contains(text, Ok(Run(sys, Operation.Log)));
        }

        [Fact]
        public void ClockSetsPanelClock()
        {
            panel.Control("clock ajax 2001-02-03T04:05");
            Ok(Run("ajax", Operation.Clock));
            Assert.Contains(" clock " + DateTime.Now.ToString("yyyy-MM-dd"), panel.Control("show ajax"));
        }

        [Fact]
        public void CustomCommandDeletesVoiceMessage()
        {
            var tree = new XmlDocument();
            tree.LoadXml(Ok(Run("ajax", Operation.Download)));
            tree.LastChild.SelectSingleNode("PROPERTIES/PROPERTY[@ID='VOICE']/@VALUE").Value = "52494646";
            Ok(Run("ajax", Operation.Upload, tree.OuterXml));
            Ok(Run("ajax", Operation.CustomCommand, custom: "DELETEVOICE"));
            Assert.Equal("00", Value(Ok(Run("ajax", Operation.Download)), "PROPERTIES/PROPERTY[@ID='VOICE']"));
        }

        [Fact]
        public void DownloadWithoutPanelGivesConnectError()
        {
            var d = Run("ajax", Operation.Download, port: "COM/dev/ttyUSB7");
            Assert.Equal(2, d.result);
            Assert.IsType<WelteRex.Media.ConnectException>(d.exception);
        }
    }
}
