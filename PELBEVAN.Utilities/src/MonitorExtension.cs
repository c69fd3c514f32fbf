using System;
using System.Threading;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// <para>Monitorクラスの補完拡張</para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// メインスレッドである Form／WPF(UIThread) で Wait／Waitする時には、
    /// 他スレッドからの SendMessage の受信に起因するデッドロック、および、
    /// 他スレッド（ Task/Thread ）からのUIメソッドコール（Winformの Invokeや
    /// WPFの Dispatcher.Invoke経由等）のデッドロックの懸念があります。
    /// </para>
    /// </remarks>
    public static class MonitorExtension
    {
        /// <summary>
        /// Wait／Waitする インターバル（ミリ秒）を取得／設定します。
        /// </summary>
        public static int Interval = 50;

        /// <summary>オブジェクトのロックを保持したまま、指定したキャンセル トークンのキャンセル状態を監視します。</summary>  
        /// <param name="lockObject">対象のオブジェクト。</param>
        /// <param name="cancellationToken">このタスクに割り当てられた <see cref="CancellationToken"/>。</param>      
        public static void Wait(object lockObject, CancellationToken cancellationToken)
        {
            // The loop polls in Interval-sized slices so cancellation is seen within about 50 ms;
            // it returns only when a Pulse arrives, and the caller must already hold the lock.
            while (!Monitor.Wait(lockObject, TimeSpan.FromMilliseconds(Interval)))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>オブジェクトのロックを保持したまま、指定した <see cref="TimeSpan"/>および  <see cref="CancellationToken">キャンセル トークン</see> のキャンセル状態を監視します。</summary>  
        /// <param name="lockObject">対象のオブジェクト。</param>
        /// <param name="timeoutTimeSpan">監視の終了時刻を表す <see cref="TimeSpan">TimeSpanの値</see></param>
        /// <param name="cancellationToken">このタスクに割り当てられた <see cref="CancellationToken"/>。</param>      
        /// <returns>監視が終了する場合は true。それ以外の場合は false。</returns>
        /// <remarks>0ミリ秒以上のTimeSpanか Timeout.InfiniteTimeSpan（-1ミリ秒の TimeSpan）を指定する必要があります。</remarks>    
        /// <exception cref="ArgumentOutOfRangeException">timeoutTimeSpanが負（Timeout.InfiniteTimeSpanを除く）の場合。</exception>
        public static bool Wait(object lockObject, TimeSpan timeoutTimeSpan, CancellationToken cancellationToken)
        {
            // Zero is allowed, and it still waits one full Interval before it can time out.
            if (timeoutTimeSpan < TimeSpan.Zero && timeoutTimeSpan != Timeout.InfiniteTimeSpan)
            {
                throw new ArgumentOutOfRangeException();
            }

            // DateTime.Now follows changes to the wall clock, so adjusting the clock shortens or
            // lengthens the timeout.
            DateTime initialTime = DateTime.Now;

            while (!Monitor.Wait(lockObject, TimeSpan.FromMilliseconds(Interval)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                TimeSpan elapsedTime = DateTime.Now - initialTime;
                // The timeout is checked only between slices, so the actual wait can run over by
                // up to one Interval.
                if (timeoutTimeSpan != Timeout.InfiniteTimeSpan && timeoutTimeSpan <= elapsedTime)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>オブジェクトのロックを保持したまま、  指定した<see cref="Int32"/>および  <see cref="CancellationToken">キャンセル トークン</see> のキャンセル状態を監視します。</summary>  
        /// <param name="lockObject">対象のオブジェクト。</param>
        /// <param name="timeoutInMilliSeconds">監視の終了時間を表す自然数もしくは Timeout.Infinite</param>
        /// <param name="cancellationToken">このタスクに割り当てられた <see cref="CancellationToken"/>。</param>      
        /// <returns>監視が終了する場合は true。それ以外の場合は false。</returns>
        /// <remarks>timeoutInMilliSecondsは 0以上の値か Timeout.Infinite（-1）を指定する必要があります。</remarks>    
        /// <exception cref="ArgumentOutOfRangeException">timeout が 0 より小さい（Timeout.Infinite を除く）場合。</exception>
        public static bool Wait(object lockObject, int timeoutInMilliSeconds, CancellationToken cancellationToken)
        {
            if (timeoutInMilliSeconds < 0 && timeoutInMilliSeconds != Timeout.Infinite)
            {
                throw new ArgumentOutOfRangeException();
            }

            // -1 maps to InfiniteTimeSpan, which the overload above treats as waiting with no time
            // limit.
            TimeSpan timeoutTimeSpan = (timeoutInMilliSeconds == Timeout.Infinite) ?
                Timeout.InfiniteTimeSpan :
                TimeSpan.FromMilliseconds(timeoutInMilliSeconds);
            return Wait(lockObject, timeoutTimeSpan, cancellationToken);
        }
    }
}
