using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using WelteRex.Device.UI;
using Xunit;
namespace RallaTro.Desktop.Tests
{
    public class NatronTests
    {
        [Fact]
        public void ToolQueriesTheDeviceType()
        {
            // the stand-in (stubs/panel, own pty; needs LD_PRELOAD of stubs/ptyshim) set to type 26 answers "1A"
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/panel/panel.py"))) root = Path.GetDirectoryName(root);
            var panel = Process.Start(new ProcessStartInfo("python3", $"stubs/panel/panel.py \"{Environment.CurrentDirectory}\" --name ttyUSB5 --natron-type 26")
            { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                while (!panel.StandardOutput.ReadLine().StartsWith("ready")) { }
                var getDevType = typeof(fNatronFirmwareTool).GetMethod("getDevType", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal((byte)26, getDevType.Invoke(new fNatronFirmwareTool(), new object[] { new SerialPort("COM/dev/ttyUSB5") }));
            }
            finally { Process.Start("kill", panel.Id.ToString()).WaitForExit(); panel.WaitForExit(); }
        }
    }
}
