/*
 * Handles the portfolio window's ribbon and the quote grid's streamer changes. When the streamer
 * changes, the manual-refresh controls are shown or hidden, and the source combo box and status
 * are resynced in a deferred UI-thread callback. The backfill split buttons rebuild their
 * drop-down menus each time they open, and every entry ends in a call to Backfill with a source
 * and subtype. The font buttons resize the main grid and keep the index panel at a stored offset
 * from it, held in IndexFontSizeIncrease. The column-layout buttons load and save layouts through
 * the recent-file list.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1Tile;
using Microsoft.Win32;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using MTError = PRIRONOR.Util.MTError;
using MTErrorObj = PRIRONOR.Util.MTErrorObj;
using MTWL = PRIRONOR.Util.MTLogging;
using StreamerSymbolSubType = PRIRONOR.Shared.StreamerSymbolSubType;

namespace PRIRONOR
{
    public partial class PortfolioWindow : MTContentWindow, IQuoteWindow
    {
        #region Quote Grid Event Handlers

        /// <summary>
        /// Runs the quotes-active handling first, then re-applies refresh settings and ribbon
        /// visibility for whatever streamer the grid now uses.
        /// </summary>
        private void QuoteGrid_StreamerIDChanged(object sender, EventArgs e)
        {
            if (MTWL.Level(GROUP_COUNTER_INC)) Trace.WriteLine(string.Format("PortfolioWindow.Window_StreamerIDChanged RECEIVED PORTSymbol={0}, WinID={1}", StrSymbol, WinID), "~INF~");

            QuoteGrid_QuotesActiveChanged(sender, e);

            // Assigning the property to its own value runs its setter again, now against the new
            // streamer.
            QuoteGrid.AutoRefreshTimeFrameID = QuoteGrid.AutoRefreshTimeFrameID;

            var S = QuoteGrid.CurrentStreamer;
            // The manual-refresh controls are hidden in three cases: there is no streamer, the
            // streamer's snapshot flags lack Manual (the bitwise AND is zero), or it reports a
            // positive fixed delayed refresh interval.
            if (S == null || (S.SupportedSnapTypes & StreamerSnapSupport.Manual) == 0 || S.GetFixedRefreshInterval(StreamerSymbolSubType.FIXEDDELAYED) > 0)
            {
                ribStartSeparator.Visible = ribFreqSeparator.Visible = ribRefreshRate.Visible = ribBtManualRefresh.Visible = false;   // no manual refresh if we do not have a snapshot source.
            }
            else
            {
                ribStartSeparator.Visible = ribFreqSeparator.Visible = ribRefreshRate.Visible = ribBtManualRefresh.Visible = true;

            }
            LEDUpdater.SetStreamer(QuoteGrid.StreamerID);

            // The rest runs later through UIPost, so the window may already be closed or disposed
            // by the time it executes; the first check covers that.
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                // make sure the combobox shows the right source
                if (ribCmbSource.Items.Count > 0)
                {
                    RScriptBase.SiteSettingsGeneric cmb = null;
                    if (ribCmbSource.SelectedItem != null)
                    {
                        cmb = ribCmbSource.SelectedItem.Tag as RScriptBase.SiteSettingsGeneric;
                    }
                    // Stays null when the grid has no streamer ID, and then the combo selection is
                    // left as it is.
                    RScriptBase.SiteSettingsGeneric gridsite = null;
                    if (QuoteGrid.StreamerID != null)
                    {
                        gridsite = MTSettings.CurrentApp.GetSite(QuoteGrid.StreamerID);
                    }
                    // The selection is changed only when the grid's site exists and is a different
                    // object from the one tagged on the selected item. This avoids reselecting,
                    // and logging, when the two already match.
                    if (!ReferenceEquals(cmb, gridsite) && gridsite != null)
                    {
                        if (MTWL.Level(GROUP_COUNTER_INC)) Trace.WriteLine(string.Format("PortfolioWindow.Window_StreamerIDChanged Changing CMB Selection from {0} to {1}, PORTSymbol={2}, WinID={3}", ribCmbSource.SelectedItem, gridsite, StrSymbol, WinID), "~INF~");
                        // Items are looked up by the site's Name string, not by the site object
                        // held in each item's Tag.
                        ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(gridsite.Name);
                    }
                }
                // we need to update the rib source combo which state buttons are shown.
                GetStreamerStateUpdates();
                UpdateStatusCopyright();
            });
        }

        #endregion

        #region Ribbon Event Handlers

        /// <summary>
        /// Shared by the color-scheme buttons: ForIndices picks the index panel instead of the main
        /// grid. It returns quietly if the sender is not a RibbonItem, the target grid is missing,
        /// the Tag is not a ColorScheme, or that scheme is already active. Exceptions are logged
        /// instead of propagated.
        /// </summary>
        private void ribColorsClickHandler(object sender, bool ForIndices)
        {
            try
            {
                var ribItem = sender as RibbonItem;
                if (ribItem == null) return;

                // Color squares are toggle buttons, so the clicked one is forced to the pressed
                // state.
                if (ribItem is RibbonToggleButton) (ribItem as RibbonToggleButton).Pressed = true; // for color squares
                BaseQuoteGridUC quoteGrid = ForIndices ? _indexPanelUC : QuoteGrid;
                if (quoteGrid == null) return;

                ColorScheme cs = ribItem.Tag as ColorScheme;
                if (cs == null || cs.ID == quoteGrid.Grid.ColorSchemeID) return;
                if (MTWL.Level(GROUP_COUNTER_INC)) Trace.WriteLine("PORTFOLIO - ribColors_SelectedIndexChanged for " + (ForIndices ? "INDICES" : "Main GRID") + " Changing ColorSchemeID from " + quoteGrid.Grid.ColorSchemeID + " to " + cs.ID);
                // The scan-manager restart flag is set and the view saved before the scheme is
                // switched.
                quoteGrid.ScanManagerRestartNeeded = true;
                quoteGrid.SaveView();
                quoteGrid.SetColorScheme(cs.ID);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }


        #region Backfill

        /// <summary>
        /// Only a string Tag equal to "HIST" selects historical backfill with the historical
        /// default source. Any other Tag, including a missing or non-string one (mapped to ""),
        /// uses the intraday default source and default type.
        /// </summary>
        private void ribBtBackfillAll_Click(object sender, EventArgs e)
        {
            string but_id = (sender is RibbonItem && (sender as RibbonItem).Tag is string) ? (string)(sender as RibbonItem).Tag : "";
            if (but_id.Equals("HIST")) Backfill(MTSettings.DefaultHistBackfillSourceID, StreamerSymbolSubType.BACKFILLHIST);
            else Backfill(MTSettings.DefaultBackfillSourceID, MTSettings.DefaultBackfillType);
        }

        /// <summary>
        /// The menu is rebuilt on every drop-down, so it reflects the current default source and
        /// settings.
        /// </summary>
        private void ribBtBackfillAll_DropDown(object sender, EventArgs e)
        {
            string but_id = (sender is RibbonItem && (sender as RibbonItem).Tag is string) ? (string)(sender as RibbonItem).Tag : "";
            if (but_id.Equals("HIST")) PopulateRibHistBackfill(ribBtHistBackfillAll, null);
            else PopulateRibBackfill(ribBtBackfillAll, null);
        }

        /// <summary>
        /// Clears the split button and rebuilds it in this order: a source label, the OHLC and TICK
        /// entries the source supports, "Backfill Using", a separator and "Change Default Source".
        /// A null or whitespace passedSymbol is shown as the translated "All Symbols" text.
        /// </summary>
        private void PopulateRibBackfill(RibbonSplitButton button, string passedSymbol = null)
        {
            if (IsClosed || IsDisposed) return;

            string sym = passedSymbol;
            if (string.IsNullOrWhiteSpace(sym)) sym = MTTranslate.Main.GetMiscString("ALLSYMBOLS", "All Symbols");

            // identify streamer
            string streamerID = MTSettings.DefaultBackfillSourceID;
            StreamerSymbolSubType backfilltype = MTSettings.DefaultBackfillType;
            RScriptBase.SiteSettingsGeneric siteinfo = null;
            string label = null;
            siteinfo = MTSettings.CurrentApp.GetSite(streamerID);
            // Falls back to the SMART site when the configured default source ID is unknown.
            if (siteinfo == null) // it should not happen! this is a failsafe!
            {
                siteinfo = MTSettings.CurrentApp.GetSite("SMART");
                backfilltype = StreamerSymbolSubType.BACKFILLEOD;
            }
            label = MTTranslate.Main.GetMiscString("SOURCE:", "Source: ") + siteinfo.Name;


            // setup expected source
            // behavior is to allow selecting any source regardless of the SMART setting.
            if (siteinfo.ID == "SMART")
            {
                string smartloc = GetBFSource("SMART", StreamerSymbolSubType.BACKFILLEOD, ActiveWindowSymbolStr, StreamerID);
                RScriptBase.SiteSettingsGeneric smartsite = null;
                // If the returned ID is not a known site, the SMART site itself is kept. If no
                // location comes back at all, smartsite stays null and the label is not extended.
                if (smartloc != null) smartsite = MTSettings.CurrentApp.GetSite(smartloc) ?? siteinfo;
                if (smartsite != null)
                {
                    siteinfo = smartsite;
                    label = label + " (" + siteinfo.ShortName + ")";
                }
            }

            // create menu
            RibbonButton rib;
            rib = null;   // some compilers can't track usage of rib properly
            button.Items.Clear();
            button.Items.Add(new RibbonLabel(label));
            if (siteinfo != null)
            {
                // Entries are offered only for subtypes the resolved site supports, so a source
                // without tick support shows no TICK entry.
                if (siteinfo.Supports(StreamerSymbolSubType.BACKFILLEOD))
                {
                    rib = new RibbonButton(string.Format(MTTranslate.Main.GetMiscString("PORTBACKFILLOHLC", "Backfill {0} with OHLC data"), sym)) { Name = "ribBFDefaultBackfill" };
                    // Bold marks the default type: OHLC is bold unless the default is tick, and
                    // TICK is bold only when it is. When both entries appear, exactly one of them
                    // is bold.
                    if (MTSettings.DefaultBackfillType != StreamerSymbolSubType.BACKFILLTICK) rib.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
                    // These handlers read MTSettings when clicked and pass the default backfill
                    // source ID, not the resolved site shown in the label.
                    rib.Click += new EventHandler((a, b) => { Backfill(MTSettings.DefaultBackfillSourceID, StreamerSymbolSubType.BACKFILLEOD); });
                    button.Items.Add(rib);
                }
                if (siteinfo.Supports(StreamerSymbolSubType.BACKFILLTICK))
                {
                    rib = new RibbonButton(string.Format(MTTranslate.Main.GetMiscString("PORTBACKFILLTICK", "Backfill {0} with TICK data"), sym)) { Name = "ribBFDefaultBackfillTICK" };
                    if (MTSettings.DefaultBackfillType == StreamerSymbolSubType.BACKFILLTICK) rib.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
                    rib.Click += new EventHandler((a, b) => { Backfill(MTSettings.DefaultBackfillSourceID, StreamerSymbolSubType.BACKFILLTICK); });
                    button.Items.Add(rib);
                }
            }

            rib = new RibbonButton();
            rib.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLUSING", "Backfill {0} Using ..."), sym);
            // BackfillUsing_Click reads this Tag; any value other than "HIST" is treated as
            // intraday.
            rib.Tag = "INTRADAY";
            rib.Name = "ribBFBackfillUsing";
            rib.Click += BackfillUsing_Click;
            rib.ToolTip = MTTranslate.Main.GetMiscString("PORTBACKFILLUSINGTIP", "Backfill using a Backfill source other than the default");
            button.Items.Add(rib);

            button.Items.Add(new RibbonSeparator());

            rib = new RibbonButton(MTTranslate.Main.GetMiscString("BF_CHANGESOURCE", "Change Default Source ..."));
            rib.Tag = "INTRADAY";
            rib.Name = "ribBFChangeDefSource";
            rib.Click += BackfillChangeDefault_Click;
            // Kept off the Quick Access Toolbar.
            rib.CanBeAddedToQat = false;
            button.Items.Add(rib);

        }


        /// <summary>
        /// Historical counterpart of PopulateRibBackfill. It shows a single backfill entry that
        /// always uses BACKFILLHIST with the historical default source. The SMART lookup here uses
        /// StrSymbol instead of ActiveWindowSymbolStr.
        /// </summary>
        private void PopulateRibHistBackfill(RibbonSplitButton button, string passedSymbol = null)
        {
            if (IsClosed || IsDisposed) return;

            string sym = passedSymbol;
            if (string.IsNullOrWhiteSpace(sym)) sym = MTTranslate.Main.GetMiscString("ALLSYMBOLS", "All Symbols");

            // identify streamer
            string streamerID = MTSettings.DefaultHistBackfillSourceID;
            RScriptBase.SiteSettingsGeneric siteinfo = null;
            string label = null;
            siteinfo = MTSettings.CurrentApp.GetSite(streamerID);
            // An unknown historical default source falls back to the SMART site, as in the
            // intraday menu.
            if (siteinfo == null) // it should not happen! this is a failsafe!
            {
                siteinfo = MTSettings.CurrentApp.GetSite("SMART");
            }
            label = MTTranslate.Main.GetMiscString("SOURCE:", "Source: ") + siteinfo.Name;

            // setup expected source
            // behavior is to allow selecting any source regardless of the SMART setting.
            if (siteinfo.ID == "SMART")
            {
                string smartloc = GetBFSource("SMART", StreamerSymbolSubType.BACKFILLEOD, StrSymbol, StreamerID);
                RScriptBase.SiteSettingsGeneric smartsite = null;
                if (smartloc != null) smartsite = MTSettings.CurrentApp.GetSite(smartloc) ?? siteinfo;
                if (smartsite != null)
                {
                    siteinfo = smartsite;
                    label = label + " (" + siteinfo.ShortName + ")";
                }
            }

            // create menu
            RibbonButton rib;
            rib = null;   // some compilers can't track usage of rib properly
            button.Items.Clear();
            button.Items.Add(new RibbonLabel(label));
            if (siteinfo != null)
            {
                rib = new RibbonButton(string.Format(MTTranslate.Main.GetMiscString("Many_Backfill", "Backfill {0}"), sym));
                if (MTSettings.DefaultBackfillType != StreamerSymbolSubType.BACKFILLTICK) rib.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
                rib.Name = "ribBFHistDefaultBackfill";
                rib.Click += new EventHandler((a, b) => { Backfill(MTSettings.DefaultHistBackfillSourceID, StreamerSymbolSubType.BACKFILLHIST); });
                button.Items.Add(rib);
            }

            rib = new RibbonButton();
            rib.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLUSING", "Backfill {0} Using ..."), sym);
            // Marks this entry as historical for BackfillUsing_Click.
            rib.Tag = "HIST";
            rib.Name = "ribBFHistBackfillUsing";
            rib.Click += BackfillUsing_Click;
            rib.ToolTip = MTTranslate.Main.GetMiscString("PORTBACKFILLUSINGTIP", "Backfill using a Backfill source other than the default");
            button.Items.Add(rib);

            button.Items.Add(new RibbonSeparator());

            rib = new RibbonButton(MTTranslate.Main.GetMiscString("BF_CHANGESOURCE", "Change Default Source ..."));
            rib.Tag = "HIST";
            rib.Name = "ribBFHistChangeDefSource";
            rib.Click += BackfillChangeDefault_Click;
            rib.CanBeAddedToQat = false;
            button.Items.Add(rib);

        }

        /// <summary>
        /// Opens the backfill source selector near the mouse. The callback turns the chosen source
        /// and flags into a subtype and starts Backfill; an empty or whitespace source does
        /// nothing.
        /// </summary>
        private void BackfillUsing_Click(object sender, EventArgs e)
        {
            Cursor = new Cursor(Cursor.Current.Handle);

            string but_id = (sender is RibbonItem && (sender as RibbonItem).Tag is string) ? (string)(sender as RibbonItem).Tag : "";
            Action<string, bool, bool> OnSelectAction = (source, tick ,Hist) =>
            {
                if (string.IsNullOrWhiteSpace(source)) return;
                // Hist takes priority over tick, and neither flag gives EOD. For example
                // tick=true, Hist=false gives BACKFILLTICK, while tick=true, Hist=true gives
                // BACKFILLHIST.
                StreamerSymbolSubType subType = StreamerSymbolSubType.BACKFILLEOD;
                if (Hist) subType = StreamerSymbolSubType.BACKFILLHIST;
                else if (tick) subType = StreamerSymbolSubType.BACKFILLTICK;
                Backfill(source, subType);
            };
            // The popup is placed 50 pixels left of and 100 pixels above the cursor.
            Point loc = Cursor.Position;
            loc.X -= 50;
            loc.Y -= 100;
            // For "HIST" the intraday flag is false and the historical flag true; every other tag
            // gives the reverse.
            BFSourceSelector.GetBFSource(this, null, loc, !but_id.Equals("HIST"), OnSelectAction, but_id.Equals("HIST"));
        }

        /// <summary>
        /// Opens the default-source dialog at the same cursor offset as the selector, in historical
        /// mode when the Tag is "HIST".
        /// </summary>
        private void BackfillChangeDefault_Click(object sender, EventArgs e)
        {
            string but_id = (sender is RibbonItem && (sender as RibbonItem).Tag is string) ? (string)(sender as RibbonItem).Tag : "";
            Cursor = new Cursor(Cursor.Current.Handle);
            Point loc = Cursor.Position;
            loc.X -= 50;
            loc.Y -= 100;
            BFSourceSelector.ChangeDefaultBFSource(this, loc, but_id.Equals("HIST"));
        }

        #endregion
        void ribColumnChooser_Click(object sender, EventArgs e)
        {
            QuoteGrid.ShowColumnChooser(null);
        }

        /// <summary>
        /// Both the portfolio ID and the symbol stay null without a portfolio. The symbol also
        /// stays null when the grid selection is invalid or the current row carries no
        /// QuoteRowManager. The editor is opened in every case.
        /// </summary>
        private void PortEdit_Click(object sender, EventArgs e)
        {
            string portname = null;
            string itemsymbol = null;
            if (Portfolio != null)
            {
                portname = Portfolio.PortID;
                if (Grid.IsSelectionValid)
                {
                    QuoteRowManager rm = Grid.Rows[Grid.Row].UserData as QuoteRowManager;
                    if (rm != null) itemsymbol = rm.GridSymbol.ItemID;
                }
            }
            MTSettings.ShowPortEditor(portname, itemsymbol);
        }

        /// <summary>
        /// The index-source group opens source settings for the index panel's streamer, which is
        /// null when there is no panel. Every other group uses the main grid's streamer.
        /// </summary>
        private void DATA_DialogLauncherClick(object sender, EventArgs e)
        {
            if (sender as RibbonGroup == ribGroupIndexSource) MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure), _indexPanelUC?.StreamerID);
            else MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure), QuoteGrid.StreamerID);
        }


        private void ribBtAddSymbols_Click(object sender, EventArgs e)
        {
            AddSymbols();
        }

        private void ribBtDeleteSymbols_Click(object sender, EventArgs e)
        {
            DeleteSymbols();
        }

        /// <summary>
        /// Changes before the window is loaded are ignored. Afterwards the value is stored on the
        /// portfolio, and the stream period is updated only while the start toggle is pressed.
        /// </summary>
        private void ribRefreshRate_ValueChanged(object sender, EventArgs e)
        {
            if (!IsLoaded) return;

            if (Portfolio != null) Portfolio.RefreshInterval = (int)ribRefreshRate.Value;

            if (ribToggleStart.Pressed) QuoteGrid.UpdateStreamRefreshPeriod((int)ribRefreshRate.Value);
        }

        private void ribBtManualRefresh_Click(object sender, EventArgs e)
        {
            if (MTWL.Level(GROUP_COUNTER_INC)) Trace.WriteLine(string.Format("PortfolioWindow - MANUAL REFRESH REQUESTED for: {0}, {1}", Symbol, StreamerID));
            QuoteGrid.ForceRefresh();
        }

        private void ribTrendShowUnchanged_Click(object sender, EventArgs e)
        {
            QuoteGrid.TrendShowUnchanged = ribTrendShowUnchanged.Checked;

            // Only the trend column is repainted; nothing happens when that column is absent.
            var col = Grid.Cols["QUOTETREND"];
            if (col != null) col.Invalidate();
        }

        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            // Font buttons step the size in 0.5 increments.
            GridFontChange(0.5);
            SetCaption();      // Font update could result in caption being updated.
        }

        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-0.5);
        }

        private void ribBtIndexFontGrow_Click(object sender, EventArgs e)
        {
            GrowIndexFontChange(0.5);
        }

        private void ribBtIndexFontShrink_Click(object sender, EventArgs e)
        {
            GrowIndexFontChange(-0.5);
        }

        /// <summary>
        /// The main grid's rows are repopulated only when the grid reports that its font actually
        /// changed. The index panel is then kept at the main grid's increase plus
        /// IndexFontSizeIncrease.
        /// </summary>
        private void GridFontChange(double ChangeAmount)
        {
            if (QuoteGrid.GridFontChange((float)ChangeAmount))
                QuoteGrid.PopulateRowsAsync();

            if (_indexPanelUC != null)
            {
                // The value passed is the difference from the panel's current increase. For
                // example: main 1.5, offset 0.5, panel 1.5 gives 1.5 + 0.5 - 1.5 = 0.5, and the
                // panel reaches 2.0.
                float IndexFont = QuoteGrid.FontSizeIncrease + IndexFontSizeIncrease - _indexPanelUC.FontSizeIncrease;
                _indexPanelUC.GridFontChange(IndexFont);
                // The offset is recomputed from the increase the panel actually reached, so it
                // matches the panel rather than the requested amount.
                IndexFontSizeIncrease = _indexPanelUC.FontSizeIncrease - QuoteGrid.FontSizeIncrease;
            }
            UpdateFontTootips();
        }
        /// <summary>
        /// Changes only the index panel's offset from the main grid. Example: main 1.0, offset 0,
        /// panel 1.0; growing by 0.5 sets the offset to 0.5 and passes 1.0 + 0.5 - 1.0 = 0.5, so
        /// the panel reaches 1.5. Without a panel only the tooltips are refreshed.
        /// </summary>
        private void GrowIndexFontChange(double ChangeAmount)
        {
            if (_indexPanelUC != null)
            {
                IndexFontSizeIncrease += (float)ChangeAmount;
                float IndexFont = QuoteGrid.FontSizeIncrease + IndexFontSizeIncrease - _indexPanelUC.FontSizeIncrease;
                _indexPanelUC.GridFontChange(IndexFont);
                IndexFontSizeIncrease = _indexPanelUC.FontSizeIncrease - QuoteGrid.FontSizeIncrease;
            }
            UpdateFontTootips();
        }


        private void ribColLayoutLoad_Click(object sender, EventArgs e)
        {
            try
            {
                LoadColLayout();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);  // add this to the log
            }
        }

        private void ribColLayoutSave_Click(object sender, EventArgs e)
        {
            SaveColLayout();
        }

        /// <summary>
        /// Saves to the recent file's path and then records that path in the recent column-layout
        /// list again.
        /// </summary>
        private void ribColLayoutSaveItem_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribItem = sender as RibbonItem;
                if (ribItem == null) return;
                RecentFileItem rfi = ribItem.Tag as RecentFileItem;
                if (rfi == null) return;

                SaveColLayout(rfi.FilePath);
                MTSettings.RecentFileAdd(MTSettings.RecentFileType.ColLayout, rfi.FilePath);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);  // add this to the log
            }
        }

        private void ribColLayoutLoadItem_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribItem = sender as RibbonItem;
                if (ribItem == null) return;
                RecentFileItem rfi = ribItem.Tag as RecentFileItem;
                if (rfi == null) return;

                // A successful load marks the entry as recently used; a failed load removes it
                // from the recent list by its NodeID.
                if (LoadColLayout(rfi.FilePath))
                {
                    rfi.UpdateLastUsed();
                }
                else
                {
                    MTSettings.RecentFileDelete(MTSettings.RecentFileType.ColLayout, rfi.NodeID);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);  // add this to the log
            }
        }

        /// <summary>
        /// Fills the drop-down with recent layouts and inserts a header at index 0. The grip
        /// appears once the item count, header included, exceeds MaxDropDownItems. With no recent
        /// layouts it goes straight to the plain load action.
        /// </summary>
        private void ribColLayoutLoad_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            PopulateRibColLayouts(rb.Items, new EventHandler(ribColLayoutLoadItem_Click));
            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new RibbonLabel("Recent Layouts"));
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribColLayoutLoad_Click(sender, e);
        }

        /// <summary>
        /// Same pattern for saving: with no recent layouts it falls through to the plain save
        /// action.
        /// </summary>
        private void ribColLayoutSave_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            PopulateRibColLayouts(rb.Items, new EventHandler(ribColLayoutSaveItem_Click));
            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new RibbonLabel("Save As ..."));
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribColLayoutSave_Click(sender, e);
        }

        #endregion


        public override MTSymbol ActiveWindowSymbol
        {
            get  => base.ActiveWindowSymbol;
            // A value equal (by ==) to the window's own Symbol is dropped, leaving the base
            // property unchanged.
            set
            {
                if (value == Symbol) return;
                base.ActiveWindowSymbol = value;
            }
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);

            // The inactivity check is requested only when a non-null new symbol has a different
            // symbol string from the old one. Clearing to null, or replacing with the same symbol
            // text, leaves the flag alone.
            if (newSymbol != null && (oldSymbol == null || oldSymbol.Symbol != newSymbol.Symbol))
            {
                NeedInactivityCheck = true;
            }
        }

        private void ribGroupDisplaySettings_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsAppAppearance), null);
        }

        private void ribBtAddOption_Click(object sender, EventArgs e)
        {
            {
                Point res = Point.Empty;
                string ContractSymbol = null;
                // Only a current row above 0 whose UserData is a QuoteRowManager can supply a
                // starting contract.
                if (Grid.Row > 0)
                {
                    if (Grid.Rows[Grid.Row].UserData is QuoteRowManager)
                    {
                        ContractSymbol = (Grid.Rows[Grid.Row].UserData as QuoteRowManager).mtSymbol.Symbol;
                        // Only option and future-option symbols are passed on as the selector's
                        // starting contract; any other type is cleared to null.
                        switch (PRIRONOR.Shared.MTSymbolContract.GetSymbolType(ContractSymbol))
                        {
                            case (SymbolType.Option):
                            case (SymbolType.FutureOpt):
                                break;
                            default:
                                ContractSymbol = null;           // Clear because it would not be helpful
                                break;
                        }
                    }
                }
                // The selector is placed 100 pixels left of the window's horizontal center at the
                // quote grid's top. It is raised 50 pixels when the ribbon is taller than 100,
                // then converted to screen coordinates.
                res.X = Width / 2 - 100;
                res.Y = QuoteGrid.Top;
                if (Ribbon.Height > 100) res.Y -= 50;
                res = PointToScreen(res);

                // The chosen contract is handed to OptionChainAddSymbol.
                OptionSymbolSelector.Show(this, res, ContractSymbol, OptionChainAddSymbol, null);
            }
        }
    }
}
