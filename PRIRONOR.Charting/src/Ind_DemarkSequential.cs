/*
 * Marks buy and sell setup and countdown sequences on a price chart and draws each step as a small
 * number beside its candle. The base indicator feeds one candle at a time into DoCalcAndPlaceValue
 * (Recalculate hands the work to BaseRecalculate). That method keeps five-bar close, high and low
 * buffers and a State struct of counters and range bounds. It appends numbered entries to four
 * lists: buy setup, buy countdown, sell setup and sell countdown. GetTraceValues reads those lists
 * back by x coordinate, and DrawCustomAfterSeries renders them as text and records one hit
 * rectangle per label. SaveState and RestoreState copy the buffers and State so that part of the
 * calculation can be rolled back and rerun.
 */
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Drawing;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_DemarkSequential : Indicator
	{
		public const int ID_Combo = 1;
		public const int ID_Placeholder = 5;
		public const int ID_ColorBuySetup = 100200;
		public const int ID_ColorBuyCount = 100201;
		public const int ID_ColorSellSetup = 100202;
		public const int ID_ColorSellCount = 100203;


		/// <summary>
		/// Working counters and range bounds. For each In* counter, -1 means inactive. A setup
		/// counts 1 to 9. A countdown is armed at 0 and then counts upward. The *Last fields grow
		/// with the setup now in progress. The fields without Last hold the range of the setup that
		/// armed the current countdown.
		/// </summary>
		struct State { public int InBuySetup; public int InSellSetup; public int InBuyCount; public int InSellCount; public double TDSTBuySetupHighLast; public double TDSTBuySetupLowLast; public double TDSTSellSetupLowLast; public double TDSTSellSetupHighLast; public double TDSTBuySetupHigh; public double TDSTBuySetupLow; public double TDSTSellSetupLow; public double TDSTSellSetupHigh; }


		/// <summary>
		/// Rolling five-entry windows of close, high and low; the setup tests compare the newest
		/// entry against the one four bars back.
		/// </summary>
		FIFOQueue BufferClose;
		FIFOQueue BufferHigh;
		FIFOQueue BufferLow;
		/// <summary>
		/// Snapshot copies of the three buffers and of CurrentState, written by SaveState and read
		/// back by RestoreState.
		/// </summary>
		FIFOQueue SavedBufferClose;
		FIFOQueue SavedBufferHigh;
		FIFOQueue SavedBufferLow;

		State SavedState;
		State CurrentState;
		bool DoCombo;

		/// <summary>
		/// The four ValueNames follow the same order GetTraceValues uses: buy countdown, buy setup,
		/// sell countdown, sell setup.
		/// </summary>
		public static new IndFileHeader CurrentIndFileHeaderREF =>
			new IndFileHeader {
				ID = "DMSeq",
				Name = "DM Sequential",
				ShortName = "DMSeq",
				Description = "DM Sequential - by Tom DeMark",
				MoreInfoURL = @"http://technical-notes.example/demark-sequential.html",
				CompiledType = typeof(Ind_DemarkSequential),
				Version = new Version(1, 0, 0, 0),
				CanBeUsedInPaintbar = true,
				ValueNames = new List<string> { "BuyCountdown", "BuySetup", "SellCountdown", "SellSetup" }
			};


		public static new IndicatorShowType ShowTypeREF => IndicatorShowType.OnlyOnMain;
		public override int GetParamEditorNumColumns() {
			return 4;
		}

		/// <summary>
		/// One label to draw. ycoord is the candle high for buy entries and the candle low for sell
		/// entries. seq is the step number, and it is made negative to mark a qualified 9 or a
		/// terminated 13+. candlenum indexes PassedCandles.
		/// </summary>
		struct SeqValueStruct
		{
			public SeqValueStruct(double x, double y, int s, int cn) {
				xcoord = x; ycoord = y; seq = s; candlenum = cn;
			}

			public double xcoord; public double ycoord; public int seq; public int candlenum;
		}

		/// <summary>
		/// Entries are appended in bar order, so each list stays sorted by xcoord, which the binary
		/// searches rely on.
		/// </summary>
		List<SeqValueStruct> BuySetup = new List<SeqValueStruct>();
		List<SeqValueStruct> SellSetup = new List<SeqValueStruct>();
		List<SeqValueStruct> BuyCount = new List<SeqValueStruct>();
		List<SeqValueStruct> SellCount = new List<SeqValueStruct>();
		/// <summary>
		/// Saved on every DoCalcAndPlaceValue call so that RunBuyCountdown and RunSellCountdown can
		/// choose which x value to store.
		/// </summary>
		double CurrentXCoord = 0;


		public Ind_DemarkSequential()
		{
			IndParamCollection ipd = new IndParamCollection();

			// The combo checkbox plus three placeholders make four entries, matching the four
			// columns GetParamEditorNumColumns reports, ahead of the four color parameters.
			ipd.Add(IndParamDef.NewCheckBoxParam(ID_Combo, "Combo", 0));
			ipd.Add(IndParamDef.NewMiscParam(ID_Placeholder, 80));
			ipd.Add(IndParamDef.NewMiscParam(ID_Placeholder, 80));
			ipd.Add(IndParamDef.NewMiscParam(ID_Placeholder, 80));
			ipd.Add(IndParamDef.NewColorParam(ID_ColorBuySetup, "Buy Setup", new MTColor(1), false));
			ipd.Add(IndParamDef.NewColorParam(ID_ColorBuyCount, "Buy Countdown", new MTColor(8), false));
			ipd.Add(IndParamDef.NewColorParam(ID_ColorSellSetup, "Sell Setup", new MTColor(2), false));
			ipd.Add(IndParamDef.NewColorParam(ID_ColorSellCount, "Sell Countdown", new MTColor(8), false));

			NeverRecalcsCurrent = true;
			ParamDefinitions = ipd;

			this.ValueToShow = null;
			this.ColorForValueToShow = null;

			// always hide these params
			this.ParamDefinitions[100002].HideParam = true;
			this.ParamDefinitions[100003].HideParam = true;
		}


		public override string LongNameWithParams {
			get { return string.Format("{0}", CurrentIndFileHeaderREF.Name); }
		}
		public override string ShortNameWithParams {
			get { return string.Format("DMSeq"); }
		}
		public override string ParamsString(CultureInfo culture = null) {
			return "";
		}

		protected override void SetValues() {
			// when using values, DO NOT store them in local copies. EG: "int i;  SetValues() { i=paramvalues[1].value } then i could be destroyed

			this.DoCombo = ParamValues[ID_Combo].IntValue != 0;
		}












		// Core Functions


		public override void ClearState() {
			// Each buffer holds five entries, the bar itself plus the four before it, which is the
			// depth the setup comparisons need.
			this.BufferClose = new FIFOQueue(5);
			this.BufferHigh = new FIFOQueue(5);
			this.BufferLow = new FIFOQueue(5);
			this.SavedBufferClose = new FIFOQueue(5);
			this.SavedBufferHigh = new FIFOQueue(5);
			this.SavedBufferLow = new FIFOQueue(5);
			this.BuySetup.Clear();
			this.SellSetup.Clear();
			this.BuyCount.Clear();
			this.SellCount.Clear();

			// Only the counters are reset to -1. All four sequences start inactive until a price
			// flip begins a setup.
			this.CurrentState.InBuySetup = -1;
			this.CurrentState.InBuyCount = -1;
			this.CurrentState.InSellSetup = -1;
			this.CurrentState.InSellCount = -1;
		}

		protected override void RestoreState() {
			// The lists of drawn entries are not part of the snapshot; only the buffers and the
			// State struct are restored.
			SavedBufferClose.CopyTo(BufferClose);
			SavedBufferHigh.CopyTo(BufferHigh);
			SavedBufferLow.CopyTo(BufferLow);
			this.CurrentState = this.SavedState;
		}

		protected override void SaveState() {
			BufferClose.CopyTo(SavedBufferClose);
			BufferHigh.CopyTo(SavedBufferHigh);
			BufferLow.CopyTo(SavedBufferLow);
			// State is a struct, so this assignment copies every counter and range field instead
			// of sharing a reference.
			this.SavedState = this.CurrentState;
		}






		/// <summary>
		/// Replays countdown rules over a span of already seen candles, so it needs startcandlenum
		/// of at least 2 for the p2 lookup. A candle counts when its close is at or below the low
		/// two bars earlier, its low is at or below the prior low, and its close is below the prior
		/// close. After the first count, the close must also be below the close of the last counted
		/// candle.
		/// </summary>
		void RunBuyCountdown(int startcandlenum, int endcandlenum) {
			for (int i = startcandlenum; i <= endcandlenum; i++) {
				ChartCandle c = PassedCandles[i];
				ChartCandle p1 = PassedCandles[i - 1];
				ChartCandle p2 = PassedCandles[i - 2];

				if ((c.Close <= p2.Low) && (c.Low <= p1.Low) && (c.Close < p1.Close)) {
					if ((CurrentState.InBuyCount == 0) || ( // allow 0 to be changed
						(CurrentState.InBuyCount > 0) &&
						(c.Close < PassedCandles[BuyCount[BuyCount.Count - 1].candlenum].Close)
					)) {
						// inc count and store value
						CurrentState.InBuyCount++;
						// The stored x is the candle number when CurrentXCoord is below the
						// 10000000 threshold, and otherwise the timestamp.
						BuyCount.Add(new SeqValueStruct(CurrentXCoord < 10000000 ? c.candlenum : c.Timestamp, c.High, CurrentState.InBuyCount, i));
						SetXClipPoint = c.Timestamp;
					}
				}
			}
		}

		/// <summary>
		/// Mirror of RunBuyCountdown for sells: higher close than the high two bars back, higher
		/// high than the prior bar, and each counted close above the last counted close.
		/// </summary>
		void RunSellCountdown(int startcandlenum, int endcandlenum) {
			for (int i = startcandlenum; i <= endcandlenum; i++) {
				ChartCandle c = PassedCandles[i];
				ChartCandle p1 = PassedCandles[i - 1];
				ChartCandle p2 = PassedCandles[i - 2];

				if ((c.Close >= p2.High) && (c.High >= p1.High) && (c.Close > p1.Close)) {
					if ((CurrentState.InSellCount == 0) || ( // allow 0 to be changed
						(CurrentState.InSellCount > 0) &&
						(c.Close > PassedCandles[SellCount[SellCount.Count - 1].candlenum].Close)
					)) {
						// inc count and store value
						CurrentState.InSellCount++;
						SellCount.Add(new SeqValueStruct(CurrentXCoord < 10000000 ? c.candlenum : c.Timestamp, c.Low, CurrentState.InSellCount, i));
						SetXClipPoint = c.Timestamp;
					}
				}
			}
		}


		public override int BarsNeededForAccurateValue() {
			return 30;
		}


		// to run all the preprocessing, just call base.BaseRecalculate(candles, interval, series, FullRecalc);
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
			// Kept so that countdown replays triggered later in this call can choose their x
			// value.
			this.CurrentXCoord = xCoord;

			double curC = candle.Close;
			double curH = candle.High;
			double curL = candle.Low;
			// Read before the current candle is added, so prevC is the prior close and prev4C is
			// the close four bars before that.
			double prevC = this.BufferClose.Last;
			double prev4C = this.BufferClose.First;

			this.BufferClose.Add(candle.Close);
			this.BufferHigh.Add(candle.High);
			this.BufferLow.Add(candle.Low);

			// Nothing is evaluated until five bars are buffered, because every comparison below
			// reaches four bars back.
			if (this.BufferClose.Count < 5)
				return;

			// buy or sell setup with the start of count
			double bc4 = this.BufferClose.Last;
			double bc1 = this.BufferClose.First;
			// A buy setup starts on a price flip: this close is below the close four bars back,
			// while the prior close was above its own four-bar-back close. Example with closes 10,
			// 12, 13, 14, 11, 9: 11 > 10 and 9 < 12, so a buy setup starts on the bar closing at
			// 9.
			bool noB = bc4 < bc1 && prevC > prev4C;
			bool noS = bc4 > bc1 && prevC < prev4C;


			if ((CurrentState.InBuySetup < 1) && noB) {
				CurrentState.InBuySetup = 1;
				BuySetup.Add(new SeqValueStruct(xCoord, candle.High, 1, candle.candlenum));
				SetXClipPoint = xCoord;
				// The range of the new setup begins with this bar and the bar before it, taken
				// from the slot just before the newest entry.
				CurrentState.TDSTBuySetupHighLast = Math.Max(candle.High, BufferHigh[BufferHigh.Count - 2]);
				CurrentState.TDSTBuySetupLowLast = Math.Min(candle.Low, BufferLow[BufferLow.Count - 2]);
			}
			if ((CurrentState.InSellSetup < 1) && noS) {
				CurrentState.InSellSetup = 1;
				SellSetup.Add(new SeqValueStruct(xCoord, candle.Low, 1, candle.candlenum));
				SetXClipPoint = xCoord;
				CurrentState.TDSTSellSetupLowLast = Math.Min(candle.Low, BufferLow[BufferLow.Count - 2]);
				CurrentState.TDSTSellSetupHighLast = Math.Max(candle.High, BufferHigh[BufferHigh.Count - 2]);
			}

			// process setups
			if ((CurrentState.InBuySetup >= 1) && (BuySetup[BuySetup.Count - 1].xcoord != xCoord)) {
				if (bc4 < bc1) {
					CurrentState.InBuySetup++;
					BuySetup.Add(new SeqValueStruct(xCoord, candle.High, CurrentState.InBuySetup, candle.candlenum));
					SetXClipPoint = xCoord;
					CurrentState.TDSTBuySetupHighLast = Math.Max(CurrentState.TDSTBuySetupHighLast, candle.High);
					CurrentState.TDSTBuySetupLowLast = Math.Min(CurrentState.TDSTBuySetupLowLast, candle.Low);
				} else { // break in setup
					// A broken setup drops its trailing entries back to the last 9 or qualified
					// -9. That keeps earlier completed setups and removes only the unfinished run.
					CurrentState.InBuySetup = -1;
					// remove the last item(s) to keep buy and sell symetric
					// but leave items like 9Q and 10Q
					while ((BuySetup.Count > 0) && (Math.Abs(BuySetup[BuySetup.Count - 1].seq) != 9)) {
						SetXClipPoint = BuySetup[BuySetup.Count - 1].xcoord;
						BuySetup.RemoveAt(BuySetup.Count - 1);
					}
				}
			}
			if ((CurrentState.InSellSetup >= 1) && (SellSetup[SellSetup.Count - 1].xcoord != xCoord)) {
				if (bc4 > bc1) {
					CurrentState.InSellSetup++;
					SellSetup.Add(new SeqValueStruct(xCoord, candle.Low, CurrentState.InSellSetup, candle.candlenum));
					SetXClipPoint = xCoord;
					CurrentState.TDSTSellSetupLowLast = Math.Min(CurrentState.TDSTSellSetupLowLast, candle.Low);
					CurrentState.TDSTSellSetupHighLast = Math.Max(CurrentState.TDSTSellSetupHighLast, candle.High);

				}
				else { // break in setup
					CurrentState.InSellSetup = -1;
					while ((SellSetup.Count > 0) && (Math.Abs(SellSetup[SellSetup.Count - 1].seq) != 9)) {
						SetXClipPoint = SellSetup[SellSetup.Count - 1].xcoord;
						SellSetup.RemoveAt(SellSetup.Count - 1);
					}
				}
			}

			// This runs only when the setup reached 9 on this very bar. Every branch below resets
			// InBuySetup to -1, so a setup never goes past 9.
			if ((CurrentState.InBuySetup == 9) && BuySetup[BuySetup.Count - 1].xcoord == xCoord) { // only on current
				bc1 = this.BufferLow.Last;
				bc4 = this.BufferLow[3];
				double bc2 = this.BufferLow[2];
				double bc3 = this.BufferLow[1];
				double src = Math.Min(bc1, bc4);
				// The 9 is qualified when the lower of the lows of this bar and the previous bar
				// is below both lows at buffer slots 1 and 2. The mark is a negated seq, drawn
				// later as "9!".
				bool noQ = (src < bc3 && src < bc2);
				if (noQ) {
					// add a Q
					SeqValueStruct curseq = BuySetup[BuySetup.Count - 1];
					curseq.seq = -(curseq.seq);
					BuySetup[BuySetup.Count - 1] = curseq;
				}

				// after setup ended, TDST check if a TDST is in play
				bool TDSTBreak = false;
				// A countdown is already armed or running. The new setup restarts it only if its
				// range is at least the stored range and under 1.618 times that range. Example:
				// stored range 10 and new range 12 means 12 >= 10 and 12 < 16.18, so it restarts.
				// A new range of 20 just ends the setup.
				if (CurrentState.InBuyCount > -1) {
					// TDST is in progress
					double rangeTDST = CurrentState.TDSTBuySetupHigh - CurrentState.TDSTBuySetupLow;
					double rangeNowTDST = CurrentState.TDSTBuySetupHighLast - CurrentState.TDSTBuySetupLowLast;
					if ((rangeNowTDST >= rangeTDST) && (rangeNowTDST < rangeTDST * 1.618))
						TDSTBreak = true;
					if (TDSTBreak == false) {
						CurrentState.InBuySetup = -1;
					}
					else { // TDST breached, do new counts
						CurrentState.InBuySetup = -1;
						CurrentState.InBuyCount = 0;
						CurrentState.TDSTBuySetupHigh = CurrentState.TDSTBuySetupHighLast;
						CurrentState.TDSTBuySetupLow = CurrentState.TDSTBuySetupLowLast;

						// remove all counts and setups from last 1
						while ((BuyCount.Count > 0) && (BuyCount[BuyCount.Count - 1].seq != 1)) {
							SetXClipPoint = BuyCount[BuyCount.Count - 1].xcoord;
							BuyCount.RemoveAt(BuyCount.Count - 1);
						}
						if ((BuyCount.Count > 0) && (BuyCount[BuyCount.Count - 1].seq == 1)) {
							SetXClipPoint = BuyCount[BuyCount.Count - 1].xcoord;
							BuyCount.RemoveAt(BuyCount.Count - 1);
						}
						// Recounts the eight bars before this one, which are setup bars 1 to 8.
						// The countdown section further down evaluates this ninth bar.
						RunBuyCountdown(candle.candlenum - 8, candle.candlenum - 1);
					}

				}
				else {
					// TDST not in progress, store new TDST - will start next time propably
					CurrentState.InBuySetup = -1;
					// Arms the countdown at 0 and saves this setup's high and low as the bounds
					// that later end it.
					CurrentState.InBuyCount = 0;
					CurrentState.TDSTBuySetupHigh = CurrentState.TDSTBuySetupHighLast;
					CurrentState.TDSTBuySetupLow = CurrentState.TDSTBuySetupLowLast;

					// this replaces the version below (which cant be removed as the paterns below need to be figured first
					if (this.DoCombo) // setup 9 then, if price is right, do a count 1
						RunBuyCountdown(candle.candlenum - 8, candle.candlenum);
				}
			}
			if ((CurrentState.InSellSetup == 9) && SellSetup[SellSetup.Count - 1].xcoord == xCoord) {
				bc1 = this.BufferHigh.Last;
				bc4 = this.BufferHigh[3];
				double bc2 = this.BufferHigh[2];
				double bc3 = this.BufferHigh[1];
				double src = Math.Max(bc1, bc4);
				// Sell-side qualification: the higher of the highs of this bar and the previous
				// bar must exceed both highs at buffer slots 1 and 2.
				bool noQ = (src > bc3 && src > bc2);
				if (noQ) {
					// add a Q
					SeqValueStruct curseq = SellSetup[SellSetup.Count - 1];
					curseq.seq = -(curseq.seq);
					SellSetup[SellSetup.Count - 1] = curseq;
				}

				// after setup ended, TDST check if a TDST is in play
				bool TDSTBreak = false;
				// Same range test as the buy side, run against the stored sell setup range.
				if (CurrentState.InSellCount > -1) {
					// TDST is in progress
					double rangeTDST = CurrentState.TDSTSellSetupHigh - CurrentState.TDSTSellSetupLow;
					double rangeNowTDST = CurrentState.TDSTSellSetupHighLast - CurrentState.TDSTSellSetupLowLast;
					if ((rangeNowTDST >= rangeTDST) && (rangeNowTDST < rangeTDST * 1.618))
						TDSTBreak = true;
					if (TDSTBreak == false) {
						CurrentState.InSellSetup = -1;
					} else { // TDST breached, do new counts
						CurrentState.InSellSetup = -1;
						CurrentState.InSellCount = 0;
						CurrentState.TDSTSellSetupHigh = CurrentState.TDSTSellSetupHighLast;
						CurrentState.TDSTSellSetupLow = CurrentState.TDSTSellSetupLowLast;

						// remove all counts and setups from last 1
						while ((SellCount.Count > 0) && (SellCount[SellCount.Count - 1].seq != 1)) {
							SetXClipPoint = SellCount[SellCount.Count - 1].xcoord;
							SellCount.RemoveAt(SellCount.Count - 1);
						}
						if ((SellCount.Count > 0) && (SellCount[SellCount.Count - 1].seq == 1)) {
							SetXClipPoint = SellCount[SellCount.Count - 1].xcoord;
							SellCount.RemoveAt(SellCount.Count - 1);
						}
						// Recounts setup bars 1 to 8. The current bar is left to the sell
						// countdown section below.
						RunSellCountdown(candle.candlenum - 8, candle.candlenum - 1);
					}

				} else {
					// TDST not in progress, store new TDST - will start next time propably
					CurrentState.InSellSetup = -1;
					CurrentState.InSellCount = 0;
					CurrentState.TDSTSellSetupHigh = CurrentState.TDSTSellSetupHighLast;
					CurrentState.TDSTSellSetupLow = CurrentState.TDSTSellSetupLowLast;

					// this replaces the version below (which cant be removed as the paterns below need to be figured first
					if (this.DoCombo) // setup 9 then, if price is right, do a count 1
						RunSellCountdown(candle.candlenum - 8, candle.candlenum);
				}
			}


			// countdown
			if (CurrentState.InBuyCount >= 0) {
				bool terminateBuyCount = false;
				// A buy countdown is cancelled when a sell setup completes 9 on this bar, or when
				// the close rises above the high of the buy setup that armed it.
				if ((SellSetup.Count > 0) && (Math.Abs(SellSetup[SellSetup.Count - 1].seq) == 9) && (SellSetup[SellSetup.Count - 1].xcoord == xCoord))
					terminateBuyCount = true;
				else if (curC > CurrentState.TDSTBuySetupHigh)
					terminateBuyCount = true;
				if (terminateBuyCount) {
					CurrentState.InBuyCount = -1;
					// remove all counts from last 1
					while ((BuyCount.Count > 0) && (BuyCount[BuyCount.Count - 1].seq != 1)) {
						SetXClipPoint = BuyCount[BuyCount.Count - 1].xcoord;
						BuyCount.RemoveAt(BuyCount.Count - 1);
					}
					if ((BuyCount.Count > 0) && (BuyCount[BuyCount.Count - 1].seq == 1)) {
						SetXClipPoint = BuyCount[BuyCount.Count - 1].xcoord;
						BuyCount.RemoveAt(BuyCount.Count - 1);
					}
				}
			}
			if (CurrentState.InSellCount >= 0) {
				bool terminateSellCount = false;
				// Mirror rule: a buy 9 on this bar, or a close under the stored sell setup low,
				// cancels the sell countdown.
				if ((BuySetup.Count > 0) && (Math.Abs(BuySetup[BuySetup.Count - 1].seq) == 9) && (BuySetup[BuySetup.Count - 1].xcoord == xCoord))
					terminateSellCount = true;
				else if (curC < CurrentState.TDSTSellSetupLow)
					terminateSellCount = true;
				if (terminateSellCount) {
					CurrentState.InSellCount = -1;
					// remove all counts from last 1
					while ((SellCount.Count > 0) && (SellCount[SellCount.Count - 1].seq != 1)) {
						SetXClipPoint = SellCount[SellCount.Count - 1].xcoord;
						SellCount.RemoveAt(SellCount.Count - 1);
					}
					if ((SellCount.Count > 0) && (SellCount[SellCount.Count - 1].seq == 1)) {
						SetXClipPoint = SellCount[SellCount.Count - 1].xcoord;
						SellCount.RemoveAt(SellCount.Count - 1);
					}
				}
			}



			// start buy countdown - when not combo, just run on next day
			if (CurrentState.InBuyCount >= 0) {
				// Without combo, a bar counts when its close is at or below the buffered low at
				// slot 2, and the buffer fills from the oldest entry. In combo, counts below 10
				// use the same three-way test as RunBuyCountdown. From 10 on, only a close below
				// the last counted close is needed.
				bool coundIt = !this.DoCombo && (curC <= BufferLow[2]);
				if (this.DoCombo) {
					ChartCandle p1 = PassedCandles[candle.candlenum - 1];
					ChartCandle p2 = PassedCandles[candle.candlenum - 2];

					if (CurrentState.InBuyCount < 10) {
						if ((candle.Close <= p2.Low) && (candle.Low <= p1.Low) && (candle.Close < p1.Close)) {
							if ((CurrentState.InBuyCount == 0) || ( // allow 0 to be changed
								(CurrentState.InBuyCount > 0) &&
								(candle.Close < PassedCandles[BuyCount[BuyCount.Count - 1].candlenum].Close)
							))
								coundIt = true;
						}
					}
					else {
						// Reached only when InBuyCount is 10 or more, so BuyCount holds at least
						// one entry to compare against.
						if (candle.Close < PassedCandles[BuyCount[BuyCount.Count - 1].candlenum].Close)
							coundIt = true;
					}
				}
				if (coundIt) {
					// inc count and store value
					CurrentState.InBuyCount++;
					// This bar's label is stored at its high so that it is drawn above the candle
					// next to any buy setup number.
					BuyCount.Add(new SeqValueStruct(xCoord, candle.High, CurrentState.InBuyCount, candle.candlenum));
					SetXClipPoint = xCoord;
				}
			}
			// start sell countdown - when not combo, just run on next day
			if (CurrentState.InSellCount >= 0) {
				// Sell counterpart: a close at or above buffer high slot 2, or the combo rules
				// with comparisons reversed.
				bool coundIt = !this.DoCombo && (curC >= BufferHigh[2]);
				if (this.DoCombo) {
					ChartCandle p1 = PassedCandles[candle.candlenum - 1];
					ChartCandle p2 = PassedCandles[candle.candlenum - 2];

					if(CurrentState.InSellCount < 10) {
						if ((candle.Close >= p2.High) && (candle.High >= p1.High) && (candle.Close > p1.Close)) {
							if ((CurrentState.InSellCount == 0) || ( // allow 0 to be changed
								(CurrentState.InSellCount > 0) &&
								(candle.Close > PassedCandles[SellCount[SellCount.Count - 1].candlenum].Close)
							))
							coundIt = true;
						}
					} else {
						if(candle.Close > PassedCandles[SellCount[SellCount.Count - 1].candlenum].Close)
							coundIt = true;
					}
				}
				if (coundIt) {
					// inc count and store value
					CurrentState.InSellCount++;
					SellCount.Add(new SeqValueStruct(xCoord, candle.Low, CurrentState.InSellCount, candle.candlenum));
					SetXClipPoint = xCoord;
				}
			}






			// is a 13 + (after 13 completes), verify low is > close of 8
			if (CurrentState.InBuyCount >= 13) {
				// Searches back for the most recent entry numbered 8. With entries 1 to 13 from
				// one run, Count - 5 is index 8 (seq 9), so the walk finds seq 8 one step later.
				int listpos = BuyCount.Count - 5; // start at 8
				double cret = 0;
				listpos = BuyCount.Count - 5;
				while (listpos >= 0) {
					if (BuyCount[listpos].seq == 8) {
						cret = PassedCandles[BuyCount[listpos].candlenum].Close;
						break;
					}

					listpos--;
				}

				// When the bar's low reaches the close of the count-8 candle, the last entry is
				// negated and the countdown stops. If no 8 was found, cret is still 0.
				if (curL <= cret) { // this is the stop case	
					// make last 13+ a termination
					SeqValueStruct curseq = BuyCount[BuyCount.Count - 1];
					curseq.seq = -(curseq.seq);
					BuyCount[BuyCount.Count - 1] = curseq;
					CurrentState.InBuyCount = -1;
				}
			}
			if (CurrentState.InSellCount >= 13) {
				int listpos = SellCount.Count - 5; // start at 8
				double cret = 0;
				listpos = SellCount.Count - 5;
				while (listpos >= 0) {
					if (SellCount[listpos].seq == 8) {
						cret = PassedCandles[SellCount[listpos].candlenum].Close;
						break;
					}
					
					listpos--;
				}

				// Sell stop: the bar's high reaches the close of the count-8 candle. The last
				// entry is negated, so the label shows "13" instead of "+".
				if (curH >= cret) { // this is the stop case
									// make last 13+ a termination
					SeqValueStruct curseq = SellCount[SellCount.Count - 1];
					curseq.seq = -(curseq.seq);
					SellCount[SellCount.Count - 1] = curseq;
					CurrentState.InSellCount = -1;
				}
			}
		}



		/// <summary>
		/// Returns the first index whose xcoord is at or after xMin, using the complement of a
		/// negative BinarySearch result as the insertion point. The result is clamped to the last
		/// index, and an empty list yields -1.
		/// </summary>
		int FindNewFirstPoint(List<SeqValueStruct> L, double xMin) {
			int i = L.BinarySearch(new SeqValueStruct(xMin, 0, 0, 0), new pointComparer());
			if (i < 0) i = ~i;
			if (i >= L.Count) i = L.Count - 1;
			return i;
		}



		/// <summary>
		/// Orders entries by xcoord only. The other fields are ignored, so a probe struct with
		/// zeros elsewhere finds any entry at that x.
		/// </summary>
		private class pointComparer : IComparer<SeqValueStruct>
		{
			public int Compare(SeqValueStruct left, SeqValueStruct right) {
				return left.xcoord.CompareTo(right.xcoord);
			}
		}


		/// <summary>
		/// For each list, gives the absolute step number at exactly XCoord, or 0 when no entry sits
		/// at that x. AddIndex and ForPaintbar are not read.
		/// </summary>
		public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false) {
			TraceValue[] tvl = new TraceValue[4];

			for (int i = 0; i < 4; i++) {
				List<SeqValueStruct> data = null;
				switch (i) {
					case 0: data = BuyCount; break;
					case 1: data = BuySetup; break;
					case 2: data = SellCount; break;
					case 3: data = SellSetup; break;
				}

				if (data == null) {
					tvl[i].value = 0;
				}
				else { // search for the thing to display
					// An exact x match is required. A negative result means no label at this x,
					// not a neighbor to fall back to.
					int foundpos = data.BinarySearch(new SeqValueStruct(XCoord, 0, 0, 0), new pointComparer());
					if (foundpos < 0) {
						tvl[i].value = 0;
					}
					else {
						tvl[i].value = Math.Abs(data[foundpos].seq);
					}
				}
			}
			return tvl;
		}


		// Pregenerates rectangles that are the spots used for detection, in the pixels
		//   then draws regular indicator - with the number series in the center of the rect position found
		public override bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Steema.TeeChart.Styles.Series> series, System.Drawing.Rectangle CRect, bool align) {
			int i = 0;
			int si = 0;
			// DetectRects is rebuilt on every draw, so hit testing always matches the labels just
			// rendered.
			DetectRects.Clear();
			DetectRectLayer = PRIRONOR.Charting.Indicator.Layer.Shape; int oldFontSize = g.Font.Size;
			try {
				if(ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
					return false;

				// calc font size - we need a nice compromise as the detect rect ad render must be the same
				g.Font.Size = 8;
				g.Font.Bold = true;

				// Font sizing starts at bold 8 and uses the width of "00" against CandleWidth + 6.
				// Example: CandleWidth 10 gives a target of 16. A wider "00" shrinks the font to
				// no less than 6. A narrower one grows it until it reaches the target or size 14.
				int tw11 = Convert.ToInt32(g.TextWidth("00"));
				if (tw11 > this.CandleWidth + 6) { // shrink until it fits
					g.Font.Size = g.Font.Size - 1;
					while (g.Font.Size != 6) {
						tw11 = Convert.ToInt32(g.TextWidth("00"));
						if (tw11 < this.CandleWidth + 6)
							break;
						g.Font.Size--;
					}
				} else { // not too big, up it to fit
					while ((tw11 < this.CandleWidth + 6) && (g.Font.Size < 14)) {
						g.Font.Size++;
						tw11 = Convert.ToInt32(g.TextWidth("00"));
					}
				}
				if (this.Highlighted && PRIRONOR.Charting.Indicator.Chart_IndSelectThickness)
					g.Font.Size = g.Font.Size * 4 / 3;

				int tw1 = Convert.ToInt32(g.TextWidth("0"));
				int tw19 = Convert.ToInt32(g.TextWidth("9!"));

				int th = Convert.ToInt32(g.TextHeight("0"));

				int sidesize = Math.Max(Math.Min(this.CandleWidth / 2, 9), 2);

				// One bit per candle for each side of the bar. A candle that already has a label
				// on a side gets its next label moved one text height further out. The countdown
				// draws first (si 1 and 3) and sits nearest the price, with the setup number
				// stacked beyond it.
				MTBitArray uUsedY = new MTBitArray(PassedCandles.Count);
				MTBitArray uUsedYflip = new MTBitArray(PassedCandles.Count);

				for (si = 1; si <= 4; si++) {
					List<SeqValueStruct> data = null;
					Color foreColor;
					switch(si) {
						case 1: data = BuyCount; foreColor = ParamValues[ID_ColorBuyCount].ColorValue.GetColor(Parent.ColorSetID); break;
						case 2: data = BuySetup; foreColor = ParamValues[ID_ColorBuySetup].ColorValue.GetColor(Parent.ColorSetID); break;
						case 3: data = SellCount; foreColor = ParamValues[ID_ColorSellCount].ColorValue.GetColor(Parent.ColorSetID); break;
						default: data = SellSetup; foreColor = ParamValues[ID_ColorSellSetup].ColorValue.GetColor(Parent.ColorSetID); break;
					}
					if(this.UseColorHighlight)
						foreColor = this.SettingsSelectedColor;

					g.Font.Color = foreColor;
					if (data == null || data.Count == 0)
						continue;

					double XMin = base.XAxis.Minimum;
					double XMax = base.XAxis.Maximum;

					// First item on the screen
					int n1 = FindNewFirstPoint(data, XMin);

					i = Math.Max(n1, 0);
					while (true) {
						// Entries are sorted by x, so drawing stops at the first one past the
						// visible maximum.
						if (i == data.Count || data[i].xcoord > XMax) break;

						int num = data[i].seq;
						int absnum = Math.Abs(num);
						int candlenum = data[i].candlenum;

						// determine the size of the numbers used
						string s; int tw;
						// Setups show "9!" for a qualified -9 and otherwise the plain number.
						// Countdowns show "+" while a count of 13 or more is live, "13" once it
						// has been negated by the stop rule, and the number below 13.
						if (si==2 || si==4) {
							if(num == -9) {
								s = "9!"; tw = tw19;
							} else {
								s = absnum.ToString(); tw = tw1;
							}
						} else {
							if (absnum < 13)
								s = absnum.ToString();
							else if (num >= 13)
								s = "+";
							else
								s = "13";
							tw = (s.Length == 1) ? tw1 : tw11;
						}

						// Draw series with rect detect rects
						int tx = base.XAxis.CalcXPosValue(data[i].xcoord) - (tw / 2);
						int ty;
						// Sell labels (si 3 and 4) go below the low, and buy labels go above the
						// high. When ShouldInvert is set, the y value is negated and the above and
						// below sides swap.
						if (si>2) {
							// LowerLeft
							ty = ShouldInvert ?
								YAxis.CalcYPosValue(-data[i].ycoord) - th : // top
								YAxis.CalcYPosValue(data[i].ycoord);      // bottom

							// adjust ty for position 
							if (ShouldInvert) {
								if (uUsedY[candlenum])		// set y to top
									ty = ty - th;
								uUsedY[candlenum] = true;
							}
							else {
								if (uUsedYflip[candlenum])		// set y to bottom
									ty = ty + th;
								uUsedYflip[candlenum] = true;
							}
						}
						else {
							// upper
							ty = ShouldInvert ?
								YAxis.CalcYPosValue(-data[i].ycoord) : // bottom
								YAxis.CalcYPosValue(data[i].ycoord) - th;      // top

							// adjust ty for position 
							if (ShouldInvert) {
								if (uUsedYflip[candlenum])		// set y to bottom
									ty = ty + th;
								uUsedYflip[candlenum] = true;
							}
							else {
								if (uUsedY[candlenum])		// set y to top
									ty = ty - th;
								uUsedY[candlenum] = true;
							}
						}

						g.TextOut(tx, ty, s);
						// The hit rectangle uses the same position and text size as the drawn
						// label.
						this.DetectRects.Add(new System.Drawing.Rectangle(tx, ty, tw, th));

						i++;
					}
					g.Pen.Width = 1;
				}
			} catch(Exception ex) {
				// Any drawing failure is logged with the list index reached, and the font is still
				// restored below.
				MTErrorObj nerr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
					MTErrorObj.Actions.Shutdown,
					string.Format("{0} | index={1}", ex.Message, i), null, ex, "DeMark Seq Draw");
				MTError.AddError(nerr);
			}

			g.Font.Size = oldFontSize;
			g.Font.Bold = false;


			// never take control from chart
			return false;
		}


		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// Each candle passes through DoCalcAndPlaceValue via the base recalculation.
			base.BaseRecalculate(candles, interval, series, FullRecalc);
		}
	}
}
