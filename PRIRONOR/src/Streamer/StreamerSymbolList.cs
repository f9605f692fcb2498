/*
 * Keeps one list of symbol subscriptions, each tagged with a subscription kind, a subscriber ID
 * and a pending action (Added, Active or Removed), and turns that list into what must be sent to a
 * data feed. Add, Delete and both SetList overloads all go through AddAction, which merges each
 * request into the list by flipping or appending entries and then raises ListChanged.
 * GetSymbolLists later reconciles the pending actions across subscribers, applies per-kind
 * capacity limits, returns add and delete lists, promotes accepted adds to Active and purges
 * removals. The snapshot and Get...AndRemove methods hand out entries in ActionTime order for
 * polling and backfill work. Every read or write of the entry list is done under one lock object.
 */
#region

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

#endregion

namespace PRIRONOR.Streamer
{
    /// <summary>
    /// Entries are StreamerSymbol objects that callers may still hold, so changing an entry's
    /// Action or ActionTime here is seen through every reference to it, including copies of the
    /// list returned by ToList.
    /// </summary>
    internal class StreamerSymbolList
    {
        /// <summary>
        /// Leaves ParentStreamer and SubList null, so only methods that touch neither of them can
        /// be used on an instance built this way.
        /// </summary>
        public StreamerSymbolList()
        {
        }

        /// <summary>
        /// Full constructor: ParentStreamer is needed for the notifications AddAction sends after a
        /// first subscribe, and SubList supplies the per-subscriber snapshot intervals.
        /// </summary>
        public StreamerSymbolList(Streamer parent, StreamerSubscriberList _sublist)
        {
            ParentStreamer = parent;
            SubList = _sublist;
        }

        /// <summary>
        /// Wraps the given list as it is, without copying, so the new instance and the caller share
        /// one list; DeDupe uses this to return its result.
        /// </summary>
        public StreamerSymbolList(List<StreamerSymbol> newsymlist)
        {
            _symlist = newsymlist;
        }

        public Streamer ParentStreamer { get; private set; }

        /// <summary>
        /// Raised after the lock is released, so handlers can call back into this list without
        /// holding the lock.
        /// </summary>
        protected void OnListChanged()
        {
            ListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the two-argument constructor sets it; GetSnapshotList and GetSnapshotListCount take
        /// its lock and read intervals from it.
        /// </summary>
        private readonly StreamerSubscriberList SubList;
        private List<StreamerSymbol> _symlist = new List<StreamerSymbol>();
        public event SymbolListChangedHandler ListChanged;

        /// <summary>
        /// True once AddAction has changed the list or IdleToAdd has flipped an entry back to
        /// Added; GetSymbolLists clears it when it builds the add and delete lists.
        /// </summary>
        public bool Changed
        {
            get
            {
                return _changed;
            }
        }

        /// <summary>
        /// Guards _symlist and both caches; C# lock is re-entrant on the same thread, so a method
        /// holding it can still call ToList, which locks again.
        /// </summary>
        private readonly object _LockObject = new object();

        private bool _changed = false;
        /// <summary>
        /// Cache for IsSubscribed keyed by symbol plus numeric kind; both sets are cleared on the
        /// next IsSubscribed call after any change that sets SymListDirty.
        /// </summary>
        private HashSet<string> CachedSubscribedCheck = new HashSet<string>();
        private HashSet<string> CachedUnsubscribedCheck = new HashSet<string>();
        /// <summary>
        /// Starts true so the first IsSubscribed call clears the empty caches; every change to the
        /// list's membership or actions sets it again.
        /// </summary>
        private bool SymListDirty = true;

        /// <summary>
        /// Merges requests into the list: an Added request on a Removed entry flips it back, a
        /// Removed request on a live entry flips it, a request that already matches is ignored, and
        /// anything unmatched is appended with Act. Returns true if at least one request changed
        /// the list, and raises ListChanged once per call in that case.
        /// </summary>
        private bool AddAction(IEnumerable<StreamerSymbol> Syms, StreamerSymbol.ActionType Act)
        {
            // An empty sequence changes nothing, and this is also where the wildcard recursion
            // ends when no entries matched.
            if (!Syms.Any()) return false;
            var first = Syms.First();
            // Wildcard: "*" as the first symbol stands for every entry of the same subscriber (and
            // of the same kind unless Sub is Unspecified). For example, Delete of "*" with SubID 5
            // and Sub L2 becomes a removal of a copy of each L2 entry subscriber 5 holds.
            if (string.Equals(first.Symbol, "*"))
            {
                var xx = Syms.ToList();
                lock (_LockObject)
                {
                    foreach (var S in _symlist)
                    {
                        if (S.SubID == first.SubID)
                            if (first.Sub == StreamerSymbolSubType.Unspecified || first.Sub == S.Sub)
                                xx.Add(S.Copy());
                    }

                    // Drops the "*" request itself so the recursion works only on the other
                    // requests and the copied entries, and cannot loop on the wildcard again.
                    xx.RemoveAt(0);
                }

                Syms = xx;
                return AddAction(Syms, Act);
            }

            var ret = false;
            foreach (var Sym in Syms)
            {
                // Cash, separator and SymbolLink entries are never stored, so they neither change
                // the list nor count toward the return value.
                if (Sym.IsCash || Sym.IsSeparator || Sym.Symbol.StartsWith("SymbolLink"))
                    continue;
                var assume_ok = true;
                var hits = new List<int>();
                var first_backfill = false;
                var first_symbalance = false;


                lock (_LockObject)
                {
                    // When no live Level1 entry exists for the symbol yet, the stored symbol item
                    // is told that its next tick is the first one; this check is made for Added
                    // and Removed requests alike.
                    if (Sym.Sub == StreamerSymbolSubType.Level1)
                    {
                        var hist = _symlist.Find(a =>
                            a.Symbol == Sym.Symbol && a.Sub == StreamerSymbolSubType.Level1 &&
                            (a.Action == StreamerSymbol.ActionType.Added ||
                             a.Action == StreamerSymbol.ActionType.Active));
                        if (hist == null)
                        {
                            var sd = SData.Current.FindSymbolItem(Sym.Symbol, true);
                            if (sd != null) sd.NextTickIsFirst = true;
                        }
                    }

                    // Match on symbol and subscriber, and on kind unless the request's kind is
                    // Unspecified, in which case entries of any kind match. Matching Removed
                    // entries are collected as hits to flip; a match that already has the
                    // requested state stops the scan.
                    for (var i = 0; i < _symlist.Count; i++)
                    {
                        if (string.Equals(_symlist[i].Symbol, Sym.Symbol) &&
                            (_symlist[i].Sub == Sym.Sub || Sym.Sub == StreamerSymbolSubType.Unspecified) &&
                            _symlist[i].SubID == Sym.SubID)
                        {
                            if (Act == StreamerSymbol.ActionType.Added)
                            {
                                switch (_symlist[i].Action)
                                {
                                    case StreamerSymbol.ActionType.Added:
                                    case StreamerSymbol.ActionType.Active:
                                        if (Sym.IsBackfill)
                                        {
                                            // A repeated backfill subscribe only widens the range:
                                            // it moves the start date earlier, never later, and
                                            // never adds a second entry.
                                            if (_symlist[i].BackfillStartDate > Sym.BackfillStartDate) _symlist[i].BackfillStartDate = Sym.BackfillStartDate;
                                        }

                                        assume_ok = false;
                                        break;
                                    case StreamerSymbol.ActionType.Removed:
                                        hits.Add(i);
                                        break;
                                }

                                if (!assume_ok) break;
                            }
                            else if (Act == StreamerSymbol.ActionType.Removed)
                            {
                                switch (_symlist[i].Action)
                                {
                                    case StreamerSymbol.ActionType.Added:
                                    case StreamerSymbol.ActionType.Active:
                                        hits.Add(i);
                                        break;

                                    case StreamerSymbol.ActionType.Removed:
                                        assume_ok = false;
                                        break;
                                }

                                if (!assume_ok) break;
                            }
                        }
                    }

                    // assume_ok still true with no hits means nothing in the list matched, so the
                    // request is appended as a new entry carrying Act, even when Act is Removed.
                    if (hits.Count == 0)
                    {
                        if (assume_ok)
                        {
                            Sym.Action = Act;
                            _symlist.Add(Sym);
                            SymListDirty = true;
                            // Only a newly appended Level1/L1NoStore or L2 entry triggers the
                            // notifications below; flipping an existing entry does not.
                            first_backfill = Sym.Sub == StreamerSymbolSubType.Level1 ||
                                             Sym.Sub == StreamerSymbolSubType.L1NoStore;
                            first_symbalance = Sym.Sub == StreamerSymbolSubType.L2;
                        }
                    }
                    else
                    {
                        // The first hit takes over the new action and later hits are deleted, so
                        // one entry per match remains. This branch runs whenever there are hits,
                        // even if the scan stopped on an entry that already had the requested
                        // state.
                        _symlist[hits[0]].Action = Act;
                        SymListDirty = true;
                        // Hits were collected in ascending index order, so deleting from the last
                        // one down keeps the earlier indexes valid: for hits [2, 5, 7] entry 7 is
                        // removed, then 5, and entry 2 keeps the new action.
                        for (var i = hits.Count - 1; i > 0; i--)
                        {
                            _symlist.RemoveAt(hits[i]);
                            SymListDirty = true;
                        }
                    }

                    // The return value is driven by assume_ok alone, so a request that only
                    // flipped hits after the scan broke early does not count as a change.
                    ret |= assume_ok;
                }

                // Runs after the lock is released, so the calls into ParentStreamer do not hold
                // this list's lock.
                if (first_backfill)
                {
                    var s = ParentStreamer.GetSymbolDataForL1(Sym.Symbol, false, false);
                    if (s != null)
                    {
                        s.Notify(SymbolDataChangeType.BackFillBound);
                    }

                    // Falls back to GetSymbolDataForL1Only when the first lookup found nothing or
                    // its result reports IsInCache; both results may be notified.
                    if (s == null || s.IsInCache)
                    {
                        s = ParentStreamer.GetSymbolDataForL1Only(Sym.Symbol, false);
                        if (s != null)
                        {
                            s.Notify(SymbolDataChangeType.BackFillBound);
                        }
                    }
                }

                if (first_symbalance)
                {
                    var l2 = ParentStreamer.GetL2Record(Sym.Symbol, true, true);
                    if (l2 != null)
                    {
                        l2.Notify();
                    }
                }
            }

            // Sticky: a call that changed nothing never clears a flag set by an earlier call.
            _changed |= ret;
            if (ret) OnListChanged();

            return ret;
        }

        /// <summary>
        /// Wraps each MTSymbol as a StreamerSymbol for the given subscriber and kind. The
        /// Unspecified action is replaced inside AddAction, either when the entry is appended or
        /// when a matching entry is flipped.
        /// </summary>
        private bool AddAction(IEnumerable<MTSymbol> Syms, long subid, StreamerSymbolSubType sub,
            StreamerSymbol.ActionType Act)
        {
            var llc = new List<StreamerSymbol>();
            foreach (var X in Syms) llc.Add(new StreamerSymbol(X, subid, sub, StreamerSymbol.ActionType.Unspecified));
            return AddAction(llc, Act);
        }

        /// <summary>
        /// Makes the given symbols the complete set for one subscriber and kind. For example, with
        /// A and B held and B and C passed, A is marked Removed, B stays as it is and C is added.
        /// An empty list removes everything the subscriber holds of that kind; null changes
        /// nothing.
        /// </summary>
        public void SetList(List<StreamerSymbol> Syms, long subscriberID, StreamerSymbolSubType sub)
        {
            if (Syms == null) return;

            // The caller's objects are changed in place so that the matching below and the later
            // Add see this subscriber and kind on every entry.
            foreach (var Sym in Syms)
            {
                Sym.SubID = subscriberID;
                Sym.Sub = sub;
            }

            var nots = new List<StreamerSymbol>();
            lock (_LockObject)
            {
                foreach (var S in _symlist)
                {
                    if (S.Sub == sub && S.SubID == subscriberID)
                    {
                        // Symbols are compared by exact string equality only; kind and subscriber
                        // were already matched by the outer test.
                        if (!Syms.Exists(L => string.Equals(S.Symbol, L.Symbol)))
                        {
                            nots.Add(S);
                        }
                    }
                }
            }

            // Deletes run before adds, so a symbol that is in both sets is handled by the Add
            // after its existing entry has been checked.
            if (nots.Count > 0) Delete(nots);
            Add(Syms);
        }

        /// <summary>
        /// A null sequence becomes an empty list, so passing null clears this subscriber's entries
        /// of this kind instead of being ignored like null in the other overload.
        /// </summary>
        public void SetList(IEnumerable<MTSymbol> Syms, long subscriberID, StreamerSymbolSubType sub)
        {
            var actual = new List<StreamerSymbol>();
            if (Syms != null)
            {
                foreach (var X in Syms)
                {
                    if (!X.IsCash && !X.IsSeparator)
                        actual.Add(new StreamerSymbol(X, subscriberID, sub, StreamerSymbol.ActionType.Unspecified));
                }
            }

            SetList(actual, subscriberID, sub);
        }

        /// <summary>
        /// Cash and separator symbols are rejected here before the list is built; AddAction would
        /// skip them anyway.
        /// </summary>
        public bool Add(StreamerSymbol Sym)
        {
            if (Sym.IsCash || Sym.IsSeparator) return false;
            var ss = new List<StreamerSymbol>();
            ss.Add(Sym);
            return AddAction(ss, StreamerSymbol.ActionType.Added);
        }

        public bool Add(IEnumerable<StreamerSymbol> Syms)
        {
            return AddAction(Syms, StreamerSymbol.ActionType.Added);
        }

        public bool Add(IEnumerable<MTSymbol> Syms, long subid,
            StreamerSymbolSubType sub = StreamerSymbolSubType.Level1)
        {
            return AddAction(Syms, subid, sub, StreamerSymbol.ActionType.Added);
        }

        /// <summary>
        /// Marks a matching live entry as Removed instead of deleting it, so GetSymbolLists can
        /// later send the unsubscribe.
        /// </summary>
        public bool Delete(StreamerSymbol Sym)
        {
            var ss = new List<StreamerSymbol>();
            ss.Add(Sym);
            return AddAction(ss, StreamerSymbol.ActionType.Removed);
        }

        public bool Delete(IEnumerable<StreamerSymbol> Syms)
        {
            return AddAction(Syms, StreamerSymbol.ActionType.Removed);
        }

        public bool Delete(IEnumerable<MTSymbol> Syms, long subid,
            StreamerSymbolSubType sub = StreamerSymbolSubType.Level1)
        {
            return AddAction(Syms, subid, sub, StreamerSymbol.ActionType.Removed);
        }


        /// <summary>
        /// Removes entries outright, with no Removed marker and no ListChanged event, so
        /// GetSymbolLists will not produce a delete for them. Unspecified removes every kind of the
        /// named symbols.
        /// </summary>
        public void Remove(IEnumerable<string> Syms, StreamerSymbolSubType sub = StreamerSymbolSubType.Level1)
        {
            if (Syms == null || Syms.Count() == 0) return;
            lock (_LockObject)
            {
                if (sub == StreamerSymbolSubType.Unspecified)
                    _symlist.RemoveAll(X => Syms.Contains(X.Symbol));
                else
                    _symlist.RemoveAll(X => Syms.Contains(X.Symbol) && X.Sub == sub);
                SymListDirty = true;
            }
        }

        /// <summary>
        /// Takes up to maxNum entries of the kind with the smallest ActionTime, using ToList's kind
        /// matching (Level1 also takes L1NoStore), and deletes them from the list. The returned
        /// entries are the same objects that were removed.
        /// </summary>
        public List<StreamerSymbol> GetSubSymbolListAndRemove(StreamerSymbolSubType sub, int maxNum = int.MaxValue)
        {
            List<StreamerSymbol> ret = null;
            var b = false;
            lock (_LockObject)
            {
                ret = ToList(sub, null, maxNum);
                foreach (var M in ret)
                {
                    if (_symlist.Remove(M)) b = true;
                }
            }

            // ListChanged fires only when at least one entry was really removed.
            if (b)
            {
                OnListChanged();
                SymListDirty = true;
            }

            return ret;
        }

        /// <summary>
        /// Same as the overload above, but selects entries whose kind matches any bit of the flags,
        /// through HasSub.
        /// </summary>
        public List<StreamerSymbol> GetSubSymbolListAndRemove(StreamerSymbolSubTypeFlags sub, int maxNum = int.MaxValue)
        {
            List<StreamerSymbol> ret = null;
            var b = false;
            lock (_LockObject)
            {
                ret = ToList(sub, null, maxNum);
                foreach (var M in ret)
                {
                    if (_symlist.Remove(M)) b = true;
                }
            }

            if (b)
            {
                OnListChanged();
                SymListDirty = true;
            }

            return ret;
        }

        /// <summary>
        /// Counts entries of every action, with the same kind widening as ToList.
        /// </summary>
        public int GetSubSymbolListCount(StreamerSymbolSubType sub)
        {
            lock (_LockObject)
            {
                return ToList(sub, null, int.MaxValue).Count;
            }
        }

        /// <summary>
        /// Removes and returns the entry of the kind with the smallest ActionTime; ties keep the
        /// first one in list order. Returns a new StreamerSymbol built from the chosen entry, not
        /// the entry itself, or null when nothing matches.
        /// </summary>
        public StreamerSymbol GetOldestSubSymbolAndRemove(StreamerSymbolSubType sub)
        {
            StreamerSymbol ret = null;
            StreamerSymbol ret2 = null;

            // Widening: HistoricTrade also takes every bar kind and any backfill kind, while
            // HistoricMinuteBarTrade also takes day and week bars.
            List<StreamerSymbolSubType> usethese = new List<StreamerSymbolSubType>();
            usethese.Add(sub);
            if (sub == StreamerSymbolSubType.HistoricTrade)
            {
                usethese.Add(StreamerSymbolSubType.HistoricMinuteBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricDayBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricWeekBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricMonthBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricYearBarTrade);
            }
            else if (sub == StreamerSymbolSubType.HistoricMinuteBarTrade)
            {
                usethese.Add(StreamerSymbolSubType.HistoricDayBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricWeekBarTrade);
            }

            var b = false;

            lock (_LockObject)
            {
                foreach (var M in _symlist)
                {
                    // Strict less-than keeps the earliest entry in list order when several have
                    // the same ActionTime.
                    if ((usethese.Contains(M.Sub) || (sub == StreamerSymbolSubType.HistoricTrade && StreamerSymbol.IsBackfillSub(M.Sub))) && (ret == null || M.ActionTime < ret.ActionTime))
                    {
                        ret = M;
                    }
                }


                if (ret != null)
                {
                    //If it's a backfill, then start from the beginning
                    if (StreamerSymbol.IsBackfillSub(sub))
                        foreach (var M in _symlist)
                        {
                            // For a backfill kind, the entry taken is the one for the same symbol
                            // and kind with the earliest backfill start date, even if another
                            // entry was queued sooner.
                            if (ret.Sub == M.Sub && ret.Symbol == M.Symbol && M.BackfillStartDate < ret.BackfillStartDate)
                            {
                                ret = M;
                            }
                            
                        }

                    // Only the symbol, alias, kind and backfill start date are carried over; the
                    // action is reset to Unspecified.
                    ret2 = new StreamerSymbol(ret.Symbol, ret.Alias, 1, ret.Sub, StreamerSymbol.ActionType.Unspecified,
                        ret.BackfillStartDate);
                    if (_symlist.Remove(ret))
                    {
                        b = true;
                        SymListDirty = true;
                    }
                }
            }

            if (b) OnListChanged();

            return ret2;
        }

        /// <summary>
        /// Counts entries in any action, using the same kind widening as
        /// GetOldestSubSymbolAndRemove, so the result is the number of entries that method could
        /// still hand out.
        /// </summary>
        public int GetSubSymbolCount(StreamerSymbolSubType sub)
        {
            var ret = 0;

            var usethese = new List<StreamerSymbolSubType>();
            usethese.Add(sub);
            if (sub == StreamerSymbolSubType.HistoricTrade)
            {
                usethese.Add(StreamerSymbolSubType.HistoricMinuteBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricDayBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricWeekBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricMonthBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricYearBarTrade);
            }
            else if (sub == StreamerSymbolSubType.HistoricMinuteBarTrade)
            {
                usethese.Add(StreamerSymbolSubType.HistoricDayBarTrade);
                usethese.Add(StreamerSymbolSubType.HistoricWeekBarTrade);
            }

            lock (_LockObject)
            {
                foreach (var M in _symlist)
                {
                    if (usethese.Contains(M.Sub) || (sub == StreamerSymbolSubType.HistoricTrade && StreamerSymbol.IsBackfillSub(M.Sub)))
                    {
                        ret++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns entries of the kind that are due for a snapshot, earliest ActionTime first, and
        /// stamps each returned entry with the current time so it is not due again for one
        /// interval. Level1 also includes L1NoStore.
        /// </summary>
        public List<StreamerSymbol> GetSnapshotList(StreamerSymbolSubType sub, int maxNum = int.MaxValue)
        {
            var ret = new List<StreamerSymbol>();
            var now = DateTime.UtcNow.Ticks;
            lock (_LockObject)
            {
                // The subscriber list's lock is taken after this list's own lock; other code that
                // takes both locks must take them in the same order.
                lock (SubList._LockObject) // Need to lock this for safe "infinite" timer interval (will update when changed)
                {
                    long sid = 0;
                    long interval = 0;
                    foreach (var S in _symlist)
                    {
                        if (S.Sub == sub || (sub == StreamerSymbolSubType.Level1 &&
                                             S.Sub == StreamerSymbolSubType.L1NoStore)) //For L1, include L2
                        {
                            // The interval is fetched again only when the subscriber ID changes
                            // from the previous entry, so runs of entries from one subscriber cost
                            // one lookup.
                            if (sid != S.SubID)
                            {
                                sid = S.SubID;
                                interval = SubList.GetInterval(sid);
                            }

                            // An entry still Added is pushed one day ahead and so is not due in
                            // this pass. Once GetSymbolLists marks it Active with ActionTime 0, it
                            // is due at once and sorts before every other entry.
                            if (S.Action == StreamerSymbol.ActionType.Added)
                                S.ActionTime = now + TimeSpan.TicksPerDay; //Force new symbols to get added first always
                            // A negative interval means the subscriber's entries are never served.
                            // For example, with an interval of 100,000,000 ticks (10 s), an entry
                            // served at T is due again once T + 100,000,000 < now.
                            if (interval >= 0 && S.ActionTime + interval < now)
                            {
                                ret.Add(S);
                            }
                        }
                    }
                }

                ret.Sort((StreamerSymbol a, StreamerSymbol b) => a.ActionTime.CompareTo(b.ActionTime));
                // maxNum caps the number returned; entries cut off keep their old ActionTime and
                // stay at the front for the next call.
                if (ret.Count > maxNum) ret = ret.GetRange(0, maxNum);
                foreach (var S in ret)
                {
                    S.ActionTime = now; //Update time that it was served
                }

                return ret;
            }
        }

        /// <summary>
        /// Counts with the same due test as GetSnapshotList, but uses a local time value so no
        /// entry's ActionTime is changed.
        /// </summary>
        public int GetSnapshotListCount(StreamerSymbolSubType sub)
        {
            var ret = 0;
            var now = DateTime.UtcNow.Ticks;
            lock (_LockObject)
            {
                lock (SubList._LockObject) // Need to lock this for safe "infinite" timer interval (will update when changed)
                {
                    long sid = 0;
                    long interval = 0;
                    foreach (var S in _symlist)
                    {
                        if (S.Sub == sub || (sub == StreamerSymbolSubType.Level1 &&
                                             S.Sub == StreamerSymbolSubType.L1NoStore)) //For L1, include L2
                        {
                            if (sid != S.SubID)
                            {
                                sid = S.SubID;
                                interval = SubList.GetInterval(sid);
                            }

                            var actiontime = S.ActionTime;
                            if (S.Action == StreamerSymbol.ActionType.Added) actiontime = now + TimeSpan.TicksPerDay;
                            if (actiontime + interval < now)
                            {
                                ret++;
                            }
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Counts only entries that are not Removed; Unspecified matches any kind, and otherwise
        /// EqualSub lets a Level1 query match an L1NoStore entry.
        /// </summary>
        public bool HasSubSymbol(string symbol, StreamerSymbolSubType sub)
        {
            lock (_LockObject)
            {
                var exists = false;
                exists = _symlist != null && _symlist.Exists(X => X.Symbol != null && X.Symbol == symbol &&
                                                                 X.Action != StreamerSymbol.ActionType.Removed &&
                                                                 (sub == StreamerSymbolSubType.Unspecified ||
                                                                  EqualSub(X.Sub, sub)));
                return exists;
            }
        }

        public bool HasSubSymbol(string symbol, StreamerSymbolSubTypeFlags sub)
        {
            lock (_LockObject)
            {
                var exists = false;
                exists = _symlist != null && _symlist.Exists(X => X.Symbol != null && X.Symbol == symbol &&
                                                                 X.Action != StreamerSymbol.ActionType.Removed &&
                                                                 HasSub(sub, X.Sub));
                return exists;
            }
        }

        /// <summary>
        /// Same as the flag overload above, but limited to one subscriber ID.
        /// </summary>
        public bool HasSubSymbol(string symbol, StreamerSymbolSubTypeFlags sub, long subID)
        {
            lock (_LockObject)
            {
                var exists = false;
                exists = _symlist != null && _symlist.Exists(X => X.SubID == subID && X.Symbol != null && X.Symbol == symbol &&
                                                                 X.Action != StreamerSymbol.ActionType.Removed &&
                                                                 HasSub(sub, X.Sub));
                return exists;
            }
        }

        private bool HasSub(StreamerSymbolSubTypeFlags subFlags, StreamerSymbolSubType sub)
        {
            // Backfill kinds are told apart by the backfill bits: daily and longer bars, ticks,
            // intraday bars.
            if (StreamerSymbol.IsBackfillSub(sub))
                return (subFlags & StreamerSymbol.GetBackfillFlags(sub)) > 0;
            // Unspecified matches any flags, including None. Bar kinds are widened as in EqualSub:
            // HistoricMinuteBarTrade matches the day or week bit. For example, flags L1|L2 do not
            // match an L1NoStore entry, because L1NoStore has its own bit.
            switch (sub)
            {
                case StreamerSymbolSubType.Unspecified:
                    return true;
                case StreamerSymbolSubType.Level1:
                    return (subFlags & StreamerSymbolSubTypeFlags.L1) > 0;
                case StreamerSymbolSubType.L1NoStore:
                    return (subFlags & StreamerSymbolSubTypeFlags.L1NoStore) > 0;
                case StreamerSymbolSubType.News:
                    return (subFlags & StreamerSymbolSubTypeFlags.News) > 0;
                case StreamerSymbolSubType.AccountData:
                    return (subFlags & StreamerSymbolSubTypeFlags.AccountData) > 0;
                case StreamerSymbolSubType.L2:
                    return (subFlags & StreamerSymbolSubTypeFlags.L2) > 0;
                case StreamerSymbolSubType.HistoricTrade:
                    return (subFlags & (StreamerSymbolSubTypeFlags.HistoricTrade_Day |
                                        StreamerSymbolSubTypeFlags.HistoricTrade_Week |
                                        StreamerSymbolSubTypeFlags.HistoricTrade_Month)) > 0;
                case StreamerSymbolSubType.HistoricTrade_Ticks:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricTradeTicks) > 0;
                case StreamerSymbolSubType.HistoricQuote:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricQuote) > 0;
                case StreamerSymbolSubType.HistoricMinuteBarTrade:
                    return (subFlags & (StreamerSymbolSubTypeFlags.HistoricTrade_Day |
                                        StreamerSymbolSubTypeFlags.HistoricTrade_Week)) > 0;
                case StreamerSymbolSubType.HistoricDayBarTrade:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricTrade_Day) > 0;
                case StreamerSymbolSubType.HistoricWeekBarTrade:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricTrade_Week) > 0;
                case StreamerSymbolSubType.HistoricMonthBarTrade:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricTrade_Month) > 0;
                case StreamerSymbolSubType.HistoricOptionTrade:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricOptionTrade) > 0;
                case StreamerSymbolSubType.HistoricPhase:
                    return (subFlags & StreamerSymbolSubTypeFlags.HistoricPhase) > 0;
            }

            // Any kind not listed above, such as Imbalance, never matches any flags.
            return false;
        }


        /// <summary>
        /// Returns a new instance holding one entry per kind and symbol, whatever the subscriber or
        /// action. The entry objects are shared with this list, and the new instance has no
        /// ParentStreamer or SubList.
        /// </summary>
        public StreamerSymbolList DeDupe()
        {
            List<StreamerSymbol> checkList = null;
            lock (_LockObject)
            {
                // Works on a snapshot copy so sorting and removing do not hold the lock or change
                // this list.
                checkList = new List<StreamerSymbol>(_symlist);
            }

            checkList.Sort((x, y) =>
                x.Sub != y.Sub ? x.Sub.CompareTo(y.Sub) : x.Symbol.CompareTo(y.Symbol));
            // After sorting, duplicates are adjacent; scanning from the end keeps the lower
            // indexes valid. For example, L1 "B", L1 "A", L1 "A" sorts to A, A, B and ends as A,
            // B.
            for (var i = checkList.Count - 1; i >= 1; i--)
            {
                if (checkList[i].Sub == checkList[i - 1].Sub && checkList[i].Symbol == checkList[i - 1].Symbol)
                    checkList.RemoveAt(i);
            }

            var ret = new StreamerSymbolList(checkList);
            return ret;
        }

        /// <summary>
        /// Returns a new list of the shared entry objects, ordered by ActionTime (earliest first);
        /// actionType null means any action. Kind matching uses EqualSub, so HistoricTrade also
        /// returns the bar kinds.
        /// </summary>
        public List<StreamerSymbol> ToList(StreamerSymbolSubType sub, StreamerSymbol.ActionType? actionType = null,
            int maxNum = int.MaxValue)
        {
            List<StreamerSymbol> ret = null;
            lock (_LockObject)
            {
                ret = _symlist
                    .Where(s => (sub == StreamerSymbolSubType.Unspecified || EqualSub(s.Sub, sub)) &&
                                (actionType == null || s.Action == actionType))
                    .OrderBy(s => s.ActionTime)
                    .Take(maxNum)
                    .ToList();
            }

            return ret;
        }

        public List<StreamerSymbol> ToList(StreamerSymbolSubTypeFlags sub,
            StreamerSymbol.ActionType? actionType = null, int maxNum = int.MaxValue)
        {
            List<StreamerSymbol> ret = null;
            lock (_LockObject)
            {
                ret = _symlist
                    .Where(s => HasSub(sub, s.Sub) && (actionType == null || s.Action == actionType))
                    .OrderBy(s => s.ActionTime)
                    .Take(maxNum)
                    .ToList();
            }

            return ret;
        }
        /// <summary>
        /// Take runs after Distinct, so maxNum counts distinct symbols, not entries.
        /// </summary>
        public List<string> ToStringList(StreamerSymbolSubType sub, int maxNum = int.MaxValue)
        {
            List<string> ret = null;
            lock (_LockObject)
            {
                ret = _symlist
                    .Where(s => sub == StreamerSymbolSubType.Unspecified || EqualSub(s.Sub, sub))
                    .OrderBy(s => s.ActionTime)
                    .Select(s => s.Symbol)
                    .Distinct()
                    .Take(maxNum)
                    .ToList();
            }

            return ret;
        }

        /// <summary>
        /// Answers whether a live (Added or Active) entry of exactly this kind exists; unlike
        /// HasSubSymbol, Level1 does not match L1NoStore here. A blank symbol asks whether any live
        /// entry of the kind exists.
        /// </summary>
        public bool IsSubscribed(string symbol, StreamerSymbolSubType sub)
        {
            var ret = false;
            lock (_LockObject)
            {
                // Any change since the last call makes every cached answer stale, so both sets are
                // emptied before the lookup.
                if (SymListDirty)
                {
                    CachedSubscribedCheck.Clear();
                    CachedUnsubscribedCheck.Clear();
                }

                // Key is the symbol followed by the kind's numeric value; for example, symbol
                // "ABC" with kind value 1 gives "ABC1".
                var checkstring = symbol + ((int)sub).ToString();
                if (CachedSubscribedCheck.Contains(checkstring)) return true;
                if (CachedUnsubscribedCheck.Contains(checkstring)) return false;

                if (string.IsNullOrWhiteSpace(symbol))
                {
                    ret = _symlist
                        .Where(s => (s.Action == StreamerSymbol.ActionType.Active ||
                                     s.Action == StreamerSymbol.ActionType.Added) &&
                                    (sub == StreamerSymbolSubType.Unspecified || s.Sub == sub))
                        .Select(s => s.Symbol)
                        .Count() > 0;
                }
                else
                {
                    ret = _symlist
                        .Where(s => (s.Action == StreamerSymbol.ActionType.Active ||
                                     s.Action == StreamerSymbol.ActionType.Added) &&
                                    (sub == StreamerSymbolSubType.Unspecified || s.Sub == sub) && s.Symbol == symbol)
                        .Select(s => s.Symbol)
                        .Count() > 0;
                }

                // Cleared only here, so the caches are emptied at most once per batch of changes,
                // on the next call.
                SymListDirty = false;
                if (ret)
                    CachedSubscribedCheck.Add(checkstring);
                else
                    CachedUnsubscribedCheck.Add(checkstring);
            }

            return ret;
        }

        /// <summary>
        /// Counts distinct symbols with a live entry of exactly this kind, so one symbol held by
        /// several subscribers counts once.
        /// </summary>
        public int SubCount(StreamerSymbolSubType sub)
        {
            var ret = 0;
            lock (_LockObject)
            {
                ret = _symlist
                    .Where(s => (s.Action == StreamerSymbol.ActionType.Active ||
                                 s.Action == StreamerSymbol.ActionType.Added) &&
                                (sub == StreamerSymbolSubType.Unspecified || s.Sub == sub))
                    .Select(s => s.Symbol)
                    .Distinct()
                    .Count();
            } 

            return ret;
        }

        public int SubCount(StreamerSymbolSubTypeFlags sub)
        {
            var ret = 0;
            lock (_LockObject)
            {
                ret = _symlist
                    .Where(s => (s.Action == StreamerSymbol.ActionType.Active ||
                                 s.Action == StreamerSymbol.ActionType.Added) &&
                                HasSub(sub, s.Sub))
                    .Select(s => s.Symbol)
                    .Distinct()
                    .Count();
            }

            return ret;
        }

        /// <summary>
        /// Unites the flags of every entry in any action, Removed included. Kinds with no case
        /// here, such as Imbalance, HistoricTrade and HistoricYearBarTrade, add nothing.
        /// </summary>
        public StreamerSymbolSubTypeFlags GetSubscribedTypes()
        {
            var ret = StreamerSymbolSubTypeFlags.None;
            lock (_LockObject)
            {
                foreach (var S in _symlist)
                {
                    switch (S.Sub)
                    {
                        case StreamerSymbolSubType.Level1:
                            ret |= StreamerSymbolSubTypeFlags.L1;
                            break;
                        case StreamerSymbolSubType.L1NoStore:
                            ret |= StreamerSymbolSubTypeFlags.L1NoStore;
                            break;
                        case StreamerSymbolSubType.L2:
                            ret |= StreamerSymbolSubTypeFlags.L2;
                            break;
                        case StreamerSymbolSubType.News:
                            ret |= StreamerSymbolSubTypeFlags.News;
                            break;
                        case StreamerSymbolSubType.AccountData:
                            ret |= StreamerSymbolSubTypeFlags.AccountData;
                            break;
                        case StreamerSymbolSubType.HistoricTrade_Ticks:
                            ret |= StreamerSymbolSubTypeFlags.HistoricTradeTicks;
                            break;
                        case StreamerSymbolSubType.HistoricQuote:
                            ret |= StreamerSymbolSubTypeFlags.HistoricQuote;
                            break;
                        case StreamerSymbolSubType.HistoricMinuteBarTrade:
                            // A minute-bar entry sets both the day and week bits, matching how
                            // HasSub maps that kind.
                            ret |= StreamerSymbolSubTypeFlags.HistoricTrade_Day |
                                   StreamerSymbolSubTypeFlags.HistoricTrade_Week;
                            break;
                        case StreamerSymbolSubType.HistoricDayBarTrade:
                            ret |= StreamerSymbolSubTypeFlags.HistoricTrade_Day;
                            break;
                        case StreamerSymbolSubType.HistoricWeekBarTrade:
                            ret |= StreamerSymbolSubTypeFlags.HistoricTrade_Week;
                            break;
                        case StreamerSymbolSubType.HistoricMonthBarTrade:
                            ret |= StreamerSymbolSubTypeFlags.HistoricTrade_Month;
                            break;
                        case StreamerSymbolSubType.HistoricOptionTrade:
                            ret |= StreamerSymbolSubTypeFlags.HistoricOptionTrade;
                            break;
                        case StreamerSymbolSubType.HistoricPhase:
                            ret |= StreamerSymbolSubTypeFlags.HistoricPhase;
                            break;
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Zero makes each of the subscriber's entries due at the next GetSnapshotList and sorts it
        /// ahead of entries stamped later.
        /// </summary>
        public void ForceRefresh(long subID)
        {
            lock (_LockObject)
            {
                foreach (var S in _symlist)
                {
                    if (S.SubID == subID)
                        S.ActionTime = 0; //Update
                }
            }
        }

        /// <summary>
        /// Purges Removed entries, then flips Active entries back to Added so the next
        /// GetSymbolLists sends them again; returns the number flipped. A window of -1 means every
        /// subscriber; any other value limits both steps to that subscriber ID.
        /// </summary>
        public int IdleToAdd(StreamerSymbolSubType sub = StreamerSymbolSubType.Unspecified, long window = -1)
        {
            var ret = 0;
            lock (_LockObject)
            {
                // The purge matches kinds through EqualSub, so Level1 also purges L1NoStore. The
                // flip below compares kinds exactly.
                _symlist.RemoveAll(S =>
                    (EqualSub(S.Sub, sub) || sub == StreamerSymbolSubType.Unspecified) &&
                    S.Action == StreamerSymbol.ActionType.Removed &&
                    (window == -1 || S.SubID == window)
                );
                SymListDirty = true;
                foreach (var S in _symlist)
                {
                    if ((window == -1 || S.SubID == window) &&
                        (sub == StreamerSymbolSubType.Unspecified || S.Sub == sub) &&
                        S.Action == StreamerSymbol.ActionType.Active)
                    {
                        S.Action = StreamerSymbol.ActionType.Added;
                        // Sets Changed directly and raises no ListChanged event.
                        _changed = true;
                        ret++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Symmetric kind equivalence used throughout: Level1 with L1NoStore, HistoricTrade with
        /// every bar kind, and HistoricMinuteBarTrade with day and week bars. It is not transitive:
        /// EqualSub(HistoricDayBarTrade, HistoricWeekBarTrade) is false, although both equal
        /// HistoricMinuteBarTrade.
        /// </summary>
        private bool EqualSub(StreamerSymbolSubType S1, StreamerSymbolSubType S2)
        {
            if (S1 == S2) return true;
            if ((S1 == StreamerSymbolSubType.Level1 && S2 == StreamerSymbolSubType.L1NoStore) ||
                (S1 == StreamerSymbolSubType.L1NoStore && S2 == StreamerSymbolSubType.Level1)) return true;
            if (S1 == StreamerSymbolSubType.HistoricTrade)
                switch (S2)
                {
                    case StreamerSymbolSubType.HistoricMinuteBarTrade:
                    case StreamerSymbolSubType.HistoricDayBarTrade:
                    case StreamerSymbolSubType.HistoricWeekBarTrade:
                    case StreamerSymbolSubType.HistoricMonthBarTrade:
                    case StreamerSymbolSubType.HistoricYearBarTrade:
                        return true;
                }

            if (S2 == StreamerSymbolSubType.HistoricTrade)
                switch (S1)
                {
                    case StreamerSymbolSubType.HistoricMinuteBarTrade:
                    case StreamerSymbolSubType.HistoricDayBarTrade:
                    case StreamerSymbolSubType.HistoricWeekBarTrade:
                    case StreamerSymbolSubType.HistoricMonthBarTrade:
                    case StreamerSymbolSubType.HistoricYearBarTrade:
                        return true;
                }

            if (S1 == StreamerSymbolSubType.HistoricMinuteBarTrade)
                switch (S2)
                {
                    case StreamerSymbolSubType.HistoricMinuteBarTrade:
                    case StreamerSymbolSubType.HistoricDayBarTrade:
                    case StreamerSymbolSubType.HistoricWeekBarTrade:
                        return true;
                }

            if (S2 == StreamerSymbolSubType.HistoricMinuteBarTrade)
                switch (S1)
                {
                    case StreamerSymbolSubType.HistoricMinuteBarTrade:
                    case StreamerSymbolSubType.HistoricDayBarTrade:
                    case StreamerSymbolSubType.HistoricWeekBarTrade:
                        return true;
                }

            return false;
        }

        /// <summary>
        /// Used only when dropping adds that another subscriber already has Active. A Level1 add is
        /// kept even when an L1NoStore entry is active elsewhere, so the Level1 add is still sent.
        /// </summary>
        private bool EqualSubExtra(StreamerSymbolSubType main, StreamerSymbolSubType second)
        {
            if (main == StreamerSymbolSubType.Level1 && second == StreamerSymbolSubType.L1NoStore)
                return false; //Exclude the "add" if L2 starts
            return EqualSub(main, second);
        }

        /// <summary>
        /// Builds the feed's add and delete lists for one kind (Unspecified for all) and commits
        /// them to the list. It cancels changes that offset each other, keeps deletes that other
        /// subscribers still need from being sent, applies the Max limits, marks accepted adds
        /// Active and purges Removed entries. Returns true only when a Level1/L1NoStore add was
        /// refused for lack of MaxL1 room.
        /// </summary>
        public bool GetSymbolLists(StreamerSymbolSubType sub, int MaxL1, int MaxL2, int MaxNews, int MaxAcctData,
            ref List<StreamerSymbol> AddList, ref List<StreamerSymbol> DeleteList,
            out List<MTSymbol> L1List, out List<MTSymbol> L2List, out List<MTSymbol> L1OtherList,
            out int numL1, out int numL2, out int numAcctData, out int numImbalances)
        {
            var ret = false;
            numL1 = 0;
            numL2 = 0;
            numAcctData = 0;
            numImbalances = 0;
            var numNews = 0;
            L1List = new List<MTSymbol>();
            L2List = new List<MTSymbol>();
            L1OtherList = new List<MTSymbol>();
            // The caller's lists are reused when given, so anything they held before this call is
            // cleared.
            if (AddList == null) AddList = new List<StreamerSymbol>();
            else AddList.Clear();
            if (DeleteList == null) DeleteList = new List<StreamerSymbol>();
            else DeleteList.Clear();
            // Sorting by symbol, kind, subscriber and action groups each symbol's entries
            // together, so the Active scan below can skip repeats that sit next to each other.
            var checklist = new List<StreamerSymbol>();
            lock (_LockObject)
            {
                //Process adds/deletes 
                checklist = _symlist
                    .Where(p => (sub == StreamerSymbolSubType.Unspecified || EqualSub(p.Sub, sub)))
                    .OrderBy(p => p.Symbol)
                    .ThenBy(p => p.Sub)
                    .ThenBy(p => p.SubID)
                    .ThenBy(p => (long)p.Action)
                    .ToList();
                //If there's an add after we last started, it will stop the delete
                checklist.RemoveAll(main =>
                    (main.Action == StreamerSymbol.ActionType.Added && checklist.Exists(second =>
                         second.Action == StreamerSymbol.ActionType.Removed && second.Symbol == main.Symbol &&
                         second.SubID == main.SubID && EqualSub(main.Sub, second.Sub))) ||
                    (main.Action == StreamerSymbol.ActionType.Removed && checklist.Exists(second =>
                         second.Action == StreamerSymbol.ActionType.Added && second.Symbol == main.Symbol &&
                         second.SubID == main.SubID && EqualSub(main.Sub, second.Sub))));

                //Check for deletes across different subIDs, remove delete items
                checklist.RemoveAll(main => main.Action == StreamerSymbol.ActionType.Removed && checklist.Exists(second =>
                    (second.Action == StreamerSymbol.ActionType.Added ||
                     second.Action == StreamerSymbol.ActionType.Active)
                    && (second.Symbol == main.Symbol && second.SubID != main.SubID &&
                        EqualSub(main.Sub, second.Sub))));
                //Check for adds across different subIDs, remove change 
                checklist.RemoveAll(main => main.Action == StreamerSymbol.ActionType.Added && checklist.Exists(second =>
                    second.Action == StreamerSymbol.ActionType.Active
                    && second.Symbol == main.Symbol && second.SubID != main.SubID &&
                    EqualSubExtra(main.Sub, second.Sub)));
                // Counts current Active load per kind so the caps below include what is already
                // subscribed. Consecutive Active entries for the same symbol and an equal kind
                // count once; for example, "ABC" Active as Level1 for subscribers 1 and 2 adds 1
                // to numL1.
                for (var i = 0; i < checklist.Count; i++)
                {
                    if (checklist[i].Action == StreamerSymbol.ActionType.Active)
                    {
                        switch (checklist[i].Sub)
                        {
                            case StreamerSymbolSubType.Level1:
                            case StreamerSymbolSubType.L1NoStore:
                                numL1++;
                                break;
                            case StreamerSymbolSubType.L2:
                                numL2++;
                                break;
                            case StreamerSymbolSubType.News:
                                numNews++;
                                break;
                            case StreamerSymbolSubType.AccountData:
                                numAcctData++;
                                break;
                            case StreamerSymbolSubType.Imbalance:
                                numImbalances++;
                                break;
                        }

                        while (i < (checklist.Count - 1))
                        {
                            if (checklist[i + 1].Symbol == checklist[i].Symbol &&
                                EqualSub(checklist[i + 1].Sub, checklist[i].Sub) &&
                                checklist[i + 1].Action == StreamerSymbol.ActionType.Active)
                                i++; //Get only the first one, overwrite the rest
                            else break;
                        }
                    }
                }

                // Backfill entries never produce feed deletes; their Removed entries are still
                // purged further down.
                foreach (var S in checklist)
                {
                    if (!S.IsBackfill)
                    {
                        switch (S.Action)
                        {
                            case StreamerSymbol.ActionType.Removed:
                                DeleteList.Add(S.Copy());
                                break;
                        }
                    }
                }

                var addedL1 = new List<string>();
                var addedL2 = new List<string>();
                var addedNews = new List<string>();
                var addedAccountData = new List<string>();
                var addedImbalances = new List<string>();
                var cantadd = new List<StreamerSymbol>();
                // Handles Added entries. The first request for a symbol in each kind decides
                // whether it fits under that kind's cap; later requests for the same symbol are
                // either refused with it or skipped, because the first one already covers it.
                foreach (var S in checklist)
                {
                    var pass = true;
                    if (!S.IsBackfill)
                    {
                        switch (S.Action)
                        {
                            case StreamerSymbol.ActionType.Added:
                                switch (S.Sub)
                                {
                                    case StreamerSymbolSubType.Level1:
                                    case StreamerSymbolSubType.L1NoStore:
                                        if (!addedL1.Contains(S.Symbol))
                                        {
                                            // Example: with MaxL1 = 100 and 100 Level1 symbols
                                            // already Active, a new "XYZ" add gives 101 > 100, so
                                            // it is refused and left Added for a later call.
                                            if (numL1 + 1 > MaxL1)
                                            {
                                                pass = false;
                                                ret = true;
                                            }
                                            else
                                            {
                                                numL1++;
                                            }

                                            // Recorded even when refused, so later requests for
                                            // the same symbol see that it was already decided.
                                            addedL1.Add(S.Symbol);
                                        }
                                        else
                                        {
                                            // A refused symbol stays refused for its other
                                            // subscribers, so every matching entry stays Added and
                                            // is tried again on a later call.
                                            if (cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub))
                                            {
                                                pass = false;
                                            }
                                            else if (S.Sub == StreamerSymbolSubType.Level1)
                                            {
                                                continue; //The L2 add symbol takes priority and will take care of it.
                                            }
                                        }

                                        break;
                                    case StreamerSymbolSubType.L2:
                                        if (!addedL2.Contains(S.Symbol))
                                        {
                                            if (numL2 + 1 > MaxL2)
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                numL2++;
                                            }

                                            addedL2.Add(S.Symbol);
                                        }
                                        else
                                        {
                                            if (cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub))
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                continue; //The L1 add symbol takes priority and will take care of it.
                                            }
                                        }

                                        break;
                                    case StreamerSymbolSubType.News:
                                        if (!addedNews.Contains(S.Symbol))
                                        {
                                            if (numNews + 1 > MaxNews)
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                numNews++;
                                            }

                                            addedNews.Add(S.Symbol);
                                        }
                                        else
                                        {
                                            if (cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub))
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }

                                        break;
                                    case StreamerSymbolSubType.AccountData:
                                        if (!addedAccountData.Contains(S.Symbol))
                                        {
                                            if (numAcctData + 1 > MaxAcctData)
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                numAcctData++;
                                            }

                                            addedAccountData.Add(S.Symbol);
                                        }
                                        else
                                        {
                                            if (cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub))
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }

                                        break;
                                    // Imbalance has no cap; it is only counted.
                                    case StreamerSymbolSubType.Imbalance:
                                        if (!addedImbalances.Contains(S.Symbol))
                                        {
                                            numImbalances++;
                                            addedImbalances.Add(S.Symbol);
                                        }
                                        else
                                        {
                                            if (cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub))
                                            {
                                                pass = false;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }

                                        break;
                                }

                                break;
                            // Active and Removed entries, and Removed ones already in DeleteList,
                            // are not added again.
                            default:
                                continue;
                        }

                        // Kinds with no case above, when Added, pass straight into AddList.
                        if (pass) AddList.Add(S.Copy());
                        else cantadd.Add(S.Copy());
                    }
                }

                //set all to Active, but not items we didn't add (due to capacity)
                _changed = false;
                // Accepted adds become Active with ActionTime 0, which also makes them due at once
                // for snapshots. Refused adds keep Added, matched by symbol, kind and subscriber,
                // so the next call retries them.
                foreach (var S in _symlist)
                {
                    if ((EqualSub(S.Sub, sub) || sub == StreamerSymbolSubType.Unspecified) &&
                        S.Action == StreamerSymbol.ActionType.Added)
                        if (!cantadd.Exists(S1 => S1.Symbol == S.Symbol && S1.Sub == S.Sub && S1.SubID == S.SubID))
                        {
                            S.Action = StreamerSymbol.ActionType.Active;
                            S.ActionTime = 0;
                        }
                }

                // Removed entries are dropped once their deletes have been collected, so a delete
                // is reported only once.
                _symlist.RemoveAll(S =>
                    (EqualSub(S.Sub, sub) || sub == StreamerSymbolSubType.Unspecified) &&
                    S.Action == StreamerSymbol.ActionType.Removed
                );
                SymListDirty = true;

                // Distinct relies on the element types' own equality.
                AddList = AddList.Distinct().ToList();
                DeleteList = DeleteList.Distinct().ToList();
                // These three lists are built from the whole list, not only the requested kind, so
                // they show every Level1, L2 and L1NoStore symbol after this commit.
                L1List = _symlist
                    .Where(p => p.Sub == StreamerSymbolSubType.Level1)
                    .OrderBy(p => p.Symbol)
                    .Select(p => new MTSymbol(p.Symbol))
                    .Distinct()
                    .ToList();
                L2List = _symlist
                    .Where(p => p.Sub == StreamerSymbolSubType.L2)
                    .OrderBy(p => p.Symbol)
                    .Select(p => new MTSymbol(p.Symbol))
                    .Distinct()
                    .ToList();
                L1OtherList = _symlist
                    .Where(p => p.Sub == StreamerSymbolSubType.L1NoStore)
                    .OrderBy(p => p.Symbol)
                    .Select(p => new MTSymbol(p.Symbol))
                    .Distinct()
                    .ToList();
            }

            return ret;
        }

        /// <summary>
        /// Timing test: builds 100,000 symbol names, each twice and next to its copy, and writes
        /// the remaining count and elapsed time to the debug output. Test 1 times Distinct, test 2
        /// times removing adjacent duplicates in place; TestNum 0 runs both.
        /// </summary>
        public static void SpeedTest(int TestNum = 0)
        {
            var st1 = new List<MTSymbol>();
            if (TestNum == 0 || TestNum == 1)
            {
                for (var i = 0; i < 100000; i++)
                {
                    st1.Add(new MTSymbol(i.ToString()));
                    st1.Add(new MTSymbol(i.ToString()));
                }

                var start1 = DateTime.UtcNow;
                st1 = st1.Distinct().ToList();
                var end1 = DateTime.UtcNow;
                Debug.WriteLine(string.Format("Test 1 = {0}, {1}, {2}", st1.Count, end1 - start1,
                    end1.Ticks - start1.Ticks));
            }

            if (TestNum == 0 || TestNum == 2)
            {
                var st2 = new List<MTSymbol>();
                for (var i = 0; i < 100000; i++)
                {
                    st2.Add(new MTSymbol(i.ToString()));
                    st2.Add(new MTSymbol(i.ToString()));
                }

                var start2 = DateTime.UtcNow;
                // After a removal, i-- brings the scan back so the item that moved into position i
                // is compared with its new neighbour; each RemoveAt also shifts every later
                // element.
                for (var i = 0; i < st2.Count - 1; i++)
                {
                    if (st2[i].Symbol == st2[i + 1].Symbol)
                    {
                        st2.RemoveAt(i);
                        i--;
                    }
                }

                var end2 = DateTime.UtcNow;
                Debug.WriteLine(string.Format("Test 2 = {0}, {1}, {2}", st2.Count, end2 - start2,
                    end2.Ticks - start2.Ticks));
            }
        }
    }
}
