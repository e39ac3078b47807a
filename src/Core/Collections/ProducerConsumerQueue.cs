using System.Collections.Concurrent;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// A first-in first-out queue that any thread can add to and take from.
    /// </summary>
    public class ProducerConsumerQueue<T>
    {
        // --- Fields ---
        private readonly ConcurrentQueue<T> mQueue = new ConcurrentQueue<T>();

        // --- Methods ---
        public void Enqueue(T item)
        {
            mQueue.Enqueue(item);
        }

        public bool TryDequeue(out T item)
        {
            return mQueue.TryDequeue(out item);
        }
    }
}
