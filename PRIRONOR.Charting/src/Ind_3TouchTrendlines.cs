/*
 * Finds trendlines that touch three price extremes and draws them on the main chart. Recalculate
 * passes every candle except the latest into minmaxlist.addpoint. addpoint keeps a sliding window
 * of recent candles and builds two-anchor lines from earlier candles to the new one. A line gains
 * a third anchor when a later low or high lands within the sensitivity, and it ends at the first
 * candle whose close crosses it. GetTraceValues and _drawCustomAfterSeries both read the three-
 * and four-anchor lists. Drawing also records screen segments, so Detect tests hits against the
 * most recent draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Drawing;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using PRIRONOR.Util;
using System.Globalization;

namespace PRIRONOR.Charting
{
	//*************************************
	//IMPORTANT: this attribute MUST be set to prohibit AutoComplete from trying
	//to edit the number parameters into the formula that the user types.
	//If you forget to set this attribute, AutoComplete *will* behave oddly
	//*************************************
	[Serializable]
	[MTNoAutoComplete]
	public class Ind_3TouchTrendlines : Indicator
	{
        public const int ID_Error = 1;
        public const int ID_PointPercent = 2;
        public const int ID_MaxLength = 3;
        public const int ID_MinLength = 4;
        public const int ID_Spacer = 5;
        public const int ID_ShowTouches = 6;
        public const int ID_Lookback = 7;
        public const int ID_ShowOnlyUnbroken = 8;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader hdr = new IndFileHeader();
				hdr.ID             = "3TouchTrendlines";
				hdr.Name           = "3 Touch Trendlines";
				hdr.ShortName      = "3TT";
				hdr.CompiledType   = typeof(Ind_3TouchTrendlines);
				hdr.Version        = new Version(1, 0, 0, 0);
				hdr.Description    = "3 Touch Trendlines - generates all possible "
				                   + "trendlines that are defined by 3 points on the chart, "
                                   + "within the parameters specified.";
				hdr.CanBeUsedInPaintbar = false;
				return hdr;
			}
		}

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }


        /// <summary>
        /// Screen segments from the last draw, cleared at the start of each draw; Detect hit-tests
        /// against them.
        /// </summary>
        List<ScreenLine> ScreenLines = new List<ScreenLine>();

		/// <summary>
		/// Defaults are sensitivity 0.01 in points mode, anchor spacing 2 to 10, a lookback of 2000
		/// bars, anchors shown and all lines shown. The spacer entries reuse ID_Spacer and carry no
		/// value.
		/// </summary>
		public Ind_3TouchTrendlines()
		{
			// Item 0 is percent mode and item 1 is points mode; SetValues treats only 0 as
			// percent.
			IndComboItem[] combopercent = new IndComboItem[]
			{
				new IndComboItem(0, "Percent"), new IndComboItem(1, "Points")
			};

			// SetValues maps item 1 to 200 bars and item 2 to 2000 bars; item 0 means no limit.
			IndComboItem[] comboLookbackItems = new IndComboItem[]
			{
				new IndComboItem(0, "All"),
				new IndComboItem(1, "200 bars"),
				new IndComboItem(2, "2000 bars")
			};

			IndParamCollection pColl = new IndParamCollection();
			pColl.Add(IndParamDef.NewFloatSpinParam(ID_Error, "Sensitivity", 0f, 2147483647, 0.01f, 0.01f, "1234567"));
            pColl.Add(IndParamDef.NewComboBoxParam(ID_PointPercent, "", 1, combopercent));
			pColl.Add(IndParamDef.NewIntegerSpinParam(ID_MinLength, "Min Anchor Spacing", 1, 50, 2, 1, "12345678"));
			pColl.Add(IndParamDef.NewMiscParam(ID_Spacer, 0f));
			pColl.Add(IndParamDef.NewIntegerSpinParam(ID_MaxLength, "Max Anchor Spacing", 1, 50, 10, 1, "12345678"));
			pColl.Add(IndParamDef.NewMiscParam(ID_Spacer, 0f));
			pColl.Add(IndParamDef.NewComboBoxParam(ID_Lookback, "Lookback Period", 2, comboLookbackItems));
			pColl.Add(IndParamDef.NewMiscParam(ID_Spacer, 0f));
			pColl.Add(IndParamDef.NewCheckBoxParam(ID_ShowTouches, "Show Anchors", 1));
			pColl.Add(IndParamDef.NewMiscParam(ID_Spacer, 0f));
			pColl.Add(IndParamDef.NewCheckBoxParam(ID_ShowOnlyUnbroken, "Show Only Unbroken", 0));
			pColl.Add(IndParamDef.NewMiscParam(ID_Spacer, 0f));

            pColl.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", Color.Empty, 0, DashStyle.Solid, false));
            pColl.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", Color.Empty, 0, DashStyle.Solid, false));
            pColl[100002].HideParam = true;
			this.ParamDefinitions = pColl;

			this.ValueToShow = null;
			this.ColorForValueToShow = null;
		}

		public override string LongNameWithParams
		{
			get { return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name); }
		}
        
        public override string ShortNameWithParams
        {
            get { return string.Format("^^3TT({0})", this.ParamsString()); }
        }

		/// <summary>
		/// Builds "min,max,error" and adds % only in percent mode. For example, min 2, max 10 and
		/// error 0.5 in percent mode give "2,10,0.5%"; in points mode they give "2,10,0.5".
		/// </summary>
		public override string ParamsString(CultureInfo culture = null)
		{
            culture = culture ?? CultureInfo.CurrentCulture;
            string percent = string.Format("{0}{1}", this.ParamValues[ID_Error].FloatValue.ToString("##0.####", culture), this.ParamValues[ID_PointPercent].IntValue != 0 ? "" : "%");
            return string.Format("{0},{1},{2}", this.ParamValues[ID_MinLength].IntValue.ToString(), this.ParamValues[ID_MaxLength].IntValue.ToString(), percent);
        }

        /// <summary>
        /// Copies of the parameter values, filled by SetValues. ClearState reads them to build
        /// TheLines, so SetValues has to run first.
        /// </summary>
        int maxlength, minlength, lookback;
        double errorval;
        bool percent, ShowAnchors, ShowOnlyUnbroken;
        protected override void SetValues()
        {
            minlength = ParamValues[ID_MinLength].IntValue;
            maxlength = ParamValues[ID_MaxLength].IntValue;
            errorval = ParamValues[ID_Error].FloatValue;
            // Combo item 0 selects percent tolerance, and any other item selects an absolute price
            // tolerance.
            percent = ParamValues[ID_PointPercent].IntValue == 0 ? true : false;
            ShowAnchors = ParamValues[ID_ShowTouches].IntValue == 1;
            ShowOnlyUnbroken = ParamValues[ID_ShowOnlyUnbroken].IntValue == 1;
            lookback = ParamValues[ID_Lookback].IntValue;
            // The combo index becomes a bar count: 1 gives 200, 2 gives 2000, and anything else
            // gives 0, which means start from the first candle.
            lookback = lookback == 1 ? 200 : lookback == 2 ? 2000 : 0;
            // Show Only Unbroken overrides the chosen lookback with a fixed 1000 bars.
            if (ShowOnlyUnbroken) lookback = 1000;
        }

        /// <summary>
        /// Holds the candle window and the three line lists. ClearState replaces it on each full
        /// recalculation.
        /// </summary>
        minmaxlist TheLines;
        class minmaxlist //Container Class
        {
            /// <summary>
            /// Circular window of recent candle extremes, sized maxlen*2+1. For example, maxlen 10
            /// gives 21 slots, and once full, each new point pushes out the oldest.
            /// </summary>
            minmax[] mmarray;
            int mmlen = 0;
            int maxlen, minlen;
            double errorval;
            bool percent;
            /// <summary>
            /// X-axis units per candle. With a timestamp axis it is the candle interval, and it is
            /// used for the minimum-spacing test in line.matches.
            /// </summary>
            public long interval;
            /// <summary>
            /// Lines with two anchors that wait for a third touch. A line moves to threelines when
            /// matched, and it is dropped when a point breaks it or when its first anchor leaves
            /// the window.
            /// </summary>
            public List<line> twolines;
            /// <summary>
            /// Three-anchor lines that nothing has crossed yet; these are drawn out to the right
            /// edge of the axis.
            /// </summary>
            public List<line> threelines;
            /// <summary>
            /// Three-anchor lines ended by a candle whose close crossed them; that candle is stored
            /// as the fourth anchor.
            /// </summary>
            public List<line> fourlines;

            public minmaxlist(int _minlen, int _maxlen, double _errorval, bool _percent)
            {
                maxlen = _maxlen;
                minlen = _minlen;
                errorval = _errorval;
                // A zero sensitivity becomes 0.000001 so the match test still has a small nonzero
                // tolerance.
                if (errorval == 0) errorval = 0.000001;
                percent = _percent;
                mmarray = new minmax[_maxlen * 2 + 1];
                mmlen = 0;
                twolines = new List<line>();
                threelines = new List<line>();
                fourlines = new List<line>();
            }

            /// <summary>
            /// Adds one candle and updates every list in a fixed order: evict the oldest point,
            /// test pending two-anchor lines, create new two-anchor lines ending at this point,
            /// then test three-anchor lines. New lines are created only after the match test, so a
            /// line is never matched against its own second anchor.
            /// </summary>
            public void addpoint(minmax point)
            {
                long preremoveX = -1;
                // When the window is full, it shifts left by one and the new point takes the last
                // slot. The X of the dropped point is kept so lines anchored there can be removed.
                if (mmlen == mmarray.Length)
                {
                    preremoveX = mmarray[0].ChartX;
                    Array.Copy(mmarray, 1, mmarray, 0, mmlen - 1);
                    mmarray[mmlen - 1] = point;
                }
                else
                {
                    mmlen++;
                    mmarray[mmlen - 1] = point;
                }

                if (preremoveX > -1)
                {
                    // A two-anchor line whose first anchor has left the window can no longer be
                    // extended, so it is discarded.
                    for (int i = twolines.Count - 1; i >= 0; i--)
                        if (twolines[i].anchors[0].ChartX == preremoveX)
                            twolines.RemoveAt(i);
                }

                // Walks backwards so RemoveAt does not skip entries. A match copies the point into
                // the third anchor and moves the line to threelines.
                for (int i = twolines.Count - 1; i >= 0; i--)
                {
                    char mat = twolines[i].matches(point, errorval, percent);
                    if (mat == 'M')
                    {
                        line l = twolines[i];
                        l.anchors[2] = point;
                        l.numanchors = 3;
                        threelines.Add(l);
                        twolines.RemoveAt(i);
                    }
                    else if (mat == 'B')
                    {
                        twolines.RemoveAt(i);
                    }
                }

                // Pairs the new point, at index mmlen-1, with earlier points between minlen and
                // maxlen slots back. For example, with minlen 2, maxlen 10 and a full window of
                // 21, n runs from 10 to 18.
                for (int n = Math.Max(mmlen - 1 - maxlen, 0); n < mmlen - minlen; n++)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // Small flat-price tolerance equal to the high divided by 200000. For
                        // example, a high of 100 gives 0.0005.
                        double errorpointers = point.high / 200000;

                        // The i==0 case is a bottom line, built only when the earlier low is
                        // clearly below the new low, so bottom lines slope upward.
                        if (i == 0 && mmarray[n].low >= point.low - errorpointers)
                            continue;
                        // The i==1 case is a top line, built only when the earlier high is clearly
                        // above the new high, so top lines slope downward.
                        if (i == 1 && mmarray[n].high <= point.high + errorpointers)
                            continue;

                        // The candidate is kept only if no candle between its two anchors reaches
                        // across it, whether by wick or by close.
                        bool breaks = true;
                        line newline = new line(mmarray[n], point, i == 0, minlen, interval);
                        for (int j = n + 1; j < mmlen - 1; j++)
                        {
                            if (newline.broken(mmarray[j]) != '-')
                            {
                                breaks = false;
                                break;
                            }
                        }
                        if (breaks)
                        {
                            twolines.Add(newline);
                        }
                    }
                }

                // A three-anchor line ends at the first later candle that reaches across it. If
                // only the wick crosses, the line is dropped. If the close crosses, the line gets
                // a fourth anchor and moves to fourlines.
                for (int j = threelines.Count - 1; j >= 0; j--)
                {
                    line l = threelines[j];
                    char chk = l.broken(point);
                    if (chk != '-')
                    {
                        threelines.RemoveAt(j);
                        if (chk == 'V')
                        {
                            l.anchors[3] = point;
                            l.numanchors = 4;
                            fourlines.Add(l);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// One candle reduced to its window index, X position on the chart, high, low and close.
        /// </summary>
        struct minmax
        {
            public int candlenum;
            /// <summary>
            /// The candle timestamp when the interval is above 1, otherwise the candle index. All
            /// slopes and spacings are measured in this unit.
            /// </summary>
            public long ChartX;
            public double high, low, close;
            public minmax(int cnum, long x, double h, double l, double c)
            {
                candlenum = cnum;
                ChartX = x;
                high = h;
                low = l;
                close = c;
            }
        }

        /// <summary>
        /// A straight line y = A*x + B through the lows of its anchors for a bottom line, or
        /// through the highs for a top line.
        /// </summary>
        class line
        {
            /// <summary>
            /// Anchors in order: the two defining points, the matched third touch, and the candle
            /// that ended the line. numanchors says how many are set.
            /// </summary>
            public minmax[] anchors = new minmax[4];
            public int numanchors = 2;
            public double A;
            public double B;
            public bool bottom;
            public int minlength;
            public long interval;
            public line(minmax mmfrom, minmax mmto, bool _bottom, int _minlength, long _interval)
            {
                minlength = _minlength;
                interval = _interval;
                numanchors = 2;
                anchors[0] = mmfrom;
                anchors[1] = mmto;
                bottom = _bottom;
                double v1 = bottom ? anchors[0].low : anchors[0].high;
                double v2 = bottom ? anchors[1].low : anchors[1].high;
                // Slope between the first two anchors. For example, lows of 10 at x=0 and 20 at
                // x=5 give A=2 and B=10.
                A = (v2 - v1) / ((double)(anchors[1].ChartX - anchors[0].ChartX));
                B = v1 - A * anchors[0].ChartX;
            }

            /// <summary>
            /// Reports how candle C relates to the line. It returns '-' when the candle does not
            /// reach across, or when C is at or before the first anchor or is the third anchor. For
            /// a bottom line, it returns 'V' when the close is below the line, and 'B' when only
            /// the low is below it. Top lines mirror this using the high.
            /// </summary>
            public char broken(minmax C) //'-'=NoBreak, 'B'=Break, 'V'=Valid
            {
                long x = C.ChartX;
                if (x <= anchors[0].ChartX) return '-';
                else if (numanchors == 3 && x == anchors[2].ChartX) return '-';
                double y = A * x + B;
                if (bottom)
                {
                    if (y > C.low)
                    {
                        if (y > C.close)
                            return 'V';
                        else
                            return 'B';
                    }
                }
                else
                {
                    if (y < C.high)
                    {
                        if (y < C.close)
                            return 'V';
                        else
                            return 'B';
                    }
                }
                return '-';
            }

            /// <summary>
            /// Tests a candidate third touch. It returns 'M' when the point is far enough past the
            /// second anchor and its low or high is within the tolerance of the projected line
            /// value. Otherwise it returns 'B' if the point reaches across the line and '-' if it
            /// does not.
            /// </summary>
            public char matches(minmax point, double error, bool percent) //M=Match, B=Break, '-'=NoAction
            {
                double y = A * point.ChartX + B;
                double intobr = bottom ? point.low : point.high;
                // Spacing is measured in X units. For example, minlength 3 on a 60-unit interval
                // needs at least 180 units after the second anchor. A minlength of 1 skips the
                // spacing check.
                if (minlength == 1 || point.ChartX - anchors[1].ChartX >= minlength * interval)
                {
                    if (percent)
                    {
                        // Percent tolerance scales with price. For example, a low of 100 and an
                        // error of 0.5 accept a projected value within 0.5.
                        if (Math.Abs(y - intobr) <= intobr * error / 100)
                            return 'M';
                    }
                    else
                    {
                        if (Math.Abs(y - intobr) <= error)
                            return 'M';
                    }
                }

                if (bottom)
                {
                    return y > point.low ? 'B' : '-';
                }
                else
                {
                    return y < point.high ? 'B' : '-';
                }
            }
        }

        /// <summary>
        /// Only the index of the last candle fed to addpoint is saved and restored; the line lists
        /// live in TheLines.
        /// </summary>
        struct State
		{
			public int LastCandle;
		}
		State SavedState;
		State CurrentState;

        public override void ClearState()
        {
            // Builds an empty container from the values set by SetValues. A LastCandle of -1 means
            // the next feed starts at candle 0.
            TheLines = new minmaxlist(this.minlength, this.maxlength, this.errorval, this.percent);
            CurrentState.LastCandle = -1;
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
        /// Left empty; all calculation happens in Recalculate through addpoint.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            return;
        }

        /// <summary>
        /// Returns the projected value of each drawn line at XCoord, skipping lines that have not
        /// started yet and four-anchor lines that have already ended. It returns null when no line
        /// covers XCoord.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            List<TraceValue> tvs = new List<TraceValue>();
            // Three-anchor lines come first in index order, then four-anchor lines. Show Only
            // Unbroken cuts the count so the four-anchor lines are never reached.
            int maxn = ShowOnlyUnbroken ? TheLines.threelines.Count : TheLines.threelines.Count + TheLines.fourlines.Count;
            int cntthree = TheLines.threelines.Count;
            for (int i = 0; i < maxn; i++)
            {
                line l = i < cntthree ? TheLines.threelines[i] : TheLines.fourlines[i - cntthree];
                double y = XCoord * l.A + l.B;
                if (XCoord < l.anchors[0].ChartX) continue;
                if (l.numanchors == 4 && XCoord > l.anchors[3].ChartX) continue;
                var param = l.bottom ? ParamValues[ID_ColorThickBot] : ParamValues[ID_ColorThickTop];
                tvs.Add(new TraceValue(y, IsForScan ? Color.Black : param.ColorValue.GetColor(Parent.ColorSetID)));
            }

            if (tvs.Count == 0) return null;
            return tvs.ToArray();
        }

        /// <summary>
        /// Hit-tests only the line layer, and only against the segments from the last draw; any
        /// exception counts as a miss.
        /// </summary>
        public override bool Detect(Layer layer, List<Series> series, int x, int y)
        {
            if (layer != Layer.Line) return false;

            try
            {
                foreach (ScreenLine l in ScreenLines)
                {
                    // Only the horizontal span is checked here; the vertical band and the distance
                    // test follow.
                    if (x < l.x1 || x > l.x2) continue;
                    if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9) continue;

                    double dist = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2, true);
                    // A hit is a point within 9 pixels of a drawn segment, also inside the
                    // segment's bounding box widened by 9 pixels up and down.
                    if (dist <= 9) return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        struct ScreenLine
        {
            public int x1, y1, x2, y2;
            public ScreenLine(int _x1, int _y1, int _x2, int _y2)
            {
                x1 = _x1; y1 = _y1; x2 = _x2; y2 = _y2;
            }
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            return _drawCustomAfterSeries(g, series, CRect, align, false);
        }
        /// <summary>
        /// Draws each line from its first anchor either to the axis maximum, while it has three
        /// anchors, or to its ending candle. Anchors are optionally circled. On an exception it
        /// retries once with isRetry set, and a second failure is logged with the list counts
        /// instead of being thrown.
        /// </summary>
        public bool _drawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align, bool isRetry)
        {
            if (IsForScan) return false;

            int curn = -1;
            try
            {
                ScreenLines.Clear();

                if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                    return false;

                // When the chart is inverted, the top and bottom styles swap so that each line
                // keeps the color that matches its screen position.
                var paramTop = Inverted ? ParamValues[ID_ColorThickBot] : ParamValues[ID_ColorThickTop];
                var paramBtm = Inverted ? ParamValues[ID_ColorThickTop] : ParamValues[ID_ColorThickBot];

                using (Pen penT = new Pen(UseColorHighlight ? SettingsSelectedColor : paramTop.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(paramTop.ExtraIntValue)))
                using (Pen penB = new Pen(UseColorHighlight ? SettingsSelectedColor : paramBtm.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(paramBtm.ExtraIntValue)))
                using (SolidBrush b = new SolidBrush(ChartColors.Back1))
                {
                    // Element 2 of the color, style and thickness values is used as the dash
                    // style.
                    MTUtil.SetLineStyle(penT, (DashStyle)paramTop.Values[2].Int);
                    MTUtil.SetLineStyle(penB, (DashStyle)paramBtm.Values[2].Int);

                    // Anchor radius is half the pen width plus one, rounded. For example, a
                    // 2-pixel pen gives 2, which makes a 6-pixel circle.
                    int anchorsizeT = System.Convert.ToInt32((penT.Width / 2.0f) + 1), anchorsizeB = System.Convert.ToInt32((penB.Width / 2.0f) + 1);
                    Graphics g2 = g.GDIplusCanvas;
                    int maxn = ShowOnlyUnbroken ? TheLines.threelines.Count : TheLines.threelines.Count + TheLines.fourlines.Count;
                    int cntthree = TheLines.threelines.Count;

                    for (int i = 0; i < maxn; i++)
                    {
                        curn = i;
                        line l = i < cntthree ? TheLines.threelines[i] : TheLines.fourlines[i - cntthree];
                        int x0 = XAxis.CalcXPosValue(l.anchors[0].ChartX);
                        // A line that starts right of the plot area cannot be visible, so it is
                        // skipped.
                        if (x0 > CRect.Right) continue;
                        int y0 = YAxis.CalcYPosValue(l.bottom ? l.anchors[0].low : l.anchors[0].high);

                        int x1 = XAxis.CalcXPosValue(l.anchors[1].ChartX);
                        int y1 = YAxis.CalcYPosValue(l.bottom ? l.anchors[1].low : l.anchors[1].high);

                        int x2 = XAxis.CalcXPosValue(l.anchors[2].ChartX);
                        int y2 = YAxis.CalcYPosValue(l.bottom ? l.anchors[2].low : l.anchors[2].high);

                        int x3, y3;
                        if (l.numanchors == 3)
                        {
                            // A line with three anchors is still open, so it is extended to the
                            // right end of the X axis using its own equation.
                            x3 = XAxis.CalcXPosValue(XAxis.Maximum);
                            y3 = YAxis.CalcYPosValue(l.A * XAxis.Maximum + l.B);
                        }
                        else
                        {
                            x3 = XAxis.CalcXPosValue(l.anchors[3].ChartX);
                            // A line that ended before the left edge of the plot is skipped.
                            if (x3 < CRect.Left) continue;
                            y3 = YAxis.CalcYPosValue(l.anchors[3].ChartX * l.A + l.B);
                        }

                        if (l.bottom)
                        {
                            g2.DrawLine(penB, new Point(x0, y0), new Point(x3, y3));
                            if (ShowAnchors)
                            {
                                // Only anchors inside the plot rectangle are circled. Each circle
                                // is filled with the chart background first, so the line does not
                                // show through it.
                                if (CRect.Contains(x0, y0))
                                {
                                    Rectangle r0 = new Rectangle(x0 - anchorsizeB - 1, y0 - anchorsizeB - 1, anchorsizeB * 2 + 2, anchorsizeB * 2 + 2);
                                    g2.FillEllipse(b, r0);
                                    g2.DrawEllipse(penB, r0);
                                }
                                if (CRect.Contains(x1, y1))
                                {
                                    Rectangle r1 = new Rectangle(x1 - anchorsizeB - 1, y1 - anchorsizeB - 1, anchorsizeB * 2 + 2, anchorsizeB * 2 + 2);
                                    g2.FillEllipse(b, r1);
                                    g2.DrawEllipse(penB, r1);
                                }
                                if (CRect.Contains(x2, y2))
                                {
                                    Rectangle r2 = new Rectangle(x2 - anchorsizeB - 1, y2 - anchorsizeB - 1, anchorsizeB * 2 + 2, anchorsizeB * 2 + 2);
                                    g2.FillEllipse(b, r2);
                                    g2.DrawEllipse(penB, r2);
                                }
                            }
                        }
                        else
                        {
                            g2.DrawLine(penT, new Point(x0, y0), new Point(x3, y3));
                            if (ShowAnchors)
                            {
                                if (CRect.Contains(x0, y0))
                                {
                                    Rectangle r0 = new Rectangle(x0 - anchorsizeT - 1, y0 - anchorsizeT - 1, anchorsizeT * 2 + 2, anchorsizeT * 2 + 2);
                                    g2.FillEllipse(b, r0);
                                    g2.DrawEllipse(penT, r0);
                                }
                                if (CRect.Contains(x1, y1))
                                {
                                    Rectangle r1 = new Rectangle(x1 - anchorsizeT - 1, y1 - anchorsizeT - 1, anchorsizeT * 2 + 2, anchorsizeT * 2 + 2);
                                    g2.FillEllipse(b, r1);
                                    g2.DrawEllipse(penT, r1);
                                }
                                if (CRect.Contains(x2, y2))
                                {
                                    Rectangle r2 = new Rectangle(x2 - anchorsizeT - 1, y2 - anchorsizeT - 1, anchorsizeT * 2 + 2, anchorsizeT * 2 + 2);
                                    g2.FillEllipse(b, r2);
                                    g2.DrawEllipse(penT, r2);
                                }
                            }
                        }

                        // The full drawn segment from the first anchor to the end point is stored
                        // for Detect.
                        ScreenLines.Add(new ScreenLine(x0, y0, x3, y3));
                    }
                }
            }
            catch (Exception e)
            {
                if (!isRetry) return _drawCustomAfterSeries(g, series, CRect, align, true);
                else if (MTLogging.Level((int)MTErrorObj.Severities.Low))
                {
                    int totcount, midcount;
                    totcount = this.ShowOnlyUnbroken ? TheLines.threelines.Count : TheLines.threelines.Count + TheLines.fourlines.Count;
                    midcount = TheLines.threelines.Count;
                    string message = string.Format("Ex in 3TTrendL: totcount={0}, midcount={1}, n={2}, 3l={3}, 4l={4}", totcount, midcount, curn, TheLines.threelines.Count, TheLines.fourlines.Count);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, e, message);
                }
            }
            return false;
        }

		/// <summary>
		/// Feeds candles into addpoint from the one after LastCandle, stopping one short of the
		/// newest candle, then saves the state. A full recalculation rebuilds TheLines with the
		/// current parameters and a fresh interval; otherwise the saved LastCandle is restored.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
            bool UseDateTime = interval > 1 ? true : false;
            SetValues();
		    if (FullRecalc)
			{
                ClearState();
                TheLines.interval = interval;
			}
			else
				RestoreState();

            // The lookback is applied only when starting from scratch. For example, 5000 candles
            // with a lookback of 2000 set LastCandle to 2999, so feeding starts at candle 3000.
            if (FullRecalc && CurrentState.LastCandle == -1 && lookback != 0)
                CurrentState.LastCandle = Math.Max(candles.Count - lookback - 1, -1);

            if (candles.Count - 1 == CurrentState.LastCandle) return;

            for (int n = CurrentState.LastCandle + 1; n < candles.Count - 1; n++)
            {
                TheLines.addpoint(new minmax(n, UseDateTime ? candles[n].Timestamp : n, candles[n].High, candles[n].Low, candles[n].Close));
                CurrentState.LastCandle = n;
            }

			SaveState();
		}

        /// <summary>
        /// Draws two 2-pixel bars inset by 3 pixels, the top color near the top of R and the bottom
        /// color near its bottom. The previous brush color is restored afterwards.
        /// </summary>
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;

            int smargin = 3;
            ParVal param = this.ParamValues[ID_ColorThickTop];
            Color old = g.Brush.Color;
            g.Brush.Color = param.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + smargin, R.Right, R.Top + 2 + smargin);
            param = this.ParamValues[ID_ColorThickBot];
            g.Brush.Color = param.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - smargin, R.Right, R.Bottom - smargin);
            g.Brush.Color = old;
        }
    }
}
