/*
 * Ties each grid row to the QuoteRowManager kept in its UserData and keeps the two in step. When
 * rows are rebuilt, GetAllQRMs indexes the current managers by ItemID. GetQRM and GetNodeQRM then
 * take reusable managers out of that dictionary or create new ones, so the entries left over are
 * the managers no row claimed, which DisposeQRMs can take. UpdateRowImage sets each row's
 * highlight style and its alert, locate and news images, widening the symbol column or repainting
 * tiles when these change. Most reads of the row collection take Grid.CellUpdateLock.
 */
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PRIRONOR.RegWin;
using RegWin;
using C1.Win.C1Ribbon;
using System.ComponentModel;
using PRIRONOR.Util;
using System.Drawing;
using PRIRONOR.Shared;

namespace PRIRONOR {
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading {

        /// <summary>
        /// Updates the image on a single row based on alert state and locate type.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="AlertState"></param>
        /// <param name="LocateDisplay"></param>
        public void UpdateRowImage(Row row, int newsAgeGroup, int AlertState, MTSymbolImageCode LocateDisplay) {
            // Nothing is drawn while this control or its parent window is closing or disposed.
            if (IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed) return;
            if (row == null || !AllowRowImages) return;
            try {
                var QRM = row.UserData as QuoteRowManager;
                if (QRM == null || QRM.CellImage == null) return;

                // imageChanged means an image slot was added or cleared, which can change the cell
                // width. imageDrawChanged means image content changed. widthChanged triggers a
                // column resize.
                bool imageChanged = false;
                bool imageDrawChanged = false;
                bool widthChanged = false;
                if (AllowRowAlertColoring && QRM.RowHighlightColor != null) {
                    if (AllowRowHighlight) {
                        Color rowColor = (Color)QRM.RowHighlightColor;
                        CellStyle CS = null;
                        string styleName = null;
                        if (QRM.RowHighlightOutlineOnly) {
                            // The style name includes the ARGB value, so each colour gets one
                            // shared CellStyle that is created once and reused by every row. For
                            // example, opaque red gives "RowHighlight:-65536".
                            styleName = $"RowHighlightOutline:{rowColor.ToArgb()}";
                            if (!Grid.Styles.Contains(styleName)) CS = Grid.Styles.Add(styleName);
                            else CS = Grid.Styles[styleName];
                            // An existing style has its border settings written again on every
                            // call, with the same values.
                            CS.Border.Color = rowColor;
                            CS.Border.Direction = BorderDirEnum.Horizontal;
                            CS.Border.Style = BorderStyleEnum.Double;
                            CS.Border.Width = 2;
                        } else {
                            styleName = $"RowHighlight:{rowColor.ToArgb()}";
                            if (!Grid.Styles.Contains(styleName)) CS = Grid.Styles.Add(styleName);
                            else CS = Grid.Styles[styleName];
                            CS.BackColor = rowColor;
                            // The foreground colour is derived from the highlight background with
                            // GetContrastColor.
                            CS.ForeColor = rowColor.GetContrastColor();
                        }
                        // Setting both Style and StyleFixed makes fixed columns show the highlight
                        // as well.
                        row.Style = CS;
                        row.StyleFixed = CS;
                    }
                } else {
                    //use default row highlighting if Group Level 0 or Level 1
                    if ((UseGroups && row.IsNode) || (ShowTotalRow && IsTotalRow(row))) {
                        switch (row.Node.Level) {
                            case 0:
                                row.Style = Grid.StyleTotal;
                                break;
                            case 1:
                                row.Style = Grid.StyleSubTotal;
                                break;
                        }
                    } else if (AllowRowHighlight) {
                        // A plain row with no highlight colour goes back to the grid's default
                        // style.
                        row.Style = null;
                    }
                    if (AllowRowHighlight) row.StyleFixed = null;
                }

                // A negative AlertState removes the alert image. 0 shows waiting-for-price and 1
                // shows triggered. Other values only flag imageChanged when no image is present
                // yet.
                if (AlertState < 0) {
                    if (QRM.CellImage.ImageAlert != null) {
                        imageChanged = true;
                        QRM.CellImage.ImageAlert = null;
                    }
                } else {
                    if (QRM.CellImage.ImageAlert == null) imageChanged = true;
                    switch (AlertState) {
                        case 0:
                            // SetImageValue is evaluated before the OR, so it always runs, and an
                            // earlier true is kept.
                            imageDrawChanged = QRM.CellImage.SetImageValue(MTCellImage.ImageClickType.Alert, MTSymbolImageCode.SymImg_50_ALERT_WaitingForPrice, Color.Empty, Color.Empty, CellImageHeight) || imageDrawChanged;
                            break;
                        case 1:
                            imageDrawChanged = QRM.CellImage.SetImageValue(MTCellImage.ImageClickType.Alert, MTSymbolImageCode.SymImg_41_ALERT_Triggered, Color.Empty, Color.Empty, CellImageHeight) || imageDrawChanged;
                            break;
                    }
                }

                // In an imbalance window the two long-have locate codes become the short code,
                // which the next block treats as "no locate image".
                if (isImbalanceWindow) {
                    switch (LocateDisplay) {
                        case MTSymbolImageCode.SymImg_8_LOCATE_LongHave_InFront_of_Station:
                        case MTSymbolImageCode.SymImg_10_LOCATE_LongHave_OutSideOfTown:
                            LocateDisplay = MTSymbolImageCode.SymImg_2D_LOCATE_Short;
                            break;
                    }
                }

                // The short code clears the locate image. Any other code is drawn in the locate
                // slot.
                if (LocateDisplay == MTSymbolImageCode.SymImg_2D_LOCATE_Short) {
                    if (QRM.CellImage.ImageLocate != null) {
                        imageChanged = true;
                        QRM.CellImage.ImageLocate = null;
                    }
                } else {
                    if (QRM.CellImage.ImageLocate == null) imageChanged = true;
                    imageDrawChanged = QRM.CellImage.SetImageValue(MTCellImage.ImageClickType.Locate, LocateDisplay, Color.Empty, Color.Empty, CellImageHeight) || imageDrawChanged;
                }

                // A negative newsAgeGroup removes the news bulb. Otherwise it indexes
                // NewsBulbs.Images, and nothing changes while CurrentColorScheme is null.
                if (newsAgeGroup < 0) {
                    if (QRM.CellImage.ImageNews != null) {
                        imageChanged = true;
                        QRM.CellImage.ImageNews = null;
                    }
                } else if (Grid.CurrentColorScheme != null) {
                    if (QRM.CellImage.ImageNews == null) imageChanged = true;
                    // The image Tag caches the age group last assigned. The news image is
                    // reassigned only when that tag differs or this row does not yet show that
                    // image, which avoids redraws when nothing changed.
                    if (!newsAgeGroup.Equals(NewsBulbs?.Images[newsAgeGroup].Tag) || QRM.CellImage.ImageNews != NewsBulbs.Images[newsAgeGroup]) {
                        imageDrawChanged = true;
                        NewsBulbs.Images[newsAgeGroup].Tag = newsAgeGroup;
                        QRM.CellImage.ImageNews = NewsBulbs.Images[newsAgeGroup];
                    }
                }

                if (colSymbol != null) {
                    if (imageChanged) {
                        // The image widths only grow, tracking the widest seen. If LeftImageWidth
                        // is 16 and this row now needs 32, it becomes 32 and the column is
                        // resized. A row that shrinks never narrows the column.
                        if (LeftImageWidth < QRM.CellImage.WidthLeft) {
                            LeftImageWidth = QRM.CellImage.WidthLeft;
                            widthChanged = true;
                        }

                        if (RightImageWidth < QRM.CellImage.WidthRight) {
                            RightImageWidth = QRM.CellImage.WidthRight;
                            widthChanged = true;
                        }

                        // While a started scan shows as a filter, any change to an image slot
                        // forces a column resize.
                        if (ScanManagerInitialized && ScanManager.IsStarted && ScanManager.DisplayType == MTScanDisplayType.Filter) widthChanged = true;
                    }
                    if (widthChanged) {
                        ResizeSymbolColumn();
                    }
                    // Only the symbol cell of this row is repainted, and this happens on every
                    // call.
                    Grid.Invalidate(QRM.Row.Index, colSymbol.Index);
                }

                // In tile display the tile is found by ItemID and repainted only when an image
                // changed.
                if (DisplayType != BaseQuoteGridDisplayType.Grid && (imageDrawChanged || imageChanged)) {
                    QuoteTile tile = null;
                    if (_tileLookup.TryGetValue(QRM.GridSymbol.ItemID, out tile)) {
                        tile.Invalidate();
                    }
                }
            } catch (Exception ex) {
                // Errors are swallowed here and logged only when logging level 100 is enabled.
                if (MTLogging.Level(100)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"BaseQuoteGrid - UpdateRowImageERROR:\r\nnewsAgeGroup={newsAgeGroup}, AlertState={AlertState}\r\n{ex.Message}", null, ex, "UpdateRowImage");
            }
        }

        /// <summary>
        /// Returns the rows for QRMs that were dropped from the property list
        /// </summary>
        /// <param name="newSymbolList"></param>
        /// <returns></returns>
        protected List<QuoteRowManager> GetRemovedQRMs(List<PortItem> newSymbolList) {
            // Selects symbol and total rows whose ItemID is absent from newSymbolList. If the grid
            // holds A, B and C and the new list has A and C, B's manager is returned. No lock is
            // taken here, and each row scans the whole list.
            var w = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager
                        && (IsSymbolRow(r) || IsTotalRow(r))
                        && !newSymbolList.Exists(NS => NS.ItemID.Equals((r.UserData as QuoteRowManager).GridSymbol.ItemID))).Select(r =>
                          (QuoteRowManager)r.UserData);

            return w.ToList();
        }

        /// <summary>
        /// This pulls a list of all MTSymbols for rows that are symbol rows (not quote nodes) and have data in the UserData property.
        /// The MTSymbol is actually a pointer to a symbol in the data grid. Any changes made to the MTSymbol will change the
        /// symbol in the grid.
        /// </summary>
        /// <returns></returns>
        public List<QuoteRowManager> GetAllQRMList(string symbol = null) {

            // Reads the rows under the lock that cell updates use. Node and total rows are
            // included whenever their UserData holds a manager.
            lock (Grid.CellUpdateLock) {
                List<QuoteRowManager> QRMList = null;
                // A null or blank symbol returns every manager. Otherwise the match on
                // mtSymbol.Symbol is exact and case-sensitive.
                if (string.IsNullOrWhiteSpace(symbol)) {
                    QRMList = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager).Select(r =>
                        (QuoteRowManager)r.UserData).ToList();
                } else {
                    QRMList = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager
                        && (r.UserData as QuoteRowManager).mtSymbol.Symbol == symbol).Select(r =>
                        (QuoteRowManager)r.UserData).ToList();
                }
                return QRMList;
            }
        }

        public bool GetAllQRMs(out Dictionary<string, QuoteRowManager> cacheQRM, bool ignoreError = false) {
            cacheQRM = null;
            // A disposed or closed control returns true with a null dictionary, so callers must
            // check cacheQRM for null.
            if (IsDisposed || IsClosed) return true;
            lock (Grid.CellUpdateLock) {
                IEnumerable<QuoteRowManager> QRMList = null;
                try {
                    QRMList = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager).Select(r =>
                        (QuoteRowManager)r.UserData).ToList();
                    // ToDictionary throws ArgumentException when two managers share an ItemID,
                    // which sends control to the duplicate handling below.
                    cacheQRM = QRMList.ToDictionary(Q => Q.GridSymbol.ItemID);
                    // A successful build within three minutes of the last duplicate error resets
                    // the duplicate counters.
                    if (cacheQRM.Count > 0 && DupKeyLastErrorDT > DateTime.UtcNow.AddMinutes(-3)) {
                        DupKeyLastErrorDT = DateTime.MinValue;
                        DupKeyErrorCount = 0;
                    }

                    return true;
                } catch (ArgumentException ae) {
                    //might be a duplicate - likely if there are multiple orders off of a position and the order is tethered to the position.
                    List<QuoteRowManager> l = QRMList.ToList();
                    DupKeyErrorCount++;
                    MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                    if (!ignoreError) actions |= MTErrorObj.Actions.Log;
                    var logB = new StringBuilder();
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ae, "DUPLICATE KEY FOUND!!! START " + MTParent.GetType().FullName + " Caption: " + MTParent.SafeText + "\r\nSTACK TRACE:\r\n" + MiscUtil.GetStackTrace(20));
                    // The user sees the error at most once per control: on the second duplicate,
                    // or at once for core developers. Dev environments always show it.
                    if (!DupKeyErrorShown && (DupKeyErrorCount > 1 || MTSettings.IsCoreDeveloper)) {
                        actions |= MTErrorObj.Actions.ShowToUser;
                        DupKeyErrorShown = true;
                    }
                    if (MTSettings.IsDevEnvironment) actions |= MTErrorObj.Actions.ShowToUser;
                    QuoteRowManager dupQRM = null;

                    var cDicts = new Dictionary<string, QuoteRowManager>();
                    // Rebuilds the dictionary keeping the first manager for each ItemID and
                    // dropping later ones. A duplicate whose transaction has a ParentOrder is
                    // dropped without being recorded, so dupQRM ends as the last other duplicate.
                    foreach (QuoteRowManager qrm in l) {
                        string posTrans = null;
                        if (qrm.GridSymbol is MTTradePosition) posTrans = "PositionID=" + (qrm.GridSymbol as MTTradePosition).PositionID;
                        else if (qrm.GridSymbol is MTTradeTransaction) posTrans = "OrderID=" + (qrm.GridSymbol as MTTradeTransaction).OrderID;
                        logB.AppendLine("\tADDING QRM to Dict: ItemID=" + qrm.GridSymbol.ItemID + " Symbol=" + qrm.GridSymbol.Symbol + " " + posTrans);
                        if (cDicts.ContainsKey(qrm.GridSymbol.ItemID)) {
                            bool logDup = true;
                            if (qrm.GridSymbol is MTTradeTransaction) {
                                var tx = qrm.GridSymbol as MTTradeTransaction;
                                if (tx.ParentOrder != null) logDup = false;
                            }
                            if (logDup) {
                                dupQRM = qrm;
                                logB.AppendLine("\tDUPLICATE KEY FOUND!!! QRM.GridSymbol.ItemID: " + dupQRM.GridSymbol.ItemID + "  " + MTParent.GetType().FullName + " Caption: " + MTParent.SafeText);
                                if (dupQRM?.GridSymbol is MTTradeTransaction) logB.AppendLine("\tDUPLICATE TRANS: ItemID: " + dupQRM.GridSymbol.ItemID + " : " + ((dupQRM?.GridSymbol as MTTradeTransaction)).ToString());
                            }
                        } else cDicts.Add(qrm.GridSymbol.ItemID, qrm);
                    }
                    Trace.WriteLine($"DUPLICATE KEY LOG:\r\n{logB}");
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ae, "DUPLICATE KEY FOUND!!! QRM.GridSymbol.ItemID: " + dupQRM?.GridSymbol?.ItemID + "  " + MTParent.GetType().FullName + " Caption: " + MTParent.SafeText);

                    // The caller still gets the deduplicated dictionary, but the false result
                    // tells it duplicates were found.
                    cacheQRM = cDicts;
                    // At most once every two minutes, a duplicate transaction makes the account's
                    // trade streamer re-request its transactions. The timestamp is set before the
                    // streamer lookup, so a missing streamer still starts the two-minute wait.
                    if ((DateTime.UtcNow - DupKeyLastErrorDT).TotalMinutes > 2 && dupQRM?.GridSymbol is MTTradeTransaction) {
                        DupKeyLastErrorDT = DateTime.UtcNow;
                        MTTradeTransaction dupTX = dupQRM?.GridSymbol as MTTradeTransaction;
                        var tStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(MTTradeManager.GetAccountKey(dupTX.SiteID, dupTX.AccountID), false, false);
                        if (tStreamer == null) return false;
                        tStreamer.TradeReqTransactions(dupTX.AccountID, true);
                    }
                    return false;
                }
            }

        }

        protected List<QuoteRowManager> GetChartQRMs() {
            lock (Grid.CellUpdateLock) {
                // Only managers with a non-null Chart are returned.
                var QRMList = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).Chart != null).Select(r =>
                    (QuoteRowManager)r.UserData).ToList();
                return QRMList;
            }
        }

        public void LogQRMs(Dictionary<string, QuoteRowManager> QRMList, string LabelText) {
            if (QRMList == null) {
                return;
            }
        }

        public void LogQRMs(List<QuoteRowManager> QRMList, string LabelText) {
            if (QRMList == null) {
                return;
            }
        }

        public QuoteRowManager GetQRM(Dictionary<string, QuoteRowManager> CachedQRMs, Row newRow, IQuoteItem rowSymbol) {
            // A blank symbol yields no manager. Group node rows are handled by GetNodeQRM.
            if (string.IsNullOrWhiteSpace(rowSymbol.Symbol)) return null;
            else if (UseGroups && newRow.IsNode) {
                return GetNodeQRM(CachedQRMs, newRow, rowSymbol);
            }
            // A position with zero quantity and no pending orders counts as noSDATA. Such rows
            // never reuse a cached manager.
            bool noSDATA = rowSymbol is MTTradePosition && ((rowSymbol as MTTradePosition).CalcPendingOrders == 0 && (rowSymbol as MTTradePosition).QTY == 0);
            QuoteRowManager QRM = null; ;
            // A cached manager is reused only if its ItemID matches, its symbol is unchanged and
            // it is not itself noSDATA. Removing it marks it as claimed, so it is not disposed
            // with the leftovers.
            if ((!noSDATA && CachedQRMs?.TryGetValue(rowSymbol.ItemID, out QRM) == true && rowSymbol.Symbol == QRM.SymbolData?.Symbol && !QRM.IsNoSDATA)) {
                CachedQRMs.Remove(rowSymbol.ItemID);
                QRM.Row = newRow;
                // The reused manager is moved to the new row, its pressure state is reset and it
                // gets the new item.
                QRM.InitPressure();
                var upStreamer = QRM.UpdateSymbol(rowSymbol);
                // Under full-grid subscriptions, a manager bound to an older streamer is moved to
                // the current one.
                if (L1SubType == StreamerSymbolSubType.GridFull && QRM.CurrentStreamer != CurrentStreamer) {
                    //upstream type of Streamer changed between L1. Resubscribe
                    QRM.DataUnsubscribe();
                    QRM.DataSubscribe(false);
                }
                // Reused rows are queued for a refresh. New managers are queued only when noSDATA,
                // because they will get no streamed data.
                RowUpdateQueue.Enqueue(new RowUpdateQueueItem(QRM.GridSymbol.ItemID, QRM, null));
            } else {
                QRM = new QuoteRowManager(rowSymbol, newRow, this, noSDATA);
                // New managers can ask for a full quote through QRM_FullQuoteNeeded.
                QRM.FullQuoteNeeded += QRM_FullQuoteNeeded;
                if (noSDATA) RowUpdateQueue.Enqueue(new RowUpdateQueueItem(QRM.GridSymbol.ItemID, QRM, null));
            }

            return QRM;
        }

        public QuoteRowManager GetNodeQRM(Dictionary<string, QuoteRowManager> CachedQRMs, Row newRow, IQuoteItem rowSymbol, bool noSDATA = false) {
            QuoteRowManager QRM = null; ;

            // The cache key is ItemID, or Symbol when ItemID is null.
            if (CachedQRMs.TryGetValue(rowSymbol.ItemID ?? rowSymbol.Symbol, out QRM)) {
                CachedQRMs.Remove(rowSymbol.ItemID ?? rowSymbol.Symbol);
                QRM.Row = newRow;
                QRM.UpdateSymbol(rowSymbol);
            } else {
                QRM = new TotalQuoteRowManager(rowSymbol, newRow, this, noSDATA, true);
                if (!noSDATA) QRM.FullQuoteNeeded += QRM_FullQuoteNeeded;
            }

            // Strips the node prefix: two characters, or three if the symbol starts with "---".
            // Math.Min guards short symbols. "--Tech" gives "Tech", "---Energy" gives "Energy",
            // and "-" gives an empty string.
            int totalCharCount = "--".Length;
            if (rowSymbol.Symbol.StartsWith("---")) totalCharCount = "---".Length;
            totalCharCount = Math.Min(rowSymbol.Symbol.Length, totalCharCount);
            QRM.SymbolData.CompanyName = rowSymbol.Symbol.Substring(totalCharCount);
            // A remainder that is empty or all dashes, such as from "----", leaves CompanyName
            // null.
            if (QRM.SymbolData.CompanyName.All(X => X == "---"[0])) QRM.SymbolData.CompanyName = null;
            RowUpdateQueue.Enqueue(new RowUpdateQueueItem(QRM.GridSymbol.ItemID, QRM, null));
            return QRM;
        }

        public QuoteRowManager GetNodeQRM(Dictionary<string, QuoteRowManager> CachedQRMs, Row newRow, string symbol, string itemID = null) {
            QuoteRowManager QRM = null; ;

            if (CachedQRMs.TryGetValue(itemID ?? symbol, out QRM)) {
                CachedQRMs.Remove(itemID ?? symbol);
                QRM.Row = newRow;
            } else {
                bool noSDATA = false;
                PortItem _MTS = null;
                // Group node rows get a PortNodeItem and other rows a PortItem. Only level 0
                // nodes, and non-node rows, keep full quote requests, because deeper levels are
                // noSDATA.
                if (UseGroups && newRow.IsNode) {
                    noSDATA = (newRow.Node.Level > 0);
                    if (string.IsNullOrWhiteSpace(itemID)) {
                        _MTS = new PortNodeItem(symbol);
                    } else {
                        _MTS = new PortNodeItem(symbol, itemID);
                    }
                } else {
                    if (string.IsNullOrWhiteSpace(itemID)) {
                        _MTS = new PortItem(symbol);
                    } else {
                        _MTS = new PortItem(symbol, itemID);
                    }
                }
                QRM = new TotalQuoteRowManager(_MTS, newRow, this, noSDATA, false);
                if (!noSDATA) QRM.FullQuoteNeeded += QRM_FullQuoteNeeded;
            }

            int totalCharCount = "--".Length;
            if (symbol.StartsWith("---")) totalCharCount = "---".Length;
            totalCharCount = Math.Min(symbol.Length, totalCharCount);
            QRM.SymbolData.CompanyName = symbol.Substring(totalCharCount);
            if (QRM.SymbolData.CompanyName.All(X => X == "---"[0])) QRM.SymbolData.CompanyName = null;
            // Every node manager, reused or new, is queued for a row refresh.
            RowUpdateQueue.Enqueue(new RowUpdateQueueItem(QRM.GridSymbol.ItemID, QRM, null));
            return QRM;
        }

        public void DisposeQRMs(Dictionary<string, QuoteRowManager> itemList) {
            if (itemList == null) return;
            // Flattens the dictionary values and disposes them like a list.
            DisposeQRMs(itemList.Select(i => i.Value).ToList());
        }

        public void DisposeQRMs(List<QuoteRowManager> itemList) {
            if (itemList != null) {
                // Managers are removed from the chart thread manager before being disposed, except
                // in an imbalance window.
                if (MTParent is ImbalanceWindow == false) MTSettings.ChartThreadManager.RemoveQRMs(itemList);
                foreach (QuoteRowManager QRM in itemList) {
                    QRM.Dispose();
                }
            }
        }
        protected void DisposeQRMs() {
            // Disposes every manager still attached to a row.
            DisposeQRMs(GetAllQRMList());
        }

        private void QRM_FullQuoteNeeded(object sender, EventArgs e) {
            // Requests are dropped while full quotes are ignored, quotes are inactive or there is
            // no streamer.
            if (IgnoreFullQuoteRequest || !QuotesActive) return;
            var QRM = sender as QuoteRowManager;
            if (QRM == null || CurrentStreamer == null) return;
            // Requests the full quote for the manager's symbol on the current streamer's
            // subscription.
            CurrentStreamer.GetFullQuote(StreamSubID, QRM.mtSymbol.Symbol);
        }

        public void ResetRowNum() {
            if (AllColumns == null) return;
            var ColRowNum = AllColumns["ROWNUM"];
            // Works only when the ROWNUM column exists in the grid.
            if (ColRowNum == null || !ColRowNum.InstanceExists) return;
            lock (Grid.CellUpdateLock) {
                int colInd = Grid.Cols["ROWNUM"].Index;
                int i = 1;
                var rowC = Grid.Rows;
                // Numbers visible symbol rows from 1 in grid order, skipping hidden and node rows.
                // For rows A, a node, hidden B and C, A gets 1 and C gets 2.
                for (int r = rowC.Fixed; r < rowC.Count; r++) {
                    if (rowC[r].Visible && IsSymbolRow(rowC[r])) {
                        rowC[r][colInd] = i++;
                    }
                }
            }
        }

        private void ResetRowPos() {
            lock (Grid.CellUpdateLock) {
                int i = 0;
                var rowC = Grid.Rows;
                // Gives each manager that has a PortItemSymbol a zero-based Pos in row order.
                for (int r = rowC.Fixed; r < rowC.Count - 1; r++) {
                    if (rowC[r].UserData is QuoteRowManager && (rowC[r].UserData as QuoteRowManager).PortItemSymbol != null)
                        (rowC[r].UserData as QuoteRowManager).PortItemSymbol.Pos = i++;
                }
            }
        }

        /// <summary>
        /// Returns the list of symbols for the current grid.
        /// NOTE: The order is not guaranteed, and should not be trusted to match up with the 
        /// sequence actual resulting in the grid itself
        /// </summary>
        /// <returns></returns>
        protected virtual List<MTSymbol> _getStreamingSymbols() {
            //this way the streamer can update the MTSymbol properties
            return GetMTSymbolList(); //get all the quotes - but there is no reason to actually modify the MTSymbol objects. We can use the PortSymbol for everything else.
        }

        protected virtual bool _isSymbolRow(Row row) {
            // Every non-node row counts as a symbol row.
            return row.IsNode == false;
        }

        protected virtual bool _isTotalRow(Row row) {
            // Only level 0 nodes count as total rows.
            return row.IsNode && row.Node.Level == 0;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Cursor PinCursor {
            get {
                // Without a parent window there is no link colour to pick a cursor for.
                if (MTParent == null) return null;
                lock (CursorLock) {
                    // Lazily builds a 27-slot cache indexed by the SymbolLinkColor value. Each
                    // slot is filled once under CursorLock and reused afterwards.
                    if (pinCursor == null) pinCursor = new Cursor[27];
                    if (pinCursor[(int)MTParent.SymbolLinkColor] == null) {
                        Cursor newCursor = null;
                        // No link colour, or a colour with no pin cursor, falls back to
                        // defaultCursor.
                        if (MTParent.SymbolLinkColor == MTLinkColor.None) {
                            newCursor = defaultCursor;
                        } else {
                            newCursor = MTUtil.GetCursorPIN(MTParent.SymbolLinkColor);
                            if (newCursor == null) newCursor = defaultCursor;
                        }
                        if (MTLogging.Level(10)) Trace.WriteLine($"BaseQuoteGrid - PIN CURSOR - New Cursor for {MTParent.SymbolLinkColor}. Handle is {newCursor.Handle}");
                        // The cursor's Tag records the link colour it was made for.
                        if (newCursor != null) newCursor.Tag = MTParent.SymbolLinkColor;
                        pinCursor[(int)MTParent.SymbolLinkColor] = newCursor;
                    }
                    return pinCursor[(int)MTParent.SymbolLinkColor];
                }
            }
        }

        /// <summary>
        /// Reads and writes the grid's own cursor directly.
        /// </summary>
        private Cursor AdvancedCursor {
            get {
                return Grid.Cursor;
            }
            set {
                Grid.Cursor = value;
            }
        }

    }
}
