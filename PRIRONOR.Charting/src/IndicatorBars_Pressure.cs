/*
 * Splits each intraday candle's traded volume into buy and sell volume. Each trade's price is
 * compared with the bid and ask of the tick just before it. Ind_PressureBars draws buy volume as
 * bars above zero and sell volume as bars below zero, as a percent of counted volume or as raw
 * volume, with an optional EMA line for each side. Ind_PressureDelta draws buy minus sell as a
 * percent of counted volume, with an EMA signal line. In both, SetValues copies parameters into
 * fields before DoCalcAndPlaceValue runs candle by candle; the previous tick, day-offset cursor
 * and EMAs live in a State struct that persists across candles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Tick-based buy/sell volume bars with optional EMA lines; its static REF properties mark it
	/// as intraday-only and shown in the lower third of the main chart.
	/// </summary>
	[Serializable]
	public class Ind_PressureBars : Indicator
	{
		/// <summary>
		/// Keys into ParamDefinitions and ParamValues; the four color IDs reuse the base class's
		/// color/thickness/style slots rather than new numbers.
		/// </summary>
		public const int ID_ShowEMA = 1;
		public const int ID_Period = 2;
		public const int ID_MinTrade = 3;
		public const int ID_MaxTrade = 4;
		public const int ID_Scale = 5;
		public const int ID_AtBidAsk = 6;
		public const int ID_ColorUp = ID_ColorThicknessStyle;
		public const int ID_ColorDown = ID_ColorThicknessStyle2;
		public const int ID_ColorEMATop = ID_ColorThicknessStyle3;
		public const int ID_ColorEMABot = ID_ColorThicknessStyle4;

		/// <summary>
		/// Smoothing factor 2/(period+1), set in SetValues; a period of 20 gives 2/21, about 0.095.
		/// </summary>
		private double EmaMult = 0;
		private Bar topBars;
		private Bar botBars;
		private FastLine topEMA;
		private FastLine botEMA;
		private bool AtBidAsk;
		private bool ShowEMA;
		/// <summary>
		/// True when the Scale combo is 0 ("Percent"); bars then hold a share of counted volume and
		/// GetMinMaxY pins the axis to -100..100.
		/// </summary>
		private bool Percent = false;
		private bool Faded;
		private Color ColorUp;
		private Color ColorDown;
		private long MinTrade;
		private long MaxTrade;
		/// <summary>
		/// CurrentState is what DoCalcAndPlaceValue reads and advances; SavedState is the copy
		/// taken by SaveState and put back by RestoreState.
		/// </summary>
		private State SavedState;
		private State CurrentState;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader Result = new IndFileHeader();
				Result.ID = "PressureBars";
				Result.Name = "Pressure Bars";
				Result.ShortName = "Pressure Bars";
				Result.CompiledType = typeof(Ind_PressureBars);
				Result.Version = new Version(1, 0, 0, 0);
				Result.ValueNames = new List<string>() { "TopBar", "BotBar", "TopEMA", "BotEMA" };
				Result.ValueSeries = new List<int>() { 0, 1, 2, 3 };
				Result.Description = "Shows the volume of trades that executed at ask (presumably buys) and at bid (presumably sells).";
				return Result;
			}
		}

		public static IndicatorHistOrIntraday HistOrIntraREF
		{
			get { return IndicatorHistOrIntraday.IntradayOnly; }
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		public Ind_PressureBars()
		{
			// Define parameters
			IndComboItem[] ScaleItems = new IndComboItem[]
			{
				new IndComboItem((int)0, "Percent"),
				new IndComboItem((int)1, "Absolute")
			};
			// Trade-size limits of 0 mean no limit on that side, so the defaults count every
			// trade.
			IndParamCollection p = new IndParamCollection();
			p.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show EMA", 0, false));
			p.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "EMA Period", (int)1, (int)5000, (int)20, (double)1));
			p.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", (int)0, (int)100000000, (int)0, (double)100));
			p.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", (int)0, (int)100000000, (int)0, (double)100));
			p.Add(IndParamDef.NewComboBoxParam(ID_Scale, "Scale", 0, ScaleItems));
			p.Add(IndParamDef.NewCheckBoxParam(ID_AtBidAsk, "Only if at Bid or Ask", 0));
			p.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(3), false));
			p.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(4), false));
			p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMATop, "Pos. EMA", Color.Empty, 0, 0, false));
			p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMABot, "Neg. EMA", Color.Empty, 0, 0, false));
			ParamDefinitions = p;

			// Output Series list
			SeriesTypeList.Add(IndSeriesTypes.Bar);
			SeriesTypeList.Add(IndSeriesTypes.Bar);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			// Only the two bar series are listed here; the EMA lines at indexes 2 and 3 are left
			// out.
			SeriesNotToTrace = new List<int>() { 0, 1 };

			// Value To Show
			ValueToShow = new double[2];
			// Slot 0 carries the last top EMA and slot 1 the last bottom EMA, filled by
			// Recalculate.
			ColorForValueToShow = new int[2];

			// Hide param, so it will not be edited
			ParamDefinitions[IndParamDef.ID_AdjustScale].DefaultValue.IntValue = 1;
			ParamDefinitions[IndParamDef.ID_AdjustScale].HideParam = true;

			// Histical data is not enough
			NeedsTickData = true;
		}

		public override string LongNameWithParams
		{
			get
			{
				// The period is only shown when the EMA is on; with min 100, max 500 and period 20
				// the result is "Pressure Bars(100-500,20)".
				string ts = Tradestring();
				string per = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
				if (string.IsNullOrEmpty(ts) && string.IsNullOrEmpty(per))
					return "Pressure Bars";
				else if (string.IsNullOrEmpty(ts) && !string.IsNullOrEmpty(per))
					return string.Format("Pressure Bars({0})", per);
				else if (!string.IsNullOrEmpty(ts) && string.IsNullOrEmpty(per))
					return string.Format("Pressure Bars({0})", ts);
				else
					return string.Format("Pressure Bars({0},{1})", ts, per);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				string ts = Tradestring();
				string per = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
				if (string.IsNullOrEmpty(ts) && string.IsNullOrEmpty(per))
					return "^^PrBar";
				else if (string.IsNullOrEmpty(ts) && !string.IsNullOrEmpty(per))
					return string.Format("^^PrBar({0})", per);
				else if (!string.IsNullOrEmpty(ts) && string.IsNullOrEmpty(per))
					return string.Format("^^PrBar({0})", ts);
				else
					return string.Format("^^PrBar({0},{1})", ts, per);
			}
		}

		public string Tradestring()
		{
			int mintrade = ParamValues[ID_MinTrade].IntValue;
			int maxtrade = ParamValues[ID_MaxTrade].IntValue;
			// Min 0 and max 500 gives "<=500", min 100 and max 0 gives ">=100", both set gives
			// "100-500", both 0 gives an empty string.
			if (mintrade == 0 && maxtrade != 0)
				return string.Format("<={0}", maxtrade);
			else if (maxtrade == 0 && mintrade != 0)
				return string.Format(">={0}", mintrade);
			else if (maxtrade != 0 && mintrade != 0)
				return string.Format("{0}-{1}", mintrade, maxtrade);
			else
				return "";
		}

		public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
		{
			// Pen is hidden so only filled strips are drawn: a thin up-colored strip near the top
			// of the legend rectangle and a down-colored strip near the bottom, each inset by
			// vmarg.
			g.Pen.Visible = false;
			ParVal pv;
			int vmarg = 3;

			// Up
			pv = ParamValues[ID_ColorUp];
			g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Top + vmarg, R.Right, R.Top + 2 + vmarg);

			// Down
			pv = ParamValues[ID_ColorDown];
			g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - vmarg, R.Right, R.Bottom - vmarg);
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return "";
		}

		protected override void SetValues()
		{
			// Runs before calculation, turning parameter values into the fields the per-candle
			// code reads.
			MinTrade = ParamValues[ID_MinTrade].LongValue;
			MaxTrade = ParamValues[ID_MaxTrade].LongValue;
			Percent = ParamValues[ID_Scale].IntValue == 0;
			EmaMult = 2 / ((double)ParamValues[ID_Period].IntValue + 1);
			ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
			AtBidAsk = ParamValues[ID_AtBidAsk].IntValue == 1;
			string ColorSetID = "DEFAULT";
			// Without a Parent the up/down colors keep whatever they held before.
			if (Parent != null)
			{
				ColorSetID = Parent.ColorSetID;
				ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(ColorSetID);
				ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(ColorSetID);
			}
			Faded = false;
			// On the main chart both colors are blended halfway toward the chart background, and
			// Faded tells the EMA lines to fade too.
			if (ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				ColorUp = ColorUp.Fade(ChartColors.Back1, 0.5);
				ColorDown = ColorDown.Fade(ChartColors.Back1, 0.5);
				Faded = true;
			}
			topBars = (Bar)PassedSeries[0];
			botBars = (Bar)PassedSeries[1];
			Highlight(ref topBars);
			Highlight(ref botBars);
			topEMA = (FastLine)PassedSeries[2];
			botEMA = (FastLine)PassedSeries[3];
			SetColorThicknessStyle(topEMA, ID_ColorEMATop, Faded);
			SetColorThicknessStyle(botEMA, ID_ColorEMABot, Faded);
			// Hiding the EMA lines does not stop their values from being computed each candle.
			topEMA.HiddenByIndividualIndicator = !ShowEMA;
			botEMA.HiddenByIndividualIndicator = !ShowEMA;
		}
		public override void ClearState()
		{
			// Zeroing the bid and ask of PrevTick means the first counted trade after a clear is
			// added to total volume but not classified.
			CurrentState.lastEMATop = 0;
			CurrentState.lastEMABot = 0;
			CurrentState.PrevVol = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevTick = new TickQuote();
		}
		protected override void RestoreState()
		{
			// State is a struct, so this assignment copies its fields rather than sharing one
			// instance.
			CurrentState = SavedState;
		}
		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		public override int BarsNeededForAccurateValue()
		{
			// Warm-up bar count is derived from the EMA period whether or not the EMA is shown.
			return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double BuyVol, SellVol, TotVol;
			BuyVol = 0;
			SellVol = 0;
			TotVol = 0;
			// Outside intraday mode all three volumes stay 0, so the candle plots as 0.
			if (Intraday)
			{
				if (VTicks == null)
					return;

				// Advances the offset cursor past every offset whose ChartTo is at or before the
				// scaled candle timestamp; each step clears the previous tick's bid and ask so a
				// quote from before the boundary is never used to classify a trade after it.
				while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.OffNum].ChartTo)
				{
					CurrentState.OffNum++;
					if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
					{
						CurrentState.PrevVol = 0;
					}
					CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
				}
				TickQuote q = new TickQuote();
				for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
				{
					q = VTicks[i];
					if (q.IsFilteredOrDeleted)
						continue;
					double Vol = q.Volume;
					// A MaxTrade of 0 disables the upper bound; a trade outside the range is
					// skipped but still becomes PrevTick, so the next trade is judged against the
					// latest quote.
					if (Vol < MinTrade || (MaxTrade != 0 && Vol > MaxTrade))
					{
						// Trade size not within range
						CurrentState.PrevTick = q;
						continue;
					}

					// Total includes trades that end up neither buy nor sell, so buy and sell
					// percents can sum to less than 100.
					TotVol += Vol;

					// Only if Bid and Ask are > 0
					// If increasing ask -> went off at ask -> buy
					// If decreasing bid -> went off at bid -> sell
					if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
					{
						// Reached only when the previous bid and ask differ, which skips the
						// cleared state where both are 0. In this mode the price must equal the
						// quote exactly.
						if (AtBidAsk)
						{
							// Went off only at bid or ask
							if (CurrentState.PrevTick.Bid != 0 && q.Price == CurrentState.PrevTick.Bid)
								SellVol += Vol;
							if (CurrentState.PrevTick.Ask != 0 && q.Price == CurrentState.PrevTick.Ask)
								BuyVol += Vol;
						}
						else
						{
							// Went off at, or below/above bid or ask
							if (CurrentState.PrevTick.Bid != 0 && q.Price <= CurrentState.PrevTick.Bid)
								SellVol += Vol;
							// With a previous bid of 10.00 and ask of 10.02, a trade at 10.02 or
							// higher is a buy, at 10.00 or lower a sell, and at 10.01 neither.
							if (CurrentState.PrevTick.Ask != 0 && q.Price >= CurrentState.PrevTick.Ask)
								BuyVol += Vol;
						}

					};
					// Each accepted trade becomes the quote reference for the next one, also
					// across candles since PrevTick lives in CurrentState.
					CurrentState.PrevTick = q;
				}
			}

			double TopVal, BotVal;

			// A candle with no counted volume plots 0 on both sides and avoids dividing by zero.
			if (TotVol == 0)
			{
				TopVal = 0;
				BotVal = 0;
			}
			else
			{
				if (Percent)
				{
					// Buy 300, sell 200, total 600 gives a top of 50 and a bottom of about 33.3.
					TopVal = Math.Max(BuyVol, 0) * 100 / TotVol;
					BotVal = Math.Max(SellVol, 0) * 100 / TotVol;
				}
				else
				{
					TopVal = Math.Max(BuyVol, 0);
					BotVal = Math.Max(SellVol, 0);
				}
			}

			// EMAs
			if (FullRecalc && topBars.XValues.Count == 0)
			{
				// On the first point of a full recalculation the EMAs are seeded with the current
				// values instead of being blended with stale state.
				CurrentState.lastEMATop = TopVal;
				CurrentState.lastEMABot = BotVal;
			}
			else
			{
				// Standard EMA step: with a last value of 10, a new value of 31 and factor 2/21,
				// the EMA becomes 10 + 21·2/21 = 12.
				CurrentState.lastEMATop += EmaMult * (TopVal - CurrentState.lastEMATop);
				CurrentState.lastEMABot += EmaMult * (BotVal - CurrentState.lastEMABot);
			}

			// Place Points
			if (onCandle)
			{
				// Sell values are negated so those bars and their EMA hang below zero; when
				// onCandle is false no points are placed and seriesIndex is stepped back, although
				// the EMAs above have still advanced.
				SetBarPoint(topBars, xCoord, TopVal, ColorUp);
				SetBarPoint(botBars, xCoord, -BotVal, ColorDown);
				SetLinePoint(topEMA, xCoord, CurrentState.lastEMATop);
				SetLinePoint(botEMA, xCoord, -CurrentState.lastEMABot);
			}
			else
				--seriesIndex;
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// In Percent mode values are bounded by 0..100 on each side, so the range is fixed;
			// otherwise it comes from the data of all series.
			if (Percent)
			{
				min = -100;
				max = 100;
				return;
			}

			foreach (Series s in series)
				GetSeriesMinMaxY(s, ref min, ref max, xmin, xmax);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// A hidden or empty EMA series yields double.MinValue for its slot instead of a
			// number.
			ValueToShow[0] = series.Count <= 2 || !series[2].Visible || series[2].Count <= 0 ? double.MinValue : series[2].YValues[series[2].Count - 1];
			ColorForValueToShow[0] = ID_ColorEMATop;
			ValueToShow[1] = series.Count <= 3 || !series[3].Visible || series[3].Count <= 0 ? double.MinValue : series[3].YValues[series[3].Count - 1];
			ColorForValueToShow[1] = ID_ColorEMABot;
		}

		#region

		/// <summary>
		/// Per-candle running state; OffNum indexes PassedOffsets and PrevTick is the quote used to
		/// classify the next trade.
		/// </summary>
		struct State
		{
			public double lastEMATop;
			public double lastEMABot;
			public double PrevVol;
			public int OffNum;
			public TickQuote PrevTick;
		}

		#endregion
	}

	/// <summary>
	/// Single-line buy-minus-sell percent per candle with an EMA signal line, intraday-only, shown
	/// in the lower third of the main chart.
	/// </summary>
	[Serializable]
	public class Ind_PressureDelta : Indicator
	{
		public const int ID_EMA = 1;
		public const int ID_MinTrade = 2;
		public const int ID_MaxTrade = 3;
		public const int ID_ResetEOD = 4;
		public const int ID_AtBidAsk = 5;
		public const int ID_ColorThickMain = ID_ColorThicknessStyle;
		public const int ID_ColorThickSignal = ID_ColorThicknessStyle2;

		private State SavedState;
		private State CurrentState;
		private FastLine theSeries;
		private FastLine SignalSeries;
		private bool AtBidAsk;
		private int MinTrade;
		private int MaxTrade;
		private bool ResetEOD;
		/// <summary>
		/// Signal EMA factor 2/(period+1); the default period of 9 gives 0.2.
		/// </summary>
		private double fEMA;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader Result = new IndFileHeader();
				Result.ID = "PressD";
				Result.Name = "Pressure Delta";
				Result.ShortName = "PressD";
				Result.CompiledType = typeof(Ind_PressureDelta);
				Result.Version = new Version(1, 0, 0, 0);
				Result.ValueNames = new List<string>() { "Line", "Signal" };
				Result.Description = "Shows the % of the volume of trades that went off at ask (presumably buys) vs total volume of the candle.";
				return Result;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		public static IndicatorHistOrIntraday HistOrIntraREF
		{
			get { return IndicatorHistOrIntraday.IntradayOnly; }
		}

		public Ind_PressureDelta()
		{
			// Define parameters
			IndParamCollection p = new IndParamCollection();
			p.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", (int)0, (int)1000000, (int)0, (double)100));
			p.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", (int)0, (int)1000000, (int)0, (double)100));
			// Period 1 is allowed and gives a factor of 1, which SetValues handles by hiding the
			// signal line.
			p.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "Signal EMA", (int)1, (int)5000, (int)9, (double)1));
			p.Add(IndParamDef.NewCheckBoxParam(ID_ResetEOD, "Reset at EOD", 1));
			p.Add(IndParamDef.NewCheckBoxParam(ID_AtBidAsk, "At Bid/Ask Only", 0));
			p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, 0, false));
			p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, 0, false));
			ParamDefinitions = p;

			// Output Series list
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			// Value To Show
			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];

			// Histical data is not enough
			NeedsTickData = true;

		}

		public override string LongNameWithParams
		{
			// With min 100 and period 9 this reads "Pressure Delta(>=100,9)".
			get { return string.Format("{0}({1})", CurrentIndFileHeaderREF.Name, ParamsString()); }
		}

		public override string ShortNameWithParams
		{
			get
			{
				string ts = Tradestring();
				string per = ParamValues[ID_EMA].IntValue.ToString();
				if (string.IsNullOrEmpty(ts))
					return string.Format("^1{0}(^2{1}^0)", CurrentIndFileHeaderREF.ShortName, per);
				else
					return string.Format("^1{0}({1},^2{2}^0)", CurrentIndFileHeaderREF.ShortName, ts, per);
			}
		}

		public string Tradestring()
		{
			int mintrade = ParamValues[ID_MinTrade].IntValue;
			int maxtrade = ParamValues[ID_MaxTrade].IntValue;
			if (mintrade == 0 && maxtrade != 0)
				return string.Format("<={0}", maxtrade);
			else if (maxtrade == 0 && mintrade != 0)
				return string.Format(">={0}", mintrade);
			else if (maxtrade != 0 && mintrade != 0)
				return string.Format("{0}-{1}", mintrade, maxtrade);
			else
				return "";
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			// The trade-size text is followed by a comma only when present, so the defaults give
			// just "9".
			string ts = Tradestring();
			string per = ParamValues[ID_EMA].IntValue.ToString();
			return string.Format("{0}{1}{2}",
				ts, string.IsNullOrEmpty(ts) ? "" : ",",
				per
				);
		}

		protected override void SetValues()
		{
			MinTrade = ParamValues[ID_MinTrade].IntValue;
			MaxTrade = ParamValues[ID_MaxTrade].IntValue;
			ResetEOD = ParamValues[ID_ResetEOD].IntValue != 0;
			int per = ParamValues[ID_EMA].IntValue;
			// Adding 1.0 keeps the division in floating point; integer division would make the
			// factor 0 for any period above 1.
			fEMA = 2 / (per + 1.0);
			AtBidAsk = ParamValues[ID_AtBidAsk].IntValue == 1;
			theSeries = (FastLine)PassedSeries[0];
			SignalSeries = (FastLine)PassedSeries[1];
			SetColorThicknessStyle(theSeries, ID_ColorThickMain);
			SetColorThicknessStyle(SignalSeries, ID_ColorThickSignal);
			// A factor of 1 makes the EMA equal to the main line, so the signal pen is made fully
			// transparent.
			if (per == 1)
			{
				SignalSeries.LinePen.Color = Color.FromArgb(0, Color.White);
			}
		}
		public override void ClearState()
		{
			// PrevTick is reset so the first counted trade after a clear is not classified.
			CurrentState.PrevEMA = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
			CurrentState.PrevTick = new TickQuote();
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
			return AdjustForEMA(ParamValues[ID_EMA].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (VTicks == null)
				return;

			double BuyVol = 0;
			double SellVol = 0;
			double TotVol = 0;

			// Same offset walk as in Ind_PressureBars, except that at a day start the EMA is also
			// zeroed when ResetEOD is on; the next EMA is then factor × value, e.g. 0.2 × 50 = 10.
			while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.OffNum].ChartTo)
			{
				CurrentState.OffNum++;
				if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
				{
					CurrentState.PrevVol = 0;
					if (ResetEOD)
					{
						CurrentState.PrevEMA = 0;
					}
				}
				CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
			}

			TickQuote q = new TickQuote();
			for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
			{
				q = VTicks[i];
				if (q.IsFilteredOrDeleted)
					continue;
				double Vol = q.Volume;
				// Limits of 0 mean unbounded; out-of-range trades still update PrevTick.
				if (Vol < MinTrade || (MaxTrade != 0 && Vol > MaxTrade))
				{
					// Trade size not within range
					CurrentState.PrevTick = q;
					continue;
				}
				// Unclassified trades count here, so the result is pulled toward 0 when many
				// trades fall between bid and ask.
				TotVol += Vol;

				// If increasing ask -> went off at ask -> buy
				// If decreasing bid -> went off at bid -> sell
				if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
				{
					// Guard skips trades whose previous quote is cleared (bid equals ask);
					// AtBidAsk demands an exact match with the previous bid or ask.
					if (AtBidAsk)
					{
						if (CurrentState.PrevTick.Bid != 0 && q.Price == CurrentState.PrevTick.Bid)
							SellVol += Vol;
						if (CurrentState.PrevTick.Ask != 0 && q.Price == CurrentState.PrevTick.Ask)
							BuyVol += Vol;
					}
					else
					{
						if (CurrentState.PrevTick.Bid != 0 && q.Price <= CurrentState.PrevTick.Bid)
							SellVol += Vol;
						if (CurrentState.PrevTick.Ask != 0 && q.Price >= CurrentState.PrevTick.Ask)
							BuyVol += Vol;
					}

				};
				CurrentState.PrevTick = q;

			}

			// Range is -100..100: buy 300, sell 200, total 600 gives (300 − 200)·100/600 ≈ 16.7.
			// The EMA is seeded with this value on the first point of a full recalculation,
			// otherwise stepped toward it.
			double val;
			if (TotVol == 0)
				val = 0; // None or no bid ask data
			else
				val = (100d * ((BuyVol - SellVol) + 0d) / TotVol);

			// EMA
			if (FullRecalc && theSeries.XValues.Count == 0)
				CurrentState.PrevEMA = val;
			else
				CurrentState.PrevEMA += fEMA * (val - CurrentState.PrevEMA);

			// Place Points
			SetLinePoint(theSeries, xCoord, val);
			// Unlike Ind_PressureBars, both points are placed for every candle without checking
			// onCandle.
			SetLinePoint(SignalSeries, xCoord, CurrentState.PrevEMA);
		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			// The single default element is 0, so the axis gets one grid line at zero, labeled
			// with format "0".
			double[] res = new double[1];
			SpecialFormat = "0";
			return res;
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// Percent values are fixed to -100..100, so the axis range ignores the data.
			min = -100;
			max = 100;
			return;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// An empty or missing series shows 0 here rather than a sentinel.
			ValueToShow[0] = series.Count <= 0 || series[0].Count <= 0 ? 0 : series[0].YValues[series[0].Count - 1];
			ColorForValueToShow[0] = ID_ColorThickMain;
			ValueToShow[1] = series.Count <= 1 || series[1].Count <= 0 ? 0 : series[1].YValues[series[1].Count - 1];
			ColorForValueToShow[1] = ID_ColorThickSignal;
		}
		/// <summary>
		/// Running state carried between candles; PrevEMA is the signal value, OffNum the cursor
		/// into PassedOffsets.
		/// </summary>
		struct State
		{
			public int OffNum;
			public double PrevVol;
			public double PrevEMA;
			public TickQuote PrevTick;
		}
	}
}
