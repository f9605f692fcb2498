/*
 * Splits each intraday candle's tick volume by where each trade printed relative to the previous
 * tick's bid and ask. It draws the totals as bars and lines, with an optional EMA of total volume.
 * DoCalcAndPlaceValue advances through the session segments in PassedOffsets, then classifies each
 * non-filtered tick of the candle against the quote carried over from the previous tick. That
 * quote lives in CurrentState together with the EMA. SetValues has to run before calculation
 * because it loads the colors, the EMA multiplier and the seven series that DoCalcAndPlaceValue
 * writes to. GetMinMaxY keeps the vertical scale anchored at 0 and limits how far a single tall
 * bar can stretch it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.ComponentModel;




namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_VolumeDetailed : PRIRONOR.Charting.Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Header = new IndFileHeader();
                Header.ID = "VOLD";
                Header.Name = "Volume Detailed";
                Header.ShortName = "VolD";
                Header.CompiledType = typeof(Ind_VolumeDetailed);
                Header.Version = new Version(1, 0, 0, 0);
                // Value names map in order to series indices 0, 3, 4 and 5: the total volume bar,
                // the at-bid line, the at-ask line and the remainder line.
                Header.ValueNames = new List<string>() { "Vol", "AtBid", "AtAsk", "Between" };
                Header.ValueSeries = new List<int>() { 0, 3, 4, 5 };
                return Header;
            }
        }
        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.IntradayOnly; }
        }
        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }


        /// <summary>
        /// ID_ShowEMA and ID_Period configure the EMA line. ID_ScaleMax switches GetMinMaxY to
        /// scale by the volume maximum, and ID_WideBars sets WideBars on the three bar series.
        /// </summary>
        public const int ID_ShowEMA = 1;
        public const int ID_Period = 2;
        const int ID_ScaleMax = 3;
        const int ID_WideBars = 4;

        /// <summary>
        /// Color parameter ids for the at-bid, at-ask, mid and EMA series; ID_ColorMid also colors
        /// the displayed value.
        /// </summary>
        public const int ID_ColorBid = 100200;
        public const int ID_ColorAsk = 100201;
        public const int ID_ColorMid = 100202;
        public const int ID_ColorEMA = 100203;

        /// <summary>
        /// Bar series in PassedSeries order, with AllVol at index 0, AskVol at 1 and BidVol at 2.
        /// Each gets a cumulative value per x: AllVol the total, AskVol the at-bid plus at-ask
        /// volume, and BidVol the at-bid volume alone.
        /// </summary>
        Steema.TeeChart.Styles.Bar AllVol, BidVol, AskVol;
        /// <summary>
        /// Line series at indices 3 to 6: the at-bid volume, the at-ask volume, the unclassified
        /// remainder per candle, and the EMA.
        /// </summary>
        Steema.TeeChart.Styles.FastLine EMA, LineBid, LineAsk, LineMid;

        /// <summary>
        /// Faded records whether SetValues faded the colors against the chart background, which
        /// happens when the indicator is shown on the main chart.
        /// </summary>
        Boolean ScaleMax, ShowEMA, Faded;
        Color ColorBid, ColorAsk, ColorMid;

        /// <summary>
        /// lastEMA is the running EMA of total volume, and OffNum is the current segment index in
        /// PassedOffsets. PrevTick is the last tick seen, whose Bid and Ask classify the next
        /// trade.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            public double PrevVol;
            public Int32 OffNum;
            public TickQuote PrevTick;
        }
        private State SavedState, CurrentState;

        /// <summary>
        /// EMA smoothing factor 2 / (Period + 1), set by SetValues; for the default period of 20 it
        /// is about 0.095.
        /// </summary>
        double EmaMult = 0;

        /// <summary>
        /// Declares three bar series and four line series. SeriesNotToTrace lists series 1 and 2,
        /// the at-ask and at-bid bars. The parameter with id 100002 gets a default of 1 and is
        /// hidden from the user. Tick data is requested because the split needs each trade's price
        /// and the preceding quote.
        /// </summary>
        public Ind_VolumeDetailed() : base()
        {
            IndParamCollection P = new IndParamCollection();
            P.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show EMA", 0, false));
            P.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "EMA Period", 1, 5000, 20));
            P.Add(IndParamDef.NewCheckBoxParam(ID_ScaleMax, "Scale by Max", 0, false));
            P.Add(IndParamDef.NewCheckBoxParam(ID_WideBars, "Wider Bars", 0, false));
            P.Add(IndParamDef.NewColorParam(ID_ColorBid, "At Bid", new MTColor(3), false));
            P.Add(IndParamDef.NewColorParam(ID_ColorAsk, "At Ask", new MTColor(4), false));
            P.Add(IndParamDef.NewColorParam(ID_ColorMid, "Mid", new MTColor(7), false));
            P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "EMA", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions = P;
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesNotToTrace = new List<int>() { 1, 2 };
            ValueToShow = new Double[1];
            ColorForValueToShow = new int[1];
            ParamDefinitions[100002].DefaultValue.IntValue = 1;
            ParamDefinitions[100002].HideParam = true;
            this.NeedsTickData = true;
        }

        public override string LongNameWithParams
        {
            get
            {
                return "Volume Detailed";
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                // On the main chart the name is plain; elsewhere it includes PassedVolume,
                // formatted with the current culture's group separators.
                if (ParamValues.OnChart == IndicatorShowType.OnMain)
                    return "VolD";
                else
                    return string.Format("VolD ({0})", PassedVolume.ToString("###,###,###,###", CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Draws two thin bars in the legend box, each 2 pixels high: the at-bid color 3 pixels
        /// below the top and the at-ask color 3 pixels above the bottom. The pen is hidden so they
        /// have no outline.
        /// </summary>
        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;
            ParVal P;
            int Diff = 3;
            P = ParamValues[ID_ColorBid];
            g.Brush.Color = P.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + Diff, R.Right, R.Top + 2 + Diff);
            P = ParamValues[ID_ColorAsk];
            g.Brush.Color = P.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - Diff, R.Right, R.Bottom - Diff);
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }

        protected override void SetValues()
        {
            EmaMult = 2D / ((ParamValues[ID_Period].IntValue) + 1D);
            ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
            ScaleMax = ParamValues[ID_ScaleMax].IntValue == 1;


            // The colors are read only when Parent exists, because the color set id comes from it;
            // otherwise the earlier colors stay.
            String ColorSetID = "DEFAULT";
            if (Parent != null)
            {
                ColorSetID = Parent.ColorSetID;
                ColorBid = ParamValues[ID_ColorBid].ColorValue.GetColor(ColorSetID);
                ColorAsk = ParamValues[ID_ColorAsk].ColorValue.GetColor(ColorSetID);
                ColorMid = ParamValues[ID_ColorMid].ColorValue.GetColor(ColorSetID);
            }

            Faded = false;

            // On the main chart the colors are faded toward the chart background, and Faded is
            // passed on to the line styles below.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorBid = ColorBid.Fade(ChartColors.Back1);
                ColorAsk = ColorAsk.Fade(ChartColors.Back1);
                ColorBid = ColorBid.Fade(ChartColors.Back1);
                ColorMid = ColorMid.Fade(ChartColors.Back1);
                Faded = true;
            }

            AllVol = (Steema.TeeChart.Styles.Bar)PassedSeries[0];
            AllVol.WideBars = ParamValues[ID_WideBars].IntValue != 0;
            AskVol = (Steema.TeeChart.Styles.Bar)PassedSeries[1];
            AskVol.WideBars = ParamValues[ID_WideBars].IntValue != 0;
            BidVol = (Steema.TeeChart.Styles.Bar)PassedSeries[2];
            BidVol.WideBars = ParamValues[ID_WideBars].IntValue != 0;

            this.Highlight(ref AllVol);
            this.Highlight(ref AskVol);
            this.Highlight(ref BidVol);

            LineBid = (Steema.TeeChart.Styles.FastLine)PassedSeries[3];
            LineAsk = (Steema.TeeChart.Styles.FastLine)PassedSeries[4];
            LineMid = (Steema.TeeChart.Styles.FastLine)PassedSeries[5];
            EMA = (Steema.TeeChart.Styles.FastLine)PassedSeries[6];

            SetColorThicknessStyle(LineBid, ID_ColorBid, Faded);
            SetColorThicknessStyle(LineAsk, ID_ColorAsk, Faded);
            SetColorThicknessStyle(LineMid, ID_ColorMid, Faded);
            SetColorThicknessStyle(EMA, ID_ColorEMA, Faded);

            // When ShowEMA is off the EMA series is hidden, but DoCalcAndPlaceValue still computes
            // and places its values.
            EMA.HiddenByIndividualIndicator = !ShowEMA;
        }

        /// <summary>
        /// Restarts the segment search at the first entry and replaces the previous tick with a new
        /// TickQuote.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.PrevVol = 0;
            CurrentState.OffNum = 0;
            CurrentState.PrevTick = new TickQuote();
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
        /// Asks for enough earlier bars to settle an EMA of the configured period, as computed by
        /// AdjustForEMA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double AllVolume = 0;
            double BetweenVolume = 0;
            double AtBidVolume = 0;


            // Ticks are read only for intraday data. Otherwise all three volumes stay 0 and the
            // EMA moves toward 0.
            if (Intraday)
            {
                if (VTicks == null)
                    return;
                // Advances OffNum past each segment ending at or before the candle timestamp
                // scaled by 10000. Each advance sets the previous bid and ask to 0, so the first
                // trade after a segment change is not classified against a quote from another
                // segment.
                while (CurrentState.OffNum < PassedOffsets.Length)
                {
                    if (candle.Timestamp * 10000 < PassedOffsets[CurrentState.OffNum].ChartTo)
                        break;
                    CurrentState.OffNum++;
                    if (CurrentState.OffNum < PassedOffsets.Length)
                        if (PassedOffsets[CurrentState.OffNum].StartDay)
                        {
                            CurrentState.PrevVol = 0;
                        }
                    CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
                }
                TickQuote T = new TickQuote();
                for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                {
                    T = VTicks[i];
                    if (T.IsFilteredOrDeleted)
                        continue;
                    double V = T.Volume;
                    // A trade is classified only when the previous quote has distinct bid and ask;
                    // an equal pair, including the cleared 0 and 0, adds to the total only. A
                    // price at or below a nonzero previous bid counts as at-bid, and one at or
                    // above a nonzero previous ask goes into BetweenVolume. For example, after a
                    // quote of 10.00 by 10.02, a trade at 10.02 adds to BetweenVolume, while one
                    // at 10.01 adds to neither and stays in the remainder.
                    if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
                    {
                        AllVolume += V;
                        if (CurrentState.PrevTick.Bid != 0 && T.Price <= CurrentState.PrevTick.Bid)
                            AtBidVolume += V;
                        if (CurrentState.PrevTick.Ask != 0 && T.Price >= CurrentState.PrevTick.Ask)
                            BetweenVolume += V;
                    }
                    else
                        AllVolume += V;

                    // The current tick becomes the quote for the next one, also across candles,
                    // since PrevTick is part of CurrentState.
                    CurrentState.PrevTick = T;
                }
            }
            // The three totals are clamped at 0 before they are plotted or fed into the EMA.
            AtBidVolume = Math.Max(AtBidVolume, 0);
            BetweenVolume = Math.Max(BetweenVolume, 0);
            AllVolume = Math.Max(AllVolume, 0);

            // On a full recalculation with an empty total-volume series, the EMA is seeded with
            // this candle's volume. Otherwise it moves by EmaMult of the gap: with the default
            // 0.095, an EMA of 1000 and a candle of 2100 give about 1104.8.
            if (FullRecalc && AllVol.XValues.Count == 0)
            {
                CurrentState.lastEMA = AllVolume;
            }
            else
            {
                CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (AllVolume - CurrentState.lastEMA);
            }

            // Points are placed only for candles; otherwise seriesIndex is decremented, though the
            // EMA has already absorbed this volume.
            if (onCandle)
            {
                SetBarPoint(AllVol, xCoord, AllVolume, ColorMid);
                SetBarPoint(AskVol, xCoord, (AtBidVolume + BetweenVolume), ColorAsk);
                SetBarPoint(BidVol, xCoord, AtBidVolume, ColorBid);
                SetLinePoint(LineBid, xCoord, AtBidVolume);
                SetLinePoint(LineAsk, xCoord, BetweenVolume);
                // The mid line is the volume classified as neither side, including trades made
                // without a usable previous quote.
                SetLinePoint(LineMid, xCoord, AllVolume - AtBidVolume - BetweenVolume);
                SetLinePoint(EMA, xCoord, CurrentState.lastEMA);
            }
            else
                seriesIndex--;
        }

        /// <summary>
        /// The lower bound is fixed at 0, and max starts from the total-volume series. With
        /// ScaleMax on, the top is that maximum plus 2%. Otherwise it is the larger of two values:
        /// the maximum of series 3, when that series is visible, and the smaller of six times the
        /// value GetSeriesMinMaxY returned and the maximum plus 2%. For a maximum of 1000 and a
        /// returned 100, that gives min(600, 1020) = 600 unless series 3 peaks higher.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            min = 0;
            double MinY, MaxY;
            MinY = Indicator.GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax, false);
            if (ScaleMax)
            {
                max = max * 1.02;
                return;
            }
            Double MinEMA = Double.MaxValue, MaxEMA = 0;
            if (series[3].Visible)
                GetSeriesMinMaxY(series[3], ref MinEMA, ref MaxEMA, xmin, xmax, false);
            max = Math.Max(MaxEMA, Math.Min(MinY * 6, max * 1.02));
        }

        /// <summary>
        /// Returns null, so this indicator supplies no trace values.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            return null;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // The last total-volume value is shown only when series 0 is visible and has points,
            // and Double.MinValue otherwise.
            ValueToShow[0] = (series.Count > 1 && series[0].Visible && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : Double.MinValue;
            ColorForValueToShow[0] = ID_ColorMid;
        }
    }
}
