/*
 * Writes a TBF image field by field with little-endian BinaryWriter: a fixed header, then a CRC-32
 * of all header bytes written so far, then the payload. The payload's CRC sits inside the header.
 * A flipped header byte therefore breaks the header check, while a flipped payload byte is seen
 * only when the data is loaded. The short overload uses OEM code 0x0046 and a space-padded 8-byte
 * ASCII revision.
 */
namespace Tests.Update
{
    using System.IO;
    using System.Text;
    using PELBEVAN.Security;

    /// <summary>Builds a TBF image in the layout Tbf.ReadHeader reads (little-endian, CRC-32 after the header).</summary>
    internal static class TbfImage
    {
        public static byte[] Build(string productId, ushort oemCode, byte[] revision, byte[] data,
            ushort signatureLength = 0, uint features = 0)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("TBF1"));
            w.Write((ushort)120);
            w.Write((ushort)0);
            w.Write((uint)data.Length);
            w.Write(Crc(data, data.Length));
            w.Write((uint)4096);
            w.Write((byte)1);
            w.Write((byte)2);
            w.Write((ushort)0);
            w.Write(Ascii("PELBEVAN", 8));
            w.Write(Ascii(productId, 16));
            // Written raw at the length given, so callers can pass already-altered bytes, as the
            // masked-revision test does.
            w.Write(revision);
            w.Write((ushort)0);
            w.Write(oemCode);
            w.Write(new byte[8]);
            w.Write(features);
            w.Write(Ascii("display", 24));
            w.Write(new byte[26]);
            w.Write(signatureLength);
            // Covers every byte written so far; ms.Length at this point is the header length.
            w.Write(Crc(ms.ToArray(), (int)ms.Length));
            w.Write(data);
            return ms.ToArray();
        }

        public static byte[] Build(string productId, string revision, byte[] data)
        {
            return Build(productId, 0x0046, Ascii(revision, 8), data);
        }

        public static byte[] Ascii(string s, int length)
        {
            // Pads with spaces to the field width. A longer string keeps its full length, so
            // callers pass values that fit.
            return Encoding.ASCII.GetBytes(s.PadRight(length));
        }

        private static uint Crc(byte[] bytes, int length)
        {
            // Crc32.Get reads the first length bytes from a stream over the array.
            return Crc32.Get(new MemoryStream(bytes), length);
        }
    }
}
