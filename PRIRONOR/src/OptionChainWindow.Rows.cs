/*
 * Rebuilds and sizes the three grids of an option chain window and sets up its status bar.
 * _populateRows clears a grid down to its first row, adds one row per contract for each side group
 * with a header node per group and a trailing filler row, then brings back the saved collapsed
 * nodes and the earlier selection. CustomGridResize queues _customGridResize, which spreads the
 * free width over the resizable columns and hands the resulting view to the opposite side grid.
 * One-shot ignore flags stop that grid's repopulate from sending a resize back. SetColorScheme
 * supplies the back colour that _populateRows gives to in-the-money rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.Drawing;

namespace PRIRONOR {
  public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject {
    #region Initialization

    /// <summary>
    /// Returns false when the window is closed, the grid is null, the grid refuses population or it
    /// has no symbol column. Otherwise it returns true, even when errors inside were caught and
    /// logged. SymbolGroupList may be null, which builds an empty grid holding only the filler row.
    /// </summary>
    private bool _populateRows(BaseQuoteGridUC gridUC, List<OptionChainStrategy.SideGroup> SymbolGroupList, SubtotalPositionEnum? newSubtotalPosition = null, bool collapseMost = false) {
      if ((IsClosed) || (gridUC == null)) return (false);
      if (!gridUC.CanPopulateRows)
        return (false);
      if (gridUC.colSymbol == null)
        return (false);
      #region Copy the side/strike groups
      // The groups are copied into a new list so the loops below and the closing log are
      // unaffected if the caller changes its list during the rebuild.
      List<OptionChainStrategy.SideGroup> tmpSymbolGroupList;
      tmpSymbolGroupList = null;
      if (SymbolGroupList == null)
        tmpSymbolGroupList = new List<OptionChainStrategy.SideGroup>();
      else
        tmpSymbolGroupList = new List<OptionChainStrategy.SideGroup>(SymbolGroupList);
      #endregion

      // The grid's CellUpdateLock is held for the whole rebuild, so any code taking the same lock
      // waits until the rows have been removed and re-added.
      lock (gridUC.Grid.CellUpdateLock) {
        #region Log populate start
        if (MTLogging.Level(GROUP_COUNTER_INC)) {
          string symList = String.Join(", ", (from O in tmpSymbolGroupList
                                              select O.Header).ToList());

          string o = null;
          if (CurrentChainStrategy == null)
            o = "null";
          else
            o = CurrentChainStrategy.ToString();

          System.Diagnostics.Trace.WriteLine(String.Format("OptionChainWindow - POPULATE started. Symbol={0}, WinID={1}, Count={2}: Symbols: {3} OPTStrategy: {4}", StrSymbol, WinID, tmpSymbolGroupList.Count, symList, o));
        }
        #endregion
        #region Suspsend FlexGrid Update Events
        // Layout and grid painting stay suspended until the finally block, which ends them
        // whatever path is taken.
        SuspendLayout();
        gridUC.Grid.BeginUpdate();
        Dictionary<string, QuoteRowManager> qrmDict = null;
        #endregion
        #region Try to populate
        try {
          #region Initialize vars
          // The selected rows' ItemIDs are captured before the rows are cleared. Each ItemID joins
          // a row index and a symbol, so a later match means the same symbol sits at the same
          // position.
          int InitSelTopIndex = gridUC.Grid.Selection.TopRow,
              InitSelBottomIndex = gridUC.Grid.Selection.BottomRow;
          string InitSelTopItemID = null, InitSelBottomItemID = null;
          if ((InitSelTopIndex > 0) && (gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)) {
            InitSelTopItemID = (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
          }
          if ((InitSelBottomIndex > 0) && (gridUC.Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager)) {
            InitSelBottomItemID = (gridUC.Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
          }

          // Existing row managers are gathered and detached from their rows. GetQRM is handed this
          // dictionary for each new row, and whatever is left in it is disposed in the finally
          // block.
          gridUC.GetAllQRMs(out qrmDict);
          if (qrmDict == null)
            qrmDict = new Dictionary<string, QuoteRowManager>();
          foreach (KeyValuePair<String, QuoteRowManager> o in qrmDict)
            o.Value.Row = null;
          #endregion
          // Truncates the grid to its first row, dropping every contract, header and filler row
          // from the last populate.
          gridUC.Grid.Rows.Count = 1;
          scrollCollapsedRows = 0;
          #region Apply Groups
          int labelColIdx = gridUC.colSymbol.Index;
          int rIdx = 1, fnRowIdx = 0, nColCount = 1;
          int curGrpSize = 0;
          Row r = null;
          Node gNode = null;

          foreach (OptionChainStrategy.SideGroup sg in tmpSymbolGroupList) {
            #region Iterate options the given group
            // Despite its name, nColCount holds the row count before this group's contracts are
            // added, which is the index of the group's first row. An above-data header is inserted
            // at that index.
            nColCount = gridUC.Grid.Rows.Count;
            curGrpSize = 0;
            foreach (MTSymbolContract toPa in sg.Options) {
              if (IsClosed) return (false);
              try {
                r = gridUC.Grid.Rows.Add();

                // A null contract still gets a blank row and still counts toward the group size.
                if (toPa != null) {
                  r[labelColIdx] = toPa.GetSystemSymbol();

                  // The PortItem ID is the new row's index, two colons, then the system symbol, so
                  // row 5 and row 8 holding the same contract get different IDs.
                  QuoteRowManager qrm = gridUC.GetQRM(qrmDict, r, new PortItem(toPa.GetSystemSymbol(), String.Format("{0}::{1}", r.Index, toPa.GetSystemSymbol())));
                  r.UserData = qrm;

                  // Contracts in the money take the alternate style, whose back colour
                  // SetColorScheme sets from the scheme's in-the-money colour.
                  if (CurrentChain.IsInTheMoney(toPa))
                    r.Style = gridUC.Grid.StyleAlternate;
                }
                rIdx++;
              }
              catch (Exception ex) {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(e);
              }
              // The counter rises even when adding the row threw, so a group whose rows all failed
              // still gets a header.
              curGrpSize++;
            }
            #endregion
            #region Add the group header row after each group
            if (curGrpSize > 0) {
              try {
                // With AboveData the header node goes in before the group's first contract row.
                // Otherwise it is appended after the group's last row.
                if (gridUC.Grid.SubtotalPosition == SubtotalPositionEnum.AboveData) {
                  gNode = gridUC.Grid.Rows.InsertNode(nColCount, 0);
                  r = gNode.Row;
                }
                else {
                  gNode = gridUC.Grid.Rows.AddNode(0);
                  r = gNode.Row;
                }
                // fnRowIdx counts the headers added so far, so collapseMost collapses every group
                // except the first.
                fnRowIdx++;
                if ((fnRowIdx > 1) && collapseMost)
                  gNode.Collapsed = true;
                r.AllowMerging = true;
                // The header text goes into the first visible column that is not the tree column,
                // and the loop stops there.
                for (int ch = 0; ch < gridUC.Grid.Cols.Count; ch++) {
                  if ((!gridUC.Grid.Cols[ch].Visible) || (ch == gridUC.Grid.Tree.Column))
                    continue;
                  r[ch] = sg.Header;
                  break;
                }

                r.Style = gridUC.Grid.StyleFixed;
                FormatNodeRow(gridUC.Grid, r);
                rIdx++;
              }
              catch (Exception ex) {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(e);
              }
            }
            #endregion
          }
          #endregion
          #region Add a blank filler row
          // A filler row in the EmptyArea style always ends the grid, even when there are no
          // groups.
          r = gridUC.Grid.Rows.Add();
          r.Style = gridUC.Grid.Styles.EmptyArea;
          r.StyleFixed = gridUC.Grid.Styles.EmptyArea;
          #endregion
          #region Update row with initial values
          // The grid's rows get their initial values here, after the contract rows exist and
          // before the collapsed state and selection are restored.
          gridUC.UpdateRowAsync();
          gridUC.UpdateRow(null);
          #endregion
          #region Collapse to begin with
          // With collapseMost the collapsed state just created is saved. Otherwise saved states
          // are applied by node index, but only when the chain symbol and chain type match those
          // of the save.
          if (collapseMost) {
            SaveCollapsed(gridUC.Grid);
          }
          else {
            string hash = string.Format("{0}:{1}", CurrentChainStrategy?.Chain?.Symbol, CurrentChainStrategy?.ChainType);
            if ((gridUC.Grid.Nodes != null)
              && (_savedCollapsedNodes != null)
              && (lastSavedCollpasedNodesHash == hash)) {

              // inRowCollapse is raised while the saved states are applied and then set back to
              // its prior value.
              bool tmpinRowCollapse = inRowCollapse;
              inRowCollapse = true;
              for (int n = 0; n < gridUC.Grid.Nodes.Length; n++) {
                if (_savedCollapsedNodes.TryGetValue(n, out bool collValue)) {
                  if (collValue) {
                    gridUC.Grid.Nodes[n].Collapsed = true;
                    CellRange cr = gridUC.Grid.Nodes[n].GetCellRange();
                    // Each collapsed node adds its row span to scrollCollapsedRows. A node
                    // covering rows 4 to 9 adds 5, and UpdateScrollBar later reads this total.
                    scrollCollapsedRows += Math.Abs(cr.r1 - cr.r2);
                  }
                }
              }
              inRowCollapse = tmpinRowCollapse;
            }
          }
          #endregion

          if (IsClosed) return (false);
          #region Recall selection
          // A captured index is kept only if it is still a data row holding a row manager whose
          // ItemID equals the one captured before clearing. Otherwise it becomes -1.
          if (!((InitSelTopIndex >= gridUC.Grid.Rows.Fixed) && (InitSelTopIndex < gridUC.Grid.Rows.Count) && (gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager))
            || (InitSelTopItemID != (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID)) {
            InitSelTopIndex = -1;
          }
          if (!((InitSelBottomIndex >= gridUC.Grid.Rows.Fixed) && (InitSelBottomIndex < gridUC.Grid.Rows.Count) && (gridUC.Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager))
            || (InitSelBottomItemID != (gridUC.Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID)) {
            InitSelBottomIndex = -1;
          }
          // In absolute mode the captured ItemIDs are searched across all rows. FirstOrDefault
          // yields 0 when none matches, and 0 does not count as a selection below.
          if ((gridUC.RestoreSelectionAbsolute) && (InitSelTopIndex <= 0) && (InitSelBottomIndex <= 0)) {
            InitSelTopIndex = (from Row r1 in gridUC.Grid.Rows.Cast<Row>()
                               where ((r1.UserData is QuoteRowManager) && ((r1.UserData as QuoteRowManager).GridSymbol.ItemID == InitSelTopItemID))
                               select r1.Index).FirstOrDefault();
            InitSelBottomIndex = (from Row r1 in gridUC.Grid.Rows.Cast<Row>()
                                  where ((r1.UserData is QuoteRowManager) && ((r1.UserData as QuoteRowManager).GridSymbol.ItemID == InitSelBottomItemID))
                                  select r1.Index).FirstOrDefault();
          }
          InitSelTopItemID = InitSelBottomItemID = null;
          gridUC.RestoreSelectionAbsolute = false;
          #endregion
          // When only one end survived, it is used for both ends. A top of 7 with a bottom of -1
          // selects row 7 alone.
          if ((InitSelTopIndex > 0) || (InitSelBottomIndex > 0)) {
            #region Update Selection Indexes
            if (InitSelTopIndex < 0)
              InitSelTopIndex = InitSelBottomIndex;
            else if (InitSelBottomIndex < 0)
              InitSelBottomIndex = InitSelTopIndex;
            // Selection is applied in a posted UI action, which first checks whether the window
            // has closed or been disposed in the meantime.
            UIPost(a => {
              if ((IsClosed) || (IsDisposed)) return;
              #region Update Selection Indexes & Linked Symbols
              if (gridUC.Grid.Rows.Count > gridUC.Grid.Rows.Fixed) {
                // Both indexes are clamped to the data rows. With 10 rows, 1 of them fixed, a
                // stored index of 15 becomes 9 and 0 becomes 1.
                InitSelTopIndex = Math.Max(gridUC.Grid.Rows.Fixed, Math.Min(InitSelTopIndex, gridUC.Grid.Rows.Count - 1));
                InitSelBottomIndex = Math.Max(gridUC.Grid.Rows.Fixed, Math.Min(InitSelBottomIndex, gridUC.Grid.Rows.Count - 1));
                // InForcedRowSelect is true only while the selection is set from code.
                gridUC.InForcedRowSelect = true;
                gridUC.Grid.Row = InitSelTopIndex;
                gridUC.Grid.RowSel = InitSelBottomIndex;
                gridUC.InForcedRowSelect = false;

                // When a reset is pending and the window has a link colour, the top selected
                // symbol row's symbol is sent to that link group. The flag is cleared whether or
                // not a symbol was sent.
                if (gridUC.ResetLinkedSymbol && (SymbolLinkColor != MTLinkColor.None)) {
                  if ((gridUC.IsSymbolRow(gridUC.Grid.Rows[InitSelTopIndex])) && (gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager))
                    MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).mtSymbol, null);
                }
                gridUC.ResetLinkedSymbol = false;
              }
              #endregion
            });
            #endregion
          }
          else {
            #region Reset Linked Symbols
            UIPost(a => {
              if ((IsClosed) || (IsDisposed)) return;
              try {
                if (gridUC.ResetLinkedSymbol && (SymbolLinkColor != MTLinkColor.None)) {
                  if ((gridUC.IsSymbolRow(gridUC.Grid.Rows[gridUC.Grid.Row])) && (gridUC.Grid.Rows[gridUC.Grid.Row].UserData is QuoteRowManager))
                    MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, (gridUC.Grid.Rows[gridUC.Grid.Row].UserData as QuoteRowManager).mtSymbol, null);
                }
                gridUC.ResetLinkedSymbol = false;
              }
              catch (Exception e1) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, e1, "OptionChainWindow.POPULATE1");
              }
            });
            #endregion
          }
        }
        catch (Exception e) {
          MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, e, "OptionChainWindow.POPULATE2 Grid=" + gridUC.Name);
        }
        finally {
          // Leftover row managers were not reused by GetQRM, so they are logged and disposed here.
          // Updates and layout then resume, and the symbol column is resized.
          try {
            gridUC.LogQRMs(qrmDict, "DISPOSING");
            gridUC.DisposeQRMs(qrmDict);
            gridUC.Grid.EndUpdate();
            ResumeLayout();
            gridUC.ResizeColumn(gridUC.colSymbol.Index);
            // DateTime.MinValue makes the last row sort read as the oldest possible time.
            gridUC.LastUpdateRowSort = DateTime.MinValue;
            if (MTLogging.Level(GROUP_COUNTER_INC))
              System.Diagnostics.Trace.WriteLine(String.Format("OptionChainWindow - POPULATE ENDED Grid={0} for {1} UnderlyingPrice={2}, symbols: {3}", gridUC.Name, tmpSymbolGroupList.Count, CurrentChain?.UnderlyingPrice, tmpSymbolGroupList.Count));
          }
          catch (Exception e1) {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, e1, "OptionChainWindow.POPULATE3");
          }

          // UpdateScrollBar runs outside the inner try, after the collapsed row total has been
          // rebuilt.
          UpdateScrollBar();
        }
        #endregion
        return (true);
      }
    }
    /// <summary>
    /// The item starts checked from the left grid's AutoSizeColumns flag. A click toggles that flag
    /// on the left grid's current view.
    /// </summary>
    protected void _populateColumnMenu(ContextMenuStrip menu) {
      var menuItem = new ToolStripMenuItem("Auto-Size Columns");
      menuItem.Checked = (LeftGridUC.CurrentView.Flags & ColViewFlags.AutoSizeColumns) > 0;
      menuItem.Click += delegate (System.Object o, System.EventArgs e1) {
        if (LeftGridUC.CurrentView == null)
          return;
        menuItem.Checked = !menuItem.Checked;
        if (menuItem.Checked)
          LeftGridUC.CurrentView.Flags |= ColViewFlags.AutoSizeColumns;
        else
          LeftGridUC.CurrentView.Flags &= ~ColViewFlags.AutoSizeColumns;
      };
      menuItem.Enabled = true;
      menu.Items.Add(menuItem);
    }

    #region Custom Grid Resizing
    /// <summary>
    /// Does nothing when auto-size is off or ignoreColumn is -1. Otherwise it hands the work to the
    /// grid's own delayed action through ActionDelayedRestart.
    /// </summary>
    protected void CustomGridResize(BaseQuoteGridUC gridUC, int ignoreColumn) {
      if ((gridUC.CurrentView.Flags & ColViewFlags.AutoSizeColumns) == 0)
        return;
      if (ignoreColumn == -1)
        return;
      // A grid whose name is not listed shares the left grid's delayed action.
      MTDelayedAction action = (gridUC.Grid.Name) switch {
        ("LeftGrid") => (DelayedActionResizeL),
        ("CenterGrid") => (DelayedActionResizeC),
        ("RightGrid") => (DelayedActionResizeR),
        _ => (DelayedActionResizeL),
      };
      // The grid and index are copied into locals that the delayed closure captures.
      int localIgnoreCol = ignoreColumn;
      BaseQuoteGridUC localGridUC = gridUC;

      action.ActionDelayedRestart(() => {
        _customGridResize(localGridUC, localIgnoreCol);
      });

    }

    /// <summary>
    /// ignoreColumn: if &lt;0; Grid can control positions, if &gt;=0 then columns left of this index cannot be changed
    /// </summary>
    protected void _customGridResize(BaseQuoteGridUC gridUC, int ignoreColumn) {
      try {
        var grid = gridUC.Grid;
        int maxCol = grid.Cols.Count - 1;
        if (!(maxCol > 0))
          return;
        #region Handle reset counter
        // IgnoreLeftCustResize and IgnoreRightCustResize are set further down when this method
        // pushes a view to the other side grid. Each skips exactly one resize on that side and is
        // then cleared, so the two grids do not keep resizing each other.
        var isLeft = (object)gridUC == (object)LeftGridUC;
        if (isLeft && IgnoreLeftCustResize) {
          IgnoreLeftCustResize = false;
          return;
        }
        // The center grid has its own sizing in ResizeCenter and skips the proportional resize.
        if ((object)gridUC == (object)CenterGridUC) {
          ResizeCenter();
          return;
        }
        if ((isLeft == false) && IgnoreRightCustResize) {
          IgnoreRightCustResize = false;
          return;
        }
        #endregion
        var rowCount = grid.Rows.Count;
        // Grids with more than 1200 rows are never resized here.
        if (rowCount > 1200)
          return;
        // From 801 to 1200 rows, the grid width in steps of 15 pixels and the column count are
        // stored in Tag, and a repeat with the same values is skipped. Width 900 with 12 columns
        // gives 60:12, and width 905 also gives 60:12, so that call is skipped.
        if (rowCount > 800) {
          var signature = $"{grid.Width / 15}:{grid.Cols.Count}";
          if ((grid.Tag is string s) && (s == signature))
            return;
          grid.Tag = signature;
        }
        // maxCol is the last column's index and both loops stop before it, so an ignoreColumn of
        // maxCol-1 protects nothing and becomes -1.
        if (ignoreColumn == (maxCol - 1))
          ignoreColumn = -1;
        #region Resize
        // Auto-resizing columns are fitted to their content, and they and the columns up to
        // ignoreColumn keep their widths. Those widths are taken from the scrollable width,
        // leaving steeringWt to be shared. The other columns' current widths are summed in
        // resizeWt.
        var colWt = new int[maxCol];
        int steeringWt = grid.ScrollableRectangle.Width;
        int resizeWt = 0;
        for (int c = 0; c < maxCol; c++) {
          if ((!grid.Cols[c].Visible) || (c < grid.Cols.Fixed))
            continue;
          if (AllColumns[grid.Cols[c].Name] is MTColumn mtCol && mtCol.AllowAutoResizing) {
            gridUC.ResizeColumn(c);
            steeringWt -= grid.Cols[c].Width;
            continue;
          }
          if (c <= ignoreColumn) {
            steeringWt -= grid.Cols[c].Width;
            continue;
          }
          colWt[c] = grid.Cols[c].Width;
          resizeWt += colWt[c];
        }
        // Nothing is resized when no width is left to share or no column can take a share.
        if ((steeringWt > 0) && (resizeWt > 0)) {
          for (int c = grid.Cols.Fixed; c < maxCol; c++) {
            if (!(grid.Cols[c].IsVisible && ((AllColumns[grid.Cols[c].Name] is MTColumn mtCol) && !mtCol.AllowAutoResizing)))
              continue;
            int colWidth = 0;
            if (c <= ignoreColumn) {
              colWidth = grid.Cols[c].Width;
            }
            else {
              // Each column's share follows its old width. With widths 100 and 50, resizeWt 150
              // and steeringWt 300, the new widths are 200 and 100.
              colWidth = (int)(((decimal)colWt[c] / (decimal)resizeWt) * steeringWt);
              // Each share is floored at the GROUP_COUNTER_INC constant.
              colWidth = Math.Max(GROUP_COUNTER_INC, colWidth);
            }

            gridUC.ResizeColumnW(c, colWidth);
          }
        }
        gridUC.SaveView();
        #endregion
        // An ignoreColumn of -2 saves the view without passing it to the other side grid.
        if (ignoreColumn != -2) {
          inCurrentViewChanged = true;
          try {
            if (isLeft) {
              IgnoreRightCustResize = true;
              // The other side gets this view, mirrored when MirrorView is set, and is repopulated
              // with inCurrentViewChanged raised. The finally block lowers it again.
              RightGridUC.CurrentView = MirrorView ? gridUC.CurrentView.Mirror() : gridUC.CurrentView;
              RightGridUC.RepopulateEverything();
            }
            else {
              IgnoreLeftCustResize = true;
              LeftGridUC.CurrentView = MirrorView ? gridUC.CurrentView.Mirror() : gridUC.CurrentView;
              LeftGridUC.RepopulateEverything();
            }
          }
          finally {
            inCurrentViewChanged = false;
          }
        }
      }
      catch (Exception e) {
        // Errors are added with Shutdown and Log only while the window is open and the application
        // is not shutting down.
        MTErrorObj.Actions action = MTErrorObj.Actions.None;
        if (!(IsClosed || MTSettings.CurrentApp.InShutdown))
          action |= MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log;
        MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, action, null, null, e);
        MTError.AddError(error);
      }
    }
    #endregion
    #endregion

    #region Color Scheme
    /// <summary>
    /// The scheme goes to all three grids. When the left grid's scheme defines an in-the-money
    /// colour, that colour becomes the alternate-style back colour of both side grids but not the
    /// center grid.
    /// </summary>
    public void SetColorScheme(string colorSchemeID) {
      LeftGridUC.SetColorScheme(colorSchemeID);
      RightGridUC.SetColorScheme(colorSchemeID);
      CenterGridUC.SetColorScheme(colorSchemeID);

      if (LeftGrid.CurrentColorScheme.OptionChainInTheMoney != Color.Empty) {
        LeftGrid.StyleAlternate.BackColor = LeftGrid.CurrentColorScheme.OptionChainInTheMoney;
        RightGrid.StyleAlternate.BackColor = LeftGrid.CurrentColorScheme.OptionChainInTheMoney;
      }
    }
    #endregion

    #region Misc
    /// <summary>
    /// Left-aligns the cells of a group header row, skipping hidden columns and columns not found
    /// in AllColumns.
    /// </summary>
    void FormatNodeRow(BaseGrid grid, Row row) {
      int rn = row.Index;
      CellRange cr;
      CellStyle style;

      foreach (Column col in grid.Cols) {
        if (!col.Visible)
          continue;
        MTColumn mtCol = AllColumns[col.Name];
        if (mtCol == null)
          continue;

        cr = grid.GetCellRange(rn, col.Index);
        // StyleNew gives each cell in the range its own style, so this alignment leaves other rows
        // unchanged.
        style = cr.StyleNew;
        style.TextAlign = TextAlignEnum.LeftCenter;
      }
    }
    #endregion

    /// <summary>
    /// Builds the status bar's L1 label, the streamer status LED picture and the clickable status
    /// text button, in that order in the left pane.
    /// </summary>
    private void SetupStatusBar() {
      StreamerLED = new StatusLED();
      StreamerLED.CanvasSize = 16;
      StreamerLED.ImageSize = 13;
      LEDUpdater = new LEDStreamerUpdater();
      // The updater uses as many levels as the LED can display.
      LEDUpdater.NumLevels = StreamerLED.NumLevels;
      StatusBar.LeftPaneItems.Add(new C1.Win.C1Ribbon.RibbonLabel("L1: "));
      LEDPicStatus = new PictureBox();
      LEDPicStatus.Size = new System.Drawing.Size(16, 16);
      LEDPicStatus.Location = new System.Drawing.Point(0, 0);

      LEDHost = new RibPanelHost();
      LEDHost.Add(LEDPicStatus);
      StatusBar.LeftPaneItems.Add(LEDHost);

      LEDPicRibbon = new PictureBox();
      LEDPicRibbon.Size = new System.Drawing.Size(16, 16);
      LEDPicRibbon.Location = new System.Drawing.Point(0, 0);

      ribStatusText = new RibbonButton();
      ribStatusText.Name = "ribStatusText";
      ribStatusText.Click += RibStatusText_Click;
      StatusBar.LeftPaneItems.Add(ribStatusText);
    }
  }
}
