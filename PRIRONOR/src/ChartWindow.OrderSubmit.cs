/*
 * Lets a chart window send, cancel and report trade orders, and turn pasted JSON into orders.
 * _submitOrder and _cancelOrder run after authentication: each records its command in
 * PendingCommands and then hands it to the account's trade streamer. TradeManager_CommandCompleted
 * ignores any completion whose command is not in PendingCommands. For the rest it logs the result;
 * on error it finds the related capsule in VTR.TradeCapsuleList under a lock, and it shows a
 * tooltip or dialog through UIPost. JSONPasteMakeOrderFromJSON fills IDs and trade-panel defaults
 * and deserializes an Order, which JSONPasteProcessOrder either sends to another account or stages
 * through TradeAction.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steema.TeeChart;
using MTErrorObj = PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region "trade panel - fields and properties"

        /// <summary>
        /// Returns "" when no order can be built from the capsule. For a capsule with a
        /// transaction, the order is rebuilt from the root capsule's transaction and given the
        /// pending TIF and special instructions when the capsule is being modified. Its description
        /// has CRLF turned into "&lt;br&gt;". A new, unsent capsule uses its own description
        /// instead.
        /// </summary>
        private string TRADE_GetOrderInfoString(TradeCapsule capsule, TradeCapsule boldCap)
        {
            string dispOrderInfo = null;
            try
            {
                // The modify flag is true only when boldCap exists and is itself a modify; the
                // same flag is passed again when the order is rebuilt below.
                if ((Order)GetOrderFromTradeCapsule(capsule, true, (boldCap != null && boldCap.IsModify ? true : false)) == null) return "";

                if (capsule.TheTransaction != null)    // An existing order
                {
                    // Falls back to the capsule itself when it has no root, so a standalone order
                    // still describes its own transaction.
                    var rootCapsule = VTR.FindRootCapsule(capsule) ?? capsule;
                    var order = UpdateFromTransaction(null, true, rootCapsule.TheTransaction, (boldCap != null && boldCap.IsModify ? true : false));
                    if (capsule.IsModify)
                        order.ChangeTIFSPInst(capsule.ModifyTIF, capsule.ModifySpInst);

                    // boldCap's UniqueID is passed through to the description call, with -1 when
                    // there is no boldCap.
                    dispOrderInfo = order.GetDescription(boldCap == null ? -1 : boldCap.UniqueID);
                    if (dispOrderInfo == null) return "";
                    dispOrderInfo = dispOrderInfo.ReplaceAll("\r\n", "<br>");   
                }
                else                                        // New command/order
                {
                    // The second argument is 7 only for a crypto symbol whose quote currency is
                    // not fiat, and 2 for every other symbol.
                    dispOrderInfo = capsule.GetDescription(false, (!(IsCryptoCurrency && !MTUtil.IsFiatQuoteCurrency(Symbol.Symbol)) ? 2 : 7));   
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as critical but not shown, and the method returns
                // whatever dispOrderInfo held when it was thrown, which may still be null.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, ex);
            }

            return dispOrderInfo;
        }

        /// <summary>
        /// Runs with the authentication result and cancels the order in _currentOrderID. It returns
        /// without doing anything when not authenticated, when there is no current order ID, or
        /// when the account has no trade streamer.
        /// </summary>
        private void _cancelOrder(bool Authenticated)
        {
            try
            {
                if (!Authenticated)
                    return;
                if (_currentOrderID == null)
                    return;

                CancelOrder co = new CancelOrder(Account.AccountID, _currentOrderID);

                IBaseStreamer taStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                if (taStreamer == null) return;

                // The command is recorded before it is sent, so TradeManager_CommandCompleted
                // recognises its completion even if that arrives at once; without this entry the
                // result would be ignored.
                this.PendingCommands.Add(co);
                taStreamer.TradeSendCommand(co);
            }
            catch (System.ArgumentException argEx)
            {
                // An ArgumentException is logged without being shown; any other exception below is
                // logged with ShowToUser.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, argEx);
                return;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        /// <summary>
        /// Sends _currentOrder once authentication has succeeded. It returns quietly when there is
        /// no order, authentication failed, or the account has no streamer, and it leaves
        /// _currentOrder in place.
        /// </summary>
        private void _submitOrder(bool Authenticated)
        {
            //Authenticated happens asynchronously.  Can't call UIPost here since the screen going out of
            //focus kills the form.  So just launch this again when Authenticated is true.
            
            if (_currentOrder == null)
                return;
            
            try
            {
                if (!Authenticated)
                    return;

                IBaseStreamer taStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                if (taStreamer == null) return;

                // A new order always targets this chart's account; other command types keep their
                // target account unless it is blank.
                if (_currentOrder.CommandType == TradeCommandType.NewOrder || String.IsNullOrWhiteSpace(_currentOrder.TargetAccountID))
                    _currentOrder.TargetAccountID = Account.AccountID;


                if (MTLogging.Level(LogLevels.Detailed))
                    Trace.WriteLine(String.Format("ChartWindow.Trade - CAPSULE: SubmitOrder (after Auth): CommandType={0}, Symbol={1}, AccountKey={2}, RIB.QTY={3}, OrderDescription={4}, _currentOrderID={5} WinID={6} SafeText={7}",
                        _currentOrder.CommandType, StrSymbol, AccountKey, ribTradeQty.Text, _currentOrder.GetDescription(), _currentOrderID, WinID, SafeText));
                // Recorded before sending for the same reason as in _cancelOrder: completions are
                // matched against PendingCommands.
                this.PendingCommands.Add(_currentOrder);
                taStreamer.TradeSendCommand(_currentOrder);
                
                //Clear Conditional Orders after any order submission
                if (TradeClearCSOrder && orderTypePanel != null)
                {
                    // With TradeClearCSOrder set, the conditional order type is reset and the
                    // saved order dropped, so the next order starts unconditional.
                    orderTypePanel.CurrentOrderTypeValue = PRIRONOR.Trading.OrderConditionalType.None;
                    savedOrder = null;
                }
                
                // The saved-order description is refreshed after every send, whether or not it was
                // cleared.
                UpdateSavedOrderDesc(); 
            }
            catch (System.ArgumentException argEx)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, argEx);
                return;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }
        #endregion

        /// <summary>
        /// Handles a completed trade command. It returns early for null or already-handled args and
        /// for commands this window did not record. It logs the response; for errors it finds the
        /// affected capsule and shows the error on the chart or in a dialog. For accepted modifies
        /// it updates the capsule state and schedules a refresh.
        /// </summary>
        private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
        {
            //See MTTradeManager.CommandCompleted docs for special handling of events.  IT IS IMPORTANT THAT WE OBEY WHEN
            //WE SEE args.Handled have a value OF TRUE! (WE SHOULD OBEY EVEN IF WE GET THE ARGS FOR AN OLDER COMMAND THAT
            //THIS CHART WINDOW HAD ISSUED.)

            if (args == null || args.Handled) return;
            var cmd = args.Command;


            #region Only show status messages and raise dialogs for commands we sent

            // PendingCommands is matched by CommandID, so completions of other windows' commands
            // never raise dialogs here.
            if (cmd == null || !this.PendingCommands.Contains(cmd.CommandID)) return;

            #endregion

            #region Log responses

            // Position, account and stream-status results are logged only when Warning-level
            // logging is on; all other command types are always logged.
            if (MTLogging.Level(LogLevels.Warning) ||
                (cmd.CommandType != TradeCommandType.QueryPositions && cmd.CommandType != TradeCommandType.QueryAccounts && cmd.CommandType != TradeCommandType.StreamStatus))
            {
                var xml = Serializer.Serialize(cmd, true, false);
                xml = String.Format("TRADE COMMAND COMPLETED: cmd.Success={0}, cmd.ErrorDisplay={1} \r\n{2}\r\n\r\n", 
                    args.IsSuccess, args.EventText, xml);
                Trace.WriteLine(xml);
            }

            #endregion

            #region if error raised during a Submit, the Brackets and floating Move button must be retrieved

            // ErrorCap is the capsule the error belongs to; when it stays null, the message is
            // shown above the chart instead of beside a capsule.
            TradeCapsule ErrorCap = null;
            if (args.EventType == MTErrorObj.ErrorTypes.Error)
            {
                // The capsule list is locked while its index is looked up and used, so the index
                // stays valid between lookup and access.
                lock (VTR.TradeCapsuleList)
                {
                    var bracketOrder = cmd as Order;
                    // The lookup uses both the broker order ID and the client order ID; a command
                    // that is not an Order gives -1.
                    var pigIndex = bracketOrder == null ? -1 : VTR.TradeCapsuleFindPending(bracketOrder.OrderID, bracketOrder.ClientOrderID);

                    if (pigIndex > -1)
                    {
                        var FEMAPCL = VTR.TradeCapsuleList[pigIndex];
                        ErrorCap = FEMAPCL;
                        // A fake transaction loses its SubmitOrder reference because that submit
                        // failed.
                        if (FEMAPCL.IsFakeTransaction)
                            FEMAPCL.SubmitOrder = null;
                    }

                    // For a Pending Cancel, the cmd is of the CancelOrder class, so must dig into the IDs available
                    if (pigIndex == -1)
                    {
                        // A cancel carries only order IDs, so each is tried with "-" as the client
                        // ID, and the first pending capsule found wins.
                        var cancelOrder = cmd as CancelOrder;
                        if (cancelOrder != null && cancelOrder.CancelOrderIDList != null)
                        {
                            foreach (var xoid in cancelOrder.CancelOrderIDList)
                            {
                                pigIndex = VTR.TradeCapsuleFindPending(xoid, "-");
                                if (pigIndex >= 0)
                                {
                                    ErrorCap = VTR.TradeCapsuleList[pigIndex];
                                    break;
                                }
                            }
                        }
                    }
                }

                #region Post-error Fixups for Modify

                // post-error tasks:
                // modify error means modify was never accepted, so stop showing the Modify parameters
                if (cmd.CommandType == TradeCommandType.ModifyOrder)
                {
                    // A rejected modify returns the capsule to an unsent-modify state
                    // (PendingModify false, IsUnsentModify true), which overrides any ErrorCap
                    // found above.
                    lock (VTR.TradeCapsuleList)
                    {
                        var bracketOrder = cmd as Order;
                        var dcIndex = VTR.TradeCapsuleFindPending(bracketOrder.OrderID, bracketOrder.ClientOrderID);

                        if (dcIndex > -1)
                        {
                            var dataCap = VTR.TradeCapsuleList[dcIndex];
                            ErrorCap = dataCap;
                            dataCap.PendingModify = false;
                            dataCap.IsUnsentModify = true;
                        }
                    }

                    // The counter is bumped and all charts are recalculated and repainted so the
                    // capsule redraws in its new state.
                    ScrollBarCounter += 1;
                    UIPost(RecalcAndPaintAllCharts, 1);
                }

                #endregion
            }

            #endregion

            #region Report problems, abort requests, and any error (notifications only happen at the end of the command)

            // Failed order commands get their description for the dialog; failed position, account
            // or stream-status queries return before Handled is set, so nothing is reported for
            // them here.
            if (!args.IsSuccess)
            {
                string desc = null;
                switch (cmd.CommandType)
                {
                    case TradeCommandType.NewOrder:
                    case TradeCommandType.ModifyOrder:
                    case TradeCommandType.CancelOrder:
                        desc = cmd.GetDescription();
                        break;
                    case TradeCommandType.QueryPositions:
                    case TradeCommandType.QueryAccounts:
                    case TradeCommandType.StreamStatus:
                        return;
                }
                
                // Setting Handled tells other listeners that this failure has already been
                // reported.
                args.Handled = true;

                // The report runs on the UI thread and is skipped if the window has since closed
                // or been disposed.
                UIPost(a =>
                {
                    if (IsClosed || IsDisposed) return;

                    String type = null;
                    eSysIcons iconType = eSysIcons.None;
                    // Note and Info get only a label with no icon; Warning and Error set both a
                    // label and an icon.
                    switch (args.EventType)
                    {
                        case MTErrorObj.ErrorTypes.Note:
                            type = "NOTE"; break;
                        case MTErrorObj.ErrorTypes.Info:
                            type = "Info"; break;
                        case MTErrorObj.ErrorTypes.Warning:
                            type = "Warning";
                            iconType = eSysIcons.Warning;
                            break;
                        case MTErrorObj.ErrorTypes.Error:
                            iconType = eSysIcons.Error;
                            type = "Problem";
                            break;
                    }

                    // post Tooltips on the chart
                    if (ErrorCap != null)
                    {
                        // It's nice to let them drag the error window off the chart
                        ErrorCap.MakeMoveable();                

                        // The capsule serves as both the order source and the bold capsule, so the
                        // description is built in its own modify mode.
                        string orderInfo = TRADE_GetOrderInfoString(ErrorCap, ErrorCap);
                        var orderInfoFlat = orderInfo.Replace("\r\n", "<BR>");
                        // The broker's text is HTML-encoded before the already-HTML order info is
                        // appended.
                        var errorInfo = UrlHelper.HtmlEncode(args.EventText) + "<BR>" + orderInfoFlat;

                        // The tooltip is anchored at the chart's left edge, 5 pixels below the top
                        // of the capsule's pill.
                        Point p = new Point(mainChart.Chart.AdjustedChartRect.Left, ErrorCap.RPill.Top + 5);

                        // workaround for postponed display (this controls whether ChartScrolling uses Delay, which keeps the tooltip longer)
                        InfoDataShown = true;
                        HintControl = mainChart;
                        HintRect = Rectangle.Empty;

                        // The combined message is kept on the capsule as ErrorReason.
                        ErrorCap.ErrorReason = errorInfo;

                        //No MessageBox.  Show the tooltip error info on the chart
                        ErrorTooltipShow(errorInfo, 0, 30000, p, true);    //ChartScrolling or RecalcAndPaint actions will wipe this out.
                    }
                    else if (args.EventType == MTErrorObj.ErrorTypes.Error)
                    {
                        HintControl = mainChart;
                        // An error without a capsule is shown above the chart area, TRADEBEADS_MAX
                        // above its top edge, with the encoded event text alone.
                        Point p = new Point(mainChart.Chart.AdjustedChartRect.Left, mainChart.Chart.AdjustedChartRect.Top - TRADEBEADS_MAX);

                        ErrorTooltipShow(UrlHelper.HtmlEncode(args.EventText), 0, 30000, p, false);
                    }
                    else
                    {
                        DialogResult result;
                        // Failures that are not errors and have no capsule, such as warnings, get
                        // a modal dialog naming the action and the site from the streamer ID.
                        result = TaskDialog.TaskDialog.ShowTaskDialogBox(this,
                            type + " - " + cmd.GetCommandActionDesc() + " with " + MTSettings.CurrentApp.GetSiteShortName(args.StreamerID),
                            args.EventText, desc, null, null, null, null, null,
                            eTaskDialogButtons.OK, iconType, iconType);
                    }
                }, null);
            }

            #endregion

            // post-success tasks

            // modify success means modify was accepted, so stop showing the Modify parameters and show success tip
            if (args.EventType == MTErrorObj.ErrorTypes.Warning || args.IsSuccess)
            {
                // A failed command with a Warning event also enters this block, after its failure
                // report above. An accepted modify marks the capsule PendingModify and no longer
                // an unsent modify.
                if (cmd.CommandType == TradeCommandType.ModifyOrder)
                {
                    lock (VTR.TradeCapsuleList)
                    {
                        var bracketOrder = cmd as Order;
                        var dcIndex = VTR.TradeCapsuleFindPending(bracketOrder.OrderID, bracketOrder.ClientOrderID);

                        if (dcIndex > -1)
                        {
                            var dataCap = VTR.TradeCapsuleList[dcIndex];
                            dataCap.PendingModify = true;
                            dataCap.IsUnsentModify = false;   // potentially granular enough to work with Cancel-All, Cancel-All-Buys, etc.

                            // Refresh the chart transactions shortly after the modify was accepted
                            MTDelayedAction.DelayedAction(4000, () => TradePopulateAccountData(true, false), "Delayed repopulate chart transactions");
                        }
                    }

                    ScrollBarCounter += 1;
                    UIPost(RecalcAndPaintAllCharts, 1);
                }

                // check to display notification for Success
                UIPost(_ =>
                {
                    if (IsClosed || IsDisposed) return;
                    try
                    {
                        if (MTSettings.TRADE_ShowSuccessSubmit)
                        {
                            string orderType = null;
                            switch (cmd.CommandType)
                            {
                                case TradeCommandType.NewOrder:
                                    orderType = "NEW";
                                    break;
                                case TradeCommandType.ModifyOrder:
                                    orderType = "EDIT";
                                    break;
                                case TradeCommandType.CancelOrder:
                                    orderType = "CANCEL";
                                    break;
                            }
                           
                            var result = TaskDialog.TaskDialog.ShowTaskDialogBox(
                                this,
                                String.Format("Submit Order Notification - {0}", "ChartPattern Trader"), $"Your {orderType} order has been successfully submitted.",
                                cmd.GetDescription(), null, null,
                                MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null,
                                eTaskDialogButtons.OK, eSysIcons.None, eSysIcons.None);

                            // Ticking "Do not prompt again" turns the setting off, so later
                            // completions skip the dialog.
                            if (TaskDialog.TaskDialog.VerificationChecked)     // let the user opt out of further apologies                            
                                MTSettings.TRADE_ShowSuccessSubmit = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
                    }
                }, null);
            }
        }

        #region IGestureProvider Sizing Events

        /// <summary>
        /// Commits the values from the inline quantity editors to the order in numQtyOrderID and
        /// then hides the editors. It does nothing when numQty is missing, or hidden unless
        /// EvenIfInvisible is set. numQty.Tag must hold a boxed int, since it is cast directly.
        /// </summary>
        private void TradeCap_SetNumQty(bool EvenIfInvisible = false)	
        {
            if (numQty == null || !(EvenIfInvisible || numQty.Visible))
                return;

            if (MTLogging.Level(LogLevels.Detailed))
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "TradeCap_SetNumQty HIDING numQty numQty.Visible={0}", numQty.Visible), "~INF~");

            // With Tag 1 a single quantity goes in the first argument and the two other slots get
            // double.MinValue. Otherwise both editors' values go in the second and third
            // arguments, with double.MinValue in the first.
            if ((int)numQty.Tag == 1)
            {
                var qtyVal = numQty.GetValue(decimal.MinValue);
                // A value at the editor's MaxValue is replaced by decimal.MinValue, the same value
                // GetValue is given as its default here, before being cast to double.
                if (qtyVal == numQty.MaxValue)
                    qtyVal = decimal.MinValue;
                TradeCapModifyOrderQtyOrPrice((double)qtyVal, double.MinValue, double.MinValue, numQtyOrderID);
            }
            else
            {
                var qtyVal = numQty.GetValue(decimal.MinValue);
                var qty2Val = numQty2.GetValue(decimal.MinValue);
                if (qtyVal == numQty.MaxValue)
                    qtyVal = decimal.MinValue;
                if (qty2Val == numQty2.MaxValue)
                    qty2Val = decimal.MinValue;
                TradeCapModifyOrderQtyOrPrice(double.MinValue, (double)qtyVal, (double)qty2Val, numQtyOrderID);
            }
            numQty.Hide();
            numQty2.Hide();

            // this should let Modify tipset reinsert handles
            ScrollBarCounter += 1;
            // Repainting after the editors are hidden lets the chart redraw the order with its new
            // values.
            UIPost(RecalcAndPaintAllCharts, 1);
        }

        #endregion

        #region Trade Drawing

        /// <summary>
        /// Builds an order from JSON pasted into the trade panel, applying the trade panel's TIF, special
        /// instructions and routing to any leg that does not specify them.
        /// </summary>
        /// <param name="JSON"></param>
        /// <returns>The order, or null when there is no chart data or a leg's action is "none".</returns>
        public override Order JSONPasteMakeOrderFromJSON(JObject JSON)
        {
            // Without chart data there is no symbol or price context, so no order is built.
            if (ChartData is null)
                return null;

            // CommandID, CommandType and ClientOrderID are always overwritten, whatever the JSON
            // held. The client ID comes from a post-increment, so a counter of 5 gives "5" and
            // leaves 6.
            JSON["CommandID"] = TradeCommand.GenerateCommandID();
            JSON["CommandType"] = "NewOrder";
            JSON["ClientOrderID"] = (JSONPasteClientOrderID++).ToString();

            var Legs = JSON["Legs"];
            if (Legs != null && Legs is JArray)
            {
                // Leg quantities are filled in from the ribbon quantity; a non-empty error text
                // aborts the paste with a FormatException carrying it.
                var ITEM_QTY_ERROR = HotkeyRun.PropagateQuantityInLegs(Legs as JArray, ribTradeQty.Value, JSONUtil.GetJPropertyBoolean(JSON, "FromPaste"));
                if (!String.IsNullOrEmpty(ITEM_QTY_ERROR))
                    throw new FormatException(ITEM_QTY_ERROR);

                foreach (var leg in Legs)
                {
                    if (leg is JObject)
                    {
                        // Any leg whose Action is "none", in any letter case, makes the whole
                        // paste produce no order.
                        if (JSONUtil.GetJPropertyString(leg as JObject, "Action").ToLower() == "none")
                            return null;
                        #region Apply order options from the Trade Panel

                        // Only missing keys are filled, so TIF, SpInstructions and Routing given
                        // in the JSON always win over the trade panel.
                        if (!(leg as JObject).ContainsKey("TIF"))
                        {
                            // The TIF is set only when the ribbon text parses to an
                            // OrderTimeInForce; otherwise the leg has no TIF.
                            var TIF = EnumUtil.GetStringEnum(typeof(OrderTimeInForce), ribTradeTIF.Text);
                            if (TIF is OrderTimeInForce)
                                (leg as JObject)["TIF"] = ((OrderTimeInForce)TIF).ToString();
                        }

                        if (!(leg as JObject).ContainsKey("SpInstructions"))
                        {
                            // The flags text has commas turned into spaces and double spaces
                            // collapsed, so "A, B" becomes "A  B" and then "A B".
                            var SP = GetRibTradeSpInst(true);
                            (leg as JObject)["SpInstructions"] = SP.ToString().ReplaceAll(",", " ").ReplaceAll("  ", " ");
                        }

                        if (!(leg as JObject).ContainsKey("Routing"))
                        {
                            var RT = GetRibTradeRoute();
                            (leg as JObject)["Routing"] = RT;
                        }

                        #endregion
                    }
                }
            }

            #region Pasting JSON into chart's trade panel

            // JSON.ToString() starts with its own brace, so the wrapper produces doubled braces at
            // both ends; collapsing them gives {"Order":{...}} with Order as the root.
            var RX = "{\"Order\":{" + JSON.ToString() + "}}";
            RX = RX.ReplaceAll("{{", "{").ReplaceAll("}}", "}");
            // Newtonsoft turns the JSON into XML under an Order element. Numbers are rewritten out
            // of scientific notation before the XML is deserialized into an Order.
            var xml = JsonConvert.DeserializeXmlNode(RX).InnerXml;
            xml = xml.FixScientificNotation();
            var order = Serializer.Deserialize<Order>(xml);
            order.NormalizePrices();

            #endregion

            return order;
        }

        // JSON {"Order":{"CommandID":"xx-yy","CommandType":"NewOrder","SaveOrder":true,"CancelFirst":"None","Send":false,"Account":"X0000000","Legs":[{"Action":"Buy","OrderType":"Limit","Quantity":1,"TIF":"Day"}]}}
        //or 	    {"CommandID":"xx-yy","CommandType":"NewOrder","SaveOrder":true,"CancelFirst":"None","Legs":[{"Action":"Buy","Quantity":1,"OrderType":"Market", "TIF":"Day"}]}
        public string JSONPasteProcessOrder(JObject JSON)
        {
            // Always returns null; the result is either an order sent from here or one staged
            // through TradeAction. A null order or a failed account start leaves nothing done.
            Order order = this.JSONPasteMakeOrderFromJSON(JSON);
            if (order != null)
            {
                //If it has send false and drop false, just save it as a template. If send true or drop true, go ahead and run a TradeAction to get it placed.
                var Drop = JSONUtil.GetJPropertyBoolean(JSON, "Drop") ?	 "|drop|" : "";
                var XMIT = JSONUtil.GetJPropertyString(JSON, "Send","false").ToLower();
                var cancelFirstXMIT = "";
                if (XMIT is "true")
                    cancelFirstXMIT = "|xmit|";
                else if (XMIT.Contains("cancelthensend"))
                    cancelFirstXMIT = "|xmit|cancelfirst|";
                else if (XMIT.Contains("cancelbuysthensend"))
                    cancelFirstXMIT = "|xmit|cancelbuysfirst|";
                else if (XMIT.Contains("cancelsellsthensend"))
                    cancelFirstXMIT = "|xmit|cancelsellsfirst|";
                else if (XMIT.Contains("cancelstopsthensend"))
                    cancelFirstXMIT = "|xmit|cancelstopsfirst|";
                else if (XMIT.Contains("cancelbuystopsthensend"))
                    cancelFirstXMIT = "|xmit|cancelbuystopsfirst|";
                else if (XMIT.Contains("cancelsellstopsthensend") || XMIT.Contains("cancelsellstopssthensend"))
                    cancelFirstXMIT = "|xmit|cancelsellstopsfirst|";

                // The JSON may name its own account, target account and display name.
                JSONPasteGetOrderAccount(JSON, out var JSONaccountID, out var JSONTargetAccountID, out var JSONaccountName);

                // An account naming this chart's account by ID, key or display name is cleared, so
                // the order is staged here. Another account without a target account ID is cleared
                // as well.
                if ((JSONaccountID == Account.AccountID) || (JSONaccountID == Account.AccountKey) || JSONaccountID == Account.DisplayName)
                    JSONaccountID = null; 
                else if (String.IsNullOrEmpty(JSONTargetAccountID))
                {
                    JSONTargetAccountID = null;
                    JSONaccountID = null;
                }

                // Orders are sent directly only to another account and only when a transmit marker
                // is set; everything else is staged.
                if (JSONaccountID != null && !string.IsNullOrEmpty(cancelFirstXMIT)) //then send it here
                {           
                    if (MTTradeManager.Current.TradeAccountStart(JSONaccountID))
                    {
                        IBaseStreamer taStreamer = null;
                        try
                        {
                            taStreamer = MTTradeManager.Current.GetTradeStreamer(JSONaccountID, false, false);

                            // The account's streamer is fetched and the target account taken from
                            // the JSON. CancelFirst is reset and then chosen from the marker, so a
                            // plain "|xmit|" sends with CancelFirstType.None.
                            order.TargetAccountID = JSONTargetAccountID;

                            order.CancelFirst = CancelFirstType.None;
                            if (cancelFirstXMIT.Contains("|cancelfirst|"))
                                order.CancelFirst = CancelFirstType.CancelAll;
                            else if (cancelFirstXMIT.Contains("|cancelbuysfirst|"))
                                order.CancelFirst = CancelFirstType.CancelBuys;
                            else if (cancelFirstXMIT.Contains("|cancelsellsfirst|"))
                                order.CancelFirst = CancelFirstType.CancelSells;
                            else if (cancelFirstXMIT.Contains("|cancelstopsfirst|"))
                                order.CancelFirst = CancelFirstType.CancelStops;
                            else if (cancelFirstXMIT.Contains("|cancelbuystopsfirst|"))
                                order.CancelFirst = CancelFirstType.CancelBuyStops;
                            else if (cancelFirstXMIT.Contains("|cancelsellstopsfirst|"))
                                order.CancelFirst = CancelFirstType.CancelSellStops;

                            // The order is bound to this chart's symbol and its prices normalized
                            // before offsets are resolved.
                            order.SetSymbol(Symbol.Symbol);
                            order.NormalizePrices();

                            // Conditional-leg offsets are resolved against the chart's last price;
                            // if they cannot be, a FormatException is thrown before the order is
                            // recorded or sent.
                            if (!HotkeyRun.ORDERPARSE_UpdateOffsets(order, () => Convert.ToDecimal(ChartData.Symbol.Last)))
                            {
                                throw new FormatException("The order cannot be sent because the Conditional Leg prices could not be determined");
                            }

                            this.PendingCommands.Add(order);
                            taStreamer.TradeSendCommand(order);

                            HintControl = mainChart;
                            Point p = new Point(mainChart.Chart.AdjustedChartRect.Left, mainChart.Chart.AdjustedChartRect.Top - TRADEBEADS_MAX);
                            // The confirmation tooltip uses 3000 for its display-length argument,
                            // where error tooltips use 30000.
                            ErrorTooltipShow("!Order sent to " + JSONaccountName, 0, 3000, p, false);
                        }
                        finally
                        {
                            // The finally block runs even when sending throws. It stops the
                            // account unless TradeAccountCount reports exactly 1 for it.
                            if (!(1 == MTTradeManager.Current.TradeAccountCount(JSONaccountID)))
                                MTTradeManager.Current.TradeAccountStop(JSONaccountID);
                        }
                    }
                }
                else // stage the order in this trade panel
                {                
                    // The markers travel with the staged order; for example Drop true with Send
                    // "cancelthensend" gives "|drop||xmit|cancelfirst|".
                    order.CommandFromJSONPaste = Drop + cancelFirstXMIT;
                    // JSONPasteTempSavedOrder holds the order only while this block runs; the
                    // finally resets it to null even on an exception or early return.
                    this.JSONPasteTempSavedOrder = order;
                    JSONPasteTempSavedOrder.SetSymbol(Symbol.Symbol);
                    JSONPasteTempSavedOrder.NormalizePrices();

                    try
                    {
                        TradeLeg leg = order.GetLeg(0);
                        var Action = leg.Action;
                        // A first leg with no action stages nothing.
                        if (Action == OrderAction.None)
                        {
                            return null; 
                        }
                        // The price is taken from the stop price first (a limit leg's is its limit
                        // price), then the limit price.
                        // Market, MOC and MOO legs with neither fall back to the latest price.
                        decimal PriceToUse = 0;
                        // PriceToUse is still zero here, so any non-limit leg takes its stop
                        // price. A zero stop price, or a limit leg, falls to the limit price; for
                        // example a limit leg at 100 uses 100.
                        if (PriceToUse == decimal.Zero && leg.OrderType != OrderType.Limit)
                        {
                            PriceToUse = leg.StopPrice;
                        }
                        if (PriceToUse == decimal.Zero)
                        {
                            PriceToUse = leg.LimitPrice;
                        }
                        switch (leg.OrderType)
                        {
                            case OrderType.Market:
                            case OrderType.MOC:
                            case OrderType.MOO:
                                // Market, MOC and MOO legs with neither price use the adjusted
                                // last price.
                                if (PriceToUse == decimal.Zero)
                                    PriceToUse = Convert.ToDecimal(GetAdjustedPrice(ChartData.Symbol.Last));
                                break;
                        }

                        // A trailing stop ignores the price chosen above and starts from the
                        // adjusted last price. The stop price is signed as an offset: positive for
                        // buys, negative for sells.
                        if (leg.IsTStop)
                        {
                            PriceToUse = Convert.ToDecimal(GetAdjustedPrice(ChartData.Symbol.Last));         // latest
                            // A Prev leg applies the signed stop amount as a plain price offset; a
                            // zero result keeps the last price.
                            if (leg.OrderType == OrderType.Prev)   // then do the offset against the reference price in the stop Price
                            {
                                var tryPrice = CalcOffsetPrice((double)PriceToUse, (double)(leg.IsBuy ? Math.Abs(leg.StopPrice) : -1 * Math.Abs(leg.StopPrice)), OrderPriceType.Price);
                                if (!tryPrice.Equals(0d))
                                    PriceToUse = Convert.ToDecimal(tryPrice);
                            }
                            else
                            {
                                OrderPriceType _priceType;
                                var priceAgainst = PriceToUse;
                                //Use Ref. Price of the Stop Price to decide if it as ticks or signed dollars(could be wrong)
                                if (Math.Abs(leg.StopPrice) < priceAgainst * 0.4m)
                                    _priceType = OrderPriceType.OffsetPoints;
                                else
                                    _priceType = leg.StopPriceType;
                                var tryPrice = CalcOffsetPrice((double)priceAgainst, (double)(leg.IsBuy ? Math.Abs(leg.StopPrice) : -1 * Math.Abs(leg.StopPrice)), _priceType);
                                if (!tryPrice.Equals(0d))
                                    PriceToUse = Convert.ToDecimal(tryPrice);
                            }
                        }

                        // Only Buy and Sell legs trigger a chart trade action at the computed
                        // price; any other action stages nothing.
                        if (Action == OrderAction.Buy)
                        {
                            TradeAction(MTShortcuts.Action.Chart_Buy, 0, Convert.ToDouble(PriceToUse));
                        }
                        else if (Action == OrderAction.Sell)
                        {
                            TradeAction(MTShortcuts.Action.Chart_Sell, 0, Convert.ToDouble(PriceToUse));
                        }
                    }
                    finally
                    {
                        JSONPasteTempSavedOrder = null;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
