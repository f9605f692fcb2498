/*
 * Builds a bar oscillator from closes. Ten chained two-value averages of the close give a mean,
 * and the close's distance from it, scaled by the spread of recent closes, is swingRange. An EMA
 * of swingRange with the Trend Period is drawn as the bars, while crossings of a faster EMA and
 * its own EMA mark buy and sell points. Each bar's trend side and crossing go into Trends,
 * parallel to the bar series. GetMinMaxY records the top of the range, which the background
 * shading uses; arrows are drawn after the series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Plots one bar series; the 1002xx keys are colour parameters, and the shading percent of the
    /// two trend colours becomes their alpha.
    /// </summary>
    [Serializable]
    public class Ind_RMO : Indicator
    {
        public const int ID_SwingPeriod = 1;
        public const int ID_RMOPeriod = 2;
        public const int ID_TrendThick = 3;             //UNUSED
        public const int ID_ShowTrend = 4;
        public const int ID_ShowArrows = 5;

        public const int ID_ImpulseUp = 100200;
        public const int ID_ImpulseDown = 100201;
        public const int ID_TrendUp = 100202;
        public const int ID_TrendDown = 100203;
        public const int ID_BuyArrow = 100204;
        public const int ID_SellArrow = 100205;

        /// <summary>
        /// ShowTrend and ShowArrows gate the trend shading and arrow drawing passes.
        /// </summary>
        private bool ShowTrend;
        private bool ShowArrows;
        private int swingperiod;
        private int trendperiod;

        private Bar theSeries;

        /// <summary>
        /// EMA weights 2/(n+1) from the two periods; with the defaults 30 and 81 these are about
        /// 0.0645 and 0.0244.
        /// </summary>
        private double SwingEMAMult;
        private double TrendEMAMult;
        private Color ColorImpulseUp;
        private Color ColorImpulseDown;
        private Color ColorTrendUp;
        private Color ColorTrendDown;
        /// <summary>
        /// Opaque (alpha 255) trend colours, used for a bar only when the swing EMA is exactly
        /// zero.
        /// </summary>
        private Color SolidColorTrendUp;
        private Color SolidColorTrendDown;
        private Color BuyArrow;
        private Color SellArrow;

        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Ten chained queues, each recreated with capacity 2 in ClearState; level i receives the
        /// average of level i-1, so each level is a further-smoothed average of the close.
        /// </summary>
        private FIFOQueue[] SavedBuffer = new FIFOQueue[10];
        private FIFOQueue[] Buffer = new FIFOQueue[10];
        /// <summary>
        /// Recent closes used for the spread that scales swingRange; despite the HL name the queue
        /// is fed closes only, not candle highs or lows.
        /// </summary>
        private FIFOQueue SavedHLBuffer = new FIFOQueue(10);
        private FIFOQueue HLBuffer = new FIFOQueue(10);
        /// <summary>
        /// One entry per bar, indexed like theSeries, holding its X, trend side (1 up, 2 down) and
        /// crossing (0 none, 1 up, 2 down); the drawing passes and GetTraceValues read it.
        /// </summary>
        private List<TrendVal> Trends = new List<TrendVal>();
        /// <summary>
        /// YMAX is the top of the value range; GetMinMaxY stores it and the trend shading uses it
        /// as its upper edge.
        /// </summary>
        private double YMAX = 0;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();

                IFH.ID = "RMO";
                IFH.Name = "RMO";
                IFH.ShortName = "RMO";
                IFH.CompiledType = typeof(Ind_RMO);
                IFH.Version = new System.Version(1, 0, 0, 0);
                IFH.Description = "Rahul Mohindar Oscillator";
                IFH.MoreInfoURL = "https://en.wikipedia.org/wiki/Rahul_Mohindar_oscillator";

                // Three trace values, in the order GetTraceValues fills them: bar value, trend
                // sign and buy/sell sign.
                IFH.ValueNames = new List<string>() { "Bar", "Trend", "BuySell" };

                return IFH;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        public Ind_RMO()
        {
            IndParamCollection PD = new IndParamCollection();
            // Both periods have a minimum of 1, so the EMA weights stay within (0, 1].
            PD.Add(IndParamDef.NewIntegerSpinParam(ID_SwingPeriod, "Swing Period", 1, 5000, 30, 1));
            PD.Add(IndParamDef.NewIntegerSpinParam(ID_RMOPeriod, "Trend Period", 1, 5000, 81, 1));
            PD.Add(IndParamDef.NewCheckBoxParam(ID_ShowTrend, "Show Trend", 1, false));
            PD.Add(IndParamDef.NewCheckBoxParam(ID_ShowArrows, "Show Buy/Sell", 1, false));
            PD.Add(IndParamDef.NewColorParam(ID_ImpulseUp, "Impulse Up", new MTColor(Color.DarkGreen), false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorParam(ID_ImpulseDown, "Impulse Down", new MTColor(Color.DarkRed), false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorShadingParam(ID_TrendUp, "Trend Up", new MTColor(Color.DarkGreen), 30.0, true, false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorShadingParam(ID_TrendDown, "Trend Down", new MTColor(Color.DarkRed), 30.0, true, false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorParam(ID_BuyArrow, "Up Arrow", new MTColor(Color.DarkGreen), false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorParam(ID_SellArrow, "Down Arrow", new MTColor(Color.DarkRed), false)); //Also see MakeAutoParamDefinition when changed
            ParamDefinitions = PD;
            SeriesTypeList.Add(IndSeriesTypes.Bar);//SeriesTypeList Index is ValueSeries index
        }
        public override string LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            // Only the two periods appear in the name; the display flags and colours do not.
            long swingperiod = ParamValues[ID_SwingPeriod].LongValue;
            long trendperiod = ParamValues[ID_RMOPeriod].LongValue;
            return String.Format("{0},{1}", swingperiod, trendperiod);
        }
        protected override void SetValues()
        {
            // The flags count as on only for the exact value 1.
            ShowTrend = ParamValues[ID_ShowTrend].IntValue == 1;
            ShowArrows = ParamValues[ID_ShowArrows].IntValue == 1;

            SwingEMAMult = 2.0 / (ParamValues[ID_SwingPeriod].IntValue + 1.0);
            TrendEMAMult = 2.0 / (ParamValues[ID_RMOPeriod].IntValue + 1.0);

            // Colours are only set when the indicator has a Parent; without one they keep their
            // previous values.
            string colorsetID = @"DEFAULT";
            if (Parent != null)
            {
                colorsetID = Parent.ColorSetID;
                // With UseColorHighlight set, the impulse and arrow colours become the selection
                // colour, while the trend shading keeps its own colours.
                ColorImpulseUp = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_ImpulseUp].ColorValue.GetColor(colorsetID);
                ColorImpulseDown = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_ImpulseDown].ColorValue.GetColor(colorsetID);
                ColorTrendUp = ParamValues[ID_TrendUp].ColorValue.GetColor(colorsetID);
                // The shading percent becomes the alpha channel with integer arithmetic: the
                // default 30 gives 30 * 255 / 100 = 76.
                ColorTrendUp = Color.FromArgb(ParamValues[ID_TrendUp].Values[1].Int * 255 / 100, ColorTrendUp.R, ColorTrendUp.G, ColorTrendUp.B);
                ColorTrendDown = ParamValues[ID_TrendDown].ColorValue.GetColor(colorsetID);
                ColorTrendDown = Color.FromArgb(ParamValues[ID_TrendDown].Values[1].Int * 255 / 100, ColorTrendDown.R, ColorTrendDown.G, ColorTrendDown.B);
                SolidColorTrendUp = Color.FromArgb(255, ColorTrendUp.R, ColorTrendUp.G, ColorTrendUp.B);
                SolidColorTrendDown = Color.FromArgb(255, ColorTrendUp.R, ColorTrendUp.G, ColorTrendUp.B);
                BuyArrow = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_BuyArrow].ColorValue.GetColor(colorsetID);
                SellArrow = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_SellArrow].ColorValue.GetColor(colorsetID);
                // On the price pane the bar and shading colours fade halfway toward the chart
                // background; the arrow colours are not faded.
                if (ParamValues.OnChart == IndicatorShowType.OnMain)
                {
                    ColorImpulseUp = ColorImpulseUp.Fade(ChartColors.Back1, 0.5);
                    ColorImpulseDown = ColorImpulseDown.Fade(ChartColors.Back1, 0.5);
                    ColorTrendUp = ColorTrendUp.Fade(ChartColors.Back1, 0.5);
                    ColorTrendDown = ColorTrendDown.Fade(ChartColors.Back1, 0.5);
                    SolidColorTrendUp = SolidColorTrendUp.Fade(ChartColors.Back1, 0.5);
                    SolidColorTrendDown = SolidColorTrendDown.Fade(ChartColors.Back1, 0.5);
                }
            }

            // get the TeeCharting series we made in MakeDefaultSeries()
            theSeries = (Bar)PassedSeries[0];

            // set color and style for main plot -- see also IndColorThickStyle.cs
            Highlight(ref theSeries);
        }

        /// <summary>
        /// ClearState resets the three EMAs and gives every live and saved level a new two-value
        /// queue. SavedBuffer is allocated only here, so SaveState and RestoreState need ClearState
        /// to have run once. Trends and YMAX are left as they are.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastSwingEMA = 0.0;
            CurrentState.lastSwingEMA2 = 0.0;
            CurrentState.lastTrendEMA = 0.0;
            for (int i = 0; i < Buffer.Length; i++)
                Buffer[i] = new FIFOQueue(2);
            for (int i = 0; i < Buffer.Length; i++)
                SavedBuffer[i] = new FIFOQueue(2);
            SavedHLBuffer.Clear();
            HLBuffer.Clear();
        }
        protected override void RestoreState()
        {
            // State is a struct, so this restores all three EMAs by value; the queues are copied
            // level by level into the live set.
            CurrentState = SavedState;
            for (int i = 0; i < Buffer.Length; i++)
                SavedBuffer[i].CopyTo(Buffer[i]);
            SavedHLBuffer.CopyTo(HLBuffer);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            for (int i = 0; i < Buffer.Length; i++)
                Buffer[i].CopyTo(SavedBuffer[i]);
            HLBuffer.CopyTo(SavedHLBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up is the larger of AdjustForEMA for twice each period, which is 60 and 162
            // with the defaults.
            return Math.Max(AdjustForEMA(ParamValues[ID_SwingPeriod].IntValue * 2), AdjustForEMA(ParamValues[ID_RMOPeriod].IntValue * 2));
        }
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // shift buffers
            var avBarValue = candle.Close;
            // Levels must be updated in ascending order, because each level takes the average its
            // lower level has just been given.
            Buffer[0].Add(avBarValue);
            for (int i = 1; i < Buffer.Length; i++)
                Buffer[i].Add(Buffer[i - 1].Average);

            // calculate
            double sum = 0.0;
            // Dividing this sum by 10 below gives the mean of the ten level averages, matching
            // Buffer.Length.
            for (int i = 0; i < Buffer.Length; i++)
                sum += Buffer[i].Average;

            HLBuffer.Add(avBarValue);
            HLBuffer.GetHighLow(out double maxHigh, out double minLow);

            // swingRange is the close's distance from that mean as a percentage of the close
            // spread: close 105, mean 103 and spread 110 - 100 give 100 * 2 / 10 = 20. A zero
            // spread yields 0 instead of a division by zero.
            var swingRange = maxHigh - minLow == 0 ? 0 : 100.0 * (avBarValue - (sum / 10.0)) / (maxHigh - minLow);

            // MOMENTUM IMPULSE
            double prevswingLastVal = CurrentState.lastSwingEMA;
            // The previous fast and signal values are kept so the crossing test can compare before
            // and after.
            double prevSwingSignalVal = CurrentState.lastSwingEMA2;

            // On the first point of a full recalculation each EMA is seeded with swingRange
            // itself; otherwise it moves its weight's share toward its input. lastSwingEMA2
            // follows lastSwingEMA, so it acts as the signal line.
            if (FullRecalc && theSeries.XValues.Count == 0)
                CurrentState.lastSwingEMA = swingRange;
            else
                CurrentState.lastSwingEMA += SwingEMAMult * (swingRange - CurrentState.lastSwingEMA);

            if (FullRecalc && theSeries.XValues.Count == 0)
                CurrentState.lastSwingEMA2 = swingRange;
            else
                CurrentState.lastSwingEMA2 += SwingEMAMult * (CurrentState.lastSwingEMA - CurrentState.lastSwingEMA2);

            // updown is 1 when the fast EMA goes from below the signal to above it, 2 on the
            // opposite cross and 0 otherwise, and touching without crossing stays 0. On a seeded
            // first point the previous values are 0 after ClearState and both current values equal
            // swingRange, so no cross is reported.
            byte updown = 0;
            if (prevswingLastVal < prevSwingSignalVal && CurrentState.lastSwingEMA > CurrentState.lastSwingEMA2)
                updown = 1;
            else if (prevswingLastVal > prevSwingSignalVal && CurrentState.lastSwingEMA < CurrentState.lastSwingEMA2)
                updown = 2;

            // DirEMA
            if (FullRecalc && theSeries.XValues.Count == 0)
                CurrentState.lastTrendEMA = swingRange;
            else
                CurrentState.lastTrendEMA += TrendEMAMult * (swingRange - CurrentState.lastTrendEMA);
            // Trend EMA Up or Down
            bool bUptrend = CurrentState.lastTrendEMA > 0;

            //This stuff must be parallel with theSeries
            if (seriesIndex < Trends.Count)
            {            
                    // The entry at seriesIndex is replaced if it exists and appended otherwise,
                    // keeping Trends aligned with the bars; Col is 1 only when the trend EMA is
                    // strictly positive, so zero counts as down.
                    Trends[seriesIndex] = new TrendVal(xCoord, bUptrend ? (byte)1 : (byte)2, updown);
            }
            else
            {
                    Trends.Add(new TrendVal(xCoord, bUptrend ? (byte)1 : (byte)2, updown));
            }

            // Impulse Up or Down
            bool bImpulseUp = CurrentState.lastSwingEMA > 0.0;
            // Impulse is the sign of the fast swing EMA, and exactly zero is neither up nor down.
            bool bImpulseDown = CurrentState.lastSwingEMA < 0.0;

            // Bars take the impulse colour; only a swing EMA of exactly zero falls back to an
            // opaque trend colour picked by bUptrend.
            Color color = bImpulseUp ? ColorImpulseUp : bImpulseDown ? ColorImpulseDown : bUptrend ? SolidColorTrendDown : SolidColorTrendUp;

            // The bar height is the trend EMA, not the swing EMA that decides its colour.
            SetBarPoint(theSeries, xCoord, CurrentState.lastTrendEMA, color);
        }
        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Widens the base range so it always includes zero, so data from 5 to 30 becomes 0 to
            // 30; the resulting max is saved in YMAX for the shading.
            base.GetMinMaxY(series, ref min, ref max, xmin, xmax);
            if (min > 0)
                min = 0;
            if (max < 0)
                max = 0;
            YMAX = max; //set Bounding coordinates to draw Trendvalues
        }

        /// <summary>
        /// Returns the first Trends index whose X is at or after xMin, relying on Trends being in
        /// ascending X. Past the end it clamps to the last entry, and on an empty list it returns
        /// -1, which callers raise to 0. With X values 10, 20 and 30, xMin 15 gives 1 and xMin 35
        /// gives 2.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            //Apply search and make sure we have a starter timestamp under the candle
            int lBoundFirst = Trends.BinarySearch(new TrendVal(xMin, 0, 0), new TrendValComparer());
            if (lBoundFirst < 0)
                lBoundFirst = ~lBoundFirst;
            if (lBoundFirst >= Trends.Count)
                lBoundFirst = Trends.Count - 1;
            return lBoundFirst;
        }

        /// <summary>
        /// Gives bar value, trend sign (+1 up, -1 down) and crossing sign (+1, -1 or 0) for the bar
        /// at XCoord; with no Trends the array comes back unfilled.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            var _tv = new TraceValue[3];

            if (Trends == null || Trends.Count == 0) return _tv;
            var lBoundFirst = Trends.BinarySearch(new TrendVal(XCoord, 0, 0), new SqueezeComparer()); 
            // Without an exact match, the clamped insertion index and then its two neighbours are
            // checked for an X within 0.001; if none is that close, the clamped insertion index is
            // used as it is.
            if (lBoundFirst  < 0)
            {
                lBoundFirst = ~lBoundFirst;
                lBoundFirst = Math.Min(lBoundFirst, Trends.Count - 1);

                if (Math.Abs(Trends[lBoundFirst].X - XCoord) < 0.001)
                {
                    // ok value found
                }
                else if (lBoundFirst < Trends.Count - 1 && Math.Abs(Trends[lBoundFirst + 1].X - XCoord) < 0.001)
                    lBoundFirst += 1;
                else if (lBoundFirst > 0 && Math.Abs(Trends[lBoundFirst - 1].X - XCoord) < 0.001)
                    lBoundFirst -= 1;
            }

            // theSeries.YValues is read at the Trends index, so both must keep the same length and
            // order.
            _tv[0].value = theSeries.YValues[lBoundFirst];

            _tv[1].value = Trends[lBoundFirst].Col == 1 ? 1 : -1;

            _tv[2].value = Trends[lBoundFirst].updown == 1 ? 1 : Trends[lBoundFirst].updown == 2 ? -1 : 0;
            return _tv;
        }
        private struct State
        {
            public double lastTrendEMA;
            public double lastSwingEMA;
            public double lastSwingEMA2;
        }
        private struct TrendVal
        {
            public double X;
            public byte Col;
            public byte updown;
            public TrendVal(double x, byte col, byte _updown)
            {
                X = x;
                Col = col;
                updown = _updown;
            }
        }
        private class TrendValComparer : Comparer<TrendVal>
        {
            public override int Compare(TrendVal left, TrendVal right)
            {
                return left.X.CompareTo(right.X);
            }
        }
        private class SqueezeComparer : Comparer<TrendVal>
        {
            public override int Compare(TrendVal left, TrendVal right)
            {
                return left.X.CompareTo(right.X);
            }
        }
        public override void DrawCustomBeforeSeries(Graphics3D g, List<Steema.TeeChart.Styles.Series> series, Rectangle CRect, bool align)
        {
            // Each visible Trends entry fills from the previous bar's left edge to its own in its
            // trend colour, between YMAX and the axis minimum; YMAX comes from the last GetMinMaxY
            // call.
            if (!ShowTrend) return; //Only draw if Option is set

            int iStartIndex = 0;
            int index = 0;
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;

            try
            {
                // Nothing is drawn while parameter 100001 or 100006 is set.
                if (ParamValues[100001].BooleanValue == true || ParamValues[100006].BooleanValue == true || Trends == null)
                    return;

                double xMin = XAxis.Minimum;
                double xMax = XAxis.Maximum;

                iStartIndex = FindNewFirstPoint(xMin);              //Applyindex
                index = Math.Max(iStartIndex, 0);                   //first index Found or 0
                // iPos starts at 0, so the first rectangle reaches from the left of the drawing
                // area to the first visible bar.
                var iPos = 0;
                var YPosTop = YAxis.CalcYPosValue(YMAX);
                var YPosBottom = YAxis.CalcYPosValue(YAxis.Minimum);

                while (index < Trends.Count && Trends[index].X <= xMax)    //Draw from Startindex till end of series or last visible Point
                { 
                 // iXpos is the bar's left edge, half a candle width left of its centre.
                 var iXpos = XAxis.CalcXPosValue(Trends[index].X) - (CandleWidth / 2);

                    // A bar landing on the same pixel as the previous one is skipped, so dense
                    // charts draw at most one rectangle per pixel position.
                    if (iXpos == iPos)
                    {
                        index += 1;         //Same bar; overlap; skip
                        continue;           //We're going to draw the Shape over the entire candle, so we are ok with this overlap solution
                    }

                    var col = Trends[index].Col == 1 ? ColorTrendUp : ColorTrendDown;
                    using (var brush = new System.Drawing.SolidBrush(col))
                    {
                        g.FillRectangle(brush, iPos + 1, YPosTop, iXpos - iPos +1, YPosBottom-YPosTop);
                    }
                        iPos = iXpos;
                        index += 1;
                }

                g.Pen.Width = 1;
            }
            catch (Exception ex)
            {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                MTErrorObj.Actions.Log, String.Format("{0}", ex.Message), null, ex, "RMO Draw before");
                MTError.AddError(e);
            }
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Steema.TeeChart.Styles.Series> series, Rectangle CRect, bool align)
        {
            if (!ShowArrows) return false;

            int iStartIndex = 0;
            int index = 0;
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;
            try
            {
                if (ParamValues[100001].BooleanValue == true || ParamValues[100006].BooleanValue == true || Trends == null)
                    return false;

                double xMin = XAxis.Minimum;
                double xMax = XAxis.Maximum;

                iStartIndex = FindNewFirstPoint(xMin);              //Applyindex
                // Arrow size is half a candle width clamped to 6 to 12 pixels, so the box used for
                // drawing and hit testing is one pixel larger, 7 to 13. CandleWidth 30 gives 15,
                // clamped to 12, box 13.
                var _iarrsize = Math.Max(Math.Min(CandleWidth / 2, 12), 6);
                var _selectsize = _iarrsize < 3 ? 6 : _iarrsize + 1;

                index = Math.Max(iStartIndex, 0);                   //first index Found or 0
                var YPosTop = YAxis.CalcYPosValue(YAxis.Maximum);
                var YPosBottom = YAxis.CalcYPosValue(YAxis.Minimum);

                while (index < Trends.Count && Trends[index].X <= xMax)    //Draw from Startindex till end of series or last visible Point
                {
                    if (Trends[index].updown == 0) { index += 1; continue; } //No impulse.

                    var iXpos = XAxis.CalcXPosValue(Trends[index].X) ;

                    // updown 2 draws a sell arrow and 1 a buy arrow; both hit rectangles are
                    // centred on the bar and end one pixel above the bottom of the plot.
                    if (Trends[index].updown == 2)
                    {
                    DrawArrowDown(g, SellArrow, iXpos, YPosBottom -1, _selectsize, _selectsize);
                    DetectRects.Add(new System.Drawing.Rectangle(iXpos - _selectsize / 2, YPosBottom - 1 - _selectsize, _selectsize, _selectsize));
                    }
                    else
                    {
                    DrawArrowUp(g, BuyArrow, iXpos, YPosBottom - 1 - _selectsize, _selectsize, _selectsize);
                    DetectRects.Add(new System.Drawing.Rectangle(iXpos - _selectsize/2, YPosBottom - 1 - _selectsize, _selectsize, _selectsize));
                    }

                    index += 1;
                }

                g.Pen.Width = 1;
            }
            catch (Exception ex)
            {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                MTErrorObj.Actions.Log, String.Format("{0}", ex.Message), null, ex, "RMO Draw after");
                MTError.AddError(e);
            }
            return false; //We're not opverwriting the default drawing procedures
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // No shown values are set here; trace values come from GetTraceValues instead.
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
