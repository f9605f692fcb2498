/*
 * Holds one symbol's quote state and derived quote metrics, and manages its intraday ticks and
 * daily history in the paged store SData. Ticks are added through AddTick or AddTickArray into
 * pages listed in PageMap. Backfill merges and consolidations build a fresh chain of temp pages
 * with AddTempTick and swap it in through CopyTempToCurrent under SymbolLock's write lock. Daily
 * quotes and events are loaded into HistQuotes and HistEvents under a load count and saved to at
 * most five quote pages and one event page. Notify and HistNotify announce changes. An instance
 * built from a symbol alone has no store, and most storage methods then return early.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{
    [Serializable]
	public class SymbolData : SymbolPersistentData, ISymbolData, IMTExposedSymbolData, ICostMult, IMTData, IDisposable
    {
        
        /// <summary>
        /// Set only by a full CopyTo, which copies it from the source instance; no other code in
        /// this class reads or writes it.
        /// </summary>
        public DateTime TradeTimeStamp;
        /// <summary>
        /// Set once per instance by every constructor from the shared counter, so values start at 1
        /// and no two instances created in the same process get the same id.
        /// </summary>
        public readonly long InstanceID;
        /// <summary>
        /// The last id handed out, shared by all instances; it changes only through
        /// Interlocked.Increment, so constructors running on different threads still get distinct
        /// ids.
        /// </summary>
        private static long _nextInstanceID = 0L;
        private const bool FullDebug = false;
        /// <summary>
        /// When true, DoBackfillMerge checks the temp tick chain at three points and abandons the
        /// merge on a failed check, discarding the temp pages and keeping the current data.
        /// ValidateTempTicks itself checks only when logging level 10 is on, and otherwise reports
        /// success.
        /// </summary>
        public static bool ValidateMergeData = false;
        /// <summary>
        /// Default age, in minutes, after which NeedToUpdateVolume24 reports Volume24 as stale; 15
        /// means a value set at 10:00 UTC counts as stale after 10:15 UTC.
        /// </summary>
        public const long VOLUME24_SUGGESTED_REFRESH = 15;
        /// <summary>
        /// Chooses the hours that GetOldestDataGap searches: true uses extended hours
        /// (ChartExtendedHoursDisplay.Show), false only the regular session (None).
        /// </summary>
        public static bool CHECK_PremarketGap = false;
        public object Tag;
        public string Summary;
        /// <summary>
        /// Used in two unrelated ways: DoBackfillMerge pads its count of daily rollover windows by
        /// 50 * numDays / MaxStoredDays + 4, and ClearFilterFlags clears at most this many pages
        /// while it holds the read lock once.
        /// </summary>
        private const int AllowForWeekendsAndHolidays = 50;

        /// <summary>
        /// Builds an instance with no store: PageMap is null, so IsInCache is true, and _MMF is
        /// null, so the tick, history and save methods return early or do nothing. Ticks is null,
        /// so the tick indexer is not available on such an instance; CopyWithNoMMF uses this
        /// constructor.
        /// </summary>
        public SymbolData(string sym):base(sym)
        {
            // Interlocked keeps ids unique when instances are created on several threads at once.
            InstanceID = Interlocked.Increment(ref _nextInstanceID);
            Ticks = null;
            _MMF = null;
            _MMFPageNum = 0;
            _ItemIndex = 0;
            PageMap = null;
            HistPageMap = null;
        }

        /// <summary>
        /// Binds the record to its slot in the store: PageNum is the store page holding the record,
        /// and ItemIndex becomes SymbolID. PageMap holds up to 20,000 tick page numbers and
        /// HistPageMap 5, the limits AddTick, CopyTempToCurrent, SaveHistQuotes and LoadHistQuotes
        /// work with.
        /// </summary>
        internal SymbolData(SData MMF, int PageNum, int ItemIndex, string sym) : base(sym)
        {
            InstanceID = Interlocked.Increment(ref _nextInstanceID);
            Ticks = new TickIndexer(this);
            _MMF = MMF;
            _MMFPageNum = PageNum;
            _ItemIndex = ItemIndex;
            PageMap = new int[20000];
            HistPageMap = new int[5];
        }
        /// <summary>
        /// Narrows the page number to int and forwards to the int overload.
        /// </summary>
        internal SymbolData(SData MMF, long PageNum, int ItemIndex, string sym) : this(MMF, (int)PageNum, ItemIndex, sym) { }

        /// <summary>
        /// For a symbol record about to be read from its page: the symbol itself comes from
        /// FromStream.
        /// </summary>
        internal SymbolData(SData MMF, long PageNum, int ItemIndex) : base()
        {
            // Same setup as the symbol-taking store constructor, but base() leaves the symbol
            // unset, so FromStream must run before the symbol is used.
            InstanceID = Interlocked.Increment(ref _nextInstanceID);
            Ticks = new TickIndexer(this);
            _MMF = MMF;
            _MMFPageNum = (int)PageNum;
            _ItemIndex = ItemIndex;
            PageMap = new int[20000];
            HistPageMap = new int[5];
        }

        /// <summary>
        /// Only the Symbol text of the MTSymbol is kept; the rest of the contract is parsed again
        /// lazily by MTContract.
        /// </summary>
        internal SymbolData(SData MMF, int PageNum, int ItemIndex, MTSymbol symbol) :
            this( MMF, PageNum, ItemIndex,symbol.Symbol)
        { }

        internal SymbolData(SData MMF, long PageNum, int ItemIndex, MTSymbol symbol) :
            this(MMF, (int)PageNum, ItemIndex, symbol.Symbol)
        { }

        /// <summary>
        /// Rebinds this instance to a new store slot and gives it fresh zeroed page maps and a new
        /// TickIndexer. No pages are emptied here, and TickPages, NumTicks and the history counts
        /// keep their values; FromStream is the shown path that refills the new maps, and it needs
        /// them allocated with these lengths.
        /// </summary>
        internal void Update(SData MMF, int PageNum, int ItemIndex)
        {
            Ticks = new TickIndexer(this);
            _MMF = MMF;
            _MMFPageNum = PageNum;
            _ItemIndex = ItemIndex;
            PageMap = new int[20000];
            HistPageMap = new int[5];
        }

        /// <summary>
        /// Returns a store-less instance holding a full copy of this one. Because the copy has no
        /// store, its tick and history methods do nothing, so it suits passing quote values around
        /// without touching stored data.
        /// </summary>
        public SymbolData CopyWithNoMMF()
        {
            SymbolData sd = new SymbolData(Symbol);
            CopyTo(sd, CopyType.Full);
            return sd;
        }

        /// <summary>
        /// copies the values of this SymbolData to the SymbolData passed in
        /// </summary>
        /// <param name="ToData"></param>
        /// <param name="copyType"></param>
        /// <param name="IsFullQuote">pass in false if this is NOT a full quote; it won't zero out any items marked as retain on zero</param>
        public void CopyTo(SymbolData ToData, CopyType copyType = CopyType.Full, bool IsFullQuote = true)
		{

            // A full copy takes the whole quote record at once; any other CopyType copies field by
            // field below, so that missing values in a sparse update do not wipe out known ones.
            if (copyType == CopyType.Full)
            {
                // When this source is itself store-less, the target keeps its own backfill dates,
                // filter hash, average volume, market cap and share count: they are saved before
                // the wholesale _data assignment and written back after it, so that assignment
                // does not replace them.
                if (IsInCache)
                {
                    var saveLastBF = ToData.LastBackfillDataDate;
                    var saveFirstBF = ToData.FirstBackfillDataDate;
                    var saveLastHistBF = ToData.LastHistBackfillDataDate;
                    var saveFilterCriteria = ToData.FilterCriteriaHash;
                    var saveAvgVol = ToData.AvgVol;
                    var saveMCap = ToData.MarketCap;
                    var saveNumShares = ToData.SharesOutstanding;

                    ToData._data = this._data; // useable if not MMF..

                    ToData.LastBackfillDataDate = saveLastBF;
                    ToData.FirstBackfillDataDate = saveFirstBF;
                    ToData.LastHistBackfillDataDate = saveLastHistBF;
                    ToData.FilterCriteriaHash = saveFilterCriteria;
                    ToData.AvgVol = saveAvgVol;
                    ToData.MarketCap = saveMCap;
                    ToData.SharesOutstanding = saveNumShares;
                }
                else
                {
                    ToData._data = this._data; // useable if not MMF..
                }
                // Values held outside _data are copied one by one, because assigning _data does
                // not carry them over.
                ToData.AdjustDividend = AdjustDividend;
                ToData.CompanyName = this.CompanyName;
                ToData.Exchange = this.Exchange;

                ToData.internalTimeFrameID = this.internalTimeFrameID;
                ToData.DefaultTimeFrameID = this.DefaultTimeFrameID;
                ToData.RTFlag = this.RTFlag;
                ToData.FSIFlag = this.FSIFlag;
                ToData.Summary = this.Summary;
                ToData.LULDHigh = this.LULDHigh;
                ToData.LULDLow = this.LULDLow;
                ToData.LULDReceived = this.LULDReceived;
                ToData.HaltedFlag = this.HaltedFlag;
                ToData.HaltedReason = this.HaltedReason;
                ToData.HaltedTimestamp = this.HaltedTimestamp;
                ToData.SSRI = this.SSRI;
                ToData.TradeTimeStamp = this.TradeTimeStamp;
                ToData.LastBidAskUpdated = LastBidAskUpdated;
            }
            else
            {
                // Non-full copies always take the realtime, halt and SSRI state, so a halt or its
                // end is passed on even in a minimal update.
                ToData.RTFlag = this.RTFlag;
                ToData.HaltedFlag = this.HaltedFlag;
                ToData.HaltedReason = this.HaltedReason;
                ToData.HaltedTimestamp = this.HaltedTimestamp;
                ToData.SSRI = this.SSRI;

                // Text identifiers are copied only when non-blank, so an update without a company
                // name, exchange or timeframe keeps the target's value.
                if (!string.IsNullOrWhiteSpace(this.CompanyName))
                    ToData.CompanyName = this.CompanyName;
                if (!string.IsNullOrWhiteSpace(this.Exchange))
                    ToData.Exchange = this.Exchange;

                if (!string.IsNullOrWhiteSpace(this.internalTimeFrameID))
                    ToData.internalTimeFrameID = this.internalTimeFrameID;
                if (!string.IsNullOrWhiteSpace(this.DefaultTimeFrameID))
                    ToData.DefaultTimeFrameID = this.DefaultTimeFrameID;
                // Flags are copied only when at least one is set, so an update with no flags
                // leaves the target's flags as they are.
                if (this._data.SymbolFlags != SymbolDataFlag.None)
                    ToData._data.SymbolFlags = this._data.SymbolFlags;

                // For a partial quote (IsFullQuote false) a zero means the field was not sent: the
                // source is filled from the target and the target keeps its value. Example: target
                // Bid 10.50 with size 300, incoming Bid 0 → this Bid becomes 10.50 with size 300
                // and the target is unchanged. For a full quote a zero overwrites. The same rule
                // is applied to the ask, last, high, low, volume, previous close and open below.
                if (!IsFullQuote && this._data.Bid == 0)
                {
                    this._data.Bid = ToData._data.Bid;
                    this._data.BidSize = ToData._data.BidSize;
                    this._data.BidExch = ToData._data.BidExch;
                }
                else
                {
                    ToData._data.Bid = this._data.Bid;
                    ToData._data.BidSize = this._data.BidSize;
                    ToData._data.BidExch = this._data.BidExch;
                }
                if (!IsFullQuote && this._data.Ask == 0)
                {
                    this._data.Ask = ToData._data.Ask;
                    this._data.AskSize = ToData._data.AskSize;
                    this._data.AskExch = ToData._data.AskExch;
                }
                else
                {
                    ToData._data.Ask = this._data.Ask;
                    ToData._data.AskSize = this._data.AskSize;
                    ToData._data.AskExch = this._data.AskExch;
                }
                if (!IsFullQuote && this._data.Last == 0)
                {
                    this._data.Last = ToData._data.Last;
                    this._data.LastVol = ToData._data.LastVol;
                }
                else
                {
                    ToData._data.Last = this._data.Last;
                    ToData._data.LastVol = this._data.LastVol;
                }
                if (!IsFullQuote && this._data.High == 0)
                    this._data.High = ToData._data.High;
                else
                    ToData._data.High = this._data.High;

                if (!IsFullQuote && this._data.Low == 0)
                    this._data.Low = ToData._data.Low;
                else
                    ToData._data.Low = this._data.Low;

                if (!IsFullQuote && this._data.VolumeDouble == 0)
                    this._data.VolumeDouble = ToData._data.VolumeDouble;
                else
                    ToData._data.VolumeDouble = this._data.VolumeDouble;

                // The quote timestamp is taken as is, even when price fields above were kept from
                // the target.
                ToData._data.TimeStampTicks = this._data.TimeStampTicks;
                if (!IsFullQuote && this._data.PrevClose == 0)
                    this._data.PrevClose = ToData._data.PrevClose;
                else
                    ToData._data.PrevClose = this._data.PrevClose;

                // PrevOpen is copied even when zero, unlike the other previous-session values.
                ToData.PrevOpen = this.PrevOpen;
                if (!IsFullQuote && this._data.Open == 0)
                    this._data.Open = ToData._data.Open;
                else
                    ToData._data.Open = this._data.Open;

                // Minimal copies stop after prices, sizes, volume and timestamp.
                if (copyType == CopyType.Minimal)
                    return;
                // From here on a value is mostly copied only when non-zero, so statistics missing
                // from this update do not clear values the target already has.
                ToData.LULDHigh = this.LULDHigh;
                ToData.LULDLow = this.LULDLow;
                if (this._data.ExDivDateTicks != 0)
                    ToData._data.ExDivDateTicks = this._data.ExDivDateTicks;
                if (this._data.NumTrades != 0)
                    ToData._data.NumTrades = this._data.NumTrades;

                if (this._data.AvgVol != 0)
                    ToData._data.AvgVol = this._data.AvgVol;
                if (this._data.Low52 != 0)
                    ToData._data.Low52 = this._data.Low52;
                if (this._data.High52 != 0)
                    ToData._data.High52 = this._data.High52;
                // A blank UPC character counts as not set and is not copied.
                if (this._data.UPC != ' ')
                    ToData._data.UPC = this._data.UPC;
                ToData._data.OpenInterest = this._data.OpenInterest;

                // Partial copies stop here; only a CopyType other than Full, Minimal and Partial
                // reaches the fundamentals and option values below.
                if (copyType == CopyType.Partial)
                    return;

                ToData._data.Volatility = this._data.Volatility;
                ToData._data.Marginable = this._data.Marginable;
                ToData._data.Shortable = this._data.Shortable;
                if (this._data.PE != 0)
                    ToData._data.PE = this._data.PE;
                if (this._data.NAV != 0)
                    ToData._data.NAV = this._data.NAV;
                if (this._data.Earnings != 0)
                    ToData._data.Earnings = this._data.Earnings;
                if (this._data.Dividend != 0)
                    ToData._data.Dividend = this._data.Dividend;
                if (this._data.Yield != 0)
                    ToData._data.Yield = this._data.Yield;
                if (this._data.MarketCap != 0)
                    ToData._data.MarketCap = this._data.MarketCap;
                if (this._data.SharesOutstanding != 0)
                    ToData._data.SharesOutstanding = this._data.SharesOutstanding;
                if (this._data.MinTickSize != 0)
                    ToData._data.MinTickSize = this._data.MinTickSize;                
                if (this._data.PreviousVolume != 0)
                    ToData._data.PreviousVolume = this._data.PreviousVolume;
                // The option values are copied even when zero, so a target takes them as they
                // stand in the source.
                ToData._data.TimeValue = this._data.TimeValue;
                ToData._data.DaysToExpiration = this._data.DaysToExpiration;
                ToData._data.Delta = this._data.Delta;
                ToData._data.Gamma = this._data.Gamma;
                ToData._data.Theta = this._data.Theta;
                ToData._data.Vega = this._data.Vega;
                ToData._data.Rho = this._data.Rho;
                ToData._data.IntrinsicValue = this._data.IntrinsicValue;

                if (this._data.CostMultiplier != 0)
                    ToData._data.CostMultiplier = this._data.CostMultiplier;
            }
        }



        /// <summary>
        /// Passes InvariantCulture so the formatted text does not depend on the culture of the
        /// machine.
        /// </summary>
        public string FormatForJSON(double val)
        {
            return val.NiceFormat(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Widens the float to double first, so both overloads format through the same NiceFormat
        /// path.
        /// </summary>
        public string FormatForJSON(float val)
        {
            return val.ToDouble().NiceFormat(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes this quote into Existing when one is given, or into a new object, and returns it;
        /// keys not set here keep their old values in Existing. Prices and sizes go in as formatted
        /// strings, while averageVolume and timestamp are stored as raw JSON values. A symbol
        /// starting with '.' is treated as an index: it skips dividend, earnings, market cap and
        /// shares outstanding and gets "interest" from OpenInterest instead.
        /// </summary>
        public JObject GetJSON(JObject Existing = null)
        {
            bool isIndex = Symbol.StartsWith(".");
            JObject ret = (Existing!=null)? Existing : new JObject();
            ret["sym"] = Symbol;
            ret["companyName"] = CompanyName;
            ret["averageVolume"] = AvgVol;
            ret["exchange"] = Exchange;
            ret["timestamp"] = TimeStamp;
            ret["bid"] = FormatForJSON(Bid);
            ret["ask"] = FormatForJSON(Ask);
            ret["bidSize"] = FormatForJSON(BidSize);
            ret["askSize"] = FormatForJSON(AskSize);
            ret["last"] = FormatForJSON(Last);
            ret["volume"] = FormatForJSON(Volume);
            ret["lastTradeSize"] = FormatForJSON(LastVol);
            ret["change"] = FormatForJSON(Change);
            ret["prevClose"] = FormatForJSON(PrevClose);
            ret["open"] = FormatForJSON(Open);
            ret["high"] = FormatForJSON(High);
            ret["low"] = FormatForJSON(Low);
            ret["high"] = FormatForJSON(High);
            ret["high52"] = FormatForJSON(High52);
            ret["low52"] = FormatForJSON(Low52);
            ret["LULDHigh"] = FormatForJSON(LULDHigh);
            ret["LULDLow"] = FormatForJSON(LULDLow);
            if (!isIndex)
            {
                ret["dividend"] = FormatForJSON(Dividend);
                ret["earnings"] = FormatForJSON(Earnings);
                ret["marketcap"] = FormatForJSON(MarketCap);
                ret["sharesOutstanding"] = FormatForJSON(SharesOutstanding);
            }
            if (isIndex)
            {
                ret["interest"] = FormatForJSON(OpenInterest);
            }
            return ret;
        }

        /// <summary>
        /// '\0' when unknown; SetRealtime sets 'R' for realtime or 'd' otherwise, and Clear resets
        /// it to '\0'.
        /// </summary>
        public char RTFlag { get; private set; } = '\0';

        public bool UptickFlag { get; set; } = false;

        public char HaltedFlag { get; set; } = '\0';

        public string HaltedReason { get; set; } = null;

        public DateTime HaltedTimestamp { get; set; } = DateTime.MinValue;

        public bool SSRI { get; set; } = false;

        /// <summary>
        /// A halt flag wins; without one, an active SSRI is shown as 'C', and '\0' means neither
        /// applies.
        /// </summary>
        public char HalterOrSSRI { get { return (HaltedFlag != '\0') ? HaltedFlag : (SSRI ? 'C' : '\0'); } }

        public double Volume24 { get; private set; } = 0;
        public DateTime Volume24Timestamp { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Setting zero also resets the timestamp to MinValue, so NeedToUpdateVolume24 reports the
        /// value as stale straight away; any other value is stamped with the current UTC time.
        /// </summary>
        public void SetVolume24(double value) { Volume24 = value; Volume24Timestamp = value == 0 ? DateTime.MinValue : DateTime.UtcNow; }
        /// <summary>
        /// Marks the current Volume24 as fresh without changing it, which puts off the next refresh
        /// by a full interval.
        /// </summary>
        public void ResetVolume24Timestamp() { Volume24Timestamp = DateTime.UtcNow; }

        /// <summary>
        /// True when more than the given minutes have passed since Volume24Timestamp. With the
        /// MinValue timestamp left by Clear or a zero value, the difference is huge, so the answer
        /// is true.
        /// </summary>
        public bool NeedToUpdateVolume24(long minutes = VOLUME24_SUGGESTED_REFRESH) { return DateTime.UtcNow.Ticks - Volume24Timestamp.Ticks > minutes * TimeSpan.TicksPerMinute; }

        /// <summary>
        /// Any false value stores 'd'; there is no way back to the unset '\0' here except through
        /// Clear.
        /// </summary>
        public void SetRealtime(bool value) { RTFlag = value ? 'R' : 'd'; }
        public char FSIFlag { get; set; } = '\0';

        /// <summary>
        /// The getter subtracts AdjustDividend from the stored close; example: stored 50.00 with
        /// AdjustDividend 0.50 gives 49.50. The setter stores the raw value and resets
        /// AdjustDividend to zero, so a new close is not adjusted by an old dividend. Change, Gap
        /// and the related percentages all use this adjusted value.
        /// </summary>
        public double PrevClose
        {
            get
            {
                return _data.PrevClose - AdjustDividend;
            }
            set
            {
                _data.PrevClose = value;
                AdjustDividend = 0;
            }
        }

        private void GetTimeSpan()
        {
            
            string _timeframeID = DefaultTimeFrameID;
            
        }
        
        /// <summary>
        /// Zero when either the previous close or the last price is missing; example: Last 52,
        /// PrevClose 50 → 2.
        /// </summary>
        public double Change
        {
            
            get
            {
                double _close = this.PrevClose;
                if ((_close == 0) || (Last == 0))
                    return 0;
                else
                    return Last - _close;
            }
        }

        /// <summary>
        /// Change as a fraction of the previous close; example: 2 / 50 = 0.04, which ChangePercent
        /// turns into 4.
        /// </summary>
        public double ChangePT
        {
            get {
                double _close = this.PrevClose;
                if (_close == 0)
                    return 0;
                else
                    return Change / _close;
            }
        }

        public double ChangePercent
        {
            get { return this.ChangePT * 100; }
        }

        /// <summary>
        /// Zero when either 52-week bound is missing; an inverted pair gives 0, not a negative
        /// range.
        /// </summary>
        public double Range52
        {
            get
            {
                if ((High52 == 0) || (Low52 == 0))
                    return 0;
                else
                    return Math.Max(0, High52 - Low52);

            }
        }

        public double Range52Percent
        {
            get { return this.Range52PT * 100; }
        }

        /// <summary>
        /// Where Last sits in the 52-week range, clamped to [0, 1]. Values just below 1 are pinned
        /// to 0.99, so only a last at or above the 52-week high shows as 1. Example: Low52 10,
        /// High52 20, Last 15 → 0.5; Last 19.95 → 0.995 → 0.99; Last 21 → 1.
        /// </summary>
        public double Range52PT
        {
            get
            {
                double val = Range52;
                if (val == 0)
                    return 0;
                else
                {
                    val = Math.Max(0, (Last - Low52) / val);
                    val = Math.Min(1.0, val);
                    if (val > 0.99f && val < 1) val = 0.99f;
                    return val;
                }
            }
        }

        /// <summary>
        /// Zero when either the day's high or low is missing, and never negative.
        /// </summary>
        public double DayRange
        {
            get
            {
                if ((High == 0) || (Low == 0))
                    return 0;
                else
                    return Math.Max(0, High - Low);
            }
        }

        public double DayRangePercent
        {
            get { return this.DayRangePT * 100; }
        }

        /// <summary>
        /// Same rule as Range52PT over the day's range; example: Low 8, High 12, Last 11 → 0.75.
        /// </summary>
        public double DayRangePT
        {
            get
            {
                double val = DayRange;
                if (val == 0)
                    return 0;
                else
                {
                    val = Math.Max(0, (Last - Low) / val);
                    val = Math.Min(1.0, val);
                    if (val > 0.99f && val < 1) val = 0.99f;
                    return val;
                }
            }
        }
        
        /// <summary>
        /// Distance of Last below the day's high as a fraction of the high, so normally zero or
        /// negative; example: High 20, Last 19 → -0.05.
        /// </summary>
        public double ChangeHighPT
        {
            get
            {
                if ((High == 0) || (Last == 0))
                    return 0;
                else
                    return (Last - High)/High;
            }
        }

        public double ChangeHighPercent
        {
            get { return this.ChangeHighPT * 100; }
        }

        /// <summary>
        /// Distance of Last above the day's low as a fraction of the low; example: Low 8, Last 10 →
        /// 0.25.
        /// </summary>
        public double ChangeLowPT
        {
            get
            {
                if ((Low == 0) || (Last == 0))
                    return 0;
                else
                    return (Last - Low) / Low;
            }
        }

        public double ChangeLowPercent
        {
            get { return this.ChangeLowPT * 100; }
        }

        /// <summary>
        /// Today's volume against average volume; example: 1,500,000 / 1,000,000 → 1.5, which
        /// VolumePercent turns into 150.
        /// </summary>
        public double VolPT
        {
            get
            {
                double avgVol = AvgVol;
                return (avgVol == 0) ? 0 : (Volume / avgVol);
            }
        }

        public double VolumePercent
        {
            get { return this.VolPT * 100; }
        }

        public DateTime QuoteDate
        {
            get { return TimeStamp; }
        }

        public DateTime LastTimestamp
        {
            get { return TimeStamp; }
        }

        /// <summary>
        /// Opening gap against the dividend-adjusted previous close; zero when either value is
        /// missing.
        /// </summary>
        public double Gap
        {
            get
            {
                if ((Open == 0) || (PrevClose == 0))
                    return 0;
                else
                    return Open - PrevClose;
            }
        }

        public double GapPercent
        {
            get { return this.GapPT * 100; }
        }

        /// <summary>
        /// Gap as a fraction of the previous close; since Gap is zero when Open is missing, so is
        /// this. Example: Open 51, PrevClose 50 → 0.02.
        /// </summary>
        public double GapPT
        {
            get
            {
                if (PrevClose == 0)
                    return 0;
                else
                    return Gap / PrevClose;
            }
        }

        /// <summary>
        /// Move since the open; zero when either the open or the last price is missing.
        /// </summary>
        public double ChangeOp
        {
            get
            {
                if ((Open == 0) || (Last == 0))
                    return 0;
                else
                    return Last - Open;
            }
        }

        public double ChangeOpPT
        {
            get
            {
                if (Open == 0)
                    return 0;
                else
                    return this.ChangeOp / Open;
            }
        }

        public double ChangeFromOpen { get { return ChangeOp; } }
        public double ChangeFromOpenPercent { get { return ChangeOpPT * 100; } }

        /// <summary>
        /// Distance of Last from the 52-week high as a fraction of it; example: High52 40, Last 30
        /// → -0.25.
        /// </summary>
        public double ChangeHigh52PT
        {
            get
            {
                if ((High52 == 0) || (Last == 0))
                    return 0;
                else
                    return (Last - High52) / High52;
            }
        }

        public double ChangeFromHigh52Percent { get { return ChangeHigh52PT * 100; } }

        public double ChangeLow52PT
        {
            get
            {
                if ((Low52 == 0) || (Last == 0))
                    return 0;
                else
                    return (Last - Low52) / Low52;
            }
        }

        public double ChangeFromLow52Percent { get { return ChangeLow52PT * 100; } }

        /// <summary>
        /// Low minus open, so zero or negative on a normal day; zero when either value is missing.
        /// </summary>
        public double OpenToLow
        {
            get {
                if ((Open == 0) || (Low == 0))
                    return 0;
                else
                    return Low - Open;
            }
        }

        public double OpenToHigh
        {
            get {
                if ((Open == 0) || (High == 0))
                    return 0;
                else
                    return High - Open;
            }
        }

        /// <summary>
        /// No zero check: with one side missing the result is just the other side's value (or its
        /// negation).
        /// </summary>
        public double Spread
        {
            get { return Ask - Bid; }
        }

        /// <summary>
        /// Spread relative to the last trade price, not to the bid/ask midpoint; zero when there is
        /// no last price.
        /// </summary>
        public double SpreadPT
        {
            get
            {
                double val = (this.Last);
                if (val == 0)
                    return 0;
                else
                    return this.Spread / val;
            }
        }

        /// <summary>
        /// Volume per trade, truncated to an int; example: 10,500 shares over 4 trades → 2625.
        /// </summary>
        public int AvgTrade
        {
            get
            {
                return (NumTrades == 0) ? 0 : (int)(Volume / NumTrades);
            }
        }

        /// <summary>
        /// Estimate of traded value: VWAP × volume when VWAP is known; otherwise volume × Last when
        /// high or low is missing; otherwise volume × the mean of Last and the high/low midpoint.
        /// Example: Last 11, High 12, Low 8, volume 1000 → midpoint 10, mean 10.5 → 10,500.
        /// </summary>
        public double Turnover
        {
            get
            {
                if (VWAP > 0)
                    return VWAP * Volume;
                else if (Last == 0)
                    return 0;
                else if ((High == 0) || (Low == 0))
                    return Volume * Last;
                else
                    return Volume * (Last + (High + Low) / 2) / 2;
            }
        }

        /// <summary>
        /// Volume as a fraction of shares outstanding; example: 2,000,000 / 100,000,000 → 0.02.
        /// </summary>
        public double TurnoverPT
        {
            get
            {
                if (SharesOutstanding == 0)
                    return 0;
                else
                    return (double)Volume / SharesOutstanding;
            }
        }

        public double TurnoverPercent
        {
            get { return TurnoverPT * 100; }
        }

        public double RelativeVol
        {
            get { return 0; }
        }



        /// <summary>
        /// The custom accessors add and remove handlers under DataChangedLock, the lock SubCount
        /// also takes. NotifySync raises this event only when it is called with syncOnly false.
        /// </summary>
        public event DataChangedHandler DataChanged
        {
            add { lock (DataChangedLock) { _dataChanged += value; } }
            remove { lock (DataChangedLock) { _dataChanged -= value; } }
        }
        private event DataChangedHandler _dataChanged;

        /// <summary>
        /// Raised on the caller's thread from every Notify call, right after the change is queued.
        /// </summary>
        public event DataChangedHandler DataChangedSync
        {
            add { lock (DataChangedLock) { _dataChangedSync += value; } }
            remove { lock (DataChangedLock) { _dataChangedSync -= value; } }
        }
        private event DataChangedHandler _dataChangedSync;

        /// <summary>
        /// Raised by HistNotify when the daily history changes.
        /// </summary>
        public event DataChangedHandler HistDataChanged
        {
            add { lock (DataChangedLock) { _histDataChanged += value; } }
            remove { lock (DataChangedLock) { _histDataChanged -= value; } }
        }
        private event DataChangedHandler _histDataChanged;

        public bool IsCryptoCurrency => (SymbolFlags & SymbolDataFlag.IsCryptoCurrency) != 0;

        /// <summary>
        /// Total handler count over all three events. It is read under the same lock as add and
        /// remove, so the three counts come from one consistent moment.
        /// </summary>
        public int SubCount
        {
            get
            {
                lock (DataChangedLock)
                {
                    int ret = 0;
                    var subs = _dataChanged == null ? null : _dataChanged.GetInvocationList();
                    if (subs != null)
                        ret += subs.Length;
                    subs = _dataChangedSync == null ? null : _dataChangedSync.GetInvocationList();
                    if (subs != null)
                        ret += subs.Length;
                    subs = _histDataChanged == null ? null : _histDataChanged.GetInvocationList();
                    if (subs != null)
                        ret += subs.Length;
                    return ret;
                }
            }
        }

        /// <summary>
        /// A TickIndexer when the instance is bound to a store, null for a store-less copy.
        /// </summary>
        public ITickIndexer Ticks { get; private set; }

        public double LULDHigh { get; set; }

        public double LULDLow { get; set; }

        /// <summary>
        /// Room from Last up to the upper band. When Last or the band is missing or NaN it returns
        /// double.MaxValue, which sorts after any real distance in an ascending comparison.
        /// Example: LULDHigh 105, Last 100 → 5.
        /// </summary>
        public double CHLULDHigh
        {
            get
            {
                if (Last == 0 || LULDHigh == 0 || double.IsNaN(LULDHigh))
                    return double.MaxValue;
                else
                    return LULDHigh - Last;
            }
        }

        /// <summary>
        /// Room from Last down to the lower band, with the same MaxValue rule for missing values;
        /// example: Last 100, LULDLow 95 → 5.
        /// </summary>
        public double CHLULDLow
        {
            get
            {
                if (Last == 0 || LULDLow == 0 || double.IsNaN(LULDLow))
                    return double.MaxValue;
                else
                    return Last - LULDLow;
            }
        }

        public long HighLowCount { get; set; } = 0;

        public long HighLowCountRepeat { get; set; } = 0;

        public long HighTotalCount { get; set; } = -1;
        public long HighTotalCountRepeat { get; set; } = 0;
        public long LowTotalCount { get; set; } = -1;
        public long LowTotalCountRepeat { get; set; } = 0;

        public double PrevOpen { get; set; } = 0;

        public double PrevHigh { get; set; } = 0;

        public double PrevLow { get; set; } = 0;

        /// <summary>
        /// Zero when either previous high or low is missing, and never negative.
        /// </summary>
        public double PrevDayRange
        {
            get
            {
                return (PrevHigh == 0 || PrevLow == 0) ? 0 : Math.Max(0, PrevHigh - PrevLow);
            }
        }


        /// <summary>
        /// Guards only the three event delegates; tick data is guarded by SymbolLock and
        /// TickModifyLock.
        /// </summary>
        private object DataChangedLock = new object();
        /// <summary>
        /// Serializes operations that rewrite the tick chain (merge, deletes, clears, filter
        /// reset). Those operations take SymbolLock inside it, so the order is TickModifyLock
        /// first, then SymbolLock.
        /// </summary>
        public object TickModifyLock = new object();

        public bool LULDReceived = false;

        /// <summary>
        /// AddTick clears it when a tick with volume resets the first-tick state; Clear and
        /// ClearData (with clearDays of zero or more) set it again.
        /// </summary>
        public bool NextTickIsFirst = true;

        /// <summary>
        /// Store page that holds this symbol's record, as given to the constructor or Update.
        /// </summary>
        internal int MMFPageNum { get { return _MMFPageNum; } }
        private int _MMFPageNum = 0;

        /// <summary>
        /// Slot of this record within its store page.
        /// </summary>
        public int SymbolID { get { return _ItemIndex; } }
        private int _ItemIndex = 0;

        /// <summary>
        /// Number of tick slots across the pages in PageMap, ticks flagged as deleted included;
        /// tick i sits on page i / TicksPerPage at offset i % TicksPerPage.
        /// </summary>
        public int NumTicks { get; private set; } = 0;
        /// <summary>
        /// Store pages of the temp chain built by AddTempTick, in order. The list is also the lock
        /// object that keeps two temp builds for this symbol from running at once.
        /// </summary>
        private List<int> _TempTicksPages = new List<int>();
        private int _NumTempTicks = 0;
        /// <summary>
        /// Updates counted since the last periodic save in OneUpdate.
        /// </summary>
        private int _updates = 0;
        /// <summary>
        /// Cache of the newest stored tick for AddTick's duplicate and ordering checks. AddTick
        /// reloads it whenever _lastTickNum differs from NumTicks - 1, which is why methods that
        /// reshape the data set _lastTickNum to 0.
        /// </summary>
        private int _lastTickNum = -1;
        private TickQuote _lastTick;
        private SData _MMF;
        /// <summary>
        /// Entry i is the store page number of the i-th tick page in time order; 0 means no page.
        /// </summary>
        private int[] _pageMap;
        private int[] _histPageMap;
        internal int[] PageMap { get { return _pageMap; } set { _pageMap = value; } }

        /// <summary>
        /// In-memory daily bars, filled by LoadHistQuotes; the list is also the lock object for
        /// daily quote operations.
        /// </summary>
        public List<HistQuote> HistQuotes = new List<HistQuote>();
        /// <summary>
        /// Number of LoadHistQuotes calls not yet matched by UnloadHistQuotes; the list is cleared
        /// when the count falls back to zero.
        /// </summary>
        private int HistQuotesLoadedCounter = 0;

        /// <summary>
        /// Number of daily quotes stored across the pages in HistPageMap; set by SaveHistQuotes and
        /// FromStream.
        /// </summary>
        public int NumHistQuotes { get; private set; } = 0;
        /// <summary>
        /// Store pages of the daily quotes, at most five; 0 marks an unused slot, and used slots
        /// run without gaps from slot 0.
        /// </summary>
        public int[] HistPageMap { get { return _histPageMap; } set { _histPageMap = value; } }
        public int NumHistEvents = 0;
        /// <summary>
        /// In-memory dividend, earnings and other events, filled by LoadHistEvents and also its
        /// lock object.
        /// </summary>
        public List<HistEvent> HistEvents = new List<HistEvent>();
        private int HistEventsLoadedCounter = 0;
        /// <summary>
        /// The single store page holding the events, or 0 when there is none.
        /// </summary>
        public int HistEventsPage = 0;
        private MTSymbolContract _mtContract = null;

        /// <summary>
        /// Decrements the load count and clears the list only when it reaches zero, so nested users
        /// keep the data until the outermost one is done. Called with the count already at zero, it
        /// clears the list as well.
        /// </summary>
        public void UnloadHistQuotes()
        {
            lock (HistQuotes)
            {
                if (HistQuotesLoadedCounter > 0)
                {
                    HistQuotesLoadedCounter--;
                    if (HistQuotesLoadedCounter == 0)
                        HistQuotes.Clear();
                    return;
                }

                HistQuotes.Clear();
            }
        }

        /// <summary>
        /// No-op for a store-less instance; otherwise hands this record to the store to be saved.
        /// </summary>
        public void SaveSymbolData()
        {
            if (_MMF != null)
                _MMF.SaveSymbolData(this);
        }

        /// <summary>
        /// Stores Collection as the daily quotes. Capacity is five pages of TicksPerPage quotes;
        /// with 1000 per page, 5001 quotes throw ArgumentOutOfRangeException before anything
        /// changes. SaveLastQuoteOnly rewrites just the final quote in place; otherwise all quotes
        /// are rewritten and pages no longer needed are released.
        /// </summary>
        public void SaveHistQuotes(IEnumerable<HistQuote> Collection, bool SaveLastQuoteOnly = false, bool IgnoreEmptyPages = false)
        {
            if (_MMF == null)
                return;
            // The size check runs before the lock, so an oversized collection throws without
            // touching stored data.
            if (Collection.Count() > _MMF.TicksPerPage * 5)
            {
                var ex = new ArgumentOutOfRangeException("SaveHistQuotes", string.Format("# of quotes to save ({0}) greater than limit ({1})", Collection.Count(), _MMF.TicksPerPage * 5));
                ex.Source = "SymbolData.SaveHistQuotes";
                throw ex;
            }
            lock (HistQuotes)
            {
                // Last-only mode needs the same count as the loaded list, because only the final
                // slot is rewritten.
                if (SaveLastQuoteOnly && Collection.Count() != HistQuotes.Count)
                {
                    var ex = new ArgumentOutOfRangeException("SaveHistQuotes", string.Format("for SaveLastQuoteOnly - length mismatch {0} != {1}", Collection.Count(), HistQuotes.Count));
                    ex.Source = "SymbolData.SaveHistQuotes";
                    throw ex;
                }

                NumHistQuotes = Collection.Count();

                if (SaveLastQuoteOnly)
                {
                    // Maps the final index to a page slot and an offset; the variable named page
                    // holds the offset. Example: 1000 per page, 2500 quotes → index 2499 →
                    // HistPageMap[2], offset 499. The in-memory list is updated only while loaded,
                    // and the symbol record is not saved in this mode.
                    var index = Collection.Count() - 1;
                    var last = Collection.ElementAt(index);
                    if (HistQuotesLoadedCounter > 0)
                    {
                        HistQuotes[index] = last;
                    }
                    HistQuote[] tempQuote = new HistQuote[] { last };

                    int page = index % _MMF.TicksPerPage;
                    int pagenum = index / _MMF.TicksPerPage;
                    _MMF.AddTicksToPage<HistQuote>(this, HistPageMap[pagenum], page, tempQuote, 0, 1);
                }
                else
                {
                    // The collection is copied to an array first. The loaded list is replaced only
                    // when Collection is not the list itself, since clearing it would also empty
                    // the source.
                    HistQuote[] tempQuotes = Collection.ToArray();
                    if (HistQuotesLoadedCounter > 0 && !object.ReferenceEquals(HistQuotes,Collection))
                    {
                        HistQuotes.Clear();
                        HistQuotes.AddRange(Collection);
                    }

                    // Writes the quotes page by page, allocating missing pages; example: 2500
                    // quotes at 1000 per page fill slots 0, 1 and 2 with 1000, 1000 and 500.
                    int pagenum = 0;
                    int remaining = NumHistQuotes;
                    while (remaining > 0)
                    {
                        if (HistPageMap[pagenum] == 0)
                            HistPageMap[pagenum] = _MMF.NewPage(PageFlags.HistQuoteData, 0);
                        int count = remaining > _MMF.TicksPerPage ? _MMF.TicksPerPage : remaining;
                        _MMF.AddTicksToPage<HistQuote>(this, HistPageMap[pagenum], 0, tempQuotes, (pagenum * _MMF.TicksPerPage), count);
                        pagenum++;
                        remaining -= count;
                    }
                    // Empties and releases the pages past the new end, stopping at the first
                    // unused slot; this works because used slots run without gaps from slot 0.
                    while (pagenum < 5)
                    {
                        if (HistPageMap[pagenum] == 0)
                        {
                            break;
                        }
                        _MMF.EmptyPage(HistPageMap[pagenum], 1, IgnoreEmptyPages);
                        HistPageMap[pagenum] = 0;
                        pagenum++;
                    }
                }
            }
            // A full save also saves the symbol record, so the new HistPageMap and NumHistQuotes
            // persist.
            if (!SaveLastQuoteOnly)
                _MMF.SaveSymbolData(this);
        }

        public void SaveHistEvents(IEnumerable<HistEvent> Collection, bool IgnoreEmptyPages = false, bool Merge = true)
        {
            // Events fit in one page. The limit is checked only when there is a store.
            if (_MMF != null && Collection.Count() > _MMF.TicksPerPage)
            {
                var ex = new ArgumentOutOfRangeException("SaveHistEvents", string.Format("# of events to save ({0}) greater than limit ({1})", Collection.Count(), _MMF.TicksPerPage));
                ex.Source = "SymbolData.SaveHistEvents";
                throw ex;
            }
            lock (HistEvents)
            {
                // NumHistEvents and the page written below take Collection as given; the merge
                // only shapes the in-memory list.
                NumHistEvents = Collection.Count();
                HistEvent[] tempEvents = Collection.ToArray();
                if (HistEventsLoadedCounter > 0)
                {
                    // The in-memory list is touched only while events are loaded. A merge removes
                    // loaded events that share date and type with an incoming one, adds all
                    // incoming events, sorts by date and drops duplicates by
                    // EventComparerForDistinct; without merge the list is simply replaced.
                    if (Merge)
                    {
                        var initialHistCnt = HistEvents.Count;
                        List<HistEvent> fromInflux = Collection.ToList();
                        HistEvents.RemoveAll(X => fromInflux.Exists(Y => Y.EventDate == X.EventDate && Y.EventType == X.EventType));
                        HistEvents.AddRange(Collection);
                        HistEvents.Sort((x, y) => x.EventDate.CompareTo(y.EventDate));
                        var distinctEvents = HistEvents.Distinct(new HistEvent.EventComparerForDistinct()).ToList();
                        HistEvents.Clear();
                        HistEvents.AddRange(distinctEvents);

                        if (MTLogging.Level(10))
                            Trace.WriteLine($"BACKFILL_GET_EVENTS - Finished MERGE: initial={initialHistCnt}, new={Collection.Count()}, result={HistEvents.Count}");
                    }
                    else
                    {
                        var initialHistCnt = HistEvents.Count;
                        HistEvents.Clear();
                        HistEvents.AddRange(Collection);

                        if (MTLogging.Level(10))
                            Trace.WriteLine($"BACKFILL_GET_EVENTS - Finished REPLACE: initial={initialHistCnt}, new={HistEvents.Count}, ");
                    }

                }
                // A store-less instance stops here, after the in-memory update.
                if (_MMF == null)
                    return;
                // Writes all events to the single event page, allocating it on first use; with no
                // events the page is emptied and released.
                if (NumHistEvents > 0)
                {
                    if (HistEventsPage == 0) HistEventsPage = _MMF.NewPage(PageFlags.HistEventData, 0);
                    _MMF.AddTicksToPage<HistEvent>(this, HistEventsPage, 0, tempEvents, 0, NumHistEvents);
                }
                else if (HistEventsPage != 0)
                {
                    _MMF.EmptyPage(HistEventsPage, 1, IgnoreEmptyPages);
                    HistEventsPage = 0;
                }
            }
            // Saves the record so NumHistEvents and HistEventsPage persist.
            _MMF.SaveSymbolData(this);
        }

        /// <summary>
        /// Every call raises the load count, even when it returns early or throws, so each call
        /// must be paired with UnloadHistQuotes. Only the first load reads pages, and only when the
        /// list is empty while NumHistQuotes says quotes are stored.
        /// </summary>
        public void LoadHistQuotes()
        {
            lock (HistQuotes)
            {
                if (HistQuotesLoadedCounter > 0)
                {
                    HistQuotesLoadedCounter++;
                    return;
                }
                HistQuotesLoadedCounter++;

                if (_MMF == null)
                    return;
                if (NumHistQuotes > _MMF.TicksPerPage * 5)
                {
                    var ex = new ArgumentOutOfRangeException("NumHistQuotes", string.Format("# of quotes to load ({0}) greater than limit ({1})", NumHistQuotes, _MMF.TicksPerPage * 5));
                    ex.Source = "SymbolData.LoadHistQuotes";
                    throw ex;
                }

                if (HistQuotes.Count == 0 && NumHistQuotes != 0)
                {
                    // Reads page by page into one array; GetTicksFromPage takes an inclusive last
                    // offset, hence count - 1. Example: 2500 quotes at 1000 per page read 1000,
                    // 1000 and 500 quotes from slots 0 to 2.
                    int remaining = NumHistQuotes;
                    HistQuote[] tempQuotes = new HistQuote[NumHistQuotes];
                    int pagenum = 0;
                    while (remaining > 0)
                    {
                        int count = remaining >= _MMF.TicksPerPage ? _MMF.TicksPerPage : remaining;
                        _MMF.GetTicksFromPage<HistQuote>(this, HistPageMap[pagenum], 0, count - 1, tempQuotes, pagenum * _MMF.TicksPerPage);
                        remaining -= count;
                        pagenum++;
                    }
                    HistQuotes.Clear();
                    HistQuotes.AddRange(tempQuotes);
                }
            }
        }

        /// <summary>
        /// Decrements the load count and returns; the list is cleared only when the count is
        /// already zero on entry.
        /// </summary>
        public void UnloadHistEvents()
        {
            lock (HistEvents)
            {
                if (HistEventsLoadedCounter > 0)
                {
                    HistEventsLoadedCounter--;
                    return;
                }
                HistEvents.Clear();
            }
        }

        /// <summary>
        /// Same counting as LoadHistQuotes: nested calls only count, and the single event page is
        /// read only when the list is empty while events are stored.
        /// </summary>
        public void LoadHistEvents()
        {
            lock (HistEvents)
            {
                if (HistEventsLoadedCounter > 0)
                {
                    HistEventsLoadedCounter++;
                    return;
                }
                HistEventsLoadedCounter++;

                if (_MMF == null)
                    return;
                if (NumHistEvents > _MMF.TicksPerPage)
                {
                    var ex = new ArgumentOutOfRangeException("LoadHistEvents", string.Format("# of events to save ({0}) greater than limit ({1})", NumHistEvents, _MMF.TicksPerPage));
                    ex.Source = "SymbolData.LoadHistEvents";
                    throw ex;
                }

                if (HistEvents.Count == 0 && NumHistEvents != 0)
                {
                    HistEvent[] tempEvents = new HistEvent[NumHistEvents];
                    _MMF.GetTicksFromPage<HistEvent>(this, HistEventsPage, 0, NumHistEvents - 1, tempEvents, 0);
                    HistEvents.Clear();
                    HistEvents.AddRange(tempEvents);
                }
            }
        }

        /// <summary>
        /// Parses the contract lazily. CompareExchange keeps only the first published instance, so
        /// threads racing on the first read all see the same object; a losing thread's parse is
        /// thrown away.
        /// </summary>
        public MTSymbolContract MTContract
        {
            get {
                if (_mtContract == null)
                    Interlocked.CompareExchange(ref _mtContract, new MTSymbolContract(Symbol), null);
                return _mtContract;
            }
        }

        public SymbolType SymbolType { get { return MTContract.SymbolType; } }

        private DateTime LastTimeDaysToExpCalculated = new DateTime(0);
        private double LastCalcedDaysToExp = 0;
        /// <summary>
        /// Whole days from now to the option's expiry, with "now" taken as UTC minus a fixed five
        /// hours. The value is recomputed at most every ten minutes (Abs also covers a clock moved
        /// back); between refreshes the cached value is returned. Example: expiry 3.5 days away →
        /// 3. A non-option returns 0.
        /// </summary>
        public double OptionDaysToExpiration
        {
            get
            {
                // This refreshes when more than 10 minutes have elapsed. Between refreshes the
                // last value is returned.
                if (Math.Abs((MTUtil.UtcNowSynced - LastTimeDaysToExpCalculated).TotalMinutes) > 10)
                {
                    // The time is stamped before the option check, so a non-option also waits ten
                    // minutes before being checked again.
                    LastTimeDaysToExpCalculated = MTUtil.UtcNowSynced;
                    if (SymbolType != Shared.SymbolType.Option)
                        return 0;

                    var NowFromNY = DateTime.UtcNow.AddHours(-5);
                    LastCalcedDaysToExp = Math.Floor( (MTContract.ExpireDate.Ticks - NowFromNY.Ticks - 0.0) / TimeSpan.TicksPerDay);
                }
                return LastCalcedDaysToExp;
            }
        }

        /// <summary>
        /// Fills IntrinsicValue, TimeValue, TimeValuePT, Volatility and the Greeks from the
        /// underlying price. Yield is passed in percent and converted to a fraction, and
        /// non-options return with nothing changed. The date defaults to UTC minus five hours, and
        /// expiry is taken at 16:00 on the expiry date.
        /// </summary>
        public void CalculateOptionGreeks(double UnderlyingPrice, double Yield, DateTime? DateForCalc = null, double ZeroRiskRate = 0.01, OptGreekBasisEnum basis = OptGreekBasisEnum.Midpoint2)
        {
            var osym = MTContract;
            Yield = Yield / 100;
            if (osym.SymbolType != SymbolType.Option) return;
            if (!DateForCalc.HasValue)
                DateForCalc = DateTime.UtcNow.AddHours(-5);
            var dt = DateForCalc.Value;
            double strike = (double)osym.StrikePrice;
            long expTicks = osym.ExpireDate.Ticks + TimeSpan.TicksPerHour * 16;

            // Converts ticks to minutes, then to years of 525,600 minutes; example: 30 days →
            // 43,200 minutes → 0.0822 years. An expiry already past gives 0.
            double years = (expTicks - dt.Ticks) / MTUtil.TICKSPERMINUTE / ((double)60 * 24 * 365);
            years = Math.Max(0, years);

            double price = 0;
            // LAST uses the last price; Midpoint2 the bid/ask midpoint when both exist; Midpoint3
            // the mean of bid, ask and last, or the bid/ask midpoint when there is no last. When
            // the chosen basis gives 0, last and then the bid/ask midpoint are used.
            switch (basis)
            {
                case OptGreekBasisEnum.LAST:
                    price = Last;
                    break;
                case OptGreekBasisEnum.Midpoint2:
                    if (Bid != 0 && Ask != 0)
                        price = (Bid + Ask) / 2;
                    break;
                case OptGreekBasisEnum.Midpoint3:
                    if (Bid != 0 && Ask != 0)
                        price = (Bid + Ask + Last) / ((Last == 0) ? 2 : 3);
                    break;
            }
            if (price == 0)
                price = Last;
            if (price == 0)
                price = (Bid + Ask) / 2;

            // Intrinsic value may be negative for an out-of-the-money option; only time value
            // floors it at zero. Example: call, strike 100, underlying 105, price 7 → intrinsic 5,
            // time value 2, TimeValuePT 2 × 100 / 105 ≈ 1.90.
            if (osym.CallPut)
            {
                IntrinsicValue = UnderlyingPrice - strike;
            }
            else
            {
                IntrinsicValue = strike - UnderlyingPrice;
            }

            TimeValue = price - Math.Max(IntrinsicValue, 0);
            if (UnderlyingPrice == 0)
                TimeValuePT = 0;
            else
                TimeValuePT = (TimeValue) * 100 / UnderlyingPrice;

            // The implied volatility comes back as a fraction and is stored as a percent; the
            // fraction itself feeds the Greeks below.
            double v = OptionRiskInfo.blsimpv(UnderlyingPrice, strike, ZeroRiskRate, years, price, Yield, osym.CallPut);
            Volatility = 100 * v;

            // A zero volatility is raised to 0.0001 before the Greeks are computed from it;
            // Volatility still shows 0.
            if (v == 0) v = 0.0001;

            if (osym.CallPut)
                Delta = OptionRiskInfo.blsdeltaCall(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);
            else
                Delta = OptionRiskInfo.blsdeltaPut(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);

            if (osym.CallPut)
                Theta = OptionRiskInfo.blsthetaCall(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);
            else
                Theta = OptionRiskInfo.blsthetaPut(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);

            Gamma = OptionRiskInfo.blsgamma(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);
            // Vega from blsvega is scaled by 1/100 before it is stored.
            Vega = OptionRiskInfo.blsvega(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield) / 100;

            if (osym.CallPut)
                Rho = OptionRiskInfo.blsrhoCall(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);
            else
                Rho = OptionRiskInfo.blsrhoPut(UnderlyingPrice, strike, ZeroRiskRate, years, v, Yield);
        }

        /// <summary>
        /// True exactly when PageMap is null, which only the symbol-only constructor leaves; such
        /// an instance has no stored ticks.
        /// </summary>
        public bool IsInCache { get { return PageMap == null; } }
        private int _tickPages = 0;
        /// <summary>
        /// Number of used entries in PageMap.
        /// </summary>
        public int TickPages
        {
            get
            {
                return _tickPages;
            }
            private set
            {
                _tickPages = value;
            }
        }

        /// <summary>
        /// Clears all of the backfilled data on the symbol
        /// </summary>
        public void ClearHistData(bool IgnoreEmptyPages = false)
        {
            // Saving an empty list releases every daily quote page; merge false replaces the
            // loaded events instead of merging into them.
            SaveHistQuotes(new List<HistQuote>(),false,IgnoreEmptyPages);
            SaveHistEvents(new List<HistEvent>(), IgnoreEmptyPages, false);
            LastHistBackfillDataDate = 0;
            if (MTLogging.Level(10))
                Trace.WriteLine("ClearHistData: DELETED DATA for "+Symbol);
            // Tells history subscribers that the data was deleted, after the store has been
            // updated.
            HistNotify(SymbolDataChangeType.Deleted);
            if (MTLogging.Level(20))
                Trace.WriteLine("ClearHistData - Finished Notify  for " + Symbol);
        }

        /// <summary>
        /// Does nothing unless the logging level is on. Otherwise it logs the count, the first up
        /// to three quotes, and the trailing quotes from index Count - numQuotes - 1 on; with 10
        /// quotes that prints indices 6 to 9.
        /// </summary>
        public void LogHistQuoteData(IList<HistQuote> ticks, string logPrefix, int logLevel = 10)
        {
            if (MTLogging.Level(logLevel))
            {
                var numQuotes = Math.Min(3, ticks.Count);
                var logString = new StringBuilder();
                logString.AppendLine($"\r\n{logPrefix} {Symbol}- GOT DATA. INFO: ticks.Count={ticks.Count}, numQuotes={numQuotes}");
                logString.AppendLine($"{logPrefix} - GOT DATA. FIRST {numQuotes} Quotes");
                for (var i = 0; i < numQuotes; i++)
                {
                    logString.AppendLine($"\t{i}: {ticks[i]}");
                }
                logString.AppendLine($"{logPrefix} - GOT DATA. LAST {numQuotes} Quotes");
                for (var i = Math.Max(0, ticks.Count - numQuotes - 1); i < ticks.Count; i++)
                {
                    logString.AppendLine($"\t{i}: {ticks[i]}");
                }
                Trace.WriteLine(logString.ToString());
            }
        }

        /// <summary>
        /// Does nothing unless the logging level is on, and logs only a line when no ticks are
        /// stored. When ticks is null, the newest (and, unless endOnly, the first) stored ticks are
        /// read here; a read failure is logged as an error and ends the method.
        /// </summary>
        public void LogTickQuoteData(IList<TickQuote> ticks, string logPrefix, bool endOnly, int logLevel = 10)
        {
            if (MTLogging.Level(logLevel))
            {
                if (NumTicks == 0)
                {
                    Trace.WriteLine(logPrefix + ": 0 ticks");
                    return;
                }
                bool useEndsOnly = ticks == null;
                TickQuote[] firstTicks = null;
                int numQuotes = 0;
                if (useEndsOnly)
                {
                    try
                    {
                        numQuotes = Math.Min(3, NumTicks);
                        ticks = GetTicks(NumTicks - numQuotes, NumTicks - 1);
                        if (!endOnly)
                            firstTicks = GetTicks(0, Math.Min(numQuotes, NumTicks - 1));
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"Too few ticks after backfill to show: {NumTicks}", null, ex);
                        return;
                    }
                }
                else
                    numQuotes = Math.Min(3, ticks != null ? ticks.Count : 0);
                var logString = new StringBuilder();
                logString.AppendLine($"\r\n{logPrefix} {Symbol} - GOT DATA. INFO: ticks.Count={ticks.Count}, numQuotes={numQuotes}");
                if (!endOnly)
                {
                    logString.AppendLine($"{logPrefix} - GOT DATA. FIRST {numQuotes} Quotes");
                    for (var i = 0; i < numQuotes; i++)
                    {
                        if (firstTicks != null)
                            logString.AppendLine($"\t{i}: {firstTicks[i]}");
                        else
                            logString.AppendLine($"\t{i}: {ticks[i]}");
                    }
                }
                logString.AppendLine($"{logPrefix} - GOT DATA. LAST {numQuotes} Quotes");
                for (var i = Math.Max(0, ticks.Count - numQuotes - 1); i < ticks.Count; i++)
                {
                    logString.AppendLine($"\t{i}: {ticks[i]}");
                }
                Trace.WriteLine(logString.ToString());
            }
        }

        /// <summary>
        /// called to update the data with backfilled daily data
        /// </summary>
        /// <param name="BFDays"></param>
        public bool MergeHistBackfill(List<HistQuote> BFDays, CancellationToken CancelToken, out DateTime newDataStarttime)
        {
            // An empty backfill returns false with newDataStarttime at MinValue and nothing
            // changed.
            newDataStarttime = DateTime.MinValue;
            if (BFDays.Count == 0)
                return false;

            // Raises the load count before HistQuotes is read; UnloadHistQuotes after the merge
            // gives it back.
            LoadHistQuotes();

            // Sorts the caller's list in place; the merge result is built inside this same list,
            // and newDataStarttime is its earliest day.
            BFDays.Sort((a, b) => a.QuoteDate.CompareTo(b.QuoteDate));

            newDataStarttime = BFDays[0].QuoteDateTime;

            var newDataCount = BFDays.Count;
            var initialCount = HistQuotes.Count;

            lock (HistQuotes)
            {
                LogHistQuoteData(HistQuotes, "MergeHistBackfill MERGE BEFORE");

                // Two-pointer pass that inserts old days into BFDays where the new data lacks
                // them; on a shared date the new day wins. Example: old days 1,2,3 and new days
                // 2,4 → insert 1, keep new 2, insert 3 before 4 → 1,2,3,4.
                var oldstart = 0;
                var newstart = 0;
                while (oldstart < HistQuotes.Count || newstart < BFDays.Count)
                {
                    // Once every old day is placed, the remaining new days are already in order.
                    if (oldstart >= HistQuotes.Count)
                        break; // past all of the old data

                    // newer data is after all of the old data - just append the rest of the data
                    if (newstart >= BFDays.Count)
                    {
                        // Old days past the last new day are appended in order.
                        BFDays.Add(HistQuotes[oldstart]);
                        newstart++;
                        oldstart++;
                    }
                    else
                    {
                        var olddt = HistQuotes[oldstart].QuoteDate;
                        var newdt = BFDays[newstart].QuoteDate;

                        // old data is before the new quote - insert it
                        if (olddt < newdt)
                        {
                            BFDays.Insert(newstart, HistQuotes[oldstart]);
                            newstart++;
                            oldstart++;
                            continue;
                        }

                        // new data is before current old data; increment the new
                        if (olddt > newdt)
                        {
                            newstart++;
                            continue;
                        }

                        // same date - skip it
                        newstart++;
                        oldstart++;
                    }
                }
            }

            // Count after the merge; the filter below blanks values but never removes days.
            var resultCnt = BFDays.Count;

            if (!DoNotCleanData)
                HistFilterBadData(BFDays);

            LogHistQuoteData(BFDays, "MergeHistBackfill MERGE AFTER");

            // Unloads before saving; if other users still hold the list, SaveHistQuotes copies the
            // merged days into it.
            UnloadHistQuotes();
            SaveHistQuotes(BFDays);
            // SetLastHistBackfillDataDate lets a caller skip one update of
            // LastHistBackfillDataDate; it is set back to true after every merge.
            if (SetLastHistBackfillDataDate)
                if (BFDays.Count > 0 && LastHistBackfillDataDate < BFDays[BFDays.Count - 1].QuoteDate)
                    LastHistBackfillDataDate = BFDays[BFDays.Count - 1].QuoteDate;
            SetLastHistBackfillDataDate = true;

            if (MTLogging.Level(20))
                Trace.WriteLine($"MERGE HIST BACKFILL- FINISHED for {Symbol} initialCount={initialCount} newDataCount={newDataCount} newCount={resultCnt}");

            HistNotify(SymbolDataChangeType.Backfilled);
            if (MTLogging.Level(20))
                Trace.WriteLine($"HistData BACKFILL- Finished Notify for {Symbol} initialCount={initialCount}  newDataCount={newDataCount}  newCount={resultCnt}");

            // Recomputed from the merged days after subscribers are told of the backfill.
            UpdateHistCalcData(BFDays);
            // True only when the result is non-empty and its day count changed; example: 250
            // stored days plus 3 new dates → 253 → true, while a backfill that only replaces
            // existing dates returns false.
            return (resultCnt != 0) && (resultCnt != initialCount);
        }

        private static void HistFilterBadData(List<HistQuote> BFDays)
        {
            // a company with several splits can deliver daily values that are far off the rest of the day.
            // Any open/high/low/close more than 7 times above or below the average of the day's values is
            // dropped, which amounts to a bottom/ceiling per day.

            for (var i = 0; i < BFDays.Count; i++)
            {
                var day = BFDays[i];
                var avg = 0.0;
                var num = 0;
                if (day.Open > 0)
                {
                    avg += day.Open;
                    num++;
                }
                if (day.High > 0)
                {
                    avg += day.High;
                    num++;
                }
                if (day.Low > 0)
                {
                    avg += day.Low;
                    num++;
                }
                if (day.Close > 0)
                {
                    avg += day.Close;
                    num++;
                }

                // Needs at least three positive values to judge; example: open 10, high 11, low 9,
                // close 0.5 → mean 7.625, bounds 1.089 to 53.4, so the close is blanked.
                if (num <= 2)
                    continue;

                avg = avg / num;
                var max = avg * 7;
                var min = avg / 7;

                if (day.Open > max || day.Open < min)
                    day.Open = 0;
                if (day.High > max || day.High < min)
                    day.High = 0;
                if (day.Low > max || day.Low < min)
                    day.Low = 0;
                if (day.Close > max || day.Close < min)
                    day.Close = 0;

                BFDays[i] = day; // replace the day
            }
        }

		/// <summary>
		/// called to update the data with backfilled minute data
		/// </summary>
		/// <param name="BFTicks"></param>
		public void MergeBackfill(TimeFrame TF, IList<TickQuote> BFTicks, int NumDays, CancellationToken CancelToken, 
            IStreamerSymbol BF, bool updateFromTickData = true)
        {
            // An empty backfill changes nothing and sends no notification.
            if (BFTicks == null || BFTicks.Count == 0)
                return;
            // True when there is no streamer request, or its Sub is not CoreDev; only then are the
            // backfill date bounds updated below.
            bool bIsCoreDevRequest = (BF != null) ? (BF.Sub != StreamerSymbolSubType.CoreDev) : true;

            var stocktick = BFTicks;

            lock (TickModifyLock)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"BACKFILL - About to do DoBackfillMerge: Symbol={Symbol} BFTicks.Count={BFTicks.Count} Existing Count={NumTicks}", "~INF~");
                LogTickQuoteData(BFTicks, "MergeBackfill MERGE BEFORE. DATA", false, 10);
                // The requested start is used unless a multi-day request returned ticks that all
                // fall on one date; then the first tick's time is used.
                var backfillstart = BF != null ? BF.BackfillStartDate : DateTime.MinValue;
                if (NumDays > 1 && BFTicks.Count > 0 && BFTicks[0].QuoteTimeTicks != 0 && BFTicks[0].QuoteTime.Date == BFTicks[BFTicks.Count - 1].QuoteTime.Date) //we might add a bunch of dormant days, so use the first otherwise keep the closed on the Requestedstart 
                    backfillstart = BFTicks[0].QuoteTime;

                // The last backfilled tick and its time are kept before the merge, for the
                // backfill end date and the quote refresh below.
                var ENDOFDATA = stocktick[stocktick.Count - 1];
                var backfillend = ENDOFDATA.QuoteTime;
                // Complete only when DoBackfillMerge returns MaxValue, meaning the merged chain
                // replaced the stored ticks; MinValue means nothing was added, the merge failed,
                // or the store was closed.
                var complete = DateTime.MaxValue == DoBackfillMerge(TF, stocktick, NumDays, CancelToken);

                if (bIsCoreDevRequest)
                {
                    // When the first returned tick is more than 12 hours after the requested
                    // start, the start is treated as unknown.
                    if (backfillstart.AddHours(12) < stocktick[0].QuoteTime)
                        backfillstart = DateTime.MinValue;

                    // Parsed as A || (B && (C || D)): the first backfill date moves earlier, or is
                    // set while unset if the known range reaches back to the new start or is unset
                    // too.
                    if (FirstBackfillDataDate > backfillstart || FirstBackfillDataDate == DateTime.MinValue &&
                        (LastBackfillDataDate >= backfillstart || LastBackfillDataDate == DateTime.MinValue))
                        FirstBackfillDataDate = backfillstart;
                    if (LastBackfillDataDate < backfillend)
                        LastBackfillDataDate = backfillend;
                }

                if (MTLogging.Level(10))
                    Trace.WriteLine($"BACKFILL - DONE WITH DoBackfillMerge: Symbol={Symbol} BFTicks.Count={BFTicks.Count} New Tick Count={NumTicks}", "~INF~");

                // Only after a completed merge with ticks: Last, Bid and Ask come from the final
                // backfilled tick, and the day's high and low may be rebuilt.
                if (complete && NumTicks > 0)
                {
                    if (updateFromTickData)
                        UpdateFromTickData(ENDOFDATA);

                    // only update the day's high/low if the backfill reaches into the current session
                    var updatehighlow = backfillend > TimeStamp;
                    // When the backfill ends before the current quote time, the high/low is still
                    // rebuilt if that quote time lies between the newest session's from time and
                    // its session start, and the backfill reaches that from time.
                    if (!updatehighlow)
                    {
                        var timeframe = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
                        var time = MTUtil.UtcNowSynced;
                        var time2 = time;
                        time2 = time2.AddDays(1);
                        // Offsets are computed from tomorrow, over at most five days, then walked
                        // back to the newest one that starts at or before now.
                        var offsets = MTUtil.CalcTimeOffsets(time2, Math.Min(5, SData.Current.ActualStoredDays+1), timeframe, ChartExtendedHoursDisplay.Show, MTUtil.TICKSPERMINUTE, true);
                        int ii = offsets.Length;
                        TimeOffset last;
                        do {
                            ii--;
                            last = offsets[ii];
                        } while (last.OrigFromDT>time && ii>0);
                        if ((TimeStamp > last.OrigFromDT &&
                            TimeStamp.Ticks < last.OrigSessionStart) && backfillend >= last.OrigFromDT)
                            updatehighlow = true;
                    }
                    if (updatehighlow)
                    {
                        UpdateHighLowFromTickData(false);
                    }
                }
                LogTickQuoteData(null, "MergeBackfill MERGE AFTER. DATA", false, 10);
            }
            // The record is saved and subscribers told outside the tick lock, even when the merge
            // did not complete.
            _MMF.SaveSymbolData(this);
            Notify(SymbolDataChangeType.Backfilled);
            if (MTLogging.Level(10))
                Trace.WriteLine($"BACKFILL - DONE WITH Notify", "~INF~");
        }

        /// <summary>
        /// Rebuilds the day's high and low from the stored ticks: deleted ticks are filtered out
        /// and FindOffset on the newest tick gives its session's extremes. The read lock is held
        /// only during that search. High or Low changes only when the session value is non-zero and
        /// differs, and subscribers are told only when asked and something changed.
        /// </summary>
        public void UpdateHighLowFromTickData(bool NotifyIfChanged)
        {
            if (NumTicks != 0 && !IsInCache)
            {
                if (_MMF == null)
                    return;

                var VT = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);
                SymbolLock.EnterReadLock();
                TimeOffset off;
                try
                {
                    var filtered = new TickFilterDeleted(VT);
                    off = filtered.FindOffset(NumTicks - 1);
                }
                finally
                {
                    SymbolLock.ExitReadLock();
                }
                bool changed = false;

                if (off.DayHigh != 0 && High != off.DayHigh)
                {
                    High = off.DayHigh;
                    changed = true;
                }
                if (off.DayLow != 0 && Low != off.DayLow)
                {
                    Low = off.DayLow;
                    changed = true;
                }
                if (NotifyIfChanged && changed)
                    Notify(SymbolDataChangeType.Added);
            }
        }

        private bool ValidateBFTicks(IList<TickQuote> BFTicks)
        {
            if (BFTicks == null)
                return true;

            var symType = (SymbolType)0;
            var evaluated = false;
            foreach (var t in BFTicks)
            {
                if (t.QuoteTimeTicks == 0)
                    return false;
                if (t.Price == 0)
                {
                    if (!evaluated)
                    {
                        var mtSymbol = new MTSymbolContract(Symbol);
                        symType = mtSymbol.SymbolType;
                    }
                    switch (symType)
                    {
                        case SymbolType.Option:
                        case SymbolType.Future:
                            break;
                        default:
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empties the temp chain by passing its first page to EmptyPage, as the clearing code does
        /// with PageMap[0], then resets the temp count.
        /// </summary>
        public void DiscardTempTicks()
        {
            if (_TempTicksPages.Count > 0)
                _MMF.EmptyPage(_TempTicksPages[0], 0);
            _TempTicksPages.Clear();
            _NumTempTicks = 0;
        }

        /// <summary>
        /// Rewrites the stored ticks so those older than the newest TickDays sessions become
        /// one-minute summaries while newer ticks stay unchanged. Returns false when there are no
        /// ticks or the rewrite would not free enough pages; true after the new chain replaces the
        /// old.
        /// </summary>
        public bool ConsolidateToOneMinuteData(int TickDays)
        {
            var lastTick = GetLastTick();
            if (lastTick.QuoteTimeTicks == 0)
                return false;
            // Default cutoff: TickDays × 24 hours before the newest tick.
            var oldestTime = lastTick.QuoteTimeTicks - TimeSpan.TicksPerDay * TickDays;

            var TF = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
            // With a timeframe, the cutoff is placed at session bounds: find the offset holding
            // the newest tick, walk back past TickDays session starts, and cut just after the end
            // of the offset reached.
            if (TickDays > 0 && TF != null)
            {
                var offsets = MTUtil.CalcTimeOffsets(lastTick.QuoteTime, TickDays * 3, TF, ChartExtendedHoursDisplay.Show, 1, false);
                var i = offsets.Length - 1;
                while (i > 0 && lastTick.QuoteTimeTicks < offsets[i].OrigFrom) i--;
                while (i > 0 && TickDays > 0)
                {
                    if (offsets[i].StartDay)
                        TickDays--;
                    i--;
                }
                oldestTime = offsets[i].OrigTo + 1;
            }

            var originals = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);
            // Holding the temp lock keeps merges and other consolidations from building a temp
            // chain at the same time.
            lock (_TempTicksPages)
            {
                SymbolLock.EnterReadLock();
                try
                {
                    _NumTempTicks = 0;
                    LastTempTick = new TickQuote();

                    float op = 0;
                    float hi = 0;
                    float lo = 0;
                    float cl = 0;
                    double vol = 0;
                    long curMinTicks = 0;

                    // Holds up to six raw ticks of the minute being built. A minute with at most
                    // six ticks is copied raw; a longer one becomes four ticks (open, high, low,
                    // close) at :02, :04, :06 and :08 seconds, each with a quarter of the minute's
                    // volume. Example: 20 ticks with 2000 shares → four ticks of 500.
                    var ohlc = new TickQuote[6];
                    var ohlcCount = 0;

                    for (int i = 0; i < originals.Count; i++)
                    {
                        lastTick = originals[i];
                        if (lastTick.IsDeleted)
                            continue;
                        // The first newer tick closes the minute still open, then is copied as is.
                        if (lastTick.QuoteTimeTicks < oldestTime || op != 0)
                        {
                            // An old tick gets its minute number; a newer tick gets 0, which only
                            // flushes the minute still open.
                            var min = lastTick.QuoteTimeTicks < oldestTime ? lastTick.QuoteTimeTicks / TimeSpan.TicksPerMinute : 0;
                            if (min != curMinTicks)
                            {
                                // save previous minute
                                if (curMinTicks != 0 && op != 0)
                                {
                                    if (ohlcCount > 6)
                                    {
                                        AddTempTick(new TickQuote(op, 0, 0, vol / 4, (curMinTicks * TimeSpan.TicksPerMinute) + TimeSpan.TicksPerSecond * 2, TickFlags.ConsolidatedOHLC, 1), 0);
                                        AddTempTick(new TickQuote(hi, 0, 0, vol / 4, (curMinTicks * TimeSpan.TicksPerMinute) + TimeSpan.TicksPerSecond * 4, TickFlags.ConsolidatedOHLC, 2), 0);
                                        AddTempTick(new TickQuote(lo, 0, 0, vol / 4, (curMinTicks * TimeSpan.TicksPerMinute) + TimeSpan.TicksPerSecond * 6, TickFlags.ConsolidatedOHLC, 3), 0);
                                        AddTempTick(new TickQuote(cl, 0, 0, vol / 4, (curMinTicks * TimeSpan.TicksPerMinute) + TimeSpan.TicksPerSecond * 8, TickFlags.ConsolidatedOHLC, 4), 0);
                                    }
                                    else
                                    {
                                        for (var k = 0; k < ohlcCount; k++)
                                            AddTempTick(ohlc[k], 0);
                                    }
                                }
                                // After the flush, a newer tick is copied as is and op reset to 0,
                                // so later newer ticks take the plain copy path.
                                if (min == 0)
                                {
                                    op = 0;
                                    AddTempTick(lastTick, 0);
                                    continue;
                                }
                                // start next minute
                                var p = lastTick.Price;
                                lo = p;
                                hi = p;
                                cl = p;
                                op = p;
                                vol = lastTick.Volume;
                                curMinTicks = min;
                                ohlcCount = 1;
                                ohlc[0] = lastTick;
                            }
                            else
                            {
                                if (ohlcCount < 6)
                                {
                                    ohlc[ohlcCount++] = lastTick;
                                }
                                else
                                    ohlcCount++;
                                cl = lastTick.Price;
                                if (lastTick.Price > hi)
                                    hi = lastTick.Price;
                                if (lastTick.Price < lo)
                                    lo = lastTick.Price;
                                vol += lastTick.Volume;
                            }
                        }
                        else
                        {
                            AddTempTick(lastTick, 0);
                        }
                    }
                }
                finally
                {
                    SymbolLock.ExitReadLock();
                }

                // Abandons the rewrite when it would still use at least TickPages - 1 pages, or
                // more than 90% of them. Example: 100 pages → 90 temp pages are kept, 91 are
                // discarded.
                if ((TickPages - 1) <= _TempTicksPages.Count || ((double)_TempTicksPages.Count / (double)TickPages) > .90)
                {
                    DiscardTempTicks();
                    return false;
                }

                // The write lock is held only for the swap, so readers can continue while the temp
                // chain is built.
                SymbolLock.EnterWriteLock();
                try
                {
                    CopyTempToCurrent();
                }
                finally
                {
                    SymbolLock.ExitWriteLock();
                }

                return true;
            }
        }

        /// <summary>
        /// Rewrites the stored ticks, merging runs of odd lots into single volume-weighted ticks
        /// while other ticks are copied as is. It uses the same page-saving threshold as
        /// ConsolidateToOneMinuteData before swapping the new chain in.
        /// </summary>
        public bool ConsolidateOddLotsData()
        {
            var originals = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);
            lock (_TempTicksPages)
            {
                SymbolLock.EnterReadLock();
                try
                {
                    _NumTempTicks = 0;
                    LastTempTick = new TickQuote();

                    double priceTimesVol = 0;
                    double cumVol = 0;
                    double bidTimesVol = 0;
                    double askTimesVol = 0;

                    long lastQuoteTicks = 0;
                    for (int i = 0; i < originals.Count; i++)
                    {
                        var tick = originals[i];
                        if (tick.IsDeleted)
                            continue;
                        // Odd lots less than 10 ms apart are summed into one volume-weighted tick,
                        // rounded by RoundPrice(). Example: 10 at 5.00 and 30 at 5.04 give 40 at 5.03.
                        if (!tick.IsOddLot() || (tick.QuoteTimeTicks - lastQuoteTicks > TimeSpan.TicksPerMillisecond * 10))
                        {
                            // An odd lot more than 10 ms after the previous tick is copied
                            // unchanged and starts a new run; only odd lots following within 10 ms
                            // are summed. The summed tick takes the time of the last odd lot in
                            // its run and is placed before the tick that ends the run.
                            if (cumVol != 0)
                                AddTempTick(new TickQuote(RoundPrice(priceTimesVol / cumVol), RoundPrice(bidTimesVol / cumVol), RoundPrice(askTimesVol / cumVol), cumVol, lastQuoteTicks, TickFlags.ConsolidatedOHLC), 0);
                            lastQuoteTicks = tick.QuoteTimeTicks;
                            AddTempTick(tick, 0);
                            cumVol = 0;
                            priceTimesVol = 0;
                            bidTimesVol = 0;
                            askTimesVol = 0;
                        }
                        else // accumulate odd lots
                        {
                            lastQuoteTicks = tick.QuoteTimeTicks;
                            cumVol += tick.Volume;
                            priceTimesVol += tick.Price * tick.Volume;
                            bidTimesVol += tick.Bid * tick.Volume;
                            askTimesVol += tick.Ask * tick.Volume;
                        }

                    }
                    // Flushes a run still open after the final tick.
                    if (cumVol != 0)
                        AddTempTick(new TickQuote(RoundPrice(priceTimesVol / cumVol), RoundPrice(bidTimesVol / cumVol), RoundPrice(askTimesVol / cumVol), cumVol, lastQuoteTicks, TickFlags.ConsolidatedOHLC), 0);
                }
                finally
                {
                    SymbolLock.ExitReadLock();
                }

                if ((TickPages - 1) <= _TempTicksPages.Count || ((double)_TempTicksPages.Count / (double)TickPages) > .90)
                {
                    DiscardTempTicks();
                    return false;
                }

                SymbolLock.EnterWriteLock();
                try
                {
                    CopyTempToCurrent();
                }
                finally
                {
                    SymbolLock.ExitWriteLock();
                }

                return true;
            }
        }

        /// <summary>
        /// returns the oldest gap in data according to the passed in timeframe.  Returns 0 if there are no gaps found
        /// uses the passed in ending date as the limit
        /// </summary>
        /// <returns></returns>
        public DateTime GetOldestDataGap(TimeFrame PassedTF, DateTime CutoffDate)
        {
            // Searches for a gap without merging. The result is MaxValue when no gap qualifies, or
            // MinValue when the store is closed or an error was logged.
            ChartExtendedHoursDisplay ti = CHECK_PremarketGap ? ChartExtendedHoursDisplay.Show : ChartExtendedHoursDisplay.None;
            return DoBackfillMerge(PassedTF, null, 0, CancellationToken.None, true, CutoffDate.Ticks, ti);
        }

        internal class BackfillTaskParam
        {
            public TickQuote[] BFTicks;
            public TimeFrame TF;
            public int NumDays;

            public BackfillTaskParam(TimeFrame tf, TickQuote[] bfticks, int numdays)
            {
                // The timeframe is copied so the task works with its own instance.
                TF = tf.Copy();
                BFTicks = bfticks;
                NumDays = numdays;
            }
        }

        /// <summary>
        /// A stretch of time with no ticks, narrowed to whole minutes.
        /// </summary>
        private struct DataGap
        {
            public long StartTime;
            public long EndTime;
            public DataGap(long starttime, long endtime)
            {
                StartTime = starttime;
                EndTime = endtime;
                // The end is rounded down and the start up to whole minutes; example: 10:00:30 to
                // 10:05:45 becomes 10:01 to 10:05. A gap inside one minute ends up with its start
                // after its end.
                EndTime = EndTime / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute;
                StartTime = (StartTime + TimeSpan.TicksPerMinute - 1) / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute;
            }

            public override string ToString()
            {
                // Shows the gap shifted by a fixed five hours. A bound out of DateTime's range,
                // such as start 0 minus five hours, throws and is shown as "***".
                try
                {
                    return string.Format("from {0} to {1}", new DateTime(StartTime).AddHours(-5), new DateTime(EndTime).AddHours(-5));
                }
                catch
                {
                    return "***";
                }
            }
        }

        /// <summary>
        /// One daily trading window: from the previous day's rollover to one tick before this day's
        /// rollover, in UTC ticks.
        /// </summary>
        private struct RolloverGap
        {
            public long From;
            public long To;

            public RolloverGap(long from, long to)
            {
                From = from;
                To = to;
            }
            public override string ToString()
            {
                try
                {
                    return string.Format("Gap from {0} to {1}", new DateTime(From), new DateTime(To));
                }
                catch
                {
                    return "***";
                }
            }
        }

        /// <summary>
        /// Takes the existing ticks and the passed in backfilled ones and merges them together, throwing out any duplicates and filling in gaps with the backfilled ticks
        /// </summary>
        /// <param name="IPassedBFTicks">backfilled ticks to merge into the existing ticks</param>
        /// <returns>DateTime.MaxValue when the merged data replaced the current data; when only looking for the oldest gap, the start of that gap</returns>
        private DateTime DoBackfillMerge(TimeFrame PassedTF, IList<TickQuote> IPassedBFTicks, int NumDays, CancellationToken cancelToken,
            bool DoOldestGapOnly = false, long CutoffTicks = 0, ChartExtendedHoursDisplay Extended = ChartExtendedHoursDisplay.None)
        {
            // Changes below are written into this array, not into the caller's list.
            var BFTicks = IPassedBFTicks != null ? IPassedBFTicks.ToArray() : null;
            if (BFTicks == null)
                BFTicks = new TickQuote[0];
            OldestBackfilledIndex = -1;
            // Backfilled ticks more than two minutes past the synchronized clock are dropped
            // below.
            long maxTickTime = MTUtil.UtcNowSynced.AddMinutes(2).Ticks;

            if (!SData.Current.IsOpen)
                return DateTime.MinValue;
            if (PassedTF == null)
                throw new ArgumentNullException("PassedTF", "Passed Timeframe cannot be null");
            // A copy is used because tzCalcDate is changed below while the rollover windows are
            // built.
            var TF = PassedTF.Copy();

            // the last backfilled minute may be a consolidated OHLC minute that is partly stored already - remove the stored volume from it
            if (BFTicks.Length >= 5 && NumTicks > 0)
            {
                int lastIdx = BFTicks.Length - 1;
                long lastMinute = BFTicks[lastIdx].QuoteTimeTicks / TimeSpan.TicksPerMinute;
                var current = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);
                // Only when the newest stored tick is in the same minute as the last backfilled
                // tick: the volume already stored for that minute is summed.
                if (current[current.Count - 1].QuoteTimeTicks / TimeSpan.TicksPerMinute == lastMinute)
                {
                    double storedVol = 0;
                    int j = current.Count - 1;
                    while (j >= 0 && current[j].QuoteTimeTicks / TimeSpan.TicksPerMinute == lastMinute)
                    {
                        storedVol += current[j].Volume;
                        j--;
                    }
                    // Applies when the last four backfilled ticks are exactly one minute's OHLC
                    // group. The volume not yet stored is split across them; example: 4 × 250 =
                    // 1000 with 400 stored → 600 → 150 each. When all four prices are equal, one
                    // tick carries the volume and the others are dropped; with no volume left, all
                    // four are dropped. A zero time marks a tick to skip.
                    if (BFTicks[lastIdx - 1].QuoteTimeTicks / TimeSpan.TicksPerMinute == lastMinute &&
                        BFTicks[lastIdx - 2].QuoteTimeTicks / TimeSpan.TicksPerMinute == lastMinute &&
                        BFTicks[lastIdx - 3].QuoteTimeTicks / TimeSpan.TicksPerMinute == lastMinute &&
                        BFTicks[lastIdx - 4].QuoteTimeTicks / TimeSpan.TicksPerMinute != lastMinute &&
                        BFTicks[lastIdx - 1].IsOHLC)
                    {
                        double vol = BFTicks[lastIdx - 3].Volume + BFTicks[lastIdx - 2].Volume + BFTicks[lastIdx - 1].Volume + BFTicks[lastIdx].Volume;
                        vol = Math.Max(0, vol - storedVol);
                        BFTicks[lastIdx - 3].Volume = Math.Floor(vol / 4);
                        BFTicks[lastIdx - 2].Volume = Math.Floor(vol / 4);
                        BFTicks[lastIdx - 1].Volume = Math.Floor(vol / 4);
                        BFTicks[lastIdx].Volume = vol - 3 * Math.Floor(vol / 4);
                        if (BFTicks[lastIdx].Price == BFTicks[lastIdx - 1].Price && BFTicks[lastIdx].Price == BFTicks[lastIdx - 2].Price && BFTicks[lastIdx].Price == BFTicks[lastIdx - 3].Price)
                        {
                            BFTicks[lastIdx].Volume = vol;
                            BFTicks[lastIdx - 3].QuoteTimeTicks = 0;
                            BFTicks[lastIdx - 2].QuoteTimeTicks = 0;
                            BFTicks[lastIdx - 1].QuoteTimeTicks = 0;
                        }
                        if (vol == 0)
                        {
                            BFTicks[lastIdx - 3].QuoteTimeTicks = 0;
                            BFTicks[lastIdx - 2].QuoteTimeTicks = 0;
                            BFTicks[lastIdx - 1].QuoteTimeTicks = 0;
                            BFTicks[lastIdx].QuoteTimeTicks = 0;
                        }
                        else
                        {
                            // Surviving ticks are moved to the first four 100-ns ticks of the
                            // minute, keeping their order.
                            if (BFTicks[lastIdx - 3].QuoteTimeTicks != 0) BFTicks[lastIdx - 3].QuoteTimeTicks = lastMinute * TimeSpan.TicksPerMinute;
                            if (BFTicks[lastIdx - 2].QuoteTimeTicks != 0) BFTicks[lastIdx - 2].QuoteTimeTicks = lastMinute * TimeSpan.TicksPerMinute + 1;
                            if (BFTicks[lastIdx - 1].QuoteTimeTicks != 0) BFTicks[lastIdx - 1].QuoteTimeTicks = lastMinute * TimeSpan.TicksPerMinute + 2;
                            BFTicks[lastIdx].QuoteTimeTicks = lastMinute * TimeSpan.TicksPerMinute + 3;
                        }
                    }
                }
            }

            bool problemReported = false;
            int numDays;
            // A merge covers NumDays + 1 days; a gap search covers the days back to the cutoff
            // plus one, capped at MaxStoredDays. Example: cutoff 3.5 days ago → 4 days.
            if (!DoOldestGapOnly)
                numDays = NumDays + 1;
            else
                numDays = (int)Math.Min(SData.Current.MaxStoredDays, (DateTime.Now.Ticks - CutoffTicks) / TimeSpan.TicksPerDay + 1);

            // Pads the window count for non-trading days; example: numDays 10 with MaxStoredDays
            // 100 → 50 × 10 / 100 + 4 = 9.
            int extraDays = AllowForWeekendsAndHolidays * numDays / SData.Current.MaxStoredDays + 4;
            var rollovers = new List<RolloverGap>(Math.Max(1, numDays + extraDays));
            var offsets = new TimeOffset[1];
            if (DoOldestGapOnly)
                offsets = MTUtil.CalcTimeOffsets(MTUtil.UtcNowSynced, numDays, TF, Extended, MTUtil.TICKSPERMINUTE, false);
            // Builds numDays + extraDays + 1 daily windows, ending two calendar days after today.
            // tzCalcDate is set before each UTCRollover read, since the rollover is read for that
            // date.
            var day = MTUtil.UtcNowSynced.AddDays(-(numDays + extraDays) + 2).Date;
            for (int i = 1; i < numDays + extraDays + 2; i++)
            {
                TF.tzCalcDate = day.AddDays(-1);
                var prevRollover = TF.UTCRollover;
                TF.tzCalcDate = day;
                var rollover = TF.UTCRollover;
                rollovers.Add(new RolloverGap(day.Add(prevRollover).AddDays(-1).Ticks, day.Add(rollover).Ticks - 1));
                day = day.AddDays(1);
            }
            cancelToken.ThrowIfCancellationRequested();

            long lastTickTime = 0;
            int rolloverIdx = 0;
            // Two ticks more than a minute apart inside one window leave a gap between them.
            const long maxTickSpacing = TimeSpan.TicksPerMinute - 1;
            try
            {
                try
                {
                    var gaps = new List<DataGap>(1000);
                    int tickIdx = 0;
                    bool newSession = true;
                    if (!SData.Current.IsOpen)
                        return DateTime.MinValue;
                    var existing = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);
                    int numExisting = NumTicks;
                    // Gaps starting within the last 2.5 minutes do not count in the gap search.
                    long recentCutoff = MTUtil.UtcNowSynced.AddMinutes(-2.5).Ticks;
                    // With no ticks at all, the gap search reports the moment just after the
                    // cutoff.
                    if (existing.Count == 0 && DoOldestGapOnly)
                        return new DateTime(CutoffTicks + 1);
                    int checkedGaps = 0;
                    int offsetIdx = 0;

                    // find the gaps in the existing data
                    if (numExisting == 0)
                        gaps.Add(new DataGap(0, long.MaxValue));
                    else
                    {
                        while (tickIdx < numExisting)
                        {
                            var tick = existing[tickIdx];
                            if (!tick.IsDeleted)
                            {
                                // Closes each window that ends before this tick: its tail after
                                // the last tick becomes a gap, or the whole window when no tick
                                // fell in it.
                                while (rolloverIdx < rollovers.Count && tick.QuoteTimeTicks > rollovers[rolloverIdx].To)
                                {
                                    if (lastTickTime >= rollovers[rolloverIdx].From && lastTickTime <= rollovers[rolloverIdx].To)
                                        gaps.Add(new DataGap(lastTickTime + 1, rollovers[rolloverIdx].To));
                                    else
                                        gaps.Add(new DataGap(rollovers[rolloverIdx].From, rollovers[rolloverIdx].To));
                                    rolloverIdx++;
                                    newSession = true;
                                }
                                if (rolloverIdx >= rollovers.Count)
                                    break;
                                // Ticks before the current window's start are skipped.
                                if (tick.QuoteTimeTicks < rollovers[rolloverIdx].From)
                                {
                                    tickIdx++;
                                    continue;
                                }
                                // The first tick of a window leaves a gap from the window's start
                                // up to it.
                                if (newSession)
                                {
                                    gaps.Add(new DataGap(rollovers[rolloverIdx].From, tick.QuoteTimeTicks - 1));
                                    newSession = false;
                                }
                                else if (tick.QuoteTimeTicks - lastTickTime > maxTickSpacing)
                                {
                                    gaps.Add(new DataGap(lastTickTime + 1, tick.QuoteTimeTicks - 1));
                                }
                                lastTickTime = tick.QuoteTimeTicks;
                            }
                            tickIdx++;
                            // In search mode, new gaps are checked against the session offsets as
                            // they appear. The first gap that overlaps a session, starts before
                            // recentCutoff and ends after the cutoff is returned at once;
                            // offsetIdx only moves forward.
                            if (DoOldestGapOnly && checkedGaps != gaps.Count)
                            {
                                for (int g = checkedGaps; g < gaps.Count; g++)
                                {
                                    long gapEnd = gaps[g].EndTime;
                                    long gapStart = gaps[g].StartTime;
                                    while (offsetIdx < offsets.Length && gapStart > offsets[offsetIdx].OrigTo) offsetIdx++;
                                    if (offsetIdx < offsets.Length && gapStart < recentCutoff && gapEnd > offsets[offsetIdx].OrigFrom && gapEnd > CutoffTicks)
                                        return new DateTime(gapStart);
                                }
                                checkedGaps = gaps.Count;
                            }
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        // Windows after the last tick become gaps: the tail of the current window,
                        // then every remaining window whole.
                        while (rolloverIdx < rollovers.Count)
                        {
                            if (lastTickTime >= rollovers[rolloverIdx].From && lastTickTime <= rollovers[rolloverIdx].To)
                                gaps.Add(new DataGap(lastTickTime, rollovers[rolloverIdx].To));
                            else
                                gaps.Add(new DataGap(rollovers[rolloverIdx].From, rollovers[rolloverIdx].To));
                            rolloverIdx++;
                        }
                        if (DoOldestGapOnly && checkedGaps != gaps.Count)
                        {
                            for (int g = checkedGaps; g < gaps.Count; g++)
                            {
                                long gapEnd = gaps[g].EndTime;
                                long gapStart = gaps[g].StartTime;
                                while (offsetIdx < offsets.Length && gapStart > offsets[offsetIdx].OrigTo) offsetIdx++;
                                if (offsetIdx < offsets.Length && gapStart < recentCutoff && gapEnd > offsets[offsetIdx].OrigFrom && gapEnd > CutoffTicks)
                                    return new DateTime(gapStart + 1);
                            }
                            checkedGaps = gaps.Count;
                        }
                    }
                    if (DoOldestGapOnly)
                        return DateTime.MaxValue;
                    if (!SData.Current.IsOpen)
                        return DateTime.MinValue;

                    // let the gap just before the current timestamp end at the first tick after it
                    if (gaps.Count > 0)
                    {
                        // Finds the last gap ending before the current quote time. When that time
                        // is less than two minutes after the gap, the gap is stretched to just
                        // before the first stored tick past its end. Example: gap ending 10:00:00,
                        // quote time 10:01:30, first later tick at 10:01:10 → the gap now ends
                        // just before 10:01:10.
                        int g = gaps.Count - 1;
                        while (g >= 0 && gaps[g].EndTime > TimeStamp.Ticks)
                            g--;
                        if (g >= 0 && g < gaps.Count)
                        {
                            var gap = gaps[g];
                            if (TimeStamp.Ticks > gap.EndTime && TimeStamp.Ticks - gap.EndTime < TimeSpan.TicksPerMinute * 2)
                            {
                                int k = existing.Count - 1;
                                while (k >= 0 && existing[k].QuoteTimeTicks > gap.EndTime)
                                    k--;
                                k++;
                                if (k < existing.Count && existing[k].QuoteTimeTicks > gap.EndTime)
                                    gap.EndTime = existing[k].QuoteTimeTicks - 1;
                            }
                            gaps[g] = gap;
                        }
                    }
                    cancelToken.ThrowIfCancellationRequested();

                    // only backfilled ticks inside a gap are used - mark the others with a zero time
                    int gapIdx = 0;
                    long prevTime = 0;
                    if (BFTicks.Length != 0)
                        prevTime = BFTicks[0].QuoteTimeTicks;
                    for (int i = 0; i < BFTicks.Length; i++)
                    {
                        var tick = BFTicks[i];
                        while (gapIdx < gaps.Count && tick.QuoteTimeTicks > gaps[gapIdx].EndTime)
                            gapIdx++;
                        // Ticks past maxTickTime are dropped.
                        if (tick.QuoteTimeTicks > maxTickTime)
                        {
                            tick.QuoteTimeTicks = 0;
                            BFTicks[i] = tick;
                        }
                        else if (gapIdx >= gaps.Count || tick.QuoteTimeTicks < gaps[gapIdx].StartTime)
                        {
                            tick.QuoteTimeTicks = 0;
                            BFTicks[i] = tick;
                        }
                        else
                        {
                            // Kept ticks must run strictly forward; a tick at or before the
                            // previous kept time is moved 1 ms after it. Example: two ticks at
                            // 10:00:00.000 → the second becomes 10:00:00.001.
                            if (tick.QuoteTimeTicks <= prevTime)
                            {
                                tick.QuoteTimeTicks = prevTime + TimeSpan.TicksPerMillisecond;
                                BFTicks[i] = tick;
                            }
                            prevTime = tick.QuoteTimeTicks;
                        }
                    }

                    int numAdded = 0;
                    lock (_TempTicksPages)
                    {
                        try
                        {
                            _NumTempTicks = 0;
                            int oldIdx = 0;
                            int newIdx = 0;
                            LastTempTick = new TickQuote();
                            int numDeleted = 0;
                            // Merges both sequences into the temp chain by time. A stored and a
                            // backfilled tick with equal time and price count as one and the
                            // stored tick is kept; on equal time, stored ticks come first. whichIf
                            // and lastTaken only describe the branch taken, for the problem
                            // report.
                            while (newIdx < BFTicks.Length || oldIdx < numExisting)
                            {
                                while (newIdx < BFTicks.Length && BFTicks[newIdx].QuoteTimeTicks == 0)
                                    newIdx++;
                                while (oldIdx < numExisting && existing[oldIdx].IsDeleted)
                                {
                                    oldIdx++;
                                    numDeleted++;
                                }
                                int lastTaken = 0;
                                int whichIf = 0;
                                bool fromBackfill = false;
                                TickQuote taken;
                                if (newIdx >= BFTicks.Length)
                                {
                                    whichIf = 1;
                                    if (oldIdx < numExisting)
                                    {
                                        lastTaken = oldIdx;
                                        taken = existing[oldIdx];
                                        oldIdx++;
                                    }
                                    else
                                        break;
                                }
                                else if (oldIdx >= numExisting)
                                {
                                    whichIf = 2;
                                    lastTaken = -newIdx;
                                    taken = BFTicks[newIdx];
                                    newIdx++;
                                    fromBackfill = true;
                                }
                                else
                                {
                                    var oldTick = existing[oldIdx];
                                    var newTick = BFTicks[newIdx];
                                    if (oldTick.QuoteTimeTicks == newTick.QuoteTimeTicks && oldTick.Price == newTick.Price)
                                    {
                                        whichIf = 13;
                                        lastTaken = oldIdx;
                                        taken = oldTick;
                                        oldIdx++;
                                        newIdx++;
                                    }
                                    else if (oldTick.QuoteTimeTicks <= newTick.QuoteTimeTicks)
                                    {
                                        whichIf = 3;
                                        lastTaken = oldIdx;
                                        taken = oldTick;
                                        oldIdx++;
                                    }
                                    else
                                    {
                                        // A backfilled OHLC tick at second 12 that is in the same
                                        // minute of the hour as the stored tick it would precede
                                        // is dropped and logged at level 20.
                                        if (newTick.IsBackfilledOHLC && newTick.QuoteTime.Second == 12 && newTick.QuoteTime.Minute == oldTick.QuoteTime.Minute)
                                        {
                                            if (MTLogging.Level(20))
                                                Trace.WriteLine($"GSM BACKFILL merge problem: NewT={newTick} OldT={oldTick}");
                                            newIdx++;
                                            continue;
                                        }
                                        whichIf = 4;
                                        lastTaken = -newIdx;
                                        taken = newTick;
                                        newIdx++;
                                        fromBackfill = true;
                                    }
                                }

                                // AddTempTick returns a message instead of throwing when a tick
                                // would go back in time.
                                string problem = AddTempTick(taken, 1);
                                if (!string.IsNullOrEmpty(problem))
                                {
                                    // only report it when the existing data itself steps back in time by 100 ms or more
                                    long maxBackstep = 0;
                                    // Finds the largest step back in time within the stored ticks.
                                    for (int j = 0; j < existing.Count - 1; j++)
                                        if (existing[j].QuoteTimeTicks > existing[j + 1].QuoteTimeTicks)
                                            maxBackstep = Math.Max(maxBackstep, existing[j].QuoteTimeTicks - existing[j + 1].QuoteTimeTicks);
                                    if (maxBackstep < TimeSpan.TicksPerMillisecond * 100)
                                        problem = null;
                                }
                                // Records where the first backfilled tick landed in the temp chain
                                // and counts backfilled ticks taken.
                                if (fromBackfill)
                                {
                                    if (OldestBackfilledIndex == -1)
                                        OldestBackfilledIndex = _NumTempTicks - 1;
                                    numAdded++;
                                }
                                // Reported once per merge: the stored ticks are validated, the
                                // store is flagged to validate and consolidate on its next start,
                                // and the gaps, stored ticks and backfilled ticks are dumped in
                                // roughly 1 MB chunks. Under a debugger this asserts; otherwise
                                // the error is logged and shown to the user.
                                if (!problemReported && problem != null)
                                {
                                    MTLogging.MaxFileSize = 50000000;
                                    bool existingValid = ValidateData(false);
                                    if (!existingValid && _MMF != null)
                                        _MMF.ValidateOnStartup = true;
                                    problemReported = true;
                                    var sb = new StringBuilder();
                                    sb.AppendFormat("\r\n--- PROBLEM NewT={0}/{1}, OldT={2}/{3}, LastTaken={4}, WhichIf={5} isExistngDataValid={6} {7} ---\r\n", newIdx, BFTicks.Length, oldIdx, numExisting, lastTaken, whichIf, existingValid, problem);
                                    sb.Append("\r\n ------------------------------- GAPS ---------------------------------");
                                    for (int g = 0; g < gaps.Count; g++)
                                    {
                                        sb.AppendFormat("\r\n#{0} {1}", g, gaps[g].ToString());
                                        if (sb.Length > 1000000)
                                        {
                                            Trace.WriteLine(sb.ToString());
                                            sb.Clear();
                                        }
                                    }
                                    sb.Append("\r\n ------------------------------- END of GAPS ---------------------------------");
                                    sb.Append("\r\n ------------------------------- Old Data ---------------------------------");
                                    for (int j = 0; j < numExisting; j++)
                                    {
                                        var t = existing[j];
                                        if (t.QuoteTimeTicks == 0)
                                            sb.AppendFormat("\r\n#{0}, ticks={1}, DT={2}, Price={3}, Vol={4} Fl={5}", j, t.QuoteTimeTicks, t.QuoteTime, t.Price, t.Volume, (int)t.Flags);
                                        else
                                            sb.AppendFormat("\r\n#{0}, ticks={1}, DT={2}, Fl={3}, Last={4}", j, t.QuoteTimeTicks, t.QuoteTime, (int)t.Flags, t.Price);
                                        if (sb.Length > 1000000)
                                        {
                                            Trace.WriteLine(sb.ToString());
                                            sb.Clear();
                                        }
                                    }
                                    sb.Append("\r\n ------------------------------- End of Old Data ---------------------------------");
                                    sb.Append("\r\n ------------------------------- New Data ---------------------------------");
                                    sb.AppendFormat("\r\nNewP = {1}, BFTicks.Count={0}", BFTicks.Length, newIdx);
                                    for (int j = 0; j < BFTicks.Length; j++)
                                    {
                                        var t = BFTicks[j];
                                        int zeroStart = j;
                                        while (j < BFTicks.Length && t.QuoteTimeTicks == 0)
                                        {
                                            j++;
                                            if (j < BFTicks.Length)
                                                t = BFTicks[j];
                                        }
                                        if (zeroStart != j)
                                            sb.AppendFormat("\r\n#{0}-{1} - zeros", zeroStart, j - 1);
                                        if (j < BFTicks.Length)
                                            sb.AppendFormat("\r\n#{0}, ticks={1}, DT={2}, Price={3}", j, t.QuoteTimeTicks, t.QuoteTime, t.Price);
                                        if (sb.Length > 1000000)
                                        {
                                            Trace.WriteLine(sb.ToString());
                                            sb.Clear();
                                        }
                                    }
                                    sb.Append("\r\n ------------------------------- End of New Data ---------------------------------");
                                    sb.AppendFormat("\r\n--- PROBLEM NewT={0}/{1}, OldT={2}/{3}, LastTaken={4}, WhichIf={5} isExistngDataValid={6} {7} ---\r\n", newIdx, BFTicks.Length, oldIdx, numExisting, lastTaken, whichIf, existingValid, problem);
                                    Trace.WriteLine(sb.ToString());
                                    if (Debugger.IsAttached)
                                        Trace.Assert(false, problem);
                                    else
                                    {
                                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, problem);
                                        string userMessage = ScriptPrompt.AppName + " has detected corruption in the stored quote data. This can occur if the program was not properly shut down previously.  The issue should be automatically fixed next time " + ScriptPrompt.AppName + " starts up. Please restart the program.";
                                        if (_MMF != null)
                                            _MMF.ConsolidateOnStartup = true;
                                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser, userMessage);
                                    }
                                }
                            }
                            if (numDeleted != 0)
                            {
                                if (MTLogging.Level(10))
                                    Trace.WriteLine($"BACKFILL merge - deleted ticks removed: {numDeleted}");
                            }
                            if (ValidateMergeData && !ValidateTempTicks("0", true))
                            {
                                Trace.WriteLine($"DoBackfillMerge 0 Symbol={Symbol} TEMP TICK Validation FAILED.  PRE-MERGE Data Valid={ValidateData(true)}");
                                DiscardTempTicks();
                                return DateTime.MinValue;
                            }
                            // With nothing added, the stored data stays; the finally below frees
                            // the temp chain and MinValue is returned.
                            if (numAdded == 0)
                            {
                                if (MTLogging.Level(20))
                                    Trace.WriteLine("BACKFILL merge - no new ticks were added, discarding new pages, leaving data as is");
                            }
                            else
                            {
                                // The write lock covers the final checks, the catch-up of ticks
                                // added during the merge, and the swap.
                                SymbolLock.EnterWriteLock();
                                try
                                {
                                    if (ValidateMergeData && !ValidateTempTicks("1", true))
                                    {
                                        Trace.WriteLine($"DoBackfillMerge 1 Symbol={Symbol} TEMP TICK Validation FAILED.  PRE-MERGE Data Valid={ValidateData(true)}");
                                        DiscardTempTicks();
                                        return DateTime.MinValue;
                                    }
                                    // ticks that arrived while merging are appended
                                    if (numExisting < NumTicks)
                                    {
                                        // Ticks added during the merge are appended only when the
                                        // first of them is newer than the last temp tick.
                                        var firstArrived = GetTick(numExisting, true);
                                        if (LastTempTick.QuoteTimeTicks < firstArrived.QuoteTimeTicks)
                                        {
                                            // The view is widened to the new count and its cache
                                            // dropped so the added ticks are read from the store.
                                            existing.Count = NumTicks;
                                            existing.ClearCache();
                                            while (numExisting < NumTicks)
                                            {
                                                AddTempTick(existing[numExisting], 2);
                                                numExisting++;
                                            }
                                        }
                                    }
                                    if (ValidateMergeData && !ValidateTempTicks("2", true))
                                    {
                                        Trace.WriteLine($"DoBackfillMerge 2 Symbol={Symbol} TEMP TICK Validation FAILED.  PRE-MERGE Data Valid={ValidateData(true)}");
                                        DiscardTempTicks();
                                        return DateTime.MinValue;
                                    }
                                    // After the swap the temp list is empty, so the finally below
                                    // has nothing to free.
                                    CopyTempToCurrent();
                                    return DateTime.MaxValue;
                                }
                                finally
                                {
                                    SymbolLock.ExitWriteLock();
                                }
                            }
                        }
                        finally
                        {
                            // Runs on every exit from the temp block; any temp pages left by a
                            // no-op, a failed check or an exception are freed under the write
                            // lock.
                            if (_NumTempTicks > 0 || _TempTicksPages.Count > 0)
                            {
                                SymbolLock.EnterWriteLock();
                                try
                                {
                                    if (_TempTicksPages.Count > 0)
                                        _MMF.EmptyPage(_TempTicksPages[0], 0);
                                    _TempTicksPages.Clear();
                                    _NumTempTicks = 0;
                                }
                                finally
                                {
                                    SymbolLock.ExitWriteLock();
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation and other errors are logged with different severities, and
                    // MinValue is returned.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, string.Format("DoBackfillMerge- {1} - ERROR: {0}", ex.Message, Symbol), null, null, "DoBackfillMerge");
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("DoBackfillMerge- {1} - ERROR: {0}", ex.Message, Symbol), null, ex, "DoBackfillMerge");
                }
            }
            finally
            {
                // Runs on every exit, so a cancelled token is rethrown to the caller even after it
                // was logged here, and even after a completed swap.
                cancelToken.ThrowIfCancellationRequested();
            }
            return DateTime.MinValue;
        }

        public event EventHandler TimeframeIDChanged;
        /// <summary>
        /// Raised on a task rather than on the setter's thread.
        /// </summary>
        private void OnTimeframeIDChanged() => Task.Factory.StartNew(() => TimeframeIDChanged?.Invoke(this, EventArgs.Empty)).LogExceptions();
        /// <summary>
        /// Reading falls back to DefaultTimeFrameID. Writing the default stores null, so the symbol
        /// follows later changes of the default. For symbols starting with '#', a value other than
        /// "247" or "FOREX" is logged with a stack trace at level 10. The change event fires only
        /// when the stored value changes.
        /// </summary>
        public override string TimeFrameID {
            get
            {
                var symTimeframeID = base.TimeFrameID;
                return string.IsNullOrEmpty(symTimeframeID) ? DefaultTimeFrameID : symTimeframeID;
            }
            set
            {
                if (value == DefaultTimeFrameID)
                    value = null;
                if (base.TimeFrameID == value)
                    return;
                if (base.Symbol[0] == '#')
                {
                    if (MTLogging.Level(10))
                    {
                        if (value != "247" && value != "FOREX")
                            Trace.WriteLine("*** WRONG TIMEFRAME for " + base.Symbol + ".  TimeFrameID OldValue=" + base.TimeFrameID + " NewValue=" + value + " STACKTRACE:\r\n" + MiscUtil.GetStackTrace(10));
                    }
                }
                base.TimeFrameID = value;
                OnTimeframeIDChanged();
            }
        }
        /// <summary>
        /// Falls back to "USMKT" when unset. The change event fires only when no explicit
        /// TimeFrameID is set, because only then does the effective timeframe change.
        /// </summary>
        public override string DefaultTimeFrameID
        {
            get => string.IsNullOrEmpty(base.DefaultTimeFrameID) ? "USMKT" : base.DefaultTimeFrameID;
            set
            {
                var old = base.DefaultTimeFrameID;
                if (old == value)
                    return;
                if (base.Symbol[0] == '#')
                {
                    if (MTLogging.Level(10))
                    {
                        if (value != "247" && value != "FOREX")
                            Trace.WriteLine("*** WRONG TIMEFRAME for " + base.Symbol + ".  DefaultTimeFrameID OldValue=" + base.DefaultTimeFrameID + " NewValue=" + value + " STACKTRACE:\r\n" + MiscUtil.GetStackTrace(10));
                    }
                }
                base.DefaultTimeFrameID = value;
                old = base.TimeFrameID;
                if (string.IsNullOrEmpty(old))
                    OnTimeframeIDChanged();
            }
        }

        /// <summary>
        /// Temp-chain index of the first backfilled tick in the latest merge, or -1.
        /// </summary>
        private long OldestBackfilledIndex = -1;
        /// <summary>
        /// Copied by a full CopyTo; no other code in this class sets it.
        /// </summary>
        public DateTime LastBidAskUpdated = default(DateTime);
        public DateTime LastBidAskSizeUpdate = default(DateTime);
        public long LastDXFeedIndex = 0;
        /// <summary>
        /// Set false to skip one update of LastHistBackfillDataDate in MergeHistBackfill; the merge
        /// sets it back to true.
        /// </summary>
        public bool SetLastHistBackfillDataDate = true;
        /// <summary>
        /// When true, MergeHistBackfill keeps daily values that HistFilterBadData would blank.
        /// </summary>
        public bool DoNotCleanData = false;


        private TimeFrame DefaultTimeframe = null;

        /// <summary>
        /// Stores one live tick and returns false when it is rejected. Without a store, only the
        /// high/low flags are set and true is returned, with no quote update. Negative volume is
        /// clamped to zero except on portfolio symbols.
        /// </summary>
        public bool AddTick(TickQuote Tick, bool ResetFirstTick = true, bool IsFirstTick = false, bool DupCheckTime = false, bool CheckForSame = true,
            bool ForceFirstTickReset=false)
        {
            // check for day high/lows
            if (Tick.Price.GreaterOrEqualTo((float)High) && !Tick.IsOHLC)
                Tick.IsHigh = true;
            // Flags a new day high at or above High, and a new day low at or below Low or while
            // Low is unset; OHLC summary ticks never get these flags.
            if ((Low == 0 || Tick.Price.LessOrEqualTo((float)Low)) && !Tick.IsOHLC)
                Tick.IsLow = true;
            if (_MMF == null)
                return true; // no caching

            if (Tick.Volume < 0 && (SymbolFlags & SymbolDataFlag.PortfolioSymbol) == 0)
                Tick.Volume = 0;
            // A zero-volume tick does not clear NextTickIsFirst unless ForceFirstTickReset asks
            // for it.
            if (Tick.Volume == 0)
                ResetFirstTick = false;
            if (ForceFirstTickReset)
                ResetFirstTick = true;
            
			SymbolLock.EnterWriteLock();
            try
            {
                if (ResetFirstTick) 
                    NextTickIsFirst = false;

                if (NumTicks > 0)
                {
                    // Reloads the cached newest tick when the tick count no longer matches it.
                    if (_lastTickNum != NumTicks - 1)
                    {
                        _lastTickNum = NumTicks - 1;
                        _lastTick = GetLastTick(_lastTickNum,noLock:true);
                    }
                    // A tick that SameAs reports as repeating the newest one is rejected.
                    if (CheckForSame && Tick.SameAs(_lastTick,IsFirstTick,DupCheckTime))
                    {
                        return false;
                    }
                    // A tick more than 1.05 s older than the newest is rejected; a smaller step
                    // back, or an equal time, is moved to 0.1 ms after the newest. Example: newest
                    // 10:00:01.000, incoming 10:00:00.500 → stored at 10:00:01.0001.
                    if (Tick.QuoteTimeTicks < (_lastTick.QuoteTimeTicks - TimeSpan.TicksPerMillisecond * 1050))
                    {
                        if (ScriptPrompt.IsCoreDeveloper || MTLogging.Level(100))
                            Trace.WriteLine($"SymbolData.AddTick({Symbol}) Tick Skipped. TIME Out of sequence: \r\n\tLastTick={_lastTick}\r\n\tNewTick={Tick}");
                        return false;
                    }
                    if (Tick.QuoteTimeTicks <= _lastTick.QuoteTimeTicks)
                    {
                        Tick.QuoteTimeTicks = _lastTick.QuoteTimeTicks + 1000; // increment if duplicates found
                    }
                }
                else if (Tick.Price == 0 && Tick.Bid == 0 && Tick.Ask == 0)
                    return false;

                // A new page is needed when there is none yet or the last one is full.
                if (TickPages == 0 || NumTicks == TickPages * _MMF.TicksPerPage)
                {
                    // if we have filled 20,000 pages, remove the first 2,000
                    if (TickPages >= 20000)
                    {
                        // Each emptied page takes TicksPerPage ticks off NumTicks, so the oldest
                        // 2,000 pages' ticks are gone.
                        int remove_count = Math.Max(1, 2000);
                        for (int i = 0; i < remove_count; i++)
                            _MMF.EmptyPage(PageMap[i], 1);
                        // copy is fast here, we just change the tickpage at index 0 to be the one formerly at 0+remove_count and repeat for all
                        Array.Copy(PageMap, remove_count, PageMap, 0, 20000 - remove_count);
                        TickPages -= remove_count;
                        NumTicks -= remove_count * _MMF.TicksPerPage;
                    }
                        

                    // The new page is created knowing its predecessor, and the predecessor's next
                    // link is pointed at it, keeping the chain walkable in both directions.
                    int prevpage = (TickPages > 0) ? PageMap[TickPages - 1] : 0;
                    PageMap[TickPages] = _MMF.NewPage(PageFlags.TickData, prevpage);
                    if (TickPages > 0)
                    {
                        _MMF.UpdatePageNext(this, PageMap[TickPages - 1], PageMap[TickPages]);
                    }
                    TickPages++;
                    // Saves the record so the new page map persists.
                    _MMF.SaveSymbolData(this);
                }
                // now add the tick
                _MMF.AddTickToPage(this, PageMap[TickPages - 1], NumTicks - (TickPages - 1) * _MMF.TicksPerPage, Tick);
                NumTicks++;
                _lastTickNum = NumTicks - 1;
                _lastTick = Tick;
            }
            finally
            {
                SymbolLock.ExitWriteLock();
            }

            // The quote is updated after the lock is released, only for ticks that were stored.
            UpdateFullQuoteWithTick(Tick);

            return true;
        }

        /// <summary>
        /// return the last tick for the symbol
        /// </summary>
        /// <returns></returns>
        public TickQuote GetLastTick()
        {
            // An empty default tick stands for "no ticks"; its QuoteTimeTicks is 0.
            if (NumTicks == 0)
                return new TickQuote();
            return GetLastTick(Int64.MaxValue);
        }

        /// <summary>
        /// return the last legal tick
        /// </summary>
        /// <param name="tickIndex"></param>
        /// <returns></returns>
        public TickQuote GetLastTick(long tickIndex,bool noLock=false)
        {
            // Int64.MaxValue means the newest tick. From the given index it walks back over
            // deleted ticks; example: ticks 98 and 99 deleted → a call for 99 returns 97. When
            // every tick down to 0 is deleted, tick 0 is returned as is. An index outside the
            // stored range throws ArgumentOutOfRangeException.
            if (_MMF == null)
                return new TickQuote();

            if (!noLock)
                SymbolLock.EnterReadLock();
            try
            {
                TickQuote ret;
                do
                {
                    if (tickIndex == Int64.MaxValue)
                        tickIndex = NumTicks - 1;
                    if (tickIndex >= NumTicks || tickIndex < 0)
                    {
                        var ex = new ArgumentOutOfRangeException("tickIndex", string.Format("tick index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", tickIndex, NumTicks, Symbol));
                        ex.Source = "SymbolData.GetTick";
                        throw ex;
                    }

                    int pages = 0;
                    int offset = 0;
                    try
                    {

                        pages = (int)(tickIndex / _MMF.TicksPerPage);
                        offset = (int)(tickIndex - (long)pages * (long)_MMF.TicksPerPage);
                    }
                    catch (Exception ex)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("GETLASTTICK error tickIndex = {0}, NumTicks = {1} Ex={2}", tickIndex, NumTicks, ex.Message));
                    }

                    ret = _MMF.GetTickFromPage(this, PageMap[pages], offset);
                    tickIndex--;
                } while (ret.IsDeleted && tickIndex >= 0);
                return ret;
            }
            finally
            {
                if (!noLock)
                    SymbolLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same backward walk, but returns the index of the first non-deleted tick at or below
        /// tickIndex, or -1 when all of them are deleted or there is no store.
        /// </summary>
        public int GetLastTickIndex(int tickIndex, bool noLock = false)
        {
            if (_MMF == null)
                return -1;
            if (!noLock)
                SymbolLock.EnterReadLock();
            try
            {
                TickQuote ret;
                int retidx=-1;
                do
                {
                    if (tickIndex >= NumTicks || tickIndex < 0)
                    {
                        var ex = new ArgumentOutOfRangeException("tickIndex", string.Format("tick index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", tickIndex, NumTicks, Symbol));
                        ex.Source = "SymbolData.GetTick";
                        throw ex;
                    }
                    int pages = 0;
                    int offset = 0;
                    try
                    {
                        pages = tickIndex / _MMF.TicksPerPage;
                        offset = tickIndex - pages * _MMF.TicksPerPage;
                    }
                    catch (Exception ex)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("GETLASTTICK error tickIndex = {0}, NumTicks = {1} Ex={2}", tickIndex, NumTicks, ex.Message));
                    }

                    ret = _MMF.GetTickFromPage(this, PageMap[pages], offset);
                    retidx = tickIndex;
                    tickIndex--;
                } while (ret.IsDeleted && tickIndex >= 0);
                if (ret.IsDeleted)
                    retidx = -1;
                return retidx;
            }
            finally
            {
                if (!noLock)
                    SymbolLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the oldest non-deleted tick, or an empty tick when none are stored.
        /// </summary>
        public TickQuote GetFirstTick()
        {
            if (NumTicks == 0)
                return new TickQuote();
            return GetFirstTick(0);
        }

        /// <summary>
        /// Walks forward over deleted ticks from tickIndex; when all remaining ticks are deleted,
        /// the last one is returned as is.
        /// </summary>
        public TickQuote GetFirstTick(long tickIndex, bool noLock = false)
        {
            if (_MMF == null)
                return new TickQuote();

            if (!noLock)
                SymbolLock.EnterReadLock();
            try
            {
                TickQuote ret;
                do
                {
                    if (tickIndex >= NumTicks || tickIndex < 0)
                    {
                        var ex = new ArgumentOutOfRangeException("tickIndex", string.Format("tick index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", tickIndex, NumTicks, Symbol));
                        ex.Source = "SymbolData.GetTick";
                        throw ex;
                    }

                    var pages = (int)(tickIndex / _MMF.TicksPerPage);
                    var offset = (int)(tickIndex - (long)pages * (long)_MMF.TicksPerPage);

                    ret = _MMF.GetTickFromPage(this, PageMap[pages], offset);

                    tickIndex++;
                } while (ret.IsDeleted && tickIndex < NumTicks);
                return ret;
            }
            finally
            {
                if (!noLock)
                    SymbolLock.ExitReadLock();
            }
        }

        /// <summary>
        /// return the tick at a particular index
        /// </summary>
        /// <param name="tickIndex"></param>
        /// <returns></returns>
        public TickQuote GetTick(long tickIndex, bool noLock = false)
        {
            if (_MMF == null)
                return new TickQuote();

            if (!noLock)
                SymbolLock.EnterReadLock();
            try
            {
                if (tickIndex >= NumTicks || tickIndex < 0)
                {
                    var ex = new ArgumentOutOfRangeException("tickIndex", string.Format("tick index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", tickIndex, NumTicks, Symbol));
                    ex.Source = "SymbolData.GetTick";
                    throw ex;
                }

                var pages = (int)(tickIndex / _MMF.TicksPerPage);
                var offset = (int)(tickIndex - (long)pages * (long)_MMF.TicksPerPage);

                return _MMF.GetTickFromPage(this, PageMap[pages], offset);
            }
            finally
            {
                if (!noLock)
                    SymbolLock.ExitReadLock();
            }
        }

        /// <summary>
        /// get start thru end ticks
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public TickQuote[] GetTicks(long startIndex, long endIndex, bool noLock=false)
        {
            if (_MMF == null)
                return null;

            if (startIndex >= NumTicks || startIndex < 0)
            {
                var ex = new ArgumentOutOfRangeException("startIndex", string.Format("start index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", startIndex, NumTicks, Symbol));
                ex.Source = "SymbolData.GetTicks";
                throw ex;
            }
            if (endIndex < startIndex || endIndex >= NumTicks)
            {
                var ex = new ArgumentOutOfRangeException("endIndex", string.Format("end index ({0}) is greater than number of ticks({1}) for {2}", endIndex, NumTicks, Symbol));
                ex.Source = "SymbolData.GetTicks";
                throw ex;
            }
            var ret = new TickQuote[endIndex-startIndex+1];

            CopyTicks(startIndex, endIndex, ret,0,noLock);
            return ret;
        }


        /// <summary>
        /// Copies the inclusive range into ToArray from startTo, one page per pass. Example: 1000
        /// per page, ticks 950 to 2050 → 950–999, then 1000–1999, then 2000–2050. Without a store
        /// it does nothing.
        /// </summary>
        public void CopyTicks(long startIndex, long endIndex, TickQuote[] ToArray, long startTo,bool noLock=false)
        {
            if (_MMF == null)
                return;

            if (startIndex >= NumTicks || startIndex < 0)
            {
                var ex = new ArgumentOutOfRangeException("startIndex", string.Format("start index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", startIndex, NumTicks, Symbol));
                ex.Source = "SymbolData.GetTicks";
                throw ex;
            }
            if (endIndex < startIndex || endIndex >= NumTicks)
            {
                var ex = new ArgumentOutOfRangeException("endIndex", string.Format("end index ({0}) is greater than number of ticks({1}) for {2}", endIndex, NumTicks, Symbol));
                ex.Source = "SymbolData.GetTicks";
                throw ex;
            }
            if (startTo + endIndex - startIndex + 1 > ToArray.Length)
            {
                var ex = new ArgumentOutOfRangeException("startTo", string.Format("the ToArray too short - {0} needs to be {1}", ToArray.Length, startTo + endIndex - startIndex + 1));
                ex.Source = "SymbolData.GetTicks";
                throw ex;
            }

            int pagePos = (int)startTo;
            long beginStartIndex = startIndex;

            long loopCount = 0;
            int initToArrayLength = -1;   // for error logging
            int firstPage = 0;
            int lastPage = (int)(endIndex / _MMF.TicksPerPage);
            if (!noLock)
                SymbolLock.EnterReadLock();
            try
            {
                do
                {
                    loopCount++;
                    firstPage = (int)(startIndex / _MMF.TicksPerPage);

                    var firstOffset = (int)(startIndex - (long)firstPage * (long)_MMF.TicksPerPage);
                    long lastOffset;
                    if (firstPage == lastPage)
                    {
                        lastOffset = endIndex;
                    }
                    else
                    {
                        lastOffset = (firstPage + 1) * _MMF.TicksPerPage - 1;
                    }
                    initToArrayLength = ToArray.Length;
                    // The last offset passed is relative to the page; lastOffset itself holds an
                    // absolute tick index.
                    var _ = _MMF.GetTicksFromPage(this, PageMap[firstPage], firstOffset, (int)(lastOffset - (long)firstPage * _MMF.TicksPerPage), ref ToArray, pagePos);
                    pagePos += (int)(lastOffset + 1 - startIndex);
                    startIndex = lastOffset + 1;
                    if (firstPage == lastPage)
                        return;
                } while (firstPage != lastPage);
            }
            catch (Exception ex)
            {
                // When the store has been closed, the error is swallowed and the method just
                // returns; otherwise it is logged and rethrown with its original stack.
                if (!_MMF.IsOpen)
                    return;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, $"SymbolData.CopyTicks for {Symbol} ERROR error loopCount={loopCount}, firstPage={firstPage} lastPage={lastPage}, initStartIndex={beginStartIndex}, startIndex={startIndex}, endIndex={endIndex}, initToArrayLength={initToArrayLength}, startTo={startTo}, noLock={noLock}");
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            finally
            {
                if (!noLock)
                    SymbolLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Newest tick of the temp chain, or an empty tick when the chain is empty or there is no
        /// store.
        /// </summary>
        public TickQuote GetLastTempTick()
        {
            if (_MMF == null)
                return new TickQuote();

            if (_NumTempTicks == 0)
                return new TickQuote();

            var pagenum = (_NumTempTicks - 1) / _MMF.TicksPerPage;
            var page = (_NumTempTicks - 1) - pagenum * _MMF.TicksPerPage;
            return _MMF.GetTickFromPage(this, _TempTicksPages[pagenum], page);
        }

        /// <summary>
        /// Appends a tick to the temp chain. Callers hold the _TempTicksPages lock. A tick older
        /// than the previous one is not added, and a message naming debug is returned instead;
        /// equal times are accepted. The first call allocates the chain's first page.
        /// </summary>
        public string AddTempTick(TickQuote Tick,int debug)
        {
            if (_MMF == null)
                return null;

            if (LastTempTick.QuoteTimeTicks != 0)
            {
                if (LastTempTick.QuoteTimeTicks > Tick.QuoteTimeTicks)
                {
                    return string.Format("ADDTEMPTICK OUT OF SEQUENCE {0}: Symbol={1} Previous={2} {3} Current={4} {5}  APP VER: {6}", debug, Symbol, LastTempTick.QuoteTime, LastTempTick.QuoteTimeTicks, Tick.QuoteTime, Tick.QuoteTimeTicks, _MMF.AppVersion);
                }
            }
            LastTempTick = Tick;

            if (_TempTicksPages.Count == 0)
            {
                _TempTicksPages.Add(_MMF.NewPage(PageFlags.TickData, 0));
                _NumTempTicks = 0;
            }
            // Free slots on the last temp page; example: 1000 per page, 2 pages, 2000 ticks → 0,
            // so a new linked page is added.
            var numTicksLeft = (_MMF.TicksPerPage - (_NumTempTicks - (_TempTicksPages.Count - 1) * _MMF.TicksPerPage));
            if (numTicksLeft == 0)
            {
                int prevpage = _TempTicksPages[_TempTicksPages.Count - 1];
                _TempTicksPages.Add(_MMF.NewPage(PageFlags.TickData, prevpage));
                _MMF.UpdatePageNext(this, prevpage, _TempTicksPages[_TempTicksPages.Count - 1]);
                numTicksLeft = _MMF.TicksPerPage;
            }
            _MMF.AddTickToPage(this, _TempTicksPages[_TempTicksPages.Count - 1], _NumTempTicks - (_TempTicksPages.Count - 1) * _MMF.TicksPerPage, Tick);
            _NumTempTicks++;

            return null;
        }

        /// <summary>
        /// Replaces the stored tick chain with the temp chain: the old chain is emptied through its
        /// first page, and the temp pages and count are adopted. Callers hold SymbolLock's write
        /// lock. _lastTickNum is set to 0 so AddTick reloads its cached newest tick.
        /// </summary>
        public void CopyTempToCurrent()
        {
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("COPYTEMPTOCURRENT {0} NumTicks was: {1}, Now: {2}", Symbol, NumTicks, _NumTempTicks));

            _lastTickNum = 0;
            if (TickPages > 0)
                _MMF.EmptyPage(PageMap[0], 0);
            PageMap[0] = 0;
            TickPages = _TempTicksPages.Count;
            NumTicks = _NumTempTicks;

            // keep the 20,000 most recent pages if there are more than that
            int indexStart = 0;
            int indexEnd = _TempTicksPages.Count;
            if (indexEnd > 20000)
            {
                indexStart = indexEnd - 20000;
                indexEnd = 20000;
            }

            for (int i = 0; i < indexEnd; i++)
                PageMap[i] = _TempTicksPages[i + indexStart];
            _TempTicksPages.Clear();
            _NumTempTicks = 0;
        }

        /// <summary>
        /// Returns true without checking unless logging level 10 is on; otherwise reports the first
        /// step back in time among the temp ticks, by assertion or as an error line.
        /// </summary>
        public bool ValidateTempTicks(string S,bool AssertOnError=true)
        {
            if (!MTLogging.Level(10))
                return true;
            Trace.WriteLine("ValidateTempTicks "+Symbol+" : " + S);
            int pagecount = _TempTicksPages.Count;
            long prevdate=0;
            TickQuote[] quotes = new TickQuote[_MMF.TicksPerPage];
            for (int i = 0; i < pagecount; i++)
            {
                int count = _NumTempTicks % _MMF.TicksPerPage;
                _MMF.GetTicksFromPage<TickQuote>(this, _TempTicksPages[i], 0, count, quotes, 0);
                for (int j = 0; j < count; j++)
                {
                    if(quotes[j].QuoteTimeTicks < prevdate)
                    {
                        string errMsg = string.Format("TEMP TICKS OUT OF SEQUENCE {3}: Symbol={0}, Previous={1} Current={2}", Symbol, new DateTime(prevdate), quotes[j].QuoteTime, S);
                        if (AssertOnError) 
                            Trace.Assert(false, errMsg);
                        else 
                            Trace.WriteLine(errMsg, "~ERR~");
                        return false;
                    }
                    prevdate = quotes[j].QuoteTimeTicks;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that daily quotes and events have positive dates in non-decreasing order and logs
        /// the first problem. The loads are undone in the finally, so the load counts stay balanced
        /// even on an early return.
        /// </summary>
        public bool ValidateHistData()
        {
            LoadHistQuotes();
            LoadHistEvents();
            try
            {
                for (int i = 0; i < HistQuotes.Count; i++)
                {
                    var day = HistQuotes[i];
                    if ((i > 0) && (day.QuoteDate < (HistQuotes[i - 1].QuoteDate)))
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                            $"Sym: {Symbol} Date sequence error {day.QuoteDate}>={HistQuotes[i - 1].QuoteDate}",
                            null, null, "DEBUG: ERROR VALIDATING HIST DATA: ");
                        return false;
                    }
                    if (day.QuoteDate <= 0)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                            $"Sym: {Symbol} Bad Date {day.QuoteDate}",
                            null, null, "DEBUG: ERROR VALIDATING HIST DATA: ");
                        return false;
                    }
                }
                for (int i = 0; i < HistEvents.Count; i++)
                {
                    var yep = HistEvents[i];
                    if ((i > 0) && (yep.EventDate < (HistEvents[i - 1].EventDate)))
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                            $"Sym: {Symbol} Event Date sequence error {yep.EventDate}>={HistEvents[i - 1].EventDate}",
                            null, null, "DEBUG: ERROR VALIDATING HIST DATA: ");
                        return false;
                    }
                    if (yep.EventDate <= 0)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                            $"Sym: {Symbol} Bad Event Date {yep.EventDate}",
                            null, null, "DEBUG: ERROR VALIDATING HIST DATA: ");
                        return false;
                    }
                }
            }
            finally
            {
                UnloadHistEvents();
                UnloadHistQuotes();
            }
            return true;
        }

        /// <summary>
        /// Checks only that stored tick times never step back, deleted ticks included. An exception
        /// while reading is logged, and the data is then reported as valid.
        /// </summary>
        public bool ValidateData(bool nolocks = false)
        {
            if (!nolocks)
                SymbolLock.EnterReadLock();
            try
            {
                try
                {
                    var originals = new VirtualTicks(this, SData.Current.TicksPerPage, noLocks: true);

                    for (int i = 1; i < originals.Count; i++)
                    {
                        if (originals[i-1].QuoteTimeTicks > originals[i].QuoteTimeTicks)
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "DEBUG: ERROR VALIDATING DATA: ");
                }
            }
            finally
            {
                if (!nolocks)
                    SymbolLock.ExitReadLock();
            }
            return true;
        }

        /// <summary>
        /// Appends a block of ticks page by page, without the ordering, duplicate or high/low
        /// checks of AddTick. The quote is updated from the final tick before the block is stored.
        /// Example: 1000 per page with 1990 stored and 25 added → 10 fill the current page and 15
        /// go on a new one.
        /// </summary>
        public void AddTickArray(TickQuote[] Ticks)
        {
            if (_MMF == null)
                return;

            UpdateFullQuoteWithTick(Ticks[Ticks.Length - 1]);

			SymbolLock.EnterWriteLock();
            try
            {
                int ticksIndex = 0;
                bool newPageAdded = false;
                while (ticksIndex < Ticks.Length)
                {
                    // check if there is enough space in the last page
                    int numTicksLeft;
                    if (TickPages == 0)
                        numTicksLeft = 0;
                    else
                        numTicksLeft = _MMF.TicksPerPage - (NumTicks - (TickPages - 1) * _MMF.TicksPerPage);

                    if (numTicksLeft == 0)
                    {
                        // add a new page
                        int prevpage = (TickPages > 0) ? PageMap[TickPages - 1] : 0;
                        PageMap[TickPages] = _MMF.NewPage(PageFlags.TickData, prevpage);
                        if (MTLogging.Level(20))
                            Trace.WriteLine($"AddTickArray - got NEW PAGE {PageMap[TickPages]} .Prev={prevpage}", "~INF~");
                        if (TickPages > 0)
                        {
                            _MMF.UpdatePageNext(this, PageMap[TickPages - 1], PageMap[TickPages]);
                            if (MTLogging.Level(20))
                                Trace.WriteLine($"AddTickArray - SET PREVPAGE {PageMap[TickPages - 1]} .Next={PageMap[TickPages]}", "~INF~");
                        }
                        TickPages++;
                        numTicksLeft = _MMF.TicksPerPage;
                        newPageAdded = true;
                    }

                    // add a block of ticks to the current page
                    int count = Math.Min(Ticks.Length - ticksIndex, numTicksLeft);
                    _MMF.AddTicksToPage(this, PageMap[TickPages - 1], NumTicks - (TickPages - 1) * _MMF.TicksPerPage, Ticks, ticksIndex, count);
                    ticksIndex += count;
                    NumTicks += count;
                }
                // The record is saved only when pages were added, because only then did the page
                // map change.
                if (newPageAdded)
                {
                    _MMF.SaveSymbolData(this);
                }
            }
            finally
            {
                SymbolLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// delete the oldest ticks up to and including tickNum
        /// </summary>
        /// <param name="tickNum"></param>
        public bool DeleteOldest(int tickNum)
        {
            // Removes tick tickNum and all older ticks and clears the backfill date range. The
            // page holding tickNum is removed whole when tickNum is that page's last slot or the
            // newest tick; otherwise its leading slots are flagged, and the page is removed if the
            // store reports it empty.
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;
            if (tickNum >= NumTicks)
            {
                var ex = new ArgumentOutOfRangeException("tickNum");
                ex.Source = "SymbolData.DeleteOldest";
                throw ex;
            }

            var deleted = false;
            lock (TickModifyLock)
            {
                SymbolLock.EnterUpgradeableReadLock();
                try
                {
                    LastBackfillDataDate = DateTime.MinValue;
                    FirstBackfillDataDate = DateTime.MinValue;
                    var lastPage = tickNum / _MMF.TicksPerPage;
                    var firstTick = lastPage * _MMF.TicksPerPage;
                    var deleteFirst = 0;
                    var deleteLast = tickNum - firstTick;
                    if (deleteLast == _MMF.TicksPerPage - 1 || tickNum == NumTicks - 1)
                    {
                        // all ticks on this page will be removed - delete the page
                        deleted = DeletePage(lastPage, deleteLast + 1);
                    }
                    else
                    {
                        var ticksToDelete = new List<int>() { };
                        for (var i = deleteFirst; i <= deleteLast; i++)
                        {
                            ticksToDelete.Add(i);
                        }
                        var numDeleted = _MMF.DeleteTicksOnPage(this, PageMap[lastPage], ticksToDelete);
                        if (numDeleted != 0)
                        {
                            deleted = true;
                            if (numDeleted < 0)
                            {
                                DeletePage(lastPage);
                            }
                        }
                    }

                    // Every older page is removed, highest index first, so each removal's shift of
                    // PageMap leaves the lower indices in place.
                    for (var i = lastPage - 1; i >= 0; i--)
                    {
                        deleted = DeletePage(i) || deleted;
                    }
                    if (deleted)
                    {
                        // The newest remaining tick is fetched after deletion, and the quote is
                        // refreshed from it only when it is not valid.
                        var lastTick = GetLastTick(Int64.MaxValue, noLock: true);
                        if (!lastTick.IsValid)
                            UpdateFromTickData(lastTick);
                    }
                }
                finally
                {
                    SymbolLock.ExitUpgradeableReadLock();
                }
            }
            return deleted;
        }

        /// <summary>
        /// Removes tick tickNum and every newer tick. Example: 1000 per page, 2500 ticks, tickNum
        /// 1200 → page 2 (500 ticks) is removed and slots 200–999 of page 1 are flagged. When the
        /// removed tick falls in the backfilled range, the backfill end moves back to the tick
        /// before it, or the range is cleared.
        /// </summary>
        public bool DeleteNewest(int tickNum)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;
            if (tickNum >= NumTicks)
            {
                var ex = new ArgumentOutOfRangeException("tickNum");
                ex.Source = "SymbolData.DeleteNewest";
                throw ex;
            }

            var deleted = false;
            lock (TickModifyLock)
            {
                SymbolLock.EnterUpgradeableReadLock();
                try
                {
                    var tick = GetTick(tickNum, noLock: true);
                    if (tick.QuoteTime > DateTime.MinValue && tick.QuoteTime <= LastBackfillDataDate)
                    {
                        //deleting backfilled data..
                        if (tickNum == 0)
                        {
                            LastBackfillDataDate = DateTime.MinValue;
                            FirstBackfillDataDate = DateTime.MinValue;
                        }
                        else
                        {
                            tick = GetTick(tickNum - 1,noLock:true);
                            if (tick.QuoteTime > DateTime.MinValue)
                            {
                                LastBackfillDataDate = tick.QuoteTime;
                                if (LastBackfillDataDate <= FirstBackfillDataDate)
                                {
                                    LastBackfillDataDate = DateTime.MinValue;
                                    FirstBackfillDataDate = DateTime.MinValue;
                                }
                            }
                        }
                    }
                    int deleteFirst = 0;
                    int deleteLast = NumTicks - 1;
                    var lastPage = deleteLast / _MMF.TicksPerPage;
                    var firstTick = lastPage * _MMF.TicksPerPage;
                    deleteLast -= firstTick;
                    if (tickNum > firstTick)
                    {
                        var ticksToDelete = new List<int>() { };
                        for (var i = tickNum - firstTick; i <= deleteLast; i++)
                        {
                            ticksToDelete.Add(i);
                        }
                        var numDeleted = _MMF.DeleteTicksOnPage(this, PageMap[lastPage], ticksToDelete);
                        if (numDeleted != 0)
                        {
                            deleted = true;
                            if (numDeleted < 0)
                            {
                                DeletePage(lastPage);
                            }
                        }
                    }
                    else
                    {
                        deleted = DeletePage(lastPage, NumTicks - firstTick);
                    }

                    // Pages between the first affected page and the last are removed whole; the
                    // first affected page keeps its slots before tickNum.
                    var firstPage = tickNum / _MMF.TicksPerPage;
                    for (var i = lastPage - 1; i >= firstPage; i--)
                    {
                        firstTick = i * _MMF.TicksPerPage;
                        deleteFirst = i == firstPage ? tickNum - firstTick : 0;
                        deleteLast = _MMF.TicksPerPage - 1;
                        if (i != firstPage || deleteFirst == 0)
                        {
                            deleted = DeletePage(i) || deleted;
                        }
                        else
                        {
                            var ticksToDelete = new List<int>() { };
                            for (var j = deleteFirst; j <= deleteLast; j++)
                            {
                                ticksToDelete.Add(j);
                            }
                            var numDeleted = _MMF.DeleteTicksOnPage(this, PageMap[i], ticksToDelete);
                            if (numDeleted != 0)
                            {
                                deleted = true;
                                if (numDeleted < 0)
                                {
                                    DeletePage(i);
                                }
                            }
                        }
                    }
                    // Last, Bid, Ask and TimeStamp are refreshed from the newest remaining tick.
                    if (deleted)
                        UpdateFromTickData(true);
                }
                finally
                {
                    SymbolLock.ExitUpgradeableReadLock();
                }
            }
            return deleted;
        }

        public bool DeleteHighHist() { return DeleteHighHist(0, NumHistQuotes - 1); }

        /// <summary>
        /// Finds the daily bar holding the lowest non-zero open, high, low or close in the range,
        /// blanks its low and any value within 0.00001 of that minimum, then saves all quotes and
        /// notifies. Example: lows around 50 and one bar with low 0.01 → that bar's low is blanked.
        /// Returns true even when no bar qualifies.
        /// </summary>
        public bool DeleteLowHist(int firstTickNum, int lastTickNum)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;

            LoadHistQuotes();

            int deleteIndex = -1;
            float deleteHigh = Single.MaxValue;

            lock (HistQuotes)
            {
                try
                {
                    for (int i = firstTickNum; i <= lastTickNum; i++)
                    {
                        if (i < NumHistQuotes)
                        {
                            var yest = HistQuotes[i];
                            if (yest.Low != 0 && yest.Low < deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Low;
                            }
                            if (yest.Close != 0 && yest.Close < deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Close;
                            }
                            if (yest.Open != 0 && yest.Open < deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Open;
                            }
                            if (yest.High != 0 && yest.High < deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.High;
                            }
                        }
                    }
                    if (deleteIndex > -1)
                    {
                        HistQuote yest = HistQuotes[deleteIndex];
                        yest.Low = 0;
                        if (yest.Open < deleteHigh + .00001)
                            yest.Open = 0;
                        if (yest.Close < deleteHigh + .00001)
                            yest.Close = 0;
                        if (yest.High < deleteHigh + .00001)
                            yest.High = 0;
                        HistQuotes[deleteIndex] = yest;
                        SaveHistQuotes(HistQuotes);
                    }
                }
                finally
                {
                    UnloadHistQuotes();
                }
            }
            HistNotify(SymbolDataChangeType.Edited);
            return true;
        }

        /// <summary>
        /// Mirror of DeleteLowHist for the highest value: the bar with the largest open, high, low
        /// or close loses its high and any value within 0.00001 of that maximum.
        /// </summary>
        public bool DeleteHighHist(int firstTickNum, int lastTickNum)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;

            LoadHistQuotes();

            int deleteIndex = -1;
            float deleteHigh = Single.MinValue;

            lock (HistQuotes)
            {
                try
                {
                    for (int i = firstTickNum; i <= lastTickNum; i++)
                    {
                        if (i < NumHistQuotes)
                        {
                            var yest = HistQuotes[i];
                            if (yest.High > deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.High;
                            }
                            if (yest.Close > deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Close;
                            }
                            if (yest.Open > deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Open;
                            }
                            if (yest.Low > deleteHigh)
                            {
                                deleteIndex = i;
                                deleteHigh = yest.Low;
                            }
                        }
                    }
                    if (deleteIndex > -1)
                    {
                        HistQuote yest = HistQuotes[deleteIndex];
                        yest.High = 0;
                        if (yest.Open > deleteHigh-.00001)
                            yest.Open = 0;
                        if (yest.Close > deleteHigh-.00001)
                            yest.Close = 0;
                        if (yest.Low > deleteHigh-.00001)
                            yest.Low = 0;
                        HistQuotes[deleteIndex] = yest;
                        SaveHistQuotes(HistQuotes);
                    }
                }
                finally
                {
                    UnloadHistQuotes();
                }
            }
            HistNotify(SymbolDataChangeType.Edited);
            return true;
        }


        public bool DeleteLowHist() { return DeleteLowHist(0, NumHistQuotes - 1); }

        public bool DeleteHigh(bool CheckBidAsk = false) { return DeleteHigh(0, NumTicks - 1, CheckBidAsk); }

        public bool DeleteLow(bool CheckBidAsk = false) { return DeleteLow(0, NumTicks - 1, CheckBidAsk); }

        /// <summary>
        /// Finds the highest non-deleted tick price in the clamped range (bid and ask count when
        /// CheckBidAsk is set) and deletes every tick at that price. Example: prices 10, 12, 12, 11
        /// → ticks 1 and 2 are deleted. The read lock is released before DeleteTickArray takes its
        /// own lock.
        /// </summary>
        public bool DeleteHigh(int firstTickNum, int lastTickNum, bool CheckBidAsk=false)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;
            if (lastTickNum > NumTicks - 1)
                lastTickNum = NumTicks - 1;
            if (lastTickNum < 0)
                return false;
            if (firstTickNum > lastTickNum)
                firstTickNum = lastTickNum;

            bool deleted = false;
            List<int> Ticks = new List<int>();
            lock (TickModifyLock)
            {
                SymbolLock.EnterReadLock();
                try
                {
                    float high = float.MinValue;
                    float price;
                    VirtualTicks origTicks = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: true);
                    lastTickNum = Math.Min(origTicks.Count - 1, lastTickNum);
                    TickQuote tick;
                    for (var i = firstTickNum; i <= lastTickNum; i++)
                    {
                        tick = origTicks[i];
                        if (tick.IsDeleted)
                            continue;
                        price = tick.Price;
                        if (CheckBidAsk)
                        {
                            if (tick.Bid != 0)
                                price = Math.Max(price, tick.Bid);
                            if (tick.Ask != 0)
                                price = Math.Max(price, tick.Ask);
                        }
                        if (price >= high)
                        {
                            if (price > high)
                            {
                                Ticks.Clear();
                                high = price;
                            }
                            Ticks.Add(i);
                        }
                    }
                }
                finally
                {
                    SymbolLock.ExitReadLock();
                }

                deleted = DeleteTickArray(Ticks);
            }
            if (deleted)
            {
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteHigh: DELETED DATA ", Array.Empty<object>()));
                Notify(SymbolDataChangeType.Deleted);
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteHigh- Finished Notify", Array.Empty<object>()));
            }
            return deleted;
        }

        /// <summary>
        /// Mirror of DeleteHigh that removes every tick at the lowest price in the range; with
        /// CheckBidAsk, a non-zero bid or ask below the trade price counts.
        /// </summary>
        public bool DeleteLow(int firstTickNum, int lastTickNum, bool CheckBidAsk = false)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (NumTicks == 0)
                return false;
            if (lastTickNum > NumTicks - 1)
                lastTickNum = NumTicks - 1;
            if (lastTickNum < 0)
                return false;
            if (firstTickNum > lastTickNum)
                firstTickNum = lastTickNum;

            bool deleted = false;
            List<int> Ticks = new List<int>();
            lock (TickModifyLock)
            {
                SymbolLock.EnterReadLock();
                try
                {
                    float low = float.MaxValue;
                    float price;
                    VirtualTicks origTicks = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: true);
                    lastTickNum = Math.Min(origTicks.Count - 1, lastTickNum);
                    TickQuote tick;
                    for (var i = firstTickNum; i <= lastTickNum; i++)
                    {
                        tick = origTicks[i];
                        if (tick.IsDeleted)
                            continue;
                        price = tick.Price;
                        if (CheckBidAsk)
                        {
                            if (tick.Bid != 0)
                                price = Math.Min(price, tick.Bid);
                            if (tick.Ask != 0)
                                price = Math.Min(price, tick.Ask);
                        }
                        if (price <= low)
                        {
                            if (price < low)
                            {
                                Ticks.Clear();
                                low = price;
                            }
                            Ticks.Add(i);
                        }
                    }
                }
                finally
                {
                    SymbolLock.ExitReadLock();
                }

                deleted = DeleteTickArray(Ticks);
            }
            if (deleted)
            {
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteLow: DELETED DATA ", Array.Empty<object>()));
                Notify(SymbolDataChangeType.Deleted);
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteLow - Finished Notify", Array.Empty<object>()));
            }
            return deleted;
        }

        /// <summary>
        /// Empties one tick page, shifts the later entries of PageMap down by one, and reduces
        /// NumTicks by a full page or by numTicksOnPage. Example: 5 pages, index 1 removed →
        /// entries 2–4 move to 1–3. SymbolLock does not allow recursion, so callers may hold its
        /// upgradeable lock but not a plain read lock or the write lock.
        /// </summary>
        public bool DeletePage(int pageIndex, int numTicksOnPage = -1)
        {
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            SymbolLock.EnterWriteLock();
            try
            {
                if (pageIndex < 0 || pageIndex >= TickPages)
                {
                    throw new IndexOutOfRangeException(string.Format("SymbolData.DeletePage index {0} out of range: {1}", pageIndex, PageMap.Length));
                }
                _MMF.EmptyPage(PageMap[pageIndex], 1);
                if (pageIndex != TickPages - 1)
                    Array.Copy(PageMap, pageIndex + 1, PageMap, pageIndex, TickPages - pageIndex - 1);
                TickPages--;
                NumTicks = NumTicks - ((numTicksOnPage == -1) ? _MMF.TicksPerPage : numTicksOnPage);
            }
            finally
            {
                SymbolLock.ExitWriteLock();
            }
            return true;
        }

        /// <summary>
        /// deletes multiple daily quotes and saves the remaining ones
        /// </summary>
        /// <param name="TicksToDelete"></param>
        public bool DeleteHistQuoteArray(IEnumerable<int> TicksToDelete)
        {
            // Removes daily quotes by index, saves the rest and notifies. Indices are removed
            // highest first, so each removal leaves the lower indices in place; example: {3, 7, 5}
            // removes 7, 5, then 3.
            if (_MMF == null)
                return false;
            if (TicksToDelete == null || TicksToDelete.Count() == 0)
                return false;

            var deleted = false;
            LoadHistQuotes();
            try
            {
                var ticks = TicksToDelete.OrderByDescending(v => v).ToArray();
                // The last element of the descending list is the smallest index, the only one
                // checked against the list bounds.
                var topTick = ticks[ticks.Length - 1];
                if (topTick < 0 || topTick >= HistQuotes.Count)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
                        $"Error deleting hist data {topTick} {HistQuotes.Count} {ticks[ticks.Length - 1]} {ticks[0]} ");
                    return false;
                }
                var quote = HistQuotes[topTick];
                // When the earliest removed quote lies in the backfilled range, the backfill end
                // moves to the day after the quote before it, or back to 0.
                if (quote.QuoteDate > 0 && quote.QuoteDate <= LastHistBackfillDataDate)
                {
                    //deleting backfilled data..
                    if (topTick == 0)
                    {
                        LastHistBackfillDataDate = 0;
                    }
                    else
                    {
                        quote = HistQuotes[topTick - 1];
                        if (quote.QuoteDate > 0)
                            LastHistBackfillDataDate = quote.QuoteDate + 1;
                    }
                }
                lock (HistQuotes)
                {
                    foreach (var tick in ticks)
                    {
                        HistQuotes.RemoveAt(tick);
                    }
                    deleted = true;
                }
            }
            finally
            {
                // Runs on every exit, including the early return after a bad index: the list is
                // saved and unloaded and subscribers are told.
                SaveHistQuotes(HistQuotes);
                UnloadHistQuotes();
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteHistQuoteArray: DELETED DATA ", Array.Empty<object>()));
                HistNotify(SymbolDataChangeType.Deleted);
                if (MTLogging.Level(20))
                    Trace.WriteLine(string.Format("DeleteHistQuoteArray - Finished Notify", Array.Empty<object>()));
            }
            return deleted;
        }

        /// <summary>
        /// deletes multiple ticks on a page.  If the deleted page is left empty it will be cleared out of memory
        /// also, it will adjust the tick positions
        /// </summary>
        /// <param name="TicksToDelete"></param>
        public bool DeleteTickArray(IEnumerable<int> TicksToDelete)
        {
            // Flags the given tick indices as deleted, page by page, and removes any page the
            // store reports as emptied. Out-of-range indices are skipped. The quote is refreshed
            // when the newest live tick is among those deleted, and the record is saved only when
            // something was deleted.
            _lastTickNum = 0;
            if (_MMF == null)
                return false;
            if (TicksToDelete == null || TicksToDelete.Count() == 0)
                return false;

            var ticks = TicksToDelete.OrderBy(v => v).ToArray();
            var deleted = false;
            try
            {
                var tempList = new List<int>();
                var firstTick = ticks.First();
                var lastTick = ticks.Last();
                lock (TickModifyLock)
                {
                    SymbolLock.EnterUpgradeableReadLock();
                    try
                    {
                        var lastTickNum = GetLastTickIndex(NumTicks - 1, noLock: true);
                        var isLastDeleted = lastTick >= lastTickNum && lastTickNum >= 0;


                        var tick = GetTick(firstTick);
                        // When the earliest deleted tick lies in the backfilled range, the
                        // backfill end moves back to the tick before it, or the range is cleared
                        // when that tick is at or before the range's start.
                        if (tick.QuoteTime > DateTime.MinValue && tick.QuoteTime <= LastBackfillDataDate)
                        {
                            //deleting backfilled data..
                            if (firstTick == 0)
                            {
                                LastBackfillDataDate = DateTime.MinValue;
                                FirstBackfillDataDate = DateTime.MinValue;
                            }
                            else
                            {
                                tick = GetTick(firstTick - 1);
                                if (tick.QuoteTime > DateTime.MinValue)
                                {
                                    if (tick.QuoteTime <= FirstBackfillDataDate)
                                    {
                                        LastBackfillDataDate = DateTime.MinValue;
                                        FirstBackfillDataDate = DateTime.MinValue;
                                    }
                                    else
                                        LastBackfillDataDate = tick.QuoteTime;
                                }
                            }
                        }

                        // Sorted indices are grouped per page; each group is handed to
                        // DeleteTicksOnPage as offsets within its page.
                        var firstPage = firstTick / _MMF.TicksPerPage;
                        var firstIndex = firstPage * _MMF.TicksPerPage;
                        var lastIndex = firstIndex + _MMF.TicksPerPage - 1;
                        var ticksToDelete = new List<int>() { };
                        foreach (var i in ticks)
                        {
                            if (i >= NumTicks || i < 0)
                            {
                                continue;
                            }
                            if (i > lastIndex)
                            {
                                if (ticksToDelete.Count > 0)
                                {
                                    var numDeleted = _MMF.DeleteTicksOnPage(this, PageMap[firstPage], ticksToDelete);
                                    if (numDeleted != 0)
                                    {
                                        deleted = true;
                                        if (numDeleted < 0)
                                        {
                                            tempList.Add(firstPage);
                                        }
                                    }
                                }
                                ticksToDelete.Clear();
                                firstPage = i / _MMF.TicksPerPage;
                                firstIndex = firstPage * _MMF.TicksPerPage;
                                lastIndex = (firstPage + 1) * _MMF.TicksPerPage - 1;
                            }
                            ticksToDelete.Add(i - firstIndex);
                        }
                        if (ticksToDelete.Count > 0)
                        {
                            var numDeleted = _MMF.DeleteTicksOnPage(this, PageMap[firstPage], ticksToDelete);
                            if (numDeleted != 0)
                            {
                                deleted = true;
                                if (numDeleted < 0)
                                {
                                    tempList.Add(firstPage);
                                }
                            }
                        }
                        // Emptied pages are removed highest index first, so the shifts in
                        // DeletePage do not move pages still to be removed.
                        if (tempList.Count > 0)
                        {
                            for (var i = tempList.Count - 1; i >= 0; i--)
                            {
                                DeletePage(tempList[i]);
                            }
                        }
                        if (isLastDeleted)
                            UpdateFromTickData(true);
                    }
                    finally
                    {
                        SymbolLock.ExitUpgradeableReadLock();
                    }
                }
            }
            finally
            {
                if (deleted)
                    _MMF.SaveSymbolData(this);
            }
            return deleted;
        }

        /// <summary>
        /// Page index plus the offsets within it that FilterAllTicks hands to the store.
        /// </summary>
        private class PageWithList
        {
            public int pagenum;
            public List<int> recs = new List<int>();
        }
        /// <summary>
        /// Expands each inclusive index range into per-page offset lists and passes each list to
        /// FilterTicksOnPage. Example: 1000 per page and range (990, 1010) → page 0 offsets
        /// 990–999, page 1 offsets 0–10. No SymbolLock is taken here.
        /// </summary>
        public bool FilterAllTicks(List<Tuple<int, int>> recs)
        {
            if (_MMF == null)
                return false;

            var lst = new List<PageWithList>();

            foreach (var grp in recs)
            {
                for (int i = grp.Item1; i <= grp.Item2; i++)
                {
                    var tpage = i / _MMF.TicksPerPage;
                    PageWithList r;
                    if (lst.Count == 0 || lst[lst.Count - 1].pagenum != tpage)
                    {
                        r = new PageWithList();
                        r.pagenum = tpage;
                        lst.Add(r);
                    }
                    else
                        r = lst[lst.Count - 1];
                    r.recs.Add(i - tpage * _MMF.TicksPerPage);
                }
            }

            foreach (var r in lst)
            {
                var page = r.pagenum;
                _MMF.FilterTicksOnPage(this, PageMap[page], r.recs);
            }
            return true;
        }

        /// <summary>
        /// filter ticks between FromTickNum and ToTickNum.  If the data was filtered, return true
        /// </summary>
        /// <param name="FromTickNum"></param>
        /// <param name="ToTickNum"></param>
        /// <returns></returns>
        public bool FilterTicks(int FromTickNum, int ToTickNum)
        {
            // Collects page-relative offsets of FromTickNum through ToTickNum in RecordsToKeep,
            // one page at a time, and passes each page's list to FilterTicksOnPage. Returns true
            // when any page reports a non-zero count.
            if (_MMF == null)
                return false;

            bool ret = false;
            var lastTickNum = GetLastTickIndex(NumTicks - 1, noLock: true);

            // Calc what offset the FromTickNum is from the page start
            int FromTickPage = FromTickNum / _MMF.TicksPerPage;
            int FromTickPageEnd = (FromTickPage + 1) * _MMF.TicksPerPage - 1;
            List<int> RecordsToKeep = new List<int>();
            for (int index = FromTickNum; index <= ToTickNum; index++)
            {
                if (index > FromTickPageEnd)
                {
                    if (RecordsToKeep.Count > 0)
                    {
                        int numDeleted = _MMF.FilterTicksOnPage(this, PageMap[FromTickPage], RecordsToKeep);
                        if (numDeleted != 0)
                        {
                            ret = true;
                        }
                    }
                    RecordsToKeep.Clear();
                    FromTickPage = index / _MMF.TicksPerPage;
                    FromTickPageEnd = (FromTickPage + 1) * _MMF.TicksPerPage - 1;
                }
                RecordsToKeep.Add(index - FromTickPage * _MMF.TicksPerPage);
            }
            if (RecordsToKeep.Count > 0)
            {
                var numDeleted = _MMF.FilterTicksOnPage(this, PageMap[FromTickPage], RecordsToKeep);
                if (numDeleted != 0)
                {
                    ret = true;
                }
            }
            return ret;
        }

		public void ClearFilterFlags()
		{
            // Clears filter marks on every page while holding TickModifyLock, at most 50 pages per
            // read-lock hold, with a 1 ms pause between batches; example: 120 pages → 50, 50, 20.
            // The page count is worked out again in each batch.
            lock (TickModifyLock)
            {
                if (_MMF == null || NumTicks == 0)
                    return;
                int numPages = 0;
                int page = 0;
                do
                {
                    SymbolLock.EnterReadLock();
                    try
                    {
                        numPages = ((NumTicks-1) / _MMF.TicksPerPage) + 1;
                        for (int i = Math.Min(page + AllowForWeekendsAndHolidays, numPages); page < i; page++)
                        {
                            _MMF.ClearFilterTicksOnPage(this, PageMap[page]);
                        }
                    }
                    finally
                    {
                        SymbolLock.ExitReadLock();
                    }
                    if (page < numPages) Thread.Sleep(1);
                } while (page < numPages);
            }
		}

		public int GetPageNum(int pageIndex)
        {
            // No range check; an index past TickPages returns 0 or a stale page number.
            return(PageMap[pageIndex]);
        }

        /// <summary>
        /// Turns a split ratio into a factor, new over old; example: 1 old → 2 new gives 2.
        /// Non-positive quantities throw.
        /// </summary>
        public bool SplitAdjustIntraday(double oldQTY, double newQty, DateTime splitDate)
        {
            if (oldQTY <= 0 || newQty <= 0)
            {
                throw new ArgumentOutOfRangeException("newQty, oldQTY", $"The split adjustment quantity values ({newQty} : {oldQTY}) are invalid");
            }
            var splitFactor = newQty / oldQTY;
            return SplitAdjustIntraday(splitFactor, splitDate);
        }

        /// <summary>
        /// Adjusts every tick up to the end of the last session that starts before the split date.
        /// The split date is read as local time of the symbol's timeframe. Returns true when
        /// nothing precedes the split or there is no store, and false when there is no timeframe.
        /// </summary>
        public bool SplitAdjustIntraday(double splitFactor, DateTime splitDate)
        {
            if (_MMF == null)
                return true;
            var TF = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
            if (TF == null)
                return false;

            TimeConverter utcConv = TimeConverterFactory.GetTimeConverter(TF.tzID);
            int? utcOffset = null;
            long StartTime = utcConv.LocalToUTC(splitDate, ref utcOffset).Ticks;

            // get the local timeframe offsets
            var offsets = MTUtil.CalcTimeOffsets(MTUtil.UtcNowSynced, _MMF.ActualStoredDays, TF, ChartExtendedHoursDisplay.Show, 1, false);
            TimeOffset SplitOffset = offsets.Where(val => val.OrigFrom < StartTime && val.StartDay).OrderByDescending(val => val.OrigFrom).FirstOrDefault();
            // A default offset (OrigTo 0) means no session starts before the split.
            if (SplitOffset.OrigTo == 0)
			{
                //no ticks found before that date..
                return true;
			}
            SplitOffset = offsets.Where(val => val.DayNum == SplitOffset.DayNum && val.EndDay).FirstOrDefault();
            var virtualTicks = new VirtualTicks(this, _MMF.TicksPerPage, false);
            int tickIndex = 0, prevIndex=0;
            virtualTicks.BinarySearchTime(SplitOffset.OrigTo, ref tickIndex,ref prevIndex);
            if (virtualTicks[tickIndex].QuoteTimeTicks <= SplitOffset.OrigTo)
                SplitAdjustIntraday(tickIndex, splitFactor);
            return true;
        }

        /// <summary>
        /// split adjusts all quotes prior to and including the supplied tick index
        /// </summary>
        /// <param name="tickNum"></param>
        public void SplitAdjustIntraday(int tickNum, double splitFactor)
        {
            // Applies the factor to tick 0 through tickNum, page by page. Example: 1000 per page,
            // tickNum 2345 → offsets up to 999 on pages 0 and 1, and up to 345 on page 2. An
            // out-of-range tickNum throws, and subscribers are told afterwards.
            if (_MMF == null)
                return;
            if (NumTicks == 0)
                return;
            if (tickNum < 0 || tickNum >= NumTicks)
            {
                var ex = new ArgumentOutOfRangeException("tickNum");
                ex.Source = "SymbolData.SplitAdjust";
                throw ex;
            }

            SymbolLock.EnterReadLock();
            try
            {
                int page = 0;
                int offset = 0;
                while (true)
                {
                    int pageTickStart = page * _MMF.TicksPerPage;
                    if (pageTickStart > tickNum)
                        break;
                    offset = Math.Min(tickNum - pageTickStart, _MMF.TicksPerPage - 1);
                    _MMF.SplitAdjust(PageMap[page], offset, splitFactor);
                    page++;
                }
            }
            finally
            {
                SymbolLock.ExitReadLock();
            }
            Notify(SymbolDataChangeType.Edited);
        }

        /// <summary>
        /// Same ratio check and conversion as the intraday overload.
        /// </summary>
        public bool SplitAdjustHist(double oldQTY, double newQty, DateTime splitDate)
        {
            if (oldQTY <= 0 || newQty <= 0)
            {
                throw new ArgumentOutOfRangeException("newQty, oldQTY", $"The split adjustment quantity values ({newQty} : {oldQTY}) are invalid");
            }
            var splitFactor = newQty / oldQTY;
            return SplitAdjustHist(splitFactor, splitDate);
        }

        /// <summary>
        /// Divides open, high, low and close of quotes before the split date by the factor and
        /// multiplies their volume; dividend and earnings events before it are divided too.
        /// Example: 2-for-1 → close 100 becomes 50, volume 1000 becomes 2000, dividend 1 becomes
        /// 0.5. Both loops stop at the first date on or after the split, so they expect date order.
        /// </summary>
        public bool SplitAdjustHist(double splitFactor, DateTime splitDate)
        {
            if (_MMF == null)
                return true;

            float factor = Convert.ToSingle(splitFactor);
            if (factor <= 0)
                return false;

            LoadHistQuotes();
            LoadHistEvents();

            bool quotesChanged = false;
            bool eventsChanged = false;
            lock (HistQuotes)
            {
                for (int i = 0; i < HistQuotes.Count; i++)
                {
                    var quote = HistQuotes[i];
                    if (quote.QuoteDateTime >= splitDate)
                    {
                        break;
                    }
                    quote.Open /= factor;
                    quote.Close /= factor;
                    quote.High /= factor;
                    quote.Low /= factor;
                    quote.Volume = Convert.ToInt64(quote.Volume * splitFactor);
                    HistQuotes[i] = quote;
                    quotesChanged = true;
                }

                for (int i = 0; i < HistEvents.Count; i++)
                {
                    var evt = HistEvents[i];
                    if (evt.EventDateTime >= splitDate)
                    {
                        break;
                    }
                    if ((evt.EventType == HistEvent.HistEventType.Dividend) || (evt.EventType == HistEvent.HistEventType.Earnings))
                    {
                        evt.EventValue /= splitFactor;
                        HistEvents[i] = evt;
                        eventsChanged = true;
                    }
                }
            }
            // Only changed lists are saved; the loads above are undone in either case.
            if (quotesChanged)
                SaveHistQuotes(HistQuotes);
            if (eventsChanged)
                SaveHistEvents(HistEvents);
            UnloadHistQuotes();
            UnloadHistEvents();
            HistNotify(SymbolDataChangeType.Edited);

            return true;
        }

        /// <summary>
        /// Sets AvgVol to the integer mean volume of the newest up to 60 days, and PreviousVolume
        /// to the volume of the newest day before the current trading date; example: 60 days
        /// totalling 30,000,000 → 500,000. Subscribers are told when either changed.
        /// </summary>
        private void UpdateHistCalcData(List<HistQuote> BFDays)
		{
            if (BFDays == null || BFDays.Count == 0)
                return;
            var changed = false;
			var tot=0L;
            var cutoff = Math.Max(0, BFDays.Count - 60);
            for (var i = cutoff; i < BFDays.Count; i++)
                tot += BFDays[i].Volume;
            if (tot > 0)
            {
                var avgvol = tot / (BFDays.Count - cutoff);
                if (avgvol != AvgVol)
                {
                    AvgVol = tot / (BFDays.Count - cutoff);
                    changed = true;
                }
                long now = 0;
                var TF = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(TF.tzID);
                long offsetTks = timeZoneInfo.GetUtcOffset(DateTime.Now).Ticks;
                long opentime = -1;
                // For a session that wraps past midnight, except on cash, futures and crypto, a
                // time at or after the session start counts as the next trading date.
                if (TF.Session.TZEnd <= TF.Session.TZStart)
                {
                    var symType = MTSymbolContract.GetSymbolType(base.Symbol);
                    switch (symType)
                    {
                        case SymbolType.Cash:
                        case SymbolType.Future:
                        case SymbolType.Crypto:
                            break;
                        default:
                            opentime = TF.Session.TZStart.Ticks;
                            break;
                    }
                }
                var dtvalues = TF.GetLatestValidDateTime(DateTime.UtcNow).AddTicks(offsetTks);
                if (opentime>=0)
					if (dtvalues.TimeOfDay.Ticks>=opentime)
						dtvalues=dtvalues.AddDays(1);
				// The trading date as a day number, compared with QuoteDate as whole day numbers.
				now = dtvalues.Ticks/TimeSpan.TicksPerDay;
                for (int i = BFDays.Count - 1; i >= 0; i--)
                {
                    if (BFDays[i].QuoteDate < now)
                    {
                        PreviousVolume = BFDays[i].Volume;
                        changed = true;
                        break;
                    }
                }
            }
            if (changed)
                Notify(SymbolDataChangeType.Added);
        }

        /// <summary>
        /// clearDays 0 clears everything; a negative value clears that many of the oldest sessions,
        /// counted from the oldest tick's session; a positive value clears that many of the newest
        /// sessions. A request past the stored days falls back to clearing everything.
        /// </summary>
        public bool ClearData(int clearDays=0, bool IgnoreEmptyPages=false)
        {
            _lastTickNum = 0;

            if (clearDays >= 0) // clear doesn't use most recent timestamps
                NextTickIsFirst = true;
            var deleted = false;
            try
            {
                if (_MMF == null)
                    return false;
                if (clearDays != 0 && NumTicks>0)
                {
                    TimeFrame TF = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
                    if (TF == null)
                        return false;
                    // Sessions are counted back from the newest tick's time.
                    DateTime time = this.NumTicks>0?GetLastTick().QuoteTime:MTUtil.UtcNowSynced;
                    var offsets = MTUtil.CalcTimeOffsets(time, _MMF.ActualStoredDays, TF, ChartExtendedHoursDisplay.Show, 1, false);
                    if (offsets == null || offsets.Count() == 0)
                        return false;
                    if (clearDays > offsets[offsets.Length - 1].DayNum)
                        clearDays = 0; // clear it all
                    else
                    {  // clear just part - 
                        if (clearDays < 0)
                        {
                            clearDays *= -1;
                            // clear past
                            var ticks2 = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: false);

                            long OldestTick = ticks2.GetOldestTick().QuoteTimeTicks;
                            int index = 0;
                            int dummy = 0;
                            var FirstOffset = offsets.Where(val => val.OrigFrom <= OldestTick).OrderByDescending(val => val.OrigFrom).FirstOrDefault();
                            if (FirstOffset.OrigTo==0)
                                FirstOffset = offsets[0];
                            if (clearDays + FirstOffset.DayNum > offsets[offsets.Length - 1].DayNum)
                                clearDays = 0; // clear it all
                            else
                            {
                                //make sure we get the most recent timestamp
                                var absOffsetDay = clearDays + FirstOffset.DayNum - 1;
                                // End of the last session to clear. When the tick at
                                // BinarySearchTime's second out index is at or before that end,
                                // all data counts as old and everything is cleared; otherwise
                                // ticks up to the first index are deleted when that tick is at or
                                // before the end.
                                var toTick = offsets.Where(val => val.DayNum == absOffsetDay && val.EndDay).FirstOrDefault();
                                ticks2.BinarySearchTime(toTick.OrigTo, ref index, ref dummy); //look for the oldest so it might delete a page from the group
                                if (ticks2[dummy].QuoteTimeTicks <= toTick.OrigTo)
                                    clearDays = 0; // clear it all 
                                else
                                {
                                    if (ticks2[index].QuoteTimeTicks <= toTick.OrigTo)
                                        deleted = DeleteOldest(index);

                                    return deleted;
                                }
                            }
                        }
                        else
                        {
                            // if clearDays>0, clear to the end

                            var ticks2 = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: false);

                            long NewestTick = ticks2.GetNewestTick().QuoteTimeTicks;
                            int index = 0, prevIndex = 0;
                            // The earliest session ending at or after the newest tick; when none
                            // exists, the newest session is used.
                            var CutoffDay = offsets.Where(val => val.OrigTo >= NewestTick).OrderBy(val => val.OrigTo).FirstOrDefault();
                            if (CutoffDay.OrigTo == 0)
                                CutoffDay = offsets[offsets.Length - 1]; //it's all old, clear it all
                            //make sure we don't clear too many
                            if (CutoffDay.DayNum - clearDays < 0)
                                clearDays = 0; // clear it all
                            else
                            {
                                // Start of the first session to clear. The newest ticks from the
                                // search's second out index on are deleted, and the day's quote
                                // fields and LULD bands are reset, since the current day was
                                // removed.
                                var FirstOffset = offsets.Where(val => val.DayNum == CutoffDay.DayNum - clearDays + 1 && val.StartDay).FirstOrDefault();
                                ticks2.BinarySearchTime(FirstOffset.OrigFrom, ref index, ref prevIndex); //look for the oldest so it might delete a page from the group
                                if (prevIndex <= 0 || ticks2[prevIndex].QuoteTimeTicks < offsets[0].OrigFrom)
                                    clearDays = 0; // clear it all since there's nothing to clear
                                else
                                {
                                    if (ticks2[index].QuoteTimeTicks <= FirstOffset.OrigTo)
                                        deleted = DeleteNewest(prevIndex);

                                    Clear(true);
                                    LULDHigh = 0;
                                    LULDLow = 0;
                                    return deleted;
                                }
                            }
                        }
                    }
                }
                bool CurrentDayClear = false;
                //if not offset, just clear it all
                lock (TickModifyLock)
                {
                    // Full clear: the whole chain is emptied through its first page, the counts
                    // are reset, and the quote is cleared without its day fields; the record is
                    // saved in the outer finally.
                    SymbolLock.EnterWriteLock();
                    try
                    {
                        if (TickPages > 0)
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine($"CLEARING DATA Symbol {Symbol}, First Page {PageMap[0]}", "~INF~");
                            _MMF.EmptyPage(PageMap[0], 0, IgnoreEmptyPages);
                        }
                        TickPages = 0;
                        PageMap[0] = 0;
                        NumTicks = 0;
                        Clear(CurrentDayClear);
                        deleted = true;
                    }
                    finally
                    {
                        SymbolLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                if (deleted)
                    _MMF.SaveSymbolData(this);
            }
            return deleted;
        }

		private void UpdateFromTickData(VirtualTicks VT)
		{
			TickQuote latestTick = VT.GetNewestTick();
			UpdateFromTickData(latestTick,false);
		}

		/// <summary>
		/// Refreshes the quote from the newest non-deleted tick, treated as the newest data.
		/// </summary>
		private void UpdateFromTickData(bool noLock = false)
		{
			if (NumTicks > 0)
			{
                TickQuote latestTick = this.GetLastTick(Int64.MaxValue, noLock: noLock);
                UpdateFromTickData(latestTick, true);
            }
		}

        /// <summary>
        /// Last and TimeStamp are replaced when the tick is the newest or valid and later than
        /// TimeStamp. Bid and Ask are replaced when non-zero, or when the tick is invalid, or when
        /// its price differs and it is more than ten minutes newer. Example: TimeStamp 10:00 and a
        /// 10:15 tick at a new price → Bid and Ask are copied even if zero.
        /// </summary>
        private void UpdateFromTickData(TickQuote latestTick, bool IsNewestTick = false)
        {
            var bidprice = latestTick.Price.ToDouble();
            var meetsNewestTest = IsNewestTick || (latestTick.IsValid && latestTick.QuoteTimeTicks > TimeStamp.Ticks);
            var meetsLastTest = 
                !latestTick.IsValid ||            // any value is OK if tick is not valid
                bidprice != Last && 
                latestTick.QuoteTimeTicks > TimeStamp.Ticks + TimeSpan.TicksPerMinute*10;

            // don't set any of bid/ask vars if zero, unless the tick is invalid
            // or a different price more than 10 minutes newer than the current timestamp
            if (latestTick.Bid != 0 || meetsLastTest)
                Bid = latestTick.Bid.ToDouble();
            if (latestTick.Ask != 0 || meetsLastTest)
                Ask = latestTick.Ask.ToDouble();
            if (meetsNewestTest)
            {
                Last = bidprice;
                TimeStamp = latestTick.QuoteTime;
            }
        }

        /// <summary>
        /// deletes the data of the given session day: a day of zero or below removes the older data,
        /// a positive day removes the newer data
        /// </summary>
        /// <param name="clearOffsetDay"></param>
        public bool ClearDataOffset(int clearOffsetDay)
        {
            // A day of zero or below deletes data up to the end of that session day; a positive
            // day deletes data from that day's start on. Days are counted against offsets computed
            // from now. When no matching split point exists, everything is cleared.
            var absOffsetDay = Math.Abs(clearOffsetDay);
            _lastTickNum = 0;
            var deleted = false;
            try
            {
                if (_MMF == null)
                    return false;
                if (NumTicks > 0)
                {
                    TimeFrame TF = MTUtil.GetTimeFrameOrDefault(TimeFrameID);
                    if (TF == null)
                        return false;
                    var time = MTUtil.UtcNowSynced;
                    var offsets = MTUtil.CalcTimeOffsets(time, _MMF.ActualStoredDays, TF, ChartExtendedHoursDisplay.Show, 1, false);
                    if (offsets == null || offsets.Count() < absOffsetDay - 1)
                        return false; // nothing to clear

                    if (clearOffsetDay <= 0) // clear older than the end of the day
                    {
                        var ticks2 = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: false);
                        int index = 0;
                        int dummy = 0;
                        var toTick = offsets.Where(val => val.DayNum == absOffsetDay && val.EndDay).FirstOrDefault();
                        ticks2.BinarySearchTime(toTick.OrigTo, ref index, ref dummy); //look for the oldest so it might delete a page from the group
                        if (ticks2[dummy].QuoteTimeTicks > toTick.OrigTo)
                        {
                            if (ticks2[index].QuoteTimeTicks <= toTick.OrigTo)
                                deleted = DeleteOldest(index);
                            return deleted;
                        }
                        // otherwise all data is older - clear all data
                    }
                    else
                    {
                        // clear the symbol tail - those entries newer than the start of the day
                        var ticks2 = new VirtualTicks(this, _MMF.TicksPerPage, noLocks: false);
                        int index = 0, prevIndex = 0;
                        var FirstOffset = offsets.Where(val => val.DayNum == absOffsetDay && val.StartDay).FirstOrDefault();
                        ticks2.BinarySearchTime(FirstOffset.OrigFrom, ref index, ref prevIndex); //look for the oldest so it might delete a page from the group
                        if (!(prevIndex <= 0 || ticks2[prevIndex].QuoteTimeTicks < offsets[0].OrigFrom))
                        {
                            if (ticks2[index].QuoteTimeTicks <= FirstOffset.OrigTo)
                            {
                                try
                                {
                                    // When the data shifted during the clear, the user is asked to
                                    // retry and true is returned.
                                    deleted = DeleteNewest(prevIndex);
                                }
                                catch (ArgumentOutOfRangeException ex)
                                {
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, "Data significantly changed while clearing. Please try again", null, ex);
                                    return true;
                                }
                            }

                            Clear(true);
                            LULDHigh = 0;
                            LULDLow = 0;
                            return deleted;
                        }
                        // otherwise there is nothing newer to keep - clear all data
                    }
                }
                lock (TickModifyLock)
                {
                    bool CurrentDayClear = false;
                    //if not offset, just clear it all
                    SymbolLock.EnterWriteLock();
                    try
                    {
                        if (TickPages > 0)
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine($"CLEARING DATA Symbol {Symbol}, First Page {PageMap[0]}", "~INF~");
                            _MMF.EmptyPage(PageMap[0], 0);
                        }
                        TickPages = 0;
                        PageMap[0] = 0;
                        NumTicks = 0;
                        Clear(CurrentDayClear);
                        _MMF.SaveSymbolData(this);
                        deleted = true;
                    }
                    finally
                    {
                        SymbolLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                if (deleted)
                    _MMF.SaveSymbolData(this);
            }
            return deleted;
        }

        /// <summary>
        /// Overwrites Last, Bid, Ask and TimeStamp from the tick, zeros included, and counts one
        /// update toward the periodic save.
        /// </summary>
        public void UpdateFullQuoteWithTick(TickQuote tickValue)
        {
            Last = tickValue.Price.ToDouble();
            Bid = tickValue.Bid.ToDouble();
            Ask = tickValue.Ask.ToDouble();
            TimeStamp = tickValue.QuoteTime;
            OneUpdate(1);
        }

        /// <summary>
        /// Updates between record saves; OneUpdate adjusts it to the observed update rate.
        /// </summary>
        internal int tickSaveIncrement = 300;
        private DateTime tickSaveTime = DateTime.MinValue;

        /// <summary>
        /// Saves the record every tickSaveIncrement updates. Saves closer than 55 s apart raise the
        /// threshold by 300; saves more than 140 s apart lower it by 100 while it is above 400.
        /// Example: 300 updates in 30 s → next threshold 600.
        /// </summary>
        private void OneUpdate(int inc = 1)
        {
            if (_MMF == null)
                return;
            _updates += inc;
            if (_updates >= tickSaveIncrement)
            {
                if (DateTime.UtcNow < tickSaveTime.AddSeconds(55)) tickSaveIncrement += 300;
                else if (DateTime.UtcNow > tickSaveTime.AddSeconds(140) && tickSaveIncrement > 400) tickSaveIncrement -= 100;
                tickSaveTime = DateTime.UtcNow;

                _MMF.SaveSymbolData(this);
                _updates = 0;
            }
        }

        /// <summary>
        /// Layout after the base fields: TickPages, NumTicks, PageMap as raw 4-byte ints (80,000
        /// bytes for 20,000 entries), NumHistQuotes, HistPageMap (20 bytes), NumHistEvents,
        /// HistEventsPage. FromStream reads the same order and sizes, so any change must be made in
        /// both.
        /// </summary>
        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);

            writer.Write(TickPages);
            writer.Write(NumTicks);
            var bytes = new byte[PageMap.Length * 4];
            Buffer.BlockCopy(PageMap, 0, bytes, 0, bytes.Length);
            writer.Write(bytes);

            writer.Write(NumHistQuotes);
            bytes = new byte[HistPageMap.Length * 4];
            Buffer.BlockCopy(HistPageMap, 0, bytes, 0, bytes.Length);
            writer.Write(bytes);

            writer.Write(NumHistEvents);
            writer.Write(HistEventsPage);
        }

        public override void FromStream(BinaryReader reader)
        {
            // The page maps must already be allocated with the writer's lengths, as the store
            // constructors and Update do.
            base.FromStream(reader);
            TickPages = reader.ReadInt32();
            NumTicks = reader.ReadInt32();
            var size = 4 * PageMap.Length;
            var bytes = reader.ReadBytes(size);
            Buffer.BlockCopy(bytes, 0, PageMap, 0, size);

            NumHistQuotes = reader.ReadInt32();
            size = 4 * HistPageMap.Length;
            bytes = reader.ReadBytes(size);
            Buffer.BlockCopy(bytes, 0, HistPageMap, 0, size);

            NumHistEvents = reader.ReadInt32();
            HistEventsPage = reader.ReadInt32();
        }

        /// <summary>
        /// For file versions up to 4, the count derived from NumTicks is pushed onto the last page.
        /// Newer files trust the last page's count and fix NumTicks, logging a mismatch. Example:
        /// 1000 per page, 3 pages, last page holding 250 → NumTicks 2250.
        /// </summary>
        public void AdjustNumTicks(int OldFileVersion)
        {
            if (TickPages == 0)
                return; // no data
            if (OldFileVersion <= 4)
            {
                int numTicks = NumTicks - (TickPages - 1) * _MMF.TicksPerPage;
                _MMF.AdjustNumTicksOnPage(this, PageMap[TickPages - 1], numTicks);
            }
            else
            {  // make sure we are not off by one
                var calcedEnd = _MMF.GetNumTicksOnPage(this, PageMap[TickPages - 1]);
                calcedEnd += (TickPages - 1) * _MMF.TicksPerPage;
                if (NumTicks != calcedEnd)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                        $"For symbol {Symbol}: Numticks mismatch NumTicks={NumTicks} PageTicks={calcedEnd}, NumPages={TickPages}");
                }
                NumTicks = calcedEnd;
            }
        }

        /// <summary>
        /// LULD bands are reset only on a current-day clear; the first-tick state, flags and
        /// 24-hour volume are reset on every clear.
        /// </summary>
        public override void Clear(bool CurrentDayClear = false)
        {
            base.Clear(CurrentDayClear);
            if (CurrentDayClear)
            {
               LULDHigh = 0;
               LULDLow = 0; 
            }
            NextTickIsFirst = true;
            RTFlag = '\0';
            FSIFlag = '\0';
            Volume24 = 0;
            Volume24Timestamp = DateTime.MinValue;
        }

        internal System.IO.MemoryMappedFiles.MemoryMappedViewAccessor MMFView = null;
        internal int MMFViewPage = -1;
		internal object MMFViewLock = new object();

        /// <summary>
        /// Time of the newest temp tick, used for AddTempTick's ordering check; reset to an empty
        /// tick at the start of each temp build.
        /// </summary>
        private TickQuote LastTempTick = new TickQuote();
        /// <summary>
        /// Guards the tick page map and counts. Created without recursion support, so a thread
        /// holding the read lock cannot take the write lock; paths that may delete pages take the
        /// upgradeable lock instead.
        /// </summary>
        public ReaderWriterLockSlim SymbolLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Subtracted from the stored previous close by the PrevClose getter and reset to zero by
        /// its setter.
        /// </summary>
        public double AdjustDividend = 0;
        private int _lastNotifyChangeType = 0;
        public SymbolDataChangeType LastNotifyChangeType { get { return (SymbolDataChangeType)_lastNotifyChangeType; } }
        /// <summary>
        /// store off the latest change type and return the previous one
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public SymbolDataChangeType UpdateLastNotifyChangeType(SymbolDataChangeType newValue)
        {
            // Atomic swap, so concurrent callers each get a distinct previous value.
            int origVal = Interlocked.Exchange(ref _lastNotifyChangeType, (int)newValue);
            return (SymbolDataChangeType)origVal;
        }

        #region _DataChangeEventHandlers
        /// <summary>
        /// Reports an Added change; always returns true.
        /// </summary>
        public bool Notify()
        {
            Notify(SymbolDataChangeType.Added);
            return true;
        }

        /// <summary>
        /// Queues the change for SymbolDataNotificationQueue, then calls the synchronous handlers
        /// on this thread.
        /// </summary>
        public void Notify(SymbolDataChangeType changeType)
        {
            SymbolDataNotificationQueue.Notify(this, changeType);
            NotifySync(changeType, true);
        }

        /// <summary>
        /// syncOnly raises only DataChangedSync; otherwise DataChanged is raised and the store is
        /// told. The delegate is copied to a local first so a concurrent unsubscribe cannot null it
        /// between the check and the call. A throwing handler is logged, and the handlers after it,
        /// and any store notification, are skipped.
        /// </summary>
        public void NotifySync(SymbolDataChangeType changeType, bool syncOnly)
        {
            DataChangedHandler tMsg = null;
            try
            {
                if (syncOnly)
                {
                    tMsg = _dataChangedSync;
                    if (tMsg == null) return;
                    tMsg(this, new SymbolDataEventArgs(changeType));
                }
                else
                {
                    tMsg = _dataChanged;
                    if (tMsg != null)
                        tMsg(this, new SymbolDataEventArgs(changeType));

                    if (_MMF != null)
                        _MMF.Notify(this, changeType);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"uncaught exception in symdata.notify: {ex.Message}", null, ex, "SYMDATA");
            }
        }

		/// <summary>
		/// Raises HistDataChanged and then tells the store; a handler exception is logged and skips
		/// the rest.
		/// </summary>
		public void HistNotify(SymbolDataChangeType changeType)
		{
            if (MTLogging.Level(10))
                Trace.WriteLine($"Sending HISTDATACHANGED after {changeType} for {Symbol}");
            var tMsg = _histDataChanged;
			try
			{
				if (tMsg != null)
				    tMsg(this, new SymbolDataEventArgs(changeType));

				if (_MMF != null)
					_MMF.HistNotify(this, changeType);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"uncaught exception in symdata.histNotify: {ex.Message}", null, ex, "SYMDATA");
			}
		}
		#endregion

		#region (float function) RoundPrice
		/// <summary>
		/// prices below 1 are rounded to 4 decimals, others to 2 decimals
		/// </summary>
		/// <param name="price"></param>
		/// <returns></returns>
		internal static float RoundPrice(double price) {
			// Example: 0.123456 → 0.1235; 5.0333 → 5.03.
			return price < 1d ? Convert.ToSingle(Math.Round(price, 4)) : Convert.ToSingle(Math.Round(price, 2));
		}
		#endregion


        #region >>>> TickIndexer for Cached Symbols

        // used to implement the symdata[] operator
        public class TickIndexer : ITickIndexer
        {
            private SymbolData _symbolData = null;

            public TickIndexer(SymbolData parentSymbolData)
            {
                _symbolData = parentSymbolData;
            }

            /// <summary>
            /// Reads a raw slot through the store under SymbolLock's read lock, deleted ticks
            /// included; an out-of-range index throws.
            /// </summary>
            public TickQuote this[int tickIndex]
            {
                get
                {
                    _symbolData.SymbolLock.EnterReadLock();
                    try
                    {
                        if (tickIndex >= _symbolData.NumTicks || tickIndex < 0)
                        {
                            var ex = new ArgumentOutOfRangeException("tickIndex", string.Format("tick index ({0}) is greater than number of ticks({1}) or less than 0 for {2}", tickIndex, _symbolData.NumTicks, _symbolData.Symbol));
                            ex.Source = "SymbolData.this[]";
                            throw ex;
                        }

                        int pages = tickIndex / _symbolData._MMF.TicksPerPage;
                        int offset = tickIndex - pages * _symbolData._MMF.TicksPerPage;

                        return _symbolData._MMF.Ticks[_symbolData, _symbolData.PageMap[pages], offset];
                    }
                    finally
                    {
                        _symbolData.SymbolLock.ExitReadLock();
                    }
                }
            }
        }

        #endregion >>>> TickIndexer for Cached Symbols


        #region >>> ISymbolData Explicit Members

        string ISymbolData.Symbol
        {
            get { return base.Symbol; }
        }

        #endregion


        #region >>> IMTData Explicit Members

        string Shared.IMTData.Symbol
        {
            get { return base.Symbol; }
        }

        #endregion


        #region >>> IMTExposedSymbolData Explicit Members

        string Shared.IMTExposedSymbolData.Symbol
        {
            get { return base.Symbol; }
        }

        private static List<string> _exposedPaintbarProperties = new List<string>();
        /// <summary>
        /// Built once, lazily under lock, from the public instance properties of
        /// IMTExposedSymbolData, each prefixed with "SymbolData." and sorted. The shared list
        /// itself is returned.
        /// </summary>
        public static List<string> ExposedPaintbarProperties
        {
            get
            {
                lock (_exposedPaintbarProperties)
                {
                    if (_exposedPaintbarProperties.Count == 0)
                    {
                        var props = typeof(IMTExposedSymbolData).GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
                        foreach (var prop in props)
                        {
                            _exposedPaintbarProperties.Add("SymbolData." + prop.Name);
                        }
                        _exposedPaintbarProperties.Sort();
                    }
                }
                return _exposedPaintbarProperties;
            }
        }

        #endregion
        
        /// <summary>
        /// Once a full list is set, the answer is cached per instance. Before that it comes from
        /// the default list, loaded on demand, and is not cached, so a later full list still takes
        /// effect.
        /// </summary>
        public bool IsLULDTier1
        {
            get
            {
                if (!IsTier1.HasValue)
                {
                    lock (_luldLock)
                    {
                        if (_LULDStocks == null)
                        {
                            if (_LULDDefaultStocks == null)
                            {
                                SetLULDSymbols(_luldDEFAULT, true);
                            }
                            return _LULDDefaultStocks.Contains(Symbol);
                        }
                        IsTier1 = _LULDStocks.Contains(Symbol);
                    }
                }
                return IsTier1.Value;
            }
        }
        public static bool IsLULDSet { get { return _LULDStocks != null; } }
        /// <summary>
        /// Blank input is ignored. Otherwise the input is parsed as comma-separated symbols and
        /// replaces either the default set or the full set. Answers already cached by IsLULDTier1
        /// are not recomputed.
        /// </summary>
        public static void SetLULDSymbols(string symbolList, bool defaultOnly = false)
        {
            if (string.IsNullOrWhiteSpace(symbolList))
                return;
            lock (_luldLock)
            {
                if (defaultOnly)
                    _LULDDefaultStocks = new HashSet<string>(symbolList.SplitCSV());
                else
                    _LULDStocks = new HashSet<string>(symbolList.SplitCSV());
            }
        }

		#region IDisposable Support
		private bool disposedValue = false;
		/// <summary>
		/// Disposes SymbolLock on the first explicit Dispose; later calls do nothing. The lock
		/// throws ObjectDisposedException if used afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					SymbolLock.Dispose();
				}

				disposedValue = true;
			}
		}


		public void Dispose()
		{
			Dispose(true);
		}

        #endregion

        #region TEST
        public int[] TEST_PageMap { get { return PageMap; } }
        #endregion

        /// <summary>
        /// Comma-separated symbol list loaded into the default set when IsLULDTier1 is asked before
        /// a full list has been set.
        /// </summary>
        private const string _luldDEFAULT = "SPY,QQQ,IWM,HYG,EEM,EFA,IVV,LQD,TLT,GLD,XLF,VOO,GDX,XLK,DIA,VXX,XLV,FXI,XLE,XLU,XLI,EWZ,IEMG,JNK,XLP,VTI,IEFA,AGG,VEA,VWO,IYR,XLY,GDXJ,SMH,XBI,VNQ,XOP,IEF,EWJ,MDY,USO,BND,EMB,SH,XLB,IBB,IJR,SHY,SHV,KRE,IAU,BIL,SLV,USMV,IWF,IJH,VCIT,VCSH,ACWI,IWD,MCHI,VTV,TIP,SPLV,XLRE,VEU,EWY,VGK,VGT,GOVT,VUG,SOXX,XLC,MBB,VIG,SCHF,XRT,EWT,IGV,PFF,BSV,IEI,IWB,ITOT,EZU,VT,BKLN,MUB,IVE,QUAL,VXUS,VYM,SVXY,INDA,MINT,VO,ASHR,VB,IVW,AMLP,EWH,IGSB,SCHX,JPST,RSX,PSQ,BNDX,RSP,IWR,MTUM,IWN,SPLG,VIXY,ITB,SPYG,EWG,SJNK,SCHB,EWW,BIV,KWEB,SCHD,IWO,SCZ,HYLB,DGRO,VGSH,OEF,IGIB,EFAV,IXUS,SPTS,KBE,FEZ,ACWX,AAXJ,OIH,EWU,SPDW,RWM,XHB,SCHE,DVY,SDY,FLOT,IHI,VBR,USHY,SHYG,SPYV,SCHP,CWB,VMBS,DOG,FDN,NEAR,SCHO,VTEB,EWC,IWS,BLV,SPIB,VCLT,IWV,NOBL,EMLC,ESGU,EFV,VV,FVD,FTSM,VDE,VLUE,SPSB,SPEM,IWP,MGK,SCHG,VGIT,GBIL,SPAB,SPTI,EWA,VHT,SCHH,VOE,UNG,EFG,HDV,VFH,EDV,XME,ITA,HYD,BBEU,JETS,PGX,SCHV,VXF,VBK,SCHZ,SCHA,IUSG,DXJ,VTIP,BBJP,ESGE,LMBS,AMJ,ICSH,SCHR,PCY,SPYD,VGLT,ILF,IUSV,IJS,SPHD,ACWV,SPTL,VTWO,EWL,FTEC,IYW,VPL,EEMV,ARKK,GLDM,USIG,TFI,FPE,VOOG,UUP,SCHM,IYE,SGOV,VDC,IYT,VNQI,FNDX,GSY,IYF,DBEF,IDV,VPU,FTCS,GSLC,EPI,ANGL,FNDF,IEUR,FLRN,SKYY,SPMD,SPTM,HYS,PHYS,IJJ,SRLN,VSS,VOT,FIXD,PDBC,EWP,PRF,BOND,PTLC,EWQ,REM,MOAT,EPP,HEDJ,IJK,SPHQ,ISTB,GUNR,SHM,SUB,IUSB,FNDA,KBWB,VONG,TOTL,QTEC,FLGV,TLH,IJT,HEFA,IXN,SGOL,VOX,EZA,ONEQ,IYG,VIS,XMLV,USFR,XAR,SPSM,FXH,SPMB,IGLB,RODM,FNDE,STIP,RWX,HYMB,MDYV,SPLB,IGF,SLYV,IYH,VWOB,PZA,DGRW,SIZE,SCHC,VCR,EWI,XSLV,VONV,HYLS,DON,ARKW,MGC,PRFZ,DBC,REET,IDEV,MLPA,EMLP,VNLA,PXF,SLQD,IGM,EWS,FXL,RWR,IWY,EIDO,DEM,BETZ,CEF,ESGD,AGGY,BNO,BOTZ,IEV,IXC,USRT,EUFN,FTSL,MDYG,VIGI,URTH,IHF,SPIP,PXH,TBF,FBT,HEZU,DGS,FXO,SPHB,FREL,VAW,ARKG,FXU,KSA,GVI,IGOV,FHLC,ZROZ,IAGG,IDU,QLTA,XLG,FBND,DLN,IQLT,MGV,ITM,PULS,RPV,BBIN,TAN,VONE,JKE,RWO,ECH,CIBR,VYMI,LGLV,RDVY,RPG,FNDC,GSIE,IXJ,DBO,MJ,PSK,BAB,QYLD,SLYG,SIL,EWM,VOOV,BBRE,THD,CMF,PPLT,PDP,XT,FXY,BSCK,BWX,FXE,CWI,ICF,FMB,PALL,EUM,PGF,CQQQ,BSCM,FENY,PSLV,GXC,AGZ,XSOE,XSD,BSJL,GNR,FXD,VIOO,SJB,FV,IPAY,DES,FUTY,PHB,ESGV,MLPI,FDL,AOM,SPDN,KIE,JHMM,DSI,HEWJ,ICLN,VRP,JPIN,IYZ,SMMV,EBND,TUR,HACK,BSCL,RING,ICVT,RYT,ERUS,MLPX,CLOU,DFEB,INTF,FNCL,KOMP,IYC,LIT,AOR,DLS,FLCB,IDLV,FCG,SUSA,EWD,XES,SCHK,QUS,PFFD,RDIV,BBAX,BSJM,ROBO,CLTL,SLY,IOO,GEM,LRGF,LEMB,IGE,FXN,QQEW,HDGE,EMHY,GSUS,IEO,USL,IVOO,BSJK,SRVR,FSTA,SDOG,FJUN,FPX,JKH,TFLO,GSG,XMMO,IYY,FTA,SILJ,IBDM,FDIS,LTPZ,DWSH,PPA,IBDL,AIA,DBEU,PKW,MNA,BAR,NFRA,EWN,BSCN,SDIV,IYJ,FLQL,IPAC,DVYE,EWX,VSGX,SPGP,LDEM,QAI,QDF,AOK,SRET,PTNQ,JPUS,BBCA,PLW,BSCO,JAGG,TDIV,DBJP,USSG,CORP,IBDN,FTC,FEX,SWAN,PEJ,EPHE,DJP,PDN,KBA,PCEF,EMQQ,FINX,FCOM,TAIL,COMT,WCLD,AOA,PWV,SIXH,IBDO,FDVV,FEM,IXG,INDY,IQDF,REGL,IAT,IHDG,IBDP,EZM,LVHD,BTAL,VIOV,SUSL,SMDV,GWX,FDLO,VTC,DBA,KXI,FIVG,SIVR,PTMC,VIIX,DWM,NUAG,MXI,IBUY,DIV,IWC,CFA,XPH,JHML,EES,ZIV,PEY,REZ,FDT,HDEF,IBDQ,LDUR,TLTD,PTH,TILT,TPYP,GBF,IWX,SMLF,EPOL,TDTT,FXF,UGA,DHS,IWL,FLJP,PBW,PNQI,FXB,PFXF,FIDU,JMST,HYEM,PAPR,PWZ,ILTB,RHS,IEZ,PSJ,PPH,IVLU,GERM,ULST,VNM,ESPO,DWX,CSM,BSJN,RPAR,LQDH,EMGF,AAAU,BBH,OGIG,BNDW,GREK,PQDI,USDU,RYH,NULV,QEFA,OMFL,CMBS,DTD,HEWG,GNMA,BKF,NXTG,EEMA,VTHR,IYK,EPS,QQQE,CXSE,IBDR,GLTR,OUSA,XHE,CLIX,IYM,IVOV,BSCP,SHYL,PHO,FTSD,DIAL,FLTR,VTWV,JMBS,MDIV,IMTM,RWL,FFTY,NANR,GIGB,FNX,FEP,BJAN,XSW,FFTI,SPYX,GTO,VIDI,PWB,IXP,SHYD,JXI,AVUS,EAGG,STPZ,GMF,FYX,MEAR,EFZ,PJAN,PMAY,VIXM,FLCO,RYU,FGD,MUNI,FM,ARKQ,DAUG,CFO,FTLS,EWZS,RAVI,IHE,PSCH,CDC,EELV,JO,FEMB,TECB,VTWG,VIOG,FNY,HAUZ,EUSA,CGW,FXR,CEMB,SIXA,IYLD,DFJ,EMBD,FCVT,NULG,MOO,FLDR,PTF,OUNZ,VRIG,IVOG,MORT,QDEF,SNPE,XNTK,AVDE,JQUA,SECT,FIW,RYE,AVUV,CRBN,AMZA,QCLN,JKG,FDG,PSI,JHSC,OILK,IFV,SMLV,SPGM,DFE,FVC,ESML,CDL,FXC,RXI,EDIV,JKD,IGHG,NTSX,JPEM,RGI,EMTY,FCOR,POCT,JPHY,RTH,FALN,FXG,BYLD,GSEW,ARKF,GQRE,PID,NYF,FFEB,BIZD,SUSB,FVAL,IFGL,SIXL,WIP,DEEP,UJAN,JKI,TMFC,EEMS,MYY,IAI,FLTB,ATMP,JKF,SBIO,SPBO,DTN,ENZL,EQAL,HYZD,FMAT,KBWD,IBDS,AWTM,PJP,BCI,USMC,UCON,XTN,ONLN,DOL,RYF,FDRR,PICK,BWZ,BBUS,PJUL,NUSC,DNL,SMIN,HTRB,DTH,DEUS,MFEM,EXI,HUSV,TDTF,FPEI,VUSE,PAVE,PBP,PSP,PTBD,PJUN,SNLN,JPGB,LRGE,AAPL,MSFT,AMZN,FB,GOOGL,GOOG,BRK.B,JNJ,V,PG,HD,JPM,UNH,NVDA,MA,VZ,DIS,PYPL,ADBE,MRK,NFLX,PFE,T,INTC,BAC,CMCSA,PEP,WMT,CRM,KO,ABT,CSCO,XOM,ABBV,TMO,CVX,MCD,COST,ACN,BMY,AMGN,NEE,MDT,NKE,AVGO,LIN,DHR,UNP,LLY,TXN,QCOM,PM,LOW,ORCL,UPS,HON,IBM,AMT,C,LMT,AMD,MMM,CHTR,BLK,BA,SBUX,RTX,WFC,FIS,SPGI,CVS,NOW,GILD,MDLZ,MO,INTU,ISRG,TGT,BDX,ZTS,PLD,CAT,BKNG,ANTM,VRTX,EQIX,CCI,TMUS,CI,CL,D,TJX,AXP,ATVI,REGN,APD,GS,MS,CME,AMAT,DE,DUK,ADP,SYK,MMC,CSX,ICE,FISV,ITW,BSX,SO,CB,GE,HUM,SHW,KMB,LRCX,NEM,ADSK,NOC,NSC,PGR,ILMN,TFC,DG,GPN,USB,FDX,MU,EW,ECL,EL,AON,BIIB,MCO,PNC,ROP,ADI,WM,COP,BAX,DD,EA,EMR,DLR,SCHW,ETN,DXCM,AEP,LHX,GIS,EBAY,SRE,CNC,GM,CTSH,XEL,EXC,GD,HCA,ORLY,SBAC,INFO,KLAC,DOW,IDXX,APH,ROST,MSCI,TEL,TROW,CMI,CMG,MNST,TWTR,VRSK,CDNS,A,PCAR,STZ,JCI,COF,SNPS,BK,MET,WBA,ALL,SYY,PSA,ES,KR,IQV,WEC,TRV,CLX,YUM,AZO,ZBH,TT,PPG,PRU,FAST,KMI,ANSS,PEG,SLB,PSX,F,AFL,MCHP,EOG,CTAS,PH,ROK,RMD,WLTW,WMB,HPQ,AIG,AWK,MSI,BBY,OTIS,MAR,XLNX,STT,DHI,BLL,GLW,MCK,MKC,SWK,ADM,ED,MPC,TDG,HLT,SWKS,CARR,MTD,DLTR,PAYX,CHD,AME,WELL,ALXN,DTE,VLO,CERN,KHC,HSY,PPL,APTV,ARE,FCX,ALGN,LEN,WY,CTVA,VRSN,AVB,FTV,O,CPRT,FLT,WST,AJG,EIX,AEE,ETR,VFC,SPG,EFX,KEYS,TTWO,FRC,AMP,EQR,RSG,TSN,ODFL,MXIM,MKTX,CAG,TSCO,LUV,AMCR,LH,AKAM,NTRS,KMX,FTNT,HOLX,PXD,LYB,KSU,CMS,TFX,K,INCY,VMC,CTXS,CDW,DOV,LVS,DPZ,DFS,DAL,VAR,BR,DGX,MAS,FE,QRVO,GWW,ABC,ZBRA,CAH,GRMN,COO,NDAQ,VTR,EXPD,CBRE,HIG,VIAC,HRL,PEAK,HAL,NVR,PAYC,FITB,IP,XYL,ABMD,FMC,DRE,NUE,MTB,ESS,TIF,GPC,TYL,WAT,STE,EXR,BF.B,MLM,IEX,JKHY,IFF,SYF,PKI,LNT,CHRW,MAA,URI,SJM,SIVB,HES,NLOK,LDOS,OXY,ATO,ULTA,HPE,CE,EXPE,BXP,ETFC,WAB,ANET,KEY,IR,CINF,JBHT,EVRG,PHM,J,FBHS,OMC,TDY,AES,WHR,OKE,IT,PFG,BIO,AAP,CNP,RF,CTL,CFG,MGM,BKR,STX,RCL,DRI,WDC,HAS,UDR,CXO,WU,CBOE,HBAN,ALB,EMN,LKQ,HSIC,AVY,NTAP,XRAY,ALLE,LW,RJF,PKG,FOXA,UHS,NRG,CPB,L,WRB,UAL,RE,DISH,TXT,NI,IRM,PNW,MYL,BWA,GL,SNA,COG,FFIV,JNPR,WYNN,HST,DVA,ROL,PNR,WRK,AIZ,CF,PRGO,LYV,LNC,PWR,TAP,IPG,FANG,CCL,AOS,REG,RHI,HII,HWM,SEE,DISCK,LB,NWL,AAL,MOS,BEN,APA,CMA,HBI,NWSA,ZION,NLSN,IPGP,FRT,VNO,MHK,AIV,LEG,DXC,FLIR,NBL,PBCT,NOV,KIM,MRO,ALK,DVN,TPR,FOX,NCLH,FLS,IVZ,HFC,UNM,SLG,PVH,DISCA,XRX,FTI,RL,GPS,KSS,HRB,NWS,UAA,UA,COTY,OXY.WT,BRKB,TSLA,XTSLA,SQ,ZM,LULU,UBER,DOCU,VEEV,SPOT,TWLO,USD,WDAY,CSGP,SPLK,PANW,MTCH,OKTA,RNG,W,MRVL,TEAM,COUP,YUMC,SGEN,KKR,TTD,MRNA,EPAM,TRU,TDOC,ALNY,ETSY,INVH,TER,ROKU,LBRDK,HZNP,MKL,BMRN,SUI,PINS,SSNC,GDDY,FDS,PODD,BFB,CTLT,UBFUT,TRMB,POOL,BURL,DDOG,ACGL,CRWD,EXAS,QGEN,FICO,MPWR,BAH,LNG,WPC,NDSN,BKI,HUBS,Z,ELS,MOH,VMW,VICI,CGNX,CVNA,SRPT,SEDG,GNRC,WORK,RPM,BRO,MASI,NLY,ELAN,CRL,NBIX,AMTD,KDP,MPW,WTRG,ZEN,AVLR,TECH,LII,IAC,VST,CONE,PTC,GGG,CHGG,CCK,CABO,ENTG,STNE,RGLD,GWRE,DELL,CIEN,MDB,PCG,ZS,ATUS,QDEL,FNF,AVTR,RNR,TREX,ON,IMMU,EQH,ZNGA,MTN,ALLY,APO,G,CPT,AGNC,SCI,AZPN,ENPH,CDAY,OLED,GLPI,WSO,DOX,GLIBA,NUAN,NVCR,RGEN,HUBB,COLD,CHE,FIVN,TTC,XPO,ATR,AMH,AMED,GRUB,PEN,Y,WSM,LVGO,FWONK,BFAM,NYT,UGI,BERY,SAM,IONS,SIRI,OC,VER,DT,LEA,GH,CSL,MKSI,CREE,JAZZ,WEX,LYFT,SMG,DCI,RS,GNTX,PTON,EXEL,HEIA,HDS,CASY,KRC,OHI,LITE,BYND,IAA,PRAH,VOYA,BG,LPLA,TNDM,OGE,RGA,PII,FND,GLOB,PLAN,ST,FIVE,ACM,STLD,HRC,LAMR,FSLR,SRCL,SEIC,THO,PFPT,EHC,NNN,LSXMK,TXG,CACI,ARW,DNKN,STOR,ERIE,FSLY,CBSH,OLLI,AYX,MANH,KNX,CUBE,POST,CDK,INGR,BWXT,IPHI,USFD,REXR,LECO,HTA,FR,ARMK,RP,FAF,ESTC,CLGX,ITT,SBNY,EWBC,FHN,PRI,SNX,SON,SMAR,OSK,AXTA,BC,AFG,JBL,MIDD,AAXN,HEI,SERV,SAIC,DBX,TOL,FLO,LSTR,COR,UTHR,KMPR,EEFT,JLL,PEGA,PB,ZG,IDA,CUZ,PCTY,NATI,LSI,DEI,AYI,XLRN,EVBG,MSA,HLF,HOG,TW,EV,ORI,CACC,WWD,ETRN,MAN,MDU,AGCO,ALSN,ACC,NET,FCN,LOPE,ACAD,WH,DLB,EQT,HAE,ATH,MRCY,BRKR,LFUS,CW,HUN,PLNT,RBC,NYCB,STWD,AXS,NXST,TRGP,LOGM,GMED,VVV,JEF,BLUE,IOVA,CFR,ASH,TCF,ARES,MAT,QRTEA,GBT,NTNX,TPX,WEN,NFG,GPK,IART,NVST,SYNH,SCCO,SKX,WAL,BRX,SRC,CRI,EXP,THG,HIW,PSTG,RYN,PE,ICUI,HE,JBGS,IBKR,FTDR,NKTR,CRUS,VRT,MORN,LAZ,NRZ,AN,TKR,AWI,CHH,CFX,PNFP,EQC,AMG,FEYE,BPOP,SNV,CHNG,CC,NVT,HPP,MTG,ADPT,CG,LBRDA,LSXMA,HXL,UHAL,ALKS,COHR,AL,CLH,BFA,OZK,SLGN,GO,AVT,DKS,ACHC,FL,AGR,OFC,JBLU,BHF,CR,ENR,WBS,NEWR,MSGS,UNVR,NEU,MSM,SLM,WPX,FNB,TREE,TWOU,NCR,XEC,SFM,AGIO,WTM,GRA,HAIN,TDC,MDLA,RETA,ESI,OUT,PACW,SAGE,HHC,KEX,TCO,SPB,BOH,TDS,VMI,FCNCA,CBT,SPR,AM,WTFC,PINC,UMPQ,STL,EVR,R,NUS,FHB,WLK,EPR,COLM,TRIP,WWE,THS,OMF,MUR,APLE,ADS,WYND,VSAT,H,HP,STAY,ASB,CPRI,MIC,PS,WRI,PD,PK,COMM,REYN,TRN,PPD,AGO,UI,SABR,BDN,BILL,SATS,BOKF,CPA,GHC,JWA,SNDR,VIRT,PAG,MCY,SWCH,JWN,SIX,PGRE,SC,OLN,ADT,LGFB,CNA,CLR,SWI,FWONA,SPCE,PPC,MSGE,LENB,TFSL,ANAT,ESRT,LGFA,EAF,BPYU,USM,SEB,GTES,VIACA,FAU0,ESU0";
        /// <summary>
        /// Null until SetLULDSymbols is called with defaultOnly false; IsLULDSet reports whether it
        /// is set.
        /// </summary>
        private static HashSet<string> _LULDStocks = null;
        private static HashSet<string> _LULDDefaultStocks = null;
        private static object _luldLock = new object();
        /// <summary>
        /// Cached answer of IsLULDTier1, set only once a full list exists.
        /// </summary>
        private bool? IsTier1 = null;

    }
}
