/*
 * Plots a 0 to 100 oscillator that blends three average ratios of buying pressure to true range
 * over three lookback lengths. Each candle's pressure and range go into three pairs of fixed-size
 * FIFO queues, one pair per period. A 4:2:1 weighting of the pairs' average ratios gives the
 * value. SetValues must run before ClearState, because the queues are sized from the period fields
 * it fills. SaveState and RestoreState copy every queue's contents into and out of a second set of
 * queues, together with the previous close, so a candle can be recomputed from the same window.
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
    public class Ind_UltimateOscillator : Indicator
    {
        /* ****************************************************************************************************** */
        struct State
        {
            public double prevClose;
        }

        /// <summary>
        /// Buying-pressure (BP) and true-range (TR) windows, sized to period1, period2 and period3
        /// respectively.
        /// </summary>
        private FIFOQueue BuffBP1;
        private FIFOQueue BuffBP2;
        private FIFOQueue BuffBP3;
        private FIFOQueue BuffTR1;
        private FIFOQueue BuffTR2;
        private FIFOQueue BuffTR3;
        /// <summary>
        /// Snapshot queues. They are allocated in ClearState so CopyTo always has a destination of
        /// the right size.
        /// </summary>
        private FIFOQueue SavedBuffBP1;
        private FIFOQueue SavedBuffBP2;
        private FIFOQueue SavedBuffBP3;
        private FIFOQueue SavedBuffTR1;
        private FIFOQueue SavedBuffTR2;
        private FIFOQueue SavedBuffTR3;
        private Steema.TeeChart.Styles.FastLine UpSeries;

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Copied from the parameters in SetValues; ClearState reads them to size every queue.
        /// </summary>
        private int period1;
        private int period2;
        private int period3;

        public const int ID_Period1 = 1;
        public const int ID_Period2 = 2;
        public const int ID_Period3 = 3;

        public const int ID_ColorMain = 100200;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader _CurrentIndFileHeaderREF = new IndFileHeader();
                _CurrentIndFileHeaderREF.ID = "UltOsc";             // must be a unique ID string
                _CurrentIndFileHeaderREF.Name = "Ultimate Oscillator";
                _CurrentIndFileHeaderREF.ShortName = "UltOsc";
                _CurrentIndFileHeaderREF.CompiledType = typeof(Ind_UltimateOscillator);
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
        /// Defines three periods, each 2 to 5000, with defaults 7, 14 and 28, plus one line style.
        /// It requests a single line series and a one-value readout.
        /// </summary>
        public Ind_UltimateOscillator()
        {
            IndParamCollection _ParamDefinitions = new IndParamCollection();
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period1, "Period 1", 2, 5000, 7, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period2, "Period 2", 2, 5000, 14, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period3, "Period 3", 2, 5000, 28, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty));
            ParamDefinitions = _ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Line);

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
                return string.Format("^1UltOsc({0})", ParamsString());
            }
        }//* end property ShortNameWithParams //*

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}", ParamValues[ID_Period1].LongValue.ToString(), ParamValues[ID_Period2].LongValue.ToString(), ParamValues[ID_Period3].LongValue.ToString());
        }




        /// <summary>
        /// The cast to FastLine throws InvalidCastException if the first passed series is another
        /// type. The last argument fades the line when the indicator sits on the main chart.
        /// </summary>
        protected override void SetValues()
        {
            period1 = ParamValues[ID_Period1].IntValue;
            period2 = ParamValues[ID_Period2].IntValue;
            period3 = ParamValues[ID_Period3].IntValue;

            UpSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];

            this.SetColorThicknessStyle(UpSeries, ID_ColorMain, (ParamValues.OnChart == IndicatorShowType.OnMain));


        }//* end procedure SetValues




        /// <summary>
        /// Replaces every queue with a new empty one of the current period, so a period change
        /// takes effect here. Resetting prevClose to 0 makes the next true range fall back to high
        /// minus low.
        /// </summary>
        public override void ClearState()
        {
            BuffBP1 = new FIFOQueue(period1);
            BuffBP2 = new FIFOQueue(period2);
            BuffBP3 = new FIFOQueue(period3);

            BuffTR1 = new FIFOQueue(period1);
            BuffTR2 = new FIFOQueue(period2);
            BuffTR3 = new FIFOQueue(period3);

            SavedBuffBP1 = new FIFOQueue(period1);
            SavedBuffBP2 = new FIFOQueue(period2);
            SavedBuffBP3 = new FIFOQueue(period3);

            SavedBuffTR1 = new FIFOQueue(period1);
            SavedBuffTR2 = new FIFOQueue(period2);
            SavedBuffTR3 = new FIFOQueue(period3);

            CurrentState.prevClose = 0;
        }//* end procedure ClearState

        /// <summary>
        /// Copies the snapshot back into the live queues, the reverse direction of SaveState.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffBP1.CopyTo(BuffBP1);
            SavedBuffBP2.CopyTo(BuffBP2);
            SavedBuffBP3.CopyTo(BuffBP3);
            SavedBuffTR1.CopyTo(BuffTR1);
            SavedBuffTR2.CopyTo(BuffTR2);
            SavedBuffTR3.CopyTo(BuffTR3);
        }//* end procedure RestoreState

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BuffBP1.CopyTo(SavedBuffBP1);
            BuffBP2.CopyTo(SavedBuffBP2);
            BuffBP3.CopyTo(SavedBuffBP3);
            BuffTR1.CopyTo(SavedBuffTR1);
            BuffTR2.CopyTo(SavedBuffTR2);
            BuffTR3.CopyTo(SavedBuffTR3);
        }//* end procedure SaveState




        /// <summary>
        /// The longest window decides how many bars are needed before all three averages are full.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_Period1].IntValue, Math.Max(ParamValues[ID_Period2].IntValue, ParamValues[ID_Period3].IntValue));
        }//* end procedure BarsNeededForAccurateValue



        /* ****************************************************************************************************** */
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Buying pressure measures the close from the lower of the low and the previous close.
            // On the first candle after ClearState the queue is empty, so only the low is used.
            // Example: close 10, low 9, previous close 8.5 gives bp = 1.5.
            double min = candle.Low;
            if (BuffBP1.Count != 0)
                if (min > CurrentState.prevClose) min = CurrentState.prevClose;
            double bp = candle.Close - min;
            // With no previous close, the range is just high minus low; otherwise GetTrueRange
            // also takes the previous close into account.
            double tr = (CurrentState.prevClose == 0 ? candle.High - candle.Low : GetTrueRange(candle.High, candle.Low, CurrentState.prevClose));

            // The same value enters all three windows. Each window keeps only its own period's
            // length.
            BuffBP1.Add(bp);
            BuffBP2.Add(bp);
            BuffBP3.Add(bp);

            BuffTR1.Add(tr);
            BuffTR2.Add(tr);
            BuffTR3.Add(tr);

            // Updated only after bp and tr have used the old value.
            CurrentState.prevClose = candle.Close;

            double avgTR1 = BuffTR1.Average;
            double avgTR2 = BuffTR2.Average;
            double avgTR3 = BuffTR3.Average;

            // The short window's ratio counts four times, the middle twice and the long once;
            // dividing by 7 and multiplying by 100 gives 0 to 100. If all three ratios are 0.6,
            // the result is 100*(2.4+1.2+0.6)/7 = 60. A zero average range in any window plots 0.
            double uo = ((avgTR1 == 0 || avgTR2 == 0 || avgTR3 == 0) ? 0.0 : 100 * ((4 * BuffBP1.Average / BuffTR1.Average) + (2 * BuffBP2.Average / BuffTR2.Average) + (BuffBP3.Average / BuffTR3.Average)) / 7);

            SetLinePoint(UpSeries, xCoord, uo);
        }//* end procedure DoCalcAndPlaceValue
        /* ****************************************************************************************************** */


        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The axis is fixed to 0 to 100 whatever the plotted values are.
            min = 0;
            max = 100;
        }//* end procedure GetMinMaxY




        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines at 30, 50 and 70, labelled as whole numbers.
            double[] retArr = { 30, 50, 70 };
            SpecialFormat = "0";
            return retArr;
        }//* end procedure GetYAxisGrid






        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The readout shows the last Y of the first series, or 0 when there is none, always in
            // the line colour.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorMain;

        }//* end procedure Recalculate


    }// class Ind_UltimateOscillator : Indicator
}
