using System;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// [バッファリング制約のない版]
    /// <para>バッファの連番処理とロック処理を巻き取ったヘルパークラスです。</para>
    /// <para>１件ずつ、データのSetから、Pushしますが、</para>
    /// <para>内部で番号が連続しているか確認／バッファリング（格納件数に制限はありません）した中で、Actionの連鎖呼び出しを行う仕組みです。</para>
    /// </summary>
    /// <typeparam name="T">連番紐付きで格納するデータの型。</typeparam>
    public class SequentialPushHelper<T>
    {
        private ConcurrentDictionary<long, T> buffer;
        /// <summary>
        /// Push and Clear share this lock, so Action runs inside it, and a slow action blocks other
        /// pushers.
        /// </summary>
        private object lockObject = new object();

        public SequentialPushHelper()
        {
            this.buffer = new ConcurrentDictionary<long, T>();
        }

        /// <summary>
        /// NextNumber is an int compared with a long number, so numbers beyond int range never
        /// match and stay buffered forever.
        /// </summary>
        public int NextNumber { get; set; }

        public Action<T> Action { get; set; }

        public int BufferdItemsCount
        {
            [Pure]
            get
            {
                return this.buffer.Count;
            }
        }

        /// <summary>連番をリセットします。</summary>
        public void Clear()
        {
            lock (this.lockObject)
            {
                this.NextNumber = 0;
                this.buffer.Clear();
            }
        }

        /// <summary>写真番号とデータを内部リストに格納します。番号が抜けていた場合はリストの中でバッファリングを行い、不足分が登録されたらデータの出荷を行います。</summary>
        /// <param name="number">写真番号</param>
        /// <param name="item">格納するデータ</param>
        public void Push(long number, T item)
        {
            lock (this.lockObject)
            {
                // Only an exact match releases items; a number lower than NextNumber is buffered
                // and never released.
                if (this.NextNumber == number)
                {
                    // If Action throws, NextNumber is not advanced and the item is not buffered,
                    // so that number will not come back.
                    this.Action(item);
                    this.NextNumber++;
                }
                else
                {
                    // A duplicate number overwrites the earlier buffered item.
                    this.buffer[number] = item;
                }

                T bufferedItem;
                // Example: with NextNumber at 3 and 4 and 5 buffered, pushing 3 runs 3, 4 and
                // 5, and NextNumber becomes 6. A buffered item is removed only after its Action
                // returns, so one whose Action throws stays buffered and is retried on the next Push.
                while (this.buffer.TryGetValue(this.NextNumber, out bufferedItem))
                {
                    this.Action(bufferedItem);
                    this.buffer.TryRemove(this.NextNumber, out bufferedItem);
                    this.NextNumber++;
                }
            }
        }
    }
}
