/*
 * Builds the chart's trace box, which shows the date, time, price and volume of the bar or tick
 * under the trace point, and the settings menu that picks which of these rows appear. PopulateMenu
 * builds the menu items. Items tagged with a ChartBoxFlag go to the base class's MenuClick, and
 * string-tagged items toggle options on the parent window and refresh its overlays. DoBoxStrings
 * reads the parent's trace index and chart data and fills BoxString with label and value pairs for
 * each enabled flag that suits the chart type.
 */
using System;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.Shared;

namespace PRIRONOR

{
	public class
		ChartBoxTrace
		:
		ChartBoxBase
	{
		public ChartBoxTrace(ChartWindow _parent) : base(_parent)
		{
			// Marks this box as the trace box and gives it a gear, which presumably opens the menu
			// that PopulateMenu builds.
			BoxType = ChartDragItemType.TraceBox;
			HasGear = true;
		}
		protected override void MenuClick(object sender, EventArgs e)
		{
			ToolStripMenuItem menu = sender as ToolStripMenuItem;
			// Flag-tagged items are handled by the base class, so only string tags reach the
			// switch below; a tag of any other type would fail the string cast.
			if (menu.Tag != null && menu.Tag is ChartBoxFlag)
			{
				base.MenuClick(sender, e);
				return;
			}
			string tag = (string)menu.Tag;

			switch (tag)
			{
				case "ind":
					// The new state is the opposite of the item's current check, and the check is
					// then read back from the parent so the menu matches what the parent stored.
					Parent.ShowTraceIndicators = !menu.Checked;
					menu.Checked = Parent.ShowTraceIndicators;
					Parent.Charts.RefreshOverlays();
					break;
				case "always":
					Parent.TraceShowAlways = !menu.Checked;
					menu.Checked = Parent.TraceShowAlways;
					Parent.Charts.RefreshOverlays();
					break;
			}
		}

		public override void PopulateMenu()
		{
			// A closed or disposed window is left alone, and its menu is not rebuilt.
			if(Parent.IsClosed || Parent.IsDisposed)
				return;
			Menu.Items.Clear();
			Menu.Tag = 1; // do not close
			// Each ToolStripMenuItem is built first and added only when the chart type supports
			// it, so items for hidden rows are created but never shown.
			ToolStripMenuItem mi = new ToolStripMenuItem("Always Show", null, MenuClick);
			mi.Tag = "always";
			mi.Checked = MTSettings.CHART_AlwaysTrace;
			Menu.Items.Add(mi);
			Menu.Items.Add(new ToolStripSeparator());

			mi = new ToolStripMenuItem("Show Date", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceDate;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceDate);
			Menu.Items.Add(mi);

			if (Parent.Intraday)
				{
				mi = new ToolStripMenuItem("Show Time", null, MenuClick);
				mi.Tag = ChartBoxFlag.TraceTime;
				mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceTime);
				Menu.Items.Add(mi);
				}

			mi = new ToolStripMenuItem("Show Price", null, MenuClick);
			mi.Tag = ChartBoxFlag.TracePrice;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TracePrice);
			if (Parent.IsLineChart)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show Open", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceOpen;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceOpen);
			if (!Parent.IsLineChart)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show High", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceHigh;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceHigh);
			// High, low and both range items are shown only for bar-type charts that are not line,
			// PF or Renko charts, matching the checks in DoBoxStrings.
			if (!Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show Low", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceLow;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceLow);
			if (!Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show Close", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceClose;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceClose);
			if (!Parent.IsLineChart)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show Volume", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceVolume;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceVolume);
			Menu.Items.Add(mi);

			mi = new ToolStripMenuItem("Show Range", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceRange;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceRange);
			if (!Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				Menu.Items.Add(mi);
			mi = new ToolStripMenuItem("Show Range %", null, MenuClick);
			mi.Tag = ChartBoxFlag.TraceRangePT;
			mi.Checked = Flags.HasFlag(ChartBoxFlag.TraceRangePT);
			if (!Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				Menu.Items.Add(mi);

			Menu.Items.Add(new ToolStripSeparator());
			mi = new ToolStripMenuItem("Show Indicator Values", null, MenuClick);
			mi.Tag = "ind";
			mi.Checked = Parent.ShowTraceIndicators;
			Menu.Items.Add(mi);
		}

		protected override void DoBoxStrings()
		{
			try
				{
				// With no flags chosen, the default set is used, so the box is never empty because
				// nothing was selected.
				if (Flags == ChartBoxFlag.None)
					Flags = ChartBoxFlag.TraceDefault;

				// BoxStrings is both the row count and the next free row; each block below writes
				// column 0 (label) and column 1 (value), then increments it.
				BoxStrings = 0; // need to figure out how many strings
				if (!Parent.IsLineChart)
				{
					// Line charts index ChartTicks by TracePointIndex, and other charts index
					// ChartCandles by TraceIndex; an index out of range or missing data leaves
					// zero rows.
					if (Parent.TraceIndex < 0 || Parent.ChartData.ChartCandles == null || Parent.TraceIndex >= Parent.ChartData.ChartCandles.Count)
						return; // no trace point
				}
				else
				{
					if (Parent.TracePointIndex < 0 || Parent.ChartData.ChartTicks == null || Parent.TracePointIndex >= Parent.ChartData.ChartTicks.Count)
						return; // no trace point
				}

				// Both are initialized so the branch not taken still has a value to read; its
				// fields are only used under the matching chart type.
				ChartCandle candle = new ChartCandle();
				TickQuote tq = new TickQuote();

				DateTime dt;

				if (Parent.IsLineChart)
				{
					tq = Parent.ChartData.ChartTicks[Parent.TracePointIndex];
					// Timestamps are multiplied by 10000 to get DateTime ticks of 100 ns, so they
					// are treated as milliseconds; a stored value of 1 becomes 10000 ticks, or 1
					// ms.
					dt = new DateTime(tq.QuoteTimeTicks * 10000);
				}
				else
				{
					candle = Parent.ChartData.ChartCandles[Parent.TraceIndex];
					dt = new DateTime(candle.Timestamp * 10000);
				}

				// time is in UTC, convert to local time
				if (Parent.Intraday)
				{
					// Intraday times are first mapped back through ChartToOrig and then converted
					// to local time; OverlayTimeIndex is passed by ref so the converter can update
					// it.
					dt = new DateTime(Parent.ChartData.ChartToOrig(dt.Ticks));
					dt = Parent.TimeConvert.UTCToLocal(dt, ref Parent.OverlayTimeIndex);
				}

				if (Flags.HasFlag(ChartBoxFlag.TraceDate))
				{
					BoxString[BoxStrings, 0] = "";
					BoxString[BoxStrings++, 1] = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(dt.DayOfWeek), dt.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceTime) && Parent.Intraday)
				{
					BoxString[BoxStrings, 0] = "";
					BoxString[BoxStrings++, 1] = dt.ToString("HH:mm:ss");
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceOpen) && !Parent.IsLineChart)
				{
					BoxString[BoxStrings, 0] = "O:";
					BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.IsInverted ? -candle.Open : candle.Open, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue);
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceHigh) && !Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				{
					BoxString[BoxStrings, 0] = "H:";
					// On an inverted chart, prices are negated, so the displayed high is the
					// negated low and the low is the negated high.
					BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.IsInverted ? -candle.Low : candle.High, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue);
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceLow) && !Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				{
					BoxString[BoxStrings, 0] = "L:";
					BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.IsInverted ? -candle.High : candle.Low, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue);
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceClose) && !Parent.IsLineChart)
				{
					BoxString[BoxStrings, 0] = "C:";
					BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.IsInverted ? -candle.Close : candle.Close, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue);
				}
				if (Flags.HasFlag(ChartBoxFlag.TracePrice) && Parent.IsLineChart)
				{
					BoxString[BoxStrings, 0] = "Price:";
					BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.IsInverted ? -tq.Price : tq.Price, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue);
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceVolume) && !Parent.IsLineChart)
				{
					BoxString[BoxStrings, 0] = "V:";
					// Candle volume is shown as a grouped whole number, while the tick volume
					// further down keeps up to three decimals.
					BoxString[BoxStrings++, 1] = candle.Volume.ToString("###,###,###,###", MTSettings.AppCulture);
				}
				// Range
				if ((Flags.HasFlag(ChartBoxFlag.TraceRange) || Flags.HasFlag(ChartBoxFlag.TraceRangePT)) && !Parent.IsLineChart && !Parent.IsPF && !Parent.IsRenko)
				{
					BoxString[BoxStrings, 0] = "R:";
					// With high 105 and low 100, rng is 5 and the percent is 5 * 100 / 100 = 5,
					// giving "5 (5%)" when both range flags are set, with the 5 formatted by
					// FormatLabel.
					double rng = candle.High - candle.Low;
					string r = Flags.HasFlag(ChartBoxFlag.TraceRange) ? ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, rng, 1, Parent.Charts[0].ChartValueFormatString, true, true, 0, false, double.MinValue) : "";

					string p = null;
					// The percent is skipped when the low is zero, because it would divide by
					// zero.
					if (candle.Low != 0.0) p = Flags.HasFlag(ChartBoxFlag.TraceRangePT) ? (rng * 100.0 / candle.Low).ToString("0.##", MTSettings.AppCulture) : "";

					string range = null;
					// With only TraceRangePT set, r is empty and just the percent is shown; with
					// only TraceRange set, p is empty and just the range is shown.
					if (string.IsNullOrEmpty(r))
						range = p + "%";
					else if(string.IsNullOrEmpty(p))
						range = r;
					else
						range = r + " (" + p + "%)";

					BoxString[BoxStrings++, 1] = range;
				}
				if (Flags.HasFlag(ChartBoxFlag.TraceVolume) && Parent.IsLineChart)
				{
					BoxString[BoxStrings, 0] = "Vol:";
					BoxString[BoxStrings++, 1] = tq.Volume.ToString("###,###,###,###.###", MTSettings.AppCulture);
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged with low severity and the action ShowToUser, and rows
				// filled before the failure stay in BoxString with their count.
				MTErrorObj.ErrorTypes et = MTErrorObj.ErrorTypes.None;
				MTErrorObj.Severities sv = MTErrorObj.Severities.Low;
				MTErrorObj.Actions ac = MTErrorObj.Actions.ShowToUser;
				string msg = String.Format("ChartBoxTrace.DoBoxStrings (should not be a big deal) EX: Symbol={0}  InstanceID={1}", Parent.Symbol, Parent.InstanceID);
				MTError.AddError(et, sv, ac, null, null, ex, msg);
			}
		}
	}
}
