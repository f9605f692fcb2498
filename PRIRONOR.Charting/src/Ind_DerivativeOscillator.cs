/*
 * Builds a histogram oscillator from a smoothed relative strength value. On each bar the
 * close-to-close change is split into a gain and a loss. These are averaged by one of three RSI
 * methods into a 0 to 100 value, which is smoothed by an N1 EMA and then an N2 EMA. The bar drawn
 * is the second smoothing minus its simple average over the signal period, colored by its sign and
 * by whether it rose or fell against the previous bar. SaveState copies CurrentState and the three
 * queues into saved copies and RestoreState copies them back; ClearState must follow SetValues,
 * because it sizes the queues from the periods read there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable()]
    public class Ind_DerivativeOscillator : Indicator
    {
        /// <summary>
        /// ValueNames lists one histogram value, which Recalculate publishes from the bar series.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader rr = new IndFileHeader();
                rr.ID = "DEROSC";
                rr.Name = "Derivative Oscillator";
                rr.ShortName = "DerOsc";
                rr.CompiledType = typeof(Ind_DerivativeOscillator);
                rr.Version = new Version(1, 0, 0, 0);
                rr.ValueNames = new List<string>() { "Histogram" };
                rr.ValueSeries = new List<int>() { 0, 2 };
                return rr;
            }
        }
        public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMainLowerThird;

        public const int ID_Period = 1;
        public const int ID_WildersEMA = 2;
        public const int ID_RSIType = 3;
        public const int ID_N1 = 4;
        public const int ID_N2 = 5;
        public const int ID_Signal = 6;
        public const int ID_Spacer = 7;
        public const int ID_ColorPositiveUp = 100_200;
        public const int ID_ColorPositiveDn = 100_201;
        public const int ID_ColorNegativeUp = 100_202;
        public const int ID_ColorNegativeDn = 100_203;

        /// <summary>
        /// EMA weights of 2 / (n + 1), set in SetValues. Period 14 gives 0.1333, N1 5 gives 0.3333
        /// and N2 3 gives 0.5.
        /// </summary>
        double EmaMultMain = 0, EmaMultN1 = 0, EmaMultN2 = 0;

        State SavedState;

        State CurrentState;
        /// <summary>
        /// BufferPos and BufferNeg hold gains and losses for the Cutler and Harris types, and
        /// BufferSig holds the last signal values of the second smoothing. SaveState and
        /// RestoreState copy contents between each live queue and its saved twin.
        /// </summary>
        FIFOQueue BufferPos, SavedBufferPos;
        FIFOQueue BufferNeg, SavedBufferNeg;
        FIFOQueue BufferSig, SavedBufferSig;

        int RSIType;

        Bar MainSeries;
        int period, N1, N2, signal;
        bool wilders;

        Color cPosUp, cPosDown, cNegUp, cNegDown;
        bool Faded;

        /// <summary>
        /// The color parameter ID of the latest bar, published beside the value in Recalculate.
        /// </summary>
        int ColToShow;

        public Ind_DerivativeOscillator()
        {
            IndParamCollection p1 = new IndParamCollection();
            // The RSI period is also the Wilder divisor and the window of the Cutler and Harris
            // averages.
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "RSI Period", 1, 20000, 14, 1));
            // This affects only the Standard type. When it is on, the averages use (avg × (period
            // − 1) + x) / period instead of the 2 / (period + 1) EMA.
            p1.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));

            IndComboItem[] c1 =
            {
                new IndComboItem(0, "Standard"),
                new IndComboItem(1, "Cutler"),
                new IndComboItem(2, "Harris"),
            };
            // Values 0 to 2 select the case in DoCalcAndPlaceValue; any value other than 0 or 1
            // takes the Harris branch.
            p1.Add(IndParamDef.NewComboBoxParam(ID_RSIType, "RSI Type", 0, c1));
            p1.Add(IndParamDef.NewMiscParam(ID_Spacer));
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_N1, "N1 Period", 1, 20000, 5, 1));
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_N2, "N2 Period", 1, 20000, 3, 1));
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal Period", 1, 20000, 9, 1));
            p1.Add(IndParamDef.NewColorParam(ID_ColorPositiveUp, "Pos Up", Color.Lime));
            p1.Add(IndParamDef.NewColorParam(ID_ColorPositiveDn, "Pos Dn", Color.Green));
            p1.Add(IndParamDef.NewColorParam(ID_ColorNegativeUp, "Neg Up", Color.DarkRed));
            p1.Add(IndParamDef.NewColorParam(ID_ColorNegativeDn, "Neg Dn", Color.Red));

            this.ParamDefinitions = p1;

            SeriesTypeList.Add(IndSeriesTypes.Bar);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams => string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);

        public override string ShortNameWithParams => string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2},{3}",
                ParamValues[ID_Period].IntValue.ToString(),
                ParamValues[ID_N1].IntValue.ToString(),
                ParamValues[ID_N2].IntValue.ToString(),
                ParamValues[ID_Signal].IntValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            N1 = ParamValues[ID_N1].IntValue;
            N2 = ParamValues[ID_N2].IntValue;
            RSIType = ParamValues[ID_RSIType].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            wilders = ParamValues[ID_WildersEMA].IntValue != 0;

            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultN1 = 2.0 / (N1 + 1.0);
            EmaMultN2 = 2.0 / (N2 + 1.0);

            MainSeries = (Bar)(PassedSeries[0]);

			bool OnMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            string ClrSet = "DEFAULT";
            // Colors are read from the parent's color set only when a parent exists; otherwise the
            // four colors keep whatever they held before.
            if (Parent != null)
            {
                ClrSet = Parent.ColorSetID;
                cPosUp = ParamValues[ID_ColorPositiveUp].ColorValue.GetColor(ClrSet);
                cPosDown = ParamValues[ID_ColorPositiveDn].ColorValue.GetColor(ClrSet);
                cNegUp = ParamValues[ID_ColorNegativeUp].ColorValue.GetColor(ClrSet);
                cNegDown = ParamValues[ID_ColorNegativeDn].ColorValue.GetColor(ClrSet);
            }
            Faded = false;
            // On the main chart, all four bar colors are blended halfway toward the chart
            // background.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                cPosUp = cPosUp.Fade(ChartColors.Back1, 0.5);
                cPosDown = cPosDown.Fade(ChartColors.Back1, 0.5);
                cNegUp = cNegUp.Fade(ChartColors.Back1, 0.5);
                cNegDown = cNegDown.Fade(ChartColors.Back1, 0.5);
                Faded = true;
            }
        }

        /// <summary>
        /// Holds the running gain and loss averages, both EMA stages, the previous close, and the
        /// previous histogram value used for coloring.
        /// </summary>
        struct State
        {
            public double lastEMAUp, lastEMADown, lastEMAN1, lastEMAN2,
                prevClose, prevBar;
        }

        /// <summary>
        /// Zeroing prevClose sends the next bar down the first-bar path. Both the live and the
        /// saved queues are recreated at the current period and signal sizes.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastEMAN1 = 0;
            CurrentState.lastEMAN2 = 0;
            CurrentState.prevClose = 0;
            CurrentState.prevBar = 0;
            BufferPos = new FIFOQueue(period);
            SavedBufferPos = new FIFOQueue(period);
            BufferNeg = new FIFOQueue(period);
            SavedBufferNeg = new FIFOQueue(period);
            BufferSig = new FIFOQueue(signal);
            SavedBufferSig = new FIFOQueue(signal);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufferPos.CopyTo(BufferPos);
            SavedBufferNeg.CopyTo(BufferNeg);
            SavedBufferSig.CopyTo(BufferSig);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferPos.CopyTo(SavedBufferPos);
            BufferNeg.CopyTo(SavedBufferNeg);
            BufferSig.CopyTo(SavedBufferSig);
        }

        /// <summary>
        /// Returns whichever is larger: the summed EMA warm-ups from the parameters, or a multiple
        /// of the RSI period. The multiple is 10 periods for the recursive Standard averages and 2
        /// periods for the windowed types. Example: period 14 with the Standard type needs at least
        /// 140 bars.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            if (RSIType == 0)
                return Math.Max(AdjustForEMA(ParamValues[ID_N1].IntValue) + AdjustForEMA(ParamValues[ID_Signal].IntValue) + AdjustForEMA(ParamValues[ID_N1].IntValue), ParamValues[ID_Period].IntValue * 10);
            else
                return Math.Max(AdjustForEMA(ParamValues[ID_N1].IntValue) + AdjustForEMA(ParamValues[ID_Signal].IntValue) + AdjustForEMA(ParamValues[ID_N1].IntValue), ParamValues[ID_Period].IntValue * 2);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // prevClose 0 marks the first bar after ClearState. The up/down averages start at 0,
            // and both smoothing stages at the neutral 50.
            if (CurrentState.prevClose == 0)
            {
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
                CurrentState.lastEMAN1 = 50;
                CurrentState.lastEMAN2 = 50;
            }
            else
            {
                // Gain and loss start as the signed change and its negative, and the branches
                // below zero the side that does not apply, so both end up non-negative. Example: a
                // close of 101 after 100 gives gain 1 and loss 0; an unchanged close gives 0 for
                // both.
                double numer = candle.Close - CurrentState.prevClose;
                double denom = CurrentState.prevClose - candle.Close;
                if (candle.Close > CurrentState.prevClose)
                {
                    denom = 0;
                }
                else if (candle.Close < CurrentState.prevClose)
                {
                    numer = 0;
                }
                else
                {
                    numer = 0;
                    denom = 0;
                }

                switch (RSIType)
                {
                    case 0: // Standard
                        if (wilders)
                        {
                            // Example with period 14: an up average of 1.0 and a gain of 2.8 give
                            // (13 + 2.8) / 14 = 1.1286.
                            CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + numer) / period;
                            CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + denom) / period;
                        }
                        else
                        {
                            CurrentState.lastEMAUp = CurrentState.lastEMAUp + EmaMultMain * (numer - CurrentState.lastEMAUp);
                            CurrentState.lastEMADown = CurrentState.lastEMADown + EmaMultMain * (denom - CurrentState.lastEMADown);
                        }
                        break;
                    // Cutler: simple averages of the last period gains and losses, with zero
                    // entries included.
                    case 1:
                        BufferPos.Add(numer);
                        BufferNeg.Add(denom);
                        CurrentState.lastEMAUp = BufferPos.Average;
                        CurrentState.lastEMADown = BufferNeg.Average;
                        break;
                    // Harris: only nonzero gains and nonzero losses are queued, so each average
                    // covers the last period bars that actually moved that way.
                    default:
                        if (numer != 0) BufferPos.Add(numer);
                        if (denom != 0) BufferNeg.Add(denom);
                        CurrentState.lastEMAUp = BufferPos.Average;
                        CurrentState.lastEMADown = BufferNeg.Average;
                        break;
                }
            }
            CurrentState.prevClose = candle.Close;

            double res = 100;
            // When the average loss is 0, Div is forced to 1 to avoid dividing by zero and res
            // stays at 100 (50 when there are no gains either). Example: up 2, down 1 gives Div 2
            // and res 66.67.
            double Div = (CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown);
            res = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0 ? 100 : 100.0 * Div / (1.0 + Div));

            // The two EMA stages run in series. On the first bar both averages are 0, so res is 50
            // and both stages stay at their starting value of 50.
            CurrentState.lastEMAN1 = CurrentState.lastEMAN1 + EmaMultN1 * (res - CurrentState.lastEMAN1);
            CurrentState.lastEMAN2 = CurrentState.lastEMAN2 + EmaMultN2 * (CurrentState.lastEMAN1 - CurrentState.lastEMAN2);
            BufferSig.Add(CurrentState.lastEMAN2);
            // Example: a second smoothing of 55 against a signal mean of 52 gives a bar of 3.
            double outVal = CurrentState.lastEMAN2 - BufferSig.Average;
            Color c = Color.Empty;

            // For any finite value exactly one branch applies. At or above zero the bar is Pos Up
            // when it is not below the previous bar and Pos Dn otherwise. Below zero it is Neg Dn
            // when it is not above the previous bar and Neg Up otherwise. A value of exactly 0
            // takes the positive branches.
            if (outVal >= 0 && outVal >= CurrentState.prevBar)
            {
                ColToShow = ID_ColorPositiveUp;
                c = cPosUp;
            }
            else if (outVal >= 0 && outVal < CurrentState.prevBar)
            {
                ColToShow = ID_ColorPositiveDn;
                c = cPosDown;
            }
            else if (outVal <= 0 && outVal <= CurrentState.prevBar)
            {
                ColToShow = ID_ColorNegativeDn;
                c = cNegDown;
            }
            else if (outVal <= 0 && outVal > CurrentState.prevBar)
            {
                ColToShow = ID_ColorNegativeUp;
                c = cNegUp;
            }
            // The unclipped value is kept for the next bar's color test before the early bars are
            // forced to 0 below.
            CurrentState.prevBar = outVal;

            // While the bar series holds at most one point, the bar is drawn at 0.
            if (MainSeries.Count <= 1)
                outVal = 0;
            SetBarPoint(MainSeries, xCoord, outVal, c);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // Publishes the last bar's height, or 0 when the series is empty, together with the
            // color ID chosen for the latest bar.
            ValueToShow[0] = (MainSeries.Count > 0 ? MainSeries.YValues[MainSeries.Count - 1] : 0);
            ColorForValueToShow[0] = ColToShow;
        }
    }
}
