/*
 * Static helpers for chart settings and display, holding no state of their own apart from one
 * version constant. Most methods first reduce a chart type to a frequency category with
 * GetFreqType, and that category then chooses the labels, unit suffixes, preset frequency and
 * period lists, and Ctrl+digit shortcuts shown to the user. The digit assigned to each preset
 * follows the preset's position in its list, so a list and its shortcut method have to change
 * together. Inline period choices are packed into plain long values by
 * GetPeriodDisplayInlineValues and turned back into text by GetInlinePeriodText. A caller-owned
 * list holds one saved frequency per category, indexed by the category's int value and padded on
 * demand.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace PRIRONOR.Shared
{
    public class MTChartUtil
	{
		public static readonly Version IND_Min8DigitVer = new Version(1, 1, 7967, 1);

		/// <summary>
		/// Adjust a timestamp to a boundary according to the interval and other parameters.
		/// </summary>
		/// <param name="intervalstart">seconds</param>
		/// <param name="ticks">timestamp to be adjusted.</param>
		/// <param name="interval">seconds</param>
		/// <param name="direction"> -1 = floor, any other value = ceiling; reversed for timestamps before the interval start</param>
		public static long AlignTimeStampToInterval(long intervalstart, long ticks, long interval, int direction)
		{
			// diff and interval must be in the same unit as the timestamps. An interval of zero
			// throws DivideByZeroException at the division.
			long diff = ticks - intervalstart;
			long sign = 1;
			//it's in the past, adjust direction
			if (diff < 0)
			{
				// C# integer division truncates toward zero, so for a negative diff it moves the
				// value later in time. Flipping the direction undoes that, so floor still means
				// earlier and ceiling still means later. Example with start 0, interval 60 and
				// ticks -125: direction 1 becomes -1 and truncation gives -120, the ceiling.
				// Direction -1 becomes 1 and (-125 - 59) / 60 = -3 gives -180, the floor.
				direction = -direction;
				// sign makes the interval - 1 bias point away from zero, which is the direction
				// truncation has to be pushed to round outward.
				sign = -1;
			}
			//always same rounding
			if (direction == -1)
				diff = (diff / interval) * interval;
			else
				diff = ((diff + sign * (interval - 1)) / interval) * interval;
			// Example with start 0, interval 60 and ticks 125: direction -1 gives 125 / 60 * 60 =
			// 120, and direction 1 gives (125 + 59) / 60 * 60 = 180. A timestamp already on a
			// boundary is returned unchanged in both cases.
			return intervalstart + diff;
		}

		/// <summary>
		/// The text comes entirely from EnumUtil's rendering of the enum value.
		/// </summary>
		public static string GetChartTypeDisplayName(MTChartType chartType)
		{
			return EnumUtil.GetEnumString(chartType);
		}

		/// <summary>
		/// freqType starts as Time, so any chart type the switch does not list is treated as
		/// time-based. This method never returns Days, Weeks, Months, Quarter or Years. Its int
		/// value is also the slot index used by GetChartFreq and SetChartFreq.
		/// </summary>
		public static MTChartFreqType GetFreqType(MTChartType chartType)
		{
			//0-tick, 1-volume, 2-range, 3-BoxSize, 4-other
			MTChartFreqType freqType = MTChartFreqType.Time;
			switch (chartType)
			{
				case MTChartType.Line:
					freqType = MTChartFreqType.Time;
					break;
				case MTChartType.Line_Tick:
					freqType = MTChartFreqType.Time;
					break;
				case MTChartType.Candlestick:
					freqType = MTChartFreqType.Time;
					break;
				case MTChartType.OHLC:
					freqType = MTChartFreqType.Time;
					break;

				case MTChartType.Tick_Candlestick:
					freqType = MTChartFreqType.Tick;
					break;
				case MTChartType.Tick_OHLC:
					freqType = MTChartFreqType.Tick;
					break;

				case MTChartType.Volume_Candlestick:
					freqType = MTChartFreqType.Volume;
					break;
				case MTChartType.Volume_OHLC:
					freqType = MTChartFreqType.Volume;
					break;

				case MTChartType.Range_Candlestick:
					freqType = MTChartFreqType.Range;
					break;
				case MTChartType.Range_OHLC:
					freqType = MTChartFreqType.Range;
					break;

				// Kase charts share the Range category, so they get the Range labels, presets,
				// shortcuts and saved-frequency slot.
				case MTChartType.Kase_Candlestick:
					freqType = MTChartFreqType.Range;
					break;
				case MTChartType.Kase_OHLC:
					freqType = MTChartFreqType.Range;
					break;

				// PandF and Renko both size their bars by a box, so they share one category and
				// one saved slot.
				case MTChartType.PandF:
					freqType = MTChartFreqType.BoxSize;
					break;
				case MTChartType.Renko:
					freqType = MTChartFreqType.BoxSize;
					break;
			}
			return freqType;
		}

		public static string GetFreqDisplayName(MTChartType chartType)
		{
			return GetFreqDisplayName(GetFreqType(chartType));
		}

		/// <summary>
		/// Labels the frequency input field. All the time-based categories share "Frequency", and
		/// any category not listed returns null, not an empty string.
		/// </summary>
		public static string GetFreqDisplayName(MTChartFreqType freqType)
		{
			string freq = null;
			switch (freqType)
			{
				case MTChartFreqType.Tick:
					freq = "Ticks per Bar";
					break;
				case MTChartFreqType.Volume:
					freq = "Bar Volume";
					break;
				case MTChartFreqType.Range:
					freq = "Bar Range";
					break;
				case MTChartFreqType.BoxSize:
					freq = "Box Size";
					break;
				case MTChartFreqType.Time:
				case MTChartFreqType.Days:
				case MTChartFreqType.Weeks:
				case MTChartFreqType.Months:
				case MTChartFreqType.Years:
				case MTChartFreqType.Quarter:
					freq = "Frequency";
					break;
			}
			return freq;
		}

		public static string GetFreqDisplaySuffix(MTChartType chartType)
		{
			return GetFreqDisplaySuffix(GetFreqType(chartType));
		}

		/// <summary>
		/// Unlike GetFreqDisplayName, an unlisted category here (Volume and BoxSize included)
		/// yields an empty string, so callers can append the suffix without a null check.
		/// </summary>
		public static string GetFreqDisplaySuffix(MTChartFreqType freqType)
		{
			string freq = null;
			switch (freqType)
			{
				case MTChartFreqType.Tick:
					freq = "ticks";
					break;
				case MTChartFreqType.Time:
					// Intraday Time frequencies are counted in minutes, so a Time value of 15
					// reads as "15 min".
					freq = "min";
					break;
				case MTChartFreqType.Range:
					freq = "points";
					break;
				case MTChartFreqType.Days:
					freq = "day(s)";
					break;
				case MTChartFreqType.Weeks:
					freq = "week(s)";
					break;
				case MTChartFreqType.Months:
					freq = "month(s)";
					break;
				case MTChartFreqType.Quarter:
					freq = "quarter(s)";
					break;
				case MTChartFreqType.Years:
					freq = "year(s)";
					break;
				default:
					freq = "";
					break;
			}
			return freq;
		}

		/// <summary>
		/// Returns the Ctrl+digit key for a preset intraday frequency. The digits follow the order
		/// of GetFreqDisplayIntradayValues, and value 0, the last entry of every list, gets Ctrl+0.
		/// Any value that is not a preset returns Keys.None.
		/// </summary>
		public static System.Windows.Forms.Keys GetFreqIntradayShortcut(ChartFrequency freq)
		{
			System.Windows.Forms.Keys shortcut = System.Windows.Forms.Keys.None;
			switch (freq.FreqType)
			{
				case MTChartFreqType.Tick:
					// The cast to int drops any fraction, so a tick value of 10.5 still matches
					// the 10 case.
					switch ((int)freq.Value)
					{
						case 10:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
							break;
						case 30:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
							break;
						case 50:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
							break;
						case 100:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
							break;
						case 133:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
							break;
						case 200:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D6;
							break;
						case 0:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
							break;
					}
					break;
				// The Time preset list also offers 2 minutes, but no case here matches 2, so that
				// entry has no shortcut. 3 minutes takes Ctrl+2.
				case MTChartFreqType.Time:
					switch ((int)freq.Value)
					{
						case 1:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
							break;
						case 3:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
							break;
						case 5:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
							break;
						case 10:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
							break;
						case 15:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
							break;
						case 30:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D6;
							break;
						case 60:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D7;
							break;
						case 0:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
							break;
					}
					break;
				case MTChartFreqType.Volume:
					switch ((int)freq.Value)
					{
						case 100:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
							break;
						case 1000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
							break;
						case 10000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
							break;
						case 50000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
							break;
						case 100000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
							break;
						case 0:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
							break;
					}
					break;
				// These are exact floating-point comparisons, so only values equal to the preset
				// literals, such as the ones built by the preset lists, get a key.
				case MTChartFreqType.Range:
				case MTChartFreqType.BoxSize:
					// Zero is checked before IsPercent, so a zero value gets Ctrl+0 whether or not
					// it is a percentage.
					if (freq.Value == 0)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
					else if (!freq.IsPercent)
					{
						if (freq.Value == 0.1)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
						else if (freq.Value == 0.25)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
						else if (freq.Value == 0.5)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
						else if (freq.Value == 1)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
						else if (freq.Value == 2)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
					}
					else
					{
						// Percentage box sizes take the upper digits 6 to 9, after the five
						// absolute sizes. This matches the BoxSize list, where the percent entries
						// follow the absolute ones.
						if (freq.Value == 0.25)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D6;
						else if (freq.Value == 0.5)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D7;
						else if (freq.Value == 0.75)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D8;
						else if (freq.Value == 1)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D9;
					}
					break;
			}
			return shortcut;
		}

		/// <summary>
		/// The historical counterpart of GetFreqIntradayShortcut. Tick is not handled, so it always
		/// gets Keys.None, which fits GetFreqDisplayHistValues having no Tick list.
		/// </summary>
		public static System.Windows.Forms.Keys GetFreqHistShortcut(ChartFrequency freq)
		{
			System.Windows.Forms.Keys shortcut = System.Windows.Forms.Keys.None;
			switch (freq.FreqType)
			{
				case MTChartFreqType.Time:
					// In historical mode a Time frequency has a key only when its value is 0.
					if (freq.Value == 0)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
					break;
				// Daily and longer categories get a key only when their count is 1, matching the
				// single-unit entries offered by GetFreqDisplayHistValues. Days to Years take
				// Ctrl+1 to Ctrl+5 in list order.
				case MTChartFreqType.Days:
					if (freq.Value == 1)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
					break;
				case MTChartFreqType.Weeks:
					if (freq.Value == 1)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
					break;
				case MTChartFreqType.Months:
					if (freq.Value == 1)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
					break;
				case MTChartFreqType.Quarter:
					if (freq.Value == 1)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
					break;
				case MTChartFreqType.Years:
					if (freq.Value == 1)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
					break;
				// The historical volume presets are larger than the intraday ones, so the same
				// digit means a different volume in the two modes. For example Ctrl+1 is 100
				// intraday and 10000 here.
				case MTChartFreqType.Volume:
					switch ((int)freq.Value)
					{
						case 10000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
							break;
						case 100000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
							break;
						case 1000000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
							break;
						case 10000000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
							break;
						case 50000000:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
							break;
						case 0:
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
							break;
					}
					break;
				// Same layout as the intraday Range/BoxSize branch, but the absolute sizes are
				// 0.25, 0.5, 1, 2 and 5. A BoxSize of 3 from the historical BoxSize list has no
				// shortcut.
				case MTChartFreqType.Range:
				case MTChartFreqType.BoxSize:
					if (freq.Value == 0)
						shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
					else if (!freq.IsPercent)
					{
						if (freq.Value == 0.25)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
						else if (freq.Value == 0.5)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
						else if (freq.Value == 1)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
						else if (freq.Value == 2)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D4;
						else if (freq.Value == 5)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D5;
					}
					else
					{
						if (freq.Value == 0.25)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D6;
						else if (freq.Value == 0.5)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D7;
						else if (freq.Value == 0.75)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D8;
						else if (freq.Value == 1)
							shortcut = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D9;
					}
					break;
			}
			return shortcut;
		}

		public static ChartFrequency[] GetFreqDisplayIntradayValues(MTChartType chartType)
		{
			return GetFreqDisplayIntradayValues(GetFreqType(chartType));
		}

		/// <summary>
		/// Builds a new array on every call, so callers may change it freely. Categories not
		/// listed, such as Days, get null. Each array ends with a value-0 entry, which the shortcut
		/// methods map to Ctrl+0.
		/// </summary>
		public static ChartFrequency[] GetFreqDisplayIntradayValues(MTChartFreqType freqType)
		{
			ChartFrequency[] freq = null;
			switch (freqType)
			{
				case MTChartFreqType.Tick:
					freq = new ChartFrequency[] {
						new ChartFrequency(10,MTChartFreqType.Tick),
						new ChartFrequency(30,MTChartFreqType.Tick),
						new ChartFrequency(50,MTChartFreqType.Tick),
						new ChartFrequency(100,MTChartFreqType.Tick),
						new ChartFrequency(133,MTChartFreqType.Tick),
						new ChartFrequency(200,MTChartFreqType.Tick),
						new ChartFrequency(0,MTChartFreqType.Tick)};
					// 133 ticks is a preset and takes Ctrl+5 in GetFreqIntradayShortcut.
					break;
				case MTChartFreqType.Time:
					freq = new ChartFrequency[] {
						new ChartFrequency(1,MTChartFreqType.Time),
						new ChartFrequency(2,MTChartFreqType.Time),
						new ChartFrequency(3,MTChartFreqType.Time),
						new ChartFrequency(5,MTChartFreqType.Time),
						new ChartFrequency(10,MTChartFreqType.Time),
						new ChartFrequency(15,MTChartFreqType.Time),
						new ChartFrequency(30,MTChartFreqType.Time),
						new ChartFrequency(60,MTChartFreqType.Time),
						new ChartFrequency(0,MTChartFreqType.Time)};
					break;
				case MTChartFreqType.Volume:
					freq = new ChartFrequency[] {
						new ChartFrequency(100,MTChartFreqType.Volume),
						new ChartFrequency(1000,MTChartFreqType.Volume),
						new ChartFrequency(10000,MTChartFreqType.Volume),
						new ChartFrequency(50000,MTChartFreqType.Volume),
						new ChartFrequency(100000,MTChartFreqType.Volume),
						new ChartFrequency(0,MTChartFreqType.Volume)};
					break;
				case MTChartFreqType.Range:
					freq = new ChartFrequency[] {
						new ChartFrequency(0.1,MTChartFreqType.Range),
						new ChartFrequency(0.25,MTChartFreqType.Range),
						new ChartFrequency(0.5,MTChartFreqType.Range),
						new ChartFrequency(1   ,MTChartFreqType.Range),
						new ChartFrequency(2   ,MTChartFreqType.Range),
						new ChartFrequency(0  ,MTChartFreqType.Range)};
					break;
				// Only BoxSize also offers percentage sizes: the entries built with a true third
				// argument, which carry IsPercent.
				case MTChartFreqType.BoxSize:
					freq = new ChartFrequency[] {
						new ChartFrequency(0.1,MTChartFreqType.BoxSize),
						new ChartFrequency(0.25,MTChartFreqType.BoxSize),
						new ChartFrequency(0.5,MTChartFreqType.BoxSize),
						new ChartFrequency(1,MTChartFreqType.BoxSize),
						new ChartFrequency(2,MTChartFreqType.BoxSize),
						new ChartFrequency(0.25,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0.5,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0.75,MTChartFreqType.BoxSize,true),
						new ChartFrequency(1,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0,MTChartFreqType.BoxSize)};
					break;
			}
			return freq;
		}

		public static ChartFrequency[] GetFreqDisplayHistValues(MTChartType chartType)
		{
			return GetFreqDisplayHistValues(GetFreqType(chartType));
		}

		/// <summary>
		/// A Time chart's historical presets switch category to Days, Weeks, Months, Quarter and
		/// Years, one unit each. Tick has no case here and returns null.
		/// </summary>
		public static ChartFrequency[] GetFreqDisplayHistValues(MTChartFreqType freqType)
		{
			ChartFrequency[] freq = null;
			switch (freqType)
			{
				case MTChartFreqType.Time:
					freq = new ChartFrequency[] {
						new ChartFrequency(1,MTChartFreqType.Days),
						new ChartFrequency(1,MTChartFreqType.Weeks),
						new ChartFrequency(1,MTChartFreqType.Months),
						new ChartFrequency(1,MTChartFreqType.Quarter),
						new ChartFrequency(1,MTChartFreqType.Years),
						new ChartFrequency(0)};
					break;
				case MTChartFreqType.Volume:
					freq = new ChartFrequency[] {
						new ChartFrequency(10000,MTChartFreqType.Volume),
						new ChartFrequency(100000,MTChartFreqType.Volume),
						new ChartFrequency(1000000,MTChartFreqType.Volume),
						new ChartFrequency(10000000,MTChartFreqType.Volume),
						new ChartFrequency(50000000,MTChartFreqType.Volume),
						new ChartFrequency(0,MTChartFreqType.Volume)};
					break;
				case MTChartFreqType.Range:
					freq = new ChartFrequency[] {
						new ChartFrequency(0.25,MTChartFreqType.Range),
						new ChartFrequency(0.5,MTChartFreqType.Range),
						new ChartFrequency(1   ,MTChartFreqType.Range),
						new ChartFrequency(2   ,MTChartFreqType.Range),
						new ChartFrequency(5   ,MTChartFreqType.Range),
						new ChartFrequency(0   ,MTChartFreqType.Range)};
					break;
				case MTChartFreqType.BoxSize:
					freq = new ChartFrequency[] {
						new ChartFrequency(0.25,MTChartFreqType.BoxSize),
						new ChartFrequency(0.5,MTChartFreqType.BoxSize),
						new ChartFrequency(1,MTChartFreqType.BoxSize),
						new ChartFrequency(2,MTChartFreqType.BoxSize),
						new ChartFrequency(3,MTChartFreqType.BoxSize),
						new ChartFrequency(0.25,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0.5,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0.75,MTChartFreqType.BoxSize,true),
						new ChartFrequency(1,MTChartFreqType.BoxSize,true),
						new ChartFrequency(0,MTChartFreqType.BoxSize)};
					break;
			}
			return freq;
		}

		public static List<ChartPeriod> GetPeriodDisplayIntradayValues(MTChartType chartType)
		{
			return GetPeriodDisplayIntradayValues(GetFreqType(chartType));
		}

		/// <summary>
		/// Returns a new list for each call. Categories not listed give an empty list rather than
		/// null. Null items split the list into groups: all data, one day, recent time spans, bar
		/// counts, then several days. Consumers must therefore skip null items.
		/// </summary>
		public static List<ChartPeriod> GetPeriodDisplayIntradayValues(MTChartFreqType freqType)
		{
			List<ChartPeriod> freq = new List<ChartPeriod>();
			ChartPeriod period = null;
			//0-tick, 1-volume, 2-range, 3-BoxSize, 4-other
			switch (freqType)
			{
				case MTChartFreqType.Tick:
					period = new ChartPeriod(ChartPeriod.PeriodCategory.All, ChartPeriod.PeriodUnit.Time);
					// ShortcutKey holds a bare digit key. GetPeriodShortcut turns it into digit
					// text for display.
					period.ShortcutKey = System.Windows.Forms.Keys.D9;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D1;
					period.DaysValue = 1;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					// The time spans are set as TimeSpan values of hours, minutes and seconds, so
					// this entry means the last 10 minutes.
					period.TimeSpanValue = new TimeSpan(0, 10, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D2;
					period.TimeSpanValue = new TimeSpan(0, 30, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D3;
					period.TimeSpanValue = new TimeSpan(1, 0, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D4;
					period.TimeSpanValue = new TimeSpan(2, 0, 0);
					freq.Add(period);
					freq.Add(null);
					// The unit is Bars, so BarsValue counts bars rather than time.
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D5;
					period.BarsValue = 50;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D6;
					period.BarsValue = 100;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D7;
					period.BarsValue = 200;
					freq.Add(period);
					// The Tick list has two entries the other categories lack: 250 bars here and 7
					// days further down. Both have no shortcut key.
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.BarsValue = 250;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D8;
					period.DaysValue = 2;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.DaysValue = 4;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.DaysValue = 7;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.DaysValue = 10;
					freq.Add(period);
					break;
				// Volume, Range, BoxSize and Time share one list. It has the same groups and
				// digits as the Tick list, minus the 250-bar and 7-day entries.
				case MTChartFreqType.Volume:
				case MTChartFreqType.Range:
				case MTChartFreqType.BoxSize:
				case MTChartFreqType.Time:
					period = new ChartPeriod(ChartPeriod.PeriodCategory.All, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D9;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D1;
					period.DaysValue = 1;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.TimeSpanValue = new TimeSpan(0, 10, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D2;
					period.TimeSpanValue = new TimeSpan(0, 30, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D3;
					period.TimeSpanValue = new TimeSpan(1, 0, 0);
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D4;
					period.TimeSpanValue = new TimeSpan(2, 0, 0);
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D5;
					period.BarsValue = 50;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D6;
					period.BarsValue = 100;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
					period.ShortcutKey = System.Windows.Forms.Keys.D7;
					period.BarsValue = 200;
					freq.Add(period);
					freq.Add(null);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.D8;
					period.DaysValue = 2;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.DaysValue = 4;
					freq.Add(period);
					period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
					period.ShortcutKey = System.Windows.Forms.Keys.None;
					period.DaysValue = 10;
					freq.Add(period);
					break;
			}
			return freq;
		}

		public static List<ChartPeriod> GetPeriodDisplayHistValues(MTChartType chartType)
		{
			return GetPeriodDisplayHistValues(GetFreqType(chartType));
		}

		/// <summary>
		/// Every frequency category gets the same historical list. The groups run from all data
		/// through 1, 3 and 6 months and bar counts to year-based periods. Null items divide the
		/// groups, as in the intraday list.
		/// </summary>
		public static List<ChartPeriod> GetPeriodDisplayHistValues(MTChartFreqType freqType)
		{
			List<ChartPeriod> freq = new List<ChartPeriod>();
			ChartPeriod period = null;
			period = new ChartPeriod(ChartPeriod.PeriodCategory.All, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D9;
			freq.Add(period);
			freq.Add(null);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D1;
			period.MonthsValue = 1;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D2;
			period.MonthsValue = 3;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D3;
			period.MonthsValue = 6;
			freq.Add(period);
			freq.Add(null);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
			period.ShortcutKey = System.Windows.Forms.Keys.D4;
			period.BarsValue = 50;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
			period.ShortcutKey = System.Windows.Forms.Keys.D5;
			period.BarsValue = 100;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
			period.ShortcutKey = System.Windows.Forms.Keys.D6;
			period.BarsValue = 200;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars);
			period.ShortcutKey = System.Windows.Forms.Keys.None;
			period.BarsValue = 250;
			freq.Add(period);
			freq.Add(null);
			// HistYearToDate takes no count. It has its own category instead of a Last period with
			// a value.
			period = new ChartPeriod(ChartPeriod.PeriodCategory.HistYearToDate, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D7;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.D8;
			period.YearsValue = 1;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.None;
			period.YearsValue = 2;
			freq.Add(period);
			period = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time);
			period.ShortcutKey = System.Windows.Forms.Keys.None;
			period.YearsValue = 3;
			freq.Add(period);
			return freq;
		}

		/// <summary>
		/// Packs each inline period choice into a long. Historical values are months when positive,
		/// the current year when 0, and whole years when negative, so -2 means two years. Intraday
		/// values are TimeSpan ticks (10,000 per millisecond), with 0 and -2 standing for one and
		/// two days. GetInlinePeriodText decodes both forms.
		/// </summary>
		public static List<long> GetPeriodDisplayInlineValues(bool IsHist)
		{
			List<long> periodValues = new List<long>();
			bool hist = IsHist;
			if (hist)
			{
				periodValues.Add(1l);
				periodValues.Add(3l);
				periodValues.Add(6l);
				periodValues.Add(0l);
				periodValues.Add(-1l);
				periodValues.Add(-2l);
				periodValues.Add(-3l);
			}
			else
			{
				// 10 minutes = 10 × 60 × 1000 × 10000 = 6,000,000,000 ticks.
				periodValues.Add(10l * 60l * 1000l * 10000l);
				periodValues.Add(30l * 60l * 1000l * 10000l);
				periodValues.Add(60l * 60l * 1000l * 10000l);
				periodValues.Add(120l * 60l * 1000l * 10000l);
				periodValues.Add(0l);
				periodValues.Add(-2l);
			}
			return periodValues;
		}

		/// <summary>
		/// Turns a value from GetPeriodDisplayInlineValues back into text. IsHist has to match the
		/// mode the value was built in, because the same long means different things in the two
		/// modes. For example 1 is one month in historical mode but almost zero time intraday.
		/// </summary>
		public static string GetInlinePeriodText(bool IsHist, long period, bool Abbreviated)
		{
			string p = null;
			if (IsHist)
			{
				if (period == 0)
					p = "Current Year";
				else if (period < 0)
				{
					// Negative historical values count years, so the sign is dropped before
					// formatting. Example: -3 gives "3 years", or "3 y" when abbreviated.
					period *= -1;
					if (period == 1) p = string.Format("1 {0}", Abbreviated ? "y" : "year");
					else p = string.Format("{0} {1}", period, Abbreviated ? "y" : "years");
				}
				else
				{
					// The abbreviation for months is an upper-case "M", which keeps it apart from
					// the lower-case "m" used for intraday minutes.
					if (period == 1) p = string.Format("1 {0}", Abbreviated ? "M" : "month");
					else p = string.Format("{0} {1}", period, Abbreviated ? "M" : "months");
				}
			}
			else
			{
				// One minute is 600,000,000 ticks, so the intraday presets decode to 10, 30, 60
				// and 120 minutes.
				long minutes = period / (60l * 1000l * 10000);
				// The special codes 0 and -2 are tested before the minute arithmetic, so they
				// never reach the hours and minutes formatting.
				if (period == 0)
					p = "1 Day";
				else if (period == -2)
					p = "2 Days";
				else if (minutes % 60 == 0)
				{
					// Whole hours are shown in hours. Example: 120 minutes gives 120 % 60 = 0 and
					// 120 / 60 = 2, so the text is "2 hours", while 30 minutes stays "30 minutes".
					if (minutes / 60 == 1)
						p = Abbreviated ? "1 h" : "1 hour";
					else
						p = string.Format("{0} {1}", minutes / 60l, Abbreviated ? "h" : "hours");
				}
				else
					p = string.Format("{0} {1}", minutes, Abbreviated ? "m" : "minutes");
			}
			return p;
		}

		/// <summary>
		/// Converts a period's ShortcutKey into display text. Both arguments are updated in place.
		/// </summary>
		public static void GetPeriodShortcut(ref System.Windows.Forms.Keys shortcut, ref string shortcutText)
		{
			// Keys.D0 to Keys.D9 are consecutive values, so subtracting D0 gives the digit. A key
			// combined with a modifier such as Control has a higher value and falls through to the
			// last branch.
			if (shortcut >= System.Windows.Forms.Keys.D0 && shortcut <= System.Windows.Forms.Keys.D9)
			{
				shortcutText = ((int)shortcut - (int)System.Windows.Forms.Keys.D0).ToString();
				// A bare digit comes back only as text, and the key itself is cleared to None.
				shortcut = System.Windows.Forms.Keys.None;
			}
			else if (shortcut == System.Windows.Forms.Keys.None)
			{
				shortcutText = null;
			}
			else
			{
				// Keys is a flags enum, so a combination is rendered by Enum.ToString as a
				// comma-separated name list such as "D1, Control".
				shortcutText = shortcut.ToString();
			}
		}

		/// <summary>
		/// freqList holds one saved frequency per category, indexed by the category's int value.
		/// Example: a Renko chart maps to BoxSize and reads slot (int)BoxSize. The list is padded
		/// first, so a category never saved before yields its value-0 placeholder. The caller
		/// receives the result of Copy(), not the stored object.
		/// </summary>
		public static ChartFrequency GetChartFreq(List<ChartFrequency> freqList, MTChartType chartType)
		{
			MTChartFreqType chartFreqType = GetFreqType(chartType);
			int i = (int)chartFreqType;
			GrowChartFreq(freqList, i);
			return freqList[i].Copy();
		}

		/// <summary>
		/// true if value changed.
		/// </summary>
		public static bool SetChartFreq(List<ChartFrequency> freqList, MTChartType chartType, ChartFrequency value)
		{
			// A zero value is rejected before any lookup, so a slot keeps its previous value or
			// its zero placeholder. A null value throws here, at the Value access.
			if (value.Value == 0)
				return false;
			MTChartFreqType chartFreqType = GetFreqType(chartType);
			int i = (int)chartFreqType;
			GrowChartFreq(freqList, i);
			// != is reference inequality unless ChartFrequency overloads it. Whichever applies
			// decides whether an equal but separate object counts as a change.
			if (freqList[i] != value)
			{
				// A copy is stored, so the caller's object stays separate from the saved list.
				freqList[i] = value.Copy();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pads freqList until index is valid. Each placeholder has value 0 and the category whose
		/// int value equals its position. Example: a list of 1 item grown to index 3 gains entries
		/// for categories 1, 2 and 3.
		/// </summary>
		private static void GrowChartFreq(List<ChartFrequency> freqList, int index)
		{
			// The check outside the lock skips locking when the list is already long enough. The
			// loop repeats the check under the lock, so two callers growing the list together do
			// not add the same slot twice.
			if (index > freqList.Count - 1)
			{
				lock (freqList)
				{
					while (index > freqList.Count - 1)
						freqList.Add(new ChartFrequency(0, (MTChartFreqType)freqList.Count));
				}
			}
		}

		/// <summary>
		/// Returns a new list on every call, in the fixed order written here rather than the enum's
		/// declaration order.
		/// </summary>
		public static List<DrawType> GetDrawTypesOdered()
		{
			List<DrawType> enums = new List<DrawType>();
			enums.Add(DrawType.Channel_HL);
			enums.Add(DrawType.Point);
			enums.Add(DrawType.Channel_Hour);
			enums.Add(DrawType.HGrid);
			enums.Add(DrawType.FinTarget);
			enums.Add(DrawType.Text);
			enums.Add(DrawType.Channel_H_T);
			enums.Add(DrawType.TimeGrid);
			enums.Add(DrawType.Icon);
			enums.Add(DrawType.Arrow);
			enums.Add(DrawType.Flag);
			enums.Add(DrawType.Rectangle);
			enums.Add(DrawType.Box);
			enums.Add(DrawType.Channel_P_B);
			enums.Add(DrawType.Channel_Horz);
			enums.Add(DrawType.Channel_HourPivot);
			enums.Add(DrawType.Crater);
			return enums;
		}
	}
}
