/*
 * Applies a data-change notification from the chart's data object to the chart window's plotted
 * series and indicators. It returns early when the window is closed or charts are still being
 * loaded. Otherwise it refreshes alerts, the price tooltip and pegged capsules, then works under
 * ChartWindowLock. There it either rebuilds every main series from ChartData (full recalc) or
 * patches the last point and appends new ones (incremental). Indicators are then recomputed in
 * three ordered passes, and anchor, compare-symbol and pace state is updated. A repaint is posted
 * to the UI thread, and errors are logged through MTError instead of being thrown.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		/// <summary>
		/// FullRecalc is only a request: the method can force it to true when the plotted series no
		/// longer line up with ChartData. The final value drives DoPeriod, the indicator phase and
		/// the repaint. FromDataObject is only forwarded to DoPeriod and written into error text.
		/// </summary>
		private void ChartDataUpdated(bool FullRecalc, bool FromDataObject)
		{
			// A closed window gets no further updates, so nothing below touches its charts or
			// series.
			if (base.IsClosed)
			{
				return;
			}

			// quiet my update code if we are in the middle of a loading / setting up of charts so I can't grab a null symbol object
			if (_inLoadAndSetupCharts)
			{
				return;
			}

			// alerts -- do this first here since there may be a BID/ASK line to update
			DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID, false);
			// Re-showing the tooltip while it is visible lets it reflect the prices just pushed
			// into the alerts.
			if (PriceToolTipShown)
			{
				PriceTooltipShow();
			}

			// paint a bid/ask line
			if (ChartData != null && (OldBid != ChartData.Symbol.Bid || OldAsk != ChartData.Symbol.Ask || OldLast != ChartData.Symbol.Ask))
			{
				// see if theres been a change
				OldBid = ChartData.Symbol.Bid;
				OldAsk = ChartData.Symbol.Ask;
				OldLast = ChartData.Symbol.Ask;
				// Capsules are refreshed only when a cached quote value differs from the symbol's
				// current one, so repeated notifications with unchanged quotes skip this work.
				UpdatePeggedCapsules();
			}

			// we have a subtle timezone issue for daily charts with intraday bars.
			// the bars render but the ticks do not, so just recalc the whole thing in this case
			if (ChartData != null && ChartData.OldTimeZoneID != MTSettings.DisplayTimeZoneID)
			{
				// This runs before the lock and before the series are rebuilt, so the candles read
				// below already follow the current display time zone.
				ChartData.FullRecalc(false);
			}

			// Exceptions from the whole locked section land in the handlers at the end.
			// InvalidOperationException is only logged, with a stack trace; the other two can also
			// be shown to the user unless IgnoreUpdateErrors is set.
			try
			{
				// loop issues with threading
				lock (ChartWindowLock)
				{
					// Returning here leaves the lock block, so a window without data does nothing
					// more.
					if (ChartData == null)
					{
						return;
					}
					else
					{
						// These snapshots of the axis range are taken before any series changes,
						// so they can be compared with the range after the update near the end.
						OldXMin = Charts.ChartXMin;
						OldXMax = Charts.ChartXMax;

						// keep track here of if we're flush right/left for paintbars and stuff
						FlushRight = MainScrollBar.IsFlushRight;
						FlushLeft = MainScrollBar.IsFlushLeft;

						// The incremental path further down indexes ChartData's lists with the
						// plotted series' count. This switch forces a full rebuild whenever that
						// count cannot be trusted. For example, 120 plotted candles against 100 in
						// ChartCandles would make the last index 119 fall outside the list.
						switch (ChartData.ChartType)
						{
							case MTChartType.Candle:
							case MTChartType.OHLC:
							case MTChartType.ColoredOHLC:
							case MTChartType.AiTrader:
							case MTChartType.Brick:
							case MTChartType.CandleVolumeProfile:
							case MTChartType.ColoredBar:
							case MTChartType.FOCandle:
							case MTChartType.HeikinAshi:
							case MTChartType.NormalizedOHLC:
							case MTChartType.TACandle:
							case MTChartType.Tradingview:
							case MTChartType.VbP:
							case MTChartType.Tick_Candlestick:
							case MTChartType.Tick_OHLC:
							case MTChartType.Volume_Candlestick:
							case MTChartType.Volume_OHLC:
							case MTChartType.Range_Candlestick:
							case MTChartType.Range_OHLC:
							case MTChartType.Kase_Candlestick:
							case MTChartType.Kase_OHLC:
							case MTChartType.PandF:
								// Fewer than three plotted bars is treated like an empty chart and
								// always rebuilt.
								if (MainCandle.Count < 3)
								{
									FullRecalc = true;
								}
								// bug fix I guess.  need this if there is a gap in chart data that is longer than the number of bars currently displayed
								else if (ChartData != null && ChartData.ChartCandles != null && MainCandle.Count > ChartData.ChartCandles.Count)
								{
									FullRecalc = true;
								}
								break;
							case MTChartType.Line:
							case MTChartType.Tick:
							case MTChartType.ColoredTick:
								// The count comparison is limited to Line and Tick because
								// ColoredTick plots ChartTicks, not ChartCandles, so its candle
								// count is not comparable.
								if (MainTick.Count < 3)
								{
									FullRecalc = true;
								}
								else if ((ChartData.ChartType == MTChartType.Tick || ChartData.ChartType == MTChartType.Line) && ChartData.ChartCandles != null && MainTick.Count > ChartData.ChartCandles.Count)
								{
									FullRecalc = true;
								}
								break;
						}

						// The incremental branch is taken only when no full recalc was just done
						// or requested, at least one main series has three or more points, and
						// candles exist. Any other combination falls into the full rebuild.
						if (!(!ChartData.JustDidFullRecalc &&
							!FullRecalc &&
							(MainCandle.Count >= 3 || MainTick.Count >= 3) &&
							ChartData.ChartCandles != null &&
							ChartData.ChartCandles.Count > 0))
						{
							// its a full chart recalc
							if (ChartData.JustDidFullRecalc ||
								FullRecalc ||
								ChartData.ChartCandles == null ||
								ChartData.ChartCandles.Count == 0 ||
								MainCandle.Count == 0)
							{
								// The y-axis label width is reset to 0 only for a real full
								// recalc; a partial update from the data object keeps the current
								// width.
								if (!ChartData.WasOnlyPartialUpdate)
								{
									Charts.NewYAxisLabelWidth = 0;
								}
							}

							// FullRecalc is forced true so the indicator phase and repaint below
							// take their full-recalc paths. JustDidFullRecalc is cleared so the
							// next notification can use the incremental branch.
							FullRecalc = true;
							ChartData.JustDidFullRecalc = false;

							// Each series is refilled below starting from the first candle, so
							// this clear has to come before the refill.
							Charts.ClearAll();

							// we're doing a full recalc of the prices, need to reset this
							Charts.LastChartPixelWidth = 0;

							if (MTSettings._DEBUG_LOG_HistChartRecalcs && MTLogging.Level(10))
							{
								Trace.WriteLine(
									string.Format("SHOWING FullRecalc HISTDATACHANGED {0} {1}", Historical, StrSymbol),
									"~INF~");
							}

							// Each chart type fills its main series from ChartData. A missing
							// source list ends the whole update without indicators or repaint.
							switch (ChartData.ChartType)
							{
								case MTChartType.Candle:
								case MTChartType.OHLC:
								case MTChartType.ColoredOHLC:
									if (ChartData.ChartCandles == null)
									{
										return;
									}

									// Intraday charts use each candle's Timestamp as X and attach
									// the volume-by-price candles. Other charts use the candle's
									// position as X, so the third daily candle sits at X = 2, and
									// have no VbP candles.
									if (Intraday)
									{
										for (int t = 0; t < ChartData.ChartCandles.Count; t++)
										{
											ChartCandle c = ChartData.ChartCandles[t];
											MainCandle.Add(
												c.Timestamp,
												c.Open,
												c.High,
												c.Low,
												c.Close
											);
										}
										MainCandle.VbPCandles = ChartData.VbPCandles;
									}
									else
									{
										for (int t = 0; t < ChartData.ChartCandles.Count; t++)
										{
											ChartCandle c = ChartData.ChartCandles[t];
											MainCandle.Add(
												t,
												c.Open,
												c.High,
												c.Low,
												c.Close
											);
										}
										MainCandle.VbPCandles = null;

										if (MTLogging.Level(10))
										{
											Trace.WriteLine(string.Format("PLOTTED FullRecalc HISTDATACHANGED {0} {1} candles={2}", Historical, StrSymbol, ChartData.ChartCandles.Count), "~INF~");
										}
									}

									break;
								case MTChartType.AiTrader:
								case MTChartType.Brick:
								case MTChartType.CandleVolumeProfile:
								case MTChartType.ColoredBar:
								case MTChartType.FOCandle:
								case MTChartType.HeikinAshi:
								case MTChartType.NormalizedOHLC:
								case MTChartType.TACandle:
								case MTChartType.Tradingview:
								case MTChartType.VbP:
								case MTChartType.Tick_Candlestick:
								case MTChartType.Tick_OHLC:
								case MTChartType.Volume_Candlestick:
								case MTChartType.Volume_OHLC:
								case MTChartType.Range_Candlestick:
								case MTChartType.Range_OHLC:
								case MTChartType.Kase_Candlestick:
								case MTChartType.Kase_OHLC:
								case MTChartType.PandF:
									if (ChartData.ChartCandles == null)
									{
										return;
									}
									// These bar types are always plotted by position and carry
									// each candle's Boxsize into the series.
									for (int t = 0; t < ChartData.ChartCandles.Count; t++)
									{
										ChartCandle c = ChartData.ChartCandles[t];
										// For PFDual candles the high and low are pushed slightly
										// apart. A high and low of 50 become 50.0005 and 49.9995.
										if (c.PFDual)
											MainCandle.Add((double)t, c.Open, c.High * 1.00001, c.Low * 0.99999, c.Close, c.Boxsize);
										else
											MainCandle.Add((double)t, c.Open, c.High, c.Low, c.Close, c.Boxsize);
									}
									break;
								case MTChartType.Line:
								case MTChartType.Tick:
									if (ChartData.ChartCandles == null)
									{
										return;
									}
									// Line and Tick plot only closes: by Timestamp when the chart
									// is time based, otherwise by candle position.
									if (ChartData.ChartIsTimeBased)
									{
										long t = 0;
										for (int i = 0; i < ChartData.ChartCandles.Count; i++)
										{
											ChartCandle c = ChartData.ChartCandles[i];
											t = c.Timestamp;

											MainTick.Add(t, c.Close);
										}
									}
									else
									{
										for (int i = 0; i < ChartData.ChartCandles.Count; i++)
										{
											ChartCandle c = ChartData.ChartCandles[i];
											MainTick.Add(i, c.Close);
										}
									}
									break;
								case MTChartType.ColoredTick:
									if (ChartData.ChartTicks == null)
									{
										return;
									}
									// ColoredTick plots raw tick quotes, using each quote's
									// QuoteTimeTicks as X and its Price as Y.
									for (int i = 0; i < ChartData.ChartTicks.Count; i++)
									{
										TickQuote tq = ChartData.ChartTicks[i];
										MainTick.Add(tq.QuoteTimeTicks, tq.Price);
									}
									break;
							}

							// Bid and ask lines are built only for time-based charts with bid/ask
							// display on and a bid series present. One point is added per tick,
							// and a zero bid or ask is kept but coloured Transparent. This keeps
							// the series index aligned with ChartTicks, which the incremental path
							// relies on.
							if (ChartData.ChartIsTimeBased && ShowBidAsk && MainBid != null)
							{
								if (ChartData.ChartTicks == null)
								{
									return;
								}
								for (int i = 0; i < ChartData.ChartTicks.Count; i++)
								{
									TickQuote tq = ChartData.ChartTicks[i];
									MainBid.Add(tq.QuoteTimeTicks, tq.Bid);
									if (tq.Bid == 0) MainBid.Colors[MainBid.Count - 1] = Color.Transparent;
									MainAsk.Add(tq.QuoteTimeTicks, tq.Ask);
									if (tq.Ask == 0) MainAsk.Colors[MainAsk.Count - 1] = Color.Transparent;
								}
							}

							// A null candle list ends the update here because the indicator phase
							// below reads ChartCandles.
							if (ChartData.ChartCandles == null)
							{
								return;
							}
						}
						else
						{
							// Incremental branch: only the last plotted point is rewritten in
							// place, and points that ChartData gained since the last call are
							// appended.
							if (ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
							{
								return;
							}

							switch (ChartData.ChartType)
							{
								// update single candle in OHLC chart
								case MTChartType.Candle:
								case MTChartType.OHLC:
								case MTChartType.ColoredOHLC:
								case MTChartType.AiTrader:
								case MTChartType.Brick:
								case MTChartType.CandleVolumeProfile:
								case MTChartType.ColoredBar:
								case MTChartType.FOCandle:
								case MTChartType.HeikinAshi:
								case MTChartType.NormalizedOHLC:
								case MTChartType.TACandle:
								case MTChartType.Tradingview:
								case MTChartType.VbP:
								case MTChartType.Tick_Candlestick:
								case MTChartType.Tick_OHLC:
								case MTChartType.Volume_Candlestick:
								case MTChartType.Volume_OHLC:
								case MTChartType.Range_Candlestick:
								case MTChartType.Range_OHLC:
								case MTChartType.Kase_Candlestick:
								case MTChartType.Kase_OHLC:
								case MTChartType.PandF:
									// The last plotted candle's index is used directly into
									// ChartCandles. The earlier count check guarantees it is in
									// range, because the plotted count never exceeds the candle
									// count here.
									int lastChartCandlesIndex = MainCandle.Count - 1;
									ChartCandle c = ChartData.ChartCandles[lastChartCandlesIndex];

									if (c.PFDual)
									{
										this.MainCandle.HighValues[lastChartCandlesIndex] = c.High * 1.00001;
										this.MainCandle.LowValues[lastChartCandlesIndex] = c.Low * 0.99999;

									}
									else
									{
										this.MainCandle.HighValues[lastChartCandlesIndex] = c.High;
										this.MainCandle.LowValues[lastChartCandlesIndex] = c.Low;
									}
									this.MainCandle.OpenValues[lastChartCandlesIndex] = c.Open;
									this.MainCandle.CloseValues[lastChartCandlesIndex] = c.Close;

									// XClipPointMain ensures we clip the bar we're updating but none of the others
									XClipPointMain = 0;
									if (ChartData.ChartIsTimeBased)
									{
										if (ChartData.ChartCandles.Count > 1)
										{
											XClipPointMain =
												ChartData.ChartCandles[ChartData.ChartCandles.Count - 2].Timestamp -
												(ChartData.CandleSize*2/10000);
										}
									}
									else
									{
										XClipPointMain = lastChartCandlesIndex - 2;

									}
									XClipPointOther = XClipPointMain;

									// Candles beyond those already plotted are appended. With 100
									// plotted and 102 available, index 99 is updated above and
									// indexes 100 and 101 are added here.
									for (int t = lastChartCandlesIndex + 1; t < ChartData.ChartCandles.Count; t++)
									{
										c = ChartData.ChartCandles[t];
										if (c.PFDual)
										{
											MainCandle.Add(
											   ChartData.ChartIsTimeBased ? c.Timestamp : t,
											   c.Open,
											   c.High * 1.00001,
											   c.Low * 0.99999,
											   c.Close,
											   c.Boxsize
											);
										}
										else
										{
											MainCandle.Add(
											   ChartData.ChartIsTimeBased ? c.Timestamp : t,
											   c.Open,
											   c.High,
											   c.Low,
											   c.Close,
											   c.Boxsize
											);
										}
									}
									break;
								// update single price in Tick chart
								case MTChartType.Line:
								case MTChartType.Tick:
									// An empty tick series gives index -1, so the in-place update
									// is skipped and everything is appended from index 0.
									int lastMainTickIndex = MainTick.Count - 1;

									// fix for chart freeze that happens once in a while
									if (lastMainTickIndex >= 0)
									{
										MainTick.YValues[lastMainTickIndex] = ChartData.ChartCandles[lastMainTickIndex].Close;
									}

									// XClipPointMain ensures we clip the bar we're updating but none of the others
									XClipPointMain = 0;
									if (ChartData.ChartIsTimeBased)
									{
										if (ChartData.ChartCandles.Count > 1)
										{
											XClipPointMain =
												ChartData.ChartCandles[ChartData.ChartCandles.Count - 2].Timestamp -
												(ChartData.CandleSize * 2 / 10000);
										}
										for (int i = lastMainTickIndex + 1; i < ChartData.ChartCandles.Count; i++)
										{
											ChartCandle candle = ChartData.ChartCandles[i];
											MainTick.Add(
											   candle.Timestamp,
											   candle.Close
											);
										}
									}
									else
									{
										// For position-based charts the clip point is three
										// positions back, but never below 0; index 1 gives 0.
										XClipPointMain = Math.Max(0,lastMainTickIndex - 3);

										for (int i = lastMainTickIndex + 1; i < ChartData.ChartCandles.Count; i++)
										{
											ChartCandle candle = ChartData.ChartCandles[i];
											MainTick.Add(
											   i,
											   candle.Close
											);
										}
									}
									XClipPointOther = XClipPointMain;
									break;
								case MTChartType.ColoredTick:
									if (ChartData.ChartTicks == null || ChartData.ChartTicks.Count == 0)
									{
										return;
									}
									// ColoredTick patches its last point from ChartTicks at the
									// same index. Its clip point, however, is still derived from
									// ChartCandles.
									int lastTick = MainTick.Count - 1;
									MainTick.YValues[lastTick] = (double)ChartData.ChartTicks[lastTick].Price;

									// XClipPointMain ensures we clip the bar we're updating but none of the others
									XClipPointMain = 0; ;
									if (ChartData.ChartCandles.Count > 1)
									{
										XClipPointMain =
											ChartData.ChartCandles[ChartData.ChartCandles.Count - 2].Timestamp -
											(ChartData.CandleSize * 2 / 10000);

									}
									XClipPointOther = XClipPointMain;

									for (int i = lastTick + 1; i < ChartData.ChartTicks.Count; i++)
									{
										TickQuote tq = ChartData.ChartTicks[i];
										MainTick.Add(tq.QuoteTimeTicks, tq.Price);

									}
									break;
							}
							// Bid and ask series are patched in step: the last point of each takes
							// the tick at the bid series' last index, and later ticks are
							// appended. The clip point is recomputed here from the candles,
							// replacing the value chosen in the switch above.
							if (MainBid != null &&
								MainBid.Count > 0 &&
								ChartData.ChartIsTimeBased &&
								ChartData != null &&
								ChartData.ChartTicks != null &&
								ChartData.ChartTicks.Count > 0
							)
							{
								int lastBids = MainBid.Count - 1;
								MainBid.YValues[lastBids] = (double)ChartData.ChartTicks[lastBids].Bid;
								MainAsk.YValues[lastBids] = (double)ChartData.ChartTicks[lastBids].Ask;
								// clip everything but this last candle
								if (ChartData.ChartCandles.Count > 1)
									XClipPointMain =
										ChartData.ChartCandles[ChartData.ChartCandles.Count - 2].Timestamp -
										(ChartData.CandleSize * 2 / 10000);
								else
									XClipPointMain = 0;

								for (int i = lastBids + 1; i < ChartData.ChartTicks.Count; i++)
								{
									TickQuote tq = ChartData.ChartTicks[i];
									MainBid.Add(tq.QuoteTimeTicks, tq.Bid);
									if (tq.Bid == 0)
										MainBid.Colors[MainBid.Count - 1] = Color.Transparent;
									MainAsk.Add(tq.QuoteTimeTicks, tq.Ask);
									if (tq.Ask == 0)
										MainAsk.Colors[MainAsk.Count - 1] = Color.Transparent;

								}
								XClipPointOther = XClipPointMain;

							}
						}

						// A pending redraw clears both clip points so every point is reprocessed.
						if (ShouldRedraw)
						{
							XClipPointMain = 0;
							XClipPointOther = 0;
						}

						// set x axis period & units/title
						DoPeriod(FullRecalc, FromDataObject);

						// StoredID is read once so every indicator in every pass receives the same
						// value.
						string ChartStoredID = StoredID;

						// Both flags start false on each call and can only be set by the indicator
						// loops below; the anchor and compare handling after the loops reads them.
						HasCompare = false;
						NeedsAnchor = false;
						// update the indicators
						if (FullRecalc)
						{
							// forces recalc of all visible data point
							XClipPointMain = 0;
							AnchorXCoord = Double.MinValue; // force recalc and redraw of anchor line

							// typezvr
							ZVRIndicatorValue = null;

							// Three passes run in a fixed order. Pass 0 handles chartIndicators
							// that are not paintbars, pass 1 all of PaintbarCreatedIndicators, and
							// pass 2 the paintbar indicators from chartIndicators. Within a pass,
							// indicators run concurrently; the passes themselves run one after
							// another.
							for (int pass = 0; pass < 3; pass++)
							{
								//	work around for the fq bug
								List<ChartIndicator> ciList= (pass == 1? PaintbarCreatedIndicators: chartIndicators);

								Parallel.ForEach(ciList, (Ind) =>
								{
									if (pass == 1 || !(Ind.Indicator is Ind_Paintbar) && pass == 0 || Ind.Indicator is Ind_Paintbar && pass == 2)
									{
										try
										{
											// An indicator is skipped without error when its data,
											// its indicator object or its target chart is missing.
											if (ChartData != null && ChartData.ChartCandles != null && Ind.Indicator != null && Charts != null && Charts[Ind.ForChart] != null)
											{
												// On the main chart, a CompareSymbol indicator
												// (matched by ID) whose scaling parameter is 0
												// requests anchoring. A CompareSymbol indicator on
												// another chart only marks that compare symbols
												// exist.
												if (Ind.ForChart == 0 && Ind.Indicator.ID == "CompareSymbol")
												{
													if (Ind.Indicator.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue == 0 /* Anchor and fit scale */)
													{
														NeedsAnchor = true;
													}
												}
												else if (Ind.Indicator is Ind_CompareSymbol)
												{
													HasCompare = true;
												}
												// The inputs below are copied onto the indicator
												// before Recalculate, which reads them during
												// calculation.
												Ind.Indicator.PassedSymbolTimeFrameID = ChartData.TimeframeIDDisplay;

												Ind.CandleWidth = MainCandle.CandleWidth;

												Ind.Indicator.PassedFormatString = String.IsNullOrEmpty(Charts[Ind.ForChart].ChartValueFormatString) ? "#,###,###,##0.####" : Charts[Ind.ForChart].ChartValueFormatString;

												Ind.Indicator.ShowSatoshi = ChartData.IsBTC;

												Ind.Indicator.PassedOffsets = ChartData.Offsets;

												//Used an object to allow expanding from just the Candles list for fib pivlots to the whole object. 
												Ind.Indicator.PassedHistQuotes = new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, this.IsInverted);

												Ind.Indicator.PassedHistEvents = ChartData.HistEvents;
												Ind.Indicator.PassedHistChartFreq = ChartData.HistCandleSize;
												Ind.Indicator.PassedIntraChartFreq = ChartData.CandleSize;
												Ind.Indicator.PassedSym = ChartData.Symbol;
												Ind.Indicator.PassedVolume = ChartData.LastCumulativeVolume;
												Ind.Indicator.PassedCandlePatterns = CandlePatterns;
												Ind.Indicator.PassedTradeBeads = GetTradeBeadValues();

												// The fourth argument is CandleSize / 10000 for
												// time-based charts and 1 otherwise; the final true
												// selects a full calculation.
												Ind.Recalculate(
													ChartStoredID,
													InstanceID,
													ChartData.ChartCandles,
													ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000 : 1,
													Ind.SeriesList,
													true
												);

												// typezvr
												if (Ind.Indicator is Ind_ZVR)
												{
													// A null colour parameter is logged as a ZVRCOLOR
													// error, and the colour lookup that follows uses the
													// same parameter.
													ZVRIndicatorValue = Ind.Indicator.ValueToShow[0];
													if (Ind.Indicator.ParamValues[Ind.Indicator.ColorForValueToShow[0]] == null)
													{
														MTErrorObj err =
															new MTErrorObj(
																MTErrorObj.ErrorTypes.Error,
																MTErrorObj.Severities.High,
																MTErrorObj.Actions.Log,
																null,
																null,
																null,
																String.Format("ZVRCOLOR prob: Symbol={0}, Indicator.ID={1} color {2} ", StrSymbol, Ind.Indicator.ID,
																	Ind.Indicator.ColorForValueToShow[0])
															);

														MTError.AddError(err);
													}
													ZVRIndicatorColor = Ind.Indicator.ParamValues[Ind.Indicator.ColorForValueToShow[0]].ColorValue.GetColor(ColorSetID);
												}
												// elliot, harmoni, and maybe some others (gann angles, gann squares) need refreshing at full recalc time
												if (Ind.Indicator is Ind_Patterns)
													Charts[0].PatternsFullRecalced = true;
											}
										}
										catch (VirtualTicksException ex)
										{
											MTErrorObj.ErrorTypes et = MTErrorObj.ErrorTypes.Error;
											MTErrorObj.Severities sev = MTErrorObj.Severities.High;
											MTErrorObj.Actions act = MTErrorObj.Actions.Log;

											string desc = "ChartWindow.Code Indicator Error: Symbol=" + StrSymbol + ", Indicator.ID=" + Ind.Indicator.ID;
											MTErrorObj err =
												new MTErrorObj(
													et,
													sev,
													act,
													null,
													null,
													ex,
													desc
												);

											MTError.AddError(err);
										}
										catch (ScriptException)
										{
										}
										catch (Exception e)
										{
											MTErrorObj.Actions act = MTErrorObj.Actions.Log;
											if (!IgnoreUpdateErrors)
												act |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;

											MTErrorObj err =
												new MTErrorObj(
													MTErrorObj.ErrorTypes.Error,
													MTErrorObj.Severities.High,
													act,
													null,
													null,
													e,
													"CDU1 Symbol=" + StrSymbol + " WinText=" + this.SafeText
												);

											MTError.AddError(err);
										}
									}
								});
							}
							// AnchorXCoord still equals Double.MinValue, the value set before the
							// passes, when nothing has set a new anchor. In that case the anchor
							// date and compare symbols are both recalculated; otherwise compare
							// symbols are recalculated only when one was found.
							if (NeedsAnchor && AnchorXCoord == Double.MinValue)
							{
								RecalcAnchorDT();
								RecalcAndShowCompareSymbols();
							}
							else
							{
								if (HasCompare)
								{
									RecalcAndShowCompareSymbols();
								}
							}

							// putting this here saves a recalc of all the candles on every indicator
							resizeCandlesAndBars = true;

							// Both clip points are cleared after a full recalc so the whole
							// visible range is processed when painting.
							XClipPointMain = 0;
							XClipPointOther = 0;

							// special handling for the pace score
							RecalcPace(true);
							// GetDrawItems is posted to the UI thread rather than called here, and
							// its errors are only logged.
							this.UIPost(
								delegate
								{
									GetDrawItems(false);
								}
								,
								null,
								MTErrorObj.Actions.Log
							);
						}
						else
						{
							// Incremental indicator update: the same three-pass order is kept, but
							// indicators run one at a time and Recalculate receives false.
							for (int pass = 0; pass < 3; pass++)
							{
								// work around for the fq bug
								List<ChartIndicator> ciList = (pass == 1? PaintbarCreatedIndicators: chartIndicators);

								foreach (ChartIndicator ci2 in ciList)
								{
									// colored bar indicator will create a new candles chart, and its parent indicator needs to be recalced too
									bool isPb = ci2.Indicator is Ind_Paintbar && !(ci2.Indicator is Ind_Patterns);

									if (pass == 1 || !isPb && pass == 0 || isPb && pass == 2)
									{
										try
										{
											// Check for Line-type Ind_PriceRelative & Ind_PriceSpread, both of which can have scroll bars
											if (ci2.Indicator is Ind_PriceRelative || ci2.Indicator is Ind_PriceSpread)
											{
												HasCompare = true;
											}
											// daily anchoring/scaling for Compare_Symbol indicators (Anchor auto/scroll only)
											else if (ci2.ForChart == 0 && ci2.Indicator is Ind_CompareSymbol)
											{
												if (ci2.Indicator.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue ==
													0 /* Anchor and fit scale */)
												{
													NeedsAnchor = true;
												}
											}

											ci2.CandleWidth = MainCandle.CandleWidth;

											// simple/full calc
											ci2.Indicator.PassedFormatString = String.IsNullOrEmpty(
												Charts[ci2.ForChart].ChartValueFormatString)
												? "#,###,###,##0.####"
												: Charts[ci2.ForChart].ChartValueFormatString;
											ci2.Indicator.ShowSatoshi = ChartData.IsBTC;
											ci2.Indicator.PassedSymbolTimeFrameID = ChartData.TimeframeIDDisplay;
											ci2.Indicator.PassedOffsets = ChartData.Offsets;
											//Used an object to allow expanding from just the Candles list for fib pivlots to the whole object. 
											ci2.Indicator.PassedHistQuotes =
												new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, this.IsInverted);
											ci2.Indicator.PassedHistEvents = ChartData.HistEvents;
											ci2.Indicator.PassedSym = ChartData.Symbol;
											ci2.Indicator.PassedVolume = ChartData.LastCumulativeVolume;
											ci2.Indicator.PassedCandlePatterns = CandlePatterns;
											ci2.Indicator.PassedHistChartFreq = ChartData.HistCandleSize;
											ci2.Indicator.PassedIntraChartFreq = ChartData.CandleSize;
											ci2.Indicator.PassedTradeBeads = GetTradeBeadValues();
											// The same spacing value is used as in the full path:
											// CandleSize / 10000 when time based, otherwise 1.
											ci2.Recalculate(
												ChartStoredID,
												InstanceID,
												ChartData.ChartCandles,
												ChartData.ChartIsTimeBased ? ChartData.CandleSize / 10000 : 1,
												ci2.SeriesList,
												false
											);

											// typezvr
											if (ci2.Indicator is Ind_ZVR)
											{
												ZVRIndicatorValue = ci2.Indicator.ValueToShow[0];
												ZVRIndicatorColor = ci2.Indicator.ParamValues[ci2.Indicator.ColorForValueToShow[0]].ColorValue.GetColor(ColorSetID);
											}
										}
										catch (VirtualTicksException ex)
										{
											MTErrorObj.ErrorTypes et = MTErrorObj.ErrorTypes.Error;
											MTErrorObj.Severities sev = MTErrorObj.Severities.High;
											MTErrorObj.Actions act = MTErrorObj.Actions.Log;

											string desc = "ChartWindow.Code Indicator Error: Symbol=" + StrSymbol + ", Indicator.ID=" + ci2.Indicator.ID;
											MTErrorObj err =
												new MTErrorObj(
													et,
													sev,
													act,
													null,
													null,
													ex,
													desc
												);

											MTError.AddError(err);
										}
										catch (ScriptException)
										{
										}
										catch (Exception e)
										{
											MTErrorObj.Actions act = MTErrorObj.Actions.Log;
											if (!IgnoreUpdateErrors)
												act |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;
											MTErrorObj err =
												new MTErrorObj(
													MTErrorObj.ErrorTypes.Error,
													MTErrorObj.Severities.High,
													act,
													null,
													null,
													e,
													"CDU2"
												);

											MTError.AddError(err);
										}
									}
								}
							}
							// have to recalc if there was a new candle
							if (NeedsAnchor &&
									!(AnchorLastUpdateNumCandles == ChartData.ChartCandles.Count))
							{
								RecalcAnchorDT();
							}

							// The pace score is recalculated on every incremental update, with
							// false in place of the true used after a full recalc.
							RecalcPace(false);
						}
						// Without anchoring, the compare anchor falls back to a full-year period.
						if (!NeedsAnchor)
						{
							CompareAnchor = new ChartPeriod(ChartPeriod.PeriodCategory.Full, ChartPeriod.PeriodUnit.Year);
						}
						// The count recorded here is what the next incremental call compares
						// against to detect a new candle.
						AnchorLastUpdateNumCandles = ChartData.ChartCandles.Count;

						// Added these two flags to ensure the last point being drawn doesn't display unnecessary crosshair values (to ensure the bid/ask line appears cleanly)            
						Charts[0].IsDailyHigh = ChartData.Symbol.High != ChartData.Symbol.Low && ChartData.Symbol.Last >= ChartData.Symbol.High - 0.000001;
						Charts[0].IsDailyLow = ChartData.Symbol.High != ChartData.Symbol.Low && ChartData.Symbol.Last <= ChartData.Symbol.Low + 0.000001;

						// we need to repaint everything in this case since the axes maxes changed
						if (FullRecalc || Charts.ChartXMax != OldXMax || Charts.ChartXMin != OldXMin)
						{
							if (ScrollBarCounter == 0)
							{
								ScrollBarCounter++;
								ChartData.StartChartUpdate();
								this.UIPost(RecalcAndPaintAllCharts, false, MTErrorObj.Actions.Log);

							}
						}
						else
						{
							if (ScrollBarCounter == 0)
							{
								ScrollBarCounter++;
								ChartData.StartChartUpdate();
								this.UIPost(RecalcAndPaintAllCharts, false, MTErrorObj.Actions.Log);
							}
						}
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				// This handler logs only, without showing the user, and writes the current stack
				// trace to the trace output.
				MTErrorObj.Actions act = MTErrorObj.Actions.Log;

				MTErrorObj err =
					new MTErrorObj(
						MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High,
						act,
						null,
						null,
						ex,
						string.Format("CDU = Thread access FullRecalc={0} FromDataObject={1}, Symbol={2}", FullRecalc, FromDataObject, StrSymbol)
					);

				MTError.AddError(err);
				Trace.WriteLine("ChartDataUpdated ERROR StackTrace: " + MiscUtil.StackTrace);
			}
			catch (AggregateException ex)
			{
				// An AggregateException can come from the parallel indicator pass; it is logged
				// and shown to the user unless IgnoreUpdateErrors is set.
				MTErrorObj.Actions act = MTErrorObj.Actions.Log;
				if (!IgnoreUpdateErrors)
					act |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;
				MTErrorObj err =
					new MTErrorObj(
						MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High,
						act,
						null,
						null,
						ex,
						string.Format("CDU = Thread access FullRecalc={0} FromDataObject={1}, Symbol={2}", FullRecalc, FromDataObject, StrSymbol)
					);

				MTError.AddError(err);
			}
			catch (Exception ex)
			{
				// Any other failure is reported the same way, with the request flags and symbol in
				// the message.
				MTErrorObj.Actions act = MTErrorObj.Actions.Log;
				if (!IgnoreUpdateErrors)
					act |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;
				MTErrorObj err =
					new MTErrorObj(
						MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High,
						act,
						null,
						null,
						ex,
						string.Format("CDU = Thread access FullRecalc={0} FromDataObject={1}, Symbol={2}", FullRecalc, FromDataObject, StrSymbol)
					);

				MTError.AddError(err);
			}
		}
	}
}
