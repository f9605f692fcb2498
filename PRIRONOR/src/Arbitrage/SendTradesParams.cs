/*
 * A plain field container that groups two trade quantities, option flags, two orders and accounts,
 * a log builder and a cancellation token with a parent ArbitrageWindow.
 */
using System.Text;
using System.Threading;

using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
	public class SendTradesParams
	{
		public decimal tradeQTY1;
		public decimal tradeQTY2;
		public bool AllowBuyingMore;
		public bool AllowNegative;
		public bool waitForBuy;
		public long waitSec;
		public ArbitrageWindow Parent;

		public Order order1 = null;
		public Order order2 = null;
		public TradeAccount account1 = null;
		public TradeAccount account2 = null;

		public bool hadTrades = false;
		public StringBuilder LogStringBuilder = null;

		public bool IsAuto = false;
		/// <summary>
		/// CancellationToken.None can never be cancelled, so any cancellation must come from an
		/// assigned token.
		/// </summary>
		public CancellationToken CancelToken = CancellationToken.None;
	}
}
