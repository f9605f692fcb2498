using System;
using System.Collections.Generic;
using System.Threading;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// LULD Encapsulated
    /// This class will manage the chart data, recalculations and events. A very lightweight class, so multiple instances
    /// of it can be created for a chart.
    /// </summary>
    public class LULDEncapsulated
    {
        /// <summary>
        /// The symbol we're working with
        /// </summary>
        public string Symbol;
        /// <summary>
        /// The chart data we process (candles, offsets, etc...)
        /// </summary>
        public ChartDataObject ChartData;
        /// <summary>
        /// Same instance as what's in MTSettings.Symbols, stored locally for convenience
        /// </summary>
        StoredData.SymbolData SymData;
        /// <summary>
        /// The source we'll use in backfills
        /// </summary>
        string BackfillSourceID;
        /// <summary>
        /// The parent window if we have one
        /// </summary>
        MTContentWindow ParentWin;
        /// <summary>
        /// Our LULD Indicator
        /// </summary>
        private Ind_LULD LULDInd;
        /// <summary>
        /// Our delayed action
        /// </summary>
        MTDelayedAction DelayedActionDataChanged;

        /// <summary>
        /// The last calculated LULD top value
        /// </summary>
        public double LULDValueUp { get; private set; }
        /// <summary>
        /// The last calculated LULD bottom value
        /// </summary>
        public double LULDValueDn { get; private set; }

        /// <summary>
        /// The series that represent our values. We have three: the top line, the fill, and the bottom line,
        /// so that we can do a fill like the other indicators
        /// </summary>
        List<Series> LULDSeries = new List<Series>();
        /// <summary>
        /// Number of places the LULD values will be rounded to. Defaults to 2 (two decimal places)
        /// </summary>
        public int ValueRoundDecimals { get; set; } = 2;

        // we use these when a special recalc is needed to synchronize and to handle multiple recalc requests in a short timeframe
        // (particularly at market open)
        int needFullRecalc = 0;

        /// <summary>
        /// Init is deferred by 1 ms through MTDelayedAction, so ChartData and LULDInd are null at
        /// first and SymbolData_DataChanged returns early until Init has run.
        /// </summary>
        public LULDEncapsulated(string _symbol, string _backfillSourceID, MTContentWindow _win)
        {
            Symbol = _symbol;
            ParentWin = _win;
            BackfillSourceID = _backfillSourceID;

            MTDelayedAction.DelayedAction(1, new Action(Init), "LULDEncapsulated.Init");
        }

        /// <summary>
        /// Unsubscribes first so no new change events queue work, then aborts pending delayed
        /// recalcs; setting ChartData to null makes any callback still in flight return early.
        /// </summary>
        public void Stop()
        {
            StoredData.SData.Current.Unsubscribe(Symbol, SymbolData_DataChanged);
            if (DelayedActionDataChanged != null)
                DelayedActionDataChanged.AbortAllRestarts();
            if (ChartData != null)
                ChartData.Dispose();
            ChartData = null;
        }

        /// <summary>
        /// Initialize the class, set up our objects, subscribe to data changed events, etc...
        /// </summary>
        public void Init()
        {
            // SymData is shared with StoredData; a symbol not yet known is added so
            // ChartDataObject always has a symbol item to read.
            SymData = StoredData.SData.Current.FindSymbolItem(Symbol);
            if (SymData == null)
            {
                SymData = StoredData.SData.Current.AddSymbolItem(new MTSymbol(Symbol));
            }

            LULDInd = new Ind_LULD();

            // Three series in this order: top line, fill, bottom line. Ind_LULD.Recalculate
            // receives them as a list.
            LULDSeries.Add(new FastLine());
            LULDSeries.Add(new FastLine());
            LULDSeries.Add(new FastLine());

            ChartData = new ChartDataObject("LULD", SymData);
            // always use USMKT for LULD data
            ChartData.TimeframeID = "USMKT";
            ChartData.NeedsBidAsk = false;
            ChartData.NumDays = 1;  // ok, who uses the same symbol on two LULD windows?
            ChartData.ChartType = MTChartType.Candlestick;
            ChartData.CandleSize = TimeSpan.TicksPerMinute;
            ChartData.ShowExtendedHours = ChartExtendedHoursDisplay.Always;
            // The first full build runs before the delayed action exists, so Offsets and
            // ChartCandles are filled for the backfill check below.
            ChartData.FullRecalc(true);

            DelayedActionDataChanged = new MTDelayedAction(200, "DelayedActionDataChanged");
            DelayedActionDataChanged.ErrorAction = MTErrorObj.Actions.ShowToUser;
            // only start after 50 ms... helps with some syncing issues
            DelayedActionDataChanged.StartDelay = 50;

            // This synthetic Backfilled event is not a new trade (Added), so each use of it forces a full
            // recalc and raises ValueUpdated.
            StoredData.SymbolDataEventArgs testArgs = new StoredData.SymbolDataEventArgs(StoredData.SymbolDataChangeType.Backfilled);

            SymbolData_DataChanged(null, testArgs);

            // now attempt a backfill, if we need one
            bool needBackfill = true;
            // Only the newest offset is used. An empty Offsets array would make the index -1 and
            // throw.
            if (ChartData != null && ChartData.Offsets != null)
            {
                // the last candle we have...
                TimeOffset curoffset = ChartData.Offsets[ChartData.Offsets.Length - 1];

                // could be last candle in the data if out of session...
                long checkTicks = MTUtil.UtcNowSynced.Ticks;
                // so work around it if needed
                if (checkTicks > curoffset.OrigSessionEnd - TimeSpan.TicksPerMinute)
                    checkTicks = curoffset.OrigSessionEnd - TimeSpan.TicksPerMinute;
                // ok, round it down to the start of the last 1-minute period
                checkTicks = (checkTicks / TimeSpan.TicksPerMinute) * TimeSpan.TicksPerMinute;

                // now search for that earliest check tick in the chart data
                int count = 0;
                // Walks back from the newest candle and stops at the first gap. For example, if
                // the clamped time is 10:14 and candles 10:14 down to 10:05 exist but 10:04 is
                // missing, count is 10 and a backfill is requested.
                for (int i = ChartData.ChartCandles.Count - 1; i >= 0; i--)
                {
                    if (ChartData.ChartCandles[i].OrigTimestamp == checkTicks)
                    {
                        count++;

                        checkTicks -= TimeSpan.TicksPerMinute;
                        // we just need this many
                        if (count == 15)
                            break;
                    }
                    else
                        break;
                }
                // if we don't have all 15 1-minute candles necessary for a full calculation, backfill
                needBackfill = (count < 15);
            }

            // subscribe to data changed events for our symbol
            StoredData.SData.Current.Subscribe(Symbol, SymbolData_DataChanged);

            // The subscription is made before the backfill is posted, so data that arrives from
            // the backfill raises a change event.
            if (needBackfill)
            {
                // MUST do this in a UIPost
                var winRef = ParentWin;
                if (winRef != null)
                {
                    // The backfill runs on the window's UI thread and is skipped if the window
                    // closed before the post ran. With no parent window no backfill happens.
                    winRef.UIPost((a) =>
                    {
                        if (winRef.IsClosed || winRef.IsDisposed)
                            return;
                        winRef.Backfill(BackfillSourceID, StreamerSymbolSubType.LULDTimeAndSales, Symbol, null);
                    });
                }
            }

            // Recalculates a second time now that the subscription exists, so the values are
            // current even if the first pass ran before all data was ready.
            SymbolData_DataChanged(null, testArgs);
        }

        /// <summary>
        /// Our data changed event
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="e"></param>
        private void SymbolData_DataChanged(IMTData dataSource, EventArgs e)
        {
            // Events can arrive before Init or after Stop; both leave ChartData or LULDInd null.
            if (ChartData == null || LULDInd == null)
                return;

            StoredData.SymbolDataEventArgs args = e as StoredData.SymbolDataEventArgs;
            // Any change other than a time and sale marks a pending full recalc. The counter is
            // shared because rapid events collapse into one delayed run.
            if (args != null && args.ChangeType != StoredData.SymbolDataChangeType.Added)
                Interlocked.Increment(ref needFullRecalc);

            // Each event restarts the 200 ms delay, so a burst, such as the one at market open,
            // causes one recalc. args is captured and would be null for a non-SymbolDataEventArgs
            // event.
            DelayedActionDataChanged.ActionDelayedRestart(
                () =>
                {
                    bool needsFullRecalcBuild = args.ChangeType != StoredData.SymbolDataChangeType.Added;

                    if (ChartData == null || LULDInd == null)
                        return;

                    // Exchange reads and clears the flag in one step, so a request that comes in
                    // during the recalc is kept for the next run.
                    if (Interlocked.Exchange(ref needFullRecalc, 0) != 0)
                    {
                        ChartData.FullRecalc(true);
                        needsFullRecalcBuild = true;
                    }
                    else
                        ChartData.UpdateRecalc();

                    double oldUp = LULDValueUp;
                    double oldDn = LULDValueDn;

                    LULDInd.FromEncapsulated = true;
                    LULDInd.PassedOffsets = ChartData.Offsets;
                    // LULD only supports and always uses ticks (actual underlying data is still 1-minute, but time and sales
                    // is used to build LULD calculations)
                    LULDInd.VTicks = new StoredData.VirtualTicks(ChartData.Symbol, StoredData.SData.Current.TicksPerPage, false, true, false);
                    LULDInd.PassedSym = ChartData.Symbol;
                    LULDInd.Intraday = true;
                    LULDInd.Recalculate(ChartData.ChartCandles, (ChartData.ChartIsTimeBased ? (ChartData.CandleSize / TimeSpan.TicksPerMillisecond) : 1), LULDSeries, needsFullRecalcBuild);

                    // Rounds to 2 places without using ValueRoundDecimals. With full builds the
                    // event always fires; otherwise it fires only when a rounded band edge moves.
                    LULDValueUp = Math.Round(LULDInd.TopValue, 2);
                    LULDValueDn = Math.Round(LULDInd.BotValue, 2);
                    if (needsFullRecalcBuild)
                        OnValueUpdated();
                    else if (!oldUp.AlmostEqualTo(LULDValueUp) || !oldDn.AlmostEqualTo(LULDValueDn))
                        OnValueUpdated();

                });
        }

        public event EventHandler ValueUpdated;
        protected virtual void OnValueUpdated()
        {
            ValueUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
