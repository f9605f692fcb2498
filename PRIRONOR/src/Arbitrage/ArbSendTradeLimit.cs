/*
 * Opens prefilled with a side, quantity and limit price, all of which the user can edit. On Send
 * it checks that the account may trade and parses both numbers in the current culture. It then
 * asks for the trading password before building a one-leg limit order. The order goes out through
 * the account's trade streamer, and the status label reports errors or that the order was sent.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// Sends one limit order of a pair's symbol on one site's account by hand (buy or sell, the
	/// quantity and the limit price), through the account's trade streamer and the trading
	/// password prompt.
	/// </summary>
	public class ArbSendTradeLimit : Form
	{
		private readonly TradeAccount Account;
		private readonly string Symbol;
		private readonly ComboBox cmbAction = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
		private readonly TextBox txtQty = new TextBox() { Width = 100 };
		private readonly TextBox txtPrice = new TextBox() { Width = 100 };
		private readonly Label labStatus = new Label() { AutoSize = true };

		public ArbSendTradeLimit(TradeAccount account, string symbol, bool buy, double qty, double price)
		{
			Account = account;
			Symbol = symbol;
			Text = "Limit order: " + symbol + " on " + (account?.DisplayName ?? "?");
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ClientSize = new Size(360, 110);
			cmbAction.Items.AddRange(new object[] { OrderAction.Buy, OrderAction.Sell });
			cmbAction.SelectedItem = buy ? OrderAction.Buy : OrderAction.Sell;
			// Prints up to eight decimals without trailing zeros in the current culture, the same
			// culture the click handler parses with. For example, 0.5 shows as 0.5, or as 0,5
			// where the comma is the decimal sign.
			txtQty.Text = qty.ToString("0.########", CultureInfo.CurrentCulture);
			txtPrice.Text = price.ToString("0.########", CultureInfo.CurrentCulture);
			Button btSend = new Button() { Text = "Send" };
			btSend.Click += BtSend_Click;
			FlowLayoutPanel flow = new FlowLayoutPanel() { Dock = DockStyle.Fill };
			flow.Controls.AddRange(new Control[] { cmbAction, new Label() { Text = "Qty", AutoSize = true }, txtQty, new Label() { Text = "Limit", AutoSize = true }, txtPrice, btSend, labStatus });
			Controls.Add(flow);
		}

		private void BtSend_Click(object sender, EventArgs e)
		{
			if (Account == null || !TradeAccount.AllowTrading(Account, "Arbitrage")) return;
			if (!double.TryParse(txtQty.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double qty) || qty <= 0
				|| !double.TryParse(txtPrice.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double price) || price <= 0)
			{
				labStatus.Text = "Quantity and limit price must be above 0";
				return;
			}
			// When ShowTradeAuth returns true, Send runs only from its callback and only if ok is
			// true; when it returns false, Send runs at once.
			if (TradingAuthPrompt.ShowTradeAuth(this, Account, ok => { if (ok) Send(qty, price); })) return;
			Send(qty, price);
		}

		private void Send(double qty, double price)
		{
			IBaseStreamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);
			if (streamer == null)
			{
				labStatus.Text = "The account is not connected";
				return;
			}
			Order order = new Order(TradeCommandType.NewOrder) { TargetAccountID = Account.AccountID };
			TradeLeg leg = order.AddLeg();
			leg.Symbol = Symbol;
			leg.Action = (OrderAction)cmbAction.SelectedItem;
			leg.OrderType = OrderType.Limit;
			leg.Quantity = (decimal)qty;
			leg.LimitPrice = (decimal)price;
			streamer.TradeSendCommand(order);
			// Set as soon as TradeSendCommand returns; no reply from the site is awaited.
			labStatus.Text = "Sent";
		}
	}
}
