/*
 * Formats log lines from a timestamp, thread id, upper-case level, logger name and message, and
 * writes each line to every registered TraceListener. The public Debug to Fatal methods, their
 * exception overloads and the Format variants all reach the core WriteEntry. That method drops
 * entries below LoggingLevel and compares the level with AutoFlushLevel to decide whether to
 * flush. It then hands the line to all listeners in parallel, and each listener write gets one
 * retry when it throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// <para>簡易Logger</para>
    /// <para>log4netと存在被るのでTEACの環境限定でのみ使われる名称とします。</para>
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// The declared order is the severity order: WriteEntry compares levels with &lt; and
        /// &lt;=, so All lets every entry through and Off lies above every level the public methods
        /// use. Inserting or moving a member changes which entries are written and flushed.
        /// </summary>
        public enum LogLevels
        {
            All,
            Debug,
            Info,
            Warn,
            Error,
            Fatal,
            Off
        }

        /// <summary>
        /// Listeners are keyed by their Name, so appending a listener whose Name is already present
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<string, TraceListener> listeners;

        /// <summary>Debug/Info/Warn/Error/Fatalメソッドをコールした場合に、1件ごとにフラッシュするレベル。</summary>
        public LogLevels AutoFlushLevel { get; set; }

        /// <summary>Fileへのログ出力の名称(TraceListenerのName)</summary>
        public string Name { get; private set; }

        /// <summary>デフォルトのリスナを使いTraceの設定を読み込まないロガーを初期化します。</summary>
        /// <param name="name">ロガーの名称</param>
        /// <param name="loggingLevel">ログ出力レベル</param>
        /// <param name="autoFlushLevel">ログレベルがこの値以上の場合には、毎回フラッシュを呼び出します。</param>
        public Logger(string name, LogLevels loggingLevel = LogLevels.All, LogLevels autoFlushLevel = LogLevels.Off)
        {
            this.Name = name;
            this.LoggingLevel = loggingLevel;
            this.AutoFlushLevel = autoFlushLevel;
            this.listeners = new Dictionary<string, TraceListener>();
            // Every logger starts with a DefaultTraceListener; appending another listener with the
            // same Name replaces it.
            this.AppendListener(new DefaultTraceListener());
        }

        /// <summary>ログ出力レベル</summary>
        public LogLevels LoggingLevel { get; set; }

        /// <summary>
        /// A zero delay makes the retry follow at once, with Thread.Sleep(0) only giving up the
        /// rest of the time slice.
        /// </summary>
        private static readonly TimeSpan retryDelayForInternalError = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Two attempts in total, which is one retry per listener after a failed write.
        /// </summary>
        private const Int32 maxTryCount = 2;

        public void AppendListener(TraceListener listener)
        {
            this.listeners[listener.Name] = listener;
        }

        private StackFrame GetCallerStackFrame()
        {
            return null;
        }

        private void WriteEntry(LogLevels logLevel, object messageObject, StackFrame callerStackFrame)
        {
            // With LoggingLevel Info, Debug entries return here, while Info, Warn, Error and Fatal
            // entries pass. With Off, nothing sent by the public methods is written.
            if (logLevel < this.LoggingLevel)
                return;

            var timestamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
            var thread = Thread.CurrentThread.ManagedThreadId;
            var levleString = logLevel.ToString().ToUpper();
            var message = $"{timestamp} [{thread}] {levleString} {this.Name} - {messageObject}";
            // With the default AutoFlushLevel Off, no entry flushes. With Error, each Error and
            // Fatal entry is flushed at once, while Warn and lower are only written.
            var autoFlush = this.AutoFlushLevel <= logLevel;

            // Listeners are written concurrently, so one line can reach different listeners in any
            // order and on worker threads. Parallel.ForEach waits for all of them, so WriteEntry
            // returns only after every listener has been handled.
            Parallel.ForEach(listeners, pair =>
            {
                var listener = pair.Value;
                WriteListener(message, autoFlush, listener);
            });
        }


        /// <summary>TraceListenerへ記録を行います。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="autoFlush">Flushを実施するか</param>
        /// <param name="listener">対象のListener</param>
        static private void WriteListener(string message, bool autoFlush, TraceListener listener)
        {
            // If the first attempt throws, the error goes to Trace, the loop sleeps for zero time
            // and tries again. If the second attempt also throws, that is traced too and the loop
            // ends, so the entry is dropped for that listener only.
            for (var tryCount = 0; tryCount < maxTryCount; tryCount++)
            {
                try
                {
                    if (autoFlush) //AutoFlush = true;
                    {
                        // WriteLine and Flush share one try block, so when Flush throws, the retry
                        // writes the line again before flushing.
                        listener.WriteLine(message);
                        listener.Flush();
                    }
                    else
                    {
                        listener.WriteLine(message);
                    }
                    // A successful write leaves the loop here; without the break the line would be
                    // written maxTryCount times.
                    break;
                }
                catch (Exception ex)
                {
                    // 低頻度で起こる未知の例外へのリトライ施策
                    Trace.WriteLine($"(TraceListener's inner error[{tryCount}] = {ex.ToString()}");
                    Thread.Sleep(retryDelayForInternalError);
                }
            }
        }



        /// <summary>(所定のログレベルの場合には)ログを記録します。</summary>
        /// <param name="logLevel">指定したログのレベル</param>
        /// <param name="messageObject">ログ文字列</param>
        private void WriteEntry(LogLevels logLevel, object messageObject)
        {
            // The message object is passed through unchanged and becomes text only in the
            // interpolated line, where null becomes empty text.
            WriteEntry(logLevel, messageObject, this.GetCallerStackFrame());
        }

        /// <summary>(所定のログレベルの場合には)ログを記録します。</summary>
        /// <param name="logLevel">指定したログのレベル</param>
        /// <param name="messageObject">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        private void WriteEntry(LogLevels logLevel, object messageObject, Exception ex)
        {
            // Builds a two-part message: the message text on its own line, followed by the
            // exception's ToString with its stack trace. This is done before the level check, and
            // message and ex must both be non-null because ToString is called on them.
            var logString = new StringBuilder();
            logString.AppendLine(messageObject.ToString());
            // IOException entries are prefixed with their HResult as eight hex digits; an HResult
            // of 32 prints as 0x00000020.
            if (ex is System.IO.IOException)
                logString.AppendFormat("(IO例外:0x{0:X8}) ", ex.HResult);
            logString.Append(ex.ToString());

            this.WriteEntry(logLevel, logString.ToString(), this.GetCallerStackFrame());
        }

        /// <summary>
        /// 所定のレベルでログを記録します (文字列フォーマット版です)。
        /// </summary>
        /// <param name="logLevel">指定したログのレベル</param>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        /// <exception cref="ArgumentNullException"><para><paramref name="format">format</paramref> には ユーザー形式 または書式なしで 無効な null を代入できません。</para></exception>
        /// <exception cref="FormatException"><paramref name="format">format</paramref> が有効な書式ではありません。</exception> 
        private void WriteEntryFormat(LogLevels logLevel, string format, params object[] args)
        {
            // string.Format runs before the level check, so a malformed format string throws
            // FormatException even for entries that would be filtered out.
            var message = string.Format(format, args);
            this.WriteEntry(logLevel, message, this.GetCallerStackFrame());
        }

        /// <summary><para>[メッセージ公開版] ログを記録します。</para>ログ出力レベルがDebugの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        public void Debug(object message)
        {
            // Each public method only chooses the level; the filtering against LoggingLevel
            // happens in the core WriteEntry.
            this.WriteEntry(LogLevels.Debug, message);
        }

        /// <summary><para>[メッセージ公開版] ログを記録します。</para>ログ出力レベルがInfoの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        public void Info(object message)
        {
            this.WriteEntry(LogLevels.Info, message);
        }

        /// <summary><para>[メッセージ公開版] ログを記録します。</para>ログ出力レベルがWarnの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        public void Warn(object message)
        {
            this.WriteEntry(LogLevels.Warn, message);
        }

        /// <summary><para>[メッセージ公開版] ログを記録します。</para>ログ出力レベルがErrorの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        public void Error(object message)
        {
            this.WriteEntry(LogLevels.Error, message);
        }

        /// <summary><para>[メッセージ公開版] ログを記録します。</para>ログ出力レベルがFatalの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        public void Fatal(object message)
        {
            this.WriteEntry(LogLevels.Fatal, message);
        }

        /// <summary><para>[メッセージ／例外メッセージ公開版] ログを記録します。</para>ログ出力レベルがDebugの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        public void Debug(object message, Exception ex)
        {
            this.WriteEntry(LogLevels.Debug, message, ex);
        }

        /// <summary><para>[メッセージ／例外メッセージ公開版] ログを記録します。</para>ログ出力レベルがInfoの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        public void Info(object message, Exception ex)
        {
            this.WriteEntry(LogLevels.Info, message, ex);
        }

        /// <summary><para>[メッセージ／例外メッセージ公開版] ログを記録します。</para>ログ出力レベルがWarnの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        public void Warn(object message, Exception ex)
        {
            this.WriteEntry(LogLevels.Warn, message, ex);
        }

        /// <summary><para>[メッセージ／例外メッセージ公開版] ログを記録します。</para>ログ出力レベルがErrorの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        public void Error(object message, Exception ex)
        {
            this.WriteEntry(LogLevels.Error, message, ex);
        }

        /// <summary><para>[メッセージ／例外メッセージ公開版] ログを記録します。</para>ログ出力レベルがFatalの場合に出力されます。</summary>
        /// <param name="message">ログ文字列</param>
        /// <param name="ex">対象の例外</param>
        public void Fatal(object message, Exception ex)
        {
            this.WriteEntry(LogLevels.Fatal, message, ex);
        }

        /// <summary>
        /// <para> [文字列フォーマット版] 所定のログレベルDebugの場合にログを記録します。</para>
        /// </summary>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        public void DebugFormat(string format, params object[] args)
        {
            this.WriteEntryFormat(LogLevels.Debug, format, args);
        }

        /// <summary>
        /// <para> [文字列フォーマット版] 所定のログレベルInfoの場合にログを記録します。</para>
        /// </summary>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        public void InfoFormat(string format, params object[] args)
        {
            this.WriteEntryFormat(LogLevels.Info, format, args);
        }

        /// <summary>
        /// <para> [文字列フォーマット版] 所定のログレベルWarnの場合にログを記録します。</para>
        /// </summary>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        public void WarnFormat(string format, params object[] args)
        {
            this.WriteEntryFormat(LogLevels.Warn, format, args);
        }

        /// <summary>
        /// <para> [文字列フォーマット版] 所定のログレベルErrorの場合にログを記録します。</para>
        /// </summary>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        public void ErrorFormat(string format, params object[] args)
        {
            this.WriteEntryFormat(LogLevels.Error, format, args);
        }

        /// <summary>
        /// <para> [文字列フォーマット版] 所定のログレベルFatalの場合にログを記録します。</para>
        /// </summary>
        /// <param name="format">フォーマット文字列</param>
        /// <param name="args">フォーマット対象の <see cref="args"/> 配列</param>
        public void FatalFormat(string format, params object[] args)
        {
            this.WriteEntryFormat(LogLevels.Fatal, format, args);
        }
    }
}
