/*
 * Turns a command id, command number and ASCII data into the text frame written to the serial
 * port. The constructors fill the base class fields, and RequestString rebuilds the frame from
 * them on each read, checking the id and command number ranges and appending the byte-sum checksum
 * when Bcc is set.
 */
using System;
using System.Text;

namespace PELBEVAN.TD
{
        public class TdCommandRequest : TdCommandData
        {

                private const int MinId = 0x01;
                private const int MaxId = 99;

                private const UInt16 MinCommandNumber = 0;
                private const UInt16 MaxCommandNumber = 9999;

                public TdCommandRequest(int id, CommandId commandNumber, string data, bool bcc)
                {
                        this.Id = id;
                        this.CommandNumber = commandNumber;
                        this.DataString = data;
                        this.Bcc = bcc;
                }

                /// <summary>
                /// Ordinary commands use id 1 with a checksum; the four-argument form lets a caller
                /// drop the checksum.
                /// </summary>
                public TdCommandRequest(CommandId commandNumber, string data)
                    : this(1, commandNumber, data, bcc: true)
                {

                }

                public string RequestString
                {
                        // Reading DataString drops trailing NUL characters, so data ending in NULs
                        // is sent without them.
                        get { return GetString(this.Id, this.CommandNumber, this.DataString); }
                }

                /// <summary>
                /// Frame is "#", a two-digit id, a four-digit command number, the data, then the
                /// optional checksum. Id 1, command 12, data "A" gives "#010012A" plus two hex
                /// digits.
                /// </summary>
                protected string GetString(int id, CommandId commandNumber, string data)
                {
                        // Ids 1 to 99 fit the two-digit field; 0 or 100 throws.
                        if (id < MinId || MaxId < id)
                        {
                                throw new ArgumentOutOfRangeException("Id");

                        }
                        if (commandNumber < 0 || MaxCommandNumber < (UInt16)commandNumber)
                        {
                                throw new ArgumentOutOfRangeException("CommandNumber");
                        }


                        StringBuilder builder = new StringBuilder();
                        builder.Append(id.ToString("D2"));
                        builder.Append(((UInt16)commandNumber).ToString("D4"));
                        if (data != null)
                                builder.Append(data);

                        if (Bcc)
                        {
                                var commandText = builder.ToString();
                                // The sum covers id, command number and data, not the leading "#".
                                var sum = Sum(Encoding.ASCII.GetBytes(commandText));
                                // X2 writes the sum as two uppercase hex digits, so 0x0A becomes
                                // "0A".
                                builder.Append(sum.ToString("X2"));
                        }

                        return "#" + builder.ToString();
                }
        }
}
