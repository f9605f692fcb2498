/*
 * Computes a Coppock-style momentum line and an EMA signal line from one price chosen per candle.
 * Each price enters two rolling buffers, and each buffer's First entry is the reference for a
 * percentage rate of change. The sum of the two rates enters a third buffer whose weighted average
 * is the main line, and an EMA of that average is the signal line. SetValues must run before
 * ClearState, because the buffer sizes come from the periods it reads. SaveState and RestoreState
 * snapshot the three buffers and the EMA so a candle can be recomputed.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_CoppockCurve : Indicator
	{
		public const int
			ID_ROC1         = 1,
			ID_ROC2         = 2,
			ID_WMA          = 3,
			ID_BasedOn      = 4,
			ID_Signal       = 5,
			ID_ColorMain    = 100200,
			ID_ColorSig     = 100201;

		static public IndFileHeader CurrentIndFileHeaderREF => new IndFileHeader()
		{
			ID = "COPC",
			Name = "Coppock Curve",
			ShortName = "CopC",
			CompiledType = typeof(Ind_CoppockCurve),
			Version = new Version(1, 0, 0, 0),
			Description = "The Coppock Curve is a long-term price momentum indicator used primarily to recognize major bottoms in the stock market. It is calculated as a 10-month weighted moving average of the sum of the 14-month rate of change and the 11-month rate of change for the index; it is also known as the \"Coppock Guide.\"",
			ValueNames = new List<string> { "Line", "Signal" },
			MoreInfoURL = "https://en.wikipedia.org/wiki/Coppock_curve"
		};

		static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

		State SavedState;
		State CurrentState;

		private struct State
		{
			public double lastEMA;       // Last EMA, stored in the newest
		}


		/// <summary>
		/// Rolling buffers sized in ClearState by the two ROC periods and the WMA period, each
		/// paired with a snapshot copy.
		/// </summary>
		private FIFOQueue BuffROC1;
		private FIFOQueue SavedBuffROC1;  // ROC-1 buffer before potential repaint
		private FIFOQueue BuffROC2;
		private FIFOQueue SavedBuffROC2;  // ROC-2 buffer before potential repaint
		private FIFOQueue BuffWMA;
		private FIFOQueue SavedBuffWMA;   // WMA buffer before potential repaint

		private FastLine MainSeries;
		private FastLine SigSeries;
		private int period1;
		private int period2;
		private int WMA;
		private int basedOn;
		private int signal;

		/// <summary>
		/// 2 / (signal + 1): signal 1 gives 1, so the signal line equals the main line; signal 9
		/// gives 0.2.
		/// </summary>
		private double EmaMult = 0;       // EMA multiplier for signal line

		public Ind_CoppockCurve() : base()
		{
			IndParamCollection pc = new IndParamCollection();

			// Defaults are 14, 11, 10 and signal 1; every period is limited to 1..20000, so no
			// buffer size or EMA divisor can be zero.
			pc.Add(IndParamDef.NewIntegerSpinParam(ID_ROC1, "ROC Period 1", 1, 20000, 14, 1, "12345678"));
			pc.Add(IndParamDef.NewIntegerSpinParam(ID_ROC2, "ROC Period 2", 1, 20000, 11, 1, "12345678"));
			pc.Add(IndParamDef.NewIntegerSpinParam(ID_WMA, "WMA", 1, 20000, 10, 1, "12345678"));
			pc.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 20000, 1, 1, "12345678"));
			pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));

			ParamDefinitions = pc;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow  = new double[2];
			ColorForValueToShow = new int[2];
		}
		public override string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})",ParamsString(),CurrentIndFileHeaderREF.Name);
			}
		}
		public override string ShortNameWithParams
		{
			get
			{
				// Lists the four integer parameters after the short name, with the signal value
				// placed between its own ^2 and ^1 markers.
				return String.Format("^1{4}({0},{1},{2},^2{3}^1)", 
					ParamValues[ID_ROC1].IntValue.ToString(),
					ParamValues[ID_ROC2].IntValue.ToString(),
					ParamValues[ID_WMA].IntValue.ToString(),
					ParamValues[ID_Signal].IntValue.ToString(),
					CurrentIndFileHeaderREF.ShortName);
			}
		}
		public override string ParamsString(CultureInfo culture = null)
		{
			return String.Format("{0},{1},{2},{3}", 
				ParamValues[ID_ROC1].IntValue.ToString(),
				ParamValues[ID_ROC2].IntValue.ToString(),
				ParamValues[ID_WMA].IntValue.ToString(),
				ParamValues[ID_Signal].IntValue.ToString());
		}
		protected override void SetValues()
		{
			period1 = ParamValues[ID_ROC1].IntValue;
			period2 = ParamValues[ID_ROC2].IntValue;
			WMA = ParamValues[ID_WMA].IntValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			signal = ParamValues[ID_Signal].IntValue;
			EmaMult = 2.0 / (signal + 1);

			MainSeries = (FastLine)PassedSeries[0];
			SigSeries = (FastLine)PassedSeries[1];

			SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
			SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

			// With signal 1 the signal line repeats the main line, so its pen gets zero alpha and
			// draws nothing visible.
			if (signal == 1)
			{
				SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
			}
		}

		/// <summary>
		/// Allocates new buffers sized from period1, period2 and WMA as set by SetValues, and
		/// zeroes the EMA so the signal line starts from 0.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.lastEMA = 0;
			BuffROC1 = new FIFOQueue(period1);
			SavedBuffROC1 = new FIFOQueue(period1);
			BuffROC2 = new FIFOQueue(period2);
			SavedBuffROC2 = new FIFOQueue(period2);
			BuffWMA = new FIFOQueue(WMA);
			SavedBuffWMA = new FIFOQueue(WMA);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedBuffROC1.CopyTo(BuffROC1);
			SavedBuffROC2.CopyTo(BuffROC2);
			SavedBuffWMA.CopyTo(BuffWMA);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			BuffROC1.CopyTo(SavedBuffROC1);
			BuffROC2.CopyTo(SavedBuffROC2);
			BuffWMA.CopyTo(SavedBuffWMA);
		}
		
		/// <summary>
		/// Warm-up is the longest of the three buffer periods and the signal length as adjusted by
		/// AdjustForEMA.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return Math.Max(Math.Max(Math.Max(ParamValues[ID_ROC1].IntValue, ParamValues[ID_ROC2].IntValue), ParamValues[ID_WMA].IntValue), AdjustForEMA(ParamValues[ID_Signal].IntValue));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			//	FullRecalc is false if the indicator is being updated with a new tick. If it is true
			//	this function is being run to compute the entire indicator (because the interval
			//	selectecd has been changed, for instance).

			double val = GetCandleValue(candle,basedOn); 
			double avg;
			BuffROC1.Add(val);
			BuffROC2.Add(val);

			//CC = (WMA(S,M))
			//"S" is ("ROC(S1)+ROC(S2)")

			double t = BuffROC1.First;
			double x1 = 0d;
			// Rate of change against BuffROC1.First, in percent: a First of 50 and val 55 give
			// (55-50)*100/50 = 10. A buffer holding one value gives 100, and a zero reference
			// gives 0 instead of dividing by zero.
			if (BuffROC1.Count == 1)
			{
				x1 = 100;
			}
			else if (t == 0)
			{
				x1 = 0;
			}
			else
			{
				x1 = (val - t) * 100 / t;
			}
			double x = x1;

			// Same rule for the second period's buffer.
			t = BuffROC2.First;
			double y1 = 0d;
			if (BuffROC2.Count == 1)
			{
				y1 = 100;
			}
			else if (t == 0)
			{
				y1 = 0;
			}
			else
			{
				y1 = (val - t) * 100 / t;
			}
			double y = y1;

			// The two rates are summed, e.g. 10 + 6 = 16, into the WMA buffer, whose
			// WeightedAverage becomes the main line value.
			BuffWMA.Add(x+y);
			avg = BuffWMA.WeightedAverage;

			SetLinePoint(MainSeries, xCoord, avg);

			// EMA step: with multiplier 0.2, lastEMA 0 and avg 16, it becomes 3.2.
			CurrentState.lastEMA += EmaMult * (avg - CurrentState.lastEMA);

			SetLinePoint(MainSeries, xCoord, avg);
			SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);

		}


		/// <summary>
		/// A single grid line at 0, the value of the fresh array element, labelled with format "0".
		/// </summary>
		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			double[] grids = new double[1];
			SpecialFormat = "0";
			return grids;
		}
		/// <summary>
		/// After the base calculation, the readout takes the last Y of the main and signal series,
		/// or 0 when a series is missing or empty.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);

			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorMain;
			ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorSig;
		}

	} // public class Ind_CoppockCurve
} // namespace PRIRONOR.Charting
