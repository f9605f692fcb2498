/*
 * Counts, per intraday candle, the ticks that pass trade-size, dollar-value and bid/ask-side
 * filters, and plots that count as a colored bar with an optional exponential moving average line.
 * SetValues copies the parameters into fields and binds the bar and line series;
 * DoCalcAndPlaceValue is the per-candle step, and it carries the EMA, the trading-session position
 * and the previous tick across candles in CurrentState. SaveState and RestoreState copy that
 * struct as a whole, and ClearState resets it. DoCalcAndPlaceValue also records the latest candle
 * and interval, which DrawCustomOnOverlay reads to draw a hatched projection of the still-forming
 * last bar. GetMinMaxY caps the vertical range, and Recalculate publishes the last bar and EMA
 * values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_NumberOfTrades : Indicator
    {
        /// <summary>
        /// Keys into ParamDefinitions and ParamValues; the color parameters use a separate 100200+
        /// range, and ID_ColorEMA also serves as the color key for the second displayed value in
        /// Recalculate.
        /// </summary>
        public const int ID_MinTrade = 1;
        public const int ID_MaxTrade = 2;
        public const int ID_ColorUsing = 3;
        public const int ID_ShowProjected = 4;
        public const int ID_ShowEMA = 5;
        public const int ID_Period = 6;
        public const int ID_ScaleMax = 7;
        public const int ID_AtBidAsk = 8;
        public const int ID_Almost = 9;
        public const int ID_MinSum = 10;
        public const int ID_MaxSum = 11;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorNeutral = 100202;
        public const int ID_ColorEMA = 100203;
        /// <summary>
        /// Series index 0 (bar) and index 1 (line), matching the order of the SeriesTypeList
        /// entries added in the constructor; both are cast from PassedSeries in SetValues.
        /// </summary>
        private Bar theSeries;
        private FastLine EMASeries;
        /// <summary>
        /// Smoothing factor 2 / (period + 1); for example, period 20 gives 2/21 ≈ 0.095.
        /// </summary>
        private double EmaMult = 0.0;
        private bool UsePrevClose;
        private bool ShowEMA;
        private bool ShowProjected;
        private bool ScaleMax;
        /// <summary>
        /// Combo value 0 to 3, as listed for ID_AtBidAsk; value 3 matches none of the side tests,
        /// so every tick that passes the filters is counted.
        /// </summary>
        private int AtBidAsk;
        /// <summary>
        /// Set true in SetValues when the indicator sits on the main chart, so that the EMA line is
        /// faded along with the bar colors.
        /// </summary>
        private bool Faded;
        private int MinTrade;
        private int MaxTrade;
        private int MinSum;
        private int MaxSum;
        private Color ColorUp;
        private Color ColorDown;
        private Color ColorNeutral;
        private bool Almost;
        /// <summary>
        /// State is a struct, so these assignments copy every field; SaveState and RestoreState
        /// rely on that for snapshots.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Written by DoCalcAndPlaceValue on every call and read by DrawCustomOnOverlay to size the
        /// projection of the last bar.
        /// </summary>
        private double CandleInterval = 0.0;
        private ChartCandle LastCandle = default(ChartCandle);

        /// <summary>
        /// Becomes true once a tick with positive volume passes the filters. After that,
        /// zero-volume ticks are skipped. Before that, they fall through and can be counted. It is
        /// reset on a full recalculation, and after any candle whose symbol data reports no volume.
        /// </summary>
        private bool HasVolume = false;
        public Ind_NumberOfTrades()
        {

            // Item value 1 turns on UsePrevClose in SetValues; value 0 colors each bar by its own
            // open and close.
            var clist = new IndComboItem[] {
                new IndComboItem( 0, "Open/Close" ),
                new IndComboItem( 1, "Prev. Close" )
            };

            var tmp = new IndParamCollection();

            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0.0, 1000000.0, 0.0, 100.0, "12345678"));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0.0, 1000000.0, 0.0, 100.0, "12345678"));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MinSum, "Min. Trade $", 0.0, 10000000.0, 0.0, 1000.0, "12345678"));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MaxSum, "Max. Trade $", 0.0, 10000000.0, 0.0, 1000.0, "12345678"));
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show EMA", 0, false));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "EMA Period", 1.0, 5000.0, 20.0, 1.0, "12345678"));

            var d = new IndComboItem[] {
                new IndComboItem(0, "At Bid Only"),
                new IndComboItem(1, "At Ask Only"),
                new IndComboItem(2, "At Bid/Ask Only"),
                new IndComboItem(3, "All")
            };

            // The item values here are the AtBidAsk codes tested in DoCalcAndPlaceValue.
            tmp.Add(IndParamDef.NewComboBoxParam(ID_AtBidAsk, "Which Trades", 3, d));
            tmp.Add(IndParamDef.NewComboBoxParam(ID_ColorUsing, "Color Using", 0, clist));
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_ShowProjected, "Show Projected", 1));
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_ScaleMax, "Scale by Max", 0));
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_Almost, "Relaxed bid/ask comparison", 0));
            tmp.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(3), false));
            tmp.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(4), false));
            tmp.Add(IndParamDef.NewColorParam(ID_ColorNeutral, "Neutral", new MTColor(7), false));
            tmp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "EMA", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = tmp;

            // The order matters: index 0 must be the Bar and index 1 the Line, because SetValues
            // and DrawCustomOnOverlay cast by position.
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Two display slots, one for the last bar value and one for the last EMA value, filled
            // in Recalculate.
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];


            ParamDefinitions[100002].DefaultValue.IntValue = 1;
            ParamDefinitions[100002].HideParam = true;

            // The counts come from the individual ticks in VTicks, not from candle fields.
            NeedsTickData = true;
        }

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                var hdr = new IndFileHeader();
                hdr.ID = "NumberOfTrades";
                hdr.Name = "Number of Trades";
                hdr.ShortName = "NoT";
                hdr.CompiledType = typeof(Ind_NumberOfTrades);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.ValueNames = new List<string> { "Bar", "EMA" };
                return hdr;
            }
        }

        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{0}{1}", CurrentIndFileHeaderREF.Name, ParamsString());
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("{0}{1}", CurrentIndFileHeaderREF.ShortName, ParamsString());
            }
        }

        /// <summary>
        /// Picks a scale by magnitude, with fewer decimals as the value grows. For example,
        /// 2,500,000 gives "2.5M", 7,200,000 gives "7.2M", 12,345 gives "12.3K" and 999 gives
        /// "999". Values below 1000, including negatives, print as whole numbers. A null culture
        /// leaves ToString on the current culture.
        /// </summary>
        public string FormatNum(double value, CultureInfo culture = null)
        {
            if (value.GreaterOrEqualTo(1000000000))
            {
                return (value / 1000000000).ToString("#,##0.##B", culture);
            }
            else if (value.GreaterOrEqualTo(5000000))
            {
                return (value / 1000000).ToString("#,##0.#M", culture);
            }
            else if (value.GreaterOrEqualTo(3000000))
            {
                return (value / 1000000).ToString("#,##0.##M", culture);
            }
            else if (value.GreaterOrEqualTo(1000000))
            {
                return (value / 1000000).ToString("#,##0.###M", culture);
            }
            else if (value.GreaterOrEqualTo(10000))
            {
                return (value / 1000).ToString("#,##0.#K", culture);
            }
            else if (value.GreaterOrEqualTo(1000))
            {
                return (value / 1000).ToString("#0.##K", culture);
            }
            else

                return value.ToString("#0", culture);
        }

        /// <summary>
        /// Builds a compact label from the size limits and then the dollar limits, treating 0 as
        /// "no limit". For example, MinTrade 100 and MaxTrade 0 give "(&gt;=100)", and MinSum 0 and
        /// MaxSum 50000 give "(&lt;=$50K)". The label is empty when all four are 0. It reads
        /// ParamValues directly rather than the fields set in SetValues.
        /// </summary>
        public string Tradestring(CultureInfo culture = null)
        {
            var MinTrade = ParamValues[ID_MinTrade].IntValue;
            var MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            var ret = "";


            // The local variables shadow the fields of the same name; the same two variables are
            // reused for the dollar limits below.
            if (MinTrade == 0 && MaxTrade != 0)
                ret += string.Format("(<={0})", MaxTrade);
            else if (MaxTrade == 0 && MinTrade != 0)
                ret += string.Format("(>={0})", MinTrade);
            else if (MaxTrade != 0 && MinTrade != 0)
                ret += string.Format("({0}-{1})", MinTrade, MaxTrade);

            MinTrade = ParamValues[ID_MinSum].IntValue;
            MaxTrade = ParamValues[ID_MaxSum].IntValue;

            if (MinTrade == 0 && MaxTrade != 0)
                ret += string.Format("(<=${0})", FormatNum(MaxTrade));
            else if (MaxTrade == 0 && MinTrade != 0)
                ret += string.Format("(>=${0})", FormatNum(MinTrade));
            else if (MaxTrade != 0 && MinTrade != 0)
                ret += string.Format("(${0}-${1})", FormatNum(MinTrade), FormatNum(MaxTrade));

            return ret;
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            // The culture argument is not passed on, so FormatNum uses the current culture.
            return Tradestring();                                                                  // nice compact diplay 
        }

        /// <summary>
        /// Draws a hatched rectangle from the last bar's top up to a projected full-candle count.
        /// It does nothing when the series is missing, the projection is off, the series is empty,
        /// or the projection leaves the pixel height unchanged.
        /// </summary>
        public override void DrawCustomOnOverlay(Graphics g, Rectangle rect)
        {
            if (PassedSeries == null) return;
            if (!ShowProjected) return;

            Bar ser = (Bar)PassedSeries[0];

            if (ser.Count == 0)
                return;

            var lin = ser.Count - 1;

            // Uses the last point of the bar series; y is its current top, and ye becomes the top
            // of the projected value.
            var r = XAxis.CalcXPosValue(ser.XValues[lin]);
            var y = YAxis.CalcYPosValue(ser.YValues[lin]);
            var ye = y;

            if (ChartType == MTChartType.Candlestick || ChartType == MTChartType.Line || ChartType == MTChartType.OHLC)
            {
                // Time-based charts scale the count by candle length over elapsed time. CandleSize
                // is divided by TimeSpan.TicksPerMillisecond to match the millisecond timestamps.
                // For example, 30 trades, a 60,000 ms candle and 20,000 ms elapsed project to 90.
                var closetime = (double)(MTUtil.GetUtcNowSynced().Ticks / TimeSpan.TicksPerMillisecond);
                // Elapsed time is measured up to the current time, but never past the end of the
                // bar's interval. Once the candle period has passed, the projection settles at the
                // full-candle rate.
                var closecand = Math.Min(closetime, ser.XValues[lin] + (double)CandleInterval);

                // If no time has elapsed since LastCandle's timestamp, no projection is drawn;
                // this also avoids dividing by zero or a negative span.
                if (closecand > (double)LastCandle.Timestamp)
                    ye = YAxis.CalcYPosValue((ser.YValues[lin] * (double)CandleSize / TimeSpan.TicksPerMillisecond / (closecand - (double)LastCandle.Timestamp)));
            }
            else if (ChartType == MTChartType.Volume_Candlestick || ChartType == MTChartType.Volume_OHLC)
            {
                if (PassedCandles == null || PassedCandles.Count == 0)
                    return;

                // Volume-based candles scale the count by CandleSize over the last candle's tick
                // count. For example, a count of 30, CandleSize 1000 and 400 ticks project to 75.
                // A zero tick count skips the projection.
                var vol = PassedCandles[PassedCandles.Count - 1].NumTicks;

                if (vol == 0)
                    return;

                ye = YAxis.CalcYPosValue((ser.YValues[lin] * (double)CandleSize / vol));
            }

            if (ye == y)
                return;

            var c = UseColorHighlight ? SettingsSelectedColor : ser.Colors[lin];
            Pen pen = Paintbox.Pen(c);

            using (Brush brush = new HatchBrush(HatchStyle.DiagonalCross, c, Color.Empty))
            {
                // The rectangle is centered on the bar's x position, with a half-width of at least
                // 2 pixels; with a CustomBarWidth of 10, it is 9 pixels wide, from r-5.
                var w = Math.Max((ser.CustomBarWidth / 2), 2);
                // Screen y grows downward, so a larger projected value gives a smaller ye, and the
                // height y - ye spans from the projected top down to the current top.
                Rectangle rec = new Rectangle(Convert.ToInt32(r - w), ye, Convert.ToInt32(w * 2 - 1), (y - ye));
                g.FillRectangle(brush, rec);
                g.DrawRectangle(pen, rec);
            }
        }

        public override bool NeedsToBeTimeUpdated
        {
            get
            {
                // Follows the projection setting, because the projected bar depends on the current
                // clock and not only on new data.
                return ParamValues[ID_ShowProjected].IntValue != 0;
            }
        }
        /// <summary>
        /// Copies the parameters into fields before the per-candle calculation; the per-candle code
        /// reads only the fields, not ParamValues.
        /// </summary>
        protected override void SetValues()
        {

            MinTrade = ParamValues[ID_MinTrade].IntValue;
            MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            MinSum = ParamValues[ID_MinSum].IntValue;
            MaxSum = ParamValues[ID_MaxSum].IntValue;
            // For example, an EMA period of 9 gives 2/10 = 0.2.
            EmaMult = 2.0 / (ParamValues[ID_Period].IntValue + 1.0);
            UsePrevClose = ParamValues[ID_ColorUsing].IntValue == 1;
            ScaleMax = ParamValues[ID_ScaleMax].IntValue == 1;
            Almost = ParamValues[ID_Almost].IntValue == 1;
            AtBidAsk = ParamValues[ID_AtBidAsk].IntValue;
            ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
            ShowProjected = ParamValues[ID_ShowProjected].IntValue != 0;

            var id = "DEFAULT";

            // Without a Parent, the three colors keep whatever values the fields already hold,
            // which is the default Color on first use.
            if (Parent != null)
            {
                id = Parent.ColorSetID;
                ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(id);
                ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(id);
                ColorNeutral = ParamValues[ID_ColorNeutral].ColorValue.GetColor(id);
            }

            Faded = false;
            // Fading happens after the colors are loaded, so on the main chart all three bar
            // colors are blended toward the chart background.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {                                                                                     // show on main-chart => fade colors
                ColorUp = ColorUp.Fade(ChartColors.Back1);
                ColorDown = ColorDown.Fade(ChartColors.Back1);
                ColorNeutral = ColorNeutral.Fade(ChartColors.Back1);
                Faded = true;
            }

            theSeries = (Bar)PassedSeries[0];
            Highlight(ref theSeries);
            EMASeries = (FastLine)PassedSeries[1];
            SetColorThicknessStyle(EMASeries, ID_ColorEMA, Faded);
            // The EMA is computed and stored even when hidden; only its visibility follows
            // ShowEMA.
            EMASeries.HiddenByIndividualIndicator = !ShowEMA;
        }

        /// <summary>
        /// Resets only CurrentState. SavedState and HasVolume are untouched; Recalculate resets
        /// HasVolume on a full recalculation.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.OffNum = 0;
            CurrentState.PrevVol = 0.0;
            CurrentState.PrevTick = default(TickQuote);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }
        /// <summary>
        /// Places one bar per candle, whose height is the count of the candle's ticks that survive
        /// the filters, and updates the EMA from it. Without tick data, nothing is placed. On
        /// non-intraday charts, the count stays 0, but a colored bar and an EMA point are still
        /// placed.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (VTicks == null)
                return;

            var num = 0.0;

            if (Intraday)
            {                                                                                    // show number of trades
                // Advances OffNum past every session offset whose ChartTo is at or before the
                // candle's time, with milliseconds converted to TimeSpan ticks for the comparison.
                // At each boundary, the previous bid and ask are cleared, so the first tick of a
                // segment is judged against its own quote.
                while (CurrentState.OffNum < PassedOffsets.Length)
                {
                    if (candle.Timestamp * TimeSpan.TicksPerMillisecond < PassedOffsets[CurrentState.OffNum].ChartTo)
                        break;

                    ++CurrentState.OffNum;

                    if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
                    {
                        CurrentState.PrevVol = 0.0;
                    }

                    CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
                }

                TickQuote ti = default(TickQuote);
                int c = 0;
                // Both tick bounds are inclusive.
                for (int t = candle.FirstCandleTick; t <= candle.LastCandleTick; ++t)
                {
                    ti = VTicks[t];

                    if (ti.IsFilteredOrDeleted)
                        continue;

                    double vol = ti.Volume;

                    // Zero-volume ticks are dropped only once a real volume tick has been seen for
                    // this symbol.
                    if (vol == 0 && HasVolume)
                    {                                                                              // PG FX data            
                        CurrentState.PrevTick = ti;
                        continue;
                    }

                    // A limit of 0 disables that bound. For example, with MinTrade 100 and
                    // MaxTrade 500, a volume of 50 is skipped, 500 is kept and 501 is skipped.
                    // Filtered ticks still become PrevTick, so the side test always compares
                    // against the immediately preceding tick.
                    if (vol < MinTrade || (MaxTrade != 0 && vol > MaxTrade))                    // PG FX data 
                    {
                        CurrentState.PrevTick = ti;
                        continue;
                    }

                    // The dollar value is volume times price. For example, 200 shares at 25 make
                    // 5000, which is skipped when MinSum is 10000.
                    if (vol * ti.Price < MinSum || (MaxSum != 0 && vol * ti.Price > MaxSum))  // PG FX data 
                    {
                        CurrentState.PrevTick = ti;
                        continue;
                    }

                    if (vol > 0)
                        HasVolume = true;

                    var ignore = false;
                    // The tolerance is one tenth of the previous tick's spread, and it applies
                    // only when relaxed comparison is on. For example, a bid of 100 and an ask of
                    // 110 give a tolerance of 1.
                    var almostpips = Math.Abs(CurrentState.PrevTick.Bid - CurrentState.PrevTick.Ask) / 10.0f;
                    if (!Almost) almostpips = 0;

                    // At bid only: a trade is kept when its price is at or below the previous bid
                    // plus the tolerance. When there is no previous bid (start of data or a new
                    // segment), the tick's own bid is used instead. For example, with a previous
                    // bid of 100 and a tolerance of 0, a price of 105 is ignored.
                    if (AtBidAsk == 0 && CurrentState.PrevTick.Bid != 0 && CurrentState.PrevTick.Bid < ti.Price - almostpips)          // at bid only
                        ignore = true;
                    else if (AtBidAsk == 0 && CurrentState.PrevTick.Bid == 0 && ti.Bid < ti.Price - almostpips)
                        ignore = true;
                    else if (AtBidAsk == 1 && CurrentState.PrevTick.Ask != 0 && CurrentState.PrevTick.Ask > ti.Price + almostpips)     // at ask only
                        ignore = true;
                    else if (AtBidAsk == 1 && CurrentState.PrevTick.Ask == 0 && ti.Ask > ti.Price + almostpips)
                        ignore = true;
                    else if (AtBidAsk == 2)
                    {                                                                              // at bid/ask combo
                        // The bid test is checked before the ask test. Each side is tested
                        // separately, so both bo and aa can be true.
                        bool bo = false;
                        bool aa = false;

                        if (CurrentState.PrevTick.Bid != 0 && CurrentState.PrevTick.Bid < ti.Price - almostpips)
                            bo = true;
                        else if (CurrentState.PrevTick.Bid == 0 && ti.Bid < ti.Price - almostpips)
                            bo = true;

                        if (CurrentState.PrevTick.Ask != 0 && CurrentState.PrevTick.Ask > ti.Price + almostpips)
                            aa = true;
                        else if (CurrentState.PrevTick.Ask == 0 && ti.Ask > ti.Price + almostpips)
                            aa = true;

                        // A trade is ignored only when it is above the bid and below the ask, that
                        // is, strictly inside the spread. For example, with a bid of 100 and an
                        // ask of 110, a price of 105 is ignored, while 110 or 100 is counted.
                        ignore = bo & aa;
                    }
                    // The update comes before the ignore check, so an ignored tick still becomes
                    // the reference for the next one.
                    CurrentState.PrevTick = ti;
                    if (ignore)
                        continue;
                    ++c;
                }

                if (VTicks.SymbolData.HasVolume == false)                                              // fire with no volume, no need to test with HasVolume
                    HasVolume = false;

                num = (c);
            }

            // Recorded even when onCandle is false, so the overlay projection follows the most
            // recent call.
            LastCandle = candle;
            CandleInterval = interval;

            if (onCandle)
            {
                Color color;

                // At candleIndex 1 there is no earlier close, so prev-close mode falls back to
                // comparing the candle's own open and close. A tie in either mode gives the
                // neutral color.
                if (!UsePrevClose || candleIndex == 1)
                {
                    if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 1].Open)
                        color = ColorUp;
                    else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 1].Open)
                        color = ColorDown;
                    else
                        color = ColorNeutral;
                }
                else // use prev close
                {
                    if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 2].Close)
                        color = ColorUp;
                    else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 2].Close)
                        color = ColorDown;
                    else
                        color = ColorNeutral;
                }

                // The first point of a full recalculation seeds the EMA with the count itself.
                // After that, the standard update applies. For example, with a lastEMA of 40, a
                // count of 61 and a factor of 2/21, the new value is 40 + 21 × 2/21 = 42.
                var firstPoint = FullRecalc && theSeries.XValues.Count == 0;
                SetBarPoint(theSeries, xCoord, num, color);

                if (firstPoint)
                    CurrentState.lastEMA = num;
                else
                    CurrentState.lastEMA += EmaMult * (num - CurrentState.lastEMA);

                SetLinePoint(EMASeries, xCoord, CurrentState.lastEMA);
            }
            else
                seriesIndex--;
        }
        /// <summary>
        /// The minimum is always 0. The top is either the series maximum with headroom, or, when
        /// not scaling by the maximum, capped at a multiple of the value GetSeriesMinMaxY returns.
        /// For example, with 50 returned and a maximum of 800, the cap is min(500, 840) = 500, so
        /// one spike does not flatten the other bars. More headroom is added when the projection is
        /// shown and FlushRight is set.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // If ScaleMax is false, scale based on the average,
            // otherwise use the overall max for the range
            double avg = GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax);
            min = 0;
            if (ScaleMax)
            {
                if (ParamValues[ID_ShowProjected].IntValue != 0 && FlushRight)
                    max = max * 1.5; // need more space for projected volume to fly out
                else
                    max = max * 1.05;
            }
            else
            {
                if (ParamValues[ID_ShowProjected].IntValue != 0 && FlushRight)
                    max = Math.Min(15 * avg, max * 1.5); // need more space for projected volume to fly out
                else
                    max = Math.Min(10 * avg, max * 1.05);							   // scale based on average values
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Clearing HasVolume before BaseRecalculate means zero-volume ticks are counted again
            // until a real volume tick is seen.
            if (FullRecalc)
            {
                HasVolume = false;
            }

            BaseRecalculate(candles, interval, series, FullRecalc);

            // The last bar value, or 0 when there is none; -1 in the color slot marks it as having
            // no parameter color.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = -1;
            // The last EMA value, shown only when the line is visible; double.MinValue stands in
            // when it is hidden or empty.
            ValueToShow[1] = series.Count > 1 && series[1].Visible && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : double.MinValue;
            ColorForValueToShow[1] = ID_ColorEMA;
        }

        /// <summary>
        /// All per-candle carry-over lives here, so that one struct copy saves or restores it.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            /// <summary>
            /// The index into PassedOffsets of the session segment the current candle falls in.
            /// </summary>
            public int OffNum;
            public double PrevVol;
            /// <summary>
            /// The quote of the last tick looked at, filtered or not, used by the bid/ask side
            /// tests.
            /// </summary>
            public TickQuote PrevTick;
        }
    }
}
