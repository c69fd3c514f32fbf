/*
 * A display row for one recorded graph. It copies status and parameter fields from a GraphData
 * when constructed and keeps the source for later use. Comment stays two-way synchronized with the
 * source's Comment, while the other fields are snapshots.
 */
using System;
using PELBEVAN.TD;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace TdDataPicker
{
	public partial class GraphInfo
	{
		/// <summary>
		/// Leaves Comment null and all other fields at defaults; only Number is set.
		/// </summary>
		public GraphInfo(int number)
		{
			this.Number = number;
		}

		public GraphInfo(int number, GraphData tdGraphData) : this(number)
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
			// Synchronized property: edits made through the UI are written back to the GraphData's
			// Comment, and the source's change notifications update this property.
			this.Comment = rawData.ToReactivePropertyAsSynchronized(x => x.Comment);
			this.Unit = graphInfo.Status.Unit; 
		}

		private GraphData rawData;

		public int Number { get; set; }
		public int Id { get; set; }
		public DateTime DateTime { get; set; }
		public int Sensor { get; set; }
		public TriggerMode TriggerType { get; set; }
		public decimal TriggerLevel { get; set; }
		public decimal TimeScale { get; set; }
		public string FileName { get; set; }
		public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();
		public ReactiveProperty<string> Comment { get; }
		public string Unit { get; set; }
	}
}
