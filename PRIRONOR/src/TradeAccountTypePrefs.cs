using System;
using System.ComponentModel;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// A trading account's order defaults for one kind of symbol (stocks, options, futures ...):
	/// the order type, time in force, instructions, route and display size a new order starts
	/// with, how its quantity is worked out (from the position, from a dollar value, rounding,
	/// limits), and which actions the ticket shows. TradeAccount keeps one per symbol type
	/// (TA_TypePrefs); the entry of SymbolType None is the general fallback.
	/// </summary>
	[Serializable]
	public class TradeAccountTypePrefs
	{
		public TradeAccountTypePrefs()
		{
		}

		public TradeAccountTypePrefs(SymbolType symType)
		{
			SymType = symType;
		}

		/// <summary>a copy of source</summary>
		public TradeAccountTypePrefs(TradeAccountTypePrefs source)
		{
			if (source == null) return;
			SymType = source.SymType;
			DefOrderType = source.DefOrderType;
			DefOrderTIF = source.DefOrderTIF;
			DefOrderSpInst = source.DefOrderSpInst;
			DefRoute = source.DefRoute;
			DefDisplaySize = source.DefDisplaySize;
			L2SetRouteToSelectedID = source.L2SetRouteToSelectedID;
			TA_QTY_UseAccountPos = source.TA_QTY_UseAccountPos;
			TA_QTY_UsePortfolioPos = source.TA_QTY_UsePortfolioPos;
			TA_QTY_TransValue = source.TA_QTY_TransValue;
			TA_QTY_RoundingToValue = source.TA_QTY_RoundingToValue;
			TA_QTY_RoundingType = source.TA_QTY_RoundingType;
			TA_QTY_QtyMin = source.TA_QTY_QtyMin;
			TA_QTY_QtyMax = source.TA_QTY_QtyMax;
			ShowActions = source.ShowActions;
		}

		public SymbolType SymType { get; set; }

		[DefaultValue(OrderType.Limit)]
		public OrderType DefOrderType { get; set; } = OrderType.Limit;
		[DefaultValue(OrderTimeInForce.None)]
		public OrderTimeInForce DefOrderTIF { get; set; } = OrderTimeInForce.None;
		[DefaultValue(OrderSpInstructions.None)]
		public OrderSpInstructions DefOrderSpInst { get; set; } = OrderSpInstructions.None;
		public string DefRoute { get; set; }
		public decimal? DefDisplaySize { get; set; }
		/// <summary>an order from the level II window takes the route of the selected market maker</summary>
		public bool L2SetRouteToSelectedID { get; set; }

		/// <summary>the quantity defaults to the account's position in the symbol</summary>
		public bool TA_QTY_UseAccountPos { get; set; }
		/// <summary>the quantity defaults to the portfolio's position in the symbol</summary>
		public bool TA_QTY_UsePortfolioPos { get; set; }
		/// <summary>the quantity worth this much money at the order price (0: not used)</summary>
		public decimal TA_QTY_TransValue { get; set; }
		/// <summary>the quantity is rounded to a multiple of this</summary>
		[DefaultValue(typeof(decimal), "1")]
		public decimal TA_QTY_RoundingToValue { get; set; } = 1;
		public OrderQtyRounding TA_QTY_RoundingType { get; set; } = OrderQtyRounding.Nearest;
		public decimal TA_QTY_QtyMin { get; set; } = 0;
		public decimal TA_QTY_QtyMax { get; set; } = decimal.MaxValue;

		/// <summary>the actions (buy, sell, short, cover ...) the ticket shows for this kind of symbol</summary>
		public OrderAction ShowActions { get; set; } = OrderAction.AllBuys | OrderAction.AllSells | OrderAction.Flatten | OrderAction.Reverse;

		public override string ToString() => SymType.ToString();
	}
}
