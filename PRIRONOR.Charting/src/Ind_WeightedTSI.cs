/*
 * Plots a weighted true strength index with an exponential signal line in the lower third of the
 * main chart. Each candle's price change from the previous candle goes through two stages of
 * weighted averaging, and so does its absolute value. The index is 100 times the smoothed change
 * over the smoothed absolute change. The signal is an exponential average of the index with
 * multiplier 2/(signal+1). SaveState snapshots the queues and the State struct, RestoreState puts
 * them back, and Recalculate drives the per-candle work through BaseRecalculate before copying
 * both last values to the cursor text.
 */
#region Using directives
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using Newtonsoft.Json;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;
#endregion

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_WeightedTSI : Indicator
	{
		public const int ID_Long = 1, ID_Short = 2, ID_Signal = 3,
			ID_BasedOn = 4;
		public const int ID_ColorThickMain = 100200, ID_ColorThickSig = 100201;

		#region state
		/// <summary>
		/// The Long and Short queues hold price changes and their second smoothing, and the Abs
		/// pair do the same for absolute changes. Each Saved queue is the SaveState copy of its
		/// partner.
		/// </summary>
		FIFOQueue ShortBuff, SavedShortBuff, LongBuff, SavedLongBuff,
			AbsShortBuff, SavedAbsShortBuff, AbsLongBuff, SavedAbsLongBuff;

		struct State
		{
			/// <summary>
			/// lastEMASig is the running signal value, and prevprice is the previous bar's price,
			/// from which the next change is measured.
			/// </summary>
			public double lastEMASig, prevprice;
		}
		private State SavedState;
		private State CurrentState;
		#endregion

		FastLine MainSeries, SigSeries;

		int shortper, longper, sigper, basedOn;
		/// <summary>
		/// Signal EMA multiplier 2/(sigper+1), set in SetValues; sigper 3 gives 0.5.
		/// </summary>
		double EmaMultSig = 0.0;

		#region Framework etc
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader theHeader = new IndFileHeader();
				theHeader.ID = "WTSI";
				theHeader.Name = "Weighted TSI";
				theHeader.ShortName = "WTSI";
				theHeader.CompiledType = typeof(Ind_WeightedTSI);
				theHeader.Version = new System.Version(1, 0, 0, 0);

				theHeader.ValueNames = new List<string>() { "Line", "Signal" };

				return theHeader;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMainLowerThird;
			}
		}

		public Ind_WeightedTSI()
		{
			IndParamCollection paramDefinitions = new IndParamCollection();
			paramDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Long, "Long Term", 1, 5000, 14, 1));
			paramDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Short, "Short Term", 1, 5000, 7, 1));
			paramDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 3, 1));
			paramDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSig, "Signal", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

			this.ParamDefinitions = paramDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[] { 0, 0 };
			ColorForValueToShow = new int[] { 0, 0 };
		}
		#endregion

		#region Instance Methods

		public override string LongNameWithParams
		{
			get
			{
				return string.Format("{1}({0})",
					ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("WTSI({0})", ColorParamsString());
			}
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return string.Format("{0},{1},{2}",
				ParamValues[ID_Long].LongValue, ParamValues[ID_Short].LongValue,
				ParamValues[ID_Signal].LongValue);
		}

		public string ColorParamsString()
		{
			// Holds the same three numbers as ParamsString, with ^1 before the long value, ^2
			// before the signal value and ^0 at the end.
			return string.Format("^1{0},{1},^2{2}^0",
			ParamValues[ID_Long].LongValue, ParamValues[ID_Short].LongValue,
			ParamValues[ID_Signal].LongValue);
		}
		#endregion
		protected override void SetValues()
		{
			longper = ParamValues[ID_Long].IntValue;
			shortper = ParamValues[ID_Short].IntValue;
			sigper = ParamValues[ID_Signal].IntValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;

			EmaMultSig = 2.0 / (sigper + 1.0);

			MainSeries = (FastLine)PassedSeries[0];
			SigSeries = (FastLine)PassedSeries[1];

			this.SetColorThicknessStyle(MainSeries, ID_ColorThickMain, ParamValues.OnChart == IndicatorShowType.OnMain);
			this.SetColorThicknessStyle(SigSeries, ID_ColorThickSig, ParamValues.OnChart == IndicatorShowType.OnMain);
			// With sigper 1 the multiplier is 1, so the signal equals TSI. Its pen gets alpha 0,
			// which makes that duplicate line invisible.
			if (sigper == 1)
			{
				SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
			}
		}

		#region State Initialisation & Save/Restore
		public override void ClearState()
		{
			ShortBuff = new FIFOQueue(shortper);
			SavedShortBuff = new FIFOQueue(shortper);
			AbsShortBuff = new FIFOQueue(shortper);
			SavedAbsShortBuff = new FIFOQueue(shortper);
			LongBuff = new FIFOQueue(longper);
			SavedLongBuff = new FIFOQueue(longper);
			AbsLongBuff = new FIFOQueue(longper);
			SavedAbsLongBuff = new FIFOQueue(longper);
			// prevprice is not reset here; the first bar of a full recalc sets it in
			// DoCalcAndPlaceValue.
			CurrentState.lastEMASig = 0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedShortBuff.CopyTo(ShortBuff);
			SavedAbsShortBuff.CopyTo(AbsShortBuff);
			SavedLongBuff.CopyTo(LongBuff);
			SavedAbsLongBuff.CopyTo(AbsLongBuff);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			ShortBuff.CopyTo(SavedShortBuff);
			AbsShortBuff.CopyTo(SavedAbsShortBuff);
			LongBuff.CopyTo(SavedLongBuff);
			AbsLongBuff.CopyTo(SavedAbsLongBuff);
		}
		#endregion
		public override int BarsNeededForAccurateValue()
		{
			// Takes the larger of the long and short periods, or the AdjustForEMA result for the
			// signal period if that is bigger.
			return Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue), Math.Max(ParamValues[ID_Long].IntValue, ParamValues[ID_Short].IntValue));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double temp = GetCandleValue(candle, basedOn);
			double TSI;
			// First bar of a full recalc: no change is known yet, so the buffers are left empty,
			// TSI becomes 0 and the signal is seeded from 0. prevprice is set on this bar, so
			// the next bar's change is measured from this bar's price.
			if (FullRecalc && ((Series)MainSeries).XValues.Count == 0)
			{
				CurrentState.lastEMASig = 0;
				CurrentState.prevprice = temp;
			}
			else
			{
				double change = temp - CurrentState.prevprice;
				double absChange = Math.Abs(change);
				CurrentState.prevprice = temp;
				// Two-stage smoothing: the raw change enters LongBuff, and LongBuff's weighted
				// average then enters ShortBuff, so ShortBuff averages values that were already
				// averaged. The absolute-change pair is built the same way and serves as the
				// scale.
				LongBuff.Add(change);
				ShortBuff.Add(LongBuff.WeightedAverage);
				AbsLongBuff.Add(absChange);
				AbsShortBuff.Add(AbsLongBuff.WeightedAverage);
			}
			// TSI is 0 before any change is buffered, and also when the smoothed absolute change
			// is 0, as on a run of unchanged prices. Otherwise, a smoothed change of 0.5 over a
			// smoothed absolute change of 2 gives 25.
			if (LongBuff.Count == 0 || AbsShortBuff.WeightedAverage == 0) TSI = 0;
			else
				TSI = 100.0 * ShortBuff.WeightedAverage / AbsShortBuff.WeightedAverage;
			// Example with sigper 3 (multiplier 0.5): a signal of 0 and TSI 40 give 20, then
			// another TSI of 40 gives 30.
			CurrentState.lastEMASig += EmaMultSig * (TSI - CurrentState.lastEMASig);
			SetLinePoint(MainSeries, xCoord, TSI);
			SetLinePoint(SigSeries, xCoord, CurrentState.lastEMASig);
		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			// The one-element array holds 0, so the only grid line is at zero, labelled with
			// format "0".
			double[] grid = new double[1];
			SpecialFormat = "0";

			return grid;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// BaseRecalculate will set up the context for us and step through all the candles.
			this.BaseRecalculate(candles, interval, series, FullRecalc);

			// Put in here any code that recalculates the indicator values to be displayed in the cursor text
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickMain;
			// The second cursor value is the last signal point, paired with the signal line's
			// colour parameter.
			ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorThickSig;
		}
	}
}
