/*
 * Builds traditional pivot lines from historical quotes. Recalculate groups the quotes into
 * calendar periods (weekly, monthly, quarterly, half-yearly, yearly or expiration-based spans),
 * keeps each period's open, high, low and close, and maps each period's time span onto fractional
 * candle positions. Each period's lines come from the previous period's high, low and close via
 * CalcPivot, and a trailing period with no quotes carries the lines for the current span.
 * GetMinMaxY, DrawCustomAfterSeries and GetTraceValues only read periods and lines and return
 * early while lines is null, so Recalculate must run first; trace lookups are cached per X
 * coordinate under a lock.
 */
using C1.Win.C1SuperTooltip;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Candle = PRIRONOR.Charting.ChartCandle;
using Series = Steema.TeeChart.Styles.Series;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Historical-only pivot indicator that computes everything in Recalculate instead of per
    /// candle.
    /// </summary>
    [Serializable]
    public class Ind_PivotPointsHist : Ind_PivotPoints
    {
        /// <summary>
        /// Periods in time order, oldest first; after a full recalculation the list always ends
        /// with one added period that has no quotes.
        /// </summary>
        protected List<HistPeriod> periods = new List<HistPeriod>();

        /// <summary>
        /// start and end are DateTime ticks divided by TicksPerMillisecond and are compared
        /// directly with candle Timestamp values; startX and endX are fractional candle indices
        /// where the period's lines begin and end.
        /// </summary>
        protected struct HistPeriod
        {
            public long start, end;
            public double startX, endX;
            public double O, H, L, C;
        }


        /// <summary>
        /// Cache of the last trace lookup; CacheXCoord -1 marks it as invalid.
        /// </summary>
        private double CacheXCoord = -1;
        private Int32 CachedIndex = 0;
        private TraceValue[] CachedResult = null;
        private int CachedDay = 0;
        private object CacheLock = new object();
        private bool ShowPeriodLabel = false;

        public new static IndFileHeader CurrentIndFileHeaderREF => new IndFileHeader
        {
            ID = "PivotPointsHist",
            Name = "Pivot Points",
            ShortName = "Pivot Points",
            CompiledType = typeof(Ind_PivotPointsHist),
            Version = new Version(1, 0, 0, 0),
            ValueNames = new List<string>() { "Pivot", "R1", "R2", "R3", "R4", "S1", "S2", "S3", "S4", "TC", "BC" },
            Description = "Traditional Pivot Points"
        };

        /// <summary>
        /// The new keyword hides the base static so this type reports itself as historical only.
        /// </summary>
        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new static IndicatorHistOrIntraday HistOrIntraREF => IndicatorHistOrIntraday.HistOnly;


        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, Boolean ForPaintbar = false)
        {
            // Only paintbar lookups are answered.
            if (!ForPaintbar) return null;
            if (lines == null) return null;

            lock (CacheLock)
            {
                // Only a full result, one entry per line, is reused, because then entry q is line
                // q and its value can be refreshed from lines[CachedDay, q] after a recalculation.
                if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedResult != null && CachedDay > -1 && CachedResult.Length == NumberOfPivotLines)
                {
                    for (int q = 0; q < NumberOfPivotLines; q++)
                        CachedResult[q].value = lines[CachedDay, q].y;
                    return CachedResult;
                }
            }

            List<TraceValue> arr = new List<TraceValue>();

            bool ShowLastDayOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
            Color color = System.Drawing.Color.Black;
            int detectDay = -1;

            try

            {
                // With last-day-only set, only the newest period, the added one, is searched.
                int day = ShowLastDayOnly ? periods.Count - 1 : 0;
                for (; day < periods.Count; day++)
                {
                    for (int i = 0; i < NumberOfPivotLines; i++)
                    {
                        if (ForPaintbar || ParamValues[10 + i].IntValue != 0)
                        {
                            if (!IsForScan)
                            {
                                ParVal pv = ParamValues[ID_PivotLineColorThick + i];
                                color = IsForScan ? Color.Black : pv.ColorValue.GetColor(Parent.ColorSetID);
                            }
                            PivotLine line = lines[day, i];
                            // Values beyond plus or minus 1E10 are treated as having no line.
                            if (line.y < -1E10 || line.y > 1E10) continue;
                            // Every line of a period shares its xLeft and xRight, so once XCoord
                            // is past one, no other line of this period can match.
                            if (XCoord >= line.xRight) break; // Break out of i loop.
                            if (XCoord >= line.xLeft && XCoord < line.xRight)
                            {
                                // AddIndex looks back that many periods: the X position picks the
                                // period, but the value comes from the period AddIndex earlier,
                                // and nothing is added when that would fall before the first
                                // period.
                                if (day - AddIndex >= 0)
                                {
                                    arr.Add(new TraceValue(lines[day - AddIndex, i].y, color));
                                    detectDay = day - AddIndex;
                                }
                            }
                        }
                    }
                    // Stops at the first period whose span contains XCoord.
                    if (arr.Count > 0) break;
                }
            }
            catch
            { }

            // Any exception in the scan is swallowed, and whatever was collected is still cached
            // and returned.
            lock (CacheLock)
            {
                CacheXCoord = XCoord;
                CachedIndex = AddIndex;
                // An empty result clears the cached array, so the next call repeats the scan.
                if (arr.Count == 0) { CachedResult = null; return null; }
                CacheXCoord = XCoord;
                CachedIndex = AddIndex;
                CachedResult = arr.ToArray();
                CachedDay = detectDay;
                // A copy of the cached array is returned.
                return CachedResult.ToArray();
            }

        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Flags 100001 and 100006 suppress both scaling and drawing.
            if (lines == null) return;
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;
            int day = ParamValues[ID_ShowLastDayOnly].IntValue != 0 ? periods.Count - 1 : 0;
            for (int row = 0; row < NumberOfPivotLines; row++)
            {
                // A line counts towards the range only when it is enabled at 10+row and its flag
                // at 40+row is also set.
                if (ParamValues[10 + row].IntValue != 0)
                {
                    if (ParamValues[40 + row].IntValue != 0)
                    {
                        // Walks from the newest period back; once a line ends left of xmin plus
                        // about half a bar, every older one does too, so the walk stops.
                        for (int i = periods.Count - 1; i >= day; i--)
                        {
                            PivotLine l = lines[i, row];
                            if (l.y < -1E10 || l.y > 1E10) continue;
                            if (l.xLeft >= xmax) continue;
                            if (l.xRight < xmin + 0.51) break;
                            min = Math.Min(min, ShouldInvert ? -l.y : l.y);
                            max = Math.Max(max, ShouldInvert ? -l.y : l.y);
                        }
                    }
                }
            }
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            if (lines == null) return false;
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;
            bool ShowLastDayOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
            bool ShowLabels = ParamValues[ID_ShowLineLabels].IntValue != 0;
            bool ShowPrices = ParamValues[ID_ShowLinePrices].IntValue != 0;
            DetectRects.Clear();
            // DetectRects is rebuilt on each draw from the segments and text drawn below.
            DetectRectLayer = Layer.Line;

            int i = 0;
            int day = 0;
            try
            {
                // With last-day-only set, the last real period and the added one are drawn.
                int startDay = ShowLastDayOnly ? periods.Count - 2 : 0;

                var xMin = XAxis.Minimum;
                var xMax = XAxis.Maximum;

                for (i = 0; i < NumberOfPivotLines; i++)
                {
                    if (ParamValues[10 + i].IntValue == 0) continue;
                    ParVal pv = ParamValues[ID_PivotLineColorThick + i];
                    Color color = UseColorHighlight ? SettingsSelectedColor : pv.ColorValue.GetColor(Parent.ColorSetID);
                    int width = pv.ExtraIntValue;
                    var style = (System.Drawing.Drawing2D.DashStyle)pv.Values[2].Int;

                    g.Pen.Width = highlightwidth(width);
                    // A temporary Pen only converts the dash style into a dash pattern, which is
                    // copied onto the chart pen; the solid style needs no pattern.
                    using (Pen p = new Pen(Color.White))
                    {
                        MTUtil.SetLineStyle(p, style);
                        g.Pen.Style = p.DashStyle;
                        if (p.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
                            g.Pen.DashPattern = p.DashPattern;
                    }

                    g.Pen.Color = color;

                    g.Font.Color = color;

                    for (day = startDay; day < periods.Count; day++)
                    {
                        PivotLine line = lines[day, i];
                        if (line.y < -1E10 || line.y > 1E10) continue;
                        // Periods are in time order, so the first one starting past the axis ends
                        // the loop, while ones ending before it are skipped.
                        if (line.xLeft >= xMax) break;
                        if (line.xRight < xMin) continue;
                        int start = XAxis.CalcXPosValue(Math.Max(line.xLeft, xMin));
                        int end = XAxis.CalcXPosValue(Math.Min(line.xRight, xMax));
                        // The added period's line runs to the right edge of the chart rectangle.
                        if (day == periods.Count - 1) end = CRect.Right;
                        int Y = YAxis.CalcYPosValue(line.y);
                        g.Line(start, Y, end, Y);
                        // Each segment gets a 7-pixel-high strip centred on it.
                        DetectRects.Add(new Rectangle(start, Y - 3, end - start, 7));

                        if (ShowLabels)
                        {
                            // The label, prefixed with the period letter, sits above the line at
                            // its left end.
                            var sz = g.MeasureString(g.Font, ShowPeriod + line.label);
                            int miny = Convert.ToInt32(Y - sz.Height);
                            g.TextOut(start + 1, Convert.ToInt32(Y - sz.Height), ShowPeriod + line.label);
                            DetectRects.Add(new Rectangle(start, miny, Convert.ToInt32(sz.Width), Y - miny));
                        }
                        if (ShowPrices)
                        {
                            // Stored values are negated when ShouldInvert is set, so the shown
                            // price is negated back.
                            var vl = ShouldInvert ? -line.y : line.y;
                            String vltxt = MTUtil.GetPriceValueString(vl, ShowSatoshi, true, MTUtil.NumericFormat(vl));
                            var sz = g.MeasureString(g.Font, vltxt);
                            // The price is right-aligned to the segment's end.
                            int minX = Convert.ToInt32(end - sz.Width);
                            int minY = Convert.ToInt32(Y - sz.Height);
                            g.TextOut(minX, minY, vltxt);
                            DetectRects.Add(new Rectangle(minX, minY, Convert.ToInt32(sz.Width), Y - minY));
                        }
                    }
                    // Resets the dash style so the next line starts solid.
                    g.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
                }
            }
            catch (Exception e)
            {
                // Drawing errors are reported with the line and period index reached; the method
                // returns false either way.
                MTErrorObj ndE;
                string extra = String.Format("Pivot Points Draw: lineNum={0}, day={1}, ", i, day);
                MTError.AddError(ndE = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, e, extra));
            }
            return false;
        }

        /// <summary>
        /// Left empty: values are computed for whole periods in Recalculate, not per candle.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, Candle candle, double interval, bool onCandle, bool FullRecalc)
        {
        }

        /// <summary>
        /// Computes line pivnum for period per from the previous period's high, low and close; per
        /// 0 has no previous period and is left unchanged. With H 110, L 90 and C 100 the pivot is
        /// 100, R1 110, R2 120, R3 130, R4 140, R5 150, S1 90, S2 80, S3 70, S4 60, S5 50, and TC
        /// and BC both 100.
        /// </summary>
        protected override void CalcPivot(ref PivotLine pline, int pivnum, int per)
        {
            if (per == 0) return;
            int per2 = System.Math.Max(per - 1, 0);
            Double pivot = (periods[per2].H + periods[per2].L + periods[per2].C) / 3.0;
            switch (pivnum)
            {
                case 0:
                    pline.y = pivot;
                    pline.label = "P";
                    break;
                case 1:
                    pline.y = 2 * pivot - periods[per2].L;
                    pline.label = "R1";
                    break;
                case 2:
                    pline.y = pivot + periods[per2].H - periods[per2].L;
                    pline.label = "R2";
                    break;
                case 3:
                    pline.y = 2 * pivot + periods[per2].H - 2 * periods[per2].L;
                    pline.label = "R3";
                    break;
                case 4:
                    pline.y = pivot * 3 + periods[per2].H - 3 * periods[per2].L;
                    pline.label = "R4";
                    break;
                case 12:
                    pline.y = pivot * 4 + periods[per2].H - 4 * periods[per2].L;
                    pline.label = "R5";
                    break;
                case 5:
                    pline.y = 2 * pivot - periods[per2].H;
                    pline.label = "S1";
                    break;
                case 6:
                    pline.y = pivot + periods[per2].L - periods[per2].H;
                    pline.label = "S2";
                    break;
                case 7:
                    pline.y = 2 * pivot + periods[per2].L - 2 * periods[per2].H;
                    pline.label = "S3";
                    break;
                case 8:
                    pline.y = pivot * 3 + periods[per2].L - 3 * periods[per2].H;
                    pline.label = "S4";
                    break;
                case 13:
                    pline.y = pivot * 4 + periods[per2].L - 4 * periods[per2].H;
                    pline.label = "S5";
                    break;
                case 9:
                    pline.y = 2 * pivot - (periods[per2].L + periods[per2].H) / 2;
                    pline.label = "TC";
                    break;
                case 10:
                    pline.y = (periods[per2].L + periods[per2].H) / 2;
                    pline.label = "BC";
                    break;
            }
            // Values are stored negated when ShouldInvert is set.
            if (ShouldInvert) pline.y = -pline.y;
        }

        public override int BarsNeededForAccurateValue()
        {
            return -1;
        }
        public override void Recalculate(List<Candle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Without candles, lines is cleared, which makes the drawing, scaling and trace
            // methods return early.
            if (candles == null)
            {
                lines = null;
                return;
            }

            bool ShowLastDayOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
            ShowPeriodLabel = ParamValues[100011] != null &&
                              ParamValues[100011].IntValue != 0;

            var per = (PivotPeriodType)ParamValues[100010].IntValue;

            // Without historical quotes, the earlier periods and lines are left as they were.
            if (PassedHistQuotes.Length == 0) return;
            int i;
            int isFirst;
            if (FullRecalc)
            {
                // Invalidates the trace cache, since line positions are about to change.
                CacheXCoord = -1;
                ShowPeriod = "";
                i = 0;
                periods.Clear();
                int day = PassedHistQuotes.Length - 1;
                // Walks the quotes from newest to oldest, consuming one period per pass.
                while (day >= 0)
                {
                    DateTime date = PassedHistQuotes[day].QuoteDateTime;
                    Int64 begin = 0;
                    // Default is resolved once, on the first pass: daily charts with a value below
                    // 5, and time charts with value 1, use monthly periods, all others yearly; per
                    // then keeps that choice for the later passes.
                    if (per == PivotPeriodType.Default)
                    {
                        per = PivotPeriodType.Yearly;
                        if (ShowPeriodLabel) ShowPeriod = "Y";

                        switch (PassedHistChartFreq.FreqType)
                        {
                            case MTChartFreqType.Days:
                                {
                                    if (PassedHistChartFreq.Value == 1)
                                    {
                                        per = PivotPeriodType.Monthly;
                                        if (ShowPeriodLabel) ShowPeriod = "M";
                                    }
                                    else if (PassedHistChartFreq.Value < 5)
                                    {
                                        per = PivotPeriodType.Monthly;
                                        if (ShowPeriodLabel) ShowPeriod = "M";
                                    }
                                    break;
                                }
                            case MTChartFreqType.Time:
                                {
                                    if (PassedHistChartFreq.Value == 1)
                                    {
                                        per = PivotPeriodType.Monthly;
                                        if (ShowPeriodLabel) ShowPeriod = "M";
                                    }
                                    break;
                                }
                        }
                    }
                    switch (per)
                    {
                        // Expiration spans run from the day after one expiration day found by
                        // FindDay to the day after the next, taking the pair on either side of the
                        // quote date.
                        case PivotPeriodType.Expiration:
                            {
                                DateTime expiration = date.FindDay(DayOfWeek.Friday, 3);
                                if (date > expiration)
                                {
                                    begin = (expiration.AddDays(1).Ticks) / TimeSpan.TicksPerDay;
                                    date = expiration.AddMonths(1).FindDay(DayOfWeek.Friday, 3).AddDays(1);
                                }
                                else
                                {
                                    date = expiration.AddDays(1);
                                    expiration = expiration.AddMonths(-1).FindDay(DayOfWeek.Friday, 3);
                                    begin = (expiration.AddDays(1).Ticks) / TimeSpan.TicksPerDay;
                                }
                                if (ShowPeriodLabel) ShowPeriod = "E";
                                break;
                            }
                        case PivotPeriodType.Monthly:
                            {
                                // begin is a day count; e.g. 14 March gives a period from 1 March
                                // up to 1 April.
                                begin = (new DateTime(date.Year, date.Month, 1).Ticks) / TimeSpan.TicksPerDay;
                                date = new DateTime(begin * TimeSpan.TicksPerDay).AddMonths(1);
                                if (ShowPeriodLabel) ShowPeriod = "M";
                                break;
                            }
                        case PivotPeriodType.Quarterly:
                            {
                                // Months map to quarters by integer division, e.g. May gives
                                // (4/3)*3+1 = 4, so the quarter runs from 1 April to 1 July.
                                begin = (new DateTime(date.Year, ((date.Month - 1) / 3) * 3 + 1, 1).Ticks) / TimeSpan.TicksPerDay;
                                date = new DateTime(begin * TimeSpan.TicksPerDay).AddMonths(3);
                                if (ShowPeriodLabel) ShowPeriod = "Q";
                                break;
                            }
                        case PivotPeriodType.Weekly:
                            {
                                // A date that falls on the week-start day opens its own week.
                                begin = date.FindLastDay(Indicator.StartOfWeekFromSettings).Ticks / TimeSpan.TicksPerDay;
                                date = new DateTime(begin * TimeSpan.TicksPerDay).AddDays(7);
                                if (ShowPeriodLabel) ShowPeriod = "W";
                                break;
                            }
                        case PivotPeriodType.SemiYearly:
                            {
                                // Halves work the same way, e.g. August gives (7/6)*6+1 = 7, so
                                // the half runs from 1 July to the next 1 January.
                                begin = (new DateTime(date.Year, ((date.Month - 1) / 6) * 6 + 1, 1).Ticks) / TimeSpan.TicksPerDay;
                                date = new DateTime(begin * TimeSpan.TicksPerDay).AddMonths(6);
                                if (ShowPeriodLabel) ShowPeriod = "Y/2";
                                break;
                            }
                        case PivotPeriodType.Yearly:
                            {
                                begin = new DateTime(date.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
                                date = new DateTime(begin * TimeSpan.TicksPerDay).AddYears(1);
                                if (ShowPeriodLabel) ShowPeriod = "Y";
                                break;
                            }
                    }
                    var period = new HistPeriod();
                    // Both bounds are converted to the millisecond units used by candle
                    // timestamps.
                    period.start = begin * TimeSpan.TicksPerDay / TimeSpan.TicksPerMillisecond;
                    period.end = date.Ticks / TimeSpan.TicksPerMillisecond;
                    // The newest quote in the span supplies the close; the loop below takes the
                    // oldest open and the widest high and low of the quotes whose QuoteDate is on
                    // or after begin.
                    period.O = PassedHistQuotes[day].Open;
                    period.H = PassedHistQuotes[day].High;
                    period.L = PassedHistQuotes[day].Low;
                    period.C = PassedHistQuotes[day].Close;
                    day--;
                    while (day >= 0 && PassedHistQuotes[day].QuoteDate >= begin)
                    {
                        period.O = PassedHistQuotes[day].Open;
                        period.H = System.Math.Max(period.H, PassedHistQuotes[day].High);
                        period.L = System.Math.Min(period.L, PassedHistQuotes[day].Low);
                        day--;
                    }
                    // Inserting at the front keeps periods oldest first.
                    periods.Insert(0, period);
                }
                // The added period has zero start and end and no high, low or close; the last real
                // period's values give it the lines for the current span.
                var lastperiod = new HistPeriod();
                // add fictional day to show last day pivots
                lastperiod.O = periods[periods.Count - 1].C;
                periods.Add(lastperiod);
                // One row of lines per period.
                lines = new PivotLine[periods.Count, NumberOfPivotLines];

            }
            else
            {
                // An incremental update merges the last quote into the last real period without
                // checking its date, and only that period and the added one are recomputed.
                HistPeriod p = periods[periods.Count - 2];
                var lastquote = PassedHistQuotes[PassedHistQuotes.Length - 1];
                p.C = lastquote.Close;
                p.H = System.Math.Max(p.H, lastquote.High);
                p.L = System.Math.Min(p.L, lastquote.Low);
                periods[periods.Count - 2] = p;
                i = periods.Count - 2;
            }

            // isFirst only moves forward across periods, so each candle search starts where the
            // previous one stopped.
            isFirst = 0;
            for (int day = i; day < periods.Count; day++)
            {
                var period = periods[day];
                if (FullRecalc)
                {
                    if (period.start != 0)
                    {
                        // Finds the first candle at or after the period start, leaving isFirst at
                        // candles.Count when there is none.
                        for (; isFirst < candles.Count; isFirst++)
                        {
                            if (period.start <= candles[isFirst].Timestamp && (isFirst == 0 || period.start > candles[isFirst - 1].Timestamp))
                            {
                                break;
                            }
                        }
                    }
                    else isFirst = candles.Count;
                    // An exact match, no match or the first candle puts the start just under half
                    // a bar before candle isFirst, and the added period starts where the previous
                    // one ends; otherwise the start is interpolated by time between candles
                    // isFirst-1 and isFirst, e.g. timestamps 1000 and 2000 at indexes 4 and 5 with
                    // start 1500 give 4.5.
                    if (!(isFirst != candles.Count && candles[isFirst].Timestamp != period.start) || isFirst == 0)
                    {
                        if (day == periods.Count - 1)
                            period.startX = periods[day - 1].endX;
                        else
                            period.startX = isFirst - 0.499;

                    }
                    else
                    {
                        double p = candles[isFirst - 1].Timestamp;
                        double nextp = candles[isFirst].Timestamp;
                        period.startX = isFirst - 1 + (period.start - p) / (nextp - p);
                    }

                    for (; isFirst < candles.Count; isFirst++)
                    {
                        if (period.end <= candles[isFirst].Timestamp && (isFirst == 0 || period.end > candles[isFirst - 1].Timestamp))
                        {
                            break;
                        }
                    }
                    // The added period ends 6000 bars past the search position so its lines reach
                    // past the last candle.
                    if (period.end == 0) period.endX = isFirst - 0.499 + 6000;
                    else if (!(isFirst != candles.Count && candles[isFirst].Timestamp != period.end) || isFirst == 0)
                    {
                        // The last real period may still be in progress, so its width is estimated
                        // as the largest of its own width and the two before it, and for yearly,
                        // quarterly and half-yearly spans also its current width scaled by full
                        // duration over elapsed time, e.g. 120 bars after half a year give 240.
                        // Under 75% of that estimate it runs 6000 bars on, otherwise it ends at
                        // the estimate.
                        if (day == periods.Count - 2)
                        {
                            period.endX = isFirst - 0.499;
                            double maxwidht = period.endX - period.startX;
                            if (day > 0) maxwidht = Math.Max(maxwidht, periods[day - 1].endX - periods[day - 1].startX);
                            if (day > 1) maxwidht = Math.Max(maxwidht, periods[day - 2].endX - periods[day - 2].startX);
                            if (per == PivotPeriodType.Yearly || per == PivotPeriodType.Quarterly || per == PivotPeriodType.SemiYearly)
                            {
                                var width = (period.end - period.start) * TimeSpan.TicksPerMillisecond;
                                var start = (period.start) * TimeSpan.TicksPerMillisecond;
                                var last = PassedHistQuotes[PassedHistQuotes.Length - 1].QuoteDateTime.Ticks;
                                var div = last - start;
                                var w = (period.endX - period.startX) * width / (last - start);
                                if (w > maxwidht) maxwidht = w;
                            }
                            if (period.endX - period.startX < maxwidht * 0.75) period.endX = period.startX + 6000;
                            else period.endX = period.startX + maxwidht;
                        }
                        else period.endX = isFirst - 0.499;

                    }
                    else
                    {
                        double p = candles[isFirst - 1].Timestamp;
                        double nextp = candles[isFirst].Timestamp;
                        // Interpolated by time, as for the start.
                        period.endX = isFirst - 1 + (period.end - p) / (nextp - p);
                    }
                    periods[day] = period;
                }
                // All lines of a period share its X span, which GetTraceValues and the drawing
                // rely on.
                for (int pp = 0; pp < NumberOfPivotLines; pp++)
                {
                    lines[day, pp].xLeft = period.startX;
                    lines[day, pp].xRight = period.endX;
                }
                for (int pp = 0; pp < NumberOfPivotLines; pp++)
                {
                    int prev = System.Math.Max(day - 1, 0);
                    // Each line takes its value from the previous period via CalcPivot.
                    CalcPivot(ref lines[day, pp], pp, day);
                }
            }
        }


    } //--- End CLASS Ind_PivotPointsHist




}
