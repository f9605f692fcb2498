/*
 * Applies a hotkey's JSON instructions to orders in a Level II window, in one of three modes
 * picked by Which. "Change" edits the order held in the trade ticket and pushes only the touched
 * fields back to it. "Trans" copies working orders into TransList and OrigTransList, applies
 * price, quantity and time-in-force changes to each copy and submits them through
 * SubmitAllChanges. "Order" builds a new order from JSON and either transmits it to a trade
 * streamer or drops it into the ticket with price pegs. Each mode loads order facts into
 * Hotkey.Evaluator before evaluating the JSON expressions. The IMTData members relay quote
 * notifications, remembering the last matching data source so that late subscribers get it
 * replayed.
 */
#region "imports"

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

using C1.Framework;
using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Ribbon;

using Microsoft.Win32;

using PRIRONOR;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DynamicExpresso;
#endregion

namespace PRIRONOR
{
    #region "LevelIIWindow"

    public partial class LevelIIWindow : PRIRONOR.Trading.TradeWindowBase, PRIRONOR.Trading.ITradeTicketParent, IMTData, ISharableObject
    {
        //JSON
        public string JSONPasteProcessOrder(PRIRONOR.Trading.HotkeyRun Hotkey, Newtonsoft.Json.Linq.JObject JSON, string Which, PRIRONOR.Trading.MTTradeTransaction trans = null, List<MTTradeTransaction> AllTrans = null)
        {
            #region "AppliesTo"

            // Which selects the mode, and any other value falls through to the final return. Every
            // return in this method yields null, so callers learn of bad input only through the
            // thrown FormatException or the error tooltip.
            if (Which == "Change")
            {
                #region "ChangeOrder"

                // The order comes from the trade ticket, and only its first leg is read and edited
                // in this branch.
                PRIRONOR.Trading.Order o = TradeUC.GetUpdatedOrder();
                List<TradeLeg> Legs = o.GetLegs();
                TradeLeg leg = Legs[0];
                double Prc = Convert.ToDouble(leg.LimitPrice);
                string which = "L";
                var orderType = o.GetLegs()[0].OrderType;

                // Prc becomes the OrderPrice variable for hotkey expressions. Limit and Pegged
                // orders expose their limit price, and the stop-driven types expose their stop
                // price.
                switch (orderType)
                {
                    case PRIRONOR.Trading.OrderType.Limit:
                    case PRIRONOR.Trading.OrderType.Pegged:
                        {
                            Prc = Convert.ToDouble(leg.LimitPrice);
                            which = "L";
                            break;
                        }

                    case PRIRONOR.Trading.OrderType.Market:
                    case PRIRONOR.Trading.OrderType.MarketIfTouched:
                    case PRIRONOR.Trading.OrderType.StopMarket:
                    case PRIRONOR.Trading.OrderType.StopLimit:
                    case PRIRONOR.Trading.OrderType.TStop:
                    case PRIRONOR.Trading.OrderType.TStopLimit:
                    case PRIRONOR.Trading.OrderType.TrailingMIT:
                        {
                            Prc = Convert.ToDouble(leg.StopPrice);
                            which = "S";
                            break;
                        }

                    // Any order type not listed above stops the hotkey here with a tooltip, and
                    // the ticket is left unchanged.
                    default:
                        {
                            ErrorTooltipShow("This Hotkey does not work with this type of order.");
                            return null;
                        }
                }

                // These variables let the JSON expressions refer to the current order, such as
                // NewPrice "OrderPrice+0.05". OrderIsUnsent is true here and false in the
                // working-order branch, so one expression can tell the two apart. Buy and sell are
                // tested by masking Action against the AllBuys and AllSells groups.
                Hotkey.Evaluator.SetVariable("OrderQty", Convert.ToDecimal(leg.Quantity));
                Hotkey.Evaluator.SetVariable("OrderPrice", Convert.ToDecimal(Prc));
                Hotkey.Evaluator.SetVariable("OrderType", leg.OrderType.ToString());
                Hotkey.Evaluator.SetVariable("OrderIsBuy", (leg.Action & OrderAction.AllBuys) != OrderAction.None);
                Hotkey.Evaluator.SetVariable("OrderIsSell", (leg.Action & OrderAction.AllSells) != OrderAction.None);
                Hotkey.Evaluator.SetVariable("OrderIsUnsent", true);
                Hotkey.Evaluator.SetVariable("CurrentTIF", leg.TIF.ToString());
                Hotkey.Evaluator.SetVariable("CurrentSpInst", leg.SpInstructions.ToString());


                // are we in the correct section?

                string activeSection = JSONUtil.GetJPropertyString(JSON, "ActiveSection", "true").Trim();
                {
                    // ActiveSection defaults to "true". A parse error throws, but a non-bool or
                    // false result quietly ends the hotkey, logging a trace only at logging level
                    // 10.
                    object foo0 = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, activeSection, out string eMsg, this);
                    if (!string.IsNullOrEmpty(eMsg))
                        throw new FormatException("Invalid ActiveSection " + eMsg);
                    else if (!(foo0 is bool) || !(bool)foo0)
                    {
                        // experimental
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("CHANGEORDER ISACTIVE EVAL BAD: {0} {1}", activeSection, foo0));

                        return null;
                    }
                }

                string NewPrice = null;
                // When NewPrice is missing it defaults to "+0", and later code treats that exact
                // text as "no price change".
                NewPrice = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0").Trim();

                // A bare number such as "12.5" is rewritten to "+12.5", so it is evaluated in the
                // same signed form as the default. Text that is not a plain number, such as an
                // expression, is left as written.
                if (NewPrice.Length > 0 && NewPrice[0] != '+' && NewPrice[0] != '-')
                {
                    double TestNum;
                    if (double.TryParse(NewPrice, out TestNum))
                    {
                        NewPrice = "+" + NewPrice;
                    }
                }
                
                PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetNewPrice = default;
                // EvalExpression returns either a decimal result or fills offsetNewPrice. The
                // result is rejected only when it is neither a decimal nor a valid offset.
                object foo = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, NewPrice, out string exprError, out offsetNewPrice, this, true);

                if (!string.IsNullOrEmpty(exprError))
                    throw new FormatException("Invalid NewPrice " + exprError);
                else if (!(foo is decimal) && !(offsetNewPrice.IsValid))
                    throw new FormatException("Bad NewPrice " + exprError);

                // A decimal result overrides the offset's value, so the later GetOffValue calls
                // work from the evaluated number.
                if (foo is decimal)
                    offsetNewPrice.value = (decimal)foo;

                // NewQty follows the same rules as NewPrice: it defaults to "+0", and a bare
                // number gains a leading "+".
                string NewQty = JSONUtil.GetJPropertyString(JSON, "NewQty", "+0");

                if (NewQty.Length > 0 && NewQty[0] != '+' && NewQty[0] != '-')
                {
                    double TestNum;
                    if (double.TryParse(NewQty, out TestNum))
                    {
                        NewQty = "+" + NewQty;
                    }
                }
                
                PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetNewQty = default;
                object foo2 = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, NewQty, out exprError, out offsetNewQty, this, true);

                if (!string.IsNullOrEmpty(exprError))
                    throw new FormatException("Invalid NewQty " + exprError);
                else if (!(foo2 is decimal) && !(offsetNewQty.IsValid))
                    throw new FormatException("Bad NewQty " + exprError);

                if (foo2 is decimal)
                    offsetNewQty.value = (decimal)foo2;

                // An empty NewSpInst becomes "Default". The token loop accepts that word without
                // adding any instruction, so the instructions stay untouched.
                string NewSpInst = JSONUtil.GetJPropertyString(JSON, "NewSpInst", "");
                if (NewSpInst == "")
                    NewSpInst = "Default";
                
                object xx = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, NewSpInst, out exprError, out PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetSP, this, true);

                // The evaluated result is used as the instruction list, and any result that is not
                // a string becomes null here.
                NewSpInst = xx as string;
                if (!string.IsNullOrEmpty(exprError))
                    throw new FormatException("Invalid NewSpInst " + exprError);

                // Enum.GetValues and Enum.GetNames return their entries in the same order, so
                // index jj pairs each name with its value.
                OrderSpInstructions objSPI = (OrderSpInstructions)0;
                OrderSpInstructions[] vals = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
                string[] strs = Enum.GetNames(typeof(OrderSpInstructions));

                // The tokens are separated by spaces or commas. Each token must equal an enum name
                // exactly, including case, and all matches are ORed into objSPI. For example,
                // "None" adds nothing to the mask but sets clearSPs.
                string[] toks = NewSpInst.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                bool clearSPs = false;

                foreach (string tok in toks)
                {
                    bool isVal = false;
                    for (int jj = 0; jj <= strs.Count() - 1; jj++)
                    {
                        if (tok == strs[jj])
                        {
                            isVal = true;
                            if (tok == "None")
                                clearSPs = true;   // user intentionally wants to clear the SPs
                            objSPI = objSPI | vals[jj];
                        }
                    }

                    // An unknown token throws unless it is "Default", which is skipped.
                    if (!isVal)
                        if (tok != "Default")
                            throw new FormatException("Error: \"" + tok + "\" is not a valid Special Instruction.");
                }

                // The same price offset is applied to both the limit and the stop price. Only a
                // price that was already nonzero is replaced below, so a leg without a stop keeps
                // a zero stop.
                double NPrc = offsetNewPrice.GetOffValue(Convert.ToDouble(leg.LimitPrice));        // if not provided defaults to '+0'
                double NPrc2 = offsetNewPrice.GetOffValue(Convert.ToDouble(leg.StopPrice));        // if not provided defaults to '+0'
                double NQty = offsetNewQty.GetOffValue(Convert.ToDouble(leg.Quantity));
                
                // The decimal 0.0m check keeps unused price fields at zero instead of giving them
                // the bare offset.
                if (leg.StopPrice != (decimal)0.0m)
                    leg.StopPrice = Convert.ToDecimal(NPrc2);

                if (leg.LimitPrice != (decimal)0.0m)
                    leg.LimitPrice = Convert.ToDecimal(NPrc);
                
                // A computed quantity of zero is ignored, which keeps the old quantity rather than
                // setting the leg to nothing.
                if (NQty != (double)0.0m)
                {
                    leg.Quantity = Convert.ToDecimal(NQty);
                }

                // lets do time in force

                OrderTimeInForce TIF = (OrderTimeInForce)0;
                // A default DateTime has zero Ticks, and the code below reads that as "no TIF date
                // given".
                System.DateTime TIFDT = new System.DateTime();

                string strTIF = JSONUtil.GetJPropertyString(JSON, "NewTIF", "Default");
                if (string.IsNullOrEmpty(strTIF))
                    strTIF = "Default";

                // NewTIF is evaluated as an expression, and its string result is then parsed as an
                // OrderTimeInForce name.
                object yyy = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, strTIF, out exprError, out PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetTIF, this, true);

                strTIF = yyy as string;
                if (!string.IsNullOrEmpty(exprError))
                    throw new FormatException("Invalid NewTIF " + exprError);

                string strTIFDate = JSONUtil.GetJPropertyString(JSON, "NewTIFDate", "");
                if (!string.IsNullOrEmpty(strTIF) && strTIF != "Default")
                {
                    OrderTimeInForce eTIF;
                    // Enum.TryParse here is case-sensitive. A failed parse leaves TIF at zero, so
                    // the TIF is neither changed nor flagged for update.
                    bool success = Enum.TryParse(strTIF, out eTIF);
                    if (!success)
                        eTIF = (OrderTimeInForce)0;
                    else
                        TIF = eTIF;
                }

                // The three formats are tried in turn, using DateTime.MinValue as the "not parsed"
                // marker. A string that fails all three throws instead of being ignored.
                if (!string.IsNullOrEmpty(strTIFDate) && strTIFDate != "Default")
                {
                    // is there a single way to tell how it's formatted?  ARGH!
                    TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                    if (TIFDT == DateTime.MinValue)
                        TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "M/d/yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                    if (TIFDT == DateTime.MinValue)
                        TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, false);
                    if (TIFDT == DateTime.MinValue)
                        throw new FormatException("Error: TIFDate \"" + strTIFDate + "\" is not a valid Date.");
                }

                // A zero TIF or a zero-tick date means the field was not supplied, so the leg
                // keeps its current value.
                if (TIF != 0)
                    leg.TIF = TIF;

                if (TIFDT.Ticks != 0L)
                    leg.TIFDate = TIFDT;


                long toUpdate = 0;
                // The update mask starts with all six fields set, and the steps below remove each
                // field the hotkey did not supply. SendToTradeTicket then receives only the fields
                // that changed.
                toUpdate = (long)(PRIRONOR.Trading.OrderUpdateType.Quantity | PRIRONOR.Trading.OrderUpdateType.LimitPrice | PRIRONOR.Trading.OrderUpdateType.StopPrice | PRIRONOR.Trading.OrderUpdateType.SPInstructions | PRIRONOR.Trading.OrderUpdateType.TIF | PRIRONOR.Trading.OrderUpdateType.TIFDate);

                // Special instructions are kept out of the update unless a token added a value or
                // "None" explicitly asked to clear them.
                if (objSPI == (PRIRONOR.Trading.OrderSpInstructions)0 && clearSPs == false)
                    toUpdate &= ~(long)PRIRONOR.Trading.OrderUpdateType.SPInstructions;

                // Only the literal default "+0" removes the price flags. A price given as "+0.00"
                // still sends both price fields, carrying the unchanged values.
                if (NewPrice == "+0")             // New proce was not provided
                    toUpdate &= ~(long)(PRIRONOR.Trading.OrderUpdateType.LimitPrice | PRIRONOR.Trading.OrderUpdateType.StopPrice);

                if (TIF == 0)
                    toUpdate &= ~(long)(PRIRONOR.Trading.OrderUpdateType.TIF);

                if (TIFDT.Ticks == 0L)
                    toUpdate &= ~(long)(PRIRONOR.Trading.OrderUpdateType.TIFDate);

                // When instructions were given or cleared, the combined mask is written through
                // GetLeg(-1) before the ticket is updated. In both cases the ticket receives the
                // same update mask.
                if (objSPI != (PRIRONOR.Trading.OrderSpInstructions)0 | clearSPs == true)
                {
                    o.GetLeg(-1).SpInstructions = objSPI;
                    SendToTradeTicket(o, (PRIRONOR.Trading.OrderUpdateType)toUpdate, true);
                }
                else
                    SendToTradeTicket(o, (PRIRONOR.Trading.OrderUpdateType)toUpdate, true);

                // The Change branch ends here. The ticket now holds the edited order, and nothing
                // is transmitted from this branch.
                return null;


                #endregion
            }

            else if (Which == "Trans")
            {
                #region "Working Orders"

                // AllLegs and Send both default to false.
                bool allLegs = JSONUtil.GetJPropertyBoolean(JSON, "AllLegs", false);
                bool send = JSONUtil.GetJPropertyBoolean(JSON, "Send", false);

                // we can do the changes behind the scenes and send off a cancel/replace on all orders
                // OR set a bunch of things in the IB screen so the user has to do the sending off

                //  For now we will only do the cancel/replace way since we can't really set an array of orders in the
                // IB window since there will already be open orders there there
                // IB will probably not be too unhappy if Omnibus sends a cancel/replace on each leg almost instantly after
                // other since it would duplicate what IB does when using their old portal version


                if (send == false)
                {
                    // Working orders are changed only by cancel/replace submission, so a hotkey
                    // without Send: true stops with a tooltip.
                    ErrorTooltipShow("To change an order shown on L2 window the ChangeOrder Hotkey must have Send: true");
                    return null;
                }

                // TransList is rebuilt for each run, and each order appears as an original copy in
                // OrigTransList and as an editable copy in TransList.
                TransList.Clear();

                string appliesTo = JSONUtil.GetJPropertyString(JSON, "AppliesTo", "Selected");
                // "SelectedSymbol" is handled exactly like "All", using every transaction in
                // AllTrans. Any other AppliesTo value works on the single trans that was passed
                // in.
                if (appliesTo == "SelectedSymbol")
                {
                    appliesTo = "All";
                }

                if (appliesTo != "All")
                {
                    OrigTransList.Add(trans.Copy(true));
                    TransList.Add(trans.Copy(true));
                }


                if (appliesTo == "All")
                {
                    foreach (var t in AllTrans)
                    {
                        OrigTransList.Add(t.Copy(true));
                        TransList.Add(t.Copy(true));
                    }
                }
                else if (allLegs == true)
                {
                    // localDataLock guards TransAsk and TransBid while the two sides are merged
                    // and searched.
                    lock (localDataLock)
                    {
                        List<Trans> allTrans = new List<Trans>();
                        allTrans.AddRange(TransAsk);
                        allTrans.AddRange(TransBid);
                        int p = -1;
                        for (int i = 0; i < allTrans.Count; i++)
                        {
                            // The selected transaction is located among the window's ask and bid
                            // entries using SameAs with false as its second argument.
                            if (allTrans[i].TheTransaction.SameAs(trans, false))
                            {
                                p = i;
                                break;
                            }
                        }

                        if (p > -1 )
                        {
                            // jump to the first parent order and then get all children 
                            while (allTrans[p].TheTransaction.ParentOrder != null)
                            {
                                bool parentFound = false;
                                for (int i = 0; i < allTrans.Count; i++)
                                {
                                    if (allTrans[i].TheTransaction.SameAs(allTrans[p].TheTransaction.ParentOrder, false))
                                    {
                                        p = i;
                                        parentFound = true;
                                        break;
                                    }
                                }

                                // Without this break, a parent missing from the list would leave p
                                // unchanged while ParentOrder stays non-null, and the loop would
                                // never end.
                                if (!parentFound)
                                    break;
                            }

                            // GetAllChildTransactions may return null, in which case only the
                            // copies added earlier are changed.
                            List<MTTradeTransaction> Children = allTrans[p].TheTransaction.GetAllChildTransactions();
                            if (Children != null)
                            {
                                foreach (MTTradeTransaction child in Children)
                                {
                                    TransList.Add(child.Copy(true));
                                    OrigTransList.Add(child.Copy(true));
                                }
                            }

                        }
                    }
                }



                // Each copy is updated in place. A FormatException or a false ActiveSection for
                // any order ends the method before SubmitAllChanges, so none of the orders is
                // submitted.
                for (int ii = 0; ii <= TransList.Count - 1; ii++)
                {
                    trans = TransList[ii];
                    double Prc = trans.LimitPrice;
                    string which = "L";
                    
                    // This uses the same order-type rule as the Change branch: limit-type orders
                    // expose their limit price and stop-driven orders their stop price. An
                    // unsupported type aborts the whole batch.
                    switch (trans.OrderType)
                    {
                        case PRIRONOR.Trading.OrderType.Limit:
                        case PRIRONOR.Trading.OrderType.Pegged:
                            {
                                Prc = trans.LimitPrice;
                                which = "L";
                                break;
                            }

                        case PRIRONOR.Trading.OrderType.Market:
                        case PRIRONOR.Trading.OrderType.MarketIfTouched:
                        case PRIRONOR.Trading.OrderType.StopMarket:
                        case PRIRONOR.Trading.OrderType.StopLimit:
                        case PRIRONOR.Trading.OrderType.TStop:
                        case PRIRONOR.Trading.OrderType.TStopLimit:
                        case PRIRONOR.Trading.OrderType.TrailingMIT:
                            {
                                Prc = trans.StopPrice;
                                which = "S";
                                break;
                            }

                        default:
                            {
                                ErrorTooltipShow("This Hotkey does not work with this type of order.");
                                return null;
                            }
                    }


                    // OrderQty is the remaining unfilled amount. For example, QTY 100 with
                    // FilledQTY 30 gives 70, and a NewQty offset applies to that 70.
                    double Qty = trans.QTY - trans.FilledQTY;
                    Hotkey.Evaluator.SetVariable("OrderQty", Convert.ToDecimal(Qty));
                    Hotkey.Evaluator.SetVariable("OrderPrice", Convert.ToDecimal(Prc));
                    Hotkey.Evaluator.SetVariable("OrderIsBuy", (trans.Action & OrderAction.AllBuys) != OrderAction.None);
                    Hotkey.Evaluator.SetVariable("OrderIsSell", (trans.Action & OrderAction.AllSells) != OrderAction.None);
                    Hotkey.Evaluator.SetVariable("OrderIsUnsent", false);
                    Hotkey.Evaluator.SetVariable("CurrentTIF", trans.TIF.ToString());
                    Hotkey.Evaluator.SetVariable("CurrentSpInst", trans.SpInstructions.ToString());



                    // are we in the correct section?

                    string activeSection = JSONUtil.GetJPropertyString(JSON, "ActiveSection", "true").Trim();
                    {
                        object foo0 = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, activeSection, out string eMsg, this);
                        if (!string.IsNullOrEmpty(eMsg))
                            throw new FormatException("Invalid ActiveSection " + eMsg);
                        else if (!(foo0 is bool) || !(bool)foo0)
                        {
                            // experimental
                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("CHANGEORDER ISACTIVE EVAL BAD: {0} {1}", activeSection, foo0));

                            return null;
                        }
                    }

                    string NewPrice = null;
                    NewPrice = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0").Trim();

                    if (NewPrice.Length > 0 && NewPrice[0] != '+' && NewPrice[0] != '-')
                    {
                        double TestNum;
                        if (double.TryParse(NewPrice, out TestNum))
                        {
                            NewPrice = "+" + NewPrice;
                        }
                    }

                    PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetNewPrice = new PRIRONOR.Trading.HotkeyRun.JSONPasteOffset();
                    object foo = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, NewPrice, out string exprError, out offsetNewPrice, this, true);

                    if (!string.IsNullOrEmpty(exprError))
                        throw new FormatException("Invalid NewPrice " + exprError);
                    else if (!(foo is decimal) && !(offsetNewPrice.IsValid))
                        throw new FormatException("Bad NewPrice " + exprError);
                    else if (allLegs && !offsetNewPrice.IsOffset)
                        throw new FormatException("ChangeOrder: for AllLegs: true, NewPrice must be an offset");

                    if (foo is decimal)
                        offsetNewPrice.value = (decimal)foo;

                    string NewQty = JSONUtil.GetJPropertyString(JSON, "NewQty", "+0");

                    if (NewQty.Length > 0 && NewQty[0] != '+' && NewQty[0] != '-')
                    {
                        double TestNum;
                        if (double.TryParse(NewQty, out TestNum))
                        {
                            NewQty = "+" + NewQty;
                        }
                    }

                    PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetNewQty = default;
                    object foo2 = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, NewQty, out exprError, out offsetNewQty, this, true);

                    if (!string.IsNullOrEmpty(exprError))
                        throw new FormatException("Invalid NewQty " + exprError);
                    else if (!(foo2 is decimal) && !(offsetNewQty.IsValid))
                        throw new FormatException("Bad NewQty " + exprError);

                    if (foo2 is decimal)
                        offsetNewQty.value = (decimal)foo2;


                    // lets do time in force

                    OrderTimeInForce TIF = (OrderTimeInForce)0;
                    System.DateTime TIFDT = new System.DateTime();

                    // Time in force is parsed by the same rules as the Change branch. A zero TIF
                    // or an empty date leaves the transaction's existing values.
                    string strTIF = JSONUtil.GetJPropertyString(JSON, "NewTIF", "Default");
                    if (string.IsNullOrEmpty(strTIF))
                        strTIF = "Default";

                    object yyy = PRIRONOR.Trading.HotkeyRun.EvalExpression(Hotkey.Evaluator, strTIF, out exprError, out PRIRONOR.Trading.HotkeyRun.JSONPasteOffset offsetTIF, this, true);

                    strTIF = yyy as string;
                    if (!string.IsNullOrEmpty(exprError))
                        throw new FormatException("Invalid NewTIF " + exprError);

                    string strTIFDate = JSONUtil.GetJPropertyString(JSON, "NewTIFDate", "");
                    if (!string.IsNullOrEmpty(strTIF) && strTIF != "Default")
                    {
                        OrderTimeInForce eTIF;
                        bool success = Enum.TryParse(strTIF, out eTIF);
                        if (!success)
                            eTIF = (OrderTimeInForce)0;
                        else
                            TIF = eTIF;
                    }

                    if (!string.IsNullOrEmpty(strTIFDate) && strTIFDate != "Default")
                    {
                        // is there a single way to tell how it's formatted?  ARGH!
                        TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                        if (TIFDT == DateTime.MinValue)
                            TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "M/d/yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                        if (TIFDT == DateTime.MinValue)
                            TIFDT = StringExtensions.TryParse(strTIFDate, DateTime.MinValue, "yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, false);
                        if (TIFDT == DateTime.MinValue)
                            throw new FormatException("Error: TIFDate \"" + strTIFDate + "\" is not a valid Date.");
                    }

                    if (TIF != 0)
                        trans.TIF = TIF;

                    if (TIFDT.Ticks != 0L)
                        trans.TIFDT = TIFDT;


                    // Only nonzero prices are replaced, so a pure limit order never gains a stop
                    // price. For example, limit 10.00 with NewPrice "+0.05" becomes 10.05.
                    double NPrc = offsetNewPrice.GetOffValue(trans.LimitPrice);        // if not provided defaults to '+0'
                    double NPrc2 = offsetNewPrice.GetOffValue(trans.StopPrice);        // if not provided defaults to '+0'
                    double NQty = offsetNewQty.GetOffValue(Qty);

                    if (trans.StopPrice != 0.0d)
                        trans.StopPrice = NPrc2;

                    if (trans.LimitPrice != 0.0d)
                        trans.LimitPrice = NPrc;

                    // Total and remaining quantity are both set to the new size. As a result, an
                    // order with 70 left and NewQty "+30" becomes a 100-share order.
                    if (NQty != 0.0d)
                    {
                        trans.QTY = NQty;
                        trans.RemainingQTY = NQty;
                    }

                    // The edited transaction is written back into its slot so that
                    // SubmitAllChanges sees it.
                    TransList[ii] = trans;

                }




                // When no authorization prompt is needed, the changes are submitted at once.
                // Otherwise ShowTradeAuth is given SubmitAllChanges as its callback, so submission
                // runs through that callback.
                if (!PRIRONOR.Trading.TradingAuthPrompt.NeedsPrompt(this.Account))
                    SubmitAllChanges(true);
                else if (TradingAuthPrompt.ShowTradeAuth(this, this.Account, new Action<bool>(this.SubmitAllChanges), this.Bounds.Center()))
                    return null;

                #endregion  // "Working Orders"
            }

            else if (Which == "Order")
            {
                #region "NewOrder"

                // Drop places the order into this window's ticket. Send, which is lowercased
                // first, decides whether and how the order is transmitted.
                string drop = (JSONUtil.GetJPropertyBoolean(JSON, "Drop", false) == true ? "|drop|" : "");
                string send = (JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower());
                string xmit = "";
                // "true" must match exactly, while the cancel variants are found by substring
                // within the lowercased text. Each variant adds its own cancel-first marker after
                // "|xmit|", and any other text leaves xmit empty, which means the order is not
                // transmitted.
                switch (send)
                {
                    case "true":
                        {
                            xmit = "|xmit|";
                            break;
                        }

                    case var @case when @case.Contains("cancelthensend"):
                        {
                            xmit = "|xmit|cancelfirst|";
                            break;
                        }

                    case var case1 when case1.Contains("cancelbuysthensend"):
                        {
                            xmit = "|xmit|cancelbuysfirst|";
                            break;
                        }

                    case var case2 when case2.Contains("cancelsellsthensend"):
                        {
                            xmit = "|xmit|cancelsellsfirst|";
                            break;
                        }

                    case var case3 when case3.Contains("cancelstopsthensend"):
                        {
                            xmit = "|xmit|cancelstopsfirst|";
                            break;
                        }

                    case var case4 when case4.Contains("cancelbuystopsthensend"):
                        {
                            xmit = "|xmit|cancelbuystopsfirst|";
                            break;
                        }

                    case var case5 when case5.Contains("cancelsellstopsthensend"):
                        {
                            xmit = "|xmit|cancelsellstopsfirst|";
                            break;
                        }
                }

                string TargetAccountID;
                string TargetAccountKey;
                string TargetAccountDisplayName;

                // The JSON may name a target account. If it names this window's account by ID, key
                // or display name, TargetAccountID is cleared and the window's own account is
                // used.
                JSONPasteGetOrderAccount(JSON, out TargetAccountID, out TargetAccountKey, out TargetAccountDisplayName);

                if (TargetAccountID == Account.AccountID || TargetAccountID == Account.AccountKey || TargetAccountID == Account.DisplayName)
                    TargetAccountID = null;     // use the trade ticket window's account
                else if (string.IsNullOrEmpty(TargetAccountKey))
                {
                    TargetAccountKey = null;
                    TargetAccountID = null;
                }



                JToken Legs = JSON["Legs"];
                // A null order means the JSON was rejected during building, so nothing is sent or
                // dropped.
                var o = JSONPasteMakeOrderFromJSON(JSON);

                if (o == null)
                    return null;       // we're done if order is not verified

                o.SetSymbol(StrSymbol);
                o.NormalizePrices();       // makes sure stop and limit are correct for buy or sell

                // Do not try to set price conditions of parent - only the children
                // First might be buy limit and second might be sell stop
                // See https://stackoverflow.com/questions/5191817/one-cancels-another-order-what-is-the-parent-and-what-are-the-children
                // or something money.stackexchange.com/questions/26852/one-cancels-the-another
          

                if (!string.IsNullOrEmpty(xmit))
                {
                    // $$OCO ORDER CONDITIONS
                    if (!PRIRONOR.Trading.HotkeyRun.ORDERPARSE_UpdateOffsets(o, () => System.Convert.ToDecimal(this.QuoteLast)))
                        throw new System.FormatException("The order cannot be sent because the Conditional Leg prices could not be determined");

                    // With no target account, the order goes through this window's account
                    // streamer. If GetTradeStreamer returns null, nothing is sent.
                    if (string.IsNullOrEmpty(TargetAccountID))
                    {
                        IBaseStreamer TradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(this.Account, null);

                        if (!(TradeStreamer is null))
                        {
                            o.TargetAccountID = this.Account.AccountID;     // only for display red 'COPY' emblem
                            // The ticket's display and its record of the order are synced before
                            // _sendOrder, so both show what was transmitted.
                            this.TradeUC.UpdateOrderDetails(o);     // sync display box and record of order
                            this.TradeUC._sendOrder(TradeStreamer, (TradeCommand)o);
                        }
                    }
                    else
                    {
                        // For another account, that account is started first. In the finally block
                        // it is stopped again unless TradeAccountCount reports exactly one, and
                        // the stop check runs even when sending throws.
                        if (MTTradeManager.Current.TradeAccountStart(TargetAccountID))
                        {
                            try
                            {
                                IBaseStreamer TradeStreamer2 = MTTradeManager.Current.GetTradeStreamer(TargetAccountID, false, false);
                                o.TargetAccountID = TargetAccountKey;   // not required since elsewhere we are explicit where to send the order, but for display red 'COPY' emblem
                                this.TradeUC.UpdateOrderDetails(o);     // sync display box and record of order
                                this.TradeUC._sendOrder(TradeStreamer2, (TradeCommand)o);
                                this.ErrorTooltipShow("!Order sent to " + TargetAccountDisplayName);
                            }

                            finally
                            {
                                if (MTTradeManager.Current.TradeAccountCount(TargetAccountID) != 1)
                                    MTTradeManager.Current.TradeAccountStop(TargetAccountID);
                            }
                        }
                    }
                }


                // Dropping into the ticket happens only for the window's own account. The same
                // order can be both transmitted and dropped when both xmit and drop are set.
                if (!string.IsNullOrEmpty(drop) && string.IsNullOrEmpty(TargetAccountID))
                {
                    OrderUpdateType toUpdate = OrderUpdateType.QTYPercentWorking;
                    TradeLeg tl = o.GetLeg(0);
                    // A nonzero limit or stop price on the first leg means pegs may need restoring
                    // after the order is dropped.
                    bool setPricePeg = (tl.LimitPrice != 0.0m || tl.StopPrice != 0.0m);
                    bool pegSettingFound = false;

                    // Peg text is read from the first element of the raw Legs JSON. Index 0 of the
                    // arrays below holds the "Limit" setting and index 1 the "Stop" setting.
                    JObject jLeg = (Legs as JArray)[0] as JObject;

                    PRIRONOR.Trading.PricePegMode[] wantMode = { PRIRONOR.Trading.PricePegMode.None, PRIRONOR.Trading.PricePegMode.None };
                    double[] wantOffset = { 0.0d, 0.0d };

                    for (int ii = 0; ii < 2; ii++)
                    {
                        string wantPegStr = JSONUtil.GetJPropertyString(jLeg, (ii == 0 ? "Limit" : "Stop") + "PriceStringFromJSON", null);

                        wantMode[ii] = PRIRONOR.Trading.PricePegMode.None;
                        wantOffset[ii] = 0.0d;

                        if (!string.IsNullOrEmpty(wantPegStr))
                        {
                            pegSettingFound = true;
                            // The text is lowercased, stripped of spaces and split on ',', '(' and
                            // ')'. For example, "X(Bid, 0.07)" gives "x", "bid", "0.07" and "", so
                            // toks[1] is the mode and toks[2] the offset.
                            string[] toks = wantPegStr.ToLower().ReplaceAll(" ", "").Split(new char[] { ',', ')', '(' });

                            // An unrecognized mode word leaves the mode at None.
                            switch (toks[1])
                            {
                                case "bid":
                                    wantMode[ii] = PRIRONOR.Trading.PricePegMode.Bid;
                                    break;

                                case "ask":
                                    wantMode[ii] = PRIRONOR.Trading.PricePegMode.Ask;
                                    break;

                                case "mid":
                                    wantMode[ii] = PRIRONOR.Trading.PricePegMode.Mid;
                                    break;

                                case "price":
                                    wantMode[ii] = PRIRONOR.Trading.PricePegMode.Last;
                                    break;
                            }


                            if (toks[2] == "0")
                            {   // should be a string with Percent for best slider range
                            }
                            else
                            {
                                // probably needs to be rounded off to nearest tick if it is index, etc.
                                wantOffset[ii] = Convert.ToDouble(Math.Round(Convert.ToDouble(toks[2]) / this.MinTickSize) * this.MinTickSize);
                            }
                        }
                    }


                    // A priced order with no limit-side peg mode has PricePegged added to the
                    // update mask.
                    if (setPricePeg && wantMode[0] == PRIRONOR.Trading.PricePegMode.None)
                        toUpdate |= OrderUpdateType.PricePegged;

                    this.SendToTradeTicket(o, toUpdate, true);

                    // The pegs are applied after SendToTradeTicket, so they act on the order
                    // already loaded into the ticket.
                    if (setPricePeg | pegSettingFound)
                    {
                        if (o.GetLeg(0).OrderType == PRIRONOR.Trading.OrderType.Pegged)
                        {
                            // For a Pegged order, the first setting goes to whichever of limit and
                            // stop is higher, and the second setting goes to the other.
                            if (o.GetLeg(0).LimitPrice > o.GetLeg(0).StopPrice)
                            {
                                this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, wantMode[0], wantOffset[0]);
                                this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, wantMode[1], wantOffset[1]);
                            }
                            else
                            {
                                this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, wantMode[1], wantOffset[1]);
                                this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, wantMode[0], wantOffset[0]);
                            }
                        }
                        else
                        {
                            this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, wantMode[0], wantOffset[0]);
                            this.TradeUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, wantMode[1], wantOffset[1]);
                        }
                    }
                }
                else if (string.IsNullOrEmpty(xmit))
                {
                    // This is reached when the order is neither transmitted nor dropped into this
                    // ticket. The hotkey error name, with " Error" removed, serves as the noun in
                    // the message.
                    string harmed = sHotkeyError.Replace(" Error", ""); // be more friendly
                    throw new FormatException("The " + harmed + " cannot be dropped here because the " + harmed + "'s specified account (" + TargetAccountDisplayName + ") is not the same as the window's trading account.");
                }



                #endregion

            }

            return null;
        }

        #region "IMTData"
        /// <summary>
        /// The window serves as its own quote data source.
        /// </summary>
        public IMTData QuoteSymbolData { get { return this; } }

        // This event is only to be used inside IMTData objects that push quote data, and NOT for general use.  Use QuoteSymbolData.DataChanged to get notified of quote data state changes.
        private event PRIRONOR.Shared.DataChangedHandler _dataChanged;
        /// <summary>
        /// A new handler is added under DataChangedLock. Outside the lock, it is then called once
        /// with the last recorded data source, so a late subscriber receives the current state
        /// without waiting for the next change.
        /// </summary>
        public event PRIRONOR.Shared.DataChangedHandler DataChanged
        {
            add
            {
                lock (this.DataChangedLock)
                {
                    this._dataChanged += value;
                }

                if (this._lastNotifyDataSource != null)
                    value(this._lastNotifyDataSource, System.EventArgs.Empty);
            }

            // Removal takes the same lock as add, so the two never interleave on _dataChanged.
            remove
            {
                lock (this.DataChangedLock)
                {
                    this._dataChanged -= value;
                }
            }
        }

        // See IMTData.DataChangedSync for details on DataChangedSync.
        public event PRIRONOR.Shared.DataChangedHandler DataChangedSync;

        /// <summary>
        /// This passes no data source. As a result, handlers fire with the previously recorded
        /// source, and none fire until a matching source has been recorded once.
        /// </summary>
        public void Notify(System.EventArgs e)
        {
            Notify(null, e);
        }


        private void Notify(IMTData dataSource, System.EventArgs e)
        {
            // The handler list is captured once, so a subscriber added or removed during this call
            // does not change who is called this time.
            DataChangedHandler handlers = this._dataChanged;

            try
            {
                // The remembered source changes only when the incoming source's Symbol equals
                // StrSymbol. A null source or a source for another symbol keeps the old one.
                if (this._lastNotifyDataSource != dataSource && (dataSource?.Symbol == this.StrSymbol))
                    this._lastNotifyDataSource = dataSource;

                if (handlers != null && this._lastNotifyDataSource != null)
                    handlers(this._lastNotifyDataSource, e);
            }
            catch (System.Exception ex)
            {
                // An exception thrown by a handler is logged at high severity and not rethrown, so
                // one failing subscriber does not break the caller.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "uncaught exception in QuotePanel.notify: " + ex.Message, exception: ex, code: "LevelIIWindow.Trade");
            }
        }

        /// <summary>
        /// This raises a Quote change notification and reports success.
        /// </summary>
        public bool Notify()    // this function is not really necessary since it returns true all the time
        {
            Notify(SymbolDataChangeType.Quote);
            return true;
        }

        /// <summary>
        /// The change type is wrapped in SymbolDataEventArgs and routed through the same path,
        /// which relies on a data source having been recorded.
        /// </summary>
        public void Notify(SymbolDataChangeType changeType)
        {
            Notify(new SymbolDataEventArgs(changeType));
        }
        #endregion
        #endregion


        #region "Initialization"

        public LevelIIWindow() : this(null)
        {
        }
        #endregion

    }
}
#endregion
