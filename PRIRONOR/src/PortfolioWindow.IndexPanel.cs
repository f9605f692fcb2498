/*
 * Runs three groups of behaviour for the portfolio window: a one-time prompt that warns the user
 * when quotes are stopped, the optional index panel and its ribbon controls, and the scanner's
 * start, pause and stop controls. Setting NeedInactivityCheck to true arms a timer and setting it
 * to false disposes it. The timer callback hands its work to a background task, then to the app's
 * action queue, and finally to the UI thread. The index panel control is created the first time
 * the panel is shown, wired to this window's handlers, and given IndexPanelLayout as its
 * parameters. The scanner handlers copy the ribbon settings into QuoteGrid.ScanManager before
 * starting it, and refresh the ribbon from its IsStarted and IsPaused state after each change.
 */
using C1.Win.Calendar;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace PRIRONOR
{
  public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
  {
    #region Inactivity Timer

    /// <summary>
    /// Runs on a timer thread. Only the callback whose Interlocked.Increment brings
    /// inactivityTimerMsgCount to 1 does any work. Every exit path of that work sets the count back
    /// to 0, so a later tick can try again.
    /// </summary>
    public void InactivityTimer_Callback(object state)
    {
      // Setting NeedInactivityCheck to false disposes the timer, so any of these conditions ends
      // checking for this window. This includes a prompt shown less than 20 seconds ago.
      if (IsClosed || !IsHandleCreated || !NeedInactivityCheck || inactivityTimerLastMsg > DateTime.UtcNow.AddSeconds(-20))
      {
        NeedInactivityCheck = false;
        return;
      }

      // Callbacks that arrive while a prompt is pending only raise the count. A count above 1 when
      // the dialog text is built selects the generic wording below.
      if (Interlocked.Increment(ref inactivityTimerMsgCount) == 1)
      {
        // A timer armed during a layout reload ticks every 5 seconds. Once the reload is over, it
        // is switched to a single tick 25 seconds later and the flag is cleared, so the prompt is
        // judged after the reload rather than during it.
        if (lastInactivityCheckInLayoutLoad)
        {
          if (!MTSettings.CurrentApp.InLayoutReload)
          {
            lastInactivityCheckInLayoutLoad = false;
            InactivityTimer.Change(25 * 1000, Timeout.Infinite);
          }

          // Resetting the count lets the next 5-second tick run this check again while the reload
          // is still in progress.
          inactivityTimerMsgCount = 0;
        }
        else
        {
          // Uses LongRunning because WaitForAppActivated can block this thread for up to 5 * 60 *
          // 1000 = 300000 ms.
          Task.Factory.StartNew(() =>
          {
            var doWork = false;
            // If the app activates within the wait, the task pauses 500 ms and then goes on. If
            // the wait times out, doWork becomes true, which here means the prompt is skipped and
            // the count is reset.
            if (MTSettings.WaitForAppActivated(5 * 60 * 1000))
            {
              Thread.Sleep(500);
            }
            else
              doWork = true;

            if (InactivityTimer == null || IsClosed)
              doWork = true;

            if (doWork)
            {
              inactivityTimerMsgCount = 0;
              return;
            }

            // Each later stage checks IsClosed and InLayoutReload again, because time passes
            // between queueing the action and running it on the UI thread.
            MTSettings.CurrentApp.AddAction(() =>
            {
              if (IsClosed) return;

              if (MTSettings.CurrentApp.InLayoutReload)
                return;

              UISend((a) =>
             {
               try
               {
                 string message = null;
                 // The count is still 1 only if no other callback raised it in the meantime. In
                 // that case, and only when the portfolio has a name, the message names this
                 // portfolio.
                 if (inactivityTimerMsgCount == 1 && !string.IsNullOrWhiteSpace(Portfolio?.Name))
                   message = $"The quotes on your \"{Portfolio.Name}\" portfolio are stopped. If you want to start them, please click on the \"START\" button on the left side of the portfolio's Main ribbon tab.";
                 else
                   message = "The quotes on one or more of your portfolios are stopped. If you want to start them, please click on the \"START\" button on the left side of the portfolio Main ribbon tab.";

                 // Cleared before the dialog, so the value read afterwards reflects only this
                 // dialog's checkbox.
                 TaskDialog.TaskDialog.VerificationChecked = false;

                 TaskDialog.TaskDialog.MessageBox(string.Format("Stopped Quotes - {0}", "ChartPattern Trader"),
                   message,
                   null,
                   null,
                   null,
                   MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true),
                   TaskDialog.eTaskDialogButtons.Continue,
                   TaskDialog.eSysIcons.Information,
                   TaskDialog.eSysIcons.Information
                 );

                 // Turning off PromptInactiveWindows makes the NeedInactivityCheck setter refuse
                 // to create new timers from then on.
                 if (TaskDialog.TaskDialog.VerificationChecked)
                   MTSettings.PromptInactiveWindows = false;
                 // The 20-second guard at the top of the callback compares against this time.
                 inactivityTimerLastMsg = DateTime.UtcNow;
               }
               finally
               {
                 // The count is reset even if building or showing the dialog throws.
                 inactivityTimerMsgCount = 0;
               }
             });
            }, null, nameof(InactivityTimer_Callback));
          }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("PortfolioWindow-InactivityPrompt");
        }
      }
    }

    /// <summary>
    /// The getter reports whether a timer exists. Setting true while prompting is disabled does
    /// nothing, and it leaves any existing timer running, because that case never reaches the
    /// dispose branch. Setting true when a timer already exists also does nothing.
    /// </summary>
    private bool NeedInactivityCheck
    {
      get { return InactivityTimer != null; }
      set
      {
        if (value && MTSettings.PromptInactiveWindows)
        {
          if (InactivityTimer != null)
            return;

          // The callback reads this flag to decide whether it is still in the reload polling mode.
          lastInactivityCheckInLayoutLoad = MTSettings.CurrentApp.InLayoutReload;
          if (MTSettings.CurrentApp.InLayoutReload)
          {
            // During a reload the first tick comes after 5 s and the timer then repeats every 5 s.
            // Otherwise it fires once after 25 s, since Timeout.Infinite disables repeating.
            InactivityTimer = new Timer(InactivityTimer_Callback, null, 5 * 1000, 5000);
          }
          else
          {
            InactivityTimer = new Timer(InactivityTimer_Callback, null,
              25 * 1000, Timeout.Infinite);
          }
        }
        else if (!value && InactivityTimer != null)
        {
          InactivityTimer.Dispose();
          InactivityTimer = null;
        }
      }
    }

    #endregion

    #region Index Panel Methods, ETC

    /// <summary>
    /// Changed only by SetShowIndexPanel, and only when that method gets past its early return for
    /// hiding.
    /// </summary>
    public bool ShowIndexPanel { get; private set; }

    /// <summary>
    /// Builds a default layout the first time it is read after being null: refresh rate 30, this
    /// window's StreamerID, and the color scheme and inline chart settings. Those settings come
    /// from the index panel control if it exists, otherwise from the quote grid. Assigning null
    /// makes the next read build a fresh default.
    /// </summary>
    public MTIndexPanelLayout IndexPanelLayout
    {
      get
      {
        if (_indexPanelLayout == null)
        {
          _indexPanelLayout = new MTIndexPanelLayout();
          _indexPanelLayout.RefreshRate = 30;
          _indexPanelLayout.StreamerID = StreamerID;

          if (_indexPanelUC != null)
          {
            _indexPanelLayout.ColorSchemeID = _indexPanelUC.Grid.ColorSchemeID;
            _indexPanelLayout.InlineChartPeriod = _indexPanelUC.InlineChartPeriod;
            _indexPanelLayout.InlineChartHist = _indexPanelUC.InlineChartHist;
          }
          else
          {
            _indexPanelLayout.ColorSchemeID = this.QuoteGrid.Grid.ColorSchemeID;
            _indexPanelLayout.InlineChartPeriod = this.QuoteGrid.InlineChartPeriod;
            _indexPanelLayout.InlineChartHist = this.QuoteGrid.InlineChartHist;
          }
        }

        return _indexPanelLayout;
      }
      set { _indexPanelLayout = value; }
    }

    public event SubChangedHandler TestChanged;
    /// <summary>
    /// Enables or disables the ribbon items first, whatever else happens. Example: value false with
    /// no control created disables the items and returns, leaving ShowIndexPanel and the panel
    /// untouched.
    /// </summary>
    void SetShowIndexPanel(bool value)
    {
      try
      {
        if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(SetShowIndexPanel)}({value}).  Current {nameof(ShowIndexPanel)}={ShowIndexPanel} _indexPanelIC={(_indexPanelUC==null ? "NULL" : "Already Created")} {SafeText}", "~INF~");
        this.ribGroupIndDisplaySettings.Enabled = value;
        // The show checkbox itself is skipped so it stays clickable and can show the panel again.
        foreach (RibbonItem ri in this.ribGroupIndexSource.Items)
        {
          if (ri == this.ribCbShowIndexPanel)
            continue;

          ri.Enabled = value;
        }

        // When hiding, the method returns if the control was never created or the panel is already
        // hidden.
        if (!value && (_indexPanelUC == null || this.panelIndex.Visible == value))
          return;

        // Taken before the control is created. On the first show, InitIndexPanel sets QuotesActive
        // instead of the end of this method.
        var firstLoad = _indexPanelUC == null;
        ShowIndexPanel = value;

        if (value && _indexPanelUC == null)
        {
          _indexPanelUC = new MTIndexPanelUC();
          _indexPanelUC.NeededSizeChanged += _indexPanelUC_NeededSizeChanged;
          _indexPanelUC.TilePopulateCompleted += _indexPanelUC_TilePopulateCompleted;
          _indexPanelUC.StreamerIDChanged += _indexPanelUC_StreamerIDChanged;
          _indexPanelUC.InlineChartPeriodChanged += _indexPanelUC_InlineChartPeriodChanged;
          _indexPanelUC.ItemActivate += QuoteGrid_ItemActivate; // For handling Ctrl+F

          _indexPanelUC.CustProcessCmdKey += CustProcessCmdKey;

          // Copies each SubChanged handler registered on the quote grid onto the panel, so the
          // same subscribers hear from both. An entry that is not a SubChangedHandler becomes
          // null, and adding null adds no handler.
          var subsI = QuoteGrid.GetSubChangedList();
          if (subsI != null)
          {
            foreach (var del in subsI)
            {
              _indexPanelUC.SubChanged += del as SubChangedHandler;
            }
          }

          _indexPanelUC.SuspendLayout();
          if (IndexPanelLayout == null)
          {
            IndexPanelLayout = new MTIndexPanelLayout();
          }
          panelIndex.Controls.Add(_indexPanelUC);
          _indexPanelUC.Dock = DockStyle.Fill;
          _indexPanelUC.ResumeLayout(false);


          // A blank streamer falls back to this window's StreamerID. Blank symbols get that site's
          // default list, which is null for site IDs without a default.
          if (string.IsNullOrWhiteSpace(IndexPanelLayout.StreamerID))
          {
            IndexPanelLayout.StreamerID = StreamerID;
          }
          if (string.IsNullOrWhiteSpace(IndexPanelLayout.Symbols))
          {
            IndexPanelLayout.Symbols = this.GetIndexDefaultSymbols(StreamerID);
          }

          // Assigned only after the streamer and symbol defaults are filled in, so the control
          // receives the completed layout.
          _indexPanelUC.LayoutParams = IndexPanelLayout;
          this.GrowIndexFontChange(0);

          // If the window is already loaded, the panel is started through a posted call; the call
          // checks again that the window is still open. Otherwise OnShown starts it.
          if (base.IsLoaded)
          {
            UIPost((a) =>
            {

              // The posted call runs later, so it checks first that the window is still open and
              // not disposed.
              if (IsClosed || IsDisposed) return;
              InitIndexPanel();
            });
          }
        }
        else if (value)
        {
          // Showing an existing control again re-applies the current layout to it.
          _indexPanelUC.LayoutParams = this.IndexPanelLayout;
        }

        panelIndex.Visible = ShowIndexPanel;

        // On every show or hide after the first, quote streaming is switched to match the panel's
        // visibility.
        if (!firstLoad)
        {
          _indexPanelUC.QuotesActive = ShowIndexPanel;
        }
      }
      catch (System.InvalidOperationException ioe)
      {
        // Only InvalidOperationException is caught here. It is recorded as a high-severity error,
        // and any other exception leaves this method.
        MTErrorObj o = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ioe);
        MTError.AddError(o);
      }
    }

    /// <summary>
    /// Ignored until the window is loaded. Afterwards it rewrites the ribbon label from the panel's
    /// history and period settings.
    /// </summary>
    void _indexPanelUC_InlineChartPeriodChanged(object sender, EventArgs e)
    {
      if (!base.IsLoaded)
        return;

      this.ribIndChartPeriod.Text = $"{LABEL_InlinePeriod}: {MTChartUtil.GetInlinePeriodText(_indexPanelUC.InlineChartHist, _indexPanelUC.InlineChartPeriod, false)}";
    }

    void QuoteGrid_InlineChartPeriodChanged(object sender, EventArgs e)
    {
      if (!base.IsLoaded)
        return;

      this.ribChartPeriod.Text = $"{LABEL_InlinePeriod}: {MTChartUtil.GetInlinePeriodText(QuoteGrid.InlineChartHist, QuoteGrid.InlineChartPeriod, false)}";
    }

    /// <summary>
    /// Ignored once the window is closed or disposed.
    /// </summary>
    void _indexPanelUC_StreamerIDChanged(object sender, EventArgs e)
    {
      if (IsClosed || IsDisposed)
        return;

      if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(_indexPanelUC_StreamerIDChanged)} to {_indexPanelUC.StreamerID} RECEIVED PORTSymbol={StrSymbol}, {nameof(WinID)}={WinID} Caption={SafeText}", "~INF~");

      // Change the current SnapType key to the new current streamer's.
      _indexPanelUC.AutoRefreshTimeFrameID = _indexPanelUC.AutoRefreshTimeFrameID;

      Streamer.Streamer streamer = _indexPanelUC.CurrentStreamer;
      // The manual refresh button, the refresh rate box and their separator appear only when a
      // streamer exists and its SupportedSnapTypes include the Manual flag.
      if (streamer == null || ((streamer.SupportedSnapTypes & StreamerSnapSupport.Manual) == 0))
        this.ribBtIndManualRefresh.Visible = this.ribIndRefreshRate.Visible = this.ribIndFreqSeparator.Visible = false;
      else
        this.ribBtIndManualRefresh.Visible = this.ribIndRefreshRate.Visible = this.ribIndFreqSeparator.Visible = true;

      // Posted so the source combo is synced after this event finishes. It compares the site
      // behind the selected item with the site of the panel's new StreamerID, and reselects by
      // site name only when they differ and the new site is known.
      UIPost((a) =>
      {
        if (IsClosed || IsDisposed)
          return;

        if (ribCmbIndSource.Items.Count > 0)
        {
          SiteSettingsGeneric itemSite = null;
          if (ribCmbIndSource.SelectedItem != null)
          {
            itemSite = ribCmbIndSource.SelectedItem.Tag as SiteSettingsGeneric;
          }

          SiteSettingsGeneric qgridSite = null;
          if (_indexPanelUC.StreamerID != null)
          {
            qgridSite = MTSettings.CurrentApp.GetSite(_indexPanelUC.StreamerID);
          }

          if (itemSite != qgridSite && qgridSite != null)
          {
            if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(_indexPanelUC_StreamerIDChanged)} Changing CMB Selection from {ribCmbIndSource.SelectedItem} to {qgridSite}, PORTSymbol={StrSymbol}, {nameof(WinID)}={WinID}", "~INF~");
            // Changing SelectedIndex raises ribCmbIndSource_SelectedIndexChanged. That handler
            // returns without switching streamers when the chosen site's ID already equals the
            // panel's StreamerID.
            ribCmbIndSource.SelectedIndex = ribCmbIndSource.Items.IndexOf(qgridSite.Name);
          }
        }
      });
    }

    /// <summary>
    /// Replaces the symbols only when they are blank or exactly equal to the old site's default
    /// string, so a list the user edited survives a source change. Returns true only when it
    /// replaced them and started repopulation. It returns false when the new site has no default,
    /// and the caller then repopulates itself.
    /// </summary>
    bool SetIndexDefaultSymbols(string oldSiteID, string newSiteID)
    {
      var oldDefSym = this.GetIndexDefaultSymbols(oldSiteID);

      //Symbols may be blank or they may be the default for a given site.
      if (string.IsNullOrWhiteSpace(_indexPanelUC.IndexSymbols) || _indexPanelUC.IndexSymbols == oldDefSym)
      {
        var defautlSymbols = this.GetIndexDefaultSymbols(newSiteID);
        if (!string.IsNullOrWhiteSpace(defautlSymbols))
        {
          if (_indexPanelUC != null)
          {
            _indexPanelUC.IndexSymbols = defautlSymbols;
            _indexPanelUC.PopulateRowsAsync(true);
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Maps a site ID to a comma-separated default symbol string through an exact, case-sensitive
    /// switch. Blank and unlisted IDs give null. Two IDs share one list. Strings are returned
    /// exactly as written, with their spacing and any trailing comma.
    /// </summary>
    string GetIndexDefaultSymbols(string siteID)
    {
      if (string.IsNullOrWhiteSpace(siteID))
        return null;

      string defSym = null;

      switch (siteID)
      {
        case "IB":
          defSym = "$INDU, $COMP, $SPX, $VIX, $NDX,$NDX, $SOX, $BTK,  $TRIN-NASD, $TICK-NASD, $TICK-NYSE, $TRIN-NYSE";
          break;

        case "SCHWAB":
        case "AMTD":
          defSym = "$DJI, $COMPX,  $SPX.X, $VIX.X, $TICK, $TRIN, $RUT.X ";
          break;

        case "ETRADEUSQ":
          defSym = "$DJI, $COMPX, $SPX, $VIX, $DJT, $COMPQ, $OEX, $RUI, $RUT";
          break;

        case "TRADEKING":
          defSym = "$DJI, $COMPQ, $SPX, $VIX, $SOX, $RUI, $RUT, ";
          break;

        case "STOCKWATCH":
          defSym = "$INDU, $@CCO, $SPX, $VIX, $SOX, TI0000:CA";
          break;

        case "TRADIER":
          defSym = "COMP, SPX, OEX, VIX, NDX, RUT, RUX";
          break;

        case "YAHOO":
          defSym = "$DJI, $IXIC, $GSPC, $VIX, $SOX, $RUT, $RUI";
          break;


      }

      return defSym;
    }
    /// <summary>
    /// Converts each active panel symbol to its site-specific symbol through the current streamer's
    /// IndexSiteSupportedList, dropping symbols that have no mapping. Returns an empty list, never
    /// null, when there is no panel, no symbols, no streamer or no mapping list.
    /// </summary>
    public List<string> GetIndexSymbols()
    {
      List<string> retVal = new List<string>();
      if (_indexPanelUC != null)
      {
        List<string> syms = _indexPanelUC.ActiveSymbolsList;
        MTIndexSiteSupportedList idxSupp = null;
        Streamer.Streamer streamer = _indexPanelUC.CurrentStreamer;
        if (syms != null && syms.Count > 0 && streamer != null)
        {
          idxSupp = streamer?.IndexSiteSupportedList;
          if (idxSupp != null)
          {
            string temp = null;
            foreach (var symStr in syms)
            {
              if ((temp = idxSupp.GetSiteSymbol(symStr)) != null)
                retVal.Add(temp);
            }
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Refreshes the display-type ribbon button once the tiles have finished populating.
    /// </summary>
    void _indexPanelUC_TilePopulateCompleted(object sender, EventArgs e)
    {
      UpdateRibDisplayType(this.ribIndDisplayType);
    }

    /// <summary>
    /// Requires _indexPanelUC to exist, as SetShowIndexPanel creates it before posting this call.
    /// Loads the control and starts quotes to match ShowIndexPanel. The two ribbon lists are then
    /// filled in separate posted calls.
    /// </summary>
    void InitIndexPanel()
    {
      _indexPanelUC.ManualLoad();
      _indexPanelUC.QuotesActive = ShowIndexPanel;

      UIPost((a) =>
      {
        PopulateRibChartPeriod(ribIndChartPeriod);
      });

      UIPost((a) =>
      {
        PopulateSources(ribCmbIndSource);
      });

    }

    /// <summary>
    /// Resizes the panel to the height the control asks for, but only when that height exceeds
    /// GROUP_COUNTER_INC. The height is read when the event fires. While the window is restoring,
    /// the resize is delayed 100 ms and run on SyncContext; otherwise it happens at once.
    /// </summary>
    void _indexPanelUC_NeededSizeChanged(object sender, EventArgs e)
    {
      var h = _indexPanelUC.NeededHeight;
      if (h > GROUP_COUNTER_INC)
      {
        Action a = () =>
        {
          if (h > GROUP_COUNTER_INC)
          {
            if (MTSettings.IsDeveloper)
              Trace.WriteLine($"PORTFOLIO - INDEX PANEL: : {nameof(_indexPanelUC_NeededSizeChanged)} current Height={panelIndex.Height}, new HEIGHT={h} IsRestoring={IsRestoring}\r\n{MiscUtil.GetStackTrace(30)}");
            panelIndex.Height = h;
          }
        };

        if (IsRestoring)
          MTDelayedAction.DelayedAction(100, a, nameof(_indexPanelUC_NeededSizeChanged), SyncContext);
        else
          a();
      }
    }

    /// <summary>
    /// Colors are populated only when the panel is being shown.
    /// </summary>
    private void ribCbShowIndexPanel_Click(object sender, EventArgs e)
    {
      SetShowIndexPanel(ribCbShowIndexPanel.Checked);
      if (ribCbShowIndexPanel.Checked)
        PopulateColors(ribIndColors);
    }

    private void ribBtIndexManualRefresh_Click(object sender, EventArgs e)
    {
      _indexPanelUC?.ForceRefresh();
    }

    /// <summary>
    /// Re-applies the current color scheme so the tiles pick up the new background setting.
    /// </summary>
    private void ribCbIndTileDynamicColors_Click(object sender, EventArgs e)
    {
      if (_indexPanelUC == null)
        return;

      _indexPanelUC.TileBackgroundBasedOnChange = ribCbIndTileDynamicColors.Checked;
      _indexPanelUC.SetColorScheme(_indexPanelUC.Grid.ColorSchemeID);
    }

    /// <summary>
    /// Opens the tile template selector near the mouse, shifted left by INACTIVITY_PROMPT_SEC and
    /// down 15 px. The chosen type is applied in a posted call that checks first that the window is
    /// still open.
    /// </summary>
    private void ribIndDisplayType_DropDown(object sender, EventArgs e)
    {
      if (_indexPanelUC == null)
        return;

      var pt = Control.MousePosition;
      pt.X -= INACTIVITY_PROMPT_SEC;
      pt.Y += 15;

      Action<BaseQuoteGridDisplayType> action = (value) =>
      {
        UIPost((a) =>
        {
          if (IsClosed || IsDisposed)
            return;

          _indexPanelUC.SetDisplayType(value, true);
        });
      };

      QuoteTileTemplateSelector.GetTileTemplate(this, pt, _indexPanelUC.DisplayType, true, action);
    }

    /// <summary>
    /// Stores the rate in the layout as well as applying it to the control. The decimal value is
    /// truncated by the int cast.
    /// </summary>
    private void ribIndRefreshRate_ValueChanged(object sender, EventArgs e)
    {
      if (_indexPanelUC == null)
        return;

      IndexPanelLayout.RefreshRate = (int)ribIndRefreshRate.Value;
      _indexPanelUC.UpdateStreamRefreshPeriod((int)ribIndRefreshRate.Value, false);
    }

    /// <summary>
    /// Does nothing when there is no panel, IgnoreCMBSiteChange is set, nothing is selected, the
    /// item carries no site, or the site is already current. Otherwise it stops quotes before
    /// switching, updates StreamerID on both the control and the layout, and then either swaps in
    /// default symbols (which repopulates) or repopulates directly.
    /// </summary>
    private void ribCmbIndSource_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        var index = ribCmbIndSource.SelectedIndex;
        if (_indexPanelUC == null || IgnoreCMBSiteChange || index < 0)
          return;

        SiteSettingsGeneric site = ribCmbIndSource.Items[index].Tag as SiteSettingsGeneric;
        if (site == null || site.ID == _indexPanelUC.StreamerID)
          return;

        var prevStreamerID = _indexPanelUC.StreamerID;
        if (MTSettings.IsDeveloper) Trace.WriteLine("PORTFOLIO - ribCmbIndSource_SelectedIndexChanged TURNING OFF QuotesActive");
        _indexPanelUC.QuotesActive = false;

        if (MTLogging.Level(GROUP_COUNTER_INC))
          Trace.WriteLine("PORTFOLIO - ribCmbIndSource_SelectedIndexChanged Changing StreamerID from " + prevStreamerID + " to " + site.ID);

        _indexPanelUC.StreamerID = site.ID;
        this.IndexPanelLayout.StreamerID = site.ID;

        if (MTSettings.IsDeveloper) Trace.WriteLine("PORTFOLIO - ribCmbIndSource_SelectedIndexChanged Changing DEFAULT SYMBOLS from " + prevStreamerID + " to " + site.ID);
        if (!this.SetIndexDefaultSymbols(prevStreamerID, site.ID))
          _indexPanelUC.PopulateRowsAsync(true);
      }
      catch (Exception ex)
      {
        // Any exception during the switch is recorded as a high-severity error rather than
        // propagated.
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
      }
    }

    private void ribGroupIndSymbols_DialogLauncherClick(object sender, EventArgs e)
    {
      ShowSelectIndices();
    }

    private void ribBtSelectIndices_Click(object sender, EventArgs e)
    {
      ShowSelectIndices();
    }

    /// <summary>
    /// Opens the index selector 50 px up and to the left of the cursor. The callback ignores a
    /// result where both lists are blank, so an empty selection leaves the panel as it was.
    /// Otherwise it sets both lists and repopulates.
    /// </summary>
    void ShowSelectIndices()
    {
      this.Cursor = new Cursor(Cursor.Current.Handle);

      Action<string, string> action = (indexSymbols, customSymbols) =>
      {
        if (string.IsNullOrWhiteSpace(indexSymbols) && string.IsNullOrWhiteSpace(customSymbols))
          return;

        if (_indexPanelUC != null)
        {
          _indexPanelUC.IndexSymbols = indexSymbols;
          _indexPanelUC.CustomSymbols = customSymbols;

          _indexPanelUC.PopulateRowsAsync(true);
        }
      };

      var pt = Cursor.Position;
      pt.X -= 50;
      pt.Y -= 50;

      // Assigns ActiveSymbols to itself, running its setter with the current value, before the
      // selector reads the symbol lists.
      _indexPanelUC.ActiveSymbols = _indexPanelUC.ActiveSymbols;
      IndexSymbolSelector.GetIndexListSelection(this, "Select the Indexes to show", pt, _indexPanelUC.StreamerID,
        _indexPanelUC.IndexSymbols, _indexPanelUC.CustomSymbols, action);
    }

    #endregion

    #region Scanner Methods, ETC

    /// <summary>
    /// If the scan is already started, this toggles pause. Otherwise it copies the ribbon settings
    /// into ScanManager and picks a backfill source. Historical scans use the historical default
    /// with Stock | Futures; other scans use the intraday default with Stock alone. GetBFSource
    /// then resolves the source against the quote grid's streamer.
    /// </summary>
    private void ScanStart()
    {
      try
      {
        if (this.QuoteGrid.ScanManager.IsStarted)
          this.QuoteGrid.ScanManager.Pause(!this.QuoteGrid.ScanManager.IsPaused);
        else
        {
          if (ribScanExtendedHours.SelectedItem != null)
            ScanShowExtendedHours = (ChartExtendedHoursDisplay)ribScanExtendedHours.SelectedItem.Tag;

          this.QuoteGrid.ScanManager.ChartFreq = ScanChartFreq;
          this.QuoteGrid.ScanManager.IsHistorical = ScanHistorical;
          this.QuoteGrid.ScanManager.IsHA = ScanHA;
          this.QuoteGrid.ScanManager.ShowExtendedHours = ScanShowExtendedHours;
          this.QuoteGrid.ScanManager.ScanParamValues = ScanIndValues;

          //double check that preferred source actually supports intraday, etc!
          string bfSource = null;
          StreamerSymbolSubType symbType = StreamerSymbolSubType.Stock; //default to something that supports intraday and eod
          if (this.QuoteGrid.ScanManager.IsHistorical)
          {
            bfSource = MTSettings.DefaultHistBackfillSourceID;
            symbType = StreamerSymbolSubType.Stock | StreamerSymbolSubType.Futures;
          }
          else
          {
            bfSource = MTSettings.DefaultBackfillSourceID;
          }

          bfSource = GetBFSource(bfSource, symbType, null, this.QuoteGrid.StreamerID, true);
          this.QuoteGrid.ScanManager.BackfillSourceID = bfSource;
          // When Start returns false, the tooltip is set to explain why the scan could not run.
          if (!this.QuoteGrid.ScanManager.Start(this.CurrentScanID, ScanDisplayType, ScanAutoBackfill))
          {
            this.UpdateScanStartTooltip();
          }
        }

        // Runs after either branch so the buttons reflect the new started or paused state.
        this._updateScanControls();
      }
      catch (Exception e)
      {
        MTErrorObj o = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, e);
        MTError.AddError(o);
      }
    }

    /// <summary>
    /// Looks up the current scan and explains the first problem found: not found, has errors, or
    /// sets neither a scan result nor alerts. With no problem the tooltip stays null, which clears
    /// any earlier message.
    /// </summary>
    private void UpdateScanStartTooltip()
    {
      string toolTip = null;

      PaintbarFileHeader ph = Indicator.AvailablePaintbars[this.CurrentScanID];
      if (ph == null)
        toolTip = $"Scan ID {this.CurrentScanID} could not be located";
      else if (ph.HasErrors)
        toolTip = $"The scan has Errors";
      else if (!ph.HasScanResult && !ph.HasAlerts)
        toolTip = $"This seems to be a plain Paintbar. It does not Set Scan Result or Trigger Alerts";

      this.ribBTScanStart.ToolTip = this.ribCmbScanList.ToolTip = toolTip;
    }

    private void ScanStop()
    {
      try
      {
        // Stops the scan and then refreshes the ribbon to the stopped state.
        this.QuoteGrid.ScanManager.Stop(false);
        this._updateScanControls();
      }
      catch (Exception e)
      {
        MTErrorObj o = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, e);
        MTError.AddError(o);
      }
    }


    private void ribBTScanStart_Click(object sender, EventArgs e)
    {
      ScanStart();
    }

    private void ribBTScanStop_Click(object sender, EventArgs e)
    {
      ScanStop();
    }

    /// <summary>
    /// Has three states. When stopped, the list and settings are editable and both data toggles are
    /// visible. When paused, the Start image stays, since pressing it resumes. When running, the
    /// Pause image is shown, settings are locked, and only the data toggle matching ScanHistorical
    /// is visible. The paused state leaves those visibilities as they were.
    /// </summary>
    private void _updateScanControls()
    {
      if (IsClosed || IsDisposed)
        return;

      this.ribCmbScanList.Enabled = !this.QuoteGrid.ScanManager.IsStarted;

      if (!this.QuoteGrid.ScanManager.IsStarted)
      {
        this.ribBTScanStart.Text = "Start";
        this.ribBTScanStart.LargeImage = imageStartLarge;
        this.ribBTScanStart.SmallImage = imageStartSmall;
        this.ribBTScanStop.Enabled = false;
        this.ribGroupScanChartSettings.Enabled = true;
        this.ribScanDataIntraday.Visible = true;
        this.ribScanDataHist.Visible = true;
      }
      else if (this.QuoteGrid.ScanManager.IsPaused)
      {
        this.ribBTScanStart.Text = "Paused";
        this.ribBTScanStart.LargeImage = imageStartLarge;
        this.ribBTScanStart.SmallImage = imageStartSmall;
        this.ribBTScanStop.Enabled = true;
      }
      else
      {
        this.ribBTScanStart.Text = "Pause";
        this.ribBTScanStart.LargeImage = imagePauseLarge;
        this.ribBTScanStart.SmallImage = imagePauseSmall;
        this.ribBTScanStop.Enabled = true;

        this.ribScanDataIntraday.Visible = !this.ScanHistorical;
        this.ribScanDataHist.Visible = this.ScanHistorical;

        this.ribGroupScanChartSettings.Enabled = false;
      }
    }

    private void ribScanTypeFilter_PressedButtonChanged(object sender, EventArgs e)
    {
      try
      {
        // The choice is stored even when no scan is running, so the next ScanStart uses it.
        this.ScanDisplayType = this.ribScanTypeFilter.Pressed ? MTScanDisplayType.Filter : MTScanDisplayType.Display;

        if (!this.QuoteGrid.ScanManager.IsStarted)
          return;

        this.QuoteGrid.ScanManager.SetDisplayType(this.ScanDisplayType);
      }
      catch (Exception exc)
      {
        MTErrorObj o = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, exc);
        MTError.AddError(o);
      }
    }

    /// <summary>
    /// Does nothing until the scanner tab is initialized. Filter mode is offered only while the
    /// quote grid shows a Grid.
    /// </summary>
    void QuoteGrid_DisplayTypeChanged(object sender, EventArgs e)
    {
      if (_scannerTabInitialized)
      {
        if (this.QuoteGrid.ScanManager.IsStarted)
          this.QuoteGrid.ScanManager.SetDisplayType(ScanDisplayType);
        this.ribScanTypeFilter.Enabled = QuoteGrid.DisplayType == BaseQuoteGridDisplayType.Grid;
        this.ribScanTypeFilter.Pressed = ScanDisplayType == MTScanDisplayType.Filter;
      }
    }

    /// <summary>
    /// A Reset only flags the list for repopulation, which happens on the next drop-down. If the
    /// changed paintbar is the current scan, the scan is stopped, and a deletion also clears
    /// CurrentScanID. The scan is restarted after repopulation only if it was the current scan and
    /// had been running.
    /// </summary>
    private void AvailablePaintbars_ItemsChanged(object sender, ValueChangedEventArgs<string> e)
    {
      try
      {
        if (IsDisposed || IsClosed)
          return;

        // While the flag is set, further change notices are skipped, since a full repopulation is
        // already pending.
        if (scanPopulateNeeded) // could already be set since we post the below
          return;

        if (e.ChangeType == ValueChangeType.Reset) //must repopulate
        {
          this.scanPopulateNeeded = true;
          return;
        }

        //deal with the Stop or intentionally switch to another scan
        var initialScanState = this.QuoteGrid.ScanManager.IsStarted;
        if (e.ChangedValue == CurrentScanID)
        {
          if (QuoteGrid.ScanManager.IsStarted)
            QuoteGrid.ScanManager.Stop(false);

          if (e.ChangeType == ValueChangeType.Deleted)
            CurrentScanID = null; // Critical for proper behavior
        }
        else
          initialScanState = false;

        // aggressive approach to refreshing:  repopulate the list
        this.UIPost((a) => //call after stop processed!
        {
          if (IsDisposed || IsClosed)
            return;

          this.scanPopulateNeeded = true;
          this.PopulateScanList();

          if (initialScanState)
            this.QuoteGrid.ScanManager.Start(CurrentScanID, ribScanTypeFilter.Pressed ? MTScanDisplayType.Filter : MTScanDisplayType.Display, false);

          UpdateScanStartTooltip();
        }
        );
      }
      catch (Exception exc)
      {
        MTErrorObj o = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, exc);
        MTError.AddError(o);
      }
    }

    /// <summary>
    /// Repopulates the scan list only when a change has flagged it, just before the list opens.
    /// </summary>
    private void ribCmbScanList_DropDown(object sender, EventArgs e)
    {
      if (this.scanPopulateNeeded)
        this.PopulateScanList();
    }

    #endregion
  }
}
