/*
 * Holds one indicator reading: a ten-column RecStatus block, then mode, stability, over-range,
 * near-zero, comparison status and indicated value, and an optional trailing comment. Parse fills
 * it from a row already split on commas, and ToCsvString writes the fields back in the same order.
 * RecStatus.ColumnsCount fixes where the indicator fields begin, so any change to RecStatus's
 * column count moves every later column.
 */
using System;
using System.Globalization;
using System.Text;

namespace PELBEVAN.TD
{
    public class IndicatorValue
    {
        public RecStatus RecStatus;
        public RecMode RecMode;
        public bool Stable;
        public Over Over;
        public bool NearZero;
        public CompSts CompSts;
        public decimal IndicateVal;
        public string Comment;

        static readonly char[] Separator = { ',' };

        public static IndicatorValue Parse(string[] columns, int skipCount = 0)
        {
            var iv = new IndicatorValue();

            // Always starts at column 0; skipCount is ignored. The ten RecStatus columns come
            // first, then six fixed fields.
            var index = 0;
            iv.RecStatus = RecStatus.Parse(columns, index);
            index += RecStatus.ColumnsCount;
            iv.RecMode = (RecMode)Enum.Parse(typeof(RecMode), columns[index++]);
            // bool.Parse accepts "True" or "False" in any letter case, which covers what
            // ToCsvString writes; any other text throws FormatException.
            iv.Stable = bool.Parse(columns[index++]);
            iv.Over = (Over)Enum.Parse(typeof(Over), columns[index++]);
            iv.NearZero = bool.Parse(columns[index++]);
            iv.CompSts = (CompSts)Enum.Parse(typeof(CompSts), columns[index++]);
            // With the ten RecStatus columns and five fields before it, the value sits at column
            // 15, so a valid row needs at least 16 columns.
            iv.IndicateVal = decimal.Parse(columns[index++], NumberFormatInfo.InvariantInfo);
            // The comment column is optional; when absent Comment stays null, which ToCsvString
            // writes as an empty field. It is the last column, so a comment that contains commas
            // is joined back from the columns it was split into.
            if (index < columns.Length)
            {
                // E.g. an 18-column row whose last two columns are "note a" and " b" gives Comment
                // "note a, b".
                iv.Comment = string.Join(",", columns, index, columns.Length - index);
            }

            return iv;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(this.RecStatus.ToString());
            sb.Append(",RecMode=");
            sb.Append(this.RecMode);
            sb.Append(",Stable=");
            sb.Append(this.Stable);
            sb.Append(",Over=");
            sb.Append(this.Over);
            sb.Append(",NearZero=");
            sb.Append(this.NearZero);
            sb.Append(",CompSts=");
            sb.Append(this.CompSts);
            sb.Append(",IndicateVal=");
            // Current-culture formatting here, unlike the invariant format in ToCsvString.
            sb.Append(this.IndicateVal);
            sb.Append(",Comment=");
            sb.Append(this.Comment);

            return sb.ToString();
        }

        public string ToCsvString()
        {
            var sb = new StringBuilder();

            // The ten RecStatus columns come first so the positions match what Parse reads.
            sb.Append(this.RecStatus.ToCsvString());
            sb.Append(",");
            sb.Append(this.RecMode);
            sb.Append(",");
            sb.Append(this.Stable);
            sb.Append(",");
            sb.Append(this.Over);
            sb.Append(",");
            sb.Append(this.NearZero);
            sb.Append(",");
            sb.Append(this.CompSts);
            sb.Append(",");
            sb.Append(this.IndicateVal.ToString(NumberFormatInfo.InvariantInfo));
            sb.Append(",");
            // A comment containing commas is written as is; Parse rejoins it because it is the
            // final field.
            sb.Append(this.Comment);

            return sb.ToString();
        }
    }
}
