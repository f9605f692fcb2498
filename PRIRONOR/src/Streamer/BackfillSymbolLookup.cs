using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The user's backfill aliases (MTSettings.BackfillSymbolLookup, kept in the user's
	/// _BFLookup.config): per source, the symbol a backfill of a displayed symbol is requested
	/// under, e.g. a continuous futures symbol backfilled as a dated contract.
	/// </summary>
	public class BackfillSymbolLookup : MTConfigBase
	{
		public class Item
		{
			public string StreamerID { get; set; }
			public string Symbol { get; set; }
			public string BFSymbol { get; set; }
		}

		/// <summary>the stored aliases (serialized)</summary>
		public List<Item> Items = new List<Item>();

		private readonly object _lock = new object();

		/// <summary>
		/// The symbol to request from streamerID for a backfill of symbol; null when none is set.
		/// </summary>
		public string GetBFSymbol(string streamerID, string symbol)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return null;
			lock (_lock) return Items.FirstOrDefault(X => X.StreamerID == streamerID && X.Symbol == symbol)?.BFSymbol;
		}

		/// <summary>
		/// Remembers that a backfill of symbol from streamerID is requested as bfSymbol (equal or
		/// blank: the alias is dropped).
		/// </summary>
		public void SetBFSymbol(string streamerID, string symbol, string bfSymbol)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;
			lock (_lock)
			{
				Items.RemoveAll(X => X.StreamerID == streamerID && X.Symbol == symbol);
				if (!string.IsNullOrWhiteSpace(bfSymbol) && bfSymbol != symbol)
					Items.Add(new Item() { StreamerID = streamerID, Symbol = symbol, BFSymbol = bfSymbol });
			}
		}
	}
}
