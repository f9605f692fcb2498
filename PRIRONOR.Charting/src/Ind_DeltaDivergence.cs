/*
 * Marks buy and sell arrows on intraday charts where tick order flow runs against a new price
 * extreme. For each finished candle, DoCalcAndPlaceValue first decides whether the candle set a
 * new high or low, either against the running daily extreme or against a rolling window of recent
 * highs and lows in Buffer. Only then does it total the candle's tick volume that traded at or
 * below the previous bid versus at or above the previous ask. A new high with more bid volume
 * records a sell dot, and a new low with more ask volume records a buy dot. GetTraceValues and
 * DrawCustomAfterSeries binary-search the dots list, so it must stay in increasing xCoord order.
 * SaveState and RestoreState snapshot CurrentState and Buffer, and ClearState resets both and the
 * dots before a full pass.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;

using C1.Win.C1InputPanel;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Functions;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;


#endregion

namespace PRIRONOR.Charting
{
    /*====================================================================================================*/
    [Serializable]
    public class Ind_DeltaDivergence : Indicator
    {
        //--------------------------------------------------------------------------------------------------
		//
        //  Specific constants for this indicator
		//
		public const int ID_MinTrade = 3;
		public const int ID_MaxTrade = 4;
		public const int ID_Lookback = 1;
		public const int ID_HighLow = 2;

		/// <summary>
		/// Color-and-thickness parameter IDs: SetValues takes the color from ColorValue and the
		/// extra arrow size from ExtraIntValue.
		/// </summary>
		public const int ID_ColorBuy = 100200; // dot up
		public const int ID_ColorSell = 100201; // dot down

        //--------------------------------------------------------------------------------------------------
		//
        //  Instance variables built from the Input Parameters
		//
		private State SavedState;
		/// <summary>
		/// State is a struct, so SaveState and RestoreState copy all of its fields by plain
		/// assignment.
		/// </summary>
		private State CurrentState;
		private FIFOQueue SavedBuffer;
		/// <summary>
		/// Used only in Local mode: every finished candle pushes both its high and its low, and the
		/// extremes of the queue become the local high and low.
		/// </summary>
		private FIFOQueue Buffer;

		private int MinTrade;
		private int MaxTrade;
		/// <summary>
		/// True when the High/Low combo is 0 (Daily), so extremes run for the whole day instead of
		/// over the lookback window.
		/// </summary>
		private bool ResetEOD;
		private int Period;
		private Color ColorBuy;
		private Color ColorSell;
		private int ThickBuy;
		private int ThickSell;

        Rectangle chartRect;

		//
		//  Those set in the XML definition
		//
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "DeltaD";
                header.Name = "Delta Divergence";
                header.ShortName = "DeltaD";
                header.CompiledType = typeof(Ind_DeltaDivergence);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Delta Divergence - looks for a discrepancy between delta (the difference of volume on bid vs ask) and price movement. \r\n"
				+ " At minimum or maximum (local or daily) check the bid/ask order delta, and if it is contrary to the price movement, show a buy or sell arrow.";
                header.ValueNames = new List<string> { "BuySell" };
                return header;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }
        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
        //
        public Ind_DeltaDivergence() : base()
        {
            // Set up all input parameters
            IndParamCollection list = new IndParamCollection();

            // Add standard params to panel
			IndComboItem[] Combo = new IndComboItem[2];
			Combo[0] = new IndComboItem(0, "Daily");
			Combo[1] = new IndComboItem(1, "Local");

			list.Add(IndParamDef.NewComboBoxParam(ID_HighLow, "High/Low", 0, Combo));
			// MinTrade of 0 filters nothing, because no volume is below 0. MaxTrade of 0 means no
			// upper limit, because the filter in DoCalcAndPlaceValue skips the upper test when it
			// is 0.
			list.Add(IndParamDef.NewIntegerSpinParam(ID_Lookback, "High/Low Period", 1, 1000000, 20, 1, "12345678"));
			list.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0, 1000000, 0, 100, "12345678", null));
			list.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0, 1000000, 0, 100, "12345678", null));
			list.Add(IndParamDef.NewColorThicknessParam(ID_ColorBuy, "Buy", new MTColor(1), 1, false));
			list.Add(IndParamDef.NewColorThicknessParam(ID_ColorSell, "Sell", new MTColor(2), 1, false));
            ParamDefinitions = list;
			ParamDefinitions[100002].HideParam = true; // Remove the v/z option from shared params
			ParamDefinitions[100003].HideParam = true;
            // Set up a few display parameters that cannot be changed in the XML definition
            HighlightFlag_ColorBarsAndShapes = true; // All colors in this set will have color bars
            ValueToShow = null;
            ColorForValueToShow = null;
			// Required because DoCalcAndPlaceValue classifies volume from the individual ticks in
			// VTicks.
			NeedsTickData = true;
        }
		/// <summary>
		/// One marker: Buy true is drawn as an up arrow at the candle low, Buy false as a down
		/// arrow at the candle high.
		/// </summary>
		private struct BuySellDot
		{
			public double xVal;
			public double yVal;
			public bool Buy;

			public BuySellDot(double _xval, double _yval, bool buy)
			{
				xVal = _xval;
				yVal = _yval;
				Buy = buy;
			}
		}

		/// <summary>
		/// Orders dots by xVal only, so the BinarySearch calls ignore yVal and Buy.
		/// </summary>
		private class BuySellDotComparer : IComparer<BuySellDot>
		{
			public int Compare(BuySellDot left, BuySellDot right)
			{
				return left.xVal.CompareTo(right.xVal);
			}
		}

		/// <summary>
		/// OffNum indexes PassedOffsets, PrevHigh and PrevLow hold the current extremes, and
		/// PrevTick is the last tick seen, whose bid and ask classify the next tick.
		/// </summary>
		private struct State
		{
			public int OffNum;
			public double PrevVol;
			public double PrevHigh;
			public double PrevLow;
			public TickQuote PrevTick;
		}

		private List<BuySellDot> dots = new List<BuySellDot>(); // holds all buy dots and sell dots
		private int arrowheight = 0;
		private double TopY = 0;
		private double BotY = 0;

        #region String functions
        /*------------------------------------------------------------------------------------------------*/
        public override string LongNameWithParams
        {
            get { return string.Format("{0}({1})", CurrentIndFileHeaderREF.Name, ParamsString()); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("{0}({1})", CurrentIndFileHeaderREF.ShortName, ParamsString()); }
        }

		public string Tradestring()
		{
			int min = ParamValues[ID_MinTrade].IntValue;
			int max = ParamValues[ID_MaxTrade].IntValue;

			// Examples: min 0 and max 500 give "<=500", min 100 and max 0 give ">=100", min 100
			// and max 500 give "100-500", and both zero give an empty string.
			if (min == 0 && max != 0) return string.Format("<={0}", max);
			else if (max == 0 && min != 0) return string.Format(">={0}", min);
			else if (max != 0 && min != 0) return string.Format("{0}-{1}", min, max);
			else return "";
		}
        /*------------------------------------------------------------------------------------------------*/
        public override string ParamsString(CultureInfo culture = null)
        {
			string tradestr = Tradestring();
			// Daily mode shows "D" and Local mode shows the lookback. For example, min 100, max 0
			// and Local with 20 give ">=100,20", while Daily with no trade limits gives just "D".
			string highlowstr = ParamValues[ID_HighLow].IntValue == 0 ? "D" : ParamValues[ID_Lookback].IntValue.ToString();

			if (string.IsNullOrEmpty(tradestr)) return highlowstr;
			else return string.Format("{0},{1}", tradestr, highlowstr);
        }
        #endregion
        /*------------------------------------------------------------------------------------------------*/
        protected override void SetValues()
        {
			MinTrade = ParamValues[ID_MinTrade].IntValue;
            MaxTrade = ParamValues[ID_MaxTrade].IntValue;
			ResetEOD = ParamValues[ID_HighLow].IntValue == 0;
			Period = ParamValues[ID_Lookback].IntValue;
			// Scans get plain black instead of a color from the chart's color set.
			ColorBuy = IsForScan ? Color.Black : ParamValues[ID_ColorBuy].ColorValue.GetColor(Parent.ColorSetID);
			ThickBuy = ParamValues[ID_ColorBuy].ExtraIntValue;
			ColorSell = IsForScan ? Color.Black : ParamValues[ID_ColorSell].ColorValue.GetColor(Parent.ColorSetID);
			ThickSell = ParamValues[ID_ColorSell].ExtraIntValue;
        }
        /*------------------------------------------------------------------------------------------------*/
        public override void ClearState()
        {
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
			CurrentState.PrevTick = default(TickQuote);
			// MinValue and MaxValue make the first candle of the series a new high and a new low
			// in Daily mode.
			CurrentState.PrevHigh = Double.MinValue;
			CurrentState.PrevLow = Double.MaxValue;
			// Both queues are sized from Period, so they use the lookback that SetValues last
			// read.
			Buffer = new FIFOQueue(Period);
			SavedBuffer = new FIFOQueue(Period);
			dots.Clear();
        }
        /*------------------------------------------------------------------------------------------------*/
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // Copies the saved contents into the existing Buffer, so Buffer and SavedBuffer remain
            // separate queues.
            SavedBuffer.CopyTo(Buffer);
        }
        /*------------------------------------------------------------------------------------------------*/
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
        }
        /*------------------------------------------------------------------------------------------------*/
        public override int BarsNeededForAccurateValue()
        {
			// Returns the lookback even in Daily mode, where the calculation does not use it.
			return ParamValues[ID_Lookback].IntValue; // High low period
        }
        /*------------------------------------------------------------------------------------------------*/
        //
        // NOTES:  xCoord is the actual location of the candle - they aren't sequential 0,1,2 etc.  candle numbers commence with 1,
        //         and are then spaced evenly depending on whether it's a short over night pause or weekend pause or maintenance break
        //          The calculating portions of the code will be working with candle indeces - i.e 0, 1, 2, 3
        //
		// event/prices Ask Bid
		//  Bid --> x   x x         down tick, hit the bid
		//  Ast -->     x


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (!onCandle) return; // the highlight happens on the end of bar

            //
            // Summarize the ticks on this bar
            //
            double sumVolume = 0;
			double sumBid = 0;
			double sumAsk = 0;
			// Non-intraday charts and charts without tick data produce no dots.
			if (Intraday)
			{
				if (VTicks == null) return;
				// add new day if needed
				while (CurrentState.OffNum < PassedOffsets.Length &&
					candle.Timestamp * 10000 >= PassedOffsets[CurrentState.OffNum].ChartTo)
				{
					// The enclosing loop moves OffNum past every session offset whose ChartTo the
					// candle timestamp, scaled by 10000, has reached, so several gaps can be
					// crossed in one candle.
					CurrentState.OffNum++;
					if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
					{
						// A new day restarts the daily extremes and empties the local window, so
						// the day's first candle is both a new high and a new low in Daily mode.
						CurrentState.PrevVol = 0;
						CurrentState.PrevHigh = Double.MinValue;
						CurrentState.PrevLow = Double.MaxValue;
						Buffer.Clear();
					}
					// Clearing the previous quote at each offset boundary stops the first tick
					// after a gap from being classified against the last quote of the earlier
					// session.
					CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
				}

				// figure out buy/sell volume
				TickQuote t = new TickQuote();
				bool newhigh = false;
				bool newlow = false;

				if (ResetEOD)
				{
					// The 0.000001 tolerance lets a high that merely equals the current extreme,
					// apart from rounding, still count as a new high.
					if (candle.High >= CurrentState.PrevHigh - 0.000001)
					{
						CurrentState.PrevHigh = candle.High;
						newhigh = true;
					}
					if (candle.Low <= CurrentState.PrevLow + 0.000001)
					{
						CurrentState.PrevLow = candle.Low;
						newlow = true;
					}
				}
				else
				{
					// The window includes this candle, so the candle is a new extreme when its
					// High equals the window maximum or its Low equals the window minimum.
					Buffer.Add(candle.High);
					Buffer.Add(candle.Low);
					double highest, lowest;
					Buffer.GetHighLow(out highest, out lowest);
					if (candle.High >= highest - 0.000001)
					{
						CurrentState.PrevHigh = highest;
						newhigh = true;
					}
					if (candle.Low <= lowest + 0.000001)
					{
						CurrentState.PrevLow = lowest;
						newlow = true;
					}
				}
				//
				// If the candle is a high or low (local or daily depending on settings), then calculate volume & buy/sell volume
				//
				if (newhigh || newlow)
				{
					// Ticks are only read for candles at a new extreme, so the bid and ask totals
					// stay zero for other candles.
					for (int candleIdx = candle.FirstCandleTick;
						candleIdx <= candle.LastCandleTick; candleIdx++)
					{
						t = VTicks[candleIdx];
						if (t.IsFilteredOrDeleted) continue; // Bid=Ask means below filter
						double vol = t.Volume;
						// Example with MinTrade 100 and MaxTrade 0: a 50-lot tick is skipped and a
						// 5000-lot tick is counted. A skipped tick still becomes PrevTick, so the
						// next tick is compared against the latest quote.
						if (vol < MinTrade || MaxTrade != 0 && vol > MaxTrade)
						{
							// Trade too small or too big
							CurrentState.PrevTick = t;
							continue;
						}
						sumVolume += vol;

						// A tick at or below the previous bid adds to sumBid, and one at or above
						// the previous ask adds to sumAsk. A previous quote with equal or zero
						// sides, as after a reset, adds to neither.
						if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask) // otherwise can't be an uptick or downtick - don't include in delta
						{
							if (CurrentState.PrevTick.Bid != 0 && t.Price <= CurrentState.PrevTick.Bid) sumBid += vol;
							if (CurrentState.PrevTick.Ask != 0 && t.Price >= CurrentState.PrevTick.Ask) sumAsk += vol;
						}
						CurrentState.PrevTick = t;
					}
				}

				//If you processed the tick data in chronological order, you can determine
				//the aggressor of each tick by looking at whether it crossed the bid or ask
				//when it hit the tap. Please see the following page on our web site.
				//         http://www.barchart.com/forum/viewtopic.php?t=613


				// final bar is still open - change bar or modify bar!
				if (dots.Count > 0 && dots[dots.Count - 1].xVal == xCoord)
				{
					// When the last dot is already at this xCoord, the same open bar is being
					// recalculated. The dot is rewritten with the current direction, or removed
					// when the divergence no longer holds. Both new extremes can be true in Daily
					// mode, and then the sell case is checked first.
					if (newhigh && sumBid > sumAsk)
					{
						// modify
						BuySellDot d = dots[dots.Count - 1];
						d.Buy = false;
						d.yVal = candle.High;
						dots[dots.Count - 1] = d;
					}
					else if (newlow && sumBid < sumAsk)
					{
						// modify
						BuySellDot d = dots[dots.Count - 1];
						d.Buy = true;
						d.yVal = candle.Low;
						dots[dots.Count - 1] = d;
					}
					else dots.RemoveAt(dots.Count - 1);
				}

				else
				{
					// Example: a new high with sumBid 1200 and sumAsk 800 adds a sell dot at
					// candle.High. A new low with more ask than bid volume adds a buy dot at
					// candle.Low.
					if (newhigh && sumBid > sumAsk)
					{
						dots.Add(new BuySellDot(xCoord, candle.High, false));
					}
					else if (newlow && sumBid < sumAsk)
					{
						dots.Add(new BuySellDot(xCoord, candle.Low, true));
					}
				}
			}
		}

        /*------------------------------------------------------------------------------------------------*/
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            // Returns 1 for a buy dot, -1 for a sell dot, 0 when no dot lies within 0.001 of
            // XCoord, and null when there are no dots.
            if (dots == null || dots.Count == 0) return null;
			TraceValue[] vals = new TraceValue[1];
			int idx = dots.BinarySearch(new BuySellDot(XCoord, 0, false), new BuySellDotComparer());
			if (idx<0)
			{
				// ~idx is the insertion point, clamped to the last index, and its neighbors are
				// checked within the same tolerance. Example: dots at 5 and 10 with XCoord 10.0004
				// give ~2, clamped to 1, which matches.
				idx = Math.Min(~idx, dots.Count - 1);
				if (Math.Abs(dots[idx].xVal - XCoord) < 0.001)
				{
				}
				else if (idx < dots.Count - 1 && Math.Abs(dots[idx + 1].xVal - XCoord) < 0.001) idx++;
				else if (idx > 0 && Math.Abs(dots[idx - 1].xVal - XCoord) < 0.001) idx--;
			}
			if (Math.Abs(dots[idx].xVal - XCoord) > 0.001) vals[0].value = 0.0;
			else vals[0].value = dots[idx].Buy ? 1 : -1; 
			return vals;
        }
        /*------------------------------------------------------------------------------------------------*/
        private int FindNewFirstPoint(double xMin)
        {
            // Finds the first dot with xVal at or after xMin, clamped to the last index. Example:
            // dots at 5, 10 and 15 with xMin 7 give ~1, so index 1. An empty list gives -1, which
            // is why the caller applies Math.Max.
            int dotIdx = dots.BinarySearch(new BuySellDot(xMin, 0.0, false), new BuySellDotComparer());
            if (dotIdx < 0) dotIdx = ~dotIdx;
            if (!(dotIdx < dots.Count)) dotIdx = dots.Count - 1;

            return dotIdx;
        }
        /*------------------------------------------------------------------------------------------------*/
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            int p=0;
            int c = 0;
            chartRect = CRect;
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;
            TopY = double.MinValue;
            BotY = double.MaxValue;
            //
            // Draws arrows above/below values depending on if Z-order is off or on
            //
            try
            {
                // Nothing is drawn when either of the shared boolean parameters 100001 or 100006
                // is set.
                if (ParamValues[100001].BooleanValue ||
                    ParamValues[100006].BooleanValue) return false;
                if (dots == null) return false;

                double drawLeft = XAxis.Minimum;
                double drawRight = XAxis.Maximum;

                p = FindNewFirstPoint(drawLeft);
				c = Math.Max(p, 0);
                while (c < dots.Count && dots[c].xVal <= drawRight)
                {
                    int xPos = XAxis.CalcXPosValue(dots[c].xVal);
                    // With ShouldInvert the price is negated before conversion to a pixel
                    // position.
                    int yPos = YAxis.CalcYPosValue(ShouldInvert ? -dots[c].yVal : dots[c].yVal);
                    TopY = Math.Max(ShouldInvert ? -dots[c].yVal : dots[c].yVal, TopY);
                    BotY = Math.Min(dots[c].yVal, BotY);
					int extra = dots[c].Buy ? ThickBuy : ThickSell;

                    // Normally a buy arrow points up from 2 pixels below the price and a sell
                    // arrow points down from 2 pixels above it. The inverted branch swaps the
                    // arrow directions.
                    if (!ShouldInvert)
                    {
                        if (dots[c].Buy)
                        {
							// Arrow size is 8 pixels plus the color's thickness. For example,
							// thickness 1 gives a 9-pixel arrow whose hit rectangle starts 4
							// pixels left of xPos, since 9 / 2 is integer division.
							int height = 8 + extra;
							arrowheight = height + 2;
                            DrawArrowUp(g, ColorBuy, xPos, yPos + 2, height, height);
                            // Each DetectRects entry covers the arrow just drawn, on the shape
                            // layer set above.
                            DetectRects.Add(new Rectangle(xPos - (height / 2), yPos + 2, height, height));
                        }
                        else if (!dots[c].Buy)
                        {
							int height = 8 + extra;
							arrowheight = height + 2;
                            DrawArrowDown(g, ColorSell, xPos, yPos - 2, height, height);
                            DetectRects.Add(new Rectangle(xPos - (height / 2), yPos - height - 2, height, height));
                        }
                    }
                    else
                    {
                        if (dots[c].Buy)
                        {
							int height = 8 + extra;
							arrowheight = height + 2;
                            DrawArrowDown(g, ColorBuy, xPos, yPos - 2, height, height);
                            DetectRects.Add(new Rectangle(xPos - (height / 2), yPos - height - 2, height, height));
                        }
                        else if (!dots[c].Buy)
                        {
							int height = 8 + extra;
							arrowheight = height + 2;
                            DrawArrowUp(g, ColorSell, xPos, yPos + 2, height, height);
                            DetectRects.Add(new Rectangle(xPos - (height / 2), yPos + 2, height, height));
                        }
                    }
                    c++;
                }
                g.Pen.Width = 1;
            }
            catch (Exception error)
            {
                // Drawing failures are logged with the dot index and count instead of being thrown
                // to the chart.
                MTErrorObj.ErrorTypes t = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities seve = MTErrorObj.Severities.High;
                MTErrorObj.Actions act = MTErrorObj.Actions.Log;
                MTErrorObj errorObj;
                string s = string.Format("DeltaD Draw: {0} | index={1}, dots.Count={2}", error.Message, c, dots.Count);
                errorObj = new MTErrorObj(t, seve, act, null, null, error,s);
                MTError.AddError(errorObj);
            }
            // Returns false on every path.
            return false;
        }
        /*------------------------------------------------------------------------------------------------*/
		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{

		}
		/*------------------------------------------------------------------------------------------------*/
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
			// Passes straight to BaseRecalculate with the same arguments.
			BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
