/*
 * Builds an on/off wave from an adaptive moving average and draws it as colored bars in a lower
 * pane. Each candle's value updates an efficiency ratio, computed as net move over the window
 * divided by the sum of absolute candle-to-candle changes. That ratio sets a squared smoothing
 * constant between the fast and slow rates, which moves the AMA. The AMA's step is compared with a
 * percentage of the standard deviation of recent steps to plot +1, -1 or a near-zero neutral bar.
 * Three buffers plus the State struct form the running state, and SaveState and RestoreState copy
 * all of them to and from snapshot fields.
 */
using PRIRONOR.Shared;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
	#region INDICATOR HEADER
	[Serializable]
	public class Ind_AMABinaryWave : Indicator
	{
		public const int ID_Period = 1;
		public const int ID_BasedOn = 2;
		public const int ID_Fast = 3;
		public const int ID_Slow = 4;
		public const int ID_Percent = 5;
		public const int ID_ColorUp = 100200;
		public const int ID_ColorDown = 100201;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeader = new IndFileHeader();

				IndFileHeader.ID = "AMABinaryWave";
				IndFileHeader.Name = "AMA Binary Wave";
				IndFileHeader.ShortName = "AMABW";
				IndFileHeader.CompiledType = typeof(Ind_AMABinaryWave);
				IndFileHeader.Version = new System.Version(1, 0, 0, 0);
				IndFileHeader.Description = "Adaptive Moving Average Binary Wave - created by Perry Kaufman in 1998. Uses AMA to create a simple On/Off switch.";
				IndFileHeader.MoreInfoURL = null;
				IndFileHeader.ValueNames = new List<string>() { "Main" };

				return IndFileHeader;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMainLowerThird;
			}
		}
		#endregion

		#region CONSTRUCTOR
		public Ind_AMABinaryWave()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AMABinaryWave.ID_Period, "Period", 1, 20000, 20, 1));
			pc.Add(IndParamDef.NewComboBoxParam(Ind_AMABinaryWave.ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AMABinaryWave.ID_Fast, "Fast", 1, 5000, 2, 1));
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AMABinaryWave.ID_Slow, "Slow", 1, 5000, 30, 1));
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AMABinaryWave.ID_Percent, "Filter %", 1, 100, 15, 1));
			pc.Add(IndParamDef.NewColorParam(Ind_AMABinaryWave.ID_ColorUp, "Positive", new MTColor(3)));
			pc.Add(IndParamDef.NewColorParam(Ind_AMABinaryWave.ID_ColorDown, "Negative", new MTColor(4)));
			this.ParamDefinitions = pc;

			this.SeriesTypeList.Add(IndSeriesTypes.Bar);

			this.SeriesNotToTrace = new List<int>();
			// Series 0 is excluded from tracing, and ValueToShow stays null, so no legend value is
			// offered.
			this.SeriesNotToTrace.Add(0); //not to trace on chart for this series
			this.ValueToShow = null;
			this.ColorForValueToShow = null;
		}
		#endregion

		#region PROPERTIES
		public override string LongNameWithParams
		{
			get
			{
				return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.ShortName);
			}
		}
		#endregion

		#region PUBLICS
		public override string ParamsString(CultureInfo culture = null)
		{
			string sRet = string.Format("{0},{1},{2},{3}",
				this.ParamValues[Ind_AMABinaryWave.ID_Period].LongValue.ToString(),
				this.ParamValues[Ind_AMABinaryWave.ID_Fast].LongValue.ToString(),
				this.ParamValues[Ind_AMABinaryWave.ID_Slow].LongValue.ToString(),
				this.ParamValues[Ind_AMABinaryWave.ID_Percent].LongValue.ToString());

			return sRet;
		}
		#endregion

		#region PRIVATES
		/// <summary>
		/// Kept as a struct so that assigning CurrentState to SavedState, or back, copies its
		/// fields rather than sharing them.
		/// </summary>
		struct State
		{
			public double lastAMA;
			public ChartCandle prevCandle;
			public double prevAMA;
		}

		FIFOQueue ValueBuffer;
		FIFOQueue DiffBuffer;
		FIFOQueue DevBuffer;
		FIFOQueue SavedValueBuffer;
		FIFOQueue SavedDiffBuffer;
		FIFOQueue SavedDevBuffer;
		State SavedState;
		State CurrentState;
		Bar BarSeries = null;
		int period;
		int percent;
		int basedOn;
		int fast;
		int slow;

		Color ColorUp, ColorDown, ColorNeutral;
		#endregion

		#region CORE
		protected override void SetValues()
		{
			period = this.ParamValues[Ind_AMABinaryWave.ID_Period].IntValue;
			basedOn = this.ParamValues[Ind_AMABinaryWave.ID_BasedOn].IntValue;
			fast = this.ParamValues[Ind_AMABinaryWave.ID_Fast].IntValue;
			slow = this.ParamValues[Ind_AMABinaryWave.ID_Slow].IntValue;
			percent = this.ParamValues[Ind_AMABinaryWave.ID_Percent].IntValue;

			this.BarSeries = (Bar)this.PassedSeries[0];
			this.Highlight(ref BarSeries);

			// Without a Parent, colors resolve against the "DEFAULT" color set.
			string csid = "DEFAULT";
			if (this.Parent != null)
			{
				csid = this.Parent.ColorSetID;
			}

			ColorUp = this.ParamValues[Ind_AMABinaryWave.ID_ColorUp].ColorValue.GetColor(csid);
			ColorDown = this.ParamValues[Ind_AMABinaryWave.ID_ColorDown].ColorValue.GetColor(csid);
			ColorNeutral = new MTColor(7).GetColor(csid);

			// On the main chart, the up and down colors are blended halfway toward the background;
			// the neutral color is left as is.
			if (this.ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				ColorUp = ColorUp.Fade(this.ChartColors.Back1, 0.5);
				ColorDown = ColorDown.Fade(this.ChartColors.Back1, 0.5);
			}
		}

		public override void ClearState()
		{
			// ValueBuffer holds one more value than DiffBuffer, which matches period differences
			// needing period+1 values.
			ValueBuffer = new FIFOQueue(period + 1);
			DiffBuffer = new FIFOQueue(period);
			DevBuffer = new FIFOQueue(period);
			SavedValueBuffer = new FIFOQueue(period + 1);
			SavedDiffBuffer = new FIFOQueue(period);
			SavedDevBuffer = new FIFOQueue(period);

			// A fresh candle makes the next DoCalcAndPlaceValue treat the previous value as
			// missing, and lastAMA 0 makes the next AMA start from that candle's value.
			CurrentState.prevCandle = new ChartCandle();
			CurrentState.lastAMA = 0;
		}

		protected override void RestoreState()
		{
			SavedValueBuffer.CopyTo(ValueBuffer);
			SavedDiffBuffer.CopyTo(DiffBuffer);
			SavedDevBuffer.CopyTo(DevBuffer);
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			ValueBuffer.CopyTo(SavedValueBuffer);
			DiffBuffer.CopyTo(SavedDiffBuffer);
			DevBuffer.CopyTo(SavedDevBuffer);

			SavedState = CurrentState;
		}

		public override int BarsNeededForAccurateValue()
		{
			return Math.Max(
				this.ParamValues[Ind_AMABinaryWave.ID_Period].IntValue,
				AdjustForEMA(Math.Max(ParamValues[Ind_AMABinaryWave.ID_Fast].IntValue, ParamValues[Ind_AMABinaryWave.ID_Slow].IntValue)));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double v = GetCandleValue(candle, basedOn);

			double prevv = GetCandleValue(CurrentState.prevCandle, basedOn);
			// A previous value of 0, as from the fresh candle after ClearState, is treated as no
			// change, so the first DiffBuffer entry is 0.
			if (prevv == 0)
				prevv = 0; //for the first candle we want no change
			else
				prevv = Math.Abs(v - prevv);
			CurrentState.prevCandle = candle;

			ValueBuffer.Add(v);
			DiffBuffer.Add(prevv);

			double direction = Math.Abs(v - ValueBuffer.First);
			double volatility = DiffBuffer.Sum;
			// With no movement in the window the ratio is 0, which selects the slow rate rather
			// than dividing by zero.
			double ER = volatility == 0 ? 0 : direction / volatility;

			double fastest = 2.0 / (fast + 1.0);
			double slowest = 2.0 / (slow + 1.0);
			// With fast 2 and slow 30 the rates are 0.667 and 0.0645; ER 1 gives SC1 = 0.667² ≈
			// 0.444 and ER 0 gives 0.0645² ≈ 0.0042, so squaring slows the AMA sharply in choppy
			// data.
			double SC1 = ER * (fastest - slowest) + slowest;
			SC1 *= SC1;

			// A lastAMA of exactly 0 is taken as unset, so the AMA is seeded with the current
			// value instead of smoothing from zero.
			CurrentState.lastAMA = CurrentState.lastAMA == 0 ? v : CurrentState.lastAMA + (SC1 * (v - CurrentState.lastAMA));

			// The first entry is 0 because there is no earlier AMA to difference against; later
			// entries are the AMA's step per candle.
			DevBuffer.Add(DevBuffer.Count == 0 ? 0 : (CurrentState.lastAMA - CurrentState.prevAMA));
			// With the default 15, a step must exceed 15% of the standard deviation of recent
			// steps; if that deviation is 0, any nonzero step passes.
			double up_limit = (percent * DevBuffer.GetStDev(true) / 100.0);
			// 0.01 marks the neutral state: it is small enough to read as neutral below but still
			// draws a visible stub of a bar.
			double bw = 0.01;
			if (CurrentState.lastAMA - CurrentState.prevAMA > up_limit)
				bw = 1;
			if (CurrentState.prevAMA - CurrentState.lastAMA > up_limit)
				bw = -1;

			// prevAMA is updated only after both comparisons, so each comparison uses the step
			// from the previous candle.
			CurrentState.prevAMA = CurrentState.lastAMA;

			// |bw| below 0.5 is only possible for the 0.01 neutral value; otherwise the sign picks
			// down or up.
			Color c = Math.Abs(bw) < 0.5 ? this.ColorNeutral : bw < 0 ? this.ColorDown : this.ColorUp;
			SetBarPoint(BarSeries, xCoord, bw, c);
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			//for actual binary wave just set the range to see the extremes
			min = -1.0;
			max = 1.0;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			//no values to show
		}
		#endregion
	}
}
