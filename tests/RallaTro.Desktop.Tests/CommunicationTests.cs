using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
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

        public PanelFixture()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler),
                typeof(fMain).Assembly.GetType("RallaTro.Desktop.Program").GetMethod("ResolveOwnAssembly", BindingFlags.Static | BindingFlags.NonPublic));
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/panel/panel.py"))) root = Path.GetDirectoryName(root);
            var psi = new ProcessStartInfo("python3", $"stubs/panel/panel.py \"{Environment.CurrentDirectory}\" --name ttyUSB8")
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

        static XmlDocument Config(string sys, string file)
        {
            string path = Path.Combine("configuration", sys, "readwrite", file);
            if (!File.Exists(path)) return null;
            var d = new XmlDocument(); d.Load(path); return d;
        }

        static CommunicationData Run(string sys, Operation op, string xml = null, string port = PanelFixture.Port, string custom = null)
        {
            var memOp = new TTMemoryOperations("configuration\\" + sys + "\\", Config(sys, "read.xml"), Config(sys, "write.xml"),
                Config(sys, "log.xml"), Config(sys, "time.xml"), Config(sys, "custom.xml"), "x|1.0.0.0|WelteRex.Device." + sys + "|");
            var cp = new XmlDocument();
            cp.LoadXml($"<MEDIACONFIGURATION TYPE=\"RS232\" COM=\"{port}\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\"/>");
            var data = new CommunicationData { Operation = op, xml = xml, ConnectionProperties = cp, CommType = 0,
                swapDics = new List<ChangeDic>(), CustomCommandProperties = new CustomCommandProperties { Id = custom, Text = custom } };
            new Communication { memOp = memOp }.Communicate(data);
            return data;
        }

        static string Ok(CommunicationData d) { Assert.True(d.result == 1, d.exception?.ToString()); return d.xml; }

        static string Value(string xml, string id)
        {
            var d = new XmlDocument(); d.LoadXml(xml);
            return d.LastChild.SelectSingleNode($"PROPERTIES/PROPERTY[@ID='{id}']/@VALUE").Value;
        }

        [Theory]
        [InlineData("TP2000", "tp2000", 65, "K1")]
        [InlineData("VEGA6", "vega6", 65, "K1")]
        [InlineData("Ajax", "ajax", 16, "NUMBER")]
        public void DownloadShowsPanelMemory(string sys, string family, int addr, string prop)
        {
            panel.Control($"family {family}");
            panel.Control($"poke {family} {addr} 21");
            Assert.Equal("21", Value(Ok(Run(sys, Operation.Download)), prop));
        }

        [Theory]
        [InlineData("TP2000", "tp2000", "K2")]
        [InlineData("VEGA6", "vega6", "K2")]
        [InlineData("Ajax", "ajax", "NAME")]
        public void UploadComesBackInDownload(string sys, string family, string prop)
        {
            panel.Control($"family {family}");
            var tree = new XmlDocument();
            tree.LoadXml(Ok(Run(sys, Operation.Download)));
            string value = prop == "NAME" ? "4E0045005700" : "0D";
            tree.LastChild.SelectSingleNode($"PROPERTIES/PROPERTY[@ID='{prop}']/@VALUE").Value = value;
            Ok(Run(sys, Operation.Upload, tree.OuterXml));
            Assert.StartsWith(value, Value(Ok(Run(sys, Operation.Download)), prop));
        }

        [Fact]
        public void VerifyListsValueChangedInPanelOnly()
        {
            panel.Control("family vega6");
            string tree = Ok(Run("VEGA6", Operation.Download));
            var spec = new XmlDocument(); spec.LoadXml("<ELEMENTS/>");
            Assert.Empty(new RallaTro.Desktop.classes.TTCompareXml().CompareXml(Ok(Run("VEGA6", Operation.Download)), tree, spec, new List<string>()));
            panel.Control("poke vega6 68 3F");
            var diffs = new List<string>();
            new RallaTro.Desktop.classes.TTCompareXml().CompareXml(Ok(Run("VEGA6", Operation.Download)), tree, spec, diffs);
            Assert.Equal(new[] { "K4" }, diffs);
        }

        [Theory]
        [InlineData("TP2000", "tp2000", "EV_BAT_LOW")]
        [InlineData("VEGA6", "vega6", "Низкий уровень заряда аккумулятора")]
        [InlineData("Ajax", "ajax", "BATT_LOW_EVENT")]
        public void LogListsPanelEntries(string sys, string family, string text)
        {
            panel.Control($"family {family}");
            panel.Control($"event {family} 41");
            Assert.Contains(text, Ok(Run(sys, Operation.Log)));
        }

        [Fact]
        public void CustomCommandRuns()
        {
            panel.Control("family tp2000");
            Ok(Run("TP2000", Operation.CustomCommand, custom: "CONDITION"));
        }

        [Fact]
        public void DownloadWithoutPanelGivesConnectError()
        {
            var d = Run("Ajax", Operation.Download, port: "COM/dev/ttyUSB7");
            Assert.Equal(2, d.result);
            Assert.IsType<WelteRex.Media.ConnectException>(d.exception);
        }
    }
}
