/*
 * Builds and draws smoothed Heiken-Ashi candles on the main chart. Each bar's open, high, low and
 * close first pass separately through a moving average of the user's choice. The four smoothed
 * values then feed the Heiken-Ashi rules for open, close, high and low. DoCalcAndPlaceValue keeps
 * running state per price (FIFO windows or last averages), which ClearState must allocate for the
 * chosen MA type and which SaveState and RestoreState snapshot and roll back. It writes one
 * HACandle per series index into HACandles, which GetTraceValues, GetMinMaxY and
 * DrawCustomAfterSeries then look up by x coordinate, so that list must stay sorted by xVal.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart.Styles;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Runtime.ExceptionServices;

namespace PRIRONOR.Charting
{
    ///<summary>
    ///Smoothed Heiken Ashi.
    ///</summary>
    [Serializable]
    public class Ind_SmoothedHA : Indicator
    {
        /// <summary>
        /// Builds a fresh header on every access. The five ValueNames are in the same order as the
        /// slots GetTraceValues fills: open, high, low, close, arrow.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader curHeader = new IndFileHeader();
                curHeader.ID = "SmoothedHA";
                curHeader.Name = "Smoothed Heiken-Ashi";
                curHeader.ShortName = "SmHA";
                curHeader.CompiledType = typeof(Ind_SmoothedHA);
                curHeader.Version = new Version(1, 0, 0, 0);
                curHeader.Description = "A variation of Heiken Ashi candles that pre-smoothes the values.";
                curHeader.ValueNames = new List<string>(new string[] { "Open", "High", "Low", "Close", "Arrow" });
                return curHeader;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

        #region Indicator specific
        /// <summary>
        /// These are keys into ParamValues. IDs 1 to 3 drive the calculation, while the 1002xx
        /// colour IDs are read only by DrawCustomAfterSeries.
        /// </summary>
        public const int ID_WhichMA = 1;
        public const int ID_MAPeriod = 2;
        public const int ID_ShowArrows = 3;

        public const int ID_Positive = 100200;
        public const int ID_Negative = 100201;
        public const int ID_DnArrow = 100202;
        public const int ID_UpArrow = 100203;
        #endregion Indicator specific

        /// <summary>
        /// Each array holds four queues indexed 0 = open, 1 = high, 2 = low, 3 = close. Which
        /// arrays exist depends on WhichMA (see ClearState), and each Saved twin is the snapshot
        /// SaveState writes and RestoreState copies back.
        /// </summary>
        private FIFOQueue[] SavedBuffer;
        private FIFOQueue[] Buffer;
        private FIFOQueue[] SavedBuffer2;
        private FIFOQueue[] Buffer2;
        private FIFOQueue[] SavedBuffer3;
        private FIFOQueue[] Buffer3;
        private FIFOQueue[] SavedBuffer4;
        private FIFOQueue[] Buffer4;

        /// <summary>
        /// Running average values per price slot, in the same 0..3 order. DEMA and TEMA chain
        /// LastEMA2 and LastEMA3 off the level below, and the Saved arrays hold their snapshots.
        /// </summary>
        private double[] LastEMA;
        private double[] SavedLastEMA;
        private double[] LastEMA2;
        private double[] SavedLastEMA2;
        private double[] LastEMA3;
        private double[] SavedLastEMA3;

        /// <summary>
        /// Computed candles, one per series index, kept in ascending xVal order because the
        /// BinarySearch calls in GetTraceValues and FindNewFirstPoint depend on it.
        /// </summary>
        private List<HACandle> HACandles = new List<HACandle>();
        /// <summary>
        /// The x coordinate of the first bar seen. LSMA measures its regression x as intervals
        /// elapsed since this point.
        /// </summary>
        private double initx = 0;
        /// <summary>
        /// Paint cache for DrawCustomAfterSeries: while the visible axis range and candle count
        /// match the last paint, the first visible index is reused instead of searched again.
        /// </summary>
        private double prevxMin = 0;
        private double prevxMax = 0;
        private int prevFirst = 0;
        private int prevNumCandles = 0;

        /// <summary>
        /// One finished smoothed candle. arrow is 1 for a bearish-to-bullish flip, -1 for the
        /// reverse and 0 otherwise.
        /// </summary>
        private struct HACandle
        {
            public double xVal;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public int arrow;

            /// <summary>
            /// Also used with zero prices as a search key, because only xVal takes part in
            /// comparisons.
            /// </summary>
            public HACandle(double _x, double _open, double _high, double _low, double _close)
            {
                xVal = _x;
                Open = _open;
                High = _high;
                Low = _low;
                Close = _close;
                arrow = 0;
            }
        }

        /// <summary>
        /// Orders candles by xVal alone, so BinarySearch probes need no real prices.
        /// </summary>
        private class HACandleComparer : IComparer<HACandle>
        {
            public int Compare(HACandle left, HACandle right)
            {
                return left.xVal.CompareTo(right.xVal);
            }
        }

        /// <summary>
        /// Moved as a whole by value assignment in SaveState and RestoreState.
        /// </summary>
        private struct State
        {
            public double SAR;
            public double PrevOpen;
            public double PrevClose;
        }

        //Indicator specific settings variables
        private int period;
        private bool ShowArrows;
        private MAType WhichMA;

        private State SavedState; //saved state for this indicator
        private State CurrentState; //current state for this indicator

        /// <summary>
        /// Declares the user parameters: MA type (EMA by default), period, an arrow toggle, body
        /// colours with a shading value, and arrow colours. The period chosen here sizes every
        /// buffer ClearState allocates.
        /// </summary>
        public Ind_SmoothedHA()
            : base()
        {
            IndParamCollection temp = new IndParamCollection();
            IndComboItem[] MAItems = new IndComboItem[]{
					new IndComboItem((int)MAType.EMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.EMA)),
					new IndComboItem((int)MAType.SMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.SMA)),
					new IndComboItem((int)MAType.DEMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.DEMA)),
					new IndComboItem((int)MAType.TEMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.TEMA)),
					new IndComboItem((int)MAType.HMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.HMA)),
					new IndComboItem((int)MAType.WMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.WMA)),
                    new IndComboItem((int)MAType.SmMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.SmMA)),
                    new IndComboItem((int)MAType.LSMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.LSMA)),
                    new IndComboItem((int)MAType.ZLMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.ZLMA))};

            temp.Add(IndParamDef.NewComboBoxParam(ID_WhichMA, "MA Type", (int)MAType.EMA, MAItems));
            temp.Add(IndParamDef.NewIntegerSpinParam(ID_MAPeriod, "MA Period", 1, 5000, 20, 1, "12345678"));
            temp.Add(IndParamDef.NewCheckBoxParam(ID_ShowArrows, "Show Arrows", 1, false));

            // Both body colours carry a second value that DrawCustomAfterSeries reads as Values[1]
            // and turns from a percentage into an alpha.
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_Positive, "Positive", new MTColor(1), 40, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_Negative, "Negative", new MTColor(2), 40, true, false));
            temp.Add(IndParamDef.NewColorParam(ID_UpArrow, "Up Arrow", new MTColor(1), false));
            temp.Add(IndParamDef.NewColorParam(ID_DnArrow, "Dn Arrow", new MTColor(2), false));

            //set param collection
            ParamDefinitions = temp;

            HighlightFlag_ColorBarsAndShapes = true;

            ValueToShow = new double[0];
            ColorForValueToShow = new int[0];
        }

        public override string LongNameWithParams
        {
            // For example, period 20 gives "Smoothed Heiken-Ashi(20)". The header object is
            // rebuilt on each call.
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("SmHA({0})", ParamsString()); }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            culture = culture ?? System.Globalization.CultureInfo.CurrentCulture;
            // Only the period appears, and "#0" drops any fraction, so 20 prints as 20.
            return string.Format("{0}", ParamValues[ID_MAPeriod].FloatValue.ToString("#0", culture));
        }

        /// <summary>
        /// ClearState and DoCalcAndPlaceValue read period and WhichMA from these cached fields.
        /// After a parameter change this must run before them, or buffers get sized or chosen from
        /// stale values.
        /// </summary>
        protected override void SetValues()
        {
            //STEP 3: Cache the variables.  This is to reduce the number of calls to get the variables from the param collection, 
            //  thus reducing speed and optimizing recalculation routines
            period = ParamValues[ID_MAPeriod].IntValue;
            // Any nonzero value turns the arrows on.
            ShowArrows = ParamValues[ID_ShowArrows].IntValue != 0;
            WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;
        }

        /// <summary>
        /// Resets to a blank run: empties HACandles and allocates fresh running buffers only for
        /// the selected MA type. Buffers of other types are left as they were. SaveState,
        /// RestoreState and DoCalcAndPlaceValue switch over the same cases, so a new MA type must
        /// be handled alike in all four.
        /// </summary>
        public override void ClearState()
        {
            CurrentState = new State(); //clear the "current" state
            HACandles.Clear();

            switch (WhichMA)
            {
                case MAType.SMA:
                    //initialize buffer
                    Buffer = new FIFOQueue[4];
                    SavedBuffer = new FIFOQueue[4];
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i] = new FIFOQueue(period);
                        SavedBuffer[i] = new FIFOQueue(period);
                    }
                    break;
                case MAType.ZLMA:
                    //initialize buffer
                    Buffer = new FIFOQueue[4];
                    SavedBuffer = new FIFOQueue[4];
                    for (int i = 0; i <= 3; ++i)
                    {
                        // The ZLMA window holds round((period - 1) / 2 + 1) values; period 21
                        // gives 11. DoCalcAndPlaceValue uses its First value as the lagged price.
                        Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((period - 1) / 2.0 + 1.0)));
                        SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((period - 1) / 2.0 + 1.0)));
                    }
                    LastEMA = new double[4];
                    SavedLastEMA = new double[4];
                    break;
                case MAType.WMA:
                    Buffer = new FIFOQueue[4];
                    SavedBuffer = new FIFOQueue[4];
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i] = new FIFOQueue(period);
                        SavedBuffer[i] = new FIFOQueue(period);
                    }
                    break;
                // EMA and SmMA keep a single running value per price, so they need no window at
                // all.
                case MAType.EMA:
                    LastEMA = new double[4];
                    SavedLastEMA = new double[4];
                    break;
                case MAType.SmMA:
                    LastEMA = new double[4];
                    SavedLastEMA = new double[4];
                    break;
                case MAType.DEMA:
                    LastEMA = new double[4];
                    SavedLastEMA = new double[4];
                    LastEMA2 = new double[4];
                    SavedLastEMA2 = new double[4];
                    break;
                case MAType.TEMA:
                    LastEMA = new double[4];
                    SavedLastEMA = new double[4];
                    LastEMA2 = new double[4];
                    SavedLastEMA2 = new double[4];
                    LastEMA3 = new double[4];
                    SavedLastEMA3 = new double[4];
                    //TEMA = 3 * EMA1 - 3 * EMA2 + EMA3
                    break;
                case MAType.HMA:
                    Buffer = new FIFOQueue[4];
                    SavedBuffer = new FIFOQueue[4];
                    Buffer2 = new FIFOQueue[4];
                    SavedBuffer2 = new FIFOQueue[4];
                    Buffer3 = new FIFOQueue[4];
                    SavedBuffer3 = new FIFOQueue[4];
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i] = new FIFOQueue(period);
                        SavedBuffer[i] = new FIFOQueue(period);
                        // Full-period, half-period and square-root-period windows. Period 20 gives
                        // 20, 10 and 4 values, since the square root of 20 is about 4.47 and
                        // rounds to 4.
                        Buffer2[i] = new FIFOQueue(period / 2);
                        SavedBuffer2[i] = new FIFOQueue(period / 2);
                        Buffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(period))));
                        SavedBuffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(period))));

                    }
                    break;
                case MAType.LSMA:
                    Buffer = new FIFOQueue[4];
                    SavedBuffer = new FIFOQueue[4];
                    Buffer2 = new FIFOQueue[4];
                    SavedBuffer2 = new FIFOQueue[4];
                    Buffer3 = new FIFOQueue[4];
                    SavedBuffer3 = new FIFOQueue[4];
                    Buffer4 = new FIFOQueue[4];
                    SavedBuffer4 = new FIFOQueue[4];
                    for (int i = 0; i <= 3; ++i)
                    {
                        // Four equal windows hold x, y, x*x and x*y, so their sums give the
                        // least-squares line over the last period bars.
                        Buffer[i] = new FIFOQueue(period);
                        SavedBuffer[i] = new FIFOQueue(period);
                        Buffer2[i] = new FIFOQueue(period);
                        SavedBuffer2[i] = new FIFOQueue(period);
                        Buffer3[i] = new FIFOQueue(period);
                        SavedBuffer3[i] = new FIFOQueue(period);
                        Buffer4[i] = new FIFOQueue(period);
                        SavedBuffer4[i] = new FIFOQueue(period);
                    }
                    break;
            }
        }

        /// <summary>
        /// Rolls the running state back to the last SaveState snapshot by copying into the existing
        /// live buffers. It assumes ClearState already allocated both sides for the current
        /// WhichMA. HACandles is not rolled back; a recalculated bar overwrites its own candle in
        /// place instead.
        /// </summary>
        protected override void RestoreState()
        {            
            CurrentState = SavedState;

            switch (WhichMA)
            {
                case MAType.SMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        SavedBuffer[i].CopyTo(Buffer[i]);
                    }
                    break;
                case MAType.ZLMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        SavedBuffer[i].CopyTo(Buffer[i]);
                    }
                    Array.Copy(SavedLastEMA, LastEMA, 4);
                    break;
                case MAType.WMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        SavedBuffer[i].CopyTo(Buffer[i]);
                    }
                    break;
                case MAType.EMA:
                    Array.Copy(SavedLastEMA, LastEMA, 4);
                    break;
                case MAType.SmMA:
                    Array.Copy(SavedLastEMA, LastEMA, 4);
                    break;
                case MAType.DEMA:
                    Array.Copy(SavedLastEMA, LastEMA, 4);
                    Array.Copy(SavedLastEMA2, LastEMA2, 4);
                    break;
                case MAType.TEMA:
                    Array.Copy(SavedLastEMA, LastEMA, 4);
                    Array.Copy(SavedLastEMA2, LastEMA2, 4);
                    Array.Copy(SavedLastEMA3, LastEMA3, 4);
                    break;
                case MAType.HMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        SavedBuffer[i].CopyTo(Buffer[i]);
                        SavedBuffer2[i].CopyTo(Buffer2[i]);
                        SavedBuffer3[i].CopyTo(Buffer3[i]);
                    }
                    break;
                case MAType.LSMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        SavedBuffer[i].CopyTo(Buffer[i]);
                        SavedBuffer2[i].CopyTo(Buffer2[i]);
                        SavedBuffer3[i].CopyTo(Buffer3[i]);
                        SavedBuffer4[i].CopyTo(Buffer4[i]);
                    }
                    break;
            }
        }

        /// <summary>
        /// The mirror of RestoreState, copying live values into the snapshot. State is a struct, so
        /// the assignment copies it, and each Array.Copy moves exactly the four price slots.
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;

            switch (WhichMA)
            {
                case MAType.SMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i].CopyTo(SavedBuffer[i]);
                    }
                    break;
                case MAType.ZLMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i].CopyTo(SavedBuffer[i]);
                    }
                    Array.Copy(LastEMA, SavedLastEMA, 4);
                    break;
                case MAType.WMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i].CopyTo(SavedBuffer[i]);
                    }
                    break;
                case MAType.EMA:
                    Array.Copy(LastEMA, SavedLastEMA, 4);
                    break;
                case MAType.SmMA:
                    Array.Copy(LastEMA, SavedLastEMA, 4);
                    break;
                case MAType.DEMA:
                    Array.Copy(LastEMA, SavedLastEMA, 4);
                    Array.Copy(LastEMA2, SavedLastEMA2, 4);
                    break;
                case MAType.TEMA:
                    Array.Copy(LastEMA, SavedLastEMA, 4);
                    Array.Copy(LastEMA2, SavedLastEMA2, 4);
                    Array.Copy(LastEMA3, SavedLastEMA3, 4);
                    break;
                case MAType.HMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i].CopyTo(SavedBuffer[i]);
                        Buffer2[i].CopyTo(SavedBuffer2[i]);
                        Buffer3[i].CopyTo(SavedBuffer3[i]);
                    }
                    break;
                case MAType.LSMA:
                    for (int i = 0; i <= 3; ++i)
                    {
                        Buffer[i].CopyTo(SavedBuffer[i]);
                        Buffer2[i].CopyTo(SavedBuffer2[i]);
                        Buffer3[i].CopyTo(SavedBuffer3[i]);
                        Buffer4[i].CopyTo(SavedBuffer4[i]);
                    }
                    break;
            }
        }

        public override int BarsNeededForAccurateValue()
        {
            // Passes the raw period parameter straight to the base AdjustForEMA rather than using
            // the cached field.
            return AdjustForEMA(ParamValues[ID_MAPeriod].IntValue);
        }

        /// <summary>
        /// Processes one bar: smooths each of the four prices with the chosen MA into m, then
        /// builds the Heiken-Ashi candle for seriesIndex from m and the previous candle. A full
        /// recalculation that starts from an empty candle list resets all running state and seeds
        /// the recursive averages with the bar's own prices.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            // Records the first x only once; every later LSMA x counts intervals from here.
            if (initx == 0)
                initx = xCoord;
            // Only the very first bar of a full recalculation resets; every later bar builds on
            // the running state left by the previous one.
            if (FullRecalc && HACandles.Count == 0)
            {
                ClearState();
            }

            // m holds smoothed open, high, low and close in that index order, matching the buffer
            // slots.
            double[] m = new double[4];
            for (int i = 0; i < 4; ++i)
            {
                double val = 0;
                switch (i)
                {
                    case 0:
                        val = candle.Open;
                        break;
                    case 1:
                        val = candle.High;
                        break;
                    case 2:
                        val = candle.Low;
                        break;
                    case 3:
                        val = candle.Close;
                        break;
                }

                switch (WhichMA)
                {
                    case MAType.SMA:
                        Buffer[i].Add(val);
                        m[i] = Buffer[i].Average;
                        break;
                    case MAType.WMA:
                        Buffer[i].Add(val);
                        m[i] = Buffer[i].WeightedAverage;
                        break;
                    case MAType.EMA:
                        //as in http://forextutorial.net/indicators/indicators/moving-averages/exponential-moving-averages/
                        //---------------------------------------------------------------------------
                        double EMA_K1 = 2.0 / (period + 1.0);
                        // K = 2 / (period + 1). With period 20, K is about 0.0952, so a last value
                        // of 10 and a price of 12 give 10 + 0.0952 * 2, about 10.19.
                        if (FullRecalc && HACandles.Count == 0)
                            LastEMA[i] = val;
                        else
                            LastEMA[i] = LastEMA[i] + EMA_K1 * (val - LastEMA[i]);
                        m[i] = LastEMA[i];
                        break;
                    case MAType.ZLMA:
                        Buffer[i].Add(val);
                        //as in http://forextutorial.net/indicators/indicators/moving-averages/exponential-moving-averages/
                        //---------------------------------------------------------------------------
                        double EMA_K2 = 2.0 / (period + 1.0);
                        // Same EMA step, but fed 2 * val minus the window's First value, which
                        // pulls the average toward the current price. The seeding bar ignores the
                        // window.
                        if (FullRecalc && HACandles.Count == 0)
                            LastEMA[i] = val;
                        else
                            LastEMA[i] = LastEMA[i] + EMA_K2 * (2*val - Buffer[i].First - LastEMA[i]);
                        m[i] = LastEMA[i];
                        break;
                    case MAType.SmMA:
                        // Each new price gets weight 1 / period. With period 20, last 10 and price
                        // 12 this gives (10 * 19 + 12) / 20 = 10.1.
                        if (FullRecalc && HACandles.Count == 0)
                            LastEMA[i] = val;
                        else
                            LastEMA[i] = (LastEMA[i] * (period - 1) + val) / period;

                        m[i] = LastEMA[i];
                        break;
                    case MAType.DEMA:
                        //based on this info:
                        //http://www.forextraders.com/forex-education/forex-technical-analysis/trading-with-moving-averages-the-dema/
                        double EMA_K3 = 2.0 / (period + 1.0);
                        // LastEMA2 is an EMA of LastEMA and is updated after it within the same
                        // bar, so the two update lines must keep this order.
                        if (FullRecalc && HACandles.Count == 0)
                        {
                            LastEMA[i] = val;
                            LastEMA2[i] = val;
                        }
                        else
                        {
                            LastEMA[i] += EMA_K3 * (val - LastEMA[i]);
                            LastEMA2[i] += EMA_K3 * (LastEMA[i] - LastEMA2[i]);
                        }
                        m[i] = 2 * LastEMA[i] - LastEMA2[i];
                        break;
                    case MAType.TEMA:
                        double EMA_K4 = 2.0 / (period + 1.0);
                        // Three chained EMAs, each updated from the freshly updated level below
                        // it, so the update order matters here too.
                        if (FullRecalc && HACandles.Count == 0)
                        {
                            LastEMA[i] = val;
                            LastEMA2[i] = val;
                            LastEMA3[i] = val;
                        }
                        else
                        {
                            LastEMA[i] += EMA_K4 * (val - LastEMA[i]);
                            LastEMA2[i] += EMA_K4 * (LastEMA[i] - LastEMA2[i]);
                            LastEMA3[i] += EMA_K4 * (LastEMA2[i] - LastEMA3[i]);
                        }
                        m[i] = 3 * LastEMA[i] - 3 * LastEMA2[i] + LastEMA3[i];
                        break;
                    case MAType.HMA:
                        //mmm... the HMA is kind of strange.
                        Buffer[i].Add(val);
                        // The half-period and full-period WMAs are combined as 2 * WMA(half) -
                        // WMA(full). That series is weighted-averaged again over the square-root
                        // window in Buffer3.
                        Buffer2[i].Add(val);
                        double t = 2 * Buffer2[i].WeightedAverage - Buffer[i].WeightedAverage;
                        Buffer3[i].Add(t);
                        m[i] = Buffer3[i].WeightedAverage;
                        break;
                    case MAType.LSMA:
                        // x counts intervals since initx; for example, xCoord - initx = 3 *
                        // interval gives x = 3.
                        double x = (xCoord - initx) / interval;
                        FIFOQueue fX = Buffer[i];
                        FIFOQueue fY = Buffer2[i];
                        FIFOQueue fXX = Buffer3[i];
                        FIFOQueue fXY = Buffer4[i];
                        //get averages first
                        fX.Add(x);
                        fY.Add(val);
                        fXX.Add(x * x);
                        fXY.Add(x * val);
                        // bottom is n * sum(x^2) - (sum x)^2, which is zero when the window holds
                        // one point or all x are equal. The slope then stays 0 and the result is
                        // the window's mean of y, so a single bar returns its raw price.
                        double bottom = (fX.Count * fXX.Sum - fX.Sum * fX.Sum);
                        double slope = 0;
                        if (bottom != 0)
                        {
                            slope = (fX.Count * fXY.Sum - fX.Sum * fY.Sum) / bottom;
                        }
                        // The intercept comes from the sums. The value returned is the fitted line
                        // at the current x, i.e. the regression's end point.
                        double Int = (fY.Sum - slope * fX.Sum) / fX.Count;
                        double val2 = (x * slope + Int);
                        m[i] = val2;
                        break;
                }
            }

            // An index already in the list means this bar is being recalculated, so its candle is
            // overwritten in place; otherwise a new candle is appended. Appending reads
            // HACandles[seriesIndex - 1], so it expects seriesIndex to equal HACandles.Count.
            if (seriesIndex < HACandles.Count)
            {
                double _open;
                // This branch requires seriesIndex > 0 like the append branch below, so
                // recalculating bar 1 takes its open from bar 0. Keep the
                // two branches in step if this rule changes.
                if (seriesIndex > 0)
                    _open = (HACandles[seriesIndex - 1].Open + HACandles[seriesIndex - 1].Close) / 2;
                else
                    _open = m[0];

                // Close averages the four smoothed prices, and high and low are widened to include
                // open and close. For example, a previous candle with open 10 and close 11 gives
                // open 10.5; m = {10, 12, 9, 11} then gives close 10.5, high 12 and low 9.
                double _close = (m[0] + m[1] + m[2] + m[3]) / 4;
                double _high = Math.Max(m[1], Math.Max(_open, _close));
                double _low = Math.Min(m[2], Math.Min(_open, _close));
                HACandle temp = HACandles[seriesIndex];
                temp.Open = _open;
                temp.High = _high;
                temp.Low = _low;
                temp.Close = _close;
                temp.arrow = 0;
                // An arrow marks a colour flip: a bullish candle (open < close) after a bearish
                // one gets 1, and the reverse gets -1. Equal open and close on either candle gives
                // 0, and the first candle never gets an arrow.
                if (seriesIndex > 0)
                    if (temp.Open < temp.Close && HACandles[seriesIndex - 1].Open > HACandles[seriesIndex - 1].Close)
                        temp.arrow = 1;
                    else if (temp.Open > temp.Close && HACandles[seriesIndex - 1].Open < HACandles[seriesIndex - 1].Close)
                        temp.arrow = -1;
                // The stored x is refreshed as well, so the candle follows the bar's current
                // coordinate.
                temp.xVal = xCoord;
                HACandles[seriesIndex] = temp;
            }
            else
            {
                double _open;
                if (seriesIndex > 0)
                    _open = (HACandles[seriesIndex - 1].Open + HACandles[seriesIndex - 1].Close) / 2;
                else
                    _open = m[0];

                double _close = (m[0] + m[1] + m[2] + m[3]) / 4;
                double _high = Math.Max(m[1], Math.Max(_open, _close));
                double _low = Math.Min(m[2], Math.Min(_open, _close));
                HACandle temp = new HACandle();
                temp.Open = _open;
                temp.High = _high;
                temp.Low = _low;
                temp.Close = _close;
                temp.arrow = 0;
                if (seriesIndex > 0)
                    if (temp.Open < temp.Close && HACandles[seriesIndex - 1].Open > HACandles[seriesIndex - 1].Close)
                        temp.arrow = 1;
                    else if (temp.Open > temp.Close && HACandles[seriesIndex - 1].Open < HACandles[seriesIndex - 1].Close)
                        temp.arrow = -1;
                temp.xVal = xCoord;
                // Appended candles stay in ascending xVal only as long as bars arrive in
                // increasing x order.
                HACandles.Add(temp);
            }
        }

        /// <summary>
        /// Returns open, high, low, close and arrow of the candle at XCoord, or null when there are
        /// no candles. AddIndex and ForPaintbar are not read here.
        /// </summary>
        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            if (HACandles == null || HACandles.Count == 0) return null;

            Indicator.TraceValue[] ret = new TraceValue[5];
            int index = HACandles.BinarySearch(new HACandle(XCoord, 0, 0, 0, 0), new HACandleComparer());
            // A miss gives the complement of the insertion point, which is clamped to the last
            // candle. Then that candle, or a neighbour within 0.001 of XCoord, is taken. If none
            // is that close, the insertion-point candle is still returned, so an XCoord between
            // two bars yields the later bar.
            if (index < 0)
            {
                index = Math.Min(~index, HACandles.Count - 1);
                if (Math.Abs(HACandles[index].xVal - XCoord) < 0.001)
                { }
                else if (index < HACandles.Count - 1 && Math.Abs(HACandles[index + 1].xVal - XCoord) < 0.001)
                    index++;
                else if (index > 0 && Math.Abs(HACandles[index - 1].xVal - XCoord) < 0.001)
                    index--;
            }
            ret[0].value = HACandles[index].Open;
            ret[1].value = HACandles[index].High;
            ret[2].value = HACandles[index].Low;
            ret[3].value = HACandles[index].Close;
            ret[4].value = HACandles[index].arrow;
            return ret;
        }

        /// <summary>
        /// Returns the index of the first candle with xVal &gt;= xMin, or the last index when xMin
        /// lies past every candle. An empty list gives -1, which the callers' loops reject with
        /// their index &gt;= 0 check.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            int i = HACandles.BinarySearch(new HACandle(xMin, 0, 0, 0, 0), new HACandleComparer());
            if (i < 0)
                i = ~i;
            if (!(i < HACandles.Count))
                i = HACandles.Count - 1;
            return i;
        }

        /// <summary>
        /// Paints each candle from the first visible one up to XAxis.Maximum as a body plus wicks,
        /// with optional flip arrows, and records painted areas in DetectRects. It always returns
        /// false, and exceptions are logged and swallowed.
        /// </summary>
        public override bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Steema.TeeChart.Styles.Series> series, Rectangle CRect, bool align)
        {
            int first = 0;
            int index = 0;

            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;

            try
            {
                if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                    return false;

                if (HACandles == null) return false;

                double x1 = XAxis.Minimum;
                double x2 = XAxis.Maximum;
                // The cached first index is reused only while the visible range and candle count
                // are unchanged. Any scroll, zoom or new candle forces a fresh binary search.
                if (x1 == prevxMin && x2 == prevxMax &&
                    prevNumCandles == HACandles.Count)
                    first = prevFirst;
                else
                    first = FindNewFirstPoint(x1);
                prevxMax = x2;
                prevxMin = x1;
                prevFirst = first;
                prevNumCandles = HACandles.Count;

                // The body half-width is CandleWidth / 4 clamped to 1..4 pixels (CandleWidth 12
                // gives 3), and the arrow size is CandleWidth clamped to 3..12. wickPenWidth2 is
                // taken before the highlight bump below, so selection thickness widens only the
                // body.
                int wickPenWidth = Math.Max(Math.Min(CandleWidth / 4, 4), 1);
                int arrowSize = Math.Max(Math.Min(CandleWidth, 12), 3);
                int wickPenWidth2 = wickPenWidth > 5 ? 1 : 0;
                if (Highlighted && Chart_IndSelectThickness)
                    wickPenWidth++;

                Color negCol = Color.Empty;
                Color posCol = Color.Empty;

                //adjust colors if we're highlighting this indicator by coloring shapes
                if (UseColorHighlightBarsAndShapes)
                    negCol = SettingsSelectedColor;
                else
                {
                    negCol = ParamValues[ID_Negative].ColorValue.GetColor(Parent.ColorSetID);
                    // The shading value is a percentage mapped to alpha with integer arithmetic:
                    // 40 gives 40 * 255 / 100 = 102.
                    negCol = Color.FromArgb(ParamValues[ID_Negative].Values[1].Int * 255 / 100, negCol.R, negCol.G, negCol.B);
                }

                if (UseColorHighlightBarsAndShapes)
                    posCol = SettingsSelectedColor;
                else
                {
                    posCol = ParamValues[ID_Positive].ColorValue.GetColor(Parent.ColorSetID);
                    posCol = Color.FromArgb(ParamValues[ID_Positive].Values[1].Int * 255 / 100, posCol.R, posCol.G, posCol.B);
                }

                Color upColor = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_UpArrow].ColorValue.GetColor(Parent.ColorSetID);
                Color downColor = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_DnArrow].ColorValue.GetColor(Parent.ColorSetID);

                index = Math.Max(first, 0);
                // lastXPos starts off-screen so the first candle always draws. When several
                // candles land on one pixel column, only the first gets a body and wicks, but
                // arrows are still drawn for each.
                int lastXPos = -10;
                while (index >= 0 && index < HACandles.Count && HACandles[index].xVal <= x2)
                {
                    int xPos = XAxis.CalcXPosValue(HACandles[index].xVal);
                    // With ShouldInvert, prices are negated before mapping so the chart reads
                    // upside down. YTop and YBot come from High and Low.
                    int YTop = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[index].High : HACandles[index].High);
                    int YBot = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[index].Low : HACandles[index].Low);
                    if (xPos != lastXPos)
                    {
                        int YOpen = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[index].Open : HACandles[index].Open);
                        int YClose = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[index].Close : HACandles[index].Close);
                        DrawRectangle(g, HACandles[index].Open < HACandles[index].Close ? posCol : negCol, xPos - wickPenWidth, Math.Min(YOpen, YClose),
                            xPos + wickPenWidth + 1, Math.Max(YOpen, YClose));
                        // b1 is the body's lower pixel edge (the larger Y), so the lower wick runs
                        // from there to YBot; t1 below is the upper edge for the upper wick.
                        int b1 = Math.Max(YOpen, YClose);
                        if (b1 != YBot)
                        {
                            DrawRectangle(g, HACandles[index].Open < HACandles[index].Close ? posCol : negCol, xPos - wickPenWidth2, YBot,
                            xPos + wickPenWidth2 + 1, b1);
                            DrawRectangle(g, HACandles[index].Open < HACandles[index].Close ? posCol : negCol, xPos - wickPenWidth2, YBot,
                            xPos + wickPenWidth2 + 1, b1); //pass twice for high quality
                        }
                        int t1 = Math.Min(YOpen, YClose);
                        if (t1 != YTop)
                        {
                            DrawRectangle(g, HACandles[index].Open < HACandles[index].Close ? posCol : negCol, xPos - wickPenWidth2, YTop,
                            xPos + wickPenWidth2 + 1, t1);
                            DrawRectangle(g, HACandles[index].Open < HACandles[index].Close ? posCol : negCol, xPos - wickPenWidth2, YTop,
                            xPos + wickPenWidth2 + 1, t1); //pass twice for high quality
                        }

                        // One rectangle covers the whole high-to-low span around the body.
                        DetectRects.Add(new Rectangle(xPos - wickPenWidth, YTop, wickPenWidth * 2, YBot - YTop));
                    }
                    lastXPos = xPos;

                    if (ShowArrows)
                    {
                        if (HACandles[index].arrow == 1)
                        {
                            // Up arrows sit 4 pixels below the low and down arrows 4 pixels above
                            // the high, and each gets its own rectangle in DetectRects.
                            DrawArrowUp(g, upColor, xPos, YBot + 4, arrowSize, arrowSize);
                            DetectRects.Add(new Rectangle(xPos - arrowSize / 2, YBot + 4, arrowSize, arrowSize));
                        }
                        else if (HACandles[index].arrow == -1)
                        {
                            DrawArrowDown(g, downColor, xPos, YTop - 4, arrowSize, arrowSize);
                            DetectRects.Add(new Rectangle(xPos - arrowSize / 2, YTop - 4 - arrowSize, arrowSize, arrowSize));
                        }
                    }

                    index++;
                }
                // Leaves the shared pen at width 1 after a normal pass.
                g.Pen.Width = 1;
            }
            catch (Exception ex)
            {
                // Logs the failing index and candle count; nothing is rethrown, so the method
                // still returns false.
                MTErrorObj newError = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                    null, null, ex, String.Format("PSAR Draw: {0} | index={1}, dots.Count={2}",
                    ex.Message, index, HACandles.Count));
                MTError.AddError(newError);
            }
            return false;
        }

        /// <summary>
        /// Widens the caller's min and max to cover every candle with xVal in [xmin, xmax]; it
        /// never narrows the range passed in. With ShouldInvert, min comes from -High and max from
        /// -Low, matching the negated drawing.
        /// </summary>
        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            int first = 0;
            try
            {
                // An empty list yields -1 here, and the loop is then skipped.
                first = FindNewFirstPoint(xmin);

                while (first >= 0 && first < HACandles.Count && HACandles[first].xVal <= xmax)
                {
                    double val = ShouldInvert ? -HACandles[first].High : HACandles[first].Low;
                    min = Math.Min(min, val);
                    val = ShouldInvert ? -HACandles[first].Low : HACandles[first].High;
                    max = Math.Max(max, val);
                    first++;
                }
            }
            catch (Exception ex)
            {
                // Only failures with an in-range index are logged and rethrown, and
                // ExceptionDispatchInfo keeps the original stack trace. Other failures are
                // dropped, leaving min and max as far as they had been widened.
                if (first < HACandles.Count)
                {
                    MTErrorObj newError = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                        MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                        null, null, ex, String.Format("SmHA: {0} | index={1}, dots.Count={2}",
                        ex.Message, first, HACandles.Count));
                    MTError.AddError(newError);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
        }

        public override void Recalculate(List<ChartCandle> candles, Int64 interval, List<Series> series, bool FullRecalc)
        {
            // Hands the whole run to BaseRecalculate; the per-bar work of this class lives in the
            // overrides above.
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
