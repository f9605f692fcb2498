/*
 * Recalculates axis ranges, the scroll bar and indicators for a chart window, then repaints it.
 * RecalcAndPaintAllCharts is the main repaint pass: it drops bursts of repeated calls, takes
 * ChartWindowLock when the call comes from a mouse or countdown action, sets the scroll range and
 * step, adjusts the axes, repositions auto-Fibonacci items and arms the chart timer. The indicator
 * methods hand the current ChartData to each indicator before recalculating it. Because paintbars
 * recolor candles, any other indicator change reruns every paintbar, and a paintbar needing new
 * setup falls back to LoadAndSetupCharts. The rest handles the in-place fixed-font text editor.
 */
using PRIRONOR.Charting;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart;
using Steema.TeeChart.Tools;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using Steema.TeeChart.Drawing;
using PRIRONOR.Shared;
using C1.Win.C1SuperTooltip;
using C1.Win.C1FlexGrid;
namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// State selects locking and follow-up work. An int is a retry count, a double is a
        /// countdown price whose cursor must be moved, and MouseEventArgs is a wheel event to
        /// replay. Any other State takes no lock.
        /// </summary>
        public void RecalcAndPaintAllCharts(object State)
        {
            try
            {
                #region Test to see if update is usable
                try // fail if chart is gone or if it isn't time yet for an update
                {
                    // Each call uses up one count. If the counter is still above zero afterwards,
                    // this call does nothing, so only the last of a burst paints. Returning here
                    // still runs the finally block at the end of this try.
                    ScrollBarCounter--;
                    if (ScrollBarCounter > 0) return;
                    if (this.IsClosed)
                        return;
                    int lockCountReached = State is int ? (int)State : 0;
                    // Countdown and mouse-wheel calls start at retry 1, so they take the lock and
                    // may be retried.
                    if (State is double) lockCountReached = 1; // chart price scale change from candle countdown timer
                    if (State is MouseEventArgs) lockCountReached = 1; // we changed the Y scale from mouse wheel
                    if (lockCountReached > 0)
                        if (!Monitor.TryEnter(ChartWindowLock, 50))
                        {
                            // Retry up to twice. For example, a count of 1 fails and posts 2, then
                            // 2 fails and posts 3, then 3 fails and gives up. The repost carries
                            // only the int, so the mouse replay and cursor move below are not done
                            // for a retried call.
                            if (lockCountReached < 3)
                            {
                                // Adds back the count that the reposted call's own decrement will
                                // use up, so the retry is not skipped at the top.
                                ScrollBarCounter++;
                                UIPost(RecalcAndPaintAllCharts, lockCountReached + 1);
                            }
                            return; // return if was locked anywhere near mouse actions or data load
                        }

                    try
                    {
                        // Both X bounds at zero means no range has been set yet. Nothing can be
                        // scaled, so the method leaves.
                        if (Charts == null || Charts.ChartXMin == 0d && Charts.ChartXMax == 0d)
                            return; // return null charts, new window loading, or other bad conditions

                        double LowestMinValue = 0d, HighestMaxValue = 0d;
                        Charts.GetWholeRange(ref LowestMinValue, ref HighestMaxValue, AxisParams);

                        MainScrollBar.TimeBased = ChartData.ChartIsTimeBased;
                        // In a time-based chart scrolled to the end, a right edge within one
                        // candle step (CandleSize / 10000, the same step used for SmallChange) of
                        // the data's last value is snapped to it. New candles then keep the view
                        // flush right.
                        if (ChartData.ChartIsTimeBased)
                            if (MainScrollBar.IsFlushRight)
                                if (Math.Abs(Charts.ChartXMax - HighestMaxValue) < ChartData.CandleSize / 10000 / 1d)
                                    Charts.ChartXMax = HighestMaxValue;
                        // The page size is the visible X width, and the value is the left edge.
                        MainScrollBar.SetRange(LowestMinValue, HighestMaxValue, Charts.ChartXMin,
                            Charts.ChartXMax - Charts.ChartXMin);
                        switch (ChartData.ChartType)
                        {
                            case MTChartType.Candle:
                            case MTChartType.OHLC:
                            case MTChartType.Bars:
                            case MTChartType.Line:
                            case MTChartType.Volume:
                                if (Intraday)
                                {
                                    if (MTSettings.CHART_ScrollOneCandle)
                                    {
                                        // Intraday X values are times, so one candle is CandleSize
                                        // / 10000 axis units.
                                        MainScrollBar.SmallChange = ChartData.CandleSize / 10000;
                                    }
                                    else
                                    {
                                        MainScrollBar.SmallChange = ChartData.CandleSize / 10000;
                                        // The step is at least 1/80 of the visible width. For
                                        // example, a 400-unit view gives a floor of 5, so a 1-unit
                                        // candle step becomes 5.
                                        if (MainScrollBar.SmallChange < (Charts.ChartXMax - Charts.ChartXMin)/80)
                                            MainScrollBar.SmallChange =(Charts.ChartXMax- Charts.ChartXMin) / 80;
                                    }
                                }
                                else
                                {
                                    if (MTSettings.CHART_ScrollOneCandle)
                                    {
                                        // Non-intraday X values advance by 1 per candle.
                                        MainScrollBar.SmallChange = 1;
                                    }
                                    else
                                        MainScrollBar.SmallChange = Math.Max((Charts.ChartXMax - Charts.ChartXMin) / 80, 1);
                                }
                                break;
                            case MTChartType.HeikenAshi:
                            case MTChartType.Tick:
                            case MTChartType.Range:
                            case MTChartType.Renko:
                            case MTChartType.Kagi:
                            case MTChartType.PointAndFigure:
                            case MTChartType.Volume_Candle:
                            case MTChartType.Volume_OHLC:
                            case MTChartType.Volume_Bars:
                            case MTChartType.Volume_Line:
                             
                                // These types are always indexed by candle number, so the step
                                // rules match the non-intraday case.
                                if (MTSettings.CHART_ScrollOneCandle)
                                {
                                    MainScrollBar.SmallChange = 1;
                                }
                                else
                                    MainScrollBar.SmallChange = Math.Max((Charts.ChartXMax - Charts.ChartXMin)/80, 1);
                                break;
                        }

                        // The counter is checked again because calls made while the range was
                        // being set may have raised it.
                        if (ScrollBarCounter > 0) return; // if mouse scrolling painted a lot, go away

                        lastRepaint = DateTime.UtcNow.Ticks;

                        // Saved so the error handler can tell whether the candle list shrank
                        // during the paint.
                        int InitCandleCount = ChartData?.ChartCandles?.Count??0;
                #endregion
                        #region Actual drawing
                        try
                        {
                            // When the capsule under the mouse reports a price below a tenth of
                            // the symbol's last price, the axis adjust is skipped for this pass.
                            if (CapUnderMouse != null &&
                                CapUnderMouse.Price < ((PRIRONOR.StoredData.SymbolPersistentData) ChartData.Symbol).Last*.1)
                            {
                                // this happens sometimes after a scroll
                            }
                            else
                                Charts.Adjust(AxisParams, CapUnderMouse == null ? 0 : CapPriceUnderMouse == 0 ? CapUnderMouse.Price : CapUnderMouse.Price2, PriceUnderMouseY);

                            SetOverFontNormal(false);
                            InvalidateChart();
                            // DoAutoFibs returns true only when the bottom axis has no minimum
                            // yet, so the chart is invalidated a second time.
                            if (DoAutoFibs(false)) InvalidateChart();
                            SetCaption();
                        }
                        catch (Exception ex)
                        {
                            var actions = MTErrorObj.Actions.ShowToUser;
                            // Errors are logged only if update errors are not being ignored and
                            // the candle count did not drop. A shrinking list, as after a reload,
                            // is only shown to the user.
                            if (!IgnoreUpdateErrors && InitCandleCount <= (ChartData?.ChartCandles?.Count ?? 0)) 
                                actions |= MTErrorObj.Actions.Log;
                            MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                MTErrorObj.Severities.High, actions, null, null, ex,
                                string.Format("SAS initCandleCount={0} newCandleCount={1}",
                                    InitCandleCount, ChartData?.ChartCandles?.Count ?? 0)));
                        }

                        #endregion

                    }
                    finally
                    {
                        // The lock is released only on the path that acquired it. With a zero
                        // count, TryEnter was never called.
                        if (lockCountReached > 0)
                        {
                            Monitor.Exit(ChartWindowLock);
                        }
                    }

                    if (State is MouseEventArgs)
                    {
                        // redo mouse stuff - can't be above Charts.Adjust or it will screw up the tooltip
                        MouseEventArgs e = (MouseEventArgs) State;
                        mainChart_MouseMove(mainChart, (MouseEventArgs) State);
                    }
                    else if (State is double)
                    {
                        // adjust the price position of the mouse candlecountdown
                        double AdjustedPrice = (double) State;
                        // Uses whichever vertical axis is visible, matching the axis the price
                        // scale is drawn on.
                        Axis ax = (Charts[0].TheChart.Axes.Left.Visible)
                            ? Charts[0].TheChart.Axes.Left
                            : Charts[0].TheChart.Axes.Right;
                        // Inverted charts plot negated prices, so the price is negated before it
                        // is converted to a pixel.
                        int yPos = ax.CalcPosValue(IsInverted ? -AdjustedPrice : AdjustedPrice);
                        System.Drawing.Point newcountdownpricepos = Cursor.Position;
                        newcountdownpricepos.Y = Charts[0].TheChart.PointToScreen(new System.Drawing.Point(0, yPos)).Y;
                        // CapsuleMouseYDiff keeps the cursor's original offset from the capsule,
                        // so after the rescale the cursor stays on the same price.
                        newcountdownpricepos.Y += CapsuleMouseYDiff;
                        Cursor.Position = newcountdownpricepos;
                    }
                }
                catch (Exception ex) // Monitor canot be locked at this point
                {
                    var actions = MTErrorObj.Actions.ShowToUser;
                    if (!IgnoreUpdateErrors) actions |= MTErrorObj.Actions.Log;
                    MTErrorObj MTErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                        MTErrorObj.Severities.High, actions, null, null, ex,
                        null);
                    MTError.AddError(MTErr);
                }
                finally
                {
                    // Runs after both full and skipped passes, including the early returns above,
                    // unless the window has closed.
                    if (!IsClosed)
                    {
                        ChartData?.FinishChartUpdate(false);
                        SaveXAxisSettings();
                        // The chart container stays hidden until the first pass has scaled
                        // everything.
                        if (!RanRecalcAtLeastOnce) // This should be the first time through, need to paint charts
                        {
                            RanRecalcAtLeastOnce = true;
                            MainContainer.Visible = true; // make the charts appear
                            InvalidateChart();
                        }
                        CheckIfNeedToUpdateLabelMargins();

                    }
                }

                // The 300-value timer runs only when candles exist, the chart is time-based, and
                // either the charts need time updates or the candle countdown is shown. Otherwise
                // it is turned off.
                if (ChartData?.ChartCandles != null &&
                    ChartData.ChartCandles.Count > 0 && (Charts.NeedsTimeUpdates || ShowCandleCountdown) &&
                    ChartData.ChartIsTimeBased)
                {
                    ChartTimer.Enabled = true;
                    ChartTimer.Interval = 300;
                    ChartTimer.Start();
                }
                else
                    ChartTimer.Enabled = false;

                // Sets the flag only. It is never cleared here.
                if (Charts?.NeedsVisualRangeIndicators??false)
                {
                    VisIndTimerRunning = true;
                }
            }
            catch (Exception ex)
            {
                 var actions = MTErrorObj.Actions.ShowToUser;
                if (!IgnoreUpdateErrors) actions |= MTErrorObj.Actions.Log;
                MTErrorObj MTErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High, actions, null, null, ex,
                    null);
                MTError.AddError(MTErr);
            }
        }
        /// <summary>
        /// Snaps auto-Fibonacci trace and fan items in the main chart to their anchors. Weekly
        /// items use the chart's min/max candle points. Daily items use the last offset, and
        /// session items use the last end-of-day offset. Returns true only when the bottom axis is
        /// not yet scaled; every other path returns false.
        /// </summary>
        private bool DoAutoFibs(bool ForceIt)
        {
            if (!(Charts != null && Charts.Count != 0) || Charts[0].ChartDrawItems == null) return false;
            if (ChartData == null) return false;
            if (ChartData.ChartCandles == null) return false;
            if (ChartData.ChartCandles.Count == 0) return false;

            for (var i = 0; i < Charts[0].ChartDrawItems.Count; i++)
            {
                ChartDrawItem item = Charts[0].ChartDrawItems[i];
                if (item == null) continue;
                if (item is ChartDrawItem_FibTrace || item is ChartDrawItem_FibFan)
                {
                    Axis VertAxis = (mainChart.Axes.Left.Visible)
                        ? mainChart.Axes.Left
                        : mainChart.Axes.Right;
                    var xaxis = mainChart.Axes.Bottom;
                    // Leaves on the first Fib item found while the bottom axis minimum is still
                    // zero, so no later item is placed against an unscaled axis.
                    if (xaxis.iMinimum == 0) return true; // dates not yet calculated for first indicator recalc
                    if ((item.Flags & DrawItemFlags.AutoFibWeekly) != 0)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            // Point 0 and point 1 come from MinMaxCandlePoints entries 0 and 1,
                            // converted to pixels on each pass with no change check.
                            item.PixelCoord[j].X = (float)xaxis.CalcPosValue(Charts[0].MinMaxCandlePoints[j].X);
                            item.PixelCoord[j].Y = (float)VertAxis.CalcPosValue(Charts[0].MinMaxCandlePoints[j].Y);
                        }
                        Charts[0].SetDrawingItem(item, true, false);
                    }
                    else if ((item.Flags & DrawItemFlags.AutoFibDaily) != 0 ||
                             (item.Flags & DrawItemFlags.AutoFibSession) != 0)
                    {
                        // With no offsets, the item is pushed back unchanged so it is still
                        // redrawn.
                        if (ChartData == null || ChartData.Offsets == null || ChartData.Offsets.Length == 0)
                        {
                            Charts[0].SetDrawingItem(item, true, false);
                            continue;
                        }
                        TimeOffset lastdaytimeoffset;
                        long lowxPoint;
                        long highxPoint;
                        if ((item.Flags & DrawItemFlags.AutoFibDaily) != 0 )
                            lastdaytimeoffset = ChartData.Offsets[ChartData.Offsets.Length - 1];
                        else
                        {
                            // A session Fib looks back from the second-to-last offset for the
                            // latest entry marked EndDay. If none is found, the walk stops at
                            // index 0 and that entry is used.
                            var idx = ChartData.Offsets.Length - 2;
                            while (idx > 0 && !ChartData.Offsets[idx].EndDay) idx--;
                            // Reached only when there are fewer than two offsets (idx starts at
                            // -1). The whole method then returns false and leaves the remaining
                            // items.
                            if (idx < 0) return false;
                            lastdaytimeoffset = ChartData.Offsets[idx];
                        }
                        
                        lowxPoint = lastdaytimeoffset.DayLowX;
                        highxPoint = lastdaytimeoffset.DayHighX;
                        // Pixels are recomputed only when forced or when the day's high or low
                        // candle time has moved. Otherwise the stored coordinates are reused.
                        if (ForceIt || item.FibLowX != lowxPoint ||
                            item.FibHighX != highxPoint)
                        {
                            item.FibLowX = lowxPoint;
                            item.FibHighX = highxPoint;
                            if (ChartData.ChartIsTimeBased)
                            {
                                // Point 0 is the day high and point 1 the day low. Each X is found
                                // by mapping the original time to a candle index, then using that
                                // candle's timestamp on a time axis.
                                item.PixelCoord[0].X =
                                    (float)xaxis.CalcPosValue(ChartData.ChartCandles[
                                            ChartData.GetCandleFromOrigTime(highxPoint)]
                                        .Timestamp);
                                item.PixelCoord[0].Y = (float)VertAxis.CalcPosValue(lastdaytimeoffset.DayHigh);
                                item.PixelCoord[1].X =
                                    (float)xaxis.CalcPosValue(ChartData.ChartCandles[
                                            ChartData.GetCandleFromOrigTime(lowxPoint)]
                                        .Timestamp);
                                item.PixelCoord[1].Y = (float)VertAxis.CalcPosValue(lastdaytimeoffset.DayLow);
                                // A zero X pixel means the axis was not ready. Clearing FibLowX
                                // makes the change check at the top fire again on the next call.
                                if (item.PixelCoord[0].X == 0)
                                { // at this point, the scale has not been recalculated - did not have any new bars/ticks
                                    item.FibLowX = 0;
                                }
                            }
                            else
                            {
                                // Bar-count axes are indexed by candle number, so the candle's
                                // candlenum is placed instead of its timestamp.
                                item.PixelCoord[0].X =
                                    (float)xaxis.CalcPosValue(ChartData.ChartCandles[
                                            ChartData.GetCandleFromOrigTime(highxPoint)]
                                        .candlenum);
                                item.PixelCoord[0].Y = (float)VertAxis.CalcPosValue(lastdaytimeoffset.DayHigh);
                                item.PixelCoord[1].X =
                                    (float)xaxis.CalcPosValue(ChartData.ChartCandles[
                                            ChartData.GetCandleFromOrigTime(lowxPoint)]
                                        .candlenum);
                                item.PixelCoord[1].Y = (float)VertAxis.CalcPosValue(lastdaytimeoffset.DayLow);
                                if (item.PixelCoord[0].X == 0)
                                { // at this point, the scale has not been recalculated - did not have any new bars/ticks
                                    item.FibLowX = 0;
                                }

                            }
                        }
                        Charts[0].SetDrawingItem(item, true, false);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Widens the Y-axis label margin when the labels have grown. For example, Old 40 and New
        /// 55 trigger it, while Old -50 and New 50 do not, because the absolute values match.
        /// </summary>
        public void CheckIfNeedToUpdateLabelMargins()
        {
            if (!IsClosed && Charts != null &&(Charts.OldYAxisLabelWidth < Charts.NewYAxisLabelWidth &&
                Math.Abs(Charts.OldYAxisLabelWidth) != Charts.NewYAxisLabelWidth))
            {
                // The test is repeated inside the posted action because the widths may change
                // before it runs. ShouldRedraw also forces a redraw there.
                UIPost(((a) =>
                {
                    if (!IsClosed && Charts != null && ((Charts.OldYAxisLabelWidth < Charts.NewYAxisLabelWidth &&
                                                        Math.Abs(Charts.OldYAxisLabelWidth) != Charts.NewYAxisLabelWidth) ||
                                                        ShouldRedraw))
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
                            "chartWindow AXIS CHANGED for WinID={0} Symbol={1} : ShouldRedraw={2}, OldYAxisLabelWidth={3} NewYAxisLabelWidth={4} ",
                            this.WinID, StrSymbol, ShouldRedraw, Charts.OldYAxisLabelWidth,
                            Charts.NewYAxisLabelWidth), "~INF~");

                        // If the lock is busy, the margin update is dropped. Unlike the main
                        // repaint, it is not retried.
                        if (!Monitor.TryEnter(ChartWindowLock, 50))
                        {
                            return; // return if was locked anywhere near mouse actions or data load
                        }
                        try
                        {
                            // redraw all the gridlines
                            GridLines.Clear();
                            // Gridline, day-line and session-line caches are cleared so they are
                            // rebuilt against the new margin.
                            DayLines.Clear();
                            SessionLines.Clear();
                            Charts.IncreaseYAxisMargin();
                            InvalidateChart();
                        }
                        finally
                        {
                            Monitor.Exit(ChartWindowLock);
                        }
                    }
                }));
            }

        }
        
        /// <summary>
        /// Two passes over every chart. The first re-runs setup for every paintbar (pattern
        /// indicators excluded) and returns false as soon as NeedNewIndicators is set, telling the
        /// caller to reload the charts. Only when all are set up does the second pass recalculate
        /// them. Returns true when the second pass has run.
        /// </summary>
        public bool RecalcAndShowAllPaintbars(bool DoRefresh)
        {
          
            foreach (ChartInfo chart in Charts)
            {

                string ChartStoredID = StoredID;
                foreach (ChartIndicator chartind in chart.Indicators)
                {
                    if (chartind.Indicator is Ind_Paintbar && chartind.Indicator is Ind_Patterns == false)
                    {
                        // loop through indicators and comparesymbols until one is found to be unloaded
                        string tempres = SetUpPaintbar(chartind, null, true);
                        if (NeedNewIndicators)
                        {
                            return false;
                        }

                    }
                }
            }
            foreach (ChartInfo chart in Charts)
            {
                bool refreshChart = false;
                string ChartStoredID = StoredID;
                foreach (ChartIndicator chartind in chart.Indicators)
                {
                    if (chartind.Indicator is Ind_Paintbar && chartind.Indicator is Ind_Patterns == false)
                    {
                        // Marks that this chart has a paintbar, so only such charts are refreshed.
                        refreshChart = true; // found a paintbar

                        try
                        {
                            // X step per candle: CandleSize / 10000 on time-based charts, 1 on
                            // others.
                            chartind.Recalculate(ChartStoredID, InstanceID, ChartData.ChartCandles,
                                (ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000 : 1), chartind.SeriesList,
                                true);

                        }
                        catch (VirtualTicksException vtex)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error,
                                MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, vtex,
                                "ChartWindow.Code Indicator Error: Symbol=" + StrSymbol + ", Indicator.ID=" +
                                ((chartind.Indicator as Ind_Paintbar).ID));
                        }
                        catch (ScriptException)
                        {
                        }
                    }
                }
                // Refresh happens once per chart after all of its paintbars are done.
                if (DoRefresh && refreshChart)
                    chart.TheChart.Refresh();
            }

            return true;
        }
        #region recalc/show
        // recalc is fairly resource intensive, so this function is called once per unique DataSource and date range only
        public void RecalcAndShowIndicator(ChartIndicator chartind)
        {
            // Price alerts update the displayed alert list before the lock is taken.
            if (chartind.Indicator is Ind_PriceAlerts) DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID);
            lock (ChartWindowLock)
            {
                if (chartind.Indicator is Ind_Paintbar && chartind.Indicator is Ind_Patterns == false)
                {
                    // Clears candle colors left by earlier paintbars before this one recolors
                    // them.
                    for (var i = 0; i < MainCandle.Colors.Count; i++)
                    {
                        MainCandle.Colors[i] = Color.Empty;
                    }

                    // When the paintbar needs all indicators redone, the window reloads all charts
                    // and skips the single recalculation.
                    if (NeedToRedoAllIndicators(chartind))
                    {
                        LoadAndSetupCharts(false);
                        return;
                    }
                }
                // Each indicator receives the chart data's current timeframe, offsets, history,
                // sizes, symbol, volume, patterns and trade beads before Recalculate reads them.
                chartind.Indicator.PassedSymbolTimeFrameID = ChartData.TimeframeIDDisplay;
                chartind.Indicator.PassedOffsets = ChartData.Offsets;
                chartind.Indicator.PassedHistQuotes = new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, IsInverted);
                chartind.Indicator.PassedHistEvents = ChartData.HistEvents;
                chartind.Indicator.PassedHistChartFreq = ChartData.HistCandleSize;
                chartind.Indicator.PassedIntraChartFreq = ChartData.CandleSize;
                chartind.Indicator.PassedSym = ChartData.Symbol;
                chartind.Indicator.PassedVolume = ChartData.LastCumulativeVolume;
		        chartind.Indicator.PassedCandlePatterns = CandlePatterns;
                chartind.Indicator.PassedTradeBeads = GetTradeBeadValues();

                try
                {
                    chartind.Recalculate(StoredID, InstanceID, ChartData.ChartCandles,
                        (ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000 : 1), chartind.SeriesList, true);
                    // Marks the pattern set as fully computed after a successful pattern
                    // recalculation.
                    if (chartind.Indicator is Ind_Patterns) Charts[0].PatternsFullRecalced = true;
                }
                catch (VirtualTicksException vtex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error,
                        MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, vtex,
                        "ChartWindow.Code Indicator Error: Symbol=" + StrSymbol + ", Indicator.ID=" +
                        (chartind.Indicator.ID));
                }
                catch (ScriptException)
                {
                }
                // Axes are readjusted around the same pivot price as the main repaint, since the
                // new values may widen the range.
                Charts.Adjust(AxisParams, CapUnderMouse == null ? 0 : CapPriceUnderMouse == 0 ? CapUnderMouse.Price : CapUnderMouse.Price2, PriceUnderMouseY);
                chartind.Chart.Refresh();
                if (chartind.Indicator is Ind_Paintbar)
                {
                    mainChart.Refresh();
                }
                // Any other indicator can change what paintbars see, so all paintbars run again. A
                // false result means one needs setup, and the charts are reloaded, still inside
                // the lock.
                if (chartind.Indicator is Ind_Paintbar == false)
                {
                    // redo all the paintbars because they might have changed colors
                    if (!RecalcAndShowAllPaintbars(true))
                    {
                        LoadAndSetupCharts(false);
                    }
                }
            }
        }
        /// <summary>
        /// While a run is scheduled or running, further calls return at once. The guard is cleared
        /// only when the delayed action runs.
        /// </summary>
        public void RecalcAndShowCompareSymbols()
        {
            if (InRecalcAndShowCompare) return;
            InRecalcAndShowCompare = true;
            // Records which ChartData this request was made for. If the data is replaced before
            // the action runs, the action does nothing.
            _recalcLastChartDataInstance = ChartData.InstanceID;
            DelayedActionRecalcAndShowCompareSymbols.ActionDelayedRestart(() =>
            {
                try
                {
                if (IsClosed || IsDisposed)
                    return;

                if (ChartData == null || _recalcLastChartDataInstance != ChartData.InstanceID)
                    return;

                List<ChartIndicator> comparesymbols = new List<ChartIndicator>();
                foreach (ChartIndicator chartind in Charts[0].Indicators)
                {
                    // Every compare symbol on the main chart is gathered and recalculated
                    // together, with one axis adjust.
                    if (chartind.Indicator is Ind_CompareSymbol) // if ANY compare symbols need to be recalculated, recalc ALL present
                        comparesymbols.Add(chartind);
                }
                if (comparesymbols.Count > 0)
                {
                    RecalcAndShowIndicators(comparesymbols, true);
                    // Compare symbols can affect paintbars, so they rerun. A false result means a
                    // paintbar needs setup, and the charts are reloaded.
                    if (!RecalcAndShowAllPaintbars(true))
                        LoadAndSetupCharts(false);
                }
                }
                finally
                {
                    InRecalcAndShowCompare = false;
                }
            }, false);
        }

        /// <summary>
        /// Created on first use. CompareExchange stores only one instance, and only the thread
        /// whose instance was stored sets up its sync context and error handler.
        /// </summary>
        public MTDelayedAction DelayedActionRecalcAndShowCompareSymbols
        {
            get
            {
                if (_delayedActionRecalcAndShowCompareSymbols == null)
                {
                    if (Interlocked.CompareExchange(ref _delayedActionRecalcAndShowCompareSymbols,
                        new MTDelayedAction(100, $"ChartWindow.Code-RecalcAndShowCompareSymbols WinID={WinID}"),
                        null) == null)
                    {
                        _delayedActionRecalcAndShowCompareSymbols.GetSyncContext = GetSyncContext;
                        _delayedActionRecalcAndShowCompareSymbols.ErrorHandler = (ex, currentAction) =>
                        {
                            // Counts errors over the window's lifetime. Errors after closing are
                            // silent.
                            _delayedAction_ErrorCount++;
                            if (IsClosed || IsDisposed) return MTErrorObj.Actions.None;
                            if (ex is InvalidOperationException)
                            {
                                // An InvalidOperationException is logged only outside layout
                                // reload and startup, and only after more than three errors.
                                // Otherwise it is just shown.
                                if (!MTSettings.CurrentApp.InLayoutReload && !MTSettings.CurrentApp.InStartup &&
                                    _delayedAction_ErrorCount > 3)
                                    currentAction |= MTErrorObj.Actions.Log;
                                else currentAction = MTErrorObj.Actions.ShowToUser;
                            }

                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                                currentAction, null, null, ex,
                                $"ChartWindow.Code-RecalcAndShowCompareSymbols WinID={WinID}, this.Symbol={Symbol}, this.SafeText={SafeText}");
                            // The handler reports the error itself, so it returns None.
                            return MTErrorObj.Actions.None;
                        };
                    }
                }
                return _delayedActionRecalcAndShowCompareSymbols;
            }
        }

        /// <summary>
        /// Recalculates the given indicators under the lock with the same inputs as
        /// RecalcAndShowIndicator, then adjusts the axes once for the whole batch.
        /// </summary>
        public void RecalcAndShowIndicators(List<ChartIndicator> chartinds, bool DoRefresh)
        {
            lock (ChartWindowLock)
            {
                // recalc is fairly resource intensive, so this function is called once per unique DataSource and date range only
                string ChartStoredID = StoredID;
                foreach (ChartIndicator chartind in chartinds)
                {
                    try
                    {
                        chartind.Indicator.PassedSymbolTimeFrameID = ChartData.TimeframeIDDisplay;
                        chartind.Indicator.PassedOffsets = ChartData.Offsets;
                        chartind.Indicator.PassedHistQuotes =
                            new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, IsInverted);
                        chartind.Indicator.PassedHistEvents = ChartData.HistEvents;
                        chartind.Indicator.PassedHistChartFreq = ChartData.HistCandleSize;
                        chartind.Indicator.PassedIntraChartFreq = ChartData.CandleSize;
                        chartind.Indicator.PassedSym = ChartData.Symbol;
                        chartind.Indicator.PassedVolume = ChartData.LastCumulativeVolume;
			            chartind.Indicator.PassedCandlePatterns = CandlePatterns;
                        chartind.Indicator.PassedTradeBeads = GetTradeBeadValues();
                        chartind.Recalculate(ChartStoredID, InstanceID, ChartData.ChartCandles,
                            (ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000 : 1), chartind.SeriesList, true);
                        if (chartind.Indicator is Ind_Patterns)  Charts[0].PatternsFullRecalced = true;
                    }
                    catch (VirtualTicksException vtex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, vtex,
                            "ChartWindow.Code Indicator Error: Symbol=" + StrSymbol + ", Indicator.ID=" +
                            (chartind.Indicator.ID));
                    }
                    catch (ScriptException)
                    {
                    }
                }

                Charts.Adjust(AxisParams, CapUnderMouse == null ? 0 : CapPriceUnderMouse == 0 ? CapUnderMouse.Price : CapUnderMouse.Price2, PriceUnderMouseY);
                // Only the first indicator's chart is refreshed, so a refresh expects a non-empty
                // list whose items share that chart.
                if (DoRefresh) chartinds[0].Chart.Refresh();
            }
        }


        #region Moving average and other misc functions

        public bool ChartPeriodShouldBeOnTheRight(PRIRONOR.Shared.ChartPeriod period)
        {
            // True only for intraday charts whose period counts in days or is a month period.
            return Intraday && (period.DaysValue != 0 || period.PeriodType == PRIRONOR.Shared.ChartPeriod.PeriodCategory.Month);
        }


        protected virtual void DoPeriod(bool FullRecalc, bool FromDataObject)
        {
            // Windows must override this. Calling the base version throws.
            throw new NotImplementedException("calling DoPeriod in base class - should not happen");
        }

        public void ResetFirstToClipOnMain()
        {
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // destroy old tooltips

            if (TTip != null)
            {
                // Any open tooltip is hidden and disposed before the base resize handling, and the
                // chart tooltip is hidden too.
                TTip.Hide(this);
                TTip.Dispose();
                TTip = null;
            }
            ChartTooltipHide();

            base.OnSizeChanged(e);
        }


        /// <summary>
        /// Measures the fixed-font text box. Width is the widest line plus the width of "AA" as
        /// padding. Height is the "AA" height per line, plus one per line, plus 6. For example, 3
        /// lines with a height of 14 give 42 + 3 + 6 = 51. With trimming, the text item then finds
        /// its size for the font within those bounds.
        /// </summary>
        private Size FixedFontMeasureText(bool TrimIt)
        {
            string toTrim = FixedFontText;
            if (TrimIt) toTrim = toTrim.Trim(new char[] {' ', '\t', '\r', '\n'});
            // The trimmed text keeps its line breaks for the final fit. The copy used for counting
            // drops '\n' and splits on '\r'.
            string ret = toTrim;
            toTrim = toTrim.Replace("\n", "");
            var lines = toTrim.Split('\r');
            int maxwidth=0;
            foreach (var line in lines) maxwidth = Convert.ToInt32(Math.Max(maxwidth, line.Measure2(FixedFont).Width));
            var asingle =  "AA".Measure2(FixedFont);
            // Empty text gets the width TRADEBEADS_MAX, so a new editor opens wide enough to type
            // into.
            if (String.IsNullOrEmpty(FixedFontText)) maxwidth = TRADEBEADS_MAX;
            maxwidth += Convert.ToInt32(asingle.Width);
            var maxheight = Convert.ToInt32(asingle.Height*lines.Length) +lines.Length+6;
            if (TrimIt)
            {
                ChartDrawItem_Text cdit = new ChartDrawItem_Text();
                
                Size bb = cdit.FindWidthHeightForFontSize(Paintbox.SharedGraphics, ret, FixedFont.FontFamily, FixedFont.Size,
                    maxwidth, maxheight);
                return bb;
            }

            else return new Size(maxwidth, maxheight);
        }

        private void txtFixed_TextChanged(object sender, EventArgs e)
        {
            FixedFontText = txtFixed.Text;
            // Measures untrimmed text, so trailing blank lines keep their space while the user is
            // typing.
            var size = FixedFontMeasureText(false);
            FixedFontRect = new Rectangle(FixedFontTextPos.X, FixedFontTextPos.Y, size.Width, size.Height);
            txtFixed.SetBounds(FixedFontTextPos.X, FixedFontTextPos.Y, size.Width, size.Height);
            txtFixed.BringToFront();
        }

        private void StartFixedFontText(ChartDrawItem FromItem = null)
        {
            // Does nothing within one second (10,000,000 ticks) of TypedSymbolShown, so a
            // keystroke that just opened the symbol entry does not also start a note.
            if (!(Math.Abs(DateTime.Now.Ticks - TypedSymbolShown) > 10000000)) return;
            FixedFontItemAlreadyExists = FromItem;
            if (FromItem != null && FromItem.DrawType == PRIRONOR.Shared.DrawType.Text)
            {
                // An existing text item reopens in Arial at its last used size. A size of 0 falls
                // back to the default fixed font size.
                float fontsize = ((ChartDrawItem_Text) FromItem).LastUsedFontSize;
                if (fontsize == 0) fontsize = MTSettings.CHART_FixedTextFont.Size;
                FixedFont = new Font("Arial", fontsize);
            }
            else
                FixedFont = MTSettings.CHART_FixedTextFont;
            if (FromItem == null)
            {
                FixedFontTextPos = mainChart.PointToClient(LastMousePos);
                // A new note starts at the mouse, raised by half a letter height so the text sits
                // centered on the cursor.
                FixedFontTextPos.Y -= Convert.ToInt32(("A".Measure2(FixedFont).Height/2));
            }
            else
            {
                FixedFontTextPos = Point.Round(FromItem.PixelCoord[0]);
            }

            // The editor opens only when the start point lies inside the main chart.
            if (new Rectangle(0, 0, mainChart.Width, mainChart.Height).Contains(FixedFontTextPos))
            {
                FixedFontText = FromItem == null ? "" : FromItem.Text;
                txtFixed.Parent = Charts[0].Overlay;
                txtFixed.Location = Charts[0].Overlay.PointToClient(mainChart.PointToClient(FixedFontTextPos));
                txtFixed.Font = FixedFont;
                txtFixed.BackColor = ChartColors.Back;
                txtFixed.ForeColor = ChartColors.Annotations;
                txtFixed.BorderStyle = BorderStyle.FixedSingle;
                txtFixed.Visible = true;
                txtFixed.BringToFront();
                txtFixed.Text = FixedFontText;
                txtFixed.Focus();
                // Sizes the box for the starting text right away, because setting Text may not
                // raise the event when the text is unchanged.
                txtFixed_TextChanged(txtFixed, EventArgs.Empty);
            }
        }

        private void TxtFixed_LostFocus(object sender, EventArgs e)
        {
            // Leaving the editor commits the typed text as an annotation.
            CreateFixedFontAnnotation();
        }

        private void CancelFixedTextEditing()
        {
            // Does nothing when no edit is open. Otherwise it clears the text, hides the box and
            // repaints the overlay and every chart.
            if (!txtFixed.Visible) return;
            FixedFontText = null;
            txtFixed.Visible = false;
            Charts[0].RefreshOverlay(false);
            Charts.RefreshAll(true);
        }

        #endregion Moving average and other misc functions
        #endregion recalc/show
    }
}
