/*
 * Turns a pasted hotkey's JSON into an Order for the Level II ticket, and sends or rolls back
 * pending transaction edits. The paste path first gives the JSON a fresh command ID and fills each
 * leg's missing quantity, special instructions, routing and TIF from leg 0 of the ticket's current
 * order. It then turns the JSON into XML and deserializes that into an Order, setting the
 * cancel-first mode from the Send text. SubmitAllChanges either restores TransList from
 * OrigTransList or sends each entry as a one-leg new order through the account's trade streamer.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        /// <summary>
        /// This function is called when hotkey is pasted. It gets JSON object of the order that was pasted
        /// and converts to it order. Derived window has to override this function for example for adding necessary additional legs.
        /// </summary>
        /// <param name="JSON"></param>
        /// <returns></returns>
        public override Order JSONPasteMakeOrderFromJSON(JObject JSON)
        {
            // Each paste gets a new command ID, so pasting the same hotkey twice yields two
            // distinct new-order commands.
            JSON["CommandID"] = TradeCommand.GenerateCommandID();
            JSON["CommandType"] = "NewOrder";

            // Each mode is a substring test on the lowercased Send value, so the default "false"
            // sets none of them; for example "CancelBuysThenSend" sets only CancelBuysThenSend,
            // since "cancelthensend" is not a substring of it.
            bool CancelThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelthensend");
            bool CancelBuysThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelbuysthensend");
            bool CancelSellsThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelsellsthensend");
            bool CancelStopsThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelstopsthensend");
            bool CancelBuyStopsThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelbuystopsthensend");
            bool CancelSellStopsThenSend = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower().Contains("cancelsellstopsthensend");

            // Without a ticket the fallback quantity is 0; otherwise it is the quantity on leg 0
            // of the ticket's current order.
            decimal CurOrderQty = (TradeUC == null ? 0 : (TradeUC as TradeTicketCompactUC).CurrentOrder.GetLeg(0).Quantity);

            JToken itemLegs = JSON["Legs"];
            if (itemLegs != null && itemLegs is JArray)
            {
                // A hotkey with two or more legs and Drop true is rejected before any leg is read
                // or changed.
                if ((itemLegs as JArray).Count > 1 && JSONUtil.GetJPropertyBoolean(JSON, "Drop", false))
                    throw new FormatException("Multi-leg order hotkeys in Level II window have to have Drop: false");

                // A non-empty error string from the quantity propagation is raised as a
                // FormatException, so the caller sees it the same way as a malformed leg.
                string Err = HotkeyRun.PropagateQuantityInLegs(itemLegs as JArray, (TradeUC == null ? 0 : (TradeUC as TradeTicketCompactUC).CurrentOrder.GetLeg(0).Quantity),
                    JSONUtil.GetJPropertyBoolean(JSON, "FromPaste", false));
                if (!String.IsNullOrEmpty(Err)) throw new FormatException(Err);

                foreach (JToken legItem in itemLegs)
                {
                    if (legItem is JObject)
                    {
                        JObject legObj = legItem as JObject;
                        // A leg whose Action is "none" stops the paste, and the method returns
                        // null instead of an Order.
                        if (JSONUtil.GetJPropertyString(legObj, "Action", null).ToLower() == "none")
                            return null;

                        // Fields the hotkey sets itself are kept; only absent ones are taken from
                        // the ticket, or set to empty text when there is no ticket.
                        if (!legObj.ContainsKey("SpInstructions")) legObj["SpInstructions"] = (TradeUC == null ? "" : (TradeUC as TradeTicketCompactUC).CurrentOrder.GetLeg(0).SpInstructions.ToString());
                        if (!legObj.ContainsKey("Routing")) legObj["Routing"] = (TradeUC == null ? "" : (TradeUC as TradeTicketCompactUC).CurrentOrder.GetLeg(0).Routing);
                        if (!legObj.ContainsKey("TIF")) legObj["TIF"] = (TradeUC == null ? "" : (TradeUC as TradeTicketCompactUC).CurrentOrder.GetLeg(0).TIF.ToString());
                    }
                    else
                    {
                        throw new FormatException("Bad JSON format for order leg");
                    }
                }

                foreach (JToken legItem in itemLegs)
                {
                    // This runs after propagation, so it only fills legs that are still missing
                    // Quantity.
                    if (!(legItem as JObject).ContainsKey("Quantity")) (legItem as JObject)["Quantity"] = CurOrderQty;
                }
            }

            // We need to do the following conversion to be able to use the C# XML serializer to get the Order object.
            string jstring = "{\"Order\":{" + JSON.ToString() + "}}";

            // JSON.ToString() already has its own outer braces, so the wrapper produces "{{" and
            // "}}", which are collapsed back to single braces here.
            jstring = jstring.ReplaceAll("{{", "{").ReplaceAll("}}", "}");
            // The XML is normalized for numbers in scientific notation before the XML serializer
            // builds the Order.
            string xmlString = JsonConvert.DeserializeXmlNode(jstring).InnerXml;
            xmlString = xmlString.FixScientificNotation();
            Order newOrder = Serializer.Deserialize<Order>(xmlString, true);
            // Only the first matching mode in this chain is applied, so CancelAllThenSend takes
            // priority over the narrower modes.
            if (CancelThenSend) newOrder.CancelFirst = CancelFirstType.CancelAllThenSend;
            else if (CancelBuysThenSend) newOrder.CancelFirst = CancelFirstType.CancelBuysThenSend;
            else if (CancelSellsThenSend) newOrder.CancelFirst = CancelFirstType.CancelSellsThenSend;
            else if (CancelStopsThenSend) newOrder.CancelFirst = CancelFirstType.CancelStopsThenSend;
            else if (CancelBuyStopsThenSend) newOrder.CancelFirst = CancelFirstType.CancelBuyStopsThenSend;
            else if (CancelSellStopsThenSend) newOrder.CancelFirst = CancelFirstType.CancelSellStopsThenSend;

            newOrder.NormalizePrices();

            return newOrder;
        }

        /// <summary>
        /// When not authenticated, the edited entries are replaced index by index with the saved
        /// originals and nothing is sent. When authenticated, each entry is rebuilt as a new order,
        /// cut down to its first leg and sent, starting from the last entry. If no streamer is
        /// available, the method returns at once and the remaining entries, those with lower
        /// indexes, are not sent.
        /// </summary>
        public void SubmitAllChanges(bool Authenticated)
        {
            if (TransList == null || TransList.Count == 0) return;

            if (!Authenticated)
            {
                for (int i = 0; i < TransList.Count; i++)
                {
                    TransList[i] = OrigTransList[i];
                }
                return;
            }

            for (int i = TransList.Count - 1; i >= 0; i--)
            {
                Order o;
                // Legs after the first are removed, so every order sent from this list has a
                // single leg.
                o = new Order(TradeCommandType.NewOrder, TransList[i], false);
                while (o.GetLegs().Count > 1) o.RemoveLeg(o.GetLegs().Count - 1);
                IBaseStreamer sender = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false, null);

                if (sender == null) return;
                TradeUC._sendOrder(sender, o);
            }
        }
    }
}
