/*
 * Wraps a generic Dictionary in a ReaderWriterLockSlim so that many threads can read it at once
 * while writes are exclusive. It adds compound operations, such as get-or-add, add-or-update and
 * conditional remove, that each run as one locked step. The ordinary members take the lock
 * themselves, while the NoLock members act only while a write-mode CallLocked call has set the
 * shared _inCallLocked flag. Members that hand back collections or enumerators return copies taken
 * under the read lock, so callers iterate without holding it. It also reads and writes itself as
 * XML item/key/value elements, resolving each value's concrete type by element name, and disposing
 * it releases the lock.
 */
using PRIRONOR.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace PRIRONOR.Threaded
{
    /// <summary>
    /// XmlRoot names the element used when this type is serialized at the top level; the
    /// IXmlSerializable members below decide the layout of its content.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class TDictionary<TKey, TValue>
        : IDictionary<TKey, TValue>, IXmlSerializable, IDisposable
    {
        /// <summary>
        /// The public members reach this under Lock_Dictionary; the NoLock members reach it
        /// directly and rely on a write-mode CallLocked already holding the lock.
        /// </summary>
        private readonly Dictionary<TKey, TValue> m_Dictionary;

        /// <summary>
        /// Created with the default recursion policy, which does not let a thread re-enter the
        /// lock, so code running inside a func callback or a CallLocked delegate must not call the
        /// locked members of this same instance; doing so throws LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim Lock_Dictionary = new ReaderWriterLockSlim();

        public TDictionary()
        {
            m_Dictionary = new Dictionary<TKey, TValue>();
        }

        public TDictionary(int capacity)
        {
            m_Dictionary = new Dictionary<TKey, TValue>(capacity);
        }

        /// <summary>
        /// The comparer decides key equality for every lookup, including ContainsKey and the
        /// duplicate checks in the Add variants.
        /// </summary>
        public TDictionary(IEqualityComparer<TKey> comparer)
        {
            m_Dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Copies the entries of the given dictionary, so later changes to the source are not seen
        /// here.
        /// </summary>
        public TDictionary(IDictionary<TKey, TValue> dictionary)
        {
            m_Dictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        public TDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            m_Dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        public TDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
        {
            m_Dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
        }

        /// <summary>
        /// Returns the value for this key. if does not exist add the value with the function supplied and return it
        /// </summary>
        /// <param name="key"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public TValue GetValueAddIfNotExist(TKey key, Func<TValue> func)
        {
            // An upgradeable read lock coexists with plain readers, but only one thread can hold
            // it at a time, so two callers missing the same key cannot both reach the add below.
            Lock_Dictionary.EnterUpgradeableReadLock();
            try
            {
                TValue forReturn;
                if (m_Dictionary.TryGetValue(key, out forReturn))
                    return forReturn;
                // Upgrades to write only on a miss. func runs under the write lock, so it executes
                // once per added key and must not touch this dictionary; if func throws, nothing
                // is added and both finally blocks release their locks.
                Lock_Dictionary.EnterWriteLock();
                try
                {
                    forReturn = func();
                    m_Dictionary.Add(key, forReturn);
                    return forReturn;
                }
                finally
                {
                    Lock_Dictionary.ExitWriteLock();
                }
            }
            finally
            {
                Lock_Dictionary.ExitUpgradeableReadLock();
            }
        }

        public TValue GetValueAndRemove(TKey key)
        {
            // Same upgrade pattern as GetValueAddIfNotExist: the write lock is taken only when the
            // key is found.
            Lock_Dictionary.EnterUpgradeableReadLock();
            try
            {
                TValue forReturn;
                if (m_Dictionary.TryGetValue(key, out forReturn))
                {
                    Lock_Dictionary.EnterWriteLock();
                    try
                    {
                        m_Dictionary.Remove(key);
                    }
                    finally
                    {
                        Lock_Dictionary.ExitWriteLock();
                    }
                }
                // On a miss forReturn is still default(TValue) from TryGetValue, so a missing key
                // and a stored default look the same to the caller, e.g. 0 for an int dictionary.
                return forReturn;
            }
            finally
            {
                Lock_Dictionary.ExitUpgradeableReadLock();
            }
        }


        /// <summary>
        /// Throws ArgumentException for a duplicate key, as Dictionary.Add does; the finally still
        /// releases the lock.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                m_Dictionary.Add(key, value);
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }


        /// <summary>
        /// True only while a write-mode CallLocked is running its delegate; the NoLock members use
        /// it as their guard.
        /// </summary>
        bool _inCallLocked = false;

        /// <summary>
        /// Adds without locking. Called outside a write-mode CallLocked it returns without doing
        /// anything, so the entry is not added and no error is raised; a duplicate key throws as in
        /// Add.
        /// </summary>
        public void AddNoLock(TKey key, TValue value)
        {
            if (_inCallLocked == false)
                return;
            m_Dictionary.Add(key, value);
        }

        /// <summary>
        /// Splits the pair and adds it like Add(key, value), throwing on a duplicate key.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                m_Dictionary.Add(item.Key, item.Value);
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        /// <summary>
        /// Check and add happen under one write lock, so no other thread can insert the key between
        /// them; when the key is present it returns false and keeps the existing value.
        /// </summary>
        public bool AddIfNotExists(TKey key, TValue value)
        {
            bool forReturn = false;
            Lock_Dictionary.EnterWriteLock();
            try
            {
                if (!m_Dictionary.ContainsKey(key))
                {
                    m_Dictionary.Add(key, value);
                    forReturn = true;
                }
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
            return forReturn;
        }

        /// <summary>
        /// Every missing key gets the same defaultValue, which for a reference type means they all
        /// share one object. A key repeated within keys is added once, because its second
        /// occurrence finds it already present.
        /// </summary>
        public void AddIfNotExists(IEnumerable<TKey> keys, TValue defaultValue)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                foreach (var key in keys)
                {
                    if (!m_Dictionary.ContainsKey(key))
                        m_Dictionary.Add(key, defaultValue);
                }
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        /// <summary>
        /// returns true if key added else false if updated
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddIfNotExistsElseUpdate(TKey key, TValue value)
        {
            bool forReturn = false;
            Lock_Dictionary.EnterWriteLock();
            try
            {
                if (!m_Dictionary.ContainsKey(key))
                {
                    m_Dictionary.Add(key, value);
                    forReturn = true;
                }
                else
                    m_Dictionary[key] = value;
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
            return forReturn;
        }

        /// <summary>
        /// returns true if key added/updated else false
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddIfNotExistsElseCompareUpdate(TKey key, TValue value, Func<TValue, bool> compare)
        {
            bool forReturn = false;
            Lock_Dictionary.EnterWriteLock();
            try
            {
                if (!m_Dictionary.ContainsKey(key))
                {
                    m_Dictionary.Add(key, value);
                    forReturn = true;
                }
                else
                {
                    // compare sees the value currently stored, not the new one, and the update
                    // happens only when it returns true. With a null compare an existing key is
                    // never replaced and the method returns false. For example, compare = old =>
                    // old < 5 with stored 3 and value 5 replaces 3 with 5 and returns true.
                    if (compare != null && compare(m_Dictionary[key]) == true)
                    {
                        forReturn = true;
                        m_Dictionary[key] = value;
                    }
                }
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
            return forReturn;
        }

        /// <summary>
        /// if key exists then update the value and return true else do nothing and return false
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool UpdateValueIfKeyExists(TKey key, TValue NewValue)
        {
            bool forReturn = false;
            Lock_Dictionary.EnterWriteLock();
            try
            {
                // Unlike the indexer setter, which would insert a missing key, this never adds an
                // entry.
                if (m_Dictionary.ContainsKey(key))
                {
                    m_Dictionary[key] = NewValue;
                    forReturn = true;
                }
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
            return forReturn;
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                TValue valueGet;
                // The value is compared with EqualityComparer<TValue>.Default, not with the
                // dictionary's key comparer, so a pair matches only when both key and value agree.
                return m_Dictionary.TryGetValue(item.Key, out valueGet) && EqualityComparer<TValue>.Default.Equals(valueGet, item.Value);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        public bool ContainsKey(TKey key)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                return m_Dictionary.ContainsKey(key);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        public bool ContainsValue(TValue value)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                // ContainsValue scans the entries one by one, so the read lock is held for time
                // proportional to Count.
                return m_Dictionary.ContainsValue(value);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    // Returns a List copy made under the read lock, so the caller can enumerate it
                    // while other threads change the dictionary; the copy does not follow later
                    // changes.
                    return m_Dictionary.Keys.ToList<TKey>();
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        public bool Remove(TKey key)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                return m_Dictionary.Remove(key);
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        public bool Remove(IEnumerable<TKey> keyList)
        {
            // A null list returns false without taking the lock.
            if (keyList == null)
                return false;
            Lock_Dictionary.EnterWriteLock();
            try
            {
                // Becomes true once at least one key is removed; keys that are absent, or repeated
                // after their first removal, are skipped.
                bool forReturn = false;
                foreach (var key in keyList)
                {
                    if (m_Dictionary.Remove(key))
                        forReturn = true;
                }
                return forReturn;
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                TValue valueGet;
                if (!m_Dictionary.TryGetValue(item.Key, out valueGet))
                    return false;
                if (!EqualityComparer<TValue>.Default.Equals(valueGet, item.Value))
                    return false;

                return m_Dictionary.Remove(item.Key);
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        public bool Remove(Predicate<TKey> predKey, Predicate<TValue> predValue)
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                // An empty dictionary returns true at once, and the method also returns true after
                // the scan whether or not anything matched.
                if (m_Dictionary.Keys.Count == 0)
                    return true;
                // Matching keys are collected first and removed after the scan, because removing
                // from a Dictionary while enumerating its Keys invalidates the enumerator.
                var removeList = new List<TKey>();
                foreach (var key in m_Dictionary.Keys)
                {
                    bool isMatch = false;
                    // The key predicate is tried first; the value predicate runs only when the key
                    // did not match or predKey is null. With both predicates null nothing is
                    // removed.
                    if (predKey != null)
                        isMatch = predKey(key);
                    if (!isMatch)
                    {
                        if (predValue != null)
                        {
                            if (predValue(m_Dictionary[key]))
                                isMatch = true;
                        }
                    }
                    if (isMatch)
                        removeList.Add(key);
                }
                foreach (var key in removeList)
                    m_Dictionary.Remove(key);
                return true;
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                return m_Dictionary.TryGetValue(key, out value);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns defValue when the key is missing; that return sits after the finally, so the
        /// lock is already released by then.
        /// </summary>
        public TValue TryGetValue(TKey key, TValue defValue)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                TValue valueGet;
                if (m_Dictionary.TryGetValue(key, out valueGet))
                    return valueGet;
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
            return defValue;
        }

        public ICollection<TValue> Values
        {
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    return m_Dictionary.Values.ToList<TValue>();
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Same copy as Values, typed as List so callers can index and sort it.
        /// </summary>
        public List<TValue> ValueList
        {
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    return m_Dictionary.Values.ToList<TValue>();
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        public List<TKey> KeyList
        {
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    return m_Dictionary.Keys.ToList<TKey>();
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Outside a write-mode CallLocked this returns null rather than an empty list; inside one
        /// it copies the keys without locking, relying on the lock the CallLocked caller holds.
        /// </summary>
        public List<TKey> KeyListNoLock
        {
            get
            {
                if (_inCallLocked == false)
                    return null;
                return m_Dictionary.Keys.ToList<TKey>();
            }
        }

        public List<KeyValuePair<TKey, TValue>> ToList()
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                // Snapshot of all pairs under one read lock, so keys and values come from the same
                // moment.
                return m_Dictionary.ToList();
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException for a missing key; TryGetValue avoids that.
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    return m_Dictionary[key];
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
            set
            {
                // Setting inserts a missing key or replaces an existing value.
                Lock_Dictionary.EnterWriteLock();
                try
                {
                    m_Dictionary[key] = value;
                }
                finally
                {
                    Lock_Dictionary.ExitWriteLock();
                }
            }
        }

        public void Clear()
        {
            Lock_Dictionary.EnterWriteLock();
            try
            {
                m_Dictionary.Clear();
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same guard as AddNoLock: outside a write-mode CallLocked this returns without clearing
        /// anything.
        /// </summary>
        public void ClearNoLock()
        {
            if (_inCallLocked == false)
                return;
            m_Dictionary.Clear();
        }

        /// <summary>
        /// Копируем в массив
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            Lock_Dictionary.EnterReadLock();
            try
            {
                // ToArray copies the pairs first and that array is then copied into the target; a
                // target with too little room after arrayIndex throws ArgumentException.
                m_Dictionary.ToArray().CopyTo(array, arrayIndex);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }


        public int Count
        {
            get
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    return m_Dictionary.Count;
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Fixed at false because the mutating members are supported.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // As an iterator, this body runs at the first MoveNext, not at the GetEnumerator call,
            // so the snapshot reflects the dictionary at that moment. Entries are copied under the
            // read lock and yielded after it is released, so a caller's loop body may write to
            // this dictionary without a lock recursion error.
            Lock_Dictionary.EnterReadLock();
            Dictionary<TKey, TValue> localDict;
            try
            {
                localDict = new Dictionary<TKey, TValue>(m_Dictionary);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
            foreach (var item in localDict)
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Non-generic form with the same snapshot behaviour; items come out as boxed
            // KeyValuePair values.
            Lock_Dictionary.EnterReadLock();
            Dictionary<TKey, TValue> localDict;
            try
            {
                localDict = new Dictionary<TKey, TValue>(m_Dictionary);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
            foreach (var item in localDict)
                yield return item;
        }


        /// <summary>
        /// Holds the lock across several operations run by code. In write mode it sets
        /// _inCallLocked so the NoLock members work; in read mode the flag stays false, so NoLock
        /// members do nothing there. Because the lock is not recursive, code must use the NoLock
        /// members, not the locked ones, of this instance.
        /// </summary>
        public void CallLocked(Action code, bool Write = false)
        {
            if (Write == true)
            {
                Lock_Dictionary.EnterWriteLock();
                try
                {
                    _inCallLocked = true;
                    code();
                }
                finally
                {
                    // Cleared in the finally before the lock is released, so an exception from
                    // code does not leave the NoLock members enabled.
                    _inCallLocked = false;
                    Lock_Dictionary.ExitWriteLock();
                }
            }
            else
            {
                Lock_Dictionary.EnterReadLock();
                try
                {
                    code();
                }
                finally
                {
                    Lock_Dictionary.ExitReadLock();
                }
            }
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable implementations normally do; the layout is defined
            // by ReadXml and WriteXml.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Items read are added to whatever the dictionary already holds; it is not cleared
            // first, so a duplicate key is traced and skipped by the Add catch below.
            Lock_Dictionary.EnterWriteLock();
            try
            {
                _readXml(reader);
            }
            finally
            {
                Lock_Dictionary.ExitWriteLock();
            }
        }

        /// <summary>
        /// Assembly searched by default when resolving a value's element name to a type; set from
        /// TValue on each read.
        /// </summary>
        private System.Reflection.Assembly DefaultAssembly = null;

        private void _readXml(XmlReader reader)
        {
            // Each key element is read with one serializer for TKey.
            var keySerializer = Serializer.GetXmlSerializerFor(typeof(TKey));
            var valueSerializer = Serializer.GetXmlSerializerFor(typeof(TValue));

            // IsEmptyElement must be captured before ReadStartElement moves past the start tag.
            bool wasEmpty = reader.IsEmptyElement;
            var settings = new XmlReaderSettings { IgnoreWhitespace = true };

            // The subtree reader limits reading to this element, and IgnoreWhitespace keeps
            // whitespace nodes from sitting between the expected start and end tags.
            var objreader2 = XmlReader.Create(reader.ReadSubtree(), settings);

            objreader2.ReadStartElement();
            // An empty element such as <dictionary/> holds no items, so the outer reader is
            // advanced past it and nothing is added.
            if (wasEmpty)
            {
                reader.Read();
                return;
            }
            Type elemType = null;
            TValue valueDe = default(TValue);
            TKey keyDe = default(TKey);
            DefaultAssembly = typeof(TValue).Assembly;
            int errorCount = 0;
            // Depth above zero means the subtree reader is still inside the root element; each
            // pass handles one item/key/value group.
            while (objreader2.Depth > 0)
            {
                try
                {
                    objreader2.ReadStartElement("item");
                    objreader2.ReadStartElement("key");
                    keyDe = (TKey)keySerializer.Deserialize(objreader2);
                    objreader2.ReadEndElement();
                    objreader2.ReadStartElement("value");
                    // The element name is taken from the outer reader and resolved to a type,
                    // trying TValue's assembly by default, so a derived value written by _writeXml
                    // can be read back as its own type.
                    if (ObjectUtil.TryFindType(reader.Name, out elemType, DefaultAssembly))
                    {
                        valueDe = (TValue)Serializer.GetXmlSerializerFor(elemType).Deserialize(objreader2);
                        objreader2.ReadEndElement();
                        try
                        {
                            // Dictionary.Add throws on a null or duplicate key; both cases are
                            // only traced, so one bad item does not stop the rest.
                            m_Dictionary.Add(keyDe, valueDe);
                        }
                        catch (ArgumentNullException e)
                        {
                            System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml.Add ERROR: {e}", "~WRN~");
                        }
                        catch (ArgumentException e)
                        {
                            System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml.Add ERROR: {e}", "~WRN~");
                        }
                    }
                    else
                    {
                        // An unknown type skips this item's value, and the loop moves on to the
                        // next item.
                        System.Diagnostics.Trace.WriteLine("SerializableDictionary.ReadXml - TYPE Not Found: " + reader.Name, "~WRN~");
                    }
                    // errorCount counts consecutive failures and restarts after every item that
                    // did not throw, including one whose type was not found.
                    errorCount = 0;
                }
                catch (InvalidOperationException ioe)
                {
                    System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml - ERROR InvalidOperationException errorCount={errorCount}:\r\n{ioe}\r\n{MiscUtil.StackTrace}", "~ERR~");
                    // The check runs before the increment, so reading aborts on the twelfth
                    // failure in a row: failures one through eleven raise errorCount from 0 to 11,
                    // and the next one sees 11 > 10.
                    if (errorCount > 10)
                    {
                        System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml ABORTING - too many errors ({errorCount})", "~ERR~");
                        break;
                    }
                    errorCount++;

                }
                catch (XmlException xe)
                {
                    System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml - ERROR XmlException errorCount={errorCount}:\r\n{xe}\r\n{MiscUtil.StackTrace}", "~ERR~");
                    if (errorCount > 10)
                    {
                        System.Diagnostics.Trace.WriteLine($"SerializableDictionary.ReadXml ABORTING - too many errors ({errorCount})", "~ERR~");
                        break;
                    }
                    errorCount++;
                }
                // Skips ahead to the next item start tag, which also resynchronises the reader
                // after an item that failed partway.
                objreader2.ReadToFollowing("item");
            }
            // Consumes the root's end tag on the outer reader so the caller continues after this
            // element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // A read lock suffices because writing XML does not change the dictionary; other
            // readers can run meanwhile.
            Lock_Dictionary.EnterReadLock();
            try
            {
                _writeXml(writer);
            }
            finally
            {
                Lock_Dictionary.ExitReadLock();
            }
        }

        private void _writeXml(XmlWriter writer)
        {
            var keySerializer = Serializer.GetXmlSerializerFor(typeof(TKey));

            var ns = new XmlSerializerNamespaces();
            ns.Add("", ""); //Следим чтоб хмл файл был чистый
            TValue valueDef;
            valueDef = default(TValue);
            // Keys are copied first and each value is then looked up by its key.
            var keyList = m_Dictionary.Keys.ToList<TKey>();
            foreach (TKey key in keyList)
            {
                valueDef = m_Dictionary[key];
                // With IgnoreEmptyValues set, values equal to default(TValue), such as null or 0,
                // are left out, so reading the XML back gives a dictionary without those keys.
                if (IgnoreEmptyValues == true)
                {
                    if (EqualityComparer<TValue>.Default.Equals(valueDef, default(TValue)))
                        continue;
                }
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                // The serializer follows each value's runtime type, falling back to TValue for
                // null, so a subclass stored under a base TValue is written with its own
                // serializer and read back through the element name in _readXml.
                var valueSerializer = Serializer.GetXmlSerializerFor(valueDef == null ? typeof(TValue) : valueDef.GetType());
                valueSerializer.Serialize(writer, valueDef, ns); //Следим чтоб хмл файл был чистый
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Read only by _writeXml; false by default, so every entry is written.
        /// </summary>
        public bool IgnoreEmptyValues { get; set; }

        #endregion

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases only the lock; the stored entries stay. After disposal the locked members fail,
        /// because the disposed ReaderWriterLockSlim throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Lock_Dictionary != null)
                    {
                        Lock_Dictionary.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
