/*
 * A thread-safe queue that drops its oldest items once it holds more than Limit, used to keep only
 * the most recent log events.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace CytaLin.Models.Logger.Helper
{
    public class FixedSizeQueue<T> : IReadOnlyCollection<T>
    {
        public int Limit { get; private set; }
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private int _count;

        public FixedSizeQueue(int limit)
        {
            Limit = limit;
        }

        public void Enqueue(T obj)
        {
	        _queue.Enqueue(obj);

            Interlocked.Increment(ref _count);

            // Calculate the number of items to be removed by this thread in a thread safe manner
            int currentCount;
            int finalCount;
            // The compare-exchange loop clamps _count to Limit, and the thread whose exchange
            // succeeded removes the excess. Example: with Limit 50 and _count 50, an enqueue makes
            // 51 and finalCount 50, so one oldest item is dequeued.
            do
            {
                currentCount = _count;
                finalCount = System.Math.Min(currentCount, Limit);
            } while (currentCount != Interlocked.CompareExchange(ref _count, finalCount, currentCount));

            T overflow;
            while (currentCount > finalCount && _queue.TryDequeue(out overflow)) currentCount--;
        }

        public int Count => _count;

        public IEnumerator<T> GetEnumerator()
        {
            // ConcurrentQueue's enumerator works on a snapshot, so enumerating during an Enqueue
            // does not throw.
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _queue.GetEnumerator();
        }
    }
}
