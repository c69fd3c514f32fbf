/*
 * Attaches a daily-rolling file trace listener to a TraceSource and deletes that listener's old
 * log files. The constructor builds the listener and adds it to the given source. RemoveOld later
 * scans the log folder for files named name-yyyy-MM-dd.log, parses the date from each name and
 * deletes those older than Expiration, logging each outcome through the same source.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using Microsoft.VisualBasic.Logging;

namespace PELBEVAN.Utilities
{
	public class TraceLogFile
	{
		private static readonly TimeSpan defaultExpiration
			= TimeSpan.FromDays(90);

		private TraceSource defaultTraceSource;
		private FileLogTraceListener traceListener;
		private string name;
		private string location;
		private readonly string filePattern;
		private readonly string nameSuffix;
		private readonly string dateFormat;
		
		public TraceLogFile(
			string name,
			string location,
			TraceSource defaultTraceSource
		)
		{
			// An empty name is also rejected with ArgumentNullException.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException();
			}

			this.defaultTraceSource = defaultTraceSource;
			this.Expiration = defaultExpiration;
			this.name = name;
			this.location = location;
			filePattern = string.Format("{0}-????-??-??.log", name);
			nameSuffix = string.Format("{0}-", name);
			dateFormat = "yyyy-MM-dd";

			CreateListener();
			Assign(this.defaultTraceSource);
		}
		
		public TimeSpan Expiration
		{
			get;
			set;
		}
		
		private void CreateListener()
		{
			// トレースログファイル作成の初期化
			traceListener = new FileLogTraceListener(name);
			traceListener.BaseFileName = name;				// Listener名と同じ。traceFileName は使わない。
			traceListener.Location = LogFileLocation.Custom;
			traceListener.CustomLocation = location;
			traceListener.LogFileCreationSchedule = LogFileCreationScheduleOption.Daily;
			// With AutoFlush off, entries stay buffered until Flush is called.
			traceListener.AutoFlush = false;
			// On low disk space, messages are dropped instead of raising an error.
			traceListener.DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages;
		}

		public void Assign(TraceSource traceSource)
		{
			traceSource.Listeners.Add(traceListener);
		}

		public void Flush()
		{
			traceListener.Flush();
		}

		public void RemoveOld()
		{
			if (!Directory.Exists(location))
			{
				return;
			}

			foreach (var path in Directory.GetFiles(location, filePattern, SearchOption.TopDirectoryOnly))
			{
				DateTime createDate;

				// Strips the 'name-' prefix so that only the yyyy-MM-dd part is parsed.
				string dateString = Path.GetFileNameWithoutExtension(path).Substring(nameSuffix.Count());
				if (!DateTime.TryParseExact(dateString, dateFormat,
					null, DateTimeStyles.None, out createDate))
				{
					defaultTraceSource.TraceEvent(TraceEventType.Verbose, 0, "DateTime.TryParseExact()に失敗するトレースログ?:{0}", path);
					continue;
				}

				// The parsed date is midnight, so a file becomes eligible once a full Expiration
				// has passed since that midnight: with 90 days, a file from day D is deleted from
				// D+90 00:00.
				if (DateTime.Now - createDate < Expiration)
				{
					continue;
				}

				try
				{
					File.Delete(path);
					defaultTraceSource.TraceEvent(TraceEventType.Verbose, 0, "トレースログを消去しました。:{0}", path);
				}
				catch (Exception)
				{
					defaultTraceSource.TraceEvent(TraceEventType.Warning, 0, "トレースログの消去に失敗しました。:{0}", path);
				}
			}
		}
	}
}
