/*
 * Computes an adaptive moving average of a chosen candle value and plots it as a single line. For
 * each candle it divides the net change across the period by the sum of bar-to-bar changes. That
 * efficiency maps to a squared smoothing constant between the fast and slow rates, and the average
 * moves that fraction toward the new value. SetValues reads parameters and the series, ClearState
 * sizes the buffers from the period, and SaveState and RestoreState copy buffers and running state
 * to and from saved copies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    using PRIRONOR.Shared;
    using PRIRONOR.Util;

    // Adaptive Moving Average
    [Serializable]
    public class Ind_AMA : Indicator
	{

		#region Identification

			public static IndFileHeader CurrentIndFileHeaderREF =>
				new IndFileHeader()
				{
					ID = "AMA",
					Name = "AMA",
					ShortName = "AMA",
					CompiledType = typeof(Ind_AMA),
					Version = new Version(1, 0, 0, 0),
					Description = "Adaptive Moving Average - created by Perry Kaufman in his book Smarter Trading (1995).",
					MoreInfoURL ="http://etfhq.com/blog/2011/11/07/adaptive-moving-average-ama-aka-kaufman-adaptive-moving-average-kama/",
					ValueNames = new List<string>() {"Line" }
				};

			public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMain;

        #endregion

        /// <summary>
        /// ParamsString, BarsNeededForAccurateValue and SetValues read these IDs through the
        /// literal numbers 1 to 4.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int ID_Fast = 3;
        public const int ID_Slow = 4;
        public const int ID_ColorThick = 100200;

        #region Constructors (default + copying)
        public Ind_AMA()
            : base()
        {
            IndParamCollection indParamDefinitions = new IndParamCollection();

            indParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));

            indParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            indParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Fast, "Fast", 1, 5000, 2, 1, "12345678"));

            indParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Slow, "Slow", 1, 5000, 30, 1, "12345678"));

            indParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", System.Drawing.Color.Empty, 0));


            ParamDefinitions = indParamDefinitions;
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }
        #endregion

        #region Indicator Parameters
        public override string LongNameWithParams => $"{CurrentIndFileHeaderREF.Name}({ParamsString()})";

        public override string ShortNameWithParams => $"^1AMA({ParamsString() })";
        
        public override string ParamsString(CultureInfo culture = null)
        {
            // 1, 3 and 4 are ID_Period, ID_Fast and ID_Slow, so the defaults give "20,2,30".
            return $"{ParamValues[1].LongValue.ToString()},{ParamValues[3].LongValue.ToString()},{ParamValues[4].LongValue.ToString()}";
        }
        #endregion

        #region Fields used in Drawing and Calculations
        int period;
        int basedOn;
        int fast;
        int slow;

        FastLine theSeries;
        #endregion

        #region Calculations
        /// <summary>
        /// Running values carried from one candle to the next. Because this is a struct, assigning
        /// it to SavedState copies its fields.
        /// </summary>
        struct State
        {
            public double lastAMA;
            public ChartCandle prevCandle;
        }

        FIFOQueue ValueBuffer;
        FIFOQueue DiffBuffer;
        FIFOQueue SavedValueBuffer;
        FIFOQueue SavedDiffBuffer;
        State SavedState;
        State CurrentState;
        public override void ClearState()
        {
            // Sizes use period as set by SetValues, which must run first. ValueBuffer holds one
            // entry more than DiffBuffer because period differences join period + 1 values.
            ValueBuffer = new FIFOQueue(period + 1);
            DiffBuffer = new FIFOQueue(period);
            SavedValueBuffer = new FIFOQueue(period + 1);
            SavedDiffBuffer = new FIFOQueue(period);
            CurrentState.prevCandle = new ChartCandle();
            CurrentState.lastAMA = 0;
        }

        protected override void RestoreState()
        {
            SavedValueBuffer.CopyTo(ValueBuffer);
            SavedDiffBuffer.CopyTo(DiffBuffer);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            ValueBuffer.CopyTo(SavedValueBuffer);
            DiffBuffer.CopyTo(SavedDiffBuffer);

            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up is the longer of the period and AdjustForEMA applied to the larger of fast
            // and slow.
            return Math.Max(ParamValues[1].IntValue, AdjustForEMA(Math.Max(ParamValues[3].IntValue, ParamValues[4].IntValue)));
        }
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, basedOn);
            double diff = GetCandleValue(CurrentState.prevCandle, basedOn);
            // A zero previous value, such as the empty candle ClearState sets, gives the first bar
            // a zero difference rather than a jump from zero.
            if (diff == 0)
                diff = 0;
            else
                diff = Math.Abs(value - diff);

            CurrentState.prevCandle = candle;

            ValueBuffer.Add(value);
            DiffBuffer.Add(diff);

            // e1 is the net move from the oldest buffered value and e2 is the summed bar moves. ef
            // is 0 when nothing moved, which avoids dividing by zero.
            double e1 = Math.Abs(value - ValueBuffer.First);
            double e2 = DiffBuffer.Sum;
            double ef = e2 == 0 ? 0 : e1 / e2;

            double df = 2.0 / (fast + 1.0);
            double ds = 2.0 / (slow + 1.0);

            // With fast 2 and slow 30, df ≈ 0.667 and ds ≈ 0.0645. After squaring, sc runs from
            // about 0.0042 at ef 0 to 0.444 at ef 1.
            double sc = ef * (df - ds) + ds;
            sc *= sc;

            // A lastAMA of 0 seeds the average with the current value. Each later bar moves it sc
            // of the way toward the value.
            CurrentState.lastAMA = CurrentState.lastAMA == 0 ? value : CurrentState.lastAMA + sc * (value - CurrentState.lastAMA);

            SetLinePoint(theSeries, xCoord, CurrentState.lastAMA);
        }
        #endregion

        #region Drawing Support
        protected override void SetValues()
        {
            period = ParamValues[1].IntValue;
            basedOn = ParamValues[2].IntValue;
            fast = ParamValues[3].IntValue;
            slow = ParamValues[4].IntValue;
            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];

            SetColorThicknessStyle(theSeries, ID_ColorThick);
        }
        #endregion

        #region Recalculate + util
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last plotted value, or 0 when there is none. ColorForValueToShow holds the
            // parameter ID whose colour labels it.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
        #endregion
    }
}
