/*
 * Computes the two Vortex lines, VI+ and VI-, for each candle. Each candle adds three values to
 * StateFIFOQueue objects created with the period length: its true range, the distance from its
 * high to the previous low, and the distance from its low to the previous high. Each line is one
 * distance queue's Sum divided by the true-range queue's Sum. The previous candle's close, high
 * and low are kept in a State struct; SaveState and RestoreState copy that struct and also tell
 * each queue to save or restore its own state. ClearState recreates the queues from signal, so
 * SetValues has to have read the period first.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.ComponentModel;




namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_VortexIndex : PRIRONOR.Charting.Indicator
    {
        /// <summary>
        /// The previous candle's close, low and high. A stored value of 0 is treated as missing,
        /// and DoCalcAndPlaceValue then uses the current candle's open in its place.
        /// </summary>
        private struct State
        {
            public double PrevClose, PrevLow, PrevHigh;
        }

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Header = new IndFileHeader();
                Header.ID = "VortInd";
                Header.Name = "Vortex";
                Header.ShortName = "Vort";
                Header.CompiledType = typeof(Ind_VortexIndex);
                Header.Version = new Version(1, 0, 0, 0);
                Header.Description = "Vortex Indicator - developed by Etienne Botes and Douglas Siepman ";
                Header.MoreInfoURL = @"https://www.investopedia.com/terms/v/vortex-indicator-vi.asp";
                Header.ValueNames = new List<string>() { "VI+", "VI-" };
                return Header;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Queues for true range, plus movement and minus movement, recreated by ClearState with
        /// signal as their size.
        /// </summary>
        private StateFIFOQueue TRSum, PlusSum, MinusSum;

        public const int ID_Period = 1;
        public const int Ind_ColorPlus = 100200;
        public const int Ind_ColorMin = 100201;


        private State SavedState, CurrentState;
        private Steema.TeeChart.Styles.FastLine BullSeries, BearSeries;
        /// <summary>
        /// The period read by SetValues and passed as the queue size.
        /// </summary>
        private Int32 signal;

        public Ind_VortexIndex() : base()
        {
            IndParamCollection P = new IndParamCollection();
            P.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14));
            P.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorPlus, "VI+", new MTColor(1), 0, DashStyle.Solid, false));
            P.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorMin, "VI-", new MTColor(2), 0, DashStyle.Solid, false));
            ParamDefinitions = P;
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new Double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^^Vort{0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}",
                ParamValues[ID_Period].IntValue.ToString());
        }

        protected override void SetValues()
        {
            signal = ParamValues[ID_Period].IntValue;
            BullSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            BearSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
            // The third argument is true when the indicator sits on the main chart.
            SetColorThicknessStyle(BullSeries, Ind_ColorPlus, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(BearSeries, Ind_ColorMin, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            TRSum = new StateFIFOQueue(signal);
            PlusSum = new StateFIFOQueue(signal);
            MinusSum = new StateFIFOQueue(signal);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            TRSum.RestoreState();
            PlusSum.RestoreState();
            MinusSum.RestoreState();
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            TRSum.SaveState();
            PlusSum.SaveState();
            MinusSum.SaveState();
        }

        public override int BarsNeededForAccurateValue()
        {
            // One bar more than the period, since each bar's values also use the bar before it.
            return ParamValues[ID_Period].IntValue + 1;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // On the first candle PrevClose is 0, so the open stands in for the previous close.
            double TR = GetTrueRange(candle.High, candle.Low, CurrentState.PrevClose == 0 ? candle.Open : CurrentState.PrevClose);
            TRSum.Add(TR);
            PlusSum.Add(Math.Abs(candle.High - (CurrentState.PrevLow == 0 ? candle.Open : CurrentState.PrevLow)));
            MinusSum.Add(Math.Abs(candle.Low - (CurrentState.PrevHigh == 0 ? candle.Open : CurrentState.PrevHigh)));
            double sumTR = TRSum.Sum;
            // Both lines are ratios of sums, and a zero true-range sum yields 0 for both instead
            // of a division by zero. With sums of 30 for plus movement, 20 for minus movement and
            // 40 for true range, VI+ is 0.75 and VI- is 0.5.
            double sumTRp = sumTR == 0 ? 0 : PlusSum.Sum / sumTR;
            double sumTRm = sumTR == 0 ? 0 : MinusSum.Sum / sumTR;
            // The previous values are updated only after the sums, so this candle's movements are
            // measured against the candle before it.
            CurrentState.PrevClose = candle.Close;
            CurrentState.PrevHigh = candle.High;
            CurrentState.PrevLow = candle.Low;

            SetLinePoint(BullSeries, xCoord, sumTRp);
            SetLinePoint(BearSeries, xCoord, sumTRm);
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // A single Y grid line at 0, labeled with the format string 0.
            double[] Ticks = new double[1];
            Ticks[0] = 0;
            SpecialFormat = "0";
            return Ticks;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Publishes the last VI+ and VI- points, or 0 for a series with no points, together
            // with their line color ids.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = Ind_ColorPlus;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = Ind_ColorMin;
        }
    }
}
