/*
 * Binds a Level II depth window to a quote streamer and manages its subscription. It renders the
 * window for print and share, and exports the bid/ask depth as delimited text. View-option
 * properties re-save, rebuild and redraw the grid when they change after load. The ribbon Panels
 * and Options menus are rebuilt as toggle buttons. Changing the source always unsubscribes before
 * the new streamer is fetched and subscribed. Depth text reads BidItems and AskItems only through
 * a snapshot taken under localDataLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Speech.Synthesis;
using System.Diagnostics;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1InputPanel;

using PRIRONOR.Shared;
using PRIRONOR.HelpProvider;
using PRIRONOR.Streamer;
using PRIRONOR.RScriptBase;
using PRIRONOR.Util;
using PRIRONOR.Trading;

namespace PRIRONOR
{
  public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
  {
    /// <summary>
    /// Setting the source rebinds the window. The old subscription is dropped, a new streamer is
    /// looked up and subscribed, and StreamerIDChanged is raised whether or not binding succeeded.
    /// </summary>
    public string StreamerID
    {
      get { return _streamerID; }
      set
      {
        // The lookup source is refreshed on every set, even when the ID is unchanged and nothing
        // else runs.
        LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);
        if (_streamerID != value)
        {
          try
          {
            if (MTLogging.Level(10))
              Trace.WriteLine(string.Format("LevelIIWindow.StreamerID SET - Changing from {0} to {1}", _streamerID, value));
            // Unsubscribing must happen while CurrentStreamer and StreamSubID still refer to the
            // old streamer, before both are cleared below.
            StreamUnsubscribe();
            CurrentStreamer = null;
            StreamSubID = 0;
            _streamerID = value;   // change value set using new source.
            // A null or blank ID leaves the window with no streamer and a subscription ID of 0.
            if (!string.IsNullOrWhiteSpace(_streamerID))
            {
              // These early returns still pass through the finally block, so the change event
              // fires while CurrentStreamer stays null.
              if (!Program.CurrentApp.SiteExists(_streamerID))
                return;
              CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "LevelII", false);
              if (CurrentStreamer == null)
                return;
              // The returned subscription ID is what ChangeRefresh and ForceRefresh later use to
              // address this window's feed.
              StreamSubID = CurrentStreamer.Subscribe(StreamRefreshInterval);
              SiteSettingsGeneric streamer = MTSettings.CurrentApp.GetSite(_streamerID);
              // LULD support is treated as false when the site settings cannot be found.
              StreamerSupportsLULD = streamer?.Supports(StreamerSymbolSubType.LULD) ?? false;
              // Active quotes take precedence; a trade-only window still subscribes, with the
              // second flag set, so trading data can flow without live quotes.
              if (QuotesActive)
                StreamSubscribe(false);
              else if (TradingEnabled)
                StreamSubscribe(false, true);
            }
          }
          finally
          {
            // Raised in finally so listeners learn of the new ID even if subscribing fails or
            // returns early.
            OnStreamerIDChanged(EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Appends each action's configured keyboard shortcut to the ribbon tooltips.
    /// </summary>
    public override void SetMenuActionToolTips()
    {
      base.SetMenuActionToolTips();
      ribCmbSource.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeSource, ribCmbSource.ToolTip);
      ribToggleStart.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ToggleStreamer, ribToggleStart.ToolTip);
      ribBtManualRefresh.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ManualRefresh, ribBtManualRefresh.ToolTip);
      ribBtFontGrow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
      ribBtFontShrink.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);
      ribBtTradeShow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.LevelII_ShowTradeTicket, ribBtTradeShow.ToolTip);
      // This menu item exists only after PopulateRibOptions has built the Options menu, so it can
      // be null on earlier calls.
      if (menuHidePostPreNYSE != null)
      {
        menuHidePostPreNYSE.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.LevelII_HidePostPreNYSE, menuHidePostPreNYSE.ToolTip);
        menuHidePostPreNYSE.ShortcutKeyDisplayString = MTShortcuts.GetKeyDisplay(MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.LevelII_HidePostPreNYSE), false);
      }

      // Flatten and Reverse tooltips are built from the stored initial text rather than the
      // current tooltip. This lets them come back after the hover-tooltip setting has cleared them
      // to null.
      if (MTSettings.TRADE_ShowHoverTooltips)
      {
        ribBTTradeFlatten.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Flatten, initToolTipFLATTEN);
        ribBTTradeReverse.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Reverse, initToolTipREVERSE);
      }
      else
      {
        ribBTTradeFlatten.ToolTip = null;
        ribBTTradeReverse.ToolTip = null;
      } 
    }

    /// <summary>
    /// Temporarily switches to the print colour scheme and forces the window, grid, aggregate grid
    /// and graph to repaint. The captured image then uses print colours, and the previous scheme is
    /// restored afterwards.
    /// </summary>
    public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
    {
      // The previous scheme is read from the grid, not from this window's ColorSchemeID property.
      string prevColorScheme = Grid.ColorSchemeID;
      ColorSchemeID = "LII-PRINT";
      Update();
      Refresh();
      Grid.Update();
      AggGrid.Update();
      AggGraph.Update();
      bool result = MTPrintPreview.RenderMTContentWindowImage(this, printDoc, 8f, progressWin, cancelToken);
      ColorSchemeID = prevColorScheme;
      return result;
    }



    private void AdjustL1LabelWidth(bool initial = false)
    {
      int sizeX = 0;

      //Adjust left - make all left side same size
      sizeX = splitLevel1.Panel1.Width + 2;

      // A one-pixel tolerance stops repeated relayout from rounding. For example, with sizeX 150,
      // a label ending at 149 is left alone, but one ending at 147 triggers adjustment.
      if (initial || Math.Abs(labelValLast.Width + labelValLast.Left - sizeX) > 1) // avoid continual calls due to rounding errors, with some allowance for pixel rounding.
      {
        // On the first layout, these labels are reset to x = 0 before being repositioned.
        if (initial)
        {
          //verify zero
          labelValChange.Left = 0;
          labelValOpen.Left = 0;
          labelValPosQTY.Left = 0;
          labelValPosPAID.Left = 0;
          labelValHighLow.Left = 0;
          labelValVolume.Left = 0;
          labelValPrevClose.Left = 0;
        }
        // Auto-sized labels are measured to their text, then moved so their right edge equals
        // sizeX. A 40-pixel label with sizeX 150 gets Left 110.
        labelValLast.AutoSize = true;
        labelValLast.Left = sizeX - labelValLast.Width;
        labelValChange.AutoSize = true;
        labelValChange.Left = sizeX - labelValChange.Width;
        // Fixed-size value labels are stretched from their caption label's right edge to sizeX,
        // using the previous-close label's height.
        labelValOpen.Size = new Size(sizeX - labelOpen.Right, labelValPrevClose.Size.Height);
        labelValOpen.Left = labelOpen.Right;
        labelValVWAP.Size = new Size(sizeX - labelVWAP.Right, labelValPrevClose.Size.Height);
        labelValVWAP.Left = labelVWAP.Right;
        labelValPosQTY.Size = new Size(sizeX - labelPosQTY.Right, labelValPrevClose.Size.Height);
        labelValPosQTY.Left = labelPosQTY.Right;

        //Adjust right - make all side same size
        sizeX = splitLevel1.Panel2.Width + 2;
        labelValHighLow.AutoSize = true;
        labelValHighLow.Left = sizeX - labelValHighLow.Width;
        labelValExch.AutoSize = true;
        labelValExch.Left = sizeX - labelValExch.Width;
        labelValPosPAID.AutoSize = true;
        labelValPosPAID.Left = sizeX - labelValPosPAID.Width;
        labelValVolume.Size = new Size(sizeX - labelVolume.Right, labelValVolume.Size.Height);
        labelValVolume.Left = labelVolume.Right;
        labelValPrevClose.Size = new Size(sizeX - labelPrevClose.Right, labelValPrevClose.Size.Height);
        labelValPrevClose.Left = labelPrevClose.Right;
        if (MTLogging.Level(20))
          Trace.WriteLine(string.Format("LevelIIWindow SIZE CHANGED to {0} LABELS ADJUSTED splitLevel1.Size={1}, SplitterDistance={2} SplitterWidth={3}, Panel1.Size={4}, Panel2.Size={5} labelLast.LocX={6}, labelLast.Width={7}, labelValExch.Location.X={8}, labelValExch.Width={9}, labWdith={10}", base.Size, splitLevel1.Size, splitLevel1.SplitterDistance, splitLevel1.SplitterWidth,
                                                                                                                                                          splitLevel1.Panel1.ClientSize, splitLevel1.Panel2.ClientSize, labelValLast.Location.X, labelValLast.Width, labelValExch.Location.X, labelValExch.Width, sizeX));
      }
    }

    #region ShareMethods ===================================================================

    /// <summary>
    /// With chrome, no title text is passed to the capture; without chrome, the window Text is
    /// passed. The configured image mark is applied unless the share request omits it.
    /// </summary>
    public Image GetShareImage(ShareAction shareParams)
    {
      Bitmap img = null;
      if (shareParams.ImageIncludeChrome)  // If this LevelII window is docked, including chrome *will capture entire docked window and all tabs*, instead of just a chartwindow.
        img = GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark);
      else
        img = GetWindowImage(shareParams.ImageIncludeChrome, this.Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark);
      return img;
    }

    /// <summary>
    /// Builds delimited text with optional headers and one line per depth level. Bid level i and
    /// ask level i share a row. Returns null before columns are populated or when nothing was
    /// written.
    /// </summary>
    public string GetShareText(ShareAction shareParams)
    {
      if (!_columnsPopulated)
        return null;
      StringBuilder sb = new StringBuilder();
      try
      {
        string textDelim = shareParams.TextDelimiter;
        // A null or empty delimiter falls back to a tab.
        if (textDelim == null || textDelim == string.Empty)
          textDelim = "\t";
        bool addTextHeaders = shareParams.IsSetTextHeaders;
        List<Column> visCols = new List<Column>();
        // visCols is always filled. Header text is written only when headers are on and the grid
        // has fixed rows.
        bool writeHeaders = addTextHeaders && Grid.Rows.Fixed > 0;
        {
          // Only visible columns are exported. The same filtered list drives both the header line
          // and every data row, so cells stay aligned with captions.
          foreach (Column col in Grid.Cols)
          {
            if (!col.Visible)
              continue;
            // Tick icon and separator columns carry no text and are left out of both the header
            // and the rows.
            switch (col.Name)  //skip symbol icons
            {
              case "BIDTICK":
              case "ASKTICK":
              case "SEPARATOR":
                continue;
            }
            visCols.Add(col);
            if (writeHeaders)
            {
              // Every caption is followed by the delimiter, including the last one, matching how
              // data cells are written.
              sb.Append(col.Caption);
              sb.Append(textDelim);
            }
          }
          if (writeHeaders)
            sb.Append("\r\n");
        }
        L2Element l2Bid = new L2Element();
        L2Element l2Ask = new L2Element();
        string txt = null;
        L2Element[] tcBiddata, tcAskdata;
        // Only the array references are taken under the lock; the rows are then read from this
        // snapshot outside it. Null arrays become empty ones.
        lock (localDataLock)
        {
          tcBiddata = BidItems ?? new L2Element[0];
          tcAskdata = AskItems ?? new L2Element[0];
        }
        // The row count is the longer side. With 5 bids and 3 asks, 5 rows are written, and rows 3
        // and 4 have blank ask cells.
        int max = Math.Max(tcBiddata.Length, tcAskdata.Length);
        for (int i = 0; i < max; i++)
        {
          // l2Bid and l2Ask keep the previous row's element when one side runs out. These per-row
          // flags stop those stale values from being printed.
          bool readBid = false;
          bool readAsk = false; // if there is not complete data on a row, skip reading that direction to avoid old values.
          if (i < tcBiddata.Length)
          {
            l2Bid = tcBiddata[i];
            readBid = true;
          }
          if (i < tcAskdata.Length)
          {
            l2Ask = tcAskdata[i];
            readAsk = true;
          }
          foreach (Column col in visCols) // only iterate visible cols
          {
            switch (col.Name)
            {
              case "BIDMMID":
                txt = readBid ? l2Bid.MMID : "";
                break;
              case "ASKMMID":
                txt = readAsk ? l2Ask.MMID : "";
                break;
              case "BIDNUM":
                // Zero order counts, sizes and prices are written as empty cells rather than "0".
                txt = readBid ? l2Bid.NumOrders == 0 ? "" : l2Bid.NumOrders.ToString(IntFormat, MiscUtil.AppCulture) : "";
                break;
              case "ASKNUM":
                txt = readAsk ? l2Ask.NumOrders == 0 ? "" : l2Ask.NumOrders.ToString(IntFormat, MiscUtil.AppCulture) : "";
                break;
              case "BIDSIZE":
                txt = readBid ? l2Bid.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(l2Bid.Size, SizeFormat, IsCryptoCurrency, 1) : "";
                break;
              case "ASKSIZE":
                txt = readAsk ? l2Ask.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(l2Ask.Size, SizeFormat, IsCryptoCurrency, 1) : "";
                break;
              case "BIDVOLDLR":
                // Dollar volume is size × price × LotSize. For example, 200 × 10.50 × 1 gives
                // 2100, formatted with the size format.
                txt = readBid ? l2Bid.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(l2Bid.Size * l2Bid.Price * LotSize, SizeFormat, IsCryptoCurrency, 1) : "";
                break;
              case "ASKVOLDLR":
                txt = readAsk ? l2Ask.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(l2Ask.Size * l2Ask.Price * LotSize, SizeFormat, IsCryptoCurrency, 1) : "";
                break;
              case "BID":
                txt = readBid ? l2Bid.Price == 0 ? "" : l2Bid.Price.ToString(PriceFormat, MiscUtil.AppCulture) : "";
                break;
              case "ASK":
                txt = readAsk ? l2Ask.Price == 0 ? "" : l2Ask.Price.ToString(PriceFormat, MiscUtil.AppCulture) : "";
                break;
              case "BIDTIME":
                // Times equal to DateTime.MinValue count as unset and print blank. Others are
                // converted from UTC to local time, with TimeConvertIndex passed by reference to
                // the converter.
                txt = readBid ? l2Bid.Time > DateTime.MinValue ? TimeConvert.UTCToLocal(l2Bid.Time, ref TimeConvertIndex).ToString(TimeFormat) : "" : "";
                break;
              case "ASKTIME":
                txt = readAsk ? l2Ask.Time > DateTime.MinValue ? TimeConvert.UTCToLocal(l2Ask.Time, ref TimeConvertIndex).ToString(TimeFormat) : "" : "";
                break;
            }
            sb.Append(txt);
            sb.Append(textDelim);
          }
          sb.Append("\r\n");
        }
      }
      catch (Exception ex)
      {
        // A failure is logged and whatever text was built so far is still returned below.
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
      }
      if (sb.Length > 0)
        return sb.ToString();
      return null;
    }

    /// <summary>
    /// Fixed base name used for files produced by sharing this window.
    /// </summary>
    public string ShareFileBaseName
    {
      get { return "LevelII"; }
    }

    public string ShareContentIdentifier
    {
      // The current symbol identifies the shared content.
      get { return this.StrSymbol; }
    }

    public string ShareCaptionText
    {
      get { return this.SafeText; }
    }
    #endregion ShareMethods

    /// <summary>
    /// Acts only on a real change. Streaming starts or stops only once the window is loaded and no
    /// layout reload is in progress, but QuotesActiveChanged fires on every change.
    /// </summary>
    private bool QuotesActive
    {
      get { return _quotesActive; }
      set
      {
        if (_quotesActive != value)
        {
          _quotesActive = value;
          if (IsLoaded && !MTSettings.CurrentApp.InLayoutReload)
          {
            if (value)
            {
              StreamSubscribe();
            }
            else
            {
              // Stopping quotes passes TradingEnabled through, so the unsubscribe can account for
              // a trading feed that is still in use.
              StreamUnsubscribe(null, TradingEnabled);
            }
          }
          OnQuotesActiveChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Mirroring only rearranges columns. The view is saved and columns rebuilt before redrawing,
    /// and depth data is not re-fetched.
    /// </summary>
    private bool MirrorView
    {
      get { return _mirrorView; }
      set
      {
        if (_mirrorView != value)
        {
          _mirrorView = value;
          if (IsLoaded)
          {
            SaveView();
            PopulateColumns();
            RedrawDepth();
          }
        }
      }
    }

    /// <summary>
    /// Unlike MirrorView, this re-fetches depth data because the filter changes which rows exist.
    /// </summary>
    private bool HideOddLots
    {
      get { return _hideOddLots; }
      set
      {
        if (_hideOddLots != value)
        {
          _hideOddLots = value;
          if (IsLoaded)
          {
            SaveView();
            PopulateColumns();
            GetDepthData();
            RedrawDepth();
          }
        }
      }
    }

    /// <summary>
    /// Only re-fetches depth data; it does not save the view, rebuild columns or redraw here.
    /// </summary>
    private bool HidePostPreNYSE
    {
      get { return _hidePostPreNYSE; }
      set
      {
        if (_hidePostPreNYSE != value)
        {
          _hidePostPreNYSE = value;
          if (IsLoaded)
          {
            GetDepthData();
          }
        }
      }
    }

    /// <summary>
    /// The LULD subscription is updated first so the following fetch and redraw can include or drop
    /// LULD data.
    /// </summary>
    public bool ShowLULD
    {
      get { return _showLULD; }
      set
      {
        if (_showLULD != value)
        {
          _showLULD = value;
          if (IsLoaded)
          {
            UpdateLULDsub();
            SaveView();
            PopulateColumns();
            GetDepthData();
            RedrawDepth();
          }
        }
      }
    }

    private bool ShowOpenOrders
    {
      get { return _showOpenOrders; }
      set
      {
        if (_showOpenOrders != value)
        {
          _showOpenOrders = value;
          if (IsLoaded)
          {
            SaveView();
            PopulateColumns();
            GetDepthData();
            RedrawDepth();
          }
        }
      }
    }

    private bool RoundLots
    {
      get { return _roundLots; }
      set
      {
        if (_roundLots != value)
        {
          _roundLots = value;
          if (IsLoaded)
          {
            SaveView();
            PopulateColumns();
            GetDepthData();
            RedrawDepth();
          }
        }
      }
    }

    /// <summary>
    /// Reads false whenever imbalances are disabled globally, whatever value was stored.
    /// </summary>
    public bool ShowImbalance
    {
      get { return MTSettings.ShowImbalances ? _showImbalance : false; }
      set { _showImbalance = value; }
    }

    /// <summary>
    /// Tooltips are refreshed on every set, even when the value does not change.
    /// </summary>
    private float FontSizeIncrease
    {
      get { return _fontSizeIncrease; }
      set
      {
        _fontSizeIncrease = value;
        UpdateFontTootips();
      }
    }

    /// <summary>
    /// A blank ID is replaced with "LIIDEFAULT" and stored on first read. The setter reapplies the
    /// scheme every time, even for the same ID, and a blank value applies the default.
    /// </summary>
    private string ColorSchemeID
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_colorSchemeID))
        {
          _colorSchemeID = "LIIDEFAULT";
        }
        return _colorSchemeID;
      }
      set
      {
        if (_colorSchemeID != value)
        {
          _colorSchemeID = value;
        }
        SetColorScheme(ColorSchemeID);
      }
    }

    public L2Sort L2DataSort
    {
      get { return _l2DataSort; }
      set { _l2DataSort = value; }
    }

    /// <summary>
    /// Integer division gives the number of whole rows that fit. With height 200 and row height 18,
    /// 11 rows fit, so 12 rows report true. This assumes every row has the grid's default height.
    /// </summary>
    protected bool IsVertScrollBarVisible
    {
      get
      {
        return (Grid.Height / Grid.RowHeight) < Grid.Rows.Count;
      }
    }

    /// <summary>
    /// Lazily creates the default column view on first access; setting null is ignored, so the view
    /// is never cleared.
    /// </summary>
    protected ColumnView CurrentView
    {
      get
      {
        if (_currentView == null)
        {
          _currentView = allColumns.SetDefaultView();
        }
        return _currentView;
      }
      set
      {
        if (value != null)
        {
          _currentView = value;
        }
      }
    }

    /// <summary>
    /// Clamped to at least 1, so 0 or -5 becomes 1.
    /// </summary>
    public int StreamRefreshInterval
    {
      get { return _quoteRefreshPeriod; }
      set { _quoteRefreshPeriod = Math.Max(1, value); }
    }
    /// <summary>
    /// Null when no streamer is bound; setting it without a streamer does nothing. Otherwise it
    /// changes the subscription's timeframe while keeping the current interval.
    /// </summary>
    public virtual string AutoRefreshTimeFrameID
    {
      get
      {
        return CurrentStreamer == null ? null : CurrentStreamer.StreamerTimeframe.ID;
      }
      set
      {
        if (CurrentStreamer == null)
          return;
        CurrentStreamer.ChangeRefresh(StreamSubID, StreamRefreshInterval, value);
      }
    }

    public override bool AllowPrint
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Stores the new interval, then applies it to the current subscription with its current
    /// timeframe. Does nothing beyond storing when no streamer is bound.
    /// </summary>
    public void UpdateStreamRefreshPeriod(int value)
    {
      StreamRefreshInterval = value;
      if (CurrentStreamer == null)
        return;
      CurrentStreamer.ChangeRefresh(StreamSubID, value, AutoRefreshTimeFrameID);
    }

    /// <summary>
    /// Trading windows re-request transactions and positions first, whatever kind of quote streamer
    /// is bound. A quote refresh follows only for snapshot streamers.
    /// </summary>
    public void ForceRefresh()
    {
      if (TradingEnabled)
      {
        var tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
        if (tradeStreamer != null)
        {
          tradeStreamer.TradeReqTransactions(Account.AccountID, 0, true);
          tradeStreamer.TradeReqPositions(Account.AccountID, true);
        }
      }
      if (CurrentStreamer == null || !CurrentStreamer.IsSnapshot)
        return; // only snapshot streamers can manual refresh.
      if (MTLogging.Level(10))
        Trace.WriteLine(string.Format("LevelIIWindow - MANUAL REFRESH REQUESTED for: {0}, {1}", Symbol, StreamerID));
      // A manual refresh on an inactive window switches to the passive interval and turns quotes
      // on before forcing the refresh.
      if (!QuotesActive)
      {
        StreamRefreshInterval = PassiveRefreshInterval;
        CurrentStreamer.ChangeRefresh(StreamSubID, StreamRefreshInterval, AutoRefreshTimeFrameID);
        SetQuotesActive(true, true);
      }
      CurrentStreamer.ForceRefresh(StreamSubID);
    }

    /// <summary>
    /// Rebuilds the Panels menu from scratch as translated toggle buttons tagged with their panel
    /// IDs. Safe to call repeatedly because the menu is cleared first.
    /// </summary>
    private void PopulatePanelsList(object Dummy = null)
    {
      if (IsClosed || IsDisposed)
        return;
      try
      {
        RibbonMenu menu = ribMenuPanels;
        menu.Items.Clear();
        string label = null;
        string panelID = null;
        for (int i = 0; i < 10; i++)
        {
          switch (i)
          {
            case 0:
              panelID = "SOURCE";
              label = "Source Name";
              break;
            case 1:
              panelID = "LEVELI";
              label = "Level I Quote";
              break;
            case 2:
              panelID = "VWAPEXCHANGE";
              label = "VWAP && Exchange";
              break;
            case 3:
              // The Imbalance panel is left out entirely when imbalances are disabled globally.
              if (!MTSettings.ShowImbalances) continue;
              panelID = "IMB";
              label = "Imbalance";
              break;
            case 4:
              panelID = "AGGREGATE";
              label = "Aggregate Depth";
              break;
            case 5:
              panelID = "GRAPH";
              label = "Depth Graph";
              break;
            case 6:
              // The separator is added just before the first trade panel button, dividing trade
              // panels from display panels.
              ribMenuPanels.Items.Add(new RibbonSeparator()); // add separator for trade panels
              panelID = "TRADE_POSITION";
              label = "Trade: Position";
              break;
            case 7:
              panelID = "TRADE_BALANCES";
              label = "Trade: Balances";
              break;
            case 8:
              panelID = "TRADE_QTYTABS";
              label = "Trade: Quantity Tabs";
              break;
            case 9:
              panelID = "TRADE_SAVEDORDERS";
              label = "Trade: Saved Orders";
              break;
          }
          // Translation uses "L2Panel_" plus the panel ID as its key, with the English label as
          // fallback.
          label = MTTranslate.Main.GetMiscString("L2Panel_" + panelID, label);
          RibbonToggleButton button = new RibbonToggleButton()
          {
            Name = panelID,
            Text = label,
            Tag = panelID,
            SelectableInListItem = true,
            CanDepress = true,
            CanBeAddedToQat = false
          };
          button.Click += MenuPanels_Click;
          menu.Items.Add(button);
          // References to these buttons are kept so their pressed state can be set elsewhere.
          switch (panelID)
          {
            case "LEVELI":
              menuLevel1 = button;
              break;
            case "VWAPEXCHANGE":
              menuVWAPExchange = button;
              break;
            case "TRADE_POSITION":
              menuPosition = button;
              break;
          }
        }
      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
      }
    }

    /// <summary>
    /// Rebuilds the Options menu as six translated toggle buttons. Raising the loop bound requires
    /// a matching new case, or the previous ID and label would be reused.
    /// </summary>
    private void PopulateRibOptions(object Dummy = null)
    {
      if (IsClosed || IsDisposed)
        return;
      try
      {
        RibbonMenu menu = ribMenuOptions;
        menu.Items.Clear();
        string label = null;
        string optionID = null;
        for (int i = 0; i < 6; i++)   // change indexing values here to continue adding more options.
        {
          switch (i)
          {
            case 0:
              optionID = "HIDEODDLOTS";
              label = "Hide Odd Lots";
              break;
            case 1:
              optionID = "ROUNDLOTS";
              label = "Round to Lot Size";
              break;
            case 2:
              optionID = "SHOWOPENORDERS";
              label = "Show Open Orders";
              break;
            case 3:
              optionID = "SHOWLULD";
              label = "Show LULD";
              break;
            case 4:
              optionID = "SHOWDISPLAYSIZE";
              label = "Show Display Size";
              break;
            case 5:
              optionID = "HIDEPOSTPRENYSE";
              label = "Hide Ext. Hours NYSE";
              break;

          }
          label = MTTranslate.Main.GetMiscString("L2Options_" + optionID, label);
          RibbonToggleButton button = new RibbonToggleButton()
          {
            Name = optionID,
            Text = label,
            Tag = optionID,
            SelectableInListItem = true,
            CanDepress = true,
            CanBeAddedToQat = false
          };
          button.Click += MenuOptions_Click;
          menu.Items.Add(button);
          switch (optionID)
          {
            // Only the display-size button gets its pressed state here; the hide-extended-hours
            // button is stored so SetMenuActionToolTips can reach it.
            case "SHOWDISPLAYSIZE":
              button.Pressed = this.ShowDisplaySize;
              break;
            case "HIDEPOSTPRENYSE":
              this.menuHidePostPreNYSE = button;
              break;
          }
        }
        // Called after the rebuild so the newly created hide-extended-hours button gets its
        // tooltip and shortcut text.
        SetMenuActionToolTips();
      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
      }
    }
  }
}
