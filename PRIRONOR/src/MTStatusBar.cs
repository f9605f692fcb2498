#region Using Directives

using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using C1.Win.C1Ribbon;
using C1.Win.C1Themes;
using C1.Win.Calendar;

using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using static PRIRONOR.Util.MTErrorObj;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;


#endregion


namespace PRIRONOR
{
  public partial class MTStatusBar : C1.Win.C1Ribbon.C1StatusBar
  {
    #region Construction and Destruction

    /// <summary>
    /// Construction builds the fixed items only; no timer runs and no event is subscribed until
    /// Start is called, and Stop must be called to release those subscriptions.
    /// </summary>
    public MTStatusBar()
    {
      // The sync context is taken from the constructing (window's) thread, so Start's UIPost calls
      // (ShowAlertSystem) run even when Start comes before the handle is created; OnHandleCreated
      // takes it again.
      _syncContext = SynchronizationContext.Current;
      // Init runs after the context capture, so everything it creates already belongs to a bar
      // that can post.
      Init();
    }

    /// <summary>
    /// The body is empty, so calling this changes nothing on the bar.
    /// </summary>
    public void ColorSeparators()
    {
    }

    /// <summary>
    /// Creates each fixed ribbon item, wires its click handler and adds it to a pane; within each
    /// pane the order of the Add calls is the left-to-right display order.
    /// </summary>
    private void Init()
    {
      // 
      // this
      // 
      this.Name = "MTStatusBar";

      // 
      // RibbonButton: statusError
      // 
      this.StatusError = new C1.Win.C1Ribbon.RibbonButton();
      // A click on the error button opens the ERROR popup menu through statusError_Click.
      this.StatusError.Name = "StatusError";
      this.StatusError.SmallImage = PRIRONOR.Properties.Resources.ErrorTriangleSmall;
      this.StatusError.Click += new System.EventHandler(this.statusError_Click);
      // 
      // RibbonButton: statusUpdatesPending
      // 
      this.StatusUpdatesPending = new C1.Win.C1Ribbon.RibbonButton();
      this.StatusUpdatesPending.Name = "StatusUpdatesPending";
      this.StatusUpdatesPending.Click += new EventHandler(StatusUpdatesPending_Click);
      // Hidden until ShowUpdatesNotification finds that a restart is needed or updates are
      // pending.
      this.StatusUpdatesPending.Visible = false;
      // 
      // RibbonButton: StatusAlertSystem
      // 
      this.StatusAlertSystem = new C1.Win.C1Ribbon.RibbonButton();
      this.StatusAlertSystem.Name = "StatusAlertSystem";
      this.StatusAlertSystem.Click += new EventHandler(StatusAlertSystem_Click);
      // Hidden until ShowAlertSystem runs on the UI thread; that method always makes it visible.
      this.StatusAlertSystem.Visible = false;
      // 
      // RibbonButton: StatusVolume
      // 
      StatusVolume = new C1.Win.C1Ribbon.RibbonButton();
      StatusVolume.Name = "StatusVolume";
      StatusVolume.Click += new EventHandler(StatusVolume_Click);
      // Start turns this into an owner-drawn item whose glyph comes from StatusVolume_DrawItem; a
      // click opens the volume tracker.
      StatusVolume.Visible = true;
      // 
      // RibbonSeparator: labelMemorySeparator
      // 
      this.LabelMemorySeparator = new C1.Win.C1Ribbon.RibbonSeparator();
      // 
      // RibbonSeparator: _extraSeparator
      // 
      this.ExtraSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
      // 
      // RibbonButton: labelMemory
      // 
      this.LabelMemory = new C1.Win.C1Ribbon.RibbonButton();
      this.LabelMemory.Name = "LabelMemory";
      // Stays empty unless ShowMemoryUsage is true, in which case each clock tick writes truncated
      // memory text here.
      this.LabelMemory.Text = "";
      // 
      // RibbonSeparator: _statusNotificationSeparator
      // 
      this.StatusNotificationSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
      // 
      // RibbonButton: labelMarketCountdown
      // 
      this.LabelMarketCountdown = new C1.Win.C1Ribbon.RibbonButton();
      this.LabelMarketCountdown.Name = "LabelMarketCountdown";
      // 
      // RibbonButton: statusMarketCountdown
      // 
      this.StatusMarketCountdown = new C1.Win.C1Ribbon.RibbonButton();
      this.StatusMarketCountdown.Name = "StatusMarketCountdown";
      // 
      // RibbonLabel: labelCurrentTime
      // 
      this.LabelCurrentTime = new C1.Win.C1Ribbon.RibbonLabel();
      this.LabelCurrentTime.Name = "LabelCurrentTime";
      // This caption is fixed text and does not go through MTTranslate, unlike the countdown
      // captions.
      this.LabelCurrentTime.Text = "Now:";
      // 
      // RibbonLabel: statusCurrentTime
      // 
      this.StatusCurrentTime = new C1.Win.C1Ribbon.RibbonLabel();
      this.StatusCurrentTime.Name = "StatusCurrentTime";
      // 
      // Left Items
      //
      this.LeftPaneItems.Add(this.StatusError);
      this.LeftPaneItems.Add(this.StatusUpdatesPending);
      this.LeftPaneItems.Add(this.StatusNotificationSeparator);
      this.LeftPaneItems.Add(this.StatusAlertSystem);
      this.LeftPaneItems.Add(this.StatusVolume);
      this.LeftPaneItems.Add(this.LabelMemorySeparator);
      this.LeftPaneItems.Add(this.LabelMemory);
      // 
      // this.RightPaneItems
      // 
      this.RightPaneItems.Add(this.LabelMarketCountdown);
      // The right order is countdown caption, countdown value, separator, time caption and time
      // value.
      this.RightPaneItems.Add(this.StatusMarketCountdown);
      this.RightPaneItems.Add(this.ExtraSeparator);
      this.RightPaneItems.Add(this.LabelCurrentTime);
      this.RightPaneItems.Add(this.StatusCurrentTime);

      // In the designer the error button and its separator are shown so they can be laid out; at
      // runtime both stay hidden until MTError_OnError finds errors meant for the user.
      if (DesignTimeHelper.IsInDesignMode)
        StatusError.Visible = StatusNotificationSeparator.Visible = true;
      else
        StatusError.Visible = StatusNotificationSeparator.Visible = false;
      
      // These placeholder texts exist only in the designer; at runtime the clock callback fills
      // these items.
      if (DesignTimeHelper.IsInDesignMode)
      {
        LabelMarketCountdown.Text = "Market Closes in: ";
        StatusMarketCountdown.Text = "00:00:00";
        StatusCurrentTime.Text = "00:00:00";
      }
    }

    #region Designer

    #region Status Items

    //-----------------------------------------------------------------------------------------
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton StatusError { get; private set; }

    /// <summary>
    /// ShowUpdatesNotification chooses the icon and tooltip: a refresh image when a restart is
    /// needed, otherwise a check-updates image.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton StatusUpdatesPending { get; private set; }

    /// <summary>
    /// Its click opens the ALERT menu, with the menu's left edge at the cursor's X position.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton StatusAlertSystem { get; private set; }

    /// <summary>
    /// Drawn by StatusVolume_DrawItem, which also records where the volume tracker window should
    /// open.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton StatusVolume { get; private set; }
    //-----------------------------------------------------------------------------------------


    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    private C1.Win.C1Ribbon.RibbonSeparator StatusNotificationSeparator { get; set; }

    /// <summary>
    /// Start shows or hides this separator together with LabelMemory, according to ShowMemoryUsage.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    private C1.Win.C1Ribbon.RibbonSeparator LabelMemorySeparator { get; set; }

    /// <summary>
    /// Separates the countdown pair from the current-time pair in the right pane.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    private C1.Win.C1Ribbon.RibbonSeparator ExtraSeparator { get; set; }

    /// <summary>
    /// The clock callback cuts MemoryUsage text to fit the width the parent window has left over.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelMemory { get; private set; }

    /// <summary>
    /// Its text changes only on ticks that recompute the milestone; a milestone of type None leaves
    /// the previous caption in place.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelMarketCountdown { get; private set; }

    /// <summary>
    /// Rewritten on every tick; its colour turns OrangeRed in the final minute and otherwise copies
    /// the caption's ForeColorOuter.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonButton StatusMarketCountdown { get; private set; }

    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonLabel LabelCurrentTime { get; private set; }

    /// <summary>
    /// Set on every tick to the synced UTC time, converted to the display time zone and formatted
    /// with MTSettings.LongTimeFormat.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public C1.Win.C1Ribbon.RibbonLabel StatusCurrentTime { get; private set; }


    #region "Copyright Source"

    //-----------------------------------------------------------------------------------------
    RibbonButton _labelLabelSourceCopyright1;
    RibbonButton _labelLabelSourceCopyright2;
    
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelSourceCopyright1
    {
      get 
      {
        if (_labelLabelSourceCopyright1 == null) _createSourceCopyright();
        return _labelLabelSourceCopyright1; 
      }  
    }
    /// <summary>
    /// Lets callers test for the item without the side effect of creating it and adding it to the
    /// pane.
    /// </summary>
    public bool LabelSourceCopyright1IsCreated {  get { return _labelLabelSourceCopyright1 != null; } }
    
    /// <summary>
    /// The DrawItem handler of item 1 paints this image, so it should be set before that item
    /// paints.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public Image LabelSourceCopyright1DrawLmage { get; set; }
    
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelSourceCopyright2
    {
      get
      {
        if (_labelLabelSourceCopyright2 == null) _createSourceCopyright();
        return _labelLabelSourceCopyright2;
      }
    } 
    public bool LabelSourceCopyright2IsCreated { get { return _labelLabelSourceCopyright2 != null; } }
    
    /// <summary>
    /// This image also sets the measured width and height of item 2; while it is null the item
    /// keeps the size the ribbon gives it.
    /// </summary>
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public Image LabelSourceCopyright2DrawLmage { get; set; }


    //-----------------------------------------------------------------------------------------
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    private void _createSourceCopyright()
    {
      // 
      // RibbonButton: LabelLabelSourceCopyright1
      // 
      _labelLabelSourceCopyright1 = new C1.Win.C1Ribbon.RibbonButton();
      this._labelLabelSourceCopyright1.Name = "LabelSourceCopyright1";
      this._labelLabelSourceCopyright1.Text = "";
      // Item 1 has an empty MeasureItem handler, so its size comes from the ribbon while its
      // DrawItem paints the image.
      this._labelLabelSourceCopyright1.DrawItem += LabelLabelSourceCopyright1_DrawItem;
      this._labelLabelSourceCopyright1.MeasureItem += LabelLabelSourceCopyright1_MeasureItem;
      // 
      // RibbonButton: LabelLabelSourceCopyright2
      // 
      _labelLabelSourceCopyright2 = new C1.Win.C1Ribbon.RibbonButton();
      this._labelLabelSourceCopyright2.Name = "LabelSourceCopyright2";
      this._labelLabelSourceCopyright2.Text = "";
      this._labelLabelSourceCopyright2.DrawItem += LabelLabelSourceCopyright2_DrawItem;
      this._labelLabelSourceCopyright2.MeasureItem += LabelLabelSourceCopyright2_MeasureItem;


      // 
      // Left Items
      //
      if (_labelProgressBar == null)
      {
        // With no progress bar yet, the two items go to the end of the left pane; a progress bar
        // created later is appended after them.
        this.LeftPaneItems.Add(this._labelLabelSourceCopyright1);
        this.LeftPaneItems.Add(this._labelLabelSourceCopyright2);
      }   
      else
      {
        // With a progress bar present, the items go just before its label, so label, bar and
        // suffix stay together at the end. For example, if the label is at index 7, item 1 goes to
        // index 7, item 2 to index 8, and the label moves to index 9.
        int aIdx = this.LeftPaneItems.IndexOf(_labelProgressBar);
        this.LeftPaneItems.Insert(aIdx, this._labelLabelSourceCopyright1);
        this.LeftPaneItems.Insert(aIdx +1, this._labelLabelSourceCopyright2);
      }
    }

    /// <summary>
    /// Leaves the item's measured size unchanged.
    /// </summary>
    private void LabelLabelSourceCopyright1_MeasureItem(object sender, C1.Win.C1Ribbon.MeasureItemEventArgs e)
    {
    }

    /// <summary>
    /// Draws the image at its own size, anchored at the item's top-left corner.
    /// </summary>
    private void LabelLabelSourceCopyright1_DrawItem(object sender, C1.Win.C1Ribbon.DrawItemEventArgs e)
    {
      e.Graphics.DrawImage(LabelSourceCopyright1DrawLmage, e.Bounds.Location);
    }

    /// <summary>
    /// Item 2 takes its width and height from its image, so the DrawItem below fills exactly the
    /// image's size.
    /// </summary>
    private void LabelLabelSourceCopyright2_MeasureItem(object sender, C1.Win.C1Ribbon.MeasureItemEventArgs e)
    {
      if (LabelSourceCopyright2DrawLmage == null) return;
      e.ItemHeight = LabelSourceCopyright2DrawLmage.Height;
      e.ItemWidth = LabelSourceCopyright2DrawLmage.Width;
    }

    /// <summary>
    /// Stretches the image into the item's bounds; with the measure above, the bounds and the image
    /// size normally match.
    /// </summary>
    private void LabelLabelSourceCopyright2_DrawItem(object sender, C1.Win.C1Ribbon.DrawItemEventArgs e)
    {
      e.Graphics.DrawImage(LabelSourceCopyright2DrawLmage, e.Bounds);
    }

    //-----------------------------------------------------------------------------------------

    #endregion

    #region "ProgressBar"

    // ------------------------------------------------------------------------
    RibbonProgressBar _progressBar;
    /// <summary>
    /// Reading any of ProgressBar, LabelProgressBar or LabelProgressBarSuffix creates all three
    /// items together.
    /// </summary>
    public RibbonProgressBar ProgressBar
    {
      get { if (_progressBar == null) _createProgressBar(); return _progressBar; }
    }
    /// <summary>
    /// Lets callers test for the bar without creating it.
    /// </summary>
    public bool ProgressBarIsCreated { get { return _progressBar != null; } }


    RibbonButton _labelProgressBar;
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelProgressBar
    {
      get { if (_labelProgressBar == null) _createProgressBar(); return _labelProgressBar; }
    }

    RibbonButton _labelProgressBarSuffix;
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public C1.Win.C1Ribbon.RibbonButton LabelProgressBarSuffix
    {
      get { if (_labelProgressBarSuffix == null) _createProgressBar(); return _labelProgressBarSuffix; }
    }

    // ------------------------------------------------------------------------
    private void _createProgressBar()
    {
      // Creates the label, bar and suffix and appends them in that order to the left pane.
      // _createSourceCopyright later finds the label's index and inserts before it, which keeps
      // this trio last.
      _labelProgressBar = new C1.Win.C1Ribbon.RibbonButton();
      // 
      // RibbonButton: LabelProgressBar
      // 
      this._labelProgressBar.Name = "LabelProgressBar";
      this._labelProgressBar.Text = "";
      _labelProgressBarSuffix = new C1.Win.C1Ribbon.RibbonButton();
      // 
      // RibbonButton: LabelProgressBarSuffix
      // 
      this._labelProgressBarSuffix.Name = "LabelProgressBarSuffix";
      this._labelProgressBarSuffix.Text = "";
      // 
      // Progress Bar
      // 
      _progressBar = new C1.Win.C1Ribbon.RibbonProgressBar();
      this._progressBar.Name = "ProgressBar";
      this._progressBar.Step = 1;
      this._progressBar.Width = 100;

      // 
      // Left Items
      //
      this.LeftPaneItems.Add(this._labelProgressBar);
      this.LeftPaneItems.Add(this._progressBar);
      this.LeftPaneItems.Add(this._labelProgressBarSuffix);
    }

    #endregion

    #endregion

    #endregion

    #endregion

    #region Properties

    //------------------------------------------------------------------------
    int XVolRight = 0;
    /// <summary>
    /// XVolRight and XVolTop hold the volume item's position from its most recent paint.
    /// StatusVolume_Click uses XVolRight to place the tracker, so before the first paint it is 0,
    /// which means the form's left edge.
    /// </summary>
    int XVolTop = 0;
    //------------------------------------------------------------------------

    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public string TimeframeID
    {
      get
      {
        // In the designer the stored value is returned as it is, with no fallback to settings.
        if (DesignTimeHelper.IsInDesignMode) return _timeframeID;
        // A null or blank value falls back to MTSettings.DefaultTimeframeID, so callers see the
        // effective timeframe rather than an empty one.
        if (String.IsNullOrWhiteSpace(_timeframeID)) return MTSettings.DefaultTimeframeID;
        return _timeframeID;
      }
      set
      {
        // Assigning the same value returns early, so the countdown is not reset and no tooltip
        // update is posted.
        if (_timeframeID == value) return;
        _timeframeID = value;
        if (DesignTimeHelper.IsInDesignMode) return;
        // Force a countdown recalc
        countdownMilestone = DateTime.MinValue;
        // The lookup goes through the getter, so assigning a blank value resolves to the default
        // timeframe; the lookup can still give null, and the tooltip code below handles that.
        var timeframe = MTUtil.GetTimeFrameOrDefault(TimeframeID);
        // The tooltips are updated in a posted delegate, so the setter can be called from any
        // thread; without a captured context nothing is posted.
        UIPost((code) =>
        {
          // Stopped starts out true, so a timeframe set before Start changes the countdown
          // milestone but leaves the tooltips unchanged.
          if (Stopped || Parent == null || Parent.IsDisposed) return;
          if (timeframe == null)
          {
            LabelMarketCountdown.ToolTip = StatusMarketCountdown.ToolTip = "";
          }
          else
          {
            LabelMarketCountdown.ToolTip = StatusMarketCountdown.ToolTip = $"Based on Timeframe: {timeframe.Name}";
          }
        });
      }
    }
    private string _timeframeID;

    #region Special GetSet Properties

    #region MainPopupMenu

    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
    ]
    public virtual MTThemedContextMenu MainPopupMenu
    {
      get
      {
        if (_mainPopupMenu == null)
        {
          _mainPopupMenu = new MTThemedContextMenu();
          // Needed to set this *BEFORE* the SkinIt!
          _mainPopupMenu.Items.Add(new ToolStripMenuItem());
        }
        // SkinIt runs on every read and callers get the value it returns, so each access applies
        // the current theme again.
        return _mainPopupMenu.SkinIt();
      }
    }
    private MTThemedContextMenu _mainPopupMenu = null;

    /// <summary>
    /// Shows the menu at X and Y in this bar's client coordinates, after rebuilding its items for
    /// menuType.
    /// </summary>
    public void MainPopupMenuShow(string menuType, int X, int Y) 
    {
      // Clearing first means items never pile up across clicks; it also removes the empty
      // placeholder item added when the menu was created.
      this.MainPopupMenu.Items.Clear();
      PopulateMainPopupMenu(this.MainPopupMenu, menuType);
      this.MainPopupMenu.Show(this, X, Y);
    }

    /// <summary>
    /// Only "ERROR" and "ALERT" add items; any other menuType leaves the menu empty. Because
    /// AddRange runs last, an exception while building discards every item built so far, and the
    /// error is logged.
    /// </summary>
    public void PopulateMainPopupMenu(ContextMenuStrip menu, string menuType)
    {
      if (menu == null) return;
      try
      {
        ToolStripItem item = null;
        List<ToolStripItem> items = new List<ToolStripItem>();
        switch (menuType)
        {
          // The send-log item is always present; the log, show and clear entries follow only for
          // developers or a development environment.
          case "ERROR":
            item = new ToolStripMenuItem(
              string.Format(MTTranslate.Main.GetMiscString("SENDERRORLOG", "Send Error Log to {0} Support ...", true), "ChartPattern Trader")); 
            item.Click += (sender, e) => { SendLogFile(); };
            items.Add(item);
            // Developer-only entries, with a separator placed before the destructive Clear All
            // Errors.
            if (MTSettings.IsDeveloper || MTSettings.IsDevEnvironment)
            {
              item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("OPENLOGFILE", "Open Log File", true));
              item.Click += (sender, e) => { OpenLogFile(); };
              items.Add(item);
              item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("SHOWALLERRORS", "Show All Errors", true));
              item.Click += (sender, e) => { ShowAllErrors(); };
              items.Add(item);
              items.Add(new ToolStripSeparator());
              item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("CLEARALLERRORS", "Clear All Errors", true));
              item.Click += (sender, e) => { ClearAllErrors(); };
              items.Add(item);
            }
            break;
          case "ALERT":
            // Closing popups is enabled only when alerts are enabled, at least one alert has
            // triggered and the notify manager holds at least one entry.
            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("CloseAllAlertPopups", "Close All Alert Popups ...", true));
            (item as ToolStripMenuItem).Enabled = MTSettings.AlertsEnabled && MTSettings.Alerts.TriggeredAlertCount > 0 
                                               && MTSettings.CurrentApp.NotifyManager.Count > 0;
            // Holding Shift while clicking passes false to the close call; a plain click passes
            // true. The Clear All Alerts item below uses the same rule.
            item.Click += (sender, e) => { MTSettings.Alerts.TriggeredAlertCloseAllPopups(!(Control.ModifierKeys == Keys.Shift)); };
            // A shortcut label is appended only when the action has a key assigned and a display
            // string can be found for that key.
            Keys hotkey = MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Global_CloseAllAlertPopups);
            if (hotkey != Keys.None)
            {
              String keylabel = null;
              if (MTShortcuts.TryGetShortcutDisplayString(hotkey, out keylabel))
              {
                (item as ToolStripMenuItem).ShortcutKeyDisplayString += keylabel;
              }
            }
            items.Add(item);
            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("ClearAllAlerts", "Clear All Alerts ...", true));
            // Clearing needs only alerts enabled and a triggered count above zero; popup presence
            // does not matter here.
            item.Enabled = MTSettings.AlertsEnabled && MTSettings.Alerts.TriggeredAlertCount > 0;
            item.Click += (sender, e) => { MTSettings.Alerts.TriggeredAlertClearAll(!(Control.ModifierKeys == Keys.Shift)); };
            items.Add(item);
            items.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("ShowAlertEditor", "Show Alert Editor", true));
            item.Click += (sender, e) => { MTSettings.ShowAlertEditor(); };
            items.Add(item);
            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("ShowAlertLog", "Show Alert Log", true));
            item.Click += (sender, e) => { MTContentWindow.CreateInThread(typeof(AlertLogWindow), new MTSymbol("**NA**"), false); };
            items.Add(item);
            items.Add(new ToolStripSeparator());
            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("AlertSystemEnabled", "Alert System Enabled", true));
            item = new ToolStripMenuItem("Alert System Enabled");
            (item as ToolStripMenuItem).Checked = MTSettings.AlertsEnabled;
            // Enabled and Disabled act as a pair of choices, with Checked showing the current
            // setting. A click writes the setting and refreshes the indicator directly; the
            // AlertsEnabledChanged subscription can refresh it again.
            item.Click += (sender, e) => { MTSettings.AlertsEnabled = true; ShowAlertSystem(); };
            items.Add(item);

            item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("AlertSystemDisabled", "Alert System Disabled", true));
            (item as ToolStripMenuItem).Checked = !MTSettings.AlertsEnabled;
            item.Click += (sender, e) => { MTSettings.AlertsEnabled = false; ShowAlertSystem(); };
            items.Add(item);
            break;
        }
        // All built items are added in one call, in the order they were built.
        menu.Items.AddRange(items.ToArray());
      }
      catch (Exception ex)
      {
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log | Actions.Log | Actions.Log, null, null, ex);
      }
    }

    #endregion

    #endregion

    #endregion

    #region Clock Timer

    //------------------------------------------------------------------------
    volatile bool Stopped = true;
    /// <summary>
    /// A System.Threading.Timer fires on thread-pool threads, which is why every control change in
    /// the callback is posted to the UI thread.
    /// </summary>
    System.Threading.Timer clockTimer = null;
    object statusLock = new object();
    /// <summary>
    /// Prevents overlapping ticks. It is set on the pool thread and cleared on the UI thread when
    /// the posted update finishes, or at once if the post fails or the tick throws.
    /// </summary>
    bool inClockUpdate = false;
    /// <summary>
    /// UTC time of the next market milestone. Resetting it to DateTime.MinValue forces a recompute
    /// on the next tick, because any current time is later than MinValue.
    /// </summary>
    DateTime countdownMilestone = DateTime.MinValue;
    /// <summary>
    /// The converter for the display time zone; it is created in Start and replaced when the zone
    /// setting changes.
    /// </summary>
    TimeConverter TimeConvert = null;
    // NOTE: We always start in a *NEW* window, so need to always start with a NULL here!
    int? TimeConvertIndex = null;
    /// <summary>
    /// Adding 999 ms to the remaining time rounds the shown seconds up. For example, 4.2 s
    /// remaining becomes 5.199 s and displays as 05 s, while exactly 0 displays as 00 s.
    /// </summary>
    TimeSpan tsRound = new TimeSpan(0, 0, 0, 0, 999);
    //------------------------------------------------------------------------

    public void Start()
    {
      // Start while already running does nothing, so subscriptions and the timer are never doubled
      // through this path.
      if (!Stopped) return;
      if (DesignTimeHelper.IsInDesignMode) return;
      if (MTLogging.Level(10)) Debug.WriteLine($"MTStatusBar - STARTING", "~INF~");
      // Stopped is cleared before any UIPost below, because each posted delegate returns at once
      // while Stopped is true.
      Stopped = false;
      // Memory usage
      LabelMemorySeparator.Visible = ShowMemoryUsage;
      // Memory visibility is decided here only; changing ShowMemoryUsage later does not show or
      // hide these items until the next Start.
      LabelMemory.Visible = ShowMemoryUsage;
      // Events
      MTSettings.DisplayTimeZoneIDChanged += MTSettings_DisplayTimeZoneIDChanged;
      MTSettings.TimeFramesChanged += MTSettings_TimeFramesChanged;
      MTSettings.AlertsEnabledChanged += MTSettings_AlertsEnabledChanged;
      MTSettings.GlobalVolumeChanged += MTSettings_GlobalVolumeChanged;
      MTError.OnError += MTError_OnError;
      // If a restart is already needed, the notification is shown once and no subscription is
      // made; otherwise it appears when CheckUpdates raises NotificationsChanged. Stop removes the
      // handler in both cases, and removing a handler that was never added has no effect.
      if (CheckUpdates.RestartNeeded)
        ShowUpdatesNotification();
      else
        CheckUpdates.NotificationsChanged += CheckUpdates_NotificationsChanged;
      ShowAlertSystem();
      // Blank text reserves width for the owner-drawn volume glyph.
      StatusVolume.Text = "       ";
      StatusVolume.OwnerDraw = true;
      StatusVolume.DrawItem += StatusVolume_DrawItem;
      // The tooltip reads Muted when the volume is 0; otherwise it shows (volume + 9) / 10 with
      // integer division. For example, a volume of 55 gives 64 / 10 = 6, shown as "Volume 6/100".
      StatusVolume.ToolTip = MTSettings.GlobalSoundVolume == 0 ? "Muted" : $"Volume {(MTSettings.GlobalSoundVolume + 9) / 10}/100";
      TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
      if (MTLogging.Level(10)) Debug.WriteLine($"MTStatusBar - DisplayTimeZoneID = {MTSettings.DisplayTimeZoneID}", "~INF~");
      LogTimeConvertInfo();
      // The timer is created only once per running period, and Stop clears the reference. A due
      // time of 0 fires the first tick at once, then every 200 ms.
      if (clockTimer == null)
      {
        clockTimer = new System.Threading.Timer(ClockTimerCallback);
        clockTimer.Change(0, 200);
      }

      // Passing null makes MTError_OnError query the errors that already exist, so errors raised
      // before Start still show the error button.
      UIPost((code) =>
      {
        if (Stopped || Parent == null || Parent.IsDisposed) return;
        MTError_OnError(null);
      }, null, Actions.Log);
    }

    /// <summary>
    /// Clears the item with a transparent brush, then draws the volume glyph 3 px in and 4 px down
    /// in theme colours, at level 0 when muted. It then stores an X offset for the tracker: one
    /// pixel left of the item when MTRibbonForm.IsATheme is true, seven pixels right of its left
    /// edge otherwise.
    /// </summary>
    private void StatusVolume_DrawItem(object sender, C1.Win.C1Ribbon.DrawItemEventArgs e)
    {
      Graphics g = e.Graphics;
      using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(Color.Transparent))
      {
        g.FillRectangle(brush, e.Bounds);
      }
      MTUtil.DrawVolume(g, MTThemes.GetColor(Theme_Color.Dark), MTThemes.GetColor(Theme_Color.Light), e.Bounds.Left + 3, e.Bounds.Top + 4, MTSettings.GlobalSoundMuted ? 0 : MTSettings.GlobalSoundVolume, 1);
      XVolRight = e.Bounds.Left + (MTRibbonForm.IsATheme ? -1 : 7);
      XVolTop = e.Bounds.Top;

    }

    /// <summary>
    /// Invalidating the whole bar makes the owner-drawn volume item paint again with the new level.
    /// </summary>
    private void MTSettings_GlobalVolumeChanged(object sender, PropertyChangedEventArgs e)
    {
      Invalidate();
    }

    /// <summary>
    /// Posts the update, so it can be called from the CheckUpdates event on any thread; it does
    /// nothing while Stopped or without a live parent.
    /// </summary>
    void ShowUpdatesNotification()
    {
      UIPost((code) =>
      {
        try
        {
          if (Stopped || Parent == null || Parent.IsDisposed) return;
          // A needed restart takes precedence over pending updates for both the icon and the
          // tooltip.
          if (CheckUpdates.RestartNeeded || CheckUpdates.UpdatesPending)
          {
            if (MTLogging.Level(10)) Debug.WriteLine($"ShowUpdatesNotification - RestartNeeded={CheckUpdates.RestartNeeded}, UpdatesPending={CheckUpdates.UpdatesPending}", "~INF~");
            StatusUpdatesPending.Visible = true;
            StatusNotificationSeparator.Visible = true;
            if (CheckUpdates.RestartNeeded)
            {
              StatusUpdatesPending.SmallImage = PRIRONOR.Properties.Resources.RefreshBlue;
              string s = "One or more Application File updates have been applied and require {0} to be restarted.";
              s = MTTranslate.Main.GetMiscString("APPUPDATERESTART", s, true);
              StatusUpdatesPending.ToolTip = string.Format(s, "ChartPattern Trader");
            }
            else
            {
              StatusUpdatesPending.SmallImage = PRIRONOR.Properties.Resources.CheckUpdates;
              string s = "An update is available for {0}.  Click here to view updates.";
              s = MTTranslate.Main.GetMiscString("APPUPDATEAVAILABLEVIEW", s, true);
              StatusUpdatesPending.ToolTip = string.Format(s, "ChartPattern Trader");
            }
          }
          else
          {
            StatusUpdatesPending.Visible = false;
            // With no update notice showing, the separator follows the error button, so it still
            // divides the error indicator from the alert one.
            StatusNotificationSeparator.Visible = StatusError.Visible;
          }
        }
        catch (Exception ex)
        {
          MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
        }
      });
    }

    /// <summary>
    /// Posts an update that always makes the alert button visible and chooses its image and tooltip
    /// from MTSettings.AlertsEnabled; exceptions are logged rather than thrown.
    /// </summary>
    void ShowAlertSystem()
    {
      UIPost((code) =>
      {
        try
        {
          if (Stopped || Parent == null || Parent.IsDisposed) return;
          if (MTLogging.Level(10)) Debug.WriteLine($"MTStatusBar.ShowAlertSystem - EnableAlertSystem={MTSettings.AlertsEnabled}", "~INF~");
          StatusAlertSystem.Visible = true;
          if (MTSettings.AlertsEnabled)
          {
            // Enabled state: the alert indicator alone, resized to 16 x 15.
            StatusAlertSystem.SmallImage = MTUtil.GetAlertIndicator(true, size: 0.2).Resize(16, 15);
            StatusAlertSystem.ToolTip = MTTranslate.Main.GetMiscString("ALERTSAREENABLED", "Alerts are enabled.", true);
          }
          else
          {
            // Disabled state: a smaller 14 x 13 indicator merged with a 16 x 16 red struck circle
            // placed at the origin.
            StatusAlertSystem.SmallImage = MTUtil.GetAlertIndicator(true, size: 0.2).Resize(14, 13)
                                             .MergeWith(PRIRONOR.Properties.Resources.RedCircleLineThroughIt.Resize(16, 16), Color.Transparent, new Point(0, 0));
            StatusAlertSystem.ToolTip = MTTranslate.Main.GetMiscString("ALERTSAREDISABLED", "Alerts are disabled.", true);
          }
        }
        catch (Exception ex)
        {
          MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
        }
      });
    }

    /// <summary>
    /// Stopped is set first, so delegates already queued and timer ticks already running return
    /// without touching controls.
    /// </summary>
    public void Stop()
    {
      Stopped = true;
      if (MTLogging.Level(10)) Trace.WriteLine($"MTStatusBar - STOPPED");
      MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
      MTSettings.TimeFramesChanged -= MTSettings_TimeFramesChanged;
      MTSettings.AlertsEnabledChanged -= MTSettings_AlertsEnabledChanged;
      MTSettings.GlobalVolumeChanged -= MTSettings_GlobalVolumeChanged;
      CheckUpdates.NotificationsChanged -= CheckUpdates_NotificationsChanged;
      MTError.OnError -= MTError_OnError;
      try
      {
        if (clockTimer != null)
        {
          // Exceptions from disposing the timer are swallowed, so Stop always completes; it can
          // also be reached from inside UIPost when the parent has closed.
          clockTimer.Dispose();
          clockTimer = null;
        }
      }
      catch (Exception ) { ; }
    }

    /// <summary>
    /// Opens the log file path through Process.Start; on failure the error is logged and false is
    /// returned.
    /// </summary>
    public bool OpenLogFile()
    {
      try
      {
        System.Diagnostics.Process.Start(MTSettings.LogFileName);
        return true;
      }
      catch (Exception ex)
      {
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
      }
      return false;
    }

    /// <summary>
    /// Requests a SendExportFile window from MTManagedWindow.CreateInThread with a KeyVal of K =
    /// "ERROR", and returns true in every case.
    /// </summary>
    public bool SendLogFile()
    {
      MTManagedWindow.CreateInThread(typeof(SendExportFile), null, false, true, new KeyVal() { K = "ERROR", V = null });
      return true;
    }

    /// <summary>
    /// Gathers all error text from MTSettings.GetAllErrorText and hands it to
    /// CurrentApp.ShowTempFile; failures are logged.
    /// </summary>
    public void ShowAllErrors()
    {
      try
      {
        // Include DBCount for Release for Support/Troubleshooting
        Actions how = Actions.Log | Actions.Log;
        if (MTSettings.IsDeveloper) how = how | Actions.Log;
        MTSettings.CurrentApp.ShowTempFile
        (
          MTSettings.GetAllErrorText(how)
        );
      }
      catch (Exception ex)
      {
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
      }
    }

    public void ClearAllErrors()
    {
      MTError.ClearAllErrors();
    }

    /// <summary>
    /// Runs on a pool thread. It recomputes the milestone and its caption when due, then posts one
    /// delegate that writes the countdown, memory text, colour, time and caption.
    /// </summary>
    private void ClockTimerCallback(object state)
    {
      // A tick is skipped while stopped, while the previous tick's update is still pending, or
      // while the handle, control or parent is missing or disposed.
      if (Stopped || inClockUpdate || !IsHandleCreated || IsDisposed || Parent == null || Parent.IsDisposed) return;
      inClockUpdate = true;
      string newCountdownLabel = null;
      try
      {
        // Recomputes only once the current milestone has passed or has been reset to MinValue, for
        // example after the timeframe or the time frames change.
        if (MTSettings.UtcNowSynced > countdownMilestone)
        {
          TimeFrameMilestone milestoneType;
          TimeFrame tf = MTUtil.GetTimeFrameOrDefault(TimeframeID);
          // GetMilestone returns the time of the next milestone and reports its type through
          // milestoneType, which chooses the caption below.
          countdownMilestone = tf.GetMilestone(MTSettings.UtcNowSynced, out milestoneType, 0, TimeFrameMilestone.Default, 0);
          // Each milestone type maps to a translated caption with a colon added; None leaves
          // newCountdownLabel null, so the caption is not changed.
          switch (milestoneType)
          {
            case TimeFrameMilestone.MarketClose:
              newCountdownLabel = MTTranslate.Main.GetMiscString("MARKETCLOSESIN", "Market Closes in", true) + ":";
              break;
            case TimeFrameMilestone.MarketOpen:
              newCountdownLabel = MTTranslate.Main.GetMiscString("MARKETOPENSIN", "Market Opens in", true) + ":";
              break;
            case TimeFrameMilestone.BreakStart:
              newCountdownLabel = MTTranslate.Main.GetMiscString("MARKETBREAKSIN", "Market Break in", true) + ":";
              break;
            case TimeFrameMilestone.BreakEnd:
              newCountdownLabel = MTTranslate.Main.GetMiscString("MARKETREOPENSIN", "Market Re-opens in", true) + ":";
              break;
            case TimeFrameMilestone.None:
              break;
          }
        }
        // The lambda captures newCountdownLabel, so the caption computed on the pool thread
        // reaches the UI thread with this delegate.
        bool UIPostRetVal = UIPost((code) =>
        {
          try
          {
            if (Stopped || Parent == null || Parent.IsDisposed) return;
            // TimeConvertIndex is passed by reference, so the converter can update the value kept
            // in this field for later calls.
            DateTime localTime = TimeConvert.UTCToLocal(MTSettings.UtcNowSynced, ref TimeConvertIndex);
            bool isFinalPeriod = false;
            string countdownText = GetCountdownText(out isFinalPeriod);
            StatusMarketCountdown.Text = countdownText;

            // Truncate the memory usage text to the available width
            if (ShowMemoryUsage)
            {
              // The space left for memory text is the parent's width minus 425 px kept for the
              // other items.
              int memLabelW = MTParent.Width - 360 - 65;
              string memText = MemoryUsage ?? "";
              SizeF memSize = memText.Measure(MTParent.Font);
              // When 5 px or less remain, the memory text from the previous tick is left as it is.
              if (memLabelW > 5)
              {
                // Estimates how many characters fit: length times available width, divided by the
                // measured width plus 5, minus 1.5. For example, 80 characters measuring 400 px
                // with 215 px free gives 17200 / 405 - 1.5, which is about 40.97 and truncates to
                // 40. Because 40 is under 100, it becomes 40 - 60 / 20 = 37.
                int pad = (int)((memText.Length * memLabelW / (memSize.Width + 5)) - 1.5);
                if (pad < 100) pad = pad - (100 - pad) / 20; // Adjust a bit more for Tiny widths
                LabelMemory.Text = memText.SubstringBefore(pad);
              }
            }

            // The final-minute flag comes from GetCountdownText: 60 seconds or less, after
            // rounding, turns the value OrangeRed.
            if (isFinalPeriod) StatusMarketCountdown.ForeColorOuter = System.Drawing.Color.OrangeRed;
            else StatusMarketCountdown.ForeColorOuter = LabelMarketCountdown.ForeColorOuter;

            StatusCurrentTime.Text = localTime.ToString(MTSettings.LongTimeFormat);
            // The caption changes only on ticks that recomputed the milestone, and the captured
            // variable is reset after use.
            if (newCountdownLabel != null)
            {
              LabelMarketCountdown.Text = newCountdownLabel;
              newCountdownLabel = null;
            }
          }
          catch (Exception)
          {
          }
          finally
          {
            // Clearing the flag in finally lets the next tick run even when the update throws.
            inClockUpdate = false;
          }
        }, null, Actions.Log);

        // When nothing was posted, no delegate will clear the flag, so it is cleared here.
        if (!UIPostRetVal)
          inClockUpdate = false;
      }
      catch (Exception ex)
      {
        // On failure the flag is cleared and the error is logged with the form's name and title,
        // for diagnosis.
        inClockUpdate = false;
        string formName = null, topText = null;
        Form topForm;
        try
        {
          topForm = FindForm();
          if (topForm != null)
          {
            formName = topForm.Name;
            // When the form is not an MTManagedWindow, the cast gives null and the inner catch
            // absorbs the exception, leaving topText null while formName is already set.
            topText = (topForm as MTManagedWindow).SafeText ?? topForm.Text;
          }
        }
        catch (Exception) { ; }
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null
                       , ex, $"ClockTimerCallback error in formName={formName}, Text={topText}");
      }
    }

    public bool ShowMemoryUsage { get; set; } = false;
    /// <summary>
    /// The lock guards the field between setters and the UI-thread read in the clock callback; a
    /// null value is stored as an empty string.
    /// </summary>
    public string MemoryUsage
    {
      get { lock (_memUsageLock) { return _memoryUsage; } }
      set { lock (_memUsageLock) { _memoryUsage = value ?? ""; } }
    }
    string _memoryUsage = "";
    object _memUsageLock = new object();

    /// <summary>
    /// Formats the time left until countdownMilestone and reports whether it is 60 seconds or less;
    /// in the designer it returns null.
    /// </summary>
    private string GetCountdownText(out bool FinalPeriod)
    {
      FinalPeriod = false;
      if (DesignTimeHelper.IsInDesignMode) return null;
      // For example, 1 day 2 h 3 m 4.5 s remaining becomes 1.02:03:05.499 after rounding and
      // formats as "1 d 2 h 3 m 05 s".
      TimeSpan ts = (countdownMilestone - MTSettings.UtcNowSynced).Add(tsRound);
      FinalPeriod = ts.TotalSeconds <= 60;
      // Larger units appear only when they are above zero: days first, then hours; anything less
      // shows only minutes and seconds.
      if (ts.Days > 0)
        return ts.ToString(@"d' d 'h' h 'm' m 'ss' s'");
      if (ts.Hours > 0)
        return ts.ToString(@"h' h 'm' m 'ss' s'");
      return ts.ToString(@"m' m 'ss' s'");
    }

    /// <summary>
    /// Guards against OnPaint running again while a paint is already in progress.
    /// </summary>
    private bool _inOnPaint = false;
    /// <summary>
    /// Paints the base bar. On a themed MTRibbonForm it adds a resize grip in the right 12 px: six
    /// 2 x 2 squares forming a triangle at the bottom-right, each with a second copy one pixel up
    /// and left. The two colours are the dark theme colour blended toward the light one by 0.2 and
    /// 0.5.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (_inOnPaint) return;
      try
      {
        _inOnPaint = true;
        // Without a handle on the bar or its parent, nothing is painted, including the base paint.
        if (!IsHandleCreated || Parent == null || !Parent.IsHandleCreated) return;
        base.OnPaint(e);
        if (this.Parent is MTRibbonForm && (this.Parent as MTRibbonForm).IsThemed)
        {
          Rectangle rect = new Rectangle(this.Width - 12, 0, 12, this.Height);
          Color color1 = MTThemes.GetColor(Theme_Color.Dark);
          Color color2 = color1.Fade(MTThemes.GetColor(Theme_Color.Light), .5);
          color1 = color1.Fade(MTThemes.GetColor(Theme_Color.Light), .2);

          using (SolidBrush aSB = new SolidBrush(color1))
          {
            using (SolidBrush aSB2 = new SolidBrush(color2))
            {
              // X and Y are 4 px in from the grip's right and bottom edges, and the squares step
              // back in 4 px increments.
              int X = rect.Right - 4;
              int Y = rect.Bottom - 4;
              Graphics G = e.Graphics;
              G.FillRectangle(aSB, X, Y, 2, 2);
              G.FillRectangle(aSB, X, Y - 4, 2, 2);
              G.FillRectangle(aSB, X, Y - 8, 2, 2);
              G.FillRectangle(aSB, X - 4, Y, 2, 2);
              G.FillRectangle(aSB, X - 4, Y - 4, 2, 2);
              G.FillRectangle(aSB, X - 8, Y, 2, 2);
              G.FillRectangle(aSB2, X - 1, Y - 1, 2, 2);
              G.FillRectangle(aSB2, X - 1, Y - 1 - 4, 2, 2);
              G.FillRectangle(aSB2, X - 1, Y - 1 - 8, 2, 2);
              G.FillRectangle(aSB2, X - 1 - 4, Y - 1, 2, 2);
              G.FillRectangle(aSB2, X - 1 - 4, Y - 1 - 4, 2, 2);
              G.FillRectangle(aSB2, X - 1 - 8, Y - 1, 2, 2);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.WriteLine($"MTStatusBar.OnPaint EXCEPTION: {ex.Message} at Trace: \r\n{MiscUtil.StackTrace}", "~INF~");
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, "MTStatusBar.OnPaint EXCEPTION");
      }
      finally
      {
        _inOnPaint = false;
      }
    }

    #endregion

    #region UIPost/UISend/SyncContext/SynchronizationContext

    //----------------------------------------------------------------------------------------------
    // UIPost and UISend are WinForms/Control based ways to call a delegate in the UI/Main thread:
    //    Both:  window.UIPost(delegateToAction), window.UISend(delegateToAction);
    //    UIPost doesn't wait for the delegate to run
    //    UISend does force a Wait
    //
    SynchronizationContext _syncContext = null;
    /// <summary>
    /// Null until the handle is created, so UITaskScheduler returns null before then.
    /// </summary>
    TaskScheduler          _uiTaskScheduler = null;

    /// <summary>
    /// Captures the context again on the thread that creates the handle, and builds a task
    /// scheduler for that context.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      _syncContext = SynchronizationContext.Current;
      _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
    }

    /// <summary>
    /// UIPost - Posts a delegate to the Ribbon's Thread
    /// 
    /// Any Exceptions will be added to the Error Queue
    /// </summary>
    /// <param name="code"></param>
    /// <param name="errorAction"></param>
    public bool UIPost(Delegate code, object state = null, Actions errorAction = Actions.None)
    {
      // Without a captured sync context (none on the constructing thread) or once disposed,
      // nothing is queued and false is returned.
      if (_syncContext == null || IsDisposed) return false;
      // code must really be a SendOrPostCallback, because the cast here throws for any other
      // delegate type and that exception is not caught. Lambdas in this class bind to the overload
      // below, since a lambda with an untyped parameter converts only to a concrete delegate type.
      try
      {
        SyncContext.Post((SendOrPostCallback)code, state);
        return true;
      }
      catch (InvalidOperationException ex)
      {
        // Without a requested action, the error is both logged and shown to the user.
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        // code.ToString() on a delegate yields its type name, which is what gets recorded.
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      catch (InvalidAsynchronousStateException ex)
      {
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      return false;
    }

    /// <summary>
    /// Returns true once the callback is queued, and false when no context has been captured, when
    /// the control is disposed or when posting fails.
    /// </summary>
    public bool UIPost(SendOrPostCallback code, object state = null, Actions errorAction = Actions.None)
    {
      if (_syncContext == null || IsDisposed) return false;
      // The handle state is read before posting, so the log shows it as it was at call time.
      bool ishandle = IsHandleCreated;
      try
      {
        SyncContext.Post(code, state);
        return true;
      }
      catch (InvalidOperationException ex)
      {
        // A null MTParent also counts as closed, because null != false is true; then the bar stops
        // itself and returns false without logging.
        if (MTParent?.IsClosed != false)
        {
          Stop();
          return false; 
        }

        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }

        // The "1..." and "2..." prefixes tell which exception type was caught.
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex
          , $"1... IsHandleCreated={ishandle} PARENT: {MTParent?.SafeText}");
        MTError.AddError(err);
      }
      catch (InvalidAsynchronousStateException ex)
      {
        if (MTParent?.IsClosed != false)
        {
          Stop();
          return false; 
        }

        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }

        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex
          , $"2... IsHandleCreated={ishandle} PARENT: {MTParent?.SafeText}");
        MTError.AddError(err);
      }
      return false;
    }

    /// <summary>
    /// Computed on each access; it is null when the bar has no form or the form is not an
    /// MTManagedWindow.
    /// </summary>
    public MTManagedWindow MTParent
    {
      get { return FindForm() as MTManagedWindow; }
    }

    // UISend - Posts a delegate to the Ribbon's Thread, but waits (used when you need to wait for a result) - then returns

    /// <summary>
    /// UISend - Posts a delegate to the Ribbon's Thread, but waits 
    /// (used when you need to wait for a result) - then returns.
    /// 
    /// Any Exceptions will be added to the Error Queue
    /// </summary>
    /// <param name="code"></param>
    /// <param name="errorAction"></param>
    public bool UISend(Delegate code, object state = null, Actions errorAction = Actions.None)
    {
      // Unlike UIPost, SynchronizationContext.Send returns only after the delegate has run on the
      // context's thread.
      if (_syncContext == null || IsDisposed) return false;
      try
      {
        // As in UIPost, the delegate must be a SendOrPostCallback or the cast throws.
        SyncContext.Send((SendOrPostCallback)code, state);
        return true;
      }
      catch (InvalidOperationException ex)
      {
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, Actions.Log | Actions.ShowToUser, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      catch (InvalidAsynchronousStateException ex)
      {
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, Actions.Log | Actions.ShowToUser, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      return false;
    }

    /// <summary>
    /// Blocking counterpart of the SendOrPostCallback UIPost overload; logs failures with the given
    /// or default action and returns false.
    /// </summary>
    public bool UISend(SendOrPostCallback code, object state = null, Actions errorAction = Actions.None)
    {
      if (_syncContext == null || IsDisposed) return false;
      try
      {
        SyncContext.Send(code, state);
        return true;
      }
      catch (InvalidOperationException ex)
      {
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      catch (InvalidAsynchronousStateException ex)
      {
        if (errorAction == Actions.None)
        {
          // No Action Specified, Pop up a message on the user screen and handle it later..
          errorAction = Actions.Log | Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
        MTError.AddError(err);
      }
      return false;
    }

    // ------------------------------------------------------------------------
    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public SynchronizationContext SyncContext
    {
      // Null only when no context existed on the constructing thread and no handle has been
      // created yet.
      get { return _syncContext; }
    }

    [
    Browsable(false),
    Localizable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
    ]
    public TaskScheduler UITaskScheduler
    {
      // Set only in OnHandleCreated.
      get { return _uiTaskScheduler; }
    }

    //-----------------------------------------------------------------------------------------
    #endregion

    #region StatusBar Notification display

    private void statusError_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Debug.WriteLine("statusError_Click - START");
      // The error menu opens at the bar's top-left corner, since both coordinates are 0.
      MainPopupMenuShow("ERROR", 0, 0);
    }

    /// <summary>
    /// A null argument triggers a full query of existing errors; a non-null error with ShowToUser
    /// shows the button; any other error is ignored. The control changes are posted, and unlike the
    /// other posted updates they still run when Parent is null.
    /// </summary>
    private void MTError_OnError(MTErrorObj Err)
    {
      try
      {
        if (Err == null)
        {
          var errors = MTError.GetErrors(ErrorTypes.Error, Severities.Medium, Actions.ShowToUser, null);
          UIPost((code) =>
          {
            // When the query finds no user-visible errors, both the button and the separator are
            // hidden.
            if (Stopped || (Parent != null && Parent.IsDisposed)) return;
            StatusError.Visible = StatusNotificationSeparator.Visible = errors.Count > 0;
            if (errors.Count > 0) SetStatusErrorTooltip();
          }, null, Actions.Log);
        }
        else if ((Err.Action & Actions.ShowToUser) > 0)
        {
          UIPost((code) =>
          {
            if (Stopped || (Parent != null && Parent.IsDisposed)) return;
            StatusError.Visible = StatusNotificationSeparator.Visible = true;
            SetStatusErrorTooltip();
          }, null, Actions.Log);
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Builds text such as "N Error(s) ... Encountered" from the error queries; zero counts add
    /// nothing, and the tooltip ends up empty when both are zero.
    /// </summary>
    private void SetStatusErrorTooltip()
    {
      try
      {
        StringBuilder descr = new StringBuilder();
        int cntErrors = MTError.GetErrors(ErrorTypes.Error, Severities.Medium, Actions.ShowToUser, null).Count;
        int cntWarnings = MTError.GetErrors(ErrorTypes.Error, Severities.Medium, Actions.ShowToUser, null).Count;
        if (cntErrors > 0) descr.AppendFormat("{0} Error{1} ", cntErrors, (cntErrors > 1) ? "s" : "");
        if (cntWarnings > 0) descr.AppendFormat("{0} Warning{1} ", cntWarnings, (cntWarnings > 1) ? "s" : "");
        // "Encountered" is appended only after at least one count part.
        if (descr.Length > 0) descr.Append("Encountered");
        StatusError.ToolTip = descr.ToString();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Opens the ALERT menu.
    /// </summary>
    private void StatusAlertSystem_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Debug.WriteLine("StatusAlertSystem_Click - START");
      Point loc = this.PointToClient(Cursor.Position);
      // The cursor position is converted to bar coordinates; only its X is used, so the menu opens
      // at the bar's top edge.
      MainPopupMenuShow("ALERT", loc.X, 0);
    }

    //------------------------------------------------------------------------
    public Translucency TranslucencyTracker
    {
      // Created on first use, and that one instance is reused by every later click.
      get { if (_translucencyform == null) _translucencyform = new Translucency(); return _translucencyform; }
    }
    Translucency _translucencyform;

    /// <summary>
    /// Themes the tracker's track and value label, positions it near the volume item on screen and
    /// shows it for the Volume purpose. This assumes the parent is a Form.
    /// </summary>
    private void StatusVolume_Click(object sender, EventArgs e)
    {
      UIPost((code) =>
      {
        TranslucencyTracker.track.BackColor = MTThemes.GetColor(Theme_Color.Light);
        TranslucencyTracker.track.BorderColor = MTThemes.GetColor(Theme_Color.Dark);
        TranslucencyTracker.track.TrackerColor = MTThemes.GetColor(Theme_Color.Dark);
        TranslucencyTracker.track.TrackLineColor = MTThemes.GetColor(Theme_Color.Dark);

        TranslucencyTracker.labVal.BackColor = MTThemes.GetColor(Theme_Color.Light);
        TranslucencyTracker.labVal.ForeColor = MTThemes.GetColor(Theme_Color.Dark);
        // Screen X is the form's left edge plus the offset saved during paint; Y is the form's top
        // plus the bar's top.
        TranslucencyTracker.XPos = ((Form)this.Parent).Left + XVolRight;
        TranslucencyTracker.YPos = this.Parent.Top + this.Top;

        TranslucencyTracker.Purpose = Translucency.ForValue.Volume;
        TranslucencyTracker.ForWindow = (Form)this.Parent;
        TranslucencyTracker.Show();
      }, null, Actions.Log);
    }

    /// <summary>
    /// A needed restart prompts right away; otherwise pending updates open the update check in a
    /// window placed relative to this form.
    /// </summary>
    private void StatusUpdatesPending_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Debug.WriteLine($"StatusUpdatesPending_Click - RestartNeeded={CheckUpdates.RestartNeeded}, UpdatesPending={CheckUpdates.UpdatesPending}", "~INF~");
      // The restart case is tested first, so it wins when both flags are set.
      if (CheckUpdates.RestartNeeded)
      {
        if (MTLogging.Level(10)) Debug.WriteLine($"StatusUpdatesPending_Click - RESTART NEEDED = Prompting", "~INF~");
        CheckUpdates.PromptRestart(FindForm());
      }
      else if (CheckUpdates.UpdatesPending)
      {
        if (MTLogging.Level(10)) Debug.WriteLine($"StatusUpdatesPending_Click - UpdatesPending.  Starting CheckUpdates", "~INF~");
        Form frm = FindForm();
        Point pos = frm.Location;
        pos.X += frm.Width / 3;
        pos.Y += frm.Height / 3;
        Screen scrn = Screen.FromControl(frm);
        // Starts a third of the way into the form and is pulled back so that 450 px fit inside the
        // working area. For example, a form at 1000,500 of size 1200 x 900 gives 1400,800; with a
        // working area bottom of 1040, 800 + 450 is over the limit, so Y becomes 590.
        if (pos.X + 450 > scrn.WorkingArea.Right) pos.X = scrn.WorkingArea.Right - 450;
        if (pos.Y + 450 > scrn.WorkingArea.Bottom) pos.Y = scrn.WorkingArea.Bottom - 450;
        MTSettings.CheckUpdates(pos, null, true);
      }
    }

    private void CheckUpdates_NotificationsChanged(object sender, EventArgs e)
    {
      ShowUpdatesNotification();
    }

    /// <summary>
    /// Resetting the milestone makes the next tick recompute it against the new time frames.
    /// </summary>
    private void MTSettings_TimeFramesChanged(object sender, PropertyChangedEventArgs e)
    {
      countdownMilestone = DateTime.MinValue;
    }

    private void MTSettings_AlertsEnabledChanged(object sender, PropertyChangedEventArgs e)
    {
      ShowAlertSystem();
    }

    /// <summary>
    /// The converter is replaced when the zone changes, while TimeConvertIndex keeps its last
    /// value.
    /// </summary>
    private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
    {
      TimeConvert = null;
      // The new converter is in use from the next posted clock update onward.
      TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
      if (MTLogging.Level(10)) Debug.WriteLine($"MTStatusBar - DisplayTimeZoneID = {MTSettings.DisplayTimeZoneID}", "~INF~");
      LogTimeConvertInfo();
    }

    private void LogTimeConvertInfo()
    {
    }

    #endregion
  }
}
