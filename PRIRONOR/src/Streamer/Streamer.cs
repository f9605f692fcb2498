/*
 * Turns requests for backfill, full quotes, news stories and fund data into StreamerSymbol
 * subscription entries, which it queues through SymbolAdd. News and fund-data handlers are
 * registered with SubAndNotify under a string key. It also resolves OAuth consumer keys and site
 * keys, and caches them. Per-symbol level 1 records live in two dictionaries that share one lock:
 * L1SymbolsAndData holds records kept in SData, and L1OtherSymbolsAndData holds unstored copies.
 * Level 2 records sit in two index-aligned sorted lists, and DOM history sits in a map. New
 * records are registered with NotifySubManager so that subscribers see their changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRONOR.Util;

using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Streamer
{
    public partial class Streamer : IStreamer, IBaseStreamer, IDisposable, IWebLoginStreamer
    {
        /// <summary>
        /// Queues a backfill subscription for Symbol only when the attached script implements
        /// IBackfillStreamerScript; otherwise the call only logs. Blank symbols and symbols
        /// starting with "SymbolLink" are ignored.
        /// </summary>
        public void Backfill(string Symbol, StreamerSymbolSubType Type = StreamerSymbolSubType.Default, DateTime startTime = default(DateTime))
        {
            // Set only after SymbolAdd returns, so the log in the finally block shows whether the
            // request was really queued, even after an early return or an exception.
            bool bfRequestCompleted = false;
            try
            {
                if (string.IsNullOrWhiteSpace(Symbol)) return;
                if (Symbol.StartsWith("SymbolLink")) return;
                if (StreamerScript is IBackfillStreamerScript)
                {
                    // Default is replaced only when this streamer is the configured default
                    // backfill source; otherwise Default is passed on unchanged.
                    if (Type == StreamerSymbolSubType.Default) // unspecified so let global settings determine type if this is the source
                        if (MTSettings.DefaultBackfillSourceID == StreamerID) Type = MTSettings.DefaultBackfillType;

                    // Class field recording that backfill has been requested from this streamer.
                    backfillRequested = true;

                    // Looks up a backfill-specific symbol mapped for this streamer. With no
                    // mapping, or a mapping equal to Symbol, a plain subscription is built.
                    // Otherwise the mapped symbol is requested with Symbol as its alias, e.g.
                    // "ABC" mapped to "ABC.X" builds StreamerSymbol("ABC.X", "ABC", ...).
                    string BFSymbol = MTSettings.BackfillSymbolLookup.GetBFSymbol(StreamerID, Symbol);
                    StreamerSymbol s = null;
                    if (string.IsNullOrWhiteSpace(BFSymbol) || BFSymbol == Symbol)
                        s = new StreamerSymbol(Symbol, 1, Type, StreamerSymbol.ActionType.Sub);
                    else
                        s = new StreamerSymbol(BFSymbol, Symbol, 1, Type, StreamerSymbol.ActionType.Sub);

                    // default(DateTime) passes through unchanged when the caller gave no start
                    // time.
                    s.BackfillStartDate = startTime;
                    SymbolAdd(s);

                    bfRequestCompleted = true;
                }
            }
            finally
            {
                // Runs on every exit path; the backfill counters print empty when the script lacks
                // backfill support, because of the null-conditional casts.
                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"Streamer {StreamerID}, InstanceID={InstanceID} BACKFILL Requested for {Symbol}, BF Type={Type}, startTime={startTime}, bfRequestCompleted={bfRequestCompleted}, NumActiveControlRequests={StreamerScript.NumActiveControlRequests}, NumActiveBackfills={(StreamerScript as IBackfillStreamerScript)?.NumActiveBackfills}, MaxConcurrentBackfills={(StreamerScript as IBackfillStreamerScript)?.GetMaxConcurrentBackfills()}", "~INF~");
            }
        }

        /// <summary>
        /// Alias form: AliasSymbol is the local name and Symbol is what the source is asked for.
        /// The pair is stored in BackfillSymbolLookup, so a later single-symbol Backfill for the
        /// alias resolves to the same source symbol.
        /// </summary>
        public void Backfill(string AliasSymbol, string Symbol, StreamerSymbolSubType Type = StreamerSymbolSubType.Default, DateTime startTime = default(DateTime))
        {
            bool bfRequestCompleted = false;
            try
            { 
                // Either name starting with "SymbolLink" cancels the request.
                if ((AliasSymbol != null && AliasSymbol.StartsWith("SymbolLink")) || Symbol.StartsWith("SymbolLink")) return;
                if (StreamerScript is IBackfillStreamerScript)
                {
                    if (Type == StreamerSymbolSubType.Default) // unspecified so let global settings determine type if this is the source
                        if (MTSettings.DefaultBackfillSourceID == StreamerID) Type = MTSettings.DefaultBackfillType;

                    backfillRequested = true;
                    // A blank alias falls back to Symbol, which stores a Symbol-to-Symbol mapping;
                    // the single-symbol overload treats that as unmapped.
                    if (string.IsNullOrWhiteSpace(AliasSymbol)) AliasSymbol = Symbol;
                    MTSettings.BackfillSymbolLookup.SetBFSymbol(StreamerID, AliasSymbol, Symbol);
                    // Source symbol first, alias second, matching the mapped branch of the
                    // single-symbol overload.
                    StreamerSymbol s = new StreamerSymbol(Symbol, AliasSymbol, 1, Type, StreamerSymbol.ActionType.Sub);
                    s.BackfillStartDate = startTime;
                    SymbolAdd(s);

                    bfRequestCompleted = true;
                }
            }
            finally
            {
                // Same diagnostic as the single-symbol overload, showing both names.
                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"Streamer {StreamerID}, InstanceID={InstanceID} BACKFILL Requested for {AliasSymbol} / {Symbol}, BF Type={Type}, startTime={startTime}, bfRequestCompleted={bfRequestCompleted}, NumActiveControlRequests={StreamerScript.NumActiveControlRequests}NumActiveBackfills={(StreamerScript as IBackfillStreamerScript)?.NumActiveBackfills}, MaxConcurrentBackfills={(StreamerScript as IBackfillStreamerScript)?.GetMaxConcurrentBackfills()}", "~INF~");
            }
        }
        /// <summary>
        /// Queues a full-quote subscription tagged with subID; ids of zero or below are rejected.
        /// Backfill, news and fund data use a fixed id of 1 instead.
        /// </summary>
        public void GetFullQuote(long subID, string Symbol)
        {
            if (subID <= 0) return;
            SymbolAdd(new StreamerSymbol(Symbol, subID, StreamerSymbolSubType.FullQuote, StreamerSymbol.ActionType.Sub));
            // At log level 10, a request for this one symbol also logs the caller's stack trace.
            if (MTLogging.Level(10) && Symbol.Equals("$ISSU"))
                System.Diagnostics.Trace.WriteLine($"GetFullQuote requested for $ISSU from \r\n{MiscUtil.StackTrace}", StreamerID);
        }

        /// <summary>
        /// Fans out to the single-symbol overload; the subID check here only avoids the loop, and
        /// each inner call checks again.
        /// </summary>
        public void GetFullQuote(long subID, IEnumerable<MTSymbol> SymbolList)
        {
            if (subID <= 0) return;
            foreach (MTSymbol S in SymbolList)
                GetFullQuote(subID, S.Symbol);
        }

        /// <summary>
        /// Same fan-out for plain symbol strings.
        /// </summary>
        public void GetFullQuote(long subID, IEnumerable<string> SymbolList)
        {
            if (subID <= 0) return;
            foreach (string S in SymbolList)
                GetFullQuote(subID, S);
        }

        /// <summary>
        /// Registers handler under "NEWSSTORY:" plus the full storyID; the story reaches the caller
        /// through that notification. The return value is false on every path. Without a
        /// news-capable script, nothing is queued and no handler is registered.
        /// </summary>
        public bool GetNewsStory(string storyID, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(storyID)) return false;
            if (StreamerScript is INewsStreamerScript)
            {
                // The subscription symbol is storyID cut to at most 40 characters, with the full
                // id carried alongside; a 55-character id becomes its first 40.
                SymbolAdd(new StreamerSymbol(storyID.Substring(0, Math.Min(40, storyID.Length)), storyID, 1, StreamerSymbolSubType.NewsStory, StreamerSymbol.ActionType.Sub));
                SubAndNotify.Current.Subscribe(this.StreamerID, "NEWSSTORY:" + storyID, handler);
            }

            return false;
        }

        /// <summary>
        /// Same pattern as GetNewsStory: handler key "FUNDDATA:" plus the symbol, 40-character
        /// truncation, and always false. There is no script-capability check, and Start is called
        /// first so a login happens when FundDataRequiresLogin is set.
        /// </summary>
        public bool GetFundData(string systemSymbol, SubNotifyHandler handler)
        {
            if (string.IsNullOrWhiteSpace(systemSymbol)) return false;
            if (MTLogging.Level(10))
                System.Diagnostics.Trace.WriteLine("STREAMER.GetFundData Streamer: " + StreamerID + "  Symbol: " + systemSymbol + " REQUESTING", "~INF~");
            // make sure we are logged in, if required
            Start(!FundDataRequiresLogin);

            // Handler registration precedes SymbolAdd; keep that order so the request is never
            // queued while its key has no listener.
            SubAndNotify.Current.Subscribe(this.StreamerID, "FUNDDATA:" + systemSymbol, handler);

            StreamerSymbol s = new StreamerSymbol(systemSymbol.Substring(0, Math.Min(40, systemSymbol.Length)), systemSymbol, 1, StreamerSymbolSubType.FundData, StreamerSymbol.ActionType.Sub);
            SymbolAdd(s);

            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when the script has no news support, so callers
        /// must check.
        /// </summary>
        public List<string> GetCustNewsSymbols()
        {
            if (StreamerScript is INewsStreamerScript)
            {
                return ((INewsStreamerScript)StreamerScript).GetCustNewsSymbols();
            }
            else
                return null;
        }

        /// <summary>
        /// Pure pass-through; no streamer state is used.
        /// </summary>
        public TimeFrame GetTimeframe(string ID)
        {
            return MTUtil.GetTimeFrameOrDefault(ID);
        }


        /// <summary>
        /// Returns 0 when no script is attached.
        /// </summary>
        public int GetBandwidth()
        {
            if (StreamerScript == null) return 0;
            return StreamerScript.GetBandwidth();
        }

        /// <summary>
        /// Returns null when no script is attached.
        /// </summary>
        public string GetStreamerStats()
        {
            if (StreamerScript == null) return null;
            return StreamerScript.GetStreamerStats();
        }

        /// <summary>
        /// Copies authentication from this script into the target's script. Returns false when the
        /// target or this script is missing; the target's script is passed as is.
        /// </summary>
        public bool CopyAuth(Streamer targetStreamer)
        {
            if (targetStreamer == null || StreamerScript == null) return false;
            return StreamerScript.CopyAuth(targetStreamer.StreamerScript);
        }

        /// <summary>
        /// Stores the chain in global settings, not on this instance.
        /// </summary>
        public void AddOptionChain(OptionChain newChain)
        {
            MTSettings.OptionChains.AddOptionChain(newChain);
        }

        /// <summary>
        /// Reloads from settings when either cached value is blank, or when a ServerID is given and
        /// Username doesn't start with ServerID plus ':'. For ServerID "S2", Username "S1:bob"
        /// forces a reload while "S2:bob" keeps the cached pair. Username is left unchanged, so a
        /// mismatch reloads on every call. Returns true only when both values are non-blank.
        /// </summary>
        public bool GetOAuthConsmerValues(out string CK, out string CS, string ServerID = null)
        {
            if (string.IsNullOrWhiteSpace(UserSiteInfo.CK) || string.IsNullOrWhiteSpace(UserSiteInfo.CS) || 
                (!string.IsNullOrWhiteSpace(ServerID) && UserSiteInfo.Username != null && !UserSiteInfo.Username.StartsWith(ServerID + ":")))
            {
                // Fetched values overwrite UserSiteInfo, so later calls can reuse them.
                SiteSettingsUser ssu = MTSettings.GetOAuthKeys(StreamerID, ServerID);
                UserSiteInfo.CK = ssu.CK;
                UserSiteInfo.CS = ssu.CS;
            }
            CK = UserSiteInfo.CK;
            CS = UserSiteInfo.CS;
            return !string.IsNullOrWhiteSpace(CK) && !string.IsNullOrWhiteSpace(CS);
        }

        /// <summary>
        /// Like GetOAuthConsmerValues, but the pair is cached in private fields keyed by ServerID
        /// instead of in UserSiteInfo.
        /// </summary>
        public bool GetSiteKeys(out string Key1, out string Key2, string ServerID = null)
        {
            // if the keys havent changed just duplicate the last ones we used
            if (_cachedServerID == ServerID && !string.IsNullOrWhiteSpace(_cachedSiteKey1) && !string.IsNullOrWhiteSpace(_cachedSiteKey2))
            {
                // A cache hit needs the same ServerID (two nulls match) and both cached keys
                // non-blank.
                Key1 = _cachedSiteKey1;
                Key2 = _cachedSiteKey2;
                return true;
            }

            // Cache miss: fetch fresh keys for this ServerID.
            SiteSettingsUser ssu = MTSettings.GetOAuthKeys(StreamerID, ServerID);
            Key1 = ssu.CK;
            Key2 = ssu.CS;

            if(!string.IsNullOrWhiteSpace(Key1) && !string.IsNullOrWhiteSpace(Key2))
            {
                // Only a complete pair is cached.
                _cachedServerID = ServerID;
                _cachedSiteKey1 = Key1 = ssu.CK;
                _cachedSiteKey2 = Key2 = ssu.CS;
                return true;
            }
            else
            {
                // An incomplete fetch clears the cache so the next call refetches; the out values
                // still hold whatever was fetched.
                _cachedServerID = null;
                _cachedSiteKey1 = null;
                _cachedSiteKey2 = null;
                return false;
            }
        }

        /// <summary>
        /// Blanking both values forces the next GetOAuthConsmerValues to reload; the site-key cache
        /// is not touched.
        /// </summary>
        public void ClearOAuthConsmerValues()
        {
            UserSiteInfo.CK = null;
            UserSiteInfo.CS = null;
        }

        /// <summary>
        /// Checks only L1SymbolsAndData, then falls back to SData: the record is added there when
        /// CreateIfNotFound is true, otherwise only looked up. The other-records dictionary is
        /// neither read nor filled, and nothing is registered with NotifySubManager.
        /// </summary>
        public SymbolData GetSymbolData(string symbol, bool CreateIfNotFound = true)
        {
            SymbolData sd = null;
            // The lock on L1OtherSymbolsAndData guards both L1 dictionaries throughout this class.
            lock (L1OtherSymbolsAndData)
                L1SymbolsAndData.TryGetValue(symbol, out sd);
            if (sd == null)
            {
                if (CreateIfNotFound)
                    sd = SData.Current.AddSymbolItem(new MTSymbol(symbol));
                else
                    sd = SData.Current.FindSymbolItem(new MTSymbol(symbol), true);
            }
            return sd;
        }

        /// <summary>
        /// Resolves a symbol across both dictionaries, where a key holding null is a reserved slot
        /// filled on first use. If the symbol has an entry in L1OtherSymbolsAndData, that record is
        /// returned even when a real-time record exists. A symbol in neither dictionary is created
        /// only when _symlist holds an L1 subscription for it. Returns null whenever
        /// CreateIfNotFound is false and creation would be needed.
        /// </summary>
        public SymbolData GetSymbolDataForL1(string symbol, bool CreateIfNotFound = true, bool IgnoreNotSub = false)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            // Set when the symbol is in neither dictionary; that case is finished in a second
            // phase after this lock is released.
            bool doSubForRT = false;
            lock (L1OtherSymbolsAndData)
            {
                bool foundit = false;
                SymbolData sdFixed = null;
                SymbolData sdOther = null;
                // see if this symbol is on the primary list of symbols streamed in real time from a L1 stream
                foundit = L1SymbolsAndData.TryGetValue(symbol, out sdFixed);
                if (!foundit)
                {
                    // if its not on that list look elsewhere
                    foundit = L1OtherSymbolsAndData.TryGetValue(symbol, out sdOther);
                    if(!foundit)
                    {
                        if (!CreateIfNotFound) return null;
                        doSubForRT = true;
                        if (string.IsNullOrWhiteSpace(symbol))
                        {
                            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"STREAMER.GetSymbolDataForL1 - NULL symbol - returning NULL", "~INF~");
                            return null;
                        }
                    }
                    else if (sdOther == null)
                    {
                        // Fill the reserved other slot with a no-MMF copy of the committed SData
                        // record, or with an empty record, then register it so subscribers see its
                        // changes.
                        if (!CreateIfNotFound) return null;
                        if (MTLogging.Level(100)) System.Diagnostics.Trace.WriteLine($"STREAMER.GetSymbolDataForL1 - ADDING 'OTHER' Level 1 symbol {symbol}. Current L1OtherSymbolsAndData has {L1OtherSymbolsAndData.Count} items", "~INF~");
                        SymbolData committedData = SData.Current.FindSymbolItem(new MTSymbol(symbol), true);
                        if (committedData != null)
                        {
                            sdOther = committedData.CopyWithNoMMF();
                            L1OtherSymbolsAndData[symbol] = sdOther;
                        }
                        else
                        {
                            sdOther = new SymbolData(symbol);
                            L1OtherSymbolsAndData[symbol] = sdOther;
                        }
                        // we need to notify if this Streamer has a sub
                        NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), sdOther);
                    }
                    // Only the other-records path reaches here with doSubForRT false, so the
                    // existing or newly filled other record is returned.
                    if (!doSubForRT)
                        return sdOther;
                }
                else
                {
                    // Fill a reserved real-time slot through SData and register it. It is then
                    // seeded from the other record, but only if that record has a newer timestamp.
                    if (sdFixed == null)
                    {
                        if (!CreateIfNotFound) return null;
                        sdFixed = SData.Current.AddSymbolItem(new MTSymbol(symbol));
                        L1SymbolsAndData[symbol] = sdFixed;
                        // subscribers of the symbol are told of this record's changes
                        NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), sdFixed);
                        SymbolData sdToCopyFromFirst = null;
                        bool foundIt = L1OtherSymbolsAndData.TryGetValue(symbol, out sdToCopyFromFirst);
                        if (sdToCopyFromFirst != null)
                        {
                            // Only a strictly newer other record overwrites, and Notify fires only
                            // in that case.
                            if (sdToCopyFromFirst.TimeStamp > sdFixed.TimeStamp)
                            {
                                sdToCopyFromFirst.CopyTo(sdFixed);
                                sdFixed.Notify();
                            }
                        }
                    }
                    // With the real-time record ready, an existing other entry takes precedence as
                    // the return value.
                    SymbolData sdCheck;
                    if (!L1OtherSymbolsAndData.TryGetValue(symbol, out sdCheck)) return sdFixed;
                    // A reserved other slot is filled the same way as in the branch above.
                    if (sdCheck == null)
                    {
                        sdCheck = SData.Current.FindSymbolItem(new MTSymbol(symbol), true);
                        if (sdCheck != null)
                        {
                            L1OtherSymbolsAndData[symbol] = sdCheck.CopyWithNoMMF();
                        }
                        else
                            L1OtherSymbolsAndData[symbol] = new SymbolData(symbol);
                        sdCheck = L1OtherSymbolsAndData[symbol];
                        NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), sdCheck);
                    }
                    else if (sdCheck.TimeStamp.Ticks < 567709344000000000L)
                    {
                        // An other record whose timestamp falls below a fixed tick threshold is
                        // refreshed in place from committed SData, without Notify.
                        SymbolData committedData = SData.Current.FindSymbolItem(new MTSymbol(symbol), true);
                        if (committedData != null)
                        {
                            committedData.CopyTo(sdCheck);
                        }
                    }
                    return sdCheck;
                }
            }

            // Second phase for new symbols: without an L1 subscription it returns null, and the
            // log line is suppressed when IgnoreNotSub is set.
            if (doSubForRT)
            {
                if (!_symlist.HasSubSymbol(symbol,StreamerSymbolSubType.L1))
                {
                    if (!IgnoreNotSub && MTLogging.Level(20)) System.Diagnostics.Trace.WriteLine($"STREAMER.GetSymbolDataForL1 - there is no L1 sub for {symbol} - returning NULL", "~INF~");
                    return null;
                }
                if (MTLogging.Level(100)) System.Diagnostics.Trace.WriteLine($"STREAMER.GetSymbolDataForL1 - ADDING 'OTHER' Level 1 symbol {symbol}. Current L1OtherSymbolsAndData has {L1OtherSymbolsAndData.Count} items", "~INF~");
                // The lock was released, so another thread may have added the symbol meanwhile.
                // Then again is set and the method recurses through the existing-entry paths;
                // recursion ends because the symbol is now in a dictionary.
                bool again = false;
                SymbolData sdOther = null;
                lock (L1OtherSymbolsAndData)
                {
                    bool foundit = false;
                    foundit = L1SymbolsAndData.TryGetValue(symbol, out sdOther);
                    if (foundit)
                        again = true;
                    else
                    {
                        foundit = L1OtherSymbolsAndData.TryGetValue(symbol, out sdOther);
                        if (foundit)
                            again = true;
                        else
                        {
                            sdOther = SData.Current.FindSymbolItem(new MTSymbol(symbol), true);
                            if (sdOther != null)
                            {
                                sdOther = sdOther.CopyWithNoMMF();
                                // Add cannot collide here, because absence was just checked under
                                // the same lock.
                                L1OtherSymbolsAndData.Add(symbol, sdOther);
                            }
                            else
                            {
                                sdOther = new SymbolData(symbol);
                                L1OtherSymbolsAndData.Add(symbol, sdOther);
                            }
                            // we need to notify if this Streamer has a sub
                            NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), sdOther);
                        }
                    }
                }
                if (again)
                    return GetSymbolDataForL1(symbol, CreateIfNotFound, false);
                else
                    return sdOther;
            }
            else
                return null;
        }

        /// <summary>
        /// Copies symData into its real-time L1 record using copyType and IsFullQuote, and returns
        /// that record, or null when there is none or symData is not in cache. Other records are
        /// never used or created here.
        /// </summary>
        public SymbolData GetL1DataAndCopy(SymbolData symData, CopyType copyType = CopyType.AnyData, bool IsFullQuote = true)
        {
            if (!symData.IsInCache) return null;
            SymbolData l1SymData = GetSymbolDataForL1Only(symData.Symbol);
            if (l1SymData != null)
            {
                symData.CopyTo(l1SymData, copyType, IsFullQuote);
            }
            return l1SymData;
        }

        /// <summary>
        /// Looks only at the real-time dictionary: an absent key returns null whatever
        /// CreateIfNotFound says, and the flag only governs filling a reserved null slot.
        /// </summary>
        public SymbolData GetSymbolDataForL1Only(string symbol, bool CreateIfNotFound = true)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            lock (L1OtherSymbolsAndData)
            {
                bool foundit = false;
                SymbolData sdFixed = null;
                // see if this symbol is on the primary list of symbols streamed in real time from a L1 stream

                foundit = L1SymbolsAndData.TryGetValue(symbol, out sdFixed);
                if (!foundit) return null;

                if (sdFixed == null)
                {
                    if (!CreateIfNotFound) return null;
                    sdFixed = SData.Current.AddSymbolItem(new MTSymbol(symbol));
                    L1SymbolsAndData[symbol] = sdFixed;
                    NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), sdFixed);
                }
                return sdFixed;
            }
        }

        /// <summary>
        /// L2SymbolList is kept sorted for BinarySearch, and L2RecordList is aligned to it by
        /// index; both are guarded by the lock on L2SymbolList.
        /// </summary>
        public bool IsL2Subbed(string systemSymbol)
        {
            lock (L2SymbolList)
            {
                int ndx = L2SymbolList.BinarySearch(systemSymbol);
                return ndx >= 0;
            }
        }

        /// <summary>
        /// Returns the L2 record for the symbol, or null when it is missing and AddIfNotThere is
        /// false.
        /// </summary>
        public L2FullRecord GetL2Record(string systemSymbol, bool SubscribeToNotify = true, bool AddIfNotThere = false)
        {
            L2FullRecord r = null;
            lock (L2SymbolList)
            {
                int ndx = L2SymbolList.BinarySearch(systemSymbol);
                if (((L2SymbolList.Count == 0) || (ndx < 0)) && ! AddIfNotThere) return null;
                if (ndx < 0)
                {
                    // The complement of a negative BinarySearch result is the insertion point.
                    // With [A, C], searching B returns -2, and ~(-2) = 1 puts B between them in
                    // both lists, keeping them sorted and aligned.
                    ndx = ~ndx;
                    L2SymbolList.Insert(ndx, systemSymbol);
                    L2RecordList.Insert(ndx, new L2FullRecord(systemSymbol, -1,1000));
                }
                else if (L2RecordList[ndx] == null)
                {
                    // A null record slot is filled in place.
                    L2RecordList[ndx] = new L2FullRecord(systemSymbol, -1, 1000);
                }
                r = L2RecordList[ndx];
                if (SubscribeToNotify)
                {
                    // The flag makes registration happen once per record, however often this is
                    // called.
                    if (!r.NotifyEventAssigned)
                    {
                        r.NotifyEventAssigned = true;
                        NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(systemSymbol), r);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Returns the stored object, or null when none is stored.
        /// </summary>
        public object GetDOMHist(string symbol)
        {
            object o = null;
            lock (DOMHistList)
            {
                DOMHistList.TryGetValue(symbol, out o);
            }
            return o;
        }

        /// <summary>
        /// Stored through 'as', so a value that is not a DOMHist becomes a null entry. Registration
        /// happens outside the lock on every call.
        /// </summary>
        public void SetDOMHist(string symbol, object value)
        {
            lock (DOMHistList)
            {
                DOMHistList[symbol] = value as DOMHist;
            }
            NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symbol), value as DOMHist, typeof(DOMHist));
        }

        /// <summary>
        /// Notifies only a record in L1OtherSymbolsAndData; real-time records, unknown symbols and
        /// reserved null slots are skipped.
        /// </summary>
        public void NotifyL1NoStore(string symbol)
        {
            SymbolData sd = null;
            lock (L1OtherSymbolsAndData)
                L1OtherSymbolsAndData.TryGetValue(symbol, out sd);
            if(sd != null) sd.Notify();
        }

        /// <summary>
        /// Records are collected under the lock and notified after it is released, so Notify
        /// handlers run without holding the L1 lock.
        /// </summary>
        public void NotifyL1NoStore(List<MTSymbol> symbols)
        {
            if (symbols == null) return;
            List<SymbolData> syms = new List<SymbolData>();
            SymbolData sd = null;
            lock (L1OtherSymbolsAndData)
                foreach (MTSymbol s in symbols)
                {
                    if (L1OtherSymbolsAndData.TryGetValue(s.Symbol, out sd))
                        if (sd != null) syms.Add(sd);
                }
            foreach (SymbolData s in syms)
            {
                s.Notify();
            }

        }

    }
}
