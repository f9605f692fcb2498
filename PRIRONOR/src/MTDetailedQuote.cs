using System;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// "Key Details": the live quote of the window's symbol (symbol, last, bid, ask, open, high,
	/// low, previous close and time) from the site that serves its level 1 quotes, in a quote
	/// panel. A new symbol (typed, pasted or from the symbol link) moves the subscription.
	/// </summary>
	public class MTDetailedQuote : MTContentWindow
	{
		private readonly QuotePanel quotePanel = new QuotePanel() { Dock = DockStyle.Fill, ShowSymbol = true, ShowTime = true };

		public MTDetailedQuote() : this((MTLayoutBase)null) { }

		public MTDetailedQuote(MTLayoutBase _layout) : base(_layout)
		{
			Text = "Key Details";
			Controls.Add(quotePanel);
			quotePanel.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SubscribeQuote();
		}

		protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
		{
			base.OnSymbolChanged(oldSymbol, newSymbol);
			SubscribeQuote();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			quotePanel.CurrentStreamer = null;
			base.OnFormClosed(e);
		}

		/// <summary>
		/// The symbol's level 1 site (the streamer already showing it first, else the default one).
		/// </summary>
		private void SubscribeQuote()
		{
			MTSymbol symbol = Symbol;
			Text = symbol == null ? "Key Details" : $"Key Details - {symbol.DisplaySymbol}";
			string siteID = symbol == null ? null : MTSettings.CurrentApp.FindStreamer(symbol, StreamerSymbolSubType.Level1, quotePanel.CurrentStreamer?.StreamerID);
			quotePanel.CurrentStreamer = string.IsNullOrWhiteSpace(siteID) ? null : MTSettings.CurrentApp.StreamSys.GetStreamer(siteID, null, null, false, "MTDetailedQuote");
			quotePanel.Symbol = symbol?.Symbol;
		}
	}
}
