/*
 * Holds one graph-list row: RecStatus columns first, GraphStatus columns right after them. Parse
 * reads the two parts in that order from column offsets 0 and RecStatus.ColumnsCount, and
 * ToCsvString writes them back joined by one comma.
 */
using System;
using System.Linq;

namespace PELBEVAN.TD
{
    public class GraphInfo
    {
        public RecStatus Status
        {
            get;
            private set;
        }

        public GraphStatus Parameters
        {
            get;
            private set;
        }

        /// <summary>
        /// Splits on every comma, with no handling of quoted fields.
        /// </summary>
        public static GraphInfo Parse(string columnsString)
        {
            return Parse(columnsString.Split(','));
        }

        public static GraphInfo Parse(string[] columns, int skipCount = 0)
        {
            var record = new GraphInfo();

            var index = 0;
            record.Status = RecStatus.Parse(columns, index);
            index += RecStatus.ColumnsCount;

            record.Parameters = GraphStatus.Parse(columns, index);
            index += GraphStatus.ColumnsCount;

            return record;
        }

        public string ToCsvString()
        {
            return string.Concat(
                Status.ToCsvString(),
                ",",
                Parameters.ToCsvString());
        }
    }
}
