/*
 * Turns each candle's close into a smoothed ratio of average gains to average losses, scaled to z
 * between 0 and 100. It then maps four smoothed gaps between z and fixed levels back into prices,
 * drawn as a bull band and a bear band on the main chart. The constructor declares the parameters
 * and two band series. SetValues reads the parameters and binds the passed series before
 * DoCalcAndPlaceValue runs candle by candle. All running averages live in CurrentState, which
 * ClearState zeros and SaveState and RestoreState copy to and from SavedState.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Drawing;
using System.Globalization;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_RelativePriceChannel : Indicator
	{
#region IDs
		/// <summary>
		/// Parameter keys into ParamValues; 100200 to 100203 are the line styles of the top bull,
		/// bottom bull, top bear and bottom bear edges, the same order as ValueNames and
		/// ColorForValueToShow.
		/// </summary>
		public const int ID_Period = 1;
		public const int ID_Smoothing = 2;
		public const int ID_WildersEMA = 3;
		public const int ID_ShadeBandBull = 4;
		public const int ID_ShadeBandBear = 5;
		public const int ID_Overbought = 6;
		public const int ID_Oversold = 7;
		public const int ID_NeutralUp = 8;
		public const int ID_NeutralLow = 9;
		public const int ID_ColorThick1 = 100200;
		public const int ID_ColorThick2 = 100201;
		public const int ID_ColorThick3 = 100202;
		public const int ID_ColorThick4 = 100203;
#endregion

		private int period;
		private int smooth;
		/// <summary>
		/// Threshold levels on the 0 to 100 scale of z; each is subtracted from z before smoothing
		/// and yields one band edge.
		/// </summary>
		private int overbought;
		private int oversold;
		private int neutralup;
		private int neutrallow;
		private bool useWilders;
		private bool showAsBandBull;
		private bool showAsBandBear;
		/// <summary>
		/// EMA multipliers 2/(n+1), set in SetValues: the default period 34 gives 2/35, about
		/// 0.057, and the default smoothing 10 gives 2/11, about 0.18.
		/// </summary>
		private double EmaMult = 0;
		private double EmaMultSmooth = 0;

		/// <summary>
		/// Holds every running value of the calculation; as a struct it is copied whole by
		/// assignment, which SaveState and RestoreState rely on.
		/// </summary>
		private struct State
		{
			/// <summary>
			/// Running averages of per-bar gains and losses of the close.
			/// </summary>
			public double lastEMAUp;
			public double lastEMADown;
			public double lastEMA;
			public double prevClose;
			/// <summary>
			/// Smoothed gaps z minus overbought, upper neutral, lower neutral and oversold, in that
			/// order.
			/// </summary>
			public double lastEMA1;
			public double lastEMA2;
			public double lastEMA3;
			public double lastEMA4;
		}

		private State SavedState;
		private State CurrentState;

		/// <summary>
		/// Bound from PassedSeries in SetValues and again from the series list in Recalculate;
		/// index 0 is the bull band, 1 the bear band.
		/// </summary>
		HighLow BullSeries;
		HighLow BearSeries;

		/// <summary>
		/// Builds a fresh header on every read; LongNameWithParams takes the display name from it.
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ind = new IndFileHeader();
				ind.ID = "RelativePriceChannel";
				ind.Name = "Relative Price Channel";
				ind.ShortName = "ROC";
				ind.CompiledType = typeof(Ind_RelativePriceChannel);
				ind.Version = new Version(1, 0, 0, 2);
				ind.Description = "Wilson's Relative Price Channel - developed by Leon Wilson, " +
					"this indicator attempts to present visually the RSI levels overlaid on the price chart.";
				ind.MoreInfoURL = "ftp://203.0.113.10/Transmission/%D0%A4%D0%B0%D0%B9%D0%BB%D1%8B/S&C%20on%20DVD%2011.26/VOLUMES/V24/C07/129WIL.pdf";
				ind.ValueNames = new List<string>(new string[] { "BullUpper", "BullLower", "BearUpper", "BearLower" });
				return ind;
			}
		}

		/// <summary>
		/// Only the two band-shading parameters count as color IDs here; the four line style IDs
		/// return false.
		/// </summary>
		public static bool IsColorIDREF(int ID)
		{
			switch (ID)
			{
				case ID_ShadeBandBull:
				case ID_ShadeBandBear:
					return true;
			}
			return false;
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

		/// <summary>
		/// Ranges and defaults: period 1 to 20000 (34), smoothing 1 to 5000 (10), overbought 50 to
		/// 100 (70), upper neutral 50 to 70 (55), lower neutral 30 to 50 (45), oversold 0 to 50
		/// (30).
		/// </summary>
		public Ind_RelativePriceChannel()
		{
			IndParamCollection parc = new IndParamCollection();

			parc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, CommonStrings.Period, 1, 20000,
				34, 1, CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewIntegerSpinParam(ID_Smoothing, CommonStrings.Smoothing, 1, 5000,
				10, 1, CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewColorShadingParam(ID_ShadeBandBull, CommonStrings.BullishBand, 
				new MTColor(MTColor.ID_Positive), 30, true, false));

			parc.Add(IndParamDef.NewColorShadingParam(ID_ShadeBandBear, CommonStrings.BearishBand,
				new MTColor(MTColor.ID_Negative), 30, true, false));

			parc.Add(IndParamDef.NewIntegerSpinParam(ID_Overbought, CommonStrings.Overbought, 
				50, 100, 70, 1, CommonStrings.AllCharts, null));
			parc.Add(IndParamDef.NewIntegerSpinParam(ID_NeutralUp, CommonStrings.UpperN, 50,
				70, 55, 1, CommonStrings.AllCharts, null));
			parc.Add(IndParamDef.NewIntegerSpinParam(ID_NeutralLow, CommonStrings.LowerN, 30,
				50, 45, 1, CommonStrings.AllCharts, null));
			parc.Add(IndParamDef.NewIntegerSpinParam(ID_Oversold, CommonStrings.Oversold, 0,
				50, 30, 1, CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, CommonStrings.UseWildersEMA, 1, null));

			parc.Add(IndParamDef.NewColorStyleThicknessParam( ID_ColorThick1,
				CommonStrings.TopBullLine, new MTColor(MTColor.ID_Positive), 0, DashStyle.Solid, false));
			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick2,
				CommonStrings.BtmBullLine, new MTColor(MTColor.ID_Positive), 0, DashStyle.Solid, false));

			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick3,
				CommonStrings.TopBearLine, new MTColor(MTColor.ID_Negative), 0, DashStyle.Solid, false));
			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick4,
				CommonStrings.BtmBearLine, new MTColor(MTColor.ID_Negative), 0, DashStyle.Solid, false));

			ParamDefinitions = parc;

			// Two Band series; their order becomes PassedSeries[0] for bull and [1] for bear.
			SeriesTypeList.Add(IndSeriesTypes.Band);
			SeriesTypeList.Add(IndSeriesTypes.Band);

			HighlightFlag_DetectBand = false;

			// setup ValueTOShow and colors
			ValueToShow = new double[4];
			// Four readouts, one per band edge, filled in Recalculate.
			ColorForValueToShow = new int[4];
		}

		public static IndicatorHistOrIntraday HistOrIntraREF
		{
			get
			{
				return IndicatorHistOrIntraday.HistOnly;
			}
		}

		public override string LongNameWithParams
		{
			get
			{
				// With defaults this reads Relative Price Channel(34,10).
				return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return "^^RPC(" + ParamsString() + ")";
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			if (culture is null)
				culture = CultureInfo.CurrentCulture;
			// Only period and smoothing appear, as 34,10 with defaults; the four levels are left
			// out.
			long p = ParamValues[ID_Period].LongValue;
			long s = ParamValues[ID_Smoothing].LongValue;
			return string.Format("{0},{1}", p, s);
		}

		protected override void SetValues()
		{
			BullSeries = (HighLow)PassedSeries[0];
			BearSeries = (HighLow)PassedSeries[1];

			overbought = ParamValues[ID_Overbought].IntValue;
			oversold = ParamValues[ID_Oversold].IntValue;
			neutralup = ParamValues[ID_NeutralUp].IntValue;
			neutrallow = ParamValues[ID_NeutralLow].IntValue;

			period = ParamValues[ID_Period].IntValue;
			// Period 1 gives multiplier 1, so the EMA path simply takes the latest gain or loss,
			// as the Wilder path also does with period 1.
			EmaMult = 2.0 / (period + 1);
			smooth = ParamValues[ID_Smoothing].IntValue;
			EmaMultSmooth = 2.0 / (smooth + 1);
			useWilders = ParamValues[ID_WildersEMA].IntValue != 0;
			showAsBandBull = ParamValues[ID_ShadeBandBull].Values[2].Boolean;  // show or not flag is in Values[2]
			showAsBandBear = ParamValues[ID_ShadeBandBear].Values[2].Boolean;  // show or not flag is in Values[2]

			// set the order of values in the series
			BullSeries.XValues.Order = ValueListOrder.Ascending;
			BearSeries.XValues.Order = ValueListOrder.Ascending;

			// set colors and thickness from parameters
			SetHighLowColors(BullSeries, showAsBandBull,
				ID_ColorThick1, ID_ColorThick2, ID_ShadeBandBull, false);

			SetHighLowColors(BearSeries, showAsBandBear,
				ID_ColorThick3, ID_ColorThick4, ID_ShadeBandBear, false);
		}

		/// <summary>
		/// Zeros every running value; DoCalcAndPlaceValue then reseeds the averages on the first
		/// bar, detected by an empty bull series.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.lastEMA = 0;
			CurrentState.lastEMAUp = 0;
			CurrentState.lastEMADown = 0;
			CurrentState.lastEMA1 = 0;
			CurrentState.lastEMA2 = 0;
			CurrentState.lastEMA3 = 0;
			CurrentState.lastEMA4 = 0;
			CurrentState.prevClose = 0;
		}

		protected override void RestoreState()
		{
			// Struct assignment copies all fields, so candles processed after SaveState cannot
			// alter the saved copy.
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		/// <summary>
		/// Warm-up is the larger of the EMA adjustments for smoothing and for period.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return Math.Max(AdjustForEMA(
				ParamValues[ID_Smoothing].IntValue),
				AdjustForEMA(
				ParamValues[ID_Period].IntValue));
		}

		/// <summary>
		/// Per candle, updates the gain and loss averages from the change in close, forms z,
		/// smooths its gaps to the four levels and writes one point to each band; an empty bull
		/// series marks the first bar and triggers seeding.
		/// </summary>
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, 
			bool onCandle, bool FullRecalc)
		{
			// Reset states correctly at first recalc
			if (BullSeries.Count == 0)
			{
				// prevClose is still 0 after ClearState, so no delta is taken on the first bar.
				// The gain and loss averages start at zero, and lastEMA is seeded with the close.
				CurrentState.lastEMAUp = 0;
				CurrentState.lastEMADown = 0;
				CurrentState.lastEMA = candle.Close;
			}
			else // else do calculation of Wilder averages
			{

				// Splits the change into a gain and a loss, both non-negative: close 101 after 100
				// gives gain 1 and loss 0, close 99 gives gain 0 and loss 1.
				double delta = candle.Close - CurrentState.prevClose;
				double diffUp = delta;
				double diffDown = -delta;
				if (delta > 0)
				{
					diffDown = 0;
				}
				else
				if (delta < 0)
				{
					diffUp = 0;
				}
				else
				{ //i.e. no change
					// An unchanged close adds nothing to either side.
					diffUp = 0;
					diffDown = 0;
				}

				if (useWilders)
				{
					// Wilder's average (old*(n-1)+x)/n: with n 34, old gain 1 and no gain this bar
					// it falls to 33/34, about 0.97; it reacts slower than the EMA branch, whose
					// multiplier is 2/(n+1).
					CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + diffUp) / period;
					CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + diffDown) / period;
				}
				else
				{
					// do a usual EMA exponential sliding average
					CurrentState.lastEMAUp +=
						EmaMult * (diffUp - CurrentState.lastEMAUp);
					CurrentState.lastEMADown +=
						EmaMult * (diffDown - CurrentState.lastEMADown);
				}
			}

			// Stored after the delta so the next candle measures its change against this close.
			CurrentState.prevClose = candle.Close;

			// w is the gain/loss ratio. A zero loss average gives w = 1 instead of dividing by
			// zero; z is then 100 with gains and 50 without. With gain 2 and loss 1, w = 2 and z =
			// 100*2/3, about 66.7.
			double w = CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;

			double z= (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100 : 100 * w / (1 + w);

			// reset also needed states
			if (BullSeries.Count == 0)
			{
				// The first bar takes the gaps unsmoothed, so the bands start at their true
				// position instead of rising from zero.
				CurrentState.lastEMA1 = z - overbought;
				CurrentState.lastEMA2 = z - neutralup;
				CurrentState.lastEMA3 = z - neutrallow;
				CurrentState.lastEMA4 = z - oversold;
			}
			else
			{
				// do a RSI "exponential sliding average"
				CurrentState.lastEMA1 +=
					EmaMultSmooth * (z - overbought - CurrentState.lastEMA1);
				// Each gap is smoothed with multiplier 2/(smooth+1); with the default 10, a gap
				// jumping from 0 to 11 moves the average by 2.
				CurrentState.lastEMA2 +=
					EmaMultSmooth * (z - neutralup - CurrentState.lastEMA2);
				CurrentState.lastEMA3 +=
					EmaMultSmooth * (z - neutrallow - CurrentState.lastEMA3);
				CurrentState.lastEMA4 +=
					EmaMultSmooth * (z - oversold - CurrentState.lastEMA4);
			}

			// now set the points
			SetBandPoint(BullSeries, xCoord, candle.Close*(1 - CurrentState.lastEMA1/100),
				candle.Close * (1 - CurrentState.lastEMA2 / 100));
			// Each edge is close*(1 - gap/100): with close 100 and a smoothed z minus overbought
			// of -20, the top bull edge is 120, while a positive gap puts the edge below the
			// close. The bull band uses the overbought and upper neutral gaps, the bear band the
			// lower neutral and oversold gaps.
			SetBandPoint(BearSeries, xCoord, candle.Close * (1 - CurrentState.lastEMA3 / 100),
				candle.Close * (1 - CurrentState.lastEMA4 / 100));
		}

		/// <summary>
		/// Draws the legend sample: two thin lines per band with optional shading between them, the
		/// bull pair at the top of R and the bear pair at the bottom; with height 16, step is
		/// 12/3+1 = 5.
		/// </summary>
		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			g.Pen.Visible = false;
			int step = (R.Height - 4) / 3 + 1; // equal split
			int Y = R.Top;

			ParVal parval;
			parval = ParamValues[ID_ColorThick1];
			g.Brush.Color = parval.ColorValue.GetColor(Parent.ColorSetID);

				g.Rectangle(R.Left, Y, R.Right, Y + 1);

			// Shading uses the same show flag in Values[2] that SetValues reads, the color in
			// Values[0], and a fade factor of 1 - Values[1]/100.
			if (ParamValues[ID_ShadeBandBull].Values[2].Boolean)  // if shaded top
			{
				parval = ParamValues[ID_ShadeBandBull];
				g.Brush.Color = parval.Values[0].Color.GetColor(Parent.ColorSetID).
					Fade(Parent.ChartBackgroundColor, 1-parval.Values[1].Double/100);

				g.Rectangle(R.Left, Y + 1, R.Right, Y + step + 1);
			}

			parval = ParamValues[ID_ColorThick2];
			g.Brush.Color =
				parval.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, Y + step + 1, R.Right, Y + step + 2);

			// Anchors the bear pair so its bottom line ends exactly at R.Bottom, since Y + step +
			// 2 equals R.Bottom.
			Y = R.Bottom - step - 2;

			parval = ParamValues[ID_ColorThick3];
			g.Brush.Color =
				parval.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, Y, R.Right, Y + 1);

			if (ParamValues[ID_ShadeBandBear].Values[2].Boolean)  // if shaded bottom
			{
				parval = ParamValues[ID_ShadeBandBear];
				g.Brush.Color = parval.Values[0].Color.GetColor(Parent.ColorSetID).
					Fade(Parent.ChartBackgroundColor, 1 - parval.Values[1].Double / 100);

				g.Rectangle(R.Left, Y + 1, R.Right, Y + step + 1);
			}

			parval = ParamValues[ID_ColorThick4];
			g.Brush.Color =
				parval.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, Y+step+1, R.Right, Y + step + 2);

		}

		/// <summary>
		/// Runs the base pass first, then takes the series from the passed list and copies the
		/// newest high and low of each band to the readouts, using 0 when a band has no points.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);

			BullSeries = (HighLow)series[0];
			ValueToShow[0] = BullSeries.Count > 0 ? BullSeries.HighValues[BullSeries.Count - 1] : 0; // value to the left of VS upper
			ColorForValueToShow[0] = ID_ColorThick1;
			ValueToShow[1] = BullSeries.Count > 0 ? BullSeries.LowValues[BullSeries.Count - 1] : 0; // value to the left of VS lower
			ColorForValueToShow[1] = ID_ColorThick2;

			BearSeries = (HighLow)series[1];
			ValueToShow[2] = BearSeries.Count > 0 ? BearSeries.HighValues[BearSeries.Count - 1] : 0; // value to the left of VS upper
			ColorForValueToShow[2] = ID_ColorThick3;
			ValueToShow[3] = BearSeries.Count > 0 ? BearSeries.LowValues[BearSeries.Count - 1] : 0; // value to the left of VS lower
			ColorForValueToShow[3] = ID_ColorThick4;
		}
	}
}
