using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Util;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// Triangular arbitrage on one site: three symbols and the three currencies they join (e.g.
	/// ETH-BTC ETH-USD BTC-USD BTC ETH USD). While started it follows the three symbols' quotes
	/// and, on each change, works out both ways round the triangle (first currency to second to
	/// third and back, and the other way), what QtyOfBaseCurrencyToTrade of the first currency
	/// comes back as, and the three orders of the better way. ProfitPathStr[0] describes the
	/// better way and [1] the other; Changed is raised after each computation.
	/// </summary>
	public class ArbTriple
	{
		/// <summary>One order of the triangle.</summary>
		public class Order
		{
			public string Symbol;
			public bool Buy;
			public double Qty;
			public double Price;
		}

		private readonly string SiteID;
		private readonly string[] Symbols;
		private readonly string[] Currencies;
		private readonly Dictionary<string, SymbolData> Quotes = new Dictionary<string, SymbolData>();
		private readonly object _lock = new object();
		private Streamer.Streamer _streamer = null;
		private long _subID = 0;

		public double QtyOfBaseCurrencyToTrade { get; set; } = 1;
		public string[] ProfitPathStr { get; private set; } = new string[] { "", "" };
		public double[] ProfitPercent { get; private set; } = new double[] { 0, 0 };
		public List<Order> Orders { get; private set; } = new List<Order>();
		public bool Running => _streamer != null;

		public event EventHandler Changed;

		public ArbTriple(string siteID, string sym1, string sym2, string sym3, string cur1, string cur2, string cur3)
		{
			SiteID = siteID?.Trim();
			Symbols = new[] { sym1, sym2, sym3 }.Select(X => X?.Trim().ToUpperInvariant()).ToArray();
			Currencies = new[] { cur1, cur2, cur3 }.Select(X => X?.Trim().ToUpperInvariant()).ToArray();
		}

		public void Start()
		{
			if (_streamer != null || string.IsNullOrWhiteSpace(SiteID)) return;
			Streamer.Streamer s = MTSettings.CurrentApp.StreamSys.GetStreamer(SiteID, null, null, false, "ArbTriple", false);
			if (s == null) return;
			_streamer = s;
			_subID = s.Subscribe(10, null);
			List<MTSymbol> list = Symbols.Select(X => new MTSymbol(X)).ToList();
			foreach (MTSymbol sym in list)
				NotifySubManager.Current.Subscribe(s, sym, typeof(SymbolData), Data_QuoteChanged);
			s.SymbolSetList(list, _subID, StreamerSymbolSubType.Level1);
		}

		public void Stop()
		{
			Streamer.Streamer s = _streamer;
			_streamer = null;
			if (s == null) return;
			foreach (string sym in Symbols)
				NotifySubManager.Current.Unsubscribe(s, new MTSymbol(sym), typeof(SymbolData), Data_QuoteChanged);
			s.Unsubscribe(_subID);
			_subID = 0;
		}

		private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
		{
			if (!(dataSource is SymbolData sd)) return;
			lock (_lock)
			{
				Quotes[sd.Symbol.ToUpperInvariant()] = sd;
				Compute();
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The two currencies of a symbol (split at -, / or _, else by the currencies it starts and ends with).</summary>
		private string[] SplitSymbol(string symbol)
		{
			string[] parts = symbol.Split(new[] { '-', '/', '_' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 2) return parts;
			foreach (string c in Currencies)
				if (symbol.StartsWith(c) && Currencies.Contains(symbol.Substring(c.Length))) return new[] { c, symbol.Substring(c.Length) };
			return null;
		}

		/// <summary>One step from one currency to another: the order and the amount that comes out (0 without a quote).</summary>
		private double Step(string from, string to, double amount, List<Order> orders)
		{
			foreach (string symbol in Symbols)
			{
				string[] cur = SplitSymbol(symbol);
				if (cur == null || !Quotes.TryGetValue(symbol, out SymbolData q)) continue;
				if (cur[1] == from && cur[0] == to && q.Ask > 0)
				{
					double qty = amount / q.Ask;
					orders.Add(new Order() { Symbol = symbol, Buy = true, Qty = qty, Price = q.Ask });
					return qty;
				}
				if (cur[0] == from && cur[1] == to && q.Bid > 0)
				{
					orders.Add(new Order() { Symbol = symbol, Buy = false, Qty = amount, Price = q.Bid });
					return amount * q.Bid;
				}
			}
			return 0;
		}

		private double Path(string[] path, List<Order> orders)
		{
			double amount = QtyOfBaseCurrencyToTrade;
			for (int i = 0; i < path.Length - 1 && amount > 0; i++)
				amount = Step(path[i], path[i + 1], amount, orders);
			return amount;
		}

		private void Compute()
		{
			string[][] paths = new[] {
				new[] { Currencies[0], Currencies[1], Currencies[2], Currencies[0] },
				new[] { Currencies[0], Currencies[2], Currencies[1], Currencies[0] } };
			var results = new List<Tuple<double, string, List<Order>>>();
			foreach (string[] path in paths)
			{
				List<Order> orders = new List<Order>();
				double back = Path(path, orders);
				double pct = back > 0 && QtyOfBaseCurrencyToTrade > 0 ? (back - QtyOfBaseCurrencyToTrade) / QtyOfBaseCurrencyToTrade * 100 : 0;
				string text = string.Join(" > ", path) + (back > 0 ? string.Format(": {0:0.########} {1} back, {2:0.###}%", back, path[0], pct) : ": no quotes");
				results.Add(Tuple.Create(back > 0 ? pct : double.MinValue, text, orders));
			}
			var ordered = results.OrderByDescending(X => X.Item1).ToList();
			ProfitPathStr = ordered.Select(X => X.Item2).ToArray();
			ProfitPercent = ordered.Select(X => X.Item1 == double.MinValue ? 0 : X.Item1).ToArray();
			Orders = ordered[0].Item3;
		}
	}
}
