/*
 * Builds and maintains the depth-of-market window's setup: the quote labels sized to the level-one
 * split, ribbon lists (panels, data sources, color schemes), grid columns rebuilt from a saved
 * column view, and the streamer subscription. Changing StreamerID tears down the old subscription
 * and clears the display, then subscribes to the new site; QuotesActive then decides whether the
 * symbol stream is started or stopped. A message filter redirects mouse-wheel input to the grid
 * from anywhere in the window, or turns it into spin steps on a numeric edit. Panel, fill-marker,
 * routing and volume-column switches are kept as bits in LayoutFlags or as backing fields, and
 * several of them are guarded by global settings.
 */
#region
using System.Runtime.CompilerServices;
using PRIRONOR.Charting;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using RegWin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1Command;

#endregion

namespace PRIRONOR
{
    public partial class DOMWindow
    {
        #region overrides

        /// <summary>
        /// Stretches the left-column labels (Last, Change, Time) from their own Left to Panel1's
        /// right edge, and makes the right-column labels (Low, High, Volume) as wide as Panel2;
        /// each left label takes its height from the right label beside it. Example: Panel1 is 200
        /// wide and labelLast.Left is 10, so labelLast becomes 190 wide.
        /// </summary>
        private void AdjustL1LabelWidth(bool initial = false)
        {
            int panel2 = 0;
            panel2 = splitLevel1.Panel1.Width;
            // Resizes only when labelLast's right edge is more than one pixel off Panel1's width,
            // so repeated layout passes with no real change do nothing; initial forces the first
            // sizing.
            if (initial || Math.Abs(labelLast.Width + labelLast.Left - panel2) > 1)
            {
                if (initial)
                {
                    labelLow.Left = 0;
                    labelHigh.Left = 0;
                    labelVolume.Left = 0;
                }

                labelLast.Size= new Size(panel2 - labelLast.Left, labelLow.Size.Height);
                labelChange.Size = new Size(panel2 - labelChange.Left, labelHigh.Size.Height);
                labelTime.Size = new Size(panel2 - labelTime.Left, labelVolume.Size.Height);

                // panel2 is reused here and now holds Panel2's width rather than Panel1's.
                panel2 = splitLevel1.Panel2.Width;
                labelLow.Size = new Size(panel2, labelLow.Size.Height);
                labelHigh.Size = new Size(panel2, labelHigh.Size.Height);
                labelVolume.Size = new Size(panel2, labelVolume.Size.Height);
                
                if (MTLogging.Level(20))
                    Debug.WriteLine(
                        $"DOMWindow SIZE CHANGED to {base.Size} LABELS ADJUSTED splitLevel1.Size={splitLevel1.Size}, SplitterDistance={splitLevel1.SplitterDistance} SplitterWidth={splitLevel1.SplitterWidth}, Panel1.Size={splitLevel1.Panel1.ClientSize}, Panel2.Size={splitLevel1.Panel2.ClientSize} labelLast.Location.X={labelLast.Location.X}, labelLast.Width={labelLast.Width}, labelVolume.Location.X={labelVolume.Location.X}, labelVolume.Width={labelVolume.Width}, labWdith={panel2}");
            }
        }

        // the quote labels follow the window's width once it is laid out (set once in the
        // constructor, they kept the split's first, narrow panels)
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Layout can run before splitLevel1 is assigned, so the null check keeps the first
            // passes from failing.
            if (splitLevel1 is not null) AdjustL1LabelWidth();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The grid handle is cached so PreFilterMessage can compare window handles on every
            // wheel message.
            GridHandle = Grid.Handle;
        }

        /// <summary>
        ///     Ensures all mouse wheel events go to the grid, even while hovering over other controls (e.g., NumericEdit)
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            try
            {
                // Returning true consumes the message and returning false lets normal dispatch go
                // on; only wheel messages are acted on here.
                if (m.Msg == (int) Win32.WM.MOUSEWHEEL)
                {
                    bool shiftAndCtrl = ShiftPressed && ControlPressed;
                    IntPtr windowUnderMouse = IntPtr.Zero;
                    // Holding Shift and Ctrl together skips the grid redirect and sends the wheel
                    // to the price-increment edit instead.
                    if (!shiftAndCtrl)
                    {
                        // try to send the scroll to the grid, no matter where the mouse is
                        if (m.HWnd == GridHandle)
                        {
                            if (ActiveControl != Grid) ActiveControl = Grid;
                            // The grid is already the target, so it is only activated and the
                            // message continues normally.
                            return false;
                        }

                        // lParam carries the cursor's screen position as two signed 16-bit words,
                        // low word X and high word Y; the unchecked casts keep negative
                        // coordinates on multi-monitor setups.
                        var p = new POINT(unchecked((short) (m.LParam.ToInt64() & 0xFFFF)), unchecked((short) (m.LParam.ToInt64() >> 16)));
                        // Mono measures it from the window under the cursor instead: the cursor's screen position is taken there
                        if (WinAPI.IsMono) p = new POINT(MousePosition.X, MousePosition.Y);
                        windowUnderMouse = WinAPI.WindowFromPoint(p);
                        if (windowUnderMouse == GridHandle)
                        {
                            if (ActiveControl != Grid) ActiveControl = Grid;
                            // The message is forwarded straight to the grid window and consumed,
                            // so the control that would have received it never sees it.
                            WinAPI.SendMessage(windowUnderMouse, (uint) m.Msg, m.WParam, m.LParam);
                            return true;
                        }
                    }

                    // in the NumericEdit for qty, due to quirks of C1NumericEdit: if we have used the mouse on the window,
                    // we would adjust the edit, but the wheel would adjust the value edit, since we move the caret when hovering over
                    // the edit region. So we just prevent the mouse wheel from changing the text directly.
                    if (shiftAndCtrl || windowUnderMouse == NumSpinHandle && EditingTextSoNoNewSymbol)
                    {
                        MTRibNumericEdit niceToy = NumSpinControl;
                        if (shiftAndCtrl)
                            niceToy = ribNumPriceInc;

                        // The wheel delta is the signed high word of wParam; one standard notch
                        // equals SystemInformation.MouseWheelScrollDelta.
                        short d = unchecked((short) (m.WParam.ToInt64() >> 16));
                        double spins = (double) d / SystemInformation.MouseWheelScrollDelta;
                        // Fractional notches from high-resolution wheels build up in
                        // _scrollWheelDelta until they round to a whole step. Example with 40-unit
                        // steps against 120: 0.333 rounds to 0, then 0.667 rounds to 1 and leaves
                        // -0.333, then 0.0 gives nothing.
                        _scrollWheelDelta += spins;
                        int delta = (int) Math.Round(_scrollWheelDelta, MidpointRounding.AwayFromZero);
                        if (Math.Abs(delta) > 0)
                        {
                            // Only the whole steps spent are removed, so the leftover fraction
                            // carries into the next message.
                            _scrollWheelDelta -= delta;
                            if (delta < 0)
                            {
                                delta *= -1;
                                for (int i = 0; i < delta; ++i)
                                    niceToy.SpinDown();
                            }
                            else
                            {
                                for (int i = 0; i < delta; ++i)
                                    niceToy.SpinUp();
                            }
                        }

                        // The wheel is consumed here so the edit's own text is never changed by
                        // it.
                        return true;
                    }

                    if (shiftAndCtrl)
                    {
                        // this causes the form to zoom. We don't want that if we are trying
                        // to increment the view increment!
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the raw wParam for diagnosis, and the message then
                // passes on unhandled.
                var type = MTErrorObj.ErrorTypes.Error;
                var sev = MTErrorObj.Severities.High;
                var act = MTErrorObj.Actions.Log;
                string dbg = $"wParam={m.WParam} to64={m.WParam.ToInt64()}";
                MTError.AddError(type, sev, act, null, null, ex, dbg);
            }

            return false;
        }
        #endregion

        #region RIBBON BUTTONS

        private void SetupRibbonTradeButtons()
        {
        }

        #endregion
        
        protected override void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Site changes are ignored until the account list has been filled.
            if (!accountsPopulated) return;
            base.TradeSites_ValueChanged(sender, e);
            // The ribbon update is deferred through UIPost rather than run inside the event.
            UIPost(x => UpdateTradingConfigured());
        }

        private void UpdateTradingConfigured()
        {
            // A posted call can run after the window has closed, so it stops early then.
            if (IsClosed || IsDisposed) return;
            bool isConfigured = MTSettings.TradingIsConfigured;
            // The configure button is shown only while trading is not yet configured.
            ribBTTradeCONFIGURE.Visible = !MTSettings.TradingIsConfigured;
        }

        #region ISharableObject Members

        public Image GetShareImage(ShareAction shareParams)
        {
            Bitmap image = null;
            // With chrome the title argument is null, and without chrome the window's Text is
            // passed; the image mark is dropped when OmitImageMarks is set.
            if (shareParams.ImageIncludeChrome)
                image = GetWindowImage(shareParams.ImageIncludeChrome,
                    null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark);
            else
                image = GetWindowImage(shareParams.ImageIncludeChrome,
                    Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark);
            return image;
        }

        public string ShareFileBaseName
        {
            get { return "DOM"; }
        }

        public string ShareContentIdentifier
        {
            get => StrSymbol;
        }

        public string ShareCaptionText
        {
            get => SafeText;
        }

        private bool StreamerSupportsLULD { get; set; }
        /// <summary>
        /// Selects the data site for the window; LookupSource is refreshed on every set, even when
        /// the ID is unchanged.
        /// </summary>
        public string StreamerID
        {
            get { return _streamerID; }
            set
            {
                LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);
                if (_streamerID != value)
                {
                    try
                    {
                        if (MTLogging.Level(10))
                            Debug.WriteLine(
                                $"DOMWindow.StreamerID SET - Changing from {_streamerID} to {value}");
                        // The old subscription is ended and the display cleared before the new ID
                        // is stored, so no data from the previous site is left shown.
                        StreamUnsubscribe();

                        ClearQuote();
                        ClearGrid();
                        CurrentStreamer = null;
                        StreamSubID = 0;
                        _streamerID = value;
                        // A blank ID, an unknown site or a streamer that cannot be obtained each
                        // leave the window with no streamer and a subscription ID of 0.
                        if (string.IsNullOrWhiteSpace(_streamerID))
                        {
                            return;
                        }

                        if (!Program.CurrentApp.SiteExists(_streamerID))
                        {
                            return;
                        }

                        CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "DOM", false);
                        if (CurrentStreamer == null)
                        {
                            return;
                        }

                        // The value from Subscribe is kept as StreamSubID for later stream calls.
                        StreamSubID = CurrentStreamer.Subscribe(1L, null);

                        var site = MTSettings.CurrentApp.GetSite(_streamerID);
                        // LULD support is read from the site's settings and is false when the site
                        // is not found.
                        StreamerSupportsLULD = site?.Supports(StreamerSymbolSubType.LULDChannel) ?? false;
                        // The symbol stream is started only if quotes are meant to be active;
                        // otherwise the streamer is held but idle.
                        if (QuotesActive)
                        {
                            StreamSubscribe(false);
                        }
                    }
                    finally
                    {
                        // In finally so listeners hear of the change even after an early return or
                        // an exception.
                        OnStreamerIDChanged(EventArgs.Empty);
                    }
                }
            }
        }

        private bool QuotesActive
        {
            get { return _quotesActive; }
            set
            {
                // Nothing happens, not even the event, unless the value really changes.
                if (_quotesActive != value)
                {
                    _quotesActive = value;
                    // While the window isn't loaded, or during a layout reload, only the flag
                    // changes and no stream call is made.
                    if (IsLoaded && !MTSettings.CurrentApp.InLayoutReload)
                    {
                        if (value)
                        {
                            StreamSubscribe(false);
                        }
                        else
                        {
                            StreamUnsubscribe();
                        }
                    }

                    OnQuotesActiveChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Read from the settings on each access, so it follows the global option at once.
        /// </summary>
        private bool StaticDOM => MTSettings.DOM_StaticScroll;

        public bool ShowImbalance
        {
            get
            {
                // The global ShowImbalances switch overrides the window's own choice; the stored
                // value is kept and returns when the switch is turned back on.
                if (!MTSettings.ShowImbalances) return false;
                return _showImbalance;
            }
            set
            {
                _showImbalance = value;
            }
        }

        public bool HideVolumeCol
        {
            // The volume-column switch is one bit of LayoutFlags; any nonzero result of the mask
            // means it is set.
            get { return (LayoutFlags & DOMLayoutFlags.HideVolumeCol) > DOMLayoutFlags.None; }
            set
            {
                if (value)
                    LayoutFlags |= DOMLayoutFlags.HideVolumeCol;
                else
                    LayoutFlags &= ~DOMLayoutFlags.HideVolumeCol;
            }
        }

        public ChartFillImage FillImage
        {
            get
            {
                // If more than one fill bit were set, Arrow wins over Circle, and Circle over
                // Diamond.
                if ((LayoutFlags & DOMLayoutFlags.TradeShowFillsArrow) != DOMLayoutFlags.None)
                    return ChartFillImage.Arrow;
                if ((LayoutFlags & DOMLayoutFlags.TradeShowFillsCircle) != DOMLayoutFlags.None)
                    return ChartFillImage.Circle;
                if ((LayoutFlags & DOMLayoutFlags.TradeShowFillsDiamond) != DOMLayoutFlags.None)
                    return ChartFillImage.Diamond;
                return ChartFillImage.None;
            }
            set
            {
                // All three fill bits are cleared first, so at most one is ever set; None, or a
                // value not listed below, leaves them all clear.
                LayoutFlags &= ~(DOMLayoutFlags.TradeShowFillsArrow | DOMLayoutFlags.TradeShowFillsCircle | DOMLayoutFlags.TradeShowFillsDiamond);
                switch (value)
                {
                    case ChartFillImage.None:
                        break;
                    case ChartFillImage.Arrow:
                        LayoutFlags |= DOMLayoutFlags.TradeShowFillsArrow;
                        break;
                    case ChartFillImage.Circle:
                        LayoutFlags |= DOMLayoutFlags.TradeShowFillsCircle;
                        break;
                    case ChartFillImage.Diamond:
                        LayoutFlags |= DOMLayoutFlags.TradeShowFillsDiamond;
                        break;
                }
            }
        }

        public bool ShowOrderTypes
        {
            get { return _showOrderTypes; }
            set
            {
                _showOrderTypes = value;
                // Hiding the order types also drops any chosen order type back to None.
                if (!_showOrderTypes) CurrentOrderType = OrderType.None;
            }
        }

        public bool TradeShowRouting
        {
            get { return (LayoutFlags & DOMLayoutFlags.TradeShowRouting) > DOMLayoutFlags.None; }
            set
            {
                // An unchanged value returns early, so LayoutFlags is not written needlessly.
                if (TradeShowRouting == value) return;
                if (value)
                    LayoutFlags |= DOMLayoutFlags.TradeShowRouting;
                else
                    LayoutFlags &= ~DOMLayoutFlags.TradeShowRouting;
            }
        }

        #endregion
        
        private float FontSizeIncrease
        {
            get { return _fontSizeIncrease; }
            set
            {
                _fontSizeIncrease = value;
                // Tooltips are refreshed on every set, even when the value is the same.
                UpdateFontTootips();
            }
        }

        private string ColorSchemeID
        {
            get
            {
                // A blank ID falls back to "DOMDEFAULT", which is stored so later reads return it
                // directly.
                if (string.IsNullOrWhiteSpace(_colorSchemeID))
                {
                    _colorSchemeID = "DOMDEFAULT";
                }
                return _colorSchemeID;
            }
            set
            {
                if (_colorSchemeID != value)
                {
                    _colorSchemeID = value;
                }
                // The scheme is applied on every set, even an unchanged one, and through the
                // getter, so setting a blank ID applies the default.
                SetColorScheme(ColorSchemeID);
            }
        }

        #region column management
        #region columns
        protected ColumnView CurrentView
        {
            get
            {
                // The view is created on first read from allColumns' default.
                if (_currentView == null)
                {
                    _currentView = allColumns.SetDefaultView();
                }
                return _currentView;
            }
            set
            {
                // Null assignments are ignored and keep the current view.
                if (value != null)
                {
                    _currentView = value;
                }
            }
        }

        private void PopulatePanelsList(object Dummy = null)
        {
            try
            {
                if (IsClosed || IsDisposed) return;
                // The list is cleared first so a rebuild doesn't duplicate buttons.
                ribMenuPanels.Items.Clear();
                string caption = null;
                string name = null;
                // Seven fixed panel entries are built in display order; the index only selects the
                // name and caption.
                for (int i = 0; i < 7; ++i)
                {
                    switch (i)
                    {
                        case 0:
                            name = "SOURCE";
                            caption = "Source Name";
                            break;
                        case 1:
                            name = "LEVELI";
                            caption = "Level I Quote";
                            break;
                        case 2:
                            // continue skips creating the Imbalance button entirely when
                            // imbalances are turned off globally.
                            if (!MTSettings.ShowImbalances) continue;
                            name = "IMB";
                            caption = "Imbalance";
                            break;
                        case 3:
                            name = "BALANCES";
                            caption = "Balances";
                            break;
                        case 4:
                            name = "QTYTABS";
                            caption = "Quantity Tabs";
                            break;
                        case 5:
                            name = "VOLUMETOTALS";
                            caption = "Volume Totals";
                            break;
                        case 6:
                            name = "ORDERTYPES";
                            caption = "Order Types";
                            break;
                    }

                    // The caption is looked up by the key DOMPanel_ plus the name, with the
                    // English text as fallback.
                    caption = MTTranslate.Main.GetMiscString($"DOMPanel_{name}", caption);
                    // Name and Tag both hold the panel ID; MenuPanels_Click switches on Name.
                    RibbonToggleButton type = new RibbonToggleButton()
                    {
                        Name = name,
                        Text = caption,
                        Tag = name,
                        SelectableInListItem = true,
                        CanDepress = true
                    };
                    type.Click += MenuPanels_Click;
                    ribMenuPanels.Items.Add(type);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void MenuPanels_Click(object sender, EventArgs e)
        {
            try
            {
                // The grid's column layout is written into CurrentView before the panel change.
                SaveView();
                RibbonToggleButton button = sender as RibbonToggleButton;
                if (button == null) return;
                string panelName = button.Name;
                if (string.IsNullOrWhiteSpace(panelName)) return;
                switch (panelName)
                {
                    case "SOURCE":
                        panSource.Visible = ShowSiteName = button.Pressed;
                        break;
                    case "LEVELI":
                        splitLevel1.Visible = ShowLevelI = (button.Pressed && IsL1Streamer);
                        break;
                    case "IMB":
                        ShowImbalance = button.Pressed;
                        // Reading imbalancesPanel creates it if needed; it is shown only while
                        // imbalances are both wanted and active.
                        imbalancesPanel.Visible = ShowImbalance && Imbalances.Active;
                        break;
                    case "QTYTABS":
                        qtyPanel.Visible = ShowQTYTabs = button.Pressed;
                        break;
                    case "VOLUMETOTALS":
                        volumePanel.Visible = ShowVolumeTotals = button.Pressed;
                        break;
                    case "BALANCES":
                        balancesPanel.Visible = ShowBalances = button.Pressed;
                        break;
                    case "ORDERTYPES":
                        ShowOrderTypes = button.Pressed;
                        if (ShowOrderTypes)
                        {
                            // On showing, the panel's enabled order and conditional types are
                            // refreshed from the current trade ticket settings, or None when there
                            // are none.
                            orderTypePanel.UpdateEnabledOrderTypes(CurrentTradeTicketSettings?.OrderType ?? OrderType.None, $"DOM:{Account?.SiteID}");
                            orderTypePanel.UpdateEnabledConditionalTypes(CurrentTradeTicketSettings?.ConditionalType ?? OrderConditionalType.None);
                        }
                        // When hiding, orderTypePanel is touched only if orderTypePanelCreated is
                        // already true.
                        if (ShowOrderTypes || orderTypePanelCreated)
                            orderTypePanel.Visible = ShowOrderTypes;
                        break;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private bool imbalancesPanelCreated => _imbalancesPanel != null;
        /// <summary>
        /// Created on first use and added to panelMain docked at the top; because it is created
        /// only once, the Changed handler is attached only once.
        /// </summary>
        private ImbalancesPanel imbalancesPanel
        {
            get
            {
                if (_imbalancesPanel == null)
                {
                    _imbalancesPanel = new ImbalancesPanel();
                    // The panel gets prices through these delegates rather than holding its own
                    // copy of the quote.
                    _imbalancesPanel.GetPrevClose = GetPrevClose;
                    _imbalancesPanel.GetLastPrice = GetLastPrice;
                    panelMain.Controls.Add(_imbalancesPanel);
                    _imbalancesPanel.Dock = DockStyle.Top;
                    _imbalancesPanel.Name = "imbalancesPanel";
                    int iindex = panelMain.Controls.GetChildIndex(splitLevel1);
                    // The new panel takes splitLevel1's place in the child order instead of
                    // staying at the end of the collection, which decides where it docks.
                    panelMain.Controls.SetChildIndex(_imbalancesPanel, iindex);
                    _imbalancesPanel.Symbol = Symbol.Symbol;
                    Imbalances.Changed += Imbalances_Changed;
                }

                return _imbalancesPanel;
            }
        }

        private double GetPrevClose()
        {
            // Returns 0 until symbol data has arrived.
            return lastSymData?.PrevClose ?? 0;
        }

        private double GetLastPrice()
        {
            // Returns 0 until symbol data has arrived.
            return lastSymData?.Last ?? 0;
        }

        private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e)
        {
            // Visibility is updated through UIPost with errors logged, using the same rule as the
            // panel menu.
            UIPost(x => { imbalancesPanel.Visible = ShowImbalance && Imbalances.Active; }, null, MTErrorObj.Actions.Log);
        }

        public void SaveView()
        {
            // An empty grid returns early, so the saved view is not wiped.
            if (Grid.Cols == null || Grid.Cols.Count == 0) return;
            CurrentView.Columns.Clear();
            // Columns are saved from the first non-fixed one in their current grid order, each
            // with name, width and visibility.
            for (int i = Grid.Cols.Fixed; i < Grid.Cols.Count; ++i)
            {
                _currentView.Columns.Add(new ColParams(Grid.Cols[i].Name, Grid.Cols[i].Width, Grid.Cols[i].Visible));
            }
        }

        private void PopulateColumns()
        {
            // The stored width is zeroed so the resize below recalculates all columns.
            _lastWinWidthOnResizeAll = 0;
            _columnsPopulated = false;
            // Cell updates are locked out and painting suspended while the columns are rebuilt.
            lock (Grid.CellUpdateLock)
            {
                Grid.BeginUpdate();
                try
                {
                    Grid.Clear(ClearFlags.All);
                    allColumns.Reset();
                    // The view is checked against the full column list before it is applied.
                    CurrentView.Validate(allColumns, allColumns.ListType, false);
                    Grid.Cols.Count = allColumns.Count;
                    // Only the header row remains; it is fixed, and no column is fixed.
                    Grid.Rows.Count = 1;
                    Grid.Cols.Fixed = 0;
                    Grid.Rows.Fixed = 1;
                    for (int iCol = 0; iCol < allColumns.Count; ++iCol)
                    {
                        CreateColumn(allColumns[iCol], Grid.Cols[iCol]);
                    }

                    // Columns are first created with defaults, then given the view's widths and
                    // visibility.
                    ConfigureViewColumns(CurrentView);
                    UpdateDisplayFormats();
                }
                finally
                {
                    Grid.EndUpdate();
                }
            }

            // The flag is set before resizing, and it stays false for the whole rebuild.
            _columnsPopulated = true;
            ResizeAllGridColumns();
        }

        /// <summary>
        /// Gives each grid column its caption, its ID as name and a 55-pixel default width; it can
        /// be dragged, but not resized, sorted or edited, and its UserData ties it to its settings.
        /// </summary>
        private bool CreateColumn(MTColumn colSettings, Column col)
        {
            // A missing setting leaves the grid column unconfigured and returns false.
            if (colSettings == null) return false;
            colSettings.InstanceExists = true;
            col.Caption = colSettings.FullName;
            col.Name = colSettings.ColumnID;
            col.Width = 55;
            col.Visible = true;
            col.AllowResizing = false;
            col.AllowSorting = false;
            col.AllowEditing = false;
            col.AllowDragging = true;
            col.UserData = new QuoteColumnManager(col, colSettings);
            return true;
        }

        private bool ConfigureViewColumns(ColumnView view)
        {
            for (int i = 0; i < view.Columns.Count; ++i)
            {
                if (ConfigureColumn(view.Columns[i]))
                {
                }
            }

            return true;
        }

        private bool ConfigureColumn(ColParams viewColumn)
        {
            // Columns are matched by ID, which is the grid column's name set in CreateColumn; an
            // ID unknown to allColumns is skipped.
            MTColumn colSetting = allColumns[viewColumn.ID];
            if (colSetting == null) return false;
            Column column = Grid.Cols[viewColumn.ID];
            column.Width = viewColumn.Width;
            column.Visible = viewColumn.Visible;
            return true;
        }
        #endregion
        #endregion

        #region LED
        /// <summary>
        /// The LED is drawn at 13 pixels on a 16-pixel canvas, and the updater is given the same
        /// number of levels as the LED.
        /// </summary>
        private void SetupLED()
        {
            StreamerLED = new StatusLED();
            StreamerLED.CanvasSize = 16;
            StreamerLED.ImageSize = 13;

            LEDUpdater = new LEDStreamerUpdater();
            LEDUpdater.NumLevels = StreamerLED.NumLevels;
        }

        #endregion
        private void PopulateSources(object dummy = null)
        {
            if (IsClosed || IsDisposed) return;
            // The current StreamerID is used to reselect the matching source after the list is
            // rebuilt.
            string pickSiteName = StreamerID;
            int itemSel = -1;
            int index = 0;
            try
            {
                var siteList = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.Quote);
                List<SiteSettingsUser> siteSettings = MTSettings.Sites.Values.ToList();
                // Pinned sites come first, then all are sorted by name within each group.
                var sortedSiteList = siteList.OrderByDescending(site => 
                        siteSettings.Exists(X=> X.NodeID == site.ID && X.Pinned))
                                                     .ThenBy(site => site.Name)
                                                     .ToList();
                ribCmbSource.Items.Clear();
                string labelCurrent = null;
                if (sortedSiteList != null && sortedSiteList.Count > 0)
                    labelCurrent = sortedSiteList[0].Name;
                foreach (var site in sortedSiteList)
                {
                    // A separator goes in wherever a name sorts before the one before it, which
                    // marks where the unpinned group starts over alphabetically. Example: pinned
                    // "Zeta" followed by unpinned "Alpha" gets a line between them; if the first
                    // unpinned name sorts after the last pinned one, no separator is added.
                    if (labelCurrent != null && site.Name.CompareTo(labelCurrent) < 0)
                    {
                        index = ribCmbSource.Items.Add(new RibbonLabel("---------------------------------"));
                    }

                    labelCurrent = site.Name;
                    RibbonButton type = new RibbonButton()
                    {
                        Name = site.ID,
                        Text = site.Name,
                        Tag = site
                    };
                    index = ribCmbSource.Items.Add(type);
                    if (site.ID == pickSiteName)
                    {
                        // Add returns the position in a list that includes separators, so the
                        // saved index matches the combo's items.
                        itemSel = index;
                    }
                }

                if (itemSel >= 0)
                {
                    ribCmbSource.SelectedIndex = itemSel;
                }
                else
                    ribCmbSource.Text = null;

                // The resize grip is shown only when the list is longer than the drop-down shows
                // at once.
                ribCmbSource.GripHandleVisible = ribCmbSource.Items.Count > ribCmbSource.MaxDropDownItems;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void PopulateColors(object dummy = null)
        {
            int index = 0;
            try
            {
                var schemeList = MTSettings.CurrentApp.ColorSchemes.GetSchemeList(ColorSchemeType.DOM);
                ribColors.Items.Clear();
                foreach (var scheme in schemeList)
                {
                    // Buttons share the "Colors" toggle group, so pressing one releases the
                    // others.
                    RibbonToggleButton type = new RibbonToggleButton()
                    {
                        Name = scheme.ID,
                        Text = scheme.Name,
                        Tag = scheme,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "Colors",
                        CanBeAddedToQat = false
                    };
                    type.Click += ribColors_Click;
                    index = ribColors.Items.Add(type);
                    // The button of the scheme in use starts out pressed.
                    if (scheme.ID == ColorSchemeID)
                    {
                        type.Pressed = true;
                    }
                }

                ribColors.GripHandleVisible = ribColors.Items.Count > ribColors.MaxDropDownItems;
            }
            catch (Exception ex)
            {
                // Errors after the window has closed are dropped without logging.
                if (IsClosed || IsDisposed) return;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Expects CurrentStreamer to be set; it reads only the streamer's site settings to choose
        /// what to backfill.
        /// </summary>
        private void DoDOMBackfill()
        {
            StreamingPriceVolume = CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayPriceVolumeStreaming);
            // NextTFRollover is reset to tick 0.
            NextTFRollover = new DateTime(0);
            // A price/volume profile is backfilled first when supported, then one intraday series,
            // in this order of preference: intraday price/volume, general, trade.
            if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.PriceVolume))
            {
                CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.PriceVolume);
                if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayPriceVolume))
                {
                    CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.IntradayPriceVolume);
                    // SubscribedPriceVolume is true only when intraday price/volume itself was
                    // backfilled; with no intraday series it keeps its previous value.
                    SubscribedPriceVolume = true;
                }
                else if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayGeneral))
                {
                    CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.IntradayGeneral);
                        SubscribedPriceVolume = false;
                }
                else if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayTrade))
                {
                    CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.IntradayTrade);
                    SubscribedPriceVolume = false;
                }
            }
            else if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayGeneral))
            {
                CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.IntradayGeneral);
                SubscribedPriceVolume = false;
            }
            else if (CurrentStreamer.SiteConfig.Supports(StreamerSymbolSubType.IntradayTrade))
            {
                CurrentStreamer.Backfill(StrSymbol, StreamerSymbolSubType.IntradayTrade);
                SubscribedPriceVolume = false;
            }
        }
    }
}
