/*
 * Recomputes the subtotal rows and the grand-total row of the quote grid from the symbol rows
 * beneath them. Under the grid's cell update lock it copies each qualifying row's QuoteRowManager
 * together with its group number. Outside the lock it sums those rows per group. For stock grids
 * it then writes each group's sums into that group's node row. The grand-total row is rewritten
 * only when the total value, the day or a group's previous close has changed, and that rewrite is
 * fed back to the row as a tick.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Themes;
using PRIRONOR;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Timers;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost , IUIThreading
	{
		
		/// <summary>
		/// Runs one full totals pass; it returns without doing anything if the control or its
		/// parent window is disposed or closed.
		/// </summary>
		internal virtual void TotalCalc(object dummy = null)
		{
			if (IsDisposed || MTParent is null || MTParent.IsClosed || MTParent.IsDisposed)
				return;
		
			List<TotalCalcRec> totalCalcRecs = null;
			List<TotalCalcQRMs> totalCalcRecs2 = null;
			int groupIndex;
			// True when this control is a TradeTransactionsUC; that branch puts every row into
			// group 0 and sums position fields instead of portfolio item fields.
			var isTradePositionsUC = this is PRIRONOR.Trading.TradeTransactionsUC;
			try
			{
				DateTime lastRollover;
				Double totPrice;
				QuoteRowManager totalRow;
				TimeFrame currentTimeFrame;
				bool isRTH;
				bool isNewDay;
				// Rows are read only while holding the grid's cell update lock, so the row set
				// cannot change during the snapshot; the summing below works on the copied list
				// after the lock is released.
				lock (Grid.CellUpdateLock)
				{
					// These are checked again inside the lock because the grid or its nodes can be
					// torn down between the first check and taking the lock.
					if (MTParent is null || MTParent.IsClosed || Grid is null || Grid.Nodes is null || colGroupID is null || Grid.Nodes.Count() == 0)
						return; // abort;
					groupIndex = colGroupID.Index;
			
					if (MTLogging.Level(30))
						Trace.WriteLine("TOTALS Calc STARTED");
					// Node 0's cell range also covers its own total row. Moving minRow down or
					// maxRow up by one leaves only data rows.
					var parentRange = Grid.Nodes[0].GetCellRange();
					var minRow = parentRange.TopRow;
					var maxRow = parentRange.BottomRow;
					// don't include total row (if exists) in calcs
					if (Grid.SubtotalPosition == C1.Win.C1FlexGrid.SubtotalPositionEnum.AboveData)
						minRow++;
					else
						maxRow--;
					// Trade rows must be visible to count, so hidden rows drop out of the totals;
					// stock rows need an Int32 in the group column instead.
					if (isTradePositionsUC)
					{
						// trade positions
						totalCalcRecs2 = (from r in Grid.Rows.Cast<Row>()
									      where r.Index >= minRow
									      && r.Index <= maxRow
									      && IsSymbolRow(r)
									      && r.Visible
									      && r.UserData is QuoteRowManager prm
									      && prm.SymbolData as MTSymbol != null
									      select new TotalCalcQRMs
									      {
										     RowGroup = 0,
										     QRM = r.UserData as QuoteRowManager
									      }).ToList();
					}
					else
					{
						// stocks
						totalCalcRecs2 = (from r in Grid.Rows.Cast<Row>()
									      where r.Index >= minRow
									      && r.Index <= maxRow
									      && IsSymbolRow(r)
									      && r.UserData is QuoteRowManager prm
									      && prm.SymbolData as MTSymbol != null
									      && r[groupIndex] is Int32
									      select new TotalCalcQRMs
									      {
										     RowGroup = (Int32)r[groupIndex],
										     QRM = r.UserData as QuoteRowManager
									      }).ToList();
					}
				}
				if (isTradePositionsUC)
				{
					// The value basis is read once, so every row's unrealized gain is computed
					// with the same setting.
					var pvb = MTSettings.PortValueBasis;
					// trade positions
					totalCalcRecs = (from g in
								     (from row in totalCalcRecs2
								      group row by row.RowGroup into gs
								      select gs)
							      select new TotalCalcRec
							      {
								     RowGroup = g.Key,
								     CalcRealizedPL = g.Sum(row => row.QRM.PositionSymbol.CalcRealizedPL),
								     CalcUnrealizedPL = g.Sum(row => row.QRM.PositionSymbol.CalcUnrealizedPL),
								     Open = g.Sum(row => row.QRM.PositionSymbol.GetOpenValue(row.QRM.SymbolData)),
								     PrevClose = g.Sum(row => row.QRM.PositionSymbol.GetPrevCloseValue(row.QRM.SymbolData)),
								     Value = g.Sum(row => Math.Abs(row.QRM.PositionSymbol.GetValue(row.QRM.SymbolData))),
								     Paid = g.Sum(row => Math.Abs(row.QRM.GridSymbol.GetCost(row.QRM.SymbolData))),
								     QTY = g.Sum(row => Math.Abs(row.QRM.GridSymbol.QTY)),
								     TotalGainRealizedDLR = g.Sum(row => row.QRM.PositionSymbol.RealizedGAIN),
								     TotalGainUnrealizedDLR = g.Sum(row => row.QRM.GetPosGainUnrealized(pvb)),
								     BoughtQTY = g.Sum(row => row.QRM.PositionSymbol.CalcBoughtQTY),
								     SoldQTY = g.Sum(row => row.QRM.PositionSymbol.CalcSoldQTY),
								     Dividends = g.Sum(row => row.QRM.SymbolData.Dividend * row.QRM.GridSymbol.QTY),
							      }).ToList();
				}
				else
				{
					// stocks
					totalCalcRecs = (from g in (from row in totalCalcRecs2
											    group row by row.RowGroup into gs
											    select gs)
								     select new TotalCalcRec
								     {
									    RowGroup = g.Key,
									    Open = g.Sum(row => row.QRM.PortItemSymbol.GetOpenValue(row.QRM.SymbolData)),
									    PrevClose = g.Sum(row => row.QRM.PortItemSymbol.GetPrevCloseValue(row.QRM.SymbolData)),
									    Value = g.Sum(row => row.QRM.PortItemSymbol.GetValue(row.QRM.SymbolData)),
									    Paid = g.Sum(row => row.QRM.GridSymbol.GetCost(row.QRM.SymbolData)),
									    Dividends = g.Sum(row => row.QRM.SymbolData.Dividend * row.QRM.GridSymbol.QTY),
								     }).ToList();
				}
				// totPrice is the whole grid's value; for example, groups worth 1500 and 500 give
				// 2000.
				totPrice = totalCalcRecs.Sum(i => i.Value);
				// The row owned by node 0 holds the grand totals.
				totalRow = (Grid.Nodes[0].Row as Row).UserData as QuoteRowManager;

				// check daily rollover
				currentTimeFrame = MTSettings.CurrentApp.GetTimeFrame(AutoRefreshTimeFrameID);
				// Without a timeframe for the auto-refresh ID, the current streamer's timeframe is
				// used; with neither, no rollover or regular-hours check happens.
				if (currentTimeFrame is null && CurrentStreamer != null)
					currentTimeFrame = CurrentStreamer.StreamerTimeframe;
				isNewDay = false;
				isRTH = false;
		
				lastRollover = DateTime.MinValue;
				var now = MTSettings.UtcNowSynced;
				if (currentTimeFrame != null)
				{
					// Takes the first rollover after this same moment one day earlier. With a
					// 17:00 rollover and now at 10:00, that is yesterday's 17:00; a totals
					// timestamp older than that means a new day.
					lastRollover = currentTimeFrame.GetNextRollover(now.AddDays(-1));
					isRTH = currentTimeFrame.IsRTH(now);
					// if last tick was on or after last rollover, don't reset high and low
					//   NOTE: this assumes that this class is called HERE (every X Seconds)
					//       AND every time a new quote comes in
					isNewDay = totalRow.SymbolData.TimeStamp < lastRollover;
				}
				var curPrevClose = false;

				if (isTradePositionsUC)
				{
					// For trade positions only the completion flag is set; no per-group node rows
					// are updated.
					totalRow.PositionSymbol.CalcCompleted = true;
				}
				else
				{
					foreach (var rowNode in Grid.Nodes[0].Nodes)
					{
						var nodeRowGroup = 0;
						if (!isTradePositionsUC)
							nodeRowGroup = (Int32)rowNode.Row[groupIndex];
						// A group whose rows were all filtered out has no record, so its node row
						// keeps its old values apart from the high/low reset.
						var totRec = totalCalcRecs.FirstOrDefault(g => g.RowGroup == nodeRowGroup);
						var qrm = rowNode.Row.UserData as QuoteRowManager;
						// High and Low are cleared first so the checks below seed them from the
						// new day's first value.
						if (isNewDay)
						{
							// today rolled over, reset high and low
							qrm.SymbolData.High = qrm.SymbolData.Low = 0;
						}
						if (totRec != null)
						{
							qrm.SymbolData.Last = totRec.Value;
							qrm.SymbolData.Dividend = totRec.Dividends;
							// Yield is a percentage of the group value; dividends of 50 on a value
							// of 2000 give 2.5, and a zero or negative value gives 0.
							if(qrm.SymbolData.Last <= 0)
								qrm.SymbolData.Yield = 0.0;
							else
								qrm.SymbolData.Yield = 100 * totRec.Dividends / qrm.SymbolData.Last;
							qrm.SymbolData.Open = totRec.Open;
							// curPrevClose is assigned again for each node, so after the loop it
							// holds the comparison for the last node that had a record.
							curPrevClose = qrm.SymbolData.PrevClose != totRec.PrevClose;
							qrm.SymbolData.PrevClose = totRec.PrevClose;
							
							if(!isTradePositionsUC)
								qrm.PortItemSymbol.Paid = totRec.Paid;
							
							if(qrm.GridSymbol is PortNodeItem)
								(qrm.GridSymbol as PortNodeItem).PortPT = totPrice == 0 ? 0 : (totRec.Value / totPrice);
							
							// & binds tighter than ||, so this reads High == 0 || (High < value &
							// isRTH); outside regular hours a high is only seeded, never raised.
							if (qrm.SymbolData.High == 0 || qrm.SymbolData.High < totRec.Value & isRTH)
								qrm.SymbolData.High = totRec.Value;
							if (qrm.SymbolData.Low == 0 || qrm.SymbolData.Low > totRec.Value & isRTH)
								qrm.SymbolData.Low = totRec.Value;
							qrm.SymbolData.TimeStamp = now;
							
							// add row to update queue for "changed streamer" update
							RowUpdateQueue?.Enqueue(new RowUpdateQueueItem(qrm.GridSymbol.ItemID, qrm, null));
						}
					}
				}
				if (isNewDay)
				{
					if (MTLogging.Level(10))
					{
						Trace.WriteLine($"TOTALS Calc: BEFORE DAILY ROLLOVER RESET: PortID={Portfolio?.PortID}, Text={MTParent.SafeText}, TimeframeID={currentTimeFrame?.ID}, lastRollover={lastRollover}, "
							+ $"\r\n\t\t\t\t\tTOTALS: Timestamp={totalRow?.SymbolData?.TimeStamp}, High={totalRow?.SymbolData?.High}, Low={totalRow?.SymbolData?.Low}, Last={totalRow?.SymbolData?.Last}, Open={totalRow?.SymbolData?.Open}, PrevClose={totalRow?.SymbolData?.PrevClose}", "~INF~");
					}
		
					// The grand-total row's High and Low are cleared before the update block,
					// which always runs on a new day and reseeds them.
					totalRow.SymbolData.High = totalRow.SymbolData.Low = 0;
				}
				// lastPortTotalPrice holds the total from the last pass that rewrote the row, so
				// passes where nothing moved skip all the work below.
				if (totPrice != lastPortTotalPrice || isNewDay || curPrevClose)
				{
					lastPortTotalPrice = totPrice;
					totalRow.SymbolData.Dividend = totalCalcRecs.Sum(i => i.Dividends);
					if (totPrice <= 0)
						totalRow.SymbolData.Yield = 0;
					else
						totalRow.SymbolData.Yield = 100 * totalRow.SymbolData.Dividend / totPrice;
					// Group sums are added again into the grand totals; in the trade branch
					// PrevClose, Paid and QTY are summed as absolute values.
					totalRow.SymbolData.Open = totalCalcRecs.Sum(i => i.Open);
					var origPrevClose = totalRow.SymbolData.PrevClose;
					double ask = 0;
					if (isTradePositionsUC)
					{
						totalRow.SymbolData.PrevClose = totalCalcRecs.Sum(i => Math.Abs(i.PrevClose));
						totalRow.PositionSymbol.Paid = totalCalcRecs.Sum(i => Math.Abs(i.Paid));
						totalRow.PositionSymbol.QTY = totalCalcRecs.Sum(i => Math.Abs(i.QTY));
						(totalRow as TotalQuoteRowManager).TotalGainRealizedDLR = totalCalcRecs.Sum(i => i.TotalGainRealizedDLR);
						(totalRow as TotalQuoteRowManager).TotalGainUnrealizedDLR = totalCalcRecs.Sum(i => i.TotalGainUnrealizedDLR);
						totalRow.PositionSymbol.CalcRealizedPL = totalCalcRecs.Sum(i => i.CalcRealizedPL);
						totalRow.PositionSymbol.CalcUnrealizedPL = totalCalcRecs.Sum(i => i.CalcUnrealizedPL);
						totalRow.PositionSymbol.CalcBoughtQTY = totalCalcRecs.Sum(i => i.BoughtQTY);
						totalRow.PositionSymbol.CalcSoldQTY = totalCalcRecs.Sum(i => i.SoldQTY);
					}
					else
					{
						totalRow.SymbolData.PrevClose = totalCalcRecs.Sum(i => i.PrevClose);
						totalRow.PortItemSymbol.Paid = totalCalcRecs.Sum(i => i.Paid);
						// For stocks, the dollar gain is computed after Paid and PrevClose are
						// set, and it is carried in the tick's Ask field.
						ask = (float)totalRow.PortItemSymbol.GetGainDLR(totalRow.SymbolData);
					}
					// Same precedence as the group rows: High and Low move with the total only
					// during regular hours, unless they are zero.
					if (totalRow.SymbolData.High == 0 || totalRow.SymbolData.High < totPrice & isRTH)
					{
						totalRow.SymbolData.High = totPrice;
					}
					if (totalRow.SymbolData.Low == 0 || totalRow.SymbolData.Low > totPrice & isRTH)
					{
						totalRow.SymbolData.Low = totPrice;
					}
					// The timestamp is set so the next pass's rollover test compares against this
					// update.
					totalRow.SymbolData.TimeStamp = now;
					
					// update the totals row in the grid
					var totalQuote = new TickQuote()
					{
						Price = (Single)totPrice,
						Bid = (float)totalRow.SymbolData.ChangePT,
						Ask = (float)ask,
						Volume = totalRow.SymbolData.Change,
						QuoteTime = totalRow.SymbolData.TimeStamp,
					};
					// These log entries record the state of the totals row after a rollover or a
					// previous-close change, at logging level 10.
					if (isNewDay)
					{
						if (MTLogging.Level(10))
						{
							Trace.WriteLine($"TOTALS Calc: AFTER DAILY ROLLOVER RESET: PortID={Portfolio?.PortID}, Text={MTParent?.SafeText}, TimeframeID={currentTimeFrame?.ID}, lastRollover={lastRollover}, "
								+ $"\r\n\t\t\t\t\tTOTALS: Timestamp={totalRow?.SymbolData?.TimeStamp}, High={totalRow?.SymbolData?.High}, Low={totalRow?.SymbolData?.Low}, Last={totalRow?.SymbolData?.Last}, Open={totalRow?.SymbolData?.Open}, origPrevClose={origPrevClose}, NEW PrevClose={totalRow?.SymbolData?.PrevClose}", "~INF~");
						}
					}
					else if (origPrevClose != totalRow.SymbolData.PrevClose)
					{
						if (MTLogging.Level(10))
						{
							Trace.WriteLine($"TOTALS Calc: PREV CLOSE CHANGED: PortID={Portfolio?.PortID}, Text={MTParent?.SafeText}, TimeframeID={currentTimeFrame?.ID}, lastRollover={lastRollover}, "
								+ $"\r\n\t\t\t\t\tTOTALS: Timestamp={totalRow?.SymbolData?.TimeStamp}, High={totalRow?.SymbolData?.High}, Low={totalRow?.SymbolData?.Low}, Last={totalRow?.SymbolData?.Last}, Open={totalRow?.SymbolData?.Open}, origPrevClose={origPrevClose}, NEW PrevClose={totalRow?.SymbolData?.PrevClose}", "~INF~");
						}
					}
					// Painting is suppressed while the tick is applied, and the finally block
					// turns it back on even if applying the tick throws.
					Grid.IgnorePaint = true;
					try
					{
						// Trade-position totals use UpdateFullQuoteWithTick, while stock totals go
						// through AddTick.
						if (isTradePositionsUC)
							totalRow.SymbolData.UpdateFullQuoteWithTick(totalQuote);  // patch to make Trade Positions UC (CPT.UC.TradePositionsUC) compatible
						else
							totalRow.SymbolData.AddTick(totalQuote);
					}
					finally
					{
						Grid.IgnorePaint = false;
					}
					// Listeners are notified of a minor change after the tick is applied.
					totalRow.SymbolData.Notify(SymbolDataChangeType.MinorUpdate);

					// add row to update queue for "changed streamer" update
					RowUpdateQueue?.Enqueue(new RowUpdateQueueItem(totalRow.GridSymbol.ItemID, totalRow, null));

					if (colPortPT != null)
					{
						// editor total row doesn't calc PT, but we need the data for max and min calculations.
						UIPost(a =>
						{
							if (IsDisposed || MTParent is null || MTParent.IsClosed || MTParent.IsDisposed)
								return;
							if (colPortPT != null)
								colPortPT.Invalidate();
						});
					}
				}
				// The row update runs on every pass that gets this far, whether or not the totals
				// row changed.
				UpdateRowAsync(false);
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so a failed pass does not stop later passes.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"BaseQuoteGrid - TotalCalc ERROR: {ex.Message}", null, ex, "PortTotalCalc");
			}
		}
	}
}
