using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Shows the symbol's historical events (dividends, earnings, splits) as lettered boxes on the
    /// candles they fall in: above or below the candle, or along the top or bottom of the chart.
    /// </summary>
    [Serializable]
    public class Ind_Events : Indicator
    {
        //------------ Parameters
        public const int ID_Where = 1;
        public const int ID_ShowDividends = 2;
        public const int ID_ShowEarnings = 3;
        public const int ID_ShowSplits = 4;

        // show at combobox
        public const int Where_AboveCandle = 0;
        public const int Where_BelowCandle = 1;
        public const int Where_Top = 2;
        public const int Where_Bottom = 3;

        //-----------Colors
        public const int ID_ColorDividend = 100200;
        public const int ID_ColorEarnings = 100201;
        public const int ID_ColorSplit = 100202;

        /// <summary>
        /// The chart's font, set by the chart before it asks GetMinMaxY for the room the boxes
        /// take; the boxes are one text height of it high.
        /// </summary>
        public Font PassedFont;
        /// <summary>
        /// The area the chart's legend takes at the top left; boxes at the top of the chart are
        /// moved below it where they would overlap it.
        /// </summary>
        public Rectangle LegendRect;

        /// <summary>
        /// Where the boxes are drawn: one of the Where_ constants.
        /// </summary>
        public int Where
        {
            get { return ParamValues[ID_Where].IntValue; }
        }

        /// <summary>
        /// next is the index of the first event not yet placed; prevDate is the last day (as
        /// HistQuote.QuoteDate) covered by the candles seen so far.
        /// </summary>
        private struct State
        {
            public int next;
            public int prevDate;
            public bool started;
        }

        /// <summary>
        /// One event placed on a candle; Stack counts the events already placed on that candle,
        /// so boxes on one candle are drawn side by side outward.
        /// </summary>
        private struct EventMark
        {
            public double xCoord;
            public double High;
            public double Low;
            public int Stack;
            public HistEvent Event;
        }

        private State SavedState;
        private State CurrentState;
        private int SavedCount;
        private HistEvent[] Events = new HistEvent[0];
        private List<EventMark> Marks = new List<EventMark>();
        // The mark drawn in each of DetectRects, in the same order.
        private List<EventMark> DetectMarks = new List<EventMark>();

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "Events";
                hdr.Name = "Events";
                hdr.ShortName = "Evt";
                hdr.CompiledType = typeof(Ind_Events);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.Description = "Events - shows the symbol's historical dividends (D), earnings (E) and splits (S) on the candles they fall in.";
                hdr.CanBeUsedInPaintbar = false;
                return hdr;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnlyOnMain; }
        }

        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.HistOnly; }
        }

        public Ind_Events()
        {
            IndParamCollection pars = new IndParamCollection();
            IndComboItem[] whereItems = new IndComboItem[]
            {
                new IndComboItem(Where_AboveCandle, "Above Candle"),
                new IndComboItem(Where_BelowCandle, "Below Candle"),
                new IndComboItem(Where_Top, "Top of Chart"),
                new IndComboItem(Where_Bottom, "Bottom of Chart"),
            };
            pars.Add(IndParamDef.NewComboBoxParam(ID_Where, "Show Events on", Where_Bottom, whereItems));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowDividends, "Dividends", 1));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowEarnings, "Earnings", 1));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowSplits, "Splits", 1));
            pars.Add(IndParamDef.NewColorParam(ID_ColorDividend, "Dividends", Color.Empty, false));
            pars.Add(IndParamDef.NewColorParam(ID_ColorEarnings, "Earnings", Color.Empty, false));
            pars.Add(IndParamDef.NewColorParam(ID_ColorSplit, "Splits", Color.Empty, false));

            // The boxes have no value and keep their own room on the axis, so the scale and
            // current-value choices are hidden.
            pars[IndParamDef.ID_AdjustScale].HideParam = true;
            pars[IndParamDef.ID_ShowCurrentValue].HideParam = true;

            this.ParamDefinitions = pars;

            ValueToShow = new double[0];
            ColorForValueToShow = new int[0];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{0}", CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("^^Evt"); }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }

        protected override void SetValues()
        {
        }

        /// <summary>
        /// Takes the shown kinds of PassedHistEvents, oldest first, and forgets the placed marks.
        /// </summary>
        public override void ClearState()
        {
            Events = (PassedHistEvents ?? new HistEvent[0]).Where(e => Shows(e.EventType)).OrderBy(e => e.EventDate).ToArray();
            Marks = new List<EventMark>();
            SavedCount = 0;
            CurrentState.next = 0;
            CurrentState.prevDate = 0;
            CurrentState.started = false;
        }

        protected override void RestoreState()
        {
            // Drops the marks of the still-forming candle, which the incremental pass places again.
            if (Marks.Count > SavedCount)
                Marks.RemoveRange(SavedCount, Marks.Count - SavedCount);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedCount = Marks.Count;
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        private bool Shows(HistEvent.HistEventType type)
        {
            switch (type)
            {
                case HistEvent.HistEventType.Dividend: return ParamValues[ID_ShowDividends].BooleanValue;
                case HistEvent.HistEventType.Earnings: return ParamValues[ID_ShowEarnings].BooleanValue;
                case HistEvent.HistEventType.Split: return ParamValues[ID_ShowSplits].BooleanValue;
            }
            return false;
        }

        // The day (as HistQuote.QuoteDate) of quote i of the candle, or of the candle itself when
        // there are no quotes.
        private int CandleDate(ChartCandle candle, int i)
        {
            if (PassedHistQuotes != null && PassedHistQuotes.Length > 0)
                return PassedHistQuotes[Math.Max(0, Math.Min(i, PassedHistQuotes.Length - 1))].QuoteDate;
            return (int)(candle.OrigTimestamp / TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// Places every event dated after the previous candle's last day up to this candle's last
        /// day on this candle, so events on days without quotes (e.g. a weekend) go to the next
        /// candle. Events before the first candle's first day are not shown.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (!onCandle) return;

            int lastDate = CandleDate(candle, candle.LastCandleTick);
            if (!CurrentState.started)
            {
                CurrentState.prevDate = CandleDate(candle, candle.FirstCandleTick) - 1;
                CurrentState.started = true;
            }

            int stack = 0;
            while (CurrentState.next < Events.Length && Events[CurrentState.next].EventDate <= lastDate)
            {
                HistEvent e = Events[CurrentState.next];
                CurrentState.next++;
                if (e.EventDate <= CurrentState.prevDate)
                    continue;
                Marks.Add(new EventMark { xCoord = xCoord, High = candle.High, Low = candle.Low, Stack = stack++, Event = e });
            }
            CurrentState.prevDate = lastDate;
        }

        private static string Letter(HistEvent.HistEventType type)
        {
            switch (type)
            {
                case HistEvent.HistEventType.Dividend: return "D";
                case HistEvent.HistEventType.Earnings: return "E";
                case HistEvent.HistEventType.Split: return "S";
            }
            return "";
        }

        private int ColorID(HistEvent.HistEventType type)
        {
            switch (type)
            {
                case HistEvent.HistEventType.Earnings: return ID_ColorEarnings;
                case HistEvent.HistEventType.Split: return ID_ColorSplit;
            }
            return ID_ColorDividend;
        }

        // Side of a box in pixels: one text height of the chart's font plus a pixel each side.
        private int BoxSize(Graphics3D g)
        {
            float h = PassedFont != null ? PassedFont.GetHeight() : (g != null ? g.TextHeight("D") : 12);
            return (int)Math.Ceiling(h) + 2;
        }

        // The box of mark m, sz pixels square, in the rectangle R of the chart.
        private Rectangle MarkRect(EventMark m, int sz, Rectangle R)
        {
            int x = XAxis.CalcXPosValue(m.xCoord) - sz / 2;
            int step = sz + 1;
            int top;
            switch (Where)
            {
                case Where_AboveCandle:
                case Where_BelowCandle:
                    // The candle's top and bottom on screen; on an inverted axis the values are
                    // negated, so the low is the one drawn on top.
                    int y1 = YAxis.CalcYPosValue(ShouldInvert ? -m.High : m.High);
                    int y2 = YAxis.CalcYPosValue(ShouldInvert ? -m.Low : m.Low);
                    if (Where == Where_AboveCandle)
                        top = Math.Min(y1, y2) - 3 - (m.Stack + 1) * step;
                    else
                        top = Math.Max(y1, y2) + 3 + m.Stack * step;
                    break;
                case Where_Top:
                    top = R.Top + 2 + m.Stack * step;
                    // A box under the legend is moved down below it.
                    if (x < LegendRect.Right && x + sz > LegendRect.Left && top < LegendRect.Bottom)
                        top = LegendRect.Bottom + 2 + m.Stack * step;
                    break;
                default:
                    top = R.Bottom - 2 - (m.Stack + 1) * step;
                    break;
            }
            return new Rectangle(x, top, sz, sz);
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
        {
            DetectRects.Clear();
            DetectMarks.Clear();
            DetectRectLayer = Indicator.Layer.Shape;
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return false;

            int sz = BoxSize(g);
            double XMin = XAxis.Minimum;
            double XMax = XAxis.Maximum;
            g.Pen.Visible = false;
            foreach (EventMark m in Marks)
            {
                if (m.xCoord < XMin || m.xCoord > XMax)
                    continue;
                Rectangle r = MarkRect(m, sz, CRect);
                string s = Letter(m.Event.EventType);
                Color c = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ColorID(m.Event.EventType)].ColorValue.GetColor(Parent.ColorSetID);

                // A box in the event's colour with its letter in the chart background colour.
                g.Brush.Color = c;
                g.Rectangle(r);
                g.Font.Color = Parent.ChartBackgroundColor;
                g.TextOut(r.Left + (sz - Convert.ToInt32(g.TextWidth(s))) / 2, r.Top + 1, s);

                DetectRects.Add(r);
                DetectMarks.Add(m);
            }
            g.Pen.Visible = true;

            // never take control from chart
            return false;
        }

        public override bool Detect(Indicator.Layer layer, List<Series> series, int x, int y)
        {
            if (layer != DetectRectLayer) return false;

            HintToShow = "";
            for (int i = 0; i < DetectRects.Count; i++)
            {
                if (!DetectRects[i].Contains(x, y))
                    continue;
                HistEvent e = DetectMarks[i].Event;
                StringBuilder text = new StringBuilder();
                text.Append("<b>").Append(e.EventType.ToString()).Append("</b> ");
                text.Append(e.EventDateTime.ToString("d", CultureInfo.CurrentCulture)).Append(": ");
                text.Append(e.EventValue.ToString("0.####", CultureInfo.CurrentCulture));
                HintToShow = text.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the chart the room the boxes need, in pixels: for boxes at the candles, the top
        /// and bottom pixel of the boxes shown between xmin and xmax; for boxes along the top or
        /// bottom of the chart, 0 and the height of the highest stack. Nothing is given when no
        /// box is shown.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;
            if (XAxis == null || YAxis == null) return;

            int sz = BoxSize(null);
            int stacks = 0;
            foreach (EventMark m in Marks)
            {
                if (m.xCoord < xmin || m.xCoord > xmax)
                    continue;
                stacks = Math.Max(stacks, m.Stack + 1);
                if (Where == Where_AboveCandle || Where == Where_BelowCandle)
                {
                    Rectangle r = MarkRect(m, sz, Rectangle.Empty);
                    min = Math.Min(min, r.Top);
                    max = Math.Max(max, r.Bottom);
                }
            }
            if (stacks > 0 && (Where == Where_Top || Where == Where_Bottom))
            {
                min = Math.Min(min, 0);
                max = Math.Max(max, 4 + stacks * (sz + 1));
            }
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            return null;
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // One small square per kind of event, in its colour.
            g.Pen.Visible = false;
            int w = Math.Max(1, R.Width / 3);
            int[] ids = { ID_ColorDividend, ID_ColorEarnings, ID_ColorSplit };
            for (int i = 0; i < ids.Length; i++)
            {
                g.Brush.Color = ParamValues[ids[i]].ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left + i * w, R.Top + 2, R.Left + (i + 1) * w - 1, R.Bottom - 2);
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
