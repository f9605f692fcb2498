/*
 * Draws one horizontal line segment per calendar period (week, month, quarter, year,
 * option-expiration cycle, or the whole history) over the main chart, at a price taken from that
 * period's quotes or from a fixed value. Recalculate groups PassedHistQuotes into HistPeriod
 * aggregates (OHLC, volume, volume×close). It maps each period's start and end times to fractional
 * candle indexes, and CalcHorizLine fills the matching HLine. DrawCustomAfterSeries paints the
 * segments and GetMinMaxY widens the y scale. GetTraceValues reports a line's value at an x
 * coordinate through a small locked cache. periods and lines share indexes, so lines must be
 * rebuilt whenever a full recalc rebuilds periods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Drawing;
using System.Linq;

using System.Globalization;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Drawing.Drawing2D;
namespace PRIRONOR.Charting
{
    /// <summary>
    /// The static ...REF members are declared with new, so they hide the base members and are
    /// reached through the type name, not through virtual dispatch.
    /// </summary>
    [System.Serializable()]
    public class Ind_HorizontalLineHist : Indicator
    {
        
        /// <summary>
        /// Builds a fresh header on every read; its single value name matches the one-slot
        /// ValueToShow array set up in the constructor.
        /// </summary>
        public static new IndFileHeader CurrentIndFileHeaderREF { get { IndFileHeader h = new IndFileHeader();
                h.ID = "HorizontalLineHist";
                h.Name = "Horizontal Line";
                h.ShortName = "HLine";
                h.CompiledType = typeof(Ind_HorizontalLineHist);
                h.Version = new Version(1, 0, 0, 0);
                h.ValueNames = new List<string>{"Line"}; 
                
                
                return h; } }
        public static new IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static new IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.HistOnly; } }
        /// <summary>
        /// One drawable segment: xLeft and xRight are fractional candle indexes on the x axis, and
        /// y is a price. y may be negated when inverted, or set to 1e20 so the drawing code skips
        /// it.
        /// </summary>
        protected struct HLine
        {
            public double xLeft;
            public double xRight;
            public double y;
            public string label;
        }
        /// <summary>
        /// The ordinals 0–18 must stay equal to the HLineValues combo ids, because the stored
        /// ID_Value integer is cast straight to this enum.
        /// </summary>
        public enum HLINEValue { AbsoluteValue
            , Open
            , Close
            , Last
            , High
            , Low
            , PrevOpen
            , PrevClose
            , PrevHigh
            , PrevLow
            , TotalHigh
            , TotalLow
            , HLAvg
            , PrevHLAvg
        , VWAP,VWAPplusMDP,VWAPminusMDP,VWAPplusPrevMDP,VWAPminusPrevMDP
        }
      
        /// <summary>
        /// Keys into ParamValues. ID_ColorThick carries the colour, the thickness (ExtraIntValue)
        /// and the dash style (Values[2]).
        /// </summary>
        public const int ID_ShowLastDayOnly = 1;        
        public const int ID_ShowLineLabels = 2;
        public const int ID_ShowLinePrices = 3;
        public const int ID_Value = 4;
        public const int ID_Period = 5;
        public const int ID_AbsValue = 6; 
        public const int ID_ColorThick = 100200;

        static IndComboItem[] HLineValues = new IndComboItem[] { new IndComboItem(0, "Absolute Value"), new IndComboItem(1, "Period Open"), new IndComboItem(2, "Period Close")
        ,new IndComboItem(3, "Last Value")
        , new IndComboItem(4, "Period High")
        , new IndComboItem(5, "Period Low")
        , new IndComboItem(6, "Prev. Period Open")
        , new IndComboItem(7, "Prev. Period Close")
        ,new IndComboItem(8, "Prev. Period High")
        , new IndComboItem(9, "Prev. Period Low")
        
        ,new IndComboItem(10, "Total High")
        , new IndComboItem(11, "Total Low")
        , new IndComboItem(12, "(H+L)/2")
        , new IndComboItem(13, "(Prev.H+Prev.L)/2")
        , new IndComboItem(14, "VWAP")
        , new IndComboItem(15, "VWAP+MPP")
        , new IndComboItem(16, "VWAP-MPP")
        , new IndComboItem(17, "VWAP+Prev. MPP")
        , new IndComboItem(18, "VWAP-Prev. MPP")
        };
        /// <summary>
        /// Combo ids follow PeriodValue ordinals (Weekly 0, Monthly 1, Yearly 2, All 3, Quarterly
        /// 4, Expiration 5), not list position, so the display order differs from the stored
        /// values.
        /// </summary>
        static IndComboItem[] PeriodValues = new IndComboItem[] { new IndComboItem(0, "Weekly"), new IndComboItem(1, "Monthly"), new IndComboItem(5, "Opt. Expiration"),new IndComboItem(4, "Quarterly"), new IndComboItem(2, "Yearly"), new IndComboItem(3, "All") };

        /// <summary>
        /// Aggregate of the quotes in one period. start and end are milliseconds (Ticks/10000),
        /// comparable to candle Timestamp. volprice sums volume×close, so volprice/vol is a
        /// close-weighted VWAP. firstvol is the volume of the period's newest quote, which the
        /// incremental update replaces.
        /// </summary>
        protected struct HistPeriod
        {
            public Int64 start;
            public Int64 end;
            public double startX;
            public double endX;
            public double O, H, L, C;
            public double volprice;
            public double vol, firstvol;
        }
        /// <summary>
        /// Extremes over all hist quotes: reset to MinValue/MaxValue on a full recalc, then only
        /// widened by incremental updates.
        /// </summary>
        public double TotalHigh = 0;
        public double TotalLow = 0;

        /// <summary>
        /// Parallel to periods (lines[p] belongs to periods[p]); null means nothing is computed,
        /// and the drawing, scaling and trace methods then do nothing.
        /// </summary>
        protected HLine[] lines = null;
        protected int totalNumDays = 0;
        protected int lastDayStart = 0;
        public enum PeriodValue { Weekly, Monthly, Yearly, All, Quarterly, Expiration };
        protected List<HistPeriod> periods = new List<HistPeriod>();
        private int numdays = 0;
        /// <summary>
        /// y of the last line the draw loop reached on the previous paint, used to report whether
        /// the drawn value changed.
        /// </summary>
        private double lastvalue = 0;
        /// <summary>
        /// Registers the parameters. The absolute value's ±1e10 range matches the ±1e10 filter used
        /// when drawing and scaling, so the 1e20 marker always falls outside it.
        /// </summary>
        public Ind_HorizontalLineHist()
        {
            IndParamCollection pc = new IndParamCollection();


            pc[100003].DefaultValue.BooleanValue = false;
            pc.Add(IndParamDef.NewComboBoxParam(ID_Period, "Period", 0, PeriodValues, true));
            pc.Add(IndParamDef.NewComboBoxParam(ID_Value, "Value", 0, HLineValues, true));
            pc.Add(IndParamDef.NewFloatSpinParam(ID_AbsValue, "Absolute Value", -10000000000, 10000000000, 0, 1, "456.025", true));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Period", 0, true));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 0, false));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));

            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid));
            ParamDefinitions = pc;
            // One output slot; Recalculate leaves the last period's y in it, coloured from
            // ID_ColorThick.
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
            ColorForValueToShow[0] = ID_ColorThick;
        }
        /// <summary>
        /// Label fragment for a value choice. AbsoluteValue gives "-" because callers put the
        /// formatted number there instead, and any integer outside the enum gives "???".
        /// </summary>
        string ShortDesc(HLINEValue val)
        {
            switch (val)
            {
                case HLINEValue.AbsoluteValue: return "-";
                case HLINEValue.Open: return "Open";
                case HLINEValue.Close: return "Close";
                case HLINEValue.Last: return "Last";
                case HLINEValue.High: return "High";
                case HLINEValue.Low: return "Low";
                case HLINEValue.PrevOpen: return "POpen";
                case HLINEValue.PrevClose: return "PClose";
                case HLINEValue.PrevHigh: return "PHigh";
                case HLINEValue.PrevLow: return "PLow";
                case HLINEValue.TotalHigh: return "TotHigh";
                case HLINEValue.TotalLow: return "TotLow";
                case HLINEValue.HLAvg: return "(H+L)/2";
                case HLINEValue.PrevHLAvg: return "(PH+PL)/2";

                

                case HLINEValue.VWAP: return "VWAP";
                case HLINEValue.VWAPplusMDP: return "VWAP+MPP";
                case HLINEValue.VWAPminusMDP: return "VWAP-MPP";
                case HLINEValue.VWAPplusPrevMDP: return "VWAP+PMPP";
                case HLINEValue.VWAPminusPrevMDP: return "VWAP-PMPP";
                default: return "???";
             }
        }
        /// <summary>
        /// Value 0 (AbsoluteValue) shows the number formatted with group separators in the current
        /// culture; any other choice shows its ShortDesc text.
        /// </summary>
        public override string LongNameWithParams
        { 
            get
            {
                int value = (int)ParamValues[ID_Value].IntValue;
                string longstring = null;
                if (value == 0)
                {
                    longstring = ParamValues[ID_AbsValue].FloatValue.ToString("###,###,###.####", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    longstring= ShortDesc((HLINEValue)value) ;
                }
                return string.Format("Horizontal Line({0})", longstring);
            }
        }
        /// <summary>
        /// Same choice as LongNameWithParams in the shorter HL(...) form; both branches keep the
        /// "^1" prefix.
        /// </summary>
        public override string ShortNameWithParams
        {
            get
            {
                int value = (int)ParamValues[ID_Value].IntValue;
                string longstring = null;

                if (value == 0)
                {
                    longstring = string.Format("^1HL({0})", ParamValues[ID_AbsValue].FloatValue.ToString("###,###,###.####", System.Globalization.CultureInfo.CurrentCulture));
                }
                else
                {
                    longstring = "^1" + ShortDesc((HLINEValue)value);
                }

                return longstring;
            }
        }
        /// <summary>
        /// Returns an empty string for every culture.
        /// </summary>
        public override string ParamsString(CultureInfo culture=null)
        {
            return "";
        }
        protected override void SetValues()
        {
        }

        /// <summary>
        /// Drops only lines; periods is kept. Drawing, scaling and tracing stay inactive until a
        /// full Recalculate rebuilds lines.
        /// </summary>
        public override void ClearState()
        {
            lines = null;
        }

        protected override void RestoreState()
        {
        }

        protected override void SaveState()
        {
        }
        

        /// <summary>
        /// Left empty: all values are produced in Recalculate, not per candle.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle,bool FullRecalc)
        {
            
        }
        /// <summary>
        /// Cache for GetTraceValues, read and written under CacheLock. CachedDay is an index into
        /// lines, or -1 when the last lookup found no value.
        /// </summary>
        private double CacheXCoord = 0;
        private int CachedIndex = 0;
        private Indicator.TraceValue[] CachedResult = null;
        private object CacheLock = new object();
        private int CachedDay = 0;
        /// <summary>
        /// Returns true only when v (the y of the last line the loop reached, including lines
        /// skipped for range) differs from the previous paint's value. v is assigned before the
        /// range checks, so a line that triggers the break still sets it.
        /// </summary>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            if (lines == null)
                return false;



            // Hit rectangles are rebuilt on every paint, so stale segments cannot be selected.
            DetectRects.Clear();
            DetectRectLayer = Indicator.Layer.First;
            numdays = periods.Count;
            // While either of the base parameters 100001 or 100006 is set, nothing is drawn and
            // false is returned.
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return false;
            double v = 0;

            bool showOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
            bool showLabels = ParamValues[ID_ShowLineLabels].IntValue != 0;
            bool showPrices = ParamValues[ID_ShowLinePrices].IntValue != 0;
            try
            {


                int startday = showOnlyLast ? numdays - 1 : 0;
                double xmin =  XAxis.Minimum;
                double xmax =  XAxis.Maximum;
                 
                
                ParVal pv1 = ParamValues[ID_ColorThick];
                // Precedence: the highlight colour, then black for scans, then the configured
                // colour for the parent's colour set.
                Color coLine = UseColorHighlight ? SettingsSelectedColor : (IsForScan ? Color.Black : pv1.ColorValue.GetColor(Parent.ColorSetID));
                int w = highlightwidth(pv1.ExtraIntValue);
                g.Pen.Width = w;
                // This temporary pen only translates the stored dash style into DashStyle and
                // DashPattern, which are copied into g.Pen before it is disposed; a custom pattern
                // is copied only for non-solid styles.
                using (Pen P = new Pen( Color.White))
                {
                    PRIRONOR.Shared.MTUtil.SetLineStyle(P, (DashStyle)pv1.Values[2].Int);
                    g.Pen.Style = P.DashStyle;
                    if (P.DashStyle != DashStyle.Solid)
                        g.Pen.DashPattern = P.DashPattern;
                }
                g.Pen.Color = coLine;
                g.Font.Color = coLine;
                for (int i = startday; i < numdays; i++)
                {
                    HLine curline = lines[i];
                    v = curline.y;
                    // Skips values outside ±1e10, including the 1e20 (or, when inverted, -1e20)
                    // marker CalcHorizLine puts on zero results.
                    if (curline.y < -10000000000 || curline.y > 10000000000)
                    {
                        continue;
                    }
                    // periods are chronological, so every later line also starts past the visible
                    // range and the loop can stop.
                    if (curline.xLeft >= xmax)
                    {

                         break;
                    }
                    if (curline.xRight <= xmin)
                    {

                        continue;
                    }
                    // Clips the segment to the visible x range before converting it to pixels.
                    int xl = XAxis.CalcXPosValue(Math.Max(curline.xLeft, xmin));

                    int xr = XAxis.CalcXPosValue(Math.Min(curline.xRight, xmax));
                    // The newest period always runs to the chart rectangle's right edge, whatever
                    // its xRight.
                    if (i == numdays - 1)
                        xr = CRect.Right;
                    int yp = YAxis.CalcYPosValue((curline.y));
                
                    g.Line(xl, yp, xr, yp);


                    // 6-pixel-tall hit band centred on the line.
                    DetectRects.Add(new Rectangle(xl, yp - 3, xr - xl + 1, 6));
                    if (showLabels)
                    {
                        SizeF szl = g.MeasureString(g.Font, curline.label);
                        
                        // Right-aligns the label to the segment end, just above the line with half
                        // a pen width of clearance; e.g. yp=200, text height 14, w=2 gives t=185.
                        int l = Convert.ToInt32(xr - szl.Width);
                        int t = Convert.ToInt32(yp - szl.Height) - w/2;
                        g.TextOut(l, t, curline.label);
                        DetectRects.Add(new Rectangle(l, t, Convert.ToInt32(szl.Width), yp - t+1));
                    }
                    if (showPrices)
                    {
                        // The price text sits at the segment's left end, at the same height as the
                        // label.
                        string strPrice = PRIRONOR.Shared.MTUtil.GetPriceValueString( curline.y, ShowSatoshi, true, PassedFormatString);
                        SizeF szl = g.MeasureString(g.Font, strPrice);

                        int t = Convert.ToInt32(yp - szl.Height) - w / 2;
                        g.TextOut(xl + 1, t, strPrice);
                        DetectRects.Add(new Rectangle(xl + 1, t, Convert.ToInt32(szl.Width), yp - t+1));
                    }
                }


                // Resets to solid so later drawing on the shared Graphics3D does not inherit the
                // dash.
                g.Pen.Style = DashStyle.Solid;
              }
            catch (Exception ex)
            {
            
                // Errors are logged at low severity and not rethrown; the change check below still
                // runs with whatever v was reached.
                PRIRONOR.Util.MTErrorObj err = new PRIRONOR.Util.MTErrorObj(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Low, PRIRONOR.Util.MTErrorObj.Actions.Log,
                    string.Format("{0}", ex.Message), null, ex,"Hor line Draw");
                PRIRONOR.Util.MTError.AddError(err);
               
            }
            if (v != lastvalue)
            {
                lastvalue = v;
                return true;


            }
            return false;
        }

        /// <summary>
        /// Widens min/max with each visible line's y only while parameter 100002 is nonzero, using
        /// the drawing skip rules. The left test uses xmin + 0.51, so a line ending within about
        /// half a bar after xmin is ignored; e.g. xmin=10, xRight=10.5 is skipped.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            if (lines == null)
                return;
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return;
            numdays = periods.Count;
            int startday = ParamValues[ID_ShowLastDayOnly].IntValue != 0 ? numdays - 1 : 0;
            bool repositionOnScale = ParamValues[100002].IntValue != 0;
            if (repositionOnScale)
            {

                for (int i = startday; i < numdays; i++)
                {
                    HLine curline = lines[i];
                    if (curline.y < -10000000000 || curline.y > 10000000000)
                    {
                        continue;
                    }
                    if (curline.xLeft >= xmax)
                    {
                        break;
                    }
                    if (curline.xRight <= xmin + 0.51)
                    {
                        continue;
                    }
                    min = Math.Min(min, curline.y);
                    max = Math.Max(max, curline.y);
                }
            }
        }
        /// <summary>
        /// First tries the cache: for the same XCoord and AddIndex with a valid CachedDay it
        /// refreshes y from lines, so recalculated values show. Otherwise it only computes for
        /// paint bars, and returns null while labels or prices are shown.
        /// </summary>
        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {

            lock (CacheLock)
            {
                if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedResult != null && CachedResult.Length > 0 && CachedDay >-1 && lines != null && CachedDay < lines.Length)
                {
                    CachedResult[0].value = lines[CachedDay].y;
                    return CachedResult.ToArray();
                }
            }
            if (!ForPaintbar)
                return null;
            Indicator.TraceValue[] tr = null;

            if (lines == null)
                return tr;
            if (!ForPaintbar  && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue))
                return null;
            if (ParamValues[ID_ShowLineLabels].IntValue != 0 || ParamValues[ID_ShowLinePrices].IntValue != 0)
                return null;
            numdays = periods.Count;
            int startday = ParamValues[ID_ShowLastDayOnly].IntValue != 0 ? numdays - 1 : 0;
            int day = -1;
            // Searches newest to oldest for the period containing XCoord, then takes the line
            // AddIndex periods earlier. E.g. XCoord in period 5 with AddIndex 1 returns
            // lines[4].y; with AddIndex 6 the result is null and day stays -1.
            for (int i = numdays - 1; i >= startday; i--)
            {

                if (XCoord >= lines[i].xLeft && XCoord <= lines[i].xRight)
                {
                    if (i - AddIndex >= 0)
                    {
                        tr = new Indicator.TraceValue[1];
                        tr[0].value = lines[i - AddIndex].y;
                        tr[0].color = IsForScan ? Color.Black : ParamValues[ID_ColorThick].ColorValue.GetColor(Parent.ColorSetID);

                        day = i - AddIndex;

                    }
                    break;
                }

            }
            // Records the lookup even when it failed (CachedDay -1 forces a miss next time);
            // CachedResult is replaced only by a non-null result and stored as a copy.
            lock (CacheLock)
            {
                CachedDay = day;
                CacheXCoord = XCoord;
                CachedIndex = AddIndex;
                if (tr!=null)
                    CachedResult = tr.ToArray();
                return tr;
            }
        }

        public override int BarsNeededForAccurateValue()
        {
            return -5;

        }

        /// <summary>
        /// Sets pline.y from the chosen value for period per. prev is clamped to 0, so period 0's
        /// "previous" values come from period 0 itself.
        /// </summary>
        protected virtual void CalcHorizLine(ref HLine pline, int per)
        {
            int prev = Math.Max(per - 1, 0);
            HLINEValue v = (HLINEValue)ParamValues[ID_Value].IntValue;
           
            pline.label = ShortDesc(v);

            double oldy = pline.y;
            switch (v)
            {
                case HLINEValue.AbsoluteValue:
                    pline.label = LongNameWithParams;
                    pline.y = ParamValues[ID_AbsValue].FloatValue;
                    break;
                case HLINEValue.Open:
                    pline.y = periods[per].O;
                    break;
                case HLINEValue.Close:
                    pline.y = periods[per].C;
                    break;
                case HLINEValue.Last:
                    // Every line gets the newest period's close; Recalculate forces
                    // PeriodValue.All for this choice, so there is one period.
                    pline.y = periods[periods.Count-1].C;
                    break;
                case HLINEValue.High:
                    pline.y = periods[per].H;
                    break;
                case HLINEValue.Low:
                    pline.y = periods[per].L;
                    break;
                case HLINEValue.PrevOpen:
                    pline.y = periods[prev].O;
                    break;
                case HLINEValue.PrevClose:
                    pline.y = periods[prev].C;
                    break;
                case HLINEValue.PrevHigh:
                    pline.y = periods[prev].H;
                    break;
                case HLINEValue.PrevLow:
                    pline.y = periods[prev].L;
                    break;
                case HLINEValue.TotalHigh:
                    pline.y = TotalHigh;
                    break;
                case HLINEValue.TotalLow:
                    pline.y = TotalLow;
                    break;
                case HLINEValue.HLAvg:
                    pline.y = (periods[per].H + periods[per].L) / 2;
                    break;
                case HLINEValue.PrevHLAvg:
                    pline.y = (periods[prev].H + periods[prev].L) / 2;
                    break;
                case HLINEValue.VWAP:
                    // Zero volume gives 0 here, which the check below turns into the hidden 1e20
                    // marker.
                    pline.y = periods[per].vol>0?periods[per].volprice/periods[per].vol:0;
                    break;
                case HLINEValue.VWAPplusMDP:
                    // Half the period's range added to VWAP; e.g. volprice 1000, vol 10 and H 110,
                    // L 90 give 100 + 10 = 110.
                    pline.y = (periods[per].vol > 0 ? periods[per].volprice / periods[per].vol : 0) + (periods[per].H - periods[per].L) / 2;
                    break;
                case HLINEValue.VWAPminusMDP:
                    pline.y = (periods[per].vol > 0 ? periods[per].volprice / periods[per].vol : 0) - (periods[per].H - periods[per].L) / 2;
                    break;
                case HLINEValue.VWAPplusPrevMDP:
                    pline.y = (periods[per].vol > 0 ? periods[per].volprice / periods[per].vol : 0) + (periods[prev].H - periods[prev].L) / 2;
                    break;
                case HLINEValue.VWAPminusPrevMDP:
                    pline.y = (periods[per].vol > 0 ? periods[per].volprice / periods[per].vol : 0) - (periods[prev].H - periods[prev].L) / 2;
                    break;
            }
              


            // A zero result for any period-based choice is treated as missing and pushed outside
            // the ±1e10 drawing and scaling window; a zero absolute value stays drawable.
            if (pline.y == 0 && v != HLINEValue.AbsoluteValue)
                pline.y = 1e+20;
            // Inversion runs after the marker check, so a hidden line becomes -1e20 and stays
            // filtered.
            if (ShouldInvert)
                pline.y = -pline.y;
            if (oldy != pline.y)
                SetXClipPoint = -1;
        }
        /// <summary>
        /// Null candles clear lines; empty hist quotes leave the previous state untouched. A full
        /// recalc rebuilds periods and lines, while an incremental one only refreshes the last
        /// period from the newest quote.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            if (candles == null)
            {

                lines = null;
                return;
            }
            bool showOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
            PeriodValue per = (PeriodValue)ParamValues[ID_Period].IntValue;
            // "Last" needs one all-history period, so the Period choice is overridden.
            if (ParamValues[ID_Value].IntValue == (int)HLINEValue.Last)
                per = PeriodValue.All;
            if (PassedHistQuotes.Length == 0) {
                return;
            }
            int curperiod = 0;
            DateTime curdate;
            if (FullRecalc)
            {
                CacheXCoord = 0;

                curperiod = 0;
                periods.Clear();

                // Walks quotes from newest to oldest. The newest quote of each group fixes the
                // period bounds: startday is a whole-day count (Ticks divided by ticks per day)
                // and curdate becomes the exclusive end date.
                int i= PassedHistQuotes.Length-1; 
                TotalHigh = double.MinValue;
                TotalLow = double.MaxValue;
                while (i >= 0)
                {
                    curdate = PassedHistQuotes[i].QuoteDateTime;
                    HistPeriod p;
                    TotalHigh = Math.Max(TotalHigh, PassedHistQuotes[i].High);
                    TotalLow = Math.Min(TotalLow, PassedHistQuotes[i].Low);
                   
                    Int64 startday = 0;
                    switch (per)
                    {
                        case PeriodValue.Expiration:
                            // Uses the Friday that DateTimeHelper.FindDay returns for the quote's
                            // month. A quote after it belongs to the cycle running to the day
                            // after next month's Friday; otherwise the cycle runs from the day
                            // after last month's Friday to the day after this month's.
                            DateTime firstfriday = DateTimeHelper.FindDay(curdate, DayOfWeek.Friday, 3);
                            if (curdate > firstfriday)
                            {
                                startday = firstfriday.AddDays(1).Ticks / (10000000l * 60 * 60 * 24);
                                curdate = DateTimeHelper.FindDay(firstfriday.AddMonths(1), DayOfWeek.Friday, 3).AddDays(1);
                            }
                            else
                            {
                                curdate = firstfriday.AddDays(1);
                                firstfriday = DateTimeHelper.FindDay(firstfriday.AddMonths(-1), DayOfWeek.Friday, 3);
                                startday = firstfriday.AddDays(1).Ticks / (10000000l * 60 * 60 * 24);
                            }
                            break;

                        case PeriodValue.Monthly:
                            // E.g. a quote on the 17th gives a period from the 1st of its month to
                            // the 1st of the next month.
                            startday = new DateTime(curdate.Year, curdate.Month, 1).Ticks /( 10000000l * 60*60*24);
                            curdate = new DateTime(startday * (24 * 3600*10000000l)).AddMonths(1);
                            break;
                        case PeriodValue.Quarterly:
                            // Rounds the month down to the quarter's first month; e.g. month 8
                            // gives ((8-1)/3)*3+1 = 7.
                            startday = new DateTime(curdate.Year, ((curdate.Month - 1)/3)*3+1, 1).Ticks / (10000000l * 60 * 60 * 24);
                            curdate = new DateTime(startday * (24 * 3600 * 10000000l)).AddMonths(3);
                            break;
                        case PeriodValue.Weekly:
                            // Steps back to the configured week-start day on or before the quote's
                            // date, so a quote on that day opens its own week. The period end is 7
                            // days after the start.
                            startday = DateTimeHelper.FindLastDay(curdate, StartOfWeekFromSettings).Ticks / (10000000l * 60 * 60 * 24);
                            curdate = new DateTime(startday * (24 * 3600 * 10000000l)).AddDays(7);
                            break;
                        case PeriodValue.Yearly:
                            startday = new DateTime(curdate.Year, 1, 1).Ticks / (10000000l * 60 * 60 * 24);
                            curdate = new DateTime(startday * (24 * 3600 * 10000000l)).AddYears(1);
                            break;
                        case PeriodValue.All:
                            // Starts at the oldest quote and ends a year after the newest, so the
                            // inner loop absorbs every quote into a single period.
                            startday = PassedHistQuotes[0].QuoteDateTime.Ticks / (10000000l * 60 * 60 * 24);
                            curdate = curdate.AddYears(1);
                            break;
                    }
                    p = new HistPeriod();

                    // Converts the day count back to milliseconds to match the candle Timestamp
                    // units used below.
                    p.start =  startday *24 * 3600*10000000l/10000;//miliseconds
                    p.end = curdate.Ticks/10000;
                    
                    
                    p.O = PassedHistQuotes[i].Open;
                    p.H = PassedHistQuotes[i].High;
                    p.L = PassedHistQuotes[i].Low;
                    p.C = PassedHistQuotes[i].Close;
                    p.vol = PassedHistQuotes[i].Volume;
                    p.firstvol = p.vol;
                    p.volprice = PassedHistQuotes[i].Volume * PassedHistQuotes[i].Close;
                    i--;
                    // Absorbs older quotes while they fall on or after the period's start day.
                    // Open is overwritten each time, so it ends as the oldest quote's open, while
                    // Close stays the newest quote's close.
                    while (i >=0 && PassedHistQuotes[i].QuoteDate >= startday)
                    {
                        p.O = PassedHistQuotes[i].Open;

                        p.H = Math.Max(p.H, PassedHistQuotes[i].High);
                        p.L = Math.Min(p.L, PassedHistQuotes[i].Low);
                        p.vol += PassedHistQuotes[i].Volume;
                        p.volprice += PassedHistQuotes[i].Volume * PassedHistQuotes[i].Close;
                        i--;
                    }
                    // Inserting at the front keeps periods in chronological order even though the
                    // walk runs backwards.
                    periods.Insert(0, p);
                    
                }
                lines = new HLine[periods.Count];


            }
            else
            {
                // New periods are created only by a full recalc; this branch only rewrites the
                // last one.
                if (periods.Count == 0)
                    return;
                int i = PassedHistQuotes.Length - 1;

                TotalHigh = Math.Max(TotalHigh, PassedHistQuotes[i].High);
                TotalLow = Math.Min(TotalLow, PassedHistQuotes[i].Low);
                    HistPeriod p = periods[periods.Count - 1];
                // Swaps the newest quote's old contribution for its new one; e.g. vol 1000,
                // firstvol 100, C 50, volprice 50000, new quote vol 120 close 51 gives vol 1020
                // and volprice 50000 - 5000 + 6120 = 51120.
                p.vol = p.vol - p.firstvol + PassedHistQuotes[i].Volume;
                p.volprice = p.volprice - p.C * p.firstvol + PassedHistQuotes[i].Close * PassedHistQuotes[i].Volume;
                p.firstvol = PassedHistQuotes[i].Volume;
                p.C = PassedHistQuotes[i].Close;
                p.H = Math.Max(p.H, PassedHistQuotes[i].High);
                p.L = Math.Min(p.L, PassedHistQuotes[i].Low);
                periods[periods.Count - 1] = p;
                curperiod = periods.Count - 1;
            }

            int day = 0;
           
            
            // On a full recalc this starts at period 0 and carries day forward across periods,
            // because both periods and candles are in time order. An incremental pass reuses the
            // stored startX/endX of the last period.
            for (int p=curperiod;p<periods.Count;p++)
            {
                HistPeriod cp = periods[p];
                if (FullRecalc)
                {
                    while (day < candles.Count)
                    {
                        // Stops at the first candle whose Timestamp is at or after the period
                        // start while the previous candle is before it.
                        if (cp.start <= candles[day].Timestamp && (day == 0 || cp.start > candles[day - 1].Timestamp))
                        {
                            break;
                        }
                        day++;
                    }
                    // An exact match, the first candle, or no match puts the edge at day - 0.499,
                    // half a bar before that candle. Otherwise the edge is interpolated: e.g. day
                    // 7 with candles at 1000 and 2000 and start 1500 gives 6 + 0.5 = 6.5.
                    if (day == candles.Count || candles[day].Timestamp == cp.start || day == 0)
                        cp.startX = day - 0.499;
                    else
                    {
                        double t1 = candles[day - 1].Timestamp;
                        double t2 = candles[day].Timestamp;
                        cp.startX = day - 1 + ((cp.start - t1) / (t2 - t1));
                    }
                    while (day < candles.Count)
                    {
                        // Same search for the period end, continuing from the start candle.
                        if (cp.end <= candles[day].Timestamp && (day == 0 || cp.end > candles[day - 1].Timestamp))
                        {
                            break;
                        }
                        day++;
                    }
                    if (day == candles.Count || candles[day].Timestamp == cp.end || day == 0)
                        cp.endX = day - 0.499;
                    else
                    {
                        double t1 = candles[day - 1].Timestamp;
                        double t2 = candles[day].Timestamp;
                        cp.endX = day - 1 + ((cp.end - t1) / (t2 - t1));
                    }
                    periods[p] = cp;
                }
                lines[p].xLeft = cp.startX;
                lines[p].xRight = cp.endX;
                
                
                // ValueToShow[0] ends holding the y of the last period processed.
                CalcHorizLine(ref lines[p], p  );
                ValueToShow[0] = lines[p].y;
            }
        }

    }




}
