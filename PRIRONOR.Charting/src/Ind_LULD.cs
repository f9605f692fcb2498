/*
 * Computes limit-up/limit-down price bands for an intraday chart from tick data and plots them as
 * three line series: upper band, lower band and reference price. For each candle,
 * DoCalcAndPlaceValue consumes the ticks it has not yet seen and keeps a reference price and a
 * queue of recent prices. After a five-minute ramp it moves the reference to the queue average
 * once per 30-second step, but only when the average has drifted 1% or more. It then picks a band
 * percentage from the previous close, the symbol's tier and whether the tick is in the session's
 * last 25 minutes. The tick cursor, offset index, queue and reference carry over from candle to
 * candle until ClearState resets them. When FromEncapsulated is set, the bands go to TopValue and
 * BotValue instead of the series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using Steema.TeeChart.Drawing;
using System.Globalization;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_LULD : Indicator 
	{
		/// <summary>
		/// Parameter IDs. The three colour/style IDs also serve as ColorForValueToShow entries in
		/// Recalculate.
		/// </summary>
		public const int ID_ShowRef = 1;
        public const int ID_ColorThickUp = 100200;
        public const int ID_ColorThickDown = 100201;
        public const int ID_ColorThickRef = 100202;

        private State SavedState, CurrentState;
		/// <summary>
		/// Length in seconds of the step at which the reference price may move. It is multiplied by
		/// 10,000,000 to get 100-ns ticks, so 30 gives steps of 300,000,000 ticks.
		/// </summary>
		int RecalcSec = 30;
		/// <summary>
		/// Accumulates board-lot prices with their quote times. Its Average, rounded to cents,
		/// becomes the candidate reference price.
		/// </summary>
		TimePeriodQueue Queue = new TimePeriodQueue(300, TimePeriodType.seconds, 0);
        /// <summary>
        /// Index into VTicks of the last tick consumed. It is -1 after ClearState and 0 at the
        /// start of each new day, and ticks at or below it are never counted twice.
        /// </summary>
        int lastTickAdded = -1;
        /// <summary>
        /// Timestamp and x position of the previous candle, used to detect the large x gaps where a
        /// break point is inserted.
        /// </summary>
        public long PrevTimestamp = 0;
        public double PrevXCoord = 0;
        Steema.TeeChart.Styles.FastLine UpSeries;
        Steema.TeeChart.Styles.FastLine DownSeries;
        Steema.TeeChart.Styles.FastLine RefSeries;
        bool showRef;
		/// <summary>
		/// Index into PassedOffsets of the offset the current candle belongs to. It only moves
		/// forward during a pass.
		/// </summary>
		int OffNum = 0;
		double ReferencePrice = 0;
		/// <summary>
		/// Durations in 100-ns ticks, each less 100 ticks. For example, 5 min is 3,000,000,000 -
		/// 100 = 2,999,999,900 ticks.
		/// </summary>
		long First15 = (15 * 60L * 10000000L) - 100L;
		long First5min = (5 * 60L * 10000000L) - 100L;
		long Last25 = (25 * 60L * 10000000L) - 100L;
		/// <summary>
		/// Quote time of the first counted tick since the last offset change. The five-minute ramp
		/// is measured from the later of this and the session start.
		/// </summary>
		long RefTime = 0;
		/// <summary>
		/// Number of the last 30-second step at which TopValue/BotValue were handled in
		/// encapsulated mode.
		/// </summary>
		long LastUpdate30SecInc = 0;
		/// <summary>
		/// Number of the last RecalcSec step, counted from RatchetBase, at which the reference
		/// price was checked against the queue average.
		/// </summary>
		long LastRatchet = 0;

		/// <summary>
		/// LastTick is the last tick visited, even a filtered one. LastValidTick is the last
		/// board-lot tick that entered the queue.
		/// </summary>
		private PRIRONOR.StoredData.TickQuote LastTick;
		private PRIRONOR.StoredData.TickQuote LastValidTick;
		/// <summary>
		/// -1 until an offset supplies DayClose or the last tick's price is used as a fallback.
		/// </summary>
		private double PrevClose = -1;
		/// <summary>
		/// Fixed origin, midnight ten days before the synced UTC date, so that step numbers
		/// computed from different ticks share one grid.
		/// </summary>
		private DateTime RatchetBase = PRIRONOR.Shared.MTUtil.UtcNowSynced.Date.AddDays(-10);
		/// <summary>
		/// Band values published for encapsulated use and zeroed outside the regular session.
		/// </summary>
		public double TopValue = 0;
		public double BotValue = 0;
		/// <summary>
		/// When true, nothing is styled or drawn and results are only written to TopValue/BotValue.
		/// </summary>
		public bool FromEncapsulated = false;

        /// <summary>
        /// Host metadata. The three ValueNames follow the same order as the series added in the
        /// constructor.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeaderTemp = new IndFileHeader();
				IndFileHeaderTemp.ID = "LULD";
				IndFileHeaderTemp.Name = "Limit Up/Down";
				IndFileHeaderTemp.ShortName = "LULD";
				IndFileHeaderTemp.CompiledType = typeof(Ind_LULD);
				IndFileHeaderTemp.Version = new Version(1,0,0,0);
				IndFileHeaderTemp.Description = "Limit Up/Limit Down - FINRA halt levels";
				IndFileHeaderTemp.MoreInfoURL = "http://www.luldplan.com/";
				IndFileHeaderTemp.ValueNames = new List<string>{"Up", "Down", "Ref Price"};

				return IndFileHeaderTemp;
			}
		}
		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain;}}
		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }

		/// <summary>
		/// Declares one checkbox and three colour/style parameters, and three line series indexed 0
		/// = Up, 1 = Down, 2 = Ref. NeedsTickData is set because the bands are built from VTicks,
		/// not from candle prices.
		/// </summary>
		public Ind_LULD()
		{
			if (MTUtil._getLUIDSymbols != null)
				MTUtil._getLUIDSymbols();

			IndParamCollection NewParamDefinitions = new IndParamCollection();

			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowRef, "Show Ref. Price", 0, false));
            NewParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickUp, "Up", MTUtil.MTEmptyColor, 0, DashStyle.Solid, false));
            NewParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickDown, "Down", MTUtil.MTEmptyColor, 0, DashStyle.Solid, false));
            NewParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickRef, "Ref Price", MTUtil.MTEmptyColor, 0, DashStyle.Solid, false));
            base.ParamDefinitions = NewParamDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[3];
			ColorForValueToShow = new int[3];
			NeedsTickData = true;

		}

		public override string LongNameWithParams
		{
			get { return "LULD";}
		}

		public override string ShortNameWithParams
		{
			get { return "LULD";}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			return "";
		}

		/// <summary>
		/// Caches showRef and the three FastLine series. ShowZeros is turned off on all of them,
		/// and the gap handling in DoCalcAndPlaceValue writes 0 values at gap midpoints.
		/// </summary>
		protected override void SetValues()
		{
			showRef = ParamValues[ID_ShowRef].IntValue != 0;
			UpSeries = (Steema.TeeChart.Styles.FastLine)base.PassedSeries[0];
            UpSeries.ShowZeros = false;
			DownSeries = (Steema.TeeChart.Styles.FastLine)base.PassedSeries[1];
            DownSeries.ShowZeros = false;
			RefSeries = (Steema.TeeChart.Styles.FastLine)base.PassedSeries[2];
            RefSeries.ShowZeros = false;
            RefSeries.HiddenByIndividualIndicator = !showRef;

            if (!FromEncapsulated)
            {
                SetColorThicknessStyle(UpSeries, ID_ColorThickUp, false);
                SetColorThicknessStyle(DownSeries, ID_ColorThickDown, false);
                SetColorThicknessStyle(RefSeries, ID_ColorThickRef, false);
            }
        }

		/// <summary>
		/// Rewinds every cursor and running value so the next full pass starts again from the first
		/// offset and tick. RatchetBase is recomputed from the current synced date.
		/// </summary>
		public override void ClearState()
		{
			Queue.Clear();
            lastTickAdded = -1;
            OffNum = 0;
			ReferencePrice = 0;
			PrevClose = -1;
			LastValidTick = default;
			LastRatchet = 0;
			LastUpdate30SecInc = 0;
			PrevXCoord = 0;	
			PrevTimestamp = 0;
			RefTime = 0;
			RatchetBase = MTUtil.UtcNowSynced.Date.AddDays(-10);
		}

		protected override void RestoreState ()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState ()
		{
			SavedState = CurrentState;
		}

		/// <summary>
		/// Bands depend only on ticks, so no warm-up bars are requested.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return 0;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			// Positions that are not on a candle produce no point, and seriesIndex is stepped back
			// by one.
			if (!onCandle)
			{
				seriesIndex--;
				return;
			}

			// Quote time of the last counted tick in this candle. It stays 0 when none was
			// counted, and it drives the 30-second step in encapsulated mode.
			long ts = 0;

			if (Intraday)
			{
				// Intraday we insert extra points at the beginning and end of every day, as the date gap continuation cannot work properly with the small flat lines

				bool InsertBreak = false;
				if (FromEncapsulated == false && PassedSeries != null && PassedSeries[0] != null)
                    {
					// Inserts a 0 point on each series midway across large x jumps. Example:
					// PrevXCoord 1,000,000 and xCoord 1,400,000 are 400,000 apart, which is at
					// least 290,000, so zeros go at 1,200,000.
					if ((PrevXCoord > 0) && (xCoord > 1000000))
					if (PrevTimestamp != candle.Timestamp)
						if (Math.Abs(PrevXCoord - xCoord) >= 290000)
						{

							SetLinePoint(UpSeries, (PrevXCoord + xCoord) / 2, 0);
							SetLinePoint(DownSeries, (PrevXCoord + xCoord) / 2, 0);
							SetLinePoint(RefSeries, (PrevXCoord + xCoord) / 2, 0);
							seriesIndex ++;
							InsertBreak = true;

						}
				}

				// Updated before the VTicks check, so gap detection still tracks candles when no
				// ticks exist.
				PrevTimestamp = candle.Timestamp;
				PrevXCoord = xCoord;

                // If we have changed days, reset the queue at the start of a new day
				if (VTicks == null)
					return;
					
				// Advances through offsets whose ChartTo the candle (scaled by 10,000) has
				// reached. Each step takes that offset's DayClose as PrevClose and clears the
				// reference. Entering a StartDay offset restarts the tick cursor and empties the
				// queue.
				while ((OffNum < PassedOffsets.Length - 1) && (candle.Timestamp*10000L >= PassedOffsets[OffNum].ChartTo))
				{
					PrevClose = PassedOffsets[OffNum].DayClose;
					ReferencePrice = 0.0;
					RefTime = 0;
					OffNum ++;
					if ((OffNum < PassedOffsets.Length) && PassedOffsets[OffNum].StartDay)
					{
						lastTickAdded = 0; 
						Queue.Clear();
					}
				}

				// The loop above stops at the last offset, so a candle at or past its end is
				// taken as part of it.
				TimeOffset Off = PassedOffsets[OffNum];

				TickQuote LastDebug = new TickQuote();
				// Starts one past the last consumed tick but not before the candle's first tick,
				// and never past its last tick. Example: first 100, lastTickAdded 120, last 150
				// gives a start of 121.
				int Start = Math.Max(candle.FirstCandleTick, lastTickAdded + 1);
                Start = Math.Min(Start, candle.LastCandleTick);
				if (lastTickAdded >= VTicks.Count)
					lastTickAdded = VTicks.Count - 1;
				LastDebug = VTicks[Math.Max(lastTickAdded, 0)];
				double QueueAverageFirst = 0.0;
				long LFirst = 0;

				for (int i = Start; i <= candle.LastCandleTick; i++)
				{
					if (i <= lastTickAdded)
                    {
						continue;
                    }
					
					lastTickAdded = (int)i;
					LastDebug = VTicks[i];
					LastTick = LastDebug;
					// Filtered or deleted ticks, zero-volume ticks and ticks outside the original
					// session still move the cursor but affect no price state.
					if (!LastDebug.IsFilteredOrDeleted)
                    {
                        if (LastDebug.Volume == 0)
                            continue;

                        ts = LastDebug.QuoteTimeTicks;

                        if (LastDebug.QuoteTimeTicks < Off.OrigSessionStart || LastDebug.QuoteTimeTicks > Off.OrigSessionEnd)
							continue;

						// The first counted tick after a reset seeds the reference. This includes
						// an odd lot.
						if (ReferencePrice == 0)
							ReferencePrice = LastDebug.Price;

						if (QueueAverageFirst == 0)
                        {
							QueueAverageFirst = LastDebug.Price;
							LFirst = LastDebug.QuoteTimeTicks;
                        }

						// Odd lots never enter the queue or become LastValidTick.
						if (LastDebug.IsOddLot(0) == false)
                        {
							LastValidTick = LastDebug;
							Queue.Add(LastDebug.Price, LastDebug.QuoteTime);
                        }

						// If we have more than 4 min between ticks, restart the queue
						double TimeBetweenTicks = (Queue.Newest - Queue.Penultimate).TotalSeconds;
						// A gap between the queue's two newest entries of 245 to 617 seconds
						// restarts the queue and the reference at this tick. For example, 300 s
						// resets them, while 700 s does not.
						if (TimeBetweenTicks > 4 * 60 + 5 && TimeBetweenTicks <= 10 * 60 + 17)
                        {
							Queue.Clear();
							Queue.Add(LastDebug.Price, LastDebug.QuoteTime);
							ReferencePrice = LastDebug.Price;
						}

						if (RefTime == 0)
							RefTime = LastDebug.QuoteTimeTicks;
					}
				}

				if (Queue == null)
					return;
			
				double QueueAverage = Queue.Average;

				// True while the last tick is within five minutes of the later of the session
				// start and RefTime. During this ramp the reference is never moved to the queue
				// average.
				bool Ramp5Min = LastTick.QuoteTimeTicks < (Math.Max(Off.OrigSessionStart, RefTime) + First5min);

				QueueAverage = Math.Round(QueueAverage, 2);

				// No counted tick since the last reset, so nothing is plotted for this candle.
				if (ReferencePrice == 0)
				{
					return; // nothing to do here
				}

				if (!Ramp5Min)
                {
					// Step number = (LastValidTick time − RatchetBase) / 300,000,000. On each new
					// step the reference moves to the queue average only if they differ by at
					// least 1%. Example: a reference of 10.00 with an average of 10.12 (1.2%)
					// becomes 10.12, while an average of 10.05 leaves it unchanged.
					if ((((LastValidTick.QuoteTimeTicks - RatchetBase.Ticks)/ (long)(RecalcSec * 10000000L) != LastRatchet) ))
                    {

						if (Math.Abs(QueueAverage - ReferencePrice) / ReferencePrice >= 0.01)
							ReferencePrice = QueueAverage;
						LastRatchet = (LastValidTick.QuoteTimeTicks - RatchetBase.Ticks)/ (long)(RecalcSec * 10000000L);
					}
					
                }

				double Percent = 0;
				// True when the last tick is later than 25 minutes before the original session
				// end.
				bool AtLast25Min = LastTick.QuoteTimeTicks > (Off.OrigSessionEnd - Last25);

				// So we can compare with pre-market values early
				if (PrevClose <= 0)
					PrevClose = LastTick.Price;

				// Do new LU/LD
                // Changes made 4/1/2020, see https://www.nyse.com/publicdocs/nyse/markets/nyse/Phase_1_Circuit_Breaker_Fact_Sheet_20191104.v3.pdf

                if (PassedSym.IsLULDTier1)
                {
                    // Tier 1: above 3.00 gives 5%, or 10% late in the session. From 0.75 to 3.00
                    // gives 20%/40%. Below 0.75 gives 75%/150%.
                    if (PrevClose > 3.0)
                    {
                        if (AtLast25Min)
                            Percent = 10;
                        else
                            Percent = 5;
                    }
                    else if (PrevClose >= 0.75)
                    {
                        if (AtLast25Min)
                            Percent = 40;
                        else
                            Percent = 20;
                    }
                    else
                    {
                        if (AtLast25Min)
                            Percent = 150;
                        else
                            Percent = 75;
                    }


                }
                else
                {
                        // Other tiers above 3.00 stay at 10% for the whole session. The lower
                        // price ranges match tier 1.
                        if (PrevClose > 3.0)
                        {
                            Percent = 10;
                        }
                        else if (PrevClose >= 0.75)
                        {
                            if (AtLast25Min)
                                Percent = 40;
                            else
                                Percent = 20;
                        }
                        else
                        {
                            if (AtLast25Min)
                                Percent = 150;
                            else
                                Percent = 75;
                        }

                }

				double ResultTop = 0;

				double RefLastValid = ReferencePrice;
				double ResultBottom = 0;

				// Percents below 75 scale the reference: a reference of 50 at 5% gives
				// 52.50/47.50. At 75% the band is the smaller of 75% and 0.15: a reference of 0.50
				// has a distance of 0.375, so the band is 0.65/0.35.
				if (Percent < 75)
				{
					ResultTop = ReferencePrice * (100 + Percent) / 100;
					ResultBottom = ReferencePrice * (100 - Percent) / 100;
				}
				else if (Percent == 75)
                {
					double Dist = ReferencePrice * Percent / 100;
					if (Dist > 0.15)
                    {
						ResultTop = ReferencePrice + 0.15;
						ResultBottom = ReferencePrice - 0.15;
                    }
					else
                    {
						ResultTop = ReferencePrice * (100 + Percent) / 100;
						ResultBottom = ReferencePrice * (100 - Percent) / 100;
					}
				}
				else if (Percent == 150)
				{
					// At 150% the band is ±0.30 when 150% of the reference exceeds 0.30. Otherwise
					// the top is 2.5 × reference and the bottom is 0. For example, a reference of
					// 0.10 gives 0.25/0.
					double Dist = ReferencePrice * Percent / 100;
					if (Dist > 0.3)
					{
						ResultTop = ReferencePrice + 0.3;
						ResultBottom = ReferencePrice - 0.3;
					}
					else
					{
						ResultTop = ReferencePrice * (100 + Percent) / 100;
						ResultBottom = 0;
					}
				}
				
				ResultTop = Math.Round(ResultTop, 2);
				ResultBottom = Math.Round(ResultBottom, 2);
				if (FromEncapsulated == false && PassedSeries != null && PassedSeries[0] != null)
				{
					// After a gap break, an extra point at xCoord − interval before the candle and
					// one at xCoord + interval/3 after it are written. Each advances seriesIndex.
					if (InsertBreak)
					{
						SetLinePoint(UpSeries, xCoord - interval, ResultTop);
						SetLinePoint(DownSeries, xCoord - interval, ResultBottom);
						SetLinePoint(RefSeries, xCoord - interval, RefLastValid);
						seriesIndex ++;
					}

					SetLinePoint(UpSeries, xCoord, ResultTop);
					SetLinePoint(DownSeries, xCoord, ResultBottom);
					SetLinePoint(RefSeries, xCoord, RefLastValid);
					if (InsertBreak)
					{
						SetLinePoint(UpSeries, xCoord + (interval / 3), ResultTop);
						SetLinePoint(DownSeries, xCoord + (interval / 3), ResultBottom);
						SetLinePoint(RefSeries, xCoord +  (interval / 3), RefLastValid);
						seriesIndex ++;
					}
				}
				else
				{
					// Encapsulated mode updates TopValue/BotValue only when the 30-second step of
					// ts changes. It zeros them for candles before the last offset's unadjusted
					// session start or at or after its end.
					long CurLU30SecInc = ts / (long)(RecalcSec * 10000000L);
					if (LastUpdate30SecInc != CurLU30SecInc)
					{
						if (candle.Timestamp*10000L < PassedOffsets[PassedOffsets.Length - 1].OrigSessionStartUnadjusted)
                        {
							TopValue = 0;
							BotValue= 0;

						}

						else if (candle.Timestamp * 10000L >= PassedOffsets[PassedOffsets.Length - 1].OrigSessionEndUnadjusted)
						{
							TopValue = 0;
							BotValue = 0;
						}
						else
                        {
							TopValue = ResultTop;
							BotValue = ResultBottom;
						}

					}
					LastUpdate30SecInc = CurLU30SecInc;
				}

			}

		}

		/// <summary>
		/// Null inputs zero every output. Otherwise the base pass runs, then each series' last Y
		/// value is copied for display. The reference slot holds double.MinValue when showRef is
		/// off.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			if (candles == null || series == null)
			{
				ValueToShow[0] = 0;
				ValueToShow[1] = 0;
				ValueToShow[2] = 0;
				TopValue = 0;
				BotValue = 0;
				return;
			}

			BaseRecalculate (candles, interval, series, FullRecalc);

			if (FromEncapsulated == false)
			{
				if (series.Count > 0 && series[0].Count > 0)
					ValueToShow[0] = series[0].YValues[series[0].Count - 1];
				else
					ValueToShow[0] = 0;

				ColorForValueToShow[0] = ID_ColorThickUp;

				if (series.Count > 1 && series[1].Count > 0)
					ValueToShow[1] = series[1].YValues[series[1].Count - 1];
				else
					ValueToShow[1] = 0;

				ColorForValueToShow[1] = ID_ColorThickDown;

				if (showRef == true)
				{
					if (series.Count > 2 && series[2].Count > 0)
						ValueToShow[2] = series[2].YValues[series[2].Count - 1];
					else
						ValueToShow[2] = 0;

					ColorForValueToShow[2] = ID_ColorThickRef;
				}
				else
				{
					ValueToShow[2] = double.MinValue;

					ColorForValueToShow[2] = ID_ColorThickRef;
				}
			}

		}

		/// <summary>
		/// Snapshot copied by SaveState/RestoreState.
		/// </summary>
		private struct State
		{
			public long PrevTimestamp;
        }
    }
}
