/*
 * Builds a negative volume index line and an EMA signal line of it, one candle at a time.
 * SetValues reads the signal period and binds the two passed line series, ClearState seeds the
 * running values, DoCalcAndPlaceValue advances them and plots one point on each series, and
 * Recalculate runs the base loop and then copies the last point of each series into ValueToShow.
 * SaveState and RestoreState copy the whole State struct by value between the current and saved
 * copies.
 */
using Newtonsoft.Json;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_NVI : Indicator
	{
		// Always keep all Indicator files and versions the same. The idea is that they can be ported in the future if there is an update.
		// ALSO - dont change the Indicator name to prevent it from getting updated.

		public const int ID_Period = 1;

		/// <summary>
		/// These colour parameter IDs also serve as the ColorForValueToShow entries set in
		/// Recalculate.
		/// </summary>
		public const int Ind_ColorLine = 100200;
		public const int Ind_ColorSig = 100201;

		// members used for speed
		int signal;

		// struct needed for backup/restore process , to save and restore settings
		struct State
		{
			/// <summary>
			/// A PrevClose of 0 means no close has been seen yet, and the NVI update is skipped
			/// while it stays 0, which keeps that update from dividing by zero.
			/// </summary>
			public double PrevClose;
			public double PrevNVI;
			public double PrevVol;
			public double PrevEMA;
		}
		private State SavedState;
		private State CurrentState;

		FastLine TheSeries;
		FastLine SigSeries;

		/// <summary>
		/// Smoothing factor 2/(period+1); the default period of 14 gives 2/15, about 0.133.
		/// </summary>
		double EMAMult;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();
				ifh.ID = "NVI";
				ifh.Name = "Negative Volume Index";
				ifh.ShortName = "NVI";
				ifh.CompiledType = typeof(Ind_NVI);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "NVI - Negative Volume Index - cumulative indicator, developed by Paul Dysart in the 1930s, that uses the change in volume to decide when the smart money is active.";
				ifh.MoreInfoURL = "https://www.fidelity.com/learning-center/trading-investing/technical-analysis/technical-indicator-guide/nvi";

				ifh.ValueNames = new List<string> { "Line", "Signal" };

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		public Ind_NVI()
		{
			IndParamCollection parms = new IndParamCollection();

			parms.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Signal Period", 1, 20000, 14));
			parms.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorLine, "Line", Color.Empty, 0, DashStyle.Solid, false));
			parms.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorSig, "Signal", Color.Empty, 0, DashStyle.Solid, false));


			ParamDefinitions = parms;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];
		}

		public override string LongNameWithParams
		{
			get { return String.Format("{0}({1})", CurrentIndFileHeaderREF.Name, ParamsString()) ; }
		}

		public override string ShortNameWithParams
		{
			get { return String.Format("^^NVI({0})", ParamsString()); }
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return String.Format("{0}", ParamValues[ID_Period].IntValue.ToString());
		}

		protected override void SetValues()
		{
			signal = ParamValues[ID_Period].IntValue;

			EMAMult = (2.0 / (signal + 1.0));

			TheSeries = (FastLine)PassedSeries[0];
			SigSeries = (FastLine)PassedSeries[1];

			SetColorThicknessStyle(TheSeries, Ind_ColorLine, ParamValues.OnChart == IndicatorShowType.OnMain);
			SetColorThicknessStyle(SigSeries, Ind_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
		}

		public override void ClearState()
		{
			// Both the index and its signal start at 1000, so the signal begins level with the
			// line.
			CurrentState.PrevNVI = 1000;
			CurrentState.PrevEMA = 1000;
			CurrentState.PrevClose = 0;
			CurrentState.PrevVol = 0;
			EMAMult = (2.0 / (signal + 1.0));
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
			// The index moves only when volume drops from the previous candle. On the first candle
			// PrevVol is 0, so no volume is below it and nothing changes. Example: NVI 1000 and
			// close rising from 50 to 51 on lower volume gives 1000 + 1 * 1000 / 50 = 1020.
			if (candle.Volume < CurrentState.PrevVol && CurrentState.PrevClose != 0)	// down volume
			{
				CurrentState.PrevNVI += ((candle.Close - CurrentState.PrevClose) * CurrentState.PrevNVI / CurrentState.PrevClose);
			}
			CurrentState.PrevClose = candle.Close;
			CurrentState.PrevVol = candle.Volume;

			// The signal EMA updates on every candle, even when the index held still. Example with
			// factor 2/15: EMA 1000 and NVI 1020 give 1000 + 20 * 2/15, about 1002.67.
			CurrentState.PrevEMA += (EMAMult * (CurrentState.PrevNVI - CurrentState.PrevEMA));
			SetLinePoint(TheSeries, xCoord, CurrentState.PrevNVI);
			SetLinePoint(SigSeries, xCoord, CurrentState.PrevEMA);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);
			// do the value to show code
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = Ind_ColorLine;

			ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
			ColorForValueToShow[1] = Ind_ColorSig;
		}
	}
}
