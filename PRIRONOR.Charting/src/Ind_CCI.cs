/*
 * Computes a Commodity Channel Index for each candle and draws it as two band series (a positive
 * and a negative fill) plus an EMA signal line. The chosen price of each candle enters a rolling
 * buffer of the last period values. The distance of that price from the buffer average, divided by
 * 0.015 times the buffer's mean deviation, is the plotted value. SetValues reads the parameters
 * and binds the three passed series, and ClearState then sizes both buffers from the period
 * SetValues stored, so SetValues must run first. SaveState and RestoreState copy the EMA and the
 * buffer so a later pass can resume from the saved point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

using PRIRONOR.Shared;

using TChLineStyleSeries = Steema.TeeChart.Styles.FastLine;
using TChArea = Steema.TeeChart.Styles.Area;
using TChBar = Steema.TeeChart.Styles.Bar;
using TChBandLine = Steema.TeeChart.Styles.BaseLine;


namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_CCI : Indicator
	{

		public const int ID_Period = 1;
		public const int ID_BasedOn = 2;
		public const int ID_ShowSignal = 3;
		public const int ID_Signal = 4;
		public const int ID_Levels = 5;
		/// <summary>
		/// The color IDs are also stored in ColorForValueToShow by Recalculate, so each displayed
		/// value is paired with its line color.
		/// </summary>
		public const int ID_ColorThickMain = 100200; // color main
		public const int ID_ColorThickSignal = 100201; // color signal
		public const int ID_ColorPositive = 100202; // color +
		public const int ID_ColorNegative = 100203; // color -

		/// <summary>
		/// A struct, so the assignments in SaveState and RestoreState copy the running EMA by
		/// value.
		/// </summary>
		struct State
		{
			public double lastEMA;
		}

		/// <summary>
		/// Snapshot of Buffer, filled by SaveState and copied back by RestoreState.
		/// </summary>
		FIFOQueue SavedBuffer;
		FIFOQueue Buffer;

		int period;
		int basedOn;

		State SavedState;
		State CurrentState;

		Steema.TeeChart.Styles.HighLow Upper;
		Steema.TeeChart.Styles.HighLow Lower;

		Steema.TeeChart.Styles.FastLine Signal;

		/// <summary>
		/// Set from the Weak/Strong option in SetValues; the pair ±1000 stands for the "None"
		/// choice and switches off level bands and grid lines.
		/// </summary>
		double HighLevel, LowLevel;


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get { 
			IndFileHeader fh = new IndFileHeader();
			fh.ID = "CCI";
			fh.Name = "CCI";
			fh.ShortName = "CCI";
			fh.CompiledType = typeof(Ind_CCI);
			fh.Version = new Version(1, 0, 0, 1);
			fh.Description = @"Commodity Channel Index - a cyclical oscillator developed by Donald Lambert in 1980.";
			fh.MoreInfoURL = @"http://en.wikipedia.org/wiki/Commodity_channel_index";
			fh.ValueNames = new List<string>() { "Line", "Signal" }; //ivNames
			// Positions in SeriesTypeList: the line value is read from series 0 (upper band) and
			// the signal from series 2, while series 1 is skipped.
			fh.ValueSeries = new List<int>() { 0, 2 }; // ivSeries
				return fh;
			}
		}


		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		double EmaMult = 0;
		bool ShowSignal = true;


		public Ind_CCI()
		{
			IndParamCollection pd = new IndParamCollection();

			pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
			pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 6, StandardBasedOnItems));
			pd.Add(IndParamDef.NewCheckBoxParam(ID_ShowSignal, "Show Signal"));
			pd.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 6, 1, "12345678"));
			// Item numbers are indexes into the two level arrays in SetValues, so both arrays must
			// keep the same order as this list.
			IndComboItem[] levs = new IndComboItem[]
			{
				new IndComboItem(0,"None"),
				new IndComboItem(1,"0"),
				new IndComboItem(2,"-60/60"),
				new IndComboItem(3,"-70/70"),
				new IndComboItem(4,"-80/80"),
				new IndComboItem(5,"-90/90"),
				new IndComboItem(6,"-100/100"),
				new IndComboItem(7,"-110/110"),
				new IndComboItem(8,"-120/120"),
				new IndComboItem(9,"-130/130"),
				new IndComboItem(10,"-140/140"),
				new IndComboItem(11,"-200/200")
			};

			pd.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Weak/Strong", 6, levs, false));

			pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid));
			pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid));
			pd.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true));
			pd.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true));
			ParamDefinitions = pd;


			// Series order must match the casts in SetValues: 0 and 1 are the bands, 2 is the
			// signal line.
			SeriesTypeList.Add(IndSeriesTypes.Band);
			SeriesTypeList.Add(IndSeriesTypes.Band); // lower third
			SeriesTypeList.Add(IndSeriesTypes.Line);

			HighlightFlag_DetectBand = true;

			//no need to trace series 1
			SeriesNotToTrace = new List<int>();
			SeriesNotToTrace.Add(1);

			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];
		}


		public override string LongNameWithParams
		{
			get { 
			return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get {
				// With the signal off, only the period is shown; otherwise ColorParamsString
				// supplies both the period and the signal length.
				if (ParamValues[ID_ShowSignal].IntValue == 0)
				{
					return string.Format("^1CCI({0})", ParamsString());
				}
				else
				{
					return string.Format("CCI({0})", ColorParamsString());
				}
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			if (ParamValues[ID_ShowSignal].IntValue == 0)
			{
				return string.Format("{0}", ParamValues[ID_Period].IntValue);
			}
			else
			{
				return string.Format("{0},{1}", ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue);
			}
		}

		public string ColorParamsString(CultureInfo culture = null)
		{
			return string.Format("^1{0},^2{1}^0", ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue);
		}
		protected override void SetValues()
		{
			// Example: option 6 gives HighLevel 100 and LowLevel -100; option 1 gives 0 for both;
			// option 0 gives ±1000, the "None" marker.
			int[] levels = new int[] { 1000, 0, 60, 70, 80, 90, 100, 110, 120, 130, 140, 200 };
			HighLevel = levels[ParamValues[ID_Levels].IntValue];
			int[] lowLevels = new int[] { -1000, 0, -60, -70, -80, -90, -100, -110, -120, -130, -140, -200 };
			LowLevel = lowLevels[ParamValues[ID_Levels].IntValue];

			Upper = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
			Lower = (Steema.TeeChart.Styles.HighLow)PassedSeries[1];
			Signal = (Steema.TeeChart.Styles.FastLine)PassedSeries[2];

			period = ParamValues[ID_Period].IntValue;
			// EMA weight 2/(N+1); a signal length of 6 gives 2/7, about 0.286.
			EmaMult = 2.0 / (ParamValues[ID_Signal].IntValue + 1.0);
			basedOn = ParamValues[ID_BasedOn].IntValue;

			ShowSignal = ParamValues[ID_ShowSignal].IntValue != 0;

			// Passed to the color setters; it is true only when the indicator is shown on the main
			// chart.
			bool Upd = (ParamValues.OnChart == IndicatorShowType.OnMain);
			SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, Upd);
			SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, Upd);
			SetColorThicknessStyle(Signal, ID_ColorThickSignal, Upd);
			Signal.HiddenByIndividualIndicator = !ShowSignal;
		}


		public override void ClearState()
		{
			CurrentState.lastEMA = 0.0;
			// Buffers are built anew rather than emptied so they take the period that SetValues
			// has just read.
			Buffer = new FIFOQueue(period);
			SavedBuffer = new FIFOQueue(period);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedBuffer.CopyTo(Buffer);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			Buffer.CopyTo(SavedBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			// Warm-up is the longer of the CCI window and the adjusted length the signal EMA
			// needs.
			return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_Signal].IntValue));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle,
			double interval,
			bool onCandle, bool FullRecalc)
		{
			double value = GetCandleValue(candle, basedOn);
			Buffer.Add(value);
			// Example: a mean deviation of 2 gives dev 0.03, so a price 1.5 above the average
			// yields 50. A zero deviation, as with equal prices, leaves the value at 0 rather than
			// dividing by zero.
			double dev = 0.015 * Buffer.MeanDev;  // MAGIC
			double signalValue = 0.0;
			if (dev != 0.0)
				signalValue = (value - Buffer.Average) / dev;

			// The first point of a full recalculation on an empty signal series seeds the EMA with
			// the raw value; every later point takes one EMA step toward it.
			if (FullRecalc && (Signal.XValues.Count == 0))
				CurrentState.lastEMA = signalValue;
			else
				CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (signalValue - CurrentState.lastEMA);

			// With no levels, both bands collapse onto the value so nothing is filled; otherwise
			// each band spans from the value to its level.
			if (LowLevel == -1000d)
			{
				SetBandPoint(Upper, xCoord, signalValue, signalValue);
				SetBandPoint(Lower, xCoord, signalValue, signalValue);

			}
			else
			{
				SetBandPoint(Upper, xCoord, signalValue, HighLevel);
				SetBandPoint(Lower, xCoord, signalValue, LowLevel);

			}

			SetLinePoint(Signal, xCoord, CurrentState.lastEMA);


		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			// Grid lines at the low level, zero and the high level; null leaves the axis without
			// them when "None" is chosen.
			double[] ygrid = new double[] { LowLevel, 0, HighLevel };
			SpecialFormat = "0";

			if (LowLevel == -1000)
				return null;
			else
				return ygrid;
		}


		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// Upper is only bound in SetValues; while it is null, no values are published.
			if (Upper == null)
				return;
			// The high value of the last upper band point is the CCI value itself.
			ValueToShow[0] = (Upper.Count > 0) ? (Upper.HighValues[Upper.Count - 1]) : (0.0);
			ColorForValueToShow[0] = ID_ColorThickMain;
			// With the signal hidden, ValueToShow[1] is not updated and keeps whatever it held
			// before.
			if (ShowSignal && (Signal != null))
			{
				ValueToShow[1] = (Signal.Count > 0) ? (Signal.YValues[Signal.Count - 1]) : (0.0);
				ColorForValueToShow[1] = ID_ColorThickSignal;
			}
		}
	}
}
