/*
 * Computes a T3 moving average. The chosen candle value runs through a chain of six EMAs that
 * share one multiplier, each EMA smoothing the one before it. The plotted line is a weighted sum
 * of the last four EMAs, with weights built from powers of the amplifier. The first bar of a full
 * recalculation onto an empty series seeds all six EMAs with that value, and later bars update the
 * chain in order. All running values live in one struct, so SaveState and RestoreState copy it by
 * value.
 */
namespace PRIRONOR.Charting
{
    using PRIRONOR.Shared;
    using PRIRONOR.Util;
    using Steema.TeeChart.Styles;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Globalization;

    [Serializable]
    public class Ind_T3 : Indicator
    {
        /// <summary>
        /// The single value "Line" is read from series 0 by Recalculate.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header1 = new IndFileHeader();
                header1.ID = "T3";
                header1.Name = "T-3";
                header1.ShortName = "T-3";
                header1.CompiledType = typeof(Ind_T3);
                header1.Version = new Version(1, 0, 0, 0);
                header1.Description = "T-3 - another moving average, which is a weighted sum of several EMAs.";
                header1.MoreInfoURL = "http://www.binarytribune.com/forex-trading-indicators/t3-moving-average-indicator/";
                header1.ValueNames = new List<string> { "Line" };
                return header1;
            }
        }

        public static IndicatorShowType ShowTypeREF =>
            IndicatorShowType.OnMain;

        public const int ID_Period = 1;
        public const int ID_Amplifier = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorThick = 0x186a4;
        /// <summary>
        /// CurrentState holds the six chained EMAs; SavedState is the copy taken by SaveState.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        private FastLine theSeries;
        private int period;
        /// <summary>
        /// The amplifier and its square and cube are precomputed in SetValues because the weight
        /// formula uses all three on every bar.
        /// </summary>
        private double amp;
        private double amp2;
        private double amp3;
        private int basedOn;
        /// <summary>
        /// The EMA multiplier is 2/(period+1), so the default period 20 gives ≈ 0.0952.
        /// </summary>
        private double EmaMult;

        public Ind_T3()
        {
            this.EmaMult = 0.0;
            IndParamCollection coll1 = new IndParamCollection();
            coll1.Add(IndParamDef.NewIntegerSpinParam(1, "Period", 1.0, 20000.0, 20.0, 1.0, "12345678", null));
            // The amplifier ranges from 0.0099 to 10 with default 0.5. It sets the weights only,
            // not the EMA speed.
            coll1.Add(IndParamDef.NewFloatSpinParam(2, "Amplifier", 0.0099, 10.0, 0.5, 0.01, "12345678", null));
            coll1.Add(IndParamDef.NewComboBoxParam(3, "Based On", 0, StandardBasedOnItems, null));
            coll1.Add(IndParamDef.NewColorStyleThicknessParam(0x186a4, "Line", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
            this.ParamDefinitions = coll1;
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }

        /// <summary>
        /// Only the first EMA is zeroed here. The other five keep their values until the seeding
        /// branch of DoCalcAndPlaceValue overwrites all six.
        /// </summary>
        public override void ClearState()
        {
            this.CurrentState.lastEMA = 0.0;
        }

        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
        }

        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
        }

        public override int BarsNeededForAccurateValue() =>
            base.AdjustForEMA(this.ParamValues[1].IntValue);

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double candleValue = base.GetCandleValue(candle, this.basedOn);
            // Seeding happens only when a full recalculation starts on an empty series. Setting
            // every EMA to the first value makes the first output equal that value.
            if (FullRecalc && (this.theSeries.XValues.Count == 0))
            {
                this.CurrentState.lastEMA = candleValue;
                this.CurrentState.lastEMA2 = candleValue;
                this.CurrentState.lastEMA3 = candleValue;
                this.CurrentState.lastEMA4 = candleValue;
                this.CurrentState.lastEMA5 = candleValue;
                this.CurrentState.lastEMA6 = candleValue;
            }
            else
            {
                // The order matters: each line feeds the EMA just updated above it, so EMA2
                // follows EMA1 of this bar, and so on down the chain.
                this.CurrentState.lastEMA += this.EmaMult * (candleValue - this.CurrentState.lastEMA);
                this.CurrentState.lastEMA2 += this.EmaMult * (this.CurrentState.lastEMA - this.CurrentState.lastEMA2);
                this.CurrentState.lastEMA3 += this.EmaMult * (this.CurrentState.lastEMA2 - this.CurrentState.lastEMA3);
                this.CurrentState.lastEMA4 += this.EmaMult * (this.CurrentState.lastEMA3 - this.CurrentState.lastEMA4);
                this.CurrentState.lastEMA5 += this.EmaMult * (this.CurrentState.lastEMA4 - this.CurrentState.lastEMA5);
                this.CurrentState.lastEMA6 += this.EmaMult * (this.CurrentState.lastEMA5 - this.CurrentState.lastEMA6);
            }
            // Weights are −a³, 3a²+3a³, −6a²−3a−3a³ and 1+3a+3a²+a³, which always sum to 1, so a
            // flat input gives a flat line. With a = 0.5 they are −0.125, 1.125, −3.375 and 3.375.
            double num2 = (((-this.amp3 * this.CurrentState.lastEMA6) + (((3.0 * this.amp2) + (3.0 * this.amp3)) * this.CurrentState.lastEMA5)) + (((-6.0 * this.amp2) - (3.0 * this.amp)) - (3.0 * this.amp3)) * this.CurrentState.lastEMA4) + (((1.0 + (3.0 * this.amp)) + this.amp3) + (3.0 * this.amp2)) * this.CurrentState.lastEMA3;
            base.SetLinePoint(this.theSeries, xCoord, num2);
        }

        public override string LongNameWithParams =>
            string.Format("{1}({0})", this.ParamsString(null), CurrentIndFileHeaderREF.Name);

        public override string ParamsString(CultureInfo culture = null)
        {
            // The amplifier is formatted with the given culture or the current one, so the decimal
            // separator can vary, for example "20,0.5" or "20,0,5".
            CultureInfo currentCulture = culture ?? CultureInfo.CurrentCulture;
            object[] args = new object[] { this.ParamValues[1].LongValue.ToString(), this.ParamValues[2].FloatValue.ToString("##0.###", currentCulture) };
            return string.Format("{0},{1}", args);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // The last point of series 0 is shown, or 0 when there is no series or it is empty.
            this.ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0.0;
            this.ColorForValueToShow[0] = 0x186a4;
        }

        public override string ShortNameWithParams =>
            ("^1T-3(" + this.ParamsString(null) + ")");

        protected override void SetValues()
        {
            // Period and EmaMult must be set before bars are processed, since every EMA step reads
            // EmaMult.
            this.period = this.ParamValues[1].IntValue;
            this.amp = this.ParamValues[2].FloatValue;
            this.amp2 = this.amp * this.amp;
            this.amp3 = this.amp2 * this.amp;
            this.basedOn = this.ParamValues[3].IntValue;
            this.EmaMult = 2.0 / ((double)(this.period + 1));
            this.theSeries = (FastLine) this.PassedSeries[0];
            // The line's color, thickness and style come from the "Line" parameter; false is
            // passed for the on-main flag here.
            base.SetColorThicknessStyle(this.theSeries, 0x186a4, false);
        }

        private struct State
        {
            public double lastEMA;
            public double lastEMA2;
            public double lastEMA3;
            public double lastEMA4;
            public double lastEMA5;
            public double lastEMA6;
        }
    }
}
