#region Using directives
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using Newtonsoft.Json;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;

#endregion

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Running VWAP that restarts at each boundary in periods, built from the raw quotes behind
	/// each candle and not from the candle totals.
	/// </summary>
	[Serializable]
	public class Ind_VWAPHist : Indicator
	{
		public const int ID_Period = 1;
		public const int ID_Anchored = 3;
		public const int ID_ColorThick = 100200;

		/// <summary>
		/// Running totals for the current period, kept as a struct so SaveState/RestoreState copy
		/// it by plain assignment.
		/// </summary>
		struct State
        {
			public double TotVP;
			public long TotV;
			/// <summary>
			/// Index into periods of the period being summed; once it reaches periods.Count no more
			/// points are placed.
			/// </summary>
			public int OffNum;
			public long PrevVol;
		}

		private State SavedState;
		private State CurrentState;

		private FastLine theSeries;

		private VWAPPeriod period;
		protected bool IsDetailed = true;
		DateTime Anchor;

		List<HistPeriod> periods = new List<HistPeriod>();

		int startviscandle, endviscandle;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader theHeader = new IndFileHeader();
				theHeader.ID = "VWAPHist";
				theHeader.Name = "VWAP";
				theHeader.ShortName = "VWAP";
				theHeader.CompiledType = typeof(Ind_VWAPHist);
				theHeader.Version = new System.Version(1, 0, 0, 0);
				theHeader.Description = "Volume Weighted Average Price - sum of all the (price * volume) divided by total volume for the period";
				theHeader.MoreInfoURL = "http://www.investopedia.com/terms/v/vwap.asp";
				theHeader.ValueNames = new List<string>() { "Line" };
				return theHeader;
			}
		}

		public override Type GetParamEditorType()
		{
			return typeof(Editor_VWAP);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorHistOrIntraday HistOrIntraREF
		{
			get
			{
				return IndicatorHistOrIntraday.HistOnly;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

		#region Constructor
		public Ind_VWAPHist()
		{
			IndParamCollection paramDefinitions = new IndParamCollection();

			IndComboItem[] items =
			{
				new IndComboItem((int)VWAPPeriod.Visible, EnumUtil.GetEnumString(VWAPPeriod.Visible)),
				new IndComboItem((int)VWAPPeriod.All, EnumUtil.GetEnumString(VWAPPeriod.All)),
				new IndComboItem((int)VWAPPeriod.Yearly, EnumUtil.GetEnumString(VWAPPeriod.Yearly)),
				new IndComboItem((int)VWAPPeriod.Quarterly, EnumUtil.GetEnumString(VWAPPeriod.Quarterly)),
				new IndComboItem((int)VWAPPeriod.OptExp, "Option Expiration"),
                new IndComboItem((int)VWAPPeriod.Monthly, EnumUtil.GetEnumString(VWAPPeriod.Monthly)),
                new IndComboItem((int)VWAPPeriod.Weekly, EnumUtil.GetEnumString(VWAPPeriod.Weekly)),
                new IndComboItem((int)VWAPPeriod.Anchored, EnumUtil.GetEnumString(VWAPPeriod.Anchored)),

	        };
            paramDefinitions.Add(IndParamDef.NewComboBoxParam(ID_Period, "Period", (int)VWAPPeriod.Yearly, items));
			paramDefinitions.Add(IndParamDef.NewDateParam(ID_Anchored, "Anchor Date", 0, true));

			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid,false));

			this.ParamDefinitions = paramDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[] { 0 };
			ColorForValueToShow = new int[] { 0 };
		}
		#endregion

		#region Instance Methods

		/// <summary>
		/// Short name with params
		/// </summary>
		public override string LongNameWithParams
		{
			get
			{
				return string.Format("VWAP({0})",
					ParamsString());
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("^1VWAP({0})",
					ParamsString());
			}
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return ((VWAPPeriod)(ParamValues[ID_Period] == null ? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue)).ToString();
		}

		#endregion

		protected override void SetValues()
		{
			theSeries = (FastLine)PassedSeries[0];
			theSeries.ShowZeros = false;

			this.SetColorThicknessStyle(theSeries, ID_ColorThick, false);

			period = (VWAPPeriod)(ParamValues[ID_Period] == null ? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue);

			// The anchor is read even when the period is not Anchored; only ClearState's Anchored
			// branch uses it.
			Anchor = BaseIndEditor.IntToDT(ParamValues[ID_Anchored].IntValue);
		}

		/// <summary>
		/// Rebuilds the list of periods, each holding start and end as whole day numbers (ticks /
		/// TicksPerDay), in oldest-first order, so DoCalcAndPlaceValue can walk OffNum forward
		/// only.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.TotVP = 0;
			CurrentState.TotV = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
			periods.Clear();

			// With no candles or no quotes the period list stays empty and DoCalcAndPlaceValue
			// returns at once, so nothing is drawn.
			if (PassedCandles == null || PassedCandles.Count == 0 || PassedHistQuotes == null || PassedHistQuotes.Length == 0)
				return;
			// doing visible period in real time doesn't work out. When Candles Empty there are no calculations, and 
			// we don't know the future to get a handle on the values that will work out when we can calculate there
			// are doesn't work out well
			int initCandleCount = this.PassedCandles.Count;
			int initQuotesCount = this.PassedHistQuotes.Length;

			if (this.period == VWAPPeriod.Visible)
			{
				int startQ = -123, endQ = -123;
				try
				{
					if (BottomMax > PassedCandles.Count + 10)
					{
						// causing problems on first display of large intraday chart.  Will need to reload data hist. 5 days.
						// At the moment just returning with the period empty, and the VWAP just doesn't display, but doesn't crash the program.

						return;
					}
					// Clamping to 0 and Count - 1 keeps the candle index inside the list when the
					// visible axis runs past the data at either end.
					startviscandle = Math.Max(Convert.ToInt32(Math.Ceiling(BottomMin)), 0);   // start visible
					endviscandle = Math.Min(Convert.ToInt32(Math.Floor(BottomMax)), PassedCandles.Count - 1);
					// A visible range with no whole candle in it leaves periods empty.
					if (startviscandle > endviscandle)
					{
						return;
					}
					startQ = PassedCandles[startviscandle].FirstCandleTick;
					endQ = PassedCandles[endviscandle].LastCandleTick;
				}
				catch (Exception e)
				{
					MTErrorObj anErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown,
					   string.Format("startvis={5} endvis={6} PassedC.Count={7}, BMin {1} BMax {2}, st {3} en {4}, {0}", e.Message, this.BottomMin
					   , this.BottomMax, startQ, endQ, startviscandle, endviscandle, PassedCandles.Count),null,e, "VWAPClearState");
					MTError.AddError(anErrorObj);
				}
				HistPeriod p = new HistPeriod();
				// startQ stays -123 if the try block threw before setting it; only the index
				// checks below guard the array access.
				if (startQ < 0 || endQ < 0 || this.PassedHistQuotes.Length <= startQ)
					MTError.WriteLine(MTErrorObj.ErrorTypes.Error,
						string.Format(" ****** PROBLEM 1 - PassedHistQuotes.Count()={0}, PassedCandles.Count={1}, initQuotesCount={2}, initCandleCount={3}, startQ={4}, endQ={5}",
						PassedHistQuotes.Length, PassedCandles.Count, initQuotesCount, initCandleCount, startQ, endQ),null, "VVAPClearState");
				else
				if (this.PassedHistQuotes.Length <= endQ)
					MTError.WriteLine(MTErrorObj.ErrorTypes.Error,
						string.Format(" ****** PROBLEM 2 - PassedHistQuotes.Count()={0}, PassedCandles.Count={1}, initQuotesCount={2}, initCandleCount={3}, startQ={4}, endQ={5}",
						PassedHistQuotes.Length, PassedCandles.Count, initQuotesCount, initCandleCount, startQ, endQ),null, "VVAPClearState");
				else
				{
					p.start = this.PassedHistQuotes[startQ].QuoteDate;
					p.end = this.PassedHistQuotes[endQ].QuoteDate + 1;
					p.high = double.MinValue;
					p.low = double.MaxValue;
					periods.Insert(0, p);
				}
			}
			else
			if (this.period == VWAPPeriod.Anchored)
			{
				HistPeriod p = new HistPeriod();
				// The anchor date is turned into a day number to match QuoteDate; the single
				// period runs from there to the day of the last quote.
				p.start = this.Anchor.Ticks / TimeSpan.TicksPerDay;
				p.end = this.PassedHistQuotes[this.PassedHistQuotes.Length - 1].QuoteDate + 1;
				p.high = double.MinValue;
				p.low = double.MaxValue;
				periods.Insert(0, p);
			}
			else
			{
				// Walks backward from the newest quote, builds the period that holds it, then
				// skips every older quote on or after that period's start, so one period is made
				// per calendar slice that has data.
				for (int i = this.PassedHistQuotes.Length - 1; i >= 0;)
				{
					DateTime d = this.PassedHistQuotes[i].QuoteDateTime;
					long start = 0;

					switch (this.period)
					{
						case VWAPPeriod.All:
							start = new DateTime(1, 1, 1).Ticks / TimeSpan.TicksPerDay;
							// A single period from day 1 of year 1 to a month past now, so every
							// quote falls inside it.
							d = DateTime.Now.AddMonths(1);
							break;
						case VWAPPeriod.Monthly:
							start = new DateTime(d.Year, d.Month, 1).Ticks / TimeSpan.TicksPerDay;
							d = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(1);
							break;
						case VWAPPeriod.Quarterly:
							// Maps a month to the first month of its quarter: month 5 gives (4 /
							// 3) * 3 + 1 = 4, month 12 gives 10.
							int byQmonth = (d.Month - 1) / 3 * 3 + 1;
							start = new DateTime(d.Year, byQmonth, 1).Ticks / TimeSpan.TicksPerDay;
							d = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(3);
							break;
						case VWAPPeriod.OptExp:
							// Option-expiry periods run from the day after one third Friday to the
							// day after the next one.
							DateTime temp = DateTimeHelper.FindDay(d, DayOfWeek.Friday, 3);  // third friday of this month
							// Past this month's expiry: the period starts the next day and ends
							// the day after next month's third Friday.
							if (d > temp)
							{
								start = temp.AddDays(1).Ticks / TimeSpan.TicksPerDay;
								d = DateTimeHelper.FindDay(temp.AddMonths(1), DayOfWeek.Friday, 3).AddDays(1);
							}
							else
							{
								d = temp.AddDays(1);
								temp = DateTimeHelper.FindDay(temp.AddMonths(-1), DayOfWeek.Friday, 3);
								start = temp.AddDays(1).Ticks / TimeSpan.TicksPerDay;
							}
							break;
						case VWAPPeriod.Weekly:
							// Searching from d itself means a quote that falls on the week
							// start day itself still finds that day as its week start.
							start = DateTimeHelper.FindLastDay(d, StartOfWeekFromSettings).Ticks / TimeSpan.TicksPerDay;
							// One second is taken off the start before adding seven days, so the
							// end lands on the day before the next week start after the division
							// by TicksPerDay.
							d = new DateTime(start * TimeSpan.TicksPerDay - 10000000).AddDays(7);
							break;
						case VWAPPeriod.Yearly:
							start = new DateTime(d.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
							d = new DateTime(start * TimeSpan.TicksPerDay).AddYears(1);
							break;
					}
					HistPeriod p = new HistPeriod();
					p.start = start;
					p.end = d.Ticks / TimeSpan.TicksPerDay;
					i--;
					// Quotes are taken as ordered by date; all older quotes still on or after
					// start belong to the period just built.
					while (i >= 0 && this.PassedHistQuotes[i].QuoteDate >= start) //if we've got data from a few months ago and are looking at year vwap
					{
						i--;
					}
					// Insert at 0 because the walk runs newest to oldest, leaving the list oldest
					// first.
					this.periods.Insert(0, p);
				}
			}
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
			// -1 is returned regardless of the parameters, since the running totals come from
			// whole periods and not a fixed bar count.
			return -1;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			bool zeroizerequired = false;
			// Sums every raw quote in the candle, so intraday candles are weighted by each tick
			// and not by the candle close.
			for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
			{
				if (CurrentState.OffNum >= periods.Count)
					return;
				if (this.PassedHistQuotes == null)
					return;
				if (i >= this.PassedHistQuotes.Length)
					return;
				HistQuote h = PassedHistQuotes[i];
				// Quotes before the first period are left out of the totals.
				if (h.QuoteDate < periods[CurrentState.OffNum].start) //if its earlier than our current time zone, don't add it
					continue;
				// A quote past the current period's end moves on to the next period and clears the
				// totals; several empty periods may be passed over in one step.
				while (CurrentState.OffNum < periods.Count && h.QuoteDate >= periods[CurrentState.OffNum].end)  //if its past our current zone of time, spin us 
                {
					CurrentState.OffNum++;
					CurrentState.TotVP = 0;
					CurrentState.TotV = 0;
					CurrentState.PrevVol = 0;
					// A candle that crosses a period boundary is drawn as a break and not as a
					// part-period value.
					zeroizerequired = true;
				}
				if (CurrentState.OffNum >= periods.Count)
					return;
				CurrentState.TotV += h.Volume;
				CurrentState.TotVP += h.Volume * h.Close;
			}
			// Non-short-circuit | here; both operands are plain values. A zero point half a bar
			// back, hidden by ShowZeros = false, breaks the line at the boundary or where there
			// was no volume.
			if (CurrentState.TotV == 0 | zeroizerequired)
			{
				SetLinePoint(theSeries, xCoord-0.5, 0);
				return;
			}
			// Example: 100 shares at 10 then 300 at 12 gives (1000 + 3600) / 400 = 11.5.
			SetLinePoint(theSeries, xCoord, CurrentState.TotVP / CurrentState.TotV);
		}

		// This recalc rewritten to remove assumptions about Intraday vs Hist and timescales
		// which are not valid.
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// BaseRecalculate will set up the context for us and step through all the candles.
			this.BaseRecalculate(candles, interval, series, FullRecalc);

			// Put in here any code that recalculates the indicator values to be displayed in the cursor text
			// We only have one value to display in this case
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThick;
		}

		/// <summary>
		/// start is inclusive and end exclusive, both as day numbers; high and low are set but not
		/// read in the code shown here.
		/// </summary>
		class HistPeriod
		{
			public long start, end;
			public double high, low;
		}
	}
}
