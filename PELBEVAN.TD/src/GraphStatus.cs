/*
 * Holds one graph's peak and bottom pair and its trigger and scale settings. Each is read from a
 * CSV row that the caller has already split into columns. ToCsvString writes the fields back in
 * the order Parse reads them, with decimals in invariant format, so a written row lines up with
 * the columns Parse expects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PELBEVAN.TD
{
    /// <summary>
    /// Two decimals from one CSV row. ToString is for display only, while ToCsvString produces the
    /// text that Parse reads back.
    /// </summary>
    public class GraphValue
    {
        public decimal Peak;
        public decimal Bottom;

        /// <summary>
        /// Always reads columns 0 and 1; skipCount has no effect here.
        /// </summary>
        public static GraphValue Parse(string[] columns, int skipCount = 0)
        {
            var value = new GraphValue();

            var index = 0;
            // Each index++ moves on one column, so Peak comes from column 0 and Bottom from column
            // 1. Fewer than two columns throws IndexOutOfRangeException, and non-numeric text
            // throws FormatException.
            value.Peak = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            value.Bottom = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);

            return value;
        }

        public override string ToString()
        {
            // Formats with the current culture, so under a comma decimal separator 1.5 shows as
            // 1,5; this text is not meant to be parsed.
            return string.Format("Peak={0}, Bottom={1}", Peak, Bottom);
        }

        public string ToCsvString()
        {
            // Invariant format keeps the decimal point a dot, e.g. Peak 1.5 and Bottom -0.25 give
            // "1.5,-0.25", which Parse splits back into the same two values.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0},{1}", Peak, Bottom);
        }
    }

    /// <summary>
    /// Trigger and axis settings of one graph, one field per CSV column in the order Parse reads
    /// them.
    /// </summary>
    public class GraphStatus
    {
        public TriggerMode TriggerMode;
        public TriggerSlope TriggerSlope;
        public decimal TriggerLevel;
        public decimal GraphMin;
        public decimal GraphMax;
        public decimal GraphTime;
        public int GraphCursor;
        /// <summary>
        /// Number of CSV columns Parse consumes; GraphInfo uses it to advance the column index.
        /// </summary>
        public const int ColumnsCount = 7;


        static readonly char[] Separator = { ',' };


        /// <summary>
        /// Reads seven columns starting at skipCount; enum names are case-sensitive and numbers use
        /// invariant format.
        /// </summary>
        public static GraphStatus Parse(string[] columns, int skipCount = 0)
        {
            var status = new GraphStatus();

            var index = skipCount;
            // An unknown enum name throws ArgumentException. Since index advances once per column,
            // columns[skipCount] through columns[skipCount + 6] are consumed.
            status.TriggerMode = (TriggerMode)Enum.Parse(typeof(TriggerMode), columns[index++]);
            status.TriggerSlope = (TriggerSlope)Enum.Parse(typeof(TriggerSlope), columns[index++]);
            status.TriggerLevel = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            status.GraphMin = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            status.GraphMax = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            status.GraphTime = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            // GraphCursor is an int, so text with a decimal point such as "3.0" throws
            // FormatException.
            status.GraphCursor = int.Parse(columns[index++], NumberFormatInfo.InvariantInfo);

            return status;
        }


        public string ToCsvString()
        {
            var sb = new StringBuilder();

            // Enums are written by name, the form Enum.Parse reads. There is no trailing
            // separator, so the line holds exactly ColumnsCount fields.
            sb.Append(this.TriggerMode);
            sb.Append(",");
            sb.Append(this.TriggerSlope);
            sb.Append(",");
            sb.Append(this.TriggerLevel.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            sb.Append(this.GraphMin.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            sb.Append(this.GraphMax.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            sb.Append(this.GraphTime.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            // Appended with no explicit format provider, unlike the decimals above.
            sb.Append(this.GraphCursor);

            return sb.ToString();
        }

    }
}
