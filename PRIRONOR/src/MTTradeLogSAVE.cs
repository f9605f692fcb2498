using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// The trade log as saved between sessions (<user>_TradeLog.config); MTSettings moves its
	/// records into and out of MTTradeManager.Current.TradeLog.
	/// </summary>
	public class MTTradeLogSAVE : MTConfigBase
	{
		public List<MTTradeLogRec> Items = new List<MTTradeLogRec>();
		public MTTradeLogSAVE()
		{ SaveFormat = EncodingFormat.XML; }
		public MTTradeLogSAVE(string fileName) : base(fileName) { SaveFormat = EncodingFormat.XML; }
	}
}
