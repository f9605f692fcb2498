using System;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;

namespace PRIRONOR
{
	/// <summary>
	/// "Locate/Reserve": what the brokers report on borrowing a symbol for a short sale in an
	/// account (LocateReserve): each availability flag with whether it is set, and the hint. The
	/// window's symbol is "SYMBOL|accountKey" (MTSettings.ShowLocateReserve); it follows
	/// LocateReserve.Changed. Clear forgets what is known of the symbol in that account.
	/// </summary>
	public class LocateReserveWindow : MTContentWindow
	{
		private readonly Label lblSymbol = new Label { Dock = DockStyle.Top, Height = 22, Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold) };
		private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		private readonly TextBox txtHint = new TextBox { Dock = DockStyle.Bottom, Height = 48, Multiline = true, ReadOnly = true };
		private readonly Button btnClear = new Button { Dock = DockStyle.Bottom, Text = "Clear" };

		public LocateReserveWindow() : this((MTLayoutBase)null) { }

		public LocateReserveWindow(MTLayoutBase _layout) : base(_layout)
		{
			Text = PRIRONOR.Util.MTTranslate.Main.GetMiscString("LOCATERESERVE", "Locate/Reserve", true);
			list.Columns.Add("Availability", 160);
			list.Columns.Add("", 60);
			btnClear.Click += (s, e) =>
			{
				string symbol, account;
				SplitSymbol(out symbol, out account);
				if (!string.IsNullOrWhiteSpace(symbol)) LocateReserve.Clear(symbol, account);
			};
			Controls.Add(list);
			Controls.Add(lblSymbol);
			Controls.Add(txtHint);
			Controls.Add(btnClear);
			// docked below the ribbon, the text filling what is left
			lblSymbol.BringToFront();
			list.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LocateReserve.Changed += LocateReserve_Changed;
			ShowInfo();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			LocateReserve.Changed -= LocateReserve_Changed;
			base.OnFormClosed(e);
		}

		protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
		{
			base.OnSymbolChanged(oldSymbol, newSymbol);
			ShowInfo();
		}

		private void LocateReserve_Changed(object sender, EventArgs e)
		{
			UIPost(a => ShowInfo(), null);
		}

		/// <summary>"SYMBOL|accountKey" (the account part may be empty).</summary>
		private void SplitSymbol(out string symbol, out string account)
		{
			string value = Symbol?.Symbol ?? "";
			int i = value.IndexOf('|');
			symbol = i < 0 ? value : value.Substring(0, i);
			account = i < 0 ? null : value.Substring(i + 1);
			if (string.IsNullOrWhiteSpace(account)) account = null;
		}

		private void ShowInfo()
		{
			if (IsDisposed) return;
			string symbol, account;
			SplitSymbol(out symbol, out account);
			lblSymbol.Text = string.IsNullOrWhiteSpace(symbol) ? "" : (account == null ? symbol : $"{symbol}  ({account})");
			LocateReserve.HTBIcons icons = string.IsNullOrWhiteSpace(symbol) ? LocateReserve.HTBIcons.None : LocateReserve.GetSymbolDisplay(symbol, account);
			list.BeginUpdate();
			try
			{
				list.Items.Clear();
				foreach (LocateReserve.HTBIcons f in Enum.GetValues(typeof(LocateReserve.HTBIcons)))
				{
					if (f == LocateReserve.HTBIcons.None) continue;
					list.Items.Add(new ListViewItem(new[] { f.ToString(), (icons & f) != 0 ? "Yes" : "" }));
				}
			}
			finally
			{
				list.EndUpdate();
			}
			txtHint.Text = string.IsNullOrWhiteSpace(symbol) ? "" : (LocateReserve.GetHint(symbol, account) ?? "Nothing reported for this symbol.");
			btnClear.Enabled = !string.IsNullOrWhiteSpace(symbol);
		}
	}
}
