/*
 * Keeps the latest auction imbalance for each symbol and exchange in a shared static dictionary,
 * and raises the Changed event for each update and removal. Producers call AddOrUpdate, either
 * with feed data or from a test thread that StartFlooding runs with random records. Readers use
 * GetSymbolRec, GetAllSymbolRecs, GetAll and GetAllValues. Nothing is stored until Init sets
 * Operational. IsInactive limits data to a window around the open and close milestones of the
 * "USMKT" time frame, and most entry points call ClearIfInactive, which empties the store outside
 * that window. Each ImbalancesRecord is locked while its records are changed or copied, and
 * flooding switches the window off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRONOR.Shared
{
    public static class Imbalances
    {
        /// <summary>
        /// One-letter listing codes stored in SymbolExchangeForImbalances; "x" marks a symbol whose
        /// listing exchange was not recognised.
        /// </summary>
        public const string EXCHANGE_LETTER_Unknown = "x";
        public const string EXCHANGE_LETTER_NSDQ = "T";
        public const string EXCHANGE_LETTER_ARCA = "P";
        public const string EXCHANGE_LETTER_NYSE = "N";
        public const string EXCHANGE_LETTER_AMEX = "A";

        /// <summary>
        /// Four-letter codes used as keys in ImbalancesRecord.Recs and compared with rec.Exchange
        /// to decide IsPrimaryExchange.
        /// </summary>
        public const string EXCHANGE_CODE_NSDQ = "NSDQ";
        public const string EXCHANGE_CODE_ARCA = "ARCA";
        public const string EXCHANGE_CODE_NYSE = "NYSE";
        public const string EXCHANGE_CODE_AMEX = "AMEX";
        public const string EXCHANGE_CODE_UNKN = "UNKN";

        /// <summary>
        /// Any other letter, including "x" and null, maps to "UNKN", so a record is marked primary
        /// for such a symbol only if its Exchange is literally "UNKN".
        /// </summary>
        public static string LetterToExchange(string let)
        {
            switch (let)
            {
                case EXCHANGE_LETTER_NSDQ:
                    return EXCHANGE_CODE_NSDQ;
                case EXCHANGE_LETTER_ARCA:
                    return EXCHANGE_CODE_ARCA;
                case EXCHANGE_LETTER_NYSE:
                    return EXCHANGE_CODE_NYSE;
                case EXCHANGE_LETTER_AMEX:
                    return EXCHANGE_CODE_AMEX;
                default:
                    return EXCHANGE_CODE_UNKN;
            }
        }

        /// <summary>
        /// Unlike LetterToExchange, an unrecognised code, including "UNKN", falls back to the
        /// Nasdaq letter, so "x" becomes "UNKN" and then "T" rather than returning to "x".
        /// </summary>
        public static string ExchangeToLetter(string exch)
        {
            switch (exch)
            {
                case EXCHANGE_CODE_NSDQ:
                    return EXCHANGE_LETTER_NSDQ;
                case EXCHANGE_CODE_ARCA:
                    return EXCHANGE_LETTER_ARCA;
                case EXCHANGE_CODE_NYSE:
                    return EXCHANGE_LETTER_NYSE;
                case EXCHANGE_CODE_AMEX:
                    return EXCHANGE_LETTER_AMEX;
                default:
                    return EXCHANGE_LETTER_NSDQ;
            }
        }

        /// <summary>
        /// Session names returned by ActiveSession, chosen by the kind of the current window.
        /// </summary>
        public const string IMBALANCE_SESSION_CLOSING = "Closing";
        public const string IMBALANCE_SESSION_OPENING = "Opening";

        /// <summary>
        /// imbalances
        /// </summary>
        public static PRIRONOR.Threaded.TDictionary<string, ImbalancesRecord> imbalances
            = new PRIRONOR.Threaded.TDictionary<string, ImbalancesRecord>();

        /// <summary>
        /// Gate set by Init. While it is false, AddOrUpdate discards input and GetSymbolRec and
        /// GetAllSymbolRecs return empty results.
        /// </summary>
        public static bool Operational = false;

        /// <summary>
        /// FloodNumSymbols is read once when flooding starts; FloodPerSecond is read on every pass
        /// of the flood loop, so changing it takes effect on the next record.
        /// </summary>
        public static int FloodNumSymbols = 4000;
        public static int FloodPerSecond = 12000;

        /// <summary>
        /// Flood is the test thread. Flooding keeps its loop running, and WasFlooding stays set
        /// after it stops, which keeps the time window and automatic clearing off.
        /// </summary>
        static System.Threading.Thread Flood = null;
        public static bool Flooding = false;
        public static bool WasFlooding = false;
        static List<string> FloodSymbols = new List<string>();

        /// <summary>
        /// Maps each symbol to a one-letter listing code. LoadSymbolExchanges fills it once, and
        /// AddOrUpdate reads it outside flood mode to pick the primary exchange.
        /// </summary>
        public static Dictionary<string, string> SymbolExchangeForImbalances = new Dictionary<string, string>();

        /// <summary>
        /// Bounds of the current or next imbalance window, computed by IsInactive; the start is
        /// inclusive and the end exclusive.
        /// </summary>
        static DateTime ACTIVE_START = DateTime.MinValue;
        static DateTime ACTIVE_END = DateTime.MinValue;

        /// <summary>
        /// Serialises recomputation of the window and milestone fields inside IsInactive.
        /// </summary>
        static object _imbalancesTimeLock = new object();
        
        /// <summary>
        /// The open window runs from 91 minutes before the open milestone to 5 minutes after it.
        /// The start offset also sets how far back the first search in IsInactive begins.
        /// </summary>
        static double ACTIVE_OPEN_START_OFFSET = 91.0;
        static double ACTIVE_OPEN_END_OFFSET = 5.0;

        /// <summary>
        /// Nasdaq close imbalance file starts at 15:59:09.651 and ends at 16:04:52.500
        /// This is intentional by nasdaq, deferring the release of imbalances a few seconds after the bell, 
        /// to give a bit of skew for anyone on the edge of seconds.
        /// Location of the nasdaq close server to the market center (and latency hops) 
        /// can also affect the start and end of the file’s containing records.
        /// </summary>
        static double ACTIVE_CLOSE_START_OFFSET = 60.0;

        /// <summary>
        /// With a close milestone at 16:00, the close window runs from 15:00 to 16:05.
        /// </summary>
        static double ACTIVE_CLOSE_END_OFFSET = 5.0;

        /// <summary>
        /// Initialize anything needed.
        /// </summary>
        public static void Init()
        {
            Operational = true;
        }

        public static void KillFlooding()
        {
            // Clearing Flooding ends FloodIt after its current record; the half-second sleep gives
            // the thread time to see the flag, but the thread is not joined.
            if (Flood != null)
            {
                Flooding = false;
                WasFlooding = true;
                System.Threading.Thread.Sleep(500);
            }
        }

        public static void StartFlooding()
        {
            // Stops any running flood and empties the store, notifying subscribers, before new
            // random records arrive.
            KillFlooding();
            Clear();
            List<string> lus = new List<string>();

            // Set before the thread starts so that IsInactive reports active and ClearIfInactive
            // does not wipe records while flooding begins.
            WasFlooding = true;
            // take from real symbols
            lock (LookupSymbols.LookupList)
            {
                // The lookup list is locked while stock symbols are copied. The count check runs
                // after Add, so the list stops at FloodNumSymbols + 1 symbols, which is 4001 by
                // default.
                foreach (LookupSymbols.SymbolItem item in LookupSymbols.LookupList[1])
                {
                    if (MTSymbolContract.GetSymbolType(item.Symbol) == SymbolType.Stock)
                    {
                        lus.Add(item.Symbol);
                        if (lus.Count > FloodNumSymbols)
                            break;
                    }
                }
            }

            // The list is replaced rather than filled in place, so FloodIt only sees a finished
            // list.
            FloodSymbols = lus;
            
            Flood = new System.Threading.Thread(FloodIt);
            Flood.Start();

        }

        /// <summary>
        /// Body of the flood thread. It runs until Flooding is cleared. If no stock symbols were
        /// collected, it returns at once without producing any records.
        /// </summary>
        private static void FloodIt()
        {
            if (FloodSymbols.Count == 0)
                return;
            Flooding = true;
            // The seed is the tick count divided by 600,000,000, so floods started within the same
            // such interval produce the same random sequence.
            System.Random rnd = new Random(Convert.ToInt32(DateTime.Now.Ticks / 600000000));
            // ARCA is not among the random exchanges.
            List<string> Exchanges = new List<string> { EXCHANGE_CODE_AMEX, EXCHANGE_CODE_NSDQ, EXCHANGE_CODE_NYSE };

            while (Flooding)
            {
                // Time budget per record: 10,000,000 / 12,000 = 833 with integer division.
                // FloodPerSecond must be positive, or this division throws and ends the thread.
                long ticksPerTick = 10000000 / FloodPerSecond;

                System.Diagnostics.Stopwatch MS_t = new System.Diagnostics.Stopwatch();
                MS_t.Start();

                // Each pass picks a symbol and an exchange at random, so a symbol can gather
                // records for several exchanges. Side is always B or S, so no flood record counts
                // as empty.
                int fsIndex = rnd.Next(FloodSymbols.Count);
                string sym = FloodSymbols[fsIndex];
                string exch = Exchanges[rnd.Next(Exchanges.Count)];
                ImbalanceRecordOneExchange imb = new ImbalanceRecordOneExchange
                {
                    Exchange = exch,
                    IsPrimaryExchange = exch == EXCHANGE_CODE_NSDQ,
                    Symbol = sym,
                    Timestamp = MTUtil.UtcNowSynced,
                    AuctionType = "closing",
                    IsClosingAuction = true,
                    ClosingClearingPrice = rnd.Next(1000) / 100.0f,
                    ContBookClearingPrice = rnd.Next(1000) / 100.0f,
                    IndicationPrice = rnd.Next(1000) / 100.0f,
                    MatchVolume = rnd.Next(10000),
                    Side = rnd.Next(2) == 1 ? "S" : "B",
                    FilingPrice = rnd.Next(1000) / 100.0f,
                    TotalImbalance = rnd.Next(10000)
                };

                // In flood mode AddOrUpdate treats the exchange passed here as primary, so every
                // flood record is marked primary.
                AddOrUpdate(sym, exch, imb, true);

                // Waits out the rest of the budget, yielding with Sleep(0) when fewer than 10,000
                // ticks remain and sleeping 1 ms otherwise.
                while (MS_t.ElapsedTicks < ticksPerTick)
                {
                    long remain = ticksPerTick - MS_t.ElapsedTicks;
                    if (remain < 10000)
                        System.Threading.Thread.Sleep(0);
                    else
                        System.Threading.Thread.Sleep(1);
                }
                MS_t.Stop();
            }

        }


        /// <summary>
        /// rec is a struct copy, so setting Symbol here and IsPrimaryExchange below changes only
        /// this copy, which is then both stored and sent to subscribers.
        /// </summary>
        public static void AddOrUpdate(string _sym, string exch, ImbalanceRecordOneExchange rec, bool DoNotify)
        {
            rec.Symbol = _sym;
            if (!Operational)
                return;

            // Outside the window the update is dropped, after the store has been emptied if
            // anything was in it.
            if (ClearIfInactive())
                return;

            string primaryExch;
            // Prod - get symbol exchange dictionary
            if (!Flooding && !WasFlooding)
            {
                // Production path: the stored letter is turned into a code, and a symbol missing
                // from the map gets "UNKN".
                if (SymbolExchangeForImbalances.TryGetValue(_sym, out primaryExch))
                    primaryExch = LetterToExchange(primaryExch);
                else
                    primaryExch = LetterToExchange(Imbalances.EXCHANGE_LETTER_Unknown);
            }
            else
                primaryExch = exch;   // when testing

            // This compares the caller's rec.Exchange, before AddExchangeRec overwrites the stored
            // copy's Exchange with exch. The notified rec keeps the caller's Exchange value.
            rec.IsPrimaryExchange = rec.Exchange == primaryExch;

            // special case - empty update.  Still has to be notified in case
            // someone is waiting to remove the record from their own table
            ImbalancesRecord onerec = null;
            // An update without a B or S side is a removal. It only affects a symbol already
            // stored, where it drops that exchange's record and notifies. For an unknown symbol
            // nothing is stored and no one is notified.
            if (rec.IsEmpty)
            {
                if (imbalances.TryGetValue(_sym, out onerec))
                {
                    // Holding the per-symbol lock keeps readers such as GetSymbolRec from seeing
                    // Recs and MainExch half updated.
                    lock (onerec)
                    {
                        onerec.AddExchangeRec(exch, rec);
                        onerec.MainExch = primaryExch;
                    }
                    if (DoNotify)
                        Notify(_sym, rec);
                }
            }
            else
            {
                // A new ImbalancesRecord is supplied for a symbol with no entry yet. Either way,
                // the instance is then updated under its own lock.
                onerec = imbalances.GetValueAddIfNotExist(_sym, () =>
                {
                    // add the record if it doesn't already exist
                    onerec = new ImbalancesRecord();
                    return onerec;
                });

                lock (onerec)
                {
                    onerec.AddExchangeRec(exch, rec);
                    onerec.MainExch = primaryExch;
                }
                // Subscribers are called after the per-symbol lock is released.
                if (DoNotify)
                    Notify(_sym, rec);
            }

        }
        /// <summary>
        /// Builds the symbol-to-letter map from LookupSymbols.LookupList[1]. Known exchange codes
        /// map directly, and other names containing "NYSE" or "NEW Y" in upper case count as NYSE.
        /// Anything else gets "x".
        /// </summary>
        public static string LoadSymbolExchanges()
        {
            string asymbol = null;
            // Runs only while the map is empty, so a second call returns null without reloading.
            if (SymbolExchangeForImbalances.Count == 0)
            {
                List<LookupSymbols.SymbolItem> something = LookupSymbols.LookupList[1];
                foreach (LookupSymbols.SymbolItem item in something)
                {
                    try
                    {
                        switch (item.Exchange)
                        {
                            case EXCHANGE_CODE_NSDQ:
                            // "NASDAQ" is accepted as an alias for the NSDQ code.
                            case "NASDAQ":
                                SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_NSDQ); break;
                            case EXCHANGE_CODE_ARCA:
                                SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_ARCA); break;
                            case EXCHANGE_CODE_NYSE:
                                SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_NYSE); break;
                            case EXCHANGE_CODE_AMEX:
                                SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_AMEX); break;
                            default:
                                if (item.Exchange.ToUpper().Contains(EXCHANGE_CODE_NYSE) || item.Exchange.ToUpper().Contains("NEW Y"))
                                    SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_NYSE);
                                else
                                    SymbolExchangeForImbalances.Add(item.Symbol, EXCHANGE_LETTER_Unknown);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Dictionary.Add throws on a repeated symbol. That is logged, the first
                        // letter stored for the symbol is kept, and the loop continues. Any other
                        // exception in the body, such as from a null Exchange reaching ToUpper, is
                        // logged the same way.
                        PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error,
                            PRIRONOR.Util.MTErrorObj.Severities.High,
                            PRIRONOR.Util.MTErrorObj.Actions.Log, "DUPLICATE symbol in LoadSymbolExchanges " + item.Symbol, null, ex, "LoadSymbolExchanges");
                        asymbol = item.Symbol;
                    }
                }
            }
            // Returns the symbol of the last item that threw, or null if none did or the map was
            // already loaded.
            return asymbol;

        }

        /// <summary>
        /// Finds the record for one symbol: the requested exchange first, then MainRec, then, when
        /// ReturnOtherExchange is set, any non-empty exchange record.
        /// </summary>
        public static ImbalanceRecordOneExchange GetSymbolRec(string _symbol, string Exch = null, bool ReturnOtherExchange = false)
        {
            // A default struct has null Symbol and Side, so IsEmpty is true and IsValid false;
            // every early return hands this back.
            ImbalanceRecordOneExchange work = new ImbalanceRecordOneExchange();

            if (!Operational)
                return work;
            if (_symbol == null)
                return work;  // it has to be valid even when inactive and empty like this
            // During or after flooding the window check is skipped; ClearIfInactive would return
            // false then anyway.
            if (!WasFlooding)
            {
                if (ClearIfInactive())
                    return work;  // it has to be valid even when inactive and empty like this
            }

            ImbalancesRecord one = null;
            if (imbalances.TryGetValue(_symbol, out one))
            {
                // Count is checked again under the lock because another thread may have removed
                // the last record in between.
                if (one.Count > 0)
                {
                    lock (one)
                    {
                        if (one.Count > 0)
                        {
                            // A null or empty Exch gives an empty record here. Example: NSDQ is
                            // the primary record and NYSE also exists, with Exch "ARCA" and
                            // ReturnOtherExchange false. No ARCA record exists, MainRec is the
                            // NSDQ record and is primary, so NSDQ is returned. Had the primary
                            // record been missing, MainRec would be a non-primary record and the
                            // empty result would stay.
                            work = one.GetExchangeRecord(Exch);
                            
                            // if no exchange is specified, the caller is calling for primary exchange
                            // or the returned exchange did not contain a record for primary exchange,
                            // add primary exchange record to guarantee that we find a value
                            
                            if (Exch == null || work.IsEmpty)
                                if (ReturnOtherExchange || one.MainRec.IsPrimaryExchange)   // if Allow any exchange, default to main if IsEmpty and price = 0.0
                                    work = one.MainRec;                                     // or it returns actual IsEmpty with data of repeated timestamp, price=0.0
                            
                            // if we still don't have a legit record, return any non-zero value across remaining exchanges
                            // otherwise will return either the primary exch, IsEmpty with data, or empty with IsEmpty
                            if (work.IsEmpty & ReturnOtherExchange)
                                work = one.GetNonEmptyRec();
                        }
                    }
                }
            }
            // The result is a struct copy, so changes by the caller do not reach the store.
            return work;
        }
        /// <summary>
        /// Returns the shared ImbalancesRecord itself, without the Operational or window checks and
        /// without locking. Returns null for an unknown symbol or one with no records.
        /// </summary>
        public static ImbalancesRecord GetSymbolImbalanceRec(string _symbol)
        {
            ImbalancesRecord one = null;
            if (imbalances.TryGetValue(_symbol, out one))
                if (one.Count > 0)
                    return one;
            return null;
        }

        /// <summary>
        /// Returns null when not Operational, for a null symbol, outside the window, or when the
        /// symbol has no records; otherwise returns every exchange record for the symbol.
        /// </summary>
        public static List<ImbalanceRecordOneExchange> GetAllSymbolRecs(string _symbol)
        {
            List<ImbalanceRecordOneExchange> list = null;

            if (!Operational)
                return list;
            if (_symbol == null)
                return list;    // it has to be null when inactive
            if (ClearIfInactive())
                return list;

            ImbalancesRecord one = null;

            if (imbalances.TryGetValue(_symbol, out one))
            {
                lock (one)
                {
                    // AllRecs builds a new list of struct copies, so the caller can use it after
                    // the lock is released.
                    if (one.Count > 0)
                        list = one.AllRecs;
                }
            }
            return list;
        }

        /// <summary>
        /// For purposes of this function, it is not important to do synchronized read
        /// because by the time we read more than 1, whatever we are getting is not in preview anymore.
        /// </summary>
        /// <returns></returns>
        public static List<ImbalanceRecordOneExchange> GetAll()
        {
            // Outside the window the store is emptied and an empty list, not null, is returned.
            if (ClearIfInactive())
                return new List<ImbalanceRecordOneExchange>();

            List<ImbalanceRecordOneExchange> list = new List<ImbalanceRecordOneExchange>();

            // ValueList is taken once, so symbols added during the loop are left out. Each record
            // is locked only while its values are copied.
            List<ImbalancesRecord> ones = imbalances.ValueList;
            foreach (ImbalancesRecord one in ones)
            {
                lock (one)
                {
                    if (one.Count > 0)
                    {
                        List<ImbalanceRecordOneExchange> ones2 = one.AllRecs;
                        if (ones2 != null)
                            list.AddRange(ones2);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns one pair per symbol, holding the symbol and valueHandler's result for its
        /// primary record. It skips the Operational and window checks.
        /// </summary>
        public static List<KeyValuePair<string, T>> GetAllValues<T>(Func<ImbalanceRecordOneExchange, T> valueHandler)
        {

            List<KeyValuePair<string, T>> list = new List<KeyValuePair<string, T>>();

            List<ImbalancesRecord> ones = imbalances.ValueList;
            foreach (ImbalancesRecord one in ones)
            {
                lock (one)
                {
                    if (one.Count > 0)
                    {
                        // grab just the primary
                        foreach (ImbalanceRecordOneExchange rec in one.AllRecs)
                        {
                            // Only the first primary record is used, so a symbol with no primary
                            // record is left out. valueHandler runs while the symbol's lock is
                            // held.
                            if (rec.IsPrimaryExchange)
                            {
                                list.Add(new KeyValuePair<string, T>(rec.Symbol, valueHandler(rec)));
                                break;
                            }
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns true when the caller should treat the store as empty, after clearing it. In
        /// flood mode it never clears.
        /// </summary>
        public static bool ClearIfInactive()
        {
            if (IsInactive && !Flooding && !WasFlooding)
            {
                Clear();
                return true;
            }
            return false;
        }

        public static void Clear()
        {
            // Keys are copied before clearing so each removed symbol can be notified.
            List<string> before = imbalances.KeyList;
            imbalances.Clear();

            // notify those who had records don't anymore that they were wiped
            foreach (string sym in before)
            {
                // The notification carries only Symbol; Side is null, so IsEmpty tells handlers to
                // drop that symbol.
                Notify(sym, new ImbalanceRecordOneExchange { Symbol = sym });
            }
            // A last notification with a null symbol is sent only when something was removed, so
            // repeated calls on an empty store send nothing.
            if (before.Count > 0)
            {
                ImbalanceRecordOneExchange empty = new ImbalanceRecordOneExchange()
                {
                    Symbol = null
                };
                Notify(null, empty);
            }
        }
        /// <summary>
        /// The window is recomputed once the synced clock passes _nextMilestoneTime. _nextMilestone
        /// holds the kind of the window, and None means no window has been computed yet.
        /// </summary>
        private static DateTime _nextMilestoneTime = DateTime.MinValue;
        private static TimeFrameMilestone _nextMilestone = TimeFrameMilestone.None;

        /// <summary>
        /// Forces IsInactive to recompute on its next call, starting again from the 91-minute
        /// look-back.
        /// </summary>
        public static void ResetInactive()
        {
            _nextMilestoneTime = DateTime.MinValue;
            _nextMilestone = TimeFrameMilestone.None;
        }
        /// <summary>
        /// This for purposes of excluding unnecessary calculations.
        /// </summary>
        public static bool IsInactive
        {
            get
            {
                if (Flooding || WasFlooding)    // also check WasFlooding because emptying happens in main thread, not in flooding thread
                    return false;

                DateTime testTime = MTUtil.UtcNowSynced;

                // Checked once without the lock and again inside it, so only one thread recomputes
                // after the deadline passes.
                if (testTime > _nextMilestoneTime)  // for 1st run _nextMilestoneTime is MinValue which guarantees that milestone() will be called
                {
                    lock (_imbalancesTimeLock)
                    {
                        if (testTime > _nextMilestoneTime)
                        {
                            // On the first run the search starts 91 minutes back, so a window that
                            // already began is still found. With now 3 minutes after the open, the
                            // base lies 88 minutes before the open. The open window (open − 91 min
                            // to open + 5 min) is then chosen, and now falls inside it.
                            DateTime milestoneSearchBase = _nextMilestone == TimeFrameMilestone.None
                                ? testTime.AddMinutes(-ACTIVE_OPEN_START_OFFSET)
                                : testTime;

                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            if (PRIRONOR.Util.MTLogging.Level(10))
                            {
                                sb.AppendLine();
                                sb.AppendFormat("***** STARTING IMBALANCE DATE COMPUTATION: ");
                                sb.AppendFormat($"now={testTime}, testTime={milestoneSearchBase}, _nextMilestone={_nextMilestone}, _nextMilestoneTime={_nextMilestoneTime}, ACTIVE_START={ACTIVE_START}, ACTIVE_END={ACTIVE_END}");
                                sb.AppendLine();
                            }

                            TimeFrame tf = MTUtil.GetTimeFrame("USMKT");
                            do
                            {
                                // Each pass takes a milestone from the search base and sets the
                                // window around it. The loop moves the base to one minute past the
                                // window end until it finds a window that does not end before now.
                                _nextMilestoneTime = tf.GetMilestone(milestoneSearchBase, out _nextMilestone, 0, TimeFrameMilestone.MarketClose | TimeFrameMilestone.MarketOpen, 0);
                                switch (_nextMilestone)
                                {
                                    case TimeFrameMilestone.MarketOpen:
                                        ACTIVE_START = _nextMilestoneTime.AddMinutes(-ACTIVE_OPEN_START_OFFSET);
                                        ACTIVE_END = _nextMilestoneTime.AddMinutes(ACTIVE_OPEN_END_OFFSET);
                                        break;
                                    case TimeFrameMilestone.MarketClose:
                                        ACTIVE_START = _nextMilestoneTime.AddMinutes(-ACTIVE_CLOSE_START_OFFSET);
                                        ACTIVE_END = _nextMilestoneTime.AddMinutes(ACTIVE_CLOSE_END_OFFSET);
                                        break;
                                }

                                // FOR TESTING - DEBUG_ActivateImbanances=true && now < ACTIVE_START
                                if (ScriptPrompt.DEBUG_ActivateImbanances && testTime < ACTIVE_START)
                                {
                                    ACTIVE_START = testTime;
                                    _nextMilestone = TimeFrameMilestone.MarketOpen;
                                }

                                _nextMilestoneTime = ACTIVE_END.AddMinutes(1);
                                // The next recomputation happens one minute after the window ends.
                                // Between ACTIVE_END and that moment the return below already
                                // reports inactive.
                                milestoneSearchBase = _nextMilestoneTime = ACTIVE_END.AddMinutes(1);

                            } while (testTime > ACTIVE_END);

                            if (PRIRONOR.Util.MTLogging.Level(10))
                            {
                                sb.AppendFormat($"***** FINISHED IMBALANCE DATE COMPUTATION: ");
                                sb.AppendFormat($"now={testTime}, testTime={milestoneSearchBase}, _nextMilestone={_nextMilestone}, _nextMilestoneTime={_nextMilestoneTime}, ACTIVE_START={ACTIVE_START}, ACTIVE_END={ACTIVE_END}");
                                sb.AppendLine();
                                System.Diagnostics.Trace.WriteLine(sb.ToString());
                            }
                        }
                    }
                }
                // Inactive before the start or at and after the end.
                bool ret = testTime < ACTIVE_START || testTime >= ACTIVE_END;

                return ret;
            }
        }

        public static bool Active
        {
            get
            {
                // True only while IsInactive is false and the window kind is open or close.
                return !string.IsNullOrWhiteSpace(ActiveSession);
            }
        }

        public static string ActiveSession
        {
            get
            {
                string ret = null;

                // Reading this calls IsInactive, which may recompute the window.
                if (!IsInactive)
                {
                    switch (_nextMilestone)
                    {
                        case TimeFrameMilestone.MarketClose:
                            ret = IMBALANCE_SESSION_CLOSING; break;
                        case TimeFrameMilestone.MarketOpen:
                            ret = IMBALANCE_SESSION_OPENING; break;
                    }
                }
                return ret;
            }
        }

        #region activate and notify

        /// <summary>
        /// Handlers receive a null source; the event args carry the symbol and a copy of the
        /// record.
        /// </summary>
        public delegate void ImbalanceChanged(object source, ImbalanceReserveEventArgs e);
        private static ImbalanceChanged _changed;    // stocks changed
        private static object ChangedLock = new object();

        /// <summary>
        /// Subscription changes take ChangedLock, the same lock Notify holds while handlers run.
        /// </summary>
        public static event ImbalanceChanged Changed
        {
            add
            {
                lock (ChangedLock)
                {
                    _changed += value;
                }
            }
            remove
            {
                lock (ChangedLock)
                {
                    _changed -= value;
                }
            }
        }

        public static void Notify(string _symbol, ImbalanceRecordOneExchange _record)
        {
            // The handler list is read before the lock is taken. All handlers run on the calling
            // thread under ChangedLock, so they are serialised with each other and with
            // subscription changes.
            ImbalanceChanged savehandler = _changed;
            lock (ChangedLock)
            {
                try
                {
                    if (savehandler != null)
                    {
                        savehandler.Invoke(null, new ImbalanceReserveEventArgs(_symbol, _record));
                    }
                }
                catch (Exception ex)
                {
                    // An exception from one handler is logged, and the handlers after it in the
                    // invocation list are skipped for this notification.
                    PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error,
                        PRIRONOR.Util.MTErrorObj.Severities.High,
                        PRIRONOR.Util.MTErrorObj.Actions.Log, "uncaught exception in Imbalance Notify: " + ex.Message, null, ex, "ImbalanceReserve");
                }
            }
        }
        #endregion
    }
}
