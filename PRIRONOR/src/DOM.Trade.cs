using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using RegWin;

namespace PRIRONOR
{
	public partial class DOMWindow : IMessageFilter, ISharableObject
	{
		/// <summary>
		/// Re-prices every price-pegged capsule from the current book or quote and redraws only
		/// when at least one price actually changed. Runs under the capsule list lock, so UI work
		/// is posted after the lock is released.
		/// </summary>
		void UpdatePeggedCapsules()
		{
			bool bNeedRedraw = false;
			lock (VTR.TradeCapsuleList)
			{
				foreach (TradeCapsule TC in VTR.TradeCapsuleList)
				{
					if (lastSymData != null &&
						(TC.IsModify || TC.IsClientOnly) && TC.Peg != PricePegMode.None && TC.CanPeg
						)
					{
						double NewPrice = 0;
						switch (TC.Peg)
						{
							case PricePegMode.Bid:
								// Depth prices at or below ten ticks are treated as absent, so the
								// quote's bid is used instead. For example, with a 0.25 increment
								// a best bid of 2.00 or less is ignored.
								if (MaxBidPrice > dblPriceInc * 10)
									NewPrice = MaxBidPrice;
								else
									NewPrice = lastSymData.Bid;
								break;
							case PricePegMode.Ask:
								if (MinAskPrice > dblPriceInc * 10)
									NewPrice = MinAskPrice;
								else
									NewPrice = lastSymData.Ask;
								break;
							case PricePegMode.Last:
								NewPrice = lastSymData.Last;
								break;
							case PricePegMode.Mid:
								// Mid needs both sides. If neither the depth nor the quote has
								// both a bid and an ask, NewPrice stays 0 and the capsule keeps
								// its old price.
								if (MaxBidPrice > dblPriceInc * 10 && MinAskPrice > dblPriceInc * 10)
									NewPrice = (MaxBidPrice + MinAskPrice) / 2;
								else if (lastSymData.Bid != 0 && lastSymData.Ask != 0)
									NewPrice = (lastSymData.Bid + lastSymData.Ask) / 2;
								break;
							case PricePegMode.Offset:
								// Offset adds PegOffsetAmount in price units to the chosen side. A
								// bid of 100.00 with offset -0.50 gives 99.50.
								switch (TC.OffsetPeg)
								{
									case PricePegMode.Bid:
										if (MaxBidPrice > dblPriceInc * 10)
											NewPrice = MaxBidPrice + TC.PegOffsetAmount;
										else if (lastSymData.Bid != 0)
											NewPrice = lastSymData.Bid + TC.PegOffsetAmount;
										break;
									case PricePegMode.Ask:
										if (MinAskPrice > dblPriceInc * 10)
											NewPrice = MinAskPrice + TC.PegOffsetAmount;
										else if (lastSymData.Ask != 0)
											NewPrice = lastSymData.Ask + TC.PegOffsetAmount;
										break;
									case PricePegMode.Last:
										if (lastSymData.Last != 0)
											NewPrice = lastSymData.Last + TC.PegOffsetAmount;
										break;
								}
								break;
							case PricePegMode.OffsetPT:
								// OffsetPT treats PegOffsetAmount as a percent. A bid of 200 with
								// offset 1.5 gives 200 * 101.5 / 100 = 203.
								switch (TC.OffsetPeg)
								{
									case PricePegMode.Bid:
										if (MaxBidPrice > dblPriceInc * 10)
											NewPrice = MaxBidPrice * (100 + TC.PegOffsetAmount) / 100;
										else if (lastSymData.Bid != 0)
											NewPrice = lastSymData.Bid * (100 + TC.PegOffsetAmount) / 100;
										break;
									case PricePegMode.Ask:
										if (MinAskPrice > dblPriceInc * 10)
											NewPrice = MinAskPrice * (100 + TC.PegOffsetAmount) / 100;
										else if (lastSymData.Ask != 0)
											NewPrice = lastSymData.Ask * (100 + TC.PegOffsetAmount) / 100;
										break;
									case PricePegMode.Last:
										if (lastSymData.Last != 0)
											NewPrice = lastSymData.Last * (100 + TC.PegOffsetAmount) / 100;
										break;
								}
								break;
						}

						decimal NewModifyPrice = AdjustPrice((decimal)NewPrice);

						// A computed price of 0 means no usable source, so the capsule is left
						// unchanged rather than moved to zero. The capsule takes the price rounded
						// to the price increment.
						if (NewPrice != 0 && TC.Price != (double)NewModifyPrice)
						{
							TC.Price = (double)NewModifyPrice;
							bNeedRedraw = true;
						}
					}
				}
			}

			if (bNeedRedraw)
			{
				RedrawDepth();
				UIPost(DoCapsuleButtons);
				UIPost(CalcSideLines);
			}
		}


		#region FakeFill "Execution" Logic
		/// <summary>
		/// Recursively collects completed descendants of T into TtoAdd, depth first. Incomplete
		/// children are not added, but their own children are still searched.
		/// </summary>
		void UnwrapChildOrders(MTTradeTransaction T, List<MTTradeTransaction> TtoAdd)
		{
			if (T.ChildTransactions != null)
			{
				List<MTTradeTransaction> oLists = new List<MTTradeTransaction>(T.ChildTransactions);

				// Remove child orders and unwrap them as plain orders instead for display
				for (int i = 0; i < oLists.Count; i++)
				{
					MTTradeTransaction T2 = oLists[i];
					if (T2.IsComplete)
						TtoAdd.Add(T2);

					UnwrapChildOrders(T2, TtoAdd);
				}
			}
		}


		/// <summary>
		/// Move all filled transactions to show fills, will then fill out the to and from of the list
		/// </summary>
		void _tradePopShowFills(List<MTTradeTransaction> Translist = null)
		{
			// Without a caller-supplied list, only transactions with fills are used. The list is
			// returned newest first.
			if (Translist == null && CurrentTransactions != null)
			{
				Translist = CurrentTransactions.GetItemsBySymbol(StrSymbol);
				Translist = Translist.Cast<MTTradeTransaction>().Where((trans) => trans.Fills != null).OrderByDescending((trans) => trans.FilledDT).ToList();
			}
			if (Translist == null || Translist.Count == 0)
			{
				lock (ShowFills)
					ShowFills.Clear();
			}
			else
			{
				// OldQty starts at the current net position summed across all matching positions.
				// Each fill below is then applied forward from that value.
				double OldQty = 0;
				int posCount = 0;
				if (CurrentPositions != null && CurrentPositions.Items.Count > 0)
					foreach (MTTradePosition P in CurrentPositions.Items)
						if (P.Symbol == Symbol.Symbol)
						{
							OldQty += P.QTY;
							posCount++;
						}

				if (MTLogging.Level(10))
					Trace.WriteLine(string.Format("ChartWindow.Trade._tradePopShowFills: Symbol={0}, AccountKey={1}, PList.Count={2}, posCount={3} POS.QTY={4} Translist.Count={5} VTR.PosCapsuleList.Count={6}, SafeText={7}", StrSymbol, AccountKey, CurrentPositions?.Items.Count ?? 0, posCount, OldQty, Translist.Count, VTR.PosCapsuleList.Count, SafeText));

				// Remove child orders and unwrap them as plain orders instead for display
				List<MTTradeTransaction> oLists = new List<MTTradeTransaction>();
				// Unwrapped children are gathered first and appended after the loop, so Translist
				// is not changed while it is being walked.
				for (int i = Translist.Count - 1; i >= 0; i--)
				{
					MTTradeTransaction T = Translist[i];
					UnwrapChildOrders(T, oLists);
				}
				Translist.AddRange(oLists);
				// Fills must be replayed in execution order, because each fill's open/close mark
				// depends on the running quantity left by the earlier fills.
				Translist.Sort((a, b) => a.FilledDT.CompareTo(b.FilledDT));     // Sort this in execution order so we build a list of all the FROM and TO elements for display

				lock (ShowFills)
				{
					ShowFills.Clear();
					for (int i = 0; i < Translist.Count; i++)
					{
						MTTradeTransaction T = Translist[i];
						double Q = T.FilledQTY;
						if (Q > 0)
						{
							char OpenClose = '-';
							double NewQty;
							if (T.IsBuy)
							{
								NewQty = OldQty + Q;
								// 'B' marks a fill that crosses through zero, which is a reversal.
								// For example, OldQty -2 buying 5 gives 3. 'C' means the size
								// shrank, as in 5 selling 2 gives 3. Otherwise the fill is 'O',
								// including a fill from flat.
								if (OldQty < 0 && NewQty > 0)
									OpenClose = 'B';
								else if (Math.Abs(OldQty) > Math.Abs(NewQty))
									OpenClose = 'C';
								else
									OpenClose = 'O';
							}
							else
							{
								NewQty = OldQty - Q;
								if (OldQty > 0 && NewQty < 0)
									OpenClose = 'B';
								else if (Math.Abs(OldQty) > Math.Abs(NewQty))
									OpenClose = 'C';
								else
									OpenClose = 'O';
							}
							if (MTLogging.Level(20))
								Trace.WriteLine(string.Format("ChartWindow.Trade._tradePopShowFills-DETAIL: Symbol={0}, fillQTY={1} OpenClose={2} OldQty={3} NewQty={4}, TRANS: {5}", StrSymbol, Q, OpenClose, OldQty, NewQty, T.GetDescription()));

							OldQty = NewQty;
							DateTime FilledDT = T.FilledDT;
							// Fills without a recorded fill time fall back to the last transaction
							// time, so they still get a timestamp.
							if (FilledDT == DateTime.MinValue)
								FilledDT = T.LastTransactionDT;
							ShowFills.Add(new ShownFill(Q, T.FilledPrice, FilledDT, T.IsBuy, OpenClose));
						}
					}
					// After the open/close marks are assigned, the display list is re-sorted by
					// price. Execution order is not kept in ShowFills.
					ShowFills = ShowFills.Cast<ShownFill>().OrderBy((fill) => fill.Price).ToList();
				}
			}
		}



		/// <summary>
		/// Transactions have been updated, perform tasks
		/// </summary>
		void _tradePopTransactions()
		{
			if (CurrentTransactions == null)
				return;

			double TotalFillsQty = 0;

			List<MTTradeTransaction> Translist = CurrentTransactions.GetItemsBySymbol(Symbol.Symbol);

			_tradePopShowFills(Translist);

			// Every capsule starts as UnTouched except client-only ones, and filled or errored
			// ones when the account is unchanged. The sweep near the end moves any capsule the
			// server data does not touch into Lingerers.
			foreach (TradeCapsule TC in VTR.TradeCapsuleList)
			{
				if (TC.IsClientOnly)
					TC.UnTouched = false;
				else if ((TC.IsFilled || TC.IsErrored) && OldAccountKey == AccountKey)
					TC.UnTouched = false;
				else
					TC.UnTouched = true;
				TC.IsNew = false;
			}
			OldAccountKey = AccountKey;

			int GroupNumber = 1;
			// Build PosInGroup and other property lists
			for (int i = 0; i < Translist.Count; i++)
			{
				MTTradeTransaction TR = Translist[i];
				if (!TR.IsOpen)
					continue;

				int PosInGroup = 0;
				if (TR.ChildTransactions != null)
				{
					MTTradeTransaction TRroot = TR.RootOrder;
					bool IsFirstInGroup = true;
					List<MTTradeTransaction> oLists = new List<MTTradeTransaction>(TR.ChildTransactions);
					foreach (MTTradeTransaction TR2 in oLists)
					{
						// Only a root order opens a new group and takes position 0. Its children
						// take the next position after their parent, so nested children sit one
						// level deeper.
						if (TR.ParentOrder == null && IsFirstInGroup)
						{
							TR.GroupID = GroupNumber++;
							TR.PosInGroup = PosInGroup++;
						}
						else
							PosInGroup = (TR.PosInGroup + 1);

						TR2.GroupID = TR.GroupID;
						TR2.PosInGroup = PosInGroup;

						IsFirstInGroup = false;

						switch (TR.ConditionalType)
						{
							case PRIRONOR.Trading.OrderConditionalType.OCA:
							case PRIRONOR.Trading.OrderConditionalType.OTA:
							case PRIRONOR.Trading.OrderConditionalType.OTOCA:
							case PRIRONOR.Trading.OrderConditionalType.OTOCO_IF:
								// A child stays pending while its parent has no fill. It is also
								// pending when it ended (rejected, cancelled or complete) without
								// filling anything.
								TR2.IsPendingConditional = TR.FilledQTY == 0 || (TR2.StatusID & (OrderStatus.Rejected | OrderStatus.Canceled | OrderStatus.Filled)) != 0 && TR2.FilledQTY == 0;
								TR.IsPendingConditional = TR.IsPendingConditional || TR.IsComplete;
								break;
							case PRIRONOR.Trading.OrderConditionalType.OTOCO_OCO:
								if (TRroot.ConditionalType == OrderConditionalType.OTOCA)
								{
									TR2.IsPendingConditional = TRroot.FilledQTY == 0 || (TR2.StatusID & (OrderStatus.Rejected | OrderStatus.Canceled | OrderStatus.Filled)) != 0 && TR2.FilledQTY == 0;
								}
								break;
							case PRIRONOR.Trading.OrderConditionalType.None:
								break;
						}

						// Appending children to Translist while iterating by index makes this loop
						// visit them as well. Their own children get grouped in turn.
						Translist.Add(TR2);
					}

				}
			}

			List<MTTradeTransaction> oLists2 = new List<MTTradeTransaction>();
			for (int i = Translist.Count - 1; i >= 0; i--)
			{
				MTTradeTransaction T = Translist[i];
				UnwrapChildOrders(T, oLists2);
			}
			Translist.AddRange(oLists2);

			for (int i = 0; i < Translist.Count; i++)
			{
				MTTradeTransaction TR = Translist[i];
				if (TR.Symbol != Symbol.Symbol)
					continue;

				// Capsules are keyed by OrderID concatenated with ClientOrderID, not by either one
				// alone.
				string sOrdID = TR.OrderID + TR.ClientOrderID;
				string OurKeyForJson = TR.OrderID;
				if (string.IsNullOrEmpty(OurKeyForJson))
					OurKeyForJson = "something";

				double FilledQty = TR.FilledQTY;
				if (FilledQty > 0)
					TotalFillsQty += FilledQty;

				if (TR.StatusID == OrderStatus.Filled)
				{   // If it's complete, remove errored copies and old copies
					// A complete order cannot take a modify, so an unsent queued modify is dropped
					// first.
					int j3 = VTR.TradeCapsuleList.FindIndex((a) => a.OrderID == sOrdID && a.IsErrored == false && a.IsModify && a.IsUnsentModify);        // Remove any prequeued, unsent modifies since they can't be sent on a filled order
					if (j3 > -1)
					{
						VTR.RemoveTradeCap(j3);           //flush modify
					}
					j3 = VTR.TradeCapsuleFindPending(TR.OrderID, TR.ClientOrderID);
					if (j3 == -1)
						j3 = VTR.TradeCapsuleList.FindIndex((a) => (a).OrderID == sOrdID && a.IsErrored == false);
					if (j3 > -1)
					{
						TradeCapsule TC4 = VTR.TradeCapsuleList[j3];
						if (!TC4.IsFilled)
						{
							TC4.MarkAsFilled = DateTime.UtcNow;
						}
						TC4.RemoveOldCopy();         //blow away any prior order in a modify cycle
						TC4.RemoveModify();

						TC4.RemainingQty = 0;               //make sure this shows as being completely filled.
						TC4.FilledQty = FilledQty;
						TC4.TheTransaction = TR;
						TC4.SubmitOrder = null;
						TC4.PendingTransmit = false;
						TC4.PendingModify = false;
						TC4.UnTouched = false;
					}
					j3 = VTR.TradeCapsuleList.FindIndex((a) => (a.OrderID == sOrdID && a.IsOldCopy));
					if (j3 > -1)
					{
						VTR.RemoveTradeCap(j3);           //flush old order in a modify cycle that has been filled
					}
					// A complete order that is also a partial fill falls through and is rebuilt as
					// a live capsule. Other complete orders stop here.
					if (!TR.IsPartialFill)
						continue; // Otherwise after it's filled, re-create it as a partially filled order (it's not complete)
				}
				if (!TR.IsOpen) // ?? IsFilled was not sufficient, partial fills that existed were not copied, results in upper barriers that don't go away...
					continue; // Don't put these anywhere..

				// Okay, at this point we always make/copy the capsule, if needed
				int k2 = -1;
				k2 = VTR.TradeCapsuleFindPending(TR.OrderID, TR.ClientOrderID);
				if (k2 == -1)
					k2 = VTR.TradeCapsuleList.FindIndex((a) => ((a.OrderID == sOrdID) && a.IsErrored == false && a.UnTouched && !a.IsModify));      //does the capsule even exist?
				TradeCapsule Cap;
				if (k2 != -1)
				{
					Cap = VTR.TradeCapsuleList[k2];
					// If this is a fake transaction, we must remove ALL the other duplicate (assume to be lingering) capsules.
					if (Cap.IsFakeTransaction)
					{
						// The loop runs backward because entries are removed. k2 is decremented
						// when a removal lies before it, so it keeps pointing at Cap.
						for (int omg = VTR.TradeCapsuleList.Count - 1; omg >= 0; omg--)
						{
							TradeCapsule deadCapsule = VTR.TradeCapsuleList[omg];
							if (deadCapsule.IsFakeTransaction && deadCapsule != Cap && VTR.SameConditionalOrder(Cap, deadCapsule))
							{
								VTR.Lingerers.Add(deadCapsule);
								if (k2 > omg)
									k2--;
								VTR.TradeCapsuleList.RemoveAt(omg);
							}
						}
					}
					sOrdID = Cap.OrderID;
					// A change in remaining quantity is carried onto any pending modify. The
					// modify's Qty is clamped so it never goes below 0.
					double fdiff = TR.RemainingQTY - Cap.RemainingQty;
					if (fdiff != 0)
					{
						int j2 = VTR.TradeCapsuleList.FindIndex((a) => ((a.OrderID == sOrdID) && a.IsModify && !a.IsErrored));
						if (j2 >= 0)
						{
							TradeCapsule TC2 = VTR.TradeCapsuleList[j2];
							TC2.Qty = Math.Max(TC2.Qty + fdiff, 0);               //are we double checking to make sure this modify is as old as the other that is being modified?
						}
					}
				}
				else
					Cap = new TradeCapsule();                            //but if not we have to make one!

				double OldQty = Cap.Qty;

				Cap.SubmitOrder = null;
				Cap.UnTouched = false;
				Cap.OrderID = sOrdID;
				if (Cap.PendingModify)
					Cap.PendingModify = false;
				Cap.PendingTransmit = false;

				Cap.Action = TR.IsBuy ? OrderAction.Buy : OrderAction.Sell;
				switch (TR.OrderType)
				{
					case OrderType.Market:
					case OrderType.MOC:
					case OrderType.MarketIfTouched:
						// Market-type orders have no price of their own, so they display at the
						// last trade until the order is filled.
						if (!Cap.IsFilled)
							Cap.Price = lastSymData != null ? lastSymData.Last : 0;
						break;
					case OrderType.Limit:
					case OrderType.LOC:
					case OrderType.LimitIfTouched:
						Cap.Price = TR.LimitPrice;
						break;
					case OrderType.StopMarket:
					case OrderType.StopLimit:
					case OrderType.StopOnQuote:
						Cap.Price = TR.StopPrice;
						Cap.Price2 = TR.LimitPrice;
						break;
					case OrderType.TStop:
					case OrderType.TStopPT:
					case OrderType.TStopTick:
					case OrderType.TStopDLR:
						Cap.Price = TR.TrailingParam;
						break;
					case OrderType.TStopLimit:
						Cap.Price = TR.TrailingParam;
						Cap.Price2 = TR.LimitPrice;
						break;
				}

				double OldFilledQty = Cap.FilledQty;

				Cap.Qty = TR.QTY;
				Cap.RemainingQty = TR.RemainingQTY;
				Cap.FilledQty = FilledQty;
				Cap.TheTransaction = TR;
				if (k2 == -1)
				{
					// A new capsule reuses the screen position of a matching lingerer, so its
					// marker does not jump.
					VTR.Lingerers.FindAndRemoveXPos(Cap, out long tempXpos, out int tempPxPos);
					Cap.XPixPos = tempPxPos;
					Cap.XPos = tempXpos;
					VTR.AddTradeCap(Cap);             // Add it if not there
				}
				else
				{
					VTR.TradeCapsuleList[k2] = Cap;
				}

				if (Cap.IsOldCopy)
				{
					sOrdID = TR.OrderID + TR.ClientOrderID;
					k2 = VTR.TradeCapsuleList.FindIndex((a) => ((a.OrderID == sOrdID) && a.IsModify && !a.IsErrored));        //try and find a old copy that might already exist,
					if (k2 != -1)
					{
						TradeCapsule TC2 = VTR.TradeCapsuleList[k2];
						double oldPrice = TC2.Price;
						long oldXPos = TC2.XPos;
						int oldXPixPos = TC2.XPixPos;
						double oldQty = TC2.Qty;

						// The modify copy is rebuilt from the updated capsule but keeps the user's
						// chosen price and position. It keeps the old quantity unless this pass
						// changed Cap.Qty.
						TC2 = Cap.MakeModifyCopy();								//if so then, make a copy based on the upstream
						TC2.Price = oldPrice;
						TC2.XPos = oldXPos;
						TC2.XPixPos = oldXPixPos;
						if (OldQty != Cap.Qty)          // QTY was changed in the calling code
							oldQty = Cap.Qty;
						TC2.Qty = oldQty;
						TC2.OrderID = sOrdID;
						TC2.UnTouched = false;
						VTR.TradeCapsuleList[k2] = TC2;
					}
				}

				if (Cap.IsModify)
				{
					Cap.RemoveModify();                  //this is the actual modify which has come down, flush it now.
					k2 = VTR.TradeCapsuleList.FindIndex((a) => (a.OrderID == sOrdID && a.IsOldCopy && !a.IsErrored));
					if (k2 != -1)
						VTR.RemoveTradeCap(k2);                   //flush old order in a modify cycle since we have received an ack for the modify
				}

				// The composite key is restored, because sOrdID may have been replaced by
				// Cap.OrderID above.
				Cap.OrderID = TR.OrderID + TR.ClientOrderID;
			}

			//find and remove Orders which no longer exist on the server
			for (int i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--)
			{
				TradeCapsule TC3 = VTR.TradeCapsuleList[i];
				if (TC3.UnTouched)
				{
					VTR.Lingerers.Add(TC3);
					VTR.RemoveTradeCap(i);
				}
			}

			ForceOrderColumnResize = true;
			VTR.Lingerers.AdvanceRefresh();
			// Each UI post is retried once if the first attempt fails.
			if (!UIPost(ResizeAllGridColumnsDel, null, MTErrorObj.Actions.Log))
				UIPost(ResizeAllGridColumnsDel, null, MTErrorObj.Actions.Log);

			if (IsShown)
				RedrawDepth();

			if (!UIPost(DoCapsuleButtons, null, MTErrorObj.Actions.Log))
				UIPost(DoCapsuleButtons, null, MTErrorObj.Actions.Log);

			if (!UIPost(CalcSideLines, null, MTErrorObj.Actions.Log))
				UIPost(CalcSideLines, null, MTErrorObj.Actions.Log);

			// P&L is only recalculated when the total filled quantity changed since the last call.
			if (_lastTotalFillsQTY != TotalFillsQty)
			{       //If the amount of fills changed, update P&L
				// 12/11/2020 This causes blinky and bad data, call it later
				_lastTotalFillsQTY = TotalFillsQty;
				UIPost(CheckPositionCalcs, null, MTErrorObj.Actions.Log);
			}

			if (MTLogging.Level(10))
				Trace.WriteLine(string.Format("DOMWindow.Trade - _tradePopTransactions: Symbol={0}, AccountKey={1}, Transaction List.Count={2}, VTR.TradeCapsuleList.Count={3}, SafeText={4}", StrSymbol, AccountKey, Translist.Count, VTR.TradeCapsuleList.Count, SafeText));
		}

		/// <summary>
		/// Positions have been updated, perform tasks
		/// </summary>
		void _tradePopulatePositions()
		{
			bool bNewCap = false;
			List<MTTradePosition> PList = null;
			List<MTTradePosition> PList2 = new List<MTTradePosition>(); ;

			if (CurrentPositions == null)
				return;

			PList = CurrentPositions.GetItems();
			double TotalPositions = 0;

			foreach (PosCapsule PC in VTR.PosCapsuleList)
				PC.UnTouched = true;

			foreach (MTTradePosition P in PList)
			{   // Search for symbol
				if (P.Symbol != Symbol.Symbol)
					continue;
				// Flat positions are skipped, so they get no capsule and are removed in the sweep
				// below.
				if (P.QTY == 0)
					continue;	// Clear positions are no longer desired for display
				PList2.Add(P);
				int k2 = VTR.PosCapsuleList.FindIndex((a) => (a.ID == P.ItemID));        //does the capsule even exist?
				PosCapsule PC3 = null;
				if (k2 == -1)
					PC3 = new PosCapsule();                             //but if not we have to make one!
				else
					PC3 = VTR.PosCapsuleList[k2];

				PC3.ID = P.ItemID;
				PC3.Position = P;                       //if so then, make a copy based on the upstream
				PC3.UnTouched = false;

				if (k2 == -1)
				{
					VTR.PosCapsuleList.Add(PC3);
					bNewCap = true;
				}
				TotalPositions += P.QTY;
			}
			// Position calcs run when a capsule was added or the net total changed.
			if (bNewCap || _lastPosTotal != TotalPositions)
				CheckPositionCalcs();

			try
			{
				if (VTR.PosCapsuleList.Count == 0)
				{
					qtyPanel.UpdatePosition(0, 0);
					return;
				}

				// On crypto sites, only Bull and Bear symbol types update the quantity panel, from
				// the account balance. Other types leave the panel unchanged.
				if (IsCryptoSite)
				{
					MTSymbolContract SC = new MTSymbolContract(StrSymbol);
					switch (SC.SymbolType)
					{
						case SymbolType.Bull:
						case SymbolType.Bear:
							CryptoBalanceResult Result = MTTradeManager.Current.CryptoGetBalance(SC.Symbol, AccountKey);
							if (Result != null)
								qtyPanel.UpdatePosition(Result.Available, 0);
							break;
					}
				}
				else if (CurrentPositions != null)
				{
					List<MTTradePosition> oList = CurrentPositions?.GetItems();
					if (oList != null)
					{
						string searchSymbol = StrSymbol;
						// The panel shows only the first position matching the symbol, not the net
						// across several.
						MTTradePosition searchResult = oList.FirstOrDefault(X => X.Symbol == searchSymbol);            // Closest thing to what I want
						if (searchResult == null)
							qtyPanel.UpdatePosition(0, 0);
						else
							qtyPanel.UpdatePosition(searchResult.QTY, searchResult.Paid);
					}
				}
			}
			catch (Exception)
			{ }


			// Remove capsules that are marked as untouched
			VTR.PosCapsuleList.RemoveAll(a => a.UnTouched);
			VTR.SortTradeCapsuleList();

            if (MTLogging.Level(10))
				Trace.WriteLine(string.Format("ChartWindow.Trade - _tradePopulatePositions: Symbol={0}, AccountKey={1}, PList.Count={2}, VTR.PosCapsuleList.Count={3}, SafeText={4}", StrSymbol, AccountKey, PList.Count, VTR.PosCapsuleList.Count, SafeText));
        }


        TradeAccountTypePrefs GetAccountTypePrefs(string symbol)
        {
            TradeAccountTypePrefs retVal = null;
            // Returns null for a blank symbol or no account. Note that the lookup uses
            // Symbol.Symbol, not the symbol parameter.
            if (String.IsNullOrWhiteSpace(symbol) || Account == null)
                return null;

            // This will also update the Account.TA_TypePrefs dictionary if those prefs don't exist
            if (Account.TA_TypePrefs == null)
                Account.InitTypePrefs();
            retVal = Account.GetTypePrefs(Symbol.Symbol);

			return retVal;
        }


		#endregion


		/// <summary>
		/// Needs companiy preferences read, doesn't get it from a trading server (only for live/complete transactions)
		/// </summary>
		public void CheckPositionCalcs(object dummy = null)
		{
			MTTradePosition currentPos = null;
			try
			{
				if (VTR.PosCapsuleList.Count == 0)
				{
					qtyPanel.UpdatePosition(0, 0);
					return;
				}
				// Only the first position capsule drives the calcs and the symbol check.
				currentPos = VTR.PosCapsuleList[0].Position;
			}
			catch (Exception)
			{
				//This has likely occured because there were more positions than displayed Positions in VTR.PosCapsuleList.
			}

			if (currentPos == null)
				return;
			if (MTLogging.Level(11))
				Trace.WriteLine(string.Format("DOMWindow.CheckPositionCalcs Called. {0}, form={1} from: \r\n{2}", VTR.PosCapsuleList?.Count ?? 0, SafeText, MiscUtil.StackTrace));

			// The calculation is deferred through ActionDelayedRestart, so repeated calls within
			// the delay collapse into one run. The window may have closed by the time it runs,
			// which is why that is checked first.
			DelayedActionCheckCalcs.ActionDelayedRestart(() =>
			{
				long _startTicks = DateTime.UtcNow.Ticks;

				if (IsDisposed || IsClosed)
					return;

				if (MTLogging.Level(11))
					Trace.WriteLine(string.Format("DOMWindow.Trade.UpdateCalcFields START. {0}, form={1}", VTR.PosCapsuleList?.Count ?? 0, SafeText));

				CurrentPositions.UpdateCalcFields(CurrentTransactions, QuoteSiteID, null, Account.PLCalcMethod);

				if (MTLogging.Level(11))
					Trace.WriteLine(string.Format("DOMWindow.Trade.UpdateCalcFields END. {0}, form={1}", VTR.PosCapsuleList?.Count ?? 0, SafeText));

				UIPost(ShowPandL);

				// 4/30/2019 Query symbols not found, this will result in callback actions if we need to alert the user to bad symbols
				//  This is done in MTTradeManager.RequestSymbolSummary
				CheckPositionsInvalidSymbols(new List<MTTradePosition>() { currentPos }, QuoteSiteID);

			}, false);
		}

		private static GraphicsPath RoundedRectLeft(Rectangle bounds)
		{
			float diameter = bounds.Height;
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(bounds);
			path.CloseFigure();
			return path;
		}

		private static GraphicsPath RoundedRectRight(Rectangle bounds)
		{
			float diameter = bounds.Height;
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(bounds);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Returns true if the font is found on the user's system.
		/// </summary>
		/// <param name="sName">A font name e.g. "Microsoft Sans Serif" or "Tex Gyre Adventor"</param>
		/// <returns>True if the created font carries the requested name</returns>
		private bool FontExists(string sName)
		{
			// Font falls back to a substitute family when the name is unknown, so existence is
			// tested by comparing the resulting name without regard to case.
			using (Font f = new Font(sName, 8))
			{
				return sName.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase);
			}
		}

	}

}
