/*
 * Wraps BinaryWriter so that every overridden Write passes its data to the base writer, counts the
 * call, and flushes once the bytes written since the last flush reach AutoFlushBytes. Progress is
 * measured by comparing the underlying stream's Position with flushedPosition, which each flush
 * resets, so the stream must support Position. Seek always flushes and resets that mark as well.
 * Each Write and Seek runs inside a TimeMeasureScope whose callback logs a warning through
 * Common.logger when the call took at least WarningElapsed, and the warning reports both counters.
 */
namespace PELBEVAN.Utilities
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// 自動フラッシュが備わったバイナリ ライターを提供します。<para/>
    /// <c>System.IO.BinaryWriter</c> を継承していて、バイナリ データを書き込みます。
    /// （コンストラクタと Write 系メソッドの仕様・使用方法は <c>System.IO.BinaryWriter</c> と同じです。）
    /// </summary>
    public class AutoFlushBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// 最後にフラッシュを行ったときのストリーム位置です。
        /// </summary>
        private long flushedPosition;

        #region コンストラクタ

        /// <summary>
        /// Every constructor ends with Init, so WarningElapsed starts at 500 ms whichever overload
        /// is used, while AutoFlushBytes starts as null and auto-flush stays off until it is set.
        /// </summary>
        public AutoFlushBinaryWriter()
        {
            this.Init();
        }

        public AutoFlushBinaryWriter(Stream output)
            : base(output)
        {
            this.Init();
        }

        public AutoFlushBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        {
            this.Init();
        }

        public AutoFlushBinaryWriter(Stream output, Encoding encoding, bool leaveOpen)
            : base(output, encoding, leaveOpen)
        {
            this.Init();
        }

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        private void Init()
        {
            // 実時間の長期化によるコード実行速度の低減を、開発者が気づきやすくするため。
            this.WarningElapsed = TimeSpan.FromMilliseconds(500);
        }

        #endregion

        #region 自動フラッシュ ドライバー プロパティ

        /// <summary>
        /// 自動フラッシュを行うための書き込みバイト数を取得・設定します。<para/>
        /// <c>null</c> 値を取ると自動フラッシュを行いません。
        /// </summary>
        public long? AutoFlushBytes { get; set; }

        /// <summary>
        /// 今までに行った <c>Write()</c> メソッドの実行回数を取得します。
        /// </summary>
        public long WriteCount { get; set; }

        /// <summary>
        /// 今までに行ったフラッシュの回数を取得します。（<c>AutoFlushBytes</c> による自動実行分も含みます。）
        /// </summary>
        public long FlushCount { get; set; }

        /// <summary>
        /// 警告表示を行うための、メソッド実行時間を取得・設定します。<para/>
        /// 自動フラッシュ機能で実行時間を要した場合に、<c>Logger</c> による警告表示を行うために使用します。
        /// <para/>
        /// コンストラクタは既定値として、500ミリ秒を指示実行時間にします。
        /// <para/>
        /// <c>null</c> 値を取ると警告表示を行いません。
        /// </summary>
        public TimeSpan? WarningElapsed { get; set; }

        #endregion

        #region オーバーライド メソッド

        /// <summary>
        /// フラッシュを実行し、<c>FlushCount</c> および <c>flushedPosition</c> を更新します。
        /// </summary>
        private void _Flush()
        {
            // Flush runs first so that the Position read afterwards marks how far data has been
            // pushed to the stream; the byte count for the next auto-flush starts from that point.
            this.Flush();
            this.FlushCount++;
            this.flushedPosition = this.OutStream.Position;
        }

        /// <summary>
        /// 自動フラッシュ条件の成立するとき、フラッシュを実行します。
        /// </summary>
        private void FlushIfConditionIsMetWithWriteCountUp()
        {
            // WriteCount rises on every overridden Write, whether or not a flush follows.
            this.WriteCount++;
            // These are the bytes since the last flush: for example, flushedPosition 4096 and
            // Position 8200 give 4104.
            var bytesWrote = this.OutStream.Position - this.flushedPosition;
            // A null AutoFlushBytes makes the lifted comparison false, so no flush happens. With
            // AutoFlushBytes 4096 and 4104 bytes pending, it flushes and moves flushedPosition to
            // 8200. The check runs only after each whole write, so a single large write can pass
            // the threshold by any amount before the flush.
            if (this.AutoFlushBytes <= bytesWrote)
            {
                this._Flush();
            }
        }

        #endregion
        #region ロガー

        /// <summary>
        /// Builds the warning text, for example "[AutoFlushBinaryWriter.Write()] 612.500[msec] :
        /// WriteCount=10, FlushCount=2", with the elapsed milliseconds shown to three decimals.
        /// </summary>
        private string GetDebugString(string title, TimeMeasureScope tms)
        {
            return string.Format("[{0}] {1}[msec] : WriteCount={2}, FlushCount={3}", title, tms.Elapsed.TotalMilliseconds.ToString("F3"), this.WriteCount, this.FlushCount);
        }

        /// <summary>
        /// <c>Write()</c> メソッドのデバッグ機能です。
        /// </summary>
        /// <param name="tms"></param>
        private void DebugForWrite(TimeMeasureScope tms)
        {
            // A null WarningElapsed makes this comparison false, so nothing is logged; a call that
            // takes exactly WarningElapsed still warns.
            if (this.WarningElapsed <= tms.Elapsed)
            {
                Common.logger.WarnFormat(this.GetDebugString("AutoFlushBinaryWriter.Write()", tms));
            }
        }

        /// <summary>
        /// <c>Seek()</c> メソッドのデバッグ機能です。
        /// </summary>
        /// <param name="tms"></param>
        private void DebugForSeek(TimeMeasureScope tms)
        {
            if (this.WarningElapsed <= tms.Elapsed)
            {
                // Uses the same threshold and counters as the Write warning, but with the Seek
                // title so the two can be told apart in the log.
                Common.logger.WarnFormat(this.GetDebugString("AutoFlushBinaryWriter.Seek()", tms));
            }
        }
        #endregion
        #region Write メソッド

        public override void Write(bool value)
        {
            // The timed scope covers the base write and any flush it triggers, so time spent
            // flushing counts toward the warning threshold.
            using (new TimeMeasureScope(DebugForWrite))
            {
                // The base write runs before the check so that Position already includes the bytes
                // just written.
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(byte value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }


        public override void Write(byte[] buffer)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(buffer);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(byte[] buffer, int index, int count)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(buffer, index, count);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(char ch)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(ch);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(char[] chars)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(chars);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(char[] chars, int index, int count)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(chars, index, count);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(decimal value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(double value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(float value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(int value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(long value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(sbyte value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(short value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(string value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(uint value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(ulong value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        public override void Write(ushort value)
        {
            using (new TimeMeasureScope(DebugForWrite))
            {
                base.Write(value);
                this.FlushIfConditionIsMetWithWriteCountUp();
            }
        }

        #endregion

        #region Seek メソッド

        public override long Seek(int offset, SeekOrigin origin)
        {
            using (new TimeMeasureScope(DebugForSeek))
            { 
                // The position returned by the base Seek is kept and handed back after the flush.
                var result = base.Seek(offset, origin); ;
                // Flushing right after the move resets flushedPosition to the new position, so
                // bytes written before the seek never count toward the next auto-flush. FlushCount
                // also rises on every Seek.
                this._Flush();
                return result;
            }
        }

        #endregion
    }
}
