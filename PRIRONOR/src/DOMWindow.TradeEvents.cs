/*
 * Reacts to trade activity for the DOM window: completed commands it is tracking, and change
 * notifications from the account's transaction and position collections. A completion updates
 * trade capsules in VTR under a lock on TradeCapsuleList, redraws, and posts error or success
 * dialogs through UIPost. Change notifications are filtered to the window's symbol and coalesced:
 * each one bumps a counter and restarts a delayed action, whose single run later rebuilds
 * transactions and/or positions under the same lock. CheckForExactlyOne recomputes the lone
 * modifiable working order per side after capsule changes, and each call in this file is made
 * while holding that lock.
 */
using System;
using C1.Win.C1List;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR {
    public partial class DOMWindow
    {
        /// <summary>
        /// An order or command (e.g. Cancel or Modify) has been completed with the
        /// indicated result in the type parameter.
        /// </summary>
        private void TradeManager_CommandCompleted(Object sender, TradeCmdNotifyEventArgs args) {
            // The try/finally ensures that the column resize and the ExactlyOne recalculation in
            // the finally block also run after every early return.
            try {
                // Events already handled, and commands whose CommandID is not in PendingCommands,
                // are skipped.
                if (args == null || args.Handled)
                    return;
                ITradeCommand cmd = args.Command;
                if (cmd == null || !PendingCommands.Contains(cmd.CommandID))
                    return;

                TradeCapsule OldCap = PendingCommands.GetUserData(cmd.CommandID) as TradeCapsule;
                // The copy is taken before any change, so an untouched capsule is still available
                // if the original has left VTR by the time an error is handled.
                TradeCapsule OldCapSaved = OldCap?.Copy();

                // Quote, position and account-detail completions are traced only at logging level
                // 1; every other command is always traced.
                if (MTLogging.Level(1) || (cmd.CommandType != TradeCommandType.Quote && cmd.CommandType != TradeCommandType.PositionData && cmd.CommandType != TradeCommandType.AccountDetail)) {
                    String strdisp = Serializer.Serialize(cmd, true);
                    strdisp = String.Format("TRADE COMMAND COMPLETED: cmd.Success={0}, cmd.ErrorDisplay={1} \r\n{2}\r\n\r\n", args.IsSuccess, args.EventText, strdisp);
                    System.Diagnostics.Trace.WriteLine(strdisp);
                }

                if(!args.IsSuccess)
                {
                    // A rejected Modify puts the pending capsule back to unsent: PendingModify
                    // cleared, IsUnsentModify set, and for a fake transaction its SubmitOrder
                    // dropped; a missing capsule (index -1) changes nothing but still redraws.
                    if (cmd.CommandType == TradeCommandType.Modify && args.EventType == MTErrorObj.ErrorTypes.Error) {
                        lock (VTR.TradeCapsuleList) {
                            VTR.TradeCapsuleListSorted = false;

                            var ordr = cmd as Order;
                            int n1 = VTR.TradeCapsuleFindPending(ordr.OrderID, ordr.ClientOrderID);
                            if (n1 > -1) {
                                var cap = VTR.TradeCapsuleList[n1];
                                cap.PendingModify = false;
                                cap.IsUnsentModify = true;
                                if (cap.IsFakeTransaction)
                                    cap.SubmitOrder = null;
                            }
                        }
                        RedrawDepth(null);//null to not reset the dom's top orderid
                        UIPost(DoCapsuleButtons);
                        UIPost(CalcSideLines); //for SQA-3893
                    }

                    // Stays false unless an errored capsule was recorded; when true, the error
                    // popup is skipped because the capsule itself carries ErrorReason.
                    bool tcErrored = false;
                    if (args.EventType == MTErrorObj.ErrorTypes.Error)
                    {
                        lock (VTR.TradeCapsuleList)
                        {
                            VTR.TradeCapsuleListSorted = false;
                            //SQA-7534, use the old cap for errors that happen while sending an order
                            bool isNewCap = false;
                            // If the capsule is gone from VTR, the saved copy is used and added to
                            // the list as a new capsule.
                            if (OldCap == null || VTR.GetCapByID(OldCap.UniqueID) == null)
                            {
                                OldCap = OldCapSaved;
                                isNewCap = true;
                            }
                            if (OldCap != null)
                            {
                                // The errored capsule gets an error time, a new unique ID and the
                                // event text, and any old-copy capsule with the same OrderID has
                                // RemoveOldCopy called on it.
                                OldCap.MarkAsErrored = DateTime.UtcNow;
                                OldCap.SetNewUniqueID();
                                OldCap.ErrorReason = args.EventText;
                                tcErrored = true;
                                int n = VTR.TradeCapsuleList.FindIndex(tc1 => tc1.OrderID == OldCap.OrderID && tc1.IsOldCopy);
                                if (n > -1)
                                    VTR.TradeCapsuleList[n].RemoveOldCopy();
                                if (isNewCap)
                                    VTR.AddTradeCap(OldCap, true);
                                //SQA-8071 errored simulated orders leaving copies in the list
                                for (var k = VTR.TradeCapsuleList.Count - 1; k >= 0; k--)
                                {
                                    // Walking backward lets RemoveAt delete fake capsules of the
                                    // same conditional order without skipping entries; the
                                    // reference check keeps the errored capsule itself.
                                    var orig = VTR.TradeCapsuleList[k];
                                    if (!ReferenceEquals(orig, OldCap) && orig.IsFakeTransaction && VTR.SameConditionalOrder(OldCap, orig))
                                    {
                                        VTR.TradeCapsuleList.RemoveAt(k);
                                    }
                                }
                            }
                            CheckForExactlyOne();
                        }
                        ForceOrderColumnResize = true;
                        UIPost(ResizeAllGridColumnsDel);
                        RedrawDepth(null);//null to not reset the dom's top orderid
                        UIPost(DoCapsuleButtons);
                        UIPost(CalcSideLines);//for SQA-3893
                    }
                    // Only New, Modify and Cancel get a description; failed Quote, PositionData
                    // and AccountDetail commands return here without setting Handled or showing a
                    // dialog, while the finally block still runs.
                    string strCommand = null;
                    switch (cmd.CommandType)
                    {
                        case TradeCommandType.New:
                            strCommand = cmd.GetDescription();
                            break;

                        case TradeCommandType.Modify:
                            strCommand = cmd.GetDescription();
                            break;

                        case TradeCommandType.Cancel:
                            strCommand = cmd.GetDescription();
                            break;

                        case TradeCommandType.Quote:
                        case TradeCommandType.PositionData:
                        case TradeCommandType.AccountDetail:
                            return;

                    };
                    // Marks the event handled so later listeners checking Handled skip it.
                    args.Handled = true;

                    if (!args.IsSuccess && !tcErrored)
                        UIPost(a1 =>
                        {
                            string msg1 = null;
                            TaskDialog.eSysIcons tIcon = TaskDialog.eSysIcons.Tip;
                            // The title prefix and icon follow the event type: Note and Info keep
                            // the Tip icon, Warning and Error get their own; an unlisted type
                            // leaves the prefix null.
                            switch (args.EventType)
                            {
                                case MTErrorObj.ErrorTypes.Note:
                                    msg1 = "NOTE";
                                    break;
                                case MTErrorObj.ErrorTypes.Info:
                                    msg1 = "Info";
                                    break;
                                case MTErrorObj.ErrorTypes.Warning:
                                    msg1 = "Warning";
                                    tIcon = TaskDialog.eSysIcons.Warning;
                                    break;
                                case MTErrorObj.ErrorTypes.Error:
                                    tIcon = TaskDialog.eSysIcons.Error;
                                    msg1 = "Problem";
                                    break;
                                default:
                                    break;
                            }
                            TaskDialog.TaskDialog.ShowTaskDialogBox(this, msg1 + " - " + cmd.GetCommandActionDesc() + " with " + MTSettings.CurrentApp.GetSiteShortName(args.StreamerID), args.EventText, strCommand, null, null, null, null, null,
                                        TaskDialog.eTaskDialogButtons.OK,
                                        tIcon, tIcon, 1);
                        });
                }
                // Warnings reach this branch as well as successes, so a failed command reported as
                // a Warning shows the problem dialog and then this success handling too.
                if (args.EventType == MTErrorObj.ErrorTypes.Warning || args.IsSuccess)
                {
                    if (cmd.CommandType == TradeCommandType.Modify)
                    {
                        lock (VTR.TradeCapsuleList)
                        {
                            VTR.TradeCapsuleListSorted = false;

                            var ordr = cmd as Order;
                            int n1 = VTR.TradeCapsuleFindPending(ordr.OrderID, ordr.ClientOrderID);
                            if (n1 > -1)
                            {
                                var cap = VTR.TradeCapsuleList[n1];
                                // An accepted Modify marks the capsule as pending and sent, then
                                // schedules a transaction-only repopulation 4000 ms later; each
                                // accepted Modify schedules its own repopulation.
                                cap.PendingModify = true;
                                cap.IsUnsentModify = false;

                                //for SQA-4950 - repopulate transactions to remove previously cancelled 
                                MTDelayedAction.DelayedAction(4000, () =>
                                {
                                    TradePopulateAccountData(true, false);
                                }, "Delayed repopulate chart transactions", default(CancellationToken), false);
                            }
                        }
                    }

                    UIPost(a1 =>
                    {
                        try
                        {
                            // The notice appears only while TRADE_ShowSuccessSubmit is set;
                            // ticking the verification box clears that setting, so the notice
                            // stops appearing.
                            if (MTSettings.TRADE_ShowSuccessSubmit)
                            {
                                string action = null;
                                switch (cmd.CommandType)
                                {
                                    case TradeCommandType.New:
                                        action = "NEW";
                                        break;
                                    case TradeCommandType.Modify:
                                        action = "EDIT";
                                        break;
                                    case TradeCommandType.Cancel:
                                        action = "CANCEL";
                                        break;
                                    default:
                                        break;
                                }
                                var dr = TaskDialog.TaskDialog.ShowTaskDialogBox(this, string.Format("Submit Order Notification - {0}", "ChartPattern Trader"),
                                    string.Format("Your {0} order has been successfully submitted.", action),
                                    cmd.GetDescription(), null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null,
                                              TaskDialog.eTaskDialogButtons.OK,
                                              TaskDialog.eSysIcons.Tip, TaskDialog.eSysIcons.Tip, 1);
                                if (TaskDialog.TaskDialog.VerificationChecked)
                                    MTSettings.TRADE_ShowSuccessSubmit = false;
                            }
                        }
                        catch (Exception ex1)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex1);
                        }
                    });
                }
            } finally {
                // Runs on every path, including the early returns, so the grid columns and the
                // single-order pointers always reflect the latest capsule list.
                UIPost((a1) => {
                    ResizeAllGridColumns(null);
                });
                lock (VTR.TradeCapsuleList) {
                    CheckForExactlyOne();
                }
            }
        }

        private void Transactions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args) {
            // A disposed window unhooks itself from the sender and returns, so a collection that
            // outlives the window stops calling into it.
            if (IsDisposed) {
                (sender as MTTradeTransactions).ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
                return;
            }
            // Single-item changes for other symbols are ignored; multi-item changes always trigger
            // a refresh.
            if (!args.IsMultiItem && args.Symbol != StrSymbol)
                return;

            if (MTLogging.Level(10)) Trace.WriteLine(String.Format(@"DOMWindow.Trade - Transactions_ItemsChangedDetailed RECEIVED WinSymbol={0}, WinAccountKey={1}, args={2}, SafeText={3}", this.StrSymbol, this.AccountKey, args, this.SafeText));

            //SQA-9165 this seems to be the maximum efficiency we'll get, without implementing everything again in Item_Changed      
            TradePopulateAccountData(getTrans: true, getPos: false);
        }

        private void Positions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args) {
            if (IsDisposed) {
                (sender as MTTradePositions).ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
                return;
            }
            // For a single-item change on a crypto site, the filter is a substring test against
            // the symbol part parsed from StrSymbol, so any position whose symbol contains it
            // triggers a refresh; a blank StrSymbol ignores such changes.
            if (!args.IsMultiItem) {
                if(IsCryptoSite)
                {
                    //SQA-7921 widen the positions filter when we expect a base currency position change
                    if (String.IsNullOrWhiteSpace(StrSymbol))
                        return;
                    var sym = new MTSymbolContract(StrSymbol);
                    if (!args.Symbol.Contains(sym.Symbol))
                        return;
                }
                else if (args.Symbol != StrSymbol)
                    return;
            }

            if (MTLogging.Level(10)) Trace.WriteLine(String.Format(@"DOMWindow.Trade - Positions_ItemsChangedDetailed RECEIVED WinSymbol={0}, WinAccountKey={1}, args={2}, SafeText={3}", this.StrSymbol, this.AccountKey, args, this.SafeText));

            // Only the position part is requested, which later also shows fills because
            // transactions are not rebuilt in that run.
            TradePopulateAccountData(getTrans: false, getPos: true);
        }

        /// <summary>
        /// Requests are counted atomically and the delayed action is restarted, so a burst of
        /// notifications collapses into one run of _tradePopulateAccountData; before load or after
        /// close nothing is recorded.
        /// </summary>
        private void TradePopulateAccountData(bool getTrans = false, bool getPos = false) {            
            if (!IsLoaded || IsClosed || IsDisposed)
                return;

            if (getTrans)
                Interlocked.Increment(ref _getTransNeeded);
            if (getPos)
                Interlocked.Increment(ref _getPosNeeded);

            DelayedActionPopulateAccountData.ActionDelayedRestart(_tradePopulateAccountData);
        }

        public MTDelayedAction DelayedActionPopulateAccountData
        {
            get
            {
                if (_delayedActionPopulateAccountData == null)
                {
                    // CompareExchange makes concurrent first reads share one instance; only the
                    // thread whose instance was stored sets StartDelay, and the other created
                    // instance is discarded.
                    if (Interlocked.CompareExchange(ref _delayedActionPopulateAccountData, new MTDelayedAction(100, "DOMWindow.Code-PopulateAccountData"), null) == null)
                    {
                        _delayedActionPopulateAccountData.StartDelay = 10;
                    }
                }
                return _delayedActionPopulateAccountData;
            }
        }

        private void _tradePopulateAccountData() {            
            if (!IsLoaded || IsClosed || IsDisposed)
                return;
            try {

                // Exchange reads and zeroes each counter in one step, so a request arriving during
                // this run is left for the next run. For example, three transaction notifications
                // give 3, which becomes a single rebuild.
                bool getTransactions = Interlocked.Exchange(ref _getTransNeeded, 0) != 0;
                bool getPositions = Interlocked.Exchange(ref _getPosNeeded, 0) != 0;
                if (MTLogging.Level(10)) Trace.WriteLine(String.Format(@"DOMWindow.Trade - _tradePopulateAccountData: Symbol={0}, AccountKey={1}, TransNeeded={2}, PosNeeded={3},  SafeText={4}", this.StrSymbol, this.AccountKey, getTransactions, getPositions, this.SafeText));
                lock (VTR.TradeCapsuleList) {
                    VTR.TradeCapsuleListSorted = false;
                    // Transactions are rebuilt before the single-order check runs on the new list,
                    // and positions follow; only a position-only run calls _tradePopShowFills
                    // here.
                    if (getTransactions) {                        
                        _tradePopTransactions();
                        CheckForExactlyOne();
                    }
                    if (getPositions)
                        _tradePopulatePositions();
                    if (getPositions && !getTransactions)
                        _tradePopShowFills(null);
                }
                RedrawDepth(null);//null to not reset the dom's top orderid
                // If the first post, made with no error action, reports failure, the same post is
                // repeated with UIPost's default error handling.
                if (!UIPost(DoCapsuleButtons, null, MTErrorObj.Actions.None))
                    UIPost(DoCapsuleButtons);

                //for SQA-3893
                if (!UIPost(CalcSideLines, null, MTErrorObj.Actions.None))
                    UIPost(CalcSideLines);
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }


        /// <summary>
        /// Set ExactlyOneCapOnBuy and ExactlyOneCapOnSell, so that if they want to move the order, we
        /// can automatically cancel it and push out other orders.    
        /// </summary>

        void CheckForExactlyOne() {
            //First, see if there is only one cap on each side.            
            int nBuy = 0;
            int nSell = 0;
            TradeCapsule CapBuy = null;
            TradeCapsule CapSell = null;
            // Only capsules that are not filled, not errored, not old copies and still modifiable
            // are counted, per side, and each side's pointer is set only when its count is exactly
            // 1. Example: two working buys and one working sell leave ExactlyOneCapOnBuy null and
            // ExactlyOneCapOnSell set to that sell. The list is read without taking a lock here.
            for (int n = this.VTR.TradeCapsuleList.Count - 1; n >= 0; n -= 1) {
                var origcap = this.VTR.TradeCapsuleList[n];
                if (origcap.IsFilled)
                    continue;
                if (origcap.IsErrored)
                    continue;
                if (origcap.IsOldCopy)
                    continue;
                if (!origcap.CanModify)
                    continue;
                if (origcap.BuySide) {
                    CapBuy = origcap;
                    nBuy++;
                }
                else {
                    CapSell = origcap;
                    nSell++;
                }
            }
            ExactlyOneCapOnBuy = (nBuy == 1) ? CapBuy : null;
            ExactlyOneCapOnSell = (nSell == 1) ? CapSell : null;
        }
    }
}
