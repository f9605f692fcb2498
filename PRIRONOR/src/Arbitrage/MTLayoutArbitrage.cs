using System;
using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR.Arbitrage
{
	/// <summary>
	/// The saved layout of the arbitrage window (also written as a *.CryptoArbLayout file): the
	/// sites and their accounts, the pairs being watched, the symbol, the trigger percent, the
	/// split between the grid and the log, and the font size.
	/// </summary>
	[Serializable]
	public class MTLayoutArbitrage : MTLayoutBase
	{
		public float FontSizeIncrease = 0;
		public double TriggerPercent = 0.2;
		public List<string> SelectedSiteIDs = null;
		public List<KeyVal> SelectedSiteAccountKeys = null;
		public List<ArbPairBase> SelectedPairs = null;
		public string CurrentSymbol = null;
		public double SplitterRatio = 50.0d;

		public MTLayoutArbitrage() { }

		/// <summary>Initializes this layout from an existing base layout by copying its settings into the new instance.</summary>
		public MTLayoutArbitrage(MTLayoutBase baseParams) { baseParams.CopyTo(this); }
	}
}
