/*
 * Partial ChartWindow members that hold chart settings, run the candle-pattern and indicator
 * dialogs, keep split-panel sizes in step with per-chart height percents, and paint the trade-bead
 * strip. Most setters return early when the value is unchanged and then raise an On...Changed
 * hook, so callers can assign freely without triggering redundant reloads. The trace-index setters
 * turn a candle or tick index into a timestamp and pass it on through TraceValue. The dialogs and
 * the news callback reload or refresh charts under ChartWindowLock, and the panel-sizing methods
 * use InArrangeCharts and InSizeRatio so that size events they cause themselves are not recorded
 * back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;


using Newtonsoft.Json;

using PRIRONOR.RScriptBase;

using System.Threading;
using System.Drawing.Text;

namespace PRIRONOR
{
    public partial class ChartWindow : TradeWindowBase, IChartWindow, IMTLinkTraceWindow, ISharableObject
    {
        #region Fields

        /// <summary>
        /// Pixel offset from the bead strip's left edge to its vertical line. It is used only when
        /// beads are not drawn on the axis.
        /// </summary>
        const int TradeBeadLineX_PadLeft = 4;

        #endregion

        #region Properties

        /// <summary>
        /// Decided by runtime type alone: true for ChartWindowHist and any subclass of it, false
        /// for every other chart window.
        /// </summary>
        public bool Historical
        {
            get
            {
                return this is ChartWindowHist;
            }
        }

        /// <summary>
        /// Always the exact opposite of Historical, so a window is never both or neither.
        /// </summary>
        public bool Intraday
        {
            get
            {
                return ! Historical;
            }
        }

        /// <summary>
        /// False only for time-based chart data whose period unit is Years. With no ChartData, or
        /// any other unit, it is true.
        /// </summary>
        public bool TimeBasedXPaddingByTime
        {
            get
            {
                if (ChartData!=null && ChartData.ChartIsTimeBased && ChartPeriod.Unit==ChartPeriod.PeriodUnit.Years)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Passes 0.0 as the fallback, so without a handler the result is the symbol's own tick
        /// size, or 0.01 when there is no chart data.
        /// </summary>
        public double MinTickSize
        {
            get
            {
                return StreamerMinTickSize(ChartData?.Symbol, 0.0);
            }
        }

        /// <summary>
        /// Resolution order: the streamer handler when both it and symData are set; otherwise a
        /// non-zero value; otherwise symData.MinTickSize; otherwise 0.01. Example: symData null and
        /// value 0 gives 0.01. With a handler but a null symData, the handler is skipped.
        /// </summary>
        double StreamerMinTickSize(SymbolData symData, double value = 0.0)
        {
            // Copying the delegate to a local means a concurrent unsubscribe between the null
            // check and the call cannot leave it null at the call.
            StreamerMinTickSizeHandler handler = _streamMinTickSize;
            if (handler != null && symData != null)
                return handler(symData, value).ToDouble();

            if (value != 0.0)
                return value;

            return symData?.MinTickSize.ToDouble() ?? 0.01;
        }

        public bool IsInverted
        {
            get
            {
                return _inverted;
            }
            set
            {
                _inverted = value;
                // The flag is pushed to MainCandle only when it exists. Otherwise it is only kept
                // in _inverted.
                if (MainCandle!=null)
                    MainCandle.Inverted = _inverted;
            }
        }

        public object TheWindow
        {
            get
            {
                return this;
            }
        }

        public string ColorSetID
        {
            get
            {
                return _colorSetID;
            }
            set
            {
                // && binds tighter than ||. The block runs either for a new, non-blank ID, or
                // whenever ChartColors is still null, even for a blank or unchanged ID. That
                // second case lets the first assignment always produce a color set.
                if (_colorSetID != value && !String.IsNullOrWhiteSpace(value) || ChartColors == null)
                {
                    ChartColorSet newChartColors = MTSettings.CurrentApp.GetChartColorSet(value);

                    // An unknown ID falls back to "DEFAULT", and value is replaced so that
                    // _colorSetID records the ID actually applied.
                    if (newChartColors == null)
                    {
                        newChartColors = MTSettings.CurrentApp.GetChartColorSet("DEFAULT");

                        value = "DEFAULT";
                    }

                    // If even "DEFAULT" cannot be found, the colors and the ID stay as they were.
                    // The candle-pattern colors below are still re-bound to the current
                    // _colorSetID.
                    if (newChartColors != null)
                    {
                        // News bulbs on the main chart are reset before the new colors take
                        // effect.
                        if (Charts != null && Charts[0] != null) Charts[0].ResetNewsBulbs();

                        ChartColors = newChartColors;
                        _colorSetID = value;
                    }

                    if (CandlePatterns != null)
                    {
                        CandlePatterns.ColorBull.SetColorSetID(_colorSetID);
                        CandlePatterns.ColorBear.SetColorSetID(_colorSetID);
                    }
                }
            }
        }

        public Color ChartBackgroundColor
        {
            get
            {
                return ChartColors.Back;
            }
        }

        public Color ChartTextColor
        {
            get
            {
                return ChartColors.Text;
            }
        }

        /// <summary>
        /// Setting the same instance does nothing. The value must not be null, since its Back color
        /// is read straight away.
        /// </summary>
        public ChartColorSet ChartColors
        {
            get
            {
                return _chartColors;
            }

            set
            {
                if (_chartColors == value)
                    return;

                // The handler is unhooked from the outgoing set so its later changes no longer
                // reach this window.
                if (_chartColors != null)
                    _chartColors.PropertyChanged -= ChartColors_PropertyChanged;

                _chartColors = value;
                // The three background panels are repainted directly from the new set's Back
                // color.
                MainPanel.BackColor = _chartColors.Back;
                panelPressure.BackColor = _chartColors.Back;
                panelVbP.BackColor = _chartColors.Back;

                _chartColors.PropertyChanged += ChartColors_PropertyChanged;
            }
        }

        public MTChartType ChartType
        {
            get
            {
                return _chartType;
            }
            set
            {
                // When trade beads are not shared, this reset runs before the equality check, so
                // it happens even if the type is unchanged. If ChartData is null, the whole ?.
                // chain yields null.
                if (!MTSettings.TRADE_ShareTradeBeads)
                    ResetTradeBeads(1, ChartData?.Symbol.Symbol, null);

                if (_chartType == value)
                    return;

                _chartType = value;
                OnChartTypeChanged();

                // A second reset with a different mode runs only after an actual type change and
                // its OnChartTypeChanged.
                if (!MTSettings.TRADE_ShareTradeBeads)
                    ResetTradeBeads(2, null, ChartData?.Symbol.Symbol, false, false);
            }
        }

        public double AnchorXCoord
        {
            get
            {
                return _anchorXCoord;
            }
            set
            {
                // The previous value is recorded on every assignment, even when the new value
                // equals the old one.
                PreviousAnchorXCoord = _anchorXCoord;
                _anchorXCoord = value;
            }
        }

        private List<double> ChartHeightPercent { get; set; }

        public ChartPeriod CompareAnchor
        {
            get
            {
                // Created lazily as a Points-type period. Assigning null therefore only makes the
                // next get build a fresh default.
                if (_compareAnchor == null)
                {
                    _compareAnchor = new ChartPeriod();
                    _compareAnchor.PeriodType = ChartPeriod.PeriodCategory.Points;
                }

                return _compareAnchor;
            }
            set
            {
                if (_compareAnchor == value)
                    return;

                _compareAnchor = value;
            }
        }

        public ChartFrequency ChartFreq
        {
            get
            {
                // Delegates to virtual methods so derived windows can change how frequency is
                // stored and read.
                return GetChartFreq();
            }
            set
            {
                SetChartFreq(value);
            }
        }

        protected virtual ChartFrequency GetChartFreq()
        {
            // The stored frequency is interpreted together with the current ChartType by
            // MTChartUtil.
            return MTChartUtil.GetChartFreq(_chartFreq, ChartType);
        }

        protected virtual void SetChartFreq(ChartFrequency value)
        {
            // OnChartFreqChanged fires only when MTChartUtil reports that it actually changed
            // something.
            if (MTChartUtil.SetChartFreq(_chartFreq, ChartType, value))
                OnChartFreqChanged();
        }

        public int ChartRevSize
        {
            get
            {
                return _chartRevSize;
            }

            set
            {
                // Zero, negative and unchanged sizes are ignored. A real change is reported as a
                // frequency change, not through a separate hook.
                if (value <= 0 || _chartRevSize == value)
                    return;

                _chartRevSize = value;
                OnChartFreqChanged();
            }
        }

        public int ChartVbPLevels
        {
            get
            {
                return _chartVbPLevels;
            }

            set
            {
                // Same rule as ChartRevSize: only positive, changed level counts are stored, and
                // each one re-raises OnChartFreqChanged.
                if (value <= 0 || _chartVbPLevels == value)
                    return;

                _chartVbPLevels = value;
                OnChartFreqChanged();
            }
        }

        public ChartPeriod ChartPeriod
        {
            get
            {
                // Lazy default: historical windows get a BarsCount period in days, and intraday
                // windows get HistoryIntraday covering one day.
                if (_chartPeriod == null)
                {
                    if (Historical)
                    {
                        _chartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.BarsCount, ChartPeriod.PeriodUnit.Days);
                    }
                    else
                    {
                        _chartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.HistoryIntraday, ChartPeriod.PeriodUnit.Days);
                        _chartPeriod.DaysValue = 1;
                    }
                }

                return _chartPeriod;
            }

            set
            {
                // Compared by reference. Mutating the current object and assigning it back raises
                // nothing, while a new object with equal contents does raise OnChartPeriodChanged.
                if (ReferenceEquals(_chartPeriod, value))
                    return;

                _chartPeriod = value;
                OnChartPeriodChanged();
            }
        }

        public PortfolioChartDisplayType PortDisplayType
        {
            get
            {
                if (ChartData != null && ChartData.Symbol != null)
                {
                    // Portfolio-ness is read from the PortfolioSymbol bit of the symbol flags. The
                    // portfolio is then looked up by StrSymbol.
                    bool isPort = (ChartData.Symbol.SymbolFlags & SymbolDataFlag.PortfolioSymbol) > 0;
                    if (isPort)
                    {
                        PortfolioBase port = MTSettings.Portfolios[StrSymbol];

                        if (port != null)
                            return port.ChartDisplayType;
                    }
                }

                // For non-portfolio symbols, missing chart data or an unknown portfolio, Value is
                // reported.
                return PortfolioChartDisplayType.Value;
            }

            // For anything that is not a known portfolio, the assignment is silently dropped.
            set
            {
                if (ChartData != null && ChartData.Symbol != null)
                {
                    bool isPort = (ChartData.Symbol.SymbolFlags & SymbolDataFlag.PortfolioSymbol) > 0;

                    if (isPort)
                    {
                        PortfolioBase port = MTSettings.Portfolios[StrSymbol];

                        if (port != null)
                            port.ChartDisplayType = value;
                    }
                }
            }
        }

        long LinkedInstanceID()
        {
            // Packs two values into one long: InstanceID goes in the low 32 bits, with the uint
            // cast keeping a negative ID from sign-extending into the high half, and
            // SymbolLinkColor goes in the high 32 bits. Example: InstanceID 5 and SymbolLinkColor
            // 2 give 2<<32 | 5 = 8589934597.
            return (long)((uint)InstanceID | ((long)SymbolLinkColor << 32));
        }

        public ChartExtendedHoursDisplay ShowExtendedHours
        {
            get
            {
                // None means "inherit": the app-wide setting is returned. The setter, however,
                // compares against the raw field, not this effective value.
                if (_showExtendedHours == ChartExtendedHoursDisplay.None)
                    return MTSettings.CHART_ShowExtendedHours;
                else
                    return _showExtendedHours;
            }

            set
            {
                if (_showExtendedHours == value)
                    return;

                // With no chart data there are no drawings to move, so only the field is stored.
                if (ChartData == null)
                {
                    _showExtendedHours = value;
                    return;
                }

                // The drawing key depends on the extended-hours mode, so the old key must be
                // captured before the field changes.
                Tuple<string, string> oldDrawingSymbol = GetDrawingSymbol(true, (int)_showExtendedHours, false, false);

                _showExtendedHours = value;

                // Alert trendlines are moved from the old mode's key to the new one.
                ChangeExtendedHoursAndTimeframesInAlertTrendlines(oldDrawingSymbol.Item1, GetDrawingSymbol(true, (int)value, false, false).Item1);

                // With unique trendlines, the window notifies and leaves the old key's drawing
                // subscription, then joins and notifies the new key. Otherwise a single
                // notification on DrawListSymbol is enough.
                if (MTSettings.CHART_TrendlinesUnique)
                {
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, oldDrawingSymbol, LinkedInstanceID());
                    SubAndNotify.Current.Unsubscribe(DRAW_SENDER, oldDrawingSymbol, DrawItemNotifyCallback);
                    SubAndNotify.Current.Subscribe(DRAW_SENDER, GetDrawingSymbol(true, (int)value, false, false), DrawItemNotifyCallback);
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(true, (int)value, false, false), LinkedInstanceID());
                }
                else
                {
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, DrawListSymbol, LinkedInstanceID());
                }

                OnShowExtendedHoursChanged();
            }
        }

        public bool NeedDrawFreeStyle
        {
            get
            {
                // True only while a drawing item is being placed, its point is neither 5 nor 10,
                // and it is one of the six listed drawing types.
                return IsDrawingItem && !(DrawingItemPoint == 5 || DrawingItemPoint == 10) && (DrawingItem is ChartDrawItem_Line || DrawingItem is ChartDrawItem_Channel || DrawingItem is ChartDrawItem_Box || DrawingItem is ChartDrawItem_Text || DrawingItem is ChartDrawItem_FibTrace || DrawingItem is ChartDrawItem_Pitchfork);
            }
        }

        public int TraceIndex
        {
            get
            {
                // Clamped to the last candle, so a stored index past the end reads as the final
                // candle. ChartData must be non-null, and with no candles the result is at most
                // -1.
                return Math.Min(_traceIndex, ChartData.ChartCandles.Count - 1);
            }

            set
            {
                // Tracing is cleared unless a free-style drawing needs it, or tracing is on and
                // the Shift state differs from TraceShowAlways. Holding Ctrl and Shift together
                // also keeps it on. Example: TraceShowAlways false with Shift up resets to -1.
                if (!NeedDrawFreeStyle && (!Tracing || (TraceShowAlways == ShiftPressed && (!ControlPressed || !ShiftPressed))))
                {
                    _traceIndex = -1;
                }
                else if (value < 0)
                {
                    _traceIndex = -1;
                }
                else
                {
                    // The unclamped value is stored here. Clamping happens in the getter and, for
                    // the timestamp lookup, on the local copy below.
                    _traceIndex = value;

                    lock (ChartWindowLock)
                    {
                        // Timestamps are derived only for candle charts that have data. Line
                        // charts go through TracePointIndex instead.
                        if (Tracing && !IsLineChart && ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0)
                        {
                            bool bEnd = false;
                            if (value >= ChartData.ChartCandles.Count)
                            {
                                value = ChartData.ChartCandles.Count - 1;
                            }

                            ChartCandle C = ChartData.ChartCandles[value];

                            try
                            {
                                if (Intraday)
                                {
                                    // Multiplying by 10000 treats Timestamp as milliseconds turned
                                    // into 100-ns DateTime ticks. Example: 1000 ms becomes
                                    // 10,000,000 ticks, which is one second.
                                    DateTime tryTime = new DateTime(C.Timestamp * 10000);
                                    if (bEnd)
                                        tryTime = new DateTime(C.TimestampEnd * 10000);

                                    // Intraday times are mapped back through ChartToOrig, and
                                    // Math.Abs keeps the tick count non-negative for the DateTime
                                    // constructor.
                                    tryTime = new DateTime(Math.Abs(ChartData.ChartToOrig(tryTime.Ticks)));

                                    // While a trace change is being received, the backing field is
                                    // written directly so the TraceValue setter is not run again.
                                    if (InTraceChangeReceive)
                                        _traceValue = tryTime.Ticks;
                                    else
                                        TraceValue = tryTime.Ticks;
                                }
                                else
                                {
                                    // Historical candles are used without the ChartToOrig mapping.
                                    DateTime tryTime = new DateTime(C.Timestamp * 10000);
                                    if (bEnd)
                                        tryTime = new DateTime(C.TimestampEnd * 10000);

                                    if (InTraceChangeReceive)
                                        _traceValue = tryTime.Ticks;
                                    else
                                        TraceValue = tryTime.Ticks;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An out-of-range timestamp makes the DateTime constructor throw.
                                // This is logged at low severity with the offending value, and the
                                // index stays set.
                                MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, String.Format("TraceIndex: C.Timestamp is {0}", C.Timestamp));
                                MTError.AddError(errobj);
                            }
                        }
                    }
                }
            }
        }

        public int TracePointIndex
        {
            get
            {
                return _tracePointIndex;
            }

            set
            {
                // Unlike TraceIndex, a free-style drawing alone keeps the point index. The
                // Shift/Ctrl rule is applied the same way.
                if (!(Tracing || NeedDrawFreeStyle) || (TraceShowAlways == ShiftPressed && (!ControlPressed || !ShiftPressed)))
                {
                    _tracePointIndex = -1;
                }
                else
                {
                    // Recomputing happens only on change, so repeated mouse moves over the same
                    // tick do nothing.
                    if (_tracePointIndex != value)
                    {
                        _tracePointIndex = value;

                        if (Tracing && IsLineChart && ChartData != null)
                        {
                            // value must be a valid index into ChartTicks, because it is not
                            // clamped here.
                            TickQuote Q = ChartData.ChartTicks[value];
                            // Same millisecond-to-tick conversion as for candles, followed by the
                            // DateTime overload of ChartToOrig.
                            DateTime tryTime = new DateTime(Q.QuoteTimeTicks * 10000);

                            tryTime = new DateTime(ChartData.ChartToOrig(tryTime));

                            if (InTraceChangeReceive)
                                _traceValue = tryTime.Ticks;
                            else
                                TraceValue = tryTime.Ticks;
                        }
                    }
                }
            }
        }

        #endregion

        #region Math Object Support Methods

        void EditCandlePatterns()
        {
            // The dialog's OnLoad releases the startup lock; the finally releases it if the
            // dialog never loaded.
            Monitor.Enter(MTManagedWindow.WinStartupLock);
            try
            {
            if (CandlePatterns == null)
            {
                // The pattern selection is created on first use and then kept on the window across
                // dialog sessions.
                CandlePatterns = new CandlePatternSelection();
            }

            // The bull color follows the window's color set before the dialog shows it.
            CandlePatterns.ColorBull.SetColorSetID(ColorSetID);

            // The dialog is also stored in DlgPatternSelection so that the live ParameterChanged
            // handler and other members can reach it while it is open.
            using (ChartPatternSelection dlg = DlgPatternSelection = new ChartPatternSelection(CandlePatterns, ColorSetID))
            {
                DlgPatternSelection.MTParent = this;
                // Changes made inside the dialog reload the charts immediately through this
                // handler, before OK or Cancel.
                DlgPatternSelection.ParameterChanged += PatternSelection_ParameterChanged;
                // The window is disabled while the modal dialog runs and re-enabled as soon as it
                // returns.
                Enabled = false;
                DialogResult dr = DlgPatternSelection.ShowDialog(this);
                Enabled = true;

                if (IsEnabledTS)
                    BringToFrontSafe(true, true, false, false);

                // A final reload runs only on OK and only if the window was not closed while the
                // dialog was up.
                if (dr == DialogResult.OK && !IsClosed)
                {
                    lock (ChartWindowLock)
                    {
                        LoadAndSetupCharts(false);
                    }
                }
            }
            }
            finally
            {
                if (Monitor.IsEntered(MTManagedWindow.WinStartupLock))
                    Monitor.Exit(MTManagedWindow.WinStartupLock);
            }
        }

        private void PatternSelection_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                lock (ChartWindowLock)
                {
                    // When the account limits candle patterns, the selection is trimmed to the
                    // allowed count before reloading.
                    if (MTSettings.ACCOUNT_RestrictCandlePatterns)
                        CandlePatterns.RestrictNumPatterns(MTSettings.ACCOUNT_RestrictNumCandlePatterns);

                    LoadAndSetupCharts(false);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged, not rethrown, so a failed reload does not break the open
                // dialog.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, Ex, null);
            }
        }

        #endregion

        #region Indicator Methods

        void EditIndicators()
        {
            // Same startup-lock pattern as EditCandlePatterns: held while the modal dialog opens
            // and released in finally if still held.
            Monitor.Enter(MTManagedWindow.WinStartupLock);
            try
            {
            using (ChartIndSelection dlg = DlgIndSelection = new ChartIndSelection(Intraday, Symbol.Symbol))
            {
                // The indicators' symbols are captured before the dialog so that newly added ones
                // can be backfilled afterwards.
                List<string> OldChartIndSymbols = GetChartIndSymbols();

                DlgIndSelection.ParentChart = this;
                DlgIndSelection.ChartIndicators = chartIndicators;

                DlgIndSelection.ParameterChanged += IndSelection_ParameterChanged;
                Enabled = false;
                DialogResult dr = DlgIndSelection.ShowDialog(this);
                Enabled = true;

                if (IsEnabledTS)
                    BringToFrontSafe(true, true, false, false);

                if (dr == DialogResult.OK && !IsClosed)
                {
                    lock (ChartWindowLock)
                    {
                        chartIndicators = DlgIndSelection.ChartIndicators;
                        // With IndOnly true, this class's UpdateStreamerSubscription returns at
                        // once. The call only matters where a derived window overrides it.
                        UpdateStreamerSubscription(Symbol, Symbol, true);
                        // The main chart's displayed alert log is cleared before reloading with
                        // the committed indicators.
                        Charts[0].DisplayedAlertLog.Clear();
                        LoadAndSetupCharts(false);
                    }
                }


                // This comparison runs whatever the dialog result was. Live ParameterChanged
                // updates may already have replaced chartIndicators, so a symbol added before
                // Cancel is still backfilled.
                List<string> NewChartIndSymbols = GetChartIndSymbols();
                foreach (string symbol in NewChartIndSymbols)
                {
                    if (!OldChartIndSymbols.Contains(symbol))
                        AutoBackfill(symbol);
                }
            }
            }
            finally
            {
                if (Monitor.IsEntered(MTManagedWindow.WinStartupLock))
                    Monitor.Exit(MTManagedWindow.WinStartupLock);
            }
        }

        private void IndSelection_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                lock (ChartWindowLock)
                {
                    // Mirrors the OK path in EditIndicators, except that the alert log is not
                    // cleared.
                    chartIndicators = DlgIndSelection.ChartIndicators;
                    UpdateStreamerSubscription(Symbol, Symbol, true);
                    LoadAndSetupCharts(false);
                }
            }
            catch (Exception Ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, Ex, null);
            }
        }

        #endregion

        public DateTime GetShowTimeFromUTC(DateTime utctime)
        {
            // TimeConvertIndex is passed by ref, so each conversion may update that shared field.
            return TimeConvert.UTCToLocal(utctime, ref TimeConvertIndex);
        }

        #region Split Container Support Methods

        private void pan_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Size changes caused by ResetChartSeparators are skipped, so only user-driven
                // resizes are stored.
                if (!InArrangeCharts)
                    StoreSizeRatios();
            }
            catch (Exception Ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                // Errors are always logged, and they are also shown to the user unless
                // IgnoreUpdateErrors is set.
                if (!IgnoreUpdateErrors)
                    actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, actions, null, null, Ex, "RESET Chart Separators");
                MTError.AddError(errobj);
            }
        }

        private void ResetChartSeparators()
        {
            try
            {
                // Set first so that panel SizeChanged events fired while ratios are pushed below
                // do not store them back.
                InArrangeCharts = true;

                StoreSizeRatios();

                double HeightOfAllCharts = 0.0;
                int NumCharts = 0;
                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
                {
                    ChartInfo ci = Charts[i];

                    if (ci == null)
                        break;

                    // Chart 0 keeps its share. Every other chart gets the average of their
                    // combined percents: subcharts at 20 and 10 become 15 each. If only chart 0
                    // exists, NumCharts stays 0 but the second loop then assigns nothing, so it
                    // never divides by zero.
                    if (ci.ChartNumber != 0)
                    {
                        HeightOfAllCharts += ci.HeightPercent;
                        NumCharts++;
                    }
                }

                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
                {
                    ChartInfo ci = Charts[i];

                    if (ci == null)
                        break;

                    if (ci.ChartNumber != 0)
                        ci.HeightPercent = HeightOfAllCharts * 1.0 / NumCharts;
                }

                // since columns sizes as ratios, not percents, recalc ratios after each change
                Charts.CalcSizeRatiosFromHeightPercents();

                // Panels are indexed from 0 in chart order, and chart 0 takes a panel slot too.
                // Every loop stops at the first empty chart slot.
                int sCont = 0;
                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
                {
                    ChartInfo ci = Charts[i];

                    if (ci == null)
                        break;

                    MainContainer.Panels[sCont++].SizeRatio = ci.SizeRatio;
                }

                InArrangeCharts = false;
            }
            catch (Exception Ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IgnoreUpdateErrors)
                    actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, actions, null, null, Ex, "RESET Chart Separators");
                MTError.AddError(errobj);
            }
        }

        protected virtual void UpdateStreamerSubscription(MTSymbol oldSymbol, MTSymbol newSymbol, bool IndOnly = false)
        {
            // Nothing changes for indicator-only updates, or when a non-null new symbol is the
            // same object or has the same symbol string. A null new symbol always falls through
            // and clears the news subscription.
            if (IndOnly || (newSymbol != null && (oldSymbol == newSymbol || oldSymbol?.Symbol==newSymbol?.Symbol)))
                return;

            // The old subscription is taken from newsSubSymbol, not from oldSymbol, so exactly
            // what was subscribed is removed.
            if (!String.IsNullOrWhiteSpace(newsSubSymbol))
                MTSettings.CurrentApp.SNEWS.Unsubscribe(newsSubSymbol, SNEWS_NewsChanged);

            if (String.IsNullOrWhiteSpace(newSymbol?.Symbol))
                newsSubSymbol = null;
            else
            {
                newsSubSymbol = newSymbol.Symbol;
                MTSettings.CurrentApp.SNEWS.Subscribe(newSymbol.Symbol, SNEWS_NewsChanged);
            }
        }

        private void SNEWS_NewsChanged(object sender, NewsChangedEventArgs e)
        {
            // The news callback may arrive off the UI thread, so the main-chart refresh is posted
            // through UIPost.
            UIPost(a =>
            {
                if (Charts != null && Charts[0] != null)
                    Charts[0].RefreshChart(false);
            }, null, PostErrorCount > 5 ? MTErrorObj.Actions.Log : MTErrorObj.Actions.Log);
        }

        private void StoreSizeRatios()
        {
            // Interlocked.Exchange acts as a re-entrancy guard. Setting panel ratios inside this
            // method can fire SizeChanged and call back in, and that nested call returns at once.
            // The finally block always clears the flag.
            if (Interlocked.Exchange(ref InSizeRatio, 1) != 0)
                return;
            try
            {
                int k = 0;
                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
                {
                    var ci = Charts[i];

                    if (ci == null)
                        break;

                    try
                    {
                        // Each panel's ratio is copied into its chart. If the panel index is
                        // unavailable, the method stops quietly, with the finally still releasing
                        // the guard.
                        ci.SizeRatio = MainContainer.Panels[k++].SizeRatio;
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    if (double.IsNaN(ci.SizeRatio))
                    {
                        // for some reason the SizeRatio gets clobbered in e.g., only one chart window and container
                        // workaround for now is to use Heights (calculate pct of mainpanel height) and reconvert it as the sizeratios
                        for (int j = Charts.LowChartNum; j < Charts.HighChartNum; j++)
                        {
                            ChartInfo cj = Charts[j];

                            if (cj == null)
                                break;

                            // Integer arithmetic truncates: a 155 px chart in a 600 px container
                            // gives 15500/600 = 25.
                            cj.HeightPercent = cj.TheChart.Height * 100 / MainContainer.Height;
                        }

                        // Ratios are rebuilt from the pixel percents, then percents from the
                        // ratios, so both sides agree before the ratios are pushed back into the
                        // panels.
                        Charts.CalcSizeRatiosFromHeightPercents();
                        Charts.CalcHeightPercentsFromSizeRatios();

                        k = 0;
                        for (int n = Charts.LowChartNum; n < Charts.HighChartNum; n++)
                        {
                            ChartInfo ci2 = Charts[n];

                            if (ci2 == null)
                                break;

                            MainContainer.Panels[k++].SizeRatio = ci2.SizeRatio;
                        }

                        return;
                    }
                }

                // Normal path: every ratio was valid, so the height percents are derived from the
                // copied ratios.
                Charts.CalcHeightPercentsFromSizeRatios();

            }
            finally
            {
                Interlocked.Exchange(ref InSizeRatio, 0);
            }
        }

        #endregion

        #region StreamerSubscriber Support

        private void DrawTradeBeads(Graphics3D g)
        {
            // Assumes a GDI+ canvas, since the TeeChart graphics object is cast to
            // Graphics3DGdiPlus for direct drawing.
            Graphics g2 = ((Graphics3DGdiPlus)g).Graphics;

            string CurrFormatString;
            if (IsCryptoCurrency)
                CurrFormatString = MTSettings.PriceCryptoFormat;
            else
                CurrFormatString = MTSettings.PriceFormat;

            InterestTreeNumRect = 0;

            Rectangle r3 = mainChart.Chart.AdjustedChartRect;

            int left, right;
            // On the axis, the strip starts at the plot's right edge and is TradeBeadsPadding
            // wide. Otherwise it sits inside the plot. Example: Right 800, PAD_FOR_BEADS 60 and
            // PAD_ON_THE_RIGHT 10 give a strip from 730 to 790 with its line at 734.
            if (ShowTradeBeadsOnAxis)
            {
                left = r3.Right;
                right = left + TradeBeadsPadding;
            }
            else
            {
                left = r3.Right - mainChart.Chart.PAD_FOR_BEADS - mainChart.Chart.PAD_ON_THE_RIGHT;
                right = left + mainChart.Chart.PAD_FOR_BEADS;
            }
            // The strip edges, top and line position are recorded in fields so other members of
            // the window can use them.
            TradeBeadsLeftX = left;
            TradeBeadsRightX = right;
            TradeBeadTopY = r3.Top;

            int middle = TradeBeadLineX_PadLeft + left;

            if (ShowTradeBeadsOnAxis)
                middle = left;

            TradeBeadLineX = middle;

            // Bead prices are mapped through the left axis when it is visible, otherwise through
            // the right one.
            Axis Ax = mainChart.Axes.Left.Visible == true ? mainChart.Axes.Left : mainChart.Axes.Right;

            Color refcolor = ChartColors.Text;

            // The smoothing mode is saved here and restored before ShowValues, so only the bead
            // shapes are antialiased.
            SmoothingMode s = g.SmoothingMode;
            g2.SmoothingMode = SmoothingMode.HighQuality;

            List<ChartInfo.IndValueShown> AllValues = new List<ChartInfo.IndValueShown>();

            if (OverFontNormal == null)
                OverFontNormal = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size);

            MoreBeadsOnTop = false;
            MoreBeadsOnBot = false;

            using (SolidBrush valueBrush = new SolidBrush(refcolor))
            {
                // A one-pixel vertical line spans the full plot height at the bead line position.
                g2.FillRectangle(valueBrush, middle, r3.Top, 1, r3.Bottom - r3.Top);

                for (int i = 0; i < TradeBeads.Length; ++i)
                {
                    double value = TradeBeads[i].Price;
                    // A zero price marks an empty bead slot and is skipped, but its index still
                    // counts for numbering.
                    if (value == 0) continue;

                    // Beads beyond the axis range are still placed, but they also set the flags
                    // for the off-scale arrows drawn below.
                    if (value < Ax.Minimum) MoreBeadsOnBot = true;
                    if (value > Ax.Maximum) MoreBeadsOnTop = true;

                    int oy = Ax.CalcYPosValue(value);

                    // A 6x6 dot centered on the price position.
                    g2.FillEllipse(valueBrush, middle - 3, oy - 3, 6, 6);

                    string str = value.ToString(CurrFormatString);
                    // Labels are numbered from 1: the bead at index 2 is labelled "3:" followed by
                    // the formatted price.
                    str = string.Format("{0}:{1}", i + 1, str);

                    ChartInfo.IndValueShown valueItem = new ChartInfo.IndValueShown(value, str, new Point(middle, oy), new Rectangle(), Color.Black, refcolor);

                    SizeF szf = str.Measure(OverFontNormal);
                    int owidth = Convert.ToInt32(szf.Width);
                    int oheight = Convert.ToInt32(szf.Height);

                    // The label starts 6 px right of the line and is centered vertically on the
                    // dot.
                    valueItem.LabelPos = new Rectangle((middle + 6), (oy - oheight / 2), owidth, oheight);
                    valueItem.IndColor = refcolor;
                    // Index keeps the bead's array position, because ShowValues may reorder or
                    // adjust the list.
                    valueItem.Index = i;
                    AllValues.Add(valueItem);
                }
            }

            if (MoreBeadsOnTop || MoreBeadsOnBot)
            {
                // The arrow color contrasts with the background: white on dark backgrounds and
                // black on light ones.
                Color otherColor = BackBrightness <= 0.5 ? Color.White : Color.Black; //BackBrightness is 0 for black, 1 for white
                using (SolidBrush valueBrush = new SolidBrush(otherColor.Transpare(0.3)))
                using (Pen p = new Pen(otherColor.Transpare(0.5)))
                {
                    PointF[] pa = new PointF[8];

                    // Arrow shape: a head 20 px wide and 10 px deep on a 10 px wide shaft reaching
                    // 15 px from the edge, centered in the bead strip.
                    float w = 10;
                    float h = 5;
                    float h2 = 15;
                    float c = (TradeBeadsLeftX + TradeBeadsRightX) / 2f;

                    if (MoreBeadsOnTop)
                    {
                        float t = r3.Top;
                        pa[0] = new PointF(c, t);
                        pa[1] = new PointF(c + w, t + w);
                        pa[2] = new PointF(c + h, t + w);
                        pa[3] = new PointF(c + h, t + h2);
                        pa[4] = new PointF(c - h, t + h2);
                        pa[5] = new PointF(c - h, t + w);
                        pa[6] = new PointF(c - w, t + w);
                        pa[7] = new PointF(c, t);

                        g2.FillPolygon(valueBrush, pa);
                        g2.DrawPolygon(p, pa);
                    }

                    // The bottom arrow mirrors the top one, pointing down from the plot's bottom
                    // edge.
                    if (MoreBeadsOnBot)
                    {
                        float b = r3.Bottom;
                        pa[0] = new PointF(c, b);
                        pa[1] = new PointF(c + w, b - w);
                        pa[2] = new PointF(c + h, b - w);
                        pa[3] = new PointF(c + h, b - h2);
                        pa[4] = new PointF(c - h, b - h2);
                        pa[5] = new PointF(c - h, b - w);
                        pa[6] = new PointF(c - w, b - w);
                        pa[7] = new PointF(c, b);

                        g2.FillPolygon(valueBrush, pa);
                        g2.DrawPolygon(p, pa);
                    }
                }
            }

            g.SmoothingMode = s;

            // ShowValues positions the labels along the bead line and fills in each item's Touch
            // rectangle.
            Charts[0].ShowValues(g, ref AllValues, TradeBeadLineX);

            for (int i = 0; i < AllValues.Count; i++)
            {
                int idx = AllValues[i].Index;
                // Touch rectangles are copied back to their beads through the saved Index. Each
                // one is then widened by BeadCancel.Width.
                TradeBeads[idx].Touch = AllValues[i].Touch;
                TradeBeads[idx].Touch.Width += BeadCancel.Width;
            }
            return;
        }

        #endregion
    }
}
