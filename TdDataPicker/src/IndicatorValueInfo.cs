/*
 * Turns raw indicator records into display rows with a computed comparison status. It also
 * provides a comparer that sorts those rows by a named column in either direction, breaking ties
 * by Id.
 */
using System;
using System.Collections;
using System.ComponentModel;
using PELBEVAN.TD;
using Reactive.Bindings;

namespace TdDataPicker
{
	public partial class IndicatorValueInfo
	{
		public IndicatorValueInfo(int number)
		{
			this.Number = number;
		}

		/// <summary>
		/// Over readings start deselected and are marked as Over in ValueStatus; all other readings
		/// start selected.
		/// </summary>
		public IndicatorValueInfo(int number, IndicatorValue indicatorValue) : this(number)
		{
			this.RawValue = indicatorValue;
			this.IsSelected.Value = (Over.No == indicatorValue.Over);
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
			this.ValueStatus = (Over.No == indicatorValue.Over) ? ValueStatus.Ok : ValueStatus.Over;
			// Derives the status from the raw judgement and the limits. With LowLimit 10 and
			// HighLimit 20, a non-OK record with value 5 is NgMinus and one with 25 is NgPlus. A
			// non-OK record with 15 fits neither case and throws, so loading the list fails.
			if (CompSts.OK == indicatorValue.CompSts)
			{
				// CompSts.OK = 0
				this.CompareStatus = CompareStatus.Ok;
			}
			else if (this.Value < this.LowLimit)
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
			this.Comment = indicatorValue.Comment;
		}

	}


	public partial class IndicatorValueSorter : IComparer
	{
		/// <summary>
		/// Integer columns are compared by subtraction, text by string.Compare, and dates and
		/// decimals by their Compare methods. An unknown column name throws NotSupportedException.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			IndicatorValueInfo info1 = x as IndicatorValueInfo;
			IndicatorValueInfo info2 = y as IndicatorValueInfo;
			int r = 0;

			switch (sortMemberPath)
			{
				case "Id":
					r = info1.Id - info2.Id;
					break;
				case "Number":
					r = info1.Number - info2.Number;
					break;
				case "DateTime":
					r = DateTime.Compare(info1.DateTime, info2.DateTime);
					break;
				case "Mode":
					r = string.Compare(info1.Mode, info2.Mode);
					break;
				case "Sensor":
					r = info1.Sensor - info2.Sensor;
					break;
				case "Work":
					r = info1.Work - info2.Work;
					break;
				case "Value":
					r = decimal.Compare(info1.Value, info2.Value);
					break;
				case "Unit":
					r = string.Compare(info1.Unit, info2.Unit);
					break;
				case "Hold":
					r = string.Compare(info1.Hold, info2.Hold);
					break;
				case "LowLimit":
					r = decimal.Compare(info1.LowLimit, info2.LowLimit);
					break;
				case "HighLimit":
					r = decimal.Compare(info1.HighLimit, info2.HighLimit);
					break;
				case "CompareStatus":
					r = (int)info1.CompareStatus - (int)info2.CompareStatus;
					break;
				default:
					throw new NotSupportedException(sortMemberPath);
			}
			// Descending reverses the column result only.
			if (this.direction == ListSortDirection.Descending) r = r * (-1);
			// The Id tie-break is applied after the reversal, so equal rows are always in
			// ascending Id order. For example, two Sensor-3 rows with Ids 7 and 5 sorted
			// descending give r = 7 - 5 = 2, and Id 5 comes first.
			if (this.sortMemberPath != "Id" && r == 0) r = info1.Id - info2.Id;
			return r;
		}

		#region Private Member
		private ListSortDirection direction;
		private string sortMemberPath;
		#endregion		// private member

	}
}
