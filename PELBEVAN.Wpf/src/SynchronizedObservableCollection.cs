using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// 排他制御を可能にしたObservableCollectionです。
    /// 初期化時にDispatcherを指定することで、生成先のスレッドと
    /// プロパティ変更通知すべきスレッドが異なるとき、
    /// プロパティ変更通知を実行すべきスレッドと同じスレッドでSyncできます。
    /// </summary>
    public class SynchronizedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The same lock object is passed to WPF, so code that changes the collection from other
        /// threads must lock on LockObject.
        /// </summary>
        public object LockObject { get; } = new object();

        public SynchronizedObservableCollection() => Initialize();
        public SynchronizedObservableCollection(IEnumerable<T> collection) : base(collection) => Initialize();
        public SynchronizedObservableCollection(List<T> list) : base(list) => Initialize();


        private void Initialize()
        {
            // The sync is registered with the application's (UI) dispatcher, also when the collection
            // is constructed on a worker thread; without an application, the calling thread's is used.
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (dispatcher == null)
            {
                throw new InvalidOperationException("Dispatcher not found.");
            }

            if (dispatcher.Thread == Thread.CurrentThread)
            {
                // Registration has to happen on the dispatcher's own thread, which is why the
                // other branch marshals the call with Invoke.
                BindingOperations.EnableCollectionSynchronization(this, LockObject);
            }
            else
            {
                dispatcher.Invoke(new Action(() => BindingOperations.EnableCollectionSynchronization(this, LockObject)));
            }
        }
    }
}
