/*
 * Renders a compact price chart of a symbol's candle closes into one cached bitmap, which grid
 * cells and quote tiles paint from. CreateChart works out the visible window and price range, then
 * builds a filled polygon under the close line and can overlay Y and X axis grids. It either
 * redraws in full or repaints only the columns right of the last few drawn points. It remembers
 * the last candle count, timestamp, close, ranges and period, so an unchanged chart is skipped and
 * a changed scale forces a full redraw. The paint methods and CreateChart share the bitmap under
 * ChartImageLock; when no bitmap exists they request a full update, which UpdateChartData later
 * takes and clears in one atomic step. Set Historical before Period, because the Period setter
 * picks the candle size from the current mode.
 */
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR
{
	public class ChartInlineChart : ChartDataObject
	{
		/// <summary>
		/// Pixel size the bitmap is built at; when it differs from the bitmap's own size, the paint
		/// methods rebuild the bitmap.
		/// </summary>
		private Size _size;

		/// <summary>
		/// Used only when ForDetailed is set: DetailedBack replaces the background and DetailedLine
		/// the outline, and DetailedGrad1 and DetailedGrad2 form the vertical fill gradient.
		/// DetailedGrad1 also tints the dashed grid lines.
		/// </summary>
		public Color DetailedBack;
		public Color DetailedLine;
		public Color DetailedVertAxisFont;
		public Color DetailedGrad1;
		public Color DetailedGrad2;
        /// <summary>
        /// NumDays used in intraday mode; NUMDAYS_Hist is the value used in historical mode.
        /// </summary>
        private const int NUMDAYS_Intraday = 2;
		private const int NUMDAYS_Hist = 99999;
		// Intraday chart X values are milliseconds (DateTime ticks / 10000).
		private const long OtherSizeDivider = 10000;

		/// <summary>
		/// Pixel position of the last drawn point, set at the end of each completed drawing pass.
		/// </summary>
		public int lastX = 0, lastY = 0;

		private Image _chartImage = null;

		/// <summary>
		/// Paddings in pixels: PadLeft shifts every x coordinate, and PadBot with PadBotAddGrid
		/// raises the bottom of the plot area.
		/// </summary>
		public int PadTop = 0, PadBot = 0, PadLeft = 0, PadRight = 0;
		/// <summary>
		/// One text line height reserved under the plot when ShowXGrid is on, otherwise zero; set
		/// at the start of each drawing pass.
		/// </summary>
		private int PadBotAddGrid = 0;
		public bool ShowYGrid = false;
		/// <summary>
		/// Width of the widest Y axis label measured so far; it only grows in this code. If it
		/// changes while the axis is drawn on the right, CreateChart draws again.
		/// </summary>
		public int MaxGridWidth = 0;
		public Font font = null;
		public bool ShowXGrid = false;
		public bool AxisOnRight = false;
		private TimeConverter timeConverter;
		/// <summary>
		/// Default span of 30 minutes, expressed in ticks.
		/// </summary>
		private long _period = (1800L * TimeSpan.TicksPerSecond);
		/// <summary>
		/// Alpha of TranspBackColor, the background that is actually painted.
		/// </summary>
		private int _backAlpha = 255;
		private bool _fill = true;

		private Color BackColor = Color.Black;
		private Color TranspBackColor = Color.Black;
		private Color FillColor = Color.Black;
		private Color LineColor = Color.White;
		private Color VertAxisFontColor = Color.White;
		public object ChartImageLock = new object();

		/// <summary>
		/// State of the last finished drawing pass, which CreateChart compares against to skip,
		/// extend or fully redraw; a LastNumChartCandles of 1 forces the next pass to be full.
		/// </summary>
		private int LastNumChartCandles = 1;
		private long LastTimeStamp = 0;
		private double LastPrice = 0;
		private double LastMinY = 0;
		private double LastMaxY = 0;
		private long LastPeriod = 0;
		/// <summary>
		/// Left and right ends of the x axis from the last pass: milliseconds in intraday mode,
		/// candle indices in historical mode.
		/// </summary>
		private double LastMinT = 0, LastMaxT = 0;
		/// <summary>
		/// Shift register of the candle indices at which the last five distinct pixel columns
		/// began. Slot 0 is where an incremental redraw restarts, and a 0 there makes the next pass
		/// full.
		/// </summary>
		private int[] LastTickBundleTick = new int[5];
		/// <summary>
		/// Y pixel of the last point, compared on the next pass to form the return value.
		/// </summary>
		private float LastYPoint = 0;
		/// <summary>
		/// Widest abbreviated month name at lastfontsize, measured once per font size.
		/// </summary>
		private int MaxMonthWidth = 0;
		private float lastfontsize = 0;
		/// <summary>
		/// One X axis label: dt is its time, x the grid line position, and xlabel and wid the left
		/// edge and width of its text; type is 1 for a year marker and 0 for a month or clock time.
		/// </summary>
		private class XAxisLabel
		{
			public string label;
			public long dt = 0;
			public int xlabel = 0;
			public int x;
			public int wid = 0;
			public int type = 0;
		}
		/// <summary>
		/// Cursor passed by ref to the time converter; reset to null whenever a new converter is
		/// fetched.
		/// </summary>
		private int? timeindex = null;
		public enum UpdateType { None, Redraw, Update, Full };
		private struct XAxisTick
		{
			public long dt;
			public float x;
		}
		/// <summary>
		/// Labels built on the last full redraw, newest first; incremental passes draw them again
		/// unchanged.
		/// </summary>
		private List<XAxisLabel> XAxisLabels = new List<XAxisLabel>();
		private bool WasAxisOnRight = false;
		/// <summary>
		/// Chart time in milliseconds of the latest day start when Period is -2, drawn as a faded
		/// vertical divider; -1 means no divider.
		/// </summary>
		private long XDayLine = 0;

		/// <summary>
		/// Set at the end of every CreateChart pass, including one that returns early or fails.
		/// </summary>
		public bool ChartDrawn = false;

		/// <summary>
		/// Sets intraday defaults: two days of one-minute candles drawn as an area, with extended
		/// hours shown.
		/// </summary>
		public ChartInlineChart(SymbolData existingSymbolData)
			: base("INLINE", existingSymbolData, false)
		{
			NumDays = NUMDAYS_Intraday;
			ChartType = MTChartType.Area;
			CandleSize = TimeSpan.TicksPerMinute;
			ShowExtendedHours = ChartExtendedHoursDisplay.Show;
			TimeframeID = existingSymbolData.DefaultTimeFrameID;
		}
		/// <summary>
		/// Keeps the base defaults; a null scheme leaves the black and white starting colors.
		/// </summary>
		public ChartInlineChart(SymbolData existingSymbolData, ColorScheme scheme, bool NotForChart = false)
			: base("INLINE2", existingSymbolData, NotForChart)
		{
			if (scheme != null) ColorScheme = scheme;
			TimeframeID = existingSymbolData.DefaultTimeFrameID;
		}

		public Size ChartSize 
		{ 
			get{ return _size; }
			set { _size = value; } 
		}
		public bool ForTile { get; set; } = false;
		public bool ForDetailed { get; set; } = false;

		public long Period
		{
			get { return _period; }
			// In historical mode each candle is one unit. In intraday mode, spans over six hours
			// and -2, which adds the previous day, use five-minute candles; any other value uses
			// one-minute candles.
			set 
			{
				if (Historical) CandleSize = 1; 
				else if (value == -2 || value > 6L * TimeSpan.TicksPerHour) 
				{
					CandleSize = 5L * TimeSpan.TicksPerMinute;
				}
				else CandleSize = TimeSpan.TicksPerMinute;
				_period = value;
			}
		}
		/// <summary>
		/// Hides the base property: the setter switches mode by setting Intraday and NumDays
		/// together, and the getter reports base.Historical.
		/// </summary>
		public new bool Historical
		{
			get {return base.Historical;}
			set 
			{
				if (value) 
				{
					Intraday = false;
					NumDays = NUMDAYS_Hist;
				}
				else
				{
					NumDays = NUMDAYS_Intraday;
					Intraday = true;
				}
			}
		}
		public int BackAlpha
		{
			get { return _backAlpha; }
			// Every assignment recomputes TranspBackColor, but only a changed value raises
			// ChartDefChanged, which makes the next paint rebuild the bitmap.
			set 
			{
				if (_backAlpha != value)
				{
					_backAlpha = value;
					ChartDefChanged = true;
				}
				TranspBackColor = Color.FromArgb(_backAlpha, BackColor);
			}
		}
		/// <summary>
		/// Whether tile charts fill the area under the line; the outline is drawn either way.
		/// </summary>
		public bool TileChartFill
		{
			get { return _fill; }
			set 
			{
				if (_fill != value) 
				{
					_fill = value;
					ChartDefChanged = true;
				}
			}
		}
		/// <summary>
		/// Raised by any change to colors, alpha or fill, and cleared by CreateChart once it holds
		/// the lock; the paint methods check it to force a full rebuild.
		/// </summary>
		public bool ChartDefChanged { get; private set; } = false;
		public ColorScheme ColorScheme
		{
			// Write-only, and null is ignored. The colors are replaced and ChartDefChanged raised
			// only if a color differs, or if TranspBackColor's alpha no longer equals BackAlpha.
			set
			{
				if (value == null) return;
				if (BackColor != value.InlineGraphBack || FillColor != value.InlineGraphFill || LineColor != value.InlineGraphOutline || VertAxisFontColor != value.InlineVertAxisFontColor || BackAlpha != TranspBackColor.A)
				{
					BackColor = value.InlineGraphBack;
					TranspBackColor = Color.FromArgb(BackAlpha, BackColor);
					FillColor = value.InlineGraphFill;
					VertAxisFontColor = value.InlineVertAxisFontColor;
					LineColor = value.InlineGraphOutline;
					ChartDefChanged = true;
				}
			}
		}
		/// <summary>
		/// Disposes the cached bitmap; after this the paint methods request a full update instead
		/// of drawing.
		/// </summary>
		public void ClearImage()
		{
			if (_chartImage != null) _chartImage.Dispose();
			_chartImage = null;
			lastX = -10; lastY = -10;		// to get around issue when mouse is at same location when chart is recreated
		}
		public Image ChartImage
		{
			get { return _chartImage; }
		}
		/// <summary>
		/// Returns a new bitmap of ChartSize, or 1x1 when either side is zero or less, cleared to
		/// the background; the Graphics is disposed on return and the bitmap belongs to the caller.
		/// </summary>
		private Image BlankChartImage
		{
			get
			{
				Image tempI = null;
				if (_size.Width > 0 && _size.Height > 0)
				{
					tempI = new Bitmap(_size.Width, _size.Height);
				}
				else
				{
					tempI = new Bitmap(1, 1);
				}
				using (Graphics tempgraphic = Graphics.FromImage(tempI))
				{
					tempgraphic.Clear(TranspBackColor);
					return tempI;
				}
			}
		}

		/// <summary>
		/// Draws horizontal price grid lines with labels at round steps. The label height sets how
		/// many lines fit, ChartInfo.AdjustIncrement rounds the raw step, and botY with yConvert
		/// (price per pixel) maps each price to a pixel row. Failures are logged and the grid is
		/// left partly drawn.
		/// </summary>
		private void DrawYAxisGrid(bool OnLeft, bool RightExtraSpace, Graphics g, Font font, double minY, double maxY, Size _size, int botY, double yConvert)
		{
			// A min above max, as left by sentinel ranges, is replaced so the arithmetic below
			// stays finite.
			if (minY > maxY)
			{
				minY = 1;
				maxY = 2;
			}
			int ts = Convert.ToInt32("0".Measure(g, font).Height);
			int drawingheight = _size.Height - PadTop - PadBot - PadBotAddGrid;
			// One line per label height plus two pixels, and at least one line.
			int numlines = drawingheight / (ts + 2);
			if (!(numlines > 0)) numlines = 1;
			double inc = (maxY - minY) / numlines;
			// A flat range has no steps to show.
			if (maxY == minY) return;
			double minimum;
			try
			{
				inc = ChartInfo.AdjustIncrement(inc, this.SmallestIncrement);

				// First multiple of inc at or below minY, with a 1% tolerance so a minY just under
				// a multiple snaps up to it. Example: minY 10.3 and inc 0.5 give truncate(20.61) =
				// 20, so the first label is 10.0.
				minimum = Math.Truncate((minY + inc / 100) / inc) * inc;
				try
				{
					// Enough slots for every step up to maxY plus one; a step so small that the
					// count overflows an int is logged and the grid is skipped.
					numlines = Convert.ToInt32(Math.Truncate((maxY - minimum) / inc) + 2);
				}
				catch (Exception e)
				{
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"Can't draw Y axis: maxY = {maxY}, miny = {minY}, Minimum = {minimum} inc = {inc}");
					MTError.AddError(error);
					return;
				}
				double[] ytickval = new double[numlines];
				string[] ytick = new string[numlines];
				int[] ytickwid = new int[numlines];
				int[] ypoints = new int[numlines];
				int i = 0;
				string DecimalPoint = MTSettings.AppCulture.NumberFormat.NumberDecimalSeparator;
				// The step sets the decimal places: 0.25 prints as 0.2500000000, trims to 0.25 and
				// leaves 2 digits, so the pattern ends in .00.
				string temp = inc.ToString("F10", MTSettings.AppCulture);
				temp = temp.TrimEnd(new char[] { '0' });
				int numdecimals = temp.Length - temp.IndexOf(DecimalPoint) - 1;
				string pattern = "#,###,###,##0." + "0000000000".Substring(0, numdecimals);
				// The inc/100 slack lets a label land exactly on maxY despite floating point
				// drift.
				for (double y = minimum; y < maxY + inc / 100; y += inc)
				{
					ytickval[i] = y;
					ytick[i] = ChartWindow.FormatLabel(Symbol.IsCryptoCurrency, IsBTC, y, inc, pattern, true);
					ytickwid[i] = Convert.ToInt32(ytick[i].Measure(g, font).Width);
					ypoints[i] = Convert.ToInt32(botY - (ytickval[i] - minY) / yConvert);
					if (ytickwid[i] > MaxGridWidth) MaxGridWidth = ytickwid[i];
					i++;
				}
				// The label band is the background faded toward black, at half opacity; the grid
				// dashes are DetailedGrad1 faded toward white, at about 70% opacity.
				Color gridClr = TranspBackColor.Fade(Color.Black, 0.5);
				Color gridClr2 = DetailedGrad1.Fade(Color.White, 0.3);
				using (SolidBrush gb = new SolidBrush(Color.FromArgb(128, gridClr.R, gridClr.G, gridClr.B)))
				{
					using (SolidBrush br = AxisOnRight ? new SolidBrush(DetailedVertAxisFont) : new SolidBrush(DetailedLine))
					{
						using (Pen pen = new Pen(Color.FromArgb(178, gridClr2.R, gridClr2.G, gridClr2.B)))
						{
							pen.DashStyle = DashStyle.Dash;
							// A band sits behind the labels on the left, or on the right unless
							// AxisOnRight is set.
							if (OnLeft) g.FillRectangle(gb, 0, 0, MaxGridWidth + 3, _size.Height);
							else if (!AxisOnRight) g.FillRectangle(gb, _size.Width - MaxGridWidth - 4, 0, MaxGridWidth + 3, _size.Height);
							for (i = 0; i < numlines; ++i)
							{
								// Rows whose label would overlap the bottom two label heights,
								// where the X axis labels go, are left out, as is a row exactly at
								// the top edge.
								if (ShowXGrid && ypoints[i] - ts / 2 >= _size.Height - ts * 2) { }
								else if (ypoints[i] == 0) { }
								else
								{
									int x = 2;
									// On the left the text starts at x=2 and the dash runs from
									// its right end across the chart; on the right the text ends
									// at the edge and the dash runs from x=0 up to it.
									if (OnLeft)
									{
										g.DrawString(ytick[i], font, br, x, ypoints[i] - ts / 2);
										g.DrawLine(pen, ytickwid[i], ypoints[i], _size.Width, ypoints[i]);
									}
									else
									{
										x = _size.Width - 1 - MaxGridWidth;
										g.DrawString(ytick[i], font, br, x, ypoints[i] - ts / 2);
										g.DrawLine(pen, 0, ypoints[i], x - 1, ypoints[i]);
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"ChartCandles.Count={(ChartCandles == null ? "null" : ChartCandles.Count.ToString())}, miny={minY} maxy={maxY}");
				MTError.AddError(error);
				return;
			}
		}

		/// <summary>
		/// Draws vertical time grid lines with labels in a band along the bottom. On a full redraw
		/// it rebuilds XAxisLabels: clock times at round minute steps in intraday mode, month and
		/// year markers in historical mode. Otherwise it redraws the saved labels. minX and maxX
		/// bound the x window in the units xConvert uses.
		/// </summary>
		private void DrawXAxisGrid(bool OnLeft, bool RightExtraSpace, bool FullRedraw, Graphics g, Font font, long minX, long maxX, Size _size, int botY, double xConvert)
		{
			// Width of the left band that labels must avoid when ShowYGrid is on.
			int lNegOneLeft = MaxGridWidth;
			if (timeConverter == null)
			{
				timeConverter = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
				timeindex = null;
			}
			int lLabelHeight = Convert.ToInt32("0".Measure(g, font).Height);
			int widthDeduct = 0;
			if (FullRedraw)
			{
				XAxisLabels.Clear();
				
				// Month name widths are measured again only when the font size changes.
				if (MaxMonthWidth == 0 || lastfontsize != font.Size)
				{
					lastfontsize = font.Size;
					MaxMonthWidth = 0;
					for (int M = 1; M < 13; ++M)
					{
						int tempwid = Convert.ToInt32(MTSettings.AppCulture.DateTimeFormat.GetAbbreviatedMonthName(M).Measure(g, font).Width);
						MaxMonthWidth = Math.Max(MaxMonthWidth, tempwid);
					}
				}
				widthDeduct = MaxMonthWidth;

				int endWidth = _size.Width - PadLeft - PadRight;
				int lastLine = _size.Width;

				// Show number of hours/minutes for intraday
				if (!Historical)
				{
					// Intraday x values are milliseconds; multiplying by 10000 gives ticks for the
					// DateTime math.
					minX *= 10000;
					maxX *= 10000;
					widthDeduct = Convert.ToInt32("00:00".Measure(g, font).Width);
					// The step is chosen so that about one "00:00" label fits per step. Example:
					// 390 minutes over 300 usable pixels with 30-pixel labels gives 10 labels of
					// 39 minutes each, rounded up to the 60-minute step. Beyond 480 minutes the
					// raw step is kept.
					int maxticks = Math.Max(1, (_size.Width - PadLeft - PadRight) / widthDeduct);
					long hoursperY = (maxX - minX) / maxticks;
					int[] mins = new int[] { 5, 10, 15, 30, 60, 90, 120, 150, 180, 240, 300, 360, 420, 480 };
					foreach (int min in mins)
					{
						if (hoursperY < TimeSpan.TicksPerMinute * min)
						{
							hoursperY = TimeSpan.TicksPerMinute * min;
							break;
						}
					}
					long nexttick = (maxX / hoursperY) * hoursperY;
					while (nexttick >= minX)
					{
						int xt = Convert.ToInt32((nexttick - minX) / (OtherSizeDivider * xConvert)) + PadLeft;
						// Walks back from the last round step at or below maxX. Each label is
						// centred on its line, but is pushed left so it ends no later than where
						// the label to its right begins.
						int xpt = Math.Min(lastLine - widthDeduct, xt - widthDeduct/2);

						// Labels show the display-zone local time of the original timestamp; when
						// ChartToOrig returns -1, the chart time itself is used.
						long ti = ChartToOrig(nexttick);
						if (ti == -1) ti = nexttick;
						DateTime dt = new DateTime(ti);
						dt = timeConverter.UTCToLocal(dt, ref timeindex);
						XAxisLabels.Add(new XAxisLabel { dt = nexttick, xlabel = xpt, x = Convert.ToInt32(xt), wid = widthDeduct, type = 0, label = dt.ToString("HH:mm") });
						lastLine = xpt;
						nexttick -= hoursperY;
					}
				}
				else
				{
					// In historical mode minX and maxX arrive as candle indices; OrigMaxX keeps
					// the left index for positioning, while minX and maxX become original
					// timestamps.
					widthDeduct = MaxMonthWidth; 
					int last = ChartCandles.Count - 1;
					long OrigMaxX = minX;
					minX = ChartCandles[Convert.ToInt32(minX)].OrigTimestamp;
					maxX = ChartCandles[Convert.ToInt32(maxX)].OrigTimestamp;
					DateTime dt = new DateTime(maxX);
					// Starts at the first of the month holding the last candle and walks back
					// month by month.
					dt = new DateTime(dt.Year, dt.Month, 1);
					lastLine = _size.Width;
					float lastxt = 0;
					int addmonth = 0;
					int lastyear = 0;
					DateTime lastdt = default(DateTime);
					while (dt.Ticks >= minX)
					{
						// Moves last back to the newest candle at or before the month start. An
						// exact match puts the line on that candle, otherwise it goes halfway past
						// it, and reaching the first candle ends the walk.
						while (last >= 0)
						{
							if (ChartCandles[last].OrigTimestamp <= dt.Ticks) break;
							--last;
						}
						if (ChartCandles[last].OrigTimestamp == dt.Ticks)
						{
							lastxt = last;
						}
						else
						{
							if (last == 0) break;
							lastxt = last + 0.5f;
						}
						int xt = Convert.ToInt32(((lastxt - OrigMaxX) / xConvert)) + PadLeft;
						string ytickLABEL = MTSettings.AppCulture.DateTimeFormat.GetAbbreviatedMonthName(dt.Month);
						float sizeOfTick = widthDeduct;
						float lastxpt;
						// January always gets a two-digit year label of type 1 and restarts the
						// step search.
						if (dt.Month == 1)
						{
							sizeOfTick = "'00".Measure(g, font).Width;
							lastxpt = xt - sizeOfTick / 2;
							XAxisLabels.Add(new XAxisLabel { dt = dt.Ticks, wid = Convert.ToInt32(sizeOfTick), xlabel = Convert.ToInt32(lastxpt), x = xt, type = 1, label = "'" + (dt.Year % 100).ToString() });
							lastLine = Convert.ToInt32(lastxpt);
							lastyear = 0;
							lastdt = dt;
						}
						else 
						{
							// Other months are labelled only if they fit left of the previous
							// label, or once a step is known. After the second label, the gap in
							// months back to the previous label, capped at 12, becomes the step.
							// Example: December fits, November does not and October does, so the
							// step becomes 2, giving August, June, April, then a jump to January.
							if (lastyear > 0 || xt + sizeOfTick / 2 < lastLine)
							{
								lastxpt = xt - sizeOfTick / 2;
								XAxisLabels.Add(new XAxisLabel { dt = dt.Ticks, wid = Convert.ToInt32(sizeOfTick), xlabel = Convert.ToInt32(lastxpt), x = xt, type = 0, label = ytickLABEL });
								lastLine = Convert.ToInt32(lastxpt);
								if (lastdt.Ticks != 0 && lastyear == 0)
								{
									lastyear = (lastdt.Year * 12 + lastdt.Month) - (dt.Year * 12 + dt.Month);
									if (lastyear > 12) lastyear = 12;
								}
								lastdt = dt;
							}
						}
						int toAddMonth = Math.Max(1, lastyear);
						// A step that would cross January lands on January 1 instead, so every
						// year boundary is visited.
						if (dt.Month != 1 && dt.Month - toAddMonth < 1)
						{
							{
								dt = new DateTime(dt.Year, 1, 1);
							}
						}
						else dt = dt.AddMonths(-toAddMonth);
						last--;
					}
				}
				// Labels run newest first; where a year label reaches within 4 pixels of the newer
				// label to its right, that newer label is dropped.
				int i = XAxisLabels.Count - 1;
				while (i >= 1)
				{
					if (XAxisLabels[i].type == 1 && XAxisLabels[i].xlabel + XAxisLabels[i].wid >= XAxisLabels[i - 1].xlabel + 4)
					{
						XAxisLabels.RemoveAt(i - 1);
					}
					--i;
				}
			}

			{
				Color gridClr = TranspBackColor.Fade(Color.Black, 0.5);
				Color gridClr2 = DetailedGrad1.Fade(Color.White, 0.3);
				using (SolidBrush gb = new SolidBrush(Color.FromArgb(128, gridClr.R, gridClr.G, gridClr.B)))
				{
					using (SolidBrush dtBrush = new SolidBrush(LineColor))
					{
						using (Pen gp2 = new Pen(Color.FromArgb(178, gridClr2.R, gridClr2.G, gridClr2.B)))
						{
							using (Pen gp = new Pen(LineColor))
							{
								gp2.DashStyle = DashStyle.Dash;
								g.FillRectangle(gb, 0, _size.Height - lLabelHeight, _size.Width + 3, _size.Height);
								for (int i = 0; i < XAxisLabels.Count; ++i)
								{
									XAxisLabel crt = XAxisLabels[i];
									// With a Y axis shown, labels under its band are skipped. On
									// the right only the first, rightmost label is tested against
									// the band width, because the threshold then widens to the
									// full width.
									if (ShowYGrid)
									{
										if (OnLeft && crt.x < lNegOneLeft) continue;
										else if (!OnLeft && crt.x > _size.Width - PadLeft - lNegOneLeft) continue;
									}
									// Year labels get a solid line in LineColor, with text 2
									// pixels higher; other labels get a dashed line. Text is drawn
									// only where it clears the Y axis band.
									if (crt.type != 0)
									{
										g.DrawLine(gp, crt.x, 0, crt.x, _size.Height - lLabelHeight - 2);
										if (OnLeft)
										{
											if (crt.xlabel > lNegOneLeft - widthDeduct/2) g.DrawString(crt.label, font, dtBrush, crt.xlabel, _size.Height - lLabelHeight - 2);
										}
										else
										{
											if (crt.xlabel < _size.Width - PadLeft - MaxGridWidth +widthDeduct/2) g.DrawString(crt.label, font, dtBrush, crt.xlabel, _size.Height - lLabelHeight - 2);
										}
									}
									else
									{
										g.DrawLine(gp2, crt.x, 0, crt.x, _size.Height - lLabelHeight);
										if (OnLeft)
										{
											if (crt.xlabel > lNegOneLeft - widthDeduct / 2) g.DrawString(crt.label, font, dtBrush, crt.xlabel, _size.Height - lLabelHeight);
										}
										else
										{
											if (crt.xlabel < _size.Width - PadLeft - MaxGridWidth + widthDeduct / 2) g.DrawString(crt.label, font, dtBrush, crt.xlabel, _size.Height - lLabelHeight);
										}
									}

									if (!OnLeft) lNegOneLeft = 0;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Renders into the cached bitmap. It returns false when it skips work: nothing changed,
		/// too little data for a detailed chart, a bitmap of 3 pixels or less, or a historical
		/// chart with no full redraw due. isTile, when given, sets ForTile. The loop runs once
		/// more, in full, when a right-hand Y axis changed MaxGridWidth during drawing, because the
		/// plot width depends on it.
		/// </summary>
		public virtual bool CreateChart(bool? isTile = null)
		{
			int lNegOneLeft = MaxGridWidth;
			bool lNegOneAxisOnRight = false;
			int repeatLoopCount = 0;
			while (true)
			{
				repeatLoopCount++;
				if (isTile != null) ForTile = (bool)isTile;
				int start = 0;
				bool returnvalue = true;
				// A detailed chart with fewer than two candles shows a centred "Not enough data"
				// notice on DetailedBack instead of a plot.
				if (ForDetailed && (ChartCandles == null || ChartCandles.Count <= 1))
				{
					if (_size.Width > 0 && _size.Height > 0)
					{
						lock (ChartImageLock)
						{
							if (_chartImage == null || _chartImage.Size != _size)
							{
								try
								{
									_chartImage = new Bitmap(_size.Width, _size.Height);
								}
								catch (Exception e)
								{
									MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, string.Format("CreateChart {0} {1} bad", _size.Width, _size.Height), null, e, null);
									MTError.AddError(error);
								}
							}
							using (Graphics gg = Graphics.FromImage(_chartImage))
							{
								gg.Clear(DetailedBack);
								using (SolidBrush br = new SolidBrush(MTThemes.GetColor(Theme_Color.BoldText)))
								{
									string text = "Not enough data";
									var size = text.Measure(gg, font);
									gg.DrawString(text, font, br, _size.Width/2 - size.Width/2f, _size.Height/2 - size.Height/2f);
								}
							}
						}
					}
					return false;
				}
				if (MTLogging.Level(40)) Trace.WriteLine(String.Format("ChartInlineChart - CreateChart START = {0}, ", Symbol.Symbol));

				try
				{
					// Nothing that affects the picture has changed since the last pass: same axis
					// side, candle count, last timestamp, last close and period.
					if (WasAxisOnRight == AxisOnRight && repeatLoopCount == 1 && _chartImage != null && ChartCandles != null && ChartCandles.Count > 0 && ChartCandles.Count == LastNumChartCandles
						 && ChartCandles[ChartCandles.Count - 1].Timestamp == LastTimeStamp && ChartCandles[ChartCandles.Count - 1].Close == LastPrice && Period == LastPeriod && ChartDrawn)
					{
						returnvalue = false;
						return false;
					}

					// Incremental passes start from the saved ranges and can only widen them.
					double y1 = LastMinY, y2 = LastMaxY;
					double y0 = LastMinT, maxT = LastMaxT;
					lock (ChartImageLock)
					{
						// Cleared under the lock, so a change made while this pass runs is seen by
						// the next paint.
						ChartDefChanged = false;
						if (_chartImage == null || _chartImage.Size != _size)
						{
							// A new bitmap needs a full redraw; bitmaps of 3 pixels or less on a
							// side are not drawn.
							if (_size.Width > 3 && _size.Height > 3)
							{
								_chartImage = new Bitmap(_size.Width, _size.Height);
								LastNumChartCandles = 1;
							}
							else
							{
								returnvalue = false;
								return false;
							}
						}
						// Full when it is a repeat pass, the axis side moved, the candle count,
						// last timestamp or period changed, or nothing has been drawn yet. So
						// outside a repeat pass, an incremental pass happens only when the last
						// candle's close alone has changed.
						bool FullRedraw = (repeatLoopCount == 2 || WasAxisOnRight != AxisOnRight || LastNumChartCandles == 1 || ChartCandles.Count != LastNumChartCandles || ChartCandles[ChartCandles.Count - 1].Timestamp != LastTimeStamp ||
								Period != LastPeriod) || !ChartDrawn;
						WasAxisOnRight = AxisOnRight;
						if (FullRedraw)
						{
							// Sentinels: the first close scanned replaces both.
							y1 = double.MaxValue;
							y2 = double.MinValue;
						}
						float lastxpt = 0;
						using (Graphics g = Graphics.FromImage(_chartImage))
						{
							if (ShowXGrid)
							{
								int ts = Convert.ToInt32("0".Measure(g, font).Height);
								PadBotAddGrid = ts;
							}
							else PadBotAddGrid = 0;
							if (!FullRedraw)
							{
								// Starts at the previous last candle, whose close may have moved;
								// a changed range alters the scale, so everything is redrawn.
								for (int i = LastNumChartCandles - 1; i < ChartCandles.Count; ++i)
								{
									if (ChartCandles[i].Close < y1) y1 = ChartCandles[i].Close;
									if (ChartCandles[i].Close > y2) y2 = ChartCandles[i].Close;
								}
								if (y1 != LastMinY || y2 != LastMaxY) FullRedraw = true;
							}
							// Historical charts are never drawn incrementally; the bitmap stays as
							// it was.
							if (!FullRedraw && Historical)
							{
								return false;
							}
							if (ForDetailed) TranspBackColor = DetailedBack;
							LastNumChartCandles = 1;    // until the candles are drawn: a chart cleared for want of them is drawn in full next time
							if (ChartCandles == null)
							{
								g.Clear(TranspBackColor);
								return true;
							}
							else
							{
								if (ChartCandles.Count == 0)
								{
									// possible that there is no data to display
									g.Clear(TranspBackColor);
									return true;
								}
								else if (ChartCandles.Count == 1)
								{
									// possible that there is no data to display
									g.Clear(TranspBackColor);
									return true;
								}
								else
								{
									List<PointF> ps = new List<PointF>();
									XDayLine = -1;
									start = ChartCandles.Count - 1;
									// A full pass, or one with no saved restart point, recomputes
									// the window from the newest candle backwards.
									if (FullRedraw || LastTickBundleTick[0] == 0)
									{
										LastTickBundleTick = new int[5];
										if (Historical)
										{
											// Historical x is the candle index. Period 0 means
											// since January 1 of the current year, a negative
											// value that many years back, 1 to 100 that many
											// months back from the last candle, and above 100 a
											// reach of Period minus 99 candles.
											maxT = start;
											DateTime minimum = default(DateTime);
											if (Period == 0)
											{
												minimum = new DateTime(DateTime.Now.Year, 1, 1);    // All this year
											}
											else if (Period < 0)
											{
												minimum = DateTime.Now.AddYears((int)Period);
											}
											else if (Period > 0 && Period <= 100)
											{
												minimum = ChartCandles[start].DTOrigTimeStamp.AddMonths(-(int)Math.Min(Period, 240));
											}
											else if (Period > 100)
											{
												minimum = ChartCandles[Math.Max(0, start - (Convert.ToInt32(Period) - 100 + 1))].DTOrigTimeStamp;
											}
											y1 = ChartCandles[start].Close;
											y2 = ChartCandles[start].Close;
											// Scans back while candles are not older than minimum,
											// adding their closes to the range; the first older
											// candle, or index 0, becomes the left edge y0.
											for (; start > 0; --start)
											{
												if (ChartCandles[start].DTOrigTimeStamp < minimum) break;
												if (ChartCandles[start].Close < y1) y1 = ChartCandles[start].Close;
												if (ChartCandles[start].Close > y2) y2 = ChartCandles[start].Close;
											}
											y0 = start;
										}
										else
										{
											// Intraday x is chart time in milliseconds, and the
											// window opens at the latest day start in Offsets.
											maxT = ChartCandles[start].Timestamp;
											int ii = Offsets.Length - 1;
											while (ii > 0 && !Offsets[ii].StartDay) --ii;
											long minimum = Offsets[ii].ChartFrom / 10000;
											// Period -2 keeps the latest day start as a divider
											// and opens the window at the day start before it.
											if (Period == -2 && ii > 0)
											{
												XDayLine = minimum;
												--ii;
												while (ii > 0 && !Offsets[ii].StartDay) --ii;
												minimum = Offsets[ii].ChartFrom / 10000;
											}
											// Period 1 or less shows whole days, and -1 also
											// stretches the right edge to the session end. Larger
											// values are a span in ticks, converted to
											// milliseconds and kept within the day: 30 minutes is
											// 18,000,000,000 ticks, which becomes 1,800,000 ms.
											if (Period <= 1)
											{
												// from the previous day
												y0 = minimum;
												// to the last minute
												if (Period == -1)
												{
													if (Offsets[ii].RealSessionEnd / 10000 > maxT) maxT = Offsets[ii].RealSessionEnd / 10000;
												}
											}
											else y0 = Math.Max(minimum, maxT - Period / 10000);
											// Walks back until a candle falls before y0, then
											// steps forward to the first candle inside the window;
											// the left edge then snaps to that candle's time.
											while (!(start < 0))
											{
												if (ChartCandles[start].Timestamp < y0)
												{
													++start;
													break;
												}		// do not go past show timeframe
												if (ChartCandles[start].Close < y1) y1 = ChartCandles[start].Close;
												if (ChartCandles[start].Close > y2) y2 = ChartCandles[start].Close;
												--start;
											}
											if (start < 0) start = 0;
											if (start >= ChartCandles.Count) start = ChartCandles.Count - 1;
											y0 = ChartCandles[start].Timestamp;
										}
									}
									else
									{
										// Incremental pass: restarts at the candle that began the
										// fifth-last pixel column, so the most recent columns are
										// drawn over.
										start = LastTickBundleTick[0];
									}
									// With AxisOnRight, room for the Y labels is taken from the
									// plot width only when the data reaches the right half of the
									// x span.
									if (AxisOnRight && ChartCandles[ChartCandles.Count - 1].Timestamp - y0 >= (maxT - y0) / 2)
									{
										lNegOneAxisOnRight = true;
									}
									// Keeps the x span non-zero.
									if (y0 == maxT) y0 = maxT - 0.001;
									int or = _size.Width - 2 - PadLeft - PadRight;
									if (lNegOneAxisOnRight)
									{
										or -= MaxGridWidth;
										if (!(or > 1)) or = 1;
									}
									// xConvert is x units per pixel and yConvert is price per
									// pixel; a 0/0 yConvert becomes 0, which draws a flat line at
									// mid-height.
									double xConvert = (maxT - y0) / or;
									double yConvert = (y2 - y1) / (_size.Height - 3 - PadTop - PadBot - PadBotAddGrid);
									if (Double.IsNaN(yConvert)) yConvert = 0;
									if (xConvert != 0 && y1 != double.MinValue && y2 != double.MaxValue)
									{
										float xpt = !Historical ? Convert.ToSingle((ChartCandles[start].Timestamp - y0) / xConvert) + PadLeft : Convert.ToSingle((start - y0) / xConvert) + PadLeft;
										float ypt = 0;
										if (!FullRedraw)
										{
											lastxpt = xpt;
											int LastLastStart = start;
											// Drawing is limited to the strip right of the first
											// redrawn point, leaving earlier columns as they were.
											g.SetClip(new RectangleF(lastxpt + 1, 0, _size.Width, _size.Height));
										}
										g.Clear(TranspBackColor);
										if (ChartCandles == null)
										{
											return true;
										}
										else
										{
											// The polygon opens below the bottom edge so the fill
											// closes under the line, and its first data point is
											// doubled one pixel to the left.
											ps.Add(new PointF(xpt - 1, _size.Height + 1));
											double lastxp = -1000;
											int drawingBottom = _size.Height - PadBot - PadBotAddGrid - 2;
											float x = 0; 
											double yn = 0;
											if (ChartCandles != null)
												for (int i = start; i < ChartCandles.Count; ++i)
												{
													PRIRONOR.Charting.ChartCandle crt = ChartCandles[i];
													xpt = !Historical ? Convert.ToInt32((crt.Timestamp - y0) / xConvert) + PadLeft : Convert.ToInt32((i - y0) / xConvert) + PadLeft;
													// A new pixel column pushes this index into the
													// five-slot shift register.
													if (xpt != lastxp ) 
													{
															lastxp = xpt;
															LastTickBundleTick[0] = LastTickBundleTick[1];
															LastTickBundleTick[1] = LastTickBundleTick[2];
															LastTickBundleTick[2] = LastTickBundleTick[3];
															LastTickBundleTick[3] = LastTickBundleTick[4];
															LastTickBundleTick[4] = i;
													}
													x = xpt;
													if (yConvert == 0)
													{
														ypt = Convert.ToInt32(_size.Height/2);
														yn = Convert.ToInt32(ypt);
														if (i == start) ps.Add(new PointF(xpt - 1, ypt));
														ps.Add(new PointF(xpt, ypt));
													}
													else
													{
														try
														{
															ypt = Convert.ToSingle(drawingBottom - (crt.Close - y1) / yConvert);
															yn = Convert.ToInt32(ypt);
															if (i == start) ps.Add(new PointF(xpt - 1, ypt));
															ps.Add(new PointF(xpt, ypt));
														}
														catch (Exception e)
														{
															Trace.WriteLine(String.Format("ChartInlineChart.CreateChart ERROR: _size.Height={0} T.Close={1} minY={2} yConvert={3}", _size.Height, crt.Close, y1, yConvert));
															System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
														}
													}
												}
											// The outline runs past the right edge at the last
											// price and then back down, closing the area; the
											// strip right of the last point is painted over with
											// the background afterwards.
											ps.Add(new PointF(_size.Width + 2, ypt));
											ps.Add(new PointF(_size.Width + 2, _size.Height + 1));

											PointF[] PP = ps.ToArray();
											LineColor = ForDetailed ? DetailedLine : LineColor;
											using (Brush b = !ForDetailed ? (Brush)new SolidBrush(FillColor) : (Brush)new LinearGradientBrush(new Point(0, 0), new Point(0, _size.Height), DetailedGrad1, DetailedGrad2))
											{
												if (ChartCandles != null)
													using (Brush blank = new SolidBrush(TranspBackColor))
													{
														using (Pen p = new Pen(LineColor))
														{
															p.EndCap = LineCap.Round;

															// Detailed charts fill with a vertical gradient,
															// tiles fill only when TileChartFill is set, and
															// other charts fill solid; the outline is always
															// drawn.
															if (ForDetailed) g.FillPolygon(b, PP);
															else if (!ForTile) g.FillPolygon(b, PP);
															else if (TileChartFill) g.FillPolygon(b, PP);
															g.DrawPolygon(p, PP);
															if (XDayLine > -1)
															{
																// Unlike the data points, the divider has no PadLeft
																// offset.
																int xptt = Convert.ToInt32((XDayLine - y0) / xConvert);
																using (Pen p2 = new Pen(p.Color.Fade(TranspBackColor, 0.25d)))
																{
																	g.DrawLine(p2, xptt, 0, xptt, _size.Height);
																}
															}
															// Blanks the left padding and everything right of
															// the last point (or the right padding), which hides
															// the polygon's closing edges.
															g.FillRectangle(blank, 0, 0, PadLeft - 1, _size.Height + 1);
															if (x + 1 < _size.Width - PadRight)
																g.FillRectangle(blank, x + 1, 0, _size.Width - x, _size.Height + 1);
															else
																g.FillRectangle(blank, _size.Width - PadRight, 0, PadRight + 1, _size.Height + 1);
														}
													}
											}
											// Y labels go on the side away from the last point so
											// they do not cover the latest price; with AxisOnRight
											// they go on the right.
											bool LyY = x > _size.Width / 2;
											if (AxisOnRight)
											{
												LyY = false;
											}
											if (ShowYGrid) 
											{ 
												DrawYAxisGrid(LyY, lNegOneAxisOnRight, g, font, y1, y2, _size, drawingBottom, yConvert); 
											}
											if (ShowXGrid) 
											{
												DrawXAxisGrid(LyY, lNegOneAxisOnRight, FullRedraw, g, font, Convert.ToInt64(y0), Convert.ToInt64(maxT), _size, drawingBottom, xConvert); 
											}

											lastX = Convert.ToInt32(x);
											lastY = Convert.ToInt32(yn);
											g.ResetClip();
											// True for a full redraw, or for an incremental one
											// whose last point stayed at the same height.
											returnvalue = FullRedraw || (!FullRedraw && ypt == LastYPoint);
											LastYPoint = ypt;
										}
									}
									else
									{
										g.Clear(TranspBackColor);
										return true;
									}
								}
							}
						}
					}
					// Saved only by a pass that reaches the end; the early returns above leave the
					// previous state in place.
					LastNumChartCandles = ChartCandles.Count;
					LastTimeStamp = ChartCandles[ChartCandles.Count - 1].Timestamp;
					LastPrice = ChartCandles[ChartCandles.Count - 1].Close;
					LastMinY = y1;
					LastMaxY = y2;
					LastMinT = y0;
					LastMaxT = maxT;
					LastPeriod = Period;
				}
				catch (InvalidOperationException e)
				{
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"ChartCandles.Count={(ChartCandles == null ? "null" : ChartCandles.Count.ToString())}, start={start}");
					MTError.AddError(error);
				}
				catch (Exception e)
				{
					MTErrorObj.Actions aa = MTErrorObj.Actions.Log;
					if (ChartCandles != null) aa = aa | MTErrorObj.Actions.Log;
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, aa, null, null, e, $"ChartCandles.Count={(ChartCandles == null ? "null" : ChartCandles.Count.ToString())}, start={start}");
					MTError.AddError(error);
				}
				finally
				{
					if (MTLogging.Level(40)) Trace.WriteLine(String.Format("ChartInlineChart - CreateChart END = {0} result={1}", Symbol.Symbol, returnvalue));
					ChartDrawn = true;
				}
				// The axis was drawn on the right and the label width changed, so the reserved
				// width is wrong; the next pass is forced to be full.
				if (AxisOnRight && lNegOneAxisOnRight && lNegOneLeft != MaxGridWidth) // The axis were drawn on right and the MaxGridWidth changed
				{
					lNegOneLeft = MaxGridWidth;
					continue;
				}
				return returnvalue;
			}
		}
		/// <summary>
		/// Paints the chart into a grid cell one pixel shorter than the cell, so the border stays
		/// visible. A size or color change rebuilds the bitmap in full first. With no bitmap yet,
		/// it paints the cell background and asks for a full update. It always returns true, and
		/// errors are logged.
		/// </summary>
		public bool DrawChart(ColorScheme colorScheme, C1.Win.C1FlexGrid.OwnerDrawCellEventArgs e)
		{
			if (MTLogging.Level(100)) Trace.WriteLine(String.Format("ChartInlineChart - DrawChart START = {0}, ", Symbol.Symbol));
			try
			{
				Rectangle Rct = e.Bounds;
				Rct.Height--;
				if (ChartSize != Rct.Size) ChartSize = Rct.Size;
				lock (ChartImageLock)
				{
					ColorScheme = colorScheme;
					if (ChartImage != null)
					{
						if (ChartImage.Size != _size || ChartDefChanged)
						{
							LastNumChartCandles = 1;
							CreateChart(false);
						}
						e.Graphics.DrawImage(ChartImage, Rct);
					}
					else
					{
						e.DrawCell(C1.Win.C1FlexGrid.DrawCellFlags.Background);
						NeededUpdate = UpdateType.Full;
					}
				}
				e.DrawCell(C1.Win.C1FlexGrid.DrawCellFlags.Border);
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("CHART - DRAW ERROR: {0}", ex.Message), null, ex, "ChartInlineChart");
			}
			return true;
		}
		/// <summary>
		/// Tile version: the chart comes from the tile's QuoteRowManager tag, a missing manager or
		/// chart paints nothing, and no color scheme is applied.
		/// </summary>
		public static void DrawChart(Graphics g, Rectangle bounds, QuoteTile tile)
		{
			QuoteRowManager man = tile.Tag as QuoteRowManager;
			if (man == null || man.Chart == null) return;
			if (MTLogging.Level(100)) Debug.WriteLine(string.Format("ChartInlineChart - DrawChart START = {0}, ", man.mtSymbol.Symbol));
			try
			{
				if (man.Chart.ChartSize != bounds.Size) man.Chart.ChartSize = bounds.Size;
				lock (man.Chart.ChartImageLock)
				{
					if (man.Chart.ChartImage != null)
					{
						if (man.Chart.ChartImage.Size != man.Chart._size || man.Chart.ChartDefChanged)
						{
							man.Chart.LastNumChartCandles = 1;
							man.Chart.CreateChart(true);
						}
						g.DrawImage(man.Chart.ChartImage, bounds);
					}
					else man.Chart.NeededUpdate = ChartInlineChart.UpdateType.Full;
				}
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("CHART - DRAW ERROR: {0}", ex.Message), null, ex, "ChartInlineChart");
			}
		}
		/// <summary>
		/// Returns the chart's own cached bitmap, not a copy, rebuilt as a tile when the size or
		/// colors changed. Later passes draw into it and ClearImage disposes it. The result is null
		/// when no bitmap exists yet, in which case a full update is requested.
		/// </summary>
		public Image GetTileChart(Size ChartSize, ColorScheme colorScheme)
		{
			Image b = null;
			if (MTLogging.Level(100)) Debug.WriteLine(String.Format("ChartInlineChart - GetTileChart START = {0}, ", Symbol.Symbol));
			try
			{
				if (this.ChartSize != ChartSize) this.ChartSize = ChartSize;
				lock (ChartImageLock)
				{
					ColorScheme = colorScheme;
					if (ChartImage != null)
					{
						if (ChartImage.Size != _size || ChartDefChanged)
						{
							LastNumChartCandles = 1;
							CreateChart(true);
						}
						b = ChartImage;
					}
					else
					{
						NeededUpdate = UpdateType.Full;
					}
				}
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("CHART - GetTileChart ERROR: {0}", ex.Message), null, ex, "ChartInlineChart");
			}
			return b;
		}
		/// <summary>
		/// Runs at most one pending update per call: Redraw calls CreateChart with ForTile as last
		/// set, while Update and Full go to UpdateRecalc and FullRecalc.
		/// </summary>
		public void UpdateChartData()
		{
			// Taken and cleared before the update, so one asked for while it runs (a backfill's full one) is done next time.
			switch ((UpdateType)System.Threading.Interlocked.Exchange(ref _neededUpdate, (int)UpdateType.None))
			{
				case UpdateType.None:   return;
				case UpdateType.Redraw: 
					CreateChart();
					break;
				case UpdateType.Update: 
					if (MTLogging.Level(100)) Debug.WriteLine(string.Format("ChartInlineChart - UpdateChartData: UpdateRecalc= {0}, ", Symbol.Symbol));
					UpdateRecalc();     
					break;
				case UpdateType.Full:   
					if (MTLogging.Level(100)) Debug.WriteLine(string.Format("ChartInlineChart - UpdateChartData: FullRecalc= {0}, ", Symbol.Symbol));
					FullRecalc();       
					break;
			}
		}
		/// <summary>
		/// Stored as an int so Interlocked.Exchange can take and clear it in one step; the setter
		/// is a plain write.
		/// </summary>
		private int _neededUpdate = (int)UpdateType.None;
		public UpdateType NeededUpdate { get { return (UpdateType)_neededUpdate; } set { _neededUpdate = (int)value; } }
	}
}
