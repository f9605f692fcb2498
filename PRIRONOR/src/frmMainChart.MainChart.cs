/*
 * Handles a mouse press on any of the window's charts and decides, in a fixed priority order, what
 * the press begins. The order is a tooltip over the hatched restricted area, finishing capsule
 * placement or pressing capsule buttons, then dragging trade capsules, position capsules or trade
 * beads. After those come dragging boxes or the anchor, Ctrl-zoom, showing the trace, dragging
 * alerts, axes or drawing items, and last pan-scrolling. Most branches only set shared form fields
 * (Dragging, DraggingStart, PlacingOrder*, DrawingItem, DragScrolling, mouse capture) and return,
 * leaving movement and commit to mainChart_MouseMove and mainChart_MouseUp. The trade capsule list
 * is locked whenever it is scanned or reordered, and the handler can re-enter itself once with a
 * synthesized press to start placing a capsule's second price.
 */
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
        /// <summary>
        /// Sender must be one of the window's TChart controls whose Tag holds its chart index as an
        /// int, with 0 being the main chart; exceptions are caught and logged at the end rather
        /// than propagated.
        /// </summary>
        private void mainChart_MouseDown(object sender, MouseEventArgs e)
		{
			ErrorTooltipHide();

			// Records this press as the latest user action, in synced UTC, for the auto-scroll
			// logic.
			LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            // -999 marks that no chart owns the drawing selection; it is set to the pressed
            // chart's index once the annotation code runs.
            DrawingItemSelectedChartNum = -999;
			// Set for presses on either axis rectangle, not just the horizontal one; it keeps such
			// a press from also starting a pan drag at the end.
			bool ClickedOnHorzScroll = false;

			try
			{
				int Which;
				if (Charts == null) return;

				MouseActionChart = (Steema.TeeChart.TChart)sender;
				if (!ChartData.ChartIsTimeBased)
				{
					// On bar-indexed charts the bottom axis counts candles, so the visible span is
					// the candle count: Minimum 100 and Maximum 250 give 150.
					VisCandlesAtMouseDown = Convert.ToInt64(mainChart.Axes.Bottom.Maximum - mainChart.Axes.Bottom.Minimum);
				}
				else
				{
					// On time-based charts the span is divided by CandleSize / 10000 to get a
					// candle count: a span of 6000 with CandleSize 600000 gives 6000 / 60 = 100
					// candles.
					if (mainChart.Axes.Bottom.Minimum > 1000)
						VisCandlesAtMouseDown = Convert.ToInt32(Convert.ToInt64(mainChart.Axes.Bottom.Maximum - mainChart.Axes.Bottom.Minimum) / (ChartData.CandleSize / 10000));
				}

				// A press on any sub-chart (Tag not 0) abandons whatever drag was in progress.
				Which = (int)MouseActionChart.Tag;
				if (Which != 0) Dragging = PRIRONOR.Shared.ChartDragItemType.None;

				ChartTooltipHide();
				PriceTooltipHide();

				if (e.Button == MouseButtons.Left)
				{
					// Shifts the previous left-press time into slot 0, so the last two press times
					// are kept together with the cursor position.
					LastMouseDown[0] = LastMouseDown[1];
					LastMouseDown[1] = DateTime.Now.Ticks;
					LastMousePos = Cursor.Position;
				}
				else
				{
					Dragging = ChartDragItemType.None;
				}

				// The hatched area only exists on the main chart; during the synthesized re-entry
				// press (FalseMouseDownCapsule set) it is ignored so the press reaches the capsule
				// code.
				if (Which == 0 && HideHatchClick.Contains(e.X, e.Y) && FalseMouseDownCapsule == null)
				{
					if (e.Button == MouseButtons.Left)
					{
						var popStr = new StringBuilder();
						popStr.AppendFormat("Free {0} accounts cannot display more than {1} days on the intraday charts. ", "ChartPattern Trader", MTSettings.ACCOUNT_RestrictNumDaysOnCharts);
						popStr.AppendFormat("Please change your account to one of the <A href=\"{0}:{1}\">paid subscription plans</A> to get rid of this and other restrictions.", "SITELOGIN", "https://trader.example/account/pricing/#");

						// A 40 by 40 hint anchor placed TRADEBEADS_MAX up and left of the hatch
						// centre, attached to the main chart.
						HintRect = new Rectangle(HideHatchClick.Left + HideHatchClick.Width / 2 - TRADEBEADS_MAX, HideHatchClick.Top + HideHatchClick.Height / 2 - TRADEBEADS_MAX, 40, 40);
						HintUpRight = false;
						HintControl = Charts[Which].TheChart;

						ChartToolTip.HitTestVisible = true;
						// Shown with hit testing enabled so the link in the text can be clicked;
						// the flag set next records that this hint is open.
						ChartTooltipShow(popStr.ToString(), 0, 100000, new Rectangle(), new Point(e.X, e.Y), true);
						HatchHintShown = true;
						return;
					}
				}
				else
                {
						// Every press outside the hatch case closes the chart tooltip again,
						// including one left by an earlier hatch click.
						ChartTooltipHide();
				}

				// Capsule placement and capsule buttons are handled only for left presses on the
				// main chart and never during the synthesized re-entry press.
				if (e.Button == MouseButtons.Left && Which == 0 && FalseMouseDownCapsule == null)
				{
					// While a new capsule is following the mouse, this press ends the placement.
					if (IsDraggingCapsulePlacement)
					{
						// need to get rid of fakes

						lock (VTR.TradeCapsuleList)
						{
							// Each fake capsule still being placed is released and has its price
							// recalculated from its screen position against the current adjusted
							// last price.
							foreach (var tc in VTR.TradeCapsuleList)
							{
								if (tc.IsFakeBeingPlaced)
								{
									((PRIRONOR.Trading.MTFakeTradeTransaction)tc.TheTransaction).BeingPlaced = false;
									tc.CalcPriceFromPosition(GetAdjustedPrice(ChartData.Symbol.Last), MinTickSize, VTR.TradeCapsuleList);
								}

							}
						}

						TradeCapsule DraggingFakeTC = null;
						if (e.Y >= 0 && e.Y <= mainChart.Height)
						{
							lock (VTR.TradeCapsuleList)
							{
								// Picks the first fake capsule whose left area or pill contains
								// the press; its position price becomes the drag start price.
								int capIndex = VTR.TradeCapsuleList.FindIndex(tc => (tc.IsFakeTransaction && (tc.RLeft.Contains(e.X, e.Y) || tc.RPill.Contains(e.X, e.Y))));
								if (capIndex >= 0)
								{
									TradeCapsule DraggingFake = VTR.TradeCapsuleList[capIndex];
									PlacingOrderStartPrice = DraggingFake.PositionPrice;
									DraggingFakeTC = DraggingFake;
								}
							}
						}

						Dragging = ChartDragItemType.None;

						// Restores the quantity spinner to the value saved when placement began,
						// unless no value was saved (0).
						if (placementInitialRibQTY != 0) ribTradeQty.Value = placementInitialRibQTY;

						// Pasted capsules and every capsule that is not OCO or Conditional finish
						// in this one click. They are transmitted when the paste command carries
						// "|xmit|" or the type is not OCO/Conditional, so a pasted OCO or
						// Conditional without that marker is only dropped in place.
						if (DraggingFakeTC != null && (DraggingFakeTC.FromPaste || (DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.OCO && DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.Conditional && DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.Conditional)))
						{
							// if after a "PASTE" we auto-transmit
							if (  ( DraggingFakeTC.CommandFromPaste != null &&  DraggingFakeTC.CommandFromPaste.Contains("|xmit|"))
								|| (DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.OCO && DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.Conditional && DraggingFakeTC.OrderType != PRIRONOR.Trading.OrderType.Conditional)
								)
								TradeCapAutoTransmit(DraggingFakeTC);

							ScrollBarCounter++;
							RecalcAndPaintAllCharts(1);
							
							return;
						}


						// clean up fakes
						ScrollBarCounter++;
						// Reached when no fake capsule was hit or the hit one is an unpasted
						// OCO/Conditional; the chart is repainted before the second-price step.
						RecalcAndPaintAllCharts(1);


						// An unpasted OCO or Conditional needs a second price. The capsule is
						// stored as the forced capsule, Price2 starts at its position price, and
						// CapsuleMouseYDiff gets the -10000 sentinel so the re-entered drag uses a
						// zero Y offset.
						if (DraggingFakeTC != null &&
							((DraggingFakeTC.OrderType == PRIRONOR.Trading.OrderType.OCO
							|| DraggingFakeTC.OrderType == PRIRONOR.Trading.OrderType.Conditional
							|| DraggingFakeTC.OrderType == PRIRONOR.Trading.OrderType.Conditional)
							&& !DraggingFakeTC.FromPaste)
							)
						{
							FalseMouseDownCapsule = DraggingFakeTC;
							FalseMouseDownPoint = Cursor.Position;

							ExtendedCapsulePlacement = true;
							DraggingFakeTC.Price2 = DraggingFakeTC.PositionPrice;
							CapsuleMouseYDiff = -10000;
							// Re-enters this handler at the same point; with FalseMouseDownCapsule
							// set, the capsule loop runs only its second-line pass on this capsule
							// and starts a second-price drag, and capture keeps mouse events
							// coming to the chart.
							mainChart_MouseDown(mainChart, new MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0));
							mainChart.Capture = true;
						}
						return;
					}

					// do the hide textbox first
					if (numQty != null && numQty.Visible == true)
					{
						TradeCap_SetNumQty(false);
						return;
					}

					TradeCapsule oToModify = null;
					TradeCapsule oToTransmit = null;

					// Buttons are tested in list order and, within each capsule, in the order peg,
					// info, filled, cancel, enter, transmit; old copies left behind by modify
					// drags are skipped.
					lock (VTR.TradeCapsuleList)
					{
						// check capsule buttons and pegs
						foreach (TradeCapsule tc in VTR.TradeCapsuleList)
						{
							if (tc.IsOldCopy) continue;

							if (tc.RPeg.Contains(e.X, e.Y))
							{
								PegPopupMenu.Tag = tc;
								Point upLeft = new Point(tc.RPeg.Right, tc.RPeg.Bottom);
								// The peg menu is shown relative to the form, so the button corner
								// is converted from chart to form coordinates through screen
								// coordinates.
								upLeft = this.PointToClient(mainChart.PointToScreen(upLeft) );
								// Checks the item whose Tag equals the capsule's peg mode; every
								// item must be a ToolStripMenuItem with a PricePegMode tag or the
								// casts throw into the catch.
								foreach (ToolStripItem mitem in PegPopupMenu.Items)
									((ToolStripMenuItem)mitem).Checked = ((PRIRONOR.Trading.PricePegMode)mitem.Tag == tc.Peg);
								PegPopupMenu.Show(this, upLeft, ToolStripDropDownDirection.BelowRight);

								return;
							}

							if (tc.ButtonShowing && tc.RInfo.Contains(e.X, e.Y))
							{
								// Info and filled presses only record the click time, which the
								// transmit double-click guard compares against.
								CapsuleButtonClicked = DateTime.Now.Ticks;
								return;
							}
							if (tc.RFilled.Contains(e.X, e.Y))
							{
								CapsuleButtonClicked = DateTime.Now.Ticks;
								return;
							}
							if (tc.RCancel.Contains(e.X, e.Y))
							{
								CapsuleButtonClicked = DateTime.Now.Ticks;
								TradeCap_CancelOne(tc);
								CapUnderMouse = null;
								ScrollBarCounter++;
								// The repaint is posted to the UI queue, so it runs after this
								// handler returns.
								UIPost(RecalcAndPaintAllCharts, 1);
								return;
							}
							if (tc.REnter.Contains(e.X, e.Y))
							{
								CapsuleButtonClicked = DateTime.Now.Ticks;
								TradeCap_SetNumQty(true);
								return;
							}
							if (tc.RTransmit.Contains(e.X, e.Y))
							{
								// Ignores a transmit that comes within CapsuleSubmitClickCheck
								// milliseconds of the last capsule button press: with a setting of
								// 500 the window is 5,000,000 ticks, so a second press 0.3 s later
								// does nothing.
								if (Math.Abs(CapsuleButtonClicked - DateTime.Now.Ticks) < MTSettings.CapsuleSubmitClickCheck * TimeSpan.TicksPerMillisecond) // prevent double-firing
									return;
								CapsuleButtonClicked = DateTime.Now.Ticks;
								// The loop only selects the capsule; the modify or transmit call
								// runs after the lock on the list is released.
								if (tc.IsModify)
								{
									oToModify = tc;
									break;
								}
								oToTransmit = tc;
								break;
							}
						}
					}

					if (oToModify != null)
					{
						CapsuleButtonClicked = DateTime.Now.Ticks;
						// A failure while formatting the log line is recorded as an error and does
						// not stop the modify.
						if (MTLogging.Level(10))
						{
							try
							{
								System.Diagnostics.Trace.WriteLine($"OToModify cap: {oToModify.Action}, {oToModify.OrderType}, price={oToModify.Price} Qty={oToModify.Qty}");
							}
							catch (Exception xcp)
							{
								MTErrorObj Error;
								Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
													   MTErrorObj.Severities.Medium,
													   MTErrorObj.Actions.None,
													   null,
													   null, xcp, "CHART.MAIN_MOUSEDOWN LOGGING OToModify");
								MTError.AddError(Error);
							}
						}

						TRADE_ModifyOrder(oToModify);
						return;
					}

					if (oToTransmit != null)
					{
						// A capsule that has a parent is not sent by itself; its parent is
						// transmitted in its place.
						var parent = oToTransmit.FindCapParent(VTR.TradeCapsuleList, oToTransmit);

						if (parent != null)
							oToTransmit = parent;

	
						if (MTLogging.Level(10))
						{
							try
							{
								System.Diagnostics.Trace.WriteLine($"OToTransmit cap: {oToTransmit.Action}, {oToTransmit.OrderType}, price={oToTransmit.Price} Qty={oToTransmit.Qty}");
							}
							catch (Exception xcp)
							{
								MTErrorObj Error;
								Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
													   MTErrorObj.Severities.Medium,
													   MTErrorObj.Actions.None,
													   null,
													   null, xcp, "CHART.MAIN_MOUSEDOWN LOGGING OToTransmit");
								MTError.AddError(Error);
							}
						}

						CapsuleButtonClicked = DateTime.Now.Ticks;
						TRADE_TransmitNewOrder(oToTransmit);
						ScrollBarCounter++;
						UIPost(RecalcAndPaintAllCharts, 1);
						return;
					}
				}

				FreeStyleBoxWidth = 0;

				// While a three-point drawing of one of these types is under construction, the
				// press is handed to mainChart_MouseUp to place its next point.
				if (IsDrawingItem && DrawingItem != null && (DrawingItem.DrawType == PRIRONOR.Shared.DrawType.STDFIB ||
															 DrawingItem.DrawType == PRIRONOR.Shared.DrawType.Line ||
															 DrawingItem.DrawType == PRIRONOR.Shared.DrawType.XLine ||
															 DrawingItem.DrawType == PRIRONOR.Shared.DrawType.FibResistExtend) &&
															 DrawingItem.RelevantCoords == 3)
				{
					mainChart_MouseUp(sender, e);
					return;
				}


				// The trace follows every press, but its candle index is not moved while the trace
				// is frozen.
				TraceX = e.X;
				TraceY = e.Y;
				if (ChartData != null && !IsTraceFrozen)
				{
					TraceIndex = GetCandleFromX(e.X);
				}

				// Centres DragRect on the press point.
				DragRect.Y = e.Y - DragRect.Height / 2;
				DragRect.X = e.X - DragRect.Width / 2;
	
				// These pending flags are cleared on each press and set again only by the branches
				// that need them.
				PendingDrawingItem = false;
				PendingAxisDragging = false;
				ClickedOnDraw = false;
				MouseInNonScroll = false;

				// Plot area of the pressed chart; an empty rectangle when there is no chart, so
				// every later containment test fails.
				Rectangle CRect = MouseActionChart == null || MouseActionChart.Chart == null ? Rectangle.Empty : MouseActionChart.Chart.AdjustedChartRect;
				TraceChartIndex = MouseActionChart != null ? (MouseActionChart.Tag is int ? (int)MouseActionChart.Tag : 0) : 0;
	
				// Left-Click Priority No. 1 - Move Capsule
				if (e.Button == MouseButtons.Left && Which == 0)
				{
					lock (VTR.TradeCapsuleList)
					{
						// pass 0 looks at the pill, pass 1 at the first line, pass 2 at the second line
						for (int i = 0; i < 3; i++)
						{
							// During the synthesized re-entry press only the second-line pass
							// runs.
							if (i != 2 && FalseMouseDownCapsule != null) continue;

							// Walks from the end of the list so the topmost capsule, the last one
							// drawn, is found first.
							for (int j = VTR.TradeCapsuleList.Count - 1; j >= 0; j--)
							{
								TradeCapsule tc = VTR.TradeCapsuleList[j];
                                // Every list entry other than the forced capsule is skipped, so
                                // pass 2 hits it at its own index.
                                if(FalseMouseDownCapsule != null)
									if (tc != FalseMouseDownCapsule) continue;

								if (tc.IsOldCopy) continue;

								// Filled capsules are never price-dragged; in pass 2 the forced
								// capsule counts as hit wherever the press lands.
								bool hitCapsule = !tc.IsFilled &&
									((i == 1 && tc.RLine.Contains(e.X, e.Y))
									|| (i == 2 && tc.RLine2.Contains(e.X, e.Y))
									|| (i == 2 && FalseMouseDownCapsule != null)
									|| (i == 0 && tc.RPill.Contains(e.X, e.Y) && !tc.RTransmit.Contains(e.X, e.Y) && !tc.RInfo.Contains(e.X, e.Y) && !tc.RCancel.Contains(e.X, e.Y) && !tc.RMove.Contains(e.X, e.Y)));

								if (hitCapsule)
								{
									// Keeps the grab offset from the hit element's centre so the
									// capsule does not jump: a pill with top 100 and height 20
									// pressed at y 115 gives an offset of 5.
									if (i == 0)
										CapsuleMouseYDiff = e.Y - (tc.RPill.Top + tc.RPill.Height / 2);
									else if (i == 1)
										CapsuleMouseYDiff = e.Y - (tc.RLine.Top + tc.RLine.Height / 2);
									else if (i == 2)
									{
										// The -10000 sentinel from the placement step means the
										// drag starts with no offset.
										if (CapsuleMouseYDiff == -10000)
											CapsuleMouseYDiff = 0;
										else
											CapsuleMouseYDiff = e.Y - (tc.RLine2.Top + tc.RLine2.Height / 2);
									}

									// found a capsule, now bring it to the top
									TradeCapsule tco;
									// A capsule that is already a modify copy is dragged as is;
									// otherwise a modify copy is added to the list and dragged
									// while the original is marked as an old copy. A capsule
									// already sent that cannot move ends the press.
									if (tc.IsModify)
									{
										tco = tc;
										TradeCapBringToFront(j);
										// The dragged capsule is tracked by its index as the last
										// list entry.
										PlacingOrderDragIndex = VTR.TradeCapsuleList.Count - 1;
										PreDragCapsule = tco.Copy();
									}
									else
									{
										if (tc.WasSentAndCannotBeMoved)
											return;

										tco = tc.MakeModifyCopy();
										TradeCapBringToFront(j);
										VTR.AddTradeCap(tco, false);
										PlacingOrderDragIndex = VTR.TradeCapsuleList.Count - 1;
										tc.MakeOldCopy();
										PreDragCapsule = tc.Copy();
									}

									Dragging = ChartDragItemType.TradeCapsulePrice;

									// Chooses what the drag moves: the whole pill, the first price
									// line, or the second price line. The forced re-entry capsule
									// always moves its second price.
									PlacingOrderDraggingCapsule = !tc.RLine.Contains(e.X, e.Y) && !tc.RLine2.Contains(e.X, e.Y);
									if (FalseMouseDownCapsule != null)
										PlacingOrderDraggingCapsule = false;
									PlacingOrderDraggingStopLimitPrice = tc.RLine2.Contains(e.X, e.Y);
									if (PlacingOrderDraggingStopLimitPrice)
										PlacingOrderDraggingCapsule = false;
									if (FalseMouseDownCapsule != null)
										PlacingOrderDraggingStopLimitPrice = true;

									PlacingOrderDragID        = tco.OrderID;
									PlacingOrderStartPrice    = tco.PositionPrice;

									// For Conditional orders Price2 is added to the position
									// price, otherwise it is used directly: position 100 and
									// Price2 2 give a start of 102 for a Conditional.
									if (PlacingOrderDraggingStopLimitPrice)
									{
										if (tco.OrderType == PRIRONOR.Trading.OrderType.Conditional)
											PlacingOrderStartPrice = tco.PositionPrice + tco.Price2;
										else
											PlacingOrderStartPrice = tco.Price2;
									}


                                    ResetPlacingOrderDraggingCapsuleOnMouseUp = false;

                                    DraggingStart             = new Point(e.X, e.Y);
									DraggingRectangle         = tc.RPill;
									if (PlacingOrderDraggingStopLimitPrice)
										DraggingRectangle = tc.RLine2;

									return;
								}

                                // The move handle, or the pill of a filled capsule, drags the
                                // capsule itself instead of one of its prices.
                                if(tc.RMove.Contains(e.X, e.Y) || tc.IsFilled && tc.RPill.Contains(e.X, e.Y))
                                {
									TradeCapBringToFront(j);
									PlacingOrderDragIndex = VTR.TradeCapsuleList.Count - 1;
									Dragging = ChartDragItemType.TradeCapsule;
									PlacingOrderDragID = tc.OrderID;
									PlacingOrderStartPrice = tc.PositionPrice;
									PlacingOrderDraggingCapsule = false;
									PlacingOrderDraggingStopLimitPrice = false;
									DraggingStart = new Point(e.X, e.Y);
									DraggingRectangle = tc.RPill;
									return;
                                }
							}
						}

                        // Position capsules with a zero price are ignored; a press on a position's
                        // close button ends the press without starting a drag.
                        if(TradeShowPos)
                        {
							for (int j = VTR.PosCapsuleList.Count - 1; j >= 0; j--)
							{
								var tc = VTR.PosCapsuleList[j];

								if (tc.Price != 0 && !tc.RClose.Contains(e.X, e.Y) && tc.RPill.Contains(e.X, e.Y))
								{
									PosCapBringToFront(j);
									PlacingOrderDragIndex = VTR.PosCapsuleList.Count - 1;
									Dragging = ChartDragItemType.PosCapsule;
									PlacingOrderDragID = tc.ID;
									PlacingOrderStartPrice = tc.Price;
									PlacingOrderDraggingCapsule = false;
									PlacingOrderDraggingStopLimitPrice = false;
									DraggingStart = new Point(e.X, e.Y);
									DraggingRectangle = tc.RPill;
									return;
								}

								if (tc.Price != 0 && tc.RClose.Contains(e.X, e.Y))
									return;

                            }
                        }
                    }

                    // A bead hit away from its cancel marker starts a bead drag, captures the
                    // mouse, and forwards the press to MouseMove right away.
                    if (ShowTradeBeads)
                    {
                        DetectTradeBead(e.X, e.Y);
                        if (CurrentTradeBead > -1 && CurrentTradeBeadCancel == -1)
                        {
                            MouseActionChart.Capture = true;
                            IsDraggingBead = CurrentTradeBead;
                            BeadStartDragY = e.Y;
                            mainChart_MouseMove(sender, e);
                            return;
                        }
                    }
                }


				if (e.Button == MouseButtons.Left)		// other left-click but not on a capsule
				{
                                                        // DRAG OTHER ITEMS
                    if (MouseActionChart == mainChart)
                    {
                        // There is no break, so when boxes overlap the last matching box in
                        // DragBoxes wins; presses on a box's gear area never start a drag.
                        foreach (ChartBoxBase box in DragBoxes)
                        {
                            if (box.BoxRect.Contains(e.Location) && box.GearBox.Contains(e.Location) == false)
                            {
                                Dragging = box.BoxType;
                                DraggingStart = new Point(e.X, e.Y);
                                DraggingRectangle = box.BoxRect;
                            }
                        }
                    }	// if (MouseActionChart == mainChart)
				}


                // This runs after the box check, so with the anchor showing a left press becomes a
                // MaxBoxIndex drag even over a box; a right press opens the anchor menu at the
                // press's screen point.
                if (AnchorShowingX != int.MinValue && MouseActionChart == mainChart)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        Dragging = ChartDragItemType.MaxBoxIndex;
                        DraggingStart = new Point(e.X, e.Y);
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        Point showLoc = (sender as Control).PointToScreen(e.Location);
                        AnchorMenu.Show(showLoc);
                    }
                }


                // Ctrl with no Shift or Alt inside the main plot area starts a zoom box, with
                // start and end X held in chart units.
                if (e.Button == MouseButtons.Left && ControlPressed && ShiftPressed == false && AltPressed == false && MouseActionChart == Charts[0].TheChart)
				{
					if (CRect.Contains(new Point(e.X, e.Y)))
					{
						MouseActionChart.Capture = true;
                        DragZooming = true;
						ZoomStart.X = (int)Charts.GetChartXFromPixel(e.X);
                        ZoomEnd.X = ZoomStart.X;

                        ZoomDT = DateTime.Now;

                        FlushRightPeriod = null;
                    }
				}
				else if (TraceShowAlways != ShiftPressed && !Tracing && !IsTraceFrozen)
				{
					if (CRect.Contains(new Point(e.X, e.Y)))
					{
						TraceShowManual = true;

						// -10000 means the trace box has no position yet; it goes to the left edge
						// when the left axis is visible, otherwise at the window width.
						if (TracePos.X == -10000)
						{
							if (mainChart.Axes.Left.Visible) TracePos = new Point(0, 0);
							else TracePos = new Point(Width, 0);
						}
						TraceX = e.X;
						TraceY = e.Y;
						TraceIndex = ChartData != null ? GetCandleFromX(TraceX) : 0;
						Charts.RefreshOverlays();
					}
				}
				// dragging ALERTS and DRAWINGS and continue on for drag scroll


                else if (Dragging == ChartDragItemType.None && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
                {
                    long oldID = DrawingItemSelectedDrawingID;

                    // A left press on a displayed alert starts dragging it, keeping its start Y
                    // and price for the move.
                    MTAlertDisplayedOnChart dispAlert = DisplayedAlerts.Detect(e.X, e.Y);
                    if (dispAlert != null && e.Button == MouseButtons.Left)
                    {
                        DraggingAlert = dispAlert;
                        DraggingAlertStartY = e.Y;
                        DraggingAlertStartPrice = dispAlert.Price;
                    }
                    else if (Which == 0 && e.Button == MouseButtons.Left && VertAxisRectangle.Contains(new Point(e.X, e.Y)))
                    {
                        PendingAxisDragging = true;
                        ClickedOnHorzScroll = true;
                        PendingAxisDraggingStart = e.Location;
                        WhichAxisDragging = 'Y';
                    }
                    else if (Which == 0 && e.Button == MouseButtons.Left && BottomAxisRectangle.Contains(new Point(e.X, e.Y)))
                    {
                        PendingAxisDragging = true;
                        ClickedOnHorzScroll = true;
                        PendingAxisDraggingStart = e.Location;
                        WhichAxisDragging = 'X';
                    }

                    // Paddings are captured on every press that reaches this point, so an axis
                    // drag can scale from the values it started with.
                    AxisDraggingXTimePaddingStart = AxisParams.XTimePadding;
                    AxisDraggingXBarPaddingStart = AxisParams.XBarPadding;

                    if (DraggingAlert == null && ShowAnnotations)
                    {
						DrawingItemSelectedChartNum = Which;

						// With any drawing tool except pan, a left press first clears the
						// selection and repaints if something had been selected.
						if (e.Button == MouseButtons.Left && SelectedDrawType != DrawType.PAN)
						{
							int prevSelectedNum = DrawingItemSelectedNum;
							DrawingItemNum = -1;
							DrawingItemSelectedNum = -1;
							DrawingItemSelectedDrawingID = -1;
							if (prevSelectedNum != -1)
								Charts[Which].RefreshChart(true);
						}

                        int Det = -1;

						// let's see if we clicked on a drawing
						if (!AltPressed)
                        {
							// The topmost (last drawn) item under the press wins; Det is its hit code.
							Charts[Which].ChartDrawItems.CallLocked(() => {
								var items = Charts[Which].ChartDrawItems;
								for (int n = items.Count - 1; n >= 0 && Det < 0; n--)
								{
									// Det is the drawing's hit code, and the cursor it returns is
									// kept for the drag.
									Det = items[n].Detect(CRect, e.X, e.Y, out Cursor hitCursor);
									if (Det >= 0)
									{
										DrawingItemNum = n;
										SetToCursor = hitCursor;
									}
								}
							}, false);
                        }

						if (Det >= 0)
						{
							DrawingItemSelectedChartNum = Which;
							ClickedOnDraw = true;
                            if (e.Button == MouseButtons.Left)
                            {
                                DrawingItem = Charts[Which].ChartDrawItems[DrawingItemNum].Copy();
                                WasHorizontal = DrawingItem.IsHorizontal;

                                
                                bool bCustomFibOK = true;
                                // A fib fan or fib trace on the main chart with any of these three
                                // flag bits set is selected but not opened for editing.
                                if (Which == 0 && (DrawingItem is ChartDrawItem_FibFan || DrawingItem is ChartDrawItem_FibTrace))
                                    if(((long)DrawingItem.Flags & 0x400000000000L) != 0 ||
                                        ((long)DrawingItem.Flags & 0x100000000000L) != 0 ||
                                        ((long)DrawingItem.Flags & 0x200000000000L)  != 0)
                                        bCustomFibOK = false;
                                        
                                                     
                                if (!bCustomFibOK)
                                {
                                    // Logs when this runs off the UI thread, before the drawing
                                    // item is cleared.
                                    if(InvokeRequired)
                                        MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                                       MTErrorObj.Severities.High,
                                                                        MTErrorObj.Actions.Log,
                                                                        null,
                                                                        null, null, "DrawingItem is being nulled NOT in GUI context - 2.1!"));
                                    DrawingItem = null;
                                }
                                else
                                {
                                    MouseActionChart.Capture = true;
                                    DrawingItemPoint = Det;
                                    IsDrawingItem = true;
                                    DrawCursor = SetToCursor;

                                    // Editing works on a copy of the list entry; start time,
                                    // point, unrotated point and angle are the reference values
                                    // for moving or rotating it.
                                    DrawingItem = Charts[Which].ChartDrawItems[DrawingItemNum].Copy();
                                    WasHorizontal = DrawingItem.IsHorizontal;
                                    DrawingItemStartTime = DateTime.Now.Ticks;
                                    DrawingItemStartPoint = new Point(e.X, e.Y);
                                    DrawingItemStartPointUnrotated = DrawingItem.UnrotatePoint(DrawingItemStartPoint);
									DrawingItemStartAngle = DrawingItem.RotateAngle;
                                    // Hit code 5 swaps in a copy-drag cursor, created once and
                                    // then reused.
                                    if (Det == 5)
                                    {
                                        if(CopyCursor == null)
                                        {
                                            CopyCursor = MakeDragCursor(DragDropEffects.Copy);
                                        }
                                        DrawCursor = CopyCursor;
                                    }
                                }
                            }
                            // The selection is set for right presses too, although only left
                            // presses start editing.
                            DrawingItemSelectedNum = DrawingItemNum;
                            DrawingItemSelectedDrawingID = Charts[Which].DrawingID;
							Charts[Which].RefreshChart(true);
						}
						
						// A left press on empty space with a drawing tool arms a new drawing. The
						// alert tool is refused on a sub-chart unless the chart is intraday and
						// time-based.
						if (SelectedDrawType != DrawType.PAN && DrawingItemNum == -1 && e.Button == MouseButtons.Left && ChartData != null)
						{
							if (!SelectedDrawAlert || !((!Intraday || !ChartData.ChartIsTimeBased) && DrawingItemSelectedChartNum != 0))
							{
								PendingDrawingItem = true;
								PendingDrawingItemStart = e.Location;
							}
						}
					}	// if (ShowAnnotations)

                    // A press on either axis that hit no drawing drops the pending drawing so the
                    // axis drag can proceed.
                    if (Which == 0 && e.Button == MouseButtons.Left &&
                        (VertAxisRectangle.Contains(new Point(e.X, e.Y)) || BottomAxisRectangle.Contains(new Point(e.X, e.Y))))
                    {
                        if (DrawingItemNum == -1)
                        {
                            PendingDrawingItem = false;
                        }
                    }

					// A pending drawing ends the press here, before pan-scrolling and the
					// selection notification.
					if (PendingDrawingItem) return;

					// All charts repaint only when the selected drawing's ID changed.
					if (oldID != DrawingItemSelectedDrawingID)
					{
						Charts.RefreshAll(false);
					}
				}

				// we didn't get a drawing item that was clicked on, and ready for editing, so let's see if we are going to fall all the way to scrolling

                // DRAG SCROLLING / DRAG CHART
                if (!ClickedOnHorzScroll && !DragZooming && Dragging == ChartDragItemType.None && DrawingItem == null && DraggingAlert == null && e.Button == MouseButtons.Left && SelectedDrawType == DrawType.PAN)
                {
                    MouseActionChart.Capture = true;

                    DragScrollChart = MouseActionChart;
                    DragScrolling = true;
					if (HandGrabCursor == null) 
						HandGrabCursor = WinAPI.GetCursorCUR(PRIRONOR.Properties.Resources.HandGrab);
					DragScrollChart.Cursor = HandGrabCursor;
					// Stores the start in chart units, in pixels, and as scrollbar position and
					// span, so the move handler can work out the scroll offset.
					DragScrollStartX = Charts.GetChartXFromPixel(e.X);
					DragScrollStartPixX = e.X;
					DragScrollStartPos = MainScrollBar.CurrentPos;
					DragScrollSpan = MainScrollBar.CurrentSpan;
					
					// On charts with a fixed (absolute) Y range, a pan press also drags the Y axis.
					if(AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Absolute)
					{
						WhichAxisDragging = 'Y';
						PendingAxisDraggingStart = new Point(e.X, e.Y);
						StartAxisDrag(e.X, e.Y, true);
						IsAxisDragger = true;
					}
                }

                // Reports the selection state after every press that gets this far, including pan
                // presses.
                DrawItemSelectedChanged();
			} 
			catch (Exception Exc)
			{
				MTErrorObj.ErrorTypes Type = MTErrorObj.ErrorTypes.Error;
				MTErrorObj.Severities Severity = MTErrorObj.Severities.Medium;
				MTErrorObj.Actions Action = MTErrorObj.Actions.None;
				MTErrorObj Error;

				// The log message carries the bottom axis range and candle size, the values used
				// by the visible-candle calculation at the start.
				Error = new MTErrorObj(Type, Severity, Action,
									 null,
									 null, Exc, string.Format("CHART.MAIN_MOUSEDOWN Bottom.Maximum={0}  Bottom.Minimum={1},  CandleSize={2}",
										mainChart.Axes.Bottom.Maximum,
										mainChart.Axes.Bottom.Minimum,
										ChartData?.CandleSize));
				MTError.AddError(Error);
			}
		}

        protected void DoChartError(string value)
        {

        }
	}
}
