/*
 * Draws one line whose value is the Bollinger Bandwidth of each candle: twice the
 * standard-deviation multiplier times the standard deviation of the last Period values, divided by
 * their average. SetValues caches the parameters and binds the line series. DoCalcAndPlaceValue
 * then runs once per candle, feeding a rolling buffer and, when EMA mode is on, a running EMA that
 * serves as the average. SaveState and RestoreState snapshot and roll back the EMA state and the
 * buffer together, so that reprocessing a candle does not count it twice. Recalculate runs the
 * base pass and then publishes the last plotted value for display.
 */
namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
	using Steema.TeeChart.Drawing;
	using Steema.TeeChart.Styles;
	using PRIRONOR.Shared;

	/// <summary>Bollinger Bandwidth</summary>
	[Serializable]
	public class Ind_BollingerBandwidth : Indicator
	{
		/// <summary>
		/// Builds a new header on every read; ValueNames holds one entry, matching the single slot
		/// in ValueToShow and ColorForValueToShow.
		/// </summary>
		static public IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader h = new IndFileHeader();
				h.ID = "BBW";
				h.Name = "Bollinger Bandwidth";
				h.ShortName = "BBw";
				h.CompiledType = typeof(Ind_BollingerBandwidth);
				h.Version = new Version(1, 0, 0, 2);
				h.Description = "Bollinger Bandwidth - the indicator whose value is the width of the Bollinger Bands. A measure of volatility of the security.";
				h.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:bollinger_band_width";
				h.ValueNames = new List<string> { "Line" };
				return h;
			}
		}

		static public IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMainLowerThird; //1.2.2.9 display in main, but the scale goes under the main chart
			}
		}

        #region ParamIDs
		/// <summary>
		/// Keys into ParamValues for the parameters registered in the constructor; ID_ColorThick is
		/// also stored in ColorForValueToShow to say which colour setting the displayed value uses.
		/// </summary>
		public const int ID_Period	   = 1;
		public const int ID_StDev	   = 2;
        public const int ID_BasedOn    = 3;
		public const int ID_UseEMA		= 5;
		public const int ID_ColorThick = 100200;
        #endregion
        #region parameters

		/// <summary>
		/// EMA smoothing factor 2/(period+1), set in SetValues; for the default period 20 it is
		/// 2/21, about 0.095.
		/// </summary>
		private double EmaMult = 0;
		// --- Saveble data: ---
		private StateFIFOQueue Buffer = null;
		/// <summary>
		/// These four mirror ParamValues and are refreshed in SetValues, so they are valid only
		/// after SetValues has run.
		/// </summary>
		private int period;
		private double stDevMult;
		private int basedOn;
		private bool useEMA;
		// states
		private State SavedState = new State();
		/// <summary>
		/// State is a struct, so the assignments in SaveState and RestoreState copy the value
		/// rather than share it.
		/// </summary>
		private State CurrentState = new State();
	#endregion

		private Steema.TeeChart.Styles.FastLine TheSeries = null;

		/// <summary>
		/// Registers Period (1 to 20000, default 20), the St. Dev. multiplier (0 to 20, default 2),
		/// the EMA switch, the price source and the line style, and declares one line series with
		/// one display value.
		/// </summary>
		public Ind_BollingerBandwidth()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(PRIRONOR.Charting.IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1.0, 20000.0, 20.0, 1.0, "12345678"));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewFloatSpinParam(ID_StDev, "St. Dev.", 0.0, 20.0, 2.0, 0.1, "12345678"));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 0));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid, false));
			ParamDefinitions = pc;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[1];
			ColorForValueToShow = new int[1];
		}

		override public string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		override public string ShortNameWithParams
		{
			get
			{
				return String.Format("^1BBw({0})", ParamsString());
			}
		}

		override public string ParamsString(CultureInfo culture = null)
		{
			if (culture == null) culture = CultureInfo.CurrentCulture;
			long period = ParamValues[ID_Period].LongValue;
			double stdev = ParamValues[ID_StDev].FloatValue;
			// Only the period and the multiplier appear; for example, period 20 with multiplier
			// 2.5 gives "20,2.5", using the culture's decimal separator.
			return String.Format("{0},{1}", period, stdev.ToString("##0.###", culture));
		}

		/// <summary>
		/// Must run before any calculation, because DoCalcAndPlaceValue reads every field set here
		/// and casts PassedSeries[0] to a FastLine.
		/// </summary>
		protected override void SetValues()
		{
			TheSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			period = ParamValues[ID_Period].IntValue;
			EmaMult = 2.0 / (period + 1.0);
			stDevMult = ParamValues[ID_StDev].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			useEMA = (ParamValues[ID_UseEMA].IntValue != 0);

			bool isMain = ParamValues.OnChart == IndicatorShowType.OnMain;
			SetColorThicknessStyle(TheSeries, ID_ColorThick, isMain);

			// The buffer is sized from the period only when it does not yet exist; ClearState
			// builds a new one from the current period.
			if (Buffer == null)
			{
				Buffer = new StateFIFOQueue(period);
			}
		}

		/// <summary>
		/// Clears only the current EMA state and the buffer; SavedState is left as it was.
		/// </summary>
		override public void ClearState()
		{
			CurrentState.lastEMA = 0.0;
			Buffer = new StateFIFOQueue(period);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			Buffer.RestoreState();
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			Buffer.SaveState();
		}

		/// <summary>
		/// AdjustForEMA is applied to the period whether or not EMA mode is enabled.
		/// </summary>
		override public int BarsNeededForAccurateValue()
		{
			return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}

		/// <summary>
		/// Runs once per candle. The buffer grows only on completed candles, the average is either
		/// the EMA or the buffer mean, and the bandwidth is placed at xCoord.
		/// </summary>
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double newValue = GetCandleValue(candle, basedOn);
			// Only when onCandle is true is the value pushed into the rolling buffer; otherwise
			// the buffer keeps its contents and the candle affects only the EMA.
			if (onCandle) // 03/06/2011
				Buffer.Add(newValue);

			double average;
			if (useEMA)
			{// 1.1.7
				// On a full recalculation with an empty series, the EMA is seeded with the first
				// value instead of being smoothed from zero.
				if (FullRecalc && TheSeries.XValues.Count == 0)
					CurrentState.lastEMA = newValue;
				else
					CurrentState.lastEMA += EmaMult * (newValue - CurrentState.lastEMA);
				average = CurrentState.lastEMA;
			}
			else
				average = Buffer.Average;

			// The spread always comes from the rolling buffer, even when the EMA supplies the
			// average.
			double bufStDev = Buffer.GetStDev(true);

			double bbw;
			// A zero average would divide by zero, so the line shows 0 there. Otherwise, with
			// multiplier 2, deviation 1.5 and average 50, the result is 2*2*1.5/50 = 0.12.
			if (average == 0)
				bbw = 0.0;
			else
				bbw = 2.0 * stDevMult * bufStDev / average;
			
			SetLinePoint(TheSeries, xCoord, bbw);
		}

		override public void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc); // 1.4.1.22
			// The last Y of the line becomes the displayed value, or 0 when the series is missing
			// or empty.
			ValueToShow[0] = (TheSeries != null && TheSeries.Count > 0) ? 
				TheSeries.YValues[TheSeries.Count - 1] : 0.0;
			ColorForValueToShow[0] = ID_ColorThick;
		}
        #region restore state
        private struct State
		{
			public double lastEMA;
		}
	#endregion
	} // bollinger
}
