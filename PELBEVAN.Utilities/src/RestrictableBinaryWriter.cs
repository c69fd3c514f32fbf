/*
 * Writes strings as fixed-width byte fields. The plain Write(string) throws, while Write(string,
 * int) encodes the text and writes exactly length bytes, cutting the encoded bytes or padding them
 * with zeros. A null string writes length zero bytes.
 */
using System;
using System.IO;
using System.Text;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// <para>文字列を固定長のnull文字列仕様で読み書きが行える Binaryからの Writer。</para>
    /// <para>Stringからの呼び出しはException</para>
    /// </summary>
    public class RestrictableBinaryWriter : BinaryWriter
    {
        Encoding encoding;

        public RestrictableBinaryWriter(Stream output) : base(output)
        {
            this.encoding = Encoding.UTF8;
        }

        public RestrictableBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        {
            this.encoding = encoding;
        }

        public RestrictableBinaryWriter(Stream output, Encoding encoding, bool leaveOpen)
            : base(output, encoding, leaveOpen)
        {
            this.encoding = encoding;
        }

        public override void Write(string value)
        {
            throw new InvalidOperationException();
        }

        public void Write(string value, int length)
        {
            if (value == null)
            {
                this.Write(new byte[length]);
                return;
            }

            byte[] stringAsBytes = encoding.GetBytes(value);

            // "AB" in UTF-8 with length 4 writes 41 42 00 00; with length 1 only 41 is written, so
            // a multi-byte character can be cut in the middle.
            for (int index = 0; index < length; index++)
            {
                if (index < stringAsBytes.Length)
                {
                    this.Write(stringAsBytes[index]);
                }
                else
                {
                    this.Write((byte)0);
                }
            }
        }
    }
}
