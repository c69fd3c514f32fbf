using System.IO;

namespace PELBEVAN.Security
{
    /// <summary>
    /// CRC-32 (多項式 0xEDB88320、初期値・最終XOR 0xFFFFFFFF)
    /// </summary>
    public static class Crc32
    {
        private const uint Polynomial = 0xEDB88320;

        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < table.Length; i++)
            {
                var crc = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ Polynomial : crc >> 1;
                }
                table[i] = crc;
            }
            return table;
        }

        /// <summary>
        /// ストリームの現在位置から length バイトを読み込み、CRC-32 を返します。
        /// </summary>
        public static uint Get(Stream stream, long length)
        {
            var crc = 0xFFFFFFFF;
            var buffer = new byte[4096];
            while (length > 0)
            {
                var read = stream.Read(buffer, 0, (int)System.Math.Min(buffer.Length, length));
                if (read <= 0)
                {
                    break;
                }
                for (int i = 0; i < read; i++)
                {
                    crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                }
                length -= read;
            }
            return ~crc;
        }
    }
}
