/*
 * Builds an Order for this ticket window from a JSON object. It stamps a new command ID and
 * NewOrder type, sets leg quantities, and fills missing leg fields from leg 0 of the shown
 * ticket's current order. The JSON is then wrapped under an "Order" root, converted to XML and
 * deserialized. Multi-leg results are checked against the symbol's ticket settings and get Net
 * price types by default before prices are normalized.
 */
using System;
using Microsoft.CSharp;
using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Trading
{
    #region Public Classes
	public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
	{
		public override Order JSONPasteMakeOrderFromJSON(JObject JSON)
		{
			// These writes change the caller's JObject in place.
			JSON["CommandID"] = TradeCommand.GenerateCommandID();
			JSON["CommandType"] = "NewOrder";

			JToken legProperty = JSON["Legs"];
			
			if (legProperty != null && legProperty is JArray)
			{
				if (ShowCompact && (legProperty as JArray).Count > 1 && PRIRONOR.Shared.JSONUtil.GetJPropertyBoolean(JSON, "Drop", false))
				{
					// Order drop does not work well, if leg subs. are attached to the Compact Trade Ticket
					throw new FormatException("Multi-leg order hotkeys in a Compact Trade Ticket window have to have Drop: false");
				}

				// dynamic lets the same CurrentOrder calls below work on either the compact or the
				// full ticket control.
				dynamic uc = (ShowCompact ? (dynamic)(TradeTicketCompactUC)CurrentUC : (TradeTicketUC)CurrentUC);
				JArray legs = legProperty as JArray;

				// Set the Qty. for each leg
				string error = HotkeyRun.PropagateQuantityInLegs(legs, (decimal?)(CurrentUC != null ? uc.CurrentOrder.GetLeg(0).Quantity : 0), PRIRONOR.Shared.JSONUtil.GetJPropertyBoolean(JSON, "FromPaste", false));
				// A non-empty message from quantity propagation aborts the conversion; 0 is passed
				// as the base quantity when no control is shown.
				if (!string.IsNullOrEmpty(error))
				{
					throw new FormatException(error);
				}

				// Any leg that is not an object is rejected, and missing fields become empty
				// strings when there is no control.
				foreach (JToken legToken in legProperty)
				{
					if (legToken is JObject)
					{
						JObject leg = legToken as JObject;

						// Set various to the main (to the first "leg 0").
						if (!leg.ContainsKey("SpInstructions")) { leg["SpInstructions"] = CurrentUC != null ? uc.CurrentOrder.GetLeg(0).SpInstructions.ToString() : ""; };
						if (!leg.ContainsKey("Routing")) { leg["Routing"] = CurrentUC != null ? uc.CurrentOrder.GetLeg(0).Routing : ""; };
						if (!leg.ContainsKey("TIF")) { leg["TIF"] = CurrentUC != null ? uc.CurrentOrder.GetLeg(0).TIF.ToString() : ""; };
						if (!leg.ContainsKey("TIFDate")) { leg["TIFDate"] = CurrentUC != null ? uc.CurrentOrder.GetLeg(0).TIFDate : ""; };
					}
					else
					{
						throw new FormatException("Bad JSON format for order leg");
					}
				}
			}

			// JObject text keeps its own braces, so {"A":1} gives {"Order":{{"A":1}}}, which the
			// next line collapses to {"Order":{"A":1}}.
			string orderJSON = String.Format("{{\"Order\":{{{0}}}}}", JSON);

			orderJSON = orderJSON.ReplaceAll("{{", "{").ReplaceAll("}}", "}");
			// The "Order" root becomes the XML root element.
			string orderXml = JsonConvert.DeserializeXmlNode(orderJSON).InnerXml;
			orderXml = orderXml.FixScientificNotation();
			Order orderToPost = Serializer.Deserialize<PRIRONOR.Trading.Order>(orderXml, true);

			if (orderToPost.Count > 1)
			{
				MTSymbol symbol = Symbol;
				if (symbol != null)
				{
					MTTradeTicketSettings settings = GetTicketSettings(symbol.Symbol.GetSymbolType());
					// The check is skipped when no symbol is set.
					if (!settings.ConditionalType.HasFlag(orderToPost.ConditionalType))
						throw new FormatException(string.Format("{0} does not support this conditional type ({1})", Account.DisplayName, orderToPost.ConditionalType));
				}

				var legs = orderToPost.GetLegs();
				// Leg 0 is left as is; later legs with a nonzero price and no price type get Net.
				for (int i = 1; i < legs.Count; i++)
				{
					if (legs[i].LimitPrice != decimal.Zero && legs[i].LimitPriceType == OrderPriceType.None)
						legs[i].LimitPriceType = OrderPriceType.Net;
					if (legs[i].StopPrice != decimal.Zero && legs[i].StopPriceType == OrderPriceType.None)
						legs[i].StopPriceType = OrderPriceType.Net;
				}
			}

			orderToPost.NormalizePrices();

			return orderToPost;
		}
	}
	#endregion
}
