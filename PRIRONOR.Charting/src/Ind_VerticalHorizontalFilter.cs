/*
 * Measures whether closes are trending or moving sideways: the spread between the highest and
 * lowest close in a window is divided by the sum of absolute close-to-close changes in that
 * window. Two FIFO queues of the period length hold the closes and the changes, and the previous
 * close lives in a small struct. SetValues sets the period that ClearState uses to size the
 * queues, so it must come first. SaveState and RestoreState copy the queues and the struct in
 * opposite directions so a candle can be recalculated.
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
    public class Ind_VerticalHorizontalFilter : Indicator
    {
        /// <summary>
        /// BufferHL holds closes and BufferDiff holds absolute close changes; each has a Saved twin
        /// for the snapshot.
        /// </summary>
        private FIFOQueue SavedBufferHL;
        private FIFOQueue SavedBufferDiff;
        private FIFOQueue BufferHL;
        private FIFOQueue BufferDiff;

        private State SavedState;
        private State CurrentState;

        private int period;
        private Steema.TeeChart.Styles.FastLine TheSeries;

        /// <summary>
        /// A prevClose of 0 marks that no candle has been processed since ClearState.
        /// </summary>
        struct State
        {
            public double prevClose;        // stores close of previous candle
        }

        public const int ID_Period = 1;
        public const int ID_ColorThickLine = 100200;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader _CurrentIndFileHeaderREF = new IndFileHeader();
                _CurrentIndFileHeaderREF.ID = "VHF";
                _CurrentIndFileHeaderREF.Name = "Vertical Horizontal Filter";
                _CurrentIndFileHeaderREF.ShortName = "VHF";
                _CurrentIndFileHeaderREF.CompiledType = typeof(Ind_VerticalHorizontalFilter);
                _CurrentIndFileHeaderREF.Version = new System.Version(1, 0, 0, 0);
                _CurrentIndFileHeaderREF.Description = "Vertical Horizontal Filter - developed by Adam White,  determines whether prices are in a trending phase or a congestion phase.";
                _CurrentIndFileHeaderREF.MoreInfoURL = "http://www.metastock.com/Customer/Resources/TAAZ/default.aspx?p=119";
                _CurrentIndFileHeaderREF.ValueNames = new List<string> { "Line" };
                return _CurrentIndFileHeaderREF;
            }
        }//* end property CurrentIndFileHeaderREF //*

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.Separate; }
        }//* end property ShowTypeREF //*

        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.Both; }
        }//* end property HistOrIntraREF //* 


        /// <summary>
        /// Defines one period (1 to 20000, default 20) and one line style, one line series and a
        /// one-value readout.
        /// </summary>
        public Ind_VerticalHorizontalFilter()
        {
            IndParamCollection _ParamDefinitions = new IndParamCollection();
            _ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickLine, "Line", Color.Empty));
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
                return string.Format("^1VHF({0})", ParamsString());
            }
        }//* end property ShortNameWithParams //*

        public override string ParamsString(CultureInfo culture = null)
        {
            long par1 = ParamValues[ID_Period].LongValue;
            return string.Format("{0}", par1);
        }



        /// <summary>
        /// The cast throws InvalidCastException if the first passed series is not a FastLine.
        /// </summary>
        protected override void SetValues()
        {
            TheSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];

            period = ParamValues[ID_Period].IntValue;

            this.SetColorThicknessStyle(TheSeries, ID_ColorThickLine);

        }//* end procedure SetValues



        /// <summary>
        /// Recreates all four queues at the current period, so the snapshot queues match the live
        /// ones in size.
        /// </summary>
        public override void ClearState()
        {
            BufferHL = new FIFOQueue(period);
            BufferDiff = new FIFOQueue(period);
            SavedBufferHL = new FIFOQueue(period);
            SavedBufferDiff = new FIFOQueue(period);
            CurrentState.prevClose = 0;
        }//* end procedure ClearState

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufferHL.CopyTo(BufferHL);
            SavedBufferDiff.CopyTo(BufferDiff);
        }//* end procedure RestoreState

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferHL.CopyTo(SavedBufferHL);
            BufferDiff.CopyTo(SavedBufferDiff);
        }//* end procedure SaveState





        /// <summary>
        /// One full window of closes is needed before the value covers the whole period.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }//* end procedure BarsNeededForAccurateValue



        /* ****************************************************************************************************** */
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The close enters the high/low window, and its change from the previous close enters
            // the change window.
            BufferHL.Add(candle.Close);
            // The first candle contributes a change of 0, since there is nothing to compare
            // against.
            if (CurrentState.prevClose == 0) BufferDiff.Add(0);
            else BufferDiff.Add(Math.Abs(candle.Close - CurrentState.prevClose));

            CurrentState.prevClose = candle.Close;

            double high;
            double low;
            // High and low here are the highest and lowest closes in the window, not candle highs
            // and lows.
            BufferHL.GetHighLow(out high, out low);

            // Example with period 3 and closes 10, 12, 11: changes 0, 2, 1 sum to 3, the close
            // range is 2, so the value is 0.667. When all changes are 0, the value stays 0 instead
            // of dividing by zero.
            double equity = BufferDiff.Sum;
            if (equity != 0)
                equity = Math.Abs(high - low) / equity;

            SetLinePoint(TheSeries, xCoord, equity);


        }//* end procedure DoCalcAndPlaceValue
        /* ****************************************************************************************************** */








        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The series is taken again from the list passed in, so the readout reads the same
            // series that was just filled.
            TheSeries = (Steema.TeeChart.Styles.FastLine)series[0];

            ValueToShow[0] = TheSeries.Count > 0 ? TheSeries.YValues[TheSeries.Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickLine;


        }//* end procedure Recalculate





    }// class Ind_VerticalHorizontalFilter : Indicator




}
