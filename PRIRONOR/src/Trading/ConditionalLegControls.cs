/*
 * Keeps the controls for one conditional order leg on a trade ticket in step with the chosen order
 * type and the main order, and turns them into a TradeLeg. The constructor takes controls the
 * parent already owns and hooks their events. Show is the central routine: it reads the order type
 * from the combo, sets labels, visibility and numeric entry modes, and loads default prices from
 * the account's bracket settings or from an existing leg. Four private fields remember what Show
 * last loaded, so repeated calls keep what the user typed unless the symbol, type or direction
 * changed. GetLeg goes the other way and writes the control values into a leg, and UpdateSymbol
 * clears the remembered state.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

using C1.Win.C1SuperTooltip;
using C1.Win.C1List;
using System.Drawing.Design;
using static PRIRONOR.StoredData.SData;
using static PRIRONOR.MTSettings;
using static PRIRONOR.Trading.MTTradeUtil;
using C1.Win.C1Themes;
using static PRIRONOR.RegWin.MTThemes;
using C1.Win.Calendar;
using static PRIRONOR.Util.MTErrorObj;
using C1.Win.C1Command;

namespace PRIRONOR.Trading
   {
   /// <summary>
   /// Part of TradeTicketUC. Handles UI for 1 conditional leg.
   /// </summary>
   internal class ConditionalLegControls
      {
      /// <summary>
      /// Symbol for which Show last loaded defaults. Null means nothing is remembered, so the
      /// symbol test in Show sees a change and reloads.
      /// </summary>
      private string lastDefaultSymbol = null;
      /// <summary>
      /// Order type whose defaults Show last loaded. None forces the next Show to load defaults for
      /// whatever type is selected.
      /// </summary>
      private OrderType lastDefaultOrderType = OrderType.None;
      /// <summary>
      /// Whether the leg's side was opposite to the main leg's side when defaults were last loaded.
      /// A change in this value also forces a reload.
      /// </summary>
      private bool lastDefaultActionIsReverse = false;
      /// <summary>
      /// Side of the main leg at the last Show. When no reload is needed but this differs, Show
      /// negates the entered prices instead of replacing them.
      /// </summary>
      private bool lastMainActionIsBuy = false;

      /// <summary>
      /// Does nothing when the symbol matches the one defaults were loaded for. Otherwise it
      /// forgets the loaded state and redraws, so Show loads fresh defaults for the new symbol.
      /// </summary>
      public void UpdateSymbol(string systemSymbol)
         {
         if (lastDefaultSymbol == systemSymbol)
            return;
         // Clearing these three fields makes the tests in Show treat the current order type as
         // new. lastMainActionIsBuy is kept, so the sign-flip test still compares against the last
         // main side.
         lastDefaultSymbol = null;
         lastDefaultOrderType = OrderType.None;
         lastDefaultActionIsReverse = false;
         // Show runs with no leg and loadFromLeg false, so it looks up the leg by legID and
         // computes defaults instead of reading stored values.
         Show();
         }

      /// <summary>
      /// With loadFromLeg true, the leg's action, order type and prices are pushed into the
      /// controls and defaults are always reloaded. Otherwise the controls are only refreshed, and
      /// defaults are loaded only when the type, symbol or direction changed. Any exception is
      /// logged through MTError and not rethrown, so the controls may be left partly updated.
      /// </summary>
      public void Show(IOrderLeg leg = null, bool loadFromLeg = false)
         {
         try
            {
            //this is the outer leg
            TradeLeg mainLeg = Parent.CurrentOrder.GetLeg(-1);

            // Without an explicit leg, the current order's leg at legID is used.
            if (leg == null)
               leg = Parent.CurrentOrder.GetLeg(legID);

            // This must run before cbSelection.Checked and GetOrderType are read below, because
            // both read the controls that are set here. The action is reversed when the stored
            // leg's side differs from the main leg's side.
            if (loadFromLeg)
               {
               cbSelection.Checked = true;
               SetAction(mainLeg.Action, mainLeg.IsBuy != leg.IsBuy);
               SetOrderType(leg.OrderType);
               }

            bool isChecked = cbSelection.Checked;
            // The check box shows its prompt text only while unchecked. Once checked, the action
            // and type controls take over.
            cbSelection.Text = isChecked ? null : "Add Conditional Order Leg";
            // The chained assignment shows or hides all five controls together with the check
            // state. The price rows are handled separately below.
            labelAction.Visible = cmbAction.Visible = labelOrderType.Visible = cmbOrderType.Visible = labelPrice1.Visible = isChecked;

            if (isChecked)
               {
               // The type is parsed from the combo text, so an unreadable selection gives None and
               // hides the first price.
               var orderType = GetOrderType();
               // Sets the caption for the first price. The offset types (OneTrigger through
               // TStopLimit) only change the caption. Whether their value box shows is left to the
               // later steps or to its previous state.
               switch (orderType)
                  {
                  case OrderType.None:
                  case OrderType.Market:
                  case OrderType.Cancel: // not expected for these, but just in case
                  case OrderType.Cancel_Replace: // not expected for these, but just in case
                     {
                     ShowPrice1(false);
                     }
                     break;
                  case OrderType.Limit:
                  case OrderType.LimitPlus:
                  case OrderType.LimitMinus:
                     {
                     ShowPrice1(true);
                     labelPrice1.Text = "Limit";
                     }
                     break;
                  case OrderType.TStop_LOC:
                     {
                     labelPrice1.Text = "Low";
                     ShowPrice1(true);
                     }
                     break;
                  case OrderType.StopMarket:
                  case OrderType.StopLimit:
                     {
                     labelPrice1.Text = "Stop";
                     ShowPrice1(true);
                     }
                     break;
                  case OrderType.OneTrigger:
                  case OrderType.OnePartial:
                     {
                     labelPrice1.Text = "Offset";
                     }
                     break;
                  case OrderType.TStop:
                     {
                     labelPrice1.Text = "Offset %";
                     }
                     break;
                  case OrderType.TStopTick:
                     {
                     labelPrice1.Text = "Offset Tk";
                     }
                     break;
                  case OrderType.TStopLimit:
                     {
                     labelPrice1.Text = "Offset";
                     }
                     break;
                  }

               //check if TS type
               if (MTTradeUtil.IsTStop(orderType))
                  {
                  //force use of high or low prism (stop or limit) - don't allow $ (offset)
                  ShowPrice1(true);
                  // ShowPrice1(true) just made labelValue1 visible, so it is hidden again here.
                  // The box is switched out of offset mode, percent-change entry is blocked, and
                  // negative values are refused.
                  labelValue1.Visible = false;
                  numPrice1.SetEntryModeOffset(false);
                  numPrice1.AllowEntryModePercentChange = false;
                  numPrice1.MinValue = 0;
                  }
               else if (loadFromLeg || lastDefaultOrderType == OrderType.OneTrigger || lastDefaultOrderType == OrderType.OnePartial || lastDefaultOrderType == OrderType.TStop || lastDefaultOrderType == OrderType.TStopTick)
                  {
                  // Offset entry allows signed values, with a range symmetric around zero. For
                  // example, a MaxValue of 1000 gives a MinValue of -1000.
                  numPrice1.SetEntryModeOffset(true);
                  numPrice1.AllowEntryModePercentChange = true;
                  numPrice1.MinValue = -numPrice1.MaxValue;
                  }

               //enable/disable price 2, for TSLO TSLim and SUSP
               switch (orderType)
                  {
                  // Types in this group hide the second price. The three cases below show it with
                  // their own caption. Any type not listed leaves the second price as it was.
                  case OrderType.None:
                  case OrderType.Market:
                  case OrderType.Limit:
                  case OrderType.LimitPlus:
                  case OrderType.LimitMinus:
                  case OrderType.StopMarket:
                  case OrderType.Cancel: // not expected for these, but just in case
                  case OrderType.Cancel_Replace: // not expected for these, but just in case
                  case OrderType.OneTrigger:
                  case OrderType.OnePartial:
                  case OrderType.TStop:
                  case OrderType.TStopTick:
                     {
                     ShowPrice2(false);
                     }
                     break;
                  case OrderType.StopLimit:
                     {
                     labelPrice2.Text = "Limit";
                     ShowPrice2(true);
                     }
                     break;
                  case OrderType.TStopLimit:
                     {
                     labelPrice2.Text = "Limit Offset";
                     ShowPrice2(true);
                     }
                     break;
                  case OrderType.TStop_LOC:
                     {
                     labelPrice2.Text = "High";
                     ShowPrice2(true);
                     }
                     break;
                  }

               // If no leg was passed and none exists at legID, defaults are skipped and the
               // remembered state is not updated.
               if (leg != null)
                  {
                  var mainLegIsBuy = mainLeg.IsBuy;
                  // reverseAction is true when the leg's side is opposite to the main leg's. For
                  // example, a Buy main leg with Sell chosen in the combo fails the buy-side mask,
                  // so 'true != false' gives true.
                  OrderAction legAction = cmbActionIsBuy ? OrderAction.Buy : OrderAction.Sell;
                  bool reverseAction = mainLegIsBuy != ((legAction & (OrderAction.Buy | OrderAction.Cover | OrderAction.BuyOpen | OrderAction.BuyClose)) != 0);
                  // These flags pick which price groups receive defaults. They can only become
                  // true inside the reload test below.
                  bool setLmt = false, setStp = false, setTStpLimit = false, setTStopSusp = false;

                  //symbol has changed? -> reset lastDefaultOrderType
                  if (loadFromLeg || lastDefaultSymbol != mainLeg.Symbol || lastDefaultActionIsReverse != reverseAction)
                     lastDefaultOrderType = OrderType.None;

                  // Defaults load only when forced by loading, or when the type differs from the
                  // remembered one. The reset just above turns a symbol or direction change into
                  // that second case.
                  if (loadFromLeg || lastDefaultOrderType != orderType)
                     {
                     //different orderType (up to now) has been selected - load defaults per new type as applicable
                     switch (orderType)
                        {
                        case OrderType.None:
                        case OrderType.Market:
                        case OrderType.Cancel: // not expected for these, but just in case
                        case OrderType.Cancel_Replace: // not expected for these, but just in case
                           {
                           }
                           break;
                        case OrderType.Limit:
                        case OrderType.LimitPlus:
                        case OrderType.LimitMinus:
                           {
                           // Moving between the three limit variants keeps the price already
                           // entered. Defaults load only when coming from another kind of type.
                           if (lastDefaultOrderType != OrderType.Limit && lastDefaultOrderType != OrderType.LimitPlus && lastDefaultOrderType != OrderType.LimitMinus)
                              setLmt = true;
                           }
                           break;
                        case OrderType.StopMarket:
                           {
                           // StopMarket and StopLimit both keep the stop in the first price, so
                           // switching between them keeps the entered stop.
                           if (lastDefaultOrderType != OrderType.StopLimit)
                              setStp = true;
                           }
                           break;
                        case OrderType.StopLimit:
                           {
                           // A stop-limit always reloads its second (limit) price. The stop itself
                           // reloads only when the previous type was not StopMarket.
                           setTStopSusp = true;
                           if (lastDefaultOrderType != OrderType.StopMarket)
                              setStp = true;
                           }
                           break;
                        case OrderType.OneTrigger:
                        case OrderType.OnePartial:
                        case OrderType.TStop:
                        case OrderType.TStopTick:
                        case OrderType.TStopLimit:
                           {
                           // The offset-based types always recompute their first price whenever
                           // this branch is reached.
                           setTStpLimit = true;
                           }
                           break;
                        }
                     }

                  if (setLmt || setStp || setTStpLimit || setTStopSusp)
                     {
                     // The side decides whether the high or the low bracket default applies. A
                     // reversed leg uses the opposite side, except when loading, where prices come
                     // from the leg itself.
                     bool sideIsBuy = mainLegIsBuy;
                     if (reverseAction && !loadFromLeg)
                        sideIsBuy = !sideIsBuy;

                     // The base price comes from the peg's main price field. If that is zero, it
                     // falls back to the ticket's last quote (only when the parent is a
                     // TradeTicketUC) and then to the symbol's last price. It stays 0 if all of
                     // these are missing.
                     decimal mainOrderPrice = 0;
                     if (pricePeg1.PegMainPriceField != null)
                        mainOrderPrice = (decimal)pricePeg1.PegMainPriceField.Value;

                        //main order price is sometimes not ready - use symbol last as backup
                        if (mainOrderPrice == 0)
                           {
                           if (Parent is TradeTicketUC)
                              mainOrderPrice = (decimal)(Parent as TradeTicketUC).TradeParent.QuoteLast;
                           if (mainOrderPrice == 0 && !string.IsNullOrWhiteSpace(leg.Symbol))
                              mainOrderPrice = (decimal)(SData.Current.FindSymbolItem(leg.Symbol, true)?.Last ?? 0);
                        }

                     // Only the offset-type branches below set this. It is applied to numPrice1
                     // once, after the value is written.
                     bool isPercentMode = false;

                     // Loading branch: values and entry modes come from the leg's stored price
                     // types, not from the account defaults.
                     if (loadFromLeg)
                        {
                        if (setLmt)
                           {
                           //limit leg price
                           switch (leg.LimitPriceType)
                              {
                              case OrderPriceType.None:
                                 break;
                              case OrderPriceType.OffsetPercent:
                                 {
                                 numPrice1.SetEntryModePercent(false, false);
                                 numPrice1.Value = leg.LimitPrice;
                                 }
                                 break;
                              case OrderPriceType.OffsetPoints:
                                 {
                                 numPrice1.SetEntryModePercent(true, true);
                                 numPrice1.Value = leg.LimitPrice / 100;
                                 }
                                 break;
                              case OrderPriceType.Pegged: // not expected for limit legs here, but just in case
                                 break;
                              default:
                                 {
                                 numPrice1.SetEntryModePercent(false, false);
                                 numPrice1.Value = leg.LimitPrice;
                                 }
                                 break;
                              }
                           }

                        if (setStp)
                           {
                           //stop leg price
                           switch (leg.StopPriceType)
                              {
                              case OrderPriceType.OffsetPercent:
                                 {
                                 numPrice1.SetEntryModePercent(false, false);
                                 numPrice1.Value = leg.StopPrice;
                                 }
                                 break;
                              case OrderPriceType.OffsetPoints:
                                 {
                                 numPrice1.SetEntryModePercent(true, false);
                                 numPrice1.Value = leg.StopPrice / 100;
                                 }
                                 break;
                              case OrderPriceType.Pegged: // not expected for limit legs here, but just in case
                                 break;
                              default:
                                 {
                                 numPrice1.SetEntryModePercent(false, false);
                                 numPrice1.Value = leg.StopPrice;
                                 }
                                 break;
                              }
                           }

                        //stop-limit
                        if (setTStopSusp)
                           {
                           //limit
                           switch (leg.LimitPriceType)
                              {
                              // The limit of a stop-limit goes into the second price, with the
                              // same pairing as above.
                              case OrderPriceType.None:
                                 break;
                              case OrderPriceType.OffsetPercent:
                                 numPrice2.SetEntryModePercent(false, false);
                                 numPrice2.Value = leg.LimitPrice;
                                 break;
                              case OrderPriceType.OffsetPoints:
                                 numPrice2.SetEntryModePercent(true, true);
                                 numPrice2.Value = leg.LimitPrice / 100;
                                 break;
                              case OrderPriceType.Pegged:
                                 break;
                              default:
                                 numPrice2.SetEntryModePercent(false, false);
                                 numPrice2.Value = leg.LimitPrice;
                                 break;
                              }
                           }

                        if (setTStpLimit)
                           {
                           // TStop is stored multiplied by 100, so it is divided here and shown in
                           // percent mode. For example, a stored 250 shows as 2.5. TStopTick steps
                           // by whole ticks, and TStopLimit also restores its limit offset into
                           // the second price.
                           switch (orderType)
                              {
                              case OrderType.OneTrigger:
                              case OrderType.OnePartial:
                                 numPrice1.Value = leg.StopPrice;
                                 break;
                              case OrderType.TStop:
                                 numPrice1.Value = leg.StopPrice / 100;
                                 isPercentMode = true;
                                 break;
                              case OrderType.TStopTick:
                                 numPrice1.Value = leg.StopPrice;
                                 numPrice1.SetCustomIncrement(1);
                                 break;
                              case OrderType.TStopLimit:
                                 numPrice1.Value = leg.StopPrice;
                                 switch (leg.LimitPriceType)
                                    {
                                    case OrderPriceType.OffsetPoints:
                                       numPrice2.SetEntryModePercent(true, true);
                                       numPrice2.Value = leg.LimitPrice / 100;
                                       break;
                                    case OrderPriceType.OffsetPercent:
                                    default:
                                       numPrice2.SetEntryModePercent(false, false);
                                       numPrice2.Value = leg.LimitPrice;
                                       break;
                                    }
                                 break;
                              }
                           // The single-argument overload switches percent mode on only for TStop.
                           // Every other type in this group ends up in non-percent mode.
                           numPrice1.SetEntryModePercent(isPercentMode);
                           }
                        }
                     else
                        {
                        // The offset style (plain offset or point offset) for each bracket side is
                        // chosen by the account for this base price.
                        var tsLowOffsetType = Parent.Account.GetBracketDefaultLowOffsetType(mainOrderPrice);
                        var tsHighOffsetType = Parent.Account.GetBracketDefaultHighOffsetType(mainOrderPrice);

                        //defaults for peg 1 - use shortcut vals if available
                        decimal tsLow = Parent.Account.GetBracketDefaultLow(null, leg.Symbol, mainOrderPrice, Parent.CurrentMinTickSize);
                        decimal tsHigh = Parent.Account.GetBracketDefaultHigh(null, leg.Symbol, mainOrderPrice, Parent.CurrentMinTickSize);

                        if (setLmt)
                           {
                           //limit leg price
                           if (sideIsBuy)
                              {
                              switch (tsLowOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice1.SetEntryModePercent(false, false);
                                    numPrice1.Value = (-1M * Parent.Account.TA_PRICE_BracketLow);
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice1.SetEntryModePercent(true, true);
                                    numPrice1.Value = (-1M * Parent.Account.TA_PRICE_BracketLowPT / 100);
                                    break;
                                 }
                              }
                           else
                              {
                              switch (tsHighOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice1.SetEntryModePercent(false, false);
                                    numPrice1.Value = Parent.Account.TA_PRICE_BracketHigh;
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice1.SetEntryModePercent(true, false);
                                    numPrice1.Value = Parent.Account.TA_PRICE_BracketHighPT / 100;
                                    break;
                                 }
                              }
                           }

                        if (setStp)
                           {
                           //stop leg price
                           if (sideIsBuy)
                              {
                              switch (tsHighOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice1.SetEntryModePercent(false, false);
                                    numPrice1.Value = Parent.Account.TA_PRICE_BracketHigh;
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice1.SetEntryModePercent(true, false);
                                    numPrice1.Value = Parent.Account.TA_PRICE_BracketHighPT / 100;
                                    break;
                                 }
                              }
                           else
                              {
                              switch (tsLowOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice1.SetEntryModePercent(false, false);
                                    numPrice1.Value = (-1M * Parent.Account.TA_PRICE_BracketLow);
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice1.SetEntryModePercent(true, false);
                                    numPrice1.Value = (-1M * Parent.Account.TA_PRICE_BracketLowPT / 100);
                                    break;
                                 default:
                                    break;
                                 }
                              }
                           }

                        //stop-limit
                        if (setTStopSusp)
                           {
                           // The second price of a stop-limit follows the same side rule as the
                           // stop in the first price.
                           if (sideIsBuy)
                              {
                              switch (tsHighOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice2.SetEntryModePercent(false, false);
                                    numPrice2.Value = Parent.Account.TA_PRICE_BracketHigh;
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice2.SetEntryModePercent(true, false);
                                    numPrice2.Value = Parent.Account.TA_PRICE_BracketHighPT / 100;
                                    break;
                                 }
                              }
                           else
                              {
                              switch (tsLowOffsetType)
                                 {
                                 case PricePegMode.Offset:
                                    numPrice2.SetEntryModePercent(false, false);
                                    numPrice2.Value = (-1M * Parent.Account.TA_PRICE_BracketLow);
                                    break;
                                 case PricePegMode.OffsetPT:
                                    numPrice2.SetEntryModePercent(true, false);
                                    numPrice2.Value = (-1M * Parent.Account.TA_PRICE_BracketLowPT / 100);
                                    break;
                                 default:
                                    break;
                                 }
                              }
                           }

                        if (setTStpLimit)
                           {
                           // delta is the distance from the base price to the default bracket
                           // price on the leg's side. For example, with a base of 100 and tsHigh
                           // of 102 on a buy, delta is 2. OneTrigger and OnePartial show 2. TStop
                           // shows 2/100 = 0.02 (through MTTruncate to 4 places) in percent mode.
                           // With a tick of 0.01, TStopTick shows 200.
                           decimal priceTarget = sideIsBuy ? tsHigh : tsLow;
                           decimal delta = Math.Abs(mainOrderPrice - priceTarget);
                           switch (orderType)
                              {
                              case OrderType.OneTrigger:
                              case OrderType.OnePartial:
                                 numPrice1.Value = delta;
                                 break;
                              case OrderType.TStop:
                                 // A zero base price would divide by zero, so TStop keeps its
                                 // previous value in that case.
                                 if (mainOrderPrice != 0)
                                    {
                                    numPrice1.Value = MTUtil.MTTruncate(delta / mainOrderPrice, 4);
                                    isPercentMode = true;
                                    }
                                 break;
                              case OrderType.TStopTick:
                                 if (Parent.CurrentMinTickSize != 0)
                                    numPrice1.Value = (long)(delta / Parent.CurrentMinTickSize);
                                 numPrice1.SetCustomIncrement(1);
                                 break;
                              case OrderType.TStopLimit:
                                 // For TStopLimit, the first price is recomputed only when the leg
                                 // already holds a point-type limit. The ratio is then divided by
                                 // 100 again, so the example above would give 0.0002.
                                 if (leg.LimitPriceType == OrderPriceType.OffsetPoints)
                                    {
                                    isPercentMode = true;
                                    if (mainOrderPrice != 0)
                                       numPrice1.Value = (MTUtil.MTTruncate(delta / mainOrderPrice, 4) / 100);
                                    }
                                 break;
                              }
                           numPrice1.SetEntryModePercent(isPercentMode);
                           }
                        }
                     }
                  else if (!loadFromLeg && lastMainActionIsBuy != mainLegIsBuy)
                     {
                     //just need to flip sign associated with main action
                     switch (orderType)
                        {
                        // Reached when no defaults reload but the main leg changed side. The
                        // entered offsets are negated to mirror them, so 0.5 becomes -0.5. Other
                        // types keep their values.
                        case OrderType.Limit:
                        case OrderType.LimitPlus:
                        case OrderType.LimitMinus:
                           numPrice1.Value = -Convert.ToDecimal(numPrice1.Value);
                           break;
                        case OrderType.StopMarket:
                           numPrice1.Value = -Convert.ToDecimal(numPrice1.Value);
                           break;
                        case OrderType.StopLimit:
                           numPrice1.Value = -Convert.ToDecimal(numPrice1.Value);
                           numPrice2.Value = -Convert.ToDecimal(numPrice2.Value);
                           break;
                        }
                     }

                  //remember these values
                  lastDefaultSymbol = mainLeg.Symbol;
                  // The state that the next Show compares against to decide between reloading,
                  // flipping signs or leaving values alone.
                  lastDefaultOrderType = orderType;
                  lastDefaultActionIsReverse = reverseAction;
                  lastMainActionIsBuy = mainLegIsBuy;

                  // Both pegs recompute their prices so the shown values reflect the offsets just
                  // set.
                  pricePeg1.UpdatePrice();
                  pricePeg2.UpdatePrice();
                  }
               }
            else
               {
               // An unchecked leg hides both price rows, along with the controls hidden above.
               ShowPrice1(false);
               ShowPrice2(false);
               }
            }
         catch (Exception e)
            {
            // Errors are logged and swallowed, so any control updates made before the failure
            // remain.
            MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, e, null);
            }
         }

      /// <summary>
      /// Clears the value caption only when the row goes from hidden to shown, so a stale value is
      /// not displayed. Caption, value label and input box always share one visibility.
      /// </summary>
      void ShowPrice1(bool value)
         {
         if (value && !labelValue1.Visible)
            {
            labelValue1.Text = null;
            }
         labelPrice1.Visible = labelValue1.Visible = numPrice1.Visible = value;
         }

      /// <summary>
      /// Same as ShowPrice1, for the second price row.
      /// </summary>
      void ShowPrice2(bool value)
         {
         if (value && (!labelValue2.Visible))
            {
            labelValue2.Text = null;
            }
         labelPrice2.Visible = labelValue2.Visible = numPrice2.Visible = value;
         }

      /// <summary>
      /// Null whenever Parent is null. NumPrice_EntryModeChanged checks this before using the
      /// account's spin lists.
      /// </summary>
      TradeAccount AccountPrefs { get { return Parent?.Account; } }

      /// <summary>
      /// Fills the passed leg in place and returns the same object. Both prices are first reset to
      /// 0, so types without prices send 0. With useOffsets, peg prices are written as offset
      /// amounts tagged with a price type. Without it, they are written as absolute peg prices.
      /// </summary>
      public TradeLeg GetLeg(TradeLeg leg, bool useOffsets, OrderAction mainOrderAction)
         {
         leg.OrderType = GetOrderType();
         leg.LimitPrice = 0;
         leg.StopPrice = 0;
         switch (leg.OrderType)
            {
            case OrderType.None:
            case OrderType.Market:
            case OrderType.Goodtil_Date:
            case OrderType.Cancel: // not expected for these, but just in case
            case OrderType.Cancel_Replace: // not expected for these, but just in case
               {
               //default price is 0
               }
               break;
            case OrderType.Limit:
            case OrderType.LimitPlus:
            case OrderType.LimitMinus:
               {
               if (useOffsets)
                  {
                  leg.LimitPrice = pricePeg1.PegOffsetAmount.ToDecimal();
                  // Percent entry mode is recorded as OffsetPoints and the other mode as
                  // OffsetPercent. Show maps these back to the same modes when loading.
                  if (numPrice1.EntryModePercent)
                     leg.LimitPriceType = OrderPriceType.OffsetPoints;
                  else
                     leg.LimitPriceType = OrderPriceType.OffsetPercent;
                  }
               else
                  leg.LimitPrice = pricePeg1.CurrentPegPrice.ToDecimal();
               }
               break;
            case OrderType.StopMarket:
               {
               if (useOffsets)
                  {
                  leg.StopPrice = pricePeg1.PegOffsetAmount.ToDecimal();
                  if (numPrice1.EntryModePercent)
                     leg.StopPriceType = OrderPriceType.OffsetPoints;
                  else
                     leg.StopPriceType = OrderPriceType.OffsetPercent;
                  }
               else
                  leg.StopPrice = pricePeg1.CurrentPegPrice.ToDecimal();
               }
               break;
            case OrderType.OneTrigger:
            case OrderType.OnePartial:
            case OrderType.TStopTick:
               {
               // Uses the typed text rather than the peg. The fallback is leg.StopPrice, which was
               // just set to 0, so unreadable text sends 0.
               leg.StopPrice = numEditGetValue(numPrice1, leg.StopPrice);
               if (numPrice1.EntryModePercent)
                  leg.StopPriceType = OrderPriceType.OffsetPoints;
               else
                  leg.StopPriceType = OrderPriceType.OffsetPercent;
               }
               break;
            case OrderType.TStopLimit:
               {
               leg.StopPrice = numEditGetValue(numPrice1, leg.StopPrice);
               if (numPrice1.EntryModePercent)
                  leg.StopPriceType = OrderPriceType.OffsetPoints;
               else
                  leg.StopPriceType = OrderPriceType.OffsetPercent;
               // The limit offset always comes from the second peg's offset amount, whatever
               // useOffsets says.
               leg.LimitPrice = pricePeg2.PegOffsetAmount.ToDecimal();
               if (numPrice2.EntryModePercent)
                  leg.LimitPriceType = OrderPriceType.OffsetPoints;
               else
                  leg.LimitPriceType = OrderPriceType.OffsetPercent;
               }
               break;
            case OrderType.TStop:
               {
               // The typed value is divided by 100 in percent mode and then multiplied back. For
               // example, text "2.5%" in percent mode gives 0.025 and is stored as 2.5. No price
               // type is set for this case.
               leg.StopPrice = numEditGetValue(numPrice1, leg.StopPrice) * 100;
               }
               break;
            case OrderType.StopLimit:
            // Both prices come from the two pegs, as offsets or as absolute prices depending on
            // useOffsets.
            case OrderType.TStop_LOC:
               {
               if (useOffsets)
                  {
                  leg.StopPrice = pricePeg1.PegOffsetAmount.ToDecimal();
                  leg.LimitPrice = pricePeg2.PegOffsetAmount.ToDecimal();
                  if (numPrice1.EntryModePercent)
                     leg.StopPriceType = OrderPriceType.OffsetPoints;
                  else
                     leg.StopPriceType = OrderPriceType.OffsetPercent;
                  if (numPrice2.EntryModePercent)
                     leg.LimitPriceType = OrderPriceType.OffsetPoints;
                  else
                     leg.LimitPriceType = OrderPriceType.OffsetPercent;
                  }
               else
                  {
                  leg.StopPrice = pricePeg1.CurrentPegPrice.ToDecimal();
                  leg.LimitPrice = pricePeg2.CurrentPegPrice.ToDecimal();
                  }
               }
               break;
            // LOC writes no prices, so both stay 0.
            case OrderType.LOC:
               {
               //supported on order entry side, but probably not with conditioal order setup...
               }
               break;
            default:
               break;
            }

         // The main action picks the action family, and the combo picks the side within it. For
         // example, a Short main order with index 0 selected gives Cover. Actions not listed leave
         // leg.Action unchanged.
         switch (mainOrderAction)
            {
            case OrderAction.Buy:
            case OrderAction.Sell:
               leg.Action = cmbActionIsBuy ? OrderAction.Buy : OrderAction.Sell;
               break;
            case OrderAction.Short:
            case OrderAction.Cover:
               leg.Action = cmbActionIsBuy ? OrderAction.Cover : OrderAction.Short;
               break;
            case OrderAction.BuyOpen:
            case OrderAction.SellOpen:
               leg.Action = cmbActionIsBuy ? OrderAction.BuyOpen : OrderAction.SellOpen;
               break;
            case OrderAction.BuyClose:
            case OrderAction.SellClose:
               leg.Action = cmbActionIsBuy ? OrderAction.BuyClose : OrderAction.SellClose;
               break;
            default:
               break;
            }

         return leg;
         }

      /// <summary>
      /// Returns false without changing anything if the combo has fewer than two entries. Index 0
      /// is the buy side and index 1 the sell side. For example, a Sell main action with reverse
      /// true selects index 0.
      /// </summary>
      public bool SetAction(OrderAction mainAction, bool reverse)
         {
         if (cmbAction.ListCount < 2)
            return false;
         if ((mainAction & (OrderAction.Buy | OrderAction.Cover | OrderAction.BuyOpen | OrderAction.BuyClose)) != 0)
            {
            if (reverse)
               cmbAction.SelectedIndex = 1;
            else
               cmbAction.SelectedIndex = 0;
            }
         else
            {
            if (reverse)
               cmbAction.SelectedIndex = 0;
            else
               cmbAction.SelectedIndex = 1;
            }
         return true;
         }

      /// <summary>
      /// Relies on PopulatePlusAction placing Buy first. Any other index, including no selection
      /// (-1), counts as sell.
      /// </summary>
      public bool cmbActionIsBuy => cmbAction.SelectedIndex == 0;

      /// <summary>
      /// Maps the combo's display text back to an enum value. Text that matches no OrderType gives
      /// None.
      /// </summary>
      public OrderType GetOrderType()
         {
         OrderType result = OrderType.None;
         var enumValue = EnumUtil.GetStringEnum(typeof(OrderType), cmbOrderType.Text);
         if (enumValue is OrderType type)
            result = type;
         return result;
         }

      /// <summary>
      /// Selects the first row whose column-0 text equals the type's description. Returns false and
      /// keeps the current selection when no row matches.
      /// </summary>
      public bool SetOrderType(OrderType value)
         {
         string description = MTTradeUtil.GetOrderTypeDesc(value);
         var itemCount = cmbOrderType.ListCount;
         for (int i = 0; i < itemCount; i++)
            {
            if (description == cmbOrderType.GetItemText(i, 0))
               {
               cmbOrderType.SelectedIndex = i;
               return true;
               }
            }
         return false;
         }

      /// <summary>
      /// Both pegs always share the same tick size.
      /// </summary>
      public void SetMinTickSize(decimal value)
         {
         pricePeg1.MinTickSize = value;
         pricePeg2.MinTickSize = value;
         }

      /// <summary>
      /// Strips every percent sign and parses the text with decimal.TryParse, then divides by 100
      /// in percent mode. For example, "1.5%" gives 0.015. A parse failure or any exception returns
      /// defaultValue, not the 0 that TryParse leaves in result.
      /// </summary>
      decimal numEditGetValue(MTNumericEdit control, decimal defaultValue)
         {
         decimal result = defaultValue;
         try
            {
            var text = control.Text;
            if (text != null)
               text = text.Replace("%", "");
            if (decimal.TryParse(text, out result))
               {
               if (control.EntryModePercent)
                  result = result / 100;
               return result;
               }
            }
         catch (Exception)
            {

            }
         return defaultValue;
         }

      /// <summary>
      /// Buy must be item 0 and Sell item 1, because cmbActionIsBuy and SetAction depend on that
      /// order. Each AddItem is followed by its color in RowColors, keeping the two lists parallel.
      /// </summary>
      public static void PopulatePlusAction(MTThemedComboBox control)
         {
         control.ClearItems();
         control.AddItem(OrderAction.Buy.ToString());
         control.RowColors.Add(MTThemes.GetColor(Theme_Color.TradingBuy));
         control.AddItem(OrderAction.Sell.ToString());
         control.RowColors.Add(MTThemes.GetColor(Theme_Color.TradingSell));
         control.SelectedIndex = 0;
         control.ColumnWidth = control.Width;
         }
      /// <summary>
      /// These controls belong to the parent form and are handed over in the constructor. They can
      /// only be set there.
      /// </summary>
      public C1CheckBox cbSelection { get; private set; }

      public C1Label labelAction { get; private set; }
      public C1Combo cmbAction { get; private set; }

      public C1Label labelOrderType { get; private set; }
      public C1Combo cmbOrderType { get; private set; }

      public C1Label labelPrice1 { get; private set; }
      public MTNumericEdit numPrice1 { get; private set; }
      public PricePegButton pricePeg1 { get; private set; }
      public C1Label labelValue1 { get; private set; }

      public C1Label labelPrice2 { get; private set; }
      public MTNumericEdit numPrice2 { get; private set; }
      public PricePegButton pricePeg2 { get; private set; }
      public C1Label labelValue2 { get; private set; }

      /// <summary>
      /// Supplies the current order, the account preferences and the tick size. Show and GetLeg
      /// assume it is set.
      /// </summary>
      private IConditionalLegControlsParent Parent = null;

      /// <summary>
      /// The leg index that Show uses with CurrentOrder.GetLeg when it is called without a leg.
      /// </summary>
      public int legID = 0;

      /// <summary>
      /// Initializes a new instance of the <see cref="ConditionalLegControls"/> class.
      /// This is a group of UI controls and some methods which act on them to simplify the
      /// interface, normally done on the TradeTicketUC
      /// </summary>
      /// <param name="parent"></param>
      /// <param name="ID"></param>
      /// <param name="_cbSelection">The cb selection.</param>
      /// <param name="_labelAction">The label action.</param>
      /// <param name="_cmbAction">The CMB action.</param>
      /// <param name="_labelOrderType">Type of the label order.</param>
      /// <param name="_cmbOrderType">Type of the CMB order.</param>
      /// <param name="_labelPrice1">The label price1.</param>
      /// <param name="_numPrice1">The number price1.</param>
      /// <param name="_pricePeg1">The price peg1.</param>
      /// <param name="_labelValue1">The label value1.</param>
      /// <param name="_labelPrice2">The label price2.</param>
      /// <param name="_numPrice2">The number price2.</param>
      /// <param name="_pricePeg2">The price peg2.</param>
      /// <param name="_labelValue2">The label value2.</param>
      public ConditionalLegControls(IConditionalLegControlsParent parent, int ID,
                                    C1CheckBox _cbSelection, C1Label _labelAction, C1Combo _cmbAction,
                                    C1Label _labelOrderType, C1Combo _cmbOrderType,
                                    C1Label _labelPrice1, MTNumericEdit _numPrice1, PricePegButton _pricePeg1, C1Label _labelValue1,
                                    C1Label _labelPrice2, MTNumericEdit _numPrice2, PricePegButton _pricePeg2, C1Label _labelValue2)
         {
         Parent = parent;
         cbSelection = _cbSelection;
         labelAction = _labelAction;
         cmbAction = _cmbAction;
         labelOrderType = _labelOrderType;
         cmbOrderType = _cmbOrderType;

         labelPrice1 = _labelPrice1;
         numPrice1 = _numPrice1;
         pricePeg1 = _pricePeg1;
         labelValue1 = _labelValue1;

         labelPrice2 = _labelPrice2;
         numPrice2 = _numPrice2;
         pricePeg2 = _pricePeg2;
         labelValue2 = _labelValue2;

         // Both price boxes start in offset mode. Each box's mode change reselects its spin
         // increments through NumPrice_EntryModeChanged.
         numPrice1.SetEntryModeOffset(true);
         numPrice2.SetEntryModeOffset(true);
         numPrice1.EntryModeChanged += NumPrice_EntryModeChanged;
         numPrice2.EntryModeChanged += NumPrice_EntryModeChanged;
         // The increment logic asks this callback for the main order price as its base.
         numPrice1.GetIncrementBaseOffset = _getIncrementBaseOffset;
         numPrice2.GetIncrementBaseOffset = _getIncrementBaseOffset;
         // Recolors the action editor whenever the selection text changes, so buy and sell are
         // told apart by color.
         cmbAction.TextChanged += cmbAction_TextChanged;
         cmbAction.FetchRowStyle += cmbAction_FetchRowStyle;
         }

      /// <summary>
      /// The editor text takes the theme's buy or sell color, according to the selected side.
      /// </summary>
      private void cmbAction_TextChanged(object sender, EventArgs e)
         {
         if (cmbActionIsBuy)
            cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.TradingBuy);
         else
            cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.TradingSell);
         }

      /// <summary>
      /// Picks the row color from the currently selected side, using the same theme colors as the
      /// editor.
      /// </summary>
      private void cmbAction_FetchRowStyle(object sender, C1.Win.C1List.FetchRowStyleEventArgs e)
         {
         if (cmbActionIsBuy)
            e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.TradingBuy);
         else
            e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.TradingSell);
         }

      /// <summary>
      /// Uses the same base-price lookup as Show, but without the symbol's last price as a final
      /// fallback. It returns 0 when neither source has a price.
      /// </summary>
      decimal _getIncrementBaseOffset()
         {
         decimal mainOrderPrice = 0;
         if (pricePeg1.PegMainPriceField != null)
            mainOrderPrice = (decimal)pricePeg1.PegMainPriceField.Value;

         //main order price is sometimes not ready - use symbol last as backup
         if (mainOrderPrice == 0)
            {
            if (Parent is TradeTicketUC)
               mainOrderPrice = (decimal)(Parent as TradeTicketUC).TradeParent.QuoteLast;
            }
         return mainOrderPrice;
         }

      /// <summary>
      /// Percent mode uses the default percent steps. Otherwise the account's price steps are used,
      /// and its price and quantity step lists are first filled if they are missing or empty. When
      /// AccountPrefs is null, nothing changes.
      /// </summary>
      private void NumPrice_EntryModeChanged(object sender, EventArgs e)
         {
         var control = sender as MTNumericEdit;
         if (control.EntryModePercent)
            control.SetCustomIncrements(DEFAULT_PERCENT_Spins);
         else
            {
            if (AccountPrefs != null)
               {
               if (AccountPrefs.TA_PRICE_Spins == null || AccountPrefs.TA_PRICE_Spins.Count == 0)
                  AccountPrefs.InitPriceSpins();
               if (AccountPrefs.TA_QTY_Spins == null || AccountPrefs.TA_QTY_Spins.Count == 0)
                  AccountPrefs.InitQTYSpins();

               if (control == numPrice2)
                  control.SetCustomIncrements(AccountPrefs.TA_PRICE_Spins);
               else
                  {
                  // A tick-count first price steps by exactly 1 instead of price increments.
                  if (GetOrderType() == OrderType.TStopTick)
                     control.SetCustomIncrement(1);
                  else
                     control.SetCustomIncrements(AccountPrefs.TA_PRICE_Spins);
                  }
               }
            }
         }
      }
   }
