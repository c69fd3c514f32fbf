/*
 * Loads images built by TbfImage into TdTbf with and without their payload. The tests check the
 * parsed header fields, a revision whose bytes were lowered, and that a flipped header byte is
 * always refused while a flipped payload byte is refused only when the payload is loaded.
 */
namespace Tests.Update
{
    using System.IO;
    using PELBEVAN.TD;
    using PELBEVAN.TD.Update;
    using Xunit;

    public class TbfTests
    {
        private static readonly byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        [Fact]
        public void LoadsWholeAndHeaderOnly()
        {
            var image = TbfImage.Build(ProductIds.MainBinary, "1.2.3", data);

            // true loads the payload; false reads the header only and leaves DataStream empty.
            var whole = new TdTbf(image, true);
            // TrimEnd because the product id field is space-padded to 16 bytes.
            Assert.Equal(ProductIds.MainBinary, whole.ProductId.TrimEnd());
            Assert.Equal(OemCode.Avionics, whole.OemCode);
            Assert.Equal(new TdVersion(1, 2, 3), whole.Revision);
            Assert.Equal(data, ((MemoryStream)whole.DataStream).ToArray());

            var header = new TdTbf(image, false);
            Assert.Equal(ProductIds.MainBinary, header.ProductId.TrimEnd());
            Assert.Equal(new TdVersion(1, 2, 3), header.Revision);
            Assert.Equal(0, header.DataStream.Length);
        }

        [Fact]
        public void MaskedRevisionIsShiftedBack()
        {
            var revision = TbfImage.Ascii("2.0.1", 8);
            // Each byte is lowered by 122 with byte wraparound. The image built with features 0x01
            // is still read back as 2.0.1.
            for (int i = 0; i < revision.Length; i++) revision[i] -= 122;

            var tbf = new TdTbf(TbfImage.Build(ProductIds.CpldIea, 0x46, revision, data, 0, 0x01), false);
            Assert.Equal(new TdVersion(2, 0, 1), tbf.Revision);
        }

        [Fact]
        public void FlippedByteIsRefused()
        {
            var headerFlipped = TbfImage.Build(ProductIds.MainBinary, "1.2.3", data);
            // Byte 40 is inside the product id field of the header, so the header CRC fails even
            // without loading the payload.
            headerFlipped[40] ^= 0x01;
            Assert.Throws<InvalidDataException>(() => new TdTbf(headerFlipped, false));

            var dataFlipped = TbfImage.Build(ProductIds.MainBinary, "1.2.3", data);
            // The last byte is payload. The header-only load ignores it, and the whole load checks
            // the data CRC and throws.
            dataFlipped[dataFlipped.Length - 1] ^= 0x01;
            new TdTbf(dataFlipped, false);
            Assert.Throws<InvalidDataException>(() => new TdTbf(dataFlipped, true));
        }
    }
}
