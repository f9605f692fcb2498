using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PRIRONOR.StoredData;
using Steema.TeeChart.Tools;
using System.Diagnostics;
using System.Drawing;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
#if !MTCLOUD
using C1.C1Zip;
#endif
using C1.Win.C1FlexGrid;
using Newtonsoft.Json;
using System.Diagnostics.Eventing.Reader;
using System.Configuration;
using CMTBackgroundTaskState = System.Threading.Tasks.TaskStatus;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Application = System.Windows.Forms.Application;
using Pen = System.Drawing.Pen;
using Rectangle = System.Drawing.Rectangle;
using Line = Steema.TeeChart.Styles.Line;
using PRIRONOR.Config;
using System.Drawing.Design;


namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        private string StartPlacingConditionalOrder(int XPixPos, long XPos, Order placeOrder, bool FromPaste = false)
        {
            TradeJustPlaced = 0;
            double multiplier = ChartData?.Symbol?.CostMultiplier ?? 0;
            var legs = placeOrder.GetLegs();
            var leg = legs[0];
            TradeCapsule cap = new TradeCapsule();
            cap.FromPaste = FromPaste;
            cap.FromPasteLimitPrice = leg.LimitPriceStringFromJSON;
            cap.FromPasteStopPrice = leg.StopPriceStringFromJSON;
            TradeCapsule firstCap = cap;
            cap.Action = leg.Action;
            // Create parent transaction
            MTFakeTradeTransaction transaction = new MTFakeTradeTransaction(null, multiplier);
            transaction.Main = transaction;
            long t = DateTime.Now.Ticks;
            transaction.Symbol = Symbol.Symbol;
            transaction.GroupID = 1;
            transaction.PosInGroup = 0;
            transaction.ConditionalType = placeOrder.ConditionalType;
            transaction.Action = leg.Action;
            transaction.OrderID = (t++).ToString();
            transaction.OrderType = leg.OrderType;
            transaction.QTY = leg.Quantity.ToDouble();
            switch (transaction.OrderType)
            {
                case OrderType.TStop:
                case OrderType.TStopLimit:
                case OrderType.OCO:
                case OrderType.TrailingStopLimitOCO:
                    transaction.LimitPrice = transaction.IsBuy ? ChartData.Symbol.Last + Math.Abs(PlacingOrderPrice) : ChartData.Symbol.Last - Math.Abs(PlacingOrderPrice);
                    transaction.StopPrice = Math.Abs(PlacingOrderPrice);
                    transaction.TrailingParam = transaction.StopPrice;
                    break;
                case OrderType.TrailingStopLimitOffset:
                    transaction.LimitPrice = Convert.ToDouble(leg.LimitPrice);
                    if (leg.LimitPriceType == OrderPriceType.OffsetPercent)
                        transaction.LimitPrice = Convert.ToDouble(leg.LimitPrice) * ChartData.Symbol.Last / 100.0;
                    transaction.StopPrice = Convert.ToDouble(leg.StopPrice);
                    transaction.TrailingParam = transaction.StopPrice;
                    break;
                case OrderType.StopLimit:
                case OrderType.LimitThenTrailingStop:
                    transaction.LimitPrice = Convert.ToDouble(leg.LimitPrice);
                    transaction.StopPrice = Convert.ToDouble(leg.StopPrice);
                    break;
                default:
                    transaction.LimitPrice = PlacingOrderPrice;
                    transaction.StopPrice = PlacingOrderPrice;
                    break;
            }
            transaction.TIF = leg.TIF;
            transaction.TIFDT = leg.TIFDate;
            transaction.SpInstructions = leg.SpInstructions;
            transaction.Routing = leg.Routing;
            transaction.DisplaySize = Convert.ToDouble(leg.DisplaySize);
            var transactionOBJ = transaction;
            if (legs.Count > 1)
            {
                transaction.ChildTransactions = new List<MTTradeTransaction>();
                for (int iLeg = 1; iLeg < legs.Count; iLeg++)
                {
                    MTFakeTradeTransaction childTransaction = new MTFakeTradeTransaction(transaction, 0);
                    if (placeOrder.ConditionalType != OrderConditionalType.Conditional)
                        childTransaction.ParentOrder = transaction;
                    else
                    {
                        childTransaction.ParentOrder = transactionOBJ;
                    }
                    childTransaction.Symbol = Symbol.Symbol;
                    childTransaction.GroupID = 1;
                    childTransaction.PosInGroup = 1;
                    childTransaction.ConditionalType = transaction.ConditionalType;
                    childTransaction.Action = legs[iLeg].Action;
                    childTransaction.OrderID = (t++).ToString();
                    childTransaction.OrderType = legs[iLeg].OrderType;
                    childTransaction.QTY = legs[iLeg].Quantity.ToDouble();
                    childTransaction.TIF = transaction.TIF;
                    childTransaction.TIFDT = transaction.TIFDT;
                    switch (legs[iLeg].OrderType)
                    {
                        case OrderType.TStop:
                        case OrderType.TStopLimit:
                        case OrderType.OCO:
                        case OrderType.TrailingStopLimitOCO:
                            childTransaction.LimitPrice = 0;
                            childTransaction.StopPrice = 0;
                            childTransaction.TrailingParam = 0;
                            break;
                        case OrderType.TrailingStopLimitOffset:
                            childTransaction.LimitPrice = 0;
                            childTransaction.StopPrice = 0;
                            childTransaction.TrailingParam = 0;
                            break;
                        default:
                            childTransaction.LimitPrice = PlacingOrderPrice;
                            childTransaction.StopPrice = PlacingOrderPrice;
                            break;
                    }
                    childTransaction.SpInstructions = legs[iLeg].SpInstructions;
                    childTransaction.Routing = legs[iLeg].Routing;
                    childTransaction.DisplaySize = Convert.ToDouble(legs[iLeg].DisplaySize);
                    childTransaction.LimitPrice = legs[iLeg].LimitPrice.ToDouble();
                    childTransaction.LimitOffsetValue = legs[iLeg].LimitPrice.ToDouble();
                    childTransaction.LimitPriceType = legs[iLeg].LimitPriceType;
                    childTransaction.StopPrice = legs[iLeg].StopPrice.ToDouble();
                    childTransaction.StopPrice = legs[iLeg].StopPrice.ToDouble();
                    childTransaction.StopOffsetValue = legs[iLeg].StopPrice.ToDouble();
                    childTransaction.StopPriceType = legs[iLeg].StopPriceType;
                    if (legs[iLeg].OrderType == OrderType.StopLimit || legs[iLeg].OrderType == OrderType.LimitThenTrailingStop)
                        childTransaction.LimitOffsetValue = childTransaction.LimitPrice - childTransaction.StopPrice;
                    transaction.ChildTransactions.Add(childTransaction);
                    transactionOBJ = childTransaction;
                }
            }
            Axis xAx = mainChart.Axes.Bottom;
            Random r = new Random(Convert.ToInt32(DateTime.Now.Ticks % Int32.MaxValue));
            int maxX = mainChart.Chart.AdjustedChartRect.Width * 4 / 5;
            if (FromPaste == false)
                XPixPos = mainChart.Chart.AdjustedChartRect.Width / 2;
            else
            {
                if (XPixPos < mainChart.Chart.AdjustedChartRect.Left) XPixPos = mainChart.Chart.AdjustedChartRect.Width / 2;
                if (XPixPos > mainChart.Chart.AdjustedChartRect.Right) XPixPos = mainChart.Chart.AdjustedChartRect.Width / 2;
            }
            XPos = ChartData.ChartXToOrig(xAx.CalcPosPoint(XPixPos));
            long XPos2 = ChartData.ChartXToOrig(xAx.CalcPosPoint(maxX + r.Next(100) - 50));
            long XPos3 = ChartData.ChartXToOrig(xAx.CalcPosPoint(maxX + r.Next(100) - 50));
            cap.TheTransaction = transaction;
            cap.Action = transaction.Action;
            cap.OrderID = transaction.OrderID;
            if (cap.OrderType == OrderType.StopLimit || cap.OrderType == OrderType.LimitThenTrailingStop || cap.OrderType == OrderType.TrailingStopLimitOffset)
            {
                cap.Price2 = transaction.LimitPrice; // Use limit price for TF/SL
                cap.Price = transaction.StopPrice;
            }
            else if (cap.OrderType == OrderType.TStop)
                cap.Price = Math.Abs(Convert.ToDouble(leg.StopPrice));
            cap.Qty = transaction.QTY;
            cap.FilledQty = 0;
            cap.XPos = XPos;
            cap.XPixPos = XPixPos;
            lock (VTR.TradeCapsuleList)
            {
                VTR.TradeCapsuleList.Add(cap);
            }
            if (transaction.ChildTransactions != null)
            {
                int iLeg = 0;
                List<MTTradeTransaction> children = new List<MTTradeTransaction>(transaction.ChildTransactions);
                foreach (var childTransaction in children)
                {
                    cap = new TradeCapsule();
                    cap.FromPaste = FromPaste;
                    cap.TheTransaction = childTransaction;
                    cap.Action = childTransaction.Action;
                    cap.OrderID = childTransaction.OrderID;
                    cap.Price = childTransaction.LimitPrice;// - also see below
                    cap.Qty = childTransaction.QTY;
                    cap.FilledQty = 0;
                    iLeg++;
                    cap.XPos = ((iLeg == 1) ? XPos2 : XPos3);
                    cap.XPixPos = maxX;
                    if (JSONPasteTempSavedOrder != null)
                    {
                        double XonC = JSONPasteTempSavedOrder.GetLeg(iLeg).XOnChart;
                        if (XonC >= 0 && XonC <= 100)
                        {
                            cap.XPixPos = Convert.ToInt32(mainChart.Chart.AdjustedChartRect.Width * XonC / 100.0);
                            cap.XPos = SetXOnChartPos(XonC);
                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("PLACING CAP XonC 3: {0}: XPixPos={1}", XonC, cap.XPixPos));
                        }
                        cap.FromPasteLimitPrice = JSONPasteTempSavedOrder.GetLeg(iLeg).LimitPriceStringFromJSON;
                        cap.FromPasteStopPrice = JSONPasteTempSavedOrder.GetLeg(iLeg).StopPriceStringFromJSON;
                    }
                    if (childTransaction is MTFakeTradeTransaction && (childTransaction as MTFakeTradeTransaction).StopPriceType != OrderPriceType.None)
                        cap.Price = ((childTransaction as MTFakeTradeTransaction)).StopPrice;
                    lock (VTR.TradeCapsuleList)
                    {
                        VTR.TradeCapsuleList.Add(cap);
                    }
                }
            }
            Charts[0].TheChart.Cursor = Cursors.Cross;
            return firstCap.OrderID;
        }

        private long SetXOnChartPos(double XOnC)
        {
            Axis xAx = mainChart.Chart.Axes.Bottom;
            long XPos = ChartData.ChartXToOrig(xAx.Minimum + (xAx.Maximum - xAx.Minimum) * XOnC / 100.0);
            long XPosMin = ChartData.ChartXToOrig(xAx.Minimum);
            long XPosMax = ChartData.ChartXToOrig(xAx.Maximum);
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("PLACING CAP XonC 4: {0}: XPos = {1}/{2}/{3} / {4}", XOnC, new DateTime(XPos), new DateTime(XPosMin), new DateTime(XPosMax), mainChart.Chart.AdjustedChartRect.Width));
            return XPos;
        }

        private string CreateNewTradeCapsule(int XPixPos, long XPos, bool AllowDupes = true, bool AutoTransmitIfSet = true, PricePegMode Peg = PricePegMode.None)
        {
            if (PlacingOrderPrice == 0) return null;
            GroupID++;
            TradeCapsule cap = new TradeCapsule();
            Order order = new Order(TradeCommandType.Submit);
            TradeLeg leg = order.AddLeg();
            leg.Action = (PlacingBuySell == BuyCursor) ? OrderAction.Buy : OrderAction.Sell;
            leg.SpInstructions = GetRibTradeSpInst(false);
            leg.TIF = GetRibTradeTIF();
            string RibRoute = GetRibTradeRoute();
            if (!String.IsNullOrWhiteSpace(RibRoute))
                leg.Routing = RibRoute;
            switch (leg.TIF)
            {
                case OrderTimeInForce.GTD:
                case OrderTimeInForce.GTT:
                case OrderTimeInForce.GTC:
                case OrderTimeInForce.GoodTilTime:
                    leg.TIFDate = ChartData.TimeFrame.GetLatestValidDateTime(leg.TIFDate);
                    break;
            }
            OrderType orderType = (CurrentOrderType == OrderType.None ? OrderType.StopMarket : CurrentOrderType);
            leg.OrderType = orderType;
            leg.Quantity = ribTradeQty.GetValue(0);
            leg.Symbol = StrSymbol;

            var legs = savedOrder;
            if (JSONPasteTempSavedOrder != null)
            {
                savedOrder = JSONPasteTempSavedOrder;
                var f = savedOrder.GetLeg(0);
                leg.Action = f.Action;
                leg.StopPrice = f.StopPrice;
                leg.StopPriceType = f.StopPriceType;
                leg.LimitPrice = f.LimitPrice;
                leg.LimitPriceType = f.LimitPriceType;
                leg.OrderType = f.OrderType;
                leg.Quantity = f.Quantity != 0 ? f.Quantity : leg.Quantity;
                leg.SpInstructions = f.SpInstructions;
                leg.TIF = f.TIF;
                leg.TIFDate = f.TIFDate;
                leg.Routing = f.Routing;
                leg.DisplaySize = f.DisplaySize;
                leg.XOnChart = f.XOnChart;
                leg.LimitPriceStringFromJSON = f.LimitPriceStringFromJSON;
                leg.StopPriceStringFromJSON = f.StopPriceStringFromJSON;
            }
            if (leg.XOnChart >= 0 && leg.XOnChart <= 100)
            {
                XPixPos = Convert.ToInt32(mainChart.Chart.AdjustedChartRect.Width * leg.XOnChart / 100.0);
                XPos = SetXOnChartPos(leg.XOnChart);
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("PLACING CAP XonC 5: {0}: XPixPos={1}", leg.XOnChart, XPixPos));
            }
            if (savedOrder!= null)
            {
                order.ConditionalType = savedOrder.ConditionalType;
                order.ConditionalType = MTTradeUtil.GetSupportedConditionalTypes(orderType, savedOrder.ConditionalType);
                if (order.ConditionalType != OrderConditionalType.None)
                {
                    bool Reverse = (leg.IsBuy != savedOrder.GetLeg(-1).IsBuy);
                    for (int iLeg = 1; iLeg < savedOrder.Count; iLeg++)
                    {
                        var childLeg = savedOrder.GetLeg(iLeg).Copy();
                        childLeg.TIF = leg.TIF;
                        childLeg.TIFDate = leg.TIFDate;
                        childLeg.Quantity = leg.Quantity;
                        if (Reverse)
                            childLeg.Reverse();
                        order.AddLeg(childLeg);
                    }
                }
                string placedOrderID = StartPlacingConditionalOrder(XPixPos, XPos, order, JSONPasteTempSavedOrder != null);
                savedOrder = legs;
                return placedOrderID;
            }
            savedOrder = legs;
            leg.LimitPrice = (decimal)PlacingOrderPrice;
            leg.StopPrice = (decimal)PlacingOrderPrice;
            UnforcedCapsuleOrderType = orderType;
            cap.SubmitOrder = order;
            cap.Action = leg.Action;
            cap.Peg = Peg;
            if (JSONPasteTempSavedOrder == null)
                cap.Price2 = cap.Price;
            UpdateNewOrderDetails(cap);
            cap.OrderID = DateTime.Now.Ticks.ToString();
            cap.Price = PlacingOrderPrice;
            switch (leg.OrderType)
            {
                case OrderType.TStop:
                case OrderType.TStopLimit:
                case OrderType.OCO:
                case OrderType.TrailingStopLimitOCO:
                case OrderType.TrailingStopLimitOffset:
                    cap.Price = 0;// This is because when the trailing is saved - it be the same PlacingOrderPrice - causing a bad order. Setting this to 0 allows - the service to compute the starting amount
                    TradeJustPlaced = 0;
                    break;
            }
            cap.Qty = (double)leg.Quantity;
            cap.FilledQty = 0;
            cap.XPos = XPos;
            cap.XPixPos = XPixPos;
            cap.ButtonShowing = false;
            cap.HoverCancel = false;
            cap.HoverTransmit = false;
            lock (VTR.TradeCapsuleList)
            {
                if (AllowDupes == false)
                {
                    // Was having problems with duplicate trade capsules when spamming closing actions. Make sure this cap is not a duplicate
                    TradeCapsule MatchFound = VTR.TradeCapsuleList.Find(delegate (TradeCapsule a) { return a.IsSameAs(cap) && a.Action == cap.Action && a.IsClientOnly && a.OrderType == cap.OrderType && a.XPos == 0; });
                    if (MatchFound != null)
                        return null;
                }
                VTR.TradeCapsuleList.Add(cap);
                if (leg.OrderType != UnforcedCapsuleOrderType)
                {
                    UIPost(delegate { UpdateCapsuleOrderType(cap, UnforcedCapsuleOrderType, false); });
                    // posting this creates this potential scenario..
                    // a capsule is added, but doesnt have any extra settings such as submitorders/trailing etc. the uipost tries to update the capsule, but that capsule doe not yet have submit orders etc
                    // set - the .Action below sets the trailing offset to 0 and the .Alert below sets the alert (both erasuring any saved value that had been set for the capsule and its submit orders)
                }
                if (AutoTransmitIfSet)
                    TradeCapAutoTransmit(cap);

                if (MTLogging.Level(10)) Trace.WriteLine(String.Format("ChartWindow.Trade - CreateNewTradeCapsule Symbol={0}, AccountKey={1}, cap.Qty={2}, cap.Price={3}, RIB.QTY={4}, WinID={5} SafeText={6}", StrSymbol, AccountKey, cap.Qty, cap.Price, ribTradeQty.Text, WinID, SafeText));
            }
            Charts.RefreshOverlays();
            Charts[0].TheChart.Cursor = Cursors.Cross; // Resetting Cursor When createNewTradeCapsule is called to fix Cursor Issue
            return cap.OrderID;
        }
        public void RefreshAllOverlays()
        {
            if (Charts != null)
                Charts.RefreshOverlays();
        }
        private void TradeCapAutoTransmit(TradeCapsule cap)
        {
            if (!cap.CanTransmit) return;
            if (!TradeAutoTransmit)
                if (cap.CommandFromPaste == null || !cap.CommandFromPaste.Contains("|xmit|")) return;
            if (cap.CommandFromPaste != null)
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("xmit", "");
            GetOrderFromTradeCapsule(cap, false, false, false);
            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.All;
            }

            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelbuysfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelbuysfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.Buys;
            }

            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelsellsfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelsellsfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.Sells;
            }

            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelstopsfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelstopsfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.Stops;
            }

            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelbuystopsfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelbuystopsfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.BuyStops;
            }

            if (cap.CommandFromPaste != null && cap.CommandFromPaste.Contains("|cancelsellstopsfirst|") && cap.SubmitOrder != null)
            {
                cap.CommandFromPaste = cap.CommandFromPaste.Replace("cancelsellstopsfirst", "");
                cap.SubmitOrder.CancelFirst = CancelFirstType.SellStops;
            }

            if (cap.CanAutoTransmit)
            {

                UIPost((a) =>
                {
                    if (IsClosed || IsDisposed) return;
                    if (cap.IsClientOnly)
                    {
                        TRADE_TransmitNewOrder(cap);
                        ScrollBarCounter++;
                        UIPost(RecalcAndPaintAllCharts, 1, MTErrorObj.Actions.Log); // Need to do this to shift the chart over, because right now it doesn't, all because of killing GetOrder in the request because of a hover
                    }
                    else
                    {
                        TRADE_ModifyOrder(cap);
                    }
                });
            }
        }
        private void UpdateNewOrderDetails(TradeCapsule capsule)
        {
            if (CurrentPositions == null)
                return;
            decimal QTY = 0;
            string orderSymbol = capsule.SubmitOrder.GetSymbol();
            List<MTTradePosition> items = CurrentPositions.GetItems();
            items = items.FindAll(delegate (MTTradePosition X) { return X.Symbol == orderSymbol && X.QTY != 0; });
            if (items.Count > 0)
                QTY = (decimal)items[0].QTY;
            capsule.SubmitOrder.UpdateLegActionQTY(QTY, CurrentTradeTicketSettings.AllowReversal);
        }
        private bool TRADE_CancelOrder(TradeCapsule cap)
        {
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders"))
                return false;
            _currentOrder = GetOrderFromTradeCapsule(cap, true);
            if (_currentOrder == null)
                return false;
            _currentOrder.RemoveAllLegsExcept(cap.UniqueID);
            _currentOrder.ConditionalType = OrderConditionalType.None;
            _currentOrderID = _currentOrder.OrderID;
            bool HasVerify = false;
            DialogResult res = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit && !TradeAutoTransmit)
            {
                HasVerify = true;
                res = TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Cancel Order - ChartPattern Trader", "Do you want to cancel the selected order", "Account: " + Account.Parent.Name + ": " + Account.Name + "\r\nOrder: " + cap.GetCapsuleDescription(), null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true), null, null, TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Information);
                if (TaskDialog.TaskDialog.VerificationChecked)
                    MTSettings.TRADE_ConfirmSubmit = false;
            }
            if (res != DialogResult.Yes)
                return false;

            _currentOrder = GetOrderFromTradeCapsule(cap);
            if (_currentOrder == null)
                return false;
            _currentOrder.RemoveAllLegsExcept(cap.UniqueID);
            _currentOrder.ConditionalType = OrderConditionalType.None;

            _currentOrderID = _currentOrder.OrderID;
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelOrder, new Point(), ToolStripDropDownDirection.BelowRight, HasVerify))
                return false;
            _cancelOrder(true);
            return true;
        }


        private string TRADE_GetOrderFilledString(TradeCapsule capsule)
        {
            if (capsule == null)
                return null;
            if (capsule.TheTransaction != null)
                return capsule.TheTransaction.GetFillDesc();
            return null;
        }

        private string TRADE_GetPosFilledString(PosCapsule capsule)
        {
            if (capsule == null)
                return null;
            if (capsule.Position != null)
            {
                StringBuilder sb = new StringBuilder();
                ChartPosValueShown[] values = (ChartPosValueShown[])Enum.GetValues(typeof(ChartPosValueShown));
                sb.Append("<table>");
                string X1;
                string X2;
                foreach (ChartPosValueShown chartVal in values)
                {
                    GetUpperCapStrings(capsule, ChartData.Symbol, out X1, out X2, chartVal);
                    sb.Append("<tr><td align=right>" + X1 + ":</td><td align=left> " + X2 + "</td></tr><br>");
                }
                sb.Append("</table>");

                return sb.ToString();
            }
            return null;
        }
    }
}
