/*
 * Presents one symbol's stored ticks as an IList<TickQuote> for charting by reading them in pages
 * of TicksPerPage rows; a row r lives on the page that starts at r / TicksPerPage * TicksPerPage.
 * Up to four pages are held at once, and when a new one is needed the least recently stamped page
 * is replaced, using a static counter shared by all instances. GetValue is the only read path: the
 * indexer, the enumerator, the searches and the high/low scan all go through it, and it also
 * remembers the last row it returned. Count is a snapshot of SymbolData.NumTicks that moves only
 * through its setter or through AutoClearCache.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace PRIRONOR.StoredData
{
    //
    // VirtualTicks
    // - provides an IList<TickQuote> interface to StoredData.SymbolData to allow for easier integration into charting
    // - allows for charting custom len1 timeframe
    //
    public class VirtualTicks : IList<TickQuote>
    {
        /// <summary>
        /// The number of rows per cached page. Every page boundary and slot offset is computed from
        /// it, so it must be positive; zero makes MapToLowerBoundary divide by zero. Change it only
        /// through SetPageSize so that pages cut to the old size are dropped.
        /// </summary>
        private int TicksPerPage;

        // symbol currently loaded in memory
        public SymbolData SymbolData { get; private set; }

        // cached pages
        private DataPage[] _cachePages;

        /// <summary>
        /// Passed to SymbolData.GetTicks and SymbolData.CopyTicks as their no-lock argument; only
        /// the second constructor sets it.
        /// </summary>
        private bool NoLocks = false;
        /// <summary>
        /// When true, GetValue and CopyTo return ticks with Ask, Bid and Price negated.
        /// </summary>
        public bool Inverted = false;

        /// <summary>
        /// Lets GetValue raise Count to SymbolData.NumTicks when a row at or beyond Count but below
        /// NumTicks is asked for, instead of throwing.
        /// </summary>
        public bool AutoClearCache { get; set; }

        #region TickArray
        //
        // a single page of data that we store in the cache
        //
        private class DataPage
        {
            // the actual tick data
            public TickQuote[] _tickData;

            /// <summary>
            /// These are absolute row numbers. HighestIndex can fall short of the page's upper
            /// boundary when the symbol had fewer ticks at load time, for example rows 200 to 229
            /// on a 100-row page.
            /// </summary>
            private int _lowestIndexValue;
            private int _highestIndexValue;

            // how long ago this page was used
            public long LastUsed = 9;

            /// <summary>
            /// _tickData[0] holds row startIndex, and because startIndex is always a page boundary,
            /// a row's slot in the array is rowIndex % TicksPerPage.
            /// </summary>
            public DataPage(TickQuote[] tickData, int startIndex, int endIndex)
            {
                _tickData = tickData;
                _lowestIndexValue = startIndex;
                _highestIndexValue = endIndex;

                Debug.Assert((_lowestIndexValue >= 0), $"Invalid _lowestIndexValue: {_lowestIndexValue}");
                Debug.Assert((_highestIndexValue >= 0), $"Invalid _highestIndexValue: {_highestIndexValue}");
            }

            public int LowestIndex
            {
                get { return _lowestIndexValue; }
            }

            public int HighestIndex
            {
                get { return _highestIndexValue; }
            }
        }
        #endregion
        #region Class ClassEnumerator
        //
        // enumerator
        //
        private class ClassEnumerator : IEnumerator<TickQuote>
        {
            private VirtualTicks _tickList;
            /// <summary>
            /// The position starts at -1 so that the first MoveNext lands on row 0.
            /// </summary>
            private int _index;        

            public ClassEnumerator(VirtualTicks classList)
            {
                _tickList = classList;
                _index = -1;
            }

            public void Reset()
            {
                _index = -1;
            }

            public object Current
            {
                // Every access goes through GetValue, so a row the list cannot reach throws here,
                // and reading the same row again is served by the single-row memo.
                get { return _tickList.GetValue(_index); }
            }

            public bool MoveNext()
            {
                // Compared against the live Count, so raising Count during enumeration adds rows
                // to the walk and lowering it ends the walk early.
                _index++;
                if (_index >= _tickList.Count)
                    return false;
                return true;
            }

            TickQuote IEnumerator<TickQuote>.Current
            {
                get { return (TickQuote)Current; }
            }

            public void Dispose() { }
        }
        #endregion
        #region Public Properties
        //
        // Construct and destruct
        //
        public VirtualTicks(SymbolData symData, int ticksPerPage, bool _Inverted = false)
        {
            // Only a missing symbol is rejected here; ticksPerPage is not checked.
            if (symData == null) throw new ArgumentNullException(nameof(symData));
            SymbolData = symData;
            TicksPerPage = ticksPerPage;
            // Ticks added to the symbol later stay hidden until Count is raised by its setter or
            // by the AutoClearCache path in GetValue.
            _count = symData.NumTicks;

            // The four slots are fixed for the life of the instance; ClearCache only empties them.
            _cachePages = new DataPage[4];

            Inverted = _Inverted;
        }
        public VirtualTicks(SymbolData symData, int ticksPerPage, bool noLocks, bool autoClear = false, bool Inverted = false) : this(symData, ticksPerPage, Inverted)
        {
            // Chains to the first constructor for the symbol, page size and inversion, then sets
            // the two options that constructor lacks.
            NoLocks = noLocks;
            AutoClearCache = autoClear;
        }

        /// <summary>
        /// Returns the memo when rowIndex matches the last row served. Otherwise it finds the row's
        /// page in the cache or loads it, reads slot rowIndex % TicksPerPage, applies inversion and
        /// stores the result as the new memo. For example, with TicksPerPage 100, row 250 reads
        /// slot 50 of the page whose LowestIndex is 200. Any failure is logged and rethrown as a
        /// VirtualTicksException.
        /// </summary>
        public TickQuote GetValue(int rowIndex)
        {
            DataPage page = null;
            bool bLoadedIntoCache = false;

            //
            // we may have more rows than there are ticks if we are charting something other than ticks
            //
            if (rowIndex >= Count)
            {
                // synchronize our rows with the ticks list
                if (AutoClearCache && rowIndex < SymbolData.NumTicks)
                {
                    // Raising Count leaves the cache alone, because a last page that was cached
                    // partly full is reloaded by _getCachePage once a row past its HighestIndex is
                    // asked for.
                    Count = SymbolData.NumTicks;
                }
                else
                    throw new VirtualTicksException("rowIndex", $"Requested row index ({rowIndex}) is >= the number of ticks ({Count}) for symbol {SymbolData.Symbol} (SymbolData.NumTicks={SymbolData.NumTicks})");
            }

            try
            {
                lock (_cachePageLock)
                {
                    // A memo hit skips the page lookup entirely; lastRowIndex -99 means the memo
                    // is empty.
                    if (rowIndex == lastRowIndex)
                    {
                        return lastTickQuote;
                    }
                }

                // get the index to the in-memory cache, or main memory
                page = GetCachePage(rowIndex);
                // A null page means no slot holds a page starting at this row's boundary.
                if (page == null)
                {
                    // if the page pointer is null, we need to load it into memory...
                    page = LoadValueIntoCache(rowIndex);
                    Debug.Assert(page != null, $"VT - Null Page - rowIndex={rowIndex}, Count={Count} for symbol {SymbolData.Symbol}");
                    bLoadedIntoCache = true;
                }
                // A negative rowIndex maps to boundary 0 but gives a negative slot here, so the
                // read throws and leaves through the catch below.
                TickQuote tick = page._tickData[rowIndex % TicksPerPage];

                // The tick was copied out of the page above, so negation touches only the copy in
                // tick, never the cached page. A repeated read of the same row returns
                // the already negated copy without negating it again.
                if (Inverted)
                {
                    tick.Ask = -tick.Ask;
                    tick.Bid = -tick.Bid;
                    tick.Price = -tick.Price;
                }

                // The memo is written under the same lock that ClearCache uses to reset it, so a
                // clear and a store cannot interleave halfway.
                lock (_cachePageLock)
                {
                    lastTickQuote = tick;
                    lastRowIndex = rowIndex;
                }

                return tick;
            }
            catch (Exception ex)
            {
                // Drops the memo before reporting, so the next call always goes back to the pages.
                lastRowIndex = -99;

                // Page is non-null when the failure came after a successful lookup or load, so its
                // bounds are logged together with a dump of every slot.
                if (page != null)
                {
                    MTError.AddError(
                                   MTErrorObj.ErrorTypes.Error,
                                   Util.MTErrorObj.Severities.High,
                                   Util.MTErrorObj.Actions.Log,
                                   $"symbol {SymbolData.Symbol}, this.Count={Count}, SymbolData.NumTicks={SymbolData.NumTicks}, rowIndex={rowIndex}, page.LowestIndex={page.LowestIndex}, page.HighestIndex={page.HighestIndex}, page._tickData.Length={page._tickData.Length}, TicksPerPage={TicksPerPage} loadedIntoCache={bLoadedIntoCache}" + Environment.NewLine +
                                   $"{LogCurrentCache()} ERROR: {ex.Message}",
                                   null,
                                   ex,
                                   "VirtualTicks");

                    Trace.WriteLine($"VirtualTicks.GetValue ERROR 1: symbol {SymbolData.Symbol}, this.Count={Count}, SymbolData.NumTicks={SymbolData.NumTicks}, rowIndex={rowIndex}, page.LowestIndex={page.LowestIndex}, page.HighestIndex={page.HighestIndex}, page._tickData.Length={page._tickData.Length}, TicksPerPage={TicksPerPage} loadedIntoCache={bLoadedIntoCache}" + Environment.NewLine +
                                    $"{LogCurrentCache()} STACK TRACE: {PRIRONOR.Util.MiscUtil.StackTrace}");
                }
                else
                {
                    MTError.AddError(
                                     MTErrorObj.ErrorTypes.Error,
                                     Util.MTErrorObj.Severities.High,
                                     Util.MTErrorObj.Actions.Log,
                                     $"PAGE IS NULL ERROR: {ex.Message}",
                                     null,
                                     ex,
                                     "VirtualTicks");

                    Trace.WriteLine($"VirtualTicks.GetValue ERROR 2: symbol {SymbolData.Symbol}, this.Count={Count}, SymbolData.NumTicks={SymbolData.NumTicks}, rowIndex={rowIndex}, TicksPerPage={TicksPerPage} loadedIntoCache={bLoadedIntoCache}" + Environment.NewLine +
                                    $"{LogCurrentCache()} STACK TRACE: {PRIRONOR.Util.MiscUtil.StackTrace}");
                }

                // A row beyond the symbol's current tick count is reported with the parameter name
                // and its counts; any other failure is wrapped unchanged.
                if(rowIndex >= SymbolData.NumTicks)
                    throw new VirtualTicksException(ex, "rowIndex", $"Requested row index ({rowIndex}) is >= the number of ticks for symbol {SymbolData.Symbol} (SymbolData.NumTicks={SymbolData.NumTicks}, Count={Count})");

                throw new VirtualTicksException(ex);
            }
        }

        /// <summary>
        /// Walks back from tickIndex to the first tick that is not deleted. For example, with rows
        /// 5 and 4 deleted and row 3 live, it reads 5, 4 and 3 and returns row 3. If every row down
        /// to 0 is deleted, it returns row 0's tick even though it is deleted.
        /// </summary>
        public TickQuote GetLastTick(int tickIndex)
        {
            TickQuote tick;

            do
            {
                tick = GetValue(tickIndex);
                tickIndex--;
            }
            while(tick.IsDeleted && tickIndex >= 0);

            return tick;
        }
        /// <summary>
        /// Makes the same walk as GetLastTick but returns a row number. The index is decremented
        /// after each read, so the +1 gives back the row read last: ending on row 3 leaves
        /// tickIndex at 2 and returns 3. If every row is deleted, it returns 0.
        /// </summary>
        public int GetLastTickIndex(int tickIndex)
        {
            TickQuote tick;

            do
            {
                tick = GetValue(tickIndex);
                tickIndex--;
            }
            while (tick.IsDeleted && tickIndex >= 0);

            return tickIndex + 1;
        }

        int _count = 0;
        public int Count 
        { 
            get 
            { 
                return _count; 
            }
            
            set
            {
                // Setting the current value returns early, so the cache is kept.
                if (_count == value)
                    return;

                // we capped the last page so clear the cache
                if(value < _count)
                {
                    ClearCache();
                }

                _count = value;
            }
        }

        /// <summary>
        /// Always true, yet Add still forwards to the symbol and the other mutators throw
        /// NotSupportedException.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        #endregion
        #region Public Methods
        //
        // public methods
        //
        public void SetPageSize(int newTicksPerPage)
        {
            // clear the cache
            ClearCache();

            // The cache is cleared first because the cached pages and the memo were cut to the old
            // size; a page starting at 200 under a size of 100 matches no boundary under a size of
            // 64.
            TicksPerPage = newTicksPerPage;
        }

        /// <summary>
        /// Scans forward from row 0 and returns the first tick that is not deleted; returns a
        /// default TickQuote when Count is 0 or every row is deleted.
        /// </summary>
        public TickQuote GetOldestTick()
        {
            TickQuote tick = new TickQuote();

            for (int i = 0; i < Count; i++)
            {
                if (!(tick = this[i]).IsDeleted) return tick;
            }

            return new TickQuote();
        }
        public TickQuote GetNewestTick()
        {
            TickQuote tick = new TickQuote();

            // Scans backward from the last row. A hit reads this[i] twice, and the second read
            // comes from the single-row memo.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!(tick = this[i]).IsDeleted) return this[i];
            }

            return new TickQuote();
        }
        #endregion
        #region Page Cache
        //
        // purge the cache
        //
        public void ClearCache()
        {
            // Empties all four slots and resets the memo under the lock, so the next read of any
            // row loads its page again.
            lock (_cachePageLock)
            {
                for (int i = 0; i < _cachePages.Length; i++)
                {
                    _cachePages[i] = null;
                }
                lastRowIndex = -99;
            }
        }

        /// <summary>
        /// The first attempt runs without the lock. If it throws, the error is logged at low
        /// severity and the lookup is retried once under _cachePageLock; a second failure
        /// propagates to the catch in GetValue.
        /// </summary>
        private DataPage GetCachePage(int rowIndex)
        {
            try
            {
                return _getCachePage(rowIndex);
            }
            catch (Exception ex)
            {
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    Util.MTErrorObj.Severities.Low,
                    Util.MTErrorObj.Actions.Log,
                    null,
                    null,
                    ex,
                    $"GetCachePage for {SymbolData?.Symbol}, rowIndex {rowIndex}. GOING TO RETRY ");

                lock (_cachePageLock)
                {
                    return _getCachePage(rowIndex);
                }
            }
        }
        /// <summary>
        /// Returns null when no slot holds the row's page, and GetValue then loads it. When a
        /// cached page stops short of the row's offset, it is reloaded into the same slot. For
        /// example, with TicksPerPage 100, a page holding 200 to 229 and a request for row 240
        /// gives 29 &lt; 40, so rows 200 to min(NumTicks - 1, 299) are fetched again. Each hit
        /// stamps LastUsed from the shared counter, which drives eviction.
        /// </summary>
        private DataPage _getCachePage(int rowIndex)
        {
            // if we have a cached page then return that
            int i = GetCachePageIndex(rowIndex);
            if (i >= 0 && _cachePages[i] != null)
            {
                // replace the page that is cached with this page because not all of the data is there...
                if (_cachePages[i] != null &&
                    (_cachePages[i].HighestIndex % TicksPerPage) < (rowIndex % TicksPerPage))
                {
                    LoadValueIntoCache(rowIndex, i);
                }


                // we need to check the second time because the possible replacement of the cache 
                // item above might have resulted in a null...
                if (_cachePages[i] != null)
                {
                    // update the time stamp of this cached page
                    _cachePages[i].LastUsed = Interlocked.Increment(ref useCounter);

                    return _cachePages[i]; 
                }
            }

            return null;
        }

        //
        // gets the index in the cached page that we should be at for this rowIndex
        //
        int GetCachePageIndex(int rowIndex)
        {
            // A linear search of the four slots for a page whose LowestIndex equals the row's
            // boundary; returns -1 when none matches.
            int rangeCheq = MapToLowerBoundary(rowIndex);
            for (int i = 0; i < _cachePages.Length; i++)
            {
                if (_cachePages[i] != null && _cachePages[i].LowestIndex == rangeCheq)
                {
                    return i;
                }
            }

            return -1;
        }

        //
        // not in memory so we need to load it into the cache
        //
        private DataPage LoadValueIntoCache(int rowIndex, int cachedPageIndex = -1)
        {
            // determine the correct starting range for this chunck of ticks
            // note that we don't necessarily have to load a full cached page of data...
            int startIndex = MapToLowerBoundary(rowIndex);
            // The end is capped at the last existing tick, so a page can be short: with NumTicks
            // 230, row 250 loads rows 200 to 229.
            int endIndex = Math.Min(SymbolData.NumTicks - 1,
                                    startIndex + TicksPerPage - 1);

            // This happens when the row's boundary is at or beyond NumTicks, for example when
            // NumTicks has dropped to 150 and row 200 is asked for, giving start 200 and end 149.
            if (startIndex > endIndex)
            {
                throw new ArgumentOutOfRangeException("endIndex", $"EndIndex ({endIndex}) is less than the StartIndex ({startIndex}). Underlying data must have changed for symbol {SymbolData.Symbol}, rowIndex={rowIndex}, SymbolData.NumTicks={SymbolData.NumTicks}");
            }

            // load the specified range of ticks
            TickQuote[] ticks = SymbolData.GetTicks(startIndex, endIndex, NoLocks);
            // The reload path in _getCachePage passes its own slot to overwrite; a fresh load
            // picks its slot by least recent use.
            if (cachedPageIndex < 0)
            {
                // get the least recently used page
                cachedPageIndex = GetIndexToUnusedPage(rowIndex);
            }

            DataPage CPTPage = null;
            // The ticks are fetched outside the lock; only building the page and storing it in its
            // slot is locked.
            lock (_cachePageLock)
            {
                CPTPage = new DataPage(ticks, startIndex, endIndex);
                _cachePages[cachedPageIndex] = CPTPage;
            }

            if (MTLogging.Level(MTLogging.DEBUG))
            {
                // The array length should equal HighestIndex - LowestIndex + 1; a mismatch is only
                // traced, and only at debug logging level.
                if (CPTPage.HighestIndex - CPTPage.LowestIndex + 1 != CPTPage._tickData.Length)
                {
                    Trace.WriteLine("ERROR *********************************************************************************************************************************************************");
                    Trace.WriteLine("ERROR *********************************************************************************************************************************************************");
                    Trace.WriteLine("ERROR *********************************************************************************************************************************************************");
                }
            }

            return CPTPage;
        }

        private string LogCurrentCache()
        {
            // Builds a one-line-per-slot dump of the cache for the error messages in GetValue.
            StringBuilder sb = new StringBuilder("\tVT Cache pages:");
            sb.AppendLine();
            for (int i = 0; i < _cachePages.Length; i++)
            {
                if (_cachePages[i] == null)
                {
                    sb.AppendLine($"\t\tPAGE #{i} = NULL");
                }
                else
                {
                    sb.AppendLine($"\t\tPAGE #{i} = LowestIndex={_cachePages[i].LowestIndex}, HighestIndex={_cachePages[i].HighestIndex}, LastUsed={_cachePages[i].LastUsed}, _tickData.Length={_cachePages[i]._tickData.Length}");
                }
            }
            return sb.ToString();
        }
        //
        // Get a page to reuse - based on LRU alg
        //
        int GetIndexToUnusedPage(int rowIndex)
        {
            // An empty slot is taken first. Otherwise the slot with the smallest LastUsed is
            // chosen, and ties keep the lowest index. A freshly loaded page keeps LastUsed 9 until
            // a later read finds it through _getCachePage and stamps it.
            int lruIndex = 0;
            long minCounterValue = long.MaxValue;
            for (int i = 0; i < _cachePages.Length; i++)
            {
                if (_cachePages[i] == null)
                {
                    return i;
                }
                else if (minCounterValue > _cachePages[i].LastUsed)
                {
                    lruIndex = i;
                    minCounterValue = _cachePages[i].LastUsed;
                }
            }

            return lruIndex;
        }
        #endregion
        #region IList<TickQuote> Implementation

        private int lastRowIndex = -99;
        private TickQuote lastTickQuote;
        /// <summary>
        /// Static, so all instances share one counter; Interlocked.Increment gives every stamp a
        /// distinct, increasing value even across threads.
        /// </summary>
        private static long useCounter = 0;
        /// <summary>
        /// Guards the page slots and the single-row memo.
        /// </summary>
        private object _cachePageLock = new object();

        // enumerator
        public IEnumerator<TickQuote> GetEnumerator()
        {
            // Each call returns a new enumerator with its own position, starting before row 0.
            return new ClassEnumerator(this);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new ClassEnumerator(this);
        }

        /// <summary>
        /// Narrows [left, right] to the rows that bracket timeTick, assuming QuoteTimeTicks never
        /// decreases along the rows. For example, with times 10, 20, 30, 40, 50 and a search for 35
        /// from 0,0: right becomes 4, middle 2 (30) sets left to 2, middle 3 (40) sets right to 3,
        /// and the loop stops at 2,3. An exact match sets both to that row.
        /// </summary>
        public void BinarySearchTime(long timeTick, ref int left, ref int right)
        {
            try
            {
                // A right of 0 means search to the last row.
                if (right == 0) right = Count - 1;
                long currentTimeTick = 0;
                int middle = 0;

                // A time before the first row collapses both bounds to left; a time after the last
                // row collapses both to right.
                if (timeTick < GetValue(left).QuoteTimeTicks)
                {
                    right = left;
                    return;
                }
                if (timeTick > GetValue(right).QuoteTimeTicks)
                {
                    left = right;
                    return;
                }

                while (right > left + 1)
                {
                    middle = (right + left) / 2;
                    currentTimeTick = GetValue(middle).QuoteTimeTicks;
                    if (timeTick < currentTimeTick) right = middle;
                    else if (timeTick > currentTimeTick) left = middle;
                    else
                    {
                        left = middle;
                        right = middle;
                        return;
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, so left and right keep whatever values they
                // had reached.
                MTError.AddError(
                                MTErrorObj.ErrorTypes.Error,
                                Util.MTErrorObj.Severities.High,
                                Util.MTErrorObj.Actions.Log,
                                null,
                                null,
                                ex,
                                $"BinarySearchTime for symbol {SymbolData.Symbol}");
            }
        }

        /// <summary>
        /// Only reads, Add, Contains and CopyTo do anything; the positional and removal members
        /// throw.
        /// </summary>
        public int IndexOf(TickQuote item)
        {
            throw new NotSupportedException();
        }
        public void Insert(int index, TickQuote item)
        {
            throw new NotSupportedException();
        }
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        public bool Remove(TickQuote item)
        {
            throw new NotSupportedException();
        }

        public TickQuote this[int index]
        {
            get
            {
                // Reads by position through GetValue, with its cache, memo and inversion.
                return GetValue(index);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(TickQuote item)
        {
            // Count does not change here, so the new tick only shows through this list once Count
            // is raised.
            SymbolData.AddTick(item);
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(TickQuote item)
        {
            int CScode = GetHashCode();

            // Walks every row through GetValue, which may load each page in turn, and stops at the
            // first tick equal to item; default is returned when none matches.
            TickQuote first = this.FirstOrDefault(T =>
           {
               return T.Equals(item);
           });

            return item.Equals(first);
        }

        public void CopyTo(TickQuote[] array, int arrayIndex)
        {
            // Goes straight to the symbol and bypasses the cache and Count. It asks CopyTicks for
            // rows 0 through array.Length - arrayIndex - 1: for an array of length 10 and
            // arrayIndex 2, that is rows 0 to 7 placed into slots 2 to 9.
            SymbolData.CopyTicks(0, array.Length - arrayIndex - 1, array, arrayIndex, NoLocks);

            if (Inverted)
            {
                // Negates everything from arrayIndex to the end of the array, matching the
                // inversion that GetValue applies.
                for (int i = arrayIndex; i < array.Length; i++)
                {
                    array[i].Ask = -array[i].Ask;
                    array[i].Bid = -array[i].Bid;
                    array[i].Price = -array[i].Price;
                }
            }
        }

        /// <summary>
        /// Maps a row index to the beginning index of the page
        /// </summary>
        public int MapToLowerBoundary(int rowIndex)
        {
            // Integer division truncates, so with TicksPerPage 100, row 250 maps to 200 and row 99
            // maps to 0.
            return rowIndex / TicksPerPage * TicksPerPage;
        }
        private int MapToUpperBoundary(int rowIndex)
        {
            // The last row of the same page: with TicksPerPage 100, row 250 maps to 299.
            return MapToLowerBoundary(rowIndex) + TicksPerPage - 1;
        }

        #endregion
        #region Fibonacci Time

        public void GetHighLow(int rowIndex, out float highPrice, out float lowPrice)
        {
            highPrice = 0;
            lowPrice = 0;

            // Row 0 has nothing before it, and rows at or beyond Count cannot be read, so both
            // cases return 0 for the high and the low.
            if (rowIndex >= Count || rowIndex <= 0)
                return;

            rowIndex--;

            // Walks back from the row before rowIndex, taking the nearest high tick's price and
            // the nearest low tick's price. Zero marks a value not yet found, so a price of
            // exactly 0 never ends the search. The walk stops once both are set or row 0 has been
            // read.
            for (; rowIndex >= 0; rowIndex--)
            {
                TickQuote T = this[rowIndex];

                // Is this a high/low tick?
                if (T.IsHighLow)
                {
                    // NOTE: if the high or low HiLoTick is deleted, we use a deleted record
                
                    // is this a highpoint?
                    if (highPrice == 0 && T.IsHigh)
                        highPrice = T.Price;
                
                    // is this a lowpoint?
                    if (lowPrice == 0 && T.IsLow)
                        lowPrice = T.Price;

                    // if both are assigned then we are finished... 
                    if (highPrice != 0 && lowPrice != 0)
                        return;
                }
            }
        }
        #endregion
    }
}
