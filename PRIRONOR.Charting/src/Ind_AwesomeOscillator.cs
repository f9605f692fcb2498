/*
 * Draws a bar histogram of a fast moving average minus a slow moving average of a chosen candle
 * value. Weighted and simple averages use FIFOQueue windows, while EMA and SMMA keep their running
 * values in CurrentState. Each bar takes the down color when it is below the previous bar and the
 * up color otherwise. SetValues reads parameters and resolves colors, and must come before
 * ClearState, which sizes the queues and computes the EMA factors from fast and slow.
 * GetTraceValues reads the drawn bars back as a value and a +1/-1 direction, using the interval
 * stored by Recalculate.
 */
using System;
using System.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Collections.Generic;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_AwesomeOscillator : Indicator
    {
        public const int ID_Fast = 1;
        public const int ID_Slow = 2;
        public const int ID_BasedOn = 3;
        public const int ID_MA = 4;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorValue = 100202;

        private struct State
        {
            /// <summary>
            /// Running fast and slow averages for the EMA and SMMA modes, plus the last oscillator
            /// value used for the color comparison.
            /// </summary>
            public double EMAF;
            public double EMAS;
            public double prevval;
        }

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Fast and slow windows for the WMA and SMA modes, each with a saved copy for rollback.
        /// </summary>
        private FIFOQueue SavedBufferF;
        private FIFOQueue BufferF;
        private FIFOQueue SavedBufferS;
        private FIFOQueue BufferS;

        private Bar BarSeries;
        /// <summary>
        /// Built on first use in GetTraceValues and cleared in ClearState, so it is rebuilt after a
        /// reset.
        /// </summary>
        private PaintbarBase.ValueSource ValSource;


        private int basedOn;
        private int fast;
        private int slow;
        private int ma;
        /// <summary>
        /// Interval from the last Recalculate, passed to the color lookup in GetTraceValues; it is
        /// 1 until Recalculate first runs.
        /// </summary>
        private long PassedInteval = 1;

        private Color ColorUp;
        private Color ColorDown;


        private double fEMAS;
        private double fEMAF;

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader ifh = new IndFileHeader();
                ifh.ID = "AwesomeOscillator";
                ifh.Name = "Awesome Oscillator";
                ifh.ShortName = "AOsc";
                ifh.CompiledType = typeof(Ind_AwesomeOscillator);
                ifh.Version = new Version(1, 0, 0, 0);
                ifh.Description = "Awesome Oscillator - created by Bill Williams. Basically a difference between a short term and a long term moving average.";
                ifh.MoreInfoURL = null;
                ifh.CanBeUsedInPaintbar = true;

                ifh.ValueNames = new List<string> { "Main", "Direction"};

                return ifh;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public Ind_AwesomeOscillator()
        {
            IndParamCollection ipc = new IndParamCollection();
            ipc.Add(IndParamDef.NewIntegerSpinParam(ID_Fast, "Fast", 1, 5000, 5, 1, "12345678"));
            ipc.Add(IndParamDef.NewIntegerSpinParam(ID_Slow, "Slow", 1, 5000, 34, 1, "12345678"));
            ipc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 4, StandardBasedOnItems));
            // Combo values 0 to 3 select the cases in DoCalcAndPlaceValue; the default, 1, is SMA.
            IndComboItem[] MATypes = { new IndComboItem(0, "WMA"), new IndComboItem(1, "SMA"), new IndComboItem(2, "EMA"), new IndComboItem(3, "SMMA") };
            ipc.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA to use", 1, MATypes));
            ipc.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(3), false));
            ipc.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(4), false));

            // Hidden parameter whose ID is reported as the color of the displayed value.
            ipc.Add(IndParamDef.NewColorParam(ID_ColorValue, "", new MTColor(8), false));
            ipc[ID_ColorValue].HideParam = true;

            ParamDefinitions = ipc;

            SeriesTypeList.Add(IndSeriesTypes.Bar);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams
        {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Fast].LongValue.ToString(), ParamValues[ID_Slow].LongValue.ToString());
        }

        protected override void SetValues()
        {
            basedOn = ParamValues[ID_BasedOn].IntValue;
            fast = ParamValues[ID_Fast].IntValue;
            slow = ParamValues[ID_Slow].IntValue;
            ma = ParamValues[ID_MA].IntValue;

            BarSeries = (Bar)PassedSeries[0];

            Highlight(ref BarSeries);

            // Reset here rather than in ClearState, so the first bar after new settings is
            // compared against 0 and a negative first value is drawn in the down color.
            CurrentState.prevval = 0;

            // Color set used when there is no parent.
            string colorSet = "DEFAULT";
            if (Parent != null)
            {
                colorSet = Parent.ColorSetID;
            }
            ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(colorSet);
            ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(colorSet);
            // On the main chart both colors are passed through Fade against the chart background
            // color ChartColors.Back1.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorUp = ColorUp.Fade(ChartColors.Back1, 0.5);
                ColorDown = ColorDown.Fade(ChartColors.Back1, 0.5);
            }
        }

        public override void ClearState()
        {
            ValSource = null;

            // WMA and SMA add to these queues, while EMA and SMMA use CurrentState. The factors
            // are 2 / 6 ≈ 0.333 for fast 5 and 2 / 35 ≈ 0.057 for slow 34.
            BufferF = new FIFOQueue(fast);
            SavedBufferF = new FIFOQueue(fast);
            fEMAF = (double)2 / (fast + 1);


            BufferS = new FIFOQueue(slow);
            SavedBufferS = new FIFOQueue(slow);
            fEMAS = (double)2 / (slow + 1);
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufferS.CopyTo(BufferS);
            SavedBufferF.CopyTo(BufferF);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferS.CopyTo(SavedBufferS);
            BufferF.CopyTo(SavedBufferF);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The longer of the two periods, passed through AdjustForEMA; the defaults 5 and 34
            // give AdjustForEMA(34).
            return AdjustForEMA(Math.Max(ParamValues[ID_Fast].IntValue, ParamValues[ID_Slow].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double cur = GetCandleValue(candle, basedOn);

            double EMA_f = 0;
            double EMA_s = 0;
            switch (ma)
            {
                case 0: // WMA
                    BufferF.Add(cur);
                    EMA_f = BufferF.WeightedAverage;
                    BufferS.Add(cur);
                    EMA_s = BufferS.WeightedAverage;
                    break;
                case 1: // SMA
                    BufferF.Add(cur);
                    EMA_f = BufferF.Average;
                    BufferS.Add(cur);
                    EMA_s = BufferS.Average;
                    break;
                case 2: // EMA
                    // On a full recalculation with no bars drawn yet, both averages start at the
                    // current value; otherwise they step from the previous state.
                    if (FullRecalc && BarSeries.XValues.Count == 0)
                    {
                        CurrentState.EMAF = cur;
                        CurrentState.EMAS = cur;
                    }
                    else
                    {
                        // Fast EMA example: previous 10, current 13 and factor 0.333 give 10 +
                        // 0.333 × 3 ≈ 11.
                        CurrentState.EMAF = CurrentState.EMAF + fEMAF * (cur - CurrentState.EMAF);
                        CurrentState.EMAS = CurrentState.EMAS + fEMAS * (cur - CurrentState.EMAS);
                    }
                    EMA_f = CurrentState.EMAF;
                    EMA_s = CurrentState.EMAS;
                    break;
                case 3: // SMMA
                    if (FullRecalc && BarSeries.XValues.Count == 0)
                    {
                        CurrentState.EMAF = cur;
                        CurrentState.EMAS = cur;
                    }
                    else
                    {
                        // SMMA: (previous × (n - 1) + current) / n; fast 5, previous 10 and
                        // current 15 give (40 + 15) / 5 = 11.
                        CurrentState.EMAF = (CurrentState.EMAF * (fast - 1) + cur) / fast;
                        CurrentState.EMAS = (CurrentState.EMAS * (slow - 1) + cur) / slow;
                    }
                    EMA_f = CurrentState.EMAF;
                    EMA_s = CurrentState.EMAS;
                    break;
            }

            // A value equal to the previous one keeps the up color, since only a strict drop
            // selects ColorDown.
            double value = EMA_f - EMA_s;
            Color col = value < CurrentState.prevval ? ColorDown : ColorUp;
            CurrentState.prevval = value;

            SetBarPoint(BarSeries, xCoord, value, col);
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            TraceValue[] r = new TraceValue[2];
            // Reads from the first passed series, the bar series.
            if (ValSource == null)
                ValSource = new PaintbarBase.ValueSource(((Bar)PassedSeries[0]), 0 , false);

            r[0].value = ValSource.GetDoubleValue(XCoord);
            // Direction compares the bar color with ColorUp, so any other color, including
            // ColorDown, gives -1.
            r[1].value = ValSource.GetColorValue(XCoord, PassedInteval) == ColorUp ? 1 : -1;

            return r;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Stored before the base pass so GetTraceValues uses the current interval.
            PassedInteval = interval;
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last bar value, or 0 if there is none.
            ValueToShow[0] = series.Count <= 0 || series[0].Count <= 0 ? 0 : series[0].YValues[series[0].Count - 1];
            ColorForValueToShow[0] = ID_ColorValue;
        }
    }
}
