/*
 * Computes four chart indicators one candle at a time: a money flow index with a smoothed signal
 * line, a momentum line with a signal, a midpoint moving-average oscillator drawn as coloured
 * bars, and a momentum trend drawn as boxes along the top or bottom of the chart. Each class
 * declares its parameters in its constructor and reads them in SetValues, binding chart series
 * there where it has any. It sizes its FIFO buffers in ClearState and then updates running values
 * in a small State struct on each DoCalcAndPlaceValue call. SaveState and RestoreState copy that
 * struct and the buffers to and from saved copies, so calculation can resume from the saved point.
 * Recalculate calls BaseRecalculate, and three of the classes then record their last plotted
 * values for display.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Money flow index. Typical price times volume is counted as positive or negative flow by
    /// comparing it with the previous bar's typical price. Each side is summed over a window of
    /// Period bars and turned into a 0–100 value, and an EMA of that value forms the signal line.
    /// </summary>
    [Serializable]
    public class Ind_MFI : Indicator
    {
        #region params id
        /// <summary>
        /// The small IDs are calculation parameters and the 1002xx IDs are colour and style
        /// parameters; each must match the ID its definition is given in the constructor, because
        /// ParamValues is indexed by it.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_WildersEMA = 3; //wilder
        public const int ID_Levels = 4;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        #endregion

        #region headers and series setup
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();
                IFH.ID = "MFI";
                IFH.Name = "MFI";
                IFH.ShortName = "MFI";
                IFH.CompiledType = typeof(Ind_MFI);
                IFH.Version = new Version(1, 0, 0, 0);
                IFH.Description = "Money Flow Index - created by Gene Quong and Avrum Soudack. Is also known as Volume-Weighted RSI.";
                IFH.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:money_flow_index_mfi";
                IFH.ValueNames = new List<string>() { "Line", "Signal" };
                // Pairs with ValueNames: "Line" is taken from series 0 (the upper band) and
                // "Signal" from series 2, while the lower band at index 1 supplies no named value.
                IFH.ValueSeries = new List<int>() { 0, 2 };
                return IFH;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }
        #endregion

        #region state stuff

        private State SavedState;
        private State CurrentState;

        struct State
        {
            /// <summary>
            /// lastEMAUp and lastEMADown hold the plain window sums of positive and negative flow
            /// taken from the queues; lastEMA is the signal EMA and prevVal is the previous bar's
            /// typical price.
            /// </summary>
            public double lastEMAUp;
            public double lastEMADown;
            public double lastEMA;
            public double prevVal;
        }

        /// <summary>
        /// Each live queue keeps the last Period flow values for one side, and the Saved queues
        /// hold copies taken by SaveState.
        /// </summary>
        FIFOQueue BuffP;
        FIFOQueue SavedBuffP;
        FIFOQueue BuffN;
        FIFOQueue SavedBuffN;

        #endregion

        private Steema.TeeChart.Styles.HighLow Upper;
        private Steema.TeeChart.Styles.HighLow Lower;
        private Steema.TeeChart.Styles.FastLine SigSeries;

        public Ind_MFI()
        {
            #region param defaults


            IndParamCollection newParamDefinitions = new IndParamCollection();

            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));

            // The combo index chosen here is turned into the high and low levels by the two lookup
            // arrays in SetValues, so the order of these items must match those arrays.
            IndComboItem[] clevels = new IndComboItem[] { new IndComboItem(0, "None"), new IndComboItem(1, "50"), new IndComboItem(2, "90/10"), new IndComboItem(3, "80/20"), new IndComboItem(4, "70/30"), new IndComboItem(5, "60/40") };
            newParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 3, clevels, false));

            newParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line"));
            newParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal"));
            newParamDefinitions.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(MTColor.ID_Positive), 100, true));
            newParamDefinitions.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(MTColor.ID_Negative), 100, true));

            ParamDefinitions = newParamDefinitions;
            #endregion

            #region series setup
            // Series order is upper band, lower band, signal line, and SetValues casts
            // PassedSeries[0..2] in exactly this order.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion

            HighlightFlag_DetectBand = true;

            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1); //H-L series

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams //^1 - red, ^2 - blue
        {
            get { return string.Format("MFI(^1{0},^2{1}^0)", ParamValues[Ind_MFI.ID_Period].IntValue.ToString(), ParamValues[Ind_MFI.ID_Signal].IntValue.ToString()); }
        }

        public override String ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_MFI.ID_Period].IntValue.ToString(), ParamValues[Ind_MFI.ID_Signal].IntValue.ToString());
        }

        private int period;
        private int signal;
        private double HighLevel;
        private double LowLevel;

        protected override void SetValues()
        {
            // Both arrays are indexed by the Levels combo index. The default of 3 gives 80/20,
            // index 1 puts both levels at 50, and "None" (index 0) uses 100/0, the edges of the
            // scale.
            int[] clevelarr = { 100, 50, 90, 80, 70, 60 };
            HighLevel = clevelarr[ParamValues[ID_Levels].IntValue];

            int[] cLowlevelarr = { 0, 50, 10, 20, 30, 40 };
            LowLevel = cLowlevelarr[ParamValues[ID_Levels].IntValue];

            //Calculate EMA basic info


            period = ParamValues[ID_Period].IntValue;
            signal = ParamValues[ID_Signal].IntValue;

            // Standard EMA weight 2/(n+1). For the default signal of 2 this is 2/3, so each new
            // value moves the signal line two thirds of the way toward it.
            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            //expecting upper-lower-signal

            Upper = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
            Lower = (Steema.TeeChart.Styles.HighLow)PassedSeries[1];
            SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[2];

            // onmain is passed to the colour helpers so the styling can differ when the indicator
            // is overlaid on the main chart.
            bool onmain = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetHighLowColors(Upper, ParamValues[Ind_MFI.ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, onmain);
            SetHighLowColors(Lower, ParamValues[Ind_MFI.ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, onmain);
            SetColorThicknessStyle(SigSeries, Ind_MFI.ID_ColorThickSignal, onmain);

            // With Signal = 1 the weight is 2/2 = 1, so the signal line equals the main value
            // exactly; it is drawn with zero alpha instead of being removed, so the series layout
            // stays the same.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        public override void ClearState()
        {
            //state
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastEMA = 0;
            CurrentState.prevVal = 0;


            BuffP = new FIFOQueue(period);
            SavedBuffP = new FIFOQueue(period);
            BuffN = new FIFOQueue(period);
            SavedBuffN = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {

            // The struct is copied by value on assignment, while the queues go through CopyTo, so
            // the live and saved queue objects stay separate after a restore.
            CurrentState = SavedState;
            SavedBuffP.CopyTo(BuffP);
            SavedBuffN.CopyTo(BuffN);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BuffP.CopyTo(SavedBuffP);
            BuffN.CopyTo(SavedBuffN);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up is whichever is longer: filling the flow window, or settling the signal EMA
            // as reckoned by AdjustForEMA.
            return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_Signal].IntValue));
        }

        double EmaMultMain = 0;
        double EmaMultSig = 0;

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            //Buff is FIFO
            //candle is taken from the inputStock

            double TypicalPrice = (candle.Close + candle.High + candle.Low) / 3.0f;
            double Volume = candle.Volume;

            // On the first bar after a clear, the state starts at zero, so the signal line does
            // not start from the close price.
            if (BuffP.Count == 0)
            {
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
                CurrentState.lastEMA = 0;
            }

            // Raw flow is typical price times volume, for example 10 × 500 = 5000. It goes to the
            // positive side if the price rose, the negative side if it fell, and neither if it is
            // unchanged. After ClearState prevVal is 0, so a first bar with a positive price
            // counts as positive flow.
            double v = TypicalPrice * Volume;
            double v2 = v;
            if (TypicalPrice > CurrentState.prevVal) { v2 = 0; }
            else if (TypicalPrice < CurrentState.prevVal) { v = 0; }
            else { v = 0; v2 = 0; }

            // Both queues receive a value on every bar, zero for the side that did not move, so
            // they always cover the same bars.
            BuffP.Add(v);
            BuffN.Add(v2);
            CurrentState.lastEMAUp = BuffP.Sum;
            CurrentState.lastEMADown = BuffN.Sum;
            CurrentState.prevVal = TypicalPrice;


            double mval = 100;
            // When the window holds no negative flow the value is 100, or 50 when it holds no flow
            // at all. For example, positive 300 and negative 100 give a ratio of 3 and a
            // value of 100 - 100/4 = 75.
            double ratio = (CurrentState.lastEMADown == 0) ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            mval = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100 : 100 - 100 / (1 + ratio);

            // Signal EMA starting from 0. With the weight 2/3 and a first value of 100 it becomes
            // 0 + 2/3 × 100 ≈ 66.7.
            CurrentState.lastEMA = CurrentState.lastEMA + EmaMultSig * (mval - CurrentState.lastEMA);

            // Each band gets the current value together with its own level, the high level for the
            // upper band and the low level for the lower one.
            SetBandPoint(Upper, xCoord, mval, HighLevel);
            SetBandPoint(Lower, xCoord, mval, LowLevel);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);

        }

        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The scale is fixed just outside 0–100, whatever the data, so the 0 and 100 extremes
            // stay visible.
            min = -1; max = 101;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines are drawn at the two chosen levels and the 50 midline; with "None" these
            // are 0, 50 and 100.
            double[] arr = new double[] { LowLevel, 50, HighLevel };
            SpecialFormat = "0";
            return arr;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // The displayed main value is read from the last high value of the upper band series,
            // and the signal from the signal series; both fall back to 0 when nothing has been
            // plotted.
            ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;
        }

    }

    /// <summary>
    /// Momentum: the difference between the current price and the value at the front of a
    /// Period-length queue, plotted as a line together with an EMA of it as the signal line.
    /// </summary>
    [Serializable]
    public class Ind_Momentum : Indicator
    {
        #region params id
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;
        #endregion

        #region headers and series setup
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();
                IFH.ID = "Momentum";
                IFH.Name = "Momentum";
                IFH.ShortName = "Mom";
                IFH.CompiledType = typeof(Ind_Momentum);
                IFH.Version = new Version(1, 0, 0, 0);
                IFH.ValueNames = new List<string>() { "Line", "Signal" };
                return IFH;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }
        #endregion

        #region state stuff

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// lastEMA is the only running value; the price history lives in Buff.
        /// </summary>
        struct State
        {
            public double lastEMA;
        }

        FIFOQueue Buff;
        FIFOQueue SavedBuff;

        #endregion

        private Steema.TeeChart.Styles.FastLine MainSeries;
        private Steema.TeeChart.Styles.FastLine SigSeries;

        public Ind_Momentum()
        {
            #region param defaults


            IndParamCollection newParamDefinitions = new IndParamCollection();

            // Defaults are a Period of 14 and a smoothing of 3. "Based On" chooses which candle
            // value GetCandleValue returns.
            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Smooth", 1, 5000, 3, 1, "12345678"));

            newParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            newParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line"));
            newParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal"));

            ParamDefinitions = newParamDefinitions;
            #endregion

            #region series setup
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams //^1 - red, ^2 - blue
        {
            get { return string.Format("Mom(^1{0},^2{1}^0)", ParamValues[Ind_Momentum.ID_Period].IntValue.ToString(), ParamValues[Ind_Momentum.ID_Signal].IntValue.ToString()); }
        }

        public override String ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_Momentum.ID_Period].IntValue.ToString(), ParamValues[Ind_Momentum.ID_Signal].IntValue.ToString());
        }

        private int period;
        private int signal;
        private int basedOn;

        protected override void SetValues()
        {
            // SetValues also sets EmaMult to 2/(signal+1) and casts PassedSeries[0] and [1] as the
            // main and signal lines, matching the two Line entries added in the constructor.
            period = ParamValues[ID_Period].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            //Calculate EMA basic info

            EmaMult = 2.0 / (signal + 1.0);

            //expecting main-signal

            MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, Ind_Momentum.ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, Ind_Momentum.ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // A smoothing of 1 gives a weight of 1, which makes the signal line the same as the
            // main line, so it is made fully transparent.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        public override void ClearState()
        {
            //state
            CurrentState.lastEMA = 0;
            // Sized from period, so SetValues must run first.
            Buff = new FIFOQueue(period);
            SavedBuff = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {

            CurrentState = SavedState;
            SavedBuff.CopyTo(Buff);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buff.CopyTo(SavedBuff);
        }

        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_Signal].IntValue));
        }

        double EmaMult = 0;

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double currentValue = GetCandleValue(candle, basedOn);

            Buff.Add(currentValue);

            // Read after the new value has been added, so the difference spans from the front of
            // the queue to the current bar.
            double lastValue = Buff.First;

            double M = 0;
            // On the first bar there is nothing to compare with, so both the line and the EMA are
            // seeded at 100. From then on M is a plain difference; for example, a current value of
            // 110 with 104 at the front gives 6.
            if (Buff.Count == 1)
            {
                CurrentState.lastEMA = 100;
                M = 100;
            }
            else
            {
                M = currentValue - lastValue;
            }

            // EMA step. With a smoothing of 3 the weight is 0.5, so after the seed of 100 a second
            // bar with M = 2 gives 100 + 0.5 × (2 − 100) = 51.
            CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (M - CurrentState.lastEMA);
            SetLinePoint(MainSeries, xCoord, M);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // A single-element array holds 0, so the only grid line is at zero.
            double[] arr = new double[1];
            SpecialFormat = "0";
            return arr;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Guards against a missing series or an empty one, falling back to 0.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;
        }

    }

    /// <summary>
    /// Difference between a short and a long simple average of each bar's (High+Low)/2, drawn as
    /// bars. A bar is coloured positive when the value rose from the previous bar and negative
    /// otherwise.
    /// </summary>
    [Serializable]
    public class Ind_MomentumOscillator : Indicator
    {
        #region params id
        public const int ID_Short = 1;
        public const int ID_Long = 2;
        public const int ID_ColorPositive = 100200;
        public const int ID_ColorNegative = 100201;
        #endregion

        #region headers and series setup
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();
                IFH.ID = "MOMOSC";
                IFH.Name = "Momentum Oscillator";
                IFH.ShortName = "MO";
                IFH.CompiledType = typeof(Ind_MomentumOscillator);
                IFH.Version = new Version(1, 0, 0, 0);
                IFH.ValueNames = new List<string>() { "Main" };
                return IFH;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }
        #endregion

        public Ind_MomentumOscillator()
        {
            #region param defaults


            IndParamCollection newParamDefinitions = new IndParamCollection();

            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Short, "Short", 1, 5000, 5, 1, "12345678"));
            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Long, "Long", 1, 5000, 34, 1, "12345678"));


            newParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive",new MTColor(MTColor.ID_Positive)));
            newParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative",new MTColor(MTColor.ID_Negative)));

            ParamDefinitions = newParamDefinitions;
            #endregion

            #region series setup
            SeriesTypeList.Add(IndSeriesTypes.Bar);

            #endregion

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        private Steema.TeeChart.Styles.Bar BandLine;

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("MO({0})", ParamsString()); }
        }

        public override String ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_MomentumOscillator.ID_Short].LongValue.ToString(), ParamValues[Ind_MomentumOscillator.ID_Long].LongValue.ToString());
        }

        private int Shortperiod;
        private int Longperiod;

        protected override void SetValues()
        {
            Shortperiod = ParamValues[ID_Short].IntValue;
            Longperiod = ParamValues[ID_Long].IntValue;
            BandLine = (Steema.TeeChart.Styles.Bar)PassedSeries[0];

            // The bar series is handed to Highlight by reference before its colours are chosen.
            Highlight(ref BandLine);

            // Scan runs use plain black; otherwise the colour comes from the parameter for the
            // parent's colour set.
            NegColor = IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            PosColor = IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            // On the main chart both colours are blended halfway toward the background colour so
            // the bars do not hide the candles.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                NegColor = NegColor.Fade(ChartColors.Back1, 0.5);
                PosColor = PosColor.Fade(ChartColors.Back1, 0.5);
            }
        }

        //state
        struct State
        {
            /// <summary>
            /// PrevVal is the previous bar's oscillator value, used only to choose the colour of
            /// the next bar.
            /// </summary>
            public double PrevVal;
        }

        private State SavedState;
        private State CurrentState;

        System.Drawing.Color NegColor;
        System.Drawing.Color PosColor;

        FIFOQueue SavedShortBuff;
        FIFOQueue SavedLongBuff;
        FIFOQueue ShortBuff;
        FIFOQueue LongBuff;

        public override void ClearState()
        {
            // Only the queues are rebuilt here; CurrentState.PrevVal is not reset.
            ShortBuff = new FIFOQueue(Shortperiod);
            LongBuff = new FIFOQueue(Longperiod);
            SavedShortBuff = new FIFOQueue(Shortperiod);
            SavedLongBuff = new FIFOQueue(Longperiod);

        }

        protected override void RestoreState()
        {
            SavedShortBuff.CopyTo(ShortBuff);
            SavedLongBuff.CopyTo(LongBuff);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            ShortBuff.CopyTo(SavedShortBuff);
            LongBuff.CopyTo(SavedLongBuff);
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // The long average needs the most bars, so the warm-up is the larger of the two
            // periods.
            return Math.Max(ParamValues[ID_Short].IntValue, ParamValues[ID_Long].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Both queues receive the same midpoint price, so they differ only in how many bars
            // they average.
            double price = (candle.High + candle.Low) / 2;
            ShortBuff.Add(price);
            LongBuff.Add(price);
            // For example, a short average of 101.2 and a long average of 100.5 give 0.7.
            price = ShortBuff.Average - LongBuff.Average;

            // The comparison is with the previous value, not with zero: 0.7 after 0.4 is drawn in
            // the positive colour, and an equal or lower value in the negative colour.
            if (price > CurrentState.PrevVal)
                SetBarPoint(BandLine, xCoord, price, PosColor);
            else
                SetBarPoint(BandLine, xCoord, price, NegColor);
            CurrentState.PrevVal = price;
        }


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            // Unlike the bar colours, the colour of the displayed value follows the sign of the
            // last value.
            ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
        }
    }

    /// <summary>
    /// Momentum trend with no chart series. For each bar it stores an x position and an up/down
    /// flag in boxes, and DrawCustomAfterSeries paints them as small boxes along the top (up) or
    /// bottom (down) edge of the chart area.
    /// </summary>
    [Serializable]
    public class Ind_MomentumTrend : Indicator
    {
        #region params id
        public const int ID_LongPeriod = 1;
        public const int ID_ShortPeriod = 2;
        public const int ID_UpColor = 100200;
        public const int ID_DownColor = 100201;
        #endregion

        #region headers and series setup

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();
                IFH.ID = "MomentumTrend";
                IFH.Name = "Momentum Trend";
                IFH.ShortName = "MTr";
                IFH.CompiledType = typeof(Ind_MomentumTrend);
                IFH.Version = new Version(1, 0, 0, 0);
                IFH.Description = "Momentum Trend - shows very short term momentum trend as a box either on top of the chart (for positive trend) or on the bottom.";
                IFH.MoreInfoURL = "";
                IFH.CanBeUsedInPaintbar = false;
                return IFH;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
        #endregion

        public Ind_MomentumTrend()
        {
            #region param defaults

            IndParamCollection newParamDefinitions = new IndParamCollection();

            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_LongPeriod, "Long", 1, 5000, 50, 1, "100000"));
            newParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_ShortPeriod, "Short", 1, 5000, 25, 1, "100000"));

            newParamDefinitions.Add(IndParamDef.NewColorParam(ID_UpColor, "Up",new MTColor(MTColor.ID_Positive)));
            newParamDefinitions.Add(IndParamDef.NewColorParam(ID_DownColor, "Down",new MTColor(MTColor.ID_Negative)));

            ParamDefinitions = newParamDefinitions;
            #endregion

            #region series setup
            // no indicator series.
            #endregion

            ValueToShow = null;
            ColorForValueToShow = null;
        }

        /// <summary>
        /// One box per bar: xVal is the bar's x coordinate and up chooses the top or bottom edge
        /// and the colour.
        /// </summary>
        struct trendbox
        {
            public double xVal;
            public bool up;

            public trendbox(double _xval, bool _up)
            {
                xVal = _xval;
                up = _up;
            }
        }

        /// <summary>
        /// Orders boxes by xVal only, which is what the BinarySearch in FindNewFirstPoint needs.
        /// </summary>
        private class trendboxComparer : IComparer<trendbox>
        {
            public int Compare(trendbox left, trendbox right)
            {
                return left.xVal.CompareTo(right.xVal);
            }
        }

        /// <summary>
        /// boxes is not part of the saved State, so SaveState and RestoreState leave it alone; only
        /// ClearState empties it.
        /// </summary>
        private List<trendbox> boxes = new List<trendbox>();

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("^^MTr({0})", ParamsString()); }
        }

        public override String ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_MomentumTrend.ID_LongPeriod].IntValue.ToString(), ParamValues[Ind_MomentumTrend.ID_ShortPeriod].IntValue.ToString());
        }

        private int longperiod;
        private int shortperiod;

        protected override void SetValues()
        {
            //Get input settings
            longperiod = ParamValues[ID_LongPeriod].IntValue;
            shortperiod = ParamValues[ID_ShortPeriod].IntValue;

            // Both EMAs in DoCalcAndPlaceValue use this one weight from the Short period; for 25
            // it is 2/26 ≈ 0.077. The Long period sets only the queue length.
            EMAMult = 2.0d / (shortperiod + 1.0d);
        }

        //state
        struct State
        {
            public double prevEMA1;
            public double prevEMA2;
        }

        double EMAMult = 0;
        private State SavedState;
        private State CurrentState;

        FIFOQueue SavedBuffer;
        FIFOQueue Buffer;

        public override void ClearState()
        {
            // Resets both EMAs to 0, rebuilds the queues at the Long length and empties boxes.
            CurrentState = new State(); //default

            Buffer = new FIFOQueue(longperiod);
            SavedBuffer = new FIFOQueue(longperiod);

            boxes.Clear();
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffer.CopyTo(Buffer);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_LongPeriod].IntValue, AdjustForEMA(ParamValues[ID_ShortPeriod].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // A full recalculation that starts with no boxes clears all state first, so queues and
            // EMAs from an earlier pass are not carried over.
            if (FullRecalc && boxes.Count == 0)
            {
                ClearState();
            }

            // The first bar only seeds the queue and records an up box, since there is no
            // difference to smooth yet.
            if (boxes.Count == 0)
            {
                CurrentState.prevEMA1 = 0;
                CurrentState.prevEMA2 = 0;
                Buffer.Add(candle.Close);
                boxes.Add(new trendbox(xCoord, true));
            }
            else
            {
                // ind is the queue's back-minus-front difference before the new close is added and
                // ind_ is the same difference after it, so the two EMAs follow the difference one
                // bar apart.
                double ind = Buffer.Last - Buffer.First;
                Buffer.Add(candle.Close);
                double ind_ = Buffer.Last - Buffer.First;

                // The box is up when the EMA of the earlier difference exceeds the EMA of the
                // current one.
                CurrentState.prevEMA1 += EMAMult * (ind - CurrentState.prevEMA1);
                CurrentState.prevEMA2 += EMAMult * (ind_ - CurrentState.prevEMA2);

                //plot
                if (seriesIndex < boxes.Count)
                {
                    // trendbox is a struct, so the list returns a copy: it has to be read, changed
                    // and written back for the change to stick. Only the flag is replaced and the
                    // stored x is kept.
                    var newbox = boxes[seriesIndex];
                    newbox.up = CurrentState.prevEMA1 > CurrentState.prevEMA2;
                    boxes[seriesIndex] = newbox;
                }
                else
                    boxes.Add(new trendbox(xCoord, CurrentState.prevEMA1 > CurrentState.prevEMA2));
            }

        }

        /// <summary>
        /// Colour from the first value of the given parameter for the parent's colour set, or black
        /// in scan runs.
        /// </summary>
        public Color MakeColor(int ID)
        {
            var P = ParamValues[ID];
            Color newcolor = IsForScan ? System.Drawing.Color.Black : P.Values[0].Color.GetColor(Parent.ColorSetID);
            return newcolor;
        }

        /// <summary>
        /// The legend swatch shows the up colour in its top-left quarter and the down colour in its
        /// bottom-right quarter.
        /// </summary>
        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, System.Drawing.Rectangle R)
        {
            Color upc = MakeColor(ID_UpColor);
            Color dwc = MakeColor(ID_DownColor);

            g.Brush.Color = upc;
            g.Pen.Color = upc;
            g.Rectangle(R.Left, R.Top, R.Left + R.Width / 2, R.Top + R.Height / 2);

            g.Brush.Color = dwc;
            g.Pen.Color = dwc;
            g.Rectangle(R.Left + R.Width / 2, R.Top + R.Height / 2, R.Right, R.Bottom);
        }

        /// <summary>
        /// Returns the index of the first box with xVal at or after xMin, clamped to the last box.
        /// With xVals 10, 20, 30, xMin 15 gives ~(−2) = 1 and xMin 40 gives 3, clamped to 2. An
        /// empty list gives −1.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            int idx = boxes.BinarySearch(new trendbox(xMin, false), new trendboxComparer());
            if (idx < 0)
                idx = ~idx;
            if (idx >= boxes.Count)
                idx = boxes.Count - 1;
            return idx;
        }

        public override bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Steema.TeeChart.Styles.Series> series, System.Drawing.Rectangle CRect, bool align)
        {
            int i = 0;
            int endidx = 0;
            DetectRects.Clear();
            DetectRectLayer = Layer.First;

            try
            {
                // When either of these two boolean parameters is set, nothing is drawn.
                if (ParamValues[100001].BooleanValue
                    || ParamValues[100006].BooleanValue)
                    return false;

                if (boxes == null) return false;

                double xmin = this.XAxis.Minimum;
                double xmax = this.XAxis.Maximum;

                i = FindNewFirstPoint(xmin);

                // Boxes span the candle width plus one pixel on each side; a CandleWidth of 8
                // gives a halfWidth of 5, so a box runs from x−5 to x+5.
                int halfWidth = CandleWidth / 2 + 1;

                // Boxes are 9 pixels tall when highlighted with the thicker-selection setting, and
                // 6 otherwise.
                int boxheight = Highlighted && Chart_IndSelectThickness ? 9 : 6;

                // While highlighting bars and shapes is on, both directions use the selection
                // colour.
                Color upc = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_UpColor].ColorValue.GetColor(this.Parent.ColorSetID);
                Color dwc = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_DownColor].ColorValue.GetColor(this.Parent.ColorSetID);

                endidx = Math.Max(i, 0);
                g.Pen.Width = highlightwidth(1);
                // Starts from the first visible box (clamped to at least 0, so an empty list draws
                // nothing) and stops at the first box past the right edge of the axis.
                while (endidx < boxes.Count && boxes[endidx].xVal <= xmax)
                {
                    int xPos = XAxis.CalcXPosValue(boxes[endidx].xVal);
                    if (boxes[endidx].up)
                    {
                        g.Brush.Color = upc;
                        g.Pen.Color = upc;
                        // g.Rectangle takes corner coordinates (left, top, right, bottom), not a
                        // width and height.
                        g.Rectangle(xPos - halfWidth, CRect.Top, xPos + halfWidth, CRect.Top + boxheight);
                        // The hit area is a System.Drawing.Rectangle (x, y, width, height) widened
                        // by 4 pixels on each side, so a halfWidth of 5 gives 18 pixels starting
                        // at x−9.
                        DetectRects.Add(new System.Drawing.Rectangle(xPos - halfWidth - 4, CRect.Top, halfWidth * 2 + 8, boxheight));
                    }
                    else
                    {
                        g.Brush.Color = dwc;
                        g.Pen.Color = dwc;
                        g.Rectangle(xPos - halfWidth, CRect.Bottom - boxheight, xPos + halfWidth, CRect.Bottom);
                        DetectRects.Add(new System.Drawing.Rectangle(xPos - halfWidth - 4, CRect.Bottom - boxheight, halfWidth * 2 + 8, boxheight));
                    }
                    endidx++;
                }
                g.Pen.Width = 1;
            }
            catch (Exception ex)
            {
                // Drawing errors are logged with the loop index and box count and then swallowed;
                // the method returns false on every path.
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, ex, string.Format("MTr Draw: {0} | index={1}, dots.Count={2}", ex.Message, endidx, boxes.Count)));
            }
            return false;
        }

        /// <summary>
        /// Left empty so that this indicator does not change the chart's vertical range.
        /// </summary>
        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {

        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
