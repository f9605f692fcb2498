/*
 * Computes a momentum oscillator bounded to -100..100, plus an EMA signal line, for each candle.
 * SetValues reads the parameters and binds two band series and one line series, and ClearState
 * allocates the change buffers. DoCalcAndPlaceValue then runs once per candle. It splits each
 * price change into a gain and a loss, stores them in rolling buffers, and turns their sums into
 * the oscillator value. SaveState and RestoreState snapshot and roll back the running EMA, the
 * previous price and both buffers together, so a candle can be recomputed from the last saved
 * point.
 */
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ChandeMomentumOscillator : Indicator
    {
        /// <summary>
        /// The ids 1 to 4 are also the indexes into ParamValues, which is why later code mixes
        /// ParamValues[1] with ParamValues[ID_Levels]. The 1002xx ids key the color parameters and
        /// are reused in ColorForValueToShow.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_Levels = 4;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;

        /// <summary>
        /// As a struct, State is copied by value, so assigning it between CurrentState and
        /// SavedState makes a true snapshot without any cloning.
        /// </summary>
        struct State
        {
            public double lastEMA;
            public double prevVal;
        };
        State SavedState, CurrentState;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "CMO";
                header.Name = "Chande Momentum Oscillator";
                header.ShortName = "CMO";
                header.CompiledType = typeof(Ind_ChandeMomentumOscillator);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Chande Momentum Oscillator - created by Tushar Chande.";
                header.MoreInfoURL = "http://www.investopedia.com/terms/c/chandemomentumoscillator.asp";
                header.ValueNames = new List<string>() { "Line", "Signal" };
                header.ValueSeries = new List<int>() { 0, 2 };
                return header;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        HighLow Upper, Lower;
        FastLine SigSeries;

        /// <summary>
        /// Gains and losses are kept in separate queues sized by period. Each has a saved twin for
        /// SaveState and RestoreState.
        /// </summary>
        FIFOQueue BuffPos, SavedBuffPos, BuffNeg, SavedBuffNeg;
        int period, signal;
        int basedOn;
        double HighLevel, LowLevel;
        /// <summary>
        /// This is the EMA smoothing factor for the signal line, set in SetValues from the Signal
        /// parameter.
        /// </summary>
        double EmaMultSig = 0;

        //---------------CONSTRUCTOR---------------
        public Ind_ChandeMomentumOscillator()
        {
            //-----> PARAM DEFINITION
            IndParamCollection iParams = new IndParamCollection();

            iParams.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1,"12345678"));
            iParams.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));

            iParams.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            // The combo item values are indexes into the two level arrays in SetValues, so the two
            // must stay in the same order.
            IndComboItem[] Items = {
                new IndComboItem(0, "None" ),
                new IndComboItem(1, "0"),
                new IndComboItem(2, "30/-30"),
                new IndComboItem(3, "40/-40"),
                new IndComboItem(4, "50/-50"),
                new IndComboItem(5, "60/-60"),
                new IndComboItem(6, "70/-70"),
                new IndComboItem(7, "80/-80"),
                new IndComboItem(8, "90/-90")
            };
            iParams.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 4, Items, false));

            iParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
            iParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));
            iParams.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true, false));
            iParams.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true, false));

            ParamDefinitions = iParams;

            // Series order must match the casts in SetValues: index 0 is the upper band, index 1
            // the lower band and index 2 the signal line.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        //-------------------------------------------

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("CMO(^1{0},^2{1}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString()); }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
        }

        protected override void SetValues()
        {
            // Index 0 ("None") maps to 100/-100, the edges of the fixed axis range, so no level
            // line falls inside the plot. For example, the default index 4 gives 50 and -50.
            int[] num = { 100, 0, 30, 40, 50, 60, 70, 80, 90 };
            HighLevel = num[ParamValues[ID_Levels].IntValue];
            int[] num2 = { -100, 0, -30, -40, -50, -60, -70, -80, -90 };
            LowLevel = num2[ParamValues[ID_Levels].IntValue];

            period = ParamValues[1].IntValue;
            signal = ParamValues[2].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            // For example, signal 2 gives 2/3 and signal 9 gives 0.2. Signal 1 gives 1, which
            // makes the signal line equal the main value.
            EmaMultSig = 2.0 / (signal + 1);

            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];

            bool onMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, onMain);
            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, onMain);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSignal, onMain);
            // With a multiplier of 1 the signal line would lie exactly on the main line, so it is
            // made fully transparent instead.
            if (signal == 1) SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }
        
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.prevVal = 0;
            //MUST REALLOCATE - SOMEHOW THE OPERATION "=" DOES NOT CREATE NEW OBJECT
            BuffPos = new FIFOQueue(period);
            SavedBuffPos = new FIFOQueue(period);
            BuffNeg = new FIFOQueue(period);
            SavedBuffNeg = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffPos.CopyTo(BuffPos);
            SavedBuffNeg.CopyTo(BuffNeg);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BuffPos.CopyTo(SavedBuffPos);
            BuffNeg.CopyTo(SavedBuffNeg);
        }
        
        public override int BarsNeededForAccurateValue()
        {
            // The warm-up must cover whichever is longer: the rolling window of period candles or
            // the EMA settling time for the signal length.
            return Math.Max(ParamValues[1].IntValue, AdjustForEMA(ParamValues[2].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double val = GetCandleValue(candle, basedOn);

            // This must be read before the Add calls below, because it marks the first candle
            // after ClearState, whose EMA is seeded rather than smoothed.
            bool noPrevValue = BuffPos.Count == 0;
            double change = val - CurrentState.prevVal;
            CurrentState.prevVal = val;
            // Each change goes into exactly one buffer as a non-negative amount; the other buffer
            // gets 0, so both stay aligned candle for candle.
            BuffPos.Add(change >= 0 ? change : 0);
            BuffNeg.Add(change < 0 ? -change : 0);

            double denom = BuffPos.Sum + BuffNeg.Sum;
            // For example, gains summing to 6 and losses summing to 2 give (6-2)*100/8 = 50. A
            // window with no movement at all has denom 0 and yields 0 instead of dividing by zero.
            change = denom == 0 ? 0 : (BuffPos.Sum - BuffNeg.Sum) * 100 / denom;
            if (noPrevValue)
            {
                // Seeding with the first value stops the EMA from starting at the 0 left by
                // ClearState.
                CurrentState.lastEMA = change;
            }
            else
            {
                // For example, with a multiplier of 2/3, a lastEMA of 30 and a new value of 60,
                // the result is 30 + 2/3*30 = 50.
                CurrentState.lastEMA += EmaMultSig * (change - CurrentState.lastEMA);
            }

            // The same oscillator value goes into both bands, each paired with its own level, so
            // the Positive and Negative shading set in SetValues can differ per band.
            SetBandPoint(Upper, xCoord, change, HighLevel);
            SetBandPoint(Lower, xCoord, change, LowLevel);
            
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);

        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The axis is fixed to the oscillator's full -100..100 span whatever data is visible.
            min = -100;
            max = 100;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines fall at the chosen levels and at 0. With "None" they sit at -100 and 100,
            // the axis edges.
            double[] num = { LowLevel, 0, HighLevel };
            SpecialFormat = "0";
            return num;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // After the base pass, the newest upper-band value and the newest signal value are
            // shown, or 0 when a series is still empty.
            ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0;
            ColorForValueToShow[0] = Ind_ChandeMomentumOscillator.ID_ColorThickMain;
            ValueToShow[1] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0;
            ColorForValueToShow[1] = Ind_ChandeMomentumOscillator.ID_ColorThickSignal;
        }
    }
}
