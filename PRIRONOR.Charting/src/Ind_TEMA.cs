/*
 * Plots a triple exponential moving average on the price chart. Each candle's chosen price passes
 * through three chained EMAs that share one alpha, and the plotted value is 3*EMA1 - 3*EMA2 +
 * EMA3, optionally moved sideways by Shift candle intervals. SetValues must run before
 * DoCalcAndPlaceValue, since it sets the alpha, the shift, the price source and the target series.
 * The three EMAs live in a State struct that SaveState and RestoreState copy as a unit.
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
	public class Ind_TEMA : Indicator
	{
		/* Implementation of the Triple EMA smoothing, according to Patrick Mulloy algorithm
		 http://www.forextraders.com/forex-analysis/forex-technical-analysis/triple-exponential-moving-average-the-tema-indicator.html */

		#region Constants
		public const int ID_Period = 1;
		public const int ID_Shift = 2;
		public const int ID_BasedOn = 3;

		public const int ID_ColorThick = 100200;

		#endregion Constants

		#region Variables

		private State SavedState, CurrentState;
		private FastLine theSeries;

		private int period;
		/// <summary>
		/// Horizontal offset measured in candle intervals and applied to each point's x coordinate;
		/// negative values draw the line earlier.
		/// </summary>
		private double shift;
		private int basedOn;

		#endregion Variables

		#region Standard Properties

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();

				ifh.ID = "TEMA";
				ifh.Name = "TEMA";
				ifh.ShortName = "TEMA";
				ifh.CompiledType = typeof(Ind_TEMA);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "Triple Exponential Moving Average - developed by Patrick Mulloy";
				ifh.MoreInfoURL = "http://www.forextraders.com/forex-analysis/forex-technical-analysis/triple-exponential-moving-average-the-tema-indicator.html";

				ifh.ValueNames = new List<String> { "Line" };

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMain; }
		}

		public Ind_TEMA() : base()
		{
			IndParamCollection indP = new IndParamCollection();

			indP.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
			// Shift ranges from -100 to 100 candles and is read as a float; Based On selects which
			// candle price GetCandleValue returns.
			indP.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1));
			indP.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			indP.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid, false));

			ParamDefinitions = indP;

			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[1];
			ColorForValueToShow = new Int32[1];
		}

		// Description to show on chart
		public override String LongNameWithParams
		{
			get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
		}
		public override String ShortNameWithParams
		{
			get
			{
				Double shift = ParamValues[ID_Shift].FloatValue;

				if (shift == 0)
					return String.Format("^1TEMA^1({0})", ParamsString());
				else
					return String.Format("^1TEMA({0})", ParamsString());
			}
		}

		public override String ParamsString(CultureInfo culture = null)
		{
			Double shift = ParamValues[ID_Shift].FloatValue;

			// With zero shift only the period is shown, such as "20"; otherwise the signed shift
			// is appended, so 3 gives "20+3" and -2 gives "20-2", with the minus sign coming from
			// ToString.
			if (shift == 0)
				return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
			else
				return String.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue.ToString(), (shift > 0) ? "+" : "",
					shift.ToString("##0.###", culture));
		}

		#endregion Standard Properties

		#region Custom Properties

		/// <summary>
		/// EMA alpha 2/(period+1), set in SetValues; a period of 20 gives about 0.0952.
		/// </summary>
		private Double EmaMult = 0;

		// Do calculation on need to draw then series
		protected override void SetValues()
		{
			// get params
			period = ParamValues[ID_Period].IntValue;
			shift = ParamValues[ID_Shift].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;

			EmaMult = 2.0 / (period + 1);

			theSeries = (FastLine)PassedSeries[0];
			SetColorThicknessStyle(theSeries, ID_ColorThick);
		}

		public override void ClearState()
		{
			// These zeros are overwritten by the price of the first candle when a full
			// recalculation starts on an empty series.
			CurrentState.lastEMA = 0;
			CurrentState.lastEMA2 = 0;
			CurrentState.lastEMA3 = 0;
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
			// Only the single EMA period matters here, and AdjustForEMA turns it into a bar count.
			return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			// calculate candle input (specified base on)

			Double actualValue = GetCandleValue(candle, basedOn);

			// EMA smoothed 3 times
			if (FullRecalc && (theSeries.XValues.Count == 0))
			{
				// first EMA and first 2 EMA should be equal to first actual value (and the TEMA formula will return the same)
				CurrentState.lastEMA = actualValue;
				CurrentState.lastEMA2 = actualValue;
				CurrentState.lastEMA3 = actualValue;
			}
			else
			{
				// Chained EMAs where each stage smooths the one before it; from a seed of 10 and a
				// new price of 12 at alpha 2/21, they become about 10.190, 10.018 and 10.002.
				CurrentState.lastEMA += EmaMult * (actualValue - CurrentState.lastEMA);
				CurrentState.lastEMA2 += EmaMult * (CurrentState.lastEMA - CurrentState.lastEMA2);
				CurrentState.lastEMA3 += EmaMult * (CurrentState.lastEMA2 - CurrentState.lastEMA3);
			}

			// The combination offsets much of the chain's lag: those values give 3*10.190 -
			// 3*10.018 + 10.002, about 10.52, which is closer to 12 than the single EMA; x moves
			// by shift times the candle interval.
			SetLinePoint(theSeries, xCoord + shift * interval,
				3.0 * CurrentState.lastEMA - 3.0 * CurrentState.lastEMA2 + CurrentState.lastEMA3);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);

			// set value to show
			ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThick;
		}
		#endregion Custom Properties

		#region States

		/// <summary>
		/// EMA stages carried from one candle to the next.
		/// </summary>
		struct State
		{
			public double lastEMA, lastEMA2, lastEMA3;
		}

		#endregion States
	}

	#endregion Indicator
}
