namespace PELBEVAN.Utilities
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// 生成から破棄までの経過時間を計測し、破棄したときにコールバックへ渡します。
    /// </summary>
    public sealed class TimeMeasureScope : IDisposable
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        private readonly Action<TimeMeasureScope> onDisposed;

        public TimeMeasureScope(Action<TimeMeasureScope> onDisposed)
        {
            this.onDisposed = onDisposed;
        }

        /// <summary>
        /// 計測した経過時間です。
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return this.stopwatch.Elapsed; }
        }

        public void Dispose()
        {
            if (!this.stopwatch.IsRunning)
            {
                return;
            }

            this.stopwatch.Stop();
            this.onDisposed?.Invoke(this);
        }
    }
}
