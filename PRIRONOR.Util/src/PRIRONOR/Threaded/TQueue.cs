using System;
using System.Collections;
using System.Collections.Generic;

namespace PRIRONOR.Threaded
{
    /// <summary>
    /// A first-in first-out queue whose members each run under one lock, so producers and a
    /// consumer on other threads can share it. Enumerating walks a snapshot.
    /// </summary>
    public class TQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> m_Queue = new Queue<T>();

        public int Count { get { lock (m_Queue) return m_Queue.Count; } }

        public void Enqueue(T item) { lock (m_Queue) m_Queue.Enqueue(item); }

        /// <summary>
        /// Queues the item unless it is waiting in the queue already; true when it was queued.
        /// </summary>
        public bool EnqueueIfNotExist(T item)
        {
            lock (m_Queue)
            {
                if (m_Queue.Contains(item)) return false;
                m_Queue.Enqueue(item);
                return true;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the queue is empty.
        /// </summary>
        public T Dequeue() { lock (m_Queue) return m_Queue.Dequeue(); }

        /// <summary>
        /// Takes every waiting item at once, in queue order.
        /// </summary>
        public TList<T> DequeueAll()
        {
            lock (m_Queue)
            {
                TList<T> all = new TList<T>(m_Queue);
                m_Queue.Clear();
                return all;
            }
        }

        public T Peek() { lock (m_Queue) return m_Queue.Peek(); }

        public bool Contains(T item) { lock (m_Queue) return m_Queue.Contains(item); }

        public void Clear() { lock (m_Queue) m_Queue.Clear(); }

        public IEnumerator<T> GetEnumerator() { lock (m_Queue) return ((IEnumerable<T>)m_Queue.ToArray()).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
