using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The developer option risk window's combo order panel: the order type list, the price
    /// (slider between the combo's bid and ask, or typed) and sending all enabled legs as one
    /// order to the account's trade streamer behind the trading password.
    /// </summary>
    public partial class AAATESTOptionRiskWindow
    {
        /// <summary>This window is shared as a picture; it has no text form.</summary>
        public string GetShareText(ShareAction shareParams)
        {
            return null;
        }

        /// <summary>
        /// Fills the order type list with the types the account's trade settings allow for
        /// options, keeping the type chosen before when it is still allowed.
        /// </summary>
        private void PopulateOrderType(MTThemedComboBox control)
        {
            OrderType current = GetOrderType();
            OrderType allowed = OrderType.Market | OrderType.Limit;
            var streamer = Account == null ? null : MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
            MTTradeTicketSettings ts = streamer?.GetTradeTicketSettings(Account.AccountID, SymbolType.Option);
            if (ts != null) allowed = ts.OrderType;

            control.ClearItems();
            foreach (OrderType ot in new[] { OrderType.Market, OrderType.Limit })
            {
                if ((allowed & ot) == ot)
                    control.AddItem(MTTradeUtil.GetOrderTypeDesc(ot));
            }
            if (current == OrderType.None || !SetOrderType(current))
            {
                if (control.ListCount > 0) control.SelectedIndex = Math.Min(1, control.ListCount - 1);
            }
        }

        private void CmbOrderType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The price only applies to limit orders.
            numPrice.Enabled = GetOrderType() != OrderType.Market;
            priceSlider.Enabled = numPrice.Enabled;
        }

        private void priceSlider_ValueChanged(object sender, EventArgs e)
        {
            if (_numPriceChanging) return;
            _sliderPriceChanging = true;
            try
            {
                numPrice.Value = priceSlider.Value;
            }
            finally
            {
                _sliderPriceChanging = false;
            }
        }

        private void NumPrice_TextChanged(object sender, EventArgs e)
        {
            if (_sliderPriceChanging) return;
            _numPriceChanging = true;
            try
            {
                decimal v;
                if (decimal.TryParse(numPrice.Text, System.Globalization.NumberStyles.Any, MiscUtil.AppCulture, out v))
                    priceSlider.Value = v;
            }
            finally
            {
                _numPriceChanging = false;
            }
        }

        /// <summary>
        /// Builds one order of all enabled legs (buy or sell each, with its quantity), of the
        /// chosen type at the chosen price, and sends it once the trading password is given.
        /// </summary>
        private void btSubmit_Click(object sender, EventArgs e)
        {
            if (!TradeAccount.AllowTrading(Account, "Sending Orders")) return;
            var legs = Opt.Where(O => O.Enabled && !string.IsNullOrWhiteSpace(O.Symbol) && O.Qty != 0).ToList();
            if (legs.Count == 0) return;

            var order = new Order(TradeCommandType.NewOrder);
            OrderType type = GetOrderType();
            foreach (var o in legs)
            {
                TradeLeg leg = order.AddLeg();
                leg.Symbol = o.Symbol;
                leg.Quantity = Math.Abs(o.Qty);
                leg.Action = o.BuySell ? OrderAction.Buy : OrderAction.Sell;
                leg.OrderType = type;
                if (type != OrderType.Market)
                    leg.LimitPrice = Convert.ToDecimal(numPrice.Value);
            }
            order.TargetAccountID = Account.AccountID;
            _currentOrder = order;
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _submitOrder, default(System.Drawing.Point), ToolStripDropDownDirection.BelowRight, true)) return;
            _submitOrder(true);
        }

        private void _submitOrder(bool Authenticated)
        {
            if (!Authenticated || _currentOrder == null) return;
            try
            {
                IBaseStreamer store = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
                if (store == null) return;
                PendingCommands.Add(_currentOrder, (object)null);
                lastSentCommand = _currentOrder.CommandID;
                lastSentClientOrderID = _currentOrder.ClientOrderID;
                // The button waits for the reply (TradeManager_CommandCompleted).
                submitOrigButtonText = submitOrigButtonText ?? btSubmit.Text;
                btSubmit.Text = "SENDING...";
                btSubmit.Enabled = false;
                store.TradeSendCommand(_currentOrder);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// The reply to an order of this window: the send button comes back, and a failure is
        /// shown with the order's description.
        /// </summary>
        private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
        {
            if (args == null || args.Handled) return;
            ITradeCommand command = args.Command;
            if (command == null || !PendingCommands.Contains(command.CommandID)) return;
            if (MTLogging.Level(1))
                Trace.WriteLine(string.Format("AAATESTOptionRiskWindow TRADE COMMAND COMPLETED: Success={0}, {1}", args.IsSuccess, args.EventText));
            if (!args.IsSuccess) args.Handled = true;
            UIPost(delegate
            {
                if (IsClosed || IsDisposed) return;
                btSubmit.Enabled = true;
                if (submitOrigButtonText != null) btSubmit.Text = submitOrigButtonText;
                if (!args.IsSuccess && args.EventType != MTErrorObj.ErrorTypes.Error)
                    TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Order - " + command.GetCommandActionDesc(), args.EventText, command.GetDescription(), null, null, null, null, null,
                        eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning, 1, null, false);
            });
        }
    }
}
