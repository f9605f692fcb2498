/*
 * Draws the date and time boxes along the bottom edge of the main chart while the user traces the
 * chart, drags a horizontal line or places a freestyle drawing, and offers a helper that moves one
 * rectangle off another. Overlay_PaintTraceBox reads the traced candle or tick, works out the
 * shown time and the times of both drawing end points, then builds one box per point: a day, date
 * and time box for intraday charts, or a date-only box otherwise. While a freestyle drawing is
 * placed, the current point's box also shows the signed time span and bar count between the two
 * end points. When tracing, TraceDragBox is painted last, over these boxes. UnOverlap works on its
 * own, picking the nearest of four side positions that clears a second rectangle and stays inside
 * a bounding rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR
{
    public partial class ChartWindow
    {
        /// <summary>
        /// Which is compared only with 0, where it allows the horizontal-line drag case;
        /// DrawFreeStyle asks for the second box of the drawing's opposite end point and the span
        /// text.
        /// </summary>
        private void Overlay_PaintTraceBox(Graphics g, int Which, bool DrawFreeStyle)
        {
            // No box is drawn while a non-horizontal line or a bead is being dragged.
            if (DraggingNonHorizontalLine) return;
            if (!(IsDraggingBead == -1)) return;

            // A horizontal line drag turns freestyle drawing off, so only the single trace box is
            // drawn for it.
            bool drawingH = Which == 0 && DraggingHorizontalLine;
            if (drawingH) DrawFreeStyle = false;

            try
            {
                // Nothing is drawn unless one of the three cases holds; the bounds checks below
                // then return early so every later index into the candle or tick list is valid.
                if (drawingH || Tracing || DrawFreeStyle)
                {
                    if (!IsLineChart)
                    {
                        if (!(TraceIndex >= 0 && ChartData.ChartCandles != null) ||
                            !(TraceIndex < ChartData.ChartCandles.Count)) return;
                    }
                    else
                    {
                        if (!(TracePointIndex >= 0 && ChartData.ChartTicks != null) ||
                            !(TracePointIndex < ChartData.ChartTicks.Count)) return;
                    }

                    // Boxes are clamped against the right edge of the first chart's plot
                    // rectangle.
                    var f = Charts[0].TheChart.Chart.AdjustedChartRect;

                    ChartCandle c = new ChartCandle();
                    TickQuote q = new TickQuote();

                    DateTime Date = new DateTime();
                    // Timestamps are held in milliseconds, so multiplying by TicksPerMillisecond
                    // turns them into DateTime ticks.
                    if (IsLineChart)
                    {
                        q = ChartData.ChartTicks[TracePointIndex];
                        Date = new DateTime(q.QuoteTimeTicks * TimeSpan.TicksPerMillisecond);
                    }
                    else
                    {
                        c = ChartData.ChartCandles[TraceIndex];
                        Date = new DateTime(c.Timestamp * TimeSpan.TicksPerMillisecond);
                    }
                    // Intraday chart times are mapped back to original times and then from UTC to
                    // local time.
                    if (Intraday)
                    {
                        Date = new DateTime(ChartData.ChartToOrig(Date.Ticks, false)); 
                        Date = TimeConvert.UTCToLocal(Date, ref OverlayTimeIndex);
                    }

                    DateTime ShowTime = Date;

                    // Date2 holds the time of the drawing's opposite end point and Date3 the time
                    // of the point being placed or traced; both stay in chart time and are not
                    // converted to local.
                    DateTime Date2 = new DateTime();
                    DateTime Date3 = new DateTime();

                    var sa = mainChart.Axes.Bottom;

                    // On time-based charts the bottom axis value at a pixel is itself a
                    // millisecond time, so it gives an exact time even between candles.
                    if ((DrawFreeStyle || TraceFreestyle) &&
                        ChartData.ChartIsTimeBased) // else use the alternate method below.
                    {
                        long ticks;
                        // The placed drawing follows the vertical overlay line; plain freestyle
                        // tracing follows TraceX.
                        if (DrawFreeStyle) ticks = Convert.ToInt64(sa.CalcPosPoint(OverlayVertLineX)) * TimeSpan.TicksPerMillisecond;
                        else ticks = Convert.ToInt64(sa.CalcPosPoint(TraceX)) * TimeSpan.TicksPerMillisecond;
                       
                        Date3 = new DateTime(ticks);
                        ShowTime = new DateTime(ChartData.ChartToOrig(ticks, false));
                        ShowTime = TimeConvert.UTCToLocal(ShowTime, ref OverlayTimeIndex);
                        if (DrawFreeStyle)
                        {
                            ticks = Convert.ToInt64(sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X))) *  TimeSpan.TicksPerMillisecond;
                            Date2 = new DateTime(ticks);
                        }
                    }
                    else if (DrawFreeStyle) // alternate, less accurate calc for non time-based
                    {
                        // Without a time-based axis, the axis value is rounded to a candle index
                        // and clamped to the list, e.g. -3 becomes 0 and 500 with 200 candles
                        // becomes 199, and that candle's timestamp is used.
                        int ind = Convert.ToInt32(Math.Round(sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X))));
                        ind = Math.Min(Math.Max(ind, 0), ChartData.ChartCandles.Count - 1);
                        c = ChartData.ChartCandles[ind];
                        Date2 = new DateTime(c.Timestamp * TimeSpan.TicksPerMillisecond);
                        ind = Convert.ToInt32(Math.Round(sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[DrawingItemPoint].X))));
                        ind = Math.Min(Math.Max(ind, 0), ChartData.ChartCandles.Count - 1);
                        c = ChartData.ChartCandles[ind];
                        Date3 = new DateTime(c.Timestamp * TimeSpan.TicksPerMillisecond);
                    }

                    // Border stays true, so every box gets an outline.
                    bool Border = true;

                    // Unless tracing is freestyle, the shown time is taken from the traced index,
                    // replacing any value computed above.
                    if (!TraceFreestyle)
                    {
                        if ((Charts.MainSeries is Candle ||
                             // show big date box for candlesticks (or transparent version of same)
                             Historical) || !ChartData.ChartIsTimeBased)
                        {
                            // For historical or non-time-based charts the trace index itself is
                            // mapped to an original time, not a candle timestamp; only
                            // non-historical times go through GetShowTimeFromUTC.
                            if (Historical || !ChartData.ChartIsTimeBased)
                                ShowTime = new DateTime(ChartData.ChartXToOrig(TraceIndex));
                            else
                                ShowTime = new DateTime(ChartData.ChartXToOrig(ChartData.ChartCandles[TraceIndex].Timestamp));

                            if (!Historical)
                                ShowTime = GetShowTimeFromUTC(ShowTime);
                        }
                        else // show small dollar box for line charts (or non-transparent versions of same)
                        {
                            if (IsLineChart)
                            {
                                // The tick index is checked again here, since this branch is also
                                // reached when the earlier check was for candles.
                                if (TracePointIndex < 0 || !(TracePointIndex < ChartData.ChartTicks.Count)) return;
                                ShowTime = new DateTime(ChartData.ChartXToOrig(ChartData.ChartTicks[TracePointIndex].QuoteTimeTicks));
                                ShowTime = GetShowTimeFromUTC(ShowTime);
                            }
                            else if (ChartType == PRIRONOR.Shared.MTChartType.CANDLESTICK_NO_GAPS)
                            {
                                // Candlesticks without gaps read their x value from the main
                                // series, so the index is checked against that series' count.
                                if (TraceIndex < 0 || !(TraceIndex < Charts.MainSeries.Count)) return;
                                ShowTime = new DateTime(ChartData.ChartXToOrig(Charts.MainSeries.XValues[TraceIndex]));
                                ShowTime = GetShowTimeFromUTC(ShowTime);
                                
                            }
                        }
                    }

                    // The height of one bold line of text is the row unit for every box: two rows
                    // for date and time, three when the span row is added.
                    int dy = Convert.ToInt32(@"A".Measure(OverFontBold).Height);

                    
                    // For intraday charts pass w = 0 draws the box of the drawing's opposite end
                    // point and is taken only while placing a freestyle drawing; pass w = 1 draws
                    // the box of the current point.
                    if (Intraday)
                    {
                        for (int w = 0; w < 2; w++)
                        {
                            if (!DrawFreeStyle && w == 0) continue;

                            // box for day of week, date, time
                            string BoxText1, BoxText2, BoxText3;
                            if (w == 1)
                            {
                                // First row is the shortest day name plus the culture's short
                                // date, second row is the 24-hour time.
                                BoxText1 = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(ShowTime.DayOfWeek),
                                            ShowTime.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                BoxText2 = ShowTime.ToString("HH:mm:ss");
                                BoxText3 = null;
                            }
                            else
                            {
                                DateTime ValueTime;
                                try
                                {
                                    int ix = Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X);
                                    // Past TimePaddingStartX the x pixel lies in the padded area
                                    // to the right of the data, so the time comes from GetPaddedDT
                                    // instead of Date2.
                                    if (TimePaddingStartX > 0 && ix > TimePaddingStartX)
                                    {
                                        ValueTime = GetPaddedDT(ix);

                                        BoxText1 = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(ValueTime.DayOfWeek),
                                            ValueTime.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                        BoxText2 = ValueTime.ToString("HH:mm:ss");
                                        BoxText3 = null;
                                    }
                                    else
                                    {
                                        ValueTime = new DateTime(ChartData.ChartToOrig(Date2.Ticks, false));
                                        ValueTime = TimeConvert.UTCToLocal(ValueTime, ref OverlayTimeIndex);
                                        BoxText1 = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(ValueTime.DayOfWeek),
                                            ValueTime.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                        BoxText2 = ValueTime.ToString("HH:mm:ss");
                                        BoxText3 = null;
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure while building the opposite point's text skips
                                    // just that box; the current point's box is still drawn.
                                    continue;
                                }
                            }

                            // box width
                            int bWidth = Convert.ToInt32(BoxText1.Measure(OverFontNormal).Width);
                            int bWidth2 = Convert.ToInt32(BoxText2.Measure(OverFontNormal).Width);

                            // set ac value
                            int ac = 0;

                            // if free draw and First (Time) box, get the difference of times.
                            if (DrawFreeStyle && w == 1)
                            {
                                // The span is taken as an absolute value; its sign is added to the
                                // text later from the order of Date3 and Date2.
                                TimeSpan ts = Date2 < Date3 ? Date3 - Date2 : Date2 - Date3;
                                string CandleDiff;
                                // On time-based charts the bar count is the span divided by
                                // ChartData.CandleSize, so a span of 3.5 times CandleSize shows as
                                // 3.5; otherwise it is the distance between the two end points on
                                // the bottom axis.
                                if (ChartData.ChartIsTimeBased)
                                    CandleDiff = ((ts.Ticks + 0.0) / ChartData.CandleSize).ToString("#0.#", MTSettings.AppCulture);
                                else
                                {
                                    var s1 = sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X));
                                    var s2 = sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[DrawingItemPoint].X));
                                    CandleDiff = Math.Abs(s2 - s1).ToString("#0.#", MTSettings.AppCulture);
                                }
                                // Spans of an hour or more show total hours, e.g. 1 day 2 h 5 min
                                // 7 s gives 26:05:07; shorter spans show only minutes and seconds,
                                // e.g. 4:09.
                                if (ts.Hours > 0 || ts.Days > 0) BoxText3 = string.Format("{0}:{1}", ts.Days * 24 + ts.Hours, ts.ToString(@"mm\:ss"));
                                else BoxText3 = ts.ToString(@"m\:ss");

                                // override date, time text based on trace x
                                int newX = TraceX;
                                // In the padded area the date and time rows follow TraceX through
                                // GetPaddedDT rather than ShowTime.
                                if (w == 1 && ChartData.ChartIsTimeBased && TimePaddingStartX > 0 && newX > TimePaddingStartX)
                                {
                                    var vt = GetPaddedDT(newX);

                                    BoxText1 = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(vt.DayOfWeek),
                                        vt.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                    BoxText2 = vt.ToString("HH:mm:ss");
                                }

                                // A current point earlier than the opposite one gives a negative
                                // delta, e.g. "Δ -4:09 (-2.5b)".
                                if (Date3 < Date2) BoxText3 = string.Format("Δ -{0} (-{1}b)", BoxText3, CandleDiff);
                                else BoxText3 = string.Format("Δ {0} ({1}b)", BoxText3, CandleDiff);
                                ac = Convert.ToInt32(BoxText3.Measure(OverFontNormal).Width);
                            }



                            // The box width is the widest of its rows plus 3 pixels of margin.
                            int dxw = Math.Max(ac, Math.Max(bWidth, bWidth2)) + 3;
                            int r = 0;
                            int y;

                            if (DrawFreeStyle)
                            {
                                if (w == 1)
                                {
                                    // The current point's box is centered on the vertical line and
                                    // clamped to the plot, e.g. line at x 10 with width 80 starts
                                    // at 0 instead of -30.
                                    r = Math.Min(Math.Max(0, OverlayVertLineX - dxw / 2), f.Right - dxw);
                                    y = mainChart.Height - dy * 3;
                                }
                                else
                                {
                                    // box follows the opposite point of the drawing
                                    int lineX = Convert.ToInt32(mainChart.Axes.Bottom.GetXPixelValue(
                                        Date2.Ticks / (double)TimeSpan.TicksPerMillisecond));
                                    // The opposite point's box is laid on the side of its line
                                    // away from the current point: to the left when the opposite
                                    // point is earlier, to the right otherwise.
                                    if (Date2 < Date3) r = Math.Min(Math.Max(0, lineX - dxw), f.Right - dxw);
                                    else r = Math.Min(Math.Max(0, lineX), f.Right - dxw);
                                    y = mainChart.Height - dy * 3;
                                }

                                Point pl = mainChart.PointToScreen(new Point(r, y));
                                // If the cursor is not at least 6 pixels above the box's top edge
                                // on screen, the box moves to the top of the chart so it stays
                                // clear of the pointer.
                                if (!(Cursor.Position.Y < pl.Y - 6)) y = 0;

                                // The box also moves to the top when the horizontal overlay line
                                // is at or below its top edge.
                                if (!(OverlayHorizLineY < y)) y = 0;

                                g.FillRectangle(OverBackBrush, r, y, dxw, dy * 3);
                                if (Border) g.DrawRectangle(OverBackPen, r, y, dxw, dy * 3);
                                g.DrawString(BoxText1, OverFontNormal, OverFontBrush, r + (dxw - bWidth) / 2, y);
                                g.DrawString(BoxText2, OverFontNormal, OverFontBrush, r + (dxw - bWidth2) / 2,
                                    y + dy);
                                g.DrawString(BoxText3, OverFontNormal, OverFontBrush, r + (dxw - ac) / 2, y + dy*2);
                            }
                            else
                            {
                                // Plain tracing draws only the two-row box of the current point,
                                // centered on the vertical line, and only when
                                // CHART_TraceShowXYValues is set.
                                int lineX = OverlayVertLineX;
                                r = Math.Min(Math.Max(0, OverlayVertLineX - dxw / 2), f.Right - dxw);
                                y = mainChart.Height - dy * 2;
                                Point pl = mainChart.PointToScreen(new Point(r, y));
                                if (!(Cursor.Position.Y < pl.Y - 6)) y = 0;

                                if (MTSettings.CHART_TraceShowXYValues)
                                {
                                    g.FillRectangle(OverBackBrush, r, y, dxw, dy * 2);
                                    if (Border) g.DrawRectangle(OverBackPen, r, y, dxw, dy * 2);

                                    if (w == 1 && ChartData.ChartIsTimeBased && TimePaddingStartX > 0 &&
                                        lineX > TimePaddingStartX)
                                    {
                                        var vt = GetPaddedDT(lineX);

                                        BoxText1 = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(vt.DayOfWeek),
                                            vt.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                        BoxText2 = vt.ToString("HH:mm:ss");
                                    }

                                    
                                    g.DrawString(BoxText1, OverFontNormal, OverFontBrush, r + (dxw - bWidth) / 2,
                                        y);
                                    g.DrawString(BoxText2, OverFontNormal, OverFontBrush, r + (dxw - bWidth2) / 2,
                                        y + dy);
                                    
                                }
                                
                            }
                        }
                    }
                    else
                    {
                        // Charts that are not intraday show dates only, with the same two passes:
                        // w = 0 for the opposite point while drawing, w = 1 for the current point.
                        for (int w = 0; w < 2; w++)
                        {
                            if (!DrawFreeStyle && w == 0) continue;

                            // box for date
                            string BoxText;
                            if (w == 1)
                                BoxText = ShowTime.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern);
                            else BoxText = Date2.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern);
                            int bWidth = Convert.ToInt32(BoxText.Measure(OverFontNormal).Width);
                            int ac = 0;
                            string CandleDiff = null;
                            if (DrawFreeStyle && w == 1)
                            {
                                // Here the span row counts whole days of the span together with
                                // the bar distance on the bottom axis, e.g. "Δ -3d (-2b)".
                                CandleDiff = (Date2 < Date3 ? Date3 - Date2 : Date2 - Date3).Days.ToString();
                                var s1 = sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X));
                                var s2 = sa.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[DrawingItemPoint].X));
                                string CandleCount = Math.Abs(s2 - s1).ToString("#0.#", MTSettings.AppCulture);
                                if (Date3 < Date2) CandleDiff = string.Format("Δ -{0}d (-{1}b)", CandleDiff, CandleCount);
                                else CandleDiff = string.Format("Δ {0}d ({1}b)", CandleDiff, CandleCount);
                                ac = Convert.ToInt32(CandleDiff.Measure(OverFontNormal).Width);
                            }
                            // These boxes get no extra margin, unlike the intraday ones.
                            int dxw = Math.Max(bWidth, ac);
                            int r;
                            // The current point's box is centered on TraceX; the opposite point's
                            // box is laid out from that point's pixel, to its left when it is the
                            // earlier point.
                            if (w == 1) r = Math.Min(Math.Max(0, TraceX - dxw / 2), f.Right - dxw);
                            else
                            {
                                r = Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X);
                                if (Date2 < Date3) r = Math.Min(Math.Max(0, r - dxw), f.Right - dxw);
                                else r = Math.Min(Math.Max(0, r), f.Right - dxw);
                            }
                            
                            if (MTSettings.CHART_TraceShowXYValues)
                            {
                                if (DrawFreeStyle)
                                {
                                    int y = mainChart.Height - dy * 2;
                                    Point pl = mainChart.PointToScreen(new Point(r, y));
                                    if (!(Cursor.Position.Y < pl.Y - 6)) y = 0;

                                    if (!(OverlayHorizLineY < y)) y = 0;

                                    // Only the opposite point's box has no span text; it is moved
                                    // down one row so its single row sits at the bottom row of the
                                    // two-row area.
                                    if (string.IsNullOrEmpty(CandleDiff))
                                    {
                                        y += dy;
                                        g.FillRectangle(OverBackBrush, r, y, dxw, dy);
                                        if (Border) g.DrawRectangle(OverBackPen, r, y, dxw, dy);
                                        g.DrawString(BoxText, OverFontNormal, OverFontBrush, r + (dxw - bWidth) / 2, y);
                                    }
                                    else
                                    {
                                        g.FillRectangle(OverBackBrush, r, y, dxw, dy * 2);
                                        if (Border) g.DrawRectangle(OverBackPen, r, y, dxw, dy * 2);
                                   
                                        // In the padded area the date row becomes day and date
                                        // from GetPaddedDT and the second row shows the time,
                                        // which replaces the span text.
                                        if (ChartData.ChartIsTimeBased && TimePaddingStartX > 0 && TraceX > TimePaddingStartX)
                                        {
                                            var vt = GetPaddedDT(TraceX);

                                            BoxText = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(vt.DayOfWeek),
                                                vt.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                            CandleDiff = vt.ToString("HH:mm:ss");
                                        }

                                        g.DrawString(BoxText, OverFontNormal, OverFontBrush, r + (dxw - bWidth) / 2, y);
                                        g.DrawString(CandleDiff, OverFontNormal, OverFontBrush, r + (dxw - ac) / 2,
                                            y + dy);
                                    }
                                }
                                else
                                {
                                    // Plain tracing draws a one-row, left-aligned date box at the
                                    // very bottom, moved to the top if the cursor is over it.
                                    int y = mainChart.Height - dy;
                                    Point pl = mainChart.PointToScreen(new Point(r, y));
                                    if (!(Cursor.Position.Y < pl.Y - 6)) y = 0;
                                    g.FillRectangle(OverBackBrush, r, y, dxw, dy);
                                    if (Border) g.DrawRectangle(OverBackPen, r, y, dxw, dy);
                                    g.DrawString(BoxText, OverFontNormal, OverFontBrush, r, y);
                                }
                            }
                        }
                    }

                    // The drag box is painted only while tracing, after the date boxes, so it is
                    // drawn over them.
                    if (!Tracing) return;

                    TraceDragBox.Paint(g);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves box to the nearest of four positions next to box2 (left, below, right, above, each
        /// with a 1-pixel gap) that lies fully inside CRect; box stays as it was when it does not
        /// overlap box2 or when no position fits.
        /// </summary>
        private void UnOverlap(ref Rectangle box, Rectangle box2, Rectangle CRect)
        {
            Rectangle rect = new Rectangle();
            // 9999 is the starting best distance, so a position needing a shift of 9999 or more is
            // never chosen.
            int BestSpace = 9999;
            Rectangle Best = box;
            for (int n = 0; n < 4; n++)
            {
                // box is not changed inside the loop, so this check gives the same result on every
                // pass; a box that only touches box2 gives zero width and counts as no overlap.
                if (Rectangle.Intersect(box, box2).Width == 0) return;
                int shift = 9999;
                switch (n)
                {
                    case 0:
                        // Cases are tried in the order 0 left, 1 below, 2 right, 3 above, and on a
                        // tie the earlier one wins because the comparison below is strict.
                        rect = new Rectangle(box2.Left - box.Width - 1, box.Top, box.Width, box.Height);
                        break;
                    case 2:
                        rect = new Rectangle(box2.Right + 1, box.Top, box.Width, box.Height);
                        break;
                    case 1:
                        rect = new Rectangle(box.Left, box2.Bottom + 1, box.Width, box.Height);
                        break;
                    case 3:
                        rect = new Rectangle(box.Left, box2.Top - box.Height - 1, box.Width, box.Height);
                        break;
                }

                Rectangle grect = Rectangle.Intersect(rect, CRect);
                // A candidate counts only when its overlap with CRect is the whole candidate, i.e.
                // it lies entirely inside CRect.
                if (grect.Width == box.Width && grect.Height == box.Height)
                {
                    // The cost is the sum of horizontal and vertical movement; e.g. box
                    // (100,50,40,20) against box2 (120,40,60,60) costs 21 to the left, 51 below,
                    // 81 right and 31 above, so the left position is chosen if it fits.
                    shift = Math.Abs(rect.Left - box.Left) + Math.Abs(rect.Top - box.Top);
                    if (shift < BestSpace)
                    {
                        BestSpace = shift;
                        Best = rect;
                    }
                }
            }

            // The box is changed only when at least one candidate fitted inside CRect.
            if (BestSpace < 9999) box = Best;
        }
    }
}
