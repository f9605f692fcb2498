/*
 * Builds and handles the right-click menu of a chart trade capsule, where the user can change its
 * order type, time in force and special instructions. PopulateTradeCapsuleMenu fills the menu from
 * the capsule's order leg and the allowed choices, which come from the ticket settings, the trade
 * streamer or the existing order. It stores the capsule in the menu's Tag, and
 * TradeCapsuleMenu_Click reads it back from the clicked item's parent strip. Order-type choices go
 * through UpdateCapsuleOrderType, which recomputes the capsule price from quotes and tick size.
 * TIF and instruction choices are copied onto the capsule and onto capsules of the same
 * conditional order, after which a full chart recalculation is posted.
 */
#region Using...

using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;

using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

#endregion

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
	   #region TradeCapsule members

	   /// <summary>
	   /// Rebuilds the menu from scratch on every call. It returns false when the window is closed,
	   /// an argument is null or no order is found; in the last case the menu has already been
	   /// cleared. Exceptions are reported as critical errors and also give false.
	   /// </summary>
	   private bool PopulateTradeCapsuleMenu(ContextMenuStrip menu, TradeCapsule cap)
	   {
		  try
		  {
			 if (IsClosed || IsDisposed)
				return false;
			 if (menu == null || cap == null)
				return false;
			 // The click handler finds the capsule only through this Tag, via the item's parent
			 // strip.
			 menu.Tag = cap;

			 bool ClientOnly = cap.IsClientOnly;
			 ToolStripMenuItem mi = null;

			 menu.Items.Clear();
			 // These defaults remain when the order yields no leg.
			 OrderType ExistingOrderType = OrderType.Limit;
			 OrderTimeInForce ExistingTIF = OrderTimeInForce.None;
			 OrderSpInstructions ExistingSp = OrderSpInstructions.None;

			 Order order = GetOrderFromTradeCapsule(cap, true);
			 MTTradeTicketSettings settings = this.CurrentTradeTicketSettings;
			 TradeLeg leg;

			 if (order == null)
				return false;
			 leg = (TradeLeg)order.GetLeg(-1);
			 if (leg != null)
			 {
				ExistingOrderType = leg.OrderType;
				ExistingTIF = leg.TIF;
				ExistingSp = leg.SpInstructions;
			 }

			 ToolStripLabel lbl = new ToolStripLabel("--- Order Type");
			 lbl.ForeColor = MTThemes.GetColor(Theme_Color.ToolStrip_Label_ForeColor);
			 menu.Items.Add(lbl);

			 // Allowed order types form a flag set: client-only capsules take the ticket settings,
			 // modifiable ones ask the trade streamer, and others get only their existing type.
			 OrderType ordtype;
			 if (ClientOnly)
				ordtype = settings.OrderType;
			 else if (cap.CanModify)
				ordtype = GetTicketEditOrderTypes(PRIRONOR.Shared.MTSymbolContract.GetSymbolType(leg.Symbol), ExistingOrderType, leg.Routing);
			 else ordtype = ExistingOrderType;
			 if(!ClientOnly)
			 if (!AllowEdit_OrderType)
				ordtype = ExistingOrderType;
			 // The existing type is always added so the current choice appears and can be checked;
			 // e.g. allowed Limit|Market with existing StopMarket gives Limit|Market|StopMarket.
			 if (!((ordtype & ExistingOrderType) == ExistingOrderType))
				ordtype |= ExistingOrderType;

			 int moffset = 0;
			 // Adds one item per flag in the set, skipping None; each item's Tag carries the
			 // OrderType for the click handler.
			 foreach (OrderType ot in Enum.GetValues(typeof(OrderType)))
			 {
				if (ot == OrderType.None)
				   continue;

				if (!((ordtype & ot) == ot))
				   continue;

				mi = new ToolStripMenuItem(MTTradeUtil.GetOrderTypeDesc(ot), null, TradeCapsuleMenu_Click);
				mi.Tag = ot;
				mi.Checked = (ot == ExistingOrderType);
				menu.Items.Add(mi);
				moffset++;
			 }
			 // With a single choice there is nothing to switch to, so that one item (the last
			 // added) is disabled.
			 if (moffset == 1)
				mi.Enabled = false;

			 menu.Items.Add(new ToolStripSeparator());

			 if (ClientOnly || AllowEdit_TIF)
			 {
				// Market-style, on-close and next-session order types get no TIF section at all.
				switch (leg.OrderType)
				{
				case OrderType.Market:
				case OrderType.MOC:
				case OrderType.LOC:
				case OrderType.MarketNext:
				case OrderType.LimitNext:
				   break;

				default:
				   lbl = new ToolStripLabel("--- TIF");
				   lbl.ForeColor = MTThemes.GetColor(Theme_Color.ToolStrip_Label_ForeColor);
				   menu.Items.Add(lbl);

				   OrderTimeInForce tifs = OrderTimeInForce.None;
				   if (ClientOnly)
					  tifs = settings.TIF;
				   else if (cap.CanModify)
				   {
					  // The streamer's editable TIFs are widened with the existing TIF so the
					  // current value stays selectable.
					  tifs = GetTicketEditOrderTIFs(PRIRONOR.Shared.MTSymbolContract.GetSymbolType(leg.Symbol), ExistingOrderType, ExistingTIF, leg.Routing);
					  //TIF can not be less then existing one
					  tifs = tifs | ExistingTIF;
				   }
				   else
					  tifs = ExistingTIF;

				   // The checked item is based on the value GetClosestTIF picks from the allowed
				   // set, not necessarily the leg's own TIF.
				   ExistingTIF = MTTradeTicketSettings.GetClosestTIF(tifs, ExistingTIF);
				   OrderTimeInForce alttif = ExistingTIF;
				   switch (ExistingTIF)
				   {
				   case OrderTimeInForce.Day: alttif = OrderTimeInForce.Day_ext; break;
				   case OrderTimeInForce.Day_ext: alttif = OrderTimeInForce.Day; break;
				   }

				   // Regular-hours TIFs hide the extended items, and extended TIFs hide Day and
				   // GTC, but only for non-client-only capsules. E.g. existing GTC_ext on a live
				   // order shows Day_ext/GTC_ext choices only, while a client-only capsule with
				   // GTC_ext shows every allowed TIF.
				   bool isregular = (((ExistingTIF & (OrderTimeInForce.Day_ext | OrderTimeInForce.GTC_ext)) == 0));
				   bool isextended = !ClientOnly && (((ExistingTIF & (OrderTimeInForce.Day_ext | OrderTimeInForce.GTC_ext)) != 0));

				   moffset = 0;
				   OrderTimeInForce[] Tifs = (OrderTimeInForce[])Enum.GetValues(typeof(OrderTimeInForce));
				   // alttif survives only when ExistingTIF is not itself one of the enum's defined
				   // values.
				   if (Tifs.Contains(ExistingTIF))
					  alttif = OrderTimeInForce.None;
				   foreach (OrderTimeInForce tif in Tifs)
				   {
					  // Skips values absent from the allowed set; None always fails this test and
					  // is never listed.
					  if ((tifs & tif) == 0)
						 continue;

					  if (isregular && ((tif & (OrderTimeInForce.Day_ext | OrderTimeInForce.GTC_ext)) != 0))
						 continue;

					  if (isextended && ((tif & (OrderTimeInForce.Day | OrderTimeInForce.GTC)) != 0))
						 continue;

					  mi = new ToolStripMenuItem(EnumUtil.GetEnumString(tif), null, TradeCapsuleMenu_Click);
					  mi.Tag = tif;
					  mi.Checked = (tif == ExistingTIF || tif == alttif);
					  menu.Items.Add(mi);
					  moffset++;
				   }
				   if (moffset == 1)
					  mi.Enabled = false;

				   menu.Items.Add(new ToolStripSeparator());

				   break;
				}
			 }

			 lbl = new ToolStripLabel("--- Special Instructions");
			 lbl.ForeColor = MTThemes.GetColor(Theme_Color.ToolStrip_Label_ForeColor);
			 menu.Items.Add(lbl);
			 // Only client-only capsules offer the ticket's instruction choices; others list just
			 // the existing one.
			 OrderSpInstructions spinsts = OrderSpInstructions.None;
			 if (ClientOnly)
				spinsts = settings.SpInstructions;
			 else spinsts = ExistingSp;
			 // Merges the existing instructions in when they share no bit with the set; with
			 // ExistingSp None this ORs zero and changes nothing.
			 if (((spinsts & ExistingSp) == 0))
				spinsts = (OrderSpInstructions)((int)spinsts | (int)ExistingSp);

			 int offset = 0;

			 // Every item in this section is enabled only for client-only capsules, so for placed
			 // orders it just shows the current instruction.
			 if (ClientOnly || spinsts == OrderSpInstructions.None)
			 {
				mi = new ToolStripMenuItem("-None-", null, TradeCapsuleMenu_Click);
				mi.Tag = OrderSpInstructions.None;
				mi.Checked = (ExistingSp == OrderSpInstructions.None);
				mi.Enabled = ClientOnly;
				menu.Items.Add(mi);
				offset++;
			 }

			 // Skips None and any flag absent from the set.
			 foreach (OrderSpInstructions sp in Enum.GetValues(typeof(OrderSpInstructions)))
			 {
				if ((spinsts & sp) == 0)
				   continue;

				mi = new ToolStripMenuItem(EnumUtil.GetEnumString(sp), null, TradeCapsuleMenu_Click);
				mi.Tag = sp;
				mi.Checked = (sp == ExistingSp);
				mi.Enabled = ClientOnly;
				menu.Items.Add(mi);
				offset++;
			 }
			 // Combined AON+DNR and AON+Hidden choices are offered as single items whose Tag
			 // carries both flags, shown only when both bits are in the set.
			 if ((spinsts & (OrderSpInstructions.AON | OrderSpInstructions.DNR)) == (OrderSpInstructions.AON | OrderSpInstructions.DNR))
			 {
				mi = new ToolStripMenuItem(OrderSpInstructions.AON + " " + OrderSpInstructions.DNR, null, TradeCapsuleMenu_Click);
				mi.Tag = OrderSpInstructions.AON | OrderSpInstructions.DNR;
				mi.Checked = (ExistingSp == (OrderSpInstructions.AON | OrderSpInstructions.DNR));
				mi.Enabled = ClientOnly;
				menu.Items.Add(mi);
				offset++;
			 }
			 if ((spinsts & (OrderSpInstructions.AON | OrderSpInstructions.Hidden)) == (OrderSpInstructions.AON | OrderSpInstructions.Hidden))
			 {
				mi = new ToolStripMenuItem(OrderSpInstructions.AON + " " + OrderSpInstructions.Hidden, null, TradeCapsuleMenu_Click);
				mi.Tag = OrderSpInstructions.AON | OrderSpInstructions.Hidden;
				mi.Checked = (ExistingSp == (OrderSpInstructions.AON | OrderSpInstructions.Hidden));
				mi.Enabled = ClientOnly;
				menu.Items.Add(mi);
				offset++;
			 }
			 // A lone instruction item is disabled as there is no alternative.
			 if (offset == 1)
				mi.Enabled = false;
			 return true;
		  }
		  catch (Exception ex)
		  {
			 MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
		  }
		  return false;
	   }

	   /// <summary>
	   /// Returns None when there is no account or no trade streamer for it; otherwise returns the
	   /// order types the streamer allows when editing.
	   /// </summary>
	   public OrderType GetTicketEditOrderTypes(PRIRONOR.Shared.SymbolType symbolType, OrderType initialOrderType, string initialRoute)
	   {
		  OrderType decsupported = OrderType.None;
		  if (Account != null)
		  {
			 IBaseStreamer tradestreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
			 if (tradestreamer != null)
			 {
				decsupported = tradestreamer.GetTradeEditOrderTypes(Account.AccountID, symbolType, initialOrderType, initialRoute);
			 }
		  }
		  return decsupported;
	   }
	   /// <summary>
	   /// Same lookup as GetTicketEditOrderTypes, but for time-in-force flags given the current
	   /// type and TIF.
	   /// </summary>
	   public OrderTimeInForce GetTicketEditOrderTIFs(PRIRONOR.Shared.SymbolType symbolType, OrderType initialOrderType, OrderTimeInForce initialTIF, string initialRoute)
	   {
		  OrderTimeInForce decsupported = OrderTimeInForce.None;
		  if (Account != null)
		  {
			 IBaseStreamer tradestreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
			 if (tradestreamer != null)
			 {
				decsupported = tradestreamer.GetTradeEditOrderTIFs(Account.AccountID, symbolType, initialOrderType, initialTIF, initialRoute);
			 }
		  }
		  return decsupported;
	   }

	   /// <summary>
	   /// String tags toggle P/L display ("SHOW" and "HIDE" both flip the same flag), and a
	   /// ChartPosValueShown tag selects what the position capsule shows; either case refreshes the
	   /// overlays.
	   /// </summary>
	   void PosCapsuleMenu_Click(object sender, EventArgs e)
	   {
		  ToolStripMenuItem mi = sender as ToolStripMenuItem;
		  if (mi == null)
			 return;

		  if ((mi.Tag != null) && mi.Tag is string)
		  {
			 string kw = mi.Tag as string;
			 if ((kw == "SHOW") || (kw == "HIDE"))
				TradeShowPosPL = !TradeShowPosPL;
			 else if (kw == "PERSHARE")
				TradeShowPosPLPerShare = !TradeShowPosPLPerShare;
			 Charts.RefreshOverlays();
		  }

		  if ((mi.Tag != null) && mi.Tag is ChartPosValueShown)
		  {
			 CapPosValueShown = (ChartPosValueShown)mi.Tag;
			 Charts.RefreshOverlays();
		  }

	   }
	   /// <summary>
	   /// The lock on VTR.TradeCapsuleList covers the whole handler, which scans that list and
	   /// registers new capsules through VTR.AddTradeCap.
	   /// </summary>
	   void TradeCapsuleMenu_Click(object sender, EventArgs e)
	   {
		  lock (VTR.TradeCapsuleList)
			 try
			 {
				ToolStripMenuItem mi = sender as ToolStripMenuItem;
				if (mi == null)
				   return;
				ToolStrip strip = mi.GetCurrentParent();
				TradeCapsule cap = strip == null ? null : strip.Tag as TradeCapsule;
				if (cap == null)
				   return;
				List<TradeCapsule> caps = new List<TradeCapsule>();

				// Which of tif, spinst or OrderType applies depends on the item's Tag type; the
				// "-None-" item yields spinst = None, which is still a non-null choice.
				OrderTimeInForce? tif = mi.Tag is OrderTimeInForce ? (OrderTimeInForce?)mi.Tag : null;
				OrderSpInstructions? spinst = mi.Tag is OrderSpInstructions ? (OrderSpInstructions?)mi.Tag : null;

				if (mi.Tag is OrderType)
				{
				   OrderType ordertype = (OrderType)mi.Tag;

				   // A placed capsule that is not yet a modify capsule is replaced by a modify
				   // copy registered with VTR, the original is marked old, and the change applies
				   // to the copy.
				   if (!cap.IsModify && !cap.IsClientOnly)
				   {
					  TradeCapsule cap2 = cap;
					  cap = cap.MakeModifyCopy();
					  VTR.AddTradeCap(cap, false);
					  cap2.MakeOldCopy();
				   }

				   UpdateCapsuleOrderType(cap, ordertype);
				   if (!caps.Contains(cap))
					  caps.Add(cap);
				}
				else
				{

				   // Collects the capsule and any capsule of the same conditional order whose
				   // submit leg or transaction differs from the chosen value. E.g. picking GTC
				   // when the clicked capsule is already GTC but a linked one is Day collects only
				   // the linked one.
				   foreach (TradeCapsule tc in VTR.TradeCapsuleList)
				   {
					  if (tc == cap || VTR.SameConditionalOrder(cap, tc))
					  {
						 if (tc.SubmitOrder != null)
						 {
							TradeLeg leg = (TradeLeg)tc.SubmitOrder.GetLeg(-1);
							if ((leg == null) || (tif != null && leg.TIF != tif) || (spinst != null && leg.SpInstructions != spinst))
							   if (!caps.Contains(tc))
								  caps.Add(tc);
						 }
						 if (tc.TheTransaction != null)
						 {
							if ((tif != null && tc.TheTransaction.TIF != tif) || (spinst != null && tc.TheTransaction.SpInstructions != spinst))
							   if (!caps.Contains(tc))
								  caps.Add(tc);
						 }
					  }
				   }
				}

				if (caps.Count > 0)
				{
				   // Order-type changes were already applied above, so for them this loop does
				   // nothing but the repaint below still runs.
				   for (int i = caps.Count - 1; i >= 0; i--)
				   {
					  TradeCapsule cap2 = caps[i];

					  if (!(mi.Tag is OrderType))
					  {
						 if (!cap2.IsModify && !cap2.IsClientOnly)
						 {
							TradeCapsule cap3 = cap2.MakeModifyCopy();
							VTR.AddTradeCap(cap3, false);
							cap2.MakeOldCopy();
							cap2 = cap3;
						 }

						 //update submit
						 Order order = cap2.SubmitOrder;
						 if (order != null)
						 {
							// Every leg of the submit order gets the new value, not only the leg
							// used for display.
							for (int j = 0; j < order.Count; j++)
							{
							   TradeLeg leg2 = (TradeLeg)order.GetLeg(j);
							   if (leg2 != null)
							   {
								  if (tif != null)
									 leg2.TIF = tif.Value;
								  if (spinst != null)
									 leg2.SpInstructions = spinst.Value;
							   }
							}
						 }

						 //update txn
						 if (cap2.IsFakeTransaction)
						 {
							if (tif != null)
							   cap2.TheTransaction.TIF = tif.Value;
							if (spinst != null)
							   cap2.TheTransaction.SpInstructions = spinst.Value;
						 }

						 // ModifyTIF and ModifySpInst hold the chosen values on the capsule.
						 if (tif != null)
							cap2.ModifyTIF = tif.Value;
						 if (spinst != null)
							cap2.ModifySpInst = spinst.Value;
					  }
				   }
				   ScrollBarCounter++;
				   UIPost(RecalcAndPaintAllCharts, 1);
				}
			 }
			 catch (Exception ex)
			 {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
			 }
	   }

	   /// <summary>
	   /// Returns false when no order or leg is found, or when the type is unchanged and ForceIt is
	   /// false. For non-client-only capsules the order is stored as SubmitOrder even when it
	   /// returns false afterwards.
	   /// </summary>
	   bool UpdateCapsuleOrderType(TradeCapsule cap, OrderType newType, bool ForceIt = false)
	   {
		  Order order = GetOrderFromTradeCapsule(cap, true);
		  if (order == null)
			 return false;
		  if (!cap.IsClientOnly)
			 cap.SubmitOrder = order;
		  TradeLeg leg = (TradeLeg)order.GetLeg(-1);
		  if (leg == null)
			 return false;
		  if (leg.OrderType == newType && !ForceIt)
			 return false;

		  OrderType oldOrderType = leg.OrderType;
		  leg.OrderType = newType;
		  // A zero last price falls back to 1 so the increment lookup gets a usable price; a zero
		  // increment falls back to PlacingOrderTickSize.
		  double currPrice = ChartData.Symbol.Last;
		  if (currPrice == 0)
			 currPrice = 1;
		  double Ticksize = Convert.ToDouble(GetCustomPriceIncrement(currPrice));
		  if (Ticksize == 0)
			 Ticksize = PlacingOrderTickSize;

		  switch (leg.OrderType)
		  {
		  // Prices carry over from the old type. E.g. a Limit at 25.10 becomes stop 25.10 and
		  // limit 25.10, while market types start from the last price. The capsule price follows
		  // the stop.
		  case OrderType.StopLimit:
		  case OrderType.LimitIfTouched:
			 if (oldOrderType == OrderType.Market || oldOrderType == OrderType.MOC || oldOrderType == OrderType.MarketNext)
			 {
				leg.LimitPrice = currPrice.ToDecimal(MidpointRounding.ToEven, 10);
				leg.StopPrice = leg.LimitPrice;
			 }
			 else if (oldOrderType == OrderType.Limit || oldOrderType == OrderType.LOC || oldOrderType == OrderType.LimitNext)
				leg.StopPrice = leg.LimitPrice;
			 else if (oldOrderType == OrderType.StopMarket)
				leg.LimitPrice = leg.StopPrice;
			 else
			 {
				leg.LimitPrice = cap.PositionPrice.ToDecimal(MidpointRounding.ToEven, 10);
				leg.StopPrice = leg.LimitPrice;
			 }
			 cap.Price = (double)leg.StopPrice;
			 break;

		  // For trailing types cap.Price becomes a distance, not a price. Example: buy,
		  // PositionPrice 50.37, ask 50.00, tick 0.05 gives 0.37/0.05 = 7.4, which rounds to 7, so
		  // the distance is 0.35. The minimum is one tick, and ask or bid fall back to last when
		  // zero.
		  case OrderType.TStop:
		  case OrderType.TStopLimit:
		  case OrderType.TrailingLimit:
			 if (leg.IsBuy && cap.PositionPrice > (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask))
			 {
				cap.Price = cap.PositionPrice - (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
				cap.Price = Math.Max(1, Math.Round(cap.Price / Ticksize, 0)) * Ticksize;
			 }
			 else if (leg.IsSell && cap.PositionPrice < (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid))
			 {
				cap.Price = (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid) - cap.PositionPrice;
				cap.Price = Math.Max(1, Math.Round(cap.Price / Ticksize, 0)) * Ticksize;
			 }
			 else
				cap.Price = GetDefaultStopPrice(Ticksize);
			 break;

		  // The distance is turned into a percent of last and rounded to multiples of
		  // TrailingParamPercentInc, at least one. Example: distance 0.5 with last 50 gives 1%;
		  // with an increment of 0.25 that is 4 steps, so 1.0.
		  case OrderType.TStopPT:
			 decimal ctl = CurrentTradeTicketSettings.TrailingParamPercentInc;
			 if (leg.IsBuy && cap.PositionPrice > (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask))
				cap.Price = cap.PositionPrice - (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
			 else if (leg.IsSell && cap.PositionPrice < (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid))
				cap.Price = (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid) - cap.PositionPrice;
			 else
				cap.Price = GetDefaultStopPrice(Ticksize);
			 cap.Price = cap.Price / ChartData.Symbol.Last * 100;
			 cap.Price = (double)(Math.Max(1, Math.Round(cap.Price.ToDecimal(MidpointRounding.ToEven, 10) / ctl, 0)) * ctl);
			 break;

		  // The distance is expressed as a count of minimum ticks. E.g. 0.35 / 0.01 gives 35.
		  case OrderType.TStopTick:
			 double mint = MinTickSize;
			 if (leg.IsBuy && cap.PositionPrice > (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask))
				cap.Price = cap.PositionPrice - (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
			 else if (leg.IsSell && cap.PositionPrice < (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid))
				cap.Price = (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid) - cap.PositionPrice;
			 else
				cap.Price = GetDefaultStopPrice(Ticksize);
			 cap.Price = Math.Round(cap.Price / mint);
			 break;

		  case OrderType.Market:
		  case OrderType.MOC:
		  case OrderType.MarketNext:
			 cap.Price = currPrice;
			 break;

		  // Coming from StopLimit or LimitIfTouched, the existing stop and capsule price are kept;
		  // otherwise the stop moves to the position price.
		  case OrderType.StopMarket:
			 if ((oldOrderType != OrderType.StopLimit && oldOrderType != OrderType.LimitIfTouched))
			 {
				leg.StopPrice = cap.PositionPrice.ToDecimal(MidpointRounding.ToEven, 10);
				cap.Price = (double)leg.StopPrice;
			 }
			 break;

		  case OrderType.Limit:
		  case OrderType.LOC:
		  case OrderType.LimitNext:
		  default:
			 cap.Price = cap.PositionPrice;
			 break;
		  }
		  // Price2 mirrors Price, so both ends of the capsule start equal.
		  cap.Price2 = cap.Price;
		  cap.OrderType = leg.OrderType;
		  if (cap.IsFakeTransaction)
		  {
			 cap.FakeTransaction.OrderType = leg.OrderType;
			 cap.FakeTransaction.StopPrice = cap.Price;
			 cap.FakeTransaction.LimitPrice = cap.Price;
		  }
		  //Put this here, as Stop order type has a different netprice than a Limit order
		  if (cap.IsModify && cap.TheTransaction != null)
			 cap.TheTransaction.ModifiedOrderType = leg.OrderType;
		  // The position is recalculated from the capsule list and adjusted last price, then the
		  // price is derived back from it. The fake transaction is set again below so it carries
		  // the final price.
		  cap.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last), MinTickSize, false);
		  cap.CalcPriceFromPosition(GetAdjustedPrice(ChartData.Symbol.Last), MinTickSize, VTR.TradeCapsuleList);

		  if (cap.IsFakeTransaction)
		  {
			 cap.FakeTransaction.OrderType = leg.OrderType;
			 cap.FakeTransaction.StopPrice = cap.Price;
			 cap.FakeTransaction.LimitPrice = cap.Price;
		  }
		  return true;
	   }

	   /// <summary>
	   /// The default stop distance is the smaller of 100 increments and a fraction of last: /10
	   /// above 10, /6 above 3, /4 above 1, else /3. Example: last 20 with increment 0.01 gives
	   /// min(1.0, 2.0) = 1.0; last 2 gives min(1.0, 0.5) = 0.5.
	   /// </summary>
	   private double GetDefaultStopPrice(double currentPriceIncrement)
	   {
		  double defaultprice = currentPriceIncrement * 100;
		  double defpricediff = ChartData.Symbol.Last / 3;
		  if (ChartData.Symbol.Last > 10)
			 defpricediff = ChartData.Symbol.Last / 10; ///for higher stock prices
		  else if (ChartData.Symbol.Last > 3)
			 defpricediff = ChartData.Symbol.Last / 6; ///for higher stock prices
		  else if (ChartData.Symbol.Last > 1)
			 defpricediff = ChartData.Symbol.Last / 4; ///for higher stock prices

		  defaultprice = Math.Min(defpricediff, defaultprice);
		  return defaultprice;
	   }

	   /// <summary>
	   /// The menu item reports which side was pressed, and the trade action is placed at the main
	   /// menu's X position with 0 as the vertical coordinate.
	   /// </summary>
	   void ToolStripBuySell_Click(object sender, EventArgs e)
	   {
		  ChartToolStripBuySellMenuItem m = sender as ChartToolStripBuySellMenuItem;
		  MTShortcuts.Action action = m.WhichPressed();
		  TradeAction(action, MainMenuLocation.X, 0);
	   }

	   #endregion
	}
}
