/*
 * Two classes load a sectioned text file of comma-separated lines from a seekable stream and write
 * it back in the same layout. Each parse method rewinds the stream, wraps it in a StreamReader
 * that leaves the stream open, and scans line by line for its own section marker, so the
 * constructors can call the parse methods one after another on a single stream. GraphData reads
 * the [Information], [Comment] and [Data] sections, while IndicatorValueList reads only [Comment]
 * and [Data]. Changing Comment raises PropertyChanged, and Save writes the sections in the order
 * the parsers look for.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace PELBEVAN.TD
{
    // 測定結果のファイルから内容を読み取ってオブジェクトとして扱うためのクラス
    public class GraphData : IDataFile, INotifyPropertyChanged
    {
        private string comment;

        // ファイルに書き出すときに使用する文字エンコーディング
        public static Encoding SaveEncoding { get; set; } = Encoding.UTF8;

        // ファイルから読み込むときに使用する文字エンコーディング
        public static Encoding LoadEncoding { get; } = Encoding.UTF8;

        public event PropertyChangedEventHandler PropertyChanged;

        // csvファイルからパースして生成するコンストラクタ
        public GraphData(Stream stream, string fileName)
        {
            // Only the name part of the path is kept, so FileName never carries a directory.
            this.FileName = Path.GetFileName(fileName);
            string headers;
            // This is the one section GraphData requires: ParseInformation throws
            // InvalidDataException when no [Information] line exists, whereas a missing comment
            // gives null and missing data gives an empty array.
            this.Info = ParseInformation(stream, out headers);
            this.InfoColumnHeaders = headers;
            this.Comment = ParseComment(stream);
            this.DataRows = ParseItems(stream, out headers);
            this.DataColumnHeaders = headers;
        }

        public string InfoColumnHeaders { get; private set; }

        public GraphInfo Info { get; private set; }

        public string DataColumnHeaders { get; private set; }

        public GraphValue[] DataRows { get; private set; }

        /// <summary>
        /// The string == comparison is by value, so assigning an equal string raises no
        /// PropertyChanged event.
        /// </summary>
        public string Comment {
            get { return comment; }
            set {
                if (this.comment == value) return;
                this.comment = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Comment)));
            }
        }

        public string FileName { get; set; }

        protected static GraphInfo ParseInformation(Stream stream, out string informationHeader)
        {
            // Each parse starts from the beginning on its own, which requires a seekable stream;
            // the final true given to StreamReader keeps the stream open for the next parse after
            // this reader is disposed.
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line == null) throw new InvalidDataException();
                } while (line != "[Information]");
                // The line right after the marker is kept as the header text, and the single line
                // after that is the only information row parsed.
                informationHeader = reader.ReadLine();
                return GraphInfo.Parse(reader.ReadLine());
            }
        }

        protected string ParseComment(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line == null) return null;
                } while (line != "[Comment]");
                // The comment runs up to the next section, less the blank line that Save writes before
                // it, so a comment of several lines reloads whole.
                var lines = new List<string>();
                // Example: Save writes "a", "b", a blank line, then [Data]; lines becomes
                // ["a","b",""], the trailing empty entry is dropped, and the join gives "a" and
                // "b" on two lines.
                while ((line = reader.ReadLine()) != null && line != "[Data]" && line != "[Information]")
                {
                    lines.Add(line);
                }
                // With a single line that is empty, the count test keeps it, so an empty comment
                // reloads as an empty string rather than vanishing.
                if (1 < lines.Count && lines[lines.Count - 1].Length == 0)
                {
                    lines.RemoveAt(lines.Count - 1);
                }
                return string.Join(Environment.NewLine, lines);
            }
        }

        /// <summary>
        /// Lines are split at every comma, with no quoting rules.
        /// </summary>
        private static readonly char[] Separator = new char[] { ',' };

        protected static GraphValue[] ParseItems(Stream stream, out string columnHeaders)
        {
            var rows = new List<GraphValue>();
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line == null) {
                        columnHeaders = string.Empty;
                        // A file without a [Data] section yields empty headers and no rows instead
                        // of an error.
                        return new GraphValue[0];
                    }
                } while (line != "[Data]");
                columnHeaders = reader.ReadLine();
                for (;;)
                {
                    line = reader.ReadLine();
                    // Rows end at the first blank line or at end of stream, so any lines after a
                    // blank line are not read.
                    if (string.IsNullOrEmpty(line)) break;
                    var columns = line.Split(Separator);
                    rows.Add(GraphValue.Parse(columns, 0));
                }
            }
            return rows.ToArray();
        }

        public void Save(string filePath)
        {
            // FileMode.Create replaces any existing file; the writer is disposed before the
            // stream, which flushes buffered text into it first.
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 1024, FileOptions.SequentialScan))
            using (var writer = new StreamWriter(stream, SaveEncoding, 1024, true))
            {
                writer.WriteLine("[Information]");
                writer.WriteLine(this.InfoColumnHeaders);
                writer.WriteLine(this.Info.ToCsvString());
                writer.WriteLine(); // 空行
                writer.WriteLine("[Comment]");
                // A null comment is written as a bare line ending, which reloads as an empty
                // comment.
                writer.WriteLine(this.Comment);
                writer.WriteLine(); // 空行
                // The blank line just above is the one ParseComment strips from the end of the
                // comment.
                writer.WriteLine("[Data]");
                writer.WriteLine(this.DataColumnHeaders);
                foreach (var r in this.DataRows)
                {
                    writer.WriteLine(r.ToCsvString());
                }
            }
        }
    }

    // インジケータヘッダーファイルから内容を読み取ってオブジェクトとして扱うためのクラス
    public class IndicatorValueList : IDataFile, INotifyPropertyChanged
    {
        private string comment;

        // ファイルに書き出すときに使用する文字エンコーディング
        public static Encoding SaveEncoding { get; set; } = Encoding.UTF8;

        // ファイルから読み込むときに使用する文字エンコーディング
        public static Encoding LoadEncoding { get; } = Encoding.UTF8;

        public event PropertyChangedEventHandler PropertyChanged;

        // csvファイルからパースして生成するコンストラクタ
        public IndicatorValueList(Stream stream, string fileName)
        {
            // There is no information section here, and ParseItems throws InvalidDataException
            // when [Data] is missing, unlike the GraphData version.
            this.Comment = ParseComment(stream);
            string headers;
            this.Rows = ParseItems(stream, out headers);
            this.ColumnHeaders = headers;
            this.FileName = Path.GetFileName(fileName);
        }

        public string ColumnHeaders { get; private set; }

        public IndicatorValue[] Rows { get; private set; }

        public string Comment {
            get { return comment; }
            set {
                if (this.comment == value) return;
                this.comment = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Comment)));
            }
        }

        public string FileName { get; set; }

        protected static string ParseComment(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line == null) return null;
                } while (line != "[Comment]");
                // The comment runs up to [Data], less the blank line that Save writes before it, so
                // a comment of several lines reloads whole.
                var lines = new List<string>();
                // Only [Data] ends the comment here, since this file layout has no [Information]
                // section.
                while ((line = reader.ReadLine()) != null && line != "[Data]")
                {
                    lines.Add(line);
                }
                if (1 < lines.Count && lines[lines.Count - 1].Length == 0)
                {
                    lines.RemoveAt(lines.Count - 1);
                }
                return string.Join(Environment.NewLine, lines);
            }
        }

        private static readonly char[] Separator = new char[] { ',' };

        protected static IndicatorValue[] ParseItems(Stream stream, out string rowHeaders)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var rows = new List<IndicatorValue>();
            using (var reader = new StreamReader(stream, LoadEncoding, false, 1024, true))
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    // A file with no [Data] marker cannot be loaded.
                    if (line == null) throw new InvalidDataException();
                } while (line != "[Data]");
                rowHeaders = reader.ReadLine();
                for (;;)
                {
                    line = reader.ReadLine();
                    // As in GraphData, the first blank line ends the rows.
                    if (string.IsNullOrEmpty(line)) break;
                    var columns = line.Split(Separator);
                    rows.Add(IndicatorValue.Parse(columns, 0));
                }
            }
            return rows.ToArray();
        }

        public void Save(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 1024, FileOptions.SequentialScan))
            using (var writer = new StreamWriter(stream, SaveEncoding, 1024, true))
            {
                writer.WriteLine("[Comment]");
                // When the comment is null or empty, only the blank line follows the marker; on
                // reload that gives the single entry [""], which the count test keeps, so the
                // comment comes back as an empty string.
                if (!string.IsNullOrEmpty(this.Comment))
                {
                    writer.WriteLine(this.Comment);
                }
                writer.WriteLine(); // 空行
                writer.WriteLine("[Data]");
                // The saved header always ends with a Comment column: "Time,Value" is written as
                // "Time,Value,Comment", while a header already ending in ",Comment" is written
                // unchanged.
                if (ColumnHeaders.EndsWith(",Comment"))
                {
                    writer.WriteLine(ColumnHeaders);
                }
                else {
                    writer.Write(ColumnHeaders);
                    writer.WriteLine(",Comment"); // csv
                }
                foreach (var r in this.Rows)
                {
                    writer.WriteLine(r.ToCsvString());
                }
            }
        }
    }
}
