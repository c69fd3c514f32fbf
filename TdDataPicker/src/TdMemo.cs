/*
 * Holds a loaded set of indicator readings and graph data for the UI. Assigning IndicatorValues
 * rebuilds the numbered row array and the sensor and setting filter lists. It then recomputes
 * filtered rows and statistics through UpdateStatistics and ApplyFilters. Changing TargetSensor or
 * TargetSetting takes effect only when UpdateStatistics is called again. Events tell listeners
 * when data is cleared or loaded, and selected rows can be saved to a sectioned UTF-8 text file.
 */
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
	public partial class TdMemo
	{
		/// <summary>
		/// Starting each event with an empty handler means raising it with no subscribers does not
		/// throw.
		/// </summary>
		public event Action Cleared = () => { };
		public event Action ListLoaded = () => { };
		public event Action GraphLoaded = () => { };

		public TdMemo(string unitId, IndicatorValueList indicatorValues, GraphData[] graphDatas) : this()
		{
			this.UnitId = unitId;
			this.IndicatorValues = indicatorValues;
			foreach (var d in graphDatas) this.AddGraphData(d);
			// The first graph, if there is one, starts selected.
			if (0 < Graph.Count) Graph[0].IsSelected.Value = true;
			this.UpdateFileTargetInfo();
		}

		public void Clear()
		{
			Graph.Clear();
			GraphDatas.Clear();
			// Indicator is left null, and assigning null to IndicatorValues only empties the raw
			// rows, so the filter lists keep their old contents until the next load.
			Indicator = null;
			IndicatorValues = null;
			IndicatorStatistics = new IndicatorStatistics();
			TargetFileInfo.Clear();
			Cleared();
		}

		private void ApplayIndicatorValues()
		{
			if (IndicatorValues == null)
			{
				RawIndicator = new IndicatorValueInfo[0];
				return;
			}
			// Row numbers are 1-based positions in the file order.
			RawIndicator = IndicatorValues.Rows.Select((x, n) => new IndicatorValueInfo(n + 1, x)).ToArray();
			var blank = new[] { new FilterItem() };
			// A blank FilterItem is placed first, followed by each distinct sensor in ascending
			// order, as judged by FilterItem's equality.
			this.SensorNumbers = blank.Concat(RawIndicator.Select(x => new FilterItem(x.Sensor)).Distinct().OrderBy(x => x.Number)).ToArray();
			var blankSetting = new[] { new FilterItem() };
			this.SettingNumbers = blankSetting.Concat(RawIndicator.Select(x => new FilterItem(x.Work)).Distinct().OrderBy(x => x.Number)).ToArray();
			UpdateStatistics();
		}

		public void LoadIndicatorFile(string indicatorFile)
		{
			using (var fs = new FileStream(indicatorFile, FileMode.Open, FileAccess.Read))
			{
				// The whole file is buffered and rewound to position 0 so parsing reads from the
				// start.
				var ms = new MemoryStream();
				fs.CopyTo(ms);
				ms.Seek(0, SeekOrigin.Begin);
				// The setter triggers a full rebuild of the rows, filters and statistics.
				IndicatorValues = new IndicatorValueList(ms, indicatorFile);
			}
			UpdateFileTargetInfo();
			ListLoaded();
		}

		public string UnitId { get; set; }

		private void ApplyFilters()
		{
			// A target of zero or less disables that filter. For example, TargetSensor 2 with
			// TargetSetting 0 keeps every Sensor-2 row for any setting.
			Indicator = RawIndicator.Where(x => (TargetSensor <= 0 || x.Sensor == TargetSensor) && (TargetSetting <= 0 || x.Work == TargetSetting)).ToArray();
		}
		public void UpdateStatistics()
		{
			ApplyFilters();
			IndicatorStatistics = new IndicatorStatistics(Indicator);

			// 非選択の値は除外して(OVERを含めず)、統計処理MaxMinの印をつける
			foreach (var one in Indicator)
			{
				bool max = false, min = false;
				// Values are converted to double to compare with the statistic, so several
				// selected rows holding the same extreme are all marked.
				if (IndicatorStatistics.MaxValue.HasValue && one.IsSelected.Value)
				{
					max = ((double)one.Value == IndicatorStatistics.MaxValue.Value);
				}
				if (IndicatorStatistics.MinValue.HasValue && one.IsSelected.Value)
				{
					min = ((double)one.Value == IndicatorStatistics.MinValue.Value);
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
		/// <summary>
		/// Subscribers receive the current value immediately, and repeats of an unchanged value are
		/// not raised.
		/// </summary>
		public ReactiveProperty<bool> IsGraphSelectionMulti { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

		/// <summary>
		/// Defaults to the user's Documents folder.
		/// </summary>
		public string FolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		public enum GraphSelection { Single, Multi }

		protected TdMemo()
		{
			Graph = new ReactiveCollection<GraphInfo>();
			GraphDatas = new List<GraphData>();
			// Indicator stays null until IndicatorValues is first assigned.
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

		/// <summary>
		/// Each access creates a new, independent instance.
		/// </summary>
		public static TdMemo Empty { get { return new TdMemo(); } }

		private static bool CheckFileAndConfirm(Func<string, bool> OverWriteConfirm, string filePath)
		{
			// A missing file needs no confirmation; otherwise the callback's answer is returned.
			if (!File.Exists(filePath)) return true;
			return OverWriteConfirm(filePath);
		}

		public void SaveSelectedIndicatorValues(string filePath)
		{
			// Requires at least one TargetFileInfo entry and a loaded IndicatorValues. The file is
			// overwritten, and Encoding.UTF8 writes a byte-order mark.
			using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
			{
				writer.WriteLine("[Comment]");
				writer.WriteLine(this.TargetFileInfo[0].Comment.Value);
				writer.WriteLine("");
				writer.WriteLine("[Data]");
				writer.WriteLine(this.IndicatorValues.ColumnHeaders);
				// Only selected rows of the current filtered view are written, in their current
				// array order.
				foreach (var one in Indicator.Where(x => x.IsSelected.Value).Select(x => x.RawValue))
				{
					writer.WriteLine(one.ToCsvString());
				}
			}
		}
	}
}
