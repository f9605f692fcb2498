/*
 * Provides a thread-safe publish/subscribe registry in which handlers subscribe to a key, either
 * for one named sender or under a catch-all sender used when none is given. Entries live in one
 * dictionary keyed by the sender and key pair, each holding a multicast event of handlers, guarded
 * by a reader-writer lock: Subscribe and Unsubscribe take the write lock, while OnSubNotify and
 * GetCount look the entry up under the read lock and release it before invoking or counting.
 * Sender-specific and catch-all entries are separate, so publishing with a sender reaches only
 * that sender's handlers. A static Current instance offers one shared registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// The sender argument is the publishing sender name, or the catch-all marker for sender-less
    /// publishes.
    /// </summary>
    public delegate void SubNotifyHandler(string sender, SubNotifyEventArgs args);

    public class SubNotifyEventArgs : EventArgs
    {
        public SubNotifyEventArgs(string key, object data)
        {
            Key = key;
            Data = data;
        }

        public string Key { get; private set; }
        public object Data { get; private set; }
    }

    public class SubAndNotify : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Sentinel sender under which sender-less subscriptions are stored, and which
        /// OnSubNotify(key, data) reports as the sender.
        /// </summary>
        private const string ALL_SENDERS = "*ALLSENDERS*";

        /// <summary>
        /// Dictionary key pairing sender and key, compared with ordinal, case-sensitive string
        /// equality.
        /// </summary>
        private class SubKey : IEquatable<SubKey>
        {
            public string Sender;
            public string Key;

            public SubKey(string sender, string key)
            {
                Sender = sender;
                Key = key;
            }

            public override int GetHashCode()
            {
                // Neither field may be null, since both are hashed directly; keys in a sequence
                // are not blank-checked, so a null key there throws when the dictionary hashes it.
                return Key.GetHashCode() + (17 * Sender.GetHashCode());
            }
            public override bool Equals(object obj) => Equals(obj as SubKey);

            public bool Equals(SubKey other)
            {
                if (other != null && Sender == other.Sender && Key == other.Key)
                {
                    return true;
                }
                return false;
            }
            public static bool operator ==(SubKey S1, SubKey S2)
            {
                // Null-safe: two nulls are equal, and a null left side never calls Equals.
                if (ReferenceEquals(S1, null))
                {
                    return ReferenceEquals(S2, null);
                }
                return S1.Equals(S2);
            }
            public static bool operator !=(SubKey S1, SubKey S2) => !(S1 == S2);

        }

        /// <summary>
        /// Holds the handlers for one dictionary entry as a multicast event.
        /// </summary>
        private class SubValue
        {
            public SubValue()
            {
            }
            public SubValue(SubNotifyHandler handler)
            {
                SubNotify += handler;
            }
            public event SubNotifyHandler SubNotify;

            public int Count
            {
                get
                {
                    SubNotifyHandler sn = SubNotify;

                    if (sn == null)
                        return 0;
                    else
                        return sn.GetInvocationList().Length;
                }
            }

            public virtual void OnSubNotify(string sender, SubNotifyEventArgs args)
            {
                // Copying to a local first means a handler removed concurrently cannot turn the
                // delegate null between the test and the call.
                SubNotifyHandler sn = SubNotify;
                sn?.Invoke(sender, args);
         
            }
        }

        /// <summary>
        /// The default policy forbids recursion, which is why notification runs after the read lock
        /// is released: a handler that subscribes would otherwise request the write lock while
        /// holding the read lock, and that call throws.
        /// </summary>
        private ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim();

        Dictionary<SubKey, SubValue> _SubNotifyList = new Dictionary<SubKey, SubValue>();
        #endregion Private Fields

        /// <summary>
        /// When true, every subscribe or unsubscribe call traces each key with its handler count;
        /// those calls run it inside the write lock, and it takes no lock itself.
        /// </summary>
        public bool DebugShow = false;
        #region Public Methods

        public void Subscribe(string key, SubNotifyHandler handler)
        {
            // Blank keys are ignored here, unlike the sequence overload, which takes keys as
            // given.
            if (string.IsNullOrWhiteSpace(key)) return;
            Subscribe(new[] { key }, handler);
        }

        public void Subscribe(Tuple<string, string> key, SubNotifyHandler handler)
        {
            // Subscribes the handler to both tuple items as separate keys; a null tuple throws,
            // and a blank item is skipped.
            Subscribe(key.Item1, handler);
            Subscribe(key.Item2, handler);
        }

        public void DebugShowKeys()
        {
            if (!DebugShow) return;
            Trace.WriteLine("----------SUBKEYS--------------");
            foreach (KeyValuePair<SubKey, SubValue> S in _SubNotifyList)
            {
                Trace.WriteLine(string.Format("Key={0}, # Handlers ={1}", S.Key.Key, S.Value.Count));
            }
            Trace.WriteLine("-------------------------------");
        }
        public void Subscribe(IEnumerable<string> keys, SubNotifyHandler handler)
        {
            if (keys == null) return;
            syncLock.EnterWriteLock();
            try
            {
                foreach (var key in keys)
                {
                    SubKey SK = new SubKey(ALL_SENDERS, key);
                    SubValue SV = null;
                    // Creates the catch-all entry for the key on first use.
                    if (!_SubNotifyList.TryGetValue(SK, out SV))
                    {
                        SV = new SubValue();
                        _SubNotifyList.Add(SK, SV);
                    }
                    //lets make sure we aren't already subscribed
                    SV.SubNotify -= handler;  //just in case
                    SV.SubNotify += handler;

                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public void Subscribe(string sender, Tuple<string, string> key, SubNotifyHandler handler)
        {
            Subscribe(sender, key.Item1, handler);
            Subscribe(sender, key.Item2, handler);
        }
        public void Subscribe(string sender, string key, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(sender) || string.IsNullOrWhiteSpace(key)) return;
            Subscribe(sender, new[] { key }, handler);
        }

        public void Subscribe(string sender, IEnumerable<string> keys, SubNotifyHandler handler)
        {
            // A blank sender or null sequence does nothing; blank keys inside the sequence are
            // still registered.
            if (string.IsNullOrWhiteSpace(sender) || keys == null) return;
            syncLock.EnterWriteLock();
            try
            {
                foreach (string key in keys)
                {
                    SubKey SK = new SubKey(sender, key);
                    SubValue SV = null;
                    if (!_SubNotifyList.TryGetValue(SK, out SV))
                    {
                        SV = new SubValue();
                        _SubNotifyList.Add(SK, SV);
                    }
                    //lets make sure we aren't already subscribed
                    SV.SubNotify -= handler;  //just in case
                    // Subscribing handler h to sender S and key A three times still leaves
                    // GetCount(S, A) at 1.
                    SV.SubNotify += handler;
                }

                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public void Unsubscribe(string sender)
        {
            if (string.IsNullOrWhiteSpace(sender)) return;
            syncLock.EnterWriteLock();
            try
            {
                // Materialized with ToList because removing from a Dictionary while enumerating
                // its Keys throws.
                var keysToRem = (from K in _SubNotifyList.Keys where K.Sender == sender select K).ToList();
                foreach (var K in keysToRem)
                {
                    // Drops the whole entry, so every handler for this sender goes, not only the
                    // caller's.
                    _SubNotifyList.Remove(K);
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        public void Unsubscribe(string sender, string key)
        {
            if (string.IsNullOrWhiteSpace(sender) || string.IsNullOrWhiteSpace(key)) return;
            syncLock.EnterWriteLock();
            try
            {
                SubKey SK = new SubKey(sender, key);
                // Removes the entry with all its handlers; a missing entry is ignored.
                _SubNotifyList.Remove(SK);
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }

        }
        public void Unsubscribe(string sender, IEnumerable<string> keys)
        {
            if (string.IsNullOrWhiteSpace(sender) || keys == null) return;
            syncLock.EnterWriteLock();
            try
            {
                foreach (string key in keys)
                {
                    SubKey SK = new SubKey(sender, key);
                    _SubNotifyList.Remove(SK);
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public void Unsubscribe(string sender, Tuple<string, string> key, SubNotifyHandler handler)
        {
            Unsubscribe(sender, key.Item1, handler);
            Unsubscribe(sender, key.Item2, handler);
        }
        public void Unsubscribe(string sender, string key, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(sender) || string.IsNullOrWhiteSpace(key)) return;
            syncLock.EnterWriteLock();
            try
            {
                SubValue SV = null;
                if (_SubNotifyList.TryGetValue(new SubKey(sender, key), out SV))
                {
                    // Only this handler is removed; the entry stays even with no handlers left,
                    // and GetCount then returns 0 for it.
                    SV.SubNotify -= handler;
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public void Unsubscribe(string sender, IEnumerable<string> keys, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(sender)) return;
            syncLock.EnterWriteLock();
            try
            {
                IEnumerable<SubKey> snKeys;
                if (keys == null)
                    snKeys = from K in _SubNotifyList.Keys where K.Sender == sender select K;
                else
                    snKeys = from K in _SubNotifyList.Keys where K.Sender == sender && keys.Contains(K.Key) select K;

                // Enumerating the lazy query while changing only the entries' events is allowed,
                // since the dictionary itself is not modified.
                foreach (var key in snKeys)
                {
                    _SubNotifyList[key].SubNotify -= handler;
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public void Unsubscribe(string key, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            syncLock.EnterWriteLock();
            try
            {
                SubValue SV = null;
                // Touches only the catch-all entry for the key, never sender-specific entries with
                // the same key.
                if (_SubNotifyList.TryGetValue(new SubKey(ALL_SENDERS, key), out SV))
                {
                    SV.SubNotify -= handler;
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }

        }
        /// <summary>
        /// Same effect as Unsubscribe(sender, null, handler): the handler leaves every key of the
        /// sender while the entries stay.
        /// </summary>
        public void UnsubscribeSender(string sender, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(sender)) return;
            syncLock.EnterWriteLock();
            try
            {
                var keysToRem = from K in _SubNotifyList.Keys where K.Sender == sender select K;
                foreach (var key in keysToRem)
                {
                    _SubNotifyList[key].SubNotify -= handler;
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Removes the handler from every entry, catch-all and sender-specific alike; emptied
        /// entries stay in the dictionary.
        /// </summary>
        public void Unsubscribe(SubNotifyHandler handler)
        {
            syncLock.EnterWriteLock();
            try
            {
                foreach (SubKey SK in _SubNotifyList.Keys)
                {
                    _SubNotifyList[SK].SubNotify -= handler;
                }
                DebugShowKeys();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
        public int GetCount(string sender, string key)
        {
            if (string.IsNullOrWhiteSpace(sender) || string.IsNullOrWhiteSpace(key)) return 0;
            SubValue SV = null;
            syncLock.EnterReadLock();
            try
            {
                if (!_SubNotifyList.TryGetValue(new SubKey(sender, key), out SV)) return 0;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
            // The count is read after the lock is released, so it may already be stale when
            // returned.
            return SV.Count;
        }
        public void OnSubNotify(string sender, string key, object data)
        {
            if (string.IsNullOrWhiteSpace(sender) || string.IsNullOrWhiteSpace(key)) return;
            SubValue SV = null;
            syncLock.EnterReadLock();
            try
            {
                // Only the exact sender entry is looked up; catch-all subscribers to the same key
                // are not called.
                if (!_SubNotifyList.TryGetValue(new SubKey(sender, key), out SV)) return;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
            // Handlers run synchronously on the publishing thread, outside the lock; an exception
            // from one stops the rest and reaches the caller.
            SV.OnSubNotify(sender, new SubNotifyEventArgs(key, data));
        }
        public void OnSubNotify(string sender, Tuple<string, string> key, object data)
        {
            // Publishes the same data once under each tuple item.
            OnSubNotify(sender, key.Item1, data);
            OnSubNotify(sender, key.Item2, data);
        }
        public void OnSubNotify(string key, object data)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            SubValue SV = null;
            syncLock.EnterReadLock();
            try
            {
                if (!_SubNotifyList.TryGetValue(new SubKey(ALL_SENDERS, key), out SV)) return;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
            // Catch-all handlers receive the sentinel string as sender.
            SV.OnSubNotify(ALL_SENDERS, new SubNotifyEventArgs(key, data));
        }

        #endregion Public Methods

        #region IDisposable Support

        /// <summary>
        /// Shared instance; disposing it leaves syncLock null, after which any method that takes
        /// the lock throws.
        /// </summary>
        public static SubAndNotify Current = new SubAndNotify();
 
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// disposedValue makes repeated calls do nothing; only the managed lock is released, and
        /// only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    syncLock?.Dispose();
                    syncLock = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
