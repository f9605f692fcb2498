/*
 * Sets up a chart window's order-entry defaults and turns its trade capsules into orders.
 * TradeUpdateDefaults resets the first leg of CurrentLayoutOrder right away and posts
 * _tradeUpdateDefaults to the UI thread, which applies spin increments and quantity and refills
 * the TIF, special-instruction and route lists before UpdateBusinessLogic sets their visibility.
 * GetOrderFromTradeCapsule builds or refreshes the Order held by a capsule.
 * TradeCapModifyOrderQtyOrPrice edits capsules in VTR.TradeCapsuleList under a lock on that list,
 * and the ribbon click handlers copy checkbox states into trading settings and repaint.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using System.Xml.Serialization;

using PRIRONOR.Charting;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using System.Xml.Schema;
using PRIRONOR.HelpProvider;

namespace PRIRONOR
{
   public partial class ChartWindow 
   {
      /// <summary>
      /// Does nothing while trading is disabled. Symbol, quantity and limit price are written to
      /// the leg at once, and the control updates are posted to the UI thread.
      /// </summary>
      private void TradeUpdateDefaults(bool UpdateQTY)
      {
         try
         {
            if (! this.TradingEnabled) return;

            // If the chart is displaying something like @W, then the Symbol can be reset to something
            // like MSFT and we need to have the CurrentLayoutOrder symbol updated.
            // Also need to reset the price icrementors when the symbols get reset like this.

            TradeLeg leg1 = this.CurrentLayoutOrder.GetLeg(0);

            // Take from LayoutParams and set in the CurrentLayoutOrder...
            leg1.Symbol = StrSymbol;
            // Zeroing the quantity lets _tradeUpdateDefaults fill it from the chart layout's
            // TradeQuantity when TRADE_DoNotDefaultQTY is set.
            leg1.Quantity = 0;
            leg1.LimitPrice = 0;
            // The target leg is resolved before the call runs, so the returned last price replaces
            // any limit price set while UpdatePlaceOrderTickSize ran Account.SetOrderDefaults. It
            // stays 0 when there is no Account, the app is shutting down, or no symbol data is
            // found.
            leg1.LimitPrice = (decimal)this.UpdatePlaceOrderTickSize();
            // UpdateQTY is passed on as SymbolChange. The closure checks IsClosed and IsDisposed
            // because the window can close before the posted callback runs.
            this.UIPost(x => { if (IsClosed || this.IsDisposed) return; _tradeUpdateDefaults(UpdateQTY); }, null, MTErrorObj.Actions.None);

         }
         catch (Exception e)
         {
            // The exception is reported to the user at high severity and not rethrown, so callers
            // carry on.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e, null);
         }
      }

      /// <summary>
      /// Runs on the UI thread through UIPost. It applies account spin increments and the default
      /// quantity, then refills the ticket lists.
      /// </summary>
      private void _tradeUpdateDefaults(bool SymbolChange)
      {
         // InTradeUpdateDefaults stays raised for the whole update, and the finally block clears
         // it so an exception never leaves it set.
         InTradeUpdateDefaults = true;
         try
         {
            TradeLeg leg1 = this.CurrentLayoutOrder.GetLeg(0);       // Grab AGAIN because of the PostMessage delay?


            if (Account != null)
            {
               // Increments are taken from the account only when one is attached; otherwise the
               // spin boxes keep their current increments.
               ribTradeQty.SetCustomIncrements(Account.TA_QTY_Spins);
               SetCustomPriceIncrements(Account.TA_PRICE_Spins);
            }

            // The quantity is only touched when the caller passed true, so other refreshes leave
            // the user's quantity alone.
            if (SymbolChange && leg1 != null)
            {
               // A quantity of 0 (as TradeUpdateDefaults leaves it) is replaced by the chart
               // layout's TradeQuantity, but only for chart layouts with TRADE_DoNotDefaultQTY
               // set.
               if (leg1.Quantity == 0 && MTSettings.TRADE_DoNotDefaultQTY && _layoutParams is MTLayoutChart) leg1.Quantity = (_layoutParams as MTLayoutChart).TradeQuantity;
               if (leg1.Quantity > 0)
               {
                  // Crypto symbols and crypto sites keep fractional quantities; all others go
                  // through MTUtil.MTTruncate with 0 digits.
                  bool IsCrypto = IsCryptoCurrency || IsCryptoSite;
                  if (!IsCrypto)
                     leg1.Quantity = MTUtil.MTTruncate(leg1.Quantity, 0);
                  // Checked again after truncation, so the spin box and _lastQTYDefault are only
                  // set from a positive quantity.
                  if (leg1.Quantity > 0)
                  {
                     ribTradeQty.Value = leg1.Quantity;
                     _lastQTYDefault = leg1.Quantity;
                  }
               }
            }

            // The three list refreshes must come before UpdateBusinessLogic, which decides
            // visibility from their item counts.
            this.TradePopulateTIF();
            this.TradePopulateSpInst();
            this.TradePopulateRoute();
            this.UpdateBusinessLogic();
         }
         catch (Exception e)
         {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e, null);
         }
         finally
         {
            InTradeUpdateDefaults = false;
         }
      }

      /// <summary>
      /// Returns the symbol's last price as a decimal, or 0 when unknown. As side effects it sets
      /// PlacingOrderTickSize, makes the order a limit order and applies the account's order
      /// defaults to CurrentLayoutOrder.
      /// </summary>
      private decimal UpdatePlaceOrderTickSize()
      {
         decimal SymPrice = 0m;
         // Without an account, or during shutdown, only the tick size is refreshed, from
         // ChartData's symbol if there is one.
         if (Account != null && !MTSettings.CurrentApp.InShutdown)
         {
            SymbolData TickSymbol = null;

            {
               // Level-one data from the account site's streamer is tried first; the global symbol
               // store lookup below is the fallback.
               Streamer.Streamer str = MTSettings.CurrentApp.StreamSys.GetStreamer(Account.SiteID, null, null, true, "ChartWindow.Trade.SetOrderDefaults", false);
               if (str != null)
               {
                  TickSymbol = str.GetSymbolDataForL1(this.StrSymbol, false, false);
               }
            }
            // find the Symbol price first
            if ((MTSymbol)TickSymbol == null) TickSymbol = MTSettings.CurrentApp.SDATA.FindSymbolItem(this.StrSymbol, true);
            if ((MTSymbol)TickSymbol != null)
            {
               try
               {
                  // The last price is converted with banker's rounding to 10 decimals. A failed
                  // conversion is reported and leaves the price at 0 instead of aborting.
                  SymPrice = TickSymbol.Last.ToDecimal(MidpointRounding.ToEven, 10);
               }
               catch (Exception e)
               {
                  SymPrice = 0m;
                  MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null,
                     e, string.Format("ChartWindow error with SymData.Symbol={0} SymData.Last={1} decimal conversion?",
                     TickSymbol.Symbol, TickSymbol.Last));
               }

               // Logging is done only at Info level so the string building is skipped otherwise.
               if (MTLogging.Level(LogLevels.Info))
               {
                  Trace.WriteLine("CHART TRADING - UpdatePlaceOrderTickSize: " + TickSymbol.Symbol +
                     " SymData.MinTickSize=" + TickSymbol.MinTickSize.ToString(MTSettings.PriceCryptoFormat) +
                     " LAST=" + TickSymbol.Last.ToString(MTSettings.PriceCryptoFormat), "~INF~");
               }

               // Crypto symbols get an increment derived from the last price; all other symbols
               // use the streamer minimum tick for this symbol.
               if (IsCryptoCurrency) PlacingOrderTickSize = MTUtil.CryptoTradeIncrement(TickSymbol.Last, 0);
               else PlacingOrderTickSize = this.StreamerMinTickSize(TickSymbol, 0);

            }
            else
            {
               if (MTLogging.Level(LogLevels.Info))
               {
                  Trace.WriteLine("CHART TRADING - UpdatePlaceOrderTickSize: 0 (SymData is null)", "~INF~");
               }

               // With no symbol data the tick size still comes from StreamerMinTickSize, called
               // with null.
               PlacingOrderTickSize = this.StreamerMinTickSize(null, 0);
            }
            // Marks the layout order as updated in both limit price and quantity before the
            // account defaults are applied.
            CurrentLayoutOrder._lastUpdateType = OrderUpdateType.LIMIT | OrderUpdateType.QUANTITY;

            // Forces the leg to a limit order so the account defaults are applied as for a limit
            // order.
            CurrentLayoutOrder.GetLeg(-1).OrderType = OrderType.Limit;

            // Update the pricing based on the Account Preferences
            // QTY is not set per the Account - we use the chart's Quantity by default, or the symbol's last used values.
            Account.SetOrderDefaults(CurrentLayoutOrder, null, PricePegMode.None);
         }
         else if (ChartData != null) PlacingOrderTickSize = this.StreamerMinTickSize(ChartData.Symbol, 0);
         return SymPrice;
      }

      /// <summary>
      /// Returns the order for a capsule along one of three paths: modify, broker placement, or
      /// client-only placement. Only the modify and client-only paths go on to set quantity, prices
      /// and TIF date. CleanUp clears the capsule's SubmitOrder afterwards, and
      /// DoNotModifySubmitOrderInCap restores the capsule's original SubmitOrder.
      /// </summary>
      private Order GetOrderFromTradeCapsule(TradeCapsule cap, bool CleanUp = true, bool Modifying = false, bool DoNotModifySubmitOrderInCap = false)
      {
         if (cap == null) return null;
         // Clearing afterwards is only allowed when this call creates the SubmitOrder; an order
         // that already existed stays on the capsule.
         bool Cleanit = cap.SubmitOrder == null;

         Order RetVal = null;
         // Snapshot taken before the try, so the finally block can restore it and copy its
         // CancelFirst onto the result.
         Order SubOrderToCapsule = cap.SubmitOrder;             //May dungup in try
         try
         {
            if (Modifying)
            {
               if (cap.SubmitOrder == null)
               {
                  // A modify order is created from the capsule's transaction only when none is
                  // attached yet.
                  cap.SubmitOrder = new Order(TradeCommandType.Modify, cap.TheTransaction, Modifying);
               }
               // UpdateFromTransaction can return null; in that case the method gives up, though
               // the finally block still runs.
               if (cap.TheTransaction != null) cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction, Modifying);
               if (cap.SubmitOrder == null) return null;
               cap.SubmitOrder.CommandType = TradeCommandType.Modify;
               (cap.SubmitOrder as Order).ChangeTIFSPInst(cap.ModifyTIF, cap.ModifySpInst);
            }
            else
            {
               // Broker orders return here once refreshed from the transaction, skipping the
               // quantity, price and TIF steps below. The finally block still runs, and its
               // CancelFirst copy reaches the returned object.
               if (!cap.IsClientOnly)
               {
                  if (cap.SubmitOrder == null) cap.SubmitOrder = new Order(TradeCommandType.Place, cap.TheTransaction, cap.IsModify);
                  if (cap.TheTransaction != null)
                     cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction, cap.IsModify);
                  if (cap.SubmitOrder == null) return null;
                  return cap.SubmitOrder;
               }
               // Client-only capsules get a PlaceClientOnly order the first time. Later an
               // existing order is refreshed from the transaction only for fake transactions that
               // are not already being placed.
               if (cap.SubmitOrder == null) cap.SubmitOrder = new Order(TradeCommandType.PlaceClientOnly, cap.TheTransaction, Modifying);
               else if (cap.IsFakeTransaction && !cap.IsFakeBeingPlaced) cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction, false);
               if (cap.SubmitOrder != null) cap.SubmitOrder.ChangeTIFSPInst(cap.ModifyTIF, cap.ModifySpInst);
               UpdateNewOrderDetails(cap);
            }

            // With no leg there is nothing to fill, and null is returned.
            TradeLeg leg1 = cap.SubmitOrder.GetLeg(-1);
            if (leg1 == null)
            {
               return null;
            }
            // Uses the remaining quantity, not the original one. For example, Qty 10 with 4 filled
            // gives a leg quantity of 6.
            leg1.Quantity = (decimal)cap.RemainingQty;

            // Prices are copied only for single-leg orders. Multi-leg orders keep the leg prices
            // they already have.
            if (cap.SubmitOrder.Count == 1)
            {
               switch (leg1.OrderType)
               {
                  // Limit-style types take Price as the limit. Types not listed here, such as
                  // Market, get no price.
                  case OrderType.Limit:
                  case OrderType.LOC:
                  case OrderType.PineOrder:
                     leg1.LimitPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                     break;

                  case OrderType.StopMarket:
                  case OrderType.TrendStopLossOrder:
                  case OrderType.TrendStopProfitOrder:
                  case OrderType.LimitIfTouched:
                     leg1.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                     break;

                  // For LIT orders, Price2 becomes the net peg limit and Price the trigger stop.
                  case OrderType.LimitIfTouchedOrder:
                     leg1.LimitPrice = cap.Price2.ToDecimal(MidpointRounding.ToEven, 10);
                     leg1.LimitPriceType = OrderPriceType.Net;             //In the case of a LIT order this is the peg price
                     leg1.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);                       //In the case of a LIT order this is the trigger price
                     break;

                  case OrderType.TStop:
                     // The trailing stop price is passed through GetAdjustedPrice with the
                     // ticket's TrailingParamPercentInc before conversion.
                     leg1.StopPrice = GetAdjustedPrice(cap.Price.ToDouble(MidpointRounding.ToEven, 10), 0, Convert.ToDouble(this.CurrentTradeTicketSettings.TrailingParamPercentInc)).ToDecimal(MidpointRounding.ToEven, 10);
                     break;

                  // Stop-limit style orders use Price as the stop and Price2 as the limit.
                  case OrderType.StopLimit:
                  case OrderType.StopWithProtectOrder:
                     leg1.LimitPrice = cap.Price2.ToDecimal(MidpointRounding.ToEven, 10);
                     leg1.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                     break;
               }
            }

            // For these TIFs a date already in the past is replaced. For example, with MaxTIFDays
            // 30 the new date is the UTC date 30 days ahead, then moved to the chart time frame's
            // latest valid time. The resulting date, changed or not, is written to every leg.
            switch (leg1.TIF)
            {
               case OrderTimeInForce.FOK:
               case OrderTimeInForce.Weekly:
               case OrderTimeInForce.Monthly:
               case OrderTimeInForce.GTD:
                  {
                     var date = leg1.TIFDate;
                     if (leg1.TIFDate < DateTime.UtcNow)
                     {
                        var dt = DateTime.UtcNow;
                        dt = dt.AddDays(this.CurrentTradeTicketSettings.MaxTIFDays);
                        date = dt.Date;
                        date = ChartData.TimeFrame.GetLatestValidDateTime(date);
                     }

                     var Legs = cap.SubmitOrder.GetLegs();
                     foreach (var l in Legs) l.TIFDate = date;
                     break;
                  }
            }
         }
         finally
         {
            // The finally block runs on every return path, including the early returns inside the
            // try. The value a return statement produced inside the try is not affected by these
            // assignments.
            RetVal = cap.SubmitOrder;
            // The order is cleared only when CleanUp is set, this call created it and the
            // transaction is not fake. Fake transactions keep their order on the capsule.
            if (CleanUp & Cleanit) if (!cap.IsFakeTransaction) cap.SubmitOrder = null;   //If CleanUp then store this thing in the transaction to prevent double placements
            if (DoNotModifySubmitOrderInCap) cap.SubmitOrder = SubOrderToCapsule;        //The whole point of using SubOrderToCapsule
            // A CancelFirst setting on the capsule's original order is carried over to the result.
            if (SubOrderToCapsule != null && SubOrderToCapsule.CancelFirst != CancelFirstType.None) RetVal.CancelFirst = SubOrderToCapsule.CancelFirst;
         }
         return RetVal;
      }

      private void ribCBTradingShowFilledTrans_Click(object sender, EventArgs e)
      {
         this.TradeShowFilledTrans = this.ribCBTradingShowFilledTrans.Pressed;
      }

      private void ribCBTradingShowPos_Click(object sender, EventArgs e)
      {
         this.TradeShowPos = ribCBTradingShowPos.Pressed;
         // Position scaling and position P/L options can only be changed while positions are
         // shown.
         this.ribCBTradingAdjustScalePos.Enabled = TradeShowPos;
         this.ribCBTradingShowPosPL.Enabled = TradeShowPos;
      }


      private void ribCBTradingCapsuleFixedPosition_Click(object sender, EventArgs e)
      {
         this.TradeCapsuleFixedPosition = ribCBTradingCapsuleFixedPosition.Pressed;

         // Each scale or position option bumps ScrollBarCounter and then posts a full recalc and
         // repaint.
         ScrollBarCounter++;
         UIPost(this.RecalcAndPaintAllCharts, 1);
      }
      private void ribCBTradingAdjustScaleTrans_Click(object sender, EventArgs e)
      {
         this.TradeAdjustScaleTrans = this.ribCBTradingAdjustScaleTrans.Pressed;
         ScrollBarCounter++;
         UIPost(this.RecalcAndPaintAllCharts, 1);
      }


      private void ribCBTradingAdjustScalePos_Click(object sender, EventArgs e)
      {
         this.TradeAdjustScalePos = this.ribCBTradingAdjustScalePos.Pressed;
         ScrollBarCounter++;
         UIPost(this.RecalcAndPaintAllCharts, 1);
      }

      private void ribCBTradingShowPosPL_Click(object sender, EventArgs e)
      {
         this.TradeShowPosPL = ribCBTradingShowPosPL.Pressed;
         // Position calculations are checked before the refresh is posted, so the P/L appears with
         // the next paint.
         CheckPositionCalcs();

         // Refresh transactions so that the P/L displays immediately
         UIPost(this.RefreshAllCharts, 0);
      }

      private void ribCBTradingShowTransPL_Click(object sender, EventArgs e)
      {
         this.TradeShowTransPL = ribCBTradingShowTransPL.Pressed;

         // Refresh the transactions
         UIPost(this.RefreshAllCharts, 0);
      }

      private void ribCBTradingShowOrderTypes_Click(object sender, EventArgs e)
      {
         try
         {
            this.TradeShowOrderTypes = ribCBTradingShowOrderTypes.Pressed;
            if (TradeShowOrderTypes)
            {
               // With no order type chosen yet, the default comes from the account-type
               // preferences for this symbol, if any exist.
               if (this.CurrentOrderType == OrderType.None)
               {
                  var pref = GetAccountTypePrefs(this.Symbol.Symbol);
                  if (pref != null) this.CurrentOrderType = pref.DefOrderType;
               }
               orderTypePanel.CurrentOrderType = this.CurrentOrderType;
               // The enabled order and conditional types are refreshed from the current ticket
               // settings; None is used when there are no settings.
               orderTypePanel.UpdateEnabledOrderTypes(this.CurrentTradeTicketSettings?.OrderType ?? OrderType.None, "CHART:" + this.Account?.SiteID);  //Refresh
               orderTypePanel.UpdateEnabledConditionalTypes(this.CurrentTradeTicketSettings?.ConditionalType ?? OrderConditionalType.None);  //Refresh
            }

            // Visible is assigned only when the panel is to be shown or has already been created.
            if (TradeShowOrderTypes || orderTypePanelCreated) orderTypePanel.Visible = TradeShowOrderTypes;
            orderTypePanel.UpdateButtonColors();
         }
         catch (Exception x)
         {
            // Errors from the panel are only logged, not shown to the user.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, x, null);
         }
      }

      private void ribCBTradingShowQTYTabs_Click(object sender, EventArgs e)
      {
         try
         {
            this.ShowTradeQTYTabs = ribCBTradingShowQTYTabs.Pressed;
            // As with the order-type panel, Visible is assigned only when showing the tabs or when
            // the panel already exists.
            if (ShowTradeQTYTabs || qtyPanelCreated) qtyPanel.Visible = ShowTradeQTYTabs;
            qtyPanel.UpdateTabs(true);
         }
         catch (Exception x)
         {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, x, null);
         }
      }

      private void ribCBTradingShowRoutes_Click(object sender, EventArgs e)
      {
         this.TradeShowRouting = ribCBTradingShowRoutes.Pressed;
         // Route-versus-instruction visibility depends on TradeShowRouting, so the business logic
         // runs again.
         this.UpdateBusinessLogic();
      }


      private void ribCBTradingArm_Click(object sender, EventArgs e)
      {
         this.TradeAutoTransmit = this.ribCBTradingArm.Checked;
         // The property is read back after assignment; when it reads false the checkbox is
         // cleared, so the box never shows armed while the setting is off.
         if (!TradeAutoTransmit) ribCBTradingArm.Checked = false;
         UpdateTradeNotice();
      }

      private void ribCBTradingEnable_Click(object sender, EventArgs e)
      {
         this.TradingEnabled = this.ribCBTradingEnable.Checked;
         UpdateTradeNotice();

         // NOTE: if it just got enabled, and it is supposed to be visible then make it visible
         if ((TradingEnabled && TradeShowOrderTypes) || orderTypePanelCreated) orderTypePanel.Visible = TradingEnabled && TradeShowOrderTypes;

         // Borrow.Update runs whether trading was turned on or off.
         Borrow.Update();

         // Trade beads are rebuilt for the current symbol only when trading is now on and beads
         // are shown.
         if (TradingEnabled && ShowTradeBeads) ResetTradeBeads(ChartWindow.TradeBeadType.All, null, Symbol.Symbol, false);
      }

      /// <summary>
      /// Decides from the first leg's order type whether TIF is enabled and whether special
      /// instructions may be shown. Order types not listed, such as Limit, keep both allowed.
      /// </summary>
      private void UpdateBusinessLogic()
      {
         // Update Business Logic over which routing options/tif options to make visible

         TradeLeg leg1 = CurrentLayoutOrder.GetLeg(0);
         if (leg1 == null) return;

         bool EnableTIF = true;
         bool DoubleInstMode = true;

         switch (leg1.OrderType)
         {
            case OrderType.Market:
            case OrderType.MOC:
            case OrderType.PineTrailingOrder:
               {
                  EnableTIF = false;
                  DoubleInstMode = false;
                  break;
               }

            case OrderType.StopMarket:		// Cannot have special instructions...
            case OrderType.StopLimit:
            case OrderType.StopWithProtectOrder:
               {
                  DoubleInstMode = false;
                  break;
               }
            case OrderType.TrendStopLossOrder:
            case OrderType.TrendStopProfitOrder:
            case OrderType.TStop:
            case OrderType.LimitIfTouched:
            case OrderType.LimitIfTouchedOrder:
               {
                  DoubleInstMode = false;
                  break;
               }

            case OrderType.LOC:
            case OrderType.PineOrder:
               {
                  EnableTIF = false;
                  DoubleInstMode = false;
                  break;
               }
         }

         // The route box replaces the special instructions when routing is requested, instructions
         // are not allowed, or there are fewer than two of them, provided there is more than one
         // route. For example, a Market order with 3 routes shows routes; a Limit order with 3
         // instructions, 1 route and routing off shows instructions.
         if ((TradeShowRouting || !DoubleInstMode || ribTradeSpInst.Items.Count < 2) && ribTradeRoute.Items.Count > 1)
         {
            ribTradeSpInst.Visible = false;
            ribTradeRoute.Visible = true;
         }
         else if (ribTradeSpInst.Items.Count > 1)
         {
            ribTradeSpInst.Visible = true;
            ribTradeRoute.Visible = false;
         }
         else
         {
            // With at most one route and at most one instruction, routes are hidden and the
            // instruction box follows whether instructions are allowed.
            ribTradeRoute.Visible = false;
            ribTradeSpInst.Visible = DoubleInstMode;
            ribTradeSpInst.Enabled = DoubleInstMode;
         }

         // An empty TIF list keeps its enabled state unchanged.
         if (ribTradeTIF.Items.Count > 0)
         {
            ribTradeTIF.Enabled = EnableTIF;
         }
      }

      /// <summary>
      /// Parses the box's text and returns defaultValue when parsing fails. TryParse's 0 on failure
      /// is never returned.
      /// </summary>
      private decimal Numeric_ValueChanged(RibbonNumericBox control, decimal defaultValue)
      {
         decimal value = defaultValue;
         try
         {
            if (decimal.TryParse(control.Text, out value))
               return value;
         }
         catch (Exception) { }
         return defaultValue;
      }

      /// <summary>
      /// Rebuilds the TIF dropdown in enum order with only the values whose bits are set in the
      /// ticket's allowed TIF mask. The current TIF is selected, or the first item when the current
      /// TIF is not allowed.
      /// </summary>
      private void TradePopulateTIF()
      {
         MTTradeTicketSettings TTS = this.CurrentTradeTicketSettings;
         if (TTS == null) return;

         OrderTimeInForce AllowTIFs = TTS.TIF;
         // CurrentLayoutOrder can be null if this function is invoked before the Account is set...
         OrderTimeInForce Current = CurrentLayoutOrder == null ? GetRibTradeTIF() : CurrentLayoutOrder.GetLeg(-1).TIF;    //-1 same as 0

         int SelectIndex = 0;
         ribTradeTIF.Items.Clear();
         int Index = 0;
         foreach (OrderTimeInForce TIF in Enum.GetValues(typeof(OrderTimeInForce)))
         {
            // Any member whose value is zero is never listed, since its AND with the mask is
            // always zero.
            if ((AllowTIFs & TIF) == 0) continue;
            ribTradeTIF.Items.Add(EnumUtil.GetEnumString(TIF));
            // Index counts only the items added. For example, if the enum is A,B,C, only A and C
            // are allowed and the current TIF is C, the list is A,C and index 1 is selected.
            if (TIF == Current) SelectIndex = Index;
            Index++;
         }
         if (SelectIndex >= 0 && ribTradeTIF.Items.Count > 0) ribTradeTIF.SelectedIndex = SelectIndex;
         // The dropdown is hidden when no TIF is allowed.
         this.ribTradeTIF.Visible = Index > 0;
      }

      /// <summary>
      /// Modifies the quantity and/or prices of a trade capsule's order.
      /// </summary>
      private void TradeCapModifyOrderQtyOrPrice(double NewQtyValue, double NewPriceValue, double newPrice2Value, string numQtyOrderID, TradeCapsule thecap = null)
      {
         // double.MinValue means "unchanged" for each value. A call with both quantity and price
         // unchanged returns here, even if Price2 was given.
         if (NewQtyValue == double.MinValue && NewPriceValue == double.MinValue) return;
         // The recursive calls further down re-enter this lock on the same thread, which a Monitor
         // lock allows.
         lock (this.VTR.TradeCapsuleList)
         {
            // Only live capsules count here; old copies with the same order ID are looked up
            // separately afterwards.
            var i = -1;
            if (thecap == null)
               i = this.VTR.TradeCapsuleList.FindIndex(a => a.OrderID == numQtyOrderID && !a.IsOldCopy);
            else
               i = this.VTR.TradeCapsuleList.FindIndex(a => a.OrderID == thecap.OrderID && !a.IsOldCopy);

            if (i == -1) return;
            var TheCap = this.VTR.TradeCapsuleList[i];


            // Values above this threshold are treated as supplied and are passed through
            // GetAdjustedPrice. Trailing stops use the trailing percent increment and
            // LimitIfTouched uses 1.
            if (newPrice2Value > -7.922816251426434E+28) newPrice2Value = GetAdjustedPrice(newPrice2Value, 0);
            if (NewPriceValue > -7.922816251426434E+28)
            {
               if (TheCap.OrderType == OrderType.TStop) NewPriceValue = GetAdjustedPrice(NewPriceValue, 0, Convert.ToDouble(this.CurrentTradeTicketSettings.TrailingParamPercentInc));
               else if (TheCap.OrderType == OrderType.LimitIfTouched) NewPriceValue = GetAdjustedPrice(NewPriceValue, 0, 1);
            }

            // Can you modify the order? Some transactions do not have the complete transaction data telling us for sure.
            if (!TheCap.CanModify) return;


            // Returns without changes only when each supplied value equals the capsule's current
            // one and the capsule has a transaction. Price2 is compared only for order types that
            // share bits with the mask.
            if (NewQtyValue < -7.922816251426434E+28 || MTUtil.SameDouble(TheCap.Qty, NewQtyValue))
               if (NewPriceValue < -7.922816251426434E+28 || MTUtil.SameDouble(TheCap.Price, NewPriceValue))
                  if (((ulong)TheCap.OrderType & 65544ul) == 0UL || newPrice2Value < -7.922816251426434E+28 || MTUtil.SameDouble(TheCap.Price2, newPrice2Value)) if (TheCap.TheTransaction != null) return;   //No change


            // Position-based prices are recalculated from the symbol's last price before any copy
            // is made.
            TheCap.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last, 0), MinTickSize, CapIsBeingPlaced(TheCap));
            TheCap.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, VTR.TradeCapsuleList);

            TradeCapsule TheCopy;
            // Capsules already in modify state, or client-only, are edited in place. Otherwise a
            // modify copy is appended and the original is brought to front and marked as an old
            // copy.
            if (TheCap.IsModify || TheCap.IsClientOnly)
            {
               TheCopy = this.VTR.TradeCapsuleList[i];
            }
            else
            {
               TheCopy = TheCap.MakeModifyCopy();
               TradeCapBringToFront(i);
               this.VTR.TradeCapsuleList.Add(TheCopy);

               TheCap.MakeOldCopy();
            }

            bool FromClient = false;
            if (TheCopy.IsClientOnly)
            {
               TheCopy.RemoveModify();
               FromClient = true;
            }

            // Quantity changes keep the filled amount. For example, Qty 10 with remaining 6 has 4
            // filled, so a new Qty of 15 gives remaining 11. With nothing filled both values are
            // set to the new quantity.
            if (NewQtyValue > -7.922816251426434E+28)
            {
               if (MTUtil.SameDouble(TheCopy.Qty, TheCopy.RemainingQty))
               {
                  TheCopy.Qty = NewQtyValue;
                  TheCopy.RemainingQty = NewQtyValue;
               }
               else
               {
                  var filled = TheCopy.Qty - TheCopy.RemainingQty;
                  TheCopy.Qty = NewQtyValue;
                  TheCopy.RemainingQty = TheCopy.Qty - filled;
               }
            }


            // Omitted prices fall back to the copy's current prices, so the switch below can
            // always assign them.
            if (NewPriceValue < -7.922816251426434E+28) NewPriceValue = TheCopy.Price;
            if (newPrice2Value == double.MinValue) newPrice2Value = TheCopy.Price2;

            switch (TheCopy.OrderType)
            {
               case OrderType.StopLimit:
                  {
                     // Moving the main price turns off any price peg. The new prices are mirrored
                     // into a fake transaction and into any pending SubmitOrder leg.
                     if (TheCopy.Price != NewPriceValue) TheCopy.Peg = PricePegMode.None;
                     TheCopy.Price = NewPriceValue;
                     TheCopy.Price2 = newPrice2Value;
                     if (TheCopy.TheTransaction != null && TheCopy.IsFakeTransaction) { TheCopy.TheTransaction.StopPrice = TheCopy.Price; TheCopy.TheTransaction.LimitPrice = TheCopy.Price2; }
                     if (TheCopy.SubmitOrder != null) { TheCopy.SubmitOrder.GetLeg(-1).StopPrice = Convert.ToDecimal(TheCopy.Price); TheCopy.SubmitOrder.GetLeg(-1).LimitPrice = Convert.ToDecimal(TheCopy.Price2); }

                     break;
                  }

               case OrderType.StopMarket:
                  {
                     if (TheCopy.Price != NewPriceValue) TheCopy.Peg = PricePegMode.None;
                     TheCopy.Price = NewPriceValue;
                     if (TheCopy.TheTransaction != null && TheCopy.IsFakeTransaction) { TheCopy.TheTransaction.StopPrice = TheCopy.Price; }
                     if (TheCopy.SubmitOrder != null) { TheCopy.SubmitOrder.GetLeg(-1).StopPrice = Convert.ToDecimal(TheCopy.Price); }

                     break;
                  }
               case OrderType.StopWithProtectOrder:
                  {
                     //Need to treat price 1 and 2 differently
                     var NeedSwap = TheCopy.Price < TheCopy.Price2;
                     // The existing order of the two prices is kept. For example, with 100/105 now
                     // and new values 110 and 103, Price becomes 103 and Price2 becomes 110.
                     var gt = Math.Max(NewPriceValue, newPrice2Value);
                     var lt = Math.Min(NewPriceValue, newPrice2Value);
                     if (NeedSwap) { TheCopy.Price = lt; TheCopy.Price2 = gt; }
                     else { TheCopy.Price = gt; TheCopy.Price2 = lt; }
                     if (TheCopy.TheTransaction != null && TheCopy.IsFakeTransaction) { TheCopy.TheTransaction.StopPrice = TheCopy.Price; TheCopy.TheTransaction.LimitPrice = TheCopy.Price2; }
                     if (TheCopy.SubmitOrder != null) { TheCopy.SubmitOrder.GetLeg(-1).StopPrice = Convert.ToDecimal(TheCopy.Price); TheCopy.SubmitOrder.GetLeg(-1).LimitPrice = Convert.ToDecimal(TheCopy.Price2); }
                     break;
                  }

               default:
                  {
                     // All other types treat Price as the limit price.
                     if (TheCopy.Price != NewPriceValue) TheCopy.Peg = PricePegMode.None;
                     TheCopy.Price = NewPriceValue;
                     if (TheCopy.TheTransaction != null && TheCopy.IsFakeTransaction)
                     {
                        TheCopy.TheTransaction.LimitPrice = TheCopy.Price;
                     }
                     if (TheCopy.SubmitOrder != null)
                     {
                        TheCopy.SubmitOrder.GetLeg(-1).LimitPrice = Convert.ToDecimal(TheCopy.Price);
                     }
                     break;
                  }
            }


            // An old copy that a fake transaction, a client-only capsule or an edit back to the
            // original values makes redundant is removed, and the copy's modify state is cleared.
            if (thecap == null)
               i = this.VTR.TradeCapsuleList.FindIndex(a => a.OrderID == numQtyOrderID && a.IsOldCopy);
            else
               i = this.VTR.TradeCapsuleList.FindIndex(a => a.OrderID == thecap.OrderID && a.IsOldCopy);
            if (i != -1)
            {
               var testcap = this.VTR.TradeCapsuleList[i];
               if (TheCopy.IsFakeTransaction || TheCopy.IsSameAs(testcap) || FromClient)
               {
                  TheCopy.RemoveModify();
                  this.VTR.TradeCapsuleList.RemoveAt(i);
               }
            }


            // The modified copy goes through the auto-transmit path.
            this.TradeCapAutoTransmit(TheCopy);

            // Quantity is propagated only from the top-level call with a new quantity. Recursive
            // calls pass thecap and unchanged prices, so they never propagate further.
            if (thecap == null && NewQtyValue > -7.922816251426434E+28)
            {
               if (TheCap.IsFakeTransaction)
               {
                  var Adj = (TheCap.TheTransaction as MTFakeTradeTransaction).Main;
                  // The list is copied first because the recursive calls add and remove capsules.
                  // Fake capsules linked to the same Main transaction receive the same quantity.
                  foreach (var other in this.VTR.TradeCapsuleList.ToArray())
                  {
                     if (other == TheCap) continue;
                     if (other.IsFakeTransaction)
                     {
                        if ((other.TheTransaction as MTFakeTradeTransaction).Main == Adj)
                           TradeCapModifyOrderQtyOrPrice(NewQtyValue, double.MinValue, double.MinValue, numQtyOrderID, other);
                     }
                  }
               }
               else if (TheCap.TheTransaction != null)
               {
                  // For broker transactions, capsules in modify state that
                  // VTR.SameConditionalOrder matches with this one receive the same quantity.
                  foreach (var other in this.VTR.TradeCapsuleList.ToArray())
                  {
                     if (other == TheCap) continue;
                     if (other.IsModify)
                     {
                        if (this.VTR.SameConditionalOrder(other, TheCap)) TradeCapModifyOrderQtyOrPrice(NewQtyValue, double.MinValue, double.MinValue, numQtyOrderID, other);
                     }
                  }
               }
            }
         }

         // The overlay refresh is posted after the lock is released. The early returns inside the
         // lock skip it.
         UIPost(x => { if (IsClosed || this.IsDisposed) return; Charts[0].RefreshOverlay(false); }, null);
      }
   }
}
