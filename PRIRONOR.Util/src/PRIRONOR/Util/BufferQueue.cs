using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Circular queue over a fixed array: items live from head forward, wrapping at capacity, and
    /// tail is where the next item goes. When count equals capacity, head and tail are the same
    /// index, so count, not the pointers, tells full from empty.
    /// </summary>
    public class BufferQueue<T> : IDisposable
    {
        /// <summary>
        /// The buffer array
        /// </summary>
        private T[] buff;
        /// <summary>
        ///  The head of the buffer queue
        /// </summary>
        public int head;
        /// <summary>
        /// The tail of the buffer queue
        /// </summary>
        public int tail;
        /// <summary>
        /// The buffer capacity
        /// </summary>
        public int capacity;
        /// <summary>
        /// The number of elements in the buffer
        /// </summary>
        private volatile int count;
        /// <summary>
        /// Object used for locking when appending data to the buffer
        /// </summary>
        protected object appendlock;
        /// <summary>
        /// Object used for locking when reading data from the buffer
        /// </summary>
        protected object readlock;
        /// <summary>
        /// Object used for locking the count variable
        /// </summary>
        protected object countlock;

        /// <summary>
        /// Raised from inside the append lock after each enqueue, so a handler that enqueues on
        /// another thread will wait until the handler returns.
        /// </summary>
        public delegate void DataQueuedEvent(object sender, DataQueuedEventArgs e);
        public event DataQueuedEvent DataQueued;

        /// <summary>
        /// When data is written, if the capacity of the buffer is exceeded.  Should the capacity be increased so that the data can be written otherwise, the data will be 
        /// overwritten (irretrievably)
        /// </summary>
        private bool AllowToGrow;


        /// <summary>
        /// Only created in unique mode. A key mapped to false has been dequeued or deleted and may
        /// be enqueued again.
        /// </summary>
        Dictionary<string, bool> bufKeys = null;
        private bool IsUnique;
        /// <summary>
        /// Ring index where the next PeekPattern or PeekJSON scan resumes, or -1 to start from
        /// head. Every operation that moves head or rebuilds the array resets it, because a stale
        /// index would point at the wrong data.
        /// </summary>
        private int newpeekstart = -1;
        private Func<T, string> GetKey = null;

        /// <summary>
        /// Set after every enqueue and reset by Clear, so a consumer can block until data arrives.
        /// </summary>
        public readonly AutoResetEvent DataWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Constructor that takes the size of the tail
        /// </summary>
        /// <param name="size">The number of element that the queue can contain (before it needs to grow dynamically.</param>
        public BufferQueue(int size = 5, bool _allowToGrow = true)
        {
            appendlock = new object();
            readlock = new object();
            countlock = new object();

            if (size < 2) size = 2;  // need to have a minimum buffer size of 2, to be able to determine buffer pointers (head & tail)

            buff = new T[size];
            capacity = size;
            head = 0;
            tail = 0;
            count = 0;
            AllowToGrow = _allowToGrow;
        }

        /// <summary>
        /// With isUnique set, an item whose key is already present is silently dropped on enqueue.
        /// getKeyHandler is then required; when isUnique is false it is ignored.
        /// </summary>
        public BufferQueue(bool isUnique, Func<T, string> getKeyHandler, int size = 5, bool _allowToGrow = true)
            : this(size, _allowToGrow)
        {
            IsUnique = isUnique;
            if (!isUnique) return;
            if (getKeyHandler == null) throw new ArgumentNullException(nameof(getKeyHandler));
            GetKey = getKeyHandler;
            bufKeys = new Dictionary<string, bool>(size);
        }

        /// <summary>
        /// Buffer Count
        /// </summary>
        public int Count
        {
            get { return count; } // no lock check as it is not a buffer read
        }

        /// <summary>
        /// Return the buffer capacity
        /// </summary>
        public int Capacity
        {
            get { return capacity; } // no lock check as it is not a buffer read
        }

        /// <summary>
        /// dispose call to free resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataWaitHandle.Dispose();
            }
        }


        /// <summary>
        /// Increase the buffer size
        /// </summary>
        private void growCapacity(int addedCapacity)
        {
            // Copies the live items in order into a new array so that head becomes 0 and the items
            // are contiguous. Callers hold the read, append and count locks, which is why the copy
            // runs with noLock set.
            int newcap = capacity + addedCapacity;
            T[] tarr = new T[newcap];

            int cnt = count; // Store count

            // Dequeue lowers count to zero and clears the unique keys as a side effect. Count and,
            // in unique mode, the keys of the items that stay are restored below.
            Dequeue(tarr, 0, count, true); // Dequeue will clear the buffer; count is restored below

            buff = tarr;
            head = 0;
            tail = cnt;
            capacity = newcap;
            newpeekstart = -1;
            count = cnt;
            if (IsUnique) for (int i = 0; i < cnt; i++) bufKeys[GetKey(tarr[i])] = true;
        }


        /// <summary>
        /// Reorder the buffer contents by the selected column/field
        /// </summary>
        public void Resort<TKey>(Func<T, TKey> keySelector)
        {
            if (Count == 0) return;
            lock (readlock)
            {
                lock (appendlock)
                {
                    lock (countlock)
                    {
                        T[] tarr = new T[capacity];

                        // Peek takes readlock again, which is fine because Monitor locks can be
                        // re-entered by the same thread.
                        int cnt = Peek(tarr, 0, count);
                        T[] rr = tarr.Take(cnt).OrderBy(keySelector).ToArray();
                        Array.Copy(rr, tarr, cnt);

                        buff = tarr;

                        head = 0;
                        tail = count;
                        newpeekstart = -1;
                    }
                }
            }

        }


        /// <summary>
        /// Delete rows that satisify a condition
        /// </summary>
        public bool Delete(Func<T, bool> predicate)
        {
            if (Count == 0 || predicate == null) return false; 

            lock (readlock)
            {
                lock (appendlock)
                {
                    lock (countlock)
                    {
                        int y = 0;

                        T[] tarr = new T[capacity];
                        T[] tpk = Peek();
                        for (int q = 0; q < tpk.Length; q++)
                        {
                            if (!predicate(tpk[q]))
                                tarr[y++] = tpk[q];
                            else if (IsUnique) bufKeys[GetKey(tpk[q])] = false;
                        }

                        buff = tarr;
                        count = y;

                        head = 0;
                        tail = count;
                        newpeekstart = -1;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        public BufferQueue<T> Enqueue(T data)
        {
            Enqueue(new T[] { data });
            return this;
        }

        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        public BufferQueue<T> Enqueue(T[] data)
        {
            if (data != null) Enqueue(data, 0, data.Length);
            return this;
        }

        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        /// <param name="offset">start point in buffer where to append the data from</param>
        /// <param name="length">The total number of characters to append</param>
        public BufferQueue<T> Enqueue(T[] data, int offset, int length)
        {
            TryEnqueue(data, offset, length);
            return this;
        }

        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        public bool TryEnqueue(T data)
        {
            return TryEnqueue(new T[] { data });
        }

        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        public bool TryEnqueue(T[] data)
        {
            if (data != null) return TryEnqueue(data, 0, data.Length);
            else return false;
        }

        /// <summary>
        /// Append data to the buffer
        /// </summary>
        /// <param name="data">The data to be appended.  Must be of the type that the buffer queue is made up.</param>
        /// <param name="offset">start point in buffer where to append the data from</param>
        /// <param name="length">The total number of characters to append</param>
        public bool TryEnqueue(T[] data, int offset, int length)
        {
            if (data == null) return false;

            // Negative offsets and lengths are not rejected here.
            if (data.Length < offset + length)
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("offset or Length", "array index out of bounds. offset + length extends beyond the length of the array.");
                ex.Source = "BufferQueue.Append";
                throw ex;
            }

            int total = length;

            bool grow = false;
            do
            {
                // The first pass holds only appendlock so readers are not blocked. readlock is
                // taken only on a growing pass, and it is taken before appendlock to keep the same
                // lock order as Resort, Delete and Clear.
                bool locked = grow;
                if (locked) Monitor.Enter(readlock); // Only lock this while actually in the growing procecssing
                try
                {
                    lock (appendlock)
                    {
                        // Check for structural changes to buffer
                        if (!grow && (count + length) > capacity)
                        {
                            grow = true;
                            // continue in a do/while jumps to the condition, so grow being true
                            // runs the loop again. The finally block runs first and releases any
                            // lock held.
                            continue; // we need to obtain lock on readlock
                        }

                        if (grow)
                        {
                            grow = false;
                            lock (countlock)
                            {
                                if (count + length > capacity) // Reconfirm, because there may have been data dequed during callback and above not treeaded lock
                                {
                                    if (AllowToGrow)
                                    {
                                        long ocap = this.capacity;
                                        // New capacity is the larger of 1.5 times the old capacity
                                        // and 1.2 times the needed count. Example: capacity 10,
                                        // count 9, adding 5 gives max(15, 16.8) = 16, so 6 slots
                                        // are added.
                                        long additem = (long)Math.Max(ocap * 1.5, 1.2 * (count + length)) - ocap;
                                        try
                                        {
                                            if (MTLogging.Level(MTLogging.BufferQueLogLevel)) MTLogging.DebugWriteLine($"BUFFER QUE - Increasing Capacity by {additem} from {ocap} to {ocap + additem}.  Count={count}, length={length}");
                                            growCapacity(System.Convert.ToInt32(additem));
                                        }
                                        catch (Exception ex)
                                        {
                                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator, null, null, ex,
                                                $"BufferQue.Enqueue (GROW CAPACITY) ERROR Increasing Capacity by {additem} from {ocap} to {ocap + additem}: count={count}, length={length}, head={head}\r\n{MiscUtil.StackTrace}");
                                            // Rethrows the original exception with its stack trace
                                            // kept after it has been logged.
                                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                                        }

                                    }
                                    else
                                    {
                                        // When growing is not allowed, the oldest items are
                                        // dropped to make room. A batch longer than the capacity
                                        // still ends in the overflow exception below.
                                        Dequeue(count + length - capacity);
                                    }
                                }
                            }
                        }
                        T[] d = null;
                        // Duplicates are filtered only after the capacity check, so growing or
                        // dropping can happen for items that are then discarded. Duplicates inside
                        // the same batch are filtered too, because each key is marked true as soon
                        // as it is seen.
                        if (IsUnique)
                        {
                            total = 0;
                            d = new T[length];
                            lock (bufKeys) // Dequeue updates the keys under readlock only
                            for (int im = 0; im < length; im++)
                            {
                                bool gv;
                                string key = GetKey(data[offset + im]);
                                if (!bufKeys.TryGetValue(key, out gv) || !gv)
                                {
                                    d[total++] = data[offset + im];
                                    bufKeys[key] = true;
                                }
                            }
                            length = total;
                            offset = 0;
                        }
                        else d = data;

                        // Copies in two parts when the write runs past the end of the array,
                        // continuing at index 0.
                        if ((tail + length) <= capacity)
                        {
                            Array.Copy(d, offset, buff, tail, length);
                        }
                        else
                        {
                            int ncpy = capacity - tail;
                            Array.Copy(d, offset, buff, tail, ncpy);
                            Array.Copy(d, offset + ncpy, buff, 0, length - ncpy);
                        }

                        tail = (length + tail) % capacity;
                        lock (countlock)
                        {
                            count += length;
                            if (count > capacity)
                            {
                                MTLogging.DebugWriteLine($"BUFFER QUE - OverflowException:  count={count}, capacity={capacity}, AllowToGrow={AllowToGrow}, grow={grow}, length={length}");
                                OverflowException ex = new OverflowException("Buffer overflow error.");
                                ex.Source = "BufferQueue.Append";
                                throw ex;
                            }
                        }


                        // Raise the data queued event
                        DataQueuedEvent ev = DataQueued;
                        ev?.Invoke(this, new DataQueuedEventArgs(count));
                    }
                }
                finally
                {
                    if (locked) Monitor.Exit(readlock);
                }
            } while (grow);


            DataWaitHandle.Set();
            return total > 0;
        }



        /// <summary>
        /// Look at a buffer element (without extracting it)
        /// </summary>
        /// <param name="n">The element (or offset from the head) to look at</param>
        public T this[int n]
        {
            get
            {
                // Out-of-range indexes return default(T) instead of throwing. The range check
                // reads Count outside the lock.
                if (n > Count - 1 || n < 0) return default(T);

                Monitor.Enter(readlock);
                try
                {
                    if ((head + n) < capacity)
                    {
                        return buff[head + n];
                    }

                    // Wrapped case. Example: capacity 8, head 6, n 3 gives index 3 - (8 - 6) = 1.
                    n -= (capacity - head);
                    return buff[n];
                }
                finally
                {
                    Monitor.Exit(readlock);
                }
            }
        }


        /// <summary>
        /// Dequeue the entire buffer contents into a T[] array
        /// </summary>
        public T[] Dequeue()
        {
            // The array is sized from count read outside the lock and trimmed if fewer items were
            // actually taken.
            int l = count; // Store incase count changes before we dequeue
            T[] data = new T[l];
            int sz = Dequeue(data, 0, l);
            if (sz < l)
            {
                if (MTLogging.Level(MTLogging.BufferQueLogLevel)) MTLogging.DebugWriteLine($"BUFFER QUE - REDUCING SIZE from {l} to {sz}");
                Array.Resize<T>(ref data, sz);
            }
            return data;
        }

        /// <summary>
        /// Dequeue the buffer contents into a T[] array
        /// </summary>
        public T[] Dequeue(int deqCount)
        {
            int l = Math.Min(count, deqCount);
            T[] data = new T[l];
            int sz = Dequeue(data, 0, l);
            if (sz < l)
            {
                if (MTLogging.Level(MTLogging.BufferQueLogLevel)) MTLogging.DebugWriteLine($"BUFFER QUE - REDUCING SIZE from {l} to {sz}");
                Array.Resize<T>(ref data, sz);
            }
            return data;
        }

        /// <summary>
        /// Dequeue one item from the buffer
        /// </summary>
        public T DequeueOne()
        {
            T[] data = new T[1];
            int sz = Dequeue(data, 0, 1);
            return (sz == 1 ? data[0] : default(T));
        }

        public int Dequeue(T[] data)
        {
            return Dequeue(data, 0, data.Length);
        }

        /// <summary>
        /// Dequeue a string from the buffer
        /// </summary>
        /// <param name="data">A T array to hold the data</param>
        /// <param name="offset">The offset position in processing the T array</param>
        /// <param name="length">The total number if items to read from the buffer</param>
        /// <param name="noLock">Whether to obtain a lock when reading from the buffer (used when we already have the lock).</param>
        /// <returns>The actual number of items dequeued from the buffer</returns>
        public int Dequeue(T[] data, int offset, int length, bool noLock = false)
        {
            if (data == null || count == 0) return 0;
            if (data.Length < offset + length)
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("offset or Length", "array index out of bounds. offset + length extends beyond the length of the array.");
                ex.Source = "BufferQueue.Read";
                throw ex;
            }

            if (!noLock) Monitor.Enter(readlock);
            try
            {
                newpeekstart = -1;

                // Never takes more than is queued, so length may be larger than count.
                int bytesToMove = Math.Min(length, count);

                if ((head + bytesToMove) <= capacity)
                {
                    Array.Copy(buff, head, data, offset, bytesToMove);
                }
                else
                {
                    int ncpy = capacity - head;
                    Array.Copy(buff, head, data, offset, ncpy);
                    Array.Copy(buff, 0, data, offset + ncpy, bytesToMove - ncpy);
                }

                head = (bytesToMove + head) % capacity;

                if (IsUnique)
                {
                    lock (bufKeys) // Enqueue updates the keys under appendlock only
                    for (int p = 0; p < bytesToMove; p++)
                    {
                        bufKeys[GetKey(data[offset + p])] = false;
                    }
                }

                if (!noLock) Monitor.Enter(countlock);
                try
                {
                    count -= bytesToMove;
                }
                finally
                {
                    if (!noLock) Monitor.Exit(countlock);
                }

                return bytesToMove;
            }
            finally
            {
                if (!noLock) Monitor.Exit(readlock);
            }
        }


        /// <summary>
        /// Dequeue the first element in the buffer that meets a the provided critea
        /// </summary>
        /// <param name="predicate">Dequeue the requested the item from the queue</param>
        public T Dequeue(Func<T, bool> predicate)
        {
            T di = default(T);
            if (Count == 0 || predicate == null) return di;
            lock (readlock)
            {
                lock (appendlock)
                {
                    lock (countlock)
                    {
                        T[] tarr = new T[capacity];
                        T[] tpk = Peek();
                        for (int q = 0; q < tpk.Length; q++)
                        {
                            if (predicate(tpk[q]))
                            {
                                di = tpk[q];
                                if (q > 0) Array.Copy(tpk, 0, tarr, 0, q);
                                if (q < tpk.Length - 1) Array.Copy(tpk, q + 1, tarr, q, tpk.Length - q - 1);

                                buff = tarr;
                                count--;

                                head = 0;
                                tail = count;
                                newpeekstart = -1;
                                if (IsUnique) bufKeys[GetKey(di)] = false;
                                break;
                            }
                        }
                    }
                }
            }
            return di;
        }



        /// <summary>
        /// Check whether any item in the buffer satisfies the predicate
        /// </summary>
        /// <param name="predicate">The condition to test each item against</param>
        /// <returns>True if the item wa found in the buffer.</returns>
        public bool Contains(Func<T, bool> predicate)
        {
            if (Count == 0) return false;
            lock (readlock)
            {
                // Walks count items from head, wrapping at capacity. The predicate runs while
                // readlock is held.
                for (int cp = head, p = 0; p < count; cp = (cp + 1) % capacity, p++)
                {
                    if (predicate(buff[cp]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Lock the readlock and return whether the specified key exists in the buffer
        /// </summary>
        public bool ContainsKey(string key)
        {
            // Always false when the queue is not in unique mode.
            if (!IsUnique || Count == 0 || key == null) return false;
            lock (readlock)
            lock (bufKeys) // Enqueue updates the keys under appendlock only
            {
                bool exists;
                return bufKeys.TryGetValue(key, out exists) && exists;
            }
        }

        /// <summary>
        /// Lock the readlock and obtain any information from the buffer that is not "peek", and hence may have a a structural change beween calls
        /// </summary>
        /// <param name="code">A lambda expression (no return value) that will contain the code to execute within the lock</param>
        public void CallLocked(Action code)
        {
            lock (readlock)
            {
                code();
            }
        }


        /// <summary>
        /// Peek for an item within the buffer
        /// </summary>
        /// <param name="predicate">The condition the requested item must satisfy</param>
        /// <returns>The first matching item, otherwise the default value</returns>
        public T Peek(Func<T, bool> predicate)
        {
            if (Count == 0) return default(T);
            lock (readlock)
            {
                for (int cp = head, p = 0; p < count; cp = (cp + 1) % capacity, p++)
                {
                    if (predicate(buff[cp]))
                    {
                        return buff[cp];
                    }
                }
            }
            return default(T);
        }






        /// <summary>
        /// Peek (but dont dequeue) T contents into a T[] array
        /// </summary>
        /// <returns>Returns a T array that has been dequeud with the minimum size required</returns>
        public T[] Peek()
        {
            int l = Count;
            T[] data = new T[l];
            int sz = Peek(data, 0, l);
            if (sz < l)
            {
                Array.Resize<T>(ref data, sz);
            }
            return data;
        }

        /// <summary>
        /// Peek but dont dequeue the next item in the buffer. Returns null if nothing in the buffer.
        /// </summary>
        public T PeekOne()
        {
            T[] data = new T[1];
            int sz = Peek(data, 0, 1);
            return (sz == 1 ? data[0] : default(T));
        }


        /// <summary>
        /// Peek (but dont dequeue) T contents into a T[] array
        /// </summary>
        /// <param name="data">T array to hold the dequeue items</param>
        /// <returns>Reads the buffer data into the T[] array</returns>
        public int Peek(T[] data)
        {
            return Peek(data, 0, data.Length);
        }

        /// <summary>
        /// Peek (but dont dequeue) T contents into a T[] array
        /// </summary>
        /// <param name="data">T array to hold the dequeue items</param>
        /// <param name="offset">Begin assigning T elements at this offset</param>
        /// <param name="length">The maximum T elements</param>
        /// <returns>Actual number of items assigned to the T array</returns>
        public int Peek(T[] data, int offset, int length)
        {
            if (data == null || count == 0) return 0;
            if (data.Length < offset + length)
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("offset or Length", "array index out of bounds. offset + length extends beyond the length of the array.");
                ex.Source = "BufferQueue.Peek";
                throw ex;
            }

            lock (readlock)
            {
                int bytesToMove = Math.Min(length, count);

                if ((head + bytesToMove) <= capacity)
                {
                    Array.Copy(buff, head, data, offset, bytesToMove);
                }
                else
                {
                    int ncpy = capacity - head;
                    Array.Copy(buff, head, data, offset, ncpy);
                    Array.Copy(buff, 0, data, offset + ncpy, bytesToMove - ncpy);
                }

                return bytesToMove;
            }
        }

        /// <summary>
        /// Peek in the buffer for a particlar pattern sequence
        /// </summary>
        /// <param name="pattern">The pattern sequence to search for</param>
        /// <param name="numtimes">The number of time that the pattern should occur before the buffer is searched up to this pattern</param>
        /// <returns>Number of bytes in total to search, until the pattern is read, otherwise -1 if no pattern (or count not reached)</returns>
        public int PeekPattern(T[] pattern, int numtimes = 1)
        {
            int lenp = pattern?.Length ?? 0;
            if (pattern == null || count == 0) return -1;
            if (count < lenp) return -1;
            lock (readlock)
            {
                // One past the last item. When the buffer is full this equals head, so a scan
                // that starts at head is let into the loop once by full.
                int rend = (head + count) % capacity;
                if (newpeekstart == -1) newpeekstart = head;
                bool full = count == capacity && newpeekstart == head;

                int j = 0;
                for (int loop = newpeekstart, newstart = loop; loop != rend || full; /* intentionally blank, to be done at end of loop */)
                {
                    full = false;
                    if (!buff[loop].Equals(pattern[j]))
                    {
                        j = 0;
                        // After a mismatch the scan restarts one item after where the current
                        // candidate began, so matches that overlap a partial match are not missed.
                        loop = (newstart + 1) % capacity;
                        newstart = loop;
                        continue;
                    }
                    j++;
                    if (j == lenp)
                    {
                        numtimes--;
                        if (numtimes == 0)
                        {
                            newpeekstart = -1;
                            // found the pattern
                            return (head > loop) ? (loop + (capacity - head) + 1) : (loop - head + 1);
                        }
                        j = 0;
                    }
                    loop = (loop + 1) % capacity;
                }
                // With numtimes above 1, the matches already counted cannot be carried over, so
                // the next call starts again from head.
                if (numtimes > 1)
                {
                    newpeekstart = -1;
                }
                else
                {
                    newpeekstart = rend - lenp;
                    if (newpeekstart < 0) newpeekstart = capacity + newpeekstart;
                }
            }
            return -1;
        }


        /// <summary>
        /// Records an open bracket and its ring index for matching in PeekJSON.
        /// </summary>
        struct pitem
        {
            public byte C;
            public int P;

            public pitem(byte _C, int _P)
            {
                C = _C;
                P = _P; 
            }
        }

        /// <summary>
        /// Peek in the buffer for a complete JSON object or array
        /// </summary>
        /// <returns>Number of items up to and including the closing bracket, -2 if brackets do not match, otherwise -1</returns>
        public int PeekJSON()
        {

            lock (readlock)
            {
                int rend = (head + count) % capacity;
                if (newpeekstart == -1) newpeekstart = head;
                bool full = count == capacity && newpeekstart == head;

                int depth = 0;
                bool indepth = false;
                bool inquote = false;
                byte quote = 0;
                byte prev = 0;
                byte prev2 = 0;
                Stack<pitem> stack = new Stack<pitem>();
                for (int loop = newpeekstart; loop != rend || full; loop = (loop + 1) % capacity)
                {
                    full = false;
                    byte bb = Convert.ToByte(buff[loop]);
                    if (inquote)
                    {
                        // A matching quote that is not escaped ends the string
                        if (bb == quote && (prev != '\\' || prev2 == '\\')) inquote = false;
                    }
                    else
                    {
                        if ((bb == '"' || bb == '\'') && (prev != '\\' || prev2 == '\\'))
                        {
                            quote = bb;
                            inquote = true;
                        }
                        if (bb == '{' || bb == '[')
                        {
                            indepth = true;
                            stack.Push(new pitem(bb, loop));
                            depth++;
                        }
                        else if (bb == '}' || bb == ']')
                        {
                            // A closing bracket with nothing open, or of the wrong kind, means the
                            // data is malformed, so -2 is returned.
                            if (stack.Count == 0) return -2;
                            pitem pk = stack.Peek();
                            if (pk.C == '{' && bb == '}') { depth--; stack.Pop(); }
                            else if (pk.C == '[' && bb == ']') { depth--; stack.Pop(); }
                            else return -2;
                        }

                        if (depth == 0 && indepth)
                        {
                            // found the closing bracket
                            return (head > loop) ? (loop + (capacity - head) + 1) : (loop - head + 1);
                        }
                    }
                    prev2 = prev;
                    prev = bb;
                }
            }
            return -1;
        }


        /// <summary>
        /// Clear the buffer.
        /// </summary>
        public void Clear()
        {
            lock (readlock)
            {
                lock (appendlock)
                {
                    lock (countlock)
                    {
                        head = 0;
                        tail = 0;
                        count = 0;
                        newpeekstart = -1;
                        if (IsUnique) bufKeys.Clear();
                    }
                }
            }

            DataWaitHandle.Reset();
        }


        public void Dispose()
        {
            Dispose(true);
        }

    }


}
