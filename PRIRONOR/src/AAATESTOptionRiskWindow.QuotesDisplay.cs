/*
 * Connects the option risk window to a quote streamer and keeps its ribbon, grid and chart in step
 * with incoming quotes. Setting StreamerID unsubscribes from the old streamer, looks up the new
 * one and subscribes; QuotesActive and SetQuotesActive then start or stop streaming.
 * StreamSubscribe and StreamUnsubscribe keep _subSymbols matched to the notification handlers and
 * to the streamer's symbol list. Data_QuoteChanged receives each symbol update, binds it to the
 * matching Opt records, fills in a missing option price and schedules delayed grid and chart
 * refreshes. The rest fills the color-set and source ribbon lists, tracks font size changes and
 * resizes the fixed columns and the Greeks panel.
 */
namespace PRIRONOR 
{
    #region Using directives

      using System;
      using System.Resources;
      using System.Linq;
      using System.Text;
      using C1.Win.C1Ribbon;
      using C1.Win.C1Input;
      using PRIRONOR.RegWin;
      using PRIRONOR.Util;
      using PRIRONOR.Shared;
      using System.Diagnostics;
      using System.Windows.Forms;
      using System.Drawing;
      using PRIRONOR.Streamer;
      using PRIRONOR.StoredData;
      using System.Collections.Generic;
      using C1.Win.C1FlexGrid;
      using C1.Win.C1Command;
      using PRIRONOR.Threaded;
      using PRIRONOR.Trading;
      using C1.Win.C1SuperTooltip;
      using DevComponents.DotNetBar;
    #endregion

    public partial class AAATESTOptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        #region Window Events

        /// <summary>
        /// Rebuilds the color-set drop-down: user sets first, then a separator and the
        /// application's sets, then a separator and an Edit button that opens the color settings
        /// window on the current ColorSetID.
        /// </summary>
        void PopulateRibColors()
        {
            // The list is rebuilt only when it is empty or the user sets' LastUsed marker has
            // changed since the last build; otherwise the existing items are kept.
            if (ribColors.Items.Count > 0 && _ribColorsLastUsed == MTSettings.UserChartColorSets.LastUsed) return;

            try
            {
                ribColors.Items.Clear();
                int largestCount = 0;
                largestCount = MTSettings.UserChartColorSets.Count;

                for (int ii = 0; ii < largestCount; ii++)
                {
                    // User-defined sets can be depressed; the application sets added in the second
                    // loop use CanDepress = false. Both share the "Colors" toggle group, so the
                    // pressed state moves between them.
                    ChartColorSet set = MTSettings.UserChartColorSets[ii];
                    RibbonToggleButton itemNew = new RibbonToggleButton()
                    {
                        Name = set.NodeID,
                        Text = set.Name,
                        Tag = set,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "Colors",
                        CanBeAddedToQat = false
                    };
                    itemNew.Click += new EventHandler(ribColors_Click);
                    int indexNew = ribColors.Items.Add(itemNew);
                    // The button whose NodeID matches the window's ColorSetID starts pressed, so
                    // the current choice shows when the list opens.
                    if (ColorSetID == set.NodeID) itemNew.Pressed = true;
                }
                largestCount = MTSettings.CurrentApp.ChartColorSets.Count;
                // The separator between the two groups is added only when both groups have items,
                // so no list starts with a separator.
                if (largestCount > 0 && ribColors.Items.Count > 0) ribColors.Items.Add(new RibbonSeparator());
                for (int ii = 0; ii < largestCount; ii++)
                {
                    ChartColorSet set = MTSettings.CurrentApp.ChartColorSets[ii];
                    RibbonToggleButton itemNew = new RibbonToggleButton()
                    {
                        Name = set.NodeID,
                        Text = set.Name,
                        Tag = set,
                        SelectableInListItem = false,
                        CanDepress = false,
                        ToggleGroupName = "Colors",
                        CanBeAddedToQat = false
                    };
                    itemNew.Click += new EventHandler(ribColors_Click);
                    int indexNew = ribColors.Items.Add(itemNew);
                    if (ColorSetID == set.NodeID) itemNew.Pressed = true;
                }
                ribColors.Items.Add(new RibbonSeparator());
                RibbonButton item = new RibbonButton
                {
                    Name = "EDIT",
                    Text = "Edit Color Sets",
                    SelectableInListItem = false
                };
                item.Click += new EventHandler(delegate (object sender, EventArgs e)
                {
                    MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsChartsColors), ColorSetID);
                });
                var result = ribColors.Items.Add(item);
                // The grip handle appears only when the items outnumber MaxDropDownItems and the
                // list has to scroll.
                ribColors.GripHandleVisible = ribColors.Items.Count > ribColors.MaxDropDownItems;
            }
			catch (Exception ex)
			{
				// Any failure is logged and the list keeps whatever items were added before the
				// exception.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
			}
        }

        /// <summary>
        /// Message filter that sends mouse-wheel turns over the numeric spin control to the control
        /// while its text is being edited. It returns true to consume those messages and false for
        /// every other message, which Windows Forms then dispatches as usual.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            try
            {
                if (m.Msg == 0x20A) // WM_MOUSEWHEEL
                {
                    // The low word of lParam is the screen x and the high word the screen y; the
                    // casts to short keep a negative x or y on multi-monitor setups.
                    POINT pos = new POINT(unchecked((short)(m.LParam.ToInt64() & 0xFFFF)), unchecked((short)(m.LParam.ToInt64() >> 16)));
                    // WindowFromPoint finds the window under the pointer, not the focused one, so
                    // the wheel acts on the spin control only while the pointer is over it.
                    IntPtr hWnd = WinAPI.WindowFromPoint(pos);
                    if (hWnd == this.NumSpinHandle && this.EditingTextSoNoNewSymbol)
                    {
                        // The wheel delta is the signed high word of wParam; it is divided by
                        // MouseWheelScrollDelta to get notches.
                        int delta = (short)(m.WParam.ToInt64() >> 16);
                        double deltaRatio = (double)delta / SystemInformation.MouseWheelScrollDelta;
                        // Fractions are carried in _scrollWheelDelta so that fine-grained wheels
                        // still spin. With three 40-unit messages and a notch of 120: 0.333 rounds
                        // to 0 steps, 0.667 rounds to 1 step and leaves -0.333, and the third
                        // message brings the carry back to 0.
                        _scrollWheelDelta += deltaRatio;
                        int steps = (int)Math.Round(_scrollWheelDelta, MidpointRounding.AwayFromZero);
                        if (Math.Abs(steps) > 0)
                        {
                            // Only the whole steps are taken out, so the leftover fraction counts
                            // toward the next message.
                            _scrollWheelDelta -= steps;
                            if (steps < 0)
                            {
                                steps *= -1;
                                for (int ii = 0; ii < steps; ii++)
                                {
                                    NumSpinControl.SpinDown();
                                }
                            }
                            else
                            {
                                for (int ii = 0; ii < steps; ii++)
                                {
                                    NumSpinControl.SpinUp();
                                }
                            }
                        }
                        // The message is consumed even when no whole step has built up yet, so the
                        // control never scrolls on its own as well.
                        return true;
                    }
                }
            }
			catch (Exception e)
			{
				// On failure the raw wParam is logged in both forms to help trace the bad
				// conversion, and the message is passed on.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, string.Format("wParam={0} to64={1}", m.WParam, m.WParam.ToInt64()));
			}
            return false;
        }

        
        #endregion

        #region Public Properties


        /// <summary>
        /// Identifies the site whose streamer supplies quotes. A change drops the current
        /// subscription before the new streamer is looked up.
        /// </summary>
        public string StreamerID
        {
            get { return _streamerID; }
            set
            {
                // LookupSource is refreshed on every assignment, even when the ID is unchanged.
                LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);
                if (_streamerID != value)
                {
                    try
                    {
                        if (PRIRONOR.Util.MTLogging.Level(10)) Debug.WriteLine(string.Format("OptionRiskWindow.StreamerID SET - Changing from {0} to {1}", _streamerID, value));
                        
                        // The old streamer is unsubscribed and the streamer state is cleared
                        // before the new ID is stored, so nothing keeps pointing at the previous
                        // streamer.
                        StreamUnsubscribe();
                        CurrentStreamer = null;
                        StreamSubID = 0;
                        _streamerID = value;

                        // Blank or unknown IDs leave the window with no streamer. The finally
                        // block still raises StreamerIDChanged on these early returns.
                        if (string.IsNullOrWhiteSpace(_streamerID)) return;
                        if (!Program.CurrentApp.SiteExists(_streamerID)) return;

                        CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "ORA", false);
                        if (CurrentStreamer == null) return;
                        
                        // A subscription ID is always taken from the new streamer, but symbols are
                        // only added when quotes are active.
                        StreamSubID = CurrentStreamer.Subscribe(quotePanel.StreamRefreshInterval);
                        if (QuotesActive) StreamSubscribe();
                        quotePanel.CurrentStreamer = CurrentStreamer;
                    }
                    finally
                    {
                        OnStreamerIDChanged(EventArgs.Empty);
                    }
                }
            }
        }


        /// <summary>
        /// Only real changes act. The quote panel is always told of the change, but the window
        /// subscribes or unsubscribes only once it is loaded and no layout reload is running.
        /// </summary>
        bool QuotesActive
        {
            get { return _quotesActive; }
            set
            {
                if (_quotesActive != value)
                {
                    _quotesActive = value;

                    quotePanel.SetQuotesActive(value);

                    if (IsLoaded && !MTSettings.CurrentApp.InLayoutReload)
                    {
                        if (value)
                            StreamSubscribe();
                        else 
                            StreamUnsubscribe();
                    }
                    OnQuotesActiveChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Size offset over the grid's base font. GridFontChange overwrites it with the offset the
        /// grid reports.
        /// </summary>
        float FontSizeIncrease
        {
            get { return _fontSizeIncrease; }
            set { _fontSizeIncrease = value; }
        }

        /// <summary>
        /// Negative spot values are stored as 0.
        /// </summary>
        double SpotValue
        {
            get { return _spotvalue; }
            set
            {
                if (value < 0) value = 0;
                _spotvalue = value;
            }
        }


        bool ORATradingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// The Submit button always gets the _colorSubmit background and black text.
        /// </summary>
        public void SetColorTradeButtons()
        {
            btSubmit.BackColor = _colorSubmit;
            btSubmit.ForeColor = Color.Black;    
        }
        /// <summary>
        /// Maps the order-type combo's text back to an OrderType and returns OrderType.None when
        /// the text matches no value.
        /// </summary>
        PRIRONOR.Trading.OrderType GetOrderType()
        {
            PRIRONOR.Trading.OrderType value = PRIRONOR.Trading.OrderType.None;
            object orderVal = EnumUtil.GetStringEnum(typeof(PRIRONOR.Trading.OrderType), cmbOrderType.Text);
            if (orderVal is PRIRONOR.Trading.OrderType) value = (PRIRONOR.Trading.OrderType)orderVal;
            return value;
        }
        /// <summary>
        /// Selects the combo row whose first-column text equals the order type's description.
        /// Returns false and leaves the selection as it is when no row matches.
        /// </summary>
        public bool SetOrderType(PRIRONOR.Trading.OrderType value)
        {
            string descVal = PRIRONOR.Trading.MTTradeUtil.GetOrderTypeDesc(value);
            for (int ii = 0, max = cmbOrderType.ListCount; ii < max; ii++)
            {
                if (descVal == cmbOrderType.GetItemText(ii, 0))
                {
                    cmbOrderType.SelectedIndex = ii;
                    return true;
                }
            }
            return false;
        }

        #region LED Routines

        /// <summary>
        /// The LED updater gets its level count from the new LED, so SetupLED must run before any
        /// quote calls LEDUpdater.UpdateLED.
        /// </summary>
        void SetupLED()
        {
            StreamerLED = new StatusLED();
            StreamerLED.CanvasSize = 16;
            StreamerLED.ImageSize = 13;
            LEDUpdater = new LEDStreamerUpdater { NumLevels = StreamerLED.NumLevels };
        }
        #endregion

        /// <summary>
        /// Rebuilds the source drop-down from the option-risk site list and reselects the current
        /// StreamerID. It does nothing once the window is closed or disposed.
        /// </summary>
        void PopulateSources(object dummy = null)
        {
            if (IsClosed || IsDisposed) return;

            string CurrentSource = StreamerID;
            int tagetIndex = -1;

            int indexNew = 0;

            try
            {
                List<RScriptBase.SiteSettingsGeneric> siteList = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.OptionRisk);
                List<SiteSettingsUser> sitesPinned = MTSettings.Sites.Values.ToList();

                //Putting Pinned streamers at the Top followed by ordering by name
                var orderedSites = siteList.OrderByDescending(site => sitesPinned.Exists(X => X.NodeID == site.ID && X.Pinned)).ThenBy(site => site.Name).ToList();

                ribCmbSource.Items.Clear();     //Clear all RibbonComboBox items before being populated

                //Add separator
                string prevName = null;
                // A label is inserted wherever a name sorts below the previous one. Each group is
                // sorted by name, so this can only happen where the pinned group ends and the
                // unpinned group begins: pinned "Zeta" followed by unpinned "Alpha" gets a label,
                // but pinned "Alpha" followed by unpinned "Beta" does not.
                if (orderedSites != null && orderedSites.Count > 0) prevName = orderedSites[0].Name;
                foreach (RScriptBase.SiteSettingsGeneric site in orderedSites)   //For every site/streamer
                {
                    if ((prevName != null) && (site.Name.CompareTo(prevName) < 0))
                    {
                        indexNew = ribCmbSource.Items.Add(new RibbonLabel("---------------------------------"));
                    }
                    prevName = site.Name;
                    RibbonButton itemNew = new RibbonButton
                    {
                        Name = site.ID,
                        Text = site.Name,
                        Tag = site,
                    };
                    indexNew = ribCmbSource.Items.Add(itemNew);
                    if (site.ID == CurrentSource)
                    {
                        tagetIndex = indexNew;
                    }
                }
                // If the current streamer is not in the list, the combo text is cleared so that no
                // stale name is shown.
                if (tagetIndex >= 0)
                {
                    ribCmbSource.SelectedIndex = tagetIndex;
                }
                else ribCmbSource.Text = null;
                ribCmbSource.GripHandleVisible = ribCmbSource.Items.Count > ribCmbSource.MaxDropDownItems;
            }
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
			}
        }

        /// <summary>
        /// Starts a stopped streamer. ForceReconnect - if True then also resume a paused streamer.
        /// </summary>
        void StreamSubscribe(bool ForceReconnect = false, bool UnsubscribeUnused = false)
        {
            // The parameters add two optional steps: ForceReconnect also resumes a paused
            // streamer, and UnsubscribeUnused first drops symbols that are no longer in Opt. Only
            // symbols not yet in _subSymbols are then added. Nothing happens when there is no
            // current streamer.
            if (PRIRONOR.Util.MTLogging.Level(1))
            { 
                Debug.WriteLine(string.Format("OptionRiskWindow.StreamSubscribe START CurrentStreamer {0} null, Symbol={1}, Form:{2})", (CurrentStreamer == null ? "IS" : "is NOT "), Symbol, this.Text), "~INF~");
            }
            if (CurrentStreamer != null)
            {
                try
                {
                    if (CurrentStreamer.Status == StreamerStatus.Stopped) CurrentStreamer.Start(false);
                    else if (ForceReconnect && (CurrentStreamer.Status == StreamerStatus.Paused)) CurrentStreamer.Resume();

                    // A fresh subscription ID is requested only when none is held, as after
                    // StreamUnsubscribe.
                    if (StreamSubID == 0) StreamSubID = CurrentStreamer.Subscribe();

                    if (UnsubscribeUnused)
                    {
                        // Unsubscribe from streaming for any symbol that is no longer present.
                        TList<MTSymbol> unsubSyms = new TList<MTSymbol>();
                        // The loop runs backwards so that RemoveAt does not shift the items still
                        // to be checked.
                        for (int ii = _subSymbols.Count - 1; ii >= 0; ii--)
                        {
                            MTSymbol sym = _subSymbols[ii];
                            if (!Opt.Exists(X => X.Symbol == sym.Symbol))
                            {
                                unsubSyms.Add(sym);
                                _subSymbols.RemoveAt(ii);
                                NotifySubManager.Current.Unsubscribe(CurrentStreamer, sym, typeof(SymbolData), Data_QuoteChanged);
                            }
                        }
                        // Dropped symbols are removed from the streamer in one batch after their
                        // handlers are unregistered.
                        if (unsubSyms.Count > 0)
                            CurrentStreamer.SymbolDelete(unsubSyms, StreamSubID, StreamerSymbolSubType.OptionMarket);
                    }

                    // Only subscribe to new symbols not already subscribed.
                    TList<MTSymbol> subSymbols = new TList<MTSymbol>();
                    // Opt is copied first so the loop runs over a fixed snapshot.
                    List<OptionRiskInfo> params1 = new List<OptionRiskInfo>(Opt);
                    foreach (OptionRiskInfo sym in params1)
                    {
                        if (!String.IsNullOrWhiteSpace(sym.Symbol))
                        {
                            MTSymbol tempSym = new MTSymbol(sym.Symbol);
                            // Contains compares a newly built MTSymbol, so duplicates are found by
                            // MTSymbol's own equality.
                            if (!_subSymbols.Contains(tempSym))
                                subSymbols.Add(tempSym);
                        }
                    }
                    
                    if (subSymbols.Count > 0)
                    {
                        foreach (MTSymbol symbol in subSymbols)
                        {
                            // Each new symbol's Data_QuoteChanged handler is registered before the
                            // batch SymbolAdd call, and _subSymbols is extended to match.
                            NotifySubManager.Current.Subscribe(CurrentStreamer, symbol, typeof(SymbolData), Data_QuoteChanged, false);
                        }
                        LastTimeSubscribed = DateTime.Now;
                        _subSymbols.AddRange(subSymbols);
                        CurrentStreamer.SymbolAdd(subSymbols, StreamSubID, StreamerSymbolSubType.OptionMarket);
                    }
                }
				catch (Exception Ex)
				{
					// Errors are logged and not rethrown, so a failed subscribe leaves whatever
					// state was reached before the exception.
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, Ex, null);
					MTError.AddError(error);
				}
                if (PRIRONOR.Util.MTLogging.Level(1))
                { 
                    Debug.WriteLine(string.Format("OptionRiskWindow.StreamSubscribe END CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~");
                }
            }
        }

        /// <summary>
        /// Removes the handler of every tracked symbol, clears _subSymbols, and then releases the
        /// streamer subscription. StreamSubID is reset to 0 only when Unsubscribe succeeds.
        /// </summary>
        void StreamUnsubscribe()
        {
            if (PRIRONOR.Util.MTLogging.Level(1))
            {
                Debug.WriteLine(string.Format("OptionRiskWindow.StreamUnsubscribe START CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~");
            }
            if (CurrentStreamer != null)
            {
                // Unsubscribe from any subscribed symbols.
                foreach (MTSymbol sym in _subSymbols)
                {
                    NotifySubManager.Current.Unsubscribe(CurrentStreamer, sym, typeof(SymbolData), Data_QuoteChanged);
                }
                _subSymbols.Clear();

                // Unsubscribe from streamer
                try
                {
                    if (PRIRONOR.Util.MTLogging.Level(1))
                        Debug.WriteLine(string.Format("OptionRiskWindow.StreamUnsubscribe CurrentStreamer.Unsubscribe({0})", StreamSubID), "~INF~");
                    CurrentStreamer.Unsubscribe(StreamSubID);
                    StreamSubID = 0;
                }
				catch (Exception Ex)
				{
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, Ex, null);
					MTError.AddError(error);
				}
            }
            if (PRIRONOR.Util.MTLogging.Level(1))
            {
                Debug.WriteLine(string.Format("OptionRiskWindow.StreamUnsubscribe END CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~");
            }
        }

        /// <summary>
        /// Handles each symbol-data notification. New subscriptions request a full quote. Field
        /// changes are bound to matching Opt records and can fill in a missing option price. After
        /// New and FieldChanged the LED is updated and a chart refresh is scheduled.
        /// </summary>
        private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            try
            {
                SymbolDataEventArgs args = e as SymbolDataEventArgs;
                if (args != null && CurrentStreamer != null)
                {
                    SymbolData sdata = dataSource as SymbolData;
                    switch (args.ChangeType)
                    {
                        // Delete returns at once, so it skips the LED update and the chart refresh
                        // below.
                        case SymbolDataChangeType.Delete:
                        {
                            // Data no longer exists, user has deleted C and P for this symbol.
                            // Keep subscribed until reload.
                            return;
                        }
                        case SymbolDataChangeType.New:
                        {
                            // Streamer just returned a successful subscription, then call GetFullQuote to populate StoredData.SymbolData
                            if (sdata != null)
                                CurrentStreamer.GetFullQuote(StreamSubID, sdata.Symbol);
                            break;
                        }
                        case SymbolDataChangeType.FieldChanged:
                        {
                            // Streamer has returned a change which will populate StoredData.SymbolData
                            if (sdata != null)
                            {
                                // Opt is copied so the records can be changed while the loop runs
                                // over a fixed list.
                                List<OptionRiskInfo> optRecs = new List<OptionRiskInfo>(Opt);
                                foreach(OptionRiskInfo optRec in optRecs)
                                {
                                    if (optRec.Symbol == sdata.Symbol)
                                    {
                                        // The record and the symbol combo are rebound only when
                                        // the update comes from a different data object than the
                                        // one already held.
                                        if (optRec.SymData != dataSource)
                                        {
                                            optRec.SymData = sdata;
                                            comboSymData.UpdateBaseSymbol(optRec.Symbol, sdata);
                                        }
                                        if (optRec.IsOption && optRec.AtPrice == 0)
                                        {
                                            // A missing option price is set to the bid/ask
                                            // midpoint, falling back to Last: bid 1.20 and ask
                                            // 1.30 give 1.25, and a zero bid and ask use Last.
                                            optRec.AtPrice = (sdata.Bid + sdata.Ask) / 2;
                                            if (optRec.AtPrice == 0) optRec.AtPrice = sdata.Last;
                                            // The grid write is delayed and restarted on each new
                                            // price, so a burst of updates writes the PRICE cells
                                            // only once.
                                            DelayedActionQuoteUpdate.ActionDelayedRestart(() =>
                                            {
                                                if (this.IsClosed || this.IsDisposed) return;

                                                for (int ii = 0; ii < Grid.Rows.Count; ii++)
                                                {
                                                    OptionRiskInfo record = GetRowOptionRiskInfo(ii);
                                                    if (record != null)
                                                    {
                                                        if (record.Symbol == optRec.Symbol)
                                                        {
                                                            Grid.Rows[ii]["PRICE"] = optRec.AtPrice;
                                                        }
                                                    }
                                                }
                                            });
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                LEDUpdater.UpdateLED();
                // The refresh waits 1000 when the chart already has data to show and 50 when it
                // does not. Restarting the delay merges rapid quotes into a single ResetTheChart.
                DelayedActionChartRefresh_Option.RestartDelay = HasDataToDisplayGraph ? 1000 : 50;
                DelayedActionChartRefresh_Option.ActionDelayedRestart(() => 
                {
                    if (IsClosed || this.IsDisposed) return;

                    ResetTheChart();
                }, false);
            }
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
			}
        }

        public void SetQuotesActive(bool value, bool ForceReconnect = false)
        {
            // Turning quotes off, or turning them on without ForceReconnect, goes through the
            // QuotesActive property and its loaded and layout-reload checks.
            if (!ForceReconnect || !value) QuotesActive = value;
            else
            {
                // With ForceReconnect, the field is set directly and StreamSubscribe(true) also
                // resumes a paused streamer. This happens only when quotes were off; if they are
                // already on, the call does nothing.
                if (_quotesActive != value)
                {
                    _quotesActive = true;
                    StreamSubscribe(true);
                    quotePanel.SetQuotesActive(value, true);
                    OnQuotesActiveChanged(EventArgs.Empty);
                }
            }
        }

        void UpdateDisplayFormats()
        {
            // The number formats are applied only when the quote grid can populate rows.
            if (!QuoteGrid.CanPopulateRows) return;

            // Change columns that contain numbers to use the price and integer display formats.
            Grid.Cols["PRICE"].Format = this.PriceFormat;
            Grid.Cols["QUANTITY"].Format = MTSettings.IntegerFormat;
            
        }
        #region FontSize Manage

        /// <summary>
        /// Builds the grow and shrink tooltips in the tooltip markup and shows the current grid
        /// font size. The signed offset is added only when it is not zero, for example "Current
        /// Font Size is 10 (+1.5)"; with a -2 offset it reads "(-2)".
        /// </summary>
        void UpdateFontTootips()
        {
            string fontToolTip = Grid.CurrentFontSize.ToString("#0.##", MiscUtil.AppCulture);
            string fontOffset = null;
            if (FontSizeIncrease != 0) fontOffset = " (" + FontSizeIncrease.ToString("+#0.##;-#0.##", MiscUtil.AppCulture) + ")";

            StringBuilder tempBuilder = new StringBuilder();
            tempBuilder.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            tempBuilder.Append("Current Font Size is " + fontToolTip + fontOffset);
            tempBuilder.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = tempBuilder.ToString();
            tempBuilder.Clear();

            tempBuilder.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            tempBuilder.Append("Current Font Size is " + fontToolTip + fontOffset);
            tempBuilder.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = tempBuilder.ToString();
        }

        //Just here so we can delay draw while dragging on font size
        private void _redrawChart(object source)
        {
            // The object parameter lets this method be passed where a delayed callback taking one
            // argument is expected.
            RedrawChart();
        }

        /// <summary>
        /// Asks the grid for the new offset, then reads back Grid.FontSizeOffset, so the window
        /// keeps the offset the grid applied rather than the requested sum.
        /// </summary>
        void GridFontChange(float ChangeAmount)
        {
            Grid.FontSizeChange(FontSizeIncrease += ChangeAmount);
            FontSizeIncrease = Grid.FontSizeOffset;
            // The chart font follows the grid: a base size of 9 with a +2 offset gives Arial 11.
            Chart.GridFont = new System.Drawing.Font("Arial", Grid.BaseFontSize + FontSizeIncrease);
            // OverFontBold is cleared so it is not left at the old font size.
            OverFontBold = null;
            // Force update of chart fonts.
            RedrawChart();
            UpdateFontTootips();
            ResizeFixedGridColumns();
            // Column widths and the Greeks panel height depend on the font, so they are
            // recalculated last.
            ResizePanelGreeks();
        }
        /// <summary>
        /// Sizes the Greeks panel to one text line for each set flag among the first six
        /// OPTRISKViewEnum bits. With bits 0 and 2 set, carry is 2, so the panel is two lines of
        /// "A" in the chart font tall.
        /// </summary>
        void ResizePanelGreeks()
        {
            int carry = 0;
            for (int ii = 0; ii <= 5; ii ++)
            {
                if (ViewOptions.HasFlag((OPTRISKViewEnum)(1 << ii))) {  carry ++; }
            }
            GreeksHeight = Convert.ToInt32("A".Measure(Chart.GridFont).Height);
            this.panGreeks.Height = GreeksHeight * carry;
        }
        /// <summary>
        /// Only the fixed columns are resized; the grid sizes the others itself.
        /// </summary>
        void ResizeFixedGridColumns()
        {
            if (IsDisposed) return;

            int colsFixed = Grid.GetColsFixed();

            for (int ii = 0; ii < colsFixed; ii++)
            {
                ResizeColumn(ii);
            }
        }

        /// <summary>
        /// The base quote-grid sizing runs first. Command image columns are then fixed at the image
        /// width plus 2 pixels, and the check column at 20. Hidden columns are skipped and any
        /// error is swallowed.
        /// </summary>
        protected virtual void ResizeColumn(int colIndex)
        {
            try
            {
                Column col = Grid.Cols[colIndex];
                if (col.Visible)
                {
                    QuoteGrid.baseResizeColumn(col.Index);
                    switch (col.Name)
                    {
                        case "BUYSELL":
                            break;
                        case "CALLPUT":
                            break;
                        case "COMMAND":
                            col.Width = cmdImageCancel.Width + 2;
                            break;
                        case "TRD_COMMAND":
                            col.Width = cmdImageTrade.Width + 2;
                            break;
                        case "RowChecked":
                            col.Width = 20;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #endregion

        public float FontSizeOffset { get; private set; }

        public override void _setCaption()
        {
            // The caption text comes from the translation table, with an English default, and the
            // symbol is filled in.
            Text = string.Format(MTTranslate.Main.GetMiscString("WINTITLE_OPTIONRISK", "Option Risk Analysis for {0}"), Symbol.DisplaySymbol);
        }

        /// <summary>
        /// Posts the ribbon update through UIPost and does nothing if the window has closed by
        /// then. While quotes are active with a streamer ID, it subscribes the LED handler and
        /// shows STOP; otherwise it removes the handler and shows START.
        /// </summary>
        void Window_QuotesActiveChanged(object sender, EventArgs e)
        {
            UIPost((a) =>
            {
                if (this.IsClosed || this.IsDisposed) return;

                if (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID))
                {
                    // If no streamer was resolved, the method returns here, so the toggle state
                    // below is not synced.
                    if (CurrentStreamer == null) return;

                    // The IsLEDChangedSubscribed check keeps the handler from being added twice
                    // when the event fires more than once.
                    if (!LEDUpdater.IsLEDChangedSubscribed) LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StopSmall);
                }
                else
                {
                    LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StartSmall);
                }

                // Pressed is set only when it differs from the active state, to avoid needless
                // toggle changes.
                if (ribToggleStart.Pressed != ((QuotesActive && !string.IsNullOrWhiteSpace(StreamerID))))
                    ribToggleStart.Pressed = (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID));

                // A pressed toggle forces a reconnect, so a paused streamer resumes and the quote
                // panel is refreshed as well.
                if (ribToggleStart.Pressed)
                {
                    StreamSubscribe(true);
                    quotePanel.SetQuotesActive(true, true, true);
                }
            });
        }

        public bool IsL1Streamer
        {
            get
            {
                // CurrentStreamer is read once, so the null check and the interface check use the
                // same object.
                Streamer.Streamer stm = CurrentStreamer;
                return (stm != null && stm.ScriptClass != null && stm.ScriptClass.Implements(typeof(RScriptBase.IL1StreamerScript)));
            }
        }

        public bool IsSnapshotStreamer
        {
            get
            {
                Streamer.Streamer stm = CurrentStreamer;
                // True when the streamer's supported snapshot types include the Option bit.
                return (stm != null && ((long)stm.SupportedSnapTypes & (long)SnapTypes.Option) > 0);
            }
        }
    }

}
