namespace PELBEVAN.Utilities
{
    using System.Collections.Concurrent;

    /// <summary>
    /// <see cref="BlockingCollection&lt;T&gt;"/> に関する拡張メソッドを提供します。
    /// </summary>
    public static class BlockingCollectionExtension
    {
        /// <summary>
        /// 取り出しを行いながら、コレクションを空にします。
        /// </summary>
        /// <typeparam name="T"><see cref="BlockingCollection&lt;T&gt;"/> の型パラメータ</typeparam>
        /// <param name="blockingCollection"><see cref="BlockingCollection&lt;T&gt;"/></param>
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            // The loop keeps taking until TryTake fails, so items added concurrently may also be
            // removed, and it never blocks on an empty collection.
            T item;
            while (blockingCollection.TryTake(out item)) ;
        }
    }
}
