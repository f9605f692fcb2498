/*
 * Builds four breakout levels for each chart period and draws them as horizontal segments on the
 * price chart. Recalculate groups the incoming per-session offsets into periods (daily, weekly,
 * monthly or option expiration). It merges each period's open, high, low and close into
 * RecalcedOffsets, then fills lines[period, level] with each level's y value and x extent via
 * CalcPivot. DrawCustomAfterSeries, GetTraceValues and GetMinMaxY only read lines and numdays, and
 * they return early while lines is null. So a full Recalculate must run before they produce
 * anything, and ClearState sends them back to that state. The level index 0 to 3 ties together the
 * parameter ids, colors, labels and columns of lines.
 */
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The per-candle hooks do nothing; every value shown comes from the arrays that Recalculate
	/// fills.
	/// </summary>
	[Serializable]
    public class Ind_TDREBO : Indicator
	{
		/// <summary>
		/// Parameter ids for the three display check boxes read by GetTraceValues,
		/// DrawCustomAfterSeries and GetMinMaxY.
		/// </summary>
		public const int ID_ShowLastDayOnly = 100100;
		public const int ID_ShowLineLabels = 100101;
		public const int ID_ShowLinePrices = 100102;

		/// <summary>
		/// Base id for each level's on/off box; AddPivotParams adds the level index 0 to 3, so
		/// level 2's box is 12, its scale box 42 and its line style 100202.
		/// </summary>
		public const int ID_PivotCheckBox = 10;
		// ids 11-13 reservered by ID_PivotCheckBox
		public const int ID_PivotAdjustScale = 40;
		// ids 41-43 reservered by ID_PivotAdjustScale
		public const int ID_PivotLineColorThick = 100200;
		
		
		/// <summary>
		/// Period type read from parameter 100010 at the start of each Recalculate; it decides how
		/// sessions are grouped into periods.
		/// </summary>
		private PivotPeriodType pivperiod;
		
		/// <summary>
		/// One merged entry per period, indexed by period number; only entries 0 to totalNumDays-1
		/// are filled, and they are stored inverted when ShouldInvert is set.
		/// </summary>
		protected TimeOffset[] RecalcedOffsets;
		/// <summary>
		/// One drawn segment: xLeft and xRight are chart x positions (candle indices when the
		/// interval is 1, otherwise ChartFrom or ChartTo divided by 10000), y is the level price
		/// and label its short name.
		/// </summary>
		protected struct PivotLine
		{
			public double xLeft;
			public double xRight;
			public double y;
			public string label;
		}
		/// <summary>
		/// Must match the four parameter groups added in the constructor and the four cases in
		/// CalcPivot.
		/// </summary>
		protected int NumberOfPivotLines = 4;
		/// <summary>
		/// Rows are periods and columns are levels; a y outside plus or minus 1e10 marks a level
		/// without enough history, and every reader skips it.
		/// </summary>
		protected PivotLine[,] lines = null;
		/// <summary>
		/// Number of periods found by the last full recalculation; numdays copies it for the
		/// drawing, trace and scale code.
		/// </summary>
		protected int totalNumDays = 0;
		/// <summary>
		/// First period whose levels Recalculate recomputes: on a full pass all periods or just the
		/// last, depending on Show Only Last Set, and on an incremental pass the last one.
		/// </summary>
		protected int lastDayStart = 0;
		private object CacheLock = new object();
		/// <summary>
		/// Inputs of the last GetTraceValues answer; -1 forces a miss and is set on every full
		/// recalculation.
		/// </summary>
		private double CacheXCoord = -1;
		private int CachedIndex = 0;
		/// <summary>
		/// Holds the last returned values, while CachedDay records the row of lines they came from
		/// so a cache hit can re-read fresh y values.
		/// </summary>
		private TraceValue[] CachedResult = null;
		private int CachedDay = 0;

		/// <summary>
		/// Prefix put before each line label when Show Period on Labels is on, such as "W" giving
		/// "WL1P".
		/// </summary>
		protected string ShowPeriod = "";
		private int numdays = 0;
		/// <summary>
		/// True unless the interval is 1; when false, Recalculate walks back over periods with
		/// unusable highs to find the previous period.
		/// </summary>
		private bool TimeBased = false;
		/// <summary>
		/// Previous period chosen by Recalculate for the level being computed; CalcPivot takes its
		/// range from this row, so it must be set before each call.
		/// </summary>
		protected int PreviousDay = 0;
		

		/// <summary>
		/// Converts session ends to the symbol's local time for weekly, monthly and expiration
		/// grouping; TimeConvertIndex is passed by reference to each conversion and reset to null
		/// on every full pass.
		/// </summary>
		private PRIRONOR.Util.TimeConverter TimeConvert;
		private int? TimeConvertIndex;
		
		
		/// <summary>
		/// Bar interval from the last Recalculate; GetMinMaxY uses half of it as a margin at the
		/// left edge.
		/// </summary>
		private double CandleInterval = 0;
		
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				// The four value names follow level index order, the same order as the labels set
				// in CalcPivot.
				return new IndFileHeader {ID="TDREBO", Name="TD REBO", ShortName="TDREBO", CompiledType=typeof(Ind_TDREBO), Version=new Version(1,0,0,0), ValueNames=new List<string>{"L1P", "L2P", "L1N", "L2N"}, 
						Description="Tom Demark Range Expansion Breakout - adds/subs fractions of previous period's true range to current open."};
			}
		}

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }

		
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
		
		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		/// <summary>
		/// Each period type maps to a fixed negative count; a value outside the listed types falls
		/// back to -1.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			
			switch ((PivotPeriodType)this.ParamValues[100010].IntValue)
			{
				case PivotPeriodType.Daily:
					return -3;
				case PivotPeriodType.Weekly:
					return -14;
				case PivotPeriodType.Monthly:
					return -61;
				case PivotPeriodType.Expiration:
					return -61;
				case PivotPeriodType.Quarterly:
					return -2;
				case PivotPeriodType.SemiYearly:
					return -2;
				case PivotPeriodType.Yearly:
					return -2;
				case PivotPeriodType.Default:
					return -3;
			}
			return -1;			// entire chart
		}

		/// <summary>
		/// Builds the parameter set: three display boxes, a hidden integer, the period combo, a
		/// period-label box and three parameters per level.
		/// </summary>
		public Ind_TDREBO()
		{
			IndParamCollection defs = new IndParamCollection();
			defs[100002].HideParam = true;
			defs[100003].HideParam = true;
			// not used right now
			defs.Add(IndParamDef.NewIntegerParam(100005, null, 0, 5, 5, "12345678", null));
			defs[100005].HideParam = true;
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			// Types reported as history-only get a list without Daily and a starting value of 0;
			// the others offer Daily through expiration, starting at Daily.
			if (Indicator.GetHistOrIntraday(GetType()) == IndicatorHistOrIntraday.HistOnly)
			{
				IndComboItem[] periodcombo = new IndComboItem[]
				{
				new IndComboItem((int)PivotPeriodType.Default,EnumUtil.GetEnumString(PivotPeriodType.Default)),
				new IndComboItem((int)PivotPeriodType.Weekly,EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
				new IndComboItem((int)PivotPeriodType.Monthly,EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem((int)PivotPeriodType.Expiration,"Opt. Expiration"),
				new IndComboItem((int)PivotPeriodType.Quarterly,EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
				new IndComboItem((int)PivotPeriodType.SemiYearly,"Semi-Yearly"),
				new IndComboItem((int)PivotPeriodType.Yearly,EnumUtil.GetEnumString(PivotPeriodType.Yearly))
				};
				defs.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, periodcombo, true));
			}
			else
			{
				IndComboItem[] periodcombo = new IndComboItem[]
				{
				new IndComboItem((int)PivotPeriodType.Daily,EnumUtil.GetEnumString(PivotPeriodType.Daily)),
				new IndComboItem((int)PivotPeriodType.Weekly,EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
				new IndComboItem((int)PivotPeriodType.Monthly,EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem((int)PivotPeriodType.Expiration,"Opt. Expiration")
				};
				defs.Add(IndParamDef.NewComboBoxParam(100010, "Period", (int)PivotPeriodType.Daily, periodcombo, true));
			}
			defs.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
			
			
			// Offsets 0 to 3 must match the level indexes used by CalcPivot and the columns of
			// lines.
			AddPivotParams(defs, 0, "L1P", true);
			AddPivotParams(defs, 1, "L2P", true);
			AddPivotParams(defs, 2, "L1N", true);
			AddPivotParams(defs, 3, "L2N", true);

			ParamDefinitions = defs;
			ValueToShow = null;
			ColorForValueToShow = null;
			
		}

		
		/// <summary>
		/// Adds one level's on/off box, line color and style, and scale box, each at its base id
		/// plus idOffset.
		/// </summary>
		protected void AddPivotParams(IndParamCollection defs, int idOffset, string Name, bool DefaultOn)
		{
			defs.Add(IndParamDef.NewCheckBoxParam(ID_PivotCheckBox + idOffset, Name, DefaultOn ? 1 : 0, false));
			defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_PivotLineColorThick + idOffset, "Line", Color.Empty, 0, DashStyle.Solid, false));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_PivotAdjustScale + idOffset, "Adj. Scale", 0, false));
		}

		/// <summary>
		/// Colors of the enabled levels only, in level order, so the list can hold fewer than four.
		/// </summary>
		public override List<MTColor> DisplayColors
		{
			get
			{
				List<MTColor> cols = new List<MTColor>();
				for ( int i=0; i<NumberOfPivotLines; i++ )
				{
					if ( this.ParamValues[ID_PivotCheckBox + i].Values[0].Boolean )
					{
						cols.Add(this.ParamValues[ID_PivotLineColorThick + i].ColorValue);
					}
				}
				return cols;
			}
		}

		public override string LongNameWithParams
		{
			get
			{
				// For the Daily period this gives "TD REBO(D)".
				return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				
				return string.Format("^^TDREBO({0})", ParamsString());
			}
		}
		
		/// <summary>
		/// One short code per period type, used in both display names; an unlisted value gives an
		/// empty string.
		/// </summary>
		public override string ParamsString(CultureInfo culture=null)
		{
			switch ((PivotPeriodType)this.ParamValues[100010].IntValue)
			{
				case PivotPeriodType.Daily:
					return "D";
				case PivotPeriodType.Weekly:
					return "W";
				case PivotPeriodType.Monthly:
					return "M";
				case PivotPeriodType.Expiration:
					return "E";
				case PivotPeriodType.SemiYearly:
					return "Y/2";
				case PivotPeriodType.Quarterly:
					return "Q";
				case PivotPeriodType.Yearly:
					return "Y";
				case PivotPeriodType.Default:
					return "def";
			}

			return "";
		}

		/// <summary>
		/// Draws a 2-pixel stripe per enabled level, stacked top to bottom and spaced to fill R.
		/// </summary>
		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			g.Pen.Visible = false;
			ParVal p;

			int numlines=0;
			for ( int i=0; i< NumberOfPivotLines; i++ )
			{
				if ( this.ParamValues[ID_PivotCheckBox + i].IntValue != 0 )
					numlines++;
			}
			if ( numlines == 0 )
				return;

			// Example: R.Height 20 with four enabled levels gives (20-6)/4 = 3, so stripes start 5
			// pixels apart.
			int ht = Math.Max((R.Height-(numlines-1)*2)/numlines, 0);
			
			int ypos = 0;
			for (int i = 0; i < NumberOfPivotLines; i++)
			{
				if (this.ParamValues[ID_PivotCheckBox + i].IntValue == 0)
					continue;
				// get their colors
				p = this.ParamValues[ID_PivotLineColorThick + i];
				g.Brush.Color = p.ColorValue.GetColor(this.Parent.ColorSetID);
				g.Rectangle(R.Left, R.Top+ypos, R.Right, R.Top + 2 + ypos);
				ypos += 2 + ht;
				// Stops once the running offset passes R.Bottom, dropping the remaining stripes.
				if ( ypos > R.Bottom )
					return;
			}
		}

		/// <summary>
		/// Nothing is placed per value here; Recalculate fills lines directly.
		/// </summary>
		protected override void SetValues()
		{
			return;
		}
		
		/// <summary>
		/// With lines null every reader returns early until the next full Recalculate rebuilds it.
		/// </summary>
		public override void ClearState()
		{
			lines = null;
			ShowPeriod = "";
		}
		
		protected override void RestoreState()
		{
		}

		protected override void SaveState()
		{
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			return;
		}		
		
		/// <summary>
		/// For paint bars only, returns the level values whose segment covers XCoord, shifted back
		/// AddIndex periods; null when nothing matches or lines is not built yet.
		/// </summary>
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			if (!ForPaintbar)
				return null;
			if (this.lines == null)
				return null;
			if (!ForPaintbar && (this.ParamValues[100001].BooleanValue || this.ParamValues[100006].BooleanValue))
				return null;

			lock (CacheLock)
			{
				// A hit re-reads y from the cached period row, so a recalculation that moves
				// levels without moving x positions still yields current values; returning a copy
				// keeps callers from changing the cache.
				if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedResult != null && CachedDay > -1 && CachedResult.Length == this.NumberOfPivotLines)
				{
					for (int i = 0; i < this.NumberOfPivotLines; i++)
						CachedResult[i].value = this.lines[CachedDay, i].y;
					return CachedResult.ToArray();
				}
			}

			CachedResult = null;
			List<TraceValue> results = new List<TraceValue>();
			bool LastDayOnly = (this.ParamValues[ID_ShowLastDayOnly].IntValue != 0);
			int FoundDay = -1;

			try
			{
				// we're adding lines so go backwards to see what day this data point is on
				int start = LastDayOnly ? numdays - 1 : 0;
				// ForPaintbar is always true here, so every level is searched even when it is
				// switched off for drawing.
				for (int line = 0; line < NumberOfPivotLines; line++)
				{
					if (!ForPaintbar && this.ParamValues[ID_PivotCheckBox + line].IntValue == 0)
						continue;
					int whichpivot = line;
					ParVal p = this.ParamValues[ID_PivotLineColorThick + whichpivot];
					Color col = this.IsForScan
						? Color.Black
						: p.ColorValue.GetColor(this.Parent.ColorSetID);
					int whichl=whichpivot;

					// see if one of our days drawn lines is at the given x coord (the chart coord, not the day, but the chart x coord for a given bar)
					for ( int day = numdays-1; day >= start; day-- )
					{
						PivotLine pline = lines[day, whichl]; 
						if (pline.y < -1e+10 || pline.y > 1e+10 )
							continue;

						// A period matches when XCoord lies in [xLeft, xRight); the value comes
						// from row day-AddIndex, so AddIndex 1 gives the previous period's level
						// at this x, and a shift before row 0 is skipped.
						if (XCoord >= pline.xLeft && XCoord < pline.xRight )
						{
							// see if day lines up
							if ( day-AddIndex < 0 )
								continue;
							if (line < NumberOfPivotLines)
								results.Add(new TraceValue(lines[day-AddIndex,whichl].y, col));
							else
								results.Add(new TraceValue(((lines[day-AddIndex,whichl].y + lines[day-AddIndex,whichl+1].y)/2), col));
							FoundDay = day-AddIndex;
						}
					}
				}
			}
			catch
			{
			}
			// Errors in the search are swallowed, so a partly filled list can still be returned
			// and cached.
			if (results.Count == 0)
				return null;
			// FoundDay is the last matching row; later cache hits re-read that row.
			lock (CacheLock)
			{
				CachedDay = FoundDay;
				CacheXCoord = XCoord;
				CachedIndex = AddIndex;
				CachedResult = results.ToArray();
				return results.ToArray();
			}
		}

		/// <summary>
		/// Draws each enabled level's segments and registers hit rectangles in DetectRects; it
		/// always returns false.
		/// </summary>
		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
		{
			// lines is a big 2D array because we have time lines that start and stop for each day
			// however, we only display the last day, so here we just find the first day we need to start looking and go to the end
			if (lines == null)		// if not enough bars in the history chart
				return false;
			if (this.ParamValues[100001].BooleanValue || this.ParamValues[100006].BooleanValue)
				return false;
			
			// Hit areas are rebuilt on every draw: a 7-pixel band around each segment plus the box
			// of each label or price.
			DetectRects.Clear();
			DetectRectLayer = Layer.Line;
			
			bool LastDayOnly = (this.ParamValues[ID_ShowLastDayOnly].IntValue != 0);
			bool ShowLabels = (this.ParamValues[ID_ShowLineLabels].IntValue != 0);
			bool ShowPrices = (this.ParamValues[ID_ShowLinePrices].IntValue != 0);
			// The prefix is only set while the option is on; when it is off, ShowPeriod keeps its
			// last value, which full Recalculate and ClearState reset to empty. Period types
			// without a case also leave it unchanged.
			if ( this.ParamValues[100011] == null )
				ShowPeriod = "";
			else if ( this.ParamValues[100011].IntValue != 0  )
			{
				if ( Indicator.GetHistOrIntraday(this.GetType()) == IndicatorHistOrIntraday.HistOnly )
				{
					switch (this.ParamValues[100010].IntValue)
					{
						case (int)PivotPeriodType.Default:
							break;
						case (int)PivotPeriodType.Weekly:
							ShowPeriod = "W";
							break;
						case (int)PivotPeriodType.Monthly:
							ShowPeriod = "M";
							break;
						case (int)PivotPeriodType.Quarterly:
							ShowPeriod = "Q";
							break;
						case (int)PivotPeriodType.SemiYearly:
							ShowPeriod = "Y/2";
							break;
						case (int)PivotPeriodType.Yearly:
							ShowPeriod = "Y";
							break;
					}
				}
				else
				{
					switch (this.ParamValues[100010].IntValue)
					{
						case (int)PivotPeriodType.Daily:
						case (int)PivotPeriodType.Default:
							ShowPeriod = "D";
							break;
						case (int)PivotPeriodType.Weekly:
							ShowPeriod = "W";
							break;
						case (int)PivotPeriodType.Monthly:
							ShowPeriod = "M";
							break;
					}
				}
			}
			
			try
			{
				// Periods are scanned left to right, so the loop can stop at the first one
				// starting past the visible maximum.
				int start = LastDayOnly ? numdays - 1 : 0;
				double xl = XAxis.Minimum;
				double xh = XAxis.Maximum;
				for (int line = 0; line < NumberOfPivotLines; line++)
				{
					if ( this.ParamValues[ID_PivotCheckBox + line].IntValue == 0 )
						continue;
					int whichpivot = line;
					ParVal p = this.ParamValues[ID_PivotLineColorThick + whichpivot];
					Color col = UseColorHighlight ? SettingsSelectedColor : p.ColorValue.GetColor(this.Parent.ColorSetID);
					int whichl=whichpivot;
					int hlwd = highlightwidth(p.ExtraIntValue);
					DashStyle hlds = (DashStyle)p.Values[2].Int;

					// p.ExtraIntValue holds the thickness and Values[2] the dash style.
					g.Pen.Width = highlightwidth(hlwd);
					// A temporary System.Drawing pen turns the stored style into a dash style and
					// pattern, which are copied onto the chart pen.
					using (Pen pp1solid=new Pen(Color.White))
					{
						MTUtil.SetLineStyle(pp1solid, hlds);
						g.Pen.Style = pp1solid.DashStyle;
						if ( pp1solid.DashStyle != DashStyle.Solid )
							g.Pen.DashPattern = pp1solid.DashPattern;
					}
					
					g.Pen.Color = col;
					g.Font.Color = col;

					for ( int day = start; day < numdays; day++ )
					{
						PivotLine pline = lines[day, whichl]; 
						if (pline.y < -1e+10 || pline.y > 1e+10 )
							continue;

						if ( pline.xLeft >= xh )
							break;
						// Periods ending left of the view are skipped, but the last period is
						// exempt from this test and its segment runs to the right edge of the
						// chart rectangle.
						if (pline.xRight < xl && day != numdays - 1)
							continue;
						
						int left = XAxis.CalcXPosValue(Math.Max(pline.xLeft,xl));
						int right = (day == numdays - 1) ? CRect.Right : XAxis.CalcXPosValue(Math.Min(pline.xRight, xh));
						double yy = pline.y;
						int lypos = YAxis.CalcYPosValue(yy);
						
						g.Line(left, lypos,right, lypos);
						DetectRects.Add(new Rectangle(left, lypos-3, right-left, 7));
						// Labels need more than 12 pixels of segment and are right-aligned above
						// the line; prices need more than 30 and are left-aligned above it.
						if ( Math.Abs(right-left) > 12 & ShowLabels )
						{
							string label = null;
							label = pline.label;
							SizeF sz = g.MeasureString(g.Font,  ShowPeriod + label);
							int xx = Convert.ToInt32(right-sz.Width);
							int yy1 = Convert.ToInt32(lypos-sz.Height);
							g.TextOut(xx, yy1, ShowPeriod + label);
							DetectRects.Add(new Rectangle(xx, yy1, Convert.ToInt32(sz.Width), lypos-yy1));
						}
						if ( Math.Abs(right-left) > 30 & ShowPrices )
						{
							// Stored levels are inverted when ShouldInvert is set, so the price is
							// negated back for display.
							double val = ShouldInvert ? -yy : yy;
							string sval = MTUtil.GetPriceValueString(val,ShowSatoshi, true, MTUtil.NumericFormat(val));
							SizeF sz = g.MeasureString(g.Font, sval);
							int yy1 = Convert.ToInt32(lypos-sz.Height);
							g.TextOut(left+1, Convert.ToInt32(lypos-sz.Height), sval);
							DetectRects.Add(new Rectangle(left, yy1, Convert.ToInt32(sz.Width), lypos-yy1));
						}
					}
					
					// Resets the dash style so the next level starts solid.
					g.Pen.Style = DashStyle.Solid;
				}
			}
			catch (Exception e)
			{
				// Errors are logged and not rethrown; one failure ends drawing of all later levels
				// but not of the chart.
				MTErrorObj err=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("{0}",e.Message), null, e, "Pivot Points Draw");
				MTError.AddError(err);
			}
			return false;
		}
			
		/// <summary>
		/// Widens min and max to take in levels whose Adj. Scale box is on, looking only at periods
		/// that reach into the xmin to xmax range.
		/// </summary>
		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin=-1, double xmax=-1)
		{
			
			
			
			if ( lines == null )
				return;		// could be too early for history splines
			if (this.ParamValues[100001].BooleanValue || this.ParamValues[100006].BooleanValue)
				return;
				
			
			bool LastDayOnly = (this.ParamValues[ID_ShowLastDayOnly].IntValue != 0);
			// look at last set of days we drew
			int start = LastDayOnly ? numdays - 1 : 0;
			for ( int whichp = 0; whichp < NumberOfPivotLines; whichp++ )
			{
				if ( this.ParamValues[ID_PivotCheckBox + whichp].IntValue == 0 )
					continue;
				if ( this.ParamValues[ID_PivotAdjustScale + whichp].IntValue == 0 )
					continue;
				for ( int day = start; day < numdays; day++ )
				{
					PivotLine pline = lines[day, whichp];
					if (pline.y < -1e+10 || pline.y > 1e+10 )
						continue;
					if ( pline.xLeft >= xmax )
						break;
					// Half a candle interval is added to xmin so a period ending just inside the
					// left edge does not stretch the scale; with interval 60 and xmin 1000, a
					// segment ending at 1030 or earlier is ignored.
					if ( pline.xRight <= xmin+Convert.ToDouble(CandleInterval)/2)
						continue;
					min = Math.Min(min, pline.y);
					max = Math.Max(max, pline.y);
				}
			}
		}

		
		
		/// <summary>
		/// Sets one level's y and label for row day: that period's open plus or minus 0.382 or
		/// 0.618 times the true range of row PreviousDay.
		/// </summary>
		protected virtual void CalcPivot(ref PivotLine pline, int pivnum, int day)
		{
			int daystart = PreviousDay;
			// True range is the largest of high minus low and the distances from the close of the
			// row before to this high and low. Example: high 105, low 100, prior close 98 gives
			// max(5, 7, -2) = 7; with an open of 102 the levels are 104.674, 106.326, 99.326 and
			// 97.674.
			double TRUE_RANGE = RecalcedOffsets[daystart].DayHigh - RecalcedOffsets[daystart].DayLow;
			// Row 0 has no earlier close, so plain high minus low is used.
			if ( daystart > 0 )
			{				
				TRUE_RANGE = Math.Max(TRUE_RANGE, RecalcedOffsets[daystart].DayHigh - RecalcedOffsets[daystart-1].DayClose);
				TRUE_RANGE = Math.Max(TRUE_RANGE, RecalcedOffsets[daystart-1].DayClose - RecalcedOffsets[daystart].DayLow);
			}
			double oy = pline.y;
			switch ( pivnum )
			{
				case 0:
					pline.y = RecalcedOffsets[day].DayOpen + 0.382*(TRUE_RANGE);
					pline.label = "L1P";
					break;
				case 1:
					pline.y = RecalcedOffsets[day].DayOpen + 0.618*(TRUE_RANGE);
					pline.label = "L2P";
					break;
				case 2:
					pline.y = RecalcedOffsets[day].DayOpen - 0.382*(TRUE_RANGE);
					pline.label = "L1N";
					break;
				case 3:
					pline.y = RecalcedOffsets[day].DayOpen - 0.618*(TRUE_RANGE);
					pline.label = "L2N";
					break;
			}
			
			// Offsets were already inverted when the periods were built, so the level is mirrored
			// around the inverted open to keep each line on its own side in inverted space.
			if ( ShouldInvert )
				pline.y = 2*RecalcedOffsets[day].DayOpen - pline.y;
			// Raises SetXClipPoint when the level moved; Recalculate clears it before its loop, so
			// afterwards it shows whether any level changed.
			if ( pline.y != oy )
				SetXClipPoint = 1;
		}
		
		/// <summary>
		/// A full pass regroups PassedOffsets into periods and rebuilds lines; otherwise only the
		/// last period's levels are recomputed from the existing RecalcedOffsets.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			TimeBased = !(interval == 1);
			bool LastDayOnly = (this.ParamValues[ID_ShowLastDayOnly].IntValue != 0);
			pivperiod = (PivotPeriodType)this.ParamValues[100010].IntValue;
			CandleInterval = interval;

				if (FullRecalc)
				{
					CacheXCoord = -1;
					ShowPeriod = "";
					TimeFrame tf=MTUtil.GetTimeFrameOrDefault(PassedSymbolTimeFrameID);
					TimeConvert = TimeConverterFactory.GetTimeConverter(tf.tzID);
					TimeConvertIndex = null;
					// Periods never outnumber offsets, so an array of the same length holds every
					// merged period.
					RecalcedOffsets = new TimeOffset[PassedOffsets.Length];
					lines = null;
					lastDayStart = 0;
					totalNumDays = 0;
					// re-compute the offsets from intervals to days
					int dayoffsetlength = 0;
					System.DateTime prev = new System.DateTime(), prevexp = new System.DateTime();
					// days are started when StartDay=true
					for (int i = 0; i < PassedOffsets.Length; i++)
					{
						// is this the start of a day?
						if (PassedOffsets[i].StartDay)
						{
							System.DateTime chknew;
							// start a new day
							switch (pivperiod)
							{
								case PivotPeriodType.Default:
								// Every session after the first starts a new period.
								case PivotPeriodType.Daily:
									if (dayoffsetlength == 0)
										break;
									dayoffsetlength = 0;
									totalNumDays++;
									break;
								case PivotPeriodType.Weekly:
									if (dayoffsetlength == 0)
										break;
									// One tick before the session end, converted to local time,
									// gives the calendar date of the session.
									chknew = new System.DateTime(PassedOffsets[i].OrigSessionEnd - 1);
									chknew = TimeConvert.UTCToLocal(chknew, ref TimeConvertIndex);
									DayOfWeek weekdayStart = Indicator.StartOfWeekFromSettings;
									// A new week starts on the configured first weekday, or when
									// DateTimeHelper.FindLastDay gives a later date for this
									// session than for the previous one.
									bool shouldStart = (chknew.DayOfWeek == weekdayStart)
											|| (DateTimeHelper.FindLastDay(chknew, weekdayStart) > DateTimeHelper.FindLastDay(prev, weekdayStart));
									if (shouldStart)
									{
										dayoffsetlength = 0;
										totalNumDays++;
									}
									prev = chknew;
									break;
								case PivotPeriodType.Monthly:
									if (dayoffsetlength == 0)
										break;
									chknew = new System.DateTime(PassedOffsets[i].OrigSessionEnd - 1);
									chknew = TimeConvert.UTCToLocal(chknew, ref TimeConvertIndex);
									// A new month begins whenever the local month differs from the
									// previous session's.
									if (chknew.Month != prev.Month)
									{
										dayoffsetlength = 0;
										totalNumDays++;
									}
									prev = chknew;
									break;
								case PivotPeriodType.Expiration:
									if (dayoffsetlength == 0)
										break;
									chknew = new System.DateTime(PassedOffsets[i].OrigSessionEnd - 1);
									chknew = TimeConvert.UTCToLocal(chknew, ref TimeConvertIndex);
									// expday keys each expiration cycle: the day after this
									// month's expiration once the session is past that day's last
									// millisecond, otherwise the day after the previous month's
									// expiration; a change of key starts a new period.
									DateTime dt = DateTimeHelper.FindDay(chknew, System.DayOfWeek.Friday, 3);
									DateTime expday = new DateTime(0);
									// if we're past expiration this month, then the next expiration is after we pass the expiration day, to the last ms of the day
									if ( chknew > dt.AddDays(1.0).AddMilliseconds(-1))
									{
										expday = dt.AddDays(1.0);
										dt = DateTimeHelper.FindDay(chknew.AddMonths(1), System.DayOfWeek.Friday, 3);
									}
									else
									{
										expday = DateTimeHelper.FindDay(chknew.AddMonths(-1), System.DayOfWeek.Friday, 3).AddDays(1.0);
									}
									// jumped over to next exp day, so start new day
									if ( expday != prevexp )
									{
										dayoffsetlength = 0;
										totalNumDays++;
									}
									prevexp = expday;
									break;
							}

							// check for starting a new day bar, and keep track of current daily high/low
							if (dayoffsetlength == 0)
							{
								// The first offset of a period is copied whole, so the period's
								// open comes from it.
								RecalcedOffsets[totalNumDays] = PassedOffsets[i];
								if ( ShouldInvert )
									RecalcedOffsets[totalNumDays].Invert();
							}
							else
							{
								// Later offsets merge in raw values: the stored entry is inverted
								// back, its high raised, low lowered and close replaced by the
								// latest, then inverted again; magnitudes of 1e30 or more are
								// ignored.
								TimeOffset to = RecalcedOffsets[totalNumDays];
								if ( ShouldInvert )
									to.Invert();
								// for this low/high, update the given overall low/high
								if (Math.Abs(PassedOffsets[i].DayHighSingle) < 1.0E+30)
									to.DayHighSingle = Math.Max(to.DayHighSingle, PassedOffsets[i].DayHighSingle);
								if (Math.Abs(PassedOffsets[i].DayLowSingle) < 1.0E+30)
									to.DayLowSingle = Math.Min(to.DayLowSingle, PassedOffsets[i].DayLowSingle);
								// update the overall close for this day
								if (Math.Abs(PassedOffsets[i].DayCloseSingle) < 1.0E+30)
									to.DayCloseSingle = PassedOffsets[i].DayCloseSingle;
								if ( ShouldInvert )
									to.Invert();
								RecalcedOffsets[totalNumDays] = to;
							}
							
							// get thenumber of offsets for this day
							dayoffsetlength++;
						}
						// if this is the end of the day, save it! we might start the next day on this boundary  
						if (PassedOffsets[i].EndDay)
						{
							// When the ending offset has EndCandle 0, the nearest earlier offset
							// with a nonzero EndCandle supplies it.
							RecalcedOffsets[totalNumDays].EndCandle = PassedOffsets[i].EndCandle;
							if ( i > 0 && PassedOffsets[i].EndCandle == 0 )
							{
								for ( int j=i-1; j>=0; j-- )
									if ( PassedOffsets[j].EndCandle != 0 )
									{
										RecalcedOffsets[totalNumDays].EndCandle = PassedOffsets[j].EndCandle;
										break;
									}
									
							}
							RecalcedOffsets[totalNumDays].ChartTo = PassedOffsets[i].ChartTo;
						}
					}

					// start next day
					totalNumDays++;
					// The increment above turns the last period index into a count; with Show Only
					// Last Set only the last period is computed.
					lastDayStart = (LastDayOnly ? totalNumDays - 1 : 0);
					lines = new PivotLine[totalNumDays + 1, NumberOfPivotLines];
				}
				else
					lastDayStart = totalNumDays -1 ;
				
				// numdays is what the drawing, trace and scale code iterate over.
				numdays = totalNumDays;
				// and calculate the pivots for this day
				
				if ( lines == null )
					return;
				
				this.SetXClipPoint = 0;
				// For each period: set the x start, pick the previous period and compute levels,
				// then set the x end.
				for (int day = lastDayStart; day < totalNumDays; day++)
				{
					int i=0;
					try
					{
					// calc beginning and ending of lines
						lastDayStart = day;
						// With interval 1, a period covering candles 50 to 77 spans 49.51 to
						// 77.49, so neighbouring periods meet without sharing any whole candle.
						for (i = 0; i < NumberOfPivotLines; i++)
							lines[day, i].xLeft = day == totalNumDays ? lines[day-1, i].xRight : interval == 1 ? RecalcedOffsets[day].StartCandle -0.49 : RecalcedOffsets[day].ChartFrom / 10000;
						for (int line = 0; line < NumberOfPivotLines; line++)
						{
							// find a valid prevoius day 
							int prevDay=Math.Max(day - 1, 0);
							while ( prevDay >= 0 )
							{
								// On candle-index charts, earlier periods whose high is outside
								// plus or minus 1e10 are passed over until a usable one or row 0
								// is reached.
								if ( (prevDay == 0 || TimeBased == true)
									|| (RecalcedOffsets[prevDay].DayHigh < 1E10 && RecalcedOffsets[prevDay].DayHigh > -1E10) )
									break;
								prevDay--;
							}	
							// CalcPivot reads this row; -1E20 marks a level unusable when either
							// the chosen previous period or this one has no usable high.
							this.PreviousDay = prevDay;
							// make pivots invalid if there is not enough history
							if ( RecalcedOffsets[prevDay].DayHigh > 1E10 || RecalcedOffsets[prevDay].DayHigh < -1E10 )
								lines[day, line].y = -1E20;
							else if ( day != totalNumDays && (RecalcedOffsets[day].DayHigh > 1E10 || RecalcedOffsets[day].DayHigh < -1E10 ))
								lines[day, line].y = -1E20;
							else
								CalcPivot(ref lines[day, line], line, day);
						}
						for (i = 0; i < NumberOfPivotLines; i++)
						{
							if (interval == 1)
							{
								if ( day <= RecalcedOffsets.Length-1 )
									lines[day, i].xRight = RecalcedOffsets[day].EndCandle + 0.49;
								else
									lines[day, i].xRight = 6000000;
							}
							else
							    if ( day <= RecalcedOffsets.Length-1 )
								lines[day, i].xRight = RecalcedOffsets[day].ChartTo / 10000;
								else
									lines[day, i].xRight = RecalcedOffsets[day-1].ChartTo / 10000 + 86400000;
						}
					}
					catch (Exception e)
					{
						// Logs the period, level and array sizes, then rethrows with the original
						// stack trace, so one failing period stops the whole recalculation.
						int amaxy = 0, amaxx = 0;
						if (lines != null)
						{
							amaxy = lines.GetLength(0);
							amaxx = lines.GetLength(1);
						}
						int offsetlen = 0;
						if (RecalcedOffsets != null)
							offsetlen = RecalcedOffsets.Length;
						
						MTErrorObj err=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, string.Format("lines is {0}, day={1}, i={2}, offsetsLength={3}, lines0={4}, lines1={5}, NumberOfPivotLines={6}",lines==null ? "NULL" : "not null", day, i, offsetlen, amaxy, amaxx, NumberOfPivotLines));
						MTError.AddError(err);
						if (MTLogging.Level(ID_PivotCheckBox))
							Debug.WriteLine(string.Format("Ind_TDREBO.Recalculate ERROR: STACK=\r\n{0}", MiscUtil.GetStackTrace(8)));
						if ( lines != null ) 
						{
							var capture = ExceptionDispatchInfo.Capture(e);
							capture.Throw();
						}
					}
				}
		}
	}
}
