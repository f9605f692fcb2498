/*
 * Draws a trailing stop that follows a chosen candle value, switching between a long stop below
 * price and a short stop above it. DoCalcAndPlaceValue keeps an exponential average of true range
 * and the extreme value reached since the last reversal. It offsets that extreme by a multiple of
 * the average, smooths the result, and lets the stop move only toward price. When the value
 * crosses the stop, the side flips. All running values sit in one struct, which SaveState and
 * RestoreState copy whole. Only the active side's series gets a nonzero point, and the other side
 * is hidden.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using PRIRONOR.Shared;

using System.Windows.Forms;
using Steema.TeeChart.Styles;


namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_VolatilityStop : Indicator
    {

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// MaxP and MinP are the highest and lowest candle values since the last reversal.
        /// GoingLong chooses which side the stop is on. A prevClose of 0 marks the first candle
        /// after ClearState.
        /// </summary>
        struct State
        {
            public double lastVolatilityStop;
            public double lastATR;
            public double MaxP;
            public double MinP;
            public double prevClose;
            public bool GoingLong;
        }


        private Steema.TeeChart.Styles.FastLine ShortSeries;
        private Steema.TeeChart.Styles.FastLine LongSeries;

        public const int ID_Period = 1;
        public const int ID_Multiplier = 2;
        public const int ID_Smooth = 3;
        public const int ID_BasedOn = 4;

        public const int ID_ColorTop = 100200;
        public const int ID_ColorBot = 100201;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader _CurrentIndFileHeaderREF = new IndFileHeader();
                _CurrentIndFileHeaderREF.ID = "VolatilityStop";             // must be a unique ID string
                _CurrentIndFileHeaderREF.Name = "Volatility Stop";
                _CurrentIndFileHeaderREF.ShortName = "VolStp";
                _CurrentIndFileHeaderREF.CompiledType = typeof(Ind_VolatilityStop);
                _CurrentIndFileHeaderREF.Version = new System.Version(1, 0, 0, 0);
                _CurrentIndFileHeaderREF.Description = "Volatility Stop - based on the assumption that volatility in the market is \'noise\' and tries to create a trailing stop just outside the \'noise\' level. One of the parameters is the multiple of the volatility of the market, and adjusting it will adjust the sensitivity of the noise filter.";
                _CurrentIndFileHeaderREF.MoreInfoURL = "http://www.etfinvestingtools.com/whatisavolatilitystop.asp";
                _CurrentIndFileHeaderREF.ValueNames = new List<string> { "Short", "Long" };
                return _CurrentIndFileHeaderREF;
            }
        }//* end property CurrentIndFileHeaderREF //*

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }//* end property ShowTypeREF //*


        /// <summary>
        /// Parameters: true-range period (1 to 5000, default 20), multiplier (0.1 to 100, default
        /// 2), smoothing length (1 to 100, default 3), the candle value used, and the two line
        /// styles. Series 0 is Short and series 1 is Long.
        /// </summary>
        public Ind_VolatilityStop()
        {
            IndParamCollection _ParamDefinitions = new IndParamCollection();
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "TR Period", 1, 5000, 20, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Multiplier, "Multiplier", 0.1, 100.0, 2.0, 0.1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 100, 3, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", Color.Empty));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", Color.Empty));
            ParamDefinitions = _ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

        }//* end constructor //*

        /// <summary>
        /// Smoothing factors, the multiplier and the value choice, cached by SetValues for each
        /// candle's calculation.
        /// </summary>
        private double fATR;
        private double fSmooth;
        private double fMult;
        private int basedOn;


        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }//* end property LongNameWithParams //*

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }//* end property ShortNameWithParams //*

        /// <summary>
        /// The multiplier is formatted with up to three decimals in the given culture, or in the
        /// current culture when none is passed.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;

            long par1 = ParamValues[ID_Period].LongValue;
            long par3 = ParamValues[ID_Smooth].LongValue;

            double par2 = ParamValues[ID_Multiplier].FloatValue;
            return string.Format("{0},{1},{2}", par1, par2.ToString("##0.###", culture), par3);
        }






        protected override void SetValues()
        {
            // Each length N becomes an exponential factor 2/(N+1). The default period 20 gives
            // 0.0952 and the default smoothing 3 gives 0.5.
            fATR = 2.0 / (ParamValues[ID_Period].IntValue + 1.0);
            fSmooth = 2.0 / (ParamValues[ID_Smooth].IntValue + 1.0);
            fMult = ParamValues[ID_Multiplier].FloatValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            ShortSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            LongSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            // Zero-valued points are not drawn, so the zeros written to the inactive side leave
            // gaps instead of a line at 0.
            ShortSeries.ShowZeros = false;
            LongSeries.ShowZeros = false;


            this.SetColorThicknessStyle(ShortSeries, ID_ColorTop);
            this.SetColorThicknessStyle(LongSeries, ID_ColorBot);

        }//* end procedure SetValues




        /// <summary>
        /// Every run starts on the long side with a stop of 0. The first smoothed pivot therefore
        /// moves only part of the way up from 0.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastVolatilityStop = 0;
            CurrentState.lastATR = 0;
            CurrentState.MaxP = 0;
            CurrentState.MinP = 0;
            CurrentState.prevClose = 0;
            CurrentState.GoingLong = true;
        }//* end procedure ClearState

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }//* end procedure RestoreState

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }//* end procedure SaveState




        /// <summary>
        /// Warm-up covers whichever of the two exponential averages needs more bars.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(AdjustForEMA(ParamValues[ID_Period].IntValue), AdjustForEMA(ParamValues[ID_Smooth].IntValue));
        }//* end procedure BarsNeededForAccurateValue



        /* ****************************************************************************************************** */
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // GetCandleValue picks the candle value that the Based On parameter selects; extremes
            // and crossings are judged on it.
            double value = GetCandleValue(candle, basedOn);
            double trueRange;
            // On the first candle, the average range starts as high minus low and both extremes
            // start at the current value.
            if (CurrentState.prevClose != 0)
            {
                trueRange = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
                // Exponential update: ATR moves fATR of the way toward the new true range. With
                // ATR 4, true range 6 and factor 0.0952, the result is 4.19.
                CurrentState.lastATR = CurrentState.lastATR + fATR * (trueRange - CurrentState.lastATR);

                // The extremes only widen until a reversal resets them.
                CurrentState.MaxP = Math.Max(CurrentState.MaxP, value);
                CurrentState.MinP = Math.Min(CurrentState.MinP, value);
            }
            else
            {
                trueRange = candle.High - candle.Low;
                CurrentState.lastATR = trueRange;
                CurrentState.MaxP = value;
                CurrentState.MinP = value;
            }
            // Stored after the true range has used the old previous close.
            CurrentState.prevClose = candle.Close;

            if (CurrentState.GoingLong)
            {
                // Example for the first candle: value 100, range 4, multiplier 2 gives pivot 92.
                // Smoothing by 0.5 from a stop of 0 gives 46. The stop becomes 46, and the value
                // 100 stays above it, so it stays long.
                double currentPivot = CurrentState.MaxP - (fMult * CurrentState.lastATR);
                currentPivot = CurrentState.lastVolatilityStop + fSmooth * (currentPivot - CurrentState.lastVolatilityStop);
                // On the long side the stop can only rise; a lower smoothed pivot leaves it
                // unchanged.
                CurrentState.lastVolatilityStop = Math.Max(CurrentState.lastVolatilityStop, currentPivot);

                // A value below the stop switches to short. The highest value since the last
                // reversal becomes both the new lowest value and the new stop, so the short stop
                // starts above price.
                if (value < CurrentState.lastVolatilityStop)
                {
                    CurrentState.MinP = CurrentState.MaxP;
                    currentPivot = CurrentState.MinP;
                    CurrentState.lastVolatilityStop = currentPivot;
                    CurrentState.GoingLong = false;
                }
            }
            else
            {
                // Mirror of the long side: the stop sits above the lowest value and can only fall.
                double currentPivot = CurrentState.MinP + (fMult * CurrentState.lastATR);
                currentPivot = CurrentState.lastVolatilityStop + fSmooth * (currentPivot - CurrentState.lastVolatilityStop);
                CurrentState.lastVolatilityStop = Math.Min(CurrentState.lastVolatilityStop, currentPivot);

                // A value above the stop switches back to long. The lowest value since the last
                // reversal becomes the new stop and the new highest value.
                if (value > CurrentState.lastVolatilityStop)
                {
                    CurrentState.MaxP = CurrentState.MinP;
                    currentPivot = CurrentState.MaxP;
                    CurrentState.lastVolatilityStop = currentPivot;
                    CurrentState.GoingLong = true;
                }
            }

            // The active side gets the stop, and the other side gets 0, which is not drawn.
            if (CurrentState.GoingLong)
            {
                SetLinePoint(LongSeries, xCoord, CurrentState.lastVolatilityStop);
                SetLinePoint(ShortSeries, xCoord, 0);
            }
            else
            {
                SetLinePoint(ShortSeries, xCoord, CurrentState.lastVolatilityStop);
                SetLinePoint(LongSeries, xCoord, 0);
            }
        }//* end procedure DoCalcAndPlaceValue
        /* ****************************************************************************************************** */



        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            // draw two clipped lines

            g.Pen.Visible = false;
            // Two thin bars are drawn in the legend box: the Short colour near the top and the
            // Long colour near the bottom.
            ParVal aParVal = ParamValues[ID_ColorTop];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + 1, R.Right, R.Top + 3);

            aParVal = ParamValues[ID_ColorBot];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 3, R.Right, R.Bottom - 1);
        }//* end procedure DrawLegendLines





        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Each readout is that series' last Y value, or 0 when it is missing or empty. Because
            // the inactive side is written as 0, one of the two readouts is usually 0.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorTop;

            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorBot;

        }//* end procedure Recalculate


    }// class Ind_VolatilityStop : Indicator
}
