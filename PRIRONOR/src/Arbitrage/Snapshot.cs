using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// The currency balances of one site's account at one moment (the "CUR-balance" fields of the
	/// account's balances), so that the balances before and after an arbitrage trade can be
	/// compared: Difference gives what changed, Combine adds two sites together and TotalValue
	/// prices everything in USD.
	/// </summary>
	public class Snapshot
	{
		private const double Epsilon = 0.000000001;

		public string SiteID { get; private set; }
		public DateTime TakenUtc { get; private set; } = DateTime.UtcNow;

		/// <summary>Currency to quantity.</summary>
		public Dictionary<string, double> Values { get; private set; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

		public int NumValues => Values.Count;

		private Snapshot(string siteID)
		{
			SiteID = siteID;
		}

		/// <summary>The balances of the account chosen in the site's account row (none when the row has no account).</summary>
		public Snapshot(string siteID, ArbitrageWindow.AccountControls account) : this(siteID)
		{
			TradeAccount ta = account?.GetTradeAccount();
			MTTradeBalances balances = ta == null ? null : MTTradeManager.Current?.GetBalances(ta.AccountKey);
			if (balances == null) return;
			foreach (MTTradeBalanceField field in balances.GetItems())
			{
				if (field?.Key == null || !field.Key.EndsWith("-balance", StringComparison.OrdinalIgnoreCase)) continue;
				string currency = field.Key.Substring(0, field.Key.Length - "-balance".Length);
				Values[currency] = field.ValueDouble;
			}
		}

		public Snapshot Copy()
		{
			Snapshot s = new Snapshot(SiteID) { TakenUtc = TakenUtc };
			foreach (var kv in Values) s.Values[kv.Key] = kv.Value;
			return s;
		}

		/// <summary>What changed from before to this one; currencies that did not change are left out. Null when before is null.</summary>
		public Snapshot Difference(Snapshot before)
		{
			if (before == null) return null;
			Snapshot diff = new Snapshot(SiteID);
			foreach (string currency in Values.Keys.Union(before.Values.Keys, StringComparer.OrdinalIgnoreCase))
			{
				Values.TryGetValue(currency, out double now);
				before.Values.TryGetValue(currency, out double then);
				double d = now - then;
				if (Math.Abs(d) > Epsilon) diff.Values[currency] = d;
			}
			return diff;
		}

		/// <summary>Both snapshots added together, currency by currency.</summary>
		public Snapshot Combine(Snapshot other)
		{
			Snapshot sum = Copy();
			sum.SiteID = other == null || other.SiteID == SiteID ? SiteID : SiteID + "+" + other.SiteID;
			if (other == null) return sum;
			foreach (var kv in other.Values)
			{
				sum.Values.TryGetValue(kv.Key, out double v);
				sum.Values[kv.Key] = v + kv.Value;
			}
			return sum;
		}

		/// <summary>The value of all currencies in USD at the given prices (USD counts as 1; a currency with no price counts as 0).</summary>
		public double TotalValue(TDictionary<string, double> currencyUSD)
		{
			double total = 0;
			foreach (var kv in Values)
			{
				double price = 0;
				if (kv.Key.Equals("USD", StringComparison.OrdinalIgnoreCase)) price = 1;
				else if (currencyUSD != null) currencyUSD.TryGetValue(kv.Key.ToUpperInvariant(), out price);
				total += kv.Value * price;
			}
			return total;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SiteID ?? "").Append(":");
			foreach (var kv in Values.OrderBy(X => X.Key))
				sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value.ToString("#,##0.########", CultureInfo.CurrentCulture));
			sb.Append("\r\n");
			return sb.ToString();
		}
	}
}
