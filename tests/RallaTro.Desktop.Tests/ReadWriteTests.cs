using System.Xml;
using WelteRex.Media;
using WelteRex.ReadWrite;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>The stand-in panel on its own pty (ttyUSB17) for the WelteRex.ReadWrite tests.</summary>
    public class ReadWriteFixture : PanelFixture
    {
        public ReadWriteFixture() : base("ttyUSB17") { }
    }

    public class ReadWriteTests : IClassFixture<ReadWriteFixture>
    {
        readonly ReadWriteFixture panel;
        public ReadWriteTests(ReadWriteFixture p) { panel = p; }

        /// <summary>Reads the TP2000's condition (reply 15 1D 00) with the given OKVALUE at its third byte.</summary>
        static XmlDocument Read(string okValue)
        {
            XmlDocument Doc(string xml) { var d = new XmlDocument(); d.LoadXml(xml); return d; }
            var read = Doc("<READCONFIG XMLVERSION=\"1\"><ELEMENTS><ELEMENT ID=\"TP2000_PANEL\"><COMMANDS><COMMAND BYTES=\"151D\" OKBYTE=\"2\" OKVALUE=\""
                + okValue + "\"/></COMMANDS><PROPERTIES><PROPERTY ID=\"CONDITION\" BYTE=\"2\" LENGTH=\"1\"/></PROPERTIES></ELEMENT></ELEMENTS></READCONFIG>");
            var cp = Doc("<MEDIACONFIGURATION TYPE=\"RS232\" COM=\"COM/dev/ttyUSB17\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\"/>");
            var memOp = new TTMemoryOperations("configuration\\tp2000\\", read, null, null, null,
                "WelteRex.Device.TP2000.dll|1.0.0.0|WelteRex.Device.TP2000|", cp, 0, Doc("<PARAMS/>"));
            memOp.Connect();
            try { return memOp.ProcessReading(); }
            finally { memOp.Disconnect(); }
        }

        [Fact]
        public void ShortReplyIsCheckedAgainstEveryAcceptedValue()
        {
            panel.Control("family tp2000");
            // The two-byte alternative does not fit the reply; the one after it is still accepted.
            Assert.Equal("00", Read("0001|00").SelectSingleNode("//PROPERTY[@ID='CONDITION']/@VALUE").Value);
            // With no alternative that fits, the reply is an invalid answer.
            Assert.Throws<ReadException>(() => Read("0001"));
        }
    }
}
