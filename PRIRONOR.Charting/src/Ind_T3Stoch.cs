/*
 * Computes a stochastic oscillator whose slowed %K goes through six chained EMAs and is recombined
 * with T3 weights, then draws it as a two-line band together with a further EMA of that T3 line.
 * SetValues reads the parameters and styles the band. ClearState then sizes the high/low window
 * and sets the EMA factors from the periods SetValues read, so it must run after SetValues.
 * DoCalcAndPlaceValue runs once per candle and updates CurrentState and the K window, which
 * SaveState and RestoreState handle as a pair. The vertical range and the grid are fixed to the
 * 0-100 stochastic scale.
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
	public class Ind_T3Stoch : Indicator
	{
		/*

	Stochastic Oscillator plotted with an EMA reference line that has been 'T3' transformed according to the algorithms developed by T. Tillson.

	The key parameter here is the T3 'Amplifying Factor'. The gain of the T3 filter increases with higher amplifying factor.

	*/

		#region Constants
		public const int ID_PeriodK = 1;
		public const int ID_PeriodKSlow = 2;
		public const int ID_PeriodD = 3;
		public const int ID_Period = 4;
		public const int ID_Amplifier = 5;
		public const int ID_ShowBand = 6;

		/// <summary>
		/// Colour parameter IDs sit in a separate numeric range from the calculation parameters;
		/// Recalculate reuses ID_ColorThickMain and ID_ColorThickSignal as the colour keys for the
		/// two displayed values.
		/// </summary>
		public const int ID_ColorThickMain = 100200;
		public const int ID_ColorThickSignal = 100201;
		public const int ID_ColorPositive = 100202;
		public const int ID_ColorNegative = 100203;

		#endregion Constants

		#region Variables

		/// <summary>
		/// CurrentState holds every running EMA and SavedState is the copy taken by SaveState;
		/// because State is a struct, one assignment copies all eight fields.
		/// </summary>
		private State SavedState, CurrentState;

		private HighLow BandLine;

		/// <summary>
		/// Window of recent highs and lows; each candle adds two entries, so it is created with
		/// room for two entries per candle over KPeriod candles.
		/// </summary>
		private FIFOQueue K, SavedK;

		private int KPeriod, KSlowPeriod, DPeriod;
		private bool ShowBand;

		private int period;
		/// <summary>
		/// amp2 and amp3 are the square and cube of the amplifier, cached by SetValues for the T3
		/// weights; EmaMult is the alpha shared by all six T3 EMA stages.
		/// </summary>
		private double amp, amp2, amp3, EmaMult;

		/// <summary>
		/// Alphas for the slow-K EMA and the D EMA, set in ClearState; for example K% Slow 3 gives
		/// 2/4 = 0.5 and D% Slow 7 gives 2/8 = 0.25.
		/// </summary>
		public double SmoothSlowK, SmoothD;
		#endregion Variables

		#region Standard Properties

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();

				ifh.ID = "T3Stoch";
				ifh.Name = "T3 Stoch";
				ifh.ShortName = "T3Stoch";
				ifh.CompiledType = typeof(Ind_T3Stoch);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "T3 Stochastic - The same as Full Stoch, but instead of the regular EMA it uses the T3 moving average formula to smooth the final line (the signal line is still EMA).";

				ifh.ValueNames = new List<String> { "Signal", "Line" };

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		public Ind_T3Stoch() : base()
		{
			IndParamCollection indP = new IndParamCollection();

			// The defaults 14, 3 and 7 feed the raw %K window, the slow-K EMA and the D EMA, while
			// T-3 period 20 and amplifier 0.5 drive the six-stage smoothing.
			indP.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodK, "K%", 1, 5000, 14, 1));
			indP.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodKSlow, "K% Slow", 1, 5000, 3, 1));
			indP.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodD, "D% Slow", 1, 5000, 7, 1));
			indP.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "T-3 Period", 1, 5000, 20, 1));
			indP.Add(IndParamDef.NewFloatSpinParam(ID_Amplifier, "T-3 Amplifier", 0.00990, 10, 0.5, 0.01));
			indP.Add(IndParamDef.NewCheckBoxParam(ID_ShowBand, "Show Band", 1, false));

			indP.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
			indP.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));
			indP.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive", new MTColor(Color.Lime), false));
			indP.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative", new MTColor(Color.Magenta), false));

			ParamDefinitions = indP;

			// A single band series is requested, and SetValues later casts PassedSeries[0] to
			// HighLow.
			SeriesTypeList.Add(IndSeriesTypes.Band);

			HighlightFlag_DetectBand = true;

			// Two display slots, filled in Recalculate from the last high and low values of the
			// band.
			ValueToShow = new double[2];
			ColorForValueToShow = new Int32[2];
		}

		// Description to show on chart
		public override String LongNameWithParams
		{
			// With default parameters, and a culture that uses a dot as its decimal separator,
			// this yields "T3 Stoch(14,3,7,20,0.5)".
			get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
		}
		public override String ShortNameWithParams
		{
			get { return String.Format("{0}({1})", CurrentIndFileHeaderREF.ShortName, ParamsStringWithColors()); }
		}

		public override String ParamsString(CultureInfo culture = null)
		{
			culture = culture ?? CultureInfo.CurrentCulture;

			return String.Format("{0},{1},{2},{3},{4}",
				ParamValues[ID_PeriodK].IntValue.ToString(),
				ParamValues[ID_PeriodKSlow].IntValue.ToString(),
				ParamValues[ID_PeriodD].IntValue.ToString(),
				ParamValues[ID_Period].LongValue.ToString(),
				ParamValues[ID_Amplifier].FloatValue.ToString("##0.###", culture));
		}
		public String ParamsStringWithColors(CultureInfo culture = null)
		{
			return ParamsString(culture);
		}

		#endregion Standard Properties

		#region Custom Properties

		// Do calculation on need to draw then series
		protected override void SetValues()
		{
			KPeriod = ParamValues[ID_PeriodK].IntValue;
			KSlowPeriod = ParamValues[ID_PeriodKSlow].IntValue;
			DPeriod = ParamValues[ID_PeriodD].IntValue;

			BandLine = (HighLow)PassedSeries[0];

			ShowBand = ParamValues[ID_ShowBand].IntValue != 0;

			period = ParamValues[ID_Period].IntValue;

			amp = ParamValues[ID_Amplifier].FloatValue;
			amp2 = amp * amp;
			amp3 = amp2 * amp;

			// Standard EMA alpha; a T-3 period of 20 gives 2/21, about 0.095.
			EmaMult = 2.0 / (period + 1);

			Color c1, c2, c1b, c2b, cText;

			// Colour priority is the highlight colour first, then black when the chart is built
			// for a scan, and otherwise the parameter colour resolved against the parent's colour
			// set; the same rule applies to the other colours below.
			c1 = UseColorHighlight ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorThickMain].ColorValue.GetColor(Parent.ColorSetID));
			var w1 = ParamValues[ID_ColorThickMain].ExtraIntValue;

			c2 = UseColorHighlight ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorThickSignal].ColorValue.GetColor(Parent.ColorSetID));
			var w2 = ParamValues[ID_ColorThickSignal].ExtraIntValue;

			c1b = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID));
			c2b = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID));
			cText = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;

			// On the main chart every colour is faded halfway toward the background colour Back1.
			if (ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				// faded

				c1 = c1.Fade(ChartColors.Back1, .5);
				c2 = c2.Fade(ChartColors.Back1, .5);
				c1b = c1b.Fade(ChartColors.Back1, .5);
				c2b = c2b.Fade(ChartColors.Back1, .5);
				cText = cText.Fade(ChartColors.Back1, .5);
			}

			if ((BandLine != null) && (Parent != null))
			{
				// The series' own Pen is hidden. The two lines come from LowPen in the main colour
				// and HighPen in the signal colour, and the fill between them uses the negative
				// and positive colours, shown only when Show Band is on.
				BandLine.Pen.Visible = false;

				BandLine.LowPen.Color = c1;
				BandLine.LowPen.Width = highlightwidth(w1);
				BandLine.LowPen.Visible = true;

				BandLine.HighPen.Color = c2;
				BandLine.HighPen.Width = highlightwidth(w2);
				BandLine.HighPen.Visible = true;

				BandLine.HighBrush.Color = c1b;
				BandLine.HighBrush.Visible = ShowBand;

				BandLine.LowBrush.Color = c2b;
				BandLine.LowBrush.Visible = ShowBand;

				SetBandStyle(BandLine, ID_ColorThickSignal, ID_ColorThickMain);
			}
		}

		public override void ClearState()
		{
			// Two values are added per candle, so both queues are created with room for KPeriod
			// candles of highs and lows.
			K = new FIFOQueue(KPeriod * 2);
			SavedK = new FIFOQueue(KPeriod * 2);

			SmoothSlowK = 2.0 / (KSlowPeriod + 1);
			SmoothD = 2.0 / (DPeriod + 1);

			// Only lastEMA is reset here; the other running values are reseeded from the first
			// candle when a full recalculation starts on an empty band series.
			CurrentState.lastEMA = 0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			// The high/low window is restored together with the struct, so the next
			// DoCalcAndPlaceValue sees the same window that the saved EMAs were built on.
			SavedK.CopyTo(K);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			K.CopyTo(SavedK);
		}

		public override int BarsNeededForAccurateValue()
		{
			// EMA-based periods go through AdjustForEMA while the raw %K window is used as it is;
			// the largest of the four requirements is returned.
			return Math.Max(AdjustForEMA(ParamValues[ID_PeriodD].IntValue),
				Math.Max(AdjustForEMA(ParamValues[ID_Period].IntValue),
				Math.Max(AdjustForEMA(ParamValues[ID_PeriodKSlow].IntValue), ParamValues[ID_PeriodK].IntValue)));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double HighestHigh, LowestLow, StochK, StochSlowK, StochD, val;

			K.Add(candle.High);
			K.Add(candle.Low);

			// find highest high and lowest low
			K.GetHighLow(out HighestHigh, out LowestLow);

			// Raw %K places the close within the window range on a 0-100 scale; for example high
			// 110, low 90 and close 105 give 15 * 100 / 20 = 75. A flat window gives 0 instead of
			// dividing by zero.
			StochK = (HighestHigh == LowestLow) ? 0 : (candle.Close - LowestLow) * 100 / (HighestHigh - LowestLow);

			// The first point of a full recalculation seeds the EMAs with the raw value rather
			// than smoothing from zero.
			if (FullRecalc && (BandLine.XValues.Count == 0))
			{
				CurrentState.lastEMASlowK = StochK;
				CurrentState.lastEMAD = StochK;
			}
			else
			{
				// stoch slow k
				CurrentState.lastEMASlowK += SmoothSlowK * (StochK - CurrentState.lastEMASlowK);

				// stoch d
				StochD = CurrentState.lastEMAD + SmoothD * (CurrentState.lastEMASlowK - CurrentState.lastEMAD);
			}

			// Slow %K is an EMA of raw %K; with alpha 0.5, a previous value of 60 and a new raw
			// value of 75, it moves to 67.5.
			StochSlowK = CurrentState.lastEMASlowK;
			StochD = CurrentState.lastEMAD;

			val = StochSlowK;

			// T3 (EMA smoothed 6 times)
			if (FullRecalc && (BandLine.XValues.Count == 0))
			{
				CurrentState.lastEMA = val;
				CurrentState.lastEMA2 = val;
				CurrentState.lastEMA3 = val;
				CurrentState.lastEMA4 = val;
				CurrentState.lastEMA5 = val;
				CurrentState.lastEMA6 = val;
			}
			else
			{
				// Each stage smooths the output of the stage before it, so lastEMA6 lags the most;
				// all six stages use the same EmaMult.
				CurrentState.lastEMA += EmaMult * (val - CurrentState.lastEMA);
				CurrentState.lastEMA2 += EmaMult * (CurrentState.lastEMA - CurrentState.lastEMA2);
				CurrentState.lastEMA3 += EmaMult * (CurrentState.lastEMA2 - CurrentState.lastEMA3);
				CurrentState.lastEMA4 += EmaMult * (CurrentState.lastEMA3 - CurrentState.lastEMA4);
				CurrentState.lastEMA5 += EmaMult * (CurrentState.lastEMA4 - CurrentState.lastEMA5);
				CurrentState.lastEMA6 += EmaMult * (CurrentState.lastEMA5 - CurrentState.lastEMA6);
			}

			// T3 recombines stages three to six with weights that sum to 1, so a constant input
			// comes out unchanged; for amplifier 0.5 the weights on EMA6, EMA5, EMA4 and EMA3 are
			// -0.125, 1.125, -3.375 and 3.375.
			val = (-amp3 * CurrentState.lastEMA6) + (3 * amp2 + 3 * amp3) * CurrentState.lastEMA5 +
				((-6 * amp2) - 3 * amp - 3 * amp3) * CurrentState.lastEMA4 + (1 + 3 * amp + amp3 + 3 * amp2) * CurrentState.lastEMA3;

			// smooth further
			if (FullRecalc && (BandLine.XValues.Count == 0))
			{
				// The second edge of the band is an EMA of the T3 value using the D alpha, kept in
				// lastEMAD.
				CurrentState.lastEMAD = val;
			}
			else
			{
				CurrentState.lastEMAD += SmoothD * (val - CurrentState.lastEMAD);
			}

			StochD = CurrentState.lastEMAD;

			// The T3 value and its EMA become the two edges of the band point at this candle's x
			// position.
			SetBandPoint(BandLine, xCoord, val, StochD);
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// The scale is fixed at -1 to 101 whatever the data, leaving a small margin around the
			// 0-100 oscillator range.
			min = -1;
			max = 101;
		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out String SpecialFormat)
		{
			double[] res;

			// Grid lines sit at the common stochastic levels 20, 50 and 80 and are labelled as
			// whole numbers.
			res = new Double[]{ 20, 50, 80 };
			SpecialFormat = "0";

			return res;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);

			// set value to show
			ValueToShow[0] = ((BandLine != null) && (BandLine.Count > 0)) ? BandLine.HighValues[BandLine.Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickMain;


			ValueToShow[1] = ((BandLine != null) && (BandLine.Count > 0)) ? BandLine.LowValues[BandLine.Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorThickSignal;
		}

		#endregion Custom Properties

		#region States

		/// <summary>
		/// Running values carried from candle to candle: the slow-K and D EMAs plus the six T3
		/// stages.
		/// </summary>
		struct State
		{
			public double lastEMASlowK, lastEMAD;
			public double lastEMA, lastEMA2, lastEMA3, lastEMA4, lastEMA5, lastEMA6;
		}

		#endregion States
	}

	#endregion Indicator
}
