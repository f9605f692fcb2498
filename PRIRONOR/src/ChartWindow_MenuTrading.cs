/*
 * Handles what the chart window does with a selected drawing item after menu or editor actions,
 * and builds the chart's right-click menu and ribbon tooltips. The selected item is always found
 * through DrawingItemSelectedChartNum and DrawingItemSelectedNum, which index into Charts and that
 * chart's ChartDrawItems. Each change to an item is mirrored into MTSettings.SDRAW while holding
 * MTSettings.SDRAWLock, usually by removing the old entry by its FilePage and adding it again.
 * Alert lines are linked both ways: the item keeps AlertID and IS_ALERT, and MTSettings.Alerts
 * holds the trendline alert under that ID. Editor property changes are coalesced through the
 * DrawEditorPropChangedPending flag, so bursts of events lead to a single apply on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using C1.Win.C1Ribbon;
using System.Threading;
using System.Drawing.Drawing2D;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using System.Windows.Forms.VisualStyles;
using PRIRONOR.Config;
using System.Runtime.CompilerServices;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// Swaps the selected item for a new item of the target type, keeping its geometry and line
        /// styling. Only Fib retracement, Fib fan and trend line are handled; any other type
        /// returns without changing anything.
        /// </summary>
        private void ChangeCurrentDrawType(DrawType NewType)
        {
            // -999 marks that no chart is selected and -1 marks that no item is selected; either
            // one means there is nothing to convert.
            if (DrawingItemSelectedChartNum == -999) return;
            if (DrawingItemSelectedNum == -1) return;

            var AnnotationToChange = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
            ChartDrawItem ToDraw;
            switch (NewType)
            {
                case DrawType.FIBRETRACE: ToDraw = new ChartDrawItem_FibTrace(); break;
                case DrawType.FIBFAN: ToDraw = new ChartDrawItem_FibFan(); break;
                case DrawType.TRENDLINE: ToDraw = new ChartDrawItem_Line(); break;
                default: return;
            }

            var Editor = new AnnotationParamEditor();
            Editor.DrawingType = NewType;
            // If saved defaults exist for the target type they are copied onto the new item first.
            // SetParams then loads the editor from that item.
            if (Editor.LoadDefaults())
            {
                Editor.GetParams(ToDraw);
            }
            Editor.SetParams(ToDraw, false, Intraday, false);
            // Points, pixel positions and line colour, style and width are copied after the
            // defaults are applied, so the converted item stays where the old one was and keeps
            // its look.
            ToDraw.Coords = AnnotationToChange.Coords;
            ToDraw.ChartCoord = AnnotationToChange.ChartCoord;
            ToDraw.PixelCoord = AnnotationToChange.PixelCoord;
            ToDraw.LineColor = AnnotationToChange.LineColor;
            ToDraw.LineStyle = AnnotationToChange.LineStyle;
            ToDraw.LineWidth = AnnotationToChange.LineWidth;

            lock (MTSettings.SDRAWLock)
            {
                var sDraw = MTSettings.SDRAW;
                // The old item's stored entry is removed by its FilePage, and the replacement is
                // added with page 0 under the non-alert drawing symbol.
                RemoveItemFromSDRAW(AnnotationToChange.FilePage);
                sDraw.AddDrawItem(GetDrawingSymbol(false, -1, false, false).Item1, ToDraw, 0);
            }
            // The new object replaces the old one at the same index, so the current selection now
            // points at the converted item.
            Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum] = ToDraw;
            Charts.RefreshAll(true);

            NotifyDrawItemChanges();
        }

        /// <summary>
        /// Turns the selected line into a trendline alert and returns true when the line is
        /// horizontal. It returns false when nothing is selected or the item is already an alert.
        /// Candle snapping is turned off while the method runs and is restored in the finally
        /// block, which also runs on the early returns.
        /// </summary>
        private bool MakeCurrentLineAnAlert(bool IgnoreShiftPressed = false)
        {
            bool PrevSnap = DrawSnapToCandles;
            DrawSnapToCandles = false;
            try
            {
                if (DrawingItemSelectedChartNum == -999) return false;
                if (DrawingItemSelectedNum == -1) return false;

                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 2");

                var Annotation = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
                if (Annotation.Flags.HasFlag(DrawItemFlags.IS_ALERT)) return false;
                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 3");

                bool IsHorzWithNoFixTarget = Annotation is ChartDrawItem_Line && Annotation.IsHorizontal && (!Intraday || !ChartData.ChartIsTimeBased);

                // An alert line must be shown, so VISIBLE is set and HIDDEN is cleared before the
                // item is repositioned.
                Annotation.Flags |= DrawItemFlags.VISIBLE;
                Annotation.Flags &= ~DrawItemFlags.HIDDEN;
                Charts[DrawingItemSelectedChartNum].SetDrawingItem(Annotation, true, false, true, true);
                // Items that can be fixed to the window get a second SetDrawingItem pass, which is
                // the only place IgnoreShiftPressed is passed through.
                if (Annotation.CanFixToWindow) Charts[DrawingItemSelectedChartNum].SetDrawingItem(Annotation, true, IgnoreShiftPressed, true, false);
                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 4");

                lock (MTSettings.SDRAWLock)
                {
                    var sDraw = MTSettings.SDRAW;
                    if (sDraw != null)
                    {
                        // The item is stored again under the alert drawing symbol. Horizontal
                        // lines use a variant whose third argument is true.
                        RemoveItemFromSDRAW(Annotation.FilePage);
                        if (Annotation.IsHorizontal) sDraw.AddDrawItem(GetDrawingSymbol(true, -1, true, false).Item1, Annotation, 0); else sDraw.AddDrawItem(GetDrawingSymbol(true, -1, false, false).Item1, Annotation, 0);
                    }
                }
                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 5");

                // IS_ALERT is set only after the stored entry has been replaced, and before
                // UpdateTrendlineAlert builds the alert from the item.
                Annotation.Flags |= DrawItemFlags.IS_ALERT;

                var trendline = UpdateTrendlineAlert(Annotation, true);
                trendline.SetSymbols(Symbol.Symbol);
                // The alert keeps the item's FilePage, its symbol, this window's StoredID and the
                // chart type, which is how it refers back to this line and window.
                trendline.LineID = Annotation.FilePage;
                trendline.ChartWindowStoredID = StoredID;
                trendline.ChartType = ChartType;

                // Registering the alert under its ID and then storing that ID on the item links
                // the two in both directions. MakeCurrentLineNotAnAlert and EditCurrentLineAlert
                // rely on this link.
                MTSettings.Alerts[trendline.ID] = trendline;
                Annotation.AlertID = trendline.ID;
                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 6");

                var Editor = new AnnotationParamEditor();
                Editor.DrawingType = DrawType.TRENDLINE;
                Editor.SetParams(Annotation, false, Intraday, false);
                // Alert-specific defaults, when they exist, overwrite the item's parameters
                // through the editor, the same way ChangeCurrentDrawType applies normal defaults.
                if (Editor.LoadAlertDefaults())
                {
                    Editor.GetParams(Annotation);
                }

                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 7");

                lock (MTSettings.SDRAWLock)
                {
                    var sDraw = MTSettings.SDRAW;
                    if (sDraw != null)
                    {
                        // The item is added a second time, now under its own FilePage, so the
                        // stored copy includes the IS_ALERT flag, the AlertID and the alert
                        // defaults applied above.
                        if (Annotation.IsHorizontal) sDraw.AddDrawItem(GetDrawingSymbol(true, -1, true, false).Item1, Annotation, Annotation.FilePage); else sDraw.AddDrawItem(GetDrawingSymbol(true, -1, false, false).Item1, Annotation, Annotation.FilePage);
                    }
                }
                if (MTLogging.Level(10)) Trace.WriteLine("Making current line an alert 8");

                Charts.RefreshAll(true);
                NotifyDrawItemChanges();
                return Annotation.IsHorizontal;
            }
            finally
            {
                DrawSnapToCandles = PrevSnap;
            }
        }

        /// <summary>
        /// Opens the alert editor for the selected line's alert. Nothing happens unless the item
        /// has IS_ALERT and a non-blank AlertID.
        /// </summary>
        private void EditCurrentLineAlert()
        {
            if (DrawingItemSelectedChartNum == -999) return;
            if (DrawingItemSelectedNum == -1) return;

            var Annotation = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
            if (!Annotation.Flags.HasFlag(DrawItemFlags.IS_ALERT)) return;

            var ID = Annotation.AlertID;
            if (!String.IsNullOrWhiteSpace(ID)) MTSettings.ShowAlertEditor(ID, null);
        }

        /// <summary>
        /// Reverses MakeCurrentLineAnAlert. It clears the link, stores the item again under the
        /// non-alert symbol, removes the alert and reapplies the normal drawing defaults. Snapping
        /// is suspended and restored the same way as in that method.
        /// </summary>
        private void MakeCurrentLineNotAnAlert()
        {
            bool PrevSnap = DrawSnapToCandles;
            DrawSnapToCandles = false;
            try
            {
                if (DrawingItemSelectedChartNum == -1) return;
                if (DrawingItemSelectedNum == -1) return;

                var Annotation = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
                if (!Annotation.Flags.HasFlag(DrawItemFlags.IS_ALERT)) return;

                // The ID is kept in a local variable before being cleared, because it is still
                // needed to remove the alert from MTSettings.Alerts further down.
                var ID = Annotation.AlertID;
                Annotation.AlertID = null;
                // The flag and the ID are cleared before the stored entry is rewritten, so the
                // saved copy no longer carries alert state.
                Annotation.Flags &= ~DrawItemFlags.IS_ALERT;

                lock (MTSettings.SDRAWLock)
                {
                    var sDraw = MTSettings.SDRAW;
                    if (sDraw != null)
                    {
                        RemoveItemFromSDRAW(Annotation.FilePage);
                        sDraw.AddDrawItem(GetDrawingSymbol(false, -1, false, false).Item1, Annotation, 0);
                    }
                }
                MTSettings.Alerts.Remove(ID);

                var Editor = new AnnotationParamEditor();
                Editor.DrawingType = DrawType.TRENDLINE;
                Editor.SetParams(Annotation, false, Intraday, false);
                if (Editor.LoadDefaults())
                {
                    Editor.GetParams(Annotation);
                }

                Charts.RefreshAll(true);
                NotifyDrawItemChanges();
            }
            finally
            {
                DrawSnapToCandles = PrevSnap;
            }
        }

        /// <summary>
        /// Runs when the drawing editor closes. It first applies any pending property edit, then
        /// acts on the sidebar button that was used, and finally releases the item being edited.
        /// </summary>
        private void DrawEditor_EditorClosed(object sender, EventArgs e)
        {
            // If a coalesced property change is still waiting in the UI queue, it is applied now,
            // before copy, delete or conversion act on the item. The later queued call then finds
            // the pending flag cleared and does nothing.
            DrawEditorPropChanged();

            switch (DrawEditor.SidebarButtonClicked)
            {
                case IndEditorHost.DialogButtons.Copy:   //COPY
                    CopyCurrentlySelectedDrawItem(false);
                    break;
                case IndEditorHost.DialogButtons.Mirror:   //COPY AS RELATIVE
                    CopyCurrentlySelectedDrawItem(true);
                    break;
                case IndEditorHost.DialogButtons.Delete:   //DELETE
                    DeleteDrawingItem(-1);
                    break;
                case IndEditorHost.DialogButtons.AlertAdd:   //CONVERT TO ALERT
                    // After the line becomes an alert, the editor is reopened at its old screen
                    // position through a posted UI callback. This shows the alert's parameters in
                    // place of the closed editor.
                    MakeCurrentLineAnAlert();

                    var newLocation = DrawEditor.HostLocation;
                    UIPost((a) =>
                    {
                        // The window may close before the posted callback runs, so the callback
                        // stops if the window is closed or disposed. Any exception is logged and
                        // not rethrown.
                        if (IsClosed || IsDisposed) return;
                        try
                        {
                            EditCurrentlySelectedDrawItem(null, newLocation.X, newLocation.Y);
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj.Actions act = MTErrorObj.Actions.Log;
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, act, null, null, ex, null);
                        }
                    });                    
                    break;
                case IndEditorHost.DialogButtons.AlertEdit:   //EDIT ALERT
                    EditCurrentLineAlert();
                    break;
                case IndEditorHost.DialogButtons.AlertDelete:   //MAKE NON-ALERT
                    MakeCurrentLineNotAnAlert();
                    break;
                case IndEditorHost.DialogButtons.ConvertToFibRetracements:   //CHANGE TO FIB
                    ChangeCurrentDrawType(DrawType.FIBRETRACE);
                    break;
                case IndEditorHost.DialogButtons.ConvertToFibFans:   //CHANGE TO FIBFAN
                    ChangeCurrentDrawType(DrawType.FIBFAN);
                    break;
                case IndEditorHost.DialogButtons.ConvertToLine:  //CHANGE TO LINE
                    ChangeCurrentDrawType(DrawType.TRENDLINE);
                    break;
                default:
                    // When no button action was taken, a text box edit refreshes only the first
                    // chart.
                    if (EditingItem != null && EditingItem.DrawType == DrawType.TEXTBOX) Charts[0].RefreshChart(true);
                    break;
            }

            // BeingEdited is cleared and listeners are notified in every case, including after
            // conversions and deletes, so EditingItem never stays set after the editor closes.
            if (EditingItem != null)
            {
                EditingItem.BeingEdited = false;
                NotifyDrawItemChanges();
                EditingItem = null;
            }
        }

        /// <summary>
        /// Coalesces editor change events. Only the call that changes DrawEditorPropChangedPending
        /// from 0 to 1 posts a UI callback. For example, three changes before the UI loop runs give
        /// one post and one apply.
        /// </summary>
        private void DrawEditor_PropertyChanged(object sender, EventArgs e)
        {
            if (Interlocked.Exchange(ref DrawEditorPropChangedPending, 1) == 0)
            {
                UIPost((a) =>
                {
                    DrawEditorPropChanged();
                });
            }
        }

        /// <summary>
        /// Copies the editor's values onto the selected item and then updates the derived state:
        /// pixel positions, the alert, automatic Fibs, the chart display and the stored copy. The
        /// method does nothing unless it is the one that resets the pending flag from 1 to 0, so a
        /// direct call from EditorClosed and a queued call never both apply the same change.
        /// </summary>
        private void DrawEditorPropChanged()
        {
            try
            {
                if (1 != Interlocked.Exchange(ref DrawEditorPropChangedPending, 0)) return;
                if (DrawingItemSelectedNum == -1) return;

                var Item = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
                // The flags and the first point's price are saved before GetParams overwrites
                // them, so the changes can be detected afterwards.
                var PrevFlags = Item.Flags;
                var PrevYPrice = Item.Coords[0].Y;
                DrawEditor.GetParams(Item);
                Charts[DrawingItemSelectedChartNum].CalcDrawItemPixels();
                if (Item.CanFixToWindow) Charts[DrawingItemSelectedChartNum].SetDrawingItem(Item, false);

                MTAlertTrendline updatedTrendline = null;

                // The alert is rebuilt and re-registered either when an alert item's VISIBLE flag
                // changed, or whenever the first point's price changed.
                if (Item.Flags.HasFlag(DrawItemFlags.IS_ALERT) && PrevFlags.HasFlag(DrawItemFlags.VISIBLE) != Item.Flags.HasFlag(DrawItemFlags.VISIBLE) || Item.Coords[0].Y != PrevYPrice)
                {
                    updatedTrendline = UpdateTrendlineAlert(Item, false);
                    if (updatedTrendline is MTAlertTrendline)
                    {
                        MTSettings.Alerts[updatedTrendline.ID] = updatedTrendline;
                    }
                }

                // Fib retracements and fans set to use all data, the visible window, or only the
                // first two prices get their levels recomputed by DoAutoFibs.
                if (Item.DrawType == DrawType.FIBRETRACE || Item.DrawType == DrawType.FIBFAN)
                if (Item.Flags.HasFlag(DrawItemFlags.FIB_RETRACE_USE_ALL) || Item.Flags.HasFlag(DrawItemFlags.FIB_RETRACE_USE_WINDOW)
                    || Item.Flags.HasFlag(DrawItemFlags.FIBFAN_USE_FIRST_TWO_PRICES_ONLY))
                {
                    DoAutoFibs(true);
                }

                Charts[DrawingItemSelectedChartNum].RefreshChart(true);

                lock (MTSettings.SDRAWLock)
                {
                    var sDraw = MTSettings.SDRAW;
                    // The item keeps the window's usual drawing symbol unless an alert was rebuilt
                    // just above, in which case it is stored under the alert symbol for its
                    // orientation.
                    var DrawingSymbol = DrawListSymbol;
                    if (updatedTrendline != null)
                    {
                        if (Item.IsHorizontal) DrawingSymbol = GetDrawingSymbol(true, -1, true, false).Item1; else DrawingSymbol = GetDrawingSymbol(true, -1, false, false).Item1;
                    }
                    if (sDraw != null) sDraw.AddDrawItem(DrawingSymbol, Item, Item.FilePage);
                }

                // All charts are redrawn when the price-display flag is toggled on any item, or
                // when a text box had that flag set before the edit. Otherwise only the selected
                // chart was refreshed above.
                if (Item.DrawType == DrawType.TEXTBOX && PrevFlags.HasFlag(DrawItemFlags.HIDE_PRICE_DISPLAY) || PrevFlags.HasFlag(DrawItemFlags.HIDE_PRICE_DISPLAY) != Item.Flags.HasFlag(DrawItemFlags.HIDE_PRICE_DISPLAY))
                {
                    RefreshAllCharts(null);
                }
            }
            catch (Exception e)
            {
                var ErrorType = MTErrorObj.ErrorTypes.Error;
                var Sev = MTErrorObj.Severities.Medium;
                var Usr = MTErrorObj.Actions.Log;
                // The log message records both selection indices and the list sizes. The draw-item
                // count is read only when the chart index is within range, and -999 is written
                // otherwise, so building the message cannot throw as well.
                String Msg = $"DrawingItemSelectedChartNum={DrawingItemSelectedChartNum}, DrawingItemSelectedNum={DrawingItemSelectedNum}, Charts.Count={Charts.Count}, Charts[DrawingItemSelectedChartNum].ChartDrawItems.Count={(DrawingItemSelectedChartNum < Charts.Count ? Charts[DrawingItemSelectedChartNum].ChartDrawItems.Count : -999)}";
                MTError.AddError(ErrorType, Sev, Usr, null, null, e, Msg);
            }
        }

        /// <summary>
        /// Populates the supplied strip with the common menu items.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            // Records when the menu was shown in TypedSymbolShown and cancels any inline
            // fixed-text edit before the menu opens.
            if (IsClosed || IsDisposed) return;

            TypedSymbolShown = DateTime.Now.Ticks;

            CancelFixedTextEditing();

            // When the mouse is over a legend entry whose indicator is Ind_Patterns, the menu
            // holds only the indicator items. -100 marks that no legend chart is under the mouse,
            // and the index is bounds-checked against that chart's Indicators.
            if (MouseOverLegendChartNum != -100 && Charts[MouseOverLegendChartNum] != null && Charts[MouseOverLegendChartNum].Indicators != null && MouseOverLegend >= 0 && MouseOverLegend < Charts[MouseOverLegendChartNum].Indicators.Count)
            {
                var Ind = Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend];
                if (Ind != null)
                {
                    if (Ind.Indicator is Ind_Patterns)
                    {
                        PopulateIndicatorMenu(menu, true);
                        return;
                    }
                }
            }


            //Main Items
            ToolStripMenuItem mainItem = null;

            // Menu order: buy/sell (only when chart trading is on), indicator items, Add/Edit
            // Indicators, the base class's items, Copy/Paste, Spike Removal, then Sync Open
            // Charts.
            if (ChartTradingEnabled)
            {
                mainItem = new ChartToolStripBuySellMenuItem();
                mainItem.Click += ToolStripBuySell_Click;
                menu.Items.Add(mainItem);
                menu.Items.Add(new ToolStripSeparator());
            }

            PopulateIndicatorMenu(menu, true);

            mainItem = new ToolStripMenuItem("Add/Edit Indicators");
            mainItem.Image = Properties.Resources.IndicatorsSmall;
            mainItem.Click += ribBTEditIndicators_Click;
            menu.Items.Add(mainItem);
            menu.Items.Add(new ToolStripSeparator());

            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

            var keys = MTSettings.KeyboardShortcuts;
            menu.Items.Add(new ToolStripSeparator());

            // Each Tag holds the shortcut action. Its key, taken from
            // MTSettings.KeyboardShortcuts, is shown next to the item so the menu matches the
            // shortcut that runs the same action.
            mainItem = new ToolStripMenuItem()
            {
                Text = "Copy",
                Name = "Copy",
                Tag = MTShortcuts.Action.Reserved_EditCopy,
            };
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Reserved_EditCopy));
            mainItem.Click += (object sender, EventArgs e) => this.CopyImage(false);
            menu.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem()
            {
                Text = "Paste",
                Name = "Paste",
                Tag = MTShortcuts.Action.Reserved_EditPaste,
            };
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Reserved_EditPaste));
            mainItem.Click += (object sender, EventArgs e) => this.Paste();
            menu.Items.Add(mainItem);

            // Spike removal
            menu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem spikeRemoval = new ToolStripMenuItem("Spike Removal");
            menu.Items.Add(spikeRemoval);

            // The four spike-removal items all use MainPopupMenuItem_Click, which tells them apart
            // by the MTShortcuts.Action in Tag: high or low, in view or in all data.
            mainItem = new ToolStripMenuItem("Delete Highest Point(s) in View");
            mainItem.Tag = MTShortcuts.Action.Chart_SpikeRemovalHighView;
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Chart_SpikeRemovalHighView));
            mainItem.Click += this.MainPopupMenuItem_Click;
            spikeRemoval.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Delete Lowest Point(s) in View");
            mainItem.Tag = MTShortcuts.Action.Chart_SpikeRemovalLowView;
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Chart_SpikeRemovalLowView));
            mainItem.Click += this.MainPopupMenuItem_Click;
            spikeRemoval.DropDown.Items.Add(mainItem);

            spikeRemoval.DropDown.Items.Add(new ToolStripSeparator());

            mainItem = new ToolStripMenuItem("Delete Highest Point(s) in All Data");
            mainItem.Tag = MTShortcuts.Action.Chart_SpikeRemovalHighAll;
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Chart_SpikeRemovalHighAll));
            mainItem.Click += this.MainPopupMenuItem_Click;
            spikeRemoval.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Delete Lowest Point(s) in All Data");
            mainItem.Tag = MTShortcuts.Action.Chart_SpikeRemovalLowAll;
            MTContentWindow.SetToolStripMenuItemShortcut(mainItem, keys.GetActionKey(MTShortcuts.Action.Chart_SpikeRemovalLowAll));
            mainItem.Click += this.MainPopupMenuItem_Click;
            spikeRemoval.DropDown.Items.Add(mainItem);

            // Symbol to Sync
            ToolStripMenuItem symbolToSync = new ToolStripMenuItem("Sync Open Charts");
            symbolToSync.Image = Properties.Resources.ChartSyncSmall;
            menu.Items.Add(symbolToSync);

            mainItem = new ToolStripMenuItem("Sync All");
            mainItem.Image = Properties.Resources.ChartSyncSmall;
            mainItem.Click += ribSyncOpen_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            // Each sync option shares menuSyncOpenItem_Click and passes its SyncType in Tag. Sync
            // All has its own handler.
            mainItem = new ToolStripMenuItem("Sync Period") { Name = "SyncPeriod", Tag = SyncType.Period };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            // The caption names this chart's frequency type. Time gives "Time Based", Range gives
            // a quoted "Box Size", and any other type uses its enum name.
            var subType = MTChartUtil.GetFreqType(this.ChartType);
            string subTypeCaption = null;
            switch (subType)
            {
                case MTChartFreqType.Time:
                    subTypeCaption = "Time Based";
                    break;
                case MTChartFreqType.Range:
                    subTypeCaption = "\"Box Size\"";
                    break;
                default:
                    subTypeCaption = subType.ToString();
                    break;
            }

            mainItem = new ToolStripMenuItem($"Sync Period for {subTypeCaption} Charts") { Name = "SyncPeriod_ChartType", Tag = SyncType.PeriodChartType };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Sync Frequency") { Name = "SyncFrequency", Tag = SyncType.Frequency };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Sync Indicators") { Name = "SyncIndicators", Tag = SyncType.Indicators };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Sync Chart Type") { Name = "SyncChartType", Tag = SyncType.ChartType };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Sync Colors") { Name = "SyncColorSets", Tag = SyncType.ColorSets };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

            mainItem = new ToolStripMenuItem("Sync Window Size") { Name = "SyncWindowSize", Tag = SyncType.WindowSize };
            mainItem.Click += this.menuSyncOpenItem_Click;
            symbolToSync.DropDown.Items.Add(mainItem);

        }

        /// <summary>
        /// Adds shortcut hints to the drawing and indicator-visibility ribbon buttons. The trade
        /// buttons are rebuilt from their stored initial tooltips only when TRADE_ShowHoverTooltips
        /// is on, and are cleared otherwise.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();

            ribDrawDelete.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_DeleteAnnotation, this.ribDrawDelete.ToolTip);
            ribDrawCopy.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_CopyAnnotation, this.ribDrawCopy.ToolTip);
            ribDrawEdit.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_EditAnnotation, this.ribDrawEdit.ToolTip);
            ribDrawHide.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_HideAnnotations, this.ribDrawHide.ToolTip);
            ribBTEditInd_HideAll.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_HideIndicatorsAll, this.ribBTEditInd_HideAll.ToolTip);
            ribBTEditInd_HideMain.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_HideIndicatorsMain, this.ribBTEditInd_HideMain.ToolTip);
            ribBTEditInd_HideSeparate.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_HideIndicatorsSeparate, this.ribBTEditInd_HideSeparate.ToolTip);

            if (MTSettings.TRADE_ShowHoverTooltips)
            {
                ribBTTradeBuy.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_Buy, this.initToolTipBUY);
                ribBTTradeBuyAsk.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_BuyAtAsk, this.initToolTipBUYASK);
                ribBTTradeSell.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_Sell, this.initToolTipSELL);
                ribBTTradeSellBid.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Chart_SellAtBid, this.initToolTipSELLBID);
                ribBTTradeFlatten.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Flatten, this.initToolTipFLATTEN);
                ribBTTradeReverse.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Reverse, this.initToolTipREVERSE);
            }
            else
            {
                ribBTTradeBuy.ToolTip = null;
                ribBTTradeBuyAsk.ToolTip = null;
                ribBTTradeSell.ToolTip = null;
                ribBTTradeSellBid.ToolTip = null;
                ribBTTradeFlatten.ToolTip = null;
                ribBTTradeReverse.ToolTip = null;
            }
        }

        /// <summary>
        /// True while any of the inline editors (either quantity box or the fixed-text box) is
        /// visible.
        /// </summary>
        public bool IsInsideTextControl
        {
            get
            {
                return numQty.Visible || numQty2.Visible || txtFixed.Visible;
            }
        }
    }
}
