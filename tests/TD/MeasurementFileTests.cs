/*
 * Builds sample device measurement files as text and checks that indicator value lists and graph
 * data parse, survive a save and reparse, keep their numbers under a comma-decimal culture, keep
 * comments that hold commas and line breaks, and throw InvalidDataException when a required
 * section is renamed. A second test class writes files named after the dummy device into a
 * temporary folder, makes it the current directory and loads them through TdDataPicker. The
 * current directory is process-wide, which is why that class sits in a collection with
 * parallelization disabled.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PELBEVAN.TD;
using Xunit;

namespace Tests.TD
{
    /// <summary>Measurement files as the device writes them (layouts from the 008 parsers).</summary>
    internal static class TdFiles
    {
        /// <summary>
        /// First ten fields of a record (Id through Hi), shared by both file kinds. A value row
        /// appends six more fields, and the graph information line appends its trigger and scale
        /// fields.
        /// </summary>
        public const string Status = "3,1,2024/01/02,10:20:30,1,2,kN,Peak,-1.5,2.5";

        /// <summary>
        /// The first row ends at Value, so its Comment parses as null. The second row has one field
        /// past Value, and that field becomes its comment "second".
        /// </summary>
        public const string IndicatorValues =
            "[Comment]\nlot A\n\n[Data]\nId,Device,Date,Time,Ch,Work,Unit,Hold,Low,Hi,Mode,Stable,Over,NearZero,Comp,Value\n" +
            Status + ",Key,True,No,False,OK,1.234\n" +
            "4,1,2024/01/02,10:21:00,1,2,kN,Sample,-1.5,2.5,Auto,False,Span,True,NG,-0.5,second\n\n";

        /// <summary>
        /// The comment and the first row's peak are parameters so that files can be told apart. The
        /// reload test reads the numbers after ON,Down back as trigger level 0.5, graph min -10,
        /// graph time 0.01 and cursor 3.
        /// </summary>
        public static string Graph(string comment, string peak) =>
            "[Information]\nInfoHeader\n" + Status + ",ON,Down,0.5,-10,10,0.01,3\n\n" +
            "[Comment]\n" + comment + "\n\n[Data]\nPeak,Bottom\n" + peak + ",-0.5\n2.25,-1\n";

        /// <summary>
        /// UTF-8 bytes in a new stream positioned at 0, ready for the parser constructors.
        /// </summary>
        public static MemoryStream Stream(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));
    }

    public class MeasurementFileTests
    {
        [Fact]
        public void IndicatorValueList_SaveThenParse_KeepsRows()
        {
            // The name passed with a folder part comes back as FileName "list.csv", so only the
            // last path segment is kept.
            var list = new IndicatorValueList(TdFiles.Stream(TdFiles.IndicatorValues), @"x/list.csv");
            Assert.Equal("lot A", list.Comment);
            Assert.Equal("list.csv", list.FileName);
            Assert.Equal(2, list.Rows.Length);
            var row = list.Rows[1];
            Assert.Equal((4, RecMode.Auto, Over.Span, CompSts.NG, -0.5m, "second"),
                (row.RecStatus.Id, row.RecMode, row.Over, row.CompSts, row.IndicateVal, row.Comment));
            Assert.Equal((-1.5m, 2.5m, HoldStatus.Sample), (row.RecStatus.LevelLow, row.RecStatus.LevelHi, row.RecStatus.HoldStatus));
            Assert.Null(list.Rows[0].Comment);

            // Round trip through a real file. Rows are compared by their CSV strings, so every
            // field must survive. The reparsed header has a Comment column after Value.
            var path = Path.GetTempFileName();
            try
            {
                list.Save(path);
                IndicatorValueList again;
                using (var fs = File.OpenRead(path)) again = new IndicatorValueList(fs, path);
                Assert.Equal("lot A", again.Comment);
                Assert.EndsWith(",Value,Comment", again.ColumnHeaders);
                Assert.Equal(list.Rows.Select(r => r.ToCsvString()), again.Rows.Select(r => r.ToCsvString()));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void GraphData_SaveThenParse_KeepsRows()
        {
            // Rows are checked as (Peak, Bottom) pairs, and the information line is checked
            // through its parsed parameters.
            var graph = new GraphData(TdFiles.Stream(TdFiles.Graph("g1", "1.5")), "g.csv");
            Assert.Equal("g1", graph.Comment);
            Assert.Equal((TriggerMode.ON, TriggerSlope.Down, 0.01m, 3),
                (graph.Info.Parameters.TriggerMode, graph.Info.Parameters.TriggerSlope, graph.Info.Parameters.GraphTime, graph.Info.Parameters.GraphCursor));
            Assert.Equal(new[] { (1.5m, -0.5m), (2.25m, -1m) }, graph.DataRows.Select(r => (r.Peak, r.Bottom)));

            var path = Path.GetTempFileName();
            try
            {
                graph.Save(path);
                GraphData again;
                using (var fs = File.OpenRead(path)) again = new GraphData(fs, path);
                Assert.Equal(graph.Comment, again.Comment);
                // Comparing the whole information line as CSV catches any field that the round
                // trip changes, not just the four asserted above.
                Assert.Equal(graph.Info.ToCsvString(), again.Info.ToCsvString());
                Assert.Equal(graph.DataRows.Select(r => r.ToCsvString()), again.DataRows.Select(r => r.ToCsvString()));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void SaveUnderCommaDecimalCulture_ReloadsTheSameNumbers()
        {
            // CurrentCulture is set on this thread and restored in finally. Under de-DE,
            // decimal.ToString writes 1.234 as 1,234, which would split a CSV field. Reloading the
            // same values shows that saving does not follow the current culture.
            var previous = CultureInfo.CurrentCulture;
            var path = Path.GetTempFileName();
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                new IndicatorValueList(TdFiles.Stream(TdFiles.IndicatorValues), "list.csv").Save(path);
                IndicatorValueList list;
                using (var fs = File.OpenRead(path)) list = new IndicatorValueList(fs, path);
                var row = list.Rows[0];
                Assert.Equal((-1.5m, 2.5m, RecMode.Key, 1.234m), (row.RecStatus.LevelLow, row.RecStatus.LevelHi, row.RecMode, row.IndicateVal));

                new GraphData(TdFiles.Stream(TdFiles.Graph("g1", "1.5")), "g.csv").Save(path);
                GraphData graph;
                using (var fs = File.OpenRead(path)) graph = new GraphData(fs, path);
                Assert.Equal((0.5m, -10m, 0.01m, 3), (graph.Info.Parameters.TriggerLevel, graph.Info.Parameters.GraphMin, graph.Info.Parameters.GraphTime, graph.Info.Parameters.GraphCursor));
                Assert.Equal(new[] { (1.5m, -0.5m), (2.25m, -1m) }, graph.DataRows.Select(r => (r.Peak, r.Bottom)));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
                File.Delete(path);
            }
        }

        [Fact]
        public void CommentsWithCommasAndSeveralLines_ReloadWhole()
        {
            // Holds a blank middle line and a comma. Both must come back unchanged after save and
            // reparse, for the list header comment and for the graph comment.
            var lines = "first line" + Environment.NewLine + Environment.NewLine + "third, last line";
            // Puts a comma inside the trailing field of the second row. The parser keeps
            // everything after Value as one comment.
            var list = new IndicatorValueList(TdFiles.Stream(TdFiles.IndicatorValues.Replace(",second", ",second, with comma")), "list.csv");
            Assert.Equal("second, with comma", list.Rows[1].Comment);
            list.Comment = lines;
            var graph = new GraphData(TdFiles.Stream(TdFiles.Graph("g1", "1.5")), "g.csv") { Comment = lines };

            var path = Path.GetTempFileName();
            try
            {
                list.Save(path);
                using (var fs = File.OpenRead(path)) list = new IndicatorValueList(fs, path);
                Assert.Equal((lines, "second, with comma"), (list.Comment, list.Rows[1].Comment));
                graph.Save(path);
                using (var fs = File.OpenRead(path)) graph = new GraphData(fs, path);
                Assert.Equal(lines, graph.Comment);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void FileWithoutRequiredSection_IsRefused()
        {
            // The section's lines stay in place but sit under a header the parsers do not
            // recognise, so both constructors must throw.
            var noData = TdFiles.IndicatorValues.Replace("[Data]", "[Other]");
            Assert.Throws<InvalidDataException>(() => new IndicatorValueList(TdFiles.Stream(noData), "a.csv"));
            var noInformation = TdFiles.Graph("c", "1").Replace("[Information]", "[Other]");
            Assert.Throws<InvalidDataException>(() => new GraphData(TdFiles.Stream(noInformation), "b.csv"));
        }
    }

    /// <summary>Changes the working folder, so it runs alone.</summary>
    [CollectionDefinition(nameof(WorkingFolder), DisableParallelization = true)]
    public class WorkingFolder { }

    [Collection(nameof(WorkingFolder))]
    public class TdDataPickerTests
    {
        [Fact]
        public void Load_ThroughDummyDevice_ReadsTheWorkingFolderFiles()
        {
            var device = DummyTdDevice.EnumerateDevices().Single();
            // A unique folder per run, so leftovers from other runs cannot be picked up.
            var folder = Path.Combine(Path.GetTempPath(), "td-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var previous = Environment.CurrentDirectory;
            try
            {
                var prefix = Path.Combine(folder, device.ShortName + "_" + device.UnitId);
                File.WriteAllText(prefix + "_IndicatorValue.csv", TdFiles.IndicatorValues);
                File.WriteAllText(prefix + "_Graph-00001.csv", TdFiles.Graph("first", "1.5"));
                File.WriteAllText(prefix + "_Graph-00003.csv", TdFiles.Graph("third", "7"));
                // Set last, after every file exists, because the picker reads from the current
                // directory during Load.
                Environment.CurrentDirectory = folder;

                var picker = new TdDataPicker(device);
                picker.Load(new Progress<double>());

                Assert.Equal(2, picker.IndicatorValues.Rows.Length);
                Assert.Equal(1.234m, picker.IndicatorValues.Rows[0].IndicateVal);
                Assert.Equal("lot A", picker.IndicatorValues.Comment);
                Assert.Equal(new[] { "first", "third" }, picker.GraphDatas.Select(g => g.Comment));
                Assert.Equal("FG-500_1234_Graph-00003.csv", picker.GraphDatas[1].FileName);
                Assert.Equal(7m, picker.GraphDatas[1].DataRows[0].Peak);
                // GraphInfoList holds one row per graph file loaded, here two.
                Assert.Equal(2, picker.GraphInfoList.Rows.Length);
                // Load leaves the device's read timeout at 5000.
                Assert.Equal(5000, device.ReadTimeout);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                // An IOException while deleting is ignored, so a lingering file handle cannot fail
                // a test whose assertions already passed.
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
