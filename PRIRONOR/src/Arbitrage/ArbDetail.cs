using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// A small always-on-top window showing the arbitrage window's best pair in large type: the
	/// two sites, the symbol, the profit % (green when positive, red when negative) and the
	/// quantity it is worked out for.
	/// </summary>
	public class ArbDetail : Form
	{
		private readonly Label labSites = new Label() { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleCenter };
		private readonly Label labPerc = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold) };
		private readonly Label labQty = new Label() { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleCenter };

		/// <summary>The arbitrage window this one reports; it forgets this window when it closes.</summary>
		public ArbitrageWindow ParentWindow { get; set; }

		public ArbDetail()
		{
			Text = "Arb Detail";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			TopMost = true;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 120);
			Controls.Add(labPerc);
			Controls.Add(labSites);
			Controls.Add(labQty);
			labPerc.Text = "-";
		}

		/// <summary>Shows a pair's numbers; perc decides the colour, percText is shown as given.</summary>
		public void ChangeValues(string site1Name, string site2Name, string percText, string qty, double perc, string symbol)
		{
			if (IsDisposed) return;
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => ChangeValues(site1Name, site2Name, percText, qty, perc, symbol)));
				return;
			}
			labSites.Text = $"{site1Name} / {site2Name}  {symbol}";
			labPerc.Text = percText;
			labPerc.ForeColor = perc > 0 ? Color.Green : perc < 0 ? Color.Red : ForeColor;
			labQty.Text = "Qty: " + qty;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (ParentWindow != null && ParentWindow.DetailWindow == this) ParentWindow.DetailWindow = null;
			base.OnFormClosed(e);
		}
	}
}
