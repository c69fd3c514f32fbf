namespace PELBEVAN.Utilities
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;

    /// <summary>
    /// BCD (Binary-Coded Decimal) に関する拡張メソッドを提供します。
    /// </summary>
    public static class Bcd
    {
        /// <summary>
        /// BCD の文字列表現を BCD の byte[] 表現に変換します。
        /// </summary>
        /// <param name="bcdString">BCD の文字列表現</param>
        /// <returns>BCD の byte[] 表現</returns>
        public static byte[] ToBcd(this string bcdString)
        {
            // Two characters make one byte, so the input length must be even; an odd length reads
            // past the end and throws.
            using (var ms = new MemoryStream())
            {
                for (int i = 0; i < bcdString.Length; i += 2)
                {
                    // Characters are not checked for being digits: 'A' - '0' gives 17, whose upper
                    // bits are lost when shifted into the byte.
                    var high = bcdString[i] - '0';
                    var low = bcdString[i + 1] - '0';

                    // For example, "12" gives high 1 and low 2, so (1 << 4) | 2 = 0x12.
                    var bcdValue = (byte)((high << 4) | low);

                    ms.WriteByte(bcdValue);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// BCD の byte[] 表現を BCD の文字列表現に変換します。
        /// </summary>
        /// <param name="bcdBytes">BCD の byte[] 表現</param>
        /// <returns>BCD の文字列表現</returns>
        public static string ToBcdString(this byte[] bcdBytes)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < bcdBytes.Length; i++)
            {
                // A nibble above 9 is appended as a two-digit number, so 0xA5 becomes "105"
                // instead of two characters.
                var high = bcdBytes[i] >> 4;
                var low = bcdBytes[i] & 0xf;

                sb.Append(high);
                sb.Append(low);
            }

            return sb.ToString();
        }
    }
}
