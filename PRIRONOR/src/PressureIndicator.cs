/*
 * Turns a symbol's recent ticks into two inline grid graphics: a pressure bar (the share of traded
 * volume at the bid against volume at the ask) and a row of trend bars (how bid and ask moved from
 * one quote to the next). Update runs Calc on a background task, Calc fills the Trades buffer and
 * the packed trend values through GetTrades, and the Draw methods read the results during
 * owner-draw. Results use sentinels: -2 means stale, and any property getter then recalculates
 * from the owning row manager; -1 means disabled or no data, and the Draw methods then paint only
 * background and border. All state is guarded by locking Trades, which Calc, GetTrades and the
 * Enabled setters share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using C1.Win.C1FlexGrid;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using System.Threading.Tasks;

namespace PRIRONOR
{
    public class PressureIndicator
    {
        #region QuoteTrend
        /// <summary>
        /// Seven values, 0 to 6, so each fits in 3 bits; TrendBars packs one value per 3 bits into
        /// a long, with the newest in the lowest bits.
        /// </summary>
        public enum QuoteTrendValue : byte
        {
            Unchanged,
            OneUp,
            OneDown,
            BothUp,
            BothDown,
            UpDown,
            DownUp
        }
        #endregion

        /// <summary>
        /// Supplies SymbolData to the property getters when they need to recalculate a stale (-2)
        /// result.
        /// </summary>
        QuoteRowManager QRM = null;

        public bool Visible = true;

        public PressureIndicator(QuoteRowManager parentQRM)
        {
            QRM = parentQRM;
        }

        private bool _enabledPressure = false;
        private bool _enabledTrend = false;
        public bool Enabled
        {
            get { return (_enabledPressure || _enabledTrend); }
        }
        public bool EnabledPressure
        {
            get
            {
                return _enabledPressure;
            }
            set
            {
                // Locks Trades so a toggle cannot interleave with a running Calc; Clear marks
                // every result stale (-2), and the next getter read recalculates.
                lock (Trades)
                {
                    if (_enabledPressure != value)
                    {
                        _enabledPressure = value;
                        Clear();
                    }
                }
            }
        }
        public bool EnabledTrend
        {
            get
            {
                return _enabledTrend;
            }
            set
            {
                lock (Trades)
                {
                    if (_enabledTrend != value)
                    {
                        _enabledTrend = value;
                        Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the counts are shared by every indicator instance.
        /// </summary>
        private static int _pressureTradesToTrack = 30;
        private static int _trendBarsToTrack = 10; //must be sufficient for 5-min bar
        public static int PressureTradesToTrack
        {
            get { return _pressureTradesToTrack; }
            set
            {
                // Values outside 5 to 200 are ignored, and the previous count is kept.
                if (value < 5 || value > 200) return;
                _pressureTradesToTrack = value;
            }
        }
        public static int TrendBarsToTrack
        {
            get { return _trendBarsToTrack; }
            set
            {
                // The upper bound of 21 follows from the packing: 21 values × 3 bits = 63 bits,
                // which leaves the sign bit of the long clear.
                if (value < 5 || value > 21) return;
                _trendBarsToTrack = value;
            }
        }

        /// <summary>
        /// Caps how far back GetTrades scans when MaxTick is far behind the newest tick.
        /// </summary>
        private const int MAX_TICKS_LOOKBACK = 2000;

        /// <summary>
        /// Returns false only while measuring or without a color scheme, so the grid draws the cell
        /// itself; otherwise it returns true, even when drawing failed and was logged.
        /// </summary>
        public bool DrawPressure(ColorScheme colorScheme, OwnerDrawCellEventArgs e)
        {
            try
            {
                if (e.Measuring || colorScheme == null) return false;

                // Reading the property can trigger a synchronous Calc when the value is stale; a
                // negative result skips the bar and leaves only background and border.
                double pr = PressureRatio;

                //receive a row with exactly 2px padding on top and bottom
                Rectangle bounds = e.Bounds;

                //erase background
                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.InlineGraphBack), bounds);

                //further 2 px padding on left & right
                bounds.Inflate(-2, 0);

                //paint trends, leaving 2px padding on top & bottom
                if (pr >= 0)
                {
                    // The bar grows from the horizontal center: w is half the padded width, and
                    // the ratio's distance from 0.5 sets the bar's length.
                    float w = ((float)bounds.Width) / 2f;
                    float mid = bounds.X + w;
                    PointF[] graphOutline = new PointF[2];
                    // Above 0.5 the bar extends left in down colors. Example: w = 50 and pr = 0.75
                    // give x = mid − 50 × 0.25 × 2 = mid − 25, a bar 25 px wide.
                    if (pr > 0.5)
                    {
                        // Top is bounds.Y + 1 and height is Height − 4, so the bar sits inside the
                        // row's padding.
                        float x = mid - (float)(w * (pr - 0.5) * 2);
                        pr -= 0.5;
                        RectangleF r = new RectangleF(x, bounds.Y + 1, mid - x, bounds.Height - 4);
                        PointF[] pt = new PointF[4];
                        pt[0].X = r.X - 0.5f + r.Width; pt[0].Y = r.Y;
                        pt[1].X = r.X; pt[1].Y = r.Y;
                        pt[2].X = r.X; pt[2].Y = r.Y + r.Height;
                        pt[3].X = r.X - 0.5f + r.Width; pt[3].Y = r.Y + r.Height;
                        // The outline is three-sided and open at the center edge. A zero-width bar
                        // (pr exactly 0.5) is not painted at all.
                        if (r.Width >= 0.5)
                        {
                            e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownDim), r.X, r.Y, r.Width, r.Height);
                            e.Graphics.DrawLines(Paintbox.Pen(colorScheme.QuoteTrendDownBright), pt);
                        }

                        // graphOutline becomes a vertical line at the center edge, so the midpoint
                        // stays marked whichever side the bar is on.
                        graphOutline[0].X = pt[0].X;
                        graphOutline[0].Y = pt[0].Y;
                        graphOutline[1].X = graphOutline[0].X;
                        graphOutline[1].Y = pt[2].Y;
                    }
                    else
                    {
                        // At 0.5 or below the bar extends right in up colors. Example: pr = 0.2
                        // and w = 50 give a width of 50 × 0.3 × 2 = 30 px.
                        float x = mid + (float)(w * (0.5 - pr) * 2);
                        RectangleF r = new RectangleF(mid, bounds.Y + 1, x - mid, bounds.Height - 4);
                        PointF[] pt = new PointF[4];
                        pt[0].X = r.X + 0.5f; pt[0].Y = r.Y;
                        pt[1].X = r.X + r.Width; pt[1].Y = r.Y;
                        pt[2].X = r.X + r.Width; pt[2].Y = r.Y + r.Height;
                        pt[3].X = r.X + 0.5f; pt[3].Y = r.Y + r.Height;
                        if (r.Width >= 0.5)
                        {
                            e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpDim), r.X, r.Y, r.Width, r.Height);
                            e.Graphics.DrawLines(Paintbox.Pen(colorScheme.QuoteTrendUpBright), pt);
                        }

                        graphOutline[0].X = pt[0].X - 1; //midpoint overflows out fo bounds
                        graphOutline[0].Y = pt[0].Y;
                        graphOutline[1].X = graphOutline[0].X;
                        graphOutline[1].Y = pt[2].Y;
                    }

                    // Drawn for any ratio of 0 or more, including 0.5, where there is no bar.
                    e.Graphics.DrawLines(Paintbox.Pen(colorScheme.InlineGraphOutline), graphOutline);
                }

                // Paints only the grid's border; the cell content has already been drawn above.
                e.DrawCell(DrawCellFlags.Border);
            }
            catch (Exception exc)
            {
                if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, $"PRESSURE - DRAW ERROR: {exc.Message}", null, exc, "QRM.PRESSURE");
            }

            return true;
        }

        /// <summary>
        /// Draws two adjacent bars that meet at the center, with no null check on the color scheme.
        /// The left bar's width is w × pr and the right bar's is w × (1 − pr), so together they
        /// always span w, half the padded width.
        /// </summary>
        public bool DrawPressureOriginal(ColorScheme colorScheme, OwnerDrawCellEventArgs e)
        {
            try
            {
                if (e.Measuring) return false;

                double pr = PressureRatio;

                //receive a row with exactly 2px padding on top and bottom
                Rectangle bounds = e.Bounds;

                //erase background
                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.InlineGraphBack), bounds);
                
                //further 2 px padding on left & right
                bounds.Inflate(-2, 0);

                //paint trends, leaving 2px padding on top & bottom
                if (pr >= 0)
                {
                    float w = ((float)bounds.Width) / 2f;
                    float mid = bounds.X + w;
                    // Example: w = 50 and pr = 0.25 give a left bar 12.5 px wide.
                    float x = mid - (float)(w * pr);
                    // x2 − mid works out to w × (1 − pr), so in the same example the right bar is
                    // 37.5 px wide.
                    float x2 = x + w;
                    RectangleF r = new RectangleF(x, bounds.Y + 1, mid-x, bounds.Height - 4);
                    PointF[] pt = new PointF[4];
                    pt[0].X = r.X - 0.5f + r.Width; pt[0].Y = r.Y;
                    pt[1].X = r.X; pt[1].Y = r.Y;
                    pt[2].X = r.X; pt[2].Y = r.Y + r.Height;
                    pt[3].X = r.X - 0.5f + r.Width; pt[3].Y = r.Y + r.Height;
                    if (r.Width >= 0.5)
                    {
                        e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownDim), r.X, r.Y, r.Width, r.Height);
                        e.Graphics.DrawLines(Paintbox.Pen(colorScheme.QuoteTrendDownBright), pt);
                    }

                    r = new RectangleF(mid, bounds.Y + 1, x2 - mid, bounds.Height-4);
                    pt = new PointF[4];
                    pt[0].X = r.X + 0.5f; pt[0].Y = r.Y;
                    pt[1].X = r.X + r.Width; pt[1].Y = r.Y;
                    pt[2].X = r.X + r.Width; pt[2].Y = r.Y + r.Height;
                    pt[3].X = r.X + 0.5f; pt[3].Y = r.Y + r.Height;
                    if (r.Width >= 0.5)
                    {
                        e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpDim), r.X, r.Y, r.Width, r.Height);
                        e.Graphics.DrawLines(Paintbox.Pen(colorScheme.QuoteTrendUpBright), pt);
                    }
                }

                e.DrawCell(DrawCellFlags.Border);
            }
            catch (Exception exc)
            {
                if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, $"PRESSURE - DRAW ERROR: {exc.Message}", null, exc, "QRM.PRESSURE");
            }

            return true;
        }

        /// <summary>
        /// ShowUnchanged chooses TrendBarsU, which also counts quotes where neither bid nor ask
        /// moved, instead of TrendBars, which counts only quotes that changed.
        /// </summary>
        public bool DrawTrendBars(ColorScheme colorScheme, OwnerDrawCellEventArgs e, bool ShowUnchanged)
        {
            try
            {
                if (e.Measuring || colorScheme == null) return false;

                double pr = PressureRatio;
                long mem = 0;
                if (ShowUnchanged) mem = TrendBarsU;
                else mem = TrendBars;

                //receive a row with exactly 2px padding on top and bottom
                Rectangle bounds = e.Bounds;

                //erase background
                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.InlineGraphBack), bounds);

                //paint trends, leaving 2px padding on top & bottom
                if (mem >= 0)
                {
                    int barSpace = 1;
                    // Integer division; leftover pixels are split as margin below. Example: width
                    // 100 and 10 bars give (100 − 9) / 10 = 9 px per bar.
                    int barWidth =  (bounds.Width - barSpace * (TrendBarsToTrack - 1)) / TrendBarsToTrack;

                    int trackHeight = bounds.Height - 3;
                    int top = bounds.Top + 1;
                    // Centers the bar group: (100 − 10 × 10) / 2 = 0 px of left margin in the same
                    // example.
                    int left = bounds.X + (bounds.Width - (barWidth + barSpace) * TrendBarsToTrack) / 2;

                    // The track is split at its middle for the two-colored UpDown and DownUp bars;
                    // dnHeight takes the odd pixel.
                    int upHeight = trackHeight / 2;
                    int dnHeight = trackHeight - upHeight;
                    for (int i = 0; i < TrendBarsToTrack; i++)
                    {
                        // i = 0 takes the lowest 3 bits, which hold the newest value, and puts it
                        // in the rightmost slot, so time runs left to right.
                        int x = left + ((TrendBarsToTrack - i - 1) * (barWidth + barSpace));
                        // The packing never produces 7, so only the default branch below handles
                        // that value.
                        QuoteTrendValue qtv = (QuoteTrendValue)(byte)(mem & 0b111);
                        mem >>= 3;
                        switch (qtv)
                        {
                            case QuoteTrendValue.Unchanged:
                                // An unchanged step is drawn as a 2×2 dot at the track's center
                                // rather than as a bar.
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.InlineGraphOutline), x + barWidth / 2 - 1, top + upHeight - 1, 2, 2);
                                break;
                            case QuoteTrendValue.OneUp:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpDim), x, top, barWidth, trackHeight);
                                break;
                            case QuoteTrendValue.OneDown:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownDim), x, top, barWidth, trackHeight);
                                break;
                            case QuoteTrendValue.BothUp:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpBright), x, top, barWidth, trackHeight);
                                break;
                            case QuoteTrendValue.BothDown:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownBright), x, top, barWidth, trackHeight);
                                break;
                            case QuoteTrendValue.UpDown:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownDim), x, top, barWidth, upHeight);
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpDim), x, top + upHeight, barWidth, dnHeight);
                                break;
                            case QuoteTrendValue.DownUp:
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendUpDim), x, top, barWidth, upHeight);
                                e.Graphics.FillRectangle(Paintbox.Brush(colorScheme.QuoteTrendDownDim), x, top + upHeight, barWidth, dnHeight);
                                break;
                            default:
                                //no fill for undetermined value (probably lack of sufficient bars at start of session)
                                break;
                        }
                    }
                }

                e.DrawCell(DrawCellFlags.Border);
                return true;  //suppress further drawing
            }
            catch (Exception exc)
            {
                if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, $"QUOTETREND - DRAW ERROR: {exc.Message}", null, exc, "QRM.QUOTETREND");
            }

            return true;
        }

        /// <summary>
        /// Returns at once and does nothing when both features are off. The work runs on a task;
        /// concurrent Calc calls serialize on the Trades lock.
        /// </summary>
        public void Update(SymbolData symbolData)
        {
            if (Enabled)
            {
                Task.Factory.StartNew(() =>
                {
                    Calc(symbolData);
                }).LogExceptions("PRESSURE.Calc", false);
            }
        }

        private List<TickQuote> Trades = new List<TickQuote>();
        private int MaxTick = -1;
        /// <summary>
        /// Reads nothing while the lock is held by another Calc, and may be entered again from a
        /// property getter on the same thread because Monitor locks are reentrant.
        /// </summary>
        public void Calc(SymbolData sData)
        {
            lock (Trades)
            {
                // Disabled features are marked -1 before the early return, so their Draw methods
                // show an empty cell.
                if (!EnabledPressure)
                {
                    PressureRatio = -1;
                }

                if (!EnabledTrend)
                {
                    TrendBars = -1;
                    TrendBarsU = -1;
                }

                if (!Enabled) return;

                if (GetTrades(sData))
                {
                    double buys = 0;
                    double sells = 0;
                    foreach (TickQuote tick in Trades)
                    {
                        // Ticks with equal bid and ask are skipped, and trades strictly inside the
                        // spread count toward neither side.
                        if (tick.Bid != tick.Ask)
                        {
                            // Trade Bid/Ask here are the quote that was in force before the trade,
                            // as set in GetTrades.
                            if (tick.Price <= tick.Bid)
                                buys += tick.Volume;
                            else if (tick.Price >= tick.Ask)
                                sells += tick.Volume;
                        }
                    }

                    if ((buys + sells) > 0)
                    {
                        // Example: 600 at or below the bid and 400 at or above the ask give 0.6.
                        // With no classified volume the previous ratio, possibly -2, is left
                        // unchanged.
                        PressureRatio = (double)buys / (double)(buys + sells);
                    }
                }
                else
                {
                    // No new ticks and an empty buffer means no data (-1); with trades already
                    // buffered, the last ratio stays.
                    if (Trades.Count == 0) PressureRatio = -1;
                }
            }
        }

        /// <summary>
        /// Callers hold the Trades lock: both Enabled setters and GetTrades call it inside one.
        /// </summary>
        public void Clear()
        {
            Trades.Clear();
            MaxTick = -1;
            PressureRatio = -2;
            TrendBars = -2;
            TrendBarsU = -2;
        }

        /// <summary>
        /// Start stale (-2), so the first getter read triggers a Calc.
        /// </summary>
        private long _trendBars = -2;
        private long _trendBarsU = -2;
        private double _pressureRatio = -2;
        public long TrendBars
        {
            get
            {
                // Only -2 (stale) triggers a recalculation; -1 and valid values are returned as
                // they are.
                if (_trendBars < -1 && QRM != null && QRM.SymbolData != null)
                {
                    Calc(QRM.SymbolData);
                }
                return _trendBars;
            }
            private set
            {
                _trendBars = value;
            }
        }
        public long TrendBarsU
        {
            get
            {
                if (_trendBarsU < -1 && QRM != null && QRM.SymbolData != null)
                {
                    Calc(QRM.SymbolData);
                }
                return _trendBarsU;
            }
            private set
            {
                _trendBarsU = value;
            }
        }
        public double PressureRatio
        {
            get
            {
                if (_pressureRatio < -1 && QRM != null && QRM.SymbolData != null)
                {
                    Calc(QRM.SymbolData);
                }
                return _pressureRatio;
            }
            private set
            {
                _pressureRatio = value;
            }
        }

        /// <summary>
        /// Prints the buffered trades after one GetTrades pass, which also advances MaxTick and
        /// changes the packed trend values.
        /// </summary>
        public void TEST(SymbolData sData)
        {
            bool res = GetTrades(sData);
            System.Diagnostics.Debug.WriteLine($"PRESSURE TEST: Result = {res}. Current ticks are:");
            foreach (TickQuote tick in Trades)
            {
                System.Diagnostics.Debug.WriteLine($"\t{tick}");
            }
        }

        /// <summary>
        /// Scans backward from the newest tick, but only over ticks newer than MaxTick, the last
        /// position already handled. It collects up to PressureTradesToTrack trades and
        /// TrendBarsToTrack quote changes, then merges them into the stored history. Returns true
        /// only if something new was found.
        /// </summary>
        private bool GetTrades(SymbolData sData)
        {
            if (!Enabled || sData == null) return false;

            lock (Trades)
            {
                // A tick count below the last processed index means the tick store shrank, so all
                // history is discarded and rebuilt.
                if (MaxTick > sData.NumTicks)
                {
                    Clear();
                }

                List<TickQuote> newTrades = new List<TickQuote>();
                // Each counter is how many items are still wanted; a disabled feature asks for
                // none.
                int pToRead = EnabledPressure ? PressureTradesToTrack : 0;
                int tToRead = EnabledTrend ? TrendBarsToTrack : 0;
                // TrendBarsU takes the same number of steps as TrendBars, but counts unchanged
                // quotes as well.
                int tToReadU = tToRead;
                List<QuoteTrendValue> ts = new List<QuoteTrendValue>();
                List<QuoteTrendValue> tsU = new List<QuoteTrendValue>();
                double lastBid = sData.Bid;
                double lastAsk = sData.Ask;
                int currentPos = sData.NumTicks - 1;
                // The tick at MaxTick was handled last time. It is still read, but only as the
                // prior quote for the next tick.
                int firstReadPos = Math.Max(0, MaxTick);

                //If a recalc occurs when significantly behind realtime and MaxTick is not
                //recent enough, avoid backtracking over an unbounded number of ticks
                firstReadPos = Math.Max(firstReadPos, currentPos - MAX_TICKS_LOOKBACK - 1);

                // If nothing arrived since the last pass, MaxTick is unchanged and the method
                // returns false.
                if (currentPos > firstReadPos)
                {
                    // Recorded before reading, so the next pass starts after this tick even if
                    // this pass stops early.
                    MaxTick = currentPos;
                    while ((pToRead + tToRead) > 0 && currentPos > firstReadPos)
                    {
                        // The batch is twice the larger outstanding count plus 5, trimmed to the
                        // unread span. Example: 30 trades and 10 bars wanted give 65 ticks per
                        // batch.
                        int toRead = Math.Min(currentPos - firstReadPos + 1, (Math.Max(pToRead, tToRead) * 2 + 5));
                        TickQuote[] ticks = sData.GetTicks(currentPos - toRead + 1, currentPos, false);
                        if (ticks == null)
                        {
                            break;
                        }
                        // A short batch means the start of the data was reached, so currentPos = 0
                        // ends the loop.
                        if (ticks.Length < toRead)
                        {
                            currentPos = 0;
                        }
                        else
                        {
                            // Steps back by one less than the batch size, so the next batch
                            // overlaps by one tick; that tick was used here only as ticks[0], the
                            // prior.
                            currentPos = Math.Max(0, currentPos - (toRead - 1));
                        }
                        // Stops at index 1, because each tick is compared with the one before it.
                        for (int i = ticks.Length - 1; i >= 1; i--)
                        {
                            // OHLC and filtered or deleted ticks are skipped as current ticks but
                            // are not excluded as the prior tick.
                            if (ticks[i].IsOHLC || ticks[i].IsFilteredOrDeleted) continue;

                            if (pToRead > 0 && ticks[i].Volume != 0)
                            {
                                TickQuote tick = ticks[i];
                                tick.Bid = ticks[i - 1].Bid;  //no NaNs allowed, so use prior bid/ask
                                tick.Ask = ticks[i - 1].Ask;
                                newTrades.Add(tick);
                                pToRead--;
                            }
                            if (tToRead > 0)
                            {
                                double bid = ticks[i].Bid.ToDouble();
                                double priorBid = ticks[i - 1].Bid.ToDouble();
                                double ask = ticks[i].Ask.ToDouble();
                                double priorAsk = ticks[i - 1].Ask.ToDouble();
                                QuoteTrendValue qtv = QuoteTrendValue.Unchanged;

                                // Checks both-sides moves first, then opposite moves, then
                                // one-sided moves. Example: bid up with ask unchanged is OneUp,
                                // and bid up with ask down is UpDown. If no check matches, the
                                // step stays Unchanged.
                                if (bid > priorBid && ask > priorAsk)
                                {
                                    qtv = QuoteTrendValue.BothUp;
                                }
                                else if (bid < priorBid && ask < priorAsk)
                                {
                                    qtv = QuoteTrendValue.BothDown;
                                }
                                else if (bid < priorBid && ask > priorAsk)
                                {
                                    qtv = QuoteTrendValue.DownUp;
                                }
                                else if (bid > priorBid && ask < priorAsk)
                                {
                                    qtv = QuoteTrendValue.UpDown;
                                }
                                else if (bid > priorBid || ask > priorAsk)
                                {
                                    qtv = QuoteTrendValue.OneUp;
                                }
                                else if (bid < priorBid || ask < priorAsk)
                                {
                                    qtv = QuoteTrendValue.OneDown;
                                }

                                // Only changed quotes use up the TrendBars count, so this scan can
                                // go further back than the one for TrendBarsU.
                                if (qtv != QuoteTrendValue.Unchanged)
                                {
                                    tToRead--;
                                    ts.Add(qtv);
                                }

                                // Nested inside the tToRead check, so TrendBarsU also stops
                                // collecting once enough changed quotes are found.
                                if (tToReadU > 0)
                                {
                                    tToReadU--;
                                    tsU.Add(qtv);
                                }
                            }
                        }
                    }

                    if (EnabledTrend)
                    {
                        // Clears a sentinel before shifting, so -1 or -2 bits never enter the
                        // packed history.
                        if (_trendBars < 0) _trendBars = 0;
                        if (_trendBarsU < 0) _trendBarsU = 0;

                        int total = ts.Count;
                        for (int i = total - 1; i >= 0; i--)
                        {
                            // Walks ts from its end, the oldest entry, so the newest ends up in
                            // the lowest 3 bits and older history moves up. The mask clears the
                            // sign bit, keeping the value non-negative for the mem >= 0 check when
                            // drawing.
                            _trendBars = (_trendBars << 3 | (byte)ts[i]) & 0x7FFFFFFFFFFFFFFF;
                        }

                        total = tsU.Count;
                        for (int i = total - 1; i >= 0; i--)
                        {
                            _trendBarsU = (_trendBarsU << 3 | (byte)tsU[i]) & 0x7FFFFFFFFFFFFFFF;
                        }
                    }

                    // newTrades was collected newest-first; after the reverse it joins the buffer
                    // in time order.
                    if (newTrades.Count > 0)
                    {
                        //Enumerate from oldest to newest
                        newTrades.Reverse();

                        Trades.AddRange(newTrades);
                        //We might have gone back more than needed
                        if (Trades.Count > PressureTradesToTrack)
                        {
                            // Drops the oldest trades so that only the newest
                            // PressureTradesToTrack remain.
                            Trades.RemoveRange(0, Trades.Count - PressureTradesToTrack);
                        }
                    }

                    // True when any new trade or quote step was found, which lets Calc recompute
                    // the ratio.
                    return (newTrades.Count > 0) || (ts.Count > 0) || tsU.Count > 0;   //got new ticks
                }
            }

            return false;
        }
    }
}
