/*
 * Watches quotes for a drawn trendline, a horizontal line or a Fibonacci retracement/expansion,
 * and raises an alert through the alert manager when the chosen price crosses the line or a
 * selected level. QuoteChanged drives everything. It first decides whether the line's geometry
 * must be rebuilt; when called with AlertUpdateResponse.None it only returns QueueFullRecalc, and
 * the rebuild itself runs only on a call whose callType is something else. The rebuild maps the
 * two anchors to X positions and derives slope A and intercept B. In daily mode X is a fractional
 * index into session dates; in intraday mode X is chart-time milliseconds with session gaps
 * shifted out. The Prev* fields remember which side of the line the last price was on, so
 * ArmAlert, ClearCache and every rebuild must set or reset them before crossings can be judged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using C1.Win.C1Input;

namespace PRIRONOR
{
    /// <summary>
    /// Alert handler for line and Fibonacci drawings. All line geometry and the crossing baseline
    /// live in instance fields, so one instance tracks one alert definition.
    /// </summary>
    class MTAlertHandlerTrendline : MTAlertHandler
    {
        /// <summary>
        /// First and last session segments from the most recent intraday rebuild. Their OrigFrom,
        /// OrigTo and session bounds are compared with quote ticks to detect when a new
        /// recalculation is due.
        /// </summary>
        private PRIRONOR.Shared.TimeOffset FirstOffset = new PRIRONOR.Shared.TimeOffset();
        private PRIRONOR.Shared.TimeOffset LastOffset = new PRIRONOR.Shared.TimeOffset();        
        /// <summary>
        /// Calendar date of the last daily-mode check. A quote on a different date forces HistDates
        /// to be rebuilt.
        /// </summary>
        private DateTime LastHistRecalc = new DateTime();
        /// <summary>
        /// Earliest time at which the intraday chart data wants a full recalc. Ticks before it
        /// suppress reason 1 even after LastOffset.OrigTo has passed.
        /// </summary>
        private DateTime NextRecalcTime = new System.DateTime(0);
        /// <summary>
        /// Timestamp, in ticks, of the previous quote that got past the queueing step.
        /// Segment-boundary crossings (reasons 2 to 4) are detected by comparing it with the
        /// current tick.
        /// </summary>
        private long PrevDT = 0L;
        private bool ExtendRight = false;
        /// <summary>
        /// Session-start dates used in daily mode. An array index acts as the X coordinate, so the
        /// line is measured in sessions rather than in wall-clock time.
        /// </summary>
        private DateTime[] HistDates = null;

        // Line coordinates and coefficients
        private double X1 = 0;
        /// <summary>
        /// X1/Y1 and X2/Y2 are the anchors after mapping, with X1 &lt;= X2 ensured by a swap. A and
        /// B give the line price as A * X + B; both are set to Double.MinValue when the anchors
        /// share an X.
        /// </summary>
        private double Y1 = 0;
        private double X2 = 0;
        private double Y2 = 0;
        private double A = 0;
        private double B = 0;
        private bool Horizontal = false;
        /// <summary>
        /// Fibonacci percentages selected in the alert's flag bits; filled only for non-line
        /// drawings during a rebuild.
        /// </summary>
        private double[] PriceLevels = null;
        /// <summary>
        /// Human-readable trace of the last slope and intercept arithmetic, written into trigger
        /// debug output.
        /// </summary>
        private string HowWasAlertCalculated = "-";

        /// <summary>
        /// The handler starts with no geometry, so the first qualifying price tick forces a
        /// rebuild.
        /// </summary>
        public MTAlertHandlerTrendline(MTAlertManager newManager, MTAlertTrendline newAlertDef)
            : base(newManager, newAlertDef)
        {
            // OrigTo of 0 means any real intraday tick is later than LastOffset.OrigTo. The first
            // intraday price tick therefore takes recalc reason 1.
            FirstOffset.OrigTo = LastOffset.OrigTo = 0L;          
            DoAsyncUpdates = true;
            NextRecalcTime = new System.DateTime(0);
        }

        /// <summary>
        /// Re-exposes the base definition typed as MTAlertTrendline, so the line-specific
        /// properties can be read without casts.
        /// </summary>
        public new MTAlertTrendline AlertDef { get { return (MTAlertTrendline)base.AlertDef; } private set { base.AlertDef = value; } }

        /// <summary>
        /// Crossing baseline. PrevPriceAbove is null until a baseline exists, and a line alert
        /// cannot fire while it is null. PrevPrice of 0 likewise blocks a Fibonacci cross-up.
        /// </summary>
        private bool? PrevPriceAbove = null;
        private double PrevPriceX = 0;
        private double PrevPrice = 0;
        private double PrevPricePoint = 0;

        /// <summary>
        /// Drops the baseline so that the next price tick only records a new one and cannot fire.
        /// The key argument is not used.
        /// </summary>
        public override void ClearCache(string key)
        {
            PrevPriceAbove = null;
            PrevPriceX = 0;
            PrevPrice = 0;
            PrevPricePoint = 0;
        }

        /// <summary>
        /// Records the current side of the line for the symbol named by key, so that the first tick
        /// after arming is compared against a real baseline instead of being skipped.
        /// </summary>
        public override void ArmAlert(string key)
        {
            string tmpSymbol = key;
            base.ArmAlert(key);

            // A blank key or an unknown symbol leaves the baseline as it was.
            if (!string.IsNullOrWhiteSpace(tmpSymbol))
            {
                var tmpSymbolData = MTSettings.CurrentApp.SDATA.FindSymbolItem(tmpSymbol, true);
                if (tmpSymbolData != null)
                {
                    double tmpLinePriceAlert = 0.0d;
                    double tmpP = ActionPrice(tmpSymbolData);
                    // X is the quote time in milliseconds (DateTime ticks / 10000), the same unit
                    // QuoteChanged uses for intraday line prices.
                    double tmpX = tmpSymbolData.TimeStamp.Ticks / 10000L;

                    // Horizontal trendline?
                  	  if (Horizontal)
                        tmpLinePriceAlert = AlertDef.RightY;
                    else
                        tmpLinePriceAlert = (A * tmpX) + B;

                    //Calculate the ToPrice position in relation to the line
                    PrevPriceAbove = (tmpP > tmpLinePriceAlert && !double.IsInfinity(tmpLinePriceAlert));
                    // An infinite line price, as from an unusable slope, forces PrevPriceAbove to
                    // false instead of comparing against infinity.
                    PrevPrice = tmpP;
                    PrevPricePoint = tmpLinePriceAlert;
                    PrevPriceX = tmpX;

                    if (MTLogging.Level(10))
                        Trace.WriteLine(string.Format("MTAlertHandlerTrendline ARMED for ID:{0} symbol {1}. price={2}, X={3}, A={4}, B={5}, LineY={6}, PrevPriceAbove={7}, PrevPrice={8}, PrevPricePoint={9}, PrevPriceX={10}",
                                                        AlertID, tmpSymbolData.Symbol, tmpP, tmpX, A, B, tmpLinePriceAlert, 
                                                        PrevPriceAbove, PrevPrice, PrevPricePoint, PrevPriceX), "~INF~"); 
                }
            }
        }

        // Calculations for when the alert is for a line.
        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
        {
            // Symbols this alert may not trigger on are acknowledged without any work.
            if (!CanTrigger(dataSource.Symbol)) return AlertUpdateResponse.Handled;

            // The mode comes from the stored chart window ID: a window whose ID contains
            // "Intraday" uses session offsets; any other uses daily history dates.
            bool UseHistData = !AlertDef.ChartWindowStoredID.Contains("Intraday");
            bool IsIntraday = !UseHistData;

            // A symbol with no ticks yet has no price to test.
            if (dataSource.NumTicks < 1) return AlertUpdateResponse.Handled;

            this.ExtendRight = AlertDef.ExtendRight;

            // Raw quote time in DateTime ticks; compared with the TimeOffset Orig* fields, which
            // share that unit.
            long tmpDT = dataSource.TimeStamp.Ticks;            
               
            // tmpNeedRecalc codes: 0 = none, 1 = history or offsets are stale, 2 = the quote
            // entered the last segment's OrigFrom, 3 = it crossed the session start, 4 = it passed
            // the session end, 5 = a non-price change. A horizontal line extended right never
            // recalculates, because its price does not depend on X.
            int tmpNeedRecalc = 0;

            // Horizontal line extended to the right needs no recalc
            if (AlertDef.LeftY == AlertDef.RightY && AlertDef.IsLine && ExtendRight)
            {
                // Set here as well as during a rebuild, so the horizontal path works even before
                // any rebuild has run.
                Horizontal = true;
                tmpNeedRecalc = 0;
            }
            else if (e.ChangeType != SymbolDataChangeType.PriceChanged)
                tmpNeedRecalc = 5;
            else if (UseHistData)
            {
                // Daily history is rebuilt only once per calendar day of the quote, or when it has
                // never been built; LastHistRecalc is updated on every price tick except one that
                // only queues the rebuild.
                if (HistDates == null || (dataSource.TimeStamp.Date != LastHistRecalc.Date))
                    tmpNeedRecalc = 1;
                else
                    tmpNeedRecalc = 0;
                // callType other than None means this is the call that will perform the rebuild.
                // Stamping the date then keeps the next tick on the same day from queueing another
                // one.
                if (tmpNeedRecalc == 0 || callType != AlertUpdateResponse.None)
                    LastHistRecalc = dataSource.TimeStamp.Date;
            }
            else if (tmpDT > LastOffset.OrigTo)
            {
                // The quote is past the end of the last known intraday segment. That is stale
                // unless NextRecalcTime says the chart data is still current; the 1-tick margin
                // lets a quote exactly one tick before NextRecalcTime already count as due.
                tmpNeedRecalc = 1;
                if (tmpDT < (NextRecalcTime.Ticks - 1L))
                    tmpNeedRecalc = 0;                    
                else if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTAlertHandlerTrendline recalc reason 1 for ID:{0} symbol {1}. LastDT={2} LastOffset={3}",
                        AlertID, dataSource.Symbol, new DateTime(tmpDT), LastOffset.ForShow), "~INF~");
            }
            else if (PrevDT < LastOffset.OrigFrom && tmpDT >= LastOffset.OrigFrom)
                tmpNeedRecalc = 2;
            else if (PrevDT < LastOffset.OrigSessionStart && tmpDT >= LastOffset.OrigSessionStart)
                tmpNeedRecalc = 3;
            else if (PrevDT <= LastOffset.OrigSessionEnd && tmpDT > LastOffset.OrigSessionEnd)
                tmpNeedRecalc = 4;

            // ActionPrice picks the price field this alert is based on; tmpX is its time in
            // milliseconds.
            double tmpP = ActionPrice(dataSource);
            double tmpX = dataSource.TimeStamp.Ticks / 10000L;
            long tmpQuoteDateTimeTimpStamp = dataSource.TimeStamp.Ticks;

            // On a plain quote update the expensive rebuild is not done inline. The caller gets
            // QueueFullRecalc instead and nothing else changes.
            if (tmpNeedRecalc > 0 && callType == AlertUpdateResponse.None)
                return AlertUpdateResponse.QueueFullRecalc;
                                            
            // Updated only past the queueing return. The later rebuild call therefore still sees
            // the same PrevDT and detects the same boundary crossing.
            PrevDT = tmpDT;

            if (tmpNeedRecalc > 0)
            {
                // Wall-clock start time, used only to log how long the rebuild took.
                DateTime tmpStart = DateTime.UtcNow;
                long tmpStartTicks = tmpStart.Ticks;

                // A copy of the user's custom Fibonacci levels. Their selection bits start at bit
                // 23, after the standard ones.
                double[] custom = MTSettings.CHART_CustFibTraceLevels?.ToArray();
                int tmpN = 0;
                if (custom != null)
                    tmpN = custom.Length;

                if (!AlertDef.IsLine)
                {
                    // Sized for every possible level, then trimmed to the selected ones. For
                    // example, with 3 standard bits and 1 custom bit set, tmpj ends at 4 and the
                    // array is resized to 4.
                    PriceLevels = new double[ChartDrawItem.FibPercent.Length + tmpN];
                    int tmpj = 0;
                    // Standard percentage ix is selected by FibFlags bit 7 + ix, so bit 7 maps to
                    // FibPercent[0].
                    for (int ix = 0; ix < ChartDrawItem.FibPercent.Length; ix++)
                        if (FlagsExt.HasBit((long)AlertDef.FibFlags, 7 + ix))
                        {
                            PriceLevels[tmpj] = ChartDrawItem.FibPercent[ix];
                            tmpj++;
                        }

                    // Custom level ix is selected by bit 23 + ix.
                    for (int ix = 0; ix < tmpN; ix++)
                        if (FlagsExt.HasBit((long)AlertDef.FibFlags, 23 + ix))
                        {
                            PriceLevels[tmpj] = custom[ix];
                            tmpj++;
                        }

                    System.Array.Resize(ref PriceLevels, tmpj);
                }

                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTAlertHandlerTrendline recalc for ID:{0} symbol {1}. Reason = {2}",
                        AlertID, dataSource.Symbol, tmpNeedRecalc), "~INF~");

                // Recomputed on every rebuild so that a definition edited away from horizontal
                // falls back to the sloped formula.
                if (ExtendRight && AlertDef.LeftY == AlertDef.RightY)
                    Horizontal = true;
                else Horizontal = false;

                // Daily mode: the anchors are placed on an axis of session indices built from the
                // timeframe's session offsets.
                if (UseHistData)
                {
                    DateTime tmpEnd = MTSettings.UtcNowSynced;
                    long tmpEndTicks = tmpEnd.Ticks;
                    PRIRONOR.Shared.TimeFrame tmpTF = PRIRONOR.Shared.MTUtil.GetTimeFrameOrDefault(AlertDef.TimeframeID);
                    // The earlier anchor, in milliseconds, sets how far back the session dates
                    // must reach.
                    double tmpDT0 = Math.Min(AlertDef.LeftX, AlertDef.RightX);
                    // Days from now back to the earlier anchor, plus 10 days of margin. The ms
                    // value is turned into ticks (* 10000) and the difference is divided by ticks
                    // per day. Example: an anchor 30 days ago gives tmpAdd = 40.
                    int tmpAdd = Convert.ToInt32((DateTime.Now.Ticks - Convert.ToInt64(tmpDT0) * 10000L) / 864000000000L + 10);

                    // Requests tmpAdd days of session offsets from tmpEnd. Only each offset's
                    // session-start date is kept below.
                    var offsetsIE = PRIRONOR.Shared.MTUtil.CalcTimeOffsets(tmpEnd, tmpAdd, tmpTF, ChartExtendedHoursDisplay.ExtendedHoursAlways, 1L, false, true, true);
                    HistDates = new DateTime[offsetsIE.Length];
                    int tmpj = 0;
                    foreach (var o in offsetsIE)
                    {
                        HistDates[tmpj] = new DateTime(o.OrigSessionStart).Date;
                        tmpj += 1;
                    }
                    offsetsIE = null;

                    try
                    {
                        if (AlertDef.IsLine)
                        {
                            // Pass 0 places the left anchor and pass 1 the right. Each finds the
                            // first session date later than the anchor time.
                            for (int LineP = 0; LineP < 2; LineP++)
                            {
                                double Q = (LineP == 0 ? AlertDef.LeftX : AlertDef.RightX);
                                int tmpN1 = 0;
                                for (int i1 = 0; i1 < HistDates.Length; i1++)
                                    if (Q < (HistDates[i1].Ticks / 10000L))
                                    {
                                        tmpN1 = i1;
                                        break;
                                    }

                                if (LineP == 0)
                                {
                                    // When no later session date exists, or the anchor precedes
                                    // the first, the loop leaves index 0; then X is 0 and Y is
                                    // the anchor's price.
                                    if (tmpN1 == 0)
                                    {
                                        X1 = tmpN1;
                                        Y1 = AlertDef.LeftY;
                                    }
                                    else
                                    {
                                        // Fractional position between the two surrounding session
                                        // dates. Example: sessions at index 4 and 5 are one day
                                        // apart and the anchor lies 6 hours after session 4, so
                                        // tmpN1 = 5 and X1 = 4 + 0.25 = 4.25.
                                        X1 = tmpN1 - 1 + (Q - HistDates[tmpN1 - 1].Ticks / 10000L) / ((HistDates[tmpN1].Ticks / 10000L) - (HistDates[tmpN1 - 1].Ticks / 10000L));
                                        Y1 = AlertDef.LeftY;
                                    }
                                }
                                else
                                {
                                    if (tmpN1 == 0)
                                    {
                                        X2 = tmpN1;
                                        Y2 = AlertDef.RightY;
                                    }
                                    else
                                    {
                                        X2 = tmpN1 - 1 + (Q - HistDates[tmpN1 - 1].Ticks / 10000L) / ((HistDates[tmpN1].Ticks / 10000L) - (HistDates[tmpN1 - 1].Ticks / 10000L));
                                        Y2 = AlertDef.RightY;
                                    }
                                }
                            }
                            // Ordering the anchors makes X2 the right end. The crossing check
                            // relies on that when it compares the quote's X with X2.
                            if (X1 > X2)
                            {
                                double tmp = X1; X1 = X2; X2 = tmp;
                                tmp = Y1; Y1 = Y2; Y2 = tmp;
                            }

                            // Both anchors at the same X give a vertical line with no usable
                            // slope. The Double.MinValue pair is the marker that makes
                            // QuoteChanged skip line crossings.
                            if (X1 == X2)
                            {
                                A = Double.MinValue;
                                B = Double.MinValue;
                            }
                            else
                            {
                                // Two-point line formula. Example: (0, 100) and (4, 104) give A =
                                // 1 and B = 100, so at X = 5 the line sits at 105.
                                A = (Y2 - Y1) / (X2 - X1);
                                B = Y1 - A * X1;
                                HowWasAlertCalculated = string.Format("A = ({0} - {1}) / ({2} - {3}) = {4}  B = {5} - {6} * {7} = {8}",
                                    Y2, Y1, X2, X1, A, Y1, A, X1, B);
                            }

                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("MTAlertHandlerTrendline recalc for ID:{0} symbol {1}. X1 = {2}, X2 = {3}, Y1 = {4}, Y2 = {5}, A={6}, B={7} LeftX={8} RightX={9}",
                                    AlertID, dataSource.Symbol, X1, X2, Y1, Y2, A, B, AlertDef.LeftX, AlertDef.RightX), "~INF~");
                        }
                        // The new geometry invalidates the old baseline. In daily mode no history
                        // scan follows, so the next price tick only records a baseline.
                        PrevPriceAbove = null;
                        PrevPrice = 0.0d;
                        PrevPricePoint = 0.0d;
                        PrevPriceX = 0.0d;
                    }
                    finally
                    {
                    }
                }
                else
                {
                    DateTime tmpEnd = MTSettings.UtcNowSynced;
                    long tmpEndTicks = tmpEnd.Ticks;
                    PRIRONOR.Shared.TimeFrame tmpTF = PRIRONOR.Shared.MTUtil.GetTimeFrameOrDefault(AlertDef.TimeframeID);

                    // Intraday mode: a temporary candle chart is built for the symbol just to
                    // obtain its session offsets. It is killed and disposed in the finally below.
                    ChartDataObject ChartDataO = new ChartDataObject("TRENDLINEALERT", dataSource, true);
                    try
                    {
                        ChartDataO.TimeframeID = AlertDef.TimeframeID;
                        ChartDataO.NeedsBidAsk = false;
                        // Two more days than lie between now and the earlier anchor, limited to
                        // 1..120 days. Example: an anchor 200 days back gives 202, which is capped
                        // to 120.
                        ChartDataO.NumDays = 2 + Convert.ToInt32((PRIRONOR.Shared.MTUtil.UtcNowSynced.Ticks - Convert.ToInt64(Math.Min(AlertDef.LeftX, AlertDef.RightX) * 10000.0)) / 864000000000L);
                        ChartDataO.NumDays = Math.Min(ChartDataO.NumDays, 120);
                        if (ChartDataO.NumDays < 1) ChartDataO.NumDays = 1;
                        ChartDataO.ChartType = MTChartType.Candle;
                        ChartDataO.CandleSize = 600000000L;
                        ChartDataO.ShowExtendedHours = AlertDef.ExtendedHours;
                        ChartDataO.ForTrendlineAlert = true;

                        // FullRecalc fills Offsets. The code below needs at least one segment,
                        // because it reads the first and last entries.
                        ChartDataO.FullRecalc(true);

                        PRIRONOR.Shared.TimeOffset[] Offsets = ChartDataO.Offsets;
                        LastOffset = Offsets[Offsets.Length - 1];
                        FirstOffset = Offsets[0];

                        // The chart data's own next recalc time becomes the gate used by reason 1.
                        NextRecalcTime = new System.DateTime(ChartDataO.NextFullRecalcTimeStamp);

                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("MTAlertHandlerTrendline RECALC for ID:{0} symbol {1}. Data.NumDays={2} LastDT={3}\r\n\tFIRST Offset {4}\r\n\tLAST Offset {5}",
                            AlertID, dataSource.Symbol, ChartDataO.NumDays, tmpDT, FirstOffset.ForShow, LastOffset.ForShow), "~INF~");

                        if (AlertDef.IsLine)
                        {
                            int[] IntraDataIndex = new int[2];

                            for (int LineP = 0; LineP < 2; LineP++)
                            {
                                // Maps the anchor time onto chart time. Inside a segment it is
                                // shifted by that segment's Offset; in a gap before a segment it
                                // snaps to that segment's ChartFrom; beyond every segment it snaps
                                // to the last ChartTo.
                                double Q = (LineP == 0 ? AlertDef.LeftX : AlertDef.RightX);
                                int tmpN1 = -1;
                                for (int ix = 0; ix < Offsets.Length; ix++)
                                {
                                    if (Q < Offsets[ix].OrigFrom / 10000)
                                    {
                                        Q = Offsets[ix].ChartFrom / 10000L;
                                        tmpN1 = ix;
                                        break;
                                    }
                                    else if (Q <= Offsets[ix].OrigTo / 10000)
                                    {
                                        Q += (Offsets[ix].Offset / 10000L);
                                        tmpN1 = ix;
                                        break;
                                    }
                                }
                                if (tmpN1 == -1)
                                {
                                    tmpN1 = Offsets.Length - 1;
                                    Q = Offsets[tmpN1].ChartTo / 10000;
                                }

                                if (LineP == 0)
                                {
                                    // The definition's per-anchor X offset is added after mapping,
                                    // so it moves the point along chart time, not along raw time.
                                    X1 = Q + AlertDef.LeftXOffset;
                                    Y1 = AlertDef.LeftY;
                                    IntraDataIndex[0] = tmpN1;
                                }
                                else
                                {
                                    X2 = Q + AlertDef.RightXOffset;
                                    Y2 = AlertDef.RightY;
                                    IntraDataIndex[1] = tmpN1;
                                }
                            }
                            // Same ordering and vertical-line marker as in daily mode.
                            // IntraDataIndex keeps the segment each anchor fell in, for the debug
                            // text.
                            if (X1 > X2)
                            {
                                double tmp = X1; X1 = X2; X2 = tmp;
                                tmp = Y1; Y1 = Y2; Y2 = tmp;
                            }

                            if (X1 == X2)
                            {
                                A = Double.MinValue;
                                B = Double.MinValue;
                            }
                            else
                            {
                                A = (Y2 - Y1) / (X2 - X1);
                                B = Y1 - A * X1;
                                HowWasAlertCalculated = string.Format("A = ({0} - {1}) / ({2} - {3}) = {4}  B = {5} - {6} * {7} = {8} Offset0={9} Offset1={10}",
                                    Y2, Y1, X2, X1, A, Y1, A, X1, B, Offsets[IntraDataIndex[0]], Offsets[IntraDataIndex[1]]);
                            }

                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("MTAlertHandlerTrendline recalc for ID:{0} symbol {1}. X1 = {2}, X2 = {3}, Y1 = {4}, Y2 = {5}, A={6}, B={7} LeftX={8} RightX={9} Offset0={10} Offset1={11}",
                                    AlertID, dataSource.Symbol, X1, X2, Y1, Y2, A, B, AlertDef.LeftX, AlertDef.RightX, Offsets[IntraDataIndex[0]], Offsets[IntraDataIndex[1]]), "~INF~");
                        }

                        // Cleared before seeding, so if no suitable earlier tick is found, no
                        // baseline exists and the next tick cannot fire.
                        PrevPriceAbove = null;
                        PrevPrice = 0.0d;
                        PrevPricePoint = 0.0d;
                        PrevPriceX = 0.0d;

                        // The symbol's read lock is held for the whole backward tick scan and is
                        // always released in the finally.
                        ChartDataO.Symbol.SymbolLock.EnterReadLock();
                        try
                        {                            
                            VirtualTicks tmpVT = new VirtualTicks(ChartDataO.Symbol, SData.Current.TicksPerPage, 
                                                                  true, false, false);
                                                                                        
                            // Seeding from history runs only when there are more than two
                            // segments; otherwise the baseline stays empty.
                            if (Offsets.Length > 2)
                            {
                                int tmpJ = Offsets.Length - 1;
                                // Walks backward from the entry before the newest. tmpJ only moves
                                // back, so each tick is matched to the latest segment whose
                                // OrigFrom is not after it.
                                for (int i = tmpVT.Count - 2; i >= 0; i--)
                                {
                                    if (tmpVT[i].IsFilteredOrDeleted)
                                        continue;

                                    long tmpDT1 = tmpVT[i].QuoteTimeTicks;

                                    while (tmpJ > 0 && tmpDT1 < Offsets[tmpJ].OrigFrom)
                                    {
                                        tmpJ -= 1; ;
                                    }
                                    // Only ticks inside their segment, and strictly earlier than
                                    // the current quote, can seed the baseline.
                                    if (tmpVT[i].QuoteTimeTicks < Offsets[tmpJ].OrigTo)
                                    {
                                        if (tmpVT[i].QuoteTimeTicks < tmpQuoteDateTimeTimpStamp)
                                        {
                                            // The alert's BasedOn bits choose the price field.
                                            // When none is set, the LAST-inside-spread rule is
                                            // used.
                                            MTAlertFlags tmpSource = AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK;

                                            if (tmpSource == MTAlertFlags.None)
                                                tmpSource |= MTAlertFlags.BasedOnLASTInsideSpread;

                                            double tmpLastTickPrice = 0.0d;

                                            switch (tmpSource)
                                            {
                                                case MTAlertFlags.BasedOnBID:
                                                    tmpLastTickPrice = tmpVT[i].Bid;
                                                    break;
                                                case MTAlertFlags.BasedOnASK:
                                                    tmpLastTickPrice = tmpVT[i].Ask;
                                                    break;
                                                case MTAlertFlags.BasedOnLAST:
                                                    tmpLastTickPrice = tmpVT[i].Price;
                                                    break;
                                                case MTAlertFlags.BasedOnLASTInsideSpread:
                                                    // Last price clamped into the spread; Ask 0 is
                                                    // treated as no ask. Example: bid 10.00, ask 10.02,
                                                    // last 10.05 gives max 10.05, then min 10.02.
                                                    tmpLastTickPrice = Math.Max(tmpVT[i].Bid, tmpVT[i].Price);
                                                    if (tmpVT[i].Ask != 0)
                                                        tmpLastTickPrice = Math.Min(tmpVT[i].Ask, tmpLastTickPrice);
                                                    break;
                                            }

                                            // A horizontal line's price is RightY at every X, so
                                            // no X is needed.
                                            if (Horizontal)
                                            {
                                                PrevPriceAbove = (tmpLastTickPrice > AlertDef.RightY); 
                                                PrevPrice = tmpLastTickPrice;
                                                PrevPricePoint = AlertDef.RightY;
                                            }
                                            else
                                            {
                                                // The tick's time is shifted by its segment Offset
                                                // into the same chart time that X1 and X2 use.
                                                double tmpX1 = (tmpDT1 + Offsets[tmpJ].Offset) / 10000L;
                                                PrevPriceX = tmpX1;

                                                // Fibonacci drawings need only the previous price,
                                                // because their levels do not depend on X.
                                                if (AlertDef.IsLine)
                                                {
                                                    PrevPriceAbove = (tmpLastTickPrice > ((A * tmpX1) + B));
                                                    PrevPrice = tmpLastTickPrice;
                                                    PrevPricePoint = (A * tmpX1) + B;
                                                    PrevPriceX = tmpX1;
                                                }
                                                else
                                                    PrevPrice = tmpLastTickPrice;
                                            }
                                            // Only the newest qualifying tick seeds the baseline.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            ChartDataO.Symbol.SymbolLock.ExitReadLock();
                        }
                    }
                    finally
                    {
                        // Runs even if the rebuild throws, so the temporary chart data never
                        // outlives this call.
                        if (ChartDataO != null)
                        {
                            ChartDataO.Kill();
                            ChartDataO.Dispose();
                        }
                    }
                }

                // Duration of the rebuild in milliseconds, for the trace line only.
                DateTime tmpEndTime = DateTime.UtcNow;
                var tmpDelta = tmpEndTime.Ticks - tmpStartTicks;
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTAlertHandlerTrendline recalc FINISHED in {0} ms. Reason {1} for ID:{2} symbol {3}. LastDT={4} LastOffset={5} | X={6}, A={7}, B={8}, PrevPriceAbove={9}, PrevPrice={10}, PrevPricePoint={11}, PrevPriceX={12}",
                    tmpDelta / 10000L, tmpNeedRecalc, AlertID, dataSource.Symbol, new DateTime(tmpDT), LastOffset.ForShow, tmpX, A, B,
                    PrevPriceAbove, PrevPrice, PrevPricePoint, PrevPriceX), "~INF~");
            }

            // Stays false for Fibonacci drawings, and it is still stored as PrevPriceAbove at the
            // end.
            bool tmpAbove = false;

            // Only price changes are tested and update the baseline. Other change types only
            // trigger recalculation.
            if (e.ChangeType == SymbolDataChangeType.PriceChanged)
            {
                double tmpLinePriceAlert = 0.0d;
                if (AlertDef.IsLine)
                {
                    if (Horizontal)
                    {
                        tmpLinePriceAlert = AlertDef.RightY;
                    }
                    else
                    {
                        // A vertical line has no price at any X, so nothing is tested and the
                        // baseline is left as it was.
                        if (A == B && A == Double.MinValue) return AlertUpdateResponse.Handled;
                        // In daily mode the quote is placed at the last session index, so the line
                        // is evaluated at the newest session.
                        if (UseHistData) tmpX = HistDates.Length - 1;
                        tmpLinePriceAlert = (A * tmpX) + B;
                    }

                    // Strictly above. A price equal to the line counts as below, so touching the
                    // line from below is not a cross-up.
                    tmpAbove = (tmpP > tmpLinePriceAlert);

                    // Requires a baseline, and a quote at or left of the right anchor unless the
                    // line extends right.
                    if (tmpNeedRecalc != 5 && PrevPriceAbove != null && ((tmpX <= X2) || ExtendRight))
                    {
                        // A sloped intraday line is tested only before the end of the last
                        // computed segment. Later quotes wait for the rebuild that reason 1
                        // queues.
                        if (Horizontal || UseHistData || (tmpDT < LastOffset.OrigTo))
                        {
                            // Below-or-on before and above now. Each direction fires only if its
                            // MTAlertType bit is set, the symbol is alertable, and IsRTH passes.
                            if (!PrevPriceAbove.Value && tmpAbove)
                            {
                                // Cross up
                                if ((AlertDef.AlertType & MTAlertType.TrendlineUp) != 0)
                                {
                                    if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                    {
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine("ALERT HANDLER={0}, ID={1}, TRIGGERED TRENDLINE CROSS UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}, PrevPricePoint={8}, PrevPriceX={9} Line Params: {10}"
                                                                             , this.GetType(), this.AlertID, AlertDef.Desc, dataSource.GetType()
                                                                             , dataSource.Symbol, tmpLinePriceAlert, PrevPrice, tmpP, PrevPricePoint, PrevPriceX, HowWasAlertCalculated);
                                        // The manager receives the trigger price, the line price
                                        // at this X as RefValue, and the last tick.
                                        AlertManager.AlertTrigged(this,
                                            new PRIRONOR.AlertTriggerPayload()
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = MTAlertType.TrendlineUp,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = tmpP,
                                                TriggerQuote = dataSource.GetLastTick(),
                                                RefValue = tmpLinePriceAlert
                                            },
                                            false, default(DateTime));
                                    }
                                }
                            }
                            // Above before and at or below now; the mirror of the cross-up test.
                            if (PrevPriceAbove.Value && !tmpAbove)
                            {
                                // Cross down
                                if ((AlertDef.AlertType & MTAlertType.TrendlineDown) != 0)
                                {
                                    if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                    {
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine("ALERT HANDLER={0}, ID={1}, TRIGGERED TRENDLINE CROSS DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}, PrevPricePoint={8}, PrevPriceX={9}  Line Params: {10}"
                                                                             , this.GetType(), this.AlertID, AlertDef.Desc, dataSource.GetType()
                                                                             , dataSource.Symbol, tmpLinePriceAlert, PrevPrice, tmpP, PrevPricePoint, PrevPriceX, HowWasAlertCalculated);
                                        AlertManager.AlertTrigged(this,
                                            new PRIRONOR.AlertTriggerPayload()
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = MTAlertType.TrendlineDown,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = tmpP,
                                                RefValue = tmpLinePriceAlert
                                            },
                                            false, default(DateTime));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (tmpNeedRecalc != 5 && (AlertDef.IsRetracement || AlertDef.IsExpansion))
                {
                    // Each selected level is tested on its own, so one tick that passes several
                    // levels raises one alert per level.
                    if (PriceLevels != null)
                    {
                        for (int ix = 0; ix < PriceLevels.Length; ix++)
                        {
                            double tmpLevelPriceAlert = 0d;
                            // Retracement levels are measured back from the right anchor. Example:
                            // LeftY 100, RightY 120, level 38.2 gives 120 - 20 * 0.382 = 112.36.
                            // Expansion levels are measured from ThirdY instead.
                            if (AlertDef.IsRetracement)
                                tmpLevelPriceAlert = AlertDef.RightY - ((AlertDef.RightY - AlertDef.LeftY) * PriceLevels[ix] / 100.0);
                            else
                                tmpLevelPriceAlert = AlertDef.ThirdY + ((AlertDef.RightY - AlertDef.LeftY) * PriceLevels[ix] / 100.0);

                            // PrevPrice of 0 means no baseline. A cross-up needs the previous
                            // price strictly below the level and the current one at or above it.
                            if ((PrevPrice != 0) && (PrevPrice < tmpLevelPriceAlert) && (tmpP >= tmpLevelPriceAlert))
                            {
                                if ((AlertDef.AlertType & MTAlertType.TrendlineAllUp) != 0)
                                {
                                    if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                    {
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine("ALERT HANDLER={0}, ID={1}, TRIGGERED retracement/expansion CROSS UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}"
                                                                             , this.GetType(), this.AlertID, AlertDef.Desc, dataSource.GetType()
                                                                             , dataSource.Symbol, tmpLevelPriceAlert, PrevPrice, tmpP);
                                        AlertManager.AlertTrigged(this,
                                            new PRIRONOR.AlertTriggerPayload()
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = AlertDef.AlertType & MTAlertType.TrendlineAllUp,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = tmpP,
                                                TriggerQuote = dataSource.GetLastTick(),
                                                RefValue = tmpLevelPriceAlert
                                            },
                                            false, default(DateTime));
                                    }
                                }
                            }
                            // A cross-down needs the previous price strictly above the level and
                            // the current one at or below it.
                            if ((PrevPrice > tmpLevelPriceAlert) && (tmpP <= tmpLevelPriceAlert))
                            {
                                if ((AlertDef.AlertType & MTAlertType.TrendlineAllDown) != 0)
                                {
                                    if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                    {
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine("ALERT HANDLER={0}, ID={1}, TRIGGERED retracement/expansion CROSS DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}"
                                                                 , this.GetType(), this.AlertID, AlertDef.Desc, dataSource.GetType()
                                                                 , dataSource.Symbol, tmpLevelPriceAlert, PrevPrice, tmpP);
                                        AlertManager.AlertTrigged(this,
                                            new PRIRONOR.AlertTriggerPayload()
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = AlertDef.AlertType & MTAlertType.TrendlineAllDown,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = tmpP,
                                                RefValue = tmpLevelPriceAlert
                                            },
                                            false, default(DateTime));
                                    }
                                }
                            }
                        }
                    }
                }
                // This tick becomes the baseline for the next one. For Fibonacci drawings
                // PrevPricePoint ends up 0, because no line price is computed.
                PrevPriceAbove = tmpAbove;
                PrevPriceX = tmpX;
                PrevPrice = tmpP;
                PrevPricePoint = tmpLinePriceAlert;
            }
            return AlertUpdateResponse.Handled;
        }
    }
}
