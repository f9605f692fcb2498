using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The DOM window's construction, its stream subscriptions (quote, depth book and price/volume
    /// histogram), display formats and column sizing.
    /// </summary>
    public partial class DOMWindow
    {
        public DOMWindow(MTLayoutBase _layout) : base(_layout)
        {
            CanBeLocked = true;
            // The C1 controls are built under the shared C1Lock only when UseC1Lock is set; the flag
            // is read once so the finally exits the monitor exactly when it was entered.
            bool UsedLock = MTManagedWindow.UseC1Lock;
            if (UsedLock)
                Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
                btLocateReserve.CheckParentAndSetEvents();
                ribBtLocateReserve.CheckIfOnRibbonAndSetEvents();
                this.ribBtAddOption.Visible = MTSettings.AppOptionsEnabled;
                Ribbon.Minimized = false;
                try
                {
                    Grid.Tree.Style = TreeStyleFlags.None;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                }
            }
            finally
            {
                if (UsedLock)
                    Monitor.Exit(MTManagedWindow.C1Lock);
            }
            // Button updates stay paused until the layout is applied (OnLoadCompleted resumes
            // them): construction may run on a background thread without transactions.
            qtyPanel.PauseUpdates(true);

            panSource.Tag = "NoTheme";
            SourceName.Tag = "NoTheme";

            ribBtHotkeys.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;
            ribBtSavedOrders.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;
            ribBtSavedOrders.Click += (s, e) => StoredOrderDropdown.ShowStoredOrders(this, (dltResult, actions, storedOrderID) =>
            {
                DoSavedOrders(actions, storedOrderID);
            }, StoredOrderDropdownActions.Base, default(Point), ToolStripDropDownDirection.BelowRight);
            rbFillsNone.Click += (s, e) => FillsMenu_Click(ChartFillImage.None);
            rbFillsArrow.Click += (s, e) => FillsMenu_Click(ChartFillImage.Arrow);
            rbFillsCircle.Click += (s, e) => FillsMenu_Click(ChartFillImage.Circle);
            rbFillDiamond.Click += (s, e) => FillsMenu_Click(ChartFillImage.Diamond);

            // The Trading tab of the base sits right after the View tab.
            Ribbon.Tabs.Remove(ribTabTrading);
            Ribbon.Tabs.Insert(Ribbon.Tabs.IndexOf(ribTabView) + 1, ribTabTrading);
            ribBtTradeTicket.Text = "Trade Ticket";
            ribCmbAccount.Label = "Acct";
            ribCmbAccount.TextAreaWidth = 125;
            UpdateTradingConfigured();

            ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.DOM, MTShortcuts.Section.TradeTicket };
            ribTxtSymbol.TextBox.CharacterCasing = CharacterCasing.Upper;

            AdjustL1LabelWidth(true);
            UpdateDisplayFormats();
            ClearQuote();
            OnTop = true;
            this.MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;

            Grid.FocusRect = FocusRectEnum.None;
            Grid.AllowSorting = AllowSortingEnum.None;
            Grid.SelectionMode = SelectionModeEnum.Cell;
            Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            Grid.DrawMode = DrawModeEnum.OwnerDraw;
            Grid.ScrollBars = ScrollBars.None;
            Grid.OwnerDrawCell += new OwnerDrawCellEventHandler(Grid_OwnerDrawCell);
            Grid.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            balancesPanel.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            qtyPanel.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            balancesPanel.CurrencyClick += new BalancePanelClickedHandler(BalancesPanel_CurrencyClick);
            balancesPanel.BalanceClick += new BalancePanelClickedHandler(BalancesPanel_BalanceClick);

            panSource.ContextMenuStrip = MainPopupMenu;
            splitLevel1.ContextMenuStrip = MainPopupMenu;
            balancesPanel.ContextMenuStrip = MainPopupMenu;

            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            MTSettings.DisplayTimeZoneIDChanged += MTSettings_DisplayTimeZoneIDChanged;
            MTSettings.TypeFormatChanged += MTSettings_TypeFormatChanged;
            MTSettings.AppCultureChanged += MTSettings_AppCultureChanged;
            MTSettings.TradeSettingsChanged += MTSettings_TradeSettingsChanged;
            MTSettings.DOMSettingsChanged += MTSettings_DOMSettingsChanged;
            MTSettings.ChartSettingsChanged += MTSettings_ChartSettingsChanged;

            SetupLED();

            // Depth data is fetched after the updates pause and redrawn on the UI thread.
            DelayedActionGetDepthData.ErrorAction = MTErrorObj.Actions.Log;
            DelayedActionRedrawDepth.ErrorAction = MTErrorObj.Actions.Log;
            DelayedActionRedrawDepth.GetSyncContext = GetSyncContext;
            DelayedActionCheckCalcs.GetSyncContext = GetSyncContext;
            UpdateDelayedActionPerformance();

            // Wheel messages are routed to the ladder (PreFilterMessage).
            Application.AddMessageFilter(this);
        }

        private void FillsMenu_Click(ChartFillImage fill)
        {
            FillImage = fill;
            rbCmbFills.Text = FillImage.ToString();
            RedrawDepth();
        }

        /// <summary>
        /// The quick order buttons' kind, as the trade settings give it.
        /// </summary>
        private DOMQuickOrderButtons GetQuickOrderButtons()
        {
            return (DOMQuickOrderButtons)MTSettings.TRADE_DOM_QuickOrderButtonDefaults;
        }

        /// <summary>
        /// Set when the DOM tooltip was shown to be hidden again with the info button.
        /// </summary>
        private bool ShouldHideDOMToolTip { get; set; } = true;

        public ShareFlags SupportedSharing { get; } = ShareFlags.Image;

        /// <summary>This window is shared as a picture; it has no text form.</summary>
        public string GetShareText(ShareAction shareParams)
        {
            return null;
        }

        #region Stream subscriptions

        /// <summary>
        /// Starts the streamer when needed and subscribes this window's symbol: the quote (when the
        /// streamer gives level I), the depth book and the price/volume histogram, then asks for
        /// the price/volume backfill.
        /// </summary>
        private void StreamSubscribe(bool ForceReconnect = false)
        {
            if (MTLogging.Level(1))
                Trace.WriteLine($"DOMWindow.StreamSubscribe START CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, Symbol={Symbol}, Form:{this.Text})", "~INF~");

            if (CurrentStreamer == null || Symbol == null || string.IsNullOrWhiteSpace(StrSymbol) || StrSymbol == "**NA**")
                return;
            try
            {
                if (CurrentStreamer.Status == StreamerStatus.Stopped)
                    CurrentStreamer.Start();
                else if (ForceReconnect && CurrentStreamer.Status == StreamerStatus.Disconnected)
                    CurrentStreamer.Resume();

                if (StreamSubID == 0)
                    StreamSubID = CurrentStreamer.Subscribe(1L, null);

                if (IsL1Streamer)
                {
                    PRIRONOR.Streamer.NotifySubManager.Current.Subscribe(CurrentStreamer, Symbol, typeof(SymbolData), Data_QuoteChanged);
                    MTSettings.CurrentApp.SDATA.Subscribe(StrSymbol, SData_QuoteChanged);
                    CurrentStreamer.SymbolAdd(new MTSymbol[] { Symbol }, StreamSubID, StreamerSymbolSubType.Quote);
                }
                PRIRONOR.Streamer.NotifySubManager.Current.Subscribe(CurrentStreamer, Symbol, typeof(L2FullRecord), Data_DepthChanged);
                PRIRONOR.Streamer.NotifySubManager.Current.Subscribe(CurrentStreamer, Symbol, typeof(DOMHist), Data_HistChanged);
                CurrentStreamer.SymbolAdd(new MTSymbol[] { Symbol }, StreamSubID, StreamerSymbolSubType.DepthOfMarket);

                // The depth book the streamer already holds is shown at once.
                L2FullRecord l2 = CurrentStreamer.GetL2Record(StrSymbol, false);
                if (l2 != null)
                {
                    GotL2 = l2;
                    GetDepthData();
                }
                SymbolData sd = SData.Current.FindSymbolItem(Symbol);
                if (sd != null) RedrawQuote(sd);

                RecalcPriceVolume(true);
                DoDOMBackfill();
                if (StreamingPriceVolume)
                    CurrentStreamer.SymbolAdd(new MTSymbol[] { Symbol }, StreamSubID, StreamerSymbolSubType.IntradayPriceVolumeStreaming);

                ResizeAllGridColumns();
            }
            catch (Exception err)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null));
            }
        }

        /// <summary>
        /// Drops the subscriptions of symbol (this window's symbol when null) and ends this
        /// window's subscription on the streamer.
        /// </summary>
        private void StreamUnsubscribe(MTSymbol symbol = null)
        {
            symbol = symbol ?? this.Symbol;
            if (CurrentStreamer == null) return;
            try
            {
                if (symbol != null)
                {
                    PRIRONOR.Streamer.NotifySubManager.Current.Unsubscribe(CurrentStreamer, symbol, typeof(SymbolData), Data_QuoteChanged);
                    PRIRONOR.Streamer.NotifySubManager.Current.Unsubscribe(CurrentStreamer, symbol, typeof(L2FullRecord), Data_DepthChanged);
                    PRIRONOR.Streamer.NotifySubManager.Current.Unsubscribe(CurrentStreamer, symbol, typeof(DOMHist), Data_HistChanged);
                    MTSettings.CurrentApp.SDATA.Unsubscribe(symbol.Symbol, SData_QuoteChanged);
                }
                if (StreamSubID != 0)
                {
                    CurrentStreamer.Unsubscribe(StreamSubID);
                    StreamSubID = 0;
                }
                SubscribedPriceVolume = false;
            }
            catch (Exception err)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null));
            }
        }

        public void SetQuotesActive(bool value, bool ForceReconnect = false)
        {
            // Only a forced reconnect that turns quotes on skips the QuotesActive setter: it sets
            // the field, resubscribes with reconnect and raises the change event itself.
            if (!ForceReconnect || !value) QuotesActive = value;
            else if (_quotesActive != value)
            {
                _quotesActive = true;
                StreamSubscribe(true);
                OnQuotesActiveChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the price/volume histogram on this window's symbol. A histogram of another symbol
        /// is replaced by the streamer's (from its price/volume backfill) or an empty one; with
        /// onlyIfNeeded false the streamer's histogram is taken again even for the same symbol.
        /// The rows are summed again at the next draw.
        /// </summary>
        private void RecalcPriceVolume(bool onlyIfNeeded)
        {
            bool wrongSymbol = _domhist == null || _domhist.Symbol != StrSymbol;
            if (!wrongSymbol && onlyIfNeeded) return;

            DOMHist hist = CurrentStreamer?.GetDOMHist(StrSymbol) as DOMHist;
            if (hist != null)
                _domhist = hist;
            else if (wrongSymbol)
            {
                _domhist = new DOMHist(StrSymbol);
                PrevPriceVolume = 0;
                NextTFRollover = new DateTime(0);
            }
            _domhist.TickInc = 0;
        }

        #endregion

        #region Formats and column sizes

        private void UpdateDisplayFormats()
        {
            IntFormat = MTSettings.IntegerFormat;
            TimeFormat = MTSettings.LongTimeFormat;
            // Crypto sizes always show five decimals; other sizes show up to five and hide
            // trailing zeros.
            if (IsCryptoCurrency) SizeFormat = "#,###,###,##0.00000";
            else SizeFormat = "#,###,###,##0.#####";
        }

        private void ResizeAllGridColumnsDel(object state = null)
        {
            ResizeAllGridColumns(state);
        }

        /// <summary>
        /// Fits the ladder's columns to what they show in the current font: prices at the top of
        /// the ladder, sizes, volumes and the order columns (wide enough for a capsule). Returns
        /// the total width of the visible columns.
        /// </summary>
        private int ResizeAllGridColumns(object state = null)
        {
            if (!_columnsPopulated || Grid.Cols.Count == 0) return 0;
            int total = 0;
            lock (Grid.CellUpdateLock)
            {
                Font font = Grid.Styles.Normal.GetFont() ?? Grid.Font;
                Font newFixed = Grid.Styles.Fixed.GetFont() ?? font;
                if (fixedFont == null || !fixedFont.Equals(newFixed))
                {
                    fixedFont = newFixed;
                    TradeFontBold = null;   // capsule fonts are made again from the new font
                }

                string priceText = (TopRowPrice > 0 ? TopRowPrice : 99999.99).ToString(PriceFormat == "-" ? MTSettings.PriceFormat : PriceFormat, MiscUtil.AppCulture);
                int priceWidth = TextRenderer.MeasureText(priceText + "0", font).Width + 6;
                int sizeWidth = TextRenderer.MeasureText("999,999", font).Width + 6;
                int volWidth = TextRenderer.MeasureText("999.9K", font).Width + 6;
                int orderWidth = Math.Max(sizeWidth, TextRenderer.MeasureText("12345 @", newFixed).Width + 20);

                foreach (Column col in Grid.Cols)
                {
                    switch (col.Name)
                    {
                        case "PRICES": col.Width = priceWidth; break;
                        case "BIDS":
                        case "ASKS": col.Width = sizeWidth; break;
                        case "VOLUME": col.Width = volWidth; col.Visible = !HideVolumeCol; break;
                        case "OPENPL": col.Width = sizeWidth; break;
                        case "BIDORDERS":
                        case "ASKORDERS":
                            if (ForceOrderColumnResize || col.Width < orderWidth) col.Width = orderWidth;
                            break;
                    }
                    if (col.Visible) total += col.Width;
                }
                ForceOrderColumnResize = false;
            }
            _lastWinWidthOnResizeAll = Width;
            Overlay?.Refresh();
            return total;
        }

        #endregion

        #region Saved orders

        /// <summary>
        /// Each action looks the saved order up by ID and does nothing if it no longer exists.
        /// Drop and Send rewrite the order's Send/Drop settings before pasting it.
        /// </summary>
        private void DoSavedOrders(StoredOrderDropdownActions action, string ID)
        {
            MTHotkeyRec hk = MTSettings.Hotkeys.GetItem(ID);
            switch (action)
            {
                case StoredOrderDropdownActions.Drop:
                    if (hk != null)
                    {
                        var json = hk.JSON.ToString();
                        json = json.ReplaceAll("\"Send\": \"true\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"false\"");
                        json = json.ReplaceAll("\"Drop\": \"false\"", "\"Drop\": \"true\"");
                        hk.JSON = JSONUtil.JObjectParse(json);
                        JSONPaste(hk.JSON.ToString(), false, true, hk.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Send:
                    if (hk != null)
                    {
                        var json = hk.JSON.ToString();
                        json = json.ReplaceAll("\"Send\": \"false\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"true\"");
                        json = json.ReplaceAll("\"Drop\": \"true\"", "\"Drop\": \"false\"");
                        hk.JSON = JSONUtil.JObjectParse(json);
                        JSONPaste(hk.JSON.ToString(), false, true, hk.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Default:
                    if (hk != null) JSONPaste(hk.JSON.ToString(), false, true, hk.UniqueID);
                    break;
                case StoredOrderDropdownActions.Delete:
                    if (hk != null)
                    {
                        DialogResult answer = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Delete Saved Order", "Delete Saved Order named \"" + hk.ShortDesc + "\"?", "", null, null, null, null, null,
                            PRIRONOR.TaskDialog.eTaskDialogButtons.OKCancel, PRIRONOR.TaskDialog.eSysIcons.Warning, PRIRONOR.TaskDialog.eSysIcons.Question, 1, null, false);
                        if (answer == DialogResult.OK)
                            MTSettings.Hotkeys.Remove(ID);
                    }
                    break;
                case StoredOrderDropdownActions.Edit:
                    if (hk != null)
                    {
                        // The editor works on a copy; the stored order changes only when the
                        // editor saves it back.
                        hk = hk.Copy();
                        HotkeyEditor.CreateInThread(MTSettings.Hotkeys, hk, MTSettings.Hotkeys.GlobalVars, SaveHotKeyFromEditor, false, this);
                        if (!OpenedEditors.Contains(hk.UniqueID)) OpenedEditors.Add(hk.UniqueID);
                    }
                    break;
            }
        }

        public string SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm)
        {
            // Keys whose ID contains ":nosave" are never written to the hotkey list.
            if (!key.UniqueID.Contains(":nosave"))
            {
                MTSettings.Hotkeys.AddItem(key, true);
                MTSettings.Hotkeys.RecalcActiveKeys();
            }
            if (RemoveForm) OpenedEditors.Remove(key.UniqueID);
            return key.UniqueID;
        }

        #endregion

        /// <summary>
        /// The box around what the trade cursor draws: grown by each rectangle given.
        /// </summary>
        private class myrectangle
        {
            public int X1 = int.MaxValue;
            public int Y1 = int.MaxValue;
            public int X2 = int.MinValue;
            public int Y2 = int.MinValue;

            public void update(Rectangle r)
            {
                if (r.IsEmpty) return;
                X1 = Math.Min(X1, r.Left);
                Y1 = Math.Min(Y1, r.Top);
                X2 = Math.Max(X2, r.Right);
                Y2 = Math.Max(Y2, r.Bottom);
            }

            public int Width { get { return X2 > X1 ? X2 - X1 : 1; } }
            public int Height { get { return Y2 > Y1 ? Y2 - Y1 : 1; } }
        }
    }
}
