/*
 * Computes a Chaikin-style oscillator from each candle's position of close within its range,
 * weighted by volume. That amount is added to a running accumulation total. A short and a long EMA
 * of the total are updated, and their difference is plotted as a single line. All running values
 * live in one State struct, so SaveState and RestoreState only need to copy that struct.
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
	public class Ind_ChaikinOscillator : Indicator
	{

		public const int ID_ShortEMA = 1;
		public const int ID_LongEMA = 2;

		public const int ID_ColorThick = 100200;

		struct State
		{
			/// <summary>
			/// TotADL accumulates from the last ClearState; the two EMAs track that total rather
			/// than the per-candle amount.
			/// </summary>
			public double lastEMAShort, lastEMALong, TotADL;
		}

		State SavedState;
		State CurrentState;

		Steema.TeeChart.Styles.FastLine theSeries;


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get { 
			IndFileHeader fh = new IndFileHeader();
			fh.ID = "ChOsc";
			fh.Name = "Chaikin Oscillator";
			fh.ShortName = "ChOsc";
			fh.CompiledType = typeof(Ind_ChaikinOscillator);
			fh.Version = new Version(1, 0, 0, 0);
			fh.Description = @"Chaikin Oscillator - developed by Mark Chaikin. ";
			fh.MoreInfoURL = @"http://www.investopedia.com/terms/c/chaikinoscillator.asp";
			fh.ValueNames = new List<string>() { "Line" }; //ivNames
				return fh;
			}
		}


		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		double fShortEMA = 0, fLongEMA = 0;


		public Ind_ChaikinOscillator()
		{
			IndParamCollection pd = new IndParamCollection();

			pd.Add(IndParamDef.NewIntegerSpinParam(ID_ShortEMA, "Short EMA", 1, 5000, 3, 1, "12345678"));
			pd.Add(IndParamDef.NewIntegerSpinParam(ID_LongEMA, "Long EMA", 1, 5000, 10, 1, "12345678"));
			pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid));
			ParamDefinitions = pd;

			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[1];
			ColorForValueToShow = new int[1];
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
			return string.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			return string.Format("{0},{1}", ParamValues[ID_ShortEMA].LongValue.ToString(), ParamValues[ID_LongEMA].LongValue.ToString());
		}



		protected override void SetValues()
		{
			// Example: a short length of 3 gives 0.5 and a long length of 10 gives 2/11, about
			// 0.182.
			fShortEMA = 2.0 / (ParamValues[ID_ShortEMA].IntValue + 1);
			fLongEMA = 2.0 / (ParamValues[ID_LongEMA].IntValue + 1);
			theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			SetColorThicknessStyle(theSeries, ID_ColorThick, false);
		}


		public override void ClearState()
		{
			CurrentState.lastEMAShort = 0.0;
			CurrentState.lastEMALong = 0.0;
			CurrentState.TotADL = 0.0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}


		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			// A new array of length one holds 0, giving a single grid line at zero.
			double[] ygrid = new double[1];
			SpecialFormat = "0";
			return ygrid;
		}

		public override int BarsNeededForAccurateValue()
		{
			// Warm-up is the longer of the two adjusted EMA lengths.
			return Math.Max(AdjustForEMA(ParamValues[ID_ShortEMA].IntValue), AdjustForEMA(ParamValues[ID_LongEMA].IntValue));
		}


		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle,
			double interval,
			bool onCandle, bool FullRecalc)
		{
			// The ratio runs from −1 (close at the low) to +1 (close at the high), and a zero
			// range gives 0. Example: high 10, low 8, close 9.5 gives (1.5−0.5)/2 = 0.5, and a
			// volume of 1000 turns that into 500.
			double th = (candle.High == candle.Low) ? 0.0 : ((candle.Close - candle.Low) - (candle.High - candle.Close)) / (candle.High - candle.Low);
			th *= candle.Volume;
			CurrentState.TotADL = CurrentState.TotADL + th;

			// Seeding both EMAs with the same total makes the first plotted point 0.
			if (FullRecalc && (theSeries.XValues.Count == 0))
			{
				CurrentState.lastEMAShort = CurrentState.TotADL;
				CurrentState.lastEMALong = CurrentState.TotADL;
			}
			else
			{
				CurrentState.lastEMAShort = CurrentState.lastEMAShort + fShortEMA * (CurrentState.TotADL - CurrentState.lastEMAShort);
				CurrentState.lastEMALong = CurrentState.lastEMALong + fLongEMA * (CurrentState.TotADL - CurrentState.lastEMALong);
			}

			// The plotted value is the short EMA minus the long EMA.
			SetLinePoint(theSeries, xCoord, CurrentState.lastEMAShort - CurrentState.lastEMALong);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// Guards against an empty series list as well as an empty series.
			ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? (series[0].YValues[series[0].Count - 1]) : (0.0);
			ColorForValueToShow[0] = ID_ColorThick;
		}

	}

}
