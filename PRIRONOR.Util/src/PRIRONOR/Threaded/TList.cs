using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Threaded
{
    /// <summary>
    /// A list whose members each run under one lock, so several threads can share it. Enumerating
    /// walks a snapshot, so the list may change while it is enumerated. The lock is re-entrant:
    /// code passed to CallLocked may call the other members.
    /// </summary>
    [Serializable]
    public class TList<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly List<T> m_List;

        public TList() { m_List = new List<T>(); }

        public TList(int capacity) { m_List = new List<T>(capacity); }

        public TList(IEnumerable<T> collection) { m_List = collection == null ? new List<T>() : new List<T>(collection); }

        public static explicit operator TList<T>(List<T> list) { return list == null ? null : new TList<T>(list); }

        public T this[int index]
        {
            get { lock (m_List) return m_List[index]; }
            set { lock (m_List) m_List[index] = value; }
        }

        public int Count { get { lock (m_List) return m_List.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item) { lock (m_List) m_List.Add(item); }

        public void AddRange(IEnumerable<T> collection) { lock (m_List) m_List.AddRange(collection); }

        /// <summary>
        /// Adds the item unless the list holds it already; true when it was added.
        /// </summary>
        public bool AddIfNotExist(T item)
        {
            lock (m_List)
            {
                if (m_List.Contains(item)) return false;
                m_List.Add(item);
                return true;
            }
        }

        public void AddRangeIfNotExist(IEnumerable<T> collection)
        {
            lock (m_List) foreach (T item in collection.ToArray()) AddIfNotExist(item);
        }

        public void Insert(int index, T item) { lock (m_List) m_List.Insert(index, item); }

        public bool Remove(T item) { lock (m_List) return m_List.Remove(item); }

        public void RemoveAt(int index) { lock (m_List) m_List.RemoveAt(index); }

        public int RemoveAll(Predicate<T> match) { lock (m_List) return m_List.RemoveAll(match); }

        /// <summary>
        /// Removes the first item that matches and returns it; default when none does.
        /// </summary>
        public T GetValueAndRemove(Predicate<T> match)
        {
            lock (m_List)
            {
                int index = m_List.FindIndex(match);
                if (index < 0) return default(T);
                T item = m_List[index];
                m_List.RemoveAt(index);
                return item;
            }
        }

        public void Clear() { lock (m_List) m_List.Clear(); }

        public bool Contains(T item) { lock (m_List) return m_List.Contains(item); }

        public int IndexOf(T item) { lock (m_List) return m_List.IndexOf(item); }

        public bool Exists(Predicate<T> match) { lock (m_List) return m_List.Exists(match); }

        public T Find(Predicate<T> match) { lock (m_List) return m_List.Find(match); }

        public List<T> FindAll(Predicate<T> match) { lock (m_List) return m_List.FindAll(match); }

        public int FindIndex(Predicate<T> match) { lock (m_List) return m_List.FindIndex(match); }

        public void ForEach(Action<T> action) { foreach (T item in ToArray()) action(item); }

        public void Sort(Comparison<T> comparison) { lock (m_List) m_List.Sort(comparison); }

        public void Sort(IComparer<T> comparer) { lock (m_List) m_List.Sort(comparer); }

        public T[] ToArray() { lock (m_List) return m_List.ToArray(); }

        public List<T> ToList() { lock (m_List) return new List<T>(m_List); }

        public void CopyTo(T[] array, int arrayIndex) { lock (m_List) m_List.CopyTo(array, arrayIndex); }

        /// <summary>
        /// Runs code under the list's lock so that several operations happen as one step. The one
        /// lock serves readers and writers alike, so Write changes nothing.
        /// </summary>
        public void CallLocked(Action code, bool Write = false)
        {
            lock (m_List) code();
        }

        /// <summary>
        /// Empties the list.
        /// </summary>
        public void Dispose() { Clear(); }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
