/*
 * Configures the trade ticket's controls for the first leg of CurrentOrder according to
 * CurrentTicketSettings. PopulateTIF, PopulateRoute and PopulateSpInst fill the TIF, route and
 * special-instruction combos, and a per-route entry in the settings can replace the ticket-wide
 * TIF and instruction choices. UpdateBusinessLogic uses the leg's order type to decide which
 * price, TIF, date and instruction controls are visible or enabled, and it loads the leg's prices
 * into numPrice1 and numPrice2. When the order type changes, cmbOrderType_TextChanged records the
 * old prices in oldOrderValues, switches the type, runs UpdateBusinessLogic and then
 * UpdatePriceDefaults, which fills prices from remembered values or from the current quote. The
 * value-changed handlers write edits from the controls back into the leg.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using C1.Win.C1Input;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;

#pragma warning disable CA1416

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Flexible Trading Ticket use control. Has fields for all common trading probperties, but the Show() references an MTTradeTicketSettings objects to 
    /// determine which are available for particular Account and Symbol.
    /// </summary>
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        #region Local Variables

        #endregion Local Variables

        #region Color Settings Properties
        #endregion Color Settings

        #region Definitions

        #endregion

        #region #--Constructor and Loader

        #endregion Constructor and Loader

        #region #--Additional Ticket Setup 

        /// <summary>
        /// Populates the TIF dropdown list box with values depending on what type of order is ready to be placed.
        /// </summary>
        void PopulateTIF(OrderTimeInForce value = OrderTimeInForce.None)
        {
            // Returns without touching the combo when no ticket settings are available.
            MTTradeTicketSettings settings = CurrentTicketSettings;
			if (settings == null) return;

            // The ticket-wide TIF flags are the starting point, and a per-route entry for the
            // first leg's route replaces them entirely rather than being combined with them.
            OrderTimeInForce availTIF = settings.TIF;
            TradeLeg leg = CurrentOrder.GetLeg(0);
            if (settings.RoutingTIFs != null)
            {
                if (leg != null && !string.IsNullOrWhiteSpace(leg.Routing))
                {
                    if (settings.RoutingTIFs.ContainsKey(leg.Routing))
                    {
                        availTIF = settings.RoutingTIFs[leg.Routing];
                    }
                }
            }

			MTThemedComboBox cb = cmbTIF;
            // A None argument means keep the leg's current TIF, so a caller can pass an explicit
            // value to preselect a different one.
            if (value == OrderTimeInForce.None)
                value = leg.TIF;

			// The value GetClosestTIF returns for the allowed set is written back to the leg, so
			// the order holds the same TIF that the combo is about to show.
			OrderTimeInForce adjusted = MTTradeTicketSettings.GetClosestTIF(availTIF, value);

            leg.TIF = adjusted;

            int index = 0;
            cb.ClearItems();
            int cnt = 0;
            // Each enum member whose bits overlap availTIF becomes an item, in enum order, and any
            // member whose value is zero is always skipped. cnt counts only the items added, so
            // index is a position in the combo, not in the enum. For example, if only Day and GTC
            // are allowed, Day comes first in the enum and adjusted is GTC, the items are Day and
            // GTC and index is 1.
            OrderTimeInForce[] vals = (OrderTimeInForce[])Enum.GetValues(typeof(OrderTimeInForce));
            foreach(OrderTimeInForce val in vals)
            {
                if ((availTIF & val) == 0) continue;

                cb.AddItem(val.GetEnumString());
                // If adjusted matches no item, index stays 0 and the first item is selected.
                if (val == adjusted) index = cnt;
                cnt++;
            }
			if (index >= 0 && cb.ListCount > 0) cb.SelectedIndex = index;
			cb.ColumnWidth = cb.Width;
            // With no allowed TIF, the combo, its label and both date controls are hidden. The
            // date controls are not shown again here, because UpdateBusinessLogic decides their
            // visibility.
            if (cnt == 0)
            {
                cmbTIF.Hide();
                labTIF.Hide();
                labTIFDate.Hide();
                dateTIFDate.Hide();
            }
            else
            {
                cmbTIF.Show();
                labTIF.Show();
            }
        }

        void PopulateRoute()
        {
            // enabledRoutes is cleared first, so when no settings are available it stays null
            // instead of keeping routes from an earlier population.
            enabledRoutes = null;
            MTTradeTicketSettings settings = CurrentTicketSettings;
			if (settings == null) return;
			enabledRoutes = settings.RoutingOptions;

			MTThemedComboBox cb = cmbRoute;
            // currVal is the first leg's route passed through ReplaceAll with "+" and "". A null
            // Routing yields null through ?. and matches no option.
            string currVal = CurrentOrder.GetLeg(0).Routing?.ReplaceAll("+", "");

            int index = -1;
            // The item count is captured before clearing, so the ad hoc fallback below depends on
            // how many entries the combo held from the previous population.
            int cntEntries = cb.ListCount;
            cb.ClearItems();

			// Typed text is disallowed (DropdownList) only when ad hoc routing is off and at least
			// one route is configured. Otherwise the combo accepts free text.
			if (!settings.AllowAdHocRouting && settings.RoutingOptions != null && settings.RoutingOptions.Count > 0)
				cb.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
			else
				cb.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownCombo;

			int i = 0;
            // Routes are listed only when routing is allowed, and i counts the listed routes for
            // the visibility check at the end.
            if (settings.AllowRouting && enabledRoutes != null)
            {
                foreach (string val in enabledRoutes)
                {
                    cb.AddItem(val);
                    if (val == currVal) index = i;
                    i++;
                }

                // If the current route is not among the options, the typed route is kept when ad
                // hoc routing is allowed and the combo previously held more than one entry.
                // Otherwise the first option is selected.
                if (index >= 0 && cb.ListCount > 0) cb.SelectedIndex = index;
				else
				{
					if (settings.AllowAdHocRouting && cntEntries > 1)
						cb.Text = currVal;							// Ad Hoc Routing
					else if (cb.ListCount > 0) cb.SelectedIndex = 0;
				}

				cb.ColumnWidth = cb.Width;
			}

			// The route controls are visible only when two or more routes were listed. A single
			// route or none hides them.
			if (i > 1)
			{
				cmbRoute.Show();
				labRoute.Show();
			}
			else
			{
				cmbRoute.Hide();
				labRoute.Hide();
			}
        }

        void PopulateSpInst()
        {
            MTTradeTicketSettings settings = CurrentTicketSettings;
			if (settings == null) return;

			// As with TIF, a per-route entry for the leg's route replaces the ticket-wide
			// instruction flags rather than being combined with them.
			OrderSpInstructions availSI = settings.SpInstructions;
            if (settings.RoutingSpInstructions != null)
            {
                TradeLeg leg = CurrentOrder.GetLeg(0);
                if (leg != null && !string.IsNullOrWhiteSpace(leg.Routing))
                {
					if (settings.RoutingSpInstructions.ContainsKey(leg.Routing))
                    {
                        availSI = settings.RoutingSpInstructions[leg.Routing];
                    }
                }
            }

			MTThemedComboBox cb = cmbSpInst;
            OrderSpInstructions currVal = CurrentOrder.GetLeg(0).SpInstructions;
            int index = 0;
			cb.ClearItems();
			// "-None-" is always item 0, so i starts at 1 and the default index 0 selects it.
			cb.AddItem("-None-");
			int i = 1;
            OrderSpInstructions[] vals = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
            
			foreach (OrderSpInstructions val in vals)
            {
                // Unlike the TIF filter, a value is listed only when all of its bits are allowed,
                // and None is excluded explicitly because it is already represented by "-None-".
                if (val == OrderSpInstructions.None || ((availSI & val) != val)) continue;
				cb.AddItem(val.GetEnumString());
                if (val == currVal) index = i;
                i++;
            }

            //Add AllOrNone/Snap To Market as single item
            if ((availSI & (OrderSpInstructions.AON | OrderSpInstructions.MKT100)) == (OrderSpInstructions.AON | OrderSpInstructions.MKT100))
            {
                cb.AddItem(string.Format("{0} {1}", OrderSpInstructions.AON, OrderSpInstructions.MKT100));
                if (currVal == (OrderSpInstructions.AON | OrderSpInstructions.MKT100)) index = i;
                i++;
            }

            //Add AllOrNone/Snap To Midpoint as single item
            if ((availSI & (OrderSpInstructions.AON | OrderSpInstructions.MID)) == (OrderSpInstructions.AON | OrderSpInstructions.MID))
            {
                cb.AddItem(string.Format("{0} {1}", OrderSpInstructions.AON, OrderSpInstructions.MID));
                if (currVal == (OrderSpInstructions.AON | OrderSpInstructions.MID)) index = i;
            }

            // A None instruction always selects "-None-", overriding any match found above.
            if (currVal == OrderSpInstructions.None) index = 0;

			if (index >= 0 && cb.ListCount > 0) cb.SelectedIndex = index;
			cb.ColumnWidth = cb.Width;
			// The controls are shown when i is above 1, that is, when the loop or the AON plus
			// MKT100 entry added at least one item besides "-None-".
			if (i > 1)
			{
				cmbSpInst.Show();
				labSpInst.Show();
			}
			else
            {
                cmbSpInst.Hide();
                labSpInst.Hide();
            }
        }

        #endregion Ticket Setup

        #region #--Business Logic

        /// <summary>
        /// Works from the first leg's order type to decide which price fields, labels, TIF, date
        /// and special-instruction controls are shown or enabled. It loads the leg's prices into
        /// numPrice1 and numPrice2 and sets numPrice2's entry mode and range for trailing limit
        /// offsets. For stop types it can also fill a missing stop or limit price in the leg.
        /// </summary>
        void UpdateBusinessLogic()
        {
            try
            {
                // Without a leg nothing changes, but the finally block still sets busLogicCalled.
                TradeLeg rl_leg = CurrentOrder.GetLeg(0);
                if (rl_leg == null) return;

                MTTradeTicketSettings settings = CurrentTicketSettings;
                // The defaults are TIF and instructions shown, no price fields and no date, and
                // each order-type case below adjusts them.
                bool showTIF = true;
                bool showDateTIF = false;
                bool showSpInst = true;
                bool showPrice1 = false;
                bool showPrice2 = false;
                bool pegPrice1 = false;
                bool pegPrice2 = false;

                OrderPriceType trailingOffsetBasis = OrderPriceType.None;

                // allowPriceTypes limits which limit-offset bases a TStopLimit may use. Without
                // settings only OffsetPercent is allowed.
                OrderPriceType allowPriceTypes = settings?.TStopLimitBasis ?? OrderPriceType.OffsetPercent;

                string price1Text = "";
                string price2Text = "";

                switch (rl_leg.OrderType)
                {
                    case OrderType.None:
                        break;
                    case OrderType.Market:
                        showTIF = false;
                        showSpInst = false;
                        break;
                    case OrderType.Limit:
                        showPrice1 = true;
                        pegPrice1 = true;
                        price1Text = "Limit Price";
                        numPrice1.Value = rl_leg.LimitPrice;
                        break;
                    case OrderType.StopMarket:
                        showSpInst = false;
                        showPrice1 = true;
                        pegPrice1 = true;
                        price1Text = "Stop Price";
                        // An unset (zero) stop price is seeded from the limit price, so a price
                        // entered as a limit carries over as the stop.
                        if (rl_leg.StopPrice == 0m) 
                            rl_leg.StopPrice = rl_leg.LimitPrice;
                        numPrice1.Value = rl_leg.StopPrice;
                        break;
                    case OrderType.StopLimit:
                    case OrderType.StopLimitAlt:
                        showSpInst = false;
                        showPrice1 = true;
                        pegPrice1 = true;
                        // StopLimitAlt reuses both fields as high and low. numPrice1 shows
                        // LimitPrice as the high and numPrice2 shows StopPrice as the low, which
                        // reverses the StopLimit layout.
                        price1Text = (rl_leg.OrderType == OrderType.StopLimitAlt) ? "High Price" : "Stop Price";
                        showPrice2 = true;
                        pegPrice2 = true;
                        price2Text = (rl_leg.OrderType == OrderType.StopLimitAlt) ? "Low Price" : "Limit Price";

                        // Only one missing price is filled from the other. If both are zero they
                        // stay zero.
                        if (rl_leg.StopPrice == 0m) 
                            rl_leg.StopPrice = rl_leg.LimitPrice;
                        else if (rl_leg.LimitPrice == 0m)
                            rl_leg.LimitPrice = rl_leg.StopPrice;

                        if(rl_leg.OrderType == OrderType.StopLimitAlt)
                        {
                            numPrice1.Value = rl_leg.LimitPrice;
                            numPrice2.Value = rl_leg.StopPrice;
                        }
                        else
                        {
                            numPrice1.Value = rl_leg.StopPrice;
                            numPrice2.Value = rl_leg.LimitPrice;
                        }
                        break;
                    // For the trailing stops, numPrice1 holds the stop offset from StopPrice and
                    // is not peggable, because an offset is not a price.
                    case OrderType.TStopTick:
                    case OrderType.TStopDLR:
                    case OrderType.TStopPT:
                    case OrderType.TStop:
                        showPrice1 = true;
                        price1Text = "Stop Offset";
                        pegPrice1 = false;
                        numPrice1.Value = rl_leg.StopPrice;
                        showSpInst = false;
                        break;
                    case OrderType.TStopLimit:
                        showPrice1 = true;
                        price1Text = "Stop Offset";
                        pegPrice1 = false;
                        numPrice1.Value = rl_leg.StopPrice;
                        showPrice2 = true;
                        showSpInst = false;
                        price2Text = "Limit Offset";
                        // The basis is the leg's LimitPriceType masked by the allowed types, so a
                        // disallowed basis becomes None. For example, a leg set to BasisPoints
                        // when only OffsetPercent is allowed gives None, numPrice2 shows 0 and the
                        // basis falls back to OffsetPercent.
                        trailingOffsetBasis = rl_leg.LimitPriceType & allowPriceTypes;
                        switch (trailingOffsetBasis)
                        {
                            // This fallback sets only the control's entry mode below. The leg's
                            // LimitPriceType is left unchanged here.
                            case OrderPriceType.None:
                                numPrice2.Value = 0;
                                if ((allowPriceTypes & OrderPriceType.BasisPoints) != 0)
                                    trailingOffsetBasis = OrderPriceType.BasisPoints;
                                else
                                    trailingOffsetBasis = OrderPriceType.OffsetPercent;
                                break;
                            case OrderPriceType.BasisPoints:
                                // A basis-points LimitPrice is shown divided by 100, so a stored
                                // 150 displays as 1.5.
                                numPrice2.Value = rl_leg.LimitPrice / 100.0M;
                                break;
                            case OrderPriceType.OffsetPercent:
                                numPrice2.Value = rl_leg.LimitPrice;
                                break;
                            case OrderPriceType.Price:
                                numPrice2.Value = rl_leg.LimitPrice;
                                break;
                        }
                        break;
                    // GuaranteedStop and MTL show no price field and disable both TIF and
                    // instructions.
                    case OrderType.GuaranteedStop:
                    case OrderType.MTL:
                        showTIF = false;
                        showSpInst = false;
                        break;
                    // OCO and LOC show a limit field, but its value is not loaded here.
                    // UpdatePriceDefaults sets numPrice1 for these types.
                    case OrderType.OCO:
                    case OrderType.LOC:
                        showTIF = false;
                        showPrice1 = true;
                        pegPrice1 = true;
                        price1Text = "Limit Price";
                        showSpInst = false;
                        break;
                    case OrderType.Pegged:
                        break;
                    case OrderType.TrailingStopLimitPCT:
                        break;
                    case OrderType.Forex:
                        break;
                    default:
                        break;
                }

                // The TIF date is shown for Day and OPG, and for GTC or GTD only when the
                // settings' UseDateOnGTC is set. Any other TIF shows no date.
                if (showTIF)
                {
                    switch (rl_leg.TIF)
                    {
                        case OrderTimeInForce.Day:
                            showDateTIF = true;
                            break;
                        case OrderTimeInForce.GTC:
                        case OrderTimeInForce.GTD:
                            showDateTIF = settings?.UseDateOnGTC ?? false;
                            break;
                        case OrderTimeInForce.OPG:
                            showDateTIF = true;
                            break;
                    }
                }


                // The display size depends on the order type just evaluated, because it applies
                // only to Limit orders.
                UpdateDisplaySize();

                //First set up Price2 bases allowed
                if (trailingOffsetBasis == OrderPriceType.None)
                {
                    numPrice2.AllowEntryModeOffsetChange = numPrice2.AllowEntryModePercentChange = false;
                }
                else
                {
                    numPrice2.AllowEntryModeOffsetChange = ((allowPriceTypes & OrderPriceType.OffsetPercent) != 0);
                    numPrice2.AllowEntryModePercentChange = ((allowPriceTypes & OrderPriceType.BasisPoints) != 0);
                }

                // Ranges: with no basis 0 to 99999999, in basis-points (percent mode) -200 to 200,
                // and in offset mode plus or minus 99999999.
                switch (trailingOffsetBasis)
                {
                    case OrderPriceType.None:
                        numPrice2.SetEntryModeOffset(false);
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.MinValue = 0;
                        numPrice2.MaxValue = 99999999;
                        break;
                    case OrderPriceType.BasisPoints:
                        numPrice2.SetEntryModeOffset(false);
                        numPrice2.SetEntryModePercent(true);
                        numPrice2.MinValue = -200;
                        numPrice2.MaxValue = 200;
                        break;
                    case OrderPriceType.OffsetPercent:
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.SetEntryModeOffset(true);
                        numPrice2.MinValue = -99999999;
                        numPrice2.MaxValue = 99999999;
                        break;
                    case OrderPriceType.Price:
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.SetEntryModeOffset(true);
                        numPrice2.MinValue = -99999999;
                        numPrice2.MaxValue = 99999999;
                        break;
                }

                // Labels are rewritten only for fields about to be shown, so a hidden field keeps
                // its previous text.
                if (showPrice1)
                    labPrice1.Value = price1Text;
                if (showPrice2)
                    labPrice2.Value = price2Text;

                labPrice1.Visible = numPrice1.Visible = showPrice1;
                labPrice2.Visible = numPrice2.Visible = showPrice2;

				// When the estimate is shown, it is aligned with numPrice2's left edge.
				labEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;
				if(labOrderEstimate.Visible) labOrderEstimate.Left = numPrice2.Left;

				// Disabling a peg also resets its mode to None, so a field that cannot be pegged
				// does not keep a peg mode.
				pricePeg1.Enabled = pegPrice1;
                pricePeg2.Enabled = pegPrice2;
                if (!pricePeg1.Enabled) pricePeg1.PegMode = PricePegMode.None;
                if (!pricePeg2.Enabled) pricePeg2.PegMode = PricePegMode.None;

                // Enabled state changes only when the combo has items. An empty combo keeps the
                // visibility that PopulateSpInst set.
                if (cmbSpInst.ListCount > 0)
                {
                    labSpInst.Enabled = cmbSpInst.Enabled = showSpInst;
                }
                
                if (cmbTIF.ListCount > 0)
                {
                    labTIF.Enabled = cmbTIF.Enabled = showTIF;

                    // A disabled TIF also hides the TIF date.
                    if (!showTIF)
                    {
                        showDateTIF = false;
                    }
                }

                // Visibility is assigned only on a change, and the label and date control always
                // move together.
                if (dateTIFDate.Visible != showDateTIF)
                {
                    labTIFDate.Visible = dateTIFDate.Visible = showDateTIF;
                }

            }
            finally
            {
                // The flag is set after the first run even on an early return or an exception, and
                // the exception still propagates.
                if (!busLogicCalled)
                {
                    busLogicCalled = true;
                }
            }
        }

        void PopulatePlusFields()
        {
            // Both conditional legs get their action lists, and their order-type combos are filled
            // with PopulateOrderType, differing only in the third argument.
            ConditionalLegControls.PopulatePlusAction(cmbLeg1Action);
            ConditionalLegControls.PopulatePlusAction(cmbLeg2Action);
            PopulateOrderType(cmbLeg1OrderType, true, true);
            PopulateOrderType(cmbLeg2OrderType, true, false);
        }

        void RecordOldOrderValues()
        {
            // Nothing is recorded while the ticket is being laid out, so layout changes cannot
            // overwrite remembered prices.
            if (InLayoutTicket) return;
            TradeLeg leg = CurrentOrder.GetLeg(0);
            if (leg == null) return;

            // Stores the limit and stop prices under the leg's current order type, replacing any
            // earlier entry for that type, so UpdatePriceDefaults can restore them when the user
            // returns to that type.
            oldOrderValues[leg.OrderType] = new Tuple<decimal, decimal>(leg.LimitPrice, leg.StopPrice);
        }

        void UpdatePriceDefaults(OrderType oldOrderType, OrderUpdateType updateType)
        {
            // Fills the leg's limit or stop price, and the matching numeric field, for the newly
            // selected order type. It uses prices remembered for that type, or else values derived
            // from the current quote and the account's bracket defaults. It also switches
            // numPrice1's increments and format for the trailing types and settles the leg's
            // LimitPriceType.
            TradeLeg leg = CurrentOrder.GetLeg(0);
            if (leg == null) return;

            Tuple<decimal, decimal> oldvals = null;
            decimal oldLimitVal = 0;
            decimal oldStopVal = 0;
            // The lookup uses the new order type. With no entry, both values stay zero, which the
            // cases below treat as no remembered price.
            if(oldOrderValues.TryGetValue(leg.OrderType, out oldvals))
            {
                oldLimitVal = oldvals.Item1;
                oldStopVal = oldvals.Item2;
            }

            // The reference quote is the parent's last price, or else the stored symbol's last
            // price. It is zero when neither is available.
            decimal curQuoteVal = 0;
            if (this.TradeParent != null)
                curQuoteVal = (decimal)this.TradeParent.QuoteLast;
            
            if(curQuoteVal == 0 && !string.IsNullOrWhiteSpace(leg.Symbol))
            {
                curQuoteVal = (decimal)(StoredData.SData.Current.FindSymbolItem(leg.Symbol)?.Last ?? 0.0);
            }

            OrderPriceType newPriceType = OrderPriceType.None;

            // forceDefault is true unless the update is a recosting or an action change. When
            // true, defaults overwrite existing nonzero prices; otherwise they only fill prices
            // that are zero. The order-type handler passes NONE, so a type change forces defaults.
            bool forceDefault = (updateType & (OrderUpdateType.ReCostingTicket | OrderUpdateType.ActionChanged)) == 0; 

            
            // TStop gets whole-number increments and integer format. TStopPT uses the settings'
            // percent increment, with integer format only when that increment is 1. Leaving either
            // type restores the ticket's price format and the account's price spins.
            if (leg.OrderType != oldOrderType)
            {
                if (leg.OrderType == OrderType.TStop)
                {
                    numPrice1.SetCustomIncrement(1.0M);
                    numPrice1.CustomFormat = MTSettings.IntegerFormat;
                }
                else if (leg.OrderType == OrderType.TStopPT)
                {
                    MTTradeTicketSettings settings = CurrentTicketSettings;
                    if (settings != null)
                    {
                        numPrice1.SetCustomIncrement(settings.TrailingParamPercentInc);
                        if (settings.TrailingParamPercentInc == 1m)
                            numPrice1.CustomFormat = MTSettings.IntegerFormat;
                    }
                }
                else if ((oldOrderType == OrderType.TStop || oldOrderType == OrderType.TStopPT) && leg.OrderType != oldOrderType)
                {
                    numPrice1.CustomFormat = this.priceFormat;
                    if (this.TradeParent != null && this.TradeParent.Account != null)
                        numPrice1.SetCustomIncrements(this.TradeParent.Account.TA_PRICE_Spins);
                }
            }


            switch (leg.OrderType)
            {
                case OrderType.None:
                    break;
                case OrderType.Market:
                    break;
                case OrderType.Limit:
                case OrderType.OCO:
                case OrderType.LOC:
                    // With no remembered limit, the quote is used only when coming from outside
                    // the Limit, OCO and LOC family. For example, going from Market to Limit with
                    // no history and a last price of 25.10 sets the limit to 25.10.
                    if (oldLimitVal == 0.0M && oldOrderType != OrderType.Limit && oldOrderType != OrderType.OCO && oldOrderType != OrderType.LOC)
                        oldLimitVal = curQuoteVal;

                    if (oldLimitVal != decimal.Zero && ( (leg.LimitPrice == decimal.Zero) || forceDefault) )
                    {
                        leg.LimitPrice = oldLimitVal;
                        this.numPrice1.Value = leg.LimitPrice;
                    }
                    break;
                case OrderType.StopMarket:
                    // The bracket-default stop is computed only when coming from outside the stop
                    // family, so switching between StopMarket, StopLimit and StopLimitAlt keeps
                    // the current stop.
                    if (oldStopVal == 0.0M && oldOrderType != OrderType.StopMarket && oldOrderType != OrderType.StopLimit && oldOrderType != OrderType.StopLimitAlt)
                        oldStopVal = TradeParent.Account.GetBracketDefaultLow(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);

                    if (oldStopVal != decimal.Zero && (leg.StopPrice == decimal.Zero || forceDefault))
                    {
                        leg.StopPrice = oldStopVal;
                        this.numPrice1.Value = leg.StopPrice;
                    }
                    break;
                case OrderType.StopLimit:
                    if (oldStopVal == 0.0M && oldOrderType != OrderType.StopMarket && oldOrderType != OrderType.StopLimit && oldOrderType != OrderType.StopLimitAlt)
                        oldStopVal = TradeParent.Account.GetBracketDefaultLow(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);

                    // When no limit is remembered and the limit will be replaced, the limit takes
                    // the stop value, so both prices start equal.
                    if (oldLimitVal == decimal.Zero && (leg.LimitPrice == decimal.Zero || forceDefault))
                        oldLimitVal = oldStopVal;

                    if (oldStopVal != decimal.Zero && (leg.StopPrice == decimal.Zero || forceDefault))
                    {
                        leg.StopPrice = oldStopVal;
                        this.numPrice1.Value = leg.StopPrice;
                    }

                    if (oldLimitVal != decimal.Zero && (leg.LimitPrice == decimal.Zero || forceDefault))
                    {
                        leg.LimitPrice = oldLimitVal;
                        this.numPrice2.Value = leg.LimitPrice;
                    }
                    break;
                case OrderType.StopLimitAlt:
                    // StopLimitAlt computes any missing value from the bracket defaults whatever
                    // the previous type was. The high goes to LimitPrice and numPrice1 and the low
                    // to StopPrice and numPrice2, matching the layout in UpdateBusinessLogic.
                    if (oldStopVal == 0.0M)
                        oldStopVal = TradeParent.Account.GetBracketDefaultLow(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);

                    if (oldLimitVal == 0.0M)
                        oldLimitVal = TradeParent.Account.GetBracketDefaultHigh(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);

                    if (oldLimitVal != decimal.Zero && (leg.LimitPrice == decimal.Zero || forceDefault))
                    {
                        leg.LimitPrice = oldLimitVal;
                        this.numPrice1.Value = leg.LimitPrice;
                    }

                    if (oldStopVal != decimal.Zero && (leg.StopPrice == decimal.Zero || forceDefault))
                    {
                        leg.StopPrice = oldStopVal;
                        this.numPrice2.Value = leg.StopPrice;
                    }
                    break;
                case OrderType.TStopTick:
                case OrderType.TStopDLR:
                case OrderType.TStopPT:
                case OrderType.TStop:
                    // The trailing stop offset is always overwritten, whatever forceDefault is,
                    // with the remembered value or 1.
                    if (oldStopVal == 0.0M)
                        oldStopVal = 1M;
                    leg.StopPrice = oldStopVal;
                    numPrice1.Value = leg.StopPrice;
                    break;
                case OrderType.TStopLimit:
                    // The default offset is the distance from the quote to the bracket default
                    // high for a buy, or to the low for a sell. For example, a buy with quote 100
                    // and default high 101 gives an offset of 1. Any zero input or result falls
                    // back to 1.
                    if (oldStopVal == decimal.Zero)
                    {
                        decimal quote = curQuoteVal;
                        if (leg.IsBuy)
                        {
                            quote = this.TradeParent.Account.GetBracketDefaultHigh(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);
                            oldStopVal = quote - curQuoteVal;
                        }
                        else
                        {
                            quote = this.TradeParent.Account.GetBracketDefaultLow(null, leg.Symbol, curQuoteVal, this.CurrentMinTickSize);
                            oldStopVal = curQuoteVal - quote;
                        }

                        if(oldStopVal == decimal.Zero || quote == decimal.Zero || curQuoteVal == decimal.Zero)
                            oldStopVal = 1M;
                    }

                    if (oldStopVal != decimal.Zero && (leg.StopPrice == decimal.Zero || forceDefault))
                    {
                        leg.StopPrice = oldStopVal;
                        numPrice1.Value = leg.StopPrice;
                    }
                    // With no limit basis, the limit offset is reset to 0 and the basis becomes
                    // BasisPoints if the settings allow it, else OffsetPercent.
                    if (leg.LimitPriceType == OrderPriceType.None)
                    {
                        numPrice2.Value = 0;
                        leg.LimitPrice = 0;
                        OrderPriceType settingBasis = this.CurrentTicketSettings.TStopLimitBasis;
                        if ((settingBasis & OrderPriceType.BasisPoints) != 0)
                            leg.LimitPriceType = OrderPriceType.BasisPoints;
                        else
                            leg.LimitPriceType = OrderPriceType.OffsetPercent;
                        newPriceType = leg.LimitPriceType;
                    }
                    else
                    {
                        switch (leg.LimitPriceType)
                        {
                            case OrderPriceType.None:
                                break;
                            case OrderPriceType.BasisPoints:
                                // As in UpdateBusinessLogic, a basis-points limit is displayed
                                // divided by 100.
                                numPrice2.Value = leg.LimitPrice / 100.0m;
                                break;
                            case OrderPriceType.OffsetPercent:
                                numPrice2.Value = leg.LimitPrice;
                                break;
                            case OrderPriceType.Price:
                                numPrice2.Value = leg.LimitPrice;
                                break;
                        }

                        newPriceType = leg.LimitPriceType;
                    }
                    break;
                case OrderType.GuaranteedStop:
                    break;
                case OrderType.Pegged:
                    break;
                case OrderType.TrailingStopLimitPCT:
                    break;
                case OrderType.Forex:
                    break;
                case OrderType.MTL:
                    break;
                default:
                    break;
            }
            
            // For every type except TStopLimit, newPriceType stays None, so both entry modes are
            // switched off here.
            switch(newPriceType)
		    {
			    case OrderPriceType.None:
                    this.numPrice2.SetEntryModePercent(false);
                    this.numPrice2.SetEntryModeOffset(false);
                    break;
                case OrderPriceType.BasisPoints:
                    this.numPrice2.SetEntryModePercent(true);
                    break;
                case OrderPriceType.OffsetPercent:
                    this.numPrice2.SetEntryModeOffset(false);
                    break;
                default:
                    break;
		    }
            
            // This runs on every call, so leaving TStopLimit clears the leg's limit basis back to
            // None.
            leg.LimitPriceType = newPriceType;
        }

        /// <summary>
        /// Update the displayed max size and related enable/disable controls
        /// </summary>
        public override void UpdateDisplaySize()
        {
            MTTradeTicketSettings settings = CurrentTicketSettings;
			if (settings == null) return;

			TradeLeg leg = CurrentOrder.GetLeg(0);

            // Display size appears only when the control allows it, the order is a Limit and the
            // settings approve it for this leg.
            bool show = (this.ShowDisplaySize && (leg.OrderType == OrderType.Limit) && settings.ShowDisplaySize(leg));

            labDisplaySize.Visible = numDisplaySize.Visible = show;
            // The field is loaded from the leg, with null shown as 0, and is cleared when hidden.
            numDisplaySize.Value = leg.DisplaySize ?? 0;
            if (show)
            {
                // Crypto instruments step by the account's price spins, and others by
                // defDisplaySizeInc.
                if (this.TradeParent.IsCryptoCurrency)
					numDisplaySize.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
				else
					numDisplaySize.SetCustomIncrements(defDisplaySizeInc);
            }
            else
                numDisplaySize.Value = 0M;

            // The estimate is recomputed only when its current visibility disagrees with
            // EstimateShouldShow.
            if (labOrderEstimate.Visible != EstimateShouldShow)
                UpdateEstimate();
        }
        #endregion Business Logic

        #region #--Event Handlers
        private void cmbOrderType_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Blank text is ignored, as happens while the combo is being cleared.
                if (string.IsNullOrWhiteSpace(cmbOrderType.Text)) return;

                (base.ActiveControl as MTNumericEdit)?.AcceptChange();

                TradeLeg leg = CurrentOrder.GetLeg(0);
                if (leg == null) return;

                // Recording must come before OrderType changes, because the values are stored
                // under the old type.
                RecordOldOrderValues();

                OrderType oldOrderType = leg.OrderType; 
                leg.OrderType = (OrderType)EnumUtil.GetStringEnum(typeof(OrderType), cmbOrderType.Text);
                // During layout only the leg's type is updated, and all control refreshes are
                // skipped.
                if (InLayoutTicket) return;

                UpdateBusinessLogic();
				// Defaults are applied only when the type really changed, and the NONE update type
				// forces them over existing prices.
				if(oldOrderType != leg.OrderType)
					UpdatePriceDefaults(oldOrderType, OrderUpdateType.NONE);

                UpdatePricePegs(leg);
                UpdateConditionalButtons(true);
                UpdateEstimate();
            }
            catch (Exception err)
            {
                // Errors are logged and not rethrown, so a failed refresh leaves the ticket in its
                // partly updated state.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, err);
            }
        }


        private decimal Numeric_ValueChanged(C1.Win.C1Input.C1NumericEdit control, decimal defaultValue)
        {
            decimal val = defaultValue;
            try
            {
                // The control's Text is parsed rather than its Value, so an empty or unparsable
                // entry returns defaultValue.
                if (decimal.TryParse(control.Text, out val))
                    return val;
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }

        private void numQTY_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg leg = CurrentOrder.GetLeg(0);
            if (leg == null) return;
            
            decimal val = this.Numeric_ValueChanged(this.numQTY, leg.Quantity);
            // OnCurrentQTYChanged fires only on a real change, but the estimate is refreshed on
            // every event.
            if(val != leg.Quantity)
            {
                leg.Quantity = val;
                this.OnCurrentQTYChanged();
            }
            UpdateEstimate();
        }

        public override decimal CurrentQTY
        {
            get => base.CurrentQTY;
            set
            {
                // Traces the old and new quantity when logging level 10 is enabled.
                if (MTLogging.Level(10))
                    Trace.WriteLine($"TradeTicketUC.CurrentQTY.Set - CurrentQTY={CurrentQTY}, value={value} on {this.MTParent?.SafeText}");
                base.CurrentQTY = value;
                // The base value is set untouched, and the control is written only when it
                // differs. For non-crypto instruments the value passes through MTTruncate(0)
                // first.
                if (this.numQTY.GetValue(0M) != value)
                {
                	bool isCrypto = this.TradeParent.IsCryptoCurrency || this.TradeParent.IsCryptoSite;
					if (!isCrypto) value = value.MTTruncate(0);                	
					this.numQTY.Value = value;
                }
            }
        }

        private void numDisplaySize_ValueChanged(object sender, EventArgs e)
        {
            // The guard stops re-entry, because writing numDisplaySize.Value below raises this
            // event again.
            if (InDisplaySizeUpdate) return;
            InDisplaySizeUpdate = true;
            try
            {
                TradeLeg leg = CurrentOrder.GetLeg(0);
                if (leg == null) return;

                decimal val = this.Numeric_ValueChanged(this.numDisplaySize, leg.DisplaySize ?? 0);

                decimal adjusted = val;

                switch (leg.Symbol.GetSymbolType())
                {
                    case SymbolType.Future:
                    case SymbolType.Option:
                        // Futures and options round to the nearest multiple of 10, with midpoints
                        // going to the even multiple: 24 gives 20, 25 gives 20 and 35 gives 40. A
                        // nonzero value that rounds to 0, such as 4, becomes 10.
                        adjusted = (int)Math.Round((double)val / 10.0, 0) * 10;
                        if (val != 0 && adjusted == 0) adjusted = 10;
                        break;
                }

                // Zero is stored as null, meaning no display size.
                if (adjusted == 0)
                    leg.DisplaySize = null;
                else
                    leg.DisplaySize = adjusted;

                // The control is rewritten only when rounding changed the value.
                if (val != adjusted)
                    this.numDisplaySize.Value = adjusted;
            }
            finally
            {
                InDisplaySizeUpdate = false;
            }
        }
        #endregion Event Handlers

        #region #--Drag & Drop
        #endregion Drag & Drop	
    }
}
