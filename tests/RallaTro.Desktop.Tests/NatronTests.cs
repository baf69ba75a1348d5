using WelteRex.Device;
using Xunit;
namespace RallaTro.Desktop.Tests
{
    public class NatronTests
    {
        [Fact]
        public void TypeQueryFrameRoundTrips()
        {
            // the tool's query: AddCrc fills the last two bytes, ParseResult finds the frame in noise; a bad CRC is dropped
            byte[] buf = { 0xAC, 0x0F, 0x05, 0x00, 0x00 };
            Natron.AddCrc(buf, buf.Length);
            byte[] read = { 0x00, buf[0], buf[1], buf[2], buf[3], buf[4], 0xAC, 0x0F, 0x05, buf[3], (byte)(buf[4] ^ 1) };
            var frames = Natron.ParseResult(read);
            Assert.Single(frames);
            Assert.Equal(buf, frames[0]);
        }
    }
}
