using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using static PRIRONOR.Util.MiscUtil;
using static PRIRONOR.Util.MTErrorObj;
using Action = PRIRONOR.MTShortcuts.Action;



namespace PRIRONOR
{
	public partial class DOMWindow: TradeWindowBase, IMessageFilter, ISharableObject
	{
        #region Item Clicks            
        private void ribBtAddOption_Click(object sender, EventArgs e)
        {
            Point pt = Point.Empty;
            string optSymbol = null;
            pt.X = Width / 2 - 30;
            pt.Y = ClientRectangle.Top + Ribbon.Height;
            if (Ribbon.Height > 100)
                pt.Y -= 50;


            optSymbol = StrSymbol;
            // An underlying is passed to the option selector only for futures and future options.
            // Any other symbol type opens it with no preset.
            switch (MTSymbolContract.GetSymbolType(optSymbol))
            {
                case SymbolType.Future:
                case SymbolType.FutureOpt:
                    break;
                default:
                    optSymbol = null;
                    break;
            }


            pt = PointToScreen(pt);

            // The centred point computed above is replaced by the cursor position, so the selector
            // opens at the mouse.
            pt = Cursor.Position;

            OptionSymbolSelector.Show(this, pt, optSymbol, OptionChainSelected);
        }


        private void OptionChainSelected(string optionSymbol, DialogResult dlgResult)
        {
            // A blank pick or Cancel leaves the symbol unchanged.
            if (string.IsNullOrWhiteSpace(optionSymbol) || dlgResult == DialogResult.Cancel)
                return;

            try
            {
                ChangeSymbol(optionSymbol);
            }
            catch (Exception ex)
            {
                MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
            }

        }

        private void labelLast_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                OrderUpdateType OUT = OrderUpdateType.None;
                Order O = new Order();
                TradeLeg Leg = O.AddLeg();
                Leg.Symbol = this.StrSymbol;
                // This pre-fills a trade ticket with the symbol and the last price shown as the
                // limit. The flags tell the ticket which fields were set.
                Leg.LimitPrice = (decimal)this.lastShownLastPrice;
                OUT |= OrderUpdateType.Leg_Symbol;
                OUT |= OrderUpdateType.Leg_Price;
                MTSettings.SendToTradeTicket(O, OUT, null, false, null);
            }
            catch (Exception excp) { MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, excp); }
        }
        #endregion
        #region Base Window adjustments

        /// <summary>
        /// Overrides the base member to provide a value that allows for window groups. Each window type provides
        /// a unique display group so that multiple DOMWindows can be grouped
        /// in a window group.
        /// </summary>
        public override int DisplayGroup { get { return 30; } }

        /// <summary>
        /// Overrides the base member to provide the command name to be used to launch the module
        /// </summary>
        public override string DisplayType { get { return "DOM"; } }

        public static bool AllowMultipleInstancesSTRINGREF { get { return true; } }

        #endregion

        #region Layout

        /// <summary>
        /// Called by the base to get the parameters that should be used to save the state of the layout. The layout parameters
        /// are used to store the current state so that it can be restored the next time the same layout is loaded.
        /// </summary>
        /// <returns>The layout paramters that represent the current state.</returns>
        protected override MTLayoutBase GetParams()
        {
            MTLayoutBase B = base.GetParams();
            MTLayoutDOM O = (MTLayoutDOM)B;

            // Read current trade settings before saving
            if (_orderTypePanel != null)
            {
                // Pull the panel's live checkbox state into TradeRememberOrderTypes first, because
                // the save conditions below depend on it.
                TradeRememberOrderTypes = _orderTypePanel.RememberOrderTypes;
            }

            O.Flags = this.LayoutFlags;
            // SaveView must run before CurrentView is copied so that the stored view is current.
            SaveView();
            O.CurrentView = CurrentView;
            O.StreamerID = StreamerID;
            O.QuotesActive = QuotesActive;
            O.FontSizeIncrease = FontSizeIncrease;
            O.ValueShown = this.ValueShown;
            O.ColorSchemeID = ColorSchemeID;
            O.ShowLevelI = ShowLevelI;
            O.ShowImbalance = ShowImbalance;
            O.ShowSiteName = ShowSiteName;
            O.ShowQTYTabs = ShowQTYTabs;
            O.ShowVolumeTotals = ShowVolumeTotals;
            O.ShowBalances = ShowBalances;
            O.ShowOrderTypes = ShowOrderTypes;
            O.ShowColumnPL = ShowColumnPL;
            O.AccountKey = AccountKey;
            O.KeepAccountLinked = KeepAccountLinked;
            O.SavedOrder = null;
            if (_orderTypePanel != null)
            {
                // Only a Bracket or OCO order is persisted. This is also true when savedOrder is
                // null, because null != None, so O.SavedOrder may be set to null.
                if (savedOrder?.ConditionalType != OrderConditionalType.None) // Only save if has Bracket or OCO
                    O.SavedOrder = this.savedOrder;

                // The order type is saved only when remembering is enabled, matching the restore
                // condition in SetParams.
                if (TradeRememberOrderTypes)
                    O.SavedOrderType = this.CurrentOrderType;
            }

            return O;
        }


        protected override bool OnSymbolChangedPreview(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            // Only checked after load, because SetParams does its own restriction check while a
            // layout is being applied.
            if (IsLoaded)
            {
                // Check if restricted symbol
                string restrictedSymbol = MTSymbolContract.GetRestrictedSymbol(newSymbol?.Symbol, MTSettings.ACCOUNT_RestrictDOMSymbols);
                // A symbol counts as restricted when its restricted form differs from itself.
                // "**NA**" is exempt, so switching to the placeholder never prompts. Returning
                // false cancels the symbol change.
                if (restrictedSymbol != (newSymbol?.Symbol) && (newSymbol?.Symbol) != "**NA**")
                {
                    if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.AccessLevelIIDOM, SymbolRestriction: true))
                        return false;
                }
            }

            return base.OnSymbolChangedPreview(oldSymbol, newSymbol);
        }

        /// <summary>
        /// Called by the base to set the parameters (config) being used by this window.  It is called upon initialization,
        /// if the window is loaded from a layout, or when a layout is restored.  It sets the window to match the parameters.
        /// If SetDefaultIfNull is true and the argument is null, the window should be setup with default values that
        /// represent a newly opened window of the type the base represents.
        /// </summary>
        /// <param name="value">The new parameters to use.</param>
        /// <returns>The effective parameters used to set the window, which may be different than the argument provided.</returns>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
            //Note: When entering new params need to set local values that are stored in layouts so that if a layout is 
            //saved the valus get saved correctly.  Don't set via public members because often they will then cause
            //the window to be changed which this function is trying to do in the first place.

            if (InitSetParamsDone)
            {
                // Pause the quantity panel on every SetParams after the first so its controls
                // don't react to each setting as it is applied. The flag lets OnLayoutLoaded
                // resume it once everything is set.
                qtyPanel.PauseUpdates(true); // will get enabled once all settings are done
                _setParamsPausedQTYPanel = true;
            }

            #region Check if restricted symbol
            // A restricted symbol is replaced before the base applies the layout. If the
            // restricted form differs from the requested symbol, the window gets "**NA**" instead,
            // so it never opens on a symbol the account may not view.
            // A DOM opened with no symbol (Global_DOM without symbols) shows the "**NA**"
            // placeholder, as a restricted one does: the window's code reads its symbol throughout.
            if (value != null && value.Symbol == null) value.Symbol = new MTSymbol("**NA**");
            string restrictedSymbol = MTSymbolContract.GetRestrictedSymbol(value?.StrSymbol, MTSettings.ACCOUNT_RestrictDOMSymbols);
            if (!string.IsNullOrWhiteSpace(restrictedSymbol))
            {
                if (restrictedSymbol != value?.StrSymbol)
                {
                    restrictedSymbol = "**NA**";
                }
                // Runs only when the lookup returned a non-blank value, so a symbol with no
                // restriction keeps the layout's own symbol. Value must be non-null here because
                // it is dereferenced without a check.
                value.Symbol = new MTSymbol(restrictedSymbol);
            }
            #endregion

            MTLayoutBase B = base.SetParams(value, InUIThread);

            #region Account

            if (B is MTLayoutTradeBase)
            {
                AccountKey = StreamerSystem.ValidateAccountKey((B as MTLayoutTradeBase).AccountKey);
                KeepAccountLinked = (B as MTLayoutTradeBase).KeepAccountLinked;
            }
            #endregion

            #region Make sure there exist new members over older layouts

            // this converts all older versions of DOM layouts to the current layout format 
            // so that they will include all the current default values.
            if (B != null && !(B is MTLayoutDOM))
            {
                B = new MTLayoutDOM(B);
                if (IsLoaded)
                {
                    (B as MTLayoutDOM).StreamerID = StreamerID;
                    (B as MTLayoutDOM).QuotesActive = QuotesActive;
                    (B as MTLayoutDOM).FontSizeIncrease = FontSizeIncrease;
                    (B as MTLayoutDOM).ValueShown = ValueShown;
                    (B as MTLayoutDOM).ColorSchemeID = ColorSchemeID;
                    (B as MTLayoutDOM).ShowLevelI = ShowLevelI;
                    (B as MTLayoutDOM).ShowImbalance = ShowImbalance;
                    (B as MTLayoutDOM).ShowSiteName = ShowSiteName;
                    (B as MTLayoutDOM).ShowQTYTabs = ShowQTYTabs;
                    (B as MTLayoutDOM).ShowVolumeTotals = ShowVolumeTotals;
                    (B as MTLayoutDOM).ShowBalances = ShowBalances;
                    (B as MTLayoutDOM).ShowOrderTypes = ShowOrderTypes;
                    (B as MTLayoutDOM).ShowColumnPL = ShowColumnPL;
                }
            }
            #endregion

            #region Apply values
            if (B is MTLayoutDOM)
			{
                //Note that members that are part of default settings (e.g. see TradeID, StreamerID) should generally
                //'not' be saved and restored in layouts since settings files are the mechanism for saving app wide default settings

                LayoutFlags = (B as MTLayoutDOM).Flags;

                // Auto-transmit is forced off on every layout load unless the user chose to
                // remember it, so a restored window never starts armed by default.
                if (!MTSettings.TRADE_RememberAutoTransmit)
                    TradeAutoTransmit = false;

                CurrentView = (B as MTLayoutDOM).CurrentView;
                StreamerID = (B as MTLayoutDOM).StreamerID;
                QuotesActive = (B as MTLayoutDOM).QuotesActive;
                FontSizeIncrease = (B as MTLayoutDOM).FontSizeIncrease;
                ValueShown = (B as MTLayoutDOM).ValueShown;
                ColorSchemeID = (B as MTLayoutDOM).ColorSchemeID;
                ShowLevelI = (B as MTLayoutDOM).ShowLevelI;
                ShowImbalance = (B as MTLayoutDOM).ShowImbalance;
                ShowQTYTabs = (B as MTLayoutDOM).ShowQTYTabs;
                ShowVolumeTotals = (B as MTLayoutDOM).ShowVolumeTotals;
                ShowBalances = (B as MTLayoutDOM).ShowBalances;
                ShowSiteName = (B as MTLayoutDOM).ShowSiteName;
                ShowOrderTypes = (B as MTLayoutDOM).ShowOrderTypes;
                ShowColumnPL = (B as MTLayoutDOM).ShowColumnPL;

                Order O = (B as MTLayoutDOM).SavedOrder;
                // A restored order is discarded when its legs fail validation or it is not
                // Bracket/OCO. ValidateNumLegs returning null for a null order also leads here.
                if (O?.ValidateNumLegs() != true || O.ConditionalType == OrderConditionalType.None) // Only have Bracket or OCO saved in the Order object
                    O = null;
                savedOrder = O;

                // The order type is restored only if remembering is on and the order-type panel is
                // shown.
                if (TradeRememberOrderTypes && ShowOrderTypes)
                    CurrentOrderType = (B as MTLayoutDOM).SavedOrderType;
            }


            if (_orderTypePanel != null)
            {
                _orderTypePanel.RememberOrderTypes = TradeRememberOrderTypes;
                _orderTypePanel.ClearAfterOrder = TradeClearCSOrder;
                // The panel reflects the restored conditional order, or None when there is none.
                _orderTypePanel.CurrentOrderTypeValue = savedOrder?.ConditionalType ?? OrderConditionalType.None;
            }

            #endregion


            #region Apply defaults
            if (String.IsNullOrWhiteSpace(StreamerID))
            {
                if (!String.IsNullOrWhiteSpace(MTSettings.LastL2SourceID))
                    StreamerID = MTSettings.LastL2SourceID;
                else if (!String.IsNullOrWhiteSpace(MTSettings.LastL1SourceID))
                {
                    SiteSettingsGeneric NewSite = MTSettings.CurrentApp.GetSite(MTSettings.LastL1SourceID);
                    if (NewSite?.Supports(StreamerSymbolSubType.DepthOfMarket) == true)
                        StreamerID = MTSettings.LastL1SourceID;
                    else
                    {
                        StreamerID = MTSettings.CurrentApp.FindStreamer(Symbol, StreamerSymbolSubType.DepthOfMarket, null);
                    }
                }
            }
            #endregion

            return B;
        }

        #endregion
        #region Initialize

        /// <summary>
        /// Called by the base to create an instance of the layout parameters that are specific to this type of window.
        /// </summary>
        /// <returns>An instance of an MTLayoutXXX object that is specific 'only' to this window type.</returns>
        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutDOM();
        }

        private void SetupOverlay()
        {
            if (Overlay != null)
            {
                Overlay.Width = Grid.Width;
                Overlay.Height = Grid.Height;
                Overlay.Left = Grid.Left;
                Overlay.Top = Grid.Top;

                Overlay.BringToFront();
                Overlay.Visible = true;

                btLocateReserve.BringToFront();
                btHalted.BringToFront();
            }
        }

        protected override void OnLayoutLoaded()
		{
			base.OnLayoutLoaded ();
            
            try
            {
                if (IsClosed) return;

                Overlay = new Transparency();
                Overlay.Paint += Overlay_Paint;
                Grid.Parent.Controls.Add(Overlay);

                // The quantity has to be read before PopulateColumns, because adding price levels
                // uses it.
                TheQty = (double)ribTradeQty.GetValue(0M); //need it early for things that set it AddPriceLevel()

                PopulateColumns();

                // Redraw needed after setting Price Per Point so grid's items get the new Digits with which to display
                if (IsLoaded)
                    RedrawDepth();

                ribCBShowRouting.Checked = TradeShowRouting;
                ribCBTradingArm.Checked = TradeAutoTransmit;
                ribCBTradingModifyOnClick.Checked = TRADE_ModifyOnClick;
                ribCBShowVolume.Checked = (!HideVolumeCol);
                rbCmbFills.Text = FillImage.ToString();
                ribCBCursorPL.Checked = DrawPLs = MTSettings.DOM_ShowCursorPL;
                ribCBColumnPL.Checked = ShowColumnPL;

                splitLevel1.Visible = ShowLevelI && IsL1Streamer;
                panSource.Visible = ShowSiteName;
                qtyPanel.Visible = ShowQTYTabs;
                volumePanel.Visible = ShowVolumeTotals;
                balancesPanel.Visible = ShowBalances;
                // The lazily created panels are touched only if they already exist or are meant to
                // be shown, so a hidden panel is never created just to be hidden.
                if (orderTypePanelCreated || ShowOrderTypes)
                    orderTypePanel.Visible = ShowOrderTypes;
                if (ShowImbalance || imbalancesPanelCreated)
                    imbalancesPanel.Visible = ShowImbalance && Imbalances.Active;


                this.TradePopulateAccountData(true, true);

                if (QuotesActive)
                    StreamSubscribe();

                IgnoreCMBChange = false;

                GridFontChange(0);
                if (Grid != null)
                {
                    // Focus is posted so it is set after load processing finishes, and skipped if
                    // the window closed in the meantime.
                    this.UIPost(delegate
                    {
                        if (IsClosed || IsDisposed)
                            return;

                        ActiveControl = Grid;
                    }, null, Actions.Log);
                }
                SetColorScheme(_colorSchemeID);
                // This resumes the pause SetParams applied, once all settings are in place.
                if (_setParamsPausedQTYPanel)
                {
                    qtyPanel.PauseUpdates(false);
                    _setParamsPausedQTYPanel = false;
                }

                // Colour sets are filled 400 ms later, and only if the list holds at most one
                // item, so repeated loads don't refill it.
                MTDelayedAction.DelayedAction(400, () =>
                {

                    // At most one entry means the colour list has not been populated yet.
                    if (ribColors.Items.Count <= 1)
                        PopulateColors();
                }, "DOMWindow.OnLoad - PopulateColor Sets", null, GetSyncContext, default(CancellationToken), true);
            }
            catch (Exception x)
            {
                MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, x);
            }

            // Placed outside the try, so this still runs when setup throws. It records the
            // non-grid width used for later resizing.
            WindowWidthWithoutGrid = Width - Grid.Width;
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);

            // Unsubscribe before subscribing so that a repeated load-complete never attaches the
            // handler twice and fires ShowHaltedAndLocateReserve more than once per change.
            Halts.Changed -= Halts_Changed;
            Halts.Changed += Halts_Changed;

            // Posted to the UI queue so the window appears first and source and panel lists fill
            // afterwards.
            UIPost(PopulateSources); // do this in dispatch so user sees the app window open while this gets done instead of being slow
            UIPost(PopulatePanelsList);
            // Same remove-then-add pattern, keeping exactly one subscription to the shared trade
            // manager.
            MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
            MTTradeManager.Current.CommandCompleted += TradeManager_CommandCompleted;

            string restrictedSymbol = MTSymbolContract.GetRestrictedSymbol(StrSymbol, MTSettings.ACCOUNT_RestrictDOMSymbols);
            // This repeats the restriction check once loading is complete, with a prompt. If the
            // user declines, the window drops to "**NA**" rather than showing the restricted
            // symbol.
            if (restrictedSymbol != StrSymbol && StrSymbol != "**NA**")
            {
                if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.AccessLevelIIDOM, SymbolRestriction: true))
                    SetSymbol(new MTSymbol("**NA**"), true);
            }

            // Unconditional resume, covering the first SetParams where the panel was never paused,
            // plus any pause left over.
            qtyPanel.PauseUpdates(false);
            this.TradePopulateAccountData(true, true);
        }

        private void Halts_Changed(object sender, Halts.HaltChangedEventArgs e)
        {
            // Halt events arrive for every symbol and possibly off the UI thread. Only this
            // window's symbol is handled, marshalled through UIPost.
            if (e.Symbol == this.StrSymbol)
            {
                UIPost(_ =>
                {
                    ShowHaltedAndLocateReserve();
                });
            }
        }

        #endregion
        #region Symbol Events

        public bool IsCryptoCurrency
        {
            get => _isCryptoCurrency;
            set
            {
                if (_isCryptoCurrency != value)
                {
                    _isCryptoCurrency = value;
                    UpdateDisplayFormats();

                    if (value)
                    {
                        // These are per-step auto-scroll delays in ms. Crypto gets a longer, finer
                        // ramp, from 800 down to 1, than the six-step default.
                        AutoScrollTimes = new int[] { 800, 800, 550, 400, 300, 250, 200, 150, 100, 70, 30, 28, 27, 25, 22, 20, 18, 15, 5, 1 };
                    }
                    else
                    {
                        AutoScrollTimes = new int[] { 800, 800, 500, 250, 100, 50 }; // quick steps at first then speed up
                    }
                }                
            }
        }

        public override MTSymbol ActiveWindowSymbol
        {
            get => Symbol;
            set => base.ActiveWindowSymbol = value;
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            // Reset so the first fill on the new symbol is detected again.
            _lastTotalFillsQTY = 0; // make sure this gets trigger next time and that we reset back to not filled
            _lastWinWidthOnResizeAll = 0;

            base.OnSymbolChanged(oldSymbol, newSymbol);

            //if old symbol stop streaming
            StreamUnsubscribe(oldSymbol);

            // Zero disables auto-centring on the new symbol's quotes.
            MinBidAskCol = 0; // don't "auto center" future quotes

            ClearQuote();
            ClearGrid();
            // The trade-capsule list is locked, since it may be read by other threads while being
            // cleared.
            lock (VTR.TradeCapsuleList)
            {
                VTR.ClearTradeCaps();
            }
            //and go live, 
            //NOTE: we always want to update symbol info, etc. even if streaming is not active so don't do extra streaming checks here
            if (QuotesActive)
                StreamSubscribe();



            ribTxtSymbol.Text = newSymbol.Symbol;
            this.TradeUpdateDefaults(true);
            this.TradePopulateAccountData(true, true);

            labTotVol.Text = "";
            labTotBid.Text = "";
            labTotAsk.Text = "";

            qtyPanel.AllowSmallValues = IsCryptoCurrency;

            if (ShowOrderTypes)
                orderTypePanel.UpdateEnabledOrderTypes(CurrentTradeTicketSettings?.OrderType ?? OrderType.None, "DOM:" + Account?.SiteID);

            balancesPanel.Symbol = newSymbol.Symbol;
            if (imbalancesPanelCreated)
                imbalancesPanel.Symbol = newSymbol.Symbol;

            // Bid and ask extremes reset to 0 so the new symbol's first quotes set them.
            MaxBidPrice = 0.0;
            MinAskPrice = 0.0;

            btLocateReserve.CheckParentAndSetEvents();
            UpdateLocateReserveButton();

            btHalted.Symbol = Symbol.Symbol;
            ShowHaltedAndLocateReserve();
        }




        void UpdateLocateReserveButton()
        {
            if (TradingEnabled)
            {
                btLocateReserve.Symbol = Symbol.Symbol;
                btLocateReserve.Account = Account?.AccountKey;
                btLocateReserve.Update();
                // The button stays visible only when Update produced an image. With trading off it
                // is always hidden.
                btLocateReserve.Visible = (btLocateReserve.pic != null);
            }
            else
                btLocateReserve.Visible = false;
        }
        #endregion
        #region Header

        void UpdateFontTootips()
        {
            //Need to update tool tip to show new font size
            string currFont = Grid.CurrentFontSize.ToString("#0.##", AppCulture);
            string incAmt = null;
            if (FontSizeIncrease != 0)
                incAmt = " (" + FontSizeIncrease.ToString("+#0.##;-#0.##", MiscUtil.AppCulture) + ")";

            StringBuilder sbToolTip = new StringBuilder();
            sbToolTip.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sbToolTip.Append("Current Font Size is " + currFont + incAmt);
            sbToolTip.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");

            ribBtFontGrow.ToolTip = sbToolTip.ToString();
            sbToolTip.Clear();
            sbToolTip.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sbToolTip.Append("Current Font Size is " + currFont + incAmt);
            sbToolTip.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sbToolTip.ToString();
        }
        #endregion


        #region Closing & Cleanup
        /// <summary>
        /// Called by the base whenever the form is closing
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // When a handler cancels the close, nothing is torn down and the window stays fully
            // subscribed.
            if (e.Cancel)
                return;

            Halts.Changed -= Halts_Changed;

            try
            {
                // Hotkey editors opened from this window are closed with it, and the list is then
                // cleared even if closing one threw.
                foreach (string hotkey in OpenedEditors)
                {
                    var regRec = MTSettings.CurrentApp.RWinManager.GetRegWindowExisting(typeof(HotkeyEditor), hotkey);
                    if (regRec != null)
                        regRec.CloseWindow();
                }
            }
            catch (Exception x)
            {
                MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, x, "ChartWindow - CLEANUP OpenedEditors: onFormClosed. Form: " + Name);
            }
            OpenedEditors.Clear();

            // The timer is disabled and disposed before its reference is nulled, so no tick fires
            // on a closing form.
            if (MouseTimer != null)
            {
                MouseTimer.Enabled = false;
                MouseTimer.Stop();
                MouseTimer.Dispose();
                MouseTimer = null;
            }
            
        }

        /// <summary>
        /// Called by the base whenever the form is closed but not cancelling close.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                try
                {
                    if (LEDUpdater != null)
                    {
                        LEDUpdater.Dispose();
                    }
                    // Static and global events are unhooked here, because those sources outlive
                    // the window and would otherwise keep it alive and call into a disposed form.
                    MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;

                    MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
                    MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;
                    MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
                    MTSettings.TradeSettingsChanged -= MTSettings_TradeSettingsChanged;
                    MTSettings.DOMSettingsChanged -= MTSettings_DOMSettingsChanged;
                    MTSettings.ChartSettingsChanged -= MTSettings_ChartSettingsChanged;
                    Application.RemoveMessageFilter(this);

                    StreamUnsubscribe();
                }
                catch (Exception x)
                {
                    MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, string.Format("DOMWindow - Cleanup onFormClosed - Streamer Unsubscribe. Form: {0}", Name), null, x, "CLEANUP");
                }
            }
            finally
            {
                // In finally, so base cleanup always runs even if unsubscribing fails.
                base.OnFormClosed(e);
            }
        }

        #endregion
        #region Ribbon and RightClick shortcuts

        /// <summary>Gets a list of exclude Menu items to exclude when doing an AddMenuItems, e.g. Replay window doesn't use Trade Mini</summary> 
        public override List<Action> MainPopupMenuExcludeItems
        {
            get
            {
                List<Action> list = new List<Action>();
                list.Add(Action.Global_DOM);
                list.Add(Action.Global_HistData);
                return list;
            }
        }

        /// <summary>Main actions on a window with up to the given number of symbols in the Symbols list. 
        /// If the self parameter is set to false and Window.MultipleTargets is true then the action will be invoked on linked windows or all other eligible windows.
        /// Returns true if the action was handled and false if it is unimplemented</summary>
        public override bool MainAction(Action menuAction, List<MTSymbol> Symbols)
        {
            switch (menuAction)
            {
                case Action.Many_HalfQty:
                    HalfTheQty();
                    return true;
                case Action.Many_DoubleQty:
                    DoubleTheQty();
                    return true;
                case Action.Many_ChangeSource:
                    // Setting DroppedDown can fail the first time. Switching tabs away and back
                    // forces the popup to load, and then the combo is opened again.
                    ribCmbSource.DroppedDown = true;
                    //we HAVE to do this twice or the first one won't work because the ppPopupContainerChanged event isn't handled
                    //AT THIS TIME and obviously can't be accessed outside of SuppressUpdate()
                    if (ribCmbSource.DroppedDown == false)
                    {
                        //so we hijack another event to force it to load
                        RibbonTab LastTab = Ribbon.SelectedTab;
                        Ribbon.SelectedTab = ribTabData;
                        Ribbon.SelectedTab = LastTab;
                        ribCmbSource.DroppedDown = true;
                    };
                    return true;
                case Action.Many_ToggleStreamer:
                    // Acts only when the start toggle is visible. It flips the pressed state and
                    // then runs the click handler so the streaming state follows.
                    if (ribToggleStart.Visible)
                    {
                        ribToggleStart.Pressed = !ribToggleStart.Pressed;
                        ribToggleStart_Click(ribToggleStart, new EventArgs());
                    }
                    return true;

                // The cases below break instead of returning, so after acting they also fall to
                // base.MainAction.
                case Action.DOM_Recenter:
                    btCenter.PerformClick();
                    break;
                case Action.Many_CancelAllBuys:
                    btCancelBuy.PerformClick();
                    break;
                case Action.Many_CancelAllSells:
                    btCancelSell.PerformClick();
                    break;
                case Action.Many_CancelAll:
                    btCancelAll.PerformClick();
                    break;
                case Action.Many_Flatten:
                    btFlatten.PerformClick();
                    break;
                case Action.Many_Reverse:
                    btReverse.PerformClick();
                    break;

                #region Trade Magic shortcuts

                // Trading Shortcut - Buy at Market
                case Action.Many_BuyAtMarket:

                    DoBuySellButtonAction(Buy: true, WhichAction: DOMQuickOrderButtons.Market);
                    break;

                // Trading Shortcut - Sell at Market
                case Action.Many_SellAtMarket:
                    DoBuySellButtonAction(Buy: false, WhichAction: DOMQuickOrderButtons.Market);
                    break;

                // Buy at Bid Trading Shortcut
                case Action.Many_BuyAtBid:
                    DoBuySellButtonAction(Buy: true, WhichAction: DOMQuickOrderButtons.BuyBidSellAsk);
                    break;

                // Sell to Ask Trading Shortcut
                case Action.Many_SellAtAsk:
                    DoBuySellButtonAction(Buy: false, WhichAction: DOMQuickOrderButtons.BuyBidSellAsk);
                    break;

                // Buy at Ask Trading Shortcut
                case Action.Many_BuyAtAsk:
                    DoBuySellButtonAction(Buy: true, WhichAction: DOMQuickOrderButtons.BuyAskSellBid);
                    break;

                // Sell to Bid Trading Shortcut
                case Action.Many_SellAtBid:
                    DoBuySellButtonAction(Buy: false, WhichAction: DOMQuickOrderButtons.BuyAskSellBid);
                    break;
                #endregion
                #region Unuseable Shortcuts

                // These actions are swallowed here and left to base.MainAction.
                case Action.Many_ManualRefresh:
                    break;
                case Action.Port_BackfillAll:
                    break;
                case Action.Many_Backfill:
                    break;
                case Action.Many_Research:
                    break;
                case Action.Many_AlertAdd:
                    break;
                case Action.Many_AlertEdit:
                    break;
                case Action.Many_AlertClear:
                    break;
                case Action.Many_DataFind:
                    break;
                case Action.Many_ChangeBroker:
                    break;
                #endregion
            }

            return base.MainAction(menuAction, Symbols);
        }

        #endregion
        #region Colors

        void UpdateLevelIColors()
        {
            splitLevel1.BackColor = Grid.Styles.EmptyArea.GetBackColor();
            splitLevel1.ForeColor = Grid.Styles.EmptyArea.GetForeColor();
        }

        #endregion

        #region Keyboard Shortcuts
        /// <summary>We can't use the MTAction or RibbonButton (just text) because it's not a top level menu item.
        /// So we need this so it doesn't conflict.</summary> 
        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
        {
            bool ReturnValue = ExistingResult;
            // The short-circuit order means each handler runs only if nothing earlier consumed the
            // key. Font shortcuts come before typed-symbol entry.
            ReturnValue = ReturnValue || ProcessShortcuts(keyData);
            ReturnValue = ReturnValue || ProcessShowTypedSymbol(keyData);
            return ReturnValue;
        }

        /// <summary>We intercept the processCmdKey shortcuts to be able to use numbers in the quantity field and also
        /// to be able to be in the quantity field and have numbers change the symbol which would use up numbers 0-9 that the trading uses.</summary> 
        private bool ProcessShowTypedSymbol(Keys keyData)
        {
            bool ReturnValue = false;

            string charKey = WinAPI.VirtualKeyToChar(keyData);

            // Plain keys that can start a symbol open symbol entry, unless text is being edited or
            // the key is a main-action shortcut.
            if (!EditingTextSoNoNewSymbol && (keyData & Keys.Control) == 0 && (keyData & Keys.Alt) == 0 && MTUtil.IsValidSymbolStart(charKey) && !ProcessMainActionShortcuts(keyData))
            {
                // Don't want special processing to be invoked when doing something like hit "1" to get "11" in ribTradeQty
                if (!numQty.Focused || charKey != ".")
                {
                    ReturnValue = true;
                    ShowTypedSymbol(charKey);
                }
            }

            return ReturnValue;
        }

        private void ShowTypedSymbol(string startSymbol)
        {
            Action<string, bool> selected = (symbol, _) =>
            {
                if (string.IsNullOrWhiteSpace(symbol))
                    return;

                // Only the first parsed symbol is used, because the window shows a single symbol.
                var symList = MTUtil.ParseSymbolsToArray(symbol.ToUpperInvariant()).ToList();
                if (symList == null || symList.Count < 1)
                    return;

                ChangeSymbol(symList[0]);
            };


            Point pt = Location;
            pt.X += Width / 2 - 30;
            pt.Y += Height / 2 - 30;

            // This window is not a TTEType, so don't pass a ParentTTEExt for it, just get the cursor location
            TextEntrySelector.ShowCustText(this, startSymbol, selected,
                pt, "New " + DisplayType + " Symbol",
                "Enter the new <A href=\"HELP:symbology\">symbol</A> for this " + DisplayType + " window",
                "Symbol:", null, "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.SingleSymbol | TextEntrySelector.EntryType.ShowOptionChain, DialogResult.OK,
                LookupSource);
        }


        protected bool ProcessShortcuts(Keys keyData)
        {
            switch (keyData)
            {
                // Font Size Control
                case Keys.Oemplus | Keys.Control:
                case Keys.Add | Keys.Control:
                case Keys.Oemplus | Keys.Control | Keys.Shift:
                    // Each press changes the grid font by 0.5 pt.
                    GridFontChange(+0.5f);
                    break;

                case Keys.Subtract | Keys.Control:
                case Keys.OemMinus | Keys.Control:
                case Keys.OemMinus | Keys.Control | Keys.Shift:
                    GridFontChange(-0.5f);
                    break;

            }
            // Always false, even when a font shortcut was handled, so the key still passes to the
            // later handlers.
            return false;
        }

        #endregion
    }
}
