/*
 * Formats dates and times with a chosen day/month/year order and rounds times to whole seconds. A
 * static table maps each DateNotation to a custom format string. The parameterless methods read
 * the process-wide DefaultDateNotation on every call, so changing it affects all later formatting.
 */
using System;
using System.Collections.Generic;

namespace PELBEVAN.Utilities.DateTimeHelper
{
	using EnumHelper;

	public static class DateTimeExtention
	{
		private static readonly IReadOnlyDictionary<DateNotation, string> dateNotationTable;

		static DateTimeExtention()
		{
			dateNotationTable = new Dictionary<DateNotation, string>()
			{
				{DateNotation.YYYYMMDD, "yyyy/MM/dd"},
				{DateNotation.MMDDYYYY, "MM/dd/yyyy"},
				{DateNotation.DDMMYYYY, "dd/MM/yyyy"},
				{DateNotation.YYMMDD, "yy/MM/dd"},
				{DateNotation.MMDDYY, "MM/dd/yy"},
				{DateNotation.DDMMYY, "dd/MM/yy"},
			};

			DefaultDateNotation = DateNotation.YYYYMMDD;
		}
		
		
		public static DateNotation DefaultDateNotation
		{
			get;
			set;
		}
		

		public static string DateFormat
		{
			// A DateNotation value not in the table, such as a byte cast outside the six members,
			// throws KeyNotFoundException.
			get { return dateNotationTable[DefaultDateNotation]; }
		}

		/// <summary>
		/// In custom formats, '/' and ':' are replaced by the current culture's separators, and HH
		/// is the 24-hour clock.
		/// </summary>
		const string timeFormat = "HH:mm:ss";

		public static string TimeFormat
		{
			get { return timeFormat; }
		}

		public static string DateTimeFormat
		{
			get { return DateFormat + " " + TimeFormat; }
		}

		private static string GetDateStringFormat(DateNotation dateNotation)
		{
			return dateNotationTable[dateNotation];
		}

		private static string GetDateTimeStringFormat(DateNotation dateNotation)
		{
			return GetDateStringFormat(dateNotation) + " " + timeFormat;
		}

		public static string ToCustomDateString(this DateTime dateTime)
		{
			return dateTime.ToString(DateFormat);
		}

		
		public static string ToCustomDateString(this DateTime dateTime, DateNotation dateNotation)
		{
			return dateTime.ToString(GetDateStringFormat(dateNotation));
		}

		
		public static string ToCustomString(this DateTime dateTime)
		{
			return dateTime.ToString(DateTimeFormat);
		}

		
		public static string ToCustomString(this DateTime dateTime, DateNotation dateNotation)
		{
			return dateTime.ToString(GetDateTimeStringFormat(dateNotation));
		}

		
		public static DateTime RoundSecond(this DateTime value)
		{
			// Milliseconds of 500 or more add one second. 12:00:00.500 gives 12:00:01,
			// 12:00:00.499 gives 12:00:00, and 23:59:59.700 rolls into the next day. The rebuilt
			// value has DateTimeKind.Unspecified.
			int second = (value.Millisecond >= 500) ? 1 : 0;
			return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second) + TimeSpan.FromSeconds(second);
		}
	}


	public enum DateNotation
		: byte
	{
		[Description("YYYY/MM/DD")]
		YYYYMMDD,

		[Description("MM/DD/YYYY")]
		MMDDYYYY,

		[Description("DD/MM/YYYY")]
		DDMMYYYY,

		[Description("YY/MM/DD")]
		YYMMDD,

		[Description("MM/DD/YY")]
		MMDDYY,

		[Description("DD/MM/YY")]
		DDMMYY,
	};
}
