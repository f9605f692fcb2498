/*
 * Keeps the raw positions of ticks not marked deleted, so callers index a sequence without gaps,
 * and assigns each kept tick to a session offset whose high, low and first and last raw tick it
 * updates. UpdateIndex builds both. Update either appends from CalcedTickCount or rebuilds after
 * any other change, then trims the front of the list once it passes MaxTicks. The Offsets array is
 * rebuilt lazily whenever it is set to null, and a rebuild during an append forces a full reindex.
 * All list access runs under a lock on FilteredIndex, which nested calls on the same thread take
 * again.
 */
using System;
using System.Collections.Generic;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Linq;


namespace PRIRONOR.StoredData
{
    public class TickFilterDeleted : TickFilter
    {
        private Shared.TimeOffset[] _offsets;
        /// <summary>
        /// Search hint into Offsets: since ticks arrive in time order, each lookup continues from
        /// the previous tick's session. A -1 from a gap restarts the scan at 0.
        /// </summary>
        internal int maxOffsetIndex = 0;
        /// <summary>
        /// Session that received the last indexed tick; a change marks the tick that opens a new
        /// session.
        /// </summary>
        internal int lastOffsetIndex = -1;
        /// <summary>
        /// Cache for FindOffset(int); it is reused only while its OrigFrom is positive.
        /// </summary>
        Shared.TimeOffset lastFoundOffset = new Shared.TimeOffset();
        /// <summary>
        /// Limits rebuilds caused by ticks later than every session to one per five seconds.
        /// </summary>
        DateTime lastRebuild = DateTime.MinValue;
        /// <summary>
        /// Raw indices into Ticks in ascending order; position i here is position i of this filter.
        /// </summary>
        protected List<int> FilteredIndex = new List<int>();
        /// <summary>
        /// Raw count already examined; an Added update resumes here, so earlier deleted ticks are
        /// not rescanned.
        /// </summary>
        protected int CalcedTickCount = 0;
        /// <summary>
        /// Sessions whose regular-session high or low was filled from the whole-day values because
        /// no regular-session tick had set them.
        /// </summary>
        protected HashSet<int> seededRegSessions = new HashSet<int>();

        protected TickFilterDeleted() : base() { }
        public TickFilterDeleted(VirtualTicks ticks) : this(ticks, 0) { }
        public TickFilterDeleted(VirtualTicks ticks, int maxTicks) : base(ticks, maxTicks)
        {
            UpdateIndex();
            // The trim removes Count - MaxTicks + 100 entries and leaves MaxTicks - 100: with 1000
            // kept ticks and MaxTicks 500, 600 go and 400 remain, so 100 can arrive before the
            // next trim. PreviousCount is then reset to the filtered count instead of the raw
            // count the base stored.
            if (Count > MaxTicks)
            {
                FilteredIndex.RemoveRange(0, FilteredIndex.Count - MaxTicks + 100);
            }
            PreviousCount = Count;
        }


        public override TickQuote this[int index]  // Property with 'this'.
        {
            get
            {
                lock (FilteredIndex) {
                    return Ticks[FilteredIndex[index]];
                }
            }
        }

        public override int GetTickIndex(int index)
        {
            lock (FilteredIndex)
            {
                // Positions past the end clamp to the newest kept tick; an empty list or a
                // negative position yields raw index 0.
                if (index >= 0 && index < FilteredIndex.Count)
                    return FilteredIndex[index];
                else if (index >= FilteredIndex.Count && FilteredIndex.Count > 0)
                    return FilteredIndex[FilteredIndex.Count - 1];
                else
                    return 0;
            }
        }



        public override int Count
        {
            get { lock (FilteredIndex) { return FilteredIndex.Count; } }
        }

        public Shared.TimeOffset[] Offsets
        {
            get
            {
                // Assigning null through the setter builds a new array, so reading never returns
                // null.
                if (_offsets == null)
                    Offsets = null;

                return _offsets;
            }
            set
            {
                _offsets = value;
                seededRegSessions.Clear();
                // A null assignment builds sessions ending a day past the later of the newest tick
                // and the current time. A non-null array is stored as given and keeps the current
                // search state.
                if (_offsets == null)
                {
                    var Tf = MTUtil.GetTimeFrameOrDefault(Ticks.SymbolData.TimeFrameID);

                    DateTime start_dt;
                    var now = MTUtil.UtcNowSynced;
                    // Without ticks this span is used as it stands. With ticks it becomes one plus
                    // what MarketDaysToMarketDays gives, counting back to the first tick's date,
                    // and is never under 4.
                    var days = SData.Current.ActualStoredDays + 1;
                    if (Ticks.Count > 0)
                    {
                        start_dt = Ticks[Ticks.Count - 1].QuoteTime;
                        if (start_dt < now)
                            start_dt = now;
                        // AddDays throws when the result would pass DateTime.MaxValue; the error
                        // is then logged and the span starts a day after the system clock.
                        try
                        {
                            start_dt = start_dt.AddDays(1);
                        }
                        catch (Exception ex)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, ex, string.Format("TickfilterDeleted Offfsets Symbol: {0}, MTUtil.Utc = {1} ({2}) StartFromDT = {3} ({4})", Ticks?.SymbolData?.Symbol, now, now.Ticks, start_dt.ToString("u"), start_dt.Ticks));
                            start_dt = DateTime.UtcNow.AddDays(1);
                        }
                        days = 1 + Math.Max(3, Tf.MarketDaysToMarketDays(start_dt, Math.Max(100, days * 2), Ticks[ 0 ].QuoteTime.Date));
                    }
                    else
                    {
                        start_dt = now.AddDays(1);
                    }
                    _offsets = MTUtil.CalcTimeOffsets(start_dt, days, Tf, ChartExtendedHoursDisplay.All, MTUtil.TICKS_IN_MINUTE);
                    // The old hints point into the discarded array, so searching starts again from
                    // the first session.
                    maxOffsetIndex = 0;
                    lastOffsetIndex = -1;
                    lastFoundOffset = new Shared.TimeOffset();
                }
            }
        }

        /// <summary>
        /// Returns the first session at or after startOffsetIndex whose OrigTo is not before the
        /// tick, or -1 when the tick falls in the gap before that session's OrigFrom. A tick later
        /// than every session causes one rebuild and a search from 0. If rebuilding is not allowed
        /// or happened within five seconds, the last index is returned, which is -1 for an empty
        /// array.
        /// </summary>
        internal int FindOffset(TickQuote tick, int startOffsetIndex, bool RebuildIfNeeded = true)
        {
            for (int i = Math.Max(0, startOffsetIndex); i < Offsets.Length; i++)
            {
                if (tick.QuoteTimeTicks > Offsets[i].OrigTo)
                    continue;
                if (tick.QuoteTimeTicks < Offsets[i].OrigFrom)
                    return -1;    // Not found
                return i;
            }
            // did not find it in offsets provided, so rebuild them all if allowed
            if (RebuildIfNeeded && lastRebuild.AddSeconds(5) < DateTime.Now)
            {
                Offsets = null;
                lastRebuild = DateTime.Now;
                return FindOffset(tick, 0, false);
            }
            else
                return Offsets.Length - 1;
        }


        /// <summary>
        /// Repeated lookups within the same session are served from lastFoundOffset. Otherwise,
        /// when the array is empty or the last session's Rollover or OrigTo lies before the current
        /// UTC time, everything is reindexed, which also rebuilds the sessions. The first session
        /// whose FirstTick..LastTick range contains rawIndex is then returned and cached.
        /// </summary>
        public Shared.TimeOffset FindOffset(int rawIndex)
        {
            if (lastFoundOffset.OrigFrom > 0 && lastFoundOffset.FirstTick <= rawIndex && lastFoundOffset.LastTick >= rawIndex)
                return lastFoundOffset;
            else
            {
                int OffsetCount = Offsets.Count();
                if (OffsetCount == 0 || (Offsets[OffsetCount - 1].Rollover > 0 && Offsets[OffsetCount - 1].Rollover < DateTime.UtcNow.Ticks) || Offsets[OffsetCount - 1].OrigTo < DateTime.UtcNow.Ticks)
                    UpdateIndex(0);

                // With no match, FirstOrDefault returns the type's default value, and that value
                // is cached too.
                var ret = Offsets.Where(val => val.FirstTick <= rawIndex && val.LastTick >= rawIndex).FirstOrDefault();
                lastFoundOffset = ret;
                return ret;
            }
        }

        /// <summary>
        /// A startIndex of 0 rebuilds the list and the sessions from scratch; a positive value
        /// appends ticks from that raw position on. Unlike the session search, a tick in a gap
        /// between sessions is still kept.
        /// </summary>
        protected virtual void UpdateIndex(int startIndex = 0)
        {
            lock (FilteredIndex)
            {
                int tickCount = Ticks.Count;
                CalcedTickCount = startIndex;
                if (startIndex == 0)
                {
                    FilteredIndex.Clear();
                    Offsets = null;
                }
                for (int i = startIndex; i < tickCount; i++)
                {
                    var tick = Ticks[i];
                    if (tick.IsDeleted)
                        continue;

                    FilteredIndex.Add(i);
                    CalcedTickCount = i + 1;

                    // Offsets block
                    var offsetsBefore = _offsets;
                    // Resuming from the previous tick's session relies on the ticks being in time
                    // order.
                    maxOffsetIndex = FindOffset(tick, maxOffsetIndex);
                    // Only appends check for a rebuild, so a rebuild inside a full pass does not
                    // recurse.
                    if (startIndex != 0 && !ReferenceEquals(offsetsBefore, _offsets))
                    {
                        // The sessions were rebuilt, so all ticks are indexed again into them.
                        UpdateIndex(0);
                        return;
                    }
                    if (maxOffsetIndex >= 0)
                    {
                        // Regular-session values copied from the whole day are cleared before real
                        // ticks are merged in.
                        if (seededRegSessions.Remove(maxOffsetIndex))
                        {
                            Offsets[maxOffsetIndex].DayHighSingleRegSession = Single.MinValue;
                            Offsets[maxOffsetIndex].DayLowSingleRegSession = Single.MaxValue;
                        }
                        // Every kept tick in a session feeds its high and low. LastTick is
                        // overwritten each time, so it ends as the session's newest kept raw
                        // index.
                        Shared.TimeOffset.UpdateHighLow(Offsets, maxOffsetIndex, tick.Price, tick.QuoteTimeTicks, false, false);
                        Offsets[maxOffsetIndex].LastTick = i;
                        // FirstTick is set only when the tick lands in a different session from
                        // the previous kept tick.
                        if (lastOffsetIndex != maxOffsetIndex)
                        {
                            Offsets[maxOffsetIndex].FirstTick = i;
                            lastOffsetIndex = maxOffsetIndex;
                        }
                    }

                }   // for loop
                // Deleted ticks at the tail count as examined too, so the next append starts at
                // the first unseen raw index.
                CalcedTickCount = tickCount;

                // fix potential sequencing issues
                for (int i = 0; i < Offsets.Length; i++)
                {
                    // A regular-session high still at Single.MinValue, or a low still at
                    // Single.MaxValue, means no tick set it. The whole-day value is copied in and
                    // the session is recorded, so that a later append resets the value to the
                    // marker before merging real ticks.
                    var o = Offsets[i];
                    if (o.DayHighSingleRegSession == Single.MinValue)
                    {
                        o.DayHighSingleRegSession = o.DayHighSingle;
                        seededRegSessions.Add(i);
                    }
                    if (o.DayLowSingleRegSession == Single.MaxValue)
                    {
                        o.DayLowSingleRegSession = o.DayLowSingle;
                        seededRegSessions.Add(i);
                    }
                    Offsets[i] = o;
                }
            }
        }

        /// <summary>
        /// Writes one trace line per session with its lows, highs and raw tick range.
        /// </summary>
        void LogOffsets()
        {
            for (int i = 0; i < Offsets.Length; i++)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Offset #{0},\t DayLowSingle={1},\t DayHighSingle={2},\t DayLow={3},\t DayHigh={4},\t FirstTick={5},\t LastTick={6}",
                                    i, Offsets[i].DayLowSingle, Offsets[i].DayHighSingle, Offsets[i].DayLow, Offsets[i].DayHigh, Offsets[i].FirstTick, Offsets[i].LastTick));
            }
        }

        /// <summary>
        /// A failure is logged and the update runs once more; a second failure reaches the caller.
        /// Unlike the base class, this never returns -1.
        /// </summary>
        public override int Update(SymbolDataChangeType changeType)
        {
            try
            {
                return _update(changeType);
            } catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex, string.Format("TickFilterDeleted.Update error for changeType={0}. GOING TO RETRY ", changeType));
                return _update(changeType);
            }
        }

        /// <summary>
        /// Added syncs the raw count and resumes indexing at CalcedTickCount. Any other change
        /// drops cached ticks and reindexes from scratch. The result is the growth of the kept
        /// list, measured before trimming, or 0 when it did not grow. After a full rebuild it is
        /// measured against the previously trimmed count.
        /// </summary>
        public int _update(SymbolDataChangeType changeType)
        {
            lock (FilteredIndex)
            {
                int newTickCount = 0;
                int beforeCount = Count;
                if (changeType == SymbolDataChangeType.Added)
                {
                    Ticks.Count = Ticks.SymbolData.NumTicks;
                    // New ticks in Ticks collection, let the filter know
                    UpdateIndex(CalcedTickCount);
                }
                else
                {
                    Ticks.ClearCache();
                    Ticks.Count = Ticks.SymbolData.NumTicks;
                    UpdateIndex();
                }
                int afterCount = Count;
                if (afterCount > beforeCount)
                {
                    newTickCount = afterCount - beforeCount;
                    // Make this list smaller
                    if (afterCount > MaxTicks)
                    {
                        // Same trim as the constructor, leaving MaxTicks - 100 entries.
                        FilteredIndex.RemoveRange(0, FilteredIndex.Count - MaxTicks + 100);
                    }
                }
                return newTickCount;
            }
        }

        /// <summary>
        /// Returns the filtered position of the highest price, or -1 when nothing is kept. The
        /// strict comparison keeps the earliest position on ties.
        /// </summary>
        public int FindHighest()
        {
            double highest = Double.MinValue;
            int retIndex = -1;
            TickQuote tempTick = new TickQuote();

            lock (FilteredIndex)
            {
                int chartCount = Count;
                for (int i = 0; i < chartCount; i++)
                {
                    tempTick = Ticks[ FilteredIndex[i] ];
                    if (highest < tempTick.Price)
                    {
                        highest = tempTick.Price;
                        retIndex = i;
                    }
                }
            }
            return retIndex;
        }


        /// <summary>
        /// Mirror of FindHighest for the lowest price, again keeping the earliest position on ties.
        /// </summary>
        public int FindLowest()
        {
            double smallest = Double.MaxValue;
            int retIndex = -1;
            TickQuote tempTick = new TickQuote();

            lock (FilteredIndex)
            {
                int chartCount = Count;
                for (int i = 0; i < chartCount; i++)
                {
                    tempTick = Ticks[ FilteredIndex[i] ];
                    if (smallest > tempTick.Price)
                    {
                        smallest = tempTick.Price;
                        retIndex = i;
                    }
                }
            }
            return retIndex;
        }


        /// <summary>
        /// Linear scan for the kept tick nearest in time to searchTick, in either direction. Ties
        /// keep the earlier position, and an empty list gives -1.
        /// </summary>
        public int FindDateTimeX(Int64 searchTick)
        {
            Int64 lowestTick = Int64.MaxValue;
            int retIndex = -1;
            TickQuote tempTick = new TickQuote();

            lock (FilteredIndex)
            {
                int chartCount = Count;
                for (int i = 0; i < chartCount; i++)
                {
                    tempTick = Ticks[FilteredIndex[i]];
                    if (lowestTick > Math.Abs(tempTick.QuoteTimeTicks - searchTick))
                    {
                        lowestTick = Math.Abs(tempTick.QuoteTimeTicks - searchTick);
                        retIndex = i;
                    }
                }
            }
            return retIndex;
        }


        /// <summary>
        /// Returns the first filtered position whose time is earlier than the kept tick before it,
        /// or -1 when times never decrease or fewer than two ticks are kept. PreviousTick starts at
        /// 0, so position 0 is not reported for non-negative times.
        /// </summary>
        public int FindBadSequence()
        {
            Int64 PreviousTick = 0;
            TickQuote tempTick = new TickQuote();

            lock (FilteredIndex)
            {
                int chartCount = Count;
                if (chartCount < 2)
                    return -1;
                for (int i = 0; i < chartCount; i++)
                {
                    tempTick = Ticks[FilteredIndex[i]];
                    if (PreviousTick > tempTick.QuoteTimeTicks)
                    {
                        return i;
                    }
                    PreviousTick = tempTick.QuoteTimeTicks;
                }
            }
            return -1;
        }


        /// <summary>
        /// leanDirection picks a side of the bracket from BinarySearchTime: negative returns left,
        /// positive returns right, and zero returns the nearer, with ties going right. For kept
        /// times 10, 20, 30 and searchTick 24, the search leaves left 1 and right 2; the distances
        /// are 4 and 6, so 1 is returned.
        /// </summary>
        public int FindDateTime(Int64 searchTick, Int64 leanDirection = 0)
        {
            lock (FilteredIndex)
            {
                if (Count == 0)
                    return -1;

                int left = 0;
                int right = 0;

                // The lock is reentrant, so the nested locks in BinarySearchTime and the indexer
                // proceed on this thread.
                BinarySearchTime(searchTick, ref left, ref right);

                if (leanDirection < 0)
                    return left;
                else if (leanDirection > 0)
                    return right;

                Int64 absLeft = Math.Abs(this[left].QuoteTimeTicks - searchTick);
                Int64 absRight = Math.Abs(this[right].QuoteTimeTicks - searchTick);

                if (absLeft < absRight)
                {
                    return left;
                }

                return right;
            }
        }


        /// <summary>
        /// Find the index containing the closes tick. Note: Does not check for deleted ticks
        /// </summary>
        /// <param name="timeTick"></param>
        /// <returns>Index to first tick with a time equal of after the passed in time</returns>
        public void BinarySearchTime(Int64 timeTick, ref int left, ref int right)
        {
            try
            {
            lock (FilteredIndex)
            {
                // Positions are filtered positions, and the kept ticks must be in time order. A
                // time before the first tick sets both sides to 0, a time after the last sets both
                // to Count - 1, and an exact match sets both to that position. Otherwise the loop
                // narrows until the sides are adjacent, with left's time at or below timeTick and
                // right's at or above.
                left = 0;
                right = Count - 1;

                Int64 leftTimeTick = 0;
                int middle = 0;

                if (timeTick < Ticks[ FilteredIndex[left] ].QuoteTimeTicks)
                {
                    right = left;
                    return;
                }
                if (timeTick > Ticks[ FilteredIndex[right] ].QuoteTimeTicks)
                {
                    left = right;
                    return;
                }

                while (right > left + 1)
                {
                    middle = (right + left) / 2;
                    leftTimeTick = Ticks[ FilteredIndex[middle] ].QuoteTimeTicks;
                    if (timeTick < leftTimeTick)
                        right = middle;
                    else if (timeTick > leftTimeTick)
                        left = middle;
                    else
                    {
                        // Stop here
                        left = middle;
                        right = middle;
                        return;
                    }
                }
            }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and left and right keep whatever values the
                // search had assigned.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, "BinarySearchTime");
            }
        }
    }
}
