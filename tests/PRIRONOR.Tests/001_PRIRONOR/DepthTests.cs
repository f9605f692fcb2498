using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Tests.Charts;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Depth
{
	[Collection("SData")]
	public class DepthTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly List<Form> wins = new List<Form>();
		public void Dispose()
		{
			foreach (var w in wins) w.Dispose();
			user.Dispose();
		}

		static object Get(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(o);
				var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (p != null) return p.GetValue(o);
			}
			throw new MissingMemberException(name);
		}

		static void Set(object o, string name, object value) =>
			o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

		DOMWindow Dom(string symbol)
		{
			var layout = new MTLayoutDOM { Symbol = new MTSymbol(symbol) };
			var w = new DOMWindow(layout); wins.Add(w);
			w.LayoutParams = layout;
			return w;
		}

		[Fact]
		public void DOMHist_SumsTradesIntoLadderRows_AndRegroupsOnANewStep()
		{
			var h = new DOMHist("AAPL");
			h.Add(10.00, 100); h.Add(10.02, 50); h.Add(10.05, 300); h.Add(9.99, 20); h.Add(10.05, 0); // no volume: ignored
			Assert.Equal(0, h.GetPriceVolume(10.00)); // no rows before the step is known
			h.TickInc = 0.05;
			Assert.Equal((150.0, 300.0, 20.0), (h.GetPriceVolume(10.01), h.GetPriceVolume(10.05), h.GetPriceVolume(9.95)));
			Assert.Equal((300.0, 470.0), (h.MaxVolume, h.TotalVolume));
			h.TickInc = 0.10;
			Assert.Equal((450.0, 20.0), (h.GetPriceVolume(10.00), h.GetPriceVolume(9.90)));
			h.Add(10.07, 30);
			Assert.Equal(480.0, h.GetPriceVolume(10.00));
		}

		// the ladder's rows: the book's sizes summed into price steps, bids highest first and asks lowest first
		[Fact]
		public void Ladder_RowsFromTheDepthRecord_AreSummedPerPriceStep()
		{
			var w = Dom("AAPL");
			w.PriceInc = 0.05m;
			var rec = new L2FullRecord("AAPL", 50, 10);
			var t = DateTime.UtcNow;
			rec.AddItem((int)L2RecordType.Bid, "b1", "ARCA", 100, 10.00, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Bid, "b2", "NSDQ", 200, 9.97, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Bid, "b3", "BATS", 300, 9.85, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Ask, "a1", "ARCA", 70, 10.05, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Ask, "a2", "EDGX", 90, 10.20, 1, t, 0, false, null, true);
			Set(w, "GotL2", rec);
			typeof(DOMWindow).GetMethod("_getDepthData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);

			var bids = (L2Element[])Get(w, "BidItems");
			var asks = (L2Element[])Get(w, "AskItems");
			Assert.Equal(new[] { (10.00, 100.0), (9.95, 200), (9.90, 0), (9.85, 300) }, bids.Select(b => (Math.Round(b.Price, 2), b.Size)));
			Assert.Equal(new[] { (10.05, 70.0), (10.10, 0), (10.15, 0), (10.20, 90) }, asks.Take(4).Select(a => (Math.Round(a.Price, 2), a.Size)));
			Assert.Equal((600.0, 160.0, 300.0), ((double)Get(w, "TotalBidSize"), (double)Get(w, "TotalAskSize"), (double)Get(w, "MaxBid")));
			Assert.Equal(10.05, (double)Get(w, "MinAskPrice"), 6);
		}

		// a plan that limits the DOM to some symbols: a layout with another symbol opens on **NA**
		[Theory]
		[InlineData("SPY", "SPY")]
		[InlineData("AAPL", "**NA**")]
		public void RestrictedDOMSymbol_BecomesNA(string symbol, string shown)
		{
			var oldCrypt = MTConfigRecBase.CryptoObj;
			MTConfigRecBase.CryptoObj = new CryptoCLEAR();
			MTSettings.AppAccount.Password = "pw";
			try
			{
				// the flags the server gave at sign-in, as the account restores them: DOM limited to SPY
				MTSettings.AppAccount.FlagsCrypt = "RDOM:1:SPY";
				Assert.Equal("SPY", MTSettings.ACCOUNT_RestrictDOMSymbols);
				var w = Dom(symbol);
				Assert.Equal(shown, w.StrSymbol);
			}
			finally
			{
				MTSettings.AppAccount.FlagsCrypt = "";
				MTSettings.AppAccount.Password = null;
				MTConfigRecBase.CryptoObj = oldCrypt;
			}
			Assert.Null(MTSettings.ACCOUNT_RestrictDOMSymbols);
		}
	}
}
