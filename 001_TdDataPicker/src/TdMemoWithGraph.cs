using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using GraphData = PELBEVAN.TD.GraphData;
using PELBEVAN.TD;

using TdDataPicker.Properties;


namespace TdDataPicker
{
    public class TdMemo
    {
        public ReactiveCollection<TargetInfo> TargetFileInfo { get; } = new ReactiveCollection<TargetInfo>();

        public ReactiveProperty<bool> IsGraphSelectionMulti { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public string FolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Starts with empty collections and a zero-row raw list so that the other members have
        /// data before any list is loaded.
        /// </summary>
        protected TdMemo()
            : base()
        {
            this.Graph = new ReactiveCollection<GraphInfo>();
            this.GraphDatas = new List<GraphData>();
            this.RawIndicator = new IndicatorValueInfo[0];
            this.IndicatorStatistics = new IndicatorStatistics();
        }

        public TdMemo(string unitId, IndicatorValueList indicatorValues, GraphData[] graphDatas)
            : this()
        {
            this.UnitId = unitId;
            this.IndicatorValues = indicatorValues;

            foreach (GraphData g in graphDatas)
            {
                this.AddGraphData(g);
            }

            // The first graph starts selected so that a graph is shown after construction.
            if (0 < this.Graph.Count)
            {
                this.Graph[0].IsSelected.Value = true;
            }

            UpdateFileTargetInfo();
        }

        public void Clear()
        {
            this.Graph.Clear();
            this.GraphDatas.Clear();

            this.Indicator = null;
            this.IndicatorValues = null;
            this.IndicatorStatistics = new IndicatorStatistics();

            this.TargetFileInfo.Clear();

            Cleared?.Invoke();
        }

        private void ApplayIndicatorValues()
        {
            if (this.IndicatorValues == null)
            {
                this.RawIndicator = new IndicatorValueInfo[0];
            }
            else
            {
                this.RawIndicator = 
                    this.IndicatorValues.Rows.Select((x, n) => new IndicatorValueInfo(n + 1, x)).ToArray();

                FilterItem[] items = { new FilterItem() };
                // Element 0 is always the default FilterItem, so the list offers an unfiltered
                // choice first; distinct sensors follow in ascending number.
                this.SensorNumbers = items.Concat(this.RawIndicator.Select(x => new FilterItem(x.Sensor)).Distinct().OrderBy(x => x.Number)).ToArray();
                this.SettingNumbers = items.Concat(this.RawIndicator.Select(x => new FilterItem(x.Work)).Distinct().OrderBy(x => x.Number)).ToArray();
            }

            UpdateStatistics();
        }

        private void AddGraphData(GraphData graphData, string filePath = null)
        {
            int subId = 0;
            // A repeated status Id gets a sub-id equal to how many graphs already use that Id, so
            // the first is 0, the second 1, and so on.
            if (this.Graph.Any(x => x.Id == graphData.Info.Status.Id))
            {
                // A file path already loaded is skipped only when its Id is also present; graphs
                // passed without a path are never skipped.
                if ((filePath != null) && (this.Graph.Any(x => x.FilePath == filePath)))
                {
                    return;
                }

                subId = this.Graph.Count(x => x.Id == graphData.Info.Status.Id);
            }

            this.GraphDatas.Add(graphData);
            // Number is the 1-based position in Graph and is also used to index GraphDatas, so
            // both lists must be added to and cleared together.
            this.Graph.Add(new GraphInfo(this.Graph.Count + 1, graphData, subId, filePath));
        }

        public event Action Cleared;
        public event Action ListLoaded;
        public event Action GraphLoaded;

        public void LoadGraphFile(string graphFile)
        {
            using (var fileStream = new FileStream(graphFile, FileMode.Open, FileAccess.Read))
            {
                // The file is copied into memory, and the graph is built from the copy.
                var mStream = new MemoryStream();
                fileStream.CopyTo(mStream);
                var graphData = new GraphData(mStream, graphFile);
                this.AddGraphData(graphData, graphFile);
            }

            this.UpdateFileTargetInfo();

            // After a load only the newest graph stays selected.
            for (int i = 0; i < this.Graph.Count; i++)
            {
                this.Graph[i].IsSelected.Value = (i == this.Graph.Count - 1);
            }

            GraphLoaded?.Invoke();
        }

        public void LoadIndicatorFile(string indicatorFile)
        {
            using (var fileStream = new FileStream(indicatorFile, FileMode.Open, FileAccess.Read))
            {
                var mStream = new MemoryStream();
                fileStream.CopyTo(mStream);
                // The copy leaves the position at the end, so it is rewound before parsing.
                mStream.Seek(0, SeekOrigin.Begin);
                this.IndicatorValues = new IndicatorValueList(mStream, indicatorFile);
            }

            this.UpdateFileTargetInfo();

            ListLoaded?.Invoke();
        }

        public string UnitId { get; set; }

        private void ApplyFilters()
        {
            // A target of zero or less means no filter on that field; sensor and setting filters
            // combine with AND.
            this.Indicator = this.RawIndicator.Where(
                x => ((this.TargetSensor <= 0) || (x.Sensor == this.TargetSensor))
                    && ((this.TargetSetting <= 0) || (x.Work == this.TargetSetting))).ToArray();
        }

        public void UpdateStatistics()
        {
            this.ApplyFilters();
            this.IndicatorStatistics = new IndicatorStatistics(this.Indicator);

            foreach (var x in this.Indicator)
            {
                bool isMax = false;
                bool isMin = false;

                // Only selected rows can be marked; an unselected row equal to the statistic stays
                // unmarked, and several selected rows may share the max or min mark.
                if (this.IndicatorStatistics.MaxValue.HasValue && x.IsSelected.Value &&
                    ((double)x.Value == (double)this.IndicatorStatistics.MaxValue.Value))
                {
                    isMax = true;
                }

                if (this.IndicatorStatistics.MinValue.HasValue && x.IsSelected.Value &&
                    ((double)x.Value == (double)this.IndicatorStatistics.MinValue.Value))
                {
                    isMin = true;
                }

                x.IsMaximum.Value = isMax;
                x.IsMinimum.Value = isMin;
            }
        }

        public enum GraphSelection { Single, Multi }

        public FilterItem[] SensorNumbers { get; private set; }
        public FilterItem[] SettingNumbers { get; private set; }
        public int TargetSensor { get; set; }
        public int TargetSetting { get; set; }

        private IndicatorValueList indicatorValues = null;
        public IndicatorValueList IndicatorValues
        {
            get
            {
                return this.indicatorValues;
            }
            private set
            {
                this.indicatorValues = value;
                // Setting the list rebuilds rows, filter choices and statistics at once.
                this.ApplayIndicatorValues();
            }
        }

        private IndicatorValueInfo[] RawIndicator { get; set; }
        public IndicatorValueInfo[] Indicator { get; private set; }

        public IndicatorStatistics IndicatorStatistics { get; private set; }

        public ReactiveCollection<GraphInfo> Graph { get; private set; }

        public List<GraphData> GraphDatas { get; private set; }

        private string ShortDeviceName
        {
            get
            {
                return Resources.ShortDeviceName;
            }
        }

        public string SelectedIndicatorValuesFileName
        {
            get
            {
                // First and Last throw when no row is selected; the name covers the first through
                // last selected Id, for example "00003-00017".
                var startData = this.Indicator.First(x => x.IsSelected.Value);
                var endData = this.Indicator.Last(x => x.IsSelected.Value);

                string startId = $"{startData.Id:D5}";
                string endId = $"{endData.Id:D5}";
                string idString = $"{startId}-{endId}";

                return $"{this.ShortDeviceName}_{this.UnitId}_IndicatorValue_{idString}.csv";
            }
        }

        public static TdMemo Empty
        {
            get
            {
                return new TdMemo();
            }
        }

        /// <summary>
        /// Rebuilds the export list from scratch: the value list first, if it has any rows, then
        /// one entry per graph, each selected by default.
        /// </summary>
        public void UpdateFileTargetInfo()
        {
            var targetFileInfo = this.TargetFileInfo;
            targetFileInfo.Clear();

            if (this.Indicator != null)
            {
                // The range covers all rows passing the current filter, not only the selected
                // ones.
                var firstRow = this.Indicator.FirstOrDefault();
                var lastRow = this.Indicator.LastOrDefault();
                if (firstRow != null)
                {
                    string id0 = $"{firstRow.Id:D5}-{lastRow.Id:D5}";
                    string id = $"{id0}"; ;
                    var value = new TargetInfo(this.IndicatorValues)
                    {
                        Type = DataType.ValueList,
                        Id = id,
                        Label = Properties.Resources.IndicatorValueList,
                        FileName = this.IndicatorValues.FileName,
                        TimeStamp = lastRow.DateTime,
                    };

                    value.IsSelected.Value = true;

                    targetFileInfo.Add(value);
                }

            }

            // Graph and GraphDatas are paired by position here.
            var graphInfo = this.Graph.Select((x, n) => new TargetInfo(this.GraphDatas[n])
            {
                Type = DataType.Graph,
                Id = x.IdForDisplay,
                Label = $"{Properties.Resources.Graph} {x.Number}",
                FileName = x.FileName,
                TimeStamp = x.DateTime,
                IsSelected = { Value = true },
            });

            foreach (var item in graphInfo)
            {
                targetFileInfo.Add(item);
            }
        }

        /// <summary>
        /// Returns true when the path is free or the callback allows overwriting it.
        /// </summary>
        private static bool CheckFileAndConfirm(Func<string, bool> OverWriteConfirm, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return true;
            }

            return OverWriteConfirm(filePath);
        }

        /// <summary>
        /// Only the first selected value-list entry is saved. A file the callback declines is
        /// skipped, and saving goes on with the remaining files.
        /// </summary>
        internal void SaveFiles(Func<string, bool> OverWriteConfirm)
        {
            // A missing folder is reported as FileNotFoundException with the folder path.
            if (!Directory.Exists(this.FolderPath))
            {
                throw new FileNotFoundException("Folder not found.", this.FolderPath);
            }

            var value = this.TargetFileInfo.FirstOrDefault(x => ((x.Type == DataType.ValueList) && x.IsSelected.Value));
            if (value != null)
            {
                string path = Path.Combine(this.FolderPath, value.FileName);
                if (CheckFileAndConfirm(OverWriteConfirm, path))
                {
                    this.IndicatorValues.Save(path);
                }
            }
            var graphs = this.TargetFileInfo.Where(x => (x.Type == DataType.Graph && x.IsSelected.Value));
            foreach (var graph in graphs)
            {
                var ids = GraphInfo.ParseDisplayId(graph.Id);
                // The display id is turned back into Id and SubId to find the graph, because the
                // export list holds only strings.
                var g = this.Graph.FirstOrDefault(x => ((x.Id == ids.Item1) && (x.SubId == ids.Item2)));
                if (g != null)
                {
                    // Number is 1-based, hence the minus one to reach GraphDatas.
                    var data = this.GraphDatas[g.Number - 1];
                    string path = Path.Combine(this.FolderPath, graph.FileName);
                    if (CheckFileAndConfirm(OverWriteConfirm, path))
                    {
                        data.Save(path);
                    }
                }
            }
        }

        #region Indicator Value

        public void SaveSelectedIndicatorValues(string filePath)
        {
            using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                sw.WriteLine("[Comment]");
                // Takes the comment from the first export entry, which is the value list only when
                // a list with rows is loaded.
                sw.WriteLine(this.TargetFileInfo[0].Comment.Value);
                sw.WriteLine("");

                sw.WriteLine("[Data]");
                sw.WriteLine(this.IndicatorValues.ColumnHeaders);

                var selectedItems = this.Indicator.Where(x => x.IsSelected.Value);
                // Rows are written as their raw values, in the filtered order.
                foreach (var x in selectedItems.Select(x => x.RawValue))
                {
                    sw.WriteLine(x.ToCsvString());
                }
            }
        }

        #endregion
    }

    public class GraphInfo
    {
        private GraphData rawData;

        public GraphInfo(int number)
        {
            this.Number = number;
        }

        public GraphInfo(int number, GraphData tdGraphData, int subId, string filePath)
            : this(number)
        {
            this.rawData = tdGraphData;

            var graphInfo = tdGraphData.Info;

            this.Id = graphInfo.Status.Id;

            var date = graphInfo.Status.Date;
            var time = graphInfo.Status.Time;
            this.DateTime = graphInfo.Status.DateTime;

            this.Sensor = graphInfo.Status.Channel;

            this.TriggerType = graphInfo.Parameters.TriggerMode;
            this.TriggerLevel = graphInfo.Parameters.TriggerLevel;
            this.TimeScale = graphInfo.Parameters.GraphTime;

            this.IsSelected.Value = false;
            this.FileName = tdGraphData.FileName;
            this.Comment = rawData.ToReactivePropertyAsSynchronized(x => x.Comment, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            this.Unit = graphInfo.Status.Unit;
            this.SubId = subId;
            this.FilePath = filePath;
        }

        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        public int Number { get; set; }

        public int Id { get; set; }

        public int SubId { get; set; }

        public string FilePath { get; set; }

        public DateTime DateTime { get; set; }

        public int Sensor { get; set; }

        public TriggerMode TriggerType { get; set; }

        public decimal TriggerLevel { get; set; }

        public decimal TimeScale { get; set; }

        public string FileName { get; set; }

        public ReactiveProperty<string> Comment { get; }

        public string Unit { get; set; }

        public string IdForDisplay
        {
            get
            {
                if (this.SubId == 0)
                {
                    return $"{this.Id:D5}";
                }
                else
                {
                    // The shown sub-id is one higher than the stored one: Id 42 with SubId 1
                    // displays as "00042(2)", and SubId 0 shows no brackets.
                    return $"{this.Id:D5}({this.SubId + 1})";
                }
            }
        }

        public static (int id, int subId) ParseDisplayId(string idsString)
        {
            // Splitting "00042(2)" on the brackets yields "00042", "2" and an empty string, giving
            // (42, 1); an unbracketed id gives sub-id 0.
            string[] ids = idsString.Split(new char[] { '(', ')' });
            int id = int.Parse(ids[0]);
            int subId = (2 <= ids.Length) ? (int.Parse(ids[1]) - 1) : 0;
            return (id: id, subId: subId);
        }
    }

    public class IndicatorValueInfo
    {
        public IndicatorValueInfo(int number)
        {
            this.Number = number;
        }

        public IndicatorValueInfo(int number, IndicatorValue indicatorValue)
            : this(number)
        {
            this.RawValue = indicatorValue;
            // Rows whose value is over range start unselected, so they are left out of statistics
            // marks and export by default.
            this.IsSelected.Value = (indicatorValue.Over == Over.Normal);
            this.Id = indicatorValue.RecStatus.Id;
            this.DateTime = indicatorValue.RecStatus.DateTime;
            this.Mode = indicatorValue.RecMode.ToString();
            this.Sensor = indicatorValue.RecStatus.Channel;
            this.Unit = indicatorValue.RecStatus.Unit;
            this.Work = indicatorValue.RecStatus.Work;
            this.Hold = indicatorValue.RecStatus.HoldStatus.ToString();
            this.LowLimit = indicatorValue.RecStatus.LevelLow;
            this.HighLimit = indicatorValue.RecStatus.LevelHi;
            this.Value = indicatorValue.IndicateVal;
            this.ValueStatus = indicatorValue.Over;
            // Rows still in progress count as OK; any other row must be below the low limit or
            // above the high limit, and a value inside the limits throws.
            if (indicatorValue.CompSts == CompSts.Progress)
            {
                this.CompareStatus = CompareStatus.Ok;
            }
            else
            {
                if (this.Value < this.LowLimit)
                {
                    this.CompareStatus = CompareStatus.NgMinus; 
                }
                else if (this.HighLimit < this.Value)
                {
                    this.CompareStatus = CompareStatus.NgPlus;
                }
                else
                {
                    throw new Exception("Illegal Data");
                }
            }

            this.Comment = indicatorValue.Comment;
        }

        public IndicatorValue RawValue { get; private set; }

        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsMinimum { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsMaximum { get; } = new ReactiveProperty<bool>();

        public int Number { get; set; }

        public int Id { get; set; }

        public DateTime DateTime { get; set; }

        public string Mode { get; set; }

        public int Sensor { get; set; }

        public int Work { get; set; }

        public decimal Value { get; set; }

        public string Unit { get; set; }

        public string Hold { get; set; }

        public decimal LowLimit { get; set; }

        public decimal HighLimit { get; set; }

        public string Comment
        {
            get
            {
                return this.RawValue.Comment;
            }
            set
            {
                this.RawValue.Comment = value;
            }
        }

        public ValueStatus ValueStatus { get; set; }

        public bool IsOver
        {
            get
            {
                return (this.ValueStatus != ValueStatus.Normal);
            }
        }

        public CompareStatus CompareStatus { get; set; }
    }

    /// <summary>
    /// Compares IndicatorValueInfo rows by the named column for a grid sort; an unknown column name
    /// throws.
    /// </summary>
    public class IndicatorValueSorter : System.Collections.IComparer
    {
        private System.ComponentModel.ListSortDirection direction;
        private string sortMemberPath;

        public IndicatorValueSorter(System.ComponentModel.ListSortDirection direction, string sortMemberPath)
            : base()
        {
            this.direction = direction;
            this.sortMemberPath = sortMemberPath;
        }

        int System.Collections.IComparer.Compare(object x, object y)
        {
            var valueX = x as IndicatorValueInfo;
            var valueY = y as IndicatorValueInfo;

            int order = 0;
            switch (this.sortMemberPath)
            {
                case "Id":
                    // Integer subtraction is used as the comparison result.
                    order = valueX.Id - valueY.Id;
                    break;
                case "Number":
                    order = valueX.Number - valueY.Number;
                    break;
                case "DateTime":
                    order = DateTime.Compare(valueX.DateTime, valueY.DateTime);
                    break;
                case "Mode":
                    order = string.Compare(valueX.Mode, valueY.Mode);
                    break;
                case "Sensor":
                    order = valueX.Sensor - valueY.Sensor;
                    break;
                case "Work":
                    order = valueX.Work - valueY.Work;
                    break;
                case "Value":
                    order = Decimal.Compare(valueX.Value, valueY.Value);
                    break;
                case "Unit":
                    order = string.Compare(valueX.Unit, valueY.Unit);
                    break;
                case "Hold":
                    order = string.Compare(valueX.Hold, valueY.Hold);
                    break;
                case "LowLimit":
                    order = decimal.Compare(valueX.LowLimit, valueY.LowLimit);
                    break;
                case "HighLimit":
                    order = decimal.Compare(valueX.HighLimit, valueY.HighLimit);
                    break;
                case "CompareStatus":
                    order = (int)valueX.CompareStatus - (int)valueY.CompareStatus;
                    break;
                default:
                    throw new NotImplementedException();
            }

            if (this.direction == System.ComponentModel.ListSortDirection.Descending)
            {
                order *= -1;
            }

            // After a descending flip, ties on any column except Id still fall back to ascending
            // Id, so equal values keep a stable order whichever direction is chosen.
            if ((this.sortMemberPath != "Id") && (order == 0))
            {
                order = valueX.Id - valueY.Id;
            }

            return order;
        }
    }
}
