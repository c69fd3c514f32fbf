using System.Collections.Generic;
using System.Linq;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// <para>一定の容量を持ち、容量を超える場合は、先頭の要素を削除するコレクションクラスです。</para>
    /// </summary>
    /// <typeparam name="T">リストの要素の型。</typeparam>
    public class FixedSizeList<T> : List<T>
    {
        /// <summary>
        /// 指定の容量で <see cref="FixedSizeList&lt;T&gt;"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="capacity">リストが格納できる要素の最大数。</param>
        public FixedSizeList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// コレクションの残りのスペースを取得します。
        /// </summary>
        private int FreeSpace
        {
            // Capacity can grow if the inherited Insert or the base Add is reached through a
            // List<T> reference, so the size limit holds only through these new methods.
            get { return this.Capacity - this.Count; }
        }

        /// <summary>
        /// 要素をリストの末尾に追加します。
        /// フルの場合は、先頭の要素を一つ削除します。
        /// </summary>
        /// <param name="item">追加する要素。</param>
        public new void Add(T item)
        {
            // Because the methods are hidden with new rather than overridden, a caller typed as
            // List<T> bypasses this eviction.
            if (FreeSpace == 0)
            {
                this.RemoveAt(0);
            }

            base.Add(item);
        }

        /// <summary>
        /// リストの末尾に、指定したコレクションの要素を追加
        /// 領域不足時には、空きが出来るよう先頭の要素を削除します。
        /// </summary>
        /// <param name="collection">新しい要素としてリストの末尾に追加するコレクション。</param>
        public new void AddRange(IEnumerable<T> collection)
        {
            // The sequence is copied first, since Count() and AddRange each walk it and a
            // single-pass sequence would lose its items.
            collection = collection.ToList();
            int collectionCount = collection.Count();

            if (this.Capacity < collectionCount)
            {
                throw new System.InvalidOperationException("キューの容量を超えたサイズのコレクションは追加出来ません。");
            }

            if (this.FreeSpace < collectionCount)
            {
                int removeRequestedSpace = collectionCount - this.FreeSpace;
                // Example: capacity 5, count 4, adding 3 gives free space 1, so 2 items are
                // removed from the front.
                this.RemoveRange(0, removeRequestedSpace);
            }

            base.AddRange(collection);
        }
    }
}
