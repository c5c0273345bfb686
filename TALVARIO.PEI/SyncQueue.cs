using System.Collections.Generic;
using System.Threading;

namespace TALVARIO.PEI
{
    /// <summary>
    /// Thread-safe queue whose Dequeue blocks until an item is there. It waits in Monitor.Wait,
    /// which Thread.Abort ends.
    /// </summary>
    class SyncQueue<T>
    {
        private Queue<T> queue = new Queue<T>();

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
                Monitor.Pulse(queue);
            }
        }

        public T Dequeue()
        {
            lock (queue)
            {
                while (queue.Count == 0)
                    Monitor.Wait(queue);
                return queue.Dequeue();
            }
        }
    }
}
