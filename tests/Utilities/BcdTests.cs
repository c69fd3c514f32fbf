/*
 * Checks that ToBcd packs two decimal digits per byte, first digit in the high nibble, and
 * ToBcdString reverses it.
 */
namespace Tests.Utilities
{
    using PELBEVAN.Utilities;
    using Xunit;

    public class BcdTests
    {
        [Fact]
        public void BcdStringRoundTrips()
        {
            var bytes = "0123456789".ToBcd();
            Assert.Equal(new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89 }, bytes);
            Assert.Equal("0123456789", bytes.ToBcdString());
        }
    }
}
