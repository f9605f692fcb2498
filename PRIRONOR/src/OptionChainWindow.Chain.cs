/*
 * Reacts to a symbol change by showing the new underlying in the ribbon and quote panel and
 * requesting its chain. When the chain arrives, it becomes the current chain, and a new strategy
 * is built from the window's stored filter fields, which the layout methods save and restore.
 * Ribbon handlers apply font, refresh, collapse, column-layout and settings actions to the three
 * grids together. UI work is queued with UIPost, and each queued body checks IsClosed and
 * IsDisposed again because the window may have closed before it runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The option chain window's chain handling (symbol change, request, arrival), its layout
    /// and its ribbon handlers.
    /// </summary>
    public partial class OptionChainWindow
    {
        private const string CATEGORYNAME_BEHAVIOUR = "Behaviour";

        /// <summary>This window is shared as a picture; it has no text form.</summary>
        public string GetShareText(ShareAction shareParams)
        {
            return null;
        }

        #region Symbol and chain

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            // Before the layout is loaded OnLayoutLoaded runs the handler for the loaded symbol.
            if (initLayoutLoaded)
                _symbolChangedHandler(oldSymbol, newSymbol);
        }

        /// <summary>
        /// Shows the underlying's quote and asks for the chain of the new symbol; the rows are
        /// emptied until it arrives (OnReceivedOptionChain).
        /// </summary>
        private void _symbolChangedHandler(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            // The symbol is read before posting, so the queued work uses the symbol from the
            // moment of the change. A null newSymbol gives a null symbol, which takes the Clear
            // path below.
            string symbol = newSymbol?.Symbol;
            UIPost(a =>
            {
                // The posted body may run after the window has closed or been disposed, so it does
                // nothing then.
                if (IsClosed || IsDisposed) return;
                ribTxtSymbol.Text = symbol;
                quotePanel.Symbol = symbol;
                quotePanel.CurrentStreamer = CurrentStreamer;
                // A blank symbol or the "**NA**" marker counts as no symbol: the rows are cleared
                // and no chain is requested.
                if (string.IsNullOrWhiteSpace(symbol) || symbol == "**NA**")
                {
                    Clear();
                    return;
                }
                // The rows are kept when the current chain already belongs to this symbol,
                // compared trimmed and upper-cased. For example, " spy" against a chain for "SPY"
                // keeps the rows and only requests again.
                if (CurrentChain == null || ((MTSymbol)CurrentChain).Symbol != symbol.Trim().ToUpper())
                    Clear();
                // Passes false, unlike the reload button, which passes true to go past the cache.
                RequestOptionChain(symbol, false);
                SetCaptionAsync();
            });
        }

        /// <summary>
        /// The chain of a symbol arrived (or failed: LastRefreshed is DateTime.MinValue). A chain
        /// of the window's symbol becomes the current chain: a new strategy with the window's
        /// filters is made on it, the strike, expiry and spread menus are filled and the rows are
        /// populated.
        /// </summary>
        private void OnReceivedOptionChain(OptionChainNotifyEventArgs e)
        {
            // A missing notification is ignored.
            if (e == null) return;
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                // The notification is matched against the window's symbol at the time the post
                // runs, so a chain arriving for a symbol the user has since left is dropped.
                // e.Symbol must equal the trimmed upper-cased form exactly.
                string symbol = StrSymbol?.Trim().ToUpper();
                if (string.IsNullOrWhiteSpace(symbol) || e.Symbol != symbol) return;

                OptionChain chain = null;
                // A LastRefreshed that is not a DateTime, or is any DateTime other than MinValue,
                // fetches the stored chain. MinValue leaves chain null, so a failed request ends
                // in the "No Option Chain" branch.
                if (!(e.LastRefreshed is DateTime) || (DateTime)e.LastRefreshed != DateTime.MinValue)
                    chain = MTSettings.OptionChains.GetOptionChain(symbol, true);
                // A failed fetch, a chain without options and an empty option list are all handled
                // alike: the rows are cleared and the status names the symbol.
                if (chain == null || chain.Options == null || chain.Options.Count == 0)
                {
                    Clear();
                    SetStatus(string.Format(MTTranslate.Main.GetMiscString("OPTCHAINNONE", "No Option Chain for {0}", true), symbol), true);
                    return;
                }

                // The trace is written only at logging level 10.
                if (MTLogging.Level(10))
                    Trace.WriteLine($"OptionChainWindow.OnReceivedOptionChain {symbol}: {chain.Options.Count} options, LastRefreshed={e.LastRefreshed}");

                CurrentChain = chain;
                // A fresh strategy replaces the old one, so the filters come from the window's
                // fields, not from the previous strategy. The near-the-money count comes from the
                // global settings.
                CurrentChainStrategy = new OptionChainStrategy(chain)
                {
                    ChainType = _chainType,
                    Side = ChainSide,
                    StrikeRange = _chainStrikeRange,
                    StrikeValue = _chainStrikeValue,
                    ExpirationType = _chainExpirationType,
                    ExpirationValue = _chainExpirationValue,
                    ExpirationType2 = _chainExpirationType2,
                    ExpirationValue2 = _chainExpirationValue2,
                    SpreadValue = _chainSpreadValue,
                    IncludeNSOptions = _chainIncludeNSOptions,
                    IncludeWeeklies = _chainIncludeWeeklies,
                    NearMoneyNumStrikes = MTSettings.OPT_NearMoneyNumStrikes,
                };
                // The strike, expiry and spread menus are filled from the new strategy before
                // SetChainType populates the rows.
                PopulateStrikes();
                PopulateExpire(1);
                PopulateExpire(2);
                PopulateSpreads();
                // The auto-collapse choice for the rows comes from the global option-chain
                // setting.
                SetChainType(_chainType, MTSettings.OPT_ChainAutoCollapse);
                SetStatus(string.Format(MTTranslate.Main.GetMiscString("OPTCHAINRECEIVED", "Option Chain for {0}: {1} options", true), symbol, chain.Options.Count));
            });
        }

        #endregion

        #region Layout

        protected override MTLayoutBase GetNewParamsObj()
        {
            // Supplies an empty layout of the chain kind when the window needs a new one.
            return new MTLayoutOptionChain();
        }

        protected override MTLayoutBase GetParams()
        {
            // When the base returns a plain layout, it is wrapped into a chain layout through the
            // copy constructor; in that case the base is asked twice.
            MTLayoutOptionChain p = base.GetParams() as MTLayoutOptionChain ?? new MTLayoutOptionChain(base.GetParams());
            // Only the left grid writes its grid settings; on load both side grids read them from
            // the same layout.
            LeftGridUC.GetParams(p);
            p.ShowStatusBar = StatusBar.Visible;
            p.StreamerID = StreamerID;
            p.QuotesActive = QuotesActive;
            p.StreamRefreshInterval = StreamRefreshInterval;
            // Every chain filter is written, so a saved layout restores the same strategy on its
            // next chain.
            p.ChainType = _chainType;
            p.ChainSide = ChainSide;
            p.ChainStrikeRange = _chainStrikeRange;
            p.ChainStrikeValue = _chainStrikeValue;
            p.ChainExpirationType = _chainExpirationType;
            p.ChainExpirationValue = _chainExpirationValue;
            p.ChainExpirationType2 = _chainExpirationType2;
            p.ChainExpirationValue2 = _chainExpirationValue2;
            p.ChainSpreadValue = _chainSpreadValue;
            p.ChainIncludeNSOptions = _chainIncludeNSOptions;
            p.ChainIncludeWeeklies = _chainIncludeWeeklies;
            p.LinkOptionSymbol = LinkOptionSymbol;
            return p;
        }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // The base applies the settings common to all windows and returns the layout it used.
            MTLayoutBase B = base.SetParams(value, InUIThread);
            // Older layouts of another kind become chain layouts with the defaults.
            if (B != null && !(B is MTLayoutOptionChain))
                B = new MTLayoutOptionChain(B);
            MTLayoutOptionChain p = B as MTLayoutOptionChain;
            // A null layout is handed back unchanged, and nothing here is applied.
            if (p == null) return B;

            // The grids take the view, colours and font from the layout; the right grid mirrors
            // the left.
            LeftGridUC.SetParams(p, InUIThread);
            RightGridUC.SetParams(p, InUIThread);
            CenterGridUC.SetColorScheme(p.ColorSchemeID);

            StatusBar.Visible = p.ShowStatusBar;
            // A blank streamer ID keeps the window's current streamer.
            if (!string.IsNullOrWhiteSpace(p.StreamerID))
                StreamerID = p.StreamerID;
            StreamRefreshInterval = p.StreamRefreshInterval;
            QuotesActive = p.QuotesActive;

            // The chain settings are stored through their fields and properties: the chain type
            // itself is applied once the layout is loaded (OnLayoutLoaded calls SetChainType).
            _chainType = p.ChainType;
            ChainSide = p.ChainSide;
            ChainStrikeRange = p.ChainStrikeRange;
            ChainStrikeValue = p.ChainStrikeValue;
            ChainExpirationType = p.ChainExpirationType;
            ChainExpirationValue = p.ChainExpirationValue;
            ChainExpirationType2 = p.ChainExpirationType2;
            ChainExpirationValue2 = p.ChainExpirationValue2;
            ChainSpreadValue = p.ChainSpreadValue;
            ChainIncludeNSOptions = p.ChainIncludeNSOptions;
            ChainIncludeWeeklies = p.ChainIncludeWeeklies;
            LinkOptionSymbol = p.LinkOptionSymbol;
            // _chainType was set through the field, not a property, so the current strategy is
            // given the loaded chain type directly.
            CurrentChainStrategy.ChainType = _chainType;
            return p;
        }

        #endregion

        #region Settings

        private void MTSettings_WindowManagementChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                // Nothing is done when the taskbar setting already matches the global one.
                if (IsClosed || IsDisposed || MTShowInTaskbar == MTSettings.SeparateIconForChildWindowsGET) return;
                MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;
            }, null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// The near-the-money strike count and the greek settings change the rows: the strategy
        /// is recalculated and the rows populated again.
        /// </summary>
        private void MTSettings_OptChainSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // The count is set before RecalcPopulate so that the recalculation uses the new value.
            CurrentChainStrategy.NearMoneyNumStrikes = MTSettings.OPT_NearMoneyNumStrikes;
            RecalcPopulate();
        }

        private void GridFontChange(double ChangeAmount)
        {
            // The three grids change together so their rows stay aligned.
            bool changed = LeftGridUC.GridFontChange((float)ChangeAmount);
            // `|=` is used rather than `||` so that every grid changes its font even after an
            // earlier one reports a change.
            changed |= RightGridUC.GridFontChange((float)ChangeAmount);
            changed |= CenterGridUC.GridFontChange((float)ChangeAmount);
            // The rows are rebuilt only if some grid's font actually changed; the tooltips are
            // updated in either case.
            if (changed)
                PopulateRowsAsync();
            UpdateFontTootips();
        }

        #endregion

        #region Ribbon and grid handlers

        private void GridUC_Enter(object sender, EventArgs e)
        {
            // Remembers the grid last entered for the column chooser; a sender that is not a grid
            // sets null.
            focusedGridUC = sender as BaseQuoteGridUC;
        }

        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            // The font grows and shrinks in half-point steps.
            GridFontChange(0.5);
        }

        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-0.5);
        }

        private void ribBtManualRefresh_Click(object sender, EventArgs e)
        {
            // The side grids and the quote panel refresh their quotes; the center grid is not
            // refreshed here.
            LeftGridUC.ForceRefresh();
            RightGridUC.ForceRefresh();
            quotePanel.ForceRefresh();
        }

        /// <summary>The chain is asked for again from its source, past the cache.</summary>
        private void ribBtReloadChain_Click(object sender, EventArgs e)
        {
            // With no symbol there is no chain to reload.
            if (string.IsNullOrWhiteSpace(StrSymbol)) return;
            RequestOptionChain(StrSymbol, true);
        }

        /// <summary>Greeks of the options are worked out from the underlying only while checked.</summary>
        private void ribCBCalcGreeks_Click(object sender, EventArgs e)
        {
            // A null handler turns greek calculation off; the cast gives the conditional a common
            // type. Both grids then refresh so the change shows at once.
            LeftGridUC.GetUnderlyingGreekData = ribCBCalcGreeks.Checked ? _getUnderlyingGreekData : (BaseQuoteGridUC.GetUnderlyingGreekDataHandler)null;
            RightGridUC.GetUnderlyingGreekData = ribCBCalcGreeks.Checked ? _getUnderlyingGreekData : (BaseQuoteGridUC.GetUnderlyingGreekDataHandler)null;
            LeftGridUC.ForceRefresh();
            RightGridUC.ForceRefresh();
        }

        private void ribCbShowStatusBar_Click(object sender, EventArgs e)
        {
            StatusBar.Visible = ribCbShowStatusBar.Checked;
        }

        private void ribColLayoutLoad_Click(object sender, EventArgs e)
        {
            // A failure while loading is logged, not shown to the user.
            try
            {
                LoadColLayout();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        private void ribColLayoutLoad_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            // With no recent layouts the drop-down acts like a click, opening the load dialog.
            PopulateColLayouts(rb.Items, new EventHandler(ribColLayoutLoadItem_Click));
            // The count is taken before the label is inserted, so the label alone never counts as
            // a recent layout.
            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new RibbonLabel("Recent Layouts"));
                // The grip appears only when the items, label included, exceed MaxDropDownItems.
                // For example, a limit of 10 with 10 layouts plus the label gives 11 items, so the
                // grip is shown.
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribColLayoutLoad_Click(sender, e);
        }

        private void ribColLayoutLoadItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Only an item whose Tag holds a RecentFileItem is acted on; any other sender
                // returns.
                RecentFileItem rfi = (sender as RibbonItem)?.Tag as RecentFileItem;
                if (rfi == null) return;
                // A layout that fails to load is dropped from the recent list.
                if (LoadColLayout(rfi.FilePath)) rfi.UpdateLastUsed();
                else MTSettings.RecentFileDelete(MTSettings.RecentFileType.OptChainColLayout, rfi.NodeID);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        private void ribColLayoutSave_Click(object sender, EventArgs e)
        {
            SaveColLayout();
        }

        private void ribColLayoutSave_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            // With no recent layouts the drop-down goes straight to the save dialog.
            PopulateColLayouts(rb.Items, new EventHandler(ribColLayoutSaveItem_Click));
            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new RibbonLabel("Save As ..."));
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribColLayoutSave_Click(sender, e);
        }

        private void ribColLayoutSaveItem_Click(object sender, EventArgs e)
        {
            try
            {
                RecentFileItem rfi = (sender as RibbonItem)?.Tag as RecentFileItem;
                if (rfi == null) return;
                // The file is added to the recent list only after SaveColLayout returns; an
                // exception from the save skips the add and is logged.
                SaveColLayout(rfi.FilePath);
                MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptChainColLayout, rfi.FilePath);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        private void ribCollapse_Click(object sender, EventArgs e)
        {
            SetAllCollapsed(true);
        }

        private void ribExpand_Click(object sender, EventArgs e)
        {
            SetAllCollapsed(false);
        }

        /// <summary>
        /// Collapses or expands every group of the three grids together, so their rows stay
        /// aligned, then refits the scroll bar.
        /// </summary>
        private void SetAllCollapsed(bool collapsed)
        {
            // The flag marks the bulk change while the nodes are set, and finally clears it even
            // if a step throws.
            inRowCollapse = true;
            try
            {
                foreach (C1FlexGrid grid in new C1FlexGrid[] { LeftGrid, CenterGrid, RightGrid })
                {
                    // The loop starts after the fixed header rows.
                    for (int r = grid.Rows.Fixed; r < grid.Rows.Count; r++)
                    {
                        // Only node rows that have a Node object are collapsed or expanded.
                        if (grid.Rows[r].IsNode && grid.Rows[r].Node != null)
                            grid.Rows[r].Node.Collapsed = collapsed;
                    }
                }
                // After a bulk collapse or expand, no rows count as collapsed for scrolling.
                scrollCollapsedRows = 0;
                ResetGridAutoScroll();
                UpdateScrollBar();
                // The collapsed state is saved from the left grid alone, since all three grids now
                // match.
                SaveCollapsed(LeftGrid);
            }
            finally
            {
                inRowCollapse = false;
            }
        }

        private void ribColors_DropDown(object sender, EventArgs e)
        {
            PopulateColors();
        }

        private void ribColors_Click(object sender, EventArgs e)
        {
            ColorScheme cs = (sender as RibbonItem)?.Tag as ColorScheme;
            // An item without a ColorScheme in its Tag is ignored.
            if (cs == null) return;
            SetColorScheme(cs.ID);
        }

        /// <summary>
        /// Opens the column chooser for the grid last entered, or for the left grid if no grid has
        /// been entered.
        /// </summary>
        private void ribColumnChooser_Click(object sender, EventArgs e)
        {
            (focusedGridUC ?? LeftGridUC).ShowColumnChooser(null);
        }

        private void ribGroupData_DialogLauncherClick(object sender, EventArgs e)
        {
            // The data group opens the source settings for this window's streamer.
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure), StreamerID);
        }

        private void ribGroupDetails_DialogLauncherClick(object sender, EventArgs e)
        {
            // The details and filter groups both open the option-chain settings page.
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesOptionChains), null);
        }

        private void ribGroupFilter_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesOptionChains), null);
        }

        private void ribGroupDisplaySettings_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsAppAppearance), null);
        }

        private void ribRefreshRate_ValueChanged(object sender, EventArgs e)
        {
            // Changes made while the form loads are ignored, so the stored interval is kept.
            if (!IsLoaded) return;
            // The ribbon value is converted to int, so any fraction is dropped.
            StreamRefreshInterval = (int)ribRefreshRate.Value;
            // The streaming grids get the new period only while quotes are active; otherwise the
            // interval is only stored.
            if (QuotesActive)
            {
                LeftGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
                RightGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
            }
        }

        #endregion
    }
}
