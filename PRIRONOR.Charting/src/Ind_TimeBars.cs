/*
 * Draws one bar per candle showing how many minutes passed between the first and last counted tick
 * in that candle, coloured by candle direction, with an optional EMA line and an optional hatched
 * projection for the bar still forming. SetValues must run first to set the colours, flags, EMA
 * alpha and both series. DoCalcAndPlaceValue reads ticks through VTicks and records the last
 * candle and interval, which DrawCustomOnOverlay then uses to draw the projection. State holds the
 * EMA and the current position in PassedOffsets, and SaveState and RestoreState copy it as a unit.
 */
#define TEST

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Globalization;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	#region Indicator
	[Serializable]
	public class Ind_TimeBars : Indicator
	{
		#region Constants

		public const int ID_ColorUsing = 1;
		public const int ID_ShowProjected = 2;
		public const int ID_ShowEMA = 3;
		public const int ID_Period = 4;
		public const int ID_ScaleMax = 5;

		public const int ID_ColorUp = 100200;
		public const int ID_ColorDown = 100201;
		public const int ID_ColorNeutral = 100202;

		public const int ID_ColorEMA = 100203;

		#endregion Constants

		#region Variables

		private Bar theSeries;
		private FastLine EMASeries;

		/// <summary>
		/// Flags copied from the parameters in SetValues; Faded records that the colours were
		/// faded, so that the EMA line is styled to match.
		/// </summary>
		private Boolean UsePrevClose, ShowEMA, ShowProjected, ScaleMax, Faded;
		private Color ColorUp, ColorDown, ColorNeutral;

		private State SavedState, CurrentState;

		#endregion Variables

		#region Standard Properties

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();

				ifh.ID = "TimeBars";
				ifh.Name = "Time Bars";
				ifh.ShortName = "TBar";
				ifh.CompiledType = typeof(Ind_TimeBars);
				ifh.Version = new Version(1, 0, 0, 0);

				ifh.ValueNames = new List<String> { "Bar", "EMA" };
				ifh.Description = "Shows the time (in minutes) it took each candle to form. Time Bars indicator is only relevant for non-time-based charts.";

				return ifh;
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

		public Ind_TimeBars()
			: base()
		{
			// The combo value sets UsePrevClose: 0 colours each bar by its own open and close, and
			// 1 compares its close with the previous candle's close.
			IndComboItem[] priceitems = new IndComboItem[]
			{
				new IndComboItem(0,"Open/Close"),
				new IndComboItem(1,"Prev. Close")
			};

			IndParamCollection indP = new IndParamCollection();

			indP.Add(IndParamDef.NewComboBoxParam(ID_ColorUsing, "Color Using", 0, priceitems));
			indP.Add(IndParamDef.NewCheckBoxParam(ID_ShowProjected, "Show Projected", 1, false));
			indP.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show EMA", 0, false));
			indP.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "EMA Period", 1, 5000, 20, 1));
			indP.Add(IndParamDef.NewCheckBoxParam(ID_ScaleMax, "Scale by Max", 0, false));
			indP.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(Color.Teal), false));
			indP.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(Color.Red), false));
			indP.Add(IndParamDef.NewColorParam(ID_ColorNeutral, "Neutral", new MTColor(Color.Gray), false));
			indP.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "EMA", Color.Empty, 0, DashStyle.Solid, false));

			ParamDefinitions = indP;

			SeriesTypeList.Add(IndSeriesTypes.Bar);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[2];
			ColorForValueToShow = new Int32[2];

			// The base parameter with id 100002 gets a default of 1 and is hidden from the
			// settings.
			ParamDefinitions[100002].DefaultValue.IntValue = 1;
			ParamDefinitions[100002].HideParam = true;

			// Marks the indicator as needing tick data; DoCalcAndPlaceValue returns without
			// plotting while VTicks is null.
			NeedsTickData = true;
		}

		// Description to show on chart
		public override String LongNameWithParams
		{
			get { return String.Format("{0}{1}", CurrentIndFileHeaderREF.Name, ParamsString()); }
		}
		public override String ShortNameWithParams
		{
			get { return String.Format("{0}{1}", CurrentIndFileHeaderREF.ShortName, ParamsString()); }
		}

		public override String ParamsString(CultureInfo culture = null)
		{
			// There are no parameters in the name, so both name properties show only the bare
			// indicator name.
			return "";
		}

		public override void DrawCustomOnOverlay(Graphics g, Rectangle rect)
		{
			if (PassedSeries == null)
				return;

			// check required params
			if (!ShowProjected)
				return;

			// A local Bar series is read straight from PassedSeries instead of using the theSeries
			// field.
			Bar theSeries = (Bar)PassedSeries[0];

			if (theSeries.Count == 0)
				return;

			int lastval = theSeries.Count - 1;

			// x and y1 give the pixel position of the top of the last actual bar; y2 starts equal
			// to y1, so chart types not listed below draw nothing.
			int x = XAxis.CalcXPosValue(theSeries.XValues[lastval]);
			int y1 = YAxis.CalcYPosValue(theSeries.YValues[lastval]);
			int y2 = y1;
			double estimate;

			switch (ChartType)
			{
				case MTChartType.Line:
				case MTChartType.Candlestick:
				case MTChartType.OHLC:
					// The current time in milliseconds (100-ns ticks divided by 10000), capped at
					// the last bar's x plus one candle interval.
					estimate = Math.Min((double)(MTUtil.GetUtcNowSynced().Ticks / 10000), theSeries.XValues[lastval] + CandleInterval);

					if (estimate > LastCandle.Timestamp)
						y2 = YAxis.CalcYPosValue(theSeries.YValues[lastval] * CandleSize / 10000 / (estimate - LastCandle.Timestamp));
					break;

				case MTChartType.Renko:
					if ((PassedCandles == null) || (PassedCandles.Count == 0))	// no candles, nothing to project
						return;

					// The Renko projection scales the last bar by CandleSize over the tick count
					// of the last passed candle; a count of zero returns early instead of
					// dividing.
					long numTicks = PassedCandles[PassedCandles.Count - 1].NumTicks;

					if (numTicks == 0)
						return;

					y2 = YAxis.CalcYPosValue(theSeries.YValues[lastval] * CandleSize / numTicks);
					break;
			}

			// Equal positions mean either that no projection was computed or that it lands exactly
			// on the actual bar, so nothing is drawn.
			if (y1 == y2)
				return;

			Color c1 = UseColorHighlight ? SettingsSelectedColor : theSeries.Colors[lastval];
			Pen p1 = Util.Paintbox.Pen(c1);

			using (Brush b = new HatchBrush(HatchStyle.DiagonalCross, c1, Color.Empty))
			{
				// Half the bar width, at least 2 pixels; for example CustomBarWidth 10 gives a
				// 9-pixel-wide rectangle starting at x-5 that spans from the projected top y2 down
				// to the actual top y1.
				double cbwidth = Math.Max(theSeries.CustomBarWidth / 2, 2);

				Rectangle r1 = new Rectangle(Convert.ToInt32(x - cbwidth), y2, Convert.ToInt32(cbwidth * 2 - 1), y1 - y2);

				g.FillRectangle(b, r1);
				g.DrawRectangle(p1, r1);
			}
		}

		public override Boolean NeedsToBeTimeUpdated	// we need to show this indicator that has partial data... need timer running
		{
			get
			{
				return ParamValues[ID_ShowProjected].IntValue != 0;
			}
		}

		#endregion Standard Properties

		#region Custom Properties

		/// <summary>
		/// Alpha for the EMA of bar heights; an EMA Period of 20 gives 2/21.
		/// </summary>
		private Double EmaMult = 0;
		/// <summary>
		/// CandleInterval and LastCandle are refreshed on every DoCalcAndPlaceValue call and read
		/// later by the projection overlay.
		/// </summary>
		private Double CandleInterval = 0;
		private ChartCandle LastCandle = new ChartCandle();
		/// <summary>
		/// Stays true until a tick with positive volume is seen; after that, zero-volume ticks are
		/// left out when measuring a candle's time span.
		/// </summary>
		private Boolean NoVolume = true;

		// Do calculation on need to draw then series
		protected override void SetValues()
		{
			EmaMult = 2.0 / (ParamValues[ID_Period].IntValue + 1);

			UsePrevClose = ParamValues[ID_ColorUsing].IntValue == 1;
			ScaleMax = ParamValues[ID_ScaleMax].IntValue == 1;
			ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
			ShowProjected = ParamValues[ID_ShowProjected].IntValue != 0;

			// The colours are read only when Parent exists; otherwise the fields keep their
			// previous values.
			String colorset = "DEFAULT";

			if (Parent != null)
			{
				colorset = Parent.ColorSetID;

				ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(colorset);
				ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(colorset);
				ColorNeutral = ParamValues[ID_ColorNeutral].ColorValue.GetColor(colorset);
			}

			// faded?
			Faded = false;

			// On the main chart the three bar colours are faded halfway toward the background
			// colour Back1.
			if (ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				// faded

				ColorUp = ColorUp.Fade(ChartColors.Back1, .5);
				ColorDown = ColorDown.Fade(ChartColors.Back1, .5);
				ColorNeutral = ColorNeutral.Fade(ChartColors.Back1, .5);

				Faded = true;
			}

			theSeries = (Bar)PassedSeries[0];
			Highlight(ref theSeries);

			EMASeries = (FastLine)PassedSeries[1];
			SetColorThicknessStyle(EMASeries, ID_ColorEMA, Faded);

			// Turning Show EMA off only hides the EMA series; its values are still computed.
			EMASeries.HiddenByIndividualIndicator = !ShowEMA;
		}

		public override void ClearState()
		{
			// The offset index restarts at 0, so DoCalcAndPlaceValue walks PassedOffsets from the
			// beginning again.
			CurrentState.lastEMA = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (VTicks == null)	// we need ticks to calculate
				return;

			PRIRONOR.StoredData.TickQuote tickq;
			Int64 FirstTick, LastTick;

			Double VVal = 0;

			if (Intraday)
			{
				// update offset
				while ((CurrentState.OffNum < PassedOffsets.Length) && (candle.Timestamp * 10000 >= PassedOffsets[CurrentState.OffNum].ChartTo))
				{
					// The loop steps past every offset whose ChartTo has been reached by the
					// candle timestamp scaled by 10000; landing on an offset flagged StartDay
					// resets PrevVol.
					CurrentState.OffNum++;

					if ((CurrentState.OffNum < PassedOffsets.Length) && PassedOffsets[CurrentState.OffNum].StartDay)
						CurrentState.PrevVol = 0;
				}

				tickq = new PRIRONOR.StoredData.TickQuote();
				FirstTick = 0;
				LastTick = 0;

				// Ticks from FirstCandleTick to LastCandleTick inclusive are scanned; FirstTick
				// uses 0 as its unset value and keeps the time of the first counted tick.
				for (Int32 cti = candle.FirstCandleTick; cti <= candle.LastCandleTick; cti++)
				{
					tickq = VTicks[cti];

					if (tickq.IsFilteredOrDeleted)
					{
						continue;
					}

					Double currentvol = tickq.Volume;

					// Zero-volume ticks are skipped only after some tick with volume has been
					// seen, so a feed without volume still gets timed.
					if ((currentvol == 0) && !NoVolume)
						continue;

					if (currentvol > 0)
						NoVolume = false;

					if (FirstTick == 0)
						FirstTick = tickq.QuoteTimeTicks;

					LastTick = tickq.QuoteTimeTicks;
				}

				// 600,000,000 ticks of 100 ns make one minute, so a first tick at 10:00:00 and a
				// last tick at 10:01:30 give 1.5; outside intraday mode VVal stays 0.
				VVal = ((LastTick - FirstTick) + 0.0) / 600000000;	// minutes
			}

			// Stored for DrawCustomOnOverlay, which projects from the last candle seen here.
			LastCandle = candle;
			CandleInterval = interval;

			if (onCandle)
			{
				Color CurColor;

				// PassedCandles[candleIndex - 1] is the candle being drawn; at candleIndex 1 there
				// is no earlier candle, so the open/close rule is used even when Prev. Close is
				// selected.
				if (!UsePrevClose || (candleIndex == 1))
				{
					if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 1].Open)
						CurColor = ColorUp;
					else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 1].Open)
						CurColor = ColorDown;
					else
						CurColor = ColorNeutral;
				}
				else
				{
					if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 2].Close)
						CurColor = ColorUp;
					else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 2].Close)
						CurColor = ColorDown;
					else
						CurColor = ColorNeutral;
				}

				// Captured before SetBarPoint adds the point, because afterwards the count is no
				// longer 0 and the EMA would not be seeded from this bar.
				Boolean seriesWasEmpty = theSeries.XValues.Count == 0;

				SetBarPoint(theSeries, xCoord, VVal, CurColor);

				// ema
				if (FullRecalc && seriesWasEmpty)
					CurrentState.lastEMA = VVal;
				else
					CurrentState.lastEMA += EmaMult * (VVal - CurrentState.lastEMA);

				// The EMA line gets a point for every bar and is seeded from the first bar of a
				// full recalculation.
				SetLinePoint(EMASeries, xCoord, CurrentState.lastEMA);
			}
			else
				seriesIndex--;
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// min and max come from the bar series, and the returned tmp is used below as a second
			// cap on max.
			Double tmp = PRIRONOR.Charting.Indicator.GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax);

			// Bars are never negative, so the axis starts at 0.
			min = 0;

			// Scale by Max adds headroom above the tallest bar: 50% when a projection can be drawn
			// at the right edge, otherwise 5%. Without it, max is also capped at 15 or 10 times
			// tmp, so max 8 and tmp 0.5 without a projection give min(5, 8.4) = 5.
			if (ScaleMax)
			{
				if (ParamValues[ID_ShowProjected].IntValue != 0 && FlushRight)	// this is special case showProjected affects scale
					max = (max * 1.5);
				else
					max = (max * 1.05);
			}
			else
			{
				if (ParamValues[ID_ShowProjected].IntValue != 0 && FlushRight)	// this is special case showProjected affects scale
					max = Math.Min((tmp * 15), (max * 1.5));
				else
					max = Math.Min((tmp * 10), (max * 1.05));
			}
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);

			// set value to show
			ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0;
			// The bar value is given -1 instead of a colour parameter id.
			ColorForValueToShow[0] = -1;

			// The EMA value is reported only when its series is visible and has points; otherwise
			// Double.MinValue is used.
			ValueToShow[1] = ((series.Count > 1) && series[1].Visible && (series[1].Count > 0)) ? series[1].YValues[series[1].Count - 1] : Double.MinValue;
			ColorForValueToShow[1] = ID_ColorEMA;
		}
		#endregion Custom Properties

		#region States

		/// <summary>
		/// Running values per candle: the EMA, the index into PassedOffsets, and PrevVol, which is
		/// reset when a new day starts.
		/// </summary>
		struct State
		{
			public Double lastEMA;
			public Int32 OffNum;
			public Double PrevVol;
		}

		#endregion States
	}
	#endregion Indicator
}
