#region Using directives
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;

#endregion

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Elastic volume weighted moving average: each bar moves the average toward its price by the
	/// share its volume has in the volume of the last period candles, with an optional shift in
	/// bars along the x axis.
	/// </summary>
	[Serializable]
	public class Ind_EVWMA : Indicator
	{
		#region Constants
		public const int ID_Period = 1;
		public const int ID_Shift = 2;
		public const int ID_BasedOn = 3;
		public const int ID_ColorThick = 100200;
		#endregion

		/// <summary>
		/// prevValue is the average of the previous bar; HasValue is false until the first bar
		/// has seeded it.
		/// </summary>
		private struct State
		{
			public double prevValue;
			public bool HasValue;
		}

		private State SavedState, CurrentState;
		private FIFOQueue SavedVBuffer;
		private FIFOQueue VBuffer;
		private FastLine theSeries;

		int period;
		double shift;
		int basedOn;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader theHeader = new IndFileHeader();
				theHeader.ID = "EVWMA";
				theHeader.Name = "EVWMA";
				theHeader.ShortName = "EVWMA";
				theHeader.CompiledType = typeof(Ind_EVWMA);
				theHeader.Version = new System.Version(1, 0, 0, 0);
				theHeader.Description = "Elastic Volume Weighted Moving Average - EVWMA treats the volume of the last N bars as the number of shares outstanding. Each bar replaces its own volume's share of the previous average with its price: EVWMA = ((VolSum - Volume) * previous EVWMA + Volume * Price) / VolSum, where VolSum is the sum of the volumes of the last N bars.";

				theHeader.ValueNames = new List<string>() { "Line" };
				return theHeader;
			}
		}


		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

		#region Constructor
		public Ind_EVWMA()
		{
			IndParamCollection paramDefinitions = new IndParamCollection();

			paramDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
			paramDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1));
			paramDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			paramDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

			this.ParamDefinitions = paramDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[] { 0 };
			ColorForValueToShow = new int[] { 0 };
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
				return string.Format("^1EVWMA({0})",
					ParamsString());
			}
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			double localShift = ParamValues[ID_Shift].FloatValue;
			if (localShift == 0.0) return string.Format("{0}", ParamValues[ID_Period].LongValue);
			else
				return string.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue,
				   (localShift > 0 ? "+" : ""), localShift.ToString("##0.###", culture));
		}

		#endregion

		protected override void SetValues()
		{
			period = ParamValues[ID_Period].IntValue;
			shift = ParamValues[ID_Shift].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			theSeries = (FastLine)PassedSeries[0];

			this.SetColorThicknessStyle(theSeries, ID_ColorThick, false);
		}

		/// <summary>
		/// The volume queues are sized to period, so VolSum is the volume of at most period bars.
		/// </summary>
		public override void ClearState()
		{
			VBuffer = new FIFOQueue(period);
			SavedVBuffer = new FIFOQueue(period);
			CurrentState.prevValue = 0;
			CurrentState.HasValue = false;
		}

		protected override void RestoreState()
		{
			SavedVBuffer.CopyTo(VBuffer);
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			VBuffer.CopyTo(SavedVBuffer);
			SavedState = CurrentState;
		}

		public override int BarsNeededForAccurateValue()
		{
			return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double price = GetCandleValue(candle, basedOn);
			// Negative volume is counted as zero so it can never lower the sum of volumes.
			double v = Math.Max(candle.Volume, 0);
			VBuffer.Add(v);
			double volSum = VBuffer.Sum;
			// The first bar seeds the average with its price. A window with no volume at all
			// keeps the previous average, as no shares changed hands.
			if (!CurrentState.HasValue)
			{
				CurrentState.prevValue = price;
				CurrentState.HasValue = true;
			}
			else if (volSum > 0)
			{
				// Example: VolSum 400, volume 100, previous 11, price 13 gives
				// (300 * 11 + 100 * 13) / 400 = 11.5.
				CurrentState.prevValue = ((volSum - v) * CurrentState.prevValue + v * price) / volSum;
			}
			SetLinePoint(theSeries, xCoord + shift * interval, CurrentState.prevValue);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// BaseRecalculate will set up the context for us and step through all the candles.
			this.BaseRecalculate(candles, interval, series, FullRecalc);

			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThick;
		}
	}
}
