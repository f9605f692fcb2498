/*
 * Paints cells and handles mouse input for a quote grid whose data rows carry a QuoteRowManager in
 * their UserData. OwnerDrawCell_Trans picks a style or rewrites the text for each named column,
 * and for trade transaction rows it decides by fill status and buy or sell side. Its return value
 * tells the caller whether the cell was handled (true) or needs default drawing (false).
 * Grid_BeforeMouseDown records the pressed row, tree hits and header presses, marks clicks on news
 * or alert images as cancelled, and sets the drag-drop row bounds. Grid_MouseUp reads that state
 * to sort, dispatch image clicks or link the symbol, then clears it. While mouseDown_Cancel is
 * set, Grid_BeforeSelChange and Grid_BeforeScroll cancel selection changes and scrolling.
 */
using C1.Win.C1FlexGrid;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Util=PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Base user control for a grid with quotes.
    /// </summary>
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        /// <summary>
        /// Override to allow support of Custom Display Events for custom symbol columns.
        /// Returns true if painting has been done or false if default processing should take place.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool OwnerDrawCell_Trans(object sender, OwnerDrawCellEventArgs e)
        {
            // The row manager is read before the fixed-row test, and `as` yields null for any row
            // whose UserData is not a QuoteRowManager.
            QuoteRowManager qrm = (Grid.Rows[e.Row].UserData as QuoteRowManager);

            // Header rows and rows without a row manager are never custom painted here; only
            // ICustGridRowDisplay rows outside the fixed columns are touched.
            if (e.Row < Grid.Rows.Fixed || qrm == null)
            {
                // Such rows take the row's own style for the cell and are reported as handled; all
                // other cells in this branch go to default drawing.
                if (e.Col >= Grid.Cols.Fixed && (Grid.Rows[e.Row].UserData is ICustGridRowDisplay))
                {
                    e.Style = Grid.Rows[e.Row].Style;
                    return true;
                }
                return false;
            }


            Margins margins;
            Font font;
            Color foreColor;

            // Column names not listed in this switch fall through to the final return and are
            // reported as handled with their style unchanged.
            switch (Grid.Cols[e.Col].Name)
            {
                case "SYMBOL":              /// Draws a symbol with a picture on the left (if the picture is available).
                    // The flag is cleared before the rebuild, so each request triggers a single
                    // image update even if this cell is painted again right away.
                    if (qrm.NeedUpdateRowImage)
                    {
                        qrm.NeedUpdateRowImage = false;
                        qrm.UpdateRowImage(null, null, true);
                    }
                    // Background and border go first so the image and text below are painted on
                    // top of them.
                    if (e.Graphics != null)
                        e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);

                    margins = e.Style.GetMargins();
                    font = e.Style.GetFont();
                    foreColor = e.Style.GetForeColor();
            
                    // During measuring, a 5-pixel-high bitmap stands in for the content so the
                    // grid widens the column to fit image plus text, e.g. LeftImageWidth 16, left
                    // margin 2 and text 40 wide give a 58-pixel bitmap.
                    if (e.Measuring)
                    {
                        e.Image = new Bitmap(LeftImageWidth + margins.Left + (int)e.Text.Measure(font).Width, 5);       // we use image to force column width increase,  width of bitmap is image width + cell text length; height of bitmap is space between first and second row.
                        e.Text = null;  // we want actual cell text only after e.Graphics.DrawString(), not while measuring.
                        return true;
                    }
                    if (e.Graphics != null)
                    {
                        // The row counts as selected when the selection covers it at the
                        // selection's first column; the image is then drawn with the style's back
                        // and fore colors so it matches the highlight.
                        if (Grid.Selection.IsValid && Grid.Selection.Contains(e.Row, Grid.Selection.c1))
                            qrm.CellImage.DrawImage(e.Graphics, e.Bounds, e.Style.GetBackColor(), foreColor);
                        else
                            qrm.CellImage.DrawImage(e.Graphics, e.Bounds);

                        // after the image is drawn, we use the area for image for text (e.Bounds-LeftImageWidth) to draw string.
                        Rectangle textBounds = new Rectangle(e.Bounds.X + LeftImageWidth + margins.Left, e.Bounds.Y + margins.Top,e.Bounds.Width - LeftImageWidth - margins.Left - margins.Right, e.Bounds.Height - margins.Top - margins.Bottom);
                        // The old clip is saved and restored so the narrower text clip does not
                        // carry over to later cells painted with the same Graphics.
                        RectangleF clip = e.Graphics.ClipBounds;
                        e.Graphics.SetClip(textBounds);
                        e.Graphics.DrawString(e.Text, font, Paintbox.SolidBrush(foreColor), textBounds.X, textBounds.Y);
                        e.Graphics.SetClip(clip);
                    }
                    return true;
                // For price and volume columns, a transaction row whose status has neither the
                // Filled nor any AllCanceled bit is reported as handled without drawing; filled or
                // cancelled transactions and plain symbols fall back to default drawing.
                case "BID":
                case "ASK":
                case "LAST":
                case "MIDPOINT":
                case "CHANGE":
                case "CHANGEPT":
                case "LOW":
                case "HIGH":
                case "VOLUME":
                    if (qrm.GridSymbol is MTTradeTransaction)
                    {
                        if (((qrm.GridSymbol as MTTradeTransaction).StatusID & (OrderStatus.Filled | OrderStatus.AllCanceled)) == 0) return true;
                    }
                    return false;
                // Filled or cancelled transactions get fill styles by side; other transactions get
                // value styles only when IsComplete, with the highlight variant when the row is
                // selected and full-row highlight is on; this case always reports the cell as
                // handled.
                case "STATUS":              /// Draws the status of a trade transaction with the color depending on what that is.
                    if (qrm.GridSymbol is MTTradeTransaction)
                    {
                        MTTradeTransaction tt = qrm.GridSymbol as MTTradeTransaction;
                        if (tt != null)
                        {
                            // A bitwise test: any overlap between StatusID and the Filled or
                            // AllCanceled bits makes the result positive.
                            if ((tt.StatusID & (OrderStatus.Filled | OrderStatus.AllCanceled)) > 0)
                            {
                                // A transaction that is neither buy nor sell keeps the style it
                                // came with.
                                if (tt.IsBuy)
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StylePositiveFillBold : Grid.StylePositiveFill;
                                else if (tt.IsSell)
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleNegativeFillBold : Grid.StyleNegativeFill;
                            }
                            else if (tt.IsComplete)
                            {
                                if (tt.IsBuy)
                                {
                                    if (Grid.Selection.ContainsRow(e.Row) && Grid.HighlightFullRow)
                                    {
                                        e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StylePositiveHighlightValueBold : Grid.StylePositiveHighlightValue;
                                    }
                                    else
                                    {
                                        e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.stylePositiveValueBold : Grid.stylePositiveValue;
                                    }
                                }
                                else if (tt.IsSell)
                                {
                                    if (Grid.Selection.ContainsRow(e.Row) && Grid.HighlightFullRow)
                                    {
                                        e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleNegativeHighlightValueBold : Grid.StyleNegativeHighlightValue;
                                    }
                                    else
                                    {
                                        e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.styleNegativeValueBold : Grid.styleNegativeValue;
                                    }
                                }
                            }
                        }
                    }   // end "if (qrm.GridSymbol is MTTradeTransaction)"
                    return true;

                // Unlike STATUS, these columns are colored by side for every transaction, whatever
                // its status.
                case "ACTION":
                case "FILLS": /// Works like case STATUS only for Actions and Fills
                    /// In trade window Action/Fills column include the direction (B/S)
                    if (qrm.GridSymbol is MTTradeTransaction)
                    {
                        MTTradeTransaction tt = qrm.GridSymbol as MTTradeTransaction;
                        if (tt != null)
                        {
                            if (tt.IsBuy)
                            {
                                if (Grid.Selection.ContainsRow(e.Row) && Grid.HighlightFullRow)
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StylePositiveHighlightValueBold : Grid.StylePositiveHighlightValue;
                                else
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.stylePositiveValueBold : Grid.stylePositiveValue;
                            }
                            else if (tt.IsSell)
                            {
                                if (Grid.Selection.ContainsRow(e.Row) && Grid.HighlightFullRow)
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleNegativeHighlightValueBold : Grid.StyleNegativeHighlightValue;
                                else
                                    e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.styleNegativeValueBold : Grid.styleNegativeValue;
                            }
                        }
                    }
                    return true;
                                         /// Works like case STATUS only for Value.
                case "VALUE":
                    // Transactions that are not yet filled or cancelled, or that are complete, are
                    // returned as-is; only other transactions and plain symbol rows reach the
                    // coloring below.
                    if (qrm.GridSymbol is MTTradeTransaction)
                    {
                        if (((qrm.GridSymbol as MTTradeTransaction).StatusID & (OrderStatus.Filled | OrderStatus.AllCanceled)) == 0 ||
                            (qrm.GridSymbol as MTTradeTransaction).IsComplete) return true;
                    }
                    
                    // Blank or whitespace text is shown as a dash and nothing more is done to the
                    // cell.
                    if (string.IsNullOrWhiteSpace(e.Text))
                    {
                        e.Text = "-";
                        return true;
                    }
                    
                    // This code is after the "if (GridSymbol is MTTradeTransaction) return true" piece so it does not format valuable trade transform cells.

                    if(qrm != null)
                    {
                        // The cell text is parsed in the current thread culture and compared with
                        // the cost; a cost of 0 leaves the style unchanged. With cost 100, a value
                        // of 95 or exactly 100 gets the low style, because the <= test runs first,
                        // and 101 gets the high style.
                        double cost=qrm.GridSymbol.GetCost(qrm.SymbolData);
                        double value = e.Text.TryParse(0,Thread.CurrentThread.CurrentCulture);
                        if(cost!=0.0 && value <= cost)
                        {
                            e.Style=IsBoldColumn(Grid.Cols[e.Col])?Grid.StyleLastLoBold:Grid.StyleLastLo;
                        }
                        else if(cost!=0.0 && value >= cost)
                        {
                            e.Style=IsBoldColumn(Grid.Cols[e.Col])?Grid.StyleLastHiBold:Grid.StyleLastHi;
                        }
                    }
                    
                    // On a crypto site the value is drawn here with digits aligned; fiat-quoted
                    // symbols are reformatted first with the integer format in the application
                    // culture.
                    if ((MTParent as TradeWindowBase)?.IsCryptoSite ?? false)
                    {
                        // This reparse takes no culture argument, while the result is formatted
                        // with MiscUtil.AppCulture.
                        if (qrm.mtSymbol.Symbol.IsFiatQuoteCurrency())
                            e.Text = e.Text.TryParse(0).ToString(MTSettings.IntegerFormat,MiscUtil.AppCulture);
                        e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);
                        (Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e, 7);
                    }
                    
                    return true;
                case "QUANTITY":
                    if (qrm.GridSymbol is MTTradeTransaction)
                    {
                        var tt = qrm.GridSymbol as MTTradeTransaction;
                        if (tt != null)
                        {
                            // The display size is added after the quantity in parentheses, e.g.
                            // "500" with a display size of 100 becomes "500 (100)" in whatever
                            // digits the chosen format gives.
                            if (tt.DisplaySize > 0)
                            {
                                // Crypto symbols use the crypto quantity format so fractional
                                // sizes are not cut off by the regular quantity format.
                                string format = qrm.SymbolData.IsCryptoCurrency
                                    ? MTTradeManager.CRYPTOQTY_FORMAT
                                    : MTTradeManager.QTY_FORMAT;
                                e.Text = $"{e.Text} ({tt.DisplaySize.ToString(format, MiscUtil.AppCulture)})";
                            }
                        }
                    }
                    return true;

                // These columns are always drawn by the grid's default processing.
                case "IMB_SIDE":
                case "IMB_EXCHANGE":
                case "SEPARATOR":
                    return false;

            }
            return true;
        }

        /// <summary>
        /// Draws text in a transparent clip region.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="foreColor"></param>
        public virtual void DrawCellText(OwnerDrawCellEventArgs e, Color foreColor)
        {
            // Paints only the cell text, using the caller's color, inside the cell minus its
            // margins. During measuring it sizes the column with a bitmap, the same way the SYMBOL
            // column does but without image width.
            Font font = e.Style.GetFont();
            Margins margins = e.Style.GetMargins();
            if (e.Measuring)
            {
                e.Image = new Bitmap(margins.Left + (int)e.Text.Measure(font).Width, 5);
                e.Text = null;
                return;
            }
            // The top edge sits one pixel above the top margin but never above the cell's top,
            // e.g. margin 2 gives an offset of 1 and margin 0 gives 0.
            var r = new Rectangle(e.Bounds.X + margins.Left, e.Bounds.Y + Math.Max(0, margins.Top-1),       // vertical cell alignment bugfix
                e.Bounds.Width - margins.Left - margins.Right, e.Bounds.Height - margins.Top - margins.Bottom);
            if (e.Graphics != null)
            {
                // we only need the text
                RectangleF clip = e.Graphics.ClipBounds;
                e.Graphics.SetClip(r);
                StringFormat format=null;
                // DrawString at a point aligns horizontally around the X coordinate, so X is moved
                // to the middle for centered text and to the right edge for Far alignment. Left
                // alignments keep a null format and draw from the left edge. The vertical part of
                // TextAlign is not applied; text is always drawn from the rectangle's top.
                switch (e.Style.TextAlign)
                {
                    case TextAlignEnum.CenterCenter:
                    case TextAlignEnum.CenterTop:
                    case TextAlignEnum.CenterBottom:
                        format = new StringFormat();
                        format.Alignment = StringAlignment.Center;      // center adjust.
                        r.X += r.Width / 2;
                        break;
                    case TextAlignEnum.RightBottom:
                    case TextAlignEnum.RightCenter:
                    case TextAlignEnum.RightTop:
                        format = new StringFormat();
                        format.Alignment = StringAlignment.Far;
                        r.X += r.Width;
                        break;
                }
                e.Graphics.DrawString(e.Text, font, Paintbox.SolidBrush(foreColor), r.X, r.Y, format);
                e.Graphics.SetClip(clip);
            }
        }

        /// <summary>
        /// Cached cell and tick images are reset and the news bulb cache is dropped so the old
        /// scheme's colors are not reused; any failure is logged at medium severity and not
        /// rethrown.
        /// </summary>
        private void                                                                            /// Event handler executed when color scheme is changed.
            Grid_ColorSchemeChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                ResetCellImages();
                UpdateTickImages();
                _newsBulbs = null;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                 MTErrorObj.Actions.Log, exception: ex);
            }
        }

        /// <summary>
        /// Saves a portfolio node's collapsed state to the Portfolio by item ID, only when
        /// portfolios are in use and the row's manager holds a PortNodeItem.
        /// </summary>
        private void
            Grid_AfterCollapse(object sender,RowColEventArgs e)
        {
            if (!UsePortfolios || Portfolio == null || e.Row < Grid.Rows.Fixed ||
                (!(Grid.Rows[e.Row].UserData is QuoteRowManager)) ||
                (!((Grid.Rows[e.Row].UserData as QuoteRowManager).PortItemSymbol is PortNodeItem))) return;

            Portfolio.SetNodeCollapsed((Grid.Rows[e.Row].UserData as QuoteRowManager).PortItemSymbol.ItemID,
                Grid.Rows[e.Row].Node.Collapsed);
        }

        /// <summary>
        /// Returns a value indicating whether the argument row is a linkable row or not.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        protected virtual bool _isLinkableRow(int rowIndex)
        {
            // A row is linkable only if it lies below the fixed rows, is a symbol or total row,
            // and carries a QuoteRowManager.
            if(rowIndex<0 || rowIndex<Grid.Rows.Fixed)
                return false;

            Row row=Grid.Rows[rowIndex];
            if(!IsSymbolRow(row) && !IsTotalRow(row))
                return false;

            if(!(row.UserData is QuoteRowManager))
                return false;

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this grid is in a right-click menu.
        /// </summary>
        public bool InRightClickMenu
        {
            // Both accessors forward to the grid, so the flag is shared with the grid itself.
            get { return Grid.InRightClickMenu; }
            protected set { Grid.InRightClickMenu = value; }
        }

        private void                                                                            /// OnMouseUp; handles header sorting, image clicks and symbol linking.
            Grid_MouseUp(object sender, MouseEventArgs e)
        {
            // Clearing the cancel flag first ends the blocking of selection changes and scrolling
            // that a cancelled mouse-down began, even if the hit test below returns early.
            mouseDown_Cancel = false;
            // The drag-drop manager gets the mouse-up before any hit test, so drags finish even
            // when the release is outside the cells.
            DDManager.OnMouseUp(sender, e);
            try
            {
                HitTestInfo ht = Grid.HitTest(e.Location);
                if (ht.Row < 0 || ht.Column < 0)
                    return;

                int r=ht.Row;
                int c=ht.Column;

                if (r < 0 || c < 0)
                    return;

                // A press on the outline tree is left to the grid's expand and collapse handling,
                // with no sorting or linking.
                if (MouseDownTree)
                    return;

                // InMouseDown is set only by a left press on the header. Sorting runs when the
                // release is also on row 0 and more than 2 pixels left of the column's right edge,
                // which leaves that edge free for resizing: with Right 200, X 197 sorts and X 199
                // does not.
                if(InMouseDown && e.Button == MouseButtons.Left)
                {
                    if(r == 0 && Grid.Rows.Fixed > 0 && c >= 0)
                    {
                        int clientRight = Grid.Cols[c].Right;
                        if(e.X < (clientRight - 2))
                        {
                            if(AllowSorting)
                                OnSort(c);
                            return;
                        }
                    }
                }

            // A left click on a row image in the SYMBOL column is dispatched first; when the
            // handler reports it handled, symbol linking is skipped.
            if (e.Button == MouseButtons.Left && colSymbol != null &&
                c == colSymbol.Index /*Clicked on 'SYMBOL' column*/ && (Grid.Rows[r].UserData is QuoteRowManager))
                {
                    if ((Grid.Rows[r].UserData as QuoteRowManager).CellImage != null)
                    {
                        var clickType = (Grid.Rows[r].UserData as QuoteRowManager).CellImage.GetImageClickType(Grid,
                            e.Location);
                        if (ImageClickHandler(clickType, r)) return;
                    }
                }

                if (e.Button == MouseButtons.Left)
                {
                    // Linking needs the release on the same row as the press, which stops a drag
                    // across rows from linking the row where the mouse ends up.
                    if (SymbolLinkOnAnyColumn || (colSymbol != null && c == colSymbol.Index) /*Clicked on 'SYMBOL' column */)
                    {
                        int localRowIndex=r;
                        if (localRowIndex == MouseDownRow && IsLinkableRow(localRowIndex))
                        {
                            var row = Grid.Rows[localRowIndex];
                            var rowMgr = row.UserData as QuoteRowManager;
                            MTSymbol symbol = rowMgr.mtSymbol;
                            // The active window symbol is set on the UI thread; the group link
                            // update and OnRowClicked run on a background task with exceptions
                            // logged, and only when a link color is set.
                            MTParent.ActiveWindowSymbol = symbol;
                            //Symbol link
                            if (MTParent.SymbolLinkColor != MTLinkColor.None)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() => 
                                {
                                    MTSettings.SymbolLinkMgr.SetGroupSymbol(MTParent.SymbolLinkColor, symbol, "BaseQuoteGridUC.Grid_MouseUp.Task");
                                    OnRowClicked(symbol.Symbol);
                                }).LogExceptions();
                            }
                        }
                    }
                }

            }// end try
            finally
            {
                // The finally block resets all mouse-down state, including on every early return
                // above, so the next press starts clean.
                InMouseDown = false;
                MouseDownRow = -1;
                MouseDownTree = false;
                InMouseDownSort = false;
            }
        }

        /// <summary>
        /// Called by 'Grid_MouseUp' when user clicks related image.
        /// </summary>
        /// <param name="clickType"></param>
        /// <param name="clickRow"></param>
        /// <returns></returns>
        public bool ImageClickHandler(MTCellImage.ImageClickType clickType, int clickRow)
        {
            // A second click of the same type on the same symbol within 500 ms returns false
            // without acting, e.g. clicks at 0 ms and 300 ms run once, while a click at 600 ms
            // runs again. A false result also lets the caller continue to symbol linking.
            var symbol = ((Grid.Rows[clickRow].UserData as QuoteRowManager)?.mtSymbol);
            if (lastImageClickTime.AddMilliseconds(500) > DateTime.UtcNow && lastImageClickType == clickType &&
                lastImageClickSymbol == symbol) return false;                   // Avoid  doubled  action
            lastImageClickSymbol = symbol;
            lastImageClickType = clickType;
            lastImageClickTime = DateTime.UtcNow;

            switch (clickType)
            {
                // With no link color, the news action's own result is returned; with a link color,
                // the news window opens on a background task and the click is reported as handled.
                case MTCellImage.ImageClickType.News:
                    if (MTParent.SymbolLinkColor == MTLinkColor.None)
                        return MTParent.MainAction(MTShortcuts.Action.Global_SymbolNews, new System.Collections.Generic.List<MTSymbol> { symbol });
                    System.Threading.Tasks.Task.Factory.StartNew(()=>
                    {
                        MTSettings.ShowNewsWindow(symbol, MTParent.SymbolLinkColor);
                    }).LogExceptions();
                    return true;

                // The alert editor acts on MainActionSymbols, the action's symbol set, and not
                // only on the clicked row's symbol.
                case MTCellImage.ImageClickType.Alert:
                    MTParent.MainAction(MTShortcuts.Action.Many_AlertEdit,MainActionSymbols);
                    return true;
                case MTCellImage.ImageClickType.Locate:
                {
                    // Open Locate specific symbol. In the Locate Fill Screen
                    var hitb = LocateReserve.GetSymbolDisplay(symbol.Symbol, TradeAccountKey);
                    // Hard-to-borrow or restricted symbols open the imbalance window for that
                    // symbol; all others go to the locate reserve action for MainActionSymbols.
                    if (hitb == LocateReserve.HTBIcons.HardHTB || hitb == LocateReserve.HTBIcons.Restricted)
                    {
                        MTSettings.ShowImbalanceWindow(symbol, false);
                    }
                    else
                        MTParent.MainAction(MTShortcuts.Action.Many_LocateReserve,MainActionSymbols);
                    return true;
                }

                case MTCellImage.ImageClickType.None:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Records the state that Grid_MouseUp reads: the pressed row, whether the tree was hit,
        /// and whether a header press may sort.
        /// </summary>
        private void                                                                            /// OnMouseDown, mostly handles sorting and other UI stuff...
            Grid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            // Set before anything else and cleared only in Grid_MouseUp's finally block.
            InMouseDownSort = true;
            try
            {
                // The current row is read before the hit test so later steps can tell whether the
                // grid already moved the cursor for this press.
                int currentRow = Grid.Row;

                mouseDown_Cancel = false;
                HitTestInfo ht = Grid.HitTest(e.X, e.Y);

                int r=ht.Row;
                int c=ht.Column;

                MouseDownRow = r;
                MouseDownTree = (ht.Type == HitTestTypeEnum.OutlineTree);

                // Tree clicks skip drag and selection handling so expand and collapse work on
                // their own.
                if (MouseDownTree)
                    return;

                if (r < 0 || c < 0)
                    return;

                bool dragable = false;
                dragable = CanDragDataRow(r);

                if (colSymbol != null && c == colSymbol.Index && r >= Grid.Rows.Fixed && r < Grid.Rows.Count &&
                    (Grid.Rows[r].UserData is QuoteRowManager))
                {
                    // A press on a news or alert image cancels dragging and sets mouseDown_Cancel,
                    // which blocks selection changes and scrolling until mouse-up so the click
                    // acts on the image only.
                    if ((Grid.Rows[r].UserData as QuoteRowManager).CellImage != null)
                    {
                        var clickType = (Grid.Rows[r].UserData as QuoteRowManager).CellImage.GetImageClickType(Grid,
                            ht.X, ht.Y);
                        switch (clickType)
                        {
                            case MTCellImage.ImageClickType.News:
                            case MTCellImage.ImageClickType.Alert:
                                dragable = false;
                                mouseDown_Cancel = true;
                                break;
                        }
                    }
                }

                // Drop bounds depend on where subtotal rows sit. Above data, the first drop row is
                // 2, or 3 when a data row is dragged under nested nodes, and the last is the final
                // row. Below data, the first is 1 and the last is Count-2, or Count-3 with nested
                // nodes, e.g. 20 rows give 17.
                if ((r == 0 || dragable))   // should cancel other handled MouseDown if true, but what about double-clicks and similar?
                {
                    if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
                    {
                        if (Grid.Rows[r].IsNode)
                            DDManager.MinDropRow = 2;
                        else
                            if (Grid.Nodes.Count() == 0 || Grid.Nodes[0].Nodes.Count() == 0)
                                DDManager.MinDropRow = 2;
                            else
                                DDManager.MinDropRow = 3;
                        DDManager.MaxDropRow = Grid.Rows.Count - 1;
                    }
                    else //SubtotalPosition = BelowData
                    {
                        DDManager.MinDropRow = 1;
                        if (Grid.Rows[r].IsNode)
                            DDManager.MaxDropRow = Grid.Rows.Count - 2;
                        else
                            if (Grid.Nodes.Count() == 0 || Grid.Nodes[0].Nodes.Count() == 0)
                                DDManager.MaxDropRow = Grid.Rows.Count - 2;
                            else
                                DDManager.MaxDropRow = Grid.Rows.Count - 3;
                    }
                    DDManager.OnGridBeforeMouseDown(sender, e);
                }

                // A header press away from the resize edge only arms sorting for mouse-up; other
                // left presses move the current row unless the press was cancelled.
                if (e.Button == MouseButtons.Left)
                {
                    if (r == 0 && Grid.Rows.Fixed > 0 && e.X < (Grid.Cols[c].Right - 2))
                    {
                        InMouseDown = true;
                    }
                    else if (!mouseDown_Cancel)
                    {
                        // The row is set only if the grid has not already changed it, and the
                        // scroll position is restored inside BeginUpdate/EndUpdate so the view
                        // does not jump or flicker.
                        if (currentRow == Grid.Row)
                        {
                            Grid.BeginUpdate();
                            Point sp = Grid.ScrollPosition;
                            Grid.Row = r;
                            Grid.ScrollPosition = sp;
                            Grid.EndUpdate();
                        }
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // Grid.Select outside the visual region causes an exception
                    if (currentRow == Grid.Row)
                    {
                        // A right click inside an existing multi-row selection keeps that
                        // selection so the context menu acts on all of it; outside it, the current
                        // row moves to the clicked row.
                        r = Grid.HitTest(e.X, e.Y).Row;
                        if (!Grid.IsSelectionValid || r < Grid.Selection.TopRow || r > Grid.Selection.BottomRow)
                        {
                            Grid.BeginUpdate();
                            Point sp = Grid.ScrollPosition;
                            Grid.Row = r;
                            Grid.ScrollPosition = sp;
                            Grid.EndUpdate();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures here are logged at high severity with the Shutdown action instead of
                // being rethrown from the event.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                                 MTErrorObj.Actions.Shutdown, exception: exc);
            }
        }

        /// <summary>
        /// User-driven change in highlighted row. Cancels the change while a mouse-down is cancelled
        /// and otherwise lets the drag-drop manager handle it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void                                                                                // OnRangeChanged
            Grid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            // Forced row selection bypasses both the cancel check and the drag-drop manager.
            if (InForcedRowSelect)
                return;

            if (mouseDown_Cancel)
            {
                e.Cancel = true;
            }
            if (e.Cancel) return;
            if (!e.Cancel)
            {
                // With no cancel pending, the change is offered to the drag-drop manager when one
                // exists.
                if (DDManager == null || DDManager.OnGridBeforeSelChange(sender, e))
                {
                }
            }
        }

        /// <summary>
        /// Blocks scrolling while a press on a news or alert image is pending, so the grid stays
        /// still under the image click; the flag is cleared at the next mouse-up.
        /// </summary>
        private void                                                                            /// Event handler for before scroll (currently used to cancel mouse down operations)
            Grid_BeforeScroll(object sender, RangeEventArgs e)
        {
            if (mouseDown_Cancel)
            {
                e.Cancel = true;
            }
        }
    }
}
