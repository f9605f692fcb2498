/*
 * Computes a percent-B value for each candle: where the chosen candle value lies between a lower
 * and an upper band set stDevMult standard deviations around a moving average, scaled so the lower
 * band is 0 and the upper band is 100. SetValues copies the parameters and the two band series
 * into fields. ClearState sizes the rolling queues from period, which only SetValues sets.
 * DoCalcAndPlaceValue then feeds one candle at a time through the queue and the optional EMA.
 * SaveState and RestoreState snapshot and roll back the queue and the EMA, so calculation can
 * resume from the saved point, and Recalculate publishes the latest value for display.
 */
using C1.Win.C1SuperTooltip;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using Candle = PRIRONOR.Charting.ChartCandle;
using Series = Steema.TeeChart.Styles.Series;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Percent-B indicator drawn as two band series that carry the same plotted value, each paired
    /// with one of the two level values.
    /// </summary>
    [Serializable]
    public class Ind_PercentB : Indicator
    {
        /// <summary>
        /// Returns a new header on each access; its single value name matches the one slot in
        /// ValueToShow.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF => new IndFileHeader
        {
            ID = "PercentB",
            Name = "Percent B",
            ShortName = "PerB",
            CompiledType = typeof(Ind_PercentB),
            Version = new Version(1, 0, 0, 2),
            ValueNames = new List<string>() { "Line" }
        };

        public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMainLowerThird;


        /// <summary>
        /// Keys into ParamValues; each must match the ID given to the matching IndParamDef in the
        /// constructor.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_StDev = 2;
        public const int ID_BasedOn = 3;
        public const int ID_UseEMA = 5;
        public const int ID_Levels = 6;
        public const int ID_ColorThickMain = 100_200;
        public const int ID_ColorPositive = 100_202;
        public const int ID_ColorNegative = 100_203;

        /// <summary>
        /// Buffer holds the most recent period candle values for the average and standard
        /// deviation; SavedBuffer is its snapshot for RestoreState.
        /// </summary>
        private FIFOQueue SavedBuffer;
        private FIFOQueue Buffer;

        private int period;
        private double stDevMult;
        private int basedOn;
        private bool useEMA;

        /// <summary>
        /// Being a struct, assigning CurrentState to SavedState copies lastEMA, so saving the EMA
        /// needs no clone.
        /// </summary>
        private struct State
        {
            public double lastEMA;
        }
        private State SavedState, CurrentState;

        private Steema.TeeChart.Styles.HighLow Upper, Lower;
        /// <summary>
        /// Level values from the Overbought/Oversold choice; -1000 in LowLevel marks the None
        /// choice.
        /// </summary>
        private double HighLevel, LowLevel;
        private double EmaMult = 0;


        public Ind_PercentB() : base()
        {
            #region Parameters

            IndParamCollection c = new IndParamCollection();
            c.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
            c.Add(IndParamDef.NewFloatSpinParam(ID_StDev, "St. Dev.", 0, 20, 2, .1));

            c.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 0));

            c.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            // Item values 0 to 7 index the level tables in SetValues, so a new item needs an entry
            // in both tables.
            IndComboItem[] items = new IndComboItem[] { new IndComboItem(0, "None"), new IndComboItem(1, "50"), new IndComboItem(2, "70/30"),
                        new IndComboItem(3, "80/20"), new IndComboItem(4, "90/10"), new IndComboItem(5, "100/0"), new IndComboItem(6, "110/-10"),
                        new IndComboItem(7, "120/-20")};
            c.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 5, items, false));
            c.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            c.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true, false));
            c.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true, false));

            ParamDefinitions = c;

            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);

            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();
            // Series 1 carries the same percent-B value as series 0, so only series 0 is traced.
            SeriesNotToTrace.Add(1);
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
            #endregion
        }


        public override string LongNameWithParams => string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);

        public override string ShortNameWithParams => string.Format("^1PerB({0})", ParamsString());

        /// <summary>
        /// Indexes 1 and 2 equal ID_Period and ID_StDev; period 20 with multiplier 2.5 gives
        /// "20,2.5", the multiplier showing up to three decimals in the given culture.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            culture = culture ?? System.Globalization.CultureInfo.CurrentCulture;
            long p = ParamValues[1].LongValue;
            double d = ParamValues[2].FloatValue;
            return string.Format("{0},{1}", p, d.ToString("##0.###", culture));
        }

        protected override void SetValues()
        {
            // Indexed by the Levels choice, e.g. 3 gives 80 and 20; index 0 gives the 1000/-1000
            // pair that the other methods test for.
            double[] levels = new double[8] { 1000, 50, 70, 80, 90, 100, 110, 120 };
            HighLevel = levels[ParamValues[ID_Levels].IntValue];

            double[] levels2 = new double[8] { -1000, 50, 30, 20, 10, 0, -10, -20 };
            LowLevel = levels2[ParamValues[ID_Levels].IntValue];

            Upper = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
            Lower = (Steema.TeeChart.Styles.HighLow)PassedSeries[1];

            period = ParamValues[ID_Period].IntValue;
            // Smoothing factor of a standard EMA; period 20 gives 2/21, about 0.095.
            EmaMult = 2.0 / (period + 1);

            stDevMult = ParamValues[ID_StDev].FloatValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            useEMA = ParamValues[ID_UseEMA].IntValue != 0;

            var OnChart = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, OnChart);
            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, OnChart);
        }

        public override void ClearState()
        {
            // Resets the EMA and replaces both queues with empty ones sized by period as set in
            // SetValues.
            CurrentState.lastEMA = 0;
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;

            // restore the buffer
            SavedBuffer.CopyTo(Buffer);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;

            // save the buffer
            Buffer.CopyTo(SavedBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }
        protected override void DoCalcAndPlaceValue(double xCoord, Candle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double mid_value = GetCandleValue(candle, basedOn);

            // The current value enters the queue before the average and deviation are taken, so
            // both include it.
            Buffer.Add(mid_value);

            double MA;
            if (useEMA)
            {
                // On a full recalculation, before Upper has any point, the EMA is seeded with the
                // first value; after that each step moves it by EmaMult of the gap, e.g. 100 with
                // value 110 and period 20 gives about 100.95.
                if (FullRecalc && Upper.XValues.Count == 0)
                    CurrentState.lastEMA = mid_value;
                else
                    CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (mid_value - CurrentState.lastEMA);
                MA = CurrentState.lastEMA;
            }
            else
            {
                MA = Buffer.Average;
            }

            var stdev = Buffer.GetStDev(true);
            // The bands are MA plus and minus stDevMult times stdev, so %B is (value minus lower
            // band) times 100 over the band width; MA 100, stdev 5, multiplier 2 and value 105
            // give 15*100/20 = 75. Zero deviation yields 0 instead of dividing by zero.
            double percentB = (stdev == 0) ? 0 : (((mid_value - (MA - stDevMult * stdev)) * 100) / (2 * stDevMult * stdev));
            // With None, both band points use the %B value for both ends.
            if (LowLevel == -1000)
            {
                SetBandPoint(Upper, xCoord, percentB, percentB);
                SetBandPoint(Lower, xCoord, percentB, percentB);
            }
            else
            {
                // Upper pairs %B with the high level and Lower with the low level.
                SetBandPoint(Upper, xCoord, percentB, HighLevel);
                SetBandPoint(Lower, xCoord, percentB, LowLevel);
            }
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            SpecialFormat = "0";
            // Grid line at 50 plus the two level lines when levels are chosen, labelled with no
            // decimals.
            if (LowLevel == -1000) return new double[] { 50 };
            else return new double[] { LowLevel, 50, HighLevel };
        }

        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            base.GetMinMaxY(series, ref min, ref max, xmin, xmax);
            // Widens the range so 0 to 100 always stays visible.
            if (min > 0) min = 0;
            if (max < 100) max = 100;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The last HighValues entry of Upper, or 0 before any point exists.
            ValueToShow[0] = ((Upper != null) && (Upper.Count > 0)) ? Upper.HighValues[Upper.Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickMain;
        }
    } //--- End CLASS Ind_PercentB




}
