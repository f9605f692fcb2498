/*
 * Wraps a serializable string-keyed dictionary of MTConfigRecBase records with a
 * ReaderWriterLockSlim that allows recursion, and the members declared here take ConfigLock. The
 * list methods return copies. Records are stored under their NodeID. The single-key indexer
 * creates and adds a missing record when AutoCreate is on, using DefaultValueType unless a type is
 * passed. Add, Remove, the indexer setter and Reorder raise ValueChanged after releasing the write
 * lock, and raise nothing while ManualNotify is set.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace PRIRONOR
{
    [Serializable]
    public class MTConfigDictionary<TKey, TValue> : SerializableDictionary<string, TValue> where TValue : MTConfigRecBase, new()
    {
        public event ValueChangedEventHandler<string> ValueChanged;
        public virtual void OnValueChanged(ValueChangedEventArgs<string> e)
        {
            ValueChanged?.Invoke(this, e);
        }
        public bool ManualNotify { get; set; } = false;
        private ReaderWriterLockSlim _configLock = null;
        private ReaderWriterLockSlim _tempLock = null;

        private Type _defaultValueType = typeof(TValue);

        //constructor
        public MTConfigDictionary() : base()
        {
            // AutoCreate is not serialized, so an instance that XmlSerializer builds through this
            // constructor always auto-creates.
            AutoCreate = true;
        }
        public MTConfigDictionary(bool AutoCreate) : base()
        {
            this.AutoCreate = AutoCreate;
        }
        /// <summary>
        /// The copy keeps AutoCreate but gets its own lock and starts with typeof(TValue) as
        /// DefaultValueType.
        /// </summary>
        public MTConfigDictionary(MTConfigDictionary<TKey, TValue> source) : base(source)
        {
            AutoCreate = source.AutoCreate;
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ReaderWriterLockSlim ConfigLock
        {
            // Until a lock is assigned, a temporary lock is created on first use, and
            // CompareExchange makes concurrent first callers share one instance. Only the first
            // non-null assignment takes effect, and after that it replaces the temporary lock.
            get
            {
                if (_configLock == null)
                {
                    if (_tempLock == null)
                    {
                        Interlocked.CompareExchange(ref _tempLock, new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion), null);
                    }
                    return _tempLock;
                }
                else
                    return _configLock;
            }
            set
            {
                if (_configLock == null)
                {
                    _configLock = value;
                }
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool AutoCreate { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Type DefaultValueType
        {
            get
            {
                ConfigLock.EnterReadLock();
                try
                {
                    return _defaultValueType;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
            // Null values and types not assignable to TValue are ignored. The type also needs a
            // public parameterless constructor, or Activator.CreateInstance throws when a missing
            // key is read.
            set
            {
                if (value != null && typeof(TValue).IsAssignableFrom(value))
                {
                    ConfigLock.EnterWriteLock();
                    try
                    {
                        _defaultValueType = value;
                    }
                    finally
                    {
                        ConfigLock.ExitWriteLock();
                    }
                }
            }
        }

        public List<TValue> Values
        {
            get
            {
                ConfigLock.EnterReadLock();
                try
                {
                    return ((Dictionary<string, TValue>)this).Values.ToList();
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
        }
        //indexer
        public new TValue this[string key]
        {
            get
            {
                return this[key, DefaultValueType];
            }
            // The setter records whether the key existed and reports Modified or Added once the
            // lock is released. The event carries value.NodeID, not the key used.
            set
            {
                bool keyExists = false;

                ConfigLock.EnterWriteLock();
                try
                {
                    keyExists = this.ContainsKey(key);
                    base[key] = value;
                }
                finally
                {
                    ConfigLock.ExitWriteLock();
                }

                if (!ManualNotify)
                    OnValueChanged(new ValueChangedEventArgs<string>(keyExists ? ValueChangeType.Modified : ValueChangeType.Added, value.NodeID));
            }
        }
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public TValue this[string key, Type AutoCreateValueType]
        {
            // Only one thread at a time can hold the upgradeable lock, so two threads that miss
            // the same key cannot both create a record. Add can still take the write lock from
            // inside it. Example: reading "X" on an empty dictionary with AutoCreate on creates an
            // AutoCreateValueType instance, sets its NodeID to "X", adds it and raises Added while
            // the lock is still held. With AutoCreate off, a missing key returns default(TValue).
            get
            {
                ConfigLock.EnterUpgradeableReadLock();
                try
                {
                    TValue value;
                    value = default(TValue);

                    try
                    {
                        if (((Dictionary<string, TValue>)this).TryGetValue(key, out value))
                            return value;
                    }
                    catch (KeyNotFoundException) { }

                    if (AutoCreate)
                    {
                        value = (TValue)Activator.CreateInstance(AutoCreateValueType);
                        value.NodeID = key;
                        Add(value);
                    }
                    return value;
                }
                finally
                {
                    ConfigLock.ExitUpgradeableReadLock();
                }
            }
        }

        public TValue Add(string id)
        {
            TValue newObj = new TValue { NodeID = id };
            Add(newObj);
            return newObj;
        }
        /// <summary>
        /// A duplicate NodeID makes Dictionary.Add throw ArgumentException before any event is
        /// raised.
        /// </summary>
        public void Add(TValue newElement)
        {
            ConfigLock.EnterWriteLock();
            try
            {
                ((Dictionary<string, TValue>)this).Add(newElement.NodeID, newElement);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }

            if (!ManualNotify)
                OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Added, newElement.NodeID));
        }
        /// <summary>
        /// Removed fires only when a record was actually removed.
        /// </summary>
        public bool Remove(string key)
        {
            bool valueRemoved = false;
            ConfigLock.EnterWriteLock();
            try
            {
                valueRemoved = ((Dictionary<string, TValue>)this).Remove(key);
            }
            finally 
            {
                ConfigLock.ExitWriteLock();
            }

            if (valueRemoved && !ManualNotify)
                OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, key));

            return valueRemoved;
        }
        /// <summary>
        /// Matches are gathered under the write lock, where Values re-enters as a read lock as the
        /// recursion policy allows. They are then removed one at a time after release, and each
        /// removal raises its own event. The count returned is the number of matches, even if some
        /// Remove calls fail.
        /// </summary>
        public int RemoveAll(Predicate<TValue> match)
        {
            List<TValue> vals = null;
            ConfigLock.EnterWriteLock();
            try
            {
                vals = Values.ToList().FindAll(match);
                if (vals == null) return 0;
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }
            foreach (TValue v in vals)
            {
                Remove(v.NodeID);
            }
            return vals.Count;
        }
        /// <summary>
        /// A null or empty sequence does nothing. The listed keys are re-added in the given order,
        /// the rest are appended in their earlier order, and one Modified event is raised with a
        /// null key. Example: keys A, B, C with orderedKeys C, X, A, C gives C, A, B; X has no
        /// match, and the second C was already taken out of the copy.
        /// </summary>
        public virtual void Reorder(IEnumerable<string> orderedKeys)
        {
            if (orderedKeys == null || orderedKeys.Count() == 0) return;

            ConfigLock.EnterWriteLock();
            try
            {
                List<KeyValuePair<string, TValue>> copy = this.ToList();

                ((Dictionary<string, TValue>)this).Clear();

                foreach (string item in orderedKeys)
                {
                    KeyValuePair<string, TValue> match = copy.FirstOrDefault(X => X.Key == item);
                    // A missing key yields a default pair with a null Key, which this check skips.
                    // An empty-string key is also skipped here but is still appended by the loop
                    // below.
                    if (!string.IsNullOrEmpty(match.Key))
                    {
                        ((Dictionary<string, TValue>)this).Add(match.Key, match.Value);
                        copy.Remove(match);
                    }
                }
                foreach (KeyValuePair<string, TValue> item in copy)
                {
                    ((Dictionary<string, TValue>)this).Add(item.Key, item.Value);
                }
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }

            if (!ManualNotify)
                OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, null));
        }

        public List<KeyValuePair<string, TValue>> ToList()
        {
            ConfigLock.EnterReadLock();
            try
            {
                return Enumerable.ToList(this);
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }
        public List<string> ToListKeys()
        {
            ConfigLock.EnterReadLock();
            try
            {
                return ((Dictionary<string, TValue>)this).Keys.ToList();
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }
        public List<TValue> ToListValues()
        {
            ConfigLock.EnterReadLock();
            try
            {
                return this.Values.ToList();
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }

        public bool ContainsKey(string key)
        {
            ConfigLock.EnterReadLock();
            try
            {
                return ((Dictionary<string, TValue>)this).ContainsKey(key);
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Unlike the indexer, this never auto-creates or raises an event, and a missing key
        /// returns default(TValue).
        /// </summary>
        public TValue GetValue(string key)
        {
            ConfigLock.EnterReadLock();
            try
            {
                if (this.TryGetValue(key, out TValue foundRec))
                    return foundRec;

                return default(TValue);
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }
    }
}
