/*
 * Computes a MACD as the difference of two moving averages of a selected candle value, using an
 * EMA, an SMA or a zero-lag EMA. It then solves the EMA update for the price at which this bar's
 * MACD would be zero or would repeat the previous bar's MACD. Those two prices and an EMA signal
 * of the second are drawn as three lines on the main chart. ClearState allocates the FIFO buffers
 * the SMA and zero-lag types need, and SaveState and RestoreState copy both the buffers and the
 * State struct. DoCalcAndPlaceValue treats a full recalc with an empty main line as the first bar.
 */
namespace PRIRONOR.Charting {
	using PRIRONOR.Shared;
	using PRIRONOR.Util;
	using Steema.TeeChart.Styles;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Globalization;
	using System.Diagnostics;

	[Serializable]
	public class Ind_ReverseMACD : Indicator {
		/// <summary>
		/// Holds the current averages and signal plus the previous bar's averages and MACD; copied
		/// whole by assignment in SaveState and RestoreState.
		/// </summary>
		private struct State {
			public double lastEMA1;
			public double lastEMA2;
			public double lastSig;
			public double prevEMA1;
			public double prevEMA2;
			public double prevMACD;
		}

		/// <summary>
		/// Parameter keys; the three style IDs follow the order of the passed series: zero line,
		/// main line, signal line.
		/// </summary>
		public const int ID_MA1 = 1;
		public const int ID_MA2 = 2;
		public const int ID_Smooth = 3;
		public const int ID_UseSMA = 4;
		public const int ID_BasedOn = 5;
		public const int ID_ColorThickZero = 100200;
		public const int ID_ColorThickMain = 100201;
		public const int ID_ColorThickSignal = 100202;

		private FastLine MainLine;
		private FastLine SignalLine;
		private FastLine ZeroLine;
		private int MA1period;
		private int MA2period;
		private int SmoothPeriod;
		private double EmaMult1, EmaMult2, EmaSmooth;
		private int UseSMA;
		private int basedOn;
		/// <summary>
		/// Queues used only by the SMA and zero-lag types; the Saved set mirrors the live set
		/// between SaveState and RestoreState.
		/// </summary>
		private FIFOQueue SavedBuffer1, SavedBuffer2, SavedBuffer3;
		private FIFOQueue Buffer1, Buffer2, Buffer3;
		private State SavedState, CurrentState;

		public static IndFileHeader CurrentIndFileHeaderREF {
			get {
				IndFileHeader ind = new IndFileHeader();
				ind.ID = "RMACD";
				ind.Name = "Reverse MACD";
				ind.ShortName = "RMACD";
				ind.CompiledType = typeof(Ind_ReverseMACD);
				ind.Version = new Version(1, 0, 0, 0);
				ind.Description = "Reverse MACD - created by Johny Dough.";
				ind.MoreInfoURL = "http://docs.example/GES816/25-Reversing%20MACD.pdf";
				ind.ValueNames = new List<string>(new string[] { "Zero", "Previous", "Signal" });
				return ind;
			}
		}

		public static IndicatorShowType ShowTypeREF {
			get {
				return IndicatorShowType.OnMain;
			}
		}

		public Ind_ReverseMACD() {
			IndParamCollection parc = new IndParamCollection();

			// Defaults are 12 and 26 for the two averages and 9 for the signal, each ranging from
			// 1 to 5000.
			parc.Add(IndParamDef.NewIntegerSpinParam(ID_MA1, CommonStrings.MA1, 1, 5000, 12, 1,
				CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewIntegerSpinParam(ID_MA2, CommonStrings.MA2, 1, 5000, 26, 1,
				CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, CommonStrings.Smooth, 1, 5000, 9, 1,
				CommonStrings.AllCharts, null));

			parc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, CommonStrings.BasedOn, 0, StandardBasedOnItems,
					null));

			// The MA type is stored as an integer MAType value; the value read back selects the
			// branch in DoCalcAndPlaceValue and the buffers in ClearState.
			IndComboItem[] MA4parItems = new IndComboItem[3];
			MA4parItems[0] = new IndComboItem((int)MAType.EMA, EnumUtil.GetEnumString(MAType.EMA));
			MA4parItems[1] = new IndComboItem((int)MAType.SMA, EnumUtil.GetEnumString(MAType.SMA));
			MA4parItems[2] = new IndComboItem((int)MAType.ZLMA, EnumUtil.GetEnumString(MAType.ZLMA));
			parc.Add(IndParamDef.NewComboBoxParam(ID_UseSMA,
				CommonStrings.MAType, 0,
				MA4parItems, null));

			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickZero,
				CommonStrings.ZeroMACD, Color.Empty, 0,
					DashStyle.Solid, false));
			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain,
				CommonStrings.PrevMACD, Color.Empty, 0,
					DashStyle.Solid, false));
			parc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal,
				CommonStrings.Signal, Color.Empty, 0,
					DashStyle.Solid, false));

			ParamDefinitions = parc;

			// Three line series, in the order zero, previous and signal, as bound in SetValues.
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[3];
			ColorForValueToShow = new int[3];
		}

		public override string LongNameWithParams {
			get {
				return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams {
			get {
				return "RMACD(" + ParamsStringWithColors() + ")";
			}
		}

		public override string ParamsString(CultureInfo culture = null) {
			return string.Format("{0},{1},{2}",
				ParamValues[ID_MA1].LongValue.ToString(),
				ParamValues[ID_MA2].LongValue.ToString(),
				ParamValues[ID_Smooth].LongValue.ToString());
		}

		/// <summary>
		/// Holds the same three numbers as ParamsString, wrapped in caret markers for the short
		/// name.
		/// </summary>
		private string ParamsStringWithColors(CultureInfo culture = null) {
			return string.Format("^1{0},{1},^2{2}^0",
				ParamValues[ID_MA1].LongValue.ToString(),
				ParamValues[ID_MA2].LongValue.ToString(),
				ParamValues[ID_Smooth].LongValue.ToString());
		}

		protected override void SetValues() {
			MA1period = ParamValues[ID_MA1].IntValue;
			MA2period = ParamValues[ID_MA2].IntValue;
			SmoothPeriod = ParamValues[ID_Smooth].IntValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			UseSMA = ParamValues[ID_UseSMA].IntValue;

			// A failed cast is logged with the count of passed series and the exception message,
			// and the method carries on.
			try {
				ZeroLine = (FastLine)PassedSeries[0];
				MainLine = (FastLine)PassedSeries[1];
				SignalLine = (FastLine)PassedSeries[2];
			} catch (Exception e) {
				Trace.WriteLine(string.Format("Passed Series Count={0} Exception {1}", PassedSeries.Count, e.Message));
			}

			// Multipliers 2/(n+1): 12 and 26 give about 0.154 and 0.074; equal periods give equal
			// multipliers, which the reverse formulas handle separately.
			EmaMult1 = 2.0 / (MA1period + 1);
			EmaMult2 = 2.0 / (MA2period + 1);
			EmaSmooth = 2.0 / (SmoothPeriod + 1);

			SetColorThicknessStyle(ZeroLine, ID_ColorThickZero, false);
			SetColorThicknessStyle(MainLine, ID_ColorThickMain, false);
			SetColorThicknessStyle(SignalLine, ID_ColorThickSignal, false);

			// Smoothing 1 gives multiplier 1, so the signal would equal the main line; its pen is
			// made fully transparent instead.
			if (SmoothPeriod == 1) {
				SignalLine.LinePen.Color = Color.FromArgb(0, Color.White);
			}
		}

		/// <summary>
		/// Initialize all the state variables of the indicator. This is used either
		/// to clear during full recalc or to initialize at correct point on live chart. 
		/// </summary>
		public override void ClearState() {
			// SMA needs windows of the full periods, while zero-lag uses (n-1)/2+1, so 12 gives 6
			// and 26 gives 13. The value-0 branch allocates nothing, which is why SaveState and
			// RestoreState skip null buffers. CurrentState is not zeroed here; the first bar seeds
			// it.
			if (UseSMA == (int)MAType.SMA) {
				Buffer1 = new FIFOQueue(MA1period);
				Buffer2 = new FIFOQueue(MA2period);
				SavedBuffer1 = new FIFOQueue(MA1period);
				SavedBuffer2 = new FIFOQueue(MA2period);
			} else if (UseSMA == ((int)MAType.ZLMA)) {
				Buffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
				Buffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
				Buffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);
				SavedBuffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
				SavedBuffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
				SavedBuffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);
			}
		}

		protected override void RestoreState() {
			// Copies the saved queue contents back into the live queues, then restores the struct.
			if (SavedBuffer1 != null) SavedBuffer1.CopyTo(Buffer1);
			if (SavedBuffer2 != null) SavedBuffer2.CopyTo(Buffer2);
			if (SavedBuffer3 != null) SavedBuffer3.CopyTo(Buffer3);

			CurrentState = SavedState;
		}

		protected override void SaveState() {
			if (Buffer1 != null) Buffer1.CopyTo(SavedBuffer1);
			if (Buffer2 != null) Buffer2.CopyTo(SavedBuffer2);
			if (Buffer3 != null) Buffer3.CopyTo(SavedBuffer3);

			SavedState = CurrentState;
		}

		/// <summary>
		/// Warm-up is the largest EMA adjustment among the three periods.
		/// </summary>
		public override int BarsNeededForAccurateValue() {
			return Math.Max(AdjustForEMA(
				ParamValues[ID_Smooth].IntValue),
				Math.Max(
				AdjustForEMA(ParamValues[ID_MA1].IntValue),
				AdjustForEMA(ParamValues[ID_MA2].IntValue)));
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
			bool onCandle, bool FullRecalc) {
			// The candle value picked by the based-on parameter feeds both averages.
			double price = GetCandleValue(candle, basedOn);

			if (UseSMA == (int)MAType.SMA) {
				Buffer1.Add(price);
				Buffer2.Add(price);
				// Both SMAs come from the buffer averages over their windows.
				CurrentState.lastEMA1 = Buffer1.Average;
				CurrentState.lastEMA2 = Buffer2.Average;
			} else if (UseSMA == 0) {
				// On the first bar of a full recalc, both EMAs start at the price, so the MACD
				// starts at 0.
				if (FullRecalc && MainLine.XValues.Count == 0) {
					CurrentState.lastEMA1 = price;
					CurrentState.lastEMA2 = price;
				} else {
					// do a normal EMA
					CurrentState.lastEMA1 = CurrentState.lastEMA1 
						+ EmaMult1 * (price - CurrentState.lastEMA1);
					CurrentState.lastEMA2 = CurrentState.lastEMA2 
						+ EmaMult2 * (price - CurrentState.lastEMA2);
				}
			} else if (UseSMA == (int)MAType.ZLMA) {
				// For the zero-lag type, each EMA is fed 2*price minus the buffer's First value
				// instead of the price itself.
				Buffer1.Add(price);
				Buffer2.Add(price);

				if (FullRecalc && MainLine.XValues.Count == 0) {
					CurrentState.lastEMA1 = price;
					CurrentState.lastEMA2 = price;
				} else {
					// do a zero lag EMA
					CurrentState.lastEMA1 = CurrentState.lastEMA1
						+ EmaMult1 * (2 * price - Buffer1.First - CurrentState.lastEMA1);
					CurrentState.lastEMA2 = CurrentState.lastEMA2
						+ EmaMult2 * (2 * price - Buffer2.First - CurrentState.lastEMA2);

				}
			}

			double MACD = CurrentState.lastEMA1 - CurrentState.lastEMA2;

			// on the first run initialize some state variables
			if (FullRecalc && MainLine.XValues.Count == 0) {
				CurrentState.prevEMA1 = CurrentState.lastEMA1;
				CurrentState.prevEMA2 = CurrentState.lastEMA2;
				CurrentState.prevMACD = MACD;
			}

			// Inverts one EMA step, where the next MACD is (1-k1)E1 - (1-k2)E2 + (k1-k2)p, solving
			// for p with the MACD set to 0 and using the previous bar's averages. With k1 0.5, k2
			// 0.25, E1 102 and E2 100, p = (75 - 51)/0.25 = 96, and both averages would step to
			// 99. Equal multipliers would divide by zero, so 0 is used instead.
			double ZeroMACD = 
				EmaMult1 == EmaMult2? 
					0: 
					(0
						+ (1 - EmaMult2) * CurrentState.prevEMA2 
						- (1 - EmaMult1) * CurrentState.prevEMA1
					) / (EmaMult1 - EmaMult2);

			//If EMA1 == EMA2 then there is no divergence, so reverzed MACD line should
			// be zero, not infinity
			double prevMACDrev =
				EmaMult1 == EmaMult2 ?
					0 :
					(CurrentState.prevMACD
						+ (1 - EmaMult2) * CurrentState.prevEMA2
						- (1 - EmaMult1) * CurrentState.prevEMA1
					)/ (EmaMult1 - EmaMult2);

			// calculate signal:
			// Use EMA type even if SMA or ZLMA is used for MACD
			if (FullRecalc && MainLine.XValues.Count == 0)
				CurrentState.lastSig = prevMACDrev;
			else
				CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (prevMACDrev - CurrentState.lastSig);

			// save the current MACD value for later use
			CurrentState.prevEMA1 = CurrentState.lastEMA1;
			// Stored after the reverse values are formed, so the next bar solves against this
			// bar's averages and MACD.
			CurrentState.prevEMA2 = CurrentState.lastEMA2;
			CurrentState.prevMACD = MACD;

			// The zero-MACD price, previous-MACD price and signal go to the three lines.
			SetLinePoint(ZeroLine, xCoord, ZeroMACD);
			SetLinePoint(MainLine, xCoord, prevMACDrev);
			SetLinePoint(SignalLine, xCoord, CurrentState.lastSig);
		}

		/// <summary>
		/// After the base pass, the last y of each line goes to the readouts; the count checks give
		/// 0 when a series is missing or empty.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
			BaseRecalculate(candles, interval, series, FullRecalc);

			// set ValueToShow
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0; // value to the right
			ColorForValueToShow[0] = ID_ColorThickZero;
			ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0; // value to the right
			ColorForValueToShow[1] = ID_ColorThickMain;
			ValueToShow[2] = series.Count > 2 && series[2].Count > 0 ? series[2].YValues[series[2].Count - 1] : 0; // value to the right
			ColorForValueToShow[2] = ID_ColorThickSignal;
		}
	}
}
