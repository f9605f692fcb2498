/*
 * Draws a double exponential moving average over the main chart. SetValues copies the period,
 * shift and price source into fields and derives the smoothing factor. DoCalcAndPlaceValue is then
 * called once per candle: it feeds the price through two chained EMA stages held in CurrentState
 * and plots twice the first stage minus the second. SaveState and RestoreState copy that state so
 * a pass can roll back, and Recalculate publishes the last plotted value.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_DEMA : Indicator
	{
		public const int ID_Period = 1;
		public const int ID_Shift = 2;
		public const int ID_BasedOn = 3;
		/// <summary>
		/// Serves both as the parameter ID of the line's color, style and thickness and as the
		/// color entry published in ColorForValueToShow.
		/// </summary>
		public const int ID_ColorThick = 100200;

		public static IndFileHeader CurrentIndFileHeaderREF { get
			{
				IndFileHeader hdr = new IndFileHeader();

				hdr.ID = "DEMA";
				hdr.Name = "DEMA";
				hdr.ShortName = "DEMA";
				hdr.CompiledType = typeof(Ind_DEMA);
				hdr.Version = new Version(1,0,0,0);
				hdr.Description = "Double Exponential Moving Average - developed by Patrick Mulloy in 1994. Attempts to reduce the lag time of the standard EMA.";
				hdr.MoreInfoURL = "http://www.investopedia.com/articles/trading/10/double-exponential-moving-average.asp";
				hdr.ValueNames = new List<string>() { "Line" };

				return hdr;
			}
		}

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

		public Ind_DEMA()
		{
			IndParamCollection pars = new IndParamCollection();

			// Period defaults to 20 within 1 to 20000, and Shift defaults to 0 within -100 to 100
			// candle intervals.
			pars.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
			pars.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1));
			pars.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			pars.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty));

			ParamDefinitions = pars;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[1];
			ColorForValueToShow = new int[1] { 0 };

		}

		public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(),CurrentIndFileHeaderREF.Name); } }
		public override string ShortNameWithParams
		{
			get
			{
				// Reads the field set by SetValues; when it is zero the name is wrapped in the
				// marker on both sides, otherwise only before.
				if (shift == 0)
					return String.Format("^{0}{1}^{0}({2})", 1, "DEMA", ParamsString());
				else
					return String.Format("^{0}{1}({2})", 1, "DEMA", ParamsString());
			}
		}


		/// <summary>
		/// Not serialized, so it is 0 until SetValues recomputes it; at 0 both EMA stages would
		/// stay at their seed.
		/// </summary>
		[NonSerialized]
		private double EmaMult = 0;

		/// <summary>
		/// Period 20 with shift 2.5 gives "20+2.5"; shift -3 gives "20-3", with the minus sign
		/// coming from the number itself.
		/// </summary>
		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			double shift = ParamValues[ID_Shift].FloatValue;
			if (shift == 0)
				return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
			else
				return String.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue.ToString(), (shift > 0 ? "+" : ""), shift.ToString("##0.###", culture));
		}

		protected override void SetValues()
		{
			period = ParamValues[ID_Period].IntValue;
			shift = ParamValues[ID_Shift].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;

			// Period 20 gives 2/21 ≈ 0.095; period 1 gives 1, so each stage tracks the price
			// exactly.
			EmaMult = 2.0 / (period + 1);

			theSeries = (FastLine)PassedSeries[0];
			SetColorThicknessStyle(theSeries, ID_ColorThick, false);

		}

		/// <summary>
		/// lastEMA is the EMA of the price and lastEMA1 the EMA of lastEMA; being a struct,
		/// assignment copies both.
		/// </summary>
		struct State { public double lastEMA, lastEMA1; };

		private State SavedState;
		private State CurrentState;

		private FastLine theSeries;
		private int period;
		private double shift;
		private int basedOn;

		/// <summary>
		/// Both stages are reset. Both stages are reseeded from the first bar on a full
		/// recalculation into an empty series.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.lastEMA = 0;
			CurrentState.lastEMA1 = 0;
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
			return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}


		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double val = GetCandleValue(candle, basedOn);

			// Only the first bar of a full recalculation into an empty series seeds both stages,
			// so the first plotted value equals that price.
			if (FullRecalc && theSeries.XValues.Count == 0)
			{
				CurrentState.lastEMA = val;
				CurrentState.lastEMA1 = val;
			}
			else
			{
				// The second stage must run after the first because it smooths the updated
				// lastEMA. With period 3 (factor 0.5), seed 10 and next price 12, lastEMA becomes
				// 11 and lastEMA1 becomes 10.5, so the plot is 2*11-10.5 = 11.5.
				CurrentState.lastEMA += EmaMult * (val - CurrentState.lastEMA);
				CurrentState.lastEMA1 += EmaMult * (CurrentState.lastEMA - CurrentState.lastEMA1);
			}

			SetLinePoint(theSeries, xCoord + shift * interval, 2 * CurrentState.lastEMA - CurrentState.lastEMA1);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);

			// Shows 0 when there is no series or the first one is empty.
			ValueToShow[0] = (series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0); ;
			ColorForValueToShow[0] = ID_ColorThick;

		}

	}


}
