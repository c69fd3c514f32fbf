/*
 * Parses a graph-list CSV stream into an array of GraphInfo rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PELBEVAN.TD
{
    public class GraphInfoList
    {
        public GraphInfoList(Stream stream)
            : this(ParseItems(stream))
        {

        }

        public GraphInfoList(GraphInfo[] rows)
        {
            this.Rows = rows;
        }

        public GraphInfo[] Rows
        {
            get;
            private set;
        }

        static readonly char[] Separator = { ',' };

        /// <summary>
        /// The first line is skipped as a header; rows are read until the end or the first empty
        /// line, so rows after a blank line are not parsed. The reader leaves the stream open, so
        /// the caller still owns it, and decodes as UTF-8 without byte-order-mark detection.
        /// </summary>
        protected static GraphInfo[] ParseItems(Stream stream)
        {
            var rows = new List<GraphInfo>();

            using (var sr = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                sr.ReadLine();
                while (true)
                {
                    var line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }

                    var values = line.Split(Separator);

                    rows.Add(GraphInfo.Parse(values));
                }
            }

            return rows.ToArray();
        }

        public static Encoding SaveEncoding { get; set; } = Encoding.UTF8;

        public static Encoding LoadEncoding { get; } = Encoding.UTF8;
    }
}
