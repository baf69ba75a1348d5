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

        [Theory]
        [InlineData("43")]  // a page erase refused
        [InlineData("44")]  // an extended page erase unanswered (the command's acknowledge is still in the buffer)
        [InlineData("31")]  // a written block refused
        public void Stm32FlasherReportsARefusedStep(string fail)
        {
            // the stand-in's STM32 bootloader (--stm32) fails the step; the tool takes -1 as "writing error!"
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/panel/panel.py"))) root = Path.GetDirectoryName(root);
            var panel = Process.Start(new ProcessStartInfo("python3", $"stubs/panel/panel.py \"{Environment.CurrentDirectory}\" --name ttyUSB5 --stm32 {fail}")
            { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
            var port = new SerialPort("COM/dev/ttyUSB5", 115200, Parity.Even) { ReadTimeout = 1000 };  // as GPIOForStart leaves it
            try
            {
                while (!panel.StandardOutput.ReadLine().StartsWith("ready")) { }
                var fb = new STM32L031Flash();
                fb.InitCommunication(port);
                int erase = fb.flashErase(port, 8);
                Assert.Equal(fail == "31" ? 0 : -1, erase);
                if (erase == 0)
                    Assert.Equal(-1, fb.flashWrite(port, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            }
            finally { port.Close(); Process.Start("kill", panel.Id.ToString()).WaitForExit(); panel.WaitForExit(); }
        }
    }
}
