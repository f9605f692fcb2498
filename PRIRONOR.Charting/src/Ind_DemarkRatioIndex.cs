/*
 * Computes a volume-weighted ratio index on a 0 to 100 scale from each bar's move against the
 * previous close, and draws it into two band series. DoCalcAndPlaceValue takes an up amount and a
 * down amount per candle and weights each by volume. It averages each over the last period bars in
 * a state-saving queue and plots 100 × up / (up + down). SetValues must run before ClearState,
 * because the queues are sized from the period it reads, and ClearState must run before SaveState
 * or RestoreState, which snapshot the previous close and both queues together. The Weak/Strong
 * choice sets guide levels that either bound the bands or collapse them onto the line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;

namespace PRIRONOR.Charting 
{
    [Serializable()]

    public class Ind_DemarkRatioIndex : Indicator
    {
        /// <summary>
        /// Builds a fresh header on each read. ValueSeries maps the single displayed value "Line"
        /// to series 0, the upper band, which is the series Recalculate reads.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader rr = new IndFileHeader();
                rr.ID = "DMRI";
                rr.Name = "Demark Ratio Index";
                rr.ShortName = "DMRI";
                rr.CompiledType = typeof(Ind_DemarkRatioIndex);
                rr.Version = new Version(1, 0, 0, 1);
                rr.Description = "DeMark Ratio Index - developed by Tom Demark.";
                rr.ValueNames = new List<string>() { "Line" };
                rr.ValueSeries = new List<int>() {0};
                return rr;
            }
        }
        public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMainLowerThird;

        public const int ID_Period = 1;
        public const int ID_Levels = 5;
        public const int ID_ColorThickMain = 100_200;
        public const int ID_ColorPositive = 100_201;
        public const int ID_ColorNegative = 100_202;

        double EmaMult = 0;
        /// <summary>
        /// Hold the volume-weighted up and down amounts of the last period bars. They are created
        /// in ClearState and stay null until it runs.
        /// </summary>
        StateFIFOQueue Ups;
        StateFIFOQueue Lows;

        int period;
        int basedOn;
        State SavedState;

        /// <summary>
        /// Only PrevClose drives the calculation; 0 means no bar has been seen since ClearState.
        /// </summary>
        State CurrentState;

        /// <summary>
        /// Upper pairs the index with HighLevel and Lower pairs it with LowLevel; both series come
        /// from PassedSeries in SetValues.
        /// </summary>
        HighLow Upper, Lower;
        double HighLevel, LowLevel;

        public Ind_DemarkRatioIndex()
        {
            IndParamCollection p1 = new IndParamCollection();
            // Period ranges from 1 to 20000 with a default of 14; it sizes both averaging queues
            // and is also the bar count needed for an accurate value.
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1));

            // Item values skip 1 and index the level tables in SetValues, so the default value 3
            // gives 80 and 20, and value 0 gives no levels.
            IndComboItem[] c1 = 
            {
                new IndComboItem(0, "None"),
                new IndComboItem(2, "10/90"),
                new IndComboItem(3, "20/80"),
                new IndComboItem(4, "25/75"),
                new IndComboItem(5, "30/70"),
                new IndComboItem(6, "40/60"),
            };
            p1.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Weak/Strong", 3, c1, false));

            p1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty));

            p1.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(Color.LightGreen), 100));
            p1.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(Color.Salmon), 100));

            this.ParamDefinitions = p1;

            // Two band series: index 0 is the upper band and index 1 the lower, matching the casts
            // in SetValues.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            this.HighlightFlag_DetectBand = true;

            // Series 1, the lower band, is excluded from tracing, so only the upper band is
            // traced.
            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams => string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);

        public override string ShortNameWithParams => string.Format("^1DmRI({0})", ParamsString());

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[1].IntValue);
        }
        public string ColorParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[1].IntValue);
        }

        protected override void SetValues()
        {
            // Both tables are indexed by the combo value. Entries 0 and 1 are 0, which
            // DoCalcAndPlaceValue and GetYAxisGrid treat as no levels. Example: value 5 gives
            // HighLevel 70 and LowLevel 30.
            int[] PossibleLevels = new int[] { 0, 0, 90, 80, 75, 70, 60 };
            HighLevel = PossibleLevels[ParamValues[ID_Levels].IntValue];
            int[] PossibleLevels2 = new int[] { 0, 0, 10, 20, 25, 30, 40 };
            LowLevel = PossibleLevels2[ParamValues[ID_Levels].IntValue];

            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];

            period = ParamValues[ID_Period].IntValue;
            bool OnMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            // The upper band takes its shading from the positive color parameter and the lower
            // band from the negative one; both share the main line color.
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, OnMain);
            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, OnMain);
        }

        struct State
        {
            public double lastEMA;
            public double PrevClose;
        }

        /// <summary>
        /// Setting PrevClose to 0 makes the next bar contribute nothing. The new queues are sized
        /// by the period read in SetValues.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.PrevClose = 0;
            Ups = new StateFIFOQueue(period);
            Lows = new StateFIFOQueue(period);
        }

        /// <summary>
        /// Restores the close and both queues together, so a replayed bar starts from the same
        /// point SaveState captured.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            Ups.RestoreState();
            Lows.RestoreState();
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Ups.SaveState();
            Lows.SaveState();
        }

        /// <summary>
        /// One full window of period bars fills both averages.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double Up = 0, Low = 0;

            // With no previous close the bar adds zero up and zero down, so the first result is
            // the neutral 50.
            if (CurrentState.PrevClose != 0)
            {
                // A gap test comes first. An open more than 115% above the previous close counts
                // as an up bar worth High minus previous close plus Close minus Low, and the
                // mirror test counts a gap down. Example: previous close 10 and open 22 give 1.2,
                // which is above 1.15. Otherwise the candle body decides, and a bar with Close
                // equal to Open adds nothing.
                if ((candle.Open - CurrentState.PrevClose) / CurrentState.PrevClose > 1.15) Up = candle.High - CurrentState.PrevClose + candle.Close - candle.Low;
                else if ((CurrentState.PrevClose - candle.Open) / candle.Open > 1.15)  Low = CurrentState.PrevClose - candle.Low + candle.High - candle.Close;
                else if (candle.Close > candle.Open) Up = candle.Close - candle.Open;
                else if (candle.Close < candle.Open) Low = candle.Close - candle.Open;
            }
            CurrentState.PrevClose = candle.Close;

            // Absolute values are queued, so the negative body stored in Low for a down bar counts
            // as a positive amount. A zero-volume bar adds zeros to both queues.
            Ups.Add(Math.Abs(Up) * candle.Volume);
            Lows.Add(Math.Abs(Low) * candle.Volume);

            double p1 = Ups.Average;
            double p2 = Lows.Average;
            // Example: averages of 3 and 1 give 75. When both are 0 the index is 50, which avoids
            // a division by zero.
            double res = (p1 + p2 > 0 ? (100.0 * p1 / (p1 + p2)) : 50);

            // With no levels, both bands collapse onto the single value and leave just the line.
            // Otherwise each band spans from the index to its own level.
            if (LowLevel == 0)
            {
                SetBandPoint(Upper, xCoord, res, res);
                SetBandPoint(Lower, xCoord, res, res);
            }
            else
            {
                SetBandPoint(Upper, xCoord, res, HighLevel);
                SetBandPoint(Lower, xCoord, res, LowLevel);
            }
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines use whole numbers. Only 50 is shown when no levels are chosen; otherwise
            // the lines are low, 50 and high, for example 20, 50 and 80.
            double[] res = new double[3] { LowLevel, 50, HighLevel };
            SpecialFormat = "0";
            if (LowLevel == 0) return new double[1] { 50 };
            else return res;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);

            // Upper is assigned only in SetValues, so nothing is published before that runs.
            // Afterwards the shown value is the upper band's last high value, or 0 while the band
            // is empty.
            if (Upper == null) return;
            ValueToShow[0] = (Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0);
            ColorForValueToShow[0] = ID_ColorThickMain;
        }
    }
}
