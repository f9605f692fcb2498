/*
 * Handles a JSON hotkey that changes the price, quantity, time-in-force and special instructions
 * of order capsules on the chart. It first picks capsule IDs under a lock on the capsule list,
 * from "AppliesTo", "AllLegs" and the capsule under the mouse. Then, for each ID, it finds the
 * capsule again under the lock and exposes its current values to the hotkey evaluator. It checks
 * the "ActiveSection" gate, evaluates the new values and applies them. Unsent or modify capsules
 * are edited in place; sent orders get a modify copy. The modify can be transmitted when "Send" is
 * true, and the chart overlay is refreshed at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR {
	public partial class ChartWindow {
		#region JSON hotkey execs

		/// <summary>
		/// Reads the JSON keys AllLegs and Send, both defaulting to false, and AppliesTo,
		/// defaulting to "Selected". Returns at once when no chart data is loaded.
		/// </summary>
		public void JSONPasteChangeOrderPrice(HotkeyRun Hotkey, JObject JSON) {
			if (ChartData == null) return;
			bool allLegs = JSONUtil.GetJPropertyBoolean(JSON, "AllLegs", false);
			bool doSendModify = JSONUtil.GetJPropertyBoolean(JSON, "Send", false);
			string appliesTo;
			List<int> capsToDo = new List<int>();

            appliesTo = JSONUtil.GetJPropertyString(JSON, "AppliesTo", "Selected");
			// "SelectedSymbol" is handled exactly like "All", which collects every capsule in the
			// list.
			if (appliesTo == "SelectedSymbol") appliesTo = "All";
			// Only IDs are collected here, not references. Each capsule is looked up again under
			// the lock later, and any that have been removed by then are skipped.
			lock (VTR.TradeCapsuleList) {
				if (appliesTo == "All") {
					foreach (TradeCapsule cp in VTR.TradeCapsuleList) {
						capsToDo.Add(cp.UniqueID);
					}
				}
				else {
					if (!allLegs) {
						if (CapUnderMouse != null) capsToDo.Add(CapUnderMouse.UniqueID);
					}
					else {
						if (CapUnderMouse != null) {
							List<TradeCapsule> caps = GetAllCapsForOrder(CapUnderMouse);
							// When GetAllCapsForOrder returns nothing, the hovered capsule alone
							// is used.
							if (caps.Count == 0) caps.Add(CapUnderMouse);
							foreach (TradeCapsule cp in caps) capsToDo.Add(cp.UniqueID);
						}
					}

					// With nothing hovered, single-leg mode acts only when the list holds exactly
					// one capsule. All-legs mode acts only when the first capsule's order covers
					// the whole list; otherwise the user is asked to hover over an order.
					if (CapUnderMouse == null) {
						if (!allLegs) {
							if (VTR.TradeCapsuleList.Count == 1) {
								capsToDo.Add(VTR.TradeCapsuleList[0].UniqueID);
							}
						}
						else if (VTR.TradeCapsuleList.Count > 0) {
							List<TradeCapsule> caps = GetAllCapsForOrder(VTR.TradeCapsuleList[0]);
							if (caps.Count == 0) caps.Add(VTR.TradeCapsuleList[0]);
							if (caps.Count == VTR.TradeCapsuleList.Count) {
								foreach (TradeCapsule cp in caps) capsToDo.Add(cp.UniqueID);
							}
							else if (caps.Count > 0) {
								ErrorTooltipShow("Select order to modify by hovering over it with the mouse.");
								return;
							}
						}
					}

				}
			}

			if (capsToDo == null) return;
			if (capsToDo.Count == 0) {
				ErrorTooltipShow("ChangeOrder Hotkey found no order to modify.");
				return;
			}

			// For "Selected" with a hovered capsule that is not a fake transaction, collecting
			// more than one ID is rejected.
			if (CapUnderMouse != null && !CapUnderMouse.IsFakeTransaction && capsToDo.Count > 1 && appliesTo == "Selected") {
				ErrorTooltipShow("ChangeOrder Hotkey found no order to modify.");
				return;
			}

			foreach (int ID in capsToDo) {
				lock (VTR.TradeCapsuleList) {
					TradeCapsule cap = VTR.TradeCapsuleList.Find(a => a.UniqueID == ID);
					if (cap == null) continue;

					// These variables can be used inside the ActiveSection, NewPrice, NewQty,
					// NewTIF and NewSpInst expressions. CapPrice and CapQty repeat OrderPrice and
					// OrderQty.
					Hotkey.Evaluator.SetVariable("OrderQty", Convert.ToDecimal(cap.Qty) );
					Hotkey.Evaluator.SetVariable("OrderPrice", Convert.ToDecimal(cap.PositionPrice) );
					Hotkey.Evaluator.SetVariable("OrderType", cap.OrderType.ToString() );
					// The action is a flag set, so any one of the four buy-side flags makes
					// OrderIsBuy true.
					Hotkey.Evaluator.SetVariable("OrderIsBuy", (cap.Action & (OrderAction.Buy | OrderAction.Cover | OrderAction.BuyOpen | OrderAction.BuyClose)) != 0 );
					Hotkey.Evaluator.SetVariable("OrderIsSell", (cap.Action & (OrderAction.Sell | OrderAction.Short | OrderAction.SellOpen | OrderAction.SellClose)) != 0 );
					Hotkey.Evaluator.SetVariable("OrderIsUnsent", cap.IsClientOnly );
					GetTIFSpInstructionsFromCap(cap, out string tif, out string spinst);
					Hotkey.Evaluator.SetVariable("CurrentTIF", tif );
					Hotkey.Evaluator.SetVariable("CurrentSpInst", spinst );
					Hotkey.Evaluator.SetVariable("CapPrice", Convert.ToDecimal(cap.PositionPrice) );
					Hotkey.Evaluator.SetVariable("CapQty", Convert.ToDecimal(cap.Qty) );

					// ActiveSection defaults to "true". A false or non-bool result returns from
					// the whole method, so the remaining capsules are skipped and the overlay is
					// not refreshed.
					string expr = JSONUtil.GetJPropertyString(JSON, "ActiveSection", "true");
					expr = expr.Trim();
					string expr_error;
					object result = HotkeyRun.EvalExpression(Hotkey.Evaluator, expr, out expr_error, this);
					if (!string.IsNullOrEmpty(expr_error)) throw new FormatException("Invalid ActiveSection " + expr_error);
					if (!(result is bool) || (bool)result == false) {
						if (MTLogging.Level(10)) Trace.WriteLine(string.Format("CHANGEORDER ISACTIVE EVAL BAD: {0} {1}", expr, result));
						return;
					}

					string jpricestr = null;

					jpricestr = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0").Trim();
					// A value starting with a digit gets a '+' prefix, so "1.5" becomes "+1.5" and
					// takes the same signed form as the default "+0". A leading '.' is not
					// prefixed.
					if (jpricestr.Length > 0 && jpricestr[0] != '+' && jpricestr[0] != '-' && Char.IsNumber(jpricestr[0])) jpricestr = "+" + jpricestr;
					HotkeyRun.JSONPasteOffset pricename;
					object price = HotkeyRun.EvalExpression(Hotkey.Evaluator, jpricestr, out expr_error, out pricename, this, true);
					if (!string.IsNullOrEmpty(expr_error)) throw new FormatException("Invalid NewPrice " + expr_error);
					if (!(price is decimal) && !pricename.IsValid) throw new FormatException("Bad NewPrice " + expr_error);
					// In all-legs mode every leg must move relative to its own price, so an
					// absolute price is refused.
					if (allLegs && !pricename.IsOffset) throw new FormatException("ChangeOrder: for all legs, NewPrice must be an offset");
					// A plain decimal result overrides the value held in the offset descriptor.
					if (price is decimal) pricename.value = (decimal)price;

					string jqtystr = JSONUtil.GetJPropertyString(JSON, "NewQty", "+0");
					HotkeyRun.JSONPasteOffset qtyname;
					object qty = HotkeyRun.EvalExpression(Hotkey.Evaluator, jqtystr, out expr_error, out qtyname, this, true);
					if (!string.IsNullOrEmpty(expr_error)) throw new FormatException("Invalid NewQty " + expr_error);
					if (!(qty is decimal) && !qtyname.IsValid) throw new FormatException("Bad NewQty " + expr_error);
					if (qty is decimal) qtyname.value = (decimal)qty;

					string jtifstr = JSONUtil.GetJPropertyString(JSON, "NewTIF", "Default");
					if (string.IsNullOrEmpty(jtifstr)) jtifstr = "Default";
					HotkeyRun.JSONPasteOffset tifname;
					jtifstr = HotkeyRun.EvalExpression(Hotkey.Evaluator, jtifstr, out expr_error, out tifname, this, true) as string;
					if (!string.IsNullOrEmpty(expr_error)) throw new FormatException("Invalid NewTIF " + expr_error);

					string jtifdatestr = JSONUtil.GetJPropertyString(JSON, "NewTIFDate", "Default");
					string jspinststr = JSONUtil.GetJPropertyString(JSON, "NewSpInst", "");
					if (jspinststr == "") jspinststr = "Default";
					HotkeyRun.JSONPasteOffset spinstname;
					jspinststr = HotkeyRun.EvalExpression(Hotkey.Evaluator, jspinststr, out expr_error, out spinstname, this, true) as string;
					if (!string.IsNullOrEmpty(expr_error)) throw new FormatException("Invalid NewSpInst " + expr_error);
					if (jspinststr != "" && jspinststr != "Default") {
						if (!cap.IsClientOnly ) {
							throw new FormatException("Cannot change SpInstructions on an already-sent order.");
						}
					}

					// The new price is the offset applied to the capsule's current position price
					// and then adjusted. The new quantity is computed the same way from the
					// current quantity.
					double newask = pricename.GetOffValue(cap.PositionPrice);
					newask = GetAdjustedPrice(newask, 0);
					double newbid = qtyname.GetOffValue(cap.Qty);

					// A TIF of 0 means no change; a TIF string that fails to parse also falls back
					// to 0.
					OrderTimeInForce newTif = 0;
					DateTime newTifDate = default(DateTime);
					if (!string.IsNullOrEmpty(jtifstr) && jtifstr != "Default") {
						if (!Enum.TryParse(jtifstr, out newTif)) newTif = 0;
					}
					if (!string.IsNullOrEmpty(jtifdatestr) && jtifdatestr != "Default") {
						// Formats are tried in order: M/d/yyyy, then M/d/yy, then yyyy-M-d. If
						// none yields a date, a FormatException is thrown.
						newTifDate = jtifdatestr.TryParse(DateTime.MinValue, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, true);
						if (newTifDate == DateTime.MinValue) newTifDate = jtifdatestr.TryParse(DateTime.MinValue, "M/d/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, true);
						if (newTifDate == DateTime.MinValue) newTifDate = jtifdatestr.TryParse(DateTime.MinValue, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, false);
						if (newTifDate == DateTime.MinValue) throw new FormatException("Error: TIFDate \"" + jtifdatestr + "\" is not a valid Date.");
					}
					// A new TIF or date is written to every non-null leg of the submitted order.
					Order order = cap.SubmitOrder;
					if (order != null) {
						for (int i = 0; i < order.Count; i++) {
							TradeLeg leg = order.GetLeg(i);
							if (leg != null) {
								if (newTif != 0) leg.TIF = newTif;
								if (newTifDate.Ticks != 0) leg.TIFDate = newTifDate;
							}
						}
					}
					if (cap.IsFakeTransaction) {
						if (newTif != 0) cap.TheTransaction.TIF = newTif;
						if (newTifDate.Ticks != 0) cap.TheTransaction.TIFDT = newTifDate;
					}
					if (newTif != 0) cap.ModifyTIF = newTif;
					// Unsent capsules and existing modify capsules are edited in place. An unsent
					// capsule is switched to modify mode for the edit and switched back
					// afterwards.
					if (cap.IsClientOnly || cap.IsModify) {
						if(cap.IsClientOnly) cap.MakeModify();
						if (jspinststr != "" && jspinststr != "Default") {
							OrderSpInstructions[] spsyms = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
							string[] spnames = Enum.GetNames(typeof(OrderSpInstructions));
							string[] specinsts = jspinststr.Split(" ,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							// Each name must match an enum name exactly, and the matches are OR'd
							// together. A zero result is kept as zero only when "None" was listed;
							// otherwise it is stored as null.
							cap.ModifySpInst = (OrderSpInstructions)0;
							bool gotspnone = false;
							foreach (string eq in specinsts) {
								bool found = false;
								for (int g = 0; g < spnames.Count(); g++) {
									if (eq == spnames[g]) {
										found = true;
										if (eq == "None") gotspnone = true;
										cap.ModifySpInst = cap.ModifySpInst | spsyms[g];
									}
								}
								if (!found) {
									throw new FormatException("Error: \"" + eq + "\" is not a valid Special Instruction.");
								}
							}
							if (cap.ModifySpInst == (OrderSpInstructions)0 && !gotspnone) cap.ModifySpInst = null;
						}
						// The price is moved before the quantity is set. Fake transactions then
						// have their position price and price recomputed.
						cap.ModifyToNewPositionPrice(VTR.TradeCapsuleList, newask, GetAdjustedPrice(ChartData.Symbol.Last, 0), false, true, MinTickSize);
						cap.Qty = newbid;
						cap.RemainingQty = newbid;
						if (cap.IsFakeTransaction) {
							cap.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last, 0), MinTickSize, CapIsBeingPlaced(cap));
							lock (VTR.TradeCapsuleList) {
								cap.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, VTR.TradeCapsuleList);
							}
						}
						if (cap.IsClientOnly) cap.RemoveModify();
						// For unsent capsules, Send transmits a new order, not a modify.
						if (doSendModify) {
							TRADE_TransmitNewOrder(cap);
						}
					}
					else {
						// Either condition returns from the whole method, leaving the remaining
						// capsules unprocessed.
						if (cap.WasSentAndCannotBeMoved) return;
						if (cap.TheTransaction != null && !cap.TheTransaction.Editable) return;
						// The copy is added to the list and the original is marked as the old
						// copy. All edits from here on apply to the copy.
						TradeCapsule newTradeCap = cap.MakeModifyCopy();
						VTR.AddTradeCap(newTradeCap, false);
						cap.MakeOldCopy();
						cap = newTradeCap;
						cap.MakeModify();
						cap.ModifyToNewPositionPrice(VTR.TradeCapsuleList, newask, GetAdjustedPrice(ChartData.Symbol.Last, 0), false, true, MinTickSize);
						cap.Qty = newbid;
						cap.RemainingQty = newbid;
						if (cap.IsFakeTransaction) {
							cap.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last, 0), MinTickSize, CapIsBeingPlaced(cap));
							lock (VTR.TradeCapsuleList) {
								cap.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, VTR.TradeCapsuleList);
							}
						}

						// A synthetic mouse move at the current cursor position updates the hover
						// state after the capsule swap.
						Point pp = mainChart.PointToClient(Cursor.Position);
						mainChart_MouseMove(Charts[0].TheChart, new MouseEventArgs(MouseButtons.None, 0, pp.X, pp.Y, 0));

						if (doSendModify) {
							CapsuleButtonClicked = DateTime.Now.Ticks;
							TRADE_ModifyOrder(cap);
							// After 2000 ms the copy is removed if it is still an unsent modify.
							// The removal runs on the window's sync context under the list lock.
							MTDelayedAction.DelayedAction(2000, () => {
								lock (VTR.TradeCapsuleList) {
									if (cap.IsUnsentModify) VTR.TradeCapsuleList.Remove(cap);
								}
							}, "CAP remove after modify in chartwindow", GetSyncContext());
						}
					}
				}
			}

			// The overlay is refreshed once after all capsules have been processed.
			if(capsToDo != null) Charts[0].RefreshOverlay(); 
		}
        #endregion
    }
}
