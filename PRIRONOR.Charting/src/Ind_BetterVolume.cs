/*
 * Colours each volume bar by comparing the current candle with rolling windows of recent candles.
 * DoCalcAndPlaceValue builds two figures per candle from volume and true range: their product and
 * their ratio. It pushes them into FIFO queues sized by the Strong and Weak periods, and pushes
 * raw volume into a Low Volume queue. It then picks one of eight colours, and GetTraceValues later
 * turns that colour back into a type number from 0 to 7. The bar series can carry an EMA or SMA of
 * volume, and a hatched box can project the live candle's volume to a full candle. ClearState must
 * run before SaveState or RestoreState, because it creates the queues those methods use.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Steema.TeeChart;
using Steema.TeeChart.Styles;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_BetterVolume : Indicator
    {
        #region Constants
        private const int ID_StrongPeriod = 1;
        private const int ID_WeakPeriod = 2;
        private const int ID_LowPeriod = 3;
        private const int ID_ScaleMax = 5;
        private const int ID_WideBars = 7;
        private const int ID_ShowProjected = 8;
        private const int ID_ShowEMA = 9;
        private const int ID_Period = 10;
        private const int ID_MAType = 11;
        private const int ID_ShowArea = 12;

        private const int ID_ColorEMA = 100208;

        private const int ID_ColorRegular = 100200;
        private const int ID_ColorStrongClimaxChurn = 100201;
        private const int ID_ColorStrongClimax = 100202;
        private const int ID_ColorStrongChurn = 100203;
        private const int ID_ColorWeakClimaxChurn = 100204;
        private const int ID_ColorWeakClimax = 100205;
        private const int ID_ColorWeakChurn = 100206;
        private const int ID_ColorLowVol = 100207;
        private const int ID_ColorJunk1 = 100209;
        private const int ID_ColorJunk2 = 100210;

        #endregion

        #region Other Variables

        #region Do Not Serialize
        private Bar theSeries = null;
        private HighLow EMASeries = null;
        #endregion
        double EmaMult = 0;
        bool UsePrevClose = false;
        bool ScaleMax = false;
        bool Faded = false;
        /// <summary>
        /// Bar colours resolved by SetValues and chosen per candle. GetTraceValues compares bar
        /// colours against these same fields, so they must not change between placing bars and
        /// reading trace values.
        /// </summary>
        Color SClCh, SCl, SCh, WClCh, WCl, WCh, CLow, CReg;
        bool ShowEMA = false;
        bool ShowArea = false;
        bool ShowProjected = false;
        int MAType;
        long PassedInterval;

        /// <summary>
        /// Rolling windows used by DoCalcAndPlaceValue. The VRng and VRat queues hold volume×range
        /// and volume/range for the Strong and Weak periods, and LowVol holds raw volume for the
        /// Low Volume period.
        /// </summary>
        StateFIFOQueue StrongVRng, StrongVRat, WeakVRng, WeakVRat, LowVol;

        /// <summary>
        /// Scalar per-candle state. It is copied whole by SaveState and RestoreState, together with
        /// the queues' own saved state.
        /// </summary>
        struct State
        {
            public double PrevClose;
            public double lastEMA;
        };

        double CandleInterval = 0;
        ChartCandle LastCandle = new ChartCandle();

        State CurrentState;
        State SavedState;

        PaintbarBase.ValueSource ValSource1 = null;
        PaintbarBase.ValueSource ValSource2 = null;

        StateFIFOQueue Buff;
        #endregion

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Head = new IndFileHeader();
                Head.ID = "BetterVolume";
                Head.Name = "Better Volume";
                Head.ShortName = "BtrVol";
                Head.CompiledType = typeof(Ind_BetterVolume);
                Head.Version = new Version(1, 0, 0, 0);
                Head.ValueNames = new List<string>() { "Bar", "EMA", "Type" };
                Head.Description = "The Type value for paintbars:<BR>0 = Strong Climax Churn<BR>"
                    + "1 = Strong Climax<BR>2 = Strong Churn<BR>3 = Weak Climax Churn<BR>4 = Weak Climax<BR>"
                    + "5 = Weak Churn<BR>6 = Low Volume<BR>7 = Regular";
                return Head;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }
        public Ind_BetterVolume()
        {
            // Param 100002 is not declared in this list. Its default is set to 1 below and it is
            // hidden from the settings.
            OnlyIntegers = true;

            IndComboItem[] a1 = 
            {
                new IndComboItem(0, "Open/Close"),
                new IndComboItem(1, "Prev. Close"),
            };


            IndParamCollection iPar = new IndParamCollection();
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_StrongPeriod, "Strong Period", 1, 10000, 20, 1));
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_WeakPeriod, "Weak Period", 1, 10000, 10, 1));
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_LowPeriod, "Low Vol. Period", 1, 10000, 10, 1));

            iPar.Add(IndParamDef.NewCheckBoxParam(ID_ShowProjected, "Show Projected", 1, false));
            iPar.Add(IndParamDef.NewCheckBoxParam(ID_ScaleMax, "Scale by Max", 0, false));

            iPar.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show MA", 0, false));

            IndComboItem[] ro1 = { new IndComboItem(0, "EMA"), new IndComboItem(1, "SMA") };
            iPar.Add(IndParamDef.NewComboBoxParam(ID_MAType, "MA Type", 0, ro1));

            
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "MA Period", 1, 10000, 20, 1));
            iPar.Add(IndParamDef.NewCheckBoxParam(ID_ShowArea, "Show MA as Area", 0, false));

            iPar.Add(IndParamDef.NewCheckBoxParam(ID_WideBars, "Wider Bars", 0, false));

            iPar.Add(IndParamDef.NewColorParam(ID_ColorStrongClimaxChurn, "Strong Climax Churn", Color.DeepPink,  false));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorStrongClimax, "Strong Climax", Color.Blue, false));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorStrongChurn, "Strong Churn", Color.Yellow, false));
            // The misc params break the colour rows; they take IDs of their own, so 100208 belongs
            // to the MA colour/style param at the end of the list alone.
            iPar.Add(IndParamDef.NewMiscParam(ID_ColorJunk1, 0));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorWeakClimaxChurn, "Weak Climax Churn", Color.Magenta, false));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorWeakClimax, "Weak Climax", Color.DeepSkyBlue, false));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorWeakChurn, "Weak Churn", Color.DarkOrange, false));
            iPar.Add(IndParamDef.NewMiscParam(ID_ColorJunk2, 0));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorLowVol, "Low Volume", Color.White, false));
            iPar.Add(IndParamDef.NewColorParam(ID_ColorRegular, "Regular", Color.Silver, false));
            iPar.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "MA", new MTColor(Color.Empty), 0, DashStyle.Solid, false));

            ParamDefinitions = iPar;

            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Area);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

            // Param 100002 is not part of the list built above, so it is looked up by its number
            // here.
            ParamDefinitions[100002].DefaultValue.IntValue = 1;
            ParamDefinitions[100002].HideParam = true;
        }
        #region Misc
        public override string LongNameWithParams { get { return "Better Volume"; } }
		
        /// <summary>
        /// On a lower pane the name carries PassedVolume with group separators. Because the pattern
        /// has no 0 digit, a volume of 0 formats as an empty string.
        /// </summary>
        public override string ShortNameWithParams
        {
            get 
            {
                if (ParamValues.OnChart == IndicatorShowType.OnMain) return "BtrVol";
                else return string.Format("BtrVol ({0})", 
									PassedVolume.ToString("###,###,###,###", 
										System.Globalization.CultureInfo.CurrentCulture));
            }
        }
        public override string ParamsString(CultureInfo culture = null) { return ""; }

        /// <summary>
        /// Draws a hatched box above the last bar, from its height up to a projected full-candle
        /// volume. Nothing is drawn when the projection lands on the same pixel row as the bar.
        /// </summary>
        public override void DrawCustomOnOverlay(Graphics g, Rectangle rect)
        {
            if (PassedSeries == null) return;
            if (!ShowProjected) return;

            Bar s = (Bar)PassedSeries[0];
            if (s.Count == 0) return;

            int pos = s.Count - 1;
            int x_pos = XAxis.CalcXPosValue(s.XValues[pos]);
            int orig_y_pos = YAxis.CalcYPosValue(s.YValues[pos]);
            
            int y_pos = orig_y_pos;

            if (ChartType == MTChartType.Candlestick 
                || ChartType == MTChartType.Line 
                || ChartType == MTChartType.OHLC)
            {
                double offset = 0;
                if (PassedOffsets != null && PassedOffsets.Length != 0)
                {
                    // Walks back from the last offset to the first one whose span contains the
                    // current synced time. It stops at index 0 if none matches, and that entry's
                    // offset is converted to milliseconds.
                    int off = PassedOffsets.Length - 1;
                    DateTime utcNow = MTUtil.GetUtcNowSynced();
                    while (off != 0 && PassedOffsets[off].IsTimeInsideOffset(utcNow) == -1) off--;
                    offset = PassedOffsets[off].Offset / (double)TimeSpan.TicksPerMillisecond;
                }

                CandleInterval = CandleSize / (double)TimeSpan.TicksPerMillisecond;
                // The current time in milliseconds is capped at the end of the last candle, so a
                // projection never uses more than a full candle's time.
                double now = Math.Min(MTUtil.GetUtcNowSynced().Ticks / TimeSpan.TicksPerMillisecond,
                    s.XValues[pos] - offset + CandleInterval);

                // Time-based charts scale the volume so far by candle length over elapsed time.
                // For example, 500 contracts after 15 s of a 60 000 ms candle projects to 500 × 60
                // 000 / 15 000 = 2000. Zero or negative elapsed time draws nothing.
                if (now > LastCandle.Timestamp - offset)
                    y_pos = YAxis.CalcYPosValue((s.YValues[pos] * CandleSize / TimeSpan.TicksPerMillisecond) / (now - (LastCandle.Timestamp - offset)));
            } 

            else if (ChartType == MTChartType.Renko || ChartType == MTChartType.PandF)
            {
                // Renko and P&F scale by CandleSize over the ticks the candle has used. For
                // example, volume 500 with CandleSize 100 and NumTicks 25 gives 2000.
                y_pos = YAxis.CalcYPosValue((s.YValues[pos]) * CandleSize / LastCandle.NumTicks);
            }

            if (y_pos != orig_y_pos)
            {
                Color c = UseColorHighlight ? SettingsSelectedColor : s.Colors[pos];

                using (Pen p = new Pen(c))
                {
                    using (Brush b = new HatchBrush(HatchStyle.DiagonalCross, c, Color.Empty))
                    {
                        double PaintWidth = Math.Max(s.CustomBarWidth / 2, 2);
                        Rectangle r = new Rectangle(Convert.ToInt32(x_pos - PaintWidth), y_pos,
                            Convert.ToInt32(PaintWidth * 2 - 1), orig_y_pos - y_pos);

                        g.FillRectangle(b, r);
                        g.DrawRectangle(p, r);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the raw parameter rather than the ShowProjected field, so the answer holds even
        /// before SetValues has run.
        /// </summary>
        public override bool NeedsToBeTimeUpdated { get { return ParamValues[ID_ShowProjected].IntValue != 0; } }

        #endregion

        protected override void SetValues()
        {
            MAType = ParamValues[ID_MAType].IntValue;

            EmaMult = 2.0 / (ParamValues[ID_Period].IntValue + 1);
            ScaleMax = (ParamValues[ID_ScaleMax].IntValue == 1);
            ShowEMA = (ParamValues[ID_ShowEMA].IntValue == 1);
            ShowArea = (ParamValues[ID_ShowArea].IntValue == 1);
            ShowProjected = (ParamValues[ID_ShowProjected].IntValue == 1);

            string CSName = "DEFAULT";

            // Colours are read only when a Parent exists to supply the colour set. Without one,
            // the fields keep whatever values they held before.
            if (Parent != null)
            {
                CSName = Parent.ColorSetID;

                SClCh = ParamValues[ID_ColorStrongClimaxChurn].ColorValue.GetColor(CSName);
                SCl = ParamValues[ID_ColorStrongClimax].ColorValue.GetColor(CSName);
                SCh = ParamValues[ID_ColorStrongChurn].ColorValue.GetColor(CSName);
                WClCh = ParamValues[ID_ColorWeakClimaxChurn].ColorValue.GetColor(CSName);
                WCl = ParamValues[ID_ColorWeakClimax].ColorValue.GetColor(CSName);
                WCh = ParamValues[ID_ColorWeakChurn].ColorValue.GetColor(CSName);
                CLow = ParamValues[ID_ColorLowVol].ColorValue.GetColor(CSName);
                CReg = ParamValues[ID_ColorRegular].ColorValue.GetColor(CSName);
            }

           

            Faded = false;
            // On the main price pane the colours are faded toward the chart background, so the
            // bars do not hide the price series.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                SClCh = SClCh.Fade(ChartColors.Back1);
                SCl = SCl.Fade(ChartColors.Back1);
                SCh = SCh.Fade(ChartColors.Back1);
                WClCh = WClCh.Fade(ChartColors.Back1);
                WCl = WCl.Fade(ChartColors.Back1);
                WCh = WCh.Fade(ChartColors.Back1);
                CLow = CReg.Fade(ChartColors.Back1);
                Faded = true;
            }

            theSeries = (Bar)PassedSeries[0];

            theSeries.BackgroundSeries = true;

            theSeries.WideBars = (ParamValues[ID_WideBars].IntValue != 0);

            Highlight(ref theSeries);

            EMASeries = (HighLow)PassedSeries[1];
            EMASeries.HiddenByIndividualIndicator = !ShowEMA;

            {
                if (EMASeries != null && Parent != null)
                {
                    EMASeries.Pen.Visible = false;
                    EMASeries.HighBrush.Visible = true;

                    ParVal ColorEMA = ParamValues[ID_ColorEMA];
                    EMASeries.HighPen.Color = ColorEMA.ColorValue.GetColor(CSName);
                    EMASeries.HighPen.Width = ColorEMA.ExtraIntValue;

                    // A throw-away Pen carries the dash style chosen in the third value of the MA
                    // parameter. MTUtil.SetLineStyle fills its DashStyle and DashPattern, which
                    // are then copied onto the MA series pen.
                    using (Pen p = new Pen(Color.White))
                    {
                        MTUtil.SetLineStyle(p, (DashStyle)ColorEMA.Values[2].Int);
                        EMASeries.HighPen.Style = p.DashStyle;
                        if (p.DashStyle != DashStyle.Solid)
                            EMASeries.HighPen.DashPattern = p.DashPattern;
                    }

                    if (EMASeries.HighPen.Width >= 2)
                        EMASeries.HighPen.EndCap = LineCap.Round;
                    else
                        EMASeries.HighPen.EndCap = LineCap.Flat;

                    // As an area, the MA fill uses the line colour at half transparency. Otherwise
                    // the fill is switched off and only the line shows.
                    if (ShowArea)
                    {
                        Color c = EMASeries.HighPen.Color.Transpare(0.5);
                        EMASeries.HighBrush.Color = c;
                        EMASeries.HighBrush.Visible = true;
                    }
                    else
                        EMASeries.HighBrush.Visible = false;
                }
            }

        }

        /// <summary>
        /// Recreates every queue at the current parameter sizes, so a period change takes effect on
        /// the next full pass. The value sources are dropped so GetTraceValues rebuilds them
        /// against the current series.
        /// </summary>
        public override void ClearState()
        {
            Buff = new StateFIFOQueue(ParamValues[ID_Period].IntValue);

            CurrentState.lastEMA = 0;
            StrongVRng = new StateFIFOQueue(ParamValues[ID_StrongPeriod].IntValue);
            StrongVRat = new StateFIFOQueue(ParamValues[ID_StrongPeriod].IntValue);
            WeakVRng = new StateFIFOQueue(ParamValues[ID_WeakPeriod].IntValue);
            WeakVRat = new StateFIFOQueue(ParamValues[ID_WeakPeriod].IntValue);
            LowVol = new StateFIFOQueue(ParamValues[ID_LowPeriod].IntValue);
            CurrentState.PrevClose = 0;

            ValSource1 = null;
            ValSource2 = null;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;

            StrongVRng.RestoreState();
            StrongVRat.RestoreState();
            WeakVRng.RestoreState();
            WeakVRat.RestoreState();
            LowVol.RestoreState();
            Buff.RestoreState();
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;

            StrongVRng.SaveState();
            StrongVRat.SaveState();
            WeakVRng.SaveState();
            WeakVRat.SaveState();
            LowVol.SaveState();
            Buff.SaveState();
        }


        /// <summary>
        /// The warm-up is the longest of the three window periods and the MA period as adjusted by
        /// AdjustForEMA. With defaults of 20, 10 and 10, the window part is 20.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            int VolPeriod = Math.Max(Math.Max(ParamValues[ID_StrongPeriod].IntValue, ParamValues[ID_WeakPeriod].IntValue), ParamValues[ID_LowPeriod].IntValue);
            VolPeriod = Math.Max(VolPeriod, AdjustForEMA(ParamValues[ID_Period].IntValue));
            return VolPeriod;
        }


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Negative volume is treated as 0, so it can never count as the highest in a window.
            double Vol = Math.Max(candle.Volume, 0);
            

            // True range uses the previous candle's close from state, and that close is updated
            // right after.
            double TrueRange = GetTrueRange(candle.High, candle.Low, CurrentState.PrevClose); 

            CurrentState.PrevClose = candle.Close;

            LastCandle = candle;
            // Windows and points only move on when onCandle is true. The value queried by
            // GetHighLow already includes the current candle, so "highest" below means at least
            // equal to every value in the window.
            if (onCandle)
            {
                double CrntVRng = Vol * TrueRange;
                // A zero range gives a ratio of 0 instead of dividing by zero.
                double CrntVRat = TrueRange == 0 ? 0 : (Vol / TrueRange);

                StrongVRng.Add(CrntVRng);
                StrongVRat.Add(CrntVRat);
                WeakVRng.Add(CrntVRng);
                WeakVRat.Add(CrntVRat);
                LowVol.Add(Vol);

                double StrongVRngMax, StrongVRatMax, WeakVRngMax, WeakVRatMax, LowVolMin, minV;

                StrongVRng.GetHighLow(out StrongVRngMax, out minV);
                StrongVRat.GetHighLow(out StrongVRatMax, out minV);
                WeakVRng.GetHighLow(out WeakVRngMax, out minV);
                WeakVRat.GetHighLow(out WeakVRatMax, out minV);
                LowVol.GetHighLow(out minV, out LowVolMin);

                Color newc;
                // The first match wins. Strong tests come before Weak tests, and a candle topping
                // both figures comes before one topping a single figure. Low Volume applies only
                // when no range test matched and the volume is at or below the window minimum. For
                // example, a candle highest in volume×range over the last 20 candles but not in
                // volume/range gets SCl.
                if (CrntVRng >= StrongVRngMax && CrntVRat >= StrongVRatMax)
                    newc = SClCh;
                else if (CrntVRng >= StrongVRngMax)
                    newc = SCl;
                else if (CrntVRat >= StrongVRatMax)
                    newc = SCh;
                else if (CrntVRng >= WeakVRngMax && CrntVRat >= WeakVRatMax)
                    newc = WClCh;
                else if (CrntVRng >= WeakVRngMax)
                    newc = WCl;
                else if (CrntVRat >= WeakVRatMax)
                    newc = WCh;
                else if (Vol <= LowVolMin)
                    newc = CLow;
                else
                    newc = CReg;

                // The EMA is seeded with the first volume of a full recalculation, not started
                // from 0.
                var firstPoint = FullRecalc && theSeries.XValues.Count == 0;
                SetBarPoint(theSeries, xCoord, Vol, newc);

                if (MAType == 0)
                {
                    // Standard EMA step with multiplier 2/(period+1). For period 20 the multiplier
                    // is about 0.0952, so from 1000 with volume 2100 the EMA becomes about 1104.8.
                    if (firstPoint) CurrentState.lastEMA = Vol;
                    else 
                        CurrentState.lastEMA += EmaMult * (Vol - CurrentState.lastEMA);
                }
                else
                {
                    // SMA mode reuses lastEMA to hold the Average of the Buff queue, which
                    // ClearState sizes to the MA period.
                    Buff.Add(Vol);
                    CurrentState.lastEMA = Buff.Average;
                }

                SetAreaPoint(EMASeries, xCoord, CurrentState.lastEMA);

            }
            else
            {
                // No point is placed for this call, and seriesIndex is stepped back by one.
                seriesIndex--;
            }

            CurrentState.PrevClose = candle.Close;
        }

        /// <summary>
        /// Returns bar height, MA value and a type code. The code comes from matching the bar's
        /// colour against the stored colours in the same order as the classification. If two
        /// categories share one colour, the earlier code is reported, and a colour matching none
        /// reports 7.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            TraceValue[] ResultData = new TraceValue[3];
            if (ValSource1 == null)
            {
                ValSource1 = new PaintbarBase.ValueSource((Bar)PassedSeries[0], 0, false);
            }
            if (ValSource2 == null)
            {
                ValSource2 = new PaintbarBase.ValueSource((HighLow)PassedSeries[1], 0, false);
            }
           
            ResultData[0].value = ValSource1.GetDoubleValue(XCoord, 0);
            ResultData[1].value = ValSource2.GetDoubleValue(XCoord, 0);

            // PassedInterval is the interval saved by Recalculate.
            Color c = ValSource1.GetColorValue(XCoord, PassedInterval);
            if (c == SClCh) ResultData[2].value = 0;
            else if (c == SCl) ResultData[2].value = 1;
            else if (c == SCh) ResultData[2].value = 2;
            else if (c == WClCh) ResultData[2].value = 3;
            else if (c == WCl) ResultData[2].value = 4;
            else if (c == WCh) ResultData[2].value = 5;
            else if (c == CLow) ResultData[2].value = 6;
            else ResultData[2].value = 7;

            return ResultData;
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, 
            double xmin = -1, double xmax = -1)
        {
            // The volume axis always starts at 0.
            min = 0;
            double MaxYValue = GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax, false);

            // With Scale by Max, the top of the axis is the highest bar plus 2% headroom.
            if (ScaleMax) 
            {
                max = max * 1.02;
            }
            else
            {
                // Otherwise the top is the lower of six times the value returned by
                // GetSeriesMinMaxY and the highest bar plus 2%, raised to the MA maximum when the
                // MA is visible. For example, a highest bar of 1 000 000, a returned 100 000 and
                // an MA maximum of 80 000 give 600 000.
                double MinMin = double.MaxValue;
                double MinMax = 0;
                if (series[1].Visible)
                    GetSeriesMinMaxY(series[1], ref MinMin, ref MinMax, xmin, xmax, false);
                max = Math.Max(MinMax, Math.Min(MaxYValue * 6, max * 1.02));
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Saved for GetTraceValues, which needs the interval to look up bar colours.
            PassedInterval = interval;
            BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = -1;
            // A hidden MA reports double.MinValue instead of its last value.
            ValueToShow[1] = series.Count > 1 && series[1].Visible && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : double.MinValue;
            ColorForValueToShow[1] = ID_ColorEMA;
        }
    }
}
