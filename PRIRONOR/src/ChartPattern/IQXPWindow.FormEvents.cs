/*
 * Handles the IQXP window's lifecycle, layout persistence and user input. When quote streaming is
 * switched on or off, or the streamer changes, the handlers marshal work onto the UI thread
 * through UIPost to update the ribbon toggle, LED subscription and source combo. GetParams and
 * SetParams move the window's state to and from an MTLayoutIQXP. OnLoad, OnLoadCompleted and
 * OnLayoutLoaded apply fonts, populate sources, sounds and columns, and resume streaming. Closing
 * undoes the settings subscriptions and stops streaming. Grid drawing, clicks, the context menu,
 * keyboard shortcuts, the link cursor and panel sizing are handled here as well.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using C1.Win.C1FlexGrid;
using PRIRONOR.Util;
using System.Threading.Tasks;
using System.Threading;
using PRIRONOR.Trading;
using PRIRONOR.RScriptBase;
using C1.Win.C1Input;
using System.Drawing.Drawing2D;
using C1.Win.C1Ribbon;
using System.Diagnostics;
using System.Linq;
using System.Web;
using PRIRONOR.Threaded;
using Action = PRIRONOR.MTShortcuts.Action;

namespace PRIRONOR.ChartPattern
{
    /// <summary>
    /// Class for the IQXP Trader window.
    /// </summary>
    public partial class IQXPWindow : MTContentWindow, ISharableObject
    {
        private void Window_QuotesActiveChanged(object sender, EventArgs e)
        {
            // Streaming counts as active only when QuotesActive is true and StreamerID is not
            // blank. The same test decides both the button text and image and the Pressed state.
            UIPost(delegate (Object a)
            {
                // Start / stop the streamer.
                if (this.QuotesActive && !String.IsNullOrWhiteSpace(this.StreamerID))
                {
                    // With no current streamer the delegate returns at once, so the label, image
                    // and Pressed state keep their previous values.
                    if (CurrentStreamer == null) return;

                    // Subscribes only when not already subscribed, so turning streaming on twice
                    // does not attach the LED handler twice.
                    if (!LEDUpdater.IsLEDChangedSubscribed) LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;
                    this.ribToggleStart.Text = PRIRONOR.Util.MTTranslate.Main.GetMiscString("STOP", "STOP");
                    this.ribToggleStart.SmallImage = new Bitmap(PRIRONOR.Properties.Resources.StopSmall);
                }
                else
                {
                    LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;
                    this.ribToggleStart.Text = PRIRONOR.Util.MTTranslate.Main.GetMiscString("START", "START");
                    this.ribToggleStart.SmallImage = new Bitmap(PRIRONOR.Properties.Resources.StartSmall);
                }

                // Set toggle pressed.
                if (this.ribToggleStart.Pressed != (this.QuotesActive && !String.IsNullOrWhiteSpace(this.StreamerID)))
                    this.ribToggleStart.Pressed = this.QuotesActive && !String.IsNullOrWhiteSpace(this.StreamerID);
            }, null);
        }

        private void Window_StreamerIDChanged(object sender, EventArgs e)
        {
            // The LED updater is pointed at the new streamer right away on the calling thread. The
            // combo box update after it is queued to the UI thread.
            LEDUpdater.SetStreamer(this.StreamerID);

            UIPost(delegate (Object a)
            {
                // Force current selection to be correct.
                SiteSettingsGeneric CMBSite = null;
                if (this.ribCmbSource != null && this.ribCmbSource.SelectedItem != null)
                {
                    CMBSite = this.ribCmbSource.SelectedItem.Tag as SiteSettingsGeneric;
                }

                SiteSettingsGeneric lCurStreamer;
                // The site is looked up by StreamerID only when CurrentStreamer is set. Otherwise
                // lCurStreamer stays null and the combo box is left alone.
                if (this.CurrentStreamer == null)      // Need both if/else brackets to suppress warning about possible null assignment.
                    lCurStreamer = null;
                else
                    lCurStreamer = MTSettings.CurrentApp.GetSite(this.StreamerID);

                // The selection is changed only when the combo's site is a different object and a
                // site was found. The item is located by the site's name, so IndexOf returns -1 if
                // that name is not among the items.
                if (!Object.ReferenceEquals(CMBSite, lCurStreamer) && lCurStreamer != null)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine($"Window_StreamerIDChanged Changing CMB Selection from {CMBSite} to {lCurStreamer}");

                    this.ribCmbSource.SelectedIndex = this.ribCmbSource.Items.IndexOf(lCurStreamer.Name);
                }
            }, null);
        }

        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            // Each click grows the grid font by half a point through the same path as the
            // Ctrl+plus shortcut.
            GridFontChange(0.5f);
        }

        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-0.5f);
        }

        /// <summary>
        /// Used to determine order under Dynamic Window
        /// </summary>
        public override int DisplayGroup { get { return 30; } }

        /// <summary>
        /// Set the form caption
        /// </summary>
        public override void _setCaption()
        {
            this.Text = String.Format("IQXP - {0}", "BriroVia Trader");
        }

        /// <summary>
        /// Overridden so that we can apply the grid font size.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A change of zero reapplies the current grid font size without growing or shrinking
            // it.
            GridFontChange(0);
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);

            // Both populate steps are queued rather than run inline, so they execute on the UI
            // thread after load completes. IgnoreCMBSiteChange is then cleared so later source
            // selections are acted on.
            UIPost(PopulateSources);
            UIPost(PopulateSounds);
            this.IgnoreCMBSiteChange = false;
        }

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();

            // Applies the stored font increase to the grid and keeps the value the grid returns.
            FontSizeIncrease = Grid.FontSizeChange(FontSizeIncrease);

            // Clamps the stored volume into the track bar's 0 to 1000 range. For example, 1500
            // becomes 1000 and -5 becomes 0.
            this.barVolume.Value = Math.Max(Math.Min(this.SoundVolume, 1000), 0);
            this.rbSoundBid.Text = sSoundBid;
            this.rbSoundAsk.Text = sSoundAsk;
            this.rbSoundMid.Text = sSoundMid;
            this.rbCheckBid.Checked = PlaySoundBid;
            this.rbCheckAsk.Checked = PlaySoundAsk;
            this.rbCheckMid.Checked = PlaySoundMid;

            // Columns must exist before Populate fills rows into them.
            PopulateColumns();
            Populate();

            // The sort column is set on a background task after a 500 ms pause rather than inline.
            // Exceptions from it are logged under the given label.
            Task.Factory.StartNew(delegate
            {
                Thread.Sleep(500);
                SetSortColumn();
            }).LogExceptions("IQXPWindow - OnLoadCompleted - SetSortColumn", false);

            // A layout saved with quotes active resumes streaming as soon as it loads.
            if (QuotesActive) StreamSubscribe(false);

            // Combo change handling is re-enabled only after the columns, rows and stream are set
            // up.
            this.IgnoreCMBChange = false;

            UIPost(delegate (Object a)
            {
                this.NeedToRedrawMainBMP = true;
                if (this.panLast.Visible) this.panLast.Invalidate();
            }, null);

            this.btTicks.Top = this.Tabs.Top + 1;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        protected override MTLayoutBase GetParams()
        {
            MTLayoutIQXP rc = (MTLayoutIQXP)base.GetParams();

            // SaveView runs first so that CurrentView reflects the grid's present state before it
            // is copied.
            SaveView();
            rc.CurrentView = CurrentView;
            rc.StreamerID = StreamerID;
            rc.QuotesActive = QuotesActive;
            rc.FontSizeIncrease = FontSizeIncrease;
            // The symbols are copied into a new SerializableDictionary, so the layout does not
            // share the window's live dictionary.
            rc.Symbols = new SerializableDictionary<string, IQXPRec>(Symbols);
            rc.LastSymbol = LastSymbol;
            rc.LastSymbolInfo = LastSymbolInfo;
            rc.ColorSet = ColorSet;
            rc.SelectedTab = Tabs.SelectedIndex;
            rc.SoundVolume = SoundVolume;
            rc.PlaySoundBid = PlaySoundBid;
            rc.PlaySoundAsk = PlaySoundAsk;
            rc.PlaySoundMid = PlaySoundMid;
            rc.NumVol = numVol.Value;
            rc.SoundDelay = Convert.ToInt32(numSoundDelay.Value);
            rc.sSoundBid = sSoundBid;
            rc.sSoundAsk = sSoundAsk;
            rc.sSoundMid = sSoundMid;

            return rc;
        }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // The base class applies its own fields first. Its returned object is what this method
            // inspects and returns.
            value = base.SetParams(value, InUIThread);

            if (value is MTLayoutIQXP)
            {
                CurrentView = (value as MTLayoutIQXP).CurrentView;
                FontSizeIncrease = (value as MTLayoutIQXP).FontSizeIncrease;
                StreamerID = (value as MTLayoutIQXP).StreamerID;
                QuotesActive = (value as MTLayoutIQXP).QuotesActive;
                // Null symbols or a null colour set in the layout keep the window's current values
                // instead of clearing them. The colour set is initialised either way.
                if ((value as MTLayoutIQXP).Symbols != null) Symbols = new TDictionary<string, IQXPRec>((value as MTLayoutIQXP).Symbols);
                LastSymbol = (value as MTLayoutIQXP).LastSymbol;
                LastSymbolInfo = (value as MTLayoutIQXP).LastSymbolInfo;
                if ((value as MTLayoutIQXP).ColorSet != null) ColorSet = (value as MTLayoutIQXP).ColorSet;
                ColorSet.InitAll();
                Tabs.SelectedIndex = (value as MTLayoutIQXP).SelectedTab;
                SoundVolume = (value as MTLayoutIQXP).SoundVolume;
                PlaySoundBid = (value as MTLayoutIQXP).PlaySoundBid;
                PlaySoundAsk = (value as MTLayoutIQXP).PlaySoundAsk;
                PlaySoundMid = (value as MTLayoutIQXP).PlaySoundMid;
                numVol.Value = ((value as MTLayoutIQXP).NumVol == 0M) ? 100M : (value as MTLayoutIQXP).NumVol;  // Set '0' defaults on older layout value objects to 100.
                numSoundDelay.Value = ((value as MTLayoutIQXP).SoundDelay == 0) ? 10 : (value as MTLayoutIQXP).SoundDelay;   // Set '0' defaults on older layout value objects to 10.
                // The field is read back from the control so it matches the value shown, including
                // the substituted default of 10.
                SoundDelay = Convert.ToInt32(numSoundDelay.Value);
                sSoundBid = (value as MTLayoutIQXP).sSoundBid;
                sSoundAsk = (value as MTLayoutIQXP).sSoundAsk;
                sSoundMid = (value as MTLayoutIQXP).sSoundMid;
            }
            else if (value != null)
            {
                // A layout of another type is wrapped in a new MTLayoutIQXP and filled from the
                // window's current state. A non-null value returned from here is therefore always
                // an MTLayoutIQXP.
                value = new MTLayoutIQXP(value);
                (value as MTLayoutIQXP).CurrentView = CurrentView;
                (value as MTLayoutIQXP).FontSizeIncrease = FontSizeIncrease;
                (value as MTLayoutIQXP).StreamerID = StreamerID;
                (value as MTLayoutIQXP).QuotesActive = QuotesActive;
                (value as MTLayoutIQXP).Symbols = new SerializableDictionary<string, IQXPRec>(Symbols);
                (value as MTLayoutIQXP).LastSymbol = LastSymbol;
                (value as MTLayoutIQXP).LastSymbolInfo = LastSymbolInfo;
                (value as MTLayoutIQXP).ColorSet = ColorSet;
                (value as MTLayoutIQXP).SelectedTab = Tabs.SelectedIndex;
            }

            // A layout with no streamer falls back to the last Level 1 source ID from settings.
            if (String.IsNullOrWhiteSpace(StreamerID)) StreamerID = MTSettings.LastL1SourceID;

            SetSortColumn();

            return value;
        }

        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutIQXP();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.Cancel) return;   // If not closing, then get out.

            // Runs only when the close was not cancelled by the base class or another handler.
            MTSettings.CloseIQXPTicksWindow();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // Each settings event is detached here, and the window is deregistered as the
                // current IQXP window. A failure is logged, and the finally block still lets the
                // base class finish closing.
                MTSettings.DisplayTimeZoneIDChanged -= new PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
                MTSettings.GridSettingsChanged -= new PropertyChangedEventHandler(MTSettings_GridSettingsChanged);
                MTSettings.TypeFormatChanged -= new PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
                MTSettings.AppCultureChanged -= new PropertyChangedEventHandler(MTSettings_AppCultureChanged);
                MTSettings.WindowManagementChanged -= new PropertyChangedEventHandler(MTSettings_WindowManagementChanged);
                MTSettings.Portfolios.ValueChanged -= Portfolios_ValueChanged;
                MTSettings.CurrentIQXPWindow = null;
            }
            catch (Exception Ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"IQXP - Cleanup onFormClosed - Streamer Unsubscribe. Form: {this.Name}", null, Ex, "CLEANUP");
            }
            finally
            {
                base.OnFormClosed(e);
            }

            try
            {
                // A stream unsubscribe and the application shutdown check follow. An
                // ArgumentNullException from either is swallowed so that closing continues.
                StreamUnsubscribe();       // Should already be taken care of, but just in case...
            }
            catch (ArgumentNullException) { }

            try
            {
                MTSettings.CurrentApp.CheckShutdown();
            }
            catch (ArgumentNullException) { }
        }

        public override List<MTSymbol> MainActionSymbols
        {
            get
            {
                return GetSelectedMTSymbols();
            }
        }

        public override List<Action> MainPopupMenuExcludeItems
        {
            get
            {
                // A new list is built on each read. It excludes backfill and historical data from
                // the shared popup menu.
                List<Action> rc = new List<Action>();

                rc.Add(Action.Many_Backfill);
                rc.Add(Action.Global_HistData);

                return rc;
            }
        }

        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<Action> ExcludeItems = null)
        {
            // The caller's Symbols list is cleared and refilled here. Only a single selected row
            // with an IQXPRec contributes a symbol, so a multi-row selection passes an empty list
            // to the base class.
            Symbols.Clear();

            // The base class does 99% of what is required so handle the symbols then call it.
            if (Grid.Rows.Selected.Count == 1)
            {
                Row row = Grid.Rows.Selected[0];

                if (row.UserData is IQXPRec)
                {
                    Symbols.Add(new MTSymbol((row.UserData as IQXPRec).Symbol));
                }
            }

            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

            // Add the copy items at the end.
            try
            {
                menu.Items.Add(new ToolStripSeparator());

                // The Copy item is appended after the base items. Its shortcut text comes from the
                // user's keyboard settings for the edit-copy action.
                ToolStripMenuItem checkmenu = new ToolStripMenuItem() { Text = "Copy", Name = "Copy", Tag = Action.Reserved_EditCopy };
                SetToolStripMenuItemShortcut(checkmenu, MTSettings.KeyboardShortcuts.GetActionKey(Action.Reserved_EditCopy));

                checkmenu.Enabled = true;
                // Copy puts the selected rows on the clipboard.
                checkmenu.Click += (sender, e) => Copy();
                menu.Items.Add(checkmenu);
            }
            catch (Exception Ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex, null);
            }
        }

        public override bool MainAction(Action menuAction, List<MTSymbol> Symbols)
        {
            // The symbol list is rebuilt the same way as for the popup menu.
            Symbols.Clear();

            if (Grid.Rows.Selected.Count == 1)
            {
                Row row = Grid.Rows.Selected[0];

                if (row.UserData is IQXPRec)
                {
                    Symbols.Add(new MTSymbol((row.UserData as IQXPRec).Symbol));
                }
            }

            switch (menuAction)
            {
                // Copy is handled here and reported as done. Every other action goes to the base
                // class with the rebuilt symbols.
                case Action.Reserved_EditCopy:
                    Copy();
                    return true;
                default:
                    return base.MainAction(menuAction, Symbols);
            }
        }

        /// <summary>
        /// Dispose managed objects owned directly by this Form object, then call the superclass method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // DDManager and LinkTimer are disposed whenever Dispose runs, whatever the value of
            // disposing.
            if (DDManager != null)
                DDManager.Dispose();

            if (LinkTimer != null)
                LinkTimer.Dispose();

            base.Dispose(disposing);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (EditingTextSoNoNewSymbol) return false;    // Shortcuts do not make sense when editing text or pressing bar chart keys.

            // The base class and the font shortcuts both see the key before the Delete check.
            bool rc = base.ProcessCmdKey(ref msg, keyData);

            rc = rc || ProcessShortcuts(keyData);

            // Delete removes the selected rows through the delete button's handler, but only when
            // focus is not in a text box or numeric field, where Delete must edit text. Returning
            // true marks the key as handled.
            if (keyData == Keys.Delete && !(this.ActiveControl is C1TextBox) && !(this.ActiveControl is MTNumericUpDown))
            {
                btDel_Click(null, EventArgs.Empty);
                return true;
            }

            return false;
        }

        protected bool ProcessShortcuts(Keys keyData)
        {
            switch (keyData)
            {
                // The numeric keypad keys and the main keyboard keys, with or without Shift, are
                // all accepted. Each press changes the font by half a point.
                case Keys.Control | Keys.Add:
                case Keys.Control | Keys.Oemplus:
                case Keys.Shift | Keys.Control | Keys.Oemplus:
                    GridFontChange(0.5f);
                    break;
                case Keys.Control | Keys.Subtract:
                case Keys.Control | Keys.OemMinus:
                case Keys.Shift | Keys.Control | Keys.OemMinus:
                    GridFontChange(-0.5f);
                    break;
            }

            return false;
        }

        /// <summary>
        /// Updates the mouse cursor to hand if over a linkable cell.
        /// </summary>
        private void UpdateLinkCursor()
        {
            try
            {
                // Don't want to change cursor if not linking.
                if (SymbolLinkColor == MTLinkColor.None || !MTSettings.SymbolLinkMgr.IsGroupSubscribed(SymbolLinkColor))
                {
                    // When linking is off or the link group has no subscribers, a link cursor
                    // still showing is replaced by the default cursor. Nothing else is done.
                    if (showingLinkCursor)
                    {
                        AdvancedCursor = defaultCursor;
                        if (MTLogging.Level(11)) Trace.WriteLine($"IQXPWindow - UPDATE CURSOR - Set Cursor to Default1 ({AdvancedCursor.Tag}). Handle is {AdvancedCursor.Handle}");
                        showingLinkCursor = false;
                    }
                    return;
                }
                else
                {
                    HitTestInfo HitInfo = Grid.HitTest();

                    if (IsLinkableRow(HitInfo.Row))
                    {
                        // Within a linkable row, the cursor flips only when being over the symbol
                        // column disagrees with the current state. For example, over the symbol
                        // column with showingLinkCursor false, the pin cursor is set. Over another
                        // column with it true, the default returns.
                        if (colSymbol == null || showingLinkCursor == (HitInfo.Column == colSymbol.Index)) return;        // We need to be over the symbol column and/or need the state to toggle.

                        AdvancedCursor = showingLinkCursor ? defaultCursor : PinCursor;
                        showingLinkCursor = !showingLinkCursor;
                        if (MTLogging.Level(11)) Trace.WriteLine($"IQXPWindow - UPDATE CURSOR - Set Cursor to {AdvancedCursor.Tag}. Handle is {AdvancedCursor.Handle}");
                    }
                    else
                    {
                        // Outside a linkable row, the cursor is reset only if the pin cursor is
                        // showing.
                        if (!showingLinkCursor) return;     // We already have the default cursor.
                        AdvancedCursor = defaultCursor;
                        showingLinkCursor = false;
                        if (MTLogging.Level(11)) Trace.WriteLine($"IQXPWindow - UPDATE CURSOR - Set Cursor to Default2 ({AdvancedCursor.Tag}). Handle is {AdvancedCursor.Handle}");
                        return;
                    }
                }
            }
            catch (Exception Ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex, null);
            }
        }

        /// <summary>
        /// Returns whether the row is linkable.
        /// </summary>
        private bool IsLinkableRow(int rowIndex)
        {
            // Negative indexes and fixed header rows are never linkable.
            if (rowIndex < 0 || rowIndex < Grid.Rows.Fixed) return false;
            return (!String.IsNullOrWhiteSpace((Grid.Rows[rowIndex].UserData as MTTradeLogRec)?.Symbol));
        }

        private void panSelected_Resize(object sender, EventArgs e)
        {
            // The four buttons share the panel width minus a 4-pixel margin on each side. Each
            // gets its text width plus an equal share of the leftover, with 5-pixel gaps between
            // them.
            int ActualWidth = panSelected.Width - 8;

            int[] Width = new int[4];
            C1Button[] Buttons = new C1Button[] { btOn, btOff, btDel, btClear };

            int iTotalWidth = 0;
            for (int i = 0; i < 4; i++)
            {
                C1Button iB = Buttons[i];

                Width[i] = Convert.ToInt32(iB.Text.Measure(iB.Font).Width);
                iTotalWidth += Width[i] + 5;
            }

            iTotalWidth -= 5;

            // For example, a 208-pixel panel gives 200. Four 30-pixel texts plus three gaps total
            // 135. Each button gets (200 - 135) / 4 = 16 extra and becomes 46 wide, at lefts 4,
            // 55, 106 and 157. A panel narrower than the texts gives a negative share, so the
            // buttons shrink.
            int iIncrement = (ActualWidth - iTotalWidth) / 4;
            int iLeft = 4;
            for (int i = 0; i < 4; i++)
            {
                Buttons[i].Left = iLeft;
                Buttons[i].Width = Width[i] + iIncrement;
                iLeft += Buttons[i].Width + 5;
            }
        }

        private void AddSymbols(List<String> syms, decimal vol)
        {
            foreach (String sym in syms)
            {
                // Each symbol gets a new record built with true and the given volume. The grid is
                // repopulated once, after all symbols have been added.
                IQXPRec rec = new IQXPRec(sym, true, vol);
                Symbols.Add(sym, rec);
            }
            Populate();
        }

        private void Grid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            // The header row and the On and symbol columns are drawn with their stored contents.
            if (e.Row == 0)
            {
                e.DrawCell();
            }
            else if (e.Col == colOn || e.Col == colSym)
            {
                e.DrawCell();
            }
            else
            {
                // Every other column is refreshed from the row's IQXPRec just before drawing, so
                // the grid always shows the record's current values. Volume is shown in its short
                // form, with a "$" prefix when the record is a dollar volume.
                IQXPRec rec = Grid.Rows[e.Row].UserData as IQXPRec;
                if (e.Col == colVol)
                {
                    if (rec.DollarVolume)
                        Grid[e.Row, e.Col] = "$" + rec.Vol.NiceFormat(null, true);
                    else
                        Grid[e.Row, e.Col] = rec.Vol.NiceFormat(null, true);
                }
                else if (e.Col == colBids)
                    Grid[e.Row, e.Col] = rec.Bids;
                else if (e.Col == colAsks)
                    Grid[e.Row, e.Col] = rec.Asks;
                else if (e.Col == colMid)
                    Grid[e.Row, e.Col] = rec.Mid;
                else if (e.Col == colTot)
                    Grid[e.Row, e.Col] = rec.Tot;

                Color FB = e.Style.Border.Color;
                e.Style.Border.Color = e.Style.Border.Color.Fade(e.Style.BackColor, 0.5);
                e.Style.Border.Color = FB;
                e.DrawCell();
            }
        }

        private void IQXPWindow_Resize(object sender, EventArgs e)
        {
            try
            {
                // The button stretches to the space right of it, but at most twice its text width
                // and never below 1 pixel. For example, a 40-pixel text with 100 pixels free gives
                // 80.
                int width = panelEditSymbols.Width - btSetSelected.Left - 4;
                width = Math.Max(1, Convert.ToInt32(Math.Min(width, (btSetSelected.Text.Measure(btSetSelected.Font)).Width * 2)));
                btSetSelected.Width = width;

                if (Tabs.SelectedIndex == 0)
                {
                    panLast.Invalidate();       // For the 'pin' graphic.
                }

                // The controls are stacked top to bottom, with each one placed relative to the one
                // above it. This order must be kept, because every position reads a value set just
                // before it.
                numVol.Top = labVol.Bottom + 3;
                btSetSelected.Location = new Point(numVol.Right + 6, numVol.Top);
                btSetSelected.Height = numVol.Height;

                labAdHoc.Top = numVol.Bottom + 3;

                panSyms.Top = labAdHoc.Top + (labAdHoc.Height / 2);
                // The ad hoc panel's height allows for three lines of text in the grid font, plus
                // half the label height and the padding.
                panSyms.Height = (labAdHoc.Height / 2) + 5 + Convert.ToInt32("Add".Measure(Grid.Font).Height * 3F) + 5 + 5;

                // The Add button is about 11/6 times the width of the word "Add" and 1.5 times its
                // height, in the grid font, so it scales with the grid font.
                btAddHoc.Width = Convert.ToInt32("Add".Measure(Grid.Font).Width * 11F / 6F);
                btAddHoc.Top = (labAdHoc.Height / 2) + 2;
                btAddHoc.Left = panSyms.Width - 5 - btAddHoc.Width;
                btAddHoc.Height = Convert.ToInt32("Add".Measure(Grid.Font).Height * 9F / 6F);

                txtAdHoc.Width = panSyms.Width - 5 - btAddHoc.Width - 5 - 5;
                txtAdHoc.Left = 5;
                txtAdHoc.Top = btAddHoc.Top;
                txtAdHoc.Height = panSyms.Height - 5 - txtAdHoc.Top;

                // The help icon is centred in the area right of the text box and below the Add
                // button.
                picHelp.Location = new Point(txtAdHoc.Width + (panSyms.Width - txtAdHoc.Width) / 2 - picHelp.Width / 2, btAddHoc.Bottom + (panSyms.Height - btAddHoc.Bottom) / 2 - picHelp.Height / 2);

                labSelected.Top = panSyms.Bottom + 3;
                panSelected.Height = btAddHoc.Height + 2 + (labSelected.Height / 2) + 7;

                btOn.Height = btOff.Height = btDel.Height = btClear.Height = btAddHoc.Height;
                // The four selection buttons share the Add button's height and sit just under the
                // middle of the panel's label.
                btOn.Top = btOff.Top = btDel.Top = btClear.Top = 2 + (labSelected.Height / 2);
                panSelected.Top = labSelected.Top + (labSelected.Height / 2);

                labSoundSep.Top = panSelected.Bottom + 3;
                panPort.Top = labSoundSep.Top + (labSoundSep.Height / 2);

                btTicks.Top = Tabs.Top + 1;
            }
            catch (Exception Ex)
            {
                MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
                MTError.AddError(Error);
            }
        }

        private void Grid_MouseClick_1(object sender, MouseEventArgs e)
        {
            try
            {
                HitTestInfo HitInfo = Grid.HitTest(e.Location);
                // Clicks below the header on the On column flip the record's On flag and write it
                // back to the cell. While quotes are streaming, they also subscribe or unsubscribe
                // that symbol.
                if (HitInfo.Row > 0 && HitInfo.Column == colOn)
                {
                    IQXPRec rec = Grid.Rows[HitInfo.Row].UserData as IQXPRec;
                    if (rec != null)
                    {
                        rec.On = !rec.On;
                        Grid[HitInfo.Row, HitInfo.Column] = rec.On;
                        OnGridChanged();

                        if (this.QuotesActive)
                        {
                            if (rec.On)
                                StreamSubscribe(false);
                            else
                                StreamUnsubscribe(new MTSymbol(rec.Symbol));
                        }
                    }
                }

                // A right click on a data row, when a link colour is set, sends the row's symbol
                // to that link group.
                if (HitInfo.Row > 0 && e.Button == MouseButtons.Right)
                {
                    if (SymbolLinkColor != MTLinkColor.None)
                    {
                        var rec = Grid.Rows[HitInfo.Row].UserData as IQXPRec;
                        if (rec != null)
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, new MTSymbol(rec.Symbol), "IQXP.MouseClick");
                    }
                }
            }
            catch (Exception Ex)
            {
                MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
                MTError.AddError(Error);
            }
        }

        private void OnGridChanged()
        {

        }

    }
}
