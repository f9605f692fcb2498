using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using C1.Win.C1Input;
using C1.Win.C1List;
using Newtonsoft.Json.Linq;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The trade ticket's event handlers and submit path (the parts the compact ticket has in
    /// TradeTicketCompactUC.cs), and the conditional legs: the conditional type boxes, the two
    /// plus legs (ConditionalLegControls) and their handlers.
    /// </summary>
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        private void numPrice1_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null)
                return;
            MTNumericEdit control = sender as MTNumericEdit;
            switch (firstLeg.OrderType)
            {
                // Price 1 maps to the limit for LMT, LOC, LOO and STPPRT, and to the stop or
                // offset for every other priced type. This must match what UpdateBusinessLogic
                // puts into the field.
                case OrderType.Limit:
                case OrderType.LOC:
                case OrderType.LOO:
                case OrderType.STPPRT:
                    firstLeg.LimitPrice = Numeric_ValueChanged(control, firstLeg.LimitPrice);
                    break;
                case OrderType.StopMarket:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.StopLimit:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.MTL:
                case OrderType.TStopDLR:
                case OrderType.TStop:
                case OrderType.MKTPRT:
                case OrderType.OFS:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
            }
            UpdateEstimate();
        }

        private void numPrice2_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null)
                return;
            MTNumericEdit control = sender as MTNumericEdit;
            switch (firstLeg.OrderType)
            {
                case OrderType.StopLimit:
                    firstLeg.LimitPrice = Numeric_ValueChanged(control, firstLeg.LimitPrice);
                    break;
                case OrderType.STPPRT:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.OFS:
                    if (control.EntryModePercent)
                    {
                        firstLeg.LimitPrice = 100 * control.GetValue(firstLeg.LimitPrice / 100);
                        firstLeg.LimitPriceType = OrderPriceType.OffsetPercent;
                    }
                    else
                    {
                        firstLeg.LimitPrice = control.GetValue(firstLeg.LimitPrice);
                        firstLeg.LimitPriceType = OrderPriceType.OffsetPoints;
                    }
                    // The OFS limit offset is stored as a percentage times 100 when the field is
                    // in percent entry mode. The field shows the fraction, so an entry of 0.5 is
                    // stored as LimitPrice 50. In offset mode the value is stored as entered. In
                    // both modes LimitPriceType is set here, so later reads know how to scale the
                    // value back.
                    break;
            }
        }

        private void numPrice2_EntryModeChanged(object sender, EventArgs e)
        {
            // Spin steps follow the entry mode: percent steps, price steps, or the account's spins
            // in plain price mode.
            MTNumericEdit control = numPrice2;
            if (control.EntryModePercent)
                control.SetCustomIncrements(MTSettings.DEFAULT_PERCENT_Spins);
            else if (control.EntryModeOffset)
                control.SetCustomIncrements(MTSettings.DEFAULT_PRICE_Spins);
            else if (TradeParent != null && TradeParent.Account != null)
                control.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
        }

        private void UpdateEstimate()
        {
            try
            {
                decimal currentMarket = 0;
                if (TradeParent == null)
                {
                    var symbol = CurrentOrder.GetLeg(-1)?.Symbol;
                    if (!string.IsNullOrWhiteSpace(symbol))
                    {
                        var symbolData = SData.Current.FindSymbolItem(symbol, true);
                        if (symbolData != null)
                            currentMarket = Convert.ToDecimal(symbolData.Last);
                    }
                }
                else
                    currentMarket = Convert.ToDecimal(TradeParent.QuoteLast);

                strOrderEstimate = TradeUtil.GetOrderEstimateString(CurrentOrder, currentMarket, IsCrypto);

                labOrderEstimate.Text = strOrderEstimate;
                if (labEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow)
                {
                    if (labEstShowFirstTime)
                    {
                        labEstShowFirstTime = false;
                        labEstimateLab.Text = "Est";
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        private bool EstimateShouldShow
        {
            get
            {
                // The estimate shares the second row with the second price and the display size.
                // It shows only when both are hidden and there is estimate text.
                return !numPrice2.Visible && !numDisplaySize.Visible && !string.IsNullOrWhiteSpace(strOrderEstimate);
            }
        }

        private void cmbAction_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // In button mode the action comes from the clicked button, so combo changes are
                // ignored.
                if (string.IsNullOrWhiteSpace(cmbAction.Text) || UseActionButtons)
                    return;

                var leg = CurrentOrder.GetLeg(0);
                if (leg == null)
                    return;

                leg.Action = (OrderAction)EnumUtil.GetStringEnum(typeof(OrderAction), cmbAction.Text);
                if (leg.IsBuy)
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.PawnYellow);
                else if (leg.IsSell)
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.PawnRed);
                else
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.Black);

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void cmbAction_FetchRowStyle(object sender, FetchRowStyleEventArgs e)
        {
            // Rows are colored by side: buy operations yellow, sell operations red.
            OrderAction thisAction = (OrderAction)EnumUtil.GetStringEnum(typeof(OrderAction), cmbAction.GetItemText(e.Row, 0));
            if ((thisAction & OrderAction.AllBuys) > 0)
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.PawnYellow);
            else if ((thisAction & OrderAction.AllSells) > 0)
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.PawnRed);
            else
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.Black);
        }

        private void cmbTIF_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(cmbTIF.Text))
                return;

            CurrentOrder.GetLeg(0).TIF = (OrderTimeInForce)EnumUtil.GetStringEnum(typeof(OrderTimeInForce), cmbTIF.Text);
            // The leg keeps the TIF picked during layout, but the follow-up steps run only for
            // trader changes.
            if (InLayoutTicket)
                return;
            (ActiveControl as MTNumericEdit)?.AcceptChange();
            UpdateBusinessLogic();
        }

        private void CmbRoute_SelectionChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The "----" entry is a separator in the route list and must never be selected. The
            // change is cancelled, and the nearest real route is chosen after the event finishes,
            // because the combo cannot be changed from inside its own SelectionChanging.
            if (cmbRoute.WillChangeToText == "----")
            {
                e.Cancel = true;
                var targetIndex = cmbRoute.WillChangeToIndex;
                
                MTParent.UIPost((a) =>
                {
                    if (MTParent != null && !MTParent.IsClosed)
                    {
                        _updateRouteSkipSeparator(targetIndex);
                    }
                }, null, MTErrorObj.Actions.ShowToUser);
            }
        }

        private void _updateRouteSkipSeparator(int targetIndex)
        { 
            // Skip the seperator line to the next index

            if (!(enabledRoutes != null && targetIndex >= 1 && targetIndex <= enabledRoutes.Count - 2)) // Can't be the first one if we're calling _updateRouteSkipSeparator
                return;

            string currentValue = cmbRoute.Text;
            if (string.IsNullOrWhiteSpace(currentValue))
                return;

            int currIndex = enabledRoutes.IndexOf(currentValue);

            if (currIndex < 0)
                return;

            // Determine if going thru forward or backward increment
            if      (targetIndex < currIndex)  targetIndex--;
            else if (targetIndex > currIndex)  targetIndex++;
            else // We shouldn't get here... 
                return;

            if (enabledRoutes[targetIndex] == "----")  // Second try, give up
                return;
            cmbRoute.Text = enabledRoutes[targetIndex];
        }

        private void cmbRoute_TextChanged(object sender, EventArgs e)
        {
            // A pending change to the separator is ignored, so the leg never gets "----" as its
            // route.
            if (cmbRoute.WillChangeToText == "----")
            {
                return;
            }

            (ActiveControl as MTNumericEdit)?.AcceptChange();
            var leg = CurrentOrder.GetLeg(0);
            if (leg == null)
                return;
            leg.Routing = cmbRoute.Text;

            UpdateDisplaySize();
            labEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;
            // Order types, time-in-force and special instructions may each be narrowed per route,
            // so all three lists are rebuilt after the route changes.
            PopulateOrderType(cmbOrderType);
            PopulateTIF();
            PopulateSpInst();
        }

        private OrderSpInstructions GetSpInstValue(string value)
        {
            OrderSpInstructions newInst = OrderSpInstructions.None;
            try
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (value == "-None-")
                        newInst = OrderSpInstructions.None;
                    else if (value.Contains(' '))
                    {
                        string[] words = value.Split(' ');
                        newInst = (OrderSpInstructions)((OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), words[0]) |
                                                            (OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), words[1]));
                    }
                    else
                        newInst = (OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), value);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            return newInst;
        }

        private void cmbSpInst_TextChanged(object sender, EventArgs e)
        {
            IOrderLeg firstLeg = null;
            try
            {
                firstLeg = CurrentOrder.GetLeg(0);
                if (firstLeg == null)
                    return;
                OrderSpInstructions spInst = GetSpInstValue(cmbSpInst.Text);
                // "-None-" clears the stored instruction instead of saving Unknown.
                if (spInst == OrderSpInstructions.None)
                    ((TradeLeg)firstLeg)._spInstructions = null;
                else
                    firstLeg.SpInstructions = spInst;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void txtSymbol_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                AcceptSymbolChange();
            }
        }

        private void txtSymbol_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= 'a' && e.KeyChar <= 'z')
            {
                // Symbols are typed in upper case.
                e.KeyChar = e.KeyChar.ToString().ToUpperInvariant()[0];
            }
        }

        private void txtSymbol_ValueChanged(object sender, EventArgs e)
        {
            AcceptSymbolChange();
        }

        public override void PositionSymbolButtons()
        {
            // Notifications are paused while symbol and account are set, and resumed even if the
            // update throws.
            btLocateReserve.PauseNotify(true);
            try
            {
                btLocateReserve.Symbol = txtSymbol.Text.Trim();
                btLocateReserve.Account = TradeParent?.Account?.AccountKey;
                btLocateReserve.Update();
            }
            finally
            {
                btLocateReserve.PauseNotify(false);
            }

            // Show if location image is available
            ShowLocateReserveButton = (btLocateReserve.pic?.Pic != null);

            // Show if the symbol is locked, or SSR is active. The actual flag doesn't matter, only if it is non-zero.
            var s = Halts.GetHalt(txtSymbol.Text.Trim());
            // The halted icon shows for any nonzero halt flag or for an active short-sale
            // restriction.
            ShowHalted = s != null && (s.Flag != (byte)0 || s.SSRI );

            // The symbol box ends where the action combo above it ends (the price box stands right of
            // it, under the order type), less room for each visible icon. The icons are then placed
            // after the box in order: halted first, then locate.
            int _width = cmbAction.Right - txtSymbol.Left;
            if (ShowLocateReserveButton)
                _width -= btLocateReserve.Width + 1;
            if (ShowHalted)
                _width -= btHalted.Width + 1;
            txtSymbol.Width = _width;

            btLocateReserve.SuppressShow = !txtSymbol.Visible;
            if (ShowHalted && txtSymbol.Visible)
            {
                btHalted.Left = txtSymbol.Left + _width + 2;
                btHalted.Top = txtSymbol.Top + (txtSymbol.Height - btHalted.Height) / 2 + 1;
                btHalted.Visible = true;
                _width += btHalted.Width + 1;
            }
            else
                btHalted.Visible = false;


            btLocateReserve.SuppressShow = !txtSymbol.Visible;
            if (ShowLocateReserveButton && txtSymbol.Visible)
            {
                btLocateReserve.Left = txtSymbol.Left + _width + 2;
                btLocateReserve.Top = txtSymbol.Top + (txtSymbol.Height - btLocateReserve.Height) / 2 + 1;
                btLocateReserve.Visible = (btLocateReserve.pic.Pic != null);
            }
            else
                btLocateReserve.Visible = false;
        }

        private void AcceptSymbolChange()
        {
            if (InSymbolValueChanged) return;
            InSymbolValueChanged = true;


            // The symbol change is posted to the UI thread, and the flag blocks re-entry. Writing
            // txtSymbol.Value below raises ValueChanged again, which would otherwise loop back
            // here.
            MTParent.UIPost((a) =>
            {

                try
                {
                    if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                        return;
                    // Remembered per-type prices belong to the old symbol, so they are dropped
                    // before anything else.
                    oldOrderValues.Clear();
                    var leg = CurrentOrder.GetLeg(0);
                    if (leg == null) return;

                    string oldSymbol = leg.Symbol;

                    oldSymbol = leg.Symbol;
                    if (InLayoutTicket)
                    {
                        var matchSymbolContract = new MTSymbolContract(leg.Symbol);
                        // During layout the symbol comes from the order. A symbol whose type does
                        // not match this tab's symbol type is blanked rather than shown.
                        if (TabSymbolType != SymbolType.Any && TabSymbolType != matchSymbolContract.SymbolType)
                        {
                            txtSymbol.Value = "";
                            return;
                        }
                    }
                    else
                    {
                        leg.Symbol = txtSymbol.Text.Trim();
                        if (leg.Symbol != oldSymbol && TradeParent != null)
                        {
                            // A new symbol invalidates its prices and quantity. These are zeroed
                            // before the ticket is re-sent, so the re-layout can seed fresh
                            // defaults.
                            leg.StopPrice = 0; leg.LimitPrice = 0;
                            leg.Quantity = 0;
                            TradeParent.SendToTradeTicket(this.CurrentOrder, OrderUpdateType.Symbol, true);
                        }
                    }


                    IMTData mtSymbol = null;
                    if (TradeParent == null)
                    {
                        if (!string.IsNullOrWhiteSpace(leg.Symbol))
                            mtSymbol = SData.Current.FindSymbolItem(leg.Symbol, true);
                    }
                    else 
                    {
                        mtSymbol = TradeParent.QuoteSymbolData;
                    }

                    btHalted.Symbol = leg.Symbol;

                    PositionSymbolButtons();

                    // This is taken before the peg buttons get the new data. It decides whether
                    // they refresh their prices after SetTradeSymbol.
                    var symbolDataChanged = pricePeg1.PegSymbolData != TradeParent?.QuoteSymbolData;
                    SetMinPriceIncrement(leg);

                    pricePeg1.PegSymbolData = mtSymbol;
                    pricePeg2.PegSymbolData = mtSymbol;

                    if (!InLayoutTicket)
                        TradeParent?.SetTradeSymbol(leg.Symbol, oldSymbol);

                    if (symbolDataChanged)
                    {
                        pricePeg1.UpdatePrice();
                        pricePeg2.UpdatePrice();
                    }
                }
                finally
                {
                    InSymbolValueChanged = false;
                }
            });
        }

        private void SetMinPriceIncrement(IOrderLeg leg)
        {
            var symbol = leg.Symbol;
            var symbolData = GetSymbolData(symbol);
            decimal minSpinIncrement = 0;
            if (symbolData != null)
                CurrentMinTickSize = minSpinIncrement = (decimal)symbolData.MinTickSize;
            var se1 = numPrice1;
            // Increments and formats are reset only when the tick size changes. MKTPRT always
            // keeps integer steps of 1.
            if (minSpinIncrement != se1.MinSpinIncrement)
            {
                se1.MinSpinIncrement = minSpinIncrement;
                if (leg.OrderType == OrderType.MKTPRT)
                {
                    numPrice1.SetCustomIncrement(1);
                    numPrice1.CustomFormat = MTSettings.IntegerFormat;
                }
                else
                {
                    numPrice1.CustomFormat = priceFormat;
                    if (TradeParent != null && TradeParent.Account != null)
                        numPrice1.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
                }
            }
            var se2 = numPrice2;
            if (minSpinIncrement != se2.MinSpinIncrement)
            {
                se2.MinSpinIncrement = minSpinIncrement;
                if (numPrice2.EntryModePercent)
                    numPrice2.SetCustomIncrements(MTSettings.DEFAULT_PERCENT_Spins);
                else if (numPrice2.EntryModeOffset)
                    numPrice2.SetCustomIncrements(MTSettings.DEFAULT_PRICE_Spins);
                else if (TradeParent != null && TradeParent.Account != null)
                    numPrice2.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
            }
        }

        public decimal CurrentMinTickSize
        {
            get
            {
                return _currentMinTickSize;
            }
            private set
            {
                // The peg buttons get the tick size only on change.
                if (_currentMinTickSize == value)
                    return;
                _currentMinTickSize = value;
                pricePeg1.MinTickSize = _currentMinTickSize;
                pricePeg2.MinTickSize = _currentMinTickSize;
            }
        }

        private void SubmitOrder(bool Authenticated)
        {
            try
            {
                try
                {
                    if (!Authenticated)
                        return;

                    EnableSubmitButtons(null, false);

                    this.LogAllText("SUBMITTING ORDER. Trade Ticket Text: \tCurrentOrder: " + this.CurrentOrder.GetDescription());
                    IBaseStreamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account, null);
                    if (tradeStreamer != null)
                    {
                        _sendOrder(tradeStreamer, _pendingSubmitOrder);
                        // Setting CurrentOrder to null resets the ticket. The submitted definition
                        // is then copied back into the new order, so the ticket keeps its settings
                        // for the next order.
                        CurrentOrder = null;
                        _pendingSubmitOrder.CopyDef(CurrentOrder);
                    }
                }
                catch (ArgumentException ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                }
            }
            finally
            {
                // re-enable the Submit buttons once the target enable time has passed, regardless of what happens above
                Task.Factory.StartNew(new Action(() => {
                    // The wait is submitTargetEnableTime minus now, converted from ticks to
                    // milliseconds by dividing by 10,000.
                    if (DateTime.UtcNow < submitTargetEnableTime && MTParent != null && !MTParent.IsClosed)
                        System.Threading.Thread.Sleep((int)((submitTargetEnableTime.Ticks - DateTime.UtcNow.Ticks) / 10000));
                    if (MTParent != null && !MTParent.IsClosed)
                    {
                        if (!MTParent.UIPost((a) =>
                            {
                                if (MTParent != null && !MTParent.IsClosed && submitButton != null)
                                {
                                    EnableSubmitButtons(null, true);
                                }
                            }, null, MTErrorObj.Actions.ShowToUser))
                        {
                            MTDelayedAction.DelayedAction(10, () =>
                            {
                                if (MTParent != null && !MTParent.IsClosed && submitButton != null)
                                {
                                    EnableSubmitButtons(null, true);
                                }
                            }, "SumbitOrder finish retry", null, this.MTParent.GetSyncContext);
                        }
                    }
                }), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("SUBMIT ORDER - Restore button");
            }
        }

        private void LogAllText(string prefix)
        {
            StringBuilder s = new StringBuilder(prefix);
            s.AppendLine();
            foreach (Control c in Controls)
            {
                if (c is Button || c is Label || c is PictureBox) { continue; }
                s.Append("control=" + c.Name + ", text=" + c.Text);
                s.AppendLine();
            }
            PricePegButton p = pricePeg1;
            if (p != null)
            {
                s.Append($"Price1 PegMode={p.PegMode}");
                if (p.PegMode != PricePegMode.None)
                {
                    switch (p.PegMode)
                    {
                        case PricePegMode.Offset:
                        case PricePegMode.OffsetPT:
                            s.Append($" offsetType={p.PegOffsetType} offsetAmount={p.PegOffsetAmount}");
                            break;
                    }
                    var symData = p.PegSymbolData as QuotePanel;
                    if (symData == null)
                        s.Append(", Peg SymData is null");
                    else
                        s.Append($", symData.Bid={symData.QuoteBid}, symData.Ask={symData.QuoteAsk}, symData.Last={symData.QuoteLast}");
                }
                s.AppendLine();
            }
            p = pricePeg2;
            if (p != null)
            {
                s.Append($"Price2 PegMode={p.PegMode}"); 
                if (p.PegMode != PricePegMode.None)
                {
                    if (p.PegMode == PricePegMode.Offset)
                        s.Append($" offsetType={p.PegOffsetType} offsetAmount={p.PegOffsetAmount}");
                    var symData = p.PegSymbolData as QuotePanel;
                    if (symData == null)
                        s.Append(", Peg SymData is null");
                    else
                        s.Append($", symData.Bid={symData.QuoteBid}, symData.Ask={symData.QuoteAsk}, symData.Last={symData.QuoteLast}");
                }
                s.AppendLine();
            }
            Trace.WriteLine(s.ToString());
        }

        private bool ConfirmOrder(Order order, out bool prompted)
        {
            prompted = false;
            if (TradeParent == null)
                return false;
            decimal currentMarket = (decimal)TradeParent.QuoteLast;
            // Returns false without prompting when there is no parent. "prompted" reports whether
            // the trader was already asked, which the authorization step uses.
            return TradeUtil.ConfirmSumit(this, TradeParent.Account, order, currentMarket, out prompted);
        }

        private void SetStatusMessage(string newValue, int statusType = 0)
        {
            try
            {
                
                MTParent.UIPost((a) =>
                {
                    try
                    {
                        // The text is only changed once the window is still open and has a handle,
                        // since the post may run after closing.
                        if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                            return;
                        labOrderStatus.Text = newValue;
                        if (statusType < 0)
                        {
                            labOrderStatus.BackColor = Color.Pink;
                            labOrderStatus.ForeColor = Color.Black;
                        }
                        else if (statusType > 0)
                        {
                            labOrderStatus.BackColor = Color.LightGreen;
                            labOrderStatus.ForeColor = Color.Black;
                        }
                        else
                        {
                            labOrderStatus.BackColor = this.BackColor;
                            labOrderStatus.ForeColor = this.ForeColor;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                    }
                });
                if (string.IsNullOrWhiteSpace(newValue))
                {
                    if (StatusMessageTimer != null)
                    {
                        StatusMessageTimer.Dispose();
                        StatusMessageTimer = null;
                    }
                }
                else
                {
                    if (StatusMessageTimer == null)
                    {
                        // One one-shot timer clears the status. Each new message re-arms it: 3 s
                        // for success, 7 s for errors and 10 s otherwise. An empty message
                        // disposes the timer.
                        StatusMessageTimer = new System.Threading.Timer(new TimerCallback(StatusMessageTimer_Callback));
                    }
                    var timerInterval = 10000;
                    if (statusType > 0) timerInterval = 3000;
                    else if (statusType < 0) timerInterval = 7000;
                    StatusMessageTimer.Change(timerInterval, -1);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        public void StatusMessageTimer_Callback(object state)
        {
            try
            {
                // The timer callback runs on a pool thread. Once the window is closed or has no
                // handle, the timer is disposed instead of posting a clear.
                if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                {
                    // Cleanup time
                    if (StatusMessageTimer != null)
                    {
                        StatusMessageTimer.Dispose();
                        StatusMessageTimer = null;
                    }
                    return;
                }
                SetStatusMessage(null, 0);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        private bool IsCrypto
        {
            get
            {
                // Crypto is treated as true when the parent says so or when the quoted symbol is a
                // coin or swap.
                var isCrypto = TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite;
                if (!isCrypto)
                {
                    switch (MTSymbolContract.GetSymbolType(TradeParent.QuoteSymbolData?.Symbol))
                    {
                        case SymbolType.Crypto:
                        case SymbolType.CryptoFut:   // swaps (perpetuals)
                            isCrypto = true;
                            break;
                    }
                }
                return isCrypto;
            }
        }

        private void HalfTheQty()
        {
            decimal newValue = Numeric_ValueChanged(numQTY, 0);
            var isCrypto = IsCrypto;
            // Crypto halves keep up to 8 decimals. Whole-unit halves are rounded with .NET's
            // default banker's rounding, so 5 becomes 2 and 7 becomes 4. A result of 0 is ignored
            // so the quantity never drops to nothing.
            if (isCrypto)
                newValue = (newValue / 2).MTTruncate(8);
            else
                newValue = Math.Round(newValue/2);
            if (newValue > 0)
                numQTY.Value = newValue;
        }

        private void DoubleTheQty()
        {
            decimal newValue = Numeric_ValueChanged(numQTY, 0);
            newValue *= 2;
            // A zero quantity stays unchanged, since doubling gives 0 and only positive results
            // are applied.
            if (newValue > 0)
                numQTY.Value = newValue;
        }

        private void btQtyHalf_Click(object sender, EventArgs e)
        {
            HalfTheQty();
        }

        private void UpdatePricePegs(IOrderLeg leg)
        {
            MTNumericEdit control = null;
            switch (leg.OrderType)
            {
                case OrderType.Limit:
                case OrderType.StopMarket:
                case OrderType.StopLimit:
                case OrderType.LOC:
                case OrderType.LOO:
                    control = numPrice1;
                    break;
            }
        }

        private void btAction_MouseEnter(object sender, EventArgs e)
        {
            // Pegged prices can be frozen while the pointer is over a send button, so the price
            // does not move just before a click.
            if (MTSettings.TRADE_PausePricePegOnActionHover)
                SuspendUpdates();
        }

        private void btAction_MouseLeave(object sender, EventArgs e)
        {
            if (MTSettings.TRADE_PausePricePegOnActionHover)
                ResumeUpdates();
        }

        private void EnableSubmitButtons(C1.Win.C1Input.C1Button mainButton, bool enable)
        {
            btSubmit.Enabled = enable;
            btBuy.Enabled = enable;
            btSell.Enabled = enable;
            if (enable)
            {
                // The original caption is restored only if a button was relabelled "Sending ..".
                // Clearing submitButton re-allows clicks.
                if (submitButton != null)
                    submitButton.Text = submitOrigButtonText;
                submitButton = null;
            }
            else if (mainButton != null)
            {
                submitButton = mainButton;
                submitOrigButtonText = this.submitButton.Text;
                // Buttons stay disabled for at least 400 ms after a send starts, even if the send
                // finishes sooner.
                submitTargetEnableTime = DateTime.UtcNow.AddMilliseconds(400);
                submitButton.Text = "Sending ..";
            }
            else
                submitTargetEnableTime = DateTime.UtcNow.AddMilliseconds(400);
        }

        public void AcceptAllChange()
        {
            numQTY.AcceptChange();
            numPrice1.AcceptChange();
            numPrice2.AcceptChange();
        }

        private void btSubmit_Click(object sender, EventArgs e)
        {
            // A non-null submitButton means a send is still in progress, so repeated clicks are
            // ignored until EnableSubmitButtons clears it.
            if (submitButton != null)
                return;

            if (!TradeAccount.AllowTrading(TradeParent.Account, MTTranslate.Main.GetMiscString("SUBMITTTINGORDERS", "Submitting Orders")))
                return;

            var button = sender as C1.Win.C1Input.C1Button;
            OrderAction buttonAction = OrderAction.None;
            // Buy and sell buttons carry their action in Tag, set by SetActionDisplayMode. The
            // Send button has no action tag, so the action picked in cmbAction is kept.
            if ((button?.Tag is OrderAction))
            {
                buttonAction = (OrderAction)button.Tag;
                if (buttonAction != OrderAction.None)
                {
                    TradeLeg firstLeg = CurrentOrder.GetLeg(-1);
                    if (firstLeg == null)
                        return;
                    firstLeg.Action = buttonAction;
                }
            }
            // Typed values are committed and the leg's action and quantity are resolved against
            // the current position before the order is copied. This way the confirmation and the
            // send see the same final order.
            AcceptAllChange();
            if (CurrentOrder.IsConditional) _addConditionalLegs(true, false);   // the plus legs as their fields hold them now
            UpdateOrderDetails(null, true);

            // The pending order is a copy made by CopyDef, plus the target account, which is
            // carried over explicitly.
            _pendingSubmitOrder = new Order();
            var order = GetUpdatedOrder();
            order.CopyDef(_pendingSubmitOrder);
            _pendingSubmitOrder.TargetAccountID = order.TargetAccountID;

            bool prompted;
            if (!ConfirmOrder(_pendingSubmitOrder, out prompted))
                return;

            EnableSubmitButtons(button, false);

            if (MTLogging.Level(10))
                LogAllText(string.Format("TRADE TICKET - SUBMIT button clicked: {0}, buttonAction={1}, Site={2}, Account={3}: \tCurrentOrder: {4}:",
                            button.Name, buttonAction, TradeParent.Account.SiteID, TradeParent.Account.Name, CurrentOrder.GetDescription()));

            var point = this.PointToScreen(button.Location);
            point.X += (button.Width * 2);
            point.Y += (button.Height);
            // When an authorization prompt is shown, it calls SubmitOrder itself with the result,
            // so this method returns. Otherwise the order is sent directly as authorized.
            if (TradingAuthPrompt.ShowTradeAuth((TradeParent as Control) ?? this, TradeParent.Account, SubmitOrder, point, ToolStripDropDownDirection.BelowLeft, prompted))
                return;

            this.SubmitOrder(true);
        }

        #region Conditional legs
        /// <summary>Makes the two plus-leg control groups once the ticket's controls are up.</summary>
        private void InitLegControls()
        {
            if (LegControls != null) return;
            LegControls = new ConditionalLegControls[]
            {
                new ConditionalLegControls(this, 1, cbPlusLeg1, labLeg1Action, cmbLeg1Action, labLeg1OrderType, cmbLeg1OrderType,
                    labLeg1Price1, numLeg1Price1, pricePegPlus11, labLeg1Value1, labLeg1Price2, numLeg1Price2, pricePegPlus12, labLeg1Value2),
                new ConditionalLegControls(this, 2, cbPlusLeg2, labLeg2Action, cmbLeg2Action, labLeg2OrderType, cmbLeg2OrderType,
                    labLeg2Price1, numLeg2Price1, pricePegPlus21, labLeg2Value1, labLeg2Price2, numLeg2Price2, pricePegPlus22, labLeg2Value2)
            };
            cbPlusLeg1.Tag = 0;
            cbPlusLeg2.Tag = 1;
            foreach (ConditionalLegControls lc in LegControls)
                lc.Show();
        }

        /// <summary>The conditional type boxes, each standing for its OrderConditionalType (Tag).</summary>
        private IEnumerable<C1CheckBox> ConditionalTypeBoxes => new C1CheckBox[] { cbConditionalNone, cbOCA, cbOTA, cbOTOCA, cbOTOTA, cbOTT };

        /// <summary>Ticks the box of the type and makes it the order's conditional type; with changed, the plus legs are rebuilt.</summary>
        private void SetConditionalType(OrderConditionalType type, bool changed)
        {
            foreach (C1CheckBox cb in ConditionalTypeBoxes)
                cb.Checked = cb.Tag is OrderConditionalType t && t == type;
            if (CurrentOrder != null) CurrentOrder.ConditionalType = type;
            if (changed) _addConditionalLegs(type != OrderConditionalType.None, false);
        }

        /// <summary>
        /// Shows which conditional types and plus legs can be used: the types the ticket settings
        /// allow (none on an account restricted from conditional orders) and, for a conditional
        /// order, the plus leg boxes. With enable, the leg fields follow their boxes.
        /// </summary>
        private void UpdateConditionalButtons(bool enable)
        {
            OrderConditionalType allowed = CurrentTicketSettings?.ConditionalType ?? OrderConditionalType.None;
            bool restricted = MTSettings.ACCOUNT_RestrictConditionalOrders;
            OrderConditionalType current = CurrentOrder?.ConditionalType ?? OrderConditionalType.None;
            foreach (C1CheckBox cb in ConditionalTypeBoxes)
            {
                OrderConditionalType t = cb.Tag is OrderConditionalType ct ? ct : OrderConditionalType.None;
                cb.Enabled = t == OrderConditionalType.None || (!restricted && (allowed & t) != 0);
                cb.Checked = t == current;
            }
            bool legsOn = !restricted && current != OrderConditionalType.None;
            cbPlusLeg1.Enabled = cbPlusLeg2.Enabled = legsOn;
            if (enable && LegControls != null)
            {
                for (int i = 0; i < LegControls.Length; i++)
                {
                    bool on = legsOn && LegControls[i].cbSelection.Checked;
                    foreach (Control c in new Control[] { LegControls[i].cmbAction, LegControls[i].cmbOrderType, LegControls[i].numPrice1, LegControls[i].numPrice2, LegControls[i].pricePeg1, LegControls[i].pricePeg2 })
                        c.Enabled = on;
                }
            }
        }

        /// <summary>
        /// With add, the order gets one leg after the main one per ticked plus leg, filled from its
        /// fields; without, the plus legs leave the order (with keepData the fields keep their
        /// values for when the legs come back).
        /// </summary>
        private void _addConditionalLegs(bool add, bool keepData)
        {
            Order order = CurrentOrder;
            if (order == null || LegControls == null) return;
            TradeLeg main = order.GetLeg(0);
            while (order.Count > 1)
                order.RemoveLeg(order.GetLeg(order.Count - 1));
            if (add && main != null)
            {
                foreach (ConditionalLegControls lc in LegControls)
                {
                    if (!lc.cbSelection.Checked) continue;
                    TradeLeg leg = main.Copy();
                    lc.GetLeg(leg, true, main.Action);
                    order.AddLeg(leg);
                }
            }
            else if (!keepData)
            {
                cbPlusLeg1.Checked = cbPlusLeg2.Checked = false;
                foreach (ConditionalLegControls lc in LegControls)
                    lc.Show(null, false);
            }
            UpdateEstimate();
        }

        private void cbConditional_Click(object sender, EventArgs e)
        {
            if (!(sender is Control c) || !(c.Tag is OrderConditionalType type)) return;
            if (type != OrderConditionalType.None && MTSettings.ACCOUNT_RestrictConditionalOrders)
            {
                MTSettings.ACCOUNT_AccessPrompt(ParentForm, LoginFlags.ConditionalOrder, null, null, false, true, false, true);
                type = OrderConditionalType.None;
            }
            SetConditionalType(type, true);
            UpdateConditionalButtons(true);
        }

        private void cbPlus_Click(object sender, EventArgs e)
        {
            if (LegControls == null || !(sender is C1CheckBox cb) || !(cb.Tag is int idx)) return;
            if (cb.Checked) LegControls[idx].Show();
            _addConditionalLegs(true, false);
            UpdateConditionalButtons(true);
        }

        private int PlusLegIndex(object sender)
        {
            if (sender == cmbLeg1Action || sender == cmbLeg1OrderType) return 0;
            if (sender == cmbLeg2Action || sender == cmbLeg2OrderType) return 1;
            return -1;
        }

        private void cmbPlusAction_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (LegControls == null || PlusLegIndex(sender) < 0) return;
            _addConditionalLegs(true, false);
        }

        private void cmbPlusOrderType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            int idx = PlusLegIndex(sender);
            if (LegControls == null || idx < 0) return;
            // The leg's fields follow its new type before the order takes it.
            TradeLeg leg = CurrentOrder?.GetLeg(idx + 1) ?? CurrentOrder?.GetLeg(0)?.Copy();
            if (leg != null)
            {
                leg.OrderType = LegControls[idx].GetOrderType();
                LegControls[idx].Show(leg, false);
            }
            _addConditionalLegs(true, false);
        }

        private void cbShowConditional_Click(object sender, EventArgs e)
        {
            ShowConditionals = cbShowConditional.Checked;
        }
        #endregion

        #region Other fields
        private void cmbAction_SelectionChangeCommitted(object sender, EventArgs e)
        {
            cmbAction_TextChanged(sender, e);
            if (!InLayoutTicket) UpdateEstimate();
        }

        /// <summary>A route typed in the box (not picked from the list) is taken when the box is left.</summary>
        private void cmbRoute_Leave(object sender, EventArgs e)
        {
            var leg = CurrentOrder?.GetLeg(0);
            if (leg == null || string.IsNullOrWhiteSpace(cmbRoute.Text) || cmbRoute.Text == "----") return;
            if (leg.Routing != cmbRoute.Text) cmbRoute_TextChanged(sender, e);
        }

        private void dateTIFDate_ValueChanged(object sender, EventArgs e)
        {
            var leg = CurrentOrder?.GetLeg(0);
            if (leg == null || !(dateTIFDate.Value is DateTime date)) return;
            leg.TIFDate = date;
        }

        /// <summary>Opens the option chain of the ticket's symbol; the option picked there comes back to the ticket.</summary>
        private void btOptionChain_Click(object sender, EventArgs e)
        {
            string symbol = CurrentOrder?.GetLeg(0)?.Symbol;
            if (string.IsNullOrWhiteSpace(symbol)) return;
            MTContentWindow.CreateInThread(typeof(OptionChainWindow), new MTSymbol(new MTSymbolContract(symbol).Symbol), false, ParentForm);
        }
        #endregion
    }
}
