/*
 * Narrows the deleted-tick filter to ticks whose Volume reaches a trade size, while every
 * non-deleted tick inside a session still feeds that session's high and low. Construction goes
 * through the base's parameterless constructor, so the threshold is set before the first
 * UpdateIndex runs. Trimming, Update and the searches inherited from TickFilterDeleted then work
 * on this smaller list.
 */
using System;
using PRIRONOR.Util;

namespace PRIRONOR.StoredData
{
    public class TickFilterTrades : TickFilterDeleted
    {
        public TickFilterTrades(VirtualTicks ticks, double filterTradeSize) : this(ticks, filterTradeSize, 0) { }
        /// <summary>
        /// Minimum Volume for a tick to be kept; the comparison is inclusive, so a trade of exactly
        /// this size is kept.
        /// </summary>
        double FilterTradeSize = 0;
        /// <summary>
        /// Nothing is indexed until Ticks and the threshold are assigned here. The trim and the
        /// reset of PreviousCount match TickFilterDeleted's constructor.
        /// </summary>
        public TickFilterTrades(VirtualTicks ticks, double filterTradeSize, int maxTicks)
        {
            FilterTradeSize = filterTradeSize;
            InitializeBase(ticks, maxTicks);
            UpdateIndex();
            if (Count > MaxTicks)
            {
                FilteredIndex.RemoveRange(0, FilteredIndex.Count - MaxTicks + 100);
            }
            PreviousCount = Count;
        }


        protected override void UpdateIndex(int startIndex = 0)
        {
            lock (FilteredIndex)
            {
                int tickCount = Ticks.Count;
                // Captured before startIndex is reused as the cursor of the first-tick search
                // below. Without it, a full rebuild would look like an append, and a session
                // rebuild inside it would restart the pass.
                bool appending = startIndex != 0;
                CalcedTickCount = startIndex;
                TickQuote tick, prevTick = new TickQuote();
                if (startIndex == 0)
                {
                    FilteredIndex.Clear();
                    Offsets = null;
                    // Get the first tick after the session open
                    if (tickCount > 0)
                    {
                        // Finds the first qualifying tick inside a session, and every non-deleted
                        // tick before it still feeds the high and low. The null assignment above
                        // also cleared seededRegSessions, so no reset is needed here. If no tick
                        // qualifies, startIndex ends at tickCount and the main loop does nothing.
                        for (startIndex = 0; startIndex < tickCount; startIndex++)
                        {
                            tick = Ticks[startIndex];
                            if (!tick.IsDeleted)
                            {
                                // Offsets block
                                maxOffsetIndex = FindOffset(tick, maxOffsetIndex);
                                if (maxOffsetIndex >= 0)
                                {
                                    Shared.TimeOffset.UpdateHighLow(Offsets, maxOffsetIndex, tick.Price, tick.QuoteTimeTicks, false, false);
                                    if (tick.Volume >= FilterTradeSize)
                                    {
                                        FilteredIndex.Add(startIndex);
                                        Offsets[maxOffsetIndex].LastTick = 0;
                                        Offsets[maxOffsetIndex].FirstTick = 0;
                                        lastOffsetIndex = maxOffsetIndex;
                                        // Moves the cursor past the tick just taken, so the main
                                        // loop starts at the next raw index.
                                        startIndex++;
                                        break;
                                    }
                                }
                                prevTick = tick;
                            }
                        }
                    }
                }
                if (prevTick.QuoteTimeTicks == 0 && startIndex > 0)
                    prevTick = Ticks[startIndex - 1];

                // Same session bookkeeping as the base, except that only qualifying ticks enter
                // the list and set FirstTick and LastTick. Unlike the base, a tick in a gap
                // between sessions is never kept.
                for (int i = startIndex; i < tickCount; i++)
                {
                    tick = Ticks[i];
                    if (tick.IsDeleted )
                        continue;

                    // Offsets block
                    var offsetsBefore = Offsets;
                    maxOffsetIndex = FindOffset(tick, maxOffsetIndex);
                    if (appending && !ReferenceEquals(offsetsBefore, Offsets))
                    {
                        // The sessions were rebuilt, so all ticks are indexed again into them.
                        UpdateIndex(0);
                        return;
                    }
                    if (maxOffsetIndex >= 0)
                    {
                        if (seededRegSessions.Remove(maxOffsetIndex))
                        {
                            Offsets[maxOffsetIndex].DayHighSingleRegSession = Single.MinValue;
                            Offsets[maxOffsetIndex].DayLowSingleRegSession = Single.MaxValue;
                        }
                        // The high and low take every non-deleted tick in the session, whatever
                        // its volume.
                        Shared.TimeOffset.UpdateHighLow(Offsets, maxOffsetIndex, tick.Price, tick.QuoteTimeTicks, false, false);
                        if (tick.Volume >= FilterTradeSize) 
                        {
                            FilteredIndex.Add(i);
                            CalcedTickCount = i + 1;
                            Offsets[maxOffsetIndex].LastTick = i;
                            if (lastOffsetIndex != maxOffsetIndex)
                            {
                                Offsets[maxOffsetIndex].FirstTick = i;
                                lastOffsetIndex = maxOffsetIndex;
                            }
                        }
                    }
                    prevTick = tick;
                }
                // Covers deleted and undersized ticks at the tail as well, so the next append
                // starts after the last examined raw index.
                CalcedTickCount = tickCount;

                // fix potential sequencing issues
                for (int i = 0; i < Offsets.Length; i++)
                {
                    // Same seeding of untouched regular-session values from the whole-day values
                    // as the base, recorded so that a later append resets them.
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
    }
}
