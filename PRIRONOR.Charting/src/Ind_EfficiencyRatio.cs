using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_EfficiencyRatio : Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = @"ER";
                h.Name = "Efficiency Ratio";
                h.ShortName = "ER";
                h.CompiledType = typeof(Ind_EfficiencyRatio);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = @"Efficiency Ratio - created by Perry Kaufman. Measures the trending of the market.";
                h.MoreInfoURL = @"http://etfhq.com/blog/2011/02/07/kaufmans-efficiency-ratio/";
                h.ValueNames = new List<string>(new string[] { @"Line" });
                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        //
        // Custom Indicator - Efficiency Ratio.
        //
        // Ref: http://etfhq.com/blog/2011/02/07/kaufmans-efficiency-ratio/
        //
        // The Efficiency Ratio measures the trending of the market. The Efficiency Ratio is 
        // like a Signal-to-Noise (S/N) ratio. If the ES of an asset is high it is trending, if low
        // it is ranging.
        //
        // ER = | PriceChange | / SUM{ | PriceChange | }
        //
        //Where:
        //    PriceChange is Last - Pricep bars ago.
        //
        //    p = number of periods
        //
        //    Last = Current Quote
        //
        //    Sum of ( | PriceChange | ) for p bars ago to now
        //
        // Efficiency Ratio (of a back of p bars) is equal to the price change p bars ago 
        // minus the price of the current close, divided by the sum of all those price 
        // changes over those last p bars.
        //
        // “It is the amount of price movement a market makes over a certain amount of bars 
        // divided by the amount of price movement a market would have made based only on the 
        // change at the beginning and end of the period.”
        //
        // Usage
        // If the ER is high it is trending, if low it is ranging.

        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int ID_ColorMain = 100200;

        private State SavedState;
        private State CurrentState;
        private FIFOQueue AbsBuff;
        private FIFOQueue SavedAbsBuff;
        private FIFOQueue ValBuff;
        private FIFOQueue SavedValBuff;

        private FastLine MainSeries;

        private int period;
        private int basedOn;

        private struct State
        {
            public double PrevVal;
        }

        public Ind_EfficiencyRatio()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 5, 1));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = pc;

            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); } }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0}", ParamValues[ID_Period].IntValue.ToString());
        }

        protected override void SetValues()
        {
            this.period = ParamValues[ID_Period].IntValue;
            this.basedOn = ParamValues[ID_BasedOn].IntValue;
            this.MainSeries = (FastLine)PassedSeries[0];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            this.CurrentState.PrevVal = 0.0;
            // The change queues hold period entries and the value queues hold period + 1, so the
            // net move spans the same changes that are summed. Saved and live queues share sizes so CopyTo can
            // move state between them.
            this.AbsBuff = new FIFOQueue(period);
            this.SavedAbsBuff = new FIFOQueue(period);
            this.ValBuff = new FIFOQueue(period + 1);
            this.SavedValBuff = new FIFOQueue(period + 1);
        }

        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
            this.SavedAbsBuff.CopyTo(this.AbsBuff);
            this.SavedValBuff.CopyTo(this.ValBuff);
        }

        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
            this.AbsBuff.CopyTo(this.SavedAbsBuff);
            this.ValBuff.CopyTo(this.SavedValBuff);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up equals the window length, since the ratio is only fully formed once the
            // queues are full.
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, this.basedOn);
            bool firstVal = this.AbsBuff.Count == 0;

            // The first bar has no previous price, so it adds a change of 0. This keeps AbsBuff
            // and ValBuff aligned bar for bar.
            this.AbsBuff.Add(firstVal ? 0 : Math.Abs(value - this.CurrentState.PrevVal));
            this.ValBuff.Add(value);
            this.CurrentState.PrevVal = value;

            // The sum covers at most period entries, including the filler 0 added on the first
            // bar.
            double dSum = this.AbsBuff.Sum;

            // Net move across the window divided by the sum of the bar-to-bar moves, giving a
            // value from 0 to 1. Example: prices 10, 11, 12 give a net move of 2 over a path of 2,
            // so the ratio is 1; prices 10, 12, 10 give 0 over 4, so the ratio is 0. A flat window
            // has a sum of 0 and plots 0.
            SetLinePoint(MainSeries, xCoord, (dSum == 0.0) ? 0.0 : Math.Abs((this.ValBuff.First - this.ValBuff.Last) / dSum));
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = Ind_EfficiencyRatio.ID_ColorMain;
        }
    }
}
