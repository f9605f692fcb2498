/*
 * Draws a moving-average envelope on the main chart: for each candle it smooths a selected candle
 * value with one of ten moving-average kinds, then plots an upper and a lower line set a width
 * percentage above and below that average, plus an optional center line. The constructor defines
 * the parameters. SetValues copies them into fields and binds the two TeeChart series, and
 * ClearState sizes the queues for the chosen average. DoCalcAndPlaceValue then updates the running
 * state once per candle and writes one band point and one line point. SaveState and RestoreState
 * copy the running averages and queues to and from a snapshot. Recalculate resets the LSMA origin
 * on full recalculation and publishes the latest Top, Bottom and Center values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable()]
    public class Ind_MAEnvelope : Indicator
    {
        #region Parameter IDs
        /// <summary>
        /// Keys into ParamDefinitions and ParamValues; each one is registered through an
        /// IndParamDef factory in the constructor.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Width = 2;
        public const int ID_WhichMA = 3;
        public const int ID_Shift = 4;
        public const int ID_BasedOn = 5;
        public const int ID_ShadeBand = 6;
        public const int ID_ShowCenterLine = 7;

        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickCent = 100203;
        #endregion

        #region Common Stuff
        /// <summary>
        /// A new header is built on every access; the ValueNames order Top, Bottom, Center matches
        /// the ValueToShow indices 0, 1 and 2 filled in Recalculate.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader FirstHeader = new IndFileHeader();

                FirstHeader.ID = "MAEnvelope";
                FirstHeader.Name = "MA Envelope";
                FirstHeader.ShortName = "MA Envelope";
                FirstHeader.CompiledType = typeof(Ind_MAEnvelope);
                FirstHeader.Version = new Version(1, 0, 0, 0);
                FirstHeader.Description = "MA Envelope - Moving Average Envelope - a simple band set a % above and below a moving average.";
                FirstHeader.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:moving_average_envelopes";
                FirstHeader.ValueNames = new List<string>() { "Top", "Bottom", "Center" };

                return FirstHeader;
            }
        }

        /// <summary>
        /// Only the band shading parameter counts here, so the three line color parameters return
        /// false.
        /// </summary>
        public static bool IsColorIDREF(int ID) { return ID == ID_ShadeBand; }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
        #endregion

        #region Locals
        /// <summary>
        /// Holds log10(2), so dividing a log10 ratio by it gives the base-2 log that FrAMA uses as
        /// its fractal dimension.
        /// </summary>
        double Log2 = Math.Log10(2.0);
        /// <summary>
        /// X coordinate of the first candle since the last full recalculation, with 0 meaning not
        /// yet set; LSMA subtracts it to turn xCoord into a bar index starting at 0.
        /// </summary>
        double initx = 0.0;
        /// <summary>
        /// Running smoothing levels. FrAMA, ZLMA, SmMA and EMA use LastEMA, while DEMA and TEMA
        /// also use the second and third levels; being a struct, SavedState = CurrState copies the
        /// values.
        /// </summary>
        struct State
        {
            public double LastEMA;
            public double LastEMA2;
            public double LastEMA3;
        }
        int period;
        double shift;
        double width;
        /// <summary>
        /// Only ZLMA reads this multiplier; for period 20 it is 2/21, about 0.0952.
        /// </summary>
        double EmaMult;

        int basedOn;
        bool showCenterLine;
        bool showAsBand;

        Steema.TeeChart.Styles.HighLow TheSeries;
        Steema.TeeChart.Styles.FastLine CenterSeries;

        /// <summary>
        /// Working queues paired with snapshot queues, allocated in ClearState according to
        /// WhichMA; SaveState and RestoreState copy only the pairs that are non-null.
        /// </summary>
        FIFOQueue SavedBuffer;
        FIFOQueue Buffer;
        FIFOQueue SavedBuffer2;
        FIFOQueue Buffer2;
        FIFOQueue SavedBuffer3;
        FIFOQueue Buffer3;
        FIFOQueue SavedBuffer4;
        FIFOQueue Buffer4;

        MAType WhichMA;
        State SavedState;
        State CurrState;

        #endregion


        // CTOR
        public Ind_MAEnvelope()
        {
            // Parameters
            IndParamCollection pd = new IndParamCollection();
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            // Shift is measured in bar intervals, since it is multiplied by interval when the
            // point's x is placed.
            pd.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0.0, 1, "12345678"));
            IndComboItem[] mas = new IndComboItem[] {
                new IndComboItem((int)MAType.EMA, EnumUtil.GetEnumString(MAType.EMA)),
                new IndComboItem((int)MAType.SMA, EnumUtil.GetEnumString(MAType.SMA)),
                new IndComboItem((int)MAType.DEMA, EnumUtil.GetEnumString(MAType.DEMA)),
                new IndComboItem((int)MAType.TEMA, EnumUtil.GetEnumString(MAType.TEMA)),
                new IndComboItem((int)MAType.HMA, EnumUtil.GetEnumString(MAType.HMA)),
                new IndComboItem((int)MAType.WMA, EnumUtil.GetEnumString(MAType.WMA)),
                new IndComboItem((int)MAType.SmMA, EnumUtil.GetEnumString(MAType.SmMA)),
                new IndComboItem((int)MAType.LSMA, EnumUtil.GetEnumString(MAType.LSMA)),
                new IndComboItem((int)MAType.FrAMA, EnumUtil.GetEnumString(MAType.FrAMA)),
                new IndComboItem((int)MAType.ZLMA, EnumUtil.GetEnumString(MAType.ZLMA))
            };
            pd.Add(IndParamDef.NewComboBoxParam(ID_WhichMA, "MA Type", (int)MAType.EMA, mas));
            pd.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width (%)", 0.001, 100, 0.1, 0.01, "12345678"));
            // Values[0] of this parameter is the fill color, Values[1] the percentage used for the
            // legend fade and Values[2] the flag that turns on band shading.
            pd.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", (MTColor)Color.Empty, 30.0, true, false));
            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            // The checkbox value is read as an integer, where any nonzero value means the center
            // line is shown.
            pd.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));

            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            ParamDefinitions = pd;

            // This order must match SetValues and Recalculate, which cast the first series to
            // HighLow and the second to FastLine.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        }

        /// <summary>
        /// The display name is the MA type's string followed by ParamsString in parentheses, so the
        /// label follows the chosen average.
        /// </summary>
        public override string LongNameWithParams { get { return $"{EnumUtil.GetEnumString((MAType)ParamValues[ID_WhichMA].IntValue)} Envelope({ParamsString()})"; } }
        public override string ShortNameWithParams { get { return $"^^{EnumUtil.GetEnumString((MAType)ParamValues[ID_WhichMA].IntValue)}Env({ParamsString()})"; } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            if (culture == null) culture = System.Globalization.CultureInfo.CurrentCulture;
            double s = ParamValues[ID_Shift].FloatValue;
            long p = ParamValues[ID_Period].LongValue;
            double w = ParamValues[ID_Width].FloatValue;
            // Example: period 20, width 0.1 and shift 0 give "20,0.1", and shift 2 gives
            // "20,0.1,+2"; the width format drops trailing zeros after up to four decimals.
            if (s == 0.0)
                return $"{p},{w.ToString("##0.####", culture)}";
            else
                return $"{p},{w.ToString("##0.####", culture)},{(s > 0 ? "+" : "-")}{s.ToString("##0.###", culture)}";
        }

        protected override void SetValues()
        {
            TheSeries = ((Steema.TeeChart.Styles.HighLow)PassedSeries[0]);
            CenterSeries = ((Steema.TeeChart.Styles.FastLine)PassedSeries[1]);

            WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;
            period = ParamValues[ID_Period].IntValue;
            shift = ParamValues[ID_Shift].FloatValue;
            width = ParamValues[ID_Width].FloatValue;
            // This is computed from the period as entered, before ClearState rounds it up to an
            // even number for FrAMA.
            EmaMult = 2.0 / (period + 1.0);

            basedOn = ParamValues[ID_BasedOn].IntValue;
            showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
            showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;

            // Ascending x order keeps the band points sorted by candle time as they are placed.
            TheSeries.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;
            SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand);
            SetColorThicknessStyle(CenterSeries, ID_ColorThickCent);
            // The center series is still filled in DoCalcAndPlaceValue even when it is hidden;
            // only its display is turned off.
            CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
        }

        public override void ClearState()
        {
            // Zeroing the levels matters little, because every recursive type seeds LastEMA from
            // the first candle of a full recalculation.
            CurrState.LastEMA = 0.0;
            CurrState.LastEMA2 = 0.0;

            switch (WhichMA)
            {
                case MAType.SMA:
                    Buffer = new FIFOQueue(period);
                    SavedBuffer = new FIFOQueue(period);
                    break;

                case MAType.ZLMA:
                    // ZLMA keeps (period-1)/2+1 values, so period 20 gives 10, and Buffer.First
                    // supplies the lagged price that the zero-lag update subtracts.
                    Buffer = new FIFOQueue((period - 1) / 2 + 1);
                    SavedBuffer = new FIFOQueue((period - 1) / 2 + 1);
                    break;

                case MAType.WMA:
                    Buffer = new FIFOQueue(period);
                    SavedBuffer = new FIFOQueue(period);
                    break;

                case MAType.EMA:
                    break;

                case MAType.SmMA:
                    break;

                case MAType.DEMA:
                    break;

                case MAType.TEMA:
                    break;

                case MAType.HMA:
                    Buffer = new FIFOQueue(period);
                    SavedBuffer = new FIFOQueue(period);
                    // Hull queues for period 20 hold 20, 10 and round(sqrt 20) = 4 values. Periods
                    // 1 and 2 are guarded so no capacity drops to 0.
                    Buffer2 = new FIFOQueue(period == 1 ? 1 : (period / 2));
                    SavedBuffer2 = new FIFOQueue(period == 1 ? 1 : (period / 2));
                    Buffer3 = new FIFOQueue(period <= 2 ? 1 : Convert.ToInt32(Math.Round(Math.Sqrt(period))));
                    SavedBuffer3 = new FIFOQueue(period <= 2 ? 1 : Convert.ToInt32(Math.Round(Math.Sqrt(period))));
                    break;

                case MAType.LSMA:
                    Buffer = new FIFOQueue(period);
                    SavedBuffer = new FIFOQueue(period);
                    Buffer2 = new FIFOQueue(period);
                    SavedBuffer2 = new FIFOQueue(period);
                    Buffer3 = new FIFOQueue(period);
                    SavedBuffer3 = new FIFOQueue(period);
                    Buffer4 = new FIFOQueue(period);
                    SavedBuffer4 = new FIFOQueue(period);
                    break;

                case MAType.FrAMA:
                    // every 2 bars adds 2 copies of the pair, because we need a buffer
                    // always full to prevent JUMPS on the current candle
                    if (period % 2 != 0)
                        period++;
                    // Buffer holds the older half of the high/low pairs and Buffer2 the newer
                    // half; DoCalcAndPlaceValue moves pairs from the second into the first.
                    Buffer = new FIFOQueue(period);
                    SavedBuffer = new FIFOQueue(period);
                    Buffer2 = new FIFOQueue(period);
                    SavedBuffer2 = new FIFOQueue(period);
                    break;
            }
        }

        protected override void RestoreState()
        {
            // Each snapshot queue is allocated together with its working queue at the same
            // capacity, so the copies line up.
            CurrState = SavedState;
            if (SavedBuffer != null)
                SavedBuffer.CopyTo(Buffer);
            if (SavedBuffer2 != null)
                SavedBuffer2.CopyTo(Buffer2);
            if (SavedBuffer3 != null)
                SavedBuffer3.CopyTo(Buffer3);
            if (SavedBuffer4 != null)
                SavedBuffer4.CopyTo(Buffer4);
        }
        protected override void SaveState()
        {
            SavedState = CurrState;
            if (Buffer != null)
                Buffer.CopyTo(SavedBuffer);
            if (Buffer2 != null)
                Buffer2.CopyTo(SavedBuffer2);
            if(Buffer3 != null)
                Buffer3.CopyTo(SavedBuffer3);
            if (Buffer4 != null)
                Buffer4.CopyTo(SavedBuffer4);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The raw period parameter is passed, not the even value FrAMA uses.
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // temp is the candle value selected by the Based On parameter; every average except
            // FrAMA's high/low queues works from it.
            double temp = GetCandleValue(candle, basedOn);
            // NOTE: first time here, whether or not we have a full recalculate, we have recalculated from the first candle
            if (initx == 0) 
                initx = xCoord;
            double hl = 0;

            switch (WhichMA)
            {
                case MAType.SMA:
                    Buffer.Add(temp);
                    hl = Buffer.Average;
                    break;

                case MAType.ZLMA:
                    Buffer.Add(temp);
                    // The first point of a full recalculation seeds the average with the candle
                    // value rather than letting it decay up from zero.
                    if (FullRecalc && TheSeries.XValues.Count == 0)
                        CurrState.LastEMA = temp;
                    else
                        CurrState.LastEMA += EmaMult * (temp * 2 - Buffer.First - CurrState.LastEMA);
                    hl = CurrState.LastEMA;
                    break;

                case MAType.WMA:
                    Buffer.Add(temp);
                    hl = Buffer.WeightedAverage;
                    break;

                case MAType.SmMA:
                    if (FullRecalc && TheSeries.XValues.Count == 0)
                        CurrState.LastEMA = temp;
                    else
                        CurrState.LastEMA = (CurrState.LastEMA * (period - 1) + temp) / period;
                    hl = CurrState.LastEMA;
                    break;

                case MAType.EMA:
                    double ema = 2.0 / (period + 1.0);
                    if (FullRecalc && TheSeries.XValues.Count == 0)
                        CurrState.LastEMA = temp;
                    else
                        CurrState.LastEMA += ema * (temp - CurrState.LastEMA);
                    hl = CurrState.LastEMA;
                    break;

                case MAType.DEMA:
                    double ema2 = 2.0 / (period + 1.0);
                    if (FullRecalc && TheSeries.XValues.Count == 0)
                    {
                        CurrState.LastEMA = temp;
                        CurrState.LastEMA2 = temp;
                    }
                    else
                    {
                        CurrState.LastEMA += ema2 * (temp - CurrState.LastEMA);
                        // The second level smooths the already updated first level, so these two
                        // lines must stay in this order.
                        CurrState.LastEMA2 += ema2 * (CurrState.LastEMA - CurrState.LastEMA2);
                    }
                    // DEMA subtracts the doubly smoothed level from twice the single one to cut
                    // the lag.
                    hl = 2.0 * CurrState.LastEMA - CurrState.LastEMA2;
                    break;

                case MAType.TEMA:
                    double ema3 = 2.0 / (period + 1.0);
                    if (FullRecalc && TheSeries.XValues.Count == 0)
                    {
                        CurrState.LastEMA = temp;
                        CurrState.LastEMA2 = temp;
                        CurrState.LastEMA3 = temp;
                    }
                    else
                    {
                        CurrState.LastEMA += ema3 * (temp - CurrState.LastEMA);
                        CurrState.LastEMA2 += ema3 * (CurrState.LastEMA - CurrState.LastEMA2);
                        // Each level smooths the one updated just before it, so the three lines
                        // depend on this order.
                        CurrState.LastEMA3 += ema3 * (CurrState.LastEMA2 - CurrState.LastEMA3);
                    }
                    hl = 3.0 * CurrState.LastEMA - 3.0 * CurrState.LastEMA2 + CurrState.LastEMA3;
                    break;

                case MAType.HMA:
                    Buffer.Add(temp);
                    Buffer2.Add(temp);
                    // A weighted average over half the period, doubled, minus one over the full
                    // period; the result is then smoothed over about sqrt(period) values.
                    double t = 2.0 * Buffer2.WeightedAverage - Buffer.WeightedAverage;
                    Buffer3.Add(t);
                    hl = Buffer3.WeightedAverage;
                    break;

                case MAType.LSMA:
                    // x is the bar index since initx, so the first candle after a full
                    // recalculation is 0, the next is 1, and so on.
                    double x = (xCoord - initx) / interval;
                    var Xs = Buffer;
                    var Ys = Buffer2;
                    var Xs2 = Buffer3;
                    var XsYs = Buffer4;
                    Xs.Add(x);
                    Ys.Add(temp);
                    Xs2.Add(x * x);
                    XsYs.Add(x * temp);
                    // Least-squares fit over the queued points: the slope is (nΣxy − ΣxΣy) / (nΣx²
                    // − (Σx)²), where n is Xs.Count.
                    double n = (Xs.Count * Xs2.Sum - Xs.Sum * Xs.Sum);
                    double mainReturn = 0;
                    // With a single point the denominator is x² − x² = 0, so the slope stays 0 and
                    // hl equals the candle value.
                    if (n != 0)
                        mainReturn = ((Xs.Count * XsYs.Sum - Xs.Sum * Ys.Sum) / n);
                    double p2 = (Ys.Sum - mainReturn * Xs.Sum) / Xs.Count;
                    // Example: x = 0, 1, 2 with y = 10, 12, 14 gives slope (120 − 108) / 6 = 2 and
                    // intercept (36 − 6) / 3 = 10, so hl = 2 × 2 + 10 = 14.
                    hl = x * mainReturn + p2;
                    break;

                case MAType.FrAMA:
                    var PriceBuff = Buffer2;
                    var ProcBuff = Buffer;
                    // Once the recent queue is full, its pair at indices 0 and 1 is copied into
                    // the older queue before the new high and low are added.
                    if (PriceBuff.Count == PriceBuff.Capacity)
                    {
                        ProcBuff.Add(PriceBuff[0]);
                        ProcBuff.Add(PriceBuff[1]);
                    }
                    PriceBuff.Add(candle.High);
                    PriceBuff.Add(candle.Low);
                    // Until the older queue is full, the output is the raw candle value and
                    // LastEMA follows it, which seeds the adaptive average.
                    double FRet = temp;
                    if (ProcBuff.Count == ProcBuff.Capacity)
                    {
                        double N3, laLow;
                        PriceBuff.GetHighLow(out N3, out laLow);
                        double laHigh, laLow2;
                        ProcBuff.GetHighLow(out laHigh, out laLow2);
                        // Capacity is even, so Capacity/2 is exactly the bar count of one half;
                        // with capacity 16, each range is divided by 8 bars.
                        double N1 = (N3 - laLow) / (PriceBuff.Capacity / 2);
                        double N2 = (laHigh - laLow2) / (PriceBuff.Capacity / 2);
                        double N3C = (Math.Max(N3, laHigh) - Math.Min(laLow, laLow2)) / PriceBuff.Capacity;
                        double ScalePeriod;
                        // A flat range on either side would make a log argument zero, so the
                        // average then follows price fully.
                        if (N1 + N2 == 0 || N3C == 0)
                        {
                            ScalePeriod = 1;
                        }
                        else
                        {
                            double D = (Math.Log10(N1 + N2) - Math.Log10(N3C)) / Log2;
                            // A dimension of 1 gives factor 1, so the average follows price, while
                            // a dimension of 2 gives exp(−4.6), about 0.01, so it barely moves;
                            // the clamp keeps the factor within 0.01 to 1.
                            ScalePeriod = Math.Exp(-4.6 * (D - 1));
                        }
                        ScalePeriod = Math.Max(Math.Min(ScalePeriod, 1.0), 0.01);
                        FRet = CurrState.LastEMA + ScalePeriod * (FRet - CurrState.LastEMA);
                    }
                    CurrState.LastEMA = FRet;
                    hl = FRet;
                    break;
            }

            // Example: hl 100 and width 0.1 give a top of 100.1 and a bottom of 99.9. The point is
            // placed shift intervals away from the candle, later for a positive shift.
            SetBandPoint(TheSeries, xCoord + shift * interval, hl + width * hl / 100.0, hl - width * hl / 100.0);
            SetLinePoint(CenterSeries, xCoord + shift * interval, hl);
        }

        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            // With the pen hidden, each rectangle below is drawn as a brush fill only.
            g.Pen.Visible = false;
            ParVal bandPar;
            if (ParamValues[ID_ShadeBand].Values[2].Boolean)
            {
                // just draw the transparent background
                bandPar = ParamValues[ID_ShadeBand];
                // The shading color is faded toward the chart background by 1 minus the shading
                // percentage over 100.
                g.Brush.Color = System.Drawing.ColorExtensions.Fade(bandPar.Values[0].Color.GetColor(Parent.ColorSetID), Parent.ChartBackgroundColor, 1.0 - bandPar.Values[1].Double / 100.0);
                g.Rectangle(R);
            }
            int hh = 3;
            // The lines are inset 3 pixels from the edges, or 2 when shading or the center line is
            // also drawn.
            if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0) hh = 2;
            bandPar = ParamValues[ID_ColorThickTop];

            g.Brush.Color = bandPar.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + hh, R.Right, R.Top + 2 + hh);
            bandPar = ParamValues[ID_ColorThickBot];

            g.Brush.Color = bandPar.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - hh, R.Right, R.Bottom - hh);

            // The center strip is 2 pixels tall around the middle of R.
            if (ParamValues[ID_ShowCenterLine].IntValue != 0)
            {
                bandPar = ParamValues[ID_ColorThickCent];
                int y = (R.Top + R.Bottom) / 2;
                g.Brush.Color = bandPar.ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left, y - 1, R.Right, y + 1);
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            // Clearing initx lets the next DoCalcAndPlaceValue take the first candle's x, so LSMA
            // bar indices restart at 0.
            if (FullRecalc)
                initx = 0.0;
            BaseRecalculate(candles, interval, series, FullRecalc);
            TheSeries = ((Steema.TeeChart.Styles.HighLow)series[0]);
            // Top and Bottom show the last band point's high and low, or 0 when the band has no
            // points.
            ValueToShow[0] = TheSeries.Count > 0 ? TheSeries.HighValues[TheSeries.Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickTop;
            ValueToShow[1] = TheSeries.Count > 0 ? TheSeries.LowValues[TheSeries.Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorThickBot;
            // The center value is shown only when the line series exists, has points and is
            // visible; otherwise double.MinValue is stored.
            if (series.Count > 1 && series[1].Count > 0 && series[1].Visible)
                ValueToShow[2] = series[1].YValues[series[1].Count - 1];
            else
                ValueToShow[2] = double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickCent;
        }
    }
}
