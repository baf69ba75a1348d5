using System;
using System.IO.Ports;
using System.Reflection;
using WelteRex.Device.UI;
using Xunit;
namespace RallaTro.Desktop.Tests
{
    public class NatronTests
    {
        /// <summary>The stand-in on its own pty (ttyUSB5) with the Natron's options.</summary>
        class StandIn : PanelFixture
        {
            public StandIn(string options) : base("ttyUSB5", options) { }
        }

        [Fact]
        public void ToolQueriesTheDeviceType()
        {
            // the stand-in set to type 26 answers "1A"
            using (new StandIn("--natron-type 26"))
            {
                var getDevType = typeof(fNatronFirmwareTool).GetMethod("getDevType", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal((byte)26, getDevType.Invoke(new fNatronFirmwareTool(), new object[] { new SerialPort("COM/dev/ttyUSB5") }));
            }
        }

        [Theory]
        [InlineData("43")]  // a page erase refused
        [InlineData("44")]  // an extended page erase unanswered (the command's acknowledge is still in the buffer)
        [InlineData("31")]  // a written block refused
        public void Stm32FlasherReportsARefusedStep(string fail)
        {
            // the stand-in's STM32 bootloader (--stm32) fails the step; the tool takes -1 as "writing error!"
            var port = new SerialPort("COM/dev/ttyUSB5", 115200, Parity.Even) { ReadTimeout = 1000 };  // as GPIOForStart leaves it
            using (new StandIn("--stm32 " + fail))
            try
            {
                var fb = new STM32L031Flash();
                fb.InitCommunication(port);
                int erase = fb.flashErase(port, 8);
                Assert.Equal(fail == "31" ? 0 : -1, erase);
                if (erase == 0)
                    Assert.Equal(-1, fb.flashWrite(port, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            }
            finally { port.Close(); }
        }
    }
}
