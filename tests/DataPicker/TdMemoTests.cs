/*
 * Exercises the TdDataPicker data model through files written to a temporary folder. Helpers build
 * an indicator list file, made of a comment section and a data table, and graph files. Each test
 * loads them into a TdMemo, changes filters, ticks or comments, then checks the rows, statistics,
 * file entries and saved output. xUnit creates a new instance for each test, so each test gets its
 * own folder from the constructor and loses it in Dispose. The extern alias makes the DataPicker
 * assembly's types reachable under the DataPicker:: prefix.
 */
extern alias DataPicker;

using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using PELBEVAN.TD;
using DataPicker::TdDataPicker;
using GraphInfo = DataPicker::TdDataPicker.GraphInfo;
using Xunit;

namespace Tests.DataPicker
{
    /// <summary>
    /// The TdDataPicker model (TdMemo and its rows) driven the way MainWindow and its views drive it:
    /// offline loads from files, the device path through the TdMemo constructor, filters, sorting and saving.
    /// </summary>
    public class TdMemoTests : IDisposable
    {
        /// <summary>
        /// A Guid in the name keeps each instance's folder apart from every other's.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "TdMemoTests_" + Guid.NewGuid().ToString("N"));

        public TdMemoTests() => Directory.CreateDirectory(this.dir);

        /// <summary>
        /// The recursive delete removes the fixtures together with any files the tests saved into
        /// subfolders.
        /// </summary>
        public void Dispose() => Directory.Delete(this.dir, true);

        /// <summary>
        /// Fixture rows follow this column order, and a saved list must repeat this line unchanged.
        /// </summary>
        private const string ListHeader = "Id,Device,Date,Time,Channel,Work,Unit,HoldStatus,LevelLow,LevelHi,RecMode,Stable,Over,NearZero,CompSts,IndicateVal,Comment";

        /// <summary>One indicator row: sensor (Channel), setting (Work), limits 1.0 to 3.0.</summary>
        private static string Row(int id, int sensor, int work, string value, string over = "No", string comp = "OK") =>
            $"{id},1234,2021/02/03,04:05:{id:D2},{sensor},{work},mm,Off,1.0,3.0,Key,True,{over},False,{comp},{value},c{id}";

        /// <summary>Values 2.0, 2.5, 3.5 (NG+), 0.5 (NG-) and an over-range 9.9.</summary>
        private static readonly string[] Rows = {
            Row(1, 1, 1, "2.0"), Row(2, 1, 2, "2.5"), Row(3, 2, 1, "3.5", comp: "NG"),
            Row(4, 2, 2, "0.5", comp: "NG"), Row(5, 1, 1, "9.9", "Span", "NG") };

        private string Write(string name, params string[] lines)
        {
            var path = Path.Combine(this.dir, name);
            // The lines are joined with "\n" and followed by a blank line, so the file ends with
            // an empty line after its last section.
            File.WriteAllText(path, string.Join("\n", lines) + "\n\n", Encoding.UTF8);
            return path;
        }

        /// <summary>
        /// The file name carries the same device number 1234 as the rows; the comment section holds
        /// "lot 7", and a blank line separates it from [Data].
        /// </summary>
        private string WriteList(params string[] rows) =>
            Write("TD-01_1234_IndicatorValue.csv", new[] { "[Comment]", "lot 7", "", "[Data]", ListHeader }.Concat(rows).ToArray());

        /// <summary>
        /// Each graph file has an information row with the given id, a comment of "g" plus the id,
        /// and two Peak/Bottom rows. Two files with the same id exercise the repeated-id handling.
        /// </summary>
        private string WriteGraph(string name, int id) =>
            Write(name, "[Information]", "Header",
                $"{id},1234,2021/02/03,04:05:06,1,1,mm,Peak,1.0,3.0,ON,Up,1.5,0,5,0.5,0",
                "", "[Comment]", "g" + id, "", "[Data]", "Peak,Bottom", "2.0,1.0", "2.5,1.5");

        private static T Parse<T>(string path, Func<Stream, T> parse)
        {
            using (var fs = File.OpenRead(path)) return parse(fs);
        }

        [Fact]
        public void OfflineList_FiltersAndStatistics()
        {
            var memo = TdMemo.Empty;
            int loaded = 0;
            // Counts ListLoaded so the test can check that one load raises it exactly once.
            memo.ListLoaded += () => loaded++;
            memo.LoadIndicatorFile(this.WriteList(Rows));

            Assert.Equal(1, loaded);
            // Number 0 leads both lists. Setting a target back to 0 removes that filter, as the
            // later steps show.
            Assert.Equal(new[] { 0, 1, 2 }, memo.SensorNumbers.Select(x => x.Number));
            Assert.Equal(new[] { 0, 1, 2 }, memo.SettingNumbers.Select(x => x.Number));
            // The over-range row starts unticked; NG direction comes from the limits.
            Assert.Equal(new[] { true, true, true, true, false }, memo.Indicator.Select(x => x.IsSelected.Value));
            // With limits 1.0 to 3.0, 3.5 and the over-range 9.9 lie above, so they are NgPlus;
            // 0.5 lies below, so it is NgMinus.
            Assert.Equal("Ok,Ok,NgPlus,NgMinus,NgPlus", string.Join(",", memo.Indicator.Select(x => x.CompareStatus)));
            Assert.True(memo.Indicator[4].IsOver);
            // The whole list makes one file entry, whose Id runs from the first to the last row id
            // padded to five digits.
            Assert.Equal("00001-00005", Assert.Single(memo.TargetFileInfo).Id);

            var st = memo.IndicatorStatistics;
            // The ticked values are 2.0, 2.5, 3.5 and 0.5. Their mean is 8.5 / 4 = 2.125. The
            // squared deviations 0.015625 + 0.140625 + 1.890625 + 2.640625 sum to 4.6875, which is
            // divided by the count 4, not 3, so σ ≈ 1.0825.
            double sigma = Math.Sqrt(4.6875 / 4);
            // The unticked over-range row counts only in TotalCount. NG+ is 3.5 alone, NG- is 0.5,
            // and OK are 2.0 and 2.5.
            Assert.Equal((5, 4, 1, 1, 2, 2), (st.TotalCount, st.SelectedCount, st.NgPlusCount.Value, st.NgMinusCount.Value, st.TotalNgCount.Value, st.OkCount.Value));
            Assert.Equal((2.125, 3.5, 0.5), (st.Average.Value, st.MaxValue.Value, st.MinValue.Value));
            Assert.Equal(sigma, st.StandardDeviation.Value, 9);
            // Cpu = (upper limit - mean) / 3σ = 0.875 / 3.2476 ≈ 0.269, and Cpl = 1.125 / 3.2476 ≈
            // 0.346. Cpk takes the smaller of the two, which is Cpu here.
            Assert.Equal((3 - 2.125) / (3 * sigma), st.Cpu.Value, 9);
            Assert.Equal((2.125 - 1) / (3 * sigma), st.Cpl.Value, 9);
            Assert.Equal(st.Cpu.Value, st.Cpk.Value, 9);
            // Maximum and minimum are taken over ticked rows only, so row 3 (3.5) is the maximum,
            // not the unticked 9.9.
            Assert.Equal(new[] { 3 }, memo.Indicator.Where(x => x.IsMaximum.Value).Select(x => x.Id));
            Assert.Equal(new[] { 4 }, memo.Indicator.Where(x => x.IsMinimum.Value).Select(x => x.Id));

            memo.TargetSensor = 1;
            // Each filter change here is followed by UpdateStatistics before Indicator and the
            // statistics are read.
            memo.UpdateStatistics();
            Assert.Equal(new[] { 1, 2, 5 }, memo.Indicator.Select(x => x.Id));
            // Sensor 1 keeps rows 1, 2 and 5. Row 5 stays unticked, so the average is (2.0 + 2.5)
            // / 2 = 2.25.
            Assert.Equal((3, 2, 2.25), (memo.IndicatorStatistics.TotalCount, memo.IndicatorStatistics.SelectedCount, memo.IndicatorStatistics.Average.Value));

            memo.TargetSensor = 0;
            // With the sensor filter off and setting 2 chosen, rows 2 and 4 are kept, one from
            // each sensor.
            memo.TargetSetting = 2;
            memo.UpdateStatistics();
            Assert.Equal(new[] { 2, 4 }, memo.Indicator.Select(x => x.Id));
            // Unticking row 2 (2.5) leaves only 0.5, which is below the lower limit: one NG-, no
            // OK, and an average of 0.5.
            memo.Indicator[0].IsSelected.Value = false;
            memo.UpdateStatistics();
            st = memo.IndicatorStatistics;
            Assert.Equal((2, 1, 0, 1, 0, 0.5), (st.TotalCount, st.SelectedCount, st.NgPlusCount.Value, st.NgMinusCount.Value, st.OkCount.Value, st.Average.Value));
        }

        [Fact]
        public void Sorter_OrdersByColumnThenNumber()
        {
            var memo = TdMemo.Empty;
            memo.LoadIndicatorFile(this.WriteList(Rows));
            IndicatorValueInfo[] Sorted(ListSortDirection direction, string column)
            {
                // Sorts a copy, so memo.Indicator keeps its own order between calls.
                var rows = memo.Indicator.ToArray();
                Array.Sort(rows, new IndicatorValueInfoSorter(direction, column));
                return rows;
            }

            // Descending by value, 9.9, 3.5, 2.5, 2.0, 0.5 gives ids 5, 3, 2, 1, 4.
            Assert.Equal(new[] { 5, 3, 2, 1, 4 }, Sorted(ListSortDirection.Descending, "Value").Select(x => x.Id));
            // The tick column: ticked rows first, ties kept in Number order.
            memo.Indicator[1].IsSelected.Value = false;
            // Rows 2 and 5 are unticked now, so ascending order puts ticked rows 1, 3 and 4 first.
            Assert.Equal(new[] { 1, 3, 4, 2, 5 }, Sorted(ListSortDirection.Ascending, "IsSelected").Select(x => x.Id));
            // Descending order puts the unticked rows first, yet ties still run by ascending
            // Number: 2, 5, then 1, 3, 4.
            Assert.Equal(new[] { 2, 5, 1, 3, 4 }, Sorted(ListSortDirection.Descending, "IsSelected").Select(x => x.Id));
            // The column must name the property itself; a property path is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Sorted(ListSortDirection.Ascending, "IsSelected.Value"));
        }

        [Fact]
        public void DeviceMemo_SavesTickedValues_AndGivesRepeatedIdASubId()
        {
            // As MainWindow.UpdateMemo builds it from TdDataPicker.Load's list and graphs.
            var list = Parse(this.WriteList(Rows), s => new IndicatorValueList(s, "TD-01_1234_IndicatorValue.csv"));
            // Each graph file is copied into a MemoryStream, which stays open after Parse's using
            // block closes the FileStream. Both graphs carry id 7.
            var graphs = new[] { this.WriteGraph("a.csv", 7), this.WriteGraph("b.csv", 7) }
                .Select(p => Parse(p, s => { var ms = new MemoryStream(); s.CopyTo(ms); return new GraphData(ms, p); })).ToArray();
            // The device number, the parsed list and the graphs go straight into the constructor,
            // without the Load methods.
            var memo = new TdMemo("1234", list, graphs);

            // The list entry comes first, and the second graph with id 7 is shown as "00007(2)".
            Assert.Equal(new[] { "00001-00005", "00007", "00007(2)" }, memo.TargetFileInfo.Select(x => x.Id));
            // Here the first graph of the repeated id stays ticked and the second does not; the
            // offline loads below tick the later one instead.
            Assert.Equal(new[] { true, false }, memo.Graph.Select(x => x.IsSelected.Value));

            memo.Indicator[0].IsSelected.Value = false;
            memo.UpdateStatistics();
            // Rows 1 and 5 are unticked, so the ticked range is 2 to 4, and "_00002-00004" is
            // appended to the source name.
            Assert.Equal("TD-01_1234_IndicatorValue_00002-00004.csv", memo.SelectedIndicatorValuesFileName);

            var path = Path.Combine(this.dir, memo.SelectedIndicatorValuesFileName);
            memo.SaveSelectedIndicatorValues(path);
            var lines = File.ReadAllLines(path);
            // The saved file copies the source's comment section and header line before the ticked
            // rows.
            Assert.Equal(new[] { "[Comment]", "lot 7", "", "[Data]", ListHeader }, lines.Take(5));
            var saved = Parse(path, s => new IndicatorValueList(s, path));
            Assert.Equal(new[] { 2, 3, 4 }, saved.Rows.Select(x => x.RecStatus.Id));
            Assert.Equal(new[] { 2.5m, 3.5m, 0.5m }, saved.Rows.Select(x => x.IndicateVal));

            foreach (var one in memo.Indicator) one.IsSelected.Value = false;
            // With no row ticked there is no range to name, and the getter throws.
            Assert.Throws<InvalidOperationException>(() => memo.SelectedIndicatorValuesFileName);
        }

        [Fact]
        public void OfflineGraphs_RepeatedIdGetsSubId_SameFileSkipped_ThenClear()
        {
            var memo = TdMemo.Empty;
            int loaded = 0, cleared = 0;
            memo.GraphLoaded += () => loaded++;
            memo.Cleared += () => cleared++;
            var a = this.WriteGraph("a.csv", 7);
            memo.LoadGraphFile(a);
            memo.LoadGraphFile(this.WriteGraph("b.csv", 7));
            // Loading a.csv a second time adds no graph and no file entry, but it still raises
            // GraphLoaded, so loaded reaches 3.
            memo.LoadGraphFile(a);

            Assert.Equal(3, loaded);
            // Number counts from 1. SubId 0 shows no suffix and SubId 1 shows "(2)";
            // ParseDisplayId turns that back into (7, 1).
            Assert.Equal(new[] { (1, 0, "00007"), (2, 1, "00007(2)") }, memo.Graph.Select(x => (x.Number, x.SubId, x.IdForDisplay)));
            // The later graph of the repeated id is ticked, and the earlier one is unticked.
            Assert.Equal(new[] { false, true }, memo.Graph.Select(x => x.IsSelected.Value));
            Assert.Equal(new[] { "a.csv", "b.csv" }, memo.TargetFileInfo.Select(x => x.FileName));
            Assert.Equal((7, 1), GraphInfo.ParseDisplayId("00007(2)"));

            memo.Clear();
            // Clear raises Cleared once, empties the graphs and file entries, and leaves Indicator
            // null rather than empty.
            Assert.Equal((1, 0, 0), (cleared, memo.Graph.Count, memo.TargetFileInfo.Count));
            Assert.Null(memo.Indicator);
        }

        [Fact]
        public void SaveFiles_WritesListAndGraphs_AsksBeforeOverwriting()
        {
            var memo = TdMemo.Empty;
            memo.LoadIndicatorFile(this.WriteList(Rows));
            memo.LoadGraphFile(this.WriteGraph("a.csv", 7));
            memo.LoadGraphFile(this.WriteGraph("b.csv", 7));
            memo.FolderPath = Path.Combine(this.dir, "out");
            // The output folder does not exist yet, so saving throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => memo.SaveFiles(_ => true));

            Directory.CreateDirectory(memo.FolderPath);
            memo.TargetFileInfo[2].Comment.Value = "edited";
            // The callback only throws, so this save shows it is not consulted while no target
            // file exists.
            memo.SaveFiles(_ => throw new InvalidOperationException("nothing exists yet"));
            var b = Path.Combine(memo.FolderPath, "b.csv");
            // TargetFileInfo[2] is b.csv, since entry 0 is the list, and its edited comment is
            // what gets written.
            Assert.Equal("edited", Parse(b, s => new GraphData(s, b)).Comment);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Parse(Path.Combine(memo.FolderPath, "TD-01_1234_IndicatorValue.csv"), s => new IndicatorValueList(s, "x")).Rows.Select(x => x.RecStatus.Id));

            // A declined overwrite leaves the file; the other files go on.
            var asked = new System.Collections.Generic.List<string>();
            // a.csv is unticked, so it is neither saved nor asked about. The list and b.csv are
            // asked, and b.csv is declined.
            memo.TargetFileInfo[1].IsSelected.Value = false;
            memo.TargetFileInfo[2].Comment.Value = "again";
            memo.SaveFiles(p => { asked.Add(Path.GetFileName(p)); return p != b; });
            Assert.Equal(new[] { "TD-01_1234_IndicatorValue.csv", "b.csv" }, asked);
            Assert.Equal("edited", Parse(b, s => new GraphData(s, b)).Comment);
        }

        [Fact]
        public void NgRowInsideLimits_StopsTheLoad()
        {
            var memo = TdMemo.Empty;
            // The value 2.0 lies inside 1.0 to 3.0 yet is marked NG; that contradiction makes the
            // load throw a plain Exception.
            var e = Assert.Throws<Exception>(() => memo.LoadIndicatorFile(this.WriteList(Row(1, 1, 1, "2.0", comp: "NG"))));
            Assert.Equal("Illegal Data", e.Message);
        }
    }
}
