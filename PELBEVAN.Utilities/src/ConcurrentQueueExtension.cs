namespace PELBEVAN.Utilities
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    /// <see cref="ConcurrentQueue&lt;T&gt;"/> に関する拡張メソッドを提供します。
    /// </summary>
    public static class ConcurrentQueueExtension
    {
        /// <summary>
        /// デキューを行いながら、コレクションを空にします。
        /// </summary>
        /// <typeparam name="T"><see cref="ConcurrentQueue&lt;T&gt;"/> の型パラメータ</typeparam>
        /// <param name="queue"><see cref="ConcurrentQueue&lt;T&gt;"/></param>
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            // The queue is emptied one item at a time; items enqueued by other threads during the
            // loop may also be removed.
            T item;
            while (queue.TryDequeue(out item)) ;
        }

        /// <summary>
        /// 引数の空白間隔でポーリングを行い、デキューします。<para/>
        /// キューに値が格納されるまでブロックするという、<see cref="BlockingCollection&lt;T&gt;"/> と同様の機能を提供します。
        /// </summary>
        /// <typeparam name="T"><see cref="ConcurrentQueue&lt;T&gt;"/> の型パラメータ</typeparam>
        /// <param name="queue"><see cref="ConcurrentQueue&lt;T&gt;"/></param>
        /// <param name="poolingInterval">ポーリングの空白時間</param>
        /// <returns>デキューした値</returns>
        public static T Dequeue<T>(this ConcurrentQueue<T> queue, TimeSpan poolingInterval)
        {
            T item;
            // This waits forever while the queue stays empty. A zero interval only yields the
            // thread, so the wait becomes a busy poll.
            while (!queue.TryDequeue(out item))
            {
                Thread.Sleep(poolingInterval);
            }

            return item;
        }
    }
}
