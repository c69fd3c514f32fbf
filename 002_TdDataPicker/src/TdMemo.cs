using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using PELBEVAN.TD;

namespace TdDataPicker
{
	/// <summary>
	/// Holds one loaded indicator value list and its graphs, the filtered view with its statistics,
	/// and the list of files offered for saving.
	/// </summary>
	public class TdMemo
	{
		public event Action Cleared = () => { };
		public event Action ListLoaded = () => { };
		public event Action GraphLoaded = () => { };

		/// <summary>
		/// Graphs are added in the given order, so the first one gets Number 1 and is the one
		/// selected. Target info is built last because it reads Indicator and Graph.
		/// </summary>
		public TdMemo(string unitId, IndicatorValueList indicatorValues, GraphData[] graphDatas) : this()
		{
			this.UnitId = unitId;
			this.IndicatorValues = indicatorValues;
			foreach (var d in graphDatas) this.AddGraphData(d);
			if (0 < Graph.Count) Graph[0].IsSelected.Value = true;
			this.UpdateFileTargetInfo();
		}

		public void Clear()
		{
			Graph.Clear();
			GraphDatas.Clear();
			Indicator = null;
			IndicatorValues = null;
			IndicatorStatistics = new IndicatorStatistics();
			TargetFileInfo.Clear();
			Cleared();
		}

		/// <summary>
		/// Runs on every assignment to IndicatorValues. On null only RawIndicator is reset; the
		/// filter lists, Indicator and statistics keep their current values.
		/// </summary>
		private void ApplayIndicatorValues()
		{
			if (IndicatorValues == null)
			{
				RawIndicator = new IndicatorValueInfo[0];
				return;
			}
			// Number is the 1-based row position in the file, not the recorded Id.
			RawIndicator = IndicatorValues.Rows.Select((x, n) => new IndicatorValueInfo(n + 1, x)).ToArray();
			// The blank entry is the "no filter" choice. It is concatenated after OrderBy, so it
			// stays first whatever its Number.
			var blank = new[] { new FilterItem() };
			this.SensorNumbers = blank.Concat(RawIndicator.Select(x => new FilterItem(x.Sensor)).Distinct().OrderBy(x => x.Number)).ToArray();
			var blankSetting = new[] { new FilterItem() };
			this.SettingNumbers = blankSetting.Concat(RawIndicator.Select(x => new FilterItem(x.Work)).Distinct().OrderBy(x => x.Number)).ToArray();
			UpdateStatistics();
		}

		private void AddGraphData(GraphData graphData)
		{
			// A duplicate status Id throws before either list changes, so Graph and GraphDatas
			// stay the same length.
			if (GraphDatas.Any(x => x.Info.Status.Id == graphData.Info.Status.Id)) throw new ArgumentException("Same ID");
			GraphDatas.Add(graphData);
			// Number is the 1-based position. SaveFiles reads GraphDatas[Number - 1], so both
			// lists must grow together.
			Graph.Add(new GraphInfo(Graph.Count + 1, graphData));
		}

		public void LoadGraphFile(string graphFile)
		{
			using (var fs = new FileStream(graphFile, FileMode.Open, FileAccess.Read))
			{
				var ms = new MemoryStream();
				fs.CopyTo(ms);
				var graphData = new GraphData(ms, graphFile);
				AddGraphData(graphData);
			}
			UpdateFileTargetInfo();

			// 最後に読み込んだデータのみ選択状態
			for (int i = 0; i < Graph.Count; i++)
			{
				Graph[i].IsSelected.Value = i == Graph.Count - 1;
			}

			GraphLoaded();
		}

		public void LoadIndicatorFile(string indicatorFile)
		{
			using (var fs = new FileStream(indicatorFile, FileMode.Open, FileAccess.Read))
			{
				var ms = new MemoryStream();
				fs.CopyTo(ms);
				// Rewind so the list parser reads the copy from the start.
				ms.Seek(0, SeekOrigin.Begin);
				// The setter reruns filtering and statistics, so this must come before
				// UpdateFileTargetInfo, which reads Indicator.
				IndicatorValues = new IndicatorValueList(ms, indicatorFile);
			}
			UpdateFileTargetInfo();
			ListLoaded();
		}

		public string UnitId { get; set; }

		private void ApplyFilters()
		{
			// A target of zero or less turns that filter off. For example, sensor 2 with setting 0
			// keeps every sensor 2 row.
			Indicator = RawIndicator.Where(x => (TargetSensor <= 0 || x.Sensor == TargetSensor) && (TargetSetting <= 0 || x.Work == TargetSetting)).ToArray();
		}
		/// <summary>
		/// Call this again after changing TargetSensor, TargetSetting or a row selection, so the
		/// view and marks match.
		/// </summary>
		public void UpdateStatistics()
		{
			ApplyFilters();
			IndicatorStatistics = new IndicatorStatistics(Indicator);

			// 非選択の値は除外して(OVERを含めず)、統計処理MaxMinの印をつける
			foreach (var one in Indicator)
			{
				bool max = false, min = false;
				// Only selected rows get a mark, and every row that ties with the extreme gets it.
				if (IndicatorStatistics.MaxValue.HasValue && one.IsSelected.Value)
				{
					max = ((double)one.Value == (double)IndicatorStatistics.MaxValue.Value);
				}
				if (IndicatorStatistics.MinValue.HasValue && one.IsSelected.Value)
				{
					min = ((double)one.Value == (double)IndicatorStatistics.MinValue.Value);
				}
				one.IsMaximum.Value = max;
				one.IsMinimum.Value = min;
			}
		}

		public FilterItem[] SensorNumbers { get; private set; }
		public FilterItem[] SettingNumbers { get; private set; }
		public int TargetSensor { get; set; }
		public int TargetSetting { get; set; }

		public ReactiveCollection<TargetInfo> TargetFileInfo { get; } = new ReactiveCollection<TargetInfo>();
		public ReactiveProperty<bool> IsGraphSelectionMulti { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

		public string FolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		public enum GraphSelection { Single, Multi }

		protected TdMemo()
		{
			Graph = new ReactiveCollection<GraphInfo>();
			GraphDatas = new List<GraphData>();
			RawIndicator = new IndicatorValueInfo[] { };	// empty
			IndicatorStatistics = new IndicatorStatistics();
		}

		private IndicatorValueList indicatorValues;
		public IndicatorValueList IndicatorValues
		{
			get { return indicatorValues; }
			private set
			{
				indicatorValues = value;
				ApplayIndicatorValues();
			}
		}

		private IndicatorValueInfo[] RawIndicator { get; set; }
		public IndicatorValueInfo[] Indicator { get; private set; }
		public IndicatorStatistics IndicatorStatistics { get; private set; }
		public ReactiveCollection<GraphInfo> Graph { get; private set; }
		public List<GraphData> GraphDatas { get; private set; }

		public static TdMemo Empty { get { return new TdMemo(); } }

		/// <summary>
		/// Rebuilds the list from scratch, so earlier selections are reset to selected. The value
		/// list entry is added only when the filtered view is not empty, and it always comes first.
		/// Its Id spans the first and last rows, for example "00012-00040".
		/// </summary>
		public void UpdateFileTargetInfo()
		{
			var info = this.TargetFileInfo;
			info.Clear();
			if (Indicator != null)
			{
				var first = Indicator.FirstOrDefault();
				var last = Indicator.LastOrDefault();
				if (first != null)
				{
					string id = $"{first.Id:D5}-{last.Id:D5}";
					var v1 = new TargetInfo(this.IndicatorValues) {
						Type = DataType.ValueList,
						Id = id,
						Label = Properties.Resources.IndicatorValueList,
						FileName = this.IndicatorValues.FileName,
						TimeStamp = last.DateTime
					};
					v1.IsSelected.Value = true;
					info.Add(v1);
				}
			}
			// The index into GraphDatas relies on Graph and GraphDatas being kept in step.
			foreach (var one in Graph.Select((x, n) => new TargetInfo(GraphDatas[n]) {
				Type = DataType.Graph,
				Id = $"{x.Id:D5}",
				Label = $"{Properties.Resources.Graph} {x.Number}",
				FileName = x.FileName,
				TimeStamp = x.DateTime,
				IsSelected = { Value = true }
			}))
			{
				info.Add(one);
			}
		}

		/// <summary>
		/// Returns true when the file does not exist or the callback agrees to overwrite.
		/// </summary>
		private static bool CheckFileAndConfirm(Func<string, bool> OverWriteConfirm, string filePath)
		{
			if (!File.Exists(filePath)) return true;
			return OverWriteConfirm(filePath);
		}

		/// <summary>
		/// Throws when the folder is missing. Files whose overwrite is declined are skipped without
		/// notice.
		/// </summary>
		internal void SaveFiles(Func<string, bool> OverWriteConfirm)
		{
			if (!Directory.Exists(this.FolderPath)) throw new FileNotFoundException("Folder not found.", this.FolderPath);

			var indicator = this.TargetFileInfo.FirstOrDefault(x => x.Type == DataType.ValueList && x.IsSelected.Value);
			if (indicator != null)
			{
				var filePath = Path.Combine(this.FolderPath, indicator.FileName);
				if (CheckFileAndConfirm(OverWriteConfirm, filePath)) this.IndicatorValues.Save(filePath);
			}
			foreach (var one in TargetFileInfo.Where(x => x.Type == DataType.Graph && x.IsSelected.Value))
			{
				// Reverses the D5 text set in UpdateFileTargetInfo, for example "00007" becomes 7.
				int id = int.Parse(one.Id);
				var graphInfo = this.Graph.FirstOrDefault(x => x.Id == id);
				if (graphInfo != null)
				{
					var td = this.GraphDatas[graphInfo.Number - 1];
					var filePath = Path.Combine(this.FolderPath, one.FileName);
					if (CheckFileAndConfirm(OverWriteConfirm, filePath)) td.Save(filePath);
				}
			}
		}

		/// <summary>
		/// Throws if no filtered row is selected. For selected Ids 3 to 15 and unit "A", the result
		/// is "TD-01_A_IndicatorValue_00003-00015.csv".
		/// </summary>
		public string SelectedIndicatorValuesFileName
		{
			get
			{
				var first = Indicator.First(x => x.IsSelected.Value);
				var last = Indicator.Last(x => x.IsSelected.Value);
				string id = $"{first.Id:D5}-{last.Id:D5}";
				string unitId = UnitId;
				return $"TD-01_{unitId}_IndicatorValue_{id}.csv";
			}
		}

		public void SaveSelectedIndicatorValues(string filePath)
		{
			using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
			{
				writer.WriteLine("[Comment]");
				// The first target is the value list entry only while the filtered view is not
				// empty.
				writer.WriteLine(this.TargetFileInfo[0].Comment.Value);
				writer.WriteLine("");
				writer.WriteLine("[Data]");
				writer.WriteLine(this.IndicatorValues.ColumnHeaders);
				// Writes only the selected rows of the filtered view, in view order.
				foreach (var one in Indicator.Where(x => x.IsSelected.Value).Select(x => x.RawValue))
				{
					writer.WriteLine(one.ToCsvString());
				}
			}
		}
	}
}
