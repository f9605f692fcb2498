/*
 * Computes TRIX from candle closes. On each bar the close passes through three chained exponential
 * moving averages, the bar-to-bar percent change of the third average is plotted as the main line,
 * and an exponential average of that change is plotted as the signal line. The constructor
 * declares the parameters and two line series, SetValues turns the parameters into multipliers and
 * binds the series, and DoCalcAndPlaceValue advances the averages held in CurrentState. SaveState
 * and RestoreState copy CurrentState to and from SavedState, and Recalculate copies the last
 * plotted values into ValueToShow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;


namespace PRIRONOR.Charting
{ 
    [Serializable]
    public class Ind_TRIX : Indicator 
    {
        /// <summary>
        /// Builds a new header on every read; ValueNames lists the two outputs in the same order as
        /// the two series added in the constructor.
        /// </summary>
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "TRIX";
                header.Name = "TRIX";
                header.ShortName = "TRIX";
                header.CompiledType = typeof(Ind_TRIX);
                header.Version = new Version(1, 0, 0, 0);
                header.ValueNames = new List<string>(new string[] { "Line", "Signal" });
                return header;
            }
        }
        static public IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Parameter IDs index ParamValues; the color IDs are also stored in ColorForValueToShow,
        /// so each shown value is paired with its line's style parameter.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_ColorMain = 100200;	//ID for Param Value Structure
        public const int ID_ColorSig = 100201;	//ID for Param Value Structure

        public Ind_TRIX()
        {

            IndParamCollection pdc = new IndParamCollection();

            pdc.Add(IndParamDef.NewIntegerSpinParam(Ind_TRIX.ID_Period,             //ID Number
                "Period",                          //name
                1, 20000,                      //Valid range
                20, 1, "12345678"));                              //Default value, increments

            pdc.Add(IndParamDef.NewIntegerSpinParam(Ind_TRIX.ID_Signal,             //ID Number
                "Signal",                          //name
                1, 5000,                          //Valid range
                2, 1, "12345678"));                               //Default value, increments

            pdc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_TRIX.ID_ColorMain, "Line",
                (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            pdc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_TRIX.ID_ColorSig, "Signal",
                (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = pdc;

            // Index 0 receives the TRIX line and index 1 the signal, matching the casts in
            // SetValues and the two slots of ValueToShow.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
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
                return string.Format("TRIX(^1{0},^2{1}^0)", ParamValues[Ind_TRIX.ID_Period].IntValue.ToString(), ParamValues[Ind_TRIX.ID_Signal].IntValue.ToString());
            }
        }

        override public string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_TRIX.ID_Period].IntValue.ToString(), ParamValues[Ind_TRIX.ID_Signal].IntValue.ToString());
        }

        /// <summary>
        /// Running values of the three price averages and of the signal average; because this is a
        /// struct, assigning it in SaveState and RestoreState copies all four fields.
        /// </summary>
        struct State
        {
            public double lastEMA1;
            public double lastEMA2;
            public double lastEMA3;
            public double lastEMASig;
        }
        State SavedState;
        State CurrentState;
        FastLine MainSeries;
        FastLine SigSeries;
        int period;
        int signal;

        protected override void SetValues()
        {
            period = ParamValues[Ind_TRIX.ID_Period].IntValue;
            signal = ParamValues[Ind_TRIX.ID_Signal].IntValue;

            // EMA smoothing factor 2/(n+1): the default period 20 gives 2/21, about 0.095, and the
            // default signal 2 gives 2/3.
            EmaMult = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);
  
            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

			SetColorThicknessStyle(MainSeries, Ind_TRIX.ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
          
            SetColorThicknessStyle(SigSeries, Ind_TRIX.ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // With signal 1 the multiplier is 2/2 = 1, so after the first bar the signal equals
            // the TRIX value; the line is made fully transparent rather than drawn over the main
            // line.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }

        override public void ClearState()
        {
            CurrentState.lastEMA1 = 0.0;
            CurrentState.lastEMA2 = 0.0;
            CurrentState.lastEMA3 = 0.0;
            CurrentState.lastEMASig = 0.0;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // Takes the larger of the two adjusted EMA lengths, so the warm-up covers whichever
            // average is slower.
            return Math.Max(AdjustForEMA(ParamValues[Ind_TRIX.ID_Signal].IntValue), AdjustForEMA(ParamValues[Ind_TRIX.ID_Period].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double originValue = candle.Close;   //TRIX is based on CLose

            double lastValue = CurrentState.lastEMA3;
            double retVal;
            // All-zero state means no bar has been processed since ClearState. The first close
            // seeds the three price EMAs, so the smoothing does not rise from zero.
            if (CurrentState.lastEMA1 == 0.0 && CurrentState.lastEMA2 == 0.0 && CurrentState.lastEMASig == 0.0)
            {
                CurrentState.lastEMA1 = originValue;
                CurrentState.lastEMA2 = originValue;
                CurrentState.lastEMA3 = originValue;
                CurrentState.lastEMASig = 0.0;

                lastValue = originValue;
                // At the seed bar lastValue equals the close, so this is always 0 and the signal
                // stays seeded at 0.
                retVal = originValue == 0 ? 0 : ((originValue - lastValue) * 100) / originValue;
                CurrentState.lastEMASig += retVal;
            }
            else
            {
                lastValue = CurrentState.lastEMA3; //save previous value

                // The averages are chained: EMA2 smooths the just-updated EMA1, and EMA3 smooths
                // the just-updated EMA2, so these lines must stay in this order. With multiplier
                // 0.1, all three averages at 100 and a close of 110, EMA1 becomes 101, EMA2
                // becomes 100.1 and EMA3 becomes 100.01.
                CurrentState.lastEMA1 = CurrentState.lastEMA1 + (EmaMult * (originValue - CurrentState.lastEMA1));
                CurrentState.lastEMA2 = CurrentState.lastEMA2 + (EmaMult * (CurrentState.lastEMA1 - CurrentState.lastEMA2));
                CurrentState.lastEMA3 = CurrentState.lastEMA3 + (EmaMult * (CurrentState.lastEMA2 - CurrentState.lastEMA3));

                // Continuing the example, a previous EMA3 of 100 and a new one of 100.01 give
                // (0.01 * 100) / 100.01, about 0.01 percent; a zero EMA3 yields 0 instead of a
                // division by zero.
                retVal = CurrentState.lastEMA3 == 0 ? 0 : ((CurrentState.lastEMA3 - lastValue) * 100) / CurrentState.lastEMA3; //currentvalue= last ema3, lastValue = previous ema3
                // The signal is updated in place as an EMA of the TRIX values, using the signal
                // multiplier.
                CurrentState.lastEMASig += EmaMultSig * (retVal - CurrentState.lastEMASig);
            }
            SetLinePoint(MainSeries, xCoord, retVal);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMASig);
        }

        override public void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Shows the last Y of each series, or 0 when that series is missing or empty.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count-1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count-1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;
        }


        #region TRIX_Specific

        /// <summary>
        /// Both multipliers are filled by SetValues and stay 0 until it runs.
        /// </summary>
        private double EmaMult = 0.0;
        private double EmaMultSig = 0.0;

        #endregion
    }
}
