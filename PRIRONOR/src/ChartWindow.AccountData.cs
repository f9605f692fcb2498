/*
 * Refreshes a chart window's trade overlays from account data. A refresh pass consumes two request
 * flags and rebuilds the position beads, order capsules and fill markers while holding the capsule
 * list lock. It then compares the price-axis range before and after, and posts either a full
 * recalculate-and-repaint or a cheaper overlay refresh. The transaction pass sorts the symbol's
 * transactions, expands conditional children and removes duplicates. It then matches each
 * transaction to an existing capsule by order ID and moves capsules that nothing claimed to the
 * lingerer list. Fill markers are tagged open, close or both by replaying fills in time order
 * against a running quantity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		void _tradePopulateAccountData()
		{
			if (IsClosed || IsDisposed) return;
			// Only calc the ranges if the axis autoscale ranges have changed after processing the orders.
			// This divides the task into two separate smaller processes. The first is getting all the orders, Pos, and
			// Fills. The second, which happens only if needed, is to rebuild, recalc, and repaint.
			try
			{
				// Interlocked.Exchange reads and clears each flag in one step, so a request set
				// after this point stays set for the next pass instead of being lost.
				bool getTransNeeded = Interlocked.Exchange(ref _getTransNeeded, 0) != 0;
				bool getPosNeeded = Interlocked.Exchange(ref _getPosNeeded, 0) != 0;
				if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
					"ChartWindow.Trade - _tradePopulateAccountData: Symbol={0}, AccountKey={1}, TransNeeded={2}, PosNeeded={3}, TradeShowPos={4}, WinID={5}, SafeText={6}",
					StrSymbol, AccountKey, getTransNeeded, getPosNeeded, TradeShowPos, WinID, SafeText));
				// Get old widths of price charts if there is a non-zero Price Chart axis diplayed
				double oldMisOrTruWidthLow = double.MaxValue;
				// These sentinels remain when there is no chart or no visible price axis, so the
				// old range then reads as low above high.
				double oldMisOrTruWidthHigh = double.MinValue;
				if (Charts != null && Charts.Count > 0 && Charts[0].TheChart != null)
				{
					// The left axis takes precedence; the right axis is read only when the left
					// one is hidden.
					if (Charts[0].TheChart.Axes.Left.Visible)
					{
						oldMisOrTruWidthLow = Charts[0].TheChart.Axes.Left.Minimum;
						oldMisOrTruWidthHigh = Charts[0].TheChart.Axes.Left.Maximum;
					}
					else if (Charts[0].TheChart.Axes.Right.Visible)
					{
						oldMisOrTruWidthLow = oldMisOrTruWidthLow == double.MinValue ? Charts[0].TheChart.Axes.Right.Minimum :
													Math.Min(oldMisOrTruWidthLow, Charts[0].TheChart.Axes.Right.Minimum);
						oldMisOrTruWidthHigh = oldMisOrTruWidthHigh == double.MaxValue ? Charts[0].TheChart.Axes.Right.Maximum :
													Math.Max(oldMisOrTruWidthHigh, Charts[0].TheChart.Axes.Right.Maximum);
					}
				}
				PreserveCapPositions();
				// All capsule-list changes happen under this lock. Positions are rebuilt first
				// because the transaction pass reads VTR.PosCapsuleList to keep new order capsules
				// clear of position beads.
				lock (VTR.TradeCapsuleList)
				{
					if (getPosNeeded) _tradePopulatePositions();
					if (getTransNeeded) _tradePopTransactions();
					// make sure there is correct number of fill beads being displayed
					_tradePopShowFills();
				} // lock
				// calculate the widths of the price charts
				double newMisOrTruWidthLow = double.MaxValue;
				double newMisOrTruWidthHigh = double.MinValue;
				// The range is recomputed from the capsules just rebuilt; both bounds start at
				// sentinels and are updated through the ref arguments.
				TradeCapAdjustScaleMinMax(true, true, Rectangle.Empty, Rectangle.Empty, ref newMisOrTruWidthLow, ref newMisOrTruWidthHigh);
				// if width has changed, force recalc and repaint from beginning, else just do regular repaint
				if (Charts != null)
				{
					// Example: if a new order capsule at 105 pushes the axis maximum from 104 to
					// 105, the high bound differs and a full recalc is posted. If the range is
					// unchanged, only the overlays are repainted.
					if (newMisOrTruWidthLow != oldMisOrTruWidthLow || newMisOrTruWidthHigh != oldMisOrTruWidthHigh)
					{
						if (IsClosed || IsDisposed) return;
						ScrollBarCounter++;
						UIPost(RecalcAndPaintAllCharts, 1);
					}
					else
						UIPost(a =>
						{
							// The window can close between posting and running, so the check is
							// repeated on the UI side.
							if (IsClosed || IsDisposed) return;
							Charts.RefreshOverlays();
						});
				}
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null,
					null, ex); }
		}
		/// <summary>
		/// Walks descendants depth first and collects only completed transactions. It still
		/// descends through incomplete children, so a completed grandchild under an open child is
		/// gathered too. It loops over a copy of ChildTransactions.
		/// </summary>
		void UnwrapChildOrders(MTTradeTransaction T, List<MTTradeTransaction> TtoAdd)
		{
			if (T.ChildTransactions != null)
			{
				List<MTTradeTransaction> tt = new List<MTTradeTransaction>(T.ChildTransactions);
				for (int t = 0; t < tt.Count; t++)
				{
					MTTradeTransaction it = tt[t];
					if (it.IsComplete)
						TtoAdd.Add(it);
					UnwrapChildOrders(it, TtoAdd);
				}
			}
		}

		bool ReadyToPopTransactions
		{
			// True only once the first chart has had its X axis set, which the pixel-to-time
			// conversions used when placing new capsules depend on.
			get { return Charts != null && Charts[0] != null && Charts[0].XAxisHasBeenSet; }
		}
		void _tradePopTransactions()
		{
			// With no transactions or no account, the capsules, lingerers and fill list are left
			// exactly as they were.
			if (CurrentTransactions == null || Account == null)
				return;
			double totalFilledQTY = 0;
			var allTrans = CurrentTransactions.GetItemsBySymbol(Symbol.Symbol);
			// Newest first by OrderDT. This order decides which copy survives the duplicate
			// removal below.
			allTrans = allTrans.Cast<MTTradeTransaction>().OrderByDescending(trans => trans.OrderDT).ToList();
			if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
				"ChartWindow.Trade - _tradePopTransactions: Symbol={0}, allTrans={1}, AccountKey={2}, WinID={3} SafeText={4}",
				StrSymbol, allTrans.Count, AccountKey, WinID, SafeText));

			// A copy is passed because _tradePopShowFills sorts its argument in place, which would
			// otherwise reorder allTrans.
			_tradePopShowFills(new List<MTTradeTransaction>(allTrans));

			// remove any orders left over from "new orders"
			int i;
			// The loop runs backwards so that RemoveAt does not skip the next element. A
			// client-only capsule is dropped when its leg's order type shares no bit with the
			// editable types for that symbol type and routing.
			for (i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--)
			{
				TradeCapsule tc = VTR.TradeCapsuleList[i];
				if (tc.IsClientOnly)
				{
					var ord = GetOrderFromTradeCapsule(tc);
					var leg = ord.GetLeg(-1);
					var ordType = GetTicketEditOrderTypes(leg.Symbol.GetSymbolType(), leg.OrderType, leg.Routing);
					if ((leg.OrderType & ordType) == 0)
						VTR.TradeCapsuleList.RemoveAt(i); // not enough information to show this item / it is unneeded
				}
			}

			// Every capsule except client-only and filled ones starts as UnTouched. A transaction
			// that claims a capsule clears the flag, and any capsule still flagged after
			// reconciliation is moved to Lingerers.
			foreach (var tc in VTR.TradeCapsuleList)
			{
				// Init all capsule's UnTouched flag. These capsules may be orders that arrived before they hit the transaction queue.
				if (tc.IsClientOnly || tc.IsFilled)
				{
					tc.UnTouched = false;
				}
				else
					tc.UnTouched = true;
				tc.IsNew = false;
			}

			// makeup fake transactions for conditional orders not already represented
			int groupID = 1;
			for (i = 0; i < allTrans.Count; i++)
			{
				MTTradeTransaction trans = allTrans[i];
				if (!trans.IsOpen)
					continue; // conditionals can only be open or pending
				int posInGroup = 0;
				if (trans.ChildTransactions != null)
				{
					MTTradeTransaction Root = trans.RootOrder;
					bool first = true;
					var children = new List<MTTradeTransaction>(trans.ChildTransactions);
					foreach (MTTradeTransaction child in children)
					{
						// assign group id and position in group if not already assigned (because this is not a ReplaceWith child)
						if (trans.ParentOrder == null & first)
						{
							trans.GroupID = groupID++;
							trans.PosInGroup = posInGroup++;
						}
						else
						{
							posInGroup = trans.PosInGroup + 1;
						}
						child.GroupID = trans.GroupID;
						child.PosInGroup = posInGroup;
						first = false;
						switch (trans.ConditionalType)
						{
							case OrderConditionalType.OCOSeparate: // OCO orders are both top level and therefore can't test if anything has been filled
							case OrderConditionalType.OCOOneFill:
							case OrderConditionalType.OCOOneComplete:
							case OrderConditionalType.OCOReduceSize:
								// An OCO child stays pending while the parent has no fills, or
								// when it is not found or overridden and unfilled. Once the parent
								// is pending it stays pending, and it also becomes pending when
								// complete.
								child.IsPendingConditional = trans.FilledQTY == 0 || ((child.StatusID & (OrderStatus.OrderNotFound | OrderStatus.OverRide)) != 0 && child.FilledQTY == 0);
								trans.IsPendingConditional = trans.IsPendingConditional || trans.IsComplete;
								break;
							case OrderConditionalType.OTA:
								// An OTA child under an OCOReduceSize root is judged by the root's
								// fills rather than its direct parent's.
								if (Root.ConditionalType == OrderConditionalType.OCOReduceSize)
								{ // this is implicitly OCOReduceSize, since there is no OCOReduceSize explicitly to test.
									child.IsPendingConditional = Root.FilledQTY == 0 || ((child.StatusID & (OrderStatus.OrderNotFound | OrderStatus.OverRide)) != 0 && child.FilledQTY == 0);
								}
								break;
							case OrderConditionalType.IfTouched:
								break;
						}
						// Appending extends the loop bound allTrans.Count, so children are visited
						// later in this same loop and their own children are expanded too.
						allTrans.Add(child);
					}
				}
			}
			// For each element, an earlier (newer) match removes the later one. The first
			// occurrence in newest-first order is kept.
			for (int i1 = allTrans.Count - 1; i1 >= 1; i1--)
			{ // the first element has nothing before it to compare to
				for (int i2 = i1 - 1; i2 >= 0; i2--)
				{
					if (allTrans[i1].SameAs(allTrans[i2], false))
					{
						allTrans.RemoveAt(i1);
						break;
					}
				}
			}

			List<MTTradeTransaction> transToAdd = new List<MTTradeTransaction>();
			for (int i1 = allTrans.Count - 1; i1 >= 0; i1--)
			{
				var trans = allTrans[i1];
				// Completed descendants are collected into a separate list and appended after the
				// loop, so the indexes being walked stay valid.
				UnwrapChildOrders(trans, transToAdd);
			}
			allTrans.AddRange(transToAdd); // do this outside the loop so as not to mess with the fail-safe "i--"

			// Orders that were not found or overridden and never filled have nothing to show.
			allTrans.RemoveAll(a => ((a.StatusID & (OrderStatus.OrderNotFound | OrderStatus.OverRide)) != 0 && a.FilledQTY == 0));

			MatchFakeChildOrderIDs(allTrans);
			for (int i5 = 0; i5 < allTrans.Count; i5++)
			{
				MTTradeTransaction iT = allTrans[i5];
				// The key is OrderID followed by ClientOrderID. A capsule matches either this
				// exact key or any key starting with OrderID alone. Example: OrderID "123" and
				// ClientOrderID "A" give "123A", and a capsule keyed "123B" also matches.
				string sOrdID = iT.OrderID + iT.ClientOrderID;
				string sOnlyOrderID = iT.OrderID;
				// An empty prefix would make StartsWith match every capsule, so a non-empty
				// fallback replaces it.
				if (string.IsNullOrEmpty(sOnlyOrderID)) sOnlyOrderID = "something";
				double nFillQty = iT.FilledQTY;
				if (nFillQty > 0) // we've got fills to show
				{
					totalFilledQTY += nFillQty;
					// if there's a pending modify, remove it since it has been satisfied
					int ind = VTR.TradeCapsuleList.FindIndex(a => (a.OrderID == sOrdID || a.OrderID.StartsWith(sOnlyOrderID)) && a.IsModify && a.IsUnsentModify);
					if (ind > -1)
					{
						VTR.TradeCapsuleList.RemoveAt(ind);
					}
					// A pending capsule for these IDs is preferred; otherwise the first capsule
					// matching the key is updated.
					ind = VTR.TradeCapsuleFindPending(iT.OrderID, iT.ClientOrderID);
					if (ind == -1) ind = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == sOrdID || a.OrderID.StartsWith(sOnlyOrderID));
					bool saveChanges = false;
					if (ind > -1)
					{
						var fo = VTR.TradeCapsuleList[ind];
						fo.RemoveOldCopy();
						fo.RemoveModify();
						fo.RemainingQty = iT.RemainingQTY;
						// MarkAsFilled is stamped only on the first transition to fully filled, so
						// later passes keep the original time.
						if (!fo.IsFilled && iT.RemainingQTY == 0)
						{
							fo.MarkAsFilled = DateTime.UtcNow;
						}
						fo.FilledQty = nFillQty;
						fo.TheTransaction = iT;
						fo.SubmitOrder = null;
						fo.PendingTransmit = false;
						fo.PendingModify = false;
						fo.UnTouched = false;
						fo.MakeMoveable();
						saveChanges = true;
					}
					ind = VTR.TradeCapsuleList.FindIndex(a => (a.OrderID == sOrdID || a.OrderID.StartsWith(sOnlyOrderID)) && a.IsOldCopy);
					if (ind > -1)
					{
						VTR.TradeCapsuleList.RemoveAt(ind);
					}
					// A filled order whose capsule was updated is finished here. Only a partial
					// fill with no existing capsule falls through, and it still has to be open to
					// get a capsule.
					if (!iT.IsPartialFill || saveChanges)
						continue;
					// fall through to add this order anyway
				}
				if (!iT.IsOpen)
					continue;
				int tempN = -1;


				// Only an untouched, non-modify capsule qualifies, so a capsule already claimed
				// earlier in this pass cannot be matched twice.
				tempN = VTR.TradeCapsuleFindPending(iT.OrderID, iT.ClientOrderID);
				if (tempN == -1)
					tempN = VTR.TradeCapsuleList.FindIndex(a => (a.OrderID == sOrdID || a.OrderID.StartsWith(sOnlyOrderID)) &&
						(a.UnTouched && !a.IsModify)); // find the "untouched" unpended capsule
				TradeCapsule tc;
				if (!(tempN == -1))
				{
					tc = VTR.TradeCapsuleList[tempN];
					if (MTSettings.IsCoreDeveloper)
					{
						Trace.WriteLine(string.Format("DEV: _tradePopTransactions: FOUND capsule #{0} - {1}=={2} || {3}.StartsWith({4})",
							tempN, tc.OrderID, sOrdID, tc.OrderID, sOnlyOrderID));
						if (tc.OrderID == sOrdID || tc.OrderID.StartsWith(sOnlyOrderID))
						{
						}
						else
							Trace.WriteLine("DEV: _tradePopTransactions: NO, DID NOT MATCH!!! " +
								tc.OrderID + "==" + sOrdID + " || " + tc.OrderID + ".StartsWith(" + sOnlyOrderID);
					}
					// Every placeholder of the same conditional order, tc included, is added to
					// Lingerers, but only the others leave the list. Removing an index below tempN
					// shifts tc down, so tempN is decremented: with tempN 5, removing index 2
					// leaves tc at 4.
					if (tc.IsFakeTransaction)
					{
						// retire the other placeholder capsules of the same conditional order
						for (int i6 = VTR.TradeCapsuleList.Count - 1; i6 >= 0; i6--)
						{
							TradeCapsule fake = VTR.TradeCapsuleList[i6];
							if (fake.IsFakeTransaction && VTR.SameConditionalOrder(tc, fake))
							{
								VTR.Lingerers.Add(fake);
								if (fake != tc)
								{
									if (tempN > i6) tempN--;
									VTR.TradeCapsuleList.RemoveAt(i6);
								}
							}
						}
					}
					// The capsule's own key is adopted so the modify lookup below finds modifies
					// filed under it.
					sOrdID = tc.OrderID;
					// Example: server remaining 7 and capsule remaining 10 give -3. A pending
					// modify of Qty 10 becomes 7, clamped at 0. If the quantity spinner is showing
					// this order with Tag 1, its value moves by the same amount on the UI thread.
					double qtyChange = iT.RemainingQTY - tc.RemainingQty;
					if (qtyChange != 0)
					{
						// carry the quantity change over to a pending modify of this order
						int modIndex = VTR.TradeCapsuleList.FindIndex(a => (a.OrderID == sOrdID || a.OrderID.StartsWith(sOnlyOrderID)) && a.IsModify);
						if (modIndex >= 0)
						{
							TradeCapsule modTC = VTR.TradeCapsuleList[modIndex];
							modTC.Qty = Math.Max(modTC.Qty + qtyChange, 0);
							if (numQtyOrderID == sOrdID && numQty.Visible && (int)numQty.Tag == 1)
							{
								decimal newValue = numQty.GetValue((decimal)modTC.Qty) + (decimal)qtyChange;
								UIPost(a => { numQty.SetProposedValue(newValue); });
							}
						}
					}
				}
				else
				{
					tc = new TradeCapsule();
				}
				// The quantity before it is overwritten from the transaction; the replace-with
				// branch compares against it to detect a size change.
				double newQty = tc.Qty;
				tc.UnTouched = false;
				tc.MakeMoveable();
				tc.OrderID = sOrdID;
				if (tc.PendingModify)
					tc.PendingModify = false;
				tc.PendingTransmit = false;
				tc.Action = iT.IsBuy ? OrderAction.Buy : OrderAction.Sell;
				SymbolData chartSymbol = ChartData?.Symbol;
				// Market-style orders track the last price until filled. Trailing types store the
				// trailing parameter in Price, and two-price types put the limit in Price2.
				switch (iT.OrderType)
				{
					case OrderType.Market:
					case OrderType.MOC:
					case OrderType.MarketLimit:
						if (!tc.IsFilled)
						{
							if (chartSymbol == null)
							{
								SymbolData sd = SData.Current.FindSymbolItem(Symbol, true);
								if (sd != null) tc.Price = sd.Last;
							}
							else tc.Price = chartSymbol.Last;
						}
						break;
					case OrderType.Limit:
					case OrderType.LOC:
					case OrderType.LimitIfTouched:
						tc.Price = iT.LimitPrice;
						break;
					case OrderType.StopMarket:
						tc.Price = iT.StopPrice;
						break;
					case OrderType.StopLimit:
					case OrderType.OCO:
						tc.Price = iT.StopPrice;
						tc.Price2 = iT.LimitPrice;
						break;
					case OrderType.TStop:
					case OrderType.TrailingStopClose:
					case OrderType.TStopPT:
					case OrderType.TrailingStopPercentClose:
						tc.Price = iT.TrailingParam;
						break;
					case OrderType.TStopLimit:
						tc.Price = iT.TrailingParam;
						tc.Price2 = iT.LimitPrice;
						break;
				}
				tc.Qty = iT.QTY;
				tc.RemainingQty = iT.RemainingQTY;
				tc.FilledQty = iT.FilledQTY;
				tc.TheTransaction = iT;
				tc.SubmitOrder = null;
				// set position price
				if (chartSymbol != null) tc.CalcPositionPrice(VTR.TradeCapsuleList, chartSymbol.Last,
					GetAdjustedPrice(chartSymbol.Last), chartSymbol.MinTickSize, false);
				if (tempN == -1)
				{
					long xCreation;
					int xPos;
					// A capsule that lingered from an earlier pass gives back its X position. A
					// non-zero creation X means it is an existing order reappearing, so it is not
					// new.
					VTR.Lingerers.FindAndRemoveXPos(tc, out xCreation, out xPos);
					tc.XPixPos = xPos;
					if (xCreation != 0)
					{
						tc.XPos = xCreation;
						tc.IsNew = false;
					}
					else
					{
						// Otherwise the default pixel X is converted to a data X through the
						// bottom axis; without chart data, XPos is 0.
						var gCapPos = GetgCapPosition(tc);
						tc.XPixPos = gCapPos;
						tc.XPos = ChartData?.ChartXToOrig(Charts[0].TheChart.Axes.Bottom.CalcPosPoint(tc.XPixPos)) ?? 0;
					}
					// Rectangle.Intersect returns an empty rectangle when there is no overlap, so
					// a non-zero Left means the capsule would cover the bead's row. The capsule is
					// then moved right: a pill at Left 100 and Width 40 gives XPixPos 160. On an
					// inverted chart the price is negated first.
					if (TradeShowPos && Charts != null)
					{
						for (int t = 0; t < VTR.PosCapsuleList.Count; t++)
						{
							PosCapsule posBead = VTR.PosCapsuleList[t];
							if (posBead.Price == 0)
								continue;
							Rectangle posLeftTopTarget = posBead.RPill;
							Axis rAxis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
							int TempYPos = rAxis.CalcPosValue(IsInverted ? -tc.Price : tc.Price);
							Rectangle newLocation = new Rectangle(posLeftTopTarget.Left, TempYPos - posLeftTopTarget.Height / 2,
																	posLeftTopTarget.Width, posLeftTopTarget.Height);
							if (Rectangle.Intersect(posLeftTopTarget, newLocation).Left != 0)
							{
								tc.XPixPos = posLeftTopTarget.Left + posLeftTopTarget.Width * 3 / 2;
								tc.XPos = ChartData?.ChartXToOrig(Charts[0].TheChart.Axes.Bottom.CalcPosPoint(tc.XPixPos)) ?? 0;
							}
						} // end of for
					} // end of if TradeShowpos
					tc.BeenDrawn = false;
					VTR.TradeCapsuleList.Add(tc);
				}
				else
					VTR.TradeCapsuleList[tempN] = tc;
				// A replace-with rebuilds the matching modify capsule from tc. It keeps the
				// modify's prices and X positions, and keeps its quantity unless the order's
				// quantity changed in this update.
				if (tc.IsOldCopy) // this was a replacewith, remove modify order at same price
				{
					sOrdID = iT.OrderID + iT.ClientOrderID;
					tempN = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == sOrdID && a.IsModify);
					if (tempN != -1)
					{
						TradeCapsule newModTC = VTR.TradeCapsuleList[tempN];
						double price = newModTC.Price;
						double price2 = newModTC.Price2;
						long posx = newModTC.XPos;
						int pixPosx = newModTC.XPixPos;
						double newQ = newModTC.Qty;
						newModTC = tc.MakeModifyCopy();
						newModTC.Price = price;
						newModTC.Price2 = price2;
						newModTC.XPos = posx;
						newModTC.XPixPos = pixPosx;
						if (newQty != tc.Qty)
							newQ = tc.Qty;
						newModTC.Qty = newQ;
						newModTC.OrderID = sOrdID;
						newModTC.UnTouched = false;
						newModTC.MakeMoveable();
						VTR.TradeCapsuleList[tempN] = newModTC;
					}
				}
				// A confirmed modify clears its modify state, and the old copy it replaced is
				// removed.
				if (tc.IsModify)
				{
					tc.RemoveModify();
					tempN = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == sOrdID && a.IsOldCopy);
					if (tempN != -1)
						VTR.TradeCapsuleList.RemoveAt(tempN);
				}
				// The key is reset because sOrdID may have been replaced by the matched capsule's
				// key above.
				tc.OrderID = iT.OrderID + iT.ClientOrderID;
			}
			// A new child capsule takes the X position of a capsule whose transaction is its
			// parent order, so the bracket lines up.
			for (int i1 = 0; i1 < VTR.TradeCapsuleList.Count; i1++)
			{
				var tc = VTR.TradeCapsuleList[i1];
				if (tc.IsNew)
				{
					for (int i2 = 0; i2 < VTR.TradeCapsuleList.Count; i2++)
					{
						var ttc = VTR.TradeCapsuleList[i2];
						if (i2 == i1 || ttc.IsNew)
							continue;
						if (tc.TheTransaction == null || ttc.TheTransaction == null)
							continue;
						if (tc.TheTransaction?.ParentOrder?.OrderID == ttc.TheTransaction.OrderID)
						{
							tc.XPos = ttc.XPos;
						}
					}
				}
			}
			// remove all capsules that should be removed
			for (i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--)
			{
				var tc = VTR.TradeCapsuleList[i];
				// Capsules that no transaction claimed in this pass go to Lingerers, where a later
				// pass can recover their X position.
				if (tc.UnTouched)
				{
					VTR.Lingerers.Add(tc);
					VTR.TradeCapsuleList.RemoveAt(i);
				}
			}
			// remove any old copies with no matching modified copy, i.e.l they just sent in an order to replace a single transmit with a double transmit, bracket
			for (i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--)
			{
				var tc = VTR.TradeCapsuleList[i];
				if (tc.IsOldCopy)
				{
					bool found = false;
					for (int i2 = 0; i2 < VTR.TradeCapsuleList.Count; i2++)
					{
						if (i2 == i)
							continue;
						var tc2 = VTR.TradeCapsuleList[i2];
						if (tc2.IsModify && tc2.OrderID == tc.OrderID)
						{
							found = true;
							break;
						}
					}
					if (!found)
						tc.RemoveOldCopy();
				}
			} // end of for
			 // remove any cancelled (optimistic cancels, rejected cancels, etc.)
			for (i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--)
			{
				var tc = VTR.TradeCapsuleList[i];
				// The flag is cleared before the call, so each pending cancel is passed to
				// TradeCap_CancelOne once per pass.
				if (!tc.IsClientOnly && tc.PendingCancel)
				{
					tc.PendingCancel = false;
					TradeCap_CancelOne(tc);
				}
			}
			VTR.Lingerers.AdvanceRefresh();
			// Position calculations are posted only when the total filled quantity across
			// transactions changed since the last pass.
			if (_lastTotalFillsQTY != totalFilledQTY)
			{
				_lastTotalFillsQTY = totalFilledQTY;
				UIPost(a => { CheckPositionCalcs(); });
			}
			if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
				"ChartWindow.Trade._tradePopTransactions: Symbol={0}, AccountKey={1}, Transaction List.Count={2}, VTR.TradeCapsuleList.Count={3}, totalFilledQTY={4}, WinID={5} SafeText={6}",
				StrSymbol, AccountKey, allTrans.Count, VTR.TradeCapsuleList.Count, totalFilledQTY, WinID, SafeText));
		}
		void _tradePopShowFills(List<MTTradeTransaction> Translist = null)
		{
			if (!TradeShowFilledTrans) return;
			// Without an argument, all filled transactions for this symbol are fetched.
			if (Translist == null && CurrentTransactions != null)
			{
				Translist = CurrentTransactions.GetItems(0);
				Translist = Translist.Cast<MTTradeTransaction>().Where(trans => trans.Symbol == Symbol.Symbol && trans.IsFilled).OrderByDescending(trans => trans.FilledDT).ToList();
			}
			if (Translist == null || Translist.Count == 0)
			{
				lock (ShowFills)
				{
					ShowFills.Clear();
				}
			}
			else
			{
				double qt = 0;
				int posCount = 0;
				// The running quantity starts from the sum of this symbol's current positions, and
				// fills are replayed onto it.
				if (CurrentPositions != null && CurrentPositions.Items.Count > 0)
				{
					foreach (MTTradePosition pos in CurrentPositions.Items)
						if (pos.Symbol == Symbol.Symbol)
						{
							qt += pos.QTY;
							posCount++;
						}
				}
				if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
					"ChartWindow.Trade._tradePopShowFills: Symbol={0}, AccountKey={1}, PList.Count={2}, posCount={3} POS.QTY={4} Translist.Count={5} VTR.PosCapsuleList.Count={6}, WinID={7} SafeText={8}",
					StrSymbol, AccountKey, CurrentPositions?.Items.Count ?? 0, posCount, qt, Translist.Count, VTR.PosCapsuleList.Count, WinID, SafeText));
				// sort positions by transaction time so we can accurately track where we are
				Translist.Sort((a, b) => a.FilledDT.CompareTo(b.FilledDT));
				lock (ShowFills)
				{
					// add up our fills
					ShowFills.Clear();
					for (int i = 0; i < Translist.Count; i++)
					{
						var trans = Translist[i];
						double fillqty = trans.FilledQTY;
						if (fillqty > 0)
						{ // we've got a fill to show
							char op = '-'; // O=open, C=close, B=both
							double newQty;
							// Example: a buy of 8 at -5 gives 3 and crosses zero, so 'B'. A sell
							// of 4 at 10 gives 6, which shrinks the size, so 'C'. A buy of 3 at 0
							// gives 'O'.
							if (trans.IsBuy)
							{
								newQty = qt + fillqty;
								if (qt < 0 && newQty > 0) op = 'B';
								else if (Math.Abs(qt) > Math.Abs(newQty)) op = 'C';
								else op = 'O';
							}
							else
							{ // trans.IsSell == true
								newQty = qt - fillqty;
								if (qt > 0 && newQty < 0) op = 'B';
								else if (Math.Abs(qt) > Math.Abs(newQty)) op = 'C';
								else op = 'O';
							}
							if (MTLogging.Level(TRADEBEADS_MAX)) Trace.WriteLine(string.Format("ChartWindow.Trade._tradePopShowFills-DETAIL: " +
								"Symbol={0}, fillQTY={1} OpenClose={2} OldQty={3} NewQty={4}, TRANS: {5}", StrSymbol, fillqty, op, qt, newQty, trans.GetDescription()));
							qt = newQty;
							DateTime fillDT = trans.FilledDT;
							// LastTransactionDT stands in when the fill time was never set.
							if (fillDT == DateTime.MinValue) fillDT = trans.LastTransactionDT;
							ShowFills.Add(new ShownFill(fillqty, trans.FilledPrice, fillDT, trans.IsBuy, op));
						}
					}
				}
			}
		}
	}
}
