/*
 * Computes an Average True Range line and a smoothed signal line, one candle at a time.
 * DoCalcAndPlaceValue measures each candle's true range against the previous close. It averages
 * that range either through a FIFOQueue or with an exponential factor, depending on the Use EMA
 * check box, and then exponentially smooths the result into the signal line. All running values
 * live in the State struct, plus a queue pair in the simple-average mode, and SaveState and
 * RestoreState copy them to and from the saved copies. SetValues must run before ClearState,
 * because ClearState sizes the queues from period and reads UseEMA.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Linq;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// The this-period True Range is MAX[(high - low), ABS(high - PrevClose), ABS(low - PrevClose).
    /// The ATR is the moving average (simple or EMA) of the TR, using the 'period' sent in.
    /// </summary>
    [Serializable]
    public class Ind_AverageTrueRange : Indicator
    {
        #region Common

        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_UseEMA = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;

        /// <summary>
        /// A value type, so the plain assignments in SaveState and RestoreState copy all three
        /// fields at once. prevClose also serves as the first-candle marker in DoCalcAndPlaceValue.
        /// </summary>
        struct State
        {
            public double lastEMA;
            public double lastEMASig;
            public double prevClose;
        }

        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "ATR";
                header.Name = "Average True Range";
                header.ShortName = "ATR";
                header.CompiledType = typeof(Ind_AverageTrueRange);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Average True Range - created by Welles Wilder. Moving average of the true range.";
                header.MoreInfoURL = "http://www.investopedia.com/terms/a/atr.asp";
                header.ValueNames = new List<string>() { "Line", "Signal" };
                return header;
            }
        }
        static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

        /// <summary>
        /// The indicator's constructor.
        /// </summary>
        public Ind_AverageTrueRange()
        {
            IndParamCollection p = new IndParamCollection();
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));
            p.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 1, null));

            p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line"));
            p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal"));
            ParamDefinitions = p;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        #region Common

        State SavedState;
        State CurrentState;

        /// <summary>
        /// Buff holds the recent true ranges for the simple average. Both queues are created and
        /// copied only while UseEMA is false, and every use checks that same flag.
        /// </summary>
        FIFOQueue Buff;
        FIFOQueue SavedBuff;

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        {
            get
            {
                return String.Format("ATR(^1{0},^2{1}^0)", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
            }
        }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
        }
        #endregion

        Steema.TeeChart.Styles.FastLine MainSeries = null;
        Steema.TeeChart.Styles.FastLine SigSeries = null;

        int period;
        int signal;
        bool UseEMA;
        double EmaMult = 0;
        double EmaMultSig = 0;

        protected override void SetValues()
        {
            //store the params into variables of our own
            period = ParamValues[ID_Period].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            UseEMA = ParamValues[ID_UseEMA].IntValue != 0;

            MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            // Standard EMA weight: a period of 20 gives 2/21 ≈ 0.095. A period of 1 gives 1, so
            // the line then simply equals the latest true range.
            EmaMult = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // With signal 1, EmaMultSig is 2/2 = 1 and the signal copies the main line exactly, so
            // its pen is given zero alpha to hide the duplicate line.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }

        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.lastEMASig = 0;
            CurrentState.prevClose = 0;

            // The queues are built only in simple-average mode; in EMA mode Buff is never read or
            // written.
            if (!UseEMA)
            {
                Buff = new FIFOQueue(period);
                SavedBuff = new FIFOQueue(period);
            }
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            if (!UseEMA)
                SavedBuff.CopyTo(Buff);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            if (!UseEMA)
                Buff.CopyTo(SavedBuff);
        }

        /// <summary>
        /// Returns how many periods... back from the max date of the chart is needed to get an accurate MA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            // Takes the longer of the two smoothing lengths and passes it through AdjustForEMA,
            // whichever averaging mode is selected.
            return AdjustForEMA(Math.Max(ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // A prevClose of 0 marks the first candle since ClearState. With no previous close,
            // the line is seeded with the plain high-low range and the signal starts equal to it.
            if (CurrentState.prevClose == 0)
            {
                CurrentState.lastEMA = candle.High - candle.Low;
                CurrentState.lastEMASig = CurrentState.lastEMA;
                if (!UseEMA)
                    Buff.Add(CurrentState.lastEMA);
            }
            else
            {
                // From the second candle on, the range is measured against the close stored at the
                // end of the previous call.
                double CalcValue = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
                if (!UseEMA)
                {
                    Buff.Add(CalcValue);
                    // Buff.Average is the mean of the queued true ranges, so the line follows the
                    // queue's window rather than an exponential decay.
                    CurrentState.lastEMA = Buff.Average;
                }
                else
                {
                    // Example with period 20: lastEMA 1.00 and a true range of 2.00 give 1.00 +
                    // 0.095 × 1.00 ≈ 1.095.
                    CurrentState.lastEMA += EmaMult * (CalcValue - CurrentState.lastEMA);
                }

                //the signal is a smoothing of the line
                CurrentState.lastEMASig += EmaMultSig * (CurrentState.lastEMA - CurrentState.lastEMASig);
            }
            // Saved only after the range is computed, so the next candle compares against this
            // candle's close and not its own.
            CurrentState.prevClose = candle.Close;
            SetLinePoint (MainSeries, xCoord, CurrentState.lastEMA);
            SetLinePoint (SigSeries, xCoord, CurrentState.lastEMASig);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);

            // The shown value is the last Y of each output series, or 0 when that series is
            // missing or empty. ColorForValueToShow stores the colour parameter's ID, not a
            // colour.
            ValueToShow[0] = (series.Count > 0) && (series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;

            ValueToShow[1] = (series.Count > 1) && (series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;

        }
    }
}
