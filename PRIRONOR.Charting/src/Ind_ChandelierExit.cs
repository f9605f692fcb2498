/*
 * Draws two trailing-stop lines on the main price chart. An average true range comes either from
 * the simple mean of the last period true ranges or from an EMA of them. The highest high and
 * lowest low of the last period candles come from a second buffer. The short line sits the
 * multiplier times the ATR above the lowest low, and the long line sits the same distance below
 * the highest high. UseEMA decides whether the true-range buffer exists at all, so ClearState,
 * SaveState and RestoreState all branch on it.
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
	public class Ind_ChandelierExit : Indicator
	{

		public const int ID_Period = 1;
		public const int ID_AtrMult = 2;
		public const int ID_UseEMA = 3;

		public const int ID_ColorShort = 100200; // color short
		public const int ID_ColorLong = 100201; // color long

		struct State
		{
			public double lastEMA;
			/// <summary>
			/// A prevClose of zero is taken as "no previous candle" by DoCalcAndPlaceValue.
			/// </summary>
			public double prevClose;
		}

		State SavedState;
		State CurrentState;

		FIFOQueue Buff;
		FIFOQueue SavedBuff;

		/// <summary>
		/// Holds both the high and the low of every candle, so a capacity of period·2 covers the
		/// last period candles.
		/// </summary>
		FIFOQueue HLBuff;
		FIFOQueue SavedHLBuff;

		int period;
		double AtrMult;
		bool UseEMA;

		Steema.TeeChart.Styles.FastLine ShortSeries;
		Steema.TeeChart.Styles.FastLine LongSeries;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader fh = new IndFileHeader();
				fh.ID = "ChandelierExit";
				fh.Name = "Chandelier Exit";
				fh.ShortName = "ChandE";
				fh.CompiledType = typeof(Ind_ChandelierExit);
				fh.Version = new Version(1, 0, 0, 0);
				fh.Description = @"Chandelier Exit - developed by Charles Le Beau. Shows a trailing stop based on ATR above/below the period low/high.";
				fh.MoreInfoURL = @"http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:chandelier_exit";
				fh.ValueNames = new List<string>() { "Short", "Long" };
				return fh;
			}
		}


		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

		double EmaMult = 0;

		public Ind_ChandelierExit()
		{
			IndParamCollection pd = new IndParamCollection();

			pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
			pd.Add(IndParamDef.NewFloatSpinParam(ID_AtrMult, "Signal", 1, 5000, 3, 1, "12345678"));
			pd.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA for ATR"));
			pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorShort, "Short", Color.Empty, 0, DashStyle.Solid));
			pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLong, "Long", Color.Empty, 0, DashStyle.Solid));
			ParamDefinitions = pd;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];
		}


		public override string LongNameWithParams
		{
			get
			{
				return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			// The multiplier is formatted in the current culture with up to four decimals; 3 shows
			// as "3" and 2.5 as "2.5".
			return string.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_AtrMult].FloatValue.ToString("###,###,###.####", CultureInfo.CurrentCulture));
		}




		protected override void SetValues()
		{
			period = ParamValues[ID_Period].IntValue;
			AtrMult = ParamValues[ID_AtrMult].FloatValue;
			UseEMA = ParamValues[ID_UseEMA].IntValue != 0;
			// The EMA weight comes from the period, not a separate parameter; a period of 20 gives
			// 2/21, about 0.095.
			EmaMult = 2.0 / (period + 1.0);

			ShortSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			LongSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

			SetColorThicknessStyle(ShortSeries, ID_ColorShort, false);
			SetColorThicknessStyle(LongSeries, ID_ColorLong, false);
		}

		public override void ClearState()
		{
			CurrentState.lastEMA = 0.0;
			CurrentState.prevClose = 0.0;
			// Buff is only created when UseEMA is off, and SaveState and RestoreState test the
			// same flag, so UseEMA must not change without running ClearState again.
			if (!UseEMA)
			{
				Buff = new FIFOQueue(period);
				SavedBuff = new FIFOQueue(period);
			}
			HLBuff = new FIFOQueue(period * 2);
			SavedHLBuff = new FIFOQueue(period * 2);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			if (!UseEMA) SavedBuff.CopyTo(Buff);
			SavedHLBuff.CopyTo(HLBuff);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			if (!UseEMA) Buff.CopyTo(SavedBuff);
			HLBuff.CopyTo(SavedHLBuff);
		}

		public override int BarsNeededForAccurateValue()
		{
			// Covers the ATR window and the period-long high/low window.
			return ParamValues[ID_Period].IntValue * 2;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle,
			double interval,
			bool onCandle, bool FullRecalc)
		{
			//Chandelier Exit (long)=22-day High - ATR(22) x 3 
			//Chandelier Exit (short)=22-day Low + ATR(22) x 3
			double PipMaxValue, PipMinValue;

			// With no previous close, the candle's high−low range seeds the ATR and, in simple
			// mode, the first buffer entry.
			if (CurrentState.prevClose == 0.0)
			{
				CurrentState.lastEMA = candle.High - candle.Low; // ATR
				if (!UseEMA) Buff.Add(CurrentState.lastEMA);
			}
			else
			{
				// True range from this candle's high and low and the previous close.
				double TR = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
				if (!UseEMA)
				{
					Buff.Add(TR);
					CurrentState.lastEMA = Buff.Average;
				}
				else
				{
					CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (TR - CurrentState.lastEMA);
				}
			}
			CurrentState.prevClose = candle.Close;

			// Both extremes go into one buffer, so GetHighLow returns the highest high and lowest
			// low over the last period candles.
			HLBuff.Add(candle.High);
			HLBuff.Add(candle.Low);
			HLBuff.GetHighLow(out PipMaxValue, out PipMinValue);

			// Example: lowest low 95, highest high 105, ATR 2 and multiplier 3 give a short line
			// at 101 and a long line at 99.
			SetLinePoint(ShortSeries, xCoord, PipMinValue + AtrMult * CurrentState.lastEMA);
			SetLinePoint(LongSeries, xCoord, PipMaxValue - AtrMult * CurrentState.lastEMA);
		}

		public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, System.Drawing.Rectangle R)
		{
			g.Pen.Visible = false;
			ParVal pv;
			// The long color is drawn as a 2-pixel bar inset 2 pixels from the top of the legend
			// box, and the short color the same way at the bottom.
			int Ind = 2;
			pv = ParamValues[ID_ColorLong];
			g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Top + Ind, R.Right, R.Top + 2 + Ind);
			pv = ParamValues[ID_ColorShort];
			g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - Ind, R.Right, R.Bottom - Ind);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// Publishes the last point of each line, guarding against missing or empty series.
			ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? (series[0].YValues[series[0].Count - 1]) : (0.0);
			ColorForValueToShow[0] = ID_ColorShort;
			ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? (series[1].YValues[series[1].Count - 1]) : (0.0);
			ColorForValueToShow[1] = ID_ColorLong;
		}

	}
}
