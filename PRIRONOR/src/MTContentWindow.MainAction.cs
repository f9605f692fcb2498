using C1.C1Preview;
using C1.Win.C1Input;
using C1.Win.Calendar;
using DynamicExpresso;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
    {
        public MTDelayedAction DelayedActionNotifyBackfill
        {
            get
            {
                if (_delayedActionNotifyBackfill == null)
                {
                    // CompareExchange lets only one thread install the instance; a losing thread's
                    // MTDelayedAction is dropped and the winner's is returned, so the setup below
                    // runs exactly once.
                    if (Interlocked.CompareExchange(ref _delayedActionNotifyBackfill, new MTDelayedAction(200, "DelayedActionNotifyBackfill", "DelayedActionNotifyBackfill restart"), null) == null)
                    {
                        // Configured after publication, so another thread can briefly see the
                        // instance before GetSyncContext, ErrorAction and StartDelay are set.
                        _delayedActionNotifyBackfill.GetSyncContext = GetSyncContext;
                        _delayedActionNotifyBackfill.ErrorAction = MTErrorObj.Actions.None;
                        // StartDelay 50 is set separately from the 200 passed to the constructor;
                        // both values apply to the same delayed action.
                        _delayedActionNotifyBackfill.StartDelay = 50L;
                    }
                }
                return _delayedActionNotifyBackfill;
            }
        }

        public virtual bool MainAction(MTShortcuts.Action action, List<MTSymbol> Symbols)
        {
            // Any action, even one that ends up doing nothing, counts as user activity.
            MTSettings.CurrentApp.LastAppActivity = DateTime.UtcNow;
            // A null list is treated like an empty one, so the filters below never see null.
            if (Symbols == null) Symbols = new List<MTSymbol>();
            Type winType = null;
            // The first switch only picks the window type used for WinCheck; the second switch
            // does the work. Actions that open no window leave winType null.
            switch (action)
            {
                case MTShortcuts.Action.Many_HistSymbolBack:
                    GoBackSymbolHistory();
                    break;
                case MTShortcuts.Action.Many_HistSymbolForward:
                    GoForwardSymbolHistory();
                    break;
                case MTShortcuts.Action.Global_APIInfoSend:
                    SendInfoToAPI();
                    break;
                case MTShortcuts.Action.Global_IntradayChart:
                    winType = typeof(ChartWindowIntraday);
                    break;
                case MTShortcuts.Action.Global_HistChart:
                    winType = typeof(ChartWindowHist);
                    break;
                case MTShortcuts.Action.Global_DetailedQuote:
                    winType = typeof(MTDetailedQuote);
                    break;
                case MTShortcuts.Action.Global_LevelII:
                case MTShortcuts.Action.Global_DOM:
                case MTShortcuts.Action.Global_DepthChart:
                    winType = typeof(LevelIIWindow);
                    break;
                case MTShortcuts.Action.Global_RawData:
                    winType = typeof(RawDataWindow);
                    break;
                case MTShortcuts.Action.Global_HistData:
                    winType = typeof(HistDataWindow);
                    break;
                case MTShortcuts.Action.Global_SymbolNews:
                    winType = typeof(NewsWindow);
                    break;
                case MTShortcuts.Action.Global_OptionChain:
                    winType = typeof(OptionChainWindow);
                    break;
            }
            // Nulls and separator rows are dropped and duplicates removed before the check, so
            // counts below are of real distinct symbols.
            var symbolsRemoveSeparator = Symbols.Where(sym => sym != null && !sym.IsSeparator).Distinct();
            // WinCheck.Allow may return null; every later use of uniqueSymbols either checks for
            // null or is guarded by TrySetSymbol.
            var uniqueSymbols = WinCheck.Allow(symbolsRemoveSeparator, winType);
            bool TrySetSymbol = uniqueSymbols != null && uniqueSymbols.Count > 0;
            bool MultiSymbol = uniqueSymbols != null && uniqueSymbols.Count > 1;
            // The portfolio test is only done for exactly one symbol; with several symbols
            // IsPortfolioSymbol stays false.
            bool IsPortfolioSymbol = false; if (TrySetSymbol && !MultiSymbol) { var sym = MTSettings.CurrentApp.SDATA.FindSymbolItem(uniqueSymbols[0], true); IsPortfolioSymbol = sym != null && (sym as SymbolPersistentData).IsPortfolio; }
            // Enabling is decided before any action runs, so a disabled action returns false
            // without prompting or opening anything.
            if (!MainActionEnabled(action, TrySetSymbol, MultiSymbol, IsPortfolioSymbol, uniqueSymbols)) return false;

            // Actions that belong to the dashboard set this tag instead of acting here; it is
            // dispatched after the switch.
            string DashAction = null;
            switch (action)
            {
                case MTShortcuts.Action.Reserved_EditPaste:
                    return Paste();

                // Base Shortcuts
                case MTShortcuts.Action.Global_IntradayChart:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.Main_Client, incQty: uniqueSymbols.Count)) return false;
                    // The account prompt comes first, then the count prompt; declining either
                    // returns false before any window is created.
                    if (!MainActionPrompt("Intraday Chart", uniqueSymbols.Count)) return false;
                    if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"MTContentWindow.MainAction: {GetType().Name}, action={action} uniqueSymbols={string.Join(",", uniqueSymbols)} SafeText={SafeText}, StackTrace:\r\n{MiscUtil.GetStackTrace(10)}", "~INF~");
                    // Add is called before the windows are created and Check after, so every
                    // per-window action brackets its creation loop the same way.
                    WinCheck.Add(uniqueSymbols, winType);
                    // Only intraday charts pass selectWin: true, so the last created chart is the
                    // one brought forward.
                    foreach (var sym in uniqueSymbols) { CreateInThread(typeof(ChartWindowIntraday), sym, addContentOnly: true, selectWin: true); }
                    WinCheck.Check(uniqueSymbols, winType);
                    break;
                case MTShortcuts.Action.Global_HistChart:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.Main_Client, incQty: uniqueSymbols.Count)) return false;
                    if (!MainActionPrompt("Historical Chart", uniqueSymbols.Count)) return false;
                    WinCheck.Add(uniqueSymbols, winType);
                    foreach (var sym in uniqueSymbols) { CreateInThread(typeof(ChartWindowHist), sym, addContentOnly: true); }
                    WinCheck.Check(uniqueSymbols, winType);
                    break;
                case MTShortcuts.Action.Global_LevelII:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if ((uniqueSymbols != null) && (uniqueSymbols.Count > 0))
                    {
                        if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.Main_Data_Depth, incQty: uniqueSymbols.Count)) return false;
                        if (!MainActionPrompt("Level II", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { CreateInThread(typeof(LevelIIWindow), sym, addContentOnly: true); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else { TradeWindowBase.CreateInThread(typeof(LevelIIWindow), null, addContentOnly: true); }
                    break;
                case MTShortcuts.Action.Global_DepthChart:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if ((uniqueSymbols != null) && (uniqueSymbols.Count > 0))
                    {
                        if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.Main_Data_Depth, incQty: uniqueSymbols.Count)) return false;
                        if (!MainActionPrompt("Depth Chart", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { CreateInThread(typeof(DepthChartWindow), sym, addContentOnly: true); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else { CreateInThread(typeof(DepthChartWindow), null, addContentOnly: true); }
                    break;
                case MTShortcuts.Action.Global_DOM:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if ((uniqueSymbols != null) && (uniqueSymbols.Count > 0))
                    {
                        // Always true inside the outer test; the break inside skips the
                        // empty-window fallback below.
                        if (uniqueSymbols.Count > 0)
                        {
                            if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.Main_Data_Depth, incQty: uniqueSymbols.Count)) return false;
                            if (!MainActionPrompt("DOM", uniqueSymbols.Count)) return false;
                            WinCheck.Add(uniqueSymbols, winType);
                            foreach (var sym in uniqueSymbols) { CreateInThread(typeof(DOMWindow), sym, addContentOnly: true); }
                            WinCheck.Check(uniqueSymbols, winType);
                            break;
                        }
                    }
                    // Reached only when there is no symbol, opening one empty DOM window.
                    CreateInThread(typeof(DOMWindow), null, addContentOnly: true);
                    break;
                case MTShortcuts.Action.Global_RawData:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if ((uniqueSymbols != null) && (uniqueSymbols.Count > 0))
                    {
                        // Raw data and the cases below have no account prompt here, only the count
                        // prompt.
                        if (!MainActionPrompt("Raw Data", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { RawDataWindowBase.CreateInThread(typeof(RawDataWindow), sym, addContentOnly: true, gmtMonth: null); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else RawDataWindowBase.CreateInThread(typeof(RawDataWindow), null, addContentOnly: true, gmtMonth: null);
                    break;
                case MTShortcuts.Action.Global_DetailedQuote:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        if (!MainActionPrompt("Detailed Quote", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { CreateInThread(typeof(MTDetailedQuote), sym, addContentOnly: true); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else CreateInThread(typeof(MTDetailedQuote), null, addContentOnly: true);
                    break;
                case MTShortcuts.Action.Global_HistData:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        if (!MainActionPrompt("Historical Data", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { RawDataWindowBase.CreateInThread(typeof(HistDataWindow), sym, addContentOnly: true, gmtMonth: null); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else RawDataWindowBase.CreateInThread(typeof(HistDataWindow), null, addContentOnly: true, gmtMonth: null);
                    break;
                case MTShortcuts.Action.Global_SymbolNews:
                    // No Login Restrictions
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        // News opens for the first symbol only; the rest are cut from the list so
                        // WinCheck sees just that one.
                        if (uniqueSymbols.Count > 1) uniqueSymbols.RemoveRange(1, uniqueSymbols.Count - 1);
                        WinCheck.Add(uniqueSymbols, winType);
                        NewsWindow.CreateInThread(typeof(NewsWindow), uniqueSymbols[0], MTLinkColor.None);
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else DashAction = "NewsSymbol";
                    break;
                case MTShortcuts.Action.Global_TradeTicket:
                    // Windows restricted from trading won't even have this button
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        if (!MainActionPrompt("Trade Ticket", uniqueSymbols.Count)) return false;
                        string acKey = null;
                        // The account key is only passed when this window is a trading window and,
                        // for a chart, trading is on; otherwise the ticket opens with a null key.
                        if ((object)this is TradeWindowBase)
                        {
                            bool trad = true;
                            if ((this as ChartWindow)?.TradingEnabled == false) trad = false;
                            if (trad) acKey = (this as TradeWindowBase).AccountKey;
                        }
                        MTSettings.SendToTradeTicket(uniqueSymbols, acKey);
                    }
                    else DashAction = "TradeTicket";
                    break;
                case MTShortcuts.Action.Global_OptionChain:
                    // trading window has no access restrictions 
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        if (!MainActionPrompt("Option Chain", uniqueSymbols.Count)) return false;
                        WinCheck.Add(uniqueSymbols, winType);
                        foreach (var sym in uniqueSymbols) { CreateInThread(typeof(OptionChainWindow), sym, addContentOnly: true); }
                        WinCheck.Check(uniqueSymbols, winType);
                    }
                    else CreateInThread(typeof(OptionChainWindow), null, addContentOnly: true);
                    break;

                // Multi-Symbol shortcuts
                case MTShortcuts.Action.Many_Research:
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        if (!MainActionPrompt("Research", uniqueSymbols.Count)) return false;

                        // Research links come from the "YAHOO" streamer; if it is not available
                        // the action reports not handled.
                        Streamer.Streamer yahooStream = MTSettings.CurrentApp.StreamSys.GetStreamer("YAHOO", reqSource: "MTContentWindow.MainAction.Research");
                        if (yahooStream == null) { return false; }

                        foreach (MTSymbol sym in uniqueSymbols)
                        {
                            string url = yahooStream.GetResearchURL(sym.Symbol);
                            // One external page is opened per symbol that yields a non-blank URL;
                            // the count prompt above is the only limit.
                            if (!string.IsNullOrWhiteSpace(url)) MTSettings.OpenExternal(url);
                        }
                    }
                    else CreateInThread(typeof(OptionChainWindow), null, addContentOnly: true);
                    break;

                case MTShortcuts.Action.Many_Backfill:
                    // Intraday sources use the default backfill type; historical windows below
                    // always backfill day sets. Other window types do nothing but still return
                    // true.
                    if (this is ChartWindowIntraday || this is RawDataWindowBase && ((RawDataWindowBase)this).Intraday || this is PortfolioWindow)
                    {
                        // No null check here; this relies on MainActionEnabled only allowing
                        // Backfill when uniqueSymbols is set.
                        foreach (var sym in uniqueSymbols)
                        {
                            Backfill(MTSettings.DefaultBackfillSourceID, MTSettings.DefaultBackfillType, sym.Symbol);
                        }
                    }
                    else if (this is ChartWindowHist || this is RawDataWindowBase && ((RawDataWindowBase)this).Historical)
                    {
                        foreach (var sym in uniqueSymbols)
                        {
                            Backfill(MTSettings.DefaultHistBackfillSourceID, StreamerSymbolSubType.BackfillHIST, sym.Symbol);
                        }
                    }
                    break;

                case MTShortcuts.Action.Many_LocateReserve:
                    if (uniqueSymbols != null && uniqueSymbols.Count > 0)
                    {
                        // Locate/reserve takes only one symbol, so extras are removed.
                        if (uniqueSymbols.Count > 1) uniqueSymbols.RemoveRange(1, uniqueSymbols.Count - 1);
                    }
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (TrySetSymbol) MTSettings.ShowLocateReserve(uniqueSymbols[0].Symbol, TradeAccountKey);
                    else MTSettings.ShowLocateReserve(null, TradeAccountKey);
                    break;

                case MTShortcuts.Action.Many_AlertAdd:
                    // Access was checked in MTContentWindow.MainActionEnabled to enable button
                    if (TrySetSymbol)
                    {
                        MTSettings.ShowAlertEditor("NEW", uniqueSymbols[0].Symbol);
                    }
                    break;

                case MTShortcuts.Action.Many_AlertEdit:
                    // This can be called without a symbol
                    if (TrySetSymbol)
                    {
                        // A triggered alert for the symbol opens that alert by ID; otherwise a new
                        // editor is opened for the symbol.
                        AlertTriggerPayload payload = MTSettings.Alerts.TriggeredAlertFirstOrDefaultSymbol(uniqueSymbols[0]);
                        if (payload != null && payload.IsValid) MTSettings.ShowAlertEditor(payload.AlertDef.ID, null);
                        else MTSettings.ShowAlertEditor(null, uniqueSymbols[0].Symbol);
                    }
                    else MTSettings.ShowAlertEditor(null, null);
                    break;

                case MTShortcuts.Action.Many_AlertClear:
                    // Passed as is, so this may be called with a null or empty list.
                    MTSettings.Alerts.TriggeredAlertClear(uniqueSymbols);
                    break;



                // VIEW SHORTCUTS
                case MTShortcuts.Action.Global_AccountView:
                    DashAction = "TradeAccountView";
                    break;

                case MTShortcuts.Action.Global_TradeLog:
                    DashAction = "TradeLog";
                    break;

                case MTShortcuts.Action.Global_Portfolio:
                    DashAction = "PortOpen";
                    break;

                case MTShortcuts.Action.Global_AllNews:
                    DashAction = "NewsAll";
                    break;

                case MTShortcuts.Action.Global_OpenSettings:
                    MTSettings.ShowSettingsWindow();
                    break;


                // It makes sense for this to be "non-disruptable", i.e. so that this can be triggered even
                // while another window has MOUSE Capture (Selecting from a menu, resizing a window, etc) 
                case MTShortcuts.Action.Global_LockUnlockWindow:
                    // Toggles this window only; the "all" variants below go through the system
                    // menu IDs.
                    SetLockedOnScreen(!IsLocked);
                    break;

                case MTShortcuts.Action.Global_LockAllVisibleWindows:
                    LockWindows(SYSMENU_LOCKALLWINDOWS_ID);
                    break;

                case MTShortcuts.Action.Global_UnlockAllVisibleWindows:
                    LockWindows(SYSMENU_UNLOCKALLWINDOWS_ID);
                    break;

                case MTShortcuts.Action.Global_OpenDashboard:
                    MTSettings.CurrentApp.ShowDashboard(DashboardTab.None);
                    break;

                case MTShortcuts.Action.Global_RestoreAllWindows:
                    MTSettings.CurrentApp.RestoreAllWindows();
                    break;

                case MTShortcuts.Action.Global_MinimizeAllWindows:
                    MTSettings.CurrentApp.MinimizeAllWindows();
                    break;

                case MTShortcuts.Action.Global_BringAllToFront:
                    MTSettings.CurrentApp.BringToFront();
                    break;

                // Window cycling happens here NOT in ApplicationManager
                case MTShortcuts.Action.Global_ToggleWindowMaximized:
                    // This is for a win (this) that isn't locked
                    FormWaitCursor = true;
                    // try/finally restores the cursor even if the resize throws.
                    try
                    {
                        WindowState = WindowState == FormWindowState.Normal ? FormWindowState.Maximized : FormWindowState.Normal;
                    }
                    finally
                    {
                        FormWaitCursor = false;
                    }
                    break;

                // Window cycling happens here NOT in ApplicationManager
                case MTShortcuts.Action.Global_RestoreLastClosedWindow:
                    RestoreClosedWindow();
                    break;

                case MTShortcuts.Action.Global_NextLevelIIWin:
                    MTSettings.CurrentApp.ShowNextWin(this, true, typeof(LevelIIWindow));
                    break;
                case MTShortcuts.Action.Global_PrevLevelIIWin:
                    MTSettings.CurrentApp.ShowNextWin(this, false, typeof(LevelIIWindow));
                    break;

                // Window cycling happens here NOT in ApplicationManager
                // "Switch" are used instead of Next Prev, because with current algorithm would be 
                // equivilant with only two Accounts.
                case MTShortcuts.Action.Global_SwitchAccountViewSameAC:

                    // Not sure if we want to target the same order display ... so select any useable account view
                    string viewAcKey = null;
                    // The account key is only used when trading is enabled; otherwise any account
                    // view is cycled to.
                    if ((this as TradeWindowBase)?.TradingEnabled ?? false) viewAcKey = (this as TradeWindowBase)?.AccountKey;
                    MTSettings.CurrentApp.ShowNextWin(this, true, typeof(TradeAccountView), viewAcKey);
                    break;

                case MTShortcuts.Action.Global_OpenAlertEditor:
                    DashAction = "AlertEdit";
                    break;

                case MTShortcuts.Action.Global_OpenAlertLog:
                    DashAction = "AlertLog";
                    break;

                case MTShortcuts.Action.Global_OptRisk:
                    MTSettings.ShowOptionRiskWindow();
                    break;

                case MTShortcuts.Action.Global_Share:
                    MTSettings.ShowSharing(this);
                    break;

                case MTShortcuts.Action.Many_PrintWindow:
                    MTSettings.ShowPrintPreview(this);
                    break;

                case MTShortcuts.Action.Global_QuickShare:
                    // With no quick-share action saved, the full sharing dialog is shown instead.
                    if (MTSettings.QuickShareAction == null) MTSettings.ShowSharing(this);
                    else ShareSelector.ProcessShare(MTSettings.QuickShareAction.Copy(), this as ISharableObject, this);
                    break;

                case MTShortcuts.Action.Global_CloseAllAlertPopups:
                    MTSettings.Alerts.TriggeredAlertCloseAllPopups();
                    break;

                default:
                    // Unknown actions report not handled, so the caller may try other handling.
                    return false;
            }

            if (!string.IsNullOrEmpty(DashAction))
            {
                // If main app is shutting down, don't try to remove.
                DashboardUC UC = MTSettings.CurrentApp?.Logo?.Dashboard?.dashboardUC;
                // Invoke marshals to the dashboard control's thread and waits until it runs.
                UC?.Invoke(new Action(() => { UC.DoActionByTag(DashAction); }));
            }

            return true;
        }

        public static bool MainActionPrompt(string windowType, int count, string caption = null)
        {
            // Fewer than five windows open without asking; at five or more the user must confirm,
            // e.g. count 5 shows "Are you sure you want to open 5 Chart Windows?".
            if (count < 5) return true;
            if (string.IsNullOrWhiteSpace(caption)) 
            {
                caption = string.Format("Open Multiple {0}", windowType);
            }
            var result = DialogResult.Yes;
            string message = string.Format("Are you sure you want to open {0} {1} Windows?", count, windowType);
            // Any answer other than Yes, including closing the box, cancels the action.
            result = TaskDialog.TaskDialog.ShowTaskDialogBox(null, caption, message, null, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Question, eSysIcons.Question, 1);
            if (result != DialogResult.Yes) return false;
            return true;
        }
    
        /// <summary>Get/Set - A Derived Window can set this for its own default MenuShortcut.</summary>
        public virtual MTShortcuts.Action DefaultMenuAction
        {
            get { return _defaultMenuAction; }
            set { _defaultMenuAction = value; }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // If we are editing text, there are several keys we don't want to 
            // process, even if these are given a shortcuts are given keyboard actions in window, 
            // like delete, shift+plus, shift+minus, Ctrl+ C,V,X
            if (EditingTextSoNoNewSymbol)
            {
                // These return false so the text box keeps its delete, clipboard and plus/minus
                // keys instead of window shortcuts taking them.
                switch (keyData)
                {
                    // Delete, Shift+(Plus, Minus), Ctrl+(C, V, X)
                    case Keys.Delete:
                    case Keys.Shift | Keys.Oemplus:
                    case Keys.Shift | Keys.OemMinus:
                    case Keys.Control | Keys.C:
                    case Keys.Control | Keys.V:
                    case Keys.Control | Keys.X:
                        return false;
                }
            }

            // Assume we are not going to handle this key
            bool handled = false;

            // F5 is left to the window's own shortcuts
            if (keyData != Keys.F5)
            {
                // F5 skips the base handling and goes straight to the window's shortcuts.
                handled = base.ProcessCmdKey(ref msg, keyData);
            }

            // Handle other keystrokes
            if (!handled)
            {
                // Give a chance for each Control to process custom key bindings
                // If a control has special key processing capabilities,
                // it should override ProcessCmdKey and return true if it
                // had a binding for the given key.
                handled = ProcessMainActionShortcuts(keyData);
            }

            return handled;
        }

        /// <summary>
        /// The modifier mask includes the shift key codes as well as the Shift flag, so any bit
        /// among them counts as pressed.
        /// </summary>
        public bool ShiftPressed { get { return (Control.ModifierKeys & (Keys.Shift | Keys.ShiftKey | Keys.LShiftKey | Keys.RShiftKey)) != 0; } }
        public bool ControlPressed { get { return (Control.ModifierKeys & Keys.Control) != 0; } }
        public bool AltPressed { get { return (Control.ModifierKeys & Keys.Alt) != 0; } }

        public virtual bool RenderPrintPreview(C1PrintDocument printDoc, ProgressWindow progressWin, CancellationToken cancelToken)
        {
            float padTopByDefaultTitle = 8.0f;
            // We are going to rely on the base class to track its own cancelling mechanism
            return MTPrintPreview.RenderMTContentWindowImage(this, printDoc, padTopByDefaultTitle, progressWin, cancelToken);
        }

        private bool HotkeyWasPressed
        {
            get { return _hotkeyWasPressed; }
            set
            {
                // Entering hotkey mode saves the cursor, shows the gear cursor and captures the
                // mouse so later clicks come back to this window.
                if (value)
                {
                    WasCursor = Cursor;
                    Cursor = WinAPI.GetCursorANI(Properties.Resources.RedGearCursor);
                    // Get Mouse Capture
                    Capture = true;
                    _hotkeyWasPressed = true;
                }
                else if (_hotkeyWasPressed && WasCursor != null)
                {
                    Capture = false;
                    _hotkeyWasPressed = false;
                    // If CaptureMouse is released, the Window should get the MouseStillDown event...
                    // If for way a User left the Window Control, then we want to use the cursor set we had
                    if (this is TradeWindowBase) Cursor = WasCursor;
                    // We can't tell if the mouse it down ... so don't do anything here
                    // if we are a non-trading window, the Mouse Status should be updated on move
                }
            }
        }

        // We allow an external caller to run a hotkey as if pressed.
        public bool ExecuteHotkey(string sID, HotkeyPassedVars PassedVars = null)
        {
            // Keys.F1 is only a placeholder: with ForceHotkey set, the key checks are skipped and
            // the named hotkey runs.
            return ProcessMainActionShortcuts(Keys.F1, false, sID, PassedVars);
        }

        protected virtual bool ProcessMainActionShortcuts(Keys keyData, bool CheckingOnly = false, string ForceHotkey = null, HotkeyPassedVars PassedVars = null)
        {
            var issueExecute = !string.IsNullOrEmpty(ForceHotkey);
            // Assume we are not going to handle this key
            MTShortcuts.Action action = MTShortcuts.Action.None;

            try
            {
                // No keys are handled before loading finishes, during a layout reload or during
                // shutdown.
                if (!IsLoaded || MTSettings.CurrentApp.InLayoutReload || MTSettings.CurrentApp.InShutdown)
                {
                    return false;
                }

                // Context Menu - Essentially duplicated right click on window
                if (keyData == Keys.Apps) // Context/App/Right_Click Key
                {
                    // With CheckingOnly every branch returns whether it would handle the key,
                    // without doing anything.
                    if (CheckingOnly) return true;
                    if (MainPopupMenu != null) MainPopupMenu.Show(this, Width / 2, Height / 2);
                    HotkeyWasPressed = false;
                    return true;
                }

                Keys RibbonShow = MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Global_ShowHideRibbon);
                // The ribbon toggle is ignored while hotkey mode is active, so that key can be a
                // hotkey's second key.
                if (!issueExecute && keyData == RibbonShow && HotkeyWasPressed == false)
                {
                    if (CheckingOnly) return true;
                    RibbonShown = !RibbonShown;
                    return true;
                }

                // If called from this, don't locate the specified hotkey
                bool handled = false;
                MTHotkeyRec hotkeySpecial = null;

                bool isValidMTKey = MTShortcuts.ValidMTKey(keyData);

                if (issueExecute)
                {
                    hotkeySpecial = MTSettings.Hotkeys.GetItem(ForceHotkey);
                    // An unknown forced hotkey is logged and reported as not handled.
                    if (hotkeySpecial == null)
                    {
                        Trace.WriteLine("FORCE EXECUTING HOTKEY " + ForceHotkey + " - IS NOT FOUND");
                        return false;
                    }
                }

                // This now is a secondary case ... so if not hotkey, we don't logg
                if (MTSettings.HotkeyCustomLog && MTLogging.Level(10))
                {
                    if (issueExecute) Trace.WriteLine("FORCE EXECUTING HOTKEY " + ForceHotkey);
                    else System.Diagnostics.Trace.WriteLine($"SHIFT HOTKEY CHECK: isValidMTKey={isValidMTKey}, ModifierKeys={Control.ModifierKeys}, ShiftPressed={ShiftPressed}, keyData(INT)={(int)keyData}, keyData=>>{keyData}<<, for: WinID={WinID} InstanceID={InstanceID} StrSymbol={StrSymbol} {SafeText}");
                }

                // Don't proceed any further unless certain criteria is met for key processing
                if (!issueExecute && !isValidMTKey)
                {
                    if (CheckingOnly) return false;
                    return false;
                }


                Keys ShortcutHotkey = MTSettings.KeyboardShortcuts.ShortcutHotkey;

                if (!issueExecute)
                {
                    // Special Case: TradeTicket initiates a Mouse Capture, and Global Hotkey Window Shortcut 
                    // Hotkeys initiate a Cursor change from that mouse capture ...
                    // If the Global Hotkey Window has a hotkey assigned to the Key, then we want to hotkey to be enacted
                    // (This check prevents a normal numeric KeyPad AutoPop from interfering, preventing the 
                    // format description of "! Hold both CTRL + SHIFT down, then Press and release one of the NUMBER KEYS + or -s" from breaking
                    if (!HotkeyWasPressed && keyData == ShortcutHotkey && this is TradeWindowBase)
                    {
                        if (CheckingOnly) return true;
                        HotkeyWasPressed = true;
                        return true;
                    }
                }

                if (!issueExecute)
                {
                    // In this MTContentWindow Class the Keyboard Shortcuts are in memory
                    lock (MTSettings.Hotkeys.Lock)
                    {
                        // The window's hotkey table is loaded once under the shared lock and then
                        // cached in _hotkeys.
                        if (_hotkeys == null) _hotkeys = MTSettings.Hotkeys.GetKeysForWindow(this);
                        // If it's only the control key, it's probably preping for a key combination
                        if (keyData != (Keys.Control | Keys.ControlKey))
                        {
                            // The lookup key includes whether hotkey mode is armed, so the same
                            // key can mean different hotkeys. A copy is taken so the JSON edits
                            // below leave the stored hotkey unchanged.
                            if (_hotkeys.TryGetValue(new KeyCombo(keyData, HotkeyWasPressed), out hotkeySpecial)) hotkeySpecial = hotkeySpecial.Copy();
                        }
                    }
                }

                if (hotkeySpecial != null)
                {
                    if (CheckingOnly) return true;
                    // Hotkey mode is cleared before running, so a failure below does not leave the
                    // mouse captured.
                    HotkeyWasPressed = false;

                    if (MTSettings.ACCOUNT_RestrictHotkeys)
                    {
                        // Special Case Access - PRompting here is slightly different ... because we wait to do this only if the hotkey hit
                        // We do not Ask for Order Entry Access here (LoginFlags.Trade_OrderEntry), because although orders can be triggered 
                        // via a hotkey, they will be blocked when restricted from trading by the trading code.
                        MTSettings.ACCOUNT_AccessPrompt(ParentForm, LoginFlags.DOM_FeatureComplete);
                    }
                    else
                    {
                        // This is for a new Hotkey feature to allow Hotkeys to be triggered explicitly as a "Mini Global Hotkey Window"
                        // List through the json and look for a "HotkeyUniqueID" reference.

                        // If this hotkey calls itself recursively, stop hotkey
                        string msg = MTSettings.Hotkeys.CheckForCircularity(null, hotkeySpecial.UniqueID);
                        // A hotkey that refers to itself, directly or through others, is refused
                        // with a tooltip rather than run.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            ErrorTooltipShow(msg, 200, MTSettings.TRADE_ErrorTooltipDuration * 1000);
                            return false;
                        }

                        var js = hotkeySpecial.JSON;
                        // Passed variables are only added when the hotkey has no "Vars" block;
                        // otherwise they overwrite matching keys in it. Only string and double
                        // values are copied, and doubles are stored as strings.
                        if (!js.ContainsKey("Vars"))
                        {
                            if (PassedVars?.Vars is Dictionary<string, object> vars)
                            {
                                var JVars = new JObject();
                                foreach (var var in vars)
                                {
                                    if (var.Value is string) JVars.Add(var.Key, var.Value as string);
                                    else if (var.Value is double) JVars.Add(var.Key, ((double)var.Value).ToString());
                                }
                                js.Add("Vars", JVars);
                            }
                        }
                        else
                        {
                            js = js["Vars"] as JObject;
                            if (js != null && PassedVars?.Vars != null)
                            {
                                foreach (var var in PassedVars?.Vars)
                                {
                                    if (var.Value is string) js[var.Key] = var.Value as string;
                                    else if (var.Value is double) js[var.Key] = ((double)var.Value).ToString();
                                }
                            }
                        }

                        if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"HOTKEY ACTIVATED: keyData={keyData}, hotkeyID={hotkeySpecial.UniqueID}, ActiveWinType={hotkeySpecial.ActiveWinType}, Hotkey ShortDesc={hotkeySpecial.ShortDesc} for: WinID={WinID} InstanceID={InstanceID} StrSymbol={StrSymbol} {SafeText}");
                        if ((hotkeySpecial.ActiveWinType & MTHotkeyWinType.ShowLogoDashboard) != 0)
                        {
                            // Special code for new Mini Global Hotkey Window
                            string json = hotkeySpecial.JSON.ToString();
                            lock (HotkeyReferrer)
                            {
                                // RefCnt increases under the lock, so every forwarded hotkey gets
                                // a distinct "_REF_n" ID and HotkeyReferrer can map the
                                // dashboard's reply back to this window.
                                RefCnt++;
                                // Use a unique key 
                                string RefCntS = "_REF_" + RefCnt.ToString();
                                HotkeyReferrer.Add(RefCntS, this);
                                // This is necessary because the dashboard passes Window Command Results back by ID, which could by "None",
                                // if a hotkey was opened, so we add an automatic unique ID for the commands here.
                                json = json.ReplaceAll("\"Disabled\": false", "\"Disabled\": false, \"reqID\":\"" + RefCntS + "\"");
                                
                                // PAtch for Save - no compression -special case
                                json = json.ReplaceAll("\"Command\":", "\"reqID\":\"" + RefCntS + "\", \"Command\":");
                            }
                            // A non-empty result is an error message, shown as a tooltip; the
                            // hotkey still counts as handled.
                            var result = MTSettings.HotkeyWin.JSONPaste(json, false, false, hotkeySpecial.UniqueID);
                            if (!string.IsNullOrEmpty(result))
                            {
                                ErrorTooltipShow(result, 200, MTSettings.TRADE_ErrorTooltipDuration * 1000);
                            }
                        }
                        else (this as TradeWindowBase).JSONPaste(hotkeySpecial.JSON.ToString(), false, false, hotkeySpecial.UniqueID);
                    }
                    return true;
                }

                // If a user was in the process of performing a hotkey(Or Global Hotkey Window only set the shortcut _window
                // then they pressed another key
                // (Note - this would not be a valid key command anyway, so shortcuts should be fine)
                if (HotkeyWasPressed)
                {
                    if (CheckingOnly) return true;
                    HotkeyWasPressed = false;
                    return true;
                }

                // Regardless if user was preping to set new hotkey, release the Capture here
                if (keyData != ShortcutHotkey && this is TradeWindowBase) HotkeyWasPressed = false;

                // Get win menu symbol for this window - only checking non-modified, because the control sets up the symbol
                action = MTSettings.KeyboardShortcuts.GetKeyAction(ShortcutSections, keyData);
                // Also Check that the menu ISN'T available FIRST
                if (action != MTShortcuts.Action.None)
                {
                    if (CheckingOnly) return true;

                    if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"MTContentWindow.ProcessMainActionShortcuts: {GetType().Name}, action={action} shortcut={MTShortcuts.GetKeyDisplay(keyData)} assigned Shortcut={MTShortcuts.GetKeyDisplay(MTSettings.KeyboardShortcuts.GetActionKey(action))} SafeText={SafeText}", "~INF~");
                    // Shortcut actions run against this window's current symbols; the handled
                    // value from MainAction is returned.
                    handled = MainAction(action, MainActionSymbols);
                }

                return handled;
            }
            catch (Exception err)
            {
                // Errors are reported with a message box and the key counts as not handled.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
                    details: $"action={action} keyData={keyData}", exception: err);
            }

            return false;
        }

    }
}
