/*
 * Checks the byte-order reader, writer and converter, the fixed-width string reader and writer,
 * struct serialization with a short trailing record, and the writer that flushes its stream after
 * a set number of bytes.
 */
namespace Tests.Utilities
{
    using System;
    using System.IO;
    using System.Text;
    using PELBEVAN.Utilities;
    using Xunit;
    using Endian = PELBEVAN.Utilities.EndiannessBitConverter.Endian;

    public class BinaryTests
    {
        [Fact]
        public void EndiannessWriterAndReaderUseTheGivenByteOrder()
        {
            var stream = new MemoryStream();
            var writer = new EndiannessBinaryWriter(Endian.big, stream);
            writer.Write(0x12345678);
            writer.Write((ushort)0xABCD);
            writer.Write(1.5);
            // 1.5 as an IEEE 754 double is 0x3FF8000000000000, so big-endian order gives 3F F8
            // followed by six zero bytes; the 14 bytes are 4 + 2 + 8.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78, 0xAB, 0xCD, 0x3F, 0xF8, 0, 0, 0, 0, 0, 0 }, stream.ToArray());

            stream.Position = 0;
            var reader = new EndiannessBinaryReader(Endian.big, stream);
            Assert.Equal(0x12345678, reader.ReadInt32());
            Assert.Equal(0xABCD, reader.ReadUInt16());
            Assert.Equal(1.5, reader.ReadDouble());
        }

        [Fact]
        public void BitConverterConvertsInEitherOrder()
        {
            var bytes = new byte[] { 0x00, 0x01, 0x02 };
            // Offset 1 takes bytes 01 and 02, which read as 0x0102 in big order and 0x0201 in
            // little order.
            Assert.Equal(0x0102, EndiannessBitConverter.ToInt16(bytes, 1, Endian.big));
            Assert.Equal(0x0201, EndiannessBitConverter.ToInt16(bytes, 1, Endian.little));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x02 }, EndiannessBitConverter.GetBytes(0x0102u, Endian.big));
            // The hex text of the two bytes from offset 1 comes out reversed as "02-01" for big
            // order.
            Assert.Equal("02-01", EndiannessBitConverter.ToString(bytes, 1, Endian.big));
            // The source array is unchanged after all these conversions.
            Assert.Equal(new byte[] { 0x00, 0x01, 0x02 }, bytes);
        }

        [Fact]
        public void RestrictableStringsHaveFixedWidth()
        {
            var stream = new MemoryStream();
            var writer = new RestrictableBinaryWriter(stream);
            // Trace: "AB" in width 4 is padded with two zeros, "CDEF" in width 3 is cut to "CDE",
            // and null in width 2 gives two zeros, nine bytes in all.
            writer.Write("AB", 4);
            writer.Write("CDEF", 3);
            writer.Write(null, 2);
            // A string with no width is refused rather than written with a length prefix.
            Assert.Throws<InvalidOperationException>(() => writer.Write("X"));
            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0, 0x43, 0x44, 0x45, 0, 0 }, stream.ToArray());

            stream.Position = 0;
            var reader = new RestrictableBinaryReader(stream);
            // The zero padding is dropped on read, so the four-byte field returns "AB".
            Assert.Equal("AB", reader.ReadString(4));
            Assert.Equal("CDE", reader.ReadString(3));
            Assert.Throws<InvalidOperationException>(() => reader.ReadString());

            stream = new MemoryStream();
            // Repeated with UTF-16 to show the width and padding also round trip a two-byte
            // encoding.
            new RestrictableBinaryWriter(stream, Encoding.Unicode).Write("AB", 8);
            Assert.Equal("AB", new RestrictableBinaryReader(new MemoryStream(stream.ToArray()), Encoding.Unicode).ReadString(8));
        }

        private struct Pair
        {
            public int A;
            public int B;
        }

        [Fact]
        public void ReadWriteStructRoundTripsAndRefusesAShortRecord()
        {
            var stream = new MemoryStream();
            ReadWriteStruct.WriteTo(new BinaryWriter(stream), new Pair { A = 1, B = -2 });
            // After the eight bytes of the two ints, one extra byte forms a record too short for a
            // second Pair.
            stream.WriteByte(7);

            stream.Position = 0;
            var reader = new BinaryReader(stream);
            var pair = ReadWriteStruct.ReadFrom<Pair>(reader);
            Assert.Equal(1, pair.A);
            Assert.Equal(-2, pair.B);
            // The one-byte remainder throws instead of returning a partly filled struct.
            Assert.Throws<EndOfStreamException>(() => ReadWriteStruct.ReadFrom<Pair>(reader));
        }

        [Fact]
        public void AutoFlushWriterFlushesAfterTheGivenByteCountAndOnSeek()
        {
            var target = new MemoryStream();
            // The 1024-byte buffer holds every write until a flush, so the target length shows
            // exactly when the writer flushes: nothing after 2 bytes, 4 once AutoFlushBytes is
            // reached, and the fifth byte only when Seek forces a flush.
            var writer = new AutoFlushBinaryWriter(new BufferedStream(target, 1024)) { AutoFlushBytes = 4 };
            writer.Write((short)1);
            Assert.Equal(0, target.Length);
            writer.Write((short)2);
            Assert.Equal(4, target.Length);
            writer.Write((byte)3);
            writer.Seek(0, SeekOrigin.End);
            Assert.Equal(5, target.Length);
        }
    }
}
