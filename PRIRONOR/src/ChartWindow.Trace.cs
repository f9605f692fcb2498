/*
 * Draws the trace crosshair on a chart pane and maps screen positions and timestamps to candle
 * indices. Overlay_PaintTrace reads the shared trace state (TraceIndex, TracePointIndex,
 * TraceX/TraceY, TraceShowForcedValue and the drawing item being dragged) and picks a marker point
 * according to the chart type. It then draws dashed vertical and horizontal lines and a price
 * label box, and during freestyle drawing it adds a second box with the price delta and percent
 * change. GetCandleFromX turns a pixel X into a candle index under ChartWindowLock, and
 * GetCandleFromDT and the visible-tick properties build on it. SetChartTraceAndMakeVisible moves
 * the trace to an outside timestamp and, when TraceLinkAutoScroll is set, recenters the visible X
 * range on it. The two menu properties create their context menus lazily and fill them again each
 * time they open.
 */
namespace PRIRONOR;

using System;
using System.Drawing;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

public partial class ChartWindow 
{
    #region Drawing Overlays 

    /// <summary>
    /// Paints the trace overlay for pane Which; Charts[0] is the main pane. DrawFreeStyle means a
    /// drawing point is being dragged, so the label follows that point instead of the traced
    /// candle. When OnlyPrice is false only the lines are drawn, and when it is true only the label
    /// boxes are drawn, so callers need both passes to draw the full overlay.
    /// </summary>
    private void Overlay_PaintTrace(Graphics g, int Which, bool DrawFreeStyle, bool OnlyPrice)
    {
        // A non-horizontal line being dragged hides the whole trace overlay.
        if (DraggingNonHorizontalLine) return;
        if (!(IsDraggingBead == -1)) return; // Not sure why this needed as well

        Rectangle adjustedChartRect = Charts[0].TheChart.Chart.AdjustedChartRect;

        // These can be true even when the cursor is over the series
        if (DraggingHorizontalLine)
            DrawFreeStyle = false;

        // With a freestyle drawing and no active trace, these early index checks are skipped, but
        // the per-chart-type branches below still bound-check their index before using it.
        if (!Tracing && DrawFreeStyle)
        {
        }
        else if (!TraceFreestyle)
        {
            if (!IsLineChart)
            {
                // Candle-based charts trace by TraceIndex into ChartCandles, while tick line
                // charts trace by TracePointIndex into ChartTicks; an out-of-range index paints
                // nothing.
                if (!(TraceIndex >= 0 && ChartData.ChartCandles is not null && TraceIndex < ChartData.ChartCandles.Count))
                    return;
            }
            else
            {
                if (!(TracePointIndex >= 0 && ChartData.ChartTicks is not null && TracePointIndex < ChartData.ChartTicks.Count))
                    return;
            }
        }

        Point P = new();
        double YValue = 0;
        int YInCoord = 0;
        bool UseForcedTrace = false;

        // A nonzero TraceShowForcedValue replaces the traced price during freestyle, so zero is
        // the value that means no forced price.
        if ((DrawFreeStyle || TraceFreestyle) && TraceShowForcedValue != 0)
        {
            YValue = TraceShowForcedValue;
            YInCoord = Charts.MainSeries.CalcYPosValue(YValue);
            UseForcedTrace = true;
        }

        // Calculate the pixel coordinates of the point we need to mark
        if (!TraceShowForced && (DrawFreeStyle || TraceFreestyle) && (Intraday && ChartData.ChartIsTimeBased))
            P = new Point(TraceX, TraceY);
        else if (Charts.MainSeries is Candle)
        {
            // Each branch below checks its index against the series count again, because the
            // series can hold a different number of points than the candle list.
            if (!(TraceIndex >= 0 && TraceIndex < Charts.MainSeries.Count))
                return;
            if (!TraceFreestyle)
            {
                YValue = ChartData.ChartCandles[TraceIndex].Close;
                YInCoord = Charts.MainSeries.CalcYPosValue(YValue);
            }
            // Y priority: the forced pixel when a forced value is set, then the raw mouse TraceY
            // in freestyle, and otherwise the pixel of the candle close.
            P = new Point(Charts.MainSeries.CalcXPos(TraceIndex), UseForcedTrace ? YInCoord : (TraceFreestyle ? TraceY : Charts.MainSeries.CalcYPosValue(YValue)));
        }
        else if (this.ChartType == MTChartType.Column && Historical)
        {
            if (!(TraceIndex >= 0 && TraceIndex < Charts.MainSeries.Count))
                return;
            if (!TraceFreestyle)
            {
                // Historical column charts read the plotted Y value, not a candle field, and index
                // by TraceIndex.
                YValue = Charts.MainSeries.YValues[TraceIndex];
                YInCoord = Charts.MainSeries.CalcYPosValue(YValue);
            }
            P = new Point(Charts.MainSeries.CalcXPos(TraceIndex), UseForcedTrace ? YInCoord : (TraceFreestyle ? TraceY : Charts.MainSeries.CalcYPosValue(YValue)));
        }
        else if (!(this.ChartType == MTChartType.TickLine || this.ChartType == MTChartType.Column))
        {
            // Need this to handle invisible charts
            if (!(TraceIndex >= 0 && TraceIndex < Charts.MainSeries.Count))
                return;
            if (!TraceFreestyle)
            {
                // Every chart type other than tick line and column lands here and uses the series
                // Y value at TraceIndex.
                YValue = Charts.MainSeries.YValues[TraceIndex];
                YInCoord = Charts.MainSeries.CalcYPosValue(YValue);
            }
            P = new Point(Charts.MainSeries.CalcXPos(TraceIndex), UseForcedTrace ? YInCoord : (TraceFreestyle ? TraceY : Charts.MainSeries.CalcYPosValue(YValue)));
        }
        else if (this.ChartType == MTChartType.TickLine)
        {
            if (!(TracePointIndex >= 0 && TracePointIndex < ChartData.ChartTicks.Count))
                return;
            if (!TraceFreestyle)
            {
                YValue = ChartData.ChartTicks[TracePointIndex].Price;
                // Tick line charts take the pixel from the series point index (CalcYPos) rather
                // than converting the price back to a pixel.
                YInCoord = Charts.MainSeries.CalcYPos(TracePointIndex);
            }
            P = new Point(Charts.MainSeries.CalcXPos(TracePointIndex), UseForcedTrace ? YInCoord : (TraceFreestyle ? TraceY : Charts.MainSeries.CalcYPos(TracePointIndex)));
        }
        else if (this.ChartType == MTChartType.Column)
        {
            // Only non-historical column charts reach here, because historical ones were caught
            // earlier, and they index by TracePointIndex.
            if (!(TracePointIndex >= 0 && TracePointIndex < Charts.MainSeries.Count))
                return;
            if (!TraceFreestyle)
            {
                YValue = Charts.MainSeries.YValues[TracePointIndex];
                YInCoord = Charts.MainSeries.CalcYPosValue(YValue);
            }
            P = new Point(Charts.MainSeries.CalcXPos(TracePointIndex), UseForcedTrace ? YInCoord : (TraceFreestyle ? TraceY : Charts.MainSeries.CalcYPos(TracePointIndex)));
        }

        // The Y clamp of the label further down uses the plot rectangle of the pane being painted,
        // not that of pane 0.
        adjustedChartRect = Charts[Which].TheChart.Chart.AdjustedChartRect;

        // Get the pen we'll use for the coming drawing operations
        var P1 = PRIRONOR.Util.Paintbox.Pen(ChartColors.Text, 1, System.Drawing.Drawing2D.DashStyle.Dash);
        
        // Bit of an odd place for this
        OverlayVertLineX = P.X;

        // Finally, start doing some drawing
        try
        {
            // The vertical line is drawn at the traced point, or at the X of the dragged drawing
            // point while drawing freestyle.
            if (!DrawFreeStyle || DraggingHorizontalLine)
            {
                if (!OnlyPrice)
                    g.DrawLine(P1, P.X, 0, P.X, Charts[Which].TheChart.Height);
            }
            else
            {
                // PixelCoord holds the drawing item's points in pixels, and DrawingItemPoint
                // selects the one being dragged.
                int DrawingCoord = Convert.ToInt32(DrawingItem.PixelCoord[DrawingItemPoint].X);
                OverlayVertLineX = DrawingCoord;

                if (!OnlyPrice)
                    g.DrawLine(P1, DrawingCoord, 0, DrawingCoord, Charts[Which].TheChart.Height);
            }

            // The horizontal line appears only on pane 0 for a normal trace, or on the pane that
            // owns a freestyle trace, and never while drawing freestyle.
            if ((Which == 0 && !TraceFreestyle) || (TraceFreestyle && TraceChartIndex == Which))
            {
                if (!DrawFreeStyle)
                    if (!OnlyPrice)
                    {
                        g.DrawLine(P1, 0, P.Y, Charts[Which].TheChart.Width, P.Y);
                    }
            }
        }
        // This was added to handle a report with an exception (there is absolutely no logical reason ever for this to blow up)
        catch (Exception x)
        {
            // Logs the marker point and pane size with the exception, then rethrows it with
            // ExceptionDispatchInfo so the original stack trace is kept.
            var tmp = Charts[Which].TheChart;
            MTErrorObj.Actions fx = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
            MTErrorObj e0 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, fx, $"P={P}, OverlayVertLineX={OverlayVertLineX} theChart.Width={tmp.Width}  theChart.Height={tmp.Height}", null, x);
            MTError.AddError(e0);
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(x).Throw();
        }

        // The price label goes on the pane that started the trace, or on pane 0 when a forced
        // trace is shown.
        if (TraceChartIndex == Which || (Which == 0 && TraceShowForced))
        {
            Axis yaxis = null;

            // this occurs when chart 1 initiates trace on chart 2 and chart 2 is disposed?
            if (Charts[TraceChartIndex] == null || Charts[TraceChartIndex].TheChart == null) return;
            // Prices are read from the left axis when it is visible and from the right axis
            // otherwise.
            yaxis = Charts[TraceChartIndex].TheChart.Axes.Left.Visible ? Charts[TraceChartIndex].TheChart.Axes.Left : Charts[TraceChartIndex].TheChart.Axes.Right;

            // This is used to make sure we're the same height that the heading bar is
            SizeF szf = "0".Measure(OverFontNormal);
            // One label row is as tall as the measured text "0", and freestyle boxes stack up to
            // three rows.
            int overlayHeight = Convert.ToInt32(szf.Height);

            // Pass 0 runs only while drawing freestyle and labels the opposite drawing point. Pass
            // 1 always runs and labels the current price, adding the delta rows in freestyle.
            for (int DoublePrice = 0; DoublePrice <= 1; DoublePrice++)
            {
                if (DoublePrice == 0 && !DrawFreeStyle)
                    continue;

                // First calc values are used for drawing the y value
                // Second calc values are used for freedrawing the difference indicator
                double FirstCalc = 0;
                // SecondCalc is the price at the dragged point and FirstCalc the price at its
                // partner point, so the delta shown later is SecondCalc minus FirstCalc.
                double SecondCalc = 0;
                // By default the label sits at the mouse pixel TraceY and shows the axis price at
                // that pixel.
                double ChartPrice = TraceY;
                double ChartPrice2 = yaxis.CalcPosPoint(TraceY);
                // A forced value moves the label to the forced price and its pixel.
                if (TraceShowForcedValue != 0)
                {
                    ChartPrice2 = YValue;
                    ChartPrice = YInCoord;
                }

                // A normal, non-freestyle trace snaps the label to the traced series value instead
                // of the mouse height.
                if (!DrawFreeStyle && !TraceFreestyle)
                {
                    ChartPrice2 = YValue;
                    ChartPrice = YInCoord;
                }

                string ChartValueFormatString;

                // Points 0 and 1 are paired through OppositePoint when computing the reference
                // price.
                if ((DrawFreeStyle && (DrawingItemPoint == 0)) || (DrawFreeStyle && (DrawingItemPoint == 1)))
                {
                    try
                    {
                        ChartPrice = DrawingItem.PixelCoord[DrawingItemPoint].Y; ;
                        SecondCalc = yaxis.DoubleCalcPosPoint(ChartPrice);
                        // FirstCalc is the price at the partner point and is the base of the delta
                        // and percent.
                        FirstCalc = yaxis.DoubleCalcPosPoint(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].Y);
                        if (DoublePrice == 0)
                        {
                            // On pass 0 the label moves to the partner point, showing its price at
                            // its own pixel height.
                            ChartPrice2 = FirstCalc;
                            ChartPrice = DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].Y;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj.Actions fx = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                        MTErrorObj e0 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, fx, $"DrawingItemPoint = {DrawingItemPoint}", null, ex);
                        MTError.AddError(e0);
                        // If a drawing point cannot be read or converted, the error is logged and
                        // the rest of the overlay is not painted.
                        return;
                    }

                    if (!OnlyPrice)
                        g.DrawLine(P1, 0, Convert.ToInt32(ChartPrice), Charts[Which].TheChart.Width, Convert.ToInt32(ChartPrice));
                    OverlayHorizLineY = Convert.ToInt32(ChartPrice);
                }
                else if ((DrawFreeStyle && (DrawingItemPoint == 2)) || (DrawFreeStyle && (DrawingItemPoint == 3)))
                {
                    try
                    {
                        ChartPrice = DrawingItem.PixelCoord[DrawingItemPoint].Y;
                        SecondCalc = yaxis.DoubleCalcPosPoint(ChartPrice);
                        // Points 2 and 3 take their reference price from 5 - DrawingItemPoint, so
                        // point 2 reads point 3 and point 3 reads point 2.
                        FirstCalc = yaxis.DoubleCalcPosPoint(DrawingItem.PixelCoord[5 - DrawingItemPoint].Y);
                        if (DoublePrice == 0)
                        {
                            ChartPrice2 = FirstCalc;
                            ChartPrice = DrawingItem.PixelCoord[OppositePoint(5 - DrawingItemPoint)].Y;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj.Actions fx = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                        MTErrorObj e0 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, fx, $"DrawingItemPoint = {DrawingItemPoint}", null, ex);
                        MTError.AddError(e0);
                        return;
                    }

                    // In this branch the horizontal line is drawn only on pass 1, so one line is
                    // drawn for the dragged point.
                    if (!OnlyPrice)
                        if (DoublePrice == 1)
                            g.DrawLine(P1, 0, Convert.ToInt32(ChartPrice), Charts[Which].TheChart.Width, Convert.ToInt32(ChartPrice));
                    OverlayHorizLineY = Convert.ToInt32(ChartPrice);
                }

                ChartValueFormatString = Charts[0].ChartValueFormatString;
                Rectangle R1 = Charts[TraceChartIndex].TheChart.Chart.AdjustedChartRect;
                int nr1Height = R1.Height;
                double nr1Max = yaxis.Maximum;
                double nr1Min = yaxis.Minimum;
                // nrPixels is price units per pixel. For example, an axis from 100 to 110 over 500
                // pixels gives 0.02, which picks 2 decimals; 1 or more per pixel picks 0 decimals,
                // and below 0.001 picks 4.
                double nrPixels = (nr1Max - nr1Min) / nr1Height;
                int precision = 4;
                if (nrPixels >= 1)
                    precision = 0;
                else if (nrPixels >= 0.1)
                    precision = 1;
                else if (nrPixels >= 0.01)
                    precision = 2;
                else if (nrPixels >= 0.001)
                    precision = 3;
                // Everything after the last dot in the format is replaced by precision zeros:
                // "0.00" with precision 3 becomes "0.000", precision 0 gives "0", and a format
                // without a dot is left unchanged.
                int dotLoc = ChartValueFormatString.LastIndexOf('.');
                if (dotLoc != -1)
                {
                    ChartValueFormatString = ChartValueFormatString.Remove(dotLoc);
                    if (precision > 0)
                        ChartValueFormatString = ChartValueFormatString + "." + "0000000".Substring(0, precision);
                }
                // On pane 0 of an inverted chart the displayed price is negated, so the label
                // shows the real price rather than the flipped axis value.
                string YLabelText = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, IsInverted && TraceChartIndex == 0 ? -ChartPrice2 : ChartPrice2, ChartPrice2, ChartValueFormatString, true, ChartData.Symbol.IsCryptoCurrency && !TraceFreestyle, 0, false, ((SymbolPersistentData)ChartData.Symbol).MinTickSize);
                int YlabelTextWidth = Convert.ToInt32(YLabelText.Measure(OverFontNormal).Width);
                int P1width = 0;
                int Secondwidth = 0;
                int FreeStyleToUse = YlabelTextWidth;
                string P1string = null;
                string Thirdstring = null;

                if ((DrawFreeStyle) && DoublePrice == 1)
                {
                    // Delta and percent change from the partner point: FirstCalc 100 and
                    // SecondCalc 102 give a delta of 2 and a percent of +2. With inversion on pane
                    // 0, the same prices give a delta of -2 and a percent of +2.
                    double YInPriceP = IsInverted && TraceChartIndex == 0 ? -(SecondCalc - FirstCalc) : (SecondCalc - FirstCalc);
                    double YInPricePCT = IsInverted && TraceChartIndex == 0 ? -(SecondCalc - FirstCalc) * 100 / -FirstCalc : (SecondCalc - FirstCalc) * 100 / FirstCalc;
                    P1string = $"Δ {FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, YInPriceP, 1, Charts[0].ChartValueFormatString, true, false, 0, false, ((SymbolPersistentData)ChartData.Symbol).MinTickSize)}";
                    // The format has three sections, so 2 shows as "+2", -1.5 as "-1.5" and zero
                    // as "0".
                    Thirdstring = $"({YInPricePCT.ToString("+##0.##;-##0.##;0;", MTSettings.AppCulture)}%)";
                    P1width = Convert.ToInt32(P1string.Measure(OverFontNormal).Width);
                    Secondwidth = Convert.ToInt32(Thirdstring.Measure(OverFontNormal).Width);
                    // The box is as wide as its widest row and never narrower than the width
                    // already stored in FreeStyleBoxWidth, so it only widens while that field
                    // keeps its value.
                    FreeStyleToUse = Math.Max(FreeStyleBoxWidth, Math.Max(YlabelTextWidth, Math.Max(P1width, Secondwidth)));
                    FreeStyleBoxWidth = FreeStyleToUse;
                }
               
                // The label box starts at the left edge when the left axis is visible, and
                // otherwise is right-aligned against the chart width.
                int Xpos = mainChart.Chart.Axes.Left.Visible ? 1 : mainChart.Width - FreeStyleToUse - 1;

                // Reverses x placement when trace is too close to y axis
                if ((!MTSettings.CHART_TraceShowYOnRight) || ((OverlayVertLineX >= Xpos) && (OverlayVertLineX <= (Xpos + FreeStyleToUse))))
                {
                    // Without the show-on-right setting, or when the vertical trace line falls
                    // inside the box, the box moves to the other side. It only moves when the line
                    // lies more than the box width plus 3 pixels from the left edge.
                    if (OverlayVertLineX > (FreeStyleToUse + 3))
                        Xpos = mainChart.Chart.Axes.Right.Visible ? 1 : mainChart.Width - FreeStyleToUse - 1;
                }

                // The label is centred on the price pixel and clamped to the plot area: a price
                // pixel of 5 with a 14-pixel row gives -2, which is clamped to 0.
                int Ypos = Math.Min(Math.Max(0, Convert.ToInt32(ChartPrice) - overlayHeight / 2), (adjustedChartRect.Bottom - overlayHeight));

                if (DrawFreeStyle)
                {
                    // Freestyle keeps room for three rows, so the delta and percent rows stay
                    // inside the chart.
                    if ((Ypos + (overlayHeight * 3)) > Charts[0].TheChart.Chart.Height)
                        Ypos = Charts[0].TheChart.Chart.Height - overlayHeight * 3;
                    // Pass 0 draws a one-row box for the partner price, and pass 1 draws three
                    // rows: price, delta and percent.
                    if (OnlyPrice)
                    {
                        if (DoublePrice == 0)
                        {
                            g.FillRectangle(OverBackBrush, Xpos, Ypos, FreeStyleToUse, overlayHeight);
                            g.DrawRectangle(OverBackPen, Xpos, Ypos, FreeStyleToUse, overlayHeight);
                            g.DrawString(YLabelText, OverFontNormal, OverFontBrush, 1 + Xpos + (FreeStyleToUse - YlabelTextWidth) / 2, Ypos);
                        }
                        else
                        {
                            g.FillRectangle(OverBackBrush, Xpos, Ypos, FreeStyleToUse, overlayHeight * 3);
                            g.DrawRectangle(OverBackPen, Xpos, Ypos, FreeStyleToUse, overlayHeight * 3);
                            g.DrawString(YLabelText, OverFontNormal, OverFontBrush, 1 + Xpos + (FreeStyleToUse - YlabelTextWidth) / 2, Ypos);
                            g.DrawString(P1string, OverFontNormal, OverFontBrush, 1 + Xpos + (FreeStyleToUse - P1width) / 2, Ypos + overlayHeight);
                            g.DrawString(Thirdstring, OverFontNormal, OverFontBrush, 1 + Xpos + (FreeStyleToUse - Secondwidth) / 2, Ypos + overlayHeight * 2);
                        }
                    }
                }
                else
                {
                    // A normal trace label is hidden while a trade capsule price is being dragged,
                    // and it is drawn only when the XY values setting is on.
                    if (Dragging != ChartDragItemType.TradeCapsulePrice)
                    {
                        if (MTSettings.CHART_TraceShowXYValues)
                        {
                            if (OnlyPrice)
                            {
                                g.FillRectangle(OverBackBrush, Xpos, Ypos, FreeStyleToUse, overlayHeight);
                                g.DrawRectangle(OverBackPen, Xpos, Ypos, FreeStyleToUse, overlayHeight);
                                g.DrawString(YLabelText, OverFontNormal, OverFontBrush, 1 + Xpos, Ypos); 
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion Drawing Overlays

    /// <summary>
    /// Converts the timestamp to chart X (as an absolute value), then to a pixel, and reuses
    /// GetCandleFromX. The result is clamped to 0..Count-1, and GoPastTheEnd is not passed on, so
    /// the past-the-end index is never returned.
    /// </summary>
    public int GetCandleFromDT(DateTime DT, bool GoPastTheEnd = false)
    {
        if (ChartData.ChartCandles == null) return 0;

        // The absolute value keeps the converted X non-negative before it is mapped to a pixel.
        int X = mainChart.Axes.Bottom.CalcPosValue(Math.Abs(ChartData.ChartOrigToX(DT.Ticks)));
        int R = GetCandleFromX(X);
        R = Math.Max(0, Math.Min(R, ChartData.ChartCandles.Count - 1));
        return R;
    }

    public int GetCandleFromX(int X, bool GoPastTheEnd = false)
    {
        // C# locks are reentrant, so the visible-tick properties can call this method while they
        // already hold ChartWindowLock.
        lock (ChartWindowLock)
        {

            // Any missing data returns 0, which cannot be told apart from the first candle.
            if (Charts == null) return 0;
            if (ChartData == null) return 0;
            if (ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0) return 0;
            if (Charts.MainSeries == null || Charts.MainSeries.Count == 0) return 0;
            double nrX = Charts.GetChartXFromPixel(X);
            // The chart X is clamped to the visible range, so a pixel outside the plot maps to the
            // first or last visible candle.
            nrX = Math.Min(Charts.ChartXMax, Math.Max(Charts.ChartXMin, nrX));
            if (ChartData.ChartIsTimeBased)
            {
                int Start = 0, Stop = 0;
                // For tick line and column charts, this step also sets TracePointIndex to the
                // nearest series point, as a side effect of finding the candle.
                if (ChartType == MTChartType.TickLine || ChartType == MTChartType.Column)
                {
                    Indicator.FindXPointInSeries(Charts.MainSeries, nrX, ref Start, ref Stop);
                    if (Start == -1 || Stop == -1) return 0;
                    if (Start == Stop) TracePointIndex = Start;
                    Start = Math.Max(0, Start);
                    Stop = Math.Min(Charts.MainSeries.Count - 1, Stop);
                    if (Start == -1 || Stop == -1) return 0;
                    // The nearer bracketing point wins, and an equal distance goes to Stop.
                    if (Math.Abs(nrX - Charts.MainSeries.XValues[Start]) < Math.Abs(nrX - Charts.MainSeries.XValues[Stop])) TracePointIndex = Start; else TracePointIndex = Stop;
                }
                // Start and Stop bracket nrX among the candle timestamps, and -1 means no match.
                ChartData.FindXPointInCandles(nrX, out Start, out Stop);
                if (Start == -1 || Stop == -1) return 0;
                // added column here since ctrl-click for column gives wrong candle also confirmed by ChartWindowTradeBase OnMouseDown
                if (ChartType != MTChartType.TickLine && ChartType != MTChartType.Column && GoPastTheEnd && nrX > ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].Timestamp)
                    return ChartData.ChartCandles.Count; // Note: Start and Stop are no longer valid at this point!
                // When the bracket collapses to one candle, that candle is returned directly.
                if (Start == Stop)
                    return Start;
                Start = Math.Max(0, Start);
                Stop = Math.Min(ChartData.ChartCandles.Count - 1, Stop);
                // Nearest-timestamp choice: with nrX 105, Start at 100 and Stop at 110, the
                // distances are equal, so Stop is returned.
                if (Math.Abs(nrX - ChartData.ChartCandles[Start].Timestamp) < Math.Abs(nrX - ChartData.ChartCandles[Stop].Timestamp))
                    return Start;
                return Stop;
            }
            else
            {
                // On charts that are not time-based, X is the candle index, so rounding picks the
                // nearest one: 12.6 becomes candle 13, clamped to the candle list. With
                // GoPastTheEnd set, an X past the end returns Count.
                nrX = Math.Round(nrX);
                if (GoPastTheEnd && nrX > ChartData.ChartCandles.Count - 1)
                    return ChartData.ChartCandles.Count;
                int R = Math.Min(ChartData.ChartCandles.Count - 1, Math.Max(0, Convert.ToInt32(nrX)));
                return R;
            }
        }
    }

    /// <summary>
    /// Returns the first tick of the candle at the left edge of the plot area, or 0 when there are
    /// no candles.
    /// </summary>
    public int FirstVisibleTickNum
    {
        get
        {
            lock (ChartWindowLock)
            {
                if (ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0)
                {
                    Rectangle tmp = mainChart.Chart.AdjustedChartRect;
                    int idx = GetCandleFromX(tmp.Left);
                    if (idx >= 0 && idx < ChartData.ChartCandles.Count)
                    {
                        return ChartData.ChartCandles[idx].FirstCandleTick;
                    }
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Returns the last tick of the candle at the right edge of the plot area. It falls back to the
    /// symbol's last tick number when there are no candles, and returns -1 when there is no chart
    /// data.
    /// </summary>
    public int LastVisibleTickNum
    {
        get
        {
            lock (ChartWindowLock)
            {
                if (ChartData == null) return -1;
                if (ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0)
                {
                    Rectangle tmp = mainChart.Chart.AdjustedChartRect;
                    int idx = GetCandleFromX(tmp.Right);
                    if (idx >= 0 && idx < ChartData.ChartCandles.Count)
                    {
                        return ChartData.ChartCandles[idx].LastCandleTick;
                    }
                }
                return ChartData.Symbol.NumTicks - 1;
            }
        }
    }
    /// <summary>
    /// Returns the end timestamp of the candle at the right edge of the plot area, or 0 when a
    /// historical chart is scrolled flush right or no candle is found.
    /// </summary>
    public long LastVisibleTickTime
    {
        get
        {
            lock (ChartWindowLock)
            {
                if (MainScrollBar.IsFlushRight && Historical)
                    return 0;
                if (ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0)
                {
                    Rectangle tmp = mainChart.Chart.AdjustedChartRect;
                    int idx = GetCandleFromX(tmp.Right);
                    if (idx >= 0 && idx < ChartData.ChartCandles.Count)
                    {
                        long ret = ChartData.ChartCandles[idx].OrigTimestampEnd;
                        // An intraday chart that is flush right and shows all extended hours gets
                        // 15 seconds (150,000,000 ticks) added to that end time.
                        if (Intraday && MainScrollBar.IsFlushRight && ShowExtendedHours == ChartExtendedHoursDisplay.All)
                            ret += 15 * TimeSpan.TicksPerSecond;
                        return ret;
                    }
                }
                return 0;
            }
        }
    }

    public bool IsLineChart
    {
        get
        {
            return ChartType == MTChartType.TickLine;
        }
    }

    public bool IsPF
    {
        get
        {
            return ChartType == MTChartType.PointAndFigure;
        }
    }

    public bool IsRenko
    {
        get
        {
            return ChartType == MTChartType.Renko;
        }
    }

    /// <summary>
    /// Moves the trace to a timestamp coming from another window. Unless TraceLinkAutoScroll is
    /// set, it ignores targets outside the visible range. With auto-scroll set, it recenters the
    /// visible range on the target and keeps the range width.
    /// </summary>
    private void SetChartTraceAndMakeVisible(Int64 TraceDT)
    {
        try
        {
            // Trace activation is cleared before anything else, so it stays cleared even when the
            // method returns early.
            WindowIsTraceActivated = false;
            lock (ChartWindowLock)
            {
                if (ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0) return;

                int sIdx = 0;
                int eIdx = 0;
                int Res = 0;

                if (ChartData.ChartIsTimeBased)
                {
                    // The converted time is divided by 10000 to match the X values of the main
                    // series.
                    TraceDT = Math.Abs(ChartData.OrigToChart(TraceDT) / 10000);
                    if (ChartType == MTChartType.TickLine) sIdx = 0;// try with zero to fix the issue with Ctrl-click MXP on the wrong candle
                    Indicator.FindXPointInSeries(Charts.MainSeries, TraceDT, ref sIdx, ref eIdx);
                    // An eIdx of -1 means the time was not found in the series, and the trace is
                    // left unchanged.
                    if (eIdx == -1)
                        return;

                    sIdx = Math.Max(0, sIdx);
                    eIdx = Math.Min(Charts.MainSeries.Count - 1, eIdx);

                    // An exact match on the later bracketing point uses that point; otherwise the
                    // earlier point is used.
                    if (TraceDT == Charts.MainSeries.XValues[eIdx]) Res = eIdx; else Res = sIdx;
                    if (TraceLinkAutoScroll || (TraceDT >= Charts.ChartXMin && TraceDT <= Charts.ChartXMax))
                    {
                        // The backing field _traceIndex is written directly, and the series point
                        // index is kept in step with it.
                        _traceIndex = Res;
                        TracePointIndex = Res;
                    } else return;

                    if ((TraceLinkAutoScroll) && (TraceDT < Charts.ChartXMin || TraceDT > Charts.ChartXMax))
                    {
                        double WholeMin = 0;
                        double WholeMax = 0;

                        Charts.GetWholeRange(ref WholeMin, ref WholeMax, AxisParams);

                        double PrevRangeSize = Charts.ChartXMax - Charts.ChartXMin;

                        // Recenters the range on the target with the same width, then shifts it
                        // back inside the whole range. For example, a width of 100, a whole range
                        // of 0..1000 and a target of 30 give 0..80 at first, and 0..100 after the
                        // shift.
                        Charts.ChartXMin = Math.Max(WholeMin, TraceDT - PrevRangeSize / 2);
                        Charts.ChartXMax = Math.Min(WholeMax, TraceDT + PrevRangeSize / 2);

                        if (Charts.ChartXMin == WholeMin)
                            Charts.ChartXMax = Charts.ChartXMin + PrevRangeSize;

                        if (Charts.ChartXMax == WholeMax)
                            Charts.ChartXMin = Charts.ChartXMax - PrevRangeSize;

                        // The scrollbar counter is increased and a full recalc and repaint is
                        // posted to the UI. The time of this auto-scroll action is also recorded.
                        ScrollBarCounter++;
                        UIPost(RecalcAndPaintAllCharts, 1);
                        LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;
                    }
                    else
                    {
                        // When no scroll is needed, only the overlays are repainted.
                        Charts.RefreshOverlays();
                    }
                }
                else
                {
                    // Historical windows truncate the timestamp to the start of its day, so any
                    // time of day maps to the daily candle. Other windows use the converted chart
                    // time.
                    TraceDT = this is ChartWindowHist ? (TraceDT / TimeSpan.TicksPerDay) * TimeSpan.TicksPerDay : Math.Abs(ChartData.OrigToChart(TraceDT));

                    // The same divide by 10000 turns the time into the candle timestamp scale.
                    ChartData.FindXPointInCandles(TraceDT / 10000, out sIdx, out eIdx);

                    sIdx = Math.Max(0, sIdx);
                    eIdx = Math.Min(ChartData.ChartCandles.Count - 1, eIdx);

                    if (TraceDT == ChartData.ChartCandles[eIdx].Timestamp)
                        Res = eIdx;
                    else
                        Res = sIdx;

                    // On these charts the visible X range is measured in candle indices, so the
                    // index itself is checked against ChartXMin and ChartXMax.
                    if (TraceLinkAutoScroll || (Res >= Charts.ChartXMin && Res <= Charts.ChartXMax))
                    {
                        _traceIndex = Res;
                    }
                    else return;

                    if ((TraceLinkAutoScroll) && (TraceIndex < Charts.ChartXMin || TraceIndex > Charts.ChartXMax))
                    {
                        double WholeMin = 0;
                        double WholeMax = 0;

                        Charts.GetWholeRange(ref WholeMin, ref WholeMax, AxisParams);

                        double PrevRangeSize = Charts.ChartXMax - Charts.ChartXMin;

                        Charts.ChartXMin = Math.Max(WholeMin, TraceIndex - PrevRangeSize / 2);
                        Charts.ChartXMax = Math.Min(WholeMax, TraceIndex + PrevRangeSize / 2);

                        if (Charts.ChartXMin == WholeMin)
                            Charts.ChartXMax = Charts.ChartXMin + PrevRangeSize;

                        if (Charts.ChartXMax == WholeMax)
                            Charts.ChartXMin = Charts.ChartXMax - PrevRangeSize;

                        ScrollBarCounter++;
                        // Clipping is turned off for the next plot before the repaint posted for
                        // this recentered range.
                        Charts.NoClippingOnNextPlot();
                        UIPost(RecalcAndPaintAllCharts, 1);
                        LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;
                    }
                    else
                    {
                        Charts.RefreshOverlays();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are always logged, and are shown to the user unless update errors are
            // ignored.
            MTErrorObj.Actions fx = MTErrorObj.Actions.Log;
            if (!IgnoreUpdateErrors) fx |= MTErrorObj.Actions.ShowToUser;
            MTErrorObj e0 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, fx, null, null, ex);
            MTError.AddError(e0);
        }
    }

    /// <summary>
    /// Creates the max pain context menu on first use. It is filled again on every Opening, and is
    /// re-skinned each time the property is read.
    /// </summary>
    public MTThemedContextMenu MaxPainMenu
    {
        get
        {
            if (_MaxPainMenu == null)
            {
                _MaxPainMenu = new MTThemedContextMenu();
                _MaxPainMenu.Opening += (sender, e) =>
                {
                    PopulateMaxPainMenu(_MaxPainMenu);
                };

                // One empty item gives the menu content before its first Opening handler fills it.
                _MaxPainMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem());
            }
            _MaxPainMenu.SkinIt();
            return _MaxPainMenu;
        }
    }

    /// <summary>
    /// Creates the X-axis context menu on first use and fills it straight away. It is filled again
    /// on every Opening and re-skinned on each read.
    /// </summary>
    public MTThemedContextMenu XAxisMenu
    {
        get
        {
            if (_XAxisMenu == null)
            {
                _XAxisMenu = new MTThemedContextMenu();
                _XAxisMenu.Opening += (sender, e) =>
                {
                    // The handler reads the property, which returns the same instance and skins it
                    // again before it is filled.
                    PopulateXAxisMenu(XAxisMenu);
                };

                PopulateXAxisMenu(_XAxisMenu);   // Show places it by its size before Opening runs
            }
            _XAxisMenu.SkinIt();
            return _XAxisMenu;
        }
    }
}
