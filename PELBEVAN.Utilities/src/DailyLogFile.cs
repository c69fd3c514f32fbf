/*
 * Sets up a daily-rotating FileLogTraceListener in a given folder and tidies that folder's old
 * logs. The constructor fixes the name-based search patterns and creates the listener. Assign adds
 * the listener to a TraceSource, and AutoFlush reads and writes the listener's own setting.
 * RemoveOld first deletes zipped logs whose file-name date is at least Expiration old, then zips
 * and deletes plain logs that are at least PackingDelaySpan old. Both passes take the date from
 * the file name, not from file times, and they log per-file failures rather than throw.
 */
namespace PELBEVAN.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Microsoft.VisualBasic.Logging;

    /// <summary>
    /// 日別ログファイル（日付は西暦）を、<see cref="TraceSource"/> にアサインし、<br/>
    /// ログ情報を出力します。
    /// </summary>
    public class DailyLogFile
    {
        private string name;

        private string location;

        /// <summary>
        /// Matches the listener's daily files: the name "App" gives "App-????-??-??*.log", which
        /// covers names such as App-&lt;date&gt;.log and App-&lt;date&gt;-1.log.
        /// </summary>
        private readonly string filePattern;

        private readonly string zippedFilePattern;

        private readonly string nameSuffix;

        private readonly string dateFormat;

        private static readonly TimeSpan defaultExpiration = new TimeSpan(90, 0, 0, 0);

        private static readonly TimeSpan defaultPackingDelaySpan = new TimeSpan(2, 0, 0, 0);

        /// <summary>
        /// DailyLogFile を初期化します。
        /// </summary>
        /// <param name="name">ログ名称</param>
        /// <param name="location">出力先フォルダーの絶対パス</param>
        public DailyLogFile(string name, string location)
        {
            // Null and empty names are both rejected with ArgumentNullException, because the name
            // forms the file prefix and both patterns; location is not checked here.
            if(string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException();
            }

            this.Expiration = DailyLogFile.defaultExpiration;
            this.PackingDelaySpan = DailyLogFile.defaultPackingDelaySpan;

            this.name = name;
            this.location = location;

            // ----------------------------------------------

            this.filePattern = string.Format("{0}-????-??-??*.log", this.name);
            this.zippedFilePattern = this.filePattern + ".zip";
            // This is the text before the date in each file name, and its length is what both
            // passes cut off to reach the date.
            this.nameSuffix = string.Format("{0}-", this.name);
            this.dateFormat = "yyyy-MM-dd";

            // ----------------------------------------------

            this.CreateListener();
        }

        /// <summary>
        /// 作成をした <see cref="TraceListener"/> を取得します。
        /// </summary>
        public TraceListener TraceListener { get; private set; }

        /// <summary>
        /// どの時点より前の日のログを消去するかを指示する、<br/>
        /// 日付の <see cref="TimeSpan"/> を取得・設定します。<para/>
        /// 規定値は 90 日です。<br/>
        /// 例 : 今日の日付から 90 日以前のファイルを削除する。
        /// </summary>
        public TimeSpan Expiration { get; set; }

        /// <summary>
        /// ZIP圧縮を行うまでに十分な時間の幅を取得・設定します。<para/>
        /// これは目安であり、RemoveOld メソッドの実行時間の影響を受けます。<br/>
        /// 規定値は 2 日です。<br/>
        /// 例 : (1) ログ出力時刻: 2014-03-02 10:16 → (2) PackingDelaySpan: 2日 → (3) ZIP圧縮の開始時刻: 2014-03-05 01:00
        /// </summary>
        public TimeSpan PackingDelaySpan { get; set; }

        #region プライベートメソッド

        /// <summary>
        /// FileLogTraceListener を作成します
        /// </summary>
        private void CreateListener()
        {
            var listener = new FileLogTraceListener(this.name);

            listener.BaseFileName = this.name;
            listener.Location = LogFileLocation.Custom;
            listener.CustomLocation = this.location;
            // Daily scheduling puts the yyyy-MM-dd date into each file name, and both clean-up
            // passes parse that date.
            listener.LogFileCreationSchedule = LogFileCreationScheduleOption.Daily;
            // Output is buffered at first; the AutoFlush property below can switch this.
            listener.AutoFlush = false;
            // When disk space runs out, messages are dropped instead of raising errors. Each file
            // is capped at 100 * 1024 * 1024 = 104,857,600 bytes.
            listener.DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages;
            listener.MaxFileSize = 100 * 1024 * 1024;

            this.TraceListener = listener;
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 日別ログ ファイルを、<see cref="TraceSource"/> にアサインします。<para/>
        /// <c>IDisposable</c> 系の資源を破棄することはありません。アサイン後に使用するのは<c>TraceSource</c> だけです。
        /// </summary>
        /// <param name="traceSource">アサイン先の <see cref="TraceSource"/></param>
        public void Assign(TraceSource traceSource)
        {
            // The listener object itself is added, so a later change to AutoFlush affects what
            // this TraceSource writes.
            traceSource.Listeners.Add(this.TraceListener);
        }

        /// <summary>
        /// どの時点より前の日のファイル（<see cref="Expiration"/>）を削除します。
        /// </summary>
        private void RemoveOldZippedFiles()
        {
            foreach (var file in Directory.EnumerateFiles(this.location, this.zippedFilePattern, SearchOption.TopDirectoryOnly))
            {
                // Strips two extensions: App-<date>.log.zip becomes App-<date>.log, then
                // App-<date>.
                var fileNameNotZipped = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(file));

                var dateString = fileNameNotZipped.Substring(this.nameSuffix.Count());
                // A suffix after the date, joined by '-', is cut off, so "<date>-1" keeps only the
                // ten date characters.
                if (this.dateFormat.Length < dateString.Length && dateString[this.dateFormat.Length] == '-')
                {
                    dateString = dateString.Substring(0, this.dateFormat.Length);
                }

                // ----------------------------------------------

                DateTime dt;
                // The file names carry Gregorian dates, so they are parsed with the invariant culture;
                // file names that do not parse are logged and skipped, not deleted.
                if (!DateTime.TryParseExact(dateString, this.dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    Common.logger.WarnFormat("[ログ:削除] 日時パース失敗 : File={0}", file);
                    continue;
                }

                // ----------------------------------------------

                if (this.Expiration <= DateTime.Now - dt)
                {
                    // A failed delete is logged, and the loop moves on to the next file.
                    try
                    {
                        Common.logger.DebugFormat("[ログ:削除] 開始 : File={0}", file);
                        File.Delete(file);
                        Common.logger.DebugFormat("[ログ:削除] 完了 : File={0}", file);
                    }
                    catch (Exception ex)
                    {
                        Common.logger.Error("[ログ:削除] 失敗", ex);
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="PackingDelaySpan"/> 以上前のログファイルを ZIP 圧縮化します。
        /// </summary>
        public void PackOldPlainTextFiles()
        {
            foreach (var file in Directory.EnumerateFiles(this.location, this.filePattern, SearchOption.TopDirectoryOnly))
            {
                // Only one extension (.log) is removed here, because plain files carry no .zip.
                var dateString = Path.GetFileNameWithoutExtension(file).Substring(this.nameSuffix.Count());
                if (this.dateFormat.Length < dateString.Length && dateString[this.dateFormat.Length] == '-')
                {
                    dateString = dateString.Substring(0, this.dateFormat.Length);
                }

                // ----------------------------------------------

                DateTime dt;
                if (!DateTime.TryParseExact(dateString, this.dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    Common.logger.WarnFormat("[ログ:ZIP圧縮] 日時パース失敗 : File={0}", file);
                    continue;
                }

                // ----------------------------------------------

                if (this.PackingDelaySpan <= DateTime.Now - dt)
                {
                    var packedFile = file + ".zip";

                    // An existing zip with the target name is left alone, and so is the plain
                    // file; ZipFile.Open in Create mode would fail on it otherwise.
                    if (File.Exists(packedFile))
                    {
                        Common.logger.WarnFormat("[ログ:ZIP圧縮] スキップ : 既にZIP圧縮されたファイルが存在します。: File={0}", packedFile);
                        continue;
                    }

                    try
                    {
                        Common.logger.DebugFormat("[ログ:ZIP圧縮] 開始 : File={0}", file);
                        // Delete follows Pack, so if packing throws, the plain file stays for the
                        // next run. If the delete fails, the zip remains and later runs skip that
                        // file with a warning.
                        EasyZipFile.Pack(file);
                        File.Delete(file);
                        Common.logger.DebugFormat("[ログ:ZIP圧縮] 完了 : File={0}", file);
                    }
                    catch (Exception ex)
                    {
                        Common.logger.Error("[ログ:ZIP圧縮] 失敗", ex);
                    }
                }
            }
        }

        #endregion

        #region パブリックインスタンスプロパティ

        /// <summary>
        /// フラッシュを自動で行うかを取得・設定します。<para/>
        /// これを使用するときは、<see cref="Assign"/> メソッドを実行したあとにアクセスしてください。<para/>
        /// 使用例は以下の通りです。<para/>
        /// <c>
        /// var target = new DailyLogFile("XXX", location);
        /// target.Assign(TraceSource);
        /// target.AutoFlush = true;
        /// </c>
        /// </summary>
        public bool AutoFlush
        {
            get
            {
                // The cast succeeds because CreateListener is the only place that sets
                // TraceListener.
                return (this.TraceListener as FileLogTraceListener).AutoFlush;
            }

            set
            {
                (this.TraceListener as FileLogTraceListener).AutoFlush = value;
            }
        }
        #endregion

        #region 共通

        /// <summary>
        /// 削除とZIP圧縮化を行います。
        /// </summary>
        public void RemoveOld()
        {
            // A missing or null folder ends the call without logging.
            if (!Directory.Exists(this.location))
            {
                return;
            }

            Common.logger.Debug("[ログ:整理] 開始");

            // !!!----------------------------------!!!
            // ZIP圧縮を先に処理すると、日付の見分けがつかなくなる。
            // !!!----------------------------------!!!

            this.RemoveOldZippedFiles();
            // Zips made in this pass are checked for expiry only by the next RemoveOld call.
            this.PackOldPlainTextFiles();

            Common.logger.Debug("[ログ:整理] 完了");
        }

        #endregion
    }
}
