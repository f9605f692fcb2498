/*
 * Draws a horizontal price level on the main chart for each session day, or one level when only
 * the last day is shown, choosing among fixed values, session opens, closes, highs, lows,
 * VWAP-based levels and live symbol quotes. Recalculate walks the day offsets, sets each day's
 * horizontal span in the lines array and calls CalcHorizLine for its level. GetMinMaxY,
 * GetTraceValues and the two draw methods then read that array. ClearState sets it to null, and
 * every reader returns early until the next Recalculate fills it. DrawCustomAfterSeries also
 * stores the chart font that DrawCustomOnOverlay later needs, so the overlay draws nothing until
 * one normal draw has run.
 */
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_HorizontalLine : Indicator
	{
		/// <summary>
		/// The numbers are explicit because the choice is stored as an int in the ID_Value
		/// parameter and cast back to this enum everywhere, so existing values must not be
		/// renumbered.
		/// </summary>
		public enum HLINEValue { AbsoluteValue = 0, Open = 1, Close = 2, Last = 3, High = 4, Low = 5, PrevOpen = 6, PrevClose = 7, PrevHigh = 8, PrevLow = 9, High52 = 10, Low52 = 11, HLAvg = 12, PrevHLAvg = 13, VWAP = 14, VWAPplusMDP = 15, VWAPminusMDP = 16, VWAPplusPrevMDP = 17, VWAPminusPrevMDP = 18, SSR = 19, PreHigh = 20, PreLow = 21, PostHigh = 22, PostLow = 23, Bid = 24, Ask = 25, OpenWeekly = 30, OpenMonthly = 31 };
		/// <summary>
		/// One drawn level. xLeft and xRight are in chart x units, either candle indices widened by
		/// 0.49 or ChartFrom/ChartTo divided by 10000. A y of 1e20 marks "no value", and readers
		/// skip any y outside ±1e10.
		/// </summary>
		protected struct HLine
		{
			public double xLeft, xRight;
			public double y;
			public string label;
			public string Longest;
		}

		/// <summary>
		/// Last result handed out by GetTraceValues, reused while XCoord and AddIndex stay the
		/// same.
		/// </summary>
		TraceValue CachedResult;
		public const int ID_ShowLastDayOnly = 1;
		public const int ID_ShowLineLabels = 2, ID_ShowLinePrices = 3;
		public const int ID_Value = 4, ID_AbsValue = 5, ID_RegSession = 6, ID_PrevCloseComputed = 7;
		public const int ID_ColorThick = 100200;
		/// <summary>
		/// Levels returned by CalcHorizLine for High52 and Low52.
		/// </summary>
		public double H52 = 0, L52 = 0;
		/// <summary>
		/// One slot per day that has a StartDay offset, filled in offset order, so xLeft grows with
		/// the index. The draw loops rely on that order when they break at the first line past the
		/// right edge.
		/// </summary>
		protected HLine[] lines = null;
		protected int totalNumDays = 0;
		/// <summary>
		/// Index into PassedOffsets of the newest StartDay seen. An incremental Recalculate resumes
		/// from here, so only the newest day is recomputed.
		/// </summary>
		protected int lastDayStart = 0;
		bool RegSession;
		/// <summary>
		/// True when "Always Use Computed Value" is unchecked, which lets PrevClose take the
		/// symbol's own PrevClose for the newest day.
		/// </summary>
		bool UsePrevClose;
		/// <summary>
		/// Candle interval from the last Recalculate. GetMinMaxY uses half of it to skip lines that
		/// end just at the left edge.
		/// </summary>
		double CandleInterval;
		private object CacheLock = new object();
		/// <summary>
		/// A value of -1 means no cached trace result. Recalculate resets it on a full recalc so
		/// stale days are not returned.
		/// </summary>
		private double CacheXCoord = -1;
		private int CachedIndex = 0, CachedDay = -1;
		private double FontHeight = 0;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader currentHeader = new IndFileHeader();
				currentHeader.ID = "HorizontalLine";
				currentHeader.Name = "Horizontal Line";
				currentHeader.ShortName = "HLine";
				currentHeader.CompiledType = typeof(Ind_HorizontalLine);
				currentHeader.Version = new System.Version(1, 0, 0, 0);
				currentHeader.ValueNames = new List<string>() { "Line" };
				return currentHeader;
			}
		}

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
		public override Type GetParamEditorType() { return typeof(Editor_HorizLine); }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }

		/// <summary>
		/// Builds the parameter set: the value choice, the absolute level, the display switches and
		/// one colour/style/thickness entry. ValueToShow has a single slot whose colour comes from
		/// the ID_ColorThick parameter.
		/// </summary>
		public Ind_HorizontalLine()
		{
			IndParamCollection tempIndParamCollection = new IndParamCollection();

			tempIndParamCollection[100003].DefaultValue.BooleanValue = false;

			tempIndParamCollection.Add(IndParamDef.NewComboBoxParam(ID_Value, "Value", 0, HLineValues));
			tempIndParamCollection.Add(IndParamDef.NewFloatSpinParam(ID_AbsValue, "Absolute Value", -1e10, 1e10, 0, 1, "456.025"));
			tempIndParamCollection.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Day", 0, false));
			tempIndParamCollection.Add(IndParamDef.NewCheckBoxParam(ID_RegSession, "Reg. Session Values Only", 0));
			tempIndParamCollection.Add(IndParamDef.NewCheckBoxParam(ID_PrevCloseComputed, "Always Use Computed Value", 1));
			tempIndParamCollection.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			tempIndParamCollection.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 0, false));
			tempIndParamCollection.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
			ParamDefinitions = tempIndParamCollection;
			ValueToShow = new double[1];
			ColorForValueToShow = new Int32[1]; ColorForValueToShow[0] = ID_ColorThick;
		}

		/// <summary>
		/// Short tag used for line labels and for the name strings; any value not listed yields
		/// "???".
		/// </summary>
		string ShortDesc(HLINEValue val)
		{
			switch (val)
			{
				case HLINEValue.AbsoluteValue: return "-";
				case HLINEValue.Open: return "Open";
				case HLINEValue.OpenWeekly: return "OpenW";
				case HLINEValue.OpenMonthly: return "OpenM";
				case HLINEValue.Close: return "Close";
				case HLINEValue.Last: return "Last";
				case HLINEValue.High: return "High";
				case HLINEValue.Low: return "Low";
				case HLINEValue.Bid: return "Bid";
				case HLINEValue.Ask: return "Ask";
				case HLINEValue.PrevOpen: return "POpen";
				case HLINEValue.PrevClose: return "PClose";
				case HLINEValue.PrevHigh: return "PHigh";
				case HLINEValue.PrevLow: return "PLow";
				case HLINEValue.PreHigh: return "PreHigh";
				case HLINEValue.PreLow: return "PreLow";
				case HLINEValue.PostHigh: return "PstHigh";
				case HLINEValue.PostLow: return "PstLow";
				case HLINEValue.High52: return "High52";
				case HLINEValue.Low52: return "Low52";
				case HLINEValue.HLAvg: return "(H+L)/2";
				case HLINEValue.PrevHLAvg: return "(PH+PL)/2";
				case HLINEValue.VWAP: return "VWAP";
				case HLINEValue.VWAPplusMDP: return "VWAP+MDP";
				case HLINEValue.VWAPminusMDP: return "VWAP-MDP";
				case HLINEValue.VWAPplusPrevMDP: return "VWAP+PMDP";
				case HLINEValue.VWAPminusPrevMDP: return "VWAP-PMDP";
				case HLINEValue.SSR: return "SSR";
				default: return "???";
			}
		}

		/// <summary>
		/// The order here sets the dropdown order and differs from the enum numbering; each entry
		/// carries the enum value that is stored.
		/// </summary>
		static IndComboItem[] HLineValues = { new IndComboItem((Int32)HLINEValue.AbsoluteValue, "Absolute Value"), new IndComboItem((Int32)HLINEValue.Open, "Open"), new IndComboItem((Int32)HLINEValue.OpenWeekly, "Open Weekly"),
						new IndComboItem((Int32)HLINEValue.OpenMonthly, "Open Monthly"), new IndComboItem((Int32)HLINEValue.Close, "Close"), new IndComboItem((Int32)HLINEValue.Last, "Last"), new IndComboItem((Int32)HLINEValue.High, "High"), new IndComboItem((Int32)HLINEValue.Low, "Low"), new IndComboItem((Int32)HLINEValue.Bid, "Bid"), new IndComboItem((Int32)HLINEValue.Ask, "Ask"),
						new IndComboItem((Int32)HLINEValue.PrevOpen, "Prev. Open"), new IndComboItem((Int32)HLINEValue.PrevClose, "Prev. Close"), new IndComboItem((Int32)HLINEValue.PrevHigh, "Prev. High"), new IndComboItem((Int32)HLINEValue.PrevLow, "Prev. Low"), new IndComboItem((Int32)HLINEValue.PreHigh, "PreMarket High"), new IndComboItem((Int32)HLINEValue.PreLow, "PreMarket Low"), new IndComboItem((Int32)HLINEValue.PostHigh, "PostMarket High (shows next session)"), new IndComboItem((Int32)HLINEValue.PostLow, "PostMarket Low (shows next session)"),
						new IndComboItem((Int32)HLINEValue.High52, "52w High"), new IndComboItem((Int32)HLINEValue.Low52, "52w Low"), new IndComboItem((Int32)HLINEValue.HLAvg, "(H+L)/2"), new IndComboItem((Int32)HLINEValue.PrevHLAvg, "(Prev.H+Prev.L)/2"),
						new IndComboItem((Int32)HLINEValue.VWAP, "VWAP"), new IndComboItem((Int32)HLINEValue.VWAPplusMDP, "VWAP+MDP"), new IndComboItem((Int32)HLINEValue.VWAPminusMDP, "VWAP-MDP"), new IndComboItem((Int32)HLINEValue.VWAPplusPrevMDP, "VWAP+Prev.Day MDP"), new IndComboItem((Int32)HLINEValue.VWAPminusPrevMDP, "VWAP-Prev.Day MDP"),
						new IndComboItem((Int32)HLINEValue.SSR, "Short Sale Restr.") };

		int numdays = 0;

		double lastvalue = 0;

		//cached font family and size for first TextOut
		System.Drawing.FontFamily FFamily = null;
		int FSize = 0;

		/// <summary>
		/// For AbsoluteValue the name shows the formatted level, for example "Horizontal
		/// Line(456.03)"; other choices show their ShortDesc tag.
		/// </summary>
		public override string LongNameWithParams
		{
			get
			{
				Int32 valInd = ParamValues[ID_Value].IntValue;
				string extra = null;
				if (valInd == (Int32)HLINEValue.AbsoluteValue)
					extra = ParamValues[ID_AbsValue].FloatValue.ToString(PassedFormatString, System.Globalization.CultureInfo.CurrentCulture);
				else
					extra = ShortDesc((HLINEValue)valInd);
				return String.Format("Horizontal Line({0})", extra);
			}
		}
		public override string ShortNameWithParams
		{
			get
			{
				Int32 valInd = ParamValues[ID_Value].IntValue;
				string extra = null;
				if (valInd == (Int32)HLINEValue.AbsoluteValue)
					extra = $"^1HL({ParamValues[ID_AbsValue].FloatValue.ToString(PassedFormatString, System.Globalization.CultureInfo.CurrentCulture)})";
				else
					extra = "^1" + ShortDesc((HLINEValue)valInd);
				return extra;
			}
		}
		/// <summary>
		/// Same split as the name properties, with an "HL(...)" form for a fixed level and "H-"
		/// plus the tag otherwise.
		/// </summary>
		public override string ParamsString(CultureInfo culture = null)
		{
			Int32 valInd = ParamValues[ID_Value].IntValue;
			string extra = null;
			if (valInd == (Int32)HLINEValue.AbsoluteValue)
				extra = String.Format("HL({0})", ParamValues[ID_AbsValue].FloatValue.ToString(PassedFormatString, System.Globalization.CultureInfo.CurrentCulture));
			else
				extra = "H-" + ShortDesc((HLINEValue)valInd);
			return extra;
		}
		protected override void SetValues() { }

		/// <summary>
		/// Dropping lines makes drawing, tracing and scaling return early until the next
		/// Recalculate rebuilds it.
		/// </summary>
		public override void ClearState()
		{
			lines = null;
		}

		protected override void RestoreState() { }

		protected override void SaveState() { }

		public override int BarsNeededForAccurateValue() { return -2; }

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) { }

		/// <summary>
		/// Returns the level at XCoord, taken from the day AddIndex days before the day that
		/// contains XCoord. A cache under CacheLock skips the search on repeated queries.
		/// </summary>
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			lock (CacheLock)
			{
				// A cache hit reuses the stored colour but reads y fresh from lines. If lines was
				// rebuilt shorter, the index throws, the exception is swallowed and the full
				// search runs instead.
				if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedDay > -1)
				{
					try
					{
						CachedResult.value = lines[CachedDay].y;
						return new TraceValue[] { CachedResult };
					}
					catch (Exception) { }
				}
			}
			if (!ForPaintbar) return null;
			if (lines == null) return null;
			if (!ForPaintbar && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)) return null;
			TraceValue tvPrimResult = new TraceValue();
			bool ShowOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			int foundDay = -1;
			try
			{
				// Searches from the newest day backward. With ShowOnlyLast only the newest slot is
				// checked.
				int endday = ShowOnlyLast ? numdays - 1 : 0;
				ParVal parVal = ParamValues[ID_ColorThick];
				// Scans get plain black because no chart colour set applies to them.
				Color color = IsForScan ? Color.Black : parVal.ColorValue.GetColor(Parent.ColorSetID);
				for (int i = numdays - 1; i >= endday; i--)
					if (XCoord >= lines[i].xLeft && XCoord < lines[i].xRight)
					{
						// Day ranges are half-open (xLeft <= X < xRight). For example, with XCoord
						// inside day 7 and AddIndex 2, the value of day 5 is returned. If i -
						// AddIndex falls below 0, nothing is returned.
						if (!(i - AddIndex < 0))
						{
							tvPrimResult = new TraceValue(lines[i - AddIndex].y, color);
							foundDay = i - AddIndex;
						}
						break;
					}
			}
			catch (Exception ex)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, string.Format("{0}", ex.Message), null, ex, "TraceVal HLine"));
			}
			// No containing day, or an earlier day that does not exist, gives null, and the cache
			// keeps its old entry.
			if (foundDay == -1) return null;
			lock (CacheLock)
			{
				CachedDay = foundDay;
				CacheXCoord = XCoord; CachedIndex = AddIndex; CachedResult = tvPrimResult;
				return new TraceValue[] { CachedResult };
			}
		}

		/// <summary>
		/// Draws every level except Last, Bid and Ask, which DrawCustomOnOverlay handles. Returns
		/// true when the level of the last slot reached differs from the previous call's, telling
		/// the caller the value moved.
		/// </summary>
		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
		{
			DetectRects.Clear();
			DetectRectLayer = Layer.First;
			// The font is stored before any early return so DrawCustomOnOverlay can rebuild a
			// matching font even when this method draws nothing.
			FFamily = g.Font.DrawingFont.FontFamily;
			FSize = g.Font.Size;
			if (lines == null) return false;
			if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;

			double lineval;
			HLINEValue ValToShow = (HLINEValue)ParamValues[ID_Value].IntValue;
			switch (ValToShow)
			{
				case HLINEValue.Last:
				case HLINEValue.Bid:
				case HLINEValue.Ask:
					return false;
			}

			lineval = 0;
			bool ShowOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			bool bShowLabels = ParamValues[ID_ShowLineLabels].IntValue != 0;
			bool bShowPrice = ParamValues[ID_ShowLinePrices].IntValue != 0;

			try
			{
				int endday = ShowOnlyLast ? numdays - 1 : 0;
				double xMin = XAxis.Minimum;
				double xMax = XAxis.Maximum;
				ParVal parVal = ParamValues[ID_ColorThick];
				Color c = UseColorHighlight ? SettingsSelectedColor : parVal.ColorValue.GetColor(Parent.ColorSetID);
				int width = highlightwidth(parVal.ExtraIntValue);
				g.Pen.Width = width;
				// A temporary GDI pen only translates the stored style index into a DashStyle and
				// pattern, which are then copied to the chart pen. The pattern is copied only for
				// non-solid styles.
				using (Pen pen = new Pen(Color.White))
				{
					MTUtil.SetLineStyle(pen, (DashStyle)parVal.Values[2].Int);
					g.Pen.Style = pen.DashStyle;
					if (pen.DashStyle != DashStyle.Solid)
						g.Pen.DashPattern = pen.DashPattern;
				}
				g.Pen.Color = c;
				g.Font.Color = c;
				g.Font.Bold = Highlighted && Chart_IndSelectThickness;
				for (int i = endday; i < numdays; i++)
				{
					HLine curline = lines[i];
					// Skips slots whose span is off the chart to the left.
					if (curline.xLeft < -1.5 || curline.xRight < 0) continue;
					lineval = curline.y;
					// Skips days whose level is the 1e20 "no value" mark or otherwise out of
					// range. lineval is set before this check, so the change test at the end also
					// sees skipped values.
					if (curline.y < -1e10 || curline.y > 1e10) continue;
					// Because slots run left to right, the first line starting at or past the
					// visible maximum ends the loop.
					if (curline.xLeft >= xMax) break;
					// Lines wholly left of the view are skipped, except the newest, which always
					// reaches the right edge of the chart rectangle.
					if (curline.xRight < xMin && i != numdays - 1) continue;
					int xstart = XAxis.CalcXPosValue(Math.Max(curline.xLeft, xMin));
					int xEnd = i == numdays - 1 ? CRect.Right : XAxis.CalcXPosValue(Math.Min(curline.xRight, xMax));
					int ypos = YAxis.CalcYPosValue(curline.y);

					//line
					g.Line(xstart, ypos, xEnd, ypos);
					// Hit area 6 pixels tall centred on the line; labels and prices add their own
					// boxes.
					DetectRects.Add(new Rectangle(xstart, ypos - 3, xEnd - xstart + 1, 6));

					//text
					if (bShowLabels)
					{
						SizeF size = g.MeasureString(g.Font, curline.label);
						FontHeight = size.Height;
						int x1 = Convert.ToInt32(xEnd - size.Width);
						// The label is right-aligned to the line end and lifted by half the pen
						// width so it sits above a thick line.
						int y1 = Convert.ToInt32(ypos - size.Height) - width / 2;
						g.TextOut(x1, y1, curline.label);
						DetectRects.Add(new Rectangle(x1, y1, Convert.ToInt32(size.Width), ypos - y1 + 1));
					}

					//price
					if (bShowPrice)
					{
						double prICE = ShouldInvert ? -curline.y : curline.y;
						string strText = MTUtil.GetPriceValueString(prICE, ShowSatoshi, true, PassedFormatString);
						// Longest is set on the local copy curline, so the fit test below compares
						// against the longer of this text and whatever the slot already held.
						if (curline.Longest == null || curline.Longest.Length < strText.Length) curline.Longest = strText;
						var nrSize = g.MeasureString(g.Font, strText);
						SizeF maxsize = g.MeasureString(g.Font, curline.Longest);
						FontHeight = nrSize.Height;
						int y1 = Convert.ToInt32(ypos - nrSize.Height) - width / 2;
						// The price is drawn at the line start only if the widest text fits before
						// xEnd, but its hit box is added either way.
						if (xstart + maxsize.Width <= xEnd)
							g.TextOut(xstart + 1, y1, strText);
						DetectRects.Add(new Rectangle(xstart + 1, y1, Convert.ToInt32(nrSize.Width), ypos - y1 + 1));
					}
				}
				// Restores the shared chart pen and font so later drawing on the same Graphics3D
				// does not inherit this line's dash or bold.
				g.Pen.Style = DashStyle.Solid;
				g.Font.Bold = false;
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, string.Format("{0}", ex.Message), null, ex, "Hor line Draw");
				MTError.AddError(err);
			}
			if (lineval != lastvalue)
			{
				lastvalue = lineval;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Draws only the Last, Bid and Ask levels, with System.Drawing objects on the overlay and
		/// the same span rules as DrawCustomAfterSeries. Prices here are drawn without the fit
		/// test.
		/// </summary>
		public override void DrawCustomOnOverlay(System.Drawing.Graphics g, Rectangle CRect)
		{
			if (lines == null) return;

			double lineval;
			HLINEValue ValToShow = (HLINEValue)ParamValues[ID_Value].IntValue;
			switch (ValToShow)
			{
				case HLINEValue.Last:
				case HLINEValue.Bid:
				case HLINEValue.Ask:
					break;
				default:
					return;
			}

			lineval = 0;
			bool ShowOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
			bool bShowLabels = ParamValues[ID_ShowLineLabels].IntValue != 0;
			bool bShowPrice = ParamValues[ID_ShowLinePrices].IntValue != 0;

			// FFamily is null until DrawCustomAfterSeries has run once, so nothing is drawn before
			// that.
			if (FFamily == null) return;
			try
			{
				int endday = ShowOnlyLast ? numdays - 1 : 0;
				double xMin = XAxis.Minimum;
				double xMax = XAxis.Maximum;
				ParVal parVal = ParamValues[ID_ColorThick];
				Color c = UseColorHighlight ? SettingsSelectedColor : parVal.ColorValue.GetColor(Parent.ColorSetID);
				int width = highlightwidth(parVal.ExtraIntValue);
				using (Pen pen = new Pen(c, width))
				{
					MTUtil.SetLineStyle(pen, (DashStyle)parVal.Values[2].Int);
					using (SolidBrush brush = new SolidBrush(c))
					{
						// Rebuilds the chart font from the stored family and size, bold when the
						// indicator is highlighted and selection thickness is on.
						using (System.Drawing.Font fo = new System.Drawing.Font(FFamily, FSize, Highlighted && Chart_IndSelectThickness ? FontStyle.Bold : FontStyle.Regular))
							for (int i = endday; i < numdays; i++)
							{
								HLine curline = lines[i];
								if (curline.xLeft < -1.5 || curline.xRight < 0) continue;
								lineval = curline.y;
								if (curline.y < -1e10 || curline.y > 1e10) continue;
								if (curline.xLeft >= xMax) break;
								if (curline.xRight < xMin && i != numdays - 1) continue;
								int xstart = XAxis.CalcXPosValue(Math.Max(curline.xLeft, xMin));
								int xEnd = i == numdays - 1 ? CRect.Right : XAxis.CalcXPosValue(Math.Min(curline.xRight, xMax));
								int ypos = YAxis.CalcYPosValue(curline.y);

								//line
								g.DrawLine(pen, xstart, ypos, xEnd, ypos);
								DetectRects.Add(new Rectangle(xstart, ypos - 3, xEnd - xstart + 1, 6));

								//text
								if (bShowLabels)
								{
									var size = curline.label.Measure(fo);
									FontHeight = size.Height;
									int x1 = Convert.ToInt32(xEnd - size.Width);
									int y1 = Convert.ToInt32(ypos - size.Height) - width / 2;
									g.DrawString(curline.label, fo, brush, new PointF(x1, y1));
									DetectRects.Add(new Rectangle(x1, y1, Convert.ToInt32(size.Width), ypos - y1 + 1));
								}

								//price
								if (bShowPrice)
								{
									double prICE = ShouldInvert ? -curline.y : curline.y;
									string strText = MTUtil.GetPriceValueString(prICE, ShowSatoshi, true, PassedFormatString);
									var nrSize = strText.Measure(fo);
									FontHeight = nrSize.Height;
									int y1 = Convert.ToInt32(ypos - nrSize.Height) - width / 2;
									g.DrawString(strText, fo, brush, new PointF(xstart + 1, y1));
									DetectRects.Add(new Rectangle(xstart + 1, y1, Convert.ToInt32(nrSize.Width), ypos - y1 + 1));
								}
							}
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, string.Format("{0}", ex.Message), null, ex, "Hor line Draw");
				MTError.AddError(err);
			}
			if (lineval != lastvalue)
			{
				lastvalue = lineval;
			}
		}

		/// <summary>
		/// Widens the caller's min/max with the visible levels, but only when parameter 100002 is
		/// nonzero. For example, min 10 and max 20 with a visible level at 22 give max 22.
		/// </summary>
		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// xmin is raised by one when it lies between 1 and 1e7; larger values are left as they
			// are.
			if (xmin >= 1 && xmin <= 1e7)
				xmin++;
			if (lines == null) return;
			if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;
			double lineval;
			HLINEValue ValToShow = (HLINEValue)ParamValues[ID_Value].IntValue;
			int endday = ParamValues[ID_ShowLastDayOnly].IntValue != 0 ? numdays - 1 : 0;
			switch (ValToShow)
			{
				case HLINEValue.AbsoluteValue:
					// A fixed level is taken straight from the parameter, negated when the chart
					// is inverted, whatever lines holds.
					lineval = ShouldInvert ? -ParamValues[ID_AbsValue].FloatValue : ParamValues[ID_AbsValue].FloatValue;
					if (ParamValues[100002].IntValue != 0)
					{
						min = Math.Min(min, lineval);
						max = Math.Max(max, lineval);
					}
					return;
				case HLINEValue.Last:
				case HLINEValue.Bid:
				case HLINEValue.Ask:
					// The newest slot holds the live level; for Last it is the single line.
					double yy = lines[numdays - 1].y;
					if (ParamValues[100002].IntValue != 0 && yy > -1e10 && yy < 1e10)
					{
						min = Math.Min(min, yy);
						max = Math.Max(max, yy);
					}
					return;
			}
			{
				if (ParamValues[100002].IntValue != 0)
				{
					// Only levels that overlap [xmin, xmax] count. A line ending within half a
					// candle interval of xmin is ignored. For example, with an interval of 60 and
					// xmin 1000, a line ending at 1030 is skipped.
					for (int i = endday; i < numdays; i++)
					{
						HLine curline = lines[i];
						if (curline.y < -1e10 || curline.y > 1e10) continue;
						if (curline.xLeft >= xmax) break;
						if (curline.xRight <= xmin + Convert.ToDouble(CandleInterval) / 2) continue;
						min = Math.Min(min, curline.y);
						max = Math.Max(max, curline.y);
					}
				}
			}
		}

		/// <summary>
		/// Computes the level of one day into pline. day indexes PassedOffsets; TimeBased is true
		/// when the interval is not 1. Earlier-day values start at shift = day - 1, clamped to 0.
		/// </summary>
		protected virtual void CalcHorizLine(ref HLine pline, int day, bool TimeBased)
		{
			int shift = Math.Max(day - 1, 0);
			HLINEValue ValToShow = (HLINEValue)ParamValues[ID_Value].IntValue;
			pline.label = ShortDesc(ValToShow);
			// prev holds the slot's earlier y, used at the end to tell whether the level changed.
			double prev = pline.y;

			// The 1e20 start value stays when no case assigns a level, for example PostHigh with
			// no earlier EndDay.
			pline.y = 1e20;
			switch (ValToShow)
			{
				case HLINEValue.AbsoluteValue:
					pline.label = LongNameWithParams;
					pline.y = ParamValues[ID_AbsValue].FloatValue;
					break;
				case HLINEValue.Open:
					if (RegSession)
						pline.y = PassedOffsets[day].DayOpenRegSession;
					else
						pline.y = PassedOffsets[day].DayOpen;
					break;
				case HLINEValue.OpenWeekly:
					// Walks back one offset at a time, taking each day's open, until it reaches a
					// StartDay on the configured first weekday or offset 0. The result is the open
					// of the first day of the week. A DayOpenRegSession equal to float.MinValue
					// stops the walk and keeps the last open taken.
					while (true)
					{
						if (PassedOffsets[day].DayOpenRegSession == float.MinValue)
							break;
						if (RegSession)
							pline.y = PassedOffsets[day].DayOpenRegSession;
						else
							pline.y = PassedOffsets[day].DayOpen;
						DayOfWeek dow = new DateTime(PassedOffsets[day].OrigSessionStart).DayOfWeek;
						if (day == 0 || (PassedOffsets[day].StartDay && dow == Indicator.StartOfWeekFromSettings))
							break;
						day--;
					}
					break;
				case HLINEValue.OpenMonthly:
					// virguleMonth holds the month of the offset checked just before. The walk
					// stops at a StartDay whose month differs, so the kept open belongs to the
					// earliest day of the current month.
					int virguleMonth = -1;
					while (true)
					{
						if (PassedOffsets[day].DayOpenRegSession == float.MinValue)
							break;
						int currMonth = new DateTime(PassedOffsets[day].OrigSessionStart).Month;
						if (PassedOffsets[day].StartDay == true && virguleMonth != -1 && currMonth != virguleMonth)
							break;
						virguleMonth = currMonth;
						if (RegSession)
							pline.y = PassedOffsets[day].DayOpenRegSession;
						else
							pline.y = PassedOffsets[day].DayOpen;
						if (day == 0) break;
						day--;
					}
					break;
				case HLINEValue.Close:
					pline.y = PassedOffsets[day].DayClose;
					break;
				case HLINEValue.Bid:
					// Bid and Ask come from the live symbol. A missing symbol gives 0, which the
					// zero rule below turns into the 1e20 "no value" mark.
					pline.y = ((SymbolPersistentData)PassedSym)?.Bid ?? 0;
					break;
				case HLINEValue.Ask:
					pline.y = ((SymbolPersistentData)PassedSym)?.Ask ?? 0;
					break;
				case HLINEValue.Last:
					// Last always uses the newest offset's close, whatever day is passed.
					pline.y = PassedOffsets[PassedOffsets.Length - 1].DayClose;
					break;
				case HLINEValue.High:
					if (RegSession)
						pline.y = PassedOffsets[day].DayHighRegSession;
					else
						pline.y = PassedOffsets[day].DayHigh;
					break;
				case HLINEValue.Low:
					if (RegSession)
						pline.y = PassedOffsets[day].DayLowRegSession;
					else
						pline.y = PassedOffsets[day].DayLow;
					break;
				case HLINEValue.PrevOpen:
					// The Prev* loops step back over days with no valid value until one is found
					// or offset 0 is reached. With TimeBased they take only the day before. For
					// example, with day 5 and offset 4 at 1e20, offset 3 is used.
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = PassedOffsets[shift].DayOpenRegSession;
						else
							pline.y = PassedOffsets[shift].DayOpen;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.PrevClose:
					while (shift >= 0)
					{
						if (RegSession)
						{
							// The symbol's PrevClose replaces the computed reg-session close only
							// for the newest day, and only when it is nonzero and the computed-value
							// option is off.
							if (UsePrevClose && PassedSym != null && PassedSym.PrevClose != 0 && day == PassedOffsets.Length - 1)
								pline.y = PassedSym.PrevClose;
							else
								pline.y = PassedOffsets[shift].DayCloseRegSession;
						}
						else
							pline.y = PassedOffsets[shift].DayClose;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.SSR:
					while (shift >= 0)
					{
						if (RegSession)
						{
							// The SSR level is 90% of the previous close; for example, a close of
							// 50 gives 45.
							pline.y = PassedOffsets[shift].DayCloseRegSession * 0.9;
						}
						else
							pline.y = PassedOffsets[shift].DayClose * 0.9;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.PrevHigh:
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = PassedOffsets[shift].DayHighRegSession;
						else
							pline.y = PassedOffsets[shift].DayHigh;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.PrevLow:
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = PassedOffsets[shift].DayLowRegSession;
						else
							pline.y = PassedOffsets[shift].DayLow;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.PreHigh:
					pline.y = PassedOffsets[day].DayHighPreSession;
					break;
				case HLINEValue.PreLow:
					pline.y = PassedOffsets[day].DayLowPreSession;
					break;
				case HLINEValue.PostHigh:
					// Finds the nearest earlier offset marked EndDay and takes its post-session
					// high, so the line shows the prior session's post-market level on this day.
					int posth = day - 1;
					while (posth >= 0 && !PassedOffsets[posth].EndDay) posth--;
					if (posth >= 0)
						pline.y = PassedOffsets[posth].DayHighPostSession;
					break;
				case HLINEValue.PostLow:
					int postl = day - 1;
					while (postl >= 0 && !PassedOffsets[postl].EndDay) postl--;
					if (postl >= 0)
						pline.y = PassedOffsets[postl].DayLowPostSession;
					break;
				case HLINEValue.High52:
					pline.y = this.H52;
					break;
				case HLINEValue.Low52:
					pline.y = this.L52;
					break;
				case HLINEValue.HLAvg:
					if (RegSession)
						pline.y = (PassedOffsets[day].DayHighRegSession + PassedOffsets[day].DayLowRegSession) / 2;
					else
						pline.y = (PassedOffsets[day].DayHigh + PassedOffsets[day].DayLow) / 2;
					break;
				case HLINEValue.PrevHLAvg:
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = (PassedOffsets[shift].DayHighRegSession + PassedOffsets[shift].DayLowRegSession) / 2;
						else
							pline.y = (PassedOffsets[shift].DayHigh + PassedOffsets[shift].DayLow) / 2;
						if (shift == 0 || TimeBased || (pline.y > -1e10 && pline.y < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.VWAP:
					pline.y = PassedOffsets[day].VWAP;
					break;
				case HLINEValue.VWAPplusMDP:
					if (RegSession)
						pline.y = PassedOffsets[day].VWAP + (PassedOffsets[day].DayHighRegSession - PassedOffsets[day].DayLowRegSession) / 2;
					else
						pline.y = PassedOffsets[day].VWAP + (PassedOffsets[day].DayHigh - PassedOffsets[day].DayLow) / 2;
					break;
				case HLINEValue.VWAPminusMDP:
					if (RegSession)
						pline.y = PassedOffsets[day].VWAP - (PassedOffsets[day].DayHighRegSession - PassedOffsets[day].DayLowRegSession) / 2;
					else
						pline.y = PassedOffsets[day].VWAP - (PassedOffsets[day].DayHigh - PassedOffsets[day].DayLow) / 2;
					break;
				case HLINEValue.VWAPplusPrevMDP:
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = PassedOffsets[day].VWAP + (PassedOffsets[shift].DayHighRegSession - PassedOffsets[shift].DayLowRegSession) / 2;
						else
							pline.y = PassedOffsets[day].VWAP + (PassedOffsets[shift].DayHigh - PassedOffsets[shift].DayLow) / 2;
						if (shift == 0 || TimeBased || (PassedOffsets[shift].DayHigh > -1e10 && PassedOffsets[shift].DayHigh < 1e10)) break;
						shift--;
					}
					break;
				case HLINEValue.VWAPminusPrevMDP:
					while (shift >= 0)
					{
						if (RegSession)
							pline.y = PassedOffsets[day].VWAP - (PassedOffsets[shift].DayHighRegSession - PassedOffsets[shift].DayLowRegSession) / 2;
						else
							pline.y = PassedOffsets[day].VWAP - (PassedOffsets[shift].DayHigh - PassedOffsets[shift].DayLow) / 2;
						if (shift == 0 || TimeBased || (PassedOffsets[shift].DayHigh > -1e10 && PassedOffsets[shift].DayHigh < 1e10)) break;
						shift--;
					}
					break;
			}
			// Inverted charts plot every level as a negative magnitude.
			if (ShouldInvert) pline.y = -Math.Abs(pline.y);
			// A zero level is treated as missing (1e20), except for a fixed value, where 0 is a
			// real level.
			if (pline.y == 0 && ValToShow != HLINEValue.AbsoluteValue)
				pline.y = 1e20;

			//need to recalc paintbar min/max
			if (prev != pline.y)
				switch (ValToShow)
				{
					// A changed live value sets SetXClipPoint to -1; a changed day-based value
					// sets it to 1.
					case HLINEValue.Last:
					case HLINEValue.Bid:
					case HLINEValue.Ask:
						SetXClipPoint = -1;
						break;
					default:
						SetXClipPoint = 1;
						break;
				}
		}

		/// <summary>
		/// Rebuilds lines and publishes the newest day's level in ValueToShow[0]. A full recalc
		/// sizes lines from the StartDay count and fills every slot (or only the last one with
		/// ShowOnlyLast). Otherwise only the newest day, from lastDayStart on, is refreshed.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			int DayNum = -1;
			int day = -1;
			try
			{
				CandleInterval = interval;
				RegSession = ParamValues[ID_RegSession].IntValue != 0;
				// The parameter is inverted here: an unchecked "Always Use Computed Value" lets
				// the symbol's PrevClose be used.
				UsePrevClose = ParamValues[ID_PrevCloseComputed].IntValue == 0;
				bool ShowOnlyLast = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
				if (FullRecalc)
				{
					CacheXCoord = -1;
					lines = null;
					lastDayStart = 0;
					totalNumDays = 0;
					for (int i = 0; i < PassedOffsets.Length; i++)
						if (PassedOffsets[i].StartDay)
						{
							totalNumDays++;
							// With ShowOnlyLast, lastDayStart ends at the newest StartDay, and
							// DayNum points at the last slot, so earlier slots stay at their
							// defaults.
							if (ShowOnlyLast)
								lastDayStart = i;
						}
					lines = new HLine[totalNumDays];

					DayNum = ShowOnlyLast ? totalNumDays - 1 : 0;
				}
				else
					DayNum = totalNumDays - 1;

				numdays = totalNumDays;
				SetXClipPoint = 0;

				HLINEValue ValToShow = (HLINEValue)ParamValues[ID_Value].IntValue;
				// Last replaces the per-day array with a single line spanning from the first day
				// (or the newest day's start with ShowOnlyLast) to the end of the data.
				if (ValToShow == HLINEValue.Last)
				{
					lastDayStart = 0;
					DayNum = 0;
					totalNumDays = 1;
					numdays = 1;
					lines = new HLine[1];
					lines[0].label = ((HLINEValue)ParamValues[ID_Value].IntValue).ToString();
					if (ShowOnlyLast)
					{
						int offsi = PassedOffsets.Length - 1;
						while (!PassedOffsets[offsi].StartDay) offsi--;
						// With an interval of 1 the span runs in candle indices widened by 0.49 on
						// each side, so StartCandle 120 gives xLeft 119.51.
						lines[0].xLeft = interval == 1 ? PassedOffsets[offsi].StartCandle - .49 : PassedOffsets[offsi].ChartFrom / 10000;
					}
					else
						lines[0].xLeft = interval == 1 ? PassedOffsets[0].StartCandle - .49 : PassedOffsets[0].ChartFrom / 10000;
					lines[0].xRight = interval == 1 ? PassedOffsets[PassedOffsets.Length - 1].EndCandle + .49 : PassedOffsets[PassedOffsets.Length - 1].ChartTo / 10000;
					double prevval = lines[0].y;
					if (RegSession)
						lines[0].y = PassedOffsets[PassedOffsets.Length - 1].DayCloseRegSession;
					else
						lines[0].y = PassedOffsets[PassedOffsets.Length - 1].DayClose;
					//need to recalc paintbar min/max
					if (prevval != lines[0].y)
						SetXClipPoint = -1;
				}
				else
				{
					// day indexes every offset, while DayNum counts only day slots. A slot's level
					// is computed at its StartDay, and DayNum moves on at its EndDay.
					day = lastDayStart; //day will be day number in all day array
					for (; day < PassedOffsets.Length && DayNum < lines.Length; day++)//here day is number of all day colection including single days...so I have to recalc proper day index
					{
						if (PassedOffsets[day].StartDay)
						{
							lastDayStart = day;
							lines[DayNum].xLeft = interval == 1 ? PassedOffsets[day].StartCandle - .49 : PassedOffsets[day].ChartFrom / 10000;
							CalcHorizLine(ref lines[DayNum], day, interval != 1);
						}
						if (PassedOffsets[day].EndDay)
						{
							// With an interval of 1, walks back from the EndDay offset until one
							// with a nonzero EndCandle is found, so the line end is not set from
							// an offset with EndCandle 0.
							for (int i = day; i >= 0; i--)
							{
								lines[DayNum].xRight = interval == 1 ? PassedOffsets[i].EndCandle + .49 : PassedOffsets[i].ChartTo / 10000;
								if (interval != 1 || PassedOffsets[i].EndCandle != 0)
									break;
							}
							DayNum++;
						}
					}
				}

				// The newest slot supplies the indicator value. With no StartDay offsets the index
				// is -1, and the exception is logged by the catch below.
				ValueToShow[0] = lines[totalNumDays - 1].y;
			}
			catch (System.Exception ex)
			{
				// The log text records the array length and both counters to show where the walk
				// stopped.
				string errdeets = null;
				if (lines == null) errdeets = "Recalculate: lines=null";
				else
					errdeets = String.Format("Recalculate: lines.Length={0}, DayNum={1}, day={2} Symbol", lines.Length, DayNum, day);
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, errdeets));
			}
		}
	}
}
