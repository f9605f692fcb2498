namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using PRIRONOR.Shared;
    using Steema.TeeChart.Styles;

    /// <summary>
    /// Opening range: the high and low of the first Minutes of each session, drawn as two lines
    /// from the session start to the session's last candle; they restart at each new day.
    /// </summary>
    [Serializable]
    public class Ind_OpeningRange : Indicator
    {
        public const int ID_Minutes = 1;
        public const int ID_ColorHigh = 100200;
        public const int ID_ColorLow = 100201;

        private State SavedState;
        private State CurrentState;

        private Steema.TeeChart.Styles.FastLine HighSeries;
        private Steema.TeeChart.Styles.FastLine LowSeries;

        private long RangeTicks;

        /// <summary>
        /// off is the current index into PassedOffsets; SessionStart (in ticks, like
        /// ChartCandle.OrigTimestamp) is where the current session's range starts; HasRange is
        /// false until a candle of the range has been seen.
        /// </summary>
        private struct State
        {
            public int off;
            public bool Started;
            public long Day;
            public long SessionStart;
            public double High;
            public double Low;
            public bool HasRange;
        };

        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                return new IndFileHeader
                {
                    ID = "OpeningRange",
                    Name = "Opening Range",
                    ShortName = "OR",
                    CompiledType = typeof(Ind_OpeningRange),
                    Version = new Version(1, 0, 0, 0),
                    Description = "Opening Range - the high and the low of the first minutes of each trading session, extended across the rest of the session. A break of the range is often taken as the direction of the day.",
                    ValueNames = new List<string>() { "High", "Low" }
                };
            }
        }

        public new static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnlyOnMain;
            }
        }

        public new static IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public Ind_OpeningRange()
        {
            IndParamCollection temp = new IndParamCollection();

            temp.Add(IndParamDef.NewIntegerSpinParam(ID_Minutes, "Minutes", 1, 1440, 30, 1, "12345678"));
            temp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorHigh, "High", Color.Empty));
            temp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLow, "Low", Color.Empty));

            ParamDefinitions = temp;

            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return ParamValues[ID_Minutes].IntValue.ToString();
        }

        protected override void SetValues()
        {
            RangeTicks = ParamValues[ID_Minutes].IntValue * TimeSpan.TicksPerMinute;

            HighSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            LowSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
            // Zero values are not drawn, so the lines break between one session's range and the
            // next one's.
            HighSeries.ShowZeros = false;
            LowSeries.ShowZeros = false;

            SetColorThicknessStyle(HighSeries, ID_ColorHigh, false);
            SetColorThicknessStyle(LowSeries, ID_ColorLow, false);
        }

        public override void ClearState()
        {
            CurrentState.off = 0;
            CurrentState.Started = false;
            CurrentState.Day = 0;
            CurrentState.SessionStart = 0;
            CurrentState.High = 0;
            CurrentState.Low = 0;
            CurrentState.HasRange = false;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // The range is taken from each session's start, so no warm-up bars are needed.
            return 0;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // A bar with no candle does not use an index in the series, so the base class's
            // counter is moved back.
            if (!onCandle)
            {
                seriesIndex--;
                return;
            }

            bool newSession = !CurrentState.Started;
            if (PassedOffsets != null && PassedOffsets.Length > 0)
            {
                // Candle timestamps are scaled by 10000 to match ChartTo. The loop moves past
                // every finished segment, and a segment that starts a day starts a new session.
                while (CurrentState.off < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.off].ChartTo)
                {
                    CurrentState.off++;
                    if (CurrentState.off < PassedOffsets.Length && PassedOffsets[CurrentState.off].StartDay)
                        newSession = true;
                }
                if (newSession)
                {
                    // The regular session start of the segment the candle falls in; the last
                    // segment is used for candles past the end of the offsets.
                    int o = Math.Min(CurrentState.off, PassedOffsets.Length - 1);
                    CurrentState.SessionStart = PassedOffsets[o].OrigSessionStart;
                }
            }
            else
            {
                // Without session offsets, each calendar day is a session that starts at its
                // first candle.
                long day = candle.OrigTimestamp / TimeSpan.TicksPerDay;
                if (day != CurrentState.Day)
                {
                    newSession = true;
                    CurrentState.Day = day;
                    CurrentState.SessionStart = candle.OrigTimestamp;
                }
            }

            if (newSession)
            {
                CurrentState.Started = true;
                CurrentState.HasRange = false;
            }

            // Candles starting within Minutes of the session start widen the range. Example: with
            // 30 minutes and a 9:30 start, the candles from 9:30 to 9:59 count.
            if (candle.OrigTimestamp >= CurrentState.SessionStart && candle.OrigTimestamp < CurrentState.SessionStart + RangeTicks)
            {
                if (!CurrentState.HasRange)
                {
                    CurrentState.High = candle.High;
                    CurrentState.Low = candle.Low;
                    CurrentState.HasRange = true;
                }
                else
                {
                    CurrentState.High = Math.Max(CurrentState.High, candle.High);
                    CurrentState.Low = Math.Min(CurrentState.Low, candle.Low);
                }
            }

            // Before the session's range has begun (e.g. pre-market) nothing is shown.
            if (CurrentState.HasRange)
            {
                SetLinePoint(HighSeries, xCoord, CurrentState.High);
                SetLinePoint(LowSeries, xCoord, CurrentState.Low);
            }
            else
            {
                SetLinePoint(HighSeries, xCoord, 0);
                SetLinePoint(LowSeries, xCoord, 0);
            }
        }

        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;
            // The legend draws two thin bars: the high colour at the top and the low colour at
            // the bottom.
            ParVal aParVal = ParamValues[ID_ColorHigh];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + 1, R.Right, R.Top + 3);

            aParVal = ParamValues[ID_ColorLow];
            g.Brush.Color = aParVal.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 3, R.Right, R.Bottom - 1);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorHigh;
            ValueToShow[1] = ((series.Count > 1) && (series[1].Count > 0)) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorLow;
        }
    }
}
