/*
 * Guesses a text encoding from the byte-order mark at the very start of a seekable stream.
 * DetectEncodingFromBom tries each known prefix in turn through the IsXxx checks, each of which
 * seeks back to offset 0 before reading and afterwards. It returns the first matching Encoding, or
 * null when none match.
 */
namespace PELBEVAN.Utilities
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// エンコードに関するユーティリティを提供します。
    /// </summary>
    public static class EncodingHelper
    {
        private static readonly byte[] Utf8Pattern = new[] {(byte)0xef, (byte)0xbb, (byte)0xbf};
        private static readonly byte[] Utf16BePattern = new[] {(byte)0xfe, (byte)0xff};
        private static readonly byte[] Utf16LePattern = new[] {(byte)0xff, (byte)0xfe};
        private static readonly byte[] Utf32BePattern = new[] {(byte)0x00, (byte)0x00, (byte)0xfe, (byte)0xff};
        private static readonly byte[] Utf32LePattern = new[] {(byte)0xff, (byte)0xfe, (byte)0x00, (byte)0x00};
        private static readonly byte[] Utf7Pattern = new[] {(byte)'+', (byte)'/', (byte)'v'};
        private static readonly byte[] Utf7Byte4s = new[] {(byte)0x38, (byte)0x39, (byte)'+', (byte)'/'};

        /// <summary>
        /// バイナリ ストリームを読み込み、テキストのエンコードを推定します。<para />
        /// BOM を使用して、エンコードを推定します。<para />
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static Encoding DetectEncodingFromBom(Stream stream)
        {
            // Disposing this reader also closes the given stream, so the caller cannot read from
            // the stream afterwards.
            using (var reader = new BinaryReader(stream))
            {
                if (IsUtf8(reader))
                {
                    // The Unicode encodings returned here emit a BOM when encoding and throw on
                    // invalid bytes; the UTF-7 one uses its default settings.
                    return new UTF8Encoding(true, true);
                }
                // UTF-32 is tested before UTF-16 because the UTF-32 LE mark FF FE 00 00 begins
                // with the UTF-16 LE mark FF FE; testing in the other order would report UTF-16 LE
                // for such streams.
                if (IsUtf32Be(reader))
                {
                    return new UTF32Encoding(true, true);
                }
                if (IsUtf32Le(reader))
                {
                    return new UTF32Encoding(false, true);
                }
                if (IsUtf16Be(reader))
                {
                    return new UnicodeEncoding(true, true);
                }
                if (IsUtf16Le(reader))
                {
                    return new UnicodeEncoding(false, true);
                }
                if (IsUtf7(reader))
                {
                    return new UTF7Encoding();
                }

                // With no known mark, the result is null, and the stream has been closed.
                return null;
            }
        }

        #region パターン判定 (private)

        /// <summary>
        /// Always compares from offset 0, whatever the stream's current position. A stream shorter
        /// than the pattern, including an empty one, is no match, and nothing is read.
        /// </summary>
        private static bool IsTargetEncoding(BinaryReader reader, byte[] pattern, bool rewind = true)
        {
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            if (reader.BaseStream.Length < pattern.Length)
            {
                return false;
            }

            var r = reader.ReadBytes(pattern.Length).SequenceEqual(pattern);
            // Rewinding leaves the stream at 0 for the next check; within the code shown, only
            // IsUtf7 turns this off.
            if (rewind)
            {
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
            }

            return r;
        }

        #endregion

        #region パターン判定 (public)

        public static bool IsUtf8(BinaryReader reader)
        {
            return IsTargetEncoding(reader, Utf8Pattern);
        }

        public static bool IsUtf16Be(BinaryReader reader)
        {
            return IsTargetEncoding(reader, Utf16BePattern);
        }

        public static bool IsUtf16Le(BinaryReader reader)
        {
            return IsTargetEncoding(reader, Utf16LePattern);
        }

        public static bool IsUtf32Be(BinaryReader reader)
        {
            return IsTargetEncoding(reader, Utf32BePattern);
        }

        public static bool IsUtf32Le(BinaryReader reader)
        {
            return IsTargetEncoding(reader, Utf32LePattern);
        }

        public static bool IsUtf7(BinaryReader reader)
        {
            var result = false;
            // Without rewinding, the reader stays after the three-byte prefix so the fourth byte
            // can be checked against the allowed values; a stream without a fourth byte is no match.
            if (IsTargetEncoding(reader, Utf7Pattern, false) && Utf7Pattern.Length < reader.BaseStream.Length)
            {
                byte value = reader.ReadByte();
                result = Utf7Byte4s.Contains(value);
            }

            // Rewinds in every case, so the stream is left at 0 as the other checks leave it.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);

            return result;
        }

        #endregion
    }
}
