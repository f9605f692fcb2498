using System;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using System.Linq;
using C1.Win.C1FlexGrid;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using System.Diagnostics;
using C1.Win.C1Ribbon;
using System.Windows.Forms;
using System.Drawing.Printing;
using Newtonsoft.Json;
#if !PLATFORM
#endif

namespace PRIRONOR
{
    public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        #region Populate Functions

        private void PopulateRows(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
        {
            if (IsDisposed || IsClosed || !IsShown || QuoteGrid == null) return;
            if (symbolList == null) symbolList = new List<PortItem>();

            QuoteGrid.CurrentSymbolList = symbolList;

            if (!QuoteGrid.CanPopulateRows)
            {
                if (newSubtotalPosition.HasValue)
                {
                    Grid.SubtotalPosition = newSubtotalPosition.Value;
                    MTRibbonForm.ResetGridGlyphs(Grid);
                }
            }
            else
            {
                if (QuoteGrid.colSymbol == null) return;

                bool isPressureEnabled = AllColumns["PRESSURE"].InstanceExists;
                bool isQuoteTrendbarEnabled = AllColumns["QUOTETREND"].InstanceExists;

                if (QuoteGrid.Portfolio is PortfolioWatchlist) subTotalText = "Sub-Group";

                lock (Grid.CellUpdateLock)
                {
                    if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine($"PortfolioWindow - POPULATE started. Symbol={StrSymbol}, WinID={WinID}, Count={symbolList.Count}");

                    SuspendLayout();
                    Grid.BeginUpdate();
                    bool isSearch = ScanDisplayType == MTScanDisplayType.Filter && QuoteGrid.ScanManager.IsStarted;
                    int searchHiddenRows = 0;

                    Dictionary<string, QuoteRowManager> QRMs = null;
                    Dictionary<string, bool> scrollNodes = new Dictionary<string, bool>();
                    try
                    {
                        var scrollPosition = InitScrollPosition;
                        if (symbolList.Count > 0 && Grid.Rows.Count > 1)
                        {
                            if (!InitSettingsFirstUse)
                            {
                                InitSelTopIndex = Grid.Selection.TopRow;
                                InitSelBottomIndex = Grid.Selection.BottomRow;
                                InitSelTopItemID = null;
                                InitSelBottomItemID = null;

                                if (InitSelTopIndex > 0 && Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)
                                {
                                    InitSelTopItemID = (Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
                                }

                                if (InitSelBottomIndex > 0 && Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager)
                                {
                                    InitSelBottomItemID = (Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
                                }

                                scrollPosition = Grid.ScrollPosition;
                            }
                        }

                        for (int inc = 0; inc < Grid.Nodes.Length; inc++)
                        {
                            int collapse = 0;
                            if (Grid.Nodes[inc].Collapsed)
                            {
                                collapse = (Grid.Nodes[inc].NextNode?.Row.Index ?? Grid.Rows.Count) - Grid.Nodes[inc].Row.Index - 1;

                                string id = (Grid.Nodes[inc].Row.UserData as QuoteRowManager).GridSymbol.ItemID;
                                if (_nodeCounts.TryGetValue(id, out int val) && collapse == val)
                                    scrollNodes.Add(id, true);
                            }
                            else if (Grid.Nodes[inc].Nodes != null)
                            {
                                foreach (Node cchild in Grid.Nodes[inc].Nodes)
                                {
                                    if (cchild.Collapsed)
                                    {
                                        collapse = (cchild.NextNode?.Row.Index ?? Grid.Rows.Count) - cchild.Row.Index - 1;

                                        string id = (cchild.Row.UserData as QuoteRowManager).GridSymbol.ItemID;
                                        if (_nodeCounts.TryGetValue(id, out int val) && collapse == val)
                                            scrollNodes.Add(id, true);
                                    }
                                }
                            }
                        }
                        QuoteGrid.GetAllQRMs(out QRMs, true);
                        if (QRMs == null) QRMs = new Dictionary<string, QuoteRowManager>();
                        foreach (var key in QRMs) key.Value.Row = null;

                        Grid.Rows.Count = 1;

                        if (newSubtotalPosition.HasValue)
                        {
                            Grid.SubtotalPosition = newSubtotalPosition.Value;
                            MTRibbonForm.ResetGridGlyphs(Grid);
                        }

                        int siblingItem = Grid.SubtotalPosition == SubtotalPositionEnum.AboveData ? int.MaxValue : 0;
                        int defSortCol = QuoteGrid.colDefSort.Index;
                        int groupColIndex = QuoteGrid.colGroupID.Index;
                        int symbolColIndex = QuoteGrid.colSymbol.Index;

                        long rowDef = 1000L;
                        int groupCount = GROUP_COUNTER_INC;
                        int rowsAdded = 1;
                        int cRowsAdded = 1;
                        int groupCountRowsAdded = 0;
                        int noHeaderCount = 0;

                        Row row = null;
                        Node node = null;


                        foreach (PortItem item in symbolList)
                        {
                            if (IsClosed) return;

                            bool isHeader = false;
                            try
                            {
                                if (item.IsSeparator)
                                {
                                    if (hideEmptyGroups && noHeaderCount == 0)
                                    {
                                        continue;
                                    }

                                    if (Grid.SubtotalPosition == SubtotalPositionEnum.BelowData)
                                    {
                                        node = Grid.Rows.AddNode(1);
                                        row = node.Row;
                                    }
                                    else
                                    {
                                        node = Grid.Rows.InsertNode(cRowsAdded, 1);
                                        row = node.Row;
                                    }

                                    groupCountRowsAdded++;

                                    row[0] = subTotalText;
                                    isHeader = true;

                                    row.Style = Grid.StyleSubTotal;

                                    FormatNodeRow(row);

                                    row[defSortCol] = siblingItem;
                                    row[groupColIndex] = groupCount;

                                    if (item as PortNodeItem != null) node.Collapsed = (item as PortNodeItem).IsCollapsed || scrollNodes.ContainsKey(item.ItemID);
                                }
                                else
                                {
                                    row = Grid.Rows.Add();

                                    row[symbolColIndex] = item.Symbol;
                                    row[defSortCol] = rowDef;
                                    row[groupColIndex] = groupCount;
                                }

                                rowsAdded++;

                                var rowQRM = QuoteGrid.GetQRM(QRMs, row, item);

                                row.UserData = rowQRM;
                                if (isSearch && (!rowQRM.ScanIsTriggered(false) || item.IsSeparator))
                                {
                                    row.Visible = false;
                                    searchHiddenRows++;
                                }

                                if (!QuoteGrid.IsSymbolRow(row) && !string.IsNullOrWhiteSpace(rowQRM.SymbolData.CompanyName))
                                    row[0] = rowQRM.SymbolData.CompanyName;

                                if (rowQRM != null)
                                {
                                    rowQRM.Pressure.EnabledPressure = isPressureEnabled & QuoteGrid.IsSymbolRow(row);
                                    rowQRM.Pressure.EnabledTrend = isQuoteTrendbarEnabled & QuoteGrid.IsSymbolRow(row);
                                }
                                else
                                {
                                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, $"tempQRM is null.Pressure is null.  gridSymbol={item}", null, "PortfolioWindow.PopulateRows - tempQRM - something wrong");
                                    MTError.AddError(err);
                                }
                            }
                            catch (Exception ex)
                            {
                                MTErrorObj err = null;
                                if (IsClosed || IsDisposed)
                                {
                                    err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "Port window closed. Not important");
                                }
                                else
                                {
                                    err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
                                }
                                MTError.AddError(err);
                            }

                            rowDef += 1000L;

                            if (isHeader)
                            {
                                groupCount += GROUP_COUNTER_INC;
                                noHeaderCount = 0;
                                cRowsAdded = rowsAdded;
                            }
                            else noHeaderCount++;
                        }

                        QuoteRowManager nodeRowQrm = null;

                        if (noHeaderCount > 0 && groupCountRowsAdded > 0)
                        {

                            if (Grid.SubtotalPosition == SubtotalPositionEnum.BelowData)
                            {
                                row = Grid.Rows.AddNode(1).Row;
                            }
                            else
                            {
                                row = Grid.Rows.InsertNode(cRowsAdded, 1).Row;
                            }

                            row[0] = subTotalText;
                            row.Style = Grid.StyleSubTotal;

                            nodeRowQrm = QuoteGrid.GetNodeQRM(QRMs, row, "---", MTUtil.GenerateShortID());
                            nodeRowQrm.Pressure.EnabledPressure = false;
                            nodeRowQrm.Pressure.EnabledTrend = false;
                            row.UserData = nodeRowQrm;

                            FormatNodeRow(row);

                            row[defSortCol] = siblingItem;
                            row[groupColIndex] = groupCount;

                            QuoteGrid.CurrentSymbolList.Add(nodeRowQrm.PortItemSymbol);
                        }

                        if (IsClosed) return;
                        if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
                        {
                            row = Grid.Rows.InsertNode(1, 0).Row;
                        }
                        else
                        {
                            row = Grid.Rows.AddNode(0).Row;
                        }

                        row[0] = MTTranslate.Main.GetMiscString("TOTAL", "TOTAL", true) + ":";
                        row.Style = Grid.StyleTotal;

                        var qrmTotal = QuoteGrid.GetNodeQRM(QRMs, row, StrSymbol, StrSymbol);
                        qrmTotal.mtSymbol.DisplaySymbol = Portfolio.Name;
                        qrmTotal.Pressure.EnabledPressure = false;
                        qrmTotal.Pressure.EnabledTrend = false;
                        row.UserData = qrmTotal;

                        SymbolData symbData = SData.Current.FindSymbolItem(qrmTotal.mtSymbol, true);
                        if (symbData == null)
                        {
                            symbData = SData.Current.AddSymbolItem(qrmTotal.mtSymbol);
                        }

                        // (The total row's data carries no symbol flags: SymbolDataFlag has no Default/Search bits.)
                        symbData.CompanyName = qrmTotal.mtSymbol.DisplaySymbol;
                        symbData.DisplaySymbol = qrmTotal.mtSymbol.DisplaySymbol;

                        FormatNodeRow(row);

                        row.Visible = QuoteGrid.ShowTotalRow && !(Portfolio is PortfolioWatchlist);
                        ribCbShowTotalRow.Visible = !(Portfolio is PortfolioWatchlist);

                        _nodeCounts.Clear();
                        if (groupCountRowsAdded > 0)
                        {
                            for (int inc = 0; inc < Grid.Nodes.Length; inc++)
                            {
                                int ind = (Grid.Nodes[inc].NextNode?.Row.Index ?? Grid.Rows.Count) - Grid.Nodes[inc].Row.Index - 1;
                                _nodeCounts.Add((Grid.Nodes[inc].Row.UserData as QuoteRowManager).GridSymbol.ItemID, 0);

                                if (Grid.Nodes[inc].Nodes != null)
                                {
                                    foreach (Node child in Grid.Nodes[inc].Nodes)
                                    {
                                        ind = (child.NextNode?.Row.Index ?? Grid.Rows.Count) - child.Row.Index - 1;
                                        _nodeCounts.Add((child.Row.UserData as QuoteRowManager).GridSymbol.ItemID, ind);
                                    }
                                }
                            }
                        }

                        QuoteGrid.UpdateRowAsync();
                        QuoteGrid.UpdateRow();
                        QuoteGrid.SetSortColumn(false);

                        if (!string.IsNullOrWhiteSpace(QuoteGrid.CurrentView.SortColumn))
                        {
                            Column sortCol = Grid.Cols[QuoteGrid.CurrentView.SortColumn];

                            if (sortCol != null)
                            {
                                int index = sortCol.Index;
                                Grid.ShowSortAt(Grid.Cols[index].Sort & (SortFlags.Ascending | SortFlags.Descending), index);
                            }
                        }

                        if (ScanDisplayType != MTScanDisplayType.Filter || !QuoteGrid.ScanManager.IsStarted)
                        {
                            QuoteGrid.ResizeColumn(QuoteGrid.colSymbol.Index);
                            QuoteGrid.UpdateColumnText(QuoteGrid.colSymbol);
                        }

                        if (IsClosed) return;
                        if (symbolList.Count > 0)
                        {
                            if (InitSelTopIndex < Grid.Rows.Fixed ||
                                InitSelTopIndex >= Grid.Rows.Count ||
                                !(Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager) ||
                                InitSelTopItemID != (Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID) // Do not restore a selection that doesn't match the structure
                            {
                                InitSelTopIndex = -1;
                            }

                            if (InitSelBottomIndex < Grid.Rows.Fixed ||
                                InitSelBottomIndex >= Grid.Rows.Count ||
                                !(Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager) ||
                                InitSelBottomItemID != (Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID) // Do not restore a selection that doesn't match the structure
                            {
                                InitSelBottomIndex = -1;
                            }

                            if (QuoteGrid.RestoreSelectionAbsolute && InitSelTopIndex <= 0 && InitSelBottomIndex <= 0)
                            {
                                InitSelTopIndex = (from r in Grid.Rows.Cast<Row>() where r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).GridSymbol.ItemID == InitSelTopItemID select r.Index).FirstOrDefault();
                                InitSelBottomIndex = (from r in Grid.Rows.Cast<Row>() where r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).GridSymbol.ItemID == InitSelBottomItemID select r.Index).FirstOrDefault();
                            }

                            QuoteGrid.RestoreSelectionAbsolute = false;

                            if (InitSelTopIndex > 0 || InitSelBottomIndex > 0)
                            {
                                if (InitSelTopIndex < 0) InitSelTopIndex = InitSelBottomIndex;
                                else if (InitSelBottomIndex < 0) InitSelBottomIndex = InitSelTopIndex;

                                UIPost(a =>
                                {
                                    if (IsClosed || IsDisposed) return;
                                    if (Grid.Rows.Count > Grid.Rows.Fixed)
                                    {
                                        InitSelTopIndex = Math.Max(Grid.Rows.Fixed, Math.Min(InitSelTopIndex, Grid.Rows.Count - 1));
                                        InitSelBottomIndex = Math.Max(Grid.Rows.Fixed, Math.Min(InitSelBottomIndex, Grid.Rows.Count - 1));

                                        QuoteGrid.InForcedRowSelect = true;
                                        Grid.Row = InitSelTopIndex;
                                        Grid.RowSel = InitSelBottomIndex;
                                        Grid.ScrollPosition = scrollPosition;
                                        QuoteGrid.InForcedRowSelect = false;

                                        if (ActiveWindowSymbol == null && QuoteGrid.IsSymbolRow(Grid.Rows[InitSelTopIndex]) && Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)
                                        {
                                            ActiveWindowSymbol = (Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).mtSymbol;
                                        }

                                        if (QuoteGrid.ResetLinkedSymbol && SymbolLinkColor != MTLinkColor.None)
                                        {
                                            if (QuoteGrid.IsSymbolRow(Grid.Rows[InitSelTopIndex]) && Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager) MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, (Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).mtSymbol, "PortfolioWindow.PopulateRows.ResetLinkedSymbol.Post-1");
                                        }
                                        QuoteGrid.ResetLinkedSymbol = false;

                                        InitSettingsFirstUse = false;
                                    }
                                });
                            }
                            else
                            {
                                InitSettingsFirstUse = false;
                                UIPost(a =>
                                {
                                    try
                                    {
                                        if (QuoteGrid.ResetLinkedSymbol && SymbolLinkColor != MTLinkColor.None)
                                        {
                                            if (Grid.Row >= Grid.Rows.Fixed && Grid.Row < Grid.Rows.Count && QuoteGrid.IsSymbolRow(Grid.Rows[Grid.Row]) && Grid.Rows[Grid.Row].UserData is QuoteRowManager) MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, (Grid.Rows[Grid.Row].UserData as QuoteRowManager).mtSymbol, "PortfolioWindow.PopulateRows.ResetLinkedSymbol.Post-2");
                                        }

                                        QuoteGrid.ResetLinkedSymbol = false;
                                    }
                                    catch (Exception e) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, e, $"PortfolioWindow.POPULATE1 Grid.Row={Grid.Row} Grid.Rows.Count={Grid.Rows.Count}"); }
                                });
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        MTErrorObj err = null;
                        if (IsClosed || IsDisposed)
                        {
                            err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e1, "PortfolioWindow.POPULATE2 - window closed. Not important");
                        }
                        else
                        {
                            err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, e1, $"PortfolioWindow.POPULATE2");
                        }
                        MTError.AddError(err);
                    }
                    finally
                    {
                        try
                        {
                            QuoteGrid.LogQRMs(QRMs, "DISPOSING");
                            QuoteGrid.DisposeQRMs(QRMs);
                            QuoteGrid.LogQRMs(QuoteGrid.GetAllQRMList(), "CURRENT Port: " + Portfolio.Name);

                            UpdateRibDisplayType(ribDisplayType);

                            if (MTSettings.ChartThreadManager.UseThreadManager)
                            {
                                List<QuoteRowManager> qlist = QuoteGrid.GetAllQRMList();
                                MTSettings.ChartThreadManager.AddQRMs(qlist);
                            }

                            Grid.EndUpdate();
                            ResumeLayout();

                            if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine($"PortfolioWindow - POPULATE ENDED for {symbolList.Count} symbols: {string.Join(", ", symbolList)}");
                            Trace.WriteLine($"PortfolioWindow - POPULATE ENDED for Symbol={StrSymbol}, WinID={WinID}, Count={symbolList.Count}");
                        }
                        catch (Exception e2)
                        {
                            MTErrorObj err = null;
                            if (IsClosed || IsDisposed)
                            {
                                err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e2, "PortfolioWindow.POPULATE3 - window closed. Not important");
                            }
                            else
                            {
                                err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, e2, $"PortfolioWindow.POPULATE3");
                            }
                            MTError.AddError(err);
                        }
                    }
                }
            }
        }

        #endregion

        #region Implements IColorSchemeWin

        public void SetColorScheme(string colorSchemeID) => QuoteGrid.SetColorScheme(colorSchemeID);

        #endregion
    }
}
