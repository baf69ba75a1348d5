using System;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using WelteRex.Device;
using WelteRex.Media;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>The stand-in panel on its own pty (ttyUSB16) for the media tests.</summary>
    public class MediaFixture : PanelFixture
    {
        public MediaFixture() : base("ttyUSB16") { }
    }

    /// <summary>The media classes (006) against the stand-in panel, as the device classes drive them.</summary>
    public class MediaTests : IClassFixture<MediaFixture>
    {
        const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly MediaFixture panel;
        public MediaTests(MediaFixture p) { panel = p; }

        static XmlDocument Props(string attributes)
        {
            var cp = new XmlDocument();
            cp.LoadXml($"<MEDIACONFIGURATION COM=\"COM/dev/ttyUSB16\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\" {attributes}/>");
            return cp;
        }

        [Fact]
        public void AjaxSerialAnswersEachCommandWithItsWholeReply()
        {
            // Mono's SerialPort has no DiscardNull setter (ConnectToPort stops there) and never raises DataReceived: the
            // test sets the device type (Ajax: 1) and opens the port as ConnectToPort does, and raises the handler
            // whenever bytes wait, as .NET does.
            var media = new AJAXRS232();
            var port = (SerialPort)typeof(AJAXRS232).GetField("port", Own).GetValue(media);
            typeof(AJAXRS232).GetField("deviceType", Own).SetValue(media, (byte)1);
            port.PortName = "COM/dev/ttyUSB16";
            port.Open();
            port.DiscardInBuffer();                                  // what an earlier test's modem left on the line
            var received = typeof(AJAXRS232).GetMethod("port_DataReceived", Own);
            var events = new Thread(() =>
            {
                try { while (port.IsOpen) if (port.BytesToRead > 0) received.Invoke(media, new object[] { port, null }); else Thread.Sleep(5); }
                catch (Exception) { }                                // the port closed under it
            });
            events.Start();
            try
            {
                panel.Control("family ajax");
                panel.Control("split ajax 5 0.3");                 // the log count's reply in two parts
                Assert.Equal(new byte[] { 0, 0, 0, 0xC3, 1, 0 }, media.SendCommand(new byte[] { 0x83 }, 2000));
                panel.Control("split ajax 0 2.5");                 // its reply after the 2 s wait
                Assert.Null(media.SendCommand(new byte[] { 0x83 }, 2000));
                Thread.Sleep(1000);
                Assert.Equal(0xC4, media.SendCommand(new byte[] { 0x84 }, 2000)[3]);
            }
            finally
            {
                media.Disconnect();
                events.Join();
            }
        }

        [Fact]
        public void ModemConnectsWithoutParity()
        {
            var iris = new IRIS { CommunicationType = TTCommunicationType.MODEM };
            iris.Connect(Props("INITSTRING=\"ATZ\" MYNUMBER=\"123\""));
            try
            {
                Assert.Equal("IRIS1", Encoding.ASCII.GetString(iris.SendCommand(new byte[] { 0x10, 0, 0, 5 })));
            }
            finally { iris.Disconnect(); }
        }

        [Fact]
        public void UsbConnectsAgainAfterDisconnect()
        {
            // No HID here: a second connect must fail as the first does, not on a device dropped by Disconnect.
            var usb = new USB();
            usb.OnReadDataChunk += (s, e) => { };
            var cp = new XmlDocument();
            cp.LoadXml("<MEDIACONFIGURATION DEVICE_PATH=\"\\\\?\\hid#vid_1234&amp;pid_0001\"/>");
            Exception first = Record.Exception(() => usb.Connect(cp));
            usb.Disconnect();
            Exception again = Record.Exception(() => usb.Connect(cp));
            Assert.Equal(first?.InnerException?.GetType(), again?.InnerException?.GetType());
        }
    }
}
