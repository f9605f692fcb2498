/*
 * Handles the Level II window's layout, its mouse and keyboard handling over the depth grid, its
 * ribbon controls for block highlighting, and how its settings are saved to and restored from a
 * layout. The ribbon highlight handlers edit the HighlightType flag set; SetupHighlightStyles then
 * rebuilds the matching outline and solid cell styles, and the grid is invalidated so it repaints
 * with them. Mouse moves find the order row under the pointer and store it in the LockedOrder*
 * fields under localDataLock. KeyDown and MouseMove share WasAlt to track when Alt is pressed and
 * released. GetParams and SetParams copy the same settings in opposite directions, and
 * OnLayoutLoaded applies them once the layout is loaded.
 */
#region

using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using C1.Win.C1FlexGrid;
using System.Data.SqlTypes;
    using System.Windows.Forms.Layout;

// ReSharper disable once RedundantUsingDirective
#endregion

namespace PRIRONOR
{
    /// <summary>
    /// The Level II Win
    /// </summary>
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        /// <summary>
        /// Keeps the level-1 splitter at half of the split container's client width on every
        /// resize. For example, a client width of 801 gives newValue 400; if SplitterDistance is
        /// already anywhere from 398 to 402, the difference is 2 or less and the splitter is left
        /// alone, so small rounding differences do not cause repeated adjustments.
        /// AdjustL1LabelWidth(false) runs whether or not the splitter moved.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The null check skips resize events that arrive before splitLevel1 has been assigned.
            if (splitLevel1 is not null)
            {
                // Declared outside the try so the catch can report it. It is still 0 if the
                // failure happened before it was computed.
                var newValue = 0;
                try
                {
                    if (MTLogging.Level(20)) Trace.WriteLine(
                        $"LevelIIWindow SIZE CHANGED to {Size} splitLevel1.Size={splitLevel1.Size}, SplitterDistance={splitLevel1.SplitterDistance} SplitterWidth={splitLevel1.SplitterWidth}, Panel1.Size={splitLevel1.Panel1.ClientSize}, Panel2.Size={splitLevel1.Panel2.ClientSize} labelLast.Location.X={labelValLast.Location.X}, labelLast.Width={labelValLast.Width}, labelVolume.Location.X={labelValPrevClose.Location.X}, labelVolume.Width={labelValPrevClose.Width}");
                    // Integer division: an odd width leaves the extra pixel on the second panel's
                    // side of the split.
                    newValue = splitLevel1.ClientSize.Width / 2;
                    if (Math.Abs(newValue - splitLevel1.SplitterDistance) > 2)
                    {

                        splitLevel1.SetSplitterDistance(newValue);
                        if (MTLogging.Level(20)) Trace.WriteLine(
                        $"LevelIIWindow SIZE AFTER ADJUST SplitterDistance={splitLevel1.SplitterDistance} Panel1.Size={splitLevel1.Panel1.ClientSize}, Panel2.Size={splitLevel1.Panel2.ClientSize} ");
                    }
                    AdjustL1LabelWidth(false);
                }
                catch (Exception ex)
                {
                    // Failures are logged, not rethrown. The message includes the width, the
                    // requested distance and both panel minimum sizes, because a SplitterDistance
                    // that does not fit between the minimum sizes is rejected by SplitContainer.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"splitLevel1.Width={splitLevel1.Width}, newValue={newValue}, Panel1MinSize={splitLevel1.Panel1MinSize}, Panel2MinSize={splitLevel1.Panel2MinSize}");
                }
            }
        }
        /// <summary>
        /// Finds the order row under the mouse and records it in the LockedOrder* fields. It also
        /// handles the release of Alt and hides the level 2 tooltip once the pointer leaves its
        /// rectangle.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Does nothing on a closed or disposed window, or while the grid has fewer than 3
                // columns.
                if (!IsDisposed && !IsClosed && Grid.Cols.Count >= 3)
                {
                    // KeyDown sets WasAlt when Alt is pressed. Here, once AltPressed reports the
                    // key is up, the cursor goes back to the default and the depth data is
                    // reloaded and redrawn in a posted UI callback. The callback checks IsClosed
                    // and IsDisposed again because the window may close before it runs.
                    if (!AltPressed && WasAlt)
                    {
                        WasAlt = false;
                        Grid.Cursor = Cursors.Default;
                        UIPost((a) =>
                        {
                            if (IsClosed || IsDisposed) return;
                            try
                            {
                                GetDepthData();
                                RedrawDepth();
                            }
                            catch (Exception ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                            }
                        });
                    }
                    var mr = Grid.MouseRow;
                    var mc = Grid.MouseCol;
                    // Columns left of SEPARATOR are the bid side (0, TransBid); that column and
                    // everything to its right are the ask side (1, TransAsk). With SEPARATOR at
                    // index 5, column 3 gives side 0 and column 5 gives side 1.
                    var side = mc < Grid.Cols["SEPARATOR"].Index ? 0 : 1;
                    // Reset on every move, so it stays -1 unless the row under the pointer holds
                    // an order.
                    LockedOrderSide = -1;
                    // L2ToolTipR is emptied after hiding, so L2ToolTipHide runs only once each
                    // time the pointer leaves the tooltip area.
                    if (!L2ToolTipR.Contains(e.Location))
                    {
                        if (L2ToolTipR != Rectangle.Empty) L2ToolTipHide();
                        L2ToolTipR = Rectangle.Empty;
                    }
                    var result = false;
                    // Row 0 and negative positions never lock an order. In those cases only
                    // LockedOrderSide is reset, and LockedOrderID keeps its previous value.
                    if (mr > 0 && mc >= 0)
                    {
                        string newOrderID = null;
                        // TransBid and TransAsk are read under localDataLock.
                        lock (localDataLock)
                        {
                            var trans = (side == 0 ? TransBid : TransAsk);
                            var n = -1;
                            // The loop does not break early. If several entries share the row, the
                            // last one wins, and n holds that entry's index within the side's
                            // list.
                            foreach (var t in trans)
                            {
                                n++;

                                if (t.GridRow == mr)
                                {
                                    Grid.Invalidate();
                                    result = true;
                                    LockedOrderID = t.OrderID;
                                    LockedOrderSide = side;
                                    LockedOrderTransIndex = n;
                                    LockedOrderRow = mr;
                                    newOrderID = LockedOrderID;
                                }
                            }
                            // Clears the locked order when the row under the pointer has no order
                            // on the chosen side.
                            if (newOrderID == null)
                            {
                                LockedOrderID = null;
                            }
                        }
                    }
                    // ButtonsWereShown remembers whether the previous move was over an order row.
                    // Leaving such a row repaints the grid once, rather than on every move over
                    // empty rows.
                    if (ButtonsWereShown && !result) Grid.Invalidate();
                    ButtonsWereShown = result;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Posts a grid repaint when the window loses activation.
        /// </summary>
        private void LevelIIWindow_Deactivate(object sender, EventArgs e)
        {
            UIPost((a) =>
            {
                Grid.Invalidate();
            });
        }

        /// <summary>
        /// Resetting LockedOrderSide and repainting clears any drawing tied to the row that was
        /// under the pointer.
        /// </summary>
        private void Grid_MouseLeave(object sender, EventArgs e)
        {
            LockedOrderSide = -1;
            Grid.Invalidate();
        }

        private void Grid_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Records only the first Alt press. WasAlt keeps key repeats from reapplying the cursor.
        /// The release is detected in Grid_MouseMove, not in a KeyUp handler.
        /// </summary>
        private void LevelIIWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt && !WasAlt)
            {
                WasAlt = true;
                // The Alt cursor is applied only when LockedCursor has been set.
                if (LockedCursor != null)
                    Grid.Cursor = LockedCursor ;
            }
        }


        /// <summary>
        /// Sets the dropdown's toggle buttons from HighlightType without changing any flags. Volume
        /// is shown as the opposite of WholeRow, so exactly one of those two appears pressed. If
        /// neither Bold nor Solid is set, Outline is shown pressed.
        /// </summary>
        private void ribHighlightBlockOptions_DropDown(object sender, EventArgs e)
        {
            ribHighlightBlock_WholeRow.Pressed = HighlightType.HasFlag(DataHighlightType.Block_WholeRow);
            ribHighlightBlock_Volume.Pressed = !ribHighlightBlock_WholeRow.Pressed;
            ribHighlightBlock_Bold.Pressed = HighlightType.HasFlag(DataHighlightType.Block_Bold);
            ribHighlightBlock_Solid.Pressed = HighlightType.HasFlag(DataHighlightType.Block_Solid);
            ribHighlightBlock_Outline.Pressed = HighlightType.HasFlag(DataHighlightType.Block_Outline);
            if (!ribHighlightBlock_Bold.Pressed && !ribHighlightBlock_Solid.Pressed)
            {
                ribHighlightBlock_Outline.Pressed = true;
            }
        }

        /// <summary>
        /// Turns the Block flag on or off and enables or disables the block option controls to
        /// match. Styles are rebuilt before the repaint so the grid draws with the current flags.
        /// </summary>
        private void ribCbHighlightBlocks_Click(object sender, EventArgs e)
        {
            if (ribCbHighlightBlocks.Checked)
            {
                ribHighlightBlockOptions.Enabled = true;
                ribHighlightBlockSize.Enabled = true;
                HighlightType = (DataHighlightType)((long)HighlightType).AddFlag((long)DataHighlightType.Block);
            }
            else
            {
                ribHighlightBlockOptions.Enabled = false;
                ribHighlightBlockSize.Enabled = false;
                HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block);
            }
            SetupHighlightStyles();
            Grid.Invalidate();
        }

        private void ribHighlightBlockSize_ValueChanged(object sender, EventArgs e)
        {
            // The ribbon value is converted to double. An unchanged value returns early, so there
            // is no repaint.
            var f = (double)(double)ribHighlightBlockSize.Value;
            if (f == HighlightBlockSize) return;
            HighlightBlockSize = f;
            Grid.Invalidate();
        }


        /// <summary>
        /// Rebuilds the Block_* flags from the toggle states. The button that was clicked (l)
        /// decides between Solid and Outline. Clicking Outline while Solid is pressed unpresses
        /// Solid, and Solid's flag is removed. Clicking Solid while Outline is pressed first adds
        /// Outline in its branch, then unpresses Outline and removes that flag in the Solid branch.
        /// Bold is independent of both.
        /// </summary>
        private void ribHighlightBlock_Click(object sender, EventArgs e)
        {
            var l = sender as RibbonToggleButton;
            if (ribHighlightBlock_WholeRow.Pressed)
            {
                HighlightType = (DataHighlightType)((long)HighlightType).AddFlag((long)DataHighlightType.Block_WholeRow);
            }
            else
            {
                HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_WholeRow);
            }
            var hasStyle = false;
            if (ribHighlightBlock_Bold.Pressed)
            {
                HighlightType = (DataHighlightType)((long)HighlightType).AddFlag((long)DataHighlightType.Block_Bold);
                hasStyle = true;
            }
            else
            {
                HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_Bold);
            }
            if (ribHighlightBlock_Outline.Pressed)
            {
                HighlightType = (DataHighlightType)((long)HighlightType).AddFlag((long)DataHighlightType.Block_Outline);
                hasStyle = true;
                if (l == ribHighlightBlock_Outline)
                {
                    ribHighlightBlock_Solid.Pressed = false;
                    HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_Solid);
                }
            }
            else
            {
                HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_Outline);
            }
            // If neither Bold nor Outline is on, Solid is forced on, so at least one block style
            // always remains. Bold alone counts as a style, so Bold-only leaves both Solid and
            // Outline off.
            if (!hasStyle || ribHighlightBlock_Solid.Pressed)
            {
                ribHighlightBlock_Solid.Pressed = true;
                HighlightType = (DataHighlightType)((long)HighlightType).AddFlag((long)DataHighlightType.Block_Solid);
                if (l == ribHighlightBlock_Solid)
                {
                    ribHighlightBlock_Outline.Pressed = false;
                    HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_Outline);
                }
            }
            else
            {
                HighlightType = (DataHighlightType)((long)HighlightType).RemoveFlag((long)DataHighlightType.Block_Solid);
            }
            SetupHighlightStyles();
            Grid.Invalidate();
        }

        /// <summary>
        /// Makes a loaded HighlightType usable. A value of 0 is replaced by a full default set.
        /// Otherwise, if the Highlight flag is absent, High_Last and High_DateTime are added. If it
        /// is present and HasFlag reports the combined High_Last|High_DateTime mask, High_DateTime
        /// is dropped. If no Block_Style bit is set, Block_Solid is added.
        /// </summary>
        private void ValidateHighlightSettings()
        {
            var t = (long)HighlightType;
            if (t == 0)
            {
                HighlightType = DataHighlightType.HighLow | DataHighlightType.High_DateTime | DataHighlightType.High_Last | DataHighlightType.High_Solid |
                                DataHighlightType.Block_Solid;
            }
            else
            {
                if (!t.HasFlag((long)DataHighlightType.Highlight)) t = t.AddFlag((long)(DataHighlightType.High_Last | DataHighlightType.High_DateTime));
                else if (t.HasFlag((long)(DataHighlightType.High_Last | DataHighlightType.High_DateTime))) t = t.RemoveFlag((long)DataHighlightType.High_DateTime);
                if ((t & (long)DataHighlightType.Block_Style) == 0) t = t.AddFlag((long)DataHighlightType.Block_Solid);
                HighlightType = (DataHighlightType)t;
            }
        }

        /// <summary>
        /// Builds the highlight styles from the Grid's level styles. For each Level{n} style that
        /// exists, it adds a flat orange 2-pixel outline variant and a bold copy of it to
        /// AggGrid.Styles. The bold font comes from AggGridRow0Style. The loop stops at the first
        /// missing Level{n}.
        /// </summary>
        private void SetupHighlightStyles()
        {
            CellStyle style, newStyle, newBoldStyle;
            RowLevelStylesHighlightOutline.Clear();
            RowLevelStylesHighlightBoldOutline.Clear();
            
            RowStyleHighlightSolid = null;
            RowStyleHighlightSolidBold = null;
            var border = Color.Orange;
            var foreColor = Color.Black;
            var n = 0;
            // List position n matches Grid style Level{n}. For example, if Level0 through Level2
            // exist, the lists get 3 entries each and n ends at 3.
            while ((style = Grid.Styles[$"Level{n}"]) != null)
            {
                newStyle = AggGrid.Styles.Add($"Level{n}Outline");
                newStyle.MergeWith(style);
                newStyle.Border.Direction = BorderDirEnum.Outline;
                newStyle.Border.Style = BorderStyleEnum.Flat;
                newStyle.Border.Width = 2;
                newStyle.Border.Color = border;
                RowLevelStylesHighlightOutline.Add(newStyle);

                newBoldStyle = AggGrid.Styles.Add($"Level{n}OutlineBold");
                newBoldStyle.MergeWith(newStyle);
                newBoldStyle.Font = new Font(AggGridRow0Style.Font.Name, AggGridRow0Style.Font.SizeInPoints, FontStyle.Bold);
                RowLevelStylesHighlightBoldOutline.Add(newBoldStyle);


                n++;
            }
            // The solid styles take their names from the final n (Level3Solid when three levels
            // exist) and are based on RowLevelStyles[0], which must hold at least one entry.
            newStyle = AggGrid.Styles.Add($"Level{n}Solid");
            newStyle.MergeWith(RowLevelStyles[0]);
            newStyle.BackColor = border;
            newStyle.ForeColor = foreColor;
            RowStyleHighlightSolid = newStyle;

            newBoldStyle = AggGrid.Styles.Add($"Level{n}SolidBold");
            newBoldStyle.MergeWith(newStyle);
            newBoldStyle.Font = new Font(AggGridRow0Style.Font.Name, AggGridRow0Style.Font.SizeInPoints, FontStyle.Bold);
            RowStyleHighlightSolidBold = newBoldStyle;

        }


        /// <summary>
        /// Gets the window display group to use in the system
        /// </summary>
        public override int DisplayGroup => 30;

        /// <summary>
        /// Gets the window description
        /// </summary>
        public override string DisplayType => "Level II";

        /// <summary>
        /// Used to comply with reflection reqirements
        /// </summary>

        public static bool AllowMultipleInstancesSTRINGREF => true;


        /// <summary>
        /// Reflects params for save layout
        /// </summary>
        /// <returns></returns>
        protected override MTLayoutBase GetParams()
        {
            // The cast throws if base.GetParams returns a layout of another type. GetNewParamsObj
            // below supplies an MTLayoutLevelII.
            var p = (MTLayoutLevelII)base.GetParams();

            // SaveView runs before CurrentView is copied, so whatever it records is included in
            // the saved layout.
            SaveView();
            p.CurrentView = CurrentView;
            p.StreamerID = StreamerID;
            p.QuotesActive = QuotesActive;
            p.MirrorView = MirrorView;
            p.HideOddLots = HideOddLots;
            p.HidePostPreNYSE = HidePostPreNYSE;
            p.ShowOpenOrders = ShowOpenOrders;
            p.RoundLots = RoundLots;
            p.ShowLULD = ShowLULD;
            p.L2DataSort = L2DataSort;
            p.FontSizeIncrease = FontSizeIncrease;
            p.ColorSchemeID = ColorSchemeID;
            p.ShowAggregateLevels = ShowAggregateLevels;
            p.ShowAggregateGraph = ShowAggregateGraph;
            p.ShowLevelI = ShowLevelI;
            p.ShowVWAPExchangeRow = ShowVWAPExchangeRow;
            p.ShowPositionInfo = ShowPositionInfo;
            p.ShowGridLines = ShowGridLines;
            p.ShowImbalance = ShowImbalance;
            p.ShowSiteName = ShowSiteName;
            p.StreamRefreshInterval = StreamRefreshInterval;
            // Some property names differ between the window and the layout: TradingEnabled is
            // stored as TradeEnabled, and ShowCancelAll as ShowTradeCancelAll. SetParams must read
            // them back under the same names.
            p.TradeEnabled = TradingEnabled ;
            p.ShowTradeBalances = ShowTradeBalances;
            p.ShowTradeQTYTabs = ShowTradeQTYTabs;
            p.TradeShowSavedOrders = TradeShowSavedOrders;
            p.ShowTradeCancelAll = ShowCancelAll;
            p.ShowDisplaySize = ShowDisplaySize ;
            p.TradeShowTicket = TradeShowTicket;
            p.TradeTicketAutoHide = TradeTicketAutoHide;
            p.AccountKey = AccountKey;
            p.KeepAccountLinked = KeepAccountLinked;
            p.HighlightType = HighlightType;
            p.HighlightBlockSize = HighlightBlockSize;
            p.VolumeAlign= VolumeAlign;
            return p;
        }

        /// <summary>
        /// Sets the params when loading for the Level II Window
        /// </summary>
        /// <param name="value"></param>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // Base settings are applied first. The account key from any trade layout is passed
            // through StreamerSystem.ValidateAccountKey before it is assigned.
            var p = base.SetParams(value, InUIThread);
            if (p is MTLayoutTradeBase b)
            {
                AccountKey = StreamerSystem.ValidateAccountKey(b.AccountKey);
                KeepAccountLinked= b.KeepAccountLinked;
            }
            // A layout of another window type is wrapped in a new MTLayoutLevelII. If this window
            // is already loaded, its current settings are written into the wrapper so the apply
            // block below keeps them. CurrentView, HighlightType and HighlightBlockSize are not
            // copied, so they take the wrapper's values.
            if (p != null && p is not MTLayoutLevelII)
            {
                p = new MTLayoutLevelII(p);
                if (IsLoaded)
                {
                    ((MTLayoutLevelII)p).StreamerID = StreamerID;
                    ((MTLayoutLevelII)p).QuotesActive = QuotesActive;
                    ((MTLayoutLevelII)p).MirrorView = MirrorView;
                    ((MTLayoutLevelII)p).HideOddLots = HideOddLots;
                    ((MTLayoutLevelII)p).HidePostPreNYSE = HidePostPreNYSE;
                    ((MTLayoutLevelII)p).ShowOpenOrders = ShowOpenOrders;
                    ((MTLayoutLevelII)p).ShowLULD = ShowLULD;
                    ((MTLayoutLevelII)p).RoundLots = RoundLots;
                    ((MTLayoutLevelII)p).L2DataSort = L2DataSort;
                    ((MTLayoutLevelII)p).FontSizeIncrease = FontSizeIncrease;
                    ((MTLayoutLevelII)p).ColorSchemeID = ColorSchemeID;
                    ((MTLayoutLevelII)p).ShowAggregateLevels = ShowAggregateLevels;
                    ((MTLayoutLevelII)p).ShowAggregateGraph = ShowAggregateGraph;
                    ((MTLayoutLevelII)p).ShowLevelI = ShowLevelI;
                    ((MTLayoutLevelII)p).ShowVWAPExchangeRow = ShowVWAPExchangeRow;
                    ((MTLayoutLevelII)p).ShowPositionInfo = ShowPositionInfo;
                    ((MTLayoutLevelII)p).ShowGridLines = ShowGridLines;
                    ((MTLayoutLevelII)p).ShowImbalance = ShowImbalance;
                    ((MTLayoutLevelII)p).ShowSiteName = ShowSiteName;
                    ((MTLayoutLevelII)p).StreamRefreshInterval = StreamRefreshInterval;
                    ((MTLayoutLevelII)p).TradeEnabled = TradingEnabled;
                    ((MTLayoutLevelII)p).ShowTradeBalances = ShowTradeBalances;
                    ((MTLayoutLevelII)p).ShowTradeQTYTabs = ShowTradeQTYTabs;
                    ((MTLayoutLevelII)p).TradeShowSavedOrders = TradeShowSavedOrders;
                    ((MTLayoutLevelII)p).TradeShowTicket = TradeShowTicket;
                    ((MTLayoutLevelII)p).TradeTicketAutoHide = TradeTicketAutoHide;
                    ((MTLayoutLevelII)p).ShowTradeCancelAll = ShowCancelAll;
                    ((MTLayoutLevelII)p).ShowDisplaySize = ShowDisplaySize;
                    ((MTLayoutLevelII)p).VolumeAlign = VolumeAlign;
                }
            }
            // Applies every Level II setting from the layout. It uses the same property pairs as
            // GetParams, including the renamed trade fields.
            if (p is MTLayoutLevelII)
            {
                CurrentView = ((MTLayoutLevelII)p).CurrentView;
                QuotesActive = ((MTLayoutLevelII)p).QuotesActive;
                StreamerID = ((MTLayoutLevelII)p).StreamerID;
                MirrorView = ((MTLayoutLevelII)p).MirrorView;
                HideOddLots = ((MTLayoutLevelII)p).HideOddLots;
                HidePostPreNYSE = ((MTLayoutLevelII)p).HidePostPreNYSE;
                ShowOpenOrders = ((MTLayoutLevelII)p).ShowOpenOrders;
                RoundLots = ((MTLayoutLevelII)p).RoundLots;
                ShowLULD = ((MTLayoutLevelII)p).ShowLULD;
                L2DataSort = ((MTLayoutLevelII)p).L2DataSort;
                FontSizeIncrease = ((MTLayoutLevelII)p).FontSizeIncrease;
                ColorSchemeID = ((MTLayoutLevelII)p).ColorSchemeID;
                ShowAggregateLevels = ((MTLayoutLevelII)p).ShowAggregateLevels;
                ShowAggregateGraph = ((MTLayoutLevelII)p).ShowAggregateGraph;
                ShowLevelI = ((MTLayoutLevelII)p).ShowLevelI ;
                ShowVWAPExchangeRow = ((MTLayoutLevelII)p).ShowVWAPExchangeRow;
                ShowPositionInfo= ((MTLayoutLevelII)p).ShowPositionInfo;
                ShowGridLines = ((MTLayoutLevelII)p).ShowGridLines;
                ShowImbalance = ((MTLayoutLevelII)p).ShowImbalance;
                ShowSiteName = ((MTLayoutLevelII)p).ShowSiteName;
                StreamRefreshInterval = ((MTLayoutLevelII)p).StreamRefreshInterval;
                TradingEnabled = ((MTLayoutLevelII)p).TradeEnabled;
                ShowTradeBalances = ((MTLayoutLevelII)p).ShowTradeBalances;
                ShowTradeQTYTabs = ((MTLayoutLevelII)p).ShowTradeQTYTabs;
                TradeShowSavedOrders = ((MTLayoutLevelII)p).TradeShowSavedOrders;
                TradeShowTicket = ((MTLayoutLevelII)p).TradeShowTicket;
                TradeTicketAutoHide= ((MTLayoutLevelII)p).TradeTicketAutoHide;
                ShowCancelAll = ((MTLayoutLevelII)p).ShowTradeCancelAll;
                ShowDisplaySize = ((MTLayoutLevelII)p).ShowDisplaySize;
                HighlightType = ((MTLayoutLevelII)p).HighlightType;
                HighlightBlockSize = ((MTLayoutLevelII)p).HighlightBlockSize;
                VolumeAlign = ((MTLayoutLevelII)p).VolumeAlign;
            }
            // If no streamer is set, the fallback order is: the last level 2 source; then the last
            // level 1 source, but only if its site supports AggregatedQuotes_All; then
            // FindStreamer for the current symbol. If neither last source is set, StreamerID stays
            // blank.
            if (string.IsNullOrWhiteSpace(StreamerID))
            {
                if (!string.IsNullOrWhiteSpace(MTSettings.LastL2SourceID)) StreamerID = MTSettings.LastL2SourceID;
                else if (!string.IsNullOrWhiteSpace(MTSettings.LastL1SourceID))
                {
                    var site = MTSettings.CurrentApp.GetSite(MTSettings.LastL1SourceID);
                    if (site != null && site.Supports(StreamerSymbolSubType.AggregatedQuotes_All))
                        StreamerID = MTSettings.LastL1SourceID;
                    else
                    {
                        StreamerID = MTSettings.CurrentApp.FindStreamer(Symbol,StreamerSymbolSubType.AggregatedQuotes_All, null);
                    }
                }
            }
            // Runs after the account key and streamer are settled, since both may have changed
            // above.
            UpdateLocateReserveButton();
            return p;
        }

        /// <summary>
        /// Supplies the layout object type for this window, so base code that creates parameters
        /// gets an MTLayoutLevelII.
        /// </summary>
        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutLevelII();
        }

        /// <summary>
        /// With the layout applied, the grids get the view's columns (and the saved font size);
        /// the setters that rebuild them wait until the window is loaded. Trading restored on
        /// before the load (which only set its flag) now builds the ticket and its order. A layout
        /// without highlighting gets the default one, and the Display group's menus are filled.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            // A window closed during loading skips all of the setup below.
            if (IsClosed) return;
            if (TradingEnabled) SetTradingEnabled(true, true);
            // Highlight flags are validated before the columns are built and the depth is redrawn,
            // so the first paint uses valid flags.
            ValidateHighlightSettings();
            PopulateColumns();
            // A zero step with the saved FontSizeIncrease reapplies the stored increase without
            // changing it.
            if (FontSizeIncrease != 0) GridFontChange(0, true);
            UpdateL1Height();
            RedrawDepth();
            // The menu fills are posted rather than called, so they run after this method returns.
            UIPost(PopulateSources);
            UIPost(PopulateColors);
            UIPost(PopulatePanelsList);
            UIPost(PopulateColumnList);
            UIPost(PopulateRibOptions);
        }

        /// <summary>
        /// A new symbol (typed, or from the link group): the old symbol's stream stops, the book and
        /// quote are cleared, and the new symbol is streamed as the window's quotes/trading ask.
        /// </summary>
        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            StreamUnsubscribe(oldSymbol);
            ClearQuote();
            ClearGrid();
            // With quotes off but trading on, the symbol is still subscribed, using the (false,
            // true) arguments.
            if (QuotesActive) StreamSubscribe();
            else if (TradingEnabled) StreamSubscribe(false, true);
            TradeUpdateDefaults(true);
        }



        /// <summary>
        /// Builds the grow and shrink font tooltips in the ribbon's markup. They differ only in
        /// their heading. The current size is formatted with AppCulture, and a nonzero increase is
        /// added in parentheses: 1.5 shows as "(+1.5)", -2 as "(-2)", and 0 adds nothing.
        /// </summary>
        private void UpdateFontTootips()
        {
            var currentFontSize = Grid.CurrentFontSize.ToString("#0.##", MTSettings.AppCulture);
            string incMessage = null;
            if (FontSizeIncrease != 0) incMessage = " (" + FontSizeIncrease.ToString("+#0.##;-#0.##", MTSettings.AppCulture) + ")";
            var sb = new StringBuilder();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table>" +
                      "<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + currentFontSize + incMessage);
            sb.Append("</parm></div>" +
                      "<parm></parm><table><tr>" +
                      "  <td><parm></parm></td>" +
                      "  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = sb.ToString();


            sb.Clear();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table>" +
                      "<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + currentFontSize + incMessage);
            sb.Append("</parm></div>" +
                      "<parm></parm><table><tr>" +
                      "  <td><parm></parm></td>" +
                      "  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sb.ToString();

        }



        /// <summary>
        /// When trading is enabled, the trade control sees each action first, and a true result
        /// ends handling. Cases that return true stop here. Cases that break, such as Copy after
        /// CopyImage and Global_TradeTicket with trading off, fall through to base.MainAction.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            if ((TradingEnabled && TradeUC?.MainAction(menuAction, Symbols) == true)) return true;
            switch (menuAction)
            {
                case MTShortcuts.Action.Global_TradeTicket:
                    if (TradingEnabled)
                    {
                        SetTradeShowTicket(true);
                        return true;
                    }
                    break;
                case MTShortcuts.Action.Many_ChangeSource:
                    // If the source dropdown does not open, the Data tab is selected and then the
                    // previous tab is restored before trying again.
                    ribCmbSource.DroppedDown = true;
                    if (!ribCmbSource.DroppedDown)
                    {
                        var t = Ribbon.SelectedTab;
                        Ribbon.SelectedTab = ribbonTabData ;
                        Ribbon.SelectedTab = t;
                        ribCmbSource.DroppedDown = true;
                    }
                    return true;
                case MTShortcuts.Action.Many_ToggleStreamer:
                    // Toggling the start button and calling its click handler does the same thing
                    // a user click would. Nothing happens when the button is hidden.
                    if (ribToggleStart.Visible)
                    {
                        ribToggleStart.Pressed = !ribToggleStart.Pressed;
                        ribToggleStart_Click(ribToggleStart, new EventArgs());
                    }
                    return true;
                case MTShortcuts.Action.Many_ManualRefresh:
                    // With trading on, ForceRefresh is used. Otherwise the manual refresh handler
                    // runs only if its button is visible.
                    if (TradingEnabled) ForceRefresh();
                    else if (ribBtManualRefresh.Visible)
                    {
                        ribBtManualRefresh_Click(ribBtManualRefresh, new EventArgs());
                    }
                    return true;
                case MTShortcuts.Action.Reserved_EditCopy:
                    CopyImage(false);
                    break;
                case MTShortcuts.Action.Reserved_EditPaste:
                    return Paste();
                case MTShortcuts.Action.LevelII_ShowTradeTicket:
                    SetTradeShowTicket(!TradeShowTicket);
                    return true;
                case MTShortcuts.Action.LevelII_ShowPositions:
                    // The level 1 height is recalculated because the position info display was
                    // toggled.
                    ShowPositionInfo = !ShowPositionInfo;
                    UpdateL1Height();
                    return true;
                case MTShortcuts.Action.LevelII_HidePostPreNYSE:
                    HidePostPreNYSE = !HidePostPreNYSE;
                    return true;
            }
            return base.MainAction(menuAction, Symbols);
        }

        /// <summary>
        /// A new list is built on each read, so callers can change it freely.
        /// </summary>
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                var list = new List<MTShortcuts.Action>();
                list.Add(MTShortcuts.Action.Global_LevelII);
                list.Add(MTShortcuts.Action.Many_Backfill);
                list.Add(MTShortcuts.Action.Global_HistData);
                return list;
            }
        }
        /// <summary>
        /// A local paste is used only when a trade control exists and asks for it; otherwise the
        /// result is false.
        /// </summary>
        public override bool UseLocalPaste()
        {
            return TradeUC?.UseLocalPaste() ?? false;
        }

        /// <summary>
        /// Maps IMTData.Symbol to the window's StrSymbol.
        /// </summary>
        string IMTData.Symbol => StrSymbol;

        /// <summary>
        /// OldGridStyles is captured once, on the first style change, and reused after that. This
        /// way, switching to a non-theme style restores the grid's original styles rather than
        /// styles from an earlier theme. In that case the grid is excluded from the theme and set
        /// to Custom. splitLevel1 is excluded in both cases.
        /// </summary>
        protected override void OnBeforeChangingVisualStyle(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            if (OldGridStyles == null) OldGridStyles = Grid.Styles.BuildString(true);

            if (!MTRibbonForm.IsTheme(NewStyle))
            {
                ExcludedFromTheme = new List<string>() { "Grid" };
                // Setting the mapped FlexGrid style and then Custom, before parsing OldGridStyles,
                // puts the saved styles on top of the mapped ones.
                Grid.VisualStyle =  MTRibbonForm.FlexGridVisualStyle(NewStyle);
                Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                Grid.Styles.ParseString(OldGridStyles);
            }
            else
            {
                ExcludedFromTheme = new List<string>();
                Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            }
            ExcludedFromTheme.Add("splitLevel1");

        }

        /// <summary>
        /// Walks the whole control tree under C. Each TradeTicketBaseUC found has its trade button
        /// colors reset, and the window's panel positions are updated once per ticket found.
        /// </summary>
        public void RestoreButtonColors(Control C)
        {
            var c = C as TradeTicketBaseUC;
            if (c != null) ((TradeTicketBaseUC)c).SetColorTradeButtons();
            if(C as TradeTicketBaseUC != null) this.UpdatePanelPositions();
            foreach (Control Control in C.Controls)
            {
                RestoreButtonColors(Control);
            }
        }
    }
}
