using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Steema.TeeChart.Drawing;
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
	public class Ind_VWAPBandsHist : Indicator
	{
		#region Charting required Code

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				return new IndFileHeader
				{
					ID = "VWAPBandsHist",
					Name = "VWAP Bands",
					ShortName = "VWAPb",
					CompiledType = typeof(Ind_VWAPBandsHist),
					Version = new System.Version(1, 0, 0, 0),
					Description = "Volume Weighted Average Price Bands - plots a VWAP and a band around it based on standard deviation.",
					ValueNames = new List<string>(new string[] { "Upper", "Lower", "Center" })
				};
			}
		}
		//Whether a given ColorValue ID refers to the color for an object in the padding. 
		public static bool IsColorIDREF(int ID)
		{
			return ID == ID_ShadeBand;
			
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.HistOnly; } }
		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
		#endregion

		//*** Parameters***
		public const int ID_Period = 1;
		public const int ID_StDev = 2;
		public const int ID_Width = 3;
		public const int ID_ShadeBand = 4;
		public const int ID_ShowCenterLine = 5;
		public const int ID_Diff = 7;
		public const int ID_Anchored = 8;

		public const int ID_ColorThickTop = 100200;		//colors need to be above 100,000
		public const int ID_ColorThickBot = 100201;
		public const int ID_ColorThickCent = 100203;

		State SavedState;
		State CurrentState;
		struct State
		{
			public double TotVP;            //Volume * Price (add to this)
			public long TotV;             //Total Volume (add to this)
			public int OffNum;              //Which period we are in, numbered from the left (bar 0)
			public long PrevVol;
		}

		FIFOQueue SavedBuffer;
		FIFOQueue Buffer;

		bool showCenterLine;
		bool showAsBand;

		Steema.TeeChart.Styles.HighLow TheSeries;
		Steema.TeeChart.Styles.FastLine CenterSeries;

		int StDev;
		double Width;
		VWAPPeriod period;
		DateTime Anchor;
		bool Diff;

		private int startviscandle;
		private int endviscandle;

		protected bool IsDetailed = true;

		//This is what is calculated from Anchor
		class HistPeriod
		{
			/// <summary>
			/// start and end are whole day numbers (DateTime ticks divided by TicksPerDay),
			/// compared against HistQuote.QuoteDate.
			/// </summary>
			public long start;	//Inclusive
			public long end;	//Exclusive (starts next bar)
			public double high;	//These two are for visibility
			public double low;
		}

		private List<HistPeriod> periods = new List<HistPeriod>();

		public Ind_VWAPBandsHist()
		{
			IndParamCollection IPC = new IndParamCollection();
			//Comboboxindexes correspond to the ID's below (you can also just use params directly and add a list)
			IndComboItem[] comboIds = {
				new IndComboItem((int)VWAPPeriod.Visible, EnumUtil.GetEnumString(VWAPPeriod.Visible)),
				new IndComboItem((int)VWAPPeriod.All, EnumUtil.GetEnumString(VWAPPeriod.All)),
				new IndComboItem((int)VWAPPeriod.Yearly, EnumUtil.GetEnumString(VWAPPeriod.Yearly)),
				new IndComboItem((int)VWAPPeriod.Quarterly, EnumUtil.GetEnumString(VWAPPeriod.Quarterly)),
				new IndComboItem((int)VWAPPeriod.OptExp, "Option Expiration"),
				new IndComboItem((int)VWAPPeriod.Monthly, EnumUtil.GetEnumString(VWAPPeriod.Monthly)),
				new IndComboItem((int)VWAPPeriod.Weekly, EnumUtil.GetEnumString(VWAPPeriod.Weekly)),
				new IndComboItem((int)VWAPPeriod.Anchored, EnumUtil.GetEnumString(VWAPPeriod.Anchored))
			};
			IPC.Add(IndParamDef.NewComboBoxParam(ID_Period, "Period", (int)VWAPPeriod.Yearly, comboIds));
			IPC.Add(IndParamDef.NewDateParam(ID_Anchored, "Anchor Date", 0, true));
			IPC.Add(IndParamDef.NewIntegerSpinParam(ID_StDev, "StDev. Period", 1, 5000, 14, 1, "12345678"));
			IPC.Add(IndParamDef.NewCheckBoxParam(ID_Diff, "StDev. on Dist. from Close", 1));
			IPC.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0, 20, 1, 0.1, "12345678"));
			IPC.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));
			IPC.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", Color.Empty, 30, true, false));

			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", Color.Empty, 0, DashStyle.Solid, false));
			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", Color.Empty, 0, DashStyle.Solid, false));
			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", Color.Empty, 0, DashStyle.Solid, false));

			ParamDefinitions = IPC;

			SeriesTypeList.Add(IndSeriesTypes.Band);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[3];
			ColorForValueToShow = new int[3];
			//Indicator can have any number of Series, specific colors, etc
			//All you need to do is override some methods, and use the defaults for everything else.
			//They do pretty much what you would hope
		}
		//**************************** Parameters **************************//
		//Specific to this Indicator, so defined here, but all params should end up in the params string at some point
		//**********************************************************************//

		public override string LongNameWithParams { get { return $"{CurrentIndFileHeaderREF.Name}({ParamsString()})"; } }

		public override string ShortNameWithParams { get { return $"^^{CurrentIndFileHeaderREF.ShortName}({ParamsString()})"; } }

		public override string ParamsString(CultureInfo culture = null)
		{
			VWAPPeriod period = (VWAPPeriod)(ParamValues[ID_Period] == null ? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue);
			string Ret = "";
			switch (period)
			{
				case VWAPPeriod.All: Ret = "all"; break;
				case VWAPPeriod.Visible: Ret = "vis"; break;
				case VWAPPeriod.Monthly: Ret = "mon"; break;
				case VWAPPeriod.Weekly: Ret = "week"; break;
				case VWAPPeriod.Quarterly: Ret = "qrt"; break;
				case VWAPPeriod.OptExp: Ret = "exp"; break;
				case VWAPPeriod.Yearly: Ret = "year"; break;
			}
			Ret = $"{Ret},{ParamValues[ID_StDev].IntValue},{ParamValues[ID_Width].FloatValue.ToString("##0.###", culture)}";
			return Ret;
		}

		//This gets called precisely when we need it, before recalculating
		protected override void SetValues()
		{
			StDev = ParamValues[ID_StDev].IntValue;
			Width = ParamValues[ID_Width].FloatValue;
			Diff = ParamValues[ID_Diff].IntValue != 0;
			showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
			showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;
			//ID line, ID stl, col shad
			TheSeries = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
			CenterSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
			SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand, false);
			SetColorThicknessStyle(CenterSeries, ID_ColorThickCent, false);
			CenterSeries.HiddenByIndividualIndicator = !showCenterLine;

			period = (VWAPPeriod)(ParamValues[ID_Period] == null ? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue);
			Anchor = BaseIndEditor.IntToDT(ParamValues[ID_Anchored].IntValue);
		}

		public override void ClearState()
		{
			CurrentState.TotVP = 0;
			CurrentState.TotV = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
			Buffer = new FIFOQueue(StDev);
			SavedBuffer = new FIFOQueue(StDev);

			periods.Clear();
			//Handle Visible
			if (PassedCandles == null || PassedCandles.Count == 0 || PassedHistQuotes == null || PassedHistQuotes.Length == 0) return;
			int initCandleCount = PassedCandles.Count;
			int initQuotesCount = PassedHistQuotes.Length;

			if (period == VWAPPeriod.Visible)
			{
				int startQ = -123;
				int endQ = -123;
				try
				{
					// View range reaching well past the loaded candles means the candles are not
					// yet in step with the axis; no period is built and nothing plots.
					if (BottomMax > PassedCandles.Count + 10) return;
					// Only candles fully inside the axis range count: Ceiling on the left edge and
					// Floor on the right.
					startviscandle = Math.Max(Convert.ToInt32(Math.Ceiling(BottomMin)), 0);
					endviscandle = Math.Min(Convert.ToInt32(Math.Floor(BottomMax)), PassedCandles.Count - 1);

					if (startviscandle > endviscandle) return; 
					startQ = PassedCandles[startviscandle].FirstCandleTick;
					endQ = PassedCandles[endviscandle].LastCandleTick;
				}
				catch (Exception e)
				{
					MTErrorObj MTE = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.Medium,
						MTErrorObj.Actions.Log,
						$"startvis={startviscandle} endvis={endviscandle} PassedC.Count={PassedCandles.Count}, BMin {BottomMin} BMax {BottomMax}, st {startQ} en {endQ}, {e.Message}",
						null, e, "VWAPClearState");
					MTError.AddError(MTE);
					return;
				}
				
				HistPeriod HP = new HistPeriod();
				// On an exception above, no period is built and nothing plots.
				if (PassedHistQuotes.Length <= startQ) {
					MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 1 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={initQuotesCount}, initCandleCount={initCandleCount}, startQ={startQ}, endQ={endQ}", null, "VVAPClearState");
				}
				else if (PassedHistQuotes.Length <= endQ) {
					MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 2 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={initQuotesCount}, initCandleCount={initCandleCount}, startQ={startQ}, endQ={endQ}", null, "VVAPClearState");
				}
				else {
					HP.start = PassedHistQuotes[startQ].QuoteDate;
					// end is the day after the last visible bar, and end is exclusive, so bars on
					// that last day are included.
					HP.end = PassedHistQuotes[endQ].QuoteDate + 1;
					HP.high = double.MinValue;
					HP.low = double.MaxValue;
					periods.Insert(0, HP);
				}
			}
			else if (period == VWAPPeriod.Anchored)
			{
				HistPeriod HP = new HistPeriod();
				HP.start = Anchor.Ticks / TimeSpan.TicksPerDay;
				// Same exclusive end: bars on the last quote day are included in the anchored
				// period.
				HP.end = PassedHistQuotes[PassedHistQuotes.Length - 1].QuoteDate + 1;
				HP.high = double.MinValue;
				HP.low = double.MaxValue;
				periods.Insert(0, HP);
			}
			else
			{
				//All, Yearly, Quarterly, OptExp, Monthly or Weekly.  Loop backwards - and break them into chunks (as dates)
				int TicksPointer = PassedHistQuotes.Length - 1;
				while (TicksPointer >= 0)
				{
					DateTime dt = PassedHistQuotes[TicksPointer].QuoteDateTime;
					long openTime = 0;
					switch (period)
					{
						case VWAPPeriod.All:
							openTime = new DateTime(1, 1, 1).Ticks / TimeSpan.TicksPerDay;
							// A month past now puts the end after every quote, so one period
							// covers all data.
							dt = DateTime.Now.AddMonths(1);  //every data point is inside this period
							break;
						case VWAPPeriod.Monthly:
							//Find yyyy-mm on the first
							openTime = new DateTime(dt.Year, dt.Month, 1).Ticks / TimeSpan.TicksPerDay;
							dt = new DateTime(openTime * TimeSpan.TicksPerDay).AddMonths(1);
							break;
						case VWAPPeriod.Quarterly:
							// Maps a month to its quarter's first month, e.g. May (5): (4/3)*3+1 =
							// 4, April.
							int qMonth = ((dt.Month - 1) / 3) * 3 + 1;
							openTime = new DateTime(dt.Year, qMonth, 1).Ticks / TimeSpan.TicksPerDay;
							dt = new DateTime(openTime * TimeSpan.TicksPerDay).AddMonths(3);
							break;
						case VWAPPeriod.OptExp:
							//Friday, on the third week, for the month which contains dt - active for the rest of the month, so if past Third Friday for current month, everything is in the current dt
							DateTime ThirdFrd = DateTimeHelper.FindDay(dt, DayOfWeek.Friday,3);
							// After this month's third Friday the period runs from the next day;
							// on or before it, it runs from the day after last month's third
							// Friday up to the day after this one.
							if (dt > ThirdFrd)
							{
								openTime = ThirdFrd.AddDays(1).Ticks / TimeSpan.TicksPerDay;
								dt = DateTimeHelper.FindDay(ThirdFrd.AddMonths(1), DayOfWeek.Friday, 3).AddDays(1);	//period ends after next month's option expiration
							}
							else
							{
								dt = ThirdFrd.AddDays(1);	//period ends after this month's option expiration
								ThirdFrd = DateTimeHelper.FindDay(ThirdFrd.AddMonths(-1), DayOfWeek.Friday, 3);
								openTime = ThirdFrd.AddDays(1).Ticks / TimeSpan.TicksPerDay;
							}
							break;
						case VWAPPeriod.Weekly:
							openTime = DateTimeHelper.FindLastDay(dt,Indicator.StartOfWeekFromSettings).Ticks / TimeSpan.TicksPerDay;
							// Subtracting one second before adding seven days sets the end to the
							// day before the next week start, once truncated to whole days.
							dt = new DateTime(openTime * TimeSpan.TicksPerDay-10000000).AddDays(7);
							break;
						case VWAPPeriod.Yearly:
							openTime = new DateTime(dt.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
							dt = (new DateTime(openTime * TimeSpan.TicksPerDay)).AddYears(1);
							break;
					}
					HistPeriod hPeriod = new HistPeriod();
					hPeriod.start = openTime;
					hPeriod.end = dt.Ticks / TimeSpan.TicksPerDay;
					//Now loop back until we reach a first candle in *this* period
					while (--TicksPointer >= 0 && PassedHistQuotes[TicksPointer].QuoteDate >= openTime) ;
					periods.Insert(0, hPeriod);
				}
			}
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedBuffer.CopyTo(Buffer);
		}
		protected override void SaveState()
		{
			SavedState = CurrentState;
			Buffer.CopyTo(SavedBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			// -1 is returned because each period restarts the average, so no fixed warm-up length
			// applies.
			return -1;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			for (int q = candle.FirstCandleTick; q <= candle.LastCandleTick; q++)
			{
				// Past the last period nothing is plotted, so the series stops at the final
				// period.
				if (CurrentState.OffNum >= periods.Count) return;           //We cannot increase any more, we will either increment something that does not exist or set a value for it
				if (q < 0 || q >= PassedHistQuotes.Length) return;
				HistQuote HQ = PassedHistQuotes[q];
				if (HQ.QuoteDate < periods[CurrentState.OffNum].start) continue;              //Before the start - skip
				// Crossing one or more period ends resets the totals; the StDev buffer is not
				// cleared and keeps spanning periods.
				while (CurrentState.OffNum < periods.Count && HQ.QuoteDate >= periods[CurrentState.OffNum].end)
				{
					//This will step past empty periods (due to no data)
					CurrentState.OffNum++;
					CurrentState.TotVP = 0;
					CurrentState.TotV = 0;
					CurrentState.PrevVol = 0;
				}
				if (CurrentState.OffNum >= periods.Count) return;           //We cannot increase any more, we will either increment something that does not exist or set a value for it
				CurrentState.TotV += HQ.Volume;
				// Close stands in for the trade price because only bar data is available.
				CurrentState.TotVP += HQ.Volume * HQ.Close; //volume times close - so this is *not* always valid
			}

			//Plot the VWAP
			double vwap = (CurrentState.TotV == 0) ? candle.Close : (CurrentState.TotVP / CurrentState.TotV);

			SetLinePoint(CenterSeries, xCoord, vwap);

			//Now use an FIFOQueue to calculate the StDev of the VWAP
			if (Diff) Buffer.Add(vwap - candle.Close);
			else Buffer.Add(vwap);
			// Buffer.GetStDev(true) runs over at most StDev of the latest values; e.g. Width 2 and
			// deviation 0.3 give bands 0.6 above and below.
			double StDevData = Width * Buffer.GetStDev(true);

			SetBandPoint(TheSeries, xCoord, vwap + StDevData, vwap - StDevData);
		}

		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			g.Pen.Visible = false;
			ParVal PV;
			if (ParamValues[ID_ShadeBand].Values[2].Boolean)
			{
				PV = ParamValues[ID_ShadeBand];
				g.Brush.Color = PV.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor,
					1 - PV.Values[1].Double / 100);
				g.Rectangle(R);
			}

			int OffSet = 3;
			if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0) OffSet = 2;

			PV = ParamValues[ID_ColorThickTop];
			g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Top + OffSet, R.Right, R.Top + 2 + OffSet);

			PV = ParamValues[ID_ColorThickBot];
			g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - OffSet, R.Right, R.Bottom - OffSet);

			if (ParamValues[ID_ShowCenterLine].IntValue != 0)
			{
				PV = ParamValues[ID_ColorThickCent];
				int mid = (R.Top + R.Bottom) / 2;
				g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
				g.Rectangle(R.Left, mid - 1, R.Right, mid + 1);
			}

			g.Pen.Visible = true;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			//Note - this gets plotted on every Tick - so make it efficient
			//Assumes the Xaxis has the candles already loaded in it
			//Just runs one pass over the candles in sequence and outputs value
			//as each one is fed in.  So successive calls with this will have
			//some overlap in candles for the series, etc.
			BaseRecalculate(candles, interval, series, FullRecalc);
			TheSeries = (Steema.TeeChart.Styles.HighLow)series[0];
			ValueToShow[0] = (TheSeries.Count > 0) ? TheSeries.HighValues[TheSeries.Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickTop;
			ValueToShow[1] = (TheSeries.Count > 0) ? TheSeries.LowValues[TheSeries.Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorThickBot;
			ValueToShow[2] = (series.Count > 1 && series[1].Count > 0 && series[1].Visible) ? series[1].YValues[series[1].Count - 1] : double.MinValue;
			ColorForValueToShow[2] = ID_ColorThickCent;
		}
	}
}
