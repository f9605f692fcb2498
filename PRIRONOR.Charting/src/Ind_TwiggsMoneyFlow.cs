/*
 * Computes a money-flow line from each candle's close position within a range that includes the
 * previous close, weighted by volume, and draws it as a two-colour area. DoCalcAndPlaceValue keeps
 * two exponentially decaying running sums in CurrentState: volume-weighted position and plain
 * volume. Their ratio is the plotted value, which stays between -1 and 1. SetValues must run
 * first, because it caches Period and the HighLow series that every point goes to. SaveState and
 * RestoreState copy the struct so a candle can be recalculated from the same starting sums.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using PRIRONOR.Shared;

using System.Windows.Forms;
using Steema.TeeChart.Styles;


namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_TwiggsMoneyFlow : Indicator
    {

        /// <summary>
        /// A new header object is built on each read, so callers get their own instance.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader _CurrentIndFileHeaderREF = new IndFileHeader();
                _CurrentIndFileHeaderREF.ID = "TMF";             // must be a unique ID string
                _CurrentIndFileHeaderREF.Name = "Twiggs Money Flow";
                _CurrentIndFileHeaderREF.ShortName = "TMF";
                _CurrentIndFileHeaderREF.CompiledType = typeof(Ind_TwiggsMoneyFlow);
                _CurrentIndFileHeaderREF.Version = new System.Version(1, 0, 0, 0);
                _CurrentIndFileHeaderREF.ValueNames = new List<string> { "Line" };
                return _CurrentIndFileHeaderREF;
            }
        }//* end property CurrentIndFileHeaderREF //*

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }//* end property ShowTypeREF //*


        /// <summary>
        /// Defines one period parameter (1 to 20000, default 20) and the positive and negative fill
        /// colours. It requests a single Area series, and sizes the readout arrays for one value.
        /// </summary>
        public Ind_TwiggsMoneyFlow()
        {
            IndParamCollection _ParamDefinitions = new IndParamCollection();
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1)));
            _ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2)));
            ParamDefinitions = _ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Area);

            HighlightFlag_DetectBand = true;

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];

        }//* end constructor //*



        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }//* end property LongNameWithParams //*

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^0{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }//* end property ShortNameWithParams //*

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
        }



        /// <summary>
        /// Caches the period and the series for DoCalcAndPlaceValue. The explicit cast throws
        /// InvalidCastException if the first passed series is not a HighLow.
        /// </summary>
        protected override void SetValues()
        {
            Period = ParamValues[ID_Period].IntValue;


            BandLine = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];

            // Both fills use the highlight colour when band highlighting is on, black when built
            // for a scan, and otherwise the parameter colour resolved for the parent's colour set.
            Color LineColorN = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID));
            Color LineColorP = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID));
            Color LineColorH = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
            // On the main price chart, all three colours are blended halfway toward the background
            // so the area does not hide the candles.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                LineColorN = LineColorN.Fade(ChartColors.Back1, (double)0.5F);
                LineColorP = LineColorP.Fade(ChartColors.Back1, (double)0.5F);
                LineColorH = LineColorH.Fade(ChartColors.Back1, (double)0.5F);
            }


            // The outline pen and the low pen are hidden, so only the high pen traces the line.
            // The high brush fills with the positive colour and the low brush with the negative
            // colour.
            if (BandLine != null && Parent != null)
            {
                BandLine.Pen.Visible = false;

                BandLine.HighBrush.Visible = true;
                BandLine.HighPen.Color = LineColorH;
                BandLine.HighPen.Width = this.highlightwidth(1);

                BandLine.LowPen.Color = LineColorH;
                BandLine.LowPen.Width = this.highlightwidth(1);
                BandLine.LowPen.Visible = false;

                ParVal aParVal = ParamValues[ID_ColorPositive];
                BandLine.HighBrush.Color = LineColorP;
                BandLine.HighBrush.Visible = true;

                aParVal = ParamValues[ID_ColorNegative];
                BandLine.LowBrush.Color = LineColorN;
                BandLine.LowBrush.Visible = true;
            }
        }//* end procedure SetValues



        /// <summary>
        /// Running values carried from one candle to the next; prevAd and prevVol are the decayed
        /// numerator and denominator sums.
        /// </summary>
        struct State
        {
            public double prevClose;
            public double prevAd;
            public double prevVol;
        }




        /// <summary>
        /// A prevClose of 0 makes the next candle skip the previous-close range extension, which
        /// treats it as the first candle.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.prevClose = 0;
            CurrentState.prevAd = 0;
            CurrentState.prevVol = 0;
        }//* end procedure ClearState

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }//* end procedure RestoreState

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }//* end procedure SaveState




        /// <summary>
        /// The sums decay exponentially, so the warm-up length comes from AdjustForEMA applied to
        /// the period, not from the raw period.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }//* end procedure BarsNeededForAccurateValue



        /* ****************************************************************************************************** */
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Widens the candle's high/low to include the previous close. Example: high 12, low
            // 10, previous close 9 gives max 12, min 9.
            double max = candle.High;
            double min = candle.Low;
            if (CurrentState.prevClose != 0)
            {
                max = Math.Max(max, CurrentState.prevClose);
                min = Math.Min(min, CurrentState.prevClose);
            }

            // This equals (2*close - max - min)/(max - min), running from -1 at min to +1 at max.
            // With max 12, min 9 and close 11, it is (2 - 1)/3 = 0.333. A zero range gives 0
            // instead of dividing by zero.
            double ADClose = (max == min ? 0 : ((candle.Close - min) - (max - candle.Close)) / (max - min));

            // Each sum keeps (Period-1)/Period of its old value. With Period 20 that is 0.95. A
            // zero-volume candle only decays the sums and adds nothing.
            if (candle.Volume > 0)
            {
                CurrentState.prevAd = CurrentState.prevAd * (Period - 1) / Period + candle.Volume * ADClose;
                CurrentState.prevVol = CurrentState.prevVol * (Period - 1) / Period + candle.Volume;
            }
            else
            {
                CurrentState.prevAd = CurrentState.prevAd * (Period - 1) / Period;
                CurrentState.prevVol = CurrentState.prevVol * (Period - 1) / Period;
            }

            // The ratio of the two sums is the plotted value. With Period 1 the old sums drop out
            // entirely, so it equals the current candle's ADClose. When the decayed volume is 0,
            // it plots 0.
            ADClose = (CurrentState.prevVol == 0 ? 0 : CurrentState.prevAd / CurrentState.prevVol);

            CurrentState.prevClose = candle.Close;


            SetAreaPoint(BandLine, xCoord, ADClose);
        }//* end procedure DoCalcAndPlaceValue
        /* ****************************************************************************************************** */


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The readout shows the last Y of the first series, or 0 when there is no series or no
            // point.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            // Zero counts as positive, so it is shown in the positive colour.
            ColorForValueToShow[0] = (ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative);

        }//* end procedure Recalculate




        private int Period;



        private Steema.TeeChart.Styles.HighLow BandLine;


        private State SavedState;
        /// <summary>
        /// State is a struct, so the assignments in SaveState and RestoreState copy all three
        /// fields, not a reference.
        /// </summary>
        private State CurrentState;


        public const int ID_Period = 1;
        public const int ID_ColorPositive = 100200;
        public const int ID_ColorNegative = 100201;
    }// class Ind_TwiggsMoneyFlow : Indicator
}
