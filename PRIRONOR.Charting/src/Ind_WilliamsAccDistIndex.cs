/*
 * Plots the Williams accumulation/distribution line and an exponential signal line in the lower
 * third of the main chart. Each candle adds to a running total the distance from its close to a
 * true low or true high, built from the previous close, so the main line is a cumulative sum. The
 * signal is an exponential average of that total, seeded with the total itself on the first bar of
 * a full recalc. All running values live in a State struct that SaveState copies and RestoreState
 * restores.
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
	public class Ind_WilliamsAccDistIndex : Indicator
	{
		#region Constants
		public const int ID_EMA = 1;
		public const int ID_ColorThick = 100200;
		public const int ID_ColorThickSignal = 100201;
		#endregion

		struct State
		{
			/// <summary>
			/// TotADL is the running accumulation total, prevClose is the previous candle's close
			/// (0 after ClearState), and lastEMA is the signal value.
			/// </summary>
			public double lastEMA, prevClose, TotADL;
		}

		private State SavedState;
		private State CurrentState;

		#region Coding globals
		private FastLine theSeries;
		private FastLine sigSeries;

		double fEMA = 0;
		#endregion

		#region Framework etc
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader theHeader = new IndFileHeader();
				theHeader.ID = "WADInd";
				theHeader.Name = "Williams Acc/Dist Index";
				theHeader.ShortName = "WADInd";
				theHeader.CompiledType = typeof(Ind_WilliamsAccDistIndex);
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

		// Constructor
		public Ind_WilliamsAccDistIndex()
		{
			IndParamCollection paramDefinitions = new IndParamCollection();

			paramDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "Signal", 1, 5000, 3, 1));

			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Main", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

			this.ParamDefinitions = paramDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = null;
			ColorForValueToShow = null;
			// Cursor values stay null and both series are listed as not to trace, so Recalculate
			// fills in no cursor values.
			SeriesNotToTrace = new List<int>() { 0, 1 };
		}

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
				return string.Format("^1{1}(^2{0}^1)",
					ParamsString(), CurrentIndFileHeaderREF.ShortName);
			}
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return string.Format("{0}",
				ParamValues[ID_EMA].LongValue);
		}


		#endregion
		#endregion

		protected override void SetValues()
		{
			int thePeriod = ParamValues[ID_EMA].IntValue;

			// Signal multiplier 2/(n+1): n = 3 gives 0.5. n = 1 gives 1, which makes the signal
			// equal the main line, so that line's pen is made transparent.
			fEMA = 2.0 / (thePeriod + 1.0);
			theSeries = (FastLine)PassedSeries[0];
			sigSeries = (FastLine)PassedSeries[1];

			this.SetColorThicknessStyle(theSeries, ID_ColorThick, false);
			this.SetColorThicknessStyle(sigSeries, ID_ColorThickSignal, false);
			if (thePeriod == 1)
			{
				sigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
			}
		}

		#region State Initialisation & Save/Restore
		public override void ClearState()
		{
			CurrentState.lastEMA = 0;
			CurrentState.TotADL = 0;
			CurrentState.prevClose = 0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}
		#endregion

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			double[] grid = new double[1];
			SpecialFormat = "0";
			// The single grid line sits at zero.
			return grid;
		}

		public override int BarsNeededForAccurateValue()
		{
			return AdjustForEMA(ParamValues[ID_EMA].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double adddelta = 0;

			// A previous close of 0, as after ClearState, makes the bar add Close - Low. Otherwise
			// an up close adds Close minus the lower of Low and the previous close, a down close
			// adds Close minus the higher of High and the previous close, and an unchanged close
			// adds 0. Example: previous close 50, close 52 and low 49 add 3; with a low of 51 it
			// adds 2.
			if (CurrentState.prevClose == 0) adddelta = candle.Close - candle.Low;
			else
				if (candle.Close > CurrentState.prevClose)
			{
				if (candle.Low < CurrentState.prevClose) adddelta = candle.Close - candle.Low;
				else adddelta = candle.Close - CurrentState.prevClose;
			}
			else
			if (candle.Close < CurrentState.prevClose)
			{
				if (candle.High > CurrentState.prevClose) adddelta = candle.Close - candle.High;
				else adddelta = candle.Close - CurrentState.prevClose;
			}
			CurrentState.TotADL = CurrentState.TotADL + adddelta;
			CurrentState.prevClose = candle.Close;

			// force EMA to ADL if we're starting new
			if (FullRecalc && ((Series)theSeries).XValues.Count == 0)
			{
				// Starting the signal at the first total avoids an average that would otherwise
				// climb from 0 over the early bars.
				CurrentState.lastEMA = CurrentState.TotADL;
			}
			else
			{
				CurrentState.lastEMA += fEMA * (CurrentState.TotADL - CurrentState.lastEMA);
			}
			SetLinePoint(theSeries, xCoord, CurrentState.TotADL);
			SetLinePoint(sigSeries, xCoord, CurrentState.lastEMA);

		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// BaseRecalculate will set up the context for us and step through all the candles.
			this.BaseRecalculate(candles, interval, series, FullRecalc);
		}
	}
}
