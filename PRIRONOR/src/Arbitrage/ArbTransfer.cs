using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// The withdraw dialog of the arbitrage window: the currency and quantity to move from one
	/// site's account to the other's, to rebalance them after trades. The broker connections have
	/// no withdraw command, so the transfer is made at the exchange; the dialog shows what to
	/// move, with the sending account's available balance, and copies it to the clipboard.
	/// </summary>
	public class ArbTransfer : Form
	{
		private readonly TextBox txtQty = new TextBox() { Width = 140 };

		private ArbTransfer(TradeAccount fromAccount, TradeAccount toAccount, string currency, double quantity)
		{
			Text = "Withdraw " + currency;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 170);
			CryptoBalanceResult bal = fromAccount == null ? null : MTTradeManager.Current?.CryptoGetBalance(currency, fromAccount.AccountKey);
			Label lab = new Label()
			{
				Location = new Point(10, 10),
				Size = new Size(340, 80),
				Text = "From: " + (fromAccount?.DisplayName ?? "(no account)") + "\r\n"
					+ "To: " + (toAccount?.DisplayName ?? "(no account)") + "\r\n"
					+ "Currency: " + currency + "\r\n"
					+ "Available: " + (bal == null ? "-" : bal.Available.ToString("#,##0.########", CultureInfo.CurrentCulture))
			};
			Label labQty = new Label() { Text = "Quantity:", Location = new Point(10, 98), AutoSize = true };
			txtQty.Location = new Point(80, 95);
			txtQty.Text = quantity.ToString("0.########", CultureInfo.CurrentCulture);
			Button btCopy = new Button() { Text = "Copy", Location = new Point(190, 135) };
			Button btClose = new Button() { Text = "Close", Location = new Point(275, 135), DialogResult = DialogResult.Cancel };
			btCopy.Click += (s, e) => Clipboard.SetText(lab.Text + "\r\nQuantity: " + txtQty.Text);
			Controls.AddRange(new Control[] { lab, labQty, txtQty, btCopy, btClose });
			CancelButton = btClose;
		}

		public static void ShowArbTransfer(IWin32Window owner, TradeAccount fromAccount, TradeAccount toAccount, string currency, double quantity)
		{
			using (ArbTransfer dlg = new ArbTransfer(fromAccount, toAccount, currency, quantity))
			{
				dlg.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
				dlg.ShowDialog(owner);
			}
		}
	}
}
