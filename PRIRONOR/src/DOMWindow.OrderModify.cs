/*
 * Lets hotkeys and pasted JSON create or change orders in a depth-of-market window. It also
 * supplies quantity halving and doubling helpers and a peg context menu that is built once.
 * JSONPasteChangeOrderPrice picks the target capsules and evaluates the hotkey's price, quantity
 * and TIF expressions for each one. It then edits unsent or already-modifying capsules in place
 * through ModifyCap. Other capsules, unless they are old copies, go through
 * TradeCapModifyOrderQtyOrPrice, which makes a modify copy, marks the original as an old copy and
 * may submit. VTR.TradeCapsuleList is locked around each access, and MovingCap must be set before
 * ModifyCap runs and is cleared afterwards.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;
using System.Xml;

using System.Runtime.InteropServices;

using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;
using C1.Win.C1FlexGrid;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using PRIRONOR.TaskDialog;


using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PRIRONOR
{
	public partial class DOMWindow: TradeWindowBase, IMessageFilter, ISharableObject
	{
		#region Drag and drop to chart code

		/// <summary>
		/// Built on first access, with one item per PricePegMode except Unknown. Each item is
		/// tagged with its mode and wired to PegPopupMenuItem_Click. Later reads reuse the cached
		/// menu and only re-apply the skin. If building throws, the error is logged and the menu is
		/// still cached as it stands, so it is not rebuilt.
		/// </summary>
		private PRIRONOR.RegWin.MTThemedContextMenu PegPopupMenu
		{
			get
			{
				if (_pegPopupMenu == null)
				{
					_pegPopupMenu = new PRIRONOR.RegWin.MTThemedContextMenu();

					try
					{
						_pegPopupMenu.Items.Clear();

						ToolStripItem newItem = null;
						List<ToolStripItem> newItems = new List<ToolStripItem>();

						PricePegMode[] allPegModes = (PricePegMode[])Enum.GetValues(typeof(PricePegMode));

						foreach (PricePegMode pegMode in allPegModes)
						{
							if (pegMode == PricePegMode.Unknown)
							{
								continue;
							}

							newItem = new ToolStripMenuItem(pegMode.GetEnumString());

							newItem.Tag = pegMode;

							newItem.Click += PegPopupMenuItem_Click;

							newItems.Add(newItem);
						}

						_pegPopupMenu.Items.AddRange(newItems.ToArray());
					}
					catch (Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
					}
				}

				return _pegPopupMenu.SkinIt();
			}
		}
		#endregion

		/// <summary>
		/// Reads AllLegs, Send, NewTIFDate, AppliesTo, NewTIF, ActiveSection, NewPrice, NewQty and
		/// SpInstructions from the hotkey JSON. It collects capsule IDs first, then applies the
		/// change to each ID in turn, and finally redraws the ladder.
		/// </summary>
		public void JSONPasteChangeOrderPrice(HotkeyRun Hotkey, JObject JSON)
		{
			string str;
			HotkeyRun.JSONPasteOffset offset;
			bool AllLegs = JSONUtil.GetJPropertyBoolean(JSON, "AllLegs", false);
			bool TransmitAfter = JSONUtil.GetJPropertyBoolean(JSON, "Send", false);
			string NewTIFDate = JSONUtil.GetJPropertyString(JSON, "NewTIFDate", "Default");
			List<int> IDList = new List<int>();
			string appliesTo = JSONUtil.GetJPropertyString(JSON, "AppliesTo", "Selected");

			// SelectedSymbol is handled exactly like All, so every capsule in the list becomes a
			// target.
			if (appliesTo == "SelectedSymbol")
				appliesTo = "All";

			lock (VTR.TradeCapsuleList)
			{
				if (appliesTo == "All")
				{
					foreach (var CC in VTR.TradeCapsuleList)
					{
						IDList.Add(CC.UniqueID);	// this is what's passed to ModifyCap
					}
				}
				else // Selected
				{
					// Selected targeting falls back in this order: the capsule under the mouse,
					// then the only capsule if the list holds exactly one, then a guess based on
					// which side of the grid the cursor is on.
					TradeCapsule curCap = CapUnderMouse;

					if (curCap == null)
					{
						if (VTR.TradeCapsuleList.Count == 1)
							curCap = VTR.TradeCapsuleList[0];

						if (curCap == null)
						{
							Point LC = Cursor.Position;

							LC = Grid.PointToClient(LC);

							if (Grid.Bounds.Contains(LC))
							{
								// The left half of the grid counts as the buy side and the right
								// half as the sell side. For example, with a grid 400 wide and the
								// cursor at X 150, the result is 0, so buy capsules match. More
								// than one match that is not an old copy is ambiguous, and the
								// choice is cleared.
								int BidOrAsk = LC.X < Grid.Bounds.Width / 2 ? 0 : 1;
								int numPossible = 0;

								foreach (var CC in VTR.TradeCapsuleList)
								{
									if (CC.BuySide && BidOrAsk == 0 || !CC.BuySide && BidOrAsk == 1)
									{
										if (!CC.IsOldCopy)
										{
											curCap = CC;
											++numPossible;
										}
									}
								}

								if (numPossible > 1)
									curCap = null;
							}
						}
					}

					if (!AllLegs)
					{
						if (curCap != null)
							IDList.Add(curCap.UniqueID);
					}
					else // All legs
					{
						if (curCap != null)
						{
							// With AllLegs, every capsule of the same order is a target. If none
							// are found, the selected capsule is used on its own.
							var FamilyCaps = GetAllCapsForOrder(curCap);

							if (FamilyCaps.Count == 0)
								FamilyCaps.Add(curCap);

							foreach (var CC in FamilyCaps)
								IDList.Add(CC.UniqueID);
						}
					}
				}
			}

			if (IDList.Count == 0)
			{
				throw new FormatException("!ChangeOrder Hotkey cannot find an order to modify");
			}

			// TradeCapUnderMouse is true when there's a cap and it's not a fake trans or we should be false if the user
			// has their mouse over the bid/ask bars. CapUnderMouse doesn't check for a fake trans.
			if (CapUnderMouse != null && !CapUnderMouse.IsFakeTransaction && IDList.Count > 1 && appliesTo == "Selected")
			{
				// Under Selected, only AllLegs can yield more than one ID, so this rejects an
				// all-legs change while the pointer sits on a real order capsule.
				throw new FormatException("!ChangeOrder Hotkey cannot find an order to modify");
			}

			// Each ID is looked up again under its own lock, because earlier iterations add and
			// retire capsules. An ID no longer in the list is skipped.
			foreach (int ID in IDList)
			{
				lock (VTR.TradeCapsuleList)
				{
					TradeCapsule curCap = VTR.TradeCapsuleList.Find(a => a.UniqueID == ID);

					if (curCap == null)
					{
						continue;
					}

					// These variables expose the current capsule to the hotkey's expressions.
					// NewTIF, ActiveSection, NewPrice and NewQty are therefore evaluated per
					// capsule and can refer to its own quantity, price, side and state.
					Hotkey.Evaluator.SetVariable("OrderQty", Convert.ToDecimal(curCap.Qty));
					Hotkey.Evaluator.SetVariable("OrderPrice", Convert.ToDecimal(curCap.PositionPrice));
					Hotkey.Evaluator.SetVariable("OrderType", EnumUtil.DeclaredName(curCap.OrderType));
					Hotkey.Evaluator.SetVariable("OrderIsBuy", (curCap.Action & OrderAction.AllBuys) != OrderAction.None);
					Hotkey.Evaluator.SetVariable("OrderIsSell", (curCap.Action & OrderAction.AllSells) != OrderAction.None);
					Hotkey.Evaluator.SetVariable("OrderIsUnsent", curCap.IsClientOnly);

					string curTIF;
					string curSPInst;

					GetTIFSpInstructionsFromCap(curCap, out curTIF, out curSPInst);

					Hotkey.Evaluator.SetVariable("CurrentTIF", curTIF);
					Hotkey.Evaluator.SetVariable("CurrentSpInst", curSPInst);

					string NewTIF = JSONUtil.GetJPropertyString(JSON, "NewTIF", "Default");

					if (string.IsNullOrEmpty(NewTIF))
						NewTIF = "Default";

					// EvalExpression reports errors through str, and any non-empty str aborts with
					// FormatException. Capsules handled earlier in the loop keep their changes.
					NewTIF = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewTIF, out str, out offset, this, true) as string;

					if (!string.IsNullOrEmpty(str))
						throw new FormatException("Invalid NewTIF " + str);

					string activeTest = JSONUtil.GetJPropertyString(JSON, "ActiveSection", "true").Trim();
					object IsActiveEval = HotkeyRun.EvalExpression(Hotkey.Evaluator, activeTest, out str, this);

					if (!string.IsNullOrEmpty(str))
						throw new FormatException("Invalid ActiveSection " + str);

					// Any result other than boolean true, including a non-bool result, returns
					// from the whole method. Remaining IDs are skipped, and so are the final
					// redraw and UI posts.
					if (IsActiveEval is bool == false || (bool)IsActiveEval == false)
					{
						if (MTLogging.Level(10)) Trace.WriteLine(string.Format("CHANGEORDER ISACTIVE EVAL BAD: {0} {1}", activeTest, IsActiveEval));

						return;
					}

					string NewPrice = null;

					{
						NewPrice = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0");
					}

					// The result is either a decimal absolute value or an offset form; the default
					// "+0" keeps the current price. A decimal result is stored into offset, so
					// both forms are resolved by offset.GetOffValue against the capsule's current
					// price below.
					object priceEval = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewPrice, out str, out offset, this, true);

					if (!string.IsNullOrEmpty(str))
						throw new FormatException("Invalid NewPrice " + str);

					if (priceEval is decimal == false && !offset.IsValid)
						throw new FormatException("Bad NewPrice " + str);

					// With AllLegs, one NewPrice is applied to legs that can sit at different
					// prices, so only the offset form is accepted.
					if (AllLegs && !offset.IsOffset)
						throw new FormatException("ChangeOrder: for all legs, NewPrice must be an offset");

					if (priceEval is decimal)
						offset.value = (decimal)priceEval;

					string NewQty = JSONUtil.GetJPropertyString(JSON, "NewQty", "+0");

					HotkeyRun.JSONPasteOffset offQty;
					object qtyEval = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewQty, out str, out offQty, this, true);

					if (!string.IsNullOrEmpty(str))
						throw new FormatException("Invalid NewQty " + str);

					if (qtyEval is decimal == false && !offQty.IsValid)
						throw new FormatException("Bad NewPrice " + str);

					if (qtyEval is decimal)
						offQty.value = (decimal)qtyEval;

					string newOrderSpInst = JSONUtil.GetJPropertyString(JSON, "SpInstructions", "");

					// Special instructions other than empty or Default may only be set on a
					// client-only capsule. For any other capsule this throws before the capsule is
					// touched.
					if (newOrderSpInst != "" && newOrderSpInst != "Default")
					{
						if (!curCap.IsClientOnly)
						{
							// AFAIK, modifying spinstructions on the fly just isn't allowed              // prevent dragging after hotkey to change sp instructions
							throw new FormatException("Cannot change SpInstructions on an already-sent order.");
						}
					}

					double newPrice = offset.GetOffValue(curCap.PositionPrice);
					// The price snaps to the contract's increment. For example, a PriceInc of
					// 0.25 rounds 10.17 to 10.25.
					decimal newDecPrice = AdjustPrice(Convert.ToDecimal(newPrice), 0, PriceInc); // Make sure our price fits the size of the contract

					double newQty = offQty.GetOffValue(curCap.Qty);

					OrderTimeInForce newTIF = 0;
					DateTime newTIFDate = default(DateTime);
					double _NewQuantityValue;

					// Unsent or already-modifying capsules are edited in place. ModifyCap reads
					// MovingCap, so it is set first. Qty and RemainingQty are both set to the new
					// quantity, unlike TradeCapModifyOrderQtyOrPrice, which preserves the amount
					// already filled.
					if (curCap.IsClientOnly || curCap.IsModify)
					{
						MovingCap = curCap;

						// If the cap we're modifying a copy (not sent to exchange), we want to modify the original ordered values instead of the position values

						curCap.Qty = newQty;
						curCap.RemainingQty = newQty;

						ModifyCap(VTR.TradeCapsuleList, newDecPrice);

						if (newOrderSpInst != "" && newOrderSpInst != "Default")
						{
							// Each space- or comma-separated token must exactly match an
							// OrderSpInstructions name, and the matches are ORed together. An
							// unknown token throws. If the result is zero and None was not named,
							// for example with the text ",", ModifySpInst becomes null and the
							// legs are left unchanged. An explicit None writes zero to the legs.
							OrderSpInstructions[] Values = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
							string[] Names = Enum.GetNames(typeof(OrderSpInstructions));
							string[] toBeInstructions = newOrderSpInst.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
							
							curCap.ModifySpInst = (OrderSpInstructions)0;

							bool isNone = false;

							foreach (string ins in toBeInstructions)
							{
								bool instructionExists = false;

								for (int i = 0; i < Names.Count(); i++)
								{
									if (ins == Names[i])
									{
										instructionExists = true;

										if (ins == "None")
											isNone = true;

										// Make sure the cap knows that we can set the instructions to this state
										curCap.ModifySpInst = (OrderSpInstructions)(curCap.ModifySpInst | Values[i]);
									}
								}

								if (!instructionExists)
								{
									throw new FormatException("Error: \"" + ins + "\" is not a valid Special Instruction.");
								}
							}

							if (curCap.ModifySpInst == (OrderSpInstructions)(0) && !isNone)
								curCap.ModifySpInst = null;

							// Modify all cap legs
							Order ord = curCap.SubmitOrder;

							if (ord != null)
							{
								// The chosen instructions are copied to every leg of the capsule's
								// pending order and, for a fake transaction, to its transaction as
								// well.
								for (int i = 0; i < ord.Count; i++)
								{
									TradeLeg tl = ord.GetLeg(i);

									if (tl != null)
									{
										if (curCap.ModifySpInst.HasValue)
											tl.SpInstructions = curCap.ModifySpInst.Value;
									}
								}
							}

							// Modify the fake trans for the cap
							if (curCap.IsFakeTransaction)
							{
								if (curCap.ModifySpInst.HasValue)
									curCap.TheTransaction.SpInstructions = curCap.ModifySpInst.Value;
							}
						}

						// With Send, the unsent capsule is submitted after all edits above.
						if (TransmitAfter)
							SubmitOrder(curCap);
					}                                                               // If neither are true, the cap is already parked
					else if (!curCap.IsOldCopy) // Park -> park
					{
						// _NewQuantityValue holds the snapped price as a double, not a quantity,
						// and is passed as the new price. A capsule whose transaction is not
						// editable returns from the whole method.
						_NewQuantityValue = newDecPrice.ToDouble(MidpointRounding.ToEven, 10);

						if (curCap.TheTransaction != null && !curCap.TheTransaction.Editable)
							return;

						TradeCapModifyOrderQtyOrPrice(newQty, _NewQuantityValue, double.MinValue, "", curCap, TransmitAfter);

						// The ladder is recentred when the new price falls outside the visible
						// range between PriceAtBot and PriceAtTop.
						if (_NewQuantityValue > PriceAtTop || _NewQuantityValue < PriceAtBot)
							CenterPrices(_NewQuantityValue);
					}

					newTIF = 0;
					newTIFDate = new DateTime();

					// NewTIF must be an OrderTimeInForce name accepted by Enum.TryParse. Anything
					// unparseable becomes zero, which means no TIF change.
					if (!string.IsNullOrEmpty(NewTIF) && NewTIF != "Default")
					{
						if (!Enum.TryParse(NewTIF, out newTIF))
							newTIF = 0;
					}

					// The date is tried as M/d/yyyy, then M/d/yy, then yyyy-M-d. If all fail, it
					// throws. A parsed date is only applied inside the TIF block below, so it has
					// no effect unless NewTIF is also set.
					if (!string.IsNullOrEmpty(NewTIFDate) && NewTIFDate != "Default")
					{
						newTIFDate = StringExtensions.TryParse(NewTIFDate, DateTime.MinValue, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);

						if (newTIFDate == DateTime.MinValue)
							newTIFDate = StringExtensions.TryParse(NewTIFDate, DateTime.MinValue, "M/d/yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);

						if (newTIFDate == DateTime.MinValue)
							newTIFDate = StringExtensions.TryParse(NewTIFDate, DateTime.MinValue, "yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, false);

						if (newTIFDate == DateTime.MinValue)
						{
							throw new FormatException("Error: TIFDate \"" + NewTIFDate + "\" is not a valid Date.");
						}
					}

					// A TIF change on a sent capsule uses the same copy scheme as
					// TradeCapModifyOrderQtyOrPrice. The modify copy is added and receives the new
					// TIF, and the original is marked as an old copy.
					if (newTIF != 0)
					{
						TradeCapsule NewCap = curCap;

						if (curCap.IsModify || curCap.IsClientOnly)
						{   // We'll just change the main cap, its okay (not copying)
						}
						else
						{
							NewCap = curCap.MakeModifyCopy();

							if (!curCap.IsClientOnly)
								RemoveOldErrorCaps(curCap.OrderID);

							VTR.AddTradeCap(NewCap, true);
							curCap.MakeOldCopy();
						}

						Order ord = NewCap.SubmitOrder;

						if (ord != null)
						{
							for (int i = 0; i < ord.Count; i++)
							{
								TradeLeg tl = ord.GetLeg(i);

								if (tl != null)
								{
									if (newTIF != 0)
										tl.TIF = newTIF;

									if (newTIFDate.Ticks != 0)
										tl.TIFDate = newTIFDate;
								}
							}
						}

						if (NewCap.IsFakeTransaction)
						{
							if (newTIF != 0)
								NewCap.TheTransaction.TIF = newTIF;

							if (newTIFDate.Ticks != 0)
								NewCap.TheTransaction.TIFDT = newTIFDate;
						}

						if (newTIF != 0)
							NewCap.ModifyTIF = newTIF;
					}
					
					// Client-only capsules drop their modify state after each edit.
					MovingCap = null;

					if (curCap.IsClientOnly)
						curCap.RemoveModify();
				}       // lock
			}           // foreach ID

			// The redraw runs once after every ID has been processed, and the button and side-line
			// updates are posted to the UI thread.
			RedrawDepth(null);

			base.UIPost(DoCapsuleButtons, null);
			base.UIPost(CalcSideLines, null);
		}

		/// <summary>
		/// Each call stamps a fresh CommandID, sets the type to NewOrder and takes the next
		/// ClientOrderID. The counter is post-incremented, so this order gets the current value.
		/// Legs missing TIF, SpInstructions or Routing get them from the ribbon's current settings.
		/// </summary>
		public override Trading.Order JSONPasteMakeOrderFromJSON(JObject JSON)
		{
			JSON["CommandID"] = Trading.TradeCommand.GenerateCommandID();
			JSON["CommandType"] = "NewOrder";
			JSON["ClientOrderID"] = (JSONPasteClientOrderID++).ToString();

			JToken _Legs = JSON["Legs"];

			if (_Legs != null && _Legs is JArray)
			{
				// Leg quantities are filled from the ribbon quantity. A non-empty message means
				// that step failed, and it is thrown.
				string retmsg = HotkeyRun.PropagateQuantityInLegs(_Legs as JArray, ribTradeQty.Value, Shared.JSONUtil.GetJPropertyBoolean(JSON, "FromPaste", false));

				if (!string.IsNullOrEmpty(retmsg))
					throw new FormatException(retmsg);

				foreach (var leg in _Legs)
				{
					if (leg is JObject)
					{
						if (!(leg as JObject).ContainsKey("TIF"))
						{
							object val1 = EnumUtil.GetStringEnum(typeof(OrderTimeInForce), ribTradeTIF.Text);

							if (val1 is OrderTimeInForce)
							{
								OrderTimeInForce _OrderTIF = (OrderTimeInForce)val1;

								(leg as JObject)["TIF"] = _OrderTIF.ToString();
							}
						}

						if (!(leg as JObject).ContainsKey("SpInstructions"))
						{
							OrderSpInstructions sp = GetRibTradeSpInst(true);
							(leg as JObject)["SpInstructions"] = sp.ToString().ReplaceAll(",", " ").ReplaceAll("  ", " ");
						}

						if (!(leg as JObject).ContainsKey("Routing"))
						{
							string mtrte = GetRibTradeRoute();
							(leg as JObject)["Routing"] = mtrte;
						}
					}
				}
			}

			// JSON.ToString() already begins with { and ends with }, so the wrapper produces
			// doubled braces. Collapsing them leaves {"Order":{...}}, giving DeserializeXmlNode
			// the single root property it needs, with Order as the root element.
			string xml = "{\"Order\":{" + JSON.ToString() + "}}";

			xml = xml.ReplaceAll("{{", "{").ReplaceAll("}}", "}");

			XmlDocument doc = JsonConvert.DeserializeXmlNode(xml);

			xml = doc.InnerXml;
			xml = xml.FixScientificNotation();

			Trading.Order ret = Serializer.Deserialize<Trading.Order>(xml, true);

			if (ret != null)
			{
				// Drop and Send become marker text in CommandFromJSONPaste: "|drop|" first, then
				// "|xmit|" plus any cancel-first tag. Send is lowercased, so for example
				// "CancelSellsThenSend" yields "|xmit|cancelsellsfirst|". A Send value matching
				// none of the listed forms adds no send marker.
				string dropit = JSONUtil.GetJPropertyBoolean(JSON, "Drop", false) ? "|drop|" : "";

				string sendit = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower();
				string cancelThenSend = "";

				if (sendit == "true")
					cancelThenSend = "|xmit|";
				else if (sendit.Contains("cancelthensend"))
					cancelThenSend = "|xmit|cancelfirst|";
				else if (sendit.Contains("cancelbuysthensend"))
					cancelThenSend = "|xmit|cancelbuysfirst|";
				else if (sendit.Contains("cancelsellsthensend"))
					cancelThenSend = "|xmit|cancelsellsfirst|";
				else if (sendit.Contains("cancelstopsthensend"))
					cancelThenSend = "|xmit|cancelstopsfirst|";
				else if (sendit.Contains("cancelbuystopsthensend"))
					cancelThenSend = "|xmit|cancelbuystopsfirst|";
				else if (sendit.Contains("cancelsellstopsthensend"))
					cancelThenSend = "|xmit|cancelsellstopsfirst|";

				ret.CommandFromJSONPaste = dropit + cancelThenSend;
			}

			ret.NormalizePrices();

			return ret;
		}

		/// <summary>
		/// Stages the built order in JSONPasteTempSavedOrder and returns null in every case. Errors
		/// reach the caller as exceptions from JSONPasteMakeOrderFromJSON.
		/// </summary>
		public string JSONPasteProcessCapsule(JObject JSON)
		{
			JSONPasteTempSavedOrder = JSONPasteMakeOrderFromJSON(JSON);
			// A synthetic move at the cursor rebuilds the placement for the staged order.
			Point clientPoint = Grid.PointToClient(Cursor.Position);
			OldMousePrice = 0;
			Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons.None, 0, clientPoint.X, clientPoint.Y, 0));

			return null;
		}

		/// <summary>
		/// Applies NewPrice to MovingCap, which the caller must set first. An unsent capsule has
		/// its peg cleared before the price update. A fake transaction also has its position
		/// recomputed from a trailing-stop reference price, which is the only use of caps.
		/// </summary>
		private void ModifyCap(List<TradeCapsule> caps, decimal NewPrice)
		{
			if (MovingCap.IsClientOnly)
			{
				MovingCap.Peg = PricePegMode.None;

				UpdateCapPrice(MovingCap, NewPrice);

				if (MovingCap.IsFakeTransaction)
				{
					MovingCap.PositionPrice = (double)NewPrice;

					double refPrice = MovingCap.GetReferencePriceForTSTOP(lastSymData.Last, caps);

					MovingCap.CalcPriceFromPosition(refPrice, dblPriceInc);
				}
			}
			else
			{
				switch (MovingCap.OrderType)
				{
				case OrderType.TStopTick:
				case OrderType.TStopLimit:
					// Trailing stops keep the gap between Price and Price2. For example, with
					// Price 100 and Price2 98, the gap is 2, so a new price of 105 gives a new
					// limit of 103.
					double off = MovingCap.Price - MovingCap.Price2;

					double newLimit = (double)NewPrice - off;

					TradeCapModifyOrderQtyOrPrice(double.MinValue, (double)NewPrice, newLimit, "", MovingCap);

					break;

				case OrderType.TStopPT:
					double off1 = MovingCap.Price - MovingCap.Price2;

					double newLimit1 = (double)NewPrice - off1;

					TradeCapModifyOrderQtyOrPrice(double.MinValue, (double)NewPrice, newLimit1, "", MovingCap);

					break;

				default:
					TradeCapModifyOrderQtyOrPrice(double.MinValue, (double)NewPrice, double.MinValue, "", MovingCap);

					break;
				}
			}
		}

		/// <summary>
		/// Snaps to the nearest multiple of Inc, using Math.Round's default banker's rounding. For
		/// example, 10.17 with Inc 0.25 gives 40.68, rounded to 41, so 10.25. With AdjustUpDown +1
		/// the result is pushed up one step if it lands below value: 10.10 gives 40.4, rounded to
		/// 40, so 10.00, then raised to 10.25. -1 pushes down in the same way. An Inc of zero
		/// throws DivideByZeroException.
		/// </summary>
		private decimal AdjustPrice(decimal value, int AdjustUpDown = 0, decimal Inc = decimal.MinValue)
		{
			if (Inc == decimal.MinValue)
				Inc = PriceInc;

			decimal res = Math.Round(value / Inc) * Inc;

			if (AdjustUpDown == +1)
				if (res < value * 0.999999m)
					res += Inc;

			if (AdjustUpDown == -1)
				if (res > value * 1.000001m)
					res -= Inc;

			return res;
		}

		/// <summary>
		/// Crypto quantities keep 8 decimals when halved. Other symbols use MTTruncate's default. A
		/// result of zero or less leaves both the ribbon and the panel unchanged.
		/// </summary>
		private void HalfTheQty()
		{
			decimal curQty = ribTradeQty.GetValue(0);
			bool isCrypto = IsCryptoCurrency || IsCryptoSite;

			if (!isCrypto && MTSymbolContract.GetSymbolType(StrSymbol).In(SymbolType.Crypto, SymbolType.CryptoFut))
				isCrypto = true;

			if (isCrypto)
				curQty = MTUtil.MTTruncate(curQty / 2, 8);
			else
				curQty = MTUtil.MTTruncate(curQty / 2);

			if (curQty > 0)
			{
				ribTradeQty.Value = curQty;
				qtyPanel.CurrentValue = (double)curQty;
			}
		}

		/// <summary>
		/// No upper limit is applied. A zero quantity stays zero and is not written back.
		/// </summary>
		private void DoubleTheQty()
		{
			decimal curQty = ribTradeQty.GetValue(0);

			curQty *= 2;

			if (curQty > 0)
			{
				ribTradeQty.Value = curQty;
				qtyPanel.CurrentValue = (double)curQty;
			}
		}

		/// <summary>
		/// double.MinValue means leave unchanged, separately for quantity, price and Price2. The
		/// capsule is found by reference, or by OrderID among capsules that are not old copies.
		/// Modifiable capsules are edited in place. Sent ones get a modify copy, and the original
		/// becomes an old copy.
		/// </summary>
		private void TradeCapModifyOrderQtyOrPrice(double NewQtyValue, double NewPriceValue, double newPrice2Value, string numQtyOrderID, TradeCapsule cap = null, bool ForceSend = false)
		{
			if (NewQtyValue == double.MinValue && NewPriceValue == double.MinValue && newPrice2Value == double.MinValue)
			{
				// Nothing changed
				return;
			}

			bool isPriceChange = NewPriceValue != double.MinValue;

			lock (VTR.TradeCapsuleList)
			{
				VTR.TradeCapsuleListSorted = false;

				TradeCapsule origCap = null;

				int index = -1;

				if (cap != null)
				{
					index = VTR.TradeCapsuleList.IndexOf(cap);
				}
				else
					index = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == numQtyOrderID && !a.IsOldCopy);

				if (index == -1)
					return;

				origCap = VTR.TradeCapsuleList[index];

				// Price2 is snapped to PriceInc only when supplied, since the decimal.MinValue
				// increment falls back to PriceInc.
				if (newPrice2Value > (double)decimal.MinValue)
					newPrice2Value = (double)AdjustPrice((decimal)newPrice2Value, 0, decimal.MinValue);

				if (!origCap.CanModify)
					return;

				// The call does nothing when every supplied value already matches the capsule.
				// Price2 only counts for the trailing-stop types.
				bool tmp = NewQtyValue < (double)decimal.MinValue || MTUtil.SameDouble(origCap.Qty, NewQtyValue);
				if (tmp)
				{
					tmp = NewPriceValue < (double)decimal.MinValue || MTUtil.SameDouble(origCap.Price, NewPriceValue);
					if (tmp)
					{
						tmp = (origCap.OrderType & (OrderType.TStopTick | OrderType.TStopLimit | OrderType.TStopPT)) == OrderType.None ||
							newPrice2Value < (double)decimal.MinValue || MTUtil.SameDouble(origCap.Price2, newPrice2Value);
					}
				}
				if (tmp)
					return;

				TradeCapsule newCap;

				if (origCap.IsModify || origCap.IsClientOnly)
				{
					newCap = VTR.TradeCapsuleList[index]; // We won't be saving the old values, we'll update existing cap
				}
				else
				{
					newCap = origCap.MakeModifyCopy();

					if (!origCap.IsClientOnly)
						RemoveOldErrorCaps(origCap.OrderID);

					VTR.AddTradeCap(newCap, true);
					origCap.MakeOldCopy();
				}

				// The filled portion is preserved. For example, with Qty 10 and RemainingQty 6, 4
				// are filled, so a new Qty of 8 leaves RemainingQty at 4.
				if (NewQtyValue > (double)decimal.MinValue)
				{
					if (MTUtil.SameDouble(newCap.Qty, newCap.RemainingQty))
					{
						newCap.Qty = NewQtyValue;
						newCap.RemainingQty = NewQtyValue;
					}
					else
					{
						double alreadyFilled = newCap.Qty - newCap.RemainingQty;

						newCap.Qty = NewQtyValue;
						newCap.RemainingQty = newCap.Qty - alreadyFilled;
					}
				}

				double last = 0;

				// The price field is stored per order type. For TrailLimit it is the distance from
				// last: last 100 and new 98 give 2. For ISOLimit it is a percentage: last 100 and
				// new 99 give 1. For StopMarket it is a signed distance: a buy at 102 with last
				// 100 gives 2.
				if (isPriceChange)
				{
					switch (newCap.OrderType)
					{
					case OrderType.TrailLimit: // a trailing limit's price is its distance from the last (a plain limit takes the new price: default)

						last = lastSymData.Last;

						newCap.Price = Math.Abs(origCap.BuySide ? last - NewPriceValue : last - NewPriceValue);

						break;

					case OrderType.ISOLimit:

						last = lastSymData.Last;

						if (origCap.BuySide)
							newCap.Price = Math.Abs(NewPriceValue - last) * 100.0 / last;
						else
							newCap.Price = Math.Abs(last - NewPriceValue) * 100.0 / last;

						break;

					case OrderType.StopMarket:

						last = lastSymData.Last;

						newCap.Price = origCap.BuySide ? NewPriceValue - last : last - NewPriceValue;

						break;

					case OrderType.TStopTick:
					case OrderType.TStopLimit:

						if (newPrice2Value != double.MinValue)
							newCap.Price2 = newPrice2Value;

						break;

					case OrderType.TStopPT:
						last = lastSymData.Last;

						newCap.Price = origCap.BuySide ? NewPriceValue - last : last - NewPriceValue;

						if (newPrice2Value != double.MinValue)
							newCap.Price2 = newPrice2Value;

						break;

					default:   // market and mit types have no price fields to modify
						if (NewPriceValue > (double)decimal.MinValue)
							newCap.Price = NewPriceValue;

						break;
					}
				}

				// After any price change, the position price and the price derived from it are
				// recomputed from last, which is fetched here if the type's branch did not already
				// fetch it.
				if (isPriceChange)
				{
					if (last == 0)
						last = lastSymData.Last;

					newCap.CalcPositionPrice(VTR.TradeCapsuleList, last, last, dblPriceInc, false);
					newCap.CalcPriceFromPosition(last, dblPriceInc);
				}

				// If an old copy of this order now matches the new capsule, or the capsule is a
				// fake transaction, the modify is undone: the new capsule's modify state is
				// removed and the old copy leaves the list.
				if (cap == null)
					index = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == numQtyOrderID && a.IsOldCopy);
				else
					index = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == cap.OrderID && a.IsOldCopy);

				if (index != -1)
				{
					if (newCap.IsFakeTransaction || newCap.IsSameAs(VTR.TradeCapsuleList[index]))
					{
						newCap.RemoveModify();
						VTR.RemoveTradeCap(index);
					}
				}

				// Auto-transmit sends only when ForceSend is off, and ForceSend sends regardless
				// of the setting. Each call therefore submits at most once, and only when
				// CanTransmit holds.
				if (!TradeAutoTransmit || ForceSend)
				{ /* Allow the user to manually confirm sending */ }
				else if (newCap.CanTransmit)
					SubmitOrder(newCap);
				else
				{  /* Could be in the middle of building cond. orders */  }

				if (ForceSend && newCap.CanTransmit)
					SubmitOrder(newCap);

				// A quantity change spreads to sibling capsules: fake ones sharing the same Main
				// transaction, or modifying ones in the same conditional order. The snapshot is
				// needed because the recursive calls edit the list. Recursion stops because a
				// sibling's call finds the already-updated capsules unchanged and returns. C# lock
				// is reentrant, so the nested calls do not block.
				if (NewQtyValue > (double)decimal.MinValue)
				{
					if (origCap.IsFakeTransaction)
					{
						MTFakeTradeTransaction masterTrans = (origCap.TheTransaction as MTFakeTradeTransaction).Main;

						foreach (var newer in VTR.TradeCapsuleList.ToArray())
						{
							if (newer != origCap && newer.IsFakeTransaction && (newer.TheTransaction as MTFakeTradeTransaction).Main == masterTrans)
								TradeCapModifyOrderQtyOrPrice(NewQtyValue, double.MinValue, double.MinValue, numQtyOrderID, newer);
						}
					}
					// Needed for 'Free' platform users 
					else if (origCap.TheTransaction != null)
					{
						foreach (var newer in VTR.TradeCapsuleList.ToArray())
						{
							if (newer != origCap && newer.IsModify)
							{
								if (VTR.SameConditionalOrder(newer, origCap))
									TradeCapModifyOrderQtyOrPrice(NewQtyValue, double.MinValue, double.MinValue, numQtyOrderID, newer);
							}
						}
					}
				}

				ForceOrderColumnResize = true;
				base.UIPost(ResizeAllGridColumnsDel, null);

				RedrawDepth(null);

				base.UIPost(DoCapsuleButtons, null);
				base.UIPost(CalcSideLines, null);

				CheckForExactlyOne();
			}
		}

		/// <summary>
		/// Drops errored capsules for the order before a modify copy is added. A blank ID removes
		/// nothing.
		/// </summary>
		private void RemoveOldErrorCaps(string orderID)
		{
			if (string.IsNullOrWhiteSpace(orderID))
				return;

			VTR.TradeCapsuleList.RemoveAll(a => a.IsErrored && a.OrderID == orderID);
			CheckForExactlyOne();
		}
	}
}
#pragma warning restore 1591
