/*
 * Draws vertical lines across the plot at a fixed number of minutes apart, aligned to each
 * session's start, on intraday charts. No per-bar values are computed: DoCalcAndPlaceValue,
 * SaveState and RestoreState are empty, and all the work happens in DrawCustomAfterSeries. That
 * method walks PassedOffsets to build VLines, a cached list of axis positions, and rebuilds it
 * only when the x-axis range changes. It then draws each line from the top to the bottom of the Y
 * axis and records a hit rectangle for it, and ClearState empties the cache so the next draw
 * rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using Steema.TeeChart.Styles;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_TimeTicks : Indicator
    {
        /// <summary>
        /// Not offered in paintbars, and HistOrIntraREF limits the indicator to intraday charts.
        /// </summary>
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "TimeTicks";
                header.Name = "Time Ticks";
                header.ShortName = "TTIck";
                header.CompiledType = typeof(Ind_TimeTicks);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Time Ticks - vertical lines every N minutes.";
                header.MoreInfoURL = null;
                header.CanBeUsedInPaintbar = false;
                return header;
            }
        }

        static public IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMain;
            }
        }

        static public IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public const int ID_Minutes = 1;	//ID for Param Value Structure
        public const int ID_Color = 100200;	//ID for Param Value Structure


        public Ind_TimeTicks()
        {

            IndParamCollection pdc = new IndParamCollection();

            // The value read into Minutes is a divisor in every alignment step; the lower bound of
            // 1 keeps it nonzero.
            pdc.Add(IndParamDef.NewIntegerSpinParam(Ind_TimeTicks.ID_Minutes,
                "Interval",
                1, 1440,   //Valid range
                30, 1, "000000"));                         //Default value, increments
             //want max = 60 * 24

            pdc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_TimeTicks.ID_Color, "Lines",
                (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = pdc;

            // No values are shown in the readout, because this indicator places no series values.
            ValueToShow = null;
            ColorForValueToShow = null;

        }

        override public string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        override public string ShortNameWithParams
        {
            get
            {
                return string.Format("^1TTIck({0})", ParamsString());
            }
        }

        /// <summary>
        /// Formats the integer parameter through FloatValue, so 30 prints as 30.
        /// </summary>
        override public string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return ParamValues[Ind_TimeTicks.ID_Minutes].FloatValue.ToString();
        }

        int Minutes = 0;
        protected override void SetValues()
        {

            Minutes = ParamValues[Ind_TimeTicks.ID_Minutes].IntValue;
        }

        override public void ClearState()
        {
            VLines.Clear();
            prevXMin = 0.0;
            prevXMax = 0.0;
        }

        protected override void RestoreState()
        {
        }

        protected override void SaveState()
        {
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
        }

        /// <summary>
        /// One tick line: XX is its position in axis units and X is its cached pixel x, which is -1
        /// until computed.
        /// </summary>
        struct VLine
        {
            public VLine(double XCoord)
            {
                XX = XCoord;
                X = -1;
            }
            public int X;
            public double XX;
        }
        List<VLine> VLines = new List<VLine>();
        /// <summary>
        /// The axis range the cache was built for; a different Minimum or Maximum at draw time
        /// triggers a rebuild.
        /// </summary>
        double prevXMin = 0.0;
        double prevXMax = 0.0;
        override public bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Series> series, System.Drawing.Rectangle CRect, bool align)
        {
            // Without period offsets there is nothing to align to, so nothing is drawn and the
            // standard image is kept.
            if (PassedOffsets == null || PassedOffsets.Length == 0)
              return false;
            // Hit rectangles are rebuilt on every draw, even when VLines comes from the cache.
            DetectRects.Clear();
            DetectRectLayer = Indicator.Layer.Line;

            try
            {
                double xStart = XAxis.Minimum;
                double xEnd = XAxis.Maximum;
                //for non session charts where some candles may be larger than a minute
                bool nonSessionLongCandles = xEnd > 10000000.0;

                // Rebuilding only when the range changes lets a plain repaint reuse the cached
                // positions.
                if (xStart != prevXMin || xEnd != prevXMax)
                {
                    prevXMin = xStart;
                    prevXMax = xEnd;
                    VLines.Clear();
                    int periodIdx = 0; long iStart, currStart;

                    // Picks the first period whose ChartFrom lies below the visible start; if none
                    // does, period 0 is used.
                    for (int p = 0; p < (PassedOffsets.Length); p++)
                    {
                        if (xStart > PassedOffsets[p].ChartFrom)
                        {//this gets pad on the execution day before chart1.StartDate. 
                            periodIdx = p;
                            break;
                        }
                    }
                    // Aligns ticks to the session start. Integer division counts the whole
                    // intervals from OrigFrom to OrigSessionStart, and stepping back that many
                    // intervals from the session start gives the first tick at or after OrigFrom.
                    // With Minutes 30 and a gap of 95 minutes (a minute being 60 * 10000000 in
                    // these fields), iStart is 3 and the first tick falls 5 minutes after
                    // OrigFrom. A tick landing exactly on OrigFrom moves one interval later, then
                    // Offset is added and the result is divided by 10000.
                    iStart = (PassedOffsets[periodIdx].OrigSessionStart - PassedOffsets[periodIdx].OrigFrom) / (60 * 10000000) / Minutes;
                    currStart = PassedOffsets[periodIdx].OrigSessionStart - iStart * Minutes * 60 * 10000000;
                    if (currStart == PassedOffsets[periodIdx].OrigFrom)
                        currStart += Minutes * 60 * 10000000L;
                    currStart = (currStart + PassedOffsets[periodIdx].Offset) / 10000;

                    // In this branch axis values are compared directly with the scaled tick times,
                    // and ticks advance one interval at a time until the visible end. Reaching a
                    // period's ChartTo moves to the next period and realigns the ticks to its
                    // session start.
                    if (nonSessionLongCandles)
                    {
                        while (currStart < xEnd)
                        {
                            if (currStart * 10000 >= PassedOffsets[periodIdx].ChartTo)
                            {
                                periodIdx++;
                                if (periodIdx >= PassedOffsets.Length)
                                {
                                    break;

                                }
                                iStart = (PassedOffsets[periodIdx].OrigSessionStart - PassedOffsets[periodIdx].OrigFrom) / (60 * 10000000) / Minutes;
                                currStart = PassedOffsets[periodIdx].OrigSessionStart - iStart * Minutes * 60 * 10000000;
                                if (currStart == PassedOffsets[periodIdx].OrigFrom)
                                    currStart += Minutes * 60 * 10000000L;
                                currStart = (currStart + PassedOffsets[periodIdx].Offset) / 10000;
                                continue;
                            }

                            // Ticks before the visible start are stepped over but not stored.
                            if (currStart >= xStart)
                                VLines.Add(new VLine(currStart));
                            currStart = currStart + Minutes * 60 * 10000000L / 10000;
                        }
                    }
                    else
                    {
                        // Otherwise the axis is in candle indexes, so each tick is placed by
                        // interpolating between candle timestamps. The search skips periods whose
                        // StartCandle is negative; if every period has one, no lines are built.
                        currStart = -1; int candleIdx = -1; //candleIdx must not start at 0 before we've set currStart
                        while (candleIdx < 0 && periodIdx < (PassedOffsets.Length))
                        {
                            candleIdx = PassedOffsets[periodIdx].StartCandle;
                            if (candleIdx < 0)
                                periodIdx++;
                        }
                        if (periodIdx < (PassedOffsets.Length))
                            while (candleIdx < PassedCandles.Count)
                            {
                                // Past this period's last candle: move to the next period and
                                // realign currStart to its session start, leaving candleIdx where
                                // it is.
                                if (candleIdx > PassedOffsets[periodIdx].EndCandle)
                                {
                                    periodIdx++;
                                    if (periodIdx >= PassedOffsets.Length)
                                    {
                                        break;
                                    }
                                    iStart = (PassedOffsets[periodIdx].OrigSessionStart - PassedOffsets[periodIdx].OrigFrom) / (60 * 10000000) / Minutes;
                                    currStart = PassedOffsets[periodIdx].OrigSessionStart - iStart * Minutes * 60 * 10000000;
                                    if (currStart == PassedOffsets[periodIdx].OrigFrom)
                                        currStart += Minutes * 60 * 10000000L;
                                    currStart = (currStart + PassedOffsets[periodIdx].Offset) / 10000;
                                    continue;
                                }
                                // The first tick is computed only after a period with a valid
                                // start candle has been found.
                                if (currStart == -1)
                                {
                                    iStart = (PassedOffsets[periodIdx].OrigSessionStart - PassedOffsets[periodIdx].OrigFrom) / (60 * 10000000) / Minutes;
                                    currStart = PassedOffsets[periodIdx].OrigSessionStart - iStart * Minutes * 60 * 10000000;
                                    if (currStart == PassedOffsets[periodIdx].OrigFrom)
                                        currStart += Minutes * 60 * 10000000L;
                                    currStart = (currStart + PassedOffsets[periodIdx].Offset) / 10000;
                                }

                                // Candles before the pending tick are skipped, so the tick is
                                // placed against the first candle at or after it.
                                if (PassedCandles[candleIdx].Timestamp < currStart)
                                {
                                    candleIdx++;
                                    continue;
                                }

                                double prevClose = 0.0;
                                // At a period's first candle there is no earlier candle to
                                // interpolate from, so prevClose stays 0 and currStart is
                                // realigned to this period.
                                if (candleIdx == PassedOffsets[periodIdx].StartCandle)
                                {
                                    iStart = (PassedOffsets[periodIdx].OrigSessionStart - PassedOffsets[periodIdx].OrigFrom) / (60 * 10000000) / Minutes;
                                    currStart = PassedOffsets[periodIdx].OrigSessionStart - iStart * Minutes * 60 * 10000000;
                                    if (currStart == PassedOffsets[periodIdx].OrigFrom)
                                        currStart += Minutes * 60 * 10000000L;
                                    currStart = (currStart + PassedOffsets[periodIdx].Offset) / 10000;
                                }
                                else
                                    prevClose = PassedCandles[candleIdx - 1].Timestamp;

                                //we need to find an interpolated candle index for currStart, paad on day before session start
                                double tmp = PassedCandles[candleIdx].Timestamp;
                                // Gives a fractional index between the previous candle and this
                                // one, by timestamp. With candleIdx 10, prevClose 1000, this
                                // timestamp 1600 and the tick at 1300, cIdx = 9 + 300/600 = 9.5.
                                double cIdx = candleIdx - 1 + (currStart - prevClose) / (tmp - prevClose);
                                // Ticks are produced in increasing index, so the first one past
                                // the visible end ends the scan.
                                if (cIdx > xEnd)
                                    break;  //break while (candleIdx < data.Count)
                                if (cIdx >= xStart)
                                    VLines.Add(new VLine(cIdx));
                                currStart = currStart + Minutes * 60 * 10000000L / 10000;

                                // The candle index advances after each placed tick, so each candle
                                // yields at most one line.
                                candleIdx++;
                            }

                    }
                }   

                //set colors
                Color c = UseColorHighlight ? SettingsSelectedColor : ParamValues[Ind_TimeTicks.ID_Color].ColorValue.GetColor(Parent.ColorSetID);
                int t = highlightwidth(ParamValues[Ind_TimeTicks.ID_Color].ExtraIntValue);
                g.Pen.Width = highlightwidth(t);
                // A temporary pen turns the stored dash style into a pattern the chart pen can
                // take, and is disposed right after.
                using (Pen col2 = new Pen(Color.White))
                {
                    MTUtil.SetLineStyle(col2, (DashStyle)ParamValues[Ind_TimeTicks.ID_Color].Values[2].Int);
                    g.Pen.Style = col2.DashStyle;
                    if (col2.DashStyle != DashStyle.Solid)
                        g.Pen.DashPattern = col2.DashPattern;
                }
                g.Pen.Color = c;
                
                //draw the lines
                int xclose = 0;
                //if all the lines are outside the chart, just calc their xpos - if at least one is inside, calc all of their xpos
                if (VLines.Count > 0)
                {
                    // Samples the first, last and middle lines. If all three still map to their
                    // cached pixel x, the cached positions are reused; otherwise every line is
                    // recomputed.
                    VLine Vline = VLines[0];
                    int tmpx = XAxis.CalcXPosValue((double)Vline.XX);
                    if (tmpx == Vline.X)
                        xclose++;
                    Vline = VLines[VLines.Count - 1];
                    tmpx = XAxis.CalcXPosValue((double)Vline.XX);
                    if (tmpx == Vline.X)
                        xclose++;
                    Vline = VLines[VLines.Count / 2];
                    tmpx = XAxis.CalcXPosValue((double)Vline.XX);
                    if (tmpx == Vline.X)
                        xclose++;
                }
                int top = YAxis.CalcYPosValue((double)YAxis.Maximum);
                int bottom = YAxis.CalcYPosValue((double)YAxis.Minimum);
                int s = VLines.Count;
                for (int c1 = 0; c1 < s; c1++)
                {
                    VLine line = VLines[c1];
                    // Lines not yet placed have X of -1 and are always computed; the updated
                    // struct is written back because the list holds copies.
                    if (line.X == -1 || xclose < 3)
                    {  //not calculated before (new line) or this is a range that is already drawn, so we need to recalc
                        int x = XAxis.CalcXPosValue((double)line.XX);
                        line.X = x;
                        VLines[c1] = line;
                    }
                    g.MoveTo(line.X, top);
                    g.LineTo(line.X, bottom);
                    // The hit rectangle is 7 pixels wide, centered on the line, and spans the full
                    // plot height.
                    DetectRects.Add(new Rectangle(line.X - 3, top, 7, bottom - top + 1));
                }
                // Resets the shared pen so later drawing starts from width 1 and a solid style.
                g.Pen.Width = 1;
                g.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            catch (Exception e)
            {
                // Any failure is logged with high severity instead of propagating, and drawing
                // stops at that point.
                MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log,
                    string.Format("{0}", e.Message),
                    null,            //error string params
                    e,               //exception
                    "Time Ticks Draw");           //options fields
                MTError.AddError(errobj);
            }

            return false; //backup in case of error, we want the standard chart image in that case;
        }

        override public void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Only the base recalculation runs; the lines depend on the axis range at draw time,
            // not on per-bar values.
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
