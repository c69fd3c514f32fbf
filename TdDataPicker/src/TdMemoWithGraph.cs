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
    public partial class TdMemo
    {
        /// <summary>
        /// Registers one parsed graph, keeping GraphDatas and Graph in lockstep so a GraphInfo's
        /// Number minus one is always its GraphDatas index. If an entry with the same Id already
        /// exists, the load is skipped when any entry already has this file path. Otherwise subId
        /// counts the earlier entries with that Id: a third graph with Id 12 gets subId 2 and is
        /// shown as 00012(3).
        /// </summary>
        private void AddGraphData(GraphData graphData, string filePath = null)
        {
            int subId = 0;
            if (this.Graph.Any(x => x.Id == graphData.Info.Status.Id))
            {
                if ((filePath != null) && (this.Graph.Any(x => x.FilePath == filePath)))
                {
                    return;
                }

                subId = this.Graph.Count(x => x.Id == graphData.Info.Status.Id);
            }

            this.GraphDatas.Add(graphData);
            // Number is Graph.Count + 1 before the add, so numbering is one-based and follows load
            // order.
            this.Graph.Add(new GraphInfo(this.Graph.Count + 1, graphData, subId, filePath));
        }

        /// <summary>
        /// Reads the whole file into memory, and the file handle is released when the using block
        /// ends. Then it rebuilds the save targets, selects only the newest graph, and raises
        /// GraphLoaded.
        /// </summary>
        public void LoadGraphFile(string graphFile)
        {
            using (var fileStream = new FileStream(graphFile, FileMode.Open, FileAccess.Read))
            {
                var mStream = new MemoryStream();
                fileStream.CopyTo(mStream);
                var graphData = new GraphData(mStream, graphFile);
                this.AddGraphData(graphData, graphFile);
            }

            this.UpdateFileTargetInfo();

            // Selects only the last entry. If the file was skipped as a duplicate, the previously
            // last graph stays selected.
            for (int i = 0; i < this.Graph.Count; i++)
            {
                this.Graph[i].IsSelected.Value = (i == this.Graph.Count - 1);
            }

            GraphLoaded?.Invoke();
        }

        private string ShortDeviceName
        {
            get
            {
                return Resources.ShortDeviceName;
            }
        }

        /// <summary>
        /// Needs at least one selected indicator row, because First and Last throw otherwise. The
        /// file name spans from the first selected Id to the last one, each zero-padded to five
        /// digits. For example, rows 3 through 17 give
        /// "{device}_{unit}_IndicatorValue_00003-00017.csv".
        /// </summary>
        public string SelectedIndicatorValuesFileName
        {
            get
            {
                var startData = this.Indicator.First(x => x.IsSelected.Value);
                var endData = this.Indicator.Last(x => x.IsSelected.Value);

                string startId = $"{startData.Id:D5}";
                string endId = $"{endData.Id:D5}";
                string idString = $"{startId}-{endId}";

                return $"{this.ShortDeviceName}_{this.UnitId}_IndicatorValue_{idString}.csv";
            }
        }

        /// <summary>
        /// Clears and rebuilds the list of saveable items, with every item selected. There is at
        /// most one value-list entry, and its Id range covers the first to the last indicator row
        /// regardless of selection. It is followed by one entry per graph.
        /// </summary>
        public void UpdateFileTargetInfo()
        {
            var targetFileInfo = this.TargetFileInfo;
            targetFileInfo.Clear();

            if (this.Indicator != null)
            {
                var firstRow = this.Indicator.FirstOrDefault();
                var lastRow = this.Indicator.LastOrDefault();
                if (firstRow != null)
                {
                    // lastRow cannot be null here, because a non-null first row means the sequence
                    // is not empty.
                    string id = $"{firstRow.Id:D5}-{lastRow.Id:D5}";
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

            // Pairs each Graph item with GraphDatas by position, which relies on AddGraphData
            // adding to both lists together.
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
        /// Throws FileNotFoundException when the target folder is missing. Only the first selected
        /// value-list entry is written. Each write goes through CheckFileAndConfirm, which is given
        /// the overwrite callback.
        /// </summary>
        internal void SaveFiles(Func<string, bool> OverWriteConfirm)
        {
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
                // Turns the display Id back into Id and SubId so the target can be matched to its
                // GraphInfo. A target whose pair no longer matches any graph is silently not
                // written.
                var ids = GraphInfo.ParseDisplayId(graph.Id);
                var g = this.Graph.FirstOrDefault(x => ((x.Id == ids.Item1) && (x.SubId == ids.Item2)));
                if (g != null)
                {
                    var data = this.GraphDatas[g.Number - 1];
                    string path = Path.Combine(this.FolderPath, graph.FileName);
                    if (CheckFileAndConfirm(OverWriteConfirm, path))
                    {
                        data.Save(path);
                    }
                }
            }
        }
    }

    public partial class GraphInfo
    {
        /// <summary>
        /// Copies status and parameter fields from the parsed data. The synchronized Comment
        /// property writes edits back to rawData.Comment, emits only on actual changes, and replays
        /// the current value to each new subscriber.
        /// </summary>
        public GraphInfo(int number, GraphData tdGraphData, int subId, string filePath)
            : this(number)
        {
            this.rawData = tdGraphData;

            var graphInfo = tdGraphData.Info;

            this.Id = graphInfo.Status.Id;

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

        public int SubId { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// The suffix shows SubId as one-based. SubId 0 gives "00012", and SubId 1 gives
        /// "00012(2)".
        /// </summary>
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
                    return $"{this.Id:D5}({this.SubId + 1})";
                }
            }
        }

        /// <summary>
        /// Inverse of IdForDisplay. "00012(2)" splits into "00012", "2" and an empty string, which
        /// gives (12, 1). "00012" gives (12, 0). Text that is not numeric makes int.Parse throw
        /// FormatException.
        /// </summary>
        public static (int id, int subId) ParseDisplayId(string idsString)
        {
            string[] ids = idsString.Split(new char[] { '(', ')' });
            int id = int.Parse(ids[0]);
            int subId = (2 <= ids.Length) ? (int.Parse(ids[1]) - 1) : 0;
            return (id: id, subId: subId);
        }
    }

    public partial class IndicatorValueInfo
    {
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

        /// <summary>
        /// Reads and writes straight through to RawValue, so RawValue must be assigned before
        /// Comment is used.
        /// </summary>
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

        /// <summary>
        /// True for every status other than Ok, whether the value is over or under the limit.
        /// </summary>
        public bool IsOver
        {
            get
            {
                return (this.ValueStatus != ValueStatus.Ok);
            }
        }

        public CompareStatus CompareStatus { get; set; }
    }

    public partial class IndicatorValueSorter : System.Collections.IComparer
    {
        /// <summary>
        /// Stores the direction and the member path used when rows are compared for sorting.
        /// </summary>
        public IndicatorValueSorter(System.ComponentModel.ListSortDirection direction, string sortMemberPath)
            : base()
        {
            this.direction = direction;
            this.sortMemberPath = sortMemberPath;
        }
    }
}
