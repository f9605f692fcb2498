using System;
using System.Collections;
using C1.Win.C1Input;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.HelpProvider;
using System.Diagnostics;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// Tick interval applies only to intraday charts whose data is not time based, or to
        /// historical Kagi and Renko charts, and only when ShowTickInterval is set.
        /// </summary>
        protected bool ShouldShowTickInterval
        {
            get
            {
                return (ShowTickInterval && ((Intraday && ChartData != null && !ChartData.ChartIsTimeBased) || (Historical && (ChartType == MTChartType.Kagi || ChartType == MTChartType.Renko))));
            }
        }

        /// <summary>
        /// Rebuilds the chart window. With resetChartData it drops all indicators and the old data
        /// object and starts a full recalc; without it, it keeps the existing data and only redraws
        /// from it. It runs on the UI thread, re-invoking itself when called from another thread.
        /// </summary>
        public void LoadAndSetupCharts(bool resetChartData = false)
        {
            // Nothing is rebuilt while the application is shutting down.
            if (MTSettings.CurrentApp.InShutdown)
                return;

            // ZVR is started only when it is not running yet, and never for symbols whose name
            // starts with "SymbolLink".
            if (DoZVR && ShowZVR)
            {
                if (ZVR == null)
                    if (!StrSymbol.StartsWith("SymbolLink"))
                        StartZVR(StrSymbol);
            }
            else if (DoZVR && !ShowZVR)
                StopZVR();
            Steema.TeeChart.Axis VisibleYaxis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
            // Without a container or colour set there is nothing to lay out, so the rebuild stops
            // here.
            if ((MainContainer == null) || (ChartColors == null))
                return;

            // Control access must happen on the thread that created the window, so the whole
            // method reruns there synchronously.
            if (InvokeRequired)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("LoadAndSetupCharts - INVOKE REQUIRED: initialThreadID={0}", initialThreadID));
                Invoke(new Action(() => { LoadAndSetupCharts(resetChartData); }));
            }
            else
            {
                panelMain.BackColor = ChartColors.Back;
                panelMain.Refresh();
                ChartBoxBase.gear = null;
                // Marks the rebuild as in progress. The finally block clears it again even when an
                // exception is caught.
                _inLoadAndSetupCharts = true;
                // The scrollbar is never shorter than 3 pixels, whatever the setting holds.
                MainScrollBar.Height = Math.Max(3, MTSettings.CHART_ScrollbarHeight);

                try
                {
                    // Painting is suspended only for a visible, fully opaque window, so the many
                    // series and axis changes below are not drawn one by one.
                    if (!IsMinimized && !MTSettings.CurrentApp.IsMinimizedAll && this.Translucency == 255)
                        SuspendPainting();

                    // The pace indicator and its single line series are created or dropped
                    // together to follow ShowPace. Re-running with the same setting leaves them as
                    // they are.
                    if (!ShowPace && PaceIndicator != null)
                    {
                        PaceIndicator = null;
                        PaceSeries.Clear();

                    }
                    else if (ShowPace && PaceIndicator == null)
                    {
                        PaceIndicator = new Ind_Pace();
                        PaceIndicator.ParamDefinitions[100002].HideParam = true;
                        PaceIndicator.ParamDefinitions[100003].HideParam = true;
                        PaceIndicator.ParamDefinitions[100001].HideParam = true;
                        PaceIndicator.ParamDefinitions[100200].HideParam = true;
                        PaceSeries.Add(new FastLine());
                    }

                    // The periods are copied on every call, so changed settings take effect
                    // without recreating the indicator.
                    if (ShowPace)
                    {
                        PaceIndicator.ParamValues[1].IntValue = PacePeriod;
                        PaceIndicator.ParamValues[2].IntValue = PaceAvgPeriod;
                    }

                    lock (ChartWindowLock)
                    {
                        // A changed grid style does not trigger a redraw by itself, so it is
                        // pushed to every chart's three axes here.
                        if (resetChartData && mainChart != null && !MTSettings.CHART_GridLineStyle.Equals(mainChart.Axes.Bottom.Grid.Style))
                        {
                            // User changed MTSettings.CHART_GridLineStyle, the doesn't force a re-draw of this chart.
                            if (Charts != null)
                            {
                                foreach (ChartInfo chartInfo in Charts)
                                {
                                    if (chartInfo.TheChart != null)
                                    {
                                        chartInfo.TheChart.Axes.Bottom.Grid.Style = MTSettings.CHART_GridLineStyle;
                                        chartInfo.TheChart.Axes.Left.Grid.Style = MTSettings.CHART_GridLineStyle;
                                        chartInfo.TheChart.Axes.Right.Grid.Style = MTSettings.CHART_GridLineStyle;
                                    }
                                }
                            }
                        }
                        // Only the first call gets here. It replaces the placeholder chart with a
                        // real TChart and builds Charts, so Charts is non-null on every later
                        // call.
                        if (Charts == null)
                        {
                            // Create a new generic TChart that never gets deleted
                            TChart tc = MakeNewTChart(0);
                            tc.Parent = mainChart.Parent; // mainChart is the generic MT2Chart
                            mainChart.Dispose();
                            mainChart = tc;
                            mainChart.TabIndex = 0;
                            // Focus is set through a posted call so that it runs after the new
                            // control is in place.
                            UIPost(o =>
                            {
                                ActiveControl = mainChart;
                                mainChart.Select();
                            }, null);

                            Transparency transparency = MakeNewOverlay(0);
                            AddMainSeries();
                            ChartInfo ci = new ChartInfo(this, mainChart, transparency);
                            Charts = new ChartWindowCharts(ci);

                            UpdateHideIndicatorsUI(true);
                            mainChart.Chart.Graphics3D.BufferStyle = BufferStyle.OptimizedBuffer; // changes by border color not working without this line
                            // The Y axis format in the control array or transparency objects then also works. Otherwise did nothing. (May fix the last glitch in 2D/3D mode where the Y axis won't align to the left)
                            mainChart.Graphics3D.BufferStyle = BufferStyle.OptimizedBuffer;

                            Charts[0].TheChart.Dock = DockStyle.Fill; // must be Fill so it can resize with the box
                            // This handler is attached only once, because this block runs only
                            // while Charts is still null.
                            MainScrollBar.Changed += new ChartScrollBar.ChangeHandler(ScrollBarChange);
                            mainChart.Tag = 0;
                            mainChart.Visible = true;
                            mainChart.SendToBack();
                        }
                        Charts.OldYAxisLabelWidth = -Charts.OldYAxisLabelWidth;

                        SetupTChart(mainChart);

                        // Tick chart types draw through MainTick and all others through
                        // MainCandle. The unused one is cleared and hidden so that only one main
                        // series is ever drawn.
                        switch (ChartType)
                        {
                            case MTChartType.Line:
                            case MTChartType.TickUp:
                            case MTChartType.TickAll:
                                Charts.MainSeries = MainTick;
                                MainCandle.Clear();
                                MainCandle.Visible = false;
                                break;
                            default:
                                Charts.MainSeries = MainCandle;
                                MainTick.Clear();
                                MainTick.Visible = false;
                                switch (ChartType)
                                {
                                    case MTChartType.Point:
                                    case MTChartType.VbP:
                                    case MTChartType.ProRenko:
                                    case MTChartType.SDPointOrFigure:
                                    case MTChartType.Renko:
                                    case MTChartType.PointOrFigure:
                                        // The style is set twice and the second assignment wins,
                                        // so these chart types end up as CandleBar.
                                        MainCandle.Style = CandleStyles.CandleStick;
                                        MainCandle.Style = CandleStyles.CandleBar;
                                        MainCandle.VbPCandles = null; // this doesn't call SetCloseVbPColor, but data gets updated to repaint soon so don't worry
                                        break;
                                    case MTChartType.Kagi:
                                        MainCandle.Style = CandleStyles.Kagi;
                                        MainCandle.BoxSize = ChartFreq.Value;
                                        MainCandle.VbPCandles = null; // this doesn't call SetCloseVbPColor, but data gets updated to repaint soon so don't worry
                                        break;
                                    case MTChartType.OHLC:
                                    case MTChartType.Tick_OHLC:
                                    case MTChartType.Volume_OHLC:
                                    case MTChartType.Range_OHLC:
                                    case MTChartType.Kase_OHLC:
                                    case MTChartType.MidPoint:
                                        MainCandle.ShowOpen = true;
                                        MainCandle.Style = CandleStyles.CandleBar;
                                        break;
                                    case MTChartType.Volume:
                                    case MTChartType.VbP_Alt:
                                    case MTChartType.ProRenko_Wicks:
                                    case MTChartType.SDPointOrFigure_MktP:
                                    case MTChartType.PointOrFigure_MktP:
                                        // The open is shown unless the chart type is HLC only.
                                        MainCandle.ShowOpen = !ChartTypeHLCOnly;
                                        MainCandle.Style = CandleStyles.CandleStick;
                                        MainCandle.VbPCandles = null; // this doesn't call SetCloseVbPColor, but data gets updated to repaint soon so don't worry
                                        break;
                                    default:
                                        MainCandle.Style = CandleStyles.CandleStick;
                                        MainCandle.VbPCandles = null; // this doesn't call SetCloseVbPColor, but data gets updated to repaint soon so don't worry
                                        break;
                                }
                                break;
                        }

                        // Line width is kept in step with the chart setting because the main
                        // series style is tied to the main chart.
                        Charts.MainSeries.Visible = !HidePrimaryChart;
                        // Main series style is locked to the main chart - keep the linewidths in sync
                        MainTick.LinePen.Width = ChartLineWidth;

                        //update the ChartData if changed
                        ChartDataObject oldChartData = ChartData;
                        if (resetChartData)
                        {
                            if (Charts != null)
                            {
                                // Clear any indicators we're showing
                                for (int ic = Charts.LowChartNum; ic < Charts.HighChartNum; ic++)
                                {
                                    ChartInfo chart = Charts[ic];
                                    if (chart == null)
                                        break;
                                    if (chart != null)
                                        chart.RemoveAllIndicators();
                                }
                            }
                            // The handlers are removed before Kill so the discarded data object
                            // can no longer call back into this window.
                            if (ChartData != null)
                            {
                                // Remove old event handler! I thought NET unsubscribed DELEGATES but does not work on EVENTS - you must always unsubscribe events properly!
                                ChartData.Updated -= new ChartDataObject.UpdateEvent(ChartDataUpdated);
                                ChartData.Symbol.TimeframeIDChanged -= new EventHandler(ChartData_TimeframeIDChanged);
                                ChartData.Kill(); // added cleanup
                                ChartData = null;
                            }
                        }

                        // A new data object is built only when there is none. That is always the
                        // case after a reset, and otherwise only on the first load.
                        if (ChartData == null)
                        {
                            // Remember that if LogChart is being used, the left or right axis min can be 0 which is some kind of infinity error
                            // which can't easily be recovered by itself by setting LogChart = False temporarily.
                            if (ChartTypeLC && Historical)
                            {
                                // A log axis cannot have a minimum at or below 0. The range is
                                // clamped to at least 0.001 to 0.002 before Logarithmic is
                                // switched on below.
                                if (mainChart.Chart.Axes.Left.Minimum <= 0)
                                    mainChart.Chart.Axes.Left.SetMinMax(Math.Max(mainChart.Chart.Axes.Left.Minimum, 0.001), Math.Max(mainChart.Chart.Axes.Left.Maximum, 0.002));

                                if (mainChart.Chart.Axes.Right.Minimum <= 0)
                                    mainChart.Chart.Axes.Right.SetMinMax(Math.Max(mainChart.Chart.Axes.Right.Minimum, 0.001), Math.Max(mainChart.Chart.Axes.Right.Maximum, 0.002));

                            }

                            mainChart.Chart.Axes.Left.Logarithmic = ChartTypeLC && Historical;
                            mainChart.Chart.Axes.Right.Logarithmic = ChartTypeLC && Historical;

                            ChartDataObject newdata = new ChartDataObject(this, this.StrSymbol, !this.Historical, IsInverted); // byref double vs. symbol so we can use portfolios.
                            ResetTradeBeads(6, null, StrSymbol, false, false);
                            // Holding the recalc lock while configuring stops a recalc from
                            // running on a half-set data object.
                            lock (newdata.ChartRecalcLock)
                            {
                                // The previous data object is disposed only after the new one
                                // exists, so the window is never left without data.
                                if (oldChartData != null)
                                    oldChartData.Dispose();

                                newdata.CombinePF = this.ribPFCombine.Checked; // do this prior to setting TimeframeID
                                newdata.TimeframeID = this.ChartTimeframeID;
                                newdata.NeedsBidAsk = ShowBidAsk && !((SymbolPersistentData)newdata.Symbol).IsPortfolio;
                                newdata.HeikenAshi = ChartTypeHA;
                                newdata.UseMidPoint = ChartTypeMIDPOINT;
                                newdata.Stairs = ChartTypeSC;
                                newdata.UseHighLow = ChartTypeHL;
                                newdata.AdjustDividends = ChartAdjustDividends; // we'll reset it as well even for intraday charts
                                newdata.Reversal = ChartRevSize; // do these after Historical is set
                                newdata.VbPLevels = ChartVbPLevels;

                                newdata.Symbol.TimeframeIDChanged += new EventHandler(ChartData_TimeframeIDChanged);
                                // Historical charts request 99999 days, which in effect means all
                                // available history. Intraday charts use the configured day count.
                                newdata.NumDays = Historical ? 99999 : MTSettings.CHART_NumDays;

                                newdata.DetailedTickCount = MTSettings.CHART_DetailedTickCount;

                                DateTime dtShiftDate = DateTime.UtcNow;
                                if (ChartType == MTChartType.Line_Tick || ChartType == MTChartType.Tick_Candlestick || ChartType == MTChartType.Tick_OHLC ||
                                ChartType == MTChartType.Volume_Candlestick || ChartType == MTChartType.Volume_OHLC)
                                {
                                    // tick and volume charts: the ticks or the volume of a candle, as their countdown reads it
                                    newdata.ChartType = ChartType;
                                    newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value));
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                }

                                else if (ChartType == MTChartType.TickAll || ChartType == MTChartType.TickUp || ChartType == MTChartType.Point ||
                                ChartType == MTChartType.Volume || ChartType == MTChartType.MidPoint ||
                                ChartType == MTChartType.Line || ChartType == MTChartType.Candlestick || ChartType == MTChartType.OHLC)
                                {
                                    newdata.ChartType = ChartType;
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                    // Intraday candle size is in ticks. For example, 5 minutes is
                                    // 5 × 600,000,000 = 3,000,000,000 ticks.
                                    if (Intraday)
                                        newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * TimeSpan.TicksPerMinute));
                                    else
                                    {
                                        // Convert to # of ticks. For example if ChartFreq = "Weekly", we'll need to shift back tBar.CandleSize ticks.
                                        // Code similar to KEEP chart sizes in synch w/ download freq
                                        // If we don't shift back this far, then the first day in each new Day/Week/Month/etc.. will go missing.
                                        switch (ChartFreq.FreqType)
                                        {
                                            case MTChartFreqType.Day:
                                                newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * TimeSpan.TicksPerMinute));
                                                break;
                                            case MTChartFreqType.Week:
                                                newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 5 * TimeSpan.TicksPerMinute));
                                                break;
                                            case MTChartFreqType.Month:
                                                newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 22 * TimeSpan.TicksPerMinute));
                                                break;
                                            case MTChartFreqType.Quarter:
                                                newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 63 * TimeSpan.TicksPerMinute));
                                                break;
                                            case MTChartFreqType.Year:
                                                newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 252 * TimeSpan.TicksPerMinute));
                                                break;
                                        }
                                    }
                                }

                                else if (ChartType == MTChartType.VbP || ChartType == MTChartType.VbP_Alt)
                                {
                                    newdata.ChartType = ChartType;
                                    // Ok so why did we ever need this block? This block converts candlesize from days to ticks for intraday CB charts, which end up considering each day as one candle not by default anyway
                                    // However there could be a minor side effect.... say if you set half day charts, then CandleSize would be 0.5 but changing to intraday would convert 0.5 to 0, and each candle would just be one minute for the intraday chart
                                    if (Intraday)
                                        newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value));
                                    else
                                    {
                                        // no conversion logic needed... it is based on days
                                        newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value));
                                    }
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                }

                                else if (ChartType == MTChartType.ProRenko || ChartType == MTChartType.ProRenko_Wicks)
                                {
                                    newdata.ChartType = ChartType;
                                    // Ok so why did we ever need this block? This block converts candlesize from days to ticks for intraday CB charts, which end up considering each day as one candle not by default anyway
                                    // However there could be a minor side effect.... say if you set half day charts, then CandleSize would be 0.5 but changing to intraday would convert 0.5 to 0, and each candle would just be one minute for the intraday chart
                                    if (Intraday)
                                        newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value));
                                    else
                                    {
                                        // no conversion logic needed... it is based on days
                                        newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value));
                                    }
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                }

                                else if (ChartType == MTChartType.SDPointOrFigure || ChartType == MTChartType.SDPointOrFigure_MktP)
                                {
                                    newdata.ChartType = ChartType;
                                    // *** dont change this logic without updating it for pointorfigure too..
                                    newdata.CandleSize = ChartDataObject.FromRangeSizeToLong(ChartFreq.Value);
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                }

                                else if (ChartType == MTChartType.PointOrFigure || ChartType == MTChartType.PointOrFigure_MktP ||
                                ChartType == MTChartType.Range_Candlestick || ChartType == MTChartType.Range_OHLC ||
                                ChartType == MTChartType.Kase_Candlestick || ChartType == MTChartType.Kase_OHLC)
                                {
                                    newdata.ChartType = ChartType;
                                    // *** dont change this logic without updating it for standard PF too..
                                    // must calc candlesize using this for proper navigation otherwise the candles are evaluated every 1e+006 ticks which is 2.7 hrs for a scaled PF!
                                    newdata.CandleSize = ChartDataObject.FromRangeSizeToLong(ChartFreq.Value);
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                    newdata.BoxSizePercent = ChartFreq.IsPercent; // do this after HistCandleSize
                                }

                                else if (ChartType == MTChartType.Kagi) // Kagi
                                {
                                    newdata.ChartType = ChartType;
                                    // Box size is scaled to a whole number. For example, a box of
                                    // 0.25 gives 250,000.
                                    newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 1000000));
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                    newdata.BoxSizePercent = ChartFreq.IsPercent; // do this after HistCandleSize
                                }

                                else if (ChartType == MTChartType.Renko) // Renko
                                {
                                    newdata.ChartType = ChartType;
                                    // Wicks must be set before CandleSize, and BoxSizePercent
                                    // after HistCandleSize, as the order in these lines requires.
                                    newdata.RenkoWithWicks = ChartRenkoShowWicks; // do this before Candlesize
                                    newdata.CandleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 1000000));
                                    newdata.HistCandleSize = ChartFreq.Copy();
                                    newdata.BoxSizePercent = ChartFreq.IsPercent; // do this after HistCandleSize
                                }


                                newdata.ShowExtendedHours = ShowExtendedHours;
                                Charts.ChartXMin = 0d;
                                // Time-based charts end two days past now, in milliseconds,
                                // because ticks divided by 10,000 gives milliseconds. Other charts
                                // use a fixed maximum of 999999.
                                Charts.ChartXMax = newdata.ChartIsTimeBased ? (DateTime.Now.AddDays(2).Ticks + 0.1) / 10000d : 999999d;
                                XClipPointMain = 0d;
                                XClipPointOther = 0d;
                                ChartData = newdata;
                                ChartData.PortDisplayType = this.PortDisplayType;
                                // A candle size of 0 is raised to 1, so a rounded-down size still
                                // yields a usable candle.
                                if (ChartData.CandleSize == 0)
                                    ChartData.CandleSize = 1;
                                PreCalcCandleSize = ChartData.CandleSize;
                                HistPreCalcCandleSize = ChartData.HistCandleSize.Value;
                                // The update handler is attached last, so the window only hears
                                // about updates once the data object is fully configured.
                                newdata.Updated += new ChartDataObject.UpdateEvent(ChartDataUpdated);
                            }
                        }


                        // Bid and ask lines are added once when wanted and removed when turned
                        // off. Portfolios never get them.
                        if (ShowBidAsk && ChartData != null && !((SymbolPersistentData)ChartData.Symbol).IsPortfolio && MainBid == null) // !chart is PF
                            AddBidAsk();
                        else if ((!ShowBidAsk || (ChartData != null && ((SymbolPersistentData)ChartData.Symbol).IsPortfolio)) && MainBid != null)
                        {
                            mainChart.Series.Remove(MainBid);
                            mainChart.Series.Remove(MainAsk);
                            MainBid = null;
                            MainAsk = null;
                        }

                    } // lock(ChartWindowLock)
                    PaintbarCreatedIndicators = new List<PRIRONOR.Charting.ChartIndicator>();
                    // The container is hidden while the indicators are rebuilt and resized, and is
                    // shown again below.
                    MainContainer.Visible = false;

                    // We'll create the required new indicators and rebuild the charts
                    do
                    {
                        NewIndicatorsCreatedFromPaintbar = false;
                        Charts.ReinitializeFromIndicators(CandlePatterns, chartIndicators);
                    }
                    while (!(!NewIndicatorsCreatedFromPaintbar));
                    // Monitor for tripped alerts
                    if ((chartIndicators != null) && Charts != null && Charts.Count > 0 && Charts[0] != null)
                    {
                        foreach (PRIRONOR.Charting.ChartIndicator chartindicator in chartIndicators)
                        {
                            // Indicators with parameter 100001 or 100006 set are skipped for alert
                            // monitoring and anchor reloading.
                            if (chartindicator.Indicator.ParamValues[100001].BooleanValue || chartindicator.Indicator.ParamValues[100006].BooleanValue)
                                continue;
                            if (chartindicator.Indicator is Ind_PriceAlerts)
                                Charts[0].HasAlertIndicators = true;
                            if (chartindicator.Indicator is Ind_VWAPHist)
                                chartindicator.ReloadAnchorDate(this.Symbol.Symbol); // we don't process this when loading the window, we need the anchors first (above)
                        }
                    }
                    // Stored height ratios are reused only when they match the current chart
                    // count; otherwise they are recomputed. They are cleared after use, so the
                    // next call recomputes them.
                    if ((ChartHeightPercent == null || ChartHeightPercent.Count != Charts.Count) && Charts != null)
                        ChartHeightPercent = Charts.GetHeightPercent();

                    Charts.SetSizeRatios(ChartHeightPercent);
                    ArrangeCharts();
                    MainContainer.Visible = true;
                    ChartHeightPercent = null;
                    CountdownLimit = "";
                    _inLoadAndSetupCharts = false;
                    // A reset starts a full recalc of the new data. Otherwise the existing data is
                    // redrawn directly.
                    if (resetChartData)
                    {
                        ChartData.FullRecalc(true);
                    }
                    else
                        ChartDataUpdated(true, false);

                    if (GetDrawItems(true))
                        UpdateAllExistingTrendlineAlerts();

                }
                catch (System.InvalidOperationException ex)
                {
                    Trace.WriteLine(string.Format("LoadAndSetupCharts - LASC-NONUI - initialThreadID={0}, CallStack=\r\n{1}", initialThreadID, MiscUtil.StackTrace));
                    MTErrorObj.Actions oCleanAction = MTErrorObj.Actions.Log;
                    // Unless update errors are ignored, the error is also recorded and flagged to
                    // crash, on top of being logged.
                    if (!IgnoreUpdateErrors)
                        oCleanAction |= (MTErrorObj.Actions.Log | MTErrorObj.Actions.Shutdown);
                    MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, oCleanAction, null, null, ex, "LASC-NONUI");
                    MTError.AddError(myError);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    MTErrorObj.Actions oCleanAction = MTErrorObj.Actions.Log;
                    if (!IgnoreUpdateErrors)
                        oCleanAction |= (MTErrorObj.Actions.Log | MTErrorObj.Actions.Shutdown);
                    MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, oCleanAction, null, null, ex, "LASC");
                    MTError.AddError(myError);
                    Trace.WriteLine("LoadAndSetupCharts issue: Stack Trace: \r\n" + MiscUtil.StackTrace);
                }
                catch (System.Exception ex)
                {
                    MTErrorObj.Actions oCleanAction = MTErrorObj.Actions.Log;
                    if (!IgnoreUpdateErrors)
                        oCleanAction |= (MTErrorObj.Actions.Log | MTErrorObj.Actions.Shutdown);
                    MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, oCleanAction, null, null, ex, "LASC");
                    MTError.AddError(myError);
                }
                finally
                {
                    if (!IsMinimized && !MTSettings.CurrentApp.IsMinimizedAll)
                        ResumePainting();
                    CreateIndicatorsForPaintbar = null;
                    _inLoadAndSetupCharts = false;
                }
                // This runs after the finally block, so it also runs after a caught error. The
                // alert check must come after setup because the optimized recalc starts during it.
                if (Charts != null)
                    Charts[0].CheckForAlertIndicators(); // Do this after LoadandSetupCharts because optimized chart recalc occurs this way
                if (Charts != null && (Charts[0].HasAlertIndicators || Charts[0].HasAlertLogIndicator))
                {
                    if (Charts[0].HasAlertIndicators)
                        DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID, true); // the chart recalc may be still running in a worker thread
                    // Each handler is removed before it is added, so repeated rebuilds leave
                    // exactly one subscription of each kind.
                    MTSettings.Alerts.AlertTriggered -= new AlertTriggeredEventHandler(Alerts_AlertTriggered);
                    MTSettings.Alerts.AlertTriggered += new AlertTriggeredEventHandler(Alerts_AlertTriggered);
                    MTSettings.Alerts.AlertLog.ItemsChanged -= new EventHandler(AlertLog_ItemsChanged);
                    MTSettings.Alerts.AlertLog.ItemsChanged += new EventHandler(AlertLog_ItemsChanged);
                    MTSettings.Alerts.Items.ValueChanged -= new ValueChangedEventHandler<string>(AlertItems_ValueChanged);
                    MTSettings.Alerts.Items.ValueChanged += new ValueChangedEventHandler<string>(AlertItems_ValueChanged);
                    MTSettings.Alerts.UnsubscribeAlertStopChanged(StrSymbol, new AlertStopChangedEventHandler(AlertItems_TrailChanged));
                    MTSettings.Alerts.SubscribeAlertStopChanged(StrSymbol, new AlertStopChangedEventHandler(AlertItems_TrailChanged));
                }
                else
                {
                    // Without alert indicators the window stops listening to alert events.
                    MTSettings.Alerts.AlertTriggered -= new AlertTriggeredEventHandler(Alerts_AlertTriggered);
                    MTSettings.Alerts.Items.ValueChanged -= new ValueChangedEventHandler<string>(AlertItems_ValueChanged);
                    MTSettings.Alerts.AlertLog.ItemsChanged -= new EventHandler(AlertLog_ItemsChanged);
                }

                // The chart is repainted only when the auto Fibonacci levels report a change.
                if (DoAutoFibs(false))
                {
                    InvalidateChart(); // AutoFibs may change since the Icons click the last highlighted CC,CR,WC, or WR to be reselected
                }

                DrawItemSelectedChanged(); // refresh the commandbar
                ChartCursor = GeneralChartCursor;
            }
        }

        /// <summary>
        /// The unused State parameter lets this method serve as a callback. Errors are logged only,
        /// never rethrown.
        /// </summary>
        public void InvalidateChart(object State = null)
        {
            // passes in previous State objects if being used as a function reference
            try
            {
                if (Charts != null)
                    Charts.RefreshAll(false);
            }
            catch (Exception ex)
            {
                MTErrorObj oError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(oError);
            }
        }

        /// <summary>
        /// Forces every chart to repaint fully and allows the secondary clip point to be set again.
        /// </summary>
        public void FullRedraw()
        {
            if (Charts != null)
                foreach (ChartInfo chartInfo in Charts)
                    chartInfo.RefreshChart(true);

            CanSetXClipPointOther = true;// this was somehow not keeping the secondary chart levels updated for historical charts
        }
    }
}
