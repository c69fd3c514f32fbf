/*
 * Base for command messages. It keeps a numeric id, the command number, a flag for whether a
 * checksum is present, and the payload as raw bytes with an ASCII string view over them. Sum gives
 * the 8-bit byte sum that responses check their checksum against, and Sum4 gives a 32-bit sum.
 */
using System;
using System.Text;

namespace PELBEVAN.TD
{
        public abstract class TdCommandData
        {
                public int Id { get; set; }
                /// <summary>
                /// Tells response parsing whether the last two bytes are a hexadecimal checksum; it
                /// is on by default.
                /// </summary>
                public bool Bcc { get; set; } = true;

                public CommandId CommandNumber { get; set; }


                /// <summary>
                /// 
                /// UTF16のstringとして渡され、内部的にはASCIIとして処理される
                /// </summary>
                public string DataString
                {
                        get
                        {
                                if (DataBytes == null)
                                        return null;
                                // Trailing NUL bytes are cut off, so a zero-padded field reads as
                                // its text alone; for example, bytes "AB\0\0" give "AB".
                                return Encoding.ASCII.GetString(DataBytes).TrimEnd('\0');
                        }
                        set { DataBytes = Encoding.ASCII.GetBytes(value); }
                }

                /// <summary>
                /// ドキュメント通りの生な文字列
                /// 各々のビットから見る時はこちらで
                /// </summary>
                public byte[] DataBytes { get; set; }


                protected TdCommandData()
                {
                }

                protected static byte Sum(byte[] data)
                {
                        byte sum = 0;
                        unsafe
                        {
                                fixed (byte* buf = &data[0])
                                {
                                        for (int i = 0; i < data.Length; i++)
                                        {
                                                // The byte sum wraps modulo 256: 0xF0 plus 0x20
                                                // leaves 0x10.
                                                sum += buf[i];
                                        }
                                }
                        }
                        return sum;
                }

                /// <summary>
                /// 32-bit byte sum; the uint addition wraps like Sum's byte addition.
                /// </summary>
                internal static uint Sum4(byte[] data)
                {
                        uint sum = 0;
                        foreach (var b in data)
                        {
                                sum += b;
                        }
                        return sum;
                }
        }
}
