/*
 * Builds a QQE oscillator one candle at a time. Each close is split into an up move and a down
 * move, averaged by the method RSIType selects, and turned into a 0 to 100 RSI whose EMA is drawn
 * as the first line. The change of that smoothed RSI from bar to bar, smoothed twice with the Slow
 * weight, sets a band around it. A second line ratchets inside that band and jumps across it when
 * the smoothed RSI crosses. All running values sit in one State struct plus two queues, so
 * SaveState and RestoreState can snapshot and roll them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Plots the smoothed RSI as series 0 and the trailing line as series 1; the ID_ constants are
    /// the keys into ParamValues, and the two 1002xx keys select each line's colour, style and
    /// thickness settings.
    /// </summary>
    [Serializable]
    public class Ind_QQE : Indicator
    {
        /// <summary>
        /// Each key must match the ID given when the parameter is added in the constructor, since
        /// every read goes through ParamValues[ID].
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Smoothing = 2;
        public const int ID_Slow = 3;
        public const int ID_WildersEMA = 4;
        /// <summary>
        /// Combo value 0 selects an EMA, or with the checkbox the running (n-1)/n average; 1 a
        /// plain average of queued moves; 2 an average of only the nonzero moves kept per side.
        /// </summary>
        public const int ID_RSIType = 5;

        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;

        /// <summary>
        /// SavedState is the snapshot taken by SaveState; State is a struct, so the assignment
        /// copies every field and later updates to CurrentState leave the snapshot untouched.
        /// </summary>
        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// These queues hold recent up and down moves and are used only by RSI types 1 and 2; each
        /// has a Saved twin that SaveState and RestoreState copy into, and ClearState allocates all
        /// four with capacity period.
        /// </summary>
        private FIFOQueue BufferPos;
        private FIFOQueue SavedBufferPos;
        private FIFOQueue BufferNeg;
        private FIFOQueue SavedBufferNeg;
        /// <summary>
        /// Cached from ParamValues by SetValues, then read on every candle and in
        /// BarsNeededForAccurateValue.
        /// </summary>
        private int RSIType;

        private FastLine Main;
        private FastLine SigSeries;
        private int period;
        private int smooth;
        private int slow;
        private bool wilders;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();

                IFH.ID = "QQE";
                IFH.Name = "QQE";
                IFH.ShortName = "QQE";
                IFH.CompiledType = typeof(Ind_QQE);
                IFH.Version = new System.Version(1, 0, 0, 0);

                // ValueNames and ValueSeries line up by position: "Line" is series 0, the smoothed
                // RSI, and "Slow" is series 1, the trailing line, matching the order of
                // SeriesTypeList in the constructor.
                IFH.ValueNames = new List<string>() { "Line", "Slow" };
                IFH.ValueSeries = new List<int>() { 0, 1 };
                IFH.Description = "Quantitative Qualitative Estimation (QQE) indicator is derived from Wilder’s famous " +
                                  "Relative Strength Index (RSI). In essence, the QQE is a heavily smoothed RSI.";
                IFH.MoreInfoURL = @"http://dewinforex.com/forex-indicators/qqe-indicator-not-quite-grail-but-accurately-defines-trend-and-flat.html";

                return IFH;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        public Ind_QQE()
        {
            IndParamCollection PD = new IndParamCollection();
            // Every period has a minimum of 1, so the divisions by period and by n + 1 never
            // divide by zero; period 1 with the checkbox on makes the running average equal the
            // latest move.
            PD.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1));
            PD.Add(IndParamDef.NewIntegerSpinParam(ID_Smoothing, "Smoothing", 1, 5000, 5, 1));
            PD.Add(IndParamDef.NewIntegerSpinParam(ID_Slow, "Slow", 1, 5000, 27, 1));
            // Default 1 switches the running (n-1)/n average on; it only takes effect when RSI
            // Type is 0.
            PD.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));
            var RSITypes = new IndComboItem[]
            {
                new IndComboItem(0, "Standard"),
                new IndComboItem(1, "Cutler"),
                new IndComboItem(2, "Harris")
            };
            PD.Add(IndParamDef.NewComboBoxParam(ID_RSIType, "RSI Type", 0, RSITypes));
            PD.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false)); //Also see MakeAutoParamDefinition when changed
            PD.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Slow", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false)); //Also see MakeAutoParamDefinition when changed

            ParamDefinitions = PD;
            SeriesTypeList.Add(IndSeriesTypes.Line); //SeriesTypeList index is .ValueSeries index//Main
            SeriesTypeList.Add(IndSeriesTypes.Line); //SeriesTypeList index is .ValueSeries index//SigSeries
            SeriesNotToTrace = new List<int>();
            // ValueToShow and ColorForValueToShow hold one shown value and one colour key per
            // plotted line; Recalculate fills them.
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }
        public override string LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get
            {
                // Only the three periods appear in the names, so two instances that differ only in
                // RSI type or the checkbox read the same.
                return String.Format("QQE(^1{0},{1},^2{2}^0)", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Smoothing].IntValue.ToString(),
                                                               ParamValues[ID_Slow].IntValue.ToString());
            }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0},{1},{2}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Smoothing].IntValue.ToString(),
                                                ParamValues[ID_Slow].IntValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            RSIType = ParamValues[ID_RSIType].IntValue;
            smooth = ParamValues[ID_Smoothing].IntValue;
            slow = ParamValues[ID_Slow].IntValue;
            wilders = ParamValues[ID_WildersEMA].IntValue != 0;

            // Standard EMA weights 2/(n+1): with the defaults 14, 5 and 27 these are about 0.133,
            // 0.333 and 0.071.
            EmaMultMain = 2.0 / (period + 1);
            EmaMultSig = 2.0 / (smooth + 1);
            EmaMultSlow = 2.0 / (slow + 1);

            // get the TeeCharting series we made in MakeDefaultSeries()
            Main = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            // set color and style for main plot -- see also IndColorThickStyle.cs
            bool fadeColors = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetColorThicknessStyle(Main, ID_ColorThickMain, fadeColors);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSignal, fadeColors);
        }
        #region Values
        private double EmaMultMain = 0.0;
        private double EmaMultSig = 0.0;
        private double EmaMultSlow = 0.0;

        /// <summary>
        /// A new State starts every field at zero, and DoCalcAndPlaceValue treats prevClose being
        /// zero as the first candle after ClearState.
        /// </summary>
        private struct State
        {
            public double lastEMAUp;
            public double lastEMADown;
            /// <summary>
            /// lastSmoothedRSI is the EMA of the raw RSI with the Smoothing weight and is the value
            /// drawn on the main line.
            /// </summary>
            public double lastSmoothedRSI;
            /// <summary>
            /// lastEMASlow1 is the first EMA of the absolute change of the smoothed RSI; LastATRRSI
            /// is an EMA of that, both with the Slow weight.
            /// </summary>
            public double lastEMASlow1;
            public double prevClose;
            public double LastATRRSI;

            /// <summary>
            /// QQESlow holds the previous trailing value and QQEFast the previous smoothed RSI; the
            /// next candle needs both to detect a cross.
            /// </summary>
            public double QQESlow;
            public double QQEFast;
        }
        #endregion

        public override void ClearState()
        {
            // ClearState reads period, so SetValues must have run first; the saved queues are also
            // created here, so SaveState relies on ClearState having been called.
            CurrentState = new State();
            BufferPos = new FIFOQueue(period);
            SavedBufferPos = new FIFOQueue(period);
            BufferNeg = new FIFOQueue(period);
            SavedBufferNeg = new FIFOQueue(period);
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufferPos.CopyTo(BufferPos);
            SavedBufferNeg.CopyTo(BufferNeg);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferPos.CopyTo(SavedBufferPos);
            BufferNeg.CopyTo(SavedBufferNeg);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The standard RSI asks for ten times the period as warm-up and the averaging types
            // twice the period, each raised to at least AdjustForEMA of Smoothing and then of
            // Slow. RSIType is the value cached by SetValues, while the periods are read live;
            // with the defaults and type 0 the period term is 140.
            int extraCandlesNeeded = 0;
            if (RSIType == 0)
                extraCandlesNeeded = Math.Max(AdjustForEMA(ParamValues[ID_Smoothing].IntValue), ParamValues[ID_Period].IntValue * 10);
            else
                extraCandlesNeeded = Math.Max(AdjustForEMA(ParamValues[ID_Smoothing].IntValue), ParamValues[ID_Period].IntValue * 2);

            extraCandlesNeeded = Math.Max(extraCandlesNeeded, AdjustForEMA(ParamValues[ID_Slow].IntValue));
            return extraCandlesNeeded;
        }
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (CurrentState.prevClose == 0.0)
            {
                // The first candle seeds the up/down averages with zero, so rs is 1 and the first
                // raw RSI reads 50 whatever the price.
                CurrentState.lastEMAUp = 0.0;
                CurrentState.lastEMADown = 0.0;
                // The smoothed RSI also starts at zero, on the RSI scale rather than at the price.
                CurrentState.lastSmoothedRSI = 0.0;
            }
            else
            {
                // After the branches below, exactly one of upBar and downBar stays positive, or
                // both are zero on an unchanged close; prevClose 100 and close 103 give upBar 3
                // and downBar 0.
                var upBar = candle.Close - CurrentState.prevClose;
                var downBar = CurrentState.prevClose - candle.Close;

                if (candle.Close > CurrentState.prevClose)
                {
                    downBar = 0.0;
                }
                else if (candle.Close < CurrentState.prevClose)
                {
                    upBar = 0.0;
                }
                else
                {
                    upBar = 0.0;
                    downBar = 0.0;
                }

                if (RSIType == 0)
                {
                    if (wilders)
                    {
                        // This running average equals an EMA with weight 1/period: with period 14,
                        // lastEMAUp 1.0 and upBar 3 it becomes (13 + 3) / 14 ≈ 1.143.
                        CurrentState.lastEMAUp = ((CurrentState.lastEMAUp * (period - 1)) + upBar) / period;
                        CurrentState.lastEMADown = ((CurrentState.lastEMADown * (period - 1)) + downBar) / period;
                    }
                    else
                    {
                        CurrentState.lastEMAUp += EmaMultMain * (upBar - CurrentState.lastEMAUp);
                        CurrentState.lastEMADown += EmaMultMain * (downBar - CurrentState.lastEMADown);
                    }
                }
                else if (RSIType == 1)
                {
                    // Type 1 queues both moves on every candle, zeros included, and takes each
                    // queue's Average.
                    BufferPos.Add(upBar);
                    BufferNeg.Add(downBar);
                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }
                else
                {
                    // Type 2 queues only nonzero moves, so the up and down averages are taken over
                    // separate runs of rising and falling candles rather than over the same
                    // candles.
                    if (upBar != 0.0)
                        BufferPos.Add(upBar);
                    if (downBar != 0.0)
                        BufferNeg.Add(downBar);
                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }

            }

            // With no down movement rs is forced to 1 rather than dividing by zero; a market with
            // only rises then reads 100, and one with no moves 50.
            var rs = CurrentState.lastEMADown == 0.0 ? 1.0 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            // With lastEMAUp 2 and lastEMADown 1, rs is 2 and the raw RSI is 100 * 2 / 3 ≈ 66.7.
            double newValue = (CurrentState.lastEMADown == 0.0 && CurrentState.lastEMAUp > 0.0) ? 100.0 : 100.0 * rs / (1.0 + rs);

            // The previous smoothed value is kept to measure this candle's absolute change. On the
            // first candle, with Smoothing 5 (weight 1/3), the raw 50 moves the smoothed RSI from
            // 0 to about 16.7, and AtrRsi is that same 16.7.
            var lastSmoothedRSI = CurrentState.lastSmoothedRSI;
            CurrentState.lastSmoothedRSI += EmaMultSig * (newValue - CurrentState.lastSmoothedRSI);
            var AtrRsi = Math.Abs(CurrentState.lastSmoothedRSI - lastSmoothedRSI);
            double tr = 0.0;
            double dar = 0.0;

            // On the first candle the first slow EMA is seeded with the change itself, LastATRRSI
            // stays at zero, and both band edges equal the smoothed RSI.
            if (CurrentState.prevClose == 0.0)
            {
                CurrentState.lastEMASlow1 = AtrRsi;
                tr = CurrentState.lastSmoothedRSI;
                dar = CurrentState.lastSmoothedRSI;
            }
            else
            {
                // Two chained EMAs with the Slow weight turn the change of the smoothed RSI into a
                // smoothed range; the band lies that range times 4.236 above (tr) and below (dar)
                // the smoothed RSI.
                CurrentState.lastEMASlow1 += EmaMultSlow * (AtrRsi - CurrentState.lastEMASlow1);
                CurrentState.LastATRRSI += EmaMultSlow * (CurrentState.lastEMASlow1 - CurrentState.LastATRRSI);

                AtrRsi = CurrentState.LastATRRSI; //LastATRRSI is RMA of Tr
                tr = CurrentState.lastSmoothedRSI + (AtrRsi * 4.236);
                dar = CurrentState.lastSmoothedRSI - (AtrRsi * 4.236);
            }

            // Storing this close lets the next candle measure its move, and it also ends the
            // first-candle branches.
            CurrentState.prevClose = candle.Close;

            SetLinePoint(Main, xCoord, CurrentState.lastSmoothedRSI);

            // The tests compare against t, the previous trailing value, in this order. An upper
            // band below t pulls the line down to it, and an upward cross of t by the smoothed RSI
            // sets the lower band. A lower band above t lifts the line to it, and a downward cross
            // sets the upper band; otherwise the line holds. On the first candle t and
            // FastAtrRsiTL are zero, so with tr = dar = 16.7 only the third test passes and the
            // line starts at 16.7.
            var FastAtrRsiTL = CurrentState.QQEFast;
            var t = CurrentState.QQESlow;
            var RSI = CurrentState.lastSmoothedRSI;
            var QQESlow = tr < t ? tr : RSI > t && FastAtrRsiTL < t ? dar :
                          dar > t ? dar : RSI < t && FastAtrRsiTL > t ? tr : t;

            CurrentState.QQEFast = RSI;
            CurrentState.QQESlow = QQESlow;
            SetLinePoint(SigSeries, xCoord, QQESlow);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1 )
        {
            // The axis range is fixed whatever the data, giving the 0 to 100 scale a one-unit
            // margin on each side.
            min = -1;
            max = 101;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Shows the last computed point of each line, or 0 when the series is empty; the
            // colour entries hold parameter keys, not colours.
            ValueToShow[0] = Main.Count > 0 ? Main.YValues[Main.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;
        }
    }
}
