using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using PRIRONOR.Shared;

using Steema.TeeChart.Styles;


namespace PRIRONOR.Charting
{
    /// <summary>
    /// Trailing stop a fixed percentage off the extreme price of the current trend: below the
    /// highest value while long, above the lowest while short, flipping when the price crosses it.
    /// </summary>
    [Serializable]
    public class Ind_PercentageTrend : Indicator
    {

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Extreme is the highest value since the trend turned long, or the lowest since it
        /// turned short; Started is false until the first bar has seeded it.
        /// </summary>
        struct State
        {
            public double Extreme;
            public double Stop;
            public bool GoingLong;
            public bool Started;
        }


        private Steema.TeeChart.Styles.FastLine ShortSeries;
        private Steema.TeeChart.Styles.FastLine LongSeries;

        public const int ID_Percent = 1;
        public const int ID_BasedOn = 2;

        public const int ID_ColorTop = 100200;
        public const int ID_ColorBot = 100201;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader _CurrentIndFileHeaderREF = new IndFileHeader();
                _CurrentIndFileHeaderREF.ID = "PercentageTrend";             // must be a unique ID string
                _CurrentIndFileHeaderREF.Name = "Percentage Trend";
                _CurrentIndFileHeaderREF.ShortName = "PctTrend";
                _CurrentIndFileHeaderREF.CompiledType = typeof(Ind_PercentageTrend);
                _CurrentIndFileHeaderREF.Version = new System.Version(1, 0, 0, 0);
                _CurrentIndFileHeaderREF.Description = "Percentage Trend - a trailing stop kept a fixed percentage below the highest price of an up trend, or above the lowest price of a down trend. When the price crosses the stop, the trend flips and the stop starts again from that price on the other side.";
                _CurrentIndFileHeaderREF.ValueNames = new List<string> { "Short", "Long" };
                return _CurrentIndFileHeaderREF;
            }
        }//* end property CurrentIndFileHeaderREF //*

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }//* end property ShowTypeREF //*


        public Ind_PercentageTrend()
        {
            IndParamCollection _ParamDefinitions = new IndParamCollection();
            _ParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Percent, "Percent", 0.01, 99.0, 5.0, 0.1, "12345678"));
            _ParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", Color.Empty));
            _ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", Color.Empty));
            ParamDefinitions = _ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

        }//* end constructor //*

        private double fPct;
        private int basedOn;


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
                return string.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }//* end property ShortNameWithParams //*

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;

            return string.Format("{0}%", ParamValues[ID_Percent].FloatValue.ToString("##0.###", culture));
        }


        protected override void SetValues()
        {
            // The percentage as a fraction. Example: 5 gives 0.05.
            fPct = ParamValues[ID_Percent].FloatValue / 100.0;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            ShortSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            LongSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            // Zeros are hidden because the inactive side's series gets 0 on each bar, so only the
            // active stop line shows.
            ShortSeries.ShowZeros = false;
            LongSeries.ShowZeros = false;


            this.SetColorThicknessStyle(ShortSeries, ID_ColorTop);
            this.SetColorThicknessStyle(LongSeries, ID_ColorBot);

        }//* end procedure SetValues


        /// <summary>
        /// The run starts long; the first bar seeds the extreme with its value.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.Extreme = 0;
            CurrentState.Stop = 0;
            CurrentState.GoingLong = true;
            CurrentState.Started = false;
        }//* end procedure ClearState

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }//* end procedure RestoreState

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }//* end procedure SaveState


        public override int BarsNeededForAccurateValue()
        {
            // The stop depends on the extreme since the last flip, which may lie far back.
            return 100;
        }//* end procedure BarsNeededForAccurateValue


        /* ****************************************************************************************************** */
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, basedOn);
            if (!CurrentState.Started)
            {
                CurrentState.Extreme = value;
                CurrentState.Started = true;
            }

            if (CurrentState.GoingLong)
            {
                // While long the stop sits the percentage below the highest value, so it can only
                // rise. Example: highest 110 at 10% gives 99.
                CurrentState.Extreme = Math.Max(CurrentState.Extreme, value);
                CurrentState.Stop = CurrentState.Extreme * (1 - fPct);

                // A value under the stop flips the side to short, starting from this value.
                if (value < CurrentState.Stop)
                {
                    CurrentState.Extreme = value;
                    CurrentState.Stop = value * (1 + fPct);
                    CurrentState.GoingLong = false;
                }
            }
            else
            {
                // This mirrors the long branch: the stop sits the percentage above the lowest
                // value and can only move down while short.
                CurrentState.Extreme = Math.Min(CurrentState.Extreme, value);
                CurrentState.Stop = CurrentState.Extreme * (1 + fPct);

                if (value > CurrentState.Stop)
                {
                    CurrentState.Extreme = value;
                    CurrentState.Stop = value * (1 - fPct);
                    CurrentState.GoingLong = true;
                }
            }

            // Only the active side gets a real value; the other gets 0, which ShowZeros=false
            // hides.
            if (CurrentState.GoingLong)
            {
                SetLinePoint(LongSeries, xCoord, CurrentState.Stop);
                SetLinePoint(ShortSeries, xCoord, 0);
            }
            else
            {
                SetLinePoint(ShortSeries, xCoord, CurrentState.Stop);
                SetLinePoint(LongSeries, xCoord, 0);
            }
        }//* end procedure DoCalcAndPlaceValue
        /* ****************************************************************************************************** */


        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            // draw two clipped lines

            g.Pen.Visible = false;
            // The legend draws two thin bars: the short colour at the top and the long colour at
            // the bottom.
            ParVal aParVal = ParamValues[ID_ColorTop];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + 1, R.Right, R.Top + 3);

            aParVal = ParamValues[ID_ColorBot];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 3, R.Right, R.Bottom - 1);
        }//* end procedure DrawLegendLines


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Index 0 is Short and index 1 is Long, matching ValueNames and the order the series
            // were created in. The inactive side reads 0.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorTop;

            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorBot;

        }//* end procedure Recalculate


    }// class Ind_PercentageTrend : Indicator
}
