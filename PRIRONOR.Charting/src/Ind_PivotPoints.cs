/*
 * Computes pivot-point levels (a pivot, five resistances, five supports and the TC/BC central
 * pair) from the previous period's high, low and close, and draws them as horizontal segments over
 * the price series. Recalculate merges the incoming session offsets into pivot periods in
 * RecalcedOffsets, then fills the lines grid row by row: xLeft first, then each level through
 * CalcPivot (which reads PreviousDay, set just before the call), then xRight.
 * DrawCustomAfterSeries, GetMinMaxY and GetTraceValues only read lines and numdays, and each
 * returns early while lines is null. GetTraceValues keeps a small result cache guarded by
 * CacheLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Each drawn level has a line index from 0 to 13. The same index is added to three parameter
	/// bases: the show checkbox, the colour/style/thickness setting and the scale-adjust checkbox.
	/// </summary>
	[Serializable]
	public class Ind_PivotPoints: Indicator
	{
		/// <summary>
		/// Option IDs sit far above the per-line ranges. Those ranges are 10–23 for checkboxes,
		/// 40–53 for Adj. Scale and 100200–100213 for line styles.
		/// </summary>
		public const int ID_ShowLastDayOnly = 100100;
		public const int ID_ShowLineLabels = 100101;
		public const int ID_ShowLinePrices = 100102;
		public const int ID_ShowMidPoints = 100103;
		public const int ID_PivotCheckBox = 10;
		public const int ID_PivotAdjustScale = 40;
		public const int ID_PivotLineColorThick = 100200;

		/// <summary>
		/// A new header object is built on every read. ValueNames lists the 13 named levels first,
		/// then the eight midpoint names, which match the label array used when drawing midpoints.
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{ get {
			IndFileHeader h = new IndFileHeader();

			h.ID = "PivotPoints";
			h.Name = "Pivot Points";
			h.ShortName = "Pivot Points";
			h.CompiledType = typeof(Ind_PivotPoints);
			h.Version = new Version(1,0,0,0);
			h.ValueNames = new List<string>
			{
				"Pivot",
				"R1",
				"R2",
				"R3",
				"R4",
				"R5",
				"S1",
				"S2",
				"S3",
				"S4",
				"S5",
				"TC",
				"BC",
				"R12",
				"R23",
				"R34",
				"S12",
				"S23",
				"S34",
				"PR1",
				"PS1"
			};
			h.Description = "Traditional Pivot Points";
			return h;
		} }

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }

		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		/// <summary>
		/// Picks a per-period bar requirement from the Period combo (param 100010). For example,
		/// Monthly and Expiration return -61, Daily returns -3, and any value not listed returns
		/// -1.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			switch ((PivotPeriodType)ParamValues[100010].IntValue)
			{
				case PivotPeriodType.Daily:			return -3;
				case PivotPeriodType.Weekly:		return -14;
				case PivotPeriodType.Monthly:		return -61;
				case PivotPeriodType.Expiration:	return -61;
				case PivotPeriodType.Quarterly:		return -2;
				case PivotPeriodType.Yearly:		return -2;
				case PivotPeriodType.SemiYearly:	return -2;
				case PivotPeriodType.Default:		return -3;
				default:							return -1;
			}
		}

		/// <summary>
		/// This is the width of the second dimension of lines, and the loop bound for every
		/// per-line parameter scan. It is protected so subclasses can change it.
		/// </summary>
		protected int NumberOfPivotLines = 14;
		/// <summary>
		/// Indexed [period, line index]. There is one row per merged period, plus one extra row for
		/// the period after the last one, which is drawn only with Show In Future.
		/// </summary>
		protected PivotLine[,] lines = null;
		private PivotPeriodType pivperiod;
		/// <summary>
		/// Sized to PassedOffsets.Length, but only the first totalNumDays entries are filled, one
		/// merged entry per pivot period.
		/// </summary>
		protected TimeOffset[] RecalcedOffsets;
		protected int totalNumDays = 0;
		/// <summary>
		/// This is the first period row Recalculate recomputes. It is 0 after a full recalculation
		/// and the last period otherwise, so live updates touch only the newest rows.
		/// </summary>
		protected int lastDayStart = 0;
		private bool ShowFuture = false;
		/// <summary>
		/// CalcPivot reads this flag, but in this class it is assigned only in
		/// DrawCustomAfterSeries. Calculation therefore uses the value from the most recent draw.
		/// </summary>
		protected bool RegSessionOnly = false;
		private PRIRONOR.Util.TimeConverter TimeConvert;
		/// <summary>
		/// A lookup hint that is passed by ref to UTCToLocal on each conversion and reset on full
		/// recalculation.
		/// </summary>
		private int? TimeConvertIndex = null;
		private object CacheLock = new object();
		/// <summary>
		/// The cache is keyed on the x coordinate and AddIndex of the last GetTraceValues call.
		/// CachedDay records which period row produced the values.
		/// </summary>
		private double CacheXCoord = -1;
		private int CachedIndex = 0;
		private TraceValue[] CachedResult = null;
		private int CachedDay = 0;
		protected string ShowPeriod = "";
		int numdays = 0;
		/// <summary>
		/// This is true when interval is not 1. With interval 1 the x axis is in candle indexes
		/// rather than time.
		/// </summary>
		private bool TimeBased = false;
		/// <summary>
		/// Recalculate sets this before every CalcPivot call. It is the period row whose high, low
		/// and close feed the formulas.
		/// </summary>
		protected int PreviousDay = 0;
		private double CandleInterval = 0;

		public Ind_PivotPoints()
		{
			// P is the Period combo ID. P+1 to P+3 are the label-prefix, future and
			// regular-session options read in DrawCustomAfterSeries.
			const int P = 100010;
			IndParamCollection defs = new IndParamCollection();

			defs[100002].HideParam = true;
			defs[100003].HideParam = true;
			defs.Add(IndParamDef.NewIntegerParam(100005, null, 0, 6, 6, "12345678"));
			defs[100005].HideParam = true;

			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowMidPoints, "Show Mids", 0, false));

			// Historical-only types get the longer period list with default value 0. Intraday
			// types get Daily to Expiration, with Daily as the default.
			if (GetHistOrIntraday(GetType()) == IndicatorHistOrIntraday.HistOnly)
			{
				IndComboItem[] items = {new IndComboItem((int)PivotPeriodType.Default, EnumUtil.GetEnumString(PivotPeriodType.Default)),
										new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
										new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
										new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration"),
										new IndComboItem((int)PivotPeriodType.Quarterly, EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
										new IndComboItem((int)PivotPeriodType.SemiYearly, "Semi-Yearly"),
										new IndComboItem((int)PivotPeriodType.Yearly, EnumUtil.GetEnumString(PivotPeriodType.Yearly)),
										};
				defs.Add(IndParamDef.NewComboBoxParam(P, "Period", 0, items, true));
			}
			else
			{
				IndComboItem[] items = {new IndComboItem((int)PivotPeriodType.Daily, EnumUtil.GetEnumString(PivotPeriodType.Daily)),
										new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
										new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
										new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration"),
										};
				defs.Add(IndParamDef.NewComboBoxParam(P, "Period", (int)PivotPeriodType.Daily, items, true));
			}

			defs.Add(IndParamDef.NewCheckBoxParam(P+1, "Show Period on Labels", 0, false));
			defs.Add(IndParamDef.NewCheckBoxParam(P+2, "Show In Future", 0, false));
			defs.Add(IndParamDef.NewCheckBoxParam(P+3, "Only Regular Session", 0, true));

			// The second argument is the line index used in lines and CalcPivot, not the display
			// order. That is why Res 5 (12) and Sup 5 (13) are listed next to Res 4 and Sup 4.
			AddPivotParams(defs, 0, "Pivot", true);
			AddPivotParams(defs, 1, "Res 1", true);
			AddPivotParams(defs, 2, "Res 2", true);
			AddPivotParams(defs, 3, "Res 3", false);
			AddPivotParams(defs, 4, "Res 4", false);
			AddPivotParams(defs, 12, "Res 5", false);
			AddPivotParams(defs, 5, "Sup 1", true);
			AddPivotParams(defs, 6, "Sup 2", true);
			AddPivotParams(defs, 7, "Sup 3", false);
			AddPivotParams(defs, 8, "Sup 4", false);
			AddPivotParams(defs, 13, "Sup 5", false);
			AddPivotParams(defs, 9, "TC", false); defs[ID_PivotCheckBox+9].TipText = "Top Central Pivot - see Central Pivot Range (CPR) methodology";
			AddPivotParams(defs, 10, "BC", false); defs[ID_PivotCheckBox+10].TipText = "Bottom Central Pivot - see Central Pivot Range (CPR) methodology";
			// Index 11 holds only the TC/BC shading colour and opacity. CalcPivot has no formula
			// for it.
			AddPivotParams(defs, 11, "TC/BC Shade", false, true);

			ParamDefinitions = defs;
			ValueToShow = null;
			ColorForValueToShow = null;
		}

		/// <summary>
		/// Adds three entries per line: a show checkbox, a style entry (a colour-shading entry when
		/// ForShade), and an Adj. Scale checkbox that is hidden for the shade entry.
		/// </summary>
		protected void AddPivotParams(IndParamCollection defs, int idOffset, string Name, bool DefaultOn = true, bool ForShade = false)
		{
			defs.Add(IndParamDef.NewCheckBoxParam(ID_PivotCheckBox + idOffset, Name, DefaultOn?1:0, false));

			if (!ForShade)
				defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_PivotLineColorThick + idOffset, "Line", Color.Empty, 0, DashStyle.Solid, false));
			else
				defs.Add(IndParamDef.NewColorShadingParam(ID_PivotLineColorThick + idOffset, "", Color.Empty, 50, false, false));
			defs.Add(IndParamDef.NewCheckBoxParam(ID_PivotAdjustScale + idOffset, "Adj. Scale", 0, false));

			if (ForShade) defs[ID_PivotAdjustScale + idOffset].HideParam = true;
		}

		/// <summary>
		/// Returns the colours of enabled lines in line-index order, not display order.
		/// </summary>
		public override List<MTColor> DisplayColors
		{ get {
			List<MTColor> ret = new List<MTColor>();

			for (int i=0; i < NumberOfPivotLines; i++)
			{
				if (ParamValues[ID_PivotCheckBox + i].Values[0].Boolean)
				{
					ret.Add(ParamValues[ID_PivotLineColorThick + i].ColorValue);
				}
			}
			return ret;
		} }

		public override string LongNameWithParams
		{ get {
			return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
		} }

		public override string ShortNameWithParams
		{ get {
			return string.Format("^^PP({0})", ParamsString());
		} }

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			switch ((PivotPeriodType)ParamValues[100010].IntValue)
			{
				case PivotPeriodType.Daily:			return "D";
				case PivotPeriodType.Weekly:		return "W";
				case PivotPeriodType.Monthly:		return "M";
				case PivotPeriodType.Expiration:	return "E";
				case PivotPeriodType.Quarterly:		return "Q";
				case PivotPeriodType.Yearly:		return "Y";
				case PivotPeriodType.SemiYearly:	return "Y/2";
				case PivotPeriodType.Default:		return "def";
				default:							return "";
			}
		}

		/// <summary>
		/// Splits the legend rectangle into one 2-pixel stripe per enabled line, separated by equal
		/// gaps. For example, a height of 30 with 3 enabled lines gives a gap of (30 − 2·2)/3 = 8,
		/// so each stripe starts 10 pixels below the previous one.
		/// </summary>
		public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
		{
			ParVal setting;

			g.Pen.Visible = false;
			int pixelsPerValue = 0;
			for (int i=0; i < NumberOfPivotLines; i++) if (ParamValues[ID_PivotCheckBox + i].IntValue != 0) pixelsPerValue++;
			if (pixelsPerValue == 0) return;
			// The enabled-line count is reused here as the gap size. It is clamped to 0 so that a
			// short rectangle cannot give a negative step.
			pixelsPerValue = Math.Max((R.Height - (pixelsPerValue-1)*2)/pixelsPerValue, 0);
			int curPos = 0;
			for (int i=0; i < NumberOfPivotLines; i++)
			{
				if (ParamValues[ID_PivotCheckBox + i].IntValue == 0) continue;
				setting = ParamValues[ID_PivotLineColorThick + i];
				g.Brush.Color = setting.ColorValue.GetColor(Parent.ColorSetID);
				g.Rectangle(R.Left, R.Top + curPos, R.Right, R.Top + 2 + curPos);
				curPos += 2 + pixelsPerValue;
				if (curPos > R.Bottom) return;
			}
		}

		/// <summary>
		/// This override and the per-candle overrides below do nothing. All values come from
		/// Recalculate.
		/// </summary>
		protected override void SetValues()
		{
		}

		public override void ClearState()
		{
			// With lines cleared, drawing, scaling and trace lookups return early. Incremental
			// recalculation also stops until the next full recalculation.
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
		}

		/// <summary>
		/// Answers only paint-bar requests. It returns each line's value for the period containing
		/// XCoord, shifted back AddIndex periods. For example, AddIndex 1 gives the previous
		/// period's levels.
		/// </summary>
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			if (!ForPaintbar) return null;
			if (lines == null) return null;
			if (!ForPaintbar && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)) return null;

			// On a cache hit the values are refreshed from the cached period row, so intraday
			// changes to that period still show. A copy is returned so callers cannot alter the
			// cache.
			lock (CacheLock) if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedResult != null && CachedDay > -1 && CachedResult.Length == NumberOfPivotLines)
			{
				for (int index = 0; index < NumberOfPivotLines; index++) CachedResult[index].value = lines[CachedDay, index].y;
				return CachedResult.ToArray();
			}

			CachedResult = null;
			List<TraceValue> list = new List<TraceValue>();
			bool ShowLastOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			int cachedindex = -1;
			int ii = 0;
			int day = 0;
			try
			{
				int startday = ShowLastOnly ? numdays-1 : 0;
				// With Show Mids on, 8 extra slots follow the 14 lines. Slots 14–16 are midpoints
				// of R1/R2, R2/R3 and R3/R4. Slots 17–19 are S1/S2, S2/S3 and S3/S4. Slots 20–21
				// are pivot/R1 and pivot/S1.
				int num = ParamValues[ID_ShowMidPoints] == null ? 0 : (ParamValues[ID_ShowMidPoints].IntValue != 0 ? 8 : 0);
				for (int j=0; j < NumberOfPivotLines + num; j++)
				{
					int pivlinedrawnum = j;
					bool showZero = false;
					// As in the draw path, the last two mid slots map to the R1 and S1 slots.
					if (num > 0 && j == NumberOfPivotLines + num-1-1)
						pivlinedrawnum = 1;
					else if (num > 0 && j == NumberOfPivotLines + num - 1)
						pivlinedrawnum = 5;
					else if (num > 0 && j > (NumberOfPivotLines + 2))
					{
						pivlinedrawnum = j - (NumberOfPivotLines + 2) + 4;
						showZero = true;
					}
					else if (num > 0 && j >= NumberOfPivotLines)
					{
						pivlinedrawnum = 1 + j - NumberOfPivotLines;
						showZero = true;
					}
					else
						pivlinedrawnum = j;

					bool showthisline = ParamValues[ID_PivotCheckBox + pivlinedrawnum].IntValue != 0;
					// A between-lines midpoint is shown only when both neighbouring lines are
					// enabled.
					if (showZero && ParamValues[ID_PivotCheckBox + pivlinedrawnum+1].IntValue == 0) showthisline = false;
					if (ForPaintbar | showthisline)
					{
						ParVal setting = ParamValues[ID_PivotLineColorThick + pivlinedrawnum];
						Color linecolor = IsForScan ? System.Drawing.Color.Black : setting.ColorValue.GetColor(Parent.ColorSetID);
						ii = pivlinedrawnum;
						// Scans from the newest period back to startday. A period matches if
						// XCoord lies in [xLeft, xRight), or if XCoord lies right of the newest
						// period.
						for (day = numdays-1; day >= startday; --day)
						{
							PivotLine l = lines[day, ii];
							// Values beyond ±1e10 are the -1e20 no-data marker written by
							// Recalculate.
							if (l.y < -1e10 || l.y > 1e10) continue;
							if (XCoord >= l.xLeft && XCoord < l.xRight
								|| (day == numdays-1 && XCoord > l.xRight))
							{
								if (day-AddIndex < 0) continue;
								if (j < NumberOfPivotLines) list.Add(new TraceValue(lines[day-AddIndex, ii].y, linecolor));
								else if (num > 0 && j == NumberOfPivotLines + num-1-1)
									list.Add(new TraceValue((lines[day-AddIndex, 0].y + lines[day-AddIndex, 1].y)/2.0, linecolor));
								else if (num > 0 && j == NumberOfPivotLines + num - 1)
									list.Add(new TraceValue((lines[day-AddIndex, 0].y + lines[day-AddIndex, 5].y)/2.0, linecolor));
								else
									list.Add(new TraceValue((lines[day-AddIndex, ii].y + lines[day-AddIndex, ii+1].y)/2.0, linecolor));
								// Because days are scanned downward, this ends at the lowest
								// matching row. The cache refresh reads that row.
								cachedindex = day - AddIndex;
							}
						}
					}
				}
			}
			catch (Exception) {}
			if (list.Count == 0) return null;
			lock (CacheLock)
			{
				CachedDay = cachedindex;
				CacheXCoord = XCoord;
				CachedIndex = AddIndex;
				CachedResult = list.ToArray();
				return list.ToArray();
			}
		}

		/// <summary>
		/// Draws each enabled line and midpoint per visible period, with optional labels, prices
		/// and TC/BC shading. It records hit rectangles in DetectRects and returns false on every
		/// path.
		/// </summary>
		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
		{
			if (lines == null) return false;
			if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;

			if (ParamValues[100012] == null) ShowFuture = false; else ShowFuture = ParamValues[100012].IntValue != 0;
			if (ParamValues[100013] == null) RegSessionOnly = false; else RegSessionOnly = ParamValues[100013].IntValue != 0;
			DetectRects.Clear();
			DetectRectLayer = Layer.Line;
			bool ShowLastOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			bool ShowLineLabels = ParamValues[ID_ShowLineLabels].IntValue != 0;
			bool ShowLinePrices = ParamValues[ID_ShowLinePrices].IntValue != 0;

			// Maps the raw Period integers to a label prefix. Values not listed leave ShowPeriod
			// as it was.
			if (ParamValues[100011] == null) ShowPeriod = "";
			else if (ParamValues[100011].IntValue != 0)
			{
				if (GetHistOrIntraday(GetType()) == IndicatorHistOrIntraday.HistOnly)
				{
					switch (ParamValues[100010].IntValue)
					{
						case 0:	break;
						case 1:	ShowPeriod = "W"; break;
						case 2: ShowPeriod = "M"; break;
						case 5: ShowPeriod = "Q"; break;
						case 3: ShowPeriod = "Y"; break;
						case 7: ShowPeriod = "Y/2"; break;
					}
				}
				else
				{
					switch (ParamValues[100010].IntValue)
					{
						case 0:
						case 4:	ShowPeriod = "D"; break;
						case 1:	ShowPeriod = "W"; break;
						case 2: ShowPeriod = "M"; break;
					}
				}
			}

			try
			{
				int i;
				int startday = ShowLastOnly ? numdays - 1 : 0;
				double xmin = XAxis.Minimum;
				double xmax = XAxis.Maximum;
				int num = ParamValues[ID_ShowMidPoints] == null ? 0 :
					(ParamValues[ID_ShowMidPoints].IntValue != 0 ? 8 : 0);
				// drawtc and color_tc persist across slots. Because TC (index 9) is processed
				// before BC (index 10), the TC state is known when BC is drawn. draw_bc and
				// draw_tc are reset for each slot.
				bool drawbc = false, drawtc = false, draw_bc = false, draw_tc = false;
				Color color_tc = Color.Empty;
				draw_bc = false;
				draw_tc = false;
				for (int j=0; j < NumberOfPivotLines + num; j++)
				{
					draw_bc = false;
					draw_tc = false;
					i = j;
					bool showZero = false;
					if (num > 0 && j == NumberOfPivotLines + num-1-1)
						i = 1;
					else if (num > 0 && j == NumberOfPivotLines + num - 1)
						i = 5;
					else if (num > 0 && j > (NumberOfPivotLines + 2))
					{
						i = j - (NumberOfPivotLines + 2) + 4;
						showZero = true;
					}
					else if (num > 0 && j >= NumberOfPivotLines)
					{
						i = 1 + j - NumberOfPivotLines;
						showZero = true;
					}
					else
						i = j;

					if (ParamValues[ID_PivotCheckBox + i] != null)
					{
						// The BC and TC lines are identified by their parameter label text. BC
						// shading also requires the shade checkbox at index 11 to be on.
						if (ParamDefinitions[ID_PivotCheckBox + i].Label == "BC")
						{
							drawbc = ParamValues[ID_PivotCheckBox + i].BooleanValue;
							draw_bc = true;
							if (ParamValues[ID_PivotCheckBox + i+1] != null &&
								!ParamValues[ID_PivotCheckBox + i+1].BooleanValue) drawbc = false;
						}
						else if (ParamDefinitions[ID_PivotCheckBox + i].Label == "TC")
						{
							drawtc = ParamValues[ID_PivotCheckBox + i].BooleanValue;
							draw_tc = true;
						}
					}

					bool showthisline = ParamValues[ID_PivotCheckBox + i].IntValue != 0;
					if (showZero && ParamValues[ID_PivotCheckBox + i+1].IntValue == 0) showthisline = false;
					if (showthisline)
					{
						ParVal setting = ParamValues[ID_PivotLineColorThick + i];
						Color linecolor = this.UseColorHighlight ? SettingsSelectedColor : setting.ColorValue.GetColor(Parent.ColorSetID);
						if (draw_tc) color_tc = linecolor;
						Color bcBackColor = Color.Empty;
						if (draw_bc && drawbc && drawtc)
						{
							ParVal pv = ParamValues[ID_PivotLineColorThick + i + 1];  /* TC/BC Shade */
							if (pv != null)
							{
								bcBackColor = pv.Values[0].Color.GetColor(Parent.ColorSetID);
								int ii = pv.Values[1].Int;
								// Opacity is a percent turned into alpha. For example, 50 gives
								// 50·255/100 = 127.
								bcBackColor = Color.FromArgb(ii*255/100, bcBackColor.R, bcBackColor.G, bcBackColor.B);
							}
						}
						int linenumber = i;
						int pen = highlightwidth(setting.ExtraIntValue);
						DashStyle style = (DashStyle)setting.Values[2].Int;
						g.Pen.Width = highlightwidth(pen);
						// A temporary GDI pen converts the dash style into a dash pattern, which
						// is then copied to the chart pen.
						using (Pen p = new System.Drawing.Pen(System.Drawing.Color.White))
						{
							MTUtil.SetLineStyle(p, style);
							g.Pen.Style = p.DashStyle;
							if (p.DashStyle != DashStyle.Solid) g.Pen.DashPattern = p.DashPattern;
						}
						g.Pen.Color = linecolor;
						g.Font.Color = linecolor;
						// Row numdays is the future period. It is visited only when ShowFuture is
						// set.
						for (int day=startday; day < numdays+1; ++day)
						{
							if (day == numdays && !ShowFuture) continue;
							PivotLine l = lines[day, linenumber];
							if (l.y < -1e10 || l.y > 1e10) continue;
							// Rows are in time order, so the first row starting at or right of the
							// visible maximum ends the loop.
							if (l.xLeft >= xmax) break;
							// Rows ending left of the view are skipped, except the newest real
							// period, which stretches to the chart's right edge.
							if (l.xRight < xmin && day != numdays-1) continue;
							int left = XAxis.CalcXPosValue(Math.Max(l.xLeft, xmin));
							int right;
							// The last drawn row (the future row if shown, otherwise the newest
							// period) runs to CRect.Right instead of its own xRight.
							if (ShowFuture)
								right = day == numdays ? CRect.Right : XAxis.CalcXPosValue(Math.Min(l.xRight, xmax));
							else
								right = day == numdays-1 ? CRect.Right : XAxis.CalcXPosValue(Math.Min(l.xRight, xmax));
							double valuetodisp = l.y;
							if (num > 0 && j == NumberOfPivotLines + num-1-1)
								valuetodisp = (lines[day, 0].y + lines[day, 1].y)/2.0;
							else if (num > 0 && j == NumberOfPivotLines + num - 1)
								valuetodisp = (lines[day, 0].y + lines[day, 5].y)/2.0;
							else if (num > 0 && j >= NumberOfPivotLines)
								valuetodisp = (lines[day, linenumber].y + lines[day, linenumber+1].y)/2.0;
							int VertValue = YAxis.CalcYPosValue(valuetodisp);
							if (draw_bc && drawbc && drawtc)
							{
								ChartPen prevpen = g.Pen;
								g.Brush.Color = bcBackColor;
								// The shade spans from BC to the TC line one index above in the
								// same period. TC is then redrawn in its own colour so the fill
								// does not cover it.
								int tcholdvert = YAxis.CalcYPosValue(lines[day, linenumber-1].y);
								g.FillRectangle(new SolidBrush(bcBackColor),
									left, Math.Min(VertValue, tcholdvert),
									right - left, Math.Abs(tcholdvert-VertValue)+1);
								g.Pen.Color = color_tc;
								g.Line(left, tcholdvert, right, tcholdvert);
								g.Pen = prevpen;
							}
							g.Line(left, VertValue, right, VertValue);
							// Each segment gets a 7-pixel-tall hit rectangle centred on the line.
							DetectRects.Add(new Rectangle(left, VertValue-3, right-left, 7));
							// Labels need a segment wider than 12 pixels and are right-aligned
							// above the line. Prices need more than 30 pixels and are
							// left-aligned.
							if (Math.Abs(right - left) > 12 & ShowLineLabels)
							{
								string s = null;
								if (j < NumberOfPivotLines) s = l.label;
								else s = new string[] {"R12", "R23", "R34", "S12", "S23", "S34", "PR1", "PS1" } [j-NumberOfPivotLines];
								SizeF f = g.MeasureString(g.Font, ShowPeriod + s);
								int lefts = Convert.ToInt32(right - f.Width);
								int topp = Convert.ToInt32(VertValue - f.Height);
								g.TextOut(lefts, topp, ShowPeriod+s);
								DetectRects.Add(new Rectangle(lefts, topp, Convert.ToInt32(f.Width), VertValue - topp));
							}
							if (Math.Abs(right - left) > 30 & ShowLinePrices)
							{
								// Stored levels are negated when ShouldInvert is set, so the price
								// is negated back for display.
								double dspval = ShouldInvert ? -valuetodisp : valuetodisp;
								string p = MTUtil.GetPriceValueString(dspval, ShowSatoshi,
										true, MTUtil.NumericFormat(dspval));
								SizeF f = g.MeasureString(g.Font, p);
								int topp = Convert.ToInt32(VertValue - f.Height);
								g.TextOut(left+1, Convert.ToInt32(VertValue - f.Height), p);
								DetectRects.Add(new Rectangle(left, topp, Convert.ToInt32(f.Width), VertValue-topp));
							}
						}
						g.Pen.Style = DashStyle.Solid;
					}
				}
			}
			catch (Exception e)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser, String.Format("{0}", e.Message), null, e, "Pivot Points Draw");
				MTError.AddError(err);
			}
			return false;
		}

		/// <summary>
		/// Widens min and max with the levels of enabled lines that have Adj. Scale on, within the
		/// x window. The future row is not included.
		/// </summary>
		public override void GetMinMaxY(List<Series> series, ref double min, ref double max,
			double xmin = -1, double xmax = -1)
		{
			if (lines == null) return;
			if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;
			bool ShowLastOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			int startday = ShowLastOnly ? numdays-1 : 0;
			for (int i=0; i < NumberOfPivotLines; i++)
			{
				if (ParamValues[ID_PivotCheckBox + i].IntValue != 0)
				{
					if (ParamValues[ID_PivotAdjustScale + i].IntValue != 0)
					{
						for (int j=startday; j < numdays; j++)
						{
							PivotLine l = lines[j, i];
							if (l.y < -1e10 || l.y > 1e10) continue;
							// With the default xmax of -1, any row whose xLeft is at or above -1
							// ends the scan, so callers need to pass the visible range.
							if (l.xLeft >= xmax) break;
							// Lines ending within half a candle interval past xmin are ignored.
							if (l.xRight <= xmin + Convert.ToDouble(CandleInterval)/2) continue;
							min = Math.Min(min, l.y);
							max = Math.Max(max, l.y);
						}
					}
				}
			}
		}

		/// <summary>
		/// One level for one period. The x values are either candle indexes or milliseconds, and
		/// leftdt and right multiply by 10000 to get DateTime ticks.
		/// </summary>
		protected struct PivotLine
		{
			public double xLeft;
			public double xRight;
			public double y;
			public string label;
			public DateTime leftdt { get { return new DateTime(Convert.ToInt64(xLeft)*10000); } }
			public DateTime right { get { return new DateTime(Convert.ToInt64(xRight)*10000); } }
		}

		/// <summary>
		/// Computes one level from the PreviousDay row. The day argument is not read. Example with
		/// H=110, L=90, C=106: P=102, R1=114, S1=94, R2=122, S2=82, BC=100 and
		/// TC=102−(100−102)=104.
		/// </summary>
		protected virtual void CalcPivot(ref PivotLine pline, int pivnum, int day)
		{
			int prevday = PreviousDay;
			/* Get previous day pivot */
			double dayppivot = (RecalcedOffsets[prevday].DayHigh + RecalcedOffsets[prevday].DayLow
				+ RecalcedOffsets[prevday].DayClose)/3;
			// Regular-session mode recomputes the pivot from the regular-session high, low and
			// close, and each formula below uses those fields too.
			if (RegSessionOnly) dayppivot = (RecalcedOffsets[prevday].DayHighRegSession
				+ RecalcedOffsets[prevday].DayLowRegSession + RecalcedOffsets[prevday].DayCloseRegSession)/3;

			double prevy = pline.y;
			switch (pivnum)
			{
				case 0:
					pline.y = dayppivot;
					pline.label = "P";
					break;
				case 1:
					if (!RegSessionOnly) pline.y = (2 * dayppivot) - RecalcedOffsets[prevday].DayLow;
					else pline.y = (2 * dayppivot) - RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "R1";
					break;
				case 2:
					if (!RegSessionOnly) pline.y = dayppivot + RecalcedOffsets[prevday].DayHigh - RecalcedOffsets[prevday].DayLow;
					else pline.y = dayppivot + RecalcedOffsets[prevday].DayHighRegSession - RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "R2";
					break;
				case 3:
					if (!RegSessionOnly) pline.y = 2 * dayppivot + RecalcedOffsets[prevday].DayHigh - 2 * RecalcedOffsets[prevday].DayLow;
					else pline.y = 2 * dayppivot + RecalcedOffsets[prevday].DayHighRegSession - 2 * RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "R3";
					break;
				case 4:
					if (!RegSessionOnly) pline.y = dayppivot * 3 + RecalcedOffsets[prevday].DayHigh - 3 * RecalcedOffsets[prevday].DayLow;
					else pline.y = dayppivot * 3 + RecalcedOffsets[prevday].DayHighRegSession - 3 * RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "R4";
					break;
				case 12:
					if (!RegSessionOnly) pline.y = dayppivot * 4 + RecalcedOffsets[prevday].DayHigh - 4 * RecalcedOffsets[prevday].DayLow;
					else pline.y = dayppivot * 4 + RecalcedOffsets[prevday].DayHighRegSession - 4 * RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "R5";
					break;
				case 9:
					if (!RegSessionOnly) pline.y = dayppivot - ((RecalcedOffsets[prevday].DayHigh + RecalcedOffsets[prevday].DayLow)/2 - dayppivot);
					else pline.y = dayppivot - ((RecalcedOffsets[prevday].DayHighRegSession + RecalcedOffsets[prevday].DayLowRegSession)/2 - dayppivot);
					pline.label = "TC";
					break;
				case 5:
					if (!RegSessionOnly) pline.y = (2 * dayppivot) - RecalcedOffsets[prevday].DayHigh;
					else pline.y = (2 * dayppivot) - RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "S1";
					break;
				case 6:
					if (!RegSessionOnly) pline.y = dayppivot + RecalcedOffsets[prevday].DayLow - RecalcedOffsets[prevday].DayHigh;
					else pline.y = dayppivot + RecalcedOffsets[prevday].DayLowRegSession - RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "S2";
					break;
				case 7:
					if (!RegSessionOnly) pline.y = 2 * dayppivot + RecalcedOffsets[prevday].DayLow - 2 * RecalcedOffsets[prevday].DayHigh;
					else pline.y = 2 * dayppivot + RecalcedOffsets[prevday].DayLowRegSession - 2 * RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "S3";
					break;
				case 8:
					if (!RegSessionOnly) pline.y = dayppivot * 3 + RecalcedOffsets[prevday].DayLow - 3 * RecalcedOffsets[prevday].DayHigh;
					else pline.y = dayppivot * 3 + RecalcedOffsets[prevday].DayLowRegSession - 3 *  RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "S4";
					break;
				case 13:
					if (!RegSessionOnly) pline.y = dayppivot * 4 + RecalcedOffsets[prevday].DayLow - 4 * RecalcedOffsets[prevday].DayHigh;
					else pline.y = dayppivot * 4 + RecalcedOffsets[prevday].DayLowRegSession - 4 *  RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "S5";
					break;
				case 10:
					if (!RegSessionOnly) pline.y = (RecalcedOffsets[prevday].DayHigh + RecalcedOffsets[prevday].DayLow)/2;
					else pline.y = (RecalcedOffsets[prevday].DayHighRegSession + RecalcedOffsets[prevday].DayLowRegSession)/2;
					pline.label = "BC";
					break;
			}
			// Recalculate resets SetXClipPoint to 0 before its loop, so afterwards it is 1 only if
			// at least one level changed value.
			if (ShouldInvert) pline.y = -pline.y;
			if (pline.y != prevy) SetXClipPoint = 1;
		}

		/// <summary>
		/// A full recalculation rebuilds periods and the lines grid. Otherwise only the last period
		/// row and the future row are recomputed.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval,
			List<Series> series, bool FullRecalc)
		{
			TimeBased = interval != 1;
			bool ShowLastOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			pivperiod = (PivotPeriodType)ParamValues[100010].IntValue;
			CandleInterval = interval;

			if (FullRecalc)
			{
				CacheXCoord = -1;
				ShowPeriod = "";
				TimeFrame tf = MTUtil.GetTimeFrameOrDefault(PassedSymbolTimeFrameID);
				TimeConvert = PRIRONOR.Util.TimeConverterFactory.GetTimeConverter(tf.tzID);
				TimeConvertIndex = null;
				RecalcedOffsets = new TimeOffset[PassedOffsets.Length];
				lines = null;
				lastDayStart = 0;
				totalNumDays = 0;
				int num = 0;
				DateTime lastcandledt = new DateTime(), lastcandledt2 = new DateTime();
				// Each session with StartDay either opens a new period or merges into the current
				// one. num counts sessions merged so far, and num 0 means the next session starts
				// a new row.
				for (int i=0; i < PassedOffsets.Length; i++)
				{
					if (PassedOffsets[i].StartDay)
					{
						switch (pivperiod)
						{
							case PivotPeriodType.Default:
							case PivotPeriodType.Daily:
								if (num != 0)
								{
									num = 0;
									totalNumDays++;
								}
								break;
							case PivotPeriodType.Weekly:
								if (num != 0)
								{
									// The session end minus one tick, in local time, decides which
									// week the session falls in.
									DateTime firstd = new DateTime(PassedOffsets[i].OrigSessionEnd-1);
									firstd = TimeConvert.UTCToLocal(firstd, ref TimeConvertIndex);
									var day = Indicator.StartOfWeekFromSettings;
									// A new week starts when the session falls on the configured
									// first weekday, or when the last such weekday before it is
									// later than for the previous session.
									if (firstd.DayOfWeek == day 
										|| DateTimeHelper.FindLastDay(firstd, day) > DateTimeHelper.FindLastDay(lastcandledt, day))
									{
										num = 0;
										totalNumDays++;
									}
									lastcandledt = firstd;
								}
								break;
							case PivotPeriodType.Monthly:
								if (num != 0)
								{
									DateTime firstd = new DateTime(PassedOffsets[i].OrigSessionEnd-1);
									firstd = TimeConvert.UTCToLocal(firstd, ref TimeConvertIndex);
									if (firstd.Month != lastcandledt.Month)
									{
										num = 0;
										totalNumDays++;
									}
									lastcandledt = firstd;
								}
								break;
							case PivotPeriodType.Expiration:
								if (num != 0)
								{
									DateTime firstd = new DateTime(PassedOffsets[i].OrigSessionEnd-1);
									firstd = TimeConvert.UTCToLocal(firstd, ref TimeConvertIndex);
									// The period boundary is the day after a third Friday. A
									// session ending past this month's third Friday uses this
									// month's boundary, and an earlier session uses the previous
									// month's. A change of boundary starts a new period.
									DateTime thirdfriday = DateTimeHelper.FindDay(firstd, DayOfWeek.Friday, 3);
									DateTime opexpdate = new DateTime(0);
									// Previous or this month expiration date
									if (firstd > thirdfriday.AddDays(1).AddMilliseconds(-1))
									{
										opexpdate = thirdfriday.AddDays(1);
										thirdfriday = DateTimeHelper.FindDay(firstd.AddMonths(1), DayOfWeek.Friday, 3);
									}
									else
									{
										opexpdate = DateTimeHelper.FindDay(firstd.AddMonths(-1), DayOfWeek.Friday, 3).AddDays(1);
									}
									if (opexpdate != lastcandledt2)
									{
										num = 0;
										totalNumDays++;
									}
									lastcandledt2 = opexpdate;
								}
								break;
						}
						if (num == 0)
						{
							// The first session of a period is copied in. Later sessions merge in:
							// high is the maximum, low is the minimum and close is the latest,
							// ignoring values of magnitude 1e30 or more.
							RecalcedOffsets[totalNumDays] = PassedOffsets[i];
							if (this.ShouldInvert) RecalcedOffsets[totalNumDays].Invert();
						}
						else
						{
							TimeOffset cur = RecalcedOffsets[totalNumDays];
							// The stored entry is un-inverted before merging with raw session
							// values, then re-inverted and written back.
							if (this.ShouldInvert) cur.Invert();
							if (Math.Abs(PassedOffsets[i].DayHighSingle) < 1e30) cur.DayHighSingle = Math.Max(cur.DayHighSingle, PassedOffsets[i].DayHighSingle);
							if (Math.Abs(PassedOffsets[i].DayLowSingle) < 1e30) cur.DayLowSingle = Math.Min(cur.DayLowSingle, PassedOffsets[i].DayLowSingle);
							if (Math.Abs(PassedOffsets[i].DayCloseSingle) < 1e30) cur.DayCloseSingle = PassedOffsets[i].DayCloseSingle;
							if (this.ShouldInvert) cur.Invert();
							RecalcedOffsets[totalNumDays] = cur;
						}
						num++;
					}
					if (PassedOffsets[i].EndDay)
					{
						RecalcedOffsets[totalNumDays].EndCandle = PassedOffsets[i].EndCandle;

						// A zero EndCandle is replaced by the latest earlier session's nonzero
						// EndCandle.
						if (i > 0 && PassedOffsets[i].EndCandle == 0)
						{
							for (int j=i-1; j >= 0; j--)
								if (PassedOffsets[j].EndCandle != 0)
								{
									RecalcedOffsets[totalNumDays].EndCandle = PassedOffsets[j].EndCandle;
									break;
								}
						}

						RecalcedOffsets[totalNumDays].ChartTo = PassedOffsets[i].ChartTo;
					}
				}
				// Turns the last period index into a count. The grid then gets one extra row for
				// the future period.
				totalNumDays++;
				lastDayStart = 0;
				lines = new Ind_PivotPoints.PivotLine[totalNumDays+1, NumberOfPivotLines];
			}
			else
			{
				lastDayStart = totalNumDays-1;
			}
			numdays = totalNumDays;

			if (lines == null) return;

			this.SetXClipPoint = 0;
			// The future row's xLeft continues from the previous row's xRight. Candle-index charts
			// pad by 0.49 so a segment covers its whole bars.
			for (int day = lastDayStart; day < totalNumDays+1; ++day)
			{
				int i = 0;
				try
				{
					lastDayStart = day;
					for (i=0; i < NumberOfPivotLines; i++) lines[day, i].xLeft = day == totalNumDays ? lines[day-1, i].xRight :
						(interval == 1 ? RecalcedOffsets[day].StartCandle - 0.49 : RecalcedOffsets[day].ChartFrom/10000);

					int iterate = NumberOfPivotLines;
					// Computes levels in the order 0–4, 12, 5–8, 13, 9, 10. The loop bound grows
					// when R5 or S5 is reached.
					for (int j=0; j < iterate; j++)
					{
						int pivnum = 0;
						switch (j)
						{
							case 0:
								pivnum = 0;
								break;
							case 1:
								pivnum = 1;
								break;
							case 2:
								pivnum = 2;
								break;
							case 3:
								pivnum = 3;
								break;
							case 4:
								pivnum = 4;
								break;
							case 5:
								pivnum = 12;
								iterate++;
								break;
							case 6:
								pivnum = 5;
								break;
							case 7:
								pivnum = 6;
								break;
							case 8:
								pivnum = 7;
								break;
							case 9:
								pivnum = 8;
								break;
							case 10:
								pivnum = 13;
								iterate++;
								break;
							case 11:
								pivnum = 9;
								break;
							case 12:
								pivnum = 10;
								break;
						}
						// Skips line indexes beyond the grid width when a subclass uses fewer
						// lines.
						if (pivnum > NumberOfPivotLines - 1) continue;

						// Get day for previous day value (day-1 or last day with data)
						int prevday = Math.Max(day-1, 0);
						while (prevday >= 0)
						{
							// On candle-index charts, periods without a valid high are skipped
							// back toward row 0. For example, day 5 with row 4 empty uses row 3.
							// Time-based charts always use day − 1.
							if ((prevday != 0 && !TimeBased) // We can have NO day 0 for TimeBased since we use session offsets
								&& !(RecalcedOffsets[prevday].DayHigh > -1e10 && RecalcedOffsets[prevday].DayHigh < 1e10))
							{
								prevday--;
							}
							else break;
						}
						PreviousDay = prevday;

						// Without previous data the level becomes the -1e20 marker, which drawing,
						// scaling and tracing skip.
						if (RecalcedOffsets[prevday].DayHigh > 1e10 || RecalcedOffsets[prevday].DayHigh < -1e10)
						{
							try
							{
								lines[day, pivnum].y = -1e20;
							}
							catch (Exception)
							{
							}
						}
						else if (day != totalNumDays
							&& (RecalcedOffsets[day].DayHigh > 1e10 || RecalcedOffsets[day].DayHigh < -1e10))
							lines[day, pivnum].y = -1e20;
						else
							CalcPivot(ref lines[day, pivnum], pivnum, day);
					}

					for (i=0; i < NumberOfPivotLines; i++)
					{
						if (interval == 1)
						{
							// The future row on candle-index charts ends at a very large candle
							// index. On time charts it ends one day (in milliseconds) after the
							// last period.
							if (day < totalNumDays) lines[day, i].xRight = RecalcedOffsets[day].EndCandle + 0.49;
							else lines[day, i].xRight = 6000000;
						}
						else
						{
							if (day < totalNumDays) lines[day, i].xRight = RecalcedOffsets[day].ChartTo/10000;
							else lines[day, i].xRight = RecalcedOffsets[day-1].ChartTo/10000 + (24L * 60 * 60 * 1000);
						}
					}
				}
				catch (Exception e)
				{
					// Logs the grid and offset sizes with the failing day and line, then rethrows
					// with the original stack while lines exists.
					int num1 = 0, num2 = 0;
					if (lines != null)
					{
						num1 = lines.GetLength(0);
						num2 = lines.GetLength(1);
					}
					int num3 = 0;
					if (RecalcedOffsets != null) num3 = RecalcedOffsets.Length;
					MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
						null, null, e, String.Format("lines is {0}, day={1}, i={2}, offsetsLength={3}, lines0={4}, lines1={5}, NumberOfPivotLines={6}", (lines == null ? "NULL" : "not null"), day, i, num3, num1, num2, NumberOfPivotLines)));
					if (MTLogging.Level(ID_PivotCheckBox)) System.Diagnostics.Debug.WriteLine(String.Format("Ind_PivotPoints.Recalculate ERROR: STACK=\r\n{0}",MiscUtil.GetStackTrace(8)));
					if (lines != null)
					{
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
					}
				}
			}
		}
	}
}
