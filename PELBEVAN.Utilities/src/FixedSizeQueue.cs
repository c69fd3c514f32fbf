/*
 * Keeps a queue of at most the constructor's capacity: the new Enqueue dequeues the oldest item
 * when Count reaches Capacity, so the newest items remain.
 */
using System.Collections.Generic;

namespace PELBEVAN.Utilities
{
    public class FixedSizeQueue<T> : Queue<T>
    {
        public FixedSizeQueue(int capacity) : base(capacity)
        {
            this.Capacity = capacity;
        }


        public int Capacity { get; private set; }
        public bool AutoDelete { get; set; }

        public new void Enqueue(T item)
        {
            if (this.Count == this.Capacity)
            {
                this.Dequeue();
            }

            base.Enqueue(item);
        }
    }
}
