using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// The candle engine of a chart. It builds ChartCandles from a symbol's ticks (intraday) or its daily
    /// HistQuotes (historical), in the chart type and candle size set on it, and raises Updated when the
    /// candles change: with FullRecalc after a rebuild, without it after new ticks were added.
    ///
    /// Chart X values: on time-based charts a candle's Timestamp is its chart time in milliseconds, where
    /// chart time is the real time shifted by its session's Offset so that the gaps between sessions
    /// (Offsets) are closed. On the other charts (tick, volume, range, renko, point and figure) Timestamp
    /// is the chart time of the candle's first tick, but their chart X is the candle's number. Historical
    /// candles keep their day (ms) in Timestamp, and their chart X is the candle's number too.
    /// </summary>
    public class ChartDataObject : IDisposable
    {
        public delegate void UpdateEvent(bool FullRecalc, bool FromDataObject);
        /// <summary>Raised after the candles changed; FullRecalc is true after a rebuild.</summary>
        public event UpdateEvent Updated;

        /// <summary>Days an account's plan lets charts show (0: no limit); older candles are hatched.</summary>
        public static int NumDaysRestricted = 0;

        private static int _instanceCounter = 0;
        public readonly int InstanceID = System.Threading.Interlocked.Increment(ref _instanceCounter);

        public readonly object ChartRecalcLock = new object();
        public string Name;
        public ChartWindow ParentChart;
        public SymbolData Symbol;
        public bool Inverted;
        /// <summary>The caller runs the recalcs itself (ChartRecalcThreadMain) rather than on each data change.</summary>
        public bool ParentThreadHandling = false;
        private bool _subscribed = false;
        private bool _killed = false;

        public List<ChartCandle> ChartCandles = new List<ChartCandle>();
        /// <summary>The ticks the candles were built from, in order.</summary>
        public List<TickQuote> ChartTicks = new List<TickQuote>();
        public TimeOffset[] Offsets = new TimeOffset[0];
        /// <summary>The sessions after the last one with data, for padding the X axis.</summary>
        public TimeOffset[] FutureOffset = new TimeOffset[0];
        /// <summary>The daily bars the historical candles were built from, oldest first.</summary>
        public HistQuote[] HistQuotes = new HistQuote[0];
        public HistEvent[] HistEvents = new HistEvent[0];
        public HistQuote LastHistQuote;
        public HistQuote PrevHistQuote;
        public List<DayLabel> DayLabels = new List<DayLabel>();

        /// <summary>Intraday: ticks per candle (time), count per candle (tick/volume charts), minutes (volume-by-price) or box size × 1,000,000.</summary>
        public long CandleSize = TimeSpan.TicksPerMinute;
        /// <summary>Historical candle size (days, weeks, months ...), and the chosen frequency of range charts.</summary>
        public ChartFrequency HistCandleSize = new ChartFrequency(1, MTChartFreqType.Days);
        public MTChartType ChartType = MTChartType.Candlestick;
        private bool _intraday = true;
        public int NumDays = 1;
        private string _timeframeID = null;
        public ChartExtendedHoursDisplay ShowExtendedHours = ChartExtendedHoursDisplay.Default;
        public PortfolioChartDisplayType PortDisplayType;

        public bool NeedsBidAsk = false;
        /// <summary>Loaded by a trendline alert (MTAlertHandlerTrendline) to place its line: no chart window shows it.</summary>
        public bool ForTrendlineAlert = false;
        public bool HeikenAshi = false;
        public bool UseMidPoint = false;
        public bool Stairs = false;
        public bool UseHighLow = false;
        public bool AdjustDividends = false;
        public bool CombinePF = false;
        public bool RenkoWithWicks = false;
        public bool BoxSizePercent = false;
        public bool ForceIgnoreBreaks = false;
        /// <summary>Boxes a point and figure column has to turn back before a new column starts.</summary>
        public int Reversal = 3;
        public int VbPLevels = 0;
        public int DetailedTickCount = 0;

        public bool JustDidFullRecalc = false;
        public DateTime JustDidFullRecalcDT;
        public bool WasOnlyPartialUpdate = false;
        public string OldTimeZoneID;
        public long NextFullRecalcTimeStamp = 0;
        /// <summary>Candles before this number are older than the plan's days on charts (0: none).</summary>
        public int RestrictedDayHatchStart = 0;
        public double SmallestIncrement = 0.0000000001;
        /// <summary>The symbol's volume up to the last tick.</summary>
        public double LastCumulativeVolume = 0;
        /// <summary>The price the Y axis label marks (the last close).</summary>
        public double ShownValue = 0;
        public int CurrOff = 0;

        /// <summary>Volume traded on up-ticks (SumPos) and down-ticks (SumNeg, kept negative) of the built ticks.</summary>
        public class VolumeSums
        {
            public double SumPos;
            public double SumNeg;
        }
        public VolumeSums Volumes = new VolumeSums();
        private double _lastTickPrice = 0;

        /// <summary>
        /// Volume by price of each candle (volume-by-price charts): for candle i, VbPCandles[i] maps the
        /// price levels (VbPLevels of them between the candle's low and high) to the volume traded there.
        /// </summary>
        public List<SortedDictionary<double, double>> VbPCandles
        {
            get
            {
                var result = new List<SortedDictionary<double, double>>();
                lock (ChartRecalcLock)
                {
                    int levels = Math.Max(1, VbPLevels);
                    foreach (ChartCandle c in ChartCandles)
                    {
                        var map = new SortedDictionary<double, double>();
                        double step = (c.High - c.Low) / levels;
                        for (int t = c.FirstCandleTick; t <= c.LastCandleTick && Symbol != null && t < Symbol.NumTicks; t++)
                        {
                            TickQuote q = Symbol.Ticks[t];
                            double p = Inverted ? -TickPrice(q) : TickPrice(q);
                            double level = step <= 0 ? c.Low : c.Low + Math.Min(levels - 1, Math.Floor((p - c.Low) / step)) * step;
                            double v;
                            map.TryGetValue(level, out v);
                            map[level] = v + q.Volume;
                        }
                        result.Add(map);
                    }
                }
                return result;
            }
        }

        private ChartDataObjectState _state = new ChartDataObjectState();
        // renko/point and figure: current direction (1 up, -1 down, 0 none) and the last box edge
        private int _boxDir = 0;
        private double _boxBase = double.NaN;
        private double _boxVolume = 0;   // volume of the ticks since the last brick, which the next brick carries
        private long _countInCandle = 0;

        public class DayLabel
        {
            public int CandleNum;
            public DateTime DT;
            public string DOW;
            public string ShortDT;
        }

        public ChartDataObject(ChartWindow parent, string sym, bool intraday, bool inverted)
        {
            Name = "CHART";
            ParentChart = parent;
            _intraday = intraday;
            Inverted = inverted;
            Symbol = SData.Current?.Subscribe(sym, SData.SubscribeType.DataChanged, Data_QuoteChanged);
            if (Symbol != null)
            {
                SData.Current.Subscribe(sym, SData.SubscribeType.HistDataChanged, HistData_Changed);
                _subscribed = true;
                _timeframeID = Symbol.TimeFrameID;
            }
        }

        /// <summary>A data object for work without a chart (scans, alerts, API, ZVR); NotForChart objects are not kept up by data changes.</summary>
        public ChartDataObject(string name, SymbolData existingSymbolData, bool NotForChart = false)
        {
            Name = name;
            Symbol = existingSymbolData;
            if (Symbol != null)
                _timeframeID = Symbol.TimeFrameID;
            if (!NotForChart && Symbol != null && SData.Current != null)
            {
                SData.Current.Subscribe(Symbol.Symbol, SData.SubscribeType.DataChanged, Data_QuoteChanged);
                SData.Current.Subscribe(Symbol.Symbol, SData.SubscribeType.HistDataChanged, HistData_Changed);
                _subscribed = true;
            }
        }

        #region Settings

        public bool Intraday
        {
            get { return _intraday; }
            set { _intraday = value; }
        }

        public bool Historical
        {
            get { return !_intraday; }
        }

        public string TimeframeID
        {
            get { return _timeframeID; }
            set { _timeframeID = value; }
        }

        /// <summary>The time frame in use: the one set, else the symbol's default.</summary>
        public string TimeframeIDDisplay
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_timeframeID)) return _timeframeID;
                return Symbol?.DefaultTimeFrameID;
            }
        }

        public TimeFrame TimeFrame
        {
            get { return MTUtil.GetTimeFrameOrDefault(TimeframeIDDisplay); }
        }

        public bool IsBTC
        {
            get { return Symbol != null && Symbol.IsCryptoCurrency && Symbol.Symbol.EndsWith("BTC"); }
        }

        private enum CandleKind { Time, TickCount, VolumeCount, Range, Renko, PointFigure, VbP }

        private CandleKind Kind
        {
            get
            {
                switch (ChartType)
                {
                    case MTChartType.Line_Tick:
                    case MTChartType.Tick_Candlestick:
                    case MTChartType.Tick_OHLC:
                        return CandleKind.TickCount;
                    case MTChartType.Volume_Candlestick:
                    case MTChartType.Volume_OHLC:
                        return CandleKind.VolumeCount;
                    case MTChartType.Range_Candlestick:
                    case MTChartType.Range_OHLC:
                    case MTChartType.Kase_Candlestick:
                    case MTChartType.Kase_OHLC:
                        return CandleKind.Range;
                    case MTChartType.Renko:
                        return CandleKind.Renko;
                    case MTChartType.PandF:
                        return CandleKind.PointFigure;
                    case MTChartType.VbP_Candles:
                        return CandleKind.VbP;
                    default:
                        return CandleKind.Time;
                }
            }
        }

        /// <summary>Candles stand for spans of time (X is time), rather than for counts or price moves; historical charts plot by candle number.</summary>
        public bool ChartIsTimeBased
        {
            get { return Intraday && Kind == CandleKind.Time; }
        }

        public static long FromRangeSizeToLong(double rangeSize)
        {
            return Convert.ToInt64(Math.Round(rangeSize * 1000000));
        }

        public static double FromLongToRangeSize(long candleSize)
        {
            return candleSize / 1000000.0;
        }

        /// <summary>When the sessions must be worked out again: the next rollover of the time frame, in ticks.</summary>
        public static long RecalcNextFullRecalcTimeStamp(TimeFrame TF)
        {
            DateTime now = DateTime.UtcNow;
            TimeOffset[] offs = MTUtil.CalcTimeOffsets(now.AddDays(1), 3, TF, ChartExtendedHoursDisplay.Always, 1, true);
            foreach (var o in offs)
                if (o.Rollover > now.Ticks)
                    return o.Rollover;
            return now.Date.AddDays(1).Ticks;
        }

        #endregion

        #region Data change handlers

        public void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            if (_killed || ParentThreadHandling) return;
            var change = (e as SymbolDataEventArgs)?.ChangeType;
            if (change == SymbolDataChangeType.Deleted || change == SymbolDataChangeType.Backfilled) FullRecalc();   // ticks taken out (spike removal) or merged in before the last (backfill) change candles already made
            else UpdateRecalc();
        }

        public void HistData_Changed(IMTData dataSource, EventArgs e)
        {
            if (_killed || ParentThreadHandling) return;
            FullRecalc();
        }

        /// <summary>Brings the candles up to date when the caller runs the recalcs itself.</summary>
        public void ChartRecalcThreadMain()
        {
            if (_killed) return;
            if (ChartCandles.Count == 0 || DateTime.UtcNow.Ticks >= NextFullRecalcTimeStamp)
                FullRecalc();
            else
                UpdateRecalc();
        }

        /// <summary>The chart has taken the candles of the last recalc: the full-recalc mark is cleared unless asked to keep it.</summary>
        public void FinishChartUpdate(bool KeepFullRecalcMark)
        {
            if (!KeepFullRecalcMark) JustDidFullRecalc = false;
            WasOnlyPartialUpdate = false;
        }

        /// <summary>
        /// The chart has taken the candles and queued its repaint. The candles stay as the last
        /// recalc left them (no rebuild here); FinishChartUpdate clears the recalc marks.
        /// </summary>
        public void StartChartUpdate()
        {
        }

        #endregion

        #region Building candles

        /// <summary>Rebuilds every candle from the symbol's data and raises Updated (unless Notify is false).</summary>
        public void FullRecalc(bool Notify = true)
        {
            if (_killed || Symbol == null) return;
            lock (ChartRecalcLock)
            {
                ChartCandles = new List<ChartCandle>();
                ChartTicks = new List<TickQuote>();
                DayLabels = new List<DayLabel>();
                _state = new ChartDataObjectState();
                _boxDir = 0;
                _boxBase = double.NaN;
                _boxVolume = 0;
                _countInCandle = 0;
                LastCumulativeVolume = 0;
                Volumes = new VolumeSums();
                _lastTickPrice = 0;
                OldTimeZoneID = MTSettings.DisplayTimeZoneID;

                if (Historical)
                    BuildHistorical();
                else
                {
                    CalcOffsets();
                    ProcessNewTicks();
                }
                FinishCandles(0);

                JustDidFullRecalc = true;
                JustDidFullRecalcDT = DateTime.UtcNow;
                WasOnlyPartialUpdate = false;
                NextFullRecalcTimeStamp = Historical ? DateTime.UtcNow.Date.AddDays(1).Ticks : RecalcNextFullRecalcTimeStamp(TimeFrame);
            }
            if (Notify) Updated?.Invoke(true, true);
        }

        /// <summary>Adds the ticks that came since the last recalc to the candles and raises Updated.</summary>
        public void UpdateRecalc()
        {
            if (_killed || Symbol == null) return;
            if (ChartCandles.Count == 0 && _state.LastProcessedTick == 0)
            {
                FullRecalc();
                return;
            }
            bool full = false;
            lock (ChartRecalcLock)
            {
                if (Historical)
                {
                    // the live last bar: today's ticks move the last daily candle
                    full = UpdateHistoricalLastBar();
                }
                else
                {
                    if (DateTime.UtcNow.Ticks >= NextFullRecalcTimeStamp)
                        full = true;
                    else
                    {
                        int firstChanged = Math.Max(0, ChartCandles.Count - 1);
                        ProcessNewTicks();
                        FinishCandles(firstChanged);
                    }
                }
                WasOnlyPartialUpdate = !full;
            }
            if (full)
                FullRecalc();
            else
                Updated?.Invoke(false, true);
        }

        private void CalcOffsets()
        {
            TimeFrame tf = TimeFrame;
            int days = Math.Max(1, NumDays);
            DateTime now = DateTime.UtcNow;
            long interval = ChartIsTimeBased ? Math.Max(1, CandleSize) : 1;
            Offsets = MTUtil.CalcTimeOffsets(now, days, tf, ShowExtendedHours, interval, false, !ForceIgnoreBreaks, ChartIsTimeBased);
            FutureOffset = MTUtil.CalcTimeOffsets(now.AddDays(3), 3, tf, ShowExtendedHours, interval, false, !ForceIgnoreBreaks, ChartIsTimeBased)
                .Where(o => o.OrigFrom > now.Ticks).ToArray();
        }

        /// <summary>The session (offset) that holds the given real time, or -1 if it falls in a gap.</summary>
        private int FindOffset(long origTicks, int startAt)
        {
            for (int i = Math.Max(0, startAt); i < Offsets.Length; i++)
            {
                if (origTicks < Offsets[i].OrigFrom) return -1;
                if (origTicks < Offsets[i].OrigTo) return i;
            }
            return -1;
        }

        private double TickPrice(TickQuote q)
        {
            if (UseMidPoint && q.Bid > 0 && q.Ask > 0)
                return (q.Bid + q.Ask) / 2.0;
            return q.Price;
        }

        private void ProcessNewTicks()
        {
            int numTicks = Symbol.NumTicks;
            ITickIndexer ticks = Symbol.Ticks;
            if (ticks == null) return;
            for (int i = _state.LastProcessedTick; i < numTicks; i++)
            {
                TickQuote q = ticks[i];
                _state.LastProcessedTick = i + 1;
                if (!q.IsValid || (q.Flags & TickQuote.FilterFlags) != 0) continue;
                double price = TickPrice(q);
                if (price <= 0) continue;
                if (Offsets.Length == 0) continue;
                // an inverted chart is built from negated prices
                if (Inverted) price = -price;

                int oi = FindOffset(q.QuoteTimeTicks, _state.offset);
                if (oi < 0) continue;
                _state.offset = oi;
                LastCumulativeVolume += q.Volume;
                // pressure: volume on up-ticks against volume on down-ticks
                if (_lastTickPrice != 0 && price > _lastTickPrice) Volumes.SumPos += q.Volume;
                else if (_lastTickPrice != 0 && price < _lastTickPrice) Volumes.SumNeg -= q.Volume;
                _lastTickPrice = price;
                // the chart's ticks carry chart time in ms, as its candles do
                TickQuote ct = q;
                ct.QuoteTimeTicks = (q.QuoteTimeTicks + Offsets[oi].Offset) / 10000;
                ChartTicks.Add(ct);
                AddPoint(i, oi, q.QuoteTimeTicks, price, q.Volume);
                // the day's high, low, open and close and its first and last candle, as pivots and session lines read them
                TimeOffset.UpdateHighLow(Offsets, oi, (float)price, q.QuoteTimeTicks);
                if (Offsets[oi].StartCandle == -1) Offsets[oi].StartCandle = ChartCandles.Count - 1;
                Offsets[oi].EndCandle = ChartCandles.Count - 1;
            }
            _state.LastUpdateNumTicks = numTicks;
        }

        private ChartCandle NewCandle(int tickIndex, int offsetIndex, long origTicks, double price, double volume)
        {
            var c = new ChartCandle
            {
                Open = price, High = price, Low = price, Close = price, PreHAClose = price,
                Volume = volume, StartTick = tickIndex, FirstCandleTick = tickIndex, LastCandleTick = tickIndex, NumTicks = 1
            };
            c.IsFirstInOffset = ChartCandles.Count == 0 || GetOffsetNumFromOrig(ChartCandles[ChartCandles.Count - 1].OrigTimestamp) != offsetIndex;
            c.OrigTimestamp = origTicks;
            c.OrigTimestampEnd = origTicks;
            c.Timestamp = (origTicks + (Historical ? 0 : Offsets[offsetIndex].Offset)) / 10000;
            c.TimestampEnd = c.Timestamp;
            return c;
        }

        private void AddToLast(int tickIndex, long origTicks, double price, double volume)
        {
            int n = ChartCandles.Count - 1;
            ChartCandle c = ChartCandles[n];
            if (price > c.High) c.High = price;
            if (price < c.Low) c.Low = price;
            c.Close = price;
            c.PreHAClose = price;
            c.Volume += volume;
            c.LastCandleTick = tickIndex;
            c.NumTicks++;
            if (!ChartIsTimeBased) c.OrigTimestampEnd = origTicks;
            if (!ChartIsTimeBased) c.TimestampEnd = OrigToChart(origTicks) / 10000;
            ChartCandles[n] = c;
        }

        private void AddPoint(int tickIndex, int oi, long origTicks, double price, double volume)
        {
            switch (Kind)
            {
                case CandleKind.Time:
                    {
                        TimeOffset off = Offsets[oi];
                        long size = Math.Max(1, CandleSize);
                        long chartT = origTicks + off.Offset;
                        long start = off.ChartFrom + (chartT - off.ChartFrom) / size * size;
                        if (ChartCandles.Count > 0 && ChartCandles[ChartCandles.Count - 1].Timestamp == start / 10000)
                            AddToLast(tickIndex, origTicks, price, volume);
                        else
                        {
                            var c = NewCandle(tickIndex, oi, start - off.Offset, price, volume);
                            c.Timestamp = start / 10000;
                            c.TimestampEnd = (start + size) / 10000;
                            c.OrigTimestampEnd = start - off.Offset + size;
                            ChartCandles.Add(c);
                        }
                        break;
                    }
                case CandleKind.TickCount:
                case CandleKind.VolumeCount:
                    {
                        long count = Math.Max(1, CandleSize);
                        if (ChartCandles.Count > 0 && _countInCandle < count)
                            AddToLast(tickIndex, origTicks, price, volume);
                        else
                        {
                            ChartCandles.Add(NewCandle(tickIndex, oi, origTicks, price, volume));
                            _countInCandle = 0;
                        }
                        _countInCandle += Kind == CandleKind.TickCount ? 1 : (long)Math.Max(1, volume);
                        break;
                    }
                case CandleKind.Range:
                    {
                        double range = BoxSize(price);
                        if (ChartCandles.Count > 0)
                        {
                            ChartCandle last = ChartCandles[ChartCandles.Count - 1];
                            if (Math.Max(last.High, price) - Math.Min(last.Low, price) <= range + range * 1e-9)
                            {
                                AddToLast(tickIndex, origTicks, price, volume);
                                break;
                            }
                            // the candle closes at its range edge, and the next opens there; a price more than a range away makes a candle of the range for each range it passes
                            double edge = price > last.High ? last.Low + range : last.High - range;
                            last.Close = edge;
                            last.High = Math.Max(last.High, edge);
                            last.Low = Math.Min(last.Low, edge);
                            ChartCandles[ChartCandles.Count - 1] = last;
                            double to;
                            do
                            {
                                to = price > edge ? Math.Min(price, edge + range) : Math.Max(price, edge - range);
                                var c = NewCandle(tickIndex, oi, origTicks, edge, volume);
                                c.High = Math.Max(edge, to); c.Low = Math.Min(edge, to); c.Close = to;
                                ChartCandles.Add(c);
                                edge = to; volume = 0;
                            } while (to != price);
                        }
                        else
                            ChartCandles.Add(NewCandle(tickIndex, oi, origTicks, price, volume));
                        break;
                    }
                case CandleKind.Renko:
                    AddRenko(tickIndex, oi, origTicks, price, volume);
                    break;
                case CandleKind.PointFigure:
                    AddPointFigure(tickIndex, oi, origTicks, price, volume);
                    break;
                case CandleKind.VbP:
                    {
                        // volume-by-price candles span CandleSize minutes and are plotted by their number
                        long size = Math.Max(1, CandleSize) * TimeSpan.TicksPerMinute;
                        if (ChartCandles.Count > 0 && ChartCandles[ChartCandles.Count - 1].OrigTimestamp == origTicks / size * size)
                            AddToLast(tickIndex, origTicks, price, volume);
                        else
                            ChartCandles.Add(NewCandle(tickIndex, oi, origTicks / size * size, price, volume));
                        break;
                    }
            }
        }

        /// <summary>The box (or range) size at a price: CandleSize / 1,000,000, or that percent of the price; with no size (0, or the 1 the chart window makes of 0 when no box size was chosen for the chart type yet) a hundredth.</summary>
        private double BoxSize(double price)
        {
            double size = CandleSize > 1 ? FromLongToRangeSize(CandleSize) : 0;
            if (BoxSizePercent) size = Math.Abs(price) * size / 100.0;
            return size > 0 ? size : Math.Max(SmallestIncrement, 0.01);
        }

        private void AddRenko(int tickIndex, int oi, long origTicks, double price, double volume)
        {
            double box = BoxSize(price);
            _boxVolume += volume;
            if (double.IsNaN(_boxBase))
            {
                _boxBase = Math.Floor(price / box) * box;
                return;
            }
            bool made = false;
            while (true)
            {
                double top = _boxDir >= 0 ? _boxBase + box : _boxBase + 2 * box;
                double bottom = _boxDir <= 0 ? _boxBase - box : _boxBase - 2 * box;
                if (price >= top)
                {
                    double open = _boxDir >= 0 ? _boxBase : _boxBase + box;
                    AddBrick(tickIndex, oi, origTicks, open, open + box, _boxVolume);
                    _boxBase = open + box;
                    _boxDir = 1;
                    made = true;
                }
                else if (price <= bottom)
                {
                    double open = _boxDir <= 0 ? _boxBase : _boxBase - box;
                    AddBrick(tickIndex, oi, origTicks, open, open - box, _boxVolume);
                    _boxBase = open - box;
                    _boxDir = -1;
                    made = true;
                }
                else break;
                _boxVolume = 0;
            }
            if (!made && RenkoWithWicks && ChartCandles.Count > 0)
            {
                ChartCandle last = ChartCandles[ChartCandles.Count - 1];
                last.High = Math.Max(last.High, price);
                last.Low = Math.Min(last.Low, price);
                ChartCandles[ChartCandles.Count - 1] = last;
            }
        }

        private void AddBrick(int tickIndex, int oi, long origTicks, double open, double close, double volume)
        {
            var c = NewCandle(tickIndex, oi, origTicks, open, volume);
            c.Close = close;
            c.PreHAClose = close;
            c.High = Math.Max(open, close);
            c.Low = Math.Min(open, close);
            c.Boxsize = Math.Abs(close - open);
            ChartCandles.Add(c);
        }

        /// <summary>Point and figure: a column goes on while the price makes new boxes its way and turns after Reversal boxes back.</summary>
        private void AddPointFigure(int tickIndex, int oi, long origTicks, double price, double volume)
        {
            double box = BoxSize(price);
            int rev = Math.Max(1, Reversal);
            if (ChartCandles.Count == 0)
            {
                var c = NewCandle(tickIndex, oi, origTicks, Math.Floor(price / box) * box, volume);
                c.Boxsize = box;
                ChartCandles.Add(c);
                _boxDir = 0;
                return;
            }
            int n = ChartCandles.Count - 1;
            ChartCandle col = ChartCandles[n];
            col.Volume += volume;
            col.NumTicks++;
            col.LastCandleTick = tickIndex;
            if (_boxDir >= 0 && price >= col.High + box)
            {
                col.High += Math.Floor((price - col.High) / box) * box;
                col.Close = col.High;
                if (_boxDir == 0) _boxDir = 1;
                ChartCandles[n] = col;
            }
            else if (_boxDir <= 0 && price <= col.Low - box)
            {
                col.Low -= Math.Floor((col.Low - price) / box) * box;
                col.Close = col.Low;
                if (_boxDir == 0) _boxDir = -1;
                ChartCandles[n] = col;
            }
            else if (_boxDir > 0 && price <= col.High - rev * box)
            {
                ChartCandles[n] = col;
                var c = NewCandle(tickIndex, oi, origTicks, col.High - box, 0);
                c.High = col.High - box;
                c.Low = c.High - Math.Floor((c.High - price) / box) * box;
                c.Close = c.Low;
                c.Boxsize = box;
                c.PFDual = CombinePF;
                ChartCandles.Add(c);
                _boxDir = -1;
            }
            else if (_boxDir < 0 && price >= col.Low + rev * box)
            {
                ChartCandles[n] = col;
                var c = NewCandle(tickIndex, oi, origTicks, col.Low + box, 0);
                c.Low = col.Low + box;
                c.High = c.Low + Math.Floor((price - c.Low) / box) * box;
                c.Close = c.High;
                c.Boxsize = box;
                c.PFDual = CombinePF;
                ChartCandles.Add(c);
                _boxDir = 1;
            }
            else
                ChartCandles[n] = col;
        }

        /// <summary>Daily bars from the stored HistQuotes, joined into the historical candle size (days, weeks, months, quarters, years), or made into the chart type's volume, range, renko or point and figure candles.</summary>
        private void BuildHistorical()
        {
            List<HistQuote> hq;
            // the daily quotes live in the store's pages until loaded
            Symbol.LoadHistQuotes();
            try
            {
                lock (Symbol.HistQuotes)
                    hq = Symbol.HistQuotes.Where(q => q.QuoteDate > 0).OrderBy(q => q.QuoteDate).ToList();
            }
            finally { Symbol.UnloadHistQuotes(); }
            HistEvents = Symbol.HistEvents.ToArray();
            if (NumDays > 0 && NumDays < 99999 && hq.Count > 0)
            {
                int firstDate = (int)(DateTime.UtcNow.Date.AddDays(-NumDays).Ticks / TimeSpan.TicksPerDay);
                hq = hq.Where(q => q.QuoteDate >= firstDate).ToList();
            }
            HistQuotes = hq.ToArray();
            if (hq.Count > 0) LastHistQuote = hq[hq.Count - 1];
            if (hq.Count > 1) PrevHistQuote = hq[hq.Count - 2];

            for (int i = 0; i < hq.Count; i++)
            {
                HistQuote q = hq[i];
                if (Inverted)
                    AddHistBar(q.QuoteDateTime, -q.Open, -q.Low, -q.High, -q.Close, q.Volume, i, i);
                else
                    AddHistBar(q.QuoteDateTime, q.Open, q.High, q.Low, q.Close, q.Volume, i, i);
            }
            UpdateHistoricalLastBar();
        }

        /// <summary>The first day of the candle a day belongs to.</summary>
        private DateTime HistCandleStart(DateTime day)
        {
            MTChartFreqType type = HistCandleSize == null ? MTChartFreqType.Days : HistCandleSize.FreqType;
            int n = HistCandleSize == null ? 1 : Math.Max(1, (int)Math.Round(HistCandleSize.Value));
            switch (type)
            {
                case MTChartFreqType.Weeks:
                    return day.AddDays(-(((int)day.DayOfWeek + 6) % 7)).Date;
                case MTChartFreqType.Months:
                    return new DateTime(day.Year, ((day.Month - 1) / n) * n + 1, 1);
                case MTChartFreqType.Quarter:
                    return new DateTime(day.Year, ((day.Month - 1) / 3) * 3 + 1, 1);
                case MTChartFreqType.Years:
                    return new DateTime(day.Year, 1, 1);
                default:
                    return day.Date;
            }
        }

        private int _histDaysInCandle = 0;

        /// <summary>Adds a day to the candles; firstQuote and lastQuote are the HistQuotes entries it joins (today's quote, not among them, gives an empty range past the last).</summary>
        private void AddHistBar(DateTime day, double open, double high, double low, double close, double volume, int firstQuote, int lastQuote)
        {
            if (open == 0 && close == 0) return;
            if (open == 0) open = close;
            if (low == 0) low = Math.Min(open, close);
            if (high == 0) high = Math.Max(open, close);
            if (Kind != CandleKind.Time && Kind != CandleKind.TickCount && Kind != CandleKind.VbP)
            {
                // volume, range, renko and point and figure candles are made as from ticks: the day's open, its extremes in the order of its move, and its close with its volume
                double[] path = close >= open ? new[] { open, low, high, close } : new[] { open, high, low, close };
                for (int p = 0; p < path.Length; p++)
                    AddPoint(firstQuote, -1, day.Date.Ticks, path[p], p == path.Length - 1 ? volume : 0);
                return;
            }
            DateTime start = HistCandleStart(day);
            bool sameCandle = false;
            if (ChartCandles.Count > 0)
            {
                ChartCandle last = ChartCandles[ChartCandles.Count - 1];
                if (HistCandleSize != null && HistCandleSize.FreqType == MTChartFreqType.Days && HistCandleSize.Value > 1)
                    sameCandle = _histDaysInCandle < (int)Math.Round(HistCandleSize.Value);
                else
                    sameCandle = last.OrigTimestamp == start.Ticks;
            }
            if (sameCandle)
            {
                int n = ChartCandles.Count - 1;
                ChartCandle c = ChartCandles[n];
                c.High = Math.Max(c.High, high);
                c.Low = Math.Min(c.Low, low);
                c.Close = close;
                c.PreHAClose = close;
                c.Volume += volume;
                c.NumTicks++;
                c.LastCandleTick = lastQuote;
                c.OrigTimestampEnd = day.Date.AddDays(1).Ticks;
                c.TimestampEnd = c.OrigTimestampEnd / 10000;
                ChartCandles[n] = c;
                _histDaysInCandle++;
            }
            else
            {
                long origStart = (HistCandleSize != null && HistCandleSize.FreqType == MTChartFreqType.Days) ? day.Date.Ticks : start.Ticks;
                ChartCandles.Add(new ChartCandle
                {
                    Open = open, High = Math.Max(high, Math.Max(open, close)), Low = Math.Min(low, Math.Min(open, close)),
                    Close = close, PreHAClose = close, Volume = volume, NumTicks = 1, FirstCandleTick = firstQuote, LastCandleTick = lastQuote,
                    OrigTimestamp = origStart, OrigTimestampEnd = day.Date.AddDays(1).Ticks,
                    Timestamp = origStart / 10000, TimestampEnd = day.Date.AddDays(1).Ticks / 10000,
                    IsFirstInOffset = ChartCandles.Count == 0
                });
                _histDaysInCandle = 1;
            }
        }

        /// <summary>
        /// Makes the last daily bar follow the symbol's quote (today's open, high, low and last); true when
        /// a new day began and the candles must be rebuilt.
        /// </summary>
        private bool UpdateHistoricalLastBar()
        {
            double last = Symbol.Last;
            if (last <= 0) return false;
            if (Inverted) last = -last;
            DateTime today = (Symbol.TradeTimeStamp == default(DateTime) ? DateTime.UtcNow : Symbol.TradeTimeStamp).Date;
            if (ChartCandles.Count > 0 && ChartCandles[ChartCandles.Count - 1].OrigTimestampEnd > today.Ticks && ChartCandles[ChartCandles.Count - 1].OrigTimestamp > today.Ticks)
                return false;
            int n = ChartCandles.Count - 1;
            if (n >= 0 && ChartCandles[n].OrigTimestampEnd > today.Ticks)
            {
                // today is already in the last candle: move its close and extremes
                ChartCandle c = ChartCandles[n];
                c.Close = last;
                c.PreHAClose = last;
                c.High = Math.Max(c.High, last);
                c.Low = Math.Min(c.Low, last);
                ChartCandles[n] = c;
                ShownValue = last;
                return false;
            }
            if (n >= 0 && HistCandleStart(today).Ticks == ChartCandles[n].OrigTimestamp && (HistCandleSize == null || HistCandleSize.FreqType != MTChartFreqType.Days))
                AddHistBar(today, last, last, last, last, 0, HistQuotes.Length, HistQuotes.Length - 1);
            else if (n < 0 || ChartCandles[n].OrigTimestampEnd <= today.Ticks)
                AddHistBar(today, last, last, last, last, 0, HistQuotes.Length, HistQuotes.Length - 1);
            return false;
        }

        /// <summary>Numbers the candles from FirstChanged on, applies Heikin-Ashi and inversion, and sets the day labels and hatching.</summary>
        private void FinishCandles(int FirstChanged)
        {
            int count = ChartCandles.Count;
            for (int i = FirstChanged; i < count; i++)
            {
                ChartCandle c = ChartCandles[i];
                c.candlenum = i;
                if (HeikenAshi)
                {
                    double haClose = (c.Open + c.High + c.Low + c.PreHAClose) / 4.0;
                    double haOpen = i == 0 ? (c.Open + c.PreHAClose) / 2.0 : (ChartCandles[i - 1].Open + ChartCandles[i - 1].Close) / 2.0;
                    c.Close = haClose;
                    c.Open = haOpen;
                    c.High = Math.Max(c.High, Math.Max(haOpen, haClose));
                    c.Low = Math.Min(c.Low, Math.Min(haOpen, haClose));
                }
                ChartCandles[i] = c;
            }
            if (count > 0)
                ShownValue = ChartCandles[count - 1].Close;
            if (count > 0) _state.LastCandle = ChartCandles[count - 1];

            // day labels: the first candle of each day
            if (FirstChanged == 0) DayLabels = new List<DayLabel>();
            DateTime lastDay = DayLabels.Count > 0 ? DayLabels[DayLabels.Count - 1].DT : DateTime.MinValue;
            for (int i = FirstChanged; i < count; i++)
            {
                DateTime day = new DateTime(ChartCandles[i].OrigTimestamp).Date;
                if (Historical) day = new DateTime(day.Year, day.Month, 1);
                if (day != lastDay)
                {
                    DayLabels.Add(new DayLabel { CandleNum = i, DT = day, DOW = Historical ? day.ToString("MMM") : day.DayOfWeek.ToString().Substring(0, 3), ShortDT = Historical ? day.ToString("yyyy") : day.ToString("M/d") });
                    lastDay = day;
                }
            }

            // candles older than the plan's days on charts are hatched
            RestrictedDayHatchStart = 0;
            if (NumDaysRestricted > 0 && count > 0)
            {
                long cutoff = DateTime.UtcNow.Date.AddDays(-NumDaysRestricted).Ticks;
                int i = ChartCandles.FindIndex(c => c.OrigTimestamp >= cutoff);
                RestrictedDayHatchStart = i < 0 ? count : i;
            }
        }

        #endregion

        #region Chart and real time

        /// <summary>The offset that holds a real time, or the last one before it; -1 before the first.</summary>
        private int GetOffsetNumFromOrig(long origTicks)
        {
            int found = -1;
            for (int i = 0; i < Offsets.Length; i++)
            {
                if (Offsets[i].OrigFrom <= origTicks) found = i;
                else break;
            }
            return found;
        }

        /// <summary>The offset that holds a chart time (ticks), or the last one before it; 0 before the first.</summary>
        public int GetOffsetNumFromChart(long chartTicks)
        {
            int found = 0;
            for (int i = 0; i < Offsets.Length; i++)
            {
                if (Offsets[i].ChartFrom <= chartTicks) found = i;
                else break;
            }
            return found;
        }

        /// <summary>Real time (ticks) to chart time (ticks) on time-based intraday charts; others keep real time.</summary>
        public long OrigToChart(long origTicks)
        {
            if (Historical || Offsets.Length == 0) return origTicks;
            int i = GetOffsetNumFromOrig(origTicks);
            if (i < 0) return origTicks + Offsets[0].Offset;
            // a time in the gap after a session maps to the end of that session
            long t = Math.Min(origTicks, Offsets[i].OrigTo);
            return t + Offsets[i].Offset;
        }

        public long OrigToChart(DateTime origTime)
        {
            return OrigToChart(origTime.Ticks);
        }

        /// <summary>Chart time (ticks) back to real time (ticks).</summary>
        public long ChartToOrig(long chartTicks)
        {
            return ChartToOrig(chartTicks, false);
        }

        /// <summary>Chart time (ticks) back to real time (ticks); with MarkOutside a time past the last session comes back negative.</summary>
        public long ChartToOrig(long chartTicks, bool MarkOutside)
        {
            if (Historical || Offsets.Length == 0) return chartTicks;
            int i = GetOffsetNumFromChart(chartTicks);
            long orig = chartTicks - Offsets[i].Offset;
            if (MarkOutside && (chartTicks < Offsets[0].ChartFrom || chartTicks > Offsets[Offsets.Length - 1].ChartTo))
                return -orig;
            return orig;
        }

        public long ChartToOrig(DateTime chartTime)
        {
            return ChartToOrig(chartTime.Ticks, false);
        }

        /// <summary>A chart X value (ms of chart time, or candle number) to real time (ticks).</summary>
        public long ChartXToOrig(double x)
        {
            if (ChartIsTimeBased)
                return ChartToOrig((long)(x * 10000));
            if (ChartCandles.Count == 0) return 0;
            int n = (int)Math.Floor(x);
            if (n < 0) return ChartCandles[0].OrigTimestamp;
            if (n >= ChartCandles.Count) return ChartCandles[ChartCandles.Count - 1].OrigTimestampEnd;
            ChartCandle c = ChartCandles[n];
            return c.OrigTimestamp + (long)((x - n) * (c.OrigTimestampEnd - c.OrigTimestamp));
        }

        /// <summary>A real time (ticks) to a chart X value (ms of chart time, or candle number).</summary>
        public double ChartOrigToX(long origTicks)
        {
            if (ChartIsTimeBased)
                return OrigToChart(origTicks) / 10000.0;
            return GetCandleFromOrigTime(origTicks);
        }

        /// <summary>The number of the candle that holds a real time (the nearest before it; 0 if none).</summary>
        public int GetCandleFromOrigTime(long origTicks)
        {
            int lo = 0, hi = ChartCandles.Count - 1, found = 0;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (ChartCandles[mid].OrigTimestamp <= origTicks) { found = mid; lo = mid + 1; }
                else hi = mid - 1;
            }
            return found;
        }

        /// <summary>
        /// The candles either side of a chart time X (ms, as the candles' Timestamp): Start is the
        /// last candle starting at or before X, Stop the first starting at or after it (equal when X is on
        /// a candle, or past the last candle, which both are then); Start is -1 before the first candle.
        /// </summary>
        public void FindXPointInCandles(double X, out int Start, out int Stop)
        {
            Start = -1;
            Stop = -1;
            int lo = 0, hi = ChartCandles.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (ChartCandles[mid].Timestamp <= X) { Start = mid; lo = mid + 1; }
                else hi = mid - 1;
            }
            if (Start >= 0 && ChartCandles[Start].Timestamp == X) Stop = Start;
            else if (Start + 1 < ChartCandles.Count) Stop = Start + 1;
            else Stop = Start;
        }

        public void FindXPointInCandles(long X, ref int Start, ref int Stop)
        {
            int a, b;
            FindXPointInCandles((double)X, out a, out b);
            Start = a;
            Stop = b;
        }

        /// <summary>The chart time (ticks) from the first candle's start to the last candle's end (unchanged when there are none).</summary>
        public void GetChartMinMax(ref long Min, ref long Max)
        {
            if (ChartCandles.Count == 0) return;
            Min = ChartCandles[0].Timestamp * 10000;
            Max = ChartCandles[ChartCandles.Count - 1].TimestampEnd * 10000;
        }

        #endregion

        #region Ending

        /// <summary>Stops the data object: no more recalcs or Updated events, and the data subscriptions are dropped.</summary>
        public void Kill()
        {
            _killed = true;
            Updated = null;
            if (_subscribed && Symbol != null && SData.Current != null)
            {
                SData.Current.Unsubscribe(Symbol.Symbol, SData.SubscribeType.DataChanged, Data_QuoteChanged);
                SData.Current.Unsubscribe(Symbol.Symbol, SData.SubscribeType.HistDataChanged, HistData_Changed);
                _subscribed = false;
            }
        }

        public void Dispose()
        {
            Kill();
            lock (ChartRecalcLock)
            {
                ChartCandles = new List<ChartCandle>();
                ChartTicks = new List<TickQuote>();
            }
        }

        #endregion
    }
}
