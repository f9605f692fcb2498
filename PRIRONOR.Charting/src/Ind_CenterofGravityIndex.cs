/*
 * Computes a center-of-gravity oscillator of closing prices and draws it as two band series plus
 * an EMA signal line. Each close enters a period-long buffer, and once the buffer is full its COG
 * figure is rescaled into a range around zero. Before then, the value stays 0. SetValues stores
 * the period and the EMA weight and binds the three passed series. ClearState sizes the buffers
 * from that period, and SaveState and RestoreState snapshot the buffer and the running EMA
 * together so a recalculation can resume.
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
	public class Ind_CenterofGravityIndex : Indicator
	{

		public const int ID_Period = 1;
		public const int ID_Signal = 2;
		public const int ID_ColorThickMain = 100200; // color main
		public const int ID_ColorThickSignal = 100201; // color signal
		public const int ID_ColorPositive = 100202; // color +
		public const int ID_ColorNegative = 100203; // color -

		struct State
		{
			/// <summary>
			/// Running EMA of the oscillator, seeded from the first value of a full recalculation.
			/// </summary>
			public double prevEMA;
		}

		State SavedState;
		State CurrentState;

		Steema.TeeChart.Styles.HighLow Upper;
		Steema.TeeChart.Styles.HighLow Lower;

		Steema.TeeChart.Styles.FastLine Signal;

		FIFOQueue Buffer;
		FIFOQueue SavedBuffer;

		int period;
		/// <summary>
		/// The signal length is held as a float because its parameter is a float spin; fMult is the
		/// EMA weight derived from it.
		/// </summary>
		double signal, fMult;


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get { 
			IndFileHeader fh = new IndFileHeader();
			fh.ID = "CoGI";
			fh.Name = "Center of Gravity Index";
			fh.ShortName = "CoGI";
			fh.CompiledType = typeof(Ind_CenterofGravityIndex);
			fh.Version = new Version(1, 0, 0, 0);
			fh.Description = @"Center of Gravity Index - created by John F. Ehlers";
			fh.MoreInfoURL = @"http://www.fxtimes.com/glossary/Center of Gravity-index/";
			fh.ValueNames = new List<string>() { "Line", "Signal" }; //ivNames
			fh.ValueSeries = new List<int>() { 0, 2 }; // ivSeries
				return fh;
			}
		}


		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		public Ind_CenterofGravityIndex()
		{
			IndParamCollection pd = new IndParamCollection();

			pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
			pd.Add(IndParamDef.NewFloatSpinParam(ID_Signal, "Signal", 1, 5000, 9, 1, "12345678"));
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
			return string.Format("{1}({0})", ColorParamsString(), CurrentIndFileHeaderREF.ShortName);
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			return string.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
		}


		public string ColorParamsString(CultureInfo culture = null)
		{
			return string.Format("^1{0},^2{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
		}
		protected override void SetValues()
		{
			period = ParamValues[ID_Period].IntValue;
			signal = ParamValues[ID_Signal].FloatValue;
			// Example: a signal of 9 gives 2/10 = 0.2.
			fMult = 2d / (signal + 1d);

			Upper = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
			Lower = (Steema.TeeChart.Styles.HighLow)PassedSeries[1];
			Signal = (Steema.TeeChart.Styles.FastLine)PassedSeries[2];


			bool Upd = (ParamValues.OnChart == IndicatorShowType.OnMain);
			SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, Upd);
			SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, Upd);
			SetColorThicknessStyle(Signal, ID_ColorThickSignal, false);

		}


		public override void ClearState()
		{
			// prevEMA is not reset here; DoCalcAndPlaceValue reseeds it when a full recalculation
			// starts on an empty signal series.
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
			// The float signal length is rounded to an integer before the EMA warm-up adjustment.
			return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(Convert.ToInt32(ParamValues[ID_Signal].FloatValue)));
		}


		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle,
			double interval,
			bool onCandle, bool FullRecalc)
		{
			Buffer.Add(candle.Close);
			// Example with period 20: a COG of 10.5 gives 100·(2·(1−0.5)−1) = 0, and a COG of 5.25
			// gives 100·(2·0.75−1) = 50.
			double Value = (!Buffer.Full) ? 0.0 : 100.0 * (2.0 * (1 - Buffer.COG / (period + 1)) - 1);

			// The first point of a full recalculation seeds the EMA with the raw value; later
			// points take one EMA step.
			if (FullRecalc && (Signal.XValues.Count == 0))
				CurrentState.prevEMA = Value;
			else
				CurrentState.prevEMA = CurrentState.prevEMA + fMult * (Value - CurrentState.prevEMA);


			SetBandPoint(Upper, xCoord, Value, 0); // lower=0, it will hide the fill of this band
			// Both bands are drawn from the value to zero, so the positive and negative fills meet
			// at the zero line.
			SetBandPoint(Lower, xCoord, Value, 0);

			SetLinePoint(Signal, xCoord, CurrentState.prevEMA);

		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			SpecialFormat = "0";
			// A new double array of length one holds 0, giving a single grid line at zero.
			return new double[1];
		}


		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// Publishes the last oscillator value (the upper band's high) and the last signal
			// value, with their color IDs.
			ValueToShow[0] = (Upper.Count > 0) ? (Upper.HighValues[Upper.Count - 1]) : (0.0);
			ColorForValueToShow[0] = ID_ColorThickMain;
			ValueToShow[1] = (Signal.Count > 0) ? (Signal.YValues[Signal.Count - 1]) : (0.0);
			ColorForValueToShow[1] = ID_ColorThickSignal;
		}
	}
}
