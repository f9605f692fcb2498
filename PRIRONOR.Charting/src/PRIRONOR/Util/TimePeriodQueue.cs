/*
 * Keeps a rolling window of timestamped non-negative values with a running total of their sizes,
 * so Total and Average are read without a scan. Add records the value as the newest entry, moves
 * the previous newest into beforelastone, enqueues it, and trims from the front. Trimming goes
 * first by an optional entry limit, then by a start time worked out from the period type and
 * length. Entries need to arrive in time order, because trimming stops at the first entry still
 * inside the window. Most members lock on the queue object.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Util
    {
    public class TimePeriodQueue
        {
        /// <summary>
        /// Holds the newest added entry, and beforelastone holds the one added before it. Both are
        /// kept apart from the queue, so trimming does not change them, and Clear zeroes them.
        /// </summary>
        private dataInType lastone;
        private dataInType beforelastone;
        public void CopyTo(TimePeriodQueue To)
            {
            // Copies the entries into a new queue, plus the newest and penultimate records and the
            // total. The target keeps its own period, period type and entry limit.
            To.queue = new Queue<dataInType>(queue);
            To.lastone = lastone;
            To.beforelastone = beforelastone;
            To.totalsize = totalsize;
            }
        public void Clear()
            {
            lock (queue)
                {
                queue.Clear();
                lastone = new dataInType();
                beforelastone = new dataInType();
                totalsize = 0;
                }
            }
        public Queue<dataInType> queue=new Queue<dataInType>(500);
        private long timePeriod=0;
        private int _maxEntries = 0; // 0 indicates not used
        /// <summary>
        /// The sum of size over the queued entries, kept in step by every enqueue and dequeue.
        /// </summary>
        private float totalsize;
        private TimePeriodType periodType;

        public TimePeriodQueue(int _period, TimePeriodType _type, int MaxNumberOfEntries=0)
            {
            lastone = new dataInType();
            beforelastone = new dataInType();
            totalsize = 0;
            timePeriod = _period;
            periodType = _type;
            _maxEntries = MaxNumberOfEntries;
            }

        public int Count
            {
            get
                {
                lock(queue)
                    {
                    return queue.Count;
                    }
                }
            }
        public DateTime Oldest
            {
            get
                {
                lock (queue)
                    {
                    // An empty queue gives a zero-tick DateTime for Oldest, Newest and Penultimate
                    // alike.
                    if (queue.Count == 0) return new DateTime();
                    dataInType t = queue.Peek();
                    return new DateTime(t.time);
                    }
                }
            }
        public DateTime Newest
            {
            get
                {
                lock (queue)
                    {
                    if (queue.Count == 0) return new DateTime();
                    return new DateTime(lastone.time);
                    }
                }
            }
        public DateTime Penultimate
            {
            get
                {
                lock (queue)
                    {
                    if (queue.Count == 0) return new DateTime();
                    // After only one Add since construction or Clear, this is the zero-tick time
                    // left from initialization.
                    return new DateTime(beforelastone.time);
                    }
                }
            }
        public struct dataInType
            {
            public long time;
            public float size;
            public dataInType Copy()
                {
                dataInType d = new dataInType();
                d.time = time;
                d.size = size;
                return d;
                }
            }
        // Trim to the size of the period.
        public void TrimQueue(DateTime EndTime = new DateTime())
            {
            // The count limit is applied first: with a limit of 3 and 5 entries, the 2 oldest are
            // removed and their sizes subtracted from the total.
            lock (queue)
                {
                while((_maxEntries!=0) && (queue.Count>_maxEntries)) totalsize -= queue.Dequeue().size;
                }
            // With no end time given, the window ends at the newest entry's time.
            if (EndTime.Ticks == 0)
                {
                EndTime = new DateTime(lastone.time);
                }
            // A period type not listed below leaves the start at tick 0, so no entry is removed by
            // time.
            long StartTimeTicks = 0;
            switch (periodType)
                {
                case TimePeriodType.days:
                    // Day windows start at midnight: 1 day means from the start of EndTime's own
                    // day, and 3 days from the midnight two days earlier. Years count 365 days
                    // each, and month-to-date and year-to-date start on the first day of the month
                    // or year.
                    StartTimeTicks = EndTime.Date.AddDays(-(timePeriod - 1)).Date.Ticks;
                    break;
                case TimePeriodType.years:
                    StartTimeTicks = EndTime.Date.AddDays(-(timePeriod * 365)).Date.Ticks;
                    break;
                case TimePeriodType.hours:
                    StartTimeTicks = EndTime.AddHours(-timePeriod).Ticks;
                    break;
                case TimePeriodType.minutes:
                    StartTimeTicks = EndTime.AddMinutes(-timePeriod).Ticks;
                    break;
                case TimePeriodType.seconds:
                    StartTimeTicks = EndTime.AddSeconds(-timePeriod).Ticks;
                    break;
                case TimePeriodType.monthtodate:
                    StartTimeTicks = new DateTime(EndTime.Year, EndTime.Month, 1).Ticks;
                    break;
                case TimePeriodType.yeartodate:
                    StartTimeTicks = new DateTime(EndTime.Year, 1, 1).Ticks;
                    break;
                }
            lock (queue)
                {
                // Stops at the first entry inside the window, so entries behind it are never
                // checked.
                while (queue.Count > 0)
                    {
                    dataInType inval = queue.Peek();
                    if (inval.time < StartTimeTicks)
                        {
                        inval = queue.Dequeue();
                        totalsize -= inval.size;
                        }
                    else
                        break;
                    }
                }
            }
        // Trim to the given time (UTC as Ticks) period, and add the value to the queue
        public void Add(float value, DateTime time)
            {
            // Negative values are ignored entirely and the newest and penultimate records stay as
            // they were. Zero is accepted and counts toward Average.
            if (value < 0) return;
            lock (queue)
                {
                beforelastone.time = lastone.time;
                beforelastone.size = lastone.size;
                lastone.time = time.Ticks;
                lastone.size = value;
                queue.Enqueue(lastone.Copy());
                totalsize += value;
                // Trims inside the same lock, which is re-entrant for this thread. The entry just
                // added is never trimmed by time, because its time is the end of the window it
                // defines.
                TrimQueue(time);
                }
            }
        public float Total
            {
            get
                {
                return totalsize;
                }
            }
        public float  Average
            {
            get
                {
                lock (queue)
                    {
                    if (queue.Count == 0) return (0);
                    // E.g. sizes 2, 4 and 9 give 15 / 3 = 5.
                    return (totalsize / queue.Count);
                    }
                }
            }
        }
    }
