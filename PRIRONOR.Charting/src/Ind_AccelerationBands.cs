/*
 * Plots acceleration bands as a high-low band plus an optional centre line. Each candle's high is
 * widened upward, and its low downward, by twice its range relative to its midpoint. The band
 * shows the period averages of those widened values, and the centre line is the period average of
 * closes. Three FIFO buffers carry the running windows, and SaveState and RestoreState copy them
 * to and from saved copies. DrawLegendLines paints a small legend sample in the band's colours,
 * and Recalculate reports the last top, bottom and centre values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{
    using PRIRONOR.Shared;
    using PRIRONOR.Util;

    using Steema.TeeChart.Drawing;


    // Acceleration Bands
    [Serializable]
    public class Ind_AccelerationBands : Indicator
    {
        #region Identification
        public static IndFileHeader CurrentIndFileHeaderREF =>
            new IndFileHeader()
            {
                ID = "AccelerationBands",
                Name = "Acceleration Bands",
                ShortName = "AccB",
                CompiledType = typeof(Ind_AccelerationBands),
                Version = new Version(1, 0, 0, 0),
                Description = "Acceleration Bands - developed by Price Headley, it is a trading envelope factoring in the security's volatility. Usually is a bit wider than Bollinger Bands.",
                MoreInfoURL = "http://forex-indicators.net/acceleration-bands",
                ValueNames = new List<string>() { "Top", "Bottom", "Center" }
            };
        /// <summary>
        /// Only the band-fill parameter is reported as a colour ID.
        /// </summary>
        public static bool IsColorIDREF(int ID) => ID == ID_ShadeBand;

        public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMain;

        public static IndicatorHistOrIntraday HistOrIntraREF => IndicatorHistOrIntraday.Both;
        #endregion

        #region Constructors (default + copying)
        public Ind_AccelerationBands()
            : base()
        {
            IndParamCollection indParamDefinitions = new IndParamCollection();

            indParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));

            indParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0));

            indParamDefinitions.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", System.Drawing.Color.Empty, 30, true));

            indParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", System.Drawing.Color.Empty, 0));

            indParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", System.Drawing.Color.Empty, 0));

            indParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", System.Drawing.Color.Empty, 0));

            ParamDefinitions = indParamDefinitions;

            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[3];
            this.ColorForValueToShow = new int[3];
        }
        #endregion

        public const int ID_Period = 1;
        public const int ID_ShadeBand = 2;
        public const int ID_ShowCenterLine = 3;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickCent = 100203;

        #region Indicator Parameters
        public override string LongNameWithParams => $"{CurrentIndFileHeaderREF.Name}({ParamsString()})";

        public override string ShortNameWithParams => $"^^AccB({ParamsString()})";

        public override string ParamsString(CultureInfo culture = null)
        {
            long period = ParamValues[ID_Period].LongValue;
            return $"{period}";
        }
        #endregion

        #region Fields used in Drawing and Calculations
        int period;
        bool showCenterLine;
        bool showAsBand;

        Steema.TeeChart.Styles.HighLow TheSeries;
        Steema.TeeChart.Styles.FastLine CenterSeries;
        #endregion

        #region Drawing Support
        protected override void SetValues()
        {
            TheSeries = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
            CenterSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            period = ParamValues[ID_Period].IntValue;
            // The fill flag is the third value of the shading parameter. The centre line shows for
            // any non-zero IntValue; otherwise its series is hidden but still calculated.
            showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
            showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;

            SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand);
            SetColorThicknessStyle(CenterSeries, ID_ColorThickCent);
            ((Steema.TeeChart.Styles.Series)CenterSeries).HiddenByIndividualIndicator = !showCenterLine;
        }

        public override int BarsNeededForAccurateValue()
        {
            // Averages cover period candles, so that many bars are needed.
            return ParamValues[ID_Period].IntValue;
        }
        #endregion

        #region Calculations
        FIFOQueue SavedBuffer;
        FIFOQueue SavedHighBuffer;
        FIFOQueue SavedLowBuffer;
        FIFOQueue Buffer;
        FIFOQueue HighBuffer;
        FIFOQueue LowBuffer;
        public override void ClearState()
        {
            // Buffer sizes use period from SetValues, which must run first.
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);
            HighBuffer = new FIFOQueue(period);
            SavedHighBuffer = new FIFOQueue(period);
            LowBuffer = new FIFOQueue(period);
            SavedLowBuffer = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            SavedBuffer.CopyTo(Buffer);
            SavedHighBuffer.CopyTo(HighBuffer);
            SavedLowBuffer.CopyTo(LowBuffer);
        }

        protected override void SaveState()
        {
            Buffer.CopyTo(SavedBuffer);
            HighBuffer.CopyTo(SavedHighBuffer);
            LowBuffer.CopyTo(SavedLowBuffer);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            Buffer.Add(candle.Close);

            // For example, high 110 and low 90 give range 20 and mid 100, so the factor is
            // 2*20/100 = 0.4, the upper value 154 and the lower 54. A candle whose high and low
            // sum to zero makes the division infinite or NaN.
            double range = candle.High - candle.Low;
            double mid = (candle.High + candle.Low) / 2.0;
            HighBuffer.Add(candle.High * (1 + 2 * range / mid));
            LowBuffer.Add(candle.Low * (1 - 2 * range / mid));

            // The plotted bands are window averages, not the raw widened values.
            SetBandPoint(TheSeries, xCoord, HighBuffer.Average, LowBuffer.Average);
            SetLinePoint(CenterSeries, xCoord, Buffer.Average);
        }

        #endregion

        #region Legend
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // store the current brush color to restore it afterwards
            Color oldBrushColor = g.Brush.Color;
            g.Pen.Visible = false;  // no pen
                                    // fill the center band (if used)
            ParVal par;
            // The fill covers the whole legend rectangle, and the band lines are drawn over it
            // afterwards.
            if (ParamValues[ID_ShadeBand].Values[2].Boolean)
            {
                par = ParamValues[ID_ShadeBand];
                g.Brush.Color = par.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor,
                    1.0 - par.Values[1].Double / 100.0); // 30 % filled band with theColor will  result in a 30% color + 70% background;
                g.Rectangle(R);
            }
            // we have to start drawing the top of a band and the bottom of a band so that it is 2 pixels distant to how the band has been drawn (will be the same as the band if there is no center line 
            int offset = 3;
            // The top bar spans from R.Top + offset to 2 pixels below that, and the bottom bar
            // mirrors it up from R.Bottom.
            if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0) offset = 2;
            // upper band
            par = ParamValues[ID_ColorThickTop];
            g.Brush.Color = par.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + offset, R.Right, R.Top + 2 + offset);
            // lower band
            par = ParamValues[ID_ColorThickBot];
            g.Brush.Color = par.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - offset, R.Right, R.Bottom - offset);
            // center line (if used)
            if (ParamValues[ID_ShowCenterLine].IntValue != 0)
            {   //we must not step aside from the requirement that the center line is exactly 1/2 of the legends height
                par = ParamValues[ID_ColorThickCent];
                // With R.Top 0 and R.Bottom 11 the midpoint is 5 by integer division, so the line
                // covers 4 to 6.
                int offCent = (R.Top + R.Bottom) / 2;
                g.Brush.Color = par.ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left, offCent - 1, R.Right, offCent + 1);
            }

            // The pen is set visible again and the brush gets back the colour saved at the start.
            g.Pen.Visible = true;
            g.Brush.Color = oldBrushColor;
        }
        #endregion

        #region Recalculate + util
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            TheSeries = (Steema.TeeChart.Styles.HighLow)series[0];

            // Top and bottom come from the last HighLow point, or 0 when the series is empty.
            ValueToShow[0] = TheSeries.Count > 0 ? TheSeries.HighValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickTop;

            ValueToShow[1] = TheSeries.Count > 0 ? TheSeries.LowValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickBot;

            // The centre value is Double.MinValue, not 0, when the centre series is missing, empty
            // or hidden.
            ValueToShow[2] = (series.Count > 1 && series[1].Count > 0 && series[1].Visible) ? series[1].YValues[series[1].Count - 1] : Double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickCent;
        }
        #endregion
    }
}
