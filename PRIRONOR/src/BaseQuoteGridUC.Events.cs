/*
 * Wires the quote grid's events and the handlers that react to the rest of the application. It
 * switches the mouse cursor to a pin over symbol cells that can be linked, and captures the parent
 * form's synchronization context when that form loads. It raises the grid's own events for column,
 * chart period, subscription and portfolio changes, and tracks backfilling symbols in a set that
 * lives on the parent and is guarded by a lock. It also reacts to alert, portfolio and settings
 * changes, caps portfolio symbols at the account limit, and throttles logging of skipped row
 * updates. Handlers that can fire off the UI thread post their work through UIPost and check again
 * whether the grid and parent are still open before acting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1Command;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;

using static PRIRONOR.Util.MTLogging;
using static PRIRONOR.Util.MTError;
using static PRIRONOR.Util.MTErrorObj;
using static PRIRONOR.Shared.MTUtil;
using static PRIRONOR.Shared.PortfolioBase;
using PRIRONOR.Util.ServerShared;


namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        #region COLUMNS
        /***** Cursors *****/
        void UpdateLinkCursor()
        {
            // this is a custom control, so do not put a cursor on it. unless it has an override function
            try
            {
                // A set CellCursor takes precedence, and with no parent there is no link color to
                // check, so the cursor is left alone in both cases.
                if (CellCursor != null || MTParent == null)
                {
                    return;
                }
                // With no link color, or a link group that has no subscribers, the pin cursor has
                // no use, so it is reset to default only if it is currently shown.
                if (MTParent.SymbolLinkColor == MTLinkColor.None || !MTSettings.SymbolLinkMgr.IsGroupSubscribed(MTParent.SymbolLinkColor))
                {
                    if (showingLinkCursor)
                    {
                        AdvancedCursor = defaultCursor;
                        if (MTLogging.Level(12)) Trace.WriteLine(string.Format("BaseQuoteGrid - UPDATE CURSOR - Set Cursor to Default ({0}). Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                        showingLinkCursor = false;
                    }
                    return;
                }
                HitTestInfo hitinfo = Grid.HitTest();
                if (IsLinkableRow(hitinfo.Row))
                {
                    // showingLinkCursor must be true exactly when the pointer is on the symbol
                    // column of a linkable row, so nothing changes when the two already agree.
                    // Example: the pointer is on the symbol column and the pin is already shown,
                    // so true == true and the method returns.
                    if (showingLinkCursor == (colSymbol != null && hitinfo.Column == colSymbol.Index))
                    {
                        return;
                    }
                    // The state no longer matches, so flipping it is the only change needed: a
                    // shown pin becomes the default cursor, and a default cursor becomes the pin.
                    AdvancedCursor = showingLinkCursor ? defaultCursor : PinCursor;
                    showingLinkCursor = !showingLinkCursor;
                    if (MTLogging.Level(12)) Trace.WriteLine(string.Format("BaseQuoteGrid - UPDATE CURSOR - Set Cursor to {0}. Handle is {1}, showingLinkCursor={2}", AdvancedCursor.Tag, AdvancedCursor.Handle, showingLinkCursor));
                }
                else
                {
                    // Rows that cannot be linked never show the pin, so the cursor only needs
                    // resetting if the pin is still up.
                    if (!showingLinkCursor)
                    {
                        return;
                    }
                    AdvancedCursor = defaultCursor;
                    showingLinkCursor = false;
                    if (MTLogging.Level(12)) Trace.WriteLine(string.Format("BaseQuoteGrid - UPDATE CURSOR - Set Cursor to Default2 ({0}). Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                }
            }
            catch (Exception ex)
            {
                // Cursor failures go to the user with high severity instead of propagating out of
                // the mouse handling.
                MTError.AddError(ErrorTypes.Error, Severities.High, Actions.ShowToUser, null, null, ex);
            }
        }
        #endregion COLUMNS

        #region INIT
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // IsLoaded is set only after base.OnLoad returns, so Load handlers running inside the
            // base call still see it as false.
            IsLoaded = true;
        }

        void Parent_Load(object sender, EventArgs e)
        {
            // Logs when the captured context differs from the current one, then recaptures it on
            // the form's UI thread and unhooks, so this runs once per form load.
            if (_syncContext != SynchronizationContext.Current) { Trace.WriteLine("BaseQuoteGridUC.Parent_Load - SyncContect is different for " + MTParent?.Name + " : " + this.Name); }
            _syncContext = SynchronizationContext.Current;
            (sender as Form).Load -= Parent_Load;
        }
        #endregion INIT

        #region EVENTS
        public event EventHandler InlineChartPeriodChanged;
        protected virtual void OnInlineChartPeriodChanged()
        {
            InlineChartPeriodChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ColumnsChanged;
        protected virtual void OnColumnsChanged()
        {
            // Stops at the first option-greek column, so HasOptionGreeks is true if any such
            // column exists, whatever its position.
            bool hasOptionGreeks = false;
            foreach (Column col in Grid.Cols)
            {
                switch (col.Name)
                {
                    case "VOLATILITY":
                    case "TIMEVALUE":
                    case "TIMEVALUEPT":
                    case "DELTA":
                    case "GAMMA":
                    case "THETA":
                    case "VEGA":
                    case "RHO":
                        hasOptionGreeks = true;
                        break;
                }

                if (hasOptionGreeks)
                {
                    break;
                }
            }
            // The flag is updated before ColumnsChanged fires, so subscribers read the new value.
            HasOptionGreeks = hasOptionGreeks;

            ColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ActiveBackfillManager_BackfillActive(object sender, BackfillActiveEventArgs e)
        {
            // Notifications that arrive before the parent has loaded, or after it is gone, are
            // dropped.
            if ((MTParent == null) || !MTParent.IsLoaded)
            {
                return;
            }

            // The check and the add or remove must happen together on the parent's shared set, so
            // both run under its lock.
            lock (MTParent.BackfillingSymbols)
            {
                if (e.Started)
                {
                    // Grids with fewer rows than TOTAL_RECALC_PERIOD only track aliases in their
                    // own symbol list. Larger grids track every started alias, so the message
                    // shows without waiting for the whole list.
                    if (Grid.Rows.Count < TOTAL_RECALC_PERIOD) // large grid should not wait until complete fetch of all symbols to show a backfill message
                    {
                        List<string> symbolList = GetStringSymbolList();
                        if (symbolList == null || !symbolList.Contains(e.Alias))
                        {
                            return;
                        }
                    }
                    // The contains check keeps each alias in the set at most once.
                    if (!MTParent.BackfillingSymbols.Contains(e.Alias))
                    {
                        MTParent.BackfillingSymbols.Add(e.Alias);
                    }
                }
                else
                {
                    // A finish for an alias that is not tracked returns early, so the backfill
                    // notice is not refreshed for symbols this grid never added.
                    if (!MTParent.BackfillingSymbols.Contains(e.Alias))
                    {
                        return;
                    }
                    MTParent.BackfillingSymbols.Remove(e.Alias);
                }
            }
            // Runs outside the lock after any add, or after a start for an alias that was already
            // present, or after a remove.
            MTParent.UpdateNotifyBackfill();
        }

        public event EventHandler UpdateRowProcessed;
        protected virtual void OnUpdateRowProcessed()
        {
            UpdateRowProcessed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler QuotesActiveChanged;
        protected virtual void OnQuotesActiveChanged(EventArgs e)
        {
            QuotesActiveChanged?.Invoke(this, e);
        }

        public event EventHandler StreamerIDChanged;
        protected virtual void OnStreamerIDChanged(EventArgs e)
        {
            StreamerIDChanged?.Invoke(this, e);
        }

        public event SubChangedHandler SubChanged;
        protected virtual void OnSubChanged(SubChangedArgs e)
        {
            SubChanged?.Invoke(this, e);
        }

        public Delegate[] GetSubChangedList()
        {
            // Copies the delegate to a local, so the null test and GetInvocationList see the same
            // snapshot; returns null when there are no subscribers.
            SubChangedHandler temp = SubChanged;
            return (temp == null) ? null : temp.GetInvocationList();
        }

        protected virtual void OnPortfoliosChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Deleting the portfolio shown in this grid closes the parent form. The close is
            // posted, so disposal and closed state are checked again when it actually runs.
            if (UsePortfolios && (e.ChangeType == ValueChangeType.Delete) && (e.ChangedValue == Portfolio.PortID) && (MTParent != null))
            {
                UIPost((a) =>
                {
                    if (IsDisposed || (MTParent == null) || MTParent.IsClosed || MTParent.IsDisposed)
                    {
                        return;
                    }
                    ((Form)MTParent).Close();
                });
            }

            // Subscribers are told about every portfolio change, whether or not it caused a close.
            PortfoliosChanged?.Invoke(this, e);
        }

        public event EventHandler<ValueChangedEventArgs<string>> PortfoliosChanged;
        public event EventHandler NonPortSymbolsChanged;
        protected virtual void OnNonPortSymbolsChanged()
        {
            NonPortSymbolsChanged?.Invoke(this, EventArgs.Empty);
        }

        #region INLINE_CHART_PERIOD

        /***** CHART PERIOD EVENT HANDLERS *****/
        internal void ChartPeriod_Click(object sender, EventArgs e)
        {
            try
            {
                KeyVal timeframe = null;
                // The timeframe comes from the Tag of a ribbon button or a menu item; any other
                // sender, or a Tag that is not a KeyVal, is ignored.
                if (sender is RibbonButton && (sender as RibbonButton).Tag is KeyVal)
                {
                    timeframe = (KeyVal)(sender as RibbonButton).Tag;
                }
                else if (sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Tag is KeyVal)
                {
                    timeframe = (KeyVal)(sender as ToolStripMenuItem).Tag;
                }
                else
                {
                    return;
                }

                // The "CUSTOM" key opens the custom period dialog instead of applying a period.
                if (timeframe.K == "CUSTOM")
                {
                    ShowCustInlinePeriod();
                    return;
                }

                // K parses to the history flag, defaulting to false, and V to the period,
                // defaulting to 0; a pick equal to the current settings is a no-op.
                bool inlineChartHist = timeframe.K.TryParse(false);
                long inlineChartPeriod = timeframe.V.TryParse(0L);
                if (InlineChartHist == inlineChartHist && InlineChartPeriod == inlineChartPeriod)
                {
                    return;
                }
                // The period is applied before the display is refreshed, so the display reflects
                // the value just set.
                SetInlineChartPeriod(inlineChartHist, inlineChartPeriod);
                UpdateChartPeriodDisplay(inlineChartHist, inlineChartPeriod);
            }
            catch (Exception ex)
            {
                AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
            }
        }
        #endregion INLINE_CHART_PERIOD

        /***** ALERTS EVENT HANDLERS *****/
        void Alerts_AlertTriggered(object sender, AlertTriggeredEventArgs e)
        {
            // Refreshes row images only for the symbol whose alert fired.
            UpdateRowImages(e.TriggeredPayload.SymbolStr, false);
        }

        void Alerts_ItemsValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                if (IsClosed || (MTParent == null) || MTParent.IsDisposed || MTParent.IsClosed)
                {
                    return;
                }
                // Adding a known alert flags only the rows whose symbol is among that alert's
                // parsed symbols. Any other change goes through the delayed action, which flags
                // every row.
                if ((e.ChangeType == ValueChangeType.Add) && MTSettings.Alerts.ContainsKey(e.ChangedValue))
                {
                    MTAlertBase ma = MTSettings.Alerts[e.ChangedValue];
                    string[] symbolList = ma.GetSymbols().ParseSymbolsToArray();
                    // Matches on the symbol string, so every row holding that symbol is flagged,
                    // including repeats.
                    List<QuoteRowManager> qrmList = Grid.Rows.Cast<Row>().Where(r => (r.UserData is QuoteRowManager && symbolList.Contains((r.UserData as QuoteRowManager).mtSymbol.Symbol))).Select(r => (QuoteRowManager)r.UserData).ToList();
                    foreach (QuoteRowManager rm in qrmList)
                    {
                        rm.NeedUpdateRowImage = true;
                    }
                }
                else
                {
                    // The callback checks disposal again because the grid or parent may close
                    // before the delayed action runs; it has its own try/catch because it runs
                    // outside this handler's.
                    DelayedActionUpdateRowImagesAll.ActionDelayedRestart(() =>
                    {
                        if (IsDisposed || (MTParent == null) || MTParent.IsClosed || MTParent.IsDisposed)
                        {
                            return;
                        }
                        try
                        {
                            List<QuoteRowManager> qrmList = Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager).Select(r => (QuoteRowManager)r.UserData).ToList();
                            foreach (QuoteRowManager rm in qrmList)
                            {
                                rm.NeedUpdateRowImage = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
                        }
                    }, false);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the parent's type and closed or disposed state, to help
                // explain failures during shutdown.
                AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, string.Format("MTParent={0}, IsClosed={1} MTParent.IsDisposed={2} this.MTParent.IsClosed={3}", MTParent?.GetType(), IsClosed, MTParent?.IsDisposed, MTParent?.IsClosed));
            }
        }

        public event EventHandler ItemActivate;
        protected virtual void OnItemActivate()
        {
            ItemActivate?.Invoke(this, EventArgs.Empty);
        }

        void BasePort_ItemsChanged(object sender, EventArgs e)
        {
            // Reads the limited portfolio list outside the lock and the grid's current list under
            // CellUpdateLock, so rows cannot change while they are read.
            List<PortItem> symList = PortfolioGetSymbols();
            List<PortItem> currentList = null;
            lock (Grid.CellUpdateLock)
            {
                currentList = GetCurrentSymbolList();
            }
            // Lists judged equivalent only replace the stored list; otherwise rows are rebuilt,
            // and streaming is resubscribed if quotes are active.
            if (ComparePortLists(currentList, symList))
            {
                CurrentSymbolList = symList;
            }
            else
            {
                PopulateRowsSync(symList, false);
                if (QuotesActive)
                {
                    StreamSubscribe(false);
                }
            }
        }

        public List<PortItem> PortfolioGetSymbols()
        {
            // Returns the portfolio's items, cut short when the account limits symbols per
            // portfolio. It also sets SymbolsOverLimit, which reverts to false whenever the list
            // fits or no limit applies.
            bool symbolsOverLimit = false;
            List<PortItem> symList = Portfolio.GetSymbols();
            if (MTSettings.ACCOUNT_RestrictSymbolsInPortfolio)
            {
                int maxSize = MTSettings.ACCOUNT_RestrictNumSymbolsInPortfolio;
                if (symList.Count > maxSize)
                {
                    // Node, cash and separator items never count. In a portfolio that is not
                    // consolidated, a repeated symbol counts once, using a "::"-delimited string
                    // of symbols already seen.
                    bool IsConsolidated = (Portfolio is PortfolioSimple) && (Portfolio as PortfolioSimple).Consolidate;
                    string filter = "::";
                    int symbolCount = 0;
                    int rowCt = 0;
                    for (rowCt = 0; rowCt < symList.Count; rowCt++)
                    {
                        if ((symList[rowCt] is PortNodeItem) || symList[rowCt].IsCash || symList[rowCt].IsSeparator)
                        {
                            continue;
                        }
                        else if (!IsConsolidated)
                        {
                            // Example: with filter "::AAPL::MSFT::", another AAPL item matches
                            // "::AAPL::" and is skipped without counting.
                            if (filter.Contains(string.Format("{0}{1}{0}", "::", symList[rowCt].Symbol)))
                            {
                                continue;
                            }
                            filter = string.Format("{0}{1}{2}", filter, symList[rowCt].Symbol, "::");
                        }
                        // The loop stops on the first symbol that exceeds the limit, leaving rowCt
                        // at that item's index.
                        if (++symbolCount > maxSize)
                        {
                            break;
                        }
                    }
                    if (symbolCount > maxSize)
                    {
                        // Keeps every item before the first symbol over the limit. Example:
                        // maxSize 2, not consolidated, [A, sep, B, A, C]: A=1, sep skipped, B=2, A
                        // repeated, C=3 breaks at rowCt 4, keeping [A, sep, B, A].
                        maxSize = rowCt; //need to show rows until you find one you don't subscribe to, to make it "no gaps"
                        symList = symList.Take(maxSize).ToList();
                        symbolsOverLimit = true;
                        // The access prompt appears once per portfolio ID in a row, not on every
                        // refresh of the same portfolio.
                        if (Portfolio.PortID != _lastOverLimitPortID)
                        {
                            MTSettings.ACCOUNT_AccessPrompt(MTParent, LoginFlags.PORTFOLIOSYMBOLS);
                            _lastOverLimitPortID = Portfolio.PortID;
                        }
                    }
                }
            }
            SymbolsOverLimit = symbolsOverLimit;
            return symList;
        }

        public bool SymbolsOverLimit
        {
            get
            {
                return _symbolsOverLimit;
            }
            private set
            {
                // OverLimitChanged fires only when the value actually changes.
                if (_symbolsOverLimit == value)
                {
                    return;
                }
                _symbolsOverLimit = value;
                OnOverLimitChanged();
            }
        }
        public event EventHandler OverLimitChanged;
        protected virtual void OnOverLimitChanged()
        {
            OverLimitChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ComparePortLists(List<PortItem> L1, List<PortItem> L2)
        {
            // A null list never matches, and the same instance always matches.
            if (L1 == null || L2 == null)
            {
                return false;
            }
            if (L1 == L2)
            {
                return true;
            }
            // Only the common prefix is compared item by item; any item that differs under !=
            // means the lists differ.
            int minItems = Math.Min(L1.Count, L2.Count);
            if (MTLogging.Level(10))
            {
                Trace.WriteLine(string.Format("COMPARE 2 SYMBOL LISTS:"));
            }
            bool posChanged = false;
            bool newSeparators = false;
            bool hadSeparator = false;
            // When GRID_HideEmptyGroups is off, item identity alone decides, and position and
            // separator checks are skipped.
            bool hasEmptyGroup = MTSettings.GRID_HideEmptyGroups;
            for (int i = 0; i < minItems; i++)
            {
                if (L1[i] != L2[i])
                {
                    return false;
                }
                if (!hasEmptyGroup)
                {
                    continue;
                }
                if (L1[i].Pos != L2[i].Pos)
                {
                    posChanged = true;
                }
                // hadSeparator records whether the previous item in L1 was a separator. Two in a
                // row mean an empty group, which also counts as a change.
                if (hadSeparator)
                {
                    if (L1[i].IsSeparator)
                    {
                        newSeparators = true;
                    }
                    else
                    {
                        hadSeparator = false;
                    }
                }
                else
                {
                    hadSeparator = L1[i].IsSeparator;
                }
            }
            // A moved position or an empty group forces a rebuild, even when the items themselves
            // match.
            if (newSeparators || posChanged) // with the same set of symbols, we cannot have a new group that's empty, unless we repositionsed a symbol
            {
                return false;
            }
            // Lengths that differ are still equivalent when one list has exactly one extra item
            // and that item is a trailing separator; any other difference in length counts as a
            // change.
            if (L1.Count != L2.Count)
            {
                // check if it's a sufficiently small number so that it can be just be cleared. assumption for above differing list sizes
                if (L1.Count == L2.Count - 1 && L2.Last().IsSeparator)
                {
                    return true;
                }
                if (L2.Count == L1.Count - 1 && L1.Last().IsSeparator)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /***** SETTINGS EVENT HANDLERS *****/
        private void MTSettings_DisplayTimeZoneIDChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Clears the converter before requesting a new one for the current display time zone,
            // then redraws so times show in that zone.
            TimeConvert = null; // force to re-instantiate
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            Redraw();
        }

        void MTSettings_GridSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Posted to the UI thread; the grid and parent may be closing by the time it runs, so
            // it checks first.
            UIPost((a) =>
            {
                if (!IsDisposed && (MTParent != null) && !MTParent.IsClosed && !MTParent.IsDisposed)
                {
                    UpdateGridSettings();
                    // Price digit alignment needs new display formats, and the sign setting only
                    // affects tiles, so tiles are rebuilt only outside the plain grid display.
                    if (e.PropertyName == "GRID_AlignMinPriceDigits")
                    {
                        UpdateDisplayFormats();
                    }
                    if (e.PropertyName == "GRID_NoSignOnColoredCells" && DisplayType != BaseQuoteGridDisplayType.Grid)
                    {
                        PopulateTiles();
                    }
                    MTRibbonForm.ResetGridGlyphs(Grid);
                    Redraw();
                }
            });
        }

        void MTSettings_AppCultureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The culture is applied to the parent before formats are rebuilt, so the new formats
            // follow that culture.
            UIPost((a) =>
            {
                if (MTParent != null)
                {
                    if (!IsDisposed && !MTParent.IsClosed && !MTParent.IsDisposed)
                    {
                        MTParent.SetCulture(MTSettings.AppCultureName);
                        UpdateDisplayFormats();
                        Redraw();
                    }
                }
            });
        }

        void MTSettings_TypeFormatChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs directly on the raising thread, without posting or checking for disposal.
            UpdateDisplayFormats();
        }

        private void Grid_Resize(object sender, EventArgs e)
        {
            try
            {
                // Up to four nested entries pass; a fifth returns at once. The finally always
                // decrements, including on that early return, so the count stays balanced.
                if (Interlocked.Increment(ref _gridResizeEntryCount) > 4)
                {
                    // blow away recursive resize calls.
                    return;
                }
                CustomGridResize?.Invoke(this, -1);
            }
            finally
            {
                Interlocked.Decrement(ref _gridResizeEntryCount);
            }
        }
        #endregion EVENTS

        #region UI_THREADING
        private void UpdateRowSkippedLog()
        {
            // Only counts when log level 10 is on. A line is written on every 30th skip, and at
            // most once per five seconds. Example: skip 30 logs if five seconds have passed since
            // the last line, and skip 60 a second later does not.
            if (MTLogging.Level(10))
            {
                lock (UpdateRowSkipLock)
                {
                    if (firstLogTicks == 0)
                    {
                        // Records when the current run of skips began, for the log line.
                        firstLogTicks = DateTime.UtcNow.Ticks;
                    }
                    if (Interlocked.Increment(ref skipCount) % 30 == 0)
                    {
                        if (lastLogTicks < (DateTime.UtcNow.Ticks - TimeSpan.TicksPerSecond * 5)) // no more often than every 5 seconds
                        {
                            Trace.WriteLine(string.Format("BaseQuoteGridUC TOO MANY ROWS SKIPPED: Started at {0}, # skipped={1}, Text={2}", new DateTime(firstLogTicks), skipCount, MTParent?.SafeText), "~INF~");
                            lastLogTicks = DateTime.UtcNow.Ticks;
                        }
                    }
                }
            }
        }

        private void UpdateRowSkippedClear()
        {
            // Exchange resets the count and reports the old value; only if skips had occurred is
            // the start time cleared, so the next run is timed from its first skip. lastLogTicks
            // is kept.
            if (Interlocked.Exchange(ref skipCount, 0) != 0)
            {
                lock (UpdateRowSkipLock)
                {
                    firstLogTicks = 0;
                }
            }
        }
        #endregion UI_THREADING
    }
}
