/*
 * Plots a volume weighted moving average on the main chart. For each candle, DoCalcAndPlaceValue
 * pushes three values into queues built with the Period parameter: the price picked by basedOn,
 * the candle's volume, and their product. It then plots the product total divided by the volume
 * total. SetValues reads the parameters and must run before ClearState, which builds the live and
 * saved queues from period. SaveState and RestoreState copy queue contents between those two sets,
 * and Recalculate passes the candles to BaseRecalculate before copying the last plotted value into
 * the cursor text.
 */
#region Using directives
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using Newtonsoft.Json;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;

#endregion

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_VWMA : Indicator
	{
		#region Constants
		public const int ID_Period = 1;
		public const int ID_Shift = 2;
		public const int ID_BasedOn = 3;
		public const int ID_ColorThick = 100200;
		#endregion

		/// <summary>
		/// The Saved queues hold the snapshot taken by SaveState; the other three are the live
		/// queues that DoCalcAndPlaceValue feeds.
		/// </summary>
		private FIFOQueue SavedBuffer, SavedVBuffer, SavedVPBuffer;
		private FIFOQueue Buffer, VBuffer, VPBuffer;
		private FastLine theSeries;

		int period;
		double shift;
		/// <summary>
		/// Selector handed to GetCandleValue to choose which candle price is averaged.
		/// </summary>
		int basedOn;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader theHeader = new IndFileHeader();
				theHeader.ID = "VWMA";
				theHeader.Name = "VWMA";
				theHeader.ShortName = "VWMA";
				theHeader.CompiledType = typeof(Ind_VWMA);
				theHeader.Version = new System.Version(1, 0, 0, 0);
				theHeader.Description = "Volume Weighted Moving Average - VWMA weighs the price of each bar with the volume of that bar. In this way, bars with higher volume will have heavier weight in the computation of the average. An N-period VWMA first sums the product of the volume and the price for each of the last N bars. This product is then divided by the sum of the volumes to give the resulting average.";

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
		public Ind_VWMA()
		{
			IndParamCollection paramDefinitions = new IndParamCollection();

			// Period runs from 1 to 20000 with a default of 20. It sets the size of every queue in
			// ClearState and is the bar count returned by BarsNeededForAccurateValue.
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
					ParamsString(),CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("^1VWMA({0})",
					ParamsString());
			}
		}

		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			double localShift = ParamValues[ID_Shift].FloatValue;
			// With period 20 and shift 0 this gives "20", and shift 1.5 gives "20+1.5". A negative
			// shift such as -2 gets its sign from ToString, giving "20-2".
			if (localShift == 0.0) return string.Format("{0}", ParamValues[ID_Period].LongValue);
			else
				return string.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue,
				   (localShift > 0 ? "+" : ""), localShift.ToString("##0.###",culture));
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

		public override void ClearState()
		{
			// The queues are built from period as set by SetValues, so SetValues has to run first
			// for changed parameters to take effect here.
			Buffer = new FIFOQueue(period);
			VBuffer = new FIFOQueue(period);
			VPBuffer = new FIFOQueue(period);
			SavedBuffer = new FIFOQueue(period);
			SavedVBuffer = new FIFOQueue(period);
			SavedVPBuffer = new FIFOQueue(period);
		}

		protected override void RestoreState()
		{
			SavedBuffer.CopyTo(Buffer);
			SavedVBuffer.CopyTo(VBuffer);
			SavedVPBuffer.CopyTo(VPBuffer);
		}

		protected override void SaveState()
		{
			Buffer.CopyTo(SavedBuffer);
			VBuffer.CopyTo(SavedVBuffer);
			VPBuffer.CopyTo(SavedVPBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			return ParamValues[ID_Period].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double temp = GetCandleValue(candle, basedOn);
			Buffer.Add(temp);
			// Negative volume is clamped to 0 so it cannot shrink the volume total.
			double v = Math.Max(candle.Volume, 0);
			VBuffer.Add(v);
			VPBuffer.Add(v * temp);
			// Example: prices 10 and 12 with volumes 100 and 300 give (1000 + 3600) / 400 = 11.5.
			// When the buffered volume sums to 0, the plain price average is plotted instead,
			// which avoids dividing by zero. Either point is moved shift intervals along x.
			if (VBuffer.Sum == 0)
				SetLinePoint(theSeries, xCoord + shift * interval, Buffer.Average);
			else
				SetLinePoint(theSeries, xCoord + shift * interval, VPBuffer.Sum / VBuffer.Sum);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// BaseRecalculate will set up the context for us and step through all the candles.
			this.BaseRecalculate(candles, interval, series, FullRecalc);

			// Put in here any code that recalculates the indicator values to be displayed in the cursor text
			// We only have one value to display in this case
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThick;
		}
	}
}
