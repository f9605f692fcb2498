/*
 * Plots a volatility-based trailing line on the price chart, drawn on one of two series depending
 * on trend direction. Each candle's true range is smoothed by the chosen moving average. The line
 * is then placed at the highest close since the trend began minus the multiplier times that
 * average, or at the lowest close plus it in a downtrend. When a close crosses the line, the trend
 * flips and the close window restarts. ClearState must run before any calculation, because it
 * sizes the buffers that the selected average and SaveState/RestoreState use.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;
using Painter = System.Drawing.Graphics;
using System.Drawing;
using PRIRONOR.Util;
using System.Globalization;
using System.Linq;

namespace PRIRONOR.Charting
{
	[Serializable()]
	public class Ind_VolatilityTrend : Indicator
	{
		public const int ID_ATRPeriod = 1;
		public const int ID_WhichMA = 2;
		public const int ID_Mult = 3;
		public const int ID_HLPeriod = 4;
		public const int ID_ColorTop = 100200;
		public const int ID_ColorBot = 100201;

		/// <summary>
		/// Built fresh on every read. The display names and ParamsString read it for the name text.
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader header = new IndFileHeader();
				header.ID = "VTR";
				header.Name = "Volatility Trend";
				header.ShortName = "VTR";
				header.CompiledType = typeof(Ind_VolatilityTrend);
				header.Version = new Version(1, 0, 0, 0);
				header.ValueNames = new List<string>() { "Short", "Long" };
				return header;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

		/// <summary>
		/// Scalar running values that SaveState copies wholesale into SavedState, so a struct copy
		/// is enough to snapshot them alongside the buffers.
		/// </summary>
		private struct State
		{
			public double lastEMA;
			public double lastEMA2;
			public double lastEMA3;
			public double prevClose;
			/// <summary>
			/// Last plotted line level; the next candle's close is compared against it to detect a
			/// trend flip.
			/// </summary>
			public double prevTrend;
			public bool Uptrend;
		}
		private State SavedState;
		private State CurrentState;
		/// <summary>
		/// Each working buffer has a Saved twin of the same size, and RestoreState copies the twin
		/// back to undo changes made since the last SaveState.
		/// </summary>
		private FIFOQueue SavedBuffer, Buffer;
		private FIFOQueue SavedBuffer2, Buffer2;
		private FIFOQueue SavedBuffer3, Buffer3;
		private FIFOQueue SavedBuffer4, Buffer4;
		private FIFOQueue SavedHLBuffer, HLBuffer;

		private Steema.TeeChart.Styles.FastLine ShortSeries, LongSeries;

		private int ATRperiod;
		private int HLPeriod;
		private double mult;
        private MAType WhichMA;

		/// <summary>
		/// X coordinate of the first calculated candle, the origin for LSMA's bar index;
		/// Recalculate resets it to 0 on a full recalculation.
		/// </summary>
		private double initx = 0.0;


		public Ind_VolatilityTrend()
		{
			// Parameter IDs double as indexes into ParamValues, which is why ParamsString and
			// SetValues can read them by number or by constant.
			IndParamCollection coll = new IndParamCollection();
			coll.Add(IndParamDef.NewIntegerSpinParam(ID_ATRPeriod, "ATR Period", 1, 5000, 12, 1, "12345678", null));
            var items = new IndComboItem[]
                        {
                            new IndComboItem((int) MAType.EMA,   EnumUtil.GetEnumString(MAType.EMA)),
                            new IndComboItem((int) MAType.SMA,   EnumUtil.GetEnumString(MAType.SMA)),
                            new IndComboItem((int) MAType.DEMA,  EnumUtil.GetEnumString(MAType.DEMA)),
                            new IndComboItem((int) MAType.TEMA,  EnumUtil.GetEnumString(MAType.TEMA)),
                            new IndComboItem((int) MAType.HMA,   EnumUtil.GetEnumString(MAType.HMA)),
                            new IndComboItem((int) MAType.WMA,   EnumUtil.GetEnumString(MAType.WMA)),
                            new IndComboItem((int) MAType.SmMA,  EnumUtil.GetEnumString(MAType.SmMA)),
                            new IndComboItem((int) MAType.LSMA,  EnumUtil.GetEnumString(MAType.LSMA)),
                            new IndComboItem((int) MAType.ZLMA,  EnumUtil.GetEnumString(MAType.ZLMA))
                        };
            coll.Add(IndParamDef.NewComboBoxParam(ID_WhichMA, "ATR MA Type", 4, items, null));
			coll.Add(IndParamDef.NewFloatSpinParam(ID_Mult, "Multiplier", 0.1, 100.0, 1.0, 0.1, "12345678", null));
			coll.Add(IndParamDef.NewIntegerSpinParam(ID_HLPeriod, "High/Low Period", 1, 5000, 14, 1, "12345678", null));
			coll.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", (MTColor)Color.Empty, 0, 0, false));
			coll.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", (MTColor)Color.Empty, 0, 0, false));
			ParamDefinitions = coll;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);

			// Two readout slots, one per plotted series; Recalculate fills them.
			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];
		}

		public override string LongNameWithParams
		{
            get { return (string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name)); }
		}
		public override string ShortNameWithParams
		{
			get { return (string.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName)); }
		}
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            // Only the multiplier's formatting depends on the culture; "##0.###" turns 1.0 into
            // "1" and 2.5 into "2.5".
            culture = culture ?? CultureInfo.CurrentCulture;
            var p1 = ParamValues[1].LongValue;
            var p4 = ParamValues[4].LongValue;
            var pd = ParamValues[3].FloatValue;

			return string.Format("{0}({1}),{2},{3}", EnumUtil.GetEnumString((MAType)ParamValues[2].IntValue), p1, pd.ToString("##0.###", culture), p4);
		}

		protected override void SetValues()
		{
			// Copies parameters into fields so the per-candle code avoids repeated lookups.
			ATRperiod = ParamValues[ID_ATRPeriod].IntValue;
			HLPeriod = ParamValues[ID_HLPeriod].IntValue;
			mult = ParamValues[ID_Mult].FloatValue;
			WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;

			ShortSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			LongSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

			// Each candle writes 0 to the inactive series, so hiding zeros leaves only the active
			// trend's line visible.
			ShortSeries.ShowZeros = false;
			LongSeries.ShowZeros = false;

			SetColorThicknessStyle(ShortSeries, ID_ColorTop, false);
			SetColorThicknessStyle(LongSeries, ID_ColorBot, false);
		}

		public override void ClearState()
		{
			// prevClose 0 marks "no previous candle", so the first true range falls back to High
			// minus Low.
			CurrentState.prevClose = 0;
			CurrentState.prevTrend = 0;
			// Starting in an uptrend with prevTrend 0 means the first positive close cannot
			// trigger a flip.
			CurrentState.Uptrend = true;

			HLBuffer = new FIFOQueue(HLPeriod);
			SavedHLBuffer = new FIFOQueue(HLPeriod);

			Buffer = null;
			SavedBuffer = null;

			Buffer2 = null;
			SavedBuffer2 = null;

			Buffer3 = null;
			SavedBuffer3 = null;

			Buffer4 = null;
			SavedBuffer4 = null;

			// Only the buffers the selected average reads are allocated; the others stay null, and
			// the null checks in SaveState/RestoreState skip them.
			switch (WhichMA)
			{
				case MAType.SMA:
					Buffer = new FIFOQueue(ATRperiod);
					SavedBuffer = new FIFOQueue(ATRperiod);
					break;
				case MAType.ZLMA:
					// Sized to half the period plus one; e.g. period 12 gives 11/2+1 = 6 slots.
					Buffer = new FIFOQueue((ATRperiod - 1) / 2 + 1);
					SavedBuffer = new FIFOQueue((ATRperiod - 1) / 2 + 1);
					CurrentState.lastEMA = 0.0;
					break;
				case MAType.WMA:
					Buffer = new FIFOQueue(ATRperiod);
					SavedBuffer = new FIFOQueue(ATRperiod);
					break;
				case MAType.EMA:
					CurrentState.lastEMA = 0.0;
					CurrentState.lastEMA2 = 0.0;
					Buffer = null;
					break;
				case MAType.SmMA:
					CurrentState.lastEMA = 0.0;
					CurrentState.lastEMA2 = 0.0;
					Buffer = null;
					break;
				case MAType.DEMA:
					CurrentState.lastEMA = 0.0;
					CurrentState.lastEMA2 = 0.0;
					break;
				case MAType.TEMA:
					CurrentState.lastEMA = 0.0;
					CurrentState.lastEMA2 = 0.0;
					CurrentState.lastEMA3 = 0.0;
					break;
				case MAType.HMA:
					Buffer = new FIFOQueue(ATRperiod);
					SavedBuffer = new FIFOQueue(ATRperiod);
					Buffer2 = new FIFOQueue(ATRperiod / 2);
					SavedBuffer2 = new FIFOQueue(ATRperiod / 2);
					// Final HMA smoothing window is the rounded square root of the period; e.g. 12
					// gives 3.46, rounded to 3.
					Buffer3 = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(ATRperiod + 0.0))));
					SavedBuffer3 = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(ATRperiod + 0.0))));
					break;
				case MAType.LSMA:
					Buffer = new FIFOQueue(ATRperiod);
					SavedBuffer = new FIFOQueue(ATRperiod);
					Buffer2 = new FIFOQueue(ATRperiod);
					SavedBuffer2 = new FIFOQueue(ATRperiod);
					Buffer3 = new FIFOQueue(ATRperiod);
					SavedBuffer3 = new FIFOQueue(ATRperiod);
					Buffer4 = new FIFOQueue(ATRperiod);
					SavedBuffer4 = new FIFOQueue(ATRperiod);
					break;
			}
		}
		protected override void RestoreState()
		{
			CurrentState = SavedState;
			if (Buffer != null) SavedBuffer.CopyTo(Buffer);
			if (Buffer2 != null) SavedBuffer2.CopyTo(Buffer2);
			if (Buffer3 != null) SavedBuffer3.CopyTo(Buffer3);
			if (Buffer4 != null) SavedBuffer4.CopyTo(Buffer4);

			// HLBuffer is copied unconditionally, since ClearState always allocates it.
			SavedHLBuffer.CopyTo(HLBuffer);
		}
		protected override void SaveState()
		{
			SavedState = CurrentState;
			if (Buffer != null) Buffer.CopyTo(SavedBuffer);
			if (Buffer2 != null) Buffer2.CopyTo(SavedBuffer2);
			if (Buffer3 != null) Buffer3.CopyTo(SavedBuffer3);
			if (Buffer4 != null) Buffer4.CopyTo(SavedBuffer4);

			HLBuffer.CopyTo(SavedHLBuffer);
		}
		public override int BarsNeededForAccurateValue()
		{
			return Math.Max(AdjustForEMA(ParamValues[ID_ATRPeriod].IntValue), ParamValues[ID_HLPeriod].IntValue);
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (initx == 0.0) initx = xCoord;

			// True range against the previous close; the first candle has none, so it uses the
			// plain High minus Low span.
			double tempTrueRange = (CurrentState.prevClose == 0 ? (candle.High - candle.Low) : GetTrueRange(candle.High, candle.Low, CurrentState.prevClose));
			CurrentState.prevClose = candle.Close;

			double Result = 0.0;
			switch (WhichMA)
			{
				case MAType.SMA:
					Buffer.Add(tempTrueRange);
					Result = Buffer.Average;
					break;
				case MAType.WMA:
					Buffer.Add(tempTrueRange);
					Result = Buffer.WeightedAverage;
					break;
				case MAType.EMA:
					double multi = 2.0 / (ATRperiod + 1.0);
					// On the first point of a full recalculation the average is seeded with the
					// raw value instead of starting from 0. With period 12 the weight is 2/13 ≈
					// 0.154, so a value 1.3 above the average raises it by 0.2.
					if (FullRecalc && ShortSeries.XValues.Count == 0) CurrentState.lastEMA = tempTrueRange; else CurrentState.lastEMA += multi * (tempTrueRange - CurrentState.lastEMA);
					Result = CurrentState.lastEMA;
					break;
				case MAType.ZLMA:
					Buffer.Add(tempTrueRange);
					double multi2 = 2.0 / (ATRperiod + 1.0);
					// Seeded the same way as EMA. Afterwards it smooths 2×TR minus Buffer.First
					// rather than TR itself.
					if (FullRecalc && ShortSeries.XValues.Count == 0) CurrentState.lastEMA = tempTrueRange; else CurrentState.lastEMA += multi2 * (2.0 * tempTrueRange - Buffer.First - CurrentState.lastEMA);
					Result = CurrentState.lastEMA;
					break;
				case MAType.SmMA:
					// Wilder-style smoothing: with period 12, new = (old×11 + TR)/12.
					if (FullRecalc && ShortSeries.XValues.Count == 0) CurrentState.lastEMA = tempTrueRange; else CurrentState.lastEMA = (CurrentState.lastEMA * (ATRperiod - 1) + tempTrueRange) / ATRperiod;
					Result = CurrentState.lastEMA;
					break;
				case MAType.DEMA:
					double multi3 = 2.0 / (ATRperiod + 1.0);
					if (FullRecalc && ShortSeries.XValues.Count == 0)
					{
						CurrentState.lastEMA = tempTrueRange;
						CurrentState.lastEMA2 = tempTrueRange;
					}
					else
					{
						CurrentState.lastEMA += multi3 * (tempTrueRange - CurrentState.lastEMA);
						CurrentState.lastEMA2 += multi3 * (CurrentState.lastEMA - CurrentState.lastEMA2);
					}
					// DEMA = 2×EMA1 − EMA2. Both are seeded with the same value, so the first
					// result equals the true range.
					Result = 2.0 * CurrentState.lastEMA - CurrentState.lastEMA2;
					break;
				case MAType.TEMA:
					double multi4 = 2.0 / (ATRperiod + 1.0);
					if (FullRecalc && ShortSeries.XValues.Count == 0)
					{
						CurrentState.lastEMA = tempTrueRange;
						CurrentState.lastEMA2 = tempTrueRange;
						CurrentState.lastEMA3 = tempTrueRange;
					}
					else
					{
						CurrentState.lastEMA += multi4 * (tempTrueRange - CurrentState.lastEMA);
						CurrentState.lastEMA2 += multi4 * (CurrentState.lastEMA - CurrentState.lastEMA2);
						CurrentState.lastEMA3 += multi4 * (CurrentState.lastEMA2 - CurrentState.lastEMA3);
					}
					// TEMA = 3×EMA1 − 3×EMA2 + EMA3, which likewise equals the true range on the
					// seeded first point.
					Result = 3.0 * CurrentState.lastEMA - 3.0 * CurrentState.lastEMA2 + CurrentState.lastEMA3;
					break;
				case MAType.HMA:
					Buffer.Add(tempTrueRange);
					Buffer2.Add(tempTrueRange);
					// Twice the half-period weighted average minus the full-period one. Its window
					// of these values is weighted again in Buffer3.
					double WMA = 2.0 * Buffer2.WeightedAverage - Buffer.WeightedAverage;
					Buffer3.Add(WMA);
					Result = Buffer3.WeightedAverage;
					break;
				case MAType.LSMA:
					// Bar index measured from initx in interval units, so the first candle is x =
					// 0 and the next is x = 1.
					double x = (xCoord - initx) / interval;
					FIFOQueue xQueue = Buffer;
					FIFOQueue yQueue = Buffer2;
					FIFOQueue xsqQueue = Buffer3;
					FIFOQueue xyQueue = Buffer4;
					xQueue.Add(x);
					yQueue.Add(tempTrueRange);
					xsqQueue.Add(x * x);
					xyQueue.Add(x * tempTrueRange);
					// Least-squares denominator n·Σx² − (Σx)². With a single point it is 0, so
					// slope stays 0 and the result is just that point's true range.
					double div = (xQueue.Count * xsqQueue.Sum - xQueue.Sum * xQueue.Sum);
					double slope = 0;
					if (div != 0) slope = (xQueue.Count * xyQueue.Sum - xQueue.Sum * yQueue.Sum) / div;
					double intercept = (yQueue.Sum - slope * xQueue.Sum) / xQueue.Count;
					Result = x * slope + intercept;
					break;
			}

			// A close crossing the previous line flips the trend. Clearing HLBuffer makes the new
			// extreme start from this close. Example: mult 1, ATR 2, close 100 gives a line at 98;
			// a next close of 97 flips to a downtrend with the line at 97+2 = 99.
			if (CurrentState.Uptrend && candle.Close < CurrentState.prevTrend)
			{
				HLBuffer.Clear();
				CurrentState.Uptrend = false;
			}
			else if (!CurrentState.Uptrend && candle.Close > CurrentState.prevTrend)
			{
				HLBuffer.Clear();
				CurrentState.Uptrend = true;
			}

			HLBuffer.Add(candle.Close);
			double High, Low;
			HLBuffer.GetHighLow(out High, out Low);
			// HLBuffer holds at most HLPeriod closes, so the extreme covers the shorter of the
			// trend's age and that window.
			if (CurrentState.Uptrend) CurrentState.prevTrend = High - mult * Result;
			else CurrentState.prevTrend = Low + mult * Result;

			//Plot
			if (CurrentState.Uptrend)
			{
				// Exactly one series gets the real level per candle. The other gets 0, which
				// ShowZeros=false hides.
				SetLinePoint(LongSeries, xCoord, CurrentState.prevTrend);
				SetLinePoint(ShortSeries, xCoord, 0);
			}
			else
			{
				SetLinePoint(ShortSeries, xCoord, CurrentState.prevTrend);
				SetLinePoint(LongSeries, xCoord, 0);
			}
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// Resetting initx makes the next DoCalcAndPlaceValue take the first candle's x as the
			// LSMA origin again.
			if (FullRecalc) initx = 0;

			BaseRecalculate(candles, interval, series, FullRecalc);
			// Readouts take the last Y of each series, or 0 when a series is missing or empty.
			// Slot 0 is the short series and slot 1 the long one, each paired with its color
			// parameter ID.
			ValueToShow[0] = ((series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0);
			ColorForValueToShow[0] = ID_ColorTop;
			ValueToShow[1] = ((series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0);
			ColorForValueToShow[1] = ID_ColorBot;
		}
	}
}
