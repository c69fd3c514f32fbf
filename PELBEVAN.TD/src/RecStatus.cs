/*
 * Holds the ten-column record header at the start of indicator rows: count, device number, date
 * and time text, channel, work number, unit, hold status and two levels. Parse reads these columns
 * from a pre-split row at any offset, and ToCsvString writes them back in the same order. The
 * DateTime property turns the stored date and time text into a DateTime on demand. Date and Time
 * keep their original strings, so a row written back reproduces them unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PELBEVAN.TD
{
    public class RecStatus
    {
        /// <summary>
        /// All setters are private, so only Parse fills an instance.
        /// </summary>
        public int Id { get; private set; }
        public int Device { get; private set; }
        public string Date { get; private set; }
        public string Time { get; private set; }
        public byte Channel { get; private set; }
        public byte Work { get; private set; }
        public string Unit { get; private set; }
        public HoldStatus HoldStatus { get; private set; }
        public decimal LevelHi { get; private set; }
        public decimal LevelLow { get; private set; }

        /// <summary>
        /// Number of columns Parse consumes; callers advance their index by this.
        /// </summary>
        public const int ColumnsCount = 10;

        static readonly char[] Separator = { ',' };


        /// <summary>
        /// Parses Date as year/month/day and Time as hour:minute:second; any malformed or missing
        /// part yields default(DateTime) instead of throwing.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                try
                {
                    // A null Date or Time throws NullReferenceException here; the catch below
                    // handles it.
                    var dateParts = this.Date.Split('/');
                    var timeParts = this.Time.Split(':');

                    // Parsed with the current culture, unlike the invariant decimals in Parse.
                    var y = int.Parse(dateParts[0]);
                    var m = int.Parse(dateParts[1]);
                    var d = int.Parse(dateParts[2]);

                    var h = int.Parse(timeParts[0]);
                    var mm = int.Parse(timeParts[1]);
                    var s = int.Parse(timeParts[2]);
                    var ms = 0;

                    var cal = new GregorianCalendar();
                    var kind = DateTimeKind.Unspecified;

                    // Out-of-range parts such as month 13 make this constructor throw
                    // ArgumentOutOfRangeException, which also ends in the default value.
                    return new DateTime(y, m, d, h, mm, s, ms, cal, kind);
                }
                catch (Exception)
                {
                    // The result equals DateTime.MinValue.
                    return default(DateTime);
                }
            }
        }


        public static RecStatus Parse(string[] columns, int skipCount = 0)
        {
            var status = new RecStatus();

            var index = skipCount;
            // Id, Device, Channel and Work parse with the current culture, unlike the two
            // invariant decimals. Channel and Work throw OverflowException above 255.
            status.Id = int.Parse(columns[index++]);
            status.Device = int.Parse(columns[index++]);
            // Date and Time are stored unparsed; a bad value only shows up later, when the
            // DateTime property returns the default value.
            status.Date = columns[index++];
            status.Time = columns[index++];
            status.Channel = byte.Parse(columns[index++]);
            status.Work = byte.Parse(columns[index++]);
            status.Unit = columns[index++];
            // Takes a case-sensitive name or a number; an unknown name throws ArgumentException.
            status.HoldStatus = (HoldStatus)Enum.Parse(typeof(HoldStatus), columns[index++]);
            // The file stores LevelLow before LevelHi, the reverse of the property declarations;
            // ToCsvString keeps the same order.
            status.LevelLow = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            status.LevelHi = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);

            return status;
        }


        public override string ToString()
        {
            var sb = new StringBuilder();

            // The labels differ from the property names: Id is shown as Count and Device as Id.
            sb.Append("Count=");
            sb.Append(this.Id);
            sb.Append(",Id=");
            sb.Append(this.Device);
            sb.Append(",Date=");
            sb.Append(this.Date);
            sb.Append(",Time=");
            sb.Append(this.Time);
            sb.Append(",Channel=");
            sb.Append(this.Channel);
            sb.Append(",Work=");
            sb.Append(this.Work);
            sb.Append(",Unit=");
            sb.Append(this.Unit);
            sb.Append(",HoldStatus=");
            sb.Append(this.HoldStatus);
            sb.Append(",LevelLow=");
            // The levels are formatted with the current culture here, unlike ToCsvString.
            sb.Append(this.LevelLow);
            sb.Append(",LevelHi=");
            sb.Append(this.LevelHi);

            return sb.ToString();
        }

        public string ToCsvString()
        {
            var sb = new StringBuilder();

            // Integers and text are written as stored, so Date and Time come back exactly as they
            // were read.
            sb.Append(this.Id);
            sb.Append(",");
            sb.Append(this.Device);
            sb.Append(",");
            sb.Append(this.Date);
            sb.Append(",");
            sb.Append(this.Time);
            sb.Append(",");
            sb.Append(this.Channel);
            sb.Append(",");
            sb.Append(this.Work);
            sb.Append(",");
            sb.Append(this.Unit);
            sb.Append(",");
            sb.Append(this.HoldStatus);
            sb.Append(",");
            // LevelLow goes before LevelHi, matching the order Parse reads.
            sb.Append(this.LevelLow.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            sb.Append(this.LevelHi.ToString(NumberFormatInfo.InvariantInfo));

            return sb.ToString();
        }
    }
}
