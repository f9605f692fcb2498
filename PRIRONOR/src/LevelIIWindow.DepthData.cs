/*
 * Builds the bid and ask rows of a depth-of-market grid from the latest level 2 snapshot. When no
 * new snapshot is waiting it reuses the rows saved from the last one, and when no rows exist at
 * all it shows one top-of-book row per side. _getDepthData filters, rounds, sorts and trims the
 * rows, merges the window's own orders into them, groups rows by price, publishes everything under
 * localDataLock and redraws. The shared state is _lastL2Source under sourceLock,
 * PrevBidItems/PrevAskItems under ItemsArrayLock, and TransBid/TransAsk with the published arrays
 * under localDataLock. A separate handler coalesces LED image changes into at most one pending UI
 * post.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Text;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Charting;

namespace PRIRONOR {
	public partial class LevelIIWindow:TradeWindowBase,ITradeTicketParent,IMTData,ISharableObject {
		/// <summary>
		/// Produces BidItems, AskItems, AggBidItems, AggAskItems and SelectedRow, then calls
		/// RedrawDepth. Any exception is logged and is shown to the user only while the window is
		/// still open.
		/// </summary>
		void _getDepthData() {
			bool isFirst=false;

			// LockedAll follows the Alt key but is forced off when there are no open orders, so
			// the locked layering path below only runs with orders to place.
			LockedAll=AltPressed;
			if((TransBid.Count+TransAsk.Count)==0) LockedAll=false;

			L2FullRecord data=null;
			// Only the reference is read under sourceLock; after that the local variable is used,
			// so a concurrent writer can swap the source freely.
			lock(this.sourceLock)
				data=this._lastL2Source;
			// With no new snapshot, the method goes on only if saved rows exist to redraw.
			if(data==null) {
				if(this.PrevBidItems==null || this.PrevAskItems==null)
					return;
			}
			else {
				if(PRIRONOR.Util.MTLogging.Level(10) && data.WasFirst) 
					Trace.WriteLine(string.Format("First L2 {0} INSIDE GetDepthData",data.Symbol));
				// A snapshot for a different symbol is ignored completely, and the current display
				// is left as it is.
				if(data.Symbol!=this.StrSymbol) {
					if(PRIRONOR.Util.MTLogging.Level(10) && data.WasFirst)
						Trace.WriteLine(string.Format("First L2 sym mismatch {0} <> {1}",data.Symbol,this.StrSymbol));
					return;
				}
				IsCryptoCurrency=data.IsCryptoCurrency;
				isFirst=data.WasFirst;
			}

			L2Element[] tempBids=new L2Element[0];
			L2Element[] tempAsks=new L2Element[0];

			bool roundLots=false;
			bool isNbboFallback=false;
			// LotSize is reset to 1 on every pass and changes only in the round-lot branch.
			LotSize=1;
			try {
				if(data!=null) {
					isUSStock=(MTSymbolContract.GetSymbolType(data.Symbol)==SymbolType.Stock && 
							MTSymbolContract.IsUSStockSymbol(data.Symbol));

					bool hideOddLots=this.HideOddLots && isUSStock;
					roundLots=this.RoundLots && isUSStock;

					// hide premarket and postmarket
					bool hidePostPreNYSE=false;
					if(this.HidePostPreNYSE) {
						// CheckMilestones runs before StartOfSession and EndOfSession are read.
						// The start instant itself counts as outside the session (<=) and the end
						// instant as inside.
						this.CheckMilestones();
						DateTime utcNow=MTUtil.UtcNowSynced;
						if(utcNow<=this.StartOfSession || utcNow>this.EndOfSession)
							hidePostPreNYSE=true;
					}

					tempBids=data.GetBidItems(hideOddLots,false,hidePostPreNYSE);
					tempAsks=data.GetAskItems(hideOddLots,false,hidePostPreNYSE);

					// The rows are copied into new arrays, so later slot writes on tempBids and
					// tempAsks never alter the saved rows that a snapshot-less call will redraw.
					lock(this.ItemsArrayLock) {
						this.PrevBidItems=new L2Element[tempBids.Length];
						tempBids.CopyTo(this.PrevBidItems,0);
						this.PrevAskItems=new L2Element[tempAsks.Length];
						tempAsks.CopyTo(this.PrevAskItems,0);
						this.PrevItemsSymbol=data.Symbol;
					}
				}
				else if(PrevItemsSymbol==StrSymbol) {
					roundLots=this.RoundLots && isUSStock;
					lock(this.ItemsArrayLock) {
						tempBids=new L2Element[this.PrevBidItems.Length];
						this.PrevBidItems.CopyTo(tempBids,0);
						tempAsks=new L2Element[this.PrevAskItems.Length];
						this.PrevAskItems.CopyTo(tempAsks,0);
					}
				}

				// When no depth rows exist, each side gets one MMID_NBBO row from the L1 quote.
				// Zero sizes are first replaced by 100 and written back to the fields.
				// isNbboFallback later blocks size saving.
				if((tempBids==null || tempBids.Length==0) && (tempAsks==null || tempAsks.Length==0)) {
					if(this.L1BidSize==0) L1BidSize=100;
					if(this.L1AskSize==0) L1AskSize=100;

					if(this.L1Ask!=0 && this.L1Bid!=0 && this.L1BidSize!=0 && this.L1AskSize!=0) {
						tempBids=new L2Element[1];
						L2Element item=new L2Element();
						L2Element aitem=new L2Element();

						item.Price=this.L1Bid;
						item.Size=this.L1BidSize;
						item.MMID=LevelIIWindow.MMID_NBBO;
						aitem.MMID=LevelIIWindow.MMID_NBBO;
						tempBids[0]=item;

						tempAsks=new L2Element[1];
						aitem.Price=this.L1Ask;
						aitem.Size=this.L1AskSize;
						tempAsks[0]=aitem;
						isNbboFallback=true;
					}
				}

				// LULD rows hold the band price in Size and a nudged price in Price. A low of
				// 10.00 becomes 10.0001 and a high of 10.00 becomes 9.999, so after sorting each
				// one comes just ahead of rows at exactly the band price on its side.
				if(this.ShowLULD && StreamerSupportsLULD && this.lastSymData?.Symbol==StrSymbol && IsMarketHours()) {
					if(this.lastSymData.LULDLow!=0 && !double.IsNaN(this.lastSymData.LULDLow)) {
						Array.Resize(ref tempBids,tempBids.Length+1);
						tempBids[tempBids.Length-1]=new L2Element() {
							ItemID="LULD",MMID="LULD",
							Size=this.lastSymData.LULDLow,
							Price=this.lastSymData.LULDLow*1.00001,
						};
					}

					if(this.lastSymData.LULDHigh!=0 && !double.IsNaN(this.lastSymData.LULDHigh)) {
						Array.Resize(ref tempAsks,tempAsks.Length+1);
						tempAsks[tempAsks.Length-1]=new L2Element() {
							ItemID="LULD",MMID="LULD",
							Size=this.lastSymData.LULDHigh,
							Price=this.lastSymData.LULDHigh*.9999,
						};
					}
				}

				// LULD rows are skipped. sizeLotBasisPrice ends as the price of the last non-LULD
				// row processed (the last ask, or the last bid if there are no asks), or 100 if
				// there is none, and LotSize is derived from it.
				if(roundLots) {
					double sizeLotBasisPrice=100;
					for(int n=0;n<tempBids.Length;n++) {
						L2Element item=tempBids[n];
						if(item.MMID=="LULD") continue;

						sizeLotBasisPrice=item.Price;
						item.Size=TickQuote.RoundLot(item.Price,item.Size);
						tempBids[n]=item;
					}
					for(int n=0;n<tempAsks.Length;n++) {
						L2Element item=tempAsks[n];
						if(item.MMID=="LULD") continue;

						sizeLotBasisPrice=item.Price;
						item.Size=TickQuote.RoundLot(item.Price,item.Size);
						tempAsks[n]=item;
					}
					this.LotSize=TickQuote.RoundLotSize(sizeLotBasisPrice);
				}

				L2Element[] tempAggBids=null;
				L2Element[] tempAggAsks=null;

				// Bids are ordered highest price first and asks lowest first, with ties broken by
				// L2DataSort. Any other sort value leaves the rows in their incoming order.
				switch(this.L2DataSort) {
				case L2Sort.Time:
					tempBids=tempBids.OrderByDescending(L2Item=>L2Item.Price).ThenByDescending(L2Item=>L2Item.Time).ToArray();
					tempAsks=tempAsks.OrderBy(L2Item=>L2Item.Price).ThenByDescending(L2Item=>L2Item.Time).ToArray();
					break;
				case L2Sort.Size:
					tempBids=tempBids.OrderByDescending(L2Item=>L2Item.Price).ThenByDescending(L2Item=>L2Item.Size).ToArray();
					tempAsks=tempAsks.OrderBy(L2Item=>L2Item.Price).ThenByDescending(L2Item=>L2Item.Size).ToArray();
					break;
				case L2Sort.MMID:
					tempBids=tempBids.OrderByDescending(L2Item=>L2Item.Price).ThenBy(L2Item=>L2Item.MMID).ToArray();
					tempAsks=tempAsks.OrderBy(L2Item=>L2Item.Price).ThenBy(L2Item=>L2Item.MMID).ToArray();
					break;
				}

				// Keeps the first MaxNumberOfRowsToShow non-LULD rows and moves a LULD row found
				// beyond them into the next slot. With Max=2 and rows A,B,C,D,LULD, the loop ends
				// with lastNormIdx=1 and luldIdx=4, giving A,B,LULD.
				if(data!=null && data.MaxNumberOfRowsToShow>0) {
					for(int arrayIdx=0;arrayIdx<2;arrayIdx++) {
						L2Element[] items=(arrayIdx==0?tempBids:tempAsks);

						// Arrays already no longer than the limit are left untouched.
						if(items.Length<data.MaxNumberOfRowsToShow+1) continue;

						int luldIdx=-1;
						int numRows=0,lastNormIdx=0,endIdx=0;
						for(int n=0;n<items.Length;n++) {
							if(items[n].MMID=="LULD") luldIdx=n;
							else numRows++;
							if(numRows<=data.MaxNumberOfRowsToShow) lastNormIdx=n;
							else if(luldIdx!=-1) break;
						}

						if(luldIdx>lastNormIdx) {
							lastNormIdx++;
							items[lastNormIdx]=items[luldIdx];
						}

						Array.Resize(ref items,lastNormIdx+1);
						if(arrayIdx==0) tempBids=items; else tempAsks=items;
					}
				}

				if(this.ShowOpenOrders) {
					lock(localDataLock) {
						// first see if any trans need deleteing due to being filled
						long ticks=MTSettings.TRADE_ChartFilledDisplayTime*10000000;
						for(int ndx=TransBid.Count-1;ndx>=0;ndx--) 
							if(TransBid[ndx].Filled && (DateTime.Now-TransBid[ndx].FilledTS).Ticks>ticks) {
								TransBid.RemoveAt(ndx);
								LockedOrderID=null;
							}
						for(int ndx=TransAsk.Count-1;ndx>=0;ndx--)
							if(TransAsk[ndx].Filled && (DateTime.Now-TransAsk[ndx].FilledTS).Ticks>ticks) {
								TransAsk.RemoveAt(ndx);
								LockedOrderID=null;
							}

						// Each side's newitem has room for every row plus every order. A skipped
						// locked order leaves one trailing slot, which the locked reinsertion
						// below fills by shifting rows down.
						for(int whichSide=0;whichSide<2;whichSide++) {
							List<LevelIIWindow.Trans> trans=(whichSide==0?TransBid:TransAsk);
							L2Element[] items=(whichSide==0?tempBids:tempAsks);

							if(trans.Count>0) {
								L2Element[] newitem=new L2Element[items.Length+trans.Count];
								int offset1=0,offset2=0;

								// The loop runs one past the last row, and that final pass appends
								// the orders not yet placed. Orders are used in list order, and
								// each goes ahead of the first row at its own price or worse; a
								// bid at 10.00 lands before rows at 10.00.
								for(int n=0;n<=items.Length;n++) {
									if(!LockedAll) {
										if(n==items.Length) {
											while(offset2<trans.Count) {
												if(LockedOrderID==null || LockedOrderSide!=whichSide || offset2!=LockedOrderTransIndex) {
													newitem[n+offset1]=new L2Element {
														ItemID=trans[offset2].OrderID,MMID=trans[offset2].MMID,
														Size=trans[offset2].Size,Price=trans[offset2].Price,
														TransFilled=trans[offset2].Filled,
														Cancelable=(trans[offset2].TheTransaction!=null && trans[offset2].TheTransaction.Cancelable),
														NumOrders=-(int)trans[offset2].Type,Tick=offset2,
													};

													// GridRow is the 1-based grid row, and the LockedAll
													// pass reuses it to put the order back in the same
													// place.
													trans[offset2].GridRow=n+offset1+1;

													// A row-0 insert on the appending pass means the
													// side had no rows at all.
													if(n+offset1==0) {
														if(MTLogging.Level(10)) {
															Trace.WriteLine(string.Format("L2 pass={0} trans inserted at 0 {1} {2} at the end NOT LEGIT?",whichSide,trans[offset2].Price,trans[offset2].Size));
															Trace.WriteLine(string.Format("n={0}, items.Length={1}",n,items.Length));
														}
														this.TransTraceLogCounter++;
													}
													offset1++;
												}
												offset2++;
											}
											break;
										}

										if(offset2<trans.Count) {
											// A nearly equal price is snapped onto the Trans
											// object itself, so the comparison and the exact-price
											// grouping below treat the order and the row as equal.
											if(items[n].Price.AlmostEqualTo(trans[offset2].Price)) trans[offset2].Price=items[n].Price;
											// The locked order is skipped here (offset2++, n--),
											// so the same row is tested against the next order; it
											// is reinserted at LockedOrderRow later.
											if(LockedOrderID!=null) {
												if(LockedOrderSide==whichSide && (offset2==LockedOrderTransIndex)) {
													offset2++;
													n--;
													continue;
												}
											}

											// After an order is placed, n-- makes the same row
											// compete with the next order. Order rows store the
											// negated order type in NumOrders and their list index
											// in Tick.
											if((whichSide==0 && (items[n].Price<=trans[offset2].Price)) ||
												(whichSide==1 && (items[n].Price>=trans[offset2].Price))) {
												newitem[n+offset1]=new L2Element {
													ItemID=trans[offset2].OrderID,MMID=trans[offset2].MMID,
													Size=trans[offset2].Size,Price=trans[offset2].Price,
													TransFilled=trans[offset2].Filled,
													Cancelable=(trans[offset2].TheTransaction!=null && trans[offset2].TheTransaction.Cancelable),
													NumOrders=-(int)trans[offset2].Type,Tick=offset2,
												};

												trans[offset2].GridRow=n+offset1+1;

												if(n+offset1==0) {
													if((this.TransTraceLogCounter%10)==0) {
														if(MTLogging.Level(10)) {
															Trace.WriteLine(string.Format("L2 pass={0} trans inserted at 0 {1} {2} in place of {3} {4} ",
																whichSide,trans[offset2].Price,trans[offset2].Size,items[n].Price,items[n].Size));
														}
													}
													this.TransTraceLogCounter++;
												}
												offset1++;
												offset2++;
												n--;
											}
											else newitem[n+offset1]=items[n];
										}
										else newitem[n+offset1]=items[n];
									}
									else {
										// Under LockedAll, the rows are copied unchanged to the
										// front, and the orders are layered in afterwards at their
										// earlier GridRow.
										if(n<items.Length) 
											newitem[n]=items[n];
									}
								}

								// now layer in the rows for the locked trans
								if(LockedAll) {
									// simple case first
									for(int i=0;i<trans.Count;i++) {
										// GridRow 0 (never placed) gives row -1, and that order is
										// skipped. A larger row is clamped to the last slot, and
										// the rows below it shift down one place before the write.
										int row=trans[i].GridRow-1;

										if(row==-1) continue;

										if(row>newitem.Length-1) row=newitem.Length-1;

										try {
											for(int ndx=newitem.Length-1;ndx>row;ndx--) newitem[ndx]=newitem[ndx-1];
										} catch(Exception ex) {
											MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,MTErrorObj.Actions.Log|MTErrorObj.Actions.ShowToUser,
												"LevelIIWindow GetDepthData Task ERROR: "+ex.Message,null,ex,
												$"Weird L2 trans insertion error: trans.Count={trans.Count} newitem.Length={newitem.Length} row={row}");
										}
										newitem[row]=new L2Element {
											ItemID=trans[i].OrderID,MMID=trans[i].MMID,
											Size=trans[i].Size,Price=trans[i].Price,
											TransFilled=trans[i].Filled,
											Cancelable=(trans[i].TheTransaction!=null && trans[i].TheTransaction.Cancelable),
											NumOrders=-(int)trans[i].Type,Tick=i,
										};
									}
								}
								else {
									// A single locked order goes back to its 1-based
									// LockedOrderRow, clamped to newitem.Length. For
									// LockedOrderRow=3, slots 2 and up shift down and the order
									// fills slot 2.
									if(LockedOrderID!=null && whichSide==LockedOrderSide && LockedOrderRow>0 && LockedOrderTransIndex < trans.Count) {
										try {
											if(LockedOrderRow-1>newitem.Length-1) LockedOrderRow=newitem.Length;

											for(int ndx=newitem.Length-1;ndx>LockedOrderRow-1;ndx--) newitem[ndx]=newitem[ndx-1];
											newitem[LockedOrderRow-1]=new L2Element {
												ItemID=trans[LockedOrderTransIndex].OrderID,MMID=trans[LockedOrderTransIndex].MMID,
												Size=trans[LockedOrderTransIndex].Size,Price=trans[LockedOrderTransIndex].Price,
												TransFilled=trans[LockedOrderTransIndex].Filled,
												Cancelable=(trans[LockedOrderTransIndex].TheTransaction!=null && trans[LockedOrderTransIndex].TheTransaction.Cancelable),
												NumOrders=-(int)trans[LockedOrderTransIndex].Type,Tick=LockedOrderTransIndex,
											};

											// adjust the grid rows in the trans that are lower on the grid
											for(int ndx=LockedOrderTransIndex+1;ndx<trans.Count;ndx++) {
												trans[ndx].GridRow=trans[ndx].GridRow+1;
											}

											trans[LockedOrderTransIndex].GridRow=LockedOrderRow;	// this one gets overwritten
										}
										catch(Exception ex) {
											string suffix=$"LockedOrderSide={LockedOrderSide}, LockedOrderTransIndex={LockedOrderTransIndex}, LockedOrderRow={LockedOrderRow}, trans.Count={trans.Count}, newitem.Length={newitem.Length}, LockedOrderID={LockedOrderID}";
											MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,MTErrorObj.Actions.Log|MTErrorObj.Actions.ShowToUser,
												null,null,ex,suffix);
										}
									}
								}

								if(whichSide==0) tempBids=newitem;
								else tempAsks=newitem;
							}
						}
					}
				}

				// do color level for aggregate pxs
				SetRowColorLevels(tempBids);
				SetRowColorLevels(tempAsks);

				// The selection is found again by ItemID on SelectedSide. It stays -1 if the item
				// is gone or the side is not 0 or 1.
				int newSelectedRow=-1;

				if(!string.IsNullOrEmpty(SelectedItemID)) {
					switch(SelectedSide) {
					case 0:
						for(int n=0;n<tempBids.Length;n++) {
							if(tempBids[n].ItemID==SelectedItemID) {
								newSelectedRow=n;
								break;
							}
						}
						break;
					case 1:
						for(int n=0;n<tempAsks.Length;n++) {
							if(tempAsks[n].ItemID==SelectedItemID) {
								newSelectedRow=n;
								break;
							}
						}
						break;
					}
				}


				// Groups by exact price, summing Size and NumOrders and taking the first row's
				// ItemID and color. Rows at 10.00x200 (2 orders) and 10.00x300 (1 order) become
				// 10.00x500 with 3 orders. Rows with negative NumOrders are left out.
				tempAggBids=(from L2Item in tempBids
					where L2Item.NumOrders>=0
					group L2Item by L2Item.Price into grp
					orderby grp.Key descending
					select new  L2Element() {ItemID=grp.First().ItemID,ColorLevel=grp.First().ColorLevel,NumOrders = grp.Sum(i=>i.NumOrders),Price=grp.Key,Size=grp.Sum(i=>i.Size)}
					).ToArray();

				tempAggAsks=(from L2Item in tempAsks
					where L2Item.NumOrders>=0
					group L2Item by L2Item.Price into grp
					orderby grp.Key
					select new L2Element() {ItemID=grp.First().ItemID,ColorLevel=grp.First().ColorLevel,NumOrders = grp.Sum(i=>i.NumOrders),Price=grp.Key,Size=grp.Sum(i=>i.Size)} 
					).ToArray();


				// All four arrays and the selection are swapped together, so readers under
				// localDataLock never see a mix of passes.
				lock(localDataLock) {
					BidItems=tempBids;
					AskItems=tempAsks;
					AggBidItems=tempAggBids;
					AggAskItems=tempAggAsks;
					SelectedRow=newSelectedRow;
				}

				// Sizes are saved only from real depth, never from NBBO rows. Only the integer
				// parts are compared: a stored 500.x against a top size of 500 changes nothing,
				// while 700 stores 700 plus LEVELII_SaveBidAskSizeDecimal. Notify is called only
				// on a change.
				if(MTSettings.LEVELII_SaveBidAskSize) {
					if(lastSymData!=null && AggBidItems!=null && AggBidItems.Length>0 && AggAskItems!=null && AggAskItems.Length>0 &&
						!isNbboFallback && AggBidItems[0].MMID!=MMID_NBBO && AggAskItems[0].MMID!=MMID_NBBO) {

						bool update=false;
						if((int)lastSymData.BidSize!=(int)AggBidItems[0].Size) {
							lastSymData.BidSize=Convert.ToSingle(AggBidItems[0].Size+MTSettings.LEVELII_SaveBidAskSizeDecimal);
							update=true;
						}
						if((int)lastSymData.AskSize!=(int)AggAskItems[0].Size) {
							lastSymData.AskSize=Convert.ToSingle(AggAskItems[0].Size+MTSettings.LEVELII_SaveBidAskSizeDecimal);
							update=true;
						}

						if(update) {
							lastSymData.LastBidAskSizeUpdate=DateTime.Now;
							lastSymData.Notify();
						}
					}
				}

				// On the first snapshot with detailed logging on, LogWhenShowing is also set.
				if(MTLogging.Level(10) & isFirst) {
					Trace.WriteLine(string.Format("First L2 {0} PLOT bids={1} asks={2}",
						this.StrSymbol,
						tempBids.Length,tempAsks.Length));
					LogWhenShowing=true;
				}
				RedrawDepth(null);
			}
			catch(InvalidOperationException ex3) {
				MTErrorObj.Actions action=MTErrorObj.Actions.Log;
				if(!IsClosed && !IsDisposed) action|=MTErrorObj.Actions.ShowToUser;
				MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,action,
						"LevelIIWindow GetDepthData Task ERROR: "+ex3.Message,null,ex3,
						string.Format("L2 tempBids: {0} tempAsks: {1} PrevBidItems: {2} PrevAskItems: {3}",
						tempBids?.Length,tempAsks?.Length,PrevBidItems?.Length,PrevAskItems?.Length));
			}
			catch(Exception ex5) {
				MTErrorObj.Actions action=MTErrorObj.Actions.Log;
				if(!IsClosed && !IsDisposed) action|=MTErrorObj.Actions.ShowToUser;
				MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,action,
						$"LevelIIWindow GetDepthData Task ERROR: {ex5.Message}",null,ex5,"LEVELII-GETDATA");
			}
		}

		private void LEDUpdater_LEDChanged(object sender,LEDChangedEventArgs e) {
			if(IsClosed || !IsHandleCreated || IsDisposed) return;
			if(!LEDUpdater.IsLEDChangedSubscribed) return;
			if(base.SyncContext==null || StreamerLED==null) return;

			// Only the first change since the last UI update posts work. Later changes are dropped
			// until the posted callback's finally resets the counter to 0.
			if(Interlocked.Increment(ref LEDUpdaterCount)!=1) return;

			// If UIPost reports the work was not queued, the counter is reset at once, so a later
			// change can post again.
			if(!base.UIPost((object a) => {
				try {
					// The window may have closed between posting and running, so the checks are
					// repeated on the UI thread.
					if(IsClosed || !IsHandleCreated || IsDisposed) return;
					if(!LEDUpdater.IsLEDChangedSubscribed) return;
					if(ribToggleStart==null) return;

					Image image=StreamerLED.GetImage(LEDUpdater.CurrentLEDType,LEDUpdater.LEDFadeLevel);
					// The image is applied unless the LED is paused in a themed window and
					// UpdateLEDForThemed is off.
					if(!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
						ribToggleStart.SmallImage=image;
				} finally {
					Interlocked.Exchange(ref LEDUpdaterCount,0);
				}
			},null,MTErrorObj.Actions.Log))
				Interlocked.Exchange(ref this.LEDUpdaterCount,0);
		}

		public event EventHandler QuotesActiveChanged;
	}
}
