/*
 * Keeps timestamped double values for a sliding time window and reports their running total,
 * average, count, high and low. Add stamps each value with the current UTC ticks, updates the sums
 * and extremes, and then calls TrimQueue. TrimQueue drops entries older than the window from the
 * front and rescans for high and low only if a dropped value was one of them. Trimming happens
 * only inside Add, so the getters reflect the queue as it stood after the last Add.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// This TimedQueue keeps data over a time period and provides
    /// general information about the data (average, total, etc.)
    /// See also: PaintbarAnchorData.cs
    /// </summary>
    public class TimedQueue
    {
        private const int AUTO_TRIM_FREQ = 40;

        /// <summary>
        /// One queued sample, holding its UTC tick timestamp and its value.
        /// </summary>
        private struct dataInType
        {
            public long time;
            public double value;
            public dataInType Copy()
            {
                return new dataInType
                {
                    time = time,
                    value = value
                };
            }
        }

        private dataInType lastone;
        /// <summary>
        /// The initial capacity of 500 only pre-sizes storage. This queue is also the lock object
        /// for queue, high and low updates.
        /// </summary>
        private Queue<dataInType> queue = new(500);

        private double total;
        private double high;
        private double low;
        private long timePeriodTicks = 0;
        private long timePeriod = 0;

        /// <summary>
        /// period is in seconds. The default of 60 gives 60 × 10,000,000 = 600,000,000 ticks of
        /// window.
        /// </summary>
        public TimedQueue(int period = 60)
        {
            total = 0;
            high = double.MinValue;
            low = double.MaxValue;

            timePeriod = period;
            timePeriodTicks = period * TimeSpan.TicksPerSecond;
        }

        private void TrimQueue()
        {
            lock (queue)
            {
                long ticks = DateTime.UtcNow.Ticks;
                bool calcAvg = false;

                while (queue.Count > 0)
                {
                    dataInType item = queue.Peek();

                    // Entries are enqueued in time order, so the first one still inside the window
                    // ends the scan.
                    if (ticks - item.time > timePeriodTicks)
                    {
                        item = queue.Dequeue();
                        total -= item.value;

                        // Only removing a value equal to the current high or low can make that
                        // extreme stale. Any other removal leaves both unchanged and avoids a full
                        // rescan.
                        if ((item.value == high) || (item.value == low))
                            calcAvg = true;
                    }
                    else
                    {
                        break;
                    }
                }

                if (calcAvg)
                {
                    high = double.MinValue;
                    low = double.MaxValue;

                    // If the queue emptied, high and low stay at their sentinels, and the High and
                    // Low getters report 0.
                    if (queue.Count != 0)
                    {
                        dataInType[] arr = queue.ToArray();

                        foreach (dataInType val in arr)
                        {
                            if (val.value < low)
                            {
                                low = val.value;
                            }

                            if (val.value > high)
                            {
                                high = val.value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
                high = double.MinValue;
                low = double.MaxValue;
            }

            total = 0;
        }

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="value">double value</param>
        public void Add(double value)
        {
            // lastone is overwritten on every Add, and Copy enqueues an independent struct value.
            lock (queue)
            {
                lastone.time = DateTime.UtcNow.Ticks;
                lastone.value = value;
                queue.Enqueue(lastone.Copy());
                total += value;

                // The first value after construction or Clear beats both sentinels, so it becomes
                // both high and low.
                if (value > high)
                    high = value;
                if (value < low)
                    low = value;
            }

            TrimQueue();
        }

        /// <summary>
        /// Total
        /// </summary>
        public double Total
        {
            get
            {
                return total;
            }
        }

        /// <summary>
        /// Average
        /// </summary>
        public double Average
        {
            get
            {
                // Example: values 4, 6 and 20 still in the window give 30 / 3 = 10. An empty queue
                // yields 0 rather than dividing by zero.
                return queue.Count > 0 ? total / queue.Count : 0;
            }
        }

        /// <summary>
        /// Count 
        /// </summary>
        public double Count
        {
            get
            {
                return queue.Count;
            }
        }

        /// <summary>
        /// High
        /// </summary>
        public double High
        {
            get
            {
                // Returns 0 when the queue is empty, hiding the double.MinValue sentinel. Low does
                // the same with double.MaxValue.
                return queue.Count > 0 ? high : 0;
            }
        }

        /// <summary>
        /// Low 
        /// </summary>
        public double Low
        {
            get
            {
                return queue.Count > 0 ? low : 0;
            }
        }
    }
}
