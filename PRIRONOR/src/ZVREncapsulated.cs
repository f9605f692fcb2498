/*
 * Computes a ZVR indicator value for one symbol without a visible chart and exposes it with a
 * matching color. Setup runs later in Init: it builds a 21-day ChartDataObject, subscribes to the
 * symbol's data changes and asks the parent window to backfill. Each data change schedules a
 * recalculation on MTDelayedAction, which does a full or an incremental chart recalculation, feeds
 * the candles to Ind_ZVR, maps the result to a color and raises ValueUpdated when the rounded
 * value changes. Stop can run at any time; the stopped flag and null checks on ChartData let Init
 * and pending actions bail out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;

using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public class ZVREncapsulated
    {
        public string                           Symbol;
        public double                           ZVRValue                    { get; private set; }
        public int                              ZVRNumDays                  { get; private set; }
        /// <summary>
        /// Stays Color.Empty until the first calculation has run.
        /// </summary>
        public Color                            ZVRColor                    { get; private set; } = Color.Empty;
        /// <summary>
        /// Number of decimals used when comparing old and new values to decide whether ValueUpdated
        /// fires.
        /// </summary>
        public int                              ValueRoundDecimals          { get; set; } = 2;
        public ChartDataObject                  ChartData;

        private SymbolData                      SymData;
        private string                          BackfillSourceID;
        private MTContentWindow                 ParentWin;

        private Charting.Ind_ZVR                ZVRInd;
        private List<Steema.TeeChart.Styles.Series> ZVRSeries = new List<Steema.TeeChart.Styles.Series>();
        private Shared.MTDelayedAction          DelayedActionDataChanged;

        /// <summary>
        /// Counts data changes that require a full recalculation; the delayed action swaps it back
        /// to zero and checks whether any occurred.
        /// </summary>
        private int                             needFullRecalc = 0;
        private volatile bool                   stopped = false;
        /// <summary>
        /// Earliest time the next diagnostic log line may be written, which throttles it to once
        /// every five minutes.
        /// </summary>
        private DateTime                        LastShow = new DateTime();
        
        public event EventHandler               ValueUpdated;

        public ZVREncapsulated(string _symbol, string _backfillSourceID, MTContentWindow _win)
        {
            Symbol = _symbol;
            ParentWin = _win;
            BackfillSourceID = _backfillSourceID;

            // Init is handed to MTDelayedAction rather than run inline, so setup does not run
            // inside the constructor.
            MTDelayedAction.DelayedAction(1, this.Init, "ZVREncapsulated.Init", default(CancellationToken), true);
        }

        public void Stop()
        {
            // Volatile because Init, which may run on another thread, checks it before and after
            // subscribing.
            stopped = true;
            PRIRONOR.StoredData.SData.Current.Unsubscribe(this.Symbol, SymbolData_DataChanged);
            if (DelayedActionDataChanged != null) DelayedActionDataChanged.AbortAllRestarts();
            // Setting ChartData to null makes the data handler and any queued recalculation return
            // early.
            if (ChartData != null) ChartData.Dispose();
            ChartData = null;
        }

        public void Init()
        {
            if (stopped) return;
            SymData = SData.Current.FindSymbolItem(this.Symbol, true);
            if (SymData == null)
            {
                SymData = SData.Current.AddSymbolItem(new MTSymbol(this.Symbol));
            }

            ZVRInd = new Charting.Ind_ZVR();
            ZVRSeries.Add(new Steema.TeeChart.Styles.Bar());

            ChartData = new ChartDataObject("ZVR", this.SymData, true);
            ChartData.TimeframeID = SymData.DefaultTimeFrameID;

            ChartData.NeedsBidAsk = false;
            ChartData.NumDays = 21;
            ChartData.ChartType = MTChartType.Candlestick;
            ChartData.CandleSize = 600000000L;
            ChartData.ShowExtendedHours = ChartExtendedHoursDisplay.Always;

            // An initial full recalculation is done before any data-change subscription exists.
            ChartData.FullRecalc(true);

            // Delayed action handles all calculations with a delay
            // This is important for preventing concurrent ZVR calculations on multiple symbols
            DelayedActionDataChanged = new MTDelayedAction(200, "DelayedActionDataChanged");
            DelayedActionDataChanged.ErrorAction = MTErrorObj.Actions.Log;
            DelayedActionDataChanged.StartDelay = 50;

            // Subscribe new data to window, subscribe handler and save subscription ID
            SData.Current.Subscribe(this.Symbol, this.SymbolData_DataChanged);
            // If Stop ran while Init was working, its Unsubscribe may have come before this
            // Subscribe, so Stop is called again to remove the new subscription.
            if (stopped)
            {
                Stop();
                return;
            }

            MTContentWindow win = ParentWin;
            if (win != null)
            {
                // When UIPost returns false the callback was not posted, so the backfill runs
                // directly on this thread with the same closed and disposed checks.
                if (!win.UIPost(new SendOrPostCallback((a) =>
                {
                    // Check needed because of UI thread delays
                    if (win.IsClosed || win.IsDisposed) return;
                    win.Backfill(BackfillSourceID, StreamerSymbolSubType.TimeSalesAndAccessors, this.Symbol, null, true);
                }), null, MTErrorObj.Actions.Log))
                {
                    if (win.IsClosed || win.IsDisposed) return;
                    win.Backfill(BackfillSourceID, StreamerSymbolSubType.TimeSalesAndAccessors, this.Symbol, null, true);
                }
            }

            // Force sync update in case we never get one from backfill
            SymbolData_DataChanged(null, new EventArgs());
        }

        /// <summary>
        /// Called by symbol data events and once at the end of Init with plain EventArgs; a plain
        /// EventArgs does not force a full recalculation.
        /// </summary>
        private void SymbolData_DataChanged(IMTData dataSource, EventArgs e)
        {
            // Check needed because of UI thread delays
            if (ChartData == null || ZVRInd == null) return;

            if ((e as SymbolDataEventArgs) != null)
            {
                var symargs = e as SymbolDataEventArgs;
                // Only typed changes other than Unknown count; because the counter adds up, one
                // such change since the last run forces a full recalculation even if later events
                // were Unknown.
                if (symargs.ChangeType != SymbolDataChangeType.Unknown) Interlocked.Increment(ref needFullRecalc);
            }

            DelayedActionDataChanged.ActionDelayedRestart(new Action(() =>
            {
                bool fullrecalc = false;

                // Check needed because of delay
                if (ChartData == null || ZVRInd == null) return;

                // Exchange reads the counter and resets it in one atomic step, so an increment
                // made after this point schedules a full recalculation on the next run.
                if (Interlocked.Exchange(ref needFullRecalc, 0) != 0) 
                {
                    // We are in Delayed Actions main thread, and calls are serialized; so recalcs are serialized: OK to do full recalc
                    ChartData.FullRecalc(true);
                    fullrecalc = true;
                } else ChartData.UpdateRecalc();

                // Runs only at logging level 10, and then at most once every five minutes.
                if (MTLogging.Level(10)) if (DateTime.UtcNow > LastShow)
                {
                    LastShow = DateTime.UtcNow.AddMinutes(5);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                        string.Format("ZVR SYMBOL={0} Now = {1} NextFullRecalc = {2} diff={3}", ChartData.Symbol.Symbol, DateTime.UtcNow, new DateTime(ChartData.NextFullRecalcTimeStamp),
                        new DateTime(ChartData.NextFullRecalcTimeStamp) - DateTime.UtcNow));
                }

                ZVRInd.FromEncapsulated = true;
                ZVRInd.PassedOffsets = ChartData.Offsets;
                ZVRInd.Intraday = true;
                // For time-based charts the candle size is divided by 10000, so the value
                // 600000000 set in Init gives 60000; other charts pass 1.
                ZVRInd.Recalculate(ChartData.ChartCandles, ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000L : 1, ZVRSeries, fullrecalc);

                double oldVal = ZVRValue;
                ZVRValue = ZVRInd.ValueToShow[0];
                ZVRNumDays = ZVRInd.NumberOfDays;
                // Thresholds are checked from highest to lowest: 250 or exactly 200 gives red, 150
                // magenta, 90 light blue, 70 olive, and anything below 65, including negatives,
                // gray.
                if (ZVRValue >= 200.0) ZVRColor = Color.FromArgb(219, 0, 0);
                else if (ZVRValue >= 110.0) ZVRColor = Color.FromArgb(255, 0, 255);
                else if (ZVRValue >= 85.0) ZVRColor = Color.FromArgb(166, 202, 240);
                else if (ZVRValue >= 65.0) ZVRColor = Color.FromArgb(155, 165, 0);
                else ZVRColor = Color.FromArgb(128, 128, 128);

                // The first change from zero to a non-zero value on a ChartWindow bumps its
                // ScrollBarCounter and posts a repaint of all its charts.
                if (oldVal == 0 && ZVRValue != 0 && ParentWin is ChartWindow)
                {
                    var win = (ChartWindow)ParentWin;
                    win.ScrollBarCounter++;
                    win.UIPost(win.RecalcAndPaintAllCharts, 1);
                }
  
                // Values are compared after rounding, so with 2 decimals 123.449 and 123.454 both
                // become 123.45 and raise no event.
                oldVal = Math.Round(oldVal, ValueRoundDecimals);
                double newVal = Math.Round(this.ZVRValue, ValueRoundDecimals);
                if (!oldVal.AlmostEqualTo(newVal)) OnValueUpdated();
            }), false);
        }

        /// <summary>
        /// Runs inside the delayed action, not on the UI thread; the null-conditional call makes
        /// having no handlers harmless.
        /// </summary>
        protected virtual void OnValueUpdated()
        {
            ValueUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

}
