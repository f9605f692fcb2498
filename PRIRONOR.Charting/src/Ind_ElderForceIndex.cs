/*
 * Computes a force index: the change in the chosen price between consecutive candles, multiplied
 * by the candle's volume. It is drawn as colored bars, plus an EMA of that product drawn as a
 * line. SetValues resolves the up and down colors from the parent's color set, passes them through
 * Fade when the indicator sits on the main chart, and hides the bar series when the histogram
 * checkbox is cleared. State carries only the previous price and the running EMA, and SaveState
 * and RestoreState copy it whole.
 */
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
    public class Ind_ElderForceIndex : Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = @"ElderForceIndex";
                h.Name = @"Elder Force Index";
                h.ShortName = @"EFI";
                h.CompiledType = typeof(Ind_ElderForceIndex);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = @"Elder Force Index - Developed by Alexander Elder. Combines stock's direction, extent and volume into an oscillator that demonstrates the stock's ""balance of power"".";
                h.MoreInfoURL = @"http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:force_index";
                h.ValueNames = new List<string>(new string[] { @"Bar", @"EMA" });
                return h;
            }
        }

        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.Both; } }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        //
        // Custom Indicator - Elder Force Index.
        //
        // Ref: http://www.marketsci.com/blog/indicators/power/
        //
        // Refs: To understand Alexander's theory of "Cleaning" here:
        //       http://www.out-cry.net/free-resources/popular-techniques-by-alexander-elder
        // Read here, http://www.investopedia.com/articles/trading/04/022504.asp, about the EFI.
        //
        // The Elder Force Index combines stock's direction, extent, and volume into an 
        // oscillator that demonstrates the stock's "balance of power" or "power display". 
        //
        //FI = [P - Last P] x V
        
        //Where:
        //    p = EMA Period Length (default is 13)
        //    P = Price (Based on price type setting)
        //    Last P = Price from the last bar
        //    V = Volume (v)

        public const int ID_EMA = 1;
        public const int ID_BasedOn = 2;
        public const int ID_ShowHist = 3;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorEMA = 100202;

        private State SavedState;
        private State CurrentState;

        private struct State
        {
            public double lastVal;
            public double lastEMA;
        }

        private Bar theSeries;
        private FastLine EMASeries;

        private Color ColorUp;
        private Color ColorDown;

        /// <summary>
        /// Set in SetValues when the bar colors are faded. It is passed on so the EMA line is
        /// styled the same way.
        /// </summary>
        bool Faded;
        private double EmaMult;
        private int basedOn;

        public Ind_ElderForceIndex()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "EMA", 1, 5000, 13, 1));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowHist, "Show Histogram", 1, false));
            pc.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(3), false));
            pc.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(4), false));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "EMA", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = pc;

            this.SeriesTypeList.Add(IndSeriesTypes.Bar);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams { get { return String.Format("{0}{1}", CurrentIndFileHeaderREF.Name, ParamsString()); } }
        public override string ShortNameWithParams { get { return String.Format("^3{0}{1}", CurrentIndFileHeaderREF.ShortName, ParamsString()); } }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("({0})", ParamValues[Ind_ElderForceIndex.ID_EMA].IntValue);
        }

        protected override void SetValues()
        {
            this.basedOn = ParamValues[Ind_ElderForceIndex.ID_BasedOn].IntValue;
            // EMA weight from the EMA length. A length of 13 gives 2/14, about 0.143.
            this.EmaMult = 2.0 / ((double)this.ParamValues[Ind_ElderForceIndex.ID_EMA].IntValue + 1.0);
            
            // This color set is used only when there is no Parent; otherwise the parent's
            // ColorSetID picks the palette for both bar colors.
            string cn = "DEFAULT";
            if (this.Parent != null) cn = this.Parent.ColorSetID;

            this.ColorUp = this.ParamValues[Ind_ElderForceIndex.ID_ColorUp].ColorValue.GetColor(cn);
            this.ColorDown = this.ParamValues[Ind_ElderForceIndex.ID_ColorDown].ColorValue.GetColor(cn);
            this.Faded = false;

            if (this.ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                // On the main chart, both bar colors go through Fade toward ChartColors.Back1 with
                // 0.5.
                this.ColorUp = this.ColorUp.Fade(ChartColors.Back1, 0.5);
                this.ColorDown = this.ColorDown.Fade(ChartColors.Back1, 0.5);
                this.Faded = true;
            }

            this.theSeries = (Bar)PassedSeries[0]; // this is "Bar" series

            Highlight(ref theSeries);

            this.EMASeries = (FastLine)PassedSeries[1]; // this is the "EMA" series

            this.SetColorThicknessStyle(EMASeries, ID_ColorEMA, this.Faded);

            // When Show Histogram is unchecked, the bars are hidden rather than dropped.
            // DoCalcAndPlaceValue still sets their points, and the EMA line is unaffected.
            this.theSeries.HiddenByIndividualIndicator = ParamValues[ID_ShowHist].IntValue == 0;
        }

        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.lastVal = 0.0;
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
            // Warm-up equals the EMA length itself, without AdjustForEMA.
            return ParamValues[ID_EMA].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double price = GetCandleValue(candle, this.basedOn);
            double val = 0.0;

            // A stored price of zero means there is no previous bar, so the first bar after
            // ClearState plots a zero bar and leaves the EMA at zero. A price of exactly zero is
            // read the same way.
            if (CurrentState.lastVal != 0.0) // need a valid previous value..
            {
                // Example: a price of 10.0 then 10.5 on volume 1000 gives 500. From an EMA of 0
                // with a weight of 2/14, the EMA becomes about 71.4, since it is not seeded.
                val = (price - CurrentState.lastVal) * candle.Volume;
                CurrentState.lastEMA += EmaMult * (val - CurrentState.lastEMA);
            }

            CurrentState.lastVal = price;
            // A force of exactly zero counts as up and takes ColorUp.
            Color setCol = (val < 0) ? this.ColorDown : this.ColorUp;

            SetBarPoint(theSeries, xCoord, val, setCol);
            SetLinePoint(EMASeries, xCoord, CurrentState.lastEMA);
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // One zero grid value, formatted with no decimals.
            double[] YVal = new double[1];
            SpecialFormat = "0";
            return YVal;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // A slot is filled only when its series is also Active. The bar slot falls back to 0.0
            // and uses color -1 instead of a parameter ID, while the EMA slot falls back to
            // double.MinValue.
            ValueToShow[0] = (series.Count > 0 && series[0].Active && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = -1;
            ValueToShow[1] = (series.Count > 1 && series[1].Active && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : double.MinValue;
            ColorForValueToShow[1] = Ind_ElderForceIndex.ID_ColorEMA;
        }
    }
}
