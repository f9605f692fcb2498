/*
 * Plots a trendline on the main price chart whose averaging length follows a cycle period measured
 * bar by bar from the candles' high-low midpoints. For each candle DoCalcAndPlaceValue turns the
 * midpoint history into in-phase and quadrature components and converts them to a phase angle. It
 * then sums phase changes until a full 360 degrees is covered to find the period, and averages
 * that many midpoints. The carried phase and periods live in State and the history in five queues;
 * ClearState builds them, SaveState snapshots all of them and RestoreState rolls all of them back
 * together.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Drawing;
using System.Globalization;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_InstTrend : Indicator
    {
        /// <summary>
        /// Scalars carried from one bar to the next. PrevValue5 holds the previous smoothed
        /// InstPeriod, not a price sum. Being a struct, it is copied whole by SaveState and
        /// RestoreState.
        /// </summary>
        private struct State
        {
            public double PrevPhase;
            public double PrevInstPeriod;
            public double PrevValue5;
        }

        #region Parameters
        public const int ID_Hilbert = 1;
        public const int ID_ColorLine = 100200;
        #endregion

        public static IndFileHeader CurrentIndFileHeaderREF { get { IndFileHeader header = new IndFileHeader(); header.ID = "InstTrend"; header.Name = "Instantaneous Trendline"; header.ShortName = "ITrend"; header.CompiledType = typeof(Ind_InstTrend); header.Version = new Version(1, 0, 0, 0); header.Description = "John Ehler's Instantaneous Trendline Indicator (with a possible Hilbert Transform)"; header.MoreInfoURL = "http://indicators.example/research/market-mode-strategies.doc"; header.ValueNames = new List<string> { "Line" }; return header; } }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

        private FastLine TheLine;

        private bool Hilbert;

        #region STATE

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Newest-first histories read with item(n), n bars back; ClearState sizes each one to the
        /// deepest offset at which it is read.
        /// </summary>
        private StateFIFOQueue Price;
        private StateFIFOQueue Value3;
        private StateFIFOQueue DeltaPhase;
        private StateFIFOQueue InPhase;
        private StateFIFOQueue Quadrature;

        #endregion

        public Ind_InstTrend()
        {
            IndParamCollection pd = new IndParamCollection();
            pd.Add(IndParamDef.NewCheckBoxParam(ID_Hilbert, "Use Hilbert Transform", 1));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLine, "Line", Color.Empty));
            ParamDefinitions = pd;


            SeriesTypeList.Add(IndSeriesTypes.Line);

            //one single implicit value in this indicator
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams { get { return String.Format("{1}{0}", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("ITrend{0}", ColorParamsString()); } }
        public override string ParamsString(CultureInfo culture = null) { return ParamValues[ID_Hilbert].IntValue == 1 ? "(H)" : ""; }
        public string ColorParamsString(CultureInfo culture = null) { return ParamsString(culture); }

        /// <summary>
        /// Opacity is a percentage scaled to 0..255 before the color is overlaid on the chart
        /// background, e.g. 40 gives 102; when computing for a scan the result is black regardless.
        /// </summary>
        public Color MakeColor(int ID)
        {
            ParVal PC = ParamValues[ID];
            Color col = IsForScan ? Color.Black : PC.Values[0].Color.GetColor(Parent.ColorSetID);
            double opacity = PC.Values[1].Double;
            col = IsForScan ? Color.Black : Parent.ChartBackgroundColor.Overlay(col, Convert.ToInt32(opacity * 255.0 / 100.0));
            return col;
        }

        #region Functions used by the core

        protected override void SetValues()
        {
            Hilbert = ParamValues[ID_Hilbert].IntValue == 1;

            TheLine = (FastLine)PassedSeries[0];

            SetColorThicknessStyle(TheLine, ID_ColorLine, false);
        }
        #endregion

        #region State Functions
		
		/// <summary>
		/// Capacities match the reads in DoCalcAndPlaceValue: Price covers offset 7 and averages of
		/// up to 40 bars, Value3 offset 6, DeltaPhase the 41 entries the period loop sums, InPhase
		/// offset 2 and Quadrature offset 1.
		/// </summary>
		public override void ClearState()
		{
			CurrentState = new State();
			Price = new StateFIFOQueue(50);
			Value3 = new StateFIFOQueue(7);
			DeltaPhase = new StateFIFOQueue(41);
			InPhase = new StateFIFOQueue(5);
			Quadrature = new StateFIFOQueue(3);
		}

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            Price.RestoreState();
            Value3.RestoreState();
            DeltaPhase.RestoreState();
            InPhase.RestoreState();
            Quadrature.RestoreState();
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Price.SaveState();
            Value3.SaveState();
            DeltaPhase.SaveState();
            InPhase.SaveState();
            Quadrature.SaveState();
        }
        
        #endregion

        #region Functions used by the core

        public override int BarsNeededForAccurateValue()
        {
            return 40;
        }

        #region Calculator

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double a1, b1, c1;
            double Value2;

            // The input is the candle's high-low midpoint, and Value3 below is its change over 7
            // bars.
            Price.Add((candle.High + candle.Low) / 2.0);

            const double Alpha1ITrend = 0.635;
            const double Alpha2ITrend = 0.338;

            if (Hilbert)
            {
                Value3.Add(Price.item(0) - Price.item(7));

                double value = Value3.item(3);
                // In Hilbert mode the in-phase input is Value3 from 3 bars back and Value1 is a
                // weighted mix of Value3 differences; both are smoothed against their previous
                // output with weights summing to 1.
                double Value1 = .75 * (Value3.item(0) - Value3.item(6)) + .25 * (Value3.item(2) - Value3.item(4));

                InPhase.Add(.33 * value + .67 * InPhase.item(0));
                Quadrature.Add(.2 * Value1 + .8 * Quadrature.item(0));
            }
            else
            {
                Value3.Add(Price.item(0) - Price.item(7));

                // Without Hilbert, both components are recursive filters over lagged Value3 that
                // feed back on their own earlier outputs, InPhase from 2 bars back and Quadrature
                // from 1.
                InPhase.Add((1.25 * (Value3.item(4) - Alpha1ITrend * Value3.item(2)) 
                            + Alpha1ITrend * InPhase.item(2)));
                Quadrature.Add((Value3.item(2) - Alpha2ITrend * Value3.item(0) + Alpha2ITrend * Quadrature.item(1)));
            }


            a1 = 0;
            // The guard avoids dividing by zero, leaving the angle at 0 before the quadrant step.
            // Because of Math.Abs the arctangent lies between 0 and 90 degrees.
            if (Math.Abs(InPhase.item(0) + InPhase.item(1)) > 0)
            {
                double Value7 = Math.Abs((Quadrature.item(0) + Quadrature.item(1)) / (InPhase.item(0) + InPhase.item(1)));
                a1 = Math.Atan(Value7) * 180.0 / Math.PI;
            }

            // Places the angle in its quadrant from the signs of the newest components: a base of
            // 30 becomes 150 when InPhase is negative and Quadrature positive, and 210 when both
            // are negative.
            if (InPhase.item(0) < 0 && Quadrature.item(0) > 0)
                a1 = 180 - a1;
            else if (InPhase.item(0) < 0 && Quadrature.item(0) < 0)
                a1 = 180 + a1;
            else if (InPhase.item(0) > 0 && Quadrature.item(0) < 0)
                a1 = 360 - a1;

            b1 = CurrentState.PrevPhase;

            c1 = b1 - a1;

            // Handles the wrap past 0: a previous angle of 10 and a current one of 350 give -340,
            // corrected to 360+10-350 = 20.
            if (b1 < 90 && a1 > 270)
                c1 = 360 + b1 - a1;
            // Clamping to 1..60 keeps each step positive, so at least 6 steps are needed to reach
            // 360.
            if (c1 < 1)
                c1 = 1;
            if (c1 > 60)
                c1 = 60;

            DeltaPhase.Add(c1);

            Value2 = 0;
            double phaseSum = 0;
            // Sums phase changes from the newest back; the index at which the sum first reaches
            // 360 becomes the raw period. With every change at 30 it is 11. The clamp makes 5 the
            // smallest possible index, so a 0 afterwards means 360 was not reached and the
            // previous raw period is reused.
            for (int count = 0; count <= 40; count++)
            {
                phaseSum = phaseSum + DeltaPhase.item(count);
                if (phaseSum >= 360 && Value2 == 0)
                {
                    Value2 = count;
                    break;
                }
            }

            if (Value2 == 0)
                Value2 = CurrentState.PrevInstPeriod;

            // Blends the raw period with the previous smoothed one: 20 and 16 give 5 + 12 = 17
            // bars to average. Math.Round sends halves to even, so 16.5 gives 16.
            double InstPeriod = .25 * Value2 + .75 * CurrentState.PrevValue5;
            int period = Math.Max(1, Convert.ToInt32(Math.Round(InstPeriod)));

            double value5 = 0;
            for (int ID = 0; ID < period; ID++)
            {
                value5 += Price.item(ID);
            }

            // Stored only after the average is computed, so each bar reads the previous bar's
            // values.
            CurrentState.PrevInstPeriod = Value2;
            CurrentState.PrevPhase = a1;
            CurrentState.PrevValue5 = InstPeriod;

            SetLinePoint(TheLine, xCoord, value5 / (double)period);
        }
        #endregion

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last point of the first series, or 0 while it has none.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorLine;
        }

        #endregion
    }
}
