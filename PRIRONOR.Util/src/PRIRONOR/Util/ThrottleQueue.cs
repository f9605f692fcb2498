/*
 * Limits how many events may occur within a sliding time window. Each event is stored as a record
 * of its UTC tick time and an optional ID. Records older than Period ticks are trimmed from the
 * front before any limit check. Throttling applies once the remaining count reaches
 * MaxConnections. AddWait polls for a free slot while holding a second lock, so waiting callers
 * are served one at a time. An ID of 0 marks a record that cannot be updated or removed later.
 */
using System;
using System.Text;
using System.Threading;

namespace PRIRONOR.Util
{
    public class ThrottleQueue
    {
        private BufferQueue<ThrottleQueueRec> queue = new BufferQueue<ThrottleQueueRec>(10, true);
        public int MaxConnections { get; set; }
        /// <summary>
        /// Window length in DateTime ticks (100 ns), so one second is 10,000,000.
        /// </summary>
        private long _period;
        public long Period { get { return _period; } set { _period = value; } }


        public ThrottleQueue(int maxConnections, long inPeriod)
        {
            MaxConnections = maxConnections;
            Period = inPeriod;
        }
        /// <summary>
        /// Drops records from the front while they are older than Period and stops at the first
        /// recent one. This relies on PeekOne returning the oldest record.
        /// </summary>
        private void TrimQueue()
        {
            lock (queue)
            {
                long testticks = DateTime.UtcNow.Ticks;
                while (queue.Count > 0)
                {
                    var ticks = queue.PeekOne().TimeTicks;
                    var diff = testticks - ticks;
                    if (diff > Period)
                    {
                        ticks = queue.DequeueOne().TimeTicks;
                    }
                    else break;
                }
            }
        }
        /// <summary>
        /// Records an event even if the limit is already reached; only AddAvailable enforces the
        /// limit.
        /// </summary>
        public void Add(long id = 0)
        {
            lock (queue)
            {
                queue.Enqueue(new ThrottleQueueRec { TimeTicks = DateTime.UtcNow.Ticks, ID = id });
            }
        }
        /// <summary>
        /// Removes every record with this ID and adds a new one stamped now, which restarts that
        /// ID's time in the window. Calling Add inside the lock works because Monitor locks are
        /// reentrant.
        /// </summary>
        public void Update(long id)
        {
            if (id == 0) return;
            lock (queue)
            {
                queue.Delete(X => X.ID == id);
                Add(id);
            }
        }
        public void Remove(long id)
        {
            if (id == 0) return;
            lock (queue)
            {
                queue.Delete(X => X.ID == id);
            }
        }
        /// <summary>
        /// The limit check and the enqueue happen under one lock, so two callers cannot both take
        /// the last free slot.
        /// </summary>
        public bool AddAvailable(long id = 0)
        {
            lock (queue)
            {
                if (ShouldThrottle()) return false;

                long time = DateTime.UtcNow.Ticks;
                queue.Enqueue(new ThrottleQueueRec { TimeTicks = time, ID = id });
                return true;
            }
        }
        public bool ShouldThrottle()
        {
            lock (queue)
            {
                TrimQueue();
                return queue.Count >= MaxConnections;
            }
        }
        /// <summary>
        /// Returns the ticks until a slot frees up. Example: MaxConnections 3 and 5 live records
        /// give pos 2, so records 0–2 must expire, and the wait is Period minus the age of record
        /// 2, never below 0.
        /// </summary>
        public long MinWait()
        {
            lock (queue)
            {
                TrimQueue();
                int count = queue.Count;
                if (count < MaxConnections) return 0;

                int pos = count - MaxConnections;

                ThrottleQueueRec[] arr = queue.Peek();
                long item = arr[pos].TimeTicks;

                long min = Math.Max(Period - (DateTime.UtcNow.Ticks - item), 0);
                return min;
            }
        }

        /// <summary>
        /// Read without locking or trimming, so the value may include expired records.
        /// </summary>
        public int Count
        {
            get
            {
                return queue.Count;
            }
        }

        private object _waitLock;
        /// <summary>
        /// Created on first use. CompareExchange makes sure that if two threads race, only one
        /// object is stored and both return it.
        /// </summary>
        public object WaitLock
        {
            get
            {
                if (_waitLock == null) Interlocked.CompareExchange(ref _waitLock, new object(), null);
                return _waitLock;
            }
        }

        public bool AddWait(int timeoutMilliseconds, long id = 0, bool addOnTimeout = false)
        {
            return AddWait(timeoutMilliseconds, CancellationToken.None, id, addOnTimeout);
        }

        public bool AddWait(int timeoutMilliseconds, CancellationToken cancelToken, long id = 0, bool addOnTimeout = false)
        {
            // The deadline is fixed before waiting for the lock, so time spent waiting for
            // WaitLock counts against the timeout. Example: 500 ms adds 5,000,000 ticks.
            var end = DateTime.UtcNow.Ticks + (timeoutMilliseconds * 10000L);
            if (System.Threading.Monitor.TryEnter(WaitLock, timeoutMilliseconds))
            {
                try
                {
                    // Tries at least once even if the deadline has passed, then retries every 10
                    // ms until success, the deadline, or cancellation. Cancellation is only
                    // checked between attempts.
                    do
                    {
                        if (AddAvailable(id)) return true;
                        System.Threading.Thread.Sleep(10);

                    } while (DateTime.UtcNow.Ticks < end && !cancelToken.IsCancellationRequested);
                }
                finally
                {
                    System.Threading.Monitor.Exit(WaitLock);
                }
            }
            // Reached on timeout, on cancellation, or when WaitLock could not be obtained in time.
            // With addOnTimeout the event is recorded anyway, past the limit.
            if (addOnTimeout) Add(id);
            return false;
        }


        public string LogToString()
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendLine($"ThrottleQue LOG: Count={Count}");
            lock (queue)
            {
                ThrottleQueueRec[] arr = queue.Peek();
                for (int i = 0; i < arr.Length; i++)
                {
                    ret.AppendLine($"\t REC: {arr[i].TimeTicks} {new DateTime(arr[i].TimeTicks)} ID={arr[i].ID}");
                }

            }
            return ret.ToString();
        }
    }

}
