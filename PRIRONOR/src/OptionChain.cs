using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The option contracts of one underlying as a streamer loaded them (Options), with the
	/// underlying's price at that time. OptionChains keeps them per symbol and caches them on disk.
	/// </summary>
	[Serializable]
	public class OptionChain : MTSymbol
	{
		public OptionChain()
		{
		}

		public OptionChain(string symbol, string streamerID) : base(symbol)
		{
			StreamerID = streamerID;
			LastRefreshed = DateTime.UtcNow;
		}

		/// <summary>the streamer that loaded the chain</summary>
		public string StreamerID { get; set; }
		/// <summary>UTC time the chain was loaded</summary>
		public DateTime LastRefreshed { get; set; }
		public double UnderlyingPrice { get; set; }
		public double UnderlyingBid { get; set; }
		public double UnderlyingAsk { get; set; }
		public DateTime UnderlyingPriceDate { get; set; }
		public List<MTSymbolContract> Options { get; set; } = new List<MTSymbolContract>();

		/// <summary>the distinct strikes, lowest first (CalcStrikesDates)</summary>
		[XmlIgnore]
		public List<decimal> Strikes { get; private set; } = new List<decimal>();
		/// <summary>the distinct expiration dates, soonest first (CalcStrikesDates)</summary>
		[XmlIgnore]
		public List<DateTime> ExpireDates { get; private set; } = new List<DateTime>();

		public int Count => Options?.Count ?? 0;

		/// <summary>Drops contracts that have expired.</summary>
		public void ClearExpiredDates()
		{
			if (Options == null) return;
			DateTime today = MTUtil.UtcNowSynced.Date;
			if (Options.RemoveAll(o => o.ExpireDate.Date < today) > 0) CalcStrikesDates();
		}

		/// <summary>Works out Strikes and ExpireDates from Options.</summary>
		public void CalcStrikesDates()
		{
			List<MTSymbolContract> opts = Options ?? new List<MTSymbolContract>();
			Strikes = opts.Select(o => o.StrikePrice).Distinct().OrderBy(s => s).ToList();
			ExpireDates = opts.Select(o => o.ExpireDate.Date).Distinct().OrderBy(d => d).ToList();
		}

		/// <summary>the first strike above price; price itself when there is none</summary>
		public decimal GetNextStrike(decimal price)
		{
			if (Strikes.Count == 0) CalcStrikesDates();
			foreach (decimal s in Strikes) if (s > price) return s;
			return price;
		}

		/// <summary>the last strike below price; price itself when there is none</summary>
		public decimal GetPrevStrike(decimal price)
		{
			if (Strikes.Count == 0) CalcStrikesDates();
			decimal ret = price;
			foreach (decimal s in Strikes) { if (s < price) ret = s; else break; }
			return ret;
		}

		/// <summary>
		/// A call is in the money below the underlying's price, a put above it.
		/// </summary>
		public bool IsInTheMoney(MTSymbolContract option)
		{
			if (option == null || UnderlyingPrice == 0) return false;
			return option.CallPut ? (double)option.StrikePrice < UnderlyingPrice : (double)option.StrikePrice > UnderlyingPrice;
		}

		/// <summary>the distinct root symbols of the contracts (the underlying's and any adjusted roots)</summary>
		public List<string> GetRootSymbols()
		{
			return (Options ?? new List<MTSymbolContract>()).Select(o => o.Symbol).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
		}
	}
}
