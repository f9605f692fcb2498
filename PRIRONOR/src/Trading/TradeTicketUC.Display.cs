/*
 * Lays out the trade ticket from its current order, ticket settings and account preferences:
 * button colors, number and date formats, price pegs, dropdown contents, conditional legs and the
 * option chain button. LayoutTicket is the central path. It defers when the parent has paused
 * layout. Otherwise it pauses the parent's settings cache, decides the peg modes from the account
 * flags and the update-type bits, repopulates the dropdowns, copies quantity, TIF date and symbol
 * from the first leg, and rebuilds conditional leg controls. The account event handlers move the
 * settings-change subscription to the new account's parent and post a reload of user preferences
 * onto the UI thread. PopulateAction and PopulateOrderType filter enum values by bit masks and
 * select the entry matching the first leg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1List;
using PRIRONOR;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Threading;

namespace PRIRONOR.Trading
{
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        /// <summary>
        /// Applies the stored color fields to the Buy, Sell, Short, Cover and Submit buttons,
        /// always with black text. It also picks the option chain icon to match the ribbon's
        /// brighten setting.
        /// </summary>
        public override void SetColorTradeButtons()
        {
            // don't let theme setting override account user settings
            btBuy.BackColor = _colorBuy;
            btBuy.ForeColor = Color.Black;

            btSell.BackColor = _colorSell;
            btSell.ForeColor = Color.Black;

            btShort.BackColor = _colorShort;
            btShort.ForeColor = Color.Black;

            btCover.BackColor = _colorCover;
            btCover.ForeColor = Color.Black;

            // The Submit button has no System Visual style, so it is not affected by changing the theme
            btSubmit.VisualStyle = C1.Win.C1Input.VisualStyle.Custom;
            btSubmit.BackColor = _colorSubmit;
            btSubmit.ForeColor = Color.Black;

            // When brightening is on, the black pixels of the chain icon are recolored white;
            // otherwise the resource image is used unchanged.
            if (RegWin.MTRibbonForm.ShouldBrightenImage)
                btOptionChain.Image = Properties.Resources.ChainSmall.ChangeColor(Color.Black, Color.White);
            else
                btOptionChain.Image = Properties.Resources.ChainSmall;
        }

        #region Display formatting
        /// <summary>
        /// Reads the short date pattern from the current thread's culture, so the TIF date picker
        /// follows the user's locale. It then gives the same price format to the main price inputs
        /// and all four leg price inputs. Any exception is logged and not rethrown, so controls
        /// after the failing step keep their previous formats.
        /// </summary>
        public override void UpdateDisplayFormats()
        {
            try
            {
                System.Globalization.DateTimeFormatInfo dfi = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
                dateTIFDate.CustomFormat = dfi.ShortDatePattern;

                // With this pattern 1234.5 shows as "1,234.5" and 0 shows as "0": up to eight
                // decimals are kept and trailing zeros are dropped.
                numQTY.CustomFormat = "#,###,###,###,##0.########";  // allowing for fractional shares for crypto site

                // With no TradeParent the ticket is treated as not crypto and gets the standard
                // price format.
                bool isCrypto = (TradeParent != null && (TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite));
                if (isCrypto)
                    this.priceFormat = MTSettings.PriceCryptoFormat;
                else
                    this.priceFormat = MTSettings.PriceFormat;
                numPrice1.CustomFormat = this.priceFormat;
                numPrice2.CustomFormat = this.priceFormat;

                numLeg1Price1.CustomFormat = this.priceFormat;
                numLeg1Price2.CustomFormat = this.priceFormat;
                numLeg2Price1.CustomFormat = this.priceFormat;
                numLeg2Price2.CustomFormat = this.priceFormat;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }

        }
        #endregion

        #region Controls
        // Turn off the price pegging
        public override void TurnOffPricePeg()
        {
            // Both peg buttons are cleared only when account pegging is off; with no parent or no
            // account, pegging counts as off and the pegs are cleared.
            bool pegging = false;
            if (TradeParent != null)
            {
                TradeAccount account = TradeParent.Account;
                pegging = account != null && account.TA_PRICE_Peg;
            }

            if (!pegging)
            {
                pricePeg1.PegMode = PricePegMode.None;
                pricePeg2.PegMode = PricePegMode.None;
            }
        }
        /// <summary>
        /// Reports pricePeg1's mode only; pricePeg2 is not consulted.
        /// </summary>
        public override PricePegMode GetLimitPricePegMode()
        {
            return pricePeg1.PegMode;
        }
        #endregion

        #region Save/Update Orders
        // called when, after we update the order spec from this ticket, we find
        // that we need to also save misc leg parameters that aren't
        // on our ticket, such as the estimate price and peg price
        internal override bool UpdateSavedOrder(MTHotkeyRec rec)
        {
            // Follows the saved spec's Command.Order.Legs array and handles at most three legs.
            // Leg 0 takes its expressions from pricePeg1/pricePeg2, leg 1 from pricePegPlus11/12,
            // and leg 2 from pricePegPlus21/22. A LimitPrice or StopPrice value is replaced only
            // when that key already exists and the matching button returns a non-null expression.
            // Keys are never added. The method returns true whether or not an exception was
            // logged.
            try
            {
                if (rec != null && rec.JSON != null)
                {
                    JObject JSON = rec.JSON;
                    string val;
                    // If Command, Order or Legs is missing, the indexer yields null, the next
                    // access throws, and the catch logs the error together with the original JSON.
                    JArray legs = (JArray)JSON["Command"]["Order"]["Legs"];
                    if (legs.Count > 0)
                    {
                        // An element that is not a JSON object becomes null here, and the
                        // ContainsKey call then throws into the logged catch.
                        JObject leg = legs[0] as JObject;
                        if (leg.ContainsKey("LimitPrice"))
                            if ((val = GetPegPriceExpression(pricePeg1)) != null)
                                leg["LimitPrice"] = val;
                        if (leg.ContainsKey("StopPrice"))
                            if ((val = GetPegPriceExpression(pricePeg2)) != null)
                                leg["StopPrice"] = val;
                    }
                    if (legs.Count > 1)
                    {
                        JObject leg1 = legs[1] as JObject;
                        if (leg1.ContainsKey("LimitPrice"))
                            if ((val = GetPegPriceExpression(pricePegPlus11)) != null)
                                leg1["LimitPrice"] = val;
                        if (leg1.ContainsKey("StopPrice"))
                            if ((val = GetPegPriceExpression(pricePegPlus12)) != null)
                                leg1["StopPrice"] = val;
                    }
                    if (legs.Count > 2)
                    {
                        JObject leg2 = legs[2] as JObject;
                        if (leg2.ContainsKey("LimitPrice"))
                            if ((val = GetPegPriceExpression(pricePegPlus21)) != null)
                                leg2["LimitPrice"] = val;
                        if (leg2.ContainsKey("StopPrice"))
                            if ((val = GetPegPriceExpression(pricePegPlus22)) != null)
                                leg2["StopPrice"] = val;
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "UpdateSavedOrder error. Orig JSON: " + rec.JSON.ToString(), null, ex);
            }
            return true;
        }
        #endregion

        #region Layout
        // This method is called by external methods to refresh the UI based on whatever options have changed.
        // callerInstance just tells if this is the main call
        public override void LayoutTicket(long callerInstance, bool TurnOFFPricePeg = false, OrderUpdateType updateType = OrderUpdateType.None)
        {
            // This trace, like the others in this method, is written only when logging level 10 is
            // enabled.
            if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket: START: {callerInstance} OLD PegMode={pricePeg1.PegMode}, TurnOFFPricePeg={TurnOFFPricePeg}, updateType={updateType}, CurrentOrder._lastUpdateType={CurrentOrder?._lastUpdateType}, InLayoutTicket={InLayoutTicket}");

            // See if the TradeTicket wants us to wait to update the layout,
            // for instance while it is making changes to the order or trade settings manually.
            if (TradeParent?.LayoutTicketPaused == true)
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket: SKIPPING - PAUSED: : OLD paused_UpdateType={TradeParent.paused_UpdateType}");
                // While layout is paused, the requested peg turn-off and update type are kept on
                // the parent for a later run. A non-None update type replaces any stored one
                // rather than being combined with it.
                if (TurnOFFPricePeg) TradeParent.paused_TurnOFFPricePeg = true;
                if (updateType != OrderUpdateType.None) TradeParent.paused_UpdateType = updateType;
                TradeParent.MissedLayoutTicket();
                return;
            }

            // From here on the finally block clears InLayoutTicket and resumes the settings cache,
            // including on the early returns just below.
            InLayoutTicket = true;
            TradeParent.PauseSettingsCache(true);   // pause reading the cached settings while we update this window.
            try
            {
                // skip if form is closed
                if (this.IsDisposed || (Parent is MTContentWindow && (Parent as MTContentWindow).IsClosed))
                    return;

                #region Update Display
                SetActionDisplayMode();               // dim or checkmark dropdown item as required

                // Without ticket settings the layout stops here; the finally block still undoes
                // the flag and the cache pause.
                MTTradeTicketSettings ts = CurrentTicketSettings;
                if (ts == null)
                    return;   // need an MTSymbol
                #endregion

                // An explicit update type from the caller wins; None falls back to the last update
                // type recorded on the order.
                OrderUpdateType paOrderUpdateType = CurrentOrder._lastUpdateType;
                if (updateType == OrderUpdateType.None)
                    updateType = paOrderUpdateType;

                TradeLeg leg = CurrentOrder.GetLeg(0);
                SetMinPriceIncrement(leg);   // set MinPriceIncrement from Symbol
                TradeAccount account = null;
                bool symPeg = false;   // used later to determine if the account price peg or the symbol data should apply
                bool keepPeg = false;
                if (TradeParent != null)
                {
                    account = TradeParent.Account;
                    if (!string.IsNullOrWhiteSpace(leg.Symbol))  // let's not do the price peg of last if there is no symbol (User shortcut order create)
                        symPeg = (account != null && account.TA_PRICE_Peg);
                    // keepPeg reflects the account's PegUnchanged flag; when set, a button that is
                    // already pegged keeps its mode and offset below.
                    keepPeg = (account != null && account.TA_PRICE_PegUnchanged);
                    if (symPeg)  // If the account has price pegging on, we turn off any turned on by global from symbol
                        TurnOFFPricePeg = false;
                }
                // This check runs after the account-peg branch has cleared TurnOFFPricePeg, so a
                // routing change turns the pegs off even when account pegging is on.
                if ((updateType & OrderUpdateType.Routing) == OrderUpdateType.Routing)
                    TurnOFFPricePeg = true;  // route change forces reset of price peg

                // Turning pegs off and applying the account peg exclude each other; when
                // TurnOFFPricePeg is true, the account peg branch is skipped.
                if (TurnOFFPricePeg)
                {
                    pricePeg1.PegMode = PricePegMode.None;
                    pricePeg2.PegMode = PricePegMode.None;
                }
                else if (symPeg)
                {
                    PricePegMode tempPPM;
                    PricePegOffsetType tempPOT;
                    double tempOffSet;

                    // The candidate peg starts as Last, with the account's offset-from-last
                    // converted to double; the side chosen below may change both.
                    tempPPM = PricePegMode.Last;
                    tempPOT = PricePegOffsetType.None;
                    tempOffSet = Convert.ToDouble(account.TA_PRICE_PegOffsetFromLast);

                    bool useBid = false, useAsk = false, useLast = false;
                    // Do we ever want to use bid or ask? Only on consentrated Update to Market Price action
                    if ((updateType & (OrderUpdateType.ActionTransitionToSell | OrderUpdateType.BidPrice)) == (OrderUpdateType.ActionTransitionToSell | OrderUpdateType.BidPrice)) useBid = true;
                    else if ((updateType & (OrderUpdateType.ActionTransitionToBuy | OrderUpdateType.AskPrice)) == (OrderUpdateType.ActionTransitionToBuy | OrderUpdateType.AskPrice)) useAsk = true;
                    else if ((updateType & (OrderUpdateType.ActionTransitionToLast | OrderUpdateType.LastPrice)) == (OrderUpdateType.ActionTransitionToLast | OrderUpdateType.LastPrice)) useLast = true;
                    else
                    {
                        // With no combined flags, the first leg's side decides: a sell uses the
                        // bid, a buy uses the ask, and otherwise any ActionTransition bit selects
                        // last. If none of these applies, all three flags stay false.
                        if (leg.IsSell)
                            useBid = true;
                        else if (leg.IsBuy)
                            useAsk = true;
                        else if ((updateType & OrderUpdateType.ActionTransition) > OrderUpdateType.None)
                            useLast = true;

                    }
                    // Worked example with an account offset of 0.05: bid gives Offset mode with
                    // Bid offset type and amount -0.05, ask gives Offset/Ask with +0.05, and last
                    // gives Offset/Last with +0.05. An offset of 0 gives plain Bid, Ask or Last
                    // mode with no offset type.
                    if (useBid)
                    {
                        if (tempOffSet == 0)
                        {
                            tempPPM = PricePegMode.Bid;
                        }
                        else
                        {
                            tempPPM = PricePegMode.Offset;
                            tempPOT = PricePegOffsetType.Bid;
                            // Only the bid side negates the offset, so the peg sits below the bid
                            // by the same distance that it sits above the ask or last.
                            tempOffSet *= -1.0;
                        }
                    }
                    else if (useAsk)
                    {
                        if (tempOffSet == 0)
                        {
                            tempPPM = PricePegMode.Ask;
                        }
                        else
                        {
                            tempPPM = PricePegMode.Offset;
                            tempPOT = PricePegOffsetType.Ask;
                        }
                    }
                    else
                    {
                        if (tempOffSet == 0)
                            tempPPM = PricePegMode.Last;
                        else
                        {
                            tempPPM = PricePegMode.Offset;
                            tempPOT = PricePegOffsetType.Last;
                        }
                    }

                    // Read before any peg change, so it reflects the mode that was in effect when
                    // this layout started.
                    bool isAlreadyPegged = (pricePeg1.PegMode != PricePegMode.None);

                    if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket: PRICE PEG: PegUnchanged={account?.TA_PRICE_PegUnchanged}, OLD PegMode={pricePeg1.PegMode}, NEW PegMode={tempPPM}, useBid={useBid}, useAsk={useAsk}, useLast={useLast}, isAlreadyPegged={isAlreadyPegged}");

                    // A new peg is applied when a side was chosen or nothing is pegged yet. If no
                    // side flag is set and pricePeg1 is already pegged, the existing peg stays.
                    if (useBid || useAsk || useLast || isAlreadyPegged == false)
                    {
                        // With keepPeg on, both buttons' offsets are written only if pricePeg1 is
                        // unpegged, while each button's mode is gated by that button's own current
                        // mode. Offsets are set before modes.
                        if (!keepPeg || (pricePeg1.PegMode == PricePegMode.None))
                        {
                            pricePeg1.PegOffsetType = tempPOT;
                            pricePeg1.PegOffsetAmount = tempOffSet;
                            pricePeg2.PegOffsetType = tempPOT;
                            pricePeg2.PegOffsetAmount = tempOffSet;
                        }
                        if (!keepPeg || (pricePeg1.PegMode == PricePegMode.None))
                            pricePeg1.PegMode = tempPPM;
                        if (!keepPeg || (pricePeg2.PegMode == PricePegMode.None))
                            pricePeg2.PegMode = tempPPM;
                    }
                }

                // show options chain button
                if (ShowOptionChain)
                {
                    // ShowOptionChain is evaluated from the current ticket settings on every
                    // layout; the visibility and the flag are kept equal.
                    btOptionChain.Visible = true;
                    ShowOptionChainButton = true;
                }
                else
                {
                    btOptionChain.Visible = false;
                    ShowOptionChainButton = false;
                }
                #region Populate Dropdowns
                // these are not dependent on pointers and should be set up each run
                PopulateAction();
                PopulateOrderType(cmbOrderType);
                // The TIF list is built around the first leg's current TIF value.
                PopulateTIF(leg.TIF);
                PopulateRoute();
                PopulateSpInst();
                #endregion
                // The conditional group is shown only when the ticket allows conditionals and the
                // settings name a conditional type other than None.
                bool useConditional = UseConditionals && ts.ConditionalType != OrderConditionalType.None;
                groupConditional.Visible = panelConditionals.Visible = useConditional;
                #region Conditional Handling
                // A TestStop update while conditionals are hidden turns them on through the
                // property setter, which runs _showConditionals(true). Otherwise the current state
                // is reapplied to the checkbox and the panels.
                if (useConditional && ((updateType & OrderUpdateType.TestStop) != OrderUpdateType.None) && !ShowConditionals)
                {
                    cbShowConditional.Checked = ShowConditionals = true;
                }
                else
                {
                    cbShowConditional.Checked = ShowConditionals;
                    _showConditionals(ShowConditionals);
                }
                #endregion
                if (leg != null)
                {
                    // Quantity
                    if (leg.Quantity > 0M || string.IsNullOrWhiteSpace(leg.Symbol))
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket (QTY CHANGING): Symbol={leg.Symbol} numQTY.Value={numQTY.Value}, leg.Quantity={leg.Quantity}");
                        bool isCrypto = (TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite);
                        if (!isCrypto)
                            leg.Quantity = MTUtil.MTTruncate(leg.Quantity);
                        numQTY.Value = leg.Quantity;
                    }
                    else
                        leg.Quantity = Numeric_ValueChanged(numQTY, leg.Quantity);
                    // The allowed TIF range runs from the synced current date up to MaxTIFDays
                    // days ahead.
                    DateTime now = MTSettings.UtcNowSynced;
                    dateTIFDate.MaxDate = now.AddDays(ts.MaxTIFDays).Date;
                    dateTIFDate.MinDate = now.Date;
                    // A TIF date outside the allowed range is reset to the latest allowed day. For
                    // example, with MaxTIFDays = 90 it becomes the date 90 days from now.
                    if ((leg.TIFDate < dateTIFDate.MinDate) || leg.TIFDate > dateTIFDate.MaxDate)
                        leg.TIFDate = now.AddDays(ts.MaxTIFDays).Date;

                    // After the range check, the TIF date is moved to the latest valid date/time
                    // of the symbol's timeframe, when the symbol data and timeframe are found.
                    var symbol = GetSymbolData(leg.Symbol);
                    if (symbol != null)
                    {
                        TimeFrame dataTimeFrame = MTUtil.GetTimeFrameOrDefault(symbol.TimeFrameID);
                        if (dataTimeFrame != null)
                        {
                            leg.TIFDate = dataTimeFrame.GetLatestValidDateTime(leg.TIFDate);
                        }
                    }
                    dateTIFDate.Value = leg.TIFDate;

                    // txtSymbol
                    if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket (SYMBOL CHANGE) BEFORE: txtSymbol.Value={txtSymbol.Value} txtSymbol.Text={txtSymbol.Text}, leg.Symbol (new Value)={leg.Symbol}");
                    // NoPopup is on only while the leg's symbol is pushed into txtSymbol, and is
                    // reset right after the assignment.
                    txtSymbol.NoPopup = true;
                    txtSymbol.Value = leg.Symbol;
                    txtSymbol.NoPopup = false;
                    if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketUC.LayoutTicket (SYMBOL CHANGE) AFTER: txtSymbol.Value={txtSymbol.Value} txtSymbol.Text={txtSymbol.Text}, leg.Symbol (new Value)={leg.Symbol}");
                    // Runs after both quantity and symbol are in the controls, so the
                    // quantity-change handling sees the current symbol.
                    OnCurrentQTYChanged();
                }
                UpdateBusinessLogic();

                // The estimate label and its caption share one visibility flag; the estimate is
                // aligned under numPrice2 only when shown.
                labEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;
                if (labOrderEstimate.Visible)
                    labOrderEstimate.Left = numPrice2.Left;   // force it to only look day when visible

                #region Conditional Update
                // disabling or enabling fields dynamically doesn't work
                // have to rebuild the fields themselves when we don't have them right
                if ((updateType & OrderUpdateType.Symbol) != 0)
                {
                    // A symbol change resets the first two leg control sets by calling Show() with
                    // no leg.
                    if (this.LegControls != null)
                    {
                        this.LegControls[0].Show();
                        this.LegControls[1].Show();
                    }
                }
                // For a TestStop update on a conditional order, each extra leg i is shown in
                // LegControls[i - 1]. For example, a three-leg order puts legs 1 and 2 into
                // LegControls[0] and LegControls[1].
                if ((updateType & OrderUpdateType.TestStop) != 0 && this.LegControls != null)
                {
                    IList<TradeLeg> ls = CurrentOrder.GetLegs();
                    if (CurrentOrder.ConditionalType != OrderConditionalType.None)
                    {
                        // The second argument tells SetConditionalType whether the conditional
                        // type itself changed in this update.
                        SetConditionalType(CurrentOrder.ConditionalType, (updateType & OrderUpdateType.ConditionalTypeChange) != OrderUpdateType.None);
                        TradeLeg leg1 = ls[0];
                        for (int i = 1; i < ls.Count; i++)
                        {
                            leg = ls[i];
                            LegControls[i - 1].Show(leg, true);
                        }
                        UpdatePriceDefaults(OrderType.None, updateType);   // otherwise only calls for leg 1
                        UpdateConditionalButtons(false);
                    }
                }
                #endregion
                PositionSymbolButtons();

                // Focus moves to numPrice1 only when it is visible and not pegged.
                if (numPrice1.Visible && pricePeg1.PegMode == PricePegMode.None)
                    numPrice1.Select();
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown; the finally block still clears the layout
                // flag and resumes the settings cache.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                InLayoutTicket = false;
                TradeParent.PauseSettingsCache(false);
            }
        }
        /// <summary>
        /// Maps a price kind to a peg button from the leg's order type. A limit price on Limit,
        /// LOO, LOC or OCO uses pricePeg1, and on StopLimit uses pricePeg2. A stop price on
        /// StopMarket or StopLimit uses pricePeg1, and on OCO uses pricePeg2. Any other order type
        /// returns without changing a peg. A priceType other than Limit or Stop reaches the
        /// overload with button still null.
        /// </summary>
        public override void SetPricePeg(PriceType priceType, PricePegMode pegMode, double offsetAmount)
        {
            TradeLeg leg = CurrentOrder?.GetLeg(-1);
            if (leg == null)
                return;
            PricePegButton button = null;
            switch (priceType)
            {
                case PriceType.Limit:
                    switch (leg.OrderType)
                    {
                        case OrderType.Limit:
                        case OrderType.LOO:
                        case OrderType.LOC:
                        case OrderType.OCO:
                            button = pricePeg1;
                            break;
                        case OrderType.StopLimit:
                            button = pricePeg2;
                            break;
                        default:
                            return;
                    }
                    break;
                case PriceType.Stop:
                    switch (leg.OrderType)
                    {
                        case OrderType.StopMarket:
                        case OrderType.StopLimit:
                            button = pricePeg1;
                            break;
                        case OrderType.OCO:
                            button = pricePeg2;
                            break;
                        default:
                            return;
                    }
                    break;
            }
            SetPricePeg(button, pegMode, offsetAmount);
        }
        /// <summary>
        /// The value lives on TradeParent; with no parent the getter returns false. The setter
        /// stores nothing locally and goes through _showConditionals, which writes the value to the
        /// parent.
        /// </summary>
        public bool ShowConditionals
        {
            get
            {
                return TradeParent?.ShowConditionals ?? false;
            }
            set
            {
                _showConditionals(value);
            }
        }
        // Turn them on or off
        private void _showConditionals(bool value)
        {
            // The parent is updated first, so the getter reflects the new value even when the UI
            // part below is skipped. That part runs only with no ticket settings or with settings
            // that allow a conditional type.
            if (TradeParent != null)
                TradeParent.ShowConditionals = value;
            MTTradeTicketSettings ticketSettings = CurrentTicketSettings;
            if (ticketSettings == null || ticketSettings.ConditionalType != OrderConditionalType.None)
            {
                groupConditional.Visible = value;
                if (value)
                {
                    // When showing conditionals on an order with no conditional type, any checked
                    // plus-leg boxes are cleared and both leg control sets are reset before the
                    // plus fields are populated again.
                    cbShowConditional.Text = "Conditionals";
                    TradeLeg leg1 = CurrentOrder.GetLeg(0);
                    if (CurrentOrder.ConditionalType == OrderConditionalType.None)
                    {
                        if (cbPlusLeg1.Checked || cbPlusLeg2.Checked)
                        {
                            // clear them
                            cbPlusLeg1.Checked = cbPlusLeg2.Checked = false;
                            cmbLeg1OrderType.ClearItems();   // have to do explicitly since we're bypassing event
                            cmbLeg2OrderType.ClearItems();   // have to do explicitly since we're bypassing event
                            LegControls[0].Show();
                            LegControls[1].Show();
                        }
                    }
                    // Fills the plus fields, then updates the conditional buttons and the price
                    // pegs from the first leg.
                    PopulatePlusFields();
                    UpdateConditionalButtons(true);
                    UpdatePricePegs(leg1);
                }
                else
                {
                    // When hiding, the conditional legs are handled first by
                    // _addConditionalLegs(false, true); then only button-style checkboxes in the
                    // panel are hidden.
                    cbShowConditional.Text = "Show Conditional Orders";
                    // need some logic here to update leg data when we are no longer seeing conditional data, so that it doesn't go away!
                    _addConditionalLegs(false, true);
                    // hide plus checkboxes (which isn't part of the GetFields.. since we don't want any to be inherited.
                    // EDIT: we will remove the markers that we hid in GetFields, but we now need to explicitly
                    // hide our markers created in the addconditional, but not marked as plus legs.
                    foreach (Control control in panelConditionals.Controls)
                    {
                        C1.Win.C1Input.C1CheckBox cb2 = control as C1.Win.C1Input.C1CheckBox;
                        if (cb2 == null || cb2.Appearance != Appearance.Button) continue;   // skip real legs
                        cb2.Visible = value;
                    }
                }
            }
        }

        /// <summary>
        /// Temporarily suspends calls to the pricePeg1 and pricePeg2 timer procedures
        /// </summary>
        public override void SuspendUpdates()
        {
            // Both peg buttons are suspended together; UpdatesSuspended reports only pricePeg1 and
            // depends on this pairing.
            pricePeg1.SuspendPriceUpdates();
            pricePeg2.SuspendPriceUpdates();
        }
        /// <summary>
        /// Allow activity on the pricePeg1 and pricePeg2 controls
        /// </summary>
        public override void ResumeUpdates()
        {
            // Resumes both peg buttons, matching SuspendUpdates.
            pricePeg1.ResumePriceUpdates();
            pricePeg2.ResumePriceUpdates();
        }
        /// <summary>
        /// True if price updates of pricePeg1 are suspended
        /// </summary>
        public override bool UpdatesSuspended
        {
            get
            {
                return pricePeg1.PriceUpdatesSuspended;
            }
        }
        #endregion

        #region Option Chain button

        public bool ShowOptionChain
        {
            get
            {
                // Without ticket settings the button is shown. A stock ticket hides it on crypto
                // and otherwise follows SupportsOptions. An option ticket, checked through
                // CurrentSymbolType, always shows it. Any other type hides it.
                MTTradeTicketSettings ts = CurrentTicketSettings;
                if (ts == null)
                    return true;
                else if (ts.SymbolType == SymbolType.Stock)
                {
                    if (TradeParent != null && (TradeParent.IsCryptoSite || TradeParent.IsCryptoCurrency))
                        return false;
                    return ts.SupportsOptions;
                }
                else if (ts.CurrentSymbolType == SymbolType.Option)
                    return true;    // on an option ticket only, that's always true
                else
                    return false;
            }

        }
        #endregion

        #region Account Settings
        protected override void OnParentChanged(EventArgs e)
        {
            // Account wiring runs only when a TradeParent exists. The settings subscription is
            // made here only if none was made before; later switches are handled by the account
            // change handlers.
            base.OnParentChanged(e);    // include this so parent raising this event isn't forced to do so. 
            if (TradeParent != null)
            {
                if (this.lastSubscribedSettings == null && TradeParent.Account != null && TradeParent.Account.Parent != null)
                {
                    this.lastSubscribedSettings = TradeParent.Account.Parent;
                    // Removing a handler that is not attached does nothing, so the -= before +=
                    // leaves each handler attached exactly once however often this runs. The same
                    // pattern is used for the parent events below.
                    lastSubscribedSettings.Changed -= AccountSettings_Changed;
                    lastSubscribedSettings.Changed += AccountSettings_Changed;
                }

                TradeParent.AccountChanging -= TradeParent_AccountChanging;
                TradeParent.AccountChanging += TradeParent_AccountChanging;
                TradeParent.AccountChanged -= TradeParent_AccountChanged;
                TradeParent.AccountChanged += TradeParent_AccountChanged;
                // Preferences and symbol button positions are refreshed on every parent change,
                // after the events are wired.
                LoadUserPreferences();
                PositionSymbolButtons();
            }
        }
        private void TradeParent_AccountChanging(object sender, AccountChangedArgs args)
        {
            // Detaches from the old account's settings before the switch; the field keeps the old
            // reference until AccountChanged replaces it.
            if (this.lastSubscribedSettings != null)
                this.lastSubscribedSettings.Changed -= AccountSettings_Changed;
        }
        private void TradeParent_AccountChanged(object sender, AccountChangedArgs args)
        {
            // The locate/reserve button is hidden on every account change. A null new account, or
            // one without a parent, leaves the control with no settings subscription, since the
            // old one was removed in AccountChanging.
            ShowLocateReserveButton = false;
            if (args.NewAccount == null || args.NewAccount.Parent == null)
                return;
            this.lastSubscribedSettings = args.NewAccount.Parent;
            lastSubscribedSettings.Changed -= AccountSettings_Changed;
            lastSubscribedSettings.Changed += AccountSettings_Changed;
            if (TradeParent != null)
            {
                // The cache stays paused until the posted action has run on the UI thread, because
                // the resume is inside the posted action and not after the post.
                TradeParent.PauseSettingsCache(true);   // pause reading the cached settings while we update this window.
                // probably can't use LayoutTicket because it is run after we run LoadUserPreferences, and
                // then the last known TradeParent.Account is attempted and restoring the settings of the past
                MTParent.UIPost((a) =>
                {
                    LoadUserPreferences();
                    SetActionDisplayMode();
                    UpdateDisplayFormats();
                    TradeParent.PauseSettingsCache(false);
                }, null);
            }
        }
        private void AccountSettings_Changed(object sender, EventArgs e)
        {
            // Re-attaches the same handler through the -=/+= pattern, so it stays attached exactly
            // once.
            lastSubscribedSettings.Changed -= this.AccountSettings_Changed;
            lastSubscribedSettings.Changed += this.AccountSettings_Changed;
            if (TradeParent != null)
            {
                TradeParent.PauseSettingsCache(true);   // pause reading the cached settings while we update this window.
                // Posts the same reload as AccountChanged, but without reapplying display formats;
                // the cache is resumed inside the posted action.
                MTParent.UIPost((a) =>
                {
                    LoadUserPreferences();
                    SetActionDisplayMode();
                    TradeParent.PauseSettingsCache(false);
                }, null);
            }
        }
        private void LoadUserPreferences()
        {
            if (TradeParent == null || TradeParent.Account == null)
                return;
            // CurrentShowActions is reset before loading, so a missing type preference leaves the
            // action list unfiltered on the next PopulateAction.
            CurrentShowActions = OrderAction.None;
            TradeAccount account = TradeParent.Account;
            if (account != null)
            {
                // if we didn't save settings, inti the defaults
                if (account.TA_PRICE_Spins == null || account.TA_PRICE_Spins.Count == 0) account.InitPriceSpins();
                if (account.TA_QTY_Spins == null || account.TA_QTY_Spins.Count == 0) account.InitQTYSpins();

                numPrice1.SetCustomIncrements(account.TA_PRICE_Spins);
                numPrice2.SetCustomIncrements(account.TA_PRICE_Spins);
                numQTY.SetCustomIncrements(account.TA_QTY_Spins);

                if (account.TA_TypePrefs == null) account.InitTypePrefs();
                // Preferences are looked up by the tab's symbol type. A stock tab with no match
                // falls back to the first stored preference of any type.
                TradeAccountTypePrefs typePrefs = account.GetTypePrefs(this.TabSymbolType);
                if (typePrefs == null && this.TabSymbolType == SymbolType.Stock)
                    typePrefs = account.TA_TypePrefs.FirstOrDefault();    // first could be option, but we need to show something
                if (typePrefs != null)
                {
                    CurrentShowActions = typePrefs.ShowActions;
                    PopulateAction();  // now we need to populate the dropdown based on the preferences
                }
            }
        }

        // similar to PopulateTIF
        private void PopulateAction()
        {
            MTTradeTicketSettings ts = CurrentTicketSettings;
            if (ts == null)
                return;
            // The shown actions are the ticket's allowed actions, narrowed to the user's preferred
            // ones only when the two overlap, with Special always removed. Example: allowed
            // Buy|Sell|Short with preferred Buy|Sell gives Buy|Sell. Preferred Cover alone does
            // not overlap, so Buy|Sell|Short is kept.
            OrderAction showActions = ts.Action;
            if (CurrentShowActions != OrderAction.None)
            {
                OrderAction commonActions = (OrderAction)((int)showActions & (int)CurrentShowActions);
                if (commonActions != OrderAction.None) showActions = commonActions;  // if there are intersecting rules, use them
            }
            showActions &= ~OrderAction.Special;
            MTThemedComboBox cmb = cmbAction;
            OrderAction action = CurrentOrder.GetLeg(0).Action;
            // A current action that is not in the list is mapped to Buy for the buy-side group or
            // Sell for the sell-side group, only for choosing the selection. The leg itself is not
            // changed.
            if (((int)action & (int)showActions) == 0)
            {
                if (((int)action & ((int)OrderAction.Buy + (int)OrderAction.Cover + (int)OrderAction.BuyOpen + (int)OrderAction.Chain)) != 0) action = OrderAction.Buy;
                else if (((int)action & ((int)OrderAction.Sell + (int)OrderAction.Short + (int)OrderAction.SellClose + (int)OrderAction.Sell_Short_Exempt)) != 0) action = OrderAction.Sell;
            }
            int itemPos = -1;
            cmb.ClearItems();
            cmb.RowColors.Clear();
            int position = 0;
            // Distinct drops repeated enum values, so an action defined under two names is not
            // listed twice.
            OrderAction[] actions = ((OrderAction[])Enum.GetValues(typeof(OrderAction))).Distinct().ToArray();
            lock (_ttPopulateActionLock)
            {
                foreach (OrderAction act in actions)
                {
                    // Each added item gets a row color at the same index, keeping RowColors
                    // aligned with the items. position counts only the items actually added.
                    if (((int)showActions & (int)act) == 0) continue;   // not using it
                    switch (act)
                    {
                        case OrderAction.Buy:
                        case OrderAction.Cover:
                            cmb.AddItem(MTTradeUtil.GetActionDesc(act));
                            cmb.RowColors.Add(MTThemes.GetColor(Theme_Color.Trade_BuyRowColor));
                            // The first listed item in the same group as the current action is
                            // selected. For example, with Buy and Cover both shown and the action
                            // Cover, whichever of the two comes first in enum order is selected.
                            if (itemPos < 0 && ((int)action & (int)(OrderAction.Buy | OrderAction.Cover)) > 0) itemPos = position;
                            position++;
                            break;
                        case OrderAction.Sell:
                        case OrderAction.SellClose:
                            cmb.AddItem(MTTradeUtil.GetActionDesc(act));   // Sell and Sell_Cover should have the same color (trade buttons)
                            cmb.RowColors.Add(MTThemes.GetColor(Theme_Color.Trade_SellRowColor));
                            if (itemPos < 0 && ((int)action & (int)(OrderAction.Sell | OrderAction.SellClose)) > 0) itemPos = position;
                            position++;
                            break;
                        case OrderAction.Short:
                        case OrderAction.Sell_Short_Exempt:
                            cmb.AddItem(MTTradeUtil.GetActionDesc(act));
                            cmb.RowColors.Add(MTThemes.GetColor(Theme_Color.Trade_SellRowColor));
                            if (itemPos < 0 && ((int)action & (int)(OrderAction.Short | OrderAction.Sell_Short_Exempt)) > 0) itemPos = position;
                            position++;
                            break;
                        case OrderAction.BuyOpen:
                        case OrderAction.Chain:
                            cmb.AddItem(MTTradeUtil.GetActionDesc(act));
                            cmb.RowColors.Add(MTThemes.GetColor(Theme_Color.Trade_BuyRowColor));
                            if (itemPos < 0 && ((int)action & (int)(OrderAction.BuyOpen | OrderAction.Chain)) > 0) itemPos = position;
                            position++;
                            break;
                        case OrderAction.Excercise:
                        case OrderAction.DoNotExercise:
                            cmb.AddItem(MTTradeUtil.GetActionDesc(act));
                            cmb.RowColors.Add(Color.Empty);
                            // Exercise entries are selected only on an exact match with the
                            // current action.
                            if (act == action) itemPos = position;
                            position++;
                            break;
                    }
                }
            }
            // If nothing matched, itemPos stays -1 and no item is selected after the clear.
            if (itemPos >= 0 && cmb.ListCount > 0)
                cmb.SelectedIndex = itemPos;
            cmb.ColumnWidth = cmb.Width;
        }

        private void PopulateOrderType(C1.Win.C1List.C1Combo control, bool conditional = false, bool defaultStop = false)
        {
            MTTradeTicketSettings ts = CurrentTicketSettings;
            if (ts == null)
                return;
            OrderType types = ts.OrderType;

            // If we have a routine specific allowable order types, we need to check
            // for an overriding set of permitted order types
            // this is being done on leg one only, because there doesn't seem to be a model
            // or use case for supporting multiple legs with SPs. We may support the plus legs
            // in the future.
            if (ts.RoutingOrderTypes != null)
            {
                // match on the first leg and update the types variable to override the the ts.OrderType
                TradeLeg tLeg = CurrentOrder.GetLeg(0);
                if (tLeg != null && !string.IsNullOrWhiteSpace(tLeg.Routing))
                {
                    if (ts.RoutingOrderTypes.ContainsKey(tLeg.Routing))
                    {
                        types = ts.RoutingOrderTypes[tLeg.Routing];
                    }
                }
            }
            // The type to select comes from one of three sources. A conditional combo that is
            // still empty defaults to StopMarket if allowed, else StopLimit, when defaultStop is
            // set, and to Limit otherwise. A filled conditional combo parses its current text.
            // Otherwise the first leg's type is used.
            OrderType ot = OrderType.None;
            if (conditional)
            {
                if (control.ListCount == 0)
                {
                    if (defaultStop)
                    {
                        if ((types & OrderType.StopMarket) == OrderType.StopMarket)
                            ot = OrderType.StopMarket;
                        else
                            ot = OrderType.StopLimit;
                    }
                    else
                        ot = OrderType.Limit;
                }
                else
                {
                    object oot = EnumUtil.GetStringEnum(typeof(OrderType), control.Text);
                    // Text that does not parse to an OrderType leaves ot as None, which then
                    // selects the first item.
                    if (oot is OrderType)
                        ot = (OrderType)oot;
                }
            }
            else
                ot = CurrentOrder.GetLeg(0).OrderType;
            // When NetDebit is not allowed, NetCredit is used if the first leg's stop price type
            // is StandardUsingLimit and NetCredit is allowed; otherwise Even is used.
            if (ot == OrderType.NetDebit && !((types & ot) == ot))
            {
                if (CurrentOrder.GetLeg(0).StopPriceType == OrderPriceType.StandardUsingLimit && ((types & OrderType.NetCredit) == OrderType.NetCredit))
                    ot = OrderType.NetCredit;
                else
                    ot = OrderType.Even;
            }
            if (conditional)
            {
                // Conditional legs never list Market or OCO. Removing them here, after ot is
                // chosen, leaves ot unmatched if it was one of them, and the first item is then
                // selected.
                types &= ~(OrderType.Market | OrderType.OCO);
            }
            int itemPos = 0;  // always want to be able to ask for an element number even if no selection - think QCT
            control.ClearItems();
            int position = 0;
            foreach (OrderType type in ((OrderType[])Enum.GetValues(typeof(OrderType))).Distinct())
            {
                // A type is listed only if all of its bits are in the allowed mask. For example,
                // allowed Limit|StopMarket lists just those two, in enum order.
                if (type == OrderType.None || (types & type) != type)
                    continue;
                control.AddItem(MTTradeUtil.GetOrderTypeDesc(type));
                // If ot is not among the listed types, itemPos keeps 0 and the first item is
                // selected.
                if (type == ot)
                    itemPos = position;
                position++;
            }
            if (itemPos >= 0 && control.ListCount > 0)
                control.SelectedIndex = itemPos;
            // The dropdown column is sized to the control's width each time the list is rebuilt.
            control.ColumnWidth = control.Width;
        }
        #endregion
    }
}
