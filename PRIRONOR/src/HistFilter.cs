using System;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
    /// <summary>
    /// The daily bars a historical data window lists: every bar of the source, in order. A
    /// filtered index maps to the bar's index in the source; the Find methods give filtered
    /// indexes (-1 when none).
    /// </summary>
    public class HistFilter
    {
        protected readonly List<HistQuote> Quotes;
        protected readonly List<int> FilteredIndex = new List<int>();

        public HistFilter(List<HistQuote> quotes)
        {
            Quotes = quotes ?? new List<HistQuote>();
            UpdateIndex();
        }

        /// <summary>
        /// Whether a bar is listed; all are here.
        /// </summary>
        protected virtual bool Include(HistQuote quote)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the list of listed bars; returns how many are listed.
        /// </summary>
        public int UpdateIndex()
        {
            lock (FilteredIndex)
            {
                FilteredIndex.Clear();
                for (int i = 0; i < Quotes.Count; i++)
                    if (Include(Quotes[i])) FilteredIndex.Add(i);
                return FilteredIndex.Count;
            }
        }

        public int Count
        {
            get { lock (FilteredIndex) return FilteredIndex.Count; }
        }

        public HistQuote this[int index]
        {
            get { return Quotes[GetQuoteIndex(index)]; }
        }

        /// <summary>
        /// The source index of a listed bar; past the end gives the last one, an empty list 0.
        /// </summary>
        public int GetQuoteIndex(int index)
        {
            lock (FilteredIndex)
            {
                if (index >= 0 && index < FilteredIndex.Count) return FilteredIndex[index];
                if (index >= FilteredIndex.Count && FilteredIndex.Count > 0) return FilteredIndex[FilteredIndex.Count - 1];
                return 0;
            }
        }

        public int FindHighest()
        {
            lock (FilteredIndex)
            {
                int ret = -1;
                float highest = float.MinValue;
                for (int i = 0; i < FilteredIndex.Count; i++)
                {
                    float high = Quotes[FilteredIndex[i]].High;
                    if (high > highest)
                    {
                        highest = high;
                        ret = i;
                    }
                }
                return ret;
            }
        }

        public int FindLowest()
        {
            lock (FilteredIndex)
            {
                int ret = -1;
                float lowest = float.MaxValue;
                for (int i = 0; i < FilteredIndex.Count; i++)
                {
                    float low = Quotes[FilteredIndex[i]].Low;
                    if (low < lowest)
                    {
                        lowest = low;
                        ret = i;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// The first listed bar dated before the one ahead of it; -1 when the dates only rise.
        /// </summary>
        public int FindBadSequence()
        {
            lock (FilteredIndex)
            {
                for (int i = 1; i < FilteredIndex.Count; i++)
                {
                    if (Quotes[FilteredIndex[i]].QuoteDate < Quotes[FilteredIndex[i - 1]].QuoteDate) return i;
                }
                return -1;
            }
        }

        /// <summary>
        /// The listed bar of the date (ticks): a negative leanDirection gives the bar at or before
        /// it, a positive one the bar at or after it, 0 the nearest (ties go to the later bar).
        /// </summary>
        public int FindDateTime(long findTime, long leanDirection = 0)
        {
            lock (FilteredIndex)
            {
                int count = FilteredIndex.Count;
                if (count == 0) return -1;
                int left = 0, right = count - 1;
                if (Quotes[FilteredIndex[0]].QuoteDateTime.Ticks >= findTime) right = 0;
                else if (Quotes[FilteredIndex[count - 1]].QuoteDateTime.Ticks <= findTime) left = count - 1;
                else
                {
                    while (right - left > 1)
                    {
                        int mid = (left + right) / 2;
                        long t = Quotes[FilteredIndex[mid]].QuoteDateTime.Ticks;
                        if (t == findTime) return mid;
                        if (t < findTime) left = mid; else right = mid;
                    }
                }
                if (leanDirection < 0) return left;
                if (leanDirection > 0) return right;
                long dl = Math.Abs(Quotes[FilteredIndex[left]].QuoteDateTime.Ticks - findTime);
                long dr = Math.Abs(Quotes[FilteredIndex[right]].QuoteDateTime.Ticks - findTime);
                return dl < dr ? left : right;
            }
        }
    }

    /// <summary>
    /// Lists only the bars whose volume is at least the block size.
    /// </summary>
    public class HistFilterVolume : HistFilter
    {
        private readonly double _minVolume;

        public HistFilterVolume(List<HistQuote> quotes, double minVolume) : base(quotes)
        {
            _minVolume = minVolume;
            UpdateIndex();
        }

        protected override bool Include(HistQuote quote)
        {
            return quote.Volume >= _minVolume;
        }
    }
}
