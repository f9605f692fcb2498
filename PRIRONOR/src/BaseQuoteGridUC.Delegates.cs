/*
 * Declares the event, delegate and helper types of the quote grid control, builds its grid in
 * designer style, keeps the current column inside the visible columns after a scroll, and handles
 * the edit and inline-chart context menu. MenuAction runs Cut, Copy, Paste and Select All for
 * shortcut actions. PopulateMainPopupMenu builds the popup items. Each item takes its Enabled
 * state from MainPopupItemEnabled, but its Click handler calls Cut, Copy, Paste or SelectAll
 * directly rather than going through MenuAction. An override of MenuAction therefore changes
 * shortcut handling but not popup clicks. Grid_AfterScroll uses the InAfterScroll flag to ignore
 * the nested scroll its own column change can raise.
 */
#pragma warning disable IDE1006 // allow for "QRM" and "QRMs" since those are wide recognized acronyms

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using MTShortcuts = PRIRONOR.MTShortcuts;
using PRIRONOR.RegWin;
using C1.Win.C1FlexGrid;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
	{
		#region EventArgs, Delegates and Event declarations

		/// <summary>
		/// Carries the symbol of the row that was clicked to RowClickedHandler subscribers.
		/// </summary>
		public class RowClickedEventArgs : EventArgs
		{
			public string Symbol;
			public RowClickedEventArgs(string sym)
			{
				Symbol = sym;
			}
		}

        public delegate void RowClickedHandler(object sender, BaseQuoteGridUC.RowClickedEventArgs e);

        /// <summary>
        /// QueuedSort defaults to false, so callers that omit it are treated as direct, unqueued
        /// sorts.
        /// </summary>
        public delegate void SetSortColumnHandler(bool QueuedSort = false);

        /// <summary>
        /// Holds one RowGroup number and a set of double fields for that group, all starting at
        /// zero.
        /// </summary>
        private class TotalCalcRec
        {
            public int RowGroup;
            public double Open;
            public double PrevClose;
            public double Value;
            public double Paid;
            public double QTY;
            public double BoughtQTY;
            public double SoldQTY;
            public double Dividends;
            public double TotalGainRealizedDLR;
            public double TotalGainUnrealizedDLR;
            public double CalcRealizedPL;
            public double CalcUnrealizedPL;
        }
        /// <summary>
        /// Pairs a RowGroup number with the QuoteRowManager for that group.
        /// </summary>
        private class TotalCalcQRMs
        {
            public int RowGroup;
            public QuoteRowManager QRM;
        }

        #region GetUnderlyingGreekDataHandler

        // Takes the enclosing symbol and returns the underlying price and yield
        // needed for options pricing methods
        //
        public delegate bool GetUnderlyingGreekDataHandler(string optionSymbol, out double underlyingPrice,
                                                       out double underlyingYield);

		#endregion
        #endregion
		 
		#region Member variables

        /// <summary>
        /// Static, so every instance of the control shares one array, which starts out null.
        /// </summary>
        private static Cursor[] pinCursor = null;
        /// <summary>
        /// Static object used as a lock, shared by every instance like the array above.
        /// </summary>
        private static object CursorLock = new object();

        /// <summary>
        /// Anyone can read it, but only this class and its subclasses can assign it.
        /// </summary>
        public PRIRONOR.Streamer.Streamer CurrentStreamer
        {
            get;
            protected set;
        }

        public BufferQueue<RowUpdateQueueItem> RowUpdateQueue
        {
            get { return _rowUpdateQueue; }
        }
        /// <summary>
        /// Falls back to the first grid column while no sort column is set. Returns null when the
        /// grid is missing or has no columns, so callers must handle null.
        /// </summary>
        public Column colDefSort
        {
            get
            {
                if (_colDefSort == null)
                {
                    if (Grid != null && Grid.Cols.Count > 0)
                        return Grid.Cols[0];
                    else
                        return null;
                }
                else
                    return _colDefSort;
            }
            set
            {
                _colDefSort = value;
            }
        }
        /// <summary>
        /// Browsable(false) and Hidden keep this out of the designer property grid and out of
        /// designer-generated code.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public System.Threading.SynchronizationContext SyncContext { get { return _syncContext; } }

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler { get { return _uiTaskScheduler; } }

        /// <summary>
        /// Both explicit interface members report the control's own disposed state, so IQRMHost and
        /// IUIThreading callers always agree.
        /// </summary>
        bool IQRMHost.IsDisposed => base.IsDisposed;

        bool IUIThreading.IsDisposed => base.IsDisposed;

		#endregion

		#region Component Designer generated code

        /// <summary>
        /// BeginInit/EndInit and SuspendLayout/ResumeLayout bracket the setup so the grid is not
        /// laid out or initialised while properties are half set. Rows.Count and Rows.Fixed are
        /// both zero, so the grid starts with no rows and no fixed header rows.
        /// </summary>
        private void InitializeComponent()
        {
            this.Grid = new BaseGrid();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            this.SuspendLayout();
            // 
            // Grid
            // 
            this.Grid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.Grid.AllowEditing = false;
            this.Grid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.None;
            this.Grid.ColumnInfo = "0,0,0,0,0,95,Columns:";
            this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Grid.DropMode = C1.Win.C1FlexGrid.DropModeEnum.Manual;
            this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Grid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.Grid.Location = new System.Drawing.Point(0, 0);
            this.Grid.MouseWheelScrollWithoutFucus = false;
            this.Grid.Name = "Grid";
            this.Grid.Rows.Count = 0;
            this.Grid.Rows.DefaultSize = 19;
            this.Grid.Rows.Fixed = 0;
            this.Grid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.RowRange;
            this.Grid.Size = new System.Drawing.Size(858, 460);
            this.Grid.TabIndex = 1;
            this.Grid.AfterScroll += new C1.Win.C1FlexGrid.RangeEventHandler(this.Grid_AfterScroll);
            // 
            // BaseQuoteGridUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Grid);
            this.Name = "BaseQuoteGridUC";
            this.Size = new System.Drawing.Size(858, 460);
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            this.ResumeLayout(false);
        }

		#endregion

		#region Window Events

        /// <summary>
        /// Setting Grid.Col below can scroll the grid again and re-enter this handler. The nested
        /// call sees InAfterScroll set, clears it and returns without moving the column.
        /// </summary>
        private void Grid_AfterScroll(object sender, RangeEventArgs e)
        {
            if (InAfterScroll)
            {
                InAfterScroll = false;
                return;
            }

            InAfterScroll = true;
            int col = Grid.Col;
            // Acts only when the current column lies wholly before or wholly after the new range.
            // For example, with c1=5, c2=12 and Grid.Col=2, the column becomes Math.Min(6, 12) =
            // 6.
            if (col < e.NewRange.c1 && col < e.NewRange.c2
              || col > e.NewRange.c1 && col > e.NewRange.c2)
            {
                col = Math.Min(e.NewRange.c1 + 1, e.NewRange.c2);
                // Bounds check so a computed index outside the grid's columns is never assigned.
                if (col >= 0 && col < Grid.Cols.Count)
                    Grid.Col = col;
            }
            InAfterScroll = false;
        }
		#endregion

		#region Main and Table or Plot popup menus:
		//=============================================================================================
		/// <summary>
		/// returns true if this action is handled by default in this class
		/// </summary>
		/// <param name="menuAction"></param>
		public virtual bool MenuAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
		{
			// Returns false for any other action so a caller or subclass can handle it. Paste
			// passes its own result through, so a paste that does nothing is reported as
			// unhandled.
			switch (menuAction)
			{
				case MTShortcuts.Action.Reserved_EditCut:
					Cut();
					return true;
				case MTShortcuts.Action.Reserved_EditCopy:
					Copy(false);		//for now, until they ask for the alternate copy symbols only
					return true;
				case MTShortcuts.Action.Reserved_EditPaste:
					return Paste();
				case MTShortcuts.Action.Reserved_EditSelectAll:
					SelectAll();
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// returns true if this action is enabled in the main grid popup menu
		/// </summary>
		/// <param name="menuAction"></param>
		public virtual bool MainPopupItemEnabled(MTShortcuts.Action menuAction, bool HaveSymbols, bool MultipleSymbols, bool IsPortfolioSymbol, List<MTSymbol> selectedSymbols)
		{
			// IsPortfolioSymbol is only set for a single symbol outside firehose mode, so with
			// several symbols selected Cut and Copy depend only on HaveSymbols and the portfolio
			// checks. Paste needs no selection, only a portfolio that allows adding.
			switch (menuAction)
			{
				case MTShortcuts.Action.Reserved_EditCut:
					return HaveSymbols && !IsPortfolioSymbol && UsePortfolios && Portfolio != null && Portfolio.CanDelete;
				case MTShortcuts.Action.Reserved_EditCopy:
					return HaveSymbols && !IsPortfolioSymbol;
				case MTShortcuts.Action.Reserved_EditPaste:
					return UsePortfolios && Portfolio != null && Portfolio.CanAdd;
				case MTShortcuts.Action.Reserved_EditSelectAll:
					// Enabled only when there is at least one non-fixed row to select.
					return Grid.Rows.Count > Grid.Rows.Fixed;
				default:
					return false;
			}
		}

        public virtual void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols,
                                                  List<MTShortcuts.Action> ExcludeItems = null)
        {
            // Separator entries are dropped and duplicates removed first, so the counts below
            // reflect distinct real symbols.
            List<MTSymbol> symbols = Symbols.Where(sym => !sym.IsSeparator).Distinct().ToList();
            bool HaveSymbols = symbols != null && symbols.Count > 0;
            bool MultipleSymbols = symbols != null && symbols.Count > 1;
            string symbol = null;
            bool IsPortfolioSymbol = false;
            if (HaveSymbols && !MultipleSymbols)
            {
                symbol = symbols[0].DisplaySymbol;
                // The portfolio-symbol lookup is skipped in firehose mode, which leaves
                // IsPortfolioSymbol false.
                if (!this.UseFirehose)
                {
                    SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbols[0], true);
                    IsPortfolioSymbol = sd != null && sd.IsPortfolio;
                }
            }
            ToolStripMenuItem item = null;
            try
            {
                MTShortcuts ks = MTSettings.KeyboardShortcuts;
                // Options this location are defined by select cell(s) contents:
                menu.Items.Add( new ToolStripSeparator());
                if (ExcludeItems == null || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditCut))
                {
                    item = new ToolStripMenuItem() { Text = "Cut/Delete", Name = "Cut", Tag = MTShortcuts.Action.Reserved_EditCut };
                    MTContentWindow.SetToolStripMenuItemShortcut(item, ks.GetActionKey(MTShortcuts.Action.Reserved_EditCut));
                    item.Enabled = MainPopupItemEnabled(MTShortcuts.Action.Reserved_EditCut, HaveSymbols, MultipleSymbols, IsPortfolioSymbol, symbols);
                    item.Click += (sender, e) => Cut();
                    menu.Items.Add( item);
                }
                // Excluding Copy removes both Copy and Copy Symbols. Copy(false) and Copy(true)
                // differ only in that flag, and both items share Copy's Enabled rule.
                if (ExcludeItems == null || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditCopy))
                {
                    item = new ToolStripMenuItem()
                        { Text = MTTranslate.Main.GetMiscString("COPY", "Copy", true), Name = "Copy", Tag = MTShortcuts.Action.Reserved_EditCopy };
                    MTContentWindow.SetToolStripMenuItemShortcut(item, ks.GetActionKey(MTShortcuts.Action.Reserved_EditCopy));
                    item.Enabled = MainPopupItemEnabled(MTShortcuts.Action.Reserved_EditCopy, HaveSymbols, MultipleSymbols, IsPortfolioSymbol, symbols);
                    item.Click += (sender, e) => Copy(false);
                    menu.Items.Add( item);
                    item = new ToolStripMenuItem()
                        { Text = MTTranslate.Main.GetMiscString("COPYSYMBOLS", "Copy Symbols", true), Name = "CopySymbols" };
                    item.Enabled = MainPopupItemEnabled(MTShortcuts.Action.Reserved_EditCopy, HaveSymbols, MultipleSymbols, IsPortfolioSymbol, symbols);
                    item.Click += (sender, e) => Copy(true);
                    menu.Items.Add( item);
                }
                if (ExcludeItems == null || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditPaste))
                {
                    item = new ToolStripMenuItem()
                    {
                        Text = MTTranslate.Main.GetMiscString("PASTE", "Paste", true),
                        Name = "Paste",
                        Tag = MTShortcuts.Action.Reserved_EditPaste
                    };
                    MTContentWindow.SetToolStripMenuItemShortcut(item, ks.GetActionKey(MTShortcuts.Action.Reserved_EditPaste));
                    item.Enabled = MainPopupItemEnabled(MTShortcuts.Action.Reserved_EditPaste, HaveSymbols, MultipleSymbols, IsPortfolioSymbol, symbols);
                    item.Click += (sender, e) => Paste();
                    menu.Items.Add(item);
                }
                // Select All appears only in Grid display type, whatever ExcludeItems holds.
                if ((ExcludeItems == null || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditSelectAll))
                  && DisplayType == BaseQuoteGridDisplayType.Grid)
                {
                    item = new ToolStripMenuItem()
                        { Text = MTTranslate.Main.GetMiscString("SELECTALL", "Select All", true), Name = "Select All", Tag = MTShortcuts.Action.Reserved_EditSelectAll };
                    MTContentWindow.SetToolStripMenuItemShortcut(item, ks.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
                    item.Enabled = MainPopupItemEnabled(MTShortcuts.Action.Reserved_EditSelectAll, HaveSymbols, MultipleSymbols, IsPortfolioSymbol, symbols); ;
                    item.Click += (sender, e) => SelectAll();
                    menu.Items.Add(item);
                }                
                if (MainPopupInlineChart)
                {
                    menu.Items.Add( new ToolStripSeparator());

                    ToolStripMenuItem gPeriodsMI = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("INLINECHARTPERIOD", "Inline Chart Period", true));
                    menu.Items.Add(gPeriodsMI);

                    ToolStripItemCollection items = gPeriodsMI.DropDownItems;
                    // Pass 0 adds the intraday periods and pass 1 the historical ones. Each pass
                    // starts with a bold header label, or a text-marked label if the label has no
                    // font.
                    for (int i = 0; i < 2; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ToolStripLabel itmIntraDay = new ToolStripLabel(MTTranslate.Main.GetMiscString("INTRADAY", "Intraday", true));
                                if (itmIntraDay.Font == null)
                                    itmIntraDay.Text = "*** Intraday";
                                else
                                    itmIntraDay.Font = new Font(itmIntraDay.Font, FontStyle.Bold);
                                items.Add(itmIntraDay);
                                break;
                            case 1:
                                ToolStripLabel itmHist= new ToolStripLabel(MTTranslate.Main.GetMiscString("HISTORICAL", "Historical", true));
                                if (itmHist.Font == null)
                                    itmHist.Text = "*** Historical";
                                else
                                    itmHist.Font = new Font(itmHist.Font, FontStyle.Bold);
                                items.Add(itmHist);
                                break;
                        }

                        bool inlineHist = i == 1;
                        List<Int64> periods = MTChartUtil.GetPeriodDisplayInlineValues(inlineHist);
                        string sIPeriod = null;
                        string sval = null;
                        foreach (Int64 inlinePeriod in periods)
                        {
                            sval = MTChartUtil.GetInlinePeriodText(inlineHist, inlinePeriod, false);

                            item = new ToolStripMenuItem(sval);
                            item.Name = inlinePeriod.ToString();
                            // The Tag holds the history flag as a string and the period as an
                            // invariant-culture string, so ChartPeriod_Click can recover both
                            // without culture-dependent parsing.
                            item.Tag = new KeyVal(inlineHist.ToString(), inlinePeriod.ToString(CultureInfo.InvariantCulture));
                            item.Click += new System.EventHandler(this.ChartPeriod_Click);
                            items.Add(item);

                            // Only the item matching both the stored history flag and the stored
                            // period is checked, so at most one period shows a check mark.
                            if (inlineHist == this.InlineChartHist && inlinePeriod == this.InlineChartPeriod)
                            {
                                item.Checked = true;
                                sIPeriod = item.Text;
                            }
                        }
                    }

                    items.Add(new ToolStripSeparator());

                    // The Custom entry is told apart from real periods by its "CUSTOM" KeyVal tag,
                    // and it shares the same click handler.
                    ToolStripMenuItem mitem = new ToolStripMenuItem()
                    {
                        Name = "period:Custom",
                        Text = "Custom ...",
                        Tag = new KeyVal("CUSTOM", "CUSTOM")
                    };
                    mitem.Click += new System.EventHandler(this.ChartPeriod_Click);
                    items.Add(mitem);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as low severity and shown to the user. Items added
                // before the failure stay in the menu.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                     MTErrorObj.Actions.ShowToUser, exception: ex);
            }
        }
		#endregion
    }
}
#pragma warning restore IDE1006 // Naming Styles
