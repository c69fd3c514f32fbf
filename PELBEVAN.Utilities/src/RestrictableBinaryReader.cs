using System;
using System.IO;
using System.Text;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// <para>文字列を固定長のnull文字列仕様で読み書きが行える Binaryからの Reader。</para>
    /// </summary>
    public class RestrictableBinaryReader : BinaryReader
    {
        const byte NULL = 0;
        Encoding encoding;

        // エンコーディング未指定時は UTF-8 を既定値とする。
        public RestrictableBinaryReader(Stream input) : base(input)
        {
            this.encoding = Encoding.UTF8;
        }

        public RestrictableBinaryReader(Stream input, Encoding encoding) : base(input, encoding)
        {
            this.encoding = encoding;
        }

        public RestrictableBinaryReader(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
        {
            this.encoding = encoding;
        }

        [System.Diagnostics.Contracts.Pure]
        public override string ReadString()
        {
            // The base length-prefixed form is blocked so strings can only be read with a fixed
            // width.
            throw new InvalidOperationException();
        }

        [System.Diagnostics.Contracts.Pure]
        public string ReadString(int length)
        {
            // Only zero is rejected; a negative length is passed on to ReadBytes, which throws.
            if (length == 0)
                throw new ArgumentOutOfRangeException();

            byte[] readBytes = this.ReadBytes(length);

            // The NULL check looks for a decoded NULL character, not a zero byte, so a UTF-16
            // string is not cut inside its first ASCII character.
            string result = encoding.GetString(readBytes);
            int nullDetectedIndex = result.IndexOf((char)NULL);

            // NULL文字が見つかった場合は、それ以降を切り捨てる。
            if (nullDetectedIndex >= 0)
            {
                // Everything after the first NULL is discarded, including any non-zero padding.
                result = result.Substring(0, nullDetectedIndex);
            }

            return result;
        }
    }
}
