/*
 * Checks the insertion-ordered dictionary, the lists and queues that drop their oldest items past
 * a fixed size, the helper that releases numbered items in number order, and queue extensions for
 * clearing and waiting.
 */
namespace Tests.Utilities
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PELBEVAN.Utilities;
    using PELBEVAN.Utilities.Collections;
    using PELBEVAN.Utilities.EnumeratorHelper;
    using Xunit;

    public class CollectionTests
    {
        [Fact]
        public void OrderedDictionaryKeepsInsertionOrder()
        {
            // Trace: c,a,b; Insert at 1 gives c,d,a,b; setting a changes only its value;
            // RemoveAt(0) drops c, leaving d,a,b with 4,20,3.
            var dictionary = new OrderedDictionary<string, int> { { "c", 1 }, { "a", 2 }, { "b", 3 } };
            dictionary.Insert(1, "d", 4);
            dictionary["a"] = 20;
            dictionary.RemoveAt(0);

            Assert.Equal(new[] { "d", "a", "b" }, dictionary.Keys);
            Assert.Equal(new[] { 4, 20, 3 }, dictionary.Values);
            // An int index is a position, so [2] is the value of b.
            Assert.Equal(3, dictionary[2]);
            // Setting an unknown key throws instead of adding it.
            Assert.Throws<KeyNotFoundException>(() => dictionary["x"] = 0);
            Assert.Throws<ArgumentException>(() => dictionary.Add("a", 0));
        }

        [Fact]
        public void FixedSizeCollectionsDropTheOldestItems()
        {
            // Capacity 3: adding 4 pushes out 1.
            var list = new FixedSizeList<int>(3) { 1, 2, 3, 4 };
            Assert.Equal(new[] { 2, 3, 4 }, list);
            list.AddRange(new[] { 5, 6 });
            Assert.Equal(new[] { 4, 5, 6 }, list);
            // A range longer than the capacity is refused instead of keeping its last three.
            Assert.Throws<InvalidOperationException>(() => list.AddRange(new[] { 1, 2, 3, 4 }));
            // The same pair as a plain sequence rather than an array also drops the oldest: 4,5,6
            // becomes 6,7,8.
            list.AddRange(new[] { 7, 8 }.ToIEnumerable<int>());
            Assert.Equal(new[] { 6, 7, 8 }, list);

            var queue = new FixedSizeQueue<int>(2);
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);
            Assert.Equal(new[] { 2, 3 }, queue);
        }

        [Fact]
        public void SequentialPushHelperReleasesItemsInNumberOrder()
        {
            var released = new List<string>();
            var helper = new SequentialPushHelper<string> { Action = released.Add };
            // Items 2 and 1 wait in the buffer because the next expected number is 0.
            helper.Push(2, "c");
            helper.Push(1, "b");
            Assert.Empty(released);

            // Number 0 releases itself and then the buffered 1 and 2 in order, leaving the next
            // number at 3.
            helper.Push(0, "a");
            Assert.Equal(new[] { "a", "b", "c" }, released);
            Assert.Equal(3, helper.NextNumber);
            Assert.Equal(0, helper.BufferdItemsCount);
        }

        [Fact]
        public void SequentialPushHelperKeepsABufferedItemWhoseActionThrew()
        {
            var released = new List<string>();
            var failOnce = true;
            var helper = new SequentialPushHelper<string>();
            helper.Action = x =>
            {
                if (x == "b" && failOnce)
                {
                    failOnce = false;
                    throw new InvalidOperationException();
                }

                released.Add(x);
            };
            helper.Push(1, "b");
            // Pushing 0 releases "a", then the action throws on the buffered "b", and the
            // exception reaches the caller.
            Assert.Throws<InvalidOperationException>(() => helper.Push(0, "a"));

            // The next push retries "b" before "c", so an item whose action threw is kept, not
            // lost.
            helper.Push(2, "c");
            Assert.Equal(new[] { "a", "b", "c" }, released);
            Assert.Equal(3, helper.NextNumber);
        }

        [Fact]
        public void QueueExtensionsClearAndWaitForItems()
        {
            var queue = new ConcurrentQueue<int>(new[] { 1, 2 });
            queue.Clear();
            Assert.True(queue.IsEmpty);

            var blocking = new BlockingCollection<int> { 1, 2 };
            blocking.Clear();
            Assert.Empty(blocking);

            Task.Delay(50).ContinueWith(_ => queue.Enqueue(7));
            // The 5 ms argument is shorter than the 50 ms delay, yet Dequeue still returns 7, so
            // it does not give up after that span.
            Assert.Equal(7, queue.Dequeue(TimeSpan.FromMilliseconds(5)));
        }
    }
}
