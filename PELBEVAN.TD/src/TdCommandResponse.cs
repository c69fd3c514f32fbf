/*
 * Turns one response line from the device into a command number, id and payload. It checks the
 * lead mark and, when Bcc is set, a two-character hexadecimal checksum. The layout is one mark
 * byte, two id digits, four command-number digits, the data, then the checksum. Parsing happens in
 * the constructor, so a malformed line throws instead of yielding an object.
 */
using System;
using System.Linq;
using System.Text;
using PELBEVAN.IO.Ports;

namespace PELBEVAN.TD
{
        public class TdCommandResponse : TdCommandData
        {

                /// <summary>
                /// Mark, id and command number take seven bytes, which is the smallest response
                /// with no data and no checksum.
                /// </summary>
                private static int MinResponseLength = 7;

                public TdCommandResponse(byte[] responseBytes, bool bcc)
                {
                        this.Bcc = bcc;
                        Parse(responseBytes);
                }

                public TdCommandResponse(byte[] responseBytes)
                    : this(responseBytes, true)
                {

                }

                protected void Parse(byte[] responseBytes)
                {

                        if (responseBytes.Length < MinResponseLength)
                        {
                                throw new TdCommandResponseException("Reponse length is too short.");
                        }

                        ControlChar firstChar = (ControlChar)responseBytes[0];

                        if (firstChar == ControlChar.NAK)
                        {
                                throw new TdCommandNakException();
                        }

                        if (firstChar != ControlChar.ACK)
                        {
                                throw new TdCommandResponseException($"Unknown mark:0x{((int)firstChar):x2}");
                        }

                        var idBytes = responseBytes.Skip(1).Take(2).ToArray();
                        var idString = System.Text.Encoding.ASCII.GetString(idBytes);

                        var commandNumberBytes = responseBytes.Skip(3).Take(4).ToArray();
                        var commandNumberString = System.Text.Encoding.ASCII.GetString(commandNumberBytes);

                        var dataSizeOffset = 1 + idBytes.Length + commandNumberBytes.Length;
                        // Data is whatever lies between the seven fixed bytes and the two checksum
                        // characters. For example, a 12-byte response with a checksum carries 12 -
                        // 7 - 2 = 3 data bytes.
                        var dataSize = responseBytes.Length - 7;
                        if (Bcc)
                        {
                                dataSize -= 2;
                        }
                        var dataBytes = responseBytes
                            .Skip(dataSizeOffset)
                            .Take(dataSize)
                            .ToArray();

                        if (Bcc)
                        {
                                // bccを見る
                                var bccOffset = dataSizeOffset + dataSize;
                                var bccBytes = responseBytes.Skip(bccOffset).ToArray();
                                // A 7- or 8-byte response with a checksum makes dataSize negative
                                // and is refused here.
                                if (dataSize < 0 || bccBytes.Length != 2)
                                        throw new TdCommandResponseException("Missing check sum");
                                var bccString = System.Text.Encoding.ASCII.GetString(bccBytes);
                                var responseBcc = Convert.ToByte(bccString, 16);

                                // The checksum covers the id, command number and data, skipping
                                // the mark and the two checksum characters, and is compared as an
                                // 8-bit sum. For a 12-byte line, that means bytes 1 to 9.
                                var actualBcc = Sum(responseBytes.Skip(1).Take(responseBytes.Length - 3).ToArray());
                                if (responseBcc != actualBcc)
                                        throw new TdCommandResponseException("Check sum error");
                        }

                        // Fields are set only after every check passes; the id and command number
                        // must be decimal digits or Parse throws.
                        this.CommandNumber = (CommandId)UInt16.Parse(commandNumberString);
                        this.Id = Int32.Parse(idString);
                        this.DataBytes = dataBytes;

                        return;
                }
        }
}
