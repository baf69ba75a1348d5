using Xunit;
namespace RallaTro.Desktop.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Loads() { Assert.NotNull(typeof(RallaTro.Desktop.fMain)); }
    }
}
