using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// True Strength Indicator.  Subclass of Indicator class.
    /// </summary>
    [Serializable]
    public class Ind_TSI : Indicator
    {
        public const int ID_Long = 1;
        public const int ID_Short = 2;
        public const int ID_Signal = 3;
        public const int ID_BasedOn = 4;
        public const int ID_MA = 5;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSig = 100201;

        /// <summary>
        /// Running averages kept between candles; copied whole by value in SaveState and
        /// RestoreState.
        /// </summary>
        private struct State
        {
            public double lastEMALong;
            public double lastEMAShort;
            public double lastEMASig;
            public double lastEMALongAbs;
            public double lastEMAShortAbs;
            public double prevprice;
        };

        // State variables, so that we can restore state when calculating backwards
        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Each live buffer has a saved twin so that a backward recalculation can roll back to the
        /// last save.
        /// </summary>
        private FIFOQueue SavedBufferLong;
        private FIFOQueue BufferLong;

        private FIFOQueue SavedBufferShort;
        private FIFOQueue BufferShort;

        private FIFOQueue SavedBufferLongAbs;
        private FIFOQueue BufferLongAbs;

        private FIFOQueue SavedBufferShortAbs;
        private FIFOQueue BufferShortAbs;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Result = new IndFileHeader();
                Result.ID = "TSI";
                Result.Name = "True Strength Index";
                Result.ShortName = "TSI";
                Result.CompiledType = typeof(Ind_TSI);
                Result.Version = new Version(1, 0, 0, 0);
                Result.ValueNames = new List<string>() { "Line", "Signal"};
                return Result;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Ind_TSI() : base()
        {
            IndParamCollection Params = new IndParamCollection();
            // Default periods are 14 for the long average and 7 for the short one; the signal
            // defaults to 3.
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Long, "Long Term", 1, 5000, 14, 1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Short, "Short Term", 1, 5000, 7, 1, "12345678"));
            var masel = new IndComboItem[4];
            masel[0] = new IndComboItem(0, "EMA");
            masel[1] = new IndComboItem(1, "SMA");
            masel[2] = new IndComboItem(2, "WMA");
            masel[3] = new IndComboItem(3, "SMMA");
            Params.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA to use", 0, masel));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 3, 1, "12345678"));
            // Based On picks which candle value GetCandleValue reads, and with it the price whose
            // changes are averaged.
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSig, "Signal", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions = Params;
            // Two line series are declared, the TSI line first and the signal second, matching
            // PassedSeries[0] and [1] in SetValues.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        /// <summary>
        /// Get the long name with parameter values
        /// </summary>
        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        /// <summary>
        /// Get the short name with parameter values
        /// </summary>
        public override string ShortNameWithParams { get { return String.Format("TSI({0})", ColorParamsString()); } }
        /// <summary>
        /// Get a string of values of the indicator (for example 12,26,9 for MACD).
        /// Used for comparing indicators.
        /// </summary>
        /// <returns>Representative string of parameter values</returns>
        public override string ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0},{1},{2}", ParamValues[ID_Long].LongValue, ParamValues[ID_Short].LongValue, ParamValues[ID_Signal].LongValue);
        }
        /// <summary>
        /// Get a string of values for ShortNameWithParams.
        /// </summary>
        /// <returns>Representative string of parameter values</returns>
        public string ColorParamsString() // Like ParamsString, but just values, and some other items
        {
            // The format uses ParamValues indexes 1, 2 and 3 directly, which are ID_Long, ID_Short
            // and ID_Signal.
            return string.Format("^1{0},{1},^2{2}^0", ParamValues[1].LongValue, ParamValues[2].LongValue,
                ParamValues[3].LongValue);
        }

        private double EmaMultShort = 0.0;
        private double EmaMultLong = 0.0;
        private double EmaMultSig = 0.0;
        /// <summary>
        /// Setup the series and any variables to increase speed
        /// based on the parameters stored
        /// </summary>
        protected override void SetValues()
        {
            longper = ParamValues[1].IntValue;
            shortper = ParamValues[2].IntValue;
            ma = ParamValues[5].IntValue;
            sigper = ParamValues[3].IntValue;
            basedOn = ParamValues[4].IntValue;
            // With the default short period of 7 the multiplier is 2 / 8 = 0.25; a period of 1
            // gives 1.0, so the average just follows its input.
            EmaMultShort = 2.0 / (shortper + 1D); // Smoothing constant, for moving average, per TradingView guide
            EmaMultLong = 2.0 / (longper + 1D);
            EmaMultSig = 2.0 / (sigper + 1D);
            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];
            // Set up the color, thickness and line style
            SetColorThicknessStyle(MainSeries, ID_ColorThickMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSig, ParamValues.OnChart == IndicatorShowType.OnMain);
            // A signal period of 1 gives a multiplier of 1.0, so the signal would lie exactly on
            // the main line; it is drawn fully transparent instead.
            if (sigper == 1)
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White); // invisible
            }
        }

        FastLine MainSeries, SigSeries;
        int shortper, longper, sigper, basedOn, ma;
        /// <summary>
        /// Clear the state variables.  Usually called when refreshing after scanning (either the full scan or a lazy refresh)
        /// </summary>
        public override void ClearState()
        {
            // Buffers are sized from the periods cached in SetValues, so that must run before
            // this.
            BufferShort = new FIFOQueue(shortper);
            SavedBufferShort = new FIFOQueue(shortper);
            BufferLong = new FIFOQueue(longper);
            SavedBufferLong = new FIFOQueue(longper);
            BufferShortAbs = new FIFOQueue(shortper);
            SavedBufferShortAbs = new FIFOQueue(shortper);
            BufferLongAbs = new FIFOQueue(longper);
            SavedBufferLongAbs = new FIFOQueue(longper);
        }

        /// <summary>
        /// Restore state variables to the latest save (so that we can calculate values for prior candles).
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // The copies go from saved to live here, the opposite direction to SaveState.
            SavedBufferShort.CopyTo(BufferShort);
            SavedBufferLong.CopyTo(BufferLong);
            SavedBufferShortAbs.CopyTo(BufferShortAbs);
            SavedBufferLongAbs.CopyTo(BufferLongAbs);
        }
        /// <summary>
        /// Save state variables for later restoration (when calculating values for prior candles).
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferShort.CopyTo(SavedBufferShort);
            BufferLong.CopyTo(SavedBufferLong);
            BufferShortAbs.CopyTo(SavedBufferShortAbs);
            BufferLongAbs.CopyTo(SavedBufferLongAbs);
        }

        /// <summary>
        /// How many bars are needed to have an accurate value for the final bar.  
        /// </summary>
        /// <returns></returns>
        public override int BarsNeededForAccurateValue()
        {
            // The longest warm-up among the signal, long and short periods decides how many bars
            // are needed.
            return Math.Max(AdjustForEMA(ParamValues[3].IntValue), Math.Max(AdjustForEMA(ParamValues[1].IntValue), AdjustForEMA(ParamValues[2].IntValue)));
        }
        /// <summary>
        /// Calculate a value for the indicator at a given candle
        /// </summary>
        /// <param name="xCoord">The X coordinate to use when placing the point in its series</param>
        /// <param name="candle">The candle itself</param>
        /// <param name="interval">The interval that the candle belongs to</param>
        /// <param name="onCandle">For future use - may be used to calculate the final value on a forming candle.</param>
        /// <param name="FullRecalc">Flag to indicate that a fully recalculation is proceeding (as opposed to a partial recalculation, that might be delayed)</param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            double price = GetCandleValue(candle, basedOn);
            double DELTA = 0, DELTAAbs = 0;
            // The first point of a full recalculation has no previous price, so every average
            // restarts at zero, this candle's price is stored and no change is taken for it.
            if (FullRecalc && MainSeries.XValues.Count == 0)
            {
                CurrentState.lastEMALong = 0.0;
                CurrentState.lastEMAShort = 0.0;
                CurrentState.lastEMASig = 0.0;
                CurrentState.lastEMALongAbs = 0.0;
                CurrentState.lastEMAShortAbs = 0.0;
                CurrentState.prevprice = price;
            }
            else
            {
                // prevprice is updated before the averages so the next candle measures its change
                // from this one.
                DELTA = price - CurrentState.prevprice;
                DELTAAbs = Math.Abs(DELTA);
                CurrentState.prevprice = price;
                // Double smoothing: the long average is applied to the raw change, then the short
                // average to that result, once for the signed change and once for its absolute
                // value.
                switch (ma)
                {
                    case 0: // EMA
                        CurrentState.lastEMALong = CurrentState.lastEMALong + EmaMultLong * (DELTA - CurrentState.lastEMALong);
                        // The short EMA takes the freshly updated long EMA as its input, so the
                        // order of these two lines matters.
                        CurrentState.lastEMAShort = CurrentState.lastEMAShort + EmaMultShort * (CurrentState.lastEMALong - CurrentState.lastEMAShort);
                        CurrentState.lastEMALongAbs = CurrentState.lastEMALongAbs + EmaMultLong * (DELTAAbs - CurrentState.lastEMALongAbs);
                        CurrentState.lastEMAShortAbs = CurrentState.lastEMAShortAbs + EmaMultShort * (CurrentState.lastEMALongAbs - CurrentState.lastEMAShortAbs);
                        break;
                    // The SMA and WMA cases average each buffer separately over the same change,
                    // unlike the EMA case; the short buffer never sees the long result.
                    case 1: // SMA
                        BufferLong.Add(DELTA);
                        CurrentState.lastEMALong = BufferLong.Average;
                        BufferShort.Add(DELTA);
                        CurrentState.lastEMAShort = BufferShort.Average;
                        BufferLongAbs.Add(DELTAAbs);
                        CurrentState.lastEMALongAbs = BufferLongAbs.Average;
                        BufferShortAbs.Add(DELTAAbs);
                        CurrentState.lastEMAShortAbs = BufferShortAbs.Average;
                        break;
                    case 2: // WMA
                        BufferLong.Add(DELTA);
                        CurrentState.lastEMALong = BufferLong.WeightedAverage;
                        BufferShort.Add(DELTA);
                        CurrentState.lastEMAShort = BufferShort.WeightedAverage;
                        BufferLongAbs.Add(DELTAAbs);
                        CurrentState.lastEMALongAbs = BufferLongAbs.WeightedAverage;
                        BufferShortAbs.Add(DELTAAbs);
                        CurrentState.lastEMAShortAbs = BufferShortAbs.WeightedAverage;
                        break;
                    // With longper 14, a change of 1 on a zero start gives (0 * 13 + 1) / 14 ≈
                    // 0.071.
                    case 3: // SMMA
                        CurrentState.lastEMALong = (CurrentState.lastEMALong * (longper - 1) + DELTA) / longper;
                        CurrentState.lastEMAShort = (CurrentState.lastEMAShort * (shortper - 1) + DELTA) / shortper;
                        CurrentState.lastEMALongAbs = (CurrentState.lastEMALongAbs * (longper - 1) + DELTAAbs) / longper;
                        CurrentState.lastEMAShortAbs = (CurrentState.lastEMAShortAbs * (shortper - 1) + DELTAAbs) / shortper;
                        break;
                }
            }
            // Signed smoothed change over absolute smoothed change, scaled to the range -100 to
            // 100; a zero denominator means no movement, so 0 is used.
            double TSI = CurrentState.lastEMAShortAbs == 0.0 ? 0.0 : 100.0 * CurrentState.lastEMAShort / CurrentState.lastEMAShortAbs;

            // The signal is always an EMA of TSI, whatever moving average is chosen above.
            CurrentState.lastEMASig = CurrentState.lastEMASig + EmaMultSig * (TSI - CurrentState.lastEMASig);

            SetLinePoint(MainSeries, xCoord, TSI);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMASig);
        }
        /// <summary>
        /// Get the allowable integral values for the Y axis grid
        /// </summary>
        /// <param name="xmin">The minimum X-value (for context of what can be seen)</param>
        /// <param name="xmax">The maximum X-value (for context of what can be seen)</param>
        /// <param name="SpecialFormat">special format to be used when formatting text for any legend element.  null means no special format</param>
        /// <returns>Array of integral values, or null if there are no restrictions</returns>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Only the zero line is offered as a grid value, formatted without decimals.
            double[] someval = { 0D };
            SpecialFormat = "0";
            return someval;
        }
        /// <summary>
        /// Trigger a recalculation for this indicator
        /// </summary>
        /// <param name="candles"></param>
        /// <param name="interval"></param>
        /// <param name="series"></param>
        /// <param name="FullRecalc"></param>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // The latest value of each series is kept for display, or 0 when a series is empty.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0D;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0D;
            ColorForValueToShow[1] = ID_ColorThickSig;
        }
    }
}
