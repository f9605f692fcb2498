/*
 * Serializable settings for one arbitrage pair: two site IDs, a symbol, a quantity to trade and a
 * flag for using limits.
 */
using System;

namespace PRIRONOR.Arbitrage
{
	[Serializable()]
	public class ArbPairBase
	{
		public virtual string Site1ID { get; set; }
		public virtual string Site2ID { get; set; }
		public virtual string Symbol { get; set; }
		public virtual double QuantityToTrade { get; set; }
		public virtual bool UseLimits { get; set; }

		public ArbPairBase()
		{
		}
		/// <summary>
		/// Copies all five properties onto an existing instance, overwriting its values; target
		/// must not be null.
		/// </summary>
		public void CopyTo(ArbPairBase target)
		{
			target.Site1ID = this.Site1ID;
			target.Site2ID = this.Site2ID;
			target.Symbol = this.Symbol;
			target.QuantityToTrade = this.QuantityToTrade;
			target.UseLimits = this.UseLimits;
		}
	}
}
